/*
 * A pause menu toggled by a tsb tap. Opening it sets GlobalConsts.gamePause and loads the current
 * BPM and breath count. The BPM and breath-count handlers clamp the new values, write them back to
 * GlobalConsts.BPM and MMMeterBase.breathNum, and log them through CachedDataLogging. Closing the
 * menu makes each player's MSBreathingAnim recheck its speed. With instantQuit, a tap surrenders
 * instead of opening the menu, and OnDestroy always clears the pause.
 */
using UnityEngine;
using TouchScript.Gestures;
using UnityEngine.UI;

public class PauseMenu : MonoBehaviour
{
  public TouchscriptButton tsb;
  public bool showingMenu;
  public GameObject menuGO;
  public Text bpmText;
  public Text breathNumText;
  public bool instantQuit;

  public float currBPM = 6.5f;
  public float maxBPM = 30;
  public float minBPM = 1;
  public int breathNum = 4;
  public int minBreath = 1;
  public int maxBreath = 10;
  protected bool surrenderring;
  protected bool changedBPM;

  public void ToggleMenu()
  {
    if (surrenderring)
      return;

    if (!instantQuit)
      ShowMenu(!showingMenu);
    else
      OnSurrender();
  }

  public void ShowMenu(bool val)
  {
    if (menuGO != null)
      menuGO.SetActive(val);

    GlobalConsts.gamePause = val;
    if (val)
    {
      // The menu's values are refreshed from the globals each time it opens, so changes made
      // elsewhere show up.
      currBPM = GlobalConsts.BPM;
      breathNum = MMMeterBase.breathNum;
      UpdateBPMDisplay();
    }
    showingMenu = val;

    if(!showingMenu)
    {
      // On close, each player's breathing animation rechecks its speed, so a new BPM takes effect.
      MagicSchoolPlayerController[] players = MagicSchoolPlayerController.GetPlayerList();
      for (int i = 0; i < players.Length; i++)
      {
        MSBreathingAnim breath = players[i].GetComponent<MSBreathingAnim>();
        if (breath != null)
          breath.ReCheckSpeed();
      }
      changedBPM = false;
    }
  }

  public void OnSurrender()
  {
    // Nothing happens in the END phase. During RUNNING, player 0's health is set to 0 if no player
    // is dead yet, then the death check runs and the game is unpaused. In any other phase,
    // UnlockedCardScene loads only in single-player outside tutorial mode.
    if (surrenderring || CotSGameController.GetCurrPhase() == CotSGameController.PHASE.END)
      return;

    if (CotSGameController.GetCurrPhase() == CotSGameController.PHASE.RUNNING)
    {
      if (!MagicSchoolPlayerController.HasDeadPlayer(false))
      {
        MagicSchoolPlayerController player = MagicSchoolPlayerController.GetPlayer(0, false);
        player.health = 0;
      }
      CotSGameState.S_CheckPlayerDeaths();
      ShowMenu(false);
      GlobalConsts.gamePause = false;
    }
    else if (!CotSLoginInit.tutorialMode
            && ConnectionSettings.GameMode == GAMEMODE.SINGLEPLAYER )
    {
      SceneLoader.LoadScene("UnlockedCardScene", true, 0);
    }
  }

  public void OnChangeBPM(float delta)
  {
    // BPM is clamped to [minBPM, maxBPM]; with the defaults, 29.5 + 1 gives 30.
    currBPM = Mathf.Max(minBPM, currBPM+delta);
    currBPM = Mathf.Min(maxBPM, currBPM);
    GlobalConsts.BPM=currBPM;
    CachedDataLogging.SetEventDict("BPM", GlobalConsts.BPM.ToString());
    UpdateBPMDisplay();
    changedBPM = true;
  }

  public void OnChangeBreathNum(int delta)
  {
    // The breath count is clamped to [minBreath, maxBreath], which is 1 to 10 by default.
    breathNum = Mathf.Max(minBreath, breathNum + delta);
    breathNum = Mathf.Min(maxBreath, breathNum);
    MMMeterBase.breathNum=breathNum;
    UpdateBPMDisplay();
  }

  protected void OnDestroy()
  {
    GlobalConsts.gamePause = false;
  }

  protected void Start()
  {
    if(tsb != null)
    {
      tsb.AddOnTap(ToggleMenu);
    }

    currBPM = GlobalConsts.BPM;
    breathNum = MMMeterBase.breathNum;
    UpdateBPMDisplay();
  }

	// Update is called once per frame
	void Update ()
	{
	
	}

  protected void UpdateBPMDisplay()
  {
    if(bpmText != null)
    {
      // F1 shows one decimal, for example "6.5"; d shows the integer breath count.
      bpmText.text = string.Format("{0:F1}", currBPM);
    }

    if (breathNumText != null)
    {
      breathNumText.text = string.Format("{0:d}", breathNum);
    }
    // The logged BPM comes from GlobalConsts.BPM, not currBPM.
    CachedDataLogging.SetEventDict("BPM", GlobalConsts.BPM.ToString());
    CachedDataLogging.SetEventDict("BreathNum", breathNum.ToString());
  }
}
