/*
 * Tracks an objective that succeeds after a total amount of damage has been reported, and can fail
 * when a countdown expires. OnDmg is registered with MSPGCastingController while tracking, guarded
 * by hasDel, and removed on stop or destroy. UpdateTrack runs the countdown each frame and stops
 * tracking once either outcome is flagged.
 */
using UnityEngine;

public class MSPGObjDmg : MSPGObjectivesBase {
    public float failTimer = 0f;

    public int damage = 10;
    
    protected bool hasFailTimer = false;

    protected int dmgLeft;

    protected bool hasDel = false;

    public override float GetFailTimer() {
        return failTimer;
    }

    public override string GetDisplayStr() {
        string returnStr = description;

        

        if(succeededFlag) {
            returnStr += "Succeess!";
        }
        else if(hasFailTimer&&failTimer<=0f) {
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
            MSPGCastingController.RemoveOnDmgDel(OnDmg);
        }
    }

    void Start() {
        if(failTimer > 0f) {
            hasFailTimer = true;
        }

        dmgLeft = damage;
    }

    /// <summary>
    /// dmgLeft counts down from the damage field. With 10 and hits of 4, 4 and 4, it goes 6, 2, -2,
    /// so the third hit succeeds. Any later hit returns at the guard, so onsucceedCB fires only
    /// once.
    /// </summary>
    protected void OnDmg(int val) {
        if(dmgLeft <= 0) {
            return;
        }
        dmgLeft -= val;
        if(dmgLeft > 0) {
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
        MSPGCastingController.AddOnDmgDel(OnDmg);
    }

    protected override void OnStopTrack() {
        if(!hasDel) {
            return;
        }
        hasDel = false;
        MSPGCastingController.RemoveOnDmgDel(OnDmg);
    }

    protected override void UpdateTrack() {
        if(succeededFlag || failedFlag) {
            StopTrack();
            return;
        }
        // A fail timer exists only when failTimer was positive at Start.
        if(hasFailTimer) {
            failTimer -= Time.deltaTime;

            if(failTimer <= 0f) {
                failedFlag = true;
                onChangeDescCB(this);
            }
        }
    }
}
