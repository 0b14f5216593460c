/*
 * Runs a two-step prompt that is shown a limited number of times. CheckHasShownElvaNo either calls
 * back at once, or it stores the callback and shows the first screen. FirstYes and SecondQuit
 * start the delayed close in UpdateClose, which hides everything and then fires the stored
 * callback. FirstNo swaps to the second screen. The number of times shown is counted in
 * PlayerPrefs under hasShownPlayerPrefs.
 */
using UnityEngine;

public class ElvaNoController : MonoBehaviour {
	public GameObject[] firstScreen;
	public GameObject[] secondScreen;

	public AnimEventController mainAnim;
	public GameObject mainGO;

	public SoundObject tapSound;

	protected string hasShownPlayerPrefs = "ElvaNoShown";
	/// <summary>
	/// Zero or less means no limit: the prompt is always shown and the count is never saved.
	/// </summary>
	protected int shownMaxTime = 1;
	protected int shownTimes = 0;

	protected float waitTime = 1.5f;

	protected bool onSecond = false;

	protected GlobalConsts.DelegateVoid onValidSelections;

	protected GlobalConsts.DelegateVoid updateDelegate;

	// Use this for initialization
	protected void Start () {
	
	}
	
	// Update is called once per frame
	protected void Update () {
		if (updateDelegate != null) {
			updateDelegate();
		}
	}

	public void CheckHasShownElvaNo(GlobalConsts.DelegateVoid onHasShown) {
		shownTimes = PlayerPrefs.GetInt(hasShownPlayerPrefs, 0);

		// With shownMaxTime 1, a first run reads 0 and shows the prompt; once FirstYes saves 1,
		// later runs read 1 and go straight to the callback.
		if (shownMaxTime > 0 && shownTimes >= shownMaxTime) {
			if (onHasShown != null) {
				onHasShown();
			}
			return;
		}

		// Added with +=, so each call made before a close fires when UpdateClose runs.
		this.onValidSelections += onHasShown;

		if (mainGO != null) {
			mainGO.SetActive(true);
		}

		if (mainAnim != null) {
			mainAnim.BoolPlayTrue();
		}

		foreach (GameObject go in firstScreen) {
			if (go == null)
				continue;

			go.SetActive(true);
		}
	}

	public void FirstYes() {
		// After FirstNo has shown the second screen, this Yes does nothing.
		if (onSecond)
			return;

		foreach (GameObject go in firstScreen) {
			if (go == null)
				continue;

			go.SetActive(false);
		}

		shownTimes++;
		if (shownMaxTime > 0) {
			PlayerPrefs.SetInt(hasShownPlayerPrefs, shownTimes);
		}

		if (mainAnim != null) {
			mainAnim.BoolPlayFalse();
		}

		this.updateDelegate = UpdateClose;
		if (mainAnim != null) {
			mainAnim.BoolPlayFalse();
		}

		if (tapSound != null) {
			SoundManager.PlayAudio(tapSound, false);
		}
	}

	public void FirstNo() {
		foreach (GameObject go in firstScreen) {
			if (go == null)
				continue;

			go.SetActive(false);
		}

		foreach (GameObject go in secondScreen) {
			if (go == null)
				continue;

			go.SetActive(true);
		}

		if (mainAnim != null) {
			mainAnim.SetIntParam("State", 1);
		}
		onSecond = true;

		if (tapSound != null) {
			SoundManager.PlayAudio(tapSound, false);
		}
	}

	public void SecondQuit() {
		if (mainAnim == null) {
			Application.Quit();
			return;
		}

		mainAnim.BoolPlayFalse();

		// Application.Quit replaces any stored callback, so the caller's callback does not fire on
		// this path.
		this.updateDelegate = UpdateClose;

		this.onValidSelections = Application.Quit;

		if (tapSound != null) {
			SoundManager.PlayAudio(tapSound, false);
		}
	}

	public void SecondBuy() {
		Debug.Log("SECONDBUY");
		Application.OpenURL("http://www.product.example/");

		if (tapSound != null) {
			SoundManager.PlayAudio(tapSound, false);
		}
	}

	protected void UpdateClose() {
		// waitTime starts at 1.5 seconds and is not restored here, so any later close on this
		// object finishes on its first frame.
		waitTime -= Time.deltaTime;
		if (waitTime > 0)
			return;

		this.updateDelegate = null;

		foreach (GameObject go in firstScreen) {
			if (go == null)
				continue;

			go.SetActive(false);
		}

		foreach (GameObject go in secondScreen) {
			if (go == null)
				continue;

			go.SetActive(false);
		}

		if (mainGO != null) {
			mainGO.SetActive(false);
		}

		if (this.onValidSelections != null) {
			onValidSelections();
			this.onValidSelections = null;
		}
	}
}
