/*
 * Flags shared by controls panel animations, plus the Dismiss every subclass must implement.
 */
using UnityEngine;

public abstract class ControlsAnimationBase : MonoBehaviour {

	public bool unscaledMode = false;
	public bool dismissable = false;
	public bool onceOnly = false;

	[System.NonSerialized]
	public bool showRotation = true;

	public abstract void Dismiss();

}
