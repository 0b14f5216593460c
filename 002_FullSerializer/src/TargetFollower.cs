/*
 * Moves this object toward a target's position plus an offset on each physics step, closing a
 * fixed fraction of the remaining gap. Options add a distance cap, an x-only mode, rotation easing
 * toward zero, and an automatic stop once close enough. Start begins following if a target is
 * assigned, and StopFollowing can snap back to the position recorded in Awake.
 */
using UnityEngine;

public class TargetFollower : MonoBehaviour {
    public GameObject target;

    public float lerpSpeed = 1f;

    public bool followY = true;

    public bool useMaxDist = false;
    public bool stopOnReach;
    public bool stopOnDisable;

    public float maxDist = 0f;

    public Vector3 offset;

    public bool followRot;

    protected Vector3 startPos;

    protected bool following;
    protected Vector3 targetPos;

    //==============
    public void StartFollowing() {
        // Following never begins without a target, so LerpToTarget's own null check matters only
        // if the target is cleared later.
        if(target == null) {
            return;
        }
        following = true;
    }

    public bool IsFollowing() {
        return following;
    }

    public void StopFollowing(bool returnToStart = false) {
        following = false;
        if(returnToStart) {
            transform.position = startPos;
        }
    }

    void Awake() {
        // Recorded as a world position; StopFollowing(true) returns here.
        startPos = transform.position;
    }

    void OnDisable() {
        if(stopOnDisable) {
            StopFollowing(false);
        }
    }

    // Use this for initialization
    void Start() {
        if(target != null) {
            StartFollowing();
        }
    }

    void FixedUpdate() {
        if (following) {
            LerpToTarget();
        }
    }

    protected void LerpToTarget() {
        if(target == null) {
            return;
        }

        bool doneLerp = true;

        if (followY) {
            targetPos = target.transform.position + offset;
            // Example: lerpSpeed 5 with a 0.02 s physics step closes 10% of the remaining gap per
            // step, so the object approaches the target but never lands exactly on it.
            transform.position = Vector3.Lerp(transform.position, targetPos, Time.deltaTime * lerpSpeed);

            if (useMaxDist) {
                float d = Vector3.Distance(transform.position, targetPos);
                if (d > maxDist) {
                    // Pulls the object straight toward the target by the excess, leaving it
                    // exactly maxDist away.
                    transform.position = transform.position + (targetPos - transform.position).normalized * (d - maxDist);
                }
            }

            // A squared distance of 0.001 means within about 0.032 units.
            if (stopOnReach && (Vector3.SqrMagnitude(targetPos - transform.position)>0.001f)) {
                doneLerp = false;
            }
        } else {
            Vector3 pos = transform.position;
            // In this mode only x follows; y and z stay where they are, and stopOnReach waits for
            // x alone.
            pos.x = Mathf.Lerp(pos.x, target.transform.position.x + offset.x, Time.deltaTime * lerpSpeed);
            transform.position = pos;

            float dx = target.transform.position.x + offset.x - pos.x;
            if (stopOnReach && (dx * dx > 0.001f)) {
                doneLerp = false;
            }
        }
        if (followRot) {
            Vector3 rot = transform.localEulerAngles;
            // LerpAngle takes the short way around, so 350° eases up toward 360° rather than back
            // through 180°.
            rot.x = Mathf.LerpAngle(rot.x, 0, Time.deltaTime * lerpSpeed);
            rot.y = Mathf.LerpAngle(rot.y, 0, Time.deltaTime * lerpSpeed);
            rot.z = Mathf.LerpAngle(rot.z, 0, Time.deltaTime * lerpSpeed);
            transform.localEulerAngles = rot;

            Vector3 rotNow = transform.localEulerAngles;
            // DeltaAngle(0, a) maps, for example, 350° to −10°, so angles just below 360 count as
            // near zero.
            Vector3 rotDelta = new Vector3(Mathf.DeltaAngle(0f, rotNow.x), Mathf.DeltaAngle(0f, rotNow.y), Mathf.DeltaAngle(0f, rotNow.z));
            if (stopOnReach && (Vector3.SqrMagnitude(rotDelta) > 0.001f)) {
                doneLerp = false;
            }
        }

        // Stops only when every enabled check passed on this step.
        if (stopOnReach) {
            if (doneLerp) {
                StopFollowing();
            }
        } 
    }
}
