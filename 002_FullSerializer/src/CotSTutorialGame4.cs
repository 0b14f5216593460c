/*
 * Scripts a fixed tutorial match against Herne the Huntress in two segments built around casting a
 * creature card. Start registers NextPhase1 and NextPhase2 and subscribes OnGameEnd. Every handler
 * call advances the inherited currPhase by one and runs that step. It then arms a timer, allows a
 * tap, or waits on mana and cast events. A win hands out a bronze chest and marks mission 3 done,
 * and either result sets the next scene to the tutorial menu.
 */
using System;

public class CotSTutorialGame4 : CotSTutorialController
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
	/// Set from annotingCard's cost when the second segment starts. OnManaGain holds the script
	/// until current mana reaches it.
	/// </summary>
	protected int fireballManaReq;

	/// <summary>
	/// Builds a new effect object on each call: inherent REDUCEGEMCOL with val1 of 5.
	/// InitPlayersStuff applies it to the player card.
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

		string[] pdeck = new string[]{"nm_frostling", "nm_flameimp", "nm_dragon"};
		playerController.InitDeck(pdeck, PlayerMetaData.GetCurrAvatarId(), -1, true);

		// Both players start paused and the player cannot select cards, so the opening steps play
		// out without input.
		playerController.SetPausePlayer(true);
		playerController.SetCanSelectCard(false);

		aiController.SetPausePlayer(true);
		aiController.InitializeOpponentName("HerneTheHuntress");

		gameController.DoStart();
	}

	protected void NextPhase1()
	{
		currPhase++;

		// wait stays -1 unless a case sets it, and a negative wait arms no timer. Case 4 therefore
		// advances only on a tap.
		float wait = -1;
		bool tap = false;
		bool endseg = false;

		switch(currPhase)
		{
		case 0: //initialize squad stuff
			InitPlayersStuff();
			wait = 4f;
			break;

		case 1: //text - tap to attack the huntress
			ShowAdvisorText(promptFlags, "Attack Herne the Huntress", 0);
			wait = 4f;
			tap = true;
			break;
		case 2: //text - reduce to 0
			ShowAdvisorText(promptFlags, "Take her defence to 0", 0);
			wait = 4f;
			tap = true;
			break;

		case 3: //draw, commit, go to next phase
			FadeOutDBC(promptFlags);
			CardBase card = CardDeck.GetCard("nm_frostling");
			playerController.DrawCard(card, true);
			wait = 0.2f;
			break;

		case 4:
			ShowAdvisorText(opponentBubble, "Creatures! Come to my Aid!", 0);
			tap = true;
			break;

		case 5: //focus on casting, draw on top
			FadeOutDBC(opponentBubble);
			playerController.SetCanSelectCard(false);
			// The card in hand slot 0 is chained to annotationPos and tracks its rotation too. It
			// forwards taps to OnTapFloor until case 8 removes the callback.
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
			annotationAnim.SetIntParam("Type", 1);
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
			ShowAdvisorText(promptFlags, "Cast Creatures to defeat Herne the Huntress", 0);
			tap = true;
			break;

		case 10:
			aiController.TutDrawCard(3);
			FadeOutDBC(promptFlags);
			powerWaveAnimIn.BoolPlayTrue();
			wait = 1;
			break;

		// After case 10 the segment number goes up and currPhase drops to -1, so the next
		// handler's increment begins at case 0.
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

			// Reports mission 3 with the current segment and phase. This matches the id given to
			// DoneTutorialMission.
			TrialManagerAnalyticsInterface.TutorialMissionPhase(3, currSegment, currPhase);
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
		// Neither a wait nor a tap is set, so OnManaGain alone ends this step. Opponent targeting
		// is disabled until case 2 re-enables it.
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

			// A cast now calls NextPhase and reaches case 2, where the subscription is dropped
			// again so later casts do not step the script.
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

			wait = 0.5f;
			tap = true;
			break;

		// Releases both sides and draws two cards for the player, with a one-second wait. The next
		// call then falls to the default case and ends the segment.
		case 3:
			playerController.SetPausePlayer(false);
			playerController.SetDrawCard(true);
			aiController.SetPausePlayer(false);
			aiController.SetGatherMana(true);
			playerController.TutDrawCard(2);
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

			TrialManagerAnalyticsInterface.TutorialMissionPhase(3, currSegment, currPhase);
		}
	}

	/// <summary>
	/// Fires on each mana change. For a cost of 5, mana values up to 4 return early. Reaching 5
	/// removes the handler and then calls NextPhase, so the advance happens once.
	/// </summary>
	protected void OnManaGain()
	{
		if(playerController.GetCurrMana() < fireballManaReq)return;
		playerController.manaAccumulator.onManaChange -= OnManaGain;
		NextPhase();
	}

	protected void OnGameEnd(bool win)
	{
		// Unhooked before anything else so the reward cannot be granted twice. On a loss
		// unlockedChest remains null and is passed on as null.
		gameController.onGameEnd -= OnGameEnd;
		
		CotSWinChestSceneController.s_nextScene = "TutorialMenu";
		CotSChestData unlockedChest = null;
		
		if(win)
		{
			unlockedChest = CotSChestData.GetChest("bronze");
			
			// A win puts these two cards and 10 gold in the bronze chest, adds the cards to the
			// tutorial panel, marks mission 3 done and logs the gold.
			string[] toAdds = new string[]{"nm_flameimp", "nm_frostling"};
			unlockedChest.SetRolledCards(toAdds);
			unlockedChest.SetRolledGold(10);
			CotSTutorialPanel.AddCards(toAdds);
			CotSTutorialPanel.DoneTutorialMission(3);
			DataLogging.S_GoldAdd(unlockedChest.rolledGold, null);
		}
		
		CotSWinChestSceneController.s_unlockedChest = unlockedChest;
		CotSWinChestSceneController.OnDoneSendResult(0);
	}

	/// <summary>
	/// Treats a tap on the annotated card as a tap on the table.
	/// </summary>
	protected void OnTapCard(CardGOController cgo)
	{
		OnTapFloor();
	}
}
