/*
 * Eases this object's position toward a stored point, in world or local space depending on
 * atLocalPos. LerpToTarget stores the point and puts the matching step into updateDelegate. Update
 * runs that step each frame until StopLerp clears it. Each step closes lerpSpeed times deltaTime
 * of the gap, then switches to a fixed 0.1-unit-per-second step near the end so the position lands
 * exactly.
 */
using UnityEngine;

public class LerpToPos : MonoBehaviour
{
    public bool atLocalPos = false;
    public bool lerpAtStart = false;
    public Transform target;
    protected Vector3 targetPos;
    public float lerpSpeed = 2f;
    public float minSpeed = 0.1f;

    public GlobalConsts.DelegateVoid updateDelegate;

    /// <summary>
    /// atLocalPos is read here, not every frame, so changing it afterwards only matters on the next
    /// call.
    /// </summary>
    public void LerpToTarget(Vector3 val)
    {
        targetPos = val;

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
                LerpToTarget(target.localPosition);
            } else {
                LerpToTarget(target.position);
            }
        }
    }

    public void StopLerp()
    {
        updateDelegate = null;
    }

    /// <summary>
    /// Needs target when lerpAtStart is set, because unlike the parameterless LerpToTarget this
    /// path has no null check.
    /// </summary>
    void Awake()
	{
		if (lerpAtStart)
        {
            if (atLocalPos)
            {
                LerpToTarget(target.localPosition);
            } else {
                LerpToTarget(target.position);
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
        if (targetPos == transform.position)
        {
            return;
        }

        Vector3 diff = Vector3.Lerp(transform.position, targetPos, lerpSpeed * Time.deltaTime);
        float neatRound = 0.1f * Time.deltaTime;

        // Example: at 60 fps the threshold is about 0.0017 units. A smaller proportional step is
        // replaced by MoveTowards, which stops at the target.
        if (neatRound > Vector3.Distance(diff, transform.position))
        {
            diff = Vector3.MoveTowards(transform.position, targetPos, neatRound);
        }

        transform.position = diff;
    }

    protected void UpdateLerpLocal()
    {
        if (targetPos == transform.localPosition)
        {
            return;
        }

        Vector3 diff = Vector3.Lerp(transform.localPosition, targetPos, lerpSpeed * Time.deltaTime);
        float neatRound = 0.1f * Time.deltaTime;

        if (neatRound > Vector3.Distance(diff, transform.localPosition))
        {
            diff = Vector3.MoveTowards(transform.localPosition, targetPos, neatRound);
        }

        transform.localPosition = diff;
    }
}
