/*
 * Single persistent manager. It creates GameData, starts shared services, and drives a screen
 * state machine through SwitchTo. Awake sets things up, and Start enters the splash state.
 * SwitchTo enables the new screen before tearing down the old one. It also handles server
 * responses: logout or expiry resets the stored user and returns to the title screen. Error and
 * network-retry popups are shared here, and the auto-rotation flags follow the Android system
 * setting.
 */
using Facebook.Unity;
using System;
using ThirdParty.Mediation;
using UnityEngine;
using UnityEngine.UI;

public class GameManager : MonoBehaviour {
    #region Core Globals
    /// <summary>
    /// This is created in Awake and reached by other code through getGameData, as GameData itself
    /// does on logout.
    /// </summary>
    private GameData gameData;
    private poco.Ads ads;
    #endregion

    #region Assets
    public TextAsset configJSON;
    #endregion

    #region Game States
    public const int GAMESTATE_SPLASH = 1;
    public const int GAMESTATE_TITLE = 2;
    public const int GAMESTATE_CHAPTERS = 3;
    public const int GAMESTATE_CHAPTER_TITLE = 10;
    public const int GAMESTATE_INGAMEPLAY = 20;
    /// <summary>
    /// 0 matches no state constant, so the first switch to splash runs no teardown branch.
    /// </summary>
    private int currentState = 0;
    #endregion
    
    public GameData getGameData () {
        return this.gameData;
    }
    
    public static GameManager Instance = null;
    void Awake () {
        
        // A duplicate is destroyed and goes no further, so the kept instance keeps its GameData.
        if (Instance == null) {
            Instance = this;
        }else if (Instance != this) {
            Destroy(gameObject);
            return;
        }
        DontDestroyOnLoad(gameObject);

        // Instance is this object here, because duplicates returned above.
        Instance.gameData = new GameData();
        
        BetterStreamingAssets.Initialize();
        new GameObject("AssetCache").AddComponent<AssetCache>();
        AudioManager.Instance.PlayBackgroundMusic(true);

        MediationManager.Instance.OnAdClosed += OnAdClosed;

        // The safe-area simulation is chosen from Utils.CheckIfSeriesX; iPhoneX when it returns
        // true, else None.
        Crystal.SafeArea.Sim = Utils.CheckIfSeriesX() ? Crystal.SafeArea.SimDevice.iPhoneX : Crystal.SafeArea.SimDevice.None;
    }

    private void OnAdClosed()
    {
    }

    void Start () {
        Assets.Scripts.Api.AdvertisingID.Init();
        // Splash is the first screen entered.
        SwitchTo(GAMESTATE_SPLASH);
    }
    public void UpdateSessionAdsData(poco.Ads pAds)
    {
        this.ads = pAds;
    }
    public poco.Ads GetSessionAdsData()
    {
        return ads;
    }
    /// <summary>
    /// Switching to the current state does nothing, so CustomInit is not rerun. value, value2 and
    /// value3 reach the chapter title and gameplay screens, while the chapters screen uses only
    /// value.
    /// </summary>
    public void SwitchTo(int newState, int value = 0, string value2 = "", string value3 = "") {
          if (currentState == newState)
            return;
          if (newState == GAMESTATE_SPLASH) {
            SplashScreen.instance.EnableDisableObject(true);
            SplashScreen.instance.CustomInit();
          }
          if (newState == GAMESTATE_TITLE) {
            TitleScreen.instance.EnableDisableObject(true);
          }
          if (newState == GAMESTATE_CHAPTERS) {
            ChapterScreen.instance.EnableDisableObject(true);
            ChapterScreen.instance.CustomInit(value);
            // Entering the chapters screen also loads the games data and the account username.
            LoadOurGamesAndPictureData();
          }
          if (newState == GAMESTATE_CHAPTER_TITLE) {
            ChapterTitleScreen.instance.EnableDisableObject(true);
            ChapterTitleScreen.instance.CustomInit(value, value2, value3);
          }
          if (newState == GAMESTATE_INGAMEPLAY) {
            GamePlayScreen.Instance.EnableDisableObject(true);
            GamePlayScreen.Instance.CustomInit(value, value2, value3);
          }
          if (currentState == GAMESTATE_SPLASH) {
            SplashScreen.instance.EnableDisableObject(false);
          }
          if (currentState == GAMESTATE_TITLE) {
            TitleScreen.instance.EnableDisableObject(false);
          }
          if (currentState == GAMESTATE_CHAPTERS) {
            ChapterScreen.instance.EnableDisableObject(false);
          }
          if (currentState == GAMESTATE_CHAPTER_TITLE) {
            ChapterTitleScreen.instance.EnableDisableObject(false);
            ChapterTitleScreen.instance.CustomDone();
          }
          // Leaving gameplay hides the banner, ends the screen, stops asset sounds and hides both
          // gameplay views.
          if (currentState == GAMESTATE_INGAMEPLAY) {
            MediationManager.Instance.HideBanner();
            GamePlayScreen.Instance.CustomDone();
            AudioManager.Instance.StopAssetCacheSound();
            GamePlayScreen.Instance.EnableDisableObject(false);
            GameSceneView.instance.EnableDisable(false);
          }
          // currentState is updated last, so the teardown checks above still see the previous
          // state.
          currentState = newState;
        }
        public void LoadOurGamesAndPictureData() {
          OurGamesScreen.instance.LoadOurGameData();
          MyAccountScreen.instance.LoadUserName();
        }
        /// <summary>
        /// The failback logout flag is checked before session expiry. Either one clears the stored
        /// user without calling the server, hides loading, goes to title and returns true.
        /// </summary>
        public bool Response_IsLoggedOut(poco.BaseRootObject baseResponse) {
          if (baseResponse.failback != null) {
            if (baseResponse.failback.logout == true) {
              gameData.ResetPersistentUser(false);
              LoadingPanel.instance.EnableDisableObject(false);
              SwitchTo(GAMESTATE_TITLE);
              return true;
            }
          }
          if (baseResponse.session != null) {
            if (baseResponse.session.expired == true) {
              gameData.ResetPersistentUser(false);
              LoadingPanel.instance.EnableDisableObject(false);
              SwitchTo(GAMESTATE_TITLE);
              return true;
            }
          }
          return false;
        }
        public bool Response_HasErrors(poco.BaseRootObject baseResponse) {
          // A null or empty error list counts as no errors.
          return baseResponse.errors != null && baseResponse.errors.Count > 0;
        }
        /// <summary>
        /// errors must be non-null, so call this only after Response_HasErrors returns true. Errors
        /// are joined by newlines, so ["a","b"] gives "a\nb". In dev mode a header "X" gives
        /// "X\na\nb".
        /// </summary>
        public void Response_ShowErrors(string extraHeader, poco.BaseRootObject baseResponse, bool backToChaptersOnOK = true) {
          LoadingPanel.instance.EnableDisableObject(false);
          string description = string.Empty;
          for (int i = 0; i < baseResponse.errors.Count; i++) {
            if (description.Length > 0) {
              description = description + "\n";
            }
            description = description + baseResponse.errors[i];
          }
          if (extraHeader.Length > 0 && Assets.Scripts.Api.Config.IS_DEV_MODE ) {
            description = extraHeader + "\n" + description;
          }
          PopupScreen.instance.DisplayPopupClickEvent(LocalizationManager.SharedInstance.GetValueForKey("ALERT_ERRORS_TITLE", false),  description, (btnResult) => {
            // The OK press returns to chapters unless the caller passed false.
            if (backToChaptersOnOK) {
              Instance.SwitchTo(GAMESTATE_CHAPTERS);
            }
            return;
          });
        }
        /// <summary>
        /// While the counter is above 0, it is decremented and the retry runs at once. For example,
        /// 3 retries and returns 2. At 0 the user is asked instead: button 1 retries, and any other
        /// button quits the application.
        /// </summary>
        public int Response_ErrorRetry(int retryCounter, Action retryEvent) {
          if (retryCounter > 0) {
            retryCounter--;
            retryEvent();
            Debug.Log("Retrying... " + retryCounter);
            return retryCounter;
          } else {
            LoadingPanel.instance.EnableDisableObject(false);
            PopupScreen.instance.DisplayPopupClickEvent(LocalizationManager.SharedInstance.GetValueForKey("ALERT_ERRORS_TITLE", false), LocalizationManager.SharedInstance.GetValueForKey("NETWORK_PROBLEM_RETRY_ASK", false), (btnResult) => {
              if (btnResult == 1) {
                retryEvent();
              }else {
                Application.Quit();
              }
              return;
            }, false);
          }
          return 0;
        }
        /// <summary>
        /// Unlike the counted version, this goes straight to the retry prompt and replays the
        /// stored arguments on button 1.
        /// </summary>
        public void Response_ErrorRetry(Action<int, bool, int> retryEvent, int x, bool y, int c) {
          LoadingPanel.instance.EnableDisableObject(false);
          PopupScreen.instance.DisplayPopupClickEvent(LocalizationManager.SharedInstance.GetValueForKey("ALERT_ERRORS_TITLE", false), LocalizationManager.SharedInstance.GetValueForKey("NETWORK_PROBLEM_RETRY_ASK", false), (btnResult) => {
            if (btnResult == 1) {
              retryEvent(x, y, c);
            }else {
              Application.Quit();
            }
            return;
          }, false);
        }
        public void Response_ErrorRetry(Action<int, bool> retryEvent, int x, bool y) {
          LoadingPanel.instance.EnableDisableObject(false);
          PopupScreen.instance.DisplayPopupClickEvent(LocalizationManager.SharedInstance.GetValueForKey("ALERT_ERRORS_TITLE", false), LocalizationManager.SharedInstance.GetValueForKey("NETWORK_PROBLEM_RETRY_ASK", false), (btnResult) => {
            if (btnResult == 1) {
              retryEvent(x, y);
            }else {
              Application.Quit();
            }
            return;
          }, false);
        }
        /// <summary>
        /// A non-empty header goes on its own line above the text, so "Load" and "Timeout" give
        /// "Load\nTimeout".
        /// </summary>
        public void ShowErrorMessage (string header, string description) {
          string message = description;
          if (header.Length > 0) {
            message = header + "\n" + message;
          }
          PopupScreen.instance.DisplayPopupClickEvent(LocalizationManager.SharedInstance.GetValueForKey("ALERT_ERRORS_TITLE", false), message, this);
        }
        public void _RotationDelayedPortrait()
        {
            // Only the orientation mode is set here; the per-direction autorotate flags stay as
            // they are.
            Screen.orientation = ScreenOrientation.AutoRotation; 
        }
        public static void SetRotationAuto()
		{
            ToggleAutoRotation();
        }
        void OnApplicationFocus(bool haveFocus)
        {
            // Regaining focus re-reads the device setting, so a change made while the app was away
            // takes effect.
            if (haveFocus)
                ToggleAutoRotation();
        }

		static void ToggleAutoRotation()
		{
			// All four autorotate directions follow the one device setting together.
			bool autoRotate = DeviceAutoRotationIsOn();
			Screen.autorotateToPortrait = autoRotate;
			Screen.autorotateToPortraitUpsideDown = autoRotate;
			Screen.autorotateToLandscapeLeft = autoRotate;
			Screen.autorotateToLandscapeRight = autoRotate;
			Screen.orientation = ScreenOrientation.AutoRotation;
		}

		static bool DeviceAutoRotationIsOn()
		{
			// This reads Android's "accelerometer_rotation" system setting through JNI, where 1
			// means rotation is on.
			using (AndroidJavaClass player = new AndroidJavaClass("com.unity3d.player.UnityPlayer"))
			{
				try{
					using AndroidJavaObject activity = player.GetStatic<AndroidJavaObject>("currentActivity");
					using AndroidJavaClass settingsClass = new AndroidJavaClass("android.provider.Settings$System");
					using AndroidJavaObject resolver = activity.Call<AndroidJavaObject>("getContentResolver");

					int result = settingsClass.CallStatic<int>(
						"getInt",
						resolver,
						"accelerometer_rotation");

					return result == 1;
				}catch(Exception){
					//Do nothing
				}
				// An exception inside the try, or a failed read, counts as auto-rotation being
				// off.
				return false;
			}
		}
}
