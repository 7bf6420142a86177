using ThirdParty.Analytics;

namespace Assets.Scripts.Helpers
{
    /// <summary>
    /// Records each step of a purchase as a content event named "iap_" + the step.
    /// </summary>
    public static class IAPAnalytics
    {
        public enum IAPState { init, validated, completed, completed_error }

        public static void TrackEvent(IAPState state, string productId, string currency, string transactionId, string receipt)
        {
            AnalyticsManager.Instance.TrackContentEvent("iap_" + state, (productId + " " + currency + " " + transactionId + " " + receipt).Trim());
        }
    }
}
