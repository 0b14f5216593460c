/*
 * Spends stored fireball ammo on the cards in hand once the breath is finished. Each tap goes
 * through TrySpawnFireball, which decrements storedFB and launches a pooled projectile tracked as
 * an OrbitingOrbs in orbs. On impact, OnOrbHit adds the power to the card and pushes it onto the
 * prevTargets/prevPows undo stacks. The vial button pops those stacks and flies an orb back to
 * fbSource, refunding the ammo when it lands. Once breath is finished, ammo is zero and nothing is
 * in flight, onDoneFBs fires once until Reset.
 */
using System.Collections.Generic;
using UnityEngine;

public class MSCastingProjectileManager : MonoBehaviour
{
    public GameObject fireballPrefab;
    public GameObject fireballImgPrefab;
    public Transform fbSource;
    public int maxAmmo = 10;
    public TouchscriptButton vialBtn;
    public AnimController[] vialLevelAnims;
    public TextBouncer vialText;
    public MagicSchoolPlayerController mspc;
    protected List<OrbitingOrbs> orbs;
    /// <summary>
    /// Fireballs still available to spend; the vial display shows it as a fraction of maxAmmo.
    /// </summary>
    protected int storedFB;
    protected bool finishBreath;
    /// <summary>
    /// Starts true so that the done callback and undo stay inert until Reset.
    /// </summary>
    protected bool ended = true;
    protected GlobalConsts.DelegateVoid onDoneFBs;
    protected GlobalConsts.DelegateVoid onFBSingleHit;
    protected float powerPerBall = 1f;
    /// <summary>
    /// prevTargets and prevPows are parallel stacks with one entry per landed hit, popped together
    /// by UndoLastOne.
    /// </summary>
    protected List<CardGOController> prevTargets;
    protected List<float> prevPows = new List<float>();
    /// <summary>
    /// Cards paid in full by a single tap; they are skipped by the cost check and by the
    /// unaffordable glow.
    /// </summary>
    protected List<CardGOController> enoughedTargets;
    /// <summary>
    /// Recomputed by DoCardsInHandRedGlows: true when any card in hand is affordable or already
    /// paid in full.
    /// </summary>
    protected bool hasCastables = true;
    protected float fireballRotIncrement = -0.2f;
    protected CardGOController[] cardsInHand;

    public void SetStoredFB(int val)
    {
        storedFB = val;
    }

    public int GetStoredFB()
    {
        return storedFB;
    }

    public bool HasCastVial()
    {
        if (orbs == null)
            return false;
        // True while any fireball or return orb is still in flight.
        return orbs.Count > 0;
    }

    public void SetPowerPerBall(float val)
    {
        powerPerBall = val;
    }

    public void Reset()
    {
        // Clearing ended re-arms the done callback; storedFB itself is left unchanged.
        ended = false;
        finishBreath = false;
        if (prevTargets != null)
            prevTargets.Clear();
        prevPows.Clear();
        if (enoughedTargets != null)
            enoughedTargets.Clear();
    }

    public void SetBreathFinished(bool val = true)
    {
        finishBreath = val;
        if (finishBreath)
        {
            // Snapshot of the hand, used for glow refreshes until CheckDoneOrbs clears it.
            cardsInHand = mspc.GetCardsInHand();
            DoCardsInHandRedGlows(true);

        }
        UpdateVialLevel();
    }

    public void StopAll()
    {

    }

    public void AddAmmo(int val = 1)
    {
        storedFB += val;
    }

    public void AddOnDoneFBs(GlobalConsts.DelegateVoid del)
    {
        onDoneFBs += del;
    }

    public void AddOnSingleFBHit(GlobalConsts.DelegateVoid del)
    {
        onFBSingleHit += del;
    }

    public void OnCardTap(CardGOController card)
    {
        if (!finishBreath)
            return;
        TrySpawnFireball(card, powerPerBall, false);
    }

    public bool CheckFBEmpty()
    {
        return orbs.Count == 0 && storedFB == 0;
    }

    public void ForceShootFB(CardGOController target, float pow)
    {
        // The extra ammo is spent right away by the spawn, so the count ends where it began, and
        // all cost checks are skipped.
        storedFB++;
        TrySpawnFireball(target, pow, true);
    }

    private void Start()
    {
        if (orbs == null)
            orbs = new List<OrbitingOrbs>();
        if (prevTargets == null)
            prevTargets = new List<CardGOController>();
        if (vialBtn != null)
            vialBtn.AddOnTap(UndoLastOne);

        // Always recreated here, unlike the lists above, which are only created when missing.
        enoughedTargets = new List<CardGOController>();
    }

    protected void DoCardsInHandRedGlows(bool toOn = true)
    {
        if (cardsInHand == null)
            return;
        // hasCastables is rebuilt from scratch on each refresh with toOn.
        if (toOn)
            hasCastables = false;
        for (int o = 0; o < cardsInHand.Length; o++)
        {
            if (toOn)
            {
                // A card is unaffordable when its remaining cost exceeds storedFB * powerPerBall.
                // With 3 fireballs at power 1, a cost of 5 gets slot 2 on and slot 1 off, while a
                // cost of 2 counts as castable.
                if (!enoughedTargets.Contains(cardsInHand[o]) && cardsInHand[o].GetCardCostLeft() > (storedFB * powerPerBall))
                {
                    cardsInHand[o].SetGlow(true, 2);
                    cardsInHand[o].SetGlow(false, 1);
                }
                else
                    hasCastables = true;
            }
            else if (cardsInHand[o].GetCardCostLeft() <= (storedFB * powerPerBall))
            {
                // After a refund, cards that the ammo now covers drop slot 2, and get slot 1 if
                // they still need power.
                cardsInHand[o].SetGlow(false, 2);
                if (cardsInHand[o].GetCardCostLeft() > 0)
                    cardsInHand[o].SetGlow(true, 1);
            }
        }
    }

    protected void UndoLastOne()
    {
        if (ended || prevTargets == null || prevTargets.Count == 0)
            return;
        CardGOController targ = prevTargets[prevTargets.Count - 1];
        prevTargets.RemoveAt(prevTargets.Count - 1);
        float pow = prevPows[prevPows.Count - 1];
        prevPows.RemoveAt(prevPows.Count - 1);
        // The power is taken back at once; only the ammo refund waits for the return orb.
        targ.AddBonus(-pow);
        if (fireballPrefab == null || fbSource == null)
        {
            // With no prefab or source there is nothing to animate, so the ammo comes back
            // immediately.
            AddAmmo(1);
            return;
        }
        GameObject spawnFB = ObjectPooling.S_GetObjFromPool(fireballPrefab);
        ProjectileApexMoveController projectileApexMoveController = spawnFB.GetComponent<ProjectileApexMoveController>();
        // The return orb starts at the card and flies to fbSource. It has no target, and
        // OnUndoOrbHit refunds the ammo when it lands.
        projectileApexMoveController.transform.position = targ.transform.position;
        projectileApexMoveController.Init(fbSource, Vector3.up);
        OrbitingOrbs orbitingOrbs = new OrbitingOrbs();
        orbitingOrbs.pow = powerPerBall;
        orbitingOrbs.orb = projectileApexMoveController;

        orbitingOrbs.onHitCB += OnUndoOrbHit;
        if (orbs == null)
            orbs = new List<OrbitingOrbs>();
        orbs.Add(orbitingOrbs);
        projectileApexMoveController.AddOnImpact(orbitingOrbs.HitCB);

        if (fireballImgPrefab != null)
        {
            spawnFB = ObjectPooling.S_GetObjFromPool(fireballImgPrefab);
            spawnFB.GetComponent<TargetFollower>().target = projectileApexMoveController.gameObject;
            spawnFB.transform.position = projectileApexMoveController.transform.position;
            spawnFB.transform.localScale = Vector3.one;
            spawnFB.transform.SetParent(targ.transform.parent);
            orbitingOrbs.textGO = spawnFB;
        }
        // This affordability check uses storedFB before the refund lands. Removing the card from
        // enoughedTargets lets a later tap pay it in full again.
        if (targ.GetCardCostLeft() > 0)
        {
            targ.SetGlow(false);
            if (targ.GetCardCostLeft() <= (storedFB * powerPerBall))
            {
                targ.SetGlow(true, 1);
            }
            if (enoughedTargets.Contains(targ))
                enoughedTargets.Remove(targ);
        }
    }

    protected bool ShootFB(CardGOController target)
    {
        if (storedFB <= 0)
            return false;
        return true;
    }

    /// <summary>
    /// Returns false when nothing was spent: no ammo, no target, or an unaffordable card while
    /// another card is castable.
    /// </summary>
    protected bool TrySpawnFireball(CardGOController target, float power, bool skipCheckCost = false)
    {
        if (storedFB <= 0 || target == null)
            return false;
        // Handles the first tap on a card that still costs something. If the ammo covers the cost,
        // for example storedFB 5 and cost 3, it marks the card and fires 3 power-1 fireballs
        // through recursive calls that skip this check, leaving storedFB at 2.
        if (!skipCheckCost && target.GetCardCostLeft() > 0 && !enoughedTargets.Contains(target))
        {
            int costLeft = target.GetCardCostLeft();
            if (storedFB >= costLeft)
            {
                enoughedTargets.Add(target);
                for (int o = 0; o < costLeft; o++)
                {
                    TrySpawnFireball(target, 1, true);
                }
                target.SetGlow(false, 2);
                DoCardsInHandRedGlows(true);
                return true;
            }
            else if (hasCastables)
                return false;
        }
        // Reached when the cost check is skipped, when the card needs no power or is already paid
        // in full, or when no card is castable, so an unaffordable card takes one fireball anyway.
        storedFB--;
        UpdateVialLevel();
        if (prevTargets == null)
            prevTargets = new List<CardGOController>();
        // Without a prefab the power lands immediately, and the done check runs in the same call.
        if (fireballPrefab == null)
        {
            AddPowToCardAndCheckDone(target, power);
            return true;
        }
        GameObject spawnFB = ObjectPooling.S_GetObjFromPool(fireballPrefab);
        ProjectileApexMoveController projectileApexMoveController = spawnFB.GetComponent<ProjectileApexMoveController>();
        projectileApexMoveController.transform.position = fbSource.position;
        // The launch direction is up plus a random offset of -0.5 to 0.5 on every axis, so volleys
        // spread out.
        projectileApexMoveController.Init(target.GetAddPowerTrans(), Vector3.up + (Random.Range(-0.5f, 0.5f) * Vector3.one));
        OrbitingOrbs orbitingOrbs = new OrbitingOrbs();
        orbitingOrbs.pow = power;
        orbitingOrbs.orb = projectileApexMoveController;

        orbitingOrbs.onHitCB += OnOrbHit;
        orbitingOrbs.target = target;
        if (orbs == null)
            orbs = new List<OrbitingOrbs>();
        orbs.Add(orbitingOrbs);

        projectileApexMoveController.AddOnImpact(orbitingOrbs.HitCB);

        if (fireballImgPrefab != null)
        {
            spawnFB = ObjectPooling.S_GetObjFromPool(fireballImgPrefab);
            spawnFB.GetComponent<TargetFollower>().target = projectileApexMoveController.gameObject;
            spawnFB.transform.position = projectileApexMoveController.transform.position;
            // Parenting under this transform first lets scale and rotation be reset in its space
            // before the image moves under the card's parent.
            spawnFB.transform.SetParent(this.transform);
            spawnFB.transform.localScale = Vector3.one;
            spawnFB.transform.localEulerAngles = Vector3.zero;
            spawnFB.transform.SetParent(target.transform.parent);
            orbitingOrbs.textGO = spawnFB;

            TextBouncer bou = spawnFB.GetComponent<TextBouncer>();
            if (bou != null)
            {
                // Shows the power rounded down, so 1.9 shows as 1.
                bou.text = Mathf.FloorToInt(power).ToString();
            }
        }
        // Counts hits in flight to the card; AddPowToCardAndCheckDone decrements it on landing.
        target.tempPowCount++;

        // Recursive volleys skip the refresh; the outer call refreshes once after all of them.
        if (!skipCheckCost)
        {
            DoCardsInHandRedGlows(true);
        }
        return true;
    }

    protected void CheckDoneOrbs()
    {
        // Done needs breath finished, no ammo and no orbs in flight, and ended makes it fire only
        // once.
        if (!finishBreath)
            return;
        if (storedFB > 0 || orbs.Count > 0)
            return;

        if (ended)
            return;

        ended = true;
        // Clearing the hand makes later glow refreshes do nothing.
        cardsInHand = null;

        if (onDoneFBs != null)
            onDoneFBs();
    }

    protected void OnOrbHit(OrbitingOrbs orb)
    {
        // The orb is removed first because AddPowToCardAndCheckDone runs the done check, which
        // needs the updated count.
        if (orbs.Contains(orb))
        {
            orbs.Remove(orb);
        }
        CardGOController targ = orb.target;
        AddPowToCardAndCheckDone(orb.target, orb.pow);
        CameraShake.DoShake(CameraShake.SHAKE.CHARGE);
        if (orb.textGO != null)
        {
            ObjectPooling.S_ReturnObjToPool(orb.textGO);
        }
        if (onFBSingleHit != null)
        {
            onFBSingleHit();
        }

        // A fully paid card switches from slot 1 to the default glow slot.
        if (targ != null && targ.GetCardCostLeft() == 0)
        {
            targ.SetGlow(true);
            targ.SetGlow(false, 1);
        }
    }

    /// <summary>
    /// Every landed hit is pushed onto the undo stacks, including each power-1 hit of a full
    /// payment, so undo takes those back one at a time.
    /// </summary>
    protected void AddPowToCardAndCheckDone(CardGOController targ, float pow)
    {
        targ.AddBonus(pow);
        prevTargets.Add(targ);
        prevPows.Add(pow);
        targ.tempPowCount--;
        CheckDoneOrbs();
    }

    protected void OnUndoOrbHit(OrbitingOrbs orb)
    {
        if (orbs.Contains(orb))
        {
            orbs.Remove(orb);
        }
        // Refunds one fireball per return orb and refreshes only the cards that became affordable.
        AddAmmo();
        UpdateVialLevel();
        CameraShake.DoShake(CameraShake.SHAKE.CHARGE);
        if (orb.textGO != null)
        {
            ObjectPooling.S_ReturnObjToPool(orb.textGO, false, true);
        }

        DoCardsInHandRedGlows(false);
    }

    protected void UpdateVialLevel()
    {
        if (vialLevelAnims != null)
        {
            // Fraction of maxAmmo: 4 of 10 gives 0.4, and more ammo than maxAmmo gives a value
            // above 1.
            float val = ((float)storedFB) / ((float)maxAmmo);
            foreach (AnimController an in vialLevelAnims)
            {
                if (an != null)
                    an.SetTarget(val);
            }
        }
        if (vialText != null)
        {
            if (storedFB == 0)
                vialText.text = string.Empty;
            else
                vialText.text = storedFB.ToString();
        }
    }

    /// <summary>
    /// Pairs an in-flight projectile with its power, target card and following image; HitCB
    /// forwards to onHitCB once and then clears it.
    /// </summary>
    public class OrbitingOrbs
    {
        public delegate void OnHitCBDel(OrbitingOrbs ob);

        public ProjectileApexMoveController orb;
        public float pow;
        public CardGOController target;
        public GameObject textGO;
        public OnHitCBDel onHitCB;

        public OrbitingOrbs()
        {
        }

        /// <summary>
        /// Only this constructor registers HitCB; with the default one, the caller wires it up
        /// through AddOnImpact, as this manager does.
        /// </summary>
        public OrbitingOrbs(ProjectileController pc)
        {
            if (pc != null)
            {
                pc.AddOnImpact(HitCB);
            }
        }

        public void HitCB()
        {
            if (onHitCB != null)
            {
                onHitCB(this);
            }
            onHitCB = null;
        }
    }
}
