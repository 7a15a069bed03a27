/*
 * Holds inspector-assigned toggleable objects and a particle material, and walks the toggleables
 * each frame.
 */
using UnityEngine;

public class DDMethods : MonoBehaviour 
{
	public GameObject[] toggleables;
	bool gantryOn = true;

	public Material hexParticle;

	void Update () 
	{
		int count = 0;
		foreach(GameObject t in toggleables)
		{
			count++;
        }

	}
}
