using System;
using TouchScript.Gestures;
using UnityEngine;
using UnityEngine.UI;

/// <summary>
/// Responsible for logic to see a BLE device and connecting to it.
/// </summary>
public class ConnectingCrystalController : MonoBehaviour
{
			#region const
	public const string s_chosen = "Chosen";
	public const string s_multiple = "Multiple";
			#endregion
			#region Public Variables
	public AnimatorTriggerer anim;

	public BleDevice bleDevice;
	public string deviceAlias;
	public string deviceMac;

	public Text deviceNameTxt;
	public TextBouncer deviceNameTxtBouncer;
				
	public bool isMultple=false;

    public CotSHRMConnectAnimBase connectAnim;

    public Vector3 crystalInterval = new Vector3();
			#endregion

			#region Private Variables
	protected float deadTimer = 0.0f;
	protected GlobalConsts.DelegateVoid updateDelegate;

	protected TargetFollower targetFollower;

	protected GameObject targetToFollow;
			#endregion
			
	public void SetTargetToFollow(GameObject targ)
	{
		if (targetFollower == null)
			return;
		
		// Only retargets when following the stored target; a temporary target set by
		// DoDeviceTryConnect is left in place.
		if (targetFollower.target == targetToFollow)
			targetFollower.target = targ;
		
		targetToFollow = targ;
	}

			#region Public functions
	/// <summary>
	/// Sets the crystal interval (distance it needs to be away from the target it is following).
	/// If target is null then we default the target to be the parent of the crystal.
	/// </summary>
	/// <param name="val">Value.</param>
	public void SetCrystalInterval(Vector3 val, GameObject target=null)
	{
		crystalInterval = val;
		if (targetFollower == null)
			return;
		targetFollower.offset = crystalInterval;

		// Set target to be parent from default.
		if (target != null)
		{
			targetFollower.target = target;
		}
		else if (targetFollower.target == null)
		{
			// Needs a parent when no target is given and none is set.
			targetFollower.target = gameObject.transform.parent.gameObject;
		}
		
		targetToFollow = targetFollower.target;
		targetFollower.StartFollowing ();
	}

	public void ShowDeviceName(bool val = true)
	{
		if (deviceNameTxt != null)
			deviceNameTxt.gameObject.SetActive(val);
		
		if (deviceNameTxtBouncer != null)
			deviceNameTxtBouncer.gameObject.SetActive(val);
	}
	
			/// <summary>
			/// Sets the name of the device to provided name and MAC address.
			/// </summary>
			/// <param name="macAddress">MAC Address</param>
			/// <param name="alias">Name of device sent.</param>
	public void SetNames(string macAddress, string alias="")
	{
		deviceMac = macAddress;
		// An empty alias falls back to the MAC for deviceAlias, which the text fields show.
		if (alias == string.Empty)
		{
			deviceAlias = macAddress;
		}
		else
		{
			deviceAlias = alias;
		}
		
		if (deviceNameTxt != null)
		{
			deviceNameTxt.text = deviceAlias;
		}
		if (deviceNameTxtBouncer != null)
		{
			deviceNameTxtBouncer.text = deviceAlias;
		}
	}
	
			/// <summary>
			/// Make the device appear on screen while not connected.
			/// </summary>
	public void ShowDevice()
	{
		if (anim != null)
		{
			anim.BoolPlayTrue();
		}
	}
	
			/// <summary>
			/// Hide specified device.
			/// </summary>
	public void HideDevice()
	{
		if (anim != null)
		{
			anim.BoolPlayFalse();
		}
	}
	
			/// <summary>
			/// Remove the device from the status quo.
			/// </summary>
	public void RemoveDevice()
	{
		// The crystal lingers five seconds for the hide animation before UpdateDeadTime destroys
		// it.
		deadTimer = 5.0f;
		updateDelegate = UpdateDeadTime;
		if (anim != null)
		{
			anim.BoolPlayFalse();
		}

        // Cleared so taps and pans on a dying crystal are ignored.
        connectAnim = null;
    }
	
			/// <summary>
			/// Turns the crystal from appearing to try to connect.
			/// </summary>
	public void DoDeviceTryConnect()
	{
		if (anim == null)
			return;
		
		anim.SetBool(s_chosen, true);

		// Stop crystal following than where the mouse is.
		if (targetFollower == null)
			return;
		// Moves the chosen crystal onto its parent; DoDeviceDisconnect restores offset and target.
		targetFollower.offset = Vector3.zero;
		targetFollower.target = gameObject.transform.parent.gameObject;
	}
	
			/// <summary>
			/// Makes the device indicate that it is connected. Used after connection is completed.
			/// </summary>
	public void DoDeviceConnect()
	{
		if (anim == null)
			return;
		
		anim.BoolPlayTrue();
	}
	
			/// <summary>
			/// Makes the device indicate that it is disconnected. Used after connection is broken.
			/// </summary>
	public void DoDeviceDisconnect()
	{
		if (anim == null)
			return;
		
		anim.BoolPlayFalse();
		
		anim.SetBool(s_chosen, false);

		// Return crystal to original.
		if (targetFollower != null)
		{
			targetFollower.offset = crystalInterval;
			targetFollower.target = targetToFollow;
		}
	}

	public void SetIsMultiple(bool val)
	{
		isMultple = val;
		if (anim == null)
			return;
		
		anim.SetBool(s_multiple, val);
	}

    // Provides functionality to be able to select a crystal.
    public void OnTap(object sender, GestureStateChangeEventArgs e)
    {
        // Only a finished tap selects; other state changes are ignored.
        if (e.State != Gesture.GestureState.Ended)
        {
            return;
        }
        if (connectAnim == null)
            return;

        if (Debug.isDebugBuild)
        {
            Debug.Log("ONTAP CCC MAC " + deviceMac);
        }

        connectAnim.OnTapCrystal(deviceMac);

        // Sets trigger animation.
        if(anim != null)
        {
            anim.TriggerStart();
        }
    }

    #endregion

    #region Engine functions
    private void Awake()
    {
		if (targetFollower == null)
		{	
			targetFollower = GetComponent<TargetFollower>();
		}
    }

    // Use this for initialization
    void Start ()
    {
		anim.SetBool(s_multiple, isMultple);
        anim.TriggerStart();

        // Requires a TapGesture on the same object; a pan gesture is optional.
        GetComponent<TapGesture>().StateChanged += OnTap;

        var dragGest = GetComponent<TouchScript.Gestures.TransformGestures.TransformGesture>();
        if (dragGest != null)
        {
            dragGest.Transformed += OnPan;
        }
    }
    
    // Update is called once per frame
    void Update ()
    {
	    if (updateDelegate != null)
	    {
		    updateDelegate();
	    }
    }
		#endregion

		#region Private Functions
		protected void UpdateDeadTime()
		{
			deadTimer -= Time.deltaTime;
			if (deadTimer > 0)
				return;
			
			updateDelegate = null;
			
			Destroy (gameObject);
		}

    //It calls the pan method in the connectAnim
    protected void OnPan(object sender, EventArgs e)
    {
        var trans = sender as TouchScript.Gestures.TransformGestures.TransformGesture;
        if (connectAnim == null)
            return;
        connectAnim.OnPan(trans.DeltaPosition);
    }
		#endregion
}
