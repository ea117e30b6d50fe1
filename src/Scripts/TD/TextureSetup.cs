/*
 * On start, gives the named level object's material a copy of levelTexture, so changes to it leave
 * the asset untouched. It hands that copy and the impact texture to PixelLib and publishes the
 * explosion prefab through a static field.
 */
using UnityEngine;

public class TextureSetup : MonoBehaviour
{
    public static GameObject explosion;
    public Texture2D levelTexture;
	public Texture2D impactTexture;
	public GameObject explosionPrefab;
    public string levelObjectName = string.Empty;

	void Start()
	{		
		GameObject mapObject = GameObject.Find(levelObjectName);
		mapObject.renderer.material.mainTexture = Instantiate(levelTexture) as Texture2D;
		PixelLib.Instance.InitializeWithTexture2D((Texture2D) mapObject.renderer.material.mainTexture, impactTexture);
		mapObject = null;
        explosion = explosionPrefab;
	}
}
