/*
 * Starts hidden and, when game data is loaded, sets the background and logo from bundled
 * resources. Play sends a guest login with the advertising id and the social user id. When the
 * game data accepts the reply, Play records energy and ad settings and switches to the chapters
 * state. Otherwise it hides the loading panel and shows the first error, if there is one. Connect
 * opens the login screen over this one, and Language opens the picker and sets the flag that
 * Update checks.
 */
using UnityEngine;
using UnityEngine.UI;
using Assets.Scripts.Api;
using Assets.Scripts.Helpers;

/// <summary>
/// First screen without a saved session: play as a guest, connect with an account, or pick the
/// language.
/// </summary>
public class TitleScreen : MonoBehaviour
{
	public static TitleScreen instance;

	public Image bg;
	public Image imgLogo;
	public AspectRatioFitter logoRatio;

	bool isLangPopupShown;

	void Awake()
	{
		instance = this;
		ActionEvents.OnLoadGameData += OnLoadGameData;
		EnableDisableObject(false);
	}

	public void EnableDisableObject(bool value)
	{
		gameObject.SetActive(value);
	}

	void OnLoadGameData()
	{
		bg.sprite = Resources.Load<Sprite>("Default/homepage-background");
		imgLogo.sprite = Resources.Load<Sprite>("Default/logo");
		// Resources.Load gives null when the sprite is missing, and the logo ratio then stays as
		// it was.
		if (imgLogo.sprite != null)
		{
			// A 512×256 logo gives a ratio of 2.
			logoRatio.aspectRatio = (float)imgLogo.sprite.texture.width / (float)imgLogo.sprite.texture.height;
		}
	}

	public void PlayClickEvent()
	{
		AudioManager.Instance.PlayButtonClickedSound();
		LoadingPanel.instance.EnableDisableObject(true);

		var crh = new CSRequestHelper()
		{
			Uri = RestApi.getAPI_GuestLogin(),
			Method = "PUT",
			Headers = GameManager.Instance.getGameData().buildAuthDict(),
			Body = new LoginResponse.InputParams()
			{
				adId = AdvertisingID.getAdvertisingID(),
				gameCenterId = SocialManager.SharedInstance.GetUserID()
			}
		};
		ClientServerManager.SendServerCall<string>(crh, (response =>
		{
			LoginResponse.RootObject loginResponse = JsonUtility.FromJson<LoginResponse.RootObject>(response);
			if (GameManager.Instance.getGameData().SetLoggedState(loginResponse))
			{
				LoadingPanel.instance.EnableDisableObject(true, false);
				LoadingPanel.instance.EnableSplashBackground(true);
				GameManager.Instance.getGameData().UpdateEnergyInfo(loginResponse.session.avatar.energy_daily, loginResponse.session.avatar.energy_premium);
				GameManager.Instance.UpdateSessionAdsData(loginResponse.session.ads);
				GameManager.Instance.SwitchTo(GameManager.GAMESTATE_CHAPTERS);
			}
			else
			{
				LoadingPanel.instance.EnableDisableObject(false);
				// A failed reply without errors only hides the loading panel.
				if (GameManager.Instance.Response_HasErrors(loginResponse))
				{
					PopupScreen.instance.DisplayPopupClickEvent(
						LocalizationManager.SharedInstance.GetValueForKey("ERROR", false), loginResponse.errors[0], this);
				}
			}
		}), true);
	}

	public void ConnectClickEvent()
	{
		AudioManager.Instance.PlayButtonClickedSound();
		LoginScreen.instance.EnableDisableObject(true);
	}

	public void LanguageClickEvent()
	{
		AudioManager.Instance.PlayButtonClickedSound();
		LanguageScreen.instance.EnableDisableObject(true);
		// While this flag is set, Escape is left to the language picker.
		isLangPopupShown = true;
	}

	/// <summary>
	/// Private and not called anywhere in this class, so it is reached only by name, as a message.
	/// </summary>
	void OnLanguagePopupClosed()
	{
		isLangPopupShown = false;
	}

	void Update()
	{
		// Escape quits from the title itself, not while a screen or popup is open over it.
		if (Input.GetKeyDown(KeyCode.Escape) && !isLangPopupShown && !PopupScreen.instance.PopupState()
			&& !LoginScreen.instance.gameObject.activeSelf && !RecoverPasswordScreen.instance.gameObject.activeSelf)
		{
			Application.Quit();
		}
	}
}
