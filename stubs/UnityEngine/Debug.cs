// Stand-in for the Unity engine's Debug (engine not rebuilt): the log goes to the console.
using System;

namespace UnityEngine
{
	public static class Debug
	{
		public static bool isDebugBuild => false;
		public static void Log(object message) => Console.WriteLine(message);
		public static void LogWarning(object message) => Console.WriteLine("Warning: " + message);
		public static void LogError(object message) => Console.WriteLine("Error: " + message);
		public static void LogException(Exception exception) => Console.WriteLine("Exception: " + exception);
	}
}
