using System.Linq;
using ServerStandIn;
using TouchScript.Gestures;
using UnityEngine;
using Xunit;
using static MenuParts;

namespace Tests
{
	public class ShopTests
	{
		// The login's last steps: the shop's chests from the server.
		static void LoadChests()
		{
			DataLogging.ChestDataRet[] got = null;
			DataLogging.S_DoGetChestsInfo(d => { CotSChestData.UpdateChestsData(d); got = d; });
			Stage.Wait(() => got != null);
		}

		// The player taps through the opening chest: it cracks open, each card comes forward, and Done
		// closes it once the last card is out; the closing animation's end ends the flow.
		internal static string[] OpenChest(OpenChestFlow flow)
		{
			var anim = flow.mainAnim.GetComponent<Animator>();
			var tap = flow.GetComponent<TapGesture>();
			Stage.Wait(() => anim.GetBool("End") || Tapped(tap));
			string[] shown = flow.rewardPos[0].GetComponentsInChildren<ChestItemController>().Select(c => c.GetUICard().GetCard().cardId).ToArray();
			Tap(flow.btnDone);
			Assert.False(anim.GetBool("Play"));
			flow.mainAnim.AnimEndCBInt(0);
			return shown;
		}
		static bool Tapped(TapGesture t) { t.Tap(); return false; }

		// The player with gold taps the left chest: the server takes its price and gives its gold and
		// cards, the chest opens showing those cards, and afterwards the shop shows the new gold.
		[Fact]
		public void BuyingAChestPutsItsCardsInTheInventory()
		{
			using var stage = new Stage();
			User u = stage.Login("buyer");
			LoadChests();
			Assert.Equal(0, Stage.Call(cb => DataLogging.S_GoldAdd(5000, cb)));
			var shop = MainMenuScene.ShopPage(null);
			Player.Frame();
			int price = int.Parse(shop.prices[0].text);

			shop.OnTapBuyLeft();
			Stage.Wait(() => shop.openChestFlow.mainAnim.GetComponent<Animator>().GetBool("Play"));
			string[] won = stage.Data.CardStringIdsOf(u.Id).Skip(8).OrderBy(c => c).ToArray();
			int gold = u.Gold - (5000 - price);
			Assert.InRange(gold, 1, 1000);
			Assert.Equal(won, OpenChest(shop.openChestFlow));
			Assert.Equal(gold.ToString(), shop.openChestFlow.rewardGoldPrefab.uiText.text);

			Player.RunFrames(2);
			Assert.Equal(u.Gold, PlayerMetaData.GetPlayerGold());
			Assert.Equal(u.Gold.ToString(), shop.goldText2.text);
			Assert.Equal(stage.Data.CardStringIdsOf(u.Id).OrderBy(c => c), PlayerMetaData.GetInventoryCardData().Select(c => c.cardId).OrderBy(c => c));
		}

		// A shop with no chest opening panel: the bought chest still goes to the player, and the menu
		// takes input again afterwards.
		[Fact]
		public void BuyingWithNoOpeningPanelFreesTheMenu()
		{
			using var stage = new Stage();
			User u = stage.Login("nopanel");
			LoadSeason();
			var menu = MainMenuScene.Build();
			Assert.Equal(0, Stage.Call(cb => DataLogging.S_GoldAdd(5000, cb)));
			menu.Shop.openChestFlow = null;
			Player.Frame();

			menu.Shop.OnTapBuyLeft();
			Assert.False(LevelSelectController.CanInput());
			Stage.Wait(() => stage.Data.CardStringIdsOf(u.Id).Count > 8 && LevelSelectController.CanInput());
		}

		// A player of the season as another device made them: account and deck, the tribe, joining the
		// season and some duels won (each win's medals also go to the tribe's score).
		static User Contender(Stage stage, string name, int tribe, int wins)
		{
			User u = stage.Login(name);
			PlayerMetaData.SetCurrAvatarId(tribe);
			Assert.Equal(0, Stage.Call(cb => DataLogging.S_JoinCurrSeason(u.Id.ToString(), cb)));
			for (int i = 0; i < wins; i++) Assert.Equal(0, Stage.Call(cb => DataLogging.S_GameEndClaimReward(true, cb)));
			Player.RunFrames(3);
			return u;
		}

		// The login's season steps for the player now signed in, and its last check for a season reward.
		static void LoadSeason()
		{
			LoadChests();
			Assert.Equal(0, Stage.Call(DataLogging.S_DoGetSeasonCurr));
			bool got = false;
			DataLogging.S_DoGetPlayerLeaderboardData(PlayerMetaData.GetPlayerId(), d => { Leaderboard.S_SetPlayerLeaderboardData(d); got = true; });
			Stage.Wait(() => got);
			Assert.Equal(0, Stage.Call(DataLogging.S_GetRankMedalMap));
			CotSSeasonRewardController.CheckSeasonReward();
			Player.RunFrames(10);
		}

		// Three players of the season: the panels show the season, the player's place, medals and
		// record, the rival just above with their tribe, the tribes' scores and the leaderboard list.
		[Fact]
		public void TheSeasonPanelsShowTheServersSeason()
		{
			using var stage = new Stage();
			Contender(stage, "Ann", 2, 3);
			Contender(stage, "Bob", 1, 2);
			Contender(stage, "Cat", 0, 1);
			LoadSeason();
			var s = MainMenuScene.SeasonsPage(null, out var list);
			Stage.Wait(() => s.rivalPanel.rivalName.text == "Bob" && !s.rivalPanel.rivalFaces[0].activeSelf); // the rival, then their deck's tribe

			Assert.Equal(CotSSeasonsController.TYPE.INSEASON, s.GetCurrentState());
			Assert.Equal("Season 1", s.seasonNames[0].text);
			Assert.Equal("28 Days left", s.daysLeft[0].text);
			Assert.Equal("3<size=80%>rd", s.playerPos[0].text);
			Assert.Equal(new[] { "Cat", "30", "1", "0" }, new[] { s.playerName[0].text, s.playerMedals[0].text, s.playerWins[0].text, s.playerLosses[0].text });
			Assert.Equal(new[] { "2<size=80%>nd", "60" }, new[] { s.rivalPanel.rivalPos.text, s.rivalPanel.rivalMedals.text });
			Assert.Equal(new[] { false, true, false }, s.rivalPanel.rivalFaces.Select(f => f.activeSelf));
			Assert.Equal(new[] { "90", "60", "30" }, s.topTribeMedals.Select(t => t.text));
			Assert.Equal(0.5f, s.topTribeFillbars[0].targetFill, 3);
			Assert.All(s.pastWinners, p => Assert.False(p.gameObject.activeSelf)); // no season before this one
			Stage.Wait(() => list.GetComponentsInChildren<CotSLeaderboardEntry>().Length == 3);
			Assert.Equal(new[] { "Ann", "Bob", "Cat" }, list.GetComponentsInChildren<CotSLeaderboardEntry>().OrderByDescending(e => e.transform.localPosition.y).Select(e => e.GetName()));
		}

		// With too little gold the tap is refused on the device, nothing is asked of the server; when
		// the device still counts gold the server no longer has, the server refuses and the price is
		// given back. Either way no chest opens and the shop takes the next tap.
		[Fact]
		public void NotEnoughGoldRefusesTheBuy()
		{
			using var stage = new Stage();
			User u = stage.Login("poor");
			LoadChests();
			var shop = MainMenuScene.ShopPage(null);
			Player.Frame();
			var refused = shop.notapAnim.GetComponent<Animator>();
			var opening = shop.openChestFlow.mainAnim.GetComponent<Animator>();

			shop.OnTapBuyLeft();
			Assert.True(refused.GetBool("Start"));
			Player.RunFrames(3);
			Assert.Equal(8, stage.Data.CardStringIdsOf(u.Id).Count);

			Assert.Equal(0, Stage.Call(cb => DataLogging.S_GoldAdd(5000, cb)));
			u.Gold = 10; // spent on another device
			refused.ResetTrigger("Start");
			int price = int.Parse(shop.prices[1].text);
			shop.OnTapBuyMid();
			Assert.Equal(5000 - price, PlayerMetaData.GetPlayerGold()); // taken as the tap goes out
			Stage.Wait(() => refused.GetBool("Start"));
			Assert.Equal(5000, PlayerMetaData.GetPlayerGold());
			Assert.Equal(8, stage.Data.CardStringIdsOf(u.Id).Count);
			Assert.Equal(10, u.Gold);
			Assert.False(opening.GetBool("Play"));

			u.Gold = 5000;
			shop.OnTapBuyMid();
			Stage.Wait(() => opening.GetBool("Play"));
		}

		// A player who has not joined sees the recruitment page; joining puts them in the season on
		// the server, turns the page to the season, and the server gives them the player above as rival.
		[Fact]
		public void JoiningTheSeasonFromRecruitment()
		{
			using var stage = new Stage();
			User ann = Contender(stage, "Ann", 2, 2);
			User dan = stage.Login("Dan");
			LoadSeason();
			var s = MainMenuScene.SeasonsPage(null, out _);
			var page = s.mainAnim.GetComponent<Animator>();
			Stage.Wait(() => s.GetCurrentState() == CotSSeasonsController.TYPE.RECRUITMENT);
			Assert.Equal(0, page.GetInteger("STATE"));

			s.BtnOnClickJoin();
			Stage.Wait(() => s.rivalPanel.rivalName.text == "Ann");
			Assert.Equal(CotSSeasonsController.TYPE.INSEASON, s.GetCurrentState());
			Assert.Equal(1, page.GetInteger("STATE"));
			Assert.Equal(ann.Id, stage.Data.SeasonUsers.Single(x => x.UserId == dan.Id).RivalId);
		}

		// The player passed the rival's medals: when the season page scrolls in, the server gives the
		// rival's chest (its cards go to the player), a new rival is asked for, and the chest opens.
		[Fact]
		public void BeatingTheRivalOpensItsChest()
		{
			using var stage = new Stage();
			User ann = Contender(stage, "Ann", 2, 2);
			User cat = Contender(stage, "Cat", 0, 1);
			Assert.Equal(ann.Id, Stage.Call(DataLogging.S_SetSeasonRival));
			for (int i = 0; i < 2; i++) Stage.Call(cb => DataLogging.S_GameEndClaimReward(true, cb));
			LoadSeason();
			var s = MainMenuScene.SeasonsPage(null, out _);
			Stage.Wait(() => s.rivalPanel.rivalName.text == "Ann");
			int cards = stage.Data.CardStringIdsOf(cat.Id).Count, gold = cat.Gold;

			s.ScrolledIn();
			Stage.Wait(() => s.openChestFlow.mainAnim.GetComponent<Animator>().GetBool("Play"));
			Assert.True(cat.Gold > gold);
			Assert.Equal(cat.Gold, PlayerMetaData.GetPlayerGold());
			Assert.Equal(stage.Data.CardStringIdsOf(cat.Id).Skip(cards).OrderBy(c => c), OpenChest(s.openChestFlow));
			Assert.Equal(0, stage.Data.SeasonUsers.Single(x => x.UserId == cat.Id).RivalId); // first now: no one above
		}

		// After the season ends the page shows its end: the season, the player's final place, the top
		// three and the winning tribe, and last season's winner among the past winners. Claiming opens
		// the reward chest, the reward is claimed on the server, and the page turns to recruitment.
		[Fact]
		public void TheSeasonEndShowsTheResultsAndGivesTheReward()
		{
			using var stage = new Stage();
			Contender(stage, "Ann", 2, 3);
			Contender(stage, "Bob", 1, 2);
			User cat = Contender(stage, "Cat", 0, 1);
			stage.Data.EndCurrentSeason();
			LoadSeason();
			var s = MainMenuScene.SeasonsPage(null, out _);
			Stage.Wait(() => s.GetCurrentState() == CotSSeasonsController.TYPE.ENDSEASON && s.pastWinners[0].winnerName.text == "Ann");

			Assert.Equal(new[] { "Season 1", "3", "rd" }, new[] { s.endPanel.seasonNames.text, s.endPanel.posText.text, s.endPanel.posSuperscript.text });
			Assert.Equal(new[] { "Ann", "Bob", "Cat" }, s.endPanel.topRank.Select(t => t.winnerName.text));
			Assert.Equal(new[] { false, false, true }, s.endPanel.winTribePortrait.Select(p => p.activeSelf));
			Assert.Equal(new[] { "Season 1", "90" }, new[] { s.pastWinners[0].seasonNameTB.text, s.pastWinners[0].medalsTxt.text });
			Assert.False(s.pastWinners[1].gameObject.activeSelf);
			int cards = stage.Data.CardStringIdsOf(cat.Id).Count, gold = cat.Gold;

			s.BtnClaimPrize();
			Stage.Wait(() => s.openChestFlow.mainAnim.GetComponent<Animator>().GetBool("Play"));
			Assert.Equal(1, stage.Data.Rewards.Single(w => w.UserId == cat.Id).Claimed);
			Assert.True(cat.Gold > gold);
			Assert.Equal(cat.Gold, PlayerMetaData.GetPlayerGold());
			Assert.Equal(stage.Data.CardStringIdsOf(cat.Id).Skip(cards).OrderBy(c => c), OpenChest(s.openChestFlow));
			Assert.Equal(CotSSeasonsController.TYPE.RECRUITMENT, s.GetCurrentState());
		}

		// The main menu as the start builds it once logged in: the pages load the player's deck, the shop's
		// chests and the season; Find a Duel leaves through the loading screen for the finding-duel scene.
		[Fact]
		public void TheMainMenuLoadsThePagesAndFindADuelLeavesForTheSearch()
		{
			using var stage = new Stage();
			User u = stage.Login("menu");
			LoadSeason();
			var menu = MainMenuScene.Build();
			Stage.Wait(() => menu.Deck.deckCardPos.All(p => p.GetComponentInChildren<CotSUICard>() != null));
			Assert.Equal(stage.ServerDeck(u), menu.Deck.deckCardPos.Select(p => p.GetComponentInChildren<CotSUICard>().GetCard().cardId));
			Assert.All(menu.Shop.prices, p => Assert.Contains(int.Parse(p.text), stage.Data.Chests.Select(c => c.Price)));
			Assert.Equal(CotSSeasonsController.TYPE.RECRUITMENT, menu.Seasons.GetCurrentState());

			Tap(menu.Duel.findDuelButton);
			Stage.Wait(() => UnityEngine.SceneManagement.SceneManager.GetActiveScene().name == "LoadingScreen");
			new GameObject("SceneLoader").AddComponent<SceneLoader>();   // the loading screen's, which carries on
			Stage.Wait(() => UnityEngine.SceneManagement.SceneManager.GetActiveScene().name == FindADuelMenu.FindingDuelSceneName);
			Assert.Equal(GAMEMODE.MULTIPLAYER, ConnectionSettings.GameMode);
		}

		// The ranks and the shop's chests are the server's: the rank for a medal count is the band it
		// falls in (the last one open-ended), and a chest takes the server's price and id.
		[Fact]
		public void RanksAndChestTiersComeFromTheServer()
		{
			using var stage = new Stage();
			stage.Data.Chests[1].Price = 175;
			LoadChests();
			Assert.Equal(0, Stage.Call(DataLogging.S_GetRankMedalMap));

			Assert.Equal(new[] { "Bronze", "Bronze", "Silver", "Arcane", "Mythic", "Mythic" },
				new[] { -5, 1499, 1500, 9999, 10000, 1000000 }.Select(m => LeaderboardRankDataManager.GetRankData(m).rankName));
			CotSChestData silver = CotSChestData.GetChestFromServerId(2);
			Assert.Equal(new object[] { "silver", 175 }, new object[] { silver.chestId, silver.cost });
			Assert.Equal(175, CotSChestData.GetChest("SILVER").cost);
			Assert.Null(CotSChestData.GetChest(599));
			Assert.Equal(new[] { "bronze", "silver", "mythic" }, new[] { 600, 2000, 50000 }.Select(m => CotSChestData.GetChest(m).chestId));
		}
	}
}
