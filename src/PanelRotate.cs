/*
 * Swings a child panel about the Y axis along rotateInCurve when it starts, and when dismissable
 * lets Space or the HexControl button swing it out and deactivate it. hasArrived holds off
 * dismissal until the intro ends, done stops the intro loop and blocks repeat dismissals, and
 * goneAway reports exit progress from 0 to 1.
 */
using UnityEngine;
using System.Collections;

public class PanelRotate : MonoBehaviour {

	public GameObject panel;
	public Transform panelRotator;

	public bool unscaledMode;

	public bool dismissable;

	public AnimationCurve rotateInCurve;
	public float rotateDuration;
	public bool done;
	public float goneAway;
	public bool hasArrived;

	// Use this for initialization
	void Start () {

		panel = transform.Find ("ControlPanelRotator/ControlsPanel").gameObject;
		panelRotator = transform.Find ("ControlPanelRotator");

		StartCoroutine (AnimCR ());
	}
	
	// Update is called once per frame
	void Update () {
		if (dismissable) {
			if(Input.GetKeyDown(KeyCode.Space) || HexControl.instance.GetInputButtonDown()){
				if(hasArrived){
					Dismiss();
				}
			}
		}
	}



	IEnumerator AnimCR(){
		
		HexControl.instance.SetCursorHidden (true, false);
		MyUtil.Progress p = new MyUtil.Progress (rotateDuration, unscaledMode);

		while(!p.finished && !done){
			float t = rotateInCurve.Evaluate (p.fraction);
			panelRotator.localRotation = Quaternion.Euler (new Vector3 (0, -t*180, 0));
			yield return null;
		}

		// The rotation is forced to zero after the loop, so an early stop or a short last frame
		// still leaves the panel facing forward.
		panelRotator.localRotation = Quaternion.Euler (new Vector3 (0, 0f * 180, 0));

		hasArrived = true;
	}

	public void Dismiss(){
		if(!done){
			done = true;
			StartCoroutine (AwayCR ());
		}
	}

	IEnumerator AwayCR(){

		MyUtil.Progress p = new MyUtil.Progress (rotateDuration, unscaledMode);

		while(!p.finished){
			goneAway = p.fraction;
			// Evaluating at 1 - fraction plays the curve backwards, and the positive sign sends
			// the panel out on the side opposite its entry.
			float t = rotateInCurve.Evaluate (1- p.fraction);
			panelRotator.localRotation = Quaternion.Euler (new Vector3 (0, t*180, 0));
			yield return null;
		}

		panel.SetActive (false);
		goneAway = 1f;

	}

}
