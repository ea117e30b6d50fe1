/*
 * Unit tests for individual scene scripts: shot power and aiming, per-map copies of the level
 * texture, the preloader, world limits, label flipping, sky scrolling, timed removal, explosion
 * sounds, player levels and item lists. Most tests build their objects inside Engine.Build, run
 * simulated time, and then check transforms, textures, component state and static fields. The
 * preloader tests share the Preloader and Hidden helpers, and the level-icon tests use Icon to
 * find a slot's sprite in the UI tree.
 */
using System.Collections.Generic;
using System.Linq;
using Sfs2X.Entities.Variables;
using Sfs2X.Requests;
using UnityEngine;
using Xunit;

public class OtherScriptsTests
{
	[Fact]
	public void J36_AnAimedDragShowsThePowerBarAndReleasingItLaunchesTheShotThatWay()
	{
		using (Game game = new Game())
		{
			game.StartMatch();
			ShootButtonAction button = null;
			// The projectile has gravity turned off, so its velocity stays as fired and can be
			// compared exactly. The power button covers the screen rectangle 0..100 by 0..100,
			// which contains the (50, 50) point that Hold presses.
			Engine.Build(() =>
			{
				GameObject end = new GameObject("WeaponEnd");
				end.tag = "WeaponEnd";
				GameObject shell = Engine.Prefab(new GameObject("Shell"));
				shell.AddComponent<Rigidbody>().useGravity = false;
				end.AddComponent<WeaponFire>().projectile = shell.transform;
				GameObject bar = new GameObject("PowerButton");
				bar.AddComponent<GUITexture>().pixelInset = new Rect(0, 0, 100, 100);
				button = bar.AddComponent<ShootButtonAction>();
				button.levelBar = new GameObject("PowerLevel").AddComponent<GUITexture>();
				button.stepIncrease = 400;
			});
			game.Run(0.1f);
			Hold(game, 0.5f);
			// A drag that does not start on the ship does not show the power button.
			FingerGestures.Drag(new Vector2(5, 715), new Vector2(100, 700), 4);
			Assert.False(button.guiTexture.enabled);
			Vector2[] aims = { new Vector2(100, 100), new Vector2(-60, 80) };
			float[] holds = { 1, 3 }, powers = { 48, 100 };
			for (int i = 0; i < 2; i++)
			{
				Vector2 player = Camera.main.WorldToScreenPoint(GameManager.Instance.playerCollider.transform.position);
				FingerGestures.Drag(player, player + aims[i], 5);
				Assert.True(button.guiTexture.enabled && button.levelBar.enabled);
				Assert.Equal(0, button.levelBar.pixelInset.width);
				Hold(game, holds[i]);
				Assert.False(button.guiTexture.enabled || button.levelBar.enabled);
				// Holding 1 s fills the bar to 400 pixels (stepIncrease × 1 s) and fires at speed
				// 48; holding 3 s gives 850 pixels, not 3 × 400, and speed 100.
				Assert.Equal(i == 0 ? 400 : 850, button.levelBar.pixelInset.width, 0);
				Rigidbody[] shots = Engine.Objects.Where(g => g.name == "Shell(Clone)").Select(g => g.rigidbody).ToArray();
				Assert.Equal(i + 1, shots.Length);
				// The velocity is the normalized aim times the power. Aim (100, 100) at 48 gives
				// about (33.94, 33.94); aim (-60, 80) at 100 gives (-60, 80).
				Vector3 v = aims[i].normalized * powers[i];
				Assert.Equal(v.x, shots[i].velocity.x, 2);
				Assert.Equal(v.y, shots[i].velocity.y, 2);
			}
			// the left stick aims at the weapon's 60°, then a press on the ship that doesn't move
			OuyaInputManager.SetAxis("LY", 1);
			game.Run(0.2f);
			OuyaInputManager.SetAxis("LY", 0);
			Vector2 ship = Camera.main.WorldToScreenPoint(GameManager.Instance.playerCollider.transform.position);
			// A zero-length press on the ship keeps the stick's 60° aim, so 48 at 60° gives about
			// (24, 41.57).
			FingerGestures.Drag(ship, ship, 0);
			Hold(game, 1);
			Vector3 last = Engine.Objects.Last(g => g.name == "Shell(Clone)").rigidbody.velocity;
			Assert.Equal(48 * Mathf.Cos(60 * Mathf.Deg2Rad), last.x, 2);
			Assert.Equal(48 * Mathf.Sin(60 * Mathf.Deg2Rad), last.y, 2);
			Assert.Null(Engine.LastException);
		}
	}

	/// <summary>
	/// Presses the mouse inside the power button for the given time through the Engine clock, then
	/// releases it. The extra 0.02 s lets the release fire the shot.
	/// </summary>
	static void Hold(Game game, float seconds)
	{
		Engine.SetMouse(new Vector3(50, 50, 0), true);
		Engine.Run(seconds);
		Engine.SetMouse(new Vector3(50, 50, 0), false);
		game.Run(0.02f);
	}

	[Fact]
	public void J37_EachMapGetsItsOwnCopyOfTheLevelTextureAndTheExplosionIsPublished()
	{
		using (Game game = new Game())
		{
			// Both maps get this one texture, so each map's copy must be independent of the other
			// and of the source.
			Texture2D level = new Texture2D(4, 4);
			level.SetPixel(1, 1, Color.white);
			GameObject explosion = Engine.Prefab(new GameObject("Explosion"));
			Engine.Build(() =>
			{
				new GameObject("PixelLib").AddComponent<PixelLib>().levelTextures = new destObj[0];
				foreach (string map in new[] { "Ground", "Tower" })
				{
					new GameObject(map).AddComponent<MeshRenderer>();
					TextureSetup setup = new GameObject("Setup" + map).AddComponent<TextureSetup>();
					setup.levelObjectName = map;
					setup.levelTexture = level;
					setup.impactTexture = new Texture2D(2, 2);
					setup.explosionPrefab = explosion;
				}
			});
			game.Run(0.1f);
			Texture2D ground = (Texture2D)GameObject.Find("Ground").renderer.material.mainTexture;
			Texture2D tower = (Texture2D)GameObject.Find("Tower").renderer.material.mainTexture;
			Assert.NotSame(level, ground);
			Assert.NotSame(ground, tower);
			// Clearing a pixel in Ground's copy must leave Tower's copy and the source white.
			ground.SetPixel(1, 1, Color.clear);
			Assert.Equal(Color.white, tower.GetPixel(1, 1));
			Assert.Equal(Color.white, level.GetPixel(1, 1));
			// The static TextureSetup.explosion holds the prefab given to the setups.
			Assert.Same(explosion, TextureSetup.explosion);
			Assert.Null(Engine.LastException);
		}
	}

	/// <summary>
	/// Builds a preloader whose display objects all start inactive, with the stars' renderer off,
	/// so the test can see what the preloader switches on. Some tests call it several times in one
	/// game.
	/// </summary>
	static InGameManager Preloader(bool testing)
	{
		InGameManager m = null;
		Engine.Build(() =>
		{
			m = new GameObject("Preloader").AddComponent<InGameManager>();
			m.thisGameName = "bionauts";
			m.testing = testing;
			m.loadingTex = Hidden("Loading");
			m.barOut = Hidden("BarOut");
			m.barIn = Hidden("BarIn");
			m.barBlack = Hidden("BarBlack").transform;
			m.stars = Hidden("Stars");
			m.stars.AddComponent<MeshRenderer>().enabled = false;
		});
		return m;
	}

	static GameObject Hidden(string name)
	{
		GameObject g = new GameObject(name);
		g.SetActive(false);
		return g;
	}

	[Fact]
	public void J38_ThePreloaderReadsTheHighScoreShowsTheLoadingBarThenOpensTitle()
	{
		using (Game game = new Game())
		{
			// The preloader reads the saved high score as it is built.
			PlayerPrefs.SetInt("High Score", 700);
			InGameManager m = Preloader(false);
			Assert.Same(m, InGameManager.instance);
			Assert.Equal(700, InGameManager.highscore);
			Assert.True(m.stars.activeSelf);
			Assert.False(m.barIn.activeSelf);
			game.Run(0.1f);
			// After 0.1 s the bar, frame, loading text and stars renderer are all on, and the
			// black bar sits at x 0.25 with an x scale of 1.
			Assert.True(m.barIn.activeSelf && m.barOut.activeSelf && m.loadingTex.activeSelf && m.stars.renderer.enabled);
			Assert.Equal(0.25f, m.barBlack.position.x);
			Assert.Equal(1f, m.barBlack.localScale.x);
			Assert.Equal(1f, Time.timeScale);
			Assert.Equal("login", Application.loadedLevelName);
			Engine.RegisterScene("Title", () => new GameObject("TitleScreen"));
			game.Run(0.1f);
			Assert.Equal("Title", Application.loadedLevelName);
			// The preloader object survives the switch to the Title scene.
			Assert.NotNull(GameObject.Find("Preloader"));
			InGameManager.highscore = 900;
			Application.Quit();
			// Quitting writes the in-memory high score back to "High Score".
			Assert.Equal(900, PlayerPrefs.GetInt("High Score"));
		}
	}

	[Fact]
	public void AWebBuildAwayFromItsHomeOpensHomeUnlessTesting_AndNoSavedHighScoreIsZero()
	{
		using (Game game = new Game())
		{
			// With no saved score, the preloader sets the high score to 0, overwriting this 5.
			InGameManager.highscore = 5;
			Application.platform = RuntimePlatform.WindowsWebPlayer;
			Application.srcValue = "bionauts.unity3d";
			// The upper-case URL still counts as home, so the host is matched without regard to
			// case.
			Application.absoluteURL = "HTTP://www.ArcadeHost.example/bionauts.unity3d";
			InGameManager home = Preloader(false);
			Assert.Null(Engine.OpenedURL);
			Assert.True(home.stars.activeSelf);
			Assert.Equal(0, InGameManager.highscore);

			Application.srcValue = "copy.unity3d";
			Assert.False(Preloader(false).stars.activeSelf);
			// A different file name counts as away from home: the stars stay off and the
			// lowercased home site is opened.
			Assert.Equal("http://www.arcadehost.example", Engine.OpenedURL);
			Engine.OpenedURL = null;
			Application.platform = RuntimePlatform.OSXWebPlayer;
			Application.srcValue = "bionauts.unity3d";
			Application.absoluteURL = "http://mirror.example/bionauts.unity3d";
			Assert.False(Preloader(false).stars.activeSelf);
			Assert.Equal("http://www.arcadehost.example", Engine.OpenedURL);
			// A later preloader that is not testing does not replace the first instance.
			Assert.Same(home, InGameManager.instance);

			Engine.OpenedURL = null;
			// A testing preloader opens nothing and becomes the instance.
			InGameManager tester = Preloader(true);
			Assert.Null(Engine.OpenedURL);
			Assert.Same(tester, InGameManager.instance);
		}
	}

	[Fact]
	public void J39_WorldLimitsClampAnObjectAndAnOrthographicCameraViewInside()
	{
		using (Game game = new Game())
		{
			WorldLimits ship = null, view = null;
			Engine.Build(() =>
			{
				ship = new GameObject("Ship").AddComponent<WorldLimits>();
				ship.minX = -100; ship.maxX = 100; ship.minY = -50; ship.maxY = 50; ship.minZ = 0; ship.maxZ = 0;
				Camera cam = new GameObject("Cam").AddComponent<Camera>();
				cam.orthographic = true;
				cam.orthographicSize = 90;
				view = cam.gameObject.AddComponent<WorldLimits>();
				view.useThisCamera = cam;
				view.minX = -500; view.maxX = 500; view.minY = -100; view.maxY = 300;
			});
			game.Run(0.05f);
			ship.transform.position = new Vector3(150, -80, 5);
			view.transform.position = new Vector3(480, -50, -10);
			game.Run(0.05f);
			// Each axis is clamped: (150, -80, 5) becomes (100, -50, 0).
			Assert.Equal(new Vector3(100, -50, 0), ship.transform.position);
			// The view is clamped so its edges stay inside the limits. The half height is 90, and
			// a result of 340 = 500 - 160 means a half width of 160. For y, -100 + 90 gives -10,
			// and on the other side 300 - 90 gives 210.
			Assert.Equal(340, view.transform.position.x, 3);
			Assert.Equal(-10, view.transform.position.y, 3);
			view.transform.position = new Vector3(-480, 250, -10);
			game.Run(0.05f);
			Assert.Equal(-340, view.transform.position.x, 3);
			Assert.Equal(210, view.transform.position.y, 3);
		}
	}

	[Fact]
	public void WorldLimitsRestoreOnlyTheAxesOutsideToTheLastPositionInside_AndAPerspectiveCameraIsLimitedAsAPoint()
	{
		using (Game game = new Game())
		{
			WorldLimits ship = null, eye = null, view = null;
			Engine.Build(() =>
			{
				ship = new GameObject("Ship").AddComponent<WorldLimits>();
				ship.resolution = WorldLimits.LimitResolution.Restore;
				ship.transform.position = new Vector3(10, 20, 0);
				ship.minX = -100; ship.maxX = 100; ship.minY = -50; ship.maxY = 50;
				Camera cam = new GameObject("Eye").AddComponent<Camera>();
				eye = cam.gameObject.AddComponent<WorldLimits>();
				eye.useThisCamera = cam;
				eye.maxX = 100;
				Camera ortho = new GameObject("Cam").AddComponent<Camera>();
				ortho.orthographic = true;
				ortho.orthographicSize = 90;
				view = ortho.gameObject.AddComponent<WorldLimits>();
				view.useThisCamera = ortho;
				view.resolution = WorldLimits.LimitResolution.Restore;
				view.minY = -100; view.maxY = 300;
			});
			game.Run(0.05f);
			ship.transform.position = new Vector3(150, 30, 0);
			eye.transform.position = new Vector3(150, 0, 0);
			game.Run(0.05f);
			// With Restore, only the axis that left the limits goes back to its last inside value:
			// x returns to 10 while y keeps 30.
			Assert.Equal(new Vector3(10, 30, 0), ship.transform.position);
			// A perspective camera is limited as a single point, with the default clamping, at
			// maxX 100.
			Assert.Equal(new Vector3(100, 0, 0), eye.transform.position);
			ship.transform.position = new Vector3(-150, 60, 2000);
			game.Run(0.05f);
			// When both x and y are outside, both are restored, and z returns to 0.
			Assert.Equal(new Vector3(10, 30, 0), ship.transform.position);
			// moved inside for a while, then out: back to where they were inside
			ship.transform.position = new Vector3(60, 0, 0);
			view.transform.position = new Vector3(0, 150, 0);
			game.Run(0.05f);
			ship.transform.position = new Vector3(120, 0, 0);
			view.transform.position = new Vector3(0, 250, 0);
			game.Run(0.05f);
			Assert.Equal(new Vector3(60, 0, 0), ship.transform.position);
			// The view's y of 250 would put its top edge at 340, above 300, so it goes back to
			// 150, whose top edge is at 240.
			Assert.Equal(new Vector3(0, 150, 0), view.transform.position);
		}
	}

	[Fact]
	public void J40_LabelsDoNotFlipWithTheShipTheSkyScrollsEffectsExpireAndExplosionsSound()
	{
		using (Game game = new Game())
		{
			Transform ship = null;
			Transform[] labels = new Transform[2];
			ScrollTexture sky = null;
			SoundManager mute = null;
			AudioClip boom = new AudioClip();
			Engine.Build(() =>
			{
				ship = new GameObject("Ship").transform;
				for (int i = 0; i < 2; i++)
				{
					labels[i] = new GameObject("Label" + i).transform;
					labels[i].parent = ship;
					labels[i].localScale = new Vector3(i + 1, 1, 1);
					// Label1 has a local x scale of 2, so the flip must keep its size and change
					// only the sign.
					labels[i].gameObject.AddComponent<NoFlip>().container = ship;
				}
				sky = new GameObject("Sky").AddComponent<ScrollTexture>();
				sky.gameObject.AddComponent<MeshRenderer>();
				new GameObject("Smoke").AddComponent<TimeToLive>().lifeSpan = 1;
				new GameObject("Debris").AddComponent<TimeToLive>().lifeSpan = 3;
				mute = new GameObject("Mute").AddComponent<SoundManager>();
				new GameObject("Sound").AddComponent<SoundManager>().explosionFx = boom;
			});
			ship.localScale = new Vector3(-1, 1, 1);
			game.Run(1.5f);
			// With the ship flipped, the labels' local x scales are negated, so their world scale
			// stays positive.
			Assert.Equal(-2, labels[1].localScale.x);
			Assert.True(labels[0].lossyScale.x > 0 && labels[1].lossyScale.x > 0);
			// Smoke, with a life span of 1 s, is gone after 1.5 s; Debris, with 3 s, lasts until
			// the next run brings the total to 3.5 s.
			Assert.Null(GameObject.Find("Smoke"));
			Assert.NotNull(GameObject.Find("Debris"));
			ship.localScale = Vector3.one;
			game.Run(2f);
			Assert.Equal(1, labels[0].localScale.x);
			Assert.Equal(2, labels[1].localScale.x);
			Assert.Null(GameObject.Find("Debris"));
			// The sky's texture offset in y grows by 0.025 per second of Time.time.
			Assert.Equal(0.025f * Time.time, sky.renderer.material.GetTextureOffset("_MainTex").y, 3);
			SoundManager.sharedSoundManager.PlayExplosion();
			SoundManager.sharedSoundManager.PlayExplosion();
			mute.PlayExplosion();
			// The shared manager is expected to be the one holding the clip, and it plays it once
			// per call. The manager without a clip plays nothing.
			Assert.Equal(new[] { boom, boom }, SoundManager.sharedSoundManager.audio.oneShots);
			Assert.Empty(mute.audio.oneShots);
		}
	}

	[Fact]
	public void J42_EachPlayersLevelIconFollowsTheirXp()
	{
		using (Game game = new Game())
		{
			Opponent bob = game.HostWithBob();
			bob.Ext("init", new Sfs2X.Entities.Data.SFSObject());
			game.Run(0.5f);
			// After "init", Alice is level 3.
			Assert.Equal(3, StaticData.me.level);
			Assert.Equal("wooden_trident", Icon("Avatar11").spriteName);
			Assert.Equal("wooden_staff", Icon("Avatar21").spriteName);
			Assert.Equal(1f, Icon("Avatar21").alpha);
		}
	}

	static UISprite Icon(string slot)
	{
		// Finds the level icon under a slot in the fixed UI path; GameObject.Find returns null if
		// the path is missing.
		return GameObject.Find("/UI Root (2D)/Camera/Anchor/" + slot + "/Icon/PlayerLevel").GetComponent<UISprite>();
	}

	[Fact]
	public void LevelsStartAtTheirMinimumXpAndUnknownLevelsGetTheFirstIcon()
	{
		using (Game game = new Game())
		{
			game.LogIn("Alice");
			// 100 xp starts level 2 and 7800 starts level 13; levels stop at 13, even for 100000
			// xp.
			int[] xp = { 0, 99, 100, 7799, 7800, 100000 }, level = { 1, 1, 2, 12, 13, 13 };
			for (int i = 0; i < xp.Length; i++)
				Assert.Equal(level[i], PlayerLevelManager.GetPlayerLevelByXP(xp[i]));
			Assert.Equal("gold_crown_gem", PlayerLevelManager.GetPlayerLevelIcon(13));
			// Levels outside 1..13 get wooden_staff, the first icon.
			Assert.Equal("wooden_staff", PlayerLevelManager.GetPlayerLevelIcon(0));
			Assert.Equal("wooden_staff", PlayerLevelManager.GetPlayerLevelIcon(14));
		}
	}

	[Fact]
	public void J43_ItemsAreFoundByIndexAndImageAndTheLobbySavesThePlayersVariables()
	{
		using (Game game = new Game())
		{
			game.LogIn("Alice");
			Assert.Equal("pirate_hat", StaticData.allItems.GetItem(0).image);
			Assert.Equal("White Flag", StaticData.allItems.GetItem(8).name);
			Assert.Equal(5, StaticData.allItems.GetItemIdByImageName("golden_armor"));
			// An unknown image name gives id 0.
			Assert.Equal(0, StaticData.allItems.GetItemIdByImageName("golden_crown"));
			// Alice's own item list has id 1 at index 0 and id 3 at index 1.
			Assert.Equal(1, StaticData._myItems.GetItem(0));
			Assert.Equal(3, StaticData._myItems.GetItem(1));
			SmartFoxConnection.Connection.Send(new SetUserVariablesRequest(new List<UserVariable>
				{ new SFSUserVariable("ship", 4), new SFSUserVariable("money", 1500), new SFSUserVariable("mood", 7) }));
			game.Run(0.2f);
			Game.Do("Lobby.LeaveNow");
			game.Run(0.2f);
			// Leaving the lobby saves the ship and money variables to the account, then quits the
			// application.
			Assert.Equal(4, game.Server.Accounts["Alice"].ship);
			Assert.Equal(1500, game.Server.Accounts["Alice"].money);
			Assert.True(Engine.HasQuit);
		}
	}

	[Fact]
	public void ItemListsFollowAddedItems_AndOnlyThePlayersOwnVariablesAreWrapped()
	{
		using (Game game = new Game())
		{
			game.LogIn("Alice");
			Assert.Equal(3, StaticData._myItems.GetItem(1));
			StaticData._myItems.Add(7, 1);
			// Added items are appended, so item 7 lands at index 2.
			Assert.Equal(7, StaticData._myItems.GetItem(2));
			Assert.Equal(0, StaticData.allItems.GetItemIdByImageName("crown"));
			StaticData.allItems.Add(10, new StaticData.item { id = 10, image = "crown" });
			Assert.Equal(10, StaticData.allItems.GetItemIdByImageName("crown"));
			// The new item lands at index 9 of the full list, and an image lookup finds it by its
			// id.
			Assert.Equal(10, StaticData.allItems.GetItem(9).id);
			var wrapped = StaticData.WrapRelevantVariables(new List<UserVariable>
				{ new SFSUserVariable("level", 3), new SFSUserVariable("xp", 350), new SFSUserVariable("sp", 2), new SFSUserVariable("glass", 6) });
			// Only glass, level and xp are kept; sp is dropped.
			Assert.Equal(new[] { "glass", "level", "xp" }, wrapped.GetKeys().OrderBy(k => k));
			Assert.Equal(350, wrapped.GetInt("xp"));
		}
	}
}
