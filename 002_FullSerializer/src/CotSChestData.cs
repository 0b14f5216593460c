/*
 * Keeps a table of six chest tiers, built on first use by Init, which each static lookup calls
 * first. Lookups hand out copies so callers can roll rewards without changing the shared table.
 * UpdateChestsData overwrites server id, price and gold and card ranges in that table from server
 * records matched by lowercase name. A copy gets its gold and cards from RollRewards, or from
 * SetRolledGold and SetRolledCards. GetAIRandomDeck builds a deck of distinct cards from one of
 * two card pools.
 */
using UnityEngine;
using System.Collections.Generic;
using UnityEngine.UI;

public class CotSChestData
{
	/// <summary>
	/// Order matters: GetChest(int) relies on seasonScoreToGet rising along the array, and
	/// GetWinChest adds up chanceToWin in this order.
	/// </summary>
	public static CotSChestData[] s_chestsData;

    public static bool hasInit = false;
	
	public int chestServerId;
	public string chestDispName = string.Empty;
	public string chestId = string.Empty;
	public float chanceToWin;
    public int seasonScoreToGet;
    public int cost;
	public int goldMin;
	public int goldMax;
	/// <summary>
	/// -1 marks the rewards as not yet rolled; RollRewards only rolls while the value is negative.
	/// </summary>
	public int rolledGold = -1;
	public int cardMin;
	public int cardMax;
	public string[] rolledCards;
	
	/// <summary>
	/// Copies the configuration only, so rolledGold stays -1 and rolledCards stays null and the
	/// copy can be rolled on its own.
	/// </summary>
	public CotSChestData(CotSChestData ori)
	{
		chestServerId = ori.chestServerId;
		chestId = ori.chestId;
		chestDispName = ori.chestDispName;
		chanceToWin = ori.chanceToWin;
		cost = ori.cost;
		goldMin = ori.goldMin;
		goldMax = ori.goldMax;
		cardMin = ori.cardMin;
		cardMax = ori.cardMax;
        seasonScoreToGet = ori.seasonScoreToGet;
	}
	
	public CotSChestData(string chstId, string chstDName, float ctw, int cst,
                         int gldMin, int gldMax, int crdMin, int crdMax, int score)
	{
		chestId = chstId;
		chestDispName = chstDName;
		chanceToWin = ctw;
		cost = cst;
		goldMin = gldMin;
		goldMax = gldMax;
		cardMin = crdMin;
		cardMax = crdMax;
        seasonScoreToGet = score;
	}

	
	public void RollRewards()
	{
		// A second call keeps the first results, and so does an earlier SetRolledGold with a value
		// of 0 or more.
		if(rolledGold >= 0)
			return;
		
		// The integer Random.Range excludes its upper bound, so the +1 makes both ends inclusive:
		// bronze yields 1 to 100 gold.
		rolledGold = Random.Range(goldMin, goldMax+1);
		// Each card is drawn on its own from the full pool, so a roll can hold the same card more
		// than once.
		int cardEarned = Random.Range(cardMin, cardMax+1);
		List<string> lstCards = new List<string>();
		
		for(int i = 0; i < cardEarned; i++)
		{
			lstCards.Add(GetRandomCardFromPool());
		}
		// After sorting, the same cards give the same array whatever order they were drawn in.
		lstCards.Sort();
		rolledCards = lstCards.ToArray();
	}

    public void SetRolledCards(string[] cardIds)
    {
        List<string> lstCards = new List<string>();
        // A null argument leaves an empty array, not null.
        if (cardIds != null)
            lstCards.AddRange(cardIds);
        lstCards.Sort();
        rolledCards = lstCards.ToArray();
    }

    public void SetRolledGold(int val)
    {
        rolledGold = val;
    }

    public static void UpdateChestsData(DataLogging.ChestDataRet[] data)
    {
        if (!hasInit)
            Init();

        if (data == null || s_chestsData == null)
            return;

        foreach(DataLogging.ChestDataRet cd in data)
        {
            foreach(CotSChestData chest in s_chestsData)
            {
                // Only the server name is lowercased, because the table ids are already lowercase.
                // A record that matches no chest changes nothing.
                if(chest.chestId == cd.name.ToLower())
                {
                    chest.chestServerId = cd.id;
                    chest.cost = cd.price;
                    // Without contents, only the id and price change and the ranges keep their
                    // earlier values.
                    if (cd.contents != null)
                    {
                        chest.goldMin = cd.contents.gold_min;
                        chest.goldMax = cd.contents.gold_max;
                        chest.cardMin = cd.contents.cards_min;
                        chest.cardMax = cd.contents.cards_max;
                    }
                }
            }
        }

        if(Debug.isDebugBuild)
        {
            Debug.Log("ChestData Updated");
        }
    }
	
	public static CotSChestData GetChestFromServerId(int serverId)
	{
        if (!hasInit)
            Init();

		for(int i = 0; i < s_chestsData.Length; i++)
		{
			if(s_chestsData[i].chestServerId == serverId)
			{
				return new CotSChestData(s_chestsData[i]);
			}
		}
		return null;
	}
	
	/// <summary>
	/// Walks the tiers in rising threshold order and keeps the last one reached. For a score of
	/// 2000, bronze (600) and silver (1500) pass and gold (2400) stops the walk, so silver is
	/// returned. Below 600 the result is null, and at 10000 or more it is mythic.
	/// </summary>
	public static CotSChestData GetChest(int seasonScore)
	{
        if (!hasInit)
            Init();

		CotSChestData cd = null;
		for(int i = 0; i < s_chestsData.Length; i++)
		{
			if(s_chestsData[i].seasonScoreToGet > seasonScore)
			{
				return cd;
			}
			cd = new CotSChestData(s_chestsData[i]);
		}
		return cd;
	}
	
	public static CotSChestData GetChest(string chestId)
	{
        if (!hasInit)
            Init();

		// Lowercasing the argument makes the match case-insensitive against the lowercase table
		// ids.
		chestId = chestId.ToLower();
		for(int i = 0; i < s_chestsData.Length; i++)
		{
			if(s_chestsData[i].chestId == chestId)
			{
				return new CotSChestData(s_chestsData[i]);
			}
		}
		return null;
	}

    /// <summary>
    /// GetRandomCardFromPool and GetAIRandomDeck draw from this pool, with each entry equally
    /// likely.
    /// </summary>
    public static string[] cardPool = new string[]
        {
            "fs_mightyblow",            "ja_oakshield",                 "na_glacialplate",
            "na_iceshield",             "na_rockhelm",                  "na_whitegiantsskull",
            "ns_avalanche",             "ns_blazingshot",              "ns_fireball",
            "ns_flamer",                "ns_icebolt",                   "ns_meteor",
            "ns_pollinate",             "ns_springaura",                "ns_smother",
            "nw_clockworkrocket",       "nw_flamingtouch",              "nw_heavyaxe",
            "nw_monkeykingsstaff",      "nw_sevenbranchedblade",        "fa_speedyboots",
            "fa_dragonscales",          "ra_sevenskinshield",           "ra_bedlammask",
            "rs_fearbomb",              "rs_panicattack",               "rs_utterdread",
            "fs_smash",                 "js_compassionoath",            "jw_brokenblade",
            "ns_froststorm",            "ns_rockslide",                 "fs_shrugitoff",
            "fs_calltoarms",            "rw_zulfiscimitar",             "js_peacemaker",
            "ns_dissipate",             "ns_spellobreakbomb",           "fw_grenades",
            "rm_shadowbrood",           "fm_footsoldier",               "nm_flameimp",
            "nm_frostling",             "nm_icewall",                   "nm_hiredsquirrel",
            "nm_rockgolem",             "nm_indraselephant",            "nm_dragon",
            "nm_blackshuck",            "ns_moltenbarrage",             "ns_stampede",
            "rm_dreadapostle",          "rm_skeletonlord",              "rm_phantom",
            "rm_hungryghost",           "rm_bhoot",                     "rs_silentblade",
            "rs_risingdead",            "fm_troopcarrier",              "fm_badmoonshaman",
            "fm_tetsudon",              "fm_firegolem",                 "fs_firewall",
            "fs_burningfury"
            };

    /// <summary>
    /// With nine entries it is smaller than the twelve-card deck, so GetAIRandomDeck returns a copy
    /// of the whole pool.
    /// </summary>
    public static string[] cardPoolNoWpns = new string[]
        {
            "fs_mightyblow",            "ns_avalanche",             "ns_blazingshot",              
            "ns_fireball",              "ns_flamer",                "ns_icebolt",                  
            "ns_meteor",                "ns_pollinate",             "ns_smother"

        };
	
	public static string GetRandomCardFromPool()
	{
		return cardPool[Random.Range(0, cardPool.Length)];
	}
	
	public static CotSChestData[] GetRandomSaleChests(int amount)
	{
        if (!hasInit)
            Init();

		// Each slot is an independent pick, so the same tier can appear more than once.
		CotSChestData[] data = new CotSChestData[amount];
		
		for(int i = 0; i < amount; i++)
		{
			CotSChestData cd = s_chestsData[Random.Range(0, s_chestsData.Length)];
			data[i] = new CotSChestData(cd);
		}
		
		return data;
	}
	
	public static CotSChestData GetWinChest()
	{
        if (!hasInit)
            Init();

		CotSChestData randomChest;
		// Walks the running total of chanceToWin. For a value of 0.55, bronze brings the total to
		// 0.3 and silver to 0.58, so silver is returned. If the value is above the final total,
		// the loop ends and null is returned.
		float randomValue = Random.Range(0.0f,1.0f);
		float computatedValue = 0.0f;
		
		for(int i = 0; i < s_chestsData.Length; i++)
		{
			computatedValue += s_chestsData[i].chanceToWin;
			
			if(randomValue <= computatedValue)
			{
				randomChest = s_chestsData[i];
				return new CotSChestData(randomChest);
			}
		}
		return null;
	}
	
	public static void Init()
	{
        if (hasInit)
            return;
        // The flag is set before the table is filled, so a later call returns at once.
        hasInit = true;
		// Columns are id, display name, win chance, cost, gold min and max, card min and max, and
		// the season score needed.
		s_chestsData = new CotSChestData[6];
		
		s_chestsData[0] = new CotSChestData("bronze","Bronze",    0.3f,   100,  	1,   100,		0, 1, 600);
		s_chestsData[1] = new CotSChestData("silver","Silver",    0.28f,  150,   	100, 200,		1, 3, 1500);
		s_chestsData[2] = new CotSChestData("gold","Gold",      0.22f,  300,   	200, 300,		3, 5, 2400);
		s_chestsData[3] = new CotSChestData("diamond","Diamond",   0.13f,  600,    300, 400,		5, 8, 4500);
		s_chestsData[4] = new CotSChestData("arcane","Arcane",    0.05f,  1000,   400, 600,		8, 10, 5200);
		s_chestsData[5] = new CotSChestData("mythic","Mythic",    0.02f,  2000,   500, 1000,	10, 20, 10000);
	}

    public static string[] GetAIRandomDeck(bool hasWeapons = true)
    {
        int neededDeck = 12;
        string[] pool;
        if (hasWeapons)
            pool = cardPool;
        else
            pool = cardPoolNoWpns;

        //test for smaller pools
        if(neededDeck >= pool.Length)
        {
            // Returns a copy, so callers can change the deck without altering the shared pool.
            string[] dk = new string[pool.Length];
            pool.CopyTo(dk, 0);
            return dk;
        }

        string[] deck = new string[neededDeck];
        // Holds indices not yet used; picking only from it keeps the deck free of duplicates.
        List<int> intPool = new List<int>();
        for(int i = 0; i < pool.Length; i++)
        {
            intPool.Add(i);
        }

        int iPick = 0;
        for(int i = 0; i < neededDeck; i++)
        {
            // Remove then takes out the value iPick, and since each index occurs only once this
            // removes exactly the card just picked.
            iPick = intPool[Random.Range(0, intPool.Count)];
            deck[i] = pool[iPick];
            //dont allow duplicates
            intPool.Remove(iPick);
        }

        return deck;
    }

}
