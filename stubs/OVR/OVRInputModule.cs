// Stand-in for the Oculus event-system input module (OVRInputModule): holds the transforms that
// give the pointer ray's origin and direction; the host delivers the pointer events.
using UnityEngine;
using UnityEngine.EventSystems;

public class OVRInputModule : BaseInputModule
{
	public Transform rayTransformPos;
	public Transform rayTransformDir;
}
