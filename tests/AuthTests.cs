/*
 * Drives the game's sign-in flows end to end against a local game server. Each test starts the app
 * with World.Play, or with several World.Run launches on one World, and builds the scene with
 * Host.Build. It then clicks, types and presses keys through Host.Execute and the Steps helpers,
 * and checks Host.Show, the game Data, PlayerPrefs and popups. Http and SignUpElsewhere act as a
 * second device on the same server, creating accounts or ending sessions before or between
 * launches. Launches on one World share the server and the persisted data, so a later launch sees
 * what an earlier one saved, and every test calls World.AssertNoExceptions.
 */
using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Net.Http;
using System.Text;
using Assets.Scripts.Api;
using Assets.Scripts.Helpers;
using UnityEngine;
using Xunit;
using static Steps;

// Start-up, title, sign-in, sign-up, recovery, logout, saved session.
public class AuthTests
{
    /// <summary>
    /// Looks the key up in the shared localization table, so expected popup texts follow the
    /// language data the app loaded rather than fixed strings.
    /// </summary>
    static string Text(string key) => LocalizationManager.SharedInstance.GetValueForKey(key);

    /// <summary>
    /// True while the splash background is active. GetComponentsInChildren(true) includes inactive
    /// objects, and Single throws unless exactly one image under the loading panel has that name,
    /// so renaming it breaks every test that reads Splash.
    /// </summary>
    static bool Splash => LoadingPanel.instance.GetComponentsInChildren<UnityEngine.UI.Image>(true).Single(i => i.name == "imgSplashBackground").gameObject.activeSelf;



    // What another device does on the same server (setup, and checks of the server's state).
    static string Http(string method, string url, string json = null, string token = null)
    {
        // A fresh client per call keeps these setup requests apart from the app's own networking,
        // and it is disposed when the method returns.
        using var client = new HttpClient();
        var request = new HttpRequestMessage(new HttpMethod(method), url);
        // Without json no Content is set, as for the GET and DELETE calls.
        if (json != null) request.Content = new StringContent(json, Encoding.UTF8, "application/json");
        // When given, the token makes the request act as that signed-in player, as in the logout
        // and chapter checks.
        if (token != null) request.Headers.Add("Authorization", "Bearer " + token);
        // Send and .Result block until the whole reply body is read, so the server's state has
        // changed before the test's next step. The body is returned whatever the status code, and
        // callers inspect it as text.
        return client.Send(request).Content.ReadAsStringAsync().Result;
    }

    static void SignUpElsewhere(string url, string email) =>
        Http("POST", url + "/auth/welsano", "{\"email\":\"" + email + "\",\"password\":\"secret\",\"username\":\"" + email.Split('@')[0] + "\"}");

    [Fact]
    public void ClientServerManagerGetsTheServersAnswers() => World.Play(static url =>
    {
        Host.Build(url);
        Assert.Equal("1", Data.GetBigConfig().payload.game.appCacheVersion);
        var replies = new List<LoginResponse.RootObject>();
        // Sends one raw request through ClientServerManager and parses each reply into replies as
        // a LoginResponse.RootObject. Running the engine loop for half a second after each call
        // lets the callback arrive before the next request, so replies[i] matches the i-th Send.
        void Send(string uri, string method, object body, string token = null)
        {
            var request = new CSRequestHelper { Uri = uri, Method = method, Body = body };
            if (token != null) request.Headers = new Dictionary<string, string> { { "Authorization", "Bearer " + token } };
            ClientServerManager.SendServerCall(request, (string text) => replies.Add(JsonUtility.FromJson<LoginResponse.RootObject>(text)));
            EngineLoop.Run(0.5f);
        }
        // The same auth endpoint takes sign-up as POST and sign-in as PUT.
        string auth = RestApi.getAPI_welsanoUserLogin();
        Send(auth, "POST", new LoginResponse.WelsanoSignupInputParams { email = "ann@example.org", password = "secret", username = "Ann" });
        Send(auth, "PUT", new LoginResponse.WelsanoLoginInputParams { email = "ann@example.org", password = "secret" });
        Send(auth, "PUT", new LoginResponse.WelsanoLoginInputParams { email = "ann@example.org", password = "wrong" });
        // replies[1] is the successful sign-in; its token is used to log out and then to show that
        // the ended session is refused.
        string token = replies[1].payload.token;
        Send(RestApi.getAPI_deleteAuth_Logout(), "DELETE", null, token);
        // The chapter list is asked for with no token and then with the token of the session just
        // logged out; both replies must carry failback.logout.
        Send(RestApi.getAPI_GetChaptersGroupList(), "GET", null);
        Send(RestApi.getAPI_GetChaptersGroupList(), "GET", null, token);

        Assert.Equal("success", replies[0].status);
        Assert.Equal("ann@example.org", replies[0].payload.user.email);
        // Sign-up and sign-in return the same avatar id, so both replies describe one account.
        Assert.Equal(replies[0].session.avatar.id, replies[1].session.avatar.id);
        // The server's error text arrives unchanged in errors.
        Assert.Equal(new[] { "Wrong password." }, replies[2].errors);
        Assert.Equal("success", replies[3].status);
        Assert.True(replies[4].failback.logout);
        Assert.True(replies[5].failback.logout);
        World.AssertNoExceptions();
    });

    [Fact]
    public void StartLoadsTheConfigurationAndShowsTheTitle() => World.Play(static url =>
    {
        Host.Build(url);
        var game = Data.GetBigConfig().payload.game;
        Assert.Equal(game.appCacheVersion, PlayerPrefs.GetString("_payload_appCacheVersion"));
        // Configuration values are copied into static and screen fields at start: the daily energy
        // maximum, the language list, the plugin switches and the popup theme color.
        Assert.Equal(game.ux.player.energy.daily, MenuScreen.maxDaily);
        Assert.Equal(new List<string> { "en", "fr" }, LangaugeList.langaugeList.items);
        Assert.True(MenuScreen.instance.isMemoriesEnabled && MenuScreen.instance.isDressupEnabled);
        Assert.Equal(Utils.Color(Data.GetTheme().popup_dialog_text_color), PopupScreen.instance.txtTitle.color);
        // With no saved session the start ends on the title screen, signed out.
        Assert.StartsWith("TitleScreen:", Host.Show());
        Assert.False(Data.IsUserLoggedIn());
        World.AssertNoExceptions();
    });

    [Fact]
    public void ANewCacheVersionClearsTheAssetCache()
    {
        // Each Run on this World is one launch over the same data folder and server, so a file
        // written between launches is still there at the next one.
        using var world = new World();
        string cached = Path.Combine(world.DataPath, "AssetCache", "cover");
        world.Run(static url => Host.Build(url));
        // The cache file is written after the first launch, so the second launch, with an
        // unchanged version, must keep it.
        Directory.CreateDirectory(Path.GetDirectoryName(cached));
        File.WriteAllText(cached, "x");
        world.Run(static url => Host.Build(url));
        Assert.True(File.Exists(cached));
        // Changing the served cache version from 1 to 2 is what makes the third launch delete the
        // cached file.
        world.Server.Content["config"]["game"]["appCacheVersion"] = "2";
        world.Run(static url => { Host.Build(url); World.AssertNoExceptions(); });
        Assert.False(File.Exists(cached));
    }

    [Fact]
    public void AnUpdateRequiredAsksFirstForcedOrWithContinue()
    {
        using var world = new World();
        // A required version together with updateForce "true" shows the update popup at start with
        // no continue button.
        world.Server.Content["config"]["game"]["updateRequired"] = "1.1.0";
        world.Server.Content["config"]["game"]["updateForce"] = "true";
        world.Run(static url =>
        {
            Host.Build(url);
            Assert.Contains("UpdatePopup:", Host.Show());
            Assert.False(UpdatePopup.instance.continueButton.activeSelf);
            Assert.Equal("Oops", Text("ALERT_ERRORS_TITLE"));   // the server's localization, downloaded first
            // Host.Execute returns the log of that step, which holds the OpenURL line for the
            // configured storeLink; the popup stays afterwards.
            Assert.Contains("OpenURL: " + Config.GetConfigString("storeLink"), Host.Execute("click UpdatePopup.UpdateClickEvent"));
            Assert.Contains("UpdatePopup:", Host.Show());
            World.AssertNoExceptions();
        });
        // The same required version without force lets the player continue to the title screen.
        world.Server.Content["config"]["game"]["updateForce"] = "false";
        world.Run(static url =>
        {
            Host.Build(url);
            Assert.True(UpdatePopup.instance.continueButton.activeSelf);
            Do("click UpdatePopup.ContinueClickEvent");
            Assert.StartsWith("TitleScreen:", Host.Show());
            World.AssertNoExceptions();
        });
    }

    [Fact]
    public void TitlePlaysAsGuestConnectsAndPicksTheLanguage() => World.Play(static url =>
    {
        Host.Build(url);
        Do("click TitleScreen.LanguageClickEvent", "key escape");
        Assert.False(Shown(LanguageScreen.instance));
        Assert.False(EngineLoop.QuitRequested);   // the picker took Escape, then told the title it closed
        // Only this second Escape, with the title alone on screen, requests quit.
        Do("key escape");
        Assert.True(EngineLoop.QuitRequested);
        Do("click TitleScreen.ConnectClickEvent");
        Assert.True(Shown(LoginScreen.instance));
        Do("click LoginScreen.CloseClickEvent");
        // Playing as guest creates a guest session whose token is saved in PlayerPrefs, the same
        // value as Data.AuthToken.
        PlayAsGuest();
        Assert.StartsWith("ChapterScreen:", Host.Show());
        Assert.True(Data.IsGuestUser);
        Assert.Equal(Data.AuthToken, PlayerPrefs.GetString("_payload_auth_token"));
        World.AssertNoExceptions();
    });

    [Fact]
    public void SignInFromTheLoginScreen() => World.Play(static url =>
    {
        // The account exists on the server before the app starts, as if created on another device.
        SignUpElsewhere(url, "bob@example.org");
        Host.Build(url);
        // Only the email is typed, so the client's own check rejects the empty password before any
        // request.
        Do("click TitleScreen.ConnectClickEvent", "type LoginScreen.inputEmailAddress bob@example.org",
            "click LoginScreen.SignInWithWelsanoAccountClickEvent");
        Assert.Equal(Text("EMAIL_OR_PASSWORD_CANT_BE_EMPTY"), Popup);
        // Button 1 closes the popup; a three-letter password is refused locally as too short.
        Do("click PopupScreen.OnButtonClickEvent 1", "type LoginScreen.inputPassword abc", "click LoginScreen.SignInWithWelsanoAccountClickEvent");
        Assert.Equal(Text("PASSWORD_TOO_SHORT"), Popup);   // not the server's "Wrong password."
        // Four letters pass the local length check, so this time the server answers and its error
        // text is shown as it arrives.
        Do("click PopupScreen.OnButtonClickEvent 1", "type LoginScreen.inputPassword abcd", "click LoginScreen.SignInWithWelsanoAccountClickEvent");
        Assert.Equal("Wrong password.", Popup);
        // After a refused sign-in neither the loading panel nor the splash may stay up, and nobody
        // is signed in.
        Assert.False(Shown(LoadingPanel.instance) || Splash);
        Assert.False(Data.IsUserLoggedIn());
        Do("click PopupScreen.OnButtonClickEvent 1", "type LoginScreen.inputPassword secret", "click LoginScreen.SignInWithWelsanoAccountClickEvent");
        Assert.StartsWith("ChapterScreen:", Host.Show());
        Assert.Equal("bob@example.org", PlayerPrefs.GetString("_payload_email"));
        Assert.False(Data.IsGuestUser);
        Assert.Equal(20, Data.EnergyDaily);
        World.AssertNoExceptions();
    });

    [Fact]
    public void SignInFromMyAccount() => World.Play(static url =>
    {
        SignUpElsewhere(url, "cat@example.org");
        Host.Build(url);
        PlayAsGuest();
        // Signing in from My Account starts from a guest session and ends back on My Account with
        // the sign-in panel closed, not on the chapter list as from the login screen.
        OpenMyAccount();
        Do("click MyAccountScreen.AlreadyWelsanoAccountClickEvent", "type AlreadyHaveWelsanoAccount.inputEmailAddress cat@example.org",
            "type AlreadyHaveWelsanoAccount.inputPassword abc", "click AlreadyHaveWelsanoAccount.SignInWithWelsanoAccountClickEvent");
        Assert.Equal(Text("PASSWORD_TOO_SHORT"), Popup);
        Do("click PopupScreen.OnButtonClickEvent 1", "type AlreadyHaveWelsanoAccount.inputPassword secret",
            "click AlreadyHaveWelsanoAccount.SignInWithWelsanoAccountClickEvent");
        Assert.True(Shown(MyAccountScreen.instance));
        Assert.False(Shown(AlreadyHaveWelsanoAccount.instance));
        Assert.Equal("cat@example.org", Data.EmailId);
        Assert.Equal(20, Data.EnergyDaily);
        World.AssertNoExceptions();
    });

    [Fact]
    public void FacebookSignInFromTheLoginScreen() => World.Play(static url =>
    {
        Host.Build(url);
        Do("click TitleScreen.ConnectClickEvent");
        // This first Facebook attempt ends with the cancelled error in the step's log and leaves
        // the player signed out.
        Assert.Contains("HandleOnFacebookProfileError = " + ThirdParty.Facebook.FBManager.ERROR_LOGIN_CANCELLED,
            Host.Execute("click LoginScreen.LoginWithFacebookClickEvent"));
        Assert.False(Data.IsUserLoggedIn());
        Environment.SetEnvironmentVariable("FB_TEST_USER", "|nobody@example.org|Nobody");   // refused by the server
        Do("click LoginScreen.LoginWithFacebookClickEvent");
        Assert.Equal("The Facebook id is missing.", Popup);
        Assert.False(Shown(LoadingPanel.instance) || Splash);
        Do("click PopupScreen.OnButtonClickEvent 1");
        // Closing the error popup returns to the title with the login screen still open.
        Assert.Equal("TitleScreen: PLAY\nLoginScreen: Login with Facebook\n", Host.Show());
        // The variable holds id|email|name; with an id present the server accepts the profile and
        // the player is signed in as that email.
        Environment.SetEnvironmentVariable("FB_TEST_USER", "fb42|dan@example.org|Dan");
        Do("click LoginScreen.LoginWithFacebookClickEvent");
        Assert.StartsWith("ChapterScreen:", Host.Show());
        Assert.Equal("dan@example.org", Data.EmailId);
        World.AssertNoExceptions();
    });

    [Fact]
    public void FacebookSignUpFromMyAccountKeepsTheGuestsAvatar() => World.Play(static url =>
    {
        Host.Build(url);
        PlayAsGuest();
        // The guest's avatar id is kept to show that the Facebook sign-up carries it over to the
        // new account.
        int avatar = Data.GetAvatarId();
        OpenMyAccount();
        Do("click MyAccountScreen.DontHaveWelsanoClickEvent", "click SignupWelsanoAccount.SignUpWithFacebookClickEvent");   // cancelled
        // GetField returns null if the private field OnFacebookProfileLoaded is renamed, and
        // GetValue on null then throws, so such a rename fails this test with a
        // NullReferenceException rather than an assertion.
        Assert.Null(typeof(ThirdParty.Facebook.FBManager).GetField("OnFacebookProfileLoaded", System.Reflection.BindingFlags.Instance
            | System.Reflection.BindingFlags.NonPublic).GetValue(ThirdParty.Facebook.FBManager.Instance));   // no sign-up left waiting for a profile
        Environment.SetEnvironmentVariable("FB_TEST_USER", "fb7|eve@example.org|Eve");
        Do("click SignupWelsanoAccount.SignUpWithFacebookClickEvent");
        Assert.StartsWith("ChapterScreen:", Host.Show());
        Assert.False(Data.IsGuestUser);
        Assert.Equal(avatar, Data.GetAvatarId());
        World.AssertNoExceptions();
    });

    [Fact]
    public void AnotherPlayersFacebookRefusesTheSignUpAndSignsInToThatPlayer() => World.Play(static url =>
    {
        Http("PUT", url + "/auth/facebook/login", "{\"facebook_id\":\"fb9\",\"email\":\"fay@example.org\"}");
        Host.Build(url);
        PlayAsGuest();
        OpenMyAccount();
        Environment.SetEnvironmentVariable("FB_TEST_USER", "fb9|fay@example.org|Fay");
        Do("click MyAccountScreen.DontHaveWelsanoClickEvent", "click SignupWelsanoAccount.SignUpWithFacebookClickEvent");
        Assert.Equal(Text("ALERT_ERRORS_TITLE"), PopupScreen.instance.txtTitle.text);
        Assert.Equal("This Facebook account belongs to another player.", Popup);
        Do("click PopupScreen.OnButtonClickEvent 1");
        // After the refusal the sign-up panel stays open and the player is still a guest.
        Assert.True(Shown(SignupWelsanoAccount.instance) && Data.IsGuestUser);
        // Signing in, rather than signing up, with the same Facebook id then opens that other
        // player's account.
        Do("click SignupWelsanoAccount.CloseClickEvent", "click MyAccountScreen.AlreadyWelsanoAccountClickEvent",
            "click AlreadyHaveWelsanoAccount.LoginWithFacebookClickEvent");
        Assert.StartsWith("ChapterScreen:", Host.Show());
        Assert.Equal("fay@example.org", Data.EmailId);
        World.AssertNoExceptions();
    });

    [Fact]
    public void SignUpFromMyAccount() => World.Play(static url =>
    {
        SignUpElsewhere(url, "taken@example.org");
        Host.Build(url);
        PlayAsGuest();
        OpenMyAccount();
        // Name and email without a password are refused by the client before any request, as is a
        // three-letter password; only the six-letter one reaches the server.
        Do("click MyAccountScreen.DontHaveWelsanoClickEvent", "type SignupWelsanoAccount.inputNameOfCharacter Gil",
            "type SignupWelsanoAccount.inputEmailAddress taken@example.org", "click SignupWelsanoAccount.SignUpWithWelsanoAccountClickEvent");
        Assert.Equal(Text("EMAIL_OR_PASSWORD_CANT_BE_EMPTY"), Popup);
        Do("click PopupScreen.OnButtonClickEvent 1", "type SignupWelsanoAccount.inputPassword abc", "click SignupWelsanoAccount.SignUpWithWelsanoAccountClickEvent");
        Assert.Equal(Text("PASSWORD_TOO_SHORT"), Popup);
        Do("click PopupScreen.OnButtonClickEvent 1", "type SignupWelsanoAccount.inputPassword secret", "click SignupWelsanoAccount.SignUpWithWelsanoAccountClickEvent");
        Assert.Equal("This email address is already used.", Popup);
        // Only the email is retyped; the password typed before is still in its field, since an
        // empty one would be refused locally.
        Do("click PopupScreen.OnButtonClickEvent 1", "type SignupWelsanoAccount.inputEmailAddress gil@example.org", "click SignupWelsanoAccount.SignUpWithWelsanoAccountClickEvent");
        Assert.True(Shown(MyAccountScreen.instance));
        Assert.Equal("gil@example.org", Data.EmailId);
        Assert.False(Data.IsGuestUser);
        Do("click MyAccountScreen.MenuButtonClickEvent");
        Assert.Contains("MenuScreen: 20/20 | 5 |", Host.Show());   // the guest's energy, kept by the server
        World.AssertNoExceptions();
    });

    [Fact]
    public void RecoverThePassword() => World.Play(static url =>
    {
        SignUpElsewhere(url, "hal@example.org");
        Host.Build(url);
        // Sending with an empty email is refused by the client.
        Do("click TitleScreen.ConnectClickEvent", "click LoginScreen.RecoverAPasswordClickEvent", "click RecoverPasswordScreen.SendClickEvent");
        Assert.Equal(Text("EMAIL_CANT_BE_EMPTY"), Popup);
        Do("click PopupScreen.OnButtonClickEvent 1", "type RecoverPasswordScreen.inputEmailAddress hal@example.org", "click RecoverPasswordScreen.SendClickEvent");
        Assert.Equal("A link to choose a new password was sent to hal@example.org.", Popup);
        // Closing the recovery screen returns to the login screen it was opened from.
        Do("click PopupScreen.OnButtonClickEvent 1", "click RecoverPasswordScreen.CloseClickEvent");
        Assert.True(Shown(LoginScreen.instance));
        Assert.False(Shown(RecoverPasswordScreen.instance));
        World.AssertNoExceptions();
    });

    [Fact]
    public void LogOutFromSettingsAndFromTheChapterListsEscape() => World.Play(static url =>
    {
        Host.Build(url);
        PlayAsGuest();
        // The guest token is kept so the server can be asked after logout whether it still works.
        string token = Data.AuthToken;
        Do("click ChapterScreen.SettingsButtonClickEvent", "click SettingsScreen.LogoutClickEvent");
        Assert.StartsWith("TitleScreen:", Host.Show());
        Assert.False(Shown(SettingsScreen.instance));   // LogoutPlayer closed it
        // Logout removes the saved token, and the server then answers requests made with that
        // token with logout true.
        Assert.False(PlayerPrefs.HasKey("_payload_auth_token"));
        Assert.Contains("\"logout\":true", Http("GET", url + "/chapters/groups", null, token));
        PlayAsGuest();
        // Escape on the chapter list asks for confirmation in a yes/no popup; button 1 confirms
        // and logs out.
        Do("key escape");
        Assert.Equal(Text("LOGOUT_TEXT"), Popup);
        Assert.True(PopupScreen.instance.yesNoButtonRow.activeSelf);
        Do("click PopupScreen.OnButtonClickEvent 1");
        Assert.StartsWith("TitleScreen:", Host.Show());
        Assert.False(Data.IsUserLoggedIn());
        World.AssertNoExceptions();
    });

    [Fact]
    public void ARestartKeepsTheSessionUntilTheServerEndsIt()
    {
        using var world = new World();
        // The first launch only plays as guest, leaving its token saved for the next launch.
        world.Run(static url => { Host.Build(url); PlayAsGuest(); });
        world.Run(static url =>
        {
            Host.Build(url);
            // The second launch goes straight to the chapter list with the saved guest session.
            Assert.StartsWith("ChapterScreen:", Host.Show());
            Assert.True(Data.IsGuestUser);
            var data = Data;
            new GameObject("GameManager").AddComponent<GameManager>();   // a scene with its own GameManager
            EngineLoop.Run(0.5f);
            // Assert.Same checks the game data object is still the same instance after the extra
            // GameManager ran for half a second.
            Assert.Same(data, Data);
            World.AssertNoExceptions();
            Http("DELETE", url + "/auth", null, Data.AuthToken);   // signed out elsewhere
        });
        // The third launch finds its session ended, lands on the title and drops the saved token,
        // then plays as guest again so a new session is saved.
        world.Run(static url =>
        {
            Host.Build(url);
            Assert.StartsWith("TitleScreen:", Host.Show());
            Assert.False(PlayerPrefs.HasKey("_payload_auth_token"));
            PlayAsGuest();
            World.AssertNoExceptions();
        });
        // With sessionHours set to 0 the session saved in the third launch is already over when
        // the fourth starts, so it also lands on the title.
        world.Server.Content["rules"]["sessionHours"] = 0;
        world.Run(static url =>
        {
            Host.Build(url);
            Assert.StartsWith("TitleScreen:", Host.Show());
            Assert.False(PlayerPrefs.HasKey("_payload_auth_token"));
            World.AssertNoExceptions();
        });
    }

    [Fact]
    public void AServerThatStopsAnsweringOrAConfigurationWithoutTheGameOffersRetry()
    {
        using var world = new World();
        // Stopping the server before the launch makes the configuration request fail, which shows
        // the retry question.
        world.Server.Dispose();
        world.Run(static url =>
        {
            Host.Build(url);
            Assert.Equal(Text("NETWORK_PROBLEM_RETRY_ASK"), Popup);
            // A new server on the same port answers the retries, and it is disposed at the end of
            // the lambda.
            using var server = Server.GameServer.Start(new Uri(url).Port);
            // The next configuration reply succeeds but has an empty payload, which also brings
            // the retry question; the retry after that gets the full configuration and reaches the
            // title.
            server.NextConfigReply = "{\"status\":\"success\",\"payload\":{}}";
            Do("click PopupScreen.OnButtonClickEvent 1");
            Assert.Equal(Text("NETWORK_PROBLEM_RETRY_ASK"), Popup);
            Do("click PopupScreen.OnButtonClickEvent 1");
            Assert.StartsWith("TitleScreen:", Host.Show());
            World.AssertNoExceptions();
        });
    }
}
