/*
 * Runs one breathing-driven spell cast: a move-in delay, a one-breath countdown, a charging phase
 * where the HRV score turns into fireball ammo, and a wrap-up that hands the result onward.
 * StartCast starts a timer that calls ShowScreen, which resets the charge state; DoStartBreath
 * runs the countdown. The base class's per-frame delegate lists then call UpdateFBCharger,
 * UpdateAnimatedEffects, UpdateNeedle and the other handlers registered in Start. OnFinishBreath
 * leads to OnDoneBreath, DoDoneBreathProcess and EndStuff, and UpdateDropBonus reports the final
 * bonus through onDoneBreath after dropBonusTime. Much shared state is reused across phases: the
 * base-class timer serves both the countdown and the drop-bonus wait, and animFXTimer paces every
 * threshold animation.
 */
using UnityEngine;

public class MSCastingSequence : MMMeterBase 
{	
    /// <summary>
    /// Selects the zoom camera speed and the starting animFXTimer in ShowScreen; HOLD and HOLD2
    /// delay the first animation pulse, INHALEEXHALE does not.
    /// </summary>
    public enum CUTOFFTYPE { HOLD, INHALEEXHALE, HOLD2 };
    /// <summary>
    /// Current level of the animThreshStates animators, 1 to 3; 0 means not yet set, and
    /// UpdateAnimatedEffects then seeds it at 1.
    /// </summary>
    protected int currThresholdNum;

    public CUTOFFTYPE cutoffType;
    public TextBouncer biText;

    public NeedleMeter needle;

	public AnimEventController hrvAnims;
	public AnimEventController[] biAnims;
	public AnimController[] biGlows;
	public AnimatorTriggerer[] timerAnims;

    public MSBreathingAnim breathingAnim;

	/// <summary>
	/// HRV band edges for the glow animations; UpdateAnimatedEffects scans them from index 0 upward
	/// and uses the next entry (or 1 past the last) as the current band's upper bound.
	/// </summary>
	public float[] thresholdVals;

	public const string strMinimize = "Minimize";

	public ParticlesPlayer biParticles;

    public MSMeterOnly meterDisp;

	//Card Glow Anim Info
	public AnimController cardGlow;
    public ParticlesPlayer cardPP;
	//Casting Vial
	public GameObject castingVial;
    public AnimController[] fillingAnims;
    public AnimController[] vialLevelAnims;
    public TextBouncer bonusText;
	public GameObject dropBonusExplosion;
	//Where you want the attack or defense friendly to drop to.
	public Transform dropBonusAtk;
	public Transform dropBonusDef;

    //Test FB casting
    public bool autoShoot;
    protected CardGOController autoShootCard;

    public MSCastingProjectileManager projManager;
    public MSPlayerAnimManager playerCardAnims;
    public bool RRMode = false;
    public int _test;


    //Animated effects
    public AnimatorTriggerer[] zoomCams;
    public AnimatorTriggerer[] threshDownAnim;
    [System.Serializable]
    public class ThresholdAnims
    {
        public AnimatorTriggerer[] animTrig;
        public AnimatorTriggerer[] animBool;
        public bool isPlaying;
        public AnimatorTriggerer[] foreshadowAnim;
        public bool foreShadowed;
        public AnimatorTriggerer[] instantThresholdAnim;
        public bool hasDoneInstantAnim;
        /// <summary>
        /// HRV at or above this starts the entry's animations; falling below it resets every flag
        /// and turns the bool animators off.
        /// </summary>
        public float hrvThreshold = 0.3f;
    }

    public ThresholdAnims[] thresholdAnims;
    public AnimatorTriggerer[] animThreshStates;

    public BreathingScreenUI breathingScreenUI;

    public AnimatorTriggerer introAnim;
    public AnimController introAnimCameraZoom;
    public bool useFinalCount;

    public PlayerAvatarController playerAvatar;
    public TextBouncer inhaleTxt;
    public TextBouncer exhaleTxt;
    public AnimEventController countdownAnim;
    public AnimEventController breathingFeedback;

    //CONTROL Functions

    protected float storedMagicPower;
    /// <summary>
    /// Seconds of charging done so far, clamped to maxTime.
    /// </summary>
    protected float chargeTimer;
    protected float maxTime;
    /// <summary>
    /// Score-based power credited so far, not counting addRate catch-up; compared against the ideal
    /// at each checkpoint.
    /// </summary>
    protected float prevStoredMP;
    /// <summary>
    /// Extra power per second that spreads a checkpoint shortfall over the remaining charge time.
    /// </summary>
    protected float addRate;
    /// <summary>
    /// chargeTimer value of the next catch-up checkpoint; first at 0.4 of a breath, then one breath
    /// apart.
    /// </summary>
    protected float nextCheck;
    protected MagicBall currSpawningBall;

    /// <summary>
    /// Power needed per fireball; also sent to projManager in Start so both sides agree on power
    /// per ball.
    /// </summary>
    public float smallFBThreshold = 1.0f;
    protected float chargeRate = 1.0f;
    protected int fireballsSpawned;

    protected bool hasPaused;
    protected bool isMinimized;

    public float dropBonusTime = 4.0f;
    public bool canMinimize = true;

    /// <summary>
    /// Counts down to the next animation pulse; when it reaches 0 UpdateAnimatedEffects adds half a
    /// breath, so rising transitions wait for these pulses.
    /// </summary>
    protected float animFXTimer;
    /// <summary>
    /// -1 means no band has been applied yet, which lets the first computed band apply at once.
    /// </summary>
    protected float currAnimThresholdMax = -1;
    protected float currAnimThresholdMin = -1;

    /// <summary>
    /// Shared across all ThresholdAnims entries, so within one pulse only the first qualifying
    /// entry fires its foreshadow or instant animations.
    /// </summary>
    protected bool foreshadowAnimTriggerred;
    protected bool instantThresholdAnimTriggerred;

    /// <summary>
    /// Guards against merging the avatar's animators into the local arrays more than once.
    /// </summary>
    protected bool initAvatar;

    /// <summary>
    /// Registered callbacks get GetMagicPowerFrac after each UpdateFBCharger call.
    /// </summary>
    public void AddOnChargePowerCB(GlobalConsts.DelegateFloat del)
    {
        onChargePowerCB += del;
    }
    protected GlobalConsts.DelegateFloat onChargePowerCB;

    /// <summary>
    /// Clearing updateDelegate drops every timer added to it, including UpdateMoveInTimer and
    /// UpdateDropBonus.
    /// </summary>
    public override void ForceEnd()
    {
        if (hrvAnims != null)
        {
            hrvAnims.TriggerStr("ForceEnd");
        }
        updateDelegate = null;
        foreach (AnimEventController anim in biAnims)
        {
            if (anim == null) continue;
            anim.BoolPlayFalse();
            anim.TriggerEnd();
        }
        if (breathingAnim != null)
        {
            breathingAnim.StopBreathingAnim();
        }
    }
	
    //Would want to reset all param needed. Can be called more than once per session
    public override void ShowScreen(int breathNum = -1)
    {
        base.ShowScreen(breathNum);
        if (breathNum < 0)
        {
            breathNum = MMMeterBase.breathNum;
        }

        //Show Anims
        if (biGlows != null)
        {
            // Glows start capped at the first band edge; if thresholdVals is empty, tempMax stays
            // -1 and the glows' max is left unchanged.
            float tempMax = -1;
            if (thresholdVals != null && thresholdVals.Length > 0)
            {
                tempMax = currAnimThresholdMax = thresholdVals[0];
            }

            foreach (AnimController anim in biGlows)
            {
                if (anim == null) continue;
                anim.SetPlaying(true);
                if (tempMax > 0) anim.SetMaxVal(tempMax);
            }
        }

        if (cardGlow != null)
		{
			cardGlow.SetPlaying(true);
			cardGlow.SetCurrPos(0, false);
		}
        if (cardPP != null)
            cardPP.PlayAll();

        //Start Anim
        foreach (AnimEventController anim in biAnims)
        {
            if (anim == null) continue;
            anim.BoolPlayTrue();
            anim.SetSpeed(GlobalConsts.BPM/6);
        }

        //Init charging of rune/magic ball
        maxTime = breathNum * 60f / GlobalConsts.BPM;
        chargeRate = 1f / maxTime;
        chargeTimer = 0;
        storedMagicPower = 0;
        prevStoredMP = 0;
        addRate = 0;
        // First catch-up check at 0.4 of a breath, e.g. 4 s at 6 BPM.
        nextCheck = (60f / GlobalConsts.BPM) * 0.4f;

        float breathSpeed = 1f;
        // At 6 BPM the zoom speed is 1 for HOLD, 0.5 for HOLD2 and 0.25 for INHALEEXHALE.
        switch (cutoffType)
        {
            case CUTOFFTYPE.HOLD2:
                breathSpeed = 0.5f * GlobalConsts.BPM / 6;
                animFXTimer = (60f / GlobalConsts.BPM) * 0.4f;
                break;
            case CUTOFFTYPE.INHALEEXHALE:
                breathSpeed = 0.25f * GlobalConsts.BPM / 6;
                animFXTimer = 0;
                break;
            case CUTOFFTYPE.HOLD:
            default:
                breathSpeed = GlobalConsts.BPM / 6;
                animFXTimer = (60f / GlobalConsts.BPM) * 0.4f;
                break;
        }
        if (zoomCams != null)
        {
            foreach (AnimatorTriggerer anim in zoomCams)
            {
                if (anim != null)
                    anim.SetSpeed(breathSpeed);
            }
        }

        if (projManager != null) projManager.Reset();
        CachedDataLogging.SetEventDict("MagicPower", "0");

        // Entries whose threshold is at or above the current HRV have their bool animators turned
        // off; every entry is marked not playing so UpdateAnimatedEffects re-evaluates it.
        if (thresholdAnims != null)
        {
            foreach (ThresholdAnims tA in thresholdAnims)
            {
                tA.isPlaying = false;
                if (tA != null && tA.hrvThreshold >= hrvWrapper.HRV)
                {
                    foreach (AnimatorTriggerer anim in tA.animBool)
                    {
                        if (anim != null) anim.BoolPlayFalse();
                    }
                }
            }
        }

        if (breathingAnim != null) breathingAnim.StartBreathingAnim();
    }

    /// <summary>
    /// Starts a cast in the READY phase; the screen itself appears only after UpdateMoveInTimer
    /// runs out waitMoveIn and calls ShowScreen through OnCardInEnd.
    /// </summary>
    public override void StartCast()
    {
        currPhase = PHASE.READY;

        started = true;
        ended = false;
        fireballsSpawned = 0;

        foreach(AnimEventController anim in biAnims){
            if (anim != null && anim.gameObject.activeSelf == false)
            {
                anim.gameObject.SetActive(true);
            }
        }

        // Overrides the field's initial value, so each cast waits 2 s before ShowScreen.
        waitMoveIn = 2.0f;
        updateDelegate += UpdateMoveInTimer;
        //Show the vial
        if (castingVial != null) castingVial.SetActive(true);

        // Vial level and filling both restart from empty; UpdateFBCharger later raises them.
        if (vialLevelAnims != null)
        {
            foreach (AnimController anim in vialLevelAnims)
            {
                anim.SetPlaying(true);
                anim.SetCurrPos(0, false);
                anim.SetTarget(0);
            }
        }
        //Reset filling progress
        if (fillingAnims != null)
        {
            foreach (AnimController anim in fillingAnims)
            {
                anim.SetPlaying(true);
                anim.SetCurrPos(0, false);
                anim.SetTarget(0);
            }
        }

        //Start Animation
        if (hrvAnims != null)
        {
            hrvAnims.TriggerStart();
        }

        if (autoShoot && autoShootCard != null)
        {
            //Get the player's graphics
            autoShootCard = MSBoardManager.GetMainPlayerMSPC().GetSelectedCard().GetCardGO();
        }
        else
            autoShootCard = null;


        if (hrvAnims != null)
            hrvAnims.SetBool(strMinimize, false);


        // In RRMode the player cards stay minimized during the breathing and are restored in
        // DoDoneBreathProcess.
        if (RRMode && playerCardAnims)
        {
            playerCardAnims.SetMinimized(true);
        }

        if (introAnim != null)
        {
            introAnim.TriggerStart();
            if (introAnimCameraZoom != null) introAnimCameraZoom.SetMaxVal(1.0f);
            if (breathingScreenUI != null) breathingScreenUI.OnIntroStart();
        }
    }

    public bool HasCastVial()
    {
        if (projManager == null) return false;

        return projManager.HasCastVial();

    }

    /// <summary>
    /// Minimizing is allowed only between casts (FINISHED or READY) and while projManager reports
    /// no cast vial.
    /// </summary>
    public override bool CanMinimize()
    {
        return canMinimize && 
            (currPhase == PHASE.FINISHED || currPhase == PHASE.READY) && 
            projManager.HasCastVial() == false;
    }

    /// <summary>
    /// Whole fireballs plus progress toward the next; e.g. 2 spawned with 0.5 stored and a
    /// threshold of 1 gives 2.5.
    /// </summary>
    public float GetMagicPowerFrac()
    {
        return fireballsSpawned + ((storedMagicPower / smallFBThreshold));
    }


    /// <summary>
    /// Seconds left before the screen is shown; StartCast sets it each cast.
    /// </summary>
    protected float waitMoveIn = 5f;

    /// <summary>
    /// Takes the first avatar offered; later calls are ignored once playerAvatar is set.
    /// </summary>
    public void TryInitPlayerAvatarAnims(PlayerAvatarController pac)
    {
        if (playerAvatar != null) return;
        playerAvatar = pac;

        InitPlayerAvatarAnims();
    }

    /// <summary>
    /// Runs when the move-in delay ends; subclasses can override it to change what follows.
    /// </summary>
    protected virtual void OnCardInEnd()
    {
        ShowScreen();    
    }

	/// <summary>
	/// Wires this class into the base class's update lists and into the touch and projectile
	/// callbacks; projManager calls EndStuff once its fireballs are done.
	/// </summary>
	void Start ()
	{
		hrvWrapper = GetComponent<HRVWrapper>();

		AddUpdateTimerDels(UpdateFBChargerCB);
		onFinishBreathDels += OnDoneBreath;
		updateCountdownDels += UpdateBIText;
		otherUpdates += UpdateNeedle;
        otherUpdates += UpdateMeter;
        otherUpdates += UpdateCheckPause;

        if (projManager != null)
        {
            projManager.SetPowerPerBall(smallFBThreshold);
            projManager.AddOnDoneFBs(EndStuff);
        }


        if (PlayerTouchController.GetPTC() != null)
        {
            PlayerTouchController.GetPTC().AddPressDelegate(OnPressBoard);
            PlayerTouchController.GetPTC().AddReleaseDelegate(OnReleaseBoard);
        }

        InitPlayerAvatarAnims();
	}

    /// <summary>
    /// Merges the avatar's animators after the local ones, so loops over biAnims, biGlows and the
    /// others drive both sets.
    /// </summary>
    protected virtual void InitPlayerAvatarAnims()
    {
        //Ending breath stuff
        onEndSingleBreath -= CheckFullBreath;
        onEndSingleBreath += CheckFullBreath;
        onHalfBreath -= CheckHalfBreath;
        onHalfBreath += CheckHalfBreath;

        //Set avatar Stuff
        if (playerAvatar == null || initAvatar) return;
        initAvatar = true;

        if (playerAvatar.biAnims != null && playerAvatar.biAnims.Length > 0)
        {
            // Local controllers fill indices below offset and the avatar's fill the rest; e.g. 2
            // local plus 3 avatar gives 5, avatar items at 2 to 4.
            AnimEventController[] allControllers = new AnimEventController[biAnims.Length + playerAvatar.biAnims.Length];
            int offset = biAnims.Length;
            for (int i = 0; i < allControllers.Length; ++i)
            {
                if (i < offset) allControllers[i] = biAnims[i];
                else
                {
                    allControllers[i] = playerAvatar.biAnims[i - offset];
                }
            }

            biAnims = allControllers;
        }

        if (playerAvatar.biGlows != null && playerAvatar.biGlows.Length > 0)
        {
            AnimController[] allControllers = new AnimController[biGlows.Length + playerAvatar.biGlows.Length];
            int offset = biGlows.Length;
            for (int i = 0; i < allControllers.Length; ++i)
            {
                if (i < offset) allControllers[i] = biGlows[i];
                else
                {
                    allControllers[i] = playerAvatar.biGlows[i - offset];
                }
            }

            biGlows = allControllers;
        }

        if (playerAvatar.animThreshStates != null && playerAvatar.animThreshStates.Length > 0)
        {
            AnimatorTriggerer[] allControllers = new AnimatorTriggerer[animThreshStates.Length + playerAvatar.animThreshStates.Length];
            int offset = animThreshStates.Length;
            for (int i = 0; i < allControllers.Length; ++i)
            {
                if (i < offset) allControllers[i] = animThreshStates[i];
                else
                {
                    allControllers[i] = playerAvatar.animThreshStates[i - offset];
                }
            }

            animThreshStates = allControllers;
        }

        if (playerAvatar.zoomCams != null && playerAvatar.zoomCams.Length > 0)
        {
            AnimatorTriggerer[] allControllers = new AnimatorTriggerer[zoomCams.Length + playerAvatar.zoomCams.Length];
            int offset = zoomCams.Length;
            for (int i = 0; i < allControllers.Length; ++i)
            {
                if (i < offset) allControllers[i] = zoomCams[i];
                else
                {
                    allControllers[i] = playerAvatar.zoomCams[i - offset];
                }
            }

            zoomCams = allControllers;
        }

        // Unlike the other arrays, the threshold animation sets are replaced by the avatar's, not
        // merged.
        thresholdAnims = playerAvatar.thresholdAnims;

        if (playerAvatar.threshDownAnim != null && playerAvatar.threshDownAnim.Length > 0)
        {
            AnimatorTriggerer[] allControllers = new AnimatorTriggerer[threshDownAnim.Length + playerAvatar.threshDownAnim.Length];
            int offset = threshDownAnim.Length;
            for (int i = 0; i < allControllers.Length; ++i)
            {
                if (i < offset) allControllers[i] = threshDownAnim[i];
                else
                {
                    allControllers[i] = playerAvatar.threshDownAnim[i - offset];
                }
            }

            threshDownAnim = allControllers;
        }

        if (playerAvatar.timerAnims != null && playerAvatar.timerAnims.Length > 0)
        {
            AnimatorTriggerer[] allControllers = new AnimatorTriggerer[timerAnims.Length + playerAvatar.timerAnims.Length];
            int offset = timerAnims.Length;
            for (int i = 0; i < allControllers.Length; ++i)
            {
                if (i < offset) allControllers[i] = timerAnims[i];
                else
                {
                    allControllers[i] = playerAvatar.timerAnims[i - offset];
                }

                // Every merged timer animator is also activated, local ones included.
                allControllers[i].gameObject.SetActive(true);
            }

            timerAnims = allControllers;
        }
    }

    /// <summary>
    /// A press minimizes the HRV display only after the breathing has finished and CanMinimize
    /// agrees; OnReleaseBoard undoes it.
    /// </summary>
    protected void OnPressBoard()
    {
        if (hrvAnims == null || currPhase != PHASE.FINISHED) return;
        if (!CanMinimize()) return;
        hrvAnims.SetBool(strMinimize, true);
        isMinimized = true;
    }

    protected void OnReleaseBoard()
    {
        if (hrvAnims == null || !isMinimized) return;
        isMinimized = false;
        hrvAnims.SetBool(strMinimize, false);
    }

    /// <summary>
    /// Starts a countdown one breath long; e.g. at 6 BPM timer starts at 10, so the light turns on
    /// at 3 s and off at 1 s.
    /// </summary>
    protected override void DoStartBreath()
    {
        doStart = false;
        //Enable general BPM stuff
        GlobalConsts.gamePause = false;
        timePerBreath = 60 / GlobalConsts.BPM;
        halfBreathTime = timePerBreath * 0.5f;
        countdown = timePerBreath;
        timer = countdown;
        // Replacing, not adding, drops any other timer that was still on updateDelegate.
        updateDelegate = UpdateCoundowntimeTimer;
        halfBreathed = false;

        updateCountdownDels += WaitTrafficLightCountdown;
        updateCountdownDels += UpdateWaitStartTimerAnims;
        countdownAnim.TriggerStart();
    }

    /// <summary>
    /// Each stage removes itself and adds the next, so each light change fires once per countdown.
    /// </summary>
    protected void WaitTrafficLightCountdown()
    {
        if (timer > 3) return;
        updateCountdownDels -= WaitTrafficLightCountdown;
        countdownAnim.BoolPlayTrue();
        updateCountdownDels += WaitTrafficeLightDone;
    }

    protected void WaitTrafficeLightDone()
    {
        if (timer > 1) return;
        updateCountdownDels -= WaitTrafficeLightDone;
        countdownAnim.BoolPlayFalse();    
    }

	/// <summary>
	/// Glows aim at the current HRV while breathing and fall to 0 before or after it; they follow a
	/// target rather than a direct value, so the change is gradual.
	/// </summary>
	protected virtual void UpdateNeedle()
	{
		//Update Glows
		if(biGlows != null) foreach(AnimController anim in biGlows){
			if (anim == null) continue;

			if (currPhase == PHASE.FINISHED || currPhase == PHASE.READY)
			{
				if (anim.GetTarget() != 0)
					anim.SetTarget(0);
			}
			else
			{
				//Use the Target instead of the frac, so that the glow can lingers depending on the glow alpha.
				anim.SetTarget(currHRV);
			}
		}

		//Update Needle
        if (needle == null) return;
		needle.SetFrac(currHRV);
	}

	/// <summary>
	/// Once the countdown reaches 0 it plays particles and starts the breathing UI with the full
	/// charge time.
	/// </summary>
	protected void UpdateBIText()
    {
        if (timer <= 0)
        {
            if (biParticles != null) biParticles.PlayAll();

            if (breathingScreenUI != null)
            {
                breathingScreenUI.StartBreathing(maxTime);
            }
        }
        
        if (biText == null) return;

        if (!biText.gameObject.activeSelf)
        {
            biText.gameObject.SetActive(true);
        }

		// The whole seconds left are shown; e.g. 2.7 displays "2", and nothing shows at 0 or
		// below.
		if (timer > 0)
			biText.text = Mathf.FloorToInt(timer).ToString();
		else
			biText.text = string.Empty;
	}

    /// <summary>
    /// Uses the raw HRV from hrvWrapper, not currHRV, for the meter fill.
    /// </summary>
    protected void UpdateMeter()
    {
        if (meterDisp == null) return;
        meterDisp.SetFrac(hrvWrapper.HRV);
        meterDisp.SetText(score.ToString());
    }

    /// <summary>
    /// hasPaused makes each pause and unpause act once, on the change, rather than every frame.
    /// </summary>
    protected void UpdateCheckPause()
    {
        if (biAnims == null) return;

        if (GlobalConsts.gamePause && !hasPaused)
        {
            foreach (AnimEventController anim in biAnims)
            {
                if (anim != null) anim.SetSpeed(0);
            }
            hasPaused = true;
        }

        if (!GlobalConsts.gamePause && hasPaused)
        {
            // Same speed ShowScreen sets, BPM/6.
            float bpm = GlobalConsts.BPM / 6;
            foreach (AnimEventController anim in biAnims)
            {
                if (anim != null) anim.SetSpeed(bpm);
            }
            hasPaused = false;
        }
    }

    protected bool ended;
    protected bool started;

    /// <summary>
    /// Both run on the base timer's update list registered in Start.
    /// </summary>
    protected void UpdateFBChargerCB()
    {
        UpdateFBCharger ();
        UpdateAnimatedEffects();
        
    }

    /// <summary>
    /// Drives HRV-linked animations; rising changes mostly wait for the animFXTimer pulse, falling
    /// changes apply at once.
    /// </summary>
    protected void UpdateAnimatedEffects()
    {
        animFXTimer -= Time.deltaTime;

        // Lets at most one entry switch on per call, the first one in the array that qualifies.
        bool canTurnOn = false;

        foreach (ThresholdAnims tA in thresholdAnims)
        {
            if (tA != null)
            {
                if (tA.isPlaying)
                {
                    // Dropping below the threshold clears all stages so the entry can run them
                    // again on the next rise.
                    if (currHRV < tA.hrvThreshold)
                    {
                        tA.hasDoneInstantAnim = false;
                        tA.foreShadowed = false;
                        tA.isPlaying = false;
                        foreach (AnimatorTriggerer anim in tA.animBool)
                        {
                            if (anim != null) anim.BoolPlayFalse();
                        }
                    }
                }
                else
                {
                    if (currHRV >= tA.hrvThreshold)
                    {
                        //Instantly play the below animations
                        if (!instantThresholdAnimTriggerred)
                        {
                            instantThresholdAnimTriggerred = true;
                            tA.hasDoneInstantAnim = true;
                            foreach (AnimatorTriggerer anim in tA.instantThresholdAnim)
                            {
                                if (anim != null) anim.TriggerStart();
                            }
                        }

                        //Pt2 of Instantly trig animation, foreshadow
                        if (!foreshadowAnimTriggerred && animFXTimer <= 0.8f)
                        {
                            foreshadowAnimTriggerred = true;

                            tA.foreShadowed = true;
                            foreach (AnimatorTriggerer anim in tA.foreshadowAnim)
                            {
                                if (anim != null) anim.TriggerStart();
                            }
                        }

                        // Only on a pulse does the entry actually start playing.
                        if (animFXTimer <= 0 && !canTurnOn)
                        {
                            canTurnOn = tA.isPlaying = true;
                            foreach (AnimatorTriggerer anim in tA.animBool)
                            {
                                if (anim != null) anim.BoolPlayTrue();
                            }
                            foreach (AnimatorTriggerer anim in tA.animTrig)
                            {
                                if (anim != null) anim.TriggerStart();
                            }
                        }
                    }
                }
            }
        }

        // Steps the animator state one level per change toward the level for the current HRV.
        if (animThreshStates != null)
        {
            bool recheck = false;
            int nextThresholdNum = 1;
            // e.g. HRV 0.7 targets level 3, 0.45 targets 2, 0.3 or below targets 1.
            if (currHRV > 0.6f)
                nextThresholdNum = 3;
            else if (currHRV > 0.3f)
                nextThresholdNum = 2;

            // Level 0 is unset: it is treated as 1 and flagged so the state is pushed to the
            // animators.
            if (currThresholdNum == 0)
            {
                recheck = true;
                currThresholdNum = 1;
            }

            // Limit the change to one step; e.g. current 1 with target 3 moves to 2 now and to 3
            // on a later pulse.
            if (currThresholdNum < nextThresholdNum)
            {
                nextThresholdNum = currThresholdNum + 1;
            }
            else if (currThresholdNum > nextThresholdNum)
            {
                nextThresholdNum = currThresholdNum - 1;
            }


            // && binds tighter than ||, so a step down applies at once while a step up or the
            // initial push needs animFXTimer at or below 0.
            if (nextThresholdNum < currThresholdNum ||
                (recheck || nextThresholdNum > currThresholdNum) && animFXTimer <= 0)
            {
                string str = "State";
                foreach (AnimatorTriggerer anim in animThreshStates)
                {
                    anim.SetIntParam(str, nextThresholdNum);
                }

                if (nextThresholdNum < currThresholdNum && threshDownAnim != null)
                {
                    foreach (AnimatorTriggerer anim in threshDownAnim)
                    {
                        if (anim != null)
                            anim.TriggerStart();
                    }
                }

                currThresholdNum = nextThresholdNum;
            }
            else if (recheck)
            {
                currThresholdNum = 0;
            }
        }

        //Update PR1 anims
        if (biGlows != null && thresholdVals != null && thresholdVals.Length > 0)
        {
            if (currHRV >= currAnimThresholdMax || currHRV < currAnimThresholdMin)
            {
                // Defaults for HRV below every edge: band from 0 to the first edge.
                float tempMax = thresholdVals[0];
                currAnimThresholdMin = 0;

                for (int i = 0; i < thresholdVals.Length; ++i)
                {
                    if (currHRV >= thresholdVals[i])
                    {

                        currAnimThresholdMin = thresholdVals[i];

                        if (i + 1 < thresholdVals.Length)
                        {
                            tempMax = thresholdVals[i + 1];
                        }
                        else
                        {
                            tempMax = 1;
                        }

                        // Stops at the first band above the current one, so rising moves up one
                        // band per applied change; e.g. edges {0.3, 0.6}, max 0.3 and HRV 0.9 give
                        // a new max of 0.6, not 1.
                        if (tempMax > currAnimThresholdMax) break;
                    }
                }

                

                if (tempMax > 0 && tempMax != currAnimThresholdMax)
                {
                    // A new max applies at once when none is set yet or when it is lower; a higher
                    // max waits for a pulse.
                    if (currAnimThresholdMax == -1 || currAnimThresholdMax > tempMax || animFXTimer <= 0)
                    {
                        currAnimThresholdMax = tempMax;

                        foreach (AnimController biAnim in biGlows)
                        {
                            biAnim.SetMaxVal(tempMax);
                        }

                    }

                }
            }
        }




        // A pulse happens when animFXTimer reaches 0; it then schedules the next one half a breath
        // later and allows instant and foreshadow animations again.
        if (animFXTimer > 0) return;
        animFXTimer += GetTimePerBreath()*0.5f;
        instantThresholdAnimTriggerred = foreshadowAnimTriggerred = false;
    }

	//End Timer Components///////////////////////////////

	protected virtual void UpdateFBCharger(bool last = false)
	{
        // With useFinalCount nothing accrues during the breathing; the last call then charges the
        // whole maxTime at the final score, e.g. 60 s, rate 1/60, score 3 gives 3 fireballs at
        // threshold 1.
        if (useFinalCount && !last) return;

		float deltaT = Time.deltaTime;

		//add part
		if (chargeTimer + deltaT > maxTime || last)
			deltaT = maxTime - chargeTimer;
		chargeTimer += deltaT;
        if (deltaT < 0) return;

		// Power from the current score for this frame, scaled so a constant score s yields s over
		// maxTime.
		float delta = deltaT * chargeRate * GetScore();

		storedMagicPower += delta + addRate * deltaT;
		prevStoredMP += delta;

		//adding right of overshoot
        float wantedMP;
		// At a checkpoint, compare credited power with what the current score would have earned
		// over all elapsed time; e.g. maxTime 60, score 0 for 30 s then 2 gives wanted 1 and prev
		// 0, so addRate grows by 1/30 per second.
		if (nextCheck < chargeTimer || last)
		{
			nextCheck += GetTimePerBreath();
			wantedMP = chargeRate * chargeTimer * GetScore();
			// Only shortfalls are made up; a score that drops does not remove power already
			// stored.
			if (prevStoredMP < wantedMP)
			{
				//To ensure that a ball of fire can be shot out.
				if (last) storedMagicPower += wantedMP - prevStoredMP;
				else if (chargeTimer < maxTime)
					addRate += (wantedMP - prevStoredMP) / (maxTime - chargeTimer);

				prevStoredMP = wantedMP;
			}
		}

        //Make sure Firballs are collected
        bool checkFinalThreshold = last && (smallFBThreshold - storedMagicPower < 0.0001f);
		// e.g. threshold 1 and 2.3 stored spawn two fireballs, leaving 0.3 for the filling
		// animation.
		while(storedMagicPower >= smallFBThreshold || checkFinalThreshold)
		{
			storedMagicPower -= smallFBThreshold;
			fireballsSpawned++;
            if (projManager != null) projManager.AddAmmo(1);
            currSpawningBall = null;
			// Card glow and vial level rise by 0.1 per fireball.
			if (cardGlow != null) cardGlow.SetTarget(fireballsSpawned * 0.1f);
            if (vialLevelAnims != null)
            {
                foreach (AnimController anim in vialLevelAnims)
                {
                    anim.SetTarget(fireballsSpawned * 0.1f);
                }
            }

			if (bonusText != null) bonusText.text = Mathf.FloorToInt(fireballsSpawned * smallFBThreshold).ToString();

            checkFinalThreshold = last && (smallFBThreshold - storedMagicPower < 0.0001f);

            CachedDataLogging.SetEventDict("MagicPower", Mathf.FloorToInt(fireballsSpawned * smallFBThreshold).ToString());
        }
        //Update filling SS vial anim
        if (fillingAnims != null)
        {
            foreach (AnimController anim in fillingAnims)
            {
                // Shows progress toward the next fireball as a fraction, e.g. 0.3 of 1.
                anim.SetTarget(storedMagicPower / smallFBThreshold);
            }
        }

        if (onChargePowerCB != null)
        {
            onChargePowerCB.Invoke(GetMagicPowerFrac());
        }
	}

	/// <summary>
	/// Counts down waitMoveIn and removes itself before showing the screen, so the screen is shown
	/// once per cast.
	/// </summary>
	protected virtual void UpdateMoveInTimer()
	{		
		waitMoveIn -= Time.deltaTime;
		if(waitMoveIn <= 0){
			updateDelegate -= UpdateMoveInTimer;
			OnCardInEnd();
		}

	}

    /// <summary>
    /// Alternates generic prompts: after one is shown there is a 70% chance it is set, making the
    /// next eligible breath skip a prompt and clear it.
    /// </summary>
    protected bool hasShownFeedback;

    /// <summary>
    /// At half breath, a gain of at least 0.15 over the baseline shows state 40 and resets the
    /// baseline to 0.1 below the current HRV; otherwise an exhale prompt may show.
    /// </summary>
    protected void CheckHalfBreath()
    {
        if ((currHRV - prevHRV) >= 0.15f)
        {
            hasShownFeedback = true;
            breathingFeedback.SetIntParam("State", 40);
            breathingFeedback.TriggerStart();
            prevHRV = currHRV - 0.1f;
        }
        else if (!hasShownFeedback)
        {
            hasShownFeedback = Random.Range(0.0f, 1.0f) < 0.7f;
            breathingFeedback.SetIntParam("State", 20);
            breathingFeedback.TriggerStart();
            RandomizeExhaleText();
        }
        else
        {
            hasShownFeedback = false;
        }
    }

    /// <summary>
    /// Baseline for breath feedback, kept 0.1 below the HRV it was taken from, so a slight dip does
    /// not count as a drop.
    /// </summary>
    protected float prevHRV;
    /// <summary>
    /// At each full breath shows state 30 below the baseline, 40 for a gain of 0.15 or more, or an
    /// inhale prompt, then resets the baseline; e.g. HRV 0.5 sets 0.4, and 0.56 next breath gives a
    /// 0.16 gain.
    /// </summary>
    protected void CheckFullBreath()
    {
        if (breathCount <= 0 || breathingFeedback == null)
            return;

        if (currHRV < prevHRV)
        {
            breathingFeedback.SetIntParam("State", 30);
            breathingFeedback.TriggerStart();
        }
        else if ((currHRV - prevHRV) >= 0.15f)
        {
            hasShownFeedback = true;
            breathingFeedback.SetIntParam("State", 40);
            breathingFeedback.TriggerStart();
        }
        else if (!hasShownFeedback)
        {
            hasShownFeedback = Random.Range(0.0f, 1.0f) < 0.7f;
            breathingFeedback.SetIntParam("State", 10);
            breathingFeedback.TriggerStart();
            RandomizeInhaleText();
        }
        else
        {
            hasShownFeedback = false;
        }

        prevHRV = currHRV - 0.1f;
    }

    protected void RandomizeInhaleText()
    {
        if (inhaleTxt == null) return;

        // The int Random.Range excludes its upper bound, so 0 to 5 covers the six cases.
        switch (Random.Range(0, 6))
        {
            case 0: inhaleTxt.text = "Feel air rush in"; break;
            case 1: inhaleTxt.text = "Breathe into your belly"; break;
            case 2: inhaleTxt.text = "Belly breaths"; break;
            case 3: inhaleTxt.text = "Breathe low & slow"; break;
            case 4: inhaleTxt.text = "Feel your belly"; break;
            case 5: inhaleTxt.text = "Air fills your belly"; break;
        }
    }

    protected void RandomizeExhaleText()
    {
        if (exhaleTxt == null) return;

        switch (Random.Range(0, 2))
        {
            case 0: exhaleTxt.text = "Belly shrinks"; break;
            case 1: exhaleTxt.text = "Feel air rush out "; break;
        }
    }

    /// <summary>
    /// Starts the timer animations once the countdown ends, at a speed of one play per session;
    /// e.g. 10 breaths at 6 BPM give 100 s and speed 0.01.
    /// </summary>
    protected void UpdateWaitStartTimerAnims()
    {
        if (timer > 0) return;

        float speed = 1f / (60f / GlobalConsts.BPM * breathCount);
        foreach (AnimatorTriggerer anim in timerAnims)
        {
            if (anim == null) continue;
            anim.SetSpeed(speed);
            anim.TriggerStart();
        }
        updateCountdownDels -= UpdateWaitStartTimerAnims;
    }

    /// <summary>
    /// Registered in Start as a finish handler; ended makes the wrap-up run once per cast.
    /// </summary>
    protected virtual void OnDoneBreath()
    {
        if (ended) return;

        // Final charge call flushes remaining time and any shortfall into fireballs before the
        // totals are read below.
        UpdateFBCharger(true);
        ended = true;

        //Stop Animation
        foreach (AnimEventController anim in biAnims)
        {
            anim.BoolPlayFalse();
            anim.SetSpeed(1);
        }
        if (breathingAnim != null)
        {
            breathingAnim.StopBreathingAnim();
        }

        // With a breathing UI the wrap-up waits for its callback; the second value shown is player
        // 1's cast power when that player exists, otherwise this cast's own bonus.
        BreathingScreenUI bsui = breathingScreenUI;
        if (bsui == null)
        {
            DoDoneBreathProcess();
        }
        else if (MagicSchoolPlayerController.GetPlayer(1, false) != null)
        {
            bsui.OnDoneBreath(DoDoneBreathProcess, Mathf.FloorToInt(fireballsSpawned * smallFBThreshold), MagicSchoolPlayerController.GetPlayer(1, false).GetCastPower());
        }
        else
        {
            bsui.OnDoneBreath(DoDoneBreathProcess, Mathf.FloorToInt(fireballsSpawned * smallFBThreshold), Mathf.FloorToInt(fireballsSpawned * smallFBThreshold));
        }
    }

	/// <summary>
	/// Starts the drop-bonus wait; UpdateDropBonus reports the bonus when it ends.
	/// </summary>
	protected void EndStuff()
	{
		int bonus = Mathf.FloorToInt(fireballsSpawned * smallFBThreshold);
        updateDelegate += UpdateDropBonus;
		// Reuses the base countdown timer, which is no longer needed once breathing is over.
		timer = dropBonusTime;
		if(cardGlow != null){
			cardGlow.gameObject.SetActive(true);
			cardGlow.SetTarget(bonus * 0.1f);
		}

        bonusText.text = string.Empty;
		started = false;
        if (hrvAnims != null)
        {
            hrvAnims.TriggerEnd();
        }
	}

	/// <summary>
	/// Marks the phase finished before calling the handlers, so CanMinimize and OnPressBoard see
	/// FINISHED.
	/// </summary>
	protected override void OnFinishBreath()
	{
		currPhase = PHASE.FINISHED;
		if(onFinishBreathDels != null) onFinishBreathDels();
	}

    /// <summary>
    /// After dropBonusTime seconds, reports floor(fireballs * threshold) once and removes itself.
    /// </summary>
    protected virtual void UpdateDropBonus()
    {
        timer -= Time.deltaTime;
        if(timer <= 0)
        {
            updateDelegate -= UpdateDropBonus;
            if (onDoneBreath != null) onDoneBreath(Mathf.FloorToInt(fireballsSpawned * smallFBThreshold));

            if(cardPP != null) cardPP.StopAll();
            if(cardGlow != null)cardGlow.gameObject.SetActive(false);
            autoShootCard = null;
        }

    }

	/// <summary>
	/// Resets the threshold animators to level 1 and tells projManager the breathing is done;
	/// EndStuff runs now if no fireballs remain, otherwise the projManager callback registered in
	/// Start runs it later.
	/// </summary>
	protected virtual void DoDoneBreathProcess()
	{
        if (animThreshStates != null)
        {
            int num = 1;
            string str = "State";
            foreach (AnimatorTriggerer anim in animThreshStates)
            {
                anim.SetIntParam(str, num);
            }

            currThresholdNum = num;
        }

        if (hrvAnims != null)
        {
            hrvAnims.TriggerStart();
        }

		if (biParticles != null) biParticles.StopAll();
        if (biText != null) biText.text = string.Empty;

        if (projManager != null)
        {
            projManager.SetBreathFinished(true);
        }

        if (RRMode && playerCardAnims)
        {
            playerCardAnims.SetMinimized(false);
        }

        // Without a projManager there are no fireballs to wait for.
        if (projManager == null || projManager.CheckFBEmpty()){
            EndStuff();
        }
	}
}
