// Stand-in for the Unity engine's physics (engine not rebuilt): colliders and bodies keep the values set on
// them; nothing is simulated, so a raycast hits nothing.
namespace UnityEngine
{
	public class Collider : Component { }
	public class BoxCollider : Collider { }
	public class Collider2D : Behaviour
	{
		public Bounds bounds { get; set; }
	}

	public struct Bounds
	{
		public Vector3 size { get; set; }
	}

	public class Rigidbody2D : Component
	{
		public Vector2 velocity { get; set; }
	}

	public struct RaycastHit
	{
		public Vector3 point { get; set; }
	}

	public static class Physics
	{
		public static bool Raycast(Vector3 origin, Vector3 direction, out RaycastHit hitInfo, float maxDistance) { hitInfo = default; return false; }
	}
}
