/*
 * Shares the most recently awakened instance through a static field. That instance plays the
 * explosion clip once on its AudioSource when a clip is assigned.
 */
using UnityEngine;

[RequireComponent(typeof(AudioSource))]
public class SoundManager : MonoBehaviour {

	public static SoundManager sharedSoundManager = null;
	
	public AudioClip explosionFx;

	void Awake () {
		sharedSoundManager = this;
	}
	
	public void PlayExplosion()
	{
		if (explosionFx)
			audio.PlayOneShot(explosionFx);
	}
	
}
