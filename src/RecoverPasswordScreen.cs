/*
 * Checks that an email was typed, then POSTs it with the session's auth headers. The server's
 * answer is shown in the shared popup, with this screen as the popup's reply target. An empty
 * field gives an error popup and no request. The loading panel covers the wait and goes away
 * before the reply is read, whether or not the reply holds errors. Closing returns to the login
 * screen.
 */
using UnityEngine;
using UnityEngine.UI;
using Assets.Scripts.Api;
using Assets.Scripts.Helpers;

/// <summary>
/// Sends the typed email to the server's password recovery and shows its answer.
/// </summary>
public class RecoverPasswordScreen : MonoBehaviour
{
	public static RecoverPasswordScreen instance;

	public InputField inputEmailAddress;

	void Awake()
	{
		instance = this;
		EnableDisableObject(false);
	}

	public void EnableDisableObject(bool value)
	{
		gameObject.SetActive(value);
	}

	public void SendClickEvent()
	{
		AudioManager.Instance.PlayButtonClickedSound();
		if (string.IsNullOrEmpty(inputEmailAddress.text))
		{
			PopupScreen.instance.DisplayPopupClickEvent(LocalizationManager.SharedInstance.GetValueForKey("ERROR", false),
				LocalizationManager.SharedInstance.GetValueForKey("EMAIL_CANT_BE_EMPTY", false), this);
			return;
		}
		LoadingPanel.instance.EnableDisableObject(true);

		var crh = new CSRequestHelper()
		{
			Uri = RestApi.getAPI_RecoverPassword(),
			Method = "POST",
			Headers = GameManager.Instance.getGameData().buildAuthDict(),
			Body = new RecoverPasswordResponse.InputParams() { email = inputEmailAddress.text }
		};
		ClientServerManager.SendServerCall<string>(crh, (response =>
		{
			LoadingPanel.instance.EnableDisableObject(false);
			RecoverPasswordResponse.RootObject apiResponse = JsonUtility.FromJson<RecoverPasswordResponse.RootObject>(response);
			if (GameManager.Instance.Response_HasErrors(apiResponse))
			{
				// Only the first of the returned errors is shown.
				PopupScreen.instance.DisplayPopupClickEvent(LocalizationManager.SharedInstance.GetValueForKey("ERROR", false), apiResponse.errors[0], this);
				return;
			}
			PopupScreen.instance.DisplayPopupClickEvent(string.Empty, apiResponse.payload.message, this);
		}), true);
	}

	public void CloseClickEvent()
	{
		AudioManager.Instance.PlayButtonClickedSound();
		LoginScreen.instance.EnableDisableObject(true);
		EnableDisableObject(false);
	}
}
