using UnityEngine;

public class OrbitUtil : MonoBehaviour {

	/// <summary>
	/// Holds a material path as a plain string; nothing here reads it.
	/// </summary>
	public string MaterialPath;

	// Use this for initialization
	void Start () {

	}
	
	// Update is called once per frame
	void Update () {
	
	}


}
