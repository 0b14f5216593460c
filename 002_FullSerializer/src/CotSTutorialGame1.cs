/*
 * Scripts the first tutorial battle as three segments on the base controller. Segment 0 sets up
 * both players and shows the targeting prompts. Segment 1 draws a card, teaches mana gathering and
 * waits for the cast. Segment 2 unpauses both sides for the real fight. Each NextPhaseN increments
 * currPhase, runs that phase's step, and then arms a timer, tap permission, or neither. A phase
 * past the last case moves to the next segment and re-enters NextPhase. Some phases advance on
 * game events rather than time, namely OnManaGain and the player's cast event. OnGameEnd sets the
 * reward for a win and hands off to the chest scene.
 */
using UnityEngine;

public class CotSTutorialGame1 : CotSTutorialController
{
	public CotSTutorialPlayerController playerController;
	public CotSTutorialPlayerAIController aiController;
	public CotSTutorialGameController gameController;

	public AnimEventController targetAnim;
	public AnimEventController powerWaveAnimIn;
	public AnimEventController breatheAnim;
	public AnimEventController breatheLineAnim;
	public AnimEventController breatheLineAnimIn;

	public DialogBubbleController promptFlags;
	public DialogBubbleController advisorBubble;
	public DialogBubbleController opponentBubble;

	public AnimEventController fingerAnim;
	public CotSHeartbeatGraph heartbeatGraph;
	public MSTutorialGhostCard targetter;

	/// <summary>
	/// Holds the cost of the "ns_blazingshot" card drawn in NextPhase2, and OnManaGain waits for
	/// this much mana.
	/// </summary>
	protected int fireballManaReq;

	/// <summary>
	/// An inherent REDUCEGEMCOL effect with val1 of 5, applied to the player's own card in
	/// InitPlayersStuff.
	/// </summary>
	public static CardBase.EffectsData GetGemReductionED()
	{
		CardBase.EffectsData effData = null;
		effData = new CardBase.EffectsData();
		effData.effect = CardBase.EffectsData.EFFECT.REDUCEGEMCOL;
		effData.val1 = 5f;
		effData.type = CardBase.EffectsData.DURTYPE.INHERENT;
		return effData;

	}

	protected void Start()
	{
		// Array order is segment order: currSegment 0 runs NextPhase1, 1 runs NextPhase2 and 2
		// runs NextPhase3.
		nextPhaseDels = new GlobalConsts.DelegateVoid[]
		{NextPhase1, NextPhase2, NextPhase3};

		// This Start hides the base Start, so the tap handlers have to be registered here before
		// the tutorial begins.
		IniStart();

		StartTutorial();

		SetBPMAnimSpeed();

		gameController.onGameEnd += OnGameEnd;
	}

	protected void InitPlayersStuff()
	{
		// The player card is passed as both source and target of the effect.
		MinionStatusBase.AddStatusToCard(playerController.playerCard, playerController.playerCard, GetGemReductionED());

		playerController.SetGatherMana(false);
		string[] deckCardNames = new string[]{"ns_fireball", "ns_blazingshot"};
		playerController.InitDeck(deckCardNames, PlayerMetaData.GetCurrAvatarId(), -1, true);
		// Both sides start paused and the player cannot cast; later segments release them.
		playerController.SetPausePlayer(true);
		playerController.SetCanCastCard(false);
		
		aiController.SetPausePlayer(true);
		aiController.InitializeOpponentName("ShadowBrood");

		gameController.DoStart();
	}

	protected void NextPhase1()
	{
		currPhase++;
		// A time of -1 means no timer, so the phase waits for a tap or an event; if both are
		// armed, whichever comes first advances.
		float time = -1f;
		bool enableTap = false;
		bool jumpNextSeg = false;

		switch (currPhase)
		{
		case 0:
		{
			InitPlayersStuff();
			time = 4f;
			break;
		}
		case 1:
		{
			targetAnim.BoolPlayTrue();
			ShowAdvisorText(promptFlags, "Attack Shadow Brood");
			time = 4f;
			enableTap = true;
			break;
		}
		case 2:
		{
			targetAnim.TriggerStart();
			targetAnim.SetIntParam("Type", 1);
			ShowAdvisorText(promptFlags, "Take his defence to 0");
			time = 4f;
			enableTap = true;
			break;
		}
		case 3:
		{
			targetAnim.BoolPlayFalse();
			FadeOutDBC(promptFlags);
			powerWaveAnimIn.BoolPlayTrue();
			time = 2f;
			break;
		}
		case 4:
		{
			ShowAdvisorText(promptFlags, "Cast spells with Magic Power");
			time = 4f;
			enableTap = true;
			break;
		}
		case 5:
		{
			FadeOutDBC(promptFlags);
			time = 1f;
			break;
		}
		default:
		{
			// For example, phase 6 here moves currSegment from 0 to 1 and resets currPhase to -1,
			// and NextPhase then runs NextPhase2's phase 0. jumpNextSeg skips the arming below so
			// it does not overwrite what that nested call set.
			currSegment++;
			currPhase = -1;
			jumpNextSeg = true;
			NextPhase();
			break;
		}
		}

		if (!jumpNextSeg)
		{
			if (time >= 0f)
			{
				// The base Update counts timer down, and UpdateNextPhaseTimer advances when it
				// reaches zero.
				updateWaitTime = UpdateNextPhaseTimer;
				timer = time;
			}

			// Also turns off tapping left on from the previous phase when this phase does not
			// enable it.
			canTapNext = enableTap;
			if (enableTap)
			{
				// Taps are ignored for tapTimerMax seconds (0.5) after this phase starts.
				tapTimer = tapTimerMax;
			}

			TrialManagerAnalyticsInterface.TutorialMissionPhase(0, currSegment, currPhase);
		}
	}

	protected void NextPhase2()
	{
		currPhase++;
		float time = -1f;
		bool enableTap = false;
		bool jumpNextSeg = false;

		switch (currPhase)
		{
		case 0:
		{
			CardBase cb = CardDeck.GetCard("ns_blazingshot");
			fireballManaReq = cb.cost;

			CardGOController cgo = playerController.DrawCard(cb);
			// Taps on the drawn card go through the same gate as floor taps.
			cgo.AddOnTapCB(OnTapCard);
			time = 1f;
			break;
		}
		case 1:
		{
			ShowAdvisorText(advisorBubble, "Your Magic Transmitter");
			enableTap = true;
			break;
		}
		case 2:
		{
			ShowAdvisorText(advisorBubble, "will send your Magic Power!");
			enableTap = true;
			break;
		}
		case 3:
		{
			FadeOutDBC(advisorBubble);
			playerController.SetPausePlayer(false);
			playerController.SetGatherMana(true);
			playerController.SetDrawCard(false);
			heartbeatGraph.RestartToBreatheIn();
			
			breatheAnim.BoolPlayTrue();
			breatheLineAnim.BoolPlayTrue();
			breatheLineAnimIn.BoolPlayTrue();

			// No timer or tap is armed, so this phase ends only when OnManaGain sees enough mana.
			playerController.manaAccumulator.onManaChange += OnManaGain;
			break;
		}
		case 4:
		{
			ShowAdvisorText(advisorBubble, "Now cast the card!");
			time = 6f;
			enableTap = true;

			breatheAnim.BoolPlayFalse();
			breatheLineAnimIn.BoolPlayFalse();
			break;
		}
		case 5:
		{
			breatheLineAnim.BoolPlayFalse();
			FadeOutDBC(advisorBubble);
			fingerAnim.BoolPlayTrue();
			// The cast re-enters NextPhase at phase 6, whose default case moves to segment 2.
			// NextPhase3 phase 0 then removes this handler.
			playerController.onCastCard += NextPhase;
			playerController.SetCanCastCard(true);
			playerController.canTargetSelf = false;
			break;
		}
		default:
		{
			currSegment++;
			currPhase = -1;
			jumpNextSeg = true;
			NextPhase();
			break;
		}
		}

		if (!jumpNextSeg)
		{
			if (time >= 0f)
			{
				updateWaitTime = UpdateNextPhaseTimer;
				timer = time;
			}
			
			canTapNext = enableTap;
			if (enableTap)
			{
				tapTimer = tapTimerMax;
			}

			TrialManagerAnalyticsInterface.TutorialMissionPhase(0, currSegment, currPhase);
		}
	}

	protected void NextPhase3()
	{
		currPhase++;
		float time = -1f;
		bool enableTap = false;
		bool jumpNextSeg = false;
		
		switch (currPhase)
		{
		case 0:
		{
			fingerAnim.BoolPlayFalse();
			
			if (targetter != null)
			{
				targetter.Reset();
			}
			
			playerController.onCastCard -= NextPhase;
			playerController.canTargetSelf = true;
			time = 2f;
			break;
		}
		case 1:
		{
			ShowAdvisorText(opponentBubble,"*hissssss*");
			time = 3f;
			break;
		}
		case 2:
		{
			FadeOutDBC(opponentBubble);
			enableTap = true;
			time = 6f;
			ShowAdvisorText(promptFlags, "Defeat Shadow Brood");
			break;
		}

		case 3:
		{
			FadeOutDBC(promptFlags);
			
			playerController.SetPausePlayer(false);
			playerController.SetDrawCard(true);
			playerController.TutDrawCard(2);
			aiController.SetPausePlayer(false);
			aiController.SetGatherMana(true);
			aiController.TutDrawCard(3);
			time = 1f;
			break;
		}

		// currSegment becomes 3, which has no delegate, so NextPhase only logs a warning; from
		// here on only the game's end event moves things on.
		default:
		{
			currSegment++;
			currPhase = -1;
			jumpNextSeg = true;
			NextPhase();
			break;
		}
		}
		
		if (!jumpNextSeg)
		{
			if (time >= 0f)
			{
				updateWaitTime = UpdateNextPhaseTimer;
				timer = time;
			}
			
			canTapNext = enableTap;
			if (enableTap)
			{
				tapTimer = tapTimerMax;
			}

			TrialManagerAnalyticsInterface.TutorialMissionPhase(0, currSegment, currPhase);
		}
	}

	protected void OnManaGain()
	{
		// Runs on every mana change; unsubscribing before advancing makes it advance exactly once.
		if (playerController.GetCurrMana() < fireballManaReq )
		{
			return;
		}
		playerController.manaAccumulator.onManaChange -= OnManaGain;
		
		NextPhase();
	}

	protected void OnGameEnd(bool win)
	{
		// Unsubscribed first so a repeated end event cannot grant the reward twice.
		gameController.onGameEnd -= OnGameEnd;

		CotSWinChestSceneController.s_nextScene = "TutorialMenu";
		
		// Stays null on a loss, so the chest scene receives no chest.
		CotSChestData chestData = null;;

		if (win)
		{
			// A fixed roll of one "ns_fireball" card and 10 gold. The cards are also added to
			// CotSTutorialPanel, where CotSTutorialDoneController later reads them for the
			// inventory.
			chestData = CotSChestData.GetChest("bronze");

			string[] rolledCards = new string[]{"ns_fireball"};
			chestData.SetRolledCards(rolledCards);
			chestData.SetRolledGold(10);

			CotSTutorialPanel.AddCards(rolledCards);
			
			CotSTutorialPanel.DoneTutorialMission(0);
			
			DataLogging.S_GoldAdd(chestData.rolledGold);
		}

		CotSWinChestSceneController.s_unlockedChest = chestData;
		CotSWinChestSceneController.OnDoneSendResult(0);
	}

	protected void SetBPMAnimSpeed()
	{
		if (Debug.isDebugBuild)
		{
			Debug.Log("GlobalConsts.BPM " + GlobalConsts.BPM);
		}

		if (breatheLineAnim != null)
		{
			// For example, a BPM of 12 gives an animation speed of 2.
			breatheLineAnim.SetSpeed((float)GlobalConsts.BPM / 6f);
		}

		if (breatheAnim != null)
		{
			breatheAnim.SetSpeed((float)GlobalConsts.BPM / 6f);
		}
	}

	protected void OnTapCard(CardGOController cgo)
	{
		OnTapFloor();
	}
}
