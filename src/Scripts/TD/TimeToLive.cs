/*
 * Destroys its GameObject lifeSpan seconds after Start, through a coroutine started by name.
 */
using System.Collections;
using UnityEngine;

public class TimeToLive : MonoBehaviour {
	
	public float lifeSpan = 10f; //10 seconds	
	
	private void Start () {
		StartCoroutine("CountdownToDeath");
	}
	
	private IEnumerator CountdownToDeath () {
		yield return new WaitForSeconds(lifeSpan);
		
		Destroy(gameObject);
	}
}
