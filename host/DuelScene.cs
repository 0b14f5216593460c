// The duel scene against the AI (GlobalConsts.vsAIScene, "CotS_MainGame"): puts in place the objects the
// scene holds, wired as the scene wires them, with blank placeholders for its art. Prefabs that the scene's
// scripts instantiate are templates kept under an inactive holder, so that, as prefab assets, they neither
// wake nor are found until they are instantiated.
using TouchScript.Gestures;
using UnityEngine;
using UnityEngine.UI;

public static class DuelScene
{
	public static void Build() => Build(false);

	// directStart: the scene as set up to be started on its own, with no account loaded: the main player's
	// inspector debugging deck holds the game's default deck (the card assets), which comes before any other deck.
	public static void Build(bool directStart)
	{
		var (root, _, player, _) = Board<CotSGameController, CotSPlayerController, CotSPlayerAI>("CotS_MainGame", true);
		if (directStart)
			player.debuggingDeck = System.Array.ConvertAll(PlayerMetaData.GetDefaultDeck(), id => Resources.Load<CardBase>("CardData/Base/" + id));
		root.SetActive(true);
	}

	// The duel's objects under a root that is left inactive, so that a scene can add its own before waking it;
	// winLoseCountdown adds the result screen and the countdown that starts the match (the main duel's).
	public static (GameObject root, TGame game, TPlayer player, TAI ai) Board<TGame, TPlayer, TAI>(string sceneName, bool winLoseCountdown)
		where TGame : CotSGameController where TPlayer : CotSPlayerController where TAI : CotSPlayerController
	{
		GameObject prefabs = MenuParts.Prefabs().gameObject;

		// Prefabs: a card in hand, the two stack tokens and the casting animation.
		GameObject explosion = Child(prefabs, "CardExplosion");
		GameObject cardPrefab = Child(prefabs, "CardGO");
		CardGOController cardTemplate = cardPrefab.AddComponent<CardGOController>();
		cardTemplate.cardMeshes = Child(cardPrefab, "CardMeshes");
		cardTemplate.explosionPrefab = explosion;
		cardPrefab.AddComponent<TapGesture>();
		GameObject tokenPrefab = TokenPrefab(prefabs, "StackToken");
		GameObject creatureTokenPrefab = TokenPrefab(prefabs, "CreatureToken");
		GameObject castAnimPrefab = Child(prefabs, "CardCastAnim");
		castAnimPrefab.AddComponent<CotSCastCardAnim>();
		castAnimPrefab.AddComponent<Animator>();
		castAnimPrefab.AddComponent<AnimEventController>();
		castAnimPrefab.AddComponent<AnimClipEnd>();

		// Scene objects, inactive while their references are set, as a loaded scene wakes them.
		GameObject root = new GameObject(sceneName);
		root.SetActive(false);

		root.AddComponent<ObjectPooling>();

		WinLoseScreen winLose = null;
		if (winLoseCountdown)
		{
			GameObject winLoseGO = Child(root, "WinLoseScreen");
			winLose = winLoseGO.AddComponent<WinLoseScreen>();
			winLose.winGO = new[] { Child(winLoseGO, "Win") };
			winLose.loseGO = new[] { Child(winLoseGO, "Lose") };
			winLose.drawGO = new[] { Child(winLoseGO, "Draw") };
			foreach (GameObject go in new[] { winLose.winGO[0], winLose.loseGO[0], winLose.drawGO[0] }) go.SetActive(false);
			winLose.addText = Child(winLoseGO, "Text").AddComponent<Text>();
			winLose.addText2 = Child(winLoseGO, "Text2").AddComponent<Text>();
			GameObject next = Child(winLoseGO, "NextButton");   // the tap that moves on to the chest
			next.AddComponent<TapGesture>();
			winLose.tsButton = next.AddComponent<TouchscriptButton>();
			winLoseGO.SetActive(false);
		}

		GameObject controllerGO = Child(root, "GameController");
		TGame controller = controllerGO.AddComponent<TGame>();
		controller.gameEndGO = winLose;
		if (winLoseCountdown) controllerGO.AddComponent<CountdownSynchronization>();

		Child(root, "GameState").AddComponent<CotSGameState>();

		GameObject stackGO = Child(root, "Stack");
		CotSStack stack = stackGO.AddComponent<CotSStack>();
		stack.p1StackParent = Child(stackGO, "P1Stack").transform;
		stack.p2StackParent = Child(stackGO, "P2Stack").transform;
		stack.tempMidPoint1 = Child(stackGO, "MidPoint1").transform;
		stack.tempMidPoint2 = Child(stackGO, "MidPoint2").transform;
		stack.cotsTokenPrefab = tokenPrefab;
		stack.cotsCreatureTokenPrefab = creatureTokenPrefab;

		CotSActionsResolverStacking resolver = Child(root, "ActionsResolver").AddComponent<CotSActionsResolverStacking>();
		resolver.resolveOnAdd = true;
		resolver.queueStackManager = stack;

		GameObject animGO = Child(root, "GameAnimManager");
		CotSGameAnimManager anims = animGO.AddComponent<CotSGameAnimManager>();
		anims.animParent = Child(animGO, "AnimParent").transform;
		anims.cardCastAnimPrefab = castAnimPrefab;

		TPlayer player = PlayerObjects<TPlayer>(root, "Player", true, cardPrefab, stack.p1StackParent.gameObject, stack);
		player.gameObject.tag = "Player";
		TAI ai = PlayerObjects<TAI>(root, "Opponent", false, cardPrefab, stack.p2StackParent.gameObject, stack);

		MSBoardManager board = Child(root, "Board").AddComponent<MSBoardManager>();
		board.playerData.mspc = player;
		board.playerData.playerCard = player.playerCardGO;
		board.opponentData.mspc = ai;
		board.opponentData.playerCard = ai.playerCardGO;

		TargettingCursor cursor = Child(root, "TargettingCursor").AddComponent<TargettingCursor>();
		Player.FillPlaceholders(cursor, 0);
		return (root, controller, player, ai);
	}

	// A player as the scene holds it: the controller with its HRV, mana, play, analytics and network parts, its avatar
	// card (targetable), its hand animator, and the stack its minions and spells queue on (targetable).
	static T PlayerObjects<T>(GameObject root, string name, bool main, GameObject cardPrefab, GameObject stackGO, CotSStack stack) where T : CotSPlayerController
	{
		GameObject go = Child(root, name);
		go.AddComponent<NetworkPlayer>();   // in an online duel, the view whose id is its player's
		HRVWrapper hrv = go.AddComponent<HRVWrapper>();
		CotSManaAccumulator mana = main ? go.AddComponent<CotSManaAccumulator>() : go.AddComponent<CotSManaAccumulatorAI>();
		mana.hrvWrapper = hrv;
		T pc = go.AddComponent<T>();
		go.AddComponent<PlayCardWrapper>();
		GamePlayerAnalytics analytics = go.AddComponent<GamePlayerAnalytics>();   // the per-player duel analytics
		analytics.player = pc;
		analytics.manaAccumulator = mana;
		pc.isMainPlayer = main;
		pc.hrvWrapper = hrv;
		pc.manaAccumulator = mana;
		pc.cardGOPrefab = cardPrefab;
		pc.cardStartPosition = Child(go, "CardStart").transform;

		CardPlayer card = ScriptableObject.CreateInstance<CardPlayer>();
		card.name = card.cardId = card.dispName = name;
		card.targetType = CardBase.TARGET.ALL_CARDS;
		pc.playerCard = card;

		GameObject avatarGO = Child(go, "Avatar");
		PlayerCardGO avatar = avatarGO.AddComponent<PlayerCardGO>();
		avatar.owner = pc;
		pc.playerCardGO = avatar;
		CotSTargetable avatarTarget = avatarGO.AddComponent<CotSTargetable>();
		avatarTarget.targetType = CotSTargetable.TARGETABLETYPE.AVATAR;
		avatarTarget.cgo = avatar;
		avatarTarget.owner = pc;

		MSPlayerAnimManager hand = Child(go, "Hand").AddComponent<MSPlayerAnimManager>();
		hand.mspc = pc;
		pc.animManager = hand;

		CotSTargetable stackTarget = stackGO.AddComponent<CotSTargetable>();
		stackTarget.targetType = CotSTargetable.TARGETABLETYPE.STACK;
		stackTarget.stack = stack;
		stackTarget.owner = pc;
		return pc;
	}

	// A stack token: its controller, the targetable a queued card is aimed through, the follower that moves
	// it along the stack, its attack animation and the pivots it turns toward its target.
	static GameObject TokenPrefab(GameObject prefabs, string name)
	{
		GameObject go = Child(prefabs, name);
		CotSStackToken token = go.AddComponent<CotSStackToken>();
		token.targetable = go.AddComponent<CotSTargetable>();
		token.targetFollower = go.AddComponent<TargetFollower>();
		go.AddComponent<Animator>();
		token.anims = go.AddComponent<AnimEventController>();
		go.AddComponent<AnimClipEnd>();
		token.mainPivot = Child(go, "MainPivot").transform;
		token.counterPivot = Child(token.mainPivot.gameObject, "CounterPivot").transform;
		return go;
	}

	public static GameObject Child(GameObject parent, string name)
	{
		GameObject go = new GameObject(name);
		go.transform.SetParent(parent.transform, false);
		return go;
	}
}

// Stands in for an animation clip of the scene's prefabs (the card casting, a token's attack), which the
// engine stand-in does not play: once the Animator's start trigger is set, the clip runs for its length and
// its last frame's event calls AnimEventController.AnimEndCB, as the clip's animation event does.
// With onFall, the clip is a closing one, entered when the bool named by trigger (e.g. "Play") falls from true.
public class AnimClipEnd : MonoBehaviour
{
	public float length = 0.5f;
	public string trigger = "Start";
	public bool onFall;
	protected float left = -1f;
	bool was;

	void Update()
	{
		Animator anim = GetComponent<Animator>();
		bool set = anim.GetBool(trigger);
		if (onFall ? was && !set : set)
		{
			if (!onFall) anim.ResetTrigger(trigger);
			left = length;
		}
		was = set;
		if (left < 0f) return;
		left -= Time.deltaTime;
		if (left <= 0f)
		{
			left = -1f;
			SendMessage("AnimEndCB");
		}
	}
}
