/*
 * Runs the settings panel. It slides down from above the screen to open, and slides back up to
 * close before turning itself off once the tween has had time to end. Its buttons hand off to the
 * account and support screens, toggle music and effects through AudioManager, log out, or quit.
 * The game-data event resyncs the toggles and parks the panel off screen, and the logout event
 * hides it. The account menu label shows the cached username, or one fetched from the server when
 * none is cached.
 */
using DG.Tweening;
using UnityEngine;
using UnityEngine.UI;
using Assets.Scripts.Api;
using Assets.Scripts.Helpers;
using UnityEngine.Events;
using ThirdParty.Facebook;

public class SettingsScreen : MonoBehaviour
{
  public static SettingsScreen instance;

  [SerializeField]
  GameObject iPhoneXPadding;

  [SerializeField]
  RectTransform rectTransform;

  /// <summary>
  /// Field initializers run when the component is created, so this uses the screen height at that
  /// moment. An anchored Y equal to that height puts the panel one screen above its open position
  /// at Y 0.
  /// </summary>
  Vector2 hiddenPosition = new Vector2(0.0f, Screen.height);

  [SerializeField]
  GameObject quitBtn;

  [SerializeField]
  GameObject logoutSeparator;

  [SerializeField]
  Text menuItemMyAccounts;


  public Toggle musicToggle;
  public Toggle backgroundEffectToggle;

  RectTransform canvas;

  public CanvasGroup canvasGroup;

  void Awake()
  {
    instance = this;
    ActionEvents.OnLogoutPlayer += OnLogoutPlayer;
    ActionEvents.OnLoadGameData += OnLoadGameData;
    // Deactivating here also stops Update, so Escape is only polled while the panel is active.
    EnableDisableObject(false);
    quitBtn.SetActive(false);
    logoutSeparator.SetActive(false);

    iPhoneXPadding.SetActive(Utils.CheckIfSeriesX());
  }

  public void EnableDisableObject(bool value)
  {
    gameObject.SetActive(value);
  }

  void EnableDisableObjectWithAnimation(bool value)
  {
    if (value)
    {
      OpenSettingsScreen();
    }
    else
    {
      // The slide takes 0.3 seconds and WaitAndDisable runs at 0.45, which leaves 0.15 seconds
      // after the tween before the object is turned off.
      rectTransform.DOAnchorPosY(hiddenPosition.y, 0.3f).SetEase(Ease.InQuad);
      Invoke("WaitAndDisable", 0.45f);
    }
  }

  void OnLogoutPlayer()
  {
    EnableDisableObject(false);
  }

  void OnLoadGameData()
  {
    musicToggle.isOn = AudioManager.Instance.IsMusicEnabled();
    backgroundEffectToggle.isOn = AudioManager.Instance.IsSfxEnabled();

    rectTransform.anchoredPosition = hiddenPosition;
  }

  public void SettingsScreenClickEvent()
  {
    AudioManager.Instance.PlayButtonClickedSound();
    ChapterScreen.instance.Invoke("UpdateOpenChildObject", 0.15f);
    rectTransform.DOAnchorPosY(hiddenPosition.y, 0.3f).SetEase(Ease.OutQuad);
    Invoke("WaitAndDisable", 0.45f);
  }

  public void MyAccountClickEvent()
  {
    AudioManager.Instance.PlayButtonClickedSound();
    MyAccountScreen.instance.OpenMyAccountScreen();
    MyAccountScreen.instance.CustomInit();
    SupportScreen.instance.EnableDisableObject(false);
    SupportSubScreen.instance.EnableDisableObject(false);
    // The panel slides away first, and the chapter screen behind it is hidden 0.5 seconds later,
    // just after this panel's 0.45 second disable.
    EnableDisableObjectWithAnimation(false);
    Invoke("DisableChapterScreenWithDelay", 0.5f);
  }

  public void SupportClickEvent()
  {
    AudioManager.Instance.PlayButtonClickedSound();
    SupportScreen.instance.OpenSupportScreen();
    EnableDisableObjectWithAnimation(false);
    Invoke("DisableChapterScreenWithDelay", 0.5f);
  }

  public void LogoutClickEvent()
  {
    AudioManager.Instance.PlayButtonClickedSound();
    // The saved user is reset and Facebook is logged out before the logout event fires. The event
    // makes each subscriber, this panel included through OnLogoutPlayer, hide itself before the
    // switch to the title state.
    GameManager.Instance.getGameData().ResetPersistentUser(true);
    FBManager.Instance.LogoutUser();
    ActionEvents.LogoutPlayer();
    GameManager.Instance.SwitchTo(GameManager.GAMESTATE_TITLE, 0, "", "");
  }

  public void EnableMusicClickEvent()
  {
    AudioManager.Instance.ToggleMusicSettings();
    AudioManager.Instance.PlayButtonClickedSound();
  }

  public void EnableBackgroundClickEvent()
  {
    AudioManager.Instance.ToggleSfxSettings();
    AudioManager.Instance.PlayButtonClickedSound();
  }

  public void QuitClickEvent()
  {
    Application.Quit();
  }

  public void OpenSettingsScreen()
  {
    EnableDisableObject(true);
    rectTransform.DOAnchorPosY(0.0f, 0.3f).SetEase(Ease.InQuad);
    LoadUserName();
  }

  void LoadUserName()
  {
    // A cached name is shown at once. An empty one triggers a GET for the current avatar with the
    // auth headers, and the label is set only when that answer arrives.
    if (string.IsNullOrEmpty(GameManager.Instance.getGameData().Username))
    {
      CSRequestHelper currentRequest = new CSRequestHelper();
      currentRequest.Uri = RestApi.getAPI_GetUserName(GameManager.Instance.getGameData().GetAvatarId());
      currentRequest.Method = "GET";
      currentRequest.Headers = GameManager.Instance.getGameData().buildAuthDict();
      ClientServerManager.SendServerCall(currentRequest, (string response) =>
      {
        GetUserName.RootObject _responseObject = JsonUtility.FromJson<GetUserName.RootObject>(response);
        // A logged-out reply ends quietly and leaves the label as it was; other errors are shown
        // under the call's name.
        if (GameManager.Instance.Response_IsLoggedOut(_responseObject))
        {
          return;
        }
        else if (GameManager.Instance.Response_HasErrors(_responseObject))
        {
          GameManager.Instance.Response_ShowErrors("getAPI_GetUserName", _responseObject, true);
          return;
        }

        // The trimmed name is cached, so later openings skip the request. A name of only spaces
        // trims to empty and the label shows the title alone; otherwise the name follows it in
        // italic rich text.
        GameManager.Instance.getGameData().Username = _responseObject.payload.username.Trim();

        if (string.IsNullOrEmpty(GameManager.Instance.getGameData().Username))
        {
          menuItemMyAccounts.text = LocalizationManager.SharedInstance.GetValueForKey("ACCOUNT_TITLE");
        }
        else
        {
          menuItemMyAccounts.text = LocalizationManager.SharedInstance.GetValueForKey("ACCOUNT_TITLE") + " <i>(" + GameManager.Instance.getGameData().Username + ")</i>";
        }
      });
    }
    else
    {
      menuItemMyAccounts.text = LocalizationManager.SharedInstance.GetValueForKey("ACCOUNT_TITLE") + " <i>(" + GameManager.Instance.getGameData().Username + ")</i>";
    }
  }

  void WaitAndDisable()
  {
    // Resetting the position here makes the next opening tween from the hidden spot even if a
    // slide was cut short.
    rectTransform.anchoredPosition = hiddenPosition;
    EnableDisableObject(false);
  }

  void DisableChapterScreenWithDelay()
  {
    ChapterScreen.instance.EnableDisableObject(false);
  }

  void Update()
  {
    if (Input.GetKeyDown(KeyCode.Escape))
    {
      SettingsScreenClickEvent();
    }
  }
}
