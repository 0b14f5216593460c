/*
 * Fills a mana pool over time at a rate set by a heart-rate-variability reading from HRVWrapper,
 * drives meter animations and raises change events. Update copies the reading each frame and then
 * calls updateDelegate. StartGatherMana fills that delegate with the gathering step and the HRV
 * band check, and StopGatherMana removes them, so until StartGatherMana runs, mana changes only
 * through SetMana or UseMana. Start replaces the per-instance rates with the shared static ones.
 */
using UnityEngine;

public class CotSManaAccumulator : MonoBehaviour
{
	public static float s_ppsMax = .8f;
	public static float s_ppsMin = .1f;
	public	int				maxMana				= 10;
	public	float			powerPerSecondMax	= 1.0f;
	public	float			powerPerSecondMin	= 0.33333f;

	public	AnimController	meter;
	public	AnimController[]	meterOther;
	public	TextBouncer		meterText;
	public	GlobalConsts.DelegateVoid	onManaChange;
	public	GlobalConsts.DelegateVoid	onGlowThresholdChange;
	public	AnimController[]	manaMeter;
	public	AnimatorTriggerer[]	manaPing;
	
	public		HRVWrapper	hrvWrapper;
	protected	float		currHrv					= 0.0f;
	protected	GlobalConsts.DelegateVoid	updateDelegate;
	protected	float		currMana				= 0.0f;
	protected	float		hrvThresholdLo			= 0.0f;
	// The band starts empty, so the first reading sets it and fires the glow event.
	protected	float		hrvThresholdHi			= 0.0f;
	protected	int			nextMana				= 1;
	protected	float		manaScale				= 1.0f;

#region Public Methods
	public void	SetManaScale( float val )
	{
		manaScale		= val;
	}
	
	public void	SetMana( float val )
	{
		currMana		= val;
		
		if( onManaChange != null )
		{
			onManaChange();
		}

		// nextMana is the next whole unit that fires the events: SetMana(3.4) gives 4.
		nextMana		= Mathf.FloorToInt(currMana)+1;

		// While gathering is active, the main meter is updated every frame, so it is only set here
		// when updateDelegate is null.
		if(meter != null && updateDelegate == null)
			meter.SetTarget( currMana / maxMana );
	}
	
	public bool UseMana( float val )
	{
		// When there is not enough mana, the value stays as it is and no event fires.
		if(currMana < val)
			return false;

		currMana	-= val;

		if( onManaChange != null )
		{
			onManaChange();
		}
		
		nextMana	= Mathf.FloorToInt(currMana) + 1;

		return true;
	}
	
	public float GetCurrMana()
	{
		return currMana;
	}

	public virtual void StartGatherMana()
	{
		// Plain assignment replaces any earlier handlers, so calling this twice does not run the
		// step twice per frame.
		updateDelegate					= UpdateGatherMana;
		updateDelegate					+= UpdateCheckHrvThresholdChange;
		
		if( meter != null )
		{
			meter.SetPlaying( true );
		}
		
		if( meterOther != null )
		{
			foreach( AnimController om in meterOther )
			{
				if(om != null)
					om.SetPlaying( true );
			}
		}
	}

	public virtual void StopGatherMana()
	{
		updateDelegate					-= UpdateCheckHrvThresholdChange;
		updateDelegate					-= UpdateGatherMana;
	}
	
	public virtual float	GetHrvScore()
	{
		return currHrv;
	}
#endregion


#region Mono
	void OnDestroy()
	{
		onManaChange					= null;
	}

	void Start()
	{
		hrvWrapper						= GetComponent<HRVWrapper>();

		powerPerSecondMax				= CotSManaAccumulator.s_ppsMax;
		powerPerSecondMin				= CotSManaAccumulator.s_ppsMin;

		if( meter != null )
		{
			meter.SetPlaying( true );
		}
		
		if( meterOther != null )
		{
			foreach( AnimController om in meterOther )
			{
				if(om != null)
					om.SetPlaying( true );
			}
		}

		foreach( AnimController am in manaMeter )
		{
			am.SetPlaying( true );
		}
	}

	void Update()
	{
		currHrv					= hrvWrapper.HRV;

		if(updateDelegate != null)
			updateDelegate();
	}
#endregion

#region Protected Methods
	protected virtual void	UpdateGatherMana()
	{
		if(GlobalConsts.gamePause)
			return;
		
		if(currMana > maxMana)
			return;
		
		float		dt			= Time.deltaTime;
		float		amtGained	= 0.0f;
		
		// A reading at or below 0.1 gives the minimum rate, and above that the rate rises linearly
		// up to the maximum at 1.0. With rates 0.1 and 0.8 and a reading of 0.55, the fraction is
		// 0.45/0.9 = 0.5 and the rate is 0.1 + 0.5*0.7 = 0.45 per second, which is then scaled by
		// manaScale.
		if(currHrv <= 0.1f)
			amtGained			= powerPerSecondMin;
		else
		{
			amtGained			= (currHrv - 0.1f) / (1.0f - 0.1f);
			amtGained			= powerPerSecondMin + (amtGained * (powerPerSecondMax - powerPerSecondMin));
		}
		
		currMana				+= (amtGained * dt * manaScale);
		
		if(currMana > maxMana)
			currMana			= maxMana;
		
		if(meter != null)
			meter.SetTarget(currMana / maxMana);
		
		if(meterOther != null)
		{
			foreach(AnimController om in meterOther)
			{
				if(om != null)
					om.SetTarget(currMana / maxMana);
			}
		}
		
		if(meterText != null)
			meterText.text		= Mathf.FloorToInt(currMana).ToString();

		{
			bool	manaTriggered	= false;

			// Crossing a whole unit sets nextMana to floor + 1, so each frame fires at most one
			// event and one ping, even if it skips more than one unit.
			if(currMana >= nextMana)
			{
				manaTriggered		= true;
				nextMana			= Mathf.FloorToInt(currMana) + 1;
				
				if( onManaChange != null )
				{
					onManaChange();
				}
				
				if(manaPing != null && manaPing.Length > 0)
				{
					foreach( AnimatorTriggerer at in manaPing )
					{
						at.TriggerStart();
					}
				}
			}
			
			if(manaMeter != null)
			{
				// The per-unit meter shows the fraction of the current unit (3.7 shows 0.7), and a
				// full pool shows 1.
				float	t	= currMana % 1.0f;

				if(currMana >= maxMana)
				{
					t		= 1.0f;
				}
				
				foreach(AnimController om in manaMeter)
				{
					om.SetTarget( t );
					
					// On a new unit, the position is snapped to the new fraction as well as the
					// target being set.
					if(manaTriggered)
						om.SetCurrPos(t, false);
				}
			}
		}
	}
	
	protected void	UpdateCheckHrvThresholdChange()
	{
		// Nothing changes while the reading stays inside the current band. Otherwise the band
		// becomes one of [0,0.2), [0.2,0.3), [0.3,0.6) or 0.6 and above, and the glow event fires.
		if(currHrv > hrvThresholdLo && currHrv <= hrvThresholdHi)
			return;
		
		if(currHrv < 0.2f)
		{
			hrvThresholdLo			= 0.0f;
			hrvThresholdHi			= 0.2f;
		}
		else
		if(currHrv < 0.3f)
		{
			hrvThresholdLo			= 0.2f;
			hrvThresholdHi			= 0.3f;
		}
		else
		if(currHrv < 0.6f)
		{
			hrvThresholdLo			= 0.3f;
			hrvThresholdHi			= 0.6f;
		}
		else
		{
			hrvThresholdLo			= 0.6f;
			hrvThresholdHi			= 1.0f;
		}
		
		if(onGlowThresholdChange != null)
			onGlowThresholdChange();
	}
#endregion
}
