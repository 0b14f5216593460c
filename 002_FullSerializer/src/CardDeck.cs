/*
 * Holds a draw pile and a discard pile of card instances built from assets under Resources. The
 * static GenerateDeck overloads clone each entry, queue one audio registration per card type,
 * shuffle, then run the combined registrations. DrawCard takes from the front of the draw pile and
 * refills it from the discard pile when it runs out. Static state is shared by all decks:
 * start-card instance IDs that are never discarded, a debug pool, and a three-slot list cycled by
 * DrawFromEmptyDeck.
 */
using System.Linq;
using System.Collections.Generic;
using AlnoRexIxraRex;
using UnityEngine;

[System.Serializable]
public class CardDeck {

    public static int weirdNum = 0;

    /// <summary>
    /// When non-empty, GetDebugDeck builds from clones of these instead of its three test cards.
    /// </summary>
    public static CardBase[] debugPool;

    /// <summary>
    /// Three slots filled lazily by InitEmptyDeck and cycled through by DrawFromEmptyDeck.
    /// </summary>
    protected static CardBase[] emptyDeckList;

    /// <summary>
    /// Instance IDs of cards that PutIntoDiscard keeps out of the discard pile.
    /// </summary>
    protected static List<int> startCards;

    protected List<CardBase> cardList;
    /// <summary>
    /// Created on the first PutIntoDiscard and null until then.
    /// </summary>
    protected List<CardBase> discardPile;


    /// <summary>
    /// Per-deck position in emptyDeckList, wrapping back to 0 after the last slot.
    /// </summary>
    protected int currentEmptyDeckIdx = 0;

    /// <summary>
    /// Decks come only from the static factories.
    /// </summary>
    private CardDeck() {
        cardList = new List<CardBase>();
    }

    /// <summary>
    /// Looks under Base first, then RewardCards, after trimming whitespace from the name.
    /// </summary>
    public static bool CheckCardExist(string cardname) {
        cardname = cardname.Trim();
        CardBase spellRes = Resources.Load<CardBase>("CardData/Base/" + cardname);
        if(spellRes == null) {
            spellRes = Resources.Load<CardBase>("CardData/RewardCards/" + cardname);
        }
        return spellRes != null;        
    }

    public static CardBase GetCard(string cardname) {
        cardname = cardname.Trim();
        CardBase spellRes = Resources.Load<CardBase>("CardData/Base/" + cardname);
        if(spellRes == null) {
            spellRes = Resources.Load<CardBase>("CardData/RewardCards/" + cardname);
        }
        if(spellRes != null) {
            // Returns a clone, so changes to the card leave the loaded asset untouched.
            return MonoBehaviour.Instantiate<CardBase>(spellRes);
        }
        return spellRes;
    }

    /// <summary>
    /// Loads the card by id, then applies the inventory augments and user card id; returns null for
    /// null data or an unknown id.
    /// </summary>
    public static CardBase GetCard(PlayerMetaData.InventoryCardData icd) {
        if(icd == null) return null;

        CardBase retval = GetCard(icd.cardId);
        if(retval == null) {
            return null;
        }

        retval.AddAugments(icd.augments);
        retval.SetUserCardId(icd.userCardId);
        return retval;
    }
        

    /// <summary>
    /// Clones every entry once; unlike the other overloads it does not pad the deck to a minimum
    /// size.
    /// </summary>
    public static CardDeck GenerateDeck(CardBase[] deck, bool randpos = true, MagicSchoolPlayerController cardOwner = null) {
        if(deck == null || deck.Length == 0) return null;
        GlobalConsts.DelegateVoid registerAudioDelegate = null;
        List<CardBase.CARDTYPE> usedAudioType = new List<CardBase.CARDTYPE>();

        CardDeck retval = new CardDeck();
        CardBase newCard = null;

        for(int i = 0; i < deck.Length; i++) {
            newCard = MonoBehaviour.Instantiate<CardBase>(deck[i]);
            retval.AddCard(newCard);
            newCard.RegisterNeededAssets();
            if(newCard != null && !usedAudioType.Contains(newCard.type)) {
                // Only the first card of each type adds that type's audio registration, so each
                // runs once, after the shuffle.
                registerAudioDelegate += CardBase.GetRegisterAudioDelegate(newCard.type);
                usedAudioType.Add(newCard.type);
            }
        }
        if(randpos) retval.Shuffle();

        if(registerAudioDelegate != null) {
            registerAudioDelegate();
        }

        return retval;
    }

    public static CardDeck GenerateDeck(PlayerMetaData.InventoryCardData[] deck, bool randpos = true, MagicSchoolPlayerController cardOwner = null) {
        if(deck == null || deck.Length == 0) return null;
        GlobalConsts.DelegateVoid registerAudioDelegate = null;
        List<CardBase.CARDTYPE> usedAudioType = new List<CardBase.CARDTYPE>();
        CardDeck retval = new CardDeck();
        CardBase newCard = null;

        PlayerMetaData.InventoryCardData icd;

        // The deck is padded to at least this many cards by cycling through the input.
        int minPlayDeckSize = Mathf.Max(GlobalConsts.deckSize * 3, GlobalConsts.minPlayDeckSize);

        int numKeep = 0;
        for(int i = 0; i < deck.Length || i < minPlayDeckSize; i++) {
            // numKeep counts whole passes through the input. Example: 10 entries and a minimum of
            // 30 give i 10 → numKeep 10 → index 0, and i 20 → numKeep 20 → index 0 again, so each
            // entry appears three times. An input longer than the minimum is used once.
            if(i - numKeep >= deck.Length) {
                numKeep += deck.Length;
            }
            icd = deck[i-numKeep];

            newCard = GetCard(icd);
            if(newCard != null) { 
                retval.AddCard(newCard);
                newCard.RegisterNeededAssets();
                if(newCard != null && !usedAudioType.Contains(newCard.type)) {
                    registerAudioDelegate += CardBase.GetRegisterAudioDelegate(newCard.type);
                    usedAudioType.Add(newCard.type);
                }
            } else {
                // Unknown ids are logged and skipped, so the result can be shorter than the
                // minimum.
                Debug.Log("Error card not found " + deck[i-numKeep]);
            }
        }
        if(randpos) retval.Shuffle();

        if(registerAudioDelegate != null) {
            registerAudioDelegate();
        }

        return retval;
    }

    public static CardDeck GenerateDeck(string[] deck, bool randpos = true, MagicSchoolPlayerController cardOwner = null) {
        if(deck == null || deck.Length == 0) return null;

        GlobalConsts.DelegateVoid registerAudioDelegate = null;
        List<CardBase.CARDTYPE> usedAudioType = new List<CardBase.CARDTYPE>();

        CardDeck retval = new CardDeck();
        CardBase newCard = null;

        int minPlayDeckSize = Mathf.Max(GlobalConsts.deckSize * 3, GlobalConsts.minPlayDeckSize);
        
        int numKeep = 0;
        // Same cycling padding as the inventory overload, here from plain card ids.
        for(int i = 0; i < deck.Length || i < minPlayDeckSize; i++) {
            if(i - numKeep >= deck.Length) {
                numKeep += deck.Length;
            }
            newCard = GetCard(deck[i-numKeep]);
            if(newCard != null) { 
                retval.AddCard(newCard);
                newCard.RegisterNeededAssets();
                if(newCard != null && !usedAudioType.Contains(newCard.type)) {
                    registerAudioDelegate += CardBase.GetRegisterAudioDelegate(newCard.type);
                    usedAudioType.Add(newCard.type);
                }
            }
            else {
                Debug.Log("Error card not found " + deck[i-numKeep]);
            }
        }
        if(randpos) retval.Shuffle();

        if(registerAudioDelegate != null) {
            registerAudioDelegate();
        }

        return retval;
    }

    /// <summary>
    /// Each instance ID is stored only once.
    /// </summary>
    public static void RegisterStartCards(int cardInstance) {
        if(startCards == null) {
            startCards = new List<int>();
        }
        if(!startCards.Contains(cardInstance)) {
            startCards.Add(cardInstance);
        }
    }

    public void RemoveCardFromDiscard(CardBase cb) {
        if(discardPile == null) {
            return;
        }
        discardPile.Remove(cb);
    }

    public void PutIntoDiscard(CardBase cb) {
        if(discardPile == null) {
            discardPile = new List<CardBase>();
        }
        // The card is reset even when it is a start card that will not be discarded.
        cb.Reset();
        if(startCards != null && startCards.Contains(cb.GetInstanceID())) {
            return;
        }
        // A card already in the discard pile is not added twice.
        if(!discardPile.Contains(cb)) {
            discardPile.Add(cb);    
        }
    }

    /// <summary>
    /// Takes the front card, or a random one with randomPos. With maxCost above 0, a card costing
    /// more is set aside, another is drawn (up to 10 nested retries) and the rejected card goes to
    /// the end of the pile. Example with maxCost 3: drawing cost 5 then cost 2 returns the cost-2
    /// card and appends the cost-5 one. If retries run out or the pile is empty, the over-cost card
    /// is returned.
    /// </summary>
    public CardBase DrawCard(bool randomPos = false, int maxCost = -1, int iterateNum = 0, bool reshuffleDiscard = false) {
        int cardpos = 0;
        // An empty draw pile takes all discarded cards back and reshuffles them; the result is
        // null only if both piles are empty.
        if(cardList.Count == 0 && discardPile != null) {
            cardList.AddRange(discardPile);
            discardPile.Clear();
            Shuffle();
        }
        if(cardList.Count == 0) {
            return null;
        }
        if(randomPos) {
            cardpos = Random.Range(0, cardList.Count);
        }

        CardBase cb = cardList[cardpos];
        cardList.RemoveAt(cardpos);

        if(maxCost > 0 && cb.cost > maxCost && iterateNum < 10 && cardList.Count > 0) {
            CardBase tempcb = cb;
            cb = DrawCard(false, maxCost, iterateNum + 1, reshuffleDiscard);
            // Appended after the replacement draw, so the retries in this chain cannot pick the
            // same card again.
            AddCard(tempcb);
        }

        return cb;
    }

    protected static CardDeck GetDebugDeckPool(MagicSchoolPlayerController owner) {
        if(debugPool == null || debugPool.Length == 0) {
            return null;
        }
        
        CardDeck retval = new CardDeck();

        for(int i = 0; i < debugPool.Length; ++i) {
            CardBase newCard = MonoBehaviour.Instantiate<CardBase>(debugPool[i]);
            // Each clone is inserted at a random position.
            retval.AddCard(newCard, true);
            newCard.RegisterNeededAssets();
        }

        return retval;
    }

    public static CardDeck GetDebugDeck(MagicSchoolPlayerController owner) {
        if(debugPool != null && debugPool.Length > 0) {
            return GetDebugDeckPool(owner);
        }

        CardDeck retval = new CardDeck();

        // All three test cards share this one values array.
        int[] testp = { 2, 2 };

        CardBase cardEarth = new CardBase();
        cardEarth.cardId = "123";
        cardEarth.dispName = "EarthCard";
        cardEarth.element = CardBase.ELEMENT.JOY;
        cardEarth.type = CardBase.CARDTYPE.SPELL;
        cardEarth.values = testp;
        cardEarth.imageId = "";

        CardBase cardFire = new CardBase();
        cardFire.cardId = "123";
        cardFire.dispName = "FireCard";
        cardFire.element = CardBase.ELEMENT.FEAR;
        cardFire.type = CardBase.CARDTYPE.SPELL;
        cardFire.values = testp;
        cardFire.imageId = "";

        CardBase cardWater = new CardBase();
        cardWater.cardId = "123";
        cardWater.dispName = "IceCard";
        cardWater.element = CardBase.ELEMENT.FURY;
        cardWater.type = CardBase.CARDTYPE.SPELL;
        cardWater.values = testp;
        cardWater.imageId = "";

        // Adds the same three instances in turn, 17 fire, 17 earth and 16 ice entries, each at a
        // random position.
        for(int i = 0; i < 50; ++i) {
            if(i % 3 == 0)
                retval.AddCard(cardFire, true);
            else if(i % 3 == 1)
                retval.AddCard(cardEarth, true);

            else
                retval.AddCard(cardWater, true);
            

        }
        return retval;
    }

    public static void InitEmptyDeck() {
        if(emptyDeckList != null) {
            return;
        }
        emptyDeckList = new CardBase[3];

        // One clone of a single named card fills all three slots.
        emptyDeckList[0] = emptyDeckList[2] = emptyDeckList[1] = MonoBehaviour.Instantiate<CardBase>(CardDeck.GetCard("_hid_enflame"));
    }

    public CardBase DrawFromEmptyDeck() {
        if(emptyDeckList == null) {
            CardDeck.InitEmptyDeck();
        }
        if(currentEmptyDeckIdx >= CardDeck.emptyDeckList.Length) {
            currentEmptyDeckIdx = 0;
        }
        // Every draw returns a new clone, so callers get their own instance.
        return MonoBehaviour.Instantiate<CardBase>(CardDeck.emptyDeckList[currentEmptyDeckIdx++]);
        
    }

    public int GetCardNum() {
        if(cardList != null) {
            return cardList.Count;
        }
        return 0;
    }

    public void AddCard(CardBase card, bool randomPos = false) {
        if(randomPos) {
            // Inserts at a random index below the current count, or at 0 when the pile is empty.
            cardList.Insert(Random.Range(0, cardList.Count), card);
        }
        else
            cardList.Add(card);
    }

    public void AddCard(CardBase[] cards) {
        if(cards == null) {
            return;
        }
        cardList.AddRange(cards);
    }

    /// <summary>
    /// Moves cards one at a time from random indices into a new list. A seed other than -1 reseeds
    /// Unity's global Random, which also fixes the sequence for later random calls elsewhere.
    /// </summary>
    public void Shuffle(int shuffleSeed = -1) {
        List<CardBase> newList = new List<CardBase>(cardList.Count);
        if(shuffleSeed != -1) {
            Random.seed = shuffleSeed;
        }
        while(cardList.Count > 0) {
            int idx = Random.Range(0, cardList.Count);
            newList.Add(cardList[idx]);
            cardList.RemoveAt(idx);
        }
        cardList = newList;
    }

    /// <summary>
    /// Card ids in draw order, front first.
    /// </summary>
    public string[] GetDeck() {
        string[] retval = new string[cardList.Count];
        for(int i = 0; i < cardList.Count; i++) {
            retval[i] = cardList[i].cardId;
        }
        return retval;
    }

    public CardBase[] GetDeckCB() {
        return cardList.ToArray();
    }

    /// <summary>
    /// Copies CotSChestData.cardPool into a new array.
    /// </summary>
    public static string[] GetAllCardStrings() {
        List<string> allCards = new List<string>();
        allCards.AddRange(CotSChestData.cardPool);
        return allCards.ToArray();
    }
}

namespace AlnoRexIxraRex { }
