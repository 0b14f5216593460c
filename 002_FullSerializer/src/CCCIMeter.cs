/*
 * Breath meter that adds a countdown label and a needle to MMMeterBase through the base class's
 * delegate lists, which Start fills. DoStartBreath resets the per-breath timers from the global
 * BPM and installs the countdown update.
 */
using UnityEngine;
using Lordavio.GlobalConstsSpace;

public class CCCIMeter : MMMeterBase {
  public TextMesh biText;
  public NeedleMeter needle;

  void Start () {
    onFinishBreathDels += OnEndStuff;

    updateCountdownDels += UpdateBIText;
    otherUpdates += UpdateNeedle;
  }

  protected override void DoStartBreath () {
    doStart = false;
    GlobalConsts.gamePause = false;
    // At 6 BPM one breath lasts 10 seconds and its half point is 5.
    timePerBreath = 60.0f / GlobalConsts.BPM;
    halfBreathTime = timePerBreath * 0.5f;
    countdown = timePerBreath;
    timer = countdown;
    updateDelegate = UpdateCoundowntimeTimer;
    halfBreathed = false;
  }
  protected void UpdateNeedle() {
    if (needle == null) return;

    needle.SetFrac(currHRV);
  }

  protected void UpdateBIText() {
    if (biText == null) return;
    if (!biText.gameObject.activeSelf) biText.gameObject.SetActive(true);

    if (timer > 0) {
      // A timer of 4.7 shows as "4".
      biText.text = Mathf.FloorToInt(timer).ToString();
    } else {
      biText.text = string.Empty;
    }
  }
  protected void OnEndStuff() {
    if (biText != null) biText.text = string.Empty;
  }
}
