// Stand-in for the Oculus gaze pointer (OVRGazePointer): the cursor the game places where the
// gaze meets the board; pointerDepthLimit is the depth the game allows it.
using UnityEngine;

public class OVRGazePointer : MonoBehaviour
{
	public float pointerDepthLimit = -1f;

	public void SetPosition(Vector3 pos)
	{
		transform.position = pos;
	}

	public void SetPosition(Vector3 pos, Vector3 normal)
	{
		transform.position = pos;
		transform.rotation = Quaternion.LookRotation(normal);
	}
}
