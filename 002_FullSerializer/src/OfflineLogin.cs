/*
 * On start, if PlayerMetaData reports it has not been initialised, loads or creates an offline
 * username kept in PlayerPrefs; the MainMenu scene is loaded either way. The static playSequential
 * flag, which ResetAndPlayTutorial sets, drives CheckDoOnboarding. That method checks three
 * per-user PlayerPrefs flags in a fixed order and loads the first onboarding scene whose flag is
 * still 0.
 */
using UnityEngine;
using UnityEngine.SceneManagement;

public class OfflineLogin : MonoBehaviour
{
  public static bool playSequential;

  public string onBoardingOri = "MagicSchoolBoard_animated_tutorial";
  public string onBoardingHerne = "MagicSchoolBoard_animated_tutorial_herne";
  public string onBoardingWM = "MagicSchoolBoard_animated_tutorial_wm";
  public string onBoardingMG = "MagicSchoolBoard_animated_tutorial_mg";
  /// <summary>
  /// InitOfflineMode appends a random suffix to this default the first time. Range(1000, 9999) on
  /// ints excludes the upper bound, so the result is like "offMSUser4821".
  /// </summary>
  public static string offlineUsername = "offMSUser";

  public static void SetOfflineInventory()
  {
    
  }

  public static void GetOfflineInventory()
  {
    
  }

  protected void Start()
  {
    if(!PlayerMetaData.HasInit())
    {
      InitOfflineMode();
    }

    SceneLoader.LoadScene("MainMenu", true, 1.0f);
  }

  protected void Update()
  {

  }

  protected void InitOfflineMode()
  {
    string currUser = PlayerPrefs.GetString("offlineUsername", string.Empty);
    // A name saved earlier is reused exactly as stored; only an empty or missing value creates a
    // new one.
    if(currUser != string.Empty)
    {
      offlineUsername = currUser;
      Debug.Log("Offline user : " + offlineUsername);
    }
    else
    {
      offlineUsername += UnityEngine.Random.Range(1000, 9999).ToString();
      PlayerPrefs.SetString("offlineUsername", offlineUsername);
      Debug.Log("Creating offline user " + offlineUsername);
    }
    
    GetOfflineInventory();
  }

  protected bool CheckDoOnboarding()
  {
    if (!playSequential)
      return false;
    // The current scene is stored as the chest scene's next scene before any onboarding load, and
    // it is reset to MainMenu once all three flags are set.
    CotSWinChestSceneController.s_nextScene = Application.loadedLevelName;

    // The keys are the username plus a suffix, and a missing key reads as 0, so a new user gets WM
    // first, then Herne, then MG.
    if (PlayerPrefs.GetInt(PlayerMetaData.GetUsername() + "_onboardWM", 0) == 0)
    {
      SceneLoader.LoadScene(onBoardingWM, true, 1.0f);
      return true;
    }

    if (PlayerPrefs.GetInt(PlayerMetaData.GetUsername() + "_onboardHerne", 0) == 0)
    {
      SceneLoader.LoadScene(onBoardingHerne, true, 1.0f);
      return true;
    }

    if (PlayerPrefs.GetInt(PlayerMetaData.GetUsername() + "_onboardMG", 0) == 0)
    {
      SceneLoader.LoadScene(onBoardingMG, true, 1.0f);
      return true;
    }

    // With all three flags non-zero, later calls return false at once until playSequential is set
    // again.
    playSequential = false;
    CotSWinChestSceneController.s_nextScene = "MainMenu";
    return false;
  }


}
