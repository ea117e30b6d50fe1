/*
 * Spawns a copy of the projectile at this object's position and gives its rigidbody an impulse of
 * infos.direction times infos.power times powerFactor; without a projectile nothing spawns.
 */
using UnityEngine;

public class WeaponFire : MonoBehaviour {
	
	public Transform projectile;
	public float powerFactor = 1f;
	
	void Launch(ShootInfos infos){
				
		Debug.Log(infos.power);
		
		if(projectile){
			
			Transform projectileClone;
			projectileClone = (Transform)Instantiate(projectile, this.transform.position, Quaternion.identity);
			
			//Move it in the direction we have calculated
            projectileClone.rigidbody.AddForce(infos.direction * (infos.power * powerFactor), ForceMode.Impulse);			
            
            projectileClone = null;
		}
	}
}
