/*
 * Drives a scripted tutorial match as a two-level state machine: currSegment picks one of five
 * NextPhaseN methods and currPhase picks a step inside it. Each call to NextPhase advances
 * currPhase by one and runs that step, which sets up dialogue, sound, animations and the tutorial
 * controllers. The step then arms whatever will call NextPhase again: a countdown run from Update,
 * a tap allowed through canTapNext, an OK button, or a NextPhase hook handed to a player, AI,
 * casting or game controller. A step index past the last case rolls into the next segment and at
 * once runs that segment's step 0. The instance stores itself in the static mstc so the static
 * selection callbacks can reach it.
 */
using UnityEngine;

/// <summary>
/// MS tc herne.
/// </summary>
public class MSTCHerne : MonoBehaviour
{
	/// <summary>
	/// Set in Awake and cleared in OnDestroy only by the instance it points to; the static
	/// selection callbacks return early while it is null.
	/// </summary>
	public static MSTCHerne mstc;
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

    /// <summary>
    /// Step index within the current segment; -1 means no step of that segment has run yet, so the
    /// next NextPhaseN call increments it to 0.
    /// </summary>
    protected int currPhase = -1;
    /// <summary>
    /// Selects which NextPhaseN method NextPhase dispatches to; values outside 1 to 5 dispatch to
    /// no step, which is where the tutorial rests after segment 5.
    /// </summary>
    protected int currSegment = -1;

    /// <summary>
    /// The one flash effect currently taken from the pool, or null; AddFlash and RemoveFlash keep
    /// at most one alive at a time.
    /// </summary>
    protected GameObject currFlashPrefab;

    protected bool hasStarted = false;
    /// <summary>
    /// Seconds left in the current step's wait, counted down by UpdateNextPhaseTimer while
    /// updateWaitTime points at it.
    /// </summary>
    protected float timer;
    protected GlobalConsts.DelegateVoid updateWaitTime;

    /// <summary>
    /// Copied from each step's isTapNext; OnTapNext, and through it OnTapFloor, ignore advancing
    /// taps while it is false.
    /// </summary>
    protected bool canTapNext = false;
    protected bool canTSBButton = false;

    protected GlobalConsts.DelegateVoid onValidSelectionDel;

    /// <summary>
    /// Per-frame hook run by Update before updateWaitTime; NextPhase sets it to null at the start
    /// of every step.
    /// </summary>
    protected GlobalConsts.DelegateVoid updateOthers;
    protected float otherTimer;

    protected bool canTrigStartFinger = false;

    // Chosen card wasn't valid
    public static void OnInvalidSelection()
    {
		if(mstc == null || mstc.canTrigStartFinger == false)
		{
			return;
		}
    }

    // Chosen card was valid
    public static void OnValidSelection()
    {
		if(mstc == null)
		{
			return;
		}

        // The stored handler is read and cleared before it is invoked, so each handler fires at
        // most once, and a handler that stores a replacement does not have it wiped afterwards.
        GlobalConsts.DelegateVoid onValidSelection = mstc.onValidSelectionDel;
        mstc.onValidSelectionDel = null;
        if (onValidSelection != null)
        {
            onValidSelection();
        }
    }

    public void OnTapNext()
    {
        if (canTapNext == false) { return; }

        // Dropping the pending countdown keeps the same step from being advanced a second time
        // when its timer would have expired; the next step sets its own wait if it has one.
        timer = 0.0f;
        updateWaitTime = null;

        NextPhase();
    }

    public bool HasStarted()
    {
        return hasStarted;
    }

    public void StartTutorial()
    {
        if (hasStarted == true) { return; }

        hasStarted = true;

        // Setting currPhase to -1 lets NextPhase1 increment it to step 0, the first intro step.
        currSegment = 1;
        currPhase = -1;

        NextPhase();
    }

    #region Unity Functions

    void OnDestroy()
    {
		// Only clear the static reference if it still names this object, so a newer instance that
		// assigned itself in Awake is left in place.
		if(mstc == this)
		{
			mstc = null;
		}
    }
    void Awake()
    {
		// Awake runs before Start, so the static reference and the selection callbacks are in
		// place before StartTutorial runs the first step. Casting power starts at 3 here and is
		// raised to 5 when segment 4 and segment 5 finish.
		mstc = this;
        tutPlayerController.onValidSelection = OnValidSelection;
        tutPlayerController.onInvalidSelection = OnInvalidSelection;
        castingSequence.tutPower = 3;
    }

    void Start()
    {
        // Floor presses go through OnTapFloor and taps on the character button go straight to
        // OnTapNext; both advance only while canTapNext is true.
        if (PlayerTouchController.GetPTC() != null)
        {
            PlayerTouchController.GetPTC().AddPressDelegate(OnTapFloor);
        }
        if (characterAnimTSB != null)
        {
            characterAnimTSB.AddOnTap(OnTapNext);
        }
        StartTutorial();
    }

    void Update()
    {
        // updateOthers runs before the countdown, so a hook it holds still gets its frame even
        // when the countdown advances the phase, and NextPhase clears updateOthers, in the same
        // Update.
        if (updateOthers != null)
        {
            updateOthers();
        }
        if (updateWaitTime != null)
        {
            updateWaitTime();
        }
    }
    #endregion

    #region Phase Management

    protected void UpdateNextPhaseTimer()
    {
        // Example: a step with waitTime 0.5 sets timer to 0.5; each frame subtracts
        // Time.deltaTime, so at 60 frames per second about 30 frames pass before timer reaches 0
        // or below.
        timer -= Time.deltaTime;
        if (timer > 0) { return; }

        // Nulled before NextPhase because the post-phase setup only reassigns it when the new step
        // has a non-negative wait; a step without a wait therefore ends up with no countdown.
        updateWaitTime = null;
        NextPhase();
    }

    /// <summary>
    /// Makes the game move onto the next phase.
    /// </summary>
    protected void NextPhase()
    {
        // Anything placed in updateOthers lives only until the next step; a re-registration queued
        // by DoBreathingUIIn is dropped if a step begins before the following Update.
        updateOthers = null;
        switch (currSegment)
        {
            // <<<TUTORIAL HERNE>>> - Intro
            case 1:
                {
                    NextPhase1();
                    break;
                }
            case 2:
                {
                    NextPhase2();
                    break;
                }
            case 3:
                {
                    NextPhase3();
                    break;
                }
            case 4:
                {
                    NextPhase4();
                    break;
                }
            case 5:
                {
                    NextPhase5();
                    break;
                }
            default:
                {
                    break;
                }
        }

        // On a segment hand-off the inner NextPhase call logs first, and because both calls read
        // the same fields, the new segment's step 0 is logged twice.
        if (Debug.isDebugBuild == true) { Debug.Log("Phase Segment " + currPhase + " " + currSegment); }
    }
    #endregion

    #region Phases
    /// <summary>
    /// Tutorial Herne.
    /// Phase Segment 1
    /// The intro segment
    /// </summary>
    protected void NextPhase1()
    {
        // Every NextPhaseN follows the same pattern: increment currPhase, configure the step in
        // the switch, then in the post-phase setup arm the countdown when waitTime is zero or more
        // and publish isTapNext. A waitTime left at -1 means the step waits for an outside call to
        // NextPhase instead of a timer.
        currPhase++;

        // Variables to setup. At end of function will determine how to progress to the next part
        float waitTime = -1.0f;
        bool isTapNext = false;

        // If true after this function, will immediately go into the next segment
        bool goNextSegment = false;

        switch (currPhase)
        {
            // 0 - Idle Brahm - wait
            case 0:
                {
                    waitTime = 0.1f;

                    // Card 4 and position 20 are stored on the player controller while selection
                    // is still disabled; segment 4 resets both to -1.
                    tutPlayerController.cardIdxToChoose = 4;
                    tutPlayerController.targetPosToCast = 20;
                    tutPlayerController.canSelect = false;
                    // The AI's tutorial cast power stays at 2 until the end of segment 5 sets it
                    // to -1.
                    tutAI.tutorialCastPower = 2;

                    advisorAnim.BoolPlayTrue();
                    break;
                }
            // 1 - Idle Herne - wait
            case 1:
                {
                    waitTime = 0.5f;
                    break;
                }
            // 2 - Queen introduces Brahm
            case 2:
                {
                    // Steps with isTapNext end on a tap or when their wait runs out, whichever
                    // comes first; here the player has up to 10 seconds.
                    advisorBubble.ShowText("Now entering the temple... It's Brahm Deepwell! Champion of Joy!");
                    SoundManager.PlayAudio("narr_intro_joy", false);
                    waitTime = 10.0f;
                    isTapNext = true;
                    break;
                }
            // 3 - Herne intro
            case 3:
                {
                    SoundManager.StopMainAudioSource();
                    advisorBubble.FadeOut(0.2f);
                    advisorAnim.BoolPlayFalse();
                    introAnim.TriggerStart();
                    waitTime = 1.5f;
                    break;
                }
            // 4 - Brahm: "Joy is My Shield!"
            case 4:
                {
                    playerBubble.ShowText("Joy is my Shield!", true, 3f);
                    SoundManager.PlayAudio("joy_intro", false);
                    waitTime = 3.0f;
                    break;
                }
            // 5 - Queen talks again
            case 5:
                {
                    advisorAnim.BoolPlayTrue();
                    waitTime = 1.0f;
                    break;
                }
            // 6 - Queen: "Who will accept his challenge?"
            case 6:
                {
                    advisorBubble.ShowText("Who will accept his challenge?");
                    SoundManager.PlayAudio("narr_intro_who", false);
                    waitTime = 4.0f;
                    isTapNext = true;
                    break;
                }
            // 7 - Queen: "It's Herne the Huntress!"
            case 7:
                {
                    SoundManager.StopMainAudioSource();
                    advisorBubble.ShowText("It's the Herne the Huntress!", true, 5f);
                    SoundManager.PlayAudio("narr_intro_herne", false);
                    waitTime = 4.0f;
                    isTapNext = true;
                    break;
                }
            // 8 - Hide queen - Show Herne
            case 8:
                {
                    SoundManager.StopMainAudioSource();
                    advisorBubble.FadeOut(0.2f);
                    advisorAnim.BoolPlayFalse();
                    waitTime = 0.2f;
                    introAnim.TriggerStart();
                    break;
                }
            // 9 - wait
            case 9:
                {
                    waitTime = 1.0f;
                    break;
                }
            // 10 - Herne - "Creatures! To Me!"
            case 10:
                {
                    oppBubble.ShowText("Creatures! To me!", true, 3f);
                    SoundManager.PlayAudio("herne_intro_to_me", false);
                    waitTime = 3.0f;
                    break;
                }
            // 11 - Show OK button
            case 11:
                {
                    introOKBtnAnim.BoolPlayTrue();
                    waitTime = 0.5f;
                    break;
                }
            // 12 - Add TSB
            case 12:
                {
                    // No wait and no tap here: this step only ends when introOkTSB is tapped and
                    // calls NextPhase directly, bypassing canTapNext.
                    introOkTSB.AddOnTap(NextPhase);
                    break;
                }
            // 13 - Hide OK Button wait on TSB
            case 13:
                {
                    introOKBtnAnim.BoolPlayFalse();
                    // Clearing the button's tap handlers keeps a later press from advancing
                    // further steps.
                    introOkTSB.ClearOnTap();
                    introAnim.TriggerStart();
                    waitTime = 2.0f;
                    break;
                }
            // continue part (default)
            default:
                {
                    // next segment or part is a default
                    currSegment++;
                    currPhase = -1;
                    goNextSegment = true;
                    // The recursive call runs the next segment's step 0 at once, e.g. step 14 of
                    // segment 1 becomes step 0 of segment 2. goNextSegment then skips this
                    // method's post-phase setup, so the inner step's countdown and tap settings
                    // are not overwritten.
                    NextPhase();
                    break;
                }
        }

        // <<<POST PHASE SETUP>>>
        if (goNextSegment == false)
        {
            // wait time is set
            if (waitTime >= 0.0f)
            {
                // A negative waitTime leaves updateWaitTime as it was, which is null whenever the
                // step was reached through the countdown or a tap.
                updateWaitTime = UpdateNextPhaseTimer;
                timer = waitTime;
            }
            // tapToNext exists
            if (tapToContinue != null)
            {
                if (isTapNext == true)
                {
                    tapToContinue.BoolPlayTrue();
                }
                else
                {
                    tapToContinue.BoolPlayFalse();
                }
            }

            // Reset on every step, so a step that leaves isTapNext false turns tapping off even if
            // the previous step allowed it.
            canTapNext = isTapNext;
        }
    }

    /// <summary>
    /// Tutorial Herne.
    /// Phase Segment 2
    /// The Opponent plays Xbow of Atrophy
    /// </summary>
    protected void NextPhase2()
    {
        // Most steps in this segment end through hooks on the AI and player controllers that are
        // set to NextPhase, rather than through timers.
        currPhase++;

        // Variables to setup. At end of function will determine how to progress to the next part
        float waitTime = -1.0f;
        bool isTapNext = false;

        // If true after this function, will immediately go into the next segment
        bool goNextSegment = false;

        switch (currPhase)
        {
            // 0 - Opp Plays Squirrel then WNC, Give Control to Brahm after wait 0
            case 0:
                {
                    // Sets resolutionStartPlayer to 1, lets the game start and has the AI play
                    // card index 3 at position 22; step 1 runs once the AI controller invokes its
                    // end-of-cast hook.
                    MSBoardManager.resolutionStartPlayer = 1;
                    tutAI.cardIdxToPlay = 3;
                    tutAI.playPos = 22;
                    tutGameController.canStartGame = true;
                    tutAI.onEndChooseCast = NextPhase;
                    break;
                }
                
            case 1:
                {
                    tutPlayerController.animManager.SetPlayerCardAtkAnimParent();
                    tutAI.animManager.SetPlayerCardAtkAnimParent();
                    // Both a one-second countdown and the player's start-of-cast hook are armed
                    // here; whichever calls NextPhase first moves on to step 2.
                    waitTime = 1.0f;
                    tutPlayerController.onStartChooseCast = NextPhase;
                    break;
                }

            // 2 - Queen comments on the squirrel
            case 2:
                {
                    // No countdown is set, so only the player's start-of-cast hook ends this step.
                    advisorBubble.ShowText("Who gave that squirrel a crossbow?", false, 2f);
                        SoundManager.PlayAudio("narr_tutherne_xbow", false);
                        tutPlayerController.onStartChooseCast = NextPhase;
                        break;
                }
            // 3 - Give control for summoning the tower dude, BIG FINGER
            case 3:
                {
                    // Clearing the hook set in steps 1 and 2 keeps it from ending this step; the
                    // end-of-cast hook set below is what leads to step 4.
                    tutPlayerController.onStartChooseCast = null;
                    tutAI.cardIdxToPlay = -1;
                    tutAI.playPos = -1;
                    tutPlayerController.canSelect = true;
                    tutPlayerController.first = false;
                    tutPlayerController.onCardReset = OnInvalidSelection;

                    // Type 0 places the attack flash on the AI's minion fetched with index 1.
                    AddFlash(0, MSBoardManager.S_GetMinion(tutAI, 1));

                    animTextPrompts.SetIntParam("State", 3);
                    animTextPrompts.TriggerStart();

                    tutPlayerController.canSelect = true;
                    // The player is steered to hand card 3 at position 12; the finger and
                    // text-prompt animators are each given their state before being triggered.
                    tutPlayerController.cardIdxToChoose = 3;
                    tutPlayerController.targetPosToCast = 12;
                    tutPlayerController.onEndChooseCast = NextPhase;

                    animFinger.SetIntParam("State", 2);
                    animFinger.TriggerStart();

                    if (ghostCard != null && tutPlayerController != null)
                    {
                        // The ghost card starts from the first extra casting position of the hand;
                        // segment 5 uses the second.
                        ghostCard.ghostCardStart = tutPlayerController.animManager.xtraHandCastingPos[0];
                    }

                    
                    // doPass stays true until step 5 turns it back off.
                    tutAI.doPass = true;
                    break;
                }
            case 4:
                {
                    tutPlayerController.canSelect = false;
                    animTextPrompts.TriggerEnd();
                    animFinger.TriggerEnd();
                    if(ghostCard != null)
                    {
                        ghostCard.Reset();
                    }
                        tutPlayerController.onStartChooseCast = NextPhase;
                        // Type 1 moves the flash to the defence value of hand card 3; AddFlash
                        // first returns the previous attack flash to the pool.
                        AddFlash(1, tutPlayerController.GetCardInHand(3));
                        break;
                }
            case 5:
                {
                    tutAI.doPass = false;
                    RemoveFlash();

                    animFinger.SetIntParam("State", 7);
                    animFinger.TriggerStart();

                    tutPlayerController.canSelect = false;
                    // Selection is off while the skip button is enabled, and the end-of-cast hook
                    // leads to step 6.
                    tutPlayerController.SetCanSkipBtn(true);
                    tutPlayerController.onEndChooseCast = NextPhase;

                    animTextPrompts.SetIntParam("State", 5);
                    animTextPrompts.TriggerStart();
                    break;
                }
            case 6:
                {
                    animFinger.TriggerEnd();
                    tutPlayerController.SetCanSkipBtn(false);
                    // Step 6 waits for the player controller's draw-phase hook; the call it makes
                    // overflows the switch and hands over to segment 3.
                    tutPlayerController.onDrawPhase = NextPhase;
                    tutPlayerController.canSelect = true;
                    break;
                }

            // continue part (default)
            default:
                {
                    // next segment or part is a default
                    currSegment++;
                    currPhase = -1;
                    goNextSegment = true;
                    NextPhase();
                    break;
                }
        }

        // <<<POST PHASE SETUP>>>
        if (goNextSegment == false)
        {
            // wait time is set
            if (waitTime >= 0.0f)
            {
                updateWaitTime = UpdateNextPhaseTimer;
                timer = waitTime;
            }
            // tapToNext exists
            if (tapToContinue != null)
            {
                if (isTapNext == true)
                {
                    tapToContinue.BoolPlayTrue();
                }
                else
                {
                    tapToContinue.BoolPlayFalse();
                }
            }

            canTapNext = isTapNext;
        }
    }

    /// <summary>
    /// Tutorial Herne.
    /// Phase Segment 3
    /// The breathing gauge is shown
    /// </summary>
    protected void NextPhase3()
    {
        currPhase++;

        // Variables to setup. At end of function will determine how to progress to the next part
        float waitTime = -1.0f;
        bool isTapNext = false;

        // If true after this function, will immediately go into the next segment
        bool goNextSegment = false;

        switch (currPhase)
        {
            case 0:
                {
                        // Waits for the casting sequence's move-in hook before the breathing gauge
                        // is triggered in step 1; the call after its one-second wait moves on to
                        // segment 4.
                        castingSequence.onMoveInDel = NextPhase;
                        break;
                }
            case 1:
                {
                    breathingGauge.TriggerStart();
                    castingSequence.canStartBreath = true;
                    waitTime = 1.0f;
                    break;
                }

            // continue part (default)
            default:
                {
                    // next segment or part is a default
                    currSegment++;
                    currPhase = -1;
                    goNextSegment = true;
                    NextPhase();
                    break;
                }
        }

        // <<<POST PHASE SETUP>>>
        if (goNextSegment == false)
        {
            // wait time is set
            if (waitTime >= 0.0f)
            {
                updateWaitTime = UpdateNextPhaseTimer;
                timer = waitTime;
            }
            // tapToNext exists
            if (tapToContinue != null)
            {
                if (isTapNext == true)
                {
                    tapToContinue.BoolPlayTrue();
                }
                else
                {
                    tapToContinue.BoolPlayFalse();
                }
            }

            canTapNext = isTapNext;
        }
    }

    /// <summary>
    /// Tutorial Herne.
    /// Phase Segment 4
    /// The Opponent plays another card and the draw pools are set
    /// </summary>
    protected void NextPhase4()
    {
        currPhase++;

        // Variables to setup. At end of function will determine how to progress to the next part
        float waitTime = -1.0f;
        bool isTapNext = false;

        // If true after this function, will immediately go into the next segment
        bool goNextSegment = false;

        switch (currPhase)
        {
            case 0:
                {
                    tutPlayerController.cardIdxToChoose = -1;
                    tutPlayerController.targetPosToCast = -1;
                    // Card and target values are reset to -1 and the AI's start-of-cast hook ends
                    // this step; its call rolls into segment 5.
                    tutAI.onStartChooseCast = NextPhase;
                    tutAI.cardIdxToPlay = 3;
                    tutAI.playPos = 21;
                    break;
                }
            default:
                {
                        currSegment++;
                        currPhase = -1;
                        goNextSegment = true;
                        NextPhase();
                        // These run after NextPhase has already performed segment 5's step 0,
                        // which only sets the AI's end-of-cast hook, so nothing in that step reads
                        // the new casting power or draw pools.
                        castingSequence.tutPower = 5;
                        tutAI.drawCardPool = new string[5] {"nm_attacksloth", "nm_frostling", "nm_flameimp", "nm_hiredsquirrel", "nm_rockgolem"};
                        tutPlayerController.drawCardPool = new string[7] {"nm_frostling", "nm_flameimp", "_hid_crusaderecruiter", "jm_wisemaster", "nm_indraselephant", "ns_flamer", "ns_fireball"};
                        break;
                }
        }

        // <<<POST PHASE SETUP>>>
        if (goNextSegment == false)
        {
            // wait time is set
            if (waitTime >= 0.0f)
            {
                updateWaitTime = UpdateNextPhaseTimer;
                timer = waitTime;
            }
            // tapToNext exists
            if (tapToContinue != null)
            {
                if (isTapNext == true)
                {
                    tapToContinue.BoolPlayTrue();
                }
                else
                {
                    tapToContinue.BoolPlayFalse();
                }
            }

            canTapNext = isTapNext;
        }
    }

    /// <summary>
    /// Tutorial Herne.
    /// Phase Segment 5
    /// The Opponent casts and is defeated
    /// </summary>
    protected void NextPhase5()
    {
        currPhase++;

        // Variables to setup. At end of function will determine how to progress to the next part
        float waitTime = -1.0f;
        bool isTapNext = false;

        // If true after this function, will immediately go into the next segment
        bool goNextSegment = false;

        switch (currPhase)
        {
            case 0:
                {
                    // Steps 0 to 5 each wait on one cast hook set to NextPhase, switching between
                    // the AI controller and the player controller.
                    tutAI.onEndChooseCast = NextPhase;
                        break;
                }
            case 1:
                {
                    oppBubble.ShowText("Come to my aid!", true, 2f);
                    SoundManager.PlayAudio("herne_come_aid", false);
                    tutPlayerController.onStartChooseCast = NextPhase;
                    break;
                }
            case 2:
                {
                    tutAI.cardIdxToPlay = -1;
                    tutAI.playPos = -1;
                    tutPlayerController.canSelect = true;
                    tutPlayerController.first = false;
                    tutPlayerController.animManager.SetMinimized(false);

                    AddFlash(0, MSBoardManager.S_GetMinion(tutAI, 1));

                    animTextPrompts.SetIntParam("State", 3);
                    animTextPrompts.TriggerStart();

                    tutPlayerController.canSelect = true;
                    // Unlike segment 2, which fixed card 3 and position 12, both are set to -1
                    // here while the same finger and text prompts are shown.
                    tutPlayerController.cardIdxToChoose = -1;
                    tutPlayerController.targetPosToCast = -1;
                    tutPlayerController.onEndChooseCast = NextPhase;

                    animFinger.SetIntParam("State", 2);
                    animFinger.TriggerStart();

                    if (ghostCard != null && tutPlayerController != null)
                    {
                        ghostCard.ghostCardStart = tutPlayerController.animManager.xtraHandCastingPos[1];
                    }

                    break;
                }
            case 3:
                {
                    RemoveFlash();
                    if (ghostCard != null)
                    {
                        ghostCard.Reset();
                    }
                        animTextPrompts.TriggerEnd();
                        animFinger.TriggerEnd();
                    // The AI is again set to play card index 3 at position 22, and its
                    // start-of-cast hook ends this step.
                    tutAI.cardIdxToPlay = 3;
                    tutAI.playPos = 22;
                    tutAI.onStartChooseCast = NextPhase;
                        break;
                }
            case 4:
                {
                        tutAI.onEndChooseCast = NextPhase;
                        break;
                }
            case 5:
                {
                    advisorBubble.ShowText("Look at the size of that thing!", true, 2f);
                        SoundManager.PlayAudio("narr_tutherne_look", false);
                        tutPlayerController.onStartChooseCast = NextPhase;
                        tutPlayerController.canSelect = false;
                        break;
                }
            case 6:
                {
                        // Steps 6 and 7 each pass after 0.1 seconds; step 7 also enables the skip
                        // button and selection with card and target set to -1.
                        waitTime = 0.1f;
                    break;
                }
            case 7:
                {
                    tutPlayerController.SetCanSkipBtn(true);
                    tutPlayerController.cardIdxToChoose = -1;
                    tutPlayerController.targetPosToCast = -1;
                    tutPlayerController.canSelect = true;
                        waitTime = 0.1f;
                        break;
                }
            case 8:
                {
                    advisorAnim.BoolPlayFalse();
                    advisorBubble.FadeOut(0.2f);
                    tutPlayerController.onEndChooseCast = NextPhase;
                    tutPlayerController.SetCanSkipBtn(true);
                        break;
                }
            case 9:
                {
                    avatarTarget.TriggerEnd();
                    avatarTarget.BoolPlayFalse();
                    // From here each casting move-in runs DoBreathingUIIn, which keeps itself
                    // registered; a game win or the two-second countdown, whichever calls first,
                    // leads to step 10.
                    castingSequence.onMoveInDel = DoBreathingUIIn;
                    tutGameController.onWinGame = NextPhase;
                    waitTime = 2.0f;
                    break;
                }
            case 10:
                {
                    animTextPrompts.TriggerEnd();
                    avatarTarget.BoolPlayFalse();
                    // The win hook is set again, so the game win ends step 10 and reaches the
                    // default case.
                    tutGameController.onWinGame = NextPhase;
                    break;
                }
            default:
                {
                        SoundManager.PlayAudio("herne_lose", false);
                        oppBubble.ShowText("I have failed you.", true, 5f);
                    currSegment++;
                    currPhase = -1;
                    goNextSegment = true;
                    // currSegment is now 6, which no case in NextPhase handles, so this call runs
                    // no step and no later step follows.
                    NextPhase();
                    // Records through PlayerPrefs, keyed by username, that this tutorial was
                    // completed, then clears the AI's tutorial cast power and leaves casting power
                    // at 5.
                    PlayerPrefs.SetInt(PlayerMetaData.GetUsername() + "_onboardHerne", 1);
                        tutAI.tutorialCastPower = -1;
                        castingSequence.tutPower = 5;
                        break;
                }
        }

        // <<<POST PHASE SETUP>>>
        if (goNextSegment == false)
        {
            // wait time is set
            if (waitTime >= 0.0f)
            {
                updateWaitTime = UpdateNextPhaseTimer;
                timer = waitTime;
            }
            // tapToNext exists
            if (tapToContinue != null)
            {
                if (isTapNext == true)
                {
                    tapToContinue.BoolPlayTrue();
                }
                else
                {
                    tapToContinue.BoolPlayFalse();
                }
            }

            canTapNext = isTapNext;
        }
    }
    #endregion

    protected void UpdateDoFinger()
    {
        otherTimer -= Time.deltaTime;
        if(otherTimer > 0.0f) {return;}
        updateOthers = null;

        animFinger.TriggerStart();
    }
    /// <summary>
    /// Registered as a press delegate in Start; when advancing is not allowed, the tap's screen
    /// position is passed to the player controller's no-tap feedback instead.
    /// </summary>
    protected void OnTapFloor()
    {
        if(canTapNext)
        {
            OnTapNext();
            return;
        }
        if(tutPlayerController == null) {return;}

        tutPlayerController.ShowNoTap(PlayerTouchController.GetTapScreenPos());
    }
    protected void UpdateMulliganTimer()
    {
        otherTimer -= Time.deltaTime;
        if(otherTimer > 0.0f) {return;}
        updateOthers = null;

        NextPhase();
    }

    /// <summary>
    /// Takes one flash from the object pool and attaches it to a value label of the target card:
    /// type 0 uses the attack flash on txtAtk, type 1 the defence flash on txtDef, type 2 the spell
    /// flash on txtAtk. A null target adds nothing; an unknown type also adds nothing, but the
    /// current flash has already been removed by then.
    /// </summary>
    protected void AddFlash(int type, CardGOController target)
    {
        if (target == null) { return; }
        if (currFlashPrefab != null)
        {
            RemoveFlash();
        }

        GameObject flashPrefab = null;
        Transform parent = null;

        switch (type)
        {
            case 0:
                {
                    flashPrefab = ObjectPooling.S_GetObjFromPool(atkFlashPrefab);
                    // The flash is parented to the first MeshRenderer found on or under the
                    // label's object.
                    parent = target.txtAtk.GetComponentInChildren<MeshRenderer>().transform;
                    break;
                }
            case 1:
                {
                    flashPrefab = ObjectPooling.S_GetObjFromPool(defFlashPrefab);
                    parent = target.txtDef.GetComponentInChildren<MeshRenderer>().transform;
                    break;
                }
            case 2:
                {
                    flashPrefab = ObjectPooling.S_GetObjFromPool(spellFlashPrefab);
                    parent = target.txtAtk.GetComponentInChildren<MeshRenderer>().transform;
                    break;
                }
        }

        if (flashPrefab == null) { return; }
        flashPrefab.transform.SetParent(parent);
        // The chained assignment zeroes both local position and local rotation so the flash sits
        // exactly on the label; scale is then reset to one.
        flashPrefab.transform.localPosition = flashPrefab.transform.localEulerAngles = Vector3.zero;
        flashPrefab.transform.localScale = Vector3.one;
        currFlashPrefab = flashPrefab;
    }

    protected void RemoveFlash()
    {
        if (currFlashPrefab == null) { return; }
        // Clearing the field after returning the object keeps a later call from handing the same
        // object back to the pool twice.
        ObjectPooling.S_ReturnObjToPool(currFlashPrefab);
        currFlashPrefab = null;
    }

    /// <summary>
    /// Callback for the casting sequence's move-in, installed in segment 5 step 9: it triggers the
    /// breathing gauge and, one Update later, installs itself again through
    /// UpdateRegisterCastingSequenceDel.
    /// </summary>
    protected void DoBreathingUIIn()
    {
        breathingGauge.TriggerStart();
        updateOthers += UpdateRegisterCastingSequenceDel;
    }

    /// <summary>
    /// Runs once from updateOthers: it puts DoBreathingUIIn back on onMoveInDel and then removes
    /// itself, so the re-registration happens outside the callback that queued it.
    /// </summary>
    protected void UpdateRegisterCastingSequenceDel()
    {
        castingSequence.onMoveInDel = DoBreathingUIIn;
        updateOthers -= UpdateRegisterCastingSequenceDel;
    }
}
