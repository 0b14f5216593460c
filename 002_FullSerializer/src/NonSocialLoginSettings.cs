/*
 * Holds the email-link and account-restore popups; its two button handlers return early whenever
 * LevelSelectController.CanInput reports that input is blocked.
 */
using UnityEngine;

public class NonSocialLoginSettings : MonoBehaviour
{
    public LinkEmailPopup      linkEmail;
    public RestoreAccPopup     restoreAcc;

    public void OnLinkEmailBtn()
    {
        if (!LevelSelectController.CanInput()) return;
    }
    public void OnRestoreBtnTap()
    {
        if (!LevelSelectController.CanInput()) return;
    }

	void Start ()
    {
	}
	
	void Update ()
    {
	}
}
