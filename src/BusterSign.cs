using UnityEngine;

public class BusterSign : MonoBehaviour {

	public Vector3 vel;

	// Use this for initialization
	void Start () {
	
	}
	
	// Update is called once per frame
	void Update () {
		if (Input.GetKeyDown(KeyCode.B)) {
			GetComponent<Rigidbody>().velocity = vel;
		}
	}
}
