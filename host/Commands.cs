// The host's commands: Unity's part of a run (time, input, the headset, what is on screen),
// one command a line, as README describes.
using System;
using System.Globalization;
using System.IO;
using System.Linq;
using UnityEngine;
using UnityEngine.EventSystems;

public static class Commands
{
	/// <summary>
	/// Parses with the invariant culture, so "0.5" reads the same on any locale; text that isn't a
	/// number throws.
	/// </summary>
	static float F(string s) { return float.Parse(s, CultureInfo.InvariantCulture); }

	// Runs one command line; false once the run has ended.
	public static bool Run(string line, TextWriter output)
	{
		// Splits on whitespace into at most two parts, so "mouse 10 20" gives the command "mouse"
		// and the argument "10 20".
		string[] words = line.Trim().Split((char[])null, 2, StringSplitOptions.RemoveEmptyEntries);
		// A blank line runs nothing and only reports whether the run has ended.
		if (words.Length == 0) return !Engine.QuitRequested;
		string arg = words.Length > 1 ? words[1] : "";
		switch (words[0])
		{
			case "wait": Engine.RunSeconds(F(arg)); break;
			case "frames": Engine.RunFrames(int.Parse(arg)); break;
			case "key":
				// Case is ignored, so "space" matches KeyCode.Space; an unknown name throws.
				var key = (KeyCode)Enum.Parse(typeof(KeyCode), arg, true);
				// The key is held for one frame, then released for one, so per-frame polling sees
				// both the press and the release.
				Input.SetKey(key, true); Engine.Frame();
				Input.SetKey(key, false); Engine.Frame();
				break;
			case "down": Press(true); break;
			case "up": Press(false); break;
			case "tap": Press(true); Press(false); break;
			case "mouse":
				string[] xy = arg.Split(' ');
				Input.mousePosition = new Vector3(F(xy[0]), F(xy[1]), 0);
				break;
			case "look":
				string[] angles = arg.Split(' ');
				// Yaw comes first, then pitch: "look 90 -30" gives Euler(-30, 90, 0), set on the
				// head and the controller alike.
				OVRCameraRig.HeadRotation = OVRInput.LocalControllerRotation = Quaternion.Euler(F(angles[1]), F(angles[0]), 0);
				Engine.Frame();
				break;
			// Text shown on screen is matched first; only when nothing shows that text is an
			// object found by name.
			case "point": PointerInput.PointAt(Shown().Where(s => s.Item2 == arg).Select(s => s.Item1).FirstOrDefault() ?? GameObject.Find(arg)); break;
			case "controller": OVRInput.SetActiveController(arg == "remote" ? OVRInput.Controller.RTrackedRemote : OVRInput.Controller.Touchpad); break;
			case "headset": OVRPlugin.userPresent = arg == "on"; break;
			case "screen":
				foreach (var shown in Shown()) output.WriteLine(shown.Item1.name + ": " + shown.Item2);
				break;
			case "quit": return false;
			default: output.WriteLine("unknown command: " + words[0]); break;
		}
		return !Engine.QuitRequested;
	}

	static void Press(bool down)
	{
		// The mouse button and the pointer press or release together, then one frame runs so both
		// are seen.
		Input.SetMouseButton(0, down);
		if (down) PointerInput.Press(); else PointerInput.Release();
		Engine.Frame();
	}

	// The text a player sees: shown FloatingText lines, enabled UI and TextMeshPro texts.
	static Tuple<GameObject, string>[] Shown()
	{
		var lines = UnityEngine.Object.FindObjectsOfType<FloatingText>().Where(t => t.GetComponent<MeshRenderer>().enabled)
			.Select(t => Tuple.Create(t.gameObject, t.message));
		var texts = UnityEngine.Object.FindObjectsOfType<UnityEngine.UI.Text>().Where(t => t.enabled).Select(t => Tuple.Create(t.gameObject, t.text));
		var meshes = UnityEngine.Object.FindObjectsOfType<TMPro.TextMeshPro>().Where(t => t.enabled).Select(t => Tuple.Create(t.gameObject, t.text));
		// Entries with empty text are dropped; floating lines come first, then UI texts, then
		// TextMeshPro texts.
		return lines.Concat(texts).Concat(meshes).Where(s => !string.IsNullOrEmpty(s.Item2)).ToArray();
	}
}
