/*
 * Empty MonoBehaviour whose only member is a parameterless constructor with no body.
 */
using UnityEngine;
using UnityEngine.VR;

public class InputLogger : MonoBehaviour {
    
    public InputLogger()
    {
    }

}
