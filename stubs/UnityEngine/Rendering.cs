// Stand-in for UnityEngine (the Unity engine, which can't be had here): renderers, materials, textures, cameras, screen, GUI textures, audio.
using System;
using System.Collections.Generic;

namespace UnityEngine
{
	public enum TextureFormat { Alpha8 = 1, ARGB4444 = 2, RGB24 = 3, RGBA32 = 4, ARGB32 = 5 }

	public class Renderer : Component
	{
		public bool enabled = true;
		Material shared;
		[NonSerialized] bool instanced;

		public Material material
		{
			get
			{
				if (!instanced)
				{
					shared = shared == null ? new Material() : new Material(shared) { name = shared.name + " (Instance)" };
					instanced = true;
				}
				return shared;
			}
			set { shared = value; instanced = true; }
		}

		public Bounds bounds
		{
			get
			{
				// a unit mesh, scaled by the transform
				Vector3 s = transform.lossyScale;
				return new Bounds(transform.position, new Vector3(Math.Abs(s.x), Math.Abs(s.y), Math.Abs(s.z)));
			}
		}
	}

	public class MeshRenderer : Renderer { }

	public class Material : Object
	{
		public Texture mainTexture;
		public Color color = Color.white;
		Dictionary<string, Vector2> offsets = new Dictionary<string, Vector2>();

		public Material() { }
		public Material(Material source) { name = source.name; CopyPropertiesFromMaterial(source); }

		public void SetTextureOffset(string propertyName, Vector2 offset) { offsets[propertyName] = offset; }
		public Vector2 GetTextureOffset(string propertyName) { Vector2 v; return offsets.TryGetValue(propertyName, out v) ? v : Vector2.zero; }

		public void CopyPropertiesFromMaterial(Material m)
		{
			mainTexture = m.mainTexture;
			color = m.color;
			offsets = new Dictionary<string, Vector2>(m.offsets);
		}

		internal override Object CloneAsset()
		{
			Material m = (Material)base.CloneAsset();
			m.offsets = new Dictionary<string, Vector2>(offsets);
			return m;
		}
	}

	public class Texture : Object
	{
		public virtual int width { get { return 0; } }
		public virtual int height { get { return 0; } }
	}

	public class Texture2D : Texture
	{
		int w, h;
		Color[] px;

		public Texture2D(int width, int height)
		{
			w = width;
			h = height;
			px = new Color[w * h];
		}

		public Texture2D(int width, int height, TextureFormat format, bool mipmap) : this(width, height) { }

		public override int width { get { return w; } }
		public override int height { get { return h; } }

		public Color GetPixel(int x, int y)
		{
			if (w == 0 || h == 0) return Color.clear;
			return px[Mathf.Clamp(x, 0, w - 1) + Mathf.Clamp(y, 0, h - 1) * w];
		}

		public void SetPixel(int x, int y, Color c)
		{
			if (x >= 0 && y >= 0 && x < w && y < h) px[x + y * w] = c;
		}

		public Color[] GetPixels() { return (Color[])px.Clone(); }

		public void SetPixels(Color[] colors)
		{
			if (colors.Length != px.Length) throw new ArgumentException("SetPixels: wrong number of pixels");
			Array.Copy(colors, px, px.Length);
		}

		/// <summary>
		/// Does nothing in this stub, since pixels are read straight from the array; in Unity,
		/// Apply uploads the changed pixels to the GPU.
		/// </summary>
		public void Apply() { }

		internal override Object CloneAsset()
		{
			Texture2D t = (Texture2D)base.CloneAsset();
			t.px = (Color[])px.Clone();
			return t;
		}
	}

	public static class Screen
	{
		public static int width = 1280;
		public static int height = 720;
	}

	// Screen math is orthographic (the game's cameras are); perspective is not modelled.
	public class Camera : Behaviour
	{
		public bool orthographic;
		public float orthographicSize = 5;

		public static Camera main
		{
			get
			{
				foreach (GameObject g in Engine.objects)
				{
					if (g.destroyed || g.tag != "MainCamera" || !g.activeInHierarchy) continue;
					Camera c = g.GetComponent<Camera>();
					if (c != null && c.enabled) return c;
				}
				return null;
			}
		}

		[Obsolete] public static Camera mainCamera { get { return main; } }

		public float aspect { get { return (float)pixelWidth / pixelHeight; } }
		public int pixelWidth { get { return Screen.width; } }
		public int pixelHeight { get { return Screen.height; } }
		public Rect pixelRect { get { return new Rect(0, 0, Screen.width, Screen.height); } }

		float Unit { get { return 2 * orthographicSize / Screen.height; } }

		public Vector3 ScreenToWorldPoint(Vector3 p)
		{
			float u = Unit;
			return transform.position + transform.rotation * new Vector3((p.x - Screen.width / 2f) * u, (p.y - Screen.height / 2f) * u, p.z);
		}

		public Vector3 WorldToScreenPoint(Vector3 p)
		{
			Vector3 l = Quaternion.Inverse(transform.rotation) * (p - transform.position);
			float u = Unit;
			return new Vector3(l.x / u + Screen.width / 2f, l.y / u + Screen.height / 2f, l.z);
		}

		public Ray ScreenPointToRay(Vector3 p) { return new Ray(ScreenToWorldPoint(new Vector3(p.x, p.y, 0)), transform.forward); }
	}

	public class GUIElement : Behaviour
	{
		public bool HitTest(Vector3 screenPosition) { return this is GUITexture t && t.pixelInset.Contains(screenPosition); }
	}

	public class GUITexture : GUIElement
	{
		public Rect pixelInset;
		public Texture texture;
		public Color color = new Color(0.5f, 0.5f, 0.5f, 0.5f);
	}

	public class AudioClip : Object { }

	public class AudioSource : Behaviour
	{
		public AudioClip clip;
		public float volume = 1;
		public bool loop;
		[NonSerialized] public bool isPlaying;
		// Stand-in addition: every clip given to PlayOneShot, in order.
		[NonSerialized] public List<AudioClip> oneShots = new List<AudioClip>();

		/// <summary>
		/// isPlaying stays true in this stub until Stop is called, even for a clip that does not
		/// loop; Unity clears it when playback ends.
		/// </summary>
		public void Play() { isPlaying = clip != null; }
		public void Stop() { isPlaying = false; }
		public void PlayOneShot(AudioClip clip) { oneShots.Add(clip); }
		/// <summary>
		/// volumeScale is ignored in this stub; in Unity it scales the one-shot's loudness.
		/// </summary>
		public void PlayOneShot(AudioClip clip, float volumeScale) { oneShots.Add(clip); }
	}
}
