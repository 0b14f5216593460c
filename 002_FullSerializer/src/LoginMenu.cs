/*
 * Drives the login screen, either from the username and password fields or automatically through
 * AutoLogin after a countdown, with both paths reporting back to LoginResult and LogStatus as
 * callbacks. Success sets hasLoggedIn and starts a coroutine chain (GetInventory, InventoryDone,
 * GetLeaderboard, DoneGetLeaderboard) that ends in LaunchGame and moves autologinFillbar along.
 * hasLoggedIn gates launching, cancelling and clearing fields. Update runs whatever updateDelegate
 * holds, which is the auto-login countdown, and slides the login box while the touch-screen
 * keyboard shows.
 */
using UnityEngine;
using UnityEngine.UI;
using System.Collections;
using System.Collections.Generic;

public class LoginMenu : MonoBehaviour
{
    /// <summary>
    /// Lower-cased username stored on success; it is static, so other code can read it without this
    /// instance.
    /// </summary>
    public static string s_userName;

	public bool showMenu = true;

	public Button launchButton;
	public Button loginButton;

	public InputField username;
	public InputField password;

	public Text status; // The status of the login indicator in the top left hand corner of the login screen.

	public LogInManager loginManager;

	public AutoLogin autoLoginner;
	public GameObject[] autologinDisable;
	public AnimatorTriggerer anim;

	/// <summary>
	/// Seconds until auto-login; zero makes Start log in at once.
	/// </summary>
	public float waitDoAutoLoginTimer;
	public FillBar autologinFillbar;

	public static bool loadMainMenuAfterLogin = false; 
    public AnimatorTriggerer loginBoxAnim;
    public UIPromptController loginPrompt;
    public UISpinner loginSpinner;

    protected bool loginBoxIsUp;

    protected HRVReader hrvReader;
    protected bool hasLoggedIn;
    /// <summary>
    /// Per-frame callback run by Update; it is null when nothing is pending.
    /// </summary>
    protected GlobalConsts.DelegateVoid updateDelegate;
    
	public void ShowMenu(bool val)
	{
		showMenu = val;
		if (anim != null) {
			if (val)
				anim.BoolPlayTrue ();
			else
				anim.BoolPlayFalse ();
		}
		// Once the countdown has run below zero, showing the menu again does not restart it.
		if (showMenu == true && waitDoAutoLoginTimer >= 0) {
			updateDelegate = UpdateWaitDoAutoLogin;
		}
	}

	public void SkipLogin()
	{
		LaunchGame();
	}
    
	public void OnCancelLogin()
	{
        if (hasLoggedIn)
        {
            return; 
        }
		// A cancel accepted by the manager goes down the failure path of LoginResult, which
		// re-enables the fields and shows the prompt.
		if (loginManager != null && loginManager.CancelLogin())
		{
			LoginResult(0);
		}
	}

	public void OnLoginBtn()
	{
        if (loginManager == null || username == null || password == null)
            return;
        
		LogStatus("Logging in. Please wait a moment...");
        
        // Controls stay locked until LoginResult runs, and only a failure unlocks them again.
        hasLoggedIn = false;
        
		if (launchButton != null)
			launchButton.interactable = false;
		if (loginButton != null)
			loginButton.interactable = false;
		if (username != null)
			username.interactable = false;
		if (password != null)
			password.interactable = false;
        if (loginPrompt != null) {
            loginPrompt.ClosePrompt ();
        }
        if (loginSpinner != null) {
            loginSpinner.StartSpin();
        }

		// Having an AutoLogin component selects the manager's auto-login-with-password call
		// instead of the plain one; both take the same callbacks.
		if (autoLoginner != null)
		{
			loginManager.KJ_AutoLoginWithPass(username.text, password.text, LoginResult, LogStatus);
		}
		else
			loginManager.KJ_StartLogin(username.text, password.text, LoginResult, LogStatus);
	}

	public void SetSytatiaUserPass()
	{

		if (username != null)
			username.text = "demo_user"; // Username to use to login.

		if (password != null)
			password.text = "<PASSWORD>"; // Password to use to login.
	}

	public void TestHashLogin()
	{
		if (loginManager == null)
			return;
		
		loginManager.KJ_DirectHashTest(LoginResult);
	}

	public void LaunchGame()
	{
        // Before a successful login this only disables the launch button, so SkipLogin does
        // nothing more at that point.
        if (hasLoggedIn == false)
        {
            if (launchButton != null)
                launchButton.interactable = false;
            return;
        }
        
        // After login, this either loads the MainMenu scene or refreshes the HRVReader found in
        // Start, then hides the menu and shows the objects hidden for auto-login.
        if (loadMainMenuAfterLogin)
        {
            SceneLoader.LoadScene("MainMenu");
        }
        else
        {
	    if (hrvReader != null)
		    hrvReader.OnTapRefresh();
        }
		ShowMenu(false);
		if (autoLoginner != null)
			autoLoginner.ShowAutologinGraphic(false);
		if (autologinDisable != null)
		{
			foreach(GameObject ago in autologinDisable)
			{
				ago.SetActive(true);
			}
		}
	}

	public void ResetFields()
	{
        // After login the fields are kept and no cancel is sent.
        if (hasLoggedIn)
            return;
        
		if (username != null)
			username.text = string.Empty;
		if (password != null)
			password.text = string.Empty;
		OnCancelLogin ();
	}
    
    // Use this for initialization
    void Start()
    {
        hrvReader = HRVReader.GetInstance();
		if (launchButton != null)
			launchButton.interactable = false;
		// Auto-login hides the autologinDisable objects, which LaunchGame shows again, and arms
		// the countdown in updateDelegate.
		if (autoLoginner != null && showMenu == true)
		{
			updateDelegate = UpdateWaitDoAutoLogin;
			if (autologinDisable != null)
			{
				foreach(GameObject ago in autologinDisable)
				{
					ago.SetActive(false);
				}
			}
			// With a zero timer the first step subtracts this frame's deltaTime and fires at once.
			if (waitDoAutoLoginTimer == 0)
				UpdateWaitDoAutoLogin();
		}
		if (showMenu == true)
		{
			ShowMenu(showMenu);
		}
    }
    
    // Update is called once per frame
    void Update()
    {
		if (updateDelegate != null)
			updateDelegate();
        
        if (loginBoxAnim != null) {
            if (TouchScreenKeyboard.visible == true) {
                // loginBoxIsUp makes each animator trigger fire once per keyboard show or hide,
                // not every frame.
                if (loginBoxIsUp == false) {
                    loginBoxAnim.BoolPlayTrue ();
                    loginBoxIsUp = true;
                }
            } else {
                if (loginBoxIsUp == true) {
                    loginBoxAnim.BoolPlayFalse ();
                    loginBoxIsUp = false;
                }
            }
        }
    }
	protected void UpdateWaitDoAutoLogin()
	{
		// Counts down by frame time; at or below zero it clears updateDelegate so the login starts
		// only once.
		waitDoAutoLoginTimer -= Time.deltaTime;
		if (waitDoAutoLoginTimer > 0)
			return;
		updateDelegate = null;

		if (autoLoginner != null)
			StartDoAutoLogin();
		if (autologinFillbar != null)
			autologinFillbar.SetFillBarFrac(.1f, false);
	}
	protected void StartDoAutoLogin()
	{
		hasLoggedIn = false;
		if (launchButton != null)
			launchButton.interactable = false;
		// AutoLogin returns the username it logs in with; on an empty result the launch button is
		// enabled and the fields are left as they are.
		string user = autoLoginner.StartDoAutoLogin(LoginResult, LogStatus);
		if (user == string.Empty)
		{
			if (launchButton != null)
				launchButton.interactable = true;
			return;
		}
		if (username != null)
			username.text = user;
		if (loginButton != null)
			loginButton.interactable = false;
		if (launchButton != null)
			launchButton.interactable = false;
		if (loginButton != null)
			loginButton.interactable = false;
		if (username != null)
			username.interactable = false;
		if (password != null)
			password.interactable = false;
		LogStatus("Logging in " + user + ". Please wait a moment...");
	}

	protected void LogStatus(string stat)
	{
		if (status == null)
			return;
		// The newest message goes on top of the earlier ones.
		status.text = stat + "\n" + status.text;
	}

	protected void LoginResult(int result)
	{
        //signals the spinner to stop, and the prompt to show. 
        //shows the prompt code before in the results if's.
        //so, if we really fail, we only close prompt, and show results if fail
        //if we pass, we only close prompt, and show login succeeded.
        //so we have nothing to explicitly display our text.
        if (loginSpinner != null)
        {
            loginSpinner.StopSpin();
        }

		// 1 is success; every other value takes the failure branch.
		if (result == 1)
		{
			hasLoggedIn = true;

			LogStatus("Login Success for " + username.text);
			LogStatus("Loading Inventory");
            
            // Stored lower-cased before the inventory and leaderboard chain starts.
            s_userName = username.text.ToLower();
			StartCoroutine(GetInventory());
			if (autologinFillbar != null)
				autologinFillbar.SetFillBarFrac(.5f, false);
            
            GameAnalyticsInterface.OnLogin();
            if (loginPrompt != null)
            {
                loginPrompt.ClosePrompt();
            }
        }
		else
		{
            // Failure re-enables the login button and the fields, but not the launch button.
            if (launchButton != null)
                launchButton.interactable = false;
            hasLoggedIn = false;

			LogStatus("Login failed: " + LogInManager.errMsg);
			if (loginButton != null)
				loginButton.interactable = true;
			if (username != null)
				username.interactable = true;
			if (password != null)
				password.interactable = true;

            if (loginPrompt != null)
            {
                loginPrompt.ShowPrompt("Sorry", "Incorrect username and/or password", null, null);
            }
        }
	}

	/// <summary>
	/// Both outcomes move the fill bar to 0.7 and continue to the leaderboard.
	/// </summary>
	protected void InventoryDone(bool success = true)
	{
		if (autologinFillbar != null)
			autologinFillbar.SetFillBarFrac(.7f, false);
		if (success)
		{
			LogStatus("Inventory loaded");
            StartCoroutine (GetLeaderboard (DoneGetLeaderboard));
		}
		else
		{
			LogStatus("Loading inventory FAILED");
			// A failed inventory load does not stop the chain; it goes on to the leaderboard.
			StartCoroutine (GetLeaderboard (DoneGetLeaderboard));
		}
	}
    
    protected void DoneGetLeaderboard()
    {
        LogStatus ("Leaderboard loaded");
        if (autologinFillbar != null)
            autologinFillbar.SetFillBarFrac(1f, false);
        
        LaunchGame();
    }

    protected IEnumerator GetInventory()
    {
        // With logging off, the request is skipped and the chain goes straight on to InventoryDone.
        if (GlobalConsts.doShiftLogging == false)
        {
            InventoryDone();
            yield break;
        }
        string weburl = string.Empty;

		
        // The request runs asynchronously, and yield return w resumes the coroutine once it has
        // finished.
        WWW w = new WWW(weburl);

		if (autologinFillbar != null)
			autologinFillbar.SetFillBarFrac(.6f, false);

        yield return w;
        // A non-empty error counts as failure; InventoryDone(false) still carries the chain on.
        if (!string.IsNullOrEmpty(w.error))
        {
            Debug.Log("FAIL");
            Debug.Log(w.error);
            InventoryDone(false);
        }
        else
        {
            if (Debug.isDebugBuild)
            {
                Debug.Log(w.text);
            }
            InventoryDone();
        }
    }
    
    /// <summary>
    /// Calls a non-null doneCB once on each path, so DoneGetLeaderboard and LaunchGame follow any
    /// outcome.
    /// </summary>
    protected IEnumerator GetLeaderboard(GlobalConsts.DelegateVoid doneCB)
    {
        if (GlobalConsts.doShiftLogging == false)
        {
            if (doneCB != null)
                doneCB();
            yield break;
        }

        string weburl = string.Empty;
        WWW w = new WWW(weburl);
        yield return w;
        if (!string.IsNullOrEmpty(w.error))
        {
            if (Debug.isDebugBuild)
            {
                Debug.Log("FAIL");
                Debug.LogError(w.error);
            }

            // On error the leaderboards are cleared with null, and the response text is shown in
            // the debug player UI.
            Leaderboard.S_SetLeaderboards (null);
            Debug.LogError(w.text);
            Debug.LogError(w.error);
            DebugPlayerUI.AddSystemText(w.text);

            if (doneCB != null)
            {
                // On error the chain goes on with no leaderboards set.
                doneCB();
            }
        }
        else
        {
            if (Debug.isDebugBuild)
            {
                Debug.Log(w.text);
            }

		    if(!string.IsNullOrEmpty(w.text.Trim ()))
		    {
		    }
			
		    if (doneCB != null)
		    {
			    doneCB();
		    }
		}
    }

}
