/*
 * Scales a target up to pulseSize times the scale captured in Awake and then back, driven by a
 * per-frame delegate. Pulse starts the PulseUp phase. When its timer runs out, PulseUp hands over
 * to PulseDown, which restores the original scale and clears the delegate so Update does nothing
 * until the next Pulse.
 */
using UnityEngine;

public class ScalePulser : MonoBehaviour {
    public GameObject target;

    public float pulseSize = 1.2f;
    public float pulseTime = 0.1f;
    protected float pulseUpTime = 0.01f;
    public bool pulseOnStart;

    protected float timer = 0f;
    protected Vector3 oriScale;
    protected Vector3 pulseScale;

    protected GlobalConsts.DelegateVoid updateDelegate;

    //==========================
    public void Pulse() {
        if(target == null) {
            target = gameObject;
        }
        timer = pulseUpTime;

        // The later assignment wins, so the up phase starts at pulseTime/2. Lerp clamps its
        // factor, so with pulseTime 0.1 and pulseUpTime 0.01 the scale holds at oriScale until
        // timer falls under 0.01.
        timer = pulseTime*0.5f;
        updateDelegate = PulseUp;
    }
    //==========================

    void Awake() {
        if(target == null) {
            target = gameObject;
        }
        oriScale = target.transform.localScale;
        pulseScale = oriScale*pulseSize;
    }
	// Use this for initialization
	void Start () {
        if(pulseOnStart) {
            Pulse();
        }
	}
	
	// Update is called once per frame
	void Update () {
        if(updateDelegate != null) {
            updateDelegate();
        }
	}

    protected void PulseUp() {
        timer -= Time.deltaTime;
        if(timer < 0f) {
            timer = 0f;
        }
        target.transform.localScale = Vector3.Lerp(oriScale, pulseScale, 1f-timer/pulseUpTime);
        if(timer <= 0f) {
            timer = pulseTime;
            updateDelegate = PulseDown;
        }
    }

    protected void PulseDown() {
        timer -= Time.deltaTime;
        if(timer < 0f) {
            timer = 0f;
            updateDelegate = null;
        }
        // On the frame the timer reaches zero the factor is 1, so the scale lands exactly on
        // oriScale.
        target.transform.localScale = Vector3.Lerp(pulseScale, oriScale, 1f-timer/pulseTime); 
    }
}
