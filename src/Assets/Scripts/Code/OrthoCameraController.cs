using UnityEngine;

/// <summary>
/// Drives the orthographic main camera: follows a temporary target (a shot) while it lasts,
/// else the hard target (a player), and moves by the given deltas on a swipe.
/// </summary>
public class OrthoCameraController : MonoBehaviour
{
	public float desiredSize = 200f;
	public float followSpeed = 5f;

	[HideInInspector]
	public bool dragging;
	[HideInInspector]
	public bool zooming;
	[HideInInspector]
	public bool moving;
	[HideInInspector]
	public Transform HardTarget;

	private Transform temporaryTarget;
	private float temporaryTime;
	private Vector3 moveTarget;

	public void SetTemporary(Transform target, float seconds)
	{
		temporaryTarget = target;
		temporaryTime = seconds;
	}

	public void SetToPositionByX(float delta)
	{
		moveTarget = transform.position + new Vector3(delta, 0, 0);
		moving = true;
	}

	public void SetToPositionByY(float delta)
	{
		moveTarget = transform.position + new Vector3(0, delta, 0);
		moving = true;
	}

	void LateUpdate()
	{
		temporaryTime -= Time.deltaTime;
		if (dragging)
			return;

		Vector3 goal;
		if (moving)
		{
			goal = moveTarget;
			if (Vector3.Distance(transform.position, goal) < 0.5f)
				moving = false;
		}
		else if (temporaryTarget != null && temporaryTime > 0)
			goal = temporaryTarget.position;
		else if (HardTarget != null)
			goal = HardTarget.position;
		else
			return;

		goal.z = transform.position.z;
		transform.position = Vector3.Lerp(transform.position, goal, Mathf.Min(1f, followSpeed * Time.deltaTime));
	}
}
