using UnityEngine;

/// <summary>
/// Keeps the server's time: asks it once the match starts, then counts on from the answer.
/// </summary>
public class TimeManager
{
	private static TimeManager instance;
	public static TimeManager Instance
	{
		get
		{
			if (instance == null)
				instance = new TimeManager();
			return instance;
		}
	}

	private double lastServerTime;
	private float lastLocalTime;

	public void Init()
	{
		NetworkManager.Instance.TimeSyncRequest();
	}

	public void Synchronize(double timeValue)
	{
		lastServerTime = timeValue;
		lastLocalTime = Time.time;
	}

	// Milliseconds on the server's clock.
	public double NetworkTime
	{
		get { return lastServerTime + (Time.time - lastLocalTime) * 1000.0; }
	}
}
