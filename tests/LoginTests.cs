using System;
using System.IO;
using System.Linq;
using System.Net;
using System.Net.Sockets;
using System.Reflection;
using GameAnalyticsSDK;
using ServerStandIn;
using UnityEngine;
using Xunit;

namespace Tests
{
	// A device with the game installed: PlayerPrefs in a fresh directory, the server stand-in in-process on a free
	// port (GAME_SERVER_URL), and launches of the game in this world.
	sealed class Backend : IDisposable
	{
		/// <summary>
		/// Held for the Backend's lifetime and disposed in Dispose. Data is the server's store,
		/// which tests read and sometimes seed directly.
		/// </summary>
		public readonly Running Server;
		public ServerData Data => Server.Data;

		public Backend()
		{
			// Set first, so every launch in this Backend reads and writes the same PlayerPrefs
			// file until a test points it elsewhere.
			Application.persistentDataPath = Directory.CreateTempSubdirectory("prefs").FullName;
			// Port 0 lets the system pick a free port. The listener is stopped at once so the
			// server can bind to that port.
			var l = new TcpListener(IPAddress.Loopback, 0);
			l.Start();
			int port = ((IPEndPoint)l.LocalEndpoint).Port;
			l.Stop();
			Server = GameServer.Start(port, Path.Combine(AppContext.BaseDirectory, "Resources", "CardData"),
				Path.Combine(AppContext.BaseDirectory, "users.txt"));
			Environment.SetEnvironmentVariable("GAME_SERVER_URL", Server.Url);
			// The constructor ends with a launch, so a new Backend is ready for a first run.
			NewProcess();
		}

		// A new run of the game on this device: a fresh world, the statics the login and upload keep as at launch,
		// the PlayerPrefs kept.
		public static void NewProcess()
		{
			Player.Reset();
			// The same caching fields are reset by name on both types. A null value here means the
			// field type's default, so value-type fields get zero or false and reference fields
			// get null.
			foreach (Type t in new[] { typeof(CachedDataLogging), typeof(DataLoggingEvents) })
				Static(t, ("batchData", null), ("shiftCachedData", null), ("cachedOngoingData", null), ("ongoingData", null), ("currFail", null),
					("cacheOngoingFlag", null), ("cachedOngoingPPEmpty", null), ("cacheOngoingTimer", 2f), ("currShiftPP", ""), ("hasCachedDataUpdate", true),
					("saveToPPTimer", 1f));
			// These fields exist only on CachedDataLogging, including the sessionId that the login
			// test compares with the server's session.
			Static(typeof(CachedDataLogging), ("sessionId", ""), ("currRRTimeMSAdd", null), ("checkHrvValidFlag", null), ("hasConnection", true),
				("testStat", null), ("testConnTimer", null), ("eventDict", null));
			Static(typeof(HRVReader), ("s_canStartGame", null), ("onDisconnected", null));
			Static(typeof(SceneLoader), ("loadingScreen_scene2Load", ""), ("loadingScreen_scene2LoadIdx", -1), ("loadingScreen_time", 1f));
			Static(typeof(CotSTutorialPanel), ("tutorialData", null));
			Static(typeof(PlayerMetaData), ("s_sensorDatas", null), ("s_schoolSensorDatas", null));
			PlayerMetaData.ResetPMD();
			SplashScreenAnim.hasShown = true; // the splash is not what these tests are about
		}

		/// <summary>
		/// Sets named static fields through reflection, public or not. A name the type lacks gives
		/// a null FieldInfo, and SetValue then throws a NullReferenceException.
		/// </summary>
		static void Static(Type t, params (string name, object value)[] fields)
		{
			foreach (var (name, value) in fields)
			{
				FieldInfo f = t.GetField(name, BindingFlags.Static | BindingFlags.Public | BindingFlags.NonPublic);
				// Activator.CreateInstance on a value type gives its zero value, e.g. 0, false or
				// 0f.
				f.SetValue(null, value ?? (f.FieldType.IsValueType ? Activator.CreateInstance(f.FieldType) : null));
			}
		}

		// The first scene, run until the login chain ends (OnDoneLogin or the tutorial unblock the game), the
		// privacy policy accepted if it shows; returns whether it showed.
		public static bool LogIn(StartScene s)
		{
			bool shown = false;
			Assert.True(Player.RunUntil(() =>
			{
				// The policy is accepted only the first time it is seen active, so OnTapOK is not
				// tapped again while the panel is still closing.
				if (s.Policy.gameObject.activeSelf && !shown) { shown = true; s.Policy.OnTapOK(); }
				// The loop ends once s_canStartGame is set, with up to 120 s of game time allowed.
				return HRVReader.s_canStartGame;
			}, 120f));
			return shown;
		}

		/// <summary>
		/// Starts a request that reports an int through its callback, then waits up to 10 s of game
		/// time for the answer. The callers treat 0 as success.
		/// </summary>
		public static int Call(Action<GlobalConsts.DelegateInt> call)
		{
			// Nullable, so a callback reporting 0 can be told apart from no answer yet.
			int? r = null;
			call(x => r = x);
			Assert.True(Player.RunUntil(() => r.HasValue, 10f));
			return r.Value;
		}

		// A signed-in guest in a menu scene, made through DataLogging's own calls (token, card map, user).
		public User SignedIn(string name = "Tester")
		{
			new GameObject("DataLogging").AddComponent<DataLogging>();
			new GameObject("SceneLoader").AddComponent<SceneLoader>();
			// The token, the card id map and the user are requested in that order, and each must
			// return 0 before the next starts. The user is then found on the server by the same
			// nsl-prefixed external id.
			Assert.Equal(0, Call(DataLogging.S_GetNewAuthHeader));
			Assert.Equal(0, Call(DataLogging.S_InitCardIdMapper));
			Assert.Equal(0, Call(cb => DataLogging.S_CreateUser("nsl" + name, "android", name, null, cb)));
			return Data.FindUser("nsl" + name);
		}

		/// <summary>
		/// Resets the world before stopping the server, then clears the URL so the next test starts
		/// without it.
		/// </summary>
		public void Dispose()
		{
			Player.Reset();
			Server.Dispose();
			Environment.SetEnvironmentVariable("GAME_SERVER_URL", null);
		}
	}

	// Logging in and keeping the account, through CotSLoginInit and the account popups, on the server stand-in.
	public class LoginTests
	{
		[Fact]
		public void NewGuestThenReturningGuestLogInThroughCotSLoginInit()
		{
			using var b = new Backend();
			StartScene s = StartScene.Build();
			// A fresh device shows the privacy policy, so LogIn must report that it was shown.
			Assert.True(Backend.LogIn(s));

			// The login stored the external id in PlayerPrefs, and the server's user with that id
			// must be the one PlayerMetaData holds.
			User u = b.Data.FindUser(PlayerPrefs.GetString("settings_nslEid", ""));
			Assert.Equal(PlayerMetaData.GetPlayerId(), u.Id);
			Assert.Equal((u.Name, "android", 1), (PlayerMetaData.GetUsername(), u.Type, u.Terms));
			// The new account owns exactly the default cards, and all of them are in its single
			// deck.
			Assert.Equal(PlayerMetaData.GetDefaultDeck().OrderBy(c => c), b.Data.CardStringIdsOf(u.Id).OrderBy(c => c));
			Deck deck = Assert.Single(b.Data.DecksOf(u.Id));
			Assert.Equal(b.Data.UserCards.Where(c => c.UserId == u.Id).Select(c => c.Id).OrderBy(i => i), deck.Cards.Select(c => c.UserCardId).OrderBy(i => i));
			Assert.Equal(deck.Id, PlayerMetaData.GetDeckInfo().deckId);
			Assert.Equal(b.Data.Sessions.Single(x => x.UserId == u.Id).Id.ToString(), CachedDataLogging.sessionId);
			Assert.Equal(b.Data.Chests.Find(c => c.Name == "gold").Price, CotSChestData.GetChest("gold").cost);
			Assert.Equal(b.Data.Current.Id, Leaderboard.GetSeasonData().id);
			Assert.Equal(b.Data.Ranks.Select(r => r.Name), LeaderboardRankDataManager.GetAllRankData().Select(r => r.rankName));
			Assert.True(Player.RunUntil(() => HRVReader.GetState() == HRVReader.MenuState.SCANNING, 2f)); // OnDoneLogin starts the sensor scan

			// The next launch: the same guest, the policy not shown again, nothing added twice, a new session.
			Backend.NewProcess();
			s = StartScene.Build();
			// The policy answer kept in PlayerPrefs means the policy is not shown on the second
			// launch.
			Assert.False(Backend.LogIn(s));
			Assert.Equal(u.Id, Assert.Single(b.Data.Users).Id);
			Assert.Equal(u.Id, PlayerMetaData.GetPlayerId());
			// Still 8 cards and the same deck: the second login reused the account's data rather
			// than adding the default set again.
			Assert.Equal(8, b.Data.CardStringIdsOf(u.Id).Count);
			Assert.Equal(deck.Id, Assert.Single(b.Data.DecksOf(u.Id)).Id);
			// Each launch opens its own session, so two launches leave two sessions.
			Assert.Equal(2, b.Data.Sessions.Count(x => x.UserId == u.Id));
		}

		[Fact]
		public void ConnectingToASensorOnTheSchoolsListRegistersTheTablet()
		{
			using var b = new Backend();
			b.Data.AddSchoolSensor("02:00:00:00:00:01"); // the stand-in sensor's address
			StartScene s = StartScene.Build();
			Backend.LogIn(s);
			// The tablet record is created only after the sensor connects, which follows login, so
			// up to 60 s of game time is allowed.
			Assert.True(Player.RunUntil(() => b.Data.Tablets.Count > 0, 60f));
			Tablet t = Assert.Single(b.Data.Tablets);
			// The tablet links the player, the school's sensor and this device's identifier.
			Assert.Equal((PlayerMetaData.GetPlayerId(), b.Data.SchoolSensors[0].Id, SystemInfo.deviceUniqueIdentifier), (t.UserId, t.SensorId, t.DeviceName));
			Assert.True(PlayerMetaData.GetIsSchoolTablet());
		}

		[Fact]
		public void TutorialHookSendsANewPlayerToTheTutorialWithoutDefaultCards()
		{
			using var b = new Backend();
			// With the tutorial hook, the new player is sent to TutorialStart and the server gets
			// no cards or decks.
			StartScene s = StartScene.Build(tutorialHook: true);
			Backend.LogIn(s);
			Player.Frame();
			Assert.Equal("TutorialStart", UnityEngine.SceneManagement.SceneManager.GetActiveScene().name);
			Assert.True(CotSLoginInit.tutorialMode);
			Assert.Empty(b.Data.UserCards);
			Assert.Empty(b.Data.Decks);
		}

		[Fact]
		public void DecliningThePrivacyPolicyClosesTheGameWithoutAnAccount()
		{
			using var b = new Backend();
			StartScene s = StartScene.Build();
			Assert.True(Player.RunUntil(() => s.Policy.gameObject.activeSelf, 30f));
			// Declining makes the game ask to quit and show its quit panel; no user is created and
			// DonePrivatePolicy stays 0.
			s.Policy.OnTapQuit();
			Assert.True(Player.RunUntil(() => Player.QuitRequested, 30f));
			Assert.True(s.QuitPanel.gameObject.activeSelf);
			Assert.Empty(b.Data.Users);
			Assert.Equal(0, PlayerPrefs.GetInt("DonePrivatePolicy", 0));
		}

		[Fact]
		public void AnAccountWithoutTermsOnRecordIsAskedAgainAndTheAcceptanceIsSent()
		{
			using var b = new Backend();
			PlayerPrefs.SetInt("DonePrivatePolicy", 1); // accepted on this device, but the account has no terms
			PlayerPrefs.SetString("settings_nslEid", "nsl000000000000042");
			PlayerPrefs.SetInt("settings_prevLoginType", (int)CotSLoginInit.LOGINTYPE.NOSOCIAL);
			// Added straight into the server's data with Terms left unset, and matching the
			// external id stored in PlayerPrefs.
			b.Data.Users.Add(new User { Id = 42, ExternalId = "nsl000000000000042", Type = "android", Name = "Old" });
			StartScene s = StartScene.Build();
			// The policy shows again for this account even though the device pref says it was
			// done. Accepting it sends the acceptance, and the stored user gets Terms 1.
			Assert.True(Backend.LogIn(s));
			Assert.Equal(1, b.Data.Users[0].Terms);
			Assert.True(PlayerMetaData.GetAcceptedTerms());
			Assert.Equal(42, PlayerMetaData.GetPlayerId());
		}

		[Fact]
		public void AccountPopupsRenameLinkAnEmailAndRestoreTheAccountElsewhere()
		{
			using var b = new Backend();
			User u = b.SignedIn();
			int closed = 0;

			var rename = Popup<ChangeUsernamePopup>();
			// The close callback counts closes, so each expected count marks a request that
			// finished. Invalid input never closes the popup.
			rename.ShowPopup(() => closed++, null);
			rename.invalidValue.SetActive(false);
			rename.textInput.text = "Abc";                       // shorter than minLength: not sent
			rename.OnSubmit();
			Player.RunFrames(3);
			// invalidValue was hidden before the submit, so finding it active shows that this
			// submit set it.
			Assert.True(rename.invalidValue.activeSelf);
			Assert.Equal((0, "Tester"), (closed, u.Name));
			rename.ShowPopup(() => closed++, null);
			rename.textInput.text = "Breathmaster";
			rename.OnSubmit();
			// A valid name closes the popup once the server answers, and both the server and
			// PlayerMetaData then hold it.
			Assert.True(Player.RunUntil(() => closed == 1, 10f));
			Assert.Equal(("Breathmaster", "Breathmaster"), (u.Name, PlayerMetaData.GetUsername()));

			var link = Popup<LinkEmailPopup>();
			link.ShowPopup(() => closed++, null);
			link.invalidEmail.SetActive(false);
			link.textInput.text = "calm@breath";                 // no top-level domain: not sent
			link.OnSubmit();
			Player.RunFrames(3);
			Assert.True(link.invalidEmail.activeSelf);
			Assert.Null(u.Email);
			link.ShowPopup(() => closed++, null);
			link.textInput.text = "calm@breath.example";
			link.OnSubmit();
			Assert.True(Player.RunUntil(() => closed == 2, 10f));
			Assert.Equal(("calm@breath.example", "calm@breath.example"), (u.Email, PlayerMetaData.GetEmail()));

			// Another device: a wrong passcode is refused; asking for it again, then the right one, restores the account.
			Application.persistentDataPath = Directory.CreateTempSubdirectory("prefs").FullName;
			// A new prefs folder and a new launch stand for another device, where a different
			// guest signs in.
			Backend.NewProcess();
			b.SignedIn("Other");
			var restore = Popup<RestoreAccPopup>();
			restore.ShowPopup(() => closed++, null);
			restore.emailInput.text = "calm@breath.example";
			// Picks whichever of two fixed codes differs from the account's passcode, so the code
			// sent is always wrong.
			restore.passInput.text = u.Passcode == "000000" ? "111111" : "000000";
			restore.OnSubmit();
			Assert.True(Player.RunUntil(() => closed == 3, 10f));
			// A refused code still closes the popup, but with invalidCreds shown.
			Assert.True(restore.invalidCreds.activeSelf);
			restore.ShowPopup(() => closed++, null);
			// OnRecover asks the server for the passcode again. The popup closes without
			// invalidCreds.
			restore.OnRecover();
			Assert.True(Player.RunUntil(() => closed == 4, 10f));
			Assert.False(restore.invalidCreds.activeSelf);           // sent: the account has that email
			restore.ShowPopup(() => closed++, null);
			restore.passInput.text = u.Passcode;
			restore.OnSubmit();
			Assert.True(Player.RunUntil(() => closed == 5, 10f));
			// The correct passcode makes this device's stored external id the first account's.
			Assert.Equal(u.ExternalId, PlayerPrefs.GetString("settings_nslEid", ""));
			Assert.False(PlayerMetaData.HasInit());                  // logged out, the first scene loads again
			Player.RunFrames(2);
			// The restore logged out and loaded the loading screen. Its SceneLoader is added by
			// hand on the next line.
			Assert.Equal("LoadingScreen", UnityEngine.SceneManagement.SceneManager.GetActiveScene().name);
			new GameObject("SceneLoader").AddComponent<SceneLoader>();   // the loading screen's: on to the build's first scene
			Assert.True(Player.RunUntil(() => UnityEngine.SceneManagement.SceneManager.GetActiveScene().name == "StartScene", 3f));
		}

		// A new name with letters beyond ASCII is kept on the server as typed.
		[Fact]
		public void RenameKeepsLettersBeyondAsciiOnTheServer()
		{
			using var b = new Backend();
			User u = b.SignedIn();
			// Sent through DataLogging directly rather than through the rename popup.
			Assert.Equal(0, Backend.Call(cb => DataLogging.S_SetUsername("Zo\u00eb \u00c5sa", cb)));
			Assert.Equal("Zo\u00eb \u00c5sa", u.Name);
		}

		[Fact]
		public void LogoutEndsTheSessionOnTheServerAndGoesBackToTheStartScene()
		{
			using var b = new Backend();
			User u = b.SignedIn();
			new GameObject("CachedDataLogging").AddComponent<CachedDataLogging>();
			// A session is opened explicitly so that logout has one to end.
			Assert.Equal(0, Backend.Call(CachedDataLogging.TryStartSession));
			Session session = b.Data.Sessions.Single(x => x.UserId == u.Id);
			var button = Popup<ResetLoginButton>();
			// Ends the session on the server, clears the session id and metadata, logs an
			// analytics event and parks StartScene behind the loading screen.
			button.DoLogout();
			Player.RunFrames(3);
			Assert.NotNull(session.Ended);
			Assert.Equal("", CachedDataLogging.sessionId);
			Assert.False(PlayerMetaData.HasInit());
			Assert.Equal("design Account:Logout", GameAnalytics.Events.Last());
			Assert.Equal("LoadingScreen", UnityEngine.SceneManagement.SceneManager.GetActiveScene().name);
			Assert.Equal("StartScene", SceneLoader.GetSceneToLoad());
		}

		[Theory]
		[InlineData("demo_password", false, 1)]
		[InlineData("demo_passwort", false, 0)]
		[InlineData("demo_password", true, 1)]   // with AutoLogin the login goes through the path that keeps the credentials
		public void OldPasswordLoginThroughLoginMenu(string password, bool autoLogin, int result)
		{
			using var b = new Backend();
			var go = new GameObject("LoginMenu");
			// The object stays inactive while components are added and fields filled, so its
			// start-up runs only at SetActive(true), with everything in place.
			go.SetActive(false);
			var menu = go.AddComponent<LoginMenu>();
			menu.loginManager = go.AddComponent<LogInManager>();
			if (autoLogin) menu.autoLoginner = go.AddComponent<AutoLogin>();
			menu.waitDoAutoLoginTimer = -1f;
			Player.FillPlaceholders(menu, 1);
			if (!autoLogin) menu.autoLoginner = null;
			go.SetActive(true);
			Player.Frame();
			menu.username.text = "demo_user";
			menu.password.text = password;
			menu.OnLoginBtn();
			// The status contains "Login " once either verdict arrives. How it starts tells
			// success from failure, and only a failure leaves the login button interactable.
			Assert.True(Player.RunUntil(() => menu.status.text.Contains("Login "), 10f));
			Assert.StartsWith(result == 1 ? "Loading Inventory\nLogin Success for demo_user" : "Login failed: Authentication failed", menu.status.text);
			Assert.Equal(result == 0, menu.loginButton.interactable);
		}

		// After the old password login the menu goes on through the inventory and leaderboard, whose requests fail, to launch.
		[Fact]
		public void OldPasswordLoginThroughLoginMenuGoesOnToLaunch()
		{
			using var b = new Backend();
			var go = new GameObject("LoginMenu");
			go.SetActive(false);
			var menu = go.AddComponent<LoginMenu>();
			menu.loginManager = go.AddComponent<LogInManager>();
			menu.waitDoAutoLoginTimer = -1f;
			Player.FillPlaceholders(menu, 1);
			menu.autoLoginner = null;
			go.SetActive(true);
			Player.Frame();
			menu.username.text = "demo_user";
			menu.password.text = "demo_password";
			menu.OnLoginBtn();
			Assert.True(Player.RunUntil(() => menu.status.text.StartsWith("Leaderboard loaded"), 10f));
			Assert.False(menu.showMenu);   // LaunchGame hid the menu
		}

		// The test screen's Log-In button waits on its requests in a loop that holds the frame.
		[Fact]
		public void TestScreensLogInWaitsForTheServersVerdict()
		{
			using var b = new Backend();
			var manager = new GameObject("LogInManager").AddComponent<LogInManager>();
			Player.Frame();
			// Console output is captured through a synchronized writer, since StartLogIn runs on a
			// task thread. The original writer is restored in finally.
			TextWriter console = Console.Out;
			var log = new StringWriter();
			Console.SetOut(TextWriter.Synchronized(log));
			try
			{
				foreach (string password in new[] { "demo_password", "demo_passwort" })
					Assert.True(System.Threading.Tasks.Task.Run(() => manager.StartLogIn("demo_user", password)).Wait(TimeSpan.FromSeconds(20)), "still waiting");
			}
			finally { Console.SetOut(console); }
			// Only the two verdict lines are kept from the log: a success, then a failure, in the
			// order of the passwords.
			Assert.Equal(new[] { "Successfuly logged in, user exists, password correct", "Auth fail" },
				log.ToString().Split('\n').Select(l => l.Trim()).Where(l => l == "Auth fail" || l.StartsWith("Successfuly")));
		}

		/// <summary>
		/// Makes an inactive object with the component and its placeholders filled. The tests call
		/// its methods directly without activating it.
		/// </summary>
		static T Popup<T>() where T : Component
		{
			var go = new GameObject(typeof(T).Name);
			go.SetActive(false);
			T c = go.AddComponent<T>();
			Player.FillPlaceholders(c, 1);
			return c;
		}
	}
}
