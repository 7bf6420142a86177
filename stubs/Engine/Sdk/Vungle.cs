// Stand-in for Vungle: loadAd marks the placement ready when AdStandIn.Fill; playAd raises onAdFinishedEvent on the
// next frame, a completed view when the ad is watched to the end.
using System;
using System.Collections.Generic;
using UnityEngine;
using StandIns;

public class AdFinishedEventArgs : EventArgs
{
    public bool IsCompletedView;
}

public static class Vungle
{
    static readonly HashSet<string> ready = new HashSet<string>();
    public static event Action<string, AdFinishedEventArgs> onAdFinishedEvent;

    public static void init(string appId) { }
    public static bool isAdvertAvailable(string placementId) => AdStandIn.Fill && ready.Contains(placementId);
    public static void loadAd(string placementId) { if (AdStandIn.Fill) ready.Add(placementId); }

    public static void playAd(string placementId)
    {
        ready.Remove(placementId);
        EngineLoop.Post(() => onAdFinishedEvent?.Invoke(placementId, new AdFinishedEventArgs { IsCompletedView = AdStandIn.WatchToEnd }));
    }
}
