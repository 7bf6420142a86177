/*
 * Front end for analytics. A lazily created singleton that persists across scenes initialises
 * Adjust and Facebook. It then routes content, cross-promo and purchase events to one or both SDKs
 * and posts ad events to the game server. Init must run before tracking so Adjust is actually
 * started. Both child managers look this object up to parent themselves under it.
 */
using System;
using Assets.Scripts.Api;
using Assets.Scripts.Helpers;
using UnityEngine;
using ThirdParty.Facebook;
using ThirdParty.Analytics.AdjustSDK;

namespace ThirdParty.Analytics
{
    public class AnalyticsManager : MonoBehaviour
    {
        private static AnalyticsManager _instance;
        public static AnalyticsManager Instance
        {
            get
            {
                if (_instance == null)
                {
                    _instance = new GameObject("_AnalyticsManager").AddComponent<AnalyticsManager>();
                    // Keeps the object across scene loads, so child managers parented under it
                    // persist as well.
                    DontDestroyOnLoad(_instance.gameObject);
                }
                return _instance;
            }
        }

        public void Init()
        {
            // Calling this method implies an AnalyticsManager exists, which the Adjust and
            // Facebook getters need when they create themselves.
            AdjustManager.SharedInstance.Init();
            Facebook.FBAnalyticsManager.SharedInstance.Init();
        }

        public void TrackContentEvent(string contentName, string contentDescription = "")
        {
            Facebook.FBAnalyticsManager.SharedInstance.LogContentViewedEvent(contentName, contentDescription);
        }

        public void TrackCrossPromoEvent(string eventName)
        {
            // The same name goes to Facebook as content with an empty description and to Adjust as
            // an event token, so it has to be valid for both. An empty name is skipped by Adjust
            // but still reaches Facebook.
            TrackContentEvent(eventName, String.Empty);
            AdjustManager.SharedInstance.TrackEvent(eventName);
        }

        public void TrackIAPEvent(double price, string currency, string productID)
        {
            // Facebook receives the price converted to float through its text form, plus the
            // product id. Adjust gets the original double and the currency only.
            Facebook.FBAnalyticsManager.SharedInstance.LogPurchaseEvent(float.Parse(price.ToString()), currency, productID);
            AdjustManager.SharedInstance.TrackPurchaseEvent(price, currency);
        }

        public void TrackCustomServerEvent(string pUserId, string pLocation,string pAdType,string pAdMediator)
        {
            // Builds a POST to the ad event endpoint, with the four values placed in the request
            // body.
            CSRequestHelper request = new CSRequestHelper
            {
                Uri = RestApi.getAPI_AdEvent(),
                Method = "POST",
                Body = new InputParams { userId = pUserId, location = pLocation, adType = pAdType, adMediator = pAdMediator }
            };
            // The empty callback discards whatever the server replies.
            ClientServerManager.SendServerCall(request, delegate (string response) { });
        }
   

        /// <summary>
        /// Request body for the ad event, nested here so it stays distinct from the other
        /// InputParams classes in the program.
        /// </summary>
        [Serializable]
        public class InputParams
        {
            public string userId;
            public string location;
            public string adType;
            public string adMediator;
        }
    }
}
