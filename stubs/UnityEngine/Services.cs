// Stand-in for UnityEngine (the Unity engine, which can't be had here): Time, Input, Application, PlayerPrefs, Resources, Debug, Gizmos.
using System;
using System.Collections.Generic;

namespace UnityEngine
{
	public enum RuntimePlatform
	{
		OSXEditor = 0, OSXPlayer = 1, WindowsPlayer = 2, OSXWebPlayer = 3, OSXDashboardPlayer = 4, WindowsWebPlayer = 5,
		WindowsEditor = 7, IPhonePlayer = 8, Android = 11, LinuxPlayer = 13
	}

	// One frame is one fixed step: deltaTime is fixedDeltaTime scaled, in FixedUpdate and Update alike.
	public static class Time
	{
		static float scale = 1;

		public static float fixedDeltaTime { get; set; } = 0.02f;
		public static float deltaTime { get { return fixedDeltaTime * scale; } }
		public static float time { get { return (float)Engine.time; } }
		public static float timeScale { get { return scale; } set { scale = Math.Max(0, value); } }
	}

	public static class Input
	{
		internal static Vector3 mouse;
		internal static bool button;

		public static Vector3 mousePosition { get { return mouse; } }
		/// <summary>
		/// Only button 0 can read as held in this stub; any other button gives false, unlike Unity,
		/// which reports each mouse button.
		/// </summary>
		public static bool GetMouseButton(int b) { return b == 0 && button; }
	}

	public static class Application
	{
		// Stand-in addition: settable so a host can pretend another platform.
		public static RuntimePlatform platform { get; set; } = RuntimePlatform.Android;
		public static string loadedLevelName { get; internal set; } = "";
		public static bool isPlaying { get { return true; } }
		public static string srcValue { get; set; } = "";
		public static string absoluteURL { get; set; } = "";

		public static void LoadLevel(string name) { Engine.pendingLevel = name; }
		public static void OpenURL(string url) { Engine.OpenedURL = url; }
		public static void Quit() { Engine.Quit(); }
		public static bool CanStreamedLevelBeLoaded(string levelName) { return Engine.HasScene(levelName); }
		public static float GetStreamProgressForLevel(string levelName) { return Engine.HasScene(levelName) ? 1 : 0; }
	}

	public static class PlayerPrefs
	{
		/// <summary>
		/// Values live only in memory in this stub and are lost when the process ends, unlike
		/// Unity, which keeps them between runs.
		/// </summary>
		static readonly Dictionary<string, object> prefs = new Dictionary<string, object>();

		public static int GetInt(string key) { return GetInt(key, 0); }
		public static int GetInt(string key, int defaultValue) { object v; return prefs.TryGetValue(key, out v) && v is int i ? i : defaultValue; }
		public static void SetInt(string key, int value) { prefs[key] = value; }
		public static void DeleteAll() { prefs.Clear(); }
	}

	public static class Resources
	{
		public static Object Load(string path) { Object o; return Engine.resources.TryGetValue(path, out o) ? o : null; }
		public static Object Load(string path, Type systemTypeInstance) { Object o = Load(path); return systemTypeInstance.IsInstanceOfType(o) ? o : null; }
		public static void UnloadUnusedAssets() { }
	}

	// Lines are kept in Engine.Log and printed (to stderr) only when Engine.Verbose is set.
	public static class Debug
	{
		public static void Log(object message) { Write("", message); }
		public static void LogError(object message) { Write("Error: ", message); }
		public static void DrawRay(Vector3 start, Vector3 dir) { }
		public static void DrawRay(Vector3 start, Vector3 dir, Color color) { }
		public static void DrawLine(Vector3 start, Vector3 end) { }
		public static void DrawLine(Vector3 start, Vector3 end, Color color) { }

		static void Write(string kind, object message)
		{
			string line = kind + (message == null ? "Null" : message.ToString());
			List<string> log = Engine.Log;
			if (log.Count >= 2000) log.RemoveRange(0, 500);
			log.Add(line);
			if (Engine.Verbose) Console.Error.WriteLine(line);
		}
	}

	public static class Gizmos
	{
		public static Color color { get; set; }
		public static void DrawSphere(Vector3 center, float radius) { }
		public static void DrawLine(Vector3 from, Vector3 to) { }
	}
}
