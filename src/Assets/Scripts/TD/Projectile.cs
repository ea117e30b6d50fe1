/*
 * Moves a shot or bunge zone through the level and resolves what it touches. Update aligns the
 * sprite with its velocity and streams its transform over the network, while FixedUpdate raycasts
 * into the pixel-level terrain and the trigger callbacks detect players. RegisterPlayerHit turns a
 * player hit into damage and rewards using SmartFox user variables, spawns a bunge zone and sets
 * dieNow. Destruction is deferred through dieNow and killOnUpdate, so objects are removed from
 * Update or FixedUpdate rather than inside a trigger callback.
 */
using System.Collections.Generic;
using Sfs2X;
using Sfs2X.Entities;
using Sfs2X.Entities.Variables;
using UnityEngine;

public class Projectile : MonoBehaviour 
{
		/// <summary>
		/// When true the object acts as a bunge zone. It skips rotation, terrain raycasts,
		/// transform sends and its own destroy message, but still registers player hits.
		/// </summary>
		public bool bungeMode;	
		/// <summary>
		/// Only colliders on these layers count as terrain for the FixedUpdate raycast.
		/// </summary>
		public LayerMask levelLayer;
		
		/// <summary>
		/// Picks the explosion prefab in RegisterPlayerHit and Detonate. Any value other than ship
		/// and ship1 falls back to shipImpact.
		/// </summary>
		public ImpactType impactType = ImpactType.ship1;
		/// <summary>
		/// Damage before the attacker's attackStat and the victim's defenseStat percentages are
		/// applied.
		/// </summary>
		public float attackStrength = 10f;	

		private RaycastHit hit;
		private Transform mTransform;
		
		/// <summary>
		/// Seconds since the last transform send. Starting at 1 makes the first Update send at
		/// once, because 1 already exceeds the 0.06 s interval.
		/// </summary>
		private float transformSend = 1f;		
		/// <summary>
		/// Set by hits, Kill triggers or Detonate. Whichever of Update or FixedUpdate runs next
		/// then calls DestroyProjectile.
		/// </summary>
		private bool dieNow = false;
		
		/// <summary>
		/// Victims killed during a trigger callback; they are destroyed at the start of the next
		/// Update.
		/// </summary>
		private List<GameObject> killOnUpdate = new List<GameObject>();
		/// <summary>
		/// Names of players this object has already hit. OnTriggerStay fires every physics step, so
		/// this list keeps each player from being damaged more than once.
		/// </summary>
		private List<string> bungeVictims = new List<string>();		
		
		[HideInInspector]	public GameObject owner;
		[HideInInspector]	public int angleBonus;
		[HideInInspector]	public int xpBonus;
		/// <summary>
		/// Index into GameManager.bungeZones for the zone spawned on impact. The same index is sent
		/// with terrain impacts and explosions.
		/// </summary>
		[HideInInspector]	public int bungeIndex;
				
		
		private void Start()
		{				
				mTransform = transform;
		}

		private void Update()
		{		
			// Queued victims are destroyed first, so a kill is cleaned up even in the frame this
			// object destroys itself.
			if(killOnUpdate.Count > 0)
			{
					for(int i=0; i<killOnUpdate.Count; i++)
					{
							Destroy(killOnUpdate[i]);
					}
					
					killOnUpdate.Clear();
			}
					
			if(dieNow)
			{
					DestroyProjectile();
					return;
			}
		
			if(bungeMode)
					return;
		
				// Points the local X axis along the velocity. When the shot heads left, the Y
				// scale is negated once so the sprite is not drawn upside down; the y > 0 check
				// stops it flipping back.
				transform.right = rigidbody.velocity;
				if(transform.right.x < 0)
				{
						if(transform.localScale.y > 0)
						{
								transform.localScale = new Vector3(
										transform.localScale.x, 
										-transform.localScale.y, 
										transform.localScale.z);
						}
				}
		
				transformSend += Time.deltaTime;						
				// Throttles network updates to one per 0.06 s or more. At 60 fps (about 0.0167 s a
				// frame) three frames give 0.05 and four give 0.067, so a send goes out every
				// fourth frame.
				if(transformSend >= 0.06f &&
				   NetworkManager.Instance != null)
				{
						NetworkManager.Instance.SendTransform(NetworkTransform.FromTransform(transform));						
						transformSend = 0f;
				}
		}		
		
		
		private void FixedUpdate()
		{										
			if(dieNow)
			{
					DestroyProjectile();
					return;
			}
		
			if(bungeMode)
					return;
		
				// Casts along +Z into the level. The hit's textureCoord is the UV that PixelLib
				// tests for a solid pixel, together with the collider's object name.
				if(Physics.Raycast(mTransform.position, Vector3.forward, out hit, Mathf.Infinity, levelLayer))
				{			
						Vector2 point = hit.textureCoord;
			
						if(PixelLib.Instance.PixelCollisionFromAlpha(point, hit.collider.gameObject.name))		
						{
								// A solid pixel counts as contact. Terrain damage is applied
								// locally, a bunge zone with the same owner is spawned, the impact
								// is sent to other clients and the projectile is scheduled to die.
								PixelLib.Instance.GoImpact(bungeIndex, point, mTransform.position, hit.collider.gameObject.name);
				
								if(GameManager.Instance != null)
								{
										//Create Bunge								
										Projectile bunge = Instantiate(GameManager.Instance.bungeZones[bungeIndex], 
										                     transform.position, Quaternion.identity) as Projectile;
										bunge.owner = owner;
								}
				
								if(NetworkManager.Instance != null)
								{
										NetworkManager.Instance.SendTerrainImpact(bungeIndex, point, mTransform.position, 
										                                          hit.collider.gameObject.name);
								}
				
								dieNow = true;
						}					
				}		
		}
				
		/// <summary>
		/// Kill-tagged colliders end the projectile. PlayerHit and PerfectHit colliders are
		/// children of a player object, so the parent is taken as the victim, and the owner's own
		/// object is skipped.
		/// </summary>
		private void OnTriggerEnter(Collider other)	
		{
				if(other.gameObject.CompareTag("Kill"))
				{
						dieNow = true;
				}
				else if(other.gameObject.CompareTag("PlayerHit"))
				{
						if(other.transform.parent.gameObject != owner)
						{
								RegisterPlayerHit(other.transform.parent.gameObject, false);
								Debug.Log("You've hit a player");
						}
				}
				else if(other.gameObject.CompareTag("PerfectHit"))
				{	
						if(other.transform.parent.gameObject != owner)
						{
								RegisterPlayerHit(other.transform.parent.gameObject, true);
								Debug.Log("You've hit a player");
						}					
				}
		}
			
		/// <summary>
		/// Same dispatch as OnTriggerEnter, repeated every physics step while the colliders
		/// overlap. Any exception is logged rather than thrown.
		/// </summary>
		private void OnTriggerStay(Collider other)
		{
			try
			{
				if(other.gameObject.CompareTag("Kill"))
				{
						dieNow = true;
				}
				else if(other.gameObject.CompareTag("PlayerHit"))
				{
						if(other.transform.parent.gameObject != owner)
						{
								RegisterPlayerHit(other.transform.parent.gameObject, false);
								Debug.Log("You've hit a player");
						}
				}
				else if(other.gameObject.CompareTag("PerfectHit"))
				{	
						if(other.transform.parent.gameObject != owner)
						{
							RegisterPlayerHit(other.transform.parent.gameObject, true);
							Debug.Log("You've hit a player");
						}					
				}
			}
			catch(System.Exception e)
			{
				Debug.LogError(e);
			}
		}
		
		/// <summary>
		/// Only moving projectiles announce their destruction over the network.
		/// </summary>
		private void DestroyProjectile()
		{					
				if(!bungeMode && NetworkManager.Instance != null)
				{
						NetworkManager.Instance.SendDestroy(gameObject.name);			
				}
				
				owner = null;
		
				Destroy(gameObject);
		}
		
		/// <summary>
		/// Applies one hit and rewards the owner. It returns with no effect when there is no
		/// connection or joined room, when this object already hit the victim, or when either
		/// player is missing from the room. The victim's name is recorded before that lookup, so a
		/// failed lookup still blocks later hits on that name.
		/// </summary>
		private void RegisterPlayerHit(GameObject victim, bool perfectHit)
		{			
				SmartFox smartFox = SmartFoxConnection.Connection;
				if(smartFox == null)
				{
						return;
				}
				
				Room room = smartFox.LastJoinedRoom;
				if(room == null)
				{
						return;
				}

				if(bungeVictims.Contains(victim.name))
				{
					return;
				}		
				
				User victimUser = room.GetUserByName(victim.name);
				bungeVictims.Add(victim.name);

				User userOwner = room.GetUserByName(owner.name);
						
				if(victimUser == null || userOwner == null)
				{
						return;
				}
				
				// In rooms whose "group" is "TD", there is no damage when both players' "sp"
				// values are below 3 or both are above 2. A moving projectile is still destroyed
				// in that case; a bunge zone is not.
				UserVariable groupVar = room.GetVariable("group");
				if(groupVar.GetStringValue() == "TD")
				{
				if(victimUser.GetVariable("sp").GetIntValue() < 3 && 
				   userOwner.GetVariable("sp").GetIntValue() < 3)
				{				
					//Friendly Fire
					if(!bungeMode)
					{
					dieNow = true;
					}
					return;
				}
				else if(victimUser.GetVariable("sp").GetIntValue() > 2 && 
					userOwner.GetVariable("sp").GetIntValue() > 2)
				{				
					//Friendly Fire
					if(!bungeMode)
					{
					dieNow = true;
					}
					return;
				}
				}
				
				// The local xpBonus shadows the field, so rewards build up for this hit only and
				// every later hit starts again from the field's value.
				int moneyBonus = angleBonus;
				int xpBonus = this.xpBonus;	
				
				if(perfectHit)
				{
						moneyBonus += StaticData.GameScoring.PerfectShot;
				}
				else
				{
						moneyBonus += StaticData.GameScoring.GoodShot;
				}
		
				// Stats are percentages. For example, attackStrength 10 with attackStat 50 gives
				// baseAttack 15; defenseStat 20 then gives damage 15 - 3 = 12, truncated to an int
				// before it is taken from lifeStat.
				float uAttack = ((float)userOwner.GetVariable("attackStat").GetIntValue()) / 100f;
				float uDefense = ((float)victimUser.GetVariable("defenseStat").GetIntValue()) / 100f;				
				float baseAttack = (attackStrength + (attackStrength*uAttack));				
				float attackDamage = baseAttack - (baseAttack*uDefense);
		
				int victimHealth = victimUser.GetVariable("lifeStat").GetIntValue();					
				victimHealth -= (int)attackDamage;
		
				// On a kill, health is clamped to 0 and kill money and XP are added. The victim is
				// queued for Update rather than destroyed inside the physics callback.
				if(victimHealth <= 0)
				{
						//Ouch say kill
						moneyBonus += StaticData.GameScoring.Kill;	
						xpBonus += StaticData.GameScoring.XpKill;
						
						victimHealth = 0;
						killOnUpdate.Add(victim);
		
						if(GameManager.Instance != null)
						{
								GameManager.Instance.RegisterPlayerKill(victim.name);
						}
		
						if(NetworkManager.Instance != null)
						{
								NetworkManager.Instance.SendDestroy(victim.name);
						}
				}
				
				// Money and XP are written to the owner's user variables here and pushed to the
				// server by UpdateServerVars further down.
				userOwner.SetVariable(new SFSUserVariable("money", 
						userOwner.GetVariable("money").GetIntValue() + moneyBonus));
				
				userOwner.SetVariable(new SFSUserVariable("xp", 
						userOwner.GetVariable("xp").GetIntValue() + xpBonus));
				
				if(moneyBonus > 0)
				{
						GameManager.Instance.ShowGold(moneyBonus,
							transform.position + new Vector3(-10,-20,0));
					
				}
		
				if(xpBonus > 0)
				{
						GameManager.Instance.ShowXp(xpBonus,
							transform.position + new Vector3(10,-10,0));
				}
		
				if(GameManager.Instance.scoreLabel != null)
				{
					// The label holds a plain integer that is raised by the money bonus.
					GameManager.Instance.scoreLabel.text = (
						int.Parse(GameManager.Instance.scoreLabel.text) + moneyBonus).ToString(); 
				}
		
				// The victim's health bar is the UISlider under the scene object named after the
				// user. It is set to health over lifeMax; for example, 18 of 30 gives 0.6.
				GameObject pGameObject = GameObject.Find(victimUser.Name);	
				pGameObject.transform.GetComponentInChildren<UISlider>().sliderValue = 
						((float)victimHealth/(float)victimUser.GetVariable("lifeMax").GetIntValue());
		
				if(NetworkManager.Instance != null)
				{
						NetworkManager.Instance.SendHealth(victimUser.Id, victimHealth);
						
						if(!bungeMode)
						{
								NetworkManager.Instance.SendExplosion(bungeIndex,transform.position);
						}
						NetworkManager.Instance.UpdateServerVars();
				}
		
				Debug.Log ("Victim Health after hit: " + victimHealth);
				Debug.Log ("User Health: " + userOwner.GetVariable("lifeStat").GetIntValue());
		
				Debug.Log ("Bonus: " + moneyBonus);
		
				// Moving projectiles play an explosion. They then spawn a bunge zone that already
				// lists this victim, so the zone cannot damage the same player again.
				if(!bungeMode)
				{
				GameObject impactPrefab;
				switch(impactType)
				{
						case ImpactType.ship:
								impactPrefab = PixelLib.Instance.shipImpact.ExplosionEffect;
								break;
						case ImpactType.ship1:
								impactPrefab = PixelLib.Instance.shipImpact1.ExplosionEffect;
								break;
						default:
								impactPrefab = PixelLib.Instance.shipImpact.ExplosionEffect;
								break;
				}

				Instantiate(impactPrefab, transform.position, Quaternion.identity);
				}
		
				if(!bungeMode && GameManager.Instance != null)
				{
						//Create Bunge
				
						Projectile bunge = Instantiate(GameManager.Instance.bungeZones[bungeIndex], 
										transform.position, Quaternion.identity) as Projectile;
						bunge.owner = owner;
						bunge.bungeVictims.Add(victim.name);
				}
		
				if(!bungeMode)
				{
						dieNow = true;
				}
		}
		
		/// <summary>
		/// Explodes the projectile where it stands without a player hit. It plays the impact
		/// effect, sends the explosion, spawns a bunge zone with the same owner and schedules
		/// destruction; bunge zones ignore the call.
		/// </summary>
		public void Detonate()
		{
			if(bungeMode)
					return;
		
			GameObject impactPrefab;
			switch(impactType)
			{
					case ImpactType.ship:
							impactPrefab = PixelLib.Instance.shipImpact.ExplosionEffect;
							break;
					case ImpactType.ship1:
							impactPrefab = PixelLib.Instance.shipImpact1.ExplosionEffect;
							break;
					default:
							impactPrefab = PixelLib.Instance.shipImpact.ExplosionEffect;
							break;
			}

			Instantiate(impactPrefab, transform.position, Quaternion.identity);
		
			if(NetworkManager.Instance != null)
			{									
					NetworkManager.Instance.SendExplosion(bungeIndex, transform.position);
			}
		
			
			if(!bungeMode && GameManager.Instance != null)
			{
					//Create Bunge							
					Projectile bunge = Instantiate(GameManager.Instance.bungeZones[bungeIndex], 
					                     transform.position, Quaternion.identity) as Projectile;
					bunge.owner = owner;
			}	
		
			dieNow = true;
		}
}
