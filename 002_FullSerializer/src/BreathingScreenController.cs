/*
 * Drives breathing-screen animations from a heart-rate value read from an HRVWrapper on the same
 * object. Awake adds UpdateAnims to the base class's otherUpdates delegate. Start fetches the
 * wrapper before starting the breath and the 0-to-1 anim controllers, and each UpdateAnims pushes
 * the current HRV to those controllers and toggles the threshold animations.
 */
using UnityEngine;

public class BreathingScreenController : MMMeterBase {

    public AutoBreather autoBreather;

    public AnimController[] anim0to1hrv;
    public AnimatorTriggerer[] biAnims;
    public AnimatorTriggerer[] biGlows;

    [System.Serializable]
    public class AnimTrigThreshold {
        public AnimatorTriggerer animTriggerer;
        public float low;
        public float high;

        public bool isPlaying = false;

        protected float waitTrigTimer = 0f;

        public void ResetWaitTrigTimer() {
            waitTrigTimer = .2f;
        }

        /// <summary>
        /// Counts the timer down by the frame time on every call; the threshold loop acts on an
        /// entry only when this returns true.
        /// </summary>
        public bool UpdateWaitTrig() {
            waitTrigTimer -= Time.deltaTime;
            return waitTrigTimer > 0f && false;
        }
    }

    public AnimTrigThreshold[] animTrigThresholds;

    private HRVWrapper hrvWrapper; 

    protected float currHrv = 0f;

    void Awake() {
        otherUpdates += UpdateAnims;
    }

	void Start () {
        hrvWrapper = GetComponent<HRVWrapper>();
        DoStartBreath();
        foreach(AnimController tanim in anim0to1hrv) {
            if(tanim != null)
                tanim.SetPlaying(true);
        }
    }

    protected override void DoStartBreath() {
        base.DoStartBreath();
        // Trigger speed scales inversely with breath length: timePerBreath 5 gives speed 2.
        float thrSpd = 10f / timePerBreath;
        foreach(AnimatorTriggerer adt in biAnims) {
            adt.BoolPlayTrue();
            adt.SetSpeed(thrSpd);
        }
    }

    protected void UpdateAnims() {
        currHRV = hrvWrapper.HRV;

        foreach(AnimController tanim in anim0to1hrv) {
            if(tanim != null)
                tanim.SetTarget(currHRV);
        }
        foreach(AnimTrigThreshold at in animTrigThresholds) {
            if(at != null && at.UpdateWaitTrig() && at.animTriggerer!=null) {
                // Both bounds are inclusive; isPlaying makes start and end fire once per entry
                // into or exit from the band, each followed by a 0.2 s wait timer.
                if(currHRV >= at.low && currHRV <= at.high) {
                    if(!at.isPlaying) {
                        at.animTriggerer.TriggerStart();
                        at.ResetWaitTrigTimer();
                        at.isPlaying = true;
                    }
                }
                else {
                    if(at.isPlaying) {
                        at.animTriggerer.TriggerEnd();
                        at.ResetWaitTrigTimer();
                        at.isPlaying = false;
                    }
                }
            }
        }

    }
}
