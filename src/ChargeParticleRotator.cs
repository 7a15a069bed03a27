using UnityEngine;
using System.Collections;

public class ChargeParticleRotator : MonoBehaviour {

	public GameObject glow;

	// Use this for initialization
	void Start () {
		Vector3 hexForward = transform.position;
		hexForward.y = 0;
		transform.rotation = Quaternion.LookRotation (hexForward) * Quaternion.Euler (new Vector3 (0, 0, 90));

		StartCoroutine (TurnOnGlowCR ());
	}

	IEnumerator TurnOnGlowCR() {
		yield return new WaitForSeconds (0.2f);
		glow.SetActive (true);
	}
	
	// Update is called once per frame
	void Update () {
	
	}
}
