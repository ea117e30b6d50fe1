// Stand-in for UnityEngine (the Unity engine, which can't be had here): object model (Object, GameObject, Component, Behaviour, MonoBehaviour), coroutine types, attributes.
using System;
using System.Collections;
using System.Collections.Generic;
using System.Reflection;
using System.Runtime.ExceptionServices;

namespace UnityEngine
{
	public enum SendMessageOptions { RequireReceiver, DontRequireReceiver }

	[AttributeUsage(AttributeTargets.Field)] public sealed class HideInInspector : Attribute { }
	[AttributeUsage(AttributeTargets.Field)] public sealed class SerializeField : Attribute { }

	[AttributeUsage(AttributeTargets.Class, AllowMultiple = true)]
	public sealed class RequireComponent : Attribute
	{
		public Type m_Type0;
		public RequireComponent(Type t) { m_Type0 = t; }
	}

	public class Object
	{
		static int lastId;
		internal int id;
		internal bool destroyed;
		string objName = "";

		public Object() { id = ++lastId; }

		public virtual string name { get { return objName; } set { objName = value; } }

		internal static bool IsNull(Object o) { return ReferenceEquals(o, null) || o.destroyed; }
		public static implicit operator bool(Object o) { return !IsNull(o); }
		public static bool operator ==(Object a, Object b)
		{
			bool an = IsNull(a), bn = IsNull(b);
			return an || bn ? an && bn : ReferenceEquals(a, b);
		}
		public static bool operator !=(Object a, Object b) { return !(a == b); }
		public override bool Equals(object o) { return o is Object u ? this == u : o == null && destroyed; }
		public override int GetHashCode() { return id; }
		public override string ToString() { return name + " (" + GetType().FullName + ")"; }

		public static void Destroy(Object obj) { Engine.Destroy(obj, 0); }
		public static void Destroy(Object obj, float t) { Engine.Destroy(obj, t); }
		public static void DestroyImmediate(Object obj) { Engine.DestroyNow(obj); }
		public static Object Instantiate(Object original) { return Engine.Instantiate(original, false, Vector3.zero, Quaternion.identity); }
		public static Object Instantiate(Object original, Vector3 position, Quaternion rotation) { return Engine.Instantiate(original, true, position, rotation); }

		public static void DontDestroyOnLoad(Object target)
		{
			GameObject go = target as GameObject ?? (target as Component)?.gameObject;
			if (go != null) go.transform.root.gameObject.keep = true;
		}

		internal virtual Object CloneAsset()
		{
			Object o = (Object)MemberwiseClone();
			o.id = ++lastId;
			o.destroyed = false;
			o.objName = objName + "(Clone)";
			return o;
		}
	}

	public sealed class GameObject : Object
	{
		internal readonly List<Component> comps = new List<Component>();
		internal Transform tr;
		internal bool self = true, keep, asset, pending, dying;
		string tagName = "Untagged";
		int lay;

		public GameObject() : this("New Game Object") { }
		public GameObject(string name, params Type[] components)
		{
			this.name = name;
			tr = new Transform();
			Engine.Attach(this, tr);
			Engine.objects.Add(this);
			foreach (Type t in components) AddComponent(t);
		}

		public GameObject gameObject { get { return this; } }
		public Transform transform { get { return tr; } }
		public string tag { get { return tagName; } set { tagName = value ?? "Untagged"; } }
		public int layer { get { return lay; } set { lay = value; } }
		public bool activeSelf { get { return self; } }
		public bool activeInHierarchy { get { return self && (ReferenceEquals(tr.par, null) || tr.par.go.activeInHierarchy); } }
		[Obsolete] public bool active { get { return activeInHierarchy; } set { SetActive(value); } }

		public void SetActive(bool value)
		{
			if (self == value) return;
			bool was = activeInHierarchy;
			self = value;
			if (was != activeInHierarchy) Engine.ActiveChanged(this, !was);
		}

		public bool CompareTag(string t) { return tagName == t; }

		public Renderer renderer { get { return GetComponent<Renderer>(); } }
		public Collider collider { get { return GetComponent<Collider>(); } }
		public Rigidbody rigidbody { get { return GetComponent<Rigidbody>(); } }
		public ConstantForce constantForce { get { return GetComponent<ConstantForce>(); } }
		public AudioSource audio { get { return GetComponent<AudioSource>(); } }
		public GUITexture guiTexture { get { return GetComponent<GUITexture>(); } }
		public Camera camera { get { return GetComponent<Camera>(); } }

		public T GetComponent<T>()
		{
			foreach (Component c in comps) if (c is T t) return t;
			return default(T);
		}

		public Component GetComponent(Type type)
		{
			foreach (Component c in comps) if (type.IsInstanceOfType(c)) return c;
			return null;
		}

		public Component GetComponent(string type)
		{
			foreach (Component c in comps)
				for (Type t = c.GetType(); t != null; t = t.BaseType)
					if (t.Name == type) return c;
			return null;
		}

		public T[] GetComponents<T>()
		{
			List<T> r = new List<T>();
			foreach (Component c in comps) if (c is T t) r.Add(t);
			return r.ToArray();
		}

		public Component[] GetComponents(Type type) { return comps.FindAll(c => type.IsInstanceOfType(c)).ToArray(); }

		public T GetComponentInChildren<T>() { return (T)(object)GetComponentInChildren(typeof(T)); }

		public Component GetComponentInChildren(Type type)
		{
			if (!activeInHierarchy) return null;
			Component c = GetComponent(type);
			if (c != null) return c;
			foreach (Transform k in tr.kids)
			{
				c = k.go.GetComponentInChildren(type);
				if (c != null) return c;
			}
			return null;
		}

		public T AddComponent<T>() where T : Component { return (T)Engine.AddComponent(this, typeof(T)); }
		public Component AddComponent(Type type) { return Engine.AddComponent(this, type); }

		public void SendMessage(string methodName) { SendMessage(methodName, null, SendMessageOptions.RequireReceiver); }
		public void SendMessage(string methodName, object value) { SendMessage(methodName, value, SendMessageOptions.RequireReceiver); }
		public void SendMessage(string methodName, SendMessageOptions options) { SendMessage(methodName, null, options); }

		public void SendMessage(string methodName, object value, SendMessageOptions options)
		{
			bool found = false;
			foreach (Component c in comps.ToArray())
			{
				if (!(c is MonoBehaviour mb) || c.destroyed) continue;
				MethodInfo m = Engine.FindMessage(c.GetType(), methodName, value);
				if (m == null) continue;
				found = true;
				ParameterInfo[] ps = m.GetParameters();
				object[] args = ps.Length == 0 ? null : new object[] { value ?? (ps[0].ParameterType.IsValueType ? Activator.CreateInstance(ps[0].ParameterType) : null) };
				object r;
				try
				{
					r = m.Invoke(c, args);
				}
				catch (TargetInvocationException e)
				{
					ExceptionDispatchInfo.Capture(e.InnerException).Throw();
					throw;
				}
				if (r is IEnumerator e2) mb.StartCoroutine(e2);
			}
			if (!found && options == SendMessageOptions.RequireReceiver)
				Debug.LogError("SendMessage " + methodName + " has no receiver!");
		}

		public static GameObject Find(string name)
		{
			if (name == null) return null;
			bool rooted = name.StartsWith("/");
			string[] segs = name.Trim('/').Split('/');
			foreach (GameObject g in Engine.objects)
			{
				if (g.destroyed || g.name != segs[segs.Length - 1] || !g.activeInHierarchy) continue;
				Transform t = g.tr;
				int i = segs.Length - 2;
				for (; i >= 0; i--)
				{
					t = t.par;
					if (ReferenceEquals(t, null) || t.go.name != segs[i]) break;
				}
				if (i < 0 && (!rooted || ReferenceEquals(t.par, null))) return g;
			}
			return null;
		}

		public static GameObject FindGameObjectWithTag(string tag)
		{
			// A tag that no active object carries gives null here, even when the tag was never
			// defined; Unity throws a UnityException for a tag that is not defined in its tag
			// manager, and gives null only for a defined tag with no active match.
			foreach (GameObject g in Engine.objects)
				if (!g.destroyed && g.tagName == tag && g.activeInHierarchy) return g;
			return null;
		}

	}

	public class Component : Object
	{
		[NonSerialized] internal GameObject go;

		public GameObject gameObject { get { return go; } }
		public Transform transform { get { return go == null ? null : go.tr; } }
		public override string name { get { return go == null ? base.name : go.name; } set { if (go != null) go.name = value; else base.name = value; } }
		public string tag { get { return go.tag; } set { go.tag = value; } }
		public Renderer renderer { get { return go.renderer; } }
		public Collider collider { get { return go.collider; } }
		public Rigidbody rigidbody { get { return go.rigidbody; } }
		public ConstantForce constantForce { get { return go.constantForce; } }
		public AudioSource audio { get { return go.audio; } }
		public GUITexture guiTexture { get { return go.guiTexture; } }
		public Camera camera { get { return go.camera; } }

		public bool CompareTag(string t) { return go.CompareTag(t); }
		public T GetComponent<T>() { return go.GetComponent<T>(); }
		public Component GetComponent(Type type) { return go.GetComponent(type); }
		public Component GetComponent(string type) { return go.GetComponent(type); }
		public T[] GetComponents<T>() { return go.GetComponents<T>(); }
		public Component[] GetComponents(Type type) { return go.GetComponents(type); }
		public T GetComponentInChildren<T>() { return go.GetComponentInChildren<T>(); }
		public Component GetComponentInChildren(Type type) { return go.GetComponentInChildren(type); }
		public void SendMessage(string methodName) { go.SendMessage(methodName); }
		public void SendMessage(string methodName, object value) { go.SendMessage(methodName, value); }
		public void SendMessage(string methodName, SendMessageOptions options) { go.SendMessage(methodName, options); }
		public void SendMessage(string methodName, object value, SendMessageOptions options) { go.SendMessage(methodName, value, options); }
	}

	public class Behaviour : Component
	{
		bool on = true;

		public bool enabled
		{
			get { return on; }
			set
			{
				if (on == value) return;
				on = value;
				if (this is MonoBehaviour mb && !destroyed && go != null) Engine.EnabledChanged(mb, value);
			}
		}
	}

	public class MonoBehaviour : Behaviour
	{
		[NonSerialized] internal bool awoken, started, queued;
		[NonSerialized] internal List<Coroutine> routines;
		[NonSerialized] internal Engine.Callbacks cb;

		public Coroutine StartCoroutine(IEnumerator routine) { return Engine.StartCoroutine(this, routine, null); }
		public Coroutine StartCoroutine(string methodName) { return StartCoroutine(methodName, null); }

		public Coroutine StartCoroutine(string methodName, object value)
		{
			MethodInfo m = Engine.FindMessage(GetType(), methodName, value);
			if (m == null || !typeof(IEnumerator).IsAssignableFrom(m.ReturnType))
			{
				Debug.LogError("Coroutine '" + methodName + "' couldn't be started!");
				return null;
			}
			object[] args = m.GetParameters().Length == 0 ? null : new object[] { value };
			IEnumerator e;
			try
			{
				e = (IEnumerator)m.Invoke(this, args);
			}
			catch (TargetInvocationException x)
			{
				ExceptionDispatchInfo.Capture(x.InnerException).Throw();
				throw;
			}
			return Engine.StartCoroutine(this, e, methodName);
		}

		public void StopCoroutine(string methodName) { Engine.StopCoroutines(this, c => c.method == methodName); }
		public void StopCoroutine(IEnumerator routine) { Engine.StopCoroutines(this, c => c.root == routine); }
		public void StopCoroutine(Coroutine routine) { Engine.StopCoroutines(this, c => c == routine); }

		/// <summary>
		/// The delay runs as an ordinary coroutine of this behaviour, so it shares the coroutine
		/// machinery; Unity keeps invokes in a list apart from coroutines.
		/// </summary>
		public void Invoke(string methodName, float time) { StartCoroutine(Invoker(methodName, time)); }

		IEnumerator Invoker(string methodName, float time)
		{
			yield return new WaitForSeconds(time);
			MethodInfo m = Engine.FindMessage(GetType(), methodName, null);
			// A method name that cannot be found is skipped silently in this stub; Unity logs an
			// error that the invoked method couldn't be called.
			if (m != null) m.Invoke(this, m.GetParameters().Length == 0 ? null : new object[1]);
		}

	}

	public class YieldInstruction { }

	public sealed class Coroutine : YieldInstruction
	{
		internal MonoBehaviour owner;
		internal string method;
		internal IEnumerator root;
		internal readonly Stack<IEnumerator> stack = new Stack<IEnumerator>();
		internal object wait;
		internal int waitFrame, waitPhase;
		internal double due;
		internal bool done;
	}

	public sealed class WaitForSeconds : YieldInstruction
	{
		internal float seconds;
		public WaitForSeconds(float seconds) { this.seconds = seconds; }
	}

	public sealed class WaitForFixedUpdate : YieldInstruction { }
	public sealed class WaitForEndOfFrame : YieldInstruction { }
}
