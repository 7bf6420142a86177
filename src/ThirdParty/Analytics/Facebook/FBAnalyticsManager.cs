/*
 * Wraps the Facebook SDK for app events. A lazily created singleton, parented under
 * AnalyticsManager, initialises the SDK and activates the app. It activates again on each resume
 * and logs content views and purchases.
 */
using Facebook.Unity;
using System.Collections.Generic;
using UnityEngine;

namespace ThirdParty.Analytics.Facebook
{
    public class FBAnalyticsManager : MonoBehaviour
    {
        private static FBAnalyticsManager _instance;
        public static FBAnalyticsManager SharedInstance
        {
            get
            {
                if (_instance == null)
                {
                    _instance = new GameObject("_FBAnalyticsManager").AddComponent<FBAnalyticsManager>();
                    // Throws if no AnalyticsManager exists, because FindObjectOfType then returns
                    // null before transform is read.
                    _instance.transform.parent = FindObjectOfType<AnalyticsManager>().transform;
                }
                return _instance;
            }
        }

        public void Init()
        {
            // When the SDK is already initialised, the callback runs directly so ActivateApp still
            // happens.
            if (!FB.IsInitialized){

                FB.Init(InitCallback);
            }else
            {
                InitCallback();
            }
        }

        public void LogContentViewedEvent(string content,string description){

            var parameters = new Dictionary<string, object>() { { AppEventParameterName.ContentType, content },{ AppEventParameterName.Description,description} };

            // Logs one ViewedContent event with a value of 1, carrying the content type and
            // description parameters.
            FB.LogAppEvent(AppEventName.ViewedContent, 1, parameters);
        }

	    public void LogPurchaseEvent(float price, string currency,string productID){
			
            // The product id travels under a custom packagename parameter key.
            var parameters = new Dictionary<string, object>() { { "packagename", productID } };

            FB.LogPurchase(price, currency, parameters);
        }


        /// <summary>
        /// On return to the foreground, Init runs again, which leads to another ActivateApp call.
        /// </summary>
        void OnApplicationPause(bool pauseStatus)
        {
            // Check the pauseStatus to see if we are in the foreground
            // or background
            if (!pauseStatus)
            {
                //app resume
                Init();

            }
        }

        private void InitCallback()
        {
            // Logs a failure instead of activating when initialisation did not succeed.
            if (FB.IsInitialized)
            {
                FB.ActivateApp();
            }
            else
            {
                Debug.Log("Failed to Initialize the Facebook SDK");
            }
        }
    }
}
