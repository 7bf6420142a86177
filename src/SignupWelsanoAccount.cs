/*
 * Runs the email sign-up panel and its Facebook alternative. The panel waits one canvas height
 * below view, slides up with a delayed fade-in when opened, and slides back down when closed,
 * after which it is disabled and returned to its start. Email sign-up checks the fields, posts
 * them with the device's advertising and game center IDs, and on success shows the account screen.
 * Facebook sign-up waits for FBManager to deliver a profile, registers it, and goes to the chapter
 * list. Loading game data refreshes the artwork and start position, and logout hides the panel.
 */
using DG.Tweening;
using System.Collections;
using UnityEngine;
using UnityEngine.UI;
using Assets.Scripts.Api;
using Assets.Scripts.Helpers;
using ThirdParty.Facebook;
using UnityEngine.Events;

public class SignupWelsanoAccount : MonoBehaviour
{
  public static SignupWelsanoAccount instance;
  [SerializeField]
  Image imgLogo;
  [SerializeField]
  Button fbBtn;
  [SerializeField]
  GameObject orTxt;
  public Image bg;
  public InputField inputEmailAddress;
  public InputField inputPassword;
  public InputField inputNameOfCharacter;
  /// <summary>
  /// OnLoadGameData sets this to the negative canvas height, and WaitAndDisable returns the panel
  /// here so each opening starts from the same place.
  /// </summary>
  float startingPos;

  public CanvasGroup canvasGroup;

  void Awake()
  {
    instance = this;
    ActionEvents.OnLoadGameData += OnLoadGameData;
    ActionEvents.OnLogoutPlayer += OnLogoutPlayer;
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

    if (imgLogo.sprite != null)
    {
      // Matches the fitter to the texture's shape: for example, a 600 by 300 logo gives 2.0. The
      // 1.0f factor keeps this from being integer division.
      imgLogo.GetComponent<AspectRatioFitter>().aspectRatio = 1.0f * imgLogo.sprite.texture.width / imgLogo.sprite.texture.height;
    }

    // For a canvas 1920 units tall, this places the panel at local Y -1920, just below the visible
    // area.
    startingPos = -ChapterScreen.canvas.rect.height;
    transform.localPosition = new Vector2(0.0f, startingPos);
  }

  void OnLogoutPlayer()
  {
    EnableDisableObject(false);
  }

  public void SignUpWithWelsanoAccountClickEvent()
  {
    AudioManager.Instance.PlayButtonClickedSound();
    string _email = inputEmailAddress.text;
    string _pwd = inputPassword.text;
    string _username = inputNameOfCharacter.text;

    // Email and password must both be present, and the password needs at least 4 characters, so a
    // 3-character password gets the too-short popup. The character name may be empty and is sent
    // as it is.
    if (string.IsNullOrEmpty(_email) || string.IsNullOrEmpty(_pwd))
    {
      PopupScreen.instance.DisplayPopupClickEvent(LocalizationManager.SharedInstance.GetValueForKey("ERROR")
        , LocalizationManager.SharedInstance.GetValueForKey("EMAIL_OR_PASSWORD_CANT_BE_EMPTY")
        , this);
    }
    else if (_pwd.Length < 4)
    {
      PopupScreen.instance.DisplayPopupClickEvent(LocalizationManager.SharedInstance.GetValueForKey("ERROR")
        , LocalizationManager.SharedInstance.GetValueForKey("PASSWORD_TOO_SHORT")
        , this);
    }
    else
    {
      _SignupWithWelsanoAccount(_email, _pwd, _username);
    }
  }

  void _SignupWithWelsanoAccount(string _email, string _pwd, string _username)
  {
    LoadingPanel.instance.EnableDisableObject(true);

    CSRequestHelper currentRequest = new CSRequestHelper();
    currentRequest.Uri = RestApi.getAPI_welsanoUserLogin();
    currentRequest.Method = "POST";
    currentRequest.Headers = GameManager.Instance.getGameData().buildAuthDict();

    LoginResponse.WelsanoSignupInputParams reqData = new LoginResponse.WelsanoSignupInputParams();
    reqData.email = _email;
    reqData.password = _pwd;
    reqData.username = _username;
    reqData.adId = AdvertisingID.getAdvertisingID();
    reqData.gameCenterId = SocialManager.SharedInstance.GetUserID();

    currentRequest.Body = reqData;

    ClientServerManager.SendServerCall(currentRequest, (string response) =>
    {
      // The loading panel is hidden before the response is examined, so it also goes away when
      // sign-up fails.
      LoadingPanel.instance.EnableDisableObject(false, false);

      LoginResponse.RootObject _responseObject = JsonUtility.FromJson<LoginResponse.RootObject>(response);

      // SetLoggedState decides success. On success the fields are cleared, so the typed password
      // is not left for the next visit. A failure that carries no error list shows nothing.
      if (GameManager.Instance.getGameData().SetLoggedState(_responseObject))
      {
        GameManager.Instance.getGameData().UpdateEnergyInfo(_responseObject.session.avatar.energy_daily,
          _responseObject.session.avatar.energy_premium);

        MyAccountScreen.instance.EnableDisableObject(true);
        MyAccountScreen.instance.CustomInit();
        EnableDisableObject(false);
        inputEmailAddress.text = string.Empty;
        inputPassword.text = string.Empty;
        inputNameOfCharacter.text = string.Empty;
      }
      else if (_responseObject.errors != null && _responseObject.errors.Count > 0)
      {
        // Only the first server error is shown.
        PopupScreen.instance.DisplayPopupClickEvent(LocalizationManager.SharedInstance.GetValueForKey("ERROR")
        , _responseObject.errors[0]
        , this);
      }
    });
  }

  // Handle the facebook sign up
  public void SignUpWithFacebookClickEvent()
  {
    AudioManager.Instance.PlayButtonClickedSound();

    // Handlers are added on every tap and removed when a profile loads or the login fails, so
    // each tap gets one callback.
    FBManager.Instance.OnFacebookProfileLoaded += LoginUserWithFB;
    FBManager.Instance.OnFacebookProfileError += HandleOnFacebookProfileError;
    FBManager.Instance.LoginWithReadPerm();
  }

  void HandleOnFacebookProfileError(int code)
  {
    FBManager.Instance.OnFacebookProfileLoaded -= LoginUserWithFB;
    FBManager.Instance.OnFacebookProfileError -= HandleOnFacebookProfileError;
  }

  public void OpenSignUpWelsanoAccount()
  {
    EnableDisableObject(true);

    // Alpha starts at 0, so nothing is visible until the fade begins at 0.2 seconds. The slide
    // starts at 0.12 seconds and moves the panel up by the screen height over 0.5 seconds,
    // ignoring the time scale.
    canvasGroup.alpha = 0.0f;
    iTween.MoveBy(gameObject,
                  new Hashtable() {
      {"y", Screen.height},
      {"delay", 0.12f},
      {"easeType", "easeOutQuad"},
      {"time", 0.5f},
      {"ignoretimescale", true}
                  });

    // ChangeMotionBlur applies each interpolated value as the canvas alpha, and OnCompleteBlur
    // then sets the exact end value passed in oncompleteparams, here 1.
    iTween.ValueTo(gameObject, iTween.Hash("from", 0,
                                           "to", 1.0f,
                                           "delay", 0.2f,
                                           "time", 0.3f,
                                           "onupdate", "ChangeMotionBlur",
                                           "onupdatetarget", gameObject,
                                           "oncomplete", "OnCompleteBlur",
                                           "oncompleteparams", 1));
  }

  public void CloseClickEvent()
  {
    // The account screen is shown underneath before this panel leaves, so it is already visible as
    // the panel slides away.
    MyAccountScreen.instance.EnableDisableObject(true);
    MyAccountScreen.instance.CustomInit();
    iTween.MoveBy(gameObject,
                  new Hashtable() {
      {"y", -Screen.height},
      {"easeType", "easeInQuad"},
      {"time", 0.5f},
      {"ignoretimescale", true}
                  });

    iTween.ValueTo(gameObject, iTween.Hash("from", 1,
                                           "to", 0f,
                                           "time", 0.25f,
                                           "onupdate", "ChangeMotionBlur",
                                           "onupdatetarget", gameObject,
                                           "oncomplete", "OnCompleteBlur",
                                           "oncompleteparams", 0));
    // The move lasts 0.5 seconds and the fade 0.25, so disabling at 0.75 seconds comes after both
    // have ended.
    Invoke("WaitAndDisable", 0.75f);
  }

  public void WaitAndDisable()
  {
    transform.localPosition = new Vector2(0.0f, startingPos);
    EnableDisableObject(false);
  }

  void ChangeMotionBlur(float newValue)
  {
    canvasGroup.alpha = newValue;
  }

  void OnCompleteBlur(int value)
  {
    canvasGroup.alpha = value;
  }

  void LoginUserWithFB(string accToken, string fbID, string fbEmail, string fbUsername)
  {
    // The handlers come off before the request, so a later profile event from FBManager cannot
    // start a second registration.
    FBManager.Instance.OnFacebookProfileLoaded -= LoginUserWithFB;
    FBManager.Instance.OnFacebookProfileError -= HandleOnFacebookProfileError;
    LoadingPanel.instance.EnableDisableObject(true, false);
    _LoginUserWithFB(accToken, fbID, fbEmail, fbUsername);
  }

  void _LoginUserWithFB(string accToken, string fbID, string fbEmail, string fbUsername)
  {
    CSRequestHelper currentRequest = new CSRequestHelper();
    currentRequest.Uri = RestApi.getAPI_FbRegisterUser();
    currentRequest.Method = "POST";
    currentRequest.Headers = GameManager.Instance.getGameData().buildAuthDict();

    // The body carries the Facebook ID, email, name and access token from the profile callback,
    // plus the advertising and game center IDs.
    LoginResponse.FBInputParams reqData = new LoginResponse.FBInputParams();
    reqData.facebook_id = fbID;
    reqData.email = fbEmail;
    reqData.adId = AdvertisingID.getAdvertisingID();
    reqData.username = fbUsername;
    reqData.accessToken = accToken;
    reqData.gameCenterId = SocialManager.SharedInstance.GetUserID();

    currentRequest.Body = reqData;

    ClientServerManager.SendServerCall(currentRequest, (string response) =>
    {
      LoadingPanel.instance.EnableDisableObject(false, false);

      LoginResponse.RootObject _responseObject = JsonUtility.FromJson<LoginResponse.RootObject>(response);

      if (GameManager.Instance.getGameData().SetLoggedState(_responseObject))
      {
        // Facebook sign-up copies energy and ads data from the returned session before switching
        // to the chapter list.
        GameManager.Instance.getGameData().UpdateEnergyInfo(_responseObject.session.avatar.energy_daily,
          _responseObject.session.avatar.energy_premium);

        GameManager.Instance.UpdateSessionAdsData(_responseObject.session.ads);

        GameManager.Instance.SwitchTo(GameManager.GAMESTATE_CHAPTERS, 0, "", "");
        // Usually still in the chapters state (Settings only hid the list), where SwitchTo does
        // nothing: show and rebuild it here too.
        ChapterScreen.isOpenChildObject = false;
        ChapterScreen.instance.EnableDisableObject(true);
        ChapterScreen.instance.CustomInit();
        EnableDisableObject(false);
      }
      else if (GameManager.Instance.Response_HasErrors(_responseObject))
      {
        GameManager.Instance.Response_ShowErrors(nameof(RestApi.getAPI_FbRegisterUser), _responseObject, false);
      }
    });
  }

  void Update()
  {
    // Escape closes the panel the same way its close button does, and only while the object is
    // active.
    if (Input.GetKeyDown(KeyCode.Escape))
    {
      CloseClickEvent();
    }
  }
}
