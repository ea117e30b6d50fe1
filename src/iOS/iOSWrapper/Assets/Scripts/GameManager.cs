/*
 * Runs the local player's side of a turn-based networked artillery match on top of a SmartFox
 * room. Start reads the room's wind, fills the three item buttons and hooks Android billing
 * events. While it is the player's turn, Update counts down the timer and streams the firing
 * angle. StartCharging lets FixedUpdate fill chargeBar, and Fire reads that value in the _Fire
 * coroutine, which spawns projectiles and sets StaticData.IsMyTurn to false. Update then waits for
 * the tracked shots to disappear and for remote players to stop moving, awards kills, and calls
 * PassTheTurn. The item toggles fill specialSelection, which _Fire and DetonateSpecialShot
 * consume.
 */
using UnityEngine;
using System.Collections;
using Sfs2X;
using Sfs2X.Util;
using Sfs2X.Entities;
using Sfs2X.Entities.Data;
using Sfs2X.Entities.Variables;
using Sfs2X.Requests;
using System.Collections.Generic;

public class GameManager : MonoBehaviour
{
		private const string STR_Scatter1 = "scatter1";
		private const string STR_Scatter2 = "scatter2";
		private const string STR_Scatter3 = "scatter3";
		private const string STR_Scatter4 = "scatter4";
		private const string STR_Scatter5 = "scatter5";

		public TweenPosition DKPanel;
		public UIImageStateButton alternateShotButton;
		public UISlider musicSlider;
		public UISlider sfxSlider;
		public UILabel windLabel;
		public Transform windCompass;
		public UILabel scoreLabel;
		public float maxWindStrength = 35f;
		public float highAngleThreshold = 45f;
		public float ultraHighAngleThreshold = 70f;
		public UIPanel timerPanel;
		public UILabel timerLabel;
		public UIImageStateButton item1Btn;
		public UIImageStateButton item2Btn;
		public UIImageStateButton item3Btn;
		public MessageGUI message;
		public UISlider chargeBar;
		public UserInputCollider playerCollider;
		public Transform weaponPivot;
		public Transform muzzle;
		public GameObject cannonBallPrefab;
		public GameObject dummyCannonBall;
		public Projectile[] bungeZones;
		public PlayerBehaviors playBe;
		public NGUIFading fading;
		public GameObject missilePrefab;	//LEAP
		public GameObject dummyMissile;		//LEAP
		public GameObject stingerPrefab;	//BUZZ
		public GameObject dummyStinger;		//BUZZ
		public GameObject drillPrefab;		//MOLE
		public GameObject dummyDrill;		//MOLE
		public GameObject inkPrefab;		//INK
		public GameObject dummyInk;			//INK
		public GameObject bubblePrefab;		//SEABISCUIT
		public GameObject dummyBubble;		//SEABISCUIT
	/// <summary>
	/// Holds only the scatter-branch projectiles in _Fire; the normal branch declares a local
	/// GameObject of the same name instead.
	/// </summary>
	Projectile shoot;
	private float currentCharge;
	private float chargeTimer;
	[HideInInspector]
	public bool charging;
	private ShotTypeEnum shotType;
	public static GameManager Instance;
	/// <summary>
	/// selector is the item slot (0 to 2) or -1 when nothing is selected; special is the item kind.
	/// Every use checks selector &gt;= 0 first, so resetting selector alone disables a leftover
	/// special value.
	/// </summary>
	public struct SpecialSelection { public StaticData.Specials special; public int selector; }
	private SpecialSelection specialSelection = new SpecialSelection();
		
	[HideInInspector]
	public float firingAngle;
	/// <summary>
	/// angleTransmit starts at 1, above the 0.06 s send interval, so the first angle change is sent
	/// at once.
	/// </summary>
	private float angleTransmit = 1f, lastAngle;

	/// <summary>
	/// Distinct player names killed this turn; its count picks the multi-kill reward in
	/// PassTheTurn.
	/// </summary>
	private List<string> killsThisTurn = new List<string>();
	/// <summary>
	/// Remote players seen moving after this turn's shots; checked for deaths once they stop.
	/// </summary>
	private List<string> fallingPlayers = new List<string>();
	/// <summary>
	/// Projectiles of the current turn. A non-empty list blocks a second _Fire and makes Update
	/// wait while the turn ends.
	/// </summary>
	private List<GameObject> shotsFiredThisTurn = new List<GameObject>();
	/// <summary>
	/// Accumulates the one-second grace period Update waits before passing a turn with no falling
	/// players.
	/// </summary>
	private float bungeFallTime;
		
	private GameObject localPlayer;
	private Vector2 windDirection = Vector2.zero;
	
	private GameObject XpScoreResource;
	private GameObject GoldScoreResource;
	
	private string myClip = string.Empty;
	
	void Start()
	{
			XpScoreResource = Resources.Load("XpScore") as GameObject;
			GoldScoreResource = Resources.Load("GoldScore") as GameObject;
			AudioController.PlayMusic("Gameplay");
			// Start with no item selected.
			specialSelection.selector = -1;
			specialSelection.special = StaticData.Specials.None;

			// Each item slot either gets its special's sprites or is shown empty.
			if(StaticData.specials[0] == StaticData.Specials.None)
				ClearItemButton(item1Btn);
			else SetupItemButton(item1Btn, 0);
			if (StaticData.specials[1] == StaticData.Specials.None)
				ClearItemButton(item2Btn);
			else SetupItemButton(item2Btn, 1);
			if (StaticData.specials[2] == StaticData.Specials.None)
				ClearItemButton(item3Btn);
			else SetupItemButton(item3Btn, 2);
		
			SmartFox sfs = SmartFoxConnection.Connection;
            if (sfs != null)
            {
                Room room = sfs.LastJoinedRoom;
					// Wind from room variables. Example: windX 0.6, windY 0.8 and windFactor 0.5
					// give a strength of Lerp(15, 35, 0.5) = 25 with the default maxWindStrength,
					// so windDirection becomes (15, 20).
					windDirection = new Vector2((float)room.GetVariable("windX").GetDoubleValue(), (float)room.GetVariable("windY").GetDoubleValue());
                float newStrength = Mathf.Lerp(15f, maxWindStrength,
		   			(float)room.GetVariable("windFactor").GetDoubleValue());
		   		windDirection *= newStrength;
					
					// The angle from straight up is unsigned, so a rightward wind is mirrored. For
					// (15, 20) the angle is about 36.9 degrees and becomes about 323.1 on the z
					// axis.
					float angWind = Vector2.Angle(Vector2.up, windDirection);
					if(windDirection.x >= 0)
						angWind = 360 - angWind;
					windCompass.localEulerAngles = new Vector3(0, 0, angWind);
					// The label shows the truncated magnitude. That equals the strength only when
					// the room's (windX, windY) has unit length, as in the 25 example.
					windLabel.text = ((int)windDirection.magnitude).ToString();
			}
	
			EtceteraAndroid.hideProgressDialog();

			// Billing callbacks are removed again in OnDisable.
			IABAndroidManager.billingSupportedEvent += billingSupportedEvent;
			IABAndroidManager.purchaseSucceededEvent += purchaseSucceededEvent;
			IABAndroidManager.purchaseCancelledEvent += purchaseCancelledEvent;
			IABAndroidManager.purchaseFailedEvent += purchaseFailedEvent;
	
	    // Billing is initialised only until billingSupportedEvent has reported support.
	    if(StaticData.isBillingOK == false)
	    {
	        IABAndroid.init(  "YOUR_GOOGLE_PLAY_LICENSE_PUBLIC_KEY"  );
	    }
			
			chargeBar.sliderValue = currentCharge;
      localPlayer = playBe.gameObject;
			// Static access point used by other components once this Start has run.
			Instance = this;
			// The 60-second timer is counted down in Update only while it is this player's turn.
			if(StaticData.IsMyTurn) turnTimer = 60;
			if(StaticData.IsMyTurn)
				message.Message("It's your move!");
			else message.Message("Wait for your turn!");
			
			if(scoreLabel != null && sfs != null)
					{scoreLabel.text = "0";
					}
			
			// Chooses the firing sound that _Fire plays. Pegleg is both an explicit case and the
			// fallback.
			switch(AvatarManager.PlayerShipType)
			{
					case Ships.Buzz:
      		myClip = "Buzz";
					break;
					case Ships.Ink:
					myClip = "Ink";
					break;
					case Ships.Leap:
					myClip = "Leap";
					break;
					case Ships.Mole:
					myClip = "Mole";
					break;
					case Ships.Oink:
					myClip = "Oink";
					break;
					case Ships.Pegleg:
					myClip = "Pegleg";
					break;
					case Ships.Seabiscuit:
					myClip = "Seabiscuit";
					break;
					default:
					myClip = "Pegleg";
					break;
			}
	}
	
	void billingSupportedEvent( bool isSupported )
	{
			StaticData.isBillingOK = isSupported;
	}

			
	/// <summary>
	/// Asks the server extension to add the item whose image name is golden_armor. It then stores
	/// that id in the "body" user variable, pushes every user variable, and reskins the local
	/// avatar's body with it.
	/// </summary>
	void purchaseSucceededEvent( string productId, string developerPayload )
	{
			ISFSObject pars = new SFSObject();
			pars.PutInt("id", StaticData.allItems.GetItemIdByImageName("golden_armor"));
			NetworkManager.Instance.smartFox.Send(new ExtensionRequest("ItemAdded", pars));
				NetworkManager.Instance.smartFox.MySelf.SetVariable(new SFSUserVariable("body", 
					StaticData.allItems.GetItemIdByImageName("golden_armor")));
				NetworkManager.Instance.smartFox.Send(new SetUserVariablesRequest(
					NetworkManager.Instance.smartFox.MySelf.GetVariables()));

		    GameObject body = AvatarManager.Instance.localPlayer.transform.Find("BodyGroup/body").gameObject;
		    AvatarManager.Instance.SetAvatarRendererMaterial(body.renderer,
				StaticData.allItems.GetItemIdByImageName("golden_armor"),
		    	AvatarManager.Instance.defaultBody);
	}

			
	void purchaseCancelledEvent( string productId, string developerPayload )
	{
			message.Message("Purchase cancelled");
			AudioController.Play("error");
	}


	void purchaseFailedEvent( string productId, string developerPayload )
	{
			message.Message("Purchase failed");
			AudioController.Play("error");
	}
	
	/// <summary>
	/// Spawns a floating gold amount at a world position from the prefab loaded in Start.
	/// </summary>
	public void ShowGold(int value, Vector3 position)
	{
			GameObject score = Instantiate(GoldScoreResource, position, Quaternion.identity) as GameObject;
			score.GetComponent<ScoreController>().SetText(value.ToString());
	}
	/// <summary>
	/// Same as ShowGold, using the XP prefab.
	/// </summary>
	public void ShowXp(int value, Vector3 position)
	{
			GameObject score = Instantiate(XpScoreResource, position, Quaternion.identity) as GameObject;
			score.GetComponent<ScoreController>().SetText(value.ToString());
	}
	
	void OnDisable()
	{
			IABAndroidManager.billingSupportedEvent -= billingSupportedEvent;
			IABAndroidManager.purchaseSucceededEvent -= purchaseSucceededEvent;
			IABAndroidManager.purchaseCancelledEvent -= purchaseCancelledEvent;
			IABAndroidManager.purchaseFailedEvent -= purchaseFailedEvent;
	}
	
	/// <summary>
	/// Starts the "doublekill" purchase only if billing was reported supported. The panel is
	/// tweened away in both cases.
	/// </summary>
	public void BuyDK()
	{
			if(StaticData.isBillingOK)
			IABAndroid.purchaseProduct( "doublekill" );
			else message.Message("Something went wrong!");
			DKPanel.Play(false);
	}
		
	public void NoDK()
	{
			DKPanel.Play(false);
	}
	
	public void OnMusic()
	{
			AudioController.SetCategoryVolume("Music", musicSlider.sliderValue);
	}

	public void OnSFX()
	{
			AudioController.SetCategoryVolume("SFX", sfxSlider.sliderValue);
	}
	
	void Update()
	{

			if(StaticData.IsMyTurn)
			{
					// Ends the turn once the timer drops below 1, when the label would read 0.
					turnTimer -= Time.deltaTime;
					timerLabel.text = ((int)turnTimer).ToString();
					if(turnTimer < 1)
					{
							message.Message("Time's up!");
							NetworkManager.Instance.PassTurnNow();
							StaticData.IsMyTurn = false;
							return;
					}

					angleTransmit += Time.deltaTime;
					// Sends the angle at most once every 0.06 s, and only when it has changed
					// since the last send.
					if(NetworkManager.Instance != null && angleTransmit >= 0.06f && firingAngle != lastAngle)
						{
						NetworkManager.Instance.SendAngle(localPlayer.name, firingAngle);
						lastAngle = firingAngle;
						angleTransmit = 0f;
						}
			} else if(shotsFiredThisTurn.Count > 0)
			{
					// ...check and see if all the others have come to a STOP...
				int c = 0;
					// Unity objects compare equal to null after they are destroyed, so this counts
					// the projectiles still in flight.
					for(int i = 0; i < shotsFiredThisTurn.Count; i++)
						if(shotsFiredThisTurn[i] != null)
						c++;
				if(c > 0)
				return; // some player's shot still exist yet
				
				SmartFox sfs = SmartFoxConnection.Connection;
				Room room = null;
				if(sfs != null)
					room = sfs.LastJoinedRoom;
				if(room != null)
				{					
					bool hasPhysics = false;
					// Any remote player still moving faster than 0.01 is remembered as falling,
					// and the turn end waits.
					foreach(User u in room.UserList) // others and self
					{
						// ...don't check self...
						if(u == sfs.MySelf) continue;
						// ...find a remote player...
						GameObject player = GameObject.Find(u.Name);
						if(player != null && u != sfs.MySelf)
						{
							if(player.rigidbody.velocity.magnitude > 0.01f)
							{
								hasPhysics = true;
								if(!fallingPlayers.Contains(u.Name))
									fallingPlayers.Add(u.Name);
							}
						}
					}
					
					// ...wait until the bunge is complete...
					if(hasPhysics)
						return;
			
					// ..disallow bunge falling TEAM kills..
					if(fallingPlayers.Count > 0)
					{
							// A remembered player whose object no longer exists is counted as
							// killed by the fall.
							foreach(string s in fallingPlayers)
							{
							GameObject player = GameObject.Find(s);
							if(player == null)
								{
								// In a "TD" room, sp below 3 and sp of 3 or more form the two
								// teams. Self sp 1 and victim sp 2 are teammates, so there is no
								// reward; sp 1 and sp 4 are opponents.
								if(room.GetVariable("group").GetStringValue() == "TD")
								{
									User u = room.GetUserByName(s);
									if(u != null)
									{
										if((sfs.MySelf.GetVariable("sp").GetIntValue() < 3 && u.GetVariable("sp").GetIntValue() < 3)
											||
											(sfs.MySelf.GetVariable("sp").GetIntValue() > 2 && u.GetVariable("sp").GetIntValue() > 2))
											{
											Debug.Log("Bunge fall team kill detected.");
											continue;
											}
									}
								}
								Debug.Log("Bunge fall death detected.");
					  		// Adds the kill reward locally; PassTheTurn later sends the variables
					  		// to the server.
					  		sfs.MySelf.SetVariable(new SFSUserVariable("money", 
					     		sfs.MySelf.GetVariable("money").GetIntValue() + StaticData.GameScoring.Kill));
		   					sfs.MySelf.SetVariable(new SFSUserVariable("xp", 
									sfs.MySelf.GetVariable("xp").GetIntValue() + StaticData.GameScoring.XpKill));
									RegisterPlayerKill(s);

								}
							}						
						// Once falling players have been handled, the turn passes immediately,
						// without the one-second wait.
						PassTheTurn();						
						return;
					}
					
					
					// With no falling players, waits about one second after the last shot
					// disappears before passing.
					if(bungeFallTime < 1f)
					{
							bungeFallTime += Time.deltaTime;
							return;
					}
					else PassTheTurn();	
				}
			}
	}
	
	/// <summary>
	/// Shows the slot's special using its item name, with the "_sel" variant as the pressed sprite.
	/// </summary>
	void SetupItemButton(UIImageStateButton btn,  int specialIdx)
	{
			btn.targetObj = gameObject;
			btn.normalSprite = StaticData.itemNames[(int)StaticData.specials[specialIdx]];
      btn.target.spriteName = StaticData.itemNames[(int)StaticData.specials[specialIdx]];
			btn.pressedSprite = StaticData.itemNames[(int)StaticData.specials[specialIdx]] + "_sel";
	}
	
	/// <summary>
	/// Shows an empty slot and clears targetObj.
	/// </summary>
	void ClearItemButton(UIImageStateButton btn)
	{
			btn.targetObj = null;
			btn.normalSprite = "item_empty";
      btn.target.spriteName = "item_empty";
			btn.pressedSprite = "item_empty_sel";
	}
	
	/// <summary>
	/// Empties the button of the currently selected slot and drops the selection. It leaves
	/// specialSelection.special set, but the selector checks ignore it afterwards.
	/// </summary>
	void ClearSelectedItem()
	{
			switch(specialSelection.selector)
			{
					case 0:
					ClearItemButton(item1Btn);
					break;
					case 1:
					ClearItemButton(item2Btn);
					break;
					case 2:
					ClearItemButton(item3Btn);
					break;
			}
			specialSelection.selector = -1;
	}
		
	void ShotType()
	{
			if(!StaticData.IsMyTurn)
			return;
			
			// Switches between the single shot and the three-projectile scatter; _Fire switches
			// back to Normal after a scatter.
			if(shotType == ShotTypeEnum.Normal)
				shotType = ShotTypeEnum.Alternate;
			else shotType = ShotTypeEnum.Normal;
	}
	
	public void Item1Toogle()
	{
			
			if(!StaticData.IsMyTurn)
				return;
			// Pressing the selected slot deselects it. Pressing this slot while another is
			// selected selects this one and toggles the other button back. The same pattern
			// applies in Item2Toogle and Item3Toogle.
			if(specialSelection.selector == -1)
				SetItemShot(0);
			else switch(specialSelection.selector)
				{
						case 0:
						specialSelection.special = StaticData.Specials.None;
						specialSelection.selector = -1;
						break;
						case 1:
						SetItemShot(0);
						item2Btn.Toogle();
						break;
						case 2:
						SetItemShot(0);
						item3Btn.Toogle();
						break;
				}
	}
	
	public void Item2Toogle()
	{
			if(!StaticData.IsMyTurn)
				return;
				
			if(specialSelection.selector == -1)
				SetItemShot(1);
			else switch(specialSelection.selector)
				{
						case 0:
						SetItemShot(1);
						item1Btn.Toogle();
						break;
						case 1:
						specialSelection.special = StaticData.Specials.None;
						specialSelection.selector = -1;
						break;
						case 2:
						SetItemShot(1);
						item3Btn.Toogle();
						break;
				}
	}
	
	public void Item3Toogle()
	{
			if(!StaticData.IsMyTurn)
				return;
				
			if(specialSelection.selector == -1)
				SetItemShot(2);
			else switch(specialSelection.selector)
				{
						case 0:
						SetItemShot(2);
						item1Btn.Toogle();
						break;
						case 1:
						SetItemShot(2);
						item2Btn.Toogle();
						break;
						case 2:
						specialSelection.special = StaticData.Specials.None;
						specialSelection.selector = -1;
						break;
				}
	}
	
	/// <summary>
	/// Keeps the five shot-modifying specials selected until _Fire or PassTheTurn uses them. Any
	/// other special is used at once: its slot is emptied, and Bottle restores full life.
	/// </summary>
	void SetItemShot(int idx)
	{
					specialSelection.selector = idx;
					
					if(StaticData.specials[idx] == StaticData.Specials.DoubleShot ||
						StaticData.specials[idx] == StaticData.Specials.MoreDamage ||
						StaticData.specials[idx] == StaticData.Specials.ShotOneTwo ||
						StaticData.specials[idx] == StaticData.Specials.Explode ||
						StaticData.specials[idx] == StaticData.Specials.Bunge)
						{
								specialSelection.special = StaticData.specials[idx];
						}
					else
					{
							// selector was just set to idx, so this empties the slot that was
							// pressed.
							ClearSelectedItem();
							if(StaticData.specials[idx] == StaticData.Specials.Bottle)
							{
									NetworkManager.Instance.ResetMyLifeToMax();
							}
					}

	}
	
	/// <summary>
	/// Reports zero health and destruction for the local player, leaves the room, then fades out
	/// and loads the lobby scene.
	/// </summary>
	void Forfeit()
	{
	  	if(NetworkManager.Instance != null)
		  {
			    ISFSObject dataObj = new SFSObject();
			    dataObj.PutInt("userID", NetworkManager.Instance.smartFox.MySelf.Id);
			    dataObj.PutInt("newHealth", 0);
			    // The coroutine runs on NetworkManager, not on this component.
			    NetworkManager.Instance.StartCoroutine(NetworkManager.Instance.HealthUpdate(dataObj));
			    NetworkManager.Instance.SendDestroy(NetworkManager.Instance.smartFox.MySelf.Name);
			    NetworkManager.Instance.LeaveRoom();
		    }
      Resources.UnloadUnusedAssets();
      fading.FadeOut();
      TransitionManager.Instance.LoadScene("lobby", true);
	}
	
	public void StartCharging()
	{
			if(!StaticData.IsMyTurn)
				return;
	
			// Resets the bar to zero; FixedUpdate then fills it while charging is true. Dragging
			// the player is blocked until _Fire runs.
			chargeTimer = 0;
			charging = true;
			chargeBar.sliderValue = 0;
			playerCollider.allowDrag = false;
	}
	
	public void Fire()
	{
			if(!StaticData.IsMyTurn)
				return;
			
			// Started by name, so it can also be stopped by name.
			StartCoroutine("_Fire");
	}

	// FOR SPECIAL EFFECTS/BONUS
	public GameObject GetProjectilePrefab(Ships shipIndex)
	{
			// Oink, Pegleg and any other ship fall back to the cannon ball.
			switch(shipIndex)
			{
					case Ships.Buzz:
					return stingerPrefab;
					
					case Ships.Leap:
					return missilePrefab;
					
					case Ships.Mole:
					return drillPrefab;
					
					case Ships.Ink:
					return inkPrefab;
					
					case Ships.Seabiscuit:
					return bubblePrefab;

					default:
					return cannonBallPrefab;								
			}
	}
	
	
		// FOR OTHER PLAYERS SPECIAL EFFECTS ONLY!
	public GameObject GetProjectileDummy(Ships shipIndex)
	{
			// Same ship mapping as GetProjectilePrefab, returning the dummy objects.
			switch(shipIndex)
			{
					case Ships.Buzz:
					return dummyStinger;
					
					case Ships.Leap:
					return dummyMissile;
					
					case Ships.Mole:
					return dummyDrill;
					
					case Ships.Ink:
					return dummyInk;
					
					case Ships.Seabiscuit:
					return dummyBubble;

					default:
					return dummyCannonBall;								
			}
	}
	
	IEnumerator  _Fire()
	{
			if(!StaticData.IsMyTurn)
			yield break;
			// Blocks a second volley in the same turn. DoubleShot and ShotOneTwo clear the list on
			// purpose before re-entering.
			if(shotsFiredThisTurn.Count > 0)
			yield break;
			
			charging = false;
			playerCollider.allowDrag = true;
											
			// The muzzle direction is the pivot's local +x axis, mirrored horizontally when the
			// player faces left.
			Quaternion rot = Quaternion.Euler(weaponPivot.localRotation.eulerAngles);
			Vector3 dir = rot * Vector3.right;
			
			if(!playBe.facingRight)
			                    dir.x = -dir.x;
									 
			Vector3 windForce = new Vector3(windDirection.x, windDirection.y, 0);

			// Power is the charge bar value, from 0 to 1.
			ShootInfos infos = new ShootInfos(new Vector2(dir.x, dir.y).normalized,
		                                          chargeBar.sliderValue);

			// ShotOneTwo always fires a normal shot first and a scatter second.
			if(specialSelection.selector >= 0 && specialSelection.special == StaticData.Specials.ShotOneTwo)
				shotType = ShotTypeEnum.Normal;
			
			AudioController.Play(myClip);
			if(shotType == ShotTypeEnum.Normal)
			{
					GameObject projectilePrefab = GetProjectilePrefab(AvatarManager.PlayerShipType);

			    // Owner is set on the prefab's component before cloning, so the spawned copy
			    // carries it.
			    projectilePrefab.GetComponent<Projectile>().owner = localPlayer;
    			GameObject shoot = Instantiate(projectilePrefab, muzzle.position, Quaternion.identity) as GameObject;
			    // The random suffix from 0 to 9999 is the name sent over the network to identify
			    // this shot.
			    shoot.name = "NormalShot" + Random.Range(0,10000);
				
					// ...setup the player's animation for shooting...
					StartCoroutine(AvatarManager.Instance.ShootingNow(localPlayer, (int)AvatarManager.PlayerShipType, false));

					// ...register the shot with our turn...
					shotsFiredThisTurn.Add(shoot);
					
			    Projectile projectile = shoot.GetComponent<Projectile>();
	
			    // Wind is applied as a constant force for the whole flight.
			    shoot.constantForce.force = windForce;
			
				// ...adjust projectile's bunge contribution...
				float bungeSpecial = 1f;
				if(specialSelection.selector >= 0 && specialSelection.special == StaticData.Specials.Bunge)
				{
						ClearSelectedItem();
						bungeSpecial = 1.5f;
				}
				if(PixelLib.Instance != null)
				{
					// Bunge bonus maps onto impact levels from 1 up to the last index, and adding
					// 0.5 before truncating rounds it. Example: 5 levels, bonus 40 and a Bunge
					// item give t = 0.6, so Lerp(1, 4, 0.6) = 2.8, then 3.3, giving index 3. Lerp
					// clamps t, so large bonuses stop at the top level.
					float bungeLevel = Mathf.Lerp(1, (PixelLib.Instance.impactLevels.Length - 1),
					AvatarManager.PlayerBungeBonus * bungeSpecial / 100);
					bungeLevel += 0.5f;
					projectile.bungeIndex = (int)bungeLevel;
				}
				
					// ...linear bonuses...
				if(firingAngle >= ultraHighAngleThreshold)
				{
						projectile.angleBonus = StaticData.GameScoring.UltraHighAngleBonus;
				} else if(firingAngle >= highAngleThreshold)
				{
						projectile.angleBonus = StaticData.GameScoring.HighAngleBonus;
				}
				else 
				{
						projectile.angleBonus = 0;
				}
				
				if(specialSelection.selector >= 0 && specialSelection.special == StaticData.Specials.MoreDamage)
				{
						ClearSelectedItem();
						projectile.attackStrength *= 1.75f;
				}
				
			    if(NetworkManager.Instance != null)
						NetworkManager.Instance.SendShot(shoot.name, AvatarManager.PlayerShipType, ShotTypeEnum.Normal, muzzle);
			    // Impulse scaled by 384; a full charge gives 384 times the unit direction.
			    shoot.rigidbody.AddForce(infos.direction * (infos.power * 384), ForceMode.Impulse);
					Camera.mainCamera.gameObject.GetComponent<OrthoCameraController>().SetTemporary(shoot.transform, 20f);
					
					// The selection is cleared first, so the nested _Fire sees no special and
					// fires a plain shot instead of recursing again. IsMyTurn is still true during
					// the wait. The list is cleared so the nested guard passes, and after that
					// only the nested shots are tracked.
					if(specialSelection.selector >= 0 && specialSelection.special == StaticData.Specials.DoubleShot)
					{
							ClearSelectedItem();
							// ...give the first shot a little head start...
							yield return new WaitForSeconds(0.5f);
							shotsFiredThisTurn.Clear();
							StartCoroutine(_Fire());
							yield break;
					} 
					else if(specialSelection.selector >= 0 && specialSelection.special == StaticData.Specials.ShotOneTwo)
					{
							ClearSelectedItem();
							// Forces the nested call onto the scatter branch; with the selection
							// cleared it is not reset to Normal.
							shotType = ShotTypeEnum.Alternate;
							// ...give the first shot a little head start...
							yield return new WaitForSeconds(0.5f);
							shotsFiredThisTurn.Clear();
							StartCoroutine(_Fire());
							yield break;
					}
			} else 
			{
					GameObject scatterPrefab = GetProjectilePrefab(AvatarManager.PlayerShipType);
			    // The scatter branch clones the Projectile component directly, so Instantiate
			    // returns a Projectile.
			    Projectile scatterShot = scatterPrefab.GetComponent<Projectile>();
			    scatterShot.owner = localPlayer;
					StartCoroutine(AvatarManager.Instance.ShootingNow(localPlayer, (int)AvatarManager.PlayerShipType, true));
					
				int bungeIndex = 0;
				float bungeSpecial = 1f;
				if(specialSelection.selector >= 0 && specialSelection.special == StaticData.Specials.Bunge)
				{
						ClearSelectedItem();
						bungeSpecial = 1.5f;
				}
				if(PixelLib.Instance != null)
				{
					// Same rounding as the normal shot, except the range starts at index 0.
					float bungeLevel = Mathf.Lerp(0, (PixelLib.Instance.impactLevels.Length - 1),
					AvatarManager.PlayerBungeBonus * bungeSpecial / 100);
					bungeLevel += 0.5f;
					bungeIndex = (int)bungeLevel;
				}
					
			    shoot = Instantiate(scatterShot, muzzle.position, Quaternion.identity) as Projectile;
					// Scales uniformly by the z scale; a (0.5, 0.5, 0.5) scale becomes (0.25,
					// 0.25, 0.25).
					shoot.transform.localScale *= shoot.transform.localScale.z;
			    shoot.constantForce.force = windForce;
		    	shoot.name = STR_Scatter1 + Random.Range(0,10000);
					shoot.GetComponent<Projectile>().bungeIndex = bungeIndex;	
					// The selection is kept through the first two projectiles and cleared on the
					// third, so all three get the 1.75 multiplier.
					if(specialSelection.selector >= 0 && specialSelection.special == StaticData.Specials.MoreDamage)
					{
							shoot.attackStrength *= 1.75f;
					}
					shotsFiredThisTurn.Add(shoot.gameObject);
					
			    if(NetworkManager.Instance != null)
						NetworkManager.Instance.SendShot(shoot.name, AvatarManager.PlayerShipType, ShotTypeEnum.Alternate, muzzle);
			    shoot.rigidbody.AddForce(infos.direction * (infos.power * 384), ForceMode.Impulse);
					// The camera temporarily follows only the first scatter projectile.
					Camera.mainCamera.gameObject.GetComponent<OrthoCameraController>().SetTemporary(shoot.transform, 20f);
					
					// next shot trails right behind
					yield return new WaitForEndOfFrame();
					
			    shoot = Instantiate(scatterShot, muzzle.position, Quaternion.identity) as Projectile;
					shoot.transform.localScale *= shoot.transform.localScale.z;
			    shoot.constantForce.force = windForce;
		    	shoot.name = STR_Scatter2 + Random.Range(0,10000);
					shoot.GetComponent<Projectile>().bungeIndex = bungeIndex;	
					if(specialSelection.selector >= 0 && specialSelection.special == StaticData.Specials.MoreDamage)
					{
							shoot.attackStrength *= 1.75f;
					}
					shotsFiredThisTurn.Add(shoot.gameObject);
					
			    if(NetworkManager.Instance != null)
						NetworkManager.Instance.SendShot(shoot.name, AvatarManager.PlayerShipType, ShotTypeEnum.Alternate, muzzle);
			    // Adds a random offset of up to 0.1 per axis to the direction before the impulse,
			    // without renormalising, which spreads the second and third projectiles.
			    shoot.rigidbody.AddForce((infos.direction + new Vector2(Random.Range(-0.1f, 0.1f),
						Random.Range(-0.1f,0.1f))) * (infos.power * 384), ForceMode.Impulse);

					// add a next shot
					yield return new WaitForEndOfFrame();
					
			    shoot = Instantiate(scatterShot, muzzle.position, Quaternion.identity) as Projectile;
					shoot.transform.localScale *= shoot.transform.localScale.z;
			    shoot.constantForce.force = windForce;
		    	shoot.name = STR_Scatter3 + Random.Range(0,10000);
				shoot.GetComponent<Projectile>().bungeIndex = bungeIndex;	
				if(specialSelection.selector >= 0 && specialSelection.special == StaticData.Specials.MoreDamage)
				{
						ClearSelectedItem();
						shoot.attackStrength *= 1.75f;
				}
				shotsFiredThisTurn.Add(shoot.gameObject);
				
			    if(NetworkManager.Instance != null)
						NetworkManager.Instance.SendShot(shoot.name, AvatarManager.PlayerShipType, ShotTypeEnum.Alternate, muzzle);
			    shoot.rigidbody.AddForce((infos.direction + new Vector2(Random.Range(-0.1f, 0.1f),
						Random.Range(-0.1f,0.1f))) * (infos.power * 384), ForceMode.Impulse);

					if(specialSelection.selector >= 0 && specialSelection.special == StaticData.Specials.DoubleShot)
					{
							ClearSelectedItem();
							// ...give the first shot a little head start...
							yield return new WaitForSeconds(0.5f);
							shotsFiredThisTurn.Clear();
							StartCoroutine(_Fire());
							yield break;
					}
					
					// After a scatter, the next shot defaults back to Normal and the alternate
					// button is shown released.
					shotType = ShotTypeEnum.Normal;
					alternateShotButton.SetNotPressed();
			}
			
			// Ending the turn here lets Update start watching shotsFiredThisTurn. The DoubleShot
			// and ShotOneTwo paths reach this line only through the nested call.
			StaticData.IsMyTurn = false;
	}
	
	/// <summary>
	/// Works only while Explode stays selected. _Fire does not clear it, so shots can be detonated
	/// in flight until PassTheTurn clears the selection. Destroyed entries are skipped.
	/// </summary>
	public void DetonateSpecialShot()
	{
			if(specialSelection.selector >= 0 && 
				specialSelection.special == StaticData.Specials.Explode && 
				shotsFiredThisTurn.Count > 0)
				{
						for(int i = 0; i < shotsFiredThisTurn.Count; i++)
						{
								if(shotsFiredThisTurn[i] == null) continue;
								Projectile shot = shotsFiredThisTurn[i].GetComponent<Projectile>();
								shot.Detonate();
						}
				}
	}
		
		void PassTheTurn()
		{
					SmartFox sfs = SmartFoxConnection.Connection;
					// ...double kill rules...
					if(killsThisTurn.Count > 1)
					{
							int gold = 0;
							int xp = 0;
		   				StaticData.DoubleKill = true;
							// Multi-kill rewards: 2 kills give 500 gold and 10 xp, 3 give 1000 and
							// 15, 4 give 2000 and 20, 5 give 5000 and 50, and 6 or more fall back
							// to 500 and 10.
							switch(killsThisTurn.Count)
							{
									case 2:
									gold = 500;
									xp = 10;
									break;
									case 3:
									gold = 1000;
									xp = 15;
									break;
									case 4:
									gold = 2000;
									xp = 20;
									break;
									case 5:
									gold = 5000;
									xp = 50;
									break;
									default:
									gold = 500;
									xp = 10;
									break;
							}
					
					   sfs.MySelf.SetVariable(new SFSUserVariable("money", 
					     sfs.MySelf.GetVariable("money").GetIntValue() + gold));
		   			sfs.MySelf.SetVariable(new SFSUserVariable("xp", 
								sfs.MySelf.GetVariable("xp").GetIntValue() + xp));
								Debug.Log("Multi-kill gold/xp - " + gold.ToString() + "/" + xp.ToString());
					}
					
					// Resets all per-turn state before handing the turn over.
					killsThisTurn.Clear();
					fallingPlayers.Clear();
					shotsFiredThisTurn.Clear();
					bungeFallTime = 0f;
					ClearSelectedItem();
					NetworkManager.Instance.PassTurnNow();
					StaticData.IsMyTurn = false;
					// ...update current variables
					if(sfs != null)
					sfs.Send(new ExtensionRequest("UpdateVars",
						StaticData.WrapRelevantVariables(sfs.MySelf.GetVariables())));
						
					// A multi-kill turn shows DKPanel once and resets the flag.
					if(StaticData.DoubleKill)
					{
							StaticData.DoubleKill = false;
							DKPanel.Play(true);
					}
		}
	
	/// <summary>
	/// Seconds left in the local turn; set to 60 in Start and decremented in Update.
	/// </summary>
	public float turnTimer {get;
		set;}
			
		void FixedUpdate()
		{

				// drag n drop ammo chargeBar
				if(charging)
				{
						// Adds 0.01 per step of at least 0.05 s of accumulated time, so a full bar
						// takes at least about 5 seconds. Charging stops once the value passes 1.
						chargeTimer += Time.deltaTime;
						if(chargeTimer >= 0.05f)
						{
								chargeTimer = 0;
								chargeBar.sliderValue += 0.01f;
								if(chargeBar.sliderValue > 1)
								{
									chargeBar.sliderValue = 1;
									charging = false;
								}
						}
				}
		}
		
		/// <summary>
		/// Ignores duplicate names, so a player counts once toward the multi-kill total.
		/// </summary>
		public void RegisterPlayerKill(string name)
		{
				if(killsThisTurn.Contains(name))
				return;
				killsThisTurn.Add(name);
		}
			
}
