/*
 * Runs start-up. It waits for an advertising ID, downloads the big configuration, clears the asset
 * cache when the cache version changes, may show an update popup, and then applies the
 * configuration and starts ads and analytics. After the persisted user is loaded and the game-data
 * event is raised, it fades the background and goes to the chapter list for a persisted user, or
 * to the title screen otherwise. CustomInit can run more than once, and logoId decides whether the
 * logo is swapped and whether the background fades in first.
 */
using DG.Tweening;
using System;
using System.Collections.Generic;
using UnityEngine;
using UnityEngine.Events;
using UnityEngine.UI;
using Assets.Scripts.Api;
using Assets.Scripts.Helpers;

/// <summary>
/// Splash screen that loads the remote big configuration and decides between the chapter list and
/// the title screen. logoId tracks the steps: 0 means first run, 1 means first logo shown, 2 means
/// replaced logo.
/// </summary>
public class SplashScreen : MonoBehaviour
{
  public static SplashScreen instance;
  public Image imgBackground;
  public AspectRatioFitter arfBack;

  float startTick;
  public Sprite nextLogoSprite;
  private int logoId;

  void Awake()
  {
    instance = this;
    EnableDisableObject(false);
  }

  public void EnableDisableObject(bool value)
  {
    gameObject.SetActive(value);
    // Once the replaced logo is in use, each show or hide resets its scale to 1.
    if (logoId > 1)
    {
      imgBackground.transform.localScale = Vector3.one;
    }
  }

  public void CustomInit()
  {
    startTick = Time.fixedTime;
    // Trace: the first call moves logoId from 0 to 1 and loads at once on a white background. The
    // second call swaps the logo, making it 2, then fades in over 0.5 seconds before loading.
    // Later calls only fade in and load.
    if (logoId == 1)
    {
      ReplaceLogoImage();
    }
    if (logoId == 0)
    {
      logoId = 1;
      imgBackground.color = Color.white;
      LoadingPanel.instance.EnableSplashBackground(false);
      LoadDataFromServer();
    }
    else
    {
      imgBackground.DOFade(1, 0.5f).OnComplete(LoadDataFromServer);
    }
  }

  void GoToNextScreenEvent()
  {
    EnableDisableObject(false);

    if (GameManager.Instance.getGameData().IsUserPersisted())
    {
      CrossPromoInterstitial.LoadInterstitial();
      LoadingPanel.instance.EnableDisableObject(true, false);
      LoadingPanel.instance.EnableSplashBackground(true);
      GameManager.Instance.SwitchTo(GameManager.GAMESTATE_CHAPTERS, 2, "", "");
    }
    else
    {
      SocialManager.SharedInstance.AuthenticateUser();
      GameManager.Instance.SwitchTo(GameManager.GAMESTATE_TITLE, 0, "", "");
    }
  }

  void LoadDataFromServer()
  {
    LoadingPanel.instance.EnableDisableObject(false, false);

    // The request waits for an advertising ID, checking again every 0.2 seconds until one is
    // available.
    if (string.IsNullOrEmpty(AdvertisingID.getAdvertisingID()))
    {
      Invoke("LoadDataFromServer", 0.2f);
      return;
    }

    CSRequestHelper currentRequest = new CSRequestHelper();
    currentRequest.Uri = RestApi.getAPI_BigConfiguration();
    currentRequest.Method = "GET";

    ClientServerManager.SendServerCall(currentRequest, (string response) =>
    {
      ConfigBig.RootObject _responseObject = JsonUtility.FromJson<ConfigBig.RootObject>(response);
      // These checks report errors; the retry popup then asks for the configuration again.
      if (_responseObject == null)
      {
        ErrorReporting.Send(currentRequest, response, "ERR01 rootObject==null");
      }
      else if (_responseObject.payload == null)
      {
        ErrorReporting.Send(currentRequest, response, "ERR02 rootObject.payload==null");
      }
      else if (_responseObject.payload.game == null)
      {
        ErrorReporting.Send(currentRequest, response, "ERR03 rootObject.payload.game==null");
      }
      // The null-conditional chain covers all three missing cases at once, and the return keeps
      // the rest of the callback from reading parts that are absent.
      if (_responseObject?.payload?.game == null)
      {
        GameManager.Instance.Response_ErrorRetry(0, LoadDataFromServer);
        return;
      }

      // clear cache if update
      if (_responseObject.payload.game.appCacheVersion != null)
      {
        // With no saved value the comparison is against an empty string, so any non-null server
        // version clears the cache on a first run too.
        string savedAppCacheVersion = string.Empty;
        if (PlayerPrefs.HasKey("_payload_appCacheVersion"))
        {
          savedAppCacheVersion = PlayerPrefs.GetString("_payload_appCacheVersion");
        }
        if (!_responseObject.payload.game.appCacheVersion.Equals(savedAppCacheVersion))
        {
          AssetCache.instance.ClearAllCache();
        }
      }

      // Just store the data
      GameManager.Instance.getGameData().SetBigConfig(_responseObject);

      // Check if needed to show any update popup
      if (!string.IsNullOrEmpty(_responseObject.payload.game.updateRequired))
      {
        Dictionary<string, Asset> localizationAssets = new Dictionary<string, Asset>()
          { {"game_json_localize_"+ Utils.GetLocaleCode(), new Asset { srcUrl = RestApi.getAPI_downloadLocalization(), isExpirable = true, forceLocalFileName = "game_json_localize_" + Utils.GetLocaleCode() }} };

        // The localization file is fetched before the popup is shown. If that download fails, the
        // popup still appears without reloading the dictionary.
        AssetCache.instance.EnqueueResAndWait(localizationAssets, (bool result) =>
        {
          if (result)
          {
            LocalizationManager.SharedInstance.LoadDictionary();
          }
          bool isForced = false;
          // TryParse leaves isForced false for a null or unrecognised value; only "true", in any
          // letter case, makes the update forced.
          bool.TryParse(_responseObject.payload.game.updateForce, out isForced);

          UpdatePopup.instance.DisplayUpdatePopup(isForced, (int buttonID) =>
          {
            // Only button 0 continues start-up; any other choice leaves the splash where it is.
            if (buttonID == 0)
            {
              LoadGame(_responseObject);
            }
          });
        }, null);
      }
      else
      {
        LoadGame(_responseObject);
      }
    }, false);
  }

  void LoadGame(ConfigBig.RootObject response)
  {
    //getting max daily from big config
    MenuScreen.maxDaily = response.payload.game.ux.player.energy.daily;

    //get available languages from server
    LangaugeList.langaugeList = response.payload.game.ux.languages;
    LangaugeList.defaultLang = response.payload.game.ux.languages.@default;

    //get corresponding plugin values
    MenuScreen.instance.isMemoriesEnabled = response.payload.game.ux.plugins.collect.enable;
    MenuScreen.instance.isDressupEnabled = response.payload.game.ux.plugins.dressing.enable;

    // start ads and analytics with the configuration
    ThirdParty.Mediation.MediationManager.Instance.Init(response.payload.mediation);
    ThirdParty.Mediation.MediationManager.Instance.RequestInterstitialLoad();
    ThirdParty.Mediation.MediationManager.Instance.RequestRewardedVideoLoad();
    ThirdParty.Analytics.AnalyticsManager.Instance.Init();

    // The configuration is applied synchronously, so this continues straight to the success path.
    OnImagesLoaded(true);
  }

  void OnImagesLoaded(bool success)
  {
    if (!success)
    {
      GameManager.Instance.Response_ErrorRetry(0, () =>
      {
        LoadGame(GameManager.Instance.getGameData().GetBigConfig());
      });
      return;
    }

    // The persisted user is loaded before the LoadGameData event, which makes the subscribed
    // screens reset their artwork, positions and toggles.
    GameManager.Instance.getGameData().LoadUserIfPersisted();
    ActionEvents.LoadGameData();
    LoadingPanel.instance.EnableDisableObject(false, false);
    // On the first two logo stages the background waits 0.5 seconds, then fades out over one
    // second before moving on. After the logo swap it moves on at once.
    if (logoId <= 1)
    {
      Invoke("FadeOut", 0.5f);
    }
    else
    {
      GoToNextScreenEvent();
    }
  }

  // Fade our background image
  void FadeOut()
  {
    imgBackground.DOFade(0, 1).OnComplete(GoToNextScreenEvent);
  }

  void OnProgress(string assetName, int index, int allCnt)
  {

  }

  void ReplaceLogoImage()
  {
    logoId = 2;
    imgBackground.transform.localScale = Vector3.one;
    // EnvelopeParent with a ratio of 1 keeps the new logo square while scaling it to cover its
    // parent.
    arfBack.aspectMode = AspectRatioFitter.AspectMode.EnvelopeParent;
    arfBack.aspectRatio = 1f;
    imgBackground.sprite = nextLogoSprite;
  }
}
