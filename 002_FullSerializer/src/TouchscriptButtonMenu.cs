/*
 * A menu button that always plays the tap animation. Its callbacks run only when
 * LevelSelectController allows input, unless checkMenuPanning is off or the check is skipped, and
 * tapSoundId plays after them. It also forwards pan deltas and releases to LevelSelectController.
 */
using UnityEngine;
using TouchScript.Gestures;
using TouchScript.Gestures.TransformGestures;
using System;

public class TouchscriptButtonMenu : TouchscriptButton {
	
	public string tapSoundId = "CoTS_AcceptButton";
	public bool checkMenuPanning = true;
	
	public override void OnTap() {
		OnTap (false);
	}
	
	public void OnTap(bool skipCheck) {
		
		Debug.Log("ONTAP");
		if (btnAnim != null) {
			if (tapTrig == string.Empty) {btnAnim.TriggerStart();} else {btnAnim.TriggerStr(tapTrig);}
		}
		if (btnAnim != null) { btnAnim.BoolPlayFalse("Down");}
		
		// Returning here comes after the animation, so a blocked tap still animates but runs no
		// callbacks and plays no sound.
		if (!skipCheck && checkMenuPanning && !LevelSelectController.CanInput()) { return; }
		
		if (onTap != null) { onTap(); }
		if (onTapStr != null) { onTapStr(onTapStrParam); }
		
		if (!string.IsNullOrEmpty(tapSoundId)) {
			SoundManager.PlayAudio(tapSoundId, false);
		}
	}
	
	public override void OnRelease(object sender, GestureStateChangeEventArgs e) {
		base.OnRelease(sender, e);
		
		LevelSelectController.S_OnRelease();
	}
	
	protected void OnPan(object sender, EventArgs e) { 
		TransformGesture tg = sender as TransformGesture;
		// Each state change forwards the gesture's latest DeltaPosition.
		Vector3 dir = tg.DeltaPosition;
		LevelSelectController.S_OnPan(dir);
	}
	
	// Use this for initialization
	void Start () {
		Init();
		TransformGesture pg = GetComponent<TransformGesture>();
		if (pg != null) { pg.StateChanged += OnPan; }
		ReleaseGesture rg = GetComponent<ReleaseGesture>();
		if (rg != null) { rg.StateChanged += OnRelease; }
	}
}
