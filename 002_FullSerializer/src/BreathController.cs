/*
 * Runs a breathing cycle as a per-frame state machine. Update calls updateDelegate, one of the
 * Update* phase methods, and a phase hands over by replacing that delegate, so the next phase
 * initializes itself on the following frame. The cycle runs START, RISE, HOLD, WAITDROP, DROP,
 * LOWHOLD and back to START. On entering a phase, the method sets its countdown from
 * BreathingCalculator's inhale duration or from pressTime and fires that state's start delegates.
 * Each frame it then counts down, runs the update delegates and asks the end check whether to move
 * on. A static instance lets outside code poll the timer and state.
 */
using UnityEngine;

/// <summary>
/// Breath controller.
/// </summary>
public class BreathController : MonoBehaviour
{
    #region IOS_INTEGRATION
    /// <summary>
    /// Set to the most recent instance in Awake and cleared in OnDestroy only if it still points to
    /// that instance; the static getters fall back to defaults when it is null.
    /// </summary>
    public static BreathController breathController;
    #endregion

    public delegate void DelegateVoid();

    /// <summary>
    /// Game state enumerator
    /// </summary>
    public enum GameStates
    {
        /// <summary>
        /// The values double as indices into the delegate tables, which Awake sizes to 8, so adding
        /// a state needs larger tables.
        /// </summary>
        READY = 0,
        START = 1,
        RISE = 2,
        HOLD = 3,
        WAITDROP = 4,
        DROP = 5,
        LOWHOLD = 6,
        ROUTEMODE = 7
    };

    public delegate bool DelegateBool();

    public int breathRating;

    /// <summary>
    /// Measured press length. It sets phase lengths when useCalibratedTime is false and feeds the
    /// low-hold length in both modes.
    /// </summary>
    protected float pressTime;
    /// <summary>
    /// Countdown of the current phase. It goes negative once the phase overruns and stops
    /// decreasing at its first value at or below -2.
    /// </summary>
    protected float timer;
    /// <summary>
    /// Full length of the current phase; the denominator for fraction-of-phase values.
    /// </summary>
    protected float startTime;
    protected GameStates gameState;


    /// <summary>
    /// Phase lengths as multiples of the inhale duration: with a 3 s inhale, hold is about 1 s and
    /// drop about 4 s.
    /// </summary>
    public float holdTimeFraction = 0.333f;
    public float dropTimeFraction = 1.333f;
    public float lowHoldTimeFraction = 0.667f;

    /// <summary>
    /// Delegate which controls the breath state
    /// </summary>
    protected DelegateVoid updateDelegate;

    /// <summary>
    /// Delegate, runs every update
    /// </summary>
    protected DelegateVoid updateDelegateNonState;

    /// <summary>
    /// The state start delegates.
    /// </summary>
    protected DelegateVoid[] stateStartDelegates;

    /// <summary>
    /// Per-state delegates run every frame of that state, after the countdown step and before the
    /// end check.
    /// </summary>
    protected DelegateVoid[] stateUpdateDelegates;

    // checking if the player's state is allowed
    protected GameStates inputPressState;
    /// <summary>
    /// Phase method installed when a press arrives while gameState equals inputPressState.
    /// </summary>
    protected DelegateVoid press2Delegate;

    protected GameStates inputPanState;
    /// <summary>
    /// Release counterpart, gated by inputPanState.
    /// </summary>
    protected DelegateVoid release2Delegate;
    protected DelegateVoid releaseFail2Delegate;

    /// <summary>
    /// Per-state end checks; a true result switches to the next phase.
    /// </summary>
    protected DelegateBool[] stateCheckEndDelegates;

    protected bool useCalibratedTime = true;


    /// <summary>
    /// Consulted on entering RISE, HOLD, DROP and LOWHOLD. When it returns true, the phase skips
    /// its timer setup and start delegates and switches to returnToPrevDel. gameState has already
    /// changed by then, so with a null returnToPrevDel the next frame skips the entry block and
    /// keeps the old timer.
    /// </summary>
    protected DelegateBool checkReturnToPrev;
    protected DelegateVoid returnToPrevDel;


    #region IOS_INTEGRATION
    public static float S_GetTimer()
    {
        // -1 signals that no controller exists.
        if (breathController == null)
            return -1.0f;

        return breathController.GetTimer();
    }

    public static float S_GetFracTime()
    {
        if (breathController == null)
            return 0.0f;

        // This is the remaining fraction of the current phase. WAITDROP's startTime is set to a
        // small positive value; a zero startTime (START, or before any state) returns 0.
        if (breathController.startTime == 0.0f)
            return 0.0f;

        return breathController.GetTimer() / breathController.startTime;
    }

    public static GameStates S_GetState()
    {
        // START is reported when no controller exists.
        if (breathController == null)
            return GameStates.START;

        return breathController.gameState;
    }
    #endregion IOS_INTEGRATION

    public bool ValidPressState()
    {
        return (inputPressState == gameState);
    }

    public bool ValidPanState()
    {
        return (inputPanState == gameState);
    }


    /// <summary>
    /// Gets the timer.
    /// </summary>
    /// <returns>The timer.</returns>
    public float GetTimer()
    {
        return timer;
    }
    
    /// <summary>
    /// Gets the press time.
    /// </summary>
    /// <returns>The press time.</returns>
    public float GetPressTime()
    {
        return pressTime;
    }

    /// <summary>
    /// Gets the drop time.
    /// </summary>
    /// <returns>The drop time.</returns>
    public float DropTime()
    {
        // Mirrors the DROP length set in UpdateDrop. Example: a 2.57 s inhale gives 2.57 × 1.333 ≈
        // 3.43 s.
        if (useCalibratedTime)
        {
            return BreathingCalculator.GetInhaleDuration() * dropTimeFraction;
        }
        else
        {
            return pressTime * dropTimeFraction;
        }
    }

    public float LowHoldTime()
    {
        if (useCalibratedTime)
        {
            // Mirrors UpdateLowHold, with pressTime divided by dropTimeFraction. Example:
            // pressTime 2.57 gives 0.667 × 2.57 / 1.333 ≈ 1.29 s.
            return lowHoldTimeFraction * (pressTime / dropTimeFraction);
        }
        else
        {
            return pressTime * lowHoldTimeFraction;
        }
    }

    /// <summary>
    /// Gets the current state.
    /// </summary>
    /// <returns>The state.</returns>
    public GameStates State()
    {
        return gameState;
    }

    public void AddDelegateToState(GameStates state, DelegateVoid del)
    {
        if (stateStartDelegates.Length <= (int)state)
        {
            Debug.LogError("invalid state " + state);
            return;
        }

        // Appends to the state's start delegates; multicast members run in the order they were
        // added.
        if (stateStartDelegates[(int)state] == null) stateStartDelegates[(int)state] = del;
        else stateStartDelegates[(int)state] += del;
    }

    public void AddDelegateToStateStart(GameStates state, DelegateVoid[] del, bool reset = false)
    {
        if (stateStartDelegates.Length <= (int)state)
        {
            Debug.LogError("invalid state " + state);
            return;
        }

        // reset clears the state's start delegates before each array element is appended in order.
        if (reset)
        {
            stateStartDelegates[(int)state] = null;
        }

        foreach (DelegateVoid d in del)
        {
            if (stateStartDelegates[(int)state] == null) stateStartDelegates[(int)state] = d;
            else stateStartDelegates[(int)state] += d;
        }
    }

    public void AddDelegateToStateStart(GameStates state, DelegateVoid del)
    {
        if (stateStartDelegates.Length <= (int)state)
        {
            Debug.LogError("invalid state " + state);
            return;
        }

        if (stateStartDelegates[(int)state] == null) stateStartDelegates[(int)state] = del;
        else stateStartDelegates[(int)state] += del;
    }

    public void AddDelegateToStateUpdate(GameStates state, DelegateVoid del)
    {
        if (stateUpdateDelegates.Length <= (int)state)
        {
            Debug.LogError("invalid state " + state);
            return;
        }

        if (stateUpdateDelegates[(int)state] == null) stateUpdateDelegates[(int)state] = del;
        else stateUpdateDelegates[(int)state] += del;
    }

    #region IOS_INTEGRATION
    protected void OnDestroy()
    {
        // Only the registered instance clears the static, so destroying an older instance leaves a
        // newer one in place.
        if (breathController == this)
            breathController = null;
    }
    #endregion IOS_INTEGRATION

    /// 
    /// Unity specific
    /// 

    /// <summary>
    /// Awake this instance.
    /// </summary>
    void Awake()
    {
        // One slot per GameStates value.
        stateStartDelegates = new DelegateVoid[8];
        stateCheckEndDelegates = new DelegateBool[8];
        stateUpdateDelegates = new DelegateVoid[8];

        // Defaults for input gating; subclasses such as AutoBreather overwrite them in their own
        // setup.
        inputPressState = GameStates.START;
        inputPanState = GameStates.RISE;
        press2Delegate = UpdateRise;
        release2Delegate = UpdateHold;
        releaseFail2Delegate = UpdateStart;

        #region IOS_INTEGRATION
        breathController = this;
        #endregion
    }

    /// <summary>
    /// Start this instance.
    /// </summary>
    void Start()
    {

    }

    /// <summary>
    /// Update this instance.
    /// </summary>
    void Update()
    {
        // Pause halts only the phase machine; the non-state delegate keeps running.
        if (updateDelegate != null && !GlobalConsts.gamePause) updateDelegate();

        if (updateDelegateNonState != null) updateDelegateNonState();
    }

    /// <summary>
    /// Raises the state change event.
    /// </summary>
    protected void DoStateDelegate(GameStates state)
    {
        if (stateStartDelegates == null || stateStartDelegates.Length <= (int)state) return;

        if (stateStartDelegates[(int)state] != null) stateStartDelegates[(int)state]();
    }

    protected void DoUpdateStateDelegates(GameStates state)
    {
        if (stateStartDelegates == null || stateUpdateDelegates.Length <= (int)state) return;

        if (stateUpdateDelegates[(int)state] != null) stateUpdateDelegates[(int)state]();
    }

    protected bool DoCheckEndStateDelegates(GameStates state)
    {
        // Returns false when no check is installed, so such a phase never ends by itself.
        if (stateStartDelegates == null || stateCheckEndDelegates.Length <= (int)state) return false;

        if (stateCheckEndDelegates[(int)state] != null) return stateCheckEndDelegates[(int)state]();
        else return false;
    }

    /// <summary>
    /// Updates the start.
    /// </summary>
    protected void UpdateStart()
    {

        if (gameState != GameStates.START)
        {
            gameState = GameStates.START;

            // Start delegates fire before the reset below, so they see the timer left by the
            // previous phase.
            DoStateDelegate(gameState);

            // With timer at 0, the first decrement makes it negative, so with CheckTimer installed
            // START lasts a single frame.
            startTime = timer = 0;

        }

        // Counting stops at or below -2, so a phase held by its end check does not run the timer
        // down without limit.
        if(timer > -2.0f)
        {
            timer -= Time.deltaTime;
        }

        DoUpdateStateDelegates(gameState);

        if (DoCheckEndStateDelegates(gameState))
        {
            // The next phase's entry block runs on the following frame.
            updateDelegate = UpdateRise;
        }
    }

    /// <summary>
    /// Updates the rise.
    /// </summary>
    protected void UpdateRise()
    {

        if(gameState != GameStates.RISE)
        {
            gameState = GameStates.RISE;

            if(checkReturnToPrev != null && checkReturnToPrev())
            {
                if (returnToPrevDel != null) updateDelegate = returnToPrevDel;
                return;
            }

            // Set before the start delegates fire so they can read the full RISE length.
            startTime = timer = BreathingCalculator.GetInhaleDuration();

            DoStateDelegate(gameState);
        }

        if (timer > -2.0f)
        {
            timer -= Time.deltaTime;
        }

        DoUpdateStateDelegates(gameState);

        if (DoCheckEndStateDelegates(gameState))
        {
            updateDelegate = UpdateHold;
        }
    }

    /// <summary>
    /// Updates the hold.
    /// </summary>
    protected void UpdateHold()
    {

        if (gameState != GameStates.HOLD)
        {
            gameState = GameStates.HOLD;

            if (checkReturnToPrev != null && checkReturnToPrev())
            {
                if (returnToPrevDel != null) updateDelegate = returnToPrevDel;
                return;
            }

            if (useCalibratedTime)
            {
                startTime = timer = BreathingCalculator.GetInhaleDuration() * holdTimeFraction;
            }
            else
            {
                startTime = timer = pressTime * holdTimeFraction;
            }

            DoStateDelegate(gameState);
        }

        if (timer > -2.0f)
        {
            timer -= Time.deltaTime;
        }

        DoUpdateStateDelegates(gameState);

        if (DoCheckEndStateDelegates(gameState))
        {
            updateDelegate = UpdateWaitDrop;
        }

    }

    /// <summary>
    /// Updates the hold waiting drop.
    /// </summary>
    protected void UpdateWaitDrop()
    {

        if (gameState != GameStates.WAITDROP)
        {
            gameState = GameStates.WAITDROP;

            DoStateDelegate(gameState);

            // A zero countdown means that, with CheckTimer installed, WAITDROP ends on its first
            // frame.
            startTime = timer = 0.0f;
            startTime = 0.00001f;
        }

        if (timer > -2.0f)
        {
            timer -= Time.deltaTime;
        }

        DoUpdateStateDelegates(gameState);

        if (DoCheckEndStateDelegates(gameState))
        {
            updateDelegate = UpdateDrop;
        }
    }

    /// <summary>
    /// Updates the drop.
    /// </summary>
    protected void UpdateDrop()
    {

        if (gameState != GameStates.DROP)
        {
            gameState = GameStates.DROP;

            if (checkReturnToPrev != null && checkReturnToPrev())
            {
                if (returnToPrevDel != null) updateDelegate = returnToPrevDel;
                return;
            }

            if (useCalibratedTime)
            {
                startTime = timer = BreathingCalculator.GetInhaleDuration() * dropTimeFraction;
            }
            else
            {
                startTime = timer = pressTime * dropTimeFraction;
            }

            DoStateDelegate(gameState);
        }

        if (timer > -2.0f)
        {
            timer -= Time.deltaTime;
        }

        DoUpdateStateDelegates(gameState);

        if (DoCheckEndStateDelegates(gameState))
        {
            updateDelegate = UpdateLowHold;
        }

    }

    /// <summary>
    /// Updates the low hold.
    /// </summary>
    protected void UpdateLowHold()
    {

        if (gameState != GameStates.LOWHOLD)
        {
            gameState = GameStates.LOWHOLD;

            if (checkReturnToPrev != null && checkReturnToPrev())
            {
                if (returnToPrevDel != null) updateDelegate = returnToPrevDel;
                return;
            }

            if (useCalibratedTime)
            {
                startTime = timer = lowHoldTimeFraction * (pressTime / dropTimeFraction);
            }
            else
            {
                startTime = timer = pressTime * lowHoldTimeFraction;
            }

            DoStateDelegate(gameState);
        }

        if (timer > -2.0f)
        {
            timer -= Time.deltaTime;
        }

        DoUpdateStateDelegates(gameState);

        if (DoCheckEndStateDelegates(gameState))
        {
            updateDelegate = UpdateStart;
            // Zeroed so the START delegates see 0 rather than the low-hold overrun.
            timer = 0.0f;
        }

    }

    protected void UpdateRouteMode()
    {
        if (gameState != GameStates.ROUTEMODE)
        {
            // Fires its start delegates once and has no countdown, update or end check, so it
            // holds until updateDelegate is changed elsewhere.
            gameState = GameStates.ROUTEMODE;

            DoStateDelegate(gameState);
        }
    }

    protected void Reset()
    {
        // With updateDelegate null, Update runs no phase until one is installed again.
        pressTime = 0;
        timer = 0;
        gameState = GameStates.READY;

        updateDelegate = null;
    }

    protected bool WaitPlayerInput()
    {
        // Always false, so as an end check it holds the state until input replaces updateDelegate.
        return false;
    }

    protected bool CheckTimer()
    {
        if (timer <= 0.0f)
        {
            return true;
        }

        return false;
    }



    protected void IncrementPressTime()
    {
        // Called every frame of RISE, it accumulates the rise length.
        pressTime += Time.deltaTime;
    }

    protected void ResetPressTime()
    {
        pressTime = 0;
    }

    protected void PressTimeToCalibrateTime()
    {
        // Makes the pressTime-based hold and drop lengths equal the calibrated ones.
        pressTime = BreathingCalculator.GetInhaleDuration();
    }

    protected void SetValidPressToHoldOnZero()
    {
        // Once the countdown has run out, a READY press gate moves to HOLD so that a press is
        // accepted during HOLD; any other gate is left alone.
        if (timer <= 0.0f)
        {
            if(inputPressState == GameStates.READY)
            {
                inputPressState = GameStates.HOLD;
            }
            
        }
    }

    protected void ResetValidPress()
    {
        // Restores the READY press gate.
        inputPressState = GameStates.READY;
    }

}
