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

        // Reset so that the first whole power point in the new round emits particles.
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

        if (addPowParticles == null)
            addPowParticles = outtroParticle;
    }

    protected override void UpdateGaugesAccumulated()
    {
        float foo = castingSequence.GetMagicPowerFrac();
        // The opponent's power ramps up linearly as the timer counts down.
        float bar = MagicSchoolPlayerController.GetPlayer(1).GetCastPower() * (maxDuration - timer) / maxDuration;

        float frac = 0;

        float fooRem = foo%1;
        float barRem = bar%1;

        // The value set here is always overwritten by the next if/else.
        if (fooRem < 0.5f && barRem < 0.5f)
        { frac = fooRem / (fooRem + barRem); }

        // The bigger fractional remainder takes the gauge, for example foo 2.7 and bar 1.4 give
        // frac 0.7.
        if (fooRem >= barRem)
            frac = fooRem;
        else
        { frac = 1 - barRem; }

        if (laser1 != null)
        {
            laser1.SetFrac(frac);
            laser1.SetPow(Mathf.FloorToInt(foo), fooRem);
        }

        if (laser2 != null)
        {
            laser2.SetFrac(1 - frac);
            laser2.SetPow(Mathf.FloorToInt(bar), barRem);
        }

        if (addPowParticles != null)
        {
            // A particle burst fires each time a power crosses a whole number.
            if (foo-prevPow1 >= 1)
            {
                addPowParticles.Emit(100, outtroParticle.transform.position,
                    new Vector3(-3, 0.4f, -3), new Vector3(3, 0.5f, 3),
                    Color.white);
            }

            if (bar-prevPow2 >= 1)
            {
                addPowParticles.Emit(100, outtroParticle.transform.position,
                    new Vector3(-3, 0.4f, -3), new Vector3(3, 0.5f, 3),
                    Color.white);
            }
        }

        prevPow1 = Mathf.FloorToInt(foo);
        prevPow2 = Mathf.FloorToInt(bar);
    }
}
