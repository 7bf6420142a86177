/*
 * EnableSubScreen fills the panel and keeps the method name that later picks the endpoint.
 * OpenSubSupportScreen then swaps the support list for this panel with a slide-up and fade.
 * Sending needs a non-empty message and POSTs it with the auth headers; on success it clears the
 * field and shows the server's message. Closing runs the reverse animation and swaps back to the
 * list only after it ends. Logging out hides the panel.
 */
using System.Collections.Generic;
using DG.Tweening;
using UnityEngine;
using UnityEngine.UI;
using Assets.Scripts.Api;
using Assets.Scripts.Helpers;

/// <summary>
/// One FAQ item: its text and, for layout 0, a message form sent as contact or report.
/// </summary>
public class SupportSubScreen : MonoBehaviour
{
	public static SupportSubScreen instance;

	[SerializeField] RectTransform rectTransform;
	/// <summary>
	/// Start and end point of the slide: 400 units below the resting position at y 0.
	/// </summary>
	Vector2 hiddenPosition = new Vector2(0f, -400f);

	public CanvasGroup canvasGroup;
	public Text txtTitle;
	public Text txtDescription;
	public GameObject messageForm;
	public InputField inputMessage;

	string method;

	void Awake()
	{
		instance = this;
		ActionEvents.OnLogoutPlayer += OnLogoutPlayer;
		EnableDisableObject(false);
	}

	public void EnableDisableObject(bool value)
	{
		gameObject.SetActive(value);
	}

	void OnLogoutPlayer()
	{
		EnableDisableObject(false);
	}

	public void EnableSubScreen(int index, string title, string description, string method)
	{
		this.method = method;
		txtTitle.text = title;
		txtDescription.text = description;
		// Only index 0 gets the message form; other items show just their text.
		messageForm.SetActive(index == 0);
	}

	public void OpenSubSupportScreen()
	{
		AudioManager.Instance.PlayButtonClickedSound();
		SupportScreen.instance.EnableDisableObject(false);
		EnableDisableObject(true);
		// Reset on each open so the 0.3 s slide and fade always start from hidden.
		rectTransform.anchoredPosition = hiddenPosition;
		canvasGroup.alpha = 0f;
		rectTransform.DOAnchorPosY(0f, 0.3f).SetEase(Ease.InQuad);
		canvasGroup.DOFade(1f, 0.3f);
	}

	public void SendClickEvent()
	{
		AudioManager.Instance.PlayButtonClickedSound();
		if (string.IsNullOrEmpty(inputMessage.text))
		{
			PopupScreen.instance.DisplayPopupClickEvent(LocalizationManager.SharedInstance.GetValueForKey("ERROR", false),
				LocalizationManager.SharedInstance.GetValueForKey("MESSAGE_CANT_BE_EMPTY", false), this);
			return;
		}
		LoadingPanel.instance.EnableDisableObject(true);

		// "ContactSend" goes to the contact endpoint; any other value, null included, goes to the
		// report endpoint.
		CSRequestHelper currentRequest = new CSRequestHelper
		{
			Uri = method == "ContactSend" ? RestApi.getAPI_ContactSend() : RestApi.getAPI_ReportSend(),
			Method = "POST",
			Headers = GameManager.Instance.getGameData().buildAuthDict(),
			Body = new Dictionary<string, string> { { "message", inputMessage.text } }
		};
		ClientServerManager.SendServerCall(currentRequest, (string response) =>
		{
			LoadingPanel.instance.EnableDisableObject(false);
			PostContact.RootObject apiResponse = JsonUtility.FromJson<PostContact.RootObject>(response);
			// A logged-out reply ends here with no popup.
			if (GameManager.Instance.Response_IsLoggedOut(apiResponse))
			{
				return;
			}
			if (GameManager.Instance.Response_HasErrors(apiResponse))
			{
				GameManager.Instance.Response_ShowErrors(method, apiResponse, false);
				return;
			}
			// Cleared only on success, so a message that failed can be sent again.
			inputMessage.text = string.Empty;
			PopupScreen.instance.DisplayPopupClickEvent(string.Empty, apiResponse.payload.message, this);
		});
	}

	public void CloseClickEvent()
	{
		AudioManager.Instance.PlayButtonClickedSound();
		rectTransform.DOAnchorPosY(hiddenPosition.y, 0.3f).SetEase(Ease.OutQuad);
		canvasGroup.DOFade(0f, 0.3f);
		// The support list comes back once the slide is over, so this Escape does not close it too.
		Invoke("WaitAndDisable", 0.35f);
	}

	void WaitAndDisable()
	{
		EnableDisableObject(false);
		SupportScreen.instance.EnableDisableObject(true);
	}

	void Update()
	{
		// Update runs only while the panel is active, so Escape closes only an open panel.
		// Pressing it again during the slide schedules another WaitAndDisable.
		if (Input.GetKeyDown(KeyCode.Escape))
		{
			CloseClickEvent();
		}
	}
}
