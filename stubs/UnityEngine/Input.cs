// Stand-in for the Unity engine's Input and Handheld (engine not rebuilt): no key is ever down (no keyboard
// is read); Handheld vibrates nothing and plays no movie.
namespace UnityEngine
{
	public enum KeyCode { Escape = 27 }

	public static class Input
	{
		public static bool GetKey(KeyCode key) => false;
		public static bool GetKeyDown(KeyCode key) => false;
	}

	public enum FullScreenMovieControlMode { CancelOnInput = 2 }
	public enum FullScreenMovieScalingMode { AspectFill = 2 }

	public static class Handheld
	{
		public static void Vibrate() { }
		public static bool PlayFullScreenMovie(string path, Color bgColor, FullScreenMovieControlMode controlMode, FullScreenMovieScalingMode scalingMode) => true;
	}
}
