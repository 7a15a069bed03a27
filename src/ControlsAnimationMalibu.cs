/*
 * Shows a controls tutorial panel for a different input layout than ControlsAnimation, with the
 * same swing-in, flash and swing-out flow and the same done and hasArrived flags. The rotation
 * hint alternates between two images, malibuRotate0 and malibuRotate1, and a touchpad image stands
 * in for the forward arrow. AnimCR makes one introductory reveal pass, then loops a two-period
 * blink until done. AnimNewUnlockCR also covers the case where no power-up is unlocked by flashing
 * the rotation images. AwayCR swings the panel out, hides it and notifies HexControl.
 */
using UnityEngine;
using System.Collections;

public class ControlsAnimationMalibu : ControlsAnimationBase {

	public float flashPeriod = 0.5f;

	public GameObject uparrow;
	public GameObject downarrow;
	public GameObject malibuRotate0;
	public GameObject malibuRotate1;
	public GameObject malibuTouchpad;
	public GameObject swipeToRotate;
	public GameObject freeze;
	public GameObject laser;
	public GameObject emp;
	public GameObject q1;
	public GameObject q2;
	public GameObject q3;
	public GameObject malibuRotate;
	public GameObject malibuSwipe;
	public GameObject panel;

	public Transform panelRotator;
	public AnimationCurve rotateInCurve;
	public float rotateDuration;

	public bool done = false;
	bool hasArrived = false;

	// Use this for initialization
	void Start () {
		Debug.Log ("ControlsAnimation unscaled mode = " + unscaledMode);
		
		if (onceOnly) {
			StartCoroutine (AnimNewUnlockCR ());
		} else {
			StartCoroutine (AnimCR ());
		}
	}
	
	// Update is called once per frame
	void Update () {
		if (dismissable) {
			// The dismiss input here is Space or the button reported by HexControl, not the mouse.
			if (Input.GetKeyDown (KeyCode.Space) || HexControl.instance.GetInputButtonDown()) {
				if (hasArrived) {
					Dismiss ();
				}
			}
		}
	}
	
	public override void Dismiss() {
		if (!done) {
			done = true;
			StartCoroutine (AwayCR ());
		}
	}
	
	void SetupVisibility() {
		uparrow.SetActive (false);
		downarrow.SetActive (false);
		laser.SetActive (false);
		emp.SetActive (false);
		freeze.SetActive (false);
		q1.SetActive (false);
		q2.SetActive (false);
		q3.SetActive (false);
		swipeToRotate.SetActive (true);
		malibuRotate.SetActive (true);
        malibuSwipe.SetActive (true);
    }
	
	/// <summary>
	/// Unlike SetupVisibility, this keeps malibuRotate and malibuSwipe showing and starts the
	/// rotation images on frame 0 with the touchpad hidden.
	/// </summary>
	void SetupSwingVisibility() {
		uparrow.SetActive (false);
		downarrow.SetActive (false);
		laser.SetActive (false);
		emp.SetActive (false);
		freeze.SetActive (false);
		q1.SetActive (false);
		q2.SetActive (false);
		q3.SetActive (false);
        swipeToRotate.SetActive (false);
		malibuRotate.SetActive (true);
        malibuSwipe.SetActive(true);

        malibuRotate0.SetActive (true);
		malibuRotate1.SetActive (false);
		malibuTouchpad.SetActive (false);
	}
	
	IEnumerator AnimCR() {
		HexControl.instance.SetCursorHidden (true, false);
		
		SetupSwingVisibility ();
		
		MyUtil.Progress p = new MyUtil.Progress (rotateDuration, unscaledMode);
		while (!p.finished && !done) {
			float t = rotateInCurve.Evaluate (p.fraction);
			panelRotator.localRotation = Quaternion.Euler (new Vector3 (0, -t * 180, 0));
			yield return null;
		}
		panelRotator.localRotation = Quaternion.Euler (new Vector3 (0, 0, 0));
		
		hasArrived = true;

		// Every path through this body ends in a break, so it runs exactly once. The ongoing
		// looping happens in the inner while below.
		while (true) {
			bool freezeUnlocked = HexControl.instance.IsPowerUpUnlocked (HexControl.PowerUpType.Freeze);
			bool laserUnlocked = HexControl.instance.IsPowerUpUnlocked (HexControl.PowerUpType.Laser);
			bool empUnlocked = HexControl.instance.IsPowerUpUnlocked (HexControl.PowerUpType.EMP);
			
			yield return StartCoroutine (MyUtil.WaitTime (unscaledMode, flashPeriod));
			if (done)
				break;
			// Switches the rotation image from frame 0 to frame 1, then shows the swipe hint one
			// period later.
			malibuRotate0.SetActive (false);
			malibuRotate1.SetActive (true);

			yield return StartCoroutine (MyUtil.WaitTime (unscaledMode, flashPeriod));
			if (done)
				break;
			swipeToRotate.SetActive (true);

			yield return StartCoroutine (MyUtil.WaitTime (unscaledMode, flashPeriod));
			if (done)
				break;
			
			// Each step appears one period after the last: up arrow, freeze, touchpad, laser or
			// q2, then the down arrow and emp or q3 outside infiniteMode.
			if (freezeUnlocked) {
				uparrow.SetActive (true);
				yield return StartCoroutine (MyUtil.WaitTime (unscaledMode, flashPeriod));
				if (done)
					break;

				freeze.SetActive (freezeUnlocked);
				q1.SetActive (!freezeUnlocked);
				yield return StartCoroutine (MyUtil.WaitTime (unscaledMode, flashPeriod));
				if (done)
					break;
				
				malibuTouchpad.SetActive (true);
				yield return StartCoroutine (MyUtil.WaitTime (unscaledMode, flashPeriod));
				if (done)
					break;
				
				q2.SetActive (!laserUnlocked);
				laser.SetActive (laserUnlocked);
				yield return StartCoroutine (MyUtil.WaitTime (unscaledMode, flashPeriod));
				if (done)
					break;
				
				if (!HexControl.instance.infiniteMode) {
					downarrow.SetActive (true);					
					yield return StartCoroutine (MyUtil.WaitTime (unscaledMode, flashPeriod));
					if (done)
						break;

					q3.SetActive (!empUnlocked);
					emp.SetActive (empUnlocked);

					yield return StartCoroutine (MyUtil.WaitTime (unscaledMode, flashPeriod));
					if (done)
						break;
				}
				
				yield return StartCoroutine (MyUtil.WaitTime (unscaledMode, flashPeriod));
				if (done)
					break;
			}
			
			
			// Loops in two-period cycles, alternating the rotation frames. When freeze is
			// unlocked, the arrows and touchpad blink in step, and the down arrow stays off in
			// infiniteMode.
			if (!onceOnly) {
				while (!done) {
					if (freezeUnlocked) {
						uparrow.SetActive (false);
						downarrow.SetActive (false);
						malibuTouchpad.SetActive (false);
    				}
					malibuRotate1.SetActive (false);
					malibuRotate0.SetActive (true);

					yield return StartCoroutine (MyUtil.WaitTime (unscaledMode, flashPeriod));
					if (done)
						break;

					if (freezeUnlocked) {
						uparrow.SetActive (true);
						if (!HexControl.instance.infiniteMode) {
							downarrow.SetActive (true);
						}
						malibuTouchpad.SetActive (true);
					}
					malibuRotate1.SetActive (true);
					malibuRotate0.SetActive (false);
					
					yield return StartCoroutine (MyUtil.WaitTime (unscaledMode, flashPeriod));
					if (done)
						break;
				}
			} else {
				Dismiss ();
			}
			break;
		}
	}
	
	/// <summary>
	/// Chooses what to flash from the newest unlock, tested as EMP, then laser, then freeze. If
	/// none of those is unlocked, it flashes the two rotation frames and reveals the swipe hint.
	/// </summary>
	IEnumerator AnimNewUnlockCR() {
		HexControl.instance.SetCursorHidden (true, false);
		
		SetupSwingVisibility();
		
		GameObject flashOn = null;
        GameObject flashOff = null;
		GameObject revealText = null;

		bool rotateUnlocked = HexControl.instance.IsPowerUpUnlocked (HexControl.PowerUpType.Twist);
		bool freezeUnlocked = HexControl.instance.IsPowerUpUnlocked (HexControl.PowerUpType.Freeze);
		bool laserUnlocked = HexControl.instance.IsPowerUpUnlocked (HexControl.PowerUpType.Laser);
		bool empUnlocked = HexControl.instance.IsPowerUpUnlocked (HexControl.PowerUpType.EMP);
		
		// These defaults suit the three power-up cases. The final branch reverses them so its
		// rotation frames and swipe hint can be animated.
		malibuRotate0.SetActive (false);
		malibuRotate1.SetActive (true);
		swipeToRotate.SetActive (true);
		if (empUnlocked) {
			uparrow.SetActive (true);
			freeze.SetActive (true);
			malibuTouchpad.SetActive (true);
			laser.SetActive (true);
			flashOn = downarrow;
			revealText = emp;
		} else if (laserUnlocked) {
            uparrow.SetActive (true);
            freeze.SetActive(true);
            downarrow.SetActive (true);
			q3.SetActive (true);
			flashOn = malibuTouchpad;
			revealText = laser;
		} else if (freezeUnlocked) {
            downarrow.SetActive (true);
            q2.SetActive(true);
            q3.SetActive(true);
            flashOn = uparrow;
			revealText = freeze;
		} else {
			malibuRotate0.SetActive (true);
			malibuRotate1.SetActive (false);
			swipeToRotate.SetActive (false);
			flashOn = malibuRotate1;
			// flashOff is set only in this branch, so the two frames swap on each blink. Elsewhere
			// it stays null and the checks below skip it.
			flashOff = malibuRotate0;
			revealText = swipeToRotate;
		}


		
		MyUtil.Progress p = new MyUtil.Progress (rotateDuration, unscaledMode);
		while (!p.finished && !done) {
			float t = rotateInCurve.Evaluate (p.fraction);
			panelRotator.localRotation = Quaternion.Euler (new Vector3 (0, -t * 180, 0));
			yield return null;
		}
		panelRotator.localRotation = Quaternion.Euler (new Vector3 (0, 0, 0));
		hasArrived = true;

		// The flashing object turns on, then the label one period later, then four off/on blinks,
		// ten periods in all, with no done checks.
		yield return StartCoroutine (MyUtil.WaitTime (unscaledMode, flashPeriod));
		flashOn.SetActive (true);
        yield return StartCoroutine (MyUtil.WaitTime (unscaledMode, flashPeriod));
        revealText.SetActive (true);
        for (int i = 0; i < 4; i++) {
		    yield return StartCoroutine (MyUtil.WaitTime (unscaledMode, flashPeriod));
		    flashOn.SetActive (false);
            if (flashOff)
                flashOff.SetActive(true);
            yield return StartCoroutine (MyUtil.WaitTime (unscaledMode, flashPeriod));
		    flashOn.SetActive (true);
            if (flashOff)
                flashOff.SetActive(false);
        }
		
		Dismiss ();
	}
	
	/// <summary>
	/// Mirrors the swing-in by evaluating the curve at 1 - fraction with positive yaw, then hides
	/// the panel and notifies HexControl with this object.
	/// </summary>
	IEnumerator AwayCR() {
		MyUtil.Progress p = new MyUtil.Progress (rotateDuration, unscaledMode);
		while (!p.finished) {
			float t = rotateInCurve.Evaluate (1 - p.fraction);
			panelRotator.localRotation = Quaternion.Euler (new Vector3 (0, t * 180, 0));
			yield return null;
		}
		panel.SetActive (false);
		
		HexControl.instance.OnControlsAnimationComplete (gameObject);
	}
}
