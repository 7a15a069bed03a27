using UnityEngine;

public class MapObjectParams : MonoBehaviour {

    /// <summary>
    /// Holds a fade-in direction as plain data; this class has no logic.
    /// </summary>
    public Vector2 fadeInDir;

	// Use this for initialization
	void Start () {
	
	}
	
	// Update is called once per frame
	void Update () {
	
	}
}
