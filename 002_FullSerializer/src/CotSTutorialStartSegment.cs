using UnityEngine;

/// <summary>
/// Intro segment of the tutorial, split into five segments driven by nextPhaseDels; each NextPhaseN
/// advances currPhase, sets up that step, and rolls into the next segment once its switch runs past
/// the last case.
/// </summary>
public class CotSTutorialStartSegment : CotSTutorialController 
{
    public HRVReader hrvReader = null;

    public CotSHRMConnectAnim connectAnim = null;
    public CotSManaAccumulator manaAccumulator = null;
    public CotSHeartbeatGraph heartbeatGraph = null;
    public AnimEventController mainAnim = null;

    public DialogBubbleController advisorBubble = null;
    public AnimEventController advisorAnim = null;

    public TouchscriptButton phase1TapChest = null;

    public TouchscriptButton phase1TapOkMT = null;

    public TouchscriptButton phase1TapOkInstructions = null;
    public AnimEventController magicSensorInstructionsAnim = null;
    public GameObject magicSensorOkBtn = null;

    // Arrow resource refs
    public AnimEventController connectionResetBtnAnim = null;
    public AnimEventController connectGlows = null;
    public AnimEventController breatheAnim = null;
    public AnimEventController breathingLine = null;

    // Tribe select refs
    public CotSTribeSelect tribeSelect = null;
    public AnimEventController tribeSelectDialog = null;

    // Sound refs
    public SoundObject okSound = null;

    public SoundObject portalAmbience = null;

    public AudioSource audioSource;

    /// <summary>
    /// Seconds spent gathering mana; used to land the end of that step on a breath boundary.
    /// </summary>
    protected float accumTime = 0f;
    /// <summary>
    /// Seconds of waiting for a sensor before the connect instructions pop up; reset to 15 each
    /// time they are dismissed.
    /// </summary>
    protected float showInstructionsTimer = 15f;
    /// <summary>
    /// Length of one breath in seconds, set in Start from GlobalConsts.BPM.
    /// </summary>
    protected float breatheTime = 1f;
    /// <summary>
    /// Automatic rescans left after a scan timeout; it goes to -1 once they are used up, and
    /// TapOkInstructions then starts one by hand.
    /// </summary>
    protected int rescanTimes = 1;

    // Debug quick hax
    public void DebugAddDevice()
    {
        // Fakes a found sensor with a random id so the connect flow can be tried without hardware.
        connectAnim.AddDevice("uuid" + Random.Range(100, 999).ToString(), "device_" + Random.Range(10, 99));
    }
    public void DebugTap()
    {
        // Acts as if sensor data arrived, which moves the connect step on.
        OnConnectedHRM(new HeartRate_Measurement() );
    }

    void OnDestroy()
    {
        // Unhooks the static scan-timeout callback so a destroyed segment is not called on a later
        // timeout.
        HRVReader.RemoveOnScanTimeoutDel(OnScanTimeout);

        // Sleeping back to normal
        Screen.sleepTimeout = SleepTimeout.SystemSetting;
    }

    // Use this for initialization
    void Start ()
    {
        TrialManagerAnalyticsInterface.TutorialStartIntro();

        // Seconds per breath, e.g. a BPM of 6 gives 10 s.
        breatheTime = 60f / GlobalConsts.BPM;

        if (hrvReader == null)
            hrvReader = HRVReader.GetInstance();

        HRVReader.AddOnScanTimeoutDel(OnScanTimeout);

        // The order of this array is the order of the segments; currSegment indexes it.
        nextPhaseDels = new GlobalConsts.DelegateVoid[] { NextPhase1, NextPhase2, NextPhase3, NextPhase4, NextPhase5 };

        // This only handles start phase
        IniStart(); // Init current phase
        StartTutorial();

        // Reset connection
        ConnectionManager.Disconnect();

        // Also reset gamemode settings
        ConnectionSettings.GameMode = GAMEMODE.SINGLEPLAYER;

        // Ambience only plays when every piece is assigned; a missing clip just leaves it silent.
        if (audioSource != null && portalAmbience != null && portalAmbience.audioClip != null)
        {
            audioSource.Stop();

            audioSource.clip = portalAmbience.audioClip;
            audioSource.loop = true;
            // Plays after a 2 s delay, counted in samples, so the ambience is nearly silent at
            // once.
            audioSource.Play(2);
        }
    }

    // Intro ==========================================================================

    // 1. Tap to play
    // Mana crystal intro.
    protected void NextPhase1()
    {
        Debug.Log("NextPhase1");
        // currPhase starts at -1, so the first call runs case 0.
        currPhase++;

        float waitTime = -1;
        bool canTap = false;
        bool done = false;
        switch (currPhase)
        {
            case 0:
                // Wait start.
                waitTime = 10f;
                break;
            case 1:
                // The advisor appears. (1C)
                AnimPlay(advisorAnim, true);
                waitTime = 1f;
                break;
            case 2:
                // T - Okay, listen well. As you can see... (1D)
                canTap = true;
                break;
            case 3:
                // T - That's what I'm about to activate. (1F)
                canTap = true;
                mainAnim.TriggerStart();
                break;
            case 4:
                mainAnim.TriggerStart();
                canTap = true;
                break;
            case 5:
                //  - Now, listen closely to the following instructions. (1H)
                FadeOutDBC(advisorBubble);
                AnimPlay(advisorAnim, false);
                waitTime = 1f;
                mainAnim.TriggerStart();
                break;
            default:
                // End, next segment.
                currSegment++;
                // Reset to -1 so the next segment's first call lands on its case 0.
                currPhase = -1;
                done = true;

                // Goes straight on to the next segment's first step without waiting a frame.
                NextPhase();
                break;
        }
        if (!done)
        {
            // Pre-wait Processing
            if (waitTime >= 0)
            {
                updateWaitTime = UpdateNextPhaseTimer;
                timer = waitTime;
            }
            canTapNext = canTap;
            if (canTap)
            {
                tapTimer = tapTimerMax;
            }
            // Reports the step after currSegment and currPhase hold their final values.
            TrialManagerAnalyticsInterface.TutorialIntroPhase(currSegment, currPhase);
        }
    }
    // 2. Mana stuff
    // Tap to start the intro thingy.
    protected void NextPhase2()
    {
        currPhase++;

        float waitTime = -1;
        bool canTap = false;
        bool done = false;
        switch (currPhase)
        {
            case 0:
                // 1I.           
                // Change the advisor's animation.
                canTap = true;
                break;
            case 1:
                // T - Ah... Notice the sudden appearance of a few magic crystals? 
                //  - That's your mana reservoir right there. 
                //  - In order to unleash skills, you must place mana on these cards to enchant it. 
                //  - You will also need mana to summon Servants, which act as the play pieces of the game. 
                //  - We will see how these different cards work later, but remember this - 
                //    - when you see magic crystals , that's where you find your mana.
                mainAnim.TriggerStart();
                waitTime = 1f;
                break;
            case 2:
                // 1J
                // T - I'll show you your full mana reservoir in your mindset later... 
                //  - For now, this will do.
                waitTime = 0.1f;
                break;
            case 3:
                AnimPlay(advisorAnim, true);

                magicSensorInstructionsAnim.BoolPlayTrue(string.Empty);              
                // This step only moves on when the instructions' OK button is tapped.
                phase1TapOkInstructions.AddOnTap(NextPhase);
                break;
            case 4:
                phase1TapOkInstructions.ClearOnTap();
                SoundManager.PlayAudio(okSound, false);

                magicSensorInstructionsAnim.BoolPlayFalse(string.Empty);
                waitTime = 1f;
                break;
            case 5:
                // 1J
                // T - Let us go through the steps one by one. (1K)
                mainAnim.TriggerStart();
                canTap = true;
                break;
            case 6:
                // T - Here, the weapon is the form of struggle. 
                //  - It was once used to defend this land from foreign invaders, 
                //    - thus the spear is now a symbol of courage. (1M)
                mainAnim.TriggerStart();
                canTap = true;
                break;
            case 7:
                // Here, the sun is the symbol of life and life-source. 
                // It represents the physical energy of man. 
                // As such, the wisdom card represents bodily strength, endurance, and health.
                // We will see how these different play later, but remember this - 
                // these magic crystal cards are how you gain mana.
                mainAnim.TriggerStart();
                canTap = true;
                break;
            case 8:
                // 1n
                mainAnim.TriggerStart();
                waitTime = 0.1f;                
                break;
            default:
                // End, next segment.
                currSegment++;
                currPhase = -1;
                done = true;

                NextPhase();
                break;
        }
        if (!done)
        {
            // Pre-wait Processing
            if (waitTime >= 0)
            {
                updateWaitTime = UpdateNextPhaseTimer;
                timer = waitTime;
            }
            canTapNext = canTap;
            if (canTap)
            {
                tapTimer = tapTimerMax;
            }
            TrialManagerAnalyticsInterface.TutorialIntroPhase(currSegment, currPhase);
        }
    }
    // 3. Sensory EEG - skills
    // tap to start next scene
    protected void NextPhase3()
    {
        currPhase++;

        float waitTime = -1;
        bool canTap = false;
        bool done = false;
        switch (currPhase)
        {
            case 0:
                // 1O
                waitTime = 0.5f;
                break;
            case 1:
                // T - In this world, there exists a connection between your inner physiology, and these enchanted cards as well. 
                waitTime = 0.1f;
                break;
            case 2:
                canTap = true;               
                break;
            case 3:
                // T - After this, you'll need to use both hands next, in order to operate more skills. 
                // - These skills are the primary way to utilize the mana you've gathered and 
                // To win, you must carefully plan your mana cost across every turn!
                mainAnim.TriggerStart();
                canTap = true;
                break;
            case 4:
                // 1Q
                // 1R
                // T - These skills are the primary way to utilize the mana you've gathered and 
                // strategically place them in your mindset! Like the servants, 
                // they must also be unleashed in your mindset designated positions.
                mainAnim.TriggerStart();
                canTap = true;
                break;
            case 5:
                // 1S               
                mainAnim.TriggerStart();
                waitTime = 1f;
                break;
            case 6:
                // 1T
                // You will learn more about the motions later. Just keep in mind that 
                // there's a special connection between your mindset you see, and your body in the real world.
                waitTime = 1f;
                break;
            case 7:
                // 1U
                canTap = true;
                break;
            case 8:
                //T - In this world, your heart and emotions are the force behind everything. 
                mainAnim.TriggerStart();
                canTap = true;
                break;
            case 9:
                // T - As such, there's a special connection between your physiology, represented by your skills, and them as well.
                mainAnim.TriggerStart();
                canTap = true;
                break;
            case 10:
                mainAnim.TriggerStart();
                waitTime = 1f;
                break;
            case 11:
                // Keeps the screen on from here until OnDestroy, because breathing and sensor
                // reading take a while with no touches.
                Screen.sleepTimeout = SleepTimeout.NeverSleep;

                // Starts scanning for the heart-rate sensor ahead of the connect segment.
                hrvReader.OnTapRefresh();
                waitTime = 0.1f;
                connectGlows.BoolPlayTrue(string.Empty);
                break;
            default:
                // End, next segment.
                currSegment++;
                currPhase = -1;
                done = true;

                NextPhase();
                break;
        }
        if (!done)
        {
            // Pre-wait Processing
            if (waitTime >= 0)
            {
                updateWaitTime = UpdateNextPhaseTimer;
                timer = waitTime;
            }
            canTapNext = canTap;
            if (canTap)
            {
                tapTimer = tapTimerMax;
            }
            TrialManagerAnalyticsInterface.TutorialIntroPhase(currSegment, currPhase);
        }
    }
    // 4. Connect physiology input 
    // - do the breathing thing
    // tap to start next scene
    protected void NextPhase4()
    {
        currPhase++;

        float waitTime = -1;
        bool canTap = false;
        bool done = false;
        switch (currPhase)
        {
            case 0:
                // 1V
                // Add a device adding delegate!!
                connectAnim.AddOnDeviceAdd(OnAddedDevice);
                // This just allows you to progress quickly during testing
                if (HRVReader.GetState() == HRVReader.MenuState.CONNECTED)
                {
                    NextPhase();
                    return;
                }
                // OnConnectedHRM removes itself on the first data it gets, so only one sample
                // moves the step on.
                HRVReader.AddOnDataReceivedDel(OnConnectedHRM);
                updateOthers += UpdateWaitShowInstructions;
                break;
            case 1:
                // 1W
                // T - To manipulate your mindset, you need to find the connection.                
                if (connectionResetBtnAnim != null)
                    connectionResetBtnAnim.BoolPlayFalse(string.Empty);

                // Connected now, so further device adds and the instructions OK no longer apply.
                connectAnim.RemoveOnDeviceAdd(OnAddedDevice);
                phase1TapOkInstructions.ClearOnTap();
                magicSensorInstructionsAnim.BoolPlayFalse(string.Empty);

                mainAnim.BoolPlayTrue(string.Empty);
                mainAnim.TriggerStart();                                                                                            
                waitTime = 3.5f;

                connectGlows.BoolPlayTrue("Connected");
                connectGlows.BoolPlayFalse(string.Empty);
                break;
            case 2:
                // 1Y
                // T - Okay. Plug your finger into one of the sockets. 
                canTap = true;
                break;
            case 3:
                // T - Don't worry, it only takes a moment to calibrate, then you'll be synchronized.
                mainAnim.TriggerStart();
                canTap = true;
                connectGlows.gameObject.SetActive(false);
                break;
            case 4:
                // T - By the way, did you know that every individual has a different heart's rhythm?
                mainAnim.TriggerStart();
                canTap = true;
                break;
            case 5:
                // 1b
                // No heartbeats. Instruct player to breathe.
                mainAnim.TriggerStart();
                breatheAnim.BoolPlayTrue(string.Empty);
                // Ends just before the breath does (90% of breatheTime), so the next step lines up
                // with the breath cycle.
                waitTime = breatheTime * 0.9f;

                heartbeatGraph.RestartToBreatheIn();
                SetBPMAnimSpeed();
                break;
            case 6:
                // See how your heart rhythm rises and goes down as you breathe.
                breatheAnim.BoolPlayFalse(string.Empty);
                waitTime = 5f;
                break;
            case 7:
                mainAnim.TriggerStart();
                canTap = true;
                break;
            case 8:
                // T - Breathing at this rhythm will attune your heart's rhythm. 
                mainAnim.TriggerStart();
                canTap = true;
                break;
            case 9:
                // T - Follow each breath, as indicated by these lines.
                mainAnim.TriggerStart();
                breatheAnim.BoolPlayTrue(string.Empty);
                breathingLine.BoolPlayTrue(string.Empty);
                // Picks which breathing-line animation variant plays; case 12 uses 0.
                breathingLine.SetIntParam("BreathNum", 1);

                CotSHeartbeatGraph.SetGraphVibrate(true);

                heartbeatGraph.RestartToBreatheIn();
                waitTime = breatheTime * 0.9f;
                SetBPMAnimSpeed();
                break;
            case 10:
                breatheAnim.BoolPlayFalse(string.Empty);
                breathingLine.BoolPlayFalse(string.Empty);
                CotSHeartbeatGraph.SetGraphVibrate(false);

                mainAnim.TriggerStart();
                canTap = true;
                break;
            case 11:
                // 1c
                mainAnim.TriggerStart();
                canTap = true;
                break;
            case 12:
                // 1d
                mainAnim.TriggerStart();

                breatheAnim.BoolPlayTrue(string.Empty);
                heartbeatGraph.RestartToBreatheIn();

                breathingLine.BoolPlayTrue(string.Empty);
                breathingLine.SetIntParam("BreathNum", 0);

                CotSHeartbeatGraph.SetGraphVibrate(true);

                FadeOutDBC(advisorBubble);

                waitTime = 1f;
                break;
            case 13:
                // 1e
                // Gather mana until enough has been accumulated.
                manaAccumulator.onManaChange += OnManaChange;
                manaAccumulator.StartGatherMana();

                updateOthers += UpdateAccumMana;
                break;
            case 14:
                // Done
                updateOthers -= UpdateAccumMana;
                // Waits until the current breath ends and then 1.1 more breaths. Example:
                // breatheTime 10, accumTime 23 gives 10 - 3 + 11 = 18 s.
                waitTime = breatheTime - (accumTime % breatheTime) + breatheTime * 1.1f;
                break;
            case 15:
                // Wait for next in sequence
                waitTime = breatheTime * 0.9f;
                breatheAnim.BoolPlayFalse(string.Empty);
                breathingLine.BoolPlayFalse(string.Empty);
                CotSHeartbeatGraph.SetGraphVibrate(false);
                break;
            case 16:
                // Shake shake
                mainAnim.TriggerStart();
                waitTime = 1f;
                break;
            case 17:
                // 1f
                canTap = true;
                break;
            case 18:
                // 1g
                mainAnim.TriggerStart();
                waitTime = 4.2f;
                break;
            default:
                // End, next segment.
                currSegment++;
                currPhase = -1;
                done = true;

                NextPhase();
                break;
        }
        if (!done)
        {
            // Pre-wait Processing
            if (waitTime >= 0)
            {
                updateWaitTime = UpdateNextPhaseTimer;
                timer = waitTime;
            }
            canTapNext = canTap;
            if (canTap)
            {
                tapTimer = tapTimerMax;
            }
            TrialManagerAnalyticsInterface.TutorialIntroPhase(currSegment, currPhase);
        }
    }
    protected void NextPhase5()
    {
        currPhase++;

        float waitTime = -1;
        bool canTap = false;
        bool done = false;
        switch (currPhase)
        {
            case 0:
                // 1h 
                if (heartbeatGraph != null)
                    heartbeatGraph.playSound = false;
                tribeSelect.ShowMenu();
                tribeSelect.canTap = false;
                waitTime = 2.5f;

                // Taps on the background go to OnTapFloor while the region menu is open.
                tribeSelect.bgTSB.AddOnTap(OnTapFloor);
                break;
            case 1:
                // 1i

                // T - We can sympathize with the hearts of now long past regions in this world...
                // - and this influences how we summon the skills we find here.
                tribeSelectDialog.TriggerStart();
                waitTime = 6.0f;
                canTap = true;
                break;
            case 2:
                // 1j
                // T - So let's find another home for you to use.
                tribeSelectDialog.TriggerStart();
                waitTime = 6.0f;
                canTap = true;
                break;
            case 3:
                // 1k
                tribeSelectDialog.TriggerStart();
                // Closing the region menu moves to the next step.
                tribeSelect.AddOnCloseDel(NextPhase);

                tribeSelect.canTap = true;
                // Picks a region ahead of time so the menu opens on that choice.
                tribeSelect.OnTapTribe("JOY");
                break;
            case 4:
                // 1l
                CotSTutorialPanel.SetAvatarId(PlayerMetaData.GetCurrAvatarId());
                CotSTutorialPanel.DoneIntroTutorial();

                // done, go to tut menu
                SceneLoader.LoadScene("TutorialMenu", true, 0);
                break;
            default:
                // End, next segment.
                currSegment++;
                currPhase = -1;
                done = true;

                NextPhase();
                break;
        }
        if (!done)
        {
            // Pre-wait Processing
            if (waitTime >= 0)
            {
                updateWaitTime = UpdateNextPhaseTimer;
                timer = waitTime;
            }
            canTapNext = canTap;
            if (canTap)
            {
                tapTimer = tapTimerMax;
            }
            TrialManagerAnalyticsInterface.TutorialIntroPhase(currSegment, currPhase);
        }
    }


    /// <summary>
    /// Fires on the first sensor data and unhooks itself, so later samples cannot skip more steps.
    /// </summary>
    protected void OnConnectedHRM(HeartRate_Measurement param)
    {
        HRVReader.RemoveOnDataReceivedDel(OnConnectedHRM);
        NextPhase();
    }

    /// <summary>
    /// Moves on once the accumulator reaches 1 mana; the handler unhooks first so that level is
    /// only acted on once.
    /// </summary>
    protected void OnManaChange()
    {
        // We can proceed if ARBITRARY number reached
        if (manaAccumulator.GetCurrMana() < 1.0f)
        {
            return;
        }

        manaAccumulator.onManaChange -= OnManaChange;
        NextPhase();
    }

    protected void OnScanTimeout()
    {
        // Post-decrement: with rescanTimes at 1 this rescans for the values 1 and 0, so two
        // rescans happen before it goes negative.
        if (rescanTimes-- >= 0)
        {
            if (hrvReader != null)
                hrvReader.OnTapRefresh();
        }
    }

    /// <summary>
    /// Added to updateOthers; counts down, then shows the sensor instructions once if too few
    /// devices are found.
    /// </summary>
    protected void UpdateWaitShowInstructions()
    {
        showInstructionsTimer -= Time.deltaTime;
        if (showInstructionsTimer > 0)
        {
            return;
        }

        updateOthers -= UpdateWaitShowInstructions;

        // School tablets use a lower device threshold
        int connectThresh = 1;
        // With a threshold of 0 on school tablets, one sensor is enough to hide the instructions;
        // elsewhere two are needed.
        if (PlayerMetaData.GetIsSchoolTablet())
        {
            connectThresh = 0;
        }

        if (connectAnim.GetDeviceNum() <= connectThresh)
        {
            magicSensorInstructionsAnim.BoolPlayTrue(string.Empty);
            phase1TapOkInstructions.AddOnTap(TapOkInstructions);
        }        
    }

    protected void UpdateAccumMana()
    {
        accumTime += Time.deltaTime;
    }

    protected void TapOkInstructions()
    {
        SoundManager.PlayAudio(okSound, false);

        // Starts the 15 s wait again, so the instructions come back while no sensor connects.
        updateOthers += UpdateWaitShowInstructions;
        showInstructionsTimer = 15f;

        magicSensorInstructionsAnim.BoolPlayFalse(string.Empty);

        // Rescan again once the previous rescans are used up.
        // However, if we are connected, we stop
        if (rescanTimes < 0 && hrvReader != null
            && !connectAnim.GetIsConnected())
        {
            hrvReader.OnTapRefresh();
            // Gives the automatic rescans back after this manual one.
            rescanTimes = 1;
        }

        if (connectionResetBtnAnim != null)
            connectionResetBtnAnim.BoolPlayTrue(string.Empty);
    }

    protected void SetBPMAnimSpeed()
    {
        if (Debug.isDebugBuild)
            Debug.Log("GlobalConsts.BPM " + GlobalConsts.BPM);

        if (breathingLine != null)
            breathingLine.SetSpeed(GlobalConsts.BPM / 6f);

        if (breatheAnim != null)
            breatheAnim.SetSpeed(GlobalConsts.BPM / 6f);
    }

    protected void OnAddedDevice()
    {
        connectGlows.BoolPlayTrue("Multiple");

        // We don't need to add more sensors on school tablets
        if (PlayerMetaData.GetIsSchoolTablet())
        {
            magicSensorInstructionsAnim.BoolPlayFalse(string.Empty);
        }
    }

}
