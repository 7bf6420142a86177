// Stand-in for Chartboost (ChartboostSDK): caching marks the ad ready when AdStandIn.Fill; showing a rewarded video
// raises didCompleteRewardedVideo on the next frame when it is watched to the end.
using System;
using UnityEngine;
using StandIns;

namespace ChartboostSDK
{
    public enum CBPIDataUseConsent { Unknown }

    public class CBLocation
    {
        public static readonly CBLocation Default = new CBLocation();
    }

    public static class Chartboost
    {
        static bool interstitial, rewarded;
        public static event Action<CBLocation, int> didCompleteRewardedVideo;

        public static void CreateWithAppId(string appId, string appSignature) { }
        public static void setPIDataUseConsent(CBPIDataUseConsent consent) { }

        public static bool hasInterstitial(CBLocation location) => interstitial && AdStandIn.Fill;
        public static void cacheInterstitial(CBLocation location) { interstitial = AdStandIn.Fill; }
        public static void showInterstitial(CBLocation location) { interstitial = false; }

        public static bool hasRewardedVideo(CBLocation location) => rewarded && AdStandIn.Fill;
        public static void cacheRewardedVideo(CBLocation location) { rewarded = AdStandIn.Fill; }

        public static void showRewardedVideo(CBLocation location)
        {
            rewarded = false;
            EngineLoop.Post(() => { if (AdStandIn.WatchToEnd) didCompleteRewardedVideo?.Invoke(location, 1); });
        }
    }
}
