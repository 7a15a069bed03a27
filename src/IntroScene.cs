/*
 * Builds the Intro scene in code: a camera rig with a Bloom on its eye camera, then one
 * IntroControl that gets its timings, sounds and references to the lights, grid material, logo,
 * message and standing object made here. Last comes a patch of tiles, each with its own
 * IntroRotator.
 */
using UnityEngine;
using UnityEngine.UI;
using UnityStandardAssets.ImageEffects;

// Scene 0 "Intro": the logo, the flipping tiles, the lights and the message under them.
public static class IntroScene
{
	public static void Build()
	{
		SceneParts.AppStateObject();
		OVRScreenFade2 fader;
		SceneParts.CameraRig(out fader);
		// The fader sits on CenterEyeAnchor beside the main Camera, so the Bloom lands on that
		// camera.
		Bloom bloom = fader.gameObject.AddComponent<Bloom>();

		IntroControl intro = SceneParts.Make("IntroControl", null, typeof(AudioSource), typeof(IntroControl)).GetComponent<IntroControl>();
		intro.lightDelay = 1f;
		intro.lightDuration = 2f;
		intro.gridMatDelay = 1f;
		intro.explodeDelay = 0.5f;
		intro.reappearDelay = 2.5f;
		intro.tapStartDelay = 1f;
		intro.fadeLogoDelay = 1f;
		intro.fadeLogoDuration = 1f;
		intro.blastSpeed = 2f;
		intro.explodeRadius = 1f;
		intro.explodePositoin = new Vector3(0, 0, 3.5f);
		intro.explodePos = SceneParts.Make("ExplodePos", null).transform;
		// explodePos is placed at explodePositoin, so both give (0, 0, 3.5).
		intro.explodePos.position = intro.explodePositoin;
		intro.bloom = bloom;
		intro.bloomCurve = AnimationCurve.EaseInOut(0, 0, 1, 1);
		intro.clip_burst = SceneParts.Clip("burst", 1.5f);
		intro.clip_messageAppear = SceneParts.Clip("messageAppear", 0.5f);

		intro.colors = new Color[] { Color.red, Color.green, new Color(1f, 0.4f, 0.8f) };
		// The light array is sized from colors; three lights come out at x = -2, 0 and 2.
		intro.light = new Light[intro.colors.Length];
		for (int i = 0; i < intro.light.Length; i++)
		{
			intro.light[i] = SceneParts.Add<Light>("Light" + i, null);
			intro.light[i].transform.position = new Vector3(2f * (i - 1), 2f, 2f);
		}

		MeshRenderer grid = SceneParts.Quad("Grid", null);
		grid.transform.position = new Vector3(0, 0, 6f);
		intro.gridMaterial = grid.sharedMaterial;
		intro.gridColor = new Color(0f, 0.6f, 1f);

		intro.logo = SceneParts.Quad("Logo", null);
		intro.logo.transform.position = new Vector3(0, 0.8f, 3f);
		intro.logo.sharedMaterial.color = Color.black;

		GameObject message = SceneParts.Make("DigitalMessage", null, typeof(Canvas), typeof(MeshFlasher));
		message.transform.position = new Vector3(0, -0.8f, 3f);
		MeshFlasher flasher = message.GetComponent<MeshFlasher>();
		flasher.periods = new float[] { 0.8f, 0.4f };
		// The flasher starts disabled, with periods of 0.8 and 0.4.
		flasher.enabled = false;
		intro.digitalMessage = message;
		intro.digitalText = SceneParts.Add<Text>("DigitalText", message.transform);

		intro.standingReco = SceneParts.Make("StandingReco", null);
		intro.standingReco.SetActive(false);

		// A patch of hex tiles, five across and three down, flipping left to right.
		for (int i = 0; i < 15; i++)
		{
			int col = i % 5, row = i / 5;
			MeshRenderer tile = SceneParts.Quad("IntroTile" + i, null);
			// Columns step by 0.15 * HexControl.root3 in x and odd columns sit 0.15 higher; order
			// = col + row, so i = 7 (col 2, row 1) is at (0, 0, 3) with order 3, the same order as
			// i = 3 and i = 11.
			tile.transform.position = new Vector3((col - 2) * 0.3f * HexControl.root3 / 2, (1 - row) * 0.3f + (col % 2) * 0.15f, 3f);
			tile.gameObject.AddComponent<IntroRotator>().order = col + row;
		}
	}
}
