// Stand-in for the Unity engine's scene management (engine not rebuilt): a scene load destroys the
// objects that were not kept with DontDestroyOnLoad, changes the active scene and fires sceneLoaded.
// Scenes are not written: a loaded scene holds no objects of its own (the host builds them on sceneLoaded).
using System;
using System.Collections.Generic;
using System.Linq;

namespace UnityEngine.SceneManagement
{
	public enum LoadSceneMode { Single }

	public struct Scene
	{
		public string name { get; }
		internal Scene(string n) { name = n; }
		public int buildIndex => SceneManager.BuildScenes.IndexOf(name);
	}

	public static class SceneManager
	{
		// The build's scene list, so that a scene can be loaded by index: the first scene, then the ones it leads to.
		public static List<string> BuildScenes { get; } = new List<string> { "StartScene", "LoadingScreen", "MainMenu", "FindingDuel", "CotS_MainGame", "UnlockedCardScene" };
		internal static Scene s_active = new Scene("StartScene");
		static string s_pending;

		public static event Action<Scene, LoadSceneMode> sceneLoaded;

		internal static void Reset(string first) { s_active = new Scene(first); s_pending = null; }

		public static Scene GetActiveScene() => s_active;
		public static void LoadScene(string sceneName) => LoadScene(sceneName, LoadSceneMode.Single);
		public static void LoadScene(string sceneName, LoadSceneMode mode) { s_pending = sceneName; }
		public static void LoadScene(int sceneBuildIndex) => LoadScene(sceneBuildIndex < BuildScenes.Count ? BuildScenes[sceneBuildIndex] : "Scene" + sceneBuildIndex);

		// Called at the end of a frame: the pending load takes place.
		internal static void ProcessPending()
		{
			if (s_pending == null) return;
			string next = s_pending;
			s_pending = null;
			foreach (var go in Player.s_objects.Where(g => g.transform.parent == null && !g.m_dontDestroy).ToList())
				if (Object.Alive(go)) go.DestroyNow();
			s_active = new Scene(next);
			Debug.Log("[engine] scene loaded: " + next);
			sceneLoaded?.Invoke(s_active, LoadSceneMode.Single);
			Player.Broadcast("OnLevelWasLoaded", s_active.buildIndex);
		}
	}
}
