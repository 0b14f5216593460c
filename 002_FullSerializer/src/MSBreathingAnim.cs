/*
 * Drives the hrAnims from the breathing fraction that HeartRateBreathingCalculator reports.
 * StartBreathingAnim installs UpdateFracs as the per-frame delegate, and each Update turns the
 * latest fraction into animation targets. When doAllAnim is set, it also pushes an HRV score to
 * the glow controllers and a BPM-derived speed to the breathing animations. InitAnims copies or
 * appends controllers from a PlayerAvatarController before starting. In fake mode, the calculator
 * is fed a synthetic sine-wave stream of intervals instead.
 */
using UnityEngine;

public class MSBreathingAnim : MonoBehaviour
{
    public AnimController[] hrAnims;
    public bool fakeMode;
    public bool randomizeSpeed;

    public bool doAllAnim; //additionally control HRV and breathing speed

    public AnimEventController[] biAnims; //breathing speed
    public AnimController[] biGlows; //HRV glow intensity control

    public AnimatorTriggerer[] timerAnims;

    public PlayerAvatarController debugPac;
    public MagicSchoolPlayerController ownerMspc;
    /// <summary>
    /// Fetched from the same GameObject in Start; it supplies HRV only when ownerMspc is unset.
    /// </summary>
    private HRVWrapper hrvWrapper;
    /// <summary>
    /// Set to UpdateFracs between StartBreathingAnim and StopBreathingAnim and null otherwise, so
    /// Update drives the fractions only while running.
    /// </summary>
    protected GlobalConsts.DelegateVoid updateDelegate;
    protected bool hasStarted;
    /// <summary>
    /// Last fraction read from the calculator; fracDirection holds the signed change from the
    /// previous reading, and its sign picks the animation half and detects flips.
    /// </summary>
    protected float currFrac;
    protected float fracDirection;
    /// <summary>
    /// fmTimer counts down through one fmBreathTime period, while fmInterval counts down to the
    /// next synthetic sample.
    /// </summary>
    protected float fmTimer;
    protected float fmInterval;
    protected float fmBreathTime = 10f;
    protected float currHrv;

    public void StartBreathingAnim()
    {
        // hasStarted makes repeated start calls no-ops until StopBreathingAnim clears it.
        if (hrAnims == null || hasStarted)
            return;
        hasStarted = true;
        for (int o = 0; o < hrAnims.Length; o++)
        {
            if (hrAnims[o] != null)
            {
                hrAnims[o].TriggerStart();
                hrAnims[o].SetPlaying(true);
            }
        }
        updateDelegate = UpdateFracs;

        if (doAllAnim)
        {
            if (biGlows != null)
                foreach (AnimController anim in biGlows)
                {
                    if (anim != null)
                        anim.SetPlaying(true);
                }

            // Speed scales linearly with GlobalConsts.BPM: a BPM of 6 gives speed 1 and 12 gives
            // 2. The optional random factor then spreads it to 0.8–1.1 times that.
            float speedFloat = ((float)GlobalConsts.BPM / 6f);
            if (randomizeSpeed)
                speedFloat *= UnityEngine.Random.Range(0.8f, 1.1f);

            foreach (AnimEventController anim in biAnims)
            {
                if (anim != null)
                {
                    anim.BoolPlayTrue(string.Empty);
                    anim.SetSpeed(speedFloat);
                }
            }
        }
    }

    /// <summary>
    /// Recomputes the breathing speed, for example after BPM changes; with randomizeSpeed a fresh
    /// factor is drawn on each call and shared by all biAnims in that call.
    /// </summary>
    public void ReCheckSpeed()
    {
        float speedFloat = ((float)GlobalConsts.BPM / 6f);
        if (randomizeSpeed)
            speedFloat *= UnityEngine.Random.Range(0.8f, 1.1f);

        foreach (AnimEventController anim in biAnims)
        {
            if (anim != null)
            {
                anim.SetSpeed(speedFloat);
            }
        }
    }

    /// <summary>
    /// Reverses the start order, stopping playback before TriggerEnd; the breathing and glow
    /// controllers are left as they are.
    /// </summary>
    public void StopBreathingAnim()
    {
        if (hrAnims == null || !hasStarted)
            return;
        hasStarted = false;
        for (int o = 0; o < hrAnims.Length; o++)
        {
            if (hrAnims[o] != null)
            {
                hrAnims[o].SetPlaying(false);
                hrAnims[o].TriggerEnd();
            }
        }
        updateDelegate = null;
    }

    /// <summary>
    /// hrAnims is replaced by a copy of the avatar's array, while breathing and glow controllers
    /// are appended after the existing ones. For example, 2 local biAnims plus 3 from pac give 5,
    /// with pac's at indices 2–4 (o - count). Each further call appends again.
    /// </summary>
    public void InitAnims(PlayerAvatarController pac)
    {
        hrAnims = new AnimController[pac.hrAnims.Length];
        int count = hrAnims.Length;
        for (int o = 0; o < count; o++)
        {
            hrAnims[o] = pac.hrAnims[o];
        }

        if (!doAllAnim)
            return;

        if (pac.biAnims != null && (pac.biAnims.Length) > 0)
        {
            AnimEventController[] newArr = new AnimEventController[biAnims.Length + pac.biAnims.Length];
            count = biAnims.Length;
            for (int o = 0; o < newArr.Length; o++)
            {
                if (o < count)
                {
                    newArr[o] = biAnims[o];
                    continue;
                }
                newArr[o] = pac.biAnims[o - count];
            }
            biAnims = newArr;
        }

        if (pac.biGlows != null && (pac.biGlows.Length) > 0)
        {
            AnimController[] newArr = new AnimController[biGlows.Length + pac.biGlows.Length];
            count = biGlows.Length;
            for (int o = 0; o < newArr.Length; o++)
            {
                if (o < count)
                {
                    newArr[o] = biGlows[o];
                    continue;
                }
                newArr[o] = pac.biGlows[o - count];
            }
            biGlows = newArr;
        }
    }

    private void Start()
    {
        hrvWrapper = GetComponent<HRVWrapper>();

        // Runs before the auto-start so that the copied controllers are the ones that get started.
        if (debugPac != null)
            InitAnims(debugPac);
        if (doAllAnim)
            StartBreathingAnim();
    }

    private void Update()
    {
        if (updateDelegate != null)
        {
            updateDelegate();
        }
        if (fakeMode)
        {
            UpdateFakeMode();
        }
    }

    protected void UpdateFracs()
    {
        if (doAllAnim)
        {
            // ownerMspc's score takes precedence over the local HRVWrapper.
            if (ownerMspc != null)
                currHrv = ownerMspc.GetHrvScore(false);
            else
                currHrv = hrvWrapper.HRV;

            foreach (AnimController an in biGlows)
            {
                if (an != null)
                    an.SetTarget(currHrv);
            }
        }

        float val = HeartRateBreathingCalculator.GetCurrFrac();
        // An unchanged fraction means no new reading, so the heart animations keep their targets;
        // the glow update above still runs every frame.
        if (val == currFrac)
        {
            return;
        }
        float prevDir = fracDirection;
        fracDirection = (val - currFrac);
        currFrac = val;
        bool flip = false;
        // A flip is a change from falling to rising, which is the start of a new cycle.
        if (prevDir < 0 && fracDirection > 0)
        {
            flip = true;
        }

        // Rising fractions map to the first half of the animation and falling ones to the second.
        // A frac of 0.6 gives 0.3 while rising and 0.7 while falling, so a full rise then fall
        // sweeps 0, 0.5, 1.
        float val2 = currFrac * 0.5f;
        if (fracDirection < 0)
        {
            val2 = 1f - val2;
        }
        if (hrAnims == null)
        {
            return;
        }

        for (int o = 0; o < hrAnims.Length; o++)
        {
            if (hrAnims[o] == null)
                continue;
            if (flip)
            {
                // At a flip the animation sits near the end of its second half; mirroring the
                // position puts it near 0, so it continues forward into the next cycle instead of
                // sweeping back.
                hrAnims[o].SetCurrPos(1f - hrAnims[o].currPos, true);
            }
            hrAnims[o].SetTarget(val2);
        }
    }

    protected void UpdateFakeMode()
    {
        fmTimer -= Time.deltaTime;
        if (fmTimer < 0f)
        {
            // Wraps the countdown into a repeating cycle of fmBreathTime, 10 s by default.
            fmTimer += fmBreathTime;
        }
        fmInterval -= Time.deltaTime;
        if (fmInterval > 0)
        {
            return;
        }
        // Adding rather than assigning keeps the 0.95 s cadence steady when a frame overshoots.
        fmInterval += 0.95f;
        // The sine of the cycle phase is halved to ±0.5, then mapped to 400–800: fmTimer 2.5 of 10
        // gives 800, and 7.5 gives 400.
        float hinal = Mathf.Sin(Mathf.PI * 2f * fmTimer / fmBreathTime);
        hinal *= 0.5f;
        uint num = (uint)(hinal * 400f + 600f);
        HeartRateBreathingCalculator.ReadHeartRateInterval(num);
        if (Debug.isDebugBuild)
        {
            Debug.Log("Fake HeartRate " + num);
        }
    }
}
