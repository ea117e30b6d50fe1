// Stand-in for SmartFoxServer 2X and the game's server extension (a game's server, not rebuilt): zone "Bionauts", its lobby and game rooms, buddies, and the extension commands the game sends, all in-process.
using System;
using System.Collections;
using System.Collections.Generic;
using System.Linq;
using Sfs2X.Core;
using Sfs2X.Entities.Data;
using Sfs2X.Entities.Variables;

namespace SmartFoxServer
{
	public class Account
	{
		public int money, xp, body, head, flag, glass, hat, weapon, ship;
		public Dictionary<int, int> items = new Dictionary<int, int>();
		public List<string> buddies = new List<string>();
	}

	public class Server : IPort
	{
		const string Zone = "Bionauts";
		static readonly string[] AccountVars = { "money", "xp", "body", "head", "flag", "glass", "hat", "weapon", "ship" };

		sealed class SUser
		{
			internal int Id; internal string Name; internal Link Link; internal Account Acc; internal long Seen;
			internal readonly VarBag<UserVariable> Vars = new VarBag<UserVariable>();
			internal readonly List<SRoom> Rooms = new List<SRoom>();
		}

		sealed class SRoom
		{
			internal int Id, MaxUsers, MaxSpect; internal string Name, Group, Pass; internal bool IsGame;
			internal readonly VarBag<RoomVariable> Vars = new VarBag<RoomVariable>();
			internal readonly List<SUser> Users = new List<SUser>();
			internal readonly HashSet<SUser> Ready = new HashSet<SUser>();
			internal readonly Dictionary<SUser, int> Spawn = new Dictionary<SUser, int>();
		}

		readonly object gate = new object();
		readonly string key;
		readonly Dictionary<Link, SUser> links = new Dictionary<Link, SUser>();   // null: connected, not logged in
		readonly List<SRoom> rooms = new List<SRoom>();
		int nextUser = 1, nextRoom = 1;

		public Dictionary<string, Account> Accounts = new Dictionary<string, Account>();
		public SFSArray Items = new SFSArray();
		public SFSArray Levels = new SFSArray();
		public SFSObject Scoring = new SFSObject();
		public Func<long> Clock = () => DateTimeOffset.UtcNow.ToUnixTimeMilliseconds();

		public Server(string host, int port)
		{
			key = Link.Key(host, port);
			rooms.Add(new SRoom { Id = 0, Name = Zone, Group = "default", MaxUsers = 10000 });
		}

		/// <summary>
		/// Start only registers this object in the process-wide table that Link keeps, and no
		/// network port is opened, so only SmartFox clients in this same process can reach it.
		/// </summary>
		public void Start() { if (!Link.Listen(key, this)) throw new InvalidOperationException("Another server listens at " + key); }

		public void Stop()
		{
			lock (gate)
			{
				Link.Unlisten(key, this);
				foreach (Link l in links.Keys.ToList()) Close(l, "unknown");
				rooms.RemoveAll(r => r.Id != 0);
			}
		}

		public void Drop(string userName)
		{
			lock (gate) { SUser u = Find(userName); if (u != null) Close(u.Link, "idle"); }
		}

		// The zone's user max idle time, as the server's timer applies it: drops who sent no request for longer
		public void DropIdle(long maxIdleMs)
		{
			lock (gate) foreach (SUser u in Online.ToList()) if (Clock() - u.Seen > maxIdleMs) Close(u.Link, "idle");
		}

		void IPort.Attach(Link l) { lock (gate) links[l] = null; }
		void IPort.Detach(Link l) { lock (gate) if (links.ContainsKey(l)) Close(l, "manual"); }

		void IPort.Request(Link l, Msg m)
		{
			lock (gate)
			{
				SUser u;
				if (!links.TryGetValue(l, out u)) return;
				if (m.Type == "login") { Login(l, u, (string)m["name"], (string)m["zone"]); return; }
				if (u == null) return;
				u.Seen = Clock();
				SRoom r = m["room"] is int ? rooms.Find(x => x.Id == (int)m["room"]) : null;
				switch (m.Type)
				{
					case "join": Join(u, m["room"], (string)m["pass"], (int)m["leave"]); break;
					case "leave": if (r != null && r.Users.Contains(u)) Leave(u, r, true); break;
					case "create": Create(u, m); break;
					case "pub":
						if (r != null && r.Users.Contains(u)) To(r.Users, new Msg(SFSEvent.PUBLIC_MESSAGE, "message", m["message"], "sender", W(u), "data", m["data"], "room", Sum(r)));
						break;
					case "priv":
						SUser to = Online.FirstOrDefault(x => x.Id == (int)m["to"]);
						// the sender gets it back too
						if (to != null) To(new[] { to, u }.Distinct(), new Msg(SFSEvent.PRIVATE_MESSAGE, "message", m["message"], "sender", W(u), "data", m["data"]));
						break;
					case "uvars":
						List<string> names = new List<string>();
						foreach (UserVariable v in (List<UserVariable>)m["vars"]) if (v.Name != "sp") { u.Vars.Set(v); names.Add(v.Name); }   // "sp" belongs to the extension
						if (names.Count > 0) VarUpdate(u, names.ToArray());
						break;
					case "rvars":
						if (r == null || !r.Users.Contains(u)) break;
						List<RoomVariable> rv = (List<RoomVariable>)m["vars"];
						rv.ForEach(r.Vars.Set);
						To(r.Users, new Msg(SFSEvent.ROOM_VARIABLES_UPDATE, "room", Sum(r), "vars", r.Vars.All(), "changedVars", new ArrayList(rv.ConvertAll(v => v.Name))));
						break;
					case "binit": To(u, new Msg(SFSBuddyEvent.BUDDY_LIST_INIT, "buddyList", u.Acc.buddies.ConvertAll(WB))); break;
					case "badd": case "bremove": Buddy(u, m.Type == "badd", (string)m["name"]); break;
					case "ext": Ext(u, (string)m["cmd"], (SFSObject)m["params"], r); break;
				}
			}
		}

		IEnumerable<SUser> Online { get { return links.Values.Where(x => x != null); } }
		SUser Find(string name) { return Online.FirstOrDefault(x => x.Name == name); }
		static void To(SUser u, Msg m) { u.Link.Push(m); }
		static void To(IEnumerable<SUser> us, Msg m) { foreach (SUser u in us.ToList()) u.Link.Push(m); }
		static WUser W(SUser u) { return new WUser { Id = u.Id, Name = u.Name, Vars = u.Vars.All() }; }
		WBuddy WB(string name) { SUser on = Find(name); return new WBuddy { Name = name, Id = on == null ? -1 : on.Id, Online = on != null }; }
		static WRoom Sum(SRoom r)
		{
			return new WRoom { Id = r.Id, Name = r.Name, Group = r.Group, IsGame = r.IsGame, IsPwd = !string.IsNullOrEmpty(r.Pass),
				MaxUsers = r.MaxUsers, MaxSpect = r.MaxSpect, Count = r.Users.Count, Vars = r.Vars.All() };
		}

		void Close(Link l, string reason)
		{
			SUser u = links[l];
			links.Remove(l);
			if (u != null)
			{
				foreach (SRoom r in u.Rooms.ToList()) Leave(u, r, false);
				BuddyState(u);
			}
			l.Open = false;
			l.Push(new Msg(SFSEvent.CONNECTION_LOST, "reason", reason));
		}

		void Login(Link l, SUser me, string name, string zone)
		{
			string err = me != null ? "Already logged in" : string.IsNullOrWhiteSpace(name) ? "Empty user name" : zone != Zone ? "Zone not found: " + zone
				: Find(name) != null ? "User already logged in: " + name : null;
			// Error events from this stub carry only errorMessage; the real server's LOGIN_ERROR,
			// ROOM_JOIN_ERROR, ROOM_CREATION_ERROR and BUDDY_ERROR also carry an errorCode.
			if (err != null) { l.Push(new Msg(SFSEvent.LOGIN_ERROR, "errorMessage", err)); return; }
			Account a;
			if (!Accounts.TryGetValue(name, out a)) Accounts[name] = a = new Account();
			SUser u = new SUser { Id = nextUser++, Name = name, Link = l, Acc = a, Seen = Clock() };
			foreach (string k in AccountVars) u.Vars.Set(new SFSUserVariable(k, (int)typeof(Account).GetField(k).GetValue(a)));
			links[l] = u;
			To(u, new Msg(SFSEvent.LOGIN, "user", W(u), "zone", Zone, "data", new SFSObject(), "rooms", rooms.ConvertAll(Sum)));
			BuddyState(u);
		}

		void BuddyState(SUser u)
		{
			foreach (SUser x in Online) if (x != u && x.Acc.buddies.Contains(u.Name)) To(x, new Msg(SFSBuddyEvent.BUDDY_ONLINE_STATE_UPDATE, "buddy", WB(u.Name)));
		}

		void Buddy(SUser u, bool add, string name)
		{
			List<string> bs = u.Acc.buddies;
			string err = add ? (name == u.Name || !Accounts.ContainsKey(name) ? "Unknown user: " + name : bs.Contains(name) ? "Already a buddy: " + name : null)
				: (!bs.Contains(name) ? "Not a buddy: " + name : null);
			if (err != null) { To(u, new Msg(SFSBuddyEvent.BUDDY_ERROR, "errorMessage", err)); return; }
			if (add) bs.Add(name); else bs.Remove(name);
			To(u, new Msg(add ? SFSBuddyEvent.BUDDY_ADD : SFSBuddyEvent.BUDDY_REMOVE, "buddy", WB(name)));
		}

		// USER_VARIABLES_UPDATE to the user and to everyone sharing a room with him
		void VarUpdate(SUser u, params string[] names)
		{
			Msg m = new Msg(SFSEvent.USER_VARIABLES_UPDATE, "user", W(u), "changedVars", new ArrayList(names));
			To(new[] { u }.Concat(u.Rooms.SelectMany(r => r.Users)).Distinct(), m);
		}

		void Create(SUser u, Msg m)
		{
			string name = (string)m["name"];
			int max = (int)m["max"];
			string err = string.IsNullOrWhiteSpace(name) || max < 1 ? "Invalid room settings" : rooms.Exists(x => x.Name == name) ? "A room named " + name + " already exists" : null;
			if (err != null) { To(u, new Msg(SFSEvent.ROOM_CREATION_ERROR, "errorMessage", err)); return; }
			SRoom r = new SRoom { Id = nextRoom++, Name = name, Group = (string)m["group"], Pass = (string)m["pass"], IsGame = (bool)m["isGame"], MaxUsers = max, MaxSpect = (int)m["maxSpect"] };
			((List<RoomVariable>)m["vars"]).ForEach(r.Vars.Set);
			rooms.Add(r);
			// Room group subscriptions are not modelled. ROOM_ADD here, and USER_COUNT_CHANGE in
			// Join and Leave, go to every logged-in user. The real server sends them only to users
			// subscribed to the room's group.
			To(Online, new Msg(SFSEvent.ROOM_ADD, "room", Sum(r)));
			if ((bool)m["autoJoin"]) Join(u, r.Id, r.Pass, (int)m["leave"]);
		}

		/// <summary>
		/// Spectators are not modelled: every join counts against MaxUsers, and MaxSpect is only
		/// reported in room data. The real server also lets users join game rooms as spectators.
		/// </summary>
		void Join(SUser u, object idOrName, string pass, int leave)
		{
			SRoom r = rooms.Find(x => idOrName is int ? x.Id == (int)idOrName : x.Name == (string)idOrName);
			string err = r == null ? "Room not found: " + idOrName : r.Users.Contains(u) ? "Already joined in " + r.Name
				: r.Users.Count >= r.MaxUsers ? "Room " + r.Name + " is full" : !string.IsNullOrEmpty(r.Pass) && pass != r.Pass ? "Wrong password for " + r.Name : null;
			if (err != null) { To(u, new Msg(SFSEvent.ROOM_JOIN_ERROR, "errorMessage", err)); return; }
			SRoom old = u.Rooms.Find(x => x.Id == leave);
			if (old != null) Leave(u, old, true);
			List<SUser> others = r.Users.ToList();
			r.Users.Add(u);
			u.Rooms.Add(r);
			WRoom full = Sum(r);
			full.Users = r.Users.ConvertAll(W);
			To(u, new Msg(SFSEvent.ROOM_JOIN, "room", full));
			To(others, new Msg(SFSEvent.USER_ENTER_ROOM, "room", Sum(r), "user", W(u)));
			To(Online, new Msg(SFSEvent.USER_COUNT_CHANGE, "room", Sum(r), "uCount", r.Users.Count));
		}

		// tell: the leaver is still connected (he gets his exit too)
		void Leave(SUser u, SRoom r, bool tell)
		{
			List<SUser> before = r.Users.ToList();
			r.Users.Remove(u);
			u.Rooms.Remove(r);
			r.Ready.Remove(u);
			bool hadSp = r.Spawn.Remove(u);
			To(before.Where(x => tell || x != u), new Msg(SFSEvent.USER_EXIT_ROOM, "room", Sum(r), "user", W(u)));
			To(Online, new Msg(SFSEvent.USER_COUNT_CHANGE, "room", Sum(r), "uCount", r.Users.Count));
			if (r.IsGame && r.Users.Count == 0) { rooms.Remove(r); To(Online, new Msg(SFSEvent.ROOM_REMOVE, "room", Sum(r))); }
			if (hadSp && tell) { u.Vars.Remove("sp"); VarUpdate(u, "sp"); }
		}

		static void Reply(IEnumerable<SUser> us, string cmd, SFSObject data, SRoom r)
		{
			To(us, new Msg(SFSEvent.EXTENSION_RESPONSE, "cmd", cmd, "params", Wire.Copy(data), "room", r == null ? null : Sum(r)));
		}

		static SFSObject Data(SFSArray a) { SFSObject o = new SFSObject(); o.PutSFSArray("data", a); return o; }
		static SFSObject Obj(string k, object v)
		{
			SFSObject o = new SFSObject();
			if (v is long) o.PutLong(k, (long)v); else if (v is int) o.PutInt(k, (int)v); else o.PutUtfString(k, (string)v);
			return o;
		}

		static int FreeSpawn(SRoom g, int first) { for (int i = first; i < first + 3; i++) if (!g.Spawn.ContainsValue(i)) return i; return -1; }
		void SetSpawn(SUser u, SRoom g, int sp) { g.Spawn[u] = sp; u.Vars.Set(new SFSUserVariable("sp", sp)); VarUpdate(u, "sp"); }

		// The game's extension: replies go to the sender unless said otherwise
		void Ext(SUser u, string cmd, SFSObject p, SRoom r)
		{
			SUser[] me = { u };
			SRoom g = r != null && r.Users.Contains(u) ? r : u.Rooms.LastOrDefault(x => x.IsGame);
			bool inGame = g != null && g.IsGame;
			switch (cmd)
			{
				case "getItems":
					SFSArray mine = new SFSArray();
					foreach (KeyValuePair<int, int> e in u.Acc.items) { SFSObject o = Obj("id", e.Key); o.PutInt("qta", e.Value); mine.AddSFSObject(o); }
					Reply(me, "allItems", Data(Items), r);
					Reply(me, "levels", Data(Levels), r);
					Reply(me, "myItems", Data(mine), r);
					break;
				case "getStatics": Reply(me, "statics", Scoring, r); break;
				case "ItemAdded":
					int id = p.GetInt("id"), q;
					u.Acc.items.TryGetValue(id, out q);
					u.Acc.items[id] = q + 1;
					Reply(me, "ItemAdded", Obj("id", id), r);
					break;
				case "money":
					u.Acc.money = p.GetInt("value");
					u.Vars.Set(new SFSUserVariable("money", u.Acc.money));
					VarUpdate(u, "money");
					break;
				case "UpdateVars":
					foreach (string k in AccountVars) if (p.ContainsKey(k)) typeof(Account).GetField(k).SetValue(u.Acc, p.GetInt(k));
					break;
				case "init":
					if (!inGame || g.Spawn.ContainsKey(u)) break;
					int t1 = g.Spawn.Values.Count(s => s < 3), t2 = g.Spawn.Count - t1;
					int sp = FreeSpawn(g, t1 <= t2 ? 0 : 3);
					if (sp < 0) sp = FreeSpawn(g, t1 <= t2 ? 3 : 0);
					if (sp >= 0) SetSpawn(u, g, sp);
					break;
				case "switch":
					int cur;
					if (!inGame || !g.Spawn.TryGetValue(u, out cur)) break;
					int to = FreeSpawn(g, cur < 3 ? 3 : 0);
					if (to >= 0) SetSpawn(u, g, to);
					break;
				case "ready":
					if (g == null) break;
					g.Ready.Add(u);
					if (g.Users.Count == g.MaxUsers && g.Users.All(g.Ready.Contains)) { g.Ready.Clear(); Reply(g.Users, "go", new SFSObject(), g); }
					break;
				case "next":
					if (g == null) break;
					int i = g.Users.IndexOf(u), n = g.Users.Count;
					string turn = u.Name;
					for (int k = 1; k < n; k++)
					{
						SUser x = g.Users[(i + k) % n];
						UserVariable life = x.Vars.Get("lifeStat");
						if (life == null || life.GetIntValue() > 0) { turn = x.Name; break; }
					}
					Reply(g.Users, "sturn", Obj("turn", turn), g);
					break;
				case "getTime": Reply(me, "time", Obj("t", Clock()), r); break;
				case "instantWin": Reply(me, "youWin", new SFSObject(), r); break;
			}
		}
	}
}
