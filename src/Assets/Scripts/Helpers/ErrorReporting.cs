/*
 * Builds one warning text from the request's method and URI, then the message, then the reply body
 * when there is one; the two shorter overloads only pass a null or the reply's text on to the
 * third.
 */
using Assets.Scripts.Api;
using Proyecto26;
using UnityEngine;

namespace Assets.Scripts.Helpers
{
    /// <summary>
    /// Logs a failed request as a warning, and shows it in the InfoPanel in dev mode.
    /// </summary>
    public static class ErrorReporting
    {
        public static void Send(RequestHelper request, string message)
        {
            // The cast picks the string overload, since a bare null would match both
            // three-argument overloads.
            Send(request, (string)null, message);
        }

        public static void Send(RequestHelper request, ResponseHelper response, string message)
        {
            Send(request, response == null ? null : response.Text, message);
        }

        public static void Send(RequestHelper request, string response, string message)
        {
            string report = "Request failed: " + request.Method + " " + request.Uri + "\n" + message;
            if (response != null)
            {
                report += "\nResponse: " + response;
            }
            Debug.LogWarning(report);
            // The null check lets reports made before an InfoPanel exists still be logged.
            if (Config.IS_DEV_MODE && InfoPanel.instance != null)
            {
                InfoPanel.instance.ShowErrorMessage(report);
            }
        }
    }
}
