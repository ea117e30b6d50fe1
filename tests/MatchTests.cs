/*
 * Tests of the match scene. Room and Go bring Alice and Bob from a hosted room into "zen", with
 * room calls made first so ships, teams and items can be chosen. O and Fire press the controller's
 * O button, and Aim drags from Alice's ship. Move sends the same "ptransform" that Bob's game
 * would send. Next waits for the server's "sturn" and then has Bob pass the turn back. Got and All
 * read the public messages Bob received, which are the data the checks rely on.
 */
using System.Linq;
using Sfs2X.Core;
using Sfs2X.Entities;
using Sfs2X.Entities.Data;
using Sfs2X.Entities.Variables;
using Sfs2X.Requests;
using UnityEngine;
using Xunit;

public class MatchTests
{
	// Alice hosts a room of two that Bob joins.
	static Opponent Room(Game game, string type)
	{
		game.Host("Alice", "Arena", type, "_1v1");
		Opponent bob = game.Join("Bob");
		bob.Join("Arena");
		game.Run(0.2f);
		return bob;
	}

	// Alice's game room calls, then both ready: the level scene.
	static Opponent Go(Game game, Opponent bob, params string[] calls)
	{
		foreach (string call in calls)
			Game.Do("RoomManager." + call);
		game.Run(0.2f);
		Game.Do("RoomManager.OnReady");
		bob.Ready();
		game.Run(0.5f);
		// No level is changed in these calls, so each match loads the "zen" scene.
		Assert.Equal("zen", Application.loadedLevelName);
		return bob;
	}

	static void O(OuyaSDK.InputAction action)
	{
		// Simulates player 1's controller O button going down or up.
		OuyaInputManager.OuyaButtonEvent.buttonPressEvent(OuyaSDK.OuyaPlayer.player1, OuyaSDK.KeyEnum.BUTTON_O, action);
	}

	static void Fire(Game game, float charge)
	{
		O(OuyaSDK.InputAction.KeyDown);
		// The hold time sets the charge; J25 shows that holding for 1 s leaves the charge bar
		// between 0.1 and 0.2.
		game.Run(charge);
		O(OuyaSDK.InputAction.KeyUp);
		game.Run(0.1f);
	}

	// A drag from Alice's ship to a point seen from her weapon pivot at that angle.
	static void Aim(float degrees)
	{
		Camera cam = Camera.main;
		Transform alice = GameObject.Find("Alice").transform;
		// The target is 5 units right and 5·tan(angle) units up from the weapon pivot, so the line
		// to it has that angle. At 30° that is (5, 2.89).
		Vector3 aim = alice.Find("WeaponRotationPivot").position + new Vector3(5, 5 * (float)System.Math.Tan(degrees * Mathf.Deg2Rad), 0);
		FingerGestures.Drag(cam.WorldToScreenPoint(alice.position), cam.WorldToScreenPoint(aim), 2);
	}

	// The other player's game sends his avatar's transform.
	static void Move(Opponent who, Vector3 position)
	{
		SFSObject data = new SFSObject();
		// Bob's game is copied by serialising a NetworkTransform with his name into the message.
		new NetworkTransform { Id = who.Sfs.MySelf.Name, Position = position, Rotation = Quaternion.identity, LocalScale = Vector3.one }.ToSFSObject(data);
		who.Say("ptransform", data);
	}

	// Fires, and the other player moves right under the shot in flight (into PlayerHit, not PerfectHit).
	static void FireAt(Game game, Opponent who, float charge)
	{
		Fire(game, charge);
		// Bob is placed 10 units below the projectile in flight.
		Move(who, GameObject.Find(Got(who, "projectile").GetUtfString("projectileName")).transform.position - new Vector3(0, 10, 0));
		game.Run(0.1f);
		// Afterwards Bob is moved out of the way, so a later shot does not hit him by chance.
		Move(who, new Vector3(400, 40, 0));
	}

	static int Turns(Opponent who)
	{
		// Counts the "sturn" extension responses this player has received.
		return who.Events.Count(e => (string)e.Params["cmd"] == "sturn");
	}

	// Once Alice's turn has passed, that player passes his turn on to her.
	static void Next(Game game, Opponent who)
	{
		int turns = Turns(who);
		// Waits for at most 50 × 0.1 s = 5 s for a new "sturn", then Bob sends "next", and the
		// turn must come back to Alice.
		for (int i = 0; i < 50 && Turns(who) == turns; i++)
			game.Run(0.1f);
		who.Ext("next", new SFSObject());
		game.Run(0.2f);
		Assert.True(StaticData.IsMyTurn);
	}

	static ISFSObject Got(Opponent who, string message)
	{
		BaseEvent e = who.Last(SFSEvent.PUBLIC_MESSAGE, message);
		return e == null ? null : (ISFSObject)e.Params["data"];
	}

	static ISFSObject[] All(Opponent who, string message)
	{
		return who.Events.Where(e => e.Type == SFSEvent.PUBLIC_MESSAGE && (string)e.Params["message"] == message).Select(e => (ISFSObject)e.Params["data"]).ToArray();
	}

	static float Wind(string name)
	{
		// Reads a wind room variable stored as a double.
		return (float)SmartFoxConnection.Connection.LastJoinedRoom.GetVariable(name).GetDoubleValue();
	}

	static GameManager GM
	{
		get { return Game.Script<GameManager>(); }
	}

	static UISlider Bar(string player)
	{
		// The first slider under a player's object is taken as the health bar, matching the life
		// values asserted with it.
		return GameObject.Find(player).GetComponentInChildren<UISlider>();
	}

	[Fact]
	public void J23_EachPlayerSpawnsDressedAtHisSpawnPointWithTheWindAndTheItems()
	{
		using (Game game = new Game())
		{
			game.Server.Accounts["Bob"].hat = 2;
			game.Server.Accounts["Bob"].ship = (int)Ships.Buzz;
			// SwitchTeam puts Alice in team 2, and OnClickSel1 picks item 1 (the bottle) only.
			Go(game, Room(game, "td"), "SwitchTeam", "OnClickSel1");
			Transform alice = GameObject.Find("Alice").transform, bob = GameObject.Find("Bob").transform;
			// In team 2 Alice spawns at x 300 and faces left (scale -1), while Bob spawns at -300
			// facing right.
			Assert.Equal(new Vector2(300, -1), new Vector2(alice.position.x, alice.localScale.x));
			Assert.Equal(new Vector2(-300, 1), new Vector2(bob.position.x, bob.localScale.x));
			Assert.Equal("pirate_hat", alice.Find("BodyGroup/hat").renderer.material.mainTexture.name);
			Assert.Equal("top_hat", bob.Find("BodyGroup/hat").renderer.material.mainTexture.name);
			Assert.Equal("pegLeg0", alice.Find("ship/Animations/Layer0").GetComponent<UISprite>().atlas.name);
			Assert.Equal("buzz0", bob.Find("ship/Animations/Layer0").GetComponent<UISprite>().atlas.name);
			Assert.NotNull(alice.Find("aimGauge"));
			// Bob's avatar on Alice's screen has no input collider, aim gauge or pPlane1; only the
			// local ship can be aimed.
			Assert.Null(bob.GetComponent<UserInputCollider>());
			Assert.Null(bob.Find("aimGauge"));
			Assert.Null(bob.Find("WeaponRotationPivot/pPlane1"));
			// Alice's own health bar is blue, and the other player's is white.
			Assert.Equal(new Color(0f, 0.5f, 1f, 1f), alice.Find("Health/Foreground").GetComponent<UISlicedSprite>().color);
			Assert.Equal(Color.white, bob.Find("Health/Foreground").GetComponent<UISlicedSprite>().color);
			Assert.Equal(300, Camera.main.transform.position.x);
			// The wind label is the integer part of Lerp(15, 35, windFactor).
			Assert.Equal(((int)Mathf.Lerp(15, 35, Wind("windFactor"))).ToString(), GM.windLabel.text);
			Assert.Equal("item_bottle", GM.item1Btn.target.spriteName);
			Assert.Equal("item_empty", GM.item2Btn.target.spriteName);
			Assert.Equal("It's your move!", GM.message.label.text);
		}
		// Bob hosts as his lobby and room would; Alice joins from the lobby.
		using (Game game = new Game())
		{
			Opponent bob = game.Join("Bob");
			// Here Bob sets the wind himself. A windFactor of 0.5 gives (int)Lerp(15, 35, 0.5) =
			// 25, the label checked below.
			RoomSettings settings = new RoomSettings("Den") { GroupId = "Bionauts", IsGame = true, MaxUsers = 2 };
			settings.Variables.AddRange(new RoomVariable[] { new SFSRoomVariable("owner", bob.Sfs.MySelf.Id), new SFSRoomVariable("gametype", 0), new SFSRoomVariable("group", "FFA"),
				new SFSRoomVariable("qta", 1), new SFSRoomVariable("windX", 1.0), new SFSRoomVariable("windY", 0.0), new SFSRoomVariable("windFactor", 0.5) });
			bob.Sfs.Send(new CreateRoomRequest(settings, true, bob.Sfs.LastJoinedRoom));
			game.LogIn("Alice");
			Game.Do("Lobby.JoinLeft");
			game.Run(0.5f);
			Go(game, bob);
			// The host Bob now spawns at 300, and Alice spawns at -300.
			Assert.Equal(new Vector2(300, -300), new Vector2(GameObject.Find("Bob").transform.position.x, GameObject.Find("Alice").transform.position.x));
			Assert.Equal("25", GM.windLabel.text);
			// The host moves first, so Alice is told to wait.
			Assert.Equal("Wait for your turn!", GM.message.label.text);
		}
	}

	[Fact]
	public void J24_DraggingTheOwnShipOrTheLeftStickAimsWithinTheLimitsAndSendsTheAngle()
	{
		using (Game game = new Game())
		{
			Opponent bob = game.StartMatch();
			UILabel label = GameObject.Find("Alice").GetComponent<UserInputCollider>().angleLabel;
			// The default weapon stops at 60°, so aiming at 80° gives an angle just under or at
			// 60.
			Aim(80);
			game.Run(0.2f);
			Assert.InRange(GM.firingAngle, 59.9f, 60f);
			Assert.Equal(((int)GM.firingAngle).ToString(), label.text);
			// Each aim change is sent as an "angle" message with the player's name and the angle.
			Assert.Equal("Alice", Got(bob, "angle").GetUtfString("name"));
			Assert.Equal(GM.firingAngle, Got(bob, "angle").GetFloat("angle"));
			// Holding the left stick down for 0.2 s lowers the angle into 45–55.
			OuyaInputManager.SetAxis("LY", -1);
			game.Run(0.2f);
			OuyaInputManager.SetAxis("LY", 0);
			game.Run(0.1f);
			Assert.InRange(GM.firingAngle, 45f, 55f);
			Assert.Equal(((int)GM.firingAngle).ToString(), label.text);
			Assert.Equal(GM.firingAngle, Got(bob, "angle").GetFloat("angle"));
			float angle = GM.firingAngle;
			// A drag that does not start on Alice's ship leaves the angle unchanged.
			FingerGestures.Drag(new Vector2(10, 10), new Vector2(10, 700), 2);
			game.Run(0.1f);
			Assert.Equal(angle, GM.firingAngle);
		}
	}

	[Fact]
	public void J25_HoldingOChargesReleasingFiresTheShipsShotWithTheWindThenTheTurnEnds()
	{
		using (Game game = new Game())
		{
			// Three steps right from PegLeg reach Leap, as in J12.
			Opponent bob = Go(game, Room(game, "ffa"), "OnShipRight", "OnShipRight", "OnShipRight");
			O(OuyaSDK.InputAction.KeyDown);
			game.Run(1f);
			Assert.InRange(GM.chargeBar.sliderValue, 0.1f, 0.2f);
			O(OuyaSDK.InputAction.KeyUp);
			game.Run(0.1f);
			ISFSObject shot = Got(bob, "projectile");
			Assert.Equal((int)Ships.Leap, shot.GetInt("shipType"));
			Vector3 wind = GameObject.Find(shot.GetUtfString("projectileName")).constantForce.force;
			// The projectile's constant force is the wind direction times Lerp(15, 35,
			// windFactor).
			Assert.Equal(Wind("windX") * Mathf.Lerp(15, 35, Wind("windFactor")), wind.x, 3);
			Assert.Equal(Wind("windY") * Mathf.Lerp(15, 35, Wind("windFactor")), wind.y, 3);
			// Firing ends Alice's turn, and the server gives the next turn to Bob.
			Assert.False(StaticData.IsMyTurn);
			game.Run(1.5f);
			Assert.Equal("Bob", ((ISFSObject)bob.Last(SFSEvent.EXTENSION_RESPONSE, "sturn").Params["params"]).GetUtfString("turn"));
			Assert.Equal("It's Bob's turn!", GM.message.label.text);
			Next(game, bob);
			// Leap's alternate shot sends three "scatter" projectiles. With the first shot that
			// makes 4 projectiles and 4 impacts, and the last impact has bungeIndex 0.
			Game.Do("GameManager.alternateShotButton");
			Fire(game, 1f);
			game.Run(2f);
			Assert.Equal(3, All(bob, "projectile").Count(d => d.GetUtfString("projectileName").StartsWith("scatter")));
			Assert.Equal(4, All(bob, "tImpact").Length);
			Assert.Equal(0, Got(bob, "tImpact").GetInt("bungeIndex"));
			// The alternate-shot button is released after it is used.
			Assert.Equal(ButtonState.Normal, GM.alternateShotButton.state);
			Assert.Equal("It's Bob's turn!", GM.message.label.text);
			// not her turn: O does nothing
			Fire(game, 1f);
			Assert.Equal(4, All(bob, "projectile").Length);
		}
	}

	[Fact]
	public void J26_ItemButtonsPlayMoreDamageDoubleShotAndBottle()
	{
		using (Game game = new Game())
		{
			// The picks give item 1 (bottle), item 2 (more damage) and item 3 (double shot) on the
			// three item buttons.
			Opponent bob = Go(game, Room(game, "ffa"), "OnClickSel1", "OnClickSel2", "OnClickSel3");
			Aim(30);
			Game.Do("GameManager.item2Btn");
			Assert.Equal("item_moredmg_sel", GM.item2Btn.target.spriteName);
			FireAt(game, bob, 1f);
			// A plain hit from a default account leaves 90 (see the team test), so More Damage
			// raises the damage from 10 to 18.
			Assert.Equal(82, Got(bob, "healthUpdate").GetInt("newHealth"));
			Assert.Equal("item_empty", GM.item2Btn.target.spriteName);
			Next(game, bob);
			// Double shot adds two projectiles to the one fired before, making 3.
			Game.Do("GameManager.item3Btn");
			Fire(game, 1f);
			game.Run(0.6f);
			Assert.Equal(3, All(bob, "projectile").Length);
			Next(game, bob);
			// Bob's game hits Alice, then she drinks the bottle
			SFSObject hit = new SFSObject();
			hit.PutInt("userID", SmartFoxConnection.Connection.MySelf.Id);
			hit.PutInt("newHealth", 40);
			// Bob's game reports Alice at 40, and her bar shows 0.4.
			bob.Say("healthUpdate", hit);
			game.Run(0.1f);
			Assert.Equal(0.4f, Bar("Alice").sliderValue);
			// The bottle restores Alice to 100. The new health is sent to Bob and stored in her
			// "lifeStat" variable, and the item button is emptied.
			Game.Do("GameManager.item1Btn");
			game.Run(0.1f);
			Assert.Equal(1f, Bar("Alice").sliderValue);
			Assert.Equal(100, Got(bob, "healthUpdate").GetInt("newHealth"));
			Assert.Equal(100, bob.Sfs.LastJoinedRoom.GetUserByName("Alice").GetVariable("lifeStat").GetIntValue());
			Assert.Equal("item_empty", GM.item1Btn.target.spriteName);
		}
	}

	[Fact]
	public void J27_AShotOnTheGroundCarvesTheLevelExplodesLeavesABungeZoneAndTellsTheOthers()
	{
		using (Game game = new Game())
		{
			Opponent bob = game.StartMatch();
			// the map lies far behind the players: the shot's ray finds it by its layer
			GameObject.Find("Level").transform.position = new Vector3(0, 0, 300);
			Fire(game, 1f);
			game.Run(0.2f);
			ISFSObject impact = Got(bob, "tImpact");
			// A shot into the ground reports an impact on "Level" with bungeIndex 1, and the
			// projectile itself is destroyed.
			Assert.Equal("Level", impact.GetUtfString("objectName"));
			Assert.Equal(1, impact.GetInt("bungeIndex"));
			Assert.Equal(Got(bob, "projectile").GetUtfString("projectileName"), Got(bob, "destroy").GetUtfString("objectName"));
			Texture2D level = (Texture2D)GameObject.Find("Level").renderer.material.mainTexture;
			// texU and texV times the texture size give the hit pixel. Worked: texU 0.5 on a
			// 1024-wide texture is x 512.
			int x = (int)(impact.GetFloat("texU") * level.width), y = (int)(impact.GetFloat("texV") * level.height);
			// The crater is transparent at the hit pixel but solid 5 pixels below it, while
			// PixelLib's stored texture keeps the pixel solid.
			Assert.Equal(0f, level.GetPixel(x, y).a);
			Assert.Equal(1f, level.GetPixel(x, y - 5).a);
			Assert.Equal(1f, Game.Script<PixelLib>().levelTextures[0].texture.GetPixel(x, y).a);
			Assert.NotNull(GameObject.Find("Explosion(Clone)"));
			Vector3 zone = GameObject.Find("BungeZone(Clone)").transform.position;
			Assert.Equal(new Vector2(impact.GetFloat("posX"), impact.GetFloat("posY")), (Vector2)zone);
			// Bob steps into the bunge zone: hurt once, no explosion
			Move(bob, zone);
			game.Run(0.3f);
			Assert.Equal(95, Got(bob, "healthUpdate").GetInt("newHealth"));
			Assert.Single(All(bob, "healthUpdate"));
			Assert.Empty(All(bob, "explosion"));
			Move(bob, new Vector3(400, 40, 0));
			Next(game, bob);
			Fire(game, 1f);
			game.Run(0.3f);
			Assert.Equal(2, All(bob, "tImpact").Length);
			// A second shot at the same angle and charge passes through the carved hole and lands
			// more than 5 units lower.
			Assert.True(Got(bob, "tImpact").GetFloat("posY") < impact.GetFloat("posY") - 5);
		}
	}

	[Fact]
	public void J28_AHitDamagesByAttackAndDefensePaysTheShooterAndAKillRemovesTheVictim()
	{
		using (Game game = new Game())
		{
			// attack 20: Pirate Hat, Sun Glasses, Jolly Roger
			game.Server.Accounts["Alice"].glass = 6;
			game.Server.Accounts["Alice"].flag = 8;
			Opponent bob = game.StartMatch();
			// With Bob's defence at 50, the hit leaves him at 94, which is 6 damage.
			bob.SetVariables(new SFSUserVariable("defenseStat", 50));
			Aim(30);
			FireAt(game, bob, 1f);
			ISFSObject health = Got(bob, "healthUpdate");
			Assert.Equal(bob.Sfs.MySelf.Id, health.GetInt("userID"));
			Assert.Equal(94, health.GetInt("newHealth"));
			Assert.Equal(0.94f, Bar("Bob").sliderValue);
			Assert.Equal(1, All(bob, "explosion").Length);
			Assert.Equal("10", GM.scoreLabel.text);
			Assert.Equal("10", GameObject.Find("GoldScore(Clone)").GetComponent<UILabel>().text);
			// The hit pays Alice 10 gold (2000 to 2010) and no xp (350 stays).
			Assert.Equal(2010, game.Server.Accounts["Alice"].money);
			Assert.Equal(350, game.Server.Accounts["Alice"].xp);
			// With life 3, the next hit kills Bob.
			bob.SetVariables(new SFSUserVariable("lifeStat", 3));
			Next(game, bob);
			// the shot lands in both hit zones at once: one hit
			Fire(game, 1f);
			// Bob is placed exactly on the projectile, so it lies in both hit zones. Only one hit
			// is counted.
			Move(bob, GameObject.Find(Got(bob, "projectile").GetUtfString("projectileName")).transform.position);
			game.Run(0.1f);
			Assert.Equal(0, Got(bob, "healthUpdate").GetInt("newHealth"));
			Assert.Single(All(bob, "destroy"), d => d.GetUtfString("objectName") == "Bob");
			Assert.Null(GameObject.Find("Bob"));
			// The kill raises the score from 10 to 120 and the gold from 2010 to 2120, and it
			// gives 10 xp (350 to 360).
			Assert.Equal("120", GM.scoreLabel.text);
			Assert.Equal("10", GameObject.Find("XpScore(Clone)").GetComponent<UILabel>().text);
			Assert.Equal(2120, game.Server.Accounts["Alice"].money);
			Assert.Equal(360, game.Server.Accounts["Alice"].xp);
		}
	}

	[Fact]
	public void HighAndUltraHighAnglesAddTheirBonusToAHit()
	{
		using (Game game = new Game())
		{
			Opponent bob = game.StartMatch();
			// At 50° the same hit scores 30 instead of the 10 scored at 30°.
			Aim(50);
			FireAt(game, bob, 1f);
			Assert.Equal("30", GM.scoreLabel.text);
			Next(game, bob);
			// the example's weapon stops at 60°: a weapon that reaches 80°
			GameObject.Find("Alice").GetComponent<UserInputCollider>().weaponAngleMax = 80;
			Aim(75);
			FireAt(game, bob, 1f);
			// At 75° the hit adds 60, raising the score from 30 to 90 and the money from 2000 to
			// 2090.
			Assert.Equal("90", GM.scoreLabel.text);
			Assert.Equal(2090, game.Server.Accounts["Alice"].money);
		}
	}

	[Fact]
	public void InTeamDeathmatchATeammateIsSparedAndAnOpponentHit()
	{
		using (Game game = new Game())
		{
			game.Host("Alice", "Arena", "td", "_2v2");
			// Alice to team 2 before the others come: Bob 0, Carol 1, Dave 4 (her teammate)
			Game.Do("RoomManager.SwitchTeam");
			Opponent[] others = new[] { "Bob", "Carol", "Dave" }.Select(game.Join).ToArray();
			foreach (Opponent other in others)
			{
				other.Join("Arena");
				other.Ready();
			}
			Game.Do("RoomManager.OnReady");
			game.Run(0.5f);
			Opponent bob = others[0], dave = others[2];
			// Bob sees the spawn values 3 for Alice, 0 for Bob and 4 for Dave.
			Assert.Equal(new[] { 3, 0, 4 }, new[] { "Alice", "Bob", "Dave" }.Select(n => bob.Sfs.LastJoinedRoom.GetUserByName(n).GetVariable("sp").GetIntValue()));
			Aim(30);
			FireAt(game, dave, 1f);
			// A hit on the teammate Dave sends no health update and no explosion, and scores
			// nothing. The projectile is still destroyed.
			Assert.Empty(All(dave, "healthUpdate"));
			Assert.Empty(All(dave, "explosion"));
			Assert.Equal(Got(dave, "projectile").GetUtfString("projectileName"), Got(dave, "destroy").GetUtfString("objectName"));
			Assert.Equal("0", GM.scoreLabel.text);
			Next(game, dave);
			FireAt(game, bob, 1f);
			// A hit on Bob, of the other team, does the plain 10 damage.
			Assert.Equal(90, Got(bob, "healthUpdate").GetInt("newHealth"));
			Assert.Equal("10", GM.scoreLabel.text);
		}
	}

	[Fact]
	public void TheBungeStatAndTheBungeSpecialSizeTheImpactsShotOneTwoFiresFourAndATapExplodes()
	{
		using (Game game = new Game())
		{
			// Goggles: bunge 20
			game.Server.Accounts["Alice"].glass = 7;
			// Three pages right offer items 4, 5 and 6. Going by J13, item 4 is item_onetwo and
			// item 6 is item_explode, and they are picked onto item buttons 1 to 3.
			Opponent bob = Go(game, Room(game, "ffa"), "OnClickSelRight", "OnClickSelRight", "OnClickSelRight", "OnClickSel1", "OnClickSel2", "OnClickSel3");
			Game.Do("GameManager.item1Btn");
			Fire(game, 1f);
			game.Run(2f);
			Assert.Equal(3, All(bob, "projectile").Count(d => d.GetUtfString("projectileName").StartsWith("scatter")));
			// Default stats give bungeIndex 0 (J25). With the Goggles, every one of the four
			// impacts has 1.
			Assert.Equal(new[] { 1, 1, 1, 1 }, All(bob, "tImpact").Select(d => d.GetInt("bungeIndex")));
			Assert.Equal(ButtonState.Normal, GM.alternateShotButton.state);
			Next(game, bob);
			Game.Do("GameManager.item2Btn");
			Fire(game, 1f);
			Next(game, bob);
			// The second item raises the impact's bungeIndex to 2.
			Assert.Equal(2, Got(bob, "tImpact").GetInt("bungeIndex"));
			Game.Do("GameManager.item3Btn");
			Fire(game, 1f);
			// A tap while the third item's shot is in flight explodes it. The second tap adds
			// nothing, so exactly one explosion and 5 impacts are counted.
			FingerGestures.Tap(Vector2.zero, 1);
			game.Run(0.3f);
			FingerGestures.Tap(Vector2.zero, 1);
			Assert.Single(All(bob, "explosion"));
			Assert.Equal(5, All(bob, "tImpact").Length);
			Assert.Equal(Got(bob, "projectile").GetUtfString("projectileName"), Got(bob, "destroy").GetUtfString("objectName"));
		}
	}
}
