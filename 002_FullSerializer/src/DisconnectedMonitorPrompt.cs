/*
 * Pauses the game and shows a prompt when device data stops. After data resumes, it runs a
 * real-time countdown, then unpauses and hides. Awake hooks CachedDataLogging's stop and resume
 * events and HRVReader's disconnect callback, and OnDestroy clears those static hooks. Three
 * object groups (disconnect, reconnect and real disconnect) are swapped so that only one is
 * active. updateDelegate carries the countdown only from resume until expiry.
 */
using UnityEngine;
using UnityEngine.UI;

public class DisconnectedMonitorPrompt : MonoBehaviour
{
    public Text rrText;
    public Text countdownTxt; 
    public Text statusText;
    public float reconnectTime = 20f;    
    public GlobalConsts.DelegateVoid updateDelegate = null;

    public GameObject[] realDCGO; 
    public GameObject[] dcGO; 
    public GameObject[] reconGO; 

    public bool constantPause = false; 
    public bool debugShow = false; 

    protected float timer = 0f; 
    protected int currDispTimer = 0; 

    protected string labelTxt; 

    void OnDestroy()
    {
        CachedDataLogging.onDeviceDataStop = null;
        CachedDataLogging.onDeviceDataResume  = null; 
        HRVReader.onDisconnected  = null; 

        // Destroying the object while the prompt is up would otherwise leave the game paused.
        if(gameObject.activeSelf)
        {
            GlobalConsts.gamePause = false;            
            CachedDataLogging.SetEventDict("GamePaused", "FALSE");
        }
    }

    void Awake()
    {
        // Assigned rather than added, replacing any existing disconnect callback.
        HRVReader.onDisconnected = ReallyDC; 
        CachedDataLogging.onDeviceDataStop += OnDisconnected; 
        CachedDataLogging.onDeviceDataResume += OnReconnected; 

        transform.localPosition = Vector3.zero;

        // Hiding here defers Start until the prompt is first shown, since Unity runs Start only on
        // an active object.
        if(!debugShow)
        {
            HidePrompt();
        }

        
    }

    // Use this for initialization
    void Start()
    {
        // A reader that is not connected shows the real-disconnect group. A connected reader with
        // the check flag set goes straight into the disconnect pause.
        if(HRVReader.GetState() != HRVReader.MenuState.CONNECTED)
        {
            ReallyDC(); 
        }
        else
        {
            if(CachedDataLogging.GetCheckHRVFlag())
            {
                OnDisconnected(); 
            }
        }
    }

    // Update is called once per frame
    void Update()
    {
		// constantPause re-asserts the pause every frame while the prompt is active.
		if(constantPause && !GlobalConsts.gamePause)
		{
			GlobalConsts.gamePause = true; 
		}

        if(updateDelegate != null)
        {
            updateDelegate(); 
        }
    }

    protected void UpdateReconnected()
    {
        // Unscaled time keeps the countdown in real seconds even though timeScale is 0.5 during a
        // disconnect. With reconnectTime 20 the first frame shows 20, and the label changes only
        // when the ceiling changes.
        timer -= Time.unscaledDeltaTime;
        if(Mathf.CeilToInt(timer) != currDispTimer)
        {
            currDispTimer = Mathf.CeilToInt(timer);
            if (countdownTxt != null)
            {    
                countdownTxt.text = currDispTimer.ToString();
            }
        }

        // On expiry the game unpauses, the prompt hides, the countdown stops and timeScale returns
        // to 1.
        if(timer <= 0)
        {
            GlobalConsts.gamePause = false;
            HidePrompt();
            updateDelegate = null;
            CachedDataLogging.SetEventDict("GamePaused", "FALSE");

            Time.timeScale = 1f; 
        }
    }

    /// <summary>
    /// Only swaps groups; it neither pauses nor starts a countdown.
    /// </summary>
    protected void ReallyDC()
    {
        if(reconGO != null)
        {
            foreach(GameObject go in reconGO)
            {
                if(go != null)
                {
                    go.SetActive(false); 
                }
            }
        }
        if(dcGO != null)
        {
            foreach(GameObject go in dcGO)
            {
                if(go != null)
                {
                    go.SetActive(false); 
                }
            }
        }
        if(realDCGO != null)
        {
            foreach(GameObject go in realDCGO)
            {
                if(go != null)
                {
                    go.SetActive(true); 
                }
            }
        }  
    }

	protected void OnDisconnected()
    {
        ShowPrompt();
        GlobalConsts.gamePause = true;

        // With constantPause the time scale is left alone, and Update holds the pause instead.
        if(!constantPause)
        {
            Time.timeScale = 0.5f; 
        }

        if(reconGO != null)
        {
            foreach(GameObject go in reconGO)
            {
                if(go != null)
                {
                    go.SetActive(false); 
                }
            }
        }
        if(realDCGO != null)
        {
            foreach(GameObject go in realDCGO)
            {
                if(go != null)
                {
                    go.SetActive(false); 
                }
            }
        }
        if(dcGO != null)
        {
            foreach(GameObject go in dcGO)
            {
                if(go != null)
                {
                    go.SetActive(true); 
                }
            }
        }


        if(countdownTxt != null)
        {
            countdownTxt.text = string.Empty; 
        }

        // Resets the timer and drops any running countdown, so a disconnect during a countdown
        // restarts it at full length after the next resume.
        timer = reconnectTime;
        updateDelegate = null;

        CachedDataLogging.SetEventDict("GamePaused", "TRUE");
    }

    protected void OnReconnected()
    {
        if(dcGO != null)
        {
            foreach(GameObject go in dcGO)
            {
                if(go != null)
                {
                    go.SetActive(false); 
                }
            }
        }
        if(realDCGO != null)
        {
            foreach(GameObject go in realDCGO)
            {
                if(go != null)
                {
                    go.SetActive(false); 
                }
            }
        }
        if(reconGO != null)
        {
            foreach(GameObject go in reconGO)
            {
                if(go != null)
                {
                    go.SetActive(true); 
                }
            }
        }

        updateDelegate = UpdateReconnected;
    }

    protected void ShowPrompt()
    {
        if(!gameObject.activeSelf)
        {
            gameObject.SetActive(true);
        }
    }

    protected void HidePrompt()
    {
        gameObject.SetActive(false);
    }
}
