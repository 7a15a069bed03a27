/*
 * Exposes three AnimationCurve fields for editing in the Inspector; its Start and Update methods
 * are empty.
 */
using UnityEngine;

public class ThingWithAnimationCurve : MonoBehaviour {
    public AnimationCurve EvilGlowingEyeAlpha;
    public AnimationCurve HairLossOverTime;
    public AnimationCurve RootMotion;

    void Start () {
	
	}
	
	void Update () {
	
	}
}
