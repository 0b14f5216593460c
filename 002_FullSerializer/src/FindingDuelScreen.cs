/*
 * Shows the ranked-duel panel as soon as the object awakes and keeps the screen from sleeping
 * until the object is destroyed. LoadGameScene waits the configured delay in a coroutine, then
 * loads the configured game scene. In debug multiplayer mode a label shows the player's MMR.
 */
using System.Collections;
using UnityEngine;

/// description: Script attached to the game object loading/finding duels.
public class FindingDuelScreen : MonoBehaviour 
{
	[SerializeField]
	private string gameSceneName;
	[SerializeField]
	private float sceneLoadDelay;
	[SerializeField]
	private RankedDuelPanel rankedDuelPanel;

	string fakeMMR = "1000";

	void OnDestroy()
	{
        Screen.sleepTimeout = SleepTimeout.SystemSetting;
    }

	// Use this for initialization
	void Awake () 
	{
		FindRankedDuel();
        Screen.sleepTimeout = SleepTimeout.NeverSleep;
	}

	/// <summary>
	/// Loads the game scene.
	/// </summary>
	public void LoadGameScene()
	{
		// The coroutine runs on this object, so destroying it before the delay elapses cancels the
		// load.
		StartCoroutine(LoadGameSceneCoroutine());
	}

	void OnGUI()
	{
		if (ConnectionSettings.IsDebugModeOn && ConnectionSettings.GameMode == GAMEMODE.MULTIPLAYER)
		{
			ShowDebugGUI();
		}
	}

	void ShowDebugGUI()
	{
		float xPos = 10;
		float yPos = 10;
		float width = 300;
		float height = 100;
		GUI.Label(new Rect(xPos, yPos, width, height), "MMR = " + PlayerMetaData.GetPlayerMMR());
	}

	private void FindRankedDuel()
	{
		// rankedDuelPanel must be assigned, since this runs from Awake without a null check.
		rankedDuelPanel.Show();
	}

	IEnumerator LoadGameSceneCoroutine()
	{
		yield return new WaitForSeconds(sceneLoadDelay);
		SceneLoader.LoadScene(gameSceneName, false, 0f);
	}
}
