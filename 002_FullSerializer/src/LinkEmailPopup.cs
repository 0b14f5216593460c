/*
 * Modal popup that takes an email address, checks it against a regular expression and sends it
 * with DataLogging.S_SetEmail. ShowPopup stores the callbacks, edits toggle the warnings, and
 * OnSubmit checks the text again and locks the buttons. OnLinkEmailResponse resends on -1 and
 * otherwise closes, reporting any code other than 0 in a bubble.
 */
using UnityEngine;
using System.Text.RegularExpressions;
using UnityEngine.UI;

public class LinkEmailPopup : MonoBehaviour
{
    public GameObject           container;
    public GameObject           invalidEmail;
    public GameObject           invalidEmail2;
    public InputField           textInput;
    public Button               submitBtn;
    public Button               cancelBtn;
    public DialogBubbleController invalidPopup;

    public SoundObject          tapSound;

    protected GlobalConsts.DelegateVoid      onSubmit = null;
    protected GlobalConsts.DelegateVoid      onClose = null;

    protected string            emailStr = null;
    protected bool              sending = false;
    protected int               retries = 3;

    protected GlobalConsts.DelegateVoid      updateDelegate = null;
    protected float             timer = 0.0f;

    #region UI_CALLBACKS
    /// <summary>
    /// Runs on each edit; Submit is unlocked whether or not the text is valid because OnSubmit
    /// checks the text again.
    /// </summary>
    public void OnEmailString(string val)
    {
        emailStr = val;

        bool valid = CheckEmail(emailStr);

        if (invalidEmail != null)
        {
            invalidEmail.SetActive(!valid);
        }
        if (invalidEmail2 != null)
        {
            invalidEmail2.SetActive(!valid);
        }

        if (submitBtn != null)
        {
            submitBtn.interactable = true;
        }
    }
    public void OnSubmit()
    {
        if (sending == true) return;

        cancelBtn.interactable = submitBtn.interactable = false;

        emailStr = textInput.text;
        // Invalid text shows the first warning; the buttons stay locked as set above until the
        // next edit unlocks Submit.
        if(!CheckEmail(emailStr))
        {
            if (invalidEmail != null)
            {
                invalidEmail.SetActive(true);
            }
        }
        else
        {
            if (invalidEmail != null)
            {
                invalidEmail.SetActive(false);
            }

            if (onSubmit != null)
            {
                onSubmit();
            }

            // Marks a request in flight so repeated taps return early until the response.
            sending = true;

            DataLogging.S_SetEmail(emailStr, OnLinkEmailResponse);
        }

        SoundManager.PlayAudio(tapSound);
    }
    public void OnCancel()
    {
        SoundManager.PlayAudio(tapSound);

        cancelBtn.interactable = submitBtn.interactable = false;
        Close();
    }
    #endregion

    public void ShowPopup(GlobalConsts.DelegateVoid onClose, GlobalConsts.DelegateVoid onSubmit)
    {
        cancelBtn.interactable = true;
        // Submit stays locked until OnEmailString runs on the first edit.
        submitBtn.interactable = false;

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

        // Cleared so the close callback fires only once per ShowPopup.
        onClose = null;
    } 

    // Use this for initialization
    void Start () 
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
    protected void OnLinkEmailResponse(int ret)
    {
        sending = false;

        // 0 is success and closes straight away, with no delay.
        if (ret == 0)
        {
            Close();
            return;
        }
        // -1 resends; with retries at 3, the fourth -1 in a row gives up with a cloud error and
        // closes.
        if (ret == -1)
        {
            --retries;
            if (retries < 0)
            {
                if (invalidPopup != null)
                {
                    invalidPopup.ShowText("Error communicating with cloud", false, 2.0f);
                }
                Close();
                return;
            }

            sending = true;
            DataLogging.S_SetEmail(emailStr, OnLinkEmailResponse);
            return;
        }

        // Any other code is reported as a duplicate email, and OnCancel plays the tap sound, locks
        // the buttons and closes.
        if (invalidPopup != null)
        {
            invalidPopup.ShowText("Duplicate email found in cloud", false, 2.0f);
        }

        OnCancel();
    }

    protected bool CheckEmail(string val)
    {
        string matchEmailPattern = null;
        matchEmailPattern = @"^([0-9a-zA-Z]([-\.\w]*[0-9a-zA-Z])?@([0-9a-zA-Z][-\w]*[0-9a-zA-Z]\.)+[a-zA-Z]{2,9})$";

        return Regex.IsMatch(val, matchEmailPattern);
    }
}
