// Stand-in for Unity's UnityEngine.VR namespace: the VR node names.
namespace UnityEngine.VR
{
	public enum VRNode { LeftEye, RightEye, CenterEye, Head }
}
