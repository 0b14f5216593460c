/*
 * Keeps one persistent logger object that turns heart-rate pings into JSON records, batches them
 * per session hash, and posts each batch to a remote store once an interval ends. Sends that fail
 * go into a resend cache that is saved to PlayerPrefs; Update drains it while the connection flag
 * is up and re-tests the connection after a failure. Static S_ wrappers start gold, score, reward,
 * leaderboard and inventory requests as coroutines on the singleton `dl`, so nothing happens until
 * Awake has set it. All queue and timer state is static and shared by every instance, which lets a
 * later instance resume requests an earlier one left running.
 */
using System.Collections;
using System.Collections.Generic;
using UnityEngine;
using System;
using System.Linq;

public class DataLogging_old : MonoBehaviour {

	public class DataLump
	{
		public string id;
		public string[] data;
	}

	/// <summary>
	/// Gates UpdateSaveOngoingData; when false, the in-flight snapshot is never written.
	/// </summary>
	public static bool doCacheOngoing = true;

	/// <summary>
	/// Session key added to every request's query string and stamped on each batch; while it is
	/// empty, AddShiftBatchPingData drops every ping.
	/// </summary>
	public static string shiftHash = string.Empty;

	/// <summary>
	/// Alphabet GetRandomString draws from: 36 symbols, one picked per output character.
	/// </summary>
	public static string chars = "ABCDEFGHIJKLMNOPQRSTUVWXYZ0123456789";
	/// <summary>
	/// Set lazily to "UP-" plus seven random characters by GetID or PingHeartBeat, then reused.
	/// </summary>
	public static string id = string.Empty;

	/// <summary>
	/// PlayerPrefs key for the serialized resend cache, written by UpdateSaveToPlayerPref and read
	/// back in LoadShiftCachedData.
	/// </summary>
	public static string shiftPP = "ShiftCachedDataOct";
	/// <summary>
	/// Threshold for CleanupCachedData: at this many entries or more, the oldest half is dropped.
	/// </summary>
	public static int maxCachedEntries = 50;

	public const string c_getLeaderboardURL = "https://api.example/mhvg/getleaderboard?hash=";
	public const string c_addLeaderboardScore = "https://api.example/mhvg/setleaderboardscore?hash=";
	public const string c_addPlayerGold = "https://api.example/mhvg/getsetgold?hash=";
	public const string c_claimreward = "https://api.example/mhvg/claimreward?hash=";

	/// <summary>
	/// When true, Update sends a zero-valued ping about once a second; Start replaces a true value
	/// with GlobalConsts.fakeHrvr.
	/// </summary>
	public static bool sendDummyLogs = false;
	protected float fakeHrvTimer = 1f;

	/// <summary>
	/// Singleton set in Awake and cleared in OnDestroy; every S_ wrapper returns silently while it
	/// is null.
	/// </summary>
	public static DataLogging_old dl;
	
	/// <summary>
	/// PlayerPrefs key for the snapshot of in-flight payloads, merged into the resend cache on load
	/// so a request cut off by shutdown is sent again.
	/// </summary>
	public static string shiftOngoingPP = "ShiftOngoingCached";

	/// <summary>
	/// Remembers whether the last batch send failed, so the "fail" and "SUCCESS" debug lines appear
	/// only when the state changes.
	/// </summary>
	public static bool currFail = false;
	public static bool sendLive = false;
	public static Dictionary<string, string> eventDict;
	
	public static List<string> dataString;
	public static float currRRTimeAdd;
	/// <summary>
	/// Running timestamp in Unix milliseconds: stamped from the clock on reset or resume, then
	/// advanced by each ping's RR value.
	/// </summary>
	public static long currRRTimeMSAdd = 0L;

	/// <summary>
	/// Payloads whose send failed, oldest first; UpdateSendShiftCachedData takes from the front,
	/// and failures are appended at the back.
	/// </summary>
	public static List<ShiftCacheData> shiftCachedData;

	public static bool cacheOngoingFlag = false;
	/// <summary>
	/// Payloads currently in flight, added with their requests in AddToOngoingDataCache;
	/// UpdateSaveOngoingData serializes this list.
	/// </summary>
	public static List<ShiftCacheData> cachedOngoingData;		//need to make sure that the stuff we are sending is not lost
	public static float cacheOngoingTimer = 2f;

	/// <summary>
	/// Ping records gathered since the last flush, tagged with the hash they are sent under.
	/// </summary>
	public static ShiftBatchData batchData;
	public static float intervalLength = 30f;
	/// <summary>
	/// Counts down in unscaled time only while the batch holds records; reaching zero flushes the
	/// batch.
	/// </summary>
	public static float intervalTimer = 30f;		//time for interval to be cleared
	public static float currStartTime;

	//testing connection
	protected static bool hasConnection = true;
	/// <summary>
	/// READY and TESTING keep Update polling the connection. DONETEST lets it send cached data when
	/// connected, or re-arm a 5-second retest when not.
	/// </summary>
	protected enum TESTCONN
	{
		READY = 0,
		TESTING,
		DONETEST,
	}
	protected static TESTCONN testStat = TESTCONN.READY;
	protected static string testMessage = string.Empty;
	protected static float testConnTimer = 0f;
	/// <summary>
	/// With cacheSendCounter, caps concurrent resends: the counter is checked before each start and
	/// may not exceed 1, so it goes 0, 1, 2 and then stops, leaving at most two in flight.
	/// </summary>
	protected static int maxCacheSend = 1;
	/// <summary>
	/// Last string written under shiftPP; lets the save skip writing when both the cache and the
	/// stored value are already empty.
	/// </summary>
	public static string currShiftPP = string.Empty;
	protected int cacheSendCounter = 0;
	/// <summary>
	/// Dirty flag for the resend cache; saveToPPTimer spaces the PlayerPrefs writes one second
	/// apart.
	/// </summary>
	protected static bool hasCachedDataUpdate = true;
	protected static float saveToPPTimer = 1f;
	//======================
	protected static int checkHrvValidThreshold = 1000;
	/// <summary>
	/// Set when pings pause or first start; the next S_PingHeartBeat consumes it, re-stamps the
	/// timestamp, fires onDeviceDataResume and drops that ping.
	/// </summary>
	protected static bool checkHrvValidFlag;
	/// <summary>
	/// Maps each in-flight request to its payload so Start on a new instance can keep waiting on
	/// them and re-cache any failure.
	/// </summary>
	protected static Dictionary<WWW, ShiftCacheData> ongoingData;

	public delegate void DelegateVoid();
	public static DelegateVoid onDeviceDataStop;
	public static DelegateVoid onDeviceDataResume;

	protected float dispIntervalTimer = 0f;
	protected int dispLastShiftBatchSize = 0;
	protected int dispLastShiftPingSize = 0;

	protected bool subScribed = false;
	/// <summary>
	/// Requests a deferred write of sendingSeasonData, done by Update on the next frame.
	/// </summary>
	protected bool saveSendingPP = false;
	public const string c_sendingSeasonDataPP = "cl_sendingSD";
	/// <summary>
	/// Gold changes sent without a callback and not yet confirmed; persisted so Start can replay
	/// them.
	/// </summary>
	protected List<SeasonDataChange> sendingSeasonData;

	[System.Serializable]
	public class ShiftCacheData
	{
		public string hash;
		public string data;
		/// <summary>
		/// True for entries added through AddShiftDataToCache; ContinueCheckResponseShiftBatchPing
		/// decrements cacheSendCounter only for these.
		/// </summary>
		public bool isCached;
	}

	public class ShiftBatchData
	{
		public string hash = string.Empty;
		public List<string> data;
		public ShiftBatchData()
		{
			data = new List<string>();
		}
		public ShiftBatchData(string hash)
		{
			this.hash = hash;
			data = new List<string>();
		}
		/// <summary>
		/// Recreates the list if it was nulled, e.g. after deserialization.
		/// </summary>
		public void Add(string msg)
		{
			if(data == null)
			{
				data = new List<string>();
			}
			data.Add(msg);
		}
	}

	/// <summary>
	/// A pending score or gold change plus the hash it targets; only GOLD entries are replayed on
	/// load.
	/// </summary>
	[System.Serializable]
	public class SeasonDataChange
	{
		public enum DATATYPE
		{
			SCORE = 0,
			GOLD,
		}
		public DATATYPE dataType;
		public int val;
		public string hash;

		public SeasonDataChange(DATATYPE tp, int val, string hsh)
		{
			dataType = tp;
			this.val = val;
			this.hash = hsh;
		}
	}

	[System.Serializable]
	public class UserDataPacket
	{
		[System.Serializable]
		public class Inventory
		{
			public string[] cards;
			public int charges;
			public string[] pgComp;
			public string[] activeDeck;
		}

		public Inventory inventory;
	}
	/// <summary>
	/// Shape of the gold endpoint's JSON reply; an empty error means success, and gold is a numeric
	/// string read with int.Parse.
	/// </summary>
	[System.Serializable]
	public class NWGetSetGold
	{
		public string uid;
		public string name;
		public string gold;
		public string error = string.Empty;
	}

	public static string GetID()
	{
		if(id == string.Empty)
		{
			id = "UP-" + GetRandomString(7);
		}
		return id;
	}

	public static bool HasDataLogging()
	{
		return dl != null;
	}

	public static bool GetCheckHRVFlag()
	{
		return checkHrvValidFlag;
	}

#region Gets
#endregion Gets

#region Sets
	/// <summary>
	/// The callback receives 0 on success and the original val on a transport error.
	/// </summary>
	public static void S_AddLeaderboardScore(int val, GlobalConsts.DelegateInt cb)
	{
		if(dl == null)
		{
			return;
		}
		dl.StartCoroutine(dl.AddLeaderboardScore(val, cb));
	}

	/// <summary>
	/// Reads shiftHash at call time, so later hash changes do not retarget this request.
	/// </summary>
	public static void S_AddPlayerGold(int val, GlobalConsts.DelegateInt cb)
	{
		if(dl == null)
		{
			return;
		}
		dl.StartCoroutine(dl.AddPlayerGold(val, DataLogging_old.shiftHash, cb));
	}

	/// <summary>
	/// Later values overwrite earlier ones per key; the entries become the gamedata of every ping
	/// until the next scene load clears them.
	/// </summary>
	public static void SetEventDict(string key, string val)
	{
		if(eventDict == null)
		{
			eventDict = new Dictionary<string, string>();
		}
		eventDict[key] = val;
	}
	
	public static void SetEventDict(string key, float val)
	{
		if(eventDict == null)
		{
			eventDict = new Dictionary<string, string>();
		}
		eventDict[key] = val.ToString();
	}

	public static void SetEventDict(string key, Vector3 val)
	{
		if(eventDict == null)
		{
			eventDict = new Dictionary<string, string>();
		}
		// Components are joined by spaces, e.g. (1, 2.5, 3) becomes "1 2.5 3".
		string s = val.x + " " + val.y + " " + val.z;
		eventDict[key] = s;
	}

	public static void SetEventDict(string key, Vector2 val)
	{
		if(eventDict == null)
		{
			eventDict = new Dictionary<string, string>();
		}
		string s = val.x + " " + val.y;
		eventDict[key] = s;
	}
#endregion Sets

#region Utility
	/// <summary>
	/// Repeats the alphabet length times and picks a random character from each copy; Random.Range
	/// with ints excludes its upper bound, so indexes run 0 to 35.
	/// </summary>
	public static string GetRandomString(int length)
	{
		var strs = System.Linq.Enumerable.Repeat(chars, length);
		var result = new string(System.Linq.Enumerable.ToArray(System.Linq.Enumerable.Select(strs, s => s[UnityEngine.Random.Range(0, s.Length)])));
		return result;
	}

	/// <summary>
	/// The very first call (timestamp still 0) stamps the clock and sets the resume flag, so that
	/// call is swallowed and only fires onDeviceDataResume. Pings after that are forwarded. After
	/// ResetRRTimeElapsed, the next call again only re-stamps the clock.
	/// </summary>
	public static void S_PingHeartBeat(double hrv, double algoScore, double rawMetric)
	{
		if(dl == null)
		{
			return;
		}
		if(currRRTimeMSAdd <= 0L)
		{
			System.TimeSpan timeSpan = DateTime.UtcNow.Subtract(new DateTime(1970, 1, 1));
			currRRTimeMSAdd = (long)timeSpan.TotalMilliseconds;
			checkHrvValidFlag = true;
		}
		if(checkHrvValidFlag)
		{
			checkHrvValidFlag = false;
			if(onDeviceDataResume != null)
			{
				onDeviceDataResume();
			}
			System.TimeSpan timeSpan = new System.TimeSpan(DateTime.UtcNow.Subtract(new DateTime(1970, 1, 1)).Ticks);
			currRRTimeMSAdd = (long)timeSpan.TotalMilliseconds;
		}
		else
		{
			dl.PingHeartBeat(hrv, algoScore, rawMetric);
		}
	}

	public static void ClearDataLump()
	{
		if(dataString != null)
		{
			dataString.Clear();
		}
	}

	/// <summary>
	/// Fires onDeviceDataStop only when the flag goes from false to true, so repeated calls during
	/// one gap fire it once; currStartTime is set on the first call only.
	/// </summary>
	public static void ResetRRTimeElapsed()
	{
		if(currStartTime <= 0f)
		{
			currStartTime = Time.realtimeSinceStartup;
		}
		currRRTimeAdd = Time.realtimeSinceStartup - currStartTime;
		System.TimeSpan timeSpan = new System.TimeSpan(DateTime.UtcNow.Subtract(new DateTime(1970, 1, 1)).Ticks);
		currRRTimeMSAdd = (long)timeSpan.TotalMilliseconds;
		if(!checkHrvValidFlag)
		{
			DebugPlayerUI.AddStatusText("checkHrvValidFlag TRUE!");
			if(onDeviceDataStop != null)
			{
				onDeviceDataStop();
			}
		}
		checkHrvValidFlag = true;
	}
#endregion Utility

	public static void S_DoGetLeaderboard(GlobalConsts.DelegateVoid doneCB = null)
	{
		if(dl == null)
		{
			return;
		}
		dl.StartCoroutine(dl.GetLeaderboard(doneCB));
	}

	public static void S_GetPlayerGold(GlobalConsts.DelegateVoid doneCB)
	{
		if(dl == null)
		{
			return;
		}
		dl.StartCoroutine(dl.GetPlayerGold(doneCB));
	}

	public static void S_ClaimReward(GlobalConsts.DelegateVoid doneCB)
	{
		if(dl == null)
		{
			return;
		}
		dl.StartCoroutine(dl.ClaimReward(doneCB));
	}

	public static void S_GetInventory()
	{
		if(dl == null)
		{
			return;
		}
		dl.StartCoroutine(dl.GetInventory());
	}

	public static void S_SetInventory()
	{
		if(dl == null)
		{
			return;
		}
		dl.StartCoroutine(dl.SetInventory());
	}

	//SEND A FAKE HRV PACKET
	public void SendTestPing()
	{
		PingHeartBeat(0, 0, 0);
	}

	/// <summary>
	/// Ensures an id exists before the record is built; it does not itself check for a session
	/// hash.
	/// </summary>
	public void PingHeartBeat(double hrv, double algoScore, double rawMetric)
	{
		if(id == string.Empty)
		{
			id = "UP-" + GetRandomString(7);
		}

		AddShiftBatchPingData(hrv, algoScore, rawMetric);
	}

	/// <summary>
	/// The guard stops a re-enable from adding the scene handler a second time.
	/// </summary>
	void OnEnable()
	{
		if(!subScribed)
		{
			UnityEngine.SceneManagement.SceneManager.sceneLoaded += OnLevelFinishedLoading;
		}
		subScribed = true;
	}

	void OnDisable()
	{
		if(subScribed)
		{
			UnityEngine.SceneManagement.SceneManager.sceneLoaded -= OnLevelFinishedLoading;
		}
		subScribed = false;
	}

	/// <summary>
	/// The singleton clears dl and stops its coroutines. Any other instance instead resets the
	/// elapsed time and re-stamps the timestamp.
	/// </summary>
	void OnDestroy()
	{
		if(subScribed)
		{
			UnityEngine.SceneManagement.SceneManager.sceneLoaded -= OnLevelFinishedLoading;
			subScribed = false;
		}
		if(dl == this)
		{
			dl = null;
			StopAllCoroutines();
			return;
		}
		currRRTimeAdd = 0f;
		System.TimeSpan timeSpan = new System.TimeSpan(DateTime.UtcNow.Subtract(new DateTime(1970, 1, 1)).Ticks);
		currRRTimeMSAdd = (long)timeSpan.TotalMilliseconds;
	}
	void OnDestory()
	{
		if(subScribed)
		{
			UnityEngine.SceneManagement.SceneManager.sceneLoaded -= OnLevelFinishedLoading;
		}
		subScribed = false;
	}
	/// <summary>
	/// A second instance disables and destroys itself, leaving the first in charge. The survivor
	/// detaches to the scene root, because DontDestroyOnLoad works on root objects, and loads the
	/// resend cache once.
	/// </summary>
	void Awake()
	{
		if(dl != null && dl != this)
		{
			enabled = false;
			UnityEngine.Object.Destroy(gameObject);
			return;
		}
		transform.SetParent(null);
		dl = this;
		currRRTimeAdd = 0f;
		if(shiftCachedData == null)
		{
			LoadShiftCachedData();
		}
		if(!subScribed)
		{
			UnityEngine.SceneManagement.SceneManager.sceneLoaded += OnLevelFinishedLoading;
		}
		DontDestroyOnLoad(gameObject);
		sendingSeasonData = new List<SeasonDataChange>();
	}

	// Use this for initialization
	void Start() {
		testConnTimer = 0f;
		if(sendDummyLogs)
		{
			sendDummyLogs = GlobalConsts.fakeHrvr;
		}
		// Resumes waiting on requests an earlier instance left running. Keys and values are copied
		// to arrays first, so coroutines that remove entries cannot disturb an enumeration of
		// ongoingData.
		if(ongoingData != null && ongoingData.Count > 0)
		{
			int c = ongoingData.Count;
			int idx = 0;
			WWW[] arrKeysWWW = new WWW[c];
			ShiftCacheData[] arrKeysSCD = new ShiftCacheData[c];
			foreach(KeyValuePair<WWW, ShiftCacheData> kvp in ongoingData)
			{
				arrKeysWWW[idx] = kvp.Key;
				arrKeysSCD[idx] = kvp.Value;
				idx++;
			}
			for(int q = 0; q < c; q++)
			{
				StartCoroutine(ContinueCheckResponseShiftBatchPing(arrKeysWWW[q], arrKeysSCD[q]));
			}
		}
		// Replays persisted gold changes that were never confirmed.
		LoadSendingSeasonDataPP();
	}
	
	// Update is called once per frame
	void Update()
	{
		// Runs the connection test until it finishes, then either sends cached data or re-arms the
		// test; fake pings, the batch flush and the deferred season save run every frame
		// regardless.
		if(testStat == TESTCONN.READY || testStat == TESTCONN.TESTING)
		{
			if(testConnTimer <= 0f)
			{
				TestConnection();
			}
			else
			{
				testConnTimer -= Time.deltaTime;
			}
		}
		else if(!hasConnection)
		{
			// A failed send clears hasConnection, which lands here and schedules a new test in 5
			// seconds.
			testStat = TESTCONN.READY;
			testConnTimer = 5f;
		}
		else if(hasConnection)
		{
			UpdateSendShiftCachedData();
		}

		if(sendDummyLogs)
		{
			UpdateSendFakePing();
		}

		//shift logging
		UpdateShiftIntervalPing();

		if(saveSendingPP)
		{
			SaveSendingSeasonDataPP(true);
		}
	}

	/// <summary>
	/// Writes the in-flight snapshot at most once per second, and only when something was added
	/// since the last write.
	/// </summary>
	protected void UpdateSaveOngoingData()
	{
		if(!doCacheOngoing)
		{
			return;
		}
		if(cacheOngoingTimer > 0f)
		{
			cacheOngoingTimer -= Time.deltaTime;
		}
		if(!cacheOngoingFlag || cachedOngoingData == null || cachedOngoingData.Count == 0)
		{
			return;
		}
		if(cacheOngoingTimer > 0f)
		{
			return;
		}
		cacheOngoingTimer = 1f;
		cacheOngoingFlag = false;
		string s = FullSerializerInterface.Serialize(cachedOngoingData.ToArray());
		PlayerPrefs.SetString(shiftOngoingPP, s);
	}
	
	/// <summary>
	/// Writes the cache at most once a second while dirty. When the cache drains, it writes an
	/// empty string so stale entries are not reloaded next launch.
	/// </summary>
	protected void UpdateSaveToPlayerPref()
	{
		if(!hasCachedDataUpdate)
		{
			return;
		}
		saveToPPTimer -= Time.deltaTime;
		if(saveToPPTimer > 0f)
		{
			return;
		}
		saveToPPTimer = 1f;
		hasCachedDataUpdate = false;
		if(shiftCachedData.Count == 0 && currShiftPP == string.Empty)
		{
			return;
		}
		if(shiftCachedData.Count == 0)
		{
			currShiftPP = string.Empty;
			PlayerPrefs.SetString(shiftPP, currShiftPP);
			return;
		}
		currShiftPP = FullSerializerInterface.Serialize(shiftCachedData.ToArray());
		PlayerPrefs.SetString(shiftPP, currShiftPP);
	}

	/// <summary>
	/// Adding 1 rather than resetting keeps the cadence, e.g. -0.02 becomes 0.98.
	/// </summary>
	protected void UpdateSendFakePing()
	{
		fakeHrvTimer -= Time.deltaTime;
		if(fakeHrvTimer > 0f)
		{
			return;
		}
		fakeHrvTimer += 1f;
		SendTestPing();
	}

	/// <summary>
	/// Each scene load resets the event data to the scene name and build version.
	/// </summary>
	protected void OnLevelFinishedLoading(UnityEngine.SceneManagement.Scene scene, UnityEngine.SceneManagement.LoadSceneMode mode)
	{
		if(eventDict != null)
		{
			eventDict.Clear();
		}
		SetEventDict("CurrentScene", Application.loadedLevelName);
		SetEventDict("Version", Application.version);
		if(dataString != null)
		{
			dataString.Clear();
		}
	}

#region SHIFT LOGGING
	/// <summary>
	/// Merges saved failures and the saved in-flight snapshot into one list, so both are resent.
	/// </summary>
	protected void LoadShiftCachedData()
	{
		if(shiftCachedData != null)
		{
			return;
		}
		shiftCachedData = new List<ShiftCacheData>();
		string s = PlayerPrefs.GetString(shiftPP, string.Empty);
		if(!string.IsNullOrEmpty(s))
		{
			ShiftCacheData[] arrSCD = FullSerializerInterface.Deserialize(typeof(ShiftCacheData[]), s) as ShiftCacheData[];
			shiftCachedData.AddRange(arrSCD);
		}
		s = PlayerPrefs.GetString(shiftOngoingPP, string.Empty);
		if(!string.IsNullOrEmpty(s))
		{
			ShiftCacheData[] arrSCD = FullSerializerInterface.Deserialize(typeof(ShiftCacheData[]), s) as ShiftCacheData[];
			shiftCachedData.AddRange(arrSCD);
		}
	}

	/// <summary>
	/// Builds one JSON record per ping and appends it to the batch. hrv is added to the timestamp
	/// after truncation, e.g. 812.7 adds 812 ms.
	/// </summary>
	protected void AddShiftBatchPingData(double hrv, double algoscore, double rawMetric)
	{
		if(!GlobalConsts.doShiftLogging || shiftHash == string.Empty)
		{
			return;
		}
		currRRTimeMSAdd += (long)hrv;

		//add gamedata
		string gamedata = GenerateGamedataString("\\\"", (float)rawMetric);

		System.TimeSpan timeSpan = DateTime.UtcNow.Subtract(new DateTime (1970, 1, 1));
		TimeSpan elapsed = new System.TimeSpan(timeSpan.Ticks);
		// InvariantCulture keeps "." as the decimal point; e.g. hrv 812.0 prints as 812.000.
		// gamedata is embedded as a string value, which is why its quotes arrive pre-escaped.
		string message = "{" + string.Format(System.Globalization.CultureInfo.InvariantCulture, "\"rr\":{0:F3},\"timestamp\":{1},\"timeingame\":{2:F2},\"gamedata\":\"{3}\",\"gamescore\":{4:D},\"gamemetric\":{5:F3},\"buildnumber\":\"{6}\",\"device\":\"{7}\"",
			(float)hrv, currRRTimeMSAdd.ToString(), Time.time, gamedata, TimerPointsUI.GetScore(), algoscore, Application.version, SystemInfo.deviceModel) + "}";
		if(Debug.isDebugBuild)
		{
			Debug.Log("Message : " + message);
		}
		// A changed hash forces an immediate flush, so the old records go out under their own hash
		// before new ones join.
		if(batchData != null && batchData.hash != shiftHash)
		{
			intervalTimer = 0f;
			UpdateShiftIntervalPing();
		}
		// A fresh batch gets a full interval before its first send.
		if(batchData == null)
		{
			batchData = new ShiftBatchData(shiftHash);
			intervalTimer = intervalLength;
		}
		batchData.Add(message);
		if(Debug.isDebugBuild)
		{
			dispLastShiftPingSize = message.Length;
		}
	}
	/// <summary>
	/// Puts rawMetric first, then one quoted pair per event entry; with "\"" and {Version: 1.2} the
	/// result is {"rawMetric":"0.5","Version":"1.2"}. Returns "{}" when no event data exists.
	/// </summary>
	protected string GenerateGamedataString(string escParan = "\"", float rawMetric = 0f)
	{
		//create gamedata for shift
		if(eventDict == null)
		{
			return "{}";
		}
		string fullStr = "{" + escParan + "rawMetric" + escParan + ":" + escParan + rawMetric.ToString() + escParan;
		bool skipFirst = false;
		foreach(KeyValuePair<string, string> kvp in eventDict)
		{
			if(!skipFirst)
			{
				fullStr += ",";
			}
			else
			{
				skipFirst = false;
			}
			fullStr += escParan + kvp.Key + escParan + ":" + escParan + kvp.Value + escParan;
		}
		fullStr += "}";
		return fullStr;
	}

	/// <summary>
	/// Renders one "key = value &lt;br&gt;" line per event; empty when no events exist.
	/// </summary>
	protected string GenerateEventString()
	{
		if(eventDict == null)
		{
			return string.Empty;
		}
		string s = string.Empty;
		foreach(KeyValuePair<string, string> kvp in eventDict)
		{
			s += kvp.Key + " = " + kvp.Value + " <br>";
		}
		return s;
	}
#endregion SHIFT LOGGING	

	/// <summary>
	/// Error means no connection; Undetermined stays TESTING and is polled again next frame, since
	/// the timer is already 0; any other status counts as connected.
	/// </summary>
	protected void TestConnection()
	{
		ConnectionTesterStatus status = Network.TestConnection();
		switch(status)
		{
		case ConnectionTesterStatus.Error: 
			testMessage = "Problem determining NAT capabilities";
			//Problem determining NAT capabilities
			testStat = TESTCONN.DONETEST;
			hasConnection = false;
			break;
		
		case ConnectionTesterStatus.Undetermined: 
			testMessage = "Undetermined NAT capabilities";
			//NAT capabilities undetermined
			testStat = TESTCONN.TESTING;
			break;
		default:
			testStat = TESTCONN.DONETEST;
			hasConnection = true;
			break;
		}
		if(testStat == TESTCONN.DONETEST && Debug.isDebugBuild)
		{
			Debug.Log("Connection result: " + status);
		}
	}

	/// <summary>
	/// Appends at the tail and marks the entry cached, so a resend that fails rotates behind the
	/// newer entries.
	/// </summary>
	protected static void AddShiftDataToCache(string hash, string dat)
	{
		if(shiftCachedData == null)
		{
			shiftCachedData = new List<ShiftCacheData>();
		}
		ShiftCacheData addData = new ShiftCacheData();
		addData.hash = hash;
		addData.data = dat;
		addData.isCached = true;
		shiftCachedData.Add(addData);
	}
	
	protected static void AddToOngoingDataCache(WWW w, string hash, string dat)
	{
		ShiftCacheData addData = new ShiftCacheData();
		addData.data = dat;
		addData.hash = hash;
		AddToOngoingDataCache(w, addData);
	}

	/// <summary>
	/// Dictionary.Add throws on a duplicate key, which only holds because each request object is
	/// new. Setting the flag marks the snapshot for saving.
	/// </summary>
	protected static void AddToOngoingDataCache(WWW w, ShiftCacheData scd)
	{
		if(ongoingData == null)
		{
			ongoingData = new Dictionary<WWW, ShiftCacheData>();
		}
		ongoingData.Add(w, scd);
		cacheOngoingFlag = true;
		if(cachedOngoingData == null)
		{
			cachedOngoingData = new List<ShiftCacheData>();
		}
		cachedOngoingData.Add(scd);
	}

	/// <summary>
	/// Saves before the empty check, so the cleared state is persisted too. The head is removed
	/// before sending; setting the timer to 0 makes the next call write the shortened list.
	/// </summary>
	protected void UpdateSendShiftCachedData()
	{
		if(shiftCachedData == null)
		{
			return;
		}
		UpdateSaveToPlayerPref();
		if(shiftCachedData.Count == 0)
		{
			return;
		}
		if(cacheSendCounter > maxCacheSend)
		{
			return;
		}
		ShiftCacheData dat = shiftCachedData[0];
		shiftCachedData.RemoveAt(0);	//to minimize the dups, remove from list immediately
		StartCoroutine(SendShiftCachedPing(dat));
		hasCachedDataUpdate = true;
		saveToPPTimer = 0f;
	}

	/// <summary>
	/// Counts itself before the request; on error the payload is re-appended to the cache and
	/// hasConnection drops, which makes Update retest before more resends.
	/// </summary>
	protected IEnumerator SendShiftCachedPing(ShiftCacheData dat)
	{
		if(!GlobalConsts.doShiftLogging || dat.hash == string.Empty)
		{
			yield break;
		}
		cacheSendCounter++;
		WWWForm form = new WWWForm();
		form.AddField("data", dat.data);
		//store has an array of STRING values ex: ["{\"rr\":2.1,\"timestamp\":1482393502033,\"timeingame\":1.33,\"gamedata\":\"test\",\"gamescore\":1,\"gamemetric\":0,\"buildnumber\":\"0.0.9\",\"device\":\"Samsung Galaxy S7\"}"]
		WWW w = new WWW("https://api.example/mhvg/store?hash=" + dat.hash, form);
		AddToOngoingDataCache(w, dat);
		yield return w;
		cacheSendCounter--;
		if(!string.IsNullOrEmpty(w.error))
		{
			AddShiftDataToCache(dat.hash, dat.data);
			hasConnection = false;
			if(Debug.isDebugBuild)
			{
				Debug.LogError(w.error);
				Debug.LogError(w.text);
			}
			DebugPlayerUI.AddSystemText(w.text);
		}
		else if(Debug.isDebugBuild)
		{
			Debug.Log(w.text);
		}
		// Whatever the outcome, the payload leaves the in-flight tracking, since a failure has
		// just re-cached it.
		if(cachedOngoingData != null)
		{
			cachedOngoingData.Remove(dat);
		}
		if(ongoingData != null)
		{
			ongoingData.Remove(w);
		}
	}
	/// <summary>
	/// E.g. 60 entries drop the oldest 30; 49 or fewer are left untouched.
	/// </summary>
	protected static void CleanupCachedData()
	{
		if(shiftCachedData == null)
		{
			return;
		}
		if(shiftCachedData.Count < maxCachedEntries)
		{
			return;
		}
		//clear the list of the oldest items
		shiftCachedData.RemoveRange(0, shiftCachedData.Count / 2);
	}

	protected IEnumerator AddLeaderboardScore(int val, GlobalConsts.DelegateInt cb)
	{
		string weburl = c_addLeaderboardScore + shiftHash;
		string data = val.ToString();
		if(Debug.isDebugBuild)
		{
			Debug.Log(data);
		}
		
		WWWForm form = new WWWForm();
		form.AddField("set_score", data);
		
		WWW w = new WWW(weburl, form);
		yield return w;

		if (!string.IsNullOrEmpty(w.error))
		{
			Debug.Log("FAIL");
			Debug.Log(w.text);
			Debug.Log(w.error);
			Debug.LogError(w.text);
			DebugPlayerUI.AddSystemText(w.text);
			if(cb != null)
			{
				cb(val);
			}
		}
		else
		{
			if (Debug.isDebugBuild)
			{
				Debug.Log(w.text);
			}
			if(cb != null)
			{
				cb(0);
			}
		}
	}
	
	/// <summary>
	/// Without a callback, the change is persisted before sending and retried by starting a fresh
	/// copy until it succeeds; each copy re-adds itself. With a callback, sdc stays null, nothing
	/// is persisted, and the Remove calls find nothing.
	/// </summary>
	protected IEnumerator AddPlayerGold(int val, string hash, GlobalConsts.DelegateInt cb)
	{
		if(!GlobalConsts.doShiftLogging)
		{
			yield break;
		}
		SeasonDataChange sdc = null;
		if(cb == null)
		{
			sdc = new SeasonDataChange(SeasonDataChange.DATATYPE.GOLD, val, hash);
			if(sendingSeasonData == null)
			{
				sendingSeasonData = new List<SeasonDataChange>();
			}
			sendingSeasonData.Add(sdc);
			SaveSendingSeasonDataPP();
		}

		string weburl = c_addPlayerGold + hash;
		WWWForm form = new WWWForm();
		form.AddField("set_gold", val.ToString());
		
		WWW w = new WWW(weburl, form);
		yield return w;

		if (!string.IsNullOrEmpty(w.error))
		{
			if(Debug.isDebugBuild)
			{
				Debug.Log("FAIL");
				Debug.LogError(w.error);
			}
			Debug.LogError(w.text);
			Debug.LogError(w.error);
			DebugPlayerUI.AddSystemText(w.text);
			if(cb != null)
			{
				cb(val);
			}
			else	//we need to make sure we can resend
			{
				sendingSeasonData.Remove(sdc);
				if(dl != null)
				{
					dl.StartCoroutine(dl.AddPlayerGold(val, hash, cb));
				}
			}
		}
		else
		{
			sendingSeasonData.Remove(sdc);
			//Save to PP
			SaveSendingSeasonDataPP();
			if(Debug.isDebugBuild)
			{
				Debug.Log(w.text);
			}
			// A blank body skips parsing and the callback entirely.
			if(!string.IsNullOrEmpty(w.text.Trim()))//we have a response in the text
			{
				NWGetSetGold nwData = FullSerializerInterface.Deserialize(typeof(NWGetSetGold), w.text) as NWGetSetGold;
				if(nwData.error == string.Empty)
				{
					PlayerMetaData.SetPlayerGold(int.Parse(nwData.gold));
					if(cb != null)
					{
						//we had success---break out
						cb(0);
					}
				}
				else
				{
					if(Debug.isDebugBuild)
					{
						Debug.Log("FAIL");
						Debug.LogError(nwData.error);
					}
					if(cb != null)
					{
						//we had a fail
						cb(val);
					}
				}
			}
		}
	}

	/// <summary>
	/// Reads the same endpoint without a form and applies the returned gold; doneCB runs on both
	/// outcomes but not when logging is off.
	/// </summary>
	protected IEnumerator GetPlayerGold(GlobalConsts.DelegateVoid doneCB)
	{
		if(!GlobalConsts.doShiftLogging)
		{
			yield break;
		}
		string weburl = c_addPlayerGold + shiftHash;
		
		WWW w = new WWW(weburl);
		yield return w;

		if (!string.IsNullOrEmpty(w.error))
		{
			if(Debug.isDebugBuild)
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
			if(Debug.isDebugBuild)
			{
				Debug.Log(w.text);
			}
			if(!string.IsNullOrEmpty(w.text.Trim()))//we have a response in the text
			{
				NWGetSetGold nwData = FullSerializerInterface.Deserialize(typeof(NWGetSetGold), w.text) as NWGetSetGold;
				if(nwData.error == string.Empty)
				{
					PlayerMetaData.SetPlayerGold(int.Parse(nwData.gold));
				}
				else
				{
					if(Debug.isDebugBuild)
					{
						Debug.Log("FAIL");
						Debug.LogError(nwData.error);
					}
				}
			}
		}
		if(doneCB != null)
		{
			doneCB();
		}
	}

	/// <summary>
	/// On error it queues another attempt and still calls doneCB, so doneCB fires once per attempt.
	/// </summary>
	protected IEnumerator ClaimReward(GlobalConsts.DelegateVoid doneCB)
	{
		if (!GlobalConsts.doShiftLogging)
		{
			yield break;
		}
		string weburl = c_claimreward + shiftHash;
		
		WWW w = new WWW(weburl);
		yield return w;

		if (!string.IsNullOrEmpty(w.error))
		{
			if(Debug.isDebugBuild)
			{
				Debug.Log("FAIL");
				Debug.LogError(w.error);
			}
			Debug.LogError(w.text);
			Debug.LogError(w.error);
			DebugPlayerUI.AddSystemText(w.text);
			S_ClaimReward(doneCB);
		}
		else
		{
			if(Debug.isDebugBuild)
			{
				Debug.Log(w.text);
			}
			if(!string.IsNullOrEmpty(w.text.Trim()))//we have a response in the text
			{
			}
		}
		if(doneCB != null)
		{
			doneCB();
		}
	}
	
	/// <summary>
	/// The cachekiller value makes each URL distinct. An error clears the boards and retries only
	/// when a callback exists; doneCB runs only on success.
	/// </summary>
	protected IEnumerator GetLeaderboard(GlobalConsts.DelegateVoid doneCB)
	{
		if(!GlobalConsts.doShiftLogging)
		{
			yield break;
		}
		string weburl = c_getLeaderboardURL + shiftHash + "&cachekiller=" + Time.time;
		
		WWW w = new WWW(weburl);
		yield return w;

		if (!string.IsNullOrEmpty(w.error))
		{
			if(Debug.isDebugBuild)
			{
				Debug.Log("FAIL");
				Debug.LogError(w.error);
			}
			Leaderboard.S_SetLeaderboards(null);
			Debug.LogError(w.text);
			Debug.LogError(w.error);
			DebugPlayerUI.AddSystemText(w.text);
			if(doneCB != null)
			{
				S_DoGetLeaderboard(doneCB);
			}
		}
		else
		{
			if(Debug.isDebugBuild)
			{
				Debug.Log(w.text);
			}
			if(!string.IsNullOrEmpty(w.text.Trim()))//we have a response in the text
			{
			}
			if(doneCB != null)
			{
				doneCB();
			}
		}
	}

	/// <summary>
	/// Posts the form with replace=true in the query; the outcome is only logged.
	/// </summary>
	protected IEnumerator SetInventory()
	{
		if(!GlobalConsts.doShiftLogging)
		{
			yield break;
		}
		string weburl = "https://api.example/mhvg/setuserdata?hash=" + shiftHash + "&replace=true";
		string data = string.Empty;
		if(Debug.isDebugBuild)
		{
			Debug.Log(data);
		}
		WWWForm form = new WWWForm();
		form.AddField("data", data);
		WWW w = new WWW(weburl, form);
		yield return w;

		if (!string.IsNullOrEmpty(w.error))
		{
			Debug.Log("FAIL");
			Debug.Log(w.text);
			Debug.Log(w.error);
			Debug.LogError(w.text);
			DebugPlayerUI.AddSystemText(w.text);
		}
		else if (Debug.isDebugBuild)
		{
			Debug.Log(w.text);
		}
	}

	/// <summary>
	/// Parses the reply into a local UserDataPacket only when the body is non-blank.
	/// </summary>
	protected IEnumerator GetInventory()
	{
		if(!GlobalConsts.doShiftLogging)
		{
			yield break;
		}
		string weburl = "https://api.example/mhvg/getuserdata?hash=" + shiftHash + "&cachekiller=" + Time.time;
		
		WWW w = new WWW(weburl);
		yield return w;

		if (!string.IsNullOrEmpty(w.error))
		{
			Debug.Log("FAIL");
			Debug.Log(w.error);
		}
		else
		{
			if (Debug.isDebugBuild)
			{
				Debug.Log(w.text);
			}
			UserDataPacket udp = null;
			if(!string.IsNullOrEmpty(w.text.Trim()))//we have a response in the text
			{
				udp = FullSerializerInterface.Deserialize(typeof(UserDataPacket), w.text) as UserDataPacket;
			}
		}
	}

	/// <summary>
	/// Unscaled time keeps flushing while the game is paused. The send uses the batch's own hash,
	/// and the batch is then retagged to the current shiftHash and emptied for the next interval.
	/// </summary>
	protected void UpdateShiftIntervalPing()
	{
		if(batchData == null || batchData.data.Count == 0)
		{
			return;
		}
		//shiftIntervalTimer has expired
		intervalTimer -= Time.unscaledDeltaTime;
		if(Debug.isDebugBuild)
		{
			dispIntervalTimer = intervalTimer;
		}
		if(intervalTimer > 0f)
		{
			return;
		}
		intervalTimer = intervalLength;

		string batchPingMsg = GenerateBatchPingMessage(batchData);
		
		StartCoroutine(SendShiftBatchPing(batchData.hash, batchPingMsg));
		if(Debug.isDebugBuild)
		{
			dispLastShiftBatchSize = batchPingMsg.Length;
		}
		batchData.hash = shiftHash;
		batchData.data.Clear();
	}

	/// <summary>
	/// Records are JSON objects already, so joining them gives a JSON array, e.g. two records
	/// become "[r1,r2]".
	/// </summary>
	protected string GenerateBatchPingMessage(ShiftBatchData bd)
	{
		if(bd == null || bd.data == null)
		{
			return string.Empty;
		}
		string s = "[" + string.Join(",", bd.data.ToArray()) + "]";
		return s;
	}

	/// <summary>
	/// Waits on a request started by an earlier instance. Resends it had counted are uncounted
	/// here, and a failure puts the payload back in the resend cache.
	/// </summary>
	protected IEnumerator ContinueCheckResponseShiftBatchPing(WWW w, ShiftCacheData scd)
	{
		if(Debug.isDebugBuild)
		{
			Debug.Log("ContinueCheckResponseShiftBatchPing");
		}
		if(scd == null)
		{
			yield break;
		}
		yield return w;
		if(scd.isCached)
		{
			cacheSendCounter--;
		}
		if(w == null || !string.IsNullOrEmpty(w.error))
		{
			if(!currFail)
			{
				currFail = true;
				if(Debug.isDebugBuild)
				{
					Debug.Log("fail " + w.error);
				}
			}
			if(Debug.isDebugBuild)
			{
				Debug.Log("FAIL" + w.text);
			}
			AddShiftDataToCache(scd.hash, scd.data);
			hasConnection = false;
		}
		else
		{
			if(currFail)
			{
				currFail = false;
				if(Debug.isDebugBuild)
				{
					Debug.Log("SUCCESS");
				}
			}
			if(Debug.isDebugBuild)
			{
				Debug.Log("SUCCESS MSG: " + w.text + "[END]");
			}
			if(ongoingData != null)
			{
				ongoingData.Remove(w);
			}
		}
	}

	/// <summary>
	/// Tracks the request as in flight before waiting; a failure re-caches the whole batch under
	/// its hash and drops hasConnection.
	/// </summary>
	protected IEnumerator SendShiftBatchPing(string hash, string msg)
	{
		if(Debug.isDebugBuild)
		{
			Debug.Log("SendShiftBatchPing");
		}
		WWWForm form = new WWWForm();
		form.AddField("data", msg);
		//store has an array of STRING values ex: ["{\"rr\":2.1,\"timestamp\":1482393502033,\"timeingame\":1.33,\"gamedata\":\"test\",\"gamescore\":1,\"gamemetric\":0,\"buildnumber\":\"0.0.9\",\"device\":\"Samsung Galaxy S7\"}"]
		WWW w = new WWW("https://api.example/mhvg/store?hash=" + hash, form);
		AddToOngoingDataCache(w, hash, msg);
		yield return w;
		if(!string.IsNullOrEmpty(w.error))
		{
			if(!currFail)
			{
				currFail = true;
				if(Debug.isDebugBuild)
				{
					Debug.Log("fail " + w.error);
				}
			}
			if(Debug.isDebugBuild)
			{
				Debug.Log("FAIL" + w.text);
			}
			AddShiftDataToCache(hash, msg);
			hasConnection = false;
		}
		else
		{
			if(currFail)
			{
				currFail = false;
				if(Debug.isDebugBuild)
				{
					Debug.Log("SUCCESS");
				}
			}
			if(Debug.isDebugBuild)
			{
				Debug.Log("SUCCESS MSG: " + w.text + "[END]");
			}
			ongoingData.Remove(w);
		}
	}

	/// <summary>
	/// A plain call only sets the flag; Update then forces a single write, so several changes in
	/// one frame save once.
	/// </summary>
	protected void SaveSendingSeasonDataPP(bool force = false)
	{
		if(!force)
		{
			saveSendingPP = true;
			return;
		}
		saveSendingPP = false;
		if(sendingSeasonData == null)
		{
			return;
		}
		PlayerPrefs.SetString(c_sendingSeasonDataPP, FullSerializerInterface.Serialize(sendingSeasonData.ToArray()));
	}
	/// <summary>
	/// Only GOLD entries are replayed, each with a null callback so it persists and retries itself.
	/// Any exception from bad saved data is swallowed so Start still finishes.
	/// </summary>
	protected void LoadSendingSeasonDataPP()
	{
		try
		{
			string s = PlayerPrefs.GetString(c_sendingSeasonDataPP, string.Empty);
			if(s == string.Empty)
			{
				return;
			}
			SeasonDataChange[] arrSDC = FullSerializerInterface.Deserialize(typeof(SeasonDataChange[]), s) as SeasonDataChange[];
			if(arrSDC != null && arrSDC.Length > 0)
			{
				foreach(SeasonDataChange sdc in arrSDC)
				{
					if(sdc.dataType == SeasonDataChange.DATATYPE.GOLD)
					{
						StartCoroutine(AddPlayerGold(sdc.val, sdc.hash, null));
					}
				}
			}
		}
		catch(System.Exception)
		{
		}
	}
}
