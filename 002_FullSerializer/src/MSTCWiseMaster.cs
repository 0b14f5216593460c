/*
 * Runs a scripted tutorial match as a state machine of numbered segments (1 to 5), each made of
 * numbered phases. NextPhase dispatches on currSegment, and the segment method increments
 * currPhase and runs that step. Each step then waits in one of three ways: a countdown polled in
 * Update, a player tap when the prompt is shown, or a callback on another tutorial component that
 * calls NextPhase back. When a segment runs out of phases, its default case moves to the next
 * segment, resets the phase to -1 and recurses. A static instance lets the player controller's
 * static selection callbacks reach this object.
 */
using UnityEngine;

public class MSTCWiseMaster : MonoBehaviour {
	/// <summary>
	/// Set in Awake and cleared in OnDestroy only if it still points at this object; the static
	/// callbacks return early while it is null.
	/// </summary>
	public static MSTCWiseMaster mstc;
	public GameObject narratorGO;
	public GameObject wmNarratorGO;
	public AnimatorTriggerer introAnim;
	public AnimatorTriggerer introOKBtnAnim;
	public TouchscriptButton introOkTSB;

	public DialogBubbleController playerBubble;
	public DialogBubbleController oppBubble;
	public DialogBubbleController pcGemBubble;
	public DialogBubbleController oppGemBubble;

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
	public AnimatorTriggerer tapToContinue;

	protected GameObject currFlashPrefab;

	protected bool hasStarted = false;

	/// <summary>
	/// Starts at -1 so that the first increment in a segment method lands on phase 0.
	/// </summary>
	protected int currPhase = -1;
	/// <summary>
	/// Set to 1 by StartTutorial. After segment 5 it becomes 6, which no case in NextPhase handles,
	/// so the tutorial stays idle from then on.
	/// </summary>
	protected int currSegment = -1;

	protected float timer;
	/// <summary>
	/// Holds UpdateNextPhaseTimer while a step's countdown is running, and null otherwise.
	/// </summary>
	protected GlobalConsts.DelegateVoid updateWaitTime;
	protected bool canTapNext = false;
	protected bool canTSBButton = false;

	/// <summary>
	/// A one-shot callback that OnValidSelection takes and clears before invoking it; segment 4
	/// uses it to advance after each card is bought.
	/// </summary>
	protected GlobalConsts.DelegateVoid onValidSelectionDel;

	// I know this is hardcoded but this is just a tutorial file.
	protected GlobalConsts.DelegateVoid updateOthers;
	protected float otherTimer;
	protected bool canTrigStartFinger = false;

	/// <summary>
	/// Registered in Awake as the invalid-selection callback, and in segment 2 as the card-reset
	/// callback.
	/// </summary>
	public static void OnInvalidSelection(){
		if(mstc == null || mstc.canTrigStartFinger == false) return;

	}
	/// <summary>
	/// Once a valid selection arrives, canTrigStartFinger lets OnInvalidSelection get past its
	/// guard.
	/// </summary>
	public static void OnValidSelection(){
		if(mstc == null) return;
		mstc.canTrigStartFinger = true;

		// In segment 5, a valid pick ends the finger hint and cancels the pending UpdateDoFinger
		// so that the hint does not start later.
		switch(mstc.currSegment){
		case 5:
			mstc.animFinger.TriggerEnd();
			mstc.updateOthers = null;
			break;
		}

		// The delegate is cleared before it is invoked, because the invoked NextPhase may install
		// a fresh one (segment 4 phases 4 to 6 do this) and that new one must not be wiped
		// afterwards.
		GlobalConsts.DelegateVoid del = mstc.onValidSelectionDel;
		mstc.onValidSelectionDel = null;
		if(del != null) del();
	}
	public void OnTapNext(){
		
		// Taps only count while the current step showed the tap-to-continue prompt.
		if(canTapNext == false) return;
		
		// The countdown is dropped so that it cannot advance the phase a second time after this
		// tap.
		timer = 0f;
		updateWaitTime = null;
		NextPhase();	
	}
	public bool HasStarted(){
		return hasStarted;
	}
	public void StartTutorial(){
		// A repeated call is ignored. Otherwise it would restart segment 1 partway through the
		// tutorial.
		if(hasStarted == true) return;
		hasStarted = true;
		currSegment = 1;
		currPhase = -1;
		NextPhase();
	}
		
	void OnDestroy(){
		if(mstc == this) mstc = null;
	}
	void Awake(){
		// The static callbacks below read this instance, so it must be assigned before the player
		// controller can report a selection.
		mstc = this;

		tutPlayerController.onValidSelection = OnValidSelection;
		tutPlayerController.onInvalidSelection = OnInvalidSelection;

		// This sets the minimum breath score the casting sequence returns; segment 4 and the
		// ending raise it to 5.
		castingSequence.tutPower = 4;
	}

	/// <summary>
	/// Presses on the floor and taps on the character both route to OnTapNext. Unity runs every
	/// scene object's Awake before any Start, so mstc and the callbacks are already in place here.
	/// </summary>
	void Start () {
		if(PlayerTouchController.GetPTC() != null) PlayerTouchController.GetPTC().AddPressDelegate(OnTapFloor);
		
		if(characterAnimTSB != null) characterAnimTSB.AddOnTap(OnTapNext);
		
		StartTutorial();
	}

	void Update () {
		// The side hook runs first, then the phase countdown, which may call NextPhase and clear
		// updateOthers within the same frame.
		if(updateOthers != null) updateOthers();
		if(updateWaitTime != null) updateWaitTime();
	}

	/// <summary>
	/// For example, with time = 1.5 this counts down for about 1.5 seconds. It clears itself before
	/// NextPhase so that the next step can arm a new countdown.
	/// </summary>
	protected void UpdateNextPhaseTimer(){
		timer -= Time.deltaTime;
		if(timer > 0f) return;
		
		updateWaitTime = null;
		NextPhase();
	}

	protected void NextPhase(){
		// Clearing this here drops any side hook left by the previous step, such as the segment 5
		// finger timer.
		updateOthers = null;
		switch(currSegment){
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
		if(Debug.isDebugBuild) Debug.Log("Phase Segment " + currPhase + " " + currSegment);
	}

	// joy intro
	protected void NextPhase1(){
		++currPhase;

		// set these before setting the phases
		float time = -1f;
		// Every segment method shares this pattern. time -1 means no countdown, so the step waits
		// for an outside callback. canShowBtn turns on both the prompt and tapping. forceNext
		// skips the trailing block after a recursive NextPhase, so this frame's values do not
		// overwrite the next segment's first step.
		bool canShowBtn = false;
		bool forceNext = false;
		switch(currPhase){
		case 0:
			// Before the match starts, this fixes the card and target position the player will
			// later be required to pick, blocks selection, and sets the AI's cast power to 2.
			time = 0.1f;
			tutPlayerController.cardIdxToChoose = 4;
			tutPlayerController.targetPosToCast = 20;
			tutPlayerController.canSelect = false;
			tutAI.tutorialCastPower = 2;
			advisorAnim.BoolPlayTrue("");
			break;
		case 1:
			time = 0.5f;
			break;
		case 2:
			advisorBubble.ShowText("Now entering the temple... It's Brahm Deepwell! Champion of Joy!", true, 0f);
			SoundManager.PlayAudio("narr_intro_joy", false);
			// This step advances after 10 seconds or on a tap, whichever comes first.
			time = 10f;
			canShowBtn = true;
			break;
		case 3:
			SoundManager.StopMainAudioSource();
			advisorAnim.BoolPlayFalse("");
			advisorBubble.FadeOut(0.2f);
			introAnim.TriggerStart();
			time = 1.5f;
			break;
		case 4:
			playerBubble.ShowText("Joy is my Shield!", true, 3f);
			SoundManager.PlayAudio("joy_intro", false);
			time = 3f;
			break;
		case 5:
			advisorAnim.BoolPlayTrue("");
			time = 1f;
			break;
		case 6:
			advisorBubble.ShowText("Who will accept his challenge?", true, 0f);
			SoundManager.PlayAudio("narr_intro_who", false);
			time = 4f;
			canShowBtn = true;
			break;
		case 7:
			SoundManager.StopMainAudioSource();
			advisorBubble.ShowText("It's the Wiiiise Master!", true, 4f);
			SoundManager.PlayAudio("narr_intro_wm", false);
			time = 5f;
			canShowBtn = true;
			break;
		case 8:
			SoundManager.StopMainAudioSource();
			time = 0.2f;
			introAnim.TriggerStart();
			break;
		case 9:
			time = 1f;
			advisorAnim.BoolPlayFalse("");
			break;
		case 10:
			oppBubble.ShowText("Empty your mind, let it flow like water", true, 3f);
			SoundManager.PlayAudio("wm_intro", false);
			time = 3f;
			break;
		case 11:
			introOKBtnAnim.BoolPlayTrue("");
			time = 0.5f;
			break;
		case 12:
			// This phase has no countdown; tapping the OK button calls NextPhase.
			introOkTSB.AddOnTap(NextPhase);
			break;
		case 13:
			introOKBtnAnim.BoolPlayFalse("");
			// Clearing the button here stops later taps from skipping phases.
			introOkTSB.ClearOnTap();

			introAnim.TriggerStart();
			time = 2f;
			break;
		default:
			// Reached at phase 14, when the intro is over: the recursion starts segment 2 at phase
			// 0.
			++currSegment;
			currPhase = -1;
			forceNext = true;
			NextPhase();
			break;
		}
		if(forceNext == false){
			if(time >= 0f){
				updateWaitTime = UpdateNextPhaseTimer;
				timer = time;
			}
			if(tapToContinue != null){
				if(canShowBtn){
					tapToContinue.BoolPlayTrue("");
				}else{
					tapToContinue.BoolPlayFalse("");
				}
			}
			canTapNext = canShowBtn;
		}
	}

	protected void NextPhase2(){
		++currPhase;
		
		float time = -1f;
		bool canShowBtn = false;
		bool forceNext = false;
		switch(currPhase){
		case 0:
			// The AI is scripted to play card 3 at position 10, and player 1 is set as the
			// resolution starting player.
			MSBoardManager.resolutionStartPlayer = 1;
			tutAI.cardIdxToPlay = 3;
			tutAI.playPos = 10;
			time = 2f;
			break;

		case 1:
			tutGameController.canStartGame = true;
			time = 0.1f;

			break;

		case 2:
			oppBubble.ShowText("Pain is just an illusion", true, 3f);
			SoundManager.PlayAudio("wm_pain_illusion", false);
			// This phase waits until the player controller starts the choose-cast step.
			tutPlayerController.onStartChooseCast = NextPhase;
			break;

		case 3:
			tutPlayerController.animManager.SetPlayerCardAtkAnimParent();
			tutAI.animManager.SetPlayerCardAtkAnimParent();
			
			tutAI.cardIdxToPlay = -1;
			tutAI.playPos = -1;
			tutPlayerController.canSelect = true;
			tutPlayerController.first = false;
			tutPlayerController.animManager.SetMinimized(false);
			// From here a card reset is reported to OnInvalidSelection.
			tutPlayerController.onCardReset = OnInvalidSelection;

			tutPlayerController.cardIdxToChoose = 4;
			tutPlayerController.targetPosToCast = 20;
			animFinger.SetIntParam("State", 1);
			animFinger.TriggerStart();
			animTextPrompts.SetIntParam("State", 2);
			animTextPrompts.TriggerStart();
			// Type 2 is the spell flash, placed on the player's card 4, which is the only card the
			// player is allowed to pick.
			AddFlash(2, tutPlayerController.GetCardInHand(4));


			tutPlayerController.onEndChooseCast = NextPhase;
			// The AI passes throughout this segment; the default case turns this off again.
			tutAI.doPass = true;
			break;

		case 4:
			tutPlayerController.cardIdxToChoose = -1;
			tutPlayerController.targetPosToCast = 20;
			animFinger.TriggerEnd();
			animTextPrompts.TriggerEnd();
			// Type 1 is the defence flash, placed on the card the AI has on the board.
			AddFlash(1, MSBoardManager.S_GetPlayerCard(tutAI));

			tutPlayerController.onStartChooseCast = NextPhase;


			break;

		case 5:

			RemoveFlash();
			animFinger.SetIntParam("State", 7);
			animFinger.TriggerStart();
			
			tutPlayerController.canSelect = false;
			// Selection is blocked and only the skip button is offered. The step advances when the
			// choose-cast step ends.
			tutPlayerController.SetCanSkipBtn(true);
			tutPlayerController.onEndChooseCast = NextPhase;
			animTextPrompts.SetIntParam("State", 5);
			animTextPrompts.TriggerStart();
			break;

		case 6:
			animFinger.TriggerEnd();
			tutPlayerController.SetCanSkipBtn(false);
			tutPlayerController.onDrawPhase = NextPhase;
			tutPlayerController.canSelect = true;
			break;

		default:
			tutAI.doPass = false;
			++currSegment;
			currPhase = -1;
			forceNext = true;
			NextPhase();
			break;
		}
		if(forceNext == false){
			if(time >= 0f){
				updateWaitTime = UpdateNextPhaseTimer;
				timer = time;
			}
			if(tapToContinue != null){
				if(canShowBtn){
					tapToContinue.BoolPlayTrue("");
				}else{
					tapToContinue.BoolPlayFalse("");
				}
			}
			canTapNext = canShowBtn;
		}
	}
	protected void NextPhase3(){
		++currPhase;
		
		float time = -1f;
		bool canShowBtn = false;
		bool forceNext = false;
		switch(currPhase){
		case 0:
			advisorAnim.BoolPlayTrue("");
			time = 1f;
			break;
		case 1:
			advisorBubble.ShowText("You get 3 cards every round", true, 6f);
			time = 6f;
			canShowBtn = true;
			break;
		case 2:
			advisorBubble.FadeOut(0.2f);
			advisorAnim.BoolPlayFalse("");
			// The mulligan keep and the 10 second countdown race each other; whichever finishes
			// first advances the phase.
			tutPlayerController.onMullTryKeep = NextPhase;
			time = 10f;
			break;
		case 3:
			// Both race paths are disarmed here. Otherwise the 10 second countdown could still
			// fire after a keep, or a late keep could fire after the countdown, and skip past the
			// wait for the casting move-in.
			tutPlayerController.onMullTryKeep = null;
			updateWaitTime = null;
			avatarTarget.BoolPlayFalse("");
			castingSequence.onMoveInDel = NextPhase;
			break;
		case 4:
			// The narrator objects are swapped only when both are assigned; the default case swaps
			// them back.
			if(wmNarratorGO != null && narratorGO != null){
				wmNarratorGO.SetActive(true);
				narratorGO.SetActive(false);
			}
			advisorAnim.BoolPlayTrue("");
			time = 1f;
			break;
		case 5:
			advisorBubble.ShowText("Casting spells takes Power", true, 0f);
			SoundManager.PlayAudio("wm_casting_power", false);
			canShowBtn = true;
			time = 6f;
			break;
		case 6:
			advisorBubble.ShowText("Focus your mind", true, 0f);
			SoundManager.PlayAudio("wm_focus", false);
			canShowBtn = true;
			time = 6f;
			break;
		case 7:
			advisorBubble.ShowText("Observe your emotions", true, 0f);
			SoundManager.PlayAudio("wm_observe_emo", false);
			canShowBtn = true;

			time = 6f;
			break;
		case 8:
			advisorBubble.ShowText("Breathe gently", true, 0f);
			SoundManager.PlayAudio("wm_breathe", false);
			canShowBtn = true;
			time = 6f;
			break;
		case 9:
			advisorBubble.ShowText("Copy your champion to earn more power", true, 0f);
			SoundManager.PlayAudio("wm_copy_champion", false);
			canShowBtn = true;
			time = 6f;
			break;
		case 10:
			advisorBubble.FadeOut(0.2f);
			advisorAnim.BoolPlayFalse("");
			breathingGauge.TriggerStart();
			time = 2f;
			break;
		case 11:
			pcGemBubble.ShowText("Your power", true, 2f);
			time = 2f;
			break;
		case 12:
			oppGemBubble.ShowText("Opponent's power", true, 2f);
			time = 3f;
			break;
		case 13:
			// Breathing can start only after this flag is set, because the casting sequence holds
			// its base move-in step until then. The segment ends when breathing finishes.
			castingSequence.canStartBreath = true;
			castingSequence.onDoneBreathDel = NextPhase;
			break;
		default:
			if(wmNarratorGO != null && narratorGO != null){
				wmNarratorGO.SetActive(false);
				narratorGO.SetActive(true);
			}

			++currSegment;
			currPhase = -1;
			forceNext = true;
			NextPhase();
			break;
		}
		if(forceNext == false){
			if(time >= 0f){
				updateWaitTime = UpdateNextPhaseTimer;
				timer = time;
			}
			if(tapToContinue != null){
				if(canShowBtn){
					tapToContinue.BoolPlayTrue("");
				}else{
					tapToContinue.BoolPlayFalse("");
				}
			}
			canTapNext = canShowBtn;
		}
	}
	protected void NextPhase4(){
		++currPhase;
		float time = -1f;
		bool canShowBtn = false;
		bool forceNext = false;
		switch(currPhase){
		case 0:
			advisorAnim.BoolPlayTrue("");
			time = 1f;
			tutPlayerController.canSelect = false;
			break;
		case 1:
			// Shows the power stored from the breathing step.
			advisorBubble.ShowText("You've earned " + castingProjManager.GetStoredFB() + " Power", true, 0f);
			canShowBtn = true;
			time = 6f;
			break;
		case 2:
			advisorBubble.ShowText("Touch the cards you want to buy", true, 0f);
			SoundManager.PlayAudio("narr_tutwm_touch_buy", false);
			canShowBtn = true;
			time = 6f;
			break;
		case 3:
			advisorBubble.FadeOut(0.2f);
			advisorAnim.BoolPlayFalse("");
			time = 1f;
			break;
		case 4:
			animFinger.SetIntParam("State", 4);
			animFinger.TriggerStart();
			animFingerGlove.SetBool("Loop", true);
			animFingerGlove.TriggerStart();
			tutPlayerController.cardIdxToChoose = 0;
			tutPlayerController.targetPosToCast = -1;
			tutPlayerController.canSelect = true;
			// Phases 4, 5 and 6 each require a specific card (0, then 1, then 2) and advance
			// through onValidSelectionDel when that pick is valid.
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

			time = 0.1f;
			break;
		case 8:
			// When no power is left, setting phase 999 makes the next call hit the default case,
			// so the player's next choose-cast ends the segment. The early return skips the
			// trailing block, leaving the tap prompt and canTapNext unchanged.
			if(castingProjManager.GetStoredFB() == 0){
				currPhase = 999;
				tutPlayerController.canSelect = true;
				tutPlayerController.onStartChooseCast = NextPhase;
				return;
			}
			advisorAnim.BoolPlayTrue("");
			time = 1f;
			break;
		case 9:
			advisorBubble.ShowText("You Have " + castingProjManager.GetStoredFB() + " power left!", true, 0f);
			canShowBtn = true;
			time = 6f;
			break;
		case 10:
			advisorBubble.ShowText("Touch a card again to make it more powerful", true, 0f);
			SoundManager.PlayAudio("narr_tutwm_touch_power", false);
			canShowBtn = true;
			time = 6f;
			break;
		case 11:
			advisorBubble.ShowText("Keep touching until you spend all your power.", true, 0f);
			canShowBtn = true;
			time = 6f;
			break;
		case 12:
			advisorBubble.FadeOut(0.2f);
			advisorAnim.BoolPlayFalse("");
			time = 1f;
			break;
		case 13:
			tutPlayerController.canSelect = true;
			animFinger.TriggerEnd();
			animFinger.SetIntParam("State", 5);
			animFinger.TriggerStart();
			animFingerGlove.TriggerStart();
			tutPlayerController.cardIdxToChoose = -1;
			// This phase waits for the AI to start choosing its cast, then phase 14 waits for the
			// player.
			tutAI.onStartChooseCast = NextPhase;
			break;
		case 14:
			animFinger.TriggerEnd();
			tutPlayerController.onStartChooseCast = NextPhase;
			break;
		default: // change the powa
			++currSegment;
			currPhase = -1;
			forceNext = true;
			NextPhase();
			// These assignments run after the recursion has already executed segment 5 phase 0,
			// which does not read them.
			castingSequence.tutPower = 5;
			tutAI.drawCardPool = new string[]{"ns_flamer", "ns_pollinate", "ns_smother", "ns_fireball", "ns_meteor"};
			tutPlayerController.drawCardPool = new string[]{"ns_flamer", "ns_blazingshot", "ns_smother", "ns_fireball", "ns_meteor", "ns_icebolt"};
			break;
		}
		if(forceNext == false){
			timer = time;
			if(time >= 0f){
				updateWaitTime = UpdateNextPhaseTimer;
				timer = time;
			}
			if(tapToContinue != null){
				if(canShowBtn){
					tapToContinue.BoolPlayTrue("");
				}else{
					tapToContinue.BoolPlayFalse("");
				}
			}
			canTapNext = canShowBtn;
		}
	}
	protected void NextPhase5(){
		++currPhase;
		
		float time = -1f;
		bool canShowBtn = false;
		bool forceNext = false;
		switch(currPhase){
		case 0:
			
			tutPlayerController.canSelect = false;
			advisorAnim.BoolPlayTrue("");
			time = 1f;
			break;
		case 1:
			advisorBubble.ShowText("Defeat your opponent!", true, 0f);
			canShowBtn = true;
			time = 6f;
			break;
		case 2:
			advisorBubble.FadeOut(0.2f);
			advisorAnim.BoolPlayFalse("");
			tutPlayerController.cardIdxToChoose = -1;
			tutPlayerController.targetPosToCast = 20;
			tutPlayerController.canSelect = true;

			avatarTarget.BoolPlayTrue("");
			// If no valid pick happens within 10 seconds, UpdateDoFinger shows the finger hint.
			// OnValidSelection cancels it in this segment.
			otherTimer = 10f;
			animFinger.SetIntParam("State", 1);
			updateOthers = UpdateDoFinger;

			animTextPrompts.SetIntParam("State", 1);
			animTextPrompts.TriggerStart();

			tutPlayerController.onEndChooseCast = NextPhase;
			tutPlayerController.SetCanSkipBtn(true);
			break;
		case 3:
			avatarTarget.BoolPlayFalse("");
			avatarTarget.TriggerEnd();
			time = 2f;
			// From this step on, every casting move-in brings in the breathing gauge through
			// DoBreathingUIIn.
			castingSequence.onMoveInDel = DoBreathingUIIn;
			break;
		case 4:
			animTextPrompts.TriggerEnd();
			avatarTarget.BoolPlayFalse("");
			// The final step waits for the game controller to report a win.
			tutGameController.onWinGame = NextPhase;
			break;
		default: // go back to next segment
			SoundManager.PlayAudio("wm_lose", false);
			oppBubble.ShowText("Nooo!", true, 5f);
			++currSegment;
			currPhase = -1;
			forceNext = true;
			NextPhase();
			// Records per user that this tutorial has been completed. currSegment is now 6, so the
			// recursive NextPhase above did nothing.
			PlayerPrefs.SetInt(PlayerMetaData.GetUsername() + "_onboardWM", 1);
			tutAI.tutorialCastPower = -1;
			castingSequence.tutPower = 5;
			break;
		}
		if(forceNext == false){
			if(time >= 0f){
				updateWaitTime = UpdateNextPhaseTimer;
				timer = time;
			}
			if(tapToContinue != null){
				if(canShowBtn){
					tapToContinue.BoolPlayTrue("");
				}else{
					tapToContinue.BoolPlayFalse("");
				}
			}
			canTapNext = canShowBtn;
		}
	}

	protected void UpdateDoFinger(){
		otherTimer -= Time.deltaTime;
		if(otherTimer > 0f) return;
		
		updateOthers = null;
		animFinger.TriggerStart();
	}

	/// <summary>
	/// A floor press advances the phase when tapping is allowed; otherwise the player controller
	/// shows its no-tap feedback at the press position.
	/// </summary>
	protected void OnTapFloor(){
		if(canTapNext){
			OnTapNext();
			return;
		}
		if(tutPlayerController == null) return;
		tutPlayerController.ShowNoTap(PlayerTouchController.GetTapScreenPos());
	}

	/// <summary>
	/// Counts otherTimer down and then advances the phase, using the same clearing order as
	/// UpdateNextPhaseTimer.
	/// </summary>
	protected void UpdateMulliganTimer(){
		otherTimer -= Time.deltaTime;
		if(otherTimer > 0f) return;

		updateOthers = null;
		NextPhase();
	}

	/// <summary>
	/// Type 0 is attack, 1 is defence and 2 is spell. Only one flash exists at a time, so any
	/// earlier one goes back to the pool first. Any other type returns after that removal without
	/// adding a flash.
	/// </summary>
	protected void AddFlash(int type, CardGOController target){
		if(target == null) return;
		
		if(currFlashPrefab != null) RemoveFlash();
		GameObject obj = null;
		Transform parset = null;

		switch(type){
		//atk
		case 0: 
			obj = ObjectPooling.S_GetObjFromPool(atkFlashPrefab, false);
			parset = target.txtAtk.GetComponentInChildren<MeshRenderer>().transform;
			break;
		//def
		case 1: 
			obj = ObjectPooling.S_GetObjFromPool(defFlashPrefab, false);
			parset = target.txtDef.GetComponentInChildren<MeshRenderer>().transform;
			break;
		//spell
		case 2: 
			obj = ObjectPooling.S_GetObjFromPool(spellFlashPrefab, false);
			parset = target.txtAtk.GetComponentInChildren<MeshRenderer>().transform;
			break;
		}
		if(obj == null) return;
		obj.transform.SetParent(parset);
		// Zero local position and rotation with unit scale make the flash sit exactly on the stat
		// text's mesh.
		obj.transform.localPosition = obj.transform.localEulerAngles = Vector3.zero;
		obj.transform.localScale = Vector3.one;

		currFlashPrefab = obj;
	}
	protected void RemoveFlash(){
		if(currFlashPrefab == null) return;

		ObjectPooling.S_ReturnObjToPool(currFlashPrefab, false, true);
		currFlashPrefab = null;
	}
	/// <summary>
	/// The casting sequence clears onMoveInDel right after invoking it, so re-registering inside
	/// this call would be wiped. The re-registration is deferred to the next Update through
	/// updateOthers.
	/// </summary>
	protected void DoBreathingUIIn(){
		breathingGauge.TriggerStart();
		updateOthers += UpdateRegisterCastingSequenceDel;
	}
	protected void UpdateRegisterCastingSequenceDel(){
		// Re-arms the move-in callback and then removes itself, so it runs once per move-in.
		castingSequence.onMoveInDel = DoBreathingUIIn;
		updateOthers -= UpdateRegisterCastingSequenceDel;
	}



}
