/*
 * Shows the data-policy prompt and reports the outcome to onDonePrivatePolicy as -1 for failure, 1
 * for accepted or 0 for declined. A tap on OK or Quit triggers an animation and sets
 * updateDelegate to WaitAnim, which Update runs each frame until the delay ends and canClose
 * allows HideMenu. With doSetBackend, OK first reports acceptance through DataLogging and retries
 * on failure. The accepted flag in PlayerPrefs is read and written separately.
 */
using UnityEngine;

public class PrivatePolicy : MonoBehaviour {

	public AnimEventController anims;

	protected const string c_privatePolicyPP = "DonePrivatePolicy";
    protected GlobalConsts.DelegateVoid updateDelegate;

	bool showing = false;

	public GlobalConsts.DelegateInt onDonePrivatePolicy;
	public bool debugMode = false;

	/// <summary>
	/// Allows two retries after the first request; it is not reset by ShowMenu.
	/// </summary>
	private int retryTimes = 2;

	float waitTap = 0.0f;

	public SoundObject tapSound;

	private bool waitingResponse = false;

	public bool CheckDonePrivatePolicyPlayerPref()
	{
		// debugMode forces the prompt to count as not done.
		return PlayerPrefs.GetInt(c_privatePolicyPP, 0) != 0 && !debugMode;
	}

	public void SetDonePrivatePolicy(int done = 1)
	{
		PlayerPrefs.SetInt(c_privatePolicyPP, done);
	}

	private bool accepted = false;
	private bool canClose = false;
	private bool failed = false;

	protected bool doSetBackend = true;

    /// <summary>
    /// About 0.9 seconds of closing animation; not reset between showings.
    /// </summary>
    float waitAnimTimer = 0.9f;

	public void OnTapQuit()
	{
		if (!showing || waitingResponse) return;

		waitingResponse = true;
		accepted = false;
		// Quit needs no backend call, so it closes the same way a successful response would.
		ResponseCallback(0);

		if (anims != null) anims.TriggerStr("Quit");

		canClose = true;

        updateDelegate = WaitAnim;

		SoundManager.PlayAudio(tapSound);
    }

	public void OnTapOK()
	{
		if (!showing || waitingResponse) return;

		accepted = true;

		waitingResponse = true;

		if (anims != null) anims.TriggerStr("OK");
		if (doSetBackend) 
		{
			DataLogging.S_TermsUpdateOK(ResponseCallback);
			// The menu stays open until the backend answers.
			canClose = false;
		}
		else
		{
			canClose = true;
		}

        updateDelegate = WaitAnim;

		SoundManager.PlayAudio(tapSound);
	}

	public void OnTapLink()
	{
		// One-second debounce against repeated link taps.
		if (!showing || waitTap > 0.0f) return;

		waitTap = 1.0f;

		Application.OpenURL("http://game.example/data-policy/");
		SoundManager.PlayAudio(tapSound);
	}

	public void HideMenu()
	{
		if (!showing) return;
		gameObject.SetActive(false);

		if (onDonePrivatePolicy != null) onDonePrivatePolicy(failed ? -1 : (accepted ? 1 : 0));

		showing = false;
	}

	public void ShowMenu(GlobalConsts.DelegateInt onDone = null, bool doSetBackend = false)
	{
		if (showing) return;
		gameObject.SetActive (true);
		showing = true;
		waitingResponse = false;
		if (onDone != null) onDonePrivatePolicy = onDone;
		this.doSetBackend = doSetBackend;
	}

	void Start () {
	
	}

	void Update () {

		if (waitTap > 0.0f) waitTap -= Time.deltaTime;

        if (updateDelegate != null) updateDelegate();
			
	}

	/// <summary>
	/// A non-zero result counts as failure and resends the request. After three failures retryTimes
	/// reaches -1, the result is marked failed and the menu may close.
	/// </summary>
	protected void ResponseCallback(int ret)
	{
		if (ret == 0) 
		{
			canClose = true;
		}
		else
		{
			retryTimes--;

			if (retryTimes >= 0) DataLogging.S_TermsUpdateOK (ResponseCallback);
			else
			{
				failed = true;
				canClose = true;
			}
		}
	}

    protected void WaitAnim()
    {
        // Counts the delay down, then hides the menu once closing is allowed.
        waitAnimTimer -= Time.deltaTime;
        if (waitAnimTimer > 0.0f) return;
        if (canClose)
        {
            updateDelegate = null;
            HideMenu();
        }
    }
}
