using System;
using UnityEngine;
using UnityEngine.SceneManagement;

// The game's start: its scenes are built in code, as their scene files would hold them, in
// build order 0 "Intro", 1 "HexGame". Art is blank: empty meshes, plain materials, silent clips.
public static class SceneParts
{
	[RuntimeInitializeOnLoadMethod]
	static void RegisterScenes()
	{
		SceneList.Add("Intro", IntroScene.Build);
		SceneList.Add("HexGame", HexGameScene.Build);
		ScenePrefabs.RegisterResources();
	}

	public static GameObject Make(string name, Transform parent, params Type[] components)
	{
		var go = new GameObject(name, components);
		if (parent != null) go.transform.SetParent(parent, false);
		return go;
	}

	public static T Add<T>(string name, Transform parent) where T : Component
	{
		return Make(name, parent, typeof(T)).GetComponent<T>();
	}

	// A prefab: lives outside the scene until Instantiate makes a live copy.
	public static GameObject MakePrefab(string name, params Type[] components)
	{
		return Prefab.Make(Make(name, null, components));
	}

	public static UnityEngine.UI.Text UIText(string name, Transform parent, string text)
	{
		UnityEngine.UI.Text t = Add<UnityEngine.UI.Text>(name, parent);
		t.text = text;
		return t;
	}

	public static Material Mat(string name)
	{
		return new Material(Shader.Find("Standard")) { name = name };
	}

	public static AudioClip Clip(string name, float seconds = 0.5f)
	{
		return AudioClip.Create(name, (int)(seconds * 44100), 1, 44100, false);
	}

	public static MeshRenderer Quad(string name, Transform parent)
	{
		GameObject go = Make(name, parent, typeof(MeshFilter), typeof(MeshRenderer));
		go.GetComponent<MeshFilter>().sharedMesh = new Mesh();
		MeshRenderer r = go.GetComponent<MeshRenderer>();
		r.sharedMaterial = Mat(name);
		return r;
	}

	// AppState first, so that it starts before the others; it survives loads.
	public static AppState AppStateObject()
	{
		return Add<AppState>("AppState", null);
	}

	// The headset's camera rig: the main camera on the centre eye, with the screen fader.
	public static OVRCameraRig CameraRig(out OVRScreenFade2 fader)
	{
		OVRCameraRig rig = Add<OVRCameraRig>("OVRCameraRig", null);
		Transform space = Make("TrackingSpace", rig.transform).transform;
		GameObject eye = Make("CenterEyeAnchor", space, typeof(Camera), typeof(OVRScreenFade2));
		eye.tag = "MainCamera";
		Make("LeftEyeAnchor", space);
		Make("RightEyeAnchor", space);
		Make("LeftHandAnchor", space);
		Make("RightHandAnchor", space);
		fader = eye.GetComponent<OVRScreenFade2>();
		fader.fadeTime = 2f;
		fader.fadeColor = Color.black;
		return rig;
	}
}
