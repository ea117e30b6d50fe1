// Replacement for the SmartFoxServer 2X client API (Sfs2X), which can't be had here: users, rooms, buddies, variables and one connection's managers of them.
using System;
using System.Collections;
using System.Collections.Generic;
using Sfs2X.Core;
using Sfs2X.Entities.Data;
using Sfs2X.Entities.Variables;

namespace Sfs2X.Entities.Variables
{
	public enum VariableType { NULL, BOOL, INT, DOUBLE, STRING, OBJECT, ARRAY }

	public interface UserVariable
	{
		string Name { get; }
		VariableType Type { get; }
		object Value { get; }
		int GetIntValue();
		bool GetBoolValue();
		double GetDoubleValue();
		string GetStringValue();
		bool IsNull();
	}

	public interface RoomVariable : UserVariable { }

	public class SFSUserVariable : UserVariable
	{
		public SFSUserVariable(string name, object value) : this(name, value, -1) { }
		public SFSUserVariable(string name, object value, int type)
		{
			if (string.IsNullOrEmpty(name)) throw new ArgumentException("Variable name is missing");
			Name = name;
			Value = value;
			Type = type >= 0 ? (VariableType)type : Infer(value);
		}
		public string Name { get; private set; }
		public VariableType Type { get; private set; }
		public object Value { get; private set; }
		public int GetIntValue() { return Convert.ToInt32(Value); }
		public bool GetBoolValue() { return Convert.ToBoolean(Value); }
		public double GetDoubleValue() { return Convert.ToDouble(Value); }
		public string GetStringValue() { return Value == null ? null : Value.ToString(); }
		public bool IsNull() { return Type == VariableType.NULL || Value == null; }
		public override string ToString() { return "[Var: " + Name + ", type: " + Type + ", value: " + Value + "]"; }

		static VariableType Infer(object v)
		{
			if (v == null) return VariableType.NULL;
			if (v is bool) return VariableType.BOOL;
			if (v is int || v is short || v is byte || v is long) return VariableType.INT;
			if (v is double || v is float || v is decimal) return VariableType.DOUBLE;
			if (v is string) return VariableType.STRING;
			if (v is ISFSObject) return VariableType.OBJECT;
			if (v is ISFSArray) return VariableType.ARRAY;
			throw new ArgumentException("Unsupported variable type: " + v.GetType().Name);
		}
	}

	/// <summary>
	/// This room variable has no IsPrivate or IsPersistent flags, which the SmartFox
	/// SFSRoomVariable has.
	/// </summary>
	public class SFSRoomVariable : SFSUserVariable, RoomVariable
	{
		public SFSRoomVariable(string name, object value) : base(name, value) { }
		public SFSRoomVariable(string name, object value, int type) : base(name, value, type) { }
	}

	// Variables by name, in order of creation; a null variable removes its name (client views and server alike)
	internal sealed class VarBag<T> where T : class, UserVariable
	{
		readonly List<T> list = new List<T>();
		internal T Get(string name) { return list.Find(v => v.Name == name); }
		internal void Set(T v)
		{
			int i = list.FindIndex(x => x.Name == v.Name);
			if (v.IsNull()) { if (i >= 0) list.RemoveAt(i); }
			else if (i >= 0) list[i] = v;
			else list.Add(v);
		}
		internal void Remove(string name) { list.RemoveAll(v => v.Name == name); }
		internal List<T> All() { return new List<T>(list); }
		internal void Clear() { list.Clear(); }
		// Applies the named variables of a server snapshot: present → set (copied), absent → removed
		internal void Apply(List<T> snapshot, IEnumerable names)
		{
			foreach (string n in names)
			{
				T v = snapshot.Find(x => x.Name == n);
				if (v == null) Remove(n); else Set(Wire.Copy(v));
			}
		}
	}
}

namespace Sfs2X.Entities
{
	/// <summary>
	/// Only id, name, IsItMe and variables are kept here. The SmartFox User also has members such
	/// as PlayerId, IsPlayer, IsSpectator and PrivilegeId.
	/// </summary>
	public class User
	{
		internal readonly VarBag<UserVariable> vars = new VarBag<UserVariable>();
		internal User(int id, string name, bool me) { Id = id; Name = name; IsItMe = me; }
		public int Id { get; private set; }
		public string Name { get; private set; }
		public bool IsItMe { get; private set; }
		public UserVariable GetVariable(string name) { return vars.Get(name); }
		public List<UserVariable> GetVariables() { return vars.All(); }
		public void SetVariable(UserVariable v) { vars.Set(v); }
		public override string ToString() { return "[User: " + Name + ", Id: " + Id + "]"; }
	}

	/// <summary>
	/// This room has no SpectatorCount, IsManaged, Properties or ContainsUser, which the SmartFox
	/// Room has.
	/// </summary>
	public class Room
	{
		internal readonly List<User> users = new List<User>();
		internal readonly VarBag<RoomVariable> vars = new VarBag<RoomVariable>();
		internal int count;
		internal bool joined;
		internal Room(int id) { Id = id; }
		public int Id { get; private set; }
		public string Name { get; private set; }
		public string GroupId { get; private set; }
		public bool IsGame { get; private set; }
		public bool IsHidden { get; private set; }
		public bool IsPasswordProtected { get; private set; }
		public int MaxUsers { get; private set; }
		public int MaxSpectators { get; private set; }
		public int UserCount { get { return joined ? users.Count : count; } }
		public List<User> UserList { get { return new List<User>(users); } }
		public User GetUserById(int id) { return users.Find(u => u.Id == id); }
		public User GetUserByName(string name) { return users.Find(u => u.Name == name); }
		public RoomVariable GetVariable(string name) { return vars.Get(name); }
		public List<RoomVariable> GetVariables() { return vars.All(); }
		public void SetVariable(RoomVariable v) { vars.Set(v); }
		public override string ToString() { return "[Room: " + Name + ", Id: " + Id + ", GroupId: " + GroupId + "]"; }

		internal void Fill(WRoom w)
		{
			Name = w.Name; GroupId = w.Group; IsGame = w.IsGame; IsHidden = w.IsHidden; IsPasswordProtected = w.IsPwd;
			MaxUsers = w.MaxUsers; MaxSpectators = w.MaxSpect; count = w.Count;
			vars.Clear();
			foreach (RoomVariable v in w.Vars) vars.Set(Wire.Copy(v));
		}
	}

	/// <summary>
	/// Only name, id and online state are kept here. The SmartFox Buddy also has members such as
	/// IsBlocked, NickName and buddy variables.
	/// </summary>
	public class Buddy
	{
		internal Buddy(string name) { Name = name; Id = -1; }
		public int Id { get; internal set; }
		public string Name { get; private set; }
		public bool IsOnline { get; internal set; }
		public override string ToString() { return "[Buddy: " + Name + ", online: " + IsOnline + "]"; }
	}
}

namespace Sfs2X.Entities.Managers
{
	public class SFSRoomManager
	{
		internal readonly List<Room> rooms = new List<Room>();
		public Room GetRoomByName(string name) { return rooms.Find(r => r.Name == name); }
		public Room GetRoomById(int id) { return rooms.Find(r => r.Id == id); }
		public List<Room> GetRoomList() { return new List<Room>(rooms); }
	}

	public class SFSUserManager
	{
		internal readonly Dictionary<int, User> users = new Dictionary<int, User>();
		public User GetUserById(int id) { User u; users.TryGetValue(id, out u); return u; }
		public User GetUserByName(string name) { foreach (User u in users.Values) if (u.Name == name) return u; return null; }
	}

	public class SFSBuddyManager
	{
		internal readonly List<Buddy> buddies = new List<Buddy>();
		public List<Buddy> BuddyList { get { return new List<Buddy>(buddies); } }
		public bool ContainsBuddy(string name) { return GetBuddyByName(name) != null; }
		public Buddy GetBuddyByName(string name) { return buddies.Find(b => b.Name == name); }
	}
}
