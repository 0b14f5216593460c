/*
 * Replaces the accumulated-power gauge with one driven by the fractional part of each side's
 * power, while the whole part is shown as the number. The player's power comes from the casting
 * sequence. The opponent's power ramps linearly from zero to its cast power over the breathing
 * duration. When either side's power passes a new whole number, 100 particles are emitted.
 */
using UnityEngine;

/// <summary>
/// Add in a pulse to each laser based on pow value (essentially the rounded down fracs).
/// </summary>
public class BreathingScreenLaserPingPongUI : BreathingScreenLaserUI
{
    public ParticlePlayground.PlaygroundParticlesC addPowParticles;

    protected int prevPow1, prevPow2;

    public override void StartBreathing(float duration)
    {
        base.StartBreathing(duration);

        // Cleared each round so old powers do not count as a whole-number gain on the first frame.
        prevPow1 = prevPow2 = 0;
    }

    // Use this for initialization
    void Start()
    {
        hrvWrapper = GetComponent<HRVWrapper>();

        updateDelegate = UpdateReady;

        // Same setup as the base Start, which this hides.
        if (castingSequence != null && !castingSequence.useFinalCount)
            accumulatedPow = true;

        // Falls back to the outro particle system when no separate one is assigned.
        if (addPowParticles == null)
            addPowParticles = outtroParticle;
    }

    protected override void UpdateGaugesAccumulated()
    {
        float playerCurPow = castingSequence.GetMagicPowerFrac();
        float oppCurPow = MagicSchoolPlayerController.GetPlayer(1).GetCastPower() * (maxDuration - timer) / maxDuration;

        float frac = 0;

        float playerRem = playerCurPow%1;
        float oppRem = oppCurPow%1;

        if (playerRem < 0.5f && oppRem < 0.5f)
        { frac = playerRem / (playerRem + oppRem); }

        // The bigger fractional remainder takes the gauge, for example playerCurPow 2.7 and
        // oppCurPow 1.4 give frac 0.7.
        if (playerRem >= oppRem)
            frac = playerRem;
        else
        { frac = 1 - oppRem; }

        if (laser1 != null)
        {
            laser1.SetFrac(frac);
            // Thickness follows the remainder, so a laser thickens as its side nears the next
            // whole point.
            laser1.SetPow(Mathf.FloorToInt(playerCurPow), playerRem);
        }

        if (laser2 != null)
        {
            laser2.SetFrac(1 - frac);
            laser2.SetPow(Mathf.FloorToInt(oppCurPow), oppRem);
        }

        if (addPowParticles != null)
        {
            // prevPow1 holds last frame's whole part, e.g. 2 before and 3.1 now gives 1.1, so
            // particles are emitted.
            if (playerCurPow-prevPow1 >= 1)
            {
                addPowParticles.Emit(100, outtroParticle.transform.position,
                    new Vector3(-3, 0.4f, -3), new Vector3(3, 0.5f, 3),
                    Color.white);
            }

            if (oppCurPow-prevPow2 >= 1)
            {
                addPowParticles.Emit(100, outtroParticle.transform.position,
                    new Vector3(-3, 0.4f, -3), new Vector3(3, 0.5f, 3),
                    Color.white);
            }
        }

        prevPow1 = Mathf.FloorToInt(playerCurPow);
        prevPow2 = Mathf.FloorToInt(oppCurPow);
    }
}
