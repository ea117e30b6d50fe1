// The example's scenes: what each scene file of the game would hold. Each builder creates the
// scene scripts and fills their serialized fields as the scene would: NGUI widgets, prefabs,
// the avatar hierarchy, the level's collidable textured platform, blank placeholder art.
using System;
using System.Collections.Generic;
using System.Reflection;
using Sfs2X.Entities.Data;
using UnityEngine;

public static class Scenes
{
	/// <summary>
	/// All seven names share the one Level builder, so every map loads the same flat test platform.
	/// </summary>
	public static readonly string[] LevelScenes = new string[] { "zen", "shuttle", "robin", "metropolis", "medieval", "ferris", "dragons" };

	public static void Register()
	{
		// Three scene names lead to the Login builder, so loading startup or localStart gives the
		// same login scene.
		Engine.RegisterScene("login", Login);
		Engine.RegisterScene("startup", Login);
		Engine.RegisterScene("localStart", Login);
		Engine.RegisterScene("lobby", Lobby);
		Engine.RegisterScene("gameroom", GameRoom);
		Engine.RegisterScene("shop", Shop);
		foreach (string level in LevelScenes)
			Engine.RegisterScene(level, Level);
		// For each catalogue image this registers a material, and a 1x1 texture, both named after
		// the image. Scripts that load an item's art by its image string then find it. The names
		// come from SampleData.Items, so the two lists cannot drift apart.
		ISFSArray items = SampleData.Items();
		for (int i = 0; i < items.Count; i++)
		{
			string image = items.GetSFSObject(i).GetUtfString("image");
			Material material = new Material();
			material.name = image;
			material.mainTexture = new Texture2D(1, 1) { name = image };
			Engine.RegisterResource(image, material);
		}
		// The floating score prefabs are registered as resources, not built into any scene.
		Engine.RegisterResource("XpScore", FloatingScore("XpScore"));
		Engine.RegisterResource("GoldScore", FloatingScore("GoldScore"));
	}

	// The live scene script of that type name.
	public static MonoBehaviour FindScript(string typeName)
	{
		// FindScript compares only the bare type name, with no namespace. It returns the first
		// match in Engine.Objects order, or null if no live object has that script.
		foreach (GameObject go in Engine.Objects)
		{
			foreach (MonoBehaviour script in go.GetComponents<MonoBehaviour>())
			{
				if (script.GetType().Name == typeName)
					return script;
			}
		}
		return null;
	}

	static void Login()
	{
		// The server fields point at SampleData's host and port, the same ones NewServer listens
		// on.
		Login login = Child("Login", Root()).AddComponent<Login>();
		login.serverName = SampleData.Host;
		login.serverPort = SampleData.Port;
		Fill(login, login.transform);
	}

	static void Lobby()
	{
		Transform root = Root();
		// This is a template made into a prefab. The Lobby clones it for each listed player, and
		// its UIButtonMessage is set to call StartChat on a click.
		GameObject listedUser = Prefab(new GameObject("ListedUser"));
		listedUser.AddComponent<UILabel>();
		listedUser.AddComponent<StartPrivateChat>();
		listedUser.AddComponent<UIButtonMessage>().functionName = "StartChat";

		Lobby lobby = Child("Lobby", root).AddComponent<Lobby>();
		lobby.listedUserPrefab = listedUser;
		// These fields are set by hand before Fill. Make refuses the AvatarManager and
		// PrivateChatManager types, and Fill skips fields that are already set.
		lobby.avatarManager = AvatarManagerFor(root);
		lobby.guiPlayer = Avatar("GUIPlayer", root);
		lobby.privChat = PrivateChat(root);
		// Each "field=Method" pair wires that button, which Fill has just created, to call the
		// named Lobby method when clicked.
		Fill(lobby, lobby.transform, "ffa=FFA", "td=TD", "_1v1=Set1v1", "_2v2=Set2v2", "_3v3=Set3v3", "allUsers=AllUsers", "allFriends=JustFriends");
		// This must come after Fill, which is what creates the allUsers button.
		lobby.allUsers.state = ButtonState.Pressed;
	}

	static void GameRoom()
	{
		Transform root = Root();
		Transform anchor = Child("Anchor", Child("Camera", root).transform).transform;
		// Every slot gets the same hierarchy under Camera/Anchor: a sprite, a dressed avatar, a
		// clickable name label and a level icon.
		foreach (string slot in new string[] { "Avatar11", "Avatar12", "Avatar13", "Avatar21", "Avatar22", "Avatar23" })
		{
			Transform avatar = Child(slot, anchor).transform;
			Child("Sprite (x)", avatar).AddComponent<UISprite>();
			Avatar("GUIPlayer", Child("player", avatar).transform);
			GameObject playerName = Child("PlayerName", avatar);
			playerName.AddComponent<UILabel>();
			playerName.AddComponent<StartPrivateChat>();
			playerName.AddComponent<UIButtonMessage>().functionName = "StartChat";
			Child("PlayerLevel", Child("Icon", avatar).transform).AddComponent<UISprite>();
		}
		RoomManager roomManager = Child("RoomManager", root).AddComponent<RoomManager>();
		// RoomManager is given the GameObject that holds the AvatarManager, not the component
		// itself.
		roomManager.avatarManagerHost = AvatarManagerFor(root).gameObject;
		roomManager.privChat = PrivateChat(root);
		Fill(roomManager, roomManager.transform);
		NetworkManager networkManager = Child("NetworkManager", root).AddComponent<NetworkManager>();
		// This reads roomManager.message, which only exists once Fill has run for roomManager, so
		// the two managers show messages on the same MessageGUI.
		networkManager.message = roomManager.message;
		Fill(networkManager, networkManager.transform);
	}

	static void Shop()
	{
		Transform root = Root();
		OuyaGameObject ouya = Child("OuyaGameObject", root).AddComponent<OuyaGameObject>();
		ouya.Purchasables = new string[] { "bionauts50k", "bionauts100k", "bionauts200k", "bionauts500k" };

		GameObject userItem = Prefab(new GameObject("UserItem"));
		userItem.AddComponent<UIDragObject>();
		userItem.AddComponent<UIButtonMessage>().functionName = "OnItemClick";
		// The item's Icon sprite goes to UserItemSelect. Its OnItemClick, sent by the
		// UIButtonMessage, passes that sprite to Shop.Instance.ItemClicked.
		userItem.AddComponent<UserItemSelect>().mySprite = Child("Icon", userItem.transform).AddComponent<UISprite>();
		Child("Name", userItem.transform).AddComponent<UILabel>();

		Shop shop = Child("Shop", root).AddComponent<Shop>();
		shop.userItemPrefab = userItem;
		shop.avatarManager = AvatarManagerFor(root);
		shop.guiPlayer = Avatar("GUIPlayer", root);
		shop.guiPlayerTryItOn = Avatar("GUIPlayerTryItOn", root);
		// Fill also works on a plain serializable object, because it only reflects public fields.
		// Each panel's widgets end up under Panel1 to Panel4.
		shop.panels = new Shop.PanelStructure[4];
		for (int i = 0; i < 4; i++)
		{
			shop.panels[i] = new Shop.PanelStructure();
			Fill(shop.panels[i], Child("Panel" + (i + 1), root).transform);
		}
		// FilterHat and the other filter buttons are wired here. Panels get no button calls
		// because Fill casts the script to Component when wiring buttons.
		Fill(shop, shop.transform, "FilterHat=SetHatFilter", "FilterGlass=SetGlassesFilter", "FilterArmor=SetArmorFilter", "FilterFlag=SetFlagFilter");
		shop.FilterHat.state = ButtonState.Pressed;
	}

	// A level scene: the map's platform, the players, the projectiles, the camera.
	static void Level()
	{
		// Gravity is set once per level load, as a scene's physics settings would be.
		Physics.gravity = new Vector3(0, -100, 0);
		Transform root = Root();
		GameObject camera = new GameObject("Main Camera");
		camera.tag = "MainCamera";
		camera.transform.position = new Vector3(0, 0, -100);
		Camera cam = camera.AddComponent<Camera>();
		cam.orthographic = true;
		cam.orthographicSize = 200;
		camera.AddComponent<OrthoCameraController>().desiredSize = 200;

		// 1000 x 500 units, 5 units a pixel: opaque ground below y = 0, clear sky above
		Texture2D levelTexture = new Texture2D(200, 100);
		// Only rows 0 to 49 are painted white, the lower half of the 200x100 texture. At 5 units a
		// pixel on a 500-unit-high platform centred at y = 0, row 49 spans y -5 to 0.
		for (int y = 0; y < 50; y++)
			for (int x = 0; x < 200; x++)
				levelTexture.SetPixel(x, y, Color.white);
		levelTexture.Apply();
		GameObject platform = new GameObject("Level");
		// PlayerBehaviors.levelMask and Projectile.levelLayer both test 1 << this layer, so the
		// platform must sit on the layer named "Level".
		platform.layer = LayerMask.NameToLayer("Level");
		platform.transform.position = new Vector3(0, 0, 10);
		platform.transform.localScale = new Vector3(1000, 500, 1);
		platform.AddComponent<MeshRenderer>();
		platform.AddComponent<BoxCollider>();
		PixelLib pixelLib = new GameObject("PixelLib").AddComponent<PixelLib>();
		destObj level = new destObj();
		level.texture = levelTexture;
		level.platform = new GameObject[] { platform };
		pixelLib.levelTextures = new destObj[] { level };
		pixelLib.shipImpact = Impact(4);
		pixelLib.shipImpact1 = Impact(4);
		// These are four blank masks of growing size, 4, 6, 8 and 10 pixels, each with its own
		// explosion prefab.
		pixelLib.impactLevels = new ImpactMask[] { Impact(4), Impact(6), Impact(8), Impact(10) };

		GameObject localPlayer = LevelAvatar("Player");
		AvatarManager avatarManager = AvatarManagerFor(root);
		// PlayerBehaviors is only added here, after AvatarManagerFor has created the manager.
		Behaviors(localPlayer);
		avatarManager.gameplayMode = true;
		avatarManager.localCamera = cam;
		avatarManager.localPlayer = localPlayer;
		GameObject avatar = LevelAvatar("Avatar");
		Behaviors(avatar);
		// The template gets its behaviours before it becomes a prefab, so every remote avatar
		// cloned from it carries PlayerBehaviors too.
		avatarManager.avatarPrefab = Prefab(avatar);
		avatarManager.spawnPoints = new GameObject[6];
		for (int i = 0; i < 6; i++)
		{
			GameObject spawn = Child("SpawnPoint" + i, root);
			// Spawns 0 to 2 sit at x -300, -200, -100 and spawns 3 to 5 at 300, 200, 100, all at y
			// 40 above the ground. The right-hand three get x scale -1, which mirrors them.
			spawn.transform.position = new Vector3(i < 3 ? -300 + 100 * i : 300 - 100 * (i - 3), 40, 0);
			spawn.transform.localScale = new Vector3(i < 3 ? 1 : -1, 1, 1);
			avatarManager.spawnPoints[i] = spawn;
		}

		GameManager gameManager = Child("GameManager", root).AddComponent<GameManager>();
		gameManager.playBe = localPlayer.GetComponent<PlayerBehaviors>();
		gameManager.playerCollider = localPlayer.GetComponent<UserInputCollider>();
		// These paths must match the names Avatar and LevelAvatar give their children, or Find
		// returns null.
		gameManager.weaponPivot = localPlayer.transform.Find("WeaponRotationPivot");
		gameManager.muzzle = localPlayer.transform.Find("WeaponContainer/WeaponMuzzle");
		gameManager.cannonBallPrefab = Shot("CannonBall");
		gameManager.missilePrefab = Shot("Missile");
		gameManager.stingerPrefab = Shot("Stinger");
		gameManager.drillPrefab = Shot("Drill");
		gameManager.inkPrefab = Shot("Ink");
		gameManager.bubblePrefab = Shot("Bubble");
		gameManager.dummyCannonBall = Prefab(new GameObject("DummyCannonBall"));
		gameManager.dummyMissile = Prefab(new GameObject("DummyMissile"));
		gameManager.dummyStinger = Prefab(new GameObject("DummyStinger"));
		gameManager.dummyDrill = Prefab(new GameObject("DummyDrill"));
		gameManager.dummyInk = Prefab(new GameObject("DummyInk"));
		gameManager.dummyBubble = Prefab(new GameObject("DummyBubble"));
		gameManager.bungeZones = new Projectile[4];
		for (int i = 0; i < 4; i++)
			gameManager.bungeZones[i] = BungeZone(20 + 10 * i);
		Fill(gameManager, gameManager.transform, "alternateShotButton=ShotType", "item1Btn=Item1Toogle", "item2Btn=Item2Toogle", "item3Btn=Item3Toogle");
		// The sliders exist only after Fill, so their receivers and callbacks are wired here.
		gameManager.musicSlider.eventReceiver = gameManager.gameObject;
		gameManager.musicSlider.functionName = "OnMusic";
		gameManager.sfxSlider.eventReceiver = gameManager.gameObject;
		gameManager.sfxSlider.functionName = "OnSFX";
		gameManager.chargeBar.sliderValue = 0;

		NetworkManager networkManager = Child("NetworkManager", root).AddComponent<NetworkManager>();
		// The NetworkManager shares the GameManager's MessageGUI and NGUIFading, both made by Fill
		// just above.
		networkManager.message = gameManager.message;
		networkManager.fading = gameManager.fading;
	}

	// The avatar that AvatarManager dresses: body parts, weapon, ship animation layers.
	static GameObject Avatar(string name, Transform parent)
	{
		GameObject avatar = Child(name, parent);
		Transform bodyGroup = Child("BodyGroup", avatar.transform).transform;
		// Each body part name gets its own MeshRenderer, so every part can take a separate
		// material.
		foreach (string part in new string[] { "body", "head", "flag", "glasses", "hat" })
			Child(part, bodyGroup).AddComponent<MeshRenderer>();
		Transform weaponContainer = Child("WeaponContainer", avatar.transform).transform;
		Child("weapon", weaponContainer).AddComponent<UISprite>();
		Child("WeaponMuzzle", weaponContainer);
		Transform animations = Child("Animations", Child("ship", avatar.transform).transform).transform;
		Child("Layer0", animations).AddComponent<UISprite>();
		Child("Layer1", Child("Layer1Container", animations).transform).AddComponent<UISprite>();
		return avatar;
	}

	// A player in a level: the avatar with its hull, body, aim, health bar and hit zones.
	static GameObject LevelAvatar(string name)
	{
		// With a null parent the avatar becomes a root object, and Behaviors and the GameManager
		// then find its children by name.
		GameObject avatar = Avatar(name, null);
		avatar.tag = "Player";
		avatar.layer = LayerMask.NameToLayer("Player");
		GameObject hull = Child("Hull", avatar.transform);
		hull.transform.localScale = new Vector3(24, 24, 1);
		hull.AddComponent<MeshRenderer>();
		avatar.AddComponent<Rigidbody>();
		// The collider matches the hull's 24x24 scale, with 4 units of depth.
		avatar.AddComponent<BoxCollider>().size = new Vector3(24, 24, 4);
		Child("aimGauge", avatar.transform);
		Transform pivot = Child("WeaponRotationPivot", avatar.transform).transform;
		Child("pPlane1", pivot);
		GameObject health = Child("Health", avatar.transform);
		health.AddComponent<UISlider>();
		Child("Foreground", health.transform).AddComponent<UISlicedSprite>();
		// The zone's tag equals its name. PlayerHit covers the full 24-unit hull, and the 8-unit
		// PerfectHit sits inside it.
		HitZone("PlayerHit", avatar.transform, 24);
		HitZone("PerfectHit", avatar.transform, 8);

		UserInputCollider input = avatar.AddComponent<UserInputCollider>();
		input.weaponPivot = pivot;
		input.weaponContainer = avatar.transform.Find("WeaponContainer");
		input.angleLabel = Child("angle", avatar.transform).AddComponent<UILabel>();
		return avatar;
	}

	// Added after the AvatarManager (its script execution order): Start reads the ship AvatarManager.Start sets.
	static void Behaviors(GameObject avatar)
	{
		PlayerBehaviors behaviors = avatar.AddComponent<PlayerBehaviors>();
		// The mask is a single bit for the Level layer, the layer the platform is placed on.
		behaviors.levelMask = 1 << LayerMask.NameToLayer("Level");
		behaviors.boundShape = PlayerBehaviors.BoundType.Circle;
		behaviors.meshRender = avatar.transform.Find("Hull").GetComponent<MeshRenderer>();
		behaviors.inputManager = avatar.GetComponent<UserInputCollider>();
		behaviors.showBounds = false;
	}

	static void HitZone(string tag, Transform parent, float size)
	{
		GameObject zone = Child(tag, parent);
		zone.tag = tag;
		BoxCollider box = zone.AddComponent<BoxCollider>();
		box.size = new Vector3(size, size, 1);
		box.isTrigger = true;
	}

	static GameObject Shot(string name)
	{
		GameObject shot = Prefab(new GameObject(name));
		shot.transform.localScale = new Vector3(6, 6, 1);
		shot.AddComponent<MeshRenderer>();
		shot.AddComponent<Rigidbody>();
		shot.AddComponent<ConstantForce>();
		shot.AddComponent<BoxCollider>().isTrigger = true;
		shot.AddComponent<Projectile>().levelLayer = 1 << LayerMask.NameToLayer("Level");
		// A shot that hits nothing is still removed by TimeToLive after 20 seconds.
		shot.AddComponent<TimeToLive>().lifeSpan = 20;
		return shot;
	}

	static Projectile BungeZone(float size)
	{
		GameObject zone = Prefab(new GameObject("BungeZone"));
		zone.transform.localScale = new Vector3(size, size, 1);
		zone.AddComponent<BoxCollider>().isTrigger = true;
		Projectile bunge = zone.AddComponent<Projectile>();
		// A bunge zone is a Projectile in bunge mode with attack strength 5, and it lasts one
		// second.
		bunge.bungeMode = true;
		bunge.attackStrength = 5;
		zone.AddComponent<TimeToLive>().lifeSpan = 1;
		return bunge;
	}

	// A blank transparent impact mask with its explosion effect.
	static ImpactMask Impact(int size)
	{
		ImpactMask impact = new ImpactMask();
		impact.Mask = new Texture2D(size, size);
		impact.ExplosionEffect = Prefab(new GameObject("Explosion"));
		impact.ExplosionEffect.AddComponent<TimeToLive>().lifeSpan = 1;
		return impact;
	}

	static GameObject FloatingScore(string name)
	{
		GameObject score = Prefab(new GameObject(name));
		score.AddComponent<ScoreController>().label = score.AddComponent<UILabel>();
		return score;
	}

	static AvatarManager AvatarManagerFor(Transform root)
	{
		AvatarManager avatarManager = Child("AvatarManager", root).AddComponent<AvatarManager>();
		avatarManager.gameplayMode = false;
		Fill(avatarManager, avatarManager.transform);
		return avatarManager;
	}

	static PrivateChatManager PrivateChat(Transform root)
	{
		PrivateChatManager privateChat = Child("PrivateChat", root).AddComponent<PrivateChatManager>();
		Fill(privateChat, privateChat.transform);
		privateChat.busyModeToggle.eventReceiver = privateChat.gameObject;
		privateChat.busyModeToggle.functionName = "OnBusyToggle";
		return privateChat;
	}

	// Gives every empty widget field of a script (or a serializable part of it) an object of
	// its own, named as the field; "field=Method" makes that button call the script's method.
	static void Fill(object script, Transform parent, params string[] buttonCalls)
	{
		// Fill covers public instance fields only. A field counts as empty when it is null or when
		// it holds a destroyed Unity object, which Unity's overloaded == treats as null.
		foreach (FieldInfo field in script.GetType().GetFields(BindingFlags.Public | BindingFlags.Instance))
		{
			object value = field.GetValue(script);
			if (value == null || (value is UnityEngine.Object && (UnityEngine.Object)value == null))
			{
				value = Make(field.FieldType, field.Name, parent);
				// When Make returns null the field stays empty, and the caller must set it by
				// hand.
				if (value != null)
					field.SetValue(script, value);
			}
		}
		foreach (string call in buttonCalls)
		{
			string[] parts = call.Split('=');
			// Each named field must exist and hold a UIImageStateButton, and the script must be a
			// Component. Otherwise this line throws.
			UIImageStateButton button = (UIImageStateButton)script.GetType().GetField(parts[0]).GetValue(script);
			// The button's targetObj is the script's own GameObject, so a click sends the method
			// name to the script that owns the button.
			button.targetObj = ((Component)script).gameObject;
			button.functionName = parts[1];
		}
	}

	static object Make(Type type, string name, Transform parent)
	{
		// Material and Transform get plain instances. Renderer is abstract, so MeshRenderer stands
		// in for it.
		if (type == typeof(Material))
			return new Material();
		if (type == typeof(Transform))
			return Child(name, parent).transform;
		if (type == typeof(Renderer))
			type = typeof(MeshRenderer);
		// For non-components, abstract types, Camera, AvatarManager and PrivateChatManager, Make
		// returns null so that Fill leaves the field alone.
		if (!typeof(Component).IsAssignableFrom(type) || type.IsAbstract || type == typeof(Camera) || type == typeof(AvatarManager) || type == typeof(PrivateChatManager))
			return null;
		GameObject go = Child(name, parent);
		Component component = go.AddComponent(type);
		// Some widgets need a companion on the same object, such as a label, a sprite, or a
		// slider's Foreground child, which they take here.
		if (component is UITextList)
			((UITextList)component).textLabel = go.AddComponent<UILabel>();
		else if (component is MessageGUI)
			((MessageGUI)component).label = go.AddComponent<UILabel>();
		else if (component is NGUIFading)
			((NGUIFading)component).curtain = go.AddComponent<UISprite>();
		else if (component is UISlider)
			Child("Foreground", go.transform).AddComponent<UISlicedSprite>();
		else if (component is UIImageStateButton)
		{
			UIImageStateButton button = (UIImageStateButton)component;
			button.target = go.AddComponent<UISprite>();
			// Sprite names come from the field name. For example, FilterHat shows "FilterHat" when
			// normal and "FilterHat_sel" when pressed.
			button.normalSprite = name;
			button.pressedSprite = name + "_sel";
		}
		return component;
	}

	static Transform Root()
	{
		// Each builder makes its own new root object.
		return new GameObject("UI Root (2D)").transform;
	}

	static GameObject Child(string name, Transform parent)
	{
		GameObject go = new GameObject(name);
		// A null parent leaves the object at the scene's root.
		if (parent != null)
			go.transform.parent = parent;
		return go;
	}

	static GameObject Prefab(GameObject go)
	{
		Engine.Prefab(go);
		return go;
	}
}
