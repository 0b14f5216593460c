// The start: plays the Unity player's part for the game. It builds the scenes it knows when they load (the first
// scene, StartScene.cs; the loading screen; the duel scene, DuelScene.cs), runs the frames, prints the game's log
// (Debug.Log goes to the console) with a few lines of its own, gives the taps a player would give through the
// handlers the buttons call, and stops when the game quits or loads a scene built nowhere here.
// Settings: GAME_SERVER_URL (the server stand-in), HRM_RR_FILE (the RR intervals the sensor replays),
// PERSISTENT_DATA_PATH (where PlayerPrefs live). Usage: host [first scene, default StartScene] (e.g. CotS_MainGame).
using System;
using System.Collections.Generic;
using UnityEngine;
using UnityEngine.SceneManagement;

static class Program
{
	const float MaxSeconds = 900f;   // game time cap
	const int BeatsPerLine = 5;

	static StartScene s_start;
	static bool s_duel;
	static string s_unbuilt;
	static bool s_elvaNoTapped, s_policyTapped, s_logoShown, s_revealed, s_found, s_connected;
	static int s_beats, s_batch, s_cached, s_sent;
	static string s_session = "";

	static readonly Dictionary<string, Action> s_scenes = new Dictionary<string, Action>
	{
		["StartScene"] = () => s_start = StartScene.Build(),
		// The loading screen holds a SceneLoader that carries on to the scene parked for it.
		["LoadingScreen"] = () => new GameObject("SceneLoader").AddComponent<SceneLoader>(),
		["CotS_MainGame"] = () => DuelScene.Build(s_start == null),
	};

	static int Main(string[] args)
	{
		string first = args.Length > 0 ? args[0] : "StartScene";
		Console.WriteLine("[host] server " + (Environment.GetEnvironmentVariable("GAME_SERVER_URL") ?? "(GAME_SERVER_URL not set)")
			+ ", PlayerPrefs in " + Application.persistentDataPath);
		Player.Reset(first);
		SceneManager.sceneLoaded += (scene, mode) => Load(scene.name);
		if (first == "CotS_MainGame") DuelPlay.KeptObjects();
		Load(first);

		float end = Time.time + MaxSeconds;
		while (s_unbuilt == null && !Player.QuitRequested && Time.time < end)
		{
			Player.Frame();
			if (s_start != null) { Taps(); Watch(); }
			if (s_duel) DuelPlay.Frame();
		}
		// The objects kept across loads (the sensor reader, the uploader) go on in the unbuilt scene until the
		// beats of the session have reached the server.
		for (float upload = Time.time + 12f; s_unbuilt != null && s_start != null && s_sent == 0 && !Player.QuitRequested && Time.time < upload; )
		{
			Player.Frame();
			Watch();
		}

		string why = s_unbuilt != null ? "the game loaded " + s_unbuilt + ", a scene host/ doesn't build"
			: Player.QuitRequested ? "the game quit" : "time cap of " + MaxSeconds + " s reached";
		Console.WriteLine("[host] stopped after " + Player.FrameCount + " frames, " + Time.time.ToString("0.0") + " s: " + why);
		return s_unbuilt != null || Player.QuitRequested ? 0 : 1;
	}

	static void Load(string scene)
	{
		Console.WriteLine("[host] scene loaded: " + scene);
		s_duel = scene == "CotS_MainGame";
		if (!s_scenes.TryGetValue(scene, out Action build)) { s_unbuilt = scene; return; }
		build();
		if (scene != "StartScene") return;
		DebugPlayerUI.AddOnAddSystemTextDel(text => Console.WriteLine("[game] " + text));
		HRVReader.AddRRDelegate(OnBeat);
	}

	static void OnBeat(double rr)
	{
		if (++s_beats % BeatsPerLine != 0 && s_beats != 1) return;
		Console.WriteLine("[host] beat " + s_beats + ": rr " + rr + " ms, HRV score " + HRVReader.GetHRVScore().ToString("0.000")
			+ ", pulse " + HRVReader.GetPulseRate() + ", session " + (CachedDataLogging.sessionId == "" ? "none" : CachedDataLogging.sessionId));
	}

	// Host lines for what the game logs nowhere outside a debug build: the splash, the sensor, the session, the beat batches.
	static void Watch()
	{
		if (!s_logoShown && s_start.Splash && s_start.Splash.ElvaNoGO && s_start.Splash.ElvaNoGO.activeSelf)
		{
			s_logoShown = true;
			Console.WriteLine("[host] splash: studio logo shown");
		}
		if (!s_revealed && s_start.Login && s_start.Login.gameObject.activeSelf)
		{
			s_revealed = true;
			Console.WriteLine("[host] splash done: the login screen is revealed");
		}
		if (!s_found && s_start.ConnectAnim && s_start.ConnectAnim.GetDeviceNum() > 0)
		{
			s_found = true;
			Console.WriteLine("[host] sensor found: " + s_start.ConnectAnim.GetDeviceNum() + " device(s) listed on the connection screen");
		}
		if (!s_connected && HRVReader.GetState() == HRVReader.MenuState.CONNECTED && s_start.Reader.m_heartrate != null)
		{
			s_connected = true;
			Console.WriteLine("[host] sensor connected: " + s_start.Reader.m_heartrate.Name + " (" + s_start.Reader.m_heartrate.Adress + ")");
		}
		if (CachedDataLogging.sessionId != s_session)
		{
			s_session = CachedDataLogging.sessionId;
			Console.WriteLine(s_session == "" ? "[host] session ended" : "[host] session " + s_session + " started on the server");
		}
		int batch = CachedDataLogging.batchData == null ? 0 : CachedDataLogging.batchData.data.Count;
		if (batch < s_batch) Console.WriteLine("[host] batch of " + s_batch + " beats sent to the server (" + (s_sent += s_batch) + " so far)");
		s_batch = batch;
		int cached = CachedDataLogging.shiftCachedData == null ? 0 : CachedDataLogging.shiftCachedData.Count;
		if (cached != s_cached) Console.WriteLine("[host] batches kept for resending: " + cached);
		s_cached = cached;
	}

	// The player's taps, through the handlers the buttons call: OK on the full-game prompt and on the privacy policy.
	static void Taps()
	{
		if (!s_elvaNoTapped && s_start.ElvaNo != null && s_start.ElvaNo.mainGO != null && s_start.ElvaNo.mainGO.activeSelf)
		{
			s_elvaNoTapped = true;
			Console.WriteLine("[host] tap: full-game prompt, first answer");
			s_start.ElvaNo.FirstYes();
		}
		if (!s_policyTapped && s_start.Policy != null && s_start.Policy.gameObject.activeSelf)
		{
			s_policyTapped = true;
			Console.WriteLine("[host] tap: privacy policy OK");
			s_start.Policy.OnTapOK();
		}
	}
}
