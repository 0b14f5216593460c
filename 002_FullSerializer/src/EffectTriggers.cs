using System.Collections.Generic;

/// <summary>
/// One entry of a minion's trigger list: when the trigger happens, its effects are applied to
/// the cards picked by target kind (relative to the owner), tags and count.
/// </summary>
[System.Serializable]
public class EffectTriggers
{
    public enum TRIGGERS { ONCAST, ONATTACK, ONDAMAGED, ONDEATH }

    public TRIGGERS trigger;
    public CardBase.EffectsData[] effects;
    public CardBase.TARGET target;
    public CardSpell.TARGETNUM targetNum;
    public CardBase.CARDTAG[] targetTags;

    /// <summary>
    /// Picks the cards a trigger hits. SINGLE and AOE2 pick one or two at random with the owner's
    /// seeded generator, so both players pick the same cards; the others take every valid card.
    /// </summary>
    public static List<CardBase> GetTargets(CardBase.TARGET target, CardSpell.TARGETNUM targetNum, CardBase.CARDTAG[] targetTags, CardMinion owner, CardBase other)
    {
        List<CardBase> ret = new List<CardBase>();
        CotSGameState gs = CotSGameState.GetGameState();
        if (gs == null || owner == null)
            return ret;

        foreach (CardMinion cm in gs.GetValidTargets(owner.GetOwner(), target, false, false))
        {
            if (cm != null && CardBase.HasTagAND(cm, targetTags))
                ret.Add(cm);
        }

        int count = targetNum == CardSpell.TARGETNUM.SINGLE ? 1 : targetNum == CardSpell.TARGETNUM.AOE2 ? 2 : ret.Count;
        while (ret.Count > count)
            ret.RemoveAt(owner.random != null ? owner.random.Next(0, ret.Count) : ret.Count - 1);
        return ret;
    }

    /// <summary>
    /// Appends the APPLYEFFECT sub-actions of a trigger, so they resolve inside the current action.
    /// </summary>
    public static void TriggerEffect(EffectTriggers et, CardMinion owner, CardBase other, List<CotSAction.SubActions> subActions)
    {
        if (et == null || et.effects == null || et.effects.Length == 0)
            return;

        foreach (CardBase card in GetTargets(et.target, et.targetNum, et.targetTags, owner, other))
        {
            CotSAction.SubActions sa = new CotSAction.SubActions();
            sa.sourceCardGameId = owner.GetCardGameId();
            sa.targetCardGameId = card.GetCardGameId();
            sa.actType = CotSAction.SubActions.TYPE.APPLYEFFECT;
            sa.cardEffects = et.effects;
            subActions.Add(sa);
        }
    }
}
