/*
 * Lets the player pick a target breaths-per-minute rate by flicking, keeps it within minBPM to
 * maxBPM, shows it beside the values one flick away, and saves it in PlayerPrefs. Awake pauses the
 * game and loads the saved rate into GlobalConsts.BPM before Start's Init copies it into currBPM,
 * so the saved rate is what first appears. OnStart hides this screen and either shows nextScreen
 * or unpauses the game.
 */
using UnityEngine;
using TouchScript.Gestures;
using UnityEngine.UI;

public class BPMChooser : MonoBehaviour 
{
	public Text middle;
	public Text left;
	public Text right;
	
	//minimum and maximum breath rates
	public float currBPM = 6.5f;
	public float minBPM = 5;
	public float maxBPM = 30;

    public GameObject nextScreen;
    protected const string c_bpmPP = "cl_bpmPP";

	void Awake () 
	{
        CachedDataLogging.SetEventDict("BPM", GlobalConsts.BPM.ToString());
        GlobalConsts.gamePause = true;

        // When nothing has been saved under c_bpmPP, GlobalConsts.BPM keeps its current value.
        LoadBPMPP();
	}
	
	// Use this for initialization
	void Start () 
	{
		Init ();
	}
	
	// Update is called once per frame
	void Update () 
	{
	
	}
	
	public void ShowScreen()
	{
		this.gameObject.SetActive (true);
	}

	public void OnStart()
	{
		this.gameObject.SetActive (false);

        if (nextScreen != null)
        {
            nextScreen.gameObject.SetActive(true);
        }
        else
        {
            // With no next screen the game is unpaused here, undoing the pause set in Awake.
            GlobalConsts.gamePause = false;
        }

        CachedDataLogging.SetEventDict("BPM", GlobalConsts.BPM.ToString());
	}

	public void OnPlayAgain()
	{
        Application.LoadLevel(Application.loadedLevel);
	}

	public void OnNextGame()
	{
        SceneLoader.LoadScene("ChooseGame", true, 0.0f);
	}

	//OVERRIDE FUNCTIONS
	protected virtual void Init()
	{
        GlobalConsts.CheckInitOptions();

	    // The flick handler is attached only when a FlickGesture sits on the same GameObject;
	    // without one the rate cannot change.
	    if (GetComponent<FlickGesture>() != null)
		{
			GetComponent<FlickGesture>().StateChanged += OnFlickGesture;
		}

		//set BPM to start level
		currBPM = GlobalConsts.BPM;
        UpdateBPMDisplay();
	}

	protected void OnFlickGesture(object sender, GestureStateChangeEventArgs e)
	{
		FlickGesture gesture = sender as FlickGesture;
		Vector2 screenFlick = Vector2.zero;

		//only increase or decrease BPM according to state value
		if (e.State == Gesture.GestureState.Ended)
		{
			screenFlick = gesture.ScreenFlickVector;
		}else{
			return;
		}
		
		// A rightward flick (positive x) lowers the rate by 0.5, and any other ended flick,
		// including one with an x of exactly zero, raises it.
		if (screenFlick.x > 0)
		{
			this.SetBPM(currBPM - 0.5f);
		}else{
			this.SetBPM(currBPM + 0.5f);
		}
	}

	protected void SetBPM(float val)
	{
		if (Debug.isDebugBuild)
        {
            Debug.Log("SetBPM " + val);
        }

		// Clamps into the range: 30 + 0.5 = 30.5 becomes 30, and 5 - 0.5 = 4.5 becomes 5.
		currBPM = Mathf.Min (maxBPM, Mathf.Max (minBPM, val));
        GlobalConsts.BPM = currBPM;
		UpdateBPMDisplay ();

        SaveBPMPP();
	}

    protected void UpdateBPMDisplay()
    {
        if (middle != null)
        {
            middle.text = string.Format("{0:F1}", currBPM);
        }

        if (left != null)
        {
            // At the lower limit the side label matches the middle one: with currBPM at 5, both
            // show 5.0.
            left.text = string.Format("{0:F1}", Mathf.Max(minBPM, currBPM - 0.5f));
        }

        if (right != null)
        {
            right.text = string.Format("{0:F1}", Mathf.Min(maxBPM, currBPM + 0.5f));
        }
    }

    protected void SaveBPMPP()
    {
        // Saved on every change, so the last flicked value is what LoadBPMPP reads next time.
        PlayerPrefs.SetFloat(c_bpmPP, GlobalConsts.BPM);
    }

    protected void LoadBPMPP()
    {
        GlobalConsts.BPM = PlayerPrefs.GetFloat(c_bpmPP, GlobalConsts.BPM);
    }
}
