/*
 * Reads the target card's total defense stat and hands that amount to the source card through
 * DoBuff and AddDispDef, but only when the source is a minion.
 */
using UnityEngine;

public class MinStatConsumeDef : MinionStatusBase {

    protected CardBase sourceCard;

    public MinStatConsumeDef(CardBase.EffectsData effData, CardBase target, CardBase source, float timeDiff = 0f)
    {
        CopyInitStuff(effData, target, source);
        sourceCard = source;
    }

    protected override void OnApply()
    {

        CardMinion sourceCM = null;
        if (sourceCard.type == CardBase.CARDTYPE.MINION)
        {
            sourceCM = (CardMinion)sourceCard;
        }
        else
        {
            // Non-minion sources get nothing, since the cast above only holds for minions.
            return;
        }

        int valToConsume = currCB.GetStat(CardBase.STAT.DEFTOTAL);

        sourceCM.DoBuff(0, valToConsume, false);
        sourceCM.GetCardGO().AddDispDef(valToConsume, true);

    }

}
