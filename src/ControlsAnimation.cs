/*
 * Shows a controls tutorial panel that swings in, animates hints for the power-ups, then swings
 * out when dismissed. Start chooses between a looping walkthrough (AnimCR) and a one-pass
 * highlight of the newest unlock (AnimNewUnlockCR) using onceOnly. Both coroutines rotate
 * panelRotator in with rotateInCurve, set hasArrived, then toggle arrows and labels in steps of
 * flashPeriod, reading HexControl for unlock state. Dismiss, called from Update input or by the
 * coroutines themselves, sets done, which every wait loop polls to stop. AwayCR then rotates the
 * panel out, hides it and reports back to HexControl.
 */
using UnityEngine;
using System.Collections;

public class ControlsAnimation : ControlsAnimationBase {

	public float flashPeriod = 0.5f;

	public GameObject gearvr;
	public GameObject hex;
	public GameObject uparrow;
	public GameObject downarrow;
	public GameObject forwardarrow;
	public GameObject swipeToRotate;
	public GameObject freeze;
	public GameObject laser;
	public GameObject emp;
	public GameObject q1;
	public GameObject q2;
	public GameObject panel;

	public Transform panelRotator;
	public AnimationCurve rotateInCurve;
	public float rotateDuration;

	/// <summary>
	/// Set only by Dismiss. The coroutines check it after each wait to stop, and it keeps AwayCR
	/// from being started twice.
	/// </summary>
	public bool done = false;
	/// <summary>
	/// Becomes true once the swing-in finishes, so Update ignores dismiss input until the panel has
	/// arrived.
	/// </summary>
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
			if (Input.GetKeyDown (KeyCode.Space) || Input.GetMouseButtonDown(0)) {
				// A press during the swing-in is ignored rather than cutting it short.
				if (hasArrived) {
					Dismiss ();
				}
			}
		}
	}

	public override void Dismiss() {
		// This guard keeps a second call from starting AwayCR again, for example when a coroutine
		// dismisses itself after the player already did.
		if (!done) {
			done = true;
			StartCoroutine (AwayCR ());
		}
	}

	/// <summary>
	/// Puts the panel in its rotation-hint state, with every arrow and label off and only the swipe
	/// hint and hex showing.
	/// </summary>
	void SetupVisibility() {
		uparrow.SetActive (false);
		downarrow.SetActive (false);
		laser.SetActive (false);
		emp.SetActive (false);
		freeze.SetActive (false);
		forwardarrow.SetActive (false);
		q1.SetActive (false);
		q2.SetActive (false);
		swipeToRotate.SetActive (true);
		hex.SetActive (true);
	}

	/// <summary>
	/// Hides every element, including hex and the swipe hint, so the panel swings in empty.
	/// </summary>
	void SetupSwingVisibility() {
		uparrow.SetActive (false);
		downarrow.SetActive (false);
		laser.SetActive (false);
		emp.SetActive (false);
		freeze.SetActive (false);
		forwardarrow.SetActive (false);
		q1.SetActive (false);
		q2.SetActive (false);
		swipeToRotate.SetActive (false);
		hex.SetActive (false);
	}

	IEnumerator AnimCR() {
		HexControl.instance.SetCursorHidden (true);
		
		SetupSwingVisibility ();

		// Each frame the curve value t becomes a yaw of -t*180 degrees, so t = 0.5 gives -90. The
		// loop also ends early if done, and the next line then forces zero yaw in either case.
		MyUtil.Progress p = new MyUtil.Progress (rotateDuration, unscaledMode);
		while (!p.finished && !done) {
			float t = rotateInCurve.Evaluate (p.fraction);
			panelRotator.localRotation = Quaternion.Euler (new Vector3 (0, -t * 180, 0));
			yield return null;
		}
		panelRotator.localRotation = Quaternion.Euler (new Vector3 (0, 0, 0));

		hasArrived = true;

		// Unlock state is read again on each pass, so a power-up unlocked while the panel is open
		// shows on the next cycle.
		while (!done) {
			bool freezeUnlocked = HexControl.instance.IsPowerUpUnlocked (HexControl.PowerUpType.Freeze);
			bool laserUnlocked = HexControl.instance.IsPowerUpUnlocked (HexControl.PowerUpType.Laser);
			bool empUnlocked = HexControl.instance.IsPowerUpUnlocked (HexControl.PowerUpType.EMP);

			// Freeze sequence: the up arrow and freeze appear, then the forward arrow with laser
			// or the q1 placeholder, then, outside infiniteMode, the down arrow with emp or q2.
			// After that the arrows blink three times.
			if (freezeUnlocked && !done) {
				uparrow.SetActive (true);
				freeze.SetActive (true);
				yield return StartCoroutine (MyUtil.WaitTime (unscaledMode, flashPeriod * 1.5f));
				// Every wait is followed by a done check, so a dismissal ends the animation within
				// about one flashPeriod.
				if (done)
					break;

				forwardarrow.SetActive (true);
				q1.SetActive (!laserUnlocked);
				laser.SetActive (laserUnlocked);
				yield return StartCoroutine (MyUtil.WaitTime (unscaledMode, flashPeriod));
				if (done)
					break;

				if (!HexControl.instance.infiniteMode) {
					downarrow.SetActive (true);					
					q2.SetActive (!empUnlocked);
					emp.SetActive (empUnlocked);
				}

				// Each pass turns the arrows off for one period and on for another, six periods
				// over three passes. A break here leaves only this for loop, and the done check
				// after the next wait ends the outer loop.
				for (int i=0; i<3; i++) {
					yield return StartCoroutine (MyUtil.WaitTime (unscaledMode, flashPeriod));
					uparrow.SetActive (false);
					downarrow.SetActive (false);
					forwardarrow.SetActive (false);
					if (done)
						break;

					yield return StartCoroutine (MyUtil.WaitTime (unscaledMode, flashPeriod));
					uparrow.SetActive (true);
					// The down arrow comes back only outside infiniteMode, matching the condition
					// that first showed it.
					if (!HexControl.instance.infiniteMode) {
						downarrow.SetActive (true);
					}
					forwardarrow.SetActive (true);
					if (done)
						break;
				}

				yield return StartCoroutine (MyUtil.WaitTime (unscaledMode, flashPeriod));
				if (done)
					break;
				uparrow.SetActive (false);
				downarrow.SetActive (false);
				forwardarrow.SetActive (false);
				
				yield return StartCoroutine (MyUtil.WaitTime (unscaledMode, flashPeriod));
				if (done)
					break;

				// The hex is hidden for two periods and then shown again, leading into the
				// rotation hint below.
				if (showRotation) {
					SetupVisibility ();
					swipeToRotate.SetActive (false);
					hex.SetActive (false);
					yield return StartCoroutine (MyUtil.WaitTime (unscaledMode, flashPeriod * 2));
					if (done)
						break;
					hex.SetActive (true);
					
					yield return StartCoroutine (MyUtil.WaitTime (unscaledMode, flashPeriod));
					if (done)
						break;
				}
			}

			// Rotation hint: the down arrow blinks twice, then the up arrow blinks twice, one
			// period on and one off.
			if (showRotation) {
				SetupVisibility ();

				for (int i=0; i<2; i++) {
					yield return StartCoroutine (MyUtil.WaitTime (unscaledMode, flashPeriod));
					downarrow.SetActive (true);
					if (done)
						break;

					yield return StartCoroutine (MyUtil.WaitTime (unscaledMode, flashPeriod));
					downarrow.SetActive (false);
					if (done)
						break;
				}
				for (int i=0; i<2; i++) {
					yield return StartCoroutine (MyUtil.WaitTime (unscaledMode, flashPeriod));
					uparrow.SetActive (true);
					if (done)
						break;

					yield return StartCoroutine (MyUtil.WaitTime (unscaledMode, flashPeriod));
					uparrow.SetActive (false);
					if (done)
						break;
				}
			}

			// With onceOnly set, this method stops after a single cycle by dismissing itself.
			if (onceOnly) {
				Dismiss ();
				break;
			}

			// A short gap with the hex and swipe hint hidden separates one cycle from the next.
			if (freezeUnlocked && !done) {
				yield return StartCoroutine (MyUtil.WaitTime (unscaledMode, flashPeriod));
				if (done)
					break;
				hex.SetActive (false);
				swipeToRotate.SetActive (false);
				
				yield return StartCoroutine (MyUtil.WaitTime (unscaledMode, flashPeriod * 1.5f));
				if (done)
					break;
			}
			// This guarantees a yield on every iteration, so the loop cannot spin inside one frame
			// when freeze is locked and showRotation is off.
			yield return null;
		}
	}

	/// <summary>
	/// Highlights the newest unlock, tested as EMP, then laser, then freeze. Earlier items are
	/// shown steady, while the new item's arrow flashes and its label is revealed. The method then
	/// dismisses itself.
	/// </summary>
	IEnumerator AnimNewUnlockCR() {
		HexControl.instance.SetCursorHidden (true);

		SetupSwingVisibility();

		GameObject flashArrow = null;
		GameObject revealText = null;

		bool freezeUnlocked = HexControl.instance.IsPowerUpUnlocked (HexControl.PowerUpType.Freeze);
		bool laserUnlocked = HexControl.instance.IsPowerUpUnlocked (HexControl.PowerUpType.Laser);
		bool empUnlocked = HexControl.instance.IsPowerUpUnlocked (HexControl.PowerUpType.EMP);

		// When showRotation is true, flashArrow and revealText stay null, but only the else branch
		// below uses them.
		if (!showRotation) {
			if (empUnlocked) {
				uparrow.SetActive (true);
				freeze.SetActive (true);
				forwardarrow.SetActive (true);
				laser.SetActive (true);
				flashArrow = downarrow;
				revealText = emp;
			} else if (laserUnlocked) {
				uparrow.SetActive (true);
				freeze.SetActive (true);
				downarrow.SetActive (true);
				q2.SetActive (true);
				flashArrow = forwardarrow;
				revealText = laser;
			} else {
				forwardarrow.SetActive (true);
				q1.SetActive (true);
				downarrow.SetActive (true);
				q2.SetActive (true);
				flashArrow = uparrow;
				revealText = freeze;
			}
		}

		MyUtil.Progress p = new MyUtil.Progress (rotateDuration, unscaledMode);
		while (!p.finished && !done) {
			float t = rotateInCurve.Evaluate (p.fraction);
			panelRotator.localRotation = Quaternion.Euler (new Vector3 (0, -t * 180, 0));
			yield return null;
		}
		panelRotator.localRotation = Quaternion.Euler (new Vector3 (0, 0, 0));
		hasArrived = true;

		if (showRotation) {
			SetupVisibility ();

			for (int i=0; i<3; i++) {
				yield return StartCoroutine (MyUtil.WaitTime (unscaledMode, flashPeriod));
				downarrow.SetActive (true);
				if (done)
					break;

				yield return StartCoroutine (MyUtil.WaitTime (unscaledMode, flashPeriod));
				downarrow.SetActive (false);
				if (done)
					break;
			}
			for (int i=0; i<3; i++) {
				yield return StartCoroutine (MyUtil.WaitTime (unscaledMode, flashPeriod));
				uparrow.SetActive (true);
				if (done)
					break;

				yield return StartCoroutine (MyUtil.WaitTime (unscaledMode, flashPeriod));
				uparrow.SetActive (false);
				if (done)
					break;
			}
		} else {
			// The arrow appears, then the label one period later, then four off/on blinks. That
			// totals ten periods, or five seconds at the default 0.5. There are no done checks in
			// this branch.
			yield return StartCoroutine (MyUtil.WaitTime (unscaledMode, flashPeriod));
			flashArrow.SetActive (true);
			yield return StartCoroutine (MyUtil.WaitTime (unscaledMode, flashPeriod));
			revealText.SetActive (true);
			for (int i = 0; i < 4; i++) {
				yield return StartCoroutine (MyUtil.WaitTime (unscaledMode, flashPeriod));
				flashArrow.SetActive (false);
				yield return StartCoroutine (MyUtil.WaitTime (unscaledMode, flashPeriod));
				flashArrow.SetActive (true);
			}
		}
		// If the player already dismissed the panel, done is true and this call does nothing.
		Dismiss ();
	}

	/// <summary>
	/// Runs the curve backwards, evaluating it at 1 - fraction (fraction 0.25 reads the curve at
	/// 0.75), with positive yaw. It does not check done, because it only starts after done is set.
	/// At the end it hides the panel and passes this object to HexControl.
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
