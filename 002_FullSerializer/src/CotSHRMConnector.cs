/*
 * Manages a Bluetooth LE heart-rate sensor through a fixed sequence of steps. A timed step run
 * from Update starts a scan. Devices reported by the plugin are collected, and after another wait
 * the code connects to the stored preferred device, or to the only one found. The rest of the
 * connection runs through plugin events: the connect event leads to ReadyForSync, which subscribes
 * to heart-rate data, syncs and loads the next scene. Each data packet passes its RR intervals to
 * the HRV algorithm, cached logging, the breathing calculator and any registered delegates. A
 * static reference to the last awakened instance backs the public getters, and every status
 * message is appended to a debug log that OnGUI draws.
 */
using System;
using System.Collections;
using System.Collections.Generic;
using UnityEngine;
using UnityEngine.UI;

public class CotSHRMConnector : MonoBehaviour
{
    protected const string nextScene = "LoginScreen_Portrait";
    protected const string offlineModeScene = "OnboardingOfflineCheck";
    /// <summary>
    /// Set in Awake to whichever instance woke last, and cleared in OnDestroy only if it still
    /// points to that instance. The getters and AddRRDelegate read and write through it, so on any
    /// instance they act on that one rather than necessarily on themselves.
    /// </summary>
    protected static CotSHRMConnector hrvr;

    public delegate void DelegateDouble(double val);
    public delegate void DelegateVoid();

    public enum MenuState
    {
        START,
        SCANNING,
        CONNECTED,
        BINDING,
        DISCONNECTING,
    }

    private MenuState m_state;
    public HeartRate m_heartrate;
    /// <summary>
    /// Holds every device reported by OnDeviceFound since the last reset. StartScan, ConnectDevice,
    /// ClearMAC and an INVALID_DISCOVER scan result all empty it, so it only ever holds results
    /// from the current scan.
    /// </summary>
    private List<BleDevice> m_adresses = new List<BleDevice>();
    private string m_status = string.Empty;
    /// <summary>
    /// Only ever read in this class. It gates every Debug.Log call and is passed on to
    /// BluetoothLEPlugin.Initialize and HeartRate.Sync.
    /// </summary>
    private bool b_Loggin = false;
    public GUISkin m_skin;
    private BleDevice m_currentDevice;
    public DelegateVoid onDisconnected;

    public HRAlgorithm algoRun;
    private double normalisedScore;
    private double algoScore;
    public uint pulseRate;
    public bool showMenu = false;
    public bool fakeHRVMode = false;
    public DelegateDouble rrDelegate;
    public float latestRR;
    public bool hideOnConnected = true;
    public GameObject animPrefab;
    public CotSHRMConnectAnim connectAnim;
    /// <summary>
    /// Counts down over consecutive packets that carry no RR intervals and is reset to 2 by any
    /// packet that has them. From 2 it goes 1, 0, then -1, so the third empty packet in a row is
    /// the first to call ResetRRTimeElapsed, and every further empty packet calls it again.
    /// </summary>
    private int readingBuffer2 = 2;

    public string GetStatusStr()
    {
        return m_status;
    }

    public MenuState GetState()
    {
        return m_state;
    }

    public double GetNormalisedScore()
    {
        return normalisedScore;
    }

    /// <summary>
    /// Adds the handler to the static instance's delegate, not necessarily this object's. When no
    /// instance exists the handler is dropped without any signal.
    /// </summary>
    public void AddRRDelegate(DelegateDouble del)
    {
        if (hrvr != null)
        {
            hrvr.rrDelegate += del;
        }
    }

    /// <summary>
    /// When the static instance has fake mode on, returns its fakeHRV. Otherwise it returns this
    /// object's last algorithm result cast to float, and this includes the case where no static
    /// instance exists.
    /// </summary>
    public float GetHRVScore()
    {
        if (hrvr != null)
        {
            if (hrvr.fakeHRVMode)
            {
                return hrvr.fakeHRV;
            }
        }

        return (float)algoScore;
    }

    /// <summary>
    /// Reads the running average of the last packet's RR intervals, which On_DataReceived stores on
    /// the static instance. Returns 0 when there is none.
    /// </summary>
    public float GetRR()
    {
        if (hrvr != null)
        {
            return hrvr.latestRR;
        }
        else
        {
            return 0;
        }
    }

    /// <summary>
    /// Returns the pulse rate from the latest packet, held on the static instance and truncated
    /// from uint to int. Returns 0 when no instance exists.
    /// </summary>
    public int GetPulseRate()
    {
        if (hrvr != null)
        {
            return (int)hrvr.pulseRate;
        }

        return 0;
    }

    /// <summary>
    /// The global pause flag is set only when pausegame is true. HideMenu only clears showMenu and
    /// leaves the flag as it is.
    /// </summary>
    public void ShowMenu(bool pausegame = true)
    {
        showMenu = true;
        if (pausegame)
        {
            GlobalConsts.gamePause = true;
        }
    }

    public void HideMenu()
    {
        showMenu = false;
    }

    private void OnDestroy()
    {
        if (hrvr == this)
        {
            hrvr = null;
        }
    }

    /// <summary>
    /// Claims the static slot and copies the global fake flag, so fake mode is settled before Start
    /// and before any getter call.
    /// </summary>
    private void Awake()
    {
        hrvr = this;
        fakeHRVMode = GlobalConsts.fakeHrvr;
    }

    /// <summary>
    /// Subscribes to the plugin events before Initialize so that no early callback is missed. It
    /// then arms a 5-second countdown, which overwrites the 2.0 field default, so the first scan is
    /// started by Update rather than here.
    /// </summary>
    private void Start()
    {
        algoRun = HRAlgorithm.GetInstance();

        BluetoothLEPlugin.HRControlPointFeatureEvent += ControlPointFeatured;
        BluetoothLEPlugin.BleDeviceScanEvent += OnDeviceScan;
        BluetoothLEPlugin.BleDeviceDisconnectEvent += OnDeviceDisconnected;

        updateDelegate = UpdateWaitStartScan;
        timer = 5.0f;

        BluetoothLEPlugin.Initialize(b_Loggin);
    }

    public float fakeHRV = 0.5f;

    protected DelegateVoid updateDelegate;
    protected float timer = 2.0f;
    /// <summary>
    /// Runs whichever wait step is currently installed. A null delegate means the object is idle
    /// and waiting only on plugin callbacks.
    /// </summary>
    private void Update()
    {
        if (updateDelegate != null)
        {
            updateDelegate();
        }
    }

    /// <summary>
    /// Takes Time.fixedDeltaTime off the timer once per rendered frame. When the timer reaches zero
    /// the step is cleared so it fires once; StartScan then installs UpdateWaitGetDevices in its
    /// place.
    /// </summary>
    protected void UpdateWaitStartScan()
    {
        timer -= Time.fixedDeltaTime;
        if (timer <= 0)
        {
            updateDelegate = null;
            StartScan();
        }
    }
    /// <summary>
    /// As soon as the device list exists, this hands over to UpdateWaitConnectDevice with a fresh
    /// 5-second timer. Devices found during those five seconds become connection candidates.
    /// </summary>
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

        updateDelegate = UpdateWaitConnectDevice;
        timer = 5.0f;
    }

    /// <summary>
    /// Every 5 seconds this walks the list and connects to the first device whose address equals
    /// the stored preferred address, or to the device when exactly one was found. With two devices
    /// and no match nothing happens, and the check repeats 5 seconds later. The step is cleared
    /// before ConnectDevice so the connection is attempted only once.
    /// </summary>
    protected void UpdateWaitConnectDevice()
    {
        timer -= Time.deltaTime;
        if (timer <= 0)
        {
            timer = 5.0f;
            string preferredMac = PlayerMetaData.GetPreferredDevice();
            foreach (var dev in m_adresses)
            {
                if (preferredMac == dev.Adress || m_adresses.Count == 1)
                {
                    updateDelegate = null;
                    ConnectDevice(dev);
                    break;
                }
            }
        }
    }

    /// <summary>
    /// Installed by ConnectDevice to keep Update idle while the connection finishes through plugin
    /// events.
    /// </summary>
    protected void UpdateWaitDeviceConnect()
    {

    }

    /// <summary>
    /// Each AddDebugLog call appends one line. Nothing here trims the log, and OnGUI draws all of
    /// it.
    /// </summary>
    protected string debugLog = "DebugLog\n";
    protected void AddDebugLog(string str)
    {
        debugLog += str + "\n";
    }

    /// <summary>
    /// Draws an Update button centred on the left quarter of the screen, which restarts the scan.
    /// It also draws the whole debug log at screen width minus 20, with a height computed to fit
    /// the text. The font size of the skin's Label_left style is set to 31 on every call.
    /// </summary>
    private void OnGUI()
    {
        Vector2 v = Vector2.zero;
        GUI.skin = m_skin;

        GUIStyle buttonStyle = GUI.skin.GetStyle("Label_left");
        buttonStyle.fontSize = 31;

        Vector2 v2 = m_skin.GetStyle("Button").CalcSize(new GUIContent("Update"));

        if (GUI.Button(new Rect((Screen.width / 4) - v2.x / 2.0f - 10, 10, v2.x + 20, v2.y + 20), "Update"))
        {
            StartScan();
        }

        float length = m_skin.GetStyle("Label_left2").CalcHeight(new GUIContent(debugLog), Screen.width - 20);
        GUI.Label(new Rect(0, 0, (Screen.width - 20), length), debugLog, m_skin.GetStyle("Label_left2"));
    }

    /// <summary>
    /// Clears m_currentDevice before asking the device to disconnect. When the disconnect callback
    /// later runs, its copy of the current device is null, so it skips the animation call that this
    /// method makes itself. With no heart-rate object it calls the handler directly with
    /// DISCONNECT_COMPLETE, a branch that does not read the null device.
    /// </summary>
    protected void MenuDisconnect()
    //Disconnect Callback
    {
        BleDevice tmp = m_currentDevice;
        m_currentDevice = null;

        ClearMAC();

        if (m_heartrate != null)
        {
            m_heartrate.Reset();
            m_status = "disconnecting HeartRate";
            AddDebugLog(m_status);
            m_heartrate.Disconnect();
        }
        else
        {
            //we should not run into this case, anyway...
            OnDeviceDisconnected((int)disconnectReason.DISCONNECT_COMPLETE, null);
        }

        if (connectAnim != null && tmp != null)
        {
            connectAnim.DisconnectDevice(tmp.Adress);
        }
    }

    /// <summary>
    /// Resets the state, the current device, the device list and the animation's device list, then
    /// installs UpdateWaitGetDevices. The actual scan is started by the coroutine; with a zero
    /// delay it yields WaitForSeconds(0) first.
    /// </summary>
    public void StartScan()
    {
        if (b_Loggin)
            Debug.Log("HeartRateScene: StartScan");
        m_state = MenuState.SCANNING;
        m_currentDevice = null;
        updateDelegate = UpdateWaitGetDevices;

        m_status = "checking Bluetooth low energy";
        AddDebugLog(m_status);
        if (m_adresses != null)
        {
            m_adresses.Clear();
        }

        if (connectAnim != null)
        {
            connectAnim.ClearDevices();
        }

        //This method is running as Coroutine until the Coroutine is over
        StartCoroutine(StartDelayedScan(0));
    }

    /// <summary>
    /// Removing the handler before adding it keeps exactly one OnDeviceFound subscription, however
    /// often a scan is restarted. A BluetoothLEPluginException is caught and answered with a call
    /// to CheckBLEStatus instead of a scan.
    /// </summary>
    private IEnumerator StartDelayedScan(float seconds)
    {
        yield return new WaitForSeconds(seconds);

        try
        {
            m_status = "searching for Devices...";
            AddDebugLog(m_status);

            if (b_Loggin)
                Debug.Log("HeartRateScene: calling ScanForDevices");

            BluetoothLEPlugin.BleDeviceFoundEvent -= OnDeviceFound;
            BluetoothLEPlugin.BleDeviceFoundEvent += OnDeviceFound;

            if (b_Loggin)
                Debug.Log("HeartRateScene: BleDeviceFoundEvent un-/resubscribed");

            BluetoothLEPlugin.Scan(90);
        }
        catch (BluetoothLEPluginException bleEx)
        {
            //The exception will be thrown if the plugin is not initialized
            Debug.Log(bleEx.Message);
            if (b_Loggin)
                Debug.Log("HeartRateScene: got Exception, checking Ble status");

            m_status = "Bluetooth low energy error checking status...";
            AddDebugLog(m_status);
            BluetoothLEPlugin.CheckBLEStatus();
        }
    }

    private void ClearMAC()
    {
        if (m_adresses != null)
        {
            m_adresses.Clear();
        }
    }

    /// <summary>
    /// Handles scan outcomes in three branches. INVALID_DISCOVER empties the device list.
    /// CAN_DISCOVER restarts the delayed scan only when the plugin asks for it. Any other reason
    /// only updates the status, except POWER_OFF, which also asks the plugin to enable Bluetooth.
    /// </summary>
    private void OnDeviceScan(int reason, bool StartScanAgain)
    //Callback of scan start, the scan running after this should be detected with OnDeviceFound and the devices should be added the adress set of HeartRate
    {
        if (b_Loggin)
            Debug.Log("HeartRateScene: got OnDeviceScan-Event with reason: " + (scanReason)reason);

        if (reason == (int)scanReason.INVALID_DISCOVER)
        {
            m_status = "Scan aborted, reason: " + (scanReason)reason + "\nplease check and hit update";
            AddDebugLog(m_status);
            if (m_adresses != null)
            {
                m_adresses.Clear();
            }
        }
        else if (reason == (int)scanReason.CAN_DISCOVER)
        {
            m_status = "Scan possible, scanning...";
            AddDebugLog(m_status);
            if (StartScanAgain)
            {
                //This method is running as Coroutine until the Coroutine is over
                StartCoroutine(StartDelayedScan(0));
            }
        }
        else
        {
            m_status = "Scan impossible, reason: " + (scanReason)reason + "\nPlease check and hit scan again";
            AddDebugLog(m_status);
            if (reason == (int)scanReason.POWER_OFF)
            {
                if (b_Loggin)
                    Debug.Log("HeartRateScene: OnDeviceScan with false, reason 3 (powered off)\ncalling EnableBluetooth");
                BluetoothLEPlugin.EnableBluetooth();
            }
        }
    }

    /// <summary>
    /// Appends every report without checking for duplicates, so a device reported twice is listed
    /// twice. For the animation label it tries the address table first. Since that lookup returns
    /// its input on a miss, an unchanged result means no match, and the name table is tried next;
    /// that one also falls back to the raw name.
    /// </summary>
    private void OnDeviceFound(BleDevice device)
    //HeartRateScene: adding point of HeartRate Object to the heartRate Adress set based on thread of BleEventSubscriber, this has to be copied to another thread/scriptbefore being able to call HeartRate.Connect()
    {
        if (b_Loggin)
            Debug.Log("HeartRateScene: DevicefoundEvent received, adding Adress");

        m_status = "Found Device(s)\nplease hit connect";
        AddDebugLog(m_status);
        m_adresses.Add(device);

        if (connectAnim != null)
        {
            string uniqid = LookupBTDeviceAliasAddress(device.Adress);
            if (uniqid == device.Adress)
            {
                uniqid = LookupBTDeviceAlias(device.Name);
            }
            connectAnim.AddDevice(device.Adress, uniqid);
        }

    }

    /// <summary>
    /// Only subscribes to ReadyForSync; the connection is treated as usable only after that later
    /// event arrives.
    /// </summary>
    private void OnDeviceConnected(BleDevice device)
    //Callback for connect command, we are not sure if we are already done with necessary prerequisites, therefore we subscribe for ReadyForSync signal and check there.
    {
        BluetoothLEPlugin.BleReadyForSyncEvent += OnReadyForSync;

        if (b_Loggin)
            Debug.Log("HeartRateScene: Device successfully connected and ReadyForSyncEvent subscribed");
    }
    /// <summary>
    /// Marks the state connected, drops the connect handler and attaches the data handler exactly
    /// once. Sync runs only when the device's runtime type is exactly HeartRate, because Type
    /// equality does not match subclasses. StartGame is still called in every case, so the next
    /// scene loads whether or not a sync happened.
    /// </summary>
    private void OnReadyForSync(BleDevice device)
    //Callback for connected device, under construction, this should act identical to OnConnectedEvent:
    //   prerequisites for sync are OnConectedEvent's signal AND ReadyForSync 's signal
    {
        m_state = MenuState.CONNECTED;

        BluetoothLEPlugin.BleDeviceConnectEvent -= OnDeviceConnected;

        if (b_Loggin)
            Debug.Log("HeartRateScene: BleDeviceConnectEvent unsubscribed");

        HeartRate.OnHRMDataReceived -= On_DataReceived;
        HeartRate.OnHRMDataReceived += On_DataReceived;

        if (b_Loggin)
            Debug.Log("HeartRateScene: OnHRMDataReceived un-/resubscribed");

        #region syncing
        if (device.GetType().Equals(typeof(HeartRate)))
        {
            m_heartrate = (HeartRate)device;
            m_heartrate.Sync(b_Loggin);
        }
        #endregion syncing

        m_status = "syncing...";
        AddDebugLog(m_status);

        if (b_Loggin)
            Debug.Log("HeartRateScene: Device successfully connected, syncing");

        if (connectAnim != null)
        {
            connectAnim.ConnectDevice(device.Adress, null);
        }

        StartGame();
    }

    /// <summary>
    /// Keeps the current device in tmp before clearing it so the animation can still be told which
    /// address dropped. On a complete disconnect the found-device handler is re-attached once so a
    /// new scan can report devices; on any other reason the list is emptied. Both paths return to
    /// START, and onDisconnected fires in every case.
    /// </summary>
    private void OnDeviceDisconnected(int reason, BleDevice d)
    //Callback of Disconnecting a device, if it is succesful, we see reason=0 I am not sure if we need to stop the stopwatch here or in menu.
    //Is this the place to set the state back to no device connected so we can search for new devices?
    {
        BleDevice tmp = m_currentDevice;

        BluetoothLEPlugin.BleReadyForSyncEvent -= OnReadyForSync;
        m_currentDevice = null;

        if (b_Loggin)
            Debug.Log("HeartRateScene: got OnDeviceDisconnected with reason: " + (disconnectReason)reason + "(" + reason + ")\nBleReadyForSyncEvent unsubscribed");

        if (reason == (int)disconnectReason.DISCONNECT_COMPLETE)
        {
            m_status = "Disconnected\nFor new Measurement\npress Update";
            AddDebugLog(m_status);
            BluetoothLEPlugin.BleDeviceFoundEvent -= OnDeviceFound;
            BluetoothLEPlugin.BleDeviceFoundEvent += OnDeviceFound;

            if (b_Loggin)
                Debug.Log("HeartRateScene: BleDeviceFoundEvent un-/resubscribed");

            m_state = MenuState.START;

        }
        else
        {
            m_status = "Got Disconnected-Event for:\n" + d.Adress + "\nreason: " + (disconnectReason)reason + "\nplease check and hit update";
            AddDebugLog(m_status);
            ClearMAC();
            m_state = MenuState.START;
        }

        if (onDisconnected != null)
        {
            onDisconnected();
        }

        if (connectAnim != null && tmp != null)
        {
            connectAnim.DisconnectDevice(tmp.Adress);
        }
    }

    private void ControlPointFeatured()
    {
        if (b_Loggin)
            Debug.Log("HeartRateScene: got ControlPointFeatured");
    }

    /// <summary>
    /// Relies on m_heartrate having been set by OnReadyForSync. rrInterval[0] holds the count and
    /// entries 1..count hold the values; for [2, 800, 820] the loop runs twice. The algorithm runs
    /// only while the check flag is false; otherwise logging reuses the previous algoScore.
    /// </summary>
    private void On_DataReceived()
    //Callback of recieved data from heartrate
    {
        if (algoRun == null)
        {
            algoRun = HRAlgorithm.GetInstance();
        }
        m_status = "SampleScene: Data handled, displaying data";
        AddDebugLog(m_status);

        m_status = "Connected and syncing\nTo stop press Disconnect";
        AddDebugLog(m_status);

        HeartRate_Measurement hrmtemp = m_heartrate.GetHeartRateMeasurement();

        if (hrmtemp.rrInterval[0] != 0)
        {
            for (int i = 0; i < hrmtemp.rrInterval[0]; i++)
            {
                if (!CachedDataLogging.GetCheckHRVFlag())
                {
                    normalisedScore = System.Convert.ToDouble(hrmtemp.rrInterval[i + 1]);
                    algoScore = algoRun.RunAlgorithmLive(normalisedScore);
                }

                CachedDataLogging.S_PingHeartBeat(System.Convert.ToDouble(hrmtemp.rrInterval[i + 1]), algoScore, algoRun.lastRawMetric);
                HeartRateBreathingCalculator.ReadHeartRateInterval((uint)System.Convert.ToDouble(hrmtemp.rrInterval[i + 1]));

            }

            readingBuffer2 = 2;
        }
        else
        {
            readingBuffer2--;

            if (readingBuffer2 < 0)
            {
                CachedDataLogging.ResetRRTimeElapsed();
            }
        }

        // Results go to the static instance. For 800 and 820 each value is passed to rrDelegate,
        // and latestRR becomes 1620 / 2 = 810. The pulse rate is copied even when a packet has no
        // RR values.
        if (hrvr != null)
        {
            if (hrvr.rrDelegate != null && hrmtemp.rrInterval[0] != 0)
            {
                int count = 0;
                double tot = 0.0f;

                for (int i = 0; i < hrmtemp.rrInterval[0]; i++)
                {
                    double temp = System.Convert.ToDouble(hrmtemp.rrInterval[i + 1]);
                    tot += temp;
                    count++;
                    if (hrvr.rrDelegate != null)
                    {
                        hrvr.rrDelegate(temp);
                    }
                }
                if (count <= 0)
                {
                    count = 1;
                }
                hrvr.latestRR = (float)tot / (float)(count);
            }

            hrvr.pulseRate = hrmtemp.pulsrate;
        }
    }

    /// <summary>
    /// Records the target device and stops listening for scan results before connecting. It
    /// re-attaches exactly one connect handler, calls Connect, then empties the list and installs
    /// the idle step so Update does nothing further.
    /// </summary>
    public void ConnectDevice(BleDevice device)
    //Connect button hit, some complicated biting around to get the correct heartrate connecting.
    //First H7 should be connected correct, but we will need more H7-specific magic to connect multiple H7 at once.
    {
        m_currentDevice = device;

        if (b_Loggin)
            Debug.Log("HeartRateScene: Connect-Button hit");

        //Since we did not stop scanning, we have to unsubscribe again although we would not scan for device at this point again
        BluetoothLEPlugin.BleDeviceFoundEvent -= OnDeviceFound;

        if (b_Loggin)
            Debug.Log("HeartRateScene: BleDeviceFoundEvent unsubscribed");

        m_status = "connecting...";
        AddDebugLog(m_status);

        //Unsubscribing and subscribing again because we did not unscubscribe at all until now.
        BluetoothLEPlugin.BleDeviceConnectEvent -= OnDeviceConnected;
        BluetoothLEPlugin.BleDeviceConnectEvent += OnDeviceConnected;

        if (b_Loggin)
            Debug.Log("HeartRateScene: BleDeviceConnectEvent un-/resubscribed");


        device.Connect();

        if (m_adresses != null)
        {
            m_adresses.Clear();
        }

        if (connectAnim != null)
        {
            connectAnim.TryConnectDevice(device.Adress);
        }

        updateDelegate = UpdateWaitDeviceConnect;
    }

    /// <summary>
    /// Clears the global fake flag so the next scene uses real sensor data, then loads the login
    /// scene.
    /// </summary>
    protected void StartGame()
    {
        GlobalConsts.fakeHrvr = false;
        SceneLoader.LoadScene(nextScene, true, 0);
        AddDebugLog("Load next scene LoginScreen_Portrait");
    }

    /// <summary>
    /// Hides the menu and sets the global fake flag. It then loads the offline check scene when
    /// offline mode is on, and the login scene otherwise.
    /// </summary>
    protected void StartGameFake()
    {
        showMenu = false;
        GlobalConsts.fakeHrvr = true;
        if (!GlobalConsts.offlineMode)
        {
            SceneLoader.LoadScene(nextScene, true, 0);
        }
        else
        {
            SceneLoader.LoadScene(offlineModeScene, true, 0);
        }

    }

    /// <summary>
    /// Matches the exact, case-sensitive address string against a fixed table of labels. Any other
    /// input is returned unchanged, which is how OnDeviceFound detects a miss.
    /// </summary>
    public static string LookupBTDeviceAliasAddress(string uuid)
    {
        string EC = "Ear clip ";
        switch (uuid)
        {
            case "68:9E:19:10:FC:00":
                return "TEST_EARCLIP";
            case "20:91:48:B5:8F:12":
                return EC + "1";
            case "68:9E:19:11:B2:FB":
                return EC + "2";
            case "20:91:48:B5:8F:49":
                return EC + "3";
            case "68:9E:19:10:F8:78":
                return EC + "4";
            case "68:9E:19:11:05:11":
                return EC + "5";
            case "68:9E:19:10:F8:16":
                return EC + "6";
            case "20:91:48:B5:94:62":
                return EC + "7";
            case "68:9E:19:11:08:12":
                return EC + "8";
            case "68:9E:19:10:F8:4B":
                return EC + "9";
            case "20:91:48:B5:B0:1C":
                return EC + "10";
            case "20:91:48:B5:7A:FE":
                return EC + "11";
            case "68:9E:19:10:FC:4D":
                return EC + "12";
            case "68:9E:19:10:F3:3A":
                return EC + "13";
            case "20:91:48:B5:87:20":
                return EC + "14";
            case "68:9E:19:10:FC:66":
                return EC + "15";
            case "68:9E:19:11:B2:B3":
                return EC + "16";
            case "20:91:48:B5:82:6A":
                return EC + "17";
            case "68:9E:19:10:F3:5A":
                return EC + "18";
            case "68:9E:19:10:F8:46":
                return EC + "19";
            case "20:91:48:B5:82:59":
                return EC + "20";
            case "20:91:48:B5:82:68":
                return EC + "21";
            case "20:91:48:B5:8B:37":
                return EC + "22";
            case "20:91:48:B5:B5:ED":
                return EC + "23";
            case "20:91:48:B5:87:62":
                return EC + "24";
            case "68:9E:19:10:F8:66":
                return EC + "25";
            case "20:91:48:B5:B0:75":
                return EC + "26";
            case "68:9E:19:10:FC:42":
                return EC + "27";
            case "68:9E:19:11:B7:14":
                return EC + "28";
            case "68:9E:19:10:F8:02":
                return EC + "29";
            case "20:91:48:B5:8F:26":
                return EC + "30";
        }
        return uuid;
    }

    /// <summary>
    /// Matches the exact advertised name against a fixed table of labels. An unknown name is
    /// returned unchanged, so the animation shows the raw device name.
    /// </summary>
    public static string LookupBTDeviceAlias(string name)
    {
        string BC = "Chest strap ";

        switch (name)
        {
            case "Polar H7 69E46816":   return BC + "1";
            case "Polar H7 69AFE71C":   return BC + "2";
            case "Polar H7 682EF412":   return BC + "3";
            case "Polar H7 69DD0618":   return BC + "4";
            case "Polar H7 63701111":   return BC + "5";
            case "Polar H7 69DE7A12":   return BC + "6";
            case "Polar H7 69E37818":   return BC + "7";
            case "Polar H7 69DE4D1C":   return BC + "8";
            case "Polar H7 6D431115":   return BC + "9";
            case "Polar H7 68320D15":   return BC + "10";
            case "Polar H7 6D42691B":   return BC + "11";
            case "Polar H7 6D380215":   return BC + "12";
            case "Polar H7 <13 is missing>":
                                        return BC + "13";
            case "Polar H7 6D38FA1A":   return BC + "14";
            case "Polar H7 69DE771F":   return BC + "15";
            case "Polar H7 8C24A01F":   return BC + "16";
            case "Polar H7 8C29E616":   return BC + "17";
            case "Polar H7 8C295C11":   return BC + "18";
            case "Polar H7 8C29121B":   return BC + "19";
            case "Polar H7 8C295B10":   return BC + "20";
            case "Polar H7 8C255C1D":   return BC + "21";
            case "Polar H7 8C1D8918":   return BC + "22";
            case "Polar H7 8C295D12":   return BC + "23";
            case "Polar H7 8C295F14":   return BC + "24";
            case "Polar H7 8C1D8A19":   return BC + "25";
            case "Polar H7 8C255213":   return BC + "26";
            case "Polar H7 8C1D8514":   return BC + "27";
            case "Polar H7 8C1D801F":   return BC + "28";
            case "Polar H7 8C1E0119":   return BC + "29";
            case "Polar H7 8C293E1D":   return BC + "30";
            case "Polar H7 8C299D1E":   return BC + "31";
            case "Polar H7 8C24BD1F":   return BC + "32";
            case "Polar H7 8C263E1A":   return BC + "33";
            case "Polar H7 8C1DF81C":   return BC + "34";
            case "Polar H7 8C1D8110":   return BC + "35";
            case "Polar H7 8C293716":   return BC + "36";
            case "Polar H7 8C249F1B":   return BC + "37";
            case "Polar H7 8C2AD412":   return BC + "38";
            case "Polar H7 8C265B1D":   return BC + "39";
            case "Polar H7 8C2B071F":   return BC + "40";
            case "Polar H7 8C2B5A11":   return BC + "41";
            case "Polar H7 90FD0810":   return BC + "42";
            case "Polar H7 91246712":   return BC + "43";
            case "Polar H7 9114AE12":   return BC + "44";
            case "Polar H7 9114141D":   return BC + "45";
            case "Polar H7 91154B1E":   return BC + "46";
            case "Polar H7 91247D1B":   return BC + "47";
            case "Polar H7 910F5613":   return BC + "48";
            case "Polar H7 90FA651C":   return BC + "49";
            case "Polar H7 91149415":   return BC + "50";
            case "Polar H7 90FC9012":   return BC + "51";
            case "Polar H7 91130B10":   return BC + "52";
            case "Polar H7 9114041A":   return BC + "53";
            case "Polar H7 90FB1C15":   return BC + "54";
            case "Polar H7 91249115":   return BC + "55";
            case "Polar H7 90FB561B":   return BC + "56";
            case "Polar H7 90FA5D11":   return BC + "57";
            case "Polar H7 91220B12":   return BC + "58";
            case "Polar H7 91249014":   return BC + "59";
            case "Polar H7 8FBFA911":   return BC + "60";
            case "Polar H7 91223A1A":   return BC + "61";
            case "Polar H7 90F8EB18":   return BC + "62";
            case "Polar H7 91232D1B":   return BC + "63";
            case "Polar H7 91113C18":   return BC + "64";
            case "Polar H7 91153212":   return BC + "65";
            case "Polar H7 7703F12":    return BC + "66";
            case "Polar H7 976FC31D":   return BC + "67";
            case "Polar H7 976EFC1E":   return BC + "68";
        }
        return name;
    }
}
