// Replacement for the SmartFoxServer 2X client API (Sfs2X), which can't be had here: the in-process "socket" between clients and the server stand-in (internal).
using System.Collections;
using System.Collections.Generic;
using Sfs2X.Entities.Data;
using Sfs2X.Entities.Variables;

namespace Sfs2X.Core
{
	// A request (client → server) or an event (server → client), as plain data
	internal sealed class Msg
	{
		internal readonly string Type;
		internal readonly Hashtable P = new Hashtable();
		internal Msg(string type, params object[] kv) { Type = type; for (int i = 0; i + 1 < kv.Length; i += 2) P[kv[i]] = kv[i + 1]; }
		internal object this[string key] { get { return P[key]; } }
	}

	internal interface IPort
	{
		void Attach(Link link);
		void Request(Link link, Msg m);
		void Detach(Link link);
	}

	// One client connection; the server pushes events into the owner's queue
	internal sealed class Link
	{
		static readonly Dictionary<string, IPort> ports = new Dictionary<string, IPort>();
		internal readonly SmartFox Owner;
		internal readonly IPort Port;
		internal volatile bool Open = true;
		internal Link(SmartFox owner, IPort port) { Owner = owner; Port = port; }
		internal void Push(Msg m) { Owner.Enqueue(m); }

		internal static string Key(string host, int port)
		{
			string h = (host ?? "").Trim().ToLowerInvariant();
			return (h == "localhost" ? "127.0.0.1" : h) + ":" + port;
		}
		internal static bool Listen(string key, IPort p) { lock (ports) { IPort q; if (ports.TryGetValue(key, out q) && q != p) return false; ports[key] = p; return true; } }
		internal static void Unlisten(string key, IPort p) { lock (ports) { IPort q; if (ports.TryGetValue(key, out q) && q == p) ports.Remove(key); } }
		internal static IPort Find(string key) { lock (ports) { IPort q; ports.TryGetValue(key, out q); return q; } }
	}

	internal sealed class WUser { internal int Id; internal string Name; internal List<UserVariable> Vars; }
	internal sealed class WBuddy { internal int Id; internal string Name; internal bool Online; }
	internal sealed class WRoom
	{
		internal int Id, MaxUsers, MaxSpect, Count;
		internal string Name, Group;
		internal bool IsGame, IsHidden, IsPwd;
		internal List<RoomVariable> Vars;
		internal List<WUser> Users;
	}

	internal static class Wire
	{
		// Deep copy of what travels: objects and arrays are never shared between connections
		internal static object Copy(object v)
		{
			if (v is SFSObject) return ((SFSObject)v).Clone();
			if (v is SFSArray) return ((SFSArray)v).Clone();
			if (v is ArrayList) return new ArrayList((ArrayList)v);
			return v;
		}
		internal static T Copy<T>(T v) where T : UserVariable
		{
			UserVariable c = v is RoomVariable ? new SFSRoomVariable(v.Name, Copy(v.Value), (int)v.Type) : new SFSUserVariable(v.Name, Copy(v.Value), (int)v.Type);
			return (T)c;
		}
		internal static List<T> Copy<T>(List<T> vs) where T : UserVariable { return vs.ConvertAll(v => Copy(v)); }
	}
}
