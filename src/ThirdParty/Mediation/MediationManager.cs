/*
 * Serves interstitial, rewarded video, banner and native ads from AdMob, Audience Network,
 * Chartboost, Unity Ads, AppLovin and Vungle through one lazily created component that survives
 * scene loads. Init must run first: it stores the mediation config, restores today's per-network
 * limits from PlayerPrefs and starts each SDK. Show calls walk the configured order and show the
 * first ready network whose limit is above zero. If none is ready they try one failback network
 * that ignores limits, then preload again. SDK callbacks become the public UnityAction events,
 * native and banner loads step along their order lists on failure, and the remaining limits are
 * saved with the date when the app pauses.
 */
using AudienceNetwork;
using ChartboostSDK;
using GoogleMobileAds.Api;
using UnityEngine;
using UnityEngine.Advertisements;
using UnityEngine.Events;
using System.Collections.Generic;
using ThirdParty.Analytics;

namespace ThirdParty.Mediation
{
	/// <summary>
	/// Limits live in the config object passed to Init and are changed in place, so that
	/// ConfigBig.Mediation instance sees every decrement made here.
	/// </summary>
	public class MediationManager : MonoBehaviour
    {	
		/// <summary>
		/// Raised only by OnRewardedVideoFinished, when a network reports a fully watched rewarded
		/// video; this is the reward signal for listeners.
		/// </summary>
		public UnityAction	OnRewardedVideoWatchedCompletely;
		/// <summary>
		/// Raised through RaiseRewardedVideoClosed when a rewarded video closes, is skipped or
		/// fails. AdMob and Audience Network also raise it after a rewarded view closes, so one
		/// view can produce both this and the watched event.
		/// </summary>
		public UnityAction	OnRewardedVideoClosed;
		/// <summary>
		/// Raised after AdMob interstitial, Audience Network interstitial, Audience Network
		/// rewarded and AdMob rewarded closes; closes on the other networks do not raise it here.
		/// </summary>
		public UnityAction 	OnAdClosed;

		/// <summary>
		/// Each receives the loaded native ad from the network that LoadNativeAd(int) picked; one
		/// attempt loads from one network, so one of the two fires per successful load.
		/// </summary>
		public UnityAction<UnifiedNativeAd> OnNativeAdLoadedAdmob;
		public UnityAction<AudienceNetwork.NativeAd> OnNativeAdLoadedFAN;

        /// <summary>
        /// Backing field for Instance and set only there.
        /// </summary>
        private static MediationManager _instance;

        private GoogleMobileAds.Api.InterstitialAd interstitialAdmob;
        private RewardBasedVideoAd rewardBasedVideoAdmob;

        private AudienceNetwork.InterstitialAd interstitialAdFAN;
        private AudienceNetwork.RewardedVideoAd rewardedVideoAdFAN;
        /// <summary>
        /// Audience Network load flags: set by the did-load callbacks and cleared when the ad is
        /// shown. The Request*Load methods check them so that a loaded ad is not replaced.
        /// </summary>
        private bool isInterstitialLoadedFAN = false;
        private bool isRewardedVideoLoadedFAN = false;
        private AudienceNetwork.NativeAd nativeAdFAN;

        /// <summary>
        /// Set to false in Init and never changed here, so every AdMob request sends npa "0" and
        /// Unity Ads receives gdpr consent "false".
        /// </summary>
        private bool euConsent;
        /// <summary>
        /// Consecutive AdMob rewarded load failures; reset to zero by a successful load.
        /// </summary>
        private int failedCount = 0;

		/// <summary>
		/// Set by LoadNativeAd() and consumed by Update, so each native attempt runs on a later
		/// frame and not inside the SDK callback that asked for it.
		/// </summary>
		private bool	loadNative = false;

		/// <summary>
		/// Config passed to Init; its per-network limit fields are decremented in place as ads are
		/// shown or requested.
		/// </summary>
		private ConfigBig.Mediation mediationData;

        private BannerView bannerView;
        private AudienceNetwork.AdView bannerViewFAN;
        /// <summary>
        /// Position in the native order list for the next attempt; Update passes the current value
        /// and then increments it.
        /// </summary>
        private int nativeIndex;

        /// <summary>
        /// GameObject that the Audience Network native ad registers with; stored by
        /// RequestNativeAdLoad because the load itself happens on a later frame.
        /// </summary>
        private GameObject fanGO;

        /// <summary>
        /// Last seen screen resolution; Update compares resTmp against it each frame to detect a
        /// change.
        /// </summary>
        private Resolution res;
        private Resolution resTmp;
        /// <summary>
        /// Position in the banner order list; each failure or spent limit adds one to it before the
        /// next try.
        /// </summary>
        private int bannerIndex;
        /// <summary>
        /// Blocks repeat ShowBanner calls until HideBanner clears it.
        /// </summary>
        private bool isBannerAlreadyShown;

		/// <summary>
		/// Instances come from AddComponent in Instance; the private constructor stops other code
		/// from calling new.
		/// </summary>
		private MediationManager()
		{
		}

		public static MediationManager Instance
		{
			get
			{
				// The first access builds a GameObject named "_MediationManager" and keeps it
				// across scene loads; Init registers the same name as the AppLovin listener.
				if (_instance == null)
				{
					_instance = new GameObject("_MediationManager").AddComponent<MediationManager> ();
					DontDestroyOnLoad (_instance.gameObject);
				}

				return _instance;
			}
		}

		#region MonoBehaviour methods
		private void OnEnable()
		{
			// Chartboost and Vungle report rewards through static events, so the handlers are
			// attached while the component is enabled and removed in OnDisable.
			Chartboost.didCompleteRewardedVideo += HandleDidCompleteRewardedVideo;
            Vungle.onAdFinishedEvent += HandleOnVungleAdFinishedEvent;
		}

		private void OnDisable()
		{
			Chartboost.didCompleteRewardedVideo -= HandleDidCompleteRewardedVideo;
            Vungle.onAdFinishedEvent -= HandleOnVungleAdFinishedEvent;

            // Only the AdMob interstitial is destroyed here; other ad objects are left as they
            // are.
            if (interstitialAdmob != null)
            {
                interstitialAdmob.Destroy();
            }
        }

		// Update is called once per frame
		void Update ()
		{
			// Runs one deferred native load. The flag is cleared first, so a skip or failure that
			// sets it again schedules the next attempt for a later frame. Example: after
			// RequestNativeAdLoad, the next frame tries index 0 and nativeIndex becomes 1; a spent
			// limit or a failure sets the flag, and a later frame tries index 1.
			if (loadNative)
			{
				loadNative = false;
				LoadNativeAd (nativeIndex++);
			}

			// Polled every frame. res starts as the default struct, so the first frame counts as a
			// change and repositions any existing AdMob banner.
			resTmp = Screen.currentResolution;
			if (!resTmp.Equals (res))
			{
				res = resTmp;

                RecalculateBannerViewPosition ();
			}
		}
		#endregion

		public void Init (ConfigBig.Mediation data)
		{   
			// With null data the error panel is shown and mediationData stays unset, so no SDK is
			// started.
			if (data == null)
			{
				InfoPanel.instance.ShowErrorMessage ("Mediation Data in ConfigBig is NULL!!!");
				return;
			}

			// mediationData must be assigned before InitWithPersistedData, because that method
			// writes the restored limits into it.
			mediationData = data;
			InitWithPersistedData ();

			euConsent = false;

            //Init chartboost
            string cbAppId = mediationData.networks.chartboost.appId.android;
            string cbAppSignature = mediationData.networks.chartboost.appSignature.android;
            // Chartboost starts with its personal-data consent marked unknown.
            Chartboost.CreateWithAppId(cbAppId, cbAppSignature);
			Chartboost.setPIDataUseConsent(CBPIDataUseConsent.Unknown);
            
			//Init UnityAds
			string unityAdsAppId = mediationData.networks.unityads.gameId.android;
			// The gdpr metadata is set before Advertisement.Initialize. The dev-mode flag is
			// passed as the Unity Ads test-mode argument.
			MetaData metaData = new MetaData ("gdpr");
			metaData.Set ("consent", euConsent ? "true" : "false");
			Advertisement.SetMetaData (metaData);
			Advertisement.Initialize (unityAdsAppId, Assets.Scripts.Api.Config.IS_DEV_MODE);

            //Init Admob
            string admobAppID = mediationData.networks.admob.appId.android;
            MobileAds.Initialize(admobAppID);

            // RewardBasedVideoAd is a shared instance, so these handlers are attached once here
            // and every later rewarded request reuses them.
            rewardBasedVideoAdmob = RewardBasedVideoAd.Instance;
            rewardBasedVideoAdmob.OnAdLoaded += HandleRewardBasedVideoLoaded;
            rewardBasedVideoAdmob.OnAdFailedToLoad += HandleRewardBasedVideoFailedToLoad;
            rewardBasedVideoAdmob.OnAdRewarded += HandleRewardBasedVideoRewarded;
            rewardBasedVideoAdmob.OnAdClosed += HandleRewardBasedVideoClosed;

            //AppLovin
            AppLovin.SetSdkKey(Assets.Scripts.Api.Config.GetConfigString ("applovinSdkKey"));
            AppLovin.InitializeSdk ();
            // The listener is the GameObject name set in Instance, which lets AppLovin string
            // events reach onAppLovinEventReceived on this component.
            AppLovin.SetUnityAdListener("_MediationManager");

			//Init Vungle
			string vungleAppId = mediationData.networks.vungle.appId.android;
			Vungle.init (vungleAppId);
        }

		public bool RequestNativeAdLoad (GameObject fanGO)
		{
			// Returns false only when session ad data exists and turns natives off; with no
			// session data the load goes ahead.
			if (GameManager.Instance.GetSessionAdsData () != null && !GameManager.Instance.GetSessionAdsData ().native)
			{
				return false;
			}

			// The order walk restarts at index 0, and the first attempt runs on the next Update.
			nativeIndex = 0;
			this.fanGO = fanGO;
			LoadNativeAd ();

			return true;
		}

		public void RequestInterstitialLoad ()
		{
			// Skipped when session ad data exists and turns interstitials off.
			if (GameManager.Instance.GetSessionAdsData () != null && !GameManager.Instance.GetSessionAdsData ().intertistial)
			{
				return;
			}

			string admobPlacement = mediationData.networks.admob.interstitial.placementId.android;
			string fbPlacement = mediationData.networks.facebook.interstitial.placementId.android;

			// In dev mode a fixed AdMob placement replaces the configured one; the rewarded,
			// native and banner requests follow the same pattern.
			if (Assets.Scripts.Api.Config.IS_DEV_MODE)
			{
				admobPlacement = "ca-app-pub-3940256099942544/1033173712";
			}

			// A new AdMob interstitial is built on every call; HandleOnInterstitialClosed detaches
			// itself when the ad closes.
			interstitialAdmob = new GoogleMobileAds.Api.InterstitialAd (admobPlacement);
			AdRequest requestInterstitialAdmob = new AdRequest.Builder ()
				.AddExtra ("npa", euConsent ? "1" : "0")
				.Build ();
			interstitialAdmob.OnAdClosed += HandleOnInterstitialClosed;
			interstitialAdmob.LoadAd (requestInterstitialAdmob);

			//FAN
			if (!string.IsNullOrEmpty (fbPlacement) && !isInterstitialLoadedFAN)
			{
				interstitialAdFAN = new AudienceNetwork.InterstitialAd (fbPlacement);
				interstitialAdFAN.Register (gameObject);
				interstitialAdFAN.InterstitialAdDidLoad = delegate() {
					isInterstitialLoadedFAN = true;
				};
				// On close, whatever interstitialAdFAN currently holds is disposed and OnAdClosed
				// is raised.
				interstitialAdFAN.interstitialAdDidClose = delegate() {
					if (interstitialAdFAN != null)
					{
						interstitialAdFAN.Dispose ();
					}

					if (OnAdClosed != null)
					{
						OnAdClosed ();
					}
				};
				interstitialAdFAN.LoadAd ();
			}

			//Interstitial
			if (!Chartboost.hasInterstitial(CBLocation.Default))
			{
				Chartboost.cacheInterstitial (CBLocation.Default);
			}

			//Preload AppLovin
			string zonePlacement = GameManager.Instance.getGameData().GetBigConfig().payload.mediation.networks.applovin.interstitial.zones.android;
			if(zonePlacement == string.Empty)
				zonePlacement = null;

			if(!AppLovin.HasPreloadedInterstitial(zonePlacement))
			{ 
				AppLovin.PreloadInterstitial(zonePlacement);
			}

			//Vungle
			string vunglePlacement = mediationData.networks.vungle.interstitial.placementId.android;
			// Vungle loads only when its placement has no ad available.
			if (!Vungle.isAdvertAvailable(vunglePlacement))
			{
				Vungle.loadAd (vunglePlacement);
			}
		}

		/// <summary>
		/// Preloads rewarded video on every network. Unlike interstitials, it checks no session
		/// data. It runs again after each show, each reward, each AdMob rewarded close and early
		/// AdMob load failures.
		/// </summary>
		public void RequestRewardedVideoLoad ()
		{
			string admobPlacement = mediationData.networks.admob.rewardVideo.placementId.android;
			string fbPlacement = mediationData.networks.facebook.rewardVideo.placementId.android;

			if (Assets.Scripts.Api.Config.IS_DEV_MODE)
			{
				admobPlacement = "ca-app-pub-3940256099942544/5224354917";
			}
                
            //Admob
            AdRequest requestRewardVideoAdmob = new AdRequest.Builder ()
				.AddExtra ("npa", euConsent ? "1" : "0")
				.Build ();
            // The load reuses the shared rewarded instance set up in Init, so Init must have run
            // before this method.
            rewardBasedVideoAdmob.LoadAd(requestRewardVideoAdmob, admobPlacement);

			//FAN
			if (!isRewardedVideoLoadedFAN)
			{
				rewardedVideoAdFAN = new AudienceNetwork.RewardedVideoAd (fbPlacement);
				rewardedVideoAdFAN.Register(gameObject);
				rewardedVideoAdFAN.RewardedVideoAdDidLoad = delegate ()
                {
                    isRewardedVideoLoadedFAN = true;
                };
				rewardedVideoAdFAN.RewardedVideoAdDidClose = delegate ()
                {
                    if (rewardedVideoAdFAN != null)
                    {
                        rewardedVideoAdFAN.Dispose();
                    }

                    if (OnAdClosed != null)
                    {
                        OnAdClosed();
                    }
                    // The close reports a close; only rewardedVideoAdComplete grants the reward.
                    RaiseRewardedVideoClosed();
				};
				// Audience Network completion is the reward signal; OnRewardedVideoFinished also
				// starts a new rewarded preload.
				rewardedVideoAdFAN.rewardedVideoAdComplete = OnRewardedVideoFinished;
				rewardedVideoAdFAN.LoadAd ();
			}

			//Chartboost
			if (!Chartboost.hasRewardedVideo (CBLocation.Default))
			{
				Chartboost.cacheRewardedVideo (CBLocation.Default);
			}
                
			//Preload AppLovin
			string zonePlacement = GameManager.Instance.getGameData().GetBigConfig().payload.mediation.networks.applovin.rewardVideo.zones.android;
			if(zonePlacement == string.Empty)
				zonePlacement = null;

			// AppLovin loads only when no rewarded ad is ready; onAppLovinEventReceived also
			// reloads after a rewarded ad is hidden.
			if(!AppLovin.IsIncentInterstitialReady(zonePlacement)) 
			{
				AppLovin.LoadRewardedInterstitial (zonePlacement);
			}

			//Vungle
			string vunglePlacement = mediationData.networks.vungle.rewardVideo.placementId.android;
			if (!Vungle.isAdvertAvailable(vunglePlacement))
			{
				Vungle.loadAd (vunglePlacement);
			}
        }

        /// <summary>
        /// Public entry point: starts the banner walk at the first network in the order list and
        /// marks the banner as shown.
        /// </summary>
        public void ShowBanner ()
        {
			if (GameManager.Instance.GetSessionAdsData () != null && !GameManager.Instance.GetSessionAdsData ().banner)
			{
				return;
			}

			// Repeat calls do nothing until HideBanner runs.
			if (isBannerAlreadyShown)
			{
				return;
			}

			bannerIndex = 0;
            ShowBanner (bannerIndex);

			isBannerAlreadyShown = true;
        }

        public void HideBanner ()
        {
            // The AdMob view is hidden but kept, so a later pick of AdMob calls Show on it instead
            // of loading a new banner. The Audience Network banner is disposed and rebuilt on its
            // next use.
            if (bannerView != null)
            {
                bannerView.Hide ();
            }

            if (bannerViewFAN != null)
            {
                bannerViewFAN.Dispose();
            }

			isBannerAlreadyShown = false;
        }

        /// <summary>
        /// Returns true when a network started showing. The order list picks the first network
        /// whose limit is above zero and whose ad is ready; each show decrements that limit and
        /// sends an analytics event. Example: with order admob, facebook, an admob limit of 0 and a
        /// loaded facebook ad with limit 2, facebook is shown and its limit becomes 1.
        /// </summary>
        public bool ShowInterstitial (string userId, string location)
        {
			if (GameManager.Instance.GetSessionAdsData () != null && !GameManager.Instance.GetSessionAdsData ().intertistial)
			{
				return false;
			}

			// Checked after the session gate; without config no network can be chosen.
			if (mediationData == null)
			{
				InfoPanel.instance.ShowErrorMessage ("Mediation Data is null, can't show interstitial!!!");
				return false;
			}

			List<string> interstitialOrder = mediationData.setup.interstitial.order.android;

			bool isShown = false;
			// The loop stops once a network shows. Entries are compared exactly with the case
			// labels, and an entry that matches no label is passed over.
			for (int i = 0; !isShown && i < interstitialOrder.Count; i++)
			{
				switch (interstitialOrder[i])
				{
				case "facebook":
					if (mediationData.networks.facebook.interstitial.limit > 0 && interstitialAdFAN != null && isInterstitialLoadedFAN)
					{
						interstitialAdFAN.Show ();
						// Clearing the flag lets the preload at the end of this method build a new
						// Audience Network interstitial.
						isInterstitialLoadedFAN = false;
						mediationData.networks.facebook.interstitial.limit--;
						isShown = true;
						AnalyticsManager.Instance.TrackCustomServerEvent (userId, location, "Interstitial", "facebook");
					}
					break;

				case "unityads":
					if (mediationData.networks.unityads.interstitial.limit > 0 && Advertisement.IsReady ())
					{
						Advertisement.Show ();
						mediationData.networks.unityads.interstitial.limit--;
						isShown = true;
						AnalyticsManager.Instance.TrackCustomServerEvent (userId, location, "Interstitial", "unityads");
					}
					break;

				case "admob":
					if (mediationData.networks.admob.interstitial.limit > 0 && interstitialAdmob.IsLoaded ())
					{
						interstitialAdmob.Show ();
						mediationData.networks.admob.interstitial.limit--;
						isShown = true;
						AnalyticsManager.Instance.TrackCustomServerEvent (userId, location, "Interstitial", "admob");
					}
					break;

				case "charstboost":
					if (mediationData.networks.chartboost.interstitial.limit > 0 && Chartboost.hasInterstitial(CBLocation.Default))
					{
						Chartboost.showInterstitial (CBLocation.Default);
						mediationData.networks.chartboost.interstitial.limit--;
						isShown = true;
						AnalyticsManager.Instance.TrackCustomServerEvent (userId, location, "Interstitial", "chartboost");
					}
					break;

				case "vungle":
					// The limit is checked before availability and is decremented only when an ad
					// actually plays.
					if (mediationData.networks.vungle.interstitial.limit > 0)
					{
						string vunglePlacement = mediationData.networks.vungle.interstitial.placementId.android;
						if (Vungle.isAdvertAvailable (vunglePlacement))
						{
							Vungle.playAd (vunglePlacement);
							mediationData.networks.vungle.interstitial.limit--;
							isShown = true;
							AnalyticsManager.Instance.TrackCustomServerEvent (userId, location, "Interstitial", "vungle");
						}
					}
					break;

				case "applovin":
					string zonePlacement = GameManager.Instance.getGameData().GetBigConfig().payload.mediation.networks.applovin.interstitial.zones.android;
					if(zonePlacement == string.Empty)
						zonePlacement = null;

					if (mediationData.networks.applovin.interstitial.limit > 0 && AppLovin.HasPreloadedInterstitial(zonePlacement))
					{
						AppLovin.ShowInterstitial(zonePlacement);
						mediationData.networks.applovin.interstitial.limit--;
						isShown = true;
						AnalyticsManager.Instance.TrackCustomServerEvent (userId, location, "Interstitial", "applovin");
					}
					break;
				}
			}

			// The failback network ignores limits and leaves them unchanged, so it can show even
			// when every limit is spent.
			if (!isShown)
			{
				switch (mediationData.setup.interstitial.failback.android)
				{
				case "facebook":
					if (interstitialAdFAN != null && isInterstitialLoadedFAN)
					{
						interstitialAdFAN.Show ();
						isInterstitialLoadedFAN = false;
						isShown = true;
						AnalyticsManager.Instance.TrackCustomServerEvent (userId, location, "Interstitial", "facebook");
					}
					break;

				case "unityads":
					if (Advertisement.IsReady ())
					{
						Advertisement.Show ();
						isShown = true;
						AnalyticsManager.Instance.TrackCustomServerEvent (userId, location, "Interstitial", "unityads");
					}
					break;

				case "admob":
					if (interstitialAdmob.IsLoaded ())
					{
						interstitialAdmob.Show ();
						isShown = true;
						AnalyticsManager.Instance.TrackCustomServerEvent (userId, location, "Interstitial", "admob");
					}
					break;

				case "charstboost":
					if (Chartboost.hasInterstitial(CBLocation.Default))
					{
						Chartboost.showInterstitial (CBLocation.Default);
						isShown = true;
						AnalyticsManager.Instance.TrackCustomServerEvent (userId, location, "Interstitial", "chartboost");
					}
					break;

				case "vungle":
					string vunglePlacement = mediationData.networks.vungle.interstitial.placementId.android;
					if (Vungle.isAdvertAvailable (vunglePlacement))
					{
						Vungle.playAd (vunglePlacement);
						isShown = true;
						AnalyticsManager.Instance.TrackCustomServerEvent (userId, location, "Interstitial", "vungle");
					}
					break;

				case "applovin":
					string zonePlacement = GameManager.Instance.getGameData().GetBigConfig().payload.mediation.networks.applovin.interstitial.zones.android;
					if(zonePlacement == string.Empty)
						zonePlacement = null;

					if (AppLovin.HasPreloadedInterstitial(zonePlacement))
					{
						AppLovin.ShowInterstitial(zonePlacement);
						isShown = true;
						AnalyticsManager.Instance.TrackCustomServerEvent (userId, location, "Interstitial", "applovin");
					}
					break;
				}
			}

			// Preloading runs whether or not anything was shown, so used ads are replaced right
			// away.
			RequestInterstitialLoad ();

			return isShown;
        }

		/// <summary>
		/// Chooses a rewarded network the same way as ShowInterstitial but has no session-data
		/// gate. The reward itself arrives later, through OnRewardedVideoFinished from the chosen
		/// network's callback.
		/// </summary>
		public bool ShowRewardedVideo (string userId, string location)
		{
			List<string> rewardVideoOrder = mediationData.setup.rewardVideo.order.android;

			bool isShown = false;
			for (int i = 0; !isShown && i < rewardVideoOrder.Count; i++)
			{
				switch (rewardVideoOrder[i])
				{
				case "unityads":
					if (mediationData.networks.unityads.rewardVideo.limit > 0 && Advertisement.IsReady ())
					{
						// Unity Ads reports the outcome to HandleOnUnityRewardedVideoShown, which
						// decides between granting the reward and reporting a close.
						Advertisement.Show (new ShowOptions () { resultCallback = HandleOnUnityRewardedVideoShown });
						mediationData.networks.unityads.rewardVideo.limit--;
						isShown = true;
						AnalyticsManager.Instance.TrackCustomServerEvent (userId, location, "RewardedVideo", "unityads");
					}
					break;

				case "admob":
					if (mediationData.networks.admob.rewardVideo.limit > 0 && rewardBasedVideoAdmob.IsLoaded ())
					{
						rewardBasedVideoAdmob.Show ();
						mediationData.networks.admob.rewardVideo.limit--;
						isShown = true;
						AnalyticsManager.Instance.TrackCustomServerEvent (userId, location, "RewardedVideo", "admob");
					}
					break;

				case "facebook":
					if (mediationData.networks.facebook.rewardVideo.limit > 0 && rewardedVideoAdFAN != null && isRewardedVideoLoadedFAN)
					{
						rewardedVideoAdFAN.Show ();
						// Clearing the flag lets the preload below build a new Audience Network
						// rewarded ad.
						isRewardedVideoLoadedFAN = false;
						mediationData.networks.facebook.rewardVideo.limit--;
						isShown = true;
						AnalyticsManager.Instance.TrackCustomServerEvent (userId, location, "RewardedVideo", "facebook");
					}
					break;

				case "charstboost":
					if (mediationData.networks.chartboost.rewardVideo.limit > 0 && Chartboost.hasRewardedVideo(CBLocation.Default))
					{
						Chartboost.showRewardedVideo (CBLocation.Default);
						mediationData.networks.chartboost.rewardVideo.limit--;
						isShown = true;
						AnalyticsManager.Instance.TrackCustomServerEvent (userId, location, "RewardedVideo", "chartboost");
					}
					break;

				case "vungle":
					if (mediationData.networks.vungle.rewardVideo.limit > 0)
					{
						string vunglePlacement = mediationData.networks.vungle.rewardVideo.placementId.android;
						if (Vungle.isAdvertAvailable (vunglePlacement))
						{
							Vungle.playAd (vunglePlacement);
							mediationData.networks.vungle.rewardVideo.limit--;
							isShown = true;
							AnalyticsManager.Instance.TrackCustomServerEvent (userId, location, "RewardedVideo", "vungle");
						}
					}
					break;

				case "applovin":
					string zonePlacement = GameManager.Instance.getGameData().GetBigConfig().payload.mediation.networks.applovin.rewardVideo.zones.android;
					if(zonePlacement == string.Empty)
						zonePlacement = null;

					if (mediationData.networks.applovin.rewardVideo.limit > 0 && AppLovin.IsIncentInterstitialReady(zonePlacement))
					{
						AppLovin.ShowRewardedInterstitial(zonePlacement);
						mediationData.networks.applovin.rewardVideo.limit--;
						isShown = true;
						AnalyticsManager.Instance.TrackCustomServerEvent (userId, location, "RewardedVideo", "applovin");
					}
					break;
				}
			}

			// The failback here also ignores limits and leaves them unchanged.
			if (!isShown)
			{
				switch (mediationData.setup.rewardVideo.failback.android)
				{
				case "unityads":
					if (Advertisement.IsReady ())
					{
						Advertisement.Show (new ShowOptions () { resultCallback = HandleOnUnityRewardedVideoShown });
						isShown = true;
						AnalyticsManager.Instance.TrackCustomServerEvent (userId, location, "RewardedVideo", "unityads");
					}
					break;

				case "admob":
					if (rewardBasedVideoAdmob.IsLoaded ())
					{
						rewardBasedVideoAdmob.Show ();
						isShown = true;
						AnalyticsManager.Instance.TrackCustomServerEvent (userId, location, "RewardedVideo", "admob");
					}
					break;

				case "facebook":
					if (rewardedVideoAdFAN != null && isRewardedVideoLoadedFAN)
					{
						rewardedVideoAdFAN.Show ();
						isRewardedVideoLoadedFAN = false;
						isShown = true;
						AnalyticsManager.Instance.TrackCustomServerEvent (userId, location, "RewardedVideo", "facebook");
					}
					break;

				case "charstboost":
					if (Chartboost.hasRewardedVideo (CBLocation.Default))
					{
						Chartboost.showRewardedVideo (CBLocation.Default);
						isShown = true;
						AnalyticsManager.Instance.TrackCustomServerEvent (userId, location, "RewardedVideo", "chartboost");
					}
					break;

				case "vungle":
					string vunglePlacement = mediationData.networks.vungle.rewardVideo.placementId.android;
					if (Vungle.isAdvertAvailable (vunglePlacement))
					{
						Vungle.playAd (vunglePlacement);
						isShown = true;
						AnalyticsManager.Instance.TrackCustomServerEvent (userId, location, "RewardedVideo", "vungle");
					}
					break;

				case "applovin":
					string zonePlacement = GameManager.Instance.getGameData().GetBigConfig().payload.mediation.networks.applovin.rewardVideo.zones.android;
					if(zonePlacement == string.Empty)
						zonePlacement = null;

					if (AppLovin.IsIncentInterstitialReady(zonePlacement))
					{
						AppLovin.ShowRewardedInterstitial(zonePlacement);
						isShown = true;
						AnalyticsManager.Instance.TrackCustomServerEvent (userId, location, "RewardedVideo", "applovin");
					}
					break;
				}
			}

			// Runs right after the show call, whatever the outcome of the video.
			RequestRewardedVideoLoad ();

			return isShown;
		}

        /// <summary>
        /// Schedules the next native attempt instead of running it; Update picks it up with the
        /// next nativeIndex.
        /// </summary>
        private void LoadNativeAd ()
        {
            loadNative = true;
        }

        /// <summary>
        /// Tries the native network at index in the order list; an index outside the list picks the
        /// failback network, which loads even when its limit is spent. A network in the list whose
        /// limit is spent schedules the next index instead. Example: order facebook, admob with a
        /// facebook limit of 0. Index 0 schedules, index 1 loads admob, and if that fails, index 2
        /// is past the list and the failback loads.
        /// </summary>
        private void LoadNativeAd (int index)
        {
			List<string> nativeOrder = mediationData.setup.nativeAd.order.android;

			string network = string.Empty;
			bool isFailback = false;

			if (index >= 0 && index < nativeOrder.Count)
			{
				network = nativeOrder [index];
			}
			else
			{
				network = mediationData.setup.nativeAd.failback.android;
				isFailback = true;
			}


			// Only facebook and admob are handled; any other name ends the walk without loading or
			// scheduling.
			switch (network)
			{
			case "facebook":
				if (mediationData.networks.facebook.nativeAd.limit > 0 || isFailback)
				{
					// The limit is charged when the load starts, before success is known, and is
					// charged on failback too.
					mediationData.networks.facebook.nativeAd.limit -= 1;
					LoadNativeAdFAN (fanGO);
				}
				else
				{
					LoadNativeAd ();
				}
				break;

			case "admob":
				if (mediationData.networks.admob.nativeAd.limit > 0 || isFailback)
				{
					mediationData.networks.admob.nativeAd.limit -= 1;
					LoadNativeAdAdmob ();
				}
				else
				{
					LoadNativeAd ();
				}
				break;
			}
        }

		/// <summary>
		/// With an empty placement nothing loads and no callback fires, so the native walk stops
		/// here.
		/// </summary>
		private void LoadNativeAdFAN (GameObject fanGO)
		{
			string placement = mediationData.networks.facebook.nativeAd.placementId.android;
			if (!string.IsNullOrEmpty (placement))
			{
				nativeAdFAN = new AudienceNetwork.NativeAd (placement);
				nativeAdFAN.RegisterGameObject (fanGO);
				// Whichever callback fires first removes both handlers, so one load is reported
				// once.
				nativeAdFAN.NativeAdDidLoad += NativeAdLoadedFAN;
				nativeAdFAN.NativeAdDidFailWithError += NativeAdFailedFAN;
				nativeAdFAN.LoadAd ();
			}
		}

		private void LoadNativeAdAdmob ()
		{
			string admobPlacement = mediationData.networks.admob.nativeAd.placementId.android;

			if (Assets.Scripts.Api.Config.IS_DEV_MODE)
			{
				admobPlacement = "ca-app-pub-3940256099942544/2247696110";
			}

			// A new AdLoader is built for each attempt. Success passes the ad to
			// OnNativeAdLoadedAdmob; failure schedules the next native network.
			AdLoader loader = new AdLoader.Builder (admobPlacement)
				.ForUnifiedNativeAd ()
				.Build ();
			loader.OnUnifiedNativeAdLoaded += HandleUnifiedNativeAdLoaded;
			loader.OnAdFailedToLoad += HandleUnifiedNativeAdFailed;

			AdRequest requestNativeAdmob = new AdRequest.Builder ()
				.AddExtra ("npa", euConsent ? "1" : "0")
				.Build ();
			loader.LoadAd (requestNativeAdmob);
		}
			
        /// <summary>
        /// Banner counterpart of LoadNativeAd(int): an index inside the order list picks that
        /// network, and an index past the end picks the failback, which ignores its limit. It runs
        /// at once, not through Update. Spent limits and failure callbacks add one to bannerIndex
        /// and call this method again.
        /// </summary>
        private void ShowBanner (int index)
        {
			List<string> bannerOrder = mediationData.setup.banner.order.android;

			string network = string.Empty;
			bool isFailback = false;

			if (index >= 0 && index < bannerOrder.Count)
			{
				network = bannerOrder [index];
			}
			else
			{
				network = mediationData.setup.banner.failback.android;
				isFailback = true;
			}
				
			switch (network)
            {
            case "admob":
				if (mediationData.networks.admob.banner.limit > 0 || isFailback)
                {
					string admobPlacement = mediationData.networks.admob.banner.placementId.android;

					if (Assets.Scripts.Api.Config.IS_DEV_MODE)
					{
						admobPlacement = "ca-app-pub-3940256099942544/6300978111";
					}

					// An existing AdMob view is shown again without a new request. Otherwise a new
					// view is loaded at the bottom and repositioned once it loads.
					if (bannerView != null)
					{
						bannerView.Show ();
					}
					else
					{
						bannerView = new BannerView (admobPlacement, GoogleMobileAds.Api.AdSize.Banner, GoogleMobileAds.Api.AdPosition.Bottom);
						bannerView.OnAdFailedToLoad += OnAdmobBannerFailed;
						bannerView.OnAdLoaded += delegate(object o, System.EventArgs e) {
							RecalculateBannerViewPosition();
						};
						AdRequest request = new AdRequest.Builder()
							.AddExtra ("npa", euConsent ? "1" : "0") 
							.Build();
						bannerView.LoadAd(request);
					}

					// Charged on every AdMob pick, including re-showing an existing view and
					// failback.
					mediationData.networks.admob.banner.limit -= 1;
                }
                else
                {
					// bannerIndex += 1 updates the field and passes the new value, so later
					// failure callbacks continue from the same place.
					ShowBanner(bannerIndex += 1);
                }
			break;

				case "facebook":
					if (mediationData.networks.facebook.banner.limit > 0 || isFailback)
					{
						// The previous Audience Network banner is disposed before a new one
						// replaces it.
						if (bannerViewFAN)
						{
							bannerViewFAN.Dispose ();
						}

						string fanPlacement = mediationData.networks.facebook.banner.placementId.android;
						bannerViewFAN = new AudienceNetwork.AdView (fanPlacement, AudienceNetwork.AdSize.BANNER_HEIGHT_50);
						bannerViewFAN.Register (gameObject);

						bannerViewFAN.AdViewDidLoad = delegate ()
						{
							bannerViewFAN.Show (AudienceNetwork.AdPosition.BOTTOM);
						};
						// On failure the view reference is dropped and the next banner network is
						// tried.
						bannerViewFAN.AdViewDidFailWithError = delegate (string error)
						{
							bannerViewFAN = null;

							ShowBanner (bannerIndex += 1);
						};
						bannerViewFAN.LoadAd ();

						// Charged when the request starts, before the load result is known.
						mediationData.networks.facebook.banner.limit -= 1;
					}
					else
					{
						ShowBanner(bannerIndex += 1);
					}

				break;
            }
        }

        /// <summary>
        /// Centres the AdMob banner horizontally and places it at the bottom. x is the spare width
        /// halved and then divided by dpi/160; y is the screen height minus the banner height.
        /// Example: width 1080, banner width 1000 and dpi 480 give 40 divided by 3, truncated to
        /// 13. Height 1920 with a banner height of 150 gives 1770.
        /// </summary>
        private void RecalculateBannerViewPosition ()
        {
			if (bannerView != null)
            {
                bannerView.SetPosition
                (
					(int)(((Screen.currentResolution.width - bannerView.GetWidthInPixels()) / 2f) / (Screen.dpi/160f)),
					Screen.currentResolution.height - (int)bannerView.GetHeightInPixels()
				);
			}
        }

        /// <summary>
        /// Single path for granting a reward: it raises OnRewardedVideoWatchedCompletely and then
        /// starts a new rewarded preload.
        /// </summary>
        private void OnRewardedVideoFinished()
        {
			if (OnRewardedVideoWatchedCompletely != null)
			{
				OnRewardedVideoWatchedCompletely ();
			}

			RequestRewardedVideoLoad ();
        }

        private void RaiseRewardedVideoClosed()
        {
			if (OnRewardedVideoClosed != null)
			{
				OnRewardedVideoClosed ();
			}
        }

        /// <summary>
        /// Reloads rewarded video, then raises OnAdClosed and the rewarded close. This also fires
        /// after a rewarded view, so listeners can receive both the reward and the close.
        /// </summary>
        private void HandleRewardBasedVideoClosed (object sender, System.EventArgs e)
        {
			RequestRewardedVideoLoad ();

			if (OnAdClosed != null)
			{
				OnAdClosed ();
			}

			RaiseRewardedVideoClosed ();
	    }

        private void HandleRewardBasedVideoRewarded(object sender, Reward reward)
        {
			OnRewardedVideoFinished();
        }

        void HandleRewardBasedVideoLoaded (object sender, System.EventArgs e)
        {
            failedCount = 0;
        }

        /// <summary>
        /// Retries only while the consecutive failure count is below three. The first and second
        /// failures reload; the third stops until a successful load resets the count. Each retry
        /// also runs the other networks' rewarded preload steps.
        /// </summary>
        void HandleRewardBasedVideoFailedToLoad (object sender, AdFailedToLoadEventArgs e)
        {
			failedCount += 1;
            if(failedCount < 3)
            {
                RequestRewardedVideoLoad();
            }
        }

		void HandleUnifiedNativeAdLoaded (object sender, UnifiedNativeAdEventArgs args)
		{
			if (OnNativeAdLoadedAdmob != null)
			{
				OnNativeAdLoadedAdmob (args.nativeAd);
			}
		}

		/// <summary>
		/// An AdMob native failure moves the native walk to the next index on a later frame.
		/// </summary>
		void HandleUnifiedNativeAdFailed (object sender, AdFailedToLoadEventArgs args)
		{
			LoadNativeAd ();
		}
			
		void HandleOnInterstitialClosed (object sender, System.EventArgs e)
		{
			// Removes the handler from the AdMob interstitial that the field currently holds, then
			// raises OnAdClosed.
			interstitialAdmob.OnAdClosed -= HandleOnInterstitialClosed;

			if (OnAdClosed != null)
			{
				OnAdClosed ();
			}
		}

		void NativeAdLoadedFAN ()
		{
			// Handlers are removed before the ad is passed on, so later events from this ad are
			// not handled here.
			nativeAdFAN.NativeAdDidLoad -= NativeAdLoadedFAN;
			nativeAdFAN.NativeAdDidFailWithError -= NativeAdFailedFAN;

			if (OnNativeAdLoadedFAN != null)
			{
				OnNativeAdLoadedFAN (nativeAdFAN);
			}
		}

		void NativeAdFailedFAN (string error)
		{
			// Removes both handlers, then moves the native walk to the next index.
			nativeAdFAN.NativeAdDidLoad -= NativeAdLoadedFAN;
			nativeAdFAN.NativeAdDidFailWithError -= NativeAdFailedFAN;

			LoadNativeAd ();
		}

        /// <summary>
        /// Only Finished grants the reward. Skipped and Failed are logged and reported as a close.
        /// </summary>
        private void HandleOnUnityRewardedVideoShown (ShowResult result)
        {
            switch (result)
            {
			case ShowResult.Finished:
                OnRewardedVideoFinished();
                break;
            case ShowResult.Skipped:
                Debug.LogWarning("Video was skipped.");
                RaiseRewardedVideoClosed();
                break;
            case ShowResult.Failed:
                Debug.LogError("Video failed to show.");
                RaiseRewardedVideoClosed();
                break;
            }
        }

		private void HandleDidCompleteRewardedVideo (CBLocation location, int reward)
		{
			// Any Chartboost rewarded completion grants the reward; the location and amount are
			// not used.
			OnRewardedVideoFinished ();
		}

		/// <summary>
		/// The method name and the listener name set in Init must match for AppLovin to deliver
		/// these string events. A hidden rewarded ad reports a close and triggers a new rewarded
		/// preload.
		/// </summary>
		void onAppLovinEventReceived(string ev)
		{
			// Events are matched by substring; a string that contains neither marker is ignored.
			if(ev.Contains("REWARDAPPROVEDINFO"))
			{
				OnRewardedVideoFinished();
			}
			else if(ev.Contains("HIDDENREWARDED"))
			{
				RaiseRewardedVideoClosed();

				//Preload AppLovin
				string zonePlacement = GameManager.Instance.getGameData().GetBigConfig().payload.mediation.networks.applovin.rewardVideo.zones.android;
				if(zonePlacement == string.Empty)
					zonePlacement = null;

				AppLovin.LoadRewardedInterstitial(zonePlacement);
			}
		}

		void OnAdmobBannerFailed (object sender, AdFailedToLoadEventArgs e)
		{
			// Detaches itself and drops the failed view, so a later AdMob pick builds a new one,
			// then advances the banner walk.
			bannerView.OnAdFailedToLoad -= OnAdmobBannerFailed;
			bannerView = null;

			ShowBanner(bannerIndex += 1);
		}

		/// <summary>
		/// Only a completed view of the rewarded placement grants the reward; any other view of it
		/// reports a close. Interstitial placement finishes are ignored.
		/// </summary>
		private void HandleOnVungleAdFinishedEvent (string placement, AdFinishedEventArgs args)
		{
			string vunglePlacement = mediationData.networks.vungle.rewardVideo.placementId.android;
			if (placement == vunglePlacement && args.IsCompletedView)
			{
				OnRewardedVideoFinished ();
			}
			else if (placement == vunglePlacement)
			{
				RaiseRewardedVideoClosed ();
			}
		}

		/// <summary>
		/// Builds the saved format: the short date, a '$', then the count. IsCountAvailable and
		/// InitWithPersistedData read it back by splitting on '$'.
		/// </summary>
		[System.Serializable]
		private class LimitCount
		{
			public int limit = 0;
			public string date;

			public override string ToString ()
			{
				return date + "$" + limit;
			}
		}

		private void InitWithPersistedData ()
		{
			// Restores each limit only when its saved date equals today's short date; otherwise
			// the config value from Init stays. int.TryParse writes 0 when the count does not
			// parse, so a bad entry from today sets that limit to 0.
			string date = System.DateTime.Now.ToShortDateString ();
			string data = PlayerPrefs.GetString ("admob_interstitial", string.Empty);
			if (IsCountAvailable (data, date))
			{
				int.TryParse(data.Split('$') [1], out mediationData.networks.admob.interstitial.limit);
			}

			data = PlayerPrefs.GetString ("facebook_interstitial", string.Empty);
			if (IsCountAvailable (data, date))
			{
				int.TryParse(data.Split('$') [1], out mediationData.networks.facebook.interstitial.limit);
			}

			data = PlayerPrefs.GetString ("unityads_interstitial", string.Empty);
			if (IsCountAvailable (data, date))
			{
				int.TryParse(data.Split('$') [1], out mediationData.networks.unityads.interstitial.limit);
			}

			data = PlayerPrefs.GetString ("chartboost_interstitial", string.Empty);
			if (IsCountAvailable (data, date))
			{
				int.TryParse(data.Split('$') [1], out mediationData.networks.chartboost.interstitial.limit);
			}

			data = PlayerPrefs.GetString ("vungle_interstitial", string.Empty);
			if (IsCountAvailable (data, date))
			{
				int.TryParse(data.Split('$') [1], out mediationData.networks.vungle.interstitial.limit);
			}

			data = PlayerPrefs.GetString ("applovin_interstitial", string.Empty);
			if (IsCountAvailable (data, date))
			{
				int.TryParse(data.Split('$') [1], out mediationData.networks.applovin.interstitial.limit);
			}

			data = PlayerPrefs.GetString ("admob_video", string.Empty);
			if (IsCountAvailable (data, date))
			{
				int.TryParse(data.Split('$') [1], out mediationData.networks.admob.rewardVideo.limit);
			}

			data = PlayerPrefs.GetString ("facebook_video", string.Empty);
			if (IsCountAvailable (data, date))
			{
				int.TryParse(data.Split('$') [1], out mediationData.networks.facebook.rewardVideo.limit);
			}

			data = PlayerPrefs.GetString ("unityads_video", string.Empty);
			if (IsCountAvailable (data, date))
			{
				int.TryParse(data.Split('$') [1], out mediationData.networks.unityads.rewardVideo.limit);
			}

			data = PlayerPrefs.GetString ("chartboost_video", string.Empty);
			if (IsCountAvailable (data, date))
			{
				int.TryParse(data.Split('$') [1], out mediationData.networks.chartboost.rewardVideo.limit);
			}

			data = PlayerPrefs.GetString ("vungle_video", string.Empty);
			if (IsCountAvailable (data, date))
			{
				int.TryParse(data.Split('$') [1], out mediationData.networks.vungle.rewardVideo.limit);
			}

			data = PlayerPrefs.GetString ("applovin_video", string.Empty);
			if (IsCountAvailable (data, date))
			{
				int.TryParse(data.Split('$') [1], out mediationData.networks.applovin.rewardVideo.limit);
			}
				
			data = PlayerPrefs.GetString ("admob_banner", string.Empty);
			if (IsCountAvailable (data, date))
			{
				int.TryParse(data.Split('$') [1], out mediationData.networks.admob.banner.limit);
			}

			data = PlayerPrefs.GetString ("facebook_banner", string.Empty);
			if (IsCountAvailable (data, date))
			{
				int.TryParse(data.Split('$') [1], out mediationData.networks.facebook.banner.limit);
			}

			data = PlayerPrefs.GetString ("admob_native", string.Empty);
			if (IsCountAvailable (data, date))
			{
				int.TryParse(data.Split('$') [1], out mediationData.networks.admob.nativeAd.limit);
			}

			data = PlayerPrefs.GetString ("facebook_native", string.Empty);
			if (IsCountAvailable (data, date))
			{
				int.TryParse(data.Split('$') [1], out mediationData.networks.facebook.nativeAd.limit);
			}
		}

		private bool IsCountAvailable (string data, string date)
		{
			// Empty strings are rejected, and the text before the first '$' must equal date.
			return !string.IsNullOrEmpty (data) && data.Split ('$') [0] == date;
		}

		private void PersistLimitCount ()
		{
			if (mediationData == null)
			{
				return;
			}

			// Writes the same sixteen keys that InitWithPersistedData reads. All of them share the
			// short date taken once here, so they all restore together or not at all.
			LimitCount limitCount = new LimitCount ();
			limitCount.limit = 0;
			limitCount.date = System.DateTime.Now.ToShortDateString ();

			limitCount.limit = mediationData.networks.admob.interstitial.limit;
			PlayerPrefs.SetString ("admob_interstitial", limitCount.ToString());

			limitCount.limit = mediationData.networks.facebook.interstitial.limit;
			PlayerPrefs.SetString ("facebook_interstitial", limitCount.ToString());

			limitCount.limit = mediationData.networks.unityads.interstitial.limit;
			PlayerPrefs.SetString ("unityads_interstitial", limitCount.ToString());

			limitCount.limit = mediationData.networks.chartboost.interstitial.limit;
			PlayerPrefs.SetString ("chartboost_interstitial", limitCount.ToString());

			limitCount.limit = mediationData.networks.vungle.interstitial.limit;
			PlayerPrefs.SetString ("vungle_interstitial", limitCount.ToString());

			limitCount.limit = mediationData.networks.applovin.interstitial.limit;
			PlayerPrefs.SetString ("applovin_interstitial", limitCount.ToString());


			limitCount.limit = mediationData.networks.admob.rewardVideo.limit;
			PlayerPrefs.SetString ("admob_video", limitCount.ToString());

			limitCount.limit = mediationData.networks.facebook.rewardVideo.limit;
			PlayerPrefs.SetString ("facebook_video", limitCount.ToString());

			limitCount.limit = mediationData.networks.unityads.rewardVideo.limit;
			PlayerPrefs.SetString ("unityads_video", limitCount.ToString());

			limitCount.limit = mediationData.networks.chartboost.rewardVideo.limit;
			PlayerPrefs.SetString ("chartboost_video", limitCount.ToString());

			limitCount.limit = mediationData.networks.vungle.rewardVideo.limit;
			PlayerPrefs.SetString ("vungle_video", limitCount.ToString());

			limitCount.limit = mediationData.networks.applovin.rewardVideo.limit;
			PlayerPrefs.SetString ("applovin_video", limitCount.ToString());


			limitCount.limit = mediationData.networks.admob.banner.limit;
			PlayerPrefs.SetString ("admob_banner", limitCount.ToString());

			limitCount.limit = mediationData.networks.facebook.banner.limit;
			PlayerPrefs.SetString ("facebook_banner", limitCount.ToString());

			limitCount.limit = mediationData.networks.admob.nativeAd.limit;
			PlayerPrefs.SetString ("admob_native", limitCount.ToString());

			limitCount.limit = mediationData.networks.facebook.nativeAd.limit;
			PlayerPrefs.SetString ("facebook_native", limitCount.ToString());
		}

		private void OnApplicationPause (bool pause)
		{
			// PersistLimitCount is called only here and only when the app pauses, so counts used
			// after the last pause stay only in memory.
			if (pause)
			{
				PersistLimitCount ();
			}
		}
    }
}
