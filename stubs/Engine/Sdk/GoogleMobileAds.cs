// Stand-in for AdMob (GoogleMobileAds.Api): ads load at once (on the next frame) when AdStandIn.Fill; showing one
// raises its own callbacks on the next frame (rewarded: OnAdRewarded when watched to the end, then OnAdClosed).
using System;
using UnityEngine;
using StandIns;

namespace GoogleMobileAds.Api
{
    public class AdRequest
    {
        public class Builder
        {
            /// <summary>
            /// The key and value are dropped, so the built request carries no extras, whereas the
            /// SDK adds them to the ad request.
            /// </summary>
            public Builder AddExtra(string key, string value) => this;
            public AdRequest Build() => new AdRequest();
        }
    }

    public class Reward : EventArgs { }
    public class AdFailedToLoadEventArgs : EventArgs { public string Message = "No fill"; }
    public class UnifiedNativeAd
    {
        /// <summary>
        /// Fixed texts are returned for every ad, whereas the SDK returns the loaded ad's own
        /// headline and body.
        /// </summary>
        public string GetHeadlineText() => "AdMob native ad";
        public string GetBodyText() => "A stand-in ad.";
    }
    public class UnifiedNativeAdEventArgs : EventArgs { public UnifiedNativeAd nativeAd; }
    public enum AdSize { Banner }
    public enum AdPosition { Bottom }

    public static class MobileAds
    {
        public static void Initialize(string appId) { }
    }

    // Shared load handling: on the next frame the ad is loaded (OnAdLoaded) or fails (OnAdFailedToLoad).
    public abstract class AdBase
    {
        protected bool loaded;
        public event EventHandler<EventArgs> OnAdLoaded;
        public event EventHandler<AdFailedToLoadEventArgs> OnAdFailedToLoad;
        public event EventHandler<EventArgs> OnAdClosed;

        protected void Load()
        {
            EngineLoop.Post(() =>
            {
                loaded = AdStandIn.Fill;
                if (loaded) Raise(OnAdLoaded, EventArgs.Empty);
                else Raise(OnAdFailedToLoad, new AdFailedToLoadEventArgs());
            });
        }

        public bool IsLoaded() => loaded && AdStandIn.Fill;
        protected void Close() => Raise(OnAdClosed, EventArgs.Empty);

        // The handlers of destroyed objects (a MediationManager from before EngineLoop.Reset, still
        // on the RewardBasedVideoAd singleton) are skipped.
        protected void Raise<T>(EventHandler<T> handler, T args)
        {
            if (handler == null) return;
            foreach (EventHandler<T> h in handler.GetInvocationList())
                if (!(h.Target is UnityEngine.Object o) || o) h(this, args);
        }
    }

    public class InterstitialAd : AdBase
    {
        public InterstitialAd(string adUnitId) { }
        public void LoadAd(AdRequest request) => Load();
        public void Destroy() { }

        public void Show()
        {
            loaded = false;
            EngineLoop.Post(Close);
        }
    }

    public class RewardBasedVideoAd : AdBase
    {
        public static RewardBasedVideoAd Instance { get; } = new RewardBasedVideoAd();
        public event EventHandler<Reward> OnAdRewarded;

        public void LoadAd(AdRequest request, string adUnitId) => Load();

        public void Show()
        {
            loaded = false;
            EngineLoop.Post(() =>
            {
                if (AdStandIn.WatchToEnd) Raise(OnAdRewarded, new Reward());
                Close();
            });
        }
    }

    public class BannerView : AdBase
    {
        public BannerView(string adUnitId, AdSize size, AdPosition position) { }
        public void LoadAd(AdRequest request) => Load();
        public void Show() { }
        public void Hide() { }
        public void SetPosition(int x, int y) { }
        /// <summary>
        /// A fixed 320 by 50 is returned on every screen, whereas the SDK measures the banner in
        /// pixels, so its size changes with screen density.
        /// </summary>
        public float GetWidthInPixels() => 320f;
        public float GetHeightInPixels() => 50f;
    }

    public class AdLoader
    {
        public event EventHandler<UnifiedNativeAdEventArgs> OnUnifiedNativeAdLoaded;
        public event EventHandler<AdFailedToLoadEventArgs> OnAdFailedToLoad;

        public class Builder
        {
            public Builder(string adUnitId) { }
            public Builder ForUnifiedNativeAd() => this;
            public AdLoader Build() => new AdLoader();
        }

        public void LoadAd(AdRequest request)
        {
            EngineLoop.Post(() =>
            {
                if (AdStandIn.Fill) OnUnifiedNativeAdLoaded?.Invoke(this, new UnifiedNativeAdEventArgs { nativeAd = new UnifiedNativeAd() });
                else OnAdFailedToLoad?.Invoke(this, new AdFailedToLoadEventArgs());
            });
        }
    }
}
