/*
 * Runs a timed breathing meter from Unity's Update. ShowScreen arms a start, and on the next
 * unpaused frame DoStartBreath derives breath timing from GlobalConsts.BPM and installs the
 * countdown as the per-frame delegate. The countdown then hands over to UpdateTimer, which counts
 * breaths down and ends in OnFinishBreath. Callers hook timer ticks, half breaths, single breaths
 * and the finish through the Add and Set methods, and onDoneBreath receives the final score. The
 * score is the HRV read from the attached HRVWrapper each frame, multiplied and rounded.
 */
using UnityEngine;

public class MMMeterBase : MonoBehaviour {

    public enum PHASE {
        READY,COUNTDOWN,TIMER, FINISHED
    }

    // contants
    public float countdown = 3.0f;
    public static int breathNum = 5;
    public static int hrvMultiplier = 10;
    public HRVWrapper hrvWrapper;

    // protected vars
    protected PHASE currPhase;
    protected bool doStart;
    protected float timer;
    protected float timePerBreath;
    protected float halfBreathTime;
    /// <summary>
    /// breathCount holds the breaths still to go, and prevScore starts at -1 so the first score is
    /// logged unless it is itself -1.
    /// </summary>
    protected int breathCount = 1, prevScore=-1;
    protected float currHRV;
    protected int score;
    protected GlobalConsts.DelegateVoid updateDelegate;
    protected VoidDelegateInt onDoneBreath;
    protected GlobalConsts.DelegateVoid onEndSingleBreath;
    protected GlobalConsts.DelegateVoid onHalfBreath;
    protected GlobalConsts.DelegateVoid updateTimerDels;
    protected GlobalConsts.DelegateVoid updateCountdownDels;
    protected GlobalConsts.DelegateVoid onFinishBreathDels;
    protected GlobalConsts.DelegateVoid otherUpdates; // other things

    protected bool halfBreathed = false;

        public delegate void VoidDelegateInt(int val);

    // update the meter
    public virtual void ForceEnd () {}
    public float GetTimePerBreath () {
        return timePerBreath;
    }

    // add del
    public void SetOnDoneBreath (VoidDelegateInt del) {
        if (del != null) {
            onDoneBreath += del;
        }
    }
    public void AddOnSingleBreath(GlobalConsts.DelegateVoid del) {
        if (del != null) {
            onEndSingleBreath += del;
        }
    }
    public void AddOnHalfBreath(GlobalConsts.DelegateVoid del) {
        if (del != null) {
            onHalfBreath += del;
        }
    }
    public void AddUpdateTimerDels (GlobalConsts.DelegateVoid del) {
        if (del != null) {
            updateTimerDels += del;
        }
    }
    public void AddOnFinishBreath (GlobalConsts.DelegateVoid del) {
        if (del != null) {
            onFinishBreathDels += del;
        }
    }

    // show up the screen
    public virtual void StartCast () {
        ShowScreen (breathNum);
    }
    public virtual bool CanMinimize () {
        return true;
    }
    public virtual void ShowScreen (int breathNum=-1) {
        if (breathNum<0) {

            // The parameter shadows the static field, so the class name is needed to reach the
            // default.
            breathNum = MMMeterBase.breathNum;
        }
        breathCount = breathNum;
        // Nothing starts here; the next Update that is not paused sees doStart and calls
        // DoStartBreath.
        doStart = true;
        currPhase = PHASE.READY;
    }

    // get curr phase
    public PHASE GetPhase () {
        return currPhase;
    }

    // get the scores
    public virtual float GetScore () {
        return score;
    }

    private void Start () {
        // This replaces whatever was assigned in the inspector, and Update reads it every frame.
        hrvWrapper = GetComponent<HRVWrapper> ();
    }

    private void Update () {
        if (GlobalConsts.gamePause) {
            return;
        }
        // The HRV is read before the start and the delegates run, so they all see this frame's
        // value.
        currHRV = hrvWrapper.HRV; // get hrv value
        if (doStart) {
            DoStartBreath ();
        }

        // update method
        if (updateDelegate != null) {
            updateDelegate ();
        }
        if (otherUpdates != null) {
            otherUpdates ();
        }
    }

    protected virtual void DoStartBreath () {
        doStart = false;
        // For example, a BPM of 6 gives 10 s per breath and 5 s for the half breath, after a 3 s
        // countdown by default.
        timePerBreath = 60f / GlobalConsts.BPM;
        halfBreathTime = timePerBreath * .5f;
        timer = countdown;
        updateDelegate = UpdateCoundowntimeTimer;
        halfBreathed = false;
    }


    protected virtual void UpdateTimer () {
        if (currPhase != PHASE.TIMER) {
            currPhase = PHASE.TIMER;
        }
        score = Mathf.RoundToInt (currHRV * hrvMultiplier);
        timer -= Time.deltaTime;
        if (updateTimerDels != null) {
            updateTimerDels ();
        }
        // The half-breath event fires at most once per breath. The flag is only set when a
        // subscriber exists.
        if (onHalfBreath != null && !halfBreathed && timer <= halfBreathTime) {
            halfBreathed = true;
            onHalfBreath ();

        }
        if (timer <=0) {
            // Adding the period instead of resetting keeps the overshoot: a timer of -0.02 with 10
            // s breaths becomes 9.98.
            timer += timePerBreath;
            breathCount -= 1;
            if (onEndSingleBreath != null) {
                onEndSingleBreath ();
            }
            // With 5 breaths, the fifth breath end fires onEndSingleBreath first and then
            // finishes. UpdateTimer is unhooked so later frames stop ticking.
            if (breathCount <= 0) {
                updateDelegate -= UpdateTimer;
                OnFinishBreath();
            }
            halfBreathed = false;
        }
        // The score is logged only when it changes, not every frame.
        if(prevScore != score){
            prevScore = score;
            CachedDataLogging.SetEventDict ("MagicScore", score.ToString ());
        }
    }

    protected void UpdateCoundowntimeTimer() {
        if (currPhase != PHASE.COUNTDOWN) {
            currPhase = PHASE.COUNTDOWN;
        }
        score = Mathf.RoundToInt(currHRV * 10);
        timer -= Time.deltaTime;

        if (updateCountdownDels != null) {
            updateCountdownDels ();
        }

        if (timer <= 0) {
            // Unlike UpdateTimer, the overshoot is discarded here. The new delegate first runs on
            // the next frame.
            timer = timePerBreath;

            updateDelegate = UpdateTimer;
        }

    }


    protected virtual void OnFinishBreath () {
        currPhase = PHASE.FINISHED;
        if (onFinishBreathDels != null) {
            onFinishBreathDels ();
        }
        if (onDoneBreath != null) {
            // This receives the score from the last frame of the timer.
            onDoneBreath (score);
        }

    }


}
