using System;
using Assets.Scripts.Api;
using Proyecto26;
using UnityEngine;

namespace Assets.Scripts.Helpers
{
    /// <summary>
    /// Sends game server requests and hands the reply body to the callback. A transport failure is
    /// reported and offered for retry (retryOnError: a few silent retries before asking).
    /// </summary>
    public static class ClientServerManager
    {
        const int SilentRetries = 3;

        public static void SendServerCall(CSRequestHelper request, Action<string> onResponse, bool isAttributesNeeded = true, bool retryOnError = true)
        {
            SendServerCall<string>(request, onResponse, isAttributesNeeded, retryOnError);
        }

        public static void SendServerCall<T>(CSRequestHelper request, Action<T> onResponse, bool isAttributesNeeded = true, bool retryOnError = true)
        {
            if (isAttributesNeeded)
            {
                request.Uri += (request.Uri.Contains("?") ? "&" : "?")
                    + "lang=" + Uri.EscapeDataString(Utils.GetLocaleCode())
                    + "&version=" + Uri.EscapeDataString(Application.version)
                    + "&platform=android"
                    + "&adId=" + Uri.EscapeDataString(AdvertisingID.getAdvertisingID() ?? string.Empty);
            }
            Send(request, text => onResponse((T)(object)text), retryOnError ? SilentRetries : 0);
        }

        static void Send(CSRequestHelper request, Action<string> onResponse, int retries)
        {
            RestClient.Request(request).Then(response => onResponse(response.Text)).Catch(error =>
            {
                // A failed request is reported by its message; an exception thrown by the callback in full.
                ErrorReporting.Send(request, error is RequestException ? error.Message : error.ToString());
                // Only a failed request is retried, not an exception thrown by the callback.
                if (error is RequestException)
                {
                    GameManager.Instance.Response_ErrorRetry(retries, () => Send(request, onResponse, retries - 1));
                }
            });
        }
    }
}
