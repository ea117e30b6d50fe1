// Another player's game, as the host and the tests drive it: a second connection to the server
// that does what that player's lobby and game room would send, and keeps every event it gets.
using System.Collections.Generic;
using Sfs2X;
using Sfs2X.Core;
using Sfs2X.Entities;
using Sfs2X.Entities.Data;
using Sfs2X.Entities.Variables;
using Sfs2X.Requests;

public class Opponent
{
	public readonly SmartFox Sfs = new SmartFox();
	public readonly List<BaseEvent> Events = new List<BaseEvent>();

	public Opponent(string name)
	{
		foreach (string type in new string[] { SFSEvent.CONNECTION, SFSEvent.CONNECTION_LOST, SFSEvent.LOGIN, SFSEvent.LOGIN_ERROR, SFSEvent.ROOM_JOIN, SFSEvent.ROOM_JOIN_ERROR, SFSEvent.ROOM_ADD, SFSEvent.ROOM_REMOVE, SFSEvent.PUBLIC_MESSAGE, SFSEvent.PRIVATE_MESSAGE, SFSEvent.USER_ENTER_ROOM, SFSEvent.USER_EXIT_ROOM, SFSEvent.USER_VARIABLES_UPDATE, SFSEvent.ROOM_VARIABLES_UPDATE, SFSEvent.EXTENSION_RESPONSE, SFSBuddyEvent.BUDDY_ADD, SFSBuddyEvent.BUDDY_REMOVE })
			Sfs.AddEventListener(type, Events.Add);
		Sfs.Connect(SampleData.Host, SampleData.Port);
		Pump();
		Sfs.Send(new LoginRequest(name, string.Empty, "Bionauts"));
		Sfs.Send(new JoinRoomRequest(0));
		Pump();
		// what the lobby sets up from the equipped items (none) and the scoring
		SetVariables(new SFSUserVariable("lifeStat", 100), new SFSUserVariable("lifeMax", 100), new SFSUserVariable("attackStat", 0), new SFSUserVariable("defenseStat", 0), new SFSUserVariable("bungeStat", 0));
	}

	public void Pump()
	{
		Sfs.ProcessEvents();
	}

	public void Join(string roomName)
	{
		Sfs.Send(new JoinRoomRequest(roomName));
		Pump();
	}

	// What that player's lobby sends to host a game (HostNow), with the wind that its game room sets as the owner.
	public void Host(string roomName, string group, int qta)
	{
		RoomSettings settings = new RoomSettings(roomName);
		settings.GroupId = "Bionauts";
		settings.IsGame = true;
		settings.MaxUsers = qta * 2;
		settings.Variables.Add(new SFSRoomVariable("owner", Sfs.MySelf.Id));
		settings.Variables.Add(new SFSRoomVariable("gametype", 0));
		settings.Variables.Add(new SFSRoomVariable("group", group));
		settings.Variables.Add(new SFSRoomVariable("qta", qta));
		settings.Variables.Add(new SFSRoomVariable("windX", 1.0));
		settings.Variables.Add(new SFSRoomVariable("windY", 0.0));
		settings.Variables.Add(new SFSRoomVariable("windFactor", 0.5));
		Sfs.Send(new CreateRoomRequest(settings, true, Sfs.LastJoinedRoom));
		Pump();
	}

	// The game room's QuitRoom.
	public void Leave()
	{
		Sfs.Send(new LeaveRoomRequest(Sfs.LastJoinedRoom));
		Pump();
	}

	// What the game room does when entered, then the ready button.
	public void Ready()
	{
		Ext("init", new SFSObject());
		SetVariables(new SFSUserVariable("ready", true));
		Ext("ready", new SFSObject());
	}

	public void Ext(string cmd, ISFSObject data)
	{
		Sfs.Send(new ExtensionRequest(cmd, data, Sfs.LastJoinedRoom));
		Pump();
	}

	public void Say(string message, ISFSObject data)
	{
		Sfs.Send(new PublicMessageRequest(message, data, Sfs.LastJoinedRoom));
		Pump();
	}

	public void SetVariables(params UserVariable[] variables)
	{
		foreach (UserVariable variable in variables)
			Sfs.MySelf.SetVariable(variable);
		Sfs.Send(new SetUserVariablesRequest(Sfs.MySelf.GetVariables()));
		Pump();
	}

	// The last event of that type (and extension command) received, or null.
	public BaseEvent Last(string type, string cmd)
	{
		for (int i = Events.Count - 1; i >= 0; i--)
		{
			if (Events[i].Type == type && (cmd == null || (string)Events[i].Params["cmd"] == cmd || (string)Events[i].Params["message"] == cmd))
				return Events[i];
		}
		return null;
	}
}
