// Stand-in for iTween (tweening plug-in that can't be had here): moves at once, no tween.
using UnityEngine;

public static class iTween
{
	public static void MoveBy(GameObject target, Vector3 amount, float time)
	{
		target.transform.position += amount;
	}
}
