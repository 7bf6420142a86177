/*
 * Shows a title and text with either the single-button row or the yes/no row, and keeps one reply
 * target: a delegate or a MonoBehaviour. Show clears both targets before the overload stores its
 * own, so only the target from the latest call remains. A click takes the target, clears it and
 * hides the popup. It then answers the delegate with the button id, or, for id 1 only, sends the
 * MonoBehaviour a PopupCallback message.
 */
using System;
using UnityEngine;
using UnityEngine.UI;

/// <summary>
/// Shared message popup: one OK button (id 1) or yes (1) / no (0). The callback runs after the popup
/// has closed, so it may open another popup.
/// </summary>
public class PopupScreen : MonoBehaviour
{
	public static PopupScreen instance;

	public Text txtTitle;
	public Text txtText;
	public GameObject singleButtonRow;
	public GameObject yesNoButtonRow;

	Action<int> onClick;
	MonoBehaviour target;

	void Awake()
	{
		instance = this;
		EnableDisableObject(false);
	}

	public void EnableDisableObject(bool value)
	{
		gameObject.SetActive(value);
	}

	public bool PopupState()
	{
		return gameObject.activeSelf;
	}

	public void DisplayPopupClickEvent(string title, string text, Action<int> onClick, bool isSingleButton = true, bool shouldUIBlock = false)
	{
		Show(title, text, isSingleButton);
		this.onClick = onClick;
	}

	public void DisplayPopupClickEvent(string title, string text, MonoBehaviour target, bool isSingleButton = true, bool shouldUIBlock = false)
	{
		Show(title, text, isSingleButton);
		this.target = target;
	}

	void Show(string title, string text, bool isSingleButton)
	{
		txtTitle.text = title;
		txtText.text = text;
		singleButtonRow.SetActive(isSingleButton);
		yesNoButtonRow.SetActive(!isSingleButton);
		// A popup opened over one that was never answered drops the earlier target here.
		onClick = null;
		target = null;
		EnableDisableObject(true);
	}

	public void OnButtonClickEvent(int id)
	{
		AudioManager.Instance.PlayButtonClickedSound();
		Action<int> click = onClick;
		MonoBehaviour receiver = target;
		onClick = null;
		target = null;
		EnableDisableObject(false);

		if (click != null)
		{
			click(id);
		}
		else if (receiver != null && id == 1)
		{
			receiver.SendMessage("PopupCallback");
		}
	}
}
