/*
 * Turns a 0 to 1 fraction into a needle angle between minRot and maxRot, on the pivot's local z
 * axis or on y when useYAxis is set. Without useLerp, SetFrac writes the angle at once. With
 * useLerp, SetFrac only sets targetAngle, and Update eases currRot toward it each frame.
 */
using UnityEngine;

public class NeedleMeter : MonoBehaviour
{
    public Transform needlePivot;
    public float minRot = 0f;
    public float maxRot;
    public float lerpSpd = 5f;
    public bool useYAxis;
    public bool useLerp;

    protected float currRot;
    protected float currFrac;
    protected float targetAngle;
    protected UpdatePivot updatePivot;

    public void SetFrac(float frac)
    {
        currFrac = Mathf.Max(0f, Mathf.Min(1f, frac));

        if (useLerp)
        {
            // Example: minRot 0, maxRot 180 and frac 0.25 give 45 degrees.
            targetAngle = currFrac * (maxRot - minRot) + minRot;
        } else {
            currRot = currFrac * (maxRot - minRot) + minRot;

            if (needlePivot == null)
            {
                return;
            }

            Vector3 rot = needlePivot.transform.localEulerAngles;

            if (!useYAxis)
            {
                rot.z = currRot;
            }
            else
            {
                rot.y = currRot;
            }

            needlePivot.transform.localEulerAngles = rot;
        }
    }

	/// <summary>
	/// needlePivot must be set here, as it is read without a null check. currRot starts from the
	/// pivot's current angle, so a lerping needle swings from there to minRot.
	/// </summary>
	void Awake () 
	{
        if (!useYAxis)
        {
            currRot = needlePivot.localEulerAngles.z;
        }
        else
        {
            currRot = needlePivot.localEulerAngles.y;
        }

        SetFrac(0f);
	}
	
	void Update ()
	{
        if (useLerp)
        {
            UpdateLerp();
        }
	}

    protected void UpdateLerp()
    {
        // Stops once currRot is approximately at the target, leaving the pivot untouched.
        if (needlePivot == null || Mathf.Approximately(currRot, targetAngle))
        {
            return;
        }

        // The factor is Time.deltaTime times lerpSpd, about 0.083 at 60 fps with the default 5, so
        // each frame closes about 8% of the gap.
        currRot = Mathf.Lerp(currRot, targetAngle, Time.deltaTime * lerpSpd);
        Vector3 rot = needlePivot.transform.localEulerAngles;

        if (!useYAxis)
        {
            rot.z = currRot;
        }
        else
        {
            rot.y = currRot;
        }

        needlePivot.transform.localEulerAngles = rot;
    }

    protected delegate void UpdatePivot();
}
