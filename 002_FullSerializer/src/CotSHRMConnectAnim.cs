/*
 * Drives the device search and connection screen on top of the crystal bookkeeping inherited from
 * CotSHRMConnectAnimBase. Each override calls the base method to update the device collections and
 * timers, then sets animator bools, status text and sounds for the searching, connecting,
 * connected and disconnected states. Devices are laid out as crystals spaced by crystalInterval
 * along a follow target. Panning moves that target and parks the crystals scrolled past it on the
 * side target. Status text goes through SetText, which can hold a message back until Update has
 * counted messageTimer down.
 */
using FP_Byte = System.Byte;
using FP_float = System.Single;
using FP_int = System.Int32;
using FP_uint = System.UInt32;
using UnityEngine;
using System.Collections.Generic;
using Vectrosity;
using TouchScript.Gestures.TransformGestures;


public class CotSHRMConnectAnim : CotSHRMConnectAnimBase
{
    public AnimEventController mainAnim;
    public AnimEventController subAnim;
    public AnimEventController doorAnim;
    public AnimatorTriggerer radarAnim;
    public AnimatorTriggerer beamAnim;
    public AnimatorTriggerer textAnim;
    public AnimatorTriggerer bgAnim;
    public AnimatorTriggerer refreshbtnAnim;

    public GameObject crystalTargetToFollow;
    public GameObject crystalTargetToFollowSide;

    public Transform crystalParent;

    public GameObject crystalPrefab;
    /// <summary>
    /// Nonzero values are passed to the main animator as "Type" in StartAnim, and doorAnim is
    /// driven only when this is 0.
    /// </summary>
    public int animType;

    /// <summary>
    /// Offset between neighbouring crystals; the scroll limit and the hide count use only the
    /// absolute value of its z part.
    /// </summary>
    public Vector3 crystalInterval = new Vector3(0, 0, -1);

    public bool hideGemsOnConnect = true;

    public TouchScript.Layers.StandardLayer tsCamLayer;
    public TransformGesture panBox;

    public TextBouncer connectionText;
    public AnimEventController connectionTextAnim;
    /// <summary>
    /// While this is positive, SetText stores new text instead of showing it; Update counts it down
    /// each frame.
    /// </summary>
    protected float messageTimer = 0;
    /// <summary>
    /// Holds only the latest stored text, so a newer call overwrites an earlier one that was never
    /// shown.
    /// </summary>
    protected string messageBuffer = string.Empty;

    public SoundObject soundSearching;
    public SoundObject soundConnecting;
    public SoundObject soundConnected;
    public SoundObject soundDisonnected;
    public SoundObject soundTapRefresh;
    public AudioSource audioSource;

    /// <summary>
    /// Scroll offset applied to crystalTargetToFollow; only y changes, and it is fed from the z
    /// part of pan deltas.
    /// </summary>
    protected Vector3 currScrollDelta;
    /// <summary>
    /// Upper scroll bound, kept in z and raised by AddDevice once there are more than three
    /// devices; minScroll.z is the lower bound.
    /// </summary>
    protected Vector3 maxScroll = new Vector3();
    protected Vector3 minScroll = new Vector3();
    protected float maxY;
    /// <summary>
    /// Number of leading crystals currently sent to the side target, so OnPan reassigns targets
    /// only when this count changes.
    /// </summary>
    protected int numToHide;
    /// <summary>
    /// Makes the full animation start in StartAnim run once; later calls only restart the looping
    /// audio and the text.
    /// </summary>
    protected bool hasStarted;

    public override void OnTapRefresh()
    {
        base.OnTapRefresh();
        // The tap sound plays even when the base call declines to refresh, as it does during the
        // connected countdown.
        if (soundTapRefresh)
        {
            SoundManager.PlayAudio(soundTapRefresh, false);
        }
    }

    /// <summary>
    /// Shows val at once when no message is being held and restarts the text animation; otherwise
    /// val is stored for Update to show after messageTimer drops below zero. Does nothing without
    /// connectionText.
    /// </summary>
    public void SetText(string val)
    {
        if (connectionText == null)
        {
            return;
        }

        connectionText.gameObject.SetActive(true);

        if (messageTimer <= 0)
        {
            connectionText.text = val;
            messageTimer = 0;
            messageBuffer = string.Empty;
            if (connectionTextAnim != null)
            {
                connectionTextAnim.TriggerStart();
            }
        }
        else
        {
            messageBuffer = val;
        }
    }

    public void DebugAddDevice()
    {
        AddDevice("uuid" + Random.Range(100, 999).ToString(), "device_" + Random.Range(10, 99));
    }

    public override void OnPan(Vector3 delta)
    {
        // The pan's z delta accumulates into scroll y and is clamped to the range from minScroll.z
        // to maxScroll.z.
        currScrollDelta.y += delta.z;
        if (currScrollDelta.y > maxScroll.z)
        {
            currScrollDelta.y = maxScroll.z;
        }
        if(currScrollDelta.y < minScroll.z)
        {
            currScrollDelta.y = minScroll.z;
        }

        crystalTargetToFollow.transform.localPosition = currScrollDelta;

        // Worked case: with crystalInterval z of -1 and a scroll of 2.5, numHide is floor(2.5 / 1)
        // = 2. The first two crystals in bleDevicesList then follow the side target and the rest
        // follow the main target.
        float absInterval = Mathf.Abs(crystalInterval.z);
        float currDist = currScrollDelta.magnitude;
        int numHide = Mathf.FloorToInt(currDist / absInterval);

        // Reassignment is skipped when there is no side target, and also when the hide count has
        // not changed since the last pan.
        if (crystalTargetToFollowSide != null && numHide >= 0 && numHide != numToHide)
        {
            for (int i = 0; i < bleDevicesList.Count; ++i)
            {
                if ((i + 1) > numHide)
                {
                    bleDevicesList[i].SetTargetToFollow(crystalTargetToFollow);
                }
                else
                {
                    bleDevicesList[i].SetTargetToFollow(crystalTargetToFollowSide);
                }
            }

            numToHide = numHide;
        }
    }

    /// <summary>
    /// Resets only the stored offset; the follow target's position and numToHide change on the next
    /// OnPan.
    /// </summary>
    public void ResetScrollDelta()
    {
        currScrollDelta = Vector3.zero;
    }

    public override void DoHideAnim()
    {
        // The base starts the five-second destroy countdown and hides every crystal before the
        // animators below are turned off.
        base.DoHideAnim();

        if (refreshbtnAnim != null)
        {
            refreshbtnAnim.BoolPlayFalse();
        }

        if (bgAnim != null)
        {
            bgAnim.BoolPlayFalse();
            bgAnim.SetBool("Solid", false);
        }

        if (textAnim != null)
        {
            textAnim.TriggerEnd();
        }

        // Without mainAnim, OnMainAnimEndCB runs at once. Because the base has just installed the
        // hide countdown, it forces timer to -1 and the object is destroyed now rather than after
        // five seconds.
        if (mainAnim != null)
        {
            mainAnim.BoolPlayFalse();
        }
        else { OnMainAnimEndCB(); }

        if (subAnim != null)
        {
            subAnim.BoolPlayFalse();
        }

        if (connectionTextAnim != null)
        {
            connectionTextAnim.BoolPlayFalse();
        }
    }

    public override ConnectingCrystalController AddDevice(string macAddress, string deviceName = "")
    {
        // The base returns null for an address that is already listed, so a duplicate changes no
        // text, layout or sound.
        ConnectingCrystalController controller = base.AddDevice(macAddress, deviceName);
        if (controller == null)
        {
            return null;
        }

        SetText("Searching");

        // Three crystals fit without scrolling, and each extra one adds one interval of range; for
        // example, five devices at interval z -1 give maxScroll.z = 2.
        if (bleDevicesList.Count > 3)
        {
            maxScroll.z = Mathf.Abs((bleDevicesList.Count - 3) * crystalInterval.z);
        }

        // minDeviceToShow is 2 unless SetMinDeviceToShow changes it.
        if (bleDevices.Count >= minDeviceToShow)
        {
            if (textAnim != null)
            {
                textAnim.TriggerEnd();
                textAnim.SetIntParam(s_state, 1);
                textAnim.TriggerStart();
            }

            Vector3 currCrystalInterval = Vector3.zero;
            // When the second device arrives, the first one, which sat on the side target, joins
            // the row. Both show their names and get offsets of zero and one interval in
            // dictionary enumeration order.
            if (bleDevices.Count == 2)
            {
                foreach (KeyValuePair<string, ConnectingCrystalController> pair in bleDevices)
                {
                    pair.Value.ShowDeviceName(true);
                    pair.Value.SetIsMultiple(true);
                    pair.Value.SetCrystalInterval(currCrystalInterval, crystalTargetToFollow);
                    currCrystalInterval += crystalInterval;
                }
            }
            else
            {
                // Each later device places only its own crystal, at count - 1 intervals; the third
                // gets 2 * crystalInterval.
                currCrystalInterval = crystalInterval * (bleDevices.Count - 1);
                controller.ShowDeviceName(true);
                controller.SetIsMultiple(true);
                controller.SetCrystalInterval(currCrystalInterval, crystalTargetToFollow);
            }
            if (mainAnim != null)
            {
                mainAnim.SetBool("Multiple", true);
            }
            if (subAnim != null)
            {
                subAnim.SetBool("Multiple", true);
            }
        }
        else
        {
            // Below the threshold, the lone device goes to the side target with its name hidden
            // and is snapped there at once.
            controller.ShowDeviceName(false);
            controller.SetIsMultiple(true);
            controller.SetCrystalInterval(Vector3.zero, crystalTargetToFollowSide);
            controller.transform.position = crystalTargetToFollowSide.transform.position;
            SoundManager.PlayAudio(soundConnecting, false);
        }

        if (mainAnim != null)
        {
            mainAnim.SetBool("Found", true);
        }

        return controller;
    }

    public override ConnectingCrystalController TryConnectDevice(string uuid)
    {
        ConnectingCrystalController controller = base.TryConnectDevice(uuid);
        // Text and sound change before the null check, so they also happen for an unknown uuid;
        // with hideGemsOnConnect the gems are still moved aside in that case.
        SetText("Connecting");
        SoundManager.PlayAudio(soundConnecting, false);

        if (controller == null)
        {
            if (hideGemsOnConnect)
            {
                HideGems();
            }
            return null;
        }

        // Without hiding, only the chosen crystal plays its connect attempt; with hiding, every
        // crystal moves to the side target.
        if (!hideGemsOnConnect)
        {
            controller.DoDeviceTryConnect();
            controller.ShowDeviceName(false);
        }
        else
        {
            HideGems();
        }

        if (textAnim != null)
        {
            textAnim.TriggerEnd();
        }

        if (radarAnim != null)
        {
            radarAnim.SetBool(s_locked, true);
        }
        if (beamAnim != null)
        {
            beamAnim.SetBool(s_locked, true);
        }
        return controller;
    }

    public override ConnectingCrystalController ConnectDevice(string uuid, GlobalConsts.DelegateVoid onDoneAnim = null)
    {
        // Read before base.ConnectDevice sets connected to true, so the connected sound plays only
        // when changing from not connected.
        bool firstTime = !connected;
        ConnectingCrystalController controller = base.ConnectDevice(uuid, onDoneAnim);

        if (bleDevices == null)
        {
            AddDevice(uuid);
        }

        if (controller == null)
        {
            return null;
        }
        if (audioSource != null)
        {
            // Stops the looping searching sound that StartAnim started.
            audioSource.Stop();
        }

        SetText("Connected!");
        if (firstTime)
        {
            SoundManager.PlayAudio(soundConnected, false);
        }
        controller.DoDeviceConnect();

        if (hideGemsOnConnect)
        {
            HideGems();
        }

        if (beamAnim != null)
        {
            beamAnim.TriggerEnd();
            beamAnim.SetBool(s_locked, false);
            beamAnim.BoolPlayFalse();
        }
        // Without mainAnim, OnMainAnimEndCB fires the stored onDoneAnim callback now and cuts the
        // connected countdown short by forcing timer to -1.
        if (mainAnim != null)
        {
            mainAnim.BoolPlayFalse();
        }
        else { OnMainAnimEndCB(); }
        if (subAnim != null)
        {
            subAnim.BoolPlayFalse();
        }

        // The door animation belongs only to animType 0, matching StartAnim.
        if (doorAnim != null && animType == 0)
        {
            doorAnim.BoolPlayFalse();
        }

        return controller;
    }

    /// <summary>
    /// Sends every crystal to the side target and closes the sub animation; does nothing before any
    /// device has been added.
    /// </summary>
    public void HideGems()
    {
        if (bleDevices == null)
        {
            return;
        }

        foreach (KeyValuePair<string, ConnectingCrystalController> pair in bleDevices)
        {
            pair.Value.SetTargetToFollow(crystalTargetToFollowSide);
        }

        if (subAnim != null)
        {
            subAnim.BoolPlayFalse();
        }
    }

    public override ConnectingCrystalController DisconnectDevice(string uuid)
    {
        // Animator bools, text and sound reset before the base lookup, so they change even for an
        // unknown uuid; beam and radar restart only for a known device.
        if (mainAnim != null)
        {
            mainAnim.BoolPlayFalse("Found");
        }
        if (mainAnim != null)
        {
            mainAnim.BoolPlayFalse("Multiple");
        }
        if (subAnim != null)
        {
            subAnim.BoolPlayFalse("Multiple");
        }

        SetText("Disconnected");
        SoundManager.PlayAudio(soundDisonnected, false);

        ConnectingCrystalController controller = base.DisconnectDevice(uuid);
        if (controller == null)
        {
            return controller;
        }
        if (beamAnim != null)
        {
            beamAnim.TriggerEnd();
            beamAnim.BoolPlayTrue();
        }
        if (radarAnim != null)
        {
            radarAnim.SetBool(s_locked, false);
        }
        return controller;
    }

    public override void StartAnim()
    {
        // On every call the searching clip replaces whatever audioSource was playing and loops
        // until ConnectDevice stops it.
        if (audioSource != null && soundSearching != null && soundSearching.audioClip != null)
        {
            audioSource.Stop();
            audioSource.clip = soundSearching.audioClip;
            audioSource.volume = soundSearching.volume;
            audioSource.loop = true;
            audioSource.Play();
        }

        if (hasStarted)
        {
            SetText("Searching");
            return;
        }

        hasStarted = true;
        SetText("Searching");

        if (mainAnim != null)
        {
            mainAnim.BoolPlayTrue();

            // Type 0 leaves the animator's Type parameter untouched.
            if (animType != default(int))
            {
                mainAnim.SetIntParam("Type", animType);
            }

            mainAnim.BoolPlayFalse("Connected");
            mainAnim.BoolPlayFalse("Found");
        }

        if (doorAnim != null && animType == 0)
        {
            doorAnim.BoolPlayTrue();
        }

        if (subAnim != null)
        {
            subAnim.BoolPlayTrue();
        }

        if (radarAnim != null)
        {
            radarAnim.BoolPlayTrue();
        }

        if (refreshbtnAnim != null)
        {
            refreshbtnAnim.BoolPlayTrue();
        }

        if (textAnim != null)
        {
            textAnim.SetIntParam(s_state, 0);
            textAnim.TriggerStart();
        }

        // The background is set solid when the connector reports it is on its connection screen,
        // and otherwise plays its normal animation.
        if (connector != null && bgAnim != null)
        {
            if (connector.GetIsOnConnectionScreen())
            {
                bgAnim.SetBool("Solid", true);
            }
            else
            {
                bgAnim.BoolPlayTrue();
            }
        }

        if (connectionTextAnim != null)
        {
            connectionTextAnim.BoolPlayTrue();
        }
    }

    /// <summary>
    /// Falls back to this object's transform as the crystal parent and to that parent's object as
    /// the follow target, so OnPan and AddDevice always have a target, then claims the connector
    /// through AwakeInit.
    /// </summary>
    protected void Awake()
    {
        if (crystalParent == null)
        {
            crystalParent = transform;
        }

        if (crystalTargetToFollow == null)
        {
            crystalTargetToFollow = crystalParent.gameObject;
        }

        AwakeInit();

        if (connectionTextAnim != null)
        {
            connectionText.text = string.Empty;
        }
    }

    protected void Start()
    {
        StartInit();

        if (mainAnim != null)
        {
            // When the main animation ends, OnMainAnimEndCB completes any pending connected
            // callback and finishes the running countdown.
            mainAnim.AddOnEndCB(OnMainAnimEndCB);
        }
        CheckTSLayer();
        if (panBox != null)
        {
            // Subscribing to Transformed, together with the camera layer, lets pans on the
            // box reach OnPan even when this object is not directly under the gesture.
            panBox.Transformed += OnTSTransformGesture;
        }
    }

    /// <summary>
    /// Runs the base countdown step, then counts messageTimer down. Once it drops below zero, held
    /// text is shown through SetText, which sets the timer back to zero.
    /// </summary>
    protected void Update()
    {
        if (updateDelegate != null)
        {
            updateDelegate();
        }

        if (connectionText != null && messageTimer >= 0)
        {
            messageTimer -= Time.deltaTime;
            if (messageTimer < 0 && messageBuffer != string.Empty)
            {
                SetText(messageBuffer);
            }
        }
    }

    /// <summary>
    /// Registers the camera layer with TouchScript's LayerManager so that gestures seen through
    /// that camera are delivered; does nothing if either one is missing.
    /// </summary>
    protected void CheckTSLayer()
    {
        if (TouchScript.LayerManager.Instance == null || tsCamLayer == null)
        {
            return;
        }
        else
        {
            Debug.LogWarning("CheckTSLayer");
        }

        TouchScript.LayerManager.Instance.AddLayer(tsCamLayer);
    }

    /// <summary>
    /// For TouchScript layer manager to take this as event even when not directly below the gesture object.
    /// </summary>
	virtual public void OnTSTransformGesture(object sender, System.EventArgs e)
    {
        // DeltaPosition goes straight to OnPan, which scrolls using only its z part.
        TransformGesture transformGesture = sender as TransformGesture;
        OnPan(transformGesture.DeltaPosition);
    }
}
