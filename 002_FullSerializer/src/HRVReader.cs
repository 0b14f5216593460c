/*
 * Keeps one persistent Bluetooth LE heart-rate sensor connection for the app: it scans, picks a
 * sensor or lets the player pick one, connects and syncs, then turns each measurement into RR
 * intervals, an algorithm score and a pulse rate that other scenes read through static accessors.
 * A per-frame step held in updateDelegate drives the flow as a small state machine: DoStartScan
 * waits, StartScan begins scanning, the UpdateWait steps choose a device, and ConnectDevice hands
 * control to plugin events. The plugin callbacks subscribe and unsubscribe one another, so each
 * phase listens only for the event that ends it. The first instance registers itself as the static
 * hrvr in Awake and survives scene loads; later copies destroy themselves, and the static
 * accessors return a neutral default when no instance exists. A connect animation, when present,
 * mirrors the device list and connection progress and triggers the scene change once data arrives.
 */
using UnityEngine;
using UnityEngine.SceneManagement;
using System.Collections;
using System.Collections.Generic;
using System;

/// <summary>
/// This class is designed to be the interface between this scene and the rest of the app.
/// Designed to be a singleton. Only one instance should exist (static global reference is hrvr)
/// </summary>
public class HRVReader : MonoBehaviour
{
    /// <summary>
    /// Connection phase reported by GetState: it moves to SCANNING in StartScan, to CONNECTED in
    /// OnReadyForSync, and back to START in OnDeviceDisconnected.
    /// </summary>
    public enum MenuState
    {
        START,
        SCANNING,
        CONNECTED,
        BINDING,
        DISCONNECTING,

        
    }

    //-- constants
    /// <summary>
    /// The scene this connector object is placed in. used only to test for the proper connection screen
    /// </summary>
    public const string c_connectionScreen = "StartScene";
    /// <summary>
    /// Scene targets for StartGame and StartGameFake: offline mode goes to offlineModeScene,
    /// tutorial mode goes to tutorialMenuScene, and everything else goes to nextScene.
    /// </summary>
    protected const string nextScene = "MainMenu";
    protected const string offlineModeScene = "OnboardingOfflineCheck";
    protected const string tutorialMenuScene = "TutorialMenu";

    //-- statics
    protected static HRVReader hrvr = null;
    /// <summary>
    /// Checked in On_DataReceived on the connection screen. Only when it is true does the animation
    /// get StartGame as its completion callback, so arriving data alone never leaves the connection
    /// screen.
    /// </summary>
    public static bool s_canStartGame = false;

    private MenuState m_state = MenuState.START;
    /// <summary>
    /// Set in OnReadyForSync when the synced device's runtime type is exactly HeartRate, and nulled
    /// on disconnect. On_DataReceived reads every measurement from it.
    /// </summary>
    public HeartRate m_heartrate;
    /// <summary>
    /// Turns on the verbose Debug.Log tracing and is passed to BluetoothLEPlugin.Initialize and
    /// HeartRate.Sync.
    /// </summary>
    private bool b_Loggin = false;
    /// <summary>
    /// Readable status for the current step, returned by GetStatusStr and copied into the debug log
    /// each time it changes.
    /// </summary>
    private string m_status = "";
    /// <summary>
    /// Devices found during the current scan. OnDeviceFound fills it; ClearDevices and
    /// ConnectDevice empty it.
    /// </summary>
    private List<BleDevice> m_adresses = new List<BleDevice>();
    /// <summary>
    /// Counts measurements that arrive without RR intervals and is reset to 2 whenever one has
    /// them. It goes 2, 1, 0, -1, so the third empty measurement in a row resets the RR elapsed
    /// time, and every further empty one resets it again.
    /// </summary>
    private int readingBuffer2 = 2;
    
    /// <summary>
    /// Device handed to ConnectDevice. MenuDisconnect uses it to tell the animation which address
    /// to drop.
    /// </summary>
    private BleDevice m_currentDevice = null;

    /// <summary>
    /// Static callback run near the end of every OnDeviceDisconnected, whatever the reason.
    /// </summary>
    public static DelegateVoid onDisconnected = null;

    public HRAlgorithm algoRun = null;
    /// <summary>
    /// Holds the most recent raw RR interval fed to RunAlgorithmLive, and is returned by
    /// GetNormalisedScore.
    /// </summary>
    private double normalisedScore = 0f;
    /// <summary>
    /// Last result of RunAlgorithmLive. GetHRVScore returns it unless fakeHRVMode is on.
    /// </summary>
    private double algoScore = 0f;
    public uint pulseRate = 0;

    /// <summary>
    /// Reset to false in Start and set by StartGameFake, after which GetHRVScore returns fakeHRV in
    /// place of the algorithm score.
    /// </summary>
    public bool fakeHRVMode = false;
    public float fakeHRV = 0.5f;
    public delegate void DelegateDouble(double val);
    /// <summary>
    /// Invoked once for every RR interval in each measurement, in the order they arrive.
    /// </summary>
    public DelegateDouble rrDelegate = null;
    /// <summary>
    /// Mean of the RR intervals in the latest measurement that had any. It is only updated while
    /// rrDelegate has subscribers.
    /// </summary>
    public float latestRR = 0f;

    public bool hideOnConnected = false;

    /// <summary>
    /// Instantiated by DoShowConnectAnim when a disconnect finds no connect animation.
    /// </summary>
    public GameObject animPrefab = null;

    /// <summary>
    /// Visual front end for scanning and connecting. Awake and DoShowConnectAnim link it, and most
    /// steps report devices and progress to it when it is not null.
    /// </summary>
    public CotSHRMConnectAnimBase connectAnim = null;
    /// <summary>
    /// OnGUI draws the debug overlay only while this and canShowMenu are both true.
    /// </summary>
    public bool debugMode = false;
    public GUISkin m_skin;

    public delegate void DelegateVoid();
    /// <summary>
    /// Step run by Update every frame; assigning it switches phase, and null means idle until a
    /// plugin event arrives. TryConnectDevice compares it with fresh delegates of the wait methods,
    /// which works because delegate equality compares target and method.
    /// </summary>
    protected DelegateVoid updateDelegate = null;
    /// <summary>
    /// When subscribers exist, a scan timeout calls them in place of the built-in OnScanTimeout.
    /// </summary>
    public DelegateVoid onScanTimeout;
    protected bool isOnConnectionScreen = false;

    /// <summary>
    /// Shared countdown for every wait step; each phase rearms it with its own duration (1–3, 5 or
    /// 10 seconds) before switching.
    /// </summary>
    protected float timer = 2f;

    /// <summary>
    /// Text drawn by the debug overlay; AddDebugLog wipes it once more than ten messages have
    /// collected.
    /// </summary>
    protected string debugLog = "DebugLog\n";
    protected bool canShowMenu = true;
    /// <summary>
    /// Grace counter for single-device autoconnect. UpdateWaitGetDevices sets it to 1 and each
    /// UpdateWaitConnectDevice check decrements it, so the lone-device rule can only fire from the
    /// second check on.
    /// </summary>
    protected int waitDevices = 2;
    protected int debugMsgCount = 0;

    public delegate void OnDataReceivedDel(HeartRate_Measurement measurement);
    /// <summary>
    /// Receives each parsed measurement as the last step of On_DataReceived.
    /// </summary>
    public OnDataReceivedDel onDataReceivedDel = null;

    /// <summary>
    /// This and the static wrappers below forward to the live instance and do nothing when none
    /// exists, so callers may use them before Awake or after the instance is destroyed.
    /// </summary>
    public static void S_AddDebugLog(string msg)
    {
        if (hrvr == null)
        {
            return;
        }

        hrvr.AddDebugLog(msg);
    }

    public static void AddOnScanTimeoutDel(DelegateVoid del)
    {
        if (hrvr == null)
        {
            return;
        }

        hrvr.onScanTimeout += del;
    }

    public static void RemoveOnScanTimeoutDel(DelegateVoid del)
    {
        if (hrvr == null)
        {
            return;
        }

        hrvr.onScanTimeout -= del;
    }

    public static void AddOnDataReceivedDel(OnDataReceivedDel del)
    {
        if(hrvr == null)
        {
            return;
        }

        hrvr.onDataReceivedDel += del;
    }

    public static void RemoveOnDataReceivedDel(OnDataReceivedDel del)
    {
        if (hrvr == null)
        {
            return;
        }

        hrvr.onDataReceivedDel -= del;
    }

    /// <summary>
    /// Returns null when no instance has registered yet, or after it was destroyed.
    /// </summary>
    public static HRVReader GetInstance()
    {
        return hrvr;
    }

    public bool GetIsOnConnectionScreen()
    {
        return isOnConnectionScreen;
    }

    public string GetStatusStr()
    {
        return m_status;
    }

    /// <summary>
    /// Without an instance, the state reported is START.
    /// </summary>
    public static MenuState GetState()
    {
        if (hrvr == null)
        {
            return MenuState.START;
        }
        return hrvr.m_state;
    }

    public static double GetNormalisedScore()
    {
        if (hrvr == null)
        {
            return 0d;
        }

        return hrvr.normalisedScore;
    }

    public static void AddRRDelegate(DelegateDouble del)
    {
        if (hrvr == null)
        {
            return;
        }

        hrvr.rrDelegate += del;
    }

    public static void RemoveRRDelegate(DelegateDouble del)
    {
        if (hrvr == null)
        {
            return;
        }

        hrvr.rrDelegate -= del;
    }

    /// <summary>
    /// The fake value takes priority over the algorithm score, and the double score is narrowed to
    /// float.
    /// </summary>
    public static float GetHRVScore()
    {
        if (hrvr == null)
        {
            return 0f;
        }

        if (hrvr.fakeHRVMode)
        {
            return hrvr.fakeHRV;
        }

        return (float)hrvr.algoScore;
    }

    public static float GetRR()
    {
        if (hrvr == null)
        {
            return 0f;
        }

        return hrvr.latestRR;
    }

    /// <summary>
    /// pulseRate is stored as uint and cast to int here.
    /// </summary>
    public static int GetPulseRate()
    {
        if(hrvr == null)
        {
            return 0;
        }

        return (int)hrvr.pulseRate;
    }

    /// <summary>
    /// Drops any current connection first; MenuDisconnect empties the device list and may run the
    /// disconnect handler synchronously. It then schedules a new scan in 1 second. Because
    /// DoStartScan runs afterwards, its 1-second timer overrides any scan scheduled during that
    /// handling. It also refreshes schoolTabletMode, which OnDeviceFound reads.
    /// </summary>
    public void OnTapRefresh()
    {
        MenuDisconnect();
        DoStartScan(1f);

        schoolTabletMode = PlayerMetaData.GetIsSchoolTablet();

        if (Debug.isDebugBuild)
        {
            Debug.Log("ONTAPREFRESH schoolTabletMode " + schoolTabletMode);
        }
    }

    /// <summary>
    /// Stores the flag, which OnReadyForSync resets to true, and asks the animation to show at
    /// least one device.
    /// </summary>
    public void SetShowPreferredOnly(bool val)
    {
        showPreferredOnly = val;

        if (connectAnim != null)
        {
            connectAnim.SetMinDeviceToShow(1);
        }
    }

    /// <summary>
    /// Player choice by address. It is accepted only while one of the four waiting steps is
    /// installed, so it is ignored during the scan backoff or while a connection is in progress. An
    /// address that is not in the current list is ignored too.
    /// </summary>
    public void TryConnectDevice(string macAddress)
    {
        if (updateDelegate != new DelegateVoid(UpdateWaitConnectDevice) && 
            updateDelegate != new DelegateVoid(UpdateWaitGetDevices) &&
            updateDelegate != new DelegateVoid(UpdateWaitConnectDeviceSchool) &&
            updateDelegate != new DelegateVoid(UpdateWaitPlayerChoose))
        {
            return;
        }

        foreach (BleDevice device in m_adresses)
        {
            if (macAddress == device.Adress)
            {
                // ConnectDevice installs UpdateWaitDeviceConnected itself. The loop must stop
                // right after it because ConnectDevice clears m_adresses, and continuing a foreach
                // over a changed List throws.
                updateDelegate = null;

                ConnectDevice(device);
                break;
            }
        }
    }

    /// <summary>
    /// Paired with OnDisable so the scene-loaded handler is attached only while this object is
    /// enabled.
    /// </summary>
    private void OnEnable()
    {
        SceneManager.sceneLoaded += OnLevelFinishedLoading;
    }

    private void OnDisable()
    {
        SceneManager.sceneLoaded -= OnLevelFinishedLoading;
    }

    /// <summary>
    /// Only the registered instance clears the static reference, so a duplicate being destroyed
    /// cannot unregister the live one.
    /// </summary>
    private void OnDestroy()
    {
        if (hrvr == this)
        {
            hrvr = null;
        }
    }

    /// <summary>
    /// Singleton guard. A later copy deactivates itself, unlinks itself from the animation if it
    /// was linked, and is destroyed, so the animation never points at the discarded object.
    /// </summary>
    private void Awake()
    {
        if (hrvr != null)
        {
            gameObject.SetActive(false);

            if (connectAnim != null && connectAnim.connector == this)
            {
                connectAnim.connector = null;
            }

            Destroy(gameObject);
            return;
        }

        // DontDestroyOnLoad applies only to root objects, so the object is unparented first.
        transform.SetParent(null);
        DontDestroyOnLoad(gameObject);
        hrvr = this;

        // Links the animation to this surviving instance.
        if (connectAnim != null)
        {
            connectAnim.connector = this;
        }
    }

    private void Start()
    {
        fakeHRVMode = false;
        // HRAlgorithm.GetInstance may still be null at this point; On_DataReceived fetches it
        // again lazily.
        algoRun = HRAlgorithm.GetInstance();

        // The scan, disconnect and control-point handlers stay attached for the object's lifetime.
        // Found, connect and ready-for-sync handlers are attached per phase elsewhere.
        BluetoothLEPlugin.HRControlPointFeatureEvent += ControlPointFeatured;
        BluetoothLEPlugin.BleDeviceScanEvent += OnDeviceScan;
        BluetoothLEPlugin.BleDeviceDisconnectEvent += OnDeviceDisconnected;
        BluetoothLEPlugin.Initialize(b_Loggin);

        if (SceneManager.GetActiveScene().name == c_connectionScreen)
        {
            isOnConnectionScreen = true;
        }
        else
        {
            isOnConnectionScreen = false;
        }

        // Off the connection screen, fake heart-rate mode is flagged globally and the debug menu
        // is hidden.
        if (isOnConnectionScreen)
        {
            canShowMenu = true;
        }
        else
        {
            GlobalConsts.fakeHrvr = true;
            canShowMenu = false;
        }

        // On the connection screen with a heart-rate device already present, the connect animation
        // object is destroyed.
        if (isOnConnectionScreen && connectAnim != null && m_heartrate != null)
        {
            Destroy(connectAnim.gameObject);
        }
    }

    /// <summary>
    /// Runs the current step; a step may replace updateDelegate, and its replacement takes effect
    /// from the next frame.
    /// </summary>
    private void Update()
    {
        if (updateDelegate != null)
        {
            updateDelegate();
        }
    }

    //wait & start the scan after a backoff
    protected void UpdateWaitStartScan()
    {
        // Counts down by the fixed timestep, not frame time. With a fixed timestep of 0.02 s, a
        // 1-second wait lasts 50 frames whatever the frame rate.
        timer -= Time.fixedDeltaTime;
        if (timer > 0f)
        {
            return;
        }

        // Cleared before StartScan, which then installs UpdateWaitGetDevices.
        updateDelegate = null;
        StartScan();
    }

    // wait for device scanning to complete
    protected void UpdateWaitGetDevices()
    {
        if (m_adresses == null)
        {
            return;
        }

        if (m_adresses.Count < 0)
        {
            return;
        }

        // Moves on during the first frame after scanning starts, even with an empty list. It arms
        // a 5-second check and a single grace check before the lone-device autoconnect.
        updateDelegate = new DelegateVoid(UpdateWaitConnectDevice);
        timer = 5f;

        waitDevices = 1;
    }

    // wait until we can connect to our preferred device
    protected void UpdateWaitConnectDevice()
    {
        // Checks every 5 seconds. On a normal device it connects to the saved preferred address,
        // or to the only device found once the grace check has passed; otherwise the step stays
        // installed and checks again.
        timer -= Time.deltaTime;
        if (timer > 0f)
        {
            return;
        }

        timer = 5f;

        //if you have a preferred device
        string preferredMac = PlayerMetaData.GetPreferredDevice();

        if (!PlayerMetaData.GetIsSchoolTablet())
        {
            foreach (BleDevice device in m_adresses)
            {
                // Example with no preferred match and one device: on the first check waitDevices
                // is 1, so nothing happens and it drops to 0; on the second check, about 10
                // seconds after scanning starts, the lone device is connected.
                if (preferredMac == device.Adress || (m_adresses.Count == 1 && waitDevices <= 0))
                {
                    updateDelegate = null;
                    ConnectDevice(device);
                    break;
                }
            }
        }
        else
        {
            // School tablets never autoconnect to a lone device. If the preferred address is
            // missing, the flow passes to UpdateWaitConnectDeviceSchool after a 10-second wait.
            updateDelegate = new DelegateVoid(UpdateWaitConnectDeviceSchool);
            bool doFind = false;
            foreach(BleDevice device in m_adresses)
            {
                if (preferredMac == device.Adress)
                {
                    updateDelegate = null;
                    ConnectDevice(device);
                    doFind = true;
                    break;
                }
            }

            if (doFind == false)
            {
                updateDelegate = new DelegateVoid(UpdateWaitConnectDeviceSchool);
                timer = 10f;
            }
        }

        // Decremented on both branches, including the check that connects.
        waitDevices--;
    }

    protected bool showPreferredOnly = true;

    // wait for our player to choose the school tablet
    protected void UpdateWaitConnectDeviceSchool()
    {
        // After its wait, it retries the preferred address once more. If that is still missing, it
        // lists every found device in the animation so the player can pick one through
        // TryConnectDevice.
        timer -= Time.deltaTime;
        if (timer > 0f)
        {
            return;
        }

        timer = 5f;
        // Installed before searching so that, when nothing matches, the flow idles in
        // UpdateWaitPlayerChoose; a match overrides it inside ConnectDevice.
        updateDelegate = new DelegateVoid(UpdateWaitPlayerChoose);

        //if you have a preferred device
        string preferredMac = PlayerMetaData.GetPreferredDevice();

        bool doFind = false;
        foreach (BleDevice device in m_adresses)
        {
            if (preferredMac == device.Adress)
            {
                ConnectDevice(device);
                doFind = true;
                break;
            }
        }

        //search for new device, force connect
        if (doFind == false && connectAnim != null)
        {
            // Devices are listed only when an animation exists; without one the flow idles with
            // nothing shown.
            connectAnim.SetMinDeviceToShow(1);
            foreach (BleDevice device in m_adresses)
            {
                // Display name fallback chain: school sensor id for the address, then the address
                // alias, then the name alias when the address lookup gave back the address
                // unchanged. An unknown device ends up shown under its advertised name.
                string displayStr = PlayerMetaData.GetSchoolSensorUiddByMac(device.Adress);

                if (string.IsNullOrEmpty(displayStr))
                {
                    displayStr = LookupBTDeviceAliasAddress(device.Adress);
                }

                if(displayStr == device.Adress)
                {
                    displayStr = LookupBTDeviceAlias(device.Name);
                }

                connectAnim.AddDevice(device.Adress, displayStr);
            }
        }
    }

    /// <summary>
    /// Does nothing. While it is installed the flow idles, and TryConnectDevice accepts a choice.
    /// </summary>
    protected void UpdateWaitPlayerChoose()
    {

    }

    // after trying to connect, check to see if we've connected 
    protected void UpdateWaitDeviceConnected()
    {
        // Only counts the timer down. OnDeviceConnected leaves this phase by removing the step
        // from updateDelegate.
        timer -= Time.deltaTime;
        if (timer > 0f)
        {
            return;
        }
    }

    protected void OnLevelFinishedLoading(Scene scene, LoadSceneMode mode)
    {
        
        // Re-evaluated on every scene load. The debug menu is re-enabled only on the connection
        // screen; other scenes keep the previous canShowMenu value.
        if (scene.name == c_connectionScreen)
        {
            isOnConnectionScreen = true;
            canShowMenu = true;
        }
        else
        {
            isOnConnectionScreen = false;
            
        }

        GlobalConsts.gamePause = false;
    }

    /// <summary>
    /// Starts the animation and arms the backoff; the scan itself starts when UpdateWaitStartScan
    /// reaches zero. A later call replaces the pending wait time.
    /// </summary>
    protected void DoStartScan(float waitTime = 3.0f)
    {
        if(connectAnim != null)
        {
            connectAnim.StartAnim();
        }

        updateDelegate = new DelegateVoid(UpdateWaitStartScan);
        timer = waitTime;
    }

    protected void AddDebugLog(string str)
    {
        // Keeps at most eleven messages: the twelfth call wipes the text, resets the count to zero
        // and then adds itself as message one.
        if (debugMsgCount > 10)
        {
            debugMsgCount = 0;
            debugLog = string.Empty;
        }

        debugMsgCount++;
        debugLog += str + "\n";
        if (Debug.isDebugBuild)
        {
            Debug.Log(str);
        }
    }

    private void OnGUI()
    {
        // Debug overlay with a button to hide itself and a button that enters the game in fake HRV
        // mode, drawn above the running log.
        if (!debugMode || !canShowMenu)
        {
            return;
        }

        Vector2 controlSize = new Vector2(0f, 0f);
        GUI.skin = m_skin;
        GUIStyle labelStyle = GUI.skin.GetStyle("Label_left");
        // This changes the font size on the skin's style object, not on a copy.
        labelStyle.fontSize = 31;

        controlSize = m_skin.GetStyle("Button").CalcSize(new GUIContent("Update"));

        // Both buttons are sized from the text "Update" plus 20 pixels and centred on the quarter
        // and three-quarter points of the screen width.
        if (GUI.Button(new Rect(Screen.width / 4 - controlSize.x / 2 - 10, 10, controlSize.x + 20, controlSize.y + 20), "DisableDebug"))
        {
            DisableDebug();
        }

        if (GUI.Button(new Rect(Screen.width * 3 / 4 - controlSize.x / 2 - 10, 10, controlSize.x + 20, controlSize.y + 20), "Play Test"))
        {
            StartGameFake();
        }

        float height = m_skin.GetStyle("Label_left2").CalcHeight(new GUIContent(debugLog), Screen.width - 20);
        GUI.Label(new Rect(0, 0, Screen.width-20, height), debugLog, m_skin.GetStyle("Label_left2"));
    }

    /// <summary>
    /// Disconnect the sensor and set the menu to its disconnected state
    /// </summary>
    protected void MenuDisconnect()
    {
        // The device is captured before m_currentDevice is cleared so the animation can still be
        // told which address to drop.
        BleDevice lastDevice = m_currentDevice;

        m_currentDevice = null;

        // Empties both the found-device list and the animation's list.
        ClearMAC();
        if (m_heartrate != null)
        {
            // With a live heart-rate device, the disconnect event is expected to arrive later from
            // the plugin.
            m_heartrate.Reset();
            m_status = "disconnecting HeartRate";
            AddDebugLog(m_status);
            m_heartrate.Disconnect();
            m_heartrate = null;

            TrialManagerAnalyticsInterface.DeviceDisconnected();

            //--will disconnect, we should get a disconnected event
        }
        else
        {
            //--just run this
            OnDeviceDisconnected(8, null);
        }

        if(connectAnim != null && lastDevice != null)
        {
            connectAnim.DisconnectDevice(lastDevice.Adress);
        }
    }


    /// <summary>
    /// kicks off the search for devices, 
    /// puts the app out of the "help is on the way" mode
    /// shows the user that stuff is happening
    /// </summary>
    public void StartScan()
    {
        // Installs UpdateWaitGetDevices, clears the device lists, then starts the plugin scan
        // through a coroutine with no extra delay.
        if (b_Loggin)
        {
            Debug.Log("HeartRateScene: StartScan"); //--debug
        }

        m_state = MenuState.SCANNING;
        m_currentDevice = null;

        updateDelegate = new DelegateVoid(UpdateWaitGetDevices);

        m_status = "checking Bluetooth low energy";
        AddDebugLog(m_status);
        ClearDevices();

        StartCoroutine(StartDelayedScan(0f));
    }

    /// <summary>
    /// wait then kick off the search for devices
    /// </summary>
    /// <param name="seconds"></param>
    /// <returns></returns>
    IEnumerator StartDelayedScan(float seconds)
    {
        // Any wait time is spent here before touching the plugin. Exceptions from the plugin are
        // caught in this method, not in StartScan.
        yield return new WaitForSeconds(seconds);

        try
        {
            m_status = "searching for Devices...";
            AddDebugLog(m_status);
            if (b_Loggin)
            {
                Debug.Log("HeartRateScene: calling ScanForDevices"); //--debug
            }

      

            // Removing the handler before adding it keeps at most one subscription, so each found
            // device is handled once per report.
            BluetoothLEPlugin.BleDeviceFoundEvent -= OnDeviceFound;
            BluetoothLEPlugin.BleDeviceFoundEvent += OnDeviceFound;
            if (b_Loggin)
            {
                Debug.Log("HeartRateScene: BleDeviceFoundEvent un-/resubscribed"); //--debug
            }

            BluetoothLEPlugin.Scan(90); //searches for up to 90 seconds, may be stopped via BleDeviceScan event
        }
        catch (BluetoothLEPluginException exc)
        {
            Debug.Log(exc.Message);

            if (b_Loggin)
            {
                Debug.Log("HeartRateScene: got Exception, checking Ble status");//--debug
            }
            m_status = "Bluetooth low energy error checking status...";
            AddDebugLog(m_status);
            // On a plugin error, the code asks the plugin to check the Bluetooth status rather
            // than retrying the scan.
            BluetoothLEPlugin.CheckBLEStatus();

        }
    }

    /// <summary>
    /// Only forwards to ClearDevices.
    /// </summary>
    private void ClearMAC()
    {
        ClearDevices();
    }


    //--eventhandling
    /// <summary>
    /// handle the BleDeviceScanEvents
    /// </summary>
    /// <param name="reason"></param>
    /// <param name="StartScanAgain"></param>
    private void OnDeviceScan(int reason, bool StartScanAgain)
    {
        if (b_Loggin)
        {
            Debug.Log("HeartRateScene: got OnDeviceScan-Event with reason: " + (scanReason)reason); //--debug
        }

        // Reason codes are handled as marked below: 4 is a scan timeout, 0 means scanning is
        // possible, and every other code only updates the status, with 3 also asking the plugin to
        // enable Bluetooth.
        if (reason == 4)
        { // end of scanning period, timeout
            m_status = "Scan aborted, reason: " + (scanReason)reason + "\nplease check and hit update";
            AddDebugLog(m_status);

            // External timeout handlers replace the built-in OnScanTimeout; they are not run in
            // addition to it.
            if(onScanTimeout != null)
            {
                onScanTimeout();
            }
            else
            {
                OnScanTimeout();
            }
        }
        else if (reason == 0)
        { // Scanning possible, start scanning
            m_status = "Scan possible, scanning...";
            AddDebugLog(m_status);
            // Restarts the scan without clearing the device list.
            if (StartScanAgain)
            {
                StartCoroutine(StartDelayedScan(0f));
            }
        }
        else
        {
            m_status = "Scan impossible, reason: " + (scanReason)reason + "\nPlease check and hit scan again";
            AddDebugLog(m_status);
            if (reason == 3)
            { // powered off
                if (b_Loggin)
                {
                    Debug.Log("HeartRateScene: OnDeviceScan with false, reason 3 (powered off)\ncalling EnableBluetooth"); //--debug
                }

                BluetoothLEPlugin.EnableBluetooth();
            }
        }
    }


    /// <summary>
    /// Refreshed only in OnTapRefresh. While it is true, OnDeviceFound stores devices without
    /// listing them, and UpdateWaitConnectDeviceSchool lists them later.
    /// </summary>
    protected bool schoolTabletMode = false;

    /// <summary>
    /// handle the BleDeviceFoundEvent
    /// </summary>
    /// <param name="device"></param>
    private void OnDeviceFound(BleDevice device)
    {
        if (b_Loggin)
        {
            Debug.Log("HeartRateScene: DevicefoundEvent received, adding Adress"); //--debug
        }
        m_status = "Found Device(s)\nplease hit connect";
        AddDebugLog(m_status);
        // There is no duplicate check, so a device reported twice is stored, and listed, twice.
        m_adresses.Add(device);

        AddDebugLog(device.Adress + " | " + device.DeviceServUUID);

        if (connectAnim != null)
        {
            if (!schoolTabletMode)
            {
                // Same display-name chain as in UpdateWaitConnectDeviceSchool.
                string displayStr = PlayerMetaData.GetSchoolSensorUiddByMac(device.Adress);
                if (string.IsNullOrEmpty(displayStr))
                {
                    displayStr = LookupBTDeviceAliasAddress(device.Adress);
                }

                if(displayStr == device.Adress)
                {
                    displayStr = LookupBTDeviceAlias(device.Name);
                }

                connectAnim.AddDevice(device.Adress, displayStr);
            }
        }
    }


    /// <summary>
    /// handle the BleDeviceConnectEvent
    /// </summary>
    /// <param name="device"></param>
    private void OnDeviceConnected(BleDevice device)
    {
        // Leaves updateDelegate null if the waiting step was installed, so the flow idles until
        // the ready-for-sync event.
        updateDelegate -= UpdateWaitDeviceConnected;
        
        BluetoothLEPlugin.BleReadyForSyncEvent += OnReadyForSync;
        if (b_Loggin)
        {
            Debug.Log("HeartRateScene: Device successfully connected and ReadyForSyncEvent subscribed");//--debug
        }
    }

    /// <summary>
    /// handle the BleDeviceReadyForSyncEvent for the (potentially) newly connected device
    /// </summary>
    /// <param name="device"></param>
    private void OnReadyForSync(BleDevice device)
    {
        // The connect event is no longer needed once sync is possible, so it is unsubscribed here;
        // ConnectDevice subscribes it again for the next attempt.
        m_state = MenuState.CONNECTED;
        BluetoothLEPlugin.BleDeviceConnectEvent -= OnDeviceConnected;
        if (b_Loggin)
        {
            Debug.Log("HeartRateScene: BleDeviceConnectEvent unsubscribed");//--debug
        }

        // Subscribes to the static measurement event, removing first to avoid double delivery.
        HeartRate.OnHRMDataReceived -= On_DataReceived;
        HeartRate.OnHRMDataReceived += On_DataReceived;
        if (b_Loggin)
        {
            Debug.Log("HeartRateScene: OnHRMDataReceived un-/resubscribed");//--debug
        }

        // Exact type comparison, so only a plain HeartRate is stored and synced; a subclass
        // instance would not match.
        if (device.GetType().Equals(typeof(HeartRate)))
        {
            m_heartrate = (HeartRate)device;
            m_heartrate.Sync(b_Loggin);
        }
        m_status = "syncing...";
        AddDebugLog(m_status);
        if (b_Loggin)
        {
            Debug.Log("HeartRateScene: Device successfully connected, syncing");//--debug
        }

        PlayerMetaData.CheckConnectSchoolSensor(device.Adress);
        // Saving the address as preferred makes UpdateWaitConnectDevice reconnect to this sensor
        // automatically after a later scan.
        PlayerMetaData.SetPreferredDevice(device.Adress, PlayerMetaData.GetSaveSensor(), string.Empty);

        TrialManagerAnalyticsInterface.DeviceConnected(device.Name);

        showPreferredOnly = true; //reset this if our players right changes the sensor
    }

    /// <summary>
    /// handle the BleDeviceDisconnectEvent
    /// </summary>
    /// <param name="reason"></param>
    private void OnDeviceDisconnected(int reason, BleDevice d)
    {
        // d is null only on the reason-8 path that MenuDisconnect takes; the other branch reads
        // d.Adress.
        string deviceAddress = string.Empty;
        if (d != null)
        {
            deviceAddress = d.Adress;
        }

        // Stops waiting for a sync from the lost device.
        BluetoothLEPlugin.BleReadyForSyncEvent -= OnReadyForSync;

        m_currentDevice = null;
            m_heartrate = null;
        if (b_Loggin)
        {
            Debug.Log("HeartRateScene: got OnDeviceDisconnected with reason: " + (disconnectReason)reason + "(" + reason + ")\nBleReadyForSyncEvent unsubscribed");//--debug
        }
            // Reason 8 re-enables found-device reporting and leaves things idle at START. Any
            // other reason clears the lists, reports analytics and ends by scheduling a rescan.
            if (reason == 8)
            {//--user requested cleanup
                m_status = "Disconnected";
                AddDebugLog(m_status);
                BluetoothLEPlugin.BleDeviceFoundEvent -= OnDeviceFound; //--stop events in case something still found devices
                BluetoothLEPlugin.BleDeviceFoundEvent += OnDeviceFound;
                if (b_Loggin)
                {
                    Debug.Log("HeartRateScene: BleDeviceFoundEvent un-/resubscribed");//--debug
                }

                m_state = MenuState.START;
            }
            else
            {
                m_status = "Got Disconnected-Event for:\n" + d.Adress + "\nreason: " + (disconnectReason)reason + "\nplease check and hit update";
                AddDebugLog(m_status);
                //--immediately tidy up
                ClearMAC();
                m_state = MenuState.START;

                TrialManagerAnalyticsInterface.DeviceDisconnected();
            }

           
        // Run on both paths, before the animation is updated.
        if(onDisconnected != null)
        {
            onDisconnected();
        }

       if(connectAnim != null && deviceAddress != string.Empty)
       {
            connectAnim.DisconnectDevice(deviceAddress);
        }
      
       // A missing animation is recreated from the prefab, which also schedules a 2-second scan.
       // On the non-8 path, the DoStartScan(1f) below then shortens that wait to 1 second.
       if(connectAnim == null)
       {
            DoShowConnectAnim();
        }

        canShowMenu = true;

        // Automatic reconnection happens only for disconnects the code did not request itself.
        if (reason != 8)
        {
            DoStartScan(1f);
        }
        
    }

    /// <summary>
    /// Without a prefab nothing happens and no scan is scheduled here. The new object is parented
    /// under this persistent object, so it survives scene loads along with it.
    /// </summary>
    protected void DoShowConnectAnim()
    {
        if (animPrefab == null)
        {
            return;
        }

        GameObject go = GameObject.Instantiate(animPrefab);
        connectAnim = go.GetComponent<CotSHRMConnectAnim>();
        // Called after connectAnim is assigned, so the new animation is the one that gets
        // StartAnim.
        DoStartScan(2f);

        go.transform.SetParent(transform);
    }

    /// <summary>
    /// Only logs; no state changes.
    /// </summary>
    private void ControlPointFeatured()
    {
        if (b_Loggin)
        {
            Debug.Log("HeartRateScene: got ControlPointFeatured");//--debug
        }
    }

    /// <summary>
    /// handle new data received from the connected sensor
    /// </summary>
    private void On_DataReceived()
    {
        
        
        //caching HRAlgorithm instance to emulate singleton behaviour but the scripts are supposed to reformat in Onboarding
        if(algoRun == null)
        {
            // Fetched lazily in case Start ran before an algorithm instance existed.
            algoRun = HRAlgorithm.GetInstance();
        }
        // Runs on every measurement, so the animation receives its connect call repeatedly. On the
        // connection screen the completion callback starts the game only once s_canStartGame is
        // set; elsewhere it hides the animation.
        if (connectAnim != null)
        {
            if (isOnConnectionScreen)
            {
                if(s_canStartGame)
                    connectAnim.ConnectDevice(m_heartrate.Adress, StartGame);
            }
            else
            {
                connectAnim.ConnectDevice(m_heartrate.Adress, HideAndDestroyConnectAnim);
            }
        }

        m_status = "Connected and syncing\nTo stop press Disconnect";
        AddDebugLog(m_status);

        HeartRate_Measurement hrm = m_heartrate.GetHeartRateMeasurement();


        // rrInterval[0] is the number of RR values, which follow at indices 1 onward. For example,
        // [2, 800, 815] processes 800 and then 815.
        if (hrm.rrInterval[0] != 0)
        {   // if RR Flags is present and at least 1, then we can get new HRV data
            for (int i = 0; i < (int)hrm.rrInterval[0]; i++)
            {   // run the calculations for each RR interval. 
                //Here is where we hook up our algorithm from Onboarding (for now)
                //Should be cached instance and not re-create everytime we have new data
                if (!CachedDataLogging.GetCheckHRVFlag())
                {
                    normalisedScore = Convert.ToDouble(hrm.rrInterval[i + 1]);
                    algoScore = algoRun.RunAlgorithmLive(normalisedScore);
                }
                CachedDataLogging.S_PingHeartBeat(Convert.ToDouble(hrm.rrInterval[i + 1]), algoScore, algoRun.lastRawMetric);
                // Each interval is also passed to the breathing calculator, converted to uint.
                HeartRateBreathingCalculator.ReadHeartRateInterval((uint)Convert.ToDouble(hrm.rrInterval[i + 1]));
            }
            // Any measurement that has RR data refills the empty-reading buffer.
            readingBuffer2 = 2;
        }
        else
        {
            readingBuffer2--;
            if(readingBuffer2 < 0)
            {
                CachedDataLogging.ResetRRTimeElapsed();
            }
        }

        AddDebugLog("algoScore " + algoScore);



        //hrvr may be destroyed at this point (due to scene load), so we need to check for a null reference
        if (hrvr != null)
        { 
            // Subscribers receive each interval, and latestRR becomes their mean: [2, 800, 820]
            // calls the delegate with 800 and 820 and stores 810.
            if(hrvr.rrDelegate != null && hrm.rrInterval[0] != 0)
            {
                double rrTotal = 0;
                int count = 0;
                for (int i = 0; i < (int)hrm.rrInterval[0]; i++)
                {
                    double val = Convert.ToDouble(hrm.rrInterval[i + 1]);
                    rrTotal += val;
                    count++;
                    
                    if(hrvr.rrDelegate != null)
                    {
                        hrvr.rrDelegate(val);
                    }
                }

                // Keeps the division defined even if the loop did not run.
                if(count == 0)
                {
                    count = 1;
                }
                hrvr.latestRR = (float)rrTotal / count;
            }

            // Pulse rate is copied on every measurement, even without RR data.
            hrvr.pulseRate = hrm.pulsrate;
        }

        // Subscribers receive the full measurement after all internal state has been updated.
        if(onDataReceivedDel != null)
        {
            onDataReceivedDel(hrm);
        }
    }


    /// <summary>
    /// attempt to connect to a device
    /// </summary>
    /// <param name="device"></param>
    public void ConnectDevice(BleDevice device)
    {

        // Stops collecting found devices, resubscribes the connect event once, then asks the
        // device to connect. The device list is cleared after Connect, so callers looping over
        // m_adresses must stop right after calling this.
        m_currentDevice = device;
        if (b_Loggin)
        {
            Debug.Log("HeartRateScene: Connect-Button hit"); //--debug
        }
        BluetoothLEPlugin.BleDeviceFoundEvent -= OnDeviceFound;
        if (b_Loggin)
        {
            Debug.Log("HeartRateScene: BleDeviceFoundEvent unsubscribed");//--debug
        }

        m_status = "connecting...";
        AddDebugLog(m_status);
        BluetoothLEPlugin.BleDeviceConnectEvent -= OnDeviceConnected;
        BluetoothLEPlugin.BleDeviceConnectEvent += OnDeviceConnected;
        if (b_Loggin)
        {
            Debug.Log("HeartRateScene: BleDeviceConnectEvent un-/resubscribed");//--debug
        }

        device.Connect();

        if (m_adresses != null)
        {
            m_adresses.Clear();
        }
        
        if(connectAnim != null)
        {
            // Tells the animation which address is being connected.
            connectAnim.TryConnectDevice(device.Adress);
        }

        // Waits up to 10 seconds in UpdateWaitDeviceConnected until OnDeviceConnected removes that
        // step.
        updateDelegate = new DelegateVoid(UpdateWaitDeviceConnected);
        timer = 10f;
    }

    protected void StartGame()
    {
        // Entering with a real sensor clears the global fake flag and hides the debug menu before
        // loading the next scene.
        AddDebugLog("Do Start Game");

        canShowMenu = false;
        GlobalConsts.fakeHrvr = false;
        if (GlobalConsts.offlineMode == false)
        {
            if (CotSLoginInit.tutorialMode == false)
            {
                SceneLoader.LoadScene(nextScene, true);
            }
            else
            {
                SceneLoader.LoadScene(tutorialMenuScene, true);
            }
        }
        else
        {
            SceneLoader.LoadScene(offlineModeScene, true);
        }
    }

    /// <summary>
    /// Hides the debug overlay until debugMode is set again.
    /// </summary>
    protected void DisableDebug()
    {
        debugMode = false;
    }

    protected void StartGameFake()
    {
        // Same routing as StartGame, but with fake HRV turned on, so GetHRVScore returns fakeHRV
        // (0.5 by default) in later scenes.
        AddDebugLog("Do StartGameFake");
        GlobalConsts.fakeHrvr = true;
        fakeHRVMode = true;
        canShowMenu = false;

        if (GlobalConsts.offlineMode == false)
        {
            if (CotSLoginInit.tutorialMode == false)
            {
                SceneLoader.LoadScene(nextScene, true);
            }
            else
            {
                SceneLoader.LoadScene(tutorialMenuScene, true);
            }
        }
        else
        {
            SceneLoader.LoadScene(offlineModeScene, true);
        }
    }

    /// <summary>
    /// Only asks the animation to hide; the connectAnim reference is kept.
    /// </summary>
    protected void HideAndDestroyConnectAnim()
    {
        if(connectAnim != null)
        {
            connectAnim.DoHideAnim();
        }
    }

    /// <summary>
    /// Clears the found devices together with the animation's list so the two stay in step.
    /// </summary>
    protected void ClearDevices()
    {
        if (m_adresses != null)
        {
            m_adresses.Clear();
        }

        if(connectAnim != null)
        {
            connectAnim.ClearDevices();
        }
    }

    /// <summary>
    /// Built on first use and shared by all callers; it maps a fixed set of addresses to display
    /// indexes.
    /// </summary>
    static Dictionary<string, int> device_mapping_alias_address = null;
    /// <summary>
    /// A saved alias that differs from the address wins. Otherwise index 0 gets a fixed test label
    /// and indexes 1–30 become "Ear clip N", so index 7 gives "Ear clip 7". A null or unknown
    /// address is returned unchanged, which callers use to detect that no alias was found.
    /// </summary>
    public static string LookupBTDeviceAliasAddress(string uuid)
    {
        string displayAssignment = "Ear clip ";
        string savedAlias = PlayerMetaData.GetDeviceAlias(uuid);
        if (savedAlias != uuid)
        {
            return savedAlias;
        }

        if (uuid != null)
        {
            // Created once; the capacity of 31 matches the number of entries.
            if (device_mapping_alias_address == null) device_mapping_alias_address = new Dictionary<string, int>(31) {
                { "68:9E:19:10:FC:00",  0 },
                { "20:91:48:B5:8F:12",  1 },
                { "68:9E:19:11:B2:FB",  2 },
                { "20:91:48:B5:8F:49",  3 },
                { "68:9E:19:10:F8:78",  4 },
                { "68:9E:19:11:05:11",  5 },
                { "68:9E:19:10:F8:16",  6 },
                { "20:91:48:B5:94:62",  7 },
                { "68:9E:19:11:08:12",  8 },
                { "68:9E:19:10:F8:4B",  9 },
                { "20:91:48:B5:B0:1C", 10 },
                { "20:91:48:B5:7A:FE", 11 },
                { "68:9E:19:10:FC:4D", 12 },
                { "68:9E:19:10:F3:3A", 13 },
                { "20:91:48:B5:87:20", 14 },
                { "68:9E:19:10:FC:66", 15 },
                { "68:9E:19:11:B2:B3", 16 },
                { "20:91:48:B5:82:6A", 17 },
                { "68:9E:19:10:F3:5A", 18 },
                { "68:9E:19:10:F8:46", 19 },
                { "20:91:48:B5:82:59", 20 },
                { "20:91:48:B5:82:68", 21 },
                { "20:91:48:B5:8B:37", 22 },
                { "20:91:48:B5:B5:ED", 23 },
                { "20:91:48:B5:87:62", 24 },
                { "68:9E:19:10:F8:66", 25 },
                { "20:91:48:B5:B0:75", 26 },
                { "68:9E:19:10:FC:42", 27 },
                { "68:9E:19:11:B7:14", 28 },
                { "68:9E:19:10:F8:02", 29 },
                { "20:91:48:B5:8F:26", 30 }
            };
            int uuid_index;
            if (device_mapping_alias_address.TryGetValue(uuid, out uuid_index))
                switch (uuid_index)
                {
                    case  0: return "TEST_EARCLIP";
                    case  1: return displayAssignment +  "1";
                    case  2: return displayAssignment +  "2";
                    case  3: return displayAssignment +  "3";
                    case  4: return displayAssignment +  "4";
                    case  5: return displayAssignment +  "5";
                    case  6: return displayAssignment +  "6";
                    case  7: return displayAssignment +  "7";
                    case  8: return displayAssignment +  "8";
                    case  9: return displayAssignment +  "9";
                    case 10: return displayAssignment + "10";
                    case 11: return displayAssignment + "11";
                    case 12: return displayAssignment + "12";
                    case 13: return displayAssignment + "13";
                    case 14: return displayAssignment + "14";
                    case 15: return displayAssignment + "15";
                    case 16: return displayAssignment + "16";
                    case 17: return displayAssignment + "17";
                    case 18: return displayAssignment + "18";
                    case 19: return displayAssignment + "19";
                    case 20: return displayAssignment + "20";
                    case 21: return displayAssignment + "21";
                    case 22: return displayAssignment + "22";
                    case 23: return displayAssignment + "23";
                    case 24: return displayAssignment + "24";
                    case 25: return displayAssignment + "25";
                    case 26: return displayAssignment + "26";
                    case 27: return displayAssignment + "27";
                    case 28: return displayAssignment + "28";
                    case 29: return displayAssignment + "29";
                    case 30: return displayAssignment + "30";
                }
        }
        return uuid;
    }

    /// <summary>
    /// Does nothing if any devices were found. Off the connection screen it loads that scene, and
    /// on it, it disconnects and rescans after 1 second through OnTapRefresh.
    /// </summary>
    protected void OnScanTimeout()
    {
        if(m_adresses != null && m_adresses.Count > 0)
        {
            return;
        }

        if (!isOnConnectionScreen)
        {
            //its possible that this happens when the user is logged out
            SceneLoader.LoadScene(c_connectionScreen, true);

            return;
        }
       
        OnTapRefresh();
    }

    /// <summary>
    /// Built on first use and shared by all callers; it maps advertised device names to display
    /// indexes.
    /// </summary>
    static Dictionary<string, int> device_mapping_alias = null;

    /// <summary>
    /// Known names map to "Chest strap" followed by index plus one, so index 9 gives "Chest strap
    /// 10". A null or unknown name is returned unchanged.
    /// </summary>
    public static string LookupBTDeviceAlias(string name)
    {
        string displayAssignment = "Chest strap ";
        if (name != null)
        {
            // Created once; the capacity of 68 matches the number of entries.
            if (device_mapping_alias == null) device_mapping_alias = new Dictionary<string, int>(68) {
                { "Polar H7 69E46816", 0 },
                { "Polar H7 69AFE71C", 1 },
                { "Polar H7 682EF412", 2 },
                { "Polar H7 69DD0618", 3 },
                { "Polar H7 63701111", 4 },
                { "Polar H7 69DE7A12", 5 },
                { "Polar H7 69E37818", 6 },
                { "Polar H7 69DE4D1C", 7 },
                { "Polar H7 6D431115", 8 },
                { "Polar H7 68320D15", 9 },
                { "Polar H7 6D42691B", 10 },
                { "Polar H7 6D380215", 11 },
                { "Polar H7 <13 is missing>", 12 },
                { "Polar H7 6D38FA1A", 13 },
                { "Polar H7 69DE771F", 14 },
                { "Polar H7 8C24A01F", 15 },
                { "Polar H7 8C29E616", 16 },
                { "Polar H7 8C295C11", 17 },
                { "Polar H7 8C29121B", 18 },
                { "Polar H7 8C295B10", 19 },
                { "Polar H7 8C255C1D", 20 },
                { "Polar H7 8C1D8918", 21 },
                { "Polar H7 8C295D12", 22 },
                { "Polar H7 8C295F14", 23 },
                { "Polar H7 8C1D8A19", 24 },
                { "Polar H7 8C255213", 25 },
                { "Polar H7 8C1D8514", 26 },
                { "Polar H7 8C1D801F", 27 },
                { "Polar H7 8C1E0119", 28 },
                { "Polar H7 8C293E1D", 29 },
                { "Polar H7 8C299D1E", 30 },
                { "Polar H7 8C24BD1F", 31 },
                { "Polar H7 8C263E1A", 32 },
                { "Polar H7 8C1DF81C", 33 },
                { "Polar H7 8C1D8110", 34 },
                { "Polar H7 8C293716", 35 },
                { "Polar H7 8C249F1B", 36 },
                { "Polar H7 8C2AD412", 37 },
                { "Polar H7 8C265B1D", 38 },
                { "Polar H7 8C2B071F", 39 },
                { "Polar H7 8C2B5A11", 40 },
                { "Polar H7 90FD0810", 41 },
                { "Polar H7 91246712", 42 },
                { "Polar H7 9114AE12", 43 },
                { "Polar H7 9114141D", 44 },
                { "Polar H7 91154B1E", 45 },
                { "Polar H7 91247D1B", 46 },
                { "Polar H7 910F5613", 47 },
                { "Polar H7 90FA651C", 48 },
                { "Polar H7 91149415", 49 },
                { "Polar H7 90FC9012", 50 },
                { "Polar H7 91130B10", 51 },
                { "Polar H7 9114041A", 52 },
                { "Polar H7 90FB1C15", 53 },
                { "Polar H7 91249115", 54 },
                { "Polar H7 90FB561B", 55 },
                { "Polar H7 90FA5D11", 56 },
                { "Polar H7 91220B12", 57 },
                { "Polar H7 91249014", 58 },
                { "Polar H7 8FBFA911", 59 },
                { "Polar H7 91223A1A", 60 },
                { "Polar H7 90F8EB18", 61 },
                { "Polar H7 91232D1B", 62 },
                { "Polar H7 91113C18", 63 },
                { "Polar H7 91153212", 64 },
                { "Polar H7 7703F12", 65 },
                { "Polar H7 976FC31D", 66 },
                { "Polar H7 976EFC1E", 67 },
            };
            int name_index;
            if (device_mapping_alias.TryGetValue(name, out name_index))
                switch (name_index)
                {
                    case  0: return displayAssignment +  "1";
                    case  1: return displayAssignment +  "2";
                    case  2: return displayAssignment +  "3";
                    case  3: return displayAssignment +  "4";
                    case  4: return displayAssignment +  "5";
                    case  5: return displayAssignment +  "6";
                    case  6: return displayAssignment +  "7";
                    case  7: return displayAssignment +  "8";
                    case  8: return displayAssignment +  "9";
                    case  9: return displayAssignment + "10";
                    case 10: return displayAssignment + "11";
                    case 11: return displayAssignment + "12";
                    case 12: return displayAssignment + "13";
                    case 13: return displayAssignment + "14";
                    case 14: return displayAssignment + "15";
                    case 15: return displayAssignment + "16";
                    case 16: return displayAssignment + "17";
                    case 17: return displayAssignment + "18";
                    case 18: return displayAssignment + "19";
                    case 19: return displayAssignment + "20";
                    case 20: return displayAssignment + "21";
                    case 21: return displayAssignment + "22";
                    case 22: return displayAssignment + "23";
                    case 23: return displayAssignment + "24";
                    case 24: return displayAssignment + "25";
                    case 25: return displayAssignment + "26";
                    case 26: return displayAssignment + "27";
                    case 27: return displayAssignment + "28";
                    case 28: return displayAssignment + "29";
                    case 29: return displayAssignment + "30";
                    case 30: return displayAssignment + "31";
                    case 31: return displayAssignment + "32";
                    case 32: return displayAssignment + "33";
                    case 33: return displayAssignment + "34";
                    case 34: return displayAssignment + "35";
                    case 35: return displayAssignment + "36";
                    case 36: return displayAssignment + "37";
                    case 37: return displayAssignment + "38";
                    case 38: return displayAssignment + "39";
                    case 39: return displayAssignment + "40";
                    case 40: return displayAssignment + "41";
                    case 41: return displayAssignment + "42";
                    case 42: return displayAssignment + "43";
                    case 43: return displayAssignment + "44";
                    case 44: return displayAssignment + "45";
                    case 45: return displayAssignment + "46";
                    case 46: return displayAssignment + "47";
                    case 47: return displayAssignment + "48";
                    case 48: return displayAssignment + "49";
                    case 49: return displayAssignment + "50";
                    case 50: return displayAssignment + "51";
                    case 51: return displayAssignment + "52";
                    case 52: return displayAssignment + "53";
                    case 53: return displayAssignment + "54";
                    case 54: return displayAssignment + "55";
                    case 55: return displayAssignment + "56";
                    case 56: return displayAssignment + "57";
                    case 57: return displayAssignment + "58";
                    case 58: return displayAssignment + "59";
                    case 59: return displayAssignment + "60";
                    case 60: return displayAssignment + "61";
                    case 61: return displayAssignment + "62";
                    case 62: return displayAssignment + "63";
                    case 63: return displayAssignment + "64";
                    case 64: return displayAssignment + "65";
                    case 65: return displayAssignment + "66";
                    case 66: return displayAssignment + "67";
                    case 67: return displayAssignment + "68";
                }
        }
        return name;
    }
}
