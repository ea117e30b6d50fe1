using System.Collections;
using UnityEngine;

/// <summary>
/// Fades the screen out before a scene change.
/// </summary>
public class NGUIFading : MonoBehaviour
{
	public UISprite curtain;
	public float duration = 0.5f;

	public void FadeOut()
	{
		StartCoroutine(Fade());
	}

	private IEnumerator Fade()
	{
		for (float t = 0; t < duration; t += Time.deltaTime)
		{
			curtain.alpha = t / duration;
			yield return null;
		}
		curtain.alpha = 1f;
	}
}
