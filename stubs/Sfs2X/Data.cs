// Replacement for the SmartFoxServer 2X client API (Sfs2X), which can't be had here: SFSObject / SFSArray, the data containers sent to and from the server.
using System;
using System.Collections.Generic;
using Sfs2X.Core;

namespace Sfs2X.Entities.Data
{
	/// <summary>
	/// This interface has only some of ISFSObject's members. The SmartFox API also has byte, short
	/// and array accessors, such as PutIntArray and GetIntArray, plus IsNull and RemoveElement.
	/// </summary>
	public interface ISFSObject
	{
		void PutInt(string key, int value);
		void PutLong(string key, long value);
		void PutFloat(string key, float value);
		void PutDouble(string key, double value);
		void PutBool(string key, bool value);
		void PutUtfString(string key, string value);
		void PutSFSObject(string key, ISFSObject value);
		void PutSFSArray(string key, ISFSArray value);
		int GetInt(string key);
		long GetLong(string key);
		float GetFloat(string key);
		double GetDouble(string key);
		bool GetBool(string key);
		string GetUtfString(string key);
		ISFSObject GetSFSObject(string key);
		ISFSArray GetSFSArray(string key);
		bool ContainsKey(string key);
		string[] GetKeys();
		int Size();
	}

	/// <summary>
	/// Only int, string and object elements can be added or read here. The SmartFox ISFSArray also
	/// has adders and getters for other types, such as AddBool and AddDouble.
	/// </summary>
	public interface ISFSArray
	{
		int Count { get; }
		int Size();
		void AddSFSObject(ISFSObject value);
		void AddInt(int value);
		void AddUtfString(string value);
		ISFSObject GetSFSObject(int index);
		int GetInt(int index);
		string GetUtfString(int index);
	}

	public class SFSObject : ISFSObject
	{
		readonly Dictionary<string, object> data = new Dictionary<string, object>();
		public static SFSObject NewInstance() { return new SFSObject(); }

		public void PutInt(string key, int value) { data[key] = value; }
		public void PutLong(string key, long value) { data[key] = value; }
		public void PutFloat(string key, float value) { data[key] = value; }
		public void PutDouble(string key, double value) { data[key] = value; }
		public void PutBool(string key, bool value) { data[key] = value; }
		public void PutUtfString(string key, string value) { data[key] = value; }
		public void PutSFSObject(string key, ISFSObject value) { data[key] = value; }
		public void PutSFSArray(string key, ISFSArray value) { data[key] = value; }

		object Get(string key) { object v; data.TryGetValue(key, out v); return v; }
		public int GetInt(string key) { return Convert.ToInt32(Get(key)); }
		public long GetLong(string key) { return Convert.ToInt64(Get(key)); }
		public float GetFloat(string key) { return Convert.ToSingle(Get(key)); }
		public double GetDouble(string key) { return Convert.ToDouble(Get(key)); }
		public bool GetBool(string key) { return Convert.ToBoolean(Get(key)); }
		public string GetUtfString(string key) { object v = Get(key); return v == null ? null : v.ToString(); }
		public ISFSObject GetSFSObject(string key) { return Get(key) as ISFSObject; }
		public ISFSArray GetSFSArray(string key) { return Get(key) as ISFSArray; }
		public bool ContainsKey(string key) { return data.ContainsKey(key); }
		public string[] GetKeys() { return new List<string>(data.Keys).ToArray(); }
		public int Size() { return data.Count; }

		internal SFSObject Clone() { SFSObject o = new SFSObject(); foreach (KeyValuePair<string, object> e in data) o.data[e.Key] = Wire.Copy(e.Value); return o; }
		public override string ToString() { List<string> s = new List<string>(); foreach (KeyValuePair<string, object> e in data) s.Add(e.Key + ":" + e.Value); return "{" + string.Join(", ", s) + "}"; }
	}

	public class SFSArray : ISFSArray
	{
		readonly List<object> items = new List<object>();
		public static SFSArray NewInstance() { return new SFSArray(); }
		public int Count { get { return items.Count; } }
		public int Size() { return items.Count; }
		public void AddSFSObject(ISFSObject value) { items.Add(value); }
		public void AddInt(int value) { items.Add(value); }
		public void AddUtfString(string value) { items.Add(value); }
		public ISFSObject GetSFSObject(int index) { return items[index] as ISFSObject; }
		public int GetInt(int index) { return Convert.ToInt32(items[index]); }
		public string GetUtfString(int index) { object v = items[index]; return v == null ? null : v.ToString(); }

		internal SFSArray Clone() { SFSArray a = new SFSArray(); foreach (object v in items) a.items.Add(Wire.Copy(v)); return a; }
		public override string ToString() { return "[" + string.Join(", ", items) + "]"; }
	}
}
