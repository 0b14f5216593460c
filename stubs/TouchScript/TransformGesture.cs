// Stand-in for the TouchScript plug-in's TransformGesture (plug-in not rebuilt): a one-finger drag.
// BeginTransform / Pan are the input system's finger going down and moving;
// the screen move is projected to a world delta through the main camera (screen units when there is none).
using System;
using UnityEngine;

namespace TouchScript.Gestures.TransformGestures
{
	public class TransformGesture : Gesture
	{
		public event EventHandler<EventArgs> TransformStarted;
		public event EventHandler<EventArgs> Transformed;

		public Vector3 DeltaPosition { get; private set; }
		public Vector3 LocalDeltaPosition { get; private set; }

		public void BeginTransform(Vector2 screenPos = default)
		{
			if (State == GestureState.Idle && PointerDown(screenPos)) SetState(GestureState.Possible);
		}

		// The finger moves by delta screen pixels; the first move starts the transform.
		public void Pan(Vector2 delta)
		{
			if (State == GestureState.Idle) BeginTransform(float.IsNaN(ScreenPosition.x) ? Vector2.zero : ScreenPosition);
			if (State == GestureState.Idle) return;
			PointerMoved(ScreenPosition + delta);
			DeltaPosition = ToWorld(ScreenPosition) - ToWorld(PreviousScreenPosition);
			Transform parent = transform.parent;
			LocalDeltaPosition = parent == null ? DeltaPosition
				: parent.InverseTransformPoint(transform.position + DeltaPosition) - parent.InverseTransformPoint(transform.position);
			if (State == GestureState.Possible)
			{
				SetState(GestureState.Began);
				TransformStarted?.Invoke(this, EventArgs.Empty);
			}
			else SetState(GestureState.Changed);
			Transformed?.Invoke(this, EventArgs.Empty);
		}

		Vector3 ToWorld(Vector2 screen)
		{
			Camera cam = Camera.main;
			if (cam == null) return new Vector3(screen.x, screen.y, 0f);
			return cam.ScreenToWorldPoint(new Vector3(screen.x, screen.y, cam.WorldToScreenPoint(transform.position).z));
		}
	}
}
