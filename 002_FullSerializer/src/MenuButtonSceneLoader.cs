/*
 * Button loader for the main menu. Repeated presses during a wait are ignored. Without a wait it
 * unpauses the game and loads the scene unless the name is empty. With a wait it installs
 * UpdateWaitLoad and freezes menu input, scrolling and the context menu.
 */
using UnityEngine;

public class MenuButtonSceneLoader : ButtonSceneLoader
{
	public override void LoadScene()
    {
        if (isWaitLoading)
            return;

        if (!doWaitLoad)
        {
            GlobalConsts.gamePause = false;
            if (sceneToLoad != string.Empty)
            {
                SceneLoader.LoadScene(sceneToLoad, useLoadingScreen);
            }
        }
        else
        {
            updateDelegate = UpdateWaitLoad;
            isWaitLoading = true;

            LevelSelectController.SetCanInput(false);
            LevelSelectController.LockScrolling(true);
            LevelSelectController.ShowContextMenu(false);
        }
    }
}
