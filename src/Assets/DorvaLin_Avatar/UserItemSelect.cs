using UnityEngine;

/// <summary>
/// An owned item in the shop's grid: its click equips or takes off the item.
/// </summary>
public class UserItemSelect : MonoBehaviour
{
	public int itemId;
	public UISprite mySprite;

	void OnItemClick()
	{
		Shop.Instance.ItemClicked(itemId, mySprite);
	}
}
