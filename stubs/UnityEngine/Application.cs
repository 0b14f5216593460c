// Stand-in for the Unity engine's Application, Screen and SystemInfo (engine not rebuilt).
// Settings: PERSISTENT_DATA_PATH points Application.persistentDataPath (where PlayerPrefs live) elsewhere.
using System;
using System.IO;

namespace UnityEngine
{
	public enum RuntimePlatform { OSXEditor = 0, OSXPlayer = 1, WindowsPlayer = 2, WindowsEditor = 7, IPhonePlayer = 8, Android = 11, LinuxPlayer = 13, LinuxEditor = 16 }
	public enum SystemLanguage { English = 10, Unknown = 43 }
	public enum NetworkReachability { NotReachable, ReachableViaCarrierDataNetwork, ReachableViaLocalAreaNetwork }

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
		public static string streamingAssetsPath => Path.Combine(AppContext.BaseDirectory, "StreamingAssets");
		public static string temporaryCachePath => Path.GetTempPath();
		public static string version { get; set; } = "1.0";
		public static string identifier => "com.game.hrv";
		public static string productName => "Game";
		public static RuntimePlatform platform => RuntimePlatform.LinuxPlayer;
		public static bool isEditor => false;
		public static bool isMobilePlatform => false;
		public static bool isPlaying => true;
		public static bool runInBackground { get; set; }
		public static int targetFrameRate { get; set; } = -1;
		public static SystemLanguage systemLanguage => SystemLanguage.English;
		public static NetworkReachability internetReachability => NetworkReachability.ReachableViaLocalAreaNetwork;

		public static void Quit() { Debug.Log("Application.Quit"); Player.QuitRequested = true; }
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
		public static float dpi => 96f;
		public static int sleepTimeout { get; set; }
		public static bool fullScreen { get; set; }
		public static ScreenOrientation orientation { get; set; } = ScreenOrientation.LandscapeLeft;
		public static void SetResolution(int w, int h, bool fullscreen) { width = w; height = h; fullScreen = fullscreen; }
	}
	public enum ScreenOrientation { Portrait = 1, PortraitUpsideDown = 2, LandscapeLeft = 3, LandscapeRight = 4, AutoRotation = 5 }
	public static class SleepTimeout { public const int NeverSleep = -1; public const int SystemSetting = -2; }

	public enum DeviceType { Unknown, Handheld, Console, Desktop }
	public static class SystemInfo
	{
		public static string deviceModel => "Stand-in PC";
		public static string deviceName => Environment.MachineName;
		public static DeviceType deviceType => DeviceType.Desktop;
		public static string deviceUniqueIdentifier => Environment.GetEnvironmentVariable("DEVICE_ID") ?? "standin-" + Environment.MachineName.ToLowerInvariant();
		public static string operatingSystem => Environment.OSVersion.ToString();
	}
}
