using UnityEngine;
using UnityEngine.UI;

public class BreathingScreenUINoGauge : BreathingScreenUI
{
	public float gemCountTime = 2.0f;
	public float outtroInTime = 2.0f;
	public AnimatorTriggerer anim;
	public Text dummyGemTxt;
	public Text gem1Txt;
	public Text gem2Txt;
	public AnimatorTriggerer gemBounce1;
	public AnimatorTriggerer gemBounce2;
	public AnimController gemAnim1; // Used to play disappearance animation.
	public AnimController gemAnim2;
	public ParticlePlayground.PlaygroundParticlesC aura1;
	public ParticlePlayground.PlaygroundParticlesC aura2;
	public ParticlePlayground.PlaygroundParticlesC explodeParticles;

	// Indicates how many particles to spawn when popping off when breathing.
	protected int burstParticleCountMin = 50;
	protected int burstParticleCountAdd = 50;

	protected float currGem1Num = 0.0f;
	protected float currGem2Num = 0.0f;
	protected int prevGem1Num = 0;
	protected int prevGem2Num = 0;
	protected float gem1IncreaseRate = 0.0f;
	protected float gem2IncreaseRate = 0.0f;
	protected MagicSchoolPlayerController mspc1;
	protected MagicSchoolPlayerController mspc2;

	/// <summary>
	/// What to do when a timed breathing session started.
	/// </summary>
	/// <param name="duration">Duration of time.</param>
	public override void StartBreathing(float duration)
	{
		base.StartBreathing(duration);

		// Counters restart from zero and the texts are blanked so the last session's numbers do
		// not show.
		currGem1Num = currGem2Num = 0;
		gem1Txt.text = gem2Txt.text = "";
	}

	/// <summary>
	/// Does the outtro animation.
	/// </summary>
	override protected void DoOutro()
	{
		// Check if there is anim. Complete if no anim.
		if(anim == null)
		{
			// Without an animator the outro finishes at once and the gem count never runs.
			OnOutroDone();
			return;
		}

		// Otherwise, start outro animation.
		anim.TriggerStart();
		// UpdateOuttroAppear waits this long before reading results.
		timer = outtroInTime;
		updateDelegate = this.UpdateOuttroAppear;

		// Reset gem anim.
		if(gemAnim1 != null)
		{
			// The gem animations are turned on and sent to 0 so each count starts from an empty
			// gem.
			gemAnim1.SetPlaying(true);
			gemAnim1.SetTarget(0.0f);
		}
		if(gemAnim2 != null)
		{
			gemAnim2.SetPlaying(true);
			gemAnim2.SetTarget(0.0f);
		}
	}

	// Use this for initialization
	void Start ()
	{
		DoStartInit();
	}

	// Update is called once per frame
	void Update ()
	{
		// Calls update loops.
		if (updateDelegate != null)
		{
			updateDelegate();
		}

		// Decrease timer countdown by realtime loop.
		if (timer > 0)
		{
			// The timer counts down after the current state runs, so a state that sets it sees the
			// full time on its first frame.
			timer -= Time.deltaTime;
		}
	}

	/// <summary>
	/// Does routines when starting by initialising the gem auras.
	/// </summary>
	protected void DoStartInit()
	{
		// Disables aura.
		if(aura1 != null)
		{
			aura1.Emit(false);
		}
		if(aura2 != null)
		{
			aura2.Emit(false);
		}

		// Gets player references.
		mspc1 = MagicSchoolPlayerController.GetPlayer(0, false);
		// Player 1 and 2 are looked up once here; a null player leaves playerPow and oppPow as
		// they were.
		mspc2 = MagicSchoolPlayerController.GetPlayer(1, false);
	}

	/*** Update Loops ***/

	/// <summary>
	/// Update loop for when outtro anim starts.
	/// </summary>
	protected void UpdateOuttroAppear()
	{
		// Waits until timer expires.
		if (timer > 0)
			return;

		// When completed.
		updateDelegate = UpdateWaitRealReading;
	}

	/// <summary>
	/// Waits until the process provides a conclusive result for the user.
	/// </summary>
	virtual protected void UpdateWaitRealReading()
	{
		// Hack to check for mspcs working.
		if(mspc1 != null & mspc2 != null)
		{
			// While either player has no result yet (negative) this state returns and polls again
			// next frame.
			if(mspc1.GetBreathingPowerResult() < 0)
			{
				return;
			} else if(mspc2.GetBreathingPowerResult() < 0)
			{
				return;
			} else
			{
				playerPow = mspc1.GetBreathingPowerResult();
				oppPow = mspc2.GetBreathingPowerResult();
			}
		}

		// Do aura effect for power.
		aura1.particleMask = Mathf.RoundToInt(aura1.particleCount * ((10 - playerPow) * 0.1f * 0.8f + 0.2f));
		aura1.Emit(true);
		aura2.particleMask = Mathf.RoundToInt(aura2.particleCount * ((10 - oppPow) * 0.1f * 0.8f + 0.2f));
		aura2.Emit(true);

		// Start gem increment routine.
		currGem1Num = currGem2Num = 0.0f;

		// One second beyond the count time so the last pop can play before the outro ends.
		timer = gemCountTime + 1.0f;
		float mxGemTime = gemCountTime; // If who got smaller got bigger, but had to start from zero, would result in slow power until catchup.
		if (playerPow < oppPow)
		{
			// The lower power counts over 80% of the time, so the smaller total takes longer per
			// unit and does not finish first. E.g. powers 4 and 8 over 2 s: 2.5/s and 4/s, done at
			// 1.6 s and 2 s.
			mxGemTime = gemCountTime * 0.8f;
		}else
		{
			mxGemTime = gemCountTime;
		}
		gem1IncreaseRate = playerPow / mxGemTime;
		if (playerPow > oppPow)
		{
			mxGemTime = gemCountTime * 0.8f;
		} else
		{
			mxGemTime = gemCountTime;
		}
		gem2IncreaseRate = oppPow / mxGemTime;
		// -1 forces the text to update on the first frame, when the floor is 0.
		prevGem1Num = prevGem2Num = -1;
		updateDelegate = UpdateOuttroWaitPowerup;
	}


	/// <summary>
	/// Waits until the magic number counts up for the player.
	/// </summary>
	protected void UpdateOuttroWaitPowerup()
	{ 
		// Increases to target number first then goes through getting rounds back to original + divide by ten.
		if(currGem1Num < playerPow)
		{
			currGem1Num += Time.deltaTime * gem1IncreaseRate;

			// Animation to make it seem lagging.
			if(gemAnim1 != null)
			{
				// The fractional part fills the gem between whole numbers, restarting at each
				// unit.
				gemAnim1.SetTarget(currGem1Num % 1.0f);
			}

			if (prevGem1Num != Mathf.FloorToInt(currGem1Num))
			{
				prevGem1Num = Mathf.FloorToInt(currGem1Num);
				gem1Txt.text = (prevGem1Num).ToString();
				if(prevGem1Num >= playerPow)
				{
					// Clamped because the float count can overshoot; the pop fires once since
					// currGem1Num stops growing past playerPow.
					prevGem1Num = playerPow;
					dummyGemTxt.text = gem1Txt.text = prevGem1Num.ToString();

					// Do explosion particle effect.
					DoGem1Pop();
				}
			} 
		}
		if(currGem2Num < oppPow)
		{
			currGem2Num += Time.deltaTime * gem2IncreaseRate;

			// Animation to make it seem lagging.
			if(gemAnim2 != null)
			{
				gemAnim2.SetTarget(currGem2Num % 1.0f);
			}

			if (prevGem2Num != Mathf.FloorToInt(currGem2Num))
			{
				prevGem2Num = Mathf.FloorToInt(currGem2Num);
				gem2Txt.text = (prevGem2Num).ToString();
				if(prevGem2Num >= oppPow)
				{
					// Must make sure it is at local minimum.
					prevGem2Num = oppPow;
					gem2Txt.text = prevGem2Num.ToString();

					// Do explosion particle effect.
					DoGem2Pop();
				}
			}
		}


		// Waits until it is done.
		if (timer > 0)
			return;

		// Indicate done.
		updateDelegate = null;
		OnOutroDone();
	}

	/// <summary>
	/// Does anim when the power up of gem1 is done.
	/// </summary>
	protected void DoGem1Pop()
	{
		// Integer maths: power 7 gives 50 + 350/10 = 85 particles.
		int emitCount = burstParticleCountMin + burstParticleCountAdd * playerPow / 10;
		explodeParticles.Emit(emitCount, gem1Txt.transform.position + Vector3.up * 0.1f, 
			new Vector3(-1.0f, 0.5f, -1.0f), new Vector3(1.0f, 0.5f, 1.0f), Color.white);
		gemBounce1.TriggerStart();

		if(gemAnim1 != null)
		{
			gemAnim1.SetPlaying(false);
			// The gem animation is hidden once the count reaches its final value.
			gemAnim1.gameObject.SetActive(false);
		}
	}
	/// <summary>
	/// Does anim when the power up of gem2 is done.
	/// </summary>
	protected void DoGem2Pop()
	{
		int emitCount = burstParticleCountMin + burstParticleCountAdd * oppPow / 10;
		explodeParticles.Emit(emitCount, gem2Txt.transform.position + Vector3.up * 0.1f, 
			new Vector3(-1.0f, 0.5f, -1.0f), new Vector3(1.0f, 0.5f, 1.0f), Color.white);
		gemBounce2.TriggerStart();

		if(gemAnim2 != null)
		{
			gemAnim2.SetPlaying(false);
			gemAnim2.gameObject.SetActive(false);
		}
	}
}
