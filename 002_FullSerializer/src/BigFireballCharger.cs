/*
 * Collects small-fireball impacts into one big fireball. The first hit after a refresh pulls a big
 * orbiting projectile from the pool at this object. After smallFbNeeded hits it is launched at the
 * target card, which gains scoreVal power when it lands. bigFBCounter counts big fireballs still
 * in flight for BigFBDones, and onBigFBHit relays each landing.
 */
using UnityEngine;

public class BigFireballCharger : MonoBehaviour 
{
	public GameObject bigFireballPrefab;
	public CCCICard target;
	public GlobalConsts.DelegateVoid onBigFBHit;
	
	public float scoreVal = 1f;
	public int smallFbNeeded = 2;
	
	protected ProjectileOrbiter bigFb = null;
	protected int fbCounter = 0;
	protected int bigFBCounter = 0;
	
	protected float cardScore = 0f;
	
	public virtual void OnSmallFireballHit()
	{
		if(bigFb == null)
			SpawnBigFB();
		
		// With smallFbNeeded 2, the first hit spawns the big fireball and leaves the counter at 1,
		// and the second hit brings it to 0 and launches.
		fbCounter -= 1;
		if(fbCounter <= 0)
		{
			bigFb.Retarget(target.transform);
			// The launch heading has a random x in [-1, 1], no y and a slight -z tilt.
			bigFb.transform.forward = new Vector3(Mathf.Sin(Random.Range(0f, Mathf.PI * 2)), 0, -0.1f);
			// Clearing bigFb here makes the next small hit spawn a fresh big fireball instead of
			// reusing the launched one.
			Refresh();
		}
	}
	
	public virtual bool BigFBDones()
	{
		return bigFBCounter <= 0;
	}
	
	void Start () 
	{
		Refresh();
	}
	
	// Update is called once per frame
	void Update () 
	{
	}
	
	protected void SpawnBigFB()
	{
		GameObject temp = ObjectPooling.S_GetObjFromPool(bigFireballPrefab, false);
		temp.transform.position = transform.position + Vector3.down * 0.1f;
		bigFb = temp.GetComponent<ProjectileOrbiter>();
		bigFb.orbitDistance = 0.5f;
		
		bigFb.Init( transform.position, Vector3.up );
		bigFb.AddOnImpact(OnBigFBHit);
		
		bigFBCounter += 1;
	}
	
	protected virtual void Refresh()
	{
		fbCounter = smallFbNeeded;
		bigFb = null;
	}
	
	protected virtual void OnBigFBHit()
	{
		bigFBCounter -= 1;
		target.AddPow(scoreVal);
		if(onBigFBHit != null)
			onBigFBHit();
	}
}
