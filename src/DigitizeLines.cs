using UnityEngine;

// Drives the digitize effect of a text line: its material gets the time since ResetTime each
// frame. Unscaled, so menu lines still animate while the game is paused.
public class DigitizeLines : MonoBehaviour {

	float startTime;
	Renderer rend;

	void Awake () {
		rend = GetComponent<Renderer> ();
		startTime = Time.unscaledTime;
	}

	void Update () {
		rend.material.SetFloat ("_DigitizeTime", Time.unscaledTime - startTime);
	}

	public void ResetTime() {
		startTime = Time.unscaledTime;
	}
}
