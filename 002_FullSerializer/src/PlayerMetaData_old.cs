/*
 * Holds one player's metadata (card inventory and charges, gold, named decks, the active deck,
 * avatar id and proving-grounds completion) in a single static instance `pd` reached only through
 * static methods. Most accessors call CheckCreatePMD first, so the instance is created on demand.
 * ResetPMD drops it and clears hasInit so InitPMD can load again. InitPMD fills it from
 * server-style string arrays of alternating id/value pairs and restores the active deck and avatar
 * from PlayerPrefs keys prefixed with the username. Login credentials and the preferred device
 * live only in PlayerPrefs. Inventory changes can notify subscribers registered through
 * AddOnInventoryUpdate.
 */
using UnityEngine;
using System.Collections.Generic;

public class PlayerMetaData_old {

    /// <summary>
    /// A named deck slot in deckList; SetDeckData stores a private copy of the card ids here.
    /// </summary>
    public class DeckData
    {
        public string deckName;
        public string[] cardList;
    }

    /// <summary>
    /// Login name and encoded value that SetLGCred serializes as one object into a single
    /// PlayerPrefs string.
    /// </summary>
    public class LGCred
    {
        public string uname = string.Empty;
        public string encoded = string.Empty;
    }

    /// <summary>
    /// Multicast delegate fired by SaveInventory, AddEarnedCard and RemoveEarnedCard only when
    /// their flag argument asks for it.
    /// </summary>
    protected static GlobalConsts.DelegateVoid s_onInventoryUpdate = null;

    /// <summary>
    /// Set at the end of InitPMD's inventory load and cleared by ResetPMD; while true, InitPMD
    /// returns at once.
    /// </summary>
    protected static bool hasInit = false;
    /// <summary>
    /// Eight starter card ids, used as the starting inventory and to build a random active deck.
    /// GetDefaultDeck hands out this same array instance.
    /// </summary>
    protected static string[] defaultDeck = {"ns_pollinate", "ns_springaura", "ns_flamer", "ns_fireball", "na_rockhelm", "ns_smother", "nm_flameimp", "ns_blazingshot"};

    protected const string c_prefLgCred = "_lgCred";
    protected const string c_prefDevice = "";
    /// <summary>
    /// Suffixes appended to the username, so deck and avatar are saved per user.
    /// </summary>
    protected const string c_prefDeck = "_activeDeck";
    protected const string c_prefChamp = "_champ";

    /// <summary>
    /// The shared instance every static method works on; the constructor also assigns it, so
    /// constructing another object replaces it.
    /// </summary>
    protected static PlayerMetaData_old pd;

	public string username = string.Empty;
    /// <summary>
    /// Starts at 1, but InitPMD overwrites it from PlayerPrefs with a default of 0.
    /// </summary>
    protected int currAvatarId = 1;

    public Dictionary<string, int> cardInventory;
    public List<string> seenCards;
    public int cardCharges;

    public Dictionary<string, int> pgCompletion;

    public List<string> activeDeck;

    protected int currGold;

    protected DeckData[] deckList;

    public PlayerMetaData_old()
    {
        username = string.Empty;
        cardInventory = new Dictionary<string, int>();
        seenCards = new List<string>();
        pgCompletion = new Dictionary<string, int>();
        pd = this;
        activeDeck = new List<string>();
        // Fixed number of deck slots; each slot stays null until SetDeckData fills it.
        deckList = new DeckData[GlobalConsts.maxDecks];
    }

    public static string[] GetDefaultDeck()
    {
        return defaultDeck;
    }

    public static void ResetLGCred()
    {
        PlayerPrefs.DeleteKey(c_prefLgCred);
    }

    public static void SetLGCred(string uname, string encoded)
    {
        LGCred cred = new LGCred();
        cred.uname = uname;
        cred.encoded = encoded;

        PlayerPrefs.SetString(c_prefLgCred, FullSerializerInterface.Serialize(cred));
    }

    /// <summary>
    /// Returns null when nothing is stored or when deserialization throws.
    /// </summary>
    public static LGCred GetLGCred()
    {
        string cred = PlayerPrefs.GetString(c_prefLgCred, string.Empty);
        if (cred == string.Empty) return null;
        try
        {
            return FullSerializerInterface.Deserialize(typeof(LGCred), cred) as LGCred;
        }
        catch (System.Exception ex)
        {
            Debug.Log("Error getting LGCred " + ex);
            return null;
        }
    }

    public static void AddOnInventoryUpdate(GlobalConsts.DelegateVoid del)
    {
        if (del != null) s_onInventoryUpdate += del;
    }

    public static void RemoveOnInventoryUpdate(GlobalConsts.DelegateVoid del)
    {
        if (del != null) s_onInventoryUpdate -= del;
    }

    /// <summary>
    /// Only discards the in-memory data; saved credentials and per-user PlayerPrefs keys stay.
    /// </summary>
    public static void LogoutUser()
    {
        ResetPMD();
        GameAnalyticsInterface.OnLogout();
    }

    /// <summary>
    /// Overwrites gold with no range check and always reports success.
    /// </summary>
    public static bool SetPlayerGold(int val)
    {
        CheckCreatePMD();
        pd.currGold = val;
        return true;
    }

    public static bool AddPlayerGold(int val, GlobalConsts.DelegateInt cb)
    {
        CheckCreatePMD();
        // Only rejects when val is negative and exceeds the current gold; otherwise the stored
        // gold is updated and the new value passed to the callback.
        if (val < 0 && pd.currGold + val < 0)
        {
            if (cb != null) cb.Invoke(0);
            return false;
        }
        // Example: gold 50 and val -30 leaves 20 and passes 20 to cb; val -80 would have been
        // rejected above with gold kept at 50.
        pd.currGold += val;
        if (cb != null) cb.Invoke(pd.currGold);
        return true;
    }

    public static int GetPlayerGold()
    {
        CheckCreatePMD();
        return pd.currGold;
    }

    public static string GetPreferredDevice()
    {
        return PlayerPrefs.GetString(c_prefDevice, string.Empty);
    }

    public static void SetPreferredDevice(string uuid)
    {
        PlayerPrefs.SetString(c_prefDevice, uuid);
    }

    /// <summary>
    /// Needs at least 8 cards (a fixed count, not deckSize), a slot index within maxDecks and no
    /// null or empty ids. The cards are copied before the instance is touched, so a rejected list
    /// leaves the stored deck unchanged and later changes to the caller's array do not leak in.
    /// </summary>
    public static bool SetDeckData(int deckId, string deckName, string[] cardList)
    {
        if (cardList == null || cardList.Length < 8)
            return false;

        if (deckId < 0 || deckId >= GlobalConsts.maxDecks) return false;

        string[] tempList = new string[cardList.Length];
        for (int i = 0; i < cardList.Length; ++i)
        {
            if (string.IsNullOrEmpty(cardList[i])) return false;
            tempList[i] = cardList[i];
        }

        CheckCreatePMD();

        if (pd.deckList[deckId] == null)
        {
            pd.deckList[deckId] = new DeckData();
        }
        pd.deckList[deckId].deckName = deckName;
        pd.deckList[deckId].cardList = tempList;
        return true;
    }

    /// <summary>
    /// Returns null for a slot never set or an index past the end.
    /// </summary>
    public static DeckData GetDeckData(int deckId)
    {
        CheckCreatePMD();
        if (pd.deckList == null || pd.deckList.Length <= deckId) return null;
        return pd.deckList[deckId];
    }

    /// <summary>
    /// Returns the internal array itself, so changes through it change the stored decks.
    /// </summary>
    public static DeckData[] GetAllDeckData()
    {
        CheckCreatePMD();
        return pd.deckList;
    }

    public static string GetUsername()
    {
        CheckCreatePMD();
        return pd.username;
    }

    public static int GetCurrAvatarId()
    {
        CheckCreatePMD();
        return pd.currAvatarId;
    }

    /// <summary>
    /// Persists under username + "_champ", the key InitPMD reads back.
    /// </summary>
    public static void SetCurrAvatarId(int val)
    {
        CheckCreatePMD();
        pd.currAvatarId = val;
        PlayerPrefs.SetInt(pd.username + c_prefChamp, val);
    }

    /// <summary>
    /// Rejects lists shorter than deckSize. Otherwise it replaces the active deck and saves it
    /// comma-joined under the user's key, which InitPMD later splits on commas.
    /// </summary>
    public static bool SetActiveDeck(string[] cardList)
    {
        CheckCreatePMD();

        if (cardList == null || cardList.Length < GlobalConsts.deckSize)
        {
            return false;
        }

        if (pd.activeDeck != null) pd.activeDeck.Clear();
        pd.activeDeck.AddRange(cardList);

        string deckStr = string.Join(",", cardList);

        PlayerPrefs.SetString(pd.username + c_prefDeck, deckStr);
        return true;
    }

    public static string[] GetActiveDeck()
    {
        CheckCreatePMD();

        // With no active deck, a random one is built from the starter cards and kept for later
        // calls.
        if (pd.activeDeck.Count == 0 && defaultDeck != null)
        {
            pd.activeDeck.AddRange(defaultDeck);

            if (defaultDeck != null && defaultDeck.Length > 0)
            {
                // Pads with random starter picks up to 18: eight starters plus ten random repeats.
                while (pd.activeDeck.Count < 18)
                {
                    pd.activeDeck.Add(defaultDeck[Random.Range(0, defaultDeck.Length)]);
                }
            }

            // Draws up to 18 cards at random without replacement, keeping only ids that
            // CardDeck.CheckCardExist accepts. The i-- retries a rejected draw, and the loop stops
            // if the pool runs out, so the result can hold fewer than 18. From an 18-card pool
            // this amounts to a shuffle that drops unknown ids.
            if (pd.activeDeck.Count > GlobalConsts.deckSize)
            {
                List<string> tempList = new List<string>();

                int tempId = 0;
                string tempCard = string.Empty;
                for (int i = 0; i < 18; ++i)
                {
                    if (pd.activeDeck.Count == 0) break;
                    tempId = Random.Range(0, pd.activeDeck.Count);
                    tempCard = pd.activeDeck[tempId];
                    pd.activeDeck.RemoveAt(tempId);
                    if (CardDeck.CheckCardExist(tempCard))
                    {
                        tempList.Add(tempCard);
                    }
                    else i--;
                }
                pd.activeDeck = tempList;
            }
        }

        if (Debug.isDebugBuild) Debug.Log("Get active deck " + string.Join(",", pd.activeDeck.ToArray()));

        // ToArray returns a copy, so callers cannot edit the stored list through it.
        return pd.activeDeck.ToArray();
    }

    public static void ResetPMD()
    {
        pd = null;
        hasInit = false;
    }

    public static bool HasInit()
    {
        return hasInit;
    }

    /// <summary>
    /// Returns false without creating an instance when none exists. Otherwise it only logs the
    /// charge count and, if asked, notifies subscribers.
    /// </summary>
    public static bool SaveInventory(bool triggerUpdateinventory = false)
    {
        if (pd == null) return false;

        CachedDataLogging.SetEventDict("CardCharges", GetCardCharges().ToString());

        if (triggerUpdateinventory && s_onInventoryUpdate != null) s_onInventoryUpdate.Invoke();
        return true;
    }

    public static bool UseCardCharge()
    {
        CheckCreatePMD();
        // A charge is only spent while the count is positive; the logged count follows each
        // change.
        if (pd.cardCharges <= 0) return false;

        pd.cardCharges--;
        CachedDataLogging.SetEventDict("CardCharges", GetCardCharges().ToString());
        return true;
    }

    public static int GetCardCharges()
    {
        CheckCreatePMD();
        return pd.cardCharges;
    }

    public static bool CheckHasEarnedCard(string cardId)
    {
        CheckCreatePMD();
        if (!pd.cardInventory.ContainsKey(cardId)) return false;

        return pd.cardInventory[cardId] > 0;
    }

    public static void AddCardCharge(int val)
    {
        CheckCreatePMD();
        // No sign check, so a negative val lowers the charges.
        pd.cardCharges += val;
        CachedDataLogging.SetEventDict("CardCharges", GetCardCharges().ToString());
    }

    public static void AddEarnedCard(string cardId, bool doSaveServer = false)
    {
        CheckCreatePMD();
        if (string.IsNullOrEmpty(cardId)) return;

        // A new id starts at 1; a repeat increments its count.
        if (pd.cardInventory.ContainsKey(cardId)) pd.cardInventory[cardId]++;
        else pd.cardInventory.Add(cardId, 1);

		Debug.Log("EARNED " + cardId + " " + pd.cardInventory.Count);

        if (doSaveServer && s_onInventoryUpdate != null) s_onInventoryUpdate.Invoke();
    }

    /// <summary>
    /// Subtracts num from a held card. With a count of 3, num 2 leaves 1, num 3 removes the key,
    /// and num 4 fails with nothing changed.
    /// </summary>
    public static bool RemoveEarnedCard(string cardId, int num = 1, bool doSaveServer = false)
    {
        CheckCreatePMD();

        if (string.IsNullOrEmpty(cardId) || num <= 0) return false;

        if (!pd.cardInventory.ContainsKey(cardId)) return false;
        int tempVal = pd.cardInventory[cardId] - num;

        if (tempVal < 0)
        {
            return false;
        }
        else if (tempVal == 0)
        {
            pd.cardInventory.Remove(cardId);
        }
        else
        {
            pd.cardInventory[cardId] = tempVal;
        }

        Debug.Log("Removed " + cardId + " Num left:" + tempVal);

        if (doSaveServer && s_onInventoryUpdate != null) s_onInventoryUpdate.Invoke();
        return true;
    }

    /// <summary>
    /// Loads the instance once per session from server data. cards is either alternating id/count
    /// pairs or anything else, in which case one of each starter card is added instead. charges are
    /// added to the current value, and username must come before the PlayerPrefs lookups below.
    /// </summary>
    public static void InitPMD(string[] cards, int charges, string[] pgData, string[] activeDeck, string username = "")
    {
        if (hasInit) return;
        CheckCreatePMD();

        bool addDefaultCard = true;

        // Arrays shorter than deckSize are replaced by the starter list before the format check.
        if (cards == null || cards.Length < GlobalConsts.deckSize) cards = defaultDeck;

        if (cards != null)
        {
            if (Debug.isDebugBuild) Debug.Log("InitPMD " + cards.Length + " " + charges);
            int tempInt = 0;

            // The format is detected from the second entry only: {"ns_fireball","2",...} reads as
            // pairs, while a plain id list falls back to the starters.
            if (cards.Length > 1 && int.TryParse(cards[1], out tempInt))
            {
                addDefaultCard = false;
            }

            if(addDefaultCard)
            {
                cards = defaultDeck;
                foreach(string card in cards)
                {
                    if(pd.cardInventory.ContainsKey(card)) pd.cardInventory[card]++;
                    else pd.cardInventory.Add(card, 1);
                }
            }
            else
            {
                for (int i = 0; i + 1 < cards.Length; i += 2)
                {
                    // Pairs with an empty id or a non-numeric count are skipped with a log;
                    // repeated ids add their counts together.
                    if (string.IsNullOrEmpty(cards[i]) || !int.TryParse(cards[i + 1], out tempInt))
                        Debug.Log("passing index " + i + " " + cards[i]);
                    else if (pd.cardInventory.ContainsKey(cards[i])) pd.cardInventory[cards[i]] += tempInt;
                    else pd.cardInventory.Add(cards[i], tempInt);
                }
            }
        }

        pd.cardCharges += charges;

		pd.username = username;

        // Alternating id and completion entries; each value goes through int.Parse, and later ids
        // overwrite earlier ones.
        if (pgData != null && pgData.Length > 0)
        {
            for (int i = 0; i < pgData.Length; i += 2)
            {
                pd.pgCompletion[pgData[i]] = int.Parse(pgData[i + 1]);
            }
        }

        hasInit = true;

        string[] actualDeck = null;
        // A deck passed in takes precedence over the comma-separated copy saved for this user.
        if (activeDeck == null || activeDeck.Length == 0)
        {
            string tempDeck = PlayerPrefs.GetString(pd.username + c_prefDeck, string.Empty);
            if (!string.IsNullOrEmpty(tempDeck))
            {
                actualDeck = tempDeck.Split(',');
            }
        }
        else actualDeck = activeDeck;

        // Each distinct id must resolve through CardDeck.GetCard. At the first unknown id the
        // already-cleared active deck stays empty, so GetActiveDeck later builds a random one.
        // Repeated ids are looked up only once, through tempDict.
        if (actualDeck != null)
        {
            if (pd.activeDeck == null) pd.activeDeck = new List<string>();
            pd.activeDeck.Clear();

            Dictionary<string, CardBase> tempDict = new Dictionary<string, CardBase>();
            CardBase tempCard;
            bool nullCard = false;
            for (int i = 0; i < actualDeck.Length; ++i)
            {
                if (tempDict.ContainsKey(actualDeck[i]))
                {
                    continue;
                }
                tempCard = CardDeck.GetCard(actualDeck[i]);
                if (tempCard == null)
                {
                    nullCard = true;
                    break;
                }
                tempDict.Add(actualDeck[i], tempCard);
            }

            if (!nullCard) pd.activeDeck.AddRange(actualDeck);
            Debug.Log("Deck Loaded " + pd.activeDeck.Count);
        }

		pd.currAvatarId = PlayerPrefs.GetInt(pd.username + c_prefChamp, 0);
    }

    /// <summary>
    /// Produces alternating id and count as escaped quoted strings. For {a:2, b:1} the result is
    /// [\"a\",\"2\",\"b\",\"1\"], in dictionary enumeration order.
    /// </summary>
    public static string GetInventoryString()
    {
        CheckCreatePMD();
        if (pd.cardInventory.Count == 0) return "[]";
        string ret = "[\\\"";
        int count = 0;
        foreach (KeyValuePair<string, int> pair in pd.cardInventory)
        {
            if (count > 0) ret += "\\\",\\\"" + pair.Key + "\\\",\\\"" + pair.Value;
            else ret += pair.Key + "\\\",\\\"" + pair.Value;
            count++;
        }
        ret += "\\\"]";

		Debug.Log ("Get inventory string " + ret);

        return ret;
    }

    public static string GetActiveDeckString()
    {
        CheckCreatePMD();
        if (pd.activeDeck.Count == 0) return "[]";
        // Same escaped format as the inventory string, for example [\"x\",\"y\"].
        string ret = "[\\\"" + string.Join ("\\\",\\\"", pd.activeDeck.ToArray ()) + "\\\"]";

        return ret;
    }

    public static string[] GetEarnedCards()
    {
        CheckCreatePMD();
        string[] keys = new string[pd.cardInventory.Count];
        pd.cardInventory.Keys.CopyTo(keys, 0);
        return keys;
    }

    /// <summary>
    /// Returns a copy, so callers cannot change the inventory through it.
    /// </summary>
    public static Dictionary<string, int> GetCardInventory()
    {
        CheckCreatePMD();
        if (pd.cardInventory == null) return null;

        Dictionary<string, int> newDict = new Dictionary<string, int>();

        foreach (KeyValuePair<string, int> pair in pd.cardInventory)
        {
            newDict.Add(pair.Key, pair.Value);
        }

        return newDict;
    }

    public static bool CheckHasSeenCard(string cardId)
    {
        CheckCreatePMD();
        return pd.seenCards.Contains(cardId);
    }

    public static void DoHasSeenCard(string cardId)
    {
        CheckCreatePMD();
        // Each id is recorded only once.
        if (pd.seenCards.Contains(cardId)) return;
        pd.seenCards.Add(cardId);
    }

    public static string GetProvingGroundsCompletionString()
    {
        CheckCreatePMD();
        if (pd.pgCompletion.Count == 0) return "[]";
        string ret = "[";

        int tempCount = 0;
        foreach (KeyValuePair<string, int> pair in pd.pgCompletion)
        {
            if (tempCount != 0) ret += ",";
            // For {p1:3, p2:5} this builds [\"p1\",\"3\",\"p2\",\"5\"].
            ret += "\\\"" + pair.Key + "\\\",\\\"" + pair.Value + "\\\"";
            tempCount++;
        }

        ret += "]";

        return ret;
    }

    /// <summary>
    /// Completion only moves up. Zero is ignored, and a value below the stored one is dropped: with
    /// 3 stored, 2 is ignored and 5 is saved. An id with nothing stored takes any non-zero value.
    /// </summary>
    public static void SetProvingGroundsCompletion(string id, int completion, bool doSaveServer = false)
    {
        CheckCreatePMD();
        if (completion == 0) return;

        int prevCompletion = 0;

        if (pd.pgCompletion.TryGetValue(id, out prevCompletion) && completion < prevCompletion) return;

        pd.pgCompletion[id] = completion;
    }

    public static int GetProvingGroundsCompletion(string id)
    {
        CheckCreatePMD();
        if (pd.pgCompletion.ContainsKey(id)) return pd.pgCompletion[id];
        return 0;
    }

    /// <summary>
    /// Lazily creates the shared instance; the constructor assigns it to pd.
    /// </summary>
    protected static void CheckCreatePMD()
    {
        if (pd != null) return;
        pd = new PlayerMetaData_old();
    }
}
