/*
 * Loads a configured scene when its TouchscriptButton is tapped, either at once or after
 * waitLoadTime seconds counted down in Update through updateDelegate. The static isWaitLoading
 * flag is shared by every instance, so while any one of them is counting down, LoadScene calls on
 * all of them are ignored. Start clears the flag so that one left set by an earlier scene cannot
 * block loading.
 */
using UnityEngine;

public class ButtonSceneLoader : MonoBehaviour 
{
	public TouchscriptButton tsb;
    public string sceneToLoad = string.Empty;

    public bool doWaitLoad;
    public float waitLoadTime = 0.5f;
    protected static bool isWaitLoading;
    public bool useLoadingScreen = true;

    protected DelVoid updateDelegate;

	void Start () 
	{
        if (isWaitLoading)
        {
            //clear a wait flag left over from a previous load
            isWaitLoading = false;
        }

        if (tsb != null)
        {
            tsb.AddOnTap(LoadScene);
        }
	}

    void Update()
    {
        if (updateDelegate != null)
        {
            updateDelegate();
        }
    }
	
	public virtual void LoadScene()
	{
        if(isWaitLoading)
        {
            //we only want to have one load action at a time!
            return;
        }

        if (!doWaitLoad)
        {
            GlobalConsts.gamePause = false;
            // An empty sceneToLoad still unpauses the game but loads nothing.
            if (sceneToLoad != string.Empty)
            {
                SceneLoader.LoadScene(sceneToLoad, useLoadingScreen, 0.0f);
            }
        }
        else
        {
            updateDelegate = UpdateWaitLoad;

            isWaitLoading = true;
        }
	}

    protected void UpdateWaitLoad()
    {
        // The countdown uses up waitLoadTime and never restores it, so a later wait on the same
        // instance ends on its first frame.
        waitLoadTime -= Time.deltaTime;

        if(waitLoadTime > 0)
        {
            return;
        }
        GlobalConsts.gamePause = false;
        
        isWaitLoading = false;
        if (sceneToLoad != string.Empty)
        {
            SceneLoader.LoadScene(sceneToLoad, useLoadingScreen, 0.0f);
        }
        updateDelegate = null;
    }

    protected delegate void DelVoid();
}
