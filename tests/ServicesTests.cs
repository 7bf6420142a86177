/*
 * Drives the built game through Host commands and the mediation singleton to check ad limits, ad
 * order and reporting, analytics and notification calls, the daily rate-us prompt, localisation,
 * theming and pooled chapter tiles. Each body is static and runs inside a World, so statics start
 * fresh on every run. Tests that run one World several times keep its server content and
 * PlayerPrefs, which is how restarts are checked. Saved reads the per-day ad counts, and Themed
 * builds a themed object by reflection.
 */
using System;
using System.Linq;
using System.Reflection;
using Newtonsoft.Json.Linq;
using StandIns;
using ThirdParty.Mediation;
using UnityEngine;
using UnityEngine.UI;
using Xunit;

public class ServicesTests
{
    /// <summary>
    /// The order matters because Saved expands a format in this order, so "0 3 4 5 5 5" reads admob
    /// 0, facebook 3, unityads 4, then chartboost, vungle and applovin at 5.
    /// </summary>
    static readonly string[] Networks = { "admob", "facebook", "unityads", "chartboost", "vungle", "applovin" };
    /// <summary>
    /// Ad counts are stored as a date, a "$" and the count, and only today's prefix is stripped, so
    /// a value dated another day keeps its date and fails the comparison.
    /// </summary>
    static string Today => DateTime.Now.ToShortDateString();

    // Plays as a guest up to the chapter list and declines the rate-us question; returns the log.
    static string PlayAsGuest()
    {
        string log = Host.Execute("click TitleScreen.PlayClickEvent");
        return log + Host.Execute("click PopupScreen.OnButtonClickEvent 0");
    }

    // Pauses the app as the host would, then reads today's saved limit of each key ("admob_video"), or of each network for a format ("video").
    static string Saved(params string[] keys)
    {
        // Sent first so that whatever the game does on pause has run before PlayerPrefs are read.
        MediationManager.Instance.gameObject.SendMessage("OnApplicationPause", true);
        // A single key with no underscore names a format and expands to one key per network, so
        // "video" reads admob_video, facebook_video and so on; any other keys are read as given.
        if (keys.Length == 1 && !keys[0].Contains('_')) keys = Networks.Select(n => n + "_" + keys[0]).ToArray();
        // Counts come back space-separated in key order, so a value of today's date plus "$2"
        // becomes "2".
        return string.Join(" ", keys.Select(k => PlayerPrefs.GetString(k).Replace(Today + "$", "")));
    }

    // A scene object tinted with the gameplay icon colour, with its alpha replaced when one is given.
    static T Themed<T>(ComponentType type, float alpha = -1) where T : Component
    {
        var g = new GameObject(typeof(T).Name);
        var c = g.AddComponent<T>();
        var ui = g.AddComponent<CustomizeUI>();
        // The private fields are set by reflection. hasAlpha is true only for alpha >= 0, so the
        // default -1 keeps the theme colour's own alpha, while 0.5 replaces it.
        foreach (var (f, v) in new (string, object)[] { ("cssClass", UICssClass.gameplay_icon_color), ("componentType", type), ("hasAlpha", alpha >= 0), ("alpha", alpha) })
            typeof(CustomizeUI).GetField(f, BindingFlags.Instance | BindingFlags.NonPublic).SetValue(ui, v);
        return c;
    }

    [Fact]
    public void TheProgramStartsTheAdsWithItsConfigurationReportsEachAdShownToTheServerAndKeepsTheDailyLimitsAcrossARestart()
    {
        using var world = new World();
        // The served config caps interstitials at 3 per network a day.
        world.Server.Content["mediation"]["limits"]["interstitial"] = 3;
        world.Run(static url =>
        {
            Host.Build(url);
            PlayAsGuest();
            Host.Execute("click ChapterScreen.MenuButtonClickEvent");
            Host.Execute("click MenuScreen.BankClickEvent");
            Host.Execute("click InAppPurchaseScreen.CloseClickEvent");   // an interstitial on leaving the bank
            // The saved value counts what is left rather than what was spent, so one interstitial
            // gives 3 - 1 = 2.
            Assert.Equal("2", Saved("admob_interstitial"));
            World.AssertNoExceptions();
        });
        Assert.Equal("{\"userId\":\"0\",\"location\":\"In-Game Leaving Bank\",\"adType\":\"Interstitial\",\"adMediator\":\"admob\"}",
            world.Server.AdEvents.Single().ToString(Newtonsoft.Json.Formatting.None));
        // The second run is a restart: statics start fresh but PlayerPrefs persist. Admob
        // therefore stays at 2, while the unused facebook shows the full 3.
        world.Run(static url =>
        {
            Host.Build(url);
            Assert.Equal("2 3", Saved("admob_interstitial", "facebook_interstitial"));
            World.AssertNoExceptions();
        });
    }

    [Fact]
    public void InterstitialsGoToTheFirstNetworkWithLimitLeftAndAnAdReadyElseToTheFailback()
    {
        using var world = new World();
        world.Run(static url =>
        {
            // Admob is dated today with nothing left, so it is skipped.
            PlayerPrefs.SetString("admob_interstitial", Today + "$0");
            // Facebook's zero is dated yesterday, so it counts as a fresh day with the full limit.
            PlayerPrefs.SetString("facebook_interstitial", DateTime.Now.AddDays(-1).ToShortDateString() + "$0");
            Host.Build(url);
            var ads = MediationManager.Instance;
            Assert.True(ads.ShowInterstitial("0", "test"));   // facebook: admob has no limit left today, yesterday's count is dropped
            Assert.True(ads.ShowInterstitial("0", "test"));   // unityads: facebook's next ad is still loading
            // One engine frame lets facebook's next ad finish loading.
            EngineLoop.Frame();
            Assert.True(ads.ShowInterstitial("0", "test"));   // facebook again, reloaded
            // Untouched networks sit at 5, facebook showed two (5 - 2 = 3) and unityads showed one
            // (5 - 1 = 4).
            Assert.Equal("0 3 4 5 5 5", Saved("interstitial"));
            World.AssertNoExceptions();
        });
        world.Run(static url =>
        {
            foreach (var n in Networks) PlayerPrefs.SetString(n + "_interstitial", Today + "$0");
            Host.Build(url);
            Assert.True(MediationManager.Instance.ShowInterstitial("0", "test"));   // the failback, spending nothing
            Assert.Equal("0 0 0 0 0 0", Saved("interstitial"));
            // Without fill even the failback has nothing to show, so the call reports false.
            AdStandIn.Fill = false;
            Assert.False(MediationManager.Instance.ShowInterstitial("0", "test"));
            World.AssertNoExceptions();
        });
    }

    [Fact]
    public void RewardedVideosPassDownTheOrderAndReportThroughEachNetworksOwnCallbacksAndAVideoClosedEarlyGrantsNothing() => World.Play(static url =>
    {
        // Each network has two views left, and its two videos here use both, as the final row of
        // zeros checks.
        foreach (var n in Networks) PlayerPrefs.SetString(n + "_video", Today + "$2");
        Host.Build(url);
        var ads = MediationManager.Instance;
        string events = "";   // W watched, C closed, | a video's end
        ads.OnRewardedVideoWatchedCompletely += () => events += "W";
        ads.OnRewardedVideoClosed += () => events += "C";
        // Seven names, each shown twice (first watched to the end, then closed early), give the
        // fourteen segments of the event string.
        foreach (var n in new[] { "unityads", "admob", "facebook", "chartboost", "vungle", "applovin", "failback" })
            foreach (bool toEnd in new[] { true, false })
            {
                AdStandIn.WatchToEnd = toEnd;
                Assert.True(ads.ShowRewardedVideo("0", n));
                // Half a second of engine time lets the video end and its callbacks fire before
                // the separator is appended.
                EngineLoop.Run(0.5f);
                events += "|";
            }
        // Each network's video watched, then closed early (Chartboost tells nothing of a close); then AdMob as the failback.
        Assert.Equal("W|C|WC|C|WC|C|W||W|C|WC|C|WC|C|", events);
        Assert.Equal("0 0 0 0 0 0", Saved("video"));
        World.AssertNoExceptions();
    });

    [Fact]
    public void NativeAdsAndBannersWalkTheOrderOnFailureAndTheSessionFlagsTurnAdsOff() => World.Play(static url =>
    {
        Host.Build(url);
        PlayAsGuest();
        var ads = MediationManager.Instance;
        // With no fill, the banner and native requests made from here fail.
        AdStandIn.Fill = false;
        ads.ShowBanner();
        Host.Execute("click ChapterScreen.MenuButtonClickEvent");
        Host.Execute("click MenuScreen.FreeApClickEvent");
        AdStandIn.Fill = true;
        Host.Execute("wait 1");
        Assert.Contains("AdMob native ad | A stand-in ad.", Host.Show());
        Assert.Equal("19", Saved("facebook_banner"));
        // Closing the screen reports a content view whose description names the screen.
        Assert.Contains("fb_description=At Free PA Screen", Host.Execute("click FreeApScreen.CloseClickEvent"));

        ads.HideBanner();
        GameManager.Instance.UpdateSessionAdsData(new poco.Ads());   // a reply turning every ad off
        // The counts read before ShowBanner must match those after it, so no banner was shown once
        // ads were off.
        string banners = Saved("banner");
        ads.ShowBanner();
        Assert.Equal(banners, Saved("banner"));
        Host.Execute("click ChapterScreen.MenuButtonClickEvent");
        Host.Execute("click MenuScreen.FreeApClickEvent");
        Assert.DoesNotContain("native ad", Host.Show());
        Assert.DoesNotContain("At Free PA Screen", Host.Execute("click FreeApScreen.CloseClickEvent"));
        World.AssertNoExceptions();
    });

    [Fact]
    public void AnalyticsStartWithTheAdjustTokenAndReportContentAndPurchases() => World.Play(static url =>
    {
        Host.Build(url);
        Assert.Contains("Adjust start program-adjust-app Production", EngineLoop.Log);
        Assert.Contains("FB ActivateApp", EngineLoop.Log);   // the SDK refuses app events before its start
        PlayAsGuest();
        Host.Execute("click ChapterScreen.MenuButtonClickEvent");
        Assert.Contains("FB LogAppEvent fb_mobile_content_view 1 {fb_content_type=bank, fb_description=}", Host.Execute("click MenuScreen.BankClickEvent"));
        UnityEngine.Purchasing.StandInBilling.PayNextPurchase();
        string log = Host.Execute("click InAppPurchaseScreen.InAppBestProductClickEvent");
        Assert.Contains("FB LogPurchase 4.99 USD {packagename=com.program.pa.medium}", log);
        Assert.Contains("Adjust trackEvent program-purchase revenue 4.99 USD", log);
        World.AssertNoExceptions();
    });

    [Fact]
    public void NotificationsAreTaggedWithTheUsernameAndTheCurrentChapter() => World.Play(static url =>
    {
        Host.Build(url);
        // The username tag may come from either click, hence the joined log that PlayAsGuest
        // returns.
        Assert.Contains("OneSignal SendTag username=Player1001", PlayAsGuest());
        Assert.Contains("OneSignal SendTag current_chapter_id=1", Host.Execute("click ChapterScreen.PlayButtonClickEvent"));
        World.AssertNoExceptions();
    });

    [Fact]
    public void RateUsAsksOnceADayWhenTheChapterListShowsAndOpensTheStoreOnYes()
    {
        using var world = new World();
        world.Run(static url =>
        {
            Host.Build(url);
            // Only Play is clicked, not PlayAsGuest, so the rate-us popup stays up to be answered.
            Host.Execute("click TitleScreen.PlayClickEvent");
            Assert.Contains("Popup: Rate us | Do you like the game? Rate it in the store! | buttons: [Yes] [No]", Host.Show());
            // Button 1 is Yes and opens the store page.
            Assert.Contains("OpenURL: https://play.google.com/store/apps/details?id=com.program.game", Host.Execute("click PopupScreen.OnButtonClickEvent 1"));
            // A trip into the bank and out, which shows an interstitial, must land back on the
            // chapter list with no second prompt the same day.
            Host.Execute("click ChapterScreen.MenuButtonClickEvent");
            Host.Execute("click MenuScreen.BankClickEvent");
            Host.Execute("click InAppPurchaseScreen.CloseClickEvent");
            Assert.StartsWith("ChapterScreen:", Host.Show());
            Assert.DoesNotContain("Popup", Host.Show());
            World.AssertNoExceptions();
        });
        world.Run(static url =>
        {
            Host.Build(url);
            Assert.DoesNotContain("Rate us", Host.Show());
        });
        world.Run(static url =>
        {
            // The rate-us day is stored as yyyy-MM-dd, unlike the short date of the ad counts;
            // setting it to yesterday makes the next start ask again.
            PlayerPrefs.SetString("_rate_us_day", DateTime.Now.AddDays(-1).ToString("yyyy-MM-dd"));
            Host.Build(url);
            Assert.Contains("Popup: Rate us", Host.Show());   // not replaced by the cross-promo interstitial
        });
    }

    [Fact]
    public void TheStartLocalisesTextsFromTheDownloadedDictionaryAndAppliesTheTheme()
    {
        using var world = new World();
        // These edits to the served English dictionary change PLAY and RATE_US_TITLE and remove
        // RATE_US_TEXT, so the popup shows the bare key.
        var en = (JObject)world.Server.Content["localization"]["en"];
        en["PLAY"] = "Start";
        en["RATE_US_TITLE"] = "Rate the game";
        en.Remove("RATE_US_TEXT");
        // A required version of "2.0" holds the start at the update popup, which leaves room to
        // add the objects below before texts and theme are applied.
        world.Server.Content["config"]["game"]["updateRequired"] = "2.0";
        world.Server.Content["config"]["ui"]["theme"]["popup_dialog_background_color"] = "#123456";
        world.Run(static url =>
        {
            Host.Build(url);   // the update popup waits, the game data not loaded yet
            var raw = Themed<RawImage>(ComponentType.RawImage, 0.5f);
            var sprite = Themed<SpriteRenderer>(ComponentType.SpriteRenderer);
            var label = new GameObject("Label");
            // Keys between $$ pairs are replaced and the leading !! is dropped, giving "Yes /
            // Cancel".
            label.AddComponent<Text>().text = "!!$$YES$$ / $$CANCEL$$";
            label.transform.SetParent(TitleScreen.instance.transform, false);
            label.AddComponent<LocalizedLabel>();
            Host.Execute("click UpdatePopup.ContinueClickEvent");
            Assert.StartsWith("TitleScreen: START | Yes / Cancel", Host.Show());
            // The sprite takes the icon colour unchanged, and the raw image takes the same colour
            // with alpha 0.5.
            var icon = Utils.Color("#FFD166");
            Assert.Equal(icon, sprite.color);
            icon.a = 0.5f;
            Assert.Equal(icon, raw.color);
            Host.Execute("click TitleScreen.PlayClickEvent");
            Assert.Contains("Popup: Rate the game | RATE_US_TEXT |", Host.Show());
            // Single fails unless exactly one CustomizeUI, inactive ones included, sits under the
            // loading panel.
            Assert.Equal(Utils.Color("#123456"), LoadingPanel.instance.GetComponentsInChildren<CustomizeUI>(true).Single().GetComponent<Image>().color);
            World.AssertNoExceptions();
        });
    }

    [Fact]
    public void TheInfoPanelShowsErrorsInDevModeOnlyAndTheChapterListReusesItsPooledTiles() => World.Play(static url =>
    {
        Host.Build(url);
        PlayAsGuest();
        var tiles = ChapterScreen.instance.GetComponentsInChildren<DisplayChapter>();
        int pooled = Spawner.spawner.activeCachedObjects.Count;
        Host.Execute("click ChapterScreen.MenuButtonClickEvent");
        Host.Execute("click MenuScreen.BankClickEvent");
        Host.Execute("click InAppPurchaseScreen.InAppBestProductClickEvent");   // the billing stand-in answers unpaid
        Assert.DoesNotContain("InfoPanel", Host.Show());
        Host.Execute("click PopupScreen.OnButtonClickEvent 1");
        // Dev mode is switched on by rewriting the config text, and the replacement matches only
        // the exact spacing "devMode": false.
        GameManager.Instance.configJSON = new TextAsset(GameManager.Instance.configJSON.text.Replace("\"devMode\": false", "\"devMode\": true"));
        Host.Execute("click InAppPurchaseScreen.InAppBestProductClickEvent");
        Assert.Contains("InfoPanel: ", Host.Show());
        Host.Execute("click PopupScreen.OnButtonClickEvent 1");
        Host.Execute("click InAppPurchaseScreen.CloseClickEvent");

        Host.Execute("key escape");   // log out, then play again: the list is built anew
        Host.Execute("click PopupScreen.OnButtonClickEvent 1");
        Host.Execute("click TitleScreen.PlayClickEvent");
        var again = ChapterScreen.instance.GetComponentsInChildren<DisplayChapter>();
        // The list shows three tiles, each one from before, so it reused its instances.
        Assert.True(again.Length == 3 && again.All(tiles.Contains));
        Assert.Equal(pooled, Spawner.spawner.activeCachedObjects.Count);
        World.AssertNoExceptions();
    });
}
