/*
 * Multiplies the target card's attack speed modifier by val1 while active and divides it back out
 * on removal. Player cards push the new modifier to the game state. Other cards pass the factor to
 * their stack token.
 */
using UnityEngine;

public class MinStatSpeedy : MinionStatusBase {

    public MinStatSpeedy(CardBase.EffectsData effData, CardBase target, CardBase source, float timeDiff = 0f)
    {
        CopyInitStuff(effData, target, source);

        // A zero or negative factor becomes 0.1, so the division in OnRemove stays defined.
        if (val1 <= 0)
        {
            val1 = 0.1f;
        }

    }

    protected override void OnApply()
    {
        base.OnApply();
        currCB.SetAtkSpdMod(currCB.GetAtkSpdMod() * (val1));

        if ((currCM != null) && (currCM.IsPlayerCard()))
        {
            CotSGameState.S_SetMinionAtkMaxtimeFrac(currCM, currCB.GetAtkSpdMod());
        }
        else
        {

            CotSStackToken ccToken = CotSStack.GetToken(currCB);

            if(ccToken == null)
            {
                return;
            }

            // The token receives the factor for this status rather than the card's running
            // modifier, and removal sends its reciprocal: val1 0.5 sends 0.5, then 2.
            ccToken.SetAtkSpdMod(val1);

        }
    }

    protected override void OnRemove()
    {

        base.OnRemove();
        currCB.SetAtkSpdMod(currCB.GetAtkSpdMod() / val1);

        if ((currCM != null) && (currCM.IsPlayerCard()))
        {
            CotSGameState.S_SetMinionAtkMaxtimeFrac(currCM, currCB.GetAtkSpdMod());
        }
        else
        {

            CotSStackToken ccToken = CotSStack.GetToken(currCB);

            if (ccToken == null)
            {
                return;
            }

            ccToken.SetAtkSpdMod(1.0f / val1);

        }

    }
}
