// The start: plays the Unity player's part for the game. It builds the scenes it knows when they load (the first
// scene, StartScene.cs; the loading screen; the main menu, MainMenuScene.cs; the finding-duel scene; the duel scene,
// DuelScene.cs; the chest after it, UnlockedCardScene.cs), runs the frames, prints the game's log (Debug.Log goes
// to the console) with a few lines of its own, gives the taps a player would give through the handlers the buttons
// call, and stops back in the main menu after one duel, or when the game quits or loads a scene built nowhere here.
// Settings: GAME_SERVER_URL (the server stand-in), HRM_RR_FILE (the RR intervals the sensor replays),
// PERSISTENT_DATA_PATH (where PlayerPrefs live). Usage: host [first scene, default StartScene] (e.g. CotS_MainGame).
using System;
using System.Collections.Generic;
using System.Linq;
using TouchScript.Gestures;
using UnityEngine;
using UnityEngine.SceneManagement;

static class Program
{
	const float MaxSeconds = 900f;   // game time cap
	const int BeatsPerLine = 5;
	const float MenuLoadSeconds = 2f;   // the menu pages' loads from the server
	const int FramesPerTap = 30;

	static StartScene s_start;
	static MainMenuScene s_menu;
	static OpenChestFlow s_chest;
	static float s_loadedAt;
	static int s_menus;
	static bool s_direct, s_duel, s_done;
	static string s_unbuilt;
	static bool s_elvaNoTapped, s_policyTapped, s_logoShown, s_revealed, s_found, s_connected, s_schoolTablet;
	static int s_beats, s_batch, s_cached, s_sent;
	static string s_session = "", s_sensorStatus = "";

	static readonly Dictionary<string, Action> s_scenes = new Dictionary<string, Action>
	{
		["StartScene"] = () => s_start = StartScene.Build(),
		// The loading screen holds a SceneLoader that carries on to the scene parked for it.
		["LoadingScreen"] = () => new GameObject("SceneLoader").AddComponent<SceneLoader>(),
		["MainMenu"] = () => s_menu = MainMenuScene.Build(),
		["FindingDuel"] = () => FindingDuelScene.Build(),
		["CotS_MainGame"] = () => DuelScene.Build(s_start == null),
		["UnlockedCardScene"] = () => s_chest = UnlockedCardScene.Build().openChestFlow,
	};

	static int Main(string[] args)
	{
		string first = args.Length > 0 ? args[0] : "StartScene";
		Console.WriteLine("[host] server " + (Environment.GetEnvironmentVariable("GAME_SERVER_URL") ?? "(GAME_SERVER_URL not set)")
			+ ", PlayerPrefs in " + Application.persistentDataPath);
		Player.Reset(first);
		SceneManager.sceneLoaded += (scene, mode) => Load(scene.name);
		s_direct = first == GlobalConsts.vsAIScene;
		if (s_direct) DuelPlay.KeptObjects();
		Load(first);

		float end = Time.time + MaxSeconds;
		while (s_unbuilt == null && !s_done && !Player.QuitRequested && Time.time < end)
		{
			Player.Frame();
			if (s_start != null) { Taps(); Watch(); Round(); }
			if (s_duel) DuelPlay.Frame();
		}
		// The objects kept across loads (the sensor reader, the uploader) go on in the unbuilt scene until the
		// beats of the session have reached the server.
		for (float upload = Time.time + 12f; s_unbuilt != null && s_start != null && s_sent == 0 && !Player.QuitRequested && Time.time < upload; )
		{
			Player.Frame();
			Watch();
		}

		// Back in the menu, the player stays until the game has stored no upload as still in flight (it stores them at most
		// every 7 s), so that the next start doesn't send again what the server took.
		for (float stay = Time.time + 20f; s_done && Time.time < stay && (PlayerPrefs.GetString(CachedDataLogging.shiftOngoingPP, "[]") != "[]"
			|| PlayerPrefs.GetString(DataLoggingEvents.shiftOngoingPP, "[]") != "[]"); )
		{
			Player.Frame();
			Watch();
		}

		string why = s_done ? "back in the main menu after the duel" : s_unbuilt != null ? "the game loaded " + s_unbuilt + (s_direct ? ", after the direct duel" : ", a scene host/ doesn't build")
			: Player.QuitRequested ? "the game quit" : "time cap of " + MaxSeconds + " s reached";
		Console.WriteLine("[host] stopped after " + Player.FrameCount + " frames, " + Time.time.ToString("0.0") + " s: " + why);
		return s_done || s_unbuilt != null || Player.QuitRequested ? 0 : 1;
	}

	static void Load(string scene)
	{
		Console.WriteLine("[host] scene loaded: " + scene);
		if (scene == "CotS_MainGame" && s_start != null)
			Console.WriteLine("[host] search over after " + (Time.time - s_loadedAt).ToString("0") + " s: " + (ConnectionSettings.GameMode == GAMEMODE.SINGLEPLAYER
				? "nobody found on the match server, the duel against the AI" : "a rival found") + " with the player's deck " + string.Join(", ", PlayerMetaData.GetActiveDeck()));
		s_loadedAt = Time.time;
		s_duel = scene == "CotS_MainGame";
		// The direct duel start ends as the duel is left.
		if (!s_scenes.TryGetValue(scene, out Action build) || s_direct && scene != GlobalConsts.vsAIScene) { s_unbuilt = scene; return; }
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
		if (!s_schoolTablet && (s_schoolTablet = PlayerMetaData.GetIsSchoolTablet()))
			Console.WriteLine("[host] school tablet: the device is marked as one (its sensor is on the school's list)");
		string status = s_start.Reader.GetStatusStr();
		if (!s_connected && status != s_sensorStatus) Console.WriteLine("[host] sensor status at " + Time.time.ToString("0") + " s: " + status.Replace("\n", " "));
		s_sensorStatus = status;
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

	// The round a player plays from the main menu, through the handlers the buttons call: the pages loaded, Find a
	// Duel; after the duel, the chest tapped open card by card and closed; back in the menu, what the server holds.
	static void Round()
	{
		if (s_menu != null && Time.time > s_loadedAt + MenuLoadSeconds)
		{
			Console.WriteLine("[host] main menu loaded: " + s_menu.Report());
			if (s_menus++ == 0)
			{
				Console.WriteLine("[host] tap: Find a Duel");
				s_menu.Duel.findDuelButton.GetComponent<TapGesture>().Tap();
			}
			else ServerHolds();
			s_menu = null;
		}
		if (s_chest == null || Player.FrameCount % FramesPerTap != 0 || !s_chest.mainAnim.GetComponent<Animator>().GetBool("Play")) return;
		if (!s_chest.mainAnim.GetComponent<Animator>().GetBool("End"))
		{
			s_chest.GetComponent<TapGesture>().Tap();
			return;
		}
		string[] cards = s_chest.rewardPos[0].GetComponentsInChildren<ChestItemController>().Select(c => c.GetUICard().GetCard().cardId).ToArray();
		Console.WriteLine("[host] chest opened: " + s_chest.rewardGoldPrefab.uiText.text + " gold, " + (cards.Length == 0 ? "no cards" : "cards " + string.Join(", ", cards)) + "; tap: Done");
		s_chest.btnDone.GetComponent<TapGesture>().Tap();
		s_chest.mainAnim.AnimEndCBInt(0);   // the closing clip's end event
		s_chest = null;
	}

	// Back in the main menu: the player's record as the server now answers it, through the game's own calls.
	static void ServerHolds()
	{
		int answers = 0;
		Action done = () => { if (++answers == 3) s_done = true; };
		DataLogging.S_DoGetPlayerLeaderboardData(PlayerMetaData.GetPlayerId(), lbd =>
		{
			Console.WriteLine("[host] server: gold " + lbd?.gold + ", medals " + lbd?.medals + ", MMR " + PlayerMetaData.GetPlayerMMR());
			done();
		});
		DataLogging.S_GetDecks(PlayerMetaData.GetPlayerId(), decks =>
		{
			foreach (DataLogging.DeckData d in decks ?? new DataLogging.DeckData[0])
				Console.WriteLine("[host] server: deck " + d.id + " (tribe " + d.tribe + "), " + d.wins + " wins, " + d.loses + " losses");
			done();
		});
		DataLogging.S_GetInventory(r =>
		{
			Console.WriteLine("[host] server: inventory of " + PlayerMetaData.GetInventoryCardData().Length + " cards: "
				+ string.Join(", ", PlayerMetaData.GetInventoryCardData().GroupBy(c => c.cardId).Select(g => g.Key + (g.Count() > 1 ? " x" + g.Count() : ""))));
			done();
		});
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
