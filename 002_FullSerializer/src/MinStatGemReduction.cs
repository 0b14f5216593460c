/*
 * Lowers the gem cost of a player's hand cards that pass HasTagAND against a parsed tag set, for
 * as long as the status lasts. The constructor turns val1 into an integer discount and valStr into
 * tags. OnApply discounts matching cards already in hand and hooks the draw event so later draws
 * are discounted too. OnRemove unhooks it and subtracts the discount from matching cards still in
 * hand.
 */
using UnityEngine;
using System;
using System.Collections.Generic;

public class MinStatGemReduction : MinionStatusBase {


    private int discVal;
    private CotSPlayerController playerController;

    protected CardBase.CARDTAG[] cardTags;

    public MinStatGemReduction(CardBase.EffectsData effData, CardBase target, CardBase source, float timeDiff = 0f)
    {
        CopyInitStuff(effData, target, source);
        // FloorToInt rounds toward negative infinity: 2.7 gives 2 and -0.5 gives -1.
        discVal = Mathf.FloorToInt(val1);

        if (!string.IsNullOrEmpty(valStr))
        {
            string[] tokenArr = valStr.Split(',');

            CardBase.CARDTAG parsedTag ;
            List<CardBase.CARDTAG> tagsApplicable = new List<CardBase.CARDTAG>();
            foreach (string s in tokenArr)
            {
                try
                {
                    // Enum.Parse is case-sensitive here, so tokens are trimmed and upper-cased
                    // first; ' abc ' becomes 'ABC'.
                    string upTok = s.Trim().ToUpper();
                    parsedTag = (CardBase.CARDTAG)Enum.Parse(typeof(CardBase.CARDTAG), upTok);

                    // Enum.Parse also accepts numeric strings, but IsDefined with a string checks
                    // names only, so a token like '7' parses and is then dropped.
                    if (Enum.IsDefined(typeof(CardBase.CARDTAG), upTok))
                    {
                        if (!tagsApplicable.Contains(parsedTag))
                        {
                            tagsApplicable.Add(parsedTag);
                        }
                        if (Debug.isDebugBuild)
                        {
                            Debug.Log("TAG " + parsedTag);
                        }
                    }
                }
                catch (ArgumentException)
                {
                    // no such tag
                    Debug.LogWarning("No such tag " + s);
                }
            }

            // With no valid tags, cardTags stays null.
            if(tagsApplicable.Count > 0)
            {
                cardTags = tagsApplicable.ToArray();

            }

        }

    }

    protected override void OnApply()
    {

        if (currCM == null || currCM.subType != CardMinion.SUBTYPE.PLAYER)
        {
            // do not apply to non players
            return;
        }

        // Kept so OnRemove can detach from the same controller; it stays null if OnApply returned
        // early, and OnRemove then skips the reversal.
        playerController = (CotSPlayerController)currCM.GetOwner();

        CardGOController[] hand = playerController.GetCardsInHand();

        foreach (CardGOController cgo in hand)
        {
            if ((cgo != null) && (cgo.GetCard() != null))
            {
                TryApplyDiscount(cgo.GetCard());
            }

        }

        // Cards drawn later get the discount through this handler.
        playerController.onDrawCard += TryApplyDiscount;

    }

    protected override void OnRemove()
    {
        if (playerController != null)
        {
            playerController.onDrawCard -= TryApplyDiscount;

            CardGOController[] hand = playerController.GetCardsInHand();
            CardBase handCard = null;

            foreach (CardGOController cgo in hand)
            {

                if (cgo == null)
                {
                    continue;
                }

                handCard = cgo.GetCard();

                if (handCard == null)
                {
                    continue;
                }

                if (CardBase.HasTagAND(handCard, cardTags))
                {
                    // Mirrors TryApplyDiscount: with discVal 2, a card raised from 3 to 5 returns
                    // to 3.
                    handCard.SetGemReduction(handCard.GetGemReduction() - discVal);
                    cgo.UpdateCardTxt(false);
                    cgo.ReCheckGem();
                }
            }

        }

        playerController = null;

        base.OnRemove();

    }

    protected void TryApplyDiscount(CardBase card)
    {
        if (!CardBase.HasTagAND(card, cardTags))
        {
            return;
        }

        card.SetGemReduction(card.GetGemReduction() + discVal);

        if (card.GetCardGO() != null)
        {

            card.GetCardGO().UpdateCardTxt(false);
            card.GetCardGO().ReCheckGem();
        }

    }

}
