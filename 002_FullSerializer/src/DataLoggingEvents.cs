/*
 * Collects game events as JSON strings, sends them in batches to a logging endpoint over WWW, and
 * keeps any payload that could not be sent in PlayerPrefs so it can be retried later. A single
 * instance is kept in the static dl, and the static S_AddTMEvent forwards events to it. AddTMEvent
 * fills batchData, and UpdateShiftIntervalPing flushes it through SendShiftBatchPing when the
 * interval runs out or the session changes. Each live request is listed in ongoingData and
 * cachedOngoingData until it finishes, and failed payloads go to shiftCachedData. Update retries
 * that queue, flushes batches and saves the in-flight list, in that order.
 */
using System;
using System.Collections;
using System.Collections.Generic;
using UnityEngine;

public class DataLoggingEvents : MonoBehaviour
{
	/// <summary>
	/// One payload with its session hash; isCached marks a payload from the retry queue, and arrays
	/// of this type are what get serialized into PlayerPrefs.
	/// </summary>
	[System.Serializable]
	public class ShiftCacheData
	{
		public string hash;
		public string data;
		public bool isCached;
	}
	
    /// <summary>
    /// Events of one session hash, gathered until the next flush; Add recreates the list if it was
    /// set to null.
    /// </summary>
    public class ShiftBatchData
    {
        public List<string> data;
        public string hash;

        public ShiftBatchData() {
            data = new List<string>();
        }

        public ShiftBatchData(string h) {
            hash = h;
            data = new List<string>();
        }

        public void Add(string msg) {
            if (data == null) {
                data = new List<string>();
            }

            data.Add(msg);
        }
    }

	public float intervalLength = 10;
	/// <summary>
	/// Counts down in unscaled seconds; the batch is sent when it reaches zero and it is then reset
	/// to intervalLength.
	/// </summary>
	public float intervalTimer = 10;
	
	protected const string c_urlStoreEvent = "https://logging.example/api/session/events";
    private static string c_authHeader = "YOUR_AUTH_TOKEN";

	protected static DataLoggingEvents dl;
	
	public static bool doCacheOngoing = true;
    public static string shiftPP = "TMEventsCached";
    public static int maxCachedEntries = 50;
	
    /// <summary>
    /// True after a failed request, so a failure and the next success are each logged only once.
    /// </summary>
    public static bool currFail;
    /// <summary>
    /// Retry queue, sent oldest first from index 0 and stored under shiftPP.
    /// </summary>
    public static List<ShiftCacheData> shiftCachedData;

    public static string shiftOngoingPP = "TMEventsOngoing";
    public static float cacheOngoingTimer = 2;
    public static bool cacheOngoingFlag = false;
    /// <summary>
    /// Payloads of requests still in flight, stored under shiftOngoingPP so they can be reloaded
    /// after a quit during a request.
    /// </summary>
    public static List<ShiftCacheData> cachedOngoingData;

    /// <summary>
    /// True when the last stored in-flight list was empty, so an empty list is not written again.
    /// </summary>
    protected static bool cachedOngoingPPEmpty;
    public static ShiftBatchData batchData;

    public static float currStartTime;

    protected static Dictionary<WWW, ShiftCacheData> ongoingData;

    /// <summary>
    /// Cached sends in flight; with maxCacheSend 1 a new send starts at counts 0 and 1 but not at
    /// 2, so up to two run at once.
    /// </summary>
    protected int cacheSendCounter;
    protected static int maxCacheSend = 1;
    /// <summary>
    /// Seconds before the retry queue is used again; set to 7 after a failure.
    /// </summary>
    protected float retryTimer = 5;

    protected float dispIntervalTimer;
    protected int dispLastShiftBatchSize;
    protected int dispLastShiftPingSize;

    /// <summary>
    /// Last string read from or written to shiftPP, used to skip rewriting an empty queue.
    /// </summary>
    public static string currShiftPP = string.Empty;
    protected static bool hasCachedDataUpdate = true;
    /// <summary>
    /// PlayerPrefs writes of the queue happen at most once per second after hasCachedDataUpdate is
    /// set.
    /// </summary>
    protected static float saveToPPTimer = 1f;
    protected bool saveSendingPP;

    public class GetBackendResponse {
        public string status = string.Empty;
    }

    public delegate void DelegateVoid();

    public static void SetAuthHeader(string auth) {
        c_authHeader = auth;
    }

	/// <summary>
	/// Events are dropped when no instance exists.
	/// </summary>
	public static void S_AddTMEvent(string main, string sub) {
		if (dl == null) return;
		
		dl.AddTMEvent(main, sub);
	}
	
    /// <summary>
    /// Appends to the end of the retry queue and flags it for saving.
    /// </summary>
    protected static void AddShiftDataToCache(string hash, string dat) {
        if (shiftCachedData == null) {
            shiftCachedData = new List<ShiftCacheData>();
        }

        ShiftCacheData d = new ShiftCacheData();
        d.hash = hash;
        d.data = dat;
        d.isCached = true;

        shiftCachedData.Add(d);
        hasCachedDataUpdate = true;
    }

    /// <summary>
    /// Looks up the payload when none is passed, drops it from both in-flight collections and flags
    /// the list to be saved again.
    /// </summary>
    protected static void RemoveFromOngoingDataCache(WWW w, ShiftCacheData scd=null) {
        if (ongoingData == null) return;

        if (scd == null) {
            ongoingData.TryGetValue(w, out scd);
        }
        ongoingData.Remove(w);
        cachedOngoingData.Remove(scd);
        cacheOngoingFlag = true;
    }

    protected static void AddToOngoingDataCache(WWW w, string hash, string dat) {
        ShiftCacheData scd = new ShiftCacheData();
        scd.data = dat;
        scd.hash = hash;
        AddToOngoingDataCache(w, scd);
    }

    /// <summary>
    /// Dictionary.Add throws if the same request is registered twice.
    /// </summary>
    protected static void AddToOngoingDataCache(WWW w, ShiftCacheData scd) {
        if (ongoingData == null) {
            ongoingData = new Dictionary<WWW, ShiftCacheData>();
        }

        ongoingData.Add(w, scd);
        cacheOngoingFlag = true;
        if (cachedOngoingData == null) {
            cachedOngoingData = new List<ShiftCacheData>();
        }

        cachedOngoingData.Add(scd);
    }

	/// <summary>
	/// Moves the pending batch into the retry queue instead of sending it, labelled with the
	/// current sessionId.
	/// </summary>
	public void ForceSaveCache() {
        if (batchData == null || batchData.data.Count == 0) return;

		intervalTimer = intervalLength;

        string msg = GenerateBatchPingMessage(batchData);

        if (Debug.isDebugBuild) {
    		dispLastShiftBatchSize = msg.Length;
        }

        batchData.data.Clear();
        AddShiftDataToCache(CachedDataLogging.sessionId, msg);
	}
	
	private void OnDestroy() {
		if (dl == this) {
			dl = null;
		}
	}
	
	// Use this for initialization
	void Awake() {
		// A second instance disables and destroys itself, so the first one stays.
		if (dl != null && dl != this) {
			this.enabled = false;
			Destroy(this);
			return;
		}
		
		dl = this;

        // The static queue survives scene loads, so stored data is read only once.
        if (shiftCachedData == null) {
            LoadShiftCachedData();
        }
	
		DontDestroyOnLoad(gameObject);
	}
	
	// Use this for initialization
	void Start() {
	    // Resumes waiting on requests that are still listed from an earlier instance; the pairs
	    // are copied first because those coroutines remove entries from ongoingData.
	    if (ongoingData != null && ongoingData.Count > 0) {
	        int c = ongoingData.Count;
	        int idx = 0;
	        WWW[] keys = new WWW[c];
	        ShiftCacheData[] vals = new ShiftCacheData[c];
	        foreach (KeyValuePair<WWW, ShiftCacheData> pair in ongoingData) {
	            keys[idx] = pair.Key;
	            vals[idx] = pair.Value;
	            idx++;
	        }

	        for (int i = 0; i < c; i++) {
	            StartCoroutine(ContinueCheckResponseShiftBatchPing(keys[i], vals[i]));
	        }
	    }
	}

	/// <summary>
	/// Unscaled time keeps batches flowing while the game is paused or slowed.
	/// </summary>
	protected void UpdateShiftIntervalPing() {
        if (batchData == null || batchData.data.Count == 0) return;

		intervalTimer -= Time.unscaledDeltaTime;
        if (Debug.isDebugBuild) {
    		dispIntervalTimer = intervalTimer;
        }
		
		if (intervalTimer > 0) return;
	
		intervalTimer = intervalLength;
	
        string msg = GenerateBatchPingMessage(batchData);
        StartCoroutine(SendShiftBatchPing(batchData.hash, msg));

        if (Debug.isDebugBuild) {
    		dispLastShiftBatchSize = msg.Length;
        }

        // Later events go under the current session.
        batchData.hash = CachedDataLogging.sessionId;
        batchData.data.Clear();
	}

    protected void AddTMEvent(string main, string sub) {
    	// Events are dropped while logging is off or there is no session.
    	if (!GlobalConsts.doShiftLogging || CachedDataLogging.sessionId == string.Empty) {
    		return;
    	}
    	
    	string sessId = CachedDataLogging.sessionId;
    	long ts = CachedDataLogging.currRRTimeMSAdd;

        TimeSpan ts_dif = DateTime.UtcNow - new DateTime(1970, 1, 1);
        TimeSpan span = new TimeSpan(ts_dif.Ticks);

        // Turns the event into a JSON object held as an escaped string value; main "level" and sub
        // "start" give {\"level\":\"start\"}.
        string evVal = "{\\\"" + main + "\\\":\\\"" + sub + "\\\"}";
        // Invariant culture with 0.## always uses a dot and drops trailing zeros: Time.time 3.5
        // gives 3.5, and 7.0 gives 7.
        string msg = "{" + string.Format(System.Globalization.CultureInfo.InvariantCulture, "\"session_id\":{0},\"timestamp\":{1},\"time_in_game\":{2:0.##},\"event\":\"{3}\"", sessId, ts, Time.time, evVal) + "}";

        // When the session changes, zeroing the timer makes the old batch go out at once under its
        // old hash.
        if (batchData != null && batchData.hash != sessId) {
            intervalTimer = 0;
            UpdateShiftIntervalPing();
        }

        // The first event starts a full interval.
        if (batchData == null) {
            batchData = new ShiftBatchData(sessId);
            intervalTimer = intervalLength;
        }

        batchData.Add(msg);

        if (Debug.isDebugBuild) {
            dispLastShiftPingSize = msg.Length;
        }
    }


    /// <summary>
    /// Wraps the batch in {"data":...} and posts it with the auth headers. The request is recorded
    /// as in flight before waiting, so it can be saved and resumed. On error the payload joins the
    /// retry queue and retries wait 7 seconds.
    /// </summary>
    protected IEnumerator SendShiftBatchPing(string hash, string msg) {
        if (Debug.isDebugBuild) {
            Debug.Log("SendShiftBatchPing");
        }

        string json = "{\"data\":" + msg + "}";
        if (Debug.isDebugBuild) {
            Debug.Log(json);
        }

        WWW w = new WWW(c_urlStoreEvent, System.Text.Encoding.ASCII.GetBytes(json), GetAuthHeaderJSON());
        AddToOngoingDataCache(w, hash, msg);

        yield return w;

        RemoveFromOngoingDataCache(w);

        if (!string.IsNullOrEmpty(w.error)) {
            if (!currFail) {
                currFail = true;
                if (Debug.isDebugBuild) Debug.Log("fail " + w.error);
            }

            if (Debug.isDebugBuild) {
                Debug.Log("FAIL" + w.text);
            }

            AddShiftDataToCache(hash, msg);
            retryTimer = 7;
        }
        else {
            if (currFail) {
                currFail = false;
                if (Debug.isDebugBuild) Debug.Log("SUCCESS");
            }

            if (Debug.isDebugBuild) {
                Debug.Log("SUCCESS TMEVENT MSG: " + w.text + "[END]");
            }

            GetBackendResponse resp = null;
            try {
                resp = FullSerializerInterface.Deserialize(typeof(GetBackendResponse), w.text) as GetBackendResponse;
            } catch (Exception) {}

            ongoingData.Remove(w);
        }
    }

    /// <summary>
    /// Joins the event objects into a JSON array: "{a}" and "{b}" give "[{a},{b}]", and an empty
    /// list gives "[]".
    /// </summary>
    protected string GenerateBatchPingMessage(ShiftBatchData bd) {
        if (bd == null || bd.data == null) return string.Empty;

        string str = "[" + string.Join(",", bd.data.ToArray()) + "]";

        return str;
    }

    /// <summary>
    /// Waits on a request resumed by Start; on failure its payload goes back to the retry queue.
    /// </summary>
    protected IEnumerator ContinueCheckResponseShiftBatchPing(WWW w, ShiftCacheData scd) {
        if (Debug.isDebugBuild) {
            Debug.Log("ContinueCheckResponseShiftBatchPing");
        }

        if (scd == null) yield break;

        yield return w;

        if (scd.isCached) {
            cacheSendCounter--;
        }

        if (w == null || !string.IsNullOrEmpty(w.error)) {
            if (!currFail) {
                currFail = true;
                if (Debug.isDebugBuild) Debug.Log("fail " + w.error);
            }

            if (Debug.isDebugBuild) {
                Debug.Log("FAIL" + w.text);
            }

            AddShiftDataToCache(scd.hash, scd.data);
            retryTimer = 7;
        }
        else {
            if (currFail) {
                currFail = false;
                if (Debug.isDebugBuild) Debug.Log("SUCCESS");
            }

            if (Debug.isDebugBuild) {
                Debug.Log("SUCCESS MSG: " + w.text + "[END]");
            }

            if (ongoingData != null) {
                ongoingData.Remove(w);
            }
        }
    }

    /// <summary>
    /// Starts one cached send per call, oldest first, and zeroes saveToPPTimer so the shortened
    /// queue is written at once; while throttled, pending writes still go through.
    /// </summary>
    protected void UpdateSendShiftCachedData() {
        if (shiftCachedData == null || shiftCachedData.Count == 0) return;

        if (cacheSendCounter > maxCacheSend) {
            UpdateSaveToPlayerPref();
            return;
        }

        ShiftCacheData scd = shiftCachedData[0];
        shiftCachedData.RemoveAt(0);

        StartCoroutine(SendShiftCachedPing(scd));

        hasCachedDataUpdate = true;
        saveToPPTimer = 0;
        UpdateSaveToPlayerPref();
    }

    protected IEnumerator SendShiftCachedPing(ShiftCacheData dat) {
        // The payload was already taken off the queue, so in this case it is dropped.
        if (!GlobalConsts.doShiftLogging || dat.hash == string.Empty) {
            yield break;
        }

        cacheSendCounter++;

        string json = "{\"data\":" + dat.data + "}";

        if (Debug.isDebugBuild) {
            Debug.Log(json);
        }

        WWW w = new WWW(c_urlStoreEvent, System.Text.Encoding.ASCII.GetBytes(json), GetAuthHeaderJSON());
        AddToOngoingDataCache(w, dat);

        yield return w;

        cacheSendCounter--;

        RemoveFromOngoingDataCache(w);

        if (!string.IsNullOrEmpty(w.error)) {
            AddShiftDataToCache(dat.hash, dat.data);
            retryTimer = 7;

            if (Debug.isDebugBuild) {
                Debug.LogError(w.error);
                Debug.LogError(w.text);
            }

            DebugPlayerUI.AddSystemText(w.text);
        }
        else {
            if (Debug.isDebugBuild) {
                Debug.Log("Sent cached");
                Debug.Log(w.text);
            }
            GetBackendResponse resp = null;
            try {
                resp = FullSerializerInterface.Deserialize(typeof(GetBackendResponse), w.text) as GetBackendResponse;
            } catch (Exception) {}

            // A reply without status "ok" only delays later retries; this payload is not queued
            // again.
            if (resp == null || resp.status.ToLower() != "ok") {
                retryTimer = 7;
            }

            ongoingData.Remove(w);
        }
    }

    /// <summary>
    /// Both the stored retry queue and the stored in-flight list go into shiftCachedData, so
    /// requests cut off in an earlier run are sent again.
    /// </summary>
    protected void LoadShiftCachedData() {
        if (shiftCachedData != null) return;

        shiftCachedData = new List<ShiftCacheData>();

        string pp = PlayerPrefs.GetString(shiftPP, string.Empty);
        currShiftPP = pp;

        if (!string.IsNullOrEmpty(pp)) {
            ShiftCacheData[] dat = FullSerializerInterface.Deserialize(typeof(ShiftCacheData[]), pp) as ShiftCacheData[];
            shiftCachedData.AddRange(dat);
        }

        if (Debug.isDebugBuild && shiftCachedData.Count > 0) {
            Debug.Log("Loaded cached data : " + shiftCachedData.Count + " count");
        }

        pp = PlayerPrefs.GetString(shiftOngoingPP, string.Empty);
        if (!string.IsNullOrEmpty(pp)) {
            ShiftCacheData[] dat = FullSerializerInterface.Deserialize(typeof(ShiftCacheData[]), pp) as ShiftCacheData[];
            shiftCachedData.AddRange(dat);

            if (Debug.isDebugBuild && dat != null && dat.Length > 0) {
                Debug.Log("Loaded ongoing cached data : " + dat.Length + " count");
            }

            cachedOngoingPPEmpty = dat.Length == 0;
        }
    }

    /// <summary>
    /// Rewrites the in-flight list after a change, at most once every 7 seconds (2 for the first
    /// time); force skips both checks.
    /// </summary>
    protected void UpdateSaveOngoingData(bool force=false) {
        if (!doCacheOngoing) return;

        if (cacheOngoingTimer > 0) {
            cacheOngoingTimer -= Time.deltaTime;
        }

        if (!force) {
            if (!cacheOngoingFlag || cachedOngoingData == null || (cachedOngoingData.Count == 0 && cachedOngoingPPEmpty)) return;
        }

        if (!force && cacheOngoingTimer > 0) return;

        cacheOngoingTimer = 7;
        cacheOngoingFlag = false;
        cachedOngoingPPEmpty = cachedOngoingData.Count == 0;

        string save = FullSerializerInterface.Serialize(cachedOngoingData.ToArray());
        PlayerPrefs.SetString(shiftOngoingPP, save);
    }

    protected void UpdateSaveToPlayerPref() {
        if (!hasCachedDataUpdate) return;

        saveToPPTimer -= Time.deltaTime;
        if (saveToPPTimer > 0) return;
        saveToPPTimer = 1f;

        hasCachedDataUpdate = false;

        if (shiftCachedData.Count == 0 && currShiftPP == string.Empty) return;

        if (shiftCachedData.Count == 0) {
            currShiftPP = string.Empty;
            PlayerPrefs.SetString(shiftPP, currShiftPP);
            return;
        }

        currShiftPP = FullSerializerInterface.Serialize(shiftCachedData.ToArray());
        PlayerPrefs.SetString(shiftPP, currShiftPP);
    }


    /// <summary>
    /// Produces "Authorization: Token " followed by the current token.
    /// </summary>
    protected Dictionary<string,string> GetAuthHeader() {
        Dictionary<string,string> d = new Dictionary<string,string>();
        d["Authorization"] = "Token " + c_authHeader;
        return d;
    }

    protected Dictionary<string,string> GetAuthHeaderJSON() {
        Dictionary<string,string> d = GetAuthHeader();
        d["Content-Type"] = "application/json";
        return d;
    }
	
	// Update is called once per frame
	void Update() {
	    // A detected connection cuts the wait short so retries start in this frame.
	    if (retryTimer > 0) {
            retryTimer -= Time.deltaTime;
            if (CachedDataLogging.GetHasConnection()) retryTimer = 0;
	    }

	    if (retryTimer <= 0) {
            UpdateSendShiftCachedData();
        }

	    UpdateShiftIntervalPing();

        UpdateSaveOngoingData();
	}
}
