/*
 * Runs BreathController's breathing cycle on its timers and steps an ordered list of game modules
 * through it. Start wires the touch callbacks and calls StartGame, which fills the per-state
 * delegate tables in a fixed order. InitDefaultDelegates assigns the base handlers,
 * InitExInputDelegates can make WAITDROP wait for a press, and InitDelegates appends timing and
 * module hooks; the appends must come last or the plain assignments would discard them. Each phase
 * start updates the breath indicator and passes matching begin and update calls to every active
 * module. Module hand-over happens at START and LOWHOLD.
 */
using UnityEngine;
using System.Collections.Generic;

// <summary>
/// Controls the breath controller, this one automatically advances the breath
/// </summary>
public class AutoBreather : BreathController
{

    /// <summary>
    /// The touch controller, who makes the delegate calls
    /// </summary>
    public PlayerTouchController touchController;

    /// <summary>
    /// Modules are played in array order. The first is activated in StartGame, and each later one
    /// only when the one before it reports completion at the start of a LOWHOLD phase.
    /// </summary>
    public ModuleBase[] gameModules;


    /// <summary>
    /// The player boat
    /// </summary>
    public GameObject playerBoat;

    /// <summary>
    /// The start position of the boat
    /// </summary>
    protected Vector3 boatStartPos;

    /// <summary>
    /// The boat top screen y.
    /// </summary>
    protected float boatTopScreenY = 9.0f;

    /// <summary>
    /// The breath indicator.
    /// </summary>
    public BreathIndicator breathIndicator;

    /// <summary>
    /// Optional; faded out at each START phase and faded back in at each RISE phase.
    /// </summary>
    public FadeMeInOut BIBG;

    /// <summary>
    /// Breaths per minute used to derive the calibrated time. Start and every START phase replace
    /// it with GlobalConsts.BPM, so the inspector value matters only before the first of those.
    /// </summary>
    public float BPM = 7;

    /// <summary>
    /// Modules that receive the per-phase callbacks. A new module is added at LOWHOLD while its
    /// predecessor stays until a later START check removes it, so two can be active at once.
    /// </summary>
    protected List<ModuleBase> activeModules;

    /// <summary>
    /// Index into gameModules of the newest activated module; stays -1 when there are no modules.
    /// </summary>
    protected int currModuleIdx = -1;

    protected float currentPlayTime;

    protected bool canInteract;

    /// <summary>
    /// Counts entries into HOLD; incremented in OnHoldStart.
    /// </summary>
    protected int timesPressed;

    /// <summary>
    /// Set once the last module has completed; read at the next START phase to call OnEndGame.
    /// </summary>
    protected bool modulesCompleted = false;

    public float inhaleDuration;

    /// <summary>
    /// When true, StartGame also runs InitExInputDelegates, so the cycle stops in WAITDROP until a
    /// press or pan arrives.
    /// </summary>
    public bool hasInputExhale = false;

    /// <summary>
    /// Raises the release player event.
    /// </summary>
    public void OnReleasePlayer()
    {
        // Release is honored only while gameState equals inputPanState. It replaces the running
        // phase method, so the new phase initializes itself on the next frame.
        if (!ValidPanState()) return;

        updateDelegate = release2Delegate;
    }

    /// <summary>
    /// Raises the press player event.
    /// </summary>
    public void OnPressPlayer()
    {
        // Press, also routed here from pan, is honored only while gameState equals
        // inputPressState. With the default tables that state is READY, which the cycle leaves on
        // the first UpdateStart frame and which only RestartBreath or Reset set again.
        if (!ValidPressState()) return;

        updateDelegate = press2Delegate;
    }

    /// <summary>
    /// Restarts the breath.
    /// </summary>
    public void RestartBreath()
    {
        // READY differs from START, so UpdateStart's entry block runs on the next frame and fires
        // the START delegates again; the delegate tables and modules are left as they are.
        gameState = GameStates.READY;
        breathIndicator.Reset();
        updateDelegate = UpdateStart;
    }

    /// <summary>
    /// Starts the game.
    /// </summary>
    public void StartGame()
    {
        // Keeps the device screen from dimming during the session.
        Screen.sleepTimeout = SleepTimeout.NeverSleep;

        gameState = GameStates.READY;

        InitDefaultDelegates();

        if(hasInputExhale) InitExInputDelegates();

        InitDelegates();

        // Phase lengths then come from BreathingCalculator rather than from the measured
        // pressTime.
        useCalibratedTime = true;

        breathIndicator.Reset();

        updateDelegate = UpdateStart;

        canInteract = true;

        if(activeModules == null) activeModules = new List<ModuleBase>();

        foreach(ModuleBase module in gameModules)
        {
            module.Init(this);
        }

        // With no modules currModuleIdx stays -1, and the first LOWHOLD check sets
        // modulesCompleted.
        if (gameModules.Length > 0)
        {
            currModuleIdx = 0;
            gameModules[currModuleIdx].FirstActivate();
            // Clears modules left over from an earlier StartGame so only the first module is
            // active again.
            if (activeModules == null) activeModules = new List<ModuleBase>();
            else activeModules.Clear();
            activeModules.Add(gameModules[currModuleIdx]);
        }

        // Runs every frame, even while paused, and publishes the current state name for logging.
        updateDelegateNonState += UpdateDataLoggingStatus;

    }

    protected void UpdateDataLoggingStatus()
    {
        CachedDataLogging.SetEventDict("BreathStatus", this.gameState.ToString());
    }

    protected void InitExInputDelegates()
    {
        // WaitPlayerInput always returns false, so WAITDROP ends only when a press swaps
        // updateDelegate to UpdateDrop.
        stateCheckEndDelegates[(int)GameStates.WAITDROP] = WaitPlayerInput;

        // Press is accepted in WAITDROP and release in READY; both lead to UpdateDrop.
        inputPressState = GameStates.WAITDROP;
        inputPanState = GameStates.READY;

        press2Delegate = UpdateDrop;
        release2Delegate = UpdateDrop;

        releaseFail2Delegate = UpdateWaitDrop;
        
    }

    protected void InitDelegates()
    {
        // pressTime is zeroed at RISE start and grows by frame time during RISE, so it ends up
        // holding the measured rise length used by the pressTime-based timings.
        AddDelegateToStateStart(GameStates.RISE, ResetPressTime);
        AddDelegateToStateUpdate(GameStates.RISE, IncrementPressTime);

        // Module hooks are appended after the default start handlers, so OnStartPhase, OnRiseStart
        // and the others run before the modules hear of the phase.
        AddDelegateToStateStart(GameStates.START, ModulesPhaseStart);
        AddDelegateToStateUpdate(GameStates.START, ModuleStartChecks);
        AddDelegateToStateUpdate(GameStates.START, ModulesPhaseUpdate);

        AddDelegateToStateStart(GameStates.RISE, ModulesPhaseStart);
        AddDelegateToStateUpdate(GameStates.RISE, ModulesPhaseUpdate);

        AddDelegateToStateStart(GameStates.HOLD, ModulesPhaseStart);
        AddDelegateToStateUpdate(GameStates.HOLD, ModulesPhaseUpdate);

        AddDelegateToStateStart(GameStates.DROP, ModulesPhaseStart);
        AddDelegateToStateUpdate(GameStates.DROP, ModulesPhaseUpdate);

        AddDelegateToStateStart(GameStates.LOWHOLD, ModulesPhaseStart);
        // Runs after ModulesPhaseStart, so a module added here has missed that round of
        // OnLowHoldBegin and is given it directly in ModuleLowHoldChecks.
        AddDelegateToStateStart(GameStates.LOWHOLD, ModuleLowHoldChecks);
        AddDelegateToStateUpdate(GameStates.LOWHOLD, ModulesPhaseUpdate);

    }

    protected void InitDefaultDelegates()
    {

        // Both input states are READY, so with these defaults the cycle advances on its timers
        // alone once it has left READY.
        inputPressState = GameStates.READY;
        inputPanState = GameStates.READY;

        press2Delegate = UpdateRise;
        release2Delegate = UpdateHold;

        int idx;

        // state start delegates

        idx = (int)GameStates.START;
        // Plain assignments replace whatever the slots held, so calling this again discards the
        // hooks that InitDelegates appended earlier.
        stateStartDelegates[idx] = OnStartPhase;

        idx = (int)GameStates.RISE;
        stateStartDelegates[idx] = OnRiseStart;

        idx = (int)GameStates.HOLD;
        stateStartDelegates[idx] = OnHoldStart;

        idx = (int)GameStates.DROP;
        stateStartDelegates[idx] = OnDropStart;

        idx = (int)GameStates.LOWHOLD;
        stateStartDelegates[idx] = OnLowHoldStart;

        idx = (int)GameStates.START;
        // Every timed phase ends when its countdown reaches zero; ROUTEMODE gets no end check and
        // so never ends by itself.
        stateCheckEndDelegates[idx] = CheckTimer;

        idx = (int)GameStates.RISE;
        stateCheckEndDelegates[idx] = CheckTimer;

        idx = (int)GameStates.HOLD;
        stateCheckEndDelegates[idx] = CheckTimer;

        idx = (int)GameStates.WAITDROP;
        stateCheckEndDelegates[idx] = CheckTimer;

        idx = (int)GameStates.DROP;
        stateCheckEndDelegates[idx] = CheckTimer;

        idx = (int)GameStates.LOWHOLD;
        stateCheckEndDelegates[idx] = CheckTimer;

        idx = (int)GameStates.ROUTEMODE;
        stateCheckEndDelegates[idx] = null;

        idx = (int) GameStates.START;
        stateUpdateDelegates[idx] = null;

        idx = (int)GameStates.RISE;
        stateUpdateDelegates[idx] = null;

        idx = (int)GameStates.HOLD;
        stateUpdateDelegates[idx] = null;

        idx = (int)GameStates.DROP;
        stateUpdateDelegates[idx] = null;

        idx = (int)GameStates.LOWHOLD;
        stateUpdateDelegates[idx] = null;

        idx = (int)GameStates.ROUTEMODE;
        stateUpdateDelegates[idx] = null;

    }


    /// <summary>
    /// Start this instance.
    /// </summary>
    void Start()
    {

        // Press and pan both go to OnPressPlayer. Without a touch controller the cycle still runs
        // on its timers.
        if (touchController != null)
        {
            touchController.AddPressDelegate(OnPressPlayer);
            touchController.AddPanDelegate(OnPressPlayer);

            touchController.AddReleaseDelegate(OnReleasePlayer);
        }

        StartGame();

        if (playerBoat != null)
        {
            // Reference point for the y interpolation in the boat movement methods.
            boatStartPos = playerBoat.transform.position;
        }

        BPM = GlobalConsts.BPM;
    }


    protected void OnEndGame()
    {
    }

    protected void OnStartPhase()
    {
        if (BIBG != null)
        {
            BIBG.FadeOut(0.5f, true);
        }

        // modulesCompleted is set during LOWHOLD, so the end is handled at the START that follows.
        if (modulesCompleted)
        {
            OnEndGame();
        }

        BPM = GlobalConsts.BPM;

        // Passes one breath period divided by the sum of the phase weights, with inhale weighted
        // 1. Example: BPM 7 with the default fractions gives 60 / 7 / (1 + 1.333 + 0.333 + 0.667)
        // ≈ 8.571 / 3.333 ≈ 2.57.
        BreathingCalculator.SetCalibratedTime(60.0f / BPM / (1 + dropTimeFraction + holdTimeFraction + lowHoldTimeFraction));
    }

    protected void OnRiseStart()
    {
        // The animation gets the same inhale duration that UpdateRise uses for its countdown.
        breathIndicator.StartRiseAnim(BreathingCalculator.GetInhaleDuration());

        if (BIBG != null)
        {
            BIBG.FadeIn(0.5f);
        }

    }

    protected void OnHoldStart()
    {
        ++timesPressed;
        // timer already holds the full HOLD length because UpdateHold sets it before firing start
        // delegates.
        breathIndicator.StartHold(timer);

    }

    protected void OnDropStart()
    {
        // Gets the full DROP length for the same reason.
        breathIndicator.StartDrop(timer);
    }

    protected void OnLowHoldStart()
    {

        breathIndicator.StartLowHold(timer);

    }

    protected void UpdatePlayTime()
    {
        // Play time counts only while the phase has time left, so the single START frame and any
        // overrun below zero are excluded.
        if (timer > 0.0f)
        {
            currentPlayTime += Time.deltaTime;
        }
    }



    #region ModuleIntegration


    protected void ModuleStartChecks()
    {
        // Completed modules are gathered first and removed after the loop, because removing from a
        // List while enumerating it throws.
        List<ModuleBase> completedModules = null;

        foreach (ModuleBase module in activeModules)
        {
            // A module leaves only if it is completed and TryDeactivate agrees; otherwise it stays
            // active and is checked again on the next START frame.
            if (module.IsCompleted() && module.TryDeactivate())
            {

                if (completedModules == null) completedModules = new List<ModuleBase>();
                completedModules.Add(module);
            }
        }

        if(completedModules != null)
        {
            foreach(ModuleBase module in completedModules)
            {
                activeModules.Remove(module);
            }
        }
    }

    protected void ModuleLowHoldChecks()
    {
        // Waits until the newest module completes. With index -1 (no modules) it goes on to the
        // end check.
        if (currModuleIdx >= 0 && !gameModules[currModuleIdx].IsCompleted()) return;

        // Example: with 3 modules and currModuleIdx 2, 3 <= 3 marks everything done instead of
        // indexing past the array.
        if(gameModules.Length <= (currModuleIdx + 1))
        {
            modulesCompleted = true;
            return;
        }


        ++currModuleIdx;
        activeModules.Add(gameModules[currModuleIdx]);
        gameModules[currModuleIdx].FirstActivate();


        gameModules[currModuleIdx].OnLowHoldBegin();

    }

    protected void ModulesPhaseStart()
    {
        
        // Each active module gets the begin call for the state just entered; READY, WAITDROP and
        // ROUTEMODE have no module callback.
        foreach (ModuleBase module in activeModules)
        {
            switch (gameState)
            {
                case (GameStates.START):
                    module.OnStartBegin();
                    break;
                case (GameStates.RISE):
                    module.OnRiseBegin();
                    break;
                case (GameStates.HOLD):
                    module.OnHoldBegin();
                    break;
                case (GameStates.DROP):
                    module.OnDropBegin();
                    break;
                case (GameStates.LOWHOLD):
                    module.OnLowHoldBegin();
                    break;
            }
        }
    }

    protected void ModulesPhaseUpdate()
    {
        
        foreach (ModuleBase module in activeModules)
        {
            switch (gameState)
            {
                case (GameStates.START):
                    module.OnStartUpdate();
                    break;
                case (GameStates.RISE):
                    module.OnRiseUpdate();
                    break;
                case (GameStates.HOLD):
                    module.OnHoldUpdate();
                    break;
                case (GameStates.DROP):
                    module.OnDropUpdate();
                    break;
                case (GameStates.LOWHOLD):
                    module.OnLowHoldUpdate();
                    break;
            }
        }
    }

    /// <summary>
    /// True only when every active module accepts the release; an empty list gives true.
    /// </summary>
    protected bool ModuleIsValidRelease()
    {
        foreach (ModuleBase module in activeModules)
        {
            if (!module.IsValidRelease()) return false;
        }

        return true;
    }

    #endregion ModuleIntegration

    #region BoatMovements

    protected void UpdateBoatExhalePos()
    {

        // (startTime - timer) / startTime is the elapsed share of the phase, and Mathf.Lerp clamps
        // it to 0..1, so an overrun leaves the boat at the target. Example: startTime 2 and timer
        // 0.5 give 0.75.
        if (playerBoat == null) return;

        Vector3 currPos = playerBoat.transform.position;

        // x is lerped from its current value each frame, so it closes on 0 faster than linearly
        // and sits at 0 once the share reaches 1.
        currPos.x = Mathf.Lerp(currPos.x, 0.0f, (startTime - timer) / startTime);

        // y is lerped from the recorded start y, so it moves linearly toward boatTopScreenY.
        currPos.y = Mathf.Lerp(boatStartPos.y, boatTopScreenY, (startTime - timer) / startTime);

        playerBoat.transform.position = currPos;
    }

    
    protected void UpdateBoatInhalePos()
    {

        // Applies the same interpolation as UpdateBoatExhalePos.
        if (playerBoat == null) return;

        Vector3 currPos = playerBoat.transform.position;

        currPos.x = Mathf.Lerp(currPos.x, 0.0f, (startTime - timer) / startTime);

        currPos.y = Mathf.Lerp(boatStartPos.y, boatTopScreenY, (startTime - timer) / startTime);

        playerBoat.transform.position = currPos;

    }

    #endregion BoatMovements
}
