// Stand-in for Unity's physics components (Rigidbody, colliders): state only, no simulation.
namespace UnityEngine
{
	public class Rigidbody : Component
	{
		public Vector3 velocity;
	}

	public class Collider : Component
	{
		public bool enabled = true;
	}

	public class BoxCollider : Collider { }

	public class SphereCollider : Collider
	{
		public float radius = 0.5f;
	}
}
