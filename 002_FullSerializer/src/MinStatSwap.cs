using UnityEngine;

/// <summary>
/// Calls DoSwapEffect on the target's stack token and, when val1 is exactly 1, on the source card's
/// token as well; a missing token is skipped.
/// </summary>
public class MinStatSwap : MinionStatusBase {

    private CardBase sourceCard;

    public MinStatSwap(CardBase.EffectsData effData, CardBase target, CardBase source, float timeDiff = 0.0f)
    {
        CopyInitStuff(effData, target, source);
        this.sourceCard = source;
    }

    protected override void OnApply()
    {

        CotSStackToken cst = CotSStack.GetToken(currCB);
        CotSStackToken srcToken = null;
        // Any other val1, including 0, leaves the source untouched.
        if (val1 == 1f)
        {
            srcToken = CotSStack.GetToken(sourceCard);
        }

        if (cst != null)
        {
            cst.DoSwapEffect();
        }
        if(srcToken != null)
        {
            srcToken.DoSwapEffect();
        }

    }

}
