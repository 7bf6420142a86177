/*
 * Exercises the dress-up shop from the menu and from gameplay, the standalone doll scene, the
 * memories gallery, the our-games list, cross-promotion and failed image downloads. Screens are
 * driven both by Host.Execute and by Press, which selects a button before invoking its onClick and
 * then runs the engine loop. Item and Items find clothing buttons under the item scroll view by
 * their item names, so assertions follow the list as shown. Prices are checked against the
 * client's GameData energy and against what the dressup endpoints report afterwards. The
 * two-session cross-promotion test runs on one World, so its second build starts from the saved
 * session.
 */
using System.Linq;
using System.Net.Http;
using System.Text;
using Assets.Scripts.DressUp;
using Newtonsoft.Json.Linq;
using UnityEngine;
using UnityEngine.EventSystems;
using UnityEngine.UI;
using Xunit;
using static Steps;

// Memories, dress-up, the doll, our games, cross-promotion.
public class DressUpTests
{
    // Signs in as a guest on a fresh start and waves the rate-us popup away.
    static void StartAsGuest(string url)
    {
        // This class's own StartAsGuest is used here. Three seconds after Play the chapter list is
        // up; the rate-us popup does not always appear, so it is declined with index 0 only while
        // open.
        Host.Build(url);
        Host.Execute("click TitleScreen.PlayClickEvent");
        Host.Execute("wait 3");
        if (PopupScreen.instance.PopupState()) Host.Execute("click PopupScreen.OnButtonClickEvent 0");
    }

    // A Unity button press: the pressed button becomes the selected object, then its onClick runs.
    static void Press(GameObject button)
    {
        // Selecting first leaves the pressed button as the current selection, as a real click
        // would, for handlers that read it. The 1.5 second run lets the click's work finish before
        // the test looks.
        EventSystem.current.currentSelectedGameObject = button;
        button.GetComponent<Button>().onClick.Invoke();
        EngineLoop.Run(1.5f);
    }

    /// <summary>
    /// GameObject.Find only sees active objects, and GetComponentsInChildren here skips inactive
    /// children but includes the holder itself. That is why the avatar counts drop the holder's own
    /// image.
    /// </summary>
    static T[] Under<T>(string holder) => GameObject.Find(holder).GetComponentsInChildren<T>();

    /// <summary>
    /// Single throws if no button, or more than one, carries that item name.
    /// </summary>
    static ButtonCloth Item(string name) => Under<ButtonCloth>("panelClothSelectScrollRect").Single(b => b.Item.name == name);

    static string[] Items() => Under<ButtonCloth>("panelClothSelectScrollRect").Select(b => b.Item.name).ToArray();


    [Fact]
    public void DressUpFromTheMenuShowsTheOutfitSellsAFreeItemAndSavesOnClose() => World.Play(static url =>
    {
        StartAsGuest(url);
        Host.Execute("click ChapterScreen.MenuButtonClickEvent");
        Host.Execute("click MenuScreen.DressUpClickEvent");
        Host.Execute("wait 2");

        Assert.StartsWith("DressUpScreen: Outfit", Host.Show());
        // The outfit tab lists the worn hair, top and bottom.
        Assert.Equal(new[] { "Long hair", "T-shirt", "Jeans" }, Items());
        // The avatarBody image itself is excluded, leaving five layers, each enabled with a
        // sprite.
        var layers = Under<Image>("avatarBody").Where(i => i.gameObject.name != "avatarBody").ToArray();
        Assert.Equal(5, layers.Length);
        Assert.All(layers, l => Assert.True(l.enabled && l.sprite != null));

        var categories = Under<Button>("panelItemTypeScrollRect");
        Assert.Equal(6, categories.Length);
        // Of the six category buttons, index 1 is the body tab.
        Press(categories[1].gameObject);
        Assert.Contains("| Body", Host.Show());
        Assert.Equal(new[] { "Light skin", "Dark skin" }, Items());
        // The worn skin shows its worn and owned marks and hides its price; the other skin shows a
        // price of 0.
        Assert.True(Item("Light skin").wornMark.activeSelf && Item("Light skin").ownedMark.activeSelf);
        Assert.False(Item("Light skin").txtPrice.gameObject.activeSelf);
        Assert.True(Item("Dark skin").txtPrice.gameObject.activeSelf);
        Assert.Equal("0", Item("Dark skin").txtPrice.text);

        // A 0-priced item is taken on one press: it becomes worn and owned, and the previous skin
        // loses its worn mark.
        Press(Item("Dark skin").gameObject);
        Assert.True(Item("Dark skin").wornMark.activeSelf && Item("Dark skin").ownedMark.activeSelf);
        Assert.False(Item("Light skin").wornMark.activeSelf);

        // Closing sends the outfit to the server, whose avatar bodies are now ids 2, 3 and 5. The
        // free skin left daily energy at 20.
        Host.Execute("click DressUpScreen.CloseClickEvent");
        Assert.StartsWith("ChapterScreen:", Host.Show());
        var avatar = Api(url, "GET", "dressup/avatar")["payload"];
        Assert.Equal(new[] { 2, 3, 5 }, avatar["bodies"].Select(b => (int)b["id"]));
        Assert.Equal(20, GameManager.Instance.getGameData().EnergyDaily);
        World.AssertNoExceptions();
    });

    [Fact]
    public void DressUpFromGameplayBuysPricedItemsOrOpensTheBankAndRedressesTheAvatar() => World.Play(static url =>
    {
        StartAsGuest(url);
        Host.Execute("click ChapterScreen.PlayButtonClickEvent");
        Host.Execute("wait 5");
        Host.Execute("click GamePlayScreen.DressUpClickEvent");
        Host.Execute("wait 2");
        var categories = Under<Button>("panelItemTypeScrollRect");

        // 25 PA (20 daily): short hair (16) costs half after a video, green eyes (10) full price without one.
        Press(categories[3].gameObject);
        Press(Item("Short hair").gameObject);
        // Index 1 on the confirm buys. Index 1 on the video popup then watches one, halving 16 to
        // 8, so daily energy goes from 20 to 12.
        Assert.Contains("DressUpPopupScreen: Price: 16 | Yes | Cancel", Host.Show());
        Host.Execute("click DressUpPopupScreen.OnButtonClickEvent 1");
        Assert.Contains("Popup: Watch a video |", Host.Show());
        Host.Execute("click PopupScreen.OnButtonClickEvent 1");
        Assert.True(Item("Short hair").wornMark.activeSelf && Item("Short hair").ownedMark.activeSelf);
        Assert.Equal(12, GameManager.Instance.getGameData().EnergyDaily);
        Press(Item("Long hair").gameObject);   // owned: worn again for nothing
        Assert.True(Item("Long hair").wornMark.activeSelf && !Item("Short hair").wornMark.activeSelf);
        Assert.Equal(12, GameManager.Instance.getGameData().EnergyDaily);

        Press(categories[2].gameObject);
        Press(Item("Green eyes").gameObject);
        // Index 0 on the confirm cancels, so energy stays at 12.
        Host.Execute("click DressUpPopupScreen.OnButtonClickEvent 0");
        Assert.Equal(12, GameManager.Instance.getGameData().EnergyDaily);
        Press(Item("Green eyes").gameObject);
        // This time index 0 on the video popup pays full price: 10 comes off daily energy, 12 to
        // 2, and the premium 5 is untouched.
        Host.Execute("click DressUpPopupScreen.OnButtonClickEvent 1");
        Host.Execute("click PopupScreen.OnButtonClickEvent 0");
        Assert.True(Item("Green eyes").wornMark.activeSelf);
        Assert.Equal((2, 5), (GameManager.Instance.getGameData().EnergyDaily, GameManager.Instance.getGameData().EnergyPremium));

        // The skirt (12) is dearer than the 7 PA left: the bank opens instead.
        Press(categories[5].gameObject);
        Press(Item("Skirt").gameObject);
        Assert.Contains("InAppPurchaseScreen:", Host.Show());
        // The bank opening means no purchase happened, so the skirt is not marked owned.
        Assert.False(Item("Skirt").ownedMark.activeSelf);
        Host.Execute("click InAppPurchaseScreen.CloseClickEvent");

        // The outfit view lists what is worn but the body and eyes; pressing one takes it off.
        Press(categories[0].gameObject);
        Assert.Equal(new[] { "Long hair", "T-shirt", "Jeans" }, Items());
        Press(Item("T-shirt").gameObject);
        Assert.False(Item("T-shirt").wornMark.activeSelf);
        // Taking the top off leaves four layers under avatarBody once its own image is subtracted.
        Assert.Equal(4, Under<Image>("avatarBody").Length - 1);

        Host.Execute("click DressUpScreen.CloseClickEvent");
        var avatar = Api(url, "GET", "dressup/avatar")["payload"];
        // Concat lists the bodies first and the worn clothes after, so the ids are compared in
        // that order.
        Assert.Equal(new[] { 1, 4, 5, 9 }, avatar["bodies"].Concat(avatar["dressup"]).Select(b => (int)b["id"]));
        Assert.StartsWith("GamePlayScreen:", Host.Show());
        // Back in gameplay the avatar shows four drawn layers, matching the removed top.
        Assert.Equal(4, Under<Image>("avatar").Count(i => i.enabled && i.sprite != null && i.name != "avatar"));
        World.AssertNoExceptions();
    });

    [Fact]
    public void AVideoThatDoesNotShowBuysNothingThenOrOnALaterVideo() => World.Play(static url =>
    {
        StandIns.AdStandIn.Fill = false;
        StartAsGuest(url);
        // Counts what the player owns before the attempt, so the end check does not depend on the
        // starting wardrobe.
        int owned = Api(url, "GET", "dressup/owned")["payload"]["dressing"].Count();
        // Short hair (16) with a video, when none can show.
        Do("click ChapterScreen.MenuButtonClickEvent", "click MenuScreen.DressUpClickEvent", "wait 2", "click DressUpScreen.OnItemClick 5",
            "click DressUpPopupScreen.OnButtonClickEvent 1", "click PopupScreen.OnButtonClickEvent 1", "click DressUpScreen.CloseClickEvent");
        // A rewarded video shown later, for another placement and with Fill back on, must not
        // complete the earlier purchase. Both the owned count and daily energy 20 stay as they
        // were.
        StandIns.AdStandIn.Fill = true;
        Assert.True(ThirdParty.Mediation.MediationManager.Instance.ShowRewardedVideo("0", "elsewhere"));
        EngineLoop.Run(1);
        Assert.Equal(owned, Api(url, "GET", "dressup/owned")["payload"]["dressing"].Count());
        Assert.Equal(20, GameManager.Instance.getGameData().EnergyDaily);
        World.AssertNoExceptions();
    });

    [Fact]
    public void BackClosesDressUpAfterTheBank() => World.Play(static url =>
    {
        StartAsGuest(url);
        // Short hair (16) at full price leaves 9 PA; the skirt (12) then opens the bank.
        Do("click ChapterScreen.MenuButtonClickEvent", "click MenuScreen.DressUpClickEvent", "wait 2", "click DressUpScreen.OnItemClick 5",
            "click DressUpPopupScreen.OnButtonClickEvent 1", "click PopupScreen.OnButtonClickEvent 0", "click DressUpScreen.OnItemClick 9");
        Assert.Contains("InAppPurchaseScreen:", Host.Show());
        // After the bank closes, a single Escape must leave dress-up for the chapter list.
        Do("click InAppPurchaseScreen.CloseClickEvent", "key escape");
        Assert.StartsWith("ChapterScreen:", Host.Show());
        World.AssertNoExceptions();
    });

    [Fact]
    public void TheDollShowsAfterASkinAndEachClothesButtonDressesItAndStaysLocked() => World.Play(static url =>
    {
        // The doll scene is built without signing in.
        Host.Build(url);
        var doll = GameObject.Find("Doll");
        // Searches inactive children too, since the dummy starts hidden; the name must be unique
        // or Single throws.
        T Part<T>(string name) => doll.GetComponentsInChildren<T>(true).Single(i => (i as Component).name == name);
        Assert.False(Part<Image>("dummy").gameObject.activeSelf);
        // The skin grid: five rows of 90:120 cells in 91.6% of the 100x100 start screen, four columns fit.
        var grid = GameObject.Find("startScrollView").GetComponent<GridLayoutGroup>();
        // Worked: 91.6 × 0.99 / 5 ≈ 18.137 high, and 0.75 (90:120) of that ≈ 13.603 wide, with
        // spacing equal to the width. Four columns take 7 × 13.603 ≈ 95.2 of the 100 width, and
        // five would take about 122.
        Assert.Equal(91.6f * 0.99f / 5f, grid.cellSize.y, 3);
        Assert.Equal(grid.cellSize.y * 0.75f, grid.cellSize.x, 3);
        Assert.Equal(grid.cellSize.x, grid.spacing.x, 3);

        // Choosing skin 1 shows the dummy with a sprite and hides the start screen.
        Host.Execute("click DressManager.OnAvatarColorClicked 1");
        Assert.True(Part<Image>("dummy").gameObject.activeSelf && Part<Image>("dummy").sprite != null);
        Assert.False(Part<Transform>("_startScreen").gameObject.activeSelf);

        // The scene's clothes buttons, each calling DressUp with its sprite index.
        Button Clothes(string name, int index)
        {
            var b = new GameObject(name).AddComponent<Button>();
            // Parented under the doll without keeping its world position, so the doll's
            // GetComponent calls and Part can reach it.
            b.transform.SetParent(doll.transform, false);
            b.onClick.AddListener(() => doll.GetComponent<DressManager>().DressUp(index));
            return b;
        }
        Button hair = Clothes("Hair2", 2), shirt = Clothes("Shirt0", 0), shorts = Clothes("Shorts1", 1);
        // Only the most recently pressed clothes button stays non-interactable, and the one
        // pressed before is enabled again. Each press sets only its own layer, so the hair sprite
        // survives later presses.
        Press(hair.gameObject);
        var hairSprite = Part<Image>("modelHair").sprite;
        Assert.NotNull(hairSprite);
        Assert.False(hair.interactable);
        Press(shirt.gameObject);
        Assert.NotNull(Part<Image>("modelTop").sprite);
        Assert.True(hair.interactable);
        Assert.False(shirt.interactable);
        Press(shorts.gameObject);
        Assert.NotNull(Part<Image>("modelDown").sprite);
        Assert.Equal(new[] { true, true, false }, new[] { hair, shirt, shorts }.Select(b => b.interactable));
        Assert.Same(hairSprite, Part<Image>("modelHair").sprite);
        var shirtSprite = Part<Image>("modelTop").sprite;
        Press(Clothes("Jacket0", 0).gameObject);   // a jacket is worn on top
        Assert.NotSame(shirtSprite, Part<Image>("modelTop").sprite);
        Assert.Same(hairSprite, Part<Image>("modelHair").sprite);

        // The panel slides up once, and back on the next press.
        var dummyAnimator = GameObject.Find("animDummy").GetComponent<Animator>();
        // Slide flips the animator's isSize bool: true on the first press, false on the second.
        Host.Execute("click SkinChooserUIManager.Slide");
        Assert.True(dummyAnimator.GetBool("isSize"));
        Host.Execute("click SkinChooserUIManager.Slide");
        Assert.False(dummyAnimator.GetBool("isSize"));
        World.AssertNoExceptions();
    });

    [Fact]
    public void MemoriesListThePicturesDownloadTheUnlockedOnesAndOpenThemInFull() => World.Play(static url =>
    {
        StartAsGuest(url);
        // Chapter 1 played to its end on the server unlocks its picture.
        Api(url, "PUT", "chapters/1/start");
        Api(url, "PUT", "chapters/1/answer", "{}");
        Api(url, "PUT", "chapters/1/input", "{\"answers\":[\"Ann\"]}");
        Api(url, "PUT", "chapters/1/answer", "{\"value\":2}");
        // The final empty answer reports the chapter as completed, which is what unlocks its
        // picture.
        Assert.Equal("completed", (string)Api(url, "PUT", "chapters/1/answer", "{}")["payload"]["events"]["chapter"]["state"]);

        Host.Execute("click ChapterScreen.MenuButtonClickEvent");
        Host.Execute("click MenuScreen.MemoriesClickEvent");
        // The gallery lists all three pictures, locked or not.
        Assert.StartsWith("PicturePageScreen: Welcome party | The puppy | Old letters", Host.Show());
        var pictures = Under<DisplayPicture>("pictureParent");
        // The unlocked picture has its sprite, a white tint, no lock, and its file in the on-disk
        // AssetCache. The rest are tinted black and locked.
        Assert.True(pictures[0].imgGameBg.sprite != null && pictures[0].imgGameBg.color.Equals(Color.white) && !pictures[0].imgLock.gameObject.activeSelf);
        Assert.True(System.IO.File.Exists(System.IO.Path.Combine(Application.persistentDataPath, "AssetCache", "picture_ui_back_memory_party.png")));
        Assert.All(pictures.Skip(1), p => Assert.True(p.imgGameBg.color.Equals(Color.black) && p.imgLock.gameObject.activeSelf));

        // Opening the picture fills the full-size view. Escape hides its parent again, and Close
        // returns to the list with the gallery gone from the screen text.
        Host.Execute("click DisplayPicture.ImageViewClickEvent");
        var view = PicturePageScreen.instance.imageView;
        Assert.True(view.transform.parent.gameObject.activeSelf && view.sprite != null);
        Host.Execute("key escape");
        Assert.False(view.transform.parent.gameObject.activeSelf);
        Host.Execute("click PicturePageScreen.CloseClickEvent");
        Assert.StartsWith("ChapterScreen:", Host.Show());
        Assert.DoesNotContain("PicturePageScreen", Host.Show());
        World.AssertNoExceptions();
    });

    [Fact]
    public void OurGamesLoadOncePerSessionWithTheirArtAndOpenTheirStoreLinks() => World.Play(static url =>
    {
        StartAsGuest(url);
        // The account screen already holds the guest name once the chapter list is up.
        Assert.Equal("Player1001", MyAccountScreen.instance.inputFieldUserName.text);
        // Back to the chapter list from the title card: the games are not loaded a second time.
        Host.Execute("click ChapterScreen.PlayButtonClickEvent");
        Host.Execute("key escape");
        Host.Execute("click ChapterScreen.MenuButtonClickEvent");
        Assert.Contains("OurGamesScreen: Play | Play", Host.Show());
        var games = Under<DisplayOurGame>("ourGamesParent");
        Assert.Equal(2, games.Length);
        Assert.All(games, g => Assert.True(g.imgGameBg.sprite != null && g.imgGameLogo.sprite != null));
        Assert.All(games, g => Assert.Equal(2f, g.aspectRatio.aspectRatio));   // the landscape art, width over height
        // The second game's discover button logs its store page.
        Assert.Contains("OpenURL: https://play.google.com/store/apps/details?id=com.program.manor", Host.Execute("click DisplayOurGame#2.DicoverButtonClickEvent"));
        World.AssertNoExceptions();
    });

    [Fact]
    public void CrossPromotionShowsOnTheChapterListAtStartAndOnFreePaAndTracksItsClicks()
    {
        using var world = new World();
        world.Run(static url => StartAsGuest(url));
        world.Run(static url =>
        {
            Host.Build(url);   // the saved session opens the chapter list with the promoted game
            Assert.Contains("Popup: Starlight Academy | Find your voice at the academy of stars. | buttons: [Yes] [No]", Host.Show());
            // Yes (index 1) opens the store page and logs an analytics content-view event and a
            // tracking event, all in the text Execute returns.
            string log = Host.Execute("click PopupScreen.OnButtonClickEvent 1");
            Assert.Contains("OpenURL: https://play.google.com/store/apps/details?id=com.program.starlight", log);
            Assert.Contains("FB LogAppEvent fb_mobile_content_view 1 {fb_content_type=program-promo, fb_description=}", log);
            Assert.Contains("Adjust trackEvent program-promo", log);

            Host.Execute("click ChapterScreen.MenuButtonClickEvent");
            Host.Execute("click MenuScreen.FreeApClickEvent");
            var banner = GameObject.Find("CrossPromoBanner");
            Assert.True(banner.GetComponent<Image>().sprite != null && banner.GetComponentInChildren<Text>().text == "Starlight Academy");
            // Log entries from before the press are skipped, so the comparison sees exactly the
            // three entries the banner adds, in order.
            int start = EngineLoop.Log.Count;
            Press(banner);
            Assert.Equal(new[] { "OpenURL: https://play.google.com/store/apps/details?id=com.program.starlight",
                "FB LogAppEvent fb_mobile_content_view 1 {fb_content_type=program-promo, fb_description=}", "Adjust trackEvent program-promo" }, EngineLoop.Log.Skip(start));
            // Closing the free PA screen removes the banner, so Find returns null.
            Host.Execute("click FreeApScreen.CloseClickEvent");
            Assert.Null(GameObject.Find("CrossPromoBanner"));
            World.AssertNoExceptions();
        });
    }

    [Fact]
    public void AFailedImageDownloadIsRetriedOnceThenOffersRetry()
    {
        using var world = new World();
        // The content is edited before Run, so the client sees the broken icon name from its first
        // request.
        world.Server.Content["dressup"]["bodies"][2]["icon"] = "cat-hair";   // not a media name: 404
        world.Run(static url =>
        {
            StartAsGuest(url);
            Host.Execute("click ChapterScreen.MenuButtonClickEvent");
            // The category icons are fetched again once at once, then the player is asked.
            string log = Host.Execute("click MenuScreen.DressUpClickEvent");
            // Two failures are logged for that file, the first try and the automatic retry, before
            // the player is asked.
            Assert.Equal(2, log.Split('\n').Count(l => l.StartsWith("AssetCache:") && l.Contains("/media/cat-hair.png failed")));
            Assert.Contains("Popup: Error | Network problem. Try again? | buttons: [Yes] [No]", Host.Show());
            // Yes (index 1) tries again, fails, and the popup comes back. No (index 0) then asks
            // the engine to quit.
            Assert.Contains("/media/cat-hair.png failed", Host.Execute("click PopupScreen.OnButtonClickEvent 1"));
            Assert.Contains("Network problem. Try again?", Host.Show());
            Assert.False(EngineLoop.QuitRequested);
            Host.Execute("click PopupScreen.OnButtonClickEvent 0");
            Assert.True(EngineLoop.QuitRequested);
            World.AssertNoExceptions();
        });
    }

    [Fact]
    public void AReplyWithErrorsShowsThem() => World.Play(static url =>
    {
        StartAsGuest(url);
        Host.Execute("click ChapterScreen.MenuButtonClickEvent");
        Host.Execute("click MenuScreen.DressUpClickEvent");
        // Bought elsewhere after the screen loaded what the player owns.
        Api(url, "POST", "dressup/items/4/buy");
        Press(Under<Button>("panelItemTypeScrollRect")[2].gameObject);
        Press(Item("Green eyes").gameObject);
        // Index 1 confirms and index 0 pays without a video. The server refuses because the item
        // is already owned, and the client shows its message in an error popup.
        Host.Execute("click DressUpPopupScreen.OnButtonClickEvent 1");
        Host.Execute("click PopupScreen.OnButtonClickEvent 0");
        Assert.Contains("Popup: Error | You already own this item. | buttons: [OK]", Host.Show());
        Host.Execute("click PopupScreen.OnButtonClickEvent 1");
        // After the refusal the eyes are not marked worn.
        Assert.False(Item("Green eyes").wornMark.activeSelf);
        World.AssertNoExceptions();
    });
}
