/*
 * Runs an account panel that slides up from 400 units below its resting spot while fading in. The
 * panel shows the avatar id, email and app version, and lets the player rename the avatar, change
 * language, or delete the account. It listens for game-data loads, which reset its artwork and
 * park it at the hidden position, and for logout, which hides it. Each server reply is parsed with
 * JsonUtility, checked first for a logged-out state and then for errors, and only after that
 * stored into game data. WaitAndDisable deactivates the object once a close tween has had time to
 * finish.
 */
using Assets.Scripts.Api;
using Assets.Scripts.Helpers;
using DG.Tweening;
using UnityEngine;
using UnityEngine.UI;

public class MyAccountScreen : MonoBehaviour
{
	#region PUBLIC VARIABLES

	public static MyAccountScreen instance;

	#endregion PUBLIC VARIABLES

	#region DATA MEMBERS

	/// <summary>
	/// Fetched in Awake and shared by the tweens, OnLoadGameData and WaitAndDisable.
	/// </summary>
	RectTransform rectTransform;
	/// <summary>
	/// While true, Escape does not close the panel. ChangeLanguageClickEvent sets it and
	/// OnLanguagePopupClosed clears it.
	/// </summary>
	private bool isLangPopupShown;
	[SerializeField]
	private GameObject mergeAccountSection;
    public Image flag;
    public Text Language;

    public Image bg;

    public Image imgLogo;

    public AspectRatioFitter logoRatio;

    public Text textMyInformation;

    public Text textChangeNameInformation;

    public InputField inputFieldUserName;
	public CanvasGroup canvasGroup;
    public Toggle deleteAccountThisGame;
    public Toggle deleteAccountAllGames;
    /// <summary>
    /// Used both as the closed resting place and as the start of the open tween; y 0 is the shown
    /// position.
    /// </summary>
    private Vector2 hiddenPosition = new Vector2(0, -400);
    #endregion DATA MEMBERS

    #region UNITY_CALLBACKS

    private void Awake()
	{
		instance = this;
		// Cached before the event subscriptions, because OnLoadGameData needs it.
		rectTransform = GetComponent<RectTransform>();
		
		ActionEvents.OnLoadGameData += OnLoadGameData;
        ActionEvents.OnLogoutPlayer += OnLogoutPlayer;

        // Subscriptions stay in place while inactive, since only OnDestroy removes them.
        EnableDisableObject(false);
    }
	/// <summary>
	/// Runs on every activation. It refreshes the name field from the cached username, the flag
	/// sprite from "Flags/" plus the locale code, and the language label.
	/// </summary>
	private void OnEnable()
	{
		mergeAccountSection.SetActive(GameManager.Instance.getGameData().IsGuestUser);
        // With a user id of 0, the merge section is shown and the all-games delete toggle is
        // hidden. Any other id reverses both.
        if(GameManager.Instance.getGameData().GetUserId()==0)
        {
            mergeAccountSection.SetActive(true);
            deleteAccountAllGames.gameObject.SetActive(false);
        }
        else
        {
            mergeAccountSection.SetActive(false);
            deleteAccountAllGames.gameObject.SetActive(true);
        }
        if (GameManager.Instance!=null)
        {
            inputFieldUserName.text = GameManager.Instance.getGameData().Username;
        }        
        flag.sprite = Resources.Load<Sprite>("Flags/" + Utils.GetLocaleCode());
        Language.text = Utils.GetLanguageName(Utils.GetLocaleCode());
	}

	public void EnableDisableObject(bool value)
	{
		gameObject.SetActive(value);
	}

	private void OnLoadGameData()
    {
        bg.sprite = Resources.Load<Sprite>("Default/chapter-background");

        imgLogo.sprite = Resources.Load<Sprite>("Default/logo");
        if (imgLogo.sprite != null)
        {
            logoRatio.aspectRatio = (float)imgLogo.sprite.texture.width / (float)imgLogo.sprite.texture.height;
        }
		// Parks the panel 400 units down so that the first OpenMyAccountScreen slides it up.
		rectTransform.anchoredPosition = hiddenPosition;
    }

   /// <summary>
   /// Skips the request when a username is already cached. Otherwise it fetches the name and price,
   /// stores session energy, ads, name and price, then fills the field and the hint text.
   /// </summary>
   public void LoadUserName()
    {
        if (!string.IsNullOrEmpty(GameManager.Instance.getGameData().Username))
        {
            return;
        }

        var crh = new CSRequestHelper()
        {
            Uri = RestApi.getAPI_GetUserName(GameManager.Instance.getGameData().GetAvatarId()),
            Method = "GET",
            Headers = GameManager.Instance.getGameData().buildAuthDict()
        };
        ClientServerManager.SendServerCall<string>(crh, (response =>
        {            
            GetUserName.RootObject getUserNameInfo = JsonUtility.FromJson<GetUserName.RootObject>(response);  
            if (GameManager.Instance.Response_IsLoggedOut(getUserNameInfo)) 
            { 
                return; 
            }
            if (GameManager.Instance.Response_HasErrors(getUserNameInfo)) 
            { 
                GameManager.Instance.Response_ShowErrors("getAPI_GetUserName", getUserNameInfo, true); 
                return; 
            }
            GameManager.Instance.getGameData().UpdateEnergyInfo(getUserNameInfo.session.avatar.energy_daily, getUserNameInfo.session.avatar.energy_premium);
            GameManager.Instance.UpdateSessionAdsData(getUserNameInfo.session.ads);
            GameManager.Instance.getGameData().Username = getUserNameInfo.payload.username;
            GameManager.Instance.getGameData().ChangePAPrice = getUserNameInfo.payload.price;
            inputFieldUserName.text = string.Empty + getUserNameInfo.payload.username;
            // A price of 0 or less shows the free-change text. Otherwise "{{ price }}" is
            // replaced, so a price of 50 puts "50" into the sentence.
            if (GameManager.Instance.getGameData().ChangePAPrice <= 0)
                    textChangeNameInformation.text =LocalizationManager.SharedInstance.GetValueForKey("CHANGE_GAME_NAME_FREE_TEXT", false);
            else
                textChangeNameInformation.text = LocalizationManager.SharedInstance.GetValueForKey("CHANGE_GAME_NAME_TEXT", false).Replace("{{ price }}", GameManager.Instance.getGameData().ChangePAPrice.ToString());
        }), true);
    }


    /// <summary>
    /// Maps a list index to a locale code; index 2 selects the third entry in the language list.
    /// </summary>
    private void HandleOnLanguageChange(int selected)
    {
        AudioManager.Instance.PlayButtonClickedSound();
        string lang = LangaugeList.langaugeList.items[selected];
        Utils.SetLocaleCode(lang);
    }
    public void ChangeLanguageClickEvent()
    {
        AudioManager.Instance.PlayButtonClickedSound();
        LanguageScreen.instance.EnableDisableObject(true);
        isLangPopupShown = true;
    }

    #endregion UNITY_CALLBACKS

    #region PRIVATE METHODS

    private void OnLogoutPlayer()
	{		
		EnableDisableObject(false);
	}

	public void MenuButtonClickEvent()
	{
		AudioManager.Instance.PlayButtonClickedSound();
		MenuScreen.instance.EnableDisableObject(true);
	}

	public void SettingsButtonClickEvent()
	{
		AudioManager.Instance.PlayButtonClickedSound();
		SettingsScreen.instance.EnableDisableObject(true);
	}

	/// <summary>
	/// DOKill stops any running slide or fade so the new tweens start cleanly. Alpha is reset to 0
	/// so the 0.3 s fade always starts from transparent.
	/// </summary>
	public void OpenMyAccountScreen()
	{
		// A close still under way would hide the screen again.
		CancelInvoke("WaitAndDisable");
		rectTransform.DOKill();
		canvasGroup.DOKill();
		EnableDisableObject(true);
		canvasGroup.alpha = 0;

		rectTransform.DOAnchorPosY(0, 0.3f).SetEase(Ease.InQuad);
		canvasGroup.DOFade(1, 0.3f);
	}

    /// <summary>
    /// The chapter screen is turned on underneath before the panel leaves. The slide takes 0.3 s
    /// and the fade 0.4 s, so the 0.75 s WaitAndDisable fires after both finish.
    /// </summary>
    public void CloseClickEvent()
    {
		AudioManager.Instance.PlayButtonClickedSound();
		ChapterScreen.instance.EnableDisableObject(true);
		ChapterScreen.instance.Invoke("UpdateOpenChildObject", 0.15f);
		rectTransform.DOAnchorPosY(hiddenPosition.y, 0.3f).SetEase(Ease.OutQuad);
		canvasGroup.DOFade(0, 0.4f);
        Invoke("WaitAndDisable", 0.75f);
		PromoteGame.instance.DisplayPromoteData();
    }

	/// <summary>
	/// Same close as CloseClickEvent, but with no click sound, a 0.5 s fade, and a CustomInit on
	/// the chapter screen so it rebuilds after the language change.
	/// </summary>
	public void CloseFromLanguageScreen()
	{
		ChapterScreen.instance.EnableDisableObject(true);
		ChapterScreen.instance.CustomInit();
		rectTransform.DOAnchorPosY(hiddenPosition.y, 0.3f).SetEase(Ease.OutQuad);
		canvasGroup.DOFade(0, 0.5f);
		Invoke("WaitAndDisable", 0.75f);
		ChapterScreen.instance.Invoke("UpdateOpenChildObject", 0.15f);
	}
	/// <summary>
	/// Snaps the panel back to the hidden position in case a tween was cut short, then deactivates
	/// it.
	/// </summary>
	private void WaitAndDisable()
	{
		rectTransform.anchoredPosition = hiddenPosition;
		EnableDisableObject(false);
	}

	public void AlreadyWelsanoAccountClickEvent()
	{
		AudioManager.Instance.PlayButtonClickedSound();
		AlreadyHaveWelsanoAccount.instance.OpenAlreadyHaveWelsanoAccountScreen();
		EnableDisableObject(false);
	}

	public void DontHaveWelsanoClickEvent()
	{
		AudioManager.Instance.PlayButtonClickedSound();
		SignupWelsanoAccount.instance.OpenSignUpWelsanoAccount();
		EnableDisableObject(false);
	}
    /// <summary>
    /// The all-games toggle wins when both toggles are on. With neither on, the route stays empty
    /// and nothing is shown or sent.
    /// </summary>
    public void DeleteAccountClickEvent()
    {
        AudioManager.Instance.PlayButtonClickedSound();
        string strRouteToCall = string.Empty;
        if (deleteAccountAllGames.isOn)
        {
            strRouteToCall = RestApi.getAPI_deleteAccountAllGames();
        }
        else if (deleteAccountThisGame.isOn)
        {
            strRouteToCall = RestApi.getAPI_deleteAccountThisGame();
        }
        if(strRouteToCall!=string.Empty)
        {
            PopupScreen.instance.DisplayPopupClickEvent(LocalizationManager.SharedInstance.GetValueForKey("WARNING_TITLE", false),LocalizationManager.SharedInstance.GetValueForKey("WARNING_REMOVE_ACCOUNT_TEXT", false), (buttonID) => 
            {
                // Only button 1 sends the DELETE; any other button closes the warning without a
                // request.
                if (buttonID == 1)
                {  
                    var crh = new CSRequestHelper()
                    {
                        Uri = strRouteToCall,
                        Method = "DELETE",
                        Headers = GameManager.Instance.getGameData().buildAuthDict()                        
                    };

                    ClientServerManager.SendServerCall<string>(crh, (response => {

                        LoginResponse.RootObject deleteResponse = JsonUtility.FromJson<LoginResponse.RootObject>(response);                        
                        if (deleteResponse.status=="success")
                        {                                                        
                            OnUserDeleted();
                        }
                        else
                        {
                            // Retrying reruns the whole click handler, so the warning popup
                            // appears again and the route is picked from the toggles as they are
                            // at that moment.
                            GameManager.Instance.Response_ErrorRetry(0, () =>
                            {
                                DeleteAccountClickEvent();
                            });
                        }
                    }), true);
                    
                }
            }, false, true);
        }        
    }
    void OnUserDeleted()
    {
        // Local state is cleared before logout is broadcast and the scene switches, so the
        // listeners and the title screen see a reset user.
        GameManager.Instance.getGameData().ResetPersistentUser(false);
        ThirdParty.Facebook.FBManager.Instance.LogoutUser();
        ActionEvents.LogoutPlayer();
        GameManager.Instance.SwitchTo(GameManager.GAMESTATE_TITLE);        
    }
    /// <summary>
    /// The user-id test here matches the one in BuildMyInformation. Registered users get the email
    /// line, and the text's parent grows 50 units taller.
    /// </summary>
    public void CustomInit()
    {
        textMyInformation.text = BuildMyInformation();

        if (GameManager.Instance.getGameData().GetUserId() != 0)
        {
            RectTransform rtParent = textMyInformation.transform.parent.GetComponent<RectTransform>();
            Vector2 size = rtParent.sizeDelta;
            size.y += 50;
            rtParent.sizeDelta = size;
        }
    }
    /// <summary>
    /// The comparison uses trimmed text. "  Ann " against a stored "Ann" counts as unchanged and
    /// sends nothing.
    /// </summary>
    public void UpdateUserName(InputField inputField)
    {
        if (inputField.text.Trim() != GameManager.Instance.getGameData().Username)
        {
            LoadingPanel.instance.EnableDisableObject(true,false);
            _UpdateUserName(inputField);
        }
    }
	
	private void _UpdateUserName(InputField inputField)
    {
        var crh = new CSRequestHelper()
        {
            Uri = RestApi.postAPI_PostUpdateUserName(GameManager.Instance.getGameData().GetAvatarId(), inputField.text),
            Method = "PUT",
            Headers = GameManager.Instance.getGameData().buildAuthDict(),
            Body = new GetUserName.WelsanoChangeUserNameInputParams()
            {
                username = inputField.text.Trim()
            }
        };
        ClientServerManager.SendServerCall<string>(crh, (response =>
        {
            GetUserName.RootObject getUserNameInfo = JsonUtility.FromJson<GetUserName.RootObject>(response);
            if (GameManager.Instance.Response_IsLoggedOut(getUserNameInfo)) 
            { 
                return; 
            }
            if (GameManager.Instance.Response_HasErrors(getUserNameInfo)) 
            { 
                GameManager.Instance.Response_ShowErrors("postAPI_PostUpdateUserName", getUserNameInfo, true); 
                return; 
            }
			// The loading panel is turned off only after the logged-out and error checks have
			// passed.
			LoadingPanel.instance.EnableDisableObject(false, false);
			GameManager.Instance.getGameData().UpdateEnergyInfo(getUserNameInfo.session.avatar.energy_daily, getUserNameInfo.session.avatar.energy_premium);
			GameManager.Instance.UpdateSessionAdsData(getUserNameInfo.session.ads);
			GameManager.Instance.getGameData().Username = getUserNameInfo.payload.username;            
            inputField.text = string.Empty + GameManager.Instance.getGameData().Username;
            PopupScreen.instance.DisplayPopupClickEvent(string.Empty, LocalizationManager.SharedInstance.GetValueForKey("UPDATE_DONE", false),
                this, true, true);
        }), true);
    }

    /// <summary>
    /// Builds rich text: the avatar id in bold, then the bold email and a blank line for a
    /// registered user, or a single newline for a user id of 0, then the version label. The replace
    /// runs over the whole text and puts the bold Application.version where "{{ version }}" stands.
    /// </summary>
    private string BuildMyInformation()
    {
        string text = string.Empty;
        text += LocalizationManager.SharedInstance.GetValueForKey("YOUR_AVATAR_ID",false);
        text += " <b>";
        text += GameManager.Instance.getGameData().GetAvatarId();
        text += "</b>\n";
        if (GameManager.Instance.getGameData().GetUserId() != 0)
        {
            text += LocalizationManager.SharedInstance.GetValueForKey("EMAIL", false);
            text += " <b>";
            text += GameManager.Instance.getGameData().EmailId;
            text += "</b>\n\n";
        }
        else
        {
            text += "\n";
        }
		text += LocalizationManager.SharedInstance.GetValueForKey("VERSION",false);
		text = text.Replace("{{ version }}", "<b>" + Application.version + "</b>");
		return text;
    }

    private void OnLanguagePopupClosed()
    {
        isLangPopupShown = false;
    }


    /// <summary>
    /// Escape acts like the close button unless the language popup is flagged as open.
    /// </summary>
    private void Update()
    {
        if (Input.GetKeyDown(KeyCode.Escape) && !isLangPopupShown)
        {            
            CloseClickEvent();
        }
    }
    #endregion PRIVATE METHODS
}
