/*
 * Eases this object's rotation toward a stored Euler-angle target, in world or local space
 * depending on atLocalPos. Each LerpToTarget overload stores the target and puts the matching
 * per-frame step into updateDelegate. Update runs that step until StopLerp clears it. Each step
 * closes a share of the remaining gap, then finishes with a small constant step so the angles land
 * on the target.
 */
using UnityEngine;

public class LerpRotater : MonoBehaviour
{
    public bool atLocalPos = false;
    public bool lerpAtStart = false;
    public Transform target;
    /// <summary>
    /// The second end for LerpToFrac. Like target, it must be set before that call, because both
    /// are read there without a null check.
    /// </summary>
    public Transform targetDong;
    protected Vector3 targetLerp;
    public float lerpSpeed = 2f;
    public float minSpeed = 0.1f;

    public GlobalConsts.DelegateVoid updateDelegate;

    public void LerpToTarget(Vector3 val)
    {
        // atLocalPos is read only here, so changing it later takes effect on the next call.
        targetLerp = val;

        if (atLocalPos)
        {
            updateDelegate = UpdateLerpLocal;
        } else {
            updateDelegate = UpdateLerp;
        }
    }

    public void LerpToTarget()
    {
        if (target != null)
        {
            if (atLocalPos)
            {
                LerpToTarget(target.localEulerAngles);
            } else {
                LerpToTarget(target.eulerAngles);
            }
        }
    }

    /// <summary>
    /// Blends the angles of target and targetDong. Vector3.Lerp clamps frac to 0..1, so 0.5 between
    /// (0,0,0) and (0,90,0) aims at (0,45,0).
    /// </summary>
    public void LerpToFrac(float frac)
    {
        if (atLocalPos)
        {
            LerpToTarget(Vector3.Lerp(target.localEulerAngles, targetDong.localEulerAngles, frac));
        } else {
            LerpToTarget(Vector3.Lerp(target.eulerAngles, targetDong.eulerAngles, frac));
        }
    }

    public void StopLerp()
    {
        updateDelegate = null;
    }

    /// <summary>
    /// With lerpAtStart set, target must be assigned, since it is read here without a null check.
    /// </summary>
    void Awake()
	{
		if (lerpAtStart)
        {
            if (atLocalPos)
            {
                LerpToTarget(target.localEulerAngles);
            } else {
                LerpToTarget(target.eulerAngles);
            }
        }
	}

	void Update()
	{
        if (updateDelegate != null)
        {
            updateDelegate();
        }
    }

    protected void UpdateLerp()
    {
        // Unity's Vector3 equality is approximate, so a near match counts as arrived and the step
        // is skipped.
        if (targetLerp == transform.eulerAngles)
        {
            return;
        }

        // With lerpSpeed 2 at 60 fps the factor is about 0.033, closing roughly 3% of the
        // remaining gap each frame.
        Vector3 diff = Vector3.Lerp(transform.eulerAngles, targetLerp, lerpSpeed * Time.deltaTime);
        float neatRound = 0.1f * Time.deltaTime;

        // Once the proportional step drops below 0.1 per second, MoveTowards takes a fixed step
        // that cannot overshoot. The approach then ends on the target instead of creeping forever.
        if (neatRound > Vector3.Distance(diff, transform.eulerAngles))
        {
            diff = Vector3.MoveTowards(transform.eulerAngles, targetLerp, neatRound);
        }

        transform.eulerAngles = diff;
    }

    /// <summary>
    /// Same step as UpdateLerp, but it reads and writes localEulerAngles.
    /// </summary>
    protected void UpdateLerpLocal()
    {
        if (targetLerp == transform.localEulerAngles)
        {
            return;
        }

        Vector3 diff = Vector3.Lerp(transform.localEulerAngles, targetLerp, lerpSpeed * Time.deltaTime);
        float neatRound = 0.1f * Time.deltaTime;

        if (neatRound > Vector3.Distance(diff, transform.localEulerAngles))
        {
            diff = Vector3.MoveTowards(transform.localEulerAngles, targetLerp, neatRound);
        }

        transform.localEulerAngles = diff;
    }
}
