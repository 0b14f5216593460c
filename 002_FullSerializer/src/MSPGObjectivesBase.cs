/*
 * Base for objectives whose per-frame work runs through updateDelegate, which is skipped while
 * GlobalConsts.gamePause is set. StartTrack first installs UpdateCheckStartTrack, which polls
 * until any preReq has succeeded. It then calls OnStartTrack, plays the start quips and switches
 * to UpdateTrack. StopTrack calls OnStopTrack, plays the end quips and clears the delegate.
 * Subclasses set succeededFlag or failedFlag and notify the callbacks registered through the Add
 * methods.
 */
using UnityEngine;

public class MSPGObjectivesBase : MonoBehaviour {
    public string[] startQuips;
    public string[] endQuips;
    public delegate void DelegateStringArr(string[] param, bool isPre);

    public string description = "Objective Desc. Time Left {0}";
    public MSPGObjectivesBase preReq;
    public delegate void OnSucceedCB(MSPGObjectivesBase obj);

    protected GlobalConsts.DelegateVoid updateDelegate;

    protected bool hasDispStrChange = false;

    protected bool succeededFlag = false;
    protected bool failedFlag = false;

    protected OnSucceedCB onsucceedCB;
    protected OnSucceedCB onChangeDescCB;//delegate nothing but telling the object that the display string changed

    protected DelegateStringArr quipDelegate;

    public OnSucceedCB onReUpdate;

    public virtual float GetFailTimer() {
        return 0f;
    }
    public virtual float GetTimerDisplayed() {
        return GetFailTimer();
    }

    public void AddQuipDel(DelegateStringArr del) {
        quipDelegate += del;
    }

    /// <summary>
    /// Delegate equality compares target and method, so this returns false while the objective is
    /// still waiting on a prerequisite.
    /// </summary>
    public bool IsTracking() {
        return updateDelegate == UpdateTrack;
    }

    public void AddOnChangeDesc(OnSucceedCB cb) {
        onChangeDescCB += cb;
    }

    public void AddOnSucceedCB(OnSucceedCB cb) {
        onsucceedCB += cb;
    }

    public bool DisStrChange() {
        return hasDispStrChange;
    }

    public virtual string GetDescription() {
        return description;
    }

    public virtual string GetDisplayStr() {
        return description;
    }

    public bool IsComplete() {
        return succeededFlag;
    }

    public bool IsFailedOrCompleted() {
        return (succeededFlag||failedFlag);
    }

    /// <summary>
    /// A second call does nothing while either phase is installed, so tracking cannot restart until
    /// StopTrack clears it.
    /// </summary>
    public void StartTrack() {
        if(updateDelegate != null) {
            return;
        }
        updateDelegate = UpdateCheckStartTrack;
        UpdateCheckStartTrack();
    }

    /// <summary>
    /// This runs OnStopTrack even if OnStartTrack never ran. The subclasses shown guard their
    /// unregistering with hasDel for that case.
    /// </summary>
    public void StopTrack(bool doQuip=true) {
        if(updateDelegate == null) {
            return;
        }
        OnStopTrack();
        if(doQuip&&quipDelegate != null) {
            quipDelegate(endQuips, false);
        }
        updateDelegate = null;
    }

    public bool ObjEnabled() {
        if(preReq == null) {
            return true;
        }
        if(preReq.succeededFlag) {
            return true;
        }
        return false;
    }

    void Update() {
        if(GlobalConsts.gamePause) {
            return;
        }
        if(updateDelegate != null) {
            updateDelegate();
        }
    }

    protected virtual void UpdateTrack() {
        
    }

    protected virtual void OnStartTrack() {

    }

    protected virtual void OnStopTrack() {

    }

    /// <summary>
    /// StartTrack calls this once immediately, so an objective with no prerequisite, or one already
    /// met, starts tracking in the same frame.
    /// </summary>
    protected void UpdateCheckStartTrack() {
        if(preReq == null) {
            OnStartTrack();
            if(quipDelegate != null) {
                quipDelegate(startQuips, true);
            }
            updateDelegate = UpdateTrack;
            return;
        }

        if(!preReq.succeededFlag) {
            return;
        }
        
        OnStartTrack();
        if(quipDelegate != null) {
            quipDelegate(startQuips, true);
        }
        updateDelegate = UpdateTrack;
    }
}
