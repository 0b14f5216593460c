/*
 * Shows a result screen for a win, loss or draw with two optional info lines. It moves on when the
 * player taps the button or an optional countdown runs out. OnNext hides the screen, then either
 * runs an end-game delegate or loads "UnlockedCardScene". OnReplay reloads the current level, and
 * OnBPM opens the BPMChooser screen. Update drives the countdown and any per-frame delegate.
 */
using UnityEngine;

using UnityEngine.UI;
using TouchScript.Behaviors;

public class WinLoseScreen : MonoBehaviour {
	public enum RESULT {WIN, LOSE, DRAW}

	public GameObject[] winGO;
	public GameObject[] loseGO;
	public GameObject[] drawGO;

	public BPMChooser bpmScreen;

	public Text addText;
	public Text addText2;

	public TouchscriptButton tsButton;

	public float countdownTimer = 15;
	public bool doCountDown = false;

	protected GlobalConsts.DelegateVoid updateDelegate;

	protected GlobalConsts.BoolDelegateVoid canQuitBool;

	protected GlobalConsts.DelegateVoid endGameDel;
	// Use this for initialization
	void Start () {
		if (tsButton != null) {
			tsButton.AddOnTap(OnNext);
		}

		// CheckIsNetworkGame clears the delegate on its first call, so it runs for one frame only.
		updateDelegate = CheckIsNetworkGame;
	}

	// Update is called once per frame
	void Update () {
		if (doCountDown) {
			countdownTimer -= Time.deltaTime;
			// OnNext hides and deactivates this object, which stops further Update calls.
			if (countdownTimer <= 0) {
				OnNext();
			}
		}

		if (updateDelegate != null) {
			updateDelegate();
		}
	}

	public void ShowScreen(bool win, string addInfo = "", string addInfo2 = "") {
		this.gameObject.SetActive(true);

		if (win) {
			if (winGO != null) {
				foreach (GameObject go in winGO) {
					if (go == null)
						continue;

					go.SetActive(true);
				}
			}
		}
		else {
			if (loseGO != null) {
				foreach (GameObject go in loseGO) {
					if (go == null)
						continue;

					go.SetActive(true);
				}
			}
		}

		if (addText != null) {
			addText.text = addInfo;
		}

		if (addText2 != null) {
			addText2.text = addInfo2;
		}

		// A negative countdownTimer turns the countdown off. The default of 15 moves on 15 seconds
		// after the screen is shown, counting only while the object is active.
		doCountDown = countdownTimer >= 0;
	}

	public void ShowScreen(RESULT win, string addInfo = "", string addInfo2 = "") {
		if (win == RESULT.WIN) {
			ShowScreen(true, addInfo, addInfo2);
		}
		else if (win == RESULT.LOSE) {
			ShowScreen(false, addInfo, addInfo2);
		}
		else {
			this.gameObject.SetActive(true);

			if (drawGO != null) {
				foreach (GameObject go in drawGO) {
					if (go == null)
						continue;

					go.SetActive(true);
				}
			}
			if (addText != null) {
				addText.text = addInfo;
			}
			if (addText2 != null) {
				addText2.text = addInfo2;
			}

			doCountDown = countdownTimer >= 0;
		}
	}

	public void OnReplay() {
		HideMenu();
		Application.LoadLevel(Application.loadedLevel);
	}

	public void OnBPM() {
		if (bpmScreen != null) {
			bpmScreen.ShowScreen();
		}

		HideMenu();
	}

	public void OnNext() {
		HideMenu();
		// Without an end-game delegate, the next scene loads; the delegate is cleared after use so
		// it runs only once.
		if (endGameDel == null) {
			SceneLoader.LoadScene("UnlockedCardScene", useLoadingScreen:true, time:0);
		}
		else {
			endGameDel();
		}
		endGameDel = null;
	}

	public void HideMenu() {
		if (loseGO != null) {
			foreach (GameObject go in loseGO) {
				if (go == null)
					continue;
				go.SetActive(false);
			}
		}

		if (winGO != null) {
			foreach (GameObject go in winGO) {
				if (go == null)
					continue;

				go.SetActive(false);
			}
		}

		this.gameObject.SetActive(false);
	}

	protected void CheckIsNetworkGame() {
		updateDelegate = null;
	}

	protected void UpdateCanQuit() {
		if (!canQuitBool())
			return;

		updateDelegate = null;

		if (tsButton != null) {
			tsButton.gameObject.SetActive(true);
		}
	}
}
