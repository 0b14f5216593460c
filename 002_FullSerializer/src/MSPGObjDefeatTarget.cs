/*
 * Tracks an objective that succeeds once enough minions are defeated, with an optional countdown
 * that fails it. Defeat events arrive through the handler that OnStartTrack registers with
 * MSPGCastingController, and OnStopTrack or OnDestroy removes it. hasDel keeps that registration
 * to one. The base class drives UpdateTrack each frame: it runs the countdown and stops tracking
 * on the frame after the objective ends.
 */
using UnityEngine;

public class MSPGObjDefeatTarget : MSPGObjectivesBase {
    public float failTimer = 0f;

    public int defeatNum = 5;

    protected bool hasFailTimer = false;

    protected int defeatLeft;

    protected bool hasDel = false;

    public override float GetFailTimer() {
        return failTimer;
    }

    public override string GetDisplayStr() {
        string returnStr = description;

        if(succeededFlag) {
            returnStr += "Succeess!";
        }
        else if(hasFailTimer && failTimer <= 0f) {
            returnStr += "FAILED";
        }
        else if(hasFailTimer) {
            returnStr += string.Format("{0:D2}:{1:D2}"
            , Mathf.FloorToInt(failTimer / 60.0f)
            , Mathf.FloorToInt(failTimer % 60.0f));
        }

        return returnStr;
    }

    void OnDestroy() {
        if(hasDel) {
            MSPGCastingController.RemoveOnDefeatDel(OnDefeatMinion);
        }
    }

    void Start() {
        if(failTimer > 0f) {
            hasFailTimer = true;
        }

        defeatLeft = defeatNum;
    }

    /// <summary>
    /// Each call subtracts val, so the count can overshoot. With defeatNum 5 and two calls of 3,
    /// defeatLeft goes to 2 and then -1, and the second call succeeds. defeatLeft is set only in
    /// Start, so any call before Start hits the guard.
    /// </summary>
    protected void OnDefeatMinion(int val = 1) {
        if(defeatLeft <= 0) {
            return;
        }
        defeatLeft -= val;
        if(defeatLeft > 0) {
            return;
        }

        succeededFlag = true;

        if(onsucceedCB != null) {
            onsucceedCB(this);
        }
    }

    protected override void OnStartTrack() {
        if(hasDel) {
            return;
        }
        hasDel = true;
        MSPGCastingController.AddOnDefeatDel(OnDefeatMinion);
    }

    protected override void OnStopTrack() {
        if(!hasDel) {
            return;
        }
        hasDel = false;
        MSPGCastingController.RemoveOnDefeatDel(OnDefeatMinion);
    }

    protected override void UpdateTrack() {
        if(succeededFlag || failedFlag) {
            StopTrack();
            return;
        }
        if(hasFailTimer) {
            failTimer -= Time.deltaTime;

            if(failTimer <= 0f) {
                failedFlag = true;
                onChangeDescCB(this);
            }
        }
    }
}
