// Stand-in for Unity Ads (UnityEngine.Advertisements): an ad is ready once initialised when AdStandIn.Fill; Show
// reports on the next frame Finished when watched to the end, else Skipped.
using System;
using StandIns;

namespace UnityEngine.Advertisements
{
    public enum ShowResult { Failed, Skipped, Finished }

    public class ShowOptions
    {
        public Action<ShowResult> resultCallback;
    }

    public class MetaData
    {
        public MetaData(string category) { }
        public void Set(string key, string value) { }
    }

    public static class Advertisement
    {
        static bool initialized;

        public static void SetMetaData(MetaData metaData) { }
        public static void Initialize(string gameId, bool testMode) { initialized = true; }
        public static bool IsReady() => initialized && AdStandIn.Fill;
        public static void Show() => Show(new ShowOptions());

        public static void Show(ShowOptions options) =>
            EngineLoop.Post(() => options.resultCallback?.Invoke(AdStandIn.WatchToEnd ? ShowResult.Finished : ShowResult.Skipped));
    }
}
