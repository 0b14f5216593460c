/*
 * Runs one timed card-forge charge driven by heart-rate variability (HRV), showing a countdown, a
 * pie timer and a reach prompt, and adding bonus time as the accumulator's HRV score crosses
 * gem-colour thresholds. StartChargeProcess moves READY to CHARGING and installs UpdateCharging as
 * the per-frame delegate, which Update calls until the timer runs out, then sets END and invokes
 * the callbacks added through AddOnDoneCharge. Events from the accumulator drive GlowChangeCheck,
 * which grants bonuses, and ShootFireball, which spawns a glow projectile. The stop button opens a
 * prompt, and DoStopCharging only takes effect while that prompt is showing.
 */
using UnityEngine;

public class CotSCardForgeChargingController : MonoBehaviour
{
	public enum STATE
	{
		READY,
		CHARGING,
		END
	}

	public float chargeTime = 30f;
	public AnimEventController cardRewardAnim;
	public AnimController[] hrvAnim;
	public TextBouncer timerText;
	public TextBouncer reachText;
	public UnityEngine.UI.Image pieTimer;
	public CotSManaAccumulatorCardForge accumulator;
	public ProjectileController glowProjectile;
	public AnimEventController glowExplosionLo;
	public AnimEventController glowExplosionMi;
	public AnimEventController glowExplosionHi;
	public AnimatorTriggerer gemGlow;
	public Transform glowExplosionPos;
	public GameObject hideOn60Glow;
	public AnimEventController cardPingGlow;
	public string reachBlueText = "REACH <color=#00c7ff>BLUE</color> FOR +45s BOOST";
	public string reachRedText = "REACH <color=red>RED</color> FOR +45s BOOST";
	public string reachPurpleText = "REACH <color=purple>PURPLE</color> FOR +60s BOOST";
	public TouchscriptButton stopButtonTSB;
	public AnimEventController stopPromptAnim;
	public SoundObject soundTimeIncrease;
	public SoundObject soundProjSpawn2;
	public SoundObject soundProjSpawn;
	public SoundObject soundProjHit;
	public SoundObject soundPrefinish;
	public SoundObject soundFinish;

	/// <summary>
	/// Fetched from this GameObject in Start; Update reads it every frame, so the component must be
	/// present.
	/// </summary>
	HRVWrapper hrvWrapper;
	protected STATE currState;
	protected GlobalConsts.DelegateVoid onDoneCharge;

	// Status
	protected GlobalConsts.DelegateVoid updateDelegate;
	protected float currHrv;
	protected int dispTime = 90;

	protected CardBase.GEMCOL latestCol;
	protected float maxTime;
	/// <summary>
	/// timer decides when charging ends and takes the gem bonuses, while dispTimerFloat and maxTime
	/// are raised by the Explode methods and feed only the pie fill.
	/// </summary>
	protected float timer;
	protected float dispTimerFloat;
	/// <summary>
	/// True once the pre-finish cue has played; a bonus that lifts timer back above
	/// lastChargeGlowTime clears it, so the cue can play again.
	/// </summary>
	protected bool hasDoneLastCharge;
	protected float lastChargeGlowTime = 4f;

	protected bool showingStopPrompt;
	protected bool forceStop;

	public int GetManaAccumulated()
	{
		return Mathf.FloorToInt(accumulator.GetCurrMana());
	}

	public void AddOnDoneCharge(GlobalConsts.DelegateVoid del)
	{
		onDoneCharge += del;
	}

	/// <summary>
	/// Zeroing timer lets the next UpdateCharging frame finish the charge; forceStop keeps that
	/// frame from logging a second end event, since the remaining time is logged here.
	/// </summary>
	public void DoStopCharging()
	{
		if (currState != STATE.CHARGING || !showingStopPrompt)
			return;

		TrialManagerAnalyticsInterface.CardForgeAugmentEnd(timer);
		forceStop = true;
		timer = 0f;
		CloseStopWindow();
	}

	public void OpenStopWindow()
	{
		if (currState != STATE.CHARGING)
			return;

		if (stopPromptAnim != null)
			stopPromptAnim.BoolPlayTrue();

		showingStopPrompt = true;
	}

	public void CloseStopWindow()
	{
		Debug.Log("CloseStopWindow");

		showingStopPrompt = false;

		if (stopPromptAnim != null)
			stopPromptAnim.BoolPlayFalse();
	}

	public void StartChargeProcess()
	{
		if (currState != STATE.READY)
			return;

		TrialManagerAnalyticsInterface.CardForgeAugmentStart(chargeTime);

		currState = STATE.CHARGING;
		forceStop = false;
		accumulator.StartGatherMana();
		latestCol = CardBase.GEMCOL.WHITE;
		// dispTime is truncated, so a chargeTime of 30.7 shows 30.
		maxTime = dispTimerFloat = timer = chargeTime;
		dispTime = (int)chargeTime;
		updateDelegate = UpdateCharging;
		hasDoneLastCharge = false;

		// Run straight away so a score already past one or more thresholds is rewarded at the
		// start.
		GlowChangeCheck();
	}

	private void Start()
	{
		hrvWrapper = GetComponent<HRVWrapper>();
		currState = STATE.READY;

		if (hrvAnim != null)
		{
			foreach (AnimController anim in hrvAnim)
				anim.SetPlaying();
		}

		if (accumulator != null)
		{
			accumulator.onGlowThresholdChange += GlowChangeCheck;
			accumulator.onManaChange += ShootFireball;
		}

		if (timerText != null)
			timerText.text = dispTime.ToString();

		if (stopButtonTSB != null)
			stopButtonTSB.AddOnTap(OpenStopWindow);

		if (glowExplosionHi != null)
			glowExplosionHi.AddOnEndCB(On60Glow);
	}

	private void Update()
	{
		currHrv = hrvWrapper.HRV;

		if (updateDelegate != null)
			updateDelegate();
		
		UpdateHrvCol();
	}

	protected void UpdateCharging()
	{
		timer -= Time.deltaTime;
		dispTimerFloat -= Time.deltaTime;
		if (timerText != null)
		{
			// The text is rewritten only when the whole-second value changes; the cast truncates
			// toward zero, so anything from 0.99 down to -0.99 shows 0.
			if (dispTime != (int)timer)
			{
				dispTime = (int)timer;
				timerText.text = dispTime.ToString();
			}
		}

		if (pieTimer != null)
			pieTimer.fillAmount = Mathf.Max(dispTimerFloat / maxTime, 0);

		if (!hasDoneLastCharge && timer < lastChargeGlowTime)
		{
			hasDoneLastCharge = true;
			if (cardRewardAnim != null)
				cardRewardAnim.TriggerStart();

			SoundManager.PlayAudio(soundPrefinish);
		}

		if (timer <= 0f)
		{
			if(!forceStop)
				TrialManagerAnalyticsInterface.CardForgeAugmentEnd(0f);

			updateDelegate = null;
			currState = STATE.END;
			if (accumulator != null)
				accumulator.StopGatherMana();
			
			onDoneCharge();

			SoundManager.PlayAudio(soundFinish);
		}
	}

	protected void UpdateHrvCol()
	{
		if (hrvAnim == null)
			return;

		foreach (AnimController anim in hrvAnim)
			anim.SetTarget(currHrv);
	}

	/// <summary>
	/// Moves latestCol up one enum value per call and recurses until it matches the new colour, so
	/// each colour passed on the way gets its own bonus; a lower score never moves latestCol back
	/// down.
	/// </summary>
	protected void GlowChangeCheck()
	{
		float hrvVal = accumulator.GetHrvScore();
		CardBase.GEMCOL newGlow = CardBase.GetGemCol(hrvVal);

		{
			if (newGlow > latestCol)
			{
				latestCol++;
				DoAddGemColBonus(latestCol);

				if (newGlow != latestCol)
					GlowChangeCheck();
			}
		}
	}

	protected void DoAddGemColBonus(CardBase.GEMCOL col)
	{
		Debug.Log("Do add gem col bonus " + col);
		if (col == CardBase.GEMCOL.BLUE)
		{
			TrialManagerAnalyticsInterface.CardForgeAugmentGainTime(20f);
			timer += 20f;
			if (reachText != null)
				reachText.text = reachRedText;

			ExplodeLo();

			SoundManager.PlayAudio(soundTimeIncrease);
		}
		else if (col == CardBase.GEMCOL.RED)
		{
			TrialManagerAnalyticsInterface.CardForgeAugmentGainTime(30f);
			timer += 30f;
			if (reachText != null)
				reachText.text = reachPurpleText;

			ExplodeMi();

			SoundManager.PlayAudio(soundTimeIncrease);
		}
		else if (col == CardBase.GEMCOL.PURPLE)
		{
			TrialManagerAnalyticsInterface.CardForgeAugmentGainTime(40f);
			timer += 40f;

			ExplodeHi();

			SoundManager.PlayAudio(soundTimeIncrease);
		}

		// Undoes the pre-finish cue when a bonus lifts the time out of the final seconds.
		if (hasDoneLastCharge && timer > lastChargeGlowTime)
		{
			hasDoneLastCharge = false;
			if (cardRewardAnim != null)
				cardRewardAnim.TriggerEnd();
		}
	}

	public void ShootFB()
	{
		ShootFireball();
	}

	/// <summary>
	/// Subscribed to the accumulator's mana change; the sounds and gem glow still play when no
	/// projectile prefab is set.
	/// </summary>
	protected void ShootFireball()
	{
		SoundManager.PlayAudio(soundProjSpawn);
		SoundManager.PlayAudio(soundProjSpawn2);

		gemGlow.TriggerStart();

		if (glowProjectile == null)
			return;

		GameObject projGo = GameObject.Instantiate(glowProjectile.gameObject);
		projGo.transform.position = gemGlow.transform.position;

		ProjectileController proj = projGo.GetComponent<ProjectileController>();
		// Aims at glowExplosionPos with a random offset, so each projectile takes a different
		// path; its impact plays the card ping.
		proj.Init(glowExplosionPos, new Vector3(UnityEngine.Random.Range(-2f, 1f), UnityEngine.Random.Range(1f,-2f), -0.5f));
		proj.AddOnImpact(PingCardGlow);
	}

	/// <summary>
	/// Raising maxTime together with dispTimerFloat keeps the pie fraction from jumping past full.
	/// </summary>
	protected void ExplodeLo()
	{
		dispTimerFloat += 20f;
		maxTime += 20f;

		if (glowExplosionLo == null)
			return;

		glowExplosionLo.TriggerStart();
	}

	protected void ExplodeMi()
	{
		dispTimerFloat += 30f;
		maxTime += 30f;

		if (glowExplosionMi == null)
			return;

		glowExplosionMi.TriggerStart();
	}

	protected void ExplodeHi()
	{
		dispTimerFloat += 40f;
		maxTime += 40f;

		if (glowExplosionHi == null)
			return;

		glowExplosionHi.TriggerStart();
	}

	/// <summary>
	/// Registered as the end callback of the high explosion; when hideOn60Glow is unset the reach
	/// text is kept as well.
	/// </summary>
	protected void On60Glow()
	{
		if (hideOn60Glow == null)
			return;

		hideOn60Glow.SetActive(false);

		if (reachText != null)
			reachText.text = string.Empty;
	}

	protected void PingCardGlow()
	{
		if (cardPingGlow != null)
			cardPingGlow.TriggerStart();

		SoundManager.PlayAudio(soundProjHit);
    }
}
