/*
 * Runs the second tutorial as two dialog segments advanced by taps, separated by an objective.
 * Segment 0 explains the scroll, slides it in and blocks taps for three seconds before advancing
 * on its own; it then releases the tracker and sets currSegment to -1. Each objective success sets
 * currSegment to the running success count, so the first success opens segment 1, which ends by
 * sliding in the gem device and releasing the tracker again.
 */
using UnityEngine;
using SoltaVex.BrainsParty;

public class MSPGObjGroupTutorial2 : MSPGObjectivesGroup {
  protected int currSegment;
  protected int objsDone;
  protected float waitTime;
  protected GlobalConsts.DelegateVoid updateDelegate;
  /// <summary>
  /// Blocks player taps during the timed wait; OnTap(false) bypasses it.
  /// </summary>
  protected bool canTap = true;


  protected int currPhase = -1;

  public override bool OnStartChallenge() {
    currPhase = -1;
    currSegment = 0;
    mspgObjTracker.WaitGroupProc();
    OnTap();

    return true;
  }

  public override void OnTap(bool checkCanTap = true) {
    if (checkCanTap && !canTap) {
      return;
    }

    switch (currSegment) {
      case 0:
      NextPhase0();
      break;
      case 1:
      NextPhase1();
      break;
    }
  }

  /// <summary>
  /// Restarts the pending segment from its first line. Returns false once a segment has finished
  /// (currSegment -1) or the success count has gone past 1.
  /// </summary>
  public override bool CheckDoProc() {
    if (currSegment >= 0 && currSegment < 2) {
      mspgObjTracker.WaitGroupProc();
      currPhase = -1;
      OnTap();
      return true;
    }

    return false;
  }

  void Start() {
    foreach (MSPGObjectivesBase mob in objectives) {
      if (mob != null) {
        mob.AddOnSucceedCB(OnObjDone);
      }
    }
  }

  void Update() {
    if (updateDelegate != null) {
      updateDelegate();
    }
  }

  /// <summary>
  /// When the timer runs out it clears itself and advances as if tapped, ignoring canTap.
  /// </summary>
  protected void UpdateWaitTimeTap() {
    waitTime-=Time.deltaTime;

    if (waitTime > 0f) {
      return;
    }

    updateDelegate = null;
    OnTap(false);
  }

  protected void OnObjDone(MSPGObjectivesBase obj) {
    objsDone++;

    currSegment = objsDone;
  }

  protected void NextPhase0() {
    // These are reset on each step, so only phase 3 starts a wait, and canTap is true again after
    // the step that ends the segment.
    waitTime = 0f;
    canTap = true;
    currPhase++;
    
    switch (currPhase) {
      case 0:
        mspgObjTracker.ShowDialog("Magic Power grows in the body through focus and awareness.", true, true);
      break;
      case 1:
        mspgObjTracker.ShowDialog("When your technique is right, your heart creates your Magic Power.", true, true);
      break;
      case 2:
        mspgObjTracker.ShowDialog("This scroll shows you how your heart rate changes over time", true, true);
      break;
      case 3:
        mspgObjTracker.HideDialog();
        mspgObjTracker.SlideInRR();
        waitTime = 3f;
      break;
      default:
        mspgObjTracker.GroupProcDone();
        currSegment = -1;
      return;
    }

    if (waitTime > 0f) {
      updateDelegate = UpdateWaitTimeTap;
      canTap = false;
    }
  }

  protected void NextPhase1() {
    currPhase++;

    if (Debug.isDebugBuild)
      Debug.Log("phase " + currPhase);

    switch (currPhase) {
      case 0:
        mspgObjTracker.ShowDialog("We can teach you how to increase your Magic Power.", true, true);
      break;
      case 1:
        mspgObjTracker.ShowDialog("The most powerful way uses your breath.", true, true);
      break;
      case 2:
        mspgObjTracker.ShowDialog("Your heart doesn’t obey your mind, but it obeys your breath.", true, true);
      break;
      case 3:
        mspgObjTracker.ShowDialog("Breathe with the Gem and watch how your heart rate changes.", true, true);
        mspgObjTracker.SlideInBI();
      break;
      default:
        mspgObjTracker.GroupProcDone();
        currSegment = -1;
      return;
    }
  }
}
