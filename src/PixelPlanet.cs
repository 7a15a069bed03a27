using UnityEngine;
using System.Collections;

// A planet drawn in pixels: after generateDelay seconds it makes a disc of opaque pixels, lets
// the subclass paint it and shows the result on its SpriteRenderer.
public abstract class PixelPlanet : MonoBehaviour {

	public int size = 32;
	public float generateDelay;

	protected Texture2D texture;

	protected IEnumerator Start () {
		yield return new WaitForSeconds (generateDelay);

		texture = new Texture2D (size, size);
		float r = size / 2f;
		for (int Y = 0; Y < size; Y++) {
			for (int X = 0; X < size; X++) {
				float dx = X + 0.5f - r, dy = Y + 0.5f - r;
				texture.SetPixel (X, Y, dx * dx + dy * dy <= r * r ? Color.white : Color.clear);
			}
		}

		DrawPlanet ();
		texture.Apply ();
		GetComponent<SpriteRenderer> ().sprite = Sprite.Create (texture, new Rect (0, 0, size, size), new Vector2 (0.5f, 0.5f));
	}

	// Paints the planet onto the opaque pixels of texture.
	public abstract void DrawPlanet();

	// Picks random settings for the planet.
	public abstract void RandomPlanet();
}
