/*
 * Tracks an objective that succeeds once a magic power value stays on the required side of a
 * threshold for timeLength seconds without a break. The value is read from the HRVWrapper on the
 * same GameObject. On each tracked frame, the hold timer either resets or counts down, and
 * whole-second changes are reported through onChangeDescCB for the display string. An optional
 * fail countdown runs only while the hold is unfinished.
 */
using UnityEngine;

public class MSPGObjMagicPower : MSPGObjectivesBase {
    public enum TYPE {
        HIGHER, LOWER
    }

    public TYPE type = TYPE.HIGHER;
    public float failTimer = 0f;
    public bool appendTime = false;

    public int magicPowerThreshold = 2;
    public float timeLength = 1f;
    public bool canReset = true;

    HRVWrapper hrvWrapper;

    protected float timer;
    protected float prevTime;

    protected bool hasFailTimer = false;

    public override float GetTimerDisplayed() {
        if(timeLength > 0f) {
            return timer;
        }
        return failTimer;
    }

    public override float GetFailTimer() {
        return failTimer;
    }

    public override string GetDisplayStr() {
        string returnStr = description;

        if(hasFailTimer && failTimer <= 0f) {
            returnStr += "FAILED";
        }
        else if(appendTime) {
            returnStr += string.Format("{0:D2}:{1:D2}"
            , Mathf.FloorToInt(prevTime / 60.0f)
            , Mathf.FloorToInt(prevTime % 60.0f));
        }

        return returnStr;
    }

    void Awake() {
        prevTime = timer = timeLength;

        hasDispStrChange = true;

        if(failTimer > 0f) {
            hasFailTimer = true;
        }
    }

    void Start() {
        hrvWrapper = GetComponent(typeof(HRVWrapper)) as HRVWrapper;
    }

    protected override void UpdateTrack() {
        if(succeededFlag || failedFlag) {
            StopTrack(true);
            return;
        }

        // HRV is scaled by 10 and rounded, so 0.24 becomes 2. With threshold 2, a HIGHER objective
        // counts down, since 2 is not below 2.
        int hrv = Mathf.RoundToInt(hrvWrapper.HRV * 10f);

        if(type == TYPE.HIGHER && hrv < magicPowerThreshold) {
            timer = timeLength;
        }
        else if(type == TYPE.LOWER && hrv > magicPowerThreshold) {
            timer = timeLength;
        }
        else {
            timer -= Time.deltaTime;
        }
        // prevTime holds the whole seconds on display, so the callback fires about once per
        // second. With timeLength 3, a timer of 2.98 floors to 2 and updates it; a negative timer
        // shows 0.
        if(onChangeDescCB!=null && prevTime != Mathf.FloorToInt(timer)) {
            if(timer >= 0f) {
                prevTime = Mathf.FloorToInt(timer);
            }
            else {
                prevTime = 0f;
            }
            onChangeDescCB(this);
        }

        if(timer < 0f) {
            succeededFlag = true;
            if(onsucceedCB != null) {
                onsucceedCB(this);
            }
        }
        else if(hasFailTimer) {
            failTimer -= Time.deltaTime;

            if(failTimer <= 0f) {
                failedFlag = true;
                onChangeDescCB(this);
            }
        }
    }
}
