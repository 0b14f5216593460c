/*
 * Runs a startup splash once per application run. An optional logo object is shown for three
 * seconds on the first few launches, then a full-screen movie plays, and afterwards the objects in
 * onDoneReveal are switched on. The static hasShown flag makes later loads of the scene skip
 * straight to revealing those objects. Each phase advances through updateDelegate, which Update
 * calls every frame.
 */
using UnityEngine;
using UnityEngine.SceneManagement;

public class SplashScreenAnim : MonoBehaviour {
    public static bool hasShown;

    public Renderer rend;
    public GameObject[] onDoneReveal;

    public GameObject ElvaNoGO;    //elvaNo object
    public int maxCatchDisp = 3;
    public ElvaNoController elvaNo;

    protected GlobalConsts.DelegateVoid updateDelegate;
    protected float timer;
    protected int timesShowedElvaNo;

    //=============================
    void Awake() {
        if(onDoneReveal != null) {
            foreach(GameObject go in onDoneReveal) {
                // These stay hidden until the splash ends or is skipped.
                go.SetActive(false);
            }
        }
        Screen.sleepTimeout = SleepTimeout.NeverSleep;
    }
    // Use this for initialization
    void Start() {
        if (!hasShown) {
            StartSplash();
        } else {
            if (onDoneReveal != null) {
                foreach (GameObject go in onDoneReveal) {
                    go.SetActive(true);
                }
            }
        }

        hasShown = true;
    }

    // Update is called once per frame
    void Update() {
        if(updateDelegate != null) {
            updateDelegate();
        }
    }

    protected void StartSplash() {
        //check if we've shown elvaNo
        timesShowedElvaNo = PlayerPrefs.GetInt("ElvaNoDisp",0);
        // Example: with maxCatchDisp 3, the logo appears on the first three launches, counted
        // across runs in PlayerPrefs. A negative maxCatchDisp shows it every time. Without
        // ElvaNoGO this step is skipped and the count is not touched.
        if(timesShowedElvaNo < maxCatchDisp || maxCatchDisp < 0) {
            if(ElvaNoGO != null) {
                //show elvaNo logo
                timer = 3f;
                updateDelegate = UpdateWaitElvaNo;
                ElvaNoGO.SetActive(true);
                return;
            }
        }
        // Without a controller the movie starts at once; otherwise StartMovie is handed to the
        // controller as a callback.
        if(elvaNo == null) {
            StartMovie();
        } else {
            elvaNo.CheckHasShownElvaNo(StartMovie);
        }
    }

    protected void UpdateWaitElvaNo() {
        timer-=Time.deltaTime;
        if(timer>0f) {
            return;
        }
        updateDelegate = null;
        // The count is saved only after the logo has been shown for the full three seconds.
        PlayerPrefs.SetInt("ElvaNoDisp",timesShowedElvaNo+1);
        ElvaNoGO.SetActive(false);

        if(elvaNo == null) {
            StartMovie();
        } else {
            elvaNo.CheckHasShownElvaNo(StartMovie);
        }
    }

    protected void StartMovie() {
        //start movie0
        Debug.Log("RUNNING MOVIE");
        Handheld.PlayFullScreenMovie("Videos/LOGO_DROP_TABLET_w_Sound.mp4", Color.black, FullScreenMovieControlMode.CancelOnInput, FullScreenMovieScalingMode.AspectFill);
        // After the movie call, a 0.1 second wait passes before the hidden objects are revealed.
        timer = 0.1f;
        updateDelegate = UpdateWaitSwitchScene;
    }

    protected void UpdateWaitSwitchScene() {
        timer -= Time.deltaTime;
        if(timer>0f) {
            return;
        }
        updateDelegate = null;

        if(onDoneReveal != null) {
            foreach(GameObject go in onDoneReveal) {
                go.SetActive(true);
            }
        }
    }
}
