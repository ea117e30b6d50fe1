using UnityEngine;

public class ScrollTexture : MonoBehaviour {
	
	/// <summary>
	/// At 0.025 UV per second, one full texture height scrolls past every 40 seconds.
	/// </summary>
	float scrollspeed = 0.025f;
	
	Vector2 offset = Vector2.zero;
	
	// Update is called once per frame
	void Update ()
	{
		offset.y += scrollspeed * Time.deltaTime;
		renderer.material.SetTextureOffset("_MainTex", offset);
	}
}//end of class
