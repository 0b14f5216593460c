// Stand-in for the Unity engine's Component, Behaviour and MonoBehaviour (engine not rebuilt):
// the lookups a script makes through its object, enabled with OnEnable/OnDisable, and coroutines.
using System;
using System.Collections;
using System.Collections.Generic;
using System.Linq;

namespace UnityEngine
{
	public class Component : Object
	{
		internal GameObject m_gameObject;
		internal bool m_awoken, m_started;

		public GameObject gameObject => m_gameObject;
		public Transform transform => m_gameObject?.transform;
		public string tag { get => gameObject.tag; set => gameObject.tag = value; }
		internal virtual bool IsLive => Alive(this) && m_gameObject != null && m_gameObject.activeInHierarchy;

		public T GetComponent<T>() => gameObject.GetComponent<T>();
		public Component GetComponent(Type type) => gameObject.GetComponent(type);
		public T[] GetComponents<T>() => gameObject.GetComponents<T>();
		public T GetComponentInChildren<T>(bool includeInactive = false) => gameObject.GetComponentInChildren<T>(includeInactive);
		public T[] GetComponentsInChildren<T>(bool includeInactive = false) => gameObject.GetComponentsInChildren<T>(includeInactive);
		public Component[] GetComponentsInChildren(Type type, bool includeInactive = false) => gameObject.GetComponentsInChildren(type, includeInactive);
		public T GetComponentInParent<T>() => gameObject.GetComponentInParent<T>();
		public bool CompareTag(string t) => gameObject.CompareTag(t);
		public void SendMessage(string methodName, object value = null, SendMessageOptions options = SendMessageOptions.RequireReceiver) => gameObject.SendMessage(methodName, value, options);
		public void SendMessage(string methodName, SendMessageOptions options) => gameObject.SendMessage(methodName, null, options);

		internal override void DestroyNow()
		{
			// Destroying the Transform here destroys its whole object, while Unity refuses to
			// destroy a Transform component and logs an error instead.
			if (this is Transform && !gameObject.m_destroyed) { gameObject.DestroyNow(); return; }
			if (this is Behaviour b && b.IsLive) Player.SendTo(this, "OnDisable");
			(this as MonoBehaviour)?.StopAllCoroutines();
			if (m_awoken) Player.SendTo(this, "OnDestroy");
			base.DestroyNow();
			gameObject?.m_components.Remove(this);
			Player.UnregisterComponent(this);
		}
	}

	public class Behaviour : Component
	{
		internal bool m_enabled = true;
		public bool enabled
		{
			get => m_enabled;
			set
			{
				if (m_enabled == value) return;
				bool wasLive = IsLive;
				m_enabled = value;
				if (value && IsLive) Player.Activate(new Component[] { this });
				else if (!value && wasLive) Player.SendTo(this, "OnDisable");
			}
		}
		public bool isActiveAndEnabled => IsLive;
		internal override bool IsLive => base.IsLive && m_enabled;
	}

	public class MonoBehaviour : Behaviour
	{
		internal readonly List<Coroutine> m_coroutines = new List<Coroutine>();

		public Coroutine StartCoroutine(IEnumerator routine)
		{
			if (routine == null) throw new NullReferenceException("routine is null");
			if (!gameObject.activeInHierarchy)
			{
				Debug.LogError("Coroutine couldn't be started because the the game object '" + name + "' is inactive!");
				return new Coroutine(this, routine) { m_done = true };
			}
			var co = new Coroutine(this, routine);
			m_coroutines.Add(co);
			co.Step();
			return co;
		}
		public void StopCoroutine(Coroutine routine) { if (routine != null) { routine.m_done = true; m_coroutines.Remove(routine); } }
		public void StopCoroutine(IEnumerator routine)
		{
			foreach (var co in m_coroutines.Where(c => c.m_stack.Contains(routine)).ToList()) StopCoroutine(co);
		}
		public void StopAllCoroutines()
		{
			foreach (var co in m_coroutines) co.m_done = true;
			m_coroutines.Clear();
		}
	}
}
