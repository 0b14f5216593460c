/*
 * Scrolls a target vertically within a clamped range while sharing touch gestures with
 * LevelSelectController. Each drag is passed to the controller until a delta is more vertical than
 * horizontal while the controller accepts input. From then on the panel owns the drag and blocks
 * the controller until release.
 */
using UnityEngine;

public class CotSScrollPanel : MonoBehaviour {

	public float scrollSensitivity = 1f;
	public Transform target;
	public float minOffsetY;
	public float maxOffsetY;

	protected GlobalConsts.DelegateInt onTapCBInt = null;
	protected Vector3 currOffset = Vector3.zero;

	protected bool verticalPanning = false;

	// Use this for initialization
	void Start () {
		Init ();
	}
	
	// Update is called once per frame
	void Update () {
		
	}

	protected void Init(){
		if (target == null) {
			target = this.transform;
		}
			
		// pan delegate for boundaries 
		TouchScript.Gestures.TransformGestures.TransformGesture tg = GetComponent<TouchScript.Gestures.TransformGestures.TransformGesture>();
		if(tg != null){
			tg.Transformed += OnPan;
		}

		TouchScript.Gestures.ReleaseGesture rg = GetComponent<TouchScript.Gestures.ReleaseGesture>();
		if(rg != null){
			rg.Released += OnRelease;
		}

	}

	public virtual void OnPan(object sender, System.EventArgs e){
		TouchScript.Gestures.TransformGestures.TransformGesture tg = sender as TouchScript.Gestures.TransformGestures.TransformGesture;
		OnPan (tg.DeltaPosition);
	}

	public void OnPan(Vector3 delta){
		// If the controller is already busy and no vertical drag is active, the drag stays with
		// the controller.
		if (!LevelSelectController.CanInput () && !verticalPanning) {
			LevelSelectController.S_OnPan (delta);
			return;
		}

		// Example: delta (5, 2) is forwarded as a horizontal pan, while (1, 4) claims the gesture
		// for vertical scrolling.
		if (!verticalPanning && Mathf.Abs (delta.y) <= Mathf.Abs (delta.x)) {
			LevelSelectController.S_OnPan (delta);
			return;
		} else if (!verticalPanning && Mathf.Abs (delta.y) > Mathf.Abs (delta.x)) {
			LevelSelectController.LockScrolling (true);
			verticalPanning = true;
			LevelSelectController.SetCanInput(false);
		} 

		currOffset = target.transform.localPosition;
		// Clamps the new local y to [minOffsetY, maxOffsetY].
		currOffset.y = Mathf.Max (minOffsetY, Mathf.Min (maxOffsetY, currOffset.y + delta.y * scrollSensitivity));
		target.transform.localPosition = currOffset;
	}

	protected void OnRelease(object sender, System.EventArgs e){
		if (!verticalPanning) {
			LevelSelectController.S_OnRelease ();
			return;
		}		
		// Undoes the lock and input block taken in OnPan when the vertical drag began.
		LevelSelectController.SetCanInput(true);
		LevelSelectController.LockScrolling (false);
		verticalPanning = false;
	}
}
