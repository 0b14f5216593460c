/*
 * Runs the final beam-clash casting phase, in which each frame the timer turns the HRV reading
 * into a score and the charger turns elapsed time and that score into stored magic power. Each
 * full threshold of power is spent as one projectile of ammo. Power readings from both players
 * arrive through AddOrder, are split by network id into own and opponent lists, and are compared
 * round by round in CheckLastBeamWinner. A tied round leaves the phase running, while a decided
 * round flushes the charger, stops the timer and passes both powers to the UI, whose callback runs
 * DoDoneBreathProcess. Start must run before AddOrder, because the local id is resolved from the
 * owner that Start assigns.
 */
using System;
using System.Collections.Generic;
using ExitGames.Client.Photon;
using UnityEngine;
using UnityEngine.UI;

public class MSCastingSequence_BeamEnd: MSCastingSequence
{
    /// <summary>
    /// One player's stored power for one comparison round, keyed by order, which waits in a list
    /// until the matching reading from the other side arrives.
    /// </summary>
    [Serializable]
    public class EndPowerReadings
    {
        public int powerStored;
        public int order;
        public int playerNID;

        public EndPowerReadings()
        {

        }
    }

    protected MagicSchoolPlayerController owner;

    /// <summary>
    /// -1 means not yet resolved, and AddOrder looks the id up on first use.
    /// </summary>
    protected int myNetId = -1;
    protected List<EndPowerReadings> myResultOrder;
    protected List<EndPowerReadings> oppResultOrder;
    /// <summary>
    /// The round now being compared, which advances only when readings for it are found on both
    /// sides.
    /// </summary>
    protected int currOrderIdx;

    /// <summary>
    /// Counts breaths added while the final beam keeps charging past its limit, and is separate
    /// from currOrderIdx.
    /// </summary>
    protected int currOrder;

    public GameObject[] goToHide;

    /// <summary>
    /// Set once charging reaches maxTime; together with doingFinalBeam it switches UpdateFBCharger
    /// over to the extending charger.
    /// </summary>
    protected bool doneMax;
    protected bool doingFinalBeam;

    /// <summary>
    /// Readings whose id matches the local player go to the own list and all others go to the
    /// opponent list, so several readings per side can queue before a round is resolved.
    /// </summary>
    public void AddOrder(int result, int order, int playerNetId)
    {
        if(myNetId < 0)
        {
            myNetId = MagicSchoolPlayerController.GetPlayerID(owner, true);
        }

        EndPowerReadings powerRead = new EndPowerReadings();
        powerRead.powerStored = result;
        powerRead.order = order;
        powerRead.playerNID = playerNetId;
        if (myResultOrder == null)
            myResultOrder = new List<EndPowerReadings>();
        if (oppResultOrder == null)
            oppResultOrder = new List<EndPowerReadings>();

        if (playerNetId == myNetId)
        {
            myResultOrder.Add(powerRead);
        }
        else
        {
            oppResultOrder.Add(powerRead);
        }

        CheckLastBeamWinner();
    }

    public override void StartCast()
    {
        base.StartCast();

        doneMax = false;
        if (goToHide != null)
        {
            foreach (var go in goToHide)
            {
                if(go != null)
                {
                    go.SetActive(false);
                }
            }
        }
    }

    /// <summary>
    /// Hooks the base class's per-frame, countdown and end-of-breath callbacks, and makes
    /// projManager call EndStuff once its fireballs are done, which lets the phase end later while
    /// projectiles are still in flight.
    /// </summary>
    void Start()
    {
        AddUpdateTimerDels(UpdateFBChargerCB);
        onFinishBreathDels += OnDoneBreath;
        updateCountdownDels += UpdateBIText;
        otherUpdates += UpdateNeedle;
        otherUpdates += UpdateMeter;
        otherUpdates += UpdateCheckPause;

        if (projManager != null)
        {
            projManager.SetPowerPerBall(smallFBThreshold);
            projManager.AddOnDoneFBs(EndStuff);
        }

        InitPlayerAvatarAnims();

        owner = MagicSchoolPlayerController.GetPlayer(0);
    }

    protected override void UpdateTimer()
    {
        if (currPhase != PHASE.TIMER)
        {
            currPhase = PHASE.TIMER;
        }

        // The score is recomputed every frame from the current HRV, so currHRV 0.42 with
        // hrvMultiplier 100 gives 42.
        score = Mathf.RoundToInt(currHRV * hrvMultiplier);

        timer -= Time.deltaTime;
        if (updateTimerDels != null)
            updateTimerDels();
        if (onHalfBreath != null && !halfBreathed && timer <= halfBreathTime)
        {
            halfBreathed = true;
            onHalfBreath();
        }
        if (timer <= 0)
        {
            // Adding instead of resetting keeps the overshoot, so a timer of -0.02 with
            // timePerBreath 6 becomes 5.98.
            timer += timePerBreath;
            breathCount--;
            if (onEndSingleBreath != null)
                onEndSingleBreath();
            halfBreathed = false;
        }

        // Logs only on change, so the event entry isn't rewritten every frame.
        if(prevScore != score)
        {
            prevScore = score;
            CachedDataLogging.SetEventDict("MagicScore", score.ToString());
        }
    }

    protected override void UpdateFBCharger(bool last = false)
    {
        // Once the final beam has reached maxTime, charging moves to DoFBChargerLastBeam, which
        // ignores last and keeps extending the time.
        if(doingFinalBeam && doneMax)
        {
            DoFBChargerLastBeam();

            return;
        }

        if (useFinalCount && !last) return; // Use end count instead
        float dt = Time.deltaTime;
        // Clamps the step to the time left so power never accrues past maxTime; last forces the
        // clamp and marks the charge complete.
        if (chargeTimer + dt > maxTime || last)
        {
            dt = maxTime - chargeTimer;

            doneMax = true;
        }
        chargeTimer += dt;
        // A negative step means maxTime was already passed, so nothing more is added.
        if (dt < 0.0f)
            return;
        float dp = dt * chargeRate * GetScore();
        storedMagicPower += dp + addRate * dt;
        // prevStoredMP tracks only the score-driven part, without the catch-up rate, so it can be
        // checked against the ideal total below.
        prevStoredMP += dp;

        float checkMP;
        if (nextCheck < chargeTimer || last)
        {
            nextCheck += GetTimePerBreath();

            // At each breath boundary this is what the current score would have produced over the
            // whole elapsed time, and a shortfall is spread over the remaining time through
            // addRate. For example, chargeRate 1, score 5 and chargeTimer 10 give 50; with 40
            // accrued and maxTime 30, addRate rises by 10/20 = 0.5 per second. On the last call
            // the shortfall is added at once instead.
            checkMP = chargeRate * chargeTimer * GetScore();
            if (prevStoredMP < checkMP)
            {
                if (last)
                    storedMagicPower += checkMP - prevStoredMP;
                else if (chargeTimer < maxTime)
                    addRate += (checkMP - prevStoredMP) / (maxTime - chargeTimer);
                prevStoredMP = checkMP;
            }
        }

        // On the last call a value within 0.0001 of the threshold still yields a ball, so float
        // rounding can't lose the final one: threshold 10 with 9.99995 stored fires one and leaves
        // about -0.00005.
        bool checkLast = last && smallFBThreshold - storedMagicPower < 0.0001f;

        while (storedMagicPower >= smallFBThreshold || checkLast)
        {
            // Each full threshold of stored power becomes one unit of ammo, and the remainder
            // carries over to the next frame.
            storedMagicPower -= smallFBThreshold;

            ++fireballsSpawned;

            if (projManager != null)
                projManager.AddAmmo();

            currSpawningBall = null;

            if (cardGlow != null)
                cardGlow.SetTarget(fireballsSpawned * 0.1f);

            if (vialLevelAnims != null)
            {
                for (int i = 0; i < vialLevelAnims.Length; ++i)
                    vialLevelAnims[i].SetTarget(fireballsSpawned * 0.1f);
            }

            if (bonusText != null)
                bonusText.text = Mathf.FloorToInt(fireballsSpawned * smallFBThreshold).ToString(); // Shows amount retrieved not exact

            checkLast = last && smallFBThreshold - storedMagicPower < 0.0001f;
            CachedDataLogging.SetEventDict("MagicPower", Mathf.FloorToInt(fireballsSpawned * smallFBThreshold).ToString());
        }

        if (fillingAnims != null)
        {
            for (int i = 0; i < fillingAnims.Length; ++i)
                fillingAnims[i].SetTarget(storedMagicPower / smallFBThreshold);
        }


        if (onChargePowerCB != null)
            onChargePowerCB(GetMagicPowerFrac());
    }

    /// <summary>
    /// Accrues power the same way as UpdateFBCharger, except that when a step would cross maxTime
    /// the limit moves one breath further instead of stopping. That crossing frame is handled like
    /// a last call: any shortfall is added at once and a nearly full ball is fired. Charging
    /// therefore continues breath by breath until ended is set.
    /// </summary>
    protected void DoFBChargerLastBeam()
    {
        float dt = Time.deltaTime;
        bool extendMaxTime = false;
        if (chargeTimer + dt > maxTime)
        {
            dt = maxTime - chargeTimer;

            maxTime += timePerBreath;
            extendMaxTime = true;
        }
        chargeTimer += dt;
        if (dt < 0.0f)
            return;
        float dp = dt * chargeRate * GetScore();
        storedMagicPower += dp + addRate * dt;
        prevStoredMP += dp;

        float checkMP;
        if (nextCheck < chargeTimer || extendMaxTime)
        {
            nextCheck += GetTimePerBreath();

            checkMP = chargeRate * chargeTimer * GetScore();
            if (prevStoredMP < checkMP)
            {
                if (extendMaxTime)
                    storedMagicPower += checkMP - prevStoredMP;
                else if (chargeTimer < maxTime)
                    addRate += (checkMP - prevStoredMP) / (maxTime - chargeTimer);
                prevStoredMP = checkMP;
            }
        }

        bool checkLast = extendMaxTime && smallFBThreshold - storedMagicPower < 0.0001f;

        while (storedMagicPower >= smallFBThreshold || checkLast)
        {
            storedMagicPower -= smallFBThreshold;

            ++fireballsSpawned;

            if (projManager != null)
                projManager.AddAmmo();

            currSpawningBall = null;

            if (cardGlow != null)
                cardGlow.SetTarget(fireballsSpawned * 0.1f);

            if (vialLevelAnims != null)
            {
                for (int i = 0; i < vialLevelAnims.Length; ++i)
                    vialLevelAnims[i].SetTarget(fireballsSpawned * 0.1f);
            }

            if (bonusText != null)
                bonusText.text = Mathf.FloorToInt(fireballsSpawned * smallFBThreshold).ToString(); // Shows amount retrieved not exact

            checkLast = extendMaxTime && smallFBThreshold - storedMagicPower < 0.0001f;
            CachedDataLogging.SetEventDict("MagicPower", Mathf.FloorToInt(fireballsSpawned * smallFBThreshold).ToString());

        }

        if (fillingAnims != null)
        {
            for (int i = 0; i < fillingAnims.Length; ++i)
                fillingAnims[i].SetTarget(storedMagicPower / smallFBThreshold);
        }


        if (onChargePowerCB != null)
            onChargePowerCB(GetMagicPowerFrac());

        // Counts each extension made while the phase is still running.
        if(extendMaxTime && !ended)
        {
            currOrder++;
        }
        
    }

    /// <summary>
    /// Needs a reading in each list whose order equals currOrderIdx, and if several match, the last
    /// one in the list is used. Matched entries are removed and the round advances. Equal powers
    /// return early so that a later round decides. Otherwise the result is shown, UpdateTimer is
    /// unhooked so the countdown stops, and the base finish-breath step runs.
    /// </summary>
    protected void CheckLastBeamWinner()
    {
        EndPowerReadings myPower = null;
        EndPowerReadings oppPower = null;

        if(myResultOrder.Count == 0 || oppResultOrder.Count == 0)
        {
            return;
        }

        for (int i = 0; i < myResultOrder.Count; ++i)
        {
            if(myResultOrder[i].order == currOrderIdx)
            {
                myPower = myResultOrder[i];
            }
        }

        for (int i = 0; i < oppResultOrder.Count; ++i)
        {
            if (oppResultOrder[i].order == currOrderIdx)
            {
                oppPower =oppResultOrder[i];
            }
        }

        if(myPower == null || oppPower == null)
        {
            return;
        }
        else
        {
            myResultOrder.Remove(myPower);
            oppResultOrder.Remove(oppPower);

            currOrderIdx++;
        }

        if(Debug.isDebugBuild) Debug.Log("CheckLastBeamWinner power " + myPower.powerStored + " " + oppPower.powerStored);

        if (myPower.powerStored == oppPower.powerStored)
        {
            return;
        }

        OnDoneBeamEnd(myPower.powerStored, oppPower.powerStored);

        updateDelegate -= UpdateTimer;

        OnFinishBreath();
    }

    /// <summary>
    /// The ended guard keeps this from running twice. The final UpdateFBCharger(true) converts any
    /// leftover power before the UI receives both totals, and without a UI canvas the end process
    /// runs immediately.
    /// </summary>
    protected void OnDoneBeamEnd(int myPow, int oppPow)
    {
        if (ended)
            return;

        UpdateFBCharger(true);

        ended = true;

        foreach (var b in biAnims)
        {
            b.BoolPlayFalse(string.Empty);
            b.SetSpeed(1f);
        }

        BreathingScreenUI uiCanvas = breathingScreenUI;
        if (uiCanvas == null) { DoDoneBreathProcess(); }
        else
        {
            uiCanvas.OnDoneBreath(DoDoneBreathProcess, myPow, oppPow);
        }
    }

    /// <summary>
    /// Sets the threshold animators to state 1, stops the breath visuals and tells projManager the
    /// breath is over, clearing its stored fireballs for the final beam. EndStuff runs here only
    /// when there is no projManager or it has nothing left to fire; otherwise the callback
    /// registered in Start ends the phase.
    /// </summary>
    protected override void DoDoneBreathProcess()
    {
        if (animThreshStates != null)
        {
            int state = 1;

            string paramName = "State";
            foreach (var threshState in animThreshStates)
                threshState.SetIntParam(paramName, state);

            currThresholdNum = state;
        }

        if (hrvAnims != null)
        {
            hrvAnims.TriggerStart();
        }

        if (biParticles != null)
        {
            biParticles.StopAll();
        }

        if (biText != null)
            biText.text = string.Empty;

        if (projManager != null)
        {
            projManager.SetBreathFinished();

            if(doingFinalBeam)
            {
                projManager.SetStoredFB(0);
            }
        }

        if(RRMode && playerCardAnims)
        {
            playerCardAnims.SetMinimized(false);
        }

        if (projManager == null || projManager.CheckFBEmpty())
            EndStuff();
    }

    protected override void UpdateNeedle()
    {
        if (needle == null) { return; }
        // The needle follows the raw HRV value, not the scaled score.
        needle.SetFrac(currHRV);
    }
}
