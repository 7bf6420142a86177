/*
 * Covers the menu, the bank of in-app purchases and the Free PA screen against the local game
 * server, driving the app through Host.Execute and checking Host.Show, screen fields, the engine
 * log and the game data. StandInBilling sets the store prices, and its PayNextPurchase decides
 * whether the next purchase is paid; without it a purchase fails with PaymentDeclined. IAP.txt in
 * the persistent data folder holds receipts still waiting for the server, and the tests with two
 * World.Run launches check that the next start resends or rejects them. StandIns.AdStandIn.Fill
 * switches video availability, and served rules such as dailyHours shorten the chest timers.
 */
using System.IO;
using System.Linq;
using UnityEngine;
using UnityEngine.Purchasing;
using Xunit;
using static Steps;

/// <summary>Menu, energy, bank and purchases, free PA rewards.</summary>
public class BankTests
{

    /// <summary>
    /// Opens the chapter screen's menu, then clicks the named MenuScreen button. The step logs are
    /// dropped, so a test that needs them reads EngineLoop.Log instead.
    /// </summary>
    static void Open(string menuButton)
    {
        Host.Execute("click ChapterScreen.MenuButtonClickEvent");
        Host.Execute("click MenuScreen." + menuButton);
    }

    /// <summary>
    /// File.ReadAllText throws if IAP.txt does not exist, so a test that expects no file checks
    /// File.Exists instead; an empty string means the file exists with no receipt waiting.
    /// </summary>
    static string Pending => File.ReadAllText(Path.Combine(Application.persistentDataPath, "IAP.txt"));

    /// <summary>
    /// Each product row as its name and shown price, in hierarchy order; the best product sits in
    /// the screen's own fields and is not among them.
    /// </summary>
    static string[] Rows => InAppPurchaseScreen.instance.bankDataParent.GetComponentsInChildren<DisplayInApp>()
        .Select(d => d.txtName.text + " " + d.txtPurchaseAmount.text).ToArray();

    // A text of the Free PA screen, shown or not, by its field name.
    static string Text(string field) => FreeApScreen.instance.GetComponentsInChildren<UnityEngine.UI.Text>(true).First(t => t.name == field).text;

    [Fact]
    public void MenuShowsEnergyOpensItsLinksAndClosesOnEscape() => World.Play(static url =>
    {
        StartAsGuest(url);
        Host.Execute("click ChapterScreen.MenuButtonClickEvent");
        var menu = MenuScreen.instance;
        Assert.Contains("MenuScreen: 20/20 | 5", Host.Show());
        // Full daily energy fills its bar (20 of 20 gives 1), while 5 premium PA give a premium
        // fill of 5/3000.
        Assert.Equal((1f, 5f / 3000), (menu.imgEnergyFillBar.fillAmount, menu.imgEnergyPremiumFillBar.fillAmount));
        Assert.True(menu.memoriesPanel.activeSelf && menu.dressupPanel.activeSelf);
        // Our games opens its link from the menu click itself, so the OpenURL line is in that
        // step's log.
        Assert.Contains("OpenURL: https://play.google.com/store/apps/dev?id=DEVELOPER_ID", Host.Execute("click MenuScreen.OurGamesClickEvent"));
        Open("ActuLinkClickEvent");
        // The news link is opened through Open, which drops the step log, so its OpenURL line is
        // looked for in EngineLoop.Log.
        Assert.Contains("OpenURL: https://news.program.example/", EngineLoop.Log);
        Open("MemoriesClickEvent");
        Assert.StartsWith("PicturePageScreen:", Host.Show());
        Host.Execute("click PicturePageScreen.CloseClickEvent");
        Open("DressUpClickEvent");
        Assert.StartsWith("DressUpScreen:", Host.Show());
        Host.Execute("click DressUpScreen.CloseClickEvent");
        Host.Execute("click ChapterScreen.MenuButtonClickEvent");
        Assert.Contains("MenuScreen:", Host.Show());
        // Escape closes the reopened menu.
        Host.Execute("key escape");
        Assert.DoesNotContain("MenuScreen", Host.Show());
        World.AssertNoExceptions();
    });

    [Fact]
    public void MenuHidesMemoriesAndDressUpWhenTheConfigurationTurnsThemOff()
    {
        using var world = new World();
        var plugins = world.Server.Content["config"]["game"]["ux"]["plugins"];
        // Turning off the collect and dressing plugins in the served configuration hides both
        // panels in the menu.
        plugins["collect"]["enable"] = plugins["dressing"]["enable"] = false;
        world.Run(static url =>
        {
            StartAsGuest(url);
            Host.Execute("click ChapterScreen.MenuButtonClickEvent");
            Assert.False(MenuScreen.instance.memoriesPanel.activeSelf || MenuScreen.instance.dressupPanel.activeSelf);
            World.AssertNoExceptions();
        });
    }

    [Fact]
    public void BankShowsTheBestProductOnTopAndAnUnpaidPurchaseFails() => World.Play(static url =>
    {
        StartAsGuest(url);
        Open("BankClickEvent");
        var bank = InAppPurchaseScreen.instance;
        // The medium product fills the top fields with its 50 PA and a +10 banner; the other two
        // products form the rows.
        Assert.Equal(("Bag of PA", "50", "4.99", "+10"), (bank.txtName.text, bank.txtAmount.text, bank.txtPurchaseAmount.text, bank.txtBanner.text));
        Assert.Equal(new[] { "Handful of PA 0.99", "Chest of PA 9.99" }, Rows);
        // Without PayNextPurchase the purchase is declined, though the init analytics event still
        // names the product.
        Assert.Contains("fb_content_type=iap_init, fb_description=com.program.pa.medium", Host.Execute("click InAppPurchaseScreen.InAppBestProductClickEvent"));
        Assert.Contains("Popup: Error | Purchase Failed PaymentDeclined", Host.Show());
        Host.Execute("click PopupScreen.OnButtonClickEvent 1");
        Host.Execute("click DisplayInApp.InAppPurchaseClickEvent");
        Assert.Contains("Popup: Error | IAP Failed PaymentDeclined", Host.Show());
        Host.Execute("click PopupScreen.OnButtonClickEvent 1");
        // Failed purchases leave premium energy at the starting 5 and write no pending receipt.
        Assert.Equal(5, GameManager.Instance.getGameData().EnergyPremium);
        Assert.False(File.Exists(Path.Combine(Application.persistentDataPath, "IAP.txt")));
        // Leaving the bank without a purchase logs an interstitial event; after a paid purchase it
        // does not.
        Assert.Contains("fb_content_type=interstitial, fb_description=On Leave Bank Screen", Host.Execute("click InAppPurchaseScreen.CloseClickEvent"));
        World.AssertNoExceptions();
    });

    [Fact]
    public void APaidPurchaseShowsStorePricesIsConfirmedWithTheServerAndSkipsTheInterstitial() => World.Play(static url =>
    {
        // Prices keyed by product id are shown exactly as given, replacing the configured ones in
        // the top fields and the rows.
        StandInBilling.Prices["com.program.pa.small"] = "1,09 €";
        StandInBilling.Prices["com.program.pa.medium"] = "5,49 €";
        StandInBilling.Prices["com.program.pa.large"] = "10,99 €";
        StartAsGuest(url);
        Open("BankClickEvent");
        Assert.Equal("5,49 €", InAppPurchaseScreen.instance.txtPurchaseAmount.text);
        Assert.Equal(new[] { "Handful of PA 1,09 €", "Chest of PA 10,99 €" }, Rows);
        StandInBilling.PayNextPurchase();
        // DisplayInApp#2 targets the second row, the Chest, which the log names as
        // com.program.pa.large.
        string log = Host.Execute("click DisplayInApp#2.InAppPurchaseClickEvent");
        Assert.Contains("fb_content_type=iap_validated, fb_description=com.program.pa.large  standin-", log);
        Assert.Contains("fb_content_type=iap_completed, fb_description=com.program.pa.large", log);
        // The large product credits 115 PA, so premium energy goes from 5 to 120.
        Assert.Contains("Popup: Thank you! | You received 115 PA.", Host.Show());
        Assert.Equal("120", MenuScreen.instance.txtEnergyPremium.text);
        Assert.True(InAppPurchaseScreen.instance.fireworks.activeSelf);
        // Once the server confirmed the receipt, the pending file is emptied but kept.
        Assert.Equal("", Pending);
        Host.Execute("click PopupScreen.OnButtonClickEvent 1");
        Assert.DoesNotContain("interstitial", Host.Execute("click InAppPurchaseScreen.CloseClickEvent"));
        World.AssertNoExceptions();
    });

    [Fact]
    public void AReceiptLeftPendingIsResentAtTheNextStartAndADuplicateOnlyClearsIt()
    {
        using var world = new World();
        world.Run(static url =>
        {
            StartAsGuest(url);
            Open("BankClickEvent");
            StandInBilling.PayNextPurchase();
            InAppPurchaseScreen.instance.InAppBestProductClickEvent();
            EngineLoop.Frame();   // the store pays and the receipt goes to the server; the app stops before its reply
            // The receipt stays in IAP.txt, starting with its product id, because no reply
            // confirmed it.
            Assert.StartsWith("com.program.pa.medium receipt-", Pending);
            World.AssertNoExceptions();
        });
        world.Run(static url =>
        {
            Host.Build(url);
            Assert.Equal("", Pending);
            // The server credited the receipt sent in the first launch, so premium energy is 65,
            // the starting 5 plus 60; resending it at this start only empties the file, with no
            // thank-you popup or completed event.
            Assert.Equal(65, GameManager.Instance.getGameData().EnergyPremium);
            Assert.DoesNotContain("Thank you!", Host.Show());
            Assert.DoesNotContain(EngineLoop.Log, l => l.Contains("iap_completed"));
            World.AssertNoExceptions();
        });
    }

    [Fact]
    public void AHandWrittenPendingReceiptCreditsNothing()
    {
        using var world = new World();
        world.Run(static url =>
        {
            StartAsGuest(url);
            // Writes a pending line of product, token and transaction that the store never issued.
            File.WriteAllText(Path.Combine(Application.persistentDataPath, "IAP.txt"), "com.program.pa.large forged-token tx-1\n");
        });
        world.Run(static url =>
        {
            Host.Build(url);
            Assert.Contains("Popup: Error | The store did not issue this receipt.", Host.Show());
            // The next start sends it, the server refuses it, and premium energy stays at 5.
            Assert.Equal(5, GameManager.Instance.getGameData().EnergyPremium);
            Assert.DoesNotContain(EngineLoop.Log, l => l.Contains("iap_completed"));
            World.AssertNoExceptions();
        });
    }

    [Fact]
    public void FreePaOpensTheCalendarAndRandomChestsWithVideosAndDisposesItsAds() => World.Play(static url =>
    {
        StartAsGuest(url);
        Assert.True(ChapterScreen.instance.chestAnimation.activeSelf);
        Open("FreeApClickEvent");
        // The first visit shows every chest open and the calendar on day 1.
        Assert.StartsWith("FreeApScreen: 20 | OPEN | ??? | OPEN | Audience Network native ad | A stand-in ad. | Day 1 | 5 | 5 | OPEN | Day 1 | 5 | Day 2 | 5 | Day 3 | 8", Host.Show());
        // The native ad and the cross-promotion banner are placed under the Free PA screen's own
        // parents and are removed when it closes.
        Assert.Equal("freeAppParent", Object.FindObjectOfType<NativeAdView>().transform.parent.name);
        Assert.Equal("bannerAdParent", GameObject.Find("CrossPromoBanner").transform.parent.name);
        Host.Execute("click FreeApScreen.ClaimCalendarChestClickEvent");
        Assert.Contains("Watch a video to get 5 PA?", Host.Show());
        // Button 1 accepts the video, which doubles the calendar's 5 PA: daily energy goes from 20
        // to 30, where declining gives 25 as in the timer test.
        Host.Execute("click PopupScreen.OnButtonClickEvent 1");
        Host.Execute("wait 3");
        // The claimed day starts a timer counting down from four hours; only the tens of seconds
        // are checked, since three seconds were waited.
        Assert.Contains("Day 2 | 5 | 5 | 03:59:5", Host.Show());
        Assert.Contains("10 | daily_chest_reward_icon", Host.Show());
        Assert.Equal("30/20", MenuScreen.instance.txtEnergy.text);
        // The claimed first day turns gray, and the next two stay normal.
        Assert.Equal(new[] { "Gray", "Normal", "Normal" }, GameObject.Find("calendarRewardParent").GetComponentsInChildren<CalendarRewardView>()
            .Take(3).Select(v => v.name.Contains("Gray") ? "Gray" : "Normal"));
        Host.Execute("wait 8");
        Host.Execute("click FreeApScreen.OpenSafeWinsClickEvent");
        Host.Execute("wait 3");
        string shown = Host.Show();
        int daily = GameManager.Instance.getGameData().EnergyDaily;
        // The random chest adds between 2 and 8, so the shown amount and the menu are checked
        // against the actual value.
        Assert.InRange(daily - 30, 2, 8);
        // After opening, the random chest's timer counts down from two hours.
        Assert.Contains(" | 01:59:5", shown);
        Assert.Contains(" | " + (daily - 30) + " | energy daily", shown);
        Assert.DoesNotContain("daily_chest_reward_icon", shown);
        Assert.Equal(daily + "/20", MenuScreen.instance.txtEnergy.text);
        Host.Execute("wait 8");
        // Closing logs an interstitial event and removes the native ad and the banner.
        Assert.Contains("fb_description=At Free PA Screen", Host.Execute("click FreeApScreen.CloseClickEvent"));
        Assert.Null(Object.FindObjectOfType<NativeAdView>());
        Assert.Null(GameObject.Find("CrossPromoBanner"));
        World.AssertNoExceptions();
    });

    [Fact]
    public void FreePaTimersCountDownAChestOpensWithoutVideoAndNoVideoShowsItsPopup()
    {
        using var world = new World();
        // 0.001 hours is 3.6 seconds, so the calendar timer soon reads 00:00:0 and shows OPEN
        // after a five-second wait.
        world.Server.Content["rules"]["dailyHours"] = 0.001;
        world.Run(static url =>
        {
            StandIns.AdStandIn.Fill = false;
            StartAsGuest(url);
            Open("FreeApClickEvent");
            Host.Execute("click FreeApScreen.OpenSafeWinsClickEvent");   // not while the calendar chest is open
            Assert.Contains("Popup: Chest | The chest could not be opened.", Host.Show());
            Host.Execute("click PopupScreen.OnButtonClickEvent 1");
            Host.Execute("click FreeApScreen.ClaimCalendarChestClickEvent");
            // Button 0 declines the video, so the calendar gives only its 5 and energy goes from
            // 20 to 25.
            Host.Execute("click PopupScreen.OnButtonClickEvent 0");
            Assert.Equal("25/20", MenuScreen.instance.txtEnergy.text);
            Assert.Contains("Day 2 | 5 | 5 | 00:00:0", Host.Show());
            // The random chest needs a video, so with no ad fill it shows the No video popup.
            Host.Execute("click FreeApScreen.OpenSafeWinsClickEvent");
            Assert.Contains("Popup: No video |", Host.Show());
            Host.Execute("click PopupScreen.OnButtonClickEvent 1");
            Host.Execute("wait 5");
            Assert.Contains("Day 2 | 5 | 5 | OPEN", Host.Show());

            // The calendar and daily chests with no video say so, and give the ad its clicks back.
            var ad = FreeApScreen.instance.GetComponentsInChildren<NativeAdView>(true).Single().button;
            // For each chest, button 1 accepts the video offer; while the No video popup is up the
            // native ad's button is disabled, and closing the popup enables it again.
            foreach (var chest in new[] { "ClaimCalendarChestClickEvent", "OpenDailyEarningClickEvent" })
            {
                Host.Execute("click FreeApScreen." + chest);
                Host.Execute("click PopupScreen.OnButtonClickEvent 1");
                Assert.Contains("Popup: No video |", Host.Show());
                Assert.False(ad.interactable);
                Host.Execute("click PopupScreen.OnButtonClickEvent 1");
                Assert.True(ad.interactable);
            }
            // A later video, for the random chest, claims neither of them.
            StandIns.AdStandIn.Fill = true;
            // With fill back, the random chest's video plays, and the calendar and daily timers
            // still show OPEN, so neither was claimed by it.
            Host.Execute("click FreeApScreen.OpenSafeWinsClickEvent");
            Host.Execute("wait 5");
            Assert.Contains("Day 2 | 5 | 5 | OPEN", Host.Show());
            Assert.Equal("OPEN", Text("dailyRewardTimerText"));
            World.AssertNoExceptions();
        });
    }

    [Fact]
    public void AnUnreadableChestReplyOffersRetryAndAClaimedDailyChestShowsTheTimeLeft()
    {
        using var world = new World();
        // The next chest reply is HTML, not JSON, so the chest data asked for at start can't be
        // read; a retry question appears and the random chest timer stays blank until it is
        // answered.
        world.Server.NextChestReply = "<html>Service unavailable</html>";
        world.Run(static url =>
        {
            StartAsGuest(url);
            Assert.Contains("Popup: Error | Network problem. Try again? | buttons: [Yes] [No]", Host.Show());
            Assert.Equal("", Text("randomeChestTimerText"));
            // Yes retries, and the normal reply sets the random chest timer to OPEN.
            Host.Execute("click PopupScreen.OnButtonClickEvent 1");
            Assert.Equal("OPEN", Text("randomeChestTimerText"));
            Open("FreeApClickEvent");
            Host.Execute("click FreeApScreen.OpenDailyEarningClickEvent");
            // Button 0 declines the video and claims the daily chest; eight seconds later its
            // timer reads just under four hours, and another click shows no popup.
            Host.Execute("click PopupScreen.OnButtonClickEvent 0");
            Host.Execute("wait 8");
            Assert.StartsWith("03:59:", Text("dailyRewardTimerText"));
            Host.Execute("click FreeApScreen.OpenDailyEarningClickEvent");
            Assert.DoesNotContain("Popup:", Host.Show());
            World.AssertNoExceptions();
        });
    }
}
