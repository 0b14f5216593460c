/*
 * Runs a scripted tutorial match in three segments: each delegate in nextPhaseDels steps currPhase
 * through a switch whose cases show prompts, pause or release the player and AI, and then arm a
 * timer, a tap prompt or an event that calls NextPhase again. In the first segment the player
 * fights under a gem-reduction status until the AI's displayed defence drops to 12 or less. The
 * second swaps that status for one sized to a dealt fireball and waits for the heart-rate score to
 * reach the next gem colour, nudging it with an HRV modifier if it lags. The third waits for one
 * cast before normal play resumes, and a win grants a bronze chest.
 */
using UnityEngine;

public class CotSTutorialGame5 : CotSTutorialController
{
	public CotSTutorialPlayerController playerController;
	
	public CotSManaAccumulator manaAccum;
	
	public CotSTutorialPlayerAIController aiController;
	
	public CotSTutorialGameController gameController;
	
	public AnimEventController powerWaveAnimIn;
	
	public DialogBubbleController opponentBubble;
	
	public DialogBubbleController promptFlags;
	
	public AnimEventController fingerAnim;
	
	// the breath gui
	public AnimEventController breatheAnim;
	public AnimEventController breatheLineAnim;
	public AnimEventController breatheLineAnimIn;
	public CotSHeartbeatGraph heartbeatGraph;
	
	public MSTutorialGhostCard targetter;

	protected MinionStatusBase gemReductionMSB;
	protected CardBase.GEMCOL targetGemCol;
	
	protected float breatheTimer;
	
	/// <summary>
	/// Builds an inherent REDUCEGEMCOL effect whose strength is val1; the default of 5 is used at
	/// setup, while SetGemColorHigher passes the gap between a card's gem colour and the target
	/// colour.
	/// </summary>
	public static CardBase.EffectsData GetGemReductionED(int val = 5)
	{
		CardBase.EffectsData eData = null;
		eData = new CardBase.EffectsData();
		eData.effect = CardBase.EffectsData.EFFECT.REDUCEGEMCOL;
		eData.val1 = val;
		eData.type = CardBase.EffectsData.DURTYPE.INHERENT;
			
		return eData;
	}
	
	private void Start()
	{
		// The order here is the order the segments run in: each delegate's default case bumps
		// currSegment and resets currPhase to -1 before calling NextPhase.
		nextPhaseDels = new GlobalConsts.DelegateVoid[]{
			NextPhase1,
			NextPhase2,
			NextPhase3
		};
		
		
		IniStart();
		StartTutorial();
		SetBPMAnimSpeed();
		// OnGameEnd removes itself when it fires, so the reward code runs once per subscription.
		gameController.onGameEnd += OnGameEnd;
		
	}

	protected void InitPlayersStuff() 
	{		
		// The status is placed on the player's own card and the handle kept, because NextPhase2
		// removes exactly this instance before adding a new one.
		gemReductionMSB = MinionStatusBase.AddStatusToCard(playerController.playerCard, playerController.playerCard, 
														GetGemReductionED(5));
		
		// setup stuff for player and ai and clear gather their mana
		playerController.SetGatherMana(false);
		
		// Card ids are drawn in the listed order, so the first draws are fixed by this array.
		string[] deck = new string[]
		{
			"tut_rockhelm",
			"tut_monkeykingsstaff",
			"tut_flameimp",
			
			"tut_frostling",

			"tut_blazingshot",

			"tut_meteor",
			"tut_fireball",
			
			"tut_pollinate",
		};
		
		// give the tutorial_spellcards in order 
		playerController.InitDeck(deck, PlayerMetaData.GetCurrAvatarId());
		
		// pause the player action, cause at the beginning it's no need for mana at tutorial
		playerController.SetPausePlayer(true);
		playerController.SetCanSelectCard(false);
		
		// tell the ai, it's under the tutorial control, don't let it do random thing
		aiController.SetPausePlayer(true);

		aiController.InitializeOpponentName("WiseMaster");
		
		// DoStart only starts the game while the controller is still in READY, so a second call
		// does nothing.
		gameController.DoStart();
	}
	
	protected void NextPhase1()
	{
		currPhase++;
		// -1 means no timed advance: only a timer of zero or more installs UpdateNextPhaseTimer
		// below, otherwise the phase waits for a tap or an event.
		float timer = -1;
		
		bool canTap = false;
		
		bool out_isDone = false;
		switch(currPhase)
		{
			// phase to initialize the player var
			case 0:
				InitPlayersStuff();
				timer = 4;
			break;

			// advisor text
			case 1:
				ShowAdvisorText(promptFlags, "Attack Wise Master", 0);
				timer = 4;
				canTap = true;
			break;
			// advisor text
			case 2:
				ShowAdvisorText(promptFlags, "Take his defence to 0", 0);
				
				timer = 4;
				canTap = true;
			break;
			
			case 3:
				// hide the adv
				FadeOutDBC(promptFlags);		
				powerWaveAnimIn.BoolPlayTrue();
				aiController.TutDrawCard(3);
				
				aiController.SetPausePlayer(true);
				// wait till the power wave effect done.
				timer = 0.5f;
			break;
			
			case 4:
				ShowAdvisorText(opponentBubble, "Calm breath... focused mind...", 0);
		
				timer = 6f;
				canTap = true;
			break;
			case 5:
				FadeOutDBC(opponentBubble);
				playerController.SetPausePlayer(false);
				playerController.SetGatherMana(true);
				// allow the draw card option					
				playerController.SetDrawCard(true);				
				playerController.TutDrawCard(2);				
				playerController.SetCanSelectCard(true);				
				aiController.SetPausePlayer(false);
				aiController.SetGatherMana(true);
				
				// Segment one ends through this hook rather than a timer; it unregisters itself
				// once the AI's shown defence is 12 or lower.
				updateOthers += UpdateCheckAiHealth;
			break;
			default:
				currSegment++;
				currPhase = -1;
				out_isDone = true;
				NextPhase();
			break;
		
		}
		// In the default case NextPhase has already been called for the next segment, so the
		// timer, tap and analytics block is skipped for this finished one.
		if(!out_isDone)
		{
			if(timer >= 0)
			{
				updateWaitTime = UpdateNextPhaseTimer;
				this.timer = timer;
			}
			
			canTapNext = canTap;
			if(canTap)
			{
				tapTimer = tapTimerMax;
			}		
			
			// Mission id 4 matches the DoneTutorialMission(4) call on a win.
			TrialManagerAnalyticsInterface.TutorialMissionPhase(4, currSegment, currPhase);
		}
	}
	
	protected void NextPhase2()
	{
		currPhase++;
		float timer = -1;
		
		bool canTap = false;
		
		bool out_isDone = false;
		switch(currPhase)
		{
			case 0:
				// remove any magic first
				CotSStack.S_RemoveAllTokens();
				
				// need to hide any card first				
				playerController.TutDiscardHand();	
				
				ShowAdvisorText(opponentBubble, "Let’s try something new");
				
				playerController.SetPausePlayer(true);	
				playerController.SetDrawCard(false);
				aiController.SetPausePlayer(true);
				
				timer = 1f;
				
			break;
			case 1:
				
				canTap = true;
			break;
			case 2:
				FadeOutDBC(opponentBubble);	
				
				// The 5-point reduction from setup is removed first; SetGemColorHigher then stores
				// a new, smaller status in the same field.
				playerController.playerCard.RemoveStatus(gemReductionMSB);
				playerController.SetCanSelectCard(false);
				playerController.SetCanCastCard(false);
				
				
				CardBase card = CardDeck.GetCard("tut_fireball");
				// SetGemColorHigher sets targetGemCol, which case 5, OnGemColChange and
				// BoostPlayerGemCol all compare against.
				SetGemColorHigher(card);
				playerController.DrawCard( card, true);
				timer = 1f;
			break;
			case 3:
				ShowAdvisorText(opponentBubble, "You need stronger Magic Power");
				
				canTap = true;
			break;
			case 4:
				ShowAdvisorText(opponentBubble, "To cast these spells");
				
				canTap = true;
			break;
			case 5:				
				FadeOutDBC(opponentBubble);
				
				breatheAnim.BoolPlayTrue();
				breatheLineAnim.BoolPlayTrue();	
				breatheLineAnimIn.BoolPlayTrue();
				heartbeatGraph.RestartToBreatheIn();
			
				
				playerController.SetCanSelectCard(true);
				playerController.SetCanCastCard(true);
				playerController.SetPausePlayer(false);
				
				// If the current score already meets the target, the threshold event may never
				// fire, so the check is also made once by hand; OnGemColChange then skips cases 6
				// to 8 and jumps straight to the next segment.
				manaAccum.onGlowThresholdChange += OnGemColChange;
				
				if(CardBase.GetGemCol(playerController.GetHrvScore(false)) >= targetGemCol)
				{
					OnGemColChange();
				}
				else
				{
					// Waits 180/BPM seconds, e.g. 3 s at 60 BPM, before the next breathing hint.
					timer = 180/GlobalConsts.BPM;
				}
			break;
			
			case 6:
				
				ShowAdvisorText(opponentBubble, "Gentle breaths", 5);
				timer = 180/GlobalConsts.BPM;
			break;
			
			case 7:
				ShowAdvisorText(opponentBubble, "Try to relax...", 5);
				timer = 180/GlobalConsts.BPM;
			break;
			
			case 8:
				// Reached only if the target colour still isn't met after the hints; the modifier
				// lifts the score, and 0.2 s later the default case moves on to the next segment.
				BoostPlayerGemCol();
				timer = 0.2f;
			break;
			
			default:
				currSegment++;
				currPhase = -1;
				out_isDone = true;
				NextPhase();
			break;
		
		}
		if(!out_isDone)
		{
			if(timer >= 0)
			{
				updateWaitTime = UpdateNextPhaseTimer;
				this.timer = timer;
			}
			
			canTapNext = canTap;
			if(canTap)
			{
				tapTimer = tapTimerMax;
			}	
			
			TrialManagerAnalyticsInterface.TutorialMissionPhase(4, currSegment, currPhase);
		}
	}
	
	protected void NextPhase3()
	{
		currPhase++;
		float timer = -1;
		
		bool canTap = false;
		
		bool out_isDone = false;
		switch(currPhase)
		{
			case 0:
				timer = -1;
				// Clears any breathing-hint timer left from segment two so it can't advance this
				// segment early.
				updateWaitTime = null;				
				manaAccum.onGlowThresholdChange -= OnGemColChange;
				
				// The segment now waits on a successful cast: onCastCard fires only when the base
				// targeting call reports a cast.
				playerController.onCastCard += NextPhase;
				
				// tell the player can't spell on themselve
				playerController.canTargetSelf = false;
				breatheAnim.BoolPlayFalse();
				breatheLineAnim.BoolPlayFalse();	
				breatheLineAnimIn.BoolPlayFalse();
				
				
			break;
			
			
			
			case 1:
				// Unsubscribed at once so later casts don't keep calling NextPhase.
				playerController.onCastCard -= NextPhase;
				// now we can cast
				playerController.canTargetSelf = true;

				
				playerController.SetDrawCard(true);	
				aiController.SetPausePlayer(false);
				playerController.TutDrawCard(2);
				
				timer = 1f;
			break;
			
			default:
				currSegment++;
				currPhase = -1;
				out_isDone = true;
				NextPhase();
			break;
		
		}
		if(!out_isDone)
		{
			if(timer >= 0)
			{
				updateWaitTime = UpdateNextPhaseTimer;
				this.timer = timer;
			}
			
			canTapNext = canTap;
			if(canTap)
			{
				tapTimer = tapTimerMax;
			}	
			
			TrialManagerAnalyticsInterface.TutorialMissionPhase(4, currSegment, currPhase);
		}
	}
	
	
	
	protected void OnGameEnd(bool win)
	{
		gameController.onGameEnd -= OnGameEnd;
	
		CotSWinChestSceneController.s_nextScene = "TutorialMenu";
		
		CotSChestData chestData = null;
		// On a loss chestData stays null and is still passed to the chest scene, with no cards or
		// gold awarded.
		if(win)
		{
			chestData = CotSChestData.GetChest("bronze");		
			string[] cards = new string[]
			{
				"ns_pollinate",
				"nm_dragon",
			};		
			chestData.SetRolledCards(cards);
			// roll 10 gold
			chestData.SetRolledGold(10);
			
			CotSTutorialPanel.AddCards(cards);		
			CotSTutorialPanel.DoneTutorialMission(4);
			
			// Logs the rolled gold read back from the chest, 10 here.
			DataLogging.S_GoldAdd(chestData.rolledGold);
			
		}  
		
		CotSWinChestSceneController.s_unlockedChest = chestData;
		
		CotSWinChestSceneController.OnDoneSendResult(0); //needed to initiate settings
	}
	
	protected void UpdateCheckAiHealth() 
	{
		// Returns every frame until the displayed defence is 12 or less, e.g. 13 keeps waiting and
		// 12 advances.
		if(aiController.playerCardGO.GetDispDef() > 12) return;

		updateOthers -= UpdateCheckAiHealth;
		NextPhase();
	}
	
	// target one gem colour above the player's current one and reduce the card's gem colour to match
	protected void SetGemColorHigher(CardBase cb)
	{
		// The colour is read from the current HRV score, including any tutorial modifier.
		CardBase.GEMCOL currGem = CardBase.GetGemCol(playerController.GetHrvScore(false));
		// PURPLE is the cap, so at PURPLE the target stays PURPLE instead of stepping past the
		// last colour.
		if(currGem != CardBase.GEMCOL.PURPLE) currGem++;
		
		targetGemCol = currGem;
		if(Debug.isDebugBuild) Debug.Log("gemcol "+ (int)(cb.gemColor - currGem));
		// Enum minus enum gives the raw gap: with the card at colour value 3 and the target at 2,
		// the status reduces by 1, so the card becomes castable once the player reaches the target
		// colour.
		gemReductionMSB = MinionStatusBase.AddStatusToCard(playerController.playerCard, playerController.playerCard, 
														GetGemReductionED(cb.gemColor - currGem));
	}


	protected void OnGemColChange()
	{
		CardBase.GEMCOL gem = 
			CardBase.GetGemCol(playerController.GetHrvScore(false));
		
		Debug.Log("GemColChange"+ gem +" "+ targetGemCol);
		// only move to next step when the card is cast able
		if(gem < targetGemCol) return;
		
		currSegment++;
		currPhase = -1;
		NextPhase();
	}
	
	protected void SetBPMAnimSpeed()
	{
		if(Debug.isDebugBuild) Debug.Log("GlobalConsts.BPM "+ GlobalConsts.BPM);
		if(breatheLineAnim != null)
		{
			// Both breathing animations run at BPM/6, e.g. speed 10 at 60 BPM, to follow the
			// breathing pace used for the phase timers.
			breatheLineAnim.SetSpeed(GlobalConsts.BPM/6);
		}

		if(breatheAnim != null)
		{
			breatheAnim.SetSpeed(GlobalConsts.BPM/6);
		}
	}
	
	
	protected void BoostPlayerGemCol()
	{		
		float curr = playerController.GetHrvScore(false);
		float mod = 0;
		// Only BLUE, RED and PURPLE have boosts; any other target leaves mod at 0, so no modifier
		// is set.
		switch(targetGemCol)
		{
			case CardBase.GEMCOL.BLUE: mod = 0.2f; break;
			case CardBase.GEMCOL.RED: mod = 0.3f; break;
			case CardBase.GEMCOL.PURPLE: mod = 0.6f; break;
		}
			
		// curr already includes any earlier modifier because GetHrvScore is overridden; e.g.
		// target RED with curr 0.1 gives hrvMod 0.3 - 0.05 = 0.25, so the score later reads about
		// 0.35 before clamping.
		if(mod > curr)
		{
			playerController.SetHrvMod(mod - curr*0.5f);
		}
	}

}
