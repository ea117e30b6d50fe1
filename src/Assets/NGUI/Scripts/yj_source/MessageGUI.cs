using UnityEngine;

/// <summary>
/// Shows a message to the player.
/// </summary>
public class MessageGUI : MonoBehaviour
{
	public UILabel label;

	public void Message(string text)
	{
		Debug.Log(text);
		label.text = text;
	}
}
