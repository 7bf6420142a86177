using System;
using System.Collections.Generic;
using UnityEngine;
using UnityEngine.Events;
using UnityEngine.UI;
using Assets.Scripts.Api;
using Assets.Scripts.Helpers;

/// <summary>
/// Holds the signed-in user's session, energy and config, and mirrors the session fields into
/// PlayerPrefs.
/// </summary>
public class GameData // NOTE : not a Unity Object
{
    #region Game Data Holders
    public bool IsGuestUser { get; private set; } // you can derive if registered user based on email
    public string AuthToken { get; private set; }
    public int EnergyDaily { get; private set; }
    public int EnergyPremium { get; private set; }
    public string EmailId { get; private set; }
    private Dictionary<string, string> authTokenHeader = null;
    private bool isEmailConfirmed;
    private int avatarId;
    private int userId;
    private int energyDaily;
    private int energyPremium;
    private string username;

    #endregion
    
    #region Body
    private ConfigBig.RootObject bigConfig = null;
    
    public int GetAvatarId()
    {
      return avatarId;
    }
    public int GetUserId()
    {
      return userId;
    }

    public string Username { 
        get => username;
        set {
            // Trim throws on a null value; every assignment also writes the name to PlayerPrefs
            // and the OneSignal tag.
            username = value.Trim();
            PlayerPrefs.SetString("_payload_username", username);
            ThirdParty.Notifications.OneSignalManager.SharedInstance.AddTag("username", username);
        }
    }
    public int ChangePAPrice { get; set; }
    public void SetBigConfig (ConfigBig.RootObject pRootObject) { 
        this.bigConfig = pRootObject;
        // The cache version is saved only when present, so an earlier saved value survives a
        // config without one.
        if (pRootObject.payload.game.appCacheVersion != null) {
            PlayerPrefs.SetString("_payload_appCacheVersion", pRootObject.payload.game.appCacheVersion);
        }
    }
    public ConfigBig.RootObject GetBigConfig () { return bigConfig;  }
    public Dictionary<string, string> buildAuthDict () {
        return authTokenHeader;
    }
    /// <summary>
    /// MenuScreen.instance must exist before this is called.
    /// </summary>
    public void UpdateEnergyInfo(int energyDaily, int energyPremium) {
        EnergyDaily = energyDaily;
        EnergyPremium = energyPremium;
        
        // Update the Energy in the MenuScreen
        MenuScreen.instance.UpdatePlayerInfo(energyDaily, energyPremium);
    }
    /// <summary>
    /// Returns false and shows a message without touching stored data when the session is expired,
    /// logged out or has errors; those checks must run before payload is read.
    /// </summary>
    public bool SetLoggedState (LoginResponse.RootObject loginResponse) {
        // check for errors related to session starvation
        if (loginResponse.session != null) {
            if (loginResponse.session.expired) {
                // show prompt to re-authenticate
                InfoPanel.instance.ShowErrorMessage("Session is expired!!!");
                return false;
            }
        }
        if (loginResponse.failback != null) {
            if (loginResponse.failback.logout) {
                // show prompt to re-authenticate
                InfoPanel.instance.ShowErrorMessage("Session is logged out!!!");
                return false;
            }
        }
        
        // check for payload errors section
        if (loginResponse.errors != null && loginResponse.errors.Count > 0) {
            InfoPanel.instance.ShowErrorMessage("Error occured while authing!!!\n" + loginResponse.errors[0]);
            return false;
        }
        
        AuthToken = loginResponse.payload.token;

        // In dev mode a non-empty test token replaces the server token, and the header and saved
        // token use that replacement.
        if (Config.GetConfigBool("devMode") && !string.IsNullOrEmpty(Config.GetConfigString("test_auth_token"))) // get auth token from cheats
        {
            AuthToken = Config.GetConfigString("test_auth_token");
        }
        if (loginResponse.payload.user != null) {
            userId = loginResponse.payload.user.id;
        }
        // The header is rebuilt here because buildAuthDict returns this dictionary and it stays
        // null until login or restore.
        authTokenHeader = new Dictionary<string, string> { { "Authorization", "Bearer " + AuthToken } };

        // With no user object the account counts as a guest with user id 0 and empty name and email.
        if (loginResponse.payload.user != null) { // user account empty if lo gged as guest
            IsGuestUser = loginResponse.payload.user.guest;
            // Only state 1 counts as a confirmed email.
            isEmailConfirmed = loginResponse.payload.user.state == 1;
            Username = loginResponse.payload.user.username;
            EmailId = loginResponse.payload.user.email;
        } else {
            IsGuestUser = true;
            userId = 0;
            isEmailConfirmed = false;
            Username = string.Empty;
            EmailId = string.Empty;
        }
        
        if (loginResponse.session != null && loginResponse.session.avatar != null) {
            avatarId = loginResponse.session.avatar.id;
        }

        // The session is written to PlayerPrefs only after every check has passed.
        SaveToPersistency();
        return true;
    }
    private void SaveToPersistency () {
        PlayerPrefs.SetString("_payload_auth_token", AuthToken);
        PlayerPrefs.SetInt("_payload_is_guest", IsGuestUser ? 1 : 0);
        PlayerPrefs.SetInt("_payload_is_email_confirmed", isEmailConfirmed ? 1 : 0);
        PlayerPrefs.SetInt("_payload_avatarId", avatarId);
        PlayerPrefs.SetInt("_payload_getUserId", userId);
        PlayerPrefs.SetString("_payload_username", Username);
        PlayerPrefs.SetString("_payload_email", EmailId);
    }
    public void LoadUserIfPersisted () {
        IsUserPersisted();
    }
    /// <summary>
    /// Loads the saved session key by key and returns false at the first missing key, leaving the
    /// fields already read in place and the header unset.
    /// </summary>
    public bool IsUserPersisted () {
        // if user auth_token exists we consider that it is persisted
        if (PlayerPrefs.HasKey("_payload_auth_token")) {
            AuthToken = PlayerPrefs.GetString("_payload_auth_token");
        } else {
            return false;
        }
    
        if (Config.GetConfigBool("devMode") && !string.IsNullOrEmpty(Config.GetConfigString("test_auth_token"))) // get auth token from cheats
        {
            AuthToken = Config.GetConfigString("test_auth_token");
        }

        // try to set it as much data as possible, it should be here since we are saving them at the same time
        if (PlayerPrefs.HasKey("_payload_is_guest")) {
            IsGuestUser = PlayerPrefs.GetInt("_payload_is_guest") == 1;
        } else {
            return false;
        }
        // try to set it as much data as possible, it should be here since we are saving them at the same time
        if (PlayerPrefs.HasKey("_payload_is_email_confirmed")) {
            isEmailConfirmed = PlayerPrefs.GetInt("_payload_is_email_confirmed") == 1;
        } else {
            return false;
        }
        // try to set it as much data as possible, it should be here since we are saving them at the same time
        if (PlayerPrefs.HasKey("_payload_avatarId")) {
            avatarId = PlayerPrefs.GetInt("_payload_avatarId");
        } else {
            return false;
        }
        // try to set it as much data as possible, it should be here since we are saving them at the same time
        if (PlayerPrefs.HasKey("_payload_getUserId")) {
            userId = PlayerPrefs.GetInt("_payload_getUserId");
        } else {
            return false;
        }
        // try to set it as much data as possible, it should be here since we are saving them at the same time
        if (PlayerPrefs.HasKey("_payload_username")) {
            Username = PlayerPrefs.GetString("_payload_username");
        } else {
            return false;
        }
        // try to set it as much data as possible, it should be here since we are saving them at the same time
        if (PlayerPrefs.HasKey("_payload_email")) {
            EmailId = PlayerPrefs.GetString("_payload_email");
        } else {
            return false;
        }

        // The header is built only once every key has loaded.
        authTokenHeader = new Dictionary<string, string> { { "Authorization", "Bearer " + AuthToken } };
        return true;
    }
    /// <summary>
    /// When notifyServer is true the logout request reads the header before it is cleared below;
    /// the keys are deleted without waiting for the reply.
    /// </summary>
    public void ResetPersistentUser (bool notifyServer) {
        if (notifyServer) {
            CSRequestHelper logoutRequest = new CSRequestHelper {
                Uri = RestApi.getAPI_deleteAuth_Logout(),
                Method = "DELETE", 
                Headers = GameManager.Instance.getGameData().buildAuthDict()
            };
            ClientServerManager.SendServerCall<string>(logoutRequest, (response => {
                var baseResponseObj = UnityEngine.JsonUtility.FromJson<poco.BaseRootObject>(response);
                if (baseResponseObj.status == "success") { } else { GameManager.Instance.Response_ShowErrors("getAPI_deleteAuth_Logout", baseResponseObj,false); }
            }));
        }
        
        PlayerPrefs.DeleteKey("_payload_auth_token");
        PlayerPrefs.DeleteKey("_payload_is_guest");
        PlayerPrefs.DeleteKey("_payload_is_email_confirmed");
        PlayerPrefs.DeleteKey("_payload_avatarId");
        PlayerPrefs.DeleteKey("_payload_getUserId");
        PlayerPrefs.DeleteKey("_payload_username");
        PlayerPrefs.DeleteKey("_payload_email");
        AuthToken = null;
        authTokenHeader = null;
    }
    /// <summary>
    /// An empty token counts as logged out.
    /// </summary>
    public bool IsUserLoggedIn () {
        return AuthToken != null && AuthToken.Length > 0;
    }
    public ConfigBig.Theme GetTheme() {
        return GetBigConfig().payload.ui.theme;
    }
    #endregion
}
