using UnityEngine;

public class ConstantSizer : MonoBehaviour {

	public float scaleFactor = 1;

	// Use this for initialization
	void Start () {
		transform.localScale = new Vector3(0, 0, 0);
	}
	
	// Update is called once per frame
	void Update () {
		float scale = transform.position.magnitude * scaleFactor;
		transform.localScale = new Vector3(scale, scale, scale);
	}
}
