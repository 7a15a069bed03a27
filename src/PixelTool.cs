using UnityEngine;

public static class PixelTool {

	// A random opaque colour.
	public static Color RandomColor() {
		return new Color (Random.Range (0f, 1f), Random.Range (0f, 1f), Random.Range (0f, 1f));
	}
}
