using UnityEngine;

/// <summary>
/// A floating score: rises for a while, then goes.
/// </summary>
public class ScoreController : MonoBehaviour
{
	public UILabel label;
	public float riseSpeed = 20f;
	public float lifeTime = 1.5f;

	public void SetText(string text)
	{
		label.text = text;
	}

	void Update()
	{
		transform.position += Vector3.up * riseSpeed * Time.deltaTime;
		lifeTime -= Time.deltaTime;
		if (lifeTime <= 0)
			Destroy(gameObject);
	}
}
