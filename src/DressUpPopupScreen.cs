using System;
using UnityEngine;
using UnityEngine.UI;

/// <summary>
/// Dress-up confirmation with the item's picture: yes (1) or cancel (0), called back after closing.
/// </summary>
public class DressUpPopupScreen : MonoBehaviour
{
	public static DressUpPopupScreen instance;

	public Text txtTitle;
	public Text txtText;
	public Text txtYes;
	public Text txtCancel;
	public Image imgItem;

	Action<int> onClick;

	void Awake()
	{
		instance = this;
		EnableDisableObject(false);
	}

	public void EnableDisableObject(bool value)
	{
		gameObject.SetActive(value);
	}

	/// <summary>
	/// tint colours the picture; null keeps it white.
	/// </summary>
	public void DisplayPopupClickEvent(string title, string text, Action<int> onClick, Sprite sprite, Color? tint, string yesText, string cancelText)
	{
		this.onClick = onClick;
		txtTitle.text = title;
		txtText.text = text;
		txtYes.text = yesText;
		txtCancel.text = cancelText;
		imgItem.sprite = sprite;
		imgItem.color = tint ?? Color.white;
		imgItem.gameObject.SetActive(sprite != null);
		EnableDisableObject(true);
	}

	public void OnButtonClickEvent(int id)
	{
		AudioManager.Instance.PlayButtonClickedSound();
		EnableDisableObject(false);
		Action<int> click = onClick;
		onClick = null;
		click(id);
	}
}
