/*
 * Drives a Bluetooth low energy heart-rate sensor through an on-screen menu. It scans, lists the
 * devices found under readable aliases, connects, and then turns each received measurement into RR
 * intervals, a pulse rate and a live score. The menu moves from START to SCANNING on Update, back
 * to START when a device is picked, to CONNECTED once the plugin reports the device ready for
 * sync, and back to START on disconnect. Plugin events chain these steps: each handler attaches
 * the next one and detaches the one before it. A static reference to the newest instance lets the
 * getters and the data handler share RR, pulse and delegate state.
 */
using HR;
using System;
using System.Collections;
using System.Collections.Generic;
using System.Security.Cryptography;
using UnityEngine;

using Random = UnityEngine.Random;

public class CotSHRMConnector2 : MonoBehaviour {
    protected const string nextScene = "LoginScreen_Portrait";
    protected const string offlineModeScene = "OnboardingOfflineCheck";

    /// <summary>
    /// Set in Awake to the newest instance. OnDestroy clears it only while it still points at this
    /// one, so destroying an older instance leaves a newer one in place. Most getters read through
    /// this reference rather than through this.
    /// </summary>
    protected static CotSHRMConnector2 hrvr;

    public delegate void DelegateDouble(double val);
    public delegate void DelegateVoid();
    /// <summary>
    /// Only START, SCANNING and CONNECTED are ever assigned or drawn. For any other value OnGUI
    /// draws just the status line.
    /// </summary>
    public enum MenuState
    {
        START,
        SCANNING,
        CONNECTED,
        BINDING,
        DISCONNECTING
    }

    private MenuState m_state;
    /// <summary>
    /// Devices reported during the current scan, in arrival order. OnGUI builds its list from it,
    /// and it is emptied on connect, on an aborted scan, on a menu disconnect and on any disconnect
    /// other than reason 8.
    /// </summary>
    private List<BleDevice> m_adresses = new List<BleDevice>();
    private Vector2 scrollPosition = Vector2.zero;
   
    public HeartRate m_heartrate;

    public GUISkin m_skin;
    private bool b_Loggin = true;
    private string m_status = string.Empty;
    /// <summary>
    /// Device chosen for connection. MenuConnect sets it; Update, a rescan and every disconnect
    /// path clear it.
    /// </summary>
    private BleDevice m_currentDevice;
    private bool b_ControlPointFeatured;
    private uint m_currentrate = 1;

    public DelegateVoid onDisconnected;

    private float m_tickrate = 1f;
    private bool m_shouldtick = false;

    private int m_lastused = 0;
    public HRAlgorithm algoRun;
    /// <summary>
    /// Holds the raw RR value last passed to RunAlgorithmLive, not a scaled one; GetNormalisedScore
    /// returns it as is.
    /// </summary>
    private double normalisedScore;
    private double algoScore;

    public uint pulseRate;

    public bool showMenu = false;
    public bool fakeHRVMode = false;
    /// <summary>
    /// Called once per RR interval of each measurement, on the shared instance. AddRRDelegate
    /// attaches handlers there.
    /// </summary>
    public DelegateDouble rrDelegate;

    /// <summary>
    /// Mean of the RR intervals in the latest measurement that carried any while an rrDelegate was
    /// attached. Otherwise it keeps its previous value.
    /// </summary>
    public float latestRR = 0f;

    public bool hideOnConnected = false;

    public GameObject animPrefab;
    /// <summary>
    /// Optional. When set, it is told of each device's found, trying, connected and disconnected
    /// steps, keyed by address.
    /// </summary>
    public CotSHRMConnectAnim connectAnim;

    public string GetStatusStr()
    {
        return m_status;
    }

    public MenuState GetState()
    {
        return m_state;
    }

    /// <summary>
    /// Returns the RR value last fed to the algorithm, read from this instance rather than from the
    /// shared one.
    /// </summary>
    public double GetNormalisedScore()
    {
        return normalisedScore;
    }

    public void AddRRDelegate(DelegateDouble del)
    {
        if(hrvr!=null)
        {
            hrvr.rrDelegate += del;
        }
    }

    /// <summary>
    /// Reads fake mode from the shared instance but the real score from this one. With no shared
    /// instance it falls through to algoScore.
    /// </summary>
    public float GetHRVScore()
    {
        if (hrvr != null && hrvr.fakeHRVMode)
        {
            return hrvr.fakeHRV;
        }
        return (float)algoScore;
    }

    public float GetRR()
    {
        if (hrvr != null)
        {
            return hrvr.latestRR;
        }
        return 0f;
    }

    /// <summary>
    /// The pulse rate is stored unsigned, so it is cast here. Returns 0 when no instance is awake.
    /// </summary>
    public int GetPulseRate()
    {
        if(hrvr!=null)
        {
            return (int)hrvr.pulseRate;
        }
        else
        {
            return 0;
        }
    }

    /// <summary>
    /// Pausing goes through the global flag. HideMenu clears only showMenu and leaves that flag as
    /// it is.
    /// </summary>
    public void ShowMenu(bool pausegame = true)
    {
        showMenu = true;
        if(pausegame)
        {
            GlobalConsts.gamePause = true;
        }
    }

    public void HideMenu()
    {
        showMenu = false;
    }

    void OnDestroy()
    {
        if(hrvr==this)
        {
            hrvr = null;
        }
    }

    /// <summary>
    /// Runs before Start, so hrvr is set before any getter or plugin event reads it. Fake mode is
    /// copied once from the global flag, which StartGame and StartGameFake write before loading the
    /// next scene.
    /// </summary>
    void Awake()
    {
        hrvr = this;
        fakeHRVMode = GlobalConsts.fakeHrvr;
    }

    /// <summary>
    /// These three plugin events are subscribed once here. The found, connect, ready-for-sync and
    /// measurement handlers are instead attached and detached as a connection proceeds.
    /// </summary>
    void Start()
    {
        algoRun = HRAlgorithm.GetInstance();
        BluetoothLEPlugin.HRControlPointFeatureEvent += ControlPointFeatured;
        if (b_Loggin)
            Debug.Log("HeartRateScene: HRControlPointFeatureEvent subscribed");

        BluetoothLEPlugin.BleDeviceScanEvent += OnDeviceScan;
        if (b_Loggin)
            Debug.Log("HeartRateScene: BleDeviceScanEvent subscribed");

        BluetoothLEPlugin.BleDeviceDisconnectEvent += OnDeviceDisconnected;
        if (b_Loggin)
            Debug.Log("HeartRateScene: BleDeviceDisconnectEvent subscribed");

        m_status = "please hit update";
    }

    void OnGUI()
    {
        // The scroll position is kept in a field, so the list stays scrolled between frames.
        GUI.skin = m_skin;
        // GetStyle hands back the skin's own style object, so setting the font size here also
        // changes the device labels drawn with Label_left further down.
        GUIStyle mainstyle = GUI.skin.GetStyle("Label_left");
        mainstyle.fontSize = 31;
        // Measures the status text wrapped to the screen width minus 20 so the label can be pinned
        // to the bottom edge at its full height.
        float hstatus = m_skin.GetStyle("Label").CalcHeight(new GUIContent(m_status), Screen.width-20);
        GUI.Label(new Rect(10, Screen.height-hstatus, Screen.width-20, hstatus), m_status);

        switch (m_state)
        {
            case MenuState.START:
                {
                    // The button is padded 20 pixels each way and centred on a quarter of the
                    // screen width; CONNECTED reuses this layout for Disconnect.
                    Vector2 buttonupdate = m_skin.GetStyle("Button").CalcSize(new GUIContent("Update"));
                    if (GUI.Button(new Rect(Screen.width / 4 - buttonupdate.x / 2 - 10, 10, buttonupdate.x + 20, buttonupdate.y + 20), "Update"))
                        UpdateButtonAction();

                    break;
                }
            case MenuState.SCANNING:
                {
                    Vector2 buttonupdate = m_skin.GetStyle("Button").CalcSize(new GUIContent("Update"));
                    if (GUI.Button(new Rect(Screen.width / 4 - buttonupdate.x / 2 - 10, 10, buttonupdate.x + 20, buttonupdate.y + 20), "Update"))
                    {
                        // Drops any chosen device before rescanning, so the check after the list
                        // does not connect it.
                        m_currentDevice = null;
                        UpdateButtonAction();
                    }

                    // The view starts below the button plus a 50-pixel gap and stops 50 pixels
                    // above the status line. For example, with a button height of 40, a status
                    // height of 30 and a screen height of 1000, it starts at 120 and is 800 tall.
                    // The content is 110 pixels per device here, so 8 devices give 880.
                    scrollPosition = GUI.BeginScrollView(new Rect(10, 10 + buttonupdate.y + 20 + 50, Screen.width - 20, Screen.height - (10 + buttonupdate.y + 20 + 50 + hstatus + 50)),
                        scrollPosition,
                        new Rect(0, 0, Screen.width - 20, m_adresses.Count * (70 + buttonupdate.y))
                    );

                    float offset = 0f;
                    // When the content is at least as tall as the view (880 against 800 in that
                    // example), the Connect buttons and label widths shift 110 pixels left.
                    if (m_adresses.Count * (70 + buttonupdate.y) >= Screen.height - (10 + buttonupdate.y + 20 + 50 + hstatus + 50))
                        offset = 110;

                    int i = 0;
                    // From here on, rows are sized by the Connect button rather than the Update
                    // button.
                    buttonupdate = m_skin.GetStyle("Button").CalcSize(new GUIContent("Connect"));
                    foreach (BleDevice kv in m_adresses)
                    {
                        // Label height for one line of text at a width of 300, used to centre each
                        // name on its row.
                        hstatus = m_skin.GetStyle("Label").CalcHeight(new GUIContent("DDD"), 300);
                        
                        // Tries the name alias first. When that returns the name unchanged, it
                        // tries the address alias, which returns the address itself if that is
                        // unknown too.
                        string lname = LookupBTDeviceAlias(kv.Name);
                        if(lname==kv.Name)
                        {
                            lname = LookupBTDeviceAliasAddress(kv.Adress);
                        }

                        // The label is centred vertically on its row's button, and rows are spaced
                        // by the button height plus 70. For example, a Connect height of 40 and a
                        // label height of 30 give a label offset of 15, with rows at 0, 110 and
                        // 220.
                        GUI.Label(new Rect(0, (buttonupdate.y + 20 - hstatus) / 2 + i * (buttonupdate.y + 20 + 50), Screen.width - (20 + offset) - buttonupdate.x - 70, hstatus),
                                        lname, m_skin.FindStyle("Label_left")
                            );
                        // MenuConnect ends in ConnectDevice, which clears m_adresses. The break
                        // stops the foreach before it would move on through a changed list, which
                        // throws.
                        if (GUI.Button(new Rect(Screen.width - (20 + offset) - (buttonupdate.x + 20), i * (buttonupdate.y + 20 + 50), buttonupdate.x + 20, buttonupdate.y + 20), "Connect"))
                        {
                            MenuConnect(kv);
                            break;
                        }
                        i++;
                    }
                    GUI.EndScrollView();

                    // MenuConnect switches the state to START, so a device picked in this frame is
                    // not connected a second time here.
                    if (m_currentDevice != null && m_state == MenuState.SCANNING)
                    {
                        ConnectDevice(m_currentDevice);
                    }
                    break;
                }
            case MenuState.CONNECTED:
                {
                    Vector2 buttonrdisc = m_skin.GetStyle("Button").CalcSize(new GUIContent("Disconnect"));
                    if (GUI.Button(new Rect(Screen.width / 4 - buttonrdisc.x / 2 - 10, 10, buttonrdisc.x + 20, buttonrdisc.y + 20), "Disconnect"))
                        MenuDisconnect();
                    // StartGame loads a scene only when the current level is 0 or 1, so elsewhere
                    // Play just hides the menu and clears fake mode.
                    if (GUI.Button(new Rect((3*Screen.width / 4) - buttonrdisc.x / 2 - 10, 10, buttonrdisc.x + 20, buttonrdisc.y + 20), "Play"))
                        StartGame();

                    break;
                }
        }
    }

    /// <summary>
    /// Maps known hardware address strings to labels. A null or unknown address is returned
    /// unchanged, and callers compare the result with the input to tell a miss.
    /// </summary>
    protected string LookupBTDeviceAliasAddress(string uuid)
    {
        string ear = "Ear clip ";

        if (uuid != null)
        {
            switch(uuid)
            {
                case "68:9E:19:10:FC:00":
                    return "TEST_EARCLIP";
                case "20:91:48:B5:8F:12":
                    return ear + "1";
                case "68:9E:19:11:B2:FB":
                    return ear + "2";
                case "20:91:48:B5:8F:49":
                    return ear + "3";
                case "68:9E:19:10:F8:78":
                    return ear + "4";
                case "68:9E:19:11:05:11":
                    return ear + "5";
                case "68:9E:19:10:F8:16":
                    return ear + "6";
                case "20:91:48:B5:94:62":
                    return ear + "7";
                case "68:9E:19:11:08:12":
                    return ear + "8";
                case "68:9E:19:10:F8:4B":
                    return ear + "9";
                case "20:91:48:B5:B0:1C":
                    return ear + "10";
                case "20:91:48:B5:7A:FE":
                    return ear + "11";
                case "68:9E:19:10:FC:4D":
                    return ear + "12";
                case "68:9E:19:10:F3:3A":
                    return ear + "13";
                case "20:91:48:B5:87:20":
                    return ear + "14";
                case "68:9E:19:10:FC:66":
                    return ear + "15";
                case "68:9E:19:11:B2:B3":
                    return ear + "16";
                case "20:91:48:B5:82:6A":
                    return ear + "17";
                case "68:9E:19:10:F3:5A":
                    return ear + "18";
                case "68:9E:19:10:F8:46":
                    return ear + "19";
                case "20:91:48:B5:82:59":
                    return ear + "20";
                case "20:91:48:B5:82:68":
                    return ear + "21";
                case "20:91:48:B5:8B:37":
                    return ear + "22";
                case "20:91:48:B5:B5:ED":
                    return ear + "23";
                case "20:91:48:B5:87:62":
                    return ear + "24";
                case "68:9E:19:10:F8:66":
                    return ear + "25";
                case "20:91:48:B5:B0:75":
                    return ear + "26";
                case "68:9E:19:10:FC:42":
                    return ear + "27";
                case "68:9E:19:11:B7:14":
                    return ear + "28";
                case "68:9E:19:10:F8:02":
                    return ear + "29";
                case "20:91:48:B5:8F:26":
                    return ear + "30";
            }
        }

        // Unmatched input, null included, comes back as given.
        return uuid;
    }

    /// <summary>
    /// Same contract as the address lookup, keyed on the advertised device name. A null name
    /// returns null, which OnGUI treats as a miss because null equals null.
    /// </summary>
    protected string LookupBTDeviceAlias(string name)
    {
        if (name != null)
        {
            string chest = "Chest strap ";
            switch (name)
            {
                case "Polar H7 69E46816":
                    {
                        return chest + "1";
                    }
                case "Polar H7 69AFE71C":
                    {
                        return chest + "2";
                    }
                case "Polar H7 682EF412":
                    {
                        return chest + "3";
                    }
                case "Polar H7 69DD0618":
                    {
                        return chest + "4";
                    }
                case "Polar H7 63701111":
                    {
                        return chest + "5";
                    }
                case "Polar H7 69DE7A12":
                    {
                        return chest + "6";
                    }
                case "Polar H7 69E37818":
                    {
                        return chest + "7";
                    }
                case "Polar H7 69DE4D1C":
                    {
                        return chest + "8";
                    }
                case "Polar H7 6D431115":
                    {
                        return chest + "9";
                    }
                case "Polar H7 68320D15":
                    {
                        return chest + "10";
                    }
                case "Polar H7 6D42691B":
                    {
                        return chest + "11";
                    }
                case "Polar H7 6D380215":
                    {
                        return chest + "12";
                    }
                case "Polar H7 <13 is missing>":
                    {
                        return chest + "13";
                    }
                case "Polar H7 6D38FA1A":
                    {
                        return chest + "14";
                    }
                case "Polar H7 69DE771F":
                    {
                        return chest + "15";
                    }
                case "Polar H7 8C24A01F":
                    {
                        return chest + "16";
                    }
                case "Polar H7 8C29E616":
                    {
                        return chest + "17";
                    }
                case "Polar H7 8C295C11":
                    {
                        return chest + "18";
                    }
                case "Polar H7 8C29121B":
                    {
                        return chest + "19";
                    }
                case "Polar H7 8C295B10":
                    {
                        return chest + "20";
                    }
                case "Polar H7 8C255C1D":
                    {
                        return chest + "21";
                    }
                case "Polar H7 8C1D8918":
                    {
                        return chest + "22";
                    }
                case "Polar H7 8C295D12":
                    {
                        return chest + "23";
                    }
                case "Polar H7 8C295F14":
                    {
                        return chest + "24";
                    }
                case "Polar H7 8C1D8A19":
                    {
                        return chest + "25";
                    }
                case "Polar H7 8C255213":
                    {
                        return chest + "26";
                    }
                case "Polar H7 8C1D8514":
                    {
                        return chest + "27";
                    }
                case "Polar H7 8C1D801F":
                    {
                        return chest + "28";
                    }
                case "Polar H7 8C1E0119":
                    {
                        return chest + "29";
                    }
                case "Polar H7 8C293E1D":
                    {
                        return chest + "30";
                    }
                case "Polar H7 8C299D1E":
                    {
                        return chest + "31";
                    }
                case "Polar H7 8C24BD1F":
                    {
                        return chest + "32";
                    }
                case "Polar H7 8C263E1A":
                    {
                        return chest + "33";
                    }
                case "Polar H7 8C1DF81C":
                    {
                        return chest + "34";
                    }
                case "Polar H7 8C1D8110":
                    {
                        return chest + "35";
                    }
                case "Polar H7 8C293716":
                    {
                        return chest + "36";
                    }
                case "Polar H7 8C249F1B":
                    {
                        return chest + "37";
                    }
                case "Polar H7 8C2AD412":
                    {
                        return chest + "38";
                    }
                case "Polar H7 8C265B1D":
                    {
                        return chest + "39";
                    }
                case "Polar H7 8C2B071F":
                    {
                        return chest + "40";
                    }
                case "Polar H7 8C2B5A11":
                    {
                        return chest + "41";
                    }
                case "Polar H7 90FD0810":
                    {
                        return chest + "42";
                    }
                case "Polar H7 91246712":
                    {
                        return chest + "43";
                    }
                case "Polar H7 9114AE12":
                    {
                        return chest + "44";
                    }
                case "Polar H7 9114141D":
                    {
                        return chest + "45";
                    }
                case "Polar H7 91154B1E":
                    {
                        return chest + "46";
                    }
                case "Polar H7 91247D1B":
                    {
                        return chest + "47";
                    }
                case "Polar H7 910F5613":
                    {
                        return chest + "48";
                    }
                case "Polar H7 90FA651C":
                    {
                        return chest + "49";
                    }
                case "Polar H7 91149415":
                    {
                        return chest + "50";
                    }
                case "Polar H7 90FC9012":
                    {
                        return chest + "51";
                    }
                case "Polar H7 91130B10":
                    {
                        return chest + "52";
                    }
                case "Polar H7 9114041A":
                    {
                        return chest + "53";
                    }
                case "Polar H7 90FB1C15":
                    {
                        return chest + "54";
                    }
                case "Polar H7 91249115":
                    {
                        return chest + "55";
                    }
                case "Polar H7 90FB561B":
                    {
                        return chest + "56";
                    }
                case "Polar H7 90FA5D11":
                    {
                        return chest + "57";
                    }
                case "Polar H7 91220B12":
                    {
                        return chest + "58";
                    }
                case "Polar H7 91249014":
                    {
                        return chest + "59";
                    }
                case "Polar H7 8FBFA911":
                    {
                        return chest + "60";
                    }
                case "Polar H7 91223A1A":
                    {
                        return chest + "61";
                    }
                case "Polar H7 90F8EB18":
                    {
                        return chest + "62";
                    }
                case "Polar H7 91232D1B":
                    {
                        return chest + "63";
                    }
                case "Polar H7 91113C18":
                    {
                        return chest + "64";
                    }
                case "Polar H7 91153212":
                    {
                        return chest + "65";
                    }
                case "Polar H7 7703F12":
                    {
                        return chest + "66";
                    }
                case "Polar H7 976FC31D":
                    {
                        return chest + "67";
                    }
                case "Polar H7 976EFC1E":
                    {
                        return chest + "68";
                    }
            }
        }

        // Unmatched names, null included, come back unchanged.
        return name;
    }

    /// <summary>
    /// Setting START before connecting stops OnGUI drawing the list and keeps its post-list check
    /// from calling ConnectDevice again.
    /// </summary>
    protected void MenuConnect(BleDevice kv)
    {
        m_currentDevice = kv;
        m_state = MenuState.START;
        ConnectDevice(m_currentDevice);
    }

    /// <summary>
    /// Keeps the device so the animation can still be told which address went away.
    /// </summary>
    protected void MenuDisconnect()
    {
        BleDevice storeCurrentDevice = m_currentDevice;

        m_currentDevice = null;
        ClearMAC();

        // With a HeartRate device the state change is left to the plugin's disconnect event.
        // Without one, the handler is called directly with reason 8, the same path as a requested
        // disconnect, so the menu still returns to START.
        if (m_heartrate != null)
        {
            m_heartrate.Reset();
            m_status = "disconnecting HeartRate";
            m_heartrate.Disconnect();
        }
        else
        {
            OnDeviceDisconnected(8, null);
        }

        if(connectAnim!=null)
        {
            connectAnim.DisconnectDevice(storeCurrentDevice.Adress);
        }
    }

    /// <summary>
    /// Each press initialises the plugin again, restarts scanning and forgets any chosen device.
    /// Results come back through OnDeviceScan and OnDeviceFound.
    /// </summary>
    public void UpdateButtonAction()
    {
        if (b_Loggin)
            Debug.Log("HeartRateScene: Update-Button hit");

        m_state = MenuState.SCANNING;
        m_currentDevice = null;

        BluetoothLEPlugin.Initialize(b_Loggin);
        m_status = "checking Bluetooth low energy";

        StartCoroutine(StartDelayedScan(0));
    }

    /// <summary>
    /// A plugin exception thrown while subscribing or starting the scan leads to a status check
    /// instead. That check reports back through OnDeviceScan.
    /// </summary>
    private IEnumerator StartDelayedScan(float seconds)
    {
        yield return new WaitForSeconds(seconds);
        try
        {
            m_status = "searching for Devices...";
            if (b_Loggin)
                Debug.Log("HeartRateScene: calling ScanForDevices");
            // Removing before adding keeps exactly one subscription, however many times a scan is
            // started. Otherwise each device would be reported once per earlier scan.
            BluetoothLEPlugin.BleDeviceFoundEvent -= OnDeviceFound;
            BluetoothLEPlugin.BleDeviceFoundEvent += OnDeviceFound;
            if (b_Loggin)
                Debug.Log("HeartRateScene: BleDeviceFoundEvent un-/resubscribed");

            // don't forget to set enough timeout
            BluetoothLEPlugin.Scan(90);
        }
        catch (BluetoothLEPluginException ex)
        {
            Debug.Log(ex.Message);
            if (b_Loggin)
                Debug.Log("HeartRateScene: got Exception, checking Ble status");
            m_status = "Bluetooth low energy error checking status...";
            BluetoothLEPlugin.CheckBLEStatus();
        }
    }

    private void ClearMAC()
    {
        if(m_adresses!=null)
        {
            m_adresses.Clear();
        }
    }

    /// <summary>
    /// The plugin's reason code is cast to scanReason only for the messages. Decisions use the raw
    /// numbers 0, 3 and 4.
    /// </summary>
    private void OnDeviceScan(int reason, bool StartScanAgain)
    {
        if (b_Loggin)
            Debug.Log("HeartRateScene: got OnDeviceScan-Event with reason: " + (scanReason)reason);

        // An aborted scan also empties the device list, so stale entries are not offered for
        // connection.
        if (reason == 4)
        {
            m_status = "Scan aborted, reason: " + (scanReason)reason + "\nplease check and hit update";
            if(m_adresses != null)
                m_adresses.Clear();
        }
        else if (reason == 0)
        {
            // Reason 0 rescans only when the plugin asks for it; the rescan goes through the same
            // coroutine as the Update button.
            m_status = "Scan possible, scanning...";
            if (StartScanAgain)
            {
                StartCoroutine(StartDelayedScan(0));
            }
            
        }
        else
        {
            // Every other reason only sets a message, except 3. The log text calls 3 powered off,
            // and for it the plugin is asked to enable Bluetooth.
            m_status = "Scan impossible, reason: " + (scanReason)reason + "\nPlease check and hit scan again";
            if (reason == 3)
            {
                if (b_Loggin)
                    Debug.Log("HeartRateScene: OnDeviceScan with false, reason 3 (powered off)\ncalling EnableBluetooth");
                BluetoothLEPlugin.EnableBluetooth();
            }

        }
    }

    /// <summary>
    /// Called once per device report during a scan, while the found handler is attached.
    /// </summary>
    private void OnDeviceFound(BleDevice device)
    {
        if (b_Loggin)
            Debug.Log("HeartRateScene: DevicefoundEvent received, adding Adress");

        m_status = "Found Device(s)\nplease hit connect";
        m_adresses.Add(device);

        if(connectAnim!=null)
        {
            // The animation label tries the address alias before the name alias, the reverse of
            // the order OnGUI uses.
            string lname = LookupBTDeviceAliasAddress(device.Adress);
            if(lname==device.Adress)
            {
                lname = LookupBTDeviceAlias(device.Name);
            }

            connectAnim.AddDevice(device.Adress,lname);
        }
    }

    /// <summary>
    /// Connection alone does not change the menu state. The state waits for the ready-for-sync
    /// event subscribed here.
    /// </summary>
    private void OnDeviceConnected(BleDevice device)
    {
        BluetoothLEPlugin.BleReadyForSyncEvent += OnReadyForSync;
        if (b_Loggin)
            Debug.Log("HeartRateScene: Device successfully connected and ReadyForSyncEvent subscribed");
    }

    /// <summary>
    /// Final connection step: moves to CONNECTED, swaps the connect handler for the measurement
    /// handler and starts syncing.
    /// </summary>
    private void OnReadyForSync(BleDevice device)
    {
        m_state = MenuState.CONNECTED;

        BluetoothLEPlugin.BleDeviceConnectEvent -= OnDeviceConnected;
        if (b_Loggin)
            Debug.Log("HeartRateScene: BleDeviceConnectEvent unsubscribed");

        HeartRate.OnHRMDataReceived -= On_DataReceived;
        HeartRate.OnHRMDataReceived += On_DataReceived;
        if (b_Loggin)
            Debug.Log("HeartRateScene: OnHRMDataReceived un-/resubscribed");

        // The check is on the exact runtime type, so a subclass of HeartRate is neither stored nor
        // synced.
        if (device.GetType().Equals(typeof(HeartRate)))
        {
            m_heartrate = (HeartRate)device;
            m_heartrate.Sync(b_Loggin);
        }
        m_status = "syncing...";
        if (b_Loggin)
            Debug.Log("HeartRateScene: Device successfully connected, syncing");

        if (connectAnim != null)
        {
            connectAnim.ConnectDevice(device.Adress,null);
        }

        // Leaves for the next scene as soon as syncing starts, within the same limit on the
        // current level.
        StartGame();
    }

    /// <summary>
    /// Handles plugin disconnects as well as MenuDisconnect's direct call with reason 8.
    /// </summary>
    private void OnDeviceDisconnected(int reason, BleDevice d)
    {
        BleDevice stored = m_currentDevice;

        // Detaching ready-for-sync means a later connection attaches it afresh in
        // OnDeviceConnected.
        BluetoothLEPlugin.BleReadyForSyncEvent -= OnReadyForSync;
        if(hrvr != null)
        {
            // The tick flag is cleared on the shared instance, not necessarily on this one.
            hrvr.m_shouldtick = false;
        }

        m_currentDevice = null;
        if (b_Loggin)
            Debug.Log("HeartRateScene: got OnDeviceDisconnected with reason: " + (disconnectReason)reason + "(" + reason + ")" + "\nBleReadyForSyncEvent unsubscribed");
        // Reason 8 keeps the device list and attaches the found handler again, so the next scan
        // reports into it.
        if (reason == 8)
        {
            m_status = "Disconnected\nFor new Measurement\npress Update";
            BluetoothLEPlugin.BleDeviceFoundEvent -= OnDeviceFound;
            BluetoothLEPlugin.BleDeviceFoundEvent += OnDeviceFound;
            if (b_Loggin)
                Debug.Log("HeartRateScene: BleDeviceFoundEvent un-/resubscribed");

            m_state = MenuState.START;
        }
        else
        {
            // Any other reason reports the device address and reason and empties the list. The
            // menu still returns to START.
            m_status = "Got Disconnected-Event for:\n" + d.Adress + "\nreason: " + (disconnectReason)reason + "\nplease check and hit update";
            ClearMAC();
            m_state = MenuState.START;
        }

        // Listeners run after the state has been reset, so GetState already returns START inside
        // them.
        if(onDisconnected!=null)
        {
            onDisconnected();
        }

        if(connectAnim!=null && stored!=null)
        {
            connectAnim.DisconnectDevice(stored.Adress);
        }
    }

    /// <summary>
    /// Only records that the plugin reported the feature.
    /// </summary>
    private void ControlPointFeatured()
    {
        if (b_Loggin)
            Debug.Log("HeartRateScene: got ControlPointFeatured");
        b_ControlPointFeatured = true;
    }


    /// <summary>
    /// Runs once per measurement received from the heart-rate device. It feeds each RR interval to
    /// the algorithm, the logger and the breathing calculator, then publishes the pulse and RR
    /// values on the shared instance.
    /// </summary>
    private void On_DataReceived()
    {
        if (algoRun == null)
            algoRun = HRAlgorithm.GetInstance();

        m_status = "SampleScene: Data handled, displaying data";
        m_status = "Connected and syncing\nTo stop press Disconnect";

        // rrInterval[0] holds the number of intervals, and the values follow at indexes 1 to that
        // count. For example, {2, 800, 820} carries two intervals.
        HeartRate_Measurement hm = m_heartrate.GetHeartRateMeasurement();

        if (hm.rrInterval[0] != 0)
        {
            for (int i = 0; i < (int)hm.rrInterval[0]; i++)
            {
                // While the HRV flag is set, the algorithm is skipped and the score keeps its last
                // value. The interval is still logged and passed on below.
                if (!CachedDataLogging.GetCheckHRVFlag())
                {
                    normalisedScore = Convert.ToDouble(hm.rrInterval[i + 1]);

                    algoScore = algoRun.RunAlgorithmLive(normalisedScore);
                }
                    

                CachedDataLogging.S_PingHeartBeat(Convert.ToDouble(hm.rrInterval[i + 1]), algoScore, algoRun.lastRawMetric);
                HeartRateBreathingCalculator.ReadHeartRateInterval((uint)Convert.ToDouble(hm.rrInterval[i + 1]));
            }

            // An interval-carrying measurement resets the counter to 2.
            readingBuffer2 = 2;
        }
        else
        {
            // Counts down on measurements without intervals. Starting from 2, the third one in a
            // row takes it to -1 and resets the logger's elapsed RR time. Each further empty
            // measurement resets it again.
            readingBuffer2--;
            if(readingBuffer2<0)
            {
                CachedDataLogging.ResetRRTimeElapsed();
            }
        }

        if (hrvr != null)
        {
            // Delegates are called only when the measurement has intervals, once per interval in
            // order.
            if (hrvr.rrDelegate != null && hm.rrInterval[0] != 0)
            {
                int count = 0;
                double total = 0;
                for (int i = 0; i < (int)hm.rrInterval[0]; i++)
                {
                    double interval = Convert.ToDouble(hm.rrInterval[i + 1]);
                    total += interval;
                    count++;
                    if (hrvr.rrDelegate != null)
                    {
                        hrvr.rrDelegate(interval);
                    }
                }
                if (count == 0)
                    count = 1;
                // For {2, 800, 820} the total is 1620 over a count of 2, giving a latestRR of 810.
                hrvr.latestRR = ((float)total) / count;
            }
            // The pulse rate is updated on every measurement, whether or not it carries intervals.
            hrvr.pulseRate = hm.pulsrate;
        }
    }

    /// <summary>
    /// Public entry for connecting a device directly, also used by the menu. The result arrives
    /// through OnDeviceConnected and then OnReadyForSync.
    /// </summary>
    public void ConnectDevice(BleDevice device)
    {
        if (b_Loggin)
            Debug.Log("HeartRateScene: Connect-Button hit");

        // Stops adding newly found devices while a connection is in progress.
        BluetoothLEPlugin.BleDeviceFoundEvent -= OnDeviceFound;
        if (b_Loggin)
            Debug.Log("HeartRateScene: BleDeviceFoundEvent unsubscribed");

        m_status = "connecting...";
        BluetoothLEPlugin.BleDeviceConnectEvent -= OnDeviceConnected;
        BluetoothLEPlugin.BleDeviceConnectEvent += OnDeviceConnected;
        if (b_Loggin)
            Debug.Log("HeartRateScene: BleDeviceConnectEvent un-/resubscribed");
        // The list is emptied after Connect is called, so the device passed in must not be read
        // from m_adresses afterwards.
        device.Connect();

        if (m_adresses != null)
        {
            m_adresses.Clear();
        }

        if(connectAnim!=null)
        {
            connectAnim.TryConnectDevice(device.Adress);
        }
    }

    void Update()
    {
    }

    /// <summary>
    /// Clears fake mode for the next scene, then loads it only from level 0 or 1. Offline mode
    /// picks the offline check scene instead of the login scene.
    /// </summary>
    protected void StartGame()
    {
        showMenu = false;
        GlobalConsts.fakeHrvr = false;

        if (Application.loadedLevel == 0 || Application.loadedLevel == 1)
        {
            if (!GlobalConsts.offlineMode)
            {
                SceneLoader.LoadScene(nextScene, true, 0f);
            }
            else
            {
                SceneLoader.LoadScene(offlineModeScene, true, 0f);
            }
        }
    }

    /// <summary>
    /// Sets fake mode for the next scene, which Awake copies into fakeHRVMode. Unlike StartGame, it
    /// loads a scene whatever level is current.
    /// </summary>
    protected void StartGameFake()
    {
        showMenu = false;
        GlobalConsts.fakeHrvr = true;

        if (!GlobalConsts.offlineMode)
        {
            SceneLoader.LoadScene(nextScene, true, 0f);
        }
        else
        {
            SceneLoader.LoadScene(offlineModeScene, true, 0f);
        }
    }

    /// <summary>
    /// Returned by GetHRVScore in place of the algorithm score while fake mode is on.
    /// </summary>
    public float fakeHRV = 0.5f;

    /// <summary>
    /// Number of interval-free measurements On_DataReceived tolerates before it starts resetting
    /// the logger's RR time.
    /// </summary>
    private int readingBuffer2 = 2;

    public bool bumpToStartOnDC = true;
}
