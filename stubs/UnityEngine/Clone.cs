// Stand-in for UnityEngine (the Unity engine, which can't be had here): Instantiate, cloning as Unity's serialization does (fields copied, references inside the clone remapped).
using System;
using System.Collections;
using System.Collections.Generic;
using System.Reflection;
using System.Runtime.CompilerServices;

namespace UnityEngine
{
	public static partial class Engine
	{
		static readonly Dictionary<Type, FieldInfo[]> serialized = new Dictionary<Type, FieldInfo[]>();

		internal static Object Instantiate(Object original, bool place, Vector3 position, Quaternion rotation)
		{
			if (Object.IsNull(original)) throw new ArgumentException("The Object you want to instantiate is null.");
			GameObject src = original as GameObject ?? (original as Component)?.gameObject;
			if (src == null) return original.CloneAsset();
			Dictionary<object, object> map = new Dictionary<object, object>(ReferenceEqualityComparer.Instance);
			List<Component> made = new List<Component>();
			GameObject root = CloneTree(src, null, map, made);
			root.name = src.name + "(Clone)";
			Transform t = root.tr;
			t.lp = place ? position : src.tr.position;
			t.lr = place ? rotation : src.tr.rotation;
			foreach (KeyValuePair<object, object> p in map)
				if (p.Key is Component c && !(c is Transform))
					foreach (FieldInfo f in Serialized(c.GetType()))
						f.SetValue(p.Value, Copy(f.GetValue(c), map, 0));
			foreach (Component c in made) Wake(c);
			return (Object)map[original];
		}

		static GameObject CloneTree(GameObject src, GameObject parent, Dictionary<object, object> map, List<Component> made)
		{
			GameObject g = new GameObject(src.name);
			g.tag = src.tag;
			g.layer = src.layer;
			g.self = src.self;
			map[src] = g;
			map[src.tr] = g.tr;
			g.tr.lp = src.tr.lp;
			g.tr.lr = src.tr.lr;
			g.tr.ls = src.tr.ls;
			if (parent != null)
			{
				g.tr.par = parent.tr;
				parent.tr.kids.Add(g.tr);
			}
			foreach (Component c in src.comps)
			{
				if (c is Transform || c.destroyed) continue;
				Component d = (Component)Activator.CreateInstance(c.GetType(), true);
				Attach(g, d);
				map[c] = d;
				made.Add(d);
			}
			foreach (Transform k in src.tr.kids)
				if (!k.destroyed) CloneTree(k.go, g, map, made);
			return g;
		}

		// Unity serializes: public or [SerializeField] fields of serializable types, not [NonSerialized]; the engine's own components keep all their settings.
		static FieldInfo[] Serialized(Type type)
		{
			FieldInfo[] r;
			if (serialized.TryGetValue(type, out r)) return r;
			List<FieldInfo> list = new List<FieldInfo>();
			for (Type t = type; t != null && t != typeof(Object) && t != typeof(object); t = t.BaseType)
				foreach (FieldInfo f in t.GetFields(BindingFlags.Instance | BindingFlags.Public | BindingFlags.NonPublic | BindingFlags.DeclaredOnly))
				{
					if (f.IsDefined(typeof(NonSerializedAttribute), false) || f.IsInitOnly || f.IsLiteral) continue;
					if (t.Namespace == "UnityEngine" || ((f.IsPublic || f.IsDefined(typeof(SerializeField), false)) && Serializable(f.FieldType)))
						list.Add(f);
				}
			return serialized[type] = list.ToArray();
		}

		static bool Serializable(Type t)
		{
			if (t.IsPrimitive || t.IsEnum || t == typeof(string) || typeof(Object).IsAssignableFrom(t)) return true;
			if (t.IsArray) return t.GetArrayRank() == 1 && !t.GetElementType().IsArray && Serializable(t.GetElementType());
			if (t.IsGenericType) return t.GetGenericTypeDefinition() == typeof(List<>) && Serializable(t.GetGenericArguments()[0]);
			if (t.Namespace == "UnityEngine") return t.IsValueType;
			return t.IsDefined(typeof(SerializableAttribute), false) && !t.IsAbstract && t.Assembly != typeof(object).Assembly;
		}

		static object Copy(object v, Dictionary<object, object> map, int depth)
		{
			// A null field stays null in the clone, whereas Unity's serializer gives a null array
			// or List field an empty one and a null serializable class field a new instance.
			if (v == null) return null;
			if (v is Object o)
			{
				object m;
				return map.TryGetValue(o, out m) ? m : o;
			}
			Type t = v.GetType();
			if (t.IsPrimitive || t.IsEnum || v is string) return v;
			if (v is Array a)
			{
				Array r = Array.CreateInstance(t.GetElementType(), a.Length);
				for (int i = 0; i < a.Length; i++) r.SetValue(Copy(a.GetValue(i), map, depth), i);
				return r;
			}
			if (v is IList l && t.IsGenericType)
			{
				IList r = (IList)Activator.CreateInstance(t);
				foreach (object x in l) r.Add(Copy(x, map, depth));
				return r;
			}
			// Beyond depth 7 a plain serializable object is shared with the original instead of
			// copied; Unity's serializer never shares such objects between original and clone.
			if (depth > 7 || t.Namespace == "UnityEngine") return v;
			object c;
			if (t.IsValueType) c = v;
			else
			{
				try
				{
					c = Activator.CreateInstance(t, true);
				}
				catch (MissingMethodException)
				{
					c = RuntimeHelpers.GetUninitializedObject(t);
				}
			}
			foreach (FieldInfo f in Serialized(t)) f.SetValue(c, Copy(f.GetValue(v), map, depth + 1));
			return c;
		}
	}
}
