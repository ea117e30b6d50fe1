// Replacement for NGUI (the UI toolkit, outside code that can't be had here): the widgets the
// game's scripts use, with their called members doing the real work.
using System.Collections.Generic;
using System.Text;
using UnityEngine;

public class UIWidget : MonoBehaviour
{
	public Color color = Color.white;

	public float alpha
	{
		get { return color.a; }
		set { color.a = value; }
	}
}

public class UILabel : UIWidget
{
	public string text = string.Empty;
}

public class UIAtlas : MonoBehaviour
{
}

public class UISprite : UIWidget
{
	public UIAtlas atlas;
	public string spriteName = string.Empty;
}

public class UISlicedSprite : UISprite
{
}

public class UITexture : UIWidget
{
	public Material material;
}

public class UIPanel : MonoBehaviour
{
}

public class UIInput : MonoBehaviour
{
	public string text = string.Empty;
	public bool selected;
}

public class UICheckbox : MonoBehaviour
{
	public GameObject eventReceiver;
	public string functionName = "OnActivate";
	public bool isChecked;

	void OnClick()
	{
		isChecked = !isChecked;
		if (eventReceiver != null && !string.IsNullOrEmpty(functionName))
			eventReceiver.SendMessage(functionName, isChecked, SendMessageOptions.DontRequireReceiver);
	}
}

public class UISlider : MonoBehaviour
{
	public GameObject eventReceiver;
	public string functionName = "OnSliderChange";
	float mValue = 1f;

	public float sliderValue
	{
		get { return mValue; }
		set
		{
			float v = Mathf.Clamp01(value);
			if (v == mValue) return;
			mValue = v;
			if (eventReceiver != null && !string.IsNullOrEmpty(functionName))
				eventReceiver.SendMessage(functionName, mValue, SendMessageOptions.DontRequireReceiver);
		}
	}
}

public class UITextList : MonoBehaviour
{
	public UILabel textLabel;
	public int maxEntries = 50;
	List<string> mParagraphs = new List<string>();

	public void Add(string text)
	{
		mParagraphs.Add(text);
		while (mParagraphs.Count > maxEntries) mParagraphs.RemoveAt(0);
		UpdateVisibleText();
	}

	public void Clear()
	{
		mParagraphs.Clear();
		UpdateVisibleText();
	}

	void UpdateVisibleText()
	{
		if (textLabel != null) textLabel.text = string.Join("\n", mParagraphs);
	}
}

/// <summary>
/// This grid always sorts its active children by name and lays them out in one horizontal row.
/// NGUI's UIGrid sorts only when its sorted flag is set, and it can also arrange vertically or wrap
/// after maxPerLine.
/// </summary>
public class UIGrid : MonoBehaviour
{
	public float cellWidth = 200f;
	public bool repositionNow = false;

	void Start()
	{
		Reposition();
	}

	void Update()
	{
		if (repositionNow)
		{
			repositionNow = false;
			Reposition();
		}
	}

	// Lines the active children up in a row, ordered by name.
	public void Reposition()
	{
		List<Transform> list = new List<Transform>();
		foreach (Transform t in transform)
		{
			if (t.gameObject.activeSelf) list.Add(t);
		}
		list.Sort((a, b) => string.CompareOrdinal(a.name, b.name));
		for (int i = 0; i < list.Count; ++i)
			list[i].localPosition = new Vector3(cellWidth * i, 0f, list[i].localPosition.z);
	}
}

public class TweenPosition : MonoBehaviour
{
	public Vector3 from;
	public Vector3 to;
	public float duration = 1f;
	public float tweenFactor;
	float mDirection;

	public void Play(bool forward)
	{
		mDirection = forward ? 1f : -1f;
		enabled = true;
	}

	void Update()
	{
		if (mDirection == 0f) return;
		tweenFactor = Mathf.Clamp01(tweenFactor + mDirection * Time.deltaTime / Mathf.Max(duration, 0.0001f));
		transform.localPosition = Vector3.Lerp(from, to, tweenFactor);
		if (tweenFactor == 0f || tweenFactor == 1f) mDirection = 0f;
	}
}

public class UIDragObject : MonoBehaviour
{
	public Transform target;
}

/// <summary>
/// Here a click always sends, and there is no trigger choice and no includeChildren option. NGUI's
/// UIButtonMessage sends on the event its trigger names, and it can also message the target's
/// children.
/// </summary>
public class UIButtonMessage : MonoBehaviour
{
	public GameObject target;
	public string functionName;

	void OnClick()
	{
		GameObject receiver = target != null ? target : gameObject;
		if (!string.IsNullOrEmpty(functionName))
			receiver.SendMessage(functionName, gameObject, SendMessageOptions.DontRequireReceiver);
	}
}

public static class NGUITools
{
	// Removes the [rrggbb] colour codes and the [-] colour ends that labels would interpret.
	public static string StripSymbols(string text)
	{
		if (text == null) return null;
		StringBuilder sb = new StringBuilder(text.Length);
		for (int i = 0; i < text.Length; ++i)
		{
			if (text[i] == '[')
			{
				if (i + 2 < text.Length && text[i + 1] == '-' && text[i + 2] == ']')
				{
					i += 2;
					continue;
				}
				if (i + 7 < text.Length && text[i + 7] == ']' && IsHex(text.Substring(i + 1, 6)))
				{
					i += 7;
					continue;
				}
			}
			sb.Append(text[i]);
		}
		return sb.ToString();
	}

	static bool IsHex(string s)
	{
		foreach (char c in s)
		{
			if (!System.Uri.IsHexDigit(c)) return false;
		}
		return true;
	}
}
