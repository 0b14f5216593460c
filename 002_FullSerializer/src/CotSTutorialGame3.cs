/*
 * Scripts a fixed tutorial match against the Mad General in two segments built around casting a
 * weapon card. Start registers NextPhase1 and NextPhase2 and subscribes OnGameEnd. Each handler
 * call bumps the inherited currPhase and performs one step. It then arms a timer, permits a tap,
 * or leaves the step waiting on the player's mana or cast events. A win grants a bronze chest and
 * marks mission 2 done, and either result sets the next scene to the tutorial menu.
 */
using System;

public class CotSTutorialGame3 : CotSTutorialController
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

	protected CardGOController annotingCard;
	/// <summary>
	/// Holds the cost of annotingCard, read when the second segment starts. OnManaGain holds the
	/// script until the player's mana reaches it.
	/// </summary>
	protected int fireballManaReq;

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
		// The gem-reduction status targets the player card with that card as its own source. Mana
		// gathering and card selection stay off until the second segment.
		MinionStatusBase.AddStatusToCard(playerController.playerCard, playerController.playerCard, GetGemReductionED(), 0, null);
		playerController.SetGatherMana(false);

		string[] pdeck = new string[]{"na_rockhelm", "nw_monkeykingsstaff", "nw_heavyaxe", "na_iceshield"};
		playerController.InitDeck(pdeck, PlayerMetaData.GetCurrAvatarId(), -1, true);

		playerController.SetPausePlayer(true);
		playerController.SetCanSelectCard(false);

		aiController.SetPausePlayer(true);
		aiController.InitializeOpponentName("MadGeneral");

		gameController.DoStart();
	}

	protected void NextPhase1()
	{
		currPhase++;

		float wait = -1;
		bool tap = false;
		bool endseg = false;

		switch(currPhase)
		{
		case 0: //initialize squad stuff
			InitPlayersStuff();
			wait = 4f;
			break;

		case 1: //text - tap to attack mad general
			ShowAdvisorText(promptFlags, "Attack Mad General", 0);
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
			CardBase card = CardDeck.GetCard("nw_monkeykingsstaff");
			playerController.DrawCard(card, true);
			wait = 0.5f;
			break;

		case 4:
			ShowAdvisorText(opponentBubble, "You’ve never held a weapon, have you", 0);
			tap = true;
			break;

		case 5: //focus on casting, draw on top
			FadeOutDBC(opponentBubble);
			playerController.SetCanSelectCard(false);
			// Hand slot 0 becomes the annotated card, pinned under annotationPos with its rotation
			// following. Its taps count as OnTapFloor until case 8 removes the callback.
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
			annotationAnim.SetIntParam("Type", 2);
			tap = true;
			break;

		case 8:
			annotationAnim.BoolPlayFalse();
			annotationBGAnim.BoolPlayFalse();
			annotingCard.RemoveOnTapCB(OnTapCard);
			wait = 0.5f;
			break;

		case 9: //move card over
			annotationAnim.TriggerEnd();
			playerController.TutMoveCardToExtraHand();
			ShowAdvisorText(promptFlags, "Cast Weapons to defeat Mad General", 0);
			tap = true;
			break;

		case 10:
			aiController.TutDrawCard(3);
			FadeOutDBC(promptFlags);
			powerWaveAnimIn.BoolPlayTrue();
			wait = 1;
			break;

		// Segment end: currPhase returns to -1 so the next handler's opening increment starts at
		// case 0, and the bookkeeping below is skipped.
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

			// canTapNext is rewritten on every step. tapTimer is reloaded only for steps that
			// accept a tap.
			canTapNext = tap;
			if(tap)
			{
				tapTimer = tapTimerMax;
			}

			// Reports mission 2 with the segment and the phase just run. This is the same id later
			// passed to DoneTutorialMission.
			TrialManagerAnalyticsInterface.TutorialMissionPhase(2, currSegment, currPhase);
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
		// No wait and no tap are set, so only OnManaGain can end this step. Targeting the opponent
		// is off until case 2 turns it back on.
		case 0:
			playerController.canTargetOpp = false;
			playerController.SetPausePlayer(false);
			playerController.SetGatherMana(true);
			playerController.SetDrawCard(false);
			
			playerController.manaAccumulator.onManaChange += OnManaGain;
			fireballManaReq = annotingCard.GetCard().cost;
			break;
		
		case 1:
			fingerAnim.BoolPlayTrue();
			fingerAnim.SetIntParam("Type", 1);

			// Casting the card calls NextPhase and enters case 2, which unsubscribes it again so
			// further casts do not advance the script.
			playerController.onCastCard += NextPhase;
			playerController.SetCanCastCard(true);
			playerController.SetCanSelectCard(true);
			break;

		case 2:
			playerController.canTargetOpp = true;
			fingerAnim.BoolPlayFalse();
			if(targetter != null)
			{
				targetter.Reset();
			}
			playerController.onCastCard -= NextPhase;
			annotingCard = null;

			// Either the 0.1 second wait or a tap leads to case 3, which draws two cards and
			// unpauses both sides.
			wait = 0.1f;
			tap = true;
			break;

		case 3:
			playerController.TutDrawCard(2);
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

			TrialManagerAnalyticsInterface.TutorialMissionPhase(2, currSegment, currPhase);
		}
	}

	/// <summary>
	/// Called on every mana change. If the cost is 4 and mana climbs 2, 3, 4, the first two values
	/// return early. At 4 the handler removes itself before NextPhase, so the step advances once.
	/// </summary>
	protected void OnManaGain()
	{
		if(playerController.GetCurrMana() < fireballManaReq)return;
		playerController.manaAccumulator.onManaChange -= OnManaGain;
		NextPhase();
	}

	protected void OnGameEnd(bool win)
	{
		// Removed first so the reward block cannot run twice. A loss leaves unlockedChest null,
		// and that null is still handed to the chest scene.
		gameController.onGameEnd -= OnGameEnd;
		
		CotSWinChestSceneController.s_nextScene = "TutorialMenu";
		CotSChestData unlockedChest = null;
		
		if(win)
		{
			unlockedChest = CotSChestData.GetChest("bronze");
			
			// The same two cards go into the chest roll and the tutorial panel, along with 10 gold
			// that is then logged from rolledGold.
			string[] toAdds = new string[]{"na_rockhelm", "nw_monkeykingsstaff"};
			unlockedChest.SetRolledCards(toAdds);
			unlockedChest.SetRolledGold(10);
			CotSTutorialPanel.AddCards(toAdds);
			CotSTutorialPanel.DoneTutorialMission(2);
			DataLogging.S_GoldAdd(unlockedChest.rolledGold, null);
		}
		
		CotSWinChestSceneController.s_unlockedChest = unlockedChest;
		CotSWinChestSceneController.OnDoneSendResult(0);
	}

	/// <summary>
	/// Card taps are routed to OnTapFloor, so tapping the annotated card advances the same way as
	/// tapping the table.
	/// </summary>
	protected void OnTapCard(CardGOController cgo)
	{
		OnTapFloor();
	}
}
