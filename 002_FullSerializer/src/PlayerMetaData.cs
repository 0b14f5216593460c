/*
 * Holds the signed-in player's profile, card inventory, active deck, deck stats and sensor-device
 * choice in one lazily created static instance, `pmd`, which the static methods reach through
 * CheckCreatePMD. Server data comes in through InitPMD, InitInventory and InitDeckData. Local
 * changes go back out through DataLogging calls such as S_UpdateDeck, S_UpdateDeckStat and the
 * S_Sensors* methods. Inventory is kept twice: `cardInventory` maps a user card id to its card,
 * and `inventoryDict` maps a card string id to that card's sorted user card ids. The two must be
 * changed together. Settings that outlive a session, such as the school-tablet flag, the
 * sensor-saving flag and known sensor devices, are stored in PlayerPrefs.
 */
using UnityEngine;
using System.Collections.Generic;
using System;
using CotS.Inventory;
using FullSerializer;


public class PlayerMetaData
{
	/// <summary>
	/// The single instance that every static accessor works on. It is set by the constructor and
	/// cleared by ResetPMD.
	/// </summary>
	protected static PlayerMetaData pmd;
	/// <summary>
	/// In-memory copy of the known-sensor list stored under c_deviceAddresses. It stays null until
	/// GetSavedSensorDataPP first loads it, and ResetPMD does not clear it.
	/// </summary>
	protected static DataLogging.SensorData[] s_sensorDatas = null;
	/// <summary>
	/// Set only by InitPMD and cleared by ResetPMD, so it separates a server-filled profile from
	/// one that CheckCreatePMD built empty.
	/// </summary>
	protected static bool hasInit = false;

	public class DeckData
	{
		public string deckName;
		public string[] cardList;
	}

	protected const string c_prefLgCred = "_lgCred";
	/// <summary>
	/// PlayerPrefs keys. c_prefIsSchoolTablet, c_schoolTabletPrefDevice and c_deviceAddresses are
	/// device-wide. c_prefSaveSensor is prefixed with external_id and c_prefChamp with username, so
	/// those two are stored per player.
	/// </summary>
	protected const string c_schoolTabletPrefDevice = "st_prefDevice";
	protected const string c_deviceAddresses = "devAddresses";
	protected const string c_prefDeck = "_activeDeck";
	protected const string c_prefChamp = "_champ";
	protected const string c_prefSaveSensor = "_saveSensor";
	protected const string c_prefIsSchoolTablet = "isSchoolTablet";

	/// <summary>
	/// Invoked with no arguments after each bulk inventory change: InventoryRemoveCards, both
	/// AddCardToInventory overloads and InitInventory.
	/// </summary>
	protected static GlobalConsts.DelegateVoid s_onInventoryUpdate;

	/// <summary>
	/// Sensor list for a school tablet, set from outside through SetSchoolSensorData and searched
	/// by MAC address.
	/// </summary>
	protected static SchoolSensorData[] s_schoolSensorDatas;

	/// <summary>
	/// Eight string card ids. GetActiveDeck returns them, padded with random picks, whenever the
	/// active deck is empty.
	/// </summary>
	protected static string[] defaultDeck = new string[]{"ns_pollinate",
															"nw_monkeykingsstaff",
															"nm_flameimp",
															"nm_frostling",
															"na_rockhelm",
															"ns_meteor",
															"ns_fireball",
															"ns_blazingshot"};




	/// <summary>
	/// Both inventory maps must cover the same cards. Every add path writes to both, and
	/// InventoryRemoveCards removes from both.
	/// </summary>
	public Dictionary<int, InventoryCardData> cardInventory; //uid to card
	public List<InventoryCardData> activeDeck;
	public Dictionary<string, List<int>> inventoryDict; //strid to list of uids
	public string username = string.Empty;
	public int trialManagerId;
    public string external_id = string.Empty;
    public string email = string.Empty;
	/// <summary>
	/// Starting rating until InitPMD overwrites it with the server value.
	/// </summary>
	protected int currMMR = 1000;
	protected bool hasAcceptedTerms;
	protected int currGold;
	protected int currMedals;
	/// <summary>
	/// Whether the chosen sensor is stored on the server. It is read per player from PlayerPrefs in
	/// InitPMD and always forced to false on a school tablet.
	/// </summary>
	public bool saveSensor = true;
	public string stPreferredDevice = string.Empty;
	protected DeckInfo currDeckInfo;
	/// <summary>
	/// Sensor chosen on a non-school device. An id of -1 marks an entry not yet stored on the
	/// server, which CheckSavePreferredDevice and RemovePreferredDevice rely on.
	/// </summary>
	protected DataLogging.SensorData preferredDevice;

	public bool isSchoolTablet;


	/// <summary>
	/// One owned card copy. userCardId identifies the copy, while cardId and cardIdInt identify the
	/// card type.
	/// </summary>
	public class InventoryCardData
	{
		public int userCardId;
		public string cardId;
		public int cardIdInt;
		public AugmentData[] augments;

		public InventoryCardData(int ucId, string cdId, int cdIdInt)
		{
			userCardId = ucId;
			cardId = cdId;
			cardIdInt = cdIdInt;
		}

		/// <summary>
		/// A null argument clears all augments. Otherwise the array is replaced by a single
		/// AugmentData built from the CardAugments, with uses set to 1, so any earlier augments are
		/// dropped.
		/// </summary>
		public void ReplaceAugment(CardAugments ca)
		{
			if (ca == null)
			{
				augments = null;
				return;
			}

			augments = new AugmentData[1];
			AugmentData ad = new AugmentData();
			augments[0] = ad;
			ad.cardId = ca.cardId;
			ad.user_card_id = ca.userCardId;
			ad.uses = 1;
			AugmentStats aStats = new AugmentStats(ca);
			ad.SetAugment(aStats);
		}
	}

	public class SchoolSensorData
	{
		/// <summary>
		/// The id -1 default stands until filled in. CheckConnectSchoolSensor sends this id to the
		/// server when it registers the tablet.
		/// </summary>
		public int id = -1;
		public string uidd = string.Empty;
		public string mac_address = string.Empty;
	}






	/// <summary>
	/// Server deck record: the id used by S_UpdateDeck and S_UpdateDeckStat, the chosen avatar, and
	/// a win/loss tally. A deckId of 0 means InitDeckData has not run, and SaveDeckData then sends
	/// nothing.
	/// </summary>
	public struct DeckInfo
	{
		public int deckId;
		public int currAvatarId;
		public int wins;
		public int losses;
	}










	/// <summary>
	/// Registers itself as `pmd` before anything else, so a second construction replaces the shared
	/// instance. It optionally asks the server for the inventory, then restores the school-tablet
	/// flag and that tablet's preferred device from PlayerPrefs.
	/// </summary>
	public PlayerMetaData(bool getInventory = false)
	{
		username = string.Empty;
		cardInventory = new Dictionary<int, InventoryCardData>();
		pmd = this;

		if (getInventory)
		{
			DataLogging.S_GetInventory();
		}

		activeDeck = new List<InventoryCardData>();
		inventoryDict = new Dictionary<string, List<int>>();
		preferredDevice = new DataLogging.SensorData();

		pmd.isSchoolTablet = PlayerPrefs.GetInt(c_prefIsSchoolTablet, 0) == 1;

		if (pmd.isSchoolTablet)
		{
			pmd.stPreferredDevice = PlayerPrefs.GetString(c_schoolTabletPrefDevice, string.Empty);
		}
	}

	public static void SetSchoolSensorData(SchoolSensorData[] data)
	{
		s_schoolSensorDatas = data;
	}

	public static void ClearSchoolSensorData()
	{
		s_schoolSensorDatas = null;
	}

	public static SchoolSensorData[] GetSchoolSensorList()
	{
		return s_schoolSensorDatas;
	}

	/// <summary>
	/// Linear search by exact MAC match. It returns the first match's uidd, or an empty string when
	/// no list has been set or nothing matches.
	/// </summary>
	public static string GetSchoolSensorUiddByMac(string mac)
	{
		if (s_schoolSensorDatas == null)
		{
			return string.Empty;
		}

		for (int i = 0; i < s_schoolSensorDatas.Length; ++i)
		{
			if (s_schoolSensorDatas[i].mac_address == mac)
			{
				return s_schoolSensorDatas[i].uidd;
			}
		}

		return string.Empty;
	}

	public static SchoolSensorData GetSchoolSensorDataByMac(string mac)
	{
		if (s_schoolSensorDatas == null)
		{
			return null;
		}

		for (int i = 0; i < s_schoolSensorDatas.Length; ++i)
		{
			if (s_schoolSensorDatas[i].mac_address == mac)
			{
				return s_schoolSensorDatas[i];
			}
		}

		return null;
	}

	/// <summary>
	/// Does nothing unless the MAC belongs to the school sensor list. On a match, it marks this
	/// device as a school tablet, persists the flag, and registers the tablet with the server only
	/// when a player id (trialManagerId not 0) is known.
	/// </summary>
	public static void CheckConnectSchoolSensor(string mac_address)
	{
		SchoolSensorData ssd = GetSchoolSensorDataByMac(mac_address);
		if (ssd == null)
		{
			return;
		}

		//connect
		CheckCreatePMD();
		pmd.isSchoolTablet = true;
		PlayerPrefs.SetInt(c_prefIsSchoolTablet, 1);
		if (pmd.trialManagerId != 0)
		{
			DataLogging.S_RegisterSchoolTablet(pmd.trialManagerId, ssd.id);
		}
	}

	public static bool GetIsSchoolTablet()
	{
		CheckCreatePMD();
		return pmd.isSchoolTablet;
	}

	/// <summary>
	/// Stored under a key built from external_id, so the value belongs to the current player.
	/// Turning saving off also removes the preferred sensor from the server.
	/// </summary>
	public static void SetSaveSensor(bool val)
	{
		CheckCreatePMD();
		pmd.saveSensor = val;
		PlayerPrefs.SetInt(pmd.external_id + c_prefSaveSensor, val ? 1 : 0);
		if (!val)
		{
			RemovePreferredDevice();
		}
	}
		
	public static bool GetSaveSensor()
	{
		CheckCreatePMD();
		return pmd.saveSensor;
	}

    /// <summary>
    /// After the reset, the next accessor builds an empty instance through CheckCreatePMD, and
    /// HasInit stays false until InitPMD runs again.
    /// </summary>
    public static void LogoutUser()
    {
        ResetPMD();

		GameAnalyticsInterface.OnLogout();

		CachedDataLogging.TryEndSession();
    }

	/// <summary>
	/// Only augments with a non-negative id are removed on the server. Afterwards the local list is
	/// cleared in every case, so augments not yet saved are simply dropped.
	/// </summary>
	public static void RemoveCardAugments(int ucId)
	{
		InventoryCardData icd = GetInvCardData(ucId);
		if (icd != null && icd.augments != null)
		{
			for (int i=0; i < icd.augments.Length; ++i)
			{
				if (icd.augments[i].id >= 0)
				{
					DataLogging.S_RemoveAugment(icd.augments[i].id);
				}
			}

			icd.augments = null;
		}
	}

    /// <summary>
    /// Expects the augment's user_card_id to be in the inventory. The card's augment list becomes
    /// just this one augment.
    /// </summary>
    public static void UpdateCardAugment(AugmentData aug)
    {
        CheckCreatePMD();
        InventoryCardData icd = GetInvCardData(aug.user_card_id);
        icd.augments = new AugmentData[] { aug };
    }

    /// <summary>
    /// Gains are always accepted. A loss is refused when it would push gold below zero: with 50
    /// gold, -80 gives -30 and returns false with gold unchanged, while -50 leaves 0 and succeeds.
    /// </summary>
    public static bool AddPlayerGold(int val)
    {   
        CheckCreatePMD();

        if (val < 0 && (val + pmd.currGold) < 0)
        {
            return false;
        }

		pmd.currGold += val;
		return true;
	}

    /// <summary>
    /// Refused when the current rating is already negative or the result would be. With MMR 1000,
    /// val -1200 fails and val -1000 gives 0.
    /// </summary>
    public static bool AddPlayerMMR(int val)
    {
        CheckCreatePMD();

        if ((pmd.currMMR < 0) || ((val + pmd.currMMR) < 0))
        {
            return false;
        }
        pmd.currMMR += val;
        return true;
    }

	public static bool SetPlayerMMR(int val)
	{
		CheckCreatePMD();

		if ((pmd.currMMR < 0) || (val < 0))
		{
			return false;
		}

		pmd.currMMR = val;
		return true;
	}

	/// <summary>
	/// The id is compared as text with trialManagerId, so "42" matches a player id of 42. This
	/// guards against applying another player's response.
	/// </summary>
	public static void SetEmail(string id, string email, bool checkFormat = false)
	{
		CheckCreatePMD();
		if (pmd.trialManagerId.ToString() != id)
		{
			return;
		}

		// The empty and '@' checks only run when checkFormat is true.
		if (checkFormat && (string.IsNullOrEmpty(email) || email.IndexOf("@") < 0))
		{
			return;
		}

		pmd.email = email;
	}

    /// <summary>
    /// Refuses arrays shorter than GlobalConsts.deckSize. After that, null entries and cards not in
    /// cardInventory are skipped, so the stored deck can end up shorter than the array. The server
    /// is then sent the remaining user card ids under the current deck id.
    /// </summary>
    public static bool SetActiveDeck(CardBase[] cardList)
    {
        CheckCreatePMD();

        if (cardList == null || cardList.Length < GlobalConsts.deckSize)
        {
            return false;
        }

        if (pmd.activeDeck != null)
        {
            pmd.activeDeck.Clear();
        }
        for (int i = 0; i < cardList.Length; i++)
        {
            if (cardList[i] == null)
            {
                continue;
            }

            // Matching is by user card id, so the deck holds specific owned copies, not card
            // types.
            InventoryCardData icd;
            if (pmd.cardInventory.TryGetValue(cardList[i].GetUserCardId(), out icd))
            {
                pmd.activeDeck.Add(icd);
            }
        }

        List<int> uiList = new List<int>();
        for (int i = 0; i < pmd.activeDeck.Count; i++)
        {
            uiList.Add(pmd.activeDeck[i].userCardId);
        }
        DataLogging.S_UpdateDeck(pmd.currDeckInfo.deckId, uiList.ToArray());

        return true;
    }

    public static void AddOnInventoryUpdate(GlobalConsts.DelegateVoid del)
    {
        if (del != null)
            s_onInventoryUpdate += del;
    }

    public static void RemoveOnInventoryUpdate(GlobalConsts.DelegateVoid del)
    {
        if (del != null)
            s_onInventoryUpdate -= del;
    }

	public static int GetPlayerGold()
	{
		CheckCreatePMD();
        return pmd.currGold;
    }

	public static int GetPlayerId()
	{
		CheckCreatePMD();
		return pmd.trialManagerId;
	}

	public static int GetPlayerMMR()
	{
		CheckCreatePMD();
		return pmd.currMMR;
	}

	public static string GetUsername()
	{
		CheckCreatePMD();
		return pmd.username;
	}

	/// <summary>
	/// Like SetEmail, the name is applied only when the uid string matches the current player id.
	/// </summary>
	public static void SetUsername(string uid, string uname)
	{
		CheckCreatePMD();
		if (pmd.trialManagerId.ToString() != uid)
			return;
		pmd.username = uname;
	}

    public static int GetCurrAvatarId()
    {
        CheckCreatePMD();
        return pmd.currDeckInfo.currAvatarId;
    }

    /// <summary>
    /// Setting the avatar that is already chosen does nothing. Otherwise the avatar is saved per
    /// username in PlayerPrefs and the tally is reset with forceSave. The server then gets the new
    /// avatar even when wins and losses were already 0.
    /// </summary>
    public static void SetCurrAvatarId(int val)
    {
        CheckCreatePMD();
        if (pmd.currDeckInfo.currAvatarId == val)
            return;
        pmd.currDeckInfo.currAvatarId = val;
        PlayerPrefs.SetInt(pmd.username + c_prefChamp, val);

		//reset win/loss when changing avatar
		ResetDeckWinLoss(true);
    }

	public static void IncrementDeckWin(int val = 1)
	{
		CheckCreatePMD();
		pmd.currDeckInfo.wins += val;

		SaveDeckData();
	}

	public static void IncrementDeckLoss(int val = 1)
	{
		CheckCreatePMD();
		pmd.currDeckInfo.losses += val;

		SaveDeckData();
	}

	/// <summary>
	/// Without forceSave, a tally already at 0/0 skips the server call.
	/// </summary>
	public static void ResetDeckWinLoss(bool forceSave = false)
	{
		CheckCreatePMD();
		if (!forceSave && pmd.currDeckInfo.wins == 0 && pmd.currDeckInfo.losses == 0)
		{
			return;
		}

		pmd.currDeckInfo.wins = pmd.currDeckInfo.losses = 0;

		SaveDeckData();
	}

	/// <summary>
	/// Does not create the instance, and sends nothing when there is none or no deck id has arrived
	/// yet.
	/// </summary>
	public static void SaveDeckData()
	{
		if (pmd == null || pmd.currDeckInfo.deckId == 0)
		{
			return;
		}

		DataLogging.S_UpdateDeckStat(pmd.currDeckInfo.deckId, pmd.currDeckInfo.wins, pmd.currDeckInfo.losses, pmd.currDeckInfo.currAvatarId);
	}

	public static string[] GetDefaultDeck()
	{
		return defaultDeck;
	}

	public static DeckInfo GetDeckInfo()
	{
		CheckCreatePMD();
		return pmd.currDeckInfo;
	}

	public static int GetUniqueCardsNum()
	{
		CheckCreatePMD();
		return pmd.inventoryDict.Count;
	}

    /// <summary>
    /// A non-negative num fixes the array size, and cards fill it in dictionary enumeration order.
    /// With num 5 and 3 cards, the last two slots are null. With num 0 the array is empty. A
    /// negative num returns every card.
    /// </summary>
    public static InventoryCardData[] GetInventoryCardData(int num = -1)
    {
        CheckCreatePMD();

        InventoryCardData[] icdArr;
        int total = num;

        if (num >= 0)
        {
            icdArr = new InventoryCardData[num];
        }
        else
        {
            icdArr = new InventoryCardData[pmd.cardInventory.Count];
        }

        int count = 0;
        foreach (KeyValuePair<int, InventoryCardData> data in pmd.cardInventory)
        {
            if (count >= icdArr.Length)
            {
                break;
            }

            icdArr[count] = data.Value;
            count++;
        }
        return icdArr;
	}

	/// <summary>
	/// A tribe string that does not parse leaves currAvatarId at 0, because int.TryParse writes 0
	/// on failure. The deck is rebuilt from the user card ids, in server order.
	/// </summary>
	public static void InitDeckData(DataLogging.DeckData deckData)
	{
		CheckCreatePMD();

		pmd.currDeckInfo.deckId = deckData.id;
		int.TryParse(deckData.tribe, out pmd.currDeckInfo.currAvatarId);
		Debug.Log("WIN LOSS " + deckData.wins + " " + deckData.loses);
		pmd.currDeckInfo.wins = deckData.wins;
		pmd.currDeckInfo.losses = deckData.loses;

		List<InventoryCardData> deckList = pmd.activeDeck;
		deckList.Clear();
		for (int i = 0; i < deckData.user_deck_cards.Length; ++i)
		{
			InventoryCardData icd = GetInvCardData(deckData.user_deck_cards[i].user_card_id);
			// A user card id missing from the inventory is only logged. A null entry still goes
			// into the deck, which is why GetActiveDeckUCID and GetActiveDeck check each entry for
			// null.
			if (icd == null)
			{
                Debug.Log("TEMPCARDDATA IS NULL!! for " + deckData.user_deck_cards[i].user_card_id + " in InitDeckData");
            }
            
            deckList.Add(icd);
        }

	}

	/// <summary>
	/// Unknown ids are skipped. A card type whose last copy is removed keeps its key in
	/// inventoryDict with an empty list, so readers that count copies check Count &gt; 0.
	/// </summary>
	public static void InventoryRemoveCards(int[] cardUserId)
	{
		CheckCreatePMD();

		for (int i = 0; i < cardUserId.Length; ++i)
        {
            InventoryCardData icd = GetInvCardData(cardUserId[i]);

            if (icd == null)
            {
                continue;
            }

            pmd.cardInventory.Remove(icd.userCardId);

            List<int> invDictUidList;
            if (pmd.inventoryDict.TryGetValue(icd.cardId, out invDictUidList))
            {
                if (invDictUidList.Contains(icd.userCardId))
                {
                    invDictUidList.Remove(icd.userCardId);
                }
            }
        }

        if (s_onInventoryUpdate != null)
        {
            s_onInventoryUpdate();
        }
    }

	/// <summary>
	/// Pairs the two arrays by index and stops at the shorter one. An entry is skipped when its
	/// string id has no int id (-1), when its user id is -1, or when that user id is already owned,
	/// so repeated calls add nothing twice.
	/// </summary>
	public static void AddCardToInventory(int[] cardUserId, string[] cardStringId)
	{
		CheckCreatePMD();
		for (int i = 0; i < cardStringId.Length; ++i)
		{
			if (i >= cardUserId.Length)
			{
				break;
			}

			string cardStrId = cardStringId[i];
			int uid = cardUserId[i];

			int cardIdInt = DataLogging.GetIntIdFromCardStrId(cardStrId);
			if (cardIdInt == -1 || uid == -1 || pmd.cardInventory.ContainsKey(uid))
			{
				continue;
			}

			bool newKey = false;
			List<int> invDictUidList;
			if (!pmd.inventoryDict.TryGetValue(cardStrId, out invDictUidList))
			{
				invDictUidList = new List<int>();
				newKey = true;
			}

			InventoryCardData newCard = new InventoryCardData(uid, cardStrId, cardIdInt);
			pmd.cardInventory.Add(newCard.userCardId, newCard);
			// Keeps each uid list sorted ascending. Ids that arrive in increasing order are
			// appended cheaply, and any other order triggers a full sort. Index 0 is therefore
			// always the lowest uid, which GetMainCardUcId, GetCardCountIcd and GetExtraCardsArr
			// rely on.
			if (invDictUidList.Count == 0 || invDictUidList[invDictUidList.Count-1] < newCard.userCardId)
			{
				invDictUidList.Add(newCard.userCardId);
			}
			else
			{
				invDictUidList.Add(newCard.userCardId);
				invDictUidList.Sort();
			}

			// A list created in this call is stored only at the end. An existing list was changed
			// in place and needs no reassignment.
			if (newKey)
			{
				pmd.inventoryDict[cardStrId] = invDictUidList;
			}
		}

		if (s_onInventoryUpdate != null)
		{
			s_onInventoryUpdate();
		}
	}

	//addcarddata keys off of user card id for earning/getting cards
	public static void AddCardToInventory(DataLogging.AddCardData[] addCardData)
	{
		CheckCreatePMD();
		for (int i = 0; i < addCardData.Length; ++i)
		{
			DataLogging.AddCardData acd = addCardData[i];
			if (acd == null)
			{
				continue;
			}

			int uid = acd.id;
			if (uid == -1 || pmd.cardInventory.ContainsKey(uid))
			{
				continue;
			}

			bool newKey = false;
			int cardIdInt = acd.card_id;
			string cardStrId = DataLogging.GetStringIdFromCardIntId(cardIdInt);
			List<int> invDictUidList;
			if (!pmd.inventoryDict.TryGetValue(cardStrId, out invDictUidList))
			{
				invDictUidList = new List<int>();
				newKey = true;
			}

			InventoryCardData newCard = new InventoryCardData(uid, cardStrId, cardIdInt);
			pmd.cardInventory.Add(newCard.userCardId, newCard);
			if (invDictUidList.Count == 0 || invDictUidList[invDictUidList.Count-1] < newCard.userCardId)
			{
				invDictUidList.Add(newCard.userCardId);
			}
			else
			{
				invDictUidList.Add(newCard.userCardId);
				invDictUidList.Sort();
			}

			if (newKey)
			{
				pmd.inventoryDict[cardStrId] = invDictUidList;
			}
		}

		if (s_onInventoryUpdate != null)
		{
			s_onInventoryUpdate();
		}
	}

    /// <summary>
    /// Keys the copy count by the card holding the lowest user card id of each type. Types with no
    /// remaining copies are skipped.
    /// </summary>
    public static Dictionary<InventoryCardData, int> GetCardCountIcd()
    {
        CheckCreatePMD();
        Dictionary<InventoryCardData, int> ret = new Dictionary<InventoryCardData, int>();
        foreach(KeyValuePair<string, List<int>> kvp in pmd.inventoryDict)
        {
            if (kvp.Value != null && kvp.Value.Count > 0)
            {
                InventoryCardData icd = GetInvCardData(kvp.Value[0]);
                if (icd != null)
                    ret.Add(icd, kvp.Value.Count);
            }

        }
        return ret;
	}

	/// <summary>
	/// Maps each owned card type to its lowest user card id.
	/// </summary>
	public static Dictionary<string, int> GetMainCardUcId()
	{
		CheckCreatePMD();
		Dictionary<string, int> ret = new Dictionary<string, int>();
		foreach (KeyValuePair<string, List<int>> kvp in pmd.inventoryDict)
		{
			if (kvp.Value != null && kvp.Value.Count > 0)
			{
				ret.Add(kvp.Key, kvp.Value[0]);
			}
		}
		return ret;
	}

    public static Dictionary<string, int> GetCardCount()
    {
        CheckCreatePMD();
        Dictionary<string, int> ret = new Dictionary<string, int>();
        foreach (KeyValuePair<string, List<int>> kvp in pmd.inventoryDict)
        {
            if (kvp.Value != null && kvp.Value.Count > 0)
                ret.Add(kvp.Key, kvp.Value.Count);
        }
        return ret;
    }

    public static int GetCardCount(string cardId)
    {
        CheckCreatePMD();

        List<int> invDictUidList;
        if (pmd.inventoryDict.TryGetValue(cardId, out invDictUidList))
        {
            return invDictUidList.Count;
        }

        return 0;
    }

    /// <summary>
    /// Collects every copy beyond the lowest-id one of each type, then removes any that sit in the
    /// active deck. For uids [3, 7, 9] with 7 in the deck, the result is [9]. A lowest-id copy is
    /// never included, even when it is in the deck.
    /// </summary>
    public static int[] GetExtraCardsArr()
    {
        CheckCreatePMD();

		List<int> outList = new List<int>();
        foreach (KeyValuePair<string, List<int>> kvp in pmd.inventoryDict)
        {
            if (kvp.Value != null && kvp.Value.Count > 1)
            {
				List<int> kvpList = kvp.Value;
                outList.AddRange(kvpList.GetRange(1, kvpList.Count - 1));
            }
        }

		//lookup active deck
		int[] activeUcids = GetActiveDeckUCID();
		for (int i=0; i < activeUcids.Length; ++i)
		{
			outList.Remove(activeUcids[i]);
		}

        return outList.ToArray();
    }

	/// <summary>
	/// Merges the server inventory with the same sorted-list rule as AddCardToInventory, and also
	/// keeps each card's augments. Entries without card data, and user ids already present, are
	/// skipped, so calling it again only adds new cards.
	/// </summary>
	public static void InitInventory(DataLogging.GetInventoryCardData[] inventoryData)
	{
		CheckCreatePMD();
		for (int i = 0; i < inventoryData.Length; ++i)
		{
			DataLogging.GetInventoryCardData gicd = inventoryData[i];
			if (gicd == null || gicd.card == null)
			{
				continue;
			}

			if (pmd.cardInventory.ContainsKey(gicd.id))
			{
				continue;
			}

			bool newKey = false;
			List<int> invDictUidList;
			if (!pmd.inventoryDict.TryGetValue(gicd.card.string_id, out invDictUidList))
			{
				invDictUidList = new List<int>();
				newKey = true;
			}

			InventoryCardData newCard = new InventoryCardData(gicd.id, gicd.card.string_id, gicd.card.id);
			newCard.augments = gicd.augments;
			pmd.cardInventory.Add(newCard.userCardId, newCard);
			if (invDictUidList.Count == 0 || invDictUidList[invDictUidList.Count-1] < newCard.userCardId)
			{
				invDictUidList.Add(newCard.userCardId);
			}
			else
			{
				invDictUidList.Add(newCard.userCardId);
				invDictUidList.Sort();
			}

			if (newKey)
			{
				pmd.inventoryDict[gicd.card.string_id] = invDictUidList;
			}
		}

		if (s_onInventoryUpdate != null)
		{
			s_onInventoryUpdate();
		}
	}


    /// <summary>
    /// Refuses to run twice: an instance that already has an external_id is left untouched and an
    /// error is logged. An email without '@' is stored as empty.
    /// </summary>
    public static void InitPMD(DataLogging.GetUserData ud)
    {
		if (pmd != null && !string.IsNullOrEmpty(pmd.external_id))
        {
			Debug.LogError("PlayerMetaData already initiated");
            return;
        }
        
		CheckCreatePMD();

        pmd.username = ud.name;
        pmd.external_id = ud.external_id;
        pmd.trialManagerId = ud.id;
        pmd.currGold = ud.gold;
        pmd.currMedals = ud.medals;
		pmd.currMMR = ud.mmr;
		pmd.hasAcceptedTerms = (ud.terms != 0);
        if (string.IsNullOrEmpty(ud.email) || ud.email.IndexOf("@") < 0)
        {
            pmd.email = string.Empty;
        }
        else
        {
            pmd.email = ud.email; 
        }
		hasInit = true;

		// The school-tablet flag is read again here because it is device-wide, while the
		// save-sensor flag is read per player under external_id and defaults to on.
		pmd.isSchoolTablet = PlayerPrefs.GetInt(c_prefIsSchoolTablet, 0) == 1;

		if (pmd.isSchoolTablet)
		{
			//always disable save sensor for school tablet
			pmd.saveSensor = false;
			PlayerPrefs.SetInt(pmd.external_id + c_prefSaveSensor, 0);
		}
		else
		{
			pmd.saveSensor = PlayerPrefs.GetInt(pmd.external_id + c_prefSaveSensor, 1) == 0 ? false : true;
		}
			
    }

    /// <summary>
    /// A school tablet uses the device-wide address from PlayerPrefs, reloaded when the field is
    /// empty. Other devices use the MAC address of preferredDevice, which the constructor
    /// initialises.
    /// </summary>
    public static string GetPreferredDevice()
    {
        CheckCreatePMD();

		if (GetIsSchoolTablet())
		{
			if (string.IsNullOrEmpty(pmd.stPreferredDevice))
			{
				pmd.stPreferredDevice = PlayerPrefs.GetString(c_schoolTabletPrefDevice, string.Empty);
			}

			return pmd.stPreferredDevice;
		}

        if (pmd.preferredDevice != null)
        {
            return pmd.preferredDevice.mac_address;
        }

        return string.Empty;
    }

    /// <summary>
    /// Looks up a display name. The preferred device's non-empty name wins, then the first saved
    /// sensor with that address; failing both, the address itself is returned.
    /// </summary>
    public static string GetDeviceAlias(string address)
    {
        CheckCreatePMD();

        if (pmd.preferredDevice == null)
        {
            return address;
        }

        if (pmd.preferredDevice.mac_address == address && pmd.preferredDevice.name.Length > 0)
        {
            return pmd.preferredDevice.name;
        }

        DataLogging.SensorData[] sdArr = GetSavedSensorDataPP();
        for (int i = 0; i < sdArr.Length; i++)
        {
            DataLogging.SensorData sd = sdArr[i];
            if (sd != null && sd.mac_address == address)
            {
                return sd.name;
            }
        }
        return address;
    }

	/// <summary>
	/// Needs `pmd` to exist, as it does not call CheckCreatePMD. The server is asked to remove the
	/// device only when it has a server id, and the id is then set to -1 so the removal is not
	/// repeated.
	/// </summary>
	public static void RemovePreferredDevice()
	{
        if (pmd.preferredDevice != null && pmd.preferredDevice.id != -1)
        {
            DataLogging.S_SensorsRemove(pmd.preferredDevice);
            pmd.preferredDevice.id = -1;
			
        }
    }

    /// <summary>
    /// With saving enabled, a device already on the server is updated, while one with id -1 is
    /// added. The new name is always written to the local saved list.
    /// </summary>
    public static void SetPreferredDeviceName(string sdn)
	{
		CheckCreatePMD();

        if (pmd.preferredDevice == null)
        {
            return;
        }
        pmd.preferredDevice.name = sdn;

		if (GetSaveSensor())
		{
				if (pmd.preferredDevice.id != -1)
				{
					DataLogging.S_SensorsUpdate(pmd.preferredDevice);
				}
				else
				{
					CheckSavePreferredDevice();
				}
		}

        SaveSensorDataPP(pmd.preferredDevice);
	}

    /// <summary>
    /// Replaces the preferred device without any server call and records it locally. It does
    /// nothing when no instance exists yet.
    /// </summary>
    public static void SetPreferredDevice(DataLogging.SensorData sd)
    {
        if (pmd == null)
            return;
        pmd.preferredDevice = sd;
        SaveSensorDataPP(sd);
    }

    /// <summary>
    /// On a school tablet the address is saved first, before the same-device check, so the tablet
    /// preference is written even when the device is unchanged.
    /// </summary>
    public static void SetPreferredDevice(string address, bool saveServer = true, string devName = "")
    {
        CheckCreatePMD();

		if (pmd.isSchoolTablet)
		{
			PlayerPrefs.SetString(c_schoolTabletPrefDevice, address);
            pmd.stPreferredDevice = address;
		}

        if (pmd.preferredDevice != null && pmd.preferredDevice.mac_address == address)
        {
            return;
        }

        // The previous device is removed from the server before it is replaced.
        if (pmd.preferredDevice != null)
        {
            RemovePreferredDevice();
        }

        DataLogging.SensorData sd = new DataLogging.SensorData();
        sd.id = -1;
        // An empty devName produces a generated name: random first name, a two-digit number from
        // 00 to 98, and random last name. The new device has id -1 until the server stores it.
        if (devName == string.Empty)
        {
            sd.name = CotSPlayerAI.GetRandomFirstName() + UnityEngine.Random.Range(0, 99).ToString("00") + CotSPlayerAI.GetRandomLastName();
        } else {
            sd.name = devName;
        }
		sd.mac_address = address;
		pmd.preferredDevice = sd;

        if (saveServer)
        {
            DataLogging.S_SensorsAdd(address, sd.name);
        }

		SaveSensorDataPP(sd);

    }

    /// <summary>
    /// Sends the preferred device to the server only when it has no server id yet (id -1).
    /// </summary>
    public static void CheckSavePreferredDevice()
    {
        CheckCreatePMD();

        if (pmd.preferredDevice == null || pmd.preferredDevice.id != -1)
        {
            return;
        }

        DataLogging.S_SensorsAdd(pmd.preferredDevice.mac_address, pmd.preferredDevice.name);
    }

    public static DataLogging.SensorData GetPreferredDeviceSD()
    {
        CheckCreatePMD();

        return pmd.preferredDevice;
    }

    public static bool SetPlayerTerms(int val)
    {
        CheckCreatePMD();

		pmd.hasAcceptedTerms = (val == 0 ? false : true);
        return true;
    }

    public static string GetEmail()
    {
        CheckCreatePMD();
        return pmd.email;
    }

    public static bool GetAcceptedTerms()
    {
        CheckCreatePMD();
        return pmd.hasAcceptedTerms;
    }

	public static bool SetPlayerGold(int val)
	{
		CheckCreatePMD();

		pmd.currGold = val;
		return true;
	}

	/// <summary>
	/// A type that is still a key but has no remaining copies, after InventoryRemoveCards, counts
	/// as not earned.
	/// </summary>
	public static bool CheckHasEarnedCard(string cardId)
	{
		CheckCreatePMD();

		if (!pmd.inventoryDict.ContainsKey(cardId))
		{
			return false;
		}

		return pmd.inventoryDict[cardId].Count > 0;
	}

	/// <summary>
	/// Only the player instance and the init flag are cleared. The sensor caches and the inventory
	/// callbacks remain.
	/// </summary>
	public static void ResetPMD()
	{
		pmd = null;
		hasInit = false;
	}

    public static bool HasInit()
    {
        return hasInit;
    }

	public static InventoryCardData[] GetActiveDeckObj()
	{
		CheckCreatePMD();
		return pmd.activeDeck.ToArray();
	}

	/// <summary>
	/// Array positions match the deck's order. A null deck entry leaves 0 in its slot.
	/// </summary>
	public static int[] GetActiveDeckUCID()
	{
		CheckCreatePMD();

		if (pmd.activeDeck == null || pmd.activeDeck.Count == 0)
		{
			return new int[0];
		}

		int[] retUCId = new int[pmd.activeDeck.Count];
		int i = 0;
		foreach (InventoryCardData icd in pmd.activeDeck)
		{
			if (icd != null)
			{
				retUCId[i] = icd.userCardId;
			}
			++i;
		}
		return retUCId;
	}

    /// <summary>
    /// An empty deck returns the 8 default cards followed by 10 random default picks, for 18 in
    /// all. A stored deck returns its card string ids, skipping nulls.
    /// </summary>
    public static string[] GetActiveDeck()
    {
        CheckCreatePMD();

		List<string> retList = new List<string>();
        if (pmd.activeDeck.Count == 0 && defaultDeck != null)
        {
			retList.AddRange(defaultDeck);

			if (defaultDeck != null && defaultDeck.Length > 0)
			{
				while (retList.Count < 18)
				{
					retList.Add(defaultDeck[UnityEngine.Random.Range(0, defaultDeck.Length)]);
				}
            }
            return retList.ToArray();
        }


		for (int i = 0; i < pmd.activeDeck.Count; ++i)
		{
			if (pmd.activeDeck[i] == null)
			{
				continue;
			}
			retList.Add(pmd.activeDeck[i].cardId);
		}

		if (Debug.isDebugBuild)
		{
			Debug.Log("Get active deck " + string.Join(",", retList.ToArray()));
		}

		return retList.ToArray();
	}

	/// <summary>
	/// Includes every key in inventoryDict, even types whose copies have all been removed.
	/// </summary>
	public static string[] GetEarnedCards()
	{
		CheckCreatePMD();

		string[] retList = new string[pmd.inventoryDict.Count];
		pmd.inventoryDict.Keys.CopyTo(retList, 0);
        return retList;
	}

	/// <summary>
	/// Does not create the instance. It returns null when there is no instance or the user card id
	/// is unknown.
	/// </summary>
	public static InventoryCardData GetInvCardData(int userCardId)
	{
		if (pmd == null)
		{
			return null;
		}

		InventoryCardData ret = null;
		pmd.cardInventory.TryGetValue(userCardId, out ret);
		return ret;
	}

	public static int[] GetInvCardUCIDs(string cardId)
	{
		CheckCreatePMD();

		List<int> invDictUidList;
		if (pmd.inventoryDict.TryGetValue(cardId, out invDictUidList))
		{
			return invDictUidList.ToArray();
		}

		return new int[0];
	}

    /// <summary>
    /// Lazy creation point for the static accessors. A new instance has empty collections and
    /// default values until InitPMD and the inventory calls fill it.
    /// </summary>
    protected static void CheckCreatePMD()
    {
        if (pmd != null)
        {
            return;
        }

		//shouldn't create it twice
        pmd = new PlayerMetaData();
    }

	/// <summary>
	/// Updates the name of the saved entry with the same MAC address, or appends the device, then
	/// serializes the whole list into PlayerPrefs. Ids are written as -1, and sd's own id is put
	/// back afterwards, because an appended entry is the same object as sd.
	/// </summary>
	protected static void SaveSensorDataPP(DataLogging.SensorData sd)
    {

        if (s_sensorDatas == null)
        {
            GetSavedSensorDataPP();
        }
        if (sd == null)
        {
            return;
        }

        int oldId = sd.id;
        if (s_sensorDatas == null)
        {
            s_sensorDatas = new DataLogging.SensorData[] { sd };
        }
        else
        {
            bool found = false;
            for (int i = 0; i < s_sensorDatas.Length; i++)
            {
                if (s_sensorDatas[i] != null && s_sensorDatas[i].mac_address == sd.mac_address)
                {
                    found = true;
                    s_sensorDatas[i].name = sd.name;
                    s_sensorDatas[i].id = -1;
                    break;
                }
            }
            if (!found)
            {
                DataLogging.SensorData[] arrNew = new DataLogging.SensorData[s_sensorDatas.Length + 1];
                for (int i = 0; i < arrNew.Length; i++)
                {
                    if (i < s_sensorDatas.Length)
                    {
                        arrNew[i] = s_sensorDatas[i];
                    }
                    else
                    {
                        arrNew[i] = sd;
                        arrNew[i].id = -1;
                    }
                }
                s_sensorDatas = arrNew;
            }
        }
        PlayerPrefs.SetString(c_deviceAddresses, FullSerializerInterface.Serialize(s_sensorDatas));
        sd.id = oldId;
    }

    /// <summary>
    /// Loads the list from PlayerPrefs once and caches it. A missing or unreadable value becomes an
    /// empty array, so callers never get null.
    /// </summary>
    protected static DataLogging.SensorData[] GetSavedSensorDataPP()
    {
        
        if (s_sensorDatas == null)
        {
            string str = PlayerPrefs.GetString(c_deviceAddresses, String.Empty);
            if (str == String.Empty)
            {
                s_sensorDatas = new DataLogging.SensorData[0];
            }
            else
            {
                s_sensorDatas = FullSerializerInterface.Deserialize(typeof(DataLogging.SensorData[]), str) as DataLogging.SensorData[];
            }
            if (s_sensorDatas == null)
            {
                s_sensorDatas = new DataLogging.SensorData[0];
            }
        }
       
        return s_sensorDatas;
    }

    private string GenerateRandomUsername()
    {
		// Returns the first five characters of a new GUID's string form, which are hex digits.
		return System.Guid.NewGuid().ToString().Substring(0, 5);
    }
}

namespace CotS.Inventory { }
