/*
 * Extends the laser duel with a longer ending. The intro waits waitGaugeTime before starting the
 * animation, and breathing cycles on without the base end-of-timer check. After the zoom-in, the
 * outro is redirected to wait for both players' real breathing results. The lasers are then set to
 * those powers, the stronger side's laser extends over lastLaserTime, particles burst, and the
 * burst phase ends the outro and the animation. Every step runs one per frame through
 * updateDelegate, with timer counting down in the base Update.
 */
using UnityEngine;

/// <summary>
/// Same as base class, except for adding the percentage resultant particle thing.
/// (This is where we play an animation, wait for a role, and then do the laser)
/// </summary>
public class BreathingScreenEndLaserUI : BreathingScreenLaserUI
{
    public ParticlePlayground.PlaygroundParticlesC addPowParticles;

    public float lastLaserTime = 0.5f;

    protected float waitGaugeTime = 3f;

    public override void OnIntroStart()
    {
        base.OnIntroStart();

        updateDelegate = UpdateWaitGaugeIn;
        timer = waitGaugeTime;
    }

    /// <summary>
    /// Unlike the base version, this never clears play when the timer runs out, so the HRV cycle
    /// keeps going until the outro replaces the delegate.
    /// </summary>
    protected override void UpdateReady()
    {
        if (!play)
            return;

        updateDelegate = UpdateHRV;
    }

    protected void UpdateWaitGaugeIn()
    {
        if (timer > 0)
            return;

        updateDelegate = null;

        if (anim != null)
            anim.TriggerStart();
    }

    protected override void UpdateOuttroZoomIn()
    {
        base.UpdateOuttroZoomIn();

        // goes to different waiting role 
        if (updateDelegate != new GlobalConsts.DelegateVoid(UpdateOuttroBurst))
            return;

        updateDelegate = UpdateWaitRealReading;
    }

    protected void UpdateWaitRealReading()
    {
        if (mspc1 != null && mspc2 != null)
        {
            // A negative result means the reading is not ready, so the method retries next frame;
            // without both controllers, the powers passed to OnDoneBreath are kept.
            if (mspc1.GetBreathingPowerResult() < 0)
                return;

            if (mspc2.GetBreathingPowerResult() < 0)
                return;

            playerPow = mspc1.GetBreathingPowerResult();
            oppPow = mspc2.GetBreathingPowerResult();
        }

        if (laser1 != null)
        {
            laser1.Reset(true);
            laser1.SetPow(playerPow);
        }

        if (laser2 != null)
        {
            laser2.Reset(true);
            laser2.SetPow(oppPow);
        }

        timer = lastLaserTime;

        updateDelegate = UpdateLastLaserHit;
    }


    protected void UpdateLastLaserHit()
    {
        // Only the winner's laser grows, and frac rises from 0 to 1 as timer falls, e.g. 0.25 s
        // left of 0.5 gives 0.5; equal powers extend neither.
        if (laser1 != null && playerPow > oppPow)
            laser1.SetFrac(1 - timer / lastLaserTime);
        else if (laser2 != null && playerPow < oppPow)
            laser2.SetFrac(1 - timer / lastLaserTime);

        if (timer > 0)
            return;

        if (addPowParticles != null)
        {
            addPowParticles.Emit(100, addPowParticles.transform.position, new Vector3(-3, 0.4f, -3), new Vector3(3, 0.5f, 3), Color.white);
        }

        if (laser1 != null)
        {
            laser1.Reset(true);
            laser1.SetPow(playerPow);
        }

        if (laser2 != null)
        {
            laser2.Reset(true);
            laser2.SetPow(oppPow);
        }

        updateDelegate = UpdateOuttroBurst;
        timer = outtroTime2;
    }

    protected override void UpdateOuttroBurst()
    {
        if (timer > 0)
            return;

        updateDelegate = null;
        OnOutroDone();

        if (laser1 != null)
        {
            laser1.Reset(true);
        }

        if (laser2 != null)
        {
            laser2.Reset(true);
        }

        if (anim != null)
            anim.TriggerEnd();
    }
}
