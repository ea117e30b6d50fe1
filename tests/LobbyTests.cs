/*
 * Tests of the lobby scene: the profile, the open-games list, hosting, joining, public and private
 * chat, the player list with friends, the shop and leaving, keep-alive, and the join-room button.
 * The other players are Opponent connections that send plain SmartFox requests. Their rooms,
 * messages and disconnects therefore reach Alice's lobby through the server, the way another
 * client's would. Each test builds its own Game and checks Lobby fields or what the other
 * connections received, usually after a Game.Run.
 */
using System.Collections.Generic;
using System.Linq;
using Sfs2X.Core;
using Sfs2X.Entities;
using Sfs2X.Entities.Data;
using Sfs2X.Entities.Variables;
using Sfs2X.Requests;
using UnityEngine;
using Xunit;

public class LobbyTests
{
	// Another player's game room, made as his lobby would make it (pass/isGame for the rooms the list leaves out).
	static Opponent Open(Game game, string host, string room, int level, string group, int max, string pass = "", bool isGame = true)
	{
		Opponent o = game.Join(host);
		RoomSettings s = new RoomSettings(room) { MaxUsers = max, IsGame = isGame, Password = pass };
		// These are the variables the lobby reads from a room: the owner's user id, the level
		// index under "gametype", the group, and "qta". "qta" is half of the maximum users, so a
		// room of 4 gets 2.
		s.Variables.Add(new SFSRoomVariable("owner", o.Sfs.MySelf.Id));
		s.Variables.Add(new SFSRoomVariable("gametype", level));
		s.Variables.Add(new SFSRoomVariable("group", group));
		s.Variables.Add(new SFSRoomVariable("qta", max / 2));
		// The creator joins the room at once, so a new room lists as "1/max".
		o.Sfs.Send(new CreateRoomRequest(s, true, null));
		// Pumping handles the creation reply before returning, so the room exists when the next
		// Open or LogIn runs.
		o.Pump();
		return o;
	}

	static void Whisper(Opponent from, string to, string text)
	{
		SFSObject data = new SFSObject();
		data.PutUtfString("m", text);
		// The text goes in the params under "m". The recipient is looked up in the sender's user
		// manager.
		from.Sfs.Send(new PrivateMessageRequest("privChat", from.Sfs.UserManager.GetUserByName(to).Id, data));
	}

	static string Heard(Opponent o, string type)
	{
		BaseEvent e = o.Last(type, null);
		// Private messages carry their text under "m" and public ones under "l". The result is
		// null when nothing of that type was received.
		return e == null ? null : ((ISFSObject)e.Params["data"]).GetUtfString(type == SFSEvent.PRIVATE_MESSAGE ? "m" : "l");
	}

	// The listed players: friends (all users) or online friends green "+", offline friends grey "-".
	static string Listed()
	{
		List<string> names = new List<string>();
		foreach (Transform t in Game.Script<Lobby>().usersList.transform)
		{
			Color c = t.GetComponent<UILabel>().color;
			// Online friends end in "+" and offline friends in "-". A name without a mark is shown
			// in neither colour. The names are sorted so the result does not depend on list order.
			names.Add(t.name + (c == Color.green ? "+" : c == Color.grey ? "-" : ""));
		}
		names.Sort();
		return string.Join(" ", names);
	}

	static string Panels()
	{
		Lobby l = Game.Script<Lobby>();
		// Both panels are joined as "name,type,users,sprite|...". An empty panel reads
		// ",,,empty_scene".
		return l.leftMapName.text + "," + l.leftMapType.text + "," + l.leftCurrentUsers.text + "," + l.leftHolderSprite.spriteName + "|"
			+ l.rightMapName.text + "," + l.rightMapType.text + "," + l.rightCurrentUsers.text + "," + l.rightHolderSprite.spriteName;
	}

	[Fact]
	public void J2_ProfileShowsThePlayerAndSendsTheStatsOfTheEquippedItems()
	{
		using (Game game = new Game())
		{
			SmartFoxServer.Account alice = game.Server.Accounts["Alice"];
			// Alice's equipped items on the server. The profile labels below show the resulting
			// attack, defence, life, bunge, coins and xp numbers.
			alice.hat = 2; alice.body = 4; alice.glass = 7; alice.flag = 8;
			Opponent bob = game.Join("Bob");
			game.LogIn("Alice");
			Lobby lobby = Game.Script<Lobby>();
			Assert.Equal("Alice 2000 350 wooden_trident", lobby.myName.text + " " + lobby.myGold.text + " " + lobby.myXP.text + " " + lobby.myLevelIcon.spriteName);
			Assert.Equal("10 25 10 20 5 15", string.Join(" ", lobby.attackStats.text, lobby.defenceStats.text, lobby.lifeStats.text, lobby.bungeStats.text, lobby.coinsStats.text, lobby.xpStats.text));
			User seen = bob.Sfs.UserManager.GetUserByName("Alice");
			// The same stats are sent to other players as user variables. Attack 10, defence 25
			// and bunge 20 match the profile labels, and life and its maximum are both 110.
			Assert.Equal("110 110 10 25 20", string.Join(" ", new[] { "lifeStat", "lifeMax", "attackStat", "defenseStat", "bungeStat" }.Select(v => seen.GetVariable(v).GetIntValue())));
		}
	}

	[Fact]
	public void J3_OpenGamesAreListedTwoPerViewAndKeptCurrent()
	{
		using (Game game = new Game())
		{
			// Five rooms are opened, but only Alpha and Bravo are listed. Full has no place left,
			// Locked has a password, and Chat is not a game.
			Open(game, "Bob", "Alpha", 0, "FFA", 2);
			Open(game, "Carol", "Bravo", 1, "TD", 4);
			Open(game, "Dave", "Full", 2, "FFA", 2);
			game.Join("Eve").Join("Full");
			Open(game, "Fred", "Locked", 3, "FFA", 2, "secret");
			Open(game, "Gus", "Chat", 3, "FFA", 2, "", false);
			game.LogIn("Alice");
			// Two games are shown per view, one in each panel.
			Assert.Equal("Alpha,Free For All,1/2,zen_garden|Bravo,Team Deathmatch,1/4,space_shuttle", Panels());
			// RightRoom shifts the view by one game, leaving the right panel empty.
			Game.Do("Lobby.RightRoom");
			Assert.Equal("Bravo,Team Deathmatch,1/4,space_shuttle|,,,empty_scene", Panels());
			// With no game to its right, a second RightRoom keeps the view. JoinRight on the empty
			// panel leaves Alice in the lobby, as the last assertion shows.
			Game.Do("Lobby.RightRoom");
			Game.Do("Lobby.JoinRight");
			// A room created while Alice is in the lobby fills the empty panel. Level 6 shows as
			// dragons_lair, and the user count is matched by pattern.
			Open(game, "Hal", "Charlie", 6, "TD", 6);
			game.Run(0.1f);
			Assert.Matches(@"^Bravo,Team Deathmatch,1/4,space_shuttle\|Charlie,Team Deathmatch,\d/6,dragons_lair$", Panels());
			Game.Do("Lobby.LeftRoom");
			Game.Do("Lobby.LeftRoom");
			Assert.StartsWith("Alpha,", Panels());
			// Bob leaves Alpha, and it drops out of the list, so the first view starts with Bravo.
			game.Others[0].Sfs.Send(new LeaveRoomRequest());
			game.Run(0.1f);
			Assert.Matches(@"^Bravo,Team Deathmatch,1/4,space_shuttle\|Charlie,", Panels());
			Assert.Equal("lobby", Application.loadedLevelName);
		}
	}

	[Fact]
	public void J4_HostingCreatesTheRoomWithItsChoicesAndJoinsIt()
	{
		using (Game game = new Game())
		{
			Opponent bob = game.Join("Bob");
			game.LogIn("Alice");
			// The map arrows change the chosen map sprite. The map chosen here is stored as
			// "gametype" 1.
			Game.Do("Lobby.CRLeft");
			Game.Do("Lobby.CRLeft");
			Assert.Equal("robin_hood", Game.Script<Lobby>().chosenMap.spriteName);
			Game.Do("Lobby.CRRight");
			Assert.Equal("space_shuttle", Game.Script<Lobby>().chosenMap.spriteName);
			Game.Do("Lobby.td");
			Game.Do("Lobby._2v2");
			Game.Do("Lobby.newMapName Abc");
			game.Run(0.1f);
			Game.Do("Lobby.HostNow");
			game.Run(0.2f);
			// "Abc" is refused with the general message even though type and size are chosen, and
			// no room is created.
			Assert.Equal("Select all the parameters!", Game.Script<Lobby>().message.label.text);
			Assert.Null(bob.Sfs.RoomManager.GetRoomByName("Abc"));
			Game.Do("Lobby.newMapName Arena");
			game.Run(0.1f);
			Game.Do("Lobby.HostNow");
			game.Run(0.5f);
			Assert.Equal("gameroom", Application.loadedLevelName);
			Room arena = bob.Sfs.RoomManager.GetRoomByName("Arena");
			Assert.Equal(SmartFoxConnection.Connection.MySelf.Id, arena.GetVariable("owner").GetIntValue());
			// A 2v2 TD room gets "qta" 2 and 4 places. Alice is its only user, and she owns it.
			Assert.Equal("1 TD 2 4 1", string.Join(" ", arena.GetVariable("gametype").GetIntValue(), arena.GetVariable("group").GetStringValue(), arena.GetVariable("qta").GetIntValue(), arena.MaxUsers, arena.UserCount));
			// The host takes the first turn.
			Assert.True(StaticData.IsMyTurn);
		}
	}

	[Fact]
	public void HostingNeedsOneGameTypeAndOneSize()
	{
		using (Game game = new Game())
		{
			Opponent bob = game.Join("Bob");
			game.LogIn("Alice");
			Game.Do("Lobby.newMapName Arena");
			// Within each group only the last button clicked stays Pressed: td over ffa, and _3v3
			// over _1v1.
			Game.Do("Lobby.ffa");
			Game.Do("Lobby.td");
			Game.Do("Lobby._1v1");
			Game.Do("Lobby._3v3");
			Lobby lobby = Game.Script<Lobby>();
			Assert.Equal("Normal Pressed Normal Normal Pressed", string.Join(" ", lobby.ffa.state, lobby.td.state, lobby._1v1.state, lobby._2v2.state, lobby._3v3.state));
			// Clicking the pressed size again releases it. With no size chosen, hosting is
			// refused.
			Game.Do("Lobby._3v3");
			game.Run(0.1f);
			Game.Do("Lobby.HostNow");
			game.Run(0.2f);
			Assert.Equal("Select all the parameters!", lobby.message.label.text);
			Assert.Null(bob.Sfs.RoomManager.GetRoomByName("Arena"));
			Game.Do("Lobby.ffa");
			Game.Do("Lobby._3v3");
			Game.Do("Lobby.HostNow");
			game.Run(0.5f);
			Room arena = bob.Sfs.RoomManager.GetRoomByName("Arena");
			// FFA with 3v3 gives 6 places, and "gametype" stays at the default 0.
			Assert.Equal("FFA 6 0", arena.GetVariable("group").GetStringValue() + " " + arena.MaxUsers + " " + arena.GetVariable("gametype").GetIntValue());
		}
	}

	[Fact]
	public void J5_JoiningAListedGameOpensItsRoom()
	{
		using (Game game = new Game())
		{
			Opponent bob = Open(game, "Bob", "Alpha", 0, "FFA", 2);
			Opponent carol = Open(game, "Carol", "Bravo", 4, "TD", 4);
			game.LogIn("Alice");
			Game.Do("Lobby.JoinRight");
			game.Run(0.5f);
			Assert.Equal("gameroom", Application.loadedLevelName);
			// Joining from the right panel puts Alice into Bravo, and Carol sees her enter.
			Assert.Equal("Alice", ((User)carol.Last(SFSEvent.USER_ENTER_ROOM, null).Params["user"]).Name);
			Game.Do("RoomManager.QuitRoom");
			game.Run(0.5f);
			Assert.Equal("lobby", Application.loadedLevelName);
			Game.Do("Lobby.JoinLeft");
			game.Run(0.5f);
			Assert.Equal("gameroom", Application.loadedLevelName);
			Assert.Equal("Alpha", SmartFoxConnection.Connection.LastJoinedRoom.Name);
			Assert.Equal("Alice", ((User)bob.Last(SFSEvent.USER_ENTER_ROOM, null).Params["user"]).Name);
		}
	}

	[Fact]
	public void J6_LobbyChatSendsStrippedLinesAndShowsEveryonesLines()
	{
		using (Game game = new Game())
		{
			Opponent bob = game.Join("Bob");
			Opponent carol = game.Join("Carol");
			game.LogIn("Alice");
			// A line of only tags strips to nothing and is not sent.
			Game.Do("Lobby.chatInput [ff0000][-]");
			Game.Do("Lobby.OnSubmit");
			game.Run(0.1f);
			Assert.Null(bob.Last(SFSEvent.PUBLIC_MESSAGE, null));
			Game.Do("Lobby.chatInput [ff0000]Hello[-] all");
			Game.Do("Lobby.OnSubmit");
			game.Run(0.1f);
			Assert.Equal("Hello all", Heard(bob, SFSEvent.PUBLIC_MESSAGE));
			// The input is cleared after a line is sent.
			Assert.Equal("", Game.Script<Lobby>().chatInput.text);
			SFSObject line = new SFSObject();
			line.PutUtfString("l", "Hi");
			bob.Say("chat", line);
			// Only messages named "chat" reach the chat list; "other" is ignored.
			bob.Say("other", line);
			line.PutUtfString("l", "Yo");
			carol.Say("chat", line);
			game.Run(0.1f);
			// Lines are listed as "sender>text" in arrival order. Alice's own line is included
			// because the server sends it back to her too.
			Assert.Equal("Alice>Hello all\nBob>Hi\nCarol>Yo", Game.Script<Lobby>().chatList.textLabel.text);
		}
	}

	[Fact]
	public void J7_PlayerListShowsLobbyUsersOrFriendsAndFollowsThem()
	{
		using (Game game = new Game())
		{
			// Friends are kept in the account's buddies on the server. Carol is a friend who is
			// not online yet.
			game.Server.Accounts["Alice"].buddies.AddRange(new[] { "Bob", "Carol" });
			game.Join("Bob");
			Opponent dave = game.Join("Dave");
			game.LogIn("Alice");
			// In the all-users view, Bob is an online friend and Dave is not a friend.
			Assert.Equal("Bob+ Dave", Listed());
			Game.Do("Lobby.allFriends");
			game.Run(0.1f);
			// The friends view also lists friends who are offline, in grey.
			Assert.Equal("Bob+ Carol-", Listed());
			game.Join("Carol");
			game.Run(0.1f);
			Assert.Equal("Bob+ Carol+", Listed());
			Game.Do("Lobby.allUsers");
			game.Run(0.1f);
			Assert.Equal("Bob+ Carol+ Dave", Listed());
			// A user who disconnects disappears from the list.
			dave.Sfs.Disconnect();
			game.Run(0.1f);
			Assert.Equal("Bob+ Carol+", Listed());
		}
	}

	[Fact]
	public void J8_ANameOpensTheActionsToChatOrToAddAndRemoveAFriend()
	{
		using (Game game = new Game())
		{
			Opponent bob = game.Join("Bob");
			Opponent carol = game.Join("Carol");
			game.LogIn("Alice");
			Lobby lobby = Game.Script<Lobby>();
			Program.Click(GameObject.Find("Bob"));
			// The 1.1 s Run lets the action panel finish tweening open (factor 1), and ARFriend
			// then closes it (factor 0).
			game.Run(1.1f);
			Assert.Equal("Bob", lobby.currentUserClicked);
			Assert.Equal(1f, lobby.userActionPnl.tweenFactor);
			Game.Do("Lobby.ARFriend");
			game.Run(1.1f);
			Assert.Equal(0f, lobby.userActionPnl.tweenFactor);
			Assert.Equal("Bob added as friend", lobby.message.label.text);
			Assert.Equal(new[] { "Bob" }, game.Server.Accounts["Alice"].buddies);
			Assert.Equal("Bob+ Carol", Listed());
			Program.Click(GameObject.Find("Bob"));
			// ARFriend toggles: clicked again on a friend, it removes him from the account and the
			// list.
			Game.Do("Lobby.ARFriend");
			game.Run(0.1f);
			Assert.Equal("Bob removed as friend", lobby.message.label.text);
			Assert.Equal("Bob Carol", Listed());
			Program.Click(GameObject.Find("Carol"));
			// ChatNow starts a private chat with the clicked player only, so Bob receives nothing.
			Game.Do("Lobby.ChatNow");
			Game.Do("PrivateChatManager.privateChatInput Hi Carol");
			Game.Do("PrivateChatManager.OnPrivateSubmit");
			game.Run(0.1f);
			Assert.Equal("Hi Carol", Heard(carol, SFSEvent.PRIVATE_MESSAGE));
			Assert.Null(bob.Last(SFSEvent.PRIVATE_MESSAGE, null));
		}
	}

	[Fact]
	public void J9_PrivateChatWrapsLinesAnswersOthersWhenBusyAndEnds()
	{
		using (Game game = new Game())
		{
			Opponent bob = game.Join("Bob");
			Opponent carol = game.Join("Carol");
			game.LogIn("Alice");
			PrivateChatManager chat = Game.Script<PrivateChatManager>();
			// Lines are wrapped at 12, and this width includes the " Alice> " prefix on the first
			// line.
			chat.maxLineWidth = 12;
			List<BaseEvent> heard = new List<BaseEvent>();
			// An extra listener collects every private message that reaches Alice's connection,
			// including her own sent back by the server.
			SmartFoxConnection.Connection.AddEventListener(SFSEvent.PRIVATE_MESSAGE, heard.Add);
			Whisper(bob, "Alice", "Hello");
			game.Run(1.1f);
			// An incoming whisper opens the private chat panel.
			Assert.Equal(1f, chat.privateChatTween.tweenFactor);
			Game.Do("PrivateChatManager.privateChatInput Hi Bob, abcdefghijklmnopqrstuvw x");
			Game.Do("PrivateChatManager.OnPrivateSubmit");
			Whisper(carol, "Alice", "Psst");
			game.Run(0.1f);
			Assert.Equal("Hi Bob, abcdefghijklmnopqrstuvw x", Heard(bob, SFSEvent.PRIVATE_MESSAGE));
			// Worked wrap: " Alice> Hi" uses 10 of 12, so "Bob," starts a new line. The 23-letter
			// word is cut into "abcdefghijkl" (12) and "mnopqrstuvw" (11), and "x" goes on the
			// last line.
			Assert.Equal(" Bob> Hello\n Alice> Hi\nBob,\nabcdefghijkl\nmnopqrstuvw\nx", chat.privateChatList.textLabel.text);
			// While Alice is chatting with Bob, Carol's whisper is answered with the busy message
			// and is not shown.
			Assert.Equal(PrivateChatManager.BUSY_MESSAGE, Heard(carol, SFSEvent.PRIVATE_MESSAGE));
			// her own two lines (to Bob, the busy reply to Carol) come back from the server: not answered
			Assert.Equal(2, heard.FindAll(e => ((User)e.Params["sender"]).IsItMe).Count);
			Game.Do("PrivateChatManager.EndPrivateChat");
			// After the chat ends, busy mode is switched on. New whispers then get the busy reply
			// and are not shown.
			Game.Do("PrivateChatManager.busyModeToggle");
			Whisper(carol, "Alice", "Now?");
			// a busy reply is not answered with another
			Whisper(carol, "Alice", PrivateChatManager.BUSY_MESSAGE);
			game.Run(0.1f);
			Assert.Equal("", chat.privateChatList.textLabel.text);
			// Carol has received two busy replies from Alice: one for "Psst" and one for "Now?".
			// The busy message that Carol sends herself gets no reply.
			Assert.Equal(2, carol.Events.FindAll(e => e.Type == SFSEvent.PRIVATE_MESSAGE && ((User)e.Params["sender"]).Name == "Alice").Count);
			Game.Do("PrivateChatManager.busyModeToggle");
			// With busy mode off again, a whisper opens a new chat.
			Whisper(carol, "Alice", "Now!");
			game.Run(0.1f);
			Assert.Equal(" Carol> Now!", chat.privateChatList.textLabel.text);
		}
	}

	[Fact]
	public void PrivateChatStartsFromANameInTheGameRoom()
	{
		using (Game game = new Game())
		{
			Opponent bob = game.HostWithBob();
			bob.Ext("init", new SFSObject());
			game.Run(0.2f);
			// Clicking a name in a game-room slot selects that player, as in the lobby.
			Program.Click(GameObject.Find("/UI Root (2D)/Camera/Anchor/Avatar21/PlayerName"));
			Assert.Equal("Bob", Game.Script<RoomManager>().currentUserClicked);
			Game.Do("RoomManager.ChatNow");
			Game.Do("PrivateChatManager.privateChatInput Ready?");
			Game.Do("PrivateChatManager.OnPrivateSubmit");
			game.Run(0.1f);
			Assert.Equal("Ready?", Heard(bob, SFSEvent.PRIVATE_MESSAGE));
		}
	}

	[Fact]
	public void J10_ShopAndLeavingSaveThePlayersVariables()
	{
		using (Game game = new Game())
		{
			game.LogIn("Alice");
			// The variable is set only on the local user object; the Shop call is what writes it
			// to the account.
			SmartFoxConnection.Connection.MySelf.SetVariable(new SFSUserVariable("hat", 2));
			Game.Do("Lobby.Shop");
			// The account already holds the value before any Run, so it is saved when Shop is
			// called, before the shop scene loads.
			Assert.Equal(2, game.Server.Accounts["Alice"].hat);
			game.Run(0.5f);
			Assert.Equal("shop", Application.loadedLevelName);
			Game.Do("Shop.LeaveNow");
			game.Run(0.5f);
			Assert.Equal("lobby", Application.loadedLevelName);
			SmartFoxConnection.Connection.MySelf.SetVariable(new SFSUserVariable("glass", 6));
			// Leaving saves the variables in the same way and then quits the application.
			Game.Do("Lobby.LeaveNow");
			Assert.Equal(6, game.Server.Accounts["Alice"].glass);
			Assert.True(Engine.HasQuit);
		}
	}

	[Fact]
	public void KeepAliveHoldsTheConnectionAndALostOneLeadsToLogin()
	{
		using (Game game = new Game())
		{
			// The server's clock follows game time, so idle periods are measured in the 29 s that
			// Run simulates.
			game.Server.Clock = () => (long)(Time.time * 1000);
			Opponent bob = game.Join("Bob");
			game.LogIn("Alice");
			Assert.Equal("Bob", Listed());
			game.Run(29);
			// Connections idle for more than 20000 ms are dropped. Bob is dropped and Alice is
			// not, so her game must have sent something within the last 20 s.
			game.Server.DropIdle(20000);
			game.Run(0.1f);
			Assert.NotNull(bob.Last(SFSEvent.CONNECTION_LOST, null));
			Assert.True(SmartFoxConnection.Connection.IsConnected);
			Assert.Equal("", Listed());
			// When the server drops Alice herself, the game goes back to the login scene, and she
			// can log in again.
			game.Server.Drop("Alice");
			game.Run(0.2f);
			Assert.Equal("login", Application.loadedLevelName);
			game.LogIn("Alice");
		}
	}

	[Fact]
	public void J41_AJoinRoomButtonShowsItsRoomAndJoinsIt()
	{
		using (Game game = new Game())
		{
			Open(game, "Bob", "Alpha", 0, "FFA", 2);
			Opponent carol = Open(game, "Carol", "Bravo", 1, "TD", 6);
			game.LogIn("Alice");
			List<JoinRoomBtn> buttons = new List<JoinRoomBtn>();
			foreach (string name in new[] { "Alpha", "Bravo" })
			{
				// Each button is built by hand with the three labels it fills from its room.
				JoinRoomBtn b = new GameObject("Join" + name).AddComponent<JoinRoomBtn>();
				b.room = SmartFoxConnection.Connection.RoomManager.GetRoomByName(name);
				b.cIn = new GameObject("cIn").AddComponent<UILabel>();
				b.cMax = new GameObject("cMax").AddComponent<UILabel>();
				b.rName = new GameObject("rName").AddComponent<UILabel>();
				buttons.Add(b);
			}
			game.Run(0.1f);
			// Each button shows the room's user count over its maximum, and the room's name.
			Assert.Equal("1/2 Alpha 1/6 Bravo", string.Join(" ", buttons.Select(b => b.cIn.text + b.cMax.text + " " + b.rName.text)));
			buttons[1].JoinGame();
			game.Run(0.5f);
			Assert.Equal("gameroom", Application.loadedLevelName);
			Assert.Equal("Alice", ((User)carol.Last(SFSEvent.USER_ENTER_ROOM, null).Params["user"]).Name);
		}
	}
}
