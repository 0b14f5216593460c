/*
 * Runs a two-laser tug-of-war during breathing. StartBreathing arms a cycle of UpdateReady,
 * UpdateHRV and UpdateFracs, one step per frame, which reads both players and splits the gauge
 * between laser1 and laser2 with a small sine wobble. The split uses the two HRV scores, or
 * accumulated magic power when the casting sequence does not use a final count. OnDoneBreath then
 * calls DoOutro, which runs a zoom-in, a particle burst with both lasers exploding, and finally
 * the outro callback. All phases share timer, which Update lowers after running the current step.
 */
using UnityEngine;

/// <summary>
/// Update the laser based on the hrv scores.
/// </summary>
public class BreathingScreenLaserUI : BreathingScreenUI
{
    public BreathingScreenLaser laser1;
    public BreathingScreenLaser laser2;

    // do an animation on the laser
    public AnimEventController anim;
    // have a dummy txt so that the laser can restore to its opponent version
    public UnityEngine.UI.Text dummyGemTxt;

    public MagicSchoolPlayerController mspc1, mspc2;

    public ParticlePlayground.PlaygroundParticlesC outtroParticle;

    public MSCastingSequence castingSequence;

    protected HRVWrapper hrvWrapper;
    protected float hrv1;
    protected float hrv2;

    protected float outtroTime = 0.666f;
    protected float outtroTime2 = 2.5f;

    protected const float halfPi = Mathf.PI / 2;

    protected float randomAIHrvMultiplier;

    protected bool play;

    protected bool accumulatedPow;

    protected float sineVariance = 0.1f;
    protected float sineAngleSpd = 9f;

    protected float maxDuration;
    protected float prevTime;
    protected float currSineAngle;

    public override void StartBreathing(float duration)
    {
        base.StartBreathing(duration);

        play = true;

        maxDuration = timer = duration;

        prevTime = 0;

        // The AI wobble angle sweeps from 2π to 9π over the whole duration, which is 1 to 4.5 full
        // swings.
        randomAIHrvMultiplier = Random.Range(2f, 9f) * Mathf.PI / duration;

        updateDelegate = UpdateReady;
        // Keeps the wobble angle bounded across rounds.
        currSineAngle %= Mathf.PI;
    }

    // Use this for initialization
    void Start()
    {
        hrvWrapper = GetComponent<HRVWrapper>();

        updateDelegate = UpdateReady;

        if (castingSequence != null && !castingSequence.useFinalCount)
            accumulatedPow = true;
    }

    void Update()
    {
        if (updateDelegate != null)
            updateDelegate();

        if (timer > 0)
            timer -= Time.deltaTime;
    }

    protected override void DoOutro()
    {
        // With no animation there is no outro to play, so the callback runs at once.
        if (anim == null)
        {
            OnOutroDone();
            return;
        }

        anim.TriggerStart();
        timer = outtroTime;

        updateDelegate = UpdateOuttroZoomIn;

        if (dummyGemTxt != null)
        {
            // Copies the number laser1 shows before the Reset below clears it.
            dummyGemTxt.text = laser1.hrvText.text;
        }

        if (laser1 != null)
        {
            laser1.Reset(true);
        }

        if (laser2 != null)
            laser2.Reset(true);

        // Final powers are the ones passed to OnDoneBreath.
        if (laser1 != null)
            laser1.SetPow(playerPow);

        if (laser2 != null)
            laser2.SetPow(oppPow);
    }

    protected virtual void UpdateReady()
    {
        if (!play)
            return;

        // One more HRV cycle still runs after time is up; the next call returns early because play
        // is false.
        if (timer <= 0)
            play = false;

        updateDelegate = UpdateHRV;
    }

    protected void UpdateHRV()
    {
        if (mspc1 == null)
        {
            mspc1 = MagicSchoolPlayerController.GetPlayer(0);
            mspc2 = MagicSchoolPlayerController.GetPlayer(1);
        }

        hrv1 = hrvWrapper.HRV;
        hrv2 = mspc2.GetHrvScore();

        if (mspc2 == MSPlayerAI.playerAI)
        {
            // Scales the AI's score by 0.6 + 0.4·cos(timer·randomAIHrvMultiplier), so between 0.2
            // and 1.0.
            hrv2 *= 0.6f + Mathf.Sin(timer * randomAIHrvMultiplier + halfPi)*2/5;
        }

        updateDelegate = UpdateFracs;
    }

    protected void UpdateFracs()
    {
        if (accumulatedPow)
        {
            UpdateGaugesAccumulated();
        }
        else
        {
            currSineAngle += Time.deltaTime * sineAngleSpd;

            float sine = Mathf.Sin(currSineAngle) * sineVariance;

            float total = hrv1 + hrv2;

            if (total != 0)
            {
                // SetFrac clamps the result, e.g. hrv1 0.6 and hrv2 0.4 give 0.6 ± 0.1 with
                // numbers 6 and 4.
                float frac = sine + hrv1 / total;

                laser1.SetFrac(frac);
                laser2.SetFrac(1 - frac);
            }
            else
            {
                laser1.SetFrac(0);
                laser2.SetFrac(0);
            }

            laser1.SetPow(Mathf.FloorToInt(hrv1 * 10));
            laser2.SetPow(Mathf.FloorToInt(hrv2 * 10));
        }

        // Returns to UpdateReady, so the cycle repeats every three frames.
        updateDelegate = UpdateReady;
    }

    protected virtual void UpdateGaugesAccumulated()
    {
        currSineAngle += Time.deltaTime * sineAngleSpd;

        float sine = Mathf.Sin(currSineAngle) * sineVariance;

        float pow1 = castingSequence.GetMagicPowerFrac();
        float pow2 = 0;

        // A human opponent reports accumulated power; the AI, or a missing controller, gets a
        // power that ramps linearly up to its cast power as the timer runs down.
        if (mspc2 != null && mspc2 != MSPlayerAI.playerAI)
        {
            pow2 = mspc2.GetAccumulatedPowerFrac();
        }
        else
            pow2 = MagicSchoolPlayerController.GetPlayer(1).GetCastPower() * (maxDuration - timer) / maxDuration;

        // When pow1 and pow2 are both 0 the gauge is split evenly.
        float totalPow = pow1 + pow2;
        float frac = sine + (totalPow != 0 ? pow1 / totalPow : 0.5f);
        // Held within 0.1..0.9 so neither laser fully disappears, e.g. pow1 3 and pow2 1 give 0.75
        // plus the wobble.
        frac = Mathf.Max(0.1f, Mathf.Min(0.9f, frac));

        if (laser1 != null)
        {
            laser1.SetFrac(frac);
            laser1.SetPow(Mathf.FloorToInt(pow1));
        }

        if (laser2 != null)
        {
            laser2.SetFrac(1 - frac);
            laser2.SetPow(Mathf.FloorToInt(pow2));
        }
    }

    protected virtual void UpdateOuttroZoomIn()
    {
        if (timer > 0)
            return;

        updateDelegate = UpdateOuttroBurst;
        timer = outtroTime2;

        // Both lasers explode at the particle origin, and each applies it in its next Update.
        if (outtroParticle != null)
        {
            outtroParticle.Emit(100, outtroParticle.transform.position,
                new Vector3(-3, 0.4f, -3),
                new Vector3(3, 0.5f, 3),
                Color.white);

            if (laser1 != null)
                laser1.DoExplode(outtroParticle.transform.position);

            if (laser2 != null)
                laser2.DoExplode(outtroParticle.transform.position);
        }
    }

    protected virtual void UpdateOuttroBurst()
    {
        if (timer > 0)
            return;

        updateDelegate = null;
        // The callback fires before the lasers are reset.
        OnOutroDone();

        if (laser1 != null)
        {
            laser1.Reset(true);
        }

        if (laser2 != null)
        {
            laser2.Reset(true);
        }
    }
}
