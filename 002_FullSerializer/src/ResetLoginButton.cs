/*
 * Shows the stored username at start; when the optional button is tapped, it logs the user out and
 * loads "StartScene" with the loading screen.
 */
using UnityEngine;
using UnityEngine.UI;

public class ResetLoginButton : MonoBehaviour {
	public Text usernameTxt;
	public AnimatorTriggerer anim;

	public TouchscriptButton tsb;
	
	// Use this for initialization
	void Start () {
		if (usernameTxt != null) {
			usernameTxt.text = PlayerMetaData.GetUsername();
		}

		if (tsb != null) {
			tsb.AddOnTap(DoLogout);
		}
	}
	
	// Update is called once per frame
	void Update () {
	
	}

	public void DoLogout() {
		anim.TriggerStart();

		PlayerMetaData.LogoutUser();

		SceneLoader.LoadScene("StartScene", true, 0);
	}
}
