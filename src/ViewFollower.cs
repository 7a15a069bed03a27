/*
 * Keeps this object's yaw within range degrees of the main camera's yaw and drops pitch and roll.
 */
using UnityEngine;

public class ViewFollower : MonoBehaviour
{
	float currentAngle;
	public float range;
	void Start ()
	{
		currentAngle = 0;
	}
	
	// Update is called once per frame
	void Update ()
	{
		Transform cam = Camera.main.transform;
		Vector3 camera = cam.rotation.eulerAngles;
		camera.x = camera.z = 0;

		var angleDiff = camera.y - currentAngle;
		// Wraps the difference into -180..180. For example, camera 10 and current 350 give 20, and
		// with a range of 15 the current angle becomes 355.
		angleDiff = (angleDiff + 540) % 360 - 180;

		if (angleDiff > range)
		{
			currentAngle = (currentAngle + (angleDiff - range)) % 360;
		}
		else if (angleDiff < -range)
		{
			currentAngle = (currentAngle + (angleDiff + range) + 360) % 360;
		}


		camera.y = currentAngle;
		Quaternion q = Quaternion.Euler(camera);

		transform.rotation = q;
	}
}
