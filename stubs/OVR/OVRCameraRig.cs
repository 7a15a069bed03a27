// Stand-in for the Oculus headset camera rig (OVRCameraRig): finds its eye and hand anchors and
// turns the centre eye to the head orientation the host sets (stand-in-only HeadRotation) and the
// active tracked remote's hand anchor to the controller's orientation.
using UnityEngine;

public class OVRCameraRig : MonoBehaviour
{
	public static Quaternion HeadRotation = Quaternion.identity;

	public Transform centerEyeAnchor;
	public Transform leftHandAnchor;
	public Transform rightHandAnchor;

	void Awake()
	{
		centerEyeAnchor = FindDescendant(transform, "CenterEyeAnchor");
		leftHandAnchor = FindDescendant(transform, "LeftHandAnchor");
		rightHandAnchor = FindDescendant(transform, "RightHandAnchor");
	}

	void Update()
	{
		centerEyeAnchor.localRotation = HeadRotation;
		OVRInput.Controller c = OVRInput.GetActiveController();
		if (c == OVRInput.Controller.LTrackedRemote) leftHandAnchor.localRotation = OVRInput.GetLocalControllerRotation(c);
		if (c == OVRInput.Controller.RTrackedRemote) rightHandAnchor.localRotation = OVRInput.GetLocalControllerRotation(c);
	}

	static Transform FindDescendant(Transform t, string childName)
	{
		for (int i = 0; i < t.childCount; i++)
		{
			Transform c = t.GetChild(i);
			if (c.name == childName) return c;
			c = FindDescendant(c, childName);
			if (c != null) return c;
		}
		return null;
	}
}
