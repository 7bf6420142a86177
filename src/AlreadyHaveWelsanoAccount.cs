/*
 * Provides the sign-in panel for an existing account, by email and password or through Facebook.
 * Awake registers the static instance, subscribes to the game-data and logout events and hides the
 * panel. OnLoadGameData loads the default art and parks the panel one canvas height below its
 * centre. OpenAlreadyHaveWelsanoAccountScreen slides it up and fades it in, and CloseClickEvent
 * slides it back down, reopens My Account and later resets and hides it. Email sign-in checks the
 * fields before sending a PUT, and success opens My Account. Facebook sign-in waits for an
 * FBManager profile event before sending its PUT, and success opens the chapter list.
 */
using Assets.Scripts.Api;
using Assets.Scripts.Helpers;
using ThirdParty.Facebook;
using UnityEngine;
using UnityEngine.UI;

public class AlreadyHaveWelsanoAccount : MonoBehaviour
{
	#region PUBLIC_VARIABLES

	/// <summary>
	/// Static handle assigned in Awake; a later instance waking would replace it.
	/// </summary>
	public static AlreadyHaveWelsanoAccount instance;

	public Image bg;
    [SerializeField] private Image imgLogo;
    public Text txtFacebook;

    public InputField inputEmailAddress;
    public InputField inputPassword;
    public CanvasGroup canvasGroup;
    [SerializeField] private Button fbBtn;
    [SerializeField] private GameObject orTxt;

    /// <summary>
    /// Off-screen local Y that the panel returns to. OnLoadGameData sets it to minus the canvas
    /// height, so a canvas 1920 high gives -1920.
    /// </summary>
    private float startingPos;

	#endregion PUBLIC_VARIABLES

    #region UNITY_CALLBACKS

	/// <summary>
	/// The events are subscribed before the object is deactivated, so they still arrive while it is
	/// hidden. Update does not run while it is hidden, so Escape only works once the panel is
	/// opened.
	/// </summary>
	private void Awake()
	{
		instance = this;

		ActionEvents.OnLoadGameData += OnLoadGameData;
		ActionEvents.OnLogoutPlayer += OnLogoutPlayer;

		EnableDisableObject(false);
	}

	#endregion UNITY_CALLBACKS

    #region CUSTOM_FUNCTIONS

    public void EnableDisableObject(bool value)
    {
        this.gameObject.SetActive(value);
    }

    /// <summary>
    /// Reads ChapterScreen.canvas, which ChapterScreen's Awake assigns, so that Awake must already
    /// have run when game data loads.
    /// </summary>
    private void OnLoadGameData()
    {
        bg.sprite = Resources.Load<Sprite>("Default/homepage-background");

        txtFacebook.text = "Login with Facebook";

        imgLogo.sprite = Resources.Load<Sprite>("Default/logo");

        // The aspect is set only if the sprite loaded. For example, a 512×256 texture gives
        // 512/256 = 2.0.
        if (imgLogo.sprite != null)
            imgLogo.GetComponent<AspectRatioFitter>().aspectRatio = (float)imgLogo.sprite.texture.width / (float)imgLogo.sprite.texture.height;

        startingPos = -ChapterScreen.canvas.rect.height;
        // Puts the panel below the view so the upward MoveBy in the open method slides it into
        // sight.
        this.transform.localPosition = new Vector2(0, startingPos);
    }

    private void OnLogoutPlayer()
    {
        EnableDisableObject(false);
    }

    /// <summary>
    /// Shows the loading panel with the UI blocker, then PUTs the credentials with the advertising
    /// ID, the social user ID and the auth headers. The callback hides the loader and parses the
    /// reply. GameData.SetLoggedState decides whether the login succeeded.
    /// </summary>
    private void _SignInWithObrorelAccount(string _email, string _pwd)
    {
        LoadingPanel.instance.EnableDisableObject(true, shouldUIBlock: true);

        var requestData = new CSRequestHelper
        {
            Uri = RestApi.getAPI_welsanoUserLogin(),
            Method = Constants.JSON_PUT_METHOD,
            Headers = GameManager.Instance.getGameData().buildAuthDict(),
            Body = new LoginResponse.WelsanoLoginInputParams
            {
                email = _email,
                password = _pwd,
                adId = AdvertisingID.getAdvertisingID(),
                gameCenterId = SocialManager.SharedInstance.GetUserID()
            }
        };

        ClientServerManager.SendServerCall(requestData, delegate (string response)
            {
                // The loader is hidden before the outcome is checked, so it closes on success, on
                // error, and when the reply has neither.
                LoadingPanel.instance.EnableDisableObject(false);

                var apiResponse = JsonUtility.FromJson<LoginResponse.RootObject>(response);
                if (GameManager.Instance.getGameData().SetLoggedState(apiResponse))
                {
					// My Account is opened and refreshed before this panel is hidden. The panel is
					// only deactivated here and does not slide away.
					MyAccountScreen.instance.EnableDisableObject (true);

					MyAccountScreen.instance.CustomInit ();
					EnableDisableObject(false);

					// Energy and ad data come from the same session object, so a success reply
					// must carry session.avatar and session.ads.
					GameManager.Instance.getGameData().UpdateEnergyInfo(apiResponse.session.avatar.energy_daily, apiResponse.session.avatar.energy_premium);
					GameManager.Instance.UpdateSessionAdsData(apiResponse.session.ads);

					// The fields are cleared only on success, so a failed attempt keeps what the
					// user typed.
					inputEmailAddress.text = string.Empty;
					inputPassword.text = string.Empty;
                }
				else if (apiResponse.errors != null && apiResponse.errors.Count > 0)
                {
					// Only the first server error is shown. A failed reply with an empty or null
					// error list leaves the screen silent.
					PopupScreen.instance.DisplayPopupClickEvent (LocalizationManager.SharedInstance.GetValueForKey ("ERROR", false), apiResponse.errors [0], this, true);
                }
            });
    }

    /// <summary>
    /// The checks run in order: an empty field is reported first, then a short password. Only input
    /// that passes both reaches the server call. The email format is not checked here.
    /// </summary>
    public void SignInWithWelsanoAccountClickEvent()
    {
        AudioManager.Instance.PlayButtonClickedSound();

        var tmp_email = inputEmailAddress.text;
        var tmp_pwd = inputPassword.text; 
        if (string.IsNullOrEmpty(tmp_email) || string.IsNullOrEmpty(tmp_pwd))
        {
            PopupScreen.instance.DisplayPopupClickEvent(LocalizationManager.SharedInstance.GetValueForKey("ERROR"), LocalizationManager.SharedInstance.GetValueForKey("EMAIL_OR_PASSWORD_CANT_BE_EMPTY"), this);
            return;
        }

        // The minimum is four characters. "abc" has length 3 and shows PASSWORD_TOO_SHORT, while
        // "abcd" passes.
        if(tmp_pwd.Length < 4)
        {
            PopupScreen.instance.DisplayPopupClickEvent(LocalizationManager.SharedInstance.GetValueForKey("ERROR"), LocalizationManager.SharedInstance.GetValueForKey("PASSWORD_TOO_SHORT"), this);
            return;
        }

        _SignInWithObrorelAccount(tmp_email, tmp_pwd);
    }

    /// <summary>
    /// Sends the Facebook token, ID, email and username to the register endpoint. Unlike email
    /// sign-in, errors go through GameManager's shared Response_ShowErrors instead of a direct
    /// popup.
    /// </summary>
    private void _LoginUserWithFB(string accToken, string fbID, string fbEmail, string fbUsername)
    {
        // Facebook login shows the loading panel without the UI blocker, unlike email sign-in.
        LoadingPanel.instance.EnableDisableObject(true, shouldUIBlock: false);

        var requestData = new CSRequestHelper
        {
            Uri = RestApi.getAPI_FbRegisterUser(),
            Method = Constants.JSON_PUT_METHOD,
            Headers = GameManager.Instance.getGameData().buildAuthDict(),
            Body = new LoginResponse.FBInputParams
            {
                facebook_id = fbID,
                email = fbEmail,
                adId = AdvertisingID.getAdvertisingID(),
                username = fbUsername,
                accessToken = accToken,
                gameCenterId = SocialManager.SharedInstance.GetUserID()
            }
        };

        ClientServerManager.SendServerCall(requestData, delegate (string response) {
            // Hidden without the blocker flag, matching how it was shown above.
            LoadingPanel.instance.EnableDisableObject(false, shouldUIBlock: false);

            var apiResponse = JsonUtility.FromJson<LoginResponse.RootObject>(response);
            // On success, energy and ads are updated before the scene switch so the chapter screen
            // opens with current values.
            if (GameManager.Instance.getGameData().SetLoggedState(apiResponse))
            {
                GameManager.Instance.getGameData().UpdateEnergyInfo(apiResponse.session.avatar.energy_daily, apiResponse.session.avatar.energy_premium);
                GameManager.Instance.UpdateSessionAdsData(apiResponse.session.ads);
					
                // A successful Facebook login goes straight to the chapter scene, not back to My
                // Account. The game is usually still in the chapters state (Settings only hid the
                // list), where SwitchTo does nothing, so the list is also shown and rebuilt here.
                GameManager.Instance.SwitchTo(GameManager.GAMESTATE_CHAPTERS, 0, string.Empty, string.Empty);
                // Clearing the shared flag lets ChapterScreen's Escape handling show its logout
                // prompt again.
                ChapterScreen.isOpenChildObject = false;
                ChapterScreen.instance.EnableDisableObject(true);
                ChapterScreen.instance.CustomInit();
                // This panel is only deactivated, not slid away, because the chapter screen now
                // takes over.
                EnableDisableObject(false);
            }
            else if (GameManager.Instance.Response_HasErrors(apiResponse))
            {
                GameManager.Instance.Response_ShowErrors(nameof(RestApi.getAPI_FbRegisterUser), apiResponse);
            }
        });
    }
	#endregion CUSTOM_FUNCTIONS

	#region FACEBOOK_RELATED
	public void LoginWithFacebookClickEvent()
	{
		AudioManager.Instance.PlayButtonClickedSound();

		// Subscribe before starting the login, so the profile callback cannot fire unheard.
		// Both handlers unsubscribe both, which keeps repeated taps from stacking duplicate
		// handlers once a profile arrives or the login fails.
		FBManager.Instance.OnFacebookProfileLoaded += LoginUserWithFB;
		FBManager.Instance.OnFacebookProfileError += HandleOnFacebookProfileError;

		// The login result arrives later, through exactly one of the two events subscribed above.
		FBManager.Instance.LoginWithReadPerm();
    }

	/// <summary>
	/// Only detaches both handlers. The error code is ignored and no message is shown, so the user
	/// stays on this panel and can tap again.
	/// </summary>
	private void HandleOnFacebookProfileError(int code)
	{
		FBManager.Instance.OnFacebookProfileLoaded -= LoginUserWithFB;
		FBManager.Instance.OnFacebookProfileError -= HandleOnFacebookProfileError;
	}

	/// <summary>
	/// Unsubscribes first, so a second profile event cannot start a second server request.
	/// </summary>
	private void LoginUserWithFB(string accToken, string fbID, string fbEmail, string fbUsername)
	{
		FBManager.Instance.OnFacebookProfileLoaded -= LoginUserWithFB;
		FBManager.Instance.OnFacebookProfileError -= HandleOnFacebookProfileError;

		_LoginUserWithFB(accToken, fbID, fbEmail, fbUsername);
	}

    #endregion

    #region UI_RELATED

    /// <summary>
    /// Activates the panel with alpha 0. It then moves up by Screen.height over 0.5 s after a 0.12
    /// s delay, in unscaled time. The fade runs 0→1 from 0.2 s for 0.3 s through ChangeMotionBlur,
    /// and OnCompleteBlur(1) pins alpha at exactly 1.
    /// </summary>
    public void OpenAlreadyHaveWelsanoAccountScreen()
    {
        EnableDisableObject(true);
        canvasGroup.alpha = 0;

		iTween.MoveBy(this.gameObject, iTween.Hash("y", Screen.height, "delay", 0.12f, "easeType", "easeOutQuad", "time", .5f, "ignoretimescale", true));

        iTween.ValueTo(this.gameObject, iTween.Hash("from", 0, "to", 1f, "delay", 0.2f, "time", 0.3f, "onupdate", "ChangeMotionBlur", "onupdatetarget", this.gameObject, "oncomplete", "OnCompleteBlur", "oncompleteparams", 1));
    }

    /// <summary>
    /// My Account is enabled first, so it is already underneath while this panel slides down by
    /// Screen.height over 0.5 s and fades 1→0 in 0.25 s. WaitAndDisable runs after 0.75 s, once the
    /// 0.5 s slide has ended.
    /// </summary>
    public void CloseClickEvent()
    {
		MyAccountScreen.instance.EnableDisableObject(true);

		MyAccountScreen.instance.CustomInit();

		iTween.MoveBy(this.gameObject, iTween.Hash("y", -Screen.height, "easeType", "easeInQuad", "time", .5f, "ignoretimescale", true));

		iTween.ValueTo(this.gameObject, iTween.Hash("from", 1, "to", 0f, "time", 0.25f, "onupdate", "ChangeMotionBlur", "onupdatetarget", this.gameObject, "oncomplete", "OnCompleteBlur", "oncompleteparams", 0));

        Invoke("WaitAndDisable", 0.75f);
    }

    /// <summary>
    /// Snaps back to startingPos so the next open starts from the same off-screen spot, however the
    /// last move ended.
    /// </summary>
    public void WaitAndDisable()
    {
        this.transform.localPosition = new Vector2(0, startingPos);
        EnableDisableObject(false);
    }

    /// <summary>
    /// Sets the canvas alpha. iTween calls this by the string "ChangeMotionBlur", so renaming it
    /// would leave the fade without an update target.
    /// </summary>
    void ChangeMotionBlur(float newValue)
    {
        canvasGroup.alpha = newValue;
    }

    /// <summary>
    /// Called by name as the oncomplete handler, with the oncompleteparams value: 1 after opening
    /// and 0 after closing.
    /// </summary>
    void OnCompleteBlur(int value)
    {
        canvasGroup.alpha = value;
    }

    #endregion UI_RELATED

    /// <summary>
    /// Escape behaves like the close button, but only while this panel is active.
    /// </summary>
    void Update()
    {
            if (Input.GetKeyDown(KeyCode.Escape))
            { 
				CloseClickEvent();
            }
    }
}
