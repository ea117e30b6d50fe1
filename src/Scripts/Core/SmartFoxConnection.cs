using Sfs2X;

/// <summary>
/// Keeps the logged-in SmartFox client across the scenes.
/// </summary>
public static class SmartFoxConnection
{
	public static SmartFox Connection { get; set; }

	public static bool IsInitialized
	{
		get { return Connection != null; }
	}
}
