/*
 * Lowers the mana cost of a player's hand cards that pass HasTagAND against a parsed tag set, for
 * as long as the status lasts. The discount is val1 floored to an integer, and the tags come from
 * the comma-separated valStr. OnApply discounts cards already in hand and hooks the draw event for
 * new ones. OnRemove unhooks it and subtracts the discount from matching cards still in hand.
 */
using UnityEngine;
using System;
using System.Collections.Generic;

public class MinStatReduceManaCosts : MinionStatusBase {

    private int discVal;
    private CotSPlayerController playerController;

    protected CardBase.CARDTAG[] cardTags;

    public MinStatReduceManaCosts(CardBase.EffectsData effData, CardBase target, CardBase source, float timeDiff = 0f)
    {
        CopyInitStuff(effData, target, source);
        // FloorToInt rounds down, so a val1 of 1.9 discounts by 1.
        discVal = Mathf.FloorToInt(val1);

        if (!string.IsNullOrEmpty(valStr))
        {
            string[] tokenArr = valStr.Split(',');

            CardBase.CARDTAG parsedTag;
            List<CardBase.CARDTAG> tagsApplicable = new List<CardBase.CARDTAG>();
            foreach (string s in tokenArr)
            {
                try
                {
                    // Trimming and upper-casing let ' abc' match a member named ABC, since
                    // Enum.Parse is case-sensitive here.
                    string upTok = s.Trim().ToUpper();
                    parsedTag = (CardBase.CARDTAG)Enum.Parse(typeof(CardBase.CARDTAG), upTok);

                    // Numeric tokens get through Enum.Parse but fail this name-only check, so only
                    // named tags are kept; duplicates are skipped below.
                    if (Enum.IsDefined(typeof(CardBase.CARDTAG), upTok))
                    {
                        if (!tagsApplicable.Contains(parsedTag))
                        {
                            tagsApplicable.Add(parsedTag);
                        }
                    }
                }
                catch (ArgumentException)
                {
                    // no such tag
                    Debug.LogWarning("No such tag " + s);
                }
            }

            if (tagsApplicable.Count > 0)
            {
                cardTags = tagsApplicable.ToArray();

            }

        }

    }

    protected override void OnApply()
    {
        // Only player minions get the effect; for anything else playerController stays null and
        // OnRemove does nothing.
        if (currCM == null || currCM.subType != CardMinion.SUBTYPE.PLAYER)
        {
            // do not apply to non players
            return;
        }

        playerController = (CotSPlayerController)currCM.GetOwner();

        CardGOController[] hand = playerController.GetCardsInHand();

        foreach (CardGOController cgo in hand)
        {
            if ((cgo != null) && (cgo.GetCard() != null))
            {
                TryApplyDiscount(cgo.GetCard());
            }

        }

        playerController.onDrawCard += TryApplyDiscount;

    }

    protected override void OnRemove()
    {
        // Null when OnApply returned early or removal has already run, since the field is cleared
        // below, so nothing is reversed twice.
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
                    // With discVal 2, a card whose discount was raised from 1 to 3 drops back to
                    // 1.
                    handCard.SetManaCostDiscount(handCard.GetManaCostDiscount() - discVal);
                    cgo.UpdateCardTxt(false);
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

        // Discounts add up, so two active instances of 1 each give a total of 2.
        card.SetManaCostDiscount(card.GetManaCostDiscount() + discVal);

        if (card.GetCardGO() != null)
        {
            card.GetCardGO().UpdateCardTxt(false);
        }

    }

}
