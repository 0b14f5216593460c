/*
 * Wraps the game's REST backend for a Unity scene. One DataLogging component, stored in the static
 * dl by Awake, runs one coroutine per request, and the static S_ methods start those coroutines
 * for callers. Each coroutine builds a GET URL or a POST body (WWWForm fields or a hand-built JSON
 * string), adds the token header from c_authHeader, and yields until the request ends. It then
 * deserializes the reply with FullSerializerInterface, pushes results into PlayerMetaData or other
 * static stores, and reports through a callback. InitPlayerData or CreateUser must set playerId
 * before calls that send it. When GlobalConsts.doShiftLogging is false, most coroutines end at
 * once and never call their callback.
 */
using UnityEngine;
using System.Collections;
using System.Collections.Generic;
using System;

public class DataLogging : MonoBehaviour
{
    /// <summary>
    /// Token placed after "Token " in every Authorization header. It is a static field rather than
    /// a const because GetNewAuthHeader overwrites it; every header built after that uses the new
    /// token.
    /// </summary>
    private   static string   c_authHeader = "YOUR_API_TOKEN";
    /// <summary>
    /// Endpoint URLs. Constants ending in a query key such as user_id= or season_id= are prefixes:
    /// the coroutines append an id and usually a cachekiller parameter. The others are used as they
    /// are, for either GET or POST.
    /// </summary>
    public    const string   c_urlGetAllCards = "https://cardgame.example/api/cards/all";
    public    const string   c_urlGetCardMap = "https://cardgame.example/api/cards/all_ids";
    public    const string   c_urlGetVersion = "https://cardgame.example/api/get_version";
    public    const string   c_urlGetInventory = "https://cardgame.example/api/users/cards/all?user_id=";
    public    const string   c_urlAddCardToInventory = "https://cardgame.example/api/users/cards/add";
    public    const string   c_urlInventoryRemoveCards = "https://cardgame.example/api/users/cards/remove";
    public    const string   c_urlGoldAdd = "https://cardgame.example/api/users/gold/add";
    public    const string   c_urlMMRUpdate = "https://cardgame.example/api/users/update/mmr";
    public    const string   c_urlGetDeck = "https://cardgame.example/api/users/decks/get?user_id=";
    public    const string   c_urlCreateDeck = "https://cardgame.example/api/users/decks/create";
    public    const string   c_urlUpdateDeckCards = "https://cardgame.example/api/users/decks/cards/update";
    public    const string   c_urlUpdateDeck = "https://cardgame.example/api/users/decks/update";
    public    const string   c_urlGetUserData = "https://cardgame.example/api/users/get?external_id=";
    public    const string   c_urlCreateUser = "https://cardgame.example/api/users/create";
    public    const string   c_urlUpdateTerms = "https://cardgame.example/api/users/update/terms";
    public    const string   c_urlUpdateEmail = "https://cardgame.example/api/users/update";
    public    const string   c_urlGetExternId = "https://cardgame.example/api/users/get_external_id";
    public    const string   c_urlUpdateUname = "https://cardgame.example/api/users/update";
    public    const string   c_urlRecoverPasscode = "https://cardgame.example/api/users/passcode";
    public    const string   c_urlSensorsGet = "https://cardgame.example/api/users/sensors/get?user_id=";
    public    const string   c_urlSensorsAdd = "https://cardgame.example/api/users/sensors/create";
    public    const string   c_urlSensorsUpdate = "https://cardgame.example/api/users/sensors/update";
    public    const string   c_urlSensorsRemove = "https://cardgame.example/api/users/sensors/remove?sensor_id=";
    public    const string   c_urlGetRankMedalMap = "https://cardgame.example/api/ranks/all";
    public    const string   c_urlClaimSeasonReward = "https://cardgame.example/api/users/rewards/claim";
    public    const string   c_urlCheckSeasonReward = "https://cardgame.example/api/users/rewards/unclaimed?user_id=";
    public    const string   c_urlGameEndReward = "https://cardgame.example/api/users/rewards/game";
    public    const string   c_urlSeasonPlayerJoin = "https://cardgame.example/api/season/users/add";
    public    const string   c_urlSeasonSetRival = "https://cardgame.example/api/season/users/rival/set";
    public    const string   c_urlSeasonGetRivalReward = "https://cardgame.example/api/season/users/rival/reward";
    public    const string   c_urlSeasonGetUserStatus = "https://cardgame.example/api/users/season/get";
    public    const string   c_urlSeasonTribeScoreGet = "https://cardgame.example/api/season/tribes/all?season_id=";
    public    const string   c_urlSeasonTribeScoreSet = "https://cardgame.example/api/season/tribes/set";
    public    const string   c_urlSeasonGet = "https://cardgame.example/api/season/get?id=";
    public    const string   c_urlSeasonCurr = "https://cardgame.example/api/season/current";
    public    const string   c_urlSeasonLeaderboard = "https://cardgame.example/api/season/leaderboard";
    public    const string   c_urlSeasonUserRank = "https://cardgame.example/api/season/get_rank?user_id=";
    public    const string   c_urlSeasonSpecificLeaderboard = "https://cardgame.example/api/season/specific_leaderboard";
    public    const string   c_urlGetShopData = "https://cardgame.example/api/chests/all";
    public    const string   c_urlTryBuyChest = "https://cardgame.example/api/chests/buy";
    public    const string   c_urlAugmentAdd = "https://cardgame.example/api/users/cards/augment/add";
    public    const string   c_urlAugmentRemove = "https://cardgame.example/api/users/cards/augment/remove";
    public    const string   c_urlGetRegisteredSensors = "https://cardgame.example/api/sensors/registered/all";
    public    const string   c_urlRegisterTablet = "https://cardgame.example/api/tablets/register/";


    /// <summary>
    /// Card id lookup in both directions, filled by GetCardIdMap from the same reply, so each entry
    /// has its inverse in the other map. Both stay null until the first successful map request,
    /// although InitPlayerData and CreateUser also create an empty cardIdMapper. Entries are
    /// overwritten but never removed.
    /// </summary>
    public static Dictionary<int,string> cardIdMapper = null;
    public static Dictionary<string, int> cardStrIdMapper = null;
    /// <summary>
    /// The single live component, set by the first Awake; every static S_ wrapper starts its
    /// coroutine on it.
    /// </summary>
    public static DataLogging dl = null;

    /// <summary>
    /// Full card record from the all-cards endpoint, passed unchanged to the GetAllBackendCardData
    /// callback.
    /// </summary>
    public class GetBackendCardData
    {
        public int      id;
        public string   type;
        public string   rarity;
        public string   school;
        public string   natural_gem_colour;
        public string   name;
        public string   description;
        public string   effect_text;
        public int      effect_value;
        public int      damage;
        public int      defence;
        public int      durability;
        public int      casting_cost;
        public float    casting_time;
        public int      total_value;
        public int      chest_reward;
    }

	/// <summary>
	/// One owned card. id is the user-card id that deck and removal calls use; card_id and
	/// card.string_id identify the card kind; augments holds the attached augments.
	/// </summary>
	public class GetInventoryCardData
	{
		public int id;
        public int card_id;
        public Card card;
        public AugmentData[] augments;

        public class Card
        {
            public int  id;
            public string   string_id;
        }
	}

    /// <summary>
    /// One entry of the id map reply; GetCardIdMap stores it as id to string_id and as string_id to
    /// id.
    /// </summary>
    public class GetCardMapData
    {
        public int      id;
        public string   string_id;
    }
    /// <summary>
    /// Build identifiers per store. Both default to empty, so a reply that lacks a field leaves an
    /// empty string, not null.
    /// </summary>
    public class GetVersioning
    {
        public string ios_build = string.Empty;
        public string android_build = string.Empty;
    }

	/// <summary>
	/// Created user-card record returned when cards are added; it is passed to
	/// PlayerMetaData.AddCardToInventory.
	/// </summary>
	public class AddCardData
	{
		public int user_id;
		public int card_id;
		public int id;
	}

    /// <summary>
    /// A deck with its win and loss counts; loses matches the key UpdateDeckStat sends. Each
    /// DeckCard links a slot in the deck to an inventory entry through user_card_id and user_card.
    /// </summary>
    public class DeckData 
    {
        public int                  id;
        public string               name;
        public string               tribe;
        public int                  wins;
        public int                  loses;
        public DeckCard[]           user_deck_cards;

        public class DeckCard 
        {
            public int                    id;
            public int                    deck_id;
            public int                    user_card_id;
            public GetInventoryCardData   user_card;
        }
    }

    /// <summary>
    /// User record returned by most user endpoints. When the reply lacks a field, these defaults
    /// apply: id -1, external_id empty, mmr 1000 and error empty. Several coroutines treat a
    /// non-empty error as a failed request even after HTTP success.
    /// </summary>
    public class  GetUserData
    {
        public int      id = -1;
        public string   name;
        public string   external_id = string.Empty;
        public int      medals;
        public int      gold;
        public int      mmr = 1000;
        public int      terms;
        public string   error = string.Empty;
        public string   email;
    }


    /// <summary>
    /// Callback shapes for coroutines that return parsed objects instead of an int status; most of
    /// them receive null when the request fails.
    /// </summary>
    public delegate void DelegateBackendCardData(GetBackendCardData []cardData);
    public delegate void DelegateChestData(CotSChestData param);
    public delegate void DelegateLBD(GetLeaderboardData param);
    public delegate void DelegateLBDArr(GetLeaderboardData[] param);
    public delegate void DelegateSLBDArr(GetSpecificLeaderboardData[] param);
    public delegate void DelegateVersioning(GetVersioning param);
    public delegate void DelegateChestDataRetArr(ChestDataRet[] param);
    public delegate void DelegateSeasonData(SeasonData param);
    public delegate void DelegateSeasonRewardData(CheckSeasonRewardData param);
    public delegate void DelegateDecksData(DeckData[] param);
    public delegate void DelegateSeasonTrbeScores(TribeScore []param);
    public delegate void DelegateUserSeasonData(UserSeasonStatData param);

    /// <summary>
    /// Shop chest offer: its price, the medal range, and the gold and card ranges of its contents.
    /// </summary>
    public class ChestDataRet
    {
        public int     id;
        public string  name;
        public int     price;
        public int     medals_min;
        public int     medals_max;
        public Contents contents;
        
        public class Contents
        {
            public int     gold_min;
            public int     gold_max;
            public int     cards_min;
            public int     cards_max;
        }
    }

    /// <summary>
    /// Reward payload for chest purchases and for season and rival rewards. type starts as bronze,
    /// and the coroutines overwrite it with chest.name when a chest is present. cards.string_ids
    /// are the rolled card kinds and user_cards are the new inventory entries.
    /// </summary>
    public class RewardDataRet
    {
        public int      gold;
        public ChestDataRet chest;
        public Cards    cards;
        public AddCardData []user_cards;
        public string   type      = "bronze";
        public string   error     = string.Empty;

        public class Cards
        {
            public int total;
            public int[] ids;
            public string[] string_ids;
        }
    }

    /// <summary>
    /// One season reward record. CheckSeasonReward treats claimed == 0 as unclaimed and hands the
    /// first such record to its callback.
    /// </summary>
    public class CheckSeasonRewardData
    {
        public int                      id;
        public int                      season_id;
        public int                      user_id;
        public int                      chest_id;
        public int                      user_medals;
        public int                      user_rank;
        public int                      claimed;
        public ChestDat                 chest;
        public GetSpecificLeaderboardData[]              leaders;
        public TribeScore               winTribe;

        public class ChestDat
        {
            public int id;
            public int type;
        }
    }


    /// <summary>
    /// Reply for game-end and rival rewards. medals is the amount that GameEndClaimReward turns
    /// positive or negative by the game's outcome, and chest_reward may be absent.
    /// </summary>
    public class GameEndData
    {
        public int      medals;
        public RewardDataRet chest_reward;
        public string   error = string.Empty;
    }

    /// <summary>
    /// A player's row on the season leaderboard; the single-player rank request returns the same
    /// shape.
    /// </summary>
    public class GetLeaderboardData
    {
        public int      id;
        public string   external_id;
        public string   name;
        public int      medals;
        public int      gold;
        public int      rank;
        public int      previous_season_medals;
        public int      previous_season_rank;
        public int      joined_current_seasson;
    }

    /// <summary>
    /// Season descriptor. start and end stay strings, and seconds_remaining is kept as sent.
    /// </summary>
    public class SeasonData
    {
        public int      id;
        public string   name;
        public string   start;
        public string   end;
        public int      seconds_remaining;
    }

    /// <summary>
    /// Minimal reply used by InventoryRemove, which succeeds only when status equals "ok"; the
    /// empty default makes a reply without status count as failure.
    /// </summary>
    public class GetGenericResponse
    {
        public string   status = string.Empty;
    }

    /// <summary>
    /// Sensor record. An id of -1 marks a record that came back without an id, and SensorsUpdate
    /// then skips setting the preferred device.
    /// </summary>
    public class SensorData
    {
        public int      id = -1;
        public string   name;
        public string   uidd;
        public string   mac_address;
    }

    /// <summary>
    /// Score of one tribe in one season, as returned by the tribe score endpoint.
    /// </summary>
    public class TribeScore
    {
        public int      season_id;
        public int      tribe_id;
        public int      score;
    }
    
    /// <summary>
    /// Per-season leaderboard row with its nested user; season_id and user_id default to -1 and
    /// season_name to empty when absent.
    /// </summary>
    public class GetSpecificLeaderboardData
    {
        public int      id;
        public int      rank;
        public int      wins;
        public int      losses;
        public int      medals;
        public GetLeaderboardData user;
        public int      season_id = -1;
        public int      user_id = -1;
        public string   season_name = string.Empty;
    }

    /// <summary>
    /// The user's record in a season. GetUserSeasonStatus and SetSeasonRival build a default
    /// instance for an empty reply, so rival_id and season_id of -1 also mean "nothing came back".
    /// </summary>
    public class UserSeasonStatData
    {
        public int                          id;
        public int                          user_id;
        public int                          wins;
        public int                          losses;
        public int                          season_id = -1;
        public int                          rival_id = -1;
        public string                           error = string.Empty;
    }

    /// <summary>
    /// Static entry points. Each starts the matching coroutine on dl, so they only work once a
    /// DataLogging component has run Awake. With dl null they return without calling doneCB, except
    /// the three wrappers below that report -1.
    /// </summary>
    public static void S_GetVersion(DataLogging.DelegateVersioning doneCB) { if (dl == null) return; dl.StartCoroutine(dl.GetVersion(doneCB)); }
    public static void S_InventoryRemove(int[] ucIds, GlobalConsts.DelegateInt doneCB) { if (dl == null) return; dl.StartCoroutine(dl.InventoryRemove(ucIds, doneCB)); }
    public static void S_GoldAdd(int val, GlobalConsts.DelegateInt doneCB = null) { if (dl == null) return; dl.StartCoroutine(dl.GoldAdd(val, doneCB)); }
    public static void S_MMRUpdate(int val, GlobalConsts.DelegateInt doneCB) { if (dl == null) return; dl.StartCoroutine(dl.MMRUpdate(val, doneCB)); }
    public static void S_RemoveAugment(int augId, GlobalConsts.DelegateInt doneCB = null) { if (dl == null) return; dl.StartCoroutine(dl.RemoveCardAugment(augId, doneCB)); }
    /// <summary>
    /// The AugmentStats argument is serialized into the request body by AddCardAugment.
    /// </summary>
    public static void S_AddAugment(int ucId, int uses, AugmentStats augId, GlobalConsts.DelegateInt doneCB) { if (dl == null) return; dl.StartCoroutine(dl.AddCardAugment(ucId, uses, augId, doneCB)); }

    public static void S_DoGetChestsInfo(DelegateChestDataRetArr doneCB) { if (dl == null) return; dl.StartCoroutine(dl.DoGetChestsInfo(doneCB)); }
    public static void S_TryBuyChest(int id, DelegateChestData doneCB) { if (dl == null) return; dl.StartCoroutine(dl.TryBuyChest(id, doneCB)); }
    public static void S_DoGetSeasonCurr(GlobalConsts.DelegateInt doneCB) { if (dl == null) return; dl.StartCoroutine(dl.GetSeasonCurr(doneCB)); }
    public static void S_DoGetSeasonSpecific(int id, DelegateSeasonData doneCB) { if (dl == null) return; dl.StartCoroutine(dl.GetSeasonSpecific(id, doneCB)); }
    public static void S_DoGetPlayerLeaderboardData(int pid, DelegateLBD doneCB = null) { if (dl == null) return; dl.StartCoroutine(dl.GetPlayerLeaderboardData(pid, doneCB)); }
    /// <summary>
    /// By default it asks for ten rows starting at position 1. GetLeaderboard turns a negative
    /// offset into 0 and a count of zero or less into 10.
    /// </summary>
    public static void S_DoGetLeaderboard(int offset = 1, int num = 10, DelegateLBDArr doneCB = null) { if (dl == null) return; dl.StartCoroutine(dl.GetLeaderboard(offset, num, doneCB)); }
    public static void S_CheckSeasonReward(DelegateSeasonRewardData doneCB = null) { if (dl == null) return; dl.StartCoroutine(dl.CheckSeasonReward(doneCB)); }
    public static void S_GameEndClaimReward(bool winGame, GlobalConsts.DelegateInt doneCB = null) { if (dl == null) return; dl.StartCoroutine(dl.GameEndClaimReward(winGame, doneCB)); }
    public static void S_ClaimReward(int rewardId, DelegateChestData doneCB = null) { if (dl == null) return; dl.StartCoroutine(dl.ClaimSeasonReward(rewardId, doneCB)); }
    public static void S_JoinCurrSeason(string userID, GlobalConsts.DelegateInt doneCB = null) { if (dl == null) return; dl.StartCoroutine(dl.JoinCurrSeason(userID, doneCB)); }

    public static void S_GetSeasonTribesScore(string seasonId = "", DelegateSeasonTrbeScores doneCB = null) { if (dl == null) return; dl.StartCoroutine(dl.GetSeasonTribesScore(seasonId, doneCB)); }
    public static void S_SetSeasonTribesScore(string tribeId, int score, GlobalConsts.DelegateInt doneCB = null) { if (dl == null) return; dl.StartCoroutine(dl.SetSeasonTribesScore(tribeId, score, doneCB)); }
    /// <summary>
    /// Takes num before startPos but forwards them as startPos then num, to match the coroutine's
    /// (seasonId, offset, num) order; passing them in declared order would request the wrong page.
    /// </summary>
    public static void S_GetSeasonGetSpecificLeaderboard(int seasonId, int num, int startPos, DelegateSLBDArr doneCB = null) { if (dl == null) return; dl.StartCoroutine(dl.GetSeasonGetSpecificLeaderboard(seasonId, startPos, num, doneCB)); }

    public static void S_GetUserSeasonStatus(DelegateUserSeasonData doneCB) { if (dl == null) return; dl.StartCoroutine(dl.GetUserSeasonStatus(doneCB)); }
    public static void S_SetSeasonRival(GlobalConsts.DelegateInt doneCB) { if (dl == null) return; dl.StartCoroutine(dl.SetSeasonRival(doneCB)); }
    public static void S_GetSeasonRivalReward(DelegateChestData doneCB) { if (dl == null) return; dl.StartCoroutine(dl.GetSeasonRivalReward(doneCB)); }


    /// <summary>
    /// Returns the backend user id as a string. It is "-1" when no component exists, or when no
    /// user has been loaded yet, since playerId starts at "-1".
    /// </summary>
    public static string GetPlayerId() 
    {
        if (dl == null) return "-1";
        return dl.playerId;
    }

    /// <summary>
    /// Maps an integer card id to its string id. It returns empty both when the map is not loaded
    /// and when the id is unknown, so callers cannot tell those cases apart.
    /// </summary>
    public static string GetStringIdFromCardIntId(int id)
    {
        if (cardIdMapper == null) return string.Empty;
        if (!cardIdMapper.ContainsKey(id)) return string.Empty;
        return cardIdMapper[id];
    }

    /// <summary>
    /// Reverse lookup used by AddCardToInventory. It trims surrounding whitespace from the input
    /// and returns -1 if the map is missing or the key is absent. Only the input is trimmed; keys
    /// stay exactly as the server sent them. The argument must not be null, since Trim is called on
    /// it.
    /// </summary>
    public static int GetIntIdFromCardStrId(string id)
    {
        if (cardStrIdMapper == null) return -1;
        id = id.Trim();
        if (!cardStrIdMapper.ContainsKey(id)) return -1;
        return cardStrIdMapper[id];
    }

    public static void S_GetRankMedalMap(GlobalConsts.DelegateInt cb) { if (dl == null) return; dl.StartCoroutine(dl.GetRankMedalMap(cb)); }

    /// <summary>
    /// With doInitPmd false the call only checks that the user exists: the callback still gets 0 or
    /// 1, but playerId and PlayerMetaData stay unchanged.
    /// </summary>
    public static void S_InitPlayerData(string externalId, GlobalConsts.DelegateInt cb, bool doInitPmd = true) { if (dl == null) return; dl.StartCoroutine(dl.InitPlayerData(externalId, cb, doInitPmd)); }
    /// <summary>
    /// Unlike the other wrappers, the coroutine it starts does not check
    /// GlobalConsts.doShiftLogging.
    /// </summary>
    public static void S_GetAllBackendCardData(DelegateBackendCardData cb) { if (dl == null) return; dl.StartCoroutine(dl.GetAllBackendCardData(cb)); }
    public static void S_InitCardIdMapper(GlobalConsts.DelegateInt cb) { if (dl == null) return; dl.StartCoroutine(dl.GetCardIdMap(cb)); }
	/// <summary>
	/// Two overloads. The first loads the local player's decks into PlayerMetaData and reports a
	/// status code; the second fetches any player's decks and passes the array to the callback.
	/// </summary>
	public static void S_GetDecks(GlobalConsts.DelegateInt cb) { if(dl == null) return; dl.StartCoroutine(dl.GetDecks(cb)); }
	public static void S_GetDecks(int playerId, DelegateDecksData cb) { if(dl == null) return; dl.StartCoroutine(dl.GetDecks(playerId,cb)); }
	public static void S_GetInventory(GlobalConsts.DelegateInt cb = null) { if(dl == null) return; dl.StartCoroutine(dl.GetInventory(cb)); }
	/// <summary>
	/// Takes card string ids, which the coroutine converts through cardStrIdMapper.
	/// S_InitCardIdMapper must have completed first, or every id is dropped.
	/// </summary>
	public static void S_AddCardToInventory( string [] cardIdArr, GlobalConsts.DelegateInt cb) { if(dl == null) return; dl.StartCoroutine(dl.AddCardToInventory(cardIdArr, cb)); }
    public static void S_CreateUser( string externalId,  string platform, string uname, string email, GlobalConsts.DelegateInt cb) { if(dl == null) return; dl.StartCoroutine(dl.CreateUser(externalId, platform, uname, email, cb)); }
    public static void S_CreateDeck(int[] deckCards, GlobalConsts.DelegateInt cb) { if(dl == null) return; dl.StartCoroutine(dl.CreateDeck(deckCards, cb)); }
    public static void S_UpdateDeck(int deckId, int [] deckCards, GlobalConsts.DelegateInt cb = null) { if(dl == null) return; dl.StartCoroutine(dl.UpdateDeckCards(deckId, deckCards, cb)); }
    public static void S_UpdateDeckStat(int deckId, int wins, int losses, int tribeId, GlobalConsts.DelegateInt cb = null) { if(dl == null) return; dl.StartCoroutine(dl.UpdateDeckStat(deckId, wins, losses, tribeId, cb)); }

    public static void S_TermsUpdateOK(GlobalConsts.DelegateInt cb) { if(dl == null) return; dl.StartCoroutine(dl.TermsUpdateOK(cb)); }

    public static void S_SetEmail(string email, GlobalConsts.DelegateInt cb) { if(dl == null) return; dl.StartCoroutine(dl.SetEmail(email, cb)); }
    public static void S_SetUsername(string val, GlobalConsts.DelegateInt cb) { if(dl == null) return; dl.StartCoroutine(dl.SetUsername(val,cb)); }
    public static void S_GetExternId(string em, string pass, GlobalConsts.DelegateStr cb) { if(dl == null) return; dl.StartCoroutine(dl.GetExternId(em, pass, cb)); }
    public static void S_ResendPasscode(string em, GlobalConsts.DelegateStr cb) { if(dl == null) return; dl.StartCoroutine(dl.ResendPasscode(em,cb)); }
    public static void S_SensorsGet(GlobalConsts.DelegateInt cb) { if(dl == null) return; dl.StartCoroutine(dl.SensorsGet(cb)); }
    public static void S_SensorsAdd(string ad, string name, GlobalConsts.DelegateInt cb = null) { if(dl == null) return; dl.StartCoroutine(dl.SensorsAdd(ad,name,cb)); }
    public static void S_SensorsUpdate(SensorData sd, GlobalConsts.DelegateInt cb = null) { if(dl == null) return; dl.StartCoroutine(dl.SensorsUpdate(sd,cb)); }
    public static void S_SensorsRemove(SensorData sd, GlobalConsts.DelegateInt cb = null) { if(dl == null) return; dl.StartCoroutine(dl.SensorsRemove(sd,cb)); }
    /// <summary>
    /// This wrapper and the two school wrappers below report -1 to cb at once when there is no
    /// component, instead of returning silently.
    /// </summary>
    public static void S_GetNewAuthHeader(GlobalConsts.DelegateInt cb) { if(dl == null) { if (cb!= null) cb.Invoke(-1);return ; } dl.StartCoroutine(dl.GetNewAuthHeader(cb)); }

    public static void S_GetSchoolSensorsList(GlobalConsts.DelegateInt cb) { if(dl == null) { if (cb!= null) cb.Invoke(-1);return ; } dl.StartCoroutine(dl.GetSchoolSensorsList(cb)); }
    public static void S_RegisterSchoolTablet(int uid, int sid, GlobalConsts.DelegateInt cb = null) { if(dl == null) { if (cb!= null) cb.Invoke(-1);return ; } dl.StartCoroutine(dl.RegisterSchoolTablet(uid, sid, cb)); }


    /// <summary>
    /// InitPlayerData (when asked to initialise) and CreateUser set both fields together. playerId
    /// is what most requests send as user_id or append to URLs, so calls made before then send -1.
    /// </summary>
    protected string playerExternId;
    protected string playerId = "-1";

    /// <summary>
    /// Keeps one instance: the first component to wake becomes dl, and later ones destroy
    /// themselves. Destroy(this) removes only the component, not its GameObject. Nothing in this
    /// class clears dl.
    /// </summary>
    private void Awake() 
    {
        if (dl == null)
        {
            dl = this;
        }
        else
        {
            GameObject.Destroy(this);
        }
    }
	// Use this for initialization
	void Start () 
    {

    }
	
	// Update is called once per frame
	void Update () 
    {
	
	}

    /// <summary>
    /// Headers for GET requests: only Authorization, built as "Token " plus the current
    /// c_authHeader. A token refreshed by GetNewAuthHeader therefore applies to every header built
    /// afterwards.
    /// </summary>
    protected Dictionary<string, string>  GetAuthHeader()
    {
        Dictionary<string,string> header = new Dictionary<string, string>();
        header["Authorization"] = "Token " + c_authHeader;
        return header;
    }

    /// <summary>
    /// Adds a JSON content type for the coroutines that send hand-built JSON bodies.
    /// </summary>
    protected Dictionary<string, string>  GetAuthHeaderJSON()
    {
        Dictionary<string,string> header = GetAuthHeader();
        header["Content-Type"] = "application/json";
        return header;
    }

    /// <summary>
    /// The same token string, for the POST paths that start from WWWForm.headers and only need to
    /// add Authorization.
    /// </summary>
    protected string GetAuthHeaderString()
    {
        return "Token " + c_authHeader;
    }

    /// <summary>
    /// Fetches the local player's owned cards and hands them to PlayerMetaData.InitInventory. cb
    /// gets -1 on a network error and 0 otherwise. If the body is empty or does not parse, cb still
    /// gets 0 and the inventory is left as it was.
    /// </summary>
    protected IEnumerator GetInventory(GlobalConsts.DelegateInt cb)
    {
        if (!GlobalConsts.doShiftLogging)
            yield break;

        // Time.time is appended so that requests made at different moments use different URLs, and
        // a cached reply is not reused.
        string weburl = c_urlGetInventory + playerId + "&cachekiller=" + Time.time;

        // A WWW with null post data issues a GET. The constructor starts the request, and yield
        // return w resumes the coroutine when it finishes.
        WWW w = new WWW(weburl, null, GetAuthHeader());
        yield return w;
        if (!string.IsNullOrEmpty(w.error))
        {
            Debug.Log("FAIL");
            Debug.Log(w.error);
            
            if (cb != null)
                cb.Invoke(-1);
        }
        else
        {
           
            if (Debug.isDebugBuild)
                Debug.Log(w.text);

            // Empty or whitespace-only bodies are skipped rather than parsed; the cast with as
            // leaves cards null if the result is not an array of this type.
            GetInventoryCardData []cards = null;
            if (!string.IsNullOrEmpty(w.text.Trim()))
            {
                cards = FullSerializerInterface.Deserialize(typeof(GetInventoryCardData[]), w.text) as GetInventoryCardData [];
            }

            if (cards != null)
            {
                PlayerMetaData.InitInventory(cards);
            }

            
            if (cb != null)
                cb.Invoke(0);

        }
    }
	/// <summary>
	/// Adds cards by string id. Each id becomes the backend integer id, and ids missing from
	/// cardStrIdMapper (-1) are skipped. For example, input ["x","y"] with x mapped to 12 and y
	/// unknown sends one card_ids[]=12 and logs "[12]". cardIdString is only for the debug log; the
	/// form fields are what the server receives.
	/// </summary>
	protected IEnumerator AddCardToInventory(string [] cardIdArr, GlobalConsts.DelegateInt cb)
	{
        if (!GlobalConsts.doShiftLogging)
            yield break;

		string weburl = c_urlAddCardToInventory;
		string cardIdString = "[";

        bool first = true;

        WWWForm form = new WWWForm();

        for (int i = 0; i < cardIdArr.Length; i++)
        {
            int temp = GetIntIdFromCardStrId(cardIdArr[i]);
            if (temp < 0)
                continue;

            if (first)
            {
                cardIdString += temp.ToString();
            }
            else
            {
                cardIdString += "," + temp.ToString();
            }

            if (first)
                first = false;

            // Repeated card_ids[] fields carry the list as a form array, one field per kept id.
            form.AddField("card_ids[]", temp);
        }


		cardIdString += "]";

        if (Debug.isDebugBuild)
            Debug.Log(cardIdString);
         
		form.AddField("user_id", playerId);


        // form.headers supplies the form's content type. Authorization is added to that dictionary
        // before the request is created, so both headers are sent.
        Dictionary<string, string> header = form.headers;

        header["Authorization"] = GetAuthHeaderString();
       
        WWW w = new WWW(weburl, form.data, header);
        yield return w;

        if (!string.IsNullOrEmpty(w.error))
        {
            Debug.Log("FAIL");
            Debug.Log(w.error);
            if (cb != null)
                cb.Invoke(-1);
        }
        else
        {
          
            if (Debug.isDebugBuild)
                Debug.Log(w.text);

            AddCardData [] arr = null;

            if (!string.IsNullOrEmpty(w.text.Trim()))
            {
                arr = FullSerializerInterface.Deserialize(typeof(AddCardData[]), w.text) as AddCardData[];
            }

            // The new user-card records are added locally only when the reply parsed; cb still
            // gets 0 when it did not.
            if (arr != null)
            {
                PlayerMetaData.AddCardToInventory(arr);
            }

            if (cb != null)
                cb.Invoke(0);

        }
	}

    /// <summary>
    /// Loads the local player's decks and keeps only the first one, in PlayerMetaData. cb gets 0
    /// when the first deck has cards, 2 when it exists but is empty, 1 when no deck came back, and
    /// -1 on a network error.
    /// </summary>
    protected IEnumerator GetDecks(GlobalConsts.DelegateInt cb)
    {
        if (!GlobalConsts.doShiftLogging)
            yield break;

        string weburl = c_urlGetDeck + playerId + "&cachekiller=" + Time.time;

        WWW w = new WWW(weburl, null, GetAuthHeader());
        yield return w;
        if (!string.IsNullOrEmpty(w.error))
        {
            Debug.Log("FAIL");
            Debug.Log(w.error);
            if (cb != null)
                cb.Invoke(-1);
        }
        else
        {
           
            if (Debug.isDebugBuild)
                Debug.Log(w.text);

            DeckData []decks = null;

            if (!string.IsNullOrEmpty(w.text.Trim()))
            {
                decks = FullSerializerInterface.Deserialize(typeof(DeckData[]), w.text) as DeckData[];
            }

            if (decks != null && decks.Length > 0)
            {
                PlayerMetaData.InitDeckData(decks[0]);
                if (decks[0].user_deck_cards.Length > 0)
                {
                    if (cb != null)
                        cb.Invoke(0);
                }
                else
                {
                    if (cb != null)
                        cb.Invoke(2);
                }
            }
            else
            {
                cb.Invoke(1);
            }
        }
    }

    /// <summary>
    /// Fetches the decks of any player. The parameter hides the playerId field, so the URL uses the
    /// argument, not the local user. The callback gets null on a network error and an empty array
    /// when the body is empty or does not parse, so a non-null result means the server replied.
    /// </summary>
    protected IEnumerator GetDecks(int playerId, DataLogging.DelegateDecksData cb)
    {
        if (!GlobalConsts.doShiftLogging)
            yield break;

        string weburl = c_urlGetDeck + playerId + "&cachekiller=" + Time.time;

        WWW w = new WWW(weburl, null, GetAuthHeader());
        yield return w;
        if (!string.IsNullOrEmpty(w.error))
        {
            Debug.Log("FAIL");
            Debug.Log(w.error);
            if (cb != null)
                cb.Invoke(null);
        }
        else
        {
            if (Debug.isDebugBuild)
                Debug.Log(w.text);

            DeckData[] decks = null;

            if (!string.IsNullOrEmpty(w.text.Trim()))
            {
                decks = FullSerializerInterface.Deserialize(typeof(DeckData[]), w.text) as DeckData[];
            }

            if(cb != null)
            {
                if (decks != null)
                {
                    cb.Invoke(decks);
                }
                else
                {
                    cb.Invoke(new DeckData[0]);
                }
            }
        }
    }

    /// <summary>
    /// Creates a deck for the local player from user-card ids (inventory entry ids, not card kind
    /// ids), sent as repeated user_card_ids[] fields. The reply is only logged, and cb gets 0, or
    /// -1 on a network error. The new deck is not stored locally; PlayerMetaData only learns of it
    /// through a later GetDecks.
    /// </summary>
    protected IEnumerator CreateDeck(int [] cardIdArr, GlobalConsts.DelegateInt cb)
    {
        if (!GlobalConsts.doShiftLogging)
            yield break;

        string weburl = c_urlCreateDeck;
        string cardIdString = "[";

        bool first = true;

        WWWForm form = new WWWForm();

        for (int i = 0; i < cardIdArr.Length; i++)
        {
            if (first)
            {
                cardIdString += cardIdArr[i].ToString();
            }
            else
            {
                cardIdString += "," + cardIdArr[i].ToString();
            }

            if (first)
                first = false;

            form.AddField("user_card_ids[]", cardIdArr[i]);
        }

        cardIdString += "]";

        if (Debug.isDebugBuild)
            Debug.Log(cardIdString);

        form.AddField("user_id", playerId);


        Dictionary<string, string> header = form.headers;

        header["Authorization"] = GetAuthHeaderString();

        WWW w = new WWW(weburl, form.data, header);
        yield return w;

        if (!string.IsNullOrEmpty(w.error))
        {
            Debug.Log("FAIL");
            Debug.Log(w.error);
            if (cb != null)
                cb.Invoke(-1);
        }
        else
        {
          
            if (Debug.isDebugBuild)
                Debug.Log(w.text);

            if (cb != null)
                cb.Invoke(0);
        }
    }

    /// <summary>
    /// Posts a deck's record as JSON built with string.Format. For deckId 7, wins 3, losses 2 and
    /// tribeId 1 the body is {"deck_id":7, "wins":3, "loses":2,"tribe":"1","name":"New Deck"}.
    /// tribe is quoted as a string, and every call also sends the fixed name New Deck.
    /// </summary>
    protected IEnumerator UpdateDeckStat(int deckId, int wins, int losses, int tribeId, GlobalConsts.DelegateInt cb)
    {
        if (!GlobalConsts.doShiftLogging)
            yield break;

        string weburl = c_urlUpdateDeck;

        string json = "{" + string.Format("\"deck_id\":{0}, \"wins\":{1}, \"loses\":{2},\"tribe\":\"{3}\",\"name\":\"New Deck\"", (deckId).ToString(), wins, losses, tribeId) + "}";

        if (Debug.isDebugBuild)
            Debug.Log("JSON " + json);

        // Encoding.ASCII turns any non-ASCII character into '?'; only numbers and fixed text are
        // formatted into this body.
        WWW w = new WWW(weburl, System.Text.Encoding.ASCII.GetBytes(json), GetAuthHeaderJSON());

        yield return w;

        if (!string.IsNullOrEmpty(w.error))
        {
            Debug.Log("FAIL");
            Debug.Log(w.error);

            Debug.Log(w.text);
            
            if (cb != null)
                cb.Invoke(-1);
        }
        else
        {
            if (Debug.isDebugBuild)
                Debug.Log(w.text);

            if (cb != null)
                cb.Invoke(0);
        }
    }

    /// <summary>
    /// Replaces the card list of an existing deck. It uses the same form array as CreateDeck but is
    /// keyed by deck_id instead of user_id, and nothing is updated locally.
    /// </summary>
    protected IEnumerator UpdateDeckCards(int deckId, int [] cardIdArr, GlobalConsts.DelegateInt cb)
    {
        if (!GlobalConsts.doShiftLogging)
            yield break;

        string weburl = c_urlUpdateDeckCards;
        string cardIdString = "[";

        bool first = true;

        WWWForm form = new WWWForm();

        for (int i = 0; i < cardIdArr.Length; i++)
        {
            if (first)
            {
                cardIdString += cardIdArr[i].ToString();
            }
            else
            {
                cardIdString += "," + cardIdArr[i].ToString();
            }

            if (first)
                first = false;

            form.AddField("user_card_ids[]", cardIdArr[i]);
        }

        cardIdString += "]";

        if (Debug.isDebugBuild)
            Debug.Log(cardIdString);

        form.AddField("deck_id", deckId);

        Dictionary<string, string> header = form.headers;

        header["Authorization"] = GetAuthHeaderString();
       
        WWW w = new WWW(weburl, form.data, header);
        yield return w;

        if (!string.IsNullOrEmpty(w.error))
        {
            Debug.Log("FAIL");
            Debug.Log(w.error);

            if (cb != null)
                cb.Invoke(-1);
        }
        else
        {
           
            if (Debug.isDebugBuild)
                Debug.Log(w.text);

            if (cb != null)
                cb.Invoke(0);
        }
    }

    /// <summary>
    /// Downloads the full card catalogue and hands it to cb. It has no doShiftLogging check, so it
    /// runs even when the other requests are switched off. cb gets null on a network error and also
    /// when the body is empty or does not parse.
    /// </summary>
    protected IEnumerator GetAllBackendCardData(DelegateBackendCardData cb)
    {
        string weburl = c_urlGetAllCards + "?cachekiller=" + Time.time;

        WWW w = new WWW(weburl, null, GetAuthHeader());
        yield return w;

        if (!string.IsNullOrEmpty(w.error))
        {
            Debug.Log("FAIL");
            Debug.Log(w.error);
            
            if (cb != null)
                cb.Invoke(null);
        }
        else
        {
            
            if (Debug.isDebugBuild)
                Debug.Log(w.text);

            GetBackendCardData []arr = null;

            if (!string.IsNullOrEmpty(w.text.Trim()))
            {
                arr = FullSerializerInterface.Deserialize(typeof(GetBackendCardData[]), w.text) as GetBackendCardData[];
            }

            if (cb != null)
                cb.Invoke(arr);

        }

    
    }

    /// <summary>
    /// Loads the card id map into the two static dictionaries. Each entry writes both directions,
    /// so a repeated id or string id keeps its last value. Old entries are never cleared, so a
    /// reload only adds or overwrites. cb gets 0 even when the reply is empty, which leaves the
    /// maps empty but non-null.
    /// </summary>
    protected IEnumerator GetCardIdMap(GlobalConsts.DelegateInt cb)
	{
        if (!GlobalConsts.doShiftLogging)
            yield break;

        string weburl = c_urlGetCardMap + "?cachekiller=" + Time.time;

		WWW w = new WWW(weburl, null, GetAuthHeader());
		yield return w;
		if(!string.IsNullOrEmpty(w.error))
		{
			Debug.Log ("FAIL");
			Debug.Log(w.error);
            if (cb != null)
                cb.Invoke(-1);
		}
		else
		{
          
            if (Debug.isDebugBuild)
                Debug.Log(w.text);

			// The maps are created before parsing, so after any successful reply
			// GetStringIdFromCardIntId and GetIntIdFromCardStrId see non-null dictionaries.
			if(cardIdMapper == null)
			{
				cardIdMapper = new Dictionary<int, string>();
			}

            if(cardStrIdMapper == null)
            {
                cardStrIdMapper = new Dictionary<string, int>();
            }

            GetCardMapData []arr = null;

            if (!string.IsNullOrEmpty(w.text.Trim()))
            {
                arr = FullSerializerInterface.Deserialize(typeof(GetCardMapData[]), w.text) as GetCardMapData[];
            }
            
			if(arr != null)
			{
				for(int i = 0; i < arr.Length; i++)
				{
					cardIdMapper[arr[i].id] = arr[i].string_id;
                    cardStrIdMapper[arr[i].string_id] = arr[i].id;
				}
			}

            if (cb != null)
				cb.Invoke(0);
		}
	}

    /// <summary>
    /// Looks a user up by external id. cb gets 0 when the reply parses and its error field is
    /// empty. It gets 1 on a network failure, on an empty or unparseable reply, or when the server
    /// sends an error message. Only with doInitPMD true does success store playerId and
    /// playerExternId and initialise PlayerMetaData.
    /// </summary>
    protected IEnumerator InitPlayerData(string externalId, GlobalConsts.DelegateInt cb, bool doInitPMD = true)
	{
        if (!GlobalConsts.doShiftLogging)
            yield break;

        // The external id is escaped because it goes into the query string.
        string escId = WWW.EscapeURL(externalId);

        string weburl = c_urlGetUserData + escId + "&cachekiller=" + Time.time;

        WWW w = new WWW(weburl, null, GetAuthHeader());
        yield return w;
        if(!string.IsNullOrEmpty(w.error))
		{
			Debug.Log ("FAIL");
			Debug.Log(w.error);
            if (cb != null)
                cb.Invoke(1);
		}
		else
		{
            if (Debug.isDebugBuild)
            {
                Debug.Log("InitPlayerData");
                Debug.Log(w.text);
            }

			// Makes sure the int-to-string map exists even if the card map has not been loaded;
			// the reverse map is not created here.
			if(cardIdMapper == null)
			{
				cardIdMapper = new Dictionary<int, string>();
			}

            GetUserData dat = null;

            if (!string.IsNullOrEmpty(w.text.Trim()))
            {
                dat = FullSerializerInterface.Deserialize(typeof(GetUserData), w.text) as GetUserData;
            }

			// dat.error defaults to empty, so only a reply that sets error takes the failure
			// branch.
			if(dat != null && string.IsNullOrEmpty(dat.error))
			{
                if (Debug.isDebugBuild)
                    Debug.Log("InitPlayerData  data valid");

                if (doInitPMD)
                {
                    this.playerId = dat.id.ToString();
                    this.playerExternId = externalId;
                    PlayerMetaData.InitPMD(dat);
                }

                if (cb != null)
                    cb.Invoke(0);
            }
            else
            {
                if (cb != null)
                    cb.Invoke(1);
                yield break;
            }

            
		}
	}

    /// <summary>
    /// Registers a new user with external id, platform type and name, plus email only when one is
    /// given. On success the reply is read as the new user record and stored the way InitPlayerData
    /// stores it with doInitPMD true. cb gets 0, or -1 on a network error.
    /// </summary>
    protected IEnumerator CreateUser(string externalId, string platform, string uname, string email, GlobalConsts.DelegateInt cb = null)
	{
        if (!GlobalConsts.doShiftLogging)
            yield break;

        string escId = WWW.EscapeURL(externalId);
		string weburl = c_urlCreateUser;

        WWWForm form = new WWWForm();
        form.AddField("external_id", externalId);
        form.AddField("type", platform);
        form.AddField("name", uname);
        if(!string.IsNullOrEmpty(email))
            form.AddField("email", email);

        Dictionary<string, string> header = form.headers;

        header["Authorization"] = GetAuthHeaderString();

        WWW w = new WWW(weburl, form.data, header);
        yield return w;

        if(!string.IsNullOrEmpty(w.error))
		{
			Debug.Log ("FAIL " + externalId + " " + platform + " " + uname + " " + email);
			Debug.Log(w.error);
            Debug.Log(w.text);
            if (cb != null)
                cb.Invoke(-1);
		}
		else
		{
            if (Debug.isDebugBuild)
            {
                Debug.Log("CreateUser " + externalId + " " + platform);
                Debug.Log(w.text);
            }

			if(cardIdMapper == null)
			{
				cardIdMapper = new Dictionary<int, string>();
			}

            GetUserData dat = null;

            if (!string.IsNullOrEmpty(w.text.Trim()))
            {
                dat = FullSerializerInterface.Deserialize(typeof(GetUserData), w.text) as GetUserData;
            }

            this.playerId = dat.id.ToString();
            this.playerExternId = externalId;
            PlayerMetaData.InitPMD(dat);

            if (cb != null)
                cb.Invoke(0);
        }
	}

    /// <summary>
    /// Fetches the rank-to-medal table. The WWWForm only supplies a header dictionary: the data
    /// argument is null, so the request goes out as a GET with Authorization added. The parsed
    /// array, which may be null, is passed to LeaderboardRankDataManager.UpdateCreateRankData, and
    /// then cb gets 0.
    /// </summary>
    protected IEnumerator GetRankMedalMap(GlobalConsts.DelegateInt cb)
	{
        if (!GlobalConsts.doShiftLogging)
            yield break;

        string weburl = c_urlGetRankMedalMap;

        WWWForm form = new WWWForm();
        form.AddField("temp", "test");
        

        Dictionary<string, string> header = form.headers;

        header["Authorization"] = GetAuthHeaderString();

        WWW w = new WWW(weburl, null, header);
        yield return w;

        if(!string.IsNullOrEmpty(w.error))
		{
			Debug.Log ("FAIL");
			Debug.Log(w.error);
			Debug.Log(w.text);
            if (cb != null)
                cb.Invoke(-1);
		}
		else
		{
            if (Debug.isDebugBuild)
            {
                Debug.Log(w.text);
            }

            LeaderboardRankData[] arr = null;

            if (!string.IsNullOrEmpty(w.text.Trim()))
            {
                arr = FullSerializerInterface.Deserialize(typeof(LeaderboardRankData[]), w.text) as LeaderboardRankData[];
            }

            LeaderboardRankDataManager.UpdateCreateRankData(arr, false);

            if (cb != null)
                cb.Invoke(0);
        }
	}

    /// <summary>
    /// Claims one season reward for the local player. With a cards block in the reply, the chest
    /// type is chest.name, or bronze when no chest is given. That chest gets the rolled card string
    /// ids and gold, and the new cards and gold are added to PlayerMetaData. doneCB gets the chest,
    /// or null on a network error or when no cards block came back.
    /// </summary>
    protected IEnumerator ClaimSeasonReward(int rewardId, DelegateChestData doneCB)
    {
        if (!GlobalConsts.doShiftLogging)
            yield break;

        string weburl = c_urlClaimSeasonReward;

        WWWForm form = new WWWForm();
        form.AddField("user_id", playerId);
        form.AddField("reward_id", rewardId);

        Dictionary<string, string> header = form.headers;

        header["Authorization"] = GetAuthHeaderString();

        WWW w = new WWW(weburl, form.data, header);
        yield return w;

        if (Debug.isDebugBuild)
            Debug.Log(weburl + " user_id, reward_id " + playerId + ", " + rewardId);

        CotSChestData chest = null;

        if (!string.IsNullOrEmpty(w.error))
        {
            if (Debug.isDebugBuild)
            {
                Debug.Log("FAIL");
                Debug.LogError(w.error);
            }
        
            Debug.LogError(w.text);
            Debug.LogError(w.error);
            
            // The server's error text is also shown in the in-game debug panel.
            DebugPlayerUI.AddSystemText(w.text);
        }
        else
        {
            if (Debug.isDebugBuild)
                Debug.Log(w.text);

            if (!string.IsNullOrEmpty(w.text.Trim()))
            {
                RewardDataRet ret = FullSerializerInterface.Deserialize(typeof(RewardDataRet), w.text) as RewardDataRet;
                if (ret != null && ret.cards != null)
                {
                    if (ret.chest == null) ret.type = "bronze"; else ret.type = ret.chest.name;
                    chest = CotSChestData.GetChest(ret.type);
                    chest.SetRolledCards(ret.cards.string_ids);
                    chest.SetRolledGold(ret.gold);
                    PlayerMetaData.AddCardToInventory(ret.user_cards);
                    PlayerMetaData.AddPlayerGold(ret.gold);
                }
            }
        }

        if (doneCB != null)
            doneCB(chest);
    }


    /// <summary>
    /// Asks for the local player's season rewards and reports the first one with claimed == 0. When
    /// doneCB is set it is called exactly once: with that record, or with null on a network error,
    /// on an empty or unparseable reply, or when every record is already claimed.
    /// </summary>
    protected IEnumerator CheckSeasonReward(DelegateSeasonRewardData doneCB)
    {
        if (!GlobalConsts.doShiftLogging)
            yield break;

        string weburl = c_urlCheckSeasonReward + playerId + "&cachekiller=" + Time.time;

        WWW w = new WWW(weburl, null, GetAuthHeader());
        yield return w;

        if (!string.IsNullOrEmpty(w.error))
        {
            if (Debug.isDebugBuild)
            {
                Debug.Log("FAIL");
                Debug.LogError(w.error);
            }

            Debug.LogError(w.text);
            Debug.LogError(w.error);
            
            DebugPlayerUI.AddSystemText(w.text);

            if (doneCB != null)
                doneCB(null);
            yield break;
        }
        else
        {
            if (Debug.isDebugBuild)
                Debug.Log(w.text);

            if (!string.IsNullOrEmpty(w.text.Trim()))
            {

                CheckSeasonRewardData []ret = FullSerializerInterface.Deserialize(typeof(CheckSeasonRewardData[]), w.text) as CheckSeasonRewardData [];
                if (ret != null)
                {
                    if (doneCB != null)
                    {
                        for(int i = 0; i < ret.Length; i++)
                        {
                            if (ret[i] != null && ret[i].claimed == 0)
                            {
                                doneCB(ret[i]);
                                // Stops after the first match, so the null report at the end is
                                // not sent as well.
                                yield break;
                            }
                        }
                    }
                }
            }

            
        }


        if (doneCB != null)
            doneCB(null);
    }

    /// <summary>
    /// Reports a finished game. On failure doneCB gets 1 for a win and -1 for a loss, so the caller
    /// still knows the outcome; on success it gets 0. A parsed reply sets the chest shown by the
    /// win scene (null when there is no cards block) and the medal animation delta, then posts that
    /// delta as the tribe score.
    /// </summary>
    protected IEnumerator GameEndClaimReward(bool winGame, GlobalConsts.DelegateInt doneCB)
    {
        if (!GlobalConsts.doShiftLogging)
            yield break;

        string weburl = c_urlGameEndReward;

        WWWForm form = new WWWForm();
        form.AddField("user_id", playerId);
        if(winGame)
            form.AddField("win", 1);
        else
            form.AddField("win", 0);

        Dictionary<string, string> header = form.headers;

        header["Authorization"] = GetAuthHeaderString();

        WWW w = new WWW(weburl, form.data, header);
        
        if (Debug.isDebugBuild)
            Debug.Log("weburl " + weburl);
        
        yield return w;

        CotSChestData chest = null;

        int failInt = winGame ? 1 : -1;

        if (!string.IsNullOrEmpty(w.error))
        {
            if (Debug.isDebugBuild)
            {
                Debug.Log("FAIL");
                Debug.LogError(w.error);
            }
            
            
            Debug.LogError(w.text);
            Debug.LogError(w.error);

            DebugPlayerUI.AddSystemText(w.text);

            if (doneCB != null)
                doneCB.Invoke(failInt);
        }
        else
        {
            if (Debug.isDebugBuild)
                Debug.Log(w.text);

            if (!string.IsNullOrEmpty(w.text.Trim()))
            {
                GameEndData ret = FullSerializerInterface.Deserialize(typeof(GameEndData), w.text) as GameEndData;
                if (ret != null)
                {
                    if (ret.chest_reward != null && ret.chest_reward.cards != null)
                    {
                        if (ret.chest_reward.chest == null) ret.chest_reward.type = "bronze"; else ret.chest_reward.type = ret.chest_reward.chest.name;
                        chest = CotSChestData.GetChest(ret.chest_reward.type);
                        chest.SetRolledCards(ret.chest_reward.cards.string_ids);
                        chest.SetRolledGold(ret.chest_reward.gold);
                        PlayerMetaData.AddCardToInventory(ret.chest_reward.user_cards);
                        PlayerMetaData.AddPlayerGold(ret.chest_reward.gold);
                    }

                    // Set even when chest is null, so a reply without a reward clears any chest
                    // left from an earlier game.
                    CotSWinChestSceneController.s_unlockedChest = chest;

                    // The reply's medals take a sign here: 15 becomes +15 after a win and -15
                    // after a loss.
                    if (winGame)
                        CotSMedalcountAnim.s_addPoints = ret.medals;
                    else
                        CotSMedalcountAnim.s_addPoints = -ret.medals;

                    // The tribe id is the current avatar id plus one, so avatar 0 posts tribe "1"
                    // with the signed medal change. This starts another request and does not wait
                    // for it.
                    DataLogging.S_SetSeasonTribesScore((PlayerMetaData.GetCurrAvatarId() + 1).ToString(), CotSMedalcountAnim.s_addPoints);
                }
            }

            if(doneCB != null)
                doneCB.Invoke(0);
        }
    }

    /// <summary>
    /// Fetches one player's season rank; the parameter hides the playerId field. doneCB gets the
    /// parsed row, or null on failure or an empty reply.
    /// </summary>
    protected IEnumerator GetPlayerLeaderboardData(int playerId, DelegateLBD doneCB)
    {
        if (!GlobalConsts.doShiftLogging)
            yield break;

        string weburl = c_urlSeasonUserRank + playerId + "&cachekiller=" + Time.time;

        WWW w = new WWW(weburl, null, GetAuthHeader());

        yield return w;

        GetLeaderboardData ret = null;

        if (!string.IsNullOrEmpty(w.error))
        {
            if (Debug.isDebugBuild)
            {
                Debug.Log ("FAIL");
                Debug.LogError(w.error);
            }

            Debug.LogError(w.text);
            Debug.LogError(w.error);

            DebugPlayerUI.AddSystemText(w.text);
        }
        else
        {
            if (Debug.isDebugBuild)
                Debug.Log(w.text);

            if (!string.IsNullOrEmpty(w.text.Trim()))
            {
                ret = FullSerializerInterface.Deserialize(typeof(GetLeaderboardData), w.text) as GetLeaderboardData;
            }

        }

        if (doneCB != null)
            doneCB.Invoke(ret);
    }

    /// <summary>
    /// Fetches a page of the current season leaderboard. An offset below 0 becomes 0 and a count of
    /// zero or less becomes 10, so (-3, 0) requests start_position=0 and num=10. DateTime ticks
    /// make each URL distinct. doneCB gets the rows, or null on failure or an empty reply.
    /// </summary>
    protected IEnumerator GetLeaderboard(int offset, int num, DelegateLBDArr doneCB)
    {
        if (!GlobalConsts.doShiftLogging)
            yield break;

        if (offset < 0)
            offset = 0;

        if (num <= 0)
            num = 10;

        string weburl = "https://cardgame.example/api/season/leaderboard?start_position=" + offset + "&num=" + num + "&cacheKiller=" + System.DateTime.Now.Ticks;

        if (Debug.isDebugBuild)
            Debug.Log("weburl " + weburl);
        
        WWW w = new WWW(weburl, null, GetAuthHeader());

        yield return w;

        GetLeaderboardData [] data = null;

        if (!string.IsNullOrEmpty(w.error))
        {
            if (Debug.isDebugBuild)
            {
                Debug.Log ("FAIL " + offset + " " + num);
                Debug.LogError(w.error);
            }

            Debug.LogError(w.text);
            Debug.LogError(w.error);

            DebugPlayerUI.AddSystemText(w.text);
        }
        else
        {
            if (Debug.isDebugBuild)
                Debug.Log(w.text);

            if (!string.IsNullOrEmpty(w.text.Trim()))
            {
                data = FullSerializerInterface.Deserialize(typeof(GetLeaderboardData[]), w.text) as GetLeaderboardData[];
            }

        }

        if (doneCB != null)
            doneCB.Invoke(data);
    }


    /// <summary>
    /// Loads the current season and passes it to Leaderboard.SetSeasonData, which receives null if
    /// the body does not parse; an empty body skips that call. After HTTP success doneCB gets 0
    /// either way, and -1 on a network error.
    /// </summary>
    protected IEnumerator GetSeasonCurr(GlobalConsts.DelegateInt doneCB)
    {
        if (!GlobalConsts.doShiftLogging)
            yield break;

        string weburl = c_urlSeasonCurr;

        WWWForm form = new WWWForm();
        

        WWW w = new WWW(weburl, null, GetAuthHeader());

        yield return w;

        if (!string.IsNullOrEmpty(w.error))
        {
            if (Debug.isDebugBuild)
            {
                Debug.Log("FAIL");
                Debug.LogError(w.error);
            }

            Debug.LogError(w.text);
            Debug.LogError(w.error);
            
            DebugPlayerUI.AddSystemText(w.text);

            if (doneCB != null)
                doneCB(-1);
        }
        else
        {
            if (Debug.isDebugBuild)
                Debug.Log(w.text);

            if (!string.IsNullOrEmpty(w.text.Trim()))
            {
                SeasonData ret = FullSerializerInterface.Deserialize(typeof(SeasonData), w.text) as SeasonData;
                
                Leaderboard.SetSeasonData(ret);
            }

            if (doneCB != null)
                doneCB.Invoke(0);
        }
    }


    /// <summary>
    /// Fetches one season by id for doneCB, with null on a network error or an empty or unparseable
    /// body. Nothing is stored.
    /// </summary>
    protected IEnumerator GetSeasonSpecific(int id, DelegateSeasonData doneCB)
    {
        if (!GlobalConsts.doShiftLogging)
            yield break;

        string weburl = c_urlSeasonGet + id.ToString();

        WWWForm form = new WWWForm();

        WWW w = new WWW(weburl, null, GetAuthHeader());

        yield return w;

        if (!string.IsNullOrEmpty(w.error))
        {
            if (Debug.isDebugBuild)
            {
                Debug.Log ("FAIL " + id.ToString());
                Debug.LogError(w.error);
            }

            Debug.LogError(w.text);
            Debug.LogError(w.error);
            
            DebugPlayerUI.AddSystemText(w.text);

            if (doneCB != null)
                doneCB(null);
        }
        else
        {
            if (Debug.isDebugBuild)
                Debug.Log(w.text);


            SeasonData ret = null;


            if (!string.IsNullOrEmpty(w.text.Trim()))
            {
                ret = FullSerializerInterface.Deserialize(typeof(SeasonData), w.text) as SeasonData;
            }

            if (doneCB != null)
                doneCB.Invoke(ret);
        }
    }

    /// <summary>
    /// Fetches the shop's chest offers for doneCB, or null on any failure.
    /// </summary>
    protected IEnumerator DoGetChestsInfo(DelegateChestDataRetArr doneCB)
    {
        if (!GlobalConsts.doShiftLogging)
            yield break;

        string weburl = c_urlGetShopData;

        WWW w = new WWW(weburl, null, GetAuthHeader());

        yield return w;

        ChestDataRet[] ret = null;

        if (!string.IsNullOrEmpty(w.error))
        {
            if (Debug.isDebugBuild)
            {
                Debug.Log ("FAIL");
                Debug.LogError(w.error);
            }

            Debug.LogError(w.text);
            Debug.LogError(w.error);

            DebugPlayerUI.AddSystemText(w.text);
        }
        else
        {
            if (Debug.isDebugBuild)
                Debug.Log(w.text);

            if (!string.IsNullOrEmpty(w.text.Trim()))
            {
                ChestDataRet [] chestData = FullSerializerInterface.Deserialize(typeof(ChestDataRet[]), w.text) as ChestDataRet[];
                ret = chestData;
            }
        }

        if (doneCB != null)
            doneCB.Invoke(ret);
    }
	
    /// <summary>
    /// Buys a chest for the local player. The reply counts only when it parses and its error field
    /// is empty. Then, if it has a cards block, the chest named by chest.name (bronze if none) gets
    /// the rolled cards and gold, and the same cards and gold are added to PlayerMetaData. doneCB
    /// gets that chest or null, so null covers network errors, server refusals and rewards without
    /// cards alike.
    /// </summary>
    protected IEnumerator TryBuyChest(int chestId, DelegateChestData doneCB)
	{
        if (!GlobalConsts.doShiftLogging)
            yield break;

        string weburl = c_urlTryBuyChest;

        WWWForm form = new WWWForm();
        form.AddField("chest_id", chestId);
        form.AddField("user_id", playerId);

        Dictionary<string, string> header = form.headers;

        header["Authorization"] = GetAuthHeaderString();

        WWW w = new WWW(weburl, form.data, header);

        yield return w;

        CotSChestData ret = null;

        if (!string.IsNullOrEmpty(w.error))
        {
            if (Debug.isDebugBuild)
            {
                Debug.Log ("FAIL" + chestId + " pid " + playerId);
                Debug.LogError(w.error);
            }

            Debug.LogError(w.text);
            Debug.LogError(w.error);

            
            DebugPlayerUI.AddSystemText(w.text);
        }
        else
        {
            if (Debug.isDebugBuild)
                Debug.Log(w.text);

            if (!string.IsNullOrEmpty(w.text.Trim()))
            {
                RewardDataRet dat = FullSerializerInterface.Deserialize(typeof(RewardDataRet), w.text) as RewardDataRet;
                if(dat != null && string.IsNullOrEmpty(dat.error))
                {
                     if (dat.chest == null) dat.type = "bronze"; else dat.type = dat.chest.name;
                    if (dat != null && dat.cards != null)
                    {
                        ret = CotSChestData.GetChest(dat.type);
                        ret.SetRolledCards(dat.cards.string_ids);
                        ret.SetRolledGold(dat.gold);
                        
                        PlayerMetaData.AddCardToInventory(dat.user_cards);
                        PlayerMetaData.AddPlayerGold(dat.gold);
                    }
                }
            }
        }

        if (doneCB != null)
            doneCB.Invoke(ret);
	}

    /// <summary>
    /// Removes an augment by its id with a form POST, without the doShiftLogging check. doneCB gets
    /// 0 or -1, and local augment data is not touched here.
    /// </summary>
    protected IEnumerator RemoveCardAugment(int augId, GlobalConsts.DelegateInt doneCB)
    {
        string weburl = c_urlAugmentRemove;

        WWWForm form = new WWWForm();
        form.AddField("id", augId);
        WWW w = new WWW(weburl, form.data, GetAuthHeader());
        if (Debug.isDebugBuild)
            Debug.Log("Removing augment " + augId);
        yield return w;
        if (!string.IsNullOrEmpty(w.error))
        {
            if (Debug.isDebugBuild)
            {
                Debug.Log("FAIL");
                Debug.LogError(w.error);
            }

            Debug.LogError(w.text);
            Debug.LogError(w.error);

            DebugPlayerUI.AddSystemText(w.text);

            if(doneCB != null)
                doneCB(-1);
        }
        else
        {
            if (Debug.isDebugBuild)
                Debug.Log(w.text);

            if (doneCB != null)
                doneCB(0);

        }

    }

    /// <summary>
    /// Attaches an augment to a user card. The AugmentStats object is serialized to JSON, and its
    /// quotes are escaped so the whole object travels as one string value inside the body. A parsed
    /// reply with an id of 0 or more updates the card's augment in PlayerMetaData. doneCB gets 0
    /// after HTTP success and -1 on a network error.
    /// </summary>
    protected IEnumerator AddCardAugment(int userCardId, int uses, AugmentStats augs, GlobalConsts.DelegateInt doneCB)
    {
        if (!GlobalConsts.doShiftLogging)
            yield break;

        string weburl = c_urlAugmentAdd;

        string augStr = FullSerializerInterface.Serialize(augs);
        // Example: serialized {"a":1} becomes {\"a\":1}, so the body reads "augment":"{\"a\":1}".
        augStr = augStr.Replace("\"", "\\\"");
        string json = "{" + string.Format("\"user_card_id\":{0}, \"augment\":\"{1}\", \"uses\":{2}", userCardId, augStr, uses) + "}";

        if (Debug.isDebugBuild)
            Debug.Log(json);

        WWW w = new WWW(weburl, System.Text.Encoding.ASCII.GetBytes(json), GetAuthHeaderJSON());

        yield return w;

        if (!string.IsNullOrEmpty(w.error))
        {
            if (Debug.isDebugBuild)
            {
                Debug.Log("FAIL");
                Debug.LogError(w.error);
            }

            Debug.LogError(w.text);
            Debug.LogError(w.error);

            
            DebugPlayerUI.AddSystemText(w.text);
            if (doneCB != null)
                doneCB(-1);
            Debug.LogError(w.text);

        }
        else
        {
          
            if (Debug.isDebugBuild)
                Debug.Log(w.text);

            if (!string.IsNullOrEmpty(w.text.Trim()))
            {
                AugmentData dat = FullSerializerInterface.Deserialize(typeof(AugmentData), w.text) as AugmentData;
                if (dat.id >= 0)
                {
                    PlayerMetaData.UpdateCardAugment(dat);
                }
            }

            if (doneCB != null)
                doneCB.Invoke(0);
        }
    }

    /// <summary>
    /// Deletes user cards by id on the server and, only after the server confirms, from
    /// PlayerMetaData. doneCB gets 0 when status is "ok", 1 for any other status, 2 for an empty
    /// body and -1 for a network error. In every case except 0 the local inventory is unchanged.
    /// </summary>
    protected IEnumerator InventoryRemove(int [] ucIds, GlobalConsts.DelegateInt doneCB)
	{
        if (!GlobalConsts.doShiftLogging)
            yield break;

        string weburl = c_urlInventoryRemoveCards;
        
        WWWForm form = new WWWForm();

        for (int i = 0; i < ucIds.Length; i++)
        {
            form.AddField("ids[]", ucIds[i]);
        }

        Dictionary<string, string> header = form.headers;

        header["Authorization"] = GetAuthHeaderString();

        WWW w = new WWW(weburl, form.data, header);

        yield return w;

        if (!string.IsNullOrEmpty(w.error))
        {
            if (Debug.isDebugBuild)
            {
                Debug.Log("FAIL");
                Debug.LogError(w.error);
            }

            Debug.LogError(w.text);
            Debug.LogError(w.error);

            
            DebugPlayerUI.AddSystemText(w.text);

            if (doneCB != null)
                doneCB(-1);
        }
        else
        {
          
            if (Debug.isDebugBuild)
                Debug.Log(w.text);

            if (!string.IsNullOrEmpty(w.text.Trim()))
            {
                GetGenericResponse dat = FullSerializerInterface.Deserialize(typeof(GetGenericResponse), w.text) as GetGenericResponse;
                // An exact, case-sensitive comparison with "ok".
                if (dat.status == "ok")
                {
                    PlayerMetaData.InventoryRemoveCards(ucIds);

                    if (doneCB != null)
                        doneCB(0);
                }
                else
                {
                    if (doneCB != null)
                        doneCB(1);
                }
            }
            else
            {
                if (doneCB != null)
                    doneCB(2);
            }
        }
	}

    /// <summary>
    /// Adds gold on the server for the local player. The returned user record is authoritative:
    /// local gold is set to dat.gold, not raised by value. doneCB gets 0 on success and the
    /// requested amount on any failure, so a failed add of 50 reports 50.
    /// </summary>
    protected IEnumerator GoldAdd(int value, GlobalConsts.DelegateInt doneCB)
	{
        if (!GlobalConsts.doShiftLogging)
            yield break;

        string weburl = c_urlGoldAdd;
        
        WWWForm form = new WWWForm();
        form.AddField("user_id", playerId);
        form.AddField("gold", value);


        Dictionary<string, string> header = form.headers;

        header["Authorization"] = GetAuthHeaderString();

        WWW w = new WWW(weburl, form.data, header);

        yield return w;

        if (!string.IsNullOrEmpty(w.error))
        {
            if (Debug.isDebugBuild)
            {
                Debug.Log("FAIL");
                Debug.LogError(w.error);
            }

            Debug.LogError(w.text);
            Debug.LogError(w.error);

            DebugPlayerUI.AddSystemText(w.text);
            if (doneCB != null)
                doneCB(value);
        }
        else
        {
          
            if (Debug.isDebugBuild)
                Debug.Log(w.text);

            if (!string.IsNullOrEmpty(w.text.Trim()))
            {
                GetUserData dat = FullSerializerInterface.Deserialize(typeof(GetUserData), w.text) as GetUserData;
                if (dat != null)
                {
                    PlayerMetaData.SetPlayerGold(dat.gold);

                    if (doneCB != null)
                        doneCB(0);
                }
                else
                {
                    if (doneCB != null)
                        doneCB(value);
                }
            }
            else
            {
                if (doneCB != null)
                    doneCB(value);
            }
        }

	}

    /// <summary>
    /// Posts an mmr value for the local player and sets local MMR from the returned user record.
    /// doneCB follows GoldAdd's scheme: 0 on success and value on failure. If the record omits mmr,
    /// the field default of 1000 is what gets stored.
    /// </summary>
    protected IEnumerator MMRUpdate(int value, GlobalConsts.DelegateInt doneCB)
    {
        if (!GlobalConsts.doShiftLogging)
            yield break;

        string weburl = c_urlMMRUpdate;
        
        WWWForm form = new WWWForm();
        form.AddField("user_id", playerId);
        form.AddField("mmr", value);

        Dictionary<string, string> header = form.headers;

        header["Authorization"] = GetAuthHeaderString();

        WWW w = new WWW(weburl, form.data, header);

        yield return w;

        if (!string.IsNullOrEmpty(w.error))
        { 
            if (Debug.isDebugBuild)
            {
                Debug.Log("FAIL");
                Debug.LogError(w.error);
            }

            Debug.LogError(w.text);
            Debug.LogError(w.error);

            
            DebugPlayerUI.AddSystemText(w.text);
            if (doneCB != null)
                doneCB(value);
        }
        else
        {
          
            if (Debug.isDebugBuild)
                Debug.Log(w.text);

            if (!string.IsNullOrEmpty(w.text.Trim()))
            {
                GetUserData dat = FullSerializerInterface.Deserialize(typeof(GetUserData), w.text) as GetUserData;
                if (dat != null)
                {
                    PlayerMetaData.SetPlayerMMR(dat.mmr);

                    if (doneCB != null)
                        doneCB(0);
                }
                else
                {
                    if (doneCB != null)
                        doneCB(value);
                }
            }
            else
            {
                if (doneCB != null)
                    doneCB(value);
            }
        }
    }

    /// <summary>
    /// Updates the local player's email through a JSON POST to the shared update endpoint. Local
    /// email is set only when the reply carries one. doneCB gets 0 when the reply has no error
    /// text; 1 when it has one, or the body is empty or does not parse; and -1 on a network error.
    /// </summary>
    protected IEnumerator SetEmail(string email, GlobalConsts.DelegateInt doneCB)
    {
        if (!GlobalConsts.doShiftLogging)
            yield break;

        string userId = playerId;

        string weburl = "https://cardgame.example/api/users/update";

        // user_id is sent quoted as a string here, unlike deck_id in UpdateDeckStat.
        string json = "{" + string.Format("\"user_id\":\"{0}\", \"email\":\"{1}\"", playerId, email) + "}";

        if (Debug.isDebugBuild)
            Debug.Log("JSON " + json);

        WWW w = new WWW(weburl, System.Text.Encoding.ASCII.GetBytes(json), GetAuthHeaderJSON());

        if (Debug.isDebugBuild)
            Debug.Log(weburl);

        yield return w;

        if (!string.IsNullOrEmpty(w.error))
        {
            if (Debug.isDebugBuild)
            {
                Debug.Log("FAIL");
                Debug.LogError(w.error);
            }

            Debug.LogError(w.text);
            Debug.LogError(w.error);
            DebugPlayerUI.AddSystemText(w.text);

            if (doneCB != null)
                doneCB(-1);
        }
        else
        {
            if (Debug.isDebugBuild)
                Debug.Log(w.text);

            if (!string.IsNullOrEmpty(w.text.Trim()))
            {
                GetUserData dat = FullSerializerInterface.Deserialize(typeof(GetUserData), w.text) as GetUserData;
                if (dat != null)
                {
                    if (!string.IsNullOrEmpty(dat.email))
                    {
                        PlayerMetaData.SetEmail(dat.id.ToString(), dat.email, false);
                    }

                    if (doneCB != null)
                    {
                        if (string.IsNullOrEmpty(dat.error))
                            doneCB.Invoke(0);
                        else
                            doneCB.Invoke(1);
                    }
                }
                else
                {
                    if (doneCB != null)
                        doneCB.Invoke(1);
                }
            }
            else
            {
                if (doneCB != null)
                    doneCB.Invoke(1);
            }

        }
    }

    /// <summary>
    /// Updates the display name like SetEmail, but encodes the body as UTF-8 so non-ASCII names
    /// reach the server intact. On a parsed reply the local name is set to the requested uname, not
    /// a value from the reply, and only once PlayerMetaData has been initialised. The reply's error
    /// field is not checked. doneCB gets 0 on success and -1 otherwise.
    /// </summary>
    protected IEnumerator SetUsername(string uname, GlobalConsts.DelegateInt doneCB)
    {
        if (!GlobalConsts.doShiftLogging)
            yield break;

        string userId = playerId;

        string weburl = "https://cardgame.example/api/users/update";

        string json = "{" + string.Format("\"user_id\":\"{0}\", \"name\":\"{1}\"", playerId, uname) + "}";

        if (Debug.isDebugBuild)
            Debug.Log("JSON " + json);

        WWW w = new WWW(weburl, System.Text.Encoding.UTF8.GetBytes(json), GetAuthHeaderJSON());

        if (Debug.isDebugBuild)
            Debug.Log(weburl);

        yield return w;

        if (!string.IsNullOrEmpty(w.error))
        {
            if (Debug.isDebugBuild)
            {
                Debug.Log("FAIL");
                Debug.LogError(w.error);
            }

            Debug.LogError(w.text);
            Debug.LogError(w.error);

            DebugPlayerUI.AddSystemText(w.text);

            if (doneCB != null)
                doneCB.Invoke(-1);
        }
        else
        {
          
            if (Debug.isDebugBuild)
                Debug.Log(w.text);

            if (!string.IsNullOrEmpty(w.text.Trim()))
            {
                GetUserData dat = FullSerializerInterface.Deserialize(typeof(GetUserData), w.text) as GetUserData;
                if (dat != null)
                {
                    if (PlayerMetaData.HasInit())
                    {
                        PlayerMetaData.SetUsername(userId, uname);
                    }

                    if (doneCB != null) 
                        doneCB.Invoke(0);
                }
                else
                {
                    if (doneCB != null) 
                        doneCB.Invoke(-1);
                }
            }
            else
            {
                if (doneCB != null)
                    doneCB.Invoke(-1);
            }
            
        }
    }
    
    /// <summary>
    /// Trades an email and passcode for the account's external id. doneCB gets "-1" on a network
    /// error and an empty string for an empty or unparseable reply. Otherwise it gets
    /// dat.external_id, which is also empty when the reply lacks it, so empty covers both a bad
    /// reply and no match.
    /// </summary>
    protected IEnumerator GetExternId(string email, string pass, GlobalConsts.DelegateStr doneCB)
    {
        if (!GlobalConsts.doShiftLogging)
            yield break;

        string weburl = c_urlGetExternId;

        WWWForm form = new WWWForm();
        form.AddField("email", email);
        form.AddField("passcode", pass);

        Dictionary<string, string> header = form.headers;
        header["Authorization"] = GetAuthHeaderString();

        WWW w = new WWW(weburl, form.data, header);

        if (Debug.isDebugBuild)
            Debug.Log(weburl);

        yield return w;

        if (!string.IsNullOrEmpty(w.error))
        {
            if (Debug.isDebugBuild)
            {
                Debug.Log("FAIL");
                Debug.LogError(w.error);
            }

            Debug.LogError(w.text);
            Debug.LogError(w.error);
            DebugPlayerUI.AddSystemText(w.text);
            if (doneCB != null)
                doneCB.Invoke("-1");
        }
        else
        {
            if (Debug.isDebugBuild)
                Debug.Log(w.text);

            if (!string.IsNullOrEmpty(w.text.Trim()))
            {
                GetUserData dat = FullSerializerInterface.Deserialize(typeof(GetUserData), w.text) as GetUserData;
                if (dat != null)
                {
                    if (doneCB != null)
                        doneCB.Invoke(dat.external_id);
                }
                else
                {
                    if (doneCB != null)
                        doneCB.Invoke(string.Empty);
                }
            }
            else
            {
                if (doneCB != null)
                    doneCB.Invoke(string.Empty);
            }

        }
    }
    /// <summary>
    /// Asks the server to send a passcode to the email. The string callback carries the outcome:
    /// empty on success, the server's error text, the fixed message for an unusable reply, or "-1"
    /// on a network error.
    /// </summary>
    protected IEnumerator ResendPasscode(string email, GlobalConsts.DelegateStr doneCB)
    {
        if (!GlobalConsts.doShiftLogging)
            yield break;

        string weburl = c_urlRecoverPasscode;

        WWWForm form = new WWWForm();
        form.AddField("email", email);
        Dictionary<string, string> header = form.headers;
        header["Authorization"] = GetAuthHeaderString();
       
        WWW w = new WWW(weburl, form.data, header);

        if (Debug.isDebugBuild)
            Debug.Log(weburl);

        yield return w;

        if (!string.IsNullOrEmpty(w.error))
        {
            if (Debug.isDebugBuild)
            {
                Debug.Log("FAIL");
                Debug.LogError(w.error);
            }

            Debug.LogError(w.text);
            Debug.LogError(w.error);

            DebugPlayerUI.AddSystemText(w.text);
            if (doneCB != null)
                doneCB.Invoke("-1");
        }
        else
        {
            if (Debug.isDebugBuild)
                Debug.Log(w.text);

            if (!string.IsNullOrEmpty(w.text.Trim()))
            {
                GetUserData dat = FullSerializerInterface.Deserialize(typeof(GetUserData), w.text) as GetUserData;
                if (dat != null)
                {
                    if (doneCB != null)
                    {
                        if (string.IsNullOrEmpty(dat.error))
                            doneCB(string.Empty);
                        else
                            doneCB(dat.error);
                    }
                }
                else
                {
                    if (doneCB != null)
                        doneCB("Invalid response from server");
                }
            }
            else
            {
                if (doneCB != null)
                    doneCB("Invalid response from server");
            }

        }
    }

    /// <summary>
    /// Records acceptance of the terms by sending terms=1. Local terms are then set from the
    /// returned record, only if PlayerMetaData is initialised. doneCB gets 0 on a parsed reply and
    /// -1 otherwise.
    /// </summary>
    protected IEnumerator TermsUpdateOK(GlobalConsts.DelegateInt doneCB)
    {
        if (!GlobalConsts.doShiftLogging)
            yield break;


        string weburl = c_urlUpdateTerms;

        WWWForm form = new WWWForm();
        form.AddField("user_id", playerId);
        form.AddField("terms", 1);

        Dictionary<string, string> header = form.headers;
        header["Authorization"] = GetAuthHeaderString();
       
        WWW w = new WWW(weburl, form.data, header);

        if (Debug.isDebugBuild)
            Debug.Log(c_urlUpdateTerms);

        yield return w;

        if (!string.IsNullOrEmpty(w.error))
        {
            if (Debug.isDebugBuild)
            {
                Debug.Log("FAIL");
                Debug.LogError(w.error);
            }

            Debug.LogError(w.text);
            Debug.LogError(w.error);

            DebugPlayerUI.AddSystemText(w.text);

            if (doneCB != null)
                doneCB.Invoke(-1);
        }
        else
        {
            if (Debug.isDebugBuild)
                Debug.Log(w.text);

            if (!string.IsNullOrEmpty(w.text.Trim()))
            {
                GetUserData dat = FullSerializerInterface.Deserialize(typeof(GetUserData), w.text) as GetUserData;
                if (dat != null)
                {
                    if (PlayerMetaData.HasInit())
                    {
                        PlayerMetaData.SetPlayerTerms(dat.terms);
                    }

                    if (doneCB != null)
                        doneCB.Invoke(0);
                }
                else
                {
                    if (doneCB != null)
                        doneCB.Invoke(-1);
                }
            }
            else
            {
                if (doneCB != null)
                    doneCB.Invoke(-1);
            }

        }
    }

    /// <summary>
    /// Fetches the published build identifiers; doneCB gets them, or null on failure or an empty
    /// reply.
    /// </summary>
    protected IEnumerator GetVersion(DelegateVersioning doneCB)
    {
        if (!GlobalConsts.doShiftLogging)
            yield break;

        string weburl = c_urlGetVersion;

        WWW w = new WWW(weburl, null, GetAuthHeader());

        yield return w;

        GetVersioning ret = null;

        if (!string.IsNullOrEmpty(w.error))
        {
            if (Debug.isDebugBuild)
            {
                Debug.Log("FAIL");
                Debug.LogError(w.error);
            }

            Debug.LogError(w.text);
            Debug.LogError(w.error);
            
            DebugPlayerUI.AddSystemText(w.text);
        }
        else
        {
            if (Debug.isDebugBuild)
                Debug.Log(w.text);

            if (!string.IsNullOrEmpty(w.text.Trim()))
            {
                ret = FullSerializerInterface.Deserialize(typeof(GetVersioning), w.text) as GetVersioning;
            }
        }

        if (doneCB != null)
            doneCB.Invoke(ret);
    }

    /// <summary>
    /// Loads the local player's sensors and makes the first one the preferred device in
    /// PlayerMetaData. With no sensors, the preferred device stays as it was. cb gets 0 after any
    /// HTTP success.
    /// </summary>
    protected IEnumerator SensorsGet(GlobalConsts.DelegateInt cb)
    {
        if (!GlobalConsts.doShiftLogging)
            yield break;

        string weburl = c_urlSensorsGet + playerId + "&cachekiller=" + Time.time;
        
        WWW w = new WWW(weburl, null, GetAuthHeader());

        yield return w;

        if (!string.IsNullOrEmpty(w.error))
        {
            if (Debug.isDebugBuild)
            {
                Debug.Log("FAIL");
                Debug.LogError(w.error);
            }

            Debug.LogError(w.text);
            Debug.LogError(w.error);
            
            DebugPlayerUI.AddSystemText(w.text);

            if (cb != null) 
                cb.Invoke(-1);
        }
        else
        {
            if (Debug.isDebugBuild)
                Debug.Log(w.text);

            if (!string.IsNullOrEmpty(w.text.Trim()))
            {
                SensorData [] sensorData = FullSerializerInterface.Deserialize(typeof(SensorData[]), w.text) as SensorData [];
                if (sensorData != null && sensorData.Length > 0)
                {
                    // Only index 0 is used; the rest of the list is not stored.
                    PlayerMetaData.SetPreferredDevice(sensorData[0]);
                }
            }
            
            if(cb != null)
                cb.Invoke(0);
        }
    }
    /// <summary>
    /// Registers a sensor by address and name for the local player and makes the returned record
    /// the preferred device. The uidd field is always sent empty.
    /// </summary>
    protected IEnumerator SensorsAdd(string address, string name, GlobalConsts.DelegateInt cb)
    {
        if (!GlobalConsts.doShiftLogging)
            yield break;

        // In debug builds an empty address is replaced with DebugAdd plus a random number.
        // Random.Range with ints excludes its upper bound, so the number runs from 1000 to 9998.
        // Other builds send the empty address.
        if(string.IsNullOrEmpty(address) && Debug.isDebugBuild)
        {
            address = "DebugAdd" + UnityEngine.Random.Range(1000,9999);
        }

        string weburl = c_urlSensorsAdd;


        
        string json = "{" + string.Format("\"user_id\":\"{0}\", \"name\":\"{1}\", \"uidd\":\"{2}\",\"mac_address\":\"{3}\"", playerId, name, string.Empty, address) + "}";

        if (Debug.isDebugBuild)
            Debug.Log("JSON " + json);

        WWW w = new WWW(weburl, System.Text.Encoding.ASCII.GetBytes(json), GetAuthHeaderJSON());

        yield return w;

        if (!string.IsNullOrEmpty(w.error))
        {
            if (Debug.isDebugBuild)
            {
                Debug.Log("FAIL");
                Debug.LogError(w.error);
            }

            Debug.LogError(w.text);
            Debug.LogError(w.error);

            
            DebugPlayerUI.AddSystemText(w.text);

            if (cb != null) 
                cb.Invoke(-1);
        }
        else
        {
           
            if (Debug.isDebugBuild)
                Debug.Log(w.text);

            if (!string.IsNullOrEmpty(w.text.Trim()))
            {
                SensorData dat = FullSerializerInterface.Deserialize(typeof(SensorData), w.text) as SensorData;
                if (dat != null)
                {
                    PlayerMetaData.SetPreferredDevice(dat);
                }
            }

            if(cb != null)
                cb.Invoke(0);
        }
    }
    /// <summary>
    /// Sends all four fields of sd as a JSON update. The returned record becomes the preferred
    /// device only when its id is not the -1 default.
    /// </summary>
    protected IEnumerator SensorsUpdate(SensorData sd, GlobalConsts.DelegateInt cb)
    {
        if (!GlobalConsts.doShiftLogging)
            yield break;

        string weburl = c_urlSensorsUpdate;
        
        // sensor_id is quoted as a string in this JSON.
        string json = "{" + string.Format("\"sensor_id\":\"{0}\", \"name\":\"{1}\", \"uidd\":\"{2}\",\"mac_address\":\"{3}\"", sd.id, sd.name, sd.uidd, sd.mac_address) + "}";

        if (Debug.isDebugBuild)
            Debug.Log("JSON " + json);

        WWW w = new WWW(weburl, System.Text.Encoding.ASCII.GetBytes(json), GetAuthHeaderJSON());

        yield return w;


        if (!string.IsNullOrEmpty(w.error))
        {
            if (Debug.isDebugBuild)
            {
                Debug.Log("FAIL");
                Debug.LogError(w.error);
            }

            Debug.LogError(w.text);
            Debug.LogError(w.error);

            DebugPlayerUI.AddSystemText(w.text);
            if (cb != null) 
                cb.Invoke(-1);
        }
        else
        {
           
            if (Debug.isDebugBuild)
                Debug.Log(w.text);


            if (!string.IsNullOrEmpty(w.text.Trim()))
            {
                SensorData dat = FullSerializerInterface.Deserialize(typeof(SensorData), w.text) as SensorData;
                if (dat != null && dat.id != -1)
                {
                    PlayerMetaData.SetPreferredDevice(dat);
                }
            }

            if(cb != null)
                cb.Invoke(0);
        }
    }

    /// <summary>
    /// Deletes a sensor with an HTTP DELETE, passing the id in the query string. This one uses
    /// UnityWebRequest rather than WWW, so the token is set with SetRequestHeader. Local sensor
    /// data is not touched, and cb gets 0 or -1.
    /// </summary>
    protected IEnumerator SensorsRemove(SensorData sd, GlobalConsts.DelegateInt cb)
    {
        if (!GlobalConsts.doShiftLogging)
            yield break;

        string weburl = c_urlSensorsRemove + sd.id;

        WWWForm form = new WWWForm();
        form.AddField("sensor_id", sd.id);
        UnityEngine.Networking.UnityWebRequest w = UnityEngine.Networking.UnityWebRequest.Delete(weburl);
        w.SetRequestHeader("Authorization", GetAuthHeaderString());

        if (Debug.isDebugBuild)
            Debug.Log(weburl);

        // Yielding the async operation returned by Send resumes the coroutine when the request
        // completes.
        yield return w.Send();

        if (!string.IsNullOrEmpty(w.error))
        {
            if (Debug.isDebugBuild)
            {
                Debug.Log("FAIL");
                Debug.LogError(w.error);
            }

            Debug.LogError(w.downloadHandler.text);
            Debug.LogError(w.error);
            
            DebugPlayerUI.AddSystemText(w.downloadHandler.text);

            if (cb != null) 
                cb.Invoke(-1);
        }
        else
        {
            if (Debug.isDebugBuild)
                Debug.Log(w.responseCode);

            if (cb != null)
                cb.Invoke(0);
        }
    }

    /// <summary>
    /// Adds the given user, not necessarily the local player, to the current season. cb gets 0 or
    /// -1, and the reply is only logged.
    /// </summary>
    protected IEnumerator JoinCurrSeason(string userId, GlobalConsts.DelegateInt cb)
    {
        if (!GlobalConsts.doShiftLogging)
            yield break;

        string weburl = c_urlSeasonPlayerJoin;

        WWWForm form = new WWWForm();
        form.AddField("user_id", userId);

        Dictionary<string, string> header = form.headers;
        header["Authorization"] = GetAuthHeaderString();

        WWW w = new WWW(weburl, form.data, header);

        if (Debug.isDebugBuild)
            Debug.Log(weburl);

        yield return w;

        if (!string.IsNullOrEmpty(w.error))
        {
            if (Debug.isDebugBuild)
            {
                Debug.Log("FAIL");
                Debug.LogError(w.error);
            }

            Debug.LogError(w.text);
            Debug.LogError(w.error);
            
            DebugPlayerUI.AddSystemText(w.text);

            if (cb != null)
                cb.Invoke(-1);
        }
        else
        {
            if (Debug.isDebugBuild)
                Debug.Log(w.text);

            if (cb != null)
                cb.Invoke(0);
        }
    }


    /// <summary>
    /// Fetches the tribe scores for a season; with the default empty seasonId, the query carries
    /// season_id with no value. cb gets the array, or null on a network error or an empty or
    /// unparseable body.
    /// </summary>
    protected IEnumerator GetSeasonTribesScore(string seasonId = "", DelegateSeasonTrbeScores cb = null)
    {
        if (!GlobalConsts.doShiftLogging)
            yield break;


        string weburl = c_urlSeasonTribeScoreGet + seasonId + "&cachekiller=" + Time.time;


        WWWForm form = new WWWForm();

        WWW w = new WWW(weburl, null, GetAuthHeader());

        

        if (Debug.isDebugBuild)
            Debug.Log(weburl);
        
        yield return w;

        if (!string.IsNullOrEmpty(w.error))
        {
            if (Debug.isDebugBuild)
            {
                Debug.Log("FAIL");
                Debug.LogError(w.error);
            }

            Debug.LogError(w.text);
            Debug.LogError(w.error);
            
            DebugPlayerUI.AddSystemText(w.text);

            if (cb != null)
                cb.Invoke(null);
        }
        else
        {
            if (Debug.isDebugBuild)
                Debug.Log(w.text);

            TribeScore[] dat = null;

            if (!string.IsNullOrEmpty(w.text.Trim()) && !string.IsNullOrEmpty(w.text.Trim()))
            {
                dat = FullSerializerInterface.Deserialize(typeof(TribeScore[]), w.text) as TribeScore[];
            }

            if (cb != null)
                cb.Invoke(dat);
        }
    }

    /// <summary>
    /// Posts a tribe score. GameEndClaimReward calls this with the signed medal change after every
    /// parsed game result.
    /// </summary>
    protected IEnumerator SetSeasonTribesScore(string tribeId, int score, GlobalConsts.DelegateInt cb)
    {
        if (!GlobalConsts.doShiftLogging)
            yield break;

        string weburl = c_urlSeasonTribeScoreSet;

        WWWForm form = new WWWForm();
        form.AddField("tribe_id", tribeId);
        form.AddField("score", score);

        Dictionary<string, string> header = form.headers;
        header["Authorization"] = GetAuthHeaderString();

        WWW w = new WWW(weburl, form.data, header);

        

        if (Debug.isDebugBuild)
            Debug.Log(weburl);
        
        yield return w;

        if (!string.IsNullOrEmpty(w.error))
        {
            if (Debug.isDebugBuild)
            {
                Debug.Log("FAIL");
                Debug.LogError(w.error);
            }

            Debug.LogError(w.text);
            Debug.LogError(w.error);

            DebugPlayerUI.AddSystemText(w.text);

            if (cb != null)
                cb.Invoke(-1);
        }
        else
        {
            if (Debug.isDebugBuild)
                Debug.Log(w.text);

            if (cb != null)
                cb.Invoke(0);
        }
    }

    /// <summary>
    /// Fetches a page of one season's leaderboard with the same limits as GetLeaderboard: a
    /// negative offset becomes 0 and a count of zero or less becomes 10. doneCB gets the rows, or
    /// null.
    /// </summary>
    protected IEnumerator GetSeasonGetSpecificLeaderboard(int seasonId, int offset, int num, DelegateSLBDArr doneCB)
    {
        if (!GlobalConsts.doShiftLogging)
            yield break;

        if (offset < 0)
            offset = 0;

        if (num <= 0)
            num = 10;

        string weburl = "https://cardgame.example/api/season/specific_leaderboard?season_id=" + seasonId + "&start_position=" + offset + "&num=" + num + "&cacheKiller=" + System.DateTime.Now.Ticks;

        if (Debug.isDebugBuild)
            Debug.Log("weburl " + weburl);
        
        WWW w = new WWW(weburl, null, GetAuthHeader());

        yield return w;

        GetSpecificLeaderboardData[] data = null;

        if (!string.IsNullOrEmpty(w.error))
        {
            if (Debug.isDebugBuild)
            {
                Debug.Log("FAIL " + offset + " " + num);
                Debug.LogError(w.error);
            }

            Debug.LogError(w.text);
            Debug.LogError(w.error);

            DebugPlayerUI.AddSystemText(w.text);
        }
        else
        {
            if (Debug.isDebugBuild)
                Debug.Log(w.text);

            if (!string.IsNullOrEmpty(w.text.Trim()))
            {
                data = FullSerializerInterface.Deserialize(typeof(GetSpecificLeaderboardData[]), w.text) as GetSpecificLeaderboardData[];
            }

        }

        if (doneCB != null)
            doneCB.Invoke(data);
    }

    /// <summary>
    /// Fetches the local player's season record. cb gets null on a network error. An empty body
    /// yields a default record with season_id and rival_id -1, and an unparseable one yields null
    /// from the cast.
    /// </summary>
    protected IEnumerator GetUserSeasonStatus(DelegateUserSeasonData cb)
    {
        if (!GlobalConsts.doShiftLogging)
            yield break;

        string weburl = "https://cardgame.example/api/users/season/get?user_id=" + playerId + "&cachekiller=" + Time.time;
        
        WWW w = new WWW(weburl, null, GetAuthHeader());
        if (Debug.isDebugBuild)
            Debug.Log(weburl);
        
        yield return w;
        
        if (!string.IsNullOrEmpty(w.error))
        {
            if (Debug.isDebugBuild)
            {
                Debug.Log("FAIL");
                Debug.LogError(w.error);
            }
            
            Debug.LogError(w.text);
            Debug.LogError(w.error);
            
            DebugPlayerUI.AddSystemText(w.text);

            if (cb != null)
                cb.Invoke(null);
        }
        else
        {
            if (Debug.isDebugBuild)
                Debug.Log(w.text);
            
            UserSeasonStatData dat = null;
            
            if (!string.IsNullOrEmpty(w.text.Trim()))
            {
                dat = FullSerializerInterface.Deserialize(typeof(UserSeasonStatData), w.text) as UserSeasonStatData;
            }
            else
            {
                dat = new UserSeasonStatData();
            }
            
            if (cb != null)
                cb.Invoke(dat);
        }
    }

    /// <summary>
    /// Asks the server to assign a rival; the user id comes from PlayerMetaData.GetPlayerId, not
    /// from the playerId field. cb receives the rival_id from the reply, -1 for an empty body
    /// (through the default record), or -1 on a network error.
    /// </summary>
    protected IEnumerator SetSeasonRival(GlobalConsts.DelegateInt cb)
    {
        if (!GlobalConsts.doShiftLogging)
            yield break;

        string weburl = c_urlSeasonSetRival;
        
        WWWForm form = new WWWForm();
        form.AddField("user_id", PlayerMetaData.GetPlayerId());

        Dictionary<string, string> header = form.headers;
        header["Authorization"] = GetAuthHeaderString();

        WWW w = new WWW(weburl, form.data, header);
        if (Debug.isDebugBuild)
            Debug.Log(weburl + " " + PlayerMetaData.GetPlayerId());
        
        yield return w;
        
        if (!string.IsNullOrEmpty(w.error))
        {
            if (Debug.isDebugBuild)
            {
                Debug.Log("FAIL");
                Debug.LogError(w.error);
                Debug.LogError(w.text);
            }
            
            DebugPlayerUI.AddSystemText(w.text);
            if (cb != null)
                cb.Invoke(-1);
        }
        else
        {
            if (Debug.isDebugBuild)
                Debug.Log(w.text);

            UserSeasonStatData dat = null;

            if (!string.IsNullOrEmpty(w.text.Trim()))
            {
                dat = FullSerializerInterface.Deserialize(typeof(UserSeasonStatData), w.text) as UserSeasonStatData;
            }
            else
            {
                dat = new UserSeasonStatData();
            }

            if (cb != null)
                cb.Invoke(dat.rival_id);
        }
    }


    /// <summary>
    /// Claims the rival reward. The reply has the GameEndData shape and is applied like the other
    /// chest rewards: the chest comes from chest.name (bronze if none), gets the rolled cards and
    /// gold, and both are added to PlayerMetaData. doneCB gets the chest, or null on failure or
    /// when no cards block came back.
    /// </summary>
    protected IEnumerator GetSeasonRivalReward(DelegateChestData doneCB)
    {
        if (!GlobalConsts.doShiftLogging)
            yield break;

        string weburl = c_urlSeasonGetRivalReward;

        WWWForm form = new WWWForm();
        form.AddField("user_id", playerId);

        Dictionary<string, string> header = form.headers;
        header["Authorization"] = GetAuthHeaderString();

        WWW w = new WWW(weburl, form.data, header);

        if (Debug.isDebugBuild)
            Debug.Log(weburl + " " + playerId);

        yield return w;

        CotSChestData chest = null;

        if (!string.IsNullOrEmpty(w.error))
        {
            if (Debug.isDebugBuild)
            {
                Debug.Log("FAIL");
                Debug.LogError(w.error);
            }
            
            Debug.LogError(w.text);
            Debug.LogError(w.error);

            DebugPlayerUI.AddSystemText(w.text);

            if (doneCB != null)
                doneCB(null);
        }
        else
        {
            if (Debug.isDebugBuild)
                Debug.Log(w.text);


            if (!string.IsNullOrEmpty(w.text.Trim()))
            {
                GameEndData ret = FullSerializerInterface.Deserialize(typeof(GameEndData), w.text) as GameEndData;
                if (ret != null && ret.chest_reward != null && ret.chest_reward.cards != null)
                {
                    if (ret.chest_reward.chest == null) ret.chest_reward.type = "bronze"; else ret.chest_reward.type = ret.chest_reward.chest.name;
                    chest = CotSChestData.GetChest(ret.chest_reward.type);
                    chest.SetRolledCards(ret.chest_reward.cards.string_ids);
                    chest.SetRolledGold(ret.chest_reward.gold);
                    PlayerMetaData.AddCardToInventory(ret.chest_reward.user_cards);
                    PlayerMetaData.AddPlayerGold(ret.chest_reward.gold);
                }
            }

            if (doneCB != null)
                doneCB.Invoke(chest);
        }

    }


    /// <summary>
    /// Requests a fresh API token using form credentials and no Authorization header. On success
    /// the token replaces c_authHeader, so every header built afterwards uses it, and it is passed
    /// on to CachedDataLogging and DataLoggingEvents. cb gets 0 on success, 1 when the reply has no
    /// token, and -1 on a network error.
    /// </summary>
    protected IEnumerator GetNewAuthHeader(GlobalConsts.DelegateInt cb)
    {
        if (!GlobalConsts.doShiftLogging)
            yield break;

        string weburl = "https://cardgame.example/api-token-auth/";
        
        if (Debug.isDebugBuild)
            Debug.Log("weburl " + weburl);
        
        WWWForm form = new WWWForm();
        form.AddField("username", "YOUR_API_USERNAME");
        form.AddField("password", "YOUR_API_PASSWORD");
        Dictionary<string, string> header = form.headers;
        
        WWW w = new WWW(weburl, form.data, header);
        
        yield return w;
        
        if (!string.IsNullOrEmpty(w.error))
        {
            if (Debug.isDebugBuild)
            {
                Debug.LogError(w.error);
            }
            
            Debug.LogError(w.text);
            Debug.LogError(w.error);
            
            DebugPlayerUI.AddSystemText(w.text);
            
            if (cb != null)
                cb.Invoke(-1);
        }
        else
        {
            // There is no empty-body check here; a null result and an empty token both take the
            // branch that reports 1.
            GetAuthToken dat = FullSerializerInterface.Deserialize(typeof(GetAuthToken), w.text) as GetAuthToken;            
            
            if(dat == null || string.IsNullOrEmpty(dat.token))
            {
                if (cb != null)
                    cb.Invoke(1);
                yield break;
            }
            else
            {
                c_authHeader = dat.token;

                CachedDataLogging.SetAuthHeader(c_authHeader);
                DataLoggingEvents.SetAuthHeader(c_authHeader);

                if (cb != null)
                    cb.Invoke(0);
            }
        }
    }


    /// <summary>
    /// Token reply. token defaults to empty, so a missing field is caught by the check in
    /// GetNewAuthHeader.
    /// </summary>
    protected class GetAuthToken
    {
        public string token = string.Empty;
    }

    /// <summary>
    /// Loads the sensors registered to the school into PlayerMetaData.SetSchoolSensorData when the
    /// reply parses. doneCB gets 0 after any HTTP success and -1 on a network error.
    /// </summary>
    protected IEnumerator GetSchoolSensorsList(GlobalConsts.DelegateInt doneCB)
    {
        if (!GlobalConsts.doShiftLogging)
            yield break;

        string weburl = c_urlGetRegisteredSensors;

        WWW w = new WWW(weburl, null, GetAuthHeader());

        if (Debug.isDebugBuild)
            Debug.Log(weburl);

        yield return w;

        CotSChestData chest = null;

        if (!string.IsNullOrEmpty(w.error))
        {
            if (Debug.isDebugBuild)
            {
                Debug.Log("FAIL");
                Debug.LogError(w.error);
            }
            
            Debug.LogError(w.text);
            Debug.LogError(w.error);

            DebugPlayerUI.AddSystemText(w.text);

            if (doneCB != null)
                doneCB.Invoke(-1);
        }
        else
        {
            if (Debug.isDebugBuild)
                Debug.Log(w.text);


            if (!string.IsNullOrEmpty(w.text.Trim()))
            {
                PlayerMetaData.SchoolSensorData []ret = FullSerializerInterface.Deserialize(typeof(PlayerMetaData.SchoolSensorData []), w.text) as PlayerMetaData.SchoolSensorData [];
                if(ret != null)
                    PlayerMetaData.SetSchoolSensorData(ret);
            }
            if(doneCB != null)
                doneCB.Invoke(0);
        }
    }

    /// <summary>
    /// Registers this tablet with a user and a sensor, posting the device model, type, unique
    /// identifier and a device name. The name from SystemInfo is replaced by the Android secure
    /// android_id, so these Java calls need the Android player. The reply text goes to the
    /// HRVReader debug log either way, and doneCB gets 0 or -1.
    /// </summary>
    protected IEnumerator RegisterSchoolTablet(int userId, int sensorId, GlobalConsts.DelegateInt doneCB)
    {
        if (!GlobalConsts.doShiftLogging)
            yield break;
        
        string weburl = c_urlRegisterTablet;
        
        string deviceName = SystemInfo.deviceName;
        
        // UnityPlayer.currentActivity supplies the activity whose content resolver
        // Settings.Secure.getString needs.
        AndroidJavaClass clsUnity = new AndroidJavaClass("com.unity3d.player.UnityPlayer");
        AndroidJavaObject objActivity = clsUnity.GetStatic<AndroidJavaObject>("currentActivity");
        AndroidJavaObject objResolver = objActivity.Call<AndroidJavaObject>("getContentResolver");
        
        AndroidJavaClass clsSecure = new AndroidJavaClass("android.provider.Settings$Secure");
        deviceName = clsSecure.CallStatic<string>("getString", objResolver, "android_id");
        
        WWWForm form = new WWWForm();
        form.AddField("user_id", userId);
        form.AddField("sensor_id", sensorId);
        
        form.AddField("deviceModel"                , SystemInfo.deviceModel);
        form.AddField("deviceName"                 , deviceName);
        form.AddField("deviceType"                 , SystemInfo.deviceType.ToString());
        form.AddField("deviceUniqueIdentifier"     , SystemInfo.deviceUniqueIdentifier);
        
        Dictionary<string, string> header = form.headers;
        header["Authorization"] = GetAuthHeaderString();
        WWW w = new WWW(weburl, form.data, header);
        
        if (Debug.isDebugBuild)
            Debug.Log(weburl);
        
        yield return w;
        
        CotSChestData chest = null;
        
        if (!string.IsNullOrEmpty(w.error))
        {
            if (Debug.isDebugBuild)
            {
                Debug.Log("FAIL");
                Debug.LogError(w.error);
            }
            
            Debug.LogError(w.text);
            Debug.LogError(w.error);

            DebugPlayerUI.AddSystemText(w.text);
            HRVReader.S_AddDebugLog(w.text);
            
            if (doneCB != null)
                doneCB.Invoke(-1);
        }
        else
        {
            if (Debug.isDebugBuild)
                Debug.Log(w.text);

            HRVReader.S_AddDebugLog(w.text);

            if (doneCB != null)
                doneCB.Invoke(0);
        }
    }
}
