using UnityEngine;

/// <summary>
/// Holds an asset to change visual state to represent the gauge level of something.
/// </summary>
public class BreathingScreenUIGaugePipAnim : BreathingScreenUIGaugePip
{
	/// <summary>
	/// Half-width of the band around the other pip's fraction; inside it this pip pops out, outside
	/// it returns.
	/// </summary>
	public float popoutFracRange = 0.1f;
	public bool doStartTrigger = true;
	public AnimController[] magicPowerPos;
	public AnimatorTriggerer[] bounceAnim;
	public AnimatorTriggerer popOutAnim;
	public BreathingScreenUIGaugePip otherPip;

	protected bool hasStarted = false;
	protected bool hasPopedOut = false;

	protected float prevFrac = 0.0f;

	public override void SetTargetFrac (float frac, bool force = false)
	{
		base.SetTargetFrac (frac, force);

		// The start trigger and playing flag are applied once per run; later calls only move the
		// target until Reset clears hasStarted.
		if (!hasStarted)
		{
			hasStarted = true;
			foreach (AnimController mpp in magicPowerPos)
			{
				if (mpp != null)
				{
					if (doStartTrigger)
						mpp.TriggerStart();
					mpp.SetPlaying(true);
					// Only a forced first call jumps the animations to the fraction, so they don't
					// sweep up from their old position.
					if (force)
						mpp.SetCurrPos(frac);
				}
			}
		}
	}

	public override void Reset ()
	{
		base.Reset ();

		// Only a pip that has started sends the end trigger, so Reset on a fresh pip does nothing
		// to the animations.
		if (hasStarted)
		{
			hasStarted = false;
			foreach (AnimController mpp in magicPowerPos)
			{
				if (mpp != null)
				{
					mpp.TriggerEnd();
					mpp.SetPlaying(false);
				}
			}
		}
		// Zeroing prevFrac lets the bounce check fire again from the first tenth on the next run.
		prevFrac = 0.0f;
	}

	private void Start ()
	{
		Init();
	}
	
	protected override void UpdateLerpPos ()
	{
		base.UpdateLerpPos ();

		// Sets the values of each anim to defined position.
		if (magicPowerPos != null)
		{
			foreach (AnimController mpp in magicPowerPos)
			{
				if (mpp != null)
				{
					mpp.SetTarget(currFrac);
				}
			}
		}

		// Play bounce when we occupy a maginitude of 0.1.
		if (Mathf.FloorToInt(currFrac * 10.0f) > prevFrac * 10.0f)
		{
			foreach (AnimatorTriggerer anim in bounceAnim)
			{
				anim.TriggerStart();
			}
		}

		// Will pop out if we are too close to the other pip
		if(otherPip != null && popOutAnim != null)
		{
			// hasPopedOut makes the pop-out bool change only on crossing the band edge, not every
			// frame.
			if(Mathf.Abs(currFrac - otherPip.GetFrac()) < popoutFracRange) {
			  if(!hasPopedOut) {
			    popOutAnim.BoolPlayTrue();
			    hasPopedOut = true;
			  }
			} else {
			    if(hasPopedOut) {
			      popOutAnim.BoolPlayFalse();
			      hasPopedOut = false;
			    }
			}
		}


		// Stored after the bounce and pop-out checks so the next frame compares against this one.
		prevFrac = currFrac;
	}
}
