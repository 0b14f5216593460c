/*
 * Animates a number toward a target in a Text and/or a TextBouncer. RunTo picks a signed speed and
 * installs UpdateNumberRun as the per-frame delegate. UpdateNumberRun steps curr, refreshes both
 * displays and snaps to the target once it is reached.
 */
using UnityEngine;

using UnityEngine.UI;

public class TextNumberRunner : MonoBehaviour {
	public Text textUI;
	public TextBouncer textBouncer;

	public float runSpeed = 100;
	public bool isInt = true;
	public float maxRunTime = 3;
	public bool skipFirstRun = false;

	protected float realRunSpeed = 0;

	protected float target;
	protected float curr;

	protected GlobalConsts.DelegateVoid updateDelegate;

	// Use this for initialization
	void Start () {
	
	}
	
	// Update is called once per frame
	void Update () {
		if (updateDelegate != null) {
			updateDelegate();
		}
	}

	public void RunTo(float num, bool doRun = true) {
		// The first call after skipFirstRun is set jumps straight to the value, then clears the
		// flag.
		if (skipFirstRun) {
			doRun = false;
			skipFirstRun = false;
		}

		target = num;

		if (!doRun) {
			curr = target;
			realRunSpeed = 0;
			UpdateNumberRun();
			return;
		}

		if (runSpeed < 0) {
			runSpeed = -runSpeed;
		}

		// A run takes at most maxRunTime. With runSpeed 100 and maxRunTime 3, a gap of 1000 runs
		// at 1000/3 per second, while a gap of 50 runs at 100 and ends after 0.5 seconds.
		if (runSpeed * maxRunTime < Mathf.Abs(target-curr)) {
			realRunSpeed = (target-curr) / maxRunTime;
		}
		else if (target > curr) {
			realRunSpeed = runSpeed;
		}
		else {
			realRunSpeed = -runSpeed;
		}
		// Assigned rather than added, so a new RunTo replaces a run in progress.
		updateDelegate = UpdateNumberRun;
	}

	protected void UpdateNumberRun() {
		curr += realRunSpeed*Time.deltaTime;
		if (textBouncer != null) {
			if (isInt) {
				textBouncer.text = Mathf.FloorToInt(curr).ToString();
			}
			else {
				textBouncer.text = curr.ToString();
			}
		}
		if (textUI != null) {
			if (isInt) {
				textUI.text = Mathf.FloorToInt(curr).ToString();
			}
			else {
				textUI.text = curr.ToString();
			}
		}

		if (realRunSpeed > 0) {
			if (curr < target)
				return;
		}
		else {
			// When curr already equals target, the speed is negative, and this check ends the run
			// on the first frame.
			if (curr > target)
				return;
		}

		//End run
		curr = target;
		realRunSpeed = 0;
		updateDelegate -= UpdateNumberRun;

		if (textUI != null) {
			if (isInt) {
				textUI.text = Mathf.FloorToInt(curr).ToString();
			}
			else {
				textUI.text = curr.ToString();
			}
		}
		if (textBouncer != null) {
			if (isInt) {
				textBouncer.text = Mathf.FloorToInt(curr).ToString();
			}
			else {
				textBouncer.text = curr.ToString();
			}
		}
	}
}
