/*
 * Tests of the game-room scene. Each test builds a fresh Game, acts as the local player Alice
 * through named script calls with Game.Do, and acts as the other players through Opponent
 * connections. It then advances time with Game.Run and reads either RoomManager's labels and
 * sprites or what another connection has received through the server. A change Alice sends reaches
 * the others only after a Run, so most remote checks follow one. Slot names such as "11" or "21"
 * are read by hierarchy path. After SwitchTeam the first digit changes from 1 to 2, so a player in
 * team 2 shows in the "2x" slots.
 */
using System.Collections.Generic;
using Sfs2X.Core;
using Sfs2X.Entities;
using Sfs2X.Entities.Data;
using Sfs2X.Entities.Variables;
using Sfs2X.Requests;
using SmartFoxServer;
using UnityEngine;
using Xunit;

public class GameRoomTests
{
	/// <summary>
	/// Looked up again on every access, so it always returns the RoomManager of the scene that is
	/// live now, not one left over from an earlier scene load.
	/// </summary>
	static RoomManager Room { get { return Game.Script<RoomManager>(); } }

	/// <summary>
	/// GameObject.Find returns null when the slot or the part does not exist; J11 relies on this to
	/// check that an empty slot has no "Sprite (x)".
	/// </summary>
	static GameObject Slot(string slot, string part)
	{
		return GameObject.Find("/UI Root (2D)/Camera/Anchor/Avatar" + slot + "/" + part);
	}

	static string Shown(string slot)
	{
		// If the slot is missing, GetComponent is called on null, so the test fails with an
		// exception instead of a failed assertion.
		return Slot(slot, "PlayerName").GetComponent<UILabel>().text;
	}

	static string[] Shown(params UILabel[] labels)
	{
		// The texts come back in argument order, so one Assert.Equal can check several labels at
		// once.
		return System.Array.ConvertAll(labels, l => l.text);
	}

	static string[] Sprites(params UISprite[] sprites)
	{
		return System.Array.ConvertAll(sprites, s => s.spriteName);
	}

	static UserVariable Seen(Opponent other, string name, string variable)
	{
		// Reads the variable as the other player's client holds it. A value found here has reached
		// him through the server, which is not the same as Alice's local copy.
		return other.Sfs.UserManager.GetUserByName(name).GetVariable(variable);
	}

	static SFSObject Data(string key, int value)
	{
		// A one-integer payload for public messages such as "levelChange", which carries the new
		// level under "level".
		SFSObject data = new SFSObject();
		data.PutInt(key, value);
		return data;
	}

	// Bob hosts a 1v1 "Den" (and is placed), Alice logs in and joins it from the lobby list.
	static Opponent JoinBobsRoom(Game game)
	{
		game.LogIn("Alice");
		Opponent bob = game.Join("Bob");
		bob.Host("Den", "FFA", 1);
		// A joined player stays "Waiting" until his game sends "init"; J11 shows Bob and Carol
		// filling their slots only after their own init.
		bob.Ext("init", new SFSObject());
		game.Run(0.2f);
		// Den is the only open game in the list, so it is shown in the left lobby panel.
		Game.Do("Lobby.JoinLeft");
		game.Run(0.3f);
		Assert.Equal("gameroom", Application.loadedLevelName);
		return bob;
	}

	[Fact]
	public void J11_TheRoomShowsEachPlayerInATeamSlotWithNameAndLevelAndTheGameSettings()
	{
		using (Game game = new Game())
		{
			// Carol's 1000 xp gives her the silver level icon asserted below, while the default
			// accounts show wooden icons.
			game.Server.Accounts["Carol"] = new Account { xp = 1000 };
			game.Host("Alice", "Arena", "td", "_2v2");
			Opponent bob = game.Join("Bob"), carol = game.Join("Carol");
			bob.Join("Arena");
			carol.Join("Arena");
			bob.Ext("init", new SFSObject());
			game.Run(0.2f);
			// Carol has joined but has not sent init, so her slot still reads "Waiting".
			Assert.Equal(new[] { "Alice", "Waiting", "Bob", "Waiting" }, new[] { Shown("11"), Shown("12"), Shown("21"), Shown("22") });
			carol.Ext("init", new SFSObject());
			game.Run(0.2f);
			Assert.Equal(new[] { "Alice", "Carol", "Bob", "Waiting" }, new[] { Shown("11"), Shown("12"), Shown("21"), Shown("22") });
			// The icon objects of all four slots are kept. The fourth slot is unused, and it is
			// hidden by alpha 0 rather than removed.
			UISprite[] icons = System.Array.ConvertAll(new[] { "11", "12", "21", "22" }, s => Slot(s, "Icon/PlayerLevel").GetComponent<UISprite>());
			Assert.Equal(new[] { "wooden_trident", "silver_trident_blue_gem", "wooden_staff" }, Sprites(icons[0], icons[1], icons[2]));
			Assert.Equal(new[] { 1f, 0f }, new[] { icons[2].alpha, icons[3].alpha });
			// The empty slot's avatar is moved to the UIHidden layer, not destroyed.
			Assert.Equal(new[] { LayerMask.NameToLayer("UILayer"), LayerMask.NameToLayer("UIHidden") }, new[] { Slot("21", "player/GUIPlayer").layer, Slot("22", "player/GUIPlayer").layer });
			// Team 2 avatars have a negative x scale, so they are mirrored to face team 1.
			Assert.True(Slot("21", "player/GUIPlayer").transform.localScale.x < 0 && Slot("11", "player/GUIPlayer").transform.localScale.x > 0);
			Assert.Null(Slot("22", "Sprite (x)"));
			// The labels come from the room's settings: "td" gives "Team Deathmatch", "_2v2" gives
			// "2 Vs 2", and the default level gives "Zen Garden".
			Assert.Equal(new[] { "Zen Garden", "Team Deathmatch", "2 Vs 2", "Arena" }, Shown(Room.roomLevelName, Room.roomGameType, Room.roomUsersQta, Room.gameRoomName));
			Assert.Equal("zen_garden", Room.roomImage.spriteName);
		}
	}

	[Fact]
	public void J12_TheShipArrowsCycleTheSevenShipsAndTellTheOthers()
	{
		using (Game game = new Game())
		{
			Opponent bob = game.HostWithBob();
			// Left from the first ship wraps to the last of the seven, so Bob sees ship 6. Right
			// then wraps back to 0, "PegLeg".
			Game.Do("RoomManager.OnShipLeft");
			game.Run(0.1f);
			Assert.Equal("Seabuscuit", Room.shipNameLbl.text);
			// Each ship brings its own atlas; Seabuscuit uses sea0.
			Assert.Same(Room.sea0, Room.shipHolder.atlas);
			Assert.Equal(6, Seen(bob, "Alice", "ship").GetIntValue());
			Game.Do("RoomManager.OnShipRight");
			// There is no Run before this check because the name and weapon holders change locally
			// at once. Only the value Bob sees needs a Run.
			Assert.Equal("PegLeg", Room.shipNameLbl.text);
			Assert.True(Room.gunSprite.enabled && Room.gunHolder.enabled && !Room.rocketsHolder.enabled);
			// From 0 (PegLeg), three steps right reach 3 (Leap), and one more reaches 4 (Mole).
			// This matches the 4 that Bob sees below.
			for (int i = 0; i < 3; i++)
				Game.Do("RoomManager.OnShipRight");
			Assert.Equal("Leap", Room.shipNameLbl.text);
			Assert.True(Room.rocketsHolder.enabled && !Room.gunSprite.enabled && !Room.drillHolder.enabled);
			Game.Do("RoomManager.OnShipRight");
			game.Run(0.1f);
			Assert.Equal("Mole", Room.shipNameLbl.text);
			Assert.True(Room.drillHolder.enabled && !Room.rocketsHolder.enabled);
			Assert.Equal(4, Seen(bob, "Alice", "ship").GetIntValue());
			// The weapon drawn on Alice's avatar in her slot follows the chosen ship, so the Mole
			// shows a drill.
			Assert.Equal("drill_crop", Slot("11", "player/GUIPlayer/WeaponContainer/weapon").GetComponent<UISprite>().spriteName);
		}
	}

	[Fact]
	public void J13_SpecialsAreAddedRemovedKeptPackedToTheLeftAndPaged()
	{
		using (Game game = new Game())
		{
			game.Host("Alice", "Arena", "ffa", "_1v1");
			// The first page offers items 1, 2 and 3. Each click puts the item into the first free
			// pick.
			Game.Do("RoomManager.OnClickSel1");
			Game.Do("RoomManager.OnClickSel2");
			Game.Do("RoomManager.OnClickSel3");
			Assert.Equal(new[] { 1, 2, 3 }, StaticData.itemSelectedIdx);
			// Clicking an item that is already picked removes it, and the other picks shift left:
			// [1,2,3] becomes [2,3,0], where 0 means empty.
			Game.Do("RoomManager.OnClickSel1");
			Assert.Equal(new[] { 2, 3, 0 }, StaticData.itemSelectedIdx);
			Assert.Equal(new[] { "item_moredmg", "item_double", "item_empty" }, Sprites(Room.itemSel1, Room.itemSel2, Room.itemSel3));
			// One page right moves the offer row by one item, so it now shows items 2, 3 and 4.
			Game.Do("RoomManager.OnClickSelRight");
			Assert.Equal(new[] { "item_moredmg", "item_double", "item_onetwo" }, Sprites(Room.itemTOSel1, Room.itemTOSel2, Room.itemTOSel3));
			// The third offer on this page is item 4, and it goes into the free third pick.
			Game.Do("RoomManager.OnClickSel3");
			Assert.Equal(new[] { 2, 3, 4 }, StaticData.itemSelectedIdx);
			// Two pages left from the row starting at item 2 show items 6, 1 and 2, so paging
			// wraps past the first item.
			Game.Do("RoomManager.OnClickSelLeft");
			Game.Do("RoomManager.OnClickSelLeft");
			Assert.Equal(new[] { "item_explode", "item_bottle", "item_moredmg" }, Sprites(Room.itemTOSel1, Room.itemTOSel2, Room.itemTOSel3));
			// With all three picks taken, the first pick is replaced: [2,3,4] becomes [6,3,4].
			Game.Do("RoomManager.OnClickSel1");
			Assert.Equal(new[] { 6, 3, 4 }, StaticData.itemSelectedIdx);
			Assert.Equal("item_explode", Room.itemSel1.spriteName);
		}
	}

	[Fact]
	public void J14_TheOwnerChangesTheMapTheOthersAreToldAndReadyIsCleared()
	{
		using (Game game = new Game())
		{
			Opponent bob = game.HostWithBob();
			// ReadyCheck sets Alice's "ready" user variable, and Bob sees it after the Run.
			Game.Do("RoomManager.ReadyCheck");
			game.Run(0.1f);
			Assert.True(Seen(bob, "Alice", "ready").GetBoolValue());
			// As with ships, going back from the first level wraps. The room's "gametype" becomes
			// 6, "Dragons Liar".
			Game.Do("RoomManager.PreviousLevel");
			game.Run(0.1f);
			Assert.Equal("Dragons Liar", Room.roomLevelName.text);
			Assert.Equal(6, bob.Sfs.LastJoinedRoom.GetVariable("gametype").GetIntValue());
			// Changing the map clears the owner's own ready flag.
			Assert.False(Seen(bob, "Alice", "ready").GetBoolValue());
			// Level 6 steps forward to 0 and then to 1, "space_shuttle". The change is also
			// announced in a public "levelChange" message that carries level 1.
			Game.Do("RoomManager.NextLevel");
			Game.Do("RoomManager.NextLevel");
			game.Run(0.1f);
			Assert.Equal("space_shuttle", Room.roomImage.spriteName);
			Assert.Equal(1, ((ISFSObject)bob.Last(SFSEvent.PUBLIC_MESSAGE, "levelChange").Params["data"]).GetInt("level"));
		}
	}

	[Fact]
	public void J15_ReadyTogglesThenTheSpecialsAreKeptAndGoLoadsTheChosenMap()
	{
		using (Game game = new Game())
		{
			Opponent bob = game.HostWithBob();
			Game.Do("RoomManager.ReadyCheck");
			game.Run(0.1f);
			// ReadyCheck toggles, so the second call sets "ready" back to false.
			Game.Do("RoomManager.ReadyCheck");
			game.Run(0.1f);
			Assert.False(Seen(bob, "Alice", "ready").GetBoolValue());
			// Hosting stores the wind in room variables, including "windFactor".
			Assert.NotNull(bob.Sfs.LastJoinedRoom.GetVariable("windFactor"));
			Game.Do("RoomManager.SwitchTeam");
			game.Run(0.1f);
			Assert.Equal("Alice", Shown("21"));
			// After the switch, Bob sees Alice's "sp" variable as 3.
			Assert.Equal(3, Seen(bob, "Alice", "sp").GetIntValue());
			// Items 2 and 3 from the first page become the specials MoreDamage and DoubleShot. The
			// empty third pick stays None.
			Game.Do("RoomManager.OnClickSel2");
			Game.Do("RoomManager.OnClickSel3");
			// Two steps from level 0 reach level 2, which loads the "robin" scene.
			Game.Do("RoomManager.NextLevel");
			Game.Do("RoomManager.NextLevel");
			game.Run(0.1f);
			Game.Do("RoomManager.OnReady");
			bob.Ready();
			game.Run(0.5f);
			Assert.Equal("robin", Application.loadedLevelName);
			Assert.Equal(new[] { StaticData.Specials.MoreDamage, StaticData.Specials.DoubleShot, StaticData.Specials.None }, StaticData.specials);
			// Bob's connection receives the "go" extension response that starts the match.
			Assert.NotNull(bob.Last(SFSEvent.EXTENSION_RESPONSE, "go"));
		}
	}

	[Fact]
	public void J16_RoomChatPrivateChatAndFriendsThenQuitRoomGoesBackToTheLobby()
	{
		using (Game game = new Game())
		{
			Opponent bob = game.HostWithBob();
			bob.Ext("init", new SFSObject());
			game.Run(0.1f);
			// A line of only colour tags strips to nothing and is not sent. This is why Bob hears
			// exactly one line from Alice.
			Game.Do("RoomManager.chatInput [-]");
			Game.Do("RoomManager.OnSubmit");
			// Tags are stripped before sending, so Bob gets "Hi Bob".
			Game.Do("RoomManager.chatInput [ff0000]Hi[-] Bob");
			Game.Do("RoomManager.OnSubmit");
			SFSObject line = new SFSObject();
			line.PutUtfString("l", "Hello");
			// Bob's "chat" message appears in Alice's list as "Bob>Hello".
			bob.Say("chat", line);
			game.Run(0.1f);
			BaseEvent[] said = bob.Events.FindAll(e => e.Type == SFSEvent.PUBLIC_MESSAGE && ((User)e.Params["sender"]).Name == "Alice").ToArray();
			Assert.Equal("Hi Bob", ((ISFSObject)Assert.Single(said).Params["data"]).GetUtfString("l"));
			Assert.Contains("Bob>Hello", Room.chatList.textLabel.text);

			// Clicking a slot's name selects that player for ChatNow and ARFriend.
			Program.Click(Slot("21", "PlayerName"));
			Game.Do("RoomManager.ChatNow");
			Game.Do("PrivateChatManager.privateChatInput psst");
			Game.Do("PrivateChatManager.OnPrivateSubmit");
			// ARFriend saves the selected player in Alice's server account and shows a message.
			Game.Do("RoomManager.ARFriend");
			game.Run(0.1f);
			Assert.Equal("psst", ((ISFSObject)bob.Last(SFSEvent.PRIVATE_MESSAGE, null).Params["data"]).GetUtfString("m"));
			Assert.Equal("Bob added as friend", Room.message.label.text);
			Assert.Contains("Bob", game.Server.Accounts["Alice"].buddies);

			// Quitting the room sends Alice back to the lobby, where her last joined room has id
			// 0. Bob sees her leave.
			Game.Do("RoomManager.QuitRoom");
			game.Run(0.2f);
			Assert.Equal("lobby", Application.loadedLevelName);
			Assert.Equal(0, SmartFoxConnection.Connection.LastJoinedRoom.Id);
			Assert.Equal("Alice", ((User)bob.Last(SFSEvent.USER_EXIT_ROOM, null).Params["user"]).Name);
		}
	}

	[Fact]
	public void AfterTheOwnersMapChangeReadyIsClearedAndWaitsForTheNewMap()
	{
		using (Game game = new Game())
		{
			Opponent bob = JoinBobsRoom(game);
			Game.Do("RoomManager.ReadyCheck");
			game.Run(0.1f);
			// Alice is not the owner here. Bob's "levelChange" alone clears her ready flag.
			bob.Say("levelChange", Data("level", 2));
			game.Run(0.1f);
			Assert.False(Seen(bob, "Alice", "ready").GetBoolValue());
			// Both players are ready, but the scene stays because the room's "gametype" has not
			// yet been changed to the announced level.
			Game.Do("RoomManager.OnReady");
			bob.Ready();
			game.Run(0.2f);
			Assert.Equal("gameroom", Application.loadedLevelName);

			// Once the room variable carries level 2, the room shows "Robin Hood", and Alice's
			// next OnReady loads "robin".
			bob.Sfs.Send(new SetRoomVariablesRequest(new List<RoomVariable> { new SFSRoomVariable("gametype", 2) }));
			game.Run(0.1f);
			Assert.Equal("Robin Hood", Room.roomLevelName.text);
			Game.Do("RoomManager.OnReady");
			game.Run(0.5f);
			Assert.Equal("robin", Application.loadedLevelName);
		}
	}

	[Fact]
	public void WhenTheOwnerLeavesTheNextUserOwnsTheRoomChangesTheMapAndMovesFirst()
	{
		using (Game game = new Game())
		{
			Opponent bob = JoinBobsRoom(game);
			// As a non-owner, Alice's NextLevel leaves the map unchanged, but her SwitchTeam still
			// moves her to slot "21".
			Game.Do("RoomManager.NextLevel");
			Game.Do("RoomManager.SwitchTeam");
			game.Run(0.1f);
			Assert.Equal("Zen Garden", Room.roomLevelName.text);
			Assert.Equal("Alice", Shown("21"));
			// Bob leaves with "gametype" set to 6, and his slot "11" becomes "Waiting".
			bob.Sfs.Send(new SetRoomVariablesRequest(new List<RoomVariable> { new SFSRoomVariable("gametype", 6) }));
			bob.Leave();
			game.Run(0.2f);
			Assert.Equal("Waiting", Shown("11"));

			// Alice now owns the room: NextLevel wraps from 6 to 0 ("Zen Garden"), and SwitchTeam
			// moves her back to "11".
			Game.Do("RoomManager.NextLevel");
			Game.Do("RoomManager.SwitchTeam");
			game.Run(0.1f);
			Assert.Equal("Zen Garden", Room.roomLevelName.text);
			Assert.Equal("Alice", Shown("11"));
			Opponent carol = game.Join("Carol");
			carol.Join("Den");
			Game.Do("RoomManager.OnReady");
			carol.Ready();
			game.Run(0.5f);
			// As the new owner, Alice gets the first turn once Carol joins and both are ready.
			Assert.Equal("It's your move!", Game.Script<GameManager>().message.label.text);
		}
	}
}
