/*
 * Objective that succeeds after waitTime seconds of tracking, with GetFailTimer reporting the
 * seconds left. The countdown runs only inside UpdateTrack, so it starts once any prerequisite is
 * met and holds while the game is paused.
 */
using UnityEngine;

public class MSPGObjWaitTime : MSPGObjectivesBase {

    public float waitTime = 10f;

    protected float timerWait;

    public override float GetFailTimer() {
        return timerWait;
    }

    public override string GetDisplayStr() {
        string returnStr = description;

        if(succeededFlag) {
            returnStr += "Succeess!";
        }

        return returnStr;
    }

    void Awake() {
        timerWait = waitTime;
    }

    protected override void UpdateTrack() {
        if(succeededFlag || failedFlag) {
            StopTrack(true);
            return;
        }

        timerWait -= Time.deltaTime;

        if(timerWait > 0f) {
            return;
        }

        succeededFlag = true;
        if(onsucceedCB != null) {
            onsucceedCB(this);
        }
    }
}
