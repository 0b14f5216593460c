/*
 * Drives the Animator on its own GameObject through triggers, bools, integers, speed and state
 * jumps, and forwards start, end and play-bool calls to other components of this type chosen by
 * index. Awake looks up the Animator once, and the methods that use it do nothing when none was
 * found. Most of the trigger and bool methods first activate the GameObject and re-enable the
 * Animator, so they also work on a hidden or paused object.
 */
using UnityEngine;

public class AnimatorTriggerer : MonoBehaviour {
    public string    startTrigger = "Start";
    public string    endTrigger   = "End";
    public string    playBool     = "Play";
    public float     startPB = 0f;       // start playback
    public AnimatorTriggerer[] otherTriggers;
    public string[] soundIds;

    protected Animator   anim;

    void Awake() {
        anim = GetComponent<Animator>();
    }

    protected virtual void Start() {
        // startPB is passed as Play's normalized time, so 0.5 would start the clip halfway; the
        // default of zero skips this call.
        if (anim != null && startPB != 0f) anim.Play(0, 0, startPB);
    }

    public void PlaySound(int idx) {
        // Indices outside soundIds are ignored.
        if (idx < 0 || idx >= soundIds.Length) return;
        SoundManager.PlayAudio(soundIds[idx], false);
    }

    public virtual void SetIntParam(string val, int valInt) {
        if (anim == null) return;
        anim.SetInteger(val, valInt);
    }

    public void TriggerStartOther(int idx) {
        // Each forwarding method ignores a missing array, an out-of-range index or an empty slot,
        // then calls the matching method on that target.
        if (otherTriggers == null || idx < 0 || idx >= otherTriggers.Length || otherTriggers[idx] == null) return;
        otherTriggers[idx].TriggerStart();
    }
    public void TriggerEndOther(int idx) {
        if (otherTriggers == null || idx < 0 || idx >= otherTriggers.Length || otherTriggers[idx] == null) return;
        otherTriggers[idx].TriggerEnd();
    }
    public void BoolPlayTrueOther(int idx) {
        if (otherTriggers == null || idx < 0 || idx >= otherTriggers.Length || otherTriggers[idx] == null) return;
        otherTriggers[idx].BoolPlayTrue();
    }
    public void BoolPlayFalseOther(int idx) {
        if (otherTriggers == null || idx < 0 || idx >= otherTriggers.Length || otherTriggers[idx] == null) return;
        otherTriggers[idx].BoolPlayFalse();
    }



    public virtual void BoolPlayTrue(string trig = "") {
        gameObject.SetActive(true);
        if (anim == null) return;
        anim.enabled = true;

        // An empty trig falls back to playBool: BoolPlayTrue() sets "Play", while
        // BoolPlayTrue("Open") sets "Open".
        if (trig == System.String.Empty) anim.SetBool(playBool, true);
        else                            anim.SetBool(trig, true);
    }

    public virtual void BoolPlayFalse(string trig = "") {
        gameObject.SetActive(true);
        if (anim == null) return;
        anim.enabled = true;
        if (trig == System.String.Empty) anim.SetBool(playBool, false);
        else                            anim.SetBool(trig, false);
    }

    public virtual void SetBool(string id, bool val) {
        gameObject.SetActive(true);
        if (anim == null) return;
        anim.enabled = true;
        anim.SetBool(id, val);
    }

    public void TriggerStart() {
        gameObject.SetActive(true);
        if (anim == null) return;
        anim.enabled = true;
        anim.SetTrigger(startTrigger);
    }

    public void TriggerEnd() {
        gameObject.SetActive(true);
        if (anim == null) return;
        anim.enabled   = true;

        anim.SetTrigger(endTrigger);
    }

    public void TriggerStr(string trig) {
        // Unlike its siblings, this returns before activating the GameObject when there is no
        // Animator.
        if (anim == null) return;
        anim.enabled = true;

        gameObject.SetActive(true);
        anim.SetTrigger(trig);
    }

    public void Reset(string startState = "") {

        if (anim != null) {
            // A zero transition duration on layer 0 makes the cross-fade an instant jump to the
            // state at normalized time startPB.
            if (startState == System.String.Empty) anim.CrossFade(0, 0, 0, startPB);
            else                                   anim.CrossFade(startState, 0, 0, startPB);
        }
    }

    public void SetSpeed(float val) {
        if (anim == null) return;
        anim.speed = val;
    }
    public float GetSpeed() {
        // Requires an Animator to have been found in Awake.
        return anim.speed;
    }

}
