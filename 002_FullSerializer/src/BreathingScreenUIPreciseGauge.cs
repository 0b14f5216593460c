/*
 * Drives two gauge pips through a breathing session: player and opponent. OnIntroStart waits
 * waitGaugeTime, then zeroes the gauges and starts their animations. In live mode, UpdateGauges
 * feeds gauge1 the HRV reading and gauge2 the opponent's cast power, with a sine wobble for the
 * AI. In accumulated mode, set when the casting sequence does not use its final count, gauge1
 * follows the sequence's magic power and gauge2 sums the opponent's HRV score over the session.
 * OnDoneBreath snaps both gauges to the final powers and stops the effects.
 */
using UnityEngine;

public class BreathingScreenUIPreciseGauge : BreathingScreenUINoGauge
{
	public float waitGaugeTime = 1.0f;
	// For gauge 2 that is not controlable by player.
	public float aiHrvVariance = 0.2f;
	public float aiHrvOscillateMin = 2.0f;
	public float aiHrvOscillateMax = 9.0f;
	public BreathingScreenUIGaugePip gauge1;
	public BreathingScreenUIGaugePip gauge2;
	public ParticlePlayground.PlaygroundParticlesC[] gaugeFx;
	public AnimatorTriggerer gaugeAnim;
	public AnimController gaugeAnimC;
	public MSCastingSequence msCastingSequence;


	private HRVWrapper hrvWrapper;
	protected float maxDuration = 1.0f;
	protected float randomAIHrvMultiplier = 0.0f;
	protected const float halfPi = Mathf.PI * 0.5f;


	protected float aiHrv = 0.0f; // Used when AI.
	protected bool accumulatedPow = false;
	protected float oppAccumulated = 0.0f;

	public override void OnIntroStart ()
	{
		base.OnIntroStart ();

		updateDelegate = UpdateWaitGaugeIn;
		timer = waitGaugeTime;
		// Clears the previous session's opponent total so each intro starts from zero.
		oppAccumulated = 0;
	}

	public override void StartBreathing(float duration)
	{
		base.StartBreathing(duration);

		if(gaugeFx != null)
		{
			foreach(ParticlePlayground.PlaygroundParticlesC fxP in gaugeFx)
			{
				if(fxP != null)
				{
					fxP.Emit(true);
				}
			}
		}
		// The timer runs from duration down to 0, so the sine argument spans Range(2,9)·π.
		// Example: a duration of 10 and a pick of 4 gives 0.4π per second, which is two full
		// cycles over the session.
		randomAIHrvMultiplier = UnityEngine.Random.Range(aiHrvOscillateMin, aiHrvOscillateMax) * Mathf.PI / duration;
		maxDuration = duration;
		timer = duration;
		updateDelegate = UpdateGauges;
	}

	public override void OnDoneBreath(GlobalConsts.DelegateVoid doneOutroCB, int pow, int pow2 = -1)
	{
		// Override opponent power for accumulated mode.
		if(oppAccumulated > pow2)
		{
			// Turns the accumulated fraction into the 0–10 power scale. Example: pow2 = -1 (the
			// default) and oppAccumulated = 0.73 give pow2 = 7.
			pow2 = Mathf.FloorToInt(oppAccumulated * 10.0f);
		}

		base.OnDoneBreath(doneOutroCB, pow, pow2);

		// Only the live gauge loop is cleared; any other update stage is left in place.
		if(updateDelegate == UpdateGauges)
		{
			updateDelegate = null;
		}

		if(gaugeAnim != null)
		{
			gaugeAnim.TriggerEnd();
		}
		if(gaugeAnimC != null)
		{
			gaugeAnimC.TriggerEnd();
		}
		if(gauge1 != null)
		{
			// Maps the 0–10 power onto a 0–1 fraction, so pow 6 becomes 0.6.
			gauge1.SetCurrFrac(pow * 0.1f, true, true);
			gauge1.Reset();
		}
		if(gauge2 != null)
		{
			gauge2.SetCurrFrac(pow2 * 0.1f, true, true);
			gauge2.Reset();
		}
		if(gaugeFx != null)
		{
			foreach(ParticlePlayground.PlaygroundParticlesC fxP in gaugeFx)
			{
				fxP.Emit(false);
			}
		}
	}
	
	private void Start ()
	{
		hrvWrapper = GetComponent<HRVWrapper>();
		if (msCastingSequence != null)
		{
			// Stays false when no casting sequence is assigned, which selects live mode.
			accumulatedPow = ! (msCastingSequence.useFinalCount);
		}

		// Use this if touch?
		DoStartInit();
		if(gaugeFx != null)
		{
			foreach(ParticlePlayground.PlaygroundParticlesC fxP in gaugeFx)
			{
				fxP.Emit(false);
			}
		}
	}

	protected void UpdateWaitGaugeIn()
	{
		// Wait until done.
		if(timer > 0)
			return;

		// Determine if should really increase.
		if(accumulatedPow)
		{
			// In accumulated mode the gauges stay still until StartBreathing installs
			// UpdateGauges. In live mode they follow HRV straight after the intro.
			updateDelegate = null;
		} else
		{
			updateDelegate = UpdateGauges;
		}
		if(gauge1 != null)
		{
			gauge1.SetTargetFrac(0.0f, true);
		}
		if(gauge2 != null)
		{
			gauge2.SetTargetFrac(0.0f, true);
		}
		if(gaugeAnim != null)
		{
			gaugeAnim.TriggerStart();
		}
		if(gaugeAnimC != null)
		{
			gaugeAnimC.TriggerStart();
		}
	}

	protected void UpdateGauges()
	{
		if(accumulatedPow)
		{
			UpdateGaugesAccumulated();
			return;
		}
		if(gauge1 != null)
		{
			gauge1.SetTargetFrac(hrvWrapper.HRV);
		}
		if(mspc2 != null)
		{
			float val = mspc2.GetCastPower() * 0.1f;
			if(mspc2 == MSPlayerAI.playerAI)
			{
				// With a variance of 0.2, the factor swings between 0.6 and 1.0. The halfPi phase
				// makes it exactly 1.0 when the timer reaches 0. Example: a cast power of 7 gives
				// values from 0.42 to 0.7.
				val *= (1.0f - aiHrvVariance + Mathf.Sin(timer * randomAIHrvMultiplier + halfPi) * aiHrvVariance);
			}
			if(gauge2 != null)
			{
				gauge2.SetTargetFrac(val);
			}
		}
	}

	protected void UpdateGaugesAccumulated()
	{

		if(gauge1 != null)
		{
			gauge1.SetTargetFrac(msCastingSequence.GetMagicPowerFrac() * 0.1f);
		}
		if(mspc2 != null)
		{
			float val = mspc2.GetHrvScore();
			// Dividing by the session length makes a constant score s reach s at the end. Example:
			// 0.8 held for a 10 s session ends at 0.8.
			oppAccumulated += Time.deltaTime * val / maxDuration;
			if(gauge2 != null)
			{
				gauge2.SetTargetFrac(oppAccumulated);
			}
		}
	}
}
