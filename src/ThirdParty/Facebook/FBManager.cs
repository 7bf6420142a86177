/*
 * Lazily creates one FBManager on its own GameObject kept across scenes, and turns a Facebook
 * login into one of two events. Login first initializes the SDK when needed and retries itself
 * from the init callback, then asks for read permissions. A good login with a token leads to a
 * Graph request for id, email and name. Success raises OnFacebookProfileLoaded with the token and
 * those three strings, and each failure raises OnFacebookProfileError with one of the codes below.
 * With no subscribers, results are dropped.
 */
using System;
using System.Collections.Generic;
using Assets.Scripts.Api;
using Facebook.Unity;
using UnityEngine;

namespace ThirdParty.Facebook
{
    public class FBManager : MonoBehaviour
    {
        // Codes passed to OnFacebookProfileError.
        public const int ERROR_LOGIN_CANCELLED = 0;
        public const int ERROR_LOGIN_FAILED = 1;
        public const int ERROR_PROFILE_FAILED = 2;

        public event Action<string, string, string, string> OnFacebookProfileLoaded;
        public event Action<int> OnFacebookProfileError;

        private static FBManager _instance;
        public static FBManager Instance
        {
            get
            {
                if (_instance == null)
                {
                    _instance = new GameObject("_FBManager").AddComponent<FBManager>();
                    DontDestroyOnLoad(_instance.gameObject);
                }
                return _instance;
            }
        }

        /// <summary>
        /// Logs in with public_profile and email, then asks the profile. Either step failing raises
        /// OnFacebookProfileError with its code.
        /// </summary>
        public void LoginWithReadPerm()
        {
            if (!FB.IsInitialized)
            {
                // The retry happens only when the SDK calls back from Init.
                FB.Init(LoginWithReadPerm);
                return;
            }
            FB.LogInWithReadPermissions(new List<string> { "public_profile", "email" }, HandleLogin);
        }

        public void LogoutUser()
        {
            if (FB.IsInitialized)
            {
                FB.LogOut();
            }
        }

        public void ShareScreenshot()
        {
            FB.ShareLink(new Uri(Config.GetConfigString("storeLink")));
        }

        private void HandleLogin(ILoginResult result)
        {
            if (result.Cancelled || !string.IsNullOrEmpty(result.Error) || result.AccessToken == null)
            {
                // A cancel reports code 0 even if an error is also set; an error or a missing
                // token reports 1.
                RaiseError(result.Cancelled ? ERROR_LOGIN_CANCELLED : ERROR_LOGIN_FAILED);
                return;
            }
            string token = result.AccessToken.TokenString;
            // The token is captured so it reaches the profile handler together with the Graph
            // result.
            FB.API("/me?fields=id,email,name", HttpMethod.GET, profile => HandleProfile(token, profile));
        }

        private void HandleProfile(string token, IGraphResult result)
        {
            if (!string.IsNullOrEmpty(result.Error) || result.ResultDictionary == null)
            {
                RaiseError(ERROR_PROFILE_FAILED);
                return;
            }
            var profile = result.ResultDictionary;
            if (OnFacebookProfileLoaded != null)
            {
                // Concatenating with an empty string turns each value into text, and a null value
                // into an empty string.
                OnFacebookProfileLoaded(token, "" + profile["id"], "" + profile["email"], "" + profile["name"]);
            }
        }

        private void RaiseError(int code)
        {
            if (OnFacebookProfileError != null)
            {
                OnFacebookProfileError(code);
            }
        }
    }
}
