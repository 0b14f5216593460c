/*
 * Status effect visual that adds a second ping animation and turns a ping pivot to match the
 * rotation of the affected card's main pivot. Init takes that pivot from the card's stack token,
 * or else from a player card's champion frame. A manual ping sets turnPivotFlag, and the next
 * Update applies the rotation once.
 */
using UnityEngine;

public class PanicSFXController : StatusFXBaseController {
    public AnimEventController pingAnim2;

    public Transform pingPivot;

    protected Transform mainPivot;

    protected bool turnPivotFlag = false;

	// Update is called once per frame

	void Update () {
        if(updateDelegate != null) {
            updateDelegate();
        }

        
        if(waitDestroyDelegate != null) {
            waitDestroyDelegate();
        }

        if(turnPivotFlag) {
            turnPivotFlag = false;
            if(pingPivot!=null&& mainPivot != null) {
                pingPivot.localEulerAngles = mainPivot.localEulerAngles;
            }
            else if(pingPivot != null) {
                // Without a main pivot the angle is random. The integer Range excludes 360, so it
                // gives 0 to 359 degrees.
                pingPivot.localEulerAngles = new Vector3(0f, 0f, Random.Range(0, 360));
            }
        }
	}

    public override void Init(CardBase targetCard, CardBase.EffectsData.EFFECT effect) {
        base.Init(targetCard, effect);

        if(currToken != null) {
            mainPivot = currToken.mainPivot;
        } else if(targetCard.IsPlayerCard()) {
            PlayerCardGO pcGO = targetCard.GetCardGO() as PlayerCardGO;
            mainPivot = pcGO.championFrame.mainPivot;
        }
    }

    public override void PingFXManual() {
        pingAnim2.TriggerStart();
        turnPivotFlag = true;
    }


    protected override void Reset() {
        base.Reset();
        mainPivot = null;
        turnPivotFlag = false;
    }
}
