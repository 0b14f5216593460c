/*
 * Chooses which of three settings panels to show from the login type and whether an email is
 * stored, and opens one account popup at a time. Start picks the panel, places the vibrate toggle
 * and wires the buttons. Each Open method hands its popup ClosedPopup and OnSubmitDoAnim as
 * callbacks, records the popup in currState and locks level-select input. ClosedPopup returns to
 * READY, unlocks input, refreshes the shown name and email and reruns the panel choice through
 * ReCheckNSL, since the popup may have changed them.
 */
using UnityEngine;
using UnityEngine.UI;

public class NSLSettingsMenu : MonoBehaviour
{
    public GameObject nslMenu;
    public GameObject nslLinkedMenu;
    public GameObject slMenu;
    public TouchscriptButton nametsb;
    public TouchscriptButton nametsb2;
    public TouchscriptButton setuptsb;
    public TouchscriptButton recovertsb;
    public AnimEventController popupAnims;
    public LinkEmailPopup linkEmailPopup;
    public RestoreAccPopup restoreAccPopup;
    public ChangeUsernamePopup changeUnamePopup;
    public InputField unameInput;
    public Button setUsernameOk;
    public Button setUsernameCancel;
    public TextBouncer[] tbAccName;
    public TextBouncer emailTxt;

    /// <summary>
    /// Anchor positions for the vibrate toggle, indexed by panel: 0 with no email, 1 with an email
    /// linked, 2 for the SHORTLEASH login.
    /// </summary>
    public Transform[] vibrateToggleOffsets;
    public Transform vibrateToggleMenu;

    public enum STATE
    {
        READY,
        LINKEMAIL,
        UNAME,
        RESTORE
    }

    /// <summary>
    /// Only READY lets a popup open. Each Open method sets its own value and only ClosedPopup
    /// resets it, so a second button tap while a popup is up does nothing.
    /// </summary>
    protected STATE currState = STATE.READY;

    void Start()
    {
        if (PlayerMetaData.GetIsSchoolTablet())
        {
            this.gameObject.SetActive(false);
        }
        // The SHORTLEASH login gets its own panel whatever the email; the other login types split
        // on whether an email is stored.
        if(CotSLoginInit.GetLoginType() == CotSLoginInit.LOGINTYPE.SHORTLEASH)
        {
            slMenu.SetActive(true);
            nslMenu.SetActive(false);
            nslLinkedMenu.SetActive(false);
            UpdateVibrateOffset(2);
        }
        else
        {
            
            //check do they have an email addy?
            slMenu.SetActive(false);
            if(string.IsNullOrEmpty(PlayerMetaData.GetEmail()))
            {
                //no email, show link ui options
                nslMenu.SetActive(true);
                nslLinkedMenu.SetActive(false);
            }
            else
            {
                //do email, show email
                nslMenu.SetActive(false);
                nslLinkedMenu.SetActive(true);
                UpdateVibrateOffset(1);
            }
        }

        if(nametsb != null)
        {
            nametsb.AddOnTap(OpenChangeUnamePopup);
        }
        if (nametsb2 != null)
        {
            nametsb2.AddOnTap(OpenChangeUnamePopup);
        }
        if (recovertsb != null)
        {
            recovertsb.AddOnTap(OpenRecoverPopup);
        }
        if (setuptsb != null)
        {
            setuptsb.AddOnTap(OpenLinkEmailPopup);
        }
        // Both the array and each element are null-checked, so unassigned inspector slots are
        // skipped.
        if(tbAccName != null)
        {
            foreach(TextBouncer tb in tbAccName)
            {
                if(tb != null)
                    tb.text = PlayerMetaData.GetUsername();
            }
        }
        if (emailTxt != null)
            emailTxt.text = PlayerMetaData.GetEmail();
    }

    // Update is called once per frame
    void Update()
    {
        
    }

    protected void ClosedPopup()
    {
        // Reset before the animator is updated, so STATE goes back as READY (0).
        currState = STATE.READY;
        if (popupAnims != null)
        {
            popupAnims.TriggerEnd();
            popupAnims.SetIntParam("STATE", (int)currState);
        }
        LevelSelectController.SetCanInput(true);
        LevelSelectController.LockScrolling(false);
        if (tbAccName != null)
        {
            foreach (TextBouncer tb in tbAccName)
            {
                if (tb != null)
                    tb.text = PlayerMetaData.GetUsername();
            }
        }
        ReCheckNSL();
        if (emailTxt != null)
            emailTxt.text = PlayerMetaData.GetEmail();
    }

    protected void OpenLinkEmailPopup()
    {
        // Ignored while another popup is open or when no popup is assigned; in either case state
        // and input stay as they are.
        if (currState != STATE.READY)
            return;
        if (linkEmailPopup == null)
            return;
        linkEmailPopup.ShowPopup(ClosedPopup, OnSubmitDoAnim);

        currState = STATE.LINKEMAIL;
        if (popupAnims != null)
        {
            // STATE is written before the start trigger, so the animator already holds the new
            // popup's value when the trigger fires.
            popupAnims.SetIntParam("STATE", (int)currState);
            popupAnims.TriggerStart();
        }
        LevelSelectController.SetCanInput(false);
        LevelSelectController.LockScrolling(true);
    }

    protected void OpenRecoverPopup()
    {
        if (currState != STATE.READY)
            return;
        if (restoreAccPopup == null)
            return;
        restoreAccPopup.ShowPopup(ClosedPopup, OnSubmitDoAnim);

        currState = STATE.RESTORE;
        if (popupAnims != null)
        {
            popupAnims.SetIntParam("STATE", (int)currState);
            popupAnims.TriggerStart();
        }
        LevelSelectController.SetCanInput(false);
        LevelSelectController.LockScrolling(true);
    }

    protected void OpenChangeUnamePopup()
    {
        if (currState != STATE.READY)
            return;
        if (changeUnamePopup == null)
            return;
        changeUnamePopup.ShowPopup(ClosedPopup, OnSubmitDoAnim);

        currState = STATE.UNAME;
        if (popupAnims != null)
        {
            popupAnims.SetIntParam("STATE", (int)currState);
            popupAnims.TriggerStart();
        }
        LevelSelectController.SetCanInput(false);
        LevelSelectController.LockScrolling(true);
    }

    /// <summary>
    /// Passed to popups as their submit callback. It replays the start trigger without touching
    /// currState, so the popup still counts as open.
    /// </summary>
    protected void OnSubmitDoAnim()
    {
        if (popupAnims != null)
        {
            popupAnims.TriggerStart();
        }
    }

    protected void ReCheckNSL()
    {
        // Start already fixed the panel for the SHORTLEASH login, and that panel does not depend
        // on email, so nothing is rechecked.
        if (CotSLoginInit.GetLoginType() == CotSLoginInit.LOGINTYPE.SHORTLEASH)
            return;
        if (string.IsNullOrEmpty(PlayerMetaData.GetEmail()))
        {
            nslMenu.SetActive(true);
            nslLinkedMenu.SetActive(false);
            UpdateVibrateOffset(0);
        }
        else
        {
            nslMenu.SetActive(false);
            nslLinkedMenu.SetActive(true);
            UpdateVibrateOffset(1);
        }
    }

    /// <summary>
    /// Out-of-range indexes or a missing toggle leave the toggle where it is; with only two offsets
    /// assigned, index 2 from Start does nothing.
    /// </summary>
    protected void UpdateVibrateOffset(int idx)
    {
        if (idx < 0 || vibrateToggleOffsets.Length <= idx || vibrateToggleMenu == null)
            return;
        vibrateToggleMenu.position = vibrateToggleOffsets[idx].position;
    }
}
