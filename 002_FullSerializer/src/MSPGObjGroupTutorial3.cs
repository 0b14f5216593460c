/*
 * Runs a scripted tutorial challenge of three dialog segments, each shown line by line as the
 * player taps, with the group's objectives gating the step between segments. OnStartChallenge
 * starts segment 0. Each OnTap advances currPhase within the current segment, and the matching
 * NextPhase method shows that line through mspgObjTracker. When a segment's lines run out, it
 * reports GroupProcDone and sets currSegment to -1. Each finished objective then sets currSegment
 * to the count of finished objectives, and the next CheckDoProc call opens that segment's dialog.
 */
using UnityEngine;



public class MSPGObjGroupTutorial3 : MSPGObjectivesGroup {
    /// <summary>
    /// The index of the dialog segment. It is -1 between segments, after the current dialog has
    /// ended.
    /// </summary>
    protected int currSegment = 0;
    protected int segments = 3;

    protected bool canTap = true;

    protected int objsDone = 0;

    protected float waitTime;

    protected int currPhase = -1;

    protected GlobalConsts.DelegateVoid updateDelegate;

    /// <summary>
    /// Resets both indices so a restarted challenge begins at the first line of segment 0. It calls
    /// WaitGroupProc before showing that line.
    /// </summary>
    public override bool OnStartChallenge() {
        currPhase = -1;
        currSegment = 0;
        mspgObjTracker.WaitGroupProc();
         OnTap();
        return true;
    }

    /// <summary>
    /// Dispatches on currSegment. Any value outside 0 to 2, including -1 after a segment ends,
    /// leaves the dialog unchanged.
    /// </summary>
    public override void OnTap(bool checkCanTap = true) {
        switch(currSegment) {
            case 0:
                NextPhase0();
                break;
            case 1:
                NextPhase1();
                break;
            case 2:
                NextPhase2();
                break;
        }
    }

    public override bool CheckDoProc() {
        // A segment past the first opens its dialog when the tracker goes back to the challenge.
        if(currSegment > 0 && currSegment < segments) {
            mspgObjTracker.WaitGroupProc();
            OnTap();
            return true;
        }
        return false;
    }

    void Start() {
        // Subscribes to each objective's success so OnObjDone can advance the segment. Null slots
        // in the array are skipped.
        foreach(MSPGObjectivesBase obj in objectives) {
            if(obj != null) {
                obj.AddOnSucceedCB(OnObjDone);
            }
        }
    }

    void Update() {
        if(updateDelegate != null) {
            updateDelegate();
        }
    }

    /// <summary>
    /// Installed as updateDelegate only after a phase sets waitTime; once the wait elapses, it
    /// advances the dialog by itself. Clearing the delegate before OnTap matters: if the next phase
    /// starts another wait, that assignment survives instead of being wiped.
    /// </summary>
    protected void UpdateWaitTimeTap() {
        waitTime -= Time.deltaTime;

        if(waitTime > 0f) {
            return;
        }

        updateDelegate = null;

        OnTap(false);
    }

    

    /// <summary>
    /// Segment index follows the count of finished objectives, so objectives must finish in order
    /// to reach the matching dialog; currPhase is reset here, so the next segment starts from its
    /// first line.
    /// </summary>
    protected void OnObjDone(MSPGObjectivesBase obj) {
        objsDone++;

        currSegment = objsDone;
        currPhase = -1;
    }

    protected void NextPhase0() {
        canTap = true;
        waitTime = 0f;

        // waitTime was just reset, so only a case that sets it starts a timed advance. Any phase
        // past the last line falls to default and ends the dialog.
        currPhase++;

        switch(currPhase) {
            case 0:
                mspgObjTracker.ShowDialog("The way you breathe affects how strong your Magic Power will be.");
                mspgObjTracker.SlideInBI();
                break;
            case 1:
                mspgObjTracker.ShowDialog("I’m going to teach you the most powerful technique for spellcasting.");

                break;
            case 2:
                mspgObjTracker.ShowDialog("What physical sensations do you feel right now in your body?");

                break;
            case 3:
                mspgObjTracker.ShowDialog("Are you feeling tense or relaxed?");
                break;
            case 4:
                mspgObjTracker.ShowDialog("Casting a spell while tense is like trying to hold a glass of water perfectly still.");
                break;
            case 5:
                mspgObjTracker.ShowDialog("The harder you try, the harder it gets");
                break;
            case 6:
                mspgObjTracker.ShowDialog("When gathering Magic Power we make the water still by putting the glass down.");
                break;
            case 7:
               mspgObjTracker.ShowDialog("Try to let go of the tension in your body.");
                break;
            default:
                mspgObjTracker.GroupProcDone();
                // Setting -1 stops OnTap and CheckDoProc from replaying this segment until
                // OnObjDone picks the next one.
                currSegment = -1;
                return;
        }
        if(waitTime > 0f) {
            updateDelegate = UpdateWaitTimeTap;
            canTap = false;
        }
    }

    protected void NextPhase1() {
        canTap = true;
        waitTime = 0f;

        currPhase++;

        switch(currPhase) {
            case 0:
                mspgObjTracker.ShowDialog("Good work! Now we need to rally your focus");
                mspgObjTracker.SlideOutRR();
                break;
            case 1:
                mspgObjTracker.ShowDialog("Concentrate on the movements in your body");
                break;
            case 2:
                mspgObjTracker.ShowDialog("How does it feel when you breathe in? ");
                break;
            case 3:
                mspgObjTracker.ShowDialog("How does it feel when you breathe out?");
                break;
            case 4:
                mspgObjTracker.ShowDialog("Feel your belly rise as you breathe in");
                break;
            case 5:
                mspgObjTracker.ShowDialog("And feel it fall as you breathe out");
                break;
            case 6:
                // This phase shows no new line. After 0.1 seconds UpdateWaitTimeTap taps on its
                // own, which reaches the default case and ends the segment without another player
                // tap.
                waitTime = 0.1f;
                break;
            default:
                mspgObjTracker.GroupProcDone();
                currSegment = -1;
                return;
        }

        if(waitTime > 0f) {
            updateDelegate = UpdateWaitTimeTap;
            canTap = false;
        }
    }

    protected void NextPhase2() {
        canTap = true;
        waitTime = 0f;

        currPhase++;

        switch(currPhase) {
            case 0:
                mspgObjTracker.ShowDialog("You’re doing really well");
                mspgObjTracker.SlideOutRR();
                break;
            case 1:
                mspgObjTracker.ShowDialog("Now focus on the muscles in the front of your stomach");
                break;
            case 2:
                mspgObjTracker.ShowDialog("Feel them stretching as you breath in");
                break;
            case 3:
                mspgObjTracker.ShowDialog("Feel them relaxing as you breathe out");
                break;
            case 4:
                mspgObjTracker.ShowDialog("Moment by moment, breath by breath");
                break;
            case 5:
                mspgObjTracker.ShowDialog("As best as you can, right here and right now");
                break;
            case 6:
                mspgObjTracker.ShowDialog("Don’t force it! Try to just watch as you breathe.");
                break;
            default:
                mspgObjTracker.GroupProcDone();
                currSegment = -1;
                return;
        }

        if(waitTime > 0f) {
            updateDelegate = UpdateWaitTimeTap;
            canTap = false;
        }

    }
}
