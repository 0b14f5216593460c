/*
 * A tap on tsb sets OfflineLogin.playSequential and resets the three per-user onboarding flags to
 * 0. OfflineLogin.CheckDoOnboarding can then run each onboarding scene again in order;
 * TutorialMenu is loaded after that.
 */
using UnityEngine;
using UnityEngine.SceneManagement;


public class ResetAndPlayTutorial : MonoBehaviour
{
  public TouchscriptButton tsb;

  public void OnTap()
  {
    OfflineLogin.playSequential = true;
    PlayerPrefs.SetInt(PlayerMetaData.GetUsername() + "_onboardWM", 0);
    PlayerPrefs.SetInt(PlayerMetaData.GetUsername() + "_onboardHerne", 0);
    PlayerPrefs.SetInt(PlayerMetaData.GetUsername() + "_onboardMG", 0);
    SceneLoader.LoadScene("TutorialMenu", true, 0);
  }


  protected void Start()
  {
    if(tsb != null)
    {
      tsb.AddOnTap(OnTap);
    }
  }

  // Update is called once per frame
  void Update()
  {

  }
}
