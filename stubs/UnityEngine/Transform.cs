// Stand-in for UnityEngine (the Unity engine, which can't be had here): Transform, the hierarchy and its math.
using System;
using System.Collections;
using System.Collections.Generic;

namespace UnityEngine
{
	public class Transform : Component, IEnumerable
	{
		[NonSerialized] internal Vector3 lp;
		[NonSerialized] internal Quaternion lr = Quaternion.identity;
		[NonSerialized] internal Vector3 ls = Vector3.one;
		[NonSerialized] internal Transform par;
		[NonSerialized] internal readonly List<Transform> kids = new List<Transform>();

		public Vector3 localPosition { get { return lp; } set { lp = value; } }
		public Quaternion localRotation { get { return lr; } set { lr = value; } }
		public Vector3 localScale { get { return ls; } set { ls = value; } }
		public Vector3 localEulerAngles { get { return lr.eulerAngles; } set { lr = Quaternion.Euler(value); } }

		public Vector3 position
		{
			get { return par == null ? lp : par.TransformPoint(lp); }
			set { lp = par == null ? value : par.InverseTransformPoint(value); }
		}

		public Quaternion rotation
		{
			get { return par == null ? lr : par.rotation * lr; }
			set { lr = par == null ? value : Quaternion.Inverse(par.rotation) * value; }
		}

		public Vector3 eulerAngles { get { return rotation.eulerAngles; } set { rotation = Quaternion.Euler(value); } }
		public Vector3 lossyScale { get { return par == null ? ls : Vector3.Scale(par.lossyScale, ls); } }

		public Vector3 right { get { return rotation * Vector3.right; } set { rotation = Quaternion.FromToRotation(Vector3.right, value); } }
		public Vector3 up { get { return rotation * Vector3.up; } set { rotation = Quaternion.FromToRotation(Vector3.up, value); } }
		/// <summary>
		/// forward has only a getter in this stub; in Unity it can also be set, which turns the
		/// transform so its forward axis faces the given direction.
		/// </summary>
		public Vector3 forward { get { return rotation * Vector3.forward; } }

		public Vector3 TransformPoint(Vector3 p)
		{
			Vector3 q = lp + lr * Vector3.Scale(ls, p);
			return par == null ? q : par.TransformPoint(q);
		}

		public Vector3 InverseTransformPoint(Vector3 p)
		{
			Vector3 q = Quaternion.Inverse(lr) * ((par == null ? p : par.InverseTransformPoint(p)) - lp);
			return new Vector3(Div(q.x, ls.x), Div(q.y, ls.y), Div(q.z, ls.z));
		}

		static float Div(float a, float b) { return b == 0 ? 0 : a / b; }

		public Transform parent { get { return par; } set { SetParent(value, true); } }
		public void SetParent(Transform p) { SetParent(p, true); }

		public void SetParent(Transform p, bool worldPositionStays)
		{
			if (IsNull(p)) p = null;
			if (ReferenceEquals(p, par)) return;
			for (Transform t = p; t != null; t = t.par)
				if (ReferenceEquals(t, this)) return;
			bool was = go.activeInHierarchy;
			Vector3 wp = position, ws = lossyScale;
			Quaternion wr = rotation;
			if (par != null) par.kids.Remove(this);
			par = p;
			if (p != null) p.kids.Add(this);
			if (p != null && p.go.asset && !go.asset) Engine.Prefab(go);
			if (worldPositionStays)
			{
				position = wp;
				rotation = wr;
				Vector3 ps = p == null ? Vector3.one : p.lossyScale;
				ls = new Vector3(Div(ws.x, ps.x), Div(ws.y, ps.y), Div(ws.z, ps.z));
			}
			if (was != go.activeInHierarchy) Engine.ActiveChanged(go, !was);
		}

		public Transform root { get { Transform t = this; while (t.par != null) t = t.par; return t; } }
		public int childCount { get { return kids.Count; } }
		public Transform GetChild(int index) { return kids[index]; }

		public Transform Find(string path)
		{
			Transform t = this;
			foreach (string seg in path.Split('/'))
			{
				if (seg.Length == 0) continue;
				t = t.kids.Find(k => !k.destroyed && k.go.name == seg);
				if (t == null) return null;
			}
			return t;
		}

		public Transform FindChild(string path) { return Find(path); }

		public IEnumerator GetEnumerator() { return kids.ToArray().GetEnumerator(); }
	}
}
