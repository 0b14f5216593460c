/*
 * Meter variant in which breath quality charges magic power across the whole session. Each timer
 * tick adds power in proportion to currHRV. Every smallFBThreshold of stored power becomes a small
 * orbiting fireball, spawned at once early in a breath and buffered after the half-breath point.
 * Buffered fireballs are released over the rest of the breath, and from the half breath on, groups
 * of smallFbNeeded fireballs are sent into bigFBCharger, whose big fireballs hit the card.
 * OnFinishBreath only marks FINISHED; ReallyFinishCasting ends the cast once no full group remains
 * and every big fireball has landed.
 */
using UnityEngine;
using System.Collections.Generic;
using UnityEngine.UI;

public class CFIMagicMeter2 : MMMeterBase 
{
	public BreathIndicator breathIndicator;
	public Text scoreText;
	public TextMesh coundown;
	public BigFireballCharger bigFBCharger;
	public Transform fbSource;
	public TextMesh biTextMesh;
	
	public GameObject projectilePrefab;
	
	public AnimEventController cardAnim;
	public AnimEventController biAnim;
	public AnimController cardAnimCon;
	public AnimController biGLow;
	
	protected float storedMagicPower = 0f;
	protected bool freshBreath = false;
	
	protected List<ProjectileOrbiter> spawnedFBs = null;
	
	protected float maxTime = 0f;
	protected float currChargeTime = 0f;
	
	protected float convergeTimer = 0f;
	protected float convergeInterval = 0f;
	
	protected int bufferedFBs = 0;
	protected float bufferedFBTimer = 0f;
	protected float bufferedFBInterval = 0f;
	
	protected float prevStoredMP = 0f;
	protected float nextCheck = 0f;
	protected float addRate = 0f;
	
	protected float smallFBThreshold = 0.5f;
	protected float chargeRate = 1f;
	
	public override void ShowScreen (int breathNum = -1)
	{
		base.ShowScreen(breathNum);
		
		if(breathIndicator != null)
			breathIndicator.ResetAnim();
		
		biGLow.SetPlaying(true);
	}
	
	protected override void DoStartBreath ()
	{
		base.DoStartBreath ();
		// Must come after base.DoStartBreath so the half-breath point becomes 60% of the breath.
		halfBreathTime = timePerBreath * 0.6f;
		
		freshBreath = true;
		storedMagicPower = 0;
		currChargeTime = 0f;
		prevStoredMP = 0f;
		addRate = 0f;
		if(bigFBCharger != null)
			smallFBThreshold = 1.0f / bigFBCharger.smallFbNeeded;
		
		maxTime = timePerBreath * breathNum;
		// A steady HRV of 1 over the whole session stores exactly hrvMultiplier. With
		// timePerBreath 10, breathNum 4 and hrvMultiplier 8, maxTime is 40 and chargeRate is 0.2
		// per second.
		chargeRate = hrvMultiplier * 1.0f / maxTime;
		// The first catch-up check falls at 40% of the first breath, and each later check one
		// breath after the previous (see the nextCheck update).
		nextCheck = timePerBreath * 0.4f;
		
		timer = timePerBreath;
		updateDelegate = UpdateCoundowntimeTimer;
	}
	
	void Start () 
	{
		onHalfBreath += OnHalfBreath;
		onDoneBreath += OnDoneCast;
		
		updateCountdownDels += CountdownDel;
		updateTimerDels += UpdateFBChargings;
		
		onFinishBreathDels += OnFinishBreaths;
		
		otherUpdates += UpdateBufferedFBs;
		otherUpdates += UpdateDoConverge;
		
		if(bigFBCharger != null)
			bigFBCharger.onBigFBHit += OnFireballHit;
	}
	
	protected void OnFinishBreaths()
	{
		// A last charging pass with isLast consumes all remaining session time and any outstanding
		// catch-up.
		UpdateFBChargingsEnd(true);
		
		int fbNeeded = bigFBCharger.smallFbNeeded;
		int spawnedCount = spawnedFBs != null ? spawnedFBs.Count : 0;
		// Leftovers that do not fill a group are rounded up when they are at least half a group.
		// With fbNeeded 4, six fireballs leave 2 (0.5), so 2 more are buffered; five fireballs
		// leave 1 (0.25), which stays.
		int discardFBs = (bufferedFBs + spawnedCount) % fbNeeded;
		float topup = (float)discardFBs / (float)fbNeeded;
		
		if( topup >= 0.5f )
		{
			discardFBs = fbNeeded - discardFBs;
			for(int i = 0; i < discardFBs; ++i)
				bufferedFBs += 1;
		}
		
		// With nothing buffered or left to resolve the cast ends now; otherwise UpdateBufferedFBs
		// or the last big fireball hit finishes it.
		if(bufferedFBs == 0)
		{
			// With nothing buffered, the cast ends if no full group and no big fireball remain;
			// otherwise OnHalfBreath schedules convergence of the remaining groups.
			if((spawnedFBs == null || spawnedFBs.Count < fbNeeded) && bigFBCharger.BigFBDones())
				ReallyFinishCasting();
			else
				OnHalfBreath();
		}
	}
	
	protected void UpdateFBChargings()
	{
		UpdateFBChargingsEnd(false);
	}
	
	protected void UpdateFBChargingsEnd(bool isLast = false)
	{
		float deltaTime = Time.deltaTime;
		// deltaTime is clamped so currChargeTime never passes maxTime, and isLast takes whatever
		// time is left.
		if(currChargeTime + deltaTime > maxTime || isLast)
			deltaTime = maxTime - currChargeTime;
		if(deltaTime <= 0)
			return;
		
		currChargeTime += deltaTime;
		float thisStored = deltaTime * chargeRate * currHRV;
		storedMagicPower += thisStored + addRate * deltaTime;
		// prevStoredMP tracks only HRV-driven power, without the addRate catch-up, for the check
		// below.
		prevStoredMP += thisStored;
		
		if( (halfBreathed && nextCheck < currChargeTime) || isLast)
		{
			nextCheck += timePerBreath;
			
			// inCheck is what the current HRV would have stored over all elapsed time. Any
			// shortfall is added at once on the last pass, or spread over the remaining time as
			// extra addRate. For example, chargeRate 0.2, 4 s and HRV 1 give 0.8; with
			// prevStoredMP 0.5 and maxTime 40, addRate grows by 0.3/36.
			float inCheck = chargeRate * currChargeTime * currHRV;
			if(prevStoredMP < inCheck)
			{
				if(isLast)
				{
					storedMagicPower += inCheck - prevStoredMP;
				}
				else
				{
					if(currChargeTime < maxTime)
						addRate += (inCheck - prevStoredMP) / (maxTime - currChargeTime);
				}
				
				prevStoredMP = inCheck;
			}
		}
		
		// The 0.001 tolerance absorbs float drift so exactly one threshold's worth still converts.
		// The positive-threshold condition keeps the loop from running forever.
		while( (storedMagicPower > smallFBThreshold || smallFBThreshold - storedMagicPower < 0.001f)
		      	&& smallFBThreshold > 0 )
		{
			storedMagicPower -= smallFBThreshold;
			
			// Before the half breath a fireball appears at once; after it, fireballs wait in the
			// buffer.
			if( ! halfBreathed )
				SpawnFB();
			else
				bufferedFBs += 1;
		}
	}
	
	protected void UpdateBufferedFBs()
	{
		// Releases only while halfBreathed is false or the session is FINISHED.
		if( halfBreathed && currPhase != PHASE.FINISHED )
			return;
		
		if( bufferedFBs <= 0 )
			return;
		
		if( bufferedFBs > 0 && bufferedFBInterval <= 0 )
		{
			// The buffer count at the start of a release run is spread over the time left after
			// the half breath; 4 s for 4 fireballs gives one per second. The first fireball goes
			// out immediately because the timer starts at 0.
			bufferedFBInterval = (timePerBreath - halfBreathTime) / bufferedFBs;
			bufferedFBTimer = 0;
		}
		
		bufferedFBTimer -= Time.deltaTime;
		
		if(bufferedFBTimer > 0)
			return;
	
		bufferedFBTimer += bufferedFBInterval;
		bufferedFBs -= 1;
		SpawnFB();
		
		if(bufferedFBs <= 0)
		{
			bufferedFBInterval = 0;
			// After the last buffered release in the finished phase, convergence is scheduled for
			// the final groups.
			if(currPhase == PHASE.FINISHED)
				OnHalfBreath();
		}
	}
	
	protected void UpdateDoConverge()
	{
		if(!halfBreathed && currPhase != PHASE.FINISHED)
			return;
		
		if(convergeInterval <= 0)
			return;
		
		convergeTimer -= Time.deltaTime;
		
		if(convergeTimer > 0)
			return;
		
		convergeTimer += convergeInterval;
		
		int fbNeeded = bigFBCharger.smallFbNeeded;
		
		if(spawnedFBs == null || spawnedFBs.Count < fbNeeded)
		{
			convergeInterval = 0;
			return;
		}
		
		// The oldest fbNeeded fireballs are sent at the charger, facing away from it, then removed
		// from the list.
		for(int i = 0; i < fbNeeded; ++i)
		{
			spawnedFBs[i].Retarget(bigFBCharger.transform);
			spawnedFBs[i].transform.forward = spawnedFBs[i].transform.position - bigFBCharger.transform.position;
		}
		
		spawnedFBs.RemoveRange(0, fbNeeded);
		
		if(spawnedFBs.Count < fbNeeded )
			convergeInterval = 0;
	}
	
	protected void OnHalfBreath()
	{
		freshBreath = true;
		
		int fbNeeded = bigFBCharger.smallFbNeeded;
		if(spawnedFBs == null || spawnedFBs.Count < fbNeeded)
			return;
		
		// Forty percent of halfBreathTime is divided by one plus the integer count / 5. For
		// example, halfBreathTime 6 with 12 fireballs gives 2.4 / 3 = 0.8 s.
		convergeInterval = halfBreathTime * 0.4f / (Mathf.Floor(spawnedFBs.Count / 5) + 1);
		convergeTimer = 0;
	}
	
	public void SpawnFB()
	{
		ProjectileOrbiter projectile;
		
		GameObject bulletObj = ObjectPooling.S_GetObjFromPool(projectilePrefab, false);
		projectile = bulletObj.GetComponent<ProjectileOrbiter>();
		bulletObj.transform.position = fbSource.position;
		
		if(projectile == null)
		{
			OnFireballHit();
			return;
		}
		
		biGLow.SetCurrPos(biGLow.currPos * 0.5f, false);
		
		projectile.Reset();
		// Each small impact counts toward bigFBCharger's next big fireball.
		projectile.AddOnImpact(bigFBCharger.OnSmallFireballHit);
		projectile.Init(fbSource, Vector3.up);
		
		if(spawnedFBs == null)
			spawnedFBs = new List<ProjectileOrbiter>();
		spawnedFBs.Add(projectile);
	}
	
	protected void UpdateBIText()
	{
		if(biTextMesh != null)
		{
			if(!biTextMesh.gameObject.activeSelf)
				biTextMesh.gameObject.SetActive(true);
			
			if(breathCount < 1)
			{
				if(!string.IsNullOrEmpty(biTextMesh.text))
					biTextMesh.text = string.Empty;
				return;
			}
			
			// Shows stored power to one decimal once at least one breath has been counted.
			biTextMesh.text = string.Format("{0:N1}", storedMagicPower);
		}
	}
	
	protected void OnFireballHit()
	{
		if(cardAnim != null)
			cardAnim.TriggerStart();
		
		// The cast can end only after the breaths are finished, no full group remains and every
		// big fireball has landed.
		if(currPhase == PHASE.FINISHED)
		if(spawnedFBs == null || spawnedFBs.Count < bigFBCharger.smallFbNeeded)
		{	
			if(bigFBCharger.BigFBDones())
			{
				ReallyFinishCasting();
			}
		}
	}
	
	protected void CountdownDel()
	{
		if(timer > 0)
		{
			if(coundown != null)
			{
				if(!coundown.gameObject.activeSelf)
					coundown.gameObject.SetActive(true);
				
				// Seconds are rounded down here, so 2.7 shows as 2.
				coundown.text = Mathf.FloorToInt(timer).ToString();
			}
		}
		else
		{	
			if(coundown != null)
				coundown.text = string.Empty;
			if(breathIndicator != null)
				breathIndicator.StartBreath( timePerBreath );
		}
	}
	
	/// <summary>
	/// Receives the score from ReallyFinishCasting through onDoneBreath; orbiters still listed are
	/// destroyed and the list emptied.
	/// </summary>
	protected void OnDoneCast(int score)
	{
		string scoreStr = score.ToString();
		
		if(scoreText != null)
			scoreText.text = scoreStr;
		
		if(cardAnim != null)
			cardAnim.TriggerStart();
		
		if(breathIndicator != null)
			breathIndicator.gameObject.SetActive(false);
		
		if(spawnedFBs != null)
		if(spawnedFBs.Count > 0)
		{
			for(int i = 0; i < spawnedFBs.Count; ++i)
			{
				spawnedFBs[i].SelfDestruct();
			}
			spawnedFBs.Clear();
		}
	}
	
	protected override void OnFinishBreath ()
	{
		// Only marks the phase and pauses biAnim; onDoneBreath waits for ReallyFinishCasting.
		currPhase = PHASE.FINISHED;
		
		if(biAnim != null)
			biAnim.SetSpeed(0);
		
		if(onFinishBreathDels != null)
			onFinishBreathDels();
	}
	
	protected void ReallyFinishCasting()
	{
		if(biAnim != null)
			biAnim.SetSpeed(1);
		
		if(onDoneBreath != null)
			onDoneBreath(score);
	}
}
