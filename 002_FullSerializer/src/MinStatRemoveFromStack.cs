/*
 * Looks up the target card's stack token and marks it for destruction; a card with no token is
 * left as is.
 */
using UnityEngine;

public class MinStatRemoveFromStack : MinionStatusBase {

    public MinStatRemoveFromStack(CardBase.EffectsData effData, CardBase target, CardBase source, float timeDiff = 0f)
    {
        CopyInitStuff(effData, target, source);
    }

    protected override void OnApply()
    {
        CotSStackToken ccToken = CotSStack.GetToken(currCB);

        if (ccToken == null)
        {
            return;
        }

        ccToken.SetToDestroy();


    }

}
