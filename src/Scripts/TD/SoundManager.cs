using UnityEngine;

[RequireComponent(typeof(AudioSource))]
public class SoundManager : MonoBehaviour {

	public static SoundManager sharedShoundManager = null;
	
	public AudioClip explosionFx;

	void Awake () {
		sharedShoundManager = this;
	}
	
	public void PlayExplosion()
	{
		if (explosionFx)
			audio.PlayOneShot(explosionFx);
	}
	
}
