// Stand-in for AppLovin: preloads mark the zone ready when AdStandIn.Fill; showing an ad sends its events on the
// next frame to the listener object named by SetUnityAdListener ("REWARDAPPROVEDINFO" when a rewarded ad is watched
// to the end, then "HIDDENREWARDED"; "HIDDENINTER" for an interstitial).
using System.Collections.Generic;
using UnityEngine;
using StandIns;

public static class AppLovin
{
    static readonly HashSet<string> interstitials = new HashSet<string>(), rewarded = new HashSet<string>();
    static string listener;

    public static void SetSdkKey(string sdkKey) { }
    public static void InitializeSdk() { }
    public static void SetUnityAdListener(string gameObjectName) { listener = gameObjectName; }

    public static bool HasPreloadedInterstitial(string zoneId) => AdStandIn.Fill && interstitials.Contains(zoneId);
    public static void PreloadInterstitial(string zoneId) { if (AdStandIn.Fill) interstitials.Add(zoneId); }

    public static void ShowInterstitial(string zoneId)
    {
        interstitials.Remove(zoneId);
        Send("HIDDENINTER");
    }

    public static bool IsIncentInterstitialReady(string zoneId) => AdStandIn.Fill && rewarded.Contains(zoneId);
    public static void LoadRewardedInterstitial(string zoneId) { if (AdStandIn.Fill) rewarded.Add(zoneId); }

    public static void ShowRewardedInterstitial(string zoneId)
    {
        rewarded.Remove(zoneId);
        if (AdStandIn.WatchToEnd) Send("REWARDAPPROVEDINFO");
        Send("HIDDENREWARDED");
    }

    static void Send(string ev) => EngineLoop.Post(() => GameObject.Find(listener)?.SendMessage("onAppLovinEventReceived", ev));
}
