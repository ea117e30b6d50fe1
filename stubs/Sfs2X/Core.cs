// Replacement for the SmartFoxServer 2X client API (Sfs2X), which can't be had here: events, log levels, errors and config.
using System;
using System.Collections;

namespace Sfs2X.Core
{
	public delegate void EventListenerDelegate(BaseEvent evt);

	public class BaseEvent
	{
		public BaseEvent(string type, Hashtable args) { Type = type; Params = args ?? new Hashtable(); }
		public string Type { get; private set; }
		public Hashtable Params { get; private set; }
		public override string ToString() { return "[" + Type + "]"; }
	}

	public class SFSEvent : BaseEvent
	{
		/// <summary>
		/// Only some event types are defined here. The SmartFox client API has others as well, such
		/// as ADMIN_MESSAGE and MODERATOR_MESSAGE.
		/// </summary>
		public const string CONNECTION = "connection", CONNECTION_LOST = "connectionLost", LOGIN = "login", LOGIN_ERROR = "loginError", LOGOUT = "logout",
			ROOM_JOIN = "roomJoin", ROOM_JOIN_ERROR = "roomJoinError", ROOM_ADD = "roomAdd", ROOM_REMOVE = "roomRemove", ROOM_CREATION_ERROR = "roomCreationError",
			ROOM_CAPACITY_CHANGE = "roomCapacityChange", PUBLIC_MESSAGE = "publicMessage", PRIVATE_MESSAGE = "privateMessage",
			USER_ENTER_ROOM = "userEnterRoom", USER_EXIT_ROOM = "userExitRoom", USER_COUNT_CHANGE = "userCountChange",
			USER_VARIABLES_UPDATE = "userVariablesUpdate", ROOM_VARIABLES_UPDATE = "roomVariablesUpdate", EXTENSION_RESPONSE = "extensionResponse";
		public SFSEvent(string type, Hashtable args) : base(type, args) { }
	}

	public class SFSBuddyEvent : BaseEvent
	{
		public const string BUDDY_LIST_INIT = "buddyListInit", BUDDY_ADD = "buddyAdd", BUDDY_REMOVE = "buddyRemove",
			BUDDY_ONLINE_STATE_UPDATE = "buddyOnlineStateChange", BUDDY_VARIABLES_UPDATE = "buddyVariablesUpdate", BUDDY_ERROR = "buddyError";
		public SFSBuddyEvent(string type, Hashtable args) : base(type, args) { }
	}
}

namespace Sfs2X.Logging
{
	public enum LogLevel { DEBUG = 100, INFO = 200, WARN = 300, ERROR = 400 }
}

namespace Sfs2X.Exceptions
{
	public class SFSValidationError : Exception
	{
		public SFSValidationError(string message) : base(message) { }
	}
}

namespace Sfs2X.Util
{
	public class ConfigData
	{
		public string Host = "127.0.0.1";
		public int Port = 9933;
		public string Zone;
	}
}
