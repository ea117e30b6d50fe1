/*
 * Integration tests for a networked match: turn passing and the turn timer, kill and win payouts,
 * match endings, ship movement over destructible terrain, the other players' actions, camera
 * control, volumes, purchases and server time. Each test creates its own Game in a using block,
 * then drives it with simulated pad and touch input and with Opponent clients that send extension
 * requests, public messages and user variables. Time advances only through game.Run, so each
 * assertion checks the state after a set amount of simulated time. The helpers read back what the
 * Opponent clients last received, or the current scene and user variables.
 */
using Sfs2X.Core;
using Sfs2X.Entities.Data;
using Sfs2X.Entities.Variables;
using Sfs2X.Requests;
using UnityEngine;
using Xunit;

public class MatchTurnTests
{
	/// <summary>
	/// These properties look the object up again on each access, so they always reflect the scene
	/// that is loaded now.
	/// </summary>
	static GameManager Gm { get { return Game.Script<GameManager>(); } }
	static string Shown { get { return Gm.message.label.text; } }
	static OrthoCameraController CamCtl { get { return Camera.mainCamera.GetComponent<OrthoCameraController>(); } }
	static Vector3 At(string name) { return GameObject.Find(name).transform.position; }
	static int MyId { get { return SmartFoxConnection.Connection.MySelf.Id; } }

	/// <summary>
	/// Sends one press event for player one's O button; the shot tests send KeyDown, run, then
	/// KeyUp, to simulate a short hold.
	/// </summary>
	static void ButtonO(OuyaSDK.InputAction action)
	{
		OuyaInputManager.OuyaButtonEvent.buttonPressEvent(OuyaSDK.OuyaPlayer.player1, OuyaSDK.KeyEnum.BUTTON_O, action);
	}

	/// <summary>
	/// Holds the axis for the given time, then centres it and runs another 0.1 s, so the release is
	/// processed before the caller asserts.
	/// </summary>
	static void Stick(Game game, string axis, float value, float seconds)
	{
		OuyaInputManager.SetAxis(axis, value);
		game.Run(seconds);
		OuyaInputManager.SetAxis(axis, 0);
		game.Run(0.1f);
	}

	/// <summary>
	/// Returns null until the opponent has received an "sturn" response, so Assert.Null(Turn(p))
	/// means the turn has not been handed on yet.
	/// </summary>
	static string Turn(Opponent p)
	{
		BaseEvent e = p.Last(SFSEvent.EXTENSION_RESPONSE, "sturn");
		return e == null ? null : ((ISFSObject)e.Params["params"]).GetUtfString("turn");
	}

	/// <summary>
	/// Gives the data of the last public message with this name that the opponent received, or null
	/// if none has arrived.
	/// </summary>
	static ISFSObject Said(Opponent p, string message)
	{
		BaseEvent e = p.Last(SFSEvent.PUBLIC_MESSAGE, message);
		return e == null ? null : (ISFSObject)e.Params["data"];
	}

	/// <summary>
	/// Reads the value that opponent p's client holds for the user, so it checks what the server
	/// sent out and not the local state.
	/// </summary>
	static int VarOf(Opponent p, string user, string name)
	{
		return p.Sfs.UserManager.GetUserByName(user).GetVariable(name).GetIntValue();
	}

	/// <summary>
	/// Takes alternating key/value arguments: ints go in as ints, floats as floats, and any other
	/// value is cast to string. An odd argument count reads past the end of the array.
	/// </summary>
	static SFSObject Data(params object[] kv)
	{
		SFSObject d = new SFSObject();
		for (int i = 0; i < kv.Length; i += 2)
		{
			if (kv[i + 1] is int) d.PutInt((string)kv[i], (int)kv[i + 1]);
			else if (kv[i + 1] is float) d.PutFloat((string)kv[i], (float)kv[i + 1]);
			else d.PutUtfString((string)kv[i], (string)kv[i + 1]);
		}
		return d;
	}

	// A terrain impact carving a 50 units wide hole (20 units with bunge 0) centred at (x, y).
	static SFSObject Hole(float x, float y, int bunge = 3)
	{
		// texU and texV map world x from -500..500 and y from -250..250 onto 0..1; for example,
		// Hole(0, -10) gives texU 0.5 and texV 0.48.
		return Data("posX", x, "posY", y, "posZ", 0f, "objectName", "Level", "bungeIndex", bunge, "texU", (x + 500) / 1000f, "texV", (y + 250) / 500f);
	}

	static void Dies(Opponent p)
	{
		// Setting lifeStat to 0 is how these tests mark an opponent as dead for the win checks.
		p.SetVariables(new SFSUserVariable("lifeStat", 0));
	}

	// Alice hosts (unless in her game room), the others join in that order (spawn points 3, 1, 4, 2, 5), all ready: the level.
	static Opponent[] Match(Game game, string type, string size, params string[] names)
	{
		// The test that picks a ship hosts first and is already in the game room, so hosting again
		// would be wrong there.
		if (Application.loadedLevelName != "gameroom")
			game.Host("Alice", "Arena", type, size);
		Opponent[] others = new Opponent[names.Length];
		for (int i = 0; i < names.Length; i++)
		{
			others[i] = game.Join(names[i]);
			others[i].Join("Arena");
		}
		// Lets the joins arrive before Alice readies, so every player is in the room when the
		// level starts.
		game.Run(0.2f);
		Game.Do("RoomManager.OnReady");
		foreach (Opponent p in others)
			p.Ready();
		game.Run(0.5f);
		Assert.Equal("zen", Application.loadedLevelName);
		return others;
	}

	[Fact]
	public void J29_TheTurnRunsOutPassesToTheNextPlayerAndComesBack()
	{
		using (Game game = new Game())
		{
			Opponent bob = game.StartMatch();
			game.Run(1f);
			// One second into the turn the countdown shows 58.
			Assert.Equal("58", Gm.timerLabel.text);
			// About 58.3 s have passed and the turn still belongs to Alice.
			game.Run(57.3f);
			Assert.Null(Turn(bob));
			// Polls in 20 ms steps, for at most 2 s, until the local turn ends.
			for (int i = 0; i < 100 && StaticData.IsMyTurn; i++)
				game.Run(0.02f);
			Assert.Equal("Time's up!", Shown);
			game.Run(0.1f);
			Assert.Equal("Bob", Turn(bob));
			Assert.Equal("It's Bob's turn!", Shown);
			Assert.Same(GameObject.Find("Bob").transform, CamCtl.HardTarget);

			// the stick is ignored on another player's turn
			Vector3 before = At("Alice");
			// Alice's x must not change while it is Bob's turn.
			Stick(game, "LX", 1, 0.5f);
			Assert.Equal(before.x, At("Alice").x, 1);

			bob.Ext("next", new SFSObject());
			game.Run(0.5f);
			Assert.Equal("It's your turn!", Shown);
			Assert.True(StaticData.IsMyTurn);
			// The timer restarts for Alice's new turn.
			Assert.Equal("59", Gm.timerLabel.text);
			Assert.Same(GameObject.Find("Alice").transform, CamCtl.HardTarget);
		}
	}

	[Fact]
	public void TheTurnWaitsForShotsAndFallsThenPaysBungeFallKillsButNotTeamKills()
	{
		using (Game game = new Game())
		{
			Opponent[] o = Match(game, "td", "_2v2", "Bob", "Carl", "Dan");
			// Pressing and then releasing O fires Alice's shot, and its name is announced to Bob.
			ButtonO(OuyaSDK.InputAction.KeyDown);
			game.Run(0.2f);
			ButtonO(OuyaSDK.InputAction.KeyUp);
			game.Run(0.1f);
			string shot = Said(o[0], "projectile").GetUtfString("projectileName");
			// Waits up to 20 s of simulated time for the shot to be removed.
			for (int i = 0; i < 1000 && GameObject.Find(shot) != null; i++)
				game.Run(0.02f);
			foreach (string name in new string[] { "Bob", "Carl", "Dan" })
				o[2].Say("tImpact", Hole(At(name).x, -5));
			game.Run(0.3f);
			Assert.True(At("Bob").y < 9);
			// While the ships are still falling, the turn is not passed on.
			Assert.Null(Turn(o[0]));
			foreach (Opponent p in o)
				p.Say("destroy", Data("objectName", p.Sfs.MySelf.Name));
			game.Run(0.5f);

			Assert.Equal("Bob", Turn(o[0]));
			// Three ships go down, but the expected sums count two kills of 100 money plus 500. By
			// the test's name, the team kill earns nothing.
			Assert.Equal(2000 + 2 * 100 + 500, game.Server.Accounts["Alice"].money);
			Assert.Equal(350 + 2 * 10 + 10, game.Server.Accounts["Alice"].xp);
			// A tween factor above zero means the double-kill panel has started to show.
			Assert.True(Gm.DKPanel.tweenFactor > 0);
		}
	}

	[Fact]
	public void J30_TheLastOneAliveWinsTheBonusOfTheRoomThenGoesBackToTheGameRoom()
	{
		using (Game game = new Game())
		{
			Opponent bob = game.StartMatch();
			Dies(bob);
			bob.Ext("next", new SFSObject());
			game.Run(0.5f);
			Assert.Equal("You're the winner!", Shown);
			// A _1v1 room pays a winner bonus of 200; the team test expects 300 for _2v2 and 400
			// for _3v3.
			Assert.Equal(2000 + 200, VarOf(bob, "Alice", "money"));
			Assert.Equal(350 + 20, VarOf(bob, "Alice", "xp"));
			game.Run(3f);
			Assert.Equal("gameroom", Application.loadedLevelName);
			// Leaving the match announces the destruction of Alice's own ship.
			Assert.Equal("Alice", Said(bob, "destroy").GetUtfString("objectName"));
		}
	}

	[Fact]
	public void ATeamWinsWhileOneOfItsPlayersLivesWithTheBonusOfTheRoomSize()
	{
		using (Game game = new Game())
		{
			Opponent[] o = Match(game, "td", "_2v2", "Bob", "Carl", "Dan");
			Dies(o[0]);
			Dies(o[2]);
			// With Bob and Dan dead and Alice reported at 0 health, Alice still wins, so the test
			// expects Carl, who is alive, to be on her team.
			o[0].Say("healthUpdate", Data("userID", MyId, "newHealth", 0));
			game.Run(1.5f);
			Assert.Equal("You're the winner!", Shown);
			Assert.Equal(2000 + 300, VarOf(o[1], "Alice", "money"));
		}
		using (Game game = new Game())
		{
			Opponent[] o = Match(game, "td", "_3v3", "Bob", "Carl", "Dan", "Eve", "Fay");
			Dies(o[0]);
			Dies(o[2]);
			// In 3v3, Bob and Dan are dead, so "next" goes to Eve; once Fay also dies, Alice's
			// side has won.
			o[1].Ext("next", new SFSObject());
			game.Run(0.5f);
			Assert.Equal("It's Eve's turn!", Shown);
			Dies(o[4]);
			o[1].Ext("next", new SFSObject());
			game.Run(0.5f);
			Assert.Equal("You're the winner!", Shown);
			Assert.Equal(2000 + 400, VarOf(o[1], "Alice", "money"));
		}
	}

	[Fact]
	public void ALossAnInstantWinOrTheLastOpponentLeavingEndTheMatch()
	{
		using (Game game = new Game())
		{
			Opponent bob = game.StartMatch();
			// Alice's health at 0 means a loss: the turn goes to Bob and her money stays at 2000.
			bob.Say("healthUpdate", Data("userID", MyId, "newHealth", 0));
			game.Run(1.5f);
			Assert.Equal("Bob", Turn(bob));
			Assert.Equal("You lost!", Shown);
			Assert.Equal(2000, VarOf(bob, "Alice", "money"));
			game.Run(3f);
			Assert.Equal("gameroom", Application.loadedLevelName);
		}
		using (Game game = new Game())
		{
			Opponent bob = game.StartMatch();
			Game.Do("NetworkManager.InstantWin");
			game.Run(0.5f);
			Assert.Equal("You're the winner!", Shown);
			Assert.Equal(2000 + 200, VarOf(bob, "Alice", "money"));
		}
		using (Game game = new Game())
		{
			Opponent bob = game.StartMatch();
			// When the last opponent leaves, the match first stays in "zen", then returns to the
			// game room after the delay.
			bob.Sfs.Send(new LeaveRoomRequest(bob.Sfs.LastJoinedRoom));
			game.Run(0.5f);
			Assert.Equal("zen", Application.loadedLevelName);
			game.Run(3f);
			Assert.Equal("gameroom", Application.loadedLevelName);
		}
	}

	[Fact]
	public void J31_TheStickDrivesTheShipWithItsSoundAndTellsTheOthers()
	{
		using (Game game = new Game())
		{
			game.Host("Alice", "Arena", "ffa", "_1v1");
			// The ship is chosen in the game room, before Match readies everyone.
			Game.Do("RoomManager.OnShipRight");
			Opponent bob = Match(game, "ffa", "_1v1", "Bob")[0];
			Stick(game, "LX", 1, 0.4f);
			Assert.True(AudioController.IsPlaying("Buzz"));
			Vector3 right = At("Alice");
			Assert.True(right.x > -285);
			// The last "ptransform" message sent may lag the current x by up to 2 units.
			Assert.InRange(Said(bob, "ptransform").GetFloat("x"), right.x - 2, right.x);
			game.Run(0.5f);
			Assert.Equal(right.x, At("Alice").x, 1);

			Stick(game, "LX", -1, 0.8f);
			Assert.True(At("Alice").x < right.x - 20);
			// Moving left flips the ship by giving it a negative x scale, and that flip is sent as
			// sx = -1.
			Assert.True(GameObject.Find("Alice").transform.localScale.x < 0);
			Assert.Equal(-1, Said(bob, "ptransform").GetFloat("sx"));
		}
	}

	[Fact]
	public void TheShipFallsIntoAHoleRestsOnItsFloorAndStopsAtItsWall()
	{
		using (Game game = new Game())
		{
			Opponent bob = game.StartMatch();
			game.Run(1f);
			// The 50-wide crater at x = -300 spans about -325 to -275, so Alice at her spawn falls
			// into it.
			bob.Say("tImpact", Hole(-300, -10));
			game.Run(1.5f);
			float floor = At("Alice").y;
			Assert.True(floor < -15);
			game.Run(0.5f);
			Assert.Equal(floor, At("Alice").y, 0);
			Stick(game, "LX", -1, 1f);
			// Driving left for 1 s stops at the crater's left wall, not past -330.
			Assert.True(At("Alice").x > -330);
			Stick(game, "LX", 1, 0.4f);
			Assert.True(At("Alice").x > -310);
		}
	}

	[Fact]
	public void J32_TheOthersMovesShotsHitsAndImpactsAreShown()
	{
		using (Game game = new Game())
		{
			Opponent bob = game.StartMatch();
			bob.Say("ptransform", Data("id", "Bob", "x", 250f, "y", 20f, "z", 0f, "sx", -1f, "sy", 1f, "sz", 1f));
			bob.Say("angle", Data("name", "Bob", "angle", 30f));
			bob.Say("projectile", Data("projectileName", "BobShot", "shipType", (int)Ships.Ink, "projectileScale", 0.5f, "posX", 240f, "posY", 30f, "posZ", 0f));
			bob.Say("healthUpdate", Data("userID", bob.Sfs.MySelf.Id, "newHealth", 40));
			bob.Say("explosion", Data("bungeIndex", 2, "posX", 100f, "posY", 0f, "posZ", 0f));
			bob.Say("tImpact", Hole(0, -10));
			// With bunge 0 the hole is 20 wide: x 190..210, which is texU 0.69..0.71. So 0.7 is
			// empty and 0.72 solid, while 0.6 (x = 100) stays solid even though an explosion was
			// sent there.
			bob.Say("tImpact", Hole(200, -10, 0));
			game.Run(0.1f);

			Assert.True(Camera.mainCamera.transform.position.x > -150);
			Transform b = GameObject.Find("Bob").transform;
			Assert.Equal(250, b.position.x, 0);
			Assert.Equal(-1, b.localScale.x);
			Assert.Equal(30, b.Find("WeaponContainer").eulerAngles.z, 1);
			Assert.Equal(0.5f, GameObject.Find("BobShot").transform.localScale.x);
			// A health of 40 shows as a slider value of 0.4.
			Assert.Equal(0.4f, b.GetComponentInChildren<UISlider>().sliderValue, 2);
			Assert.NotNull(GameObject.Find("Explosion(Clone)"));
			Assert.False(PixelLib.Instance.PixelCollisionFromAlpha(new Vector2(0.5f, 0.48f), "Level"));
			Assert.True(PixelLib.Instance.PixelCollisionFromAlpha(new Vector2(0.6f, 0.48f), "Level"));
			Assert.False(PixelLib.Instance.PixelCollisionFromAlpha(new Vector2(0.7f, 0.48f), "Level"));
			Assert.True(PixelLib.Instance.PixelCollisionFromAlpha(new Vector2(0.72f, 0.48f), "Level"));

			bob.Say("destroy", Data("objectName", "BobShot"));
			game.Run(0.1f);
			Assert.Null(GameObject.Find("BobShot"));
		}
	}

	[Fact]
	public void J33_GesturesAndTheOuyaPadZoomAndMoveTheCameraThatFollowsItsTargets()
	{
		using (Game game = new Game())
		{
			game.StartMatch();
			Camera cam = Camera.mainCamera;
			FingerGestures.Pinch(Vector2.zero, Vector2.one, 20);
			// The pinch sets the orthographic size to 200. A full LT for 0.19 s then zooms in by
			// 5, and RT at half strength zooms out by 2.5.
			Assert.Equal(200, cam.orthographicSize);
			Stick(game, "LT", 1, 0.19f);
			Assert.Equal(195, cam.orthographicSize);
			Stick(game, "RT", 0.5f, 0.19f);
			Assert.Equal(197.5f, cam.orthographicSize);

			float x = cam.transform.position.x;
			Stick(game, "RX", 1, 0.19f);
			// A full RX for 0.19 s pans the camera 50 units to the right. A 100-pixel two-finger
			// drag to the right then pans it 100 units to the left and clears the follow target.
			Assert.Equal(x + 50, cam.transform.position.x, 1);
			FingerGestures.TwoFingerDrag(Vector2.zero, new Vector2(100, 0));
			Assert.Equal(x - 50, cam.transform.position.x, 1);
			Assert.Null(CamCtl.HardTarget);
			// aiming with the left stick: no drag
			OuyaInputManager.SetAxis("LY", 1);
			game.Run(0.02f);
			FingerGestures.TwoFingerDrag(Vector2.zero, new Vector2(100, 0));
			OuyaInputManager.SetAxis("LY", 0);
			Assert.Equal(x - 50, cam.transform.position.x, 1);

			// A double tap makes the camera follow Alice's ship again within 2 s.
			FingerGestures.Tap(Vector2.zero, 2);
			game.Run(2f);
			Assert.Equal(At("Alice").x, cam.transform.position.x, 0);
		}
	}

	[Fact]
	public void J34_VolumesTheDoubleKillOfferAndForfeit()
	{
		using (Game game = new Game())
		{
			Opponent bob = game.StartMatch();
			Gm.musicSlider.sliderValue = 0.3f;
			Gm.sfxSlider.sliderValue = 0.6f;
			Assert.Equal(0.3f, AudioController.GetCategoryVolume("Music"));
			Assert.Equal(0.6f, AudioController.GetCategoryVolume("SFX"));

			Game.Do("GameManager.BuyDK");
			// Without billing, the double-kill purchase fails and item 5 is not added to the
			// account.
			Assert.Equal("Something went wrong!", Shown);
			Assert.False(game.Server.Accounts["Alice"].items.ContainsKey(5));
			Game.Do("GameManager.NoDK");

			Game.Do("GameManager.Forfeit");
			game.Run(0.5f);
			Assert.Equal("lobby", Application.loadedLevelName);
			Assert.Equal("Alice", Said(bob, "destroy").GetUtfString("objectName"));
			// Forfeiting sends Alice to the lobby and leaves Bob alone in the room.
			Assert.Single(bob.Sfs.LastJoinedRoom.UserList);
		}
	}

	[Fact]
	public void BillingThatPaysGivesTheGoldenArmorForTheDoubleKill()
	{
		using (Game game = new Game())
		{
			IABAndroid.SetBillingForTest(true);
			Opponent bob = game.StartMatch();
			Game.Do("GameManager.BuyDK");
			game.Run(0.2f);
			Assert.Equal(1, game.Server.Accounts["Alice"].items[5]);
			// A paid purchase stores item 5 in the account and sets Alice's "body" variable to 5.
			Assert.Equal(5, VarOf(bob, "Alice", "body"));
			Assert.NotEqual("Something went wrong!", Shown);
		}
	}

	[Fact]
	public void J35_TheMatchKeepsTheServersTime()
	{
		using (Game game = new Game())
		{
			game.Server.Clock = () => 5000000;
			game.StartMatch();
			double synced = TimeManager.Instance.NetworkTime;
			// The clock is fixed at 5,000,000; the synced value may differ by up to 500.
			Assert.InRange(synced, 5000000, 5000500);
			game.Run(2f);
			// After 2 s of game time, network time has moved on by about 2000, so it advances with
			// the local clock once synced.
			Assert.InRange(TimeManager.Instance.NetworkTime - synced, 1990, 2030);
		}
	}
}
