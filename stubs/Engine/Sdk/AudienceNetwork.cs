// Stand-in for Facebook Audience Network: ads load on the next frame when AdStandIn.Fill (else they fail);
// showing one raises its own callbacks on the next frame (rewarded: rewardedVideoAdComplete when watched to the end,
// then RewardedVideoAdDidClose).
using System;
using UnityEngine;
using StandIns;

namespace AudienceNetwork
{
    public enum AdSize { BANNER_HEIGHT_50 }
    public enum AdPosition { BOTTOM }

    public class InterstitialAd
    {
        public Action InterstitialAdDidLoad;
        public Action interstitialAdDidClose;

        public InterstitialAd(string placementId) { }
        public void Register(GameObject gameObject) { }
        public void LoadAd() => EngineLoop.Post(() => { if (AdStandIn.Fill) InterstitialAdDidLoad?.Invoke(); });
        /// <summary>
        /// Closes on the next frame whether or not LoadAd succeeded; the real SDK displays a
        /// full-screen ad first.
        /// </summary>
        public void Show() => EngineLoop.Post(() => interstitialAdDidClose?.Invoke());
        public void Dispose() { }
    }

    public class RewardedVideoAd
    {
        public Action RewardedVideoAdDidLoad;
        public Action RewardedVideoAdDidClose;
        public Action rewardedVideoAdComplete;

        public RewardedVideoAd(string placementId) { }
        public void Register(GameObject gameObject) { }
        public void LoadAd() => EngineLoop.Post(() => { if (AdStandIn.Fill) RewardedVideoAdDidLoad?.Invoke(); });
        public void Dispose() { }

        public void Show()
        {
            EngineLoop.Post(() =>
            {
                if (AdStandIn.WatchToEnd) rewardedVideoAdComplete?.Invoke();
                RewardedVideoAdDidClose?.Invoke();
            });
        }
    }

    public class NativeAd
    {
        public Action NativeAdDidLoad;
        public Action<string> NativeAdDidFailWithError;
        /// <summary>
        /// Fixed text instead of content from a served ad.
        /// </summary>
        public string Title = "Audience Network native ad";
        public string Body = "A stand-in ad.";

        public NativeAd(string placementId) { }
        public void RegisterGameObject(GameObject gameObject) { }

        public void LoadAd() => EngineLoop.Post(() =>
        {
            if (AdStandIn.Fill) NativeAdDidLoad?.Invoke();
            else NativeAdDidFailWithError?.Invoke("No fill");
        });
    }

    public class AdView
    {
        public Action AdViewDidLoad;
        public Action<string> AdViewDidFailWithError;

        public AdView(string placementId, AdSize size) { }
        public void Register(GameObject gameObject) { }
        /// <summary>
        /// Nothing is displayed; the real banner appears at the given position.
        /// </summary>
        public void Show(AdPosition position) { }
        public void Dispose() { }

        public void LoadAd() => EngineLoop.Post(() =>
        {
            if (AdStandIn.Fill) AdViewDidLoad?.Invoke();
            else AdViewDidFailWithError?.Invoke("No fill");
        });

        public static implicit operator bool(AdView view) => view != null;
    }
}
