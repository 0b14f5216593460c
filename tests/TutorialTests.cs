using System;
using System.IO;
using System.Linq;
using System.Net;
using System.Net.Sockets;
using ServerStandIn;
using TouchScript.Gestures;
using UnityEngine;
using Xunit;

namespace Tests
{
	// The tutorials, the card-duel tutorial games (CotSTutorial*) and the Magic School ones (MSTC*).
	public class TutorialTests
	{
		// A fresh device (PlayerPrefs in a new folder) with the player signed in as name, the tutorial data read
		// for that player as the login's tutorial hook reads it (the tutorial keys are per user).
		static void SignIn(string name)
		{
			Application.persistentDataPath = Directory.CreateTempSubdirectory().FullName;
			Player.Reset();
			LogIn(name);
		}

		static void LogIn(string name)
		{
			PlayerMetaData.ResetPMD();
			PlayerMetaData.InitPMD(new DataLogging.GetUserData { id = 7, name = name, external_id = "ext-" + name });
			CotSTutorialPanel.LoadTutorialData();
		}

		// The same with the server stand-in on a free port (GAME_SERVER_URL): the player is created there and the
		// card ids mapped through DataLogging, as the login does.
		static Running ServerSignIn(string name)
		{
			Application.persistentDataPath = Directory.CreateTempSubdirectory().FullName;
			Player.Reset();
			PlayerMetaData.ResetPMD();
			var l = new TcpListener(IPAddress.Loopback, 0);
			l.Start();
			int port = ((IPEndPoint)l.LocalEndpoint).Port;
			l.Stop();
			Running server = GameServer.Start(port, Path.Combine(AppContext.BaseDirectory, "Resources", "CardData"));
			Environment.SetEnvironmentVariable("GAME_SERVER_URL", server.Url);
			GameObject logging = new GameObject("DataLogging");
			logging.AddComponent<DataLogging>();
			UnityEngine.Object.DontDestroyOnLoad(logging); // it lives on the logging object that outlasts scene loads
			Assert.Equal(0, Call(cb => DataLogging.S_GetNewAuthHeader(cb)));
			Assert.Equal(0, Call(cb => DataLogging.S_CreateUser("ext-" + name, "guest", name, null, cb)));
			Assert.Equal(0, Call(cb => DataLogging.S_InitCardIdMapper(cb)));
			CotSTutorialPanel.LoadTutorialData();
			return server;
		}

		static int Call(Action<GlobalConsts.DelegateInt> call)
		{
			int? r = null;
			call(x => r = x);
			Assert.True(Player.RunUntil(() => r != null, 5f));
			return r.Value;
		}

		static GameObject Child(GameObject parent, string name) => DuelScene.Child(parent, name);

		static TouchscriptButton Button(GameObject parent, string name)
		{
			GameObject go = Child(parent, name);
			go.AddComponent<TapGesture>();
			return go.AddComponent<TouchscriptButton>();
		}

		// Frames of a tenth of a second until done() holds or maxSeconds have passed.
		static bool Until(Func<bool> done, float maxSeconds)
		{
			for (float t = 0f; !done() && t < maxSeconds; t += 0.1f) Player.Frame(0.1f);
			return done();
		}

		static string Scene() => UnityEngine.SceneManagement.SceneManager.GetActiveScene().name;

		static void Tap(Component c) => c.GetComponent<TapGesture>().Tap();
		static string Said(DialogBubbleController b) => b.text.text;

		// A card in hand as the scene's prefab holds it, kept under an inactive holder.
		static GameObject CardPrefab()
		{
			GameObject card = Child(MenuParts.Prefabs().gameObject, "CardGO");
			card.AddComponent<CardGOController>();
			card.AddComponent<TapGesture>();
			return card;
		}

		// The Wise Master's tutorial scene: the script with its player, scripted opponent, breathing sequence
		// (its HRV wrapper beside it) and projectile manager wired as the scene wires them, the OK and the
		// character buttons tappable, the rest blank placeholders.
		static MSTCWiseMaster WiseMasterScene()
		{
			GameObject root = new GameObject("MagicSchoolBoard_animated_tutorial_wm");
			root.SetActive(false);
			MSTutorialPlayerController pc = Child(root, "Player").AddComponent<MSTutorialPlayerController>();
			pc.cardGOPrefab = CardPrefab();
			Player.FillPlaceholders(pc, 1);
			pc.animManager.mspc = pc;
			MSTutorialAIController ai = Child(root, "Opponent").AddComponent<MSTutorialAIController>();
			ai.isMainPlayer = false;
			Player.FillPlaceholders(ai, 1);
			ai.animManager.mspc = ai;
			GameObject seqGO = Child(root, "CastingSequence");
			seqGO.AddComponent<HRVWrapper>();
			MSTutorialCastingSequence seq = seqGO.AddComponent<MSTutorialCastingSequence>();
			MSCastingProjectileManager proj = Child(root, "Projectiles").AddComponent<MSCastingProjectileManager>();
			proj.mspc = pc;
			seq.projManager = proj;
			Player.FillPlaceholders(seq, 1);
			MSTCWiseMaster wm = Child(root, "Tutorial").AddComponent<MSTCWiseMaster>();
			wm.tutPlayerController = pc;
			wm.tutAI = ai;
			wm.castingSequence = seq;
			wm.castingProjManager = proj;
			wm.introOkTSB = Button(root, "IntroOK");
			wm.characterAnimTSB = Button(root, "Character");
			Player.FillPlaceholders(wm, 1);
			foreach (AnimController a in root.GetComponentsInChildren<AnimController>(true)) a.gameObject.AddComponent<Animator>();
			root.SetActive(true);
			return wm;
		}

		// The first card-duel tutorial's scene ("CotS_GameTutorial1"): the duel's objects as the main duel scene
		// holds them (host/DuelScene.cs, whose clip stand-in AnimClipEnd plays the casting and token animations),
		// with the tutorial's game, player and opponent controllers, a floor button and the tutorial script. The
		// opponent's health is a scene value, set low here so that the fight is short.
		static CotSTutorialGame1 TutorialDuelScene(int opponentHealth)
		{
			var (root, game, player, ai) = DuelScene.Board<CotSTutorialGameController, CotSTutorialPlayerController, CotSTutorialPlayerAIController>("CotS_GameTutorial1", false);
			ai.health = opponentHealth;

			CotSTutorialGame1 tut = Child(root, "Tutorial").AddComponent<CotSTutorialGame1>();
			tut.gameController = game;
			tut.playerController = player;
			tut.aiController = ai;
			tut.tsbs = new[] { Button(root, "Floor") };
			Player.FillPlaceholders(tut, 1);
			tut.heartbeatGraph.psPrefab = null;
			tut.heartbeatGraph.hrvColors = tut.heartbeatGraph.hrvColors2 = new Color[5];
			foreach (AnimController a in root.GetComponentsInChildren<AnimController>(true)) a.gameObject.AddComponent<Animator>();
			root.SetActive(true);
			return tut;
		}

		// Casts a card in hand that can be cast now (the glowing one) at target, as the drag from the card to the
		// target's avatar releases it there.
		static void CastWhenAffordable(CotSTutorialPlayerController pc, CotSTargetable target)
		{
			for (int i = 0; pc.HasCardInHand(i); i++)
			{
				CardGOController card = pc.GetCardInHand(i);
				if (!CardBase.CheckCanCast(card.GetCard(), pc.GetCurrMana(), pc.GetHrvScore(true))) continue;
				pc.SelectCard(card);
				pc.TargetReleaseOnTargetable(target);
				return;
			}
		}

		// The first card-duel tutorial played through its lines to the win, from the saved mission 0 (the
		// intro done), against the server stand-in that keeps the reward's gold.
		[Fact]
		public void FirstDuelTutorialIsPlayedToItsWin()
		{
			using Running server = ServerSignIn("novice");
			CotSTutorialPanel.DoneIntroTutorial();
			UnityEngine.Random.InitState(1); // the draws and the AI's plays of a match the player wins
			CotSTutorialGame1 tut = TutorialDuelScene(4);
			CotSTutorialPlayerController pc = tut.playerController;
			CotSTargetable shadowBrood = tut.aiController.playerCardGO.GetComponent<CotSTargetable>();

			// The match counts down while the advisor points at the target; floor taps read on through the lines.
			Assert.True(Until(() => Said(tut.promptFlags) == "Attack Shadow Brood", 5f));
			Until(() => false, 0.6f);
			Tap(tut.tsbs[0]);
			Assert.Equal("Take his defence to 0", Said(tut.promptFlags));
			Until(() => false, 0.6f);
			Tap(tut.tsbs[0]);
			Assert.True(Until(() => Said(tut.promptFlags) == "Cast spells with Magic Power", 3f));
			Until(() => false, 0.6f);
			Tap(tut.tsbs[0]);

			// A Blazing Shot is dealt; a tap on it reads on as a floor tap does.
			Assert.True(Until(() => Said(tut.advisorBubble) == "Your Magic Transmitter", 3f));
			CardGOController card = pc.GetCardInHand(0);
			Assert.Equal("ns_blazingshot", card.GetCard().cardId);
			Until(() => false, 0.6f);
			Tap(card);
			Assert.Equal("will send your Magic Power!", Said(tut.advisorBubble));
			Until(() => false, 0.6f);
			Tap(tut.tsbs[0]);

			// Breathing gathers the card's mana; the card then goes at Shadow Brood, not at the player's own avatar.
			Assert.True(Until(() => Said(tut.advisorBubble) == "Now cast the card!", 60f));
			Assert.True(pc.GetCurrMana() >= 2f);
			Until(() => false, 0.6f);
			Tap(tut.tsbs[0]);
			pc.SelectCard(card);
			Assert.False(pc.TargetReleaseOnTargetable(pc.playerCardGO.GetComponent<CotSTargetable>()));
			pc.SelectCard(card);
			Assert.True(pc.TargetReleaseOnTargetable(shadowBrood));
			Assert.True(Until(() => Said(tut.opponentBubble) == "*hissssss*", 3f));
			Assert.True(Until(() => tut.aiController.health == 2, 3f));

			// The fight: Shadow Brood plays back, the player casts whatever the mana covers till the match ends.
			Assert.True(Until(() => Said(tut.promptFlags) == "Defeat Shadow Brood", 5f));
			Assert.True(Until(() => { CastWhenAffordable(pc, shadowBrood); return CotSGameController.GetCurrPhase() == CotSGameController.PHASE.END; }, 90f));
			Assert.True(tut.aiController.health <= 0 && pc.health > 0);

			// The win: a bronze chest with a Fireball and 10 gold for the chest scene, the Fireball kept with the
			// tutorial's cards, mission 1 next, back to the tutorial menu, and the gold added on the server.
			CotSChestData chest = CotSWinChestSceneController.s_unlockedChest;
			Assert.Equal("bronze", chest.chestId);
			Assert.Equal(new[] { "ns_fireball" }, chest.rolledCards);
			Assert.Equal(10, chest.rolledGold);
			Assert.Contains("ns_fireball", CotSTutorialPanel.GetCards());
			Assert.Equal(1, CotSTutorialPanel.GetTutorialMission());
			Assert.Equal("TutorialMenu", CotSWinChestSceneController.s_nextScene);
			Assert.True(Until(() => server.Data.FindUser("ext-novice").Gold == 10, 1f));
		}

		// The Wise Master's tutorial stepped from its intro to the win that marks it done. The Magic School
		// board that fires the tutorial player's hooks (choose-cast start and end, mulligan keep, draw phase,
		// breathing start, the win) is not among the sources (MSTutorialGameController holds fields only), so
		// the test fires each hook where that board would; the taps, the OK button, the card picks and the
		// breathing sequence run through the game's own code.
		[Fact]
		public void WiseMasterTutorialRunsFromItsIntroToTheWin()
		{
			SignIn("apprentice");
			MSTCWiseMaster wm = WiseMasterScene();
			MSTutorialPlayerController pc = wm.tutPlayerController;
			MSTutorialAIController ai = wm.tutAI;

			// Intro: timed lines; a tap on the character skips the 10 s wait of a line showing the tap prompt.
			Assert.True(Until(() => Said(wm.advisorBubble).StartsWith("Now entering the temple"), 2f));
			Tap(wm.characterAnimTSB);
			Assert.True(Until(() => Said(wm.playerBubble) == "Joy is my Shield!", 2f));
			Assert.True(Until(() => Said(wm.oppBubble) == "Empty your mind, let it flow like water", 20f));
			// The intro waits on its OK button: no game starts however long it waits.
			Until(() => false, 10f);
			Assert.False(wm.tutGameController.canStartGame);
			Tap(wm.introOkTSB);
			Assert.True(Until(() => wm.tutGameController.canStartGame, 5f));

			// First round: cast the spell, learn the skip button, then the draw phase deals three cards.
			Assert.True(Until(() => pc.onStartChooseCast != null, 1f));
			pc.onStartChooseCast();
			Assert.True(pc.canSelect && ai.doPass);
			pc.onEndChooseCast();
			pc.onStartChooseCast();
			Assert.True(pc.canSkipBtn && !pc.canSelect);
			pc.onEndChooseCast();
			Assert.False(pc.canSkipBtn);
			pc.AddCardsToHand(new[] { "ns_fireball", "ns_blazingshot", "ns_smother" });
			pc.onDrawPhase();
			Assert.False(ai.doPass);

			// Mulligan kept, then the breathing: the board starts the casting sequence, whose move-in and end
			// of breath advance the lesson; its power is at least the tutorial's 4.
			Assert.True(Until(() => pc.onMullTryKeep != null, 10f));
			pc.onMullTryKeep();
			wm.castingSequence.StartCast();
			Assert.True(Until(() => Said(wm.advisorBubble) == "Casting spells takes Power", 5f));
			Assert.True(Until(() => Said(wm.advisorBubble) == "You've earned 4 Power", 120f));

			// Buying: only the card the finger shows moves the lesson on (index 0, then 1, then 2).
			Assert.True(Until(() => pc.canSelect, 30f));
			Tap(pc.GetCardInHand(1));
			Assert.Equal(0, pc.cardIdxToChoose);
			for (int i = 0; i < 3; i++)
			{
				Tap(pc.GetCardInHand(i));
			}
			Assert.False(pc.canSelect);
			Assert.True(Until(() => Said(wm.advisorBubble) == "You Have 4 power left!", 3f));
			Assert.True(Until(() => ai.onStartChooseCast != null, 40f));
			ai.onStartChooseCast();
			pc.onStartChooseCast();

			// Last round: defeat the opponent; the win ends the tutorial and marks it done for this user.
			Assert.True(Until(() => Said(wm.advisorBubble) == "Defeat your opponent!", 3f));
			Assert.Equal(5, wm.castingSequence.tutPower);
			Assert.True(Until(() => pc.canSelect, 10f));
			pc.onEndChooseCast();
			Assert.True(Until(() => wm.tutGameController.onWinGame != null, 3f));
			Assert.Equal(0, PlayerPrefs.GetInt("apprentice_onboardWM", 0));
			wm.tutGameController.onWinGame();
			Assert.Equal("Nooo!", Said(wm.oppBubble));
			Assert.Equal(1, PlayerPrefs.GetInt("apprentice_onboardWM", 0));
			Assert.Equal(-1, ai.tutorialCastPower);
		}

		// A mulligan kept before the hand's 10 s are up: the lesson then waits for the breathing's move-in, which
		// alone moves it on, and no left-over timer reads on without it.
		[Fact]
		public void WiseMasterWaitsForTheBreathingAfterAnEarlyKeep()
		{
			SignIn("quick");
			MSTCWiseMaster wm = WiseMasterScene();
			MSTutorialPlayerController pc = wm.tutPlayerController;
			Assert.True(Until(() => Said(wm.oppBubble) == "Empty your mind, let it flow like water", 40f));
			Until(() => false, 4f);
			Tap(wm.introOkTSB);
			Assert.True(Until(() => pc.onStartChooseCast != null, 6f));
			pc.onStartChooseCast();
			pc.onEndChooseCast();
			pc.onStartChooseCast();
			pc.onEndChooseCast();
			pc.AddCardsToHand(new[] { "ns_fireball", "ns_blazingshot", "ns_smother" });
			pc.onDrawPhase();
			Assert.True(Until(() => pc.onMullTryKeep != null, 10f));
			pc.onMullTryKeep();
			Until(() => false, 12f);
			Assert.NotEqual("Casting spells takes Power", Said(wm.advisorBubble));
			wm.castingSequence.StartCast();
			Assert.True(Until(() => Said(wm.advisorBubble) == "Casting spells takes Power", 5f));
		}

		// Skipping a line: a tap reads on only in a line that offers it, only once the half-second guard is over,
		// and one line a tap.
		[Fact]
		public void TapsSkipOnlyTheLinesThatOfferIt()
		{
			SignIn("skipper");
			CotSTutorialGame1 tut = TutorialDuelScene(4);
			TouchscriptButton floor = tut.tsbs[0];
			Until(() => false, 1.5f);
			Tap(floor);
			Assert.True(string.IsNullOrEmpty(Said(tut.promptFlags)));
			Assert.True(Until(() => Said(tut.promptFlags) == "Attack Shadow Brood", 3f));
			Tap(floor);
			Assert.Equal("Attack Shadow Brood", Said(tut.promptFlags));
			Until(() => false, 0.6f);
			Tap(floor);
			Tap(floor);
			Assert.Equal("Take his defence to 0", Said(tut.promptFlags));
			Until(() => false, 0.6f);
			Tap(floor);
			// That tap opened a 2 s pause that offers no tap: a tap in it does nothing and the next prompt comes when
			// it ends (0.6 s sooner, had the second tap of the pair above skipped a line too).
			Until(() => false, 0.6f);
			Tap(floor);
			Assert.Equal("Take his defence to 0", Said(tut.promptFlags));
			Until(() => false, 1f);
			Assert.NotEqual("Cast spells with Magic Power", Said(tut.promptFlags));
			Assert.True(Until(() => Said(tut.promptFlags) == "Cast spells with Magic Power", 1f));
		}

		// Progress is kept per player in PlayerPrefs (FullSerializer data) and picked up on the next run: the login's
		// tutorial hook routes by the saved phase, the menu's duel button by the saved mission, and the avatar chosen
		// in the intro comes back while the tutorial runs; a late end of the intro does not reset the missions.
		[Fact]
		public void ProgressIsSavedPerPlayerAndResumedOnTheNextRun()
		{
			SignIn("keeper");
			Assert.True(new GameObject("LoginTutorialHook").AddComponent<CotSLoginTutorialHook>().DoStartTutorial());
			Player.Frame();
			Assert.Equal("TutorialStart", Scene());
			CotSTutorialPanel.SetAvatarId(3);
			CotSTutorialPanel.DoneIntroTutorial();
			CotSTutorialPanel.DoneTutorialMission(0);
			CotSTutorialPanel.DoneTutorialMission(1);
			CotSTutorialPanel.DoneIntroTutorial();

			// The next run: the world and the player's data start afresh, PlayerPrefs are read back from their file.
			Player.Reset();
			PlayerMetaData.ResetPMD();
			PlayerMetaData.InitPMD(new DataLogging.GetUserData { id = 7, name = "keeper", external_id = "ext-keeper" });
			Assert.True(new GameObject("LoginTutorialHook").AddComponent<CotSLoginTutorialHook>().DoStartTutorial());
			Player.Frame();
			Assert.Equal("TutorialMenu", Scene());
			Assert.Equal(3, PlayerMetaData.GetCurrAvatarId());
			CotSTutorialPanel menu = new GameObject("TutorialPanel").AddComponent<CotSTutorialPanel>();
			menu.findDuelBtn = Button(menu.gameObject, "FindDuel");
			Player.Frame();
			Tap(menu.findDuelBtn);
			Player.Frame();
			Assert.Equal("CotS_GameTutorial3", Scene());

			// Another player on the same device starts with the intro.
			LogIn("other");
			Assert.True(new GameObject("LoginTutorialHook").AddComponent<CotSLoginTutorialHook>().DoStartTutorial());
			Player.Frame();
			Assert.Equal("TutorialStart", Scene());
		}

		// The end of the tutorials: the done scene refuses a player with a mission left (back to the menu), and after
		// the last mission's win hands the cards the tutorials gave to the server as the player's inventory and deck,
		// marks the tutorial finished and opens the main menu; the login's tutorial hook then routes the player to
		// the done scene.
		[Fact]
		public void DoneSceneHandsTheTutorialCardsToTheServer()
		{
			using Running server = ServerSignIn("graduate");
			User user = server.Data.FindUser("ext-graduate");
			CotSTutorialPanel.DoneIntroTutorial();
			for (int m = 0; m < 4; m++) CotSTutorialPanel.DoneTutorialMission(m);
			new GameObject("DoneTutorialProcess").AddComponent<CotSTutorialDoneController>();
			Player.Frame();
			Assert.Equal("TutorialMenu", Scene());
			Assert.Empty(server.Data.CardStringIdsOf(user.Id));

			// Mission 5 won, as CotSTutorialGame5 ends it: its cards kept, the chest scene then goes to the done scene.
			CotSTutorialPanel.AddCards(new[] { "ns_pollinate", "nm_dragon" });
			CotSTutorialPanel.DoneTutorialMission(4);
			Assert.Equal("DoneTutorialProcess", CotSWinChestSceneController.s_nextScene);
			string[] earned = CotSTutorialPanel.GetCards();
			new GameObject("DoneTutorialProcess").AddComponent<CotSTutorialDoneController>();
			Assert.True(Player.RunUntil(() => Scene() == "MainMenu", 10f));
			Assert.Equal(earned.Distinct().OrderBy(c => c), server.Data.CardStringIdsOf(user.Id).Distinct().OrderBy(c => c));
			Assert.Equal(8, Assert.Single(server.Data.DecksOf(user.Id)).Cards.Count);
			Assert.Equal(TutorialData.PHASE.FINISHED, CotSTutorialPanel.GetCurrTutorialPhase());
			Assert.Equal(1, PlayerPrefs.GetInt("graduate_tutorialEnd", 0));
			Assert.True(new GameObject("LoginTutorialHook").AddComponent<CotSLoginTutorialHook>().DoStartTutorial());
			Player.Frame();
			Assert.Equal("DoneTutorialProcess", Scene());
		}
	}
}
