// Test switch shared by the ad network stand-ins (AudienceNetwork, Chartboost, AdMob, Unity Ads, AppLovin, Vungle).
namespace StandIns
{
    public static class AdStandIn
    {
        // Ads are available: loads succeed. False: loads fail (no fill) and no ad reports ready.
        public static bool Fill = true;
        // A rewarded video is watched to the end. False: it is closed early.
        public static bool WatchToEnd = true;
    }
}
