using UnityEngine;

public class CircularMotion : MonoBehaviour
{
	public Transform orbitPoint;
	public bool clockWise;
	private float speed;
	private float radius;
	private float angle;
	public float orbitTime = 5f;

	private void Start()
	{

		// The radius is fixed from the starting distance, but the anchor's current position is
		// used every frame.
		radius = Vector2.Distance(transform.position, orbitPoint.position);

		speed = 2f * Mathf.PI / orbitTime;	
    
	    if(clockWise)
	    {
	    	speed *= -1f;
	    }
	}

	private void Update()
	{

		// The angle advances by speed radians a second and is read as degrees below.
		angle += speed * Mathf.Rad2Deg * Time.deltaTime;

		Vector3 pos = transform.position;

		pos.x = Mathf.Cos(angle * Mathf.Deg2Rad) * radius + orbitPoint.position.x;
		pos.y = Mathf.Sin(angle * Mathf.Deg2Rad) * radius + orbitPoint.position.y;
		pos.z = 0f;//because 2D

		transform.position = pos;
	}
}
