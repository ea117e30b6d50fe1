/*
 * Builds and dresses one avatar per user in the last joined SmartFox room when the scene starts,
 * reusing the scene's localPlayer for our own user and instantiating avatarPrefab for everyone
 * else. Each avatar is placed at the spawn point named by the user's "sp" variable. Its look comes
 * from ModifyAvatar, which reads the user's body, head, flag, glasses, hat, weapon and ship
 * variables. ModifyAvatar applies part materials through SetAvatarRendererMaterial, places the
 * weapon through SetWeaponProperties and its per-ship lookup switches, and sets the ship sprite
 * atlas through SetAvatarUIAtlas. ShootingNow and the AnimationLayer methods briefly swap sprites
 * while a ship fires. Awake publishes the instance, and Start records the local user's ship type
 * and bunge bonus in static fields.
 */
using UnityEngine;
using Sfs2X;
using Sfs2X.Entities;
using Sfs2X.Entities.Data;
using Sfs2X.Entities.Variables;

public class AvatarManager : MonoBehaviour
{
	public UIAtlas buzzShooting;
	public UIAtlas inkShooting;
	public UIAtlas leapShooting;
	public UIAtlas oinkShooting;
	public UIAtlas seaShooting;
	
	public Camera localCamera;
	public GameObject localPlayer;
	public GameObject avatarPrefab;
	
	public Material defaultHead;
	public Material defaultBody;
	public Material defaultEmpty;
	
	public UIAtlas buzz0;
	public UIAtlas ink0;
	public UIAtlas leap0;
	public UIAtlas oink0;
	public UIAtlas pegLeg0;
	public UIAtlas sea0;
	public UIAtlas mole0;
	
	public GameObject[] spawnPoints;
	public bool gameplayMode = true;
	
	private SmartFox smartFox;
	
	/// <summary>
	/// Applied to the health slider's "Foreground" sprite for avatars at spawn index 3 or higher in
	/// rooms whose "group" variable is "TD".
	/// </summary>
	private Color teamTwoColor = new Color(0f, 0.5f, 1f, 1f); // blue
	
	/// <summary>
	/// Set only in Start, from the local user's "bungeStat" variable.
	/// </summary>
	public static int PlayerBungeBonus;
	
	/// <summary>
	/// Assigned in Awake, so if more than one AvatarManager exists, the last one to wake wins.
	/// </summary>
	public static AvatarManager Instance { get; set; }
	
	// Stores our current ship type at all times:
	public static Ships PlayerShipType { get; set; }
	
	void Awake()
	{
		Instance = this;
	}
	
	// Called when a new scene is loaded:
	void Start()
	{
		// only continue if gameplay mode is enabled.
		// only continue if we have a valid prefab.
		if (!gameplayMode || avatarPrefab == null)
		{
			return;
		}
		
		// Get a reference to the SmartFox client instance
		smartFox = SmartFoxConnection.Connection;
		
		// Start needs an existing connection and a joined room; without either it logs a message
		// and creates no avatars.
		if (smartFox == null)
		{
			Debug.Log("Avatars requested, but no server connection object exists.");
			return;
		}
		
		// Get a reference to the last joined room
		Room room = smartFox.LastJoinedRoom;
		
		if (room == null)
		{
			Debug.Log("Avatars requested, but no Room object exists.");
			return;
		}
		
		// Get all users in the room and create a character for each
		int spawnIndex = 0;
		// spawnIndex is declared outside the loop, so a user without "sp" reuses the previous
		// user's index. For example, if A has sp=3 and the next user B has none, B also spawns at
		// point 3; a first user with no "sp" gets 0.
		foreach (User u in room.UserList)
		{
			// 'sp' is our spawn point index.
			// this data is stored in the user's properties when the level starts.
			
			if (u.GetVariable("sp") != null)
			{
				spawnIndex = u.GetVariable("sp").GetIntValue();
				Debug.Log(u.Name + " spawn index: " + spawnIndex);
			}
			else
			{
				Debug.Log(u.Name + " had no spawn index.");
			}
			
			GameObject a;
			
			// The local user's avatar already exists in the scene, so it is dressed and moved
			// rather than instantiated.
			if(u.IsItMe)
			{
				a = localPlayer;
			}
			else
			{
				a = Instantiate(avatarPrefab) as GameObject;
			}
			
			// set avatar components.
			ModifyAvatar(a, u.GetVariable("body").GetIntValue(), u.GetVariable("head").GetIntValue(), u.GetVariable("flag").GetIntValue(), u.GetVariable("glass").GetIntValue(), u.GetVariable("hat").GetIntValue(), u.GetVariable("weapon").GetIntValue(), u.GetVariable("ship").GetIntValue());
			
			// By this point the avatar has been dressed from the user's seven appearance
			// variables; any of them missing would throw before this line.
			a.name = u.Name;
			
			// spawnIndex must be a valid index into spawnPoints, or this throws
			// IndexOutOfRangeException.
			a.transform.position = spawnPoints[spawnIndex].transform.position;
			
			// A negative x scale on a spawn point marks a left-facing spawn; the avatar receives
			// SpawnLeft and then SpawnStop.
			if(spawnPoints[spawnIndex].transform.localScale.x < 0)
			{
				a.SendMessage("SpawnLeft");
				a.SendMessage("SpawnStop");
			}
			
			// Example: in a "TD" room, an avatar at spawn index 4 gets a blue bar, while one at
			// index 2 keeps the prefab's colour. The empty catch means a missing "Foreground"
			// child simply leaves the colour unchanged.
			if(room.GetVariable("group").GetStringValue() == "TD" && spawnIndex > 2)
			{
				try
				{
					UISlider me = a.transform.GetComponentInChildren(typeof(UISlider)) as UISlider;
					if(me!=null)
					{
						((UISlicedSprite)me.gameObject.transform.Find("Foreground").GetComponent(typeof(UISlicedSprite))).color = teamTwoColor;
					}
				}
				catch{}
			}
			
			// the local user
			if (u.IsItMe)
			{
				// set camera
				localCamera.transform.position = new Vector3(a.transform.position.x, a.transform.position.y, localCamera.transform.position.z);
				// The int "ship" variable is cast straight to Ships, with no range check.
				PlayerShipType = (Ships) u.GetVariable("ship").GetIntValue();
				PlayerBungeBonus = u.GetVariable("bungeStat").GetIntValue();
			}
			else
			{
				// Only the local avatar keeps its UserInputCollider; remote copies lose it along
				// with the aim gauge and weapon plane.
				UserInputCollider collider = a.GetComponent(typeof(UserInputCollider)) as UserInputCollider;
				Destroy(collider);
				// use player name to call it locally
				a.name = u.Name;
				
				// prevent remote sprite from drawing
				Destroy(a.transform.Find("aimGauge").gameObject);
				// Both child paths must exist in the prefab; if Find returns null, reading
				// .gameObject throws a NullReferenceException.
				Destroy(a.transform.Find("WeaponRotationPivot/pPlane1").gameObject);
			}
		}
	}
	
	// set renderer material to index.
    public void SetAvatarRendererMaterial(Renderer avatarRenderer, int index, Material defaultMaterial)
    {
        // zero represents default
        if (index == 0)
        {
			// Index 0 means the default: that material's properties are copied into the renderer's
			// own material instance, leaving the shared asset untouched.
			avatarRenderer.material.CopyPropertiesFromMaterial(defaultMaterial);
			return;
        }
		
		// An index that is not in allItems leaves the renderer's current material as it is.
		if(StaticData.allItems.ContainsKey(index))
		{
			if(StaticData.allItems[index].material == null)
			{
				// Loaded lazily from Resources using the item's image path and cached on the item,
				// so later avatars with the same index skip the load.
				StaticData.allItems[index].material = Resources.Load(StaticData.allItems[index].image) as Material;
			}
			
			avatarRenderer.material.CopyPropertiesFromMaterial(StaticData.allItems[index].material);
		}
    }
	
	// set ui atlas to ship
    void SetAvatarUIAtlas(UISprite avatarSprite, int index, bool shooting)
    {
		// Buzz, Ink, Oink and Seabiscuit have separate shooting atlases. Leap, Mole and Pegleg use
		// one atlas whatever the shooting flag, and any other value falls back to pegLeg0.
		switch((Ships)index)
		{
			case Ships.Buzz:
			if(!shooting)
			{
				avatarSprite.atlas = buzz0;
			}
			else
			{
				avatarSprite.atlas = buzzShooting;
			}
			break;
			case Ships.Ink:
			if(!shooting)
			{
				avatarSprite.atlas = ink0;
			}
			else
			{
				avatarSprite.atlas = inkShooting;
			}
			break;
			case Ships.Leap:
				avatarSprite.atlas = leap0;
			break;
			case Ships.Mole:
			avatarSprite.atlas = mole0;
			break;
			case Ships.Oink:
			if(!shooting)
			{
				avatarSprite.atlas = oink0;
			}
			else
			{
				avatarSprite.atlas = oinkShooting;
			}
			break;
			case Ships.Pegleg:
			avatarSprite.atlas = pegLeg0;
			break;
			case Ships.Seabiscuit:
			if(!shooting)
			{
				avatarSprite.atlas = sea0;
			}
			else
			{
				avatarSprite.atlas = seaShooting;
			}
			break;
			default:
			avatarSprite.atlas = pegLeg0;
			break;
		}
    }
    
	/// <summary>
	/// Only Pegleg, Leap and Mole have a placed weapon; every other ship gets a zero container
	/// position, a unit scale and the "empty" sprite from the matching lookups below.
	/// </summary>
	Vector3 GetWeaponContainerPosition(int shipIndex)
	{
		switch((Ships)shipIndex)
		{
			case Ships.Pegleg:
			return new Vector3(13.30622f, -8.92217f, -0.5f);
			case Ships.Leap:
			return new Vector3(6.528931f, -9.573694f, -6f);
			case Ships.Mole:
			return new Vector3(9.248047f, -13.72317f, -6f);
			default:
			return Vector3.zero;
		}
	}
	
	Vector3 GetWeaponContainerScale(int shipIndex)
	{
		switch((Ships)shipIndex)
		{
			case Ships.Pegleg:
			return new Vector3(9f, 5f, 1f);
			case Ships.Leap:
			return new Vector3(22f, 12f, 1f);
			case Ships.Mole:
			return new Vector3(15.0833f, 8.884687f, 1f);
			default:
			return Vector3.one;
		}
	}
	
	Vector3 GetWeaponPosition(int shipIndex)
	{
		switch((Ships)shipIndex)
		{
			case Ships.Pegleg:
			return new Vector3(0.25f,0f,0f);
			case Ships.Leap:
			return new Vector3(0.04689997f, 0.02900863f, 0f);
			case Ships.Mole:
			return new Vector3(0.3477356f, -0.020616f, 0f);
			default:
			return Vector3.zero;
		}
	}
	
	string GetWeaponSprite(int shipIndex)
	{
		switch((Ships)shipIndex)
		{
			case Ships.Pegleg:
			return "gun_3";
			case Ships.Leap:
			return "3 missiles";
			case Ships.Mole:
			return "drill_crop";
			default:
			return "empty";
		}
	}
	
	/// <summary>
	/// Unlike the other lookups, this one gives a muzzle offset for all seven ship types; unknown
	/// values get zero.
	/// </summary>
	Vector3 GetWeaponMuzzlePosition(int shipIndex)
	{
		switch((Ships)shipIndex)
		{
			case Ships.Pegleg:
			return new Vector3(0.4438955f, 0.05864468f, 0f);
			case Ships.Buzz:
			return new Vector3(17.50259f, -17.82814f, 0f);
			case Ships.Leap:
			return new Vector3(0.2676877f, 0.07115682f, 0f);
			case Ships.Oink:
			return new Vector3(19.49f, -14.35015f, 0f);
			case Ships.Seabiscuit:
			return new Vector3(18.33069f, -4.081802f, 0f);
			case Ships.Ink:
			return new Vector3(18.33069f, -9.381612f, 0f);
			case Ships.Mole:
			return new Vector3(0.7795994f, 0.1677682f, 0f);
			default:
			return Vector3.zero;
		}
	}
	
	/// <summary>
	/// Weapon placement depends only on shipIndex; a null container makes this method do nothing.
	/// </summary>
	void SetWeaponProperties (GameObject weaponContainer, int weaponIndex, int shipIndex)
	{
		if(weaponContainer == null)
		{
			return;
		}
		
		weaponContainer.transform.localPosition = GetWeaponContainerPosition(shipIndex);
		weaponContainer.transform.localScale = GetWeaponContainerScale(shipIndex);
		
		GameObject subObject;
		// The container must have a child named "weapon", or this line throws.
		subObject = weaponContainer.transform.Find("weapon").gameObject;
		
		UISprite subObjectSpriteComponent;
		
		// weapon Image
		subObject.transform.localPosition = GetWeaponPosition(shipIndex);
		
		subObjectSpriteComponent = subObject.GetComponent(typeof(UISprite)) as UISprite;
		
		if(subObjectSpriteComponent!=null)
		{
			subObjectSpriteComponent.spriteName = GetWeaponSprite(shipIndex);
		}
		
		// The "WeaponMuzzle" child is only looked up in gameplay mode, so avatars shown outside
		// gameplay need not have it.
		if(gameplayMode)
		{
			// WeaponMuzzle
			subObject = weaponContainer.transform.Find("WeaponMuzzle").gameObject;
			subObject.transform.localPosition = GetWeaponMuzzlePosition(shipIndex);
		}
	}

	
	// called by:
	// avatar prefab for local player.
	// AvatarManager script for in-game remote players.
	// AddAvatarManager script for Add a Friend screen remote player.
 	public void ModifyAvatar (GameObject avatar, int bodyIndex, int headIndex, int flagIndex, int glassesIndex, int hatIndex, int weaponIndex, int shipIndex)
    {
		// Each child path looked up here must exist on the avatar. Body and head fall back to
		// their own default materials when the index is 0; flag, glasses and hat fall back to
		// defaultEmpty.
		GameObject subObject;
		
		// body
		subObject = avatar.transform.Find("BodyGroup/body").gameObject;
		SetAvatarRendererMaterial(subObject.renderer, bodyIndex, defaultBody);
		
		// head
		subObject = avatar.transform.Find("BodyGroup/head").gameObject;
		SetAvatarRendererMaterial(subObject.renderer, headIndex, defaultHead);
		
		// flag
		subObject = avatar.transform.Find("BodyGroup/flag").gameObject;
		SetAvatarRendererMaterial(subObject.renderer, flagIndex, defaultEmpty);
		
		// glasses
		subObject = avatar.transform.Find("BodyGroup/glasses").gameObject;
		SetAvatarRendererMaterial(subObject.renderer, glassesIndex, defaultEmpty);
		
		// hat
		subObject = avatar.transform.Find("BodyGroup/hat").gameObject;
		SetAvatarRendererMaterial(subObject.renderer, hatIndex, defaultEmpty);
		
		
		// weapon
		subObject = avatar.transform.Find("WeaponContainer").gameObject;
		SetWeaponProperties(subObject, weaponIndex, shipIndex);
		
		
		
		// ship
		subObject = avatar.transform.Find("ship/Animations/Layer0").gameObject;
		
		UISprite subObjectSpriteComponent;
		
		subObjectSpriteComponent = subObject.GetComponent(typeof(UISprite)) as UISprite;
		
		if(subObjectSpriteComponent!=null)
		{
			// The ship's base layer always gets the non-shooting atlas; the shooting atlas is
			// given to Layer1 only later, in AnimationLayer1.
			SetAvatarUIAtlas(subObjectSpriteComponent, shipIndex, false);
		}
    }
	
	/// <summary>
	/// This is a coroutine, so callers must run it with StartCoroutine. Pegleg and Mole do nothing.
	/// Leap spends missiles from its sprite, and all other ships show Layer1 instead of Layer0,
	/// both for one second.
	/// </summary>
	public System.Collections.IEnumerator ShootingNow (GameObject avatar, int shipIndex, bool scatter)
    {
		GameObject subObject;
		
		switch((Ships)shipIndex)
		{
			case Ships.Pegleg:
				yield break;
				
			case Ships.Leap:
				subObject = avatar.transform.Find("WeaponContainer").gameObject.transform.Find("weapon").gameObject;
				
				UISprite sprite = subObject.GetComponent(typeof(UISprite)) as UISprite;
				
				// Trace: "3 missiles" without scatter becomes "2 missiles", and a scatter shot
				// empties it at once. Any other sprite name is left unchanged, but after the wait
				// it is reset to "3 missiles" in every case.
				if (scatter || sprite.spriteName == "1 missiles") {
					sprite.spriteName = "empty";
				} else if (sprite.spriteName == "3 missiles") {
					sprite.spriteName = "2 missiles";
				} else if (sprite.spriteName == "2 missiles") {
					sprite.spriteName = "1 missiles";
				}
				
				// WaitForSeconds follows Time.timeScale, so the one-second restore stretches or
				// shrinks with the game speed.
				yield return new WaitForSeconds(1);
				sprite.spriteName = "3 missiles";
				break;
			
			case Ships.Mole:
				yield break;
				
			default:
				AnimationLayer1(avatar, true, shipIndex);
				AnimationLayer0(avatar, false);
				
				yield return new WaitForSeconds(1);
				
				AnimationLayer0(avatar, true);
				AnimationLayer1(avatar, false, shipIndex);
				break;
		}
	}
	
	public void AnimationLayer0(GameObject avatar, bool enable)
	{
		GameObject subObject = avatar.transform.Find("ship/Animations/Layer0").gameObject;
		
		UISprite spriteComponent = subObject.GetComponent(typeof(UISprite)) as UISprite;
		
		if(spriteComponent!=null)
		{
			spriteComponent.enabled = enable;
		}
	}
	
	public void AnimationLayer1(GameObject avatar, bool enable, int shipIdx)
	{
		GameObject subObject = avatar.transform.Find("ship/Animations/Layer1Container/Layer1").gameObject;
		
		UISprite subObjectSpriteComponent = subObject.GetComponent(typeof(UISprite)) as UISprite;
		
		if(subObjectSpriteComponent!=null)
		{
			subObjectSpriteComponent.enabled = enable;
			
			// The shooting atlas is set only while Layer1 has none, so the first shipIdx seen
			// decides it; later calls with another ship keep that atlas.
			if(subObjectSpriteComponent.atlas == null)
			{
				SetAvatarUIAtlas(subObjectSpriteComponent, shipIdx, true);
			}
		}
	}
	
	void OnApplicationQuit()
	{
		// This removes every listener on the shared connection, not just this script's, and then
		// disconnects.
		if (smartFox != null)
		{
			// Remove SFS2X listeners
			smartFox.RemoveAllEventListeners();
			
			// Disconnect from server
			smartFox.Disconnect();
		}
	}
}
