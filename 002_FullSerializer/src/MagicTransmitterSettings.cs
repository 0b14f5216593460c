/*
 * Settings panel for the preferred sensor device name, the save-sensor option and vibration. Edits
 * go into pending "new" values and restart a two-second timer. When the timer runs out, or when
 * the panel is disabled, DoCheckSave writes any changes through PlayerMetaData. Vibration is
 * written to PlayerPrefs straight away. Toggle changes made while the menu refuses input are
 * undone.
 */
using UnityEngine;

public class MagicTransmitterSettings : MonoBehaviour
{
	protected static int retries = 1;
	
	public UnityEngine.UI.InputField input;
	
	protected string newName;
	protected string currName = string.Empty;
	
	protected bool newSaveSettings = false;
	protected bool currSaveSettings = true;
	
	public AnimEventController saveToggleAnim;
	public UnityEngine.UI.Toggle toggle;
	
	public AnimEventController vibrateToggleAnim;
	public UnityEngine.UI.Toggle vibrateToggle;
	
	public SoundObject soundToggle;

    public GameObject vibrateTogglePanel;
    public Transform vibrateToggleSchoolPos;
    public CotSScrollPanel mainScrollPanel;

	/// <summary>
	/// Debounce delay: each edit restarts the countdown, so only the last change within two seconds
	/// triggers a save.
	/// </summary>
	protected float waitTime = 2f;
	protected float timer;

	void Start ()
	{
		newSaveSettings = currSaveSettings = PlayerMetaData.GetSaveSensor();

		DataLogging.SensorData sd = PlayerMetaData.GetPreferredDeviceSD();
		if(sd != null)
		{
			newName = currName = sd.name;
			
		}
		
		if(input != null)
		{
			input.text = currName;
		}
		
		if(saveToggleAnim != null)
		{
			if(currSaveSettings)
			{
				saveToggleAnim.BoolPlayTrue(string.Empty);
			}
			else
			{
				saveToggleAnim.BoolPlayFalse(string.Empty);
			}
		}
		
		if(toggle != null)
		{
			toggle.isOn = currSaveSettings;
		}
		
		// The stored value defaults to 0, so vibration is off until the player turns it on.
		CotSHeartbeatGraph.s_canVibrate = !(PlayerPrefs.GetInt("Settings_CanVibrate",0) == 0);
		
		if(vibrateToggle != null)
		{
			vibrateToggle.isOn = CotSHeartbeatGraph.s_canVibrate;
		}

        if (PlayerMetaData.GetIsSchoolTablet() && vibrateToggleSchoolPos != null && vibrateTogglePanel)
        {
            vibrateTogglePanel.transform.position = vibrateToggleSchoolPos.position;
        }

        // On school tablets the whole panel is hidden. The scroll panel's vertical range is
        // collapsed to zero by setting its maximum to its minimum.
        if (PlayerMetaData.GetIsSchoolTablet())
        {
            this.gameObject.SetActive(false);

            // hacky way to make eligible for cloaking
            if (mainScrollPanel != null)
                mainScrollPanel.maxOffsetY = mainScrollPanel.minOffsetY;
        }
	}

	void Update ()
	{
		if(timer > 0)
		{
			timer -= Time.deltaTime;
			
			if(timer <= 0)
			{
				DoCheckSave();
			}
		}
	}
	
	/// <summary>
	/// The name is always recorded, but a save is scheduled only while saving is on. A later toggle
	/// change still writes the recorded name.
	/// </summary>
	public void OnDoneType(string val)
	{
		newName = val;
		
		if(!currSaveSettings)
			return;
		
		timer = waitTime;
	}
	
	public void OnSetSaveSettings(bool val)
	{
		// While the menu rejects input, the toggle is pushed back to the pending value so the UI
		// matches what will be saved.
		if(!LevelSelectController.CanInput())
		{
			if(toggle != null && (toggle.isOn != newSaveSettings))
			{
				toggle.isOn = newSaveSettings;
			}
			
			return;
		}
		
		newSaveSettings = val;
		timer = waitTime;
		
		if(saveToggleAnim != null)
		{
			if(newSaveSettings)
			{
				saveToggleAnim.BoolPlayTrue(string.Empty);
			}
			else
			{
				saveToggleAnim.BoolPlayFalse(string.Empty);
			}
		}
		
		SoundManager.PlayAudio(soundToggle);
	}

	public void OnSetVibrate(bool val)
	{
		if(!LevelSelectController.CanInput())
		{
			if(vibrateToggle != null && (vibrateToggle.isOn != CotSHeartbeatGraph.s_canVibrate))
			{
				vibrateToggle.isOn = CotSHeartbeatGraph.s_canVibrate;
			}
			
			return;
		}
		
		// Vibration takes effect and is stored in PlayerPrefs immediately; it also restarts the
		// save timer.
		CotSHeartbeatGraph.s_canVibrate = val;
		timer = waitTime;
		
		if(vibrateToggleAnim != null)
		{
			if(CotSHeartbeatGraph.s_canVibrate)
			{
				vibrateToggleAnim.BoolPlayTrue(string.Empty);
			}
			else
			{
				vibrateToggleAnim.BoolPlayFalse(string.Empty);
			}
		}
		
		if(CotSHeartbeatGraph.s_canVibrate)
		{
			PlayerPrefs.SetInt("Settings_CanVibrate", 1);
		}
		else
		{
			PlayerPrefs.SetInt("Settings_CanVibrate", 0);
		}
		
		SoundManager.PlayAudio(soundToggle);
	}
	
	/// <summary>
	/// Flushes a pending save so that edits are not lost when the panel is hidden before the timer
	/// runs out.
	/// </summary>
	void OnDisable()
	{
		if(timer > 0)
		{
			timer = 0;
			DoCheckSave();
		}
	}
	
	/// <summary>
	/// Replays the toggle animation from the pending value, which may differ from the saved one.
	/// </summary>
	void OnEnable()
	{
		if(saveToggleAnim != null)
		{
			if(newSaveSettings)
			{
				saveToggleAnim.BoolPlayTrue(string.Empty);
			}
			else
			{
				saveToggleAnim.BoolPlayFalse(string.Empty);
			}
		}
	}
	
	/// <summary>
	/// Turning saving on also rewrites the device name even if it did not change; turning it off
	/// writes only a changed name.
	/// </summary>
	protected void DoCheckSave()
	{
		bool doAlert = false;
		if(newSaveSettings != currSaveSettings)
		{
			PlayerMetaData.SetSaveSensor(newSaveSettings);
			currSaveSettings = newSaveSettings;
			doAlert = newSaveSettings;
		}
		
		
		if(newName != currName || doAlert)
		{
			PlayerMetaData.SetPreferredDeviceName(newName);
			currName = newName;
		}
	}
}
