/*
 * Runs a scripted tutorial match against the Mad General as a two-level state machine of segments
 * and phases. StartTutorial sets segment 1 and phase -1, then calls NextPhase, which picks
 * NextPhase1 to NextPhase5 from currSegment. Each of these steps currPhase forward and runs that
 * step's actions. It then either arms a countdown, which Update polls through updateWaitTime, or
 * hands NextPhase to a callback on the player controller, AI, casting sequence, game controller or
 * a button, so the step ends when that event fires. When a segment's switch reaches default, it
 * moves to the next segment at phase -1 and recurses.
 */
using UnityEngine;

public class MSTCMadGeneral : MonoBehaviour {

	//The pointer object in the scene, so objects can send messages upwards
	public static MSTCMadGeneral mstc = null;

	//Avatar/UI
	public AnimatorTriggerer introAnim = null;
	public AnimatorTriggerer introOKBtnAnim = null;
	public TouchscriptButton introOkTSB = null;
	public DialogBubbleController playerBubble = null;
	public DialogBubbleController oppBubble = null;
	public DialogBubbleController pcGemBubble = null;
	public DialogBubbleController oppGemBubble = null;
	[Space(10)]
	//Board
	public MSTutorialGameController tutGameController = null;
	public MSTutorialPlayerController tutPlayerController = null;
	public MSTutorialAIController tutAI = null;
	public MSTutorialCastingSequence castingSequence = null;
	[Space(10)]
	//For gameplay tut
	public AnimEventController advisorAnim = null;
	public DialogBubbleController advisorBubble = null;
	public AnimatorTriggerer avatarTarget = null;
	public MSTutorialGhostCard ghostCard = null;
	[Space(10)]
	//Finger gesture
	public AnimEventController animFinger = null;
	public AnimEventController animTextPrompts = null;
	public AnimEventController animFingerGlove;
	public TouchscriptButton characterAnimTSB = null;
	public AnimEventController hourglass = null;
	public AnimatorTriggerer breathingGauge = null;
	public MSCastingProjectileManager castingProjManager = null;
	//VF
	public GameObject spellFlashPrefab = null;
	public GameObject atkFlashPrefab = null;
	public GameObject defFlashPrefab = null;

	//FX
	public AnimatorTriggerer tapToContinue = null;

	//Protected Variables =================================================================================
	protected int currPhase = -1;
	/// <summary>
	/// Selects which NextPhaseN runs; only 1 to 5 are handled, so after segment 5 finishes it
	/// becomes 6 and NextPhase does nothing further.
	/// </summary>
	protected int currSegment = -1;
	protected GameObject currFlashPrefab = null;

	protected bool hasStarted = false;
	/// <summary>
	/// Seconds left before UpdateNextPhaseTimer advances the phase; it only counts down while
	/// updateWaitTime is set.
	/// </summary>
	protected float timer = 0f;
	/// <summary>
	/// Non-null only while a timed phase is pending; OnTapNext and UpdateNextPhaseTimer clear it so
	/// one wait cannot advance twice.
	/// </summary>
	protected GlobalConsts.DelegateVoid updateWaitTime = null;
	/// <summary>
	/// Set at the end of each phase from that phase's showTapNext, so tapping only skips ahead in
	/// phases that asked for it.
	/// </summary>
	protected bool canTapNext = false;
	protected bool canTSBButton = false;

	/// <summary>
	/// One-shot handler run by OnValidSelection; it is cleared before being invoked.
	/// </summary>
	protected GlobalConsts.DelegateVoid onValidSelectionDel = null;
	/// <summary>
	/// Extra per-frame hook run before the phase timer; NextPhase nulls it, so every phase change
	/// cancels whatever was attached.
	/// </summary>
	protected GlobalConsts.DelegateVoid updateOthers = null;
	protected float otherTimer = 0.0f;
	protected bool canTrigStartFinger = false;

	//Static Functions=====================================================================================
	public static void OnInvalidSelection() {
		if(mstc == null || !mstc.canTrigStartFinger) {return;}
	}

	/// <summary>
	/// The delegate is copied and the field cleared before the call, so each registration fires at
	/// most once, and a handler that registers a new delegate is not wiped out afterwards.
	/// </summary>
	public static void OnValidSelection() {
		if(mstc == null) {return;}

		GlobalConsts.DelegateVoid temp = mstc.onValidSelectionDel;
		mstc.onValidSelectionDel = null;
		
		if(temp!=null) {temp();}
	}
	
	/// <summary>
	/// Resetting the timer and dropping updateWaitTime first stops the skipped countdown from also
	/// calling NextPhase later, which would jump two phases.
	/// </summary>
	public void OnTapNext() {
		if(!canTapNext) {return;}

		timer = 0.0f;
		updateWaitTime = null;
		NextPhase();
	}

	public bool HasStarted() {
		return hasStarted;
	}

	/// <summary>
	/// Guarded by hasStarted, so the call from Start and any later calls start the sequence only
	/// once.
	/// </summary>
	public void StartTutorial() {
		if(hasStarted) {return;}

		hasStarted = true;

		currSegment = 1;
		currPhase = -1;
		
		NextPhase();
	}
	
	//Functions and Logic to Run=========================================================================
	void OnDestroy() {
		if(mstc == this) {
			mstc = null;
		}
	}
	
	// Use this for initialization
	void Awake() {
		// Expects tutPlayerController and castingSequence to be assigned in the scene. The
		// starting cast power of 3 is raised to 5 when segment 4 ends.
		mstc = this;

		tutPlayerController.onValidSelection = OnValidSelection;
		tutPlayerController.onInvalidSelection = OnInvalidSelection;

		castingSequence.tutPower = 3;
	}

	/// <summary>
	/// Floor presses and taps on the character both lead to OnTapNext, which advances only when
	/// canTapNext is set.
	/// </summary>
	void Start() {
		if(PlayerTouchController.GetPTC() != null) {
			PlayerTouchController.GetPTC().AddPressDelegate(OnTapFloor);
		}

		if(characterAnimTSB != null) {
			characterAnimTSB.AddOnTap(OnTapNext);
		}

		StartTutorial();
	}
	
	// Update is called once per frame
	void Update() {
		if(updateOthers != null) {
			updateOthers();
		}

		if(updateWaitTime != null) {
			updateWaitTime();
		}
	}

	//Update Functions
	protected void UpdateNextPhaseTimer() {
		timer -= Time.deltaTime;

		if(timer > 0.0f) {return;}

		updateWaitTime = null;

		NextPhase();
	}

	//Phase Functions
	protected void NextPhase() {
		updateOthers = null;

		switch(currSegment) {
		case 1: NextPhase1(); break;
		case 2: NextPhase2(); break;
		case 3: NextPhase3(); break;
		case 4: NextPhase4(); break;
		case 5: NextPhase5(); break;
		}

		if(Debug.isDebugBuild) {Debug.Log("Phase Segment "+currPhase+" "+currSegment);}
	}

	/// <summary>
	/// Intro segment. Most steps are timed. Phases 2, 6 and 7 also allow tap-to-continue, which
	/// cuts their wait short. Phase 12 has no timer and waits for the OK button, which calls
	/// NextPhase directly. Phase 13 removes that tap handler so it cannot fire again, and phase 14
	/// falls into default.
	/// </summary>
	protected void NextPhase1() {

		currPhase++;

		// A negative wait means no timer is armed; the phase then waits for whatever callback it
		// registered.
		float waitTime = -1.0f;
		bool showTapNext = false;
		bool skip = false;

		switch(currPhase) {
		case 0:
			waitTime = 0.1f;
			tutPlayerController.cardIdxToChoose = 4;
			tutPlayerController.targetPosToCast = 20;
			tutPlayerController.canSelect = false;

			tutAI.tutorialCastPower = 3;

			advisorAnim.BoolPlayTrue();
			break;
		case 1:
			waitTime = 0.5f;
			break;
		case 2:
			advisorBubble.ShowText("Now entering the temple... It's Brahm Deepwell! Champion of Joy!", true, 0f);
			SoundManager.PlayAudio("narr_intro_joy");
			waitTime = 10f;
			showTapNext = true;
			break;
		case 3:
			SoundManager.StopMainAudioSource();

			advisorAnim.BoolPlayFalse();
			advisorBubble.FadeOut(0.2f);
			introAnim.TriggerStart();
			waitTime = 1.5f;
			break;
		case 4:
			playerBubble.ShowText("Joy is my Shield!", true, 3f);
			SoundManager.PlayAudio("joy_intro");
			waitTime = 3f;
			break;
		case 5:
			advisorAnim.BoolPlayTrue();
			waitTime = 1.0f;
			break;
		case 6:
			playerBubble.FadeOut(0.2f);
			advisorBubble.ShowText("Who will accept his challenge?", true, 0f);
			SoundManager.PlayAudio("narr_intro_who");
			waitTime = 4f;
			showTapNext = true;
			break;
		case 7:
			advisorBubble.ShowText("It's the Maaaad Generaal!", true, 5f);
			SoundManager.PlayAudio("narr_intro_mg");
			waitTime = 3f;
			showTapNext = true;
			break;
		case 8:
			SoundManager.StopMainAudioSource();
			advisorAnim.BoolPlayFalse();
			advisorBubble.FadeOut(0.2f);
			waitTime = 0.2f;
			introAnim.TriggerStart();
			break;
		case 9:
			waitTime = 1.0f;
			break;
		case 10:
			oppBubble.ShowText("You'll never take me down!", true, 3f);
			SoundManager.PlayAudio("mg_intro");
			waitTime = 3f;
			break;
		case 11:
			introOKBtnAnim.BoolPlayTrue();
			waitTime = 0.5f;
			break;
		case 12:
			introOkTSB.AddOnTap(NextPhase);
			break;
		case 13:
			introOKBtnAnim.BoolPlayFalse();
			introOkTSB.ClearOnTap();
			introAnim.TriggerStart();
			waitTime = 2.0f;
			tutAI.drawCardPool = new string[] {"fw_grenades", "nw_clockworkrocket", "fw_bonehammer", "fm_footsoldier", "nm_hiredsquirrel", "nm_dragon"};
			break;
		default:
			// The skip flag stops the closing block below from running after the recursion. That
			// block would use this call's defaults (no wait, no tap) and overwrite the timer, tap
			// prompt and canTapNext that the next segment's first phase has just set.
			currSegment++;
			currPhase = -1;
			skip = true;
			NextPhase();
			break;
		}

		if(!skip) {
			// A wait of exactly 0 still arms the timer, so the phase advances on the next frame.
			if(waitTime >= 0.0f) {
				updateWaitTime = UpdateNextPhaseTimer;
				timer = waitTime;
			}

			// The tap prompt is shown or hidden on every phase, so it never stays visible into a
			// phase that does not allow tapping.
			if(tapToContinue != null) {
				if(showTapNext) {tapToContinue.BoolPlayTrue();}
				else {tapToContinue.BoolPlayFalse();}
			}

			canTapNext = showTapNext;
		}
	}
	
	/// <summary>
	/// First turns of the match. Each phase registers NextPhase on an AI or player-controller
	/// event, so the AI's cast start and end and the player's cast start and end step the script
	/// forward. Phases 3 and 6 lock the player to card index 3 at target position 12, with a finger
	/// prompt and ghost card. Phase 8 offers only the skip button. Phase 9 waits for the player's
	/// draw phase.
	/// </summary>
	protected void NextPhase2() {
		
		currPhase++;
		
		float waitTime = -1.0f;
		bool showTapNext = false;
		bool skip = false;
		
		switch(currPhase) {
		case 0:
			tutGameController.canStartGame = true;

			// Sets which player starts resolution for this tutorial board.
			MSBoardManager.resolutionStartPlayer = 1;

			tutAI.cardIdxToPlay = 3;
			tutAI.playPos = 22;

			tutAI.onStartChooseCast = NextPhase;
			break;
		case 1:
			tutPlayerController.animManager.SetPlayerCardAtkAnimParent();
			tutAI.animManager.SetPlayerCardAtkAnimParent();

			tutAI.onEndChooseCast = NextPhase;
			break;
		case 2:
			oppBubble.ShowText("*Mad Laughter*", false, 2f);
			SoundManager.PlayAudio("mg_mad_laughter");

			tutPlayerController.onStartChooseCast = NextPhase;
			break;
		case 3:
			// Clearing the AI's forced card and position while the player is guided; phase 4 sets
			// them back to card 3 at position 22 for the AI's next cast.
			tutAI.cardIdxToPlay = -1;
			tutAI.playPos = -1;

			tutPlayerController.canSelect = true;

			tutPlayerController.first = false;
			tutPlayerController.animManager.SetMinimized(false);

			tutPlayerController.onCardReset = OnInvalidSelection;

			animTextPrompts.SetIntParam("State", 3);
			animTextPrompts.TriggerStart();

			tutPlayerController.canSelect = true;

			tutPlayerController.cardIdxToChoose = 3;
			tutPlayerController.targetPosToCast = 12;
			tutPlayerController.onEndChooseCast = NextPhase;

			animFinger.SetIntParam("State", 2);
			animFinger.TriggerStart();

			if(ghostCard != null && tutPlayerController != null) {
				ghostCard.ghostCardStart = tutPlayerController.animManager.xtraHandCastingPos[0];
			}
			break;
		case 4:
			// Selection is locked again right after the guided cast, until a later phase reopens
			// it.
			tutPlayerController.canSelect = false;

			animTextPrompts.TriggerEnd();
			animFinger.TriggerEnd();

			if(ghostCard != null) {
				ghostCard.Reset();
			}

			tutAI.cardIdxToPlay = 3;
			tutAI.playPos = 22;
			tutAI.onEndChooseCast = NextPhase;
			break;
		case 5:
			advisorBubble.ShowText("Oooh, a Weapon!", true, 4f);
			SoundManager.PlayAudio("narr_tutmg_ooh_weapon");
			tutPlayerController.onStartChooseCast = NextPhase;
			break;
		case 6:
			tutAI.cardIdxToPlay = -1;
			tutAI.playPos = -1;

			tutPlayerController.canSelect = true;

			tutPlayerController.first = false;
			tutPlayerController.animManager.SetMinimized(false);

			tutPlayerController.onCardReset = OnInvalidSelection;

			animTextPrompts.SetIntParam("State", 3);
			animTextPrompts.TriggerStart();

			tutPlayerController.canSelect = true;

			tutPlayerController.cardIdxToChoose = 3;
			tutPlayerController.targetPosToCast = 12;
			tutPlayerController.onEndChooseCast = NextPhase;

			animFinger.SetIntParam("State", 2);
			animFinger.TriggerStart();

			if(ghostCard != null && tutPlayerController != null) {
				ghostCard.ghostCardStart = tutPlayerController.animManager.xtraHandCastingPos[0];
			}

			// The AI passes during the player's second guided turn; phase 8 turns passing off
			// again.
			tutAI.doPass = true;
			break;
		case 7:
			if(ghostCard != null) {
				ghostCard.Reset();
			}

			animTextPrompts.TriggerEnd();
			animFinger.TriggerEnd();

			tutPlayerController.onStartChooseCast = NextPhase;
			break;
		case 8:

			animFinger.SetIntParam("State", 7);
			animFinger.TriggerStart();

			tutPlayerController.canSelect = false;
			// With selection disabled and the skip button enabled, skipping is the only action
			// offered, and it ends the choose-cast step that phase 8 waits on.
			tutPlayerController.SetCanSkipBtn(true);

			tutPlayerController.onEndChooseCast = NextPhase;

			animTextPrompts.SetIntParam("State", 5);
			animTextPrompts.TriggerStart();

			tutAI.doPass = false;
			break;
		case 9:
			animFinger.TriggerEnd();
			tutPlayerController.SetCanSkipBtn(false);

			tutPlayerController.onDrawPhase = NextPhase;

			tutPlayerController.canSelect = true;
			break;
		default:
			currSegment++;
			currPhase = -1;
			skip = true;
			NextPhase();
			break;
		}
		
		if(!skip) {
			if(waitTime >= 0.0f) {
				updateWaitTime = UpdateNextPhaseTimer;
				timer = waitTime;
			}

			if(tapToContinue != null) {
				if(showTapNext) {tapToContinue.BoolPlayTrue();}
				else {tapToContinue.BoolPlayFalse();}
			}

			canTapNext = showTapNext;
		}
	}

	/// <summary>
	/// Breathing segment. It waits for the casting sequence to move in, then shows the breathing
	/// gauge and allows the breath step. Finishing the breath advances the phase.
	/// </summary>
	protected void NextPhase3() {
		
		currPhase++;
		
		float waitTime = -1.0f;
		bool showTapNext = false;
		bool skip = false;
		
		switch(currPhase) {
		case 0:
			castingSequence.onMoveInDel = NextPhase;
			break;
		case 1:
			breathingGauge.TriggerStart();

			castingSequence.canStartBreath = true;
			castingSequence.onDoneBreathDel = NextPhase;
			break;
		default:
			currSegment++;
			currPhase = -1;
			skip = true;
			NextPhase();
			break;
		}
		
		if(!skip) {
			if(waitTime >= 0.0f) {
				updateWaitTime = UpdateNextPhaseTimer;
				timer = waitTime;
			}

			if(tapToContinue != null) {
				if(showTapNext) {tapToContinue.BoolPlayTrue();}
				else {tapToContinue.BoolPlayFalse();}
			}
			
			canTapNext = showTapNext;
		}
	}

	/// <summary>
	/// One phase that removes the player's forced card and target and queues the AI's cast of card
	/// 3 at position 22.
	/// </summary>
	protected void NextPhase4() {
		
		currPhase++;
		
		float waitTime = -1.0f;
		bool showTapNext = false;
		bool skip = false;
		
		switch(currPhase) {
		case 0:
			tutPlayerController.cardIdxToChoose = -1;
			tutPlayerController.targetPosToCast = -1;

			tutAI.onStartChooseCast = NextPhase;
			tutAI.cardIdxToPlay = 3;
			tutAI.playPos = 22;
			break;
		default:
			currSegment++;
			currPhase = -1;
			skip = true;
			NextPhase();

			// Runs after the recursion, so segment 5's phase 0 has already been set up when the
			// cast power rises from 3 to 5.
			castingSequence.tutPower = 5;
			break;
		}
		
		if(!skip) {
			if(waitTime >= 0.0f) {
				updateWaitTime = UpdateNextPhaseTimer;
				timer = waitTime;
			}

			if(tapToContinue != null) {
				if(showTapNext) {tapToContinue.BoolPlayTrue();}
				else {tapToContinue.BoolPlayFalse();}
			}

			canTapNext = showTapNext;
		}
	}

	/// <summary>
	/// Final segment. The AI casts, then the player is guided to card 4 at target 12 from the
	/// second extra-hand casting position. Short 0.1 s waits follow, then the player gets a new
	/// draw pool and the skip button. From phase 7 on, winning the game advances the script.
	/// </summary>
	protected void NextPhase5() {
		
		currPhase++;
		
		float waitTime = -1.0f;
		bool showTapNext = false;
		bool skip = false;
		
		switch(currPhase) {
		case 0:
			tutAI.onEndChooseCast = NextPhase;
			break;
		case 1:
			tutPlayerController.onStartChooseCast = NextPhase;
			break;
		case 2:
			tutAI.cardIdxToPlay = -1;
			tutAI.playPos = -1;

			animTextPrompts.SetIntParam("State", 4);
			animTextPrompts.TriggerStart();

			tutPlayerController.canSelect = true;
			
			tutPlayerController.cardIdxToChoose = 4;
			tutPlayerController.targetPosToCast = 12;
			tutPlayerController.onEndChooseCast = NextPhase;

			animFinger.SetIntParam("State", 3);
			animFinger.TriggerStart();

			if(ghostCard != null && tutPlayerController != null) {
				ghostCard.ghostCardStart = tutPlayerController.animManager.xtraHandCastingPos[1];
			}
			break;
		case 3:
			if(ghostCard != null) {
				ghostCard.Reset();
			}

			animTextPrompts.TriggerEnd();
			animFinger.TriggerEnd();

			tutAI.cardIdxToPlay = -1;
			tutAI.playPos = -1;

			tutPlayerController.onStartChooseCast = NextPhase;
			break;
		case 4:
			waitTime = 0.1f;
			break;
		case 5:
			tutAI.cardIdxToPlay = -1;
			tutPlayerController.cardIdxToChoose = -1;
			tutPlayerController.targetPosToCast = -1;

			tutPlayerController.drawCardPool = new string[] {"nm_frostling", "nm_flameimp", "nm_herne", "jm_wisemaster", "nw_heavyaxe", "nw_monkeykingsstaff", "nw_sevenbranchedblade", "jw_sirensbell"};

			tutPlayerController.SetCanSkipBtn(true);

			waitTime = 0.1f;
			break;
		case 6:
			tutPlayerController.onEndChooseCast = NextPhase;
			tutPlayerController.SetCanSkipBtn(true);
			break;
		case 7:
			avatarTarget.TriggerEnd();
			avatarTarget.BoolPlayFalse();

			// From here on, every move-in of the casting sequence shows the breathing gauge
			// through DoBreathingUIIn.
			castingSequence.onMoveInDel = DoBreathingUIIn;

			tutGameController.onWinGame = NextPhase;

			// Phase 7 arms both a 2 s timer and the win callback, so either one can start phase 8.
			waitTime = 2f;
			break;
		case 8:
			animTextPrompts.TriggerEnd();
			avatarTarget.BoolPlayFalse();
			
			tutGameController.onWinGame = NextPhase;
			break;
		default:
			// Default runs after the win. The recursion moves to segment 6, which has no handler,
			// so the script stops here.
			SoundManager.PlayAudio("mg_lose");
			oppBubble.ShowText("No, no. Nooo!", true, 5f);

			currSegment++;
			currPhase = -1;
			skip = true;
			NextPhase();
			
			// Stores a flag in PlayerPrefs keyed by the current username, marking this onboarding
			// as complete.
			PlayerPrefs.SetInt(PlayerMetaData.GetUsername()+"_onboardMG", 1);

			// Sets the AI's tutorial cast power back to -1.
			tutAI.tutorialCastPower = -1;
			break;
		}
		
		if(!skip) {
			if(waitTime >= 0.0f) {
				updateWaitTime = UpdateNextPhaseTimer;
				timer = waitTime;
			}

			if(tapToContinue != null) {
				if(showTapNext) {tapToContinue.BoolPlayTrue();}
				else {tapToContinue.BoolPlayFalse();}
			}
			
			canTapNext = showTapNext;
		}
	}
	
	protected void UpdateDoFinger() {
		otherTimer -= Time.deltaTime;

		if(otherTimer > 0.0f) {return;}

		updateOthers = null;

		animFinger.TriggerStart();
	}

	/// <summary>
	/// When tapping is not allowed, a floor press shows the no-tap indicator at the touch position
	/// instead of advancing.
	/// </summary>
	protected void OnTapFloor() {
		if(canTapNext) {OnTapNext(); return;}

		if(tutPlayerController == null) {return;}

		tutPlayerController.ShowNoTap(PlayerTouchController.GetTapScreenPos());
	}

	protected void UpdateMulliganTimer() {
		otherTimer -= Time.deltaTime;

		if(otherTimer > 0.0f) {return;}

		updateOthers = null;

		NextPhase();
	}


	protected void AddFlash(int type, CardGOController target) {
		if(target == null) {return;}

		if(currFlashPrefab != null) {RemoveFlash();}

		GameObject flash = null;
		Transform flashParent = null;

		switch(type) {
		case 0:
			flash = ObjectPooling.S_GetObjFromPool(atkFlashPrefab);
			flashParent = target.txtAtk.GetComponentInChildren<MeshRenderer>().transform;
			break;
		case 1:
			flash = ObjectPooling.S_GetObjFromPool(defFlashPrefab);
			flashParent = target.txtDef.GetComponentInChildren<MeshRenderer>().transform;
			break;
		case 2:
			flash = ObjectPooling.S_GetObjFromPool(spellFlashPrefab);
			flashParent = target.txtAtk.GetComponentInChildren<MeshRenderer>().transform;
			break;
		}

		if(flash == null) {return;}
		
		flash.transform.SetParent(flashParent);

		Transform flashTransform = flash.transform;
		Vector3 zeroVect = Vector3.zero;
		flash.transform.localEulerAngles = zeroVect;
		flashTransform.localPosition = zeroVect;
		flash.transform.localScale = Vector3.one;

		currFlashPrefab = flash;
	}
	
	protected void RemoveFlash() {
		if(currFlashPrefab == null) {return;}

		ObjectPooling.S_ReturnObjToPool(currFlashPrefab, false, true);
		currFlashPrefab = null;
	}



	/// <summary>
	/// Shows the gauge, then queues a one-frame helper on updateOthers, which re-attaches this
	/// method on the next Update instead of inside the callback. If a phase change happens before
	/// that frame, NextPhase clears updateOthers and the re-attachment never happens.
	/// </summary>
	protected void DoBreathingUIIn() {
		breathingGauge.TriggerStart();

		updateOthers += UpdateRegisterCastingSequenceDel;
	}

	/// <summary>
	/// Runs once: it restores onMoveInDel so the next move-in shows the gauge again, then removes
	/// itself from updateOthers.
	/// </summary>
	protected void UpdateRegisterCastingSequenceDel() {
		castingSequence.onMoveInDel = DoBreathingUIIn;
		updateOthers -= UpdateRegisterCastingSequenceDel;
	}
}
