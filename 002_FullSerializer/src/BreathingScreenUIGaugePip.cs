using UnityEngine;

/// <summary>
/// A gauge pip whose fraction moves toward a target fraction every frame.
/// </summary>
public class BreathingScreenUIGaugePip : MonoBehaviour
{
	public float lerpSpd = 5.0f;

	protected float currFrac = 0.0f;
	protected float targetFrac = 0.0f;

	public void Init ()
	{
		currFrac = targetFrac = 0.0f;
	}

	/// <summary>
	/// A forced target is also taken as the current fraction at once.
	/// </summary>
	public virtual void SetTargetFrac (float frac, bool force = false)
	{
		targetFrac = frac;
		if (force)
			currFrac = frac;
	}

	public void SetCurrFrac (float frac, bool setTarget = false, bool updateNow = false)
	{
		currFrac = frac;
		if (setTarget)
			targetFrac = frac;
		if (updateNow)
			UpdateLerpPos();
	}

	public float GetFrac ()
	{
		return currFrac;
	}

	public virtual void Reset ()
	{
	}

	protected virtual void UpdateLerpPos ()
	{
	}

	void Update ()
	{
		currFrac = Mathf.Lerp(currFrac, targetFrac, lerpSpd * Time.deltaTime);
		UpdateLerpPos();
	}
}
