// Stand-in for the Unity engine's Application, Screen and SystemInfo (engine not rebuilt).
// Settings: PERSISTENT_DATA_PATH points Application.persistentDataPath (where PlayerPrefs live) elsewhere.
using System;
using System.IO;

namespace UnityEngine
{
	public enum NetworkReachability { NotReachable, ReachableViaLocalAreaNetwork = 2 }

	public static class Application
	{
		static string s_dataPath;
		public static string persistentDataPath
		{
			get
			{
				if (s_dataPath == null)
					s_dataPath = Environment.GetEnvironmentVariable("PERSISTENT_DATA_PATH") is string p && p != ""
						? p : Path.Combine(Environment.GetFolderPath(Environment.SpecialFolder.LocalApplicationData), "hrv-game");
				Directory.CreateDirectory(s_dataPath);
				return s_dataPath;
			}
			set { s_dataPath = value; PlayerPrefs.Reload(); }
		}
		public static string dataPath => AppContext.BaseDirectory;
		public static string version { get; set; } = "1.0";
		public static string identifier => "com.game.hrv";
		/// <summary>
		/// Always reports a local network connection, whereas Unity reports the device's actual
		/// reachability.
		/// </summary>
		public static NetworkReachability internetReachability => NetworkReachability.ReachableViaLocalAreaNetwork;

		/// <summary>
		/// Only logs and sets a flag here, where Unity's Quit shuts the player down.
		/// </summary>
		public static void Quit() { Debug.Log("Application.Quit"); Player.QuitRequested = true; }
		/// <summary>
		/// Only logs the URL, where Unity opens it.
		/// </summary>
		public static void OpenURL(string url) => Debug.Log("Application.OpenURL: " + url);

		public static int loadedLevel => SceneManagement.SceneManager.GetActiveScene().buildIndex;
		public static string loadedLevelName => SceneManagement.SceneManager.GetActiveScene().name;
		public static void LoadLevel(int index) => SceneManagement.SceneManager.LoadScene(index);
		public static void LoadLevel(string name) => SceneManagement.SceneManager.LoadScene(name);
	}

	public static class Screen
	{
		public static int width { get; set; } = 1920;
		public static int height { get; set; } = 1080;
		public static int sleepTimeout { get; set; }
		public static void SetResolution(int w, int h, bool fullscreen) { width = w; height = h; }
	}
	public static class SleepTimeout { public const int NeverSleep = -1; public const int SystemSetting = -2; }

	public enum DeviceType { Desktop = 3 }
	public static class SystemInfo
	{
		public static string deviceModel => "Stand-in PC";
		public static string deviceName => Environment.MachineName;
		public static DeviceType deviceType => DeviceType.Desktop;
		public static string deviceUniqueIdentifier => Environment.GetEnvironmentVariable("DEVICE_ID") ?? "standin-" + Environment.MachineName.ToLowerInvariant();
	}
}
