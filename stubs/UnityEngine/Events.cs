// Stand-in for the Unity engine's UnityEngine.Events (engine not rebuilt): a UnityEvent holds its listeners
// and Invoke calls them in order, as a tap on the widget that owns it would.
using System.Collections.Generic;

namespace UnityEngine.Events
{
	public delegate void UnityAction();
	public delegate void UnityAction<T0>(T0 arg0);
	public delegate void UnityAction<T0, T1>(T0 arg0, T1 arg1);

	public class UnityEvent
	{
		readonly List<UnityAction> m_calls = new List<UnityAction>();
		public void AddListener(UnityAction call) => m_calls.Add(call);
		public void Invoke() { foreach (var c in m_calls.ToArray()) c(); }
	}

	public abstract class UnityEvent<T0>
	{
		readonly List<UnityAction<T0>> m_calls = new List<UnityAction<T0>>();
		public void AddListener(UnityAction<T0> call) => m_calls.Add(call);
		public void Invoke(T0 arg0) { foreach (var c in m_calls.ToArray()) c(arg0); }
	}

	public abstract class UnityEvent<T0, T1>
	{
		readonly List<UnityAction<T0, T1>> m_calls = new List<UnityAction<T0, T1>>();
		public void AddListener(UnityAction<T0, T1> call) => m_calls.Add(call);
		public void Invoke(T0 arg0, T1 arg1) { foreach (var c in m_calls.ToArray()) c(arg0, arg1); }
	}
}
