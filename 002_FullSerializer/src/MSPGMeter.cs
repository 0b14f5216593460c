/*
 * Breathing meter screen built on MMMeterBase. Each frame it copies the HRV from a sibling
 * HRVWrapper into currHRV, and through the base timer and countdown callbacks it redraws the
 * score, glow targets and needle from that value. Particle emission follows currHRV every frame,
 * and when a breath session finishes the meter hides itself and passes the score on.
 */
using UnityEngine;
using UnityEngine.UI;

public class MSPGMeter : MMMeterBase {
  public NeedleMeter needle;
  public Text scoreText;

  public ParticleSystem particles;

  public bool doScoreText = true;

  public AnimEventController biAnim;
  public AnimController[] biGlows;

  private HRVWrapper hrvWrapper;

  protected float particleEmmissionMax;

  public override void ShowScreen(int breathNum = -1) {
    base.ShowScreen(breathNum);

    gameObject.SetActive(true);

    if (biAnim != null) {
      biAnim.BoolPlayTrue();
      // Animation speed scales with breaths per minute: 6 BPM plays at speed 1 and 12 BPM at speed
      // 2.
      biAnim.SetSpeed(GlobalConsts.BPM/6f);
    }

    if (biGlows != null) {
      foreach (AnimController ac in biGlows) {
        ac.SetPlaying(true);
        ac.SetCurrPos(0f);
      }
    }

    if (scoreText != null) {
      scoreText.text = "0";
    }
  }
  public void ShowScreenDef() {
    ShowScreen(MMMeterBase.breathNum);
  }

  void Start() {
    hrvWrapper = GetComponent<HRVWrapper>();

    updateTimerDels += UpdateMeters;
    updateCountdownDels += UpdateMeters;
    onFinishBreathDels += DoneBreath;

    if (particles != null) {
      // Sets the ceiling to 1.5 times the inspector rate, so HRV 1 gives 1.5x emission and HRV 0.5
      // gives 0.75x.
      particleEmmissionMax = particles.emissionRate*1.5f;
    }
  }

  void Update() {
    currHRV = hrvWrapper.HRV;

    if (doStart) {
      DoStartBreath();
    }

    if (updateDelegate != null) {
      updateDelegate();
    }

    if (particles != null) {
      particles.emissionRate = particleEmmissionMax*currHRV;
    }
  }

  protected override void DoStartBreath() {
    base.DoStartBreath();
    
    // After the base setup, timer is set to one full breath's length.
    timer = timePerBreath;
  }

  protected void UpdateMeters() {
    if (scoreText != null && doScoreText) {
      scoreText.text = string.Format("{0:d}", score);
    }

    if (biGlows != null) {
      foreach (AnimController ac in biGlows) {
        ac.SetTarget(currHRV);
      }
    }

    UpdateNeedle();
  }

  protected void DoneBreath() {
    gameObject.SetActive(false);

    if (onDoneBreath != null) {
      onDoneBreath(score);
    }
  }

  protected void UpdateNeedle() {
    if (needle == null) {
      return;
    }

    needle.SetFrac(currHRV);
  }
}
