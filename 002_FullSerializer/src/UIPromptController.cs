/*
 * Shows a titled message bubble with OK and cancel callbacks. Tapping either button clears both
 * callbacks, closes the bubble and then runs the chosen one.
 */
using UnityEngine;

using UnityEngine.UI;

public class UIPromptController : MonoBehaviour {
	public AnimEventController bubbleAnim;

	public Text titleTxt;
	public Text msgTxt;

	protected GlobalConsts.DelegateVoid onTapOk;
	protected GlobalConsts.DelegateVoid onTapCancel;
	protected bool showing = false;

	// Use this for initialization
	void Start () {
	
	}
	
	// Update is called once per frame
	void Update () {
	
	}

	public void OnTapDone() {
		GlobalConsts.DelegateVoid ok = onTapOk;

		// The prompt closes before the callback runs, so a prompt shown from inside that callback
		// is not closed straight afterward.
		onTapOk = null;
		onTapCancel = null;

		ClosePrompt();

		if (ok != null) {
			ok();
		}
	}

	public void OnTapCancel() {
		GlobalConsts.DelegateVoid cancel = onTapCancel;

		onTapCancel = null;
		onTapOk = null;

		ClosePrompt();

		if (cancel != null) {
			cancel();
		}
	}

	public void ShowPrompt(string title, string msg, 
		GlobalConsts.DelegateVoid onDone,
		GlobalConsts.DelegateVoid onCancel = null) {
		titleTxt.text = title;
		msgTxt.text = msg;
		// Replaces any callbacks of a prompt that is already showing.
		onTapOk = onDone;
		onTapCancel = onCancel;

		showing = true;
		if (bubbleAnim != null) {
			bubbleAnim.BoolPlayTrue();
		}
	}

	public void ClosePrompt() {
		if (!showing)
			return;

		onTapOk = null;
		onTapCancel = null;

		if (bubbleAnim != null) {
			bubbleAnim.BoolPlayFalse();
		}

		showing = false;
	}
}
