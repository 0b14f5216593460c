/*
 * A Unity component that shows or hides an optional auto-login graphic and passes
 * username-and-password auto-login requests, with their result and status callbacks, on to the
 * assigned LogInManager.
 */
using UnityEngine;

public class AutoLogin : MonoBehaviour
{
    public LogInManager loginManager;
    public GameObject autoLoginGraphic;

    private void Start()
    {
    }

    private void Update()
    {
    }

    public void ShowAutologinGraphic(bool val)
    {
        if (autoLoginGraphic != null)
        {
            autoLoginGraphic.SetActive(val);
        }
    }

    public void StartDoAutoLoginWithPass(string username, string password, LogInManager.LoginResult loginCB, LogInManager.LogStatus lsr)
    {
        // loginManager is not null-checked, unlike autoLoginGraphic, so it must be assigned before
        // this is called.
        loginManager.KJ_AutoLoginWithPass(username, password, loginCB, lsr);
    }

    public string StartDoAutoLogin(LogInManager.LoginResult loginCB, LogInManager.LogStatus lsr)
    {
        return string.Empty;
    }
}
