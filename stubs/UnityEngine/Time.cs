// Stand-in for the Unity engine's Time (engine not rebuilt): game time advanced by the frame loop.
namespace UnityEngine
{
	public static class Time
	{
		public static float deltaTime { get; private set; }
		public static float unscaledDeltaTime { get; private set; }
		public static float time { get; private set; }
		public static float unscaledTime { get; private set; }
		public static float realtimeSinceStartup => unscaledTime;
		public static float timeScale { get; set; } = 1f;
		public static float fixedDeltaTime { get; set; } = 0.02f;

		internal static void Reset() { deltaTime = unscaledDeltaTime = time = unscaledTime = 0f; timeScale = 1f; fixedDeltaTime = 0.02f; }
		internal static void Advance(float dt)
		{
			unscaledDeltaTime = dt;
			unscaledTime += dt;
			deltaTime = dt * timeScale;
			time += deltaTime;
		}
	}
}
