/*
 * Drives the breath-meter panel. During Start it adds its own methods to delegate lists inherited
 * from MMMeterBase, so the base class's timer and countdown updates redraw the score and needle,
 * and its finish hook hides the panel and passes the score on. Each frame Update copies the HRV
 * from a sibling HRVWrapper into currHRV, starts a breath when doStart is set, runs the current
 * updateDelegate, and scales particle emission by that HRV. ShowScreen records the active panel
 * for logging and restarts the breath indicator's animation.
 */
using UnityEngine;
using UnityEngine.UI;

public class MMBreathMeterPanel : MMMeterBase {
    public AutoBreather autoBreather;
    public NeedleMeter needle;
    public Text scoreText;
    public Text breathsLeft;
    public MMResultScreen resultScreen;
    public BreathIndicator breathIndicator;
    public Text countdownTimer;
    public ParticleSystem particles;
    public AnimEventController biAnim;
    private HRVWrapper hrvWrapper;
    /// <summary>
    /// Emission ceiling set in Start to 1.5 times the inspector emission rate, then multiplied by
    /// currHRV each frame; an inspector rate of 10 and an HRV of 1 give 15.
    /// </summary>
    protected float particleEmmissionMax;

    public override void ShowScreen(int breathNum = -1) {
        base.ShowScreen(breathNum);
        gameObject.SetActive(true);
        CachedDataLogging.SetEventDict("CurrPanel", "BreathMeter");
        if (breathIndicator != null) {
            breathIndicator.ResetAnim();
        }
    }

    /// <summary>
    /// Uses the static breath count that MMBreathSetter.OnChangeBreathNum writes, so callers need
    /// no argument.
    /// </summary>
    public void ShowScreenDef() {
        ShowScreen(MMMeterBase.breathNum);
    }

    // Use this for initialization
    void Start() {
        // Must be found before the first Update, which reads hrvWrapper.HRV without a null check.
        hrvWrapper = GetComponent<HRVWrapper>();
        updateTimerDels += UpdateMeters;    
        updateCountdownDels += UpdateStartBICountdown;    
        // UpdateMeters sits in both lists so the score and needle keep refreshing during the
        // countdown as well as the main timer.
        updateCountdownDels += UpdateMeters;    
        onFinishBreathDels += DoneBreath;

        if (particles != null) {
            particleEmmissionMax = particles.emissionRate * 1.5f;
        }
    }
    
    // Update is called once per frame
    void Update () {
        currHRV = hrvWrapper.HRV;
        if (doStart) {
            DoStartBreath();
        }

        if (updateDelegate != null) {
            updateDelegate();
        }
        if (particles != null) {
            particles.emissionRate = particleEmmissionMax * currHRV;
        }
    }


    protected override void DoStartBreath() {
        base.DoStartBreath();
        // The timer restarts at the full breath length, and the indicator gets the same duration
        // so its animation matches the timer.
        timer = timePerBreath;
        if (breathIndicator != null) {
            breathIndicator.StartBreath(timePerBreath);
        }
    }

    protected void UpdateMeters() {
        if (scoreText != null) {
            scoreText.text = string.Format("{0:d}", score);
        }
        UpdateNeedle();
    }

    protected void DoneBreath() {
        // The panel hides itself before the result screen and the onDoneBreath listeners receive
        // the final score.
        gameObject.SetActive(false);
        if (resultScreen != null) {
            resultScreen.ShowScreen(score);
        }
        if (onDoneBreath != null) {
            onDoneBreath(score);
        }
    }

    protected void UpdateNeedle() {
        if (needle == null) {
            return;
        }

        // The needle follows the currHRV value that Update copied from the HRVWrapper this frame.
        needle.SetFrac(currHRV);
    }

    protected void UpdateStartBICountdown() {
        // While time remains, the whole seconds left are shown, rounded down (3.7 shows "3"). Once
        // the timer reaches zero or below, the auto breather restarts and the label is cleared.
        if (timer > 0) {
            if (breathsLeft != null) {
                breathsLeft.text = string.Format("{0:d}", Mathf.FloorToInt(timer));
            }
        } else {
            if (autoBreather != null) {
                autoBreather.RestartBreath();
            }
            if (breathsLeft != null) {
                breathsLeft.text = string.Empty;
            }
        }
    }
}
