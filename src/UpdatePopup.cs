/*
 * Stores one callback and hides the continue button when the update is forced. The update button
 * opens the store link and answers 1 but leaves the popup shown; continue hides the popup and
 * answers 0.
 */
using System;
using UnityEngine;
using Assets.Scripts.Api;

/// <summary>
/// Asks for an update: forced shows only the update button (1), otherwise also continue (0).
/// </summary>
public class UpdatePopup : MonoBehaviour
{
	public static UpdatePopup instance;

	public GameObject continueButton;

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

	public void DisplayUpdatePopup(bool isForced, Action<int> onClick)
	{
		this.onClick = onClick;
		continueButton.SetActive(!isForced);
		EnableDisableObject(true);
	}

	public void UpdateClickEvent()
	{
		AudioManager.Instance.PlayButtonClickedSound();
		Application.OpenURL(Config.GetConfigString("storeLink"));
		// The popup is not hidden here, unlike on continue.
		onClick(1);
	}

	public void ContinueClickEvent()
	{
		AudioManager.Instance.PlayButtonClickedSound();
		EnableDisableObject(false);
		onClick(0);
	}
}
