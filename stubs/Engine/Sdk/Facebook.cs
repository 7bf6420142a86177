// Stand-in for the Facebook SDK (Facebook.Unity): sign-in answers with the identity the environment variable
// FB_TEST_USER names ("id|email|name"), or as cancelled when it is unset; app events, purchases and shares
// are recorded and printed; like the SDK, an app event or purchase sent before FB.Init is refused with an error.
using System;
using System.Collections.Generic;
using UnityEngine;

namespace Facebook.Unity
{
    public delegate void FacebookDelegate<T>(T result) where T : IResult;
    public enum HttpMethod { GET }

    public interface IResult
    {
        string Error { get; }
        bool Cancelled { get; }
        IDictionary<string, object> ResultDictionary { get; }
    }

    public interface ILoginResult : IResult { AccessToken AccessToken { get; } }
    public interface IGraphResult : IResult { }

    public class AccessToken
    {
        public string TokenString { get; internal set; }
        public string UserId { get; internal set; }
        public static AccessToken CurrentAccessToken { get; internal set; }
    }

    class Result : ILoginResult, IGraphResult
    {
        public string Error { get; set; }
        public bool Cancelled { get; set; }
        public IDictionary<string, object> ResultDictionary { get; set; }
        public AccessToken AccessToken { get; set; }
    }

    public static class AppEventName { public const string ViewedContent = "fb_mobile_content_view"; }

    public static class AppEventParameterName
    {
        public const string ContentType = "fb_content_type";
        public const string Description = "fb_description";
    }

    public static class FB
    {
        static string[] user;

        public static bool IsInitialized { get; private set; }

        /// <summary>
        /// The callback runs at once, inside Init, whereas the SDK calls it only after its
        /// asynchronous initialisation finishes.
        /// </summary>
        public static void Init(Action onInitComplete)
        {
            IsInitialized = true;
            onInitComplete();
        }

        /// <summary>
        /// Only logs the call, whereas the SDK also sends an app-activation event to Facebook.
        /// </summary>
        public static void ActivateApp() => Debug.Log("FB ActivateApp");

        public static void LogAppEvent(string logEvent, float? valueToSum, Dictionary<string, object> parameters) =>
            Record("LogAppEvent", logEvent + " " + valueToSum + " " + Text(parameters));

        public static void LogPurchase(float logPurchase, string currency, Dictionary<string, object> parameters) =>
            Record("LogPurchase", logPurchase + " " + currency + " " + Text(parameters));

        static void Record(string call, string text)
        {
            if (IsInitialized) Debug.Log("FB " + call + " " + text);
            else Debug.LogError("FB " + call + " refused: FB.Init() has not been called");
        }

        static string Text(Dictionary<string, object> d)
        {
            var parts = new List<string>();
            foreach (var kv in d) parts.Add(kv.Key + "=" + kv.Value);
            return "{" + string.Join(", ", parts) + "}";
        }

        public static void LogInWithReadPermissions(IEnumerable<string> permissions, FacebookDelegate<ILoginResult> callback)
        {
            var env = Environment.GetEnvironmentVariable("FB_TEST_USER");
            var result = new Result { Cancelled = string.IsNullOrEmpty(env) };
            if (!result.Cancelled)
            {
                user = env.Split('|');
                AccessToken.CurrentAccessToken = result.AccessToken = new AccessToken { UserId = user[0], TokenString = "fb-token-" + user[0] };
            }
            Debug.Log("FB LogInWithReadPermissions " + string.Join(",", permissions) + (result.Cancelled ? " cancelled" : " as " + user[0]));
            EngineLoop.Post(() => callback(result));
        }

        // Only the profile of the signed-in user ("me") is known here.
        public static void API(string query, HttpMethod method, FacebookDelegate<IGraphResult> callback)
        {
            var result = AccessToken.CurrentAccessToken == null
                ? new Result { Error = "not logged in" }
                : new Result { ResultDictionary = new Dictionary<string, object> { { "id", user[0] }, { "email", user[1] }, { "name", user[2] } } };
            EngineLoop.Post(() => callback(result));
        }

        public static void LogOut()
        {
            AccessToken.CurrentAccessToken = null;
            Debug.Log("FB LogOut");
        }

        /// <summary>
        /// Only logs the link, whereas the SDK opens a share dialog.
        /// </summary>
        public static void ShareLink(Uri contentURL) => Debug.Log("FB ShareLink " + contentURL);
    }
}
