/*
 * Keeps one live debug panel in the static field dpui and lets any code reach its card lists and
 * text boxes through static methods. Each static method does nothing, or returns empty or null,
 * while no panel exists. Awake registers the panel, builds CardDeck.debugPool from debugCards plus
 * any earned addCards, and hides the panel outside debug builds. The card queries scan the
 * inspector arrays debugCards and addCards, and the text helpers add lines to the status and
 * system boxes. The instance methods fill the per-card text slots in order.
 */
using UnityEngine;
using UnityEngine.UI;
using System.Collections.Generic;

public class DebugPlayerUI : MonoBehaviour 
{
    public static DebugPlayerUI dpui = null;
    public static bool debugUseAddCards = false;

    // Debug static log thing
    public static string staticLog = string.Empty;

    public Text[] cardTexts = null;
    public Text midText = null;
    public Text statusText = null;
    public Text systemText = null;

    public CardBase[] debugCards = null;
    public CardBase[] addCards = null;

    /// <summary>
    /// Called with the raw line after each AddSystemText, so listeners get the new line on its own
    /// rather than the whole box.
    /// </summary>
    public GlobalConsts.DelegateStr onAddSystemText = null;

    public bool followSettings = false;
    public bool downward = true;
    public bool useStaticString = false;

    /// <summary>
    /// Next cardTexts slot that OnDrawCard writes to; ClearCards sets it back to 0.
    /// </summary>
    protected int currFillIdx = 0;
    /// <summary>
    /// -1 means no card is chosen.
    /// </summary>
    protected int chosenIdx = -1;

    public static void AddOnAddSystemTextDel(GlobalConsts.DelegateStr del)
    {
        if (dpui == null)
            return;

        dpui.onAddSystemText += del;
    }

    public static void RemoveOnAddSystemTextDel(GlobalConsts.DelegateStr del)
    {
        if (dpui == null)
            return;

        dpui.onAddSystemText -= del;
    }

    /// <summary>
    /// Picks a random id from the non-hidden addCards the player has not yet earned, or returns an
    /// empty string when there are none.
    /// </summary>
    public static string GetRandomRewardCard()
    {
        if (dpui == null)
            return string.Empty;

        List<string> set = new List<string>();
        if (dpui.addCards != null)
        foreach (CardBase cb in dpui.addCards)
        {
            if (cb != null && !cb.hidden)
                set.Add(cb.cardId);
        }
        string[] earned = PlayerMetaData.GetEarnedCards();
            // List.Remove drops only the first match, so an id listed twice in addCards keeps one
            // copy after its earned entry is removed.
            foreach (string ce in earned)
                set.Remove(ce);

        if (set.Count == 0)
            return string.Empty;

        // The int overload of Random.Range excludes its upper bound, so the index stays within
        // 0..Count-1.
        return set[Random.Range(0, set.Count)];
    }

    public static CardBase[] GetMinionsWithTag(CardBase.CARDTAG[] tags)
    {
        if (dpui == null)
            return new CardBase[0];

        List<CardBase> res = new List<CardBase>();

        // With a null or empty tag array every minion matches; otherwise a card must carry every
        // listed tag, not just one of them.
        bool checkTags = (tags != null && tags.Length > 0);

        CardBase cci = null;
        CardMinion cmin = null;
        bool hasValidTags = true;
        // debugCards are scanned before addCards, so a card placed in both arrays is returned
        // twice.
        CardBase[][] cbs = new CardBase[][] { dpui.debugCards, dpui.addCards };
        for (int m = 0; m < cbs.Length; m++ )
        {
            if (cbs[m] != null)
            {
                for (int a = 0; a < cbs[m].Length; a++)
                {
                    cci = cbs[m][a];
                    if (cci == null)
                        continue;

                    if (cci.GetCardType() != CardBase.CARDTYPE.MINION)
                        continue;

                    // Only want minions
                    if (!checkTags)
                    {
                        res.Add(cci);
                    }
                    else
                    {
                        // Want to check tags
                        hasValidTags = true;
                        // Cards that report the MINION type are cast to CardMinion for the tag
                        // check.
                        cmin = (CardMinion)cci;
                        for (int t = 0; t < tags.Length; t++)
                        {
                            if (!cmin.HasTag(tags[t]))
                                hasValidTags = false;
                        }
                        if (hasValidTags)
                            res.Add(cmin);
                    }
                }
            }
        }

        return res.ToArray();
    }

    /// <summary>
    /// A val of 0 or less matches any cost, and a null types array matches any type. For example, a
    /// val of 3 with types holding only MINION returns every minion that costs exactly 3,
    /// debugCards first.
    /// </summary>
    public static CardBase[] GetCardWithCost(int val, CardBase.CARDTYPE[] types = null)
    {
        if (dpui == null)
            return null;

        List<CardBase> res = new List<CardBase>();

        int j = 0;
        // cond only changes when types is non-null, so with no type filter it stays true and every
        // card that passes the cost test is kept.
        bool cond = true;
        CardBase cci = null;
        if (dpui.debugCards != null)
        {
            for (int a = 0; a < dpui.debugCards.Length; a++)
            {
                cci = dpui.debugCards[a];

                // Empty slots are skipped, as in GetMinionsWithTag.
                if (cci == null)
                    continue;
                if (val > 0 && val != cci.cost)
                {
                    continue;
                }

                if (types != null)
                {
                    cond = false;
                    for (j = 0; j < types.Length; j++)
                    {
                        if (cci.type == types[j])
                        {
                            cond = true;
                            break;
                        }
                    }
                }
                if (!cond)
                {
                    continue;
                }

                res.Add(cci);
            }
        }

        if (dpui.addCards != null)
        {
            for (int a = 0; a < dpui.addCards.Length; a++)
            {
                cci = dpui.addCards[a];
                if (cci == null)
                    continue;

                if (val > 0 && val != cci.cost)
                {
                    continue;
                }

                if (types != null)
                {
                    cond = false;
                    for (j = 0; j < types.Length; j++)
                    {
                        if (cci.type == types[j])
                        {
                            cond = true;
                            break;
                        }
                    }
                }
                if (!cond)
                {
                    continue;
                }

                res.Add(cci);
            }
        }

        return res.ToArray();
    }

    public static CardBase[] GetDebugCards()
    {
        if (dpui == null)
            return null;

        return dpui.debugCards;
    }

    public static CardBase[] GetAddCards()
    {
        if (dpui == null)
            return null;

        return dpui.addCards;
    }

    public static void AddStatusText(string text)
    {
        if (dpui == null)
            return;

        if (dpui.statusText == null)
            return;

        // The newest line goes on top.
        dpui.statusText.text = text + '\n' + dpui.statusText.text;

        if (dpui.useStaticString)
            staticLog = dpui.statusText.text;
    }

    public static void AddSystemText(string text)
    {
        if (dpui == null)
            return;

        if (dpui.systemText == null)
            return;

        // downward puts the newest line first; otherwise it is appended at the bottom.
        if (dpui.downward)
            dpui.systemText.text = text + '\n' + dpui.systemText.text;
        else
            dpui.systemText.text += '\n' + text;

        if (dpui.onAddSystemText != null)
            dpui.onAddSystemText(text);
    }

	// Use this for initialization
	void Awake ()
	{	        
        // A newer panel's Awake takes over dpui; OnDestroy clears the field only if it still
        // points at that panel.
        dpui = this;

        List<CardBase> cards = new List<CardBase>(debugCards);

        // Added cards join the pool only when the static switch is on and the player has earned
        // them.
        if (debugUseAddCards && addCards != null)
        {
            for (int i = 0; i < addCards.Length; i++)
            {
                if (PlayerMetaData.CheckHasEarnedCard(addCards[i].cardId))
                    cards.Add(addCards[i]);
            }
        }

        CardDeck.debugPool = cards.ToArray();

        // Outside debug builds the panel and its status box are switched off, but the card pool
        // above is still built.
        if (!Debug.isDebugBuild)
        {
            gameObject.SetActive(false);
            if (statusText != null)
                statusText.gameObject.SetActive(false);
        }

        // Debug stuff
        if (useStaticString && statusText != null)
        {
            statusText.text = staticLog;
        }
    }

    void Start()
    {
        // With followSettings the panel's visibility follows the dev-mode flag.
        if (followSettings)
            gameObject.SetActive(GlobalConsts.devMode);
    }

    void OnDestroy()
    {
        if (dpui == this)
        {
            dpui = null;
        }
    }

	// Update is called once per frame
	void Update () 
    {	
	}

    protected void OnDCMsg()
    {
        AddStatusText("Disconnected!!");
    }

    public void OnDrawCard(CardBase cb)
    {
        // Extra draws are ignored once every slot is filled.
        if (currFillIdx >= cardTexts.Length)
            return;
        if (currFillIdx < 0)
            currFillIdx = 0;

        cardTexts[currFillIdx].text = cb.dispName;

        currFillIdx++;
    }

    public void ClearCards()
    {
        for (int i = 0; i < cardTexts.Length; i++)
            cardTexts[i].text = string.Empty;

        currFillIdx = 0;
        chosenIdx = -1;
    }

    public void SetCardTexts(string vals, int idx)
    {
        if (cardTexts == null)
            return;

        if (idx < 0 || idx >= cardTexts.Length)
            return;

        cardTexts[idx].text = vals;
    }

    public void SetCardTexts(string[] vals)
    {
        if (cardTexts == null)
            return;

        for (int i = 0; i < cardTexts.Length; i++)
        {
            // Slots beyond the end of vals are blanked, so with four slots and two values the last
            // two are emptied.
            if (vals.Length <= i)
                cardTexts[i].text = string.Empty;
            else
                cardTexts[i].text = vals[i];
        }
    }

    public void OnChooseCard(int idx)
    {
        chosenIdx = idx;
        // A negative index clears the middle text.
        if (chosenIdx < 0)
        {
            // out of bounds
            midText.text = string.Empty;
        }
        else
            midText.text = cardTexts[idx].text;
    }
}
