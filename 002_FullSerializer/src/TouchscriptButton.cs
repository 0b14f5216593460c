/*
 * Turns Touchscript gestures on the same object into button behaviour: a TapGesture is required,
 * while PressGesture and ReleaseGesture are optional. Only gesture changes that reach Ended have
 * any effect. A press sets the animator's Down flag, and a release or tap clears it. A tap runs
 * the registered void callbacks before the string callbacks, which receive onTapStrParam.
 */
using UnityEngine;
using TouchScript.Gestures;

public class TouchscriptButton : MonoBehaviour {
	
	public AnimatorTriggerer btnAnim;
	public string tapTrig = string.Empty;
	public bool trigOnDown;
	
	protected GlobalConsts.DelegateVoid onTap;
	protected GlobalConsts.DelegateStr onTapStr;
	public string onTapStrParam = string.Empty;
	protected bool isDown;
	
	public void ClearOnTap() { onTap = null; }
	public void ClearOnTapStr() { onTapStr = null; }
	
	/// <summary>
	/// Null delegates are ignored, and each call adds another subscriber, so registering the same
	/// method twice runs it twice.
	/// </summary>
	public void AddOnTap(GlobalConsts.DelegateStr del) { if (del != null) { onTapStr += del; } }
	public void AddOnTap(GlobalConsts.DelegateVoid del) { if (del != null) { onTap += del; } }
	
	public virtual void OnTap() {
		if (btnAnim != null && !trigOnDown) {
			// An empty tapTrig fires the default start trigger, and any other value fires the
			// named trigger; here it fires on tap unless trigOnDown moves it to press.
			if (tapTrig == string.Empty) {btnAnim.TriggerStart();} else {btnAnim.TriggerStr(tapTrig);}
		}
		if (onTap != null) { onTap(); }
		if (onTapStr != null) { onTapStr(onTapStrParam); }
		if (btnAnim != null) { btnAnim.BoolPlayFalse("Down");}
	}
	
	public void OnTap(object sender, GestureStateChangeEventArgs e) {
		if (e.State != Gesture.GestureState.Ended) { return; }
		OnTap();
	}
	
	public void OnPress(object sender, GestureStateChangeEventArgs e) {
		if (e.State != Gesture.GestureState.Ended) { return; }
		if (btnAnim != null) { btnAnim.BoolPlayTrue("Down");}
		if (btnAnim != null && trigOnDown) {
			if (tapTrig == string.Empty) {btnAnim.TriggerStart();} else {btnAnim.TriggerStr(tapTrig);}
		}
	}
	
	public virtual void OnRelease(object sender, GestureStateChangeEventArgs e) {
		if (e.State != Gesture.GestureState.Ended) { return; }
		if (btnAnim != null) { btnAnim.BoolPlayFalse("Down");}
	}
	
	// Use this for initialization
	void Start () {
		Init ();
	}
	
	protected void Init() {
		GetComponent<TapGesture>().StateChanged += OnTap;
		PressGesture pressGesture = GetComponent<PressGesture>();
		if (pressGesture != null) {
			pressGesture.StateChanged += OnPress;
		}
		ReleaseGesture releaseGesture = GetComponent<ReleaseGesture>();
		if (releaseGesture != null) {
			releaseGesture.StateChanged += OnRelease;
		}
	}
}
