/*
 * OnClick flips the button between Normal and Pressed and shows the matching sprite on target. It
 * then sends functionName to targetObj when both are set. SetNotPressed forces Normal and sends
 * nothing.
 */
using UnityEngine;

public enum ButtonState
{
	Normal,
	Pressed
}

/// <summary>
/// A two-state image button: a click toggles it and calls its target.
/// </summary>
public class UIImageStateButton : MonoBehaviour
{
	public UISprite target;
	public string normalSprite;
	public string pressedSprite;
	public GameObject targetObj;
	public string functionName;
	public ButtonState state = ButtonState.Normal;

	void OnClick()
	{
		Toogle();
		if (targetObj != null && !string.IsNullOrEmpty(functionName))
			targetObj.SendMessage(functionName, SendMessageOptions.DontRequireReceiver);
	}

	public void Toogle()
	{
		state = state == ButtonState.Pressed ? ButtonState.Normal : ButtonState.Pressed;
		target.spriteName = state == ButtonState.Pressed ? pressedSprite : normalSprite;
	}

	public void SetNotPressed()
	{
		state = ButtonState.Normal;
		target.spriteName = normalSprite;
	}
}
