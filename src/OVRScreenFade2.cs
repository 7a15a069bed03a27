using UnityEngine;
using System.Collections;
using System.Collections.Generic;

// The screen fader: currentAlpha is the fade's opacity, moved over fadeTime by FadeOut and
// FadeIn, and put with fadeColor onto the fading materials.
public class OVRScreenFade2 : MonoBehaviour {

	public float fadeTime = 2.0f;
	public Color fadeColor = Color.black;
	public List<Material> fadingMaterials = new List<Material> ();
	public float currentAlpha;

	// Fades from the current level up to alpha.
	public void FadeOut(float alpha) {
		StopAllCoroutines ();
		StartCoroutine (Fade (currentAlpha, alpha));
	}

	// Fades from maxAlpha down to clear.
	public void FadeIn(float maxAlpha) {
		StopAllCoroutines ();
		StartCoroutine (Fade (maxAlpha, 0));
	}

	IEnumerator Fade(float from, float to) {
		for (float t = 0; t < fadeTime; t += Time.deltaTime) {
			SetFadeLevel (Mathf.Lerp (from, to, t / fadeTime));
			yield return null;
		}
		SetFadeLevel (to);
	}

	public void SetFadeLevel(float level) {
		currentAlpha = level;
		SetMaterialAlpha ();
	}

	public float GetFadeLevel() {
		return currentAlpha;
	}

	public void SetMaterialAlpha() {
		foreach (Material m in fadingMaterials) {
			m.color = new Color (fadeColor.r, fadeColor.g, fadeColor.b, currentAlpha);
		}
	}

	// Stops any fade and clears the screen.
	public void NoFade() {
		StopAllCoroutines ();
		SetFadeLevel (0);
	}
}
