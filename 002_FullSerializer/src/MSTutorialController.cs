/*
 * Runs a scripted tutorial as a state machine of numbered segments (1 to 5), each split into
 * phases that NextPhase steps through. Each phase sets up prompts, advisor text, allowed card
 * choices and flashes. It then waits on one of three triggers: a countdown run from Update, a tap
 * while canTapNext is set, or a callback pointing back at NextPhase that it hands to the player,
 * AI, game or casting-sequence controller. When a segment runs out of phases, its default branch
 * moves to the next segment and re-enters NextPhase. A static instance lets card-selection code
 * call OnValidSelection and OnInvalidSelection to drive the pointing-finger hint.
 */
using UnityEngine;

public class MSTutorialController : MonoBehaviour 
{
	/// <summary>
	/// Set in Awake and cleared in OnDestroy, but only by the same instance. The static selection
	/// handlers do nothing while it is null.
	/// </summary>
	public static MSTutorialController mstc;
	
	public MSTutorialGameController tutGameController;
	
	public MSTutorialPlayerController tutPlayerController;
	public MSTutorialAIController tutAI;
	
	public MSTutorialCastingSequence castingSequence;
	
	public AnimEventController advisorAnim;
	public DialogBubbleController advisorBubble;
	public AnimatorTriggerer avatarTarget;
	
	public MSTutorialGhostCard ghostCard;
	
	public AnimEventController animFinger;
	public AnimEventController animTextPrompts;
	public AnimEventController animFingerGlove;
	public TouchscriptButton characterAnimTSB;
	
	public AnimEventController hourglass;
	public AnimatorTriggerer breathingGauge;
	
	public MSCastingProjectileManager castingProjManager;
	

	public GameObject spellFlashPrefab;
	public GameObject atkFlashPrefab;
	public GameObject defFlashPrefab;
	
	/// <summary>
	/// The one flash currently shown. AddFlash replaces it and RemoveFlash returns it to the pool.
	/// </summary>
	protected GameObject currFlashPrefab;

	/// <summary>
	/// Both start at -1. StartTutorial sets segment 1, and each NextPhaseN increments currPhase
	/// before switching on it, so the first phase that runs in a segment is 0.
	/// </summary>
	protected int currPhase	= -1;
	protected int currSegment = -1;

	protected bool hasStarted;
	
	protected float timer;
	
	/// <summary>
	/// Holds UpdateNextPhaseTimer while a phase has a countdown. Null means the phase waits on a
	/// tap or an external callback.
	/// </summary>
	protected GlobalConsts.DelegateVoid updateWaitTime;
	
	/// <summary>
	/// True only in phases that allow tapping to skip the countdown. OnTapNext clears it, so one
	/// tap advances exactly one phase.
	/// </summary>
	protected bool canTapNext;
	
	protected bool canTSBButton;

	/// <summary>
	/// One-shot callback run by OnValidSelection. Segment 4 phases 4 to 6 each set it to NextPhase.
	/// </summary>
	protected GlobalConsts.DelegateVoid onValidSelectionDel;
	
	/// <summary>
	/// Per-frame hook that every NextPhase call clears, so anything put here lasts at most for the
	/// phase that set it.
	/// </summary>
	protected GlobalConsts.DelegateVoid updateOthers;
	protected float otherTimer;
	
	/// <summary>
	/// Arms the finger hint. A valid selection sets it and the next invalid one spends it, so the
	/// hint restarts at most once per valid pick and never before the first one.
	/// </summary>
	protected bool canTrigStartFinger;

	/// <summary>
	/// Restarts the finger animation only in the listed segment/phase pairs, such as segment 2
	/// phase 2 after the player's card is reset. The flag is spent even when no case matches.
	/// </summary>
	public static void OnInvalidSelection()
	{
		if (mstc == null || !mstc.canTrigStartFinger)
			return;

		switch(mstc.currSegment)
		{
			//first card buy
		case 2:
			switch(mstc.currPhase)
			{
			case 2:
			case 5:
			case 7:
				mstc.animFinger.TriggerStart();
				break;
			}
			break;
		case 5:
			switch(mstc.currPhase)
			{
			case 2:
				mstc.animFinger.TriggerStart();
				break;
			}
			break;
		}
		
		mstc.canTrigStartFinger = false;
	}

	/// <summary>
	/// Hides the finger in the same segment/phase pairs where OnInvalidSelection shows it, re-arms
	/// the hint, then fires the one-shot delegate.
	/// </summary>
	public static void OnValidSelection()
	{
		if (mstc == null)
			return;

		mstc.canTrigStartFinger = true;	

		switch(mstc.currSegment)
		{
			//first card buy
		case 2:
			switch(mstc.currPhase)
			{
			case 2:
			case 5:
			case 7:
				mstc.animFinger.TriggerEnd();
				break;
			}
			break;

		case 5:
			switch(mstc.currPhase)
			{
			case 2:
				mstc.animFinger.TriggerEnd();
				// Drops UpdateDoFinger so the delayed finger from segment 5 phase 2 does not
				// appear after the player has already chosen.
				mstc.updateOthers = null;//cleanup
				break;
			}
			break;
		}


		// Cleared before the call because NextPhase may assign a fresh delegate for the following
		// phase; clearing afterwards would wipe that new one.
		GlobalConsts.DelegateVoid d = mstc.onValidSelectionDel;
		mstc.onValidSelectionDel = null;
		if (d != null)
			d();//would call startChoose, so call last

	}
	
	public void OnTapNext()
	{
		if (!canTapNext)
			return;

		// Also stops any running countdown, so it cannot fire a second advance after the tap.
		canTapNext = false;
		updateWaitTime = null;
		NextPhase();
		 
	}
	
	public bool HasStarted()
	{
		return hasStarted;
	}
	
	public void StartTutorial()
	{
		// The guard means a second call, for example from Start after an earlier manual call, does
		// not restart the sequence.
		if (hasStarted)
			return;
		
		hasStarted = true;
		
		currSegment = 1;//use the _main_deck.json for tutorial, reserve 0 for other stuff
		currPhase = -1;
		
		NextPhase();
	}

	void OnDestroy()
	{
		if (mstc == this)
			mstc = null;
	}

	// Use this for initialization
	void Awake () 
	{
		mstc = this;
	}

	void Start()
	{
		// Registers floor taps and the character button as tap-to-advance inputs, then starts the
		// tutorial. Awake has already published the static instance.
		if (PlayerTouchController.GetPTC() != null)
			PlayerTouchController.GetPTC().AddPressDelegate(OnTapFloor);
		
		if (characterAnimTSB != null)
			characterAnimTSB.AddOnTap(OnTapNext);
		
		StartTutorial();
	}
	
	// Update is called once per frame
	void Update () 
	{
		// updateOthers runs first. If the wait timer then advances the phase, NextPhase clears
		// updateOthers or replaces it for the next frame.
		if (updateOthers != null)
			updateOthers();
		
		if (updateWaitTime != null)
			updateWaitTime();
	}
	
	protected void UpdateNextPhaseTimer()
	{
		// Counts down in frame time, so t = 6 advances about six seconds later at any frame rate.
		// The delegate is cleared before NextPhase so the new phase can install its own timer.
		timer -= Time.deltaTime;
		
		if (timer > 0)
			return;
		
		updateWaitTime = null;
		
		NextPhase();
	}
	
	protected void NextPhase()
	{
		// Side updates belong to a single phase, so they are dropped on every advance.
		updateOthers = null;

		// Segments outside 1 to 5 match no case. Once segment 5 ends, currSegment is 6 and later
		// calls only log.
		switch(currSegment)
		{
		case 1:
			NextPhase1();
			break;
		case 2:
			NextPhase2();
			break;
		case 3:
			NextPhase3();
			break;
		case 4:
			NextPhase4();
			break;
		case 5:
			NextPhase5();
			break;
		}

		if (Debug.isDebugBuild)
			Debug.Log ("Phase Segment "+currPhase+" "+currSegment);
	}

	protected void NextPhase1()
	{
		currPhase++;
		
		// Every NextPhaseN uses the same pattern. Each case picks t (seconds, -1 for no countdown)
		// and tapToAdv, and the block after the switch installs them.
		float t = -1f;
		bool tapToAdv = false;
		bool done = false;
		switch(currPhase)
		{
		case 0: //disable everything but minion, remove battlefield, set stage
			t = 6f;
			// Preselects the hand index and board target the player will later be steered to cast,
			// while selection stays locked.
			tutPlayerController.cardIdxToChoose = 4;
			tutPlayerController.targetPosToCast = 20;
			tutPlayerController.canSelect = false;
			
			break;
		case 1: //start game
			tutGameController.canStartGame = true;
			advisorAnim.BoolPlayTrue();
			t = 1f;
			tutPlayerController.animManager.SetMinimized(true);
			break;
		case 2: //welcome to the arena
			advisorBubble.ShowText("Welcome to the Arena!");
			t = 6f;
			tapToAdv = true;
			break;
		case 3:
			advisorBubble.ShowText("Let’s get you trained!");
			tapToAdv = true;
			t = 6f;
			break;
		case 4:
			advisorBubble.FadeOut(0.2f);
			advisorAnim.BoolPlayFalse();
			t = 1f;
			tutPlayerController.animManager.SetMinimized(false);
			break;
		case 5: //finger should be on 4th card(0)
			animTextPrompts.SetIntParam("State", 1);
			animTextPrompts.TriggerStart();
			AddFlash(1, MSBoardManager.S_GetPlayerCard(tutAI));
			t = 3.5f;
			break;
		default:
			// At the end of a segment, move to the next segment at phase -1 and run its phase 0
			// recursively. done stops this call from overwriting the timer and tap flag that the
			// nested call just set.
			currSegment++;
			currPhase = -1;
			done = true;
			NextPhase();
			break;
		}
		
		if (!done)
		{
			// With t = -1 no countdown is installed, so the phase advances only through a callback
			// set in its case.
			if (t >= 0f)
			{
				updateWaitTime = UpdateNextPhaseTimer;
				timer = t;
			}
			canTapNext = tapToAdv;
		}
		
	}

	protected void NextPhase2()
	{
		currPhase++;
		
		float t = -1f;
		bool tapToAdv = false;
		bool done = false;
		switch(currPhase)
		{
		case 0:
			// Any card reset from here on calls OnInvalidSelection to bring back the finger.
			tutPlayerController.onCardReset = OnInvalidSelection;
			animFinger.SetIntParam("State", 1);
			animFinger.TriggerStart();
			t = 0.5f;
			if (ghostCard != null && tutPlayerController != null)
			{//extra hand card for casting
				// Tells the ghost card where its follower starts: index 1 for the cast onto the
				// board, index 0 for the attack phases below.
				ghostCard.ghostCardStart = tutPlayerController.animManager.xtraHandCastingPos[1];
			}
			break;
		case 1: //minion manuever
			animTextPrompts.SetIntParam("State", 2);
			animTextPrompts.TriggerStart();
			t = 0.1f;
			RemoveFlash();
			break;
		case 2: //have to spawn the pen item minion
			tutPlayerController.cardIdxToChoose = 4;
			tutPlayerController.targetPosToCast = 20;
			tutPlayerController.canSelect = true;
			// This phase advances when the player's cast finishes, not on a timer.
			tutPlayerController.onEndChooseCast = NextPhase;
			
			AddFlash(2, tutPlayerController.GetCardInHand(4));
			break;
		case 3:
			animTextPrompts.TriggerEnd();
			
			tutPlayerController.canSelect = false;
			RemoveFlash();
			//opponent turn
			AddFlash(1, MSBoardManager.S_GetPlayerCard(tutAI));
			
			if (tutAI != null)
			{
				// Scripts the AI to play hand index 3 at position 22. When the AI starts its cast,
				// the tutorial moves to phase 4.
				tutAI.cardIdxToPlay = 3;//pench
				tutAI.playPos = 22;//close encounter
				tutAI.onStartChooseCast = NextPhase;
			}
			
			break;
		case 4://opponent's stacking
			
			RemoveFlash();
			
			// Phase 4 advances when the player's controller next starts choosing a cast.
			tutPlayerController.onStartChooseCast = NextPhase;
			//ignore
			break;
		case 5://opponent's pench attacking player hand minion
			RemoveFlash();
			
			AddFlash(0, MSBoardManager.S_GetMinion(tutAI, 1));
			
			// -1 releases the AI from its scripted card and position.
			tutAI.cardIdxToPlay = -1;
			tutAI.playPos = -1;
			
			animTextPrompts.SetIntParam("State", 3);
			animTextPrompts.TriggerStart();
			
			tutPlayerController.canSelect = true;
			tutPlayerController.cardIdxToChoose = 3;
			tutPlayerController.targetPosToCast = 12;//opponent hand
			tutPlayerController.onEndChooseCast = NextPhase;
			
			animFinger.SetIntParam("State", 2);
			animFinger.TriggerStart();
			if (ghostCard != null && tutPlayerController != null)
			{//extra hand card for casting
				ghostCard.ghostCardStart = tutPlayerController.animManager.xtraHandCastingPos[0];
			}
			break;
		case 6:
			tutPlayerController.canSelect = false;
			animTextPrompts.TriggerEnd();
			tutPlayerController.onStartChooseCast = NextPhase;//go back to main phase when board is ready
			AddFlash(1, tutPlayerController.GetCardInHand(3));
			break;
		case 7://player attacks opponent hand card
			RemoveFlash();
			
			animTextPrompts.SetIntParam("State", 4);
			animTextPrompts.TriggerStart();
			
			tutPlayerController.canSelect = true;
			tutPlayerController.cardIdxToChoose = 3;
			tutPlayerController.targetPosToCast = 12;//opponent hand
			tutPlayerController.onEndChooseCast = NextPhase;
			
			animFinger.SetIntParam("State", 3);
			animFinger.TriggerStart();
			
			if (ghostCard != null && tutPlayerController != null)
			{//extra hand card for casting
				ghostCard.ghostCardStart = tutPlayerController.animManager.xtraHandCastingPos[0];
			}
			break;
		case 8:
			animTextPrompts.TriggerEnd();
			// Waits for the draw phase. The next call ends segment 2.
			tutPlayerController.onDrawPhase = NextPhase;
			break;
		

		default:
			currSegment++;
			currPhase = -1;
			done = true;
			NextPhase();
			break;
		}
		
		if (!done)
		{
			if (t >= 0f)
			{
				updateWaitTime = UpdateNextPhaseTimer;
				timer = t;
			}
			canTapNext = tapToAdv;
		}
	}
	
	
	protected void NextPhase3()
	{
		currPhase++;
		
		float t = -1f;
		bool tapToAdv = false;
		bool done = false;
		switch(currPhase)
		{
		case 0:
			advisorAnim.BoolPlayTrue();
			t = 1f;
			break;
		case 1://3 cards every round
			advisorBubble.ShowText("You get 3 cards every round");
			t = 6f;
			tapToAdv = true;
			break;
		case 2:
			advisorBubble.FadeOut(0.2f);
			advisorAnim.BoolPlayFalse();
			hourglass.gameObject.SetActive(true);
			// Keeping the mulligan hand advances early; otherwise the 10 s countdown does.
			tutPlayerController.onMullTryKeep = NextPhase;
		
			t = 10f; 
			break;
		case 3://'Beginner’s Mind' like messages, start look at crystal ball
			tutPlayerController.onMullTryKeep = null;
			// Needed because phase 3 can arrive through onMullTryKeep while the 10 s timer is
			// still running. Left in place, that timer would fire later and skip phase 4.
			updateWaitTime = null;
			hourglass.gameObject.SetActive(false);
			avatarTarget.BoolPlayFalse();
			
			// The casting sequence's move-in calls back to start phase 4.
			castingSequence.onMoveInDel = NextPhase;
			break;
		case 4:		
			advisorAnim.BoolPlayTrue();
			t = 1f;
			break;
		case 5://bronze orb and breathing
			advisorBubble.ShowText("Gentle deep breathing earns you power");
			tapToAdv = true;
			t = 6f;
			break;
		case 6://why casting sequence, copy your champ (for attention)
			advisorBubble.ShowText("Copy your champion to earn more power");
			tapToAdv = true;
			t = 6f;
			break;
		case 7:
			advisorBubble.FadeOut(0.2f);
			advisorAnim.BoolPlayFalse();
			t = 1f;
			breathingGauge.TriggerStart();
			break;
		case 8:
			castingSequence.canStartBreath = true;
			// Finishing the breathing step ends segment 3.
			castingSequence.onDoneBreathDel = NextPhase;
			break;

		default:
			currSegment++;
			currPhase = -1;
			done = true;
			NextPhase();
			break;
		}
		
		if (!done)
		{
			if (t >= 0f)
			{
				updateWaitTime = UpdateNextPhaseTimer;
				timer = t;
			}
			canTapNext = tapToAdv;
		}
	}
	
	protected void NextPhase4()
	{
		currPhase++;
		
		float t = -1f;
		bool tapToAdv = false;
		bool done = false;
		switch(currPhase)
		{
		case 0:
			advisorAnim.BoolPlayTrue();
			t = 1f;
			break;
		case 1://it showed ____ fame bucks
			// Reads the stored amount at the moment this phase is shown, so the text reflects what
			// the breathing step earned.
			advisorBubble.ShowText("You've earned "+castingProjManager.GetStoredFB()+" Power");
			tapToAdv = true;
			t = 6f;
			break;
		
		case 2:
			advisorBubble.ShowText("Touch the cards you want to buy");
			tapToAdv = true;
			t = 6f;
			break;
		case 3:
			advisorBubble.FadeOut(0.2f);
			advisorAnim.BoolPlayFalse();
			t = 1f;
			break;
		case 4:
			animFinger.SetIntParam("State", 4);
			animFinger.TriggerStart();
			animFingerGlove.SetBool("Loop", true);
			animFingerGlove.TriggerStart();
			
			tutPlayerController.cardIdxToChoose = 0;
			tutPlayerController.targetPosToCast = -1;
			tutPlayerController.canSelect = true;
			// Phases 4 to 6 walk the player through hand indices 0, 1 and 2. OnValidSelection has
			// no segment 4 case, so each following phase ends the finger itself before restarting
			// it in a new state.
			onValidSelectionDel = NextPhase;
			break;
		case 5:
			animFinger.TriggerEnd();
			animFinger.SetIntParam("State", 5);
			animFinger.TriggerStart();
			animFingerGlove.TriggerStart();
			tutPlayerController.cardIdxToChoose = 1;
			onValidSelectionDel = NextPhase;
			break;
		case 6:
			animFinger.TriggerEnd();
			animFinger.SetIntParam("State", 6);
			animFinger.TriggerStart();
			animFingerGlove.TriggerStart();
			tutPlayerController.cardIdxToChoose = 2;
			onValidSelectionDel = NextPhase;
			break;
		case 7:
			animFinger.TriggerEnd();
			animFingerGlove.TriggerEnd();
			tutPlayerController.canSelect = false;
			advisorAnim.BoolPlayTrue();
			t = 1f;
			break;
		case 8://you have ___ power left
			advisorBubble.ShowText("You Have "+castingProjManager.GetStoredFB()+" power left!");
			tapToAdv = true;
			t = 6f;
			break;
		case 9://touch card again to make more powerful
			advisorBubble.ShowText("Touch a card again to make it more powerful");
			tapToAdv = true;
			t = 6f;
			break;
		case 10:
			advisorBubble.FadeOut(0.2f);
			advisorAnim.BoolPlayFalse();
			t = 1f;
			break;
		case 11:
			tutPlayerController.canSelect = true;
			animFinger.TriggerEnd();
			animFinger.SetIntParam("State", 5);
			animFinger.TriggerStart();
			animFingerGlove.TriggerStart();
			// -1 leaves the card choice open; targetPosToCast is still -1 from phase 4. Starting a
			// cast moves to segment 5.
			tutPlayerController.cardIdxToChoose = -1;
			tutPlayerController.onStartChooseCast = NextPhase;
			break;
		default:
			currSegment++;
			currPhase = -1;
			done = true;
			NextPhase();
			break;
		}
		
		if (!done)
		{
			if (t >= 0f)
			{
				updateWaitTime = UpdateNextPhaseTimer;
				timer = t;
			}
			canTapNext = tapToAdv;
		}
	}
	
	protected void NextPhase5()
	{
		currPhase++;
		
		float t = -1f;
		bool tapToAdv = false;
		bool done = false;
		switch(currPhase)
		{
		case 0:
			animFinger.TriggerEnd();
			
			tutPlayerController.canSelect = false;
			advisorAnim.BoolPlayTrue();
			t = 1f;
			break;
		case 1://defeat your opponent
			advisorBubble.ShowText("Defeat your opponent!");
			tapToAdv = true;
			t = 6f;
			break;
		case 2:
			advisorBubble.FadeOut(0.2f);
			advisorAnim.BoolPlayFalse();
			tutPlayerController.cardIdxToChoose = -1;
			tutPlayerController.targetPosToCast = 20;
			tutPlayerController.canSelect = true;
			avatarTarget.BoolPlayTrue();
			
			// The finger hint is delayed 10 s through UpdateDoFinger. A valid selection in this
			// phase removes that delay hook.
			otherTimer = 10f;
			animFinger.SetIntParam("State", 1);
			updateOthers = UpdateDoFinger;
			
			tutPlayerController.onEndChooseCast = NextPhase;
			
			break;
		case 3:
			// The last phase advances only when the game is won.
			tutGameController.onWinGame = NextPhase;
			avatarTarget.BoolPlayFalse();
			avatarTarget.TriggerEnd();
			break;
		
		default:
			currSegment++;
			currPhase = -1;
			done = true;
			// With currSegment now 6, this nested call matches no segment, so the completion flag
			// is written straight after it.
			NextPhase();
			
			PlayerPrefs.SetInt(PlayerMetaData.GetUsername()+"DoneTutorial", 1);
			break;
		}
		
		if (!done)
		{
			if (t >= 0f)
			{
				updateWaitTime = UpdateNextPhaseTimer;
				timer = t;
			}
			canTapNext = tapToAdv;
		}
	}

	protected void UpdateDoFinger()
	{
		// One-shot delay: when otherTimer reaches zero, it removes itself and starts the finger
		// once.
		otherTimer -= Time.deltaTime;
		
		if (otherTimer > 0)
			return;
		
		updateOthers = null;
		animFinger.TriggerStart();
	}
	
	protected void OnTapFloor()
	{
		// A floor tap advances when that is allowed. Otherwise the player controller shows its
		// no-tap feedback at the tap's screen position.
		if (canTapNext)
		{
			OnTapNext();
			return;
		}
		
		if (tutPlayerController == null)
			return;
		
		tutPlayerController.ShowNoTap(PlayerTouchController.GetTapScreenPos());
	}
	
	//was used to hide cards, not doing that anymore
	protected void UpdateMulliganTimer()
	{
		// Same countdown shape as UpdateDoFinger, but it advances the phase when otherTimer runs
		// out.
		otherTimer -= Time.deltaTime;
		
		if (otherTimer > 0)
			return;
		
		updateOthers = null;
		NextPhase();
	}

	protected void AddFlash(int type, CardGOController target)
	{
		// Only one flash exists at a time. A null target keeps the current flash; otherwise the
		// old one returns to the pool first. Types 0 and 2 attach to the attack text and 1 to the
		// defence text; any other type leaves no flash.
		if (target == null)
			return;
		
		if (currFlashPrefab != null)
			RemoveFlash();
		
		GameObject go = null;
		Transform parent = null;
		switch(type)
		{
		case 0://atk
			go = ObjectPooling.S_GetObjFromPool(atkFlashPrefab);
			parent = target.txtAtk.GetComponentInChildren<MeshRenderer>().transform;
			break;
		case 1://def
			go = ObjectPooling.S_GetObjFromPool(defFlashPrefab);
			parent = target.txtDef.GetComponentInChildren<MeshRenderer>().transform;
			break;
		case 2://fame
			go = ObjectPooling.S_GetObjFromPool(spellFlashPrefab);
			parent = target.txtAtk.GetComponentInChildren<MeshRenderer>().transform;
			break;
		}
		
		if (go == null)
			return;
		
		// Parenting first and then zeroing the local transform seats the flash on the text mesh,
		// whatever the mesh's world pose.
		go.transform.SetParent(parent);
		
		go.transform.localPosition = go.transform.localEulerAngles = Vector3.zero;	
		go.transform.localScale = Vector3.one;		
		
		currFlashPrefab = go;
	}
	
	protected void RemoveFlash()
	{
		if (currFlashPrefab == null)
			return;
		
		// Pooled rather than destroyed, so later AddFlash calls can reuse the object.
		ObjectPooling.S_ReturnObjToPool(currFlashPrefab);
		
		currFlashPrefab = null;
		
	}

}
