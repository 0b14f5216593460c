// Stand-in for the Unity engine's Object (engine not rebuilt): names, the engine's null rules
// (a destroyed object equals null), Instantiate (deep copy of a hierarchy and its serialized fields),
// Destroy at the end of the frame, DontDestroyOnLoad and the Find calls.
using System;
using System.Collections;
using System.Collections.Generic;
using System.Linq;
using System.Reflection;

namespace UnityEngine
{
	public enum HideFlags { HideInHierarchy = 1, HideAndDontSave = 61 }

	public class Object
	{
		static int s_nextId;
		internal bool m_destroyed;
		readonly int m_id = ++s_nextId;

		public string name { get; set; } = "";
		public HideFlags hideFlags { get; set; }

		public int GetInstanceID() => m_id;
		public override int GetHashCode() => m_id;
		public override bool Equals(object other) => other is Object o ? this == o : other == null && !Alive(this);
		/// <summary>
		/// Gives the short type name, as in "Cube (GameObject)"; Unity gives the full one, as in
		/// "Cube (UnityEngine.GameObject)".
		/// </summary>
		public override string ToString() => name + " (" + GetType().Name + ")";

		internal static bool Alive(Object o) => (object)o != null && !o.m_destroyed;
		public static implicit operator bool(Object o) => Alive(o);
		public static bool operator ==(Object a, Object b)
		{
			if (!Alive(a) || !Alive(b)) return !Alive(a) && !Alive(b);
			return ReferenceEquals(a, b);
		}
		public static bool operator !=(Object a, Object b) => !(a == b);

		public static void Destroy(Object obj) => Destroy(obj, 0f);
		public static void Destroy(Object obj, float t)
		{
			if (!Alive(obj)) return;
			Player.ScheduleDestroy(obj, Time.time + t);
		}
		public static void DestroyImmediate(Object obj) { if (Alive(obj)) obj.DestroyNow(); }

		internal virtual void DestroyNow() { m_destroyed = true; }

		public static void DontDestroyOnLoad(Object target)
		{
			GameObject go = target as GameObject ?? (target as Component)?.gameObject;
			if (go != null) go.transform.root.gameObject.m_dontDestroy = true;
		}

		public static T FindObjectOfType<T>() where T : Object => (T)FindObjectOfType(typeof(T));
		public static Object FindObjectOfType(Type type) => FindObjectsOfType(type).FirstOrDefault();
		public static T[] FindObjectsOfType<T>() where T : Object => FindObjectsOfType(typeof(T)).Cast<T>().ToArray();
		/// <summary>
		/// Only the game objects the Player holds and their components are searched, so no
		/// ScriptableObject is found, unlike Unity; with type Object the result holds components
		/// but no GameObjects.
		/// </summary>
		public static Object[] FindObjectsOfType(Type type)
		{
			if (typeof(GameObject).IsAssignableFrom(type))
				return Player.s_objects.Where(g => g.activeInHierarchy).ToArray();
			return Player.s_objects.Where(g => g.activeInHierarchy).SelectMany(g => g.m_components)
				.Where(c => Alive(c) && type.IsInstanceOfType(c) && (!(c is Behaviour b) || b.enabled)).ToArray();
		}

		public static T Instantiate<T>(T original) where T : Object => (T)Instantiate((Object)original);
		public static T Instantiate<T>(T original, Transform parent) where T : Object => Instantiate(original, parent, false);
		public static T Instantiate<T>(T original, Transform parent, bool worldPositionStays) where T : Object
		{
			T clone = Instantiate(original);
			Transform t = (clone as GameObject)?.transform ?? (clone as Component)?.transform;
			t?.SetParent(parent, worldPositionStays);
			return clone;
		}
		public static T Instantiate<T>(T original, Vector3 position, Quaternion rotation) where T : Object
		{
			T clone = Instantiate(original);
			Transform t = (clone as GameObject)?.transform ?? (clone as Component)?.transform;
			if (t != null) { t.position = position; t.rotation = rotation; }
			return clone;
		}
		public static T Instantiate<T>(T original, Vector3 position, Quaternion rotation, Transform parent) where T : Object
		{
			T clone = Instantiate(original, parent, false);
			Transform t = (clone as GameObject)?.transform ?? (clone as Component)?.transform;
			if (t != null) { t.position = position; t.rotation = rotation; }
			return clone;
		}
		public static Object Instantiate(Object original, Vector3 position, Quaternion rotation) => Instantiate<Object>(original, position, rotation);
		public static Object Instantiate(Object original)
		{
			if (!Alive(original)) throw new ArgumentException("The Object you want to instantiate is null.");
			if (original is Component comp)
			{
				GameObject go = (GameObject)Instantiate(comp.gameObject);
				// The first component of that type on the clone is returned; Unity returns the
				// clone of the given component even when the object holds several of its type.
				return go.GetComponent(comp.GetType());
			}
			if (original is GameObject g) return CloneHierarchy(g);
			var map = new Dictionary<object, object>();
			Object copy = (Object)Activator.CreateInstance(original.GetType(), true);
			map[original] = copy;
			CopySerializedFields(original, copy, map);
			copy.name = original.name + "(Clone)";
			if (copy is ScriptableObject) { Player.SendTo(copy, "Awake"); Player.SendTo(copy, "OnEnable"); }
			return copy;
		}

		static GameObject CloneHierarchy(GameObject original)
		{
			var map = new Dictionary<object, object>();
			var pairs = new List<(Component from, Component to)>();
			GameObject root = CloneObjects(original, null, map, pairs);
			root.name = original.name + "(Clone)";
			root.transform.localPosition = original.transform.localPosition;
			root.transform.localRotation = original.transform.localRotation;
			root.transform.localScale = original.transform.localScale;
			foreach (var (from, to) in pairs) CopySerializedFields(from, to, map);
			root.ActivateClone(pairs.Select(p => p.to).ToList());
			return root;
		}

		static GameObject CloneObjects(GameObject src, Transform parent, Dictionary<object, object> map, List<(Component, Component)> pairs)
		{
			var go = new GameObject(src.name, false) { tag = src.tag, layer = src.layer };
			go.m_activeSelf = src.m_activeSelf;
			map[src] = go;
			map[src.transform] = go.transform;
			if (parent != null) go.transform.SetParentRaw(parent);
			go.transform.CopyLocal(src.transform);
			foreach (var c in src.m_components)
			{
				if (c is Transform || !Alive(c)) continue;
				Component nc = go.AddComponentRaw(c.GetType());
				if (c is Behaviour b) ((Behaviour)nc).m_enabled = b.m_enabled;
				map[c] = nc;
				pairs.Add((c, nc));
			}
			foreach (Transform child in src.transform.m_children.ToList())
				CloneObjects(child.gameObject, go.transform, map, pairs);
			return go;
		}

		internal static IEnumerable<FieldInfo> SerializedFields(Type t)
		{
			for (; t != null && t != typeof(MonoBehaviour) && t != typeof(Behaviour) && t != typeof(Component)
				&& t != typeof(ScriptableObject) && t != typeof(Object) && t != typeof(object); t = t.BaseType)
				foreach (var f in t.GetFields(BindingFlags.Instance | BindingFlags.Public | BindingFlags.NonPublic | BindingFlags.DeclaredOnly))
					if (!f.IsInitOnly && !f.IsNotSerialized && (f.IsPublic || f.IsDefined(typeof(SerializeField), true) || StandIn(t)) && IsSerializable(f.FieldType))
						yield return f;
		}

		// The stand-in's own components (Text, renderers, ...) keep what the engine serializes in plain fields.
		static bool StandIn(Type t) => t.Assembly == typeof(Object).Assembly;

		internal static bool IsSerializable(Type t)
		{
			// Arrays or lists whose elements are themselves arrays or lists pass here, though
			// Unity's serializer skips such nested collections.
			if (t.IsArray) return t.GetArrayRank() == 1 && IsSerializable(t.GetElementType());
			if (t.IsGenericType && t.GetGenericTypeDefinition() == typeof(List<>)) return IsSerializable(t.GetGenericArguments()[0]);
			if (t.IsPrimitive || t.IsEnum || t == typeof(string) || typeof(Object).IsAssignableFrom(t)) return true;
			if (t.IsValueType) return t.Namespace == "UnityEngine" || t.IsSerializable;
			return t.IsSerializable && !typeof(Delegate).IsAssignableFrom(t) && !t.IsGenericType && !t.IsAbstract;
		}

		// As the engine's serializer does for a new component or asset: null strings, arrays, lists
		// and serializable classes in serialized fields become empty values.
		internal static void InitSerializedDefaults(object obj, int depth = 0)
		{
			// Filling stops past depth 6 here; Unity's serializer goes down 10 levels before it
			// warns.
			if (depth > 6) return;
			foreach (var f in SerializedFields(obj.GetType()))
			{
				if (f.GetValue(obj) != null || typeof(Object).IsAssignableFrom(f.FieldType)) continue;
				Type t = f.FieldType;
				if (t == typeof(string)) f.SetValue(obj, "");
				else if (t.IsArray) f.SetValue(obj, Array.CreateInstance(t.GetElementType(), 0));
				else if (!t.IsValueType && t.GetConstructor(Type.EmptyTypes) != null)
				{
					object v = Activator.CreateInstance(t);
					if (!(v is IList)) InitSerializedDefaults(v, depth + 1);
					f.SetValue(obj, v);
				}
			}
		}

		static void CopySerializedFields(object from, object to, Dictionary<object, object> map)
		{
			foreach (var f in SerializedFields(from.GetType())) f.SetValue(to, CloneValue(f.GetValue(from), map));
		}

		static object CloneValue(object v, Dictionary<object, object> map)
		{
			// A struct is returned as is, so a list or array inside a serialized struct stays
			// shared with the original, whereas Unity's serialization copy gives the clone its
			// own.
			if (v == null || v is string || v.GetType().IsPrimitive || v.GetType().IsEnum || v.GetType().IsValueType) return v;
			if (v is Object o) return map.TryGetValue(o, out var m) ? m : o;
			if (v is Array a)
			{
				var na = Array.CreateInstance(a.GetType().GetElementType(), a.Length);
				for (int i = 0; i < a.Length; i++) na.SetValue(CloneValue(a.GetValue(i), map), i);
				return na;
			}
			if (v is IList l)
			{
				var nl = (IList)Activator.CreateInstance(v.GetType());
				foreach (var e in l) nl.Add(CloneValue(e, map));
				return nl;
			}
			object copy = Activator.CreateInstance(v.GetType(), true);
			CopySerializedFields(v, copy, map);
			return copy;
		}
	}

	public class ScriptableObject : Object
	{
		public static T CreateInstance<T>() where T : ScriptableObject => (T)CreateInstance(typeof(T));
		public static ScriptableObject CreateInstance(Type type)
		{
			var so = (ScriptableObject)Activator.CreateInstance(type, true);
			InitSerializedDefaults(so);
			Player.SendTo(so, "Awake");
			Player.SendTo(so, "OnEnable");
			return so;
		}
	}
}
