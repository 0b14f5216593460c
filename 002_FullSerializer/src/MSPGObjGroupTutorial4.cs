/*
 * Runs a one-segment tutorial dialog. OnStartChallenge resets the indices, calls WaitGroupProc and
 * shows the first line; each tap advances through two lines before GroupProcDone ends it.
 * Completed objectives raise currSegment to their count through OnObjDone. Because this group does
 * not override CheckDoProc, OnObjDone opens the next segment's dialog directly whenever one
 * remains.
 */
using UnityEngine;



public class MSPGObjGroupTutorial4 : MSPGObjectivesGroup {
    protected bool canTap = false;
    protected int currSegment = 0;
    protected int segments = 1;

    protected int objsDone = 0;

    protected float waitTime;

    protected int currPhase = -1;

    protected GlobalConsts.DelegateVoid updateDelegate;

    public override bool OnStartChallenge() {
        currPhase = -1;
        currSegment = 0;
        mspgObjTracker.WaitGroupProc();
        OnTap();
        return true;
    }

    public override void OnTap(bool checkCanTap = true) {
        switch(currSegment) {
            case 0:
                NextPhase0();
                break;
        }
    }

    void Start() {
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

    protected void UpdateWaitTimeTap() {
        waitTime -= Time.deltaTime;

        if(waitTime > 0f) {
            return;
        }

        updateDelegate = null;

        OnTap(false);
    }



    protected void OnObjDone(MSPGObjectivesBase obj) {
        objsDone++;

        currSegment = objsDone;

        if(currSegment < segments) {

            mspgObjTracker.WaitGroupProc();

            currPhase = -1;
            OnTap();
        }
    }

    /// <summary>
    /// No phase here waits on a timer. The first call shows the opening line and the second shows
    /// the next line. The third ends the dialog and sets currSegment to -1, so later taps fall
    /// outside OnTap's switch.
    /// </summary>
    protected void NextPhase0() {
        currPhase++;

        switch(currPhase) {
            
            case 0:
                mspgObjTracker.ShowDialog("Demonstrate your control! ");
                mspgObjTracker.SlideInBI();
                break;
            case 1:
                mspgObjTracker.ShowDialog("Use what you’ve learned to raise your Magic Power and then try doing the opposite to lower it again!");
                break;
            default:
                mspgObjTracker.GroupProcDone();
                currSegment = -1;
                break;
        }
    }
}
