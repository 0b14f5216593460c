// Stand-in for the Unity engine's GameObject (engine not rebuilt): components, activation with
// Awake/OnEnable/OnDisable, tags, layers, lookups and SendMessage.
using System;
using System.Collections.Generic;
using System.Linq;

namespace UnityEngine
{
	public enum SendMessageOptions { RequireReceiver, DontRequireReceiver }

	public sealed class GameObject : Object
	{
		internal readonly List<Component> m_components = new List<Component>();
		internal bool m_activeSelf = true;
		internal bool m_dontDestroy;
		internal bool m_isAsset;
		internal string m_scene;
		Transform m_transform;

		public GameObject() : this("New Game Object") { }
		public GameObject(string name) : this(name, true) { }
		public GameObject(string name, params Type[] components) : this(name, true)
		{
			foreach (var t in components) AddComponent(t);
		}

		internal GameObject(string name, bool register)
		{
			this.name = name;
			// Every object gets a RectTransform here, while Unity gives a new GameObject a plain
			// Transform.
			m_transform = new RectTransform();
			m_transform.m_gameObject = this;
			m_components.Add(m_transform);
			if (register) Player.Register(this); else m_isAsset = true;
		}

		internal static GameObject Asset(string name) => new GameObject(name, false);

		public GameObject gameObject => this;
		public Transform transform => m_transform;
		public string tag { get; set; } = "Untagged";
		/// <summary>
		/// Any int is accepted here, while Unity allows only layers 0 to 31 and reports an error
		/// otherwise.
		/// </summary>
		public int layer { get; set; }
		public bool activeSelf => m_activeSelf;
		public bool activeInHierarchy => !m_destroyed && !m_isAsset && m_activeSelf && (transform.parent == null || transform.parent.gameObject.activeInHierarchy);

		public void SetActive(bool value)
		{
			if (m_activeSelf == value) return;
			var before = AllBehavioursInHierarchy().Where(c => c.IsLive).ToList();
			m_activeSelf = value;
			if (value) Player.Activate(AllComponentsInHierarchy());
			else
				foreach (var c in before)
				{
					Player.SendTo(c, "OnDisable");
					(c as MonoBehaviour)?.StopAllCoroutines();
				}
		}

		internal IEnumerable<Component> AllComponentsInHierarchy()
		{
			foreach (var c in m_components.ToList()) yield return c;
			foreach (var ch in transform.m_children.ToList())
				foreach (var c in ch.gameObject.AllComponentsInHierarchy()) yield return c;
		}
		IEnumerable<Behaviour> AllBehavioursInHierarchy() => AllComponentsInHierarchy().OfType<Behaviour>();

		internal void ActivateClone(List<Component> comps)
		{
			Player.Register(this, recursive: true);
			Player.Activate(comps);
		}

		public T AddComponent<T>() where T : Component => (T)AddComponent(typeof(T));
		public Component AddComponent(Type type)
		{
			if (type == typeof(Transform) || type == typeof(RectTransform)) return transform;
			Component c = AddComponentRaw(type);
			Player.Activate(new[] { c });
			return c;
		}

		internal Component AddComponentRaw(Type type)
		{
			var c = (Component)Activator.CreateInstance(type, true);
			InitSerializedDefaults(c);
			c.m_gameObject = this;
			c.name = name;
			m_components.Add(c);
			if (!m_isAsset) Player.RegisterComponent(c);
			return c;
		}

		public T GetComponent<T>() => (T)(object)GetComponent(typeof(T));
		public Component GetComponent(Type type) => m_components.FirstOrDefault(c => Alive(c) && type.IsInstanceOfType(c));
		public T[] GetComponents<T>() => m_components.Where(c => Alive(c) && c is T).Cast<T>().ToArray();
		public Component[] GetComponents(Type type) => m_components.Where(c => Alive(c) && type.IsInstanceOfType(c)).ToArray();
		public T GetComponentInChildren<T>(bool includeInactive = false) => GetComponentsInChildren<T>(includeInactive).FirstOrDefault();
		public Component GetComponentInChildren(Type type, bool includeInactive = false) => GetComponentsInChildren(type, includeInactive).FirstOrDefault();
		public T[] GetComponentsInChildren<T>(bool includeInactive = false) => GetComponentsInChildren(typeof(T), includeInactive).Cast<T>().ToArray();
		public Component[] GetComponentsInChildren(Type type, bool includeInactive = false)
		{
			var list = new List<Component>();
			Collect(this, type, includeInactive, list);
			return list.ToArray();
		}
		static void Collect(GameObject go, Type type, bool includeInactive, List<Component> list)
		{
			if (!includeInactive && !go.m_activeSelf) return;
			list.AddRange(go.GetComponents(type));
			foreach (var ch in go.transform.m_children) Collect(ch.gameObject, type, includeInactive, list);
		}
		public T GetComponentInParent<T>() => (T)(object)GetComponentInParent(typeof(T));
		public Component GetComponentInParent(Type type)
		{
			// Inactive objects are searched too here, while Unity's overload without
			// includeInactive finds components only on active objects.
			for (Transform t = transform; t != null; t = t.parent)
			{
				var c = t.gameObject.GetComponent(type);
				if (c != null) return c;
			}
			return null;
		}

		public bool CompareTag(string t) => tag == t;

		public void SendMessage(string methodName) => SendMessage(methodName, null, SendMessageOptions.RequireReceiver);
		public void SendMessage(string methodName, object value) => SendMessage(methodName, value, SendMessageOptions.RequireReceiver);
		public void SendMessage(string methodName, SendMessageOptions options) => SendMessage(methodName, null, options);
		public void SendMessage(string methodName, object value, SendMessageOptions options)
		{
			bool found = false;
			foreach (var c in m_components.OfType<MonoBehaviour>().ToList())
				found |= Player.SendTo(c, methodName, value == null ? Array.Empty<object>() : new[] { value });
			if (!found && options == SendMessageOptions.RequireReceiver)
				Debug.LogError("SendMessage " + methodName + " has no receiver!");
		}

		public static GameObject Find(string name)
		{
			if (name.Contains('/'))
			{
				var parts = name.Trim('/').Split('/');
				var root = Player.s_objects.FirstOrDefault(g => g.activeInHierarchy && g.transform.parent == null && g.name == parts[0]);
				var t = root?.transform.Find(string.Join("/", parts.Skip(1)));
				return parts.Length == 1 ? root : (t != null && t.gameObject.activeInHierarchy ? t.gameObject : null);
			}
			return Player.s_objects.FirstOrDefault(g => g.activeInHierarchy && g.name == name);
		}
		/// <summary>
		/// A tag that is not defined just finds nothing here, while Unity throws for an undefined
		/// tag.
		/// </summary>
		public static GameObject FindGameObjectWithTag(string tag) => Player.s_objects.FirstOrDefault(g => g.activeInHierarchy && g.tag == tag);

		internal override void DestroyNow()
		{
			foreach (Transform ch in transform.m_children.ToList()) ch.gameObject.DestroyNow();
			foreach (var c in m_components.ToList()) if (Alive(c) && !(c is Transform)) c.DestroyNow();
			transform.SetParentRaw(null);
			transform.m_destroyed = true;
			Player.UnregisterComponent(transform);
			base.DestroyNow();
			Player.Unregister(this);
		}
	}
}
