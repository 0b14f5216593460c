/*
 * Sends a non-player card on the stack back to a hand. It marks the card's token for destruction
 * and unlinks it, discards the card, pulls it out of its real owner's discard pile, and then has
 * the token's owner draw it.
 */
using UnityEngine;

public class MinStatReturnToHand : MinionStatusBase {

    public MinStatReturnToHand(CardBase.EffectsData effData, CardBase target, CardBase source, float timeDiff = 0f)
    {
        CopyInitStuff(effData, target, source);
    }

    protected override void OnApply()
    {

        if (currCB == null)
        {
            return;
        }

        // Player cards are never returned.
        if (currCM != null && currCM.subType == CardMinion.SUBTYPE.PLAYER)
        {
            return;
        }

        CotSStackToken cst = CotSStack.GetToken(currCB);

        if(cst == null)
        {
            return;
        }

        cst.SetToDestroy();

        CardBase handCard = currCB;
        CotSPlayerController ownerPlayer = (CotSPlayerController)(cst.owner);
        
        MagicSchoolPlayerController realOwner = handCard.GetRealOwner();

        cst.UnlinkCards();

        // DiscardMe runs first, so the card is in the discard pile when RemoveCardFromDiscard
        // takes it out.
        handCard.DiscardMe(false);
        realOwner.RemoveCardFromDiscard(handCard);
        ownerPlayer.DrawCard(handCard, true);

    }

}
