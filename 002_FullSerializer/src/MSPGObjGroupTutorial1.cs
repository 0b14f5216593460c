/*
 * Plays the first tutorial as a dialog sequence advanced by taps. OnStartChallenge resets the
 * counters, tells the objectives tracker to wait on this group and shows the first line. Each
 * later tap raises currPhase by one and shows the next line, with phase 4 also sliding in the
 * measuring device. The tap after phase 8 releases the tracker with GroupProcDone and moves
 * currSegment to 1, after which taps do nothing.
 */
using UnityEngine;
using SoltaVex.BrainsParty;

public class MSPGObjGroupTutorial1 : MSPGObjectivesGroup {
  protected bool canTap;

  protected int currSegment;
  /// <summary>
  /// Starts at -1 so that the first NextPhase0 call lands on phase 0.
  /// </summary>
  protected int currPhase = -1;

  public override bool OnStartChallenge() {
    currPhase = -1;
    currSegment = 0;
    mspgObjTracker.WaitGroupProc();
    OnTap();

    return true;
  }

  public override void OnTap(bool checkCanTap = true) {
    switch (currSegment) {
      case 0:
      NextPhase0();
      break;
    }
  }

  void Awake() {
  }

  protected void NextPhase0() {
    currPhase++;

    switch (currPhase) {
      case 0:
        mspgObjTracker.ShowDialog("To be a powerful Spellcaster you need to start gathering your focus.", true, true);
      break;
      case 1:
        mspgObjTracker.ShowDialog("Magic Power comes from being focused, relaxed and disciplined.", true, true);
      break;
      case 2:
        mspgObjTracker.ShowDialog("The real Masters can do this even in the heat of a life and death duel.", true, true);
      break;
      case 3:
        mspgObjTracker.ShowDialog("All the things that get in the way of your power - distraction, fear, doubt - you have to let them go to practise Magic.", true, true);
      break;
      case 4:
        mspgObjTracker.ShowDialog("This device measures your magical power.", true, true);
        mspgObjTracker.SlideInBI();
      break;
      case 5:
        mspgObjTracker.ShowDialog("Breathe in as the gem grows, breathe out as it shrinks.", true, true);
      break;
      case 6:
        mspgObjTracker.ShowDialog("The Magic Power world record was set by The Crimson King", true, true);
      break;
      case 7:
        mspgObjTracker.ShowDialog("He held his Power at 10 for 13 hours before the gauge exploded!", true, true);
      break;
      case 8:
        mspgObjTracker.ShowDialog("It’s time to measure your magical power, let’s see what you’ve got.", true, true);
      break;
      default:
        mspgObjTracker.GroupProcDone();
        currSegment++;
      break;
    }
  }
}
