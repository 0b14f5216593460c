// Stand-in for the Unity engine's Input and Handheld (engine not rebuilt): no key, button or touch is ever
// down; the mouse rests where it was last put. Handheld vibrates nothing.
namespace UnityEngine
{
	public enum KeyCode { None = 0, Escape = 27, Space = 32 }

	public static class Input
	{
		public static Vector3 mousePosition { get; set; }
		public static int touchCount => 0;
		public static bool GetKey(KeyCode key) => false;
		public static bool GetKeyDown(KeyCode key) => false;
		public static bool GetKeyUp(KeyCode key) => false;
		public static bool GetMouseButton(int button) => false;
		public static bool GetMouseButtonDown(int button) => false;
		public static bool GetMouseButtonUp(int button) => false;
	}

	public enum FullScreenMovieControlMode { Full, Minimal, CancelOnInput, Hidden }
	public enum FullScreenMovieScalingMode { None, AspectFit, AspectFill, Fill }

	public static class Handheld
	{
		public static void Vibrate() { }
		public static bool PlayFullScreenMovie(string path, Color bgColor, FullScreenMovieControlMode controlMode, FullScreenMovieScalingMode scalingMode) => true;
	}
}
