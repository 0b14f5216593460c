/*
 * Buffers one telemetry record per heartbeat for the open backend session and posts them in
 * batches to the game-data endpoint. Failed batches are kept in a retry queue stored in
 * PlayerPrefs. A single persistent instance, held in the static dl, drives everything from Update:
 * it polls a connection test, starts retry sends while online, flushes the pending batch every
 * intervalLength seconds and periodically saves the requests still in flight. Static helpers let
 * other code open and close the session, feed heartbeats and set event fields that are embedded in
 * every record. Requests in flight are tracked by their WWW, so a failed one can be re-queued and
 * a saved snapshot of them is retried at the next launch.
 */
using UnityEngine;
using System.Collections;
using System.Collections.Generic;
using System;
using System.Linq;
using FullSerializer;

public class CachedDataLogging : MonoBehaviour
{
    protected const string c_urlStoreGameData = "https://backend.example/api/session/gamedata";
    protected const string c_urlSessionStart  = "https://backend.example/api/session/start";
    protected const string c_urlSessionEnd    = "https://backend.example/api/session/end";

    /// <summary>
    /// Singleton instance set in Awake; the static entry points do nothing, or answer at once,
    /// while it is null.
    /// </summary>
    protected static CachedDataLogging dl;
    public static bool sendDummyLogs = false;
    /// <summary>
    /// Tracks whether the last finished send failed, so the fail and success debug logs print only
    /// when the outcome changes.
    /// </summary>
    public static bool currFail = false;
    /// <summary>
    /// Event fields copied into every heartbeat record's data string by GenerateGamedataString;
    /// cleared and reseeded on each scene load.
    /// </summary>
    public static Dictionary<string, string> eventDict;
    public static float currRRTimeAdd;
    /// <summary>
    /// Unix-millisecond timestamp of the next record; anchored to the clock, then advanced by each
    /// hrv value, so record timestamps follow the sum of hrv values rather than the wall clock.
    /// </summary>
    public static long currRRTimeMSAdd;
    /// <summary>
    /// One unsent batch: hash is the session id its records belong to, data is the JSON array of
    /// records, and isCached marks entries that came out of the retry queue. Serialized with
    /// FullSerializer for PlayerPrefs.
    /// </summary>
    [Serializable] public class ShiftCacheData
    {
        public string hash;
        public string data;
        public bool isCached;
    }
    /// <summary>
    /// Retry queue of failed batches, oldest first; loaded once per process in Awake and written to
    /// PlayerPrefs under shiftPP.
    /// </summary>
    public static List<ShiftCacheData> shiftCachedData;
    private static string c_authHeader = "YOUR_API_TOKEN";
    protected static bool hasConnection = true;
    protected static string testMessage = string.Empty;
    public static bool doCacheOngoing = true;
    public static bool cacheOngoingFlag = false;
    /// <summary>
    /// Holds the same ShiftCacheData objects as the values of ongoingData, kept as a list so they
    /// can be serialized under shiftOngoingPP.
    /// </summary>
    public static List<ShiftCacheData> cachedOngoingData;
    /// <summary>
    /// True when the stored in-flight snapshot holds no entries, which lets UpdateSaveOngoingData
    /// skip rewriting an empty list.
    /// </summary>
    protected static bool cachedOngoingPPEmpty = false;

    /// <summary>
    /// Cached sends this instance counts as in flight; compared with maxCacheSend before another
    /// one is started.
    /// </summary>
    protected int cacheSendCounter = 0;
    public static string sessionId = string.Empty;
    public static string chars = "ABCDEFGHIJKLMNOPQRSTUVWXYZ0123456789";
    public static string id = string.Empty;
    public static string shiftPP = "ShiftCachedData1705";
    public static int maxCachedEntries = 50;
    protected static int maxCacheSend = 1;
    public static string shiftOngoingPP = "ShiftOngoingCached";
    /// <summary>
    /// Last string written to or read from shiftPP, used to skip writing an empty queue a second
    /// time.
    /// </summary>
    public static string currShiftPP = string.Empty;
    /// <summary>
    /// Seconds until the in-flight snapshot may be written again; starts at 2 and is reset to 7
    /// after each write.
    /// </summary>
    public static float cacheOngoingTimer = 2f;

    /// <summary>
    /// Dirty flag and one-second throttle for writing the retry queue to PlayerPrefs.
    /// </summary>
    protected static bool hasCachedDataUpdate = true;
    protected static float saveToPPTimer = 1f;

    /// <summary>
    /// Records gathered since the last flush, with hash holding the session id they were recorded
    /// under.
    /// </summary>
    public class ShiftBatchData
    {
        public List<string> data;
        public string hash = string.Empty;

        public ShiftBatchData()
        {
            data = new List<string>();
        }
        
        public ShiftBatchData(string hash)
        {
            this.hash = hash;
            data = new List<string>();
        }

        public void Add(string msg)
        {
            if(data == null)
            {
                data = new List<string>();
            }
            data.Add(msg);
        }
    }
    public static ShiftBatchData batchData;
    /// <summary>
    /// Seconds between flushes; intervalTimer counts down in unscaled time, and only while the
    /// batch holds records.
    /// </summary>
    public float intervalLength = 10f;
    public float intervalTimer  = 10f;

    public static float currStartTime;
    protected float fakeHrvTimer = 1f;

    /// <summary>
    /// READY and TESTING make Update poll Network.TestConnection once testConnTimer runs out;
    /// DONETEST stops polling until hasConnection turns false.
    /// </summary>
    protected static TESTCONN testStat = TESTCONN.READY;
    protected static float testConnTimer = 0f;

    protected float dispIntervalTimer;
    protected int dispLastShiftBatchSize;
    protected int dispLastShiftPingSize;

    /// <summary>
    /// True while heartbeat data is expected to resume; the next heartbeat only re-anchors the
    /// timestamp and is not recorded.
    /// </summary>
    protected static bool checkHrvValidFlag;
    protected static int checkHrvValidThreshold = 1000;
    public delegate void DelegateVoid();
    public static DelegateVoid onDeviceDataStop;
    public static DelegateVoid onDeviceDataResume;

    /// <summary>
    /// Requests in flight mapped to their payload, so a failed or interrupted request can be put
    /// back into the retry queue.
    /// </summary>
    protected static Dictionary<WWW, ShiftCacheData> ongoingData;

    /// <summary>
    /// Whether OnLevelFinishedLoading is registered with sceneLoaded, so OnDisable and OnDestroy
    /// know to remove it.
    /// </summary>
    protected bool subScribed = false;
    protected bool saveSendingPP;

    protected enum TESTCONN
    {
        READY,
        TESTING,
        DONETEST
    }
    
    public static void SetAuthHeader(string auth)
    {
        c_authHeader = auth;
    }

    public static bool GetHasConnection()
    {
        return hasConnection;
    }

    /// <summary>
    /// Parsed from the session responses; id stays -1 when the response carries no id, which
    /// SessionStart treats as no session.
    /// </summary>
    public class SessionData
    {
        public int season_id;
        public int id = -1;
    }
    protected SessionData currSessionData;

    public class GetBackendResponse
    {
        public string status = string.Empty;
    }

    public static string GetID()
    {
        return sessionId;
    }

    /// <summary>
    /// Calls cb(1) at once when there is no instance or a session is already open; otherwise
    /// SessionStart later calls cb(0) on success or cb(-1) on failure.
    /// </summary>
    public static void TryStartSession(GlobalConsts.DelegateInt cb)
    {
        if(dl == null || sessionId != string.Empty)
        {
            if(cb != null)
            {
                cb(1);
            }
            return;
        }
        dl.StartCoroutine(dl.SessionStart(DataLogging.GetPlayerId(), cb));
    }

    public static void TryEndSession(GlobalConsts.DelegateInt cb = null)
    {
        if (dl == null || sessionId == string.Empty)
        {
            if (cb != null)
            {
                cb(1);
            }
            return;
        }
        // StartCoroutine runs SessionEnd up to its first yield before returning, so the form
        // already holds the session id when the next line clears it; clearing it here also makes
        // AddShiftBatchPingData drop further beats.
        dl.StartCoroutine(dl.SessionEnd(DataLogging.GetPlayerId(), cb));
        sessionId = string.Empty;
    }

    public static bool GetCheckHRVFlag()
    {
        return checkHrvValidFlag;
    }

    /// <summary>
    /// Each overload stores its value as a string and overwrites an existing key; the dictionary is
    /// created on first use.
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
        if (eventDict == null)
        {
            eventDict = new Dictionary<string, string>();
        }
        eventDict[key] = val.ToString();
    }

    public static void SetEventDict(string key, Vector3 val)
    {
        if (eventDict == null)
        {
            eventDict = new Dictionary<string, string>();
        }
        // A Vector3 of (1, 2.5, 3) is stored as "1 2.5 3".
        string escSet = val.x + " " + val.y + " " + val.z;
        eventDict[key] = escSet;
    }

    public static void SetEventDict(string key, Vector2 val)
    {
        if (eventDict == null)
        {
            eventDict = new Dictionary<string, string>();
        }
        string escSet = val.x + " " + val.y;
        eventDict[key] = escSet;
    }

    /// <summary>
    /// When no timestamp anchor exists yet, or after ResetRRTimeElapsed, a beat raises
    /// onDeviceDataResume and re-anchors currRRTimeMSAdd to now without being recorded; later beats
    /// go to PingHeartBeat.
    /// </summary>
    public static void S_PingHeartBeat(double hrv, double algoScore, double rawMetric)
    {
        if(dl == null)
        {
            return;
        }
        if(currRRTimeMSAdd <= 0)
        {
            var timeSpan = (DateTime.UtcNow - new DateTime(1970, 1, 1));
            timeSpan = new TimeSpan(timeSpan.Ticks);
            currRRTimeMSAdd = (long)timeSpan.TotalMilliseconds;
            checkHrvValidFlag = true;
        }
        if (checkHrvValidFlag)
        {
            checkHrvValidFlag = false;
            if(onDeviceDataResume != null)
            {
                onDeviceDataResume();
            }
            var timeSpan = (new TimeSpan(DateTime.UtcNow.Subtract(new DateTime(1970, 1, 1)).Ticks));
            currRRTimeMSAdd = (long)timeSpan.TotalMilliseconds;
        }
        else
        {
            dl.PingHeartBeat(hrv, algoScore, rawMetric);
        }
    }

    /// <summary>
    /// Marks heartbeat data as interrupted: stores the seconds since the first call in
    /// currRRTimeAdd, re-anchors the timestamp, raises onDeviceDataStop only when the flag was not
    /// already set, and sets the flag so the next beat counts as a resume.
    /// </summary>
    public static void ResetRRTimeElapsed()
    {
        if(currStartTime <= 0f)
        {
            currStartTime = Time.realtimeSinceStartup;
        }
        currRRTimeAdd = Time.realtimeSinceStartup - currStartTime;
        var timeSpan = (new TimeSpan(DateTime.UtcNow.Subtract(new DateTime(1970, 1, 1)).Ticks));
        currRRTimeMSAdd = (long)timeSpan.TotalMilliseconds;
        
        if (!checkHrvValidFlag)
        {
            DebugPlayerUI.AddStatusText("checkHrvValidFlag TRUE!");
            if (onDeviceDataStop != null)
            {
                onDeviceDataStop();
            }
        }
        checkHrvValidFlag = true;
    }

    /// <summary>
    /// Each of the length characters is drawn on its own from chars; the int overload of
    /// Random.Range excludes its upper bound, so any index from 0 to 35 can be picked.
    /// </summary>
    public static string GetRandomString(int length)
    {
        var charSets = Enumerable.Repeat(chars, length);
        var pickedChars = charSets.Select(s => s[UnityEngine.Random.Range(0, s.Length)]);
        return new string(pickedChars.ToArray());
    }

    /// <summary>
    /// Can only switch dummy logs off: when they are on, they stay on only if GlobalConsts.fakeHrvr
    /// is true.
    /// </summary>
    public static void SetDummyLogCheck()
    {
        if (sendDummyLogs)
        {
            sendDummyLogs = GlobalConsts.fakeHrvr;
        }
    }

    /// <summary>
    /// Appends to the back of the retry queue and marks it dirty so UpdateSaveToPlayerPref writes
    /// it.
    /// </summary>
    protected static void AddShiftDataToCache(string hash, string dat)
    {
        if (shiftCachedData == null)
        {
            shiftCachedData = new List<ShiftCacheData>();
        }

        ShiftCacheData scd = new ShiftCacheData();
        scd.hash = hash;
        scd.data = dat;
        scd.isCached = true;

        shiftCachedData.Add(scd);

        hasCachedDataUpdate = true;
    }

    /// <summary>
    /// Drops a finished request from both in-flight collections and flags the snapshot for
    /// rewriting; when scd is not given, it is looked up by the request.
    /// </summary>
    protected static void RemoveFromOngoingDataCache(WWW w, ShiftCacheData scd = null)
    {
        if (ongoingData == null)
        {
            return;
        }
        if(scd == null)
        {
            ongoingData.TryGetValue(w, out scd);
        }
        ongoingData.Remove(w);
        cachedOngoingData.Remove(scd);
        cacheOngoingFlag = true;
    }

    protected static void AddToOngoingDataCache(WWW w, string hash, string dat)
    {
        ShiftCacheData scd = new ShiftCacheData();
        scd.data = dat;
        scd.hash = hash;
        AddToOngoingDataCache(w, scd);
    }

    /// <summary>
    /// Dictionary.Add throws if the same request is registered twice.
    /// </summary>
    protected static void AddToOngoingDataCache(WWW w, ShiftCacheData scd)
    {
        if (ongoingData == null)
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
    /// Moves the pending batch into the retry queue instead of sending it and restarts the
    /// interval; the batch then continues under the current session id.
    /// </summary>
    public void ForceSaveCache()
    {
        if(batchData == null || batchData.data.Count == 0)
        {
            return;
        }
        intervalTimer = intervalLength;
        AddShiftDataToCache(batchData.hash, GenerateBatchPingMessage(batchData));
        batchData.hash = sessionId;
        batchData.data.Clear();
    }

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
    /// Only the live instance clears dl, so destroying a duplicate in Awake leaves the singleton in
    /// place.
    /// </summary>
    void OnDestroy()
    {
        if(dl == this)
        {
            dl = null;
        }
        if (subScribed)
        {
            UnityEngine.SceneManagement.SceneManager.sceneLoaded -= OnLevelFinishedLoading;
        }
        subScribed = false;
    }
	
	void Awake()
	{
		// A second instance disables and destroys only its own component; the first one keeps
		// running.
		if (dl != null && dl != this)
		{
			enabled = false;
			Destroy(this);
			return;
		}

		// DontDestroyOnLoad applies only to root objects, so the object is detached from any
		// parent first.
		transform.SetParent(null);
		
		dl = this;
        currRRTimeAdd = 0f;

        // The retry queue is static, so it is loaded from PlayerPrefs only once per process.
        if (shiftCachedData == null)
        {
            LoadShiftCachedData();
        }

        if(!subScribed)
        {
            UnityEngine.SceneManagement.SceneManager.sceneLoaded += OnLevelFinishedLoading;
        }
        
        DontDestroyOnLoad(gameObject);
	}

    void Start()
    {
        testConnTimer = 0f;
        // ongoingData is static, so requests left in flight by an earlier instance in this process
        // are awaited again here. Keys and values are copied first, so later removals by the
        // coroutines cannot disturb the enumeration.
        if(ongoingData != null && ongoingData.Count > 0)
        {
            int escDataCount = ongoingData.Count;
            int idx = 0;
            var keyList = new WWW[escDataCount];
            var dataList = new ShiftCacheData[escDataCount];
            foreach(var d in ongoingData)
            {
                keyList[idx] = d.Key;
                dataList[idx] = d.Value;
                ++idx;
            }
            for (int i = 0; i < escDataCount; ++i)
            {
                StartCoroutine(ContinueCheckResponseShiftBatchPing(keyList[i], dataList[i]));
            }
        }
    }

	void Update()
    {
        // While the test is pending, nothing is sent from the retry queue; TestConnection runs
        // every frame once testConnTimer reaches zero.
        if(testStat == TESTCONN.READY || testStat == TESTCONN.TESTING)
        {
            if(testConnTimer <= 0)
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
            // A finished test that found no connection, or a failed send, restarts the test after
            // five seconds.
            testStat = TESTCONN.READY;
            testConnTimer = 5f;
        }
        else if (hasConnection)
        {
            // Online, at most one retry send is started per frame.
            UpdateSendShiftCachedData();
        }

        if (sendDummyLogs)
        {
            UpdateSendFakePing();
        }
        // Batches are still flushed while offline; a send that fails lands in the retry queue.
        UpdateShiftIntervalPing();
        UpdateSaveOngoingData();
        // Offline, the retry queue is not drained, but its failed sends are still written to
        // PlayerPrefs, so they outlive a quit.
        if (!hasConnection)
        {
            UpdateSaveToPlayerPref();
        }
	}

    /// <summary>
    /// Clears the event fields on every scene load, so values set in one scene are not sent from
    /// the next, then seeds the scene name and build version.
    /// </summary>
    protected void OnLevelFinishedLoading(UnityEngine.SceneManagement.Scene scene, UnityEngine.SceneManagement.LoadSceneMode mode)
    {
        if(eventDict != null)
        {
            eventDict.Clear();
        }
        SetEventDict("CurrentScene", UnityEngine.Application.loadedLevelName);
        SetEventDict("Version", UnityEngine.Application.version);
    }

    protected void UpdateSendFakePing()
    {
        fakeHrvTimer -= Time.deltaTime;
        if(fakeHrvTimer > 0)
        {
            return;
        }
        // Adding one instead of resetting carries the overshoot, so fake pings average one per
        // second; a timer at -0.02 becomes 0.98.
        fakeHrvTimer++;
        SendTestPing();
    }

    /// <summary>
    /// The message is built before the list is cleared, so the coroutine gets its own string; the
    /// hash is then set to the current session so later records carry it.
    /// </summary>
    protected void UpdateShiftIntervalPing()
    {
        if(batchData == null || batchData.data.Count == 0)
        {
            return;
        }

        // Unscaled time keeps flushes going while Time.timeScale is zero.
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
        StartCoroutine(SendShiftBatchPing(batchData.hash, GenerateBatchPingMessage(batchData)));
        batchData.hash = sessionId;
        batchData.data.Clear();
    }

    /// <summary>
    /// Error means offline and ends the test; Undetermined keeps testing, so Update calls this
    /// again next frame; any other status counts as online.
    /// </summary>
    protected void TestConnection()
    {
        var escConStatus = Network.TestConnection();
        switch (escConStatus)
        {
            case ConnectionTesterStatus.Error:
                testMessage = "Problem determining NAT capabilities";
                testStat = TESTCONN.DONETEST;
                hasConnection = false;
                break;

            case ConnectionTesterStatus.Undetermined:
                testMessage = "Undetermined NAT capabilities";
                testStat = TESTCONN.TESTING;
                break;

            default:
                testStat = TESTCONN.DONETEST;
                hasConnection = true;
                break;
        }

        if(testStat == TESTCONN.DONETEST && Debug.isDebugBuild)
        {
            Debug.Log("Connection result: " + escConStatus);
        }
    }

    public void SendTestPing()
    {
        PingHeartBeat(0, 0, 0);
    }

    public void PingHeartBeat(double hrv, double algoScore, double rawMetric)
    {
        // The id is generated once per process as "UP-" plus seven random characters.
        if (id == string.Empty)
        {
            id = "UP-" + GetRandomString(7);
        }
        AddShiftBatchPingData(hrv, algoScore, rawMetric);
    }

    /// <summary>
    /// Builds one JSON record per beat and appends it to the batch; beats are dropped when logging
    /// is off or no session is open.
    /// </summary>
    protected void AddShiftBatchPingData(double hrv, double algoscore, double rawMetric)
    {
        if(!GlobalConsts.doShiftLogging)
        {
            return;
        }
        if (sessionId == string.Empty)
        {
            return;
        }

        // Each beat advances the timestamp by its hrv value: from an anchor of 1000000, an hrv of
        // 812.6 gives a record timestamp of 1000812.
        currRRTimeMSAdd += (long)hrv;
        // The event fields are embedded as an escaped JSON string inside the record's "data"
        // field, hence the backslash-quote delimiter.
        var escRaw = GenerateGamedataString("\\\"", (float)rawMetric);
        // Invariant culture keeps decimal points in rr, time_in_game and metric, and the doubled
        // braces write "event":"{}"; a record starts like
        // {"session_id":12,"rr":812.600,"timestamp":1000812,...}.
        var dataStr = "{" + string.Format(System.Globalization.CultureInfo.InvariantCulture, "\"session_id\":{0},\"rr\":{1:F3},\"timestamp\":{2},\"time_in_game\":{3:0.##},\"event\":\"{{}}\",\"data\":\"{4}\",\"metric\":{5:F3},\"build_number\":\"{6}\",\"device\":\"{7}\"", sessionId, (float)hrv, currRRTimeMSAdd.ToString(), Time.time, escRaw, algoscore, UnityEngine.Application.version, UnityEngine.SystemInfo.deviceModel) + "}";

        // A batch tagged with another session is flushed first, by zeroing the timer, before this
        // record is added.
        if (batchData != null && batchData.hash != sessionId)
        {
            intervalTimer = 0f;
            UpdateShiftIntervalPing();
        }

        // The first record creates the batch and starts a full interval.
        if (batchData == null)
        {
            batchData = new ShiftBatchData(sessionId);
            intervalTimer = intervalLength;
        }
        batchData.Add(dataStr);

        if(Debug.isDebugBuild)
        {
            dispLastShiftPingSize = dataStr.Length;
        }
    }

    /// <summary>
    /// Posts one batch as {"data":[...]}. The request is registered as in flight before waiting, so
    /// a snapshot taken meanwhile includes it. On error the batch goes back into the retry queue
    /// and the game is marked offline, which makes Update rerun the connection test.
    /// </summary>
    protected IEnumerator SendShiftBatchPing(string hash, string msg)
    {
        if(Debug.isDebugBuild)
        {
            UnityEngine.Debug.Log("SendShiftBatchPing");
        }

        string json = "{\"data\":" + msg + "}";
        if(Debug.isDebugBuild)
        {
            Debug.Log(json);
            Debug.Log(json.Length);
        }
	    WWW w = new WWW(c_urlStoreGameData, System.Text.Encoding.ASCII.GetBytes(json), GetAuthHeaderJSON());
        AddToOngoingDataCache(w, hash, msg);
        yield return w;
        RemoveFromOngoingDataCache(w);

        if (!string.IsNullOrEmpty(w.error))
        {
            if(!currFail)
            {
                currFail = true;
                if(Debug.isDebugBuild)
                {
                    UnityEngine.Debug.Log("fail " + w.error);
                }
            }
            if (Debug.isDebugBuild)
            {
                UnityEngine.Debug.Log("FAIL" + w.text);
            }
            AddShiftDataToCache(hash, msg);
            hasConnection = false;
            DebugPlayerUI.AddSystemText("https://backend.example/api/session/gamedata " + w.text);
        }
        else
        {
            if (currFail)
            {
                currFail = false;
                if (Debug.isDebugBuild)
                {
                    UnityEngine.Debug.Log("SUCCESS");
                }
            }
            if (Debug.isDebugBuild)
            {
                UnityEngine.Debug.Log("SUCCESS MSG: " + w.text + "[END]");
            }

            GetBackendResponse gbr = null;
            try
            {
                gbr = FullSerializerInterface.Deserialize(typeof(GetBackendResponse), w.text) as GetBackendResponse;
            }
            catch(Exception)
            {

            }
            ongoingData.Remove(w);
        }
    }

    /// <summary>
    /// The object always opens with rawMetric, so every event entry is preceded by a comma, and all
    /// values are written as strings. With a plain quote, rawMetric 0.5 and CurrentScene Main, it
    /// gives {"rawMetric":"0.5","CurrentScene":"Main"}. When eventDict has never been created, it
    /// returns {} and rawMetric is left out.
    /// </summary>
    protected string GenerateGamedataString(string escParan = "\"", float rawMetric = 0f)
    {
        if(eventDict == null)
        {
            return "{}";
        }
        // I am so sorry about this
        string returnValue = "{" + escParan + "rawMetric" + escParan + ":" + escParan + rawMetric.ToString() + escParan;
        bool firstCheck = false;
        foreach(var kv in eventDict)
        {
            if(!firstCheck)
            {
                returnValue += ",";
            }
            else
            {
                firstCheck = false;
            }
            returnValue = returnValue + escParan + kv.Key + escParan + ":" + escParan + kv.Value + escParan;
        }
        returnValue += "}";
        return returnValue;
    }

    /// <summary>
    /// Joins the records into a JSON array, so two records r1 and r2 give [r1,r2]; a null batch
    /// gives an empty string.
    /// </summary>
    protected string GenerateBatchPingMessage(ShiftBatchData bd)
    {
        if(bd == null || bd.data == null)
        {
            return string.Empty;
        }
        string returnValue = "[" + string.Join(",", bd.data.ToArray()) + "]";
        return returnValue;
    }

    /// <summary>
    /// Waits on a request started earlier and handles its result like the send coroutines: failure
    /// re-queues the payload and marks the game offline, while success drops the request from
    /// ongoingData.
    /// </summary>
    protected IEnumerator ContinueCheckResponseShiftBatchPing(WWW w, ShiftCacheData scd)
    {
        if(Debug.isDebugBuild)
        {
            UnityEngine.Debug.Log("ContinueCheckResponseShiftBatchPing");
        }

        if(scd == null)
        {
            yield break;
        }

        yield return w;

        if (scd.isCached)
        {
            cacheSendCounter--;
        }

        if (w == null || !string.IsNullOrEmpty(w.error))
        {
            if (!currFail)
            {
                currFail = true;
                if (Debug.isDebugBuild)
                {
                    UnityEngine.Debug.Log("fail " + w.error);
                }
            }
            if (Debug.isDebugBuild)
            {
                UnityEngine.Debug.Log("FAIL" + w.text);
            }
            AddShiftDataToCache(scd.hash, scd.data);
            hasConnection = false;
        }
        else
        {
            if (currFail)
            {
                currFail = false;
                if (Debug.isDebugBuild)
                {
                    UnityEngine.Debug.Log("SUCCESS");
                }
            }
            if (Debug.isDebugBuild)
            {
                UnityEngine.Debug.Log("SUCCESS MSG: " + w.text + "[END]");
            }

            if(ongoingData != null)
            {
                ongoingData.Remove(w);
            }
        }
    }

    /// <summary>
    /// Takes the oldest retry entry and starts sending it. Zeroing saveToPPTimer and setting the
    /// dirty flag make UpdateSaveToPlayerPref write the shortened queue this same frame, while the
    /// entry lives on in the in-flight list and its snapshot.
    /// </summary>
    protected void UpdateSendShiftCachedData()
    {
        if(shiftCachedData == null || shiftCachedData.Count == 0)
        {
            return;
        }

        // Once more than maxCacheSend cached sends are counted as in flight, no new one starts;
        // the queue is only persisted.
        if(cacheSendCounter > maxCacheSend)
        {
            UpdateSaveToPlayerPref();
            return;
        }
        ShiftCacheData dat = shiftCachedData[0];
        shiftCachedData.RemoveAt(0);
        StartCoroutine(SendShiftCachedPing(dat));
        hasCachedDataUpdate = true;
        saveToPPTimer = 0f;
        UpdateSaveToPlayerPref();
    }

    /// <summary>
    /// Entries with an empty hash, and all entries while logging is off, are discarded, because the
    /// caller has already removed them from the queue. The counter rises before the first yield and
    /// falls when the request ends, and a failure re-queues the entry at the back.
    /// </summary>
    protected IEnumerator SendShiftCachedPing(ShiftCacheData dat)
    {
        if (!GlobalConsts.doShiftLogging || dat.hash == string.Empty)
        {
            yield break;
        }
        cacheSendCounter++;
        
        string json = "{\"data\":" + dat.data + "}";

        if(Debug.isDebugBuild)
        {
            Debug.Log(json);
        }

	    WWW w = new WWW(c_urlStoreGameData, System.Text.Encoding.ASCII.GetBytes(json), GetAuthHeaderJSON());
        AddToOngoingDataCache(w, dat);
        yield return w;
        cacheSendCounter--;
        RemoveFromOngoingDataCache(w);
        if (!string.IsNullOrEmpty(w.error))
        {
            AddShiftDataToCache(dat.hash, dat.data);
            hasConnection = false;
            if (Debug.isDebugBuild)
            {
                UnityEngine.Debug.LogError(w.error);
                UnityEngine.Debug.LogError(w.text);
            }
        }
        else
        {
            if (Debug.isDebugBuild)
            {
                UnityEngine.Debug.Log("Sent cached");
            }
            if (Debug.isDebugBuild)
            {
                UnityEngine.Debug.Log(w.text);
            }
            GetBackendResponse gbr = null;
            try
            {
                gbr = FullSerializerInterface.Deserialize(typeof(GetBackendResponse), w.text) as GetBackendResponse;
            }
            catch(Exception)
            { }
            ongoingData.Remove(w);
        }
    }

    /// <summary>
    /// Rebuilds the retry queue from PlayerPrefs, then appends the snapshot of requests that were
    /// in flight when the last run ended, so they are sent again; currShiftPP mirrors the stored
    /// queue string.
    /// </summary>
    protected void LoadShiftCachedData()
    {
        if(shiftCachedData != null)
        {
            return;
        }
        shiftCachedData = new List<ShiftCacheData>();
        string savedInitd = UnityEngine.PlayerPrefs.GetString(shiftPP, string.Empty);
        currShiftPP = savedInitd;
        if (!string.IsNullOrEmpty(savedInitd))
        {
            ShiftCacheData[] loadedsaveData = FullSerializerInterface.Deserialize(typeof(ShiftCacheData[]), savedInitd) as ShiftCacheData[];
            shiftCachedData.AddRange(loadedsaveData);
        }
        if (Debug.isDebugBuild)
        {
            if (shiftCachedData.Count > 0)
            {
                UnityEngine.Debug.Log("Loaded cached data : " + shiftCachedData.Count + " count");
            }
        }
        string savedInit = UnityEngine.PlayerPrefs.GetString(shiftOngoingPP, string.Empty);
        if(!string.IsNullOrEmpty(savedInit))
        {
            ShiftCacheData[] loadedsaveData = FullSerializerInterface.Deserialize(typeof(ShiftCacheData[]), savedInit) as ShiftCacheData[];
            shiftCachedData.AddRange(loadedsaveData);
            if (Debug.isDebugBuild)
            {
                if (loadedsaveData != null && loadedsaveData.Length > 0)
                {
                    UnityEngine.Debug.Log("Loaded ongoing cached data : " + loadedsaveData.Length + " count");
                }
            }
            // Remembers whether the stored snapshot was empty, so an empty in-flight list is not
            // rewritten over it.
            cachedOngoingPPEmpty =  loadedsaveData.Length == 0;
        }
    }

    /// <summary>
    /// After a change, writes the in-flight list under shiftOngoingPP at most once every 7 seconds,
    /// the first time after 2 seconds. An empty list is written once, then skipped while the stored
    /// snapshot is already empty; force skips the change and timer checks.
    /// </summary>
    protected void UpdateSaveOngoingData(bool force = false)
    {
        if(!doCacheOngoing)
        {
            return;
        }
        if(cacheOngoingTimer > 0)
        {
            cacheOngoingTimer -= Time.deltaTime;
        }
        if (!force)
        {
            if (!cacheOngoingFlag || cachedOngoingData == null || (cachedOngoingData.Count == 0 && cachedOngoingPPEmpty))
            {
                return;
            }
        }
        if(!force && cacheOngoingTimer > 0)
        {
            return;
        }
        cacheOngoingTimer = 7f;
        cacheOngoingFlag = false;
        cachedOngoingPPEmpty = cachedOngoingData.Count == 0;
        var serializedOngoing = FullSerializerInterface.Serialize(cachedOngoingData.ToArray());
        UnityEngine.PlayerPrefs.SetString(shiftOngoingPP, serializedOngoing);
    }

    /// <summary>
    /// After a change, writes the retry queue at most once a second. An empty queue clears the
    /// stored string once, and currShiftPP then being empty skips further writes.
    /// </summary>
    protected void UpdateSaveToPlayerPref()
    {
        if(!hasCachedDataUpdate)
        {
            return;
        }
        saveToPPTimer -= Time.deltaTime;
        if(saveToPPTimer > 0)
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
            UnityEngine.PlayerPrefs.SetString(shiftPP, currShiftPP);
            return;
        }
        currShiftPP = FullSerializerInterface.Serialize(shiftCachedData.ToArray());
        UnityEngine.PlayerPrefs.SetString(shiftPP, currShiftPP);
    }

    /// <summary>
    /// Builds a fresh header dictionary with Authorization set to "Token " followed by the current
    /// token.
    /// </summary>
    protected Dictionary<string, string> GetAuthHeader()
    {
        Dictionary<string, string> headers = new Dictionary<string, string>();
        headers["Authorization"] = "Token " + c_authHeader;
        return headers;
    }

    /// <summary>
    /// Posts user_id as form data. On success the parsed id becomes sessionId, left empty when the
    /// id is negative, and cb(0) runs; on failure cb(-1) runs and the game is marked offline.
    /// </summary>
    protected IEnumerator SessionStart(string userId, GlobalConsts.DelegateInt cb)
    {
        WWWForm form = new WWWForm();
        form.AddField("user_id", userId);

        if(Debug.isDebugBuild)
        {
            Debug.Log("Session start " + userId);
        }

        WWW w = new WWW(c_urlSessionStart, form.data, GetAuthHeader());

        if(Debug.isDebugBuild)
        {
            Debug.Log(c_urlSessionStart);
        }

        yield return w;

        if(!string.IsNullOrEmpty(w.error))
        {
            hasConnection = false;
            if (Debug.isDebugBuild)
            {
                UnityEngine.Debug.LogError(w.error);
                UnityEngine.Debug.LogError(w.text);
            }
            DebugPlayerUI.AddSystemText("https://backend.example/api/session/start " + w.text);
            if (cb != null)
            {
                cb(-1);
            }
        }
        else
        {
            if (Debug.isDebugBuild)
            {
                UnityEngine.Debug.Log(w.text);
            }
            SessionData sd = null;
            sd = FullSerializerInterface.Deserialize(typeof(SessionData), w.text) as SessionData;
            currSessionData = sd;
            sessionId = sd.id < 0 ? string.Empty : sd.id.ToString();
            if (cb != null)
            {
                cb(0);
            }
        }
    }

    /// <summary>
    /// On success the stored session data is dropped; TryEndSession has already emptied sessionId.
    /// </summary>
    protected IEnumerator SessionEnd(string userId, GlobalConsts.DelegateInt cb)
    {
        WWWForm form = new WWWForm();
        form.AddField("user_id", userId);
        form.AddField("id", sessionId);

        // form.headers carries the form's content type, and the auth header is added to that same
        // dictionary.
        Dictionary<string, string> hdr = form.headers;
        hdr["Authorization"] = "Token " + c_authHeader;

        WWW w = new WWW(c_urlSessionEnd, form.data, hdr);

        yield return w;

        if (!string.IsNullOrEmpty(w.error))
        {
            hasConnection = false;
            if (Debug.isDebugBuild)
            {
                UnityEngine.Debug.LogError(w.error);
                UnityEngine.Debug.LogError(w.text);
            }
            DebugPlayerUI.AddSystemText(w.text);
            if (cb != null)
            {
                cb(-1);
            }
        }
        else
        {
            if (Debug.isDebugBuild)
            {
                UnityEngine.Debug.Log(w.text);
            }
            SessionData sd = null;
            sd = FullSerializerInterface.Deserialize(typeof(SessionData), w.text) as SessionData;
            currSessionData = null;
            sessionId = string.Empty;
            if (cb != null)
            {
                cb(0);
            }
        }
    }

    /// <summary>
    /// Adds the JSON content type needed by the raw bodies that the batch sends post; the session
    /// calls use form data instead.
    /// </summary>
    protected Dictionary<string, string> GetAuthHeaderJSON()
    {
        Dictionary<string, string> dir = GetAuthHeader();
        dir["Content-Type"] = "application/json";
        return dir;
    }
}
