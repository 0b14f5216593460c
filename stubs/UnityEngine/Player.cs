// Stand-in for the Unity player loop (engine not rebuilt): the host and the tests drive frames here.
// Keeps the live objects, calls the message methods by name, resumes coroutines and destroys.
using System;
using System.Collections.Generic;
using System.Linq;
using System.Reflection;

namespace UnityEngine
{
	public static class Player
	{
		internal static readonly List<GameObject> s_objects = new List<GameObject>();
		static readonly List<Component> s_components = new List<Component>();
		static readonly List<(Object obj, float at)> s_destroyQueue = new List<(Object, float)>();
		static readonly Dictionary<(Type, string, int), MethodInfo> s_methods = new Dictionary<(Type, string, int), MethodInfo>();
		static float s_fixedAccum;

		public static bool QuitRequested { get; internal set; }
		public static int FrameCount { get; private set; }

		// Destroys every object and starts a fresh world: time, scene and quit state (tests call it first).
		public static void Reset(string firstScene = "StartScene")
		{
			foreach (var go in s_objects.ToList()) if (Object.Alive(go)) go.DestroyNow();
			s_objects.Clear(); s_components.Clear(); s_destroyQueue.Clear();
			QuitRequested = false; FrameCount = 0; s_fixedAccum = 0f;
			Time.Reset();
			PlayerPrefs.Reload();
			SceneManagement.SceneManager.Reset(firstScene);
			Networking.UnityWebRequest.s_pending.Clear();
		}

		internal static void Register(GameObject go, bool recursive = false)
		{
			if (s_objects.Contains(go)) return;
			go.m_scene = go.transform.parent?.gameObject.m_scene ?? SceneManagement.SceneManager.s_active.name;
			s_objects.Add(go);
			if (!recursive) return;
			go.m_isAsset = false;
			foreach (var c in go.m_components) RegisterComponent(c);
			foreach (Transform ch in go.transform.m_children) Register(ch.gameObject, true);
		}
		internal static void Unregister(GameObject go) => s_objects.Remove(go);
		internal static void RegisterComponent(Component c) { if (!s_components.Contains(c)) s_components.Add(c); }
		internal static void UnregisterComponent(Component c) => s_components.Remove(c);

		// Awake (once) and OnEnable for the components that are now live.
		internal static void Activate(IEnumerable<Component> comps)
		{
			foreach (var c in comps.ToList())
			{
				if (!Object.Alive(c) || c.gameObject == null || !c.gameObject.activeInHierarchy) continue;
				if (!c.m_awoken) { c.m_awoken = true; SendTo(c, "Awake"); }
				if (c is Behaviour b && b.IsLive) SendTo(c, "OnEnable");
			}
		}

		internal static MethodInfo FindMethod(Type t, string name, int argc)
		{
			var key = (t, name, argc);
			if (s_methods.TryGetValue(key, out var m)) return m;
			for (Type x = t; x != null && m == null; x = x.BaseType)
				m = x.GetMethods(BindingFlags.Instance | BindingFlags.Public | BindingFlags.NonPublic | BindingFlags.DeclaredOnly)
					.FirstOrDefault(mi => mi.Name == name && mi.GetParameters().Length == argc && !mi.IsGenericMethodDefinition);
			if (m == null && argc == 0) m = FindMethod(t, name, 1) is MethodInfo one && one.GetParameters()[0].IsOptional ? one : null;
			return s_methods[key] = m;
		}

		// Calls a message method by name, whatever its access; an exception is logged and the frame goes on.
		public static bool SendTo(object target, string method, params object[] args)
		{
			var m = FindMethod(target.GetType(), method, args.Length);
			if (m == null && args.Length == 1) { m = FindMethod(target.GetType(), method, 0); args = Array.Empty<object>(); }
			if (m == null) return false;
			if (m.GetParameters().Length > args.Length) args = args.Concat(m.GetParameters().Skip(args.Length).Select(p => p.DefaultValue)).ToArray();
			try
			{
				object r = m.Invoke(target, args);
				if (r is System.Collections.IEnumerator e && target is MonoBehaviour mb) mb.StartCoroutine(e);
			}
			catch (TargetInvocationException e) { Debug.LogException(e.InnerException); }
			return true;
		}

		// Sends a message by name to every live MonoBehaviour, as the engine and its plug-ins deliver callbacks.
		public static void Broadcast(string method, params object[] args)
		{
			foreach (var c in s_components.OfType<MonoBehaviour>().Where(c => c.IsLive).ToList())
				if (c.IsLive) SendTo(c, method, args);
		}

		internal static void ScheduleDestroy(Object obj, float at)
		{
			if (obj is GameObject g && g.m_isAsset) return;
			s_destroyQueue.Add((obj, at));
		}

		public static void Frame(float dt = 1f / 60f)
		{
			FrameCount++;
			Networking.UnityWebRequest.AwaitPending();
			Time.Advance(dt);
			var comps = s_components.OfType<MonoBehaviour>().ToList();
			foreach (var c in comps)
				if (!c.m_started && c.IsLive && c is MonoBehaviour) { c.m_started = true; SendTo(c, "Start"); }
			s_fixedAccum += Time.deltaTime;
			while (s_fixedAccum >= Time.fixedDeltaTime && Time.fixedDeltaTime > 0f)
			{
				s_fixedAccum -= Time.fixedDeltaTime;
				foreach (var c in comps) if (c.m_started && c.IsLive) SendTo(c, "FixedUpdate");
			}
			foreach (var c in comps) if (c.m_started && c.IsLive) SendTo(c, "Update");
			RunCoroutines(endOfFrame: false);
			foreach (var c in comps) if (c.m_started && c.IsLive) SendTo(c, "LateUpdate");
			RunCoroutines(endOfFrame: true);
			foreach (var (obj, at) in s_destroyQueue.Where(d => d.at <= Time.time).ToList())
			{
				s_destroyQueue.Remove((obj, at));
				if (Object.Alive(obj)) obj.DestroyNow();
			}
			SceneManagement.SceneManager.ProcessPending();
		}

		static void RunCoroutines(bool endOfFrame)
		{
			foreach (var mb in s_components.OfType<MonoBehaviour>().Where(m => m.m_coroutines.Count > 0).ToList())
				foreach (var co in mb.m_coroutines.ToList())
					if (!co.m_done && co.EndOfFrameWait == endOfFrame && co.Ready()) co.Step();
		}

		// For the host: fills each scene reference of a component that a scene would hold and that is
		// still null with a blank placeholder (a child object, a component on one, or an empty asset).
		// Placeholder components of the game's own types are filled the same way, depth levels down.
		public static void FillPlaceholders(Component c, int depth = 2)
		{
			foreach (var f in Object.SerializedFields(c.GetType()))
			{
				Type t = f.FieldType;
				if (!typeof(Object).IsAssignableFrom(t) || t.IsAbstract || Object.Alive((Object)f.GetValue(c))) continue;
				if (t == typeof(GameObject)) f.SetValue(c, Child(c, f.Name));
				else if (typeof(Component).IsAssignableFrom(t))
				{
					if (t == typeof(Transform) || t == typeof(RectTransform)) { f.SetValue(c, Child(c, f.Name).transform); continue; }
					if (depth <= 0 && t.Assembly != typeof(Player).Assembly) continue;
					Component p = Child(c, f.Name).AddComponent(t);
					f.SetValue(c, p);
					if (depth > 0) FillPlaceholders(p, depth - 1);
				}
				else if (t.GetConstructor(Type.EmptyTypes) != null)
					f.SetValue(c, ((Object)Activator.CreateInstance(t)).WithName(f.Name));
			}
		}
		static GameObject Child(Component c, string name)
		{
			var go = new GameObject(name);
			go.transform.SetParentRaw(c.transform);
			return go;
		}
		static Object WithName(this Object o, string n) { o.name = n; return o; }

		public static void RunFrames(int n) { for (int i = 0; i < n && !QuitRequested; i++) Frame(); }

		// Runs frames until done() holds or maxSeconds of scaled game time have passed.
		public static bool RunUntil(Func<bool> done, float maxSeconds)
		{
			float end = Time.time + maxSeconds;
			while (!done() && Time.time < end && !QuitRequested) Frame();
			return done();
		}
	}
}
