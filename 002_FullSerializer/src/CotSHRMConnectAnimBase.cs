/*
 * Keeps a connection screen's discovered devices as crystal objects, held in a dictionary keyed by
 * MAC address and in a list in arrival order. It moves them through the add, try-connect, connect
 * and disconnect steps. Timed phases run through updateDelegate, which Update calls every frame:
 * ConnectDevice starts a countdown that fires the caller's callback, and DoHideAnim starts a
 * five-second countdown that destroys the object. OnMainAnimEndCB can end either countdown early.
 * Level-select input and scrolling are locked from StartInit until the hide countdown ends or
 * OnDestroy runs.
 */
using FP_Byte = System.Byte;
using FP_float = System.Single;
using FP_int = System.Int32;
using FP_uint = System.UInt32;
using UnityEngine;
using Vectrosity;
using System.Collections.Generic;
using UnityEngine.SceneManagement;

public class CotSHRMConnectAnimBase : MonoBehaviour
{
    /// <summary>
    /// Animator parameter names shared with subclasses.
    /// </summary>
    protected const string s_state = "State";
    protected const string s_locked = "Locked";

    public GameObject devicePrefab;

    public HRVReader connector;
    public TouchscriptButton refreshBtn;

    public bool debug = false;

    /// <summary>
    /// Keyed by MAC address and created by the first AddDevice, so null means no device has been
    /// added yet.
    /// </summary>
    protected Dictionary<string, ConnectingCrystalController> bleDevices;
    /// <summary>
    /// The same controllers in the order they were added; subclasses use the index to decide scroll
    /// hiding.
    /// </summary>
    protected List<ConnectingCrystalController> bleDevicesList;

    protected GUISkin m_skin;

    /// <summary>
    /// Callback stored by ConnectDevice. It fires once, from whichever comes first: the end of the
    /// connected countdown, the end of the main animation, or OnDestroy. It is cleared after
    /// firing.
    /// </summary>
    protected GlobalConsts.DelegateVoid onDoneConnectedAnim;

    /// <summary>
    /// Per-frame step run by Update: the connected countdown, the hide-and-destroy countdown, or
    /// null when idle.
    /// </summary>
    protected GlobalConsts.DelegateVoid updateDelegate;
    protected GlobalConsts.DelegateVoid onDeviceAdd;

    /// <summary>
    /// Seconds the connected countdown waits before firing onDoneConnectedAnim.
    /// </summary>
    public float connectedAnimTimer = 3;
    protected float timer = 0;

    protected bool connected = false;

    //----------DEBUG
    protected string debugString = string.Empty;
    protected string bufferUuid = string.Empty;
    protected string bufferDispName = string.Empty;
    //----------DEBUG
    protected int minDeviceToShow = 2;

    public void SetMinDeviceToShow(int val)
    {
        minDeviceToShow = val;
    }

    public bool GetIsConnected()
    {
        return connected;
    }

    public void AddOnDeviceAdd(GlobalConsts.DelegateVoid del)
    {
        onDeviceAdd += del;
    }
    public void RemoveOnDeviceAdd(GlobalConsts.DelegateVoid del)
    {
        onDeviceAdd -= del;
    }

    virtual public void OnPan(Vector3 delta)
    { }

    public void OnTapCrystal(string macAddress)
    {
        if (connector == null)
        {
            return;
        }

        // Passes the tapped crystal's address on to the connector; does nothing without one.
        connector.TryConnectDevice(macAddress);
    }
    virtual public void OnTapRefresh()
    {
        if (Debug.isDebugBuild)
        {
            Debug.Log("TapRefresh");
        }

        // Delegate equality compares target and method, so this matches while the connected
        // countdown is running, and refresh is ignored during it.
        if (connector == null || updateDelegate == new GlobalConsts.DelegateVoid(UpdateConnectedAnimTimer))
        {
            //don't refresh
            return;
        }

        connector.SetShowPreferredOnly(false);
        connector.OnTapRefresh();
    }

    /// <summary>
    /// Starts a five-second countdown that replaces any connected countdown and tells each crystal
    /// to hide. UpdateHideAndDestroyAnim then releases input and destroys this object.
    /// </summary>
    virtual public void DoHideAnim()
    {
        timer = 5;
        updateDelegate = UpdateHideAndDestroyAnim;

        if (bleDevicesList != null)
        {
            foreach(ConnectingCrystalController controller in bleDevicesList)
            {
                controller.HideDevice();
            }
        }
    }

    /// <summary>
    /// Return number of devices listed in this animation.
    /// </summary>
    public int GetDeviceNum()
    {
        if (bleDevices == null)
        {
            return 0;
        }
        return bleDevices.Count;
    }

    /// <summary>
    /// Returns null for an address already present or a failed instantiation, and an empty name
    /// falls back to the address. The crystal is parented here with zeroed local position and
    /// rotation and unit scale. onDeviceAdd listeners run only after the crystal is in both
    /// collections.
    /// </summary>
    virtual public ConnectingCrystalController AddDevice(string macAddress, string deviceName = "")
    {
        if (bleDevices == null)
        {
            bleDevices = new Dictionary<string, ConnectingCrystalController>();
        }

        if (bleDevices.ContainsKey(macAddress))
        {
            return null;
        }

        if (deviceName == string.Empty)
        {
            deviceName = macAddress;
        }

        GameObject crystalObj = Instantiate(devicePrefab);
        if (crystalObj == null)
        {
            return null;
        }

        crystalObj.SetActive(true);

        ConnectingCrystalController controller = crystalObj.GetComponent<ConnectingCrystalController>();
        controller.SetNames(macAddress, deviceName);
        controller.connectAnim = this;
        bleDevices.Add(macAddress, controller);

        crystalObj.transform.SetParent(transform);
        crystalObj.transform.localPosition = crystalObj.transform.localEulerAngles = Vector3.zero;
        crystalObj.transform.localScale = Vector3.one;

        if (bleDevicesList == null)
        {
            bleDevicesList = new List<ConnectingCrystalController>();
        }
        bleDevicesList.Add(controller);

        if (onDeviceAdd != null)
        {
            onDeviceAdd();
        }

        return controller;
    }

    virtual public ConnectingCrystalController TryConnectDevice(string macAddress)
    {
        ConnectingCrystalController controller = null;
        if (bleDevices == null)
        {
            // If there are no devices yet, the address is added first through the possibly
            // overridden AddDevice, so a first request still yields a crystal.
            AddDevice(macAddress);
        }

        if (!bleDevices.TryGetValue(macAddress, out controller))
        {
            return null;
        }

        return controller;
    }

    virtual public ConnectingCrystalController ConnectDevice(string macAddress, GlobalConsts.DelegateVoid onDoneAnim = null)
    {
        // Set before the lookup, so connected is true even when the address is unknown and null is
        // returned.
        connected = true;

        ConnectingCrystalController controller = null;
        if (bleDevices == null)
        {
            AddDevice(macAddress);
        }

        if (!bleDevices.TryGetValue(macAddress, out controller))
        {
            return null;
        }

        // On success this replaces any running step, and the new callback replaces any earlier one
        // without firing it.
        updateDelegate = UpdateConnectedAnimTimer;
        timer = connectedAnimTimer;
        onDoneConnectedAnim = onDoneAnim;
        return controller;
    }

    virtual public ConnectingCrystalController DisconnectDevice(string macAddress)
    {
        // Cleared even for an unknown address, while the running countdown stops only for a known
        // device; a pending onDoneConnectedAnim is kept.
        connected = false;

        ConnectingCrystalController controller = null;
        if (bleDevices == null)
        {
            return null;
        }

        if (!bleDevices.TryGetValue(macAddress, out controller))
        {
            return null;
        }
        else
        {
            controller.DoDeviceDisconnect();
        }

        updateDelegate = null;
        return controller;
    }

    /// <summary>
    /// Removes every crystal and empties both collections; the collections stay allocated, so later
    /// AddDevice calls reuse them.
    /// </summary>
    public void ClearDevices()
    {
        if (bleDevices == null)
        {
            return;
        }

        foreach (KeyValuePair<string, ConnectingCrystalController> pair in bleDevices)
        {
            if (pair.Value != null)
            {
                pair.Value.RemoveDevice();
            }
        }

        bleDevices.Clear();
        if (bleDevicesList != null)
        {
            bleDevicesList.Clear();
        }
    }

    virtual public void StartAnim()
    { }

    void OnDestroy()
    {
        // A callback still pending from ConnectDevice fires here so its caller is not left
        // waiting; the connector slot is released only if it still points at this object.
        if (onDoneConnectedAnim != null)
        {
            onDoneConnectedAnim();
        }

        onDoneConnectedAnim = null;

        if (connector != null && connector.connectAnim == this)
        {
            connector.connectAnim = null;
        }

        LevelSelectController.SetCanInput(true);
        LevelSelectController.LockScrolling(false);
    }

    protected void Awake()
    {
        AwakeInit();
    }

    protected void Start()
    {
        StartInit();
    }

    protected void Update()
    {
        if (updateDelegate != null)
        {
            updateDelegate();
        }
    }

    protected void AwakeInit()
    {
        // Claims the shared HRVReader only when none is assigned, and registers as its connectAnim
        // only if that slot is empty.
        if (connector == null)
        {
            connector = HRVReader.GetInstance();
            if (connector != null && connector.connectAnim == null)
            {
                connector.connectAnim = this;
            }
        }
    }

    protected void StartInit()
    {
        // Repeats the claim in case the instance did not exist at Awake, then copies its skin for
        // the debug GUI.
        if (connector == null)
        {
            connector = HRVReader.GetInstance();
            if (connector != null && connector.connectAnim == null)
            {
                connector.connectAnim = this;
            }
        }

        if (connector != null)
        {
            m_skin = connector.m_skin;
        }

        if (refreshBtn != null)
        {
            refreshBtn.AddOnTap(OnTapRefresh);
        }

        // Level-select input stays locked until UpdateHideAndDestroyAnim or OnDestroy unlocks it.
        LevelSelectController.SetCanInput(false);
        LevelSelectController.LockScrolling(true);
    }

    void OnGUI()
    {
        if (!debug)
        {
            return;
        }

        float centerY = Screen.height * 0.5f;

        GUI.skin = m_skin;
        GUIStyle style = GUI.skin.GetStyle("Label_left");

        Vector2 size = m_skin.GetStyle("Button").CalcSize(new GUIContent("Update"));

        if (GUI.Button(new Rect(Screen.width * 3 / 4 - size.x / 2f - 10f, centerY + 10f, size.x + 20f, size.y + 20f), "Add"))
        {
            // The debug buttons below all act on the last random address created by Add.
            debugString = Random.Range(0, int.MaxValue).ToString();
            AddDevice("RandomMac " + debugString, "Randomname " + debugString);
        }

        if (GUI.Button(new Rect(Screen.width / 4 - size.x / 2f - 10f, centerY + size.y + 10f, size.x + 20f, size.y + 20f), "TryConnect"))
        {
            TryConnectDevice(debugString);
        }

        if (GUI.Button(new Rect(Screen.width * 3 / 4 - size.x / 2f - 10f, centerY + size.y + 10f, size.x + 20f, size.y + 20f), "Connected"))
        {
            ConnectDevice(debugString);
        }

        if (GUI.Button(new Rect(Screen.width / 4 - size.x / 2f - 10f, centerY + 2f * size.y + 10f, size.x + 20f, size.y + 20f), "Disconnected"))
        {
            DisconnectDevice(debugString);
        }

        if (GUI.Button(new Rect(Screen.width / 4 - size.x / 2f - 10f, centerY + 10f * size.y + 10f, size.x + 20f, size.y + 20f), "scene"))
        {
            SceneLoader.LoadScene(SceneEnum.LoginScreen_Portrait);
        }
    }

    protected void UpdateConnectedAnimTimer()
    {
        // Each call subtracts Time.fixedDeltaTime; once timer reaches zero or less, the step
        // removes itself and fires the stored callback once.
        timer -= Time.fixedDeltaTime;
        if (timer > 0)
        {
            return;
        }

        updateDelegate = null;
        if (onDoneConnectedAnim != null)
        {
            onDoneConnectedAnim();
        }

        onDoneConnectedAnim = null;
    }

    protected void UpdateHideAndDestroyAnim()
    {
        // After DoHideAnim sets timer to 5, this counts down by frame time, then unlocks input,
        // clears the pause flag and destroys the object, which then runs OnDestroy.
        timer -= Time.deltaTime;

        if (timer > 0)
        {
            return;
        }

        LevelSelectController.SetCanInput(true);
        LevelSelectController.LockScrolling(false);

        updateDelegate = null;

        GlobalConsts.gamePause = false;
        Destroy(gameObject);
    }

    /// <summary>
    /// Fires the pending callback, then runs the current step once with timer forced to -1 so it
    /// finishes at once. The connected countdown simply removes itself, while the hide countdown
    /// destroys the object.
    /// </summary>
    protected void OnMainAnimEndCB()
    {
        if (onDoneConnectedAnim != null)
        {
            onDoneConnectedAnim();
        }
        onDoneConnectedAnim = null;

        if (updateDelegate != null)
        {
            timer = -1;
            updateDelegate();
            //update once to skip waiting for timer.
        }
    }
}
