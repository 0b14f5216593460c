/*
 * Lets the player pick a breath count from 1 to maxBN with buttons or a horizontal flick. Each
 * change is written to the shared MMMeterBase.breathNum, and the three labels are refreshed. Start
 * reads the starting value from that static field and needs a FlickGesture on the same object.
 */
using UnityEngine;

using UnityEngine.UI;

using TouchScript;
using TouchScript.Gestures;

public class MagicSchoolBPMSettings : MonoBehaviour {
	public Text middle;
	public Text left;
	public Text right;

	public GameObject nextScreen;

	public int currBreathNum = 4;

	public int maxBN = 10;

	void Awake() {
		CachedDataLogging.SetEventDict("MSBreathNum", GlobalConsts.BPM.ToString());
	}

	// Use this for initialization
	void Start() {
		this.GetComponent<FlickGesture>().StateChanged += OnFlickGesture;

		currBreathNum = MMMeterBase.breathNum;
		UpdateBPMDisplay();
	}

	// Update is called once per frame
	void Update() {
		
	}

	public void Increase(int val = 1) {
		// Clamps to 1..maxBN: from 9 with maxBN 10, Increase(3) gives 12, which is capped to 10.
		currBreathNum = Mathf.Max(1, currBreathNum + val);
		currBreathNum = Mathf.Min(maxBN, currBreathNum);
		MMMeterBase.breathNum = currBreathNum;

		UpdateBPMDisplay();
	}

	public void Decrease(int val = 1) {
		currBreathNum = Mathf.Max(1, currBreathNum - val);
		currBreathNum = Mathf.Min(maxBN, currBreathNum);
		MMMeterBase.breathNum = currBreathNum;

		UpdateBPMDisplay();
	}

	public void ShowScreen() {
		this.gameObject.SetActive(true);
	}

	public void Back() {
		Application.LoadLevel("ChooseGame");
	}

#region TouchScript

	protected void OnFlickGesture(object sender, GestureStateChangeEventArgs e) {
		FlickGesture gesture = sender as FlickGesture;

		Vector2 vec2 = Vector2.zero;
		// Notice: this code will be hit 2 times: one for recognition of Gesture (Identified state) and next - for doing actions (Ended).
		if (e.State == Gesture.GestureState.Ended) {
			vec2 = gesture.ScreenFlickVector;
		}
		else {
			return;
		}

		// A rightward flick lowers the count, and any other flick, including one with zero x,
		// raises it; both stay within 1..maxBN.
		if (vec2.x > 0) {
			currBreathNum = Mathf.Max(1, currBreathNum - 1);
		}
		else {
			currBreathNum = Mathf.Min(maxBN, currBreathNum + 1);
		}
		MMMeterBase.breathNum = currBreathNum;

		UpdateBPMDisplay();
	}
#endregion

	/// <summary>
	/// The middle label shows the value, the left one the value below (never under 0), and the
	/// right one the value above capped at maxBN, so at 10 the labels read 9, 10, 10.
	/// </summary>
	protected void UpdateBPMDisplay() {
		if (middle != null) {
			middle.text = string.Format("{0:D}", currBreathNum);
		}

		if (left != null) {
			left.text = string.Format("{0:D}", Mathf.Max(0, currBreathNum-1));
		}

		if (right != null) {
			right.text = string.Format("{0:D}", Mathf.Min(maxBN, currBreathNum+1));
		}
	}
}
