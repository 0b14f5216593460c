/*
 * Computer-driven mana pool. Its own Update runs the gathering delegate and then autoDelegate, and
 * it does not copy the reading each frame. When StartGatherMana enables UpdateAutoHrvSetter, that
 * method replaces currHrv every 4 to 6 seconds (by default) with the wrapper's reading plus a
 * random offset, kept between minHrv and maxHrv.
 */
using UnityEngine;

public class CotSManaAccumulatorAI : CotSManaAccumulator
{
	public	float	minHrv			= 0.1f;
	public	float	maxHrv			= 0.8f;
	public	float	hrvVarianceUp	= 0.2f;
	public	float	hrvVarianceDown	= -0.2f;
	public	float	hrvChangeTimeMin		= 4.0f;
	public	float	hrvChangeTimeMax		= 6.0f;
	protected GlobalConsts.DelegateVoid	autoDelegate;
	protected	float	autoTimer			= 0.0f;

#region Public Methods
	public override void StartGatherMana()
	{
		base.StartGatherMana();

		autoDelegate		= UpdateAutoHrvSetter;
	}

	public override void StopGatherMana()
	{
		base.StopGatherMana();
		autoDelegate		-= UpdateAutoHrvSetter;
	}
#endregion

#region Mono
	void Start()
	{
		hrvWrapper						= GetComponent<HRVWrapper>();
		
		currHrv							= hrvWrapper.HRV;

		powerPerSecondMax				= CotSManaAccumulator.s_ppsMax;
		powerPerSecondMin				= CotSManaAccumulator.s_ppsMin;
	}
	
	void Update()
	{
		if(updateDelegate != null)
			updateDelegate();
			
		if(autoDelegate != null)
			autoDelegate();
	}
#endregion

#region Protected Methods
	protected void	UpdateAutoHrvSetter()
	{
		if(GlobalConsts.gamePause)
			return;
		
		// autoTimer starts at 0, so the first call picks a new value at once.
		autoTimer			-= Time.deltaTime;
		if(autoTimer > 0.0f)
			return;
		
		autoTimer			= Random.Range(hrvChangeTimeMin, hrvChangeTimeMax);
		// With a reading of 0.5 and the default offsets, the result falls between 0.3 and 0.7,
		// then it is capped at 0.8 and floored at 0.1.
		currHrv				= Mathf.Min( maxHrv, hrvWrapper.HRV + Random.Range(hrvVarianceDown, hrvVarianceUp) );
		currHrv				= Mathf.Max(minHrv, currHrv);
	}
#endregion
}
