/*
 * Connects to a Bluetooth LE heart-rate sensor through an immediate-mode GUI menu, turns its
 * readings into an HRV score and a live pulse trace, and exposes the latest values through static
 * getters. The menu works as a small state machine in static m_state: START offers a scan,
 * SCANNING lists found devices with Connect buttons, and CONNECTED shows the readings with
 * Disconnect and Play. Plugin events chain the connection: ConnectDevice, then OnDeviceConnected,
 * then OnReadyForSync, then each data packet to On_DataReceived, which feeds the algorithm, the
 * data log and the label text. Most state is static and shared with the last awakened instance,
 * hrvr, which the static handlers reach through null checks.
 */
using System;
using System.Collections.Generic;
using System.Collections;
using UnityEngine;
using UnityEngine.UI;
public class HRVReader_old : MonoBehaviour {
	protected const string nextScene = "LoginScreen_Portrait";
	protected const string offlineModeScene = "OnboardingOfflineCheck";


	/// <summary>
	/// Points at the most recently awakened instance so static plugin callbacks and static getters
	/// can reach instance fields; Awake sets it and OnDestroy clears it.
	/// </summary>
	protected static HRVReader_old hrvr;

	/// <summary>
	/// Set in OnReadyForSync only when the synced device is exactly a HeartRate; On_DataReceived
	/// reads its measurement and MenuDisconnect uses it to reset and disconnect.
	/// </summary>
	public static HeartRate m_heartrate;
	protected string s_LabelText;
	protected static string m_status;
	public GUISkin m_skin;
	protected Vector2 m_scrollDistance;
	/// <summary>
	/// The device chosen in the scan list; OnGUI passes it to ConnectDevice in the same frame that
	/// MenuConnect sets it, and disconnect paths set it back to null.
	/// </summary>
	protected static BleDevice m_currentDevice;
	/// <summary>
	/// Static list of devices reported during scanning, drawn as rows by OnGUI; it is cleared on
	/// connect, on disconnect, on an aborted scan and on an abnormal disconnect.
	/// </summary>
	static protected List<BleDevice> m_adresses = new List<BleDevice>();
	/// <summary>
	/// Set by displayData when a packet arrives and cleared on disconnect; Update only starts a new
	/// beat on the trace while this is true.
	/// </summary>
	protected bool m_shouldtick;
	/// <summary>
	/// Pulse rate from the latest packet, used by Update to space the beats on the trace; it starts
	/// at 1 so the first interval is finite.
	/// </summary>
	protected uint m_currentrate = 1;
	/// <summary>
	/// Milliseconds left until the next beat is drawn; Update subtracts elapsed real time each
	/// frame and starts a beat when it reaches zero or below.
	/// </summary>
	protected float m_tickrate = 1f;

	public LineRenderer lr;

	/// <summary>
	/// Points of the trace drawn by the LineRenderer; Start fills it with 500 flat points spaced
	/// 0.1 apart, from x 0 to 49.9.
	/// </summary>
	protected List<Vector3> i_DotArray = new List<Vector3>();
	/// <summary>
	/// 25 values, each scaled by 0.1 and written as the y of the first 25 trace points whenever
	/// Update starts a beat; the count matches GetRange(25, ...) in Update, so the trace stays at
	/// 500 points.
	/// </summary>
	protected int[] i_EKGArray = new int[]{0, 2, 4, 5, 4, 2, 0, 0, 0, -6, 48, -10, 0, 0, 0, 0, 0, 2, 5, 8, 9, 8, 5, 2, 0};

	/// <summary>
	/// How many leading trace points Update flattens while shifting the trace right; reset to 0 at
	/// each beat.
	/// </summary>
	protected int m_lastused;

	public enum MenuState
	{
		START,
		SCANNING,
		CONNECTED,
		BINDING,
		DISCONNECTING
	}
	static protected MenuState m_state = MenuState.START;

	static protected bool b_Loggin = true;
	static protected bool b_ControlPointFeatured = false;
	public delegate void DelegateVoid();
	public delegate void DelegateDouble(double val);
	public static DelegateVoid onDisconnected = null;

	public static HRAlgorithm algoRun;

	static protected double normalisedScore;
	static protected double algoScore;

	/// <summary>
	/// Countdown of packets that carry no RR intervals; reset to 2 by each packet with intervals,
	/// and once it goes below zero every empty packet resets the logged elapsed RR time.
	/// </summary>
	static protected int readingBuffer2 = 2;

	public uint pulseRate;
	public bool showMenu;

	public bool fakeHRVMode;
	public DelegateDouble rrDelegate;
	public float latestRR;

	public bool bumpToStartOnDC = true;

	/// <summary>
	/// Returns the label txt for the HRV reader screen.
	/// </summary>
	/// <returns>The label text.</returns>
	public static string GetLabelText()
	{
		// Without a live instance there is no label to read, so an empty string is returned.
		if(hrvr == null)
		{
			
			return string.Empty;
		}
		return hrvr.s_LabelText;
	}

	/// <summary>
	/// Gets the status text of the HRVR Reader.
	/// </summary>
	/// <returns>The status text.</returns>
	public static string GetStatusStr()
	{
		return m_status;
	}

	/// <summary>
	/// Gets the state of the HRVR Reader.
	/// </summary>
	/// <returns>The state.</returns>
	public static MenuState GetState()
	{
		return m_state;
	}


	/// <summary>
	/// gets the raw metric.
	/// </summary>
	/// <returns>The normalised score.</returns>
	public static double GetNormalisedScore()
	{
		return normalisedScore;
	}

	/// Gets the HRV score.
	public static float GetHRVScore()
	{
		// In fake mode the value comes from the fakeHRV field (0.5 by default) rather than the
		// algorithm result.
		if(hrvr != null && hrvr.fakeHRVMode)
		{
			return hrvr.fakeHRV;
		}
		return (float)algoScore;
	}

	public static float GetRR()
	{
		// latestRR is the mean of the RR intervals in the last packet that had any, as computed in
		// On_DataReceived.
		if(hrvr != null)
		{
			return hrvr.latestRR;
		}
		return 0f;
	}

	/// <summary>
	/// Gets the pulse rate.
	/// </summary>
	/// <returns>The pulse rate.</returns>
	public static int GetPulseRate()
	{
		if (hrvr != null)
		{
			return (int)hrvr.pulseRate;
		}
		return 0;
	}

	/// Show the HRVR menu.
	public void ShowMenu(bool pausegame = true)
	{
		showMenu = true;
		// Pausing is optional; OnDeviceDisconnected calls this with the default, so a disconnect
		// always sets the global pause flag.
		if(pausegame)
		{
			GlobalConsts.gamePause = true;
		}
		// The trace is drawn by a LineRenderer outside OnGUI, so its visibility must follow
		// showMenu here as well.
		if(lr != null)
		{
			lr.enabled = showMenu;
		}
	}

	/// Hide the HRVR menu.
	public void HideMenu()
	{
		showMenu = false;
		if(lr != null)
		{
			lr.enabled = showMenu;
		}
	}

	void OnDestroy()
	{
		// A newer instance may already have replaced hrvr in its Awake; only clearing when it
		// still points here keeps that newer reference.
		if(hrvr == this)
		{
			hrvr = null;
		}
		// Start subscribes OnDeviceScan with a plain +=, so this removal is what keeps a destroyed
		// instance from receiving scan events.
		BluetoothLEPlugin.BleDeviceScanEvent -= OnDeviceScan;
	}

	/// <summary>
	/// Add to rr delegate.
	/// </summary>
	/// <param name="del"></param>
    public static void AddRRDelegate(DelegateDouble del)
	{
		// With no instance the delegate is not stored anywhere and is silently dropped.
		if (  hrvr != null )
		{
			hrvr.rrDelegate += del;
		}

	}

	private void Awake()
	{	
		// The latest instance wins; any earlier instance stays alive but static callbacks no
		// longer reach it.
		hrvr = this;
		fakeHRVMode = GlobalConsts.fakeHrvr;
	}

	private void Start()
	{
		algoRun = HRAlgorithm.GetInstance();

		if (lr == null)
		{
			lr = GetComponent<LineRenderer>();
		}

		// Builds the flat baseline of 500 points that Update later shifts and overwrites with
		// beats.
		for ( int i = 0; i < 500; ++i )
		{
			i_DotArray.Add(new Vector3(i*0.1f, 0, 0));
		}
		if(lr != null)
		{
			for ( int i = 0; i < i_DotArray.Count; ++i )
			{
				lr.SetPosition(i, i_DotArray[i]);
			}
			lr.enabled = showMenu;
			lr.sortingLayerName = "UI";
			lr.sortingOrder = 1000;
		}

		// The handler is cached in a static field so the same delegate is removed and re-added;
		// removing first means repeated Start calls across scenes never leave duplicate
		// subscriptions.
		if(null == m_hRControlPointFeaturedEvent)
		{
			m_hRControlPointFeaturedEvent = ControlPointFeatured;
		}
		BluetoothLEPlugin.HRControlPointFeatureEvent -= m_hRControlPointFeaturedEvent;
		BluetoothLEPlugin.HRControlPointFeatureEvent += m_hRControlPointFeaturedEvent;
		if(b_Loggin) { Debug.Log("HeartRateScene: HRControlPointFeatureEvent subscribed"); }
		
		// Subscribed without a prior removal; OnDestroy removes it.
		BluetoothLEPlugin.BleDeviceScanEvent += OnDeviceScan;
		if(b_Loggin) { Debug.Log("HeartRateScene: BleDeviceScanEvent subscribed"); }
		if(null == m_bleDeviceDisconnectedEvent)
		{
			m_bleDeviceDisconnectedEvent =  OnDeviceDisconnected;
		}
		BluetoothLEPlugin.BleDeviceDisconnectEvent -= m_bleDeviceDisconnectedEvent;
		BluetoothLEPlugin.BleDeviceDisconnectEvent += m_bleDeviceDisconnectedEvent;
		if(b_Loggin) { Debug.Log("HeartRateScene: BleDeviceDisconnectEvent subscribed"); }

		// Initial prompt; the START state only shows the Update button until the user presses it.
		m_status = "please hit update";
	}
	

	// display menu
	private void OnGUI()
	{
		// When hidden, nothing is drawn and no buttons can be pressed, so no state change starts
		// from the menu.
		if(!showMenu)
		{
			return;
		}
		
		GUI.skin = m_skin;
		GUIStyle centerStyle = GUI.skin.GetStyle("Label_left");
		centerStyle.fontSize = 31;

		float bottomheight;

		// The status label is anchored to the bottom of the screen; its measured height is reused
		// to size the scroll views above it.
		bottomheight = m_skin.GetStyle("Label").CalcHeight(new GUIContent(m_status), Screen.width - 20);

		GUI.Label(new Rect(10, Screen.height - bottomheight, Screen.width - 20, bottomheight), m_status);			

		// Only one branch draws per frame; the state set by a button takes effect on the next
		// OnGUI pass.
		if (m_state == MenuState.START)
		{
			Vector2 buttonsize = m_skin.GetStyle("Button").CalcSize(new GUIContent("Update"));
			if (GUI.Button(new Rect(Screen.width/4 - buttonsize.x / 2 - 10, 10,
				                        buttonsize.x + 20, buttonsize.y + 20 ),
			                   "Update"))
			{
				// Clearing m_currentDevice here keeps the SCANNING branch from connecting to a
				// device picked earlier.
				m_state = MenuState.SCANNING;
				m_currentDevice = null;
				UpdateButtonAction();
			}
		}
		else if ( m_state ==  MenuState.SCANNING)
		{
			Vector2 buttonsize = m_skin.GetStyle("Button").CalcSize(new GUIContent("Update"));
			if (GUI.Button(new Rect(Screen.width/4 - buttonsize.x / 2 - 10, 10,
				                        buttonsize.x + 20, buttonsize.y + 20 ),
			                   "Update"))
			{
				// Pressing Update again while scanning restarts the scan and drops any pending
				// selection.
				m_currentDevice = null;
				UpdateButtonAction();
			}
			
			// The view sits below the Update button row plus a 50 pixel gap and stops 50 pixels
			// above the status label; the content height grows with the number of found devices.
			m_scrollDistance = GUI.BeginScrollView( new Rect( 10, 10 + buttonsize.y + 20 + 50,
			                                                 Screen.width - 20, 
			                                                 Screen.height - (10 + buttonsize.y +20 + 50 + bottomheight + 50)), 
			                                       m_scrollDistance, 
			                                       new Rect( 0, 0, 
			         Screen.width - 20, 
			         m_adresses.Count * (70 + buttonsize.y) ));

			float padding = 0f;
			// When the rows are taller than the visible area, the Connect buttons move 110 pixels
			// further left.
			if( m_adresses.Count * (70 + buttonsize.y) >= (Screen.height - (10 + buttonsize.y +20 + 50 + bottomheight + 50)) )
			{
				padding = 110f;
			}
			

			int index = 0;
			buttonsize = m_skin.GetStyle("Button").CalcSize(new GUIContent("Connect"));
			foreach(BleDevice kv in m_adresses)
			{
				// Row label height is measured on a fixed sample string at width 300, so every row
				// gets the same height whatever the device name.
				bottomheight = m_skin.GetStyle("Label").CalcHeight(new GUIContent("DDD"), 300);

				// Tries the name table first and falls back to the address table; if neither knows
				// the device, the address string itself is shown.
				string name_alias = LookupBTDeviceAlias(kv.Name);
				if(name_alias == kv.Name)
				{
					name_alias = LookupBTDeviceAliasAddress(kv.Adress);
				}
				
				// Each row is 70 pixels plus the Connect button height tall, the same step used
				// for the content height, and the label is vertically centred against the button.
				GUI.Label(new Rect (0, (buttonsize.y + 20 - bottomheight)/2 + index * (buttonsize.y + 20 + 50),
				                    Screen.width - (20 + padding) - buttonsize.x - 70, bottomheight),
				          name_alias, m_skin.FindStyle("Label_left"));
				
				if (GUI.Button(new Rect( Screen.width - (20 + padding) - (buttonsize.x + 20), index * (buttonsize.y + 20 + 50),
				                        buttonsize.x + 20, buttonsize.y + 20),
				               "Connect"))
				{
					// MenuConnect only records the choice and returns the state to START; the
					// actual connection happens just below, after the scroll view closes.
					MenuConnect(kv);
				}
				index++;
			}
			GUI.EndScrollView();

			// Runs only in the frame the Connect button was pressed, because MenuConnect moves the
			// state to START and later frames no longer enter this branch.
			if( m_currentDevice != null )
			{
				ConnectDevice(m_currentDevice);
			}
		}
		else if ( m_state == MenuState.CONNECTED ) 
		{

			// Both buttons are sized by the longer "Disconnect" text so they match.
			Vector2 buttonsize = m_skin.GetStyle("Button").CalcSize(new GUIContent("Disconnect"));

			if (GUI.Button(new Rect(Screen.width/4 - buttonsize.x / 2 - 10, 10,
				                        buttonsize.x + 20, buttonsize.y + 20),
			                   "Disconnect"))
			{
				MenuDisconnect();
			}

		    if (GUI.Button(new Rect(3 * Screen.width/4 - buttonsize.x / 2 - 10, 10,
		                            buttonsize.x + 20, buttonsize.y + 20),
		                   "Play"))
		    {
				StartGame();
		    }


			// The status label height is kept in bh for the view's bottom edge, while bottomheight
			// is reused for the height of the reading text inside it.
			float bh = bottomheight;
			bottomheight = m_skin.GetStyle("Label_left").CalcHeight(new GUIContent(s_LabelText), Screen.width - 20);

			m_scrollDistance = GUI.BeginScrollView( new Rect( 10, 10 + buttonsize.y + 20 + 50,
			                                                 Screen.width - 20, 
			                                                 Screen.height - (10 + buttonsize.y +20 + 50 + bh + 50)), 
			                                       m_scrollDistance, 
			                                       new Rect( 0, 0, 
			         Screen.width - 20, 
			         bottomheight ));
			
			GUI.Label( new Rect( 0, 0, Screen.width - 20, bottomheight ), s_LabelText, m_skin.GetStyle("Label_left"));
			
			GUI.EndScrollView();
		}
	}
	/// <summary>
	/// Maps a device address to a display label through Lookup_AddressDictionary: group 0 gets a
	/// fixed test label and groups 1 to 30 get the prefix plus the group number. Unknown or null
	/// addresses are returned unchanged, which callers use to detect a miss.
	/// </summary>
	static protected string LookupBTDeviceAliasAddress(String uuid)
	{
		var groupname = "Ear clip ";
		if(uuid == null)
		{
		}
		else
		{
			if(Lookup_AddressDictionary.ContainsKey(uuid))
			{
				switch(Lookup_AddressDictionary[uuid])
				{
				case 0: return "TEST_EARCLIP";
				case 1: return groupname + "1";
				case 2: return groupname + "2";
				case 3: return groupname + "3";
				case 4: return groupname + "4";
				case 5: return groupname + "5";
				case 6: return groupname + "6";
				case 7: return groupname + "7";
				case 8: return groupname + "8";
				case 9: return groupname + "9";
				case 10: return groupname + "10";
				case 11: return groupname + "11";
				case 12: return groupname + "12";
				case 13: return groupname + "13";
				case 14: return groupname + "14";
				case 15: return groupname + "15";
				case 16: return groupname + "16";
				case 17: return groupname + "17";
				case 18: return groupname + "18";
				case 19: return groupname + "19";
				case 20: return groupname + "20";
				case 21: return groupname + "21";
				case 22: return groupname + "22";
				case 23: return groupname + "23";
				case 24: return groupname + "24";
				case 25: return groupname + "25";
				case 26: return groupname + "26";
				case 27: return groupname + "27";
				case 28: return groupname + "28";
				case 29: return groupname + "29";
				case 30: return groupname + "30";
				}
			}
		}
		
		
		return uuid;
	}

	/// <summary>
	/// Maps a device name to a label through Lookup_Dictionary, shifting the group by one, so group
	/// 0 becomes "Chest strap 1" and group 67 becomes "Chest strap 68". Unknown or null names come
	/// back unchanged, so callers compare the result with the input to know whether a match was
	/// found.
	/// </summary>
	static protected string LookupBTDeviceAlias(String name)
	{
		var groupname = "Chest strap ";
		if(name == null)
		{
		}
		else 
		{
			if(Lookup_Dictionary.ContainsKey(name))
			{
				switch(Lookup_Dictionary[name])
				{
				case  0: return groupname + "1";
				case  1: return groupname + "2";
				case  2: return groupname + "3";
				case  3: return groupname + "4";
				case  4: return groupname + "5";
				case  5: return groupname + "6";
				case  6: return groupname + "7";
				case  7: return groupname + "8";
				case  8: return groupname + "9";
				case  9: return groupname + "10";
				case  10: return groupname + "11";
				case  11: return groupname + "12";
				case  12: return groupname + "13";
				case  13: return groupname + "14";
				case  14: return groupname + "15";
				case  15: return groupname + "16";
				case  16: return groupname + "17";
				case  17: return groupname + "18";
				case  18: return groupname + "19";
				case  19: return groupname + "20";
				case  20: return groupname + "21";
				case  21: return groupname + "22";
				case  22: return groupname + "23";
				case  23: return groupname + "24";
				case  24: return groupname + "25";
				case  25: return groupname + "26";
				case  26: return groupname + "27";
				case  27: return groupname + "28";
				case  28: return groupname + "29";
				case  29: return groupname + "30";
				case  30: return groupname + "31";
				case  31: return groupname + "32";
				case  32: return groupname + "33";
				case  33: return groupname + "34";
				case  34: return groupname + "35";
				case  35: return groupname + "36";
				case  36: return groupname + "37";
				case  37: return groupname + "38";
				case  38: return groupname + "39";
				case  39: return groupname + "40";
				case  40: return groupname + "41";
				case  41: return groupname + "42";
				case  42: return groupname + "43";
				case  43: return groupname + "44";
				case  44: return groupname + "45";
				case  45: return groupname + "46";
				case  46: return groupname + "47";
				case  47: return groupname + "48";
				case  48: return groupname + "49";
				case  49: return groupname + "50";
				case  50: return groupname + "51";
				case  51: return groupname + "52";
				case  52: return groupname + "53";
				case  53: return groupname + "54";
				case  54: return groupname + "55";
				case  55: return groupname + "56";
				case  56: return groupname + "57";
				case  57: return groupname + "58";
				case  58: return groupname + "59";
				case  59: return groupname + "60";
				case  60: return groupname + "61";
				case  61: return groupname + "62";
				case  62: return groupname + "63";
				case  63: return groupname + "64";
				case  64: return groupname + "65";
				case  65: return groupname + "66";
				case  66: return groupname + "67";
				case  67: return groupname + "68";
				}
			}
		}
		
		return name;
	}

	/// <summary>
	/// Records the selected device and leaves the scan list; OnGUI connects it in the same frame.
	/// </summary>
	protected void MenuConnect(BleDevice kv)
	{
		m_currentDevice = kv;
		m_state = MenuState.START;
	}
	protected void MenuDisconnect()
	{
		// The device is captured before m_currentDevice is cleared so the connect animation can
		// still be told its address.
		BleDevice disconnectingDevice = m_currentDevice;
		m_currentDevice = null;
		s_LabelText = string.Empty;
		ClearMAC();
		if(m_heartrate != null)
		{
			// The plugin is expected to raise the disconnect event afterwards, which runs
			// OnDeviceDisconnected.
			m_heartrate.Reset();
			m_status = "disconnecting HeartRate";
			m_heartrate.Disconnect();
		}
		else
		{
			// With no synced heart-rate device there is no plugin disconnect to wait for, so the
			// normal-disconnect path (reason 8) is run directly.
			OnDeviceDisconnected(8, null);
		}

		if(connectAnim != null)
		{
			connectAnim.DisconnectDevice(disconnectingDevice.Adress);
		}
	}


	/// <summary>
	/// Whan the update button is pressed, Bluetooth service should 
	///  start a scan on any supported device. 
	/// </summary>
	public void UpdateButtonAction()
	{
		if(b_Loggin) { Debug.Log ("HeartRateScene: Update-Button hit"); }
		
		// The plugin is initialised on every press, with logging following b_Loggin.
		BluetoothLEPlugin.Initialize(b_Loggin);
		
		m_status = "checking Bluetooth low energy";
		// The scan starts from a coroutine so OnDeviceScan can restart it the same way, and so a
		// plugin exception is caught there instead of in OnGUI.
		StartCoroutine(StartDelayedScan(0f));
	}
	protected IEnumerator StartDelayedScan(float seconds)
	{
		yield return new WaitForSeconds(seconds);
		
		try
		{
			m_status = "searching for Devices...";
			if(b_Loggin) { Debug.Log("HeartRateScene: calling ScanForDevices"); }
			// Delegate removal matches on method and target, so removing _1 also removes a
			// subscription added earlier through _2 or another cached field; removing before
			// adding keeps OnDeviceFound subscribed once.
			if(null == m_deviceFoundEvent_1 )
			{
				m_deviceFoundEvent_1 = OnDeviceFound;
			}
			BluetoothLEPlugin.BleDeviceFoundEvent -= m_deviceFoundEvent_1;
			if(null == m_deviceFoundEvent_2 )
			{
				m_deviceFoundEvent_2 = OnDeviceFound;
			}
			BluetoothLEPlugin.BleDeviceFoundEvent += m_deviceFoundEvent_2;
			if(b_Loggin) { Debug.Log("HeartRateScene: BleDeviceFoundEvent un-/resubscribed"); }
			
			BluetoothLEPlugin.Scan(90);
		}
		catch(BluetoothLEPluginException e) 
		{
			// On a plugin error the status is checked; if it reports scanning as possible,
			// OnDeviceScan can start this coroutine again.
			Debug.Log(e.Message);
			if(b_Loggin) { Debug.Log("HeartRateScene: got Exception, checking Ble status"); }
			m_status = "Bluetooth low energy error checking status...";
			BluetoothLEPlugin.CheckBLEStatus();
		}
	}
	static protected void ClearMAC()
	{
		if(m_adresses != null)
		{
			m_adresses.Clear();
		}
	}
	/// <summary>
	/// Handles the plugin's scan status: reason 4 clears the device list, reason 0 optionally
	/// restarts the scan, and any other value is reported, with reason 3 also asking the plugin to
	/// enable Bluetooth.
	/// </summary>
	protected void OnDeviceScan(int reason, bool StartScanAgain)
	{
		if(b_Loggin) { Debug.Log("HeartRateScene: got OnDeviceScan-Event with reason: " + (scanReason)reason); }
		if( reason == 4 )//aborted 
		{
			m_status = "Scan aborted, reason: " + (scanReason)reason + "\nplease check and hit update";
			if(m_adresses != null)
			{
				m_adresses.Clear();
			}
		}
		else if( reason == 0 ) //ok
		{
			m_status = "Scan possible, scanning...";
			if(StartScanAgain)
			{
				StartCoroutine(StartDelayedScan(0f));
			}
		}
		else //impossible
		{
			m_status = "Scan impossible, reason: " + (scanReason)reason + "\nPlease check and hit scan again";
			if(reason == 3)
			{
				if(b_Loggin) { Debug.Log("HeartRateScene: OnDeviceScan with false, reason 3 (powered off)\ncalling EnableBluetooth"); }
				BluetoothLEPlugin.EnableBluetooth();
			}
		}
	}

	/// <summary>
	/// Adds each reported device to the shared list, so a device reported twice is listed twice.
	/// </summary>
	static protected void OnDeviceFound(BleDevice device)
	{
		if(b_Loggin) { Debug.Log("HeartRateScene: DevicefoundEvent received, adding Adress"); }
		m_status = "Found Device(s)\nplease hit connect";
		m_adresses.Add(device);

		if(hrvr.connectAnim != null)
		{
			// The animation label tries the address table first and then the name table, the
			// reverse of the order OnGUI uses.
			var alias1 = HRVReader_old.LookupBTDeviceAliasAddress(device.Adress);
			if(alias1 == device.Adress)
			{
				alias1 = HRVReader_old.LookupBTDeviceAlias(device.Name);
			}
			hrvr.connectAnim.AddDevice(device.Adress, alias1);
		}
	}

	/// <summary>
	/// Second step of the connection chain: after the link is up, the next event to wait for is
	/// ready-for-sync, handled by OnReadyForSync.
	/// </summary>
	static protected void OnDeviceConnected(BleDevice device)
	{
		if(null == m_readyForSyncEvent)
		{
			m_readyForSyncEvent = OnReadyForSync;
		}
		BluetoothLEPlugin.BleReadyForSyncEvent += m_readyForSyncEvent;
		if(b_Loggin) { Debug.Log("HeartRateScene: Device successfully connected and ReadyForSyncEvent subscribed"); }
	}
	static protected void OnReadyForSync(BleDevice device)
	{
		// Setting CONNECTED here also makes Update start drawing the trace and OnGUI show the
		// Disconnect and Play buttons.
		m_state = MenuState.CONNECTED;
		
		if(null == m_deviceConnectedEvent_1)
		{
			m_deviceConnectedEvent_1 = OnDeviceConnected;
		}
		// Connection setup is finished, so the connect handler is removed to keep later connect
		// events from subscribing ready-for-sync again.
		BluetoothLEPlugin.BleDeviceConnectEvent -= m_deviceConnectedEvent_1;
		if(b_Loggin) { Debug.Log("HeartRateScene: BleDeviceConnectEvent unsubscribed"); }
		
		if(null == m_HRMDataReceived_1)
		{
			m_HRMDataReceived_1 = On_DataReceived;
		}
		// Removed then re-added so each data packet reaches On_DataReceived only once, even after
		// reconnecting.
		HeartRate.OnHRMDataReceived -= m_HRMDataReceived_1;
		if(null == m_HRMDataReceived_2)
		{
			m_HRMDataReceived_2 = On_DataReceived;
		}
		HeartRate.OnHRMDataReceived += m_HRMDataReceived_2;
		if(b_Loggin) { Debug.Log("HeartRateScene: OnHRMDataReceived un-/resubscribed"); }
		
		// Exact type comparison: a device whose runtime type derives from HeartRate is not stored
		// or synced.
		if(device.GetType().Equals(typeof(HeartRate)))
		{
			m_heartrate = (HeartRate)device;
			m_heartrate.Sync(b_Loggin);
		}
		m_status = "syncing...";
		if(b_Loggin) { Debug.Log("HeartRateScene: Device successfully connected, syncing"); }

		
		// With hideOnConnected set, the game scene loads as soon as sync starts, without waiting
		// for Play.
		if(hrvr != null && hrvr.hideOnConnected)
		{
			hrvr.StartGame(); 
		}

		if(hrvr != null && hrvr.connectAnim != null)
		{
			hrvr.connectAnim.ConnectDevice(device.Adress);
		}
	}

	/// <summary>
	/// Shared by plugin disconnects and MenuDisconnect's direct call with reason 8 and no device.
	/// It stops the trace, unsubscribes sync, resets the menu to START, shows the menu and notifies
	/// the listener and the animation.
	/// </summary>
	static protected void OnDeviceDisconnected(int reason, BleDevice d)
	{
		// Stays empty when no device was given, which later skips the animation call.
		var devStr = String.Empty;

		if(d != null)
		{
			devStr = d.Adress;
		}

		if(null == m_readyForSyncEvent_1)
		{
			m_readyForSyncEvent_1 = OnReadyForSync;
		}
		BluetoothLEPlugin.BleReadyForSyncEvent -= m_readyForSyncEvent_1;

		if(hrvr != null)
		{
			hrvr.m_shouldtick = false;
		}
		m_currentDevice = null;
		if(b_Loggin) { Debug.Log("HeartRateScene: got OnDeviceDisconnected with reason: " + (disconnectReason)reason + "(" + reason +
			                        ")\nBleReadyForSyncEvent unsubscribed"); }
		// On a normal disconnect (reason 8) the found list is kept and device-found events are
		// re-subscribed so scanning can add to it again.
		if(reason == 8) //normal
		{
			m_status = "Disconnected\nFor new Measurement\npress Update";
			
			if(null == m_deviceFoundEvent_3)
			{
				m_deviceFoundEvent_3 = OnDeviceFound;
			}
			BluetoothLEPlugin.BleDeviceFoundEvent -= m_deviceFoundEvent_3;
			if(null == m_deviceFoundEvent_4)
			{
				m_deviceFoundEvent_4 = OnDeviceFound;
			}
			BluetoothLEPlugin.BleDeviceFoundEvent += m_deviceFoundEvent_4;
			if(b_Loggin) { Debug.Log("HeartRateScene: BleDeviceFoundEvent un-/resubscribed"); }
			
			m_state = MenuState.START;
		}
		else
		{
			m_status = "Got Disconnected-Event for:\n" + d.Adress + "\nreason: " +
				(disconnectReason)reason + "\nplease check and hit update";
			
			// Any other reason clears the found list so stale devices are not offered again.
			ClearMAC();
			m_state = MenuState.START;
		}

		if(hrvr != null)
		{
			hrvr.ShowMenu();
			if(hrvr.bumpToStartOnDC)
			{
				// Loads build index 0 after the menu is shown, so with bumpToStartOnDC the player
				// always returns to the first scene.
				Application.LoadLevel( 0 );
			}
		}
		
		if(onDisconnected != null)
		{
			onDisconnected();
		}

		if(hrvr != null && hrvr.connectAnim != null && devStr != String.Empty)
		{
			hrvr.connectAnim.DisconnectDevice(devStr);
		}
	}
	
	static protected void ControlPointFeatured()
	{
		if(b_Loggin) { Debug.Log("HeartRateScene: got ControlPointFeatured"); }
		b_ControlPointFeatured = true;
	}

	/// <summary>
	/// Handles one data packet: element 0 of rrInterval holds the number of intervals, and elements
	/// 1 to that count hold the values. Each interval goes to the HRV algorithm (unless the check
	/// flag is set), the data log and the breathing calculator; then the label, the RR listeners,
	/// latestRR and pulseRate are updated.
	/// </summary>
	static protected void On_DataReceived()
	{
		if(algoRun == null)
		{
			algoRun = HRAlgorithm.GetInstance();
		}

		m_status = "SampleScene: Data handled, displaying data";

		// Overwrites the status set just above, so this is the text the menu shows.
		m_status = "Connected and syncing\nTo stop press Disconnect";
		
		HeartRate_Measurement data = m_heartrate.GetHeartRateMeasurement();

		if(data.rrInterval[0] !=  (HRM_EnergyExpended)0)
		{
			for(int i = 0; i < ((int)data.rrInterval[0]); ++i)
			{

				// While the check flag is set, the scores are not recomputed, so the log call
				// below gets the previous normalisedScore and algoScore.
				if( CachedDataLogging.GetCheckHRVFlag() == false)
				{
					normalisedScore = Convert.ToDouble(data.rrInterval[i+1]);
					algoScore = algoRun.RunAlgorithmLive(normalisedScore);
				}
				CachedDataLogging.S_PingHeartBeat(Convert.ToDouble(data.rrInterval[i+1]), algoScore, algoRun.lastRawMetric );
			
				HeartRateBreathingCalculator.ReadHeartRateInterval( (uint)Convert.ToDouble(data.rrInterval[i+1]));
			}
			// Any packet with intervals restarts the empty-packet countdown at 2.
			readingBuffer2 = 2;
		}
		else
		{
			// Counts down 2, 1, 0, -1, so the third empty packet in a row is the first to reset
			// the elapsed time; after that every empty packet resets it until intervals arrive
			// again.
			readingBuffer2--;
			if(readingBuffer2 < 0)
			{
				CachedDataLogging.ResetRRTimeElapsed();
			}
		}

		if(hrvr != null)
		{
			hrvr.displayData(data);

			// The listeners get each interval, and latestRR becomes their mean; for intervals 800
			// and 820 ms it is 810.
			if((hrvr.rrDelegate != null) && (data.rrInterval[0] !=  (HRM_EnergyExpended)0) )
			{
				int count = 0;
				double total = 0;
				for(int i = 0; i < ((int)data.rrInterval[0]); ++i)
				{
					double nextVal = Convert.ToDouble(data.rrInterval[i+1]);
					total = total + nextVal;
					count++;

					if(hrvr.rrDelegate != null)
					{
						hrvr.rrDelegate(nextVal);
					}
				}
				// Cannot be zero after the loop because the outer check needs a nonzero count; it
				// only guards the division.
				if(count == 0)
				{
					count = 1;
				}
				hrvr.latestRR = (float)total/count;
			}

			hrvr.pulseRate = data.pulsrate;
		}
	}


	/// <summary>
	/// display the data.
	/// </summary>
	/// <param name="Measurement">Measurement.</param>
	protected void displayData(HeartRate_Measurement Measurement)
	{
		// Arms the trace so Update starts a beat the next time its countdown expires.
		m_shouldtick = true;
		
		m_currentrate = Measurement.pulsrate;
		
		s_LabelText = "Pulsrate       : " + Measurement.pulsrate + " bpm\n" +
			"Sensor Location: " + Measurement.SensorLocation + "\n" +
				"Sensor Contact : " + Measurement.SCStatus;
		
		// The "kJ" unit is only added when the energy value is nonzero.
		if(Measurement.energyExpended == (HRM_EnergyExpended)0)
		{
			s_LabelText = s_LabelText + "\nEnergy Expended: " + Measurement.energyExpended;
		}
		else 
		{
			s_LabelText = s_LabelText + "\nEnergy Expended: " + Measurement.energyExpended + " kJ";
		}
		// With no intervals only the zero count is printed and the score lines are left out, so
		// the scores are shown only next to the intervals they came from.
		if(Measurement.rrInterval[0] == (HRM_EnergyExpended)0)
		{
			s_LabelText = s_LabelText + "\nRR-Interval    : " + Measurement.rrInterval[0];
		}
		else 
		{
			for(int i = 0; i < ((int)Measurement.rrInterval[0]); ++i)
			{
				s_LabelText = s_LabelText + "\nRR-Interval[" + (i+1) + "] : " + (Measurement.rrInterval[i+1]) + " ms";
			}
			s_LabelText = s_LabelText + "\nHRV Score : " + algoScore;
			s_LabelText = s_LabelText + "\nRaw Score : " + normalisedScore;
		}
	}	
	
	/// <summary>
	/// Connects to the device.
	/// </summary>
	/// <param name="device">Device.</param>
	public void ConnectDevice(BleDevice device)
	{
		if(b_Loggin) { Debug.Log("HeartRateScene: Connect-Button hit"); }
		
		if(null == m_deviceFoundEvent_5)
		{
			m_deviceFoundEvent_5 = OnDeviceFound;
		}
		// Unsubscribed so devices reported during connecting do not refill the list that is
		// cleared below.
		BluetoothLEPlugin.BleDeviceFoundEvent -= m_deviceFoundEvent_5;
		if(b_Loggin) { Debug.Log("HeartRateScene: BleDeviceFoundEvent unsubscribed"); }
		
		m_status = "connecting...";
		
		if(null == m_deviceConnectedEvent_2)
		{
			m_deviceConnectedEvent_2 = OnDeviceConnected;
		}
		// Removed then re-added so OnDeviceConnected runs once per connect event.
		BluetoothLEPlugin.BleDeviceConnectEvent -= m_deviceConnectedEvent_2;
		if(null == m_deviceConnectedEvent_3 )
		{
			m_deviceConnectedEvent_3 = OnDeviceConnected;
		}
		BluetoothLEPlugin.BleDeviceConnectEvent += m_deviceConnectedEvent_3;
		if(b_Loggin) { Debug.Log("HeartRateScene: BleDeviceConnectEvent un-/resubscribed"); }
		
		device.Connect();
		
		if(m_adresses != null)
		{
			m_adresses.Clear();
		}
		if(connectAnim != null)
		{
			connectAnim.TryConnectDevice(device.Adress);
		}

		
	}

	/// <summary>
	/// Uptate : controls EKG ticks and restats the EKG after the time is up
	/// </summary>
	private void Update()
	{

		if(m_state == MenuState.CONNECTED)
		{
			if(m_tickrate <= 0)
			{
				// Returning here also skips the countdown and updateDelegate until a packet
				// arrives and displayData sets m_shouldtick.
				if(!m_shouldtick) { return; }
				
				m_lastused = 0;
				// Milliseconds per beat at the current rate, with a floor of 1 bpm: 75 bpm gives
				// 60000 / 75 = 800 ms, and 0 bpm is treated as 1, giving 60000 ms.
				m_tickrate = 60*1000/(Math.Max(m_currentrate, 1u));
				
				List<Vector3> header = new List<Vector3>();
				for(int i = 0; i < i_EKGArray.Length; ++i)
				{
					header.Add(new Vector3(i*0.1f, i_EKGArray[i]*0.1f, 1));
				}
				
				// The 25 beat points plus points 25 to 499 of the old trace give a new trace of
				// 500 points again.
				List<Vector3> temp = header;
				temp.AddRange(i_DotArray.GetRange(25, i_DotArray.Count - 25));
				i_DotArray = temp;

				if(lr != null)
				{
					lr.enabled = showMenu;
					for ( int i = 0; i < i_DotArray.Count; ++i )
					{
						lr.SetPosition(i, i_DotArray[i]);
					}
				}
			}
			else
			{
				List<Vector3> temp = new List<Vector3>();
				for(int i = 0; i < 500; ++i)
				{
					// Point i takes the y of point i - 1 from the previous frame, which moves the
					// shape one point right per frame; because m_lastused is at least 0, point 0
					// always takes this flat branch and index -1 is never read.
					if(i <= m_lastused)
					{
						temp.Add(new Vector3(i*0.1f, 0, 0));
					}
					else 
					{
						temp.Add(new Vector3(i_DotArray[i-1].x + 0.1f, i_DotArray[i-1].y, 0));
					}
				}
				m_lastused++;
				
				i_DotArray = temp;

				if(lr != null)
				{
					lr.enabled = showMenu;
					for ( int i = 0; i < i_DotArray.Count; ++i )
					{
						lr.SetPosition(i, i_DotArray[i]);
					}
				}
			}
			
			// Real time is used so the trace keeps moving while the game is paused by ShowMenu.
			m_tickrate = m_tickrate - 1000*(Time.unscaledDeltaTime);
		}

		// Runs every frame whatever the state, except in frames where the early return above
		// fires.
		if(updateDelegate != null)
		{
			updateDelegate();
		}

	}
	//load main story scene and hide.
	protected void StartGame() 
	{
		showMenu = false;
		GlobalConsts.fakeHrvr = false;

		// Scenes load only from build index 0 or 1; elsewhere Play only hides the menu and clears
		// the fake flag.
		if( Application.loadedLevel == 0 || Application.loadedLevel == 1 )
		{	
			if (!GlobalConsts.offlineMode)
			{
				SceneLoader.LoadScene( nextScene, true );
			}
			else
			{
				SceneLoader.LoadScene( offlineModeScene, true );
			}
		}
	}

	//same as startgame but for fakehrv mode.
	protected void StartGameFake() 
	{
		// Unlike StartGame this loads in any scene and sets the global fake flag, so GetHRVScore
		// returns fakeHRV in the next reader that awakes.
		showMenu = false;
		GlobalConsts.fakeHrvr = true;		


		if (!GlobalConsts.offlineMode)
		{
			SceneLoader.LoadScene( nextScene, true );
		}
		else
		{
			SceneLoader.LoadScene( offlineModeScene, true );
		}
	}

	/// <summary>
	/// Returned by GetHRVScore in place of the algorithm score while fakeHRVMode is set.
	/// </summary>
	public float fakeHRV = 0.5f;

	/// <summary>
	/// Called from Update every frame it gets past the early return while the field is set.
	/// </summary>
	protected HRVReader_old.DelegateVoid updateDelegate;

	public bool hideOnConnected;

	public GameObject animPrefab;
	/// <summary>
	/// Optional; each connection step tells it about found, connecting, connected and disconnected
	/// devices by address, with a null check at each call except the one in OnDeviceFound.
	/// </summary>
	public CotSHRMConnectAnim connectAnim;

	/// <summary>
	/// Cached handlers let Start remove and re-add the same subscription, so reloading the scene
	/// does not stack duplicate handlers.
	/// </summary>
	private static BluetoothLEPlugin.HRControlPointFeature m_hRControlPointFeaturedEvent;
	private static BluetoothLEPlugin.BleDeviceDisconnect m_bleDeviceDisconnectedEvent;
	
	// Dictionaries map device names to colour groups, indicated by an integer.
	// Then map that to Chest strip title. 
	private static Dictionary<string, int> Lookup_AddressDictionary = new Dictionary<string, int>(){
		{"68:9E:19:10:FC:00",0},{"20:91:48:B5:8F:12",1},{"68:9E:19:11:B2:FB",2},{"20:91:48:B5:8F:49",3},{"68:9E:19:10:F8:78",4},
		{"68:9E:19:11:05:11",5},{"68:9E:19:10:F8:16",6},{"20:91:48:B5:94:62",7},{"68:9E:19:11:08:12",8},{"68:9E:19:10:F8:4B",9},
		{"20:91:48:B5:B0:1C",10},{"20:91:48:B5:7A:FE",11},{"68:9E:19:10:FC:4D",12},{"68:9E:19:10:F3:3A",13},{"20:91:48:B5:87:20",14},
		{"68:9E:19:10:FC:66",15},{"68:9E:19:11:B2:B3",16},{"20:91:48:B5:82:6A",17},{"68:9E:19:10:F3:5A",18},{"68:9E:19:10:F8:46",19},
		{"20:91:48:B5:82:59",20},{"20:91:48:B5:82:68",21},{"20:91:48:B5:8B:37",22},{"20:91:48:B5:B5:ED",23},{"20:91:48:B5:87:62",24},
		{"68:9E:19:10:F8:66",25},{"20:91:48:B5:B0:75",26},{"68:9E:19:10:FC:42",27},{"68:9E:19:11:B7:14",28},{"68:9E:19:10:F8:02",29},
        {"20:91:48:B5:8F:26",30}};
	
	/// <summary>
	/// Maps device names to group numbers 0 to 67, which LookupBTDeviceAlias turns into labels
	/// numbered one higher.
	/// </summary>
	private static Dictionary<string, int> Lookup_Dictionary  = new Dictionary<string, int>(){
		{"Polar H7 69E46816",0},{"Polar H7 69AFE71C",1},{"Polar H7 682EF412",2},{"Polar H7 69DD0618",3},{"Polar H7 63701111",4},
		{"Polar H7 69DE7A12",5},{"Polar H7 69E37818",6},{"Polar H7 69DE4D1C",7},{"Polar H7 6D431115",8},{"Polar H7 68320D15",9},
		{"Polar H7 6D42691B",10},{"Polar H7 6D380215",11},{"Polar H7 <13 is missing>",12},{"Polar H7 6D38FA1A",13},{"Polar H7 69DE771F",14},
		{"Polar H7 8C24A01F",15},{"Polar H7 8C29E616",16},{"Polar H7 8C295C11",17},{"Polar H7 8C29121B",18},{"Polar H7 8C295B10",19},
		{"Polar H7 8C255C1D",20},{"Polar H7 8C1D8918",21},{"Polar H7 8C295D12",22},{"Polar H7 8C295F14",23},{"Polar H7 8C1D8A19",24},
		{"Polar H7 8C255213",25},{"Polar H7 8C1D8514",26},{"Polar H7 8C1D801F",27},{"Polar H7 8C1E0119",28},{"Polar H7 8C293E1D",29},
		{"Polar H7 8C299D1E",30},{"Polar H7 8C24BD1F",31},{"Polar H7 8C263E1A",32},{"Polar H7 8C1DF81C",33},{"Polar H7 8C1D8110",34},
		{"Polar H7 8C293716",35},{"Polar H7 8C249F1B",36},{"Polar H7 8C2AD412",37},{"Polar H7 8C265B1D",38},{"Polar H7 8C2B071F",39},
		{"Polar H7 8C2B5A11",40},{"Polar H7 90FD0810",41},{"Polar H7 91246712",42},{"Polar H7 9114AE12",43},{"Polar H7 9114141D",44},
		{"Polar H7 91154B1E",45},{"Polar H7 91247D1B",46},{"Polar H7 910F5613",47},{"Polar H7 90FA651C",48},{"Polar H7 91149415",49},
		{"Polar H7 90FC9012",50},{"Polar H7 91130B10",51},{"Polar H7 9114041A",52},{"Polar H7 90FB1C15",53},{"Polar H7 91249115",54},
		{"Polar H7 90FB561B",55},{"Polar H7 90FA5D11",56},{"Polar H7 91220B12",57},{"Polar H7 91249014",58},{"Polar H7 8FBFA911",59},
		{"Polar H7 91223A1A",60},{"Polar H7 90F8EB18",61},{"Polar H7 91232D1B",62},{"Polar H7 91113C18",63},{"Polar H7 91153212",64},
		{"Polar H7 7703F12",65},{"Polar H7 976FC31D",66},{"Polar H7 976EFC1E",67}};

	/// <summary>
	/// Each handler kept in these fields is made from the same static or instance method, so any of
	/// them can remove a subscription that another of them added.
	/// </summary>
	private static BluetoothLEPlugin.BleDeviceFound m_deviceFoundEvent_1;
	private static BluetoothLEPlugin.BleDeviceFound m_deviceFoundEvent_2;
	
	private static BluetoothLEPlugin.BleReadyForSync m_readyForSyncEvent;
	private static BluetoothLEPlugin.BleDeviceConnect m_deviceConnectedEvent_1;
	private static HeartRate.HRMDataReceived m_HRMDataReceived_1;
	private static HeartRate.HRMDataReceived m_HRMDataReceived_2;
	
	private static BluetoothLEPlugin.BleReadyForSync m_readyForSyncEvent_1;
	private static BluetoothLEPlugin.BleDeviceFound m_deviceFoundEvent_3;
	private static BluetoothLEPlugin.BleDeviceFound m_deviceFoundEvent_4;
	private static BluetoothLEPlugin.BleDeviceFound m_deviceFoundEvent_5;
	private static BluetoothLEPlugin.BleDeviceConnect m_deviceConnectedEvent_2;
	private static BluetoothLEPlugin.BleDeviceConnect m_deviceConnectedEvent_3;
}
