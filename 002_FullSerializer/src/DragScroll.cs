/*
 * Pans a target transform by the local delta of a TransformGesture, clamping each unlocked axis
 * between minVal and maxVal. Handlers added through the two setters receive the raw delta and the
 * new local position after each move.
 */
using UnityEngine;
using System;
using TouchScript.Gestures.TransformGestures;

public class DragScroll : MonoBehaviour
{
	public delegate void DelegateVector3(Vector3 param);
	
	public bool lockX = true;
	public bool lockY;
	public bool lockZ = true;

	public Vector3 minVal;
	public Vector3 maxVal;
	public Transform targetMove;

	protected DelegateVector3 onScroll;
	protected DelegateVector3 onScrollDelta;
	
	/// <summary>
	/// Null is ignored; each call adds one more handler.
	/// </summary>
	public void SetOnScroll(DelegateVector3 del) {
		if (del != null) {
			onScroll += del;
		}
	}
	
	public void SetOnScrollDelta(DelegateVector3 del) {
		if (del != null) {
			onScrollDelta += del;
		}
	}
	
	/// <summary>
	/// For example, with y at 2, a delta of 3 and maxVal.y 4, y becomes 4, while onScrollDelta
	/// still gets the full delta of 3.
	/// </summary>
	public void OnPan(object sender, System.EventArgs e) {
		TransformGesture g = sender as TransformGesture;
		Vector3 delPos = g.LocalDeltaPosition;
		Vector3 trPos = targetMove.localPosition;
		
		if (!lockX) {
			trPos.x = Mathf.Clamp(trPos.x + delPos.x, minVal.x, maxVal.x);
		}
		if (!lockY) {
			trPos.y = Mathf.Clamp(trPos.y + delPos.y, minVal.y, maxVal.y);
		}
		if (!lockZ) {
			trPos.z = Mathf.Clamp(trPos.z + delPos.z, minVal.z, maxVal.z);
		}
		
		targetMove.localPosition = trPos;
		
		if (onScrollDelta != null) {
			onScrollDelta.Invoke(delPos);
		}
		
		if (onScroll != null) {
			onScroll.Invoke(trPos);
		}
	}

	// Use this for initialization
	void Start () {
		TransformGesture tg = GetComponent<TransformGesture>();
		if (tg != null) {
			// Subscribes to Transformed, so this runs on each move while a gesture goes on.
			GetComponent<TransformGesture>().Transformed += OnPan;
		}
		
		// With no target set, the object itself is moved.
		if (targetMove == null) {
			targetMove = transform;
		}
	}
	
	// Update is called once per frame
	void Update () {
	
	}
}
