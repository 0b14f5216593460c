// Stand-in for the TouchScript plug-in's discrete gestures (plug-in not rebuilt): TapGesture, PressGesture,
// ReleaseGesture and FlickGesture. Tap/Press/Release/Flick are the input system's touch reaching the gesture.
using System;
using UnityEngine;

namespace TouchScript.Gestures
{
	public class TapGesture : Gesture
	{
		public event EventHandler<EventArgs> Tapped;

		// A finger down and up at screenPos.
		public void Tap(Vector2 screenPos = default)
		{
			if (PointerDown(screenPos)) Recognize(Tapped);
		}
	}

	public class PressGesture : Gesture
	{
		public event EventHandler<EventArgs> Pressed;

		public void Press(Vector2 screenPos = default)
		{
			if (PointerDown(screenPos)) Recognize(Pressed);
		}
	}

	public class ReleaseGesture : Gesture
	{
		public event EventHandler<EventArgs> Released;

		public void Release(Vector2 screenPos = default)
		{
			if (PointerDown(screenPos)) Recognize(Released);
		}
	}

	public class FlickGesture : Gesture
	{
		public event EventHandler<EventArgs> Flicked;

		public Vector2 ScreenFlickVector { get; private set; }

		// A finger swept by vector (screen pixels) from screenPos and lifted.
		public void Flick(Vector2 vector, Vector2 screenPos = default)
		{
			if (!PointerDown(screenPos)) return;
			PointerMoved(screenPos + vector);
			ScreenFlickVector = vector;
			Recognize(Flicked);
		}
	}
}
