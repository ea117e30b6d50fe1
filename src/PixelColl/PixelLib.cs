/*
 * Keeps a writable copy of each destructible platform's texture and uses it both to test
 * collisions and to carve damage. At startup each platform gets its own clone of its level
 * texture, stored under the platform object's name. Collision queries turn a hit's UV into a pixel
 * and treat any non-zero alpha as solid. GoImpact starts a coroutine that spawns an explosion,
 * waits one physics step, then multiplies a block of pixels' alpha by an impact mask centred on
 * the hit. The clones are destroyed with this component.
 */
using UnityEngine;
using System.Collections;
using System.Collections.Generic;

[System.Serializable]
public class destObj
{
    public Texture2D texture;
    public GameObject[] platform;
}

[System.Serializable]
public class ImpactMask
{
    public Texture2D Mask;
    public GameObject ExplosionEffect;
}

public class RunningLevel : Dictionary<string, Texture2D> { }

public class PixelLib : MonoBehaviour {

    public Texture2D impactTex2D;
    
    public destObj[] levelTextures;

    public ImpactMask shipImpact;
    public ImpactMask shipImpact1;


    public ImpactMask[] impactLevels;

    private RunningLevel runningLevel = new RunningLevel();
    
    /// <summary>
    /// Carries GoImpact's arguments into the coroutine, because starting a coroutine by name passes
    /// only one object.
    /// </summary>
    public struct param
    {
        public int bungeIndex;
        public Vector2 pixelUV;
        public Vector3 position;
        public string objCurrent;
    }

    public static PixelLib Instance;
    void Awake()
    {
        Instance = this;
    }

    void Start()
    {

        // Clone the texture for each platform
        for (int i = 0; i < levelTextures.Length; i++)
        {
            for (int j = 0; j < levelTextures[i].platform.Length; ++j)
            {
                Material m = levelTextures[i].platform[j].renderer.material;
                m.mainTexture = Instantiate(levelTextures[i].texture) as Texture2D;
                // Keys are object names, so two platforms with the same name make Add throw and
                // stop the cloning loop.
                runningLevel.Add(levelTextures[i].platform[j].name, m.mainTexture as Texture2D);
            }
        }

    }

    void OnDestroy()
    {
        //Destroy all instantiate level
        foreach (Texture2D tex in runningLevel.Values)
            DestroyImmediate(tex);
        //Clean up dictionary
        runningLevel.Clear();
    }

    public void InitializeWithTexture2D(Texture2D level, Texture2D impact)
    {

    }

    //Check if collision is between a visible pixel
    public bool PixelCollisionFromAlpha(Vector2 pixelUV0, string objName)
    {

        // An unknown object name, or any other error, reports no collision instead of throwing.
        try
        {
            Texture2D tex = runningLevel[objName];
            // UV becomes pixels by scaling and truncating: UV (0.5, 0.25) on a 256×128 texture
            // reads pixel (128, 32).
            int uvX = (int)(pixelUV0.x * tex.width);
            int uvY = (int)(pixelUV0.y * tex.height);
            Color thisPixel = tex.GetPixel(uvX, uvY);
            if (thisPixel.a != 0)
                return true;
            return false;
        }
        catch { return false; }
    }


    //This function will impact collision on destructible texture
    public void GoImpact(int bungeIndex, Vector2 pixelUV, Vector3 position, string objCurrent)
    {
        param p = new param();

        Debug.Log("Impact with bunge: " + bungeIndex);
        p.bungeIndex = bungeIndex;
        p.objCurrent = objCurrent;
        p.pixelUV = pixelUV;
        p.position = position;

        StartCoroutine("UpdateTextureOnImpact", p);
    }

    // Change the content of your texture pixels
    public IEnumerator UpdateTextureOnImpact(param p)
    {
        GameObject expl = null;
        int tX = 0;
        int tY = 0;

        Color[] levelColorArr = impactLevels[p.bungeIndex].Mask.GetPixels();
        expl = impactLevels[p.bungeIndex].ExplosionEffect;
        tX = impactLevels[p.bungeIndex].Mask.width;
        tY = impactLevels[p.bungeIndex].Mask.height;

        Texture2D tex = runningLevel[p.objCurrent];
        int uvX = (int)(p.pixelUV.x * tex.width);
        int uvY = (int)(p.pixelUV.y * tex.height);

        // A hit on an already transparent pixel does nothing: no explosion and no texture change.
        if (tex.GetPixel(uvX, uvY).a != 0)
        {
            Instantiate(expl, p.position, Quaternion.identity);

            yield return new WaitForFixedUpdate();

            int startX = uvX;

            // Moves the start to the mask's lower-left corner so the mask is centred on the hit: a
            // 32×32 mask at pixel (100, 50) covers x 84–115 and y 34–65.
            startX -= tX / 2;
            uvY -= tY / 2;
            for (int y = 0; y < tY; y++)
            {
                uvX = startX;
                for (int x = 0; x < tX; x++)
                {
                    Color thisPixel = tex.GetPixel(uvX, uvY);
                    // Mask alpha 0 clears the pixel, 1 keeps it, values between fade it; GetPixels
                    // is row-major, so x + y * tX picks the matching mask pixel.
                    thisPixel.a *= levelColorArr[x + y * tX].a;
                    tex.SetPixel(uvX, uvY, thisPixel);
                    uvX++;
                }
                uvY++;
            }

            // The SetPixel changes are uploaded only here, once for the whole block.
            tex.Apply();
        }             
    }
}
