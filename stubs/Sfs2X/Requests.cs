// Replacement for the SmartFoxServer 2X client API (Sfs2X), which can't be had here: the requests a client sends, validated and turned into wire data.
using System.Collections.Generic;
using Sfs2X.Core;
using Sfs2X.Entities;
using Sfs2X.Entities.Data;
using Sfs2X.Entities.Variables;
using Sfs2X.Exceptions;

namespace Sfs2X.Requests
{
	public interface IRequest { }

	public abstract class BaseRequest : IRequest
	{
		internal abstract Msg Make(SmartFox sfs);
		internal static void Check(bool ok, string error) { if (!ok) throw new SFSValidationError(error); }
		internal static int RoomId(SmartFox sfs, Room room) { Room r = room ?? sfs.LastJoinedRoom; return r == null ? -1 : r.Id; }
		internal static object Data(ISFSObject o) { return Wire.Copy(o ?? new SFSObject()); }
	}

	public class LoginRequest : BaseRequest
	{
		readonly string user, pass, zone;
		public LoginRequest(string userName) : this(userName, null, null) { }
		public LoginRequest(string userName, string password) : this(userName, password, null) { }
		public LoginRequest(string userName, string password, string zoneName) { user = userName; pass = password; zone = zoneName; }
		internal override Msg Make(SmartFox sfs)
		{
			string z = zone ?? (sfs.Config == null ? null : sfs.Config.Zone);
			Check(!string.IsNullOrEmpty(user), "LoginRequest: missing user name");
			return new Msg("login", "name", user, "pass", pass, "zone", z);
		}
	}

	public class ExtensionRequest : BaseRequest
	{
		readonly string cmd; readonly ISFSObject pars; readonly Room room;
		public ExtensionRequest(string extCmd, ISFSObject parameters) : this(extCmd, parameters, null, false) { }
		public ExtensionRequest(string extCmd, ISFSObject parameters, Room room) : this(extCmd, parameters, room, false) { }
		/// <summary>
		/// useUDP is ignored and the request always goes out the same way, while Sfs2X sends it
		/// over UDP when the flag is set and UDP has been initialized.
		/// </summary>
		public ExtensionRequest(string extCmd, ISFSObject parameters, Room room, bool useUDP) { cmd = extCmd; pars = parameters; this.room = room; }
		internal override Msg Make(SmartFox sfs)
		{
			Check(!string.IsNullOrEmpty(cmd), "ExtensionRequest: missing extension command");
			return new Msg("ext", "cmd", cmd, "params", Data(pars), "room", room == null ? -1 : room.Id);
		}
	}

	public class JoinRoomRequest : BaseRequest
	{
		readonly object id; readonly string pass; readonly int? leave;
		public JoinRoomRequest(object id) : this(id, null, null) { }
		public JoinRoomRequest(object id, string pass) : this(id, pass, null) { }
		public JoinRoomRequest(object id, string pass, int? roomIdToLeave) { this.id = id; this.pass = pass; leave = roomIdToLeave; }
		internal override Msg Make(SmartFox sfs)
		{
			Check(id is int || (id is string && (string)id != ""), "JoinRoomRequest: invalid Room id or name");
			return new Msg("join", "room", id, "pass", pass, "leave", leave ?? RoomId(sfs, null));
		}
	}

	public class LeaveRoomRequest : BaseRequest
	{
		readonly Room room;
		public LeaveRoomRequest() : this(null) { }
		public LeaveRoomRequest(Room room) { this.room = room; }
		internal override Msg Make(SmartFox sfs) { return new Msg("leave", "room", RoomId(sfs, room)); }
	}

	public class PublicMessageRequest : BaseRequest
	{
		readonly string message; readonly ISFSObject pars; readonly Room room;
		public PublicMessageRequest(string message) : this(message, null, null) { }
		public PublicMessageRequest(string message, ISFSObject parameters) : this(message, parameters, null) { }
		public PublicMessageRequest(string message, ISFSObject parameters, Room targetRoom) { this.message = message; pars = parameters; room = targetRoom; }
		internal override Msg Make(SmartFox sfs)
		{
			Check(!string.IsNullOrEmpty(message), "PublicMessageRequest: the message is empty");
			return new Msg("pub", "message", message, "data", Data(pars), "room", RoomId(sfs, room));
		}
	}

	public class PrivateMessageRequest : BaseRequest
	{
		readonly string message; readonly int to; readonly ISFSObject pars;
		public PrivateMessageRequest(string message, int recipientId) : this(message, recipientId, null) { }
		public PrivateMessageRequest(string message, int recipientId, ISFSObject parameters) { this.message = message; to = recipientId; pars = parameters; }
		internal override Msg Make(SmartFox sfs)
		{
			Check(!string.IsNullOrEmpty(message), "PrivateMessageRequest: the message is empty");
			return new Msg("priv", "message", message, "to", to, "data", Data(pars));
		}
	}

	public class SetUserVariablesRequest : BaseRequest
	{
		readonly List<UserVariable> vars;
		public SetUserVariablesRequest(List<UserVariable> userVariables) { vars = userVariables; }
		internal override Msg Make(SmartFox sfs)
		{
			// An empty list passes this check, whereas Sfs2X refuses a request that sets no
			// variables.
			Check(vars != null && !vars.Contains(null), "SetUserVariablesRequest: no variables");
			return new Msg("uvars", "vars", Wire.Copy(vars));
		}
	}

	public class SetRoomVariablesRequest : BaseRequest
	{
		readonly List<RoomVariable> vars; readonly Room room;
		public SetRoomVariablesRequest(List<RoomVariable> roomVariables) : this(roomVariables, null) { }
		public SetRoomVariablesRequest(List<RoomVariable> roomVariables, Room room) { vars = roomVariables; this.room = room; }
		internal override Msg Make(SmartFox sfs)
		{
			// As above, an empty list passes here, unlike Sfs2X.
			Check(vars != null && !vars.Contains(null), "SetRoomVariablesRequest: no variables");
			return new Msg("rvars", "vars", Wire.Copy(vars), "room", RoomId(sfs, room));
		}
	}

	public class RoomEvents
	{
		public bool AllowUserCountChange, AllowUserEnter, AllowUserExit, AllowUserVariablesUpdate;
	}

	public class RoomPermissions
	{
		public bool AllowResizing, AllowPublicMessages;
	}

	public class RoomExtension
	{
		public RoomExtension(string id, string className) { Id = id; ClassName = className; }
		public string Id { get; private set; }
		public string ClassName { get; private set; }
	}

	public class RoomSettings
	{
		public RoomSettings(string name) { Name = name; }
		public string Name;
		public string GroupId = "default";
		public string Password = "";
		public bool IsGame;
		public int MaxUsers = 10, MaxSpectators, MaxVariables = 5;
		public List<RoomVariable> Variables = new List<RoomVariable>();
		public RoomEvents Events = new RoomEvents();
		public RoomPermissions Permissions = new RoomPermissions();
		public RoomExtension Extension;
	}

	public class CreateRoomRequest : BaseRequest
	{
		readonly RoomSettings s; readonly bool autoJoin; readonly Room leave;
		public CreateRoomRequest(RoomSettings settings) : this(settings, false, null) { }
		public CreateRoomRequest(RoomSettings settings, bool autoJoin, Room roomToLeave) { s = settings; this.autoJoin = autoJoin; leave = roomToLeave; }
		internal override Msg Make(SmartFox sfs)
		{
			Check(s != null && !string.IsNullOrEmpty(s.Name), "CreateRoomRequest: missing room name");
			Check(s.MaxUsers > 0 && s.MaxSpectators >= 0, "CreateRoomRequest: invalid MaxUsers / MaxSpectators");
			List<RoomVariable> vars = s.Variables == null ? new List<RoomVariable>() : Wire.Copy(s.Variables);
			return new Msg("create", "name", s.Name, "group", string.IsNullOrEmpty(s.GroupId) ? "default" : s.GroupId, "pass", s.Password,
				"isGame", s.IsGame, "max", s.MaxUsers, "maxSpect", s.MaxSpectators, "vars", vars, "autoJoin", autoJoin, "leave", RoomId(sfs, leave));
		}
	}

	public class InitBuddyListRequest : BaseRequest
	{
		internal override Msg Make(SmartFox sfs) { return new Msg("binit"); }
	}

	public class AddBuddyRequest : BaseRequest
	{
		readonly string name;
		public AddBuddyRequest(string buddyName) { name = buddyName; }
		internal override Msg Make(SmartFox sfs) { Check(!string.IsNullOrEmpty(name), "AddBuddyRequest: missing buddy name"); return new Msg("badd", "name", name); }
	}

	public class RemoveBuddyRequest : BaseRequest
	{
		readonly string name;
		public RemoveBuddyRequest(string buddyName) { name = buddyName; }
		internal override Msg Make(SmartFox sfs) { Check(!string.IsNullOrEmpty(name), "RemoveBuddyRequest: missing buddy name"); return new Msg("bremove", "name", name); }
	}
}
