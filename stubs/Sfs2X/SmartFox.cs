// Replacement for the SmartFoxServer 2X client API (Sfs2X), which can't be had here: the client connection, with its own view of rooms, users and buddies, updated only by the events it processes.
using System;
using System.Collections;
using System.Collections.Generic;
using System.Runtime.ExceptionServices;
using Sfs2X.Core;
using Sfs2X.Entities;
using Sfs2X.Entities.Managers;
using Sfs2X.Entities.Variables;
using Sfs2X.Logging;
using Sfs2X.Requests;
using Sfs2X.Util;

namespace Sfs2X
{
	public class SmartFox
	{
		readonly Dictionary<string, List<EventListenerDelegate>> listeners = new Dictionary<string, List<EventListenerDelegate>>();
		readonly Dictionary<LogLevel, List<EventListenerDelegate>> logListeners = new Dictionary<LogLevel, List<EventListenerDelegate>>();
		readonly List<Msg> queue = new List<Msg>();
		readonly List<Room> joined = new List<Room>();
		Link link;

		public SmartFox() : this(false) { }
		/// <summary>
		/// The debug flag is ignored in this stub; in the real client it turns on debug logging.
		/// </summary>
		public SmartFox(bool debug)
		{
			RoomManager = new SFSRoomManager();
			UserManager = new SFSUserManager();
			BuddyManager = new SFSBuddyManager();
		}

		internal ConfigData Config { get; private set; }
		public bool IsConnected { get { Link l = link; return l != null && l.Open; } }
		public User MySelf { get; private set; }
		public Room LastJoinedRoom { get { return joined.Count == 0 ? null : joined[joined.Count - 1]; } }
		public SFSRoomManager RoomManager { get; private set; }
		public SFSUserManager UserManager { get; private set; }
		public SFSBuddyManager BuddyManager { get; private set; }

		public void Connect(ConfigData config) { Config = config; Connect(config.Host, config.Port); }
		public void Connect(string host, int port)
		{
			if (IsConnected) return;
			// No socket is opened here. The connection succeeds only when a Server in this same
			// process listens at the same host and port after Link.Key normalizes them, and the
			// CONNECTION event is queued at once instead of after a network handshake as in the
			// real client.
			IPort p = Link.Find(Link.Key(host, port));
			if (p == null) { Enqueue(new Msg(SFSEvent.CONNECTION, "success", false, "errorMessage", "No server listening at " + host + ":" + port)); return; }
			link = new Link(this, p);
			Enqueue(new Msg(SFSEvent.CONNECTION, "success", true));
			p.Attach(link);
		}

		public void Disconnect()
		{
			Link l = link;
			if (l == null || !l.Open) return;
			l.Port.Detach(l);
			l.Open = false;
		}

		public void Send(IRequest request)
		{
			BaseRequest r = request as BaseRequest;
			if (r == null) throw new ArgumentException("Unknown request");
			Msg m = r.Make(this);
			Link l = link;
			if (l != null && l.Open) l.Port.Request(l, m);
		}

		public void AddEventListener(string eventType, EventListenerDelegate listener)
		{
			List<EventListenerDelegate> ls;
			if (!listeners.TryGetValue(eventType, out ls)) listeners[eventType] = ls = new List<EventListenerDelegate>();
			ls.Add(listener);
		}
		public void RemoveAllEventListeners() { listeners.Clear(); }
		/// <summary>
		/// Log listeners are only stored in this stub, and nothing here ever calls them; the real
		/// client's logger invokes them for messages of that level.
		/// </summary>
		public void AddLogListener(LogLevel level, EventListenerDelegate listener)
		{
			List<EventListenerDelegate> ls;
			if (!logListeners.TryGetValue(level, out ls)) logListeners[level] = ls = new List<EventListenerDelegate>();
			ls.Add(listener);
		}
		public void RemoveLogListener(LogLevel level, EventListenerDelegate listener)
		{
			List<EventListenerDelegate> ls;
			if (logListeners.TryGetValue(level, out ls)) ls.Remove(listener);
		}

		internal void Enqueue(Msg m) { lock (queue) queue.Add(m); }

		// Dispatches the events queued before this call; each is applied to the view, then given to the listeners of that moment
		public void ProcessEvents()
		{
			Msg[] batch;
			lock (queue) { batch = queue.ToArray(); queue.Clear(); }
			ExceptionDispatchInfo failure = null;
			foreach (Msg m in batch)
			{
				BaseEvent e = Apply(m);
				List<EventListenerDelegate> ls;
				if (!listeners.TryGetValue(e.Type, out ls)) continue;
				foreach (EventListenerDelegate d in ls.ToArray())
				{
					try { d(e); }
					catch (Exception ex) { if (failure == null) failure = ExceptionDispatchInfo.Capture(ex); }
				}
			}
			if (failure != null) failure.Throw();
		}

		BaseEvent Apply(Msg m)
		{
			Hashtable p = new Hashtable();
			foreach (DictionaryEntry e in m.P)
				if (!(e.Value is WRoom || e.Value is WUser || e.Value is WBuddy || (e.Value is ICollection && !(e.Value is ArrayList)))) p[e.Key] = Wire.Copy(e.Value);
			WRoom wr = m["room"] as WRoom;
			string uk = m.P.ContainsKey("sender") ? "sender" : "user";
			WUser wu = m[uk] as WUser;
			Room r = null;
			User u = null;
			switch (m.Type)
			{
				case SFSEvent.CONNECTION_LOST:
					MySelf = null; joined.Clear(); RoomManager.rooms.Clear(); UserManager.users.Clear(); BuddyManager.buddies.Clear();
					break;
				case SFSEvent.LOGIN:
					MySelf = u = new User(wu.Id, wu.Name, true);
					UserManager.users[u.Id] = u;
					foreach (UserVariable v in wu.Vars) u.vars.Set(Wire.Copy(v));
					foreach (WRoom w in (List<WRoom>)m["rooms"]) RoomOf(w, true);
					break;
				case SFSEvent.ROOM_ADD:
					r = RoomOf(wr, true);
					break;
				case SFSEvent.ROOM_REMOVE:
					r = RoomOf(wr, false);
					RoomManager.rooms.Remove(r); joined.Remove(r); r.joined = false; r.users.Clear();
					Prune();
					break;
				case SFSEvent.ROOM_JOIN:
					r = RoomOf(wr, true);
					r.users.Clear();
					foreach (WUser w in wr.Users) r.users.Add(UserOf(w, true));
					r.joined = true; joined.Remove(r); joined.Add(r);
					break;
				case SFSEvent.USER_ENTER_ROOM:
					r = RoomOf(wr, false); u = UserOf(wu, true);
					if (!r.users.Contains(u)) r.users.Add(u);
					break;
				case SFSEvent.USER_EXIT_ROOM:
					r = RoomOf(wr, false); u = UserOf(wu, false);
					r.users.Remove(u);
					if (u == MySelf) { r.joined = false; r.count = r.users.Count; r.users.Clear(); joined.Remove(r); }
					Prune();
					break;
				case SFSEvent.USER_COUNT_CHANGE:
					r = RoomOf(wr, false); r.count = (int)m["uCount"];
					break;
				case SFSEvent.USER_VARIABLES_UPDATE:
					u = UserOf(wu, false); u.vars.Apply(wu.Vars, (ArrayList)p["changedVars"]);
					break;
				case SFSEvent.ROOM_VARIABLES_UPDATE:
					r = RoomOf(wr, false); r.vars.Apply((List<RoomVariable>)m["vars"], (ArrayList)p["changedVars"]);
					break;
				case SFSEvent.PUBLIC_MESSAGE: case SFSEvent.PRIVATE_MESSAGE: case SFSEvent.EXTENSION_RESPONSE:
					r = RoomOf(wr, false); u = wu == null ? null : UserOf(wu, false);
					break;
				case SFSBuddyEvent.BUDDY_LIST_INIT:
					BuddyManager.buddies.Clear();
					foreach (WBuddy w in (List<WBuddy>)m["buddyList"]) BuddyOf(w);
					p["buddyList"] = BuddyManager.BuddyList;
					break;
				case SFSBuddyEvent.BUDDY_ADD: case SFSBuddyEvent.BUDDY_ONLINE_STATE_UPDATE:
					p["buddy"] = BuddyOf((WBuddy)m["buddy"]);
					break;
				case SFSBuddyEvent.BUDDY_REMOVE:
					Buddy b = BuddyOf((WBuddy)m["buddy"]);
					BuddyManager.buddies.Remove(b); p["buddy"] = b;
					break;
			}
			if (r != null) p["room"] = r;
			if (u != null) p[uk] = u;
			return m.Type.StartsWith("buddy") ? (BaseEvent)new SFSBuddyEvent(m.Type, p) : new SFSEvent(m.Type, p);
		}

		Room RoomOf(WRoom w, bool refresh)
		{
			if (w == null) return null;
			Room r = RoomManager.GetRoomById(w.Id);
			if (r == null) { r = new Room(w.Id); RoomManager.rooms.Add(r); refresh = true; }
			if (refresh) r.Fill(w);
			return r;
		}

		// One object per user in this view; a known user's variables are refreshed from room data, except mine (only my variable updates change them)
		User UserOf(WUser w, bool refresh)
		{
			User u = UserManager.GetUserById(w.Id);
			if (u == null) { u = new User(w.Id, w.Name, false); UserManager.users[u.Id] = u; refresh = true; }
			if (refresh && u != MySelf) { u.vars.Clear(); foreach (UserVariable v in w.Vars) u.vars.Set(Wire.Copy(v)); }
			return u;
		}

		Buddy BuddyOf(WBuddy w)
		{
			Buddy b = BuddyManager.GetBuddyByName(w.Name);
			if (b == null) BuddyManager.buddies.Add(b = new Buddy(w.Name));
			b.Id = w.Online ? w.Id : -1; b.IsOnline = w.Online;
			return b;
		}

		// Forgets the users this connection no longer shares a room with
		void Prune()
		{
			foreach (User u in new List<User>(UserManager.users.Values))
				if (u != MySelf && !joined.Exists(r => r.users.Contains(u))) UserManager.users.Remove(u.Id);
		}
	}
}
