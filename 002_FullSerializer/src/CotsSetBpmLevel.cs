/*
 * Three toggles pick a preset BPM for the base chooser: slow, medium or fast. Each choice moves a
 * highlight box onto the picked toggle and sets the animator's State parameter to -1, 0 or 1. Init
 * and OnEnable sync the toggles and the animator to the current BPM.
 */
using UnityEngine;
using UnityEngine.UI;

public class CotsSetBpmLevel : BPMChooser
{
    public const string c_state = "State";

    public const float c_defBPMSlow = 5.5f;
    public const float c_defBPMMed = 6.5f;
    public const float c_defBPMFast = 7.5f;

    public Toggle togSlow;
    public Toggle togMed;
    public Toggle togFast;
    public GameObject toggleBox;
    public AnimatorTriggerer togAnim;
    public SoundObject tapSound;


    public void SetToggleSlow(bool val)
    {
        Debug.Log( toggleBox + " and " + togSlow + " " + val );
        if(val)
        {
            SetBPM(c_defBPMSlow);
            if(toggleBox != null && togSlow != null)
            {
                toggleBox.transform.position = togSlow.transform.position;
            }

            if (togAnim != null)
            {
                togAnim.SetIntParam(c_state, -1);
            }
        }

        // The tap sound plays whether the toggle turned on or off.
        SoundManager.PlayAudio( tapSound );
    }
    public void SetToggleMed(bool val)
    {
        if (val)
        {
            SetBPM(c_defBPMMed);
            if (toggleBox != null && togMed != null)
            {
                toggleBox.transform.position = togMed.transform.position;
            }
            if (togAnim != null)
            {
                togAnim.SetIntParam(c_state, 0);
            }
        }

        SoundManager.PlayAudio( tapSound );
    }
    public void SetToggleFast(bool val)
    {
        if (val)
        {
            SetBPM(c_defBPMFast);
            if (toggleBox != null && togFast != null)
            {
                toggleBox.transform.position = togFast.transform.position;
            }
            if (togAnim != null)
            {
                togAnim.SetIntParam(c_state, 1);
            }
        }

        SoundManager.PlayAudio( tapSound );
    }

    protected void OnEnable()
    {
        if(togAnim != null)
        {
            // A BPM that matches none of the presets leaves the animator state as it was.
            if(currBPM == c_defBPMSlow)
            {
                togAnim.SetIntParam( c_state, -1 );
            }
            else if(currBPM == c_defBPMMed)
            {
                togAnim.SetIntParam(c_state, 0);
            }
            else if(currBPM == c_defBPMFast)
            {
                togAnim.SetIntParam(c_state, 1);
            }
        }
    }

	// Use this for initialization
	void Start () 
    {
        Init();
	}
	
	// Update is called once per frame
	void Update () 
    {
	
	}

    protected override void Init()
    {
        // Runs the chooser's own setup before currBPM is read below.
        base.Init();

        Debug.Log( currBPM );

        // Init dereferences all three toggles without null checks, so each must be assigned.
        if(currBPM == c_defBPMSlow)
        {
            togSlow.isOn = true;
        }
        else if(currBPM == c_defBPMFast)
        {
            togFast.isOn = true;
        }
        else
        {
            // Any BPM other than slow or fast falls back to medium, and SetToggleMed applies 6.5,
            // so a current BPM of 6.0 becomes 6.5.
            togMed.isOn = true;
            SetToggleMed(true);
        }
    }
}
