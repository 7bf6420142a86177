// Stand-in for the Adjust SDK (com.adjust.sdk): records and prints what is started and tracked.
using System;
using UnityEngine;

namespace com.adjust.sdk
{
    public enum AdjustEnvironment { Sandbox, Production }
    public enum AdjustLogLevel { Verbose, Error }

    public class AdjustConfig
    {
        internal string appToken;
        internal AdjustEnvironment environment;

        public AdjustConfig(string appToken, AdjustEnvironment environment)
        {
            this.appToken = appToken;
            this.environment = environment;
        }

        /// <summary>
        /// Both settings are ignored, so no SDK log lines reach the delegate.
        /// </summary>
        public void setLogLevel(AdjustLogLevel logLevel) { }
        public void setLogDelegate(Action<string> logDelegate) { }
    }

    public class AdjustEvent
    {
        internal string token;
        internal string revenue = "";

        public AdjustEvent(string eventToken) { token = eventToken; }
        public void setRevenue(double amount, string currency) { revenue = " revenue " + amount + " " + currency; }
    }

    public class Adjust : MonoBehaviour
    {
        public bool startManually;

        /// <summary>
        /// start and trackEvent only print; nothing is sent to Adjust.
        /// </summary>
        public static void start(AdjustConfig config) => Debug.Log("Adjust start " + config.appToken + " " + config.environment);
        public static void trackEvent(AdjustEvent e) => Debug.Log("Adjust trackEvent " + e.token + e.revenue);
    }
}
