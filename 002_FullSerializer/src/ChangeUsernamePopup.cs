/*
 * Modal popup that lets the player edit their username, checks it only by length and sends it with
 * DataLogging.S_SetUsername. ShowPopup stores the close and submit callbacks and pre-fills the
 * field. Text edits toggle the warning objects. OnSubmit checks the text again, locks the buttons
 * and starts the request. OnSetUsernameResponse resends on -1, and every outcome reaches Close,
 * which fires the stored close callback once; Update runs whatever updateDelegate holds, which is
 * used for a timed close.
 */
using UnityEngine;
using UnityEngine.UI;

public class ChangeUsernamePopup : MonoBehaviour
{
    public GameObject       container;
    public GameObject       invalidValue;
    public GameObject       invalidValue2;
    public InputField       textInput;
    public Button           submitBtn;
    public Button           cancelBtn;
    public DialogBubbleController invalidPopup;

    public SoundObject      tapSound;

    /// <summary>
    /// Shortest accepted username; CheckInput rejects anything with fewer characters.
    /// </summary>
    public int              minLength = 5;

    protected GlobalConsts.DelegateVoid      onSubmit = null;
    protected GlobalConsts.DelegateVoid      onClose = null;

    protected string        newUsername = null;
    protected bool          sending = false;
    /// <summary>
    /// Resends left after a -1 response; OnSetUsernameResponse takes one off for each -1.
    /// </summary>
    protected int           retries = 3;

    protected GlobalConsts.DelegateVoid      updateDelegate = null;
    protected float         timer = 0.0f;

    /// <summary>
    /// Runs on each edit: shows both warnings while the text is invalid, but unlocks Submit either
    /// way because OnSubmit checks textInput.text again.
    /// </summary>
    public void OnUnameString(string val)
    {
        //Check if character conditions are met
        newUsername = val;
        bool valid = CheckInput(newUsername);

        if (invalidValue != null)
        {
            invalidValue.SetActive(!valid);
        }
        if (invalidValue2 != null)
        {
            invalidValue2.SetActive(!valid);
        }
        if (submitBtn != null)
        {
            submitBtn.interactable = true;
        }
    }
    public void OnSubmit()
    {
        if (sending == true) return;

        // Both buttons are locked at once. After invalid input Cancel is unlocked again, while
        // Submit stays locked until the text is edited or ShowPopup runs again.
        cancelBtn.interactable = submitBtn.interactable = false;

        newUsername = textInput.text;
        if (!CheckInput(newUsername))
        {
            cancelBtn.interactable = true;
            if (invalidValue != null)
            {
                invalidValue.SetActive(true);
            }
        }
        else
        {
            if (invalidValue != null)
            {
                invalidValue.SetActive(false);
            }

            if (onSubmit != null)
            {
                onSubmit();
            }

            // Set before the request so a repeated Submit tap returns at the top until the
            // response arrives.
            sending = true;

            DataLogging.S_SetUsername(newUsername, OnSetUsernameResponse);
        }

        SoundManager.PlayAudio(tapSound);
    }
    public void OnCancel()
    {
        SoundManager.PlayAudio(tapSound);

        cancelBtn.interactable = submitBtn.interactable = false;
        Close();
    }
    public void ShowPopup(GlobalConsts.DelegateVoid onClose, GlobalConsts.DelegateVoid onSubmit)
    {
        cancelBtn.interactable = true;
        // Submit starts locked and is unlocked by the first edit through OnUnameString.
        submitBtn.interactable = false;

        this.onClose = onClose;
        this.onSubmit = onSubmit;
        gameObject.SetActive(true);


        if (container != null)
        {
            container.SetActive(true);
        }
        if (textInput != null)
        {
            textInput.text = PlayerMetaData.GetUsername();
        }
    }
    public void Close()
    {

        if (onClose != null)
            onClose();

        // Cleared so the callback fires only once, even when Close is reached again from OnCancel,
        // UpdateClosing or a response.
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

    protected void OnSetUsernameResponse(int ret)
    {
        sending = false;

        // 0 is success: Close runs now, and UpdateClosing also counts timer down from 2 seconds to
        // another Close call.
        if(ret == 0)
        {
            //Wait 2 seconds so the message can be read and close
            timer = 2.0f;
            updateDelegate = UpdateClosing;
            Close();
            return;
        }
        // -1 resends the same name; with retries at 3, the fourth -1 in a row takes it below zero,
        // closes and shows the cloud error bubble.
        if (ret == -1)
        {
            --retries;
            if (retries < 0)
            {
                timer = 2.0f;
                updateDelegate = UpdateClosing;
                Close();
                
                if(invalidPopup != null)
                {
                    invalidPopup.ShowText("Error communicating with cloud", false, 2.0f);
                }
                return;
            }

            sending = true;
            DataLogging.S_SetUsername(newUsername, OnSetUsernameResponse);
            return;
        }

        // Any other code closes at once with a generic cloud error.
        Close();

        if (invalidPopup != null)
        {
            invalidPopup.ShowText("Cloud error", false, 2.0f);
        }
    }

    /// <summary>
    /// Length only: with minLength 5, "abcd" fails and "abcde" passes; null fails.
    /// </summary>
    protected bool CheckInput(string val)
    {
        if (val == null || val.Length < minLength)
            return false;

        return true;
    }
}
