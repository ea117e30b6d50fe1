using UnityEngine;

/// <summary>
/// Loads the scenes, showing the progress dialog that the next scene hides once started.
/// </summary>
public class TransitionManager : MonoBehaviour
{
	private static TransitionManager instance;

	public static TransitionManager Instance
	{
		get
		{
			if (instance == null)
			{
				GameObject go = new GameObject("TransitionManager");
				DontDestroyOnLoad(go);
				instance = go.AddComponent<TransitionManager>();
			}
			return instance;
		}
	}

	public void LoadScene(string sceneName, bool showProgress)
	{
		if (showProgress)
			EtceteraAndroid.showProgressDialog(string.Empty, "Loading...");
		Application.LoadLevel(sceneName);
	}
}
