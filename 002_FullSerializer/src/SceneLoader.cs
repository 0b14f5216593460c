/*
 * Loads scenes either directly or through an intermediate loading-screen scene. The static
 * LoadScene calls store the destination name or build index in static fields, which survive the
 * scene change, and then load loadingScreenScene. The SceneLoader in the newly loaded scene sees
 * those pending values in Awake, counts down loadingScreen_time and then loads the destination
 * directly, clearing the values. Static calls go through the last SceneLoader to wake; with none
 * alive they load directly.
 */
using UnityEngine;
using UnityEngine.SceneManagement;

public class SceneLoader : MonoBehaviour {
    public string loadingScreenScene = "LoadingScreen";

    protected static SceneLoader sl;
    protected static Texture2D crossFadeTex;
    protected static string loadingScreen_scene2Load = string.Empty;
    protected static int loadingScreen_scene2LoadIdx = -1;
    protected static float loadingScreen_time = 1f;

    public bool clearAssetsOnLoad;

    protected float cdTimer;
    protected delegate void DelegateVoid();
    protected DelegateVoid updateDelegate;

    //======================================
    #region static
    public static string GetSceneToLoad() {return loadingScreen_scene2Load; }
    public static int GetSceneToLoadIdx() {return loadingScreen_scene2LoadIdx; }

    public static void LoadScene(string str, bool useLoadingScreen = true, float time = 0f) {
        // An empty name is ignored outright.
        if(str == string.Empty) {
            return;
        }
        if(sl == null) {
            ResetLoadingScreenParams();
            SceneManager.LoadScene(str);
        } else {
            sl.P_LoadScene(str,useLoadingScreen,time);
        }
    }

    /// <summary>
    /// This overload passes no time, so P_LoadScene stores 0 and the loading screen moves on in its
    /// first Update.
    /// </summary>
    public static void LoadScene(int val, bool useLoadingScreen = true) {
        if(val < 0) {
            return;
        }
        if(sl == null) {
            ResetLoadingScreenParams();
            SceneManager.LoadScene(val);
        } else {
            sl.P_LoadScene(val,useLoadingScreen);
        }
    }
    protected static void ResetLoadingScreenParams() {
        loadingScreen_scene2Load = string.Empty;
        loadingScreen_scene2LoadIdx = -1; 
    }
    #endregion
    //======================================
    protected virtual void P_LoadScene(string str, bool useLoadingScreen, float time = 0f) {
        // Example: LoadScene("Level1", true, 2f) stores "Level1" and 2, then loads the loading
        // screen scene. About two real seconds later DoLoadingScreen loads Level1.
        if (useLoadingScreen && loadingScreenScene != string.Empty) {
            loadingScreen_time = time;
            loadingScreen_scene2Load = str;
            SceneManager.LoadScene(loadingScreenScene);
        } else {
            ResetLoadingScreenParams();
            SceneManager.LoadScene(str);
        }
    }
    protected virtual void P_LoadScene(int val, bool useLoadingScreen, float time = 0f) {
        if (useLoadingScreen && loadingScreenScene != string.Empty) {
            loadingScreen_scene2LoadIdx = val;
            loadingScreen_time = time;
            SceneManager.LoadScene(loadingScreenScene);
        } else {
            ResetLoadingScreenParams();
            SceneManager.LoadScene(val);
        }
    }
    //======================================
    
    void OnDestroy() {
        // Clearing only when sl is this keeps a newer registered instance in place.
        if(sl == this) {
            sl = null;
        }
    }
	// Use this for initialization
	void Awake () {
        sl = this;

        crossFadeTex = null;

        // Either pending value means this scene was reached as a loading screen.
        if(loadingScreen_scene2Load != string.Empty || loadingScreen_scene2LoadIdx != -1) {
            Resources.UnloadUnusedAssets();

            updateDelegate = DoLoadingScreen;
            cdTimer = loadingScreen_time;

            if (clearAssetsOnLoad) {
                Resources.UnloadUnusedAssets();
            }
        }
        
	}
	// Use this for initialization
	void Start () {
        
	}
	// Update is called once per frame
	void Update () {
        //check countdown
        if(updateDelegate != null) {
            updateDelegate();
        }
	}

    protected void DoLoadingScreen() {
        // Unscaled time keeps the countdown running even when Time.timeScale is 0.
        cdTimer -= Time.unscaledDeltaTime;
        if(cdTimer > 0f) {
            return;
        }
        //load screen
        if (loadingScreen_scene2Load != string.Empty) {
            updateDelegate = null;
            // Passing false makes P_LoadScene reset both pending values and load the destination
            // itself rather than the loading screen again.
            P_LoadScene(loadingScreen_scene2Load, false);
        } else if (loadingScreen_scene2LoadIdx != -1) {
            updateDelegate = null;
            P_LoadScene(loadingScreen_scene2LoadIdx, false);
        }
    }
}
