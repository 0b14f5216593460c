/*
 * Shows two status lights: the heart-rate Bluetooth link from HRVReader, and backend reachability
 * from a periodic web request. Update polls both every frame but changes colour and text only on a
 * transition. UpdateTestConnection counts down connWaitTime and launches TestConn, which stores
 * connResult and rearms the wait through DoConnTest.
 */
using System.Collections;
using System.Collections.Generic;
using UnityEngine;
using UnityEngine.UI;

public class ConnectionsStatus : MonoBehaviour
{
    public Image btleSprite;
    public Text btTxt;
    public Image connSprite;
	public Text connTxt;

    /// <summary>
    /// Last state shown on screen; comparing against it keeps colours and text from being rewritten
    /// every frame.
    /// </summary>
    protected bool btleStat;
    protected bool connStat;

    public Color btGood = Color.blue;
    public Color btBad = Color.red;
    public Color connGood = Color.green;
    public Color connBad = Color.red;

    /// <summary>
    /// Checks time until next check.
    /// </summary>
    protected float connWaitTime = 0.0f;
    /// <summary>
    /// Written only by TestConn; Update shows it from the next frame on.
    /// </summary>
    protected bool connResult = false;
    /// <summary>
    /// Set for the whole time a request is in flight, so requests never overlap.
    /// </summary>
    protected bool doingTest = false;

    void Start()
    {
        // Starting in the bad state means the first CONNECTED reading counts as a transition and
        // turns the light to the good colour.
        if (btleSprite != null)
        {
            btleSprite.color = btBad;
            btleStat = false;
        }
        if (connSprite != null)
        {
            connSprite.color = connBad;
            connStat = false;
        }
    }

    void Update()
    {
        // Check BTLE stat, then update colour.
        if (btleSprite != null)
        {
	        // Any reader state other than CONNECTED is shown as disconnected.
	        if (HRVReader.GetState() != HRVReader.MenuState.CONNECTED)
            {
                if (btleStat == true)
                {
                    btleSprite.color = btBad;
                    btleStat = false;

	                if (btTxt != null)
	                {
		                btTxt.text = "BTLE Disconnected";
                }
                }
            }
            else
            {
                if (btleStat == false)
                {
                    btleSprite.color = btGood;
                    btleStat = true;
		
	                if (btTxt != null)
	                {
		                btTxt.text = "";
                }
                }
            }
        }

        // Check connection stat on output.
        if (connSprite != null)
        {
            if (connResult == false)
            {
                if (connStat == true)
                {
                    connSprite.color = connBad;
                    connStat = false;
	                if (connTxt != null)
	                {
		                connTxt.text = "Disconnected";
                }
            }
            }
            else
            {
                if (connStat == false)
                {
                    connSprite.color = connGood;
                    connStat = true;
	                if (connTxt != null)
	                {
		                connTxt.text = "";
	                }
                }
            }
        }

        UpdateTestConnection();
    }
    
    /// <summary>
    /// Updates the test connection. Tries to connect to the backend if we are not already busy
    /// with one test and we are waiting.
    /// </summary>
	protected void UpdateTestConnection()
    {
        // connWaitTime starts at 0, so the first Update drops it below zero and fires a test at
        // once. While a test runs, the countdown is frozen.
        if (doingTest || connWaitTime < 0)
            return;
        
        connWaitTime -= Time.deltaTime;
        if (connWaitTime > 0)
            return;
        
        // StartCoroutine runs TestConn up to its yield before returning, so doingTest is already
        // true here.
        StartCoroutine(TestConn());
	    if (connTxt != null)
	    {
		    connTxt.text = "Testing Connection";
        }
    }

	protected IEnumerator TestConn()
    {
        if (Debug.isDebugBuild)
        {
            Debug.Log("TestConn");
        }
        doingTest = true;
        // The username is one that does not exist; only whether the request errors matters, and
        // the body is just logged.
        WWW w = new WWW("https://backend.example/mhvg/getset?username=test_user_does_not_exist"); // User that does not exist.
        
        yield return w;
        
        // Any error text, such as a network or HTTP failure, counts as unreachable.
        if (!string.IsNullOrEmpty(w.error))
        {
            if (Debug.isDebugBuild)
            {
                Debug.Log("fail " + w.error);
            }
            if (Debug.isDebugBuild)
            {
                Debug.Log("FAIL" + w.text);
            }
            connResult = false;
        }
        else
        {
            if (Debug.isDebugBuild)
            {
                Debug.Log("TestConn: " + w.text + "[END]");
            }
            connResult = true;
        }
        doingTest = false;
        // The countdown restarts only after completion, so tests run 10 seconds after the previous
        // one ends.
        DoConnTest();

	    if (connTxt != null)
	    {
		    connTxt.text = "";
        }
    }

    protected void DoConnTest()
    {
        connWaitTime = 10;
    }
}
