/*
 * Variant in which one big fireball absorbs a whole quota of smallFbNeeded × val small hits and
 * pays scoreVal × val when it lands.
 */
using UnityEngine;

public class BiggerFireballCharger : BigFireballCharger
{
	protected int fireballQuota = 0;
	protected float targetPow = 0;
	
	public void SetFBQuota(int val)
	{
		fireballQuota = smallFbNeeded * val;
		targetPow = scoreVal * val;
	}
	
	public override void OnSmallFireballHit ()
	{
		if(bigFb == null)
			SpawnBigFB();
		
		// Refresh resets only the base fbCounter, not this quota, so SetFBQuota must be called
		// before each new quota.
		fireballQuota -= 1;
		if(fireballQuota <= 0)
		{
			bigFb.Retarget(target.transform);
			bigFb.transform.forward = new Vector3(Mathf.Sin(Random.Range(0f, Mathf.PI * 2)), 0, -0.1f);
			Refresh();
		}
	}
	
	protected override void OnBigFBHit ()
	{
		bigFBCounter -= 1;
		target.AddPow(targetPow);
		if(onBigFBHit != null)
			onBigFBHit();
	}
}
