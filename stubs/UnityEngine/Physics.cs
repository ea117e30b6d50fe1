// Stand-in for UnityEngine (the Unity engine, which can't be had here): layers, colliders, rigidbodies, raycasts, the physics step and trigger messages.
using System;
using System.Collections.Generic;

namespace UnityEngine
{
	public enum ForceMode { Force = 0, Impulse = 1, VelocityChange = 2, Acceleration = 5 }

	public struct LayerMask
	{
		// The project's layer settings.
		static readonly string[] names = { "Default", "TransparentFX", "Ignore Raycast", "", "Water", "UI", "", "", "Level", "UILayer", "UIHidden", "Player",
			"", "", "", "", "", "", "", "", "", "", "", "", "", "", "", "", "", "", "", "" };

		int mask;

		public int value { get { return mask; } set { mask = value; } }
		public static implicit operator int(LayerMask m) { return m.mask; }
		public static implicit operator LayerMask(int i) { return new LayerMask { mask = i }; }

		public static int NameToLayer(string name) { return name == "" ? -1 : Array.IndexOf(names, name); }

	}

	public struct Ray
	{
		Vector3 o, d;

		/// <summary>
		/// Base collider bounds in this stub are a zero-size box at the transform's position,
		/// unlike Unity, which gives the world-space box around the collider's shape.
		/// </summary>
		public Ray(Vector3 origin, Vector3 direction) { o = origin; d = direction.normalized; }
		public Vector3 origin { get { return o; } set { o = value; } }
		public Vector3 direction { get { return d; } set { d = value.normalized; } }
	}

	public struct RaycastHit
	{
		public Collider collider { get; set; }
		public Vector3 point { get; set; }
		public Vector3 normal { get; set; }
		public float distance { get; set; }
		public Vector2 textureCoord { get; set; }
		public Transform transform { get { return collider == null ? null : collider.transform; } }
		public Rigidbody rigidbody { get { return collider == null ? null : collider.attachedRigidbody; } }
	}

	public class Collider : Component
	{
		public bool enabled = true;
		public bool isTrigger;

		public virtual Bounds bounds { get { return new Bounds(transform.position, Vector3.zero); } }

		public Rigidbody attachedRigidbody
		{
			get
			{
				for (Transform t = transform; t != null; t = t.par)
				{
					Rigidbody rb = t.go.GetComponent<Rigidbody>();
					if (rb != null) return rb;
				}
				return null;
			}
		}
	}

	public class BoxCollider : Collider
	{
		public Vector3 center;
		public Vector3 size = Vector3.one;

		/// <summary>
		/// Rotation is ignored in this stub, so the box stays aligned with the world axes; in Unity
		/// these bounds enclose the rotated box.
		/// </summary>
		public override Bounds bounds
		{
			get
			{
				Vector3 s = transform.lossyScale;
				Vector3 a = new Vector3(Math.Abs(s.x), Math.Abs(s.y), Math.Abs(s.z));
				return new Bounds(transform.position + Vector3.Scale(center, s), Vector3.Scale(size, a));
			}
		}
	}

	public class Rigidbody : Component
	{
		[NonSerialized] public Vector3 velocity;
		[NonSerialized] public Vector3 angularVelocity;
		public bool useGravity = true;
		public bool isKinematic;
		public float mass = 1;
		public float drag;

		public Vector3 position { get { return transform.position; } set { transform.position = value; } }
		/// <summary>
		/// The transform moves at once in this stub; in Unity the body is moved during the next
		/// physics step.
		/// </summary>
		public void MovePosition(Vector3 position) { transform.position = position; }
		public void AddForce(Vector3 force) { AddForce(force, ForceMode.Force); }

		/// <summary>
		/// Velocity changes at once in this stub, using Time.deltaTime; in Unity, added forces are
		/// applied during the next physics step.
		/// </summary>
		public void AddForce(Vector3 force, ForceMode mode)
		{
			switch (mode)
			{
				case ForceMode.Impulse: velocity += force / mass; break;
				case ForceMode.VelocityChange: velocity += force; break;
				case ForceMode.Acceleration: velocity += force * Time.deltaTime; break;
				default: velocity += force / mass * Time.deltaTime; break;
			}
		}

	}

	public class ConstantForce : Behaviour
	{
		public Vector3 force;
	}

	public static class Physics
	{
		public const int IgnoreRaycastLayer = 1 << 2;
		public const int DefaultRaycastLayers = ~IgnoreRaycastLayer;

		public static Vector3 gravity = new Vector3(0, -9.81f, 0);

		internal static Dictionary<long, KeyValuePair<Collider, Collider>> contacts = new Dictionary<long, KeyValuePair<Collider, Collider>>();

		public static bool Raycast(Vector3 origin, Vector3 direction, out RaycastHit hitInfo) { return Raycast(new Ray(origin, direction), out hitInfo, Mathf.Infinity, DefaultRaycastLayers); }
		public static bool Raycast(Vector3 origin, Vector3 direction, out RaycastHit hitInfo, float distance) { return Raycast(new Ray(origin, direction), out hitInfo, distance, DefaultRaycastLayers); }
		public static bool Raycast(Vector3 origin, Vector3 direction, out RaycastHit hitInfo, float distance, int layerMask) { return Raycast(new Ray(origin, direction), out hitInfo, distance, layerMask); }
		public static bool Raycast(Ray ray, out RaycastHit hitInfo) { return Raycast(ray, out hitInfo, Mathf.Infinity, DefaultRaycastLayers); }
		public static bool Raycast(Ray ray, out RaycastHit hitInfo, float distance) { return Raycast(ray, out hitInfo, distance, DefaultRaycastLayers); }

		// Against the colliders' bounds; a collider whose bounds hold the origin is not hit, as in Unity.
		public static bool Raycast(Ray ray, out RaycastHit hitInfo, float distance, int layerMask)
		{
			hitInfo = new RaycastHit();
			Vector3 o = ray.origin, d = ray.direction;
			if (d.sqrMagnitude == 0) return false;
			float best = distance;
			bool hit = false;
			foreach (Collider c in Engine.colliders)
			{
				if (c.destroyed || !c.enabled || (layerMask & (1 << c.go.layer)) == 0 || !c.go.activeInHierarchy) continue;
				Bounds b = c.bounds;
				Vector3 lo = b.min, hi = b.max;
				if (o.x > lo.x && o.x < hi.x && o.y > lo.y && o.y < hi.y && o.z > lo.z && o.z < hi.z) continue;
				float t0 = float.NegativeInfinity, t1 = float.PositiveInfinity;
				int axis = -1;
				for (int i = 0; i < 3; i++)
				{
					float oi = i == 0 ? o.x : i == 1 ? o.y : o.z, di = i == 0 ? d.x : i == 1 ? d.y : d.z;
					float li = i == 0 ? lo.x : i == 1 ? lo.y : lo.z, ui = i == 0 ? hi.x : i == 1 ? hi.y : hi.z;
					if (di == 0)
					{
						if (oi < li || oi > ui) t1 = float.NegativeInfinity;
						continue;
					}
					float a = (li - oi) / di, e = (ui - oi) / di;
					if (a > e)
					{
						float s = a;
						a = e;
						e = s;
					}
					if (a > t0)
					{
						t0 = a;
						axis = i;
					}
					if (e < t1) t1 = e;
				}
				if (t0 > t1 || t1 < 0) continue;
				if (t0 < 0) t0 = 0;
				if (t0 > best) continue;
				Vector3 p = o + d * t0;
				Vector3 size = b.size, n = Vector3.zero;
				if (axis == 0) n.x = -Math.Sign(d.x);
				else if (axis == 1) n.y = -Math.Sign(d.y);
				else if (axis == 2) n.z = -Math.Sign(d.z);
				best = t0;
				hit = true;
				// textureCoord in this stub is the hit point's x and y share of the bounds; in
				// Unity it is filled in only for mesh colliders and is zero for other shapes.
				hitInfo = new RaycastHit
				{
					collider = c,
					point = p,
					normal = n,
					distance = t0,
					textureCoord = new Vector2(size.x == 0 ? 0 : (p.x - lo.x) / size.x, size.y == 0 ? 0 : (p.y - lo.y) / size.y)
				};
			}
			return hit;
		}

		// One physics step: bodies move, then trigger messages.
		internal static void Step()
		{
			float dt = Time.deltaTime;
			foreach (Rigidbody rb in Engine.bodies.ToArray())
			{
				if (rb.destroyed || rb.isKinematic || !rb.go.activeInHierarchy) continue;
				if (rb.useGravity) rb.velocity += gravity * dt;
				ConstantForce cf = rb.go.GetComponent<ConstantForce>();
				if (cf != null && cf.enabled) rb.velocity += cf.force / rb.mass * dt;
				if (rb.drag > 0) rb.velocity *= Mathf.Clamp01(1 - rb.drag * dt);
				rb.transform.position += rb.velocity * dt;
			}
			// Only trigger overlaps are handled in this stub: solid colliders never push bodies
			// apart and no collision messages are sent, unlike Unity.
			Triggers();
		}

		static void Triggers()
		{
			List<Collider> cs = Engine.colliders.FindAll(c => !c.destroyed && c.enabled && c.go.activeInHierarchy);
			Rigidbody[] rbs = new Rigidbody[cs.Count];
			Bounds[] bs = new Bounds[cs.Count];
			for (int i = 0; i < cs.Count; i++)
			{
				rbs[i] = cs[i].attachedRigidbody;
				bs[i] = cs[i].bounds;
			}
			Dictionary<long, KeyValuePair<Collider, Collider>> now = new Dictionary<long, KeyValuePair<Collider, Collider>>();
			for (int i = 0; i < cs.Count; i++)
			{
				if (!cs[i].isTrigger) continue;
				for (int j = 0; j < cs.Count; j++)
				{
					if (j == i || cs[j].isTrigger && j < i) continue;
					if (rbs[i] == null && rbs[j] == null || ReferenceEquals(rbs[i], rbs[j])) continue;
					if (!bs[i].Intersects(bs[j])) continue;
					Collider a = cs[i], b = cs[j];
					if (a.id > b.id)
					{
						a = cs[j];
						b = cs[i];
					}
					now[((long)a.id << 32) | (uint)b.id] = new KeyValuePair<Collider, Collider>(a, b);
				}
			}
			Dictionary<long, KeyValuePair<Collider, Collider>> before = contacts;
			contacts = now;
			foreach (KeyValuePair<long, KeyValuePair<Collider, Collider>> p in now)
				Pair(p.Value, before.ContainsKey(p.Key) ? "OnTriggerStay" : "OnTriggerEnter");
			foreach (KeyValuePair<long, KeyValuePair<Collider, Collider>> p in before)
				if (!now.ContainsKey(p.Key) && !p.Value.Key.destroyed && !p.Value.Value.destroyed) Pair(p.Value, "OnTriggerExit");
		}

		static void Pair(KeyValuePair<Collider, Collider> p, string message)
		{
			Send(p.Key, p.Value, message);
			Send(p.Value, p.Key, message);
		}

		static void Send(Collider c, Collider other, string message)
		{
			if (c.destroyed || other.destroyed) return;
			GameObject own = c.go;
			Rigidbody rb = c.attachedRigidbody;
			Deliver(own, other, message);
			if (rb != null && !ReferenceEquals(rb.go, own)) Deliver(rb.go, other, message);
		}

		static void Deliver(GameObject g, Collider other, string message)
		{
			foreach (Component c in g.comps.ToArray())
			{
				if (!(c is MonoBehaviour mb) || mb.destroyed) continue;
				Engine.Callbacks cb = mb.cb;
				Engine.Call(mb, message == "OnTriggerEnter" ? cb.OnTriggerEnter : message == "OnTriggerStay" ? cb.OnTriggerStay : cb.OnTriggerExit, other);
			}
		}
	}
}
