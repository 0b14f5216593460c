// Stand-in for the Unity engine's coroutines and yield instructions (engine not rebuilt):
// a coroutine is a stack of IEnumerators that the frame loop resumes.
using System;
using System.Collections;
using System.Collections.Generic;

namespace UnityEngine
{
	public class YieldInstruction { }

	public sealed class Coroutine : YieldInstruction
	{
		internal readonly MonoBehaviour m_owner;
		internal readonly List<IEnumerator> m_stack = new List<IEnumerator>();
		internal bool m_done;
		object m_wait;
		float m_resumeAt;
		internal static int s_resumes; // counts every resumption, so a reader can tell a held loop from a yielding one

		internal Coroutine(MonoBehaviour owner, IEnumerator routine)
		{
			m_owner = owner;
			m_stack.Add(routine);
		}

		internal bool EndOfFrameWait => m_wait is WaitForEndOfFrame;

		internal bool Ready()
		{
			switch (m_wait)
			{
				case WaitForSeconds _: return Time.time >= m_resumeAt;
				case Coroutine c: return c.m_done;
				case AsyncOperation op: return op.isDone;
				default: return true;
			}
		}

		// Runs the coroutine until its next yield.
		internal void Step()
		{
			s_resumes++;
			m_wait = null;
			while (!m_done && m_stack.Count > 0)
			{
				IEnumerator top = m_stack[m_stack.Count - 1];
				bool more;
				try { more = top.MoveNext(); }
				catch (Exception e)
				{
					Debug.LogException(e);
					m_done = true;
					break;
				}
				if (m_done) return;
				if (!more) { m_stack.RemoveAt(m_stack.Count - 1); continue; }
				object y = top.Current;
				if (y is IEnumerator nested) { m_stack.Add(nested); continue; }
				m_wait = y;
				if (y is WaitForSeconds w) m_resumeAt = Time.time + w.m_seconds;
				return;
			}
			m_done = true;
			m_owner.m_coroutines.Remove(this);
		}
	}

	public sealed class WaitForSeconds : YieldInstruction
	{
		internal readonly float m_seconds;
		public WaitForSeconds(float seconds) { m_seconds = seconds; }
	}
	public sealed class WaitForEndOfFrame : YieldInstruction { }

	public abstract class CustomYieldInstruction : IEnumerator
	{
		public abstract bool keepWaiting { get; }
		public object Current => null;
		public bool MoveNext() => keepWaiting;
		public virtual void Reset() { }
	}

	public sealed class WaitUntil : CustomYieldInstruction
	{
		readonly Func<bool> m_predicate;
		public WaitUntil(Func<bool> predicate) { m_predicate = predicate; }
		public override bool keepWaiting => !m_predicate();
	}
	public class AsyncOperation : YieldInstruction
	{
		internal Func<bool> m_isDone = () => true;
		public bool isDone => m_isDone();
	}
}
