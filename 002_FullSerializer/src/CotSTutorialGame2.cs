/*
 * Scripts a fixed tutorial match against a Rock Golem as two segments of numbered steps. Start
 * registers NextPhase1 and NextPhase2 as the phase handlers and hooks the game-end event. Each
 * handler call increments the inherited currPhase and runs one step. It then arms a timer, allows
 * a tap, or waits for an event such as mana reaching a card's cost or a card being cast. OnGameEnd
 * fills the reward chest on a win, and on either result it sets the next scene to the tutorial
 * menu.
 */
using System;

public class CotSTutorialGame2 : CotSTutorialController
{
	public CotSTutorialPlayerController playerController;
	public CotSTutorialPlayerAIController aiController;
	public CotSTutorialGameController gameController;
	public AnimEventController powerWaveAnimIn;
	public DialogBubbleController opponentBubble;
	public DialogBubbleController promptFlags;
	public AnimEventController fingerAnim;

	public UnityEngine.Transform annotationPos;
	public AnimEventController annotationAnim;
	public AnimEventController annotationBGAnim;

	public MSTutorialGhostCard targetter;

	/// <summary>
	/// Card taken from hand slot 0 in the first segment. Its cost sets fireballManaReq, and it is
	/// cleared after the cast.
	/// </summary>
	protected CardGOController annotingCard;
	protected int fireballManaReq;

	/// <summary>
	/// Returns a new inherent REDUCEGEMCOL effect with val1 of 5 on each call. InitPlayersStuff
	/// applies it to the player card, with that card as its own source.
	/// </summary>
	public static CardBase.EffectsData GetGemReductionED()
	{
		CardBase.EffectsData effect = null;
		effect = new CardBase.EffectsData();
		effect.effect = CardBase.EffectsData.EFFECT.REDUCEGEMCOL;
		effect.val1 = 5;
		effect.type = CardBase.EffectsData.DURTYPE.INHERENT;
		return effect;
	}
	
	private void Start()
	{
		nextPhaseDels = new GlobalConsts.DelegateVoid[]{
			NextPhase1, NextPhase2
		};
		
		IniStart();
		StartTutorial();

		gameController.onGameEnd += OnGameEnd;
	}

	protected void InitPlayersStuff()
	{
		MinionStatusBase.AddStatusToCard(playerController.playerCard, playerController.playerCard, GetGemReductionED(), 0, null);
		playerController.SetGatherMana(false);

		string[] pdeck = new string[]{"ns_fireball", "ns_meteor", "ns_blazingshot"};
		playerController.InitDeck(pdeck, PlayerMetaData.GetCurrAvatarId(), -1, true);

		playerController.SetPausePlayer(true);
		playerController.SetCanSelectCard(false);

		aiController.SetPausePlayer(true);
		aiController.InitializeOpponentName("RockGolem");

		gameController.DoStart();
	}

	protected void NextPhase1()
	{
		currPhase++;

		// A negative wait arms no timer here, so such a step moves on only by a tap or an outside
		// event. Case 4, for example, relies on the tap alone.
		float wait = -1;
		bool tap = false;
		bool endseg = false;

		switch(currPhase)
		{
		case 0: //initialize squad stuff
			InitPlayersStuff();
			wait = 4f;
			break;

		case 1: //text - tap to attack rockgolem
			ShowAdvisorText(promptFlags, "Attack Rock Golem", 0);
			wait = 4f;
			tap = true;
			break;
		case 2: //text - reduce to 0
			ShowAdvisorText(promptFlags, "Take his defence to 0", 0);
			wait = 4f;
			tap = true;
			break;

		case 3: //draw, commit, go to next phase
			FadeOutDBC(promptFlags);
			CardBase card = CardDeck.GetCard("ns_fireball");
			playerController.DrawCard(card, true);
			playerController.TutDrawCard(2);
			wait = 0.5f;
			break;

		case 4:
			ShowAdvisorText(opponentBubble, "Do you even know how to cast a spell?", 0);
			tap = true;
			break;

		case 5: //focus on casting, draw on top
			FadeOutDBC(opponentBubble);
			playerController.SetCanSelectCard(false);
			// The card in hand slot 0 is reparented under annotationPos and follows its position
			// and rotation. Taps on it are forwarded to OnTapFloor.
			CardGOController c = annotingCard = playerController.GetCardInHand(0);
			TargetFollower follower = c.GetComponent<TargetFollower>();
			follower.transform.SetParent(annotationPos);
			follower.target = annotationPos.gameObject;
			follower.StartFollowing();
			follower.followRot = true;
			wait = 0.5f;

			annotingCard.AddOnTapCB(OnTapCard);
			break;

		case 6:
			annotationBGAnim.BoolPlayTrue();
			wait = 1f;
			break;

		case 7:
			annotationAnim.BoolPlayTrue();
			annotationAnim.SetIntParam("Type", 0);
			tap = true;
			break;

		case 8:
			annotationAnim.BoolPlayFalse();
			annotationBGAnim.BoolPlayFalse();
			wait = 0.5f;
			break;

		case 9: //move card over
			playerController.TutMoveCardToExtraHand();
			ShowAdvisorText(promptFlags, "Cast Spells to defeat Rock Golem", 0);
			tap = true;
			break;

		case 10:
			aiController.TutDrawCard(3);
			FadeOutDBC(promptFlags);
			powerWaveAnimIn.BoolPlayTrue();
			wait = 1;
			break;

		// This runs past the last step. Setting currPhase to -1 before calling NextPhase means the
		// following handler's own increment lands on case 0.
		default: //end segment
			currSegment++;
			currPhase = -1;
			endseg = true;

			NextPhase();
			break;
		}

		if(!endseg)
		{
			if(wait >= 0)
			{
				updateWaitTime = UpdateNextPhaseTimer;
				timer = wait;
			}

			// canTapNext is set on every step, so a tap allowed earlier never carries into a
			// timer-only step. tapTimer is reloaded only when a tap is allowed.
			canTapNext = tap;
			if(tap)
			{
				tapTimer = tapTimerMax;
			}

			TrialManagerAnalyticsInterface.TutorialMissionPhase(1, currSegment, currPhase);
		}
	}

	protected void NextPhase2()
	{
		currPhase++;
		
		float wait = -1;
		bool tap = false;
		bool endseg = false;
		
		switch(currPhase)
		{
		// No wait and no tap are set, so this step ends only when OnManaGain sees enough mana.
		// Self-targeting stays off until case 2 restores it.
		case 0:
			playerController.SetPausePlayer(false);
			playerController.SetGatherMana(true);
			playerController.SetDrawCard(false);
			playerController.SetCanSelectCard(true);

			playerController.manaAccumulator.onManaChange += OnManaGain;
			fireballManaReq = annotingCard.GetCard().cost;
			playerController.canTargetSelf = false;
			break;
		
		case 1:
			fingerAnim.BoolPlayTrue();

			// The player's cast calls NextPhase and reaches case 2, which unsubscribes it so later
			// casts do not keep stepping the script.
			playerController.onCastCard += NextPhase;
			playerController.SetCanCastCard(true);
			playerController.SetCanSelectCard(true);
			break;

		case 2:
			playerController.canTargetSelf = true;
			playerController.onCastCard -= NextPhase;
			fingerAnim.BoolPlayFalse();
			if(targetter != null)
			{
				targetter.Reset();
			}
			annotingCard = null;

			wait = 0.5f;
			tap = true;
			break;

		case 3:
			playerController.SetPausePlayer(false);
			playerController.SetDrawCard(true);
			aiController.SetPausePlayer(false);
			aiController.SetGatherMana(true);
			wait = 1;
			break;
		
		default: //end segment
			currSegment++;
			currPhase = -1;
			endseg = true;
			
			NextPhase();
			break;
		}

		if(!endseg)
		{
			if(wait >= 0)
			{
				updateWaitTime = UpdateNextPhaseTimer;
				timer = wait;
			}
			
			canTapNext = tap;
			if(tap)
			{
				tapTimer = tapTimerMax;
			}

			TrialManagerAnalyticsInterface.TutorialMissionPhase(1, currSegment, currPhase);
		}
	}

	/// <summary>
	/// Runs on each mana change while subscribed. With a cost of 3, mana of 1 or 2 returns early.
	/// At 3 it unsubscribes before calling NextPhase, so it advances only once.
	/// </summary>
	protected void OnManaGain()
	{
		if(playerController.GetCurrMana() < fireballManaReq)return;
		playerController.manaAccumulator.onManaChange -= OnManaGain;
		NextPhase();
	}

	protected void OnGameEnd(bool win)
	{
		// Unsubscribed first so the reward block runs once. On a loss unlockedChest stays null,
		// and the chest scene receives that null.
		gameController.onGameEnd -= OnGameEnd;
		
		CotSWinChestSceneController.s_nextScene = "TutorialMenu";
		CotSChestData unlockedChest = null;
		
		if(win)
		{
			// A win fills the bronze chest with the two cards and 10 gold, adds the same cards to
			// the tutorial panel, marks mission 1 done and logs the chest's gold.
			unlockedChest = CotSChestData.GetChest("bronze");
			
			string[] toAdds = new string[]{"ns_blazingshot", "ns_meteor"};
			unlockedChest.SetRolledCards(toAdds);
			unlockedChest.SetRolledGold(10);
			CotSTutorialPanel.AddCards(toAdds);
			CotSTutorialPanel.DoneTutorialMission(1);
			DataLogging.S_GoldAdd(unlockedChest.rolledGold, null);
		}
		
		CotSWinChestSceneController.s_unlockedChest = unlockedChest;
		CotSWinChestSceneController.OnDoneSendResult(0);
	}

	protected void OnTapCard(CardGOController cgo)
	{
		OnTapFloor();
	}
}
