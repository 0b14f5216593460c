// The main menu ("MainMenu"), as the game's code shows the scene holds it: the LevelSelectController scrolling its
// pages with the touch controller and the context menu, each page named as the game's analytics names its panel
// (GameAnalyticsInterface): the duel page "Main" first (startAtPanel 0), the deck builder "SpellBook", the season
// page "Seasons" (page 2, where a season bark's tap goes), the chest shop "ChestShop" and "Settings". Everything is
// built inactive, references set, the rest blank placeholders (host/MenuParts.cs), then woken as a loaded scene is;
// the pages come before the LevelSelectController, so each page's Start runs before the menu hides the pages that
// are not next to the first. The tests build the pages through the same builders.
using System.Linq;
using TouchScript.Gestures;
using TouchScript.Gestures.TransformGestures;
using UnityEngine;
using UnityEngine.UI;
using static MenuParts;

public class MainMenuScene
{
	public LevelSelectController Menu;
	public FindADuelMenu Duel;
	public CotSSDeckBuilding Deck;
	public ChestShopController Shop;
	public CotSSeasonsController Seasons;
	public CotSSettingsPanel Settings;

	public static MainMenuScene Build()
	{
		var s = new MainMenuScene();
		Camera cam = Make<Camera>("Main Camera");
		cam.tag = "MainCamera";
		SceneLoader loader = Make<SceneLoader>("SceneLoader");

		// The touch controller whose press, pan, release and flick scroll the pages.
		var touch = Make<PlayerTouchController>("PlayerTouchController", null, 0);
		foreach (System.Type t in new[] { typeof(PressGesture), typeof(TransformGesture), typeof(ReleaseGesture), typeof(FlickGesture) }) touch.gameObject.AddComponent(t);
		touch.positionMapCamera = Replace(touch.positionMapCamera, cam);
		var context = Make<CotSContextMenu>("ContextMenu");

		// The pages, under the scrolling menu.
		var menuGO = new GameObject("LevelSelect");
		menuGO.SetActive(false);
		Transform pages = menuGO.transform;
		// The duel page: Find a Duel (its ButtonSceneLoader set, which loads the finding-duel scene through the
		// loading screen), the tribe, leaderboard and rewards submenus, and the ranked search panel, hidden: the
		// search runs in the finding-duel scene.
		s.Duel = Show(Make<FindADuelMenu>("Main", pages));
		Make<RankedDuelPanel>("RankedDuelPanel", s.Duel.transform, 0);
		s.Deck = DeckPage(pages, out _, out _);
		s.Seasons = SeasonsPage(pages, out _);
		s.Shop = ShopPage(pages);
		// Settings: the account menu in the page's scroll panel.
		s.Settings = Show(Make<CotSSettingsPanel>("Settings", pages));
		var scroll = Show(Make<CotSScrollPanel>("ScrollPanel", s.Settings.transform));
		scroll.gameObject.AddComponent<TransformGesture>();
		scroll.gameObject.AddComponent<ReleaseGesture>();
		Show(Make<NSLSettingsMenu>("NSLSettingsMenu", scroll.transform));
		// The season barks, shown over any page.
		var barks = Make<SeasonBarksController>("SeasonBarks");

		s.Menu = menuGO.AddComponent<LevelSelectController>();
		s.Menu.ptc = touch;
		s.Menu.contextMenu = context;
		s.Menu.loadedLevels = new[] { s.Duel.gameObject, s.Deck.gameObject, s.Seasons.gameObject, s.Shop.gameObject, s.Settings.gameObject };
		s.Menu.levelSelectionPrefabs = new GameObject[0];
		// The page pips: a sprite each.
		s.Menu.pipPrefab = new GameObject("pip");
		s.Menu.pipPrefab.transform.SetParent(Prefabs(), false);
		s.Menu.pipPrefab.AddComponent<SpriteRenderer>();

		foreach (Component c in new Component[] { cam, loader, touch, context, barks, s.Menu }) Show(c);
		return s;
	}

	// The deck builder as its scene holds it: the spellbook pages of the inventory, the eight deck slots with
	// their glows and trigger boxes, the inspector and the tribe menu.
	public static CotSSDeckBuilding DeckPage(Transform parent, out CotSDeckHitbox[] hitboxes, out Collider sensor)
	{
		Transform holder = Prefabs();
		CotSUICard card = CardPrefab(holder);
		var display = Make<ChestItemController>("display", holder);
		display.cgoPrefab = card.gameObject;
		display.cgoParent = display.transform;
		display.gameObject.SetActive(true);

		var db = Make<CotSSDeckBuilding>("SpellBook", parent);
		var page = Make<CotSSpellbookPage>("page", db.transform);
		page.cardPos = Slots("pos", 9, page.transform);
		page.cardDisplayPrefab = display.gameObject;
		db.spellbookPagePrefabFirst = Replace(db.spellbookPagePrefabFirst, page);
		db.spellbookPagePrefab = Replace(db.spellbookPagePrefab, page);
		db.deckCardPrefab = card.gameObject;
		db.deckCardPos = Slots("slot", 8, db.transform);
		db.deckGlows = db.deckCardPos.Select(s => { var g = s.gameObject.AddComponent<GlowController>(); g.glows = Slots("glow", 3, s).Select(t => t.gameObject).ToArray(); return g; }).ToArray();
		hitboxes = db.deckCardPos.Select((s, i) => { var h = s.gameObject.AddComponent<CotSDeckHitbox>(); h.parentDeckBuilder = db; h.hitboxId = i; return h; }).ToArray();
		db.deckBuilderHitboxer.gameObject.AddComponent<CotSDeckHitboxSensor>();
		sensor = db.deckBuilderHitboxer.gameObject.AddComponent<BoxCollider>();
		db.tribeSelect.tribeBtns = new[] { "JOY", "FURY", "FEAR" }.Select(n => { var b = Show(Make<TouchscriptButton>(n, db.tribeSelect.transform)); b.onTapStrParam = n; return b; }).ToArray();
		db.tribePortrait.sharedMaterials = new[] { new Material(), new Material() };
		db.tribePortraitMats = Enumerable.Range(0, 3).Select(i => new Material { mainTexture = new Texture2D(1, 1) { name = "tribe" + i } }).ToArray();
		return Show(db);
	}

	// The shop page: three chests with their prices and names.
	public static ChestShopController ShopPage(Transform parent)
	{
		var shop = Make<ChestShopController>("ChestShop", parent);
		shop.boxGOs = Slots("box", 3, shop.transform).Select(t => t.gameObject).ToArray();
		shop.boxes = shop.boxGOs.Select(b => b.AddComponent<MeshRenderer>()).ToArray();
		shop.prices = shop.boxGOs.Select(b => Show(Make<TextBouncer>("price", b.transform, 0))).ToArray();
		shop.chestName = shop.boxGOs.Select(b => Show(Make<TextBouncer>("name", b.transform, 0))).ToArray();
		shop.placeholderChests = shop.boxGOs.Select(b => new GameObject("label").AddComponent<Text>()).ToArray();
		shop.openChestFlow = Replace(shop.openChestFlow, ChestFlow(Prefabs()));
		shop.notapAnim.gameObject.AddComponent<Animator>();
		return Show(shop);
	}

	// The season page: the season panel (rival, tribes, past winners, season end), the leaderboard and its list,
	// and the season reward controller.
	public static CotSSeasonsController SeasonsPage(Transform parent, out CotSLeaderboardPanel list)
	{
		var s = Make<CotSSeasonsController>("Seasons", parent);
		Show(Make<Leaderboard>("leaderboard", s.transform, 1));
		list = Make<CotSLeaderboardPanel>("leaderboardlist", s.transform);
		list.entryProto = Show(Make<CotSLeaderboardEntry>("row", list.transform, 1)).gameObject;
		list.entryPlayer = Replace(list.entryPlayer, Show(Make<CotSLeaderboardEntry>("myrow", list.transform, 1)));
		Show(list);

		s.mainAnim.gameObject.AddComponent<Animator>();
		s.seasonNames = Texts(s, "seasonname");
		s.daysLeft = Texts(s, "daysleft");
		s.daysLeftShort = Texts(s, "daysleftshort");
		s.playerPos = Texts(s, "pos");
		s.playerName = Texts(s, "name");
		s.playerMedals = Texts(s, "medals");
		s.playerWins = Texts(s, "wins");
		s.playerLosses = Texts(s, "losses");
		s.topTribeMedals = Texts(s, "tribemedals", 3);
		s.topTribeFillbars = Enumerable.Range(0, 3).Select(i => Show(Make<FillBar>("tribebar" + i, s.transform, 0))).ToArray();
		s.pastWinners = Enumerable.Range(0, 3).Select(i => Show(Make<CotSSeasonsPastWinners>("past" + i, s.transform, 1))).ToArray();
		s.rivalPanel = Replace(s.rivalPanel, Show(Make<CotSSeasonsRivals>("rival", s.transform, 1)));
		s.seasonRival = Replace(s.seasonRival, s.rivalPanel);
		s.rivalPanel.rivalFaces = Objects(s.rivalPanel, "rivalface");
		s.rivalPanel.playerFaces = Objects(s.rivalPanel, "playerface");
		s.rivalPanel.rivalFillbars = Objects(s.rivalPanel, "rivalbar");
		s.endPanel.topRank = Enumerable.Range(0, 3).Select(i => Show(Make<CotSSeasonsPastWinners>("top" + i, s.endPanel.transform, 1))).ToArray();
		s.endPanel.winTribeTxt = Objects(s.endPanel, "tribename");
		s.endPanel.winTribePortrait = Objects(s.endPanel, "tribeportrait");
		s.openChestFlow = Replace(s.openChestFlow, ChestFlow(Prefabs()));

		var rewards = Make<CotSSeasonRewardController>("seasonrewards", s.transform);
		rewards.seasonController = Replace(rewards.seasonController, s);
		rewards.openChestFlow = Replace(rewards.openChestFlow, s.openChestFlow);
		Show(rewards);
		return Show(s);
	}

	// Short text for the host's lines, read from what the pages show once loaded: the active deck with its record
	// (the deck page), the shop's chests, the season (the season page); the gold is the player's, as the shop
	// shows it only once scrolled to (a hidden page does not update).
	public string Report() =>
		"gold " + PlayerMetaData.GetPlayerGold()
		+ " | deck " + string.Join(" ", Deck.deckCardPos.Select(p => p.GetComponentInChildren<CotSUICard>()?.GetCard().cardId ?? "-"))
		+ ", wins " + Deck.txtWins.text + ", losses " + Deck.txtLosses.text
		+ " | shop " + string.Join(", ", Shop.chestName.Select((n, i) => n.text + " " + Shop.prices[i].text))
		+ " | season " + Seasons.GetCurrentState() + ": " + Seasons.seasonNames[0].text + ", " + Seasons.daysLeft[0].text
		+ ", place " + Seasons.playerPos[0].text.Replace("<size=80%>", "") + ", medals " + Seasons.playerMedals[0].text;
}
