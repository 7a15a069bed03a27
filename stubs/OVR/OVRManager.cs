// Stand-in for the Oculus manager (OVRManager) and its display (OVRDisplay): per-eye render
// description with a plain 90-degree field of view and an eye-buffer resolution.
using UnityEngine;
using UnityEngine.VR;

public class OVRManager : MonoBehaviour
{
	public static readonly OVRDisplay display = new OVRDisplay();
}

public class OVRDisplay
{
	public struct EyeRenderDesc
	{
		public Vector2 resolution;
		public Vector2 fov;
	}

	public EyeRenderDesc GetEyeRenderDesc(VRNode eye)
	{
		return new EyeRenderDesc { resolution = new Vector2(1024, 1024), fov = new Vector2(90, 90) };
	}
}
