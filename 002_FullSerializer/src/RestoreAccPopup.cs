/*
 * Account-restore popup with two server actions: OnSubmit looks up an external id from email and
 * passcode through S_GetExternId, and OnRecover asks S_ResendPasscode to mail a passcode. Both
 * lock all three buttons, set sending and fire the submit callback; their response handlers treat
 * the string "-1" as a retry signal and share one retry counter. A returned id sets doRestart,
 * hands the id to CotSLoginInit and calls Close, which then logs the user out and reloads scene 0.
 * Failures show the invalid-credentials object and a bubble, then go through OnCancel to Close.
 */
using UnityEngine;
using UnityEngine.UI;

public class RestoreAccPopup : MonoBehaviour
{
    public GameObject           container;
    public GameObject           invalidCreds;
    public InputField           emailInput;
    public InputField           passInput;
    public Button               submitBtn;
    public Button               recoverBtn;
    public Button               cancelBtn;
    public DialogBubbleController   invalidPopup;
    public GlobalConsts.DelegateVoid     onFail;

    public SoundObject          tapSound;

    protected GlobalConsts.DelegateVoid      onSubmit = null;
    protected GlobalConsts.DelegateVoid      onClose = null;

    protected string            emailStr = null;
    protected string            passStr = null;
    protected bool              sending = false;
    protected int               retries = 3;

    protected GlobalConsts.DelegateVoid      updateDelegate = null;
    protected float             timer = 0.0f;
    /// <summary>
    /// Set only on a successful id lookup; from then on each Close logs out and reloads scene 0.
    /// </summary>
    protected bool              doRestart = false;

    #region UI_CALLBACKS
    public void OnRecover()
    {
        if (sending == true) return;

        // All three buttons lock so neither request can be started twice; only ShowPopup unlocks
        // them again.
        cancelBtn.interactable = submitBtn.interactable = recoverBtn.interactable = false;

        emailStr = emailInput.text;
        passStr = passInput.text;
        
        // The previous error indicator is hidden before a new attempt.
        if (invalidCreds != null)
        {
            invalidCreds.SetActive(false);
        }

        if (onSubmit != null)
        {
            onSubmit();
        }

        sending = true;

        DataLogging.S_ResendPasscode(emailStr, OnGetRecoverResponse);

        SoundManager.PlayAudio(tapSound);
    }
    public void OnSubmit()
    {
        if (sending == true) return;

        cancelBtn.interactable = submitBtn.interactable = recoverBtn.interactable = false;

        emailStr = emailInput.text;
        passStr = passInput.text;

        if (invalidCreds != null)
        {
            invalidCreds.SetActive(false);
        }

        if (onSubmit != null)
        {
            onSubmit();
        }

        sending = true;

        DataLogging.S_GetExternId(emailStr, passStr, OnGetEIDResponse);

        SoundManager.PlayAudio(tapSound);
    }
    public void OnCancel()
    {
        SoundManager.PlayAudio(tapSound);

        cancelBtn.interactable = submitBtn.interactable = recoverBtn.interactable = false;
        Close();
    }
    #endregion

    public void ShowPopup(GlobalConsts.DelegateVoid onClose, GlobalConsts.DelegateVoid onSubmit)
    {
        submitBtn.interactable = cancelBtn.interactable = recoverBtn.interactable = true;

        this.onClose = onClose;
        this.onSubmit = onSubmit;
        gameObject.SetActive(true);

        if (container != null)
        {
            container.SetActive(true);
        }
    } 
    public void Close()
    {
        if (onClose != null)
            onClose();

        // Cleared first so the callback runs once, before the logout and reload below.
        onClose = null;

        if(doRestart)
        {
            PlayerMetaData.LogoutUser();
            SceneLoader.LoadScene(0, true);
        }
    }

    // Use this for initialization
    void Start()
    {
    }
	
	// Update is called once per frame
	void Update ()
    {
        if (updateDelegate != null) updateDelegate();
    }
    protected void UpdateClosing()
    {
        timer -= Time.deltaTime;
        if (timer > 0.0f) return;

        updateDelegate = null;

        Close();
    }

    protected void OnGetEIDResponse(string ret)
    {
        sending = false;
        Debug.Log("OnGetEUIDResponse");
        // "-1" resends the same credentials; once retries drops below zero, the method calls
        // itself with an empty string to take the invalid-credentials path.
        if (ret == "-1")
        {
            --retries;
            if(retries < 0)
            {
                OnGetEIDResponse(string.Empty);
                return;
            }

            sending = true;
            DataLogging.S_GetExternId(emailStr, passStr, OnGetEIDResponse);
            return;
        }
        else if(ret == string.Empty)
        {
            
            // An empty result is reported as an invalid email or passcode and closes through
            // OnCancel.
            if (invalidCreds != null)
            {
                invalidCreds.SetActive(true);
            }
            if(invalidPopup != null)
            {
                invalidPopup.ShowText("Invalid email/passcode", false, 2.0f);
            }

            OnCancel();

            return;
        }
        else
        {
            // Any other string is the id; doRestart is set before Close so that Close performs the
            // restart.
            doRestart = true;
            CotSLoginInit.S_SetNSLExternId(ret);        //Special type of response code for recover accounts
            Close();
            return;
        }
    } 
   
    protected void OnGetRecoverResponse(string ret)
    {
        sending = false;

        // "-1" resends the passcode request; after the retries run out, the method calls itself
        // with a non-empty string and so ends in the no-account branch.
        if (ret == "-1")
        {
            --retries;
            if (retries < 0)
            {
                OnGetRecoverResponse("Invalid input" );
                return;
            }

            sending = true;
            DataLogging.S_ResendPasscode(emailStr, OnGetRecoverResponse);
            return;
        }
        else if (ret == string.Empty)
        {
            // Here an empty string means the resend worked.
            if (invalidPopup != null)
            {
                invalidPopup.ShowText("Success! Check your email for your passcode.", false, 2.0f);
            }
            Close();
        }
        else
        {
            // Any string that is neither empty nor "-1" is shown as no account for the entered
            // email.
            if (invalidCreds != null)
            {
                invalidCreds.SetActive(true);
            }
            if (invalidPopup != null)
            {
                invalidPopup.ShowText("No account with email " + emailStr, false, 2.0f);
            }
            OnCancel();
        }
    }
}
