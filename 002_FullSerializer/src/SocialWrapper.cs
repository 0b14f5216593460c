using UnityEngine;

using UnityEngine.SocialPlatforms;

public class SocialWrapper : MonoBehaviour {
    public CotSLoginInit loginInit;

    protected GlobalConsts.DelegateBool callback;
    protected bool stopAuthenticate;    //Do not send socialCBs after stopping this

#if UNITY_ANDROID || UNITY_EDITOR
    protected bool isKindle;
#endif

    public void TryAuthenticate(GlobalConsts.DelegateBool cb) {
        callback = cb;
        stopAuthenticate = false;

#if UNITY_ANDROID || UNITY_EDITOR
        if(!isKindle) {
            Social.localUser.Authenticate(ProcessAuthentication);
        } else {
            if (callback != null) {
                callback(false);
            }
            callback = null;
        }
#else
        Social.localUser.Authenticate(ProcessAuthentication);
#endif
    }
    //=============================
    void Start() {
#if UNITY_ANDROID || UNITY_EDITOR
        string deviceModel = SystemInfo.deviceModel;
        if((!string.IsNullOrEmpty(deviceModel) && 
            (deviceModel.ToUpper().IndexOf("AMAZON") >= 0 || deviceModel.ToUpper().IndexOf("KF")==0)) || deviceModel.ToUpper().IndexOf("KINDLE FIRE")>= 0) {
            isKindle = true;
        }
        if(!isKindle) {
            GooglePlayGames.PlayGamesPlatform.Activate();
        }
#endif
    }

    void Update() {

    }

    void ProcessAuthentication(bool success, string msg) {
        if(stopAuthenticate) {
            return;
        }

        if (success) {
            if (Debug.isDebugBuild) {
                Debug.Log("Authenticated" + Social.localUser.id);
            }
            DebugPlayerUI.AddSystemText("Authenticated " + Social.localUser.id+" "+ Social.localUser.userName);

            if (loginInit != null) {
                loginInit.SetData(Social.localUser.id, Social.localUser.userName);
            }
            if(callback != null) {
                callback(true); 
            }
        } else {
            if (Debug.isDebugBuild) {
                Debug.Log("Failed to authenticate" + msg);
            }
            DebugPlayerUI.AddSystemText("Failed to authenticate. " + msg);
            if(callback != null) {
                callback(false);
            }
        }
        callback = null;
    }
}
