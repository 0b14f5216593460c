// Stand-in for the TouchScript plug-in's Gesture base, its state change event and pointers (plug-in not
// rebuilt): input reaches a gesture through the public input calls on each gesture kind (Tap, Press,
// Release, Flick, Pan...), which set its state and raise its events in the order real input would.
using System;
using System.Collections.Generic;
using TouchScript.Pointers;
using UnityEngine;

namespace TouchScript.Pointers
{
	public class Pointer
	{
		public int Id { get; }
		internal Pointer(int id) { Id = id; }
	}
}

namespace TouchScript.Gestures
{
	public class GestureStateChangeEventArgs : EventArgs
	{
		public Gesture.GestureState State { get; }
		public GestureStateChangeEventArgs(Gesture.GestureState state)
		{
			State = state;
		}
	}

	public abstract class Gesture : MonoBehaviour
	{
		// Recognized (a discrete gesture is recognised) and Ended (its action is done) are distinct here.
		public enum GestureState { Idle, Possible, Began, Changed, Ended, Cancelled, Failed, Recognized }

		static int s_nextPointerId;
		readonly List<Pointer> m_pointers = new List<Pointer>();

		public event EventHandler<GestureStateChangeEventArgs> StateChanged;

		public GestureState State { get; private set; }
		public IList<Pointer> ActivePointers => m_pointers.AsReadOnly();
		// No input yet: an invalid (NaN) position, as the plug-in reports.
		public Vector2 ScreenPosition { get; private set; } = new Vector2(float.NaN, float.NaN);
		public Vector2 PreviousScreenPosition { get; private set; } = new Vector2(float.NaN, float.NaN);

		// A pointer comes down on the gesture; input only reaches an active and enabled gesture.
		protected bool PointerDown(Vector2 screenPos)
		{
			if (!isActiveAndEnabled) return false;
			m_pointers.Add(new Pointer(++s_nextPointerId));
			PreviousScreenPosition = ScreenPosition = screenPos;
			return true;
		}

		protected void PointerMoved(Vector2 screenPos)
		{
			PreviousScreenPosition = ScreenPosition;
			ScreenPosition = screenPos;
		}

		protected void SetState(GestureState state)
		{
			State = state;
			StateChanged?.Invoke(this, new GestureStateChangeEventArgs(state));
		}

		// A discrete gesture: possible, recognised (its own event), ended, then idle again with its pointers gone.
		protected void Recognize(EventHandler<EventArgs> recognized)
		{
			SetState(GestureState.Possible);
			SetState(GestureState.Recognized);
			recognized?.Invoke(this, EventArgs.Empty);
			SetState(GestureState.Ended);
			Finish();
		}

		protected void Finish()
		{
			m_pointers.Clear();
			SetState(GestureState.Idle);
		}
	}
}
