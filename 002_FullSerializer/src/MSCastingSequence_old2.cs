/*
 * Runs a timed casting sequence: StartCast shows the vial and waits three seconds, then ShowScreen
 * sizes the charge window from the breath count and BPM. While it runs, the score charges stored
 * power and each full threshold counts one fireball, moving the glow and vial levels. When the
 * breath finishes, leftover orbs must resolve before EndStuff applies the floored bonus to the
 * auto-shoot card, plays the explosion, and after dropBonusTime reports the bonus through
 * onDoneBreath. The delegates registered in Start tie these stages together.
 */
using UnityEngine;
using System.Collections.Generic;

public class MSCastingSequence_old2 : MMMeterBase
{
	public GameObject fireballOrbiter;
	public CardGOController fbTarget;

    public Transform fbSource;
    public float dropBonusTime = 4f;

	public TextMesh biText;
	public NeedleMeter needle;
    public AnimEventController biAnim;
    public AnimController[] biGlows;
    public ParticlesPlayer biParticles;

	public MSMeterOnly meterDisp;

    public AnimController cardGlow;
    public ParticlesPlayer cardPP;
    public AnimEventController cardAnim;

    public GameObject castingVial;
    public AnimEventController vialAnim;
    public AnimController[] vialLevelAnims;

    public TextBouncer bonusText;

    public GameObject dropBonusExplosion;
    public Transform dropBonusAtk;
    public Transform dropBonusDef;

    public bool autoShoot = false;
    protected CardGOController autoShootCard = null;

    protected bool ended = false;
    protected bool started = false;
    protected float waitMoveIn = 5f;
    public float smallFBThreshold = 1f;
    protected float chargeRate = 1f;

    public override void ShowScreen(int breathNum = -1)
    {
        base.ShowScreen(breathNum);

        if (biGlows != null)
        {
            foreach (AnimController biGlow in biGlows)
            {
                if(biGlow != null)
                    biGlow.SetPlaying(true);
            }
        }

        if (cardGlow != null)
        {
            cardGlow.SetPlaying(true);
            cardGlow.SetCurrPos(0, false);
		}

        if (cardPP != null)
        {
            cardPP.PlayAll();
        }

        biAnim.TriggerStart();
        biAnim.SetSpeed(GlobalConsts.BPM / 6f);

		// For example, breathNum 6 at BPM 6 gives a 60 s window; chargeRate 1/60 means a constant
		// score of 1 charges exactly 1 power over the window.
		maxTime = MMMeterBase.breathNum*60f/GlobalConsts.BPM;
        chargeRate = 1f / maxTime;
        chargeTimer = 0f;
        storedMagicPower = 0f;
        prevStoredMP = 0f;
        addRate = 0f;
        // The first catch-up check comes 0.4 of a breath in, and later ones come one breath apart.
        nextCheck = GetTimePerBreath() * 0.4f;

        CachedDataLogging.SetEventDict("MagicPower", "0");
    }

	public override void StartCast ()
	{
        started = true;
        ended = false;
        fireballsSpawned = 0;

        if (biAnim != null)
        {
            if (!biAnim.gameObject.activeSelf)
                biAnim.gameObject.SetActive(true);
        }

        // After these 3 s, OnCardInEnd calls ShowScreen, which resets the charge state for this
        // cast.
        waitMoveIn = 3.0f;
        updateDelegate += UpdateMoveInTimer;

        if (castingVial != null)
        {
            castingVial.SetActive(true);
        }
        if (vialLevelAnims != null)
        {
            foreach (AnimController vialAnim in vialLevelAnims)
            {
                vialAnim.SetPlaying(true);
                vialAnim.SetCurrPos(0f, false);
                vialAnim.SetTarget(0);
            }
        }

        // The card is captured now so the bonus goes to the card selected when the cast began.
        if (autoShoot)
        {
            autoShootCard = MSBoardManager.GetMainPlayerMSPC().GetSelectedCard().GetCardGO();
        }
        else
        {
            autoShootCard = null;
        }
	}

    public class OrbitingOrbs
	{
		public MagicBall orb;
		public float pow;

		public CardGOController target;

		public MSCastingSequence_old2 parent;

		public GameObject textGO;

		public void HitCB()
		{
			if (parent == null)
				return;
			
			parent.OnOrbHit (this);
		}
	}
	/// <summary>
	/// Holds orbs still in flight; the breath cannot end while it is non-empty.
	/// </summary>
	protected List<OrbitingOrbs> orbs;

	public void OnOrbHit(OrbitingOrbs orb)
	{
		if (orbs.Contains (orb))
			orbs.Remove (orb);
		
		// Clearing parent makes any later HitCB from the same orb do nothing, so the bonus is
		// added once.
		orb.parent = null;

		orb.target.AddBonus (orb.pow);
		if (orb.textGO != null)
			ObjectPooling.S_ReturnObjToPool (orb.textGO, false, false);
		
		CheckDoneOrbs ();
	}

	/// <summary>
	/// Gives the tapped card to the first orb that has no target and can still retarget; a tap with
	/// no free orb is ignored.
	/// </summary>
	public void OnCardTap(CardGOController card)
	{
		OrbitingOrbs freeOrb = null;

		if (orbs == null)
			return;
			
		for (int i = 0; i < orbs.Count; ++i) 
		{
			if (orbs [i].target == null && orbs[i].orb.CanRetarget ()) 
			{
				freeOrb = orbs [i];
				break;
			}
		}

		if (freeOrb == null)
			return;
		
		freeOrb.target = card;
		freeOrb.orb.Retarget (card.transform);
	}

	protected float storedMagicPower = 0f;
	protected float chargeTimer = 0f;
	protected float maxTime = 0f;
	protected float prevStoredMP = 0f;
	protected float addRate = 0f;
	protected float nextCheck = 0f;
    protected MagicBall currSpawningBall = null;
    protected int fireballsSpawned = 0;

	protected void OnCardInEnd()
	{
        ShowScreen (-1);
	}

	/// <summary>
	/// Finish-breath handlers run in the order added: the text is cleared before OnDoneBreath. Both
	/// end callbacks lead to OnDropBonusChange.
	/// </summary>
	void Start()
	{
		orbs = new List<OrbitingOrbs> ();
        AddUpdateTimerDels(UpdateFBChargerCB);
        onFinishBreathDels += OnEndStuff;
        onFinishBreathDels += OnDoneBreath;
        updateCountdownDels += UpdateBIText;
        otherUpdates += UpdateNeedle;
        otherUpdates += UpdateMeter;
	    if (cardAnim != null)
	    {
	        cardAnim.AddOnEndCB(OnDropBonusChange);
	    }
        if (vialAnim != null)
        {
            vialAnim.AddOnEndCB(OnDropBonusChangeInt);
        }
    }

    protected override void DoStartBreath()
    {
        doStart = false;
        GlobalConsts.gamePause = false;

        // At BPM 6 this gives a 10 s breath, so the countdown starts at 10.
        timePerBreath = 60f / GlobalConsts.BPM;
        halfBreathTime = timePerBreath * 0.5f;
        countdown = timePerBreath;
        timer = countdown;
        updateDelegate = UpdateCoundowntimeTimer;

        halfBreathed = false;
    }

	protected void UpdateNeedle()
	{
		if (needle == null)
			return;

		needle.SetFrac (currHRV);
	}

	protected void UpdateBIText()
	{
        if (timer <= 0 && biParticles != null)
        {
            biParticles.PlayAll();
        }

		if (biText == null)
			return;

		if (!biText.gameObject.activeSelf)
			biText.gameObject.SetActive (true);

	    // The countdown shows whole seconds, so 3.7 shows as "3".
	    if (timer > 0)
	        biText.text = Mathf.FloorToInt(timer).ToString();
	    else
	    {
            biText.text = string.Empty;
        }
	}

	protected void OnEndStuff()
	{
		if (biText != null)
			biText.text = string.Empty;
	}

	protected void UpdateMeter()
	{
		if (meterDisp == null)
			return;

		meterDisp.SetFrac (HRVReader.GetHRVScore());
		meterDisp.SetText (score.ToString ());

        if (biGlows != null)
        {
            foreach (AnimController biGlow in biGlows)
            {
                if (biGlow != null)
                    biGlow.SetTarget(currHRV);
            }
        }
	}

    protected void UpdateFBChargerCB()
    {
        UpdateFBCharger();
    }

    /// <summary>
    /// Accrues score-weighted power over the charge window; with last set it flushes the window so
    /// the total matches the final score.
    /// </summary>
    protected void UpdateFBCharger(bool last = false)
    {
        float dt = Time.deltaTime;

        // Clamps the step so chargeTimer never passes maxTime; on the last call the step is
        // whatever remains of the window.
        if (chargeTimer + dt > maxTime || last)
            dt = maxTime - chargeTimer;

        chargeTimer += dt;

        // A negative step still pulls chargeTimer back to maxTime before this early exit.
        if (dt < 0)
            return;

        float add = dt * chargeRate * GetScore();
        // addRate spreads earlier shortfalls over the remaining time, and prevStoredMP tracks only
        // the score part, so the two can be compared.
        storedMagicPower += add + addRate * dt;
        prevStoredMP += add;

        if (nextCheck < chargeTimer || last)
        {
            nextCheck += GetTimePerBreath();

            // This is what would have built up had the current score held from the start.
            float expected = chargeRate * chargeTimer * GetScore();

            // Example: at chargeTimer 30 of 60, score 2 expects 1.0; if 0.5 has accrued, addRate
            // grows by 0.5/30 per second. On the last call the gap is added at once.
            if (prevStoredMP < expected)
            {
                if (last)
                {
                    storedMagicPower += expected - prevStoredMP;
                }
                else if(chargeTimer < maxTime)
                {
                    addRate += (expected - prevStoredMP) / (maxTime - chargeTimer);
                }

                // Resetting the baseline makes later checks count only new shortfalls, so the same
                // gap is not added twice.
                prevStoredMP = expected;
            }
        }

        // Only one threshold is spent per call. The small tolerance on the last call absorbs
        // rounding so a nearly full last fireball still counts.
        if (storedMagicPower >= smallFBThreshold || (last && smallFBThreshold - storedMagicPower < 0.0001f))
        {
            storedMagicPower -= smallFBThreshold;
            ++fireballsSpawned;
            currSpawningBall = null;
            
            // Ten fireballs fill the glow and vial levels, since each adds 0.1.
            cardGlow.SetTarget(fireballsSpawned * 0.1f);
            if (vialLevelAnims != null)
            {
                foreach (AnimController vialAnim in vialLevelAnims)
                {
                    vialAnim.SetTarget(fireballsSpawned * 0.1f);
                }
            }

            if (bonusText != null)
            {
                bonusText.text = "+" + Mathf.FloorToInt(fireballsSpawned * smallFBThreshold);
            }

            CachedDataLogging.SetEventDict("MagicPower", Mathf.FloorToInt(fireballsSpawned * smallFBThreshold).ToString());
        }
    }

    protected void UpdateMoveInTimer()
    {
        waitMoveIn -= Time.deltaTime;

        if (waitMoveIn > 0f)
            return;

        updateDelegate -= UpdateMoveInTimer;

        OnCardInEnd();
    }

    protected void OnDoneBreath()
    {
        // Flushes the charge so the final fireball count is settled before the bonus is shown.
        UpdateFBCharger(true);

        ended = true;

        if (biAnim != null)
        {
            biAnim.TriggerStart();
        }

        // Orbs to delete are collected first because removing while looping with an index would
        // skip elements.
        List<OrbitingOrbs> delOrbs = null;
        for (int ori = 0; ori < orbs.Count; ++ori)
        {
            if (orbs[ori].orb.CheckSelfDestruct())
            {
                if (delOrbs == null)
                    delOrbs = new List<OrbitingOrbs>();

                delOrbs.Add(orbs[ori]);
            }
        }

        if (delOrbs != null)
        {
            for (int di = 0; di < delOrbs.Count; ++di)
            {
                orbs.Remove(delOrbs[di]);
            }
        }

        biAnim.SetSpeed(1f);

        // While orbs remain, CheckDoneOrbs calls EndStuff after the last orb hits.
        if (orbs.Count > 0)
            return;
        if (biParticles != null)
        {
            biParticles.StopAll();
        }

        EndStuff();
    }

    protected void CheckDoneOrbs()
	{
        // Both conditions are needed: orbs hitting before the breath ends must not end the
        // sequence early.
        if (orbs.Count > 0 || !ended)
            return;

        EndStuff();
    }

    protected void EndStuff()
    {
        int bonus = Mathf.FloorToInt(fireballsSpawned * smallFBThreshold);

        // UpdateDropBonus counts down from dropBonusTime, then reports the bonus and hides the
        // card effects.
        updateDelegate += UpdateDropBonus;
        timer = dropBonusTime;

        //Send event to card using Animations
        if (autoShootCard != null && vialAnim != null)
        {
            // A bonus type of 0 plays the vial animation forward; any other type plays it in
            // reverse.
            if (autoShootCard.GetBonusType() == 0)
            {
                vialAnim.TriggerStart();
            }
            else
            {
                vialAnim.TriggerEnd();
            }
        }
        else
        {
            OnDropBonusChange();
        }

        if (cardGlow != null)
        {
            cardGlow.gameObject.SetActive(true);
            cardGlow.SetTarget(bonus * 0.1f);
        }
    }

	protected override void OnFinishBreath()
    {
        currPhase = PHASE.FINISHED;
        
        if (onFinishBreathDels != null)
            onFinishBreathDels();
    }

    protected void UpdateDropBonus()
    {
        timer -= Time.deltaTime;

        if (timer > 0f)
            return;

        updateDelegate -= UpdateDropBonus;

        // The reported bonus is floor(fireballsSpawned × smallFBThreshold), e.g. 7 fireballs at
        // 1.5 gives 10.
        if (onDoneBreath != null)
            onDoneBreath(Mathf.FloorToInt(fireballsSpawned * smallFBThreshold));

        if (cardPP != null)
        {
            cardPP.StopAll();
        }

        if (cardGlow != null)
        {
            cardGlow.gameObject.SetActive(false);
        }

        autoShootCard = null;
    }

    protected void OnDropBonusChangeInt(int param)
    {
        OnDropBonusChange();
    }

    protected void OnDropBonusChange()
    {
        // The started guard lets animation end callbacks outside an active cast do nothing, and
        // lets the bonus apply once per cast.
        if (!started)
            return;

        //Send bonus to card via function
        if (autoShootCard == null)
            return;

        autoShootCard.SetBonus(Mathf.FloorToInt(fireballsSpawned * smallFBThreshold));


        if (cardGlow != null)
        {
            cardGlow.SetTarget(0);
        }

        if (cardPP != null)
        {
            cardPP.StopAll();
        }

        if (dropBonusExplosion != null)
        {
            Vector3 explodePos = dropBonusAtk.position;
            // The explosion appears at the defence point for DEF cards and at the attack point for
            // all others.
            if (autoShootCard.GetCard().GetStatToAdd() == CardBase.STAT.DEF)
            {
                explodePos = dropBonusDef.position;
            }

            GameObject go = ObjectPooling.S_GetObjFromPool(dropBonusExplosion, false);
            go.transform.position = explodePos;
        }

        if (bonusText != null)
        {
            bonusText.text = string.Empty;
        }
        if (vialLevelAnims != null)
        {
            foreach (AnimController vialAnim in vialLevelAnims)
            {
                vialAnim.SetCurrPos(0f, false);
                vialAnim.SetTarget(0);
            }
        }
        if (castingVial != null)
        {
            castingVial.SetActive(false);
        }

        // Cleared so a second end callback in the same cast does not apply the bonus again.
        started = false;

        CameraShake.DoShake(CameraShake.SHAKE.DMG);
    }
}
