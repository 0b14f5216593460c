using System.IO;
using UnityEngine;
using UnityEngine.SceneManagement;
using Xunit;

namespace Tests
{
	public class EngineTests
	{
		// SceneLoader with the loading screen: the target is parked, the loading scene is loaded,
		// and the SceneLoader there loads the target after its delay.
		[Fact]
		public void SceneLoaderGoesThroughTheLoadingScreen()
		{
			Player.Reset();
			string loaded = null;
			System.Action<Scene, LoadSceneMode> build = (s, m) =>
			{
				loaded = s.name;
				if (s.name == "LoadingScreen") new GameObject("loader").AddComponent<SceneLoader>();
			};
			SceneManager.sceneLoaded += build;
			try
			{
				var first = new GameObject("first").AddComponent<SceneLoader>();
				Player.Frame();
				SceneLoader.LoadScene("MainMenu", true, 0.5f);
				Player.Frame();
				Assert.Equal("LoadingScreen", loaded);
				Assert.True(first == null);
				Assert.Equal("MainMenu", SceneLoader.GetSceneToLoad());
				Player.RunFrames(10);
				Assert.Equal("LoadingScreen", SceneManager.GetActiveScene().name);
				Assert.True(Player.RunUntil(() => loaded == "MainMenu", 2f));
				Assert.Equal("", SceneLoader.GetSceneToLoad());
			}
			finally { SceneManager.sceneLoaded -= build; }
		}

		// PlayerPrefs outlive the run: the privacy policy's answer is read back from the file.
		[Fact]
		public void PlayerPrefsPersistInTheDataFolder()
		{
			string dir = Directory.CreateTempSubdirectory().FullName;
			Application.persistentDataPath = dir;
			Player.Reset();
			var pp = new GameObject("pp").AddComponent<PrivatePolicy>();
			Assert.False(pp.CheckDonePrivatePolicyPlayerPref());
			pp.SetDonePrivatePolicy();
			Player.Reset();
			Assert.True(new GameObject("pp").AddComponent<PrivatePolicy>().CheckDonePrivatePolicyPlayerPref());
			Assert.True(File.Exists(Path.Combine(dir, "playerprefs.json")));
		}
	}
}
