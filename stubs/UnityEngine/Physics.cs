// Stand-in for the Unity engine's physics (engine not rebuilt): colliders and bodies keep the values set on
// them; nothing is simulated, so a raycast hits nothing.
namespace UnityEngine
{
	public class Collider : Component
	{
		public bool enabled { get; set; } = true;
		public bool isTrigger { get; set; }
	}
	public class BoxCollider : Collider { }
	public class Collider2D : Behaviour
	{
		public bool isTrigger { get; set; }
		public Bounds bounds { get; set; }
	}

	public struct Bounds
	{
		public Vector3 center { get; set; }
		public Vector3 size { get; set; }
		public Bounds(Vector3 center, Vector3 size) { this.center = center; this.size = size; }
	}

	public class Rigidbody : Component
	{
		public Vector3 velocity { get; set; }
	}
	public class Rigidbody2D : Component
	{
		public Vector2 velocity { get; set; }
	}

	public struct RaycastHit
	{
		public Collider collider { get; set; }
		public Vector3 point { get; set; }
		public Transform transform => collider?.transform;
	}

	public static class Physics
	{
		public static bool Raycast(Vector3 origin, Vector3 direction, out RaycastHit hitInfo, float maxDistance) { hitInfo = default; return false; }
	}
}
