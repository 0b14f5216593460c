/*
 * Logs a user in with two server requests. The username is sent to fetch a per-user setting,
 * HashGenerator builds a hash from that setting and the password, and the hash is sent back for a
 * numeric verdict. StartLogIn reads the responses directly. The KJ_ methods instead start one of
 * three coroutines that poll each request until done, report progress through a LogStatus callback
 * and give the verdict through a LoginResult callback. Only one coroutine is tracked in
 * runningCoroutine: starting another stops the previous one, and CancelLogin stops it from
 * outside. errMsg is static, so every instance shares it.
 */
using UnityEngine;
using System.Collections;
using System;

public class LogInManager : MonoBehaviour
{
    protected const string getSetUsername = "https://auth-server.example/mhvg/getset?username=";
    protected const string authHash = "https://auth-server.example/mhvg/auth?hash=";

    public delegate void LogStatus(string stat);
    /// <summary>
    /// Holds the reason for the last failure: "Authentication failed", "Login Cancelled", or the
    /// raw server text when the verdict is not a number. Nothing in this class clears it.
    /// </summary>
    public static string errMsg = string.Empty;

    private GetPostWrapper restGetPost;
    private HashGenerator hashGenerator;

    /// <summary>
    /// Set when a KJ_ coroutine starts and set back to null when that coroutine runs to its end.
    /// </summary>
    private Coroutine runningCoroutine;

    public delegate void LoginResult(int val);
    //int 1 = login OK
    //int 0 = Authentication failed

    // Use this for initialization
    public void Start()
    {
        // The wrapper is added to this same GameObject, so every REST call needs Start to have run
        // first.
        restGetPost = gameObject.AddComponent<GetPostWrapper>();
        hashGenerator = new HashGenerator();
    }

    public bool CancelLogin()
    {
        if( runningCoroutine != null )
        {
            // The LoginResult callback is not invoked on cancellation, so the caller learns of it
            // only through the return value and errMsg.
            StopCoroutine( runningCoroutine );
            errMsg = "Login Cancelled";
            return true;
        }
        return false;
    }

    public void StartLogIn(string username, string password)
    {
        // SendUsername escapes only its own copy, so the hash below is built from the unescaped
        // username. The response text is read straight after each GET, with no isDone loop.
        string setting = SendUsername(username);
        string hash = hashGenerator.Run(username,setting,password).Item1;
        int serverResponse = AuthenticateWithServer(hash);
    }

    public void KJ_StartLogin( string username, string password, LogInManager.LoginResult cb, LogInManager.LogStatus lsr )
    {
        if( runningCoroutine != null )
        {
            StopCoroutine( runningCoroutine );
        }
        // Stopping the old coroutine first keeps at most one login in flight, and the new handle
        // replaces the old one.
        runningCoroutine = StartCoroutine( KJ_AuthenticateWithServer( username, password, cb, lsr ) );
    }

    public void KJ_AutoLogin( string username, string hash, LogInManager.LoginResult cb, LogInManager.LogStatus lsr )
    {
        if( runningCoroutine != null )
        {
            StopCoroutine( runningCoroutine );
        }
        // This path takes a stored value instead of a password; the coroutine receives it as
        // encoded and uses it in place of GetEncoded's output.
        runningCoroutine = StartCoroutine( KJ_AutoLoginAuthenticateWithServer( username, hash, cb, lsr ) );
    }

    public void KJ_AutoLoginWithPass( string username, string password, LogInManager.LoginResult cb, LogInManager.LogStatus lsr )
    {
        if( runningCoroutine != null )
        {
            StopCoroutine( runningCoroutine );
        }
        runningCoroutine = StartCoroutine( KJ_AutoLoginAuthenticateWithServerWithPass( username, password, cb, lsr ) );
    }


    public void KJ_DirectHashTest(LogInManager.LoginResult cb)
    {
        if( runningCoroutine != null )
        {
            StopCoroutine( runningCoroutine );
        }
    }

    #region REST calls

    string SendUsername(string username)
    {
        // Escaping keeps characters such as spaces or & from breaking the query string.
        username = WWW.EscapeURL(username);
        WWW username_setting = restGetPost.GET(getSetUsername + username);
        string setting = username_setting.text;
        return setting;
    }

    int AuthenticateWithServer(string hash)
    {
        WWW HASH = restGetPost.GET(authHash + hash);
        // Convert.ToInt32 throws on non-numeric text, unlike the TryParse used by the coroutines.
        // Only 1 and 0 are logged; any other value is returned without a message.
        int authServerResponse = Convert.ToInt32(HASH.text);  //Converts string to int
        if (authServerResponse == 1)
        {
            Debug.Log("Successfuly logged in, user exists, password correct");
        }
        else if (authServerResponse == 0)
        {
            Debug.Log("Auth fail");
        }

        return authServerResponse;
    }

    IEnumerator KJ_AuthenticateWithServer( string username, string password, LogInManager.LoginResult cb, LogInManager.LogStatus lsr )
    {
        // The parameter is overwritten with its escaped form, so here the hash is built from the
        // escaped name.
        username = WWW.EscapeURL(username);
        WWW usernameResponse = restGetPost.GET( getSetUsername + username, null );
        while(!usernameResponse.isDone )
        {
            // yield return 0 waits one frame, so the request is polled once per frame without
            // blocking the game.
            yield return 0;
        }
        string setting = usernameResponse.text;

        string hash = hashGenerator.Run( username, setting, password ).Item1;
        if( lsr != null )
        {
            lsr.Invoke( "Sending hash to server" );
        }

        // The hash is appended to the URL as it is, with no escaping.
        WWW authResponse = restGetPost.GET( authHash + hash, null );
        while(!authResponse.isDone )
        {
            yield return 0;
        }
        int loginStatus = 0;
        // If parsing fails, loginStatus stays 0, so the callback still reports a failure and
        // errMsg carries the server's text. Numbers other than 0 and 1 reach cb without errMsg
        // being set.
        if( int.TryParse( authResponse.text, out loginStatus ) )
        {
            if (loginStatus == 1)
            {
                Debug.Log("Successfuly logged in, user exists, password correct");
            }
            else if (loginStatus == 0)
            {
                Debug.Log("Auth fail");
                errMsg = "Authentication failed";
            }
            
            if( cb != null)
            {
                cb.Invoke( loginStatus );
            }
        }
        else
        {
            errMsg = authResponse.text;
            if( cb != null)
            {
                cb.Invoke( loginStatus );
            }
        }

        // Reached only when the coroutine completes; one stopped by StopCoroutine never gets here.
        runningCoroutine = null;
    }

    IEnumerator KJ_AutoLoginAuthenticateWithServer( string username, string encoded, LogInManager.LoginResult cb, LogInManager.LogStatus lsr )
    {
        string usernameEsc = WWW.EscapeURL(username);
        WWW usernameResponse = restGetPost.GET( getSetUsername + usernameEsc, null );
        while(!usernameResponse.isDone )
        {
            yield return 0;
        }
        string setting = usernameResponse.text;

        // GetSuperHash takes the stored value in place of the password, so this path never calls
        // Run.
        string hash = hashGenerator.GetSuperHash( setting, encoded );
        if( lsr != null )
        {
            lsr.Invoke( "Sending hash to server" );
        }

        WWW authResponse = restGetPost.GET( authHash + hash, null );
        while(!authResponse.isDone )
        {
            yield return 0;
        }
        int loginStatus = 0;
        if( int.TryParse( authResponse.text, out loginStatus ) )
        {
            if (loginStatus == 1)
            {
                Debug.Log("Successfuly logged in, user exists, password correct");
            }
            else if (loginStatus == 0)
            {
                Debug.Log("Auth fail");
                errMsg = "Authentication failed";
            }

            if( cb != null)
            {
                cb.Invoke( loginStatus );
            }
        }
        else
        {
            errMsg = authResponse.text;
            if( cb != null)
            {
                cb.Invoke( loginStatus );
            }
        }

        runningCoroutine = null;
    }

    IEnumerator KJ_AutoLoginAuthenticateWithServerWithPass( string username, string password, LogInManager.LoginResult cb, LogInManager.LogStatus lsr )
    {
        string usernameEsc = WWW.EscapeURL(username);
        WWW usernameResponse = restGetPost.GET( getSetUsername + usernameEsc, null );
        while(!usernameResponse.isDone )
        {
            yield return 0;
        }
        string setting = usernameResponse.text;

        // The password is first turned into encoded, then passed through the same GetSuperHash
        // step that KJ_AutoLogin uses.
        string encoded = hashGenerator.GetEncoded( setting, password );
        string hash = hashGenerator.GetSuperHash( setting, encoded );
        if( lsr != null )
        {
            lsr.Invoke( "Sending hash to server" );
        }

        WWW authResponse = restGetPost.GET( authHash + hash, null );
        while(!authResponse.isDone )
        {
            yield return 0;
        }
        int loginStatus = 0;
        if( int.TryParse( authResponse.text, out loginStatus ) )
        {
            if (loginStatus == 1)
            {
                Debug.Log("Successfuly logged in, user exists, password correct");
            }
            else if (loginStatus == 0)
            {
                Debug.Log("Auth fail");
                errMsg = "Authentication failed";
            }

            if( cb != null)
            {
                cb.Invoke( loginStatus );
            }
        }
        else
        {
            errMsg = authResponse.text;
            if( cb != null)
            {
                cb.Invoke( loginStatus );
            }
        }

        runningCoroutine = null;
    }

    #endregion


}
