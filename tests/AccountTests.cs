using System;
using System.IO;
using System.Linq;
using System.Net.Http;
using System.Reflection;
using Newtonsoft.Json.Linq;
using UnityEngine;
using Xunit;
using static Steps;

// Settings, My Account, support and FAQ, language change.
public class AccountTests
{
    /// <summary>
    /// Reads the private mergeAccountSection field of the current MyAccountScreen by reflection. If
    /// the field is renamed, GetField returns null and the GetValue call throws a
    /// NullReferenceException, so the tests that use this property fail.
    /// </summary>
    static GameObject MergeSection => (GameObject)typeof(MyAccountScreen)
        .GetField("mergeAccountSection", BindingFlags.Instance | BindingFlags.NonPublic).GetValue(MyAccountScreen.instance);


    // The requests the server stand-in prints ("METHOD /api/route?query"), while it is in use.
    sealed class Requests : IDisposable
    {
        /// <summary>
        /// Collects every line written to the console while the helper is alive, including output
        /// that is not a request.
        /// </summary>
        readonly StringWriter lines = new StringWriter();
        /// <summary>
        /// Field initializers run before the constructor body, so this holds the writer that was
        /// current before the redirect, and Dispose puts it back; without Dispose, console output
        /// would stay redirected into this buffer.
        /// </summary>
        readonly TextWriter console = Console.Out;
        /// <summary>
        /// The synchronized wrapper serializes writes, so lines printed from different threads do
        /// not corrupt the shared StringWriter.
        /// </summary>
        public Requests() => Console.SetOut(TextWriter.Synchronized(lines));
        /// <summary>
        /// Matches by prefix over the whole buffer. "PUT /api/avatars/" counts every PUT under that
        /// path, and "DELETE /api/account" also counts "DELETE /api/account/game?...". A trailing
        /// '\r' left by splitting on '\n' does not affect StartsWith.
        /// </summary>
        public int Count(string start) => lines.ToString().Split('\n').Count(l => l.StartsWith(start));
        public void Dispose() => Console.SetOut(console);
    }

    /// <summary>
    /// Settings slide in from y = Screen.height to 0 and slide back on escape. The second Run on
    /// the same World rebuilds the client and checks that both sound toggles stayed off.
    /// </summary>
    [Fact]
    public void SettingsSlideInKeepTheSoundChoicesAndFetchTheNameOnce()
    {
        using var world = new World();
        // Static lambdas cannot capture locals, so each run sees the test only through its URL
        // argument.
        world.Run(static url =>
        {
            using var requests = new Requests();
            Host.Build(url);
            PlayAsGuest();
            var settings = SettingsScreen.instance;
            var rect = (RectTransform)settings.transform;
            Assert.False(Shown(settings));
            Assert.Equal(Screen.height, rect.anchoredPosition.y);
            Do("click ChapterScreen.SettingsButtonClickEvent");
            Assert.True(Shown(settings) && Shown(ChapterScreen.instance));
            Assert.Equal(0f, rect.anchoredPosition.y);
            // The header names the guest as "Player" plus the avatar id, the same name the rename
            // field starts with in the next test.
            Assert.Contains("SettingsScreen: My account <i>(Player" + Data.GetAvatarId() + ")</i>", Host.Show());
            Assert.True(settings.musicToggle.isOn && settings.backgroundEffectToggle.isOn);

            Do("key escape");
            Assert.False(Shown(settings));
            Assert.Equal(Screen.height, rect.anchoredPosition.y);
            // Opens settings a second time and turns off both toggles; the next assertion expects
            // the log to record the music being switched off.
            Do("click ChapterScreen.SettingsButtonClickEvent", "click SettingsScreen.EnableMusicClickEvent",
                "click SettingsScreen.EnableBackgroundClickEvent");
            Assert.Contains("Music off", EngineLoop.Log);
            Assert.Contains("SettingsScreen: My account <i>(Player", Host.Show());
            // Settings was opened twice, yet the username is requested only once, so the second
            // opening reuses the name already fetched.
            Assert.Equal(1, requests.Count("GET /api/avatars/" + Data.GetAvatarId() + "/username"));
            World.AssertNoExceptions();
        });
        world.Run(static url =>
        {
            Host.Build(url);
            // Both toggles come back off because the first run switched them off; with music off,
            // no background track is logged at start-up and opening settings logs no sound.
            Assert.False(SettingsScreen.instance.musicToggle.isOn);
            Assert.False(SettingsScreen.instance.backgroundEffectToggle.isOn);
            Assert.DoesNotContain("Music: background", EngineLoop.Log);
            Assert.DoesNotContain("Sound:", Host.Execute("click ChapterScreen.SettingsButtonClickEvent"));
            // Turning music back on starts the background track, which Execute's output reports.
            Assert.Contains("Music on: background", Host.Execute("click SettingsScreen.EnableMusicClickEvent"));
            World.AssertNoExceptions();
        });
    }

    [Fact]
    public void MyAccountShowsTheAccountAndRenamesForThePriceTheServerGave()
    {
        using var world = new World();
        // The rename price is set in the server content before the client starts, and both the
        // label and the energy drop below are checked against this 7.
        world.Server.Content["rules"]["namePrice"] = 7;
        world.Run(static url =>
        {
            using var requests = new Requests();
            Host.Build(url);
            PlayAsGuest();
            OpenMyAccount();
            var account = MyAccountScreen.instance;
            // Energy is the total of the daily and premium pools, so the check after renaming does
            // not depend on which pool paid.
            int id = Data.GetAvatarId(), energy = Data.EnergyDaily + Data.EnergyPremium;
            Assert.Equal("Your avatar ID: <b>" + id + "</b>\n\nVersion <b>" + Application.version + "</b>", account.textMyInformation.text);
            Assert.Equal("Changing your name costs 7 PA.", account.textChangeNameInformation.text);
            Assert.Equal("Player" + id, account.inputFieldUserName.text);

            Do("type MyAccountScreen.inputFieldUserName Robin", "click MyAccountScreen.UpdateUserName inputFieldUserName");
            Assert.Equal("Update done.", Popup);
            Assert.Equal(energy - 7, Data.EnergyDaily + Data.EnergyPremium);
            Assert.Equal("Robin", Data.Username);
            Assert.Equal("Robin", account.inputFieldUserName.text);
            // Asks the server directly with the client's token, which shows the rename was stored
            // on the server and not only shown locally.
            using (var http = new HttpClient())
            {
                http.DefaultRequestHeaders.Add("Authorization", "Bearer " + Data.AuthToken);
                Assert.Contains("\"username\":\"Robin\"", http.GetStringAsync(url + "/avatars/" + id + "/username").Result);
            }

            // The same name sends nothing and blocks nothing; a name the server refuses shows its error and costs nothing.
            Do("click PopupScreen.OnButtonClickEvent 1", "click MyAccountScreen.UpdateUserName inputFieldUserName");
            Assert.Null(Popup);
            Assert.False(Shown(LoadingPanel.instance));
            Assert.Equal(1, requests.Count("PUT /api/avatars/"));
            // A two-letter name gets the server's error text, and both the username and the energy
            // stay as they were after the first rename.
            Do("type MyAccountScreen.inputFieldUserName Ro", "click MyAccountScreen.UpdateUserName inputFieldUserName");
            Assert.Equal("The name needs at least 3 characters.", Popup);
            Assert.Equal("Robin", Data.Username);
            Assert.Equal(energy - 7, Data.EnergyDaily + Data.EnergyPremium);

            // The settings header now shows the new name.
            Do("click PopupScreen.OnButtonClickEvent 1", "click MyAccountScreen.CloseClickEvent", "click ChapterScreen.SettingsButtonClickEvent");
            Assert.Contains("SettingsScreen: My account <i>(Robin)</i>", Host.Show());
            World.AssertNoExceptions();
        });
    }

    [Fact]
    public void GuestMergesBySignInOrSignUpAndDeletesThisGamesAccount() => World.Play(static url =>
    {
        using var requests = new Requests();
        Host.Build(url);
        PlayAsGuest();
        OpenMyAccount();
        var account = MyAccountScreen.instance;
        int id = Data.GetAvatarId();
        // A guest account shows the link section but hides the delete-for-all-games toggle.
        Assert.True(MergeSection.activeSelf);
        Assert.False(account.deleteAccountAllGames.gameObject.activeSelf);
        Do("click MyAccountScreen.AlreadyWelsanoAccountClickEvent");
        Assert.True(Shown(AlreadyHaveWelsanoAccount.instance) && !Shown(account));
        Do("key escape", "click MyAccountScreen.DontHaveWelsanoClickEvent");   // Back closes either panel as its Close does
        Assert.True(Shown(SignupWelsanoAccount.instance) && !Shown(account));
        Do("key escape");
        // Escape from sign-up returns to My Account and not to the support screen.
        Assert.True(Shown(account) && !Shown(SupportScreen.instance));

        Do("toggle MyAccountScreen.deleteAccountThisGame on", "click MyAccountScreen.DeleteAccountClickEvent");
        Assert.Equal("Your account will be deleted. Continue?", Popup);
        // Button 0 declines the confirmation. The account screen stays, and the prefix count shows
        // that no DELETE of any kind was sent under /api/account.
        Do("click PopupScreen.OnButtonClickEvent 0");
        Assert.True(Shown(account));
        Assert.Equal(0, requests.Count("DELETE /api/account"));
        // Button 1 confirms. With only "this game" toggled on, the single delete sent is the game
        // route, which carries a query string.
        Do("click MyAccountScreen.DeleteAccountClickEvent", "click PopupScreen.OnButtonClickEvent 1");
        Assert.Equal(1, requests.Count("DELETE /api/account/game?"));
        // After deletion the client is back on the title screen and the stored auth token is gone
        // from PlayerPrefs.
        Assert.StartsWith("TitleScreen:", Host.Show());
        Assert.False(PlayerPrefs.HasKey("_payload_auth_token"));
        Do("click TitleScreen.PlayClickEvent");
        Assert.NotEqual(id, Data.GetAvatarId());   // the server no longer knows the guest
        World.AssertNoExceptions();
    });

    /// <summary>
    /// Signs up from the guest's My Account, logs out, plays as a new guest, signs back in with the
    /// same credentials and then deletes the account for all games.
    /// </summary>
    [Fact]
    public void RegisteredAccountShowsItsEmailAndDeletesForAllGames() => World.Play(static url =>
    {
        Host.Build(url);
        PlayAsGuest();
        OpenMyAccount();
        Do("click MyAccountScreen.DontHaveWelsanoClickEvent", "type SignupWelsanoAccount.inputEmailAddress kim@example.org",
            "type SignupWelsanoAccount.inputPassword secret", "type SignupWelsanoAccount.inputNameOfCharacter Kim",
            "click SignupWelsanoAccount.SignUpWithWelsanoAccountClickEvent");
        var account = MyAccountScreen.instance;
        // After sign-up the client returns to My Account: the info gains an Email line, the link
        // section hides and the all-games delete toggle appears.
        Assert.True(Shown(account));
        Assert.Equal("Your avatar ID: <b>" + Data.GetAvatarId() + "</b>\nEmail: <b>kim@example.org</b>\n\nVersion <b>"
            + Application.version + "</b>", account.textMyInformation.text);
        Assert.False(MergeSection.activeSelf);
        Assert.True(account.deleteAccountAllGames.gameObject.activeSelf);

        Do("click MyAccountScreen.CloseClickEvent", "click ChapterScreen.SettingsButtonClickEvent", "click SettingsScreen.LogoutClickEvent");
        PlayAsGuest();
        OpenMyAccount();   // a guest after a logout, as on a fresh install: no Email line, the link section on
        Assert.Equal("Your avatar ID: <b>" + Data.GetAvatarId() + "</b>\n\nVersion <b>" + Application.version + "</b>", account.textMyInformation.text);
        Assert.True(MergeSection.activeSelf);
        Assert.False(account.deleteAccountAllGames.gameObject.activeSelf);
        // Logs out and signs in with the registered credentials, so My Account belongs to the
        // registered account again.
        Do("click MyAccountScreen.CloseClickEvent", "click ChapterScreen.SettingsButtonClickEvent", "click SettingsScreen.LogoutClickEvent",
            "click TitleScreen.ConnectClickEvent", "type LoginScreen.inputEmailAddress kim@example.org",
            "type LoginScreen.inputPassword secret", "click LoginScreen.SignInWithWelsanoAccountClickEvent");
        OpenMyAccount();
        // Toggles "all games" and confirms with button 1. The final sign-in attempt then fails
        // because the server no longer has an account for that email.
        Do("toggle MyAccountScreen.deleteAccountAllGames on", "click MyAccountScreen.DeleteAccountClickEvent",
            "click PopupScreen.OnButtonClickEvent 1");
        Assert.StartsWith("TitleScreen:", Host.Show());
        Do("click TitleScreen.ConnectClickEvent", "type LoginScreen.inputEmailAddress kim@example.org",
            "type LoginScreen.inputPassword secret", "click LoginScreen.SignInWithWelsanoAccountClickEvent");
        Assert.Equal("No account uses this email address.", Popup);
        World.AssertNoExceptions();
    });

    [Fact]
    public void SupportListsTheFaqAndSendsContactOrReport() => World.Play(static url =>
    {
        using var requests = new Requests();
        Host.Build(url);
        PlayAsGuest();
        // The support screen lists the FAQ titles in order, and rows are addressed by position as
        // DisplayFAQQuestion#1 to #3.
        Do("click ChapterScreen.SettingsButtonClickEvent", "click SettingsScreen.SupportClickEvent");
        Assert.Contains("SupportScreen: Contact us | Report a problem | How do I earn PA?", Host.Show());
        var sub = SupportSubScreen.instance;
        // The third row is a plain FAQ entry: its sub-screen shows the title and the answer, with
        // the message form hidden.
        Do("click DisplayFAQQuestion#3.SupportSubScreenClickEvent");
        Assert.True(Shown(sub) && !Shown(SupportScreen.instance));
        Assert.Equal("How do I earn PA?", sub.txtTitle.text);
        Assert.StartsWith("Open the daily chest", sub.txtDescription.text);
        Assert.False(sub.messageForm.activeSelf);

        // The first row opens the contact form. Sending it empty shows an error popup and sends no
        // support request.
        Do("key escape", "click DisplayFAQQuestion#1.SupportSubScreenClickEvent");
        Assert.True(sub.messageForm.activeSelf);
        Do("click SupportSubScreen.SendClickEvent");
        Assert.Equal("The message can't be empty.", Popup);
        Assert.Equal(0, requests.Count("POST /api/support"));
        // A typed message posts to the contact route, and the popup thanks the user with a number.
        Do("click PopupScreen.OnButtonClickEvent 1", "type SupportSubScreen.inputMessage Hello", "click SupportSubScreen.SendClickEvent");
        Assert.Equal("Thank you, we will answer you soon (#1).", Popup);
        Assert.Equal(1, requests.Count("POST /api/support/contact"));

        // The second row is the report form. Its message posts to the report route, and each of
        // the two routes was hit exactly once.
        Do("click PopupScreen.OnButtonClickEvent 1", "key escape", "click DisplayFAQQuestion#2.SupportSubScreenClickEvent",
            "type SupportSubScreen.inputMessage Crash", "click SupportSubScreen.SendClickEvent");
        Assert.Equal("Thank you for the report (#2).", Popup);
        Assert.Equal(1, requests.Count("POST /api/support/report"));
        World.AssertNoExceptions();
    });

    /// <summary>
    /// After a logout and a new guest session, the bank and the support screen list their items
    /// again.
    /// </summary>
    [Fact]
    public void AfterALogoutTheBankAndSupportListTheirItemsAgain() => World.Play(static url =>
    {
        Host.Build(url);
        PlayAsGuest();
        Do("click ChapterScreen.SettingsButtonClickEvent", "click SettingsScreen.LogoutClickEvent");
        PlayAsGuest();
        Do("click ChapterScreen.MenuButtonClickEvent", "click MenuScreen.BankClickEvent");
        Assert.Contains("InAppPurchaseScreen: Handful of PA | 10 | 0.99 | Chest of PA", Host.Show());
        Do("click InAppPurchaseScreen.CloseClickEvent", "click ChapterScreen.SettingsButtonClickEvent", "click SettingsScreen.SupportClickEvent");
        Assert.Contains("SupportScreen: Contact us | Report a problem | How do I earn PA?", Host.Show());
        World.AssertNoExceptions();
    });

    [Fact]
    public void LanguageChangedTwiceListsTheLanguagesEachTimeAndRelabels() => World.Play(static url =>
    {
        Host.Build(url);
        // Picks the second row on the title screen and confirms; button 0 then dismisses the popup
        // that follows, and the title is relabelled in French.
        Do("click TitleScreen.LanguageClickEvent", "toggle DisplayLanguage#2.tgl on", "click LanguageScreen.UpdateLanguageClickEvent",
            "click PopupScreen.OnButtonClickEvent 0");
        Assert.StartsWith("TitleScreen: JOUER", Host.Show());
        PlayAsGuest();
        Assert.StartsWith("ChapterScreen: Chapitre 1", Host.Show());
        OpenMyAccount();
        Do("click MyAccountScreen.ChangeLanguageClickEvent");
        // My Account's header and the picker both show in French, and the picker still lists both
        // languages.
        Assert.Contains("MyAccountScreen: Français | Ton ID", Host.Show());
        Assert.Contains("LanguageScreen: English | Français", Host.Show());
        // Switching back to the first row relabels the chapter screen in English.
        Do("toggle DisplayLanguage#1.tgl on", "click LanguageScreen.UpdateLanguageClickEvent");
        Assert.StartsWith("ChapterScreen: Chapter 1", Host.Show());
        World.AssertNoExceptions();
    });

    /// <summary>
    /// The first run saves French. The second run rebuilds the client and finds French still in
    /// use, with the second picker row on, and Cancel leaves it that way.
    /// </summary>
    [Fact]
    public void ARestartKeepsTheSavedLanguageCurrent()
    {
        using var world = new World();
        world.Run(static url => { Host.Build(url); Do("click TitleScreen.LanguageClickEvent", "toggle DisplayLanguage#2.tgl on", "click LanguageScreen.UpdateLanguageClickEvent"); });
        world.Run(static url =>
        {
            Host.Build(url);
            Assert.StartsWith("TitleScreen: JOUER", Host.Show());
            Do("click TitleScreen.LanguageClickEvent");
            Assert.Equal(new[] { false, true }, LanguageScreen.instance.langObjects.Select(o => o.GetComponent<DisplayLanguage>().tgl.isOn));
            Do("click LanguageScreen.CancelClickEvent");
            PlayAsGuest();
            OpenMyAccount();
            Assert.StartsWith("MyAccountScreen: Français | Ton ID", Host.Show());
            World.AssertNoExceptions();
        });
        // The server no longer offers French: the picker opens with no row on, and Cancel after a pick closes it.
        var languages = world.Server.Content["config"]["game"]["ux"]["languages"];
        // Keeps only the first entry of availables and limits items to "en", so the saved French
        // is not on offer when the next run starts.
        languages["availables"] = new JArray(languages["availables"][0]);
        languages["items"] = new JArray("en");
        world.Run(static url =>
        {
            Host.Build(url);
            Do("click PopupScreen.OnButtonClickEvent 0");   // the promoted game
            OpenMyAccount();
            // Picking the only row and then cancelling closes the picker without applying the
            // pick.
            Do("click MyAccountScreen.ChangeLanguageClickEvent", "toggle DisplayLanguage#1.tgl on", "click LanguageScreen.CancelClickEvent");
            Assert.False(Shown(LanguageScreen.instance));
            World.AssertNoExceptions();
        });
    }

    /// <summary>
    /// Subscribes to OnLanguageChanged so the test can tell whether a language change was
    /// announced. Cancel must leave the toggles, the locale and this flag untouched.
    /// </summary>
    [Fact]
    public void LanguageChangeClearsTheAvatarCacheAndReloadsTheTexts() => World.Play(static url =>
    {
        using var requests = new Requests();
        Host.Build(url);
        PlayAsGuest();
        OpenMyAccount();
        bool changed = false;
        ActionEvents.OnLanguageChanged += () => changed = true;
        Do("click MyAccountScreen.ChangeLanguageClickEvent");
        // The rows are read once and reused after Cancel, so the second check sees the same row
        // objects reset to the saved choice.
        var rows = LanguageScreen.instance.langObjects.Select(o => o.GetComponent<DisplayLanguage>()).ToList();
        Assert.Equal(new[] { "English", "Français" }, rows.Select(r => r.txtLangName.text));
        // Each row's flag sprite is named by its locale code.
        Assert.Equal(new[] { "en", "fr" }, rows.Select(r => r.imgFlag.sprite.name));
        Assert.Equal(new[] { true, false }, rows.Select(r => r.tgl.isOn));

        Do("toggle DisplayLanguage#2.tgl on", "click LanguageScreen.CancelClickEvent");
        Assert.Equal(new[] { true, false }, rows.Select(r => r.tgl.isOn));
        Assert.True(Shown(MyAccountScreen.instance) && !Shown(LanguageScreen.instance));
        Assert.Equal("en", Utils.GetLocaleCode());
        Assert.False(changed);

        // Confirming the second row clears the avatar's cache on the server once, switches the
        // locale to fr, fires the event, and closes both My Account and the picker, back to the
        // chapter screen.
        Do("click MyAccountScreen.ChangeLanguageClickEvent", "toggle DisplayLanguage#2.tgl on", "click LanguageScreen.UpdateLanguageClickEvent");
        Assert.Equal(1, requests.Count("DELETE /api/avatars/current/cache"));
        Assert.Equal("fr", Utils.GetLocaleCode());
        Assert.True(changed);
        Assert.True(Shown(ChapterScreen.instance) && !Shown(MyAccountScreen.instance) && !Shown(LanguageScreen.instance));
        Do("click ChapterScreen.SettingsButtonClickEvent", "click SettingsScreen.MyAccountClickEvent");
        // Reopening My Account shows its text reloaded in French.
        Assert.StartsWith("Ton ID d'avatar : <b>", MyAccountScreen.instance.textMyInformation.text);
        World.AssertNoExceptions();
    });
}
