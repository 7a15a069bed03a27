using UnityEngine;

/// <summary>
/// Empty component with no data; Start and Update do nothing.
/// </summary>
public class MapObjects : MonoBehaviour {

	// Use this for initialization
	void Start () {
	
	}
	
	// Update is called once per frame
	void Update () {
	
	}
}
