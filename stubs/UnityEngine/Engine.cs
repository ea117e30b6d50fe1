// Stand-in for UnityEngine (the Unity engine, which can't be had here): Engine, the host's side (not Unity API): scenes, frame loop, lifecycle callbacks, coroutines, destruction.
using System;
using System.Collections;
using System.Collections.Generic;
using System.Reflection;

namespace UnityEngine
{
	public static partial class Engine
	{
		const int PStart = 0, PFixed = 1, PPhysics = 2, PFixedResume = 3, PUpdate = 4, PUpdateResume = 5, PLate = 6, PEndResume = 7, PDestroy = 8, PIdle = 9;

		internal static readonly List<GameObject> objects = new List<GameObject>();
		internal static readonly List<MonoBehaviour> behaviours = new List<MonoBehaviour>();
		internal static readonly List<Collider> colliders = new List<Collider>();
		internal static readonly List<Rigidbody> bodies = new List<Rigidbody>();
		static readonly List<MonoBehaviour> pendingStart = new List<MonoBehaviour>();
		static readonly List<Coroutine> routines = new List<Coroutine>();
		static readonly List<Object> destroyQueue = new List<Object>();
		static readonly List<KeyValuePair<Object, double>> timedDestroy = new List<KeyValuePair<Object, double>>();
		static readonly Dictionary<string, Action> scenes = new Dictionary<string, Action>();
		internal static readonly Dictionary<string, Object> resources = new Dictionary<string, Object>();
		static List<MonoBehaviour> building;
		static bool dirty;
		internal static string pendingLevel;
		internal static double time;
		internal static int frame, phase = PIdle;

		public static bool Verbose;
		public static bool HasQuit;
		public static string OpenedURL;
		public static Exception LastException;
		public static readonly List<string> Log = new List<string>();

		// ---- host API ----

		public static void RegisterScene(string name, Action build) { scenes[name] = build; }
		internal static bool HasScene(string name) { return name != null && scenes.ContainsKey(name); }
		public static void RegisterResource(string name, Object asset) { resources[name] = asset; }
		public static void SetMouse(Vector3 position, bool button0Down) { Input.mouse = position; Input.button = button0Down; }

		public static IEnumerable<GameObject> Objects { get { return objects.FindAll(g => !g.destroyed); } }

		public static void LoadScene(string name)
		{
			pendingLevel = null;
			DoLoad(name);
		}

		// Runs build as a scene builder does: Awake, then OnEnable, of the components added are deferred until it returns.
		public static void Build(Action build)
		{
			if (building != null)
			{
				build();
				return;
			}
			building = new List<MonoBehaviour>();
			try
			{
				build();
			}
			finally
			{
				List<MonoBehaviour> list = building, woke = new List<MonoBehaviour>();
				building = null;
				foreach (MonoBehaviour mb in list)
				{
					mb.queued = false;
					if (mb.destroyed || mb.awoken || mb.go.asset || !mb.go.activeInHierarchy) continue;
					mb.awoken = true;
					woke.Add(mb);
					Call(mb, mb.cb.Awake, null);
				}
				foreach (MonoBehaviour mb in woke)
					if (!mb.destroyed && mb.enabled && mb.go.activeInHierarchy) Call(mb, mb.cb.OnEnable, null);
			}
		}

		// Turns an object and its children into a prefab (an asset): out of the scene, no callbacks; Instantiate makes live copies.
		// Mark it before adding scripts, or build it inside Build or a scene builder, so that its Awake never runs.
		public static GameObject Prefab(GameObject root)
		{
			root.asset = true;
			objects.Remove(root);
			foreach (Component c in root.comps)
			{
				if (c is MonoBehaviour mb)
				{
					behaviours.Remove(mb);
					pendingStart.Remove(mb);
					StopCoroutines(mb, null);
				}
				if (c is Collider col) colliders.Remove(col);
				if (c is Rigidbody rb) bodies.Remove(rb);
			}
			foreach (Transform k in root.tr.kids) Prefab(k.go);
			return root;
		}

		public static void Frame()
		{
			frame++;
			time += Time.deltaTime;
			phase = PStart;
			RunStarts();
			phase = PFixed;
			// FixedUpdate and the physics step run exactly once per Frame, whatever
			// Time.fixedDeltaTime is, whereas Unity runs them zero or more times per frame to keep
			// pace with the fixed timestep.
			Each(mb => mb.cb.FixedUpdate);
			phase = PPhysics;
			Physics.Step();
			phase = PFixedResume;
			Resume(PFixedResume);
			phase = PUpdate;
			Each(mb => mb.cb.Update);
			phase = PUpdateResume;
			Resume(PUpdateResume);
			phase = PLate;
			Each(mb => mb.cb.LateUpdate);
			phase = PEndResume;
			Resume(PEndResume);
			phase = PDestroy;
			for (int i = timedDestroy.Count - 1; i >= 0; i--)
				if (timedDestroy[i].Value <= time + 1e-5)
				{
					Destroy(timedDestroy[i].Key, 0);
					timedDestroy.RemoveAt(i);
				}
			FlushDestroyed();
			if (pendingLevel != null)
			{
				string n = pendingLevel;
				pendingLevel = null;
				DoLoad(n);
			}
			phase = PIdle;
		}

		public static void Run(float seconds)
		{
			double end = time + seconds - 1e-5;
			do Frame(); while (time < end && Time.deltaTime > 0);
		}

		public static void Reset()
		{
			foreach (GameObject g in objects.ToArray())
				if (!g.destroyed && ReferenceEquals(g.tr.par, null)) DestroyObject(g);
			foreach (Coroutine c in routines) c.done = true;
			behaviours.Clear();
			pendingStart.Clear();
			objects.Clear();
			colliders.Clear();
			bodies.Clear();
			routines.Clear();
			destroyQueue.Clear();
			timedDestroy.Clear();
			scenes.Clear();
			resources.Clear();
			Physics.contacts.Clear();
			Physics.gravity = new Vector3(0, -9.81f, 0);
			building = null;
			pendingLevel = null;
			time = 0;
			frame = 0;
			phase = PIdle;
			Time.timeScale = 1;
			Time.fixedDeltaTime = 0.02f;
			Input.mouse = Vector3.zero;
			Input.button = false;
			PlayerPrefs.DeleteAll();
			Application.loadedLevelName = "";
			Application.platform = RuntimePlatform.Android;
			Application.srcValue = Application.absoluteURL = "";
			Screen.width = 1280;
			Screen.height = 720;
			Random.seed = Random.DefaultSeed;
			HasQuit = false;
			OpenedURL = null;
			LastException = null;
			Log.Clear();
		}

		// ---- scenes ----

		static void DoLoad(string name)
		{
			Action build;
			if (name == null || !scenes.TryGetValue(name, out build))
			{
				Debug.LogError("Level '" + name + "' couldn't be loaded because it has not been added to the build settings.");
				return;
			}
			foreach (GameObject g in objects.ToArray())
				if (!g.destroyed && !g.keep && ReferenceEquals(g.tr.par, null)) DestroyObject(g);
			FlushDestroyed();
			Application.loadedLevelName = name;
			Build(build);
		}

		// ---- lifecycle ----

		internal sealed class Callbacks
		{
			public MethodInfo Awake, OnEnable, Start, FixedUpdate, Update, LateUpdate, OnDisable, OnDestroy, OnApplicationQuit, OnTriggerEnter, OnTriggerStay, OnTriggerExit;
		}

		static readonly Dictionary<Type, Callbacks> callbacks = new Dictionary<Type, Callbacks>();
		static readonly Dictionary<(Type, string), MethodInfo[]> messages = new Dictionary<(Type, string), MethodInfo[]>();

		static Callbacks CallbacksOf(Type t)
		{
			Callbacks cb;
			if (callbacks.TryGetValue(t, out cb)) return cb;
			Func<string, MethodInfo> none = n => Lookup(t, n)[0], one = n => Lookup(t, n)[1] ?? Lookup(t, n)[0];
			cb = new Callbacks
			{
				Awake = none("Awake"), OnEnable = none("OnEnable"), Start = none("Start"), FixedUpdate = none("FixedUpdate"), Update = none("Update"),
				LateUpdate = none("LateUpdate"), OnDisable = none("OnDisable"), OnDestroy = none("OnDestroy"), OnApplicationQuit = none("OnApplicationQuit"),
				OnTriggerEnter = one("OnTriggerEnter"), OnTriggerStay = one("OnTriggerStay"), OnTriggerExit = one("OnTriggerExit")
			};
			callbacks[t] = cb;
			return cb;
		}

		// Methods of that name taking no or one parameter: any access, this type or a base type below MonoBehaviour.
		static MethodInfo[] Lookup(Type t, string name)
		{
			MethodInfo[] found;
			if (messages.TryGetValue((t, name), out found)) return found;
			found = new MethodInfo[2];
			for (Type b = t; b != null && b != typeof(MonoBehaviour); b = b.BaseType)
				foreach (MethodInfo m in b.GetMethods(BindingFlags.Instance | BindingFlags.Public | BindingFlags.NonPublic | BindingFlags.DeclaredOnly))
				{
					int n = m.GetParameters().Length;
					if (m.Name == name && n < 2 && found[n] == null && !m.IsGenericMethodDefinition) found[n] = m;
				}
			return messages[(t, name)] = found;
		}

		// The method that SendMessage(name, value) calls: one taking the value preferred when a value is passed.
		internal static MethodInfo FindMessage(Type t, string name, object value)
		{
			MethodInfo[] found = Lookup(t, name);
			MethodInfo one = found[1];
			if (one != null && value != null && !one.GetParameters()[0].ParameterType.IsInstanceOfType(value)) one = null;
			return value != null ? one ?? found[0] : found[0] ?? one;
		}

		internal static object Call(MonoBehaviour mb, MethodInfo m, object arg)
		{
			if (m == null) return null;
			try
			{
				return m.Invoke(mb, arg == null || m.GetParameters().Length == 0 ? null : new object[] { arg });
			}
			catch (Exception e)
			{
				Report(e);
				return null;
			}
		}

		internal static void Report(Exception e)
		{
			if (e is TargetInvocationException && e.InnerException != null) e = e.InnerException;
			LastException = e;
			Debug.LogError(e.GetType().FullName + ": " + e.Message + "\n" + e.StackTrace);
		}

		internal static void Attach(GameObject go, Component c)
		{
			c.go = go;
			go.comps.Add(c);
			if (c is MonoBehaviour mb) mb.cb = CallbacksOf(mb.GetType());
			if (go.asset) return;
			if (c is MonoBehaviour m2)
			{
				behaviours.Add(m2);
				pendingStart.Add(m2);
			}
			else if (c is Collider col) colliders.Add(col);
			else if (c is Rigidbody rb) bodies.Add(rb);
		}

		internal static void Wake(Component c)
		{
			MonoBehaviour mb = c as MonoBehaviour;
			if (mb == null || mb.awoken || mb.go.asset) return;
			if (building != null)
			{
				if (!mb.queued) building.Add(mb);
				mb.queued = true;
				return;
			}
			if (!mb.go.activeInHierarchy) return;
			mb.awoken = true;
			Call(mb, mb.cb.Awake, null);
			if (!mb.destroyed && mb.enabled && mb.go.activeInHierarchy) Call(mb, mb.cb.OnEnable, null);
		}

		internal static Component AddComponent(GameObject go, Type t)
		{
			if (!typeof(Component).IsAssignableFrom(t) || t.IsAbstract) throw new ArgumentException("AddComponent: " + t + " is not a component type");
			if (t == typeof(Transform)) return go.tr;
			foreach (RequireComponent rc in t.GetCustomAttributes(typeof(RequireComponent), true))
				if (go.GetComponent(rc.m_Type0) == null) AddComponent(go, rc.m_Type0);
			Component c = (Component)Activator.CreateInstance(t, true);
			Attach(go, c);
			Wake(c);
			return c;
		}

		internal static void ActiveChanged(GameObject go, bool now)
		{
			foreach (Component c in go.comps.ToArray())
			{
				MonoBehaviour mb = c as MonoBehaviour;
				if (mb == null || mb.destroyed || go.asset) continue;
				if (now)
				{
					if (!mb.awoken) Wake(mb);
					else if (mb.enabled) Call(mb, mb.cb.OnEnable, null);
				}
				else
				{
					if (mb.awoken && mb.enabled) Call(mb, mb.cb.OnDisable, null);
					StopCoroutines(mb, null);
				}
			}
			foreach (Transform k in go.tr.kids.ToArray())
				if (k.go.self) ActiveChanged(k.go, now);
		}

		internal static void EnabledChanged(MonoBehaviour mb, bool now)
		{
			if (!mb.awoken || !mb.go.activeInHierarchy) return;
			Call(mb, now ? mb.cb.OnEnable : mb.cb.OnDisable, null);
			if (now && !mb.started && !pendingStart.Contains(mb)) pendingStart.Add(mb);
		}

		static void RunStarts()
		{
			for (int pass = 0; pass < 8 && pendingStart.Count > 0; pass++)
			{
				MonoBehaviour[] list = pendingStart.ToArray();
				pendingStart.Clear();
				bool any = false;
				foreach (MonoBehaviour mb in list)
				{
					if (mb.destroyed || mb.started) continue;
					if (!mb.awoken || !mb.enabled || !mb.go.activeInHierarchy)
					{
						pendingStart.Add(mb);
						continue;
					}
					mb.started = any = true;
					if (Call(mb, mb.cb.Start, null) is IEnumerator e && !mb.destroyed) StartCoroutine(mb, e, "Start");
				}
				if (!any) break;
			}
		}

		static void Each(Func<MonoBehaviour, MethodInfo> pick)
		{
			foreach (MonoBehaviour mb in behaviours.ToArray())
			{
				MethodInfo m = pick(mb);
				if (m != null && mb.started && !mb.destroyed && mb.enabled && mb.go.activeInHierarchy) Call(mb, m, null);
			}
		}

		internal static void Quit()
		{
			foreach (MonoBehaviour mb in behaviours.ToArray())
				if (!mb.destroyed && mb.awoken) Call(mb, mb.cb.OnApplicationQuit, null);
			HasQuit = true;
		}

		// ---- coroutines ----

		internal static Coroutine StartCoroutine(MonoBehaviour mb, IEnumerator e, string method)
		{
			if (e == null) return null;
			if (mb.destroyed || !mb.go.activeInHierarchy)
			{
				Debug.LogError("Coroutine couldn't be started because the the game object '" + mb.name + "' is inactive!");
				return null;
			}
			Coroutine c = new Coroutine { owner = mb, method = method, root = e, waitFrame = frame, waitPhase = phase };
			c.stack.Push(e);
			(mb.routines ?? (mb.routines = new List<Coroutine>())).Add(c);
			routines.Add(c);
			Step(c);
			return c;
		}

		internal static void StopCoroutines(MonoBehaviour mb, Predicate<Coroutine> which)
		{
			if (mb.routines == null) return;
			foreach (Coroutine c in mb.routines)
				if (which == null || which(c)) c.done = true;
			mb.routines.RemoveAll(c => c.done);
		}

		static void Step(Coroutine c)
		{
			while (!c.done)
			{
				IEnumerator top = c.stack.Peek();
				bool more;
				try
				{
					more = top.MoveNext();
				}
				catch (Exception e)
				{
					Report(e);
					more = false;
					c.stack.Clear();
					c.stack.Push(top);
				}
				if (c.done) return;
				if (!more)
				{
					c.stack.Pop();
					if (c.stack.Count > 0) continue;
					c.done = true;
					c.owner.routines?.Remove(c);
					return;
				}
				object y = top.Current;
				if (y is IEnumerator sub)
				{
					c.stack.Push(sub);
					continue;
				}
				if (y is Coroutine w && w.done) continue;
				c.wait = y;
				c.waitFrame = frame;
				c.waitPhase = phase;
				if (y is WaitForSeconds s) c.due = time + s.seconds;
				return;
			}
		}

		static void Resume(int p)
		{
			foreach (Coroutine c in routines.ToArray())
			{
				if (c.done) continue;
				object w = c.wait;
				bool later = c.waitFrame < frame || (c.waitFrame == frame && c.waitPhase < p), ready;
				if (w is Coroutine co) ready = co.done;
				else if (w is WaitForFixedUpdate) ready = p == PFixedResume && later;
				else if (w is WaitForEndOfFrame) ready = p == PEndResume && later;
				else ready = p == PUpdateResume && c.waitFrame < frame && (!(w is WaitForSeconds) || time + 1e-5 >= c.due);
				if (ready) Step(c);
			}
			routines.RemoveAll(c => c.done);
		}

		// ---- destruction ----

		internal static void Destroy(Object o, float t)
		{
			if (Object.IsNull(o)) return;
			if (t > 0)
			{
				timedDestroy.Add(new KeyValuePair<Object, double>(o, time + t));
				return;
			}
			if (o is Transform)
			{
				Debug.LogError("Destroying the transform component is not allowed.");
				return;
			}
			if (o is GameObject g)
			{
				if (g.pending) return;
				g.pending = true;
			}
			destroyQueue.Add(o);
		}

		internal static void DestroyNow(Object o)
		{
			if (Object.IsNull(o)) return;
			if (o is GameObject g) DestroyObject(g);
			else if (o is Transform) Debug.LogError("Destroying the transform component is not allowed.");
			else if (o is Component c) DestroyComponent(c);
			else o.destroyed = true;
		}

		static void FlushDestroyed()
		{
			while (destroyQueue.Count > 0)
			{
				Object[] q = destroyQueue.ToArray();
				destroyQueue.Clear();
				foreach (Object o in q) DestroyNow(o);
			}
			if (!dirty) return;
			dirty = false;
			objects.RemoveAll(x => x.destroyed);
			behaviours.RemoveAll(x => x.destroyed);
			pendingStart.RemoveAll(x => x.destroyed);
			colliders.RemoveAll(x => x.destroyed);
			bodies.RemoveAll(x => x.destroyed);
		}

		static void DestroyComponent(Component c)
		{
			if (c is MonoBehaviour mb)
			{
				if (mb.awoken && mb.enabled && mb.go.activeInHierarchy) Call(mb, mb.cb.OnDisable, null);
				if (mb.awoken) Call(mb, mb.cb.OnDestroy, null);
				StopCoroutines(mb, null);
			}
			c.destroyed = true;
			c.go.comps.Remove(c);
			dirty = true;
		}

		static void DestroyObject(GameObject g)
		{
			if (g.destroyed || g.dying) return;
			g.dying = true;
			bool active = g.activeInHierarchy;
			foreach (Component c in g.comps.ToArray())
				if (c is MonoBehaviour mb && !mb.destroyed)
				{
					if (mb.awoken && mb.enabled && active) Call(mb, mb.cb.OnDisable, null);
					if (mb.awoken) Call(mb, mb.cb.OnDestroy, null);
					StopCoroutines(mb, null);
				}
			foreach (Transform k in g.tr.kids.ToArray()) DestroyObject(k.go);
			foreach (Component c in g.comps) c.destroyed = true;
			g.destroyed = true;
			if (!ReferenceEquals(g.tr.par, null)) g.tr.par.kids.Remove(g.tr);
			dirty = true;
		}
	}
}
