/*
 * Tracks an objective that succeeds once the player has cast cards a set number of times, and can
 * fail if a countdown runs out. OnStartTrack registers OnCastCard with MSPGCastingController, and
 * OnStopTrack or OnDestroy removes it. hasDel makes each of these steps happen once. UpdateTrack
 * is driven each frame by the base class: it runs the countdown and stops tracking on the frame
 * after success or failure.
 */
using UnityEngine;

public class MSPGObjCastSpell : MSPGObjectivesBase {
    public float failTimer = 0f;

    public int numberOfTimes = 2;

    protected bool hasFailTimer = false;

    protected int timesLeft;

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
        else {
            // This branch runs whenever the objective has neither succeeded nor failed, even when
            // there is no fail timer. For example, 75.4 seconds left formats as 01:15.
            returnStr += string.Format("{0:D2}:{1:D2}"
            , Mathf.FloorToInt(failTimer / 60.0f)
            , Mathf.FloorToInt(failTimer % 60.0f));
        }

        return returnStr;
    }

    void OnDestroy() {
        if(hasDel) {
            MSPGCastingController.RemoveOnCastDel(OnCastCard);
        }
    }
    void Start() {
        if(failTimer > 0f) {
            hasFailTimer = true;
        }

        timesLeft = numberOfTimes;
    }

    /// <summary>
    /// With numberOfTimes 2, the first cast leaves 1 and returns, and the second reaches 0 and
    /// succeeds. Later casts hit the guard, so onsucceedCB fires once.
    /// </summary>
    protected void OnCastCard(CardGOController card) {
        if(timesLeft <= 0) {
            return;
        }
        timesLeft--;
        if(timesLeft > 0) {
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
        MSPGCastingController.AddOnCastDel(OnCastCard);
    }

    protected override void OnStopTrack() {
        if(!hasDel) {
            return;
        }
        hasDel = false;
        MSPGCastingController.RemoveOnCastDel(OnCastCard);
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
