/*
 * Turns an equipped grenade into three one-point MINIONFB hits, either spread at random over
 * several targetable cards or all aimed at one card. The first DoAtkAction call also caches the
 * grenade effect prefab in a static field that S_DoGrenadeAnim uses for the projectile. When the
 * wielder has MERCY, each hit on a minion is cut so the running total on that card stays below its
 * DEFTOTAL. Only every second point of pinging reaches the base equipment's durability.
 */
using UnityEngine;
using System.Collections.Generic;

public class CardEqGrenade : CardEquipment {
    /// <summary>
    /// Shared by all instances and null until some DoAtkAction call finds a GRENADE entry in
    /// addEffects, so S_DoGrenadeAnim before that passes a null prefab.
    /// </summary>
    protected static GameObject fireballPrefab;
    /// <summary>
    /// Ping points absorbed before base durability is touched; set back to 2 on each pass-through
    /// and on Reset.
    /// </summary>
    protected int durabilityBuffer = 2;

    public CotSAction.SubActions[] DoAtkAction(CotSTargetable[] targetables) {
        if(targetables == null || targetables.Length == 0) return new CotSAction.SubActions[0];
        CardBase atkTarget;
        CotSAction.SubActions sub;
        List<CotSAction.SubActions> subacts = new List<CotSAction.SubActions>();
        List<CardBase> tarCards = new List<CardBase>();
        foreach(CotSTargetable tar in targetables) {
            // Entries with no card behind them are dropped; if none remain, no hits are produced.
            if(tar != null && tar.cgo != null && tar.cgo.GetCard() != null)
                tarCards.Add(tar.cgo.GetCard());
        }
        if(tarCards.Count == 0) return new CotSAction.SubActions[0];
        // Damage already assigned to each card in this call, so MERCY caps the sum per target
        // rather than per hit.
        Dictionary<CardBase, int> dealt = new Dictionary<CardBase, int>();
        for(int i = 0; i < 3; i++) {
            sub = new CotSAction.SubActions();
            sub.sourceCardGameId = equippedCM.GetCardGameId();
            sub.actType = CotSAction.SubActions.TYPE.MINIONFB;
            // Each hit picks its target on its own, so one card can take all three.
            atkTarget = tarCards[random.Next(0, tarCards.Count)];
            sub.targetCardGameId = atkTarget.GetCardGameId();
            int val = 1; //dmg
            // With MERCY, the hit is lowered so the hits summed on one target stay at DEFTOTAL - 1
            // and cannot kill a minion. For example, DEF 1 gives 0 damage. value2 marks that this reduction happened.
            int prior;
            dealt.TryGetValue(atkTarget, out prior);
            if(atkTarget.type == CardBase.CARDTYPE.MINION && equippedCM.HasStatus(CardBase.EffectsData.EFFECT.MERCY))
                if(val + prior >= atkTarget.GetStat(CardBase.STAT.DEFTOTAL)) {
                    val = atkTarget.GetStat(CardBase.STAT.DEFTOTAL) - 1 - prior;   //-1 dmg if above target def (min 0)
                    sub.value2++;
                }
            // Clamped at zero so a hit reduced below zero does not lower the running total for
            // later hits.
            dealt[atkTarget] = prior + Mathf.Max(0, val);
            sub.value = val;
            subacts.Add(sub);
        }

        if(fireballPrefab == null) {
            for(int i = 0; i < addEffects.Length; i++)
                if(addEffects[i] != null && addEffects[i].effect == CardBase.EffectsData.EFFECT.GRENADE) {
                    fireballPrefab = addEffects[i].fxPrefab;
                    break;
                }
        }

        return subacts.ToArray();
    }

    /// <summary>
    /// Same three hits as the array overload, all on target, with one running total in place of the
    /// per-card dictionary; target must not be null.
    /// </summary>
    public CotSAction.SubActions[] DoAtkAction(CardBase target) {
        CotSAction.SubActions sub;
        List<CotSAction.SubActions> subacts = new List<CotSAction.SubActions>();
        int dealtTotal = 0;
        for(int i = 0; i < 3; i++) {
            sub = new CotSAction.SubActions();
            sub.sourceCardGameId = equippedCM.GetCardGameId();
            sub.actType = CotSAction.SubActions.TYPE.MINIONFB;
            sub.targetCardGameId = target.GetCardGameId();
            int val = 1; //dmg
            if(target.type == CardBase.CARDTYPE.MINION && equippedCM.HasStatus(CardBase.EffectsData.EFFECT.MERCY))
                if(val + dealtTotal >= target.GetStat(CardBase.STAT.DEFTOTAL)) {
                    val = target.GetStat(CardBase.STAT.DEFTOTAL) - 1 - dealtTotal;   //-1 dmg if above target def (min 0)
                    sub.value2++;
                }
            dealtTotal += Mathf.Max(0, val);
            sub.value = val;
            subacts.Add(sub);
        }

        if(fireballPrefab == null) {
            for(int i = 0; i < addEffects.Length; i++)
                if(addEffects[i] != null && addEffects[i].effect == CardBase.EffectsData.EFFECT.GRENADE) {
                    fireballPrefab = addEffects[i].fxPrefab;
                    break;
                }
        }

        return subacts.ToArray();
    }

    public static CotSGameAnimManager.AnimClass S_DoGrenadeAnim(CardBase eftSource, CardBase target, int targetPos = -1, bool first = true, CotSGameAnimManager.AnimClass castAC = null, string str = "", int valInt = 0, float flags = 0) {
        CotSGameAnimManager.AnimClass anim = null;
        // With no source given, the projectile starts from the opponent card of the target's
        // owner.
        if(eftSource == null)
            eftSource = CotSGameState.S_GetOppCard(target.GetOwner());
        anim = CotSGameAnimManager.S_CardEffectAnim(eftSource, target, fireballPrefab, CotSGameAnimManager.AnimClass.ANIMTYPE.PROJECTILEDAMAGE, str, valInt, null, string.Empty, flags);

        if(castAC != null) CotSGameAnimManager.AddNextAnimClass(castAC, anim);
        return anim;
    }

    /// <summary>
    /// Example with dmg 1: the first ping drops the buffer to 1 and returns 1 without touching base
    /// durability; the second drops it to 0, refills it to 2 and forwards to base. A dmg of 2 or
    /// more goes straight through on the first ping.
    /// </summary>
    public override int CotsPingDurability(int dmg = 1) {
        Debug.Log("Ping Durability " + durabilityBuffer + " " + durability);
        durabilityBuffer -= dmg;
        if(durabilityBuffer > 0) return 1;
        durabilityBuffer = 2;
        return base.CotsPingDurability(dmg);
    }

    public override void Reset() {
        base.Reset();
        durabilityBuffer = 2;
    }
}
