using System;
using System.IO;
using System.Linq;
using System.Net;
using System.Net.Sockets;
using System.Reflection;
using System.Runtime.Loader;
using ServerStandIn;
using TouchScript.Gestures;
using TouchScript.Gestures.TransformGestures;
using UnityEngine;
using Xunit;
using static MenuParts;

namespace Tests
{
	// The player's side shared by the deck and shop tests: a fresh world and server stand-in, the game's
	// server client (DataLogging) with its token and card map, and players made through DataLogging's calls.
	sealed class Stage : IDisposable
	{
		public readonly Running Server;
		public ServerData Data => Server.Data;

		public Stage()
		{
			Application.persistentDataPath = Directory.CreateTempSubdirectory().FullName;
			Player.Reset();
			// A new run of the game: the statics that the menus and the server client keep start again.
			foreach (var (f, v) in StartValues.Value) f.SetValue(null, v is string[] a ? a.Clone() : v);
			var l = new TcpListener(IPAddress.Loopback, 0);
			l.Start();
			int port = ((IPEndPoint)l.LocalEndpoint).Port;
			l.Stop();
			Server = GameServer.Start(port, Path.Combine(AppContext.BaseDirectory, "Resources", "CardData")); // the cards the game reads
			Environment.SetEnvironmentVariable("GAME_SERVER_URL", Server.Url);
			new GameObject("DataLogging").AddComponent<DataLogging>();
			Assert.Equal(0, Call(DataLogging.S_GetNewAuthHeader));
			Assert.Equal(0, Call(DataLogging.S_InitCardIdMapper));
		}

		// The value each of those statics has when the game starts: read from a fresh load of the game.
		static readonly Lazy<(FieldInfo, object)[]> StartValues = new Lazy<(FieldInfo, object)[]>(() =>
		{
			var fresh = new AssemblyLoadContext("fresh", true);
			fresh.Resolving += (c, n) => c.LoadFromAssemblyPath(Path.Combine(AppContext.BaseDirectory, n.Name + ".dll"));
			Assembly game = fresh.LoadFromAssemblyPath(typeof(PlayerMetaData).Assembly.Location);
			return new[] { typeof(PlayerMetaData), typeof(DataLogging), typeof(CotSChestData), typeof(ChestShopController), typeof(Leaderboard), typeof(LeaderboardRankDataManager),
				typeof(CotSSeasonsController), typeof(CotSSeasonRewardController), typeof(CotSSeasonsRivals), typeof(SeasonBarksController), typeof(CotSSDeckBuilding) }
				.SelectMany(t => t.GetFields(BindingFlags.Static | BindingFlags.Public | BindingFlags.NonPublic | BindingFlags.DeclaredOnly).Where(f => !f.IsLiteral && !f.IsInitOnly))
				.Select(f =>
				{
					object v = game.GetType(f.DeclaringType.FullName).GetField(f.Name, BindingFlags.Static | BindingFlags.Public | BindingFlags.NonPublic).GetValue(null);
					return (f, v is string || v is string[] || (v != null && v.GetType().IsPrimitive) ? v : f.FieldType.IsValueType ? Activator.CreateInstance(f.FieldType) : null);
				}).ToArray();
		});

		public static void Wait(Func<bool> done, float seconds = 10f) => Assert.True(Player.RunUntil(done, seconds));
		public static int Call(Action<GlobalConsts.DelegateInt> call)
		{
			int? r = null;
			call(x => r = x);
			Wait(() => r.HasValue);
			return r.Value;
		}

		// As the login does for a new account: the user, the default cards and a deck of the first eight.
		public User Login(string name)
		{
			PlayerMetaData.ResetPMD();
			Assert.Equal(0, Call(cb => DataLogging.S_CreateUser(name + "-ext", "android", name, null, cb)));
			Assert.Equal(0, Call(cb => DataLogging.S_AddCardToInventory(PlayerMetaData.GetDefaultDeck(), cb)));
			int[] deck = PlayerMetaData.GetInventoryCardData(8).Select(c => c.userCardId).ToArray();
			Assert.Equal(0, Call(cb => DataLogging.S_CreateDeck(deck, cb)));
			Assert.Equal(0, Call(DataLogging.S_GetDecks));
			return Data.FindUser(name + "-ext");
		}

		public string[] ServerDeck(User u) => Data.DecksOf(u.Id)[0].Cards.Select(dc => Data.CardById(Data.UserCards.Find(c => c.Id == dc.UserCardId).CardId).StringId).ToArray();

		public void Dispose() => Server.Dispose();
	}

	public class DeckTests
	{
		// The deck page (host/MainMenuScene.cs), once its deck row is laid out.
		static CotSSDeckBuilding DeckBuilder(out CotSDeckHitbox[] hitboxes, out Collider sensor)
		{
			var db = MainMenuScene.DeckPage(null, out hitboxes, out sensor);
			Stage.Wait(() => db.deckCardPos.All(p => p.GetComponentInChildren<CotSUICard>() != null));
			return db;
		}

		// The spellbook's card for a card id, once its page has laid it out.
		static CotSUICard SpellbookCard(string cardId)
		{
			Func<CotSUICard> find = () => UnityEngine.Object.FindObjectsOfType<CotSSpellbookPage>().Select(p => p.GetCard(cardId)).FirstOrDefault(c => c != null);
			Stage.Wait(() => find() != null);
			Player.RunFrames(2);
			return find();
		}

		// A finger held on a card until it lifts into a drag.
		static void Hold(CotSUICard card, CotSSDeckBuilding db)
		{
			card.GetComponent<PressGesture>().Press();
			Stage.Wait(() => db.currState == CotSSDeckBuilding.STATE.DRAGGING, 3f);
		}

		// The player holds a card of the spellbook, drags it over a deck slot and lets go; then picks a
		// tribe on the portrait. The deck and its tribe are saved on the server.
		[Fact]
		public void BuildingADeckSavesItOnTheServer()
		{
			using var stage = new Stage();
			User u = stage.Login("builder");
			Stage.Call(cb => DataLogging.S_AddCardToInventory(new[] { "ns_icebolt" }, cb));
			var db = DeckBuilder(out var hitboxes, out var sensor);
			CotSUICard icebolt = SpellbookCard("ns_icebolt");

			Hold(icebolt, db);
			icebolt.GetComponent<TransformGesture>().Pan(new Vector2(0, -200));
			Player.SendTo(hitboxes[3], "OnTriggerEnter", sensor); // the engine: the dragged card's box meets slot 3
			icebolt.GetComponent<ReleaseGesture>().Release();
			Stage.Wait(() => stage.ServerDeck(u)[3] == "ns_icebolt");
			Assert.Equal(8, stage.ServerDeck(u).Length);
			Player.Frame(); // the replaced card leaves the slot at the frame's end
			Assert.Equal("ns_icebolt", db.deckCardPos[3].GetComponentInChildren<CotSUICard>().GetCard().cardId);

			Tap(db.portraitTSB);
			Assert.Equal(CotSSDeckBuilding.STATE.TRIBESELECT, db.currState);
			Tap(db.tribeSelect.tribeBtns[2]);
			Tap(db.tribeSelect.confirmTSB);
			Stage.Wait(() => stage.Data.DecksOf(u.Id)[0].Tribe == "2");
			Stage.Wait(() => db.currState == CotSSDeckBuilding.STATE.READY);
			Assert.Equal("tribe2", db.tribePortrait.materials[1].mainTexture.name);
		}

		// A deck must hold eight cards: a shorter one is refused before anything changes. The login's
		// deck check tells an empty server deck (2: to refill) from no deck at all (1: to create).
		[Fact]
		public void ADeckMustHoldEightCards()
		{
			using var stage = new Stage();
			User u = stage.Login("counter");
			string[] deck = stage.ServerDeck(u);
			CardBase[] seven = PlayerMetaData.GetActiveDeckObj().Skip(1).Select(CardDeck.GetCard).ToArray();
			Assert.False(PlayerMetaData.SetActiveDeck(seven));
			Player.RunFrames(3);
			Assert.Equal(deck, stage.ServerDeck(u));
			Assert.Equal(deck, PlayerMetaData.GetActiveDeck());

			Assert.Equal(0, Stage.Call(cb => DataLogging.S_UpdateDeck(PlayerMetaData.GetDeckInfo().deckId, new int[0], cb)));
			Assert.Equal(2, Stage.Call(DataLogging.S_GetDecks));
			stage.Data.Decks.Clear();
			Assert.Equal(1, Stage.Call(DataLogging.S_GetDecks));
		}

		// What leaves the deck as it is: a short press opens the card's inspector instead of a drag; a
		// card whose every copy is already in the deck drags as invalid (its slot glows yellow) and is
		// not taken; a card let go over no slot goes back.
		[Fact]
		public void DropsThatLeaveTheDeckAsItIs()
		{
			using var stage = new Stage();
			User u = stage.Login("keeper");
			Stage.Call(cb => DataLogging.S_AddCardToInventory(new[] { "ns_icebolt" }, cb));
			string[] deck = stage.ServerDeck(u);
			var db = DeckBuilder(out var hitboxes, out var sensor);
			CotSUICard icebolt = SpellbookCard("ns_icebolt"), pollinate = SpellbookCard("ns_pollinate");

			icebolt.GetComponent<PressGesture>().Press();
			Player.RunFrames(10);
			icebolt.GetComponent<ReleaseGesture>().Release();
			Assert.Equal(CotSSDeckBuilding.STATE.INSPECTING, db.currState);
			Assert.Equal(new[] { "Ice Bolt", "3" }, new[] { db.inspector.title.text, db.inspector.castTime.text });
			icebolt.GetComponent<ReleaseGesture>().Release();
			Assert.Equal(CotSSDeckBuilding.STATE.READY, db.currState);

			int slot = Array.IndexOf(deck, "ns_pollinate");
			Hold(pollinate, db);
			Assert.True(db.deckGlows[slot].glows[(int)GlowController.GLOW_TYPE.YELLOW].activeSelf);
			Player.SendTo(hitboxes[3], "OnTriggerEnter", sensor);
			pollinate.GetComponent<ReleaseGesture>().Release();

			Hold(icebolt, db);
			Player.SendTo(hitboxes[3], "OnTriggerExit", sensor);
			icebolt.GetComponent<ReleaseGesture>().Release();
			Assert.Equal(CotSSDeckBuilding.STATE.READY, db.currState);
			Player.RunFrames(3);
			Assert.Equal(deck, stage.ServerDeck(u));
			Assert.Equal(deck, db.deckCardPos.Select(p => p.GetComponentInChildren<CotSUICard>().GetCard().cardId));
		}

		// A deck the server holds with only seven cards opens in the builder, and a card whose every copy
		// is in it still drags as invalid: its slot glows yellow and a hovered slot doesn't light up.
		[Fact]
		public void AFullyUsedCardDragsAsInvalidInAShortDeck()
		{
			using var stage = new Stage();
			stage.Login("short");
			int[] seven = PlayerMetaData.GetActiveDeckUCID().Take(7).ToArray();
			Assert.Equal(0, Stage.Call(cb => DataLogging.S_UpdateDeck(PlayerMetaData.GetDeckInfo().deckId, seven, cb)));
			Assert.Equal(0, Stage.Call(DataLogging.S_GetDecks));
			var db = MainMenuScene.DeckPage(null, out var hitboxes, out var sensor);
			CotSUICard card = SpellbookCard(PlayerMetaData.GetActiveDeck()[0]);
			Stage.Wait(() => db.deckCardPos[6].GetComponentInChildren<CotSUICard>() != null);

			Hold(card, db);
			card.GetComponent<ReleaseGesture>().Release(); // let go over no slot: it goes back, every glow off
			Hold(card, db);
			Assert.True(db.deckGlows[0].glows[(int)GlowController.GLOW_TYPE.YELLOW].activeSelf);
			Player.SendTo(hitboxes[3], "OnTriggerEnter", sensor);
			Assert.False(db.deckGlows[3].glows[(int)GlowController.GLOW_TYPE.CYAN].activeSelf);
			card.GetComponent<ReleaseGesture>().Release();
			Assert.Equal(CotSSDeckBuilding.STATE.READY, db.currState);
		}

		// Selling spares from the spellbook: one copy of each card and every copy in the deck are
		// kept; the rest leave the inventory on the server and their price (2 each) comes as gold.
		[Fact]
		public void SellingSparesKeepsOneOfEachAndTheDeck()
		{
			using var stage = new Stage();
			User u = stage.Login("seller");
			Stage.Call(cb => DataLogging.S_AddCardToInventory(new[] { "ns_icebolt", "ns_icebolt", "ns_icebolt", "nm_flameimp" }, cb));
			var db = DeckBuilder(out _, out _);
			SpellbookCard("ns_icebolt");

			db.ExtraCardsShowSellBox();
			Assert.Equal("Sell spare \ncards for 6G?", db.sellboxDialogBox.text);
			db.ExtraCardsTrySell();
			Stage.Wait(() => u.Gold == 6 && PlayerMetaData.GetPlayerGold() == 6);
			string[] left = stage.Data.CardStringIdsOf(u.Id).ToArray();
			Assert.Equal(9, left.Length);
			Assert.Equal(new[] { 1, 1 }, new[] { left.Count(c => c == "ns_icebolt"), left.Count(c => c == "nm_flameimp") });
			Assert.Equal(8, stage.ServerDeck(u).Length);
			Assert.Equal(left.OrderBy(c => c), PlayerMetaData.GetInventoryCardData().Select(c => c.cardId).OrderBy(c => c));
		}

		// A dropped card that takes the only deck copy of a doubled card leaves its spares as they were:
		// the price shown is still the one spare's, and that is what the sale pays.
		[Fact]
		public void ReplacingTheDecksOnlyCopyKeepsTheSellPrice()
		{
			using var stage = new Stage();
			User u = stage.Login("swapper");
			string replaced = stage.ServerDeck(u)[3];
			Stage.Call(cb => DataLogging.S_AddCardToInventory(new[] { "ns_icebolt", replaced }, cb));
			var db = DeckBuilder(out var hitboxes, out var sensor);
			CotSUICard icebolt = SpellbookCard("ns_icebolt");

			Hold(icebolt, db);
			Player.SendTo(hitboxes[3], "OnTriggerEnter", sensor);
			icebolt.GetComponent<ReleaseGesture>().Release();
			Stage.Wait(() => stage.ServerDeck(u)[3] == "ns_icebolt");
			db.ExtraCardsShowSellBox();
			Assert.Equal("Sell spare \ncards for 2G?", db.sellboxDialogBox.text);
			db.ExtraCardsTrySell();
			Stage.Wait(() => u.Gold == 2);
		}

		// The tribe menu: confirming with no tribe picked does nothing; picking the deck's own tribe
		// keeps the deck's record; a new tribe starts the record again on the server.
		[Fact]
		public void ANewTribeStartsTheDeckRecordAgain()
		{
			using var stage = new Stage();
			User u = stage.Login("tribal");
			Deck deck = stage.Data.DecksOf(u.Id)[0];
			PlayerMetaData.IncrementDeckWin(3);
			Stage.Wait(() => deck.Wins == 3);
			PlayerMetaData.IncrementDeckLoss();
			Stage.Wait(() => deck.Loses == 1);
			var db = DeckBuilder(out _, out _);
			Player.RunFrames(3);
			Assert.Equal("3", db.txtWins.text);

			Tap(db.portraitTSB);
			Tap(db.tribeSelect.bgTSB);
			Tap(db.tribeSelect.confirmTSB);
			Player.RunFrames(150);
			Assert.Equal(CotSSDeckBuilding.STATE.TRIBESELECT, db.currState);

			Tap(db.tribeSelect.tribeBtns[0]);
			Tap(db.tribeSelect.confirmTSB);
			Stage.Wait(() => db.currState == CotSSDeckBuilding.STATE.READY);
			Assert.Equal(new[] { 3, 1 }, new[] { deck.Wins, deck.Loses });

			Tap(db.portraitTSB);
			Tap(db.tribeSelect.tribeBtns[1]);
			Tap(db.tribeSelect.confirmTSB);
			Stage.Wait(() => deck.Tribe == "1" && deck.Wins == 0 && deck.Loses == 0);
			Stage.Wait(() => db.currState == CotSSDeckBuilding.STATE.READY);
			Assert.Equal(new[] { "-", "-" }, new[] { db.txtWins.text, db.txtLosses.text });
		}

		// The engine plays a triggered animation through: its events reach the controller.
		static bool PlayOut(AnimEventController a, string trigger, params int[] events)
		{
			var anim = a.GetComponent<Animator>();
			if (!anim.GetBool(trigger)) return false;
			anim.ResetTrigger(trigger);
			foreach (int e in events) a.AnimEndCBInt(e);
			return true;
		}

		static bool PressedOn(PressGesture g) { g.Press(); return false; }

		// The forge scene: the deck row, the slot with its trigger box, the go button, and the charging
		// panel whose mana comes from the heart-rate reader (a steady, calm reading: mana comes in
		// slowly, enough for one boost, and no time bonus).
		static CotSCardForgeController Forge(out Collider sensor)
		{
			var hrv = Show(Make<HRVReader>("hrv", null, 0));
			Player.Frame();
			hrv.fakeHRVMode = true;
			hrv.fakeHRV = 0.15f;
			Transform holder = Prefabs();
			var touch = Make<PlayerTouchController>("touch");
			foreach (Type t in new[] { typeof(PressGesture), typeof(TransformGesture), typeof(ReleaseGesture) }) touch.gameObject.AddComponent(t);
			Show(touch);
			var forge = Make<CotSCardForgeController>("forge");
			forge.cardPrefab = CardPrefab(holder).gameObject;
			forge.cardDeckPos = Slots("slot", 8, forge.transform);
			sensor = forge.deckBuilderHitboxer.gameObject.AddComponent<BoxCollider>();
			forge.chargingController.gameObject.AddComponent<HRVWrapper>();
			forge.chargingController.accumulator.gameObject.AddComponent<HRVWrapper>();
			forge.chargingController.glowProjectile = Replace(forge.chargingController.glowProjectile, null);
			forge.cardSlotHitbox.parentDeckBuilder = Replace(forge.cardSlotHitbox.parentDeckBuilder, null); // no deck builder in this scene
			foreach (var a in new[] { forge.mainAnim, forge.boostGlowAtk, forge.boostGlowDef, forge.boostGlowCost }) a.gameObject.AddComponent<Animator>();
			Show(forge);
			Player.RunFrames(2);
			return forge;
		}

		// The card is dropped on the forge slot, go is tapped and the forge opens: charging starts.
		static void StartForge(CotSCardForgeController forge, CotSUICard card, Collider sensor)
		{
			card.GetComponent<PressGesture>().Press();
			Player.SendTo(forge.cardSlotHitbox, "OnTriggerEnter", sensor);
			card.GetComponent<ReleaseGesture>().Release();
			Tap(forge.goButton);
			Assert.True(PlayOut(forge.mainAnim, "Start", 0));
			Assert.Equal(CotSCardForgeController.STATE.CHARGING, forge.GetCurrState());
		}

		// The player drops a deck card on the forge slot, taps go and charges it with calm breathing;
		// the boost it earned is put on that card on the server, and the forge goes back to the menu.
		[Fact]
		public void ForgingPutsAnAugmentOnTheCard()
		{
			using var stage = new Stage();
			stage.Login("smith");
			var forge = Forge(out var sensor);
			CotSUICard card = forge.cardDeckPos[0].GetComponentInChildren<CotSUICard>();
			int ucid = card.GetCard().GetUserCardId();

			StartForge(forge, card, sensor);
			Stage.Wait(() => stage.Data.Augments.Any(a => a.UserCardId == ucid), 40f);
			Augment saved = stage.Data.Augments.Single(a => a.UserCardId == ucid);
			var stats = (AugmentStats)FullSerializerInterface.Deserialize(typeof(AugmentStats), saved.Text);
			Assert.True(stats.HaveBoost());
			Assert.Equal(FullSerializerInterface.Serialize(card.GetCard().augments), FullSerializerInterface.Serialize(stats));
			Stage.Wait(() => PlayerMetaData.GetInvCardData(ucid).augments[0].id == saved.Id);

			// The boost's glow plays, the reward page shows, a tap closes it and the forge leaves.
			bool shown = false;
			Stage.Wait(() => shown = shown || forge.GetCurrState() == CotSCardForgeController.STATE.DISPLAYING
				|| PlayOut(forge.boostGlowAtk, "Start", 0, 1) || PlayOut(forge.boostGlowDef, "Start", 0, 1) || PlayOut(forge.boostGlowCost, "End", 0, 1));
			Stage.Wait(() => forge.GetCurrState() == CotSCardForgeController.STATE.DISPLAYING);
			var background = UnityEngine.Object.FindObjectOfType<PlayerTouchController>().GetComponent<PressGesture>();
			Stage.Wait(() => forge.GetCurrState() == CotSCardForgeController.STATE.FINISHED || PressedOn(background));
			Assert.True(PlayOut(forge.mainAnim, "Start", 0));
			Stage.Wait(() => UnityEngine.SceneManagement.SceneManager.GetActiveScene().name == "MainMenu");
		}

		// An augment kept on the server comes back with the inventory and shows on the card (one mana
		// less, the boosted gem); forging that card warns of the conflict and replaces the augment.
		[Fact]
		public void ForgingAnAugmentedCardReplacesItsAugment()
		{
			using var stage = new Stage();
			User u = stage.Login("reforger");
			int ucid = PlayerMetaData.GetActiveDeckUCID()[0];
			Assert.Equal(0, Stage.Call(cb => DataLogging.S_AddAugment(ucid, 1, new AugmentStats { mana = -1 }, cb)));
			int old = stage.Data.Augments.Single().Id;
			PlayerMetaData.ResetPMD();
			Assert.Equal(0, Stage.Call(cb => DataLogging.S_InitPlayerData(u.ExternalId, cb)));
			Assert.Equal(0, Stage.Call(DataLogging.S_GetInventory));
			Assert.Equal(0, Stage.Call(DataLogging.S_GetDecks));

			var forge = Forge(out var sensor);
			CotSUICard card = forge.cardDeckPos[0].GetComponentInChildren<CotSUICard>();
			Assert.Equal(CardDeck.GetCard(card.GetCard().cardId).cost - 1, card.GetCard().cost);
			Assert.StartsWith("boostedgem", card.txtCast.name);
			StartForge(forge, card, sensor);
			Assert.True(forge.mainAnim.GetComponent<Animator>().GetBool("Conflict"));
			Stage.Wait(() => stage.Data.Augments.Count == 1 && stage.Data.Augments[0].Id != old, 40f);
			Assert.Equal(ucid, stage.Data.Augments[0].UserCardId);
		}

		// Augments never make a card unplayable: cost stays at least 1, the gem within white to purple,
		// cast time above zero; a white gem cannot be lowered, a blue one by one step only.
		[Fact]
		public void AugmentsKeepTheCardPlayable()
		{
			Player.Reset();
			CardBase bolt = CardDeck.GetCard("ns_icebolt"); // cost 3, blue gem, cast time 3
			bolt.AddAugments(new AugmentStats { mana = -5, gemMod = 5, castTime = -5 });
			Assert.Equal(new object[] { 1, CardBase.GEMCOL.PURPLE, 0.1f }, new object[] { bolt.cost, bolt.GetGemColor(), bolt.castTime });

			var aug = new CardAugments();
			Assert.True(aug.CanBoost(bolt, CardAugments.BOOST.GEM));
			aug.AddStat(CardAugments.BOOST.GEM);
			Assert.False(aug.CanBoost(bolt, CardAugments.BOOST.GEM));
			Assert.False(new CardAugments().CanBoost(CardDeck.GetCard("ns_pollinate"), CardAugments.BOOST.GEM));
		}
	}
}
