using UnityEngine;
 using System.Diagnostics;
using UnityEngine.SceneManagement;

/// <summary>
/// Logs scene Awake and then Start, so load progress shows in the log.
/// </summary>
public class SceneLoadTimer : MonoBehaviour {
	// Use this for initialization
    void Awake() {
        UnityEngine.Debug.Log("Scene Awake");
    }
	void Start () {
        UnityEngine.Debug.Log("Scene Start");
    }
	
	// Update is called once per frame
	void Update () {
	}
}
