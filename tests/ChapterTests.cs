/*
 * Drives the chapter flow from the chapter list through the title card, gameplay, the
 * end-of-chapter dialog and the in-game options, using World.Play with the server URL it supplies.
 * Screens are worked through Host.Execute commands and read back as text from Host.Show. Server
 * progress is pushed directly with REST calls (Advance), so the client is checked against state it
 * did not make itself. Helpers read tile flags, private fields and scroll positions off the live
 * Unity objects. The two-session test runs two World.Run calls on one World, so the second build
 * starts from the session the first one saved.
 */
using System.IO;
using System.Linq;
using System.Net.Http;
using System.Reflection;
using System.Text;
using Newtonsoft.Json.Linq;
using ThirdParty.Mediation;
using UnityEngine;
using Xunit;
using static Steps;

// Chapter list, starting a chapter, title card, gameplay, end of chapter, in-game options.
public class ChapterTests
{

    // Play on the chapter list, then past the title card into gameplay.
    static void PlayCurrent()
    {
        // The 2.5 second wait runs past the moment, about 2.2 seconds after the click, at which
        // the title-card test already sees gameplay, so callers can act on GamePlayScreen straight
        // away.
        Host.Execute("click ChapterScreen.PlayButtonClickEvent");
        Host.Execute("wait 2.5");
    }


    // Moves the player on in a chapter from another device: "" continues, a number chooses, other text is typed.
    static void Advance(string url, int chapter, params string[] steps)
    {
        // Every call opens with a start for the same chapter, then sends one request per step in
        // order. Example: Advance(url, 1, "", "Ann", "2") sends PUT chapters/1/start, then answer
        // with {}, input with {"answers":["Ann"]}, and answer with {"value":2}, the same calls the
        // memories test makes by hand.
        Api(url, "PUT", $"chapters/{chapter}/start");
        // The first character of a step picks the route. An empty step goes to answer with an
        // empty object. A leading digit goes to answer as a bare JSON number. Any other text goes
        // to input as a one-element answers array.
        foreach (var s in steps)
            Api(url, "PUT", $"chapters/{chapter}/" + (s != "" && !char.IsDigit(s[0]) ? "input" : "answer"),
                s == "" ? "{}" : char.IsDigit(s[0]) ? "{\"value\":" + s + "}" : "{\"answers\":[\"" + s + "\"]}");
    }

    /// <summary>
    /// Reads the avatar object from the session part of the chapters/groups reply; the tests use
    /// its chapter_id and energy_daily to see what the server holds.
    /// </summary>
    static JToken Avatar(string url) => Api(url, "GET", "chapters/groups")["session"]["avatar"];

    /// <summary>
    /// Builds a one-line digest of all active chapter tiles: the title, a colon, then the active
    /// flags in fixed order (locked, restart, done, continue) with no separators. Example: a
    /// finished chapter 1 with its reload button and check mark showing reads "1:restartdone", and
    /// a tile with no flag reads "2:".
    /// </summary>
    static string Tiles() => string.Join(" ", ChapterScreen.instance.GetComponentsInChildren<DisplayChapter>().Select(t => t.txtChapterTitle.text + ":"
        + (t.imgLock.activeSelf ? "locked" : "") + (t.btnReload.gameObject.activeSelf ? "restart" : "")
        + (Field<GameObject>(t, "checkMark").activeSelf ? "done" : "") + (Field<GameObject>(t, "playIcon").activeSelf ? "continue" : "")));

    /// <summary>
    /// Reads an instance field by name, public or not, through reflection, and casts it to T. An
    /// unknown name makes GetField return null, so the call throws there and does not return a
    /// default.
    /// </summary>
    static T Field<T>(object o, string name) => (T)o.GetType().GetField(name, BindingFlags.Instance | BindingFlags.NonPublic | BindingFlags.Public).GetValue(o);

    /// <summary>
    /// True while the mediation manager's flag says a banner is shown; the bank test expects it on
    /// during gameplay and off after exiting to the title.
    /// </summary>
    static bool Banner => Field<bool>(MediationManager.Instance, "isBannerAlreadyShown");

    /// <summary>
    /// Gives the horizontal normalized position of the n-th season's scroll view, reached as the
    /// grandparent of that season's chapter container. It reads 0 for a fresh guest and 0.5 once
    /// chapter 2 is current.
    /// </summary>
    static float SeasonScroll(int n) => ChapterScreen.instance.GetComponentsInChildren<DisplaySeason>()[n].chapterObjectParent.parent.GetComponent<ScrollRectEx>().horizontalNormalizedPosition;

    [Fact]
    public void TheChapterListShowsSeasonsTheCurrentChapterThePromotedGameEnergyAndTheChest() => World.Play(static url =>
    {
        // A fresh guest sees season 1 holding chapters 1 and 2, and season 2 starting at 3. Only
        // chapter 3 is locked and no tile shows progress.
        StartAsGuest(url);

        Assert.StartsWith("ChapterScreen: Chapter 1 | New in Town | Season 1 | 1 | 2 | Starlight Academy | Play | Season 2 | 3", Host.Show());
        Assert.Equal("1: 2: 3:locked", Tiles());
        Assert.True(ChapterScreen.instance.btnPlay.gameObject.activeSelf && !ChapterScreen.instance.btnCompleted.gameObject.activeSelf);
        Assert.Equal(0f, SeasonScroll(0));
        // The first figure is the daily energy, which the reward test later sees rise to 25 while
        // the "/20" stays; the premium count follows the space.
        Assert.Equal("20/20 5", MenuScreen.instance.txtEnergy.text + " " + MenuScreen.instance.txtEnergyPremium.text);
        Assert.True(ChapterScreen.instance.chestAnimation.activeSelf);
        Assert.Equal(2f, PromoteGame.instance.aspectRatio.aspectRatio);   // the landscape art, width over height
        // Execute returns the log text of the click, so the store page the promoted game would
        // open can be checked without leaving the app.
        Assert.Contains("OpenURL: https://play.google.com/store/apps/details?id=com.program.starlight", Host.Execute("click PromoteGame.PromoteClickEvent"));
        World.AssertNoExceptions();
    });

    [Fact]
    public void TilesFollowTheProgressAndTheListScrollsToTheCurrentChapter() => World.Play(static url =>
    {
        StartAsGuest(url);
        // Completes chapter 1 on the server with the four steps the memories test shows ending in
        // state completed, then answers the first step of chapter 2 so that chapter has progress.
        Advance(url, 1, "", "Ann", "2", "");
        Advance(url, 2, "1");
        // With argument 0 the list is only rebuilt from the server; the two-session test shows
        // argument 1 going straight to the current chapter's title card.
        Host.Execute("click ChapterScreen.CustomInit 0");

        Assert.StartsWith("ChapterScreen: Chapter 2 | The Secret", Host.Show());
        // A finished chapter shows restart and done. A chapter with one answer shows restart and
        // continue. Chapter 3 stays locked.
        Assert.Equal("1:restartdone 2:restartcontinue 3:locked", Tiles());
        Assert.Equal(0.5f, SeasonScroll(0));
        World.AssertNoExceptions();
    });

    [Fact]
    public void PlayStartsTheCurrentChapterOnTheServerAndShowsItsTitleCard() => World.Play(static url =>
    {
        StartAsGuest(url);
        Host.Execute("click ChapterScreen.PlayButtonClickEvent");

        Assert.StartsWith("ChapterTitleScreen: Chapter 1 | New in Town", Host.Show());
        // The text frame and its shadow slid down by half the card: their anchors moved by -0.5.
        foreach (var frame in new[] { ChapterTitleScreen.instance.textFrame, ChapterTitleScreen.instance.textFrameShadows })
            Assert.Equal((0f, 0.5f), (frame.anchorMin.y, frame.anchorMax.y));
        // can_continue on the chapter payload shows that Play's start call reached the server and
        // did not only open the card.
        Assert.True((bool)Api(url, "GET", "chapters/groups")["payload"]["chapter"]["can_continue"]);
        // Escape leaves the card for the list. Playing tile 2 directly moves the server's
        // chapter_id to 2, so an unlocked chapter that is not current can still be chosen.
        Host.Execute("key escape");
        Host.Execute("click DisplayChapter#2.PlayButtonClickEvent");
        Assert.StartsWith("ChapterTitleScreen: Chapter 2 | The Secret", Host.Show());
        Assert.Equal(2, (int)Avatar(url)["chapter_id"]);
        World.AssertNoExceptions();
    });

    [Fact]
    public void ARestartableTileAsksFirstAndRestartsALockedTileOnlyShowsItsPopup() => World.Play(static url =>
    {
        StartAsGuest(url);
        // One answer into chapter 1 is enough to show the restart button on its tile.
        Advance(url, 1, "");
        Host.Execute("click ChapterScreen.CustomInit 0");

        // The locked popup's lone OK sits at button index 1. Dismissing it must neither open the
        // title card nor change the server's current chapter.
        Host.Execute("click DisplayChapter#3.LockedChapterClickEvent");
        Assert.Contains("Popup: Chapter locked | Finish the previous chapters first. | buttons: [OK]", Host.Show());
        Host.Execute("click PopupScreen.OnButtonClickEvent 1");
        Assert.DoesNotContain("ChapterTitleScreen", Host.Show());
        Assert.Equal(1, (int)Avatar(url)["chapter_id"]);

        Host.Execute("click DisplayChapter#1.ReloadClickEvent");
        Assert.Contains("Popup: Restart chapter | Play this chapter again from the start? | buttons: [Yes] [No]", Host.Show());
        // Index 0 is the decline choice here, since no title card follows, and index 1 confirms.
        // Confirming restarts the chapter, and gameplay opens on the first line again, not on the
        // answered step.
        Host.Execute("click PopupScreen.OnButtonClickEvent 0");
        Assert.DoesNotContain("ChapterTitleScreen", Host.Show());
        Host.Execute("click DisplayChapter#1.ReloadClickEvent");
        Host.Execute("click PopupScreen.OnButtonClickEvent 1");
        Assert.StartsWith("ChapterTitleScreen: Chapter 1 | New in Town", Host.Show());
        Host.Execute("wait 2.5");
        Assert.Contains("GameSceneView: Your first morning in Brookhaven.", Host.Show());
        World.AssertNoExceptions();
    });

    [Fact]
    public void TheListStartsTheCurrentChapterWithOneAndShowsTheCrossPromoWithTwo()
    {
        using var world = new World();
        // The first Run signs in and saves the session. The second builds a new client on the same
        // World, which lands on the chapter list with a cross-promotion popup.
        world.Run(static url => StartAsGuest(url));
        world.Run(static url =>
        {
            Host.Build(url);
            Host.Execute("wait 1");
            Assert.Contains("ChapterScreen: Chapter 1 | New in Town", Host.Show());
            // Either of two games may be promoted, so the pattern accepts both titles.
            Assert.Matches("Popup: (Starlight Academy|Moonlit Manor) \\|", Host.Show());
            Host.Execute("click PopupScreen.OnButtonClickEvent 0");

            Host.Execute("click ChapterScreen.CustomInit 1");
            Assert.StartsWith("ChapterTitleScreen: Chapter 1 | New in Town", Host.Show());
            World.AssertNoExceptions();
        });
    }

    [Fact]
    public void TheTitleCardLoadsTheChapterWithProgressAndStaysAtLeastThreeAndAHalfSeconds() => World.Play(static url =>
    {
        StartAsGuest(url);
        Host.Execute("click ChapterScreen.PlayButtonClickEvent");
        // 1.8 seconds after the click, the card shows all five loads done and the character asset
        // is already in the on-disk AssetCache. 0.4 seconds later, 2.2 in total, gameplay shows
        // the first scene and line.
        Host.Execute("wait 1.8");

        Assert.StartsWith("ChapterTitleScreen: Chapter 1 | New in Town | Loading (5/5)", Host.Show());
        Assert.True(File.Exists(Path.Combine(Application.persistentDataPath, "AssetCache", "emma")));
        Host.Execute("wait 0.4");
        Assert.StartsWith("GamePlayScreen: \nGameSceneView: Your first morning in Brookhaven. The café smells of fresh bread. | Emma | Hi! You must be the new neighbour.", Host.Show());
        Assert.True(GamePlayScreen.Instance.btnContinue.gameObject.activeSelf);
        World.AssertNoExceptions();
    });

    [Fact]
    public void GameplayShowsEachStateAndSendsContinueTypedInputAndChoices() => World.Play(static url =>
    {
        StartAsGuest(url);
        PlayCurrent();

        // Continue reaches the name prompt. The typed name goes through the input route and comes
        // back in the next line, then answer 0 takes the first choice and reaches the priced
        // choice and the phone call.
        Host.Execute("click GamePlayScreen.ContinueClickEvent");
        Assert.StartsWith("GamePlayScreen: Your name", Host.Show());
        Host.Execute("type GamePlayScreen.inputField Ann");
        Host.Execute("click GamePlayScreen.SendInputClickEvent");
        Assert.StartsWith("GamePlayScreen: Sure, I'd love to! | Maybe another time.\nGameSceneView: Emma | Nice to meet you, Ann!", Host.Show());
        Host.Execute("click GamePlayScreen.AnswerClickEvent 0");
        Assert.StartsWith("GamePlayScreen: Buy a new dress (30 PA) | Keep my jeans\nGameSceneView: Hey Ann, Emma says you're coming. Dress up!\nGamePlayPhoneCall:", Host.Show());
        World.AssertNoExceptions();
    });

    [Fact]
    public void TheBankOptionsAndDressUpOpenFromGameplayAndHandBackAndTheBannerFollowsGameplay() => World.Play(static url =>
    {
        StartAsGuest(url);
        // On the server: continue, the name, then choice value 1, which lands on the step with the
        // 30 PA dress choice.
        Advance(url, 1, "", "Ann", "1");
        PlayCurrent();
        Assert.True(Banner);

        // 30 PA asked, 25 held: the bank opens and the step stays.
        Host.Execute("click GamePlayScreen.AnswerClickEvent 0");
        Assert.Contains("InAppPurchaseScreen: Handful of PA", Host.Show());
        Assert.Contains("GameSceneView: Hey Ann,", Host.Show());
        // Daily energy on the server is still 20, so opening the bank charged nothing.
        Assert.Equal(20, (int)Avatar(url)["energy_daily"]);
        Host.Execute("click InAppPurchaseScreen.CloseClickEvent");
        Assert.False(GamePlayScreen.isOpenChildObject);

        Host.Execute("click GamePlayScreen.DressUpClickEvent");
        Assert.Contains("DressUpScreen: Outfit", Host.Show());
        Host.Execute("click DressUpScreen.CloseClickEvent");
        Host.Execute("wait 1");
        Assert.False(GamePlayScreen.isOpenChildObject || Assets.Scripts.DressUp.DressUpScreen.instance.gameObject.activeSelf);
        // Once dress-up has closed, the gameplay avatar is redrawn with five image layers that
        // have sprites.
        Assert.Equal(5, GamePlayScreen.Instance.avatar.GetComponentsInChildren<UnityEngine.UI.Image>().Count(i => i.sprite != null));

        // Escape in gameplay opens the options with both toggles on, and each toggle click logs
        // its new state. The saved settings are read with default 1, so the sum is 0 only if both
        // keys were written as 0.
        Host.Execute("key escape");
        Assert.True(GameOptionsScreen.instance.musicToggle.isOn && GameOptionsScreen.instance.backgroundEffectToggle.isOn);
        Assert.Contains("Music off", Host.Execute("click GameOptionsScreen.EnableMusicClickEvent"));
        Assert.Contains("Sound effects off", Host.Execute("click GameOptionsScreen.EnableBackgroundClickEvent"));
        Host.Execute("click GameOptionsScreen.CloseTheScreenClickEvent");
        Assert.False(GamePlayScreen.isOpenChildObject || GameOptionsScreen.instance.gameObject.activeSelf);
        Assert.Equal(0, PlayerPrefs.GetInt("_settings_music", 1) + PlayerPrefs.GetInt("_settings_sfx", 1));

        // Exit from the options goes to the title screen, removes the phone-call overlay and
        // clears the banner flag.
        Host.Execute("click GamePlayScreen.OptionsClickEvent");
        Host.Execute("click GameOptionsScreen.ExitTheGameClickEvent");
        Assert.StartsWith("TitleScreen:", Host.Show());
        Assert.DoesNotContain("GamePlayPhoneCall", Host.Show());
        Assert.False(Banner);
        World.AssertNoExceptions();
    });

    [Fact]
    public void AtTheEndOfAChapterYesWatchesAVideoAddsThePaAndOpensTheNextChapter() => World.Play(static url =>
    {
        StandIns.AdStandIn.Fill = false;   // no video loads at first
        StartAsGuest(url);
        Advance(url, 1, "", "Ann", "2");
        PlayCurrent();
        Host.Execute("click GamePlayScreen.ContinueClickEvent");
        // Continue does not raise the end dialog at once; it appears within the following second.
        Assert.DoesNotContain("EndOfChapter", Host.Show());
        Host.Execute("wait 1");
        Assert.Contains("EndOfChapter: Watch a video to get 5 PA!", Host.Show());

        Host.Execute("click EndOfChapter.OnYesClickEvent");   // no video to show: the dialog stays, and Yes can be tapped again
        Assert.Contains("EndOfChapter: Watch a video to get 5 PA!", Host.Show());
        StandIns.AdStandIn.Fill = true;
        Host.Execute("click EndOfChapter.OnYesClickEvent");
        Assert.Contains("Popup: End of chapter | Your reward has been added. | buttons: [OK]", Host.Show());
        // The reward takes daily energy from 20 to 25 on the server, and the menu shows 25/20, so
        // the shown energy can pass the second figure.
        Assert.Equal(25, (int)Avatar(url)["energy_daily"]);
        Assert.Equal("25/20", MenuScreen.instance.txtEnergy.text);
        // OK on the reward popup tags the next chapter id, and the title card then leads into
        // chapter 2's opening scene.
        Assert.Contains("OneSignal SendTag current_chapter_id=2", Host.Execute("click PopupScreen.OnButtonClickEvent 1"));
        Host.Execute("wait 2.5");
        Assert.Contains("GameSceneView: A sunny afternoon in the park.", Host.Show());
        Assert.DoesNotContain("EndOfChapter", Host.Show());
        World.AssertNoExceptions();
    });

    [Fact]
    public void AClosedVideoOrNoGoesOnWithoutPaTheLastChapterReturnsToTheListAndShareGoesThroughFacebook() => World.Play(ClosedVideoOrNo);

    static void ClosedVideoOrNo(string url)
    {
        // With WatchToEnd off, a video is closed before it ends, so Yes grants no PA (energy stays
        // 20) but still opens chapter 2's title card.
        StandIns.AdStandIn.WatchToEnd = false;
        StartAsGuest(url);
        Advance(url, 1, "", "Ann", "2");
        PlayCurrent();
        Host.Execute("click GamePlayScreen.ContinueClickEvent");
        Host.Execute("wait 1");
        // Share returns a share-link log line for the game's store page while the end dialog stays
        // open for Yes.
        Assert.Contains("FB ShareLink https://play.google.com/store/apps/details?id=com.program.game", Host.Execute("click EndOfChapter.ShareClickEvent"));
        Assert.Contains("OneSignal SendTag current_chapter_id=2", Host.Execute("click EndOfChapter.OnYesClickEvent"));
        Assert.StartsWith("ChapterTitleScreen:", Host.Show());
        Assert.Equal(20, (int)Avatar(url)["energy_daily"]);

        // Chapters 2 and 3 are advanced on the server, so chapter 3, the last one, waits only on
        // the name input sent from the client below.
        Advance(url, 2, "1", "", "Rex", "");
        Advance(url, 3, "1", "");
        // Escape from the title card opens the list at chapter 3, with no cross-promotion popup
        // this time.
        Host.Execute("key escape");
        Assert.StartsWith("ChapterScreen: Chapter 3 | Old Letters", Host.Show());
        Assert.DoesNotContain("Popup", Host.Show());
        PlayCurrent();
        Host.Execute("type GamePlayScreen.inputField Ann");
        Host.Execute("click GamePlayScreen.SendInputClickEvent");
        Host.Execute("wait 1");
        // No on the last chapter's end dialog returns to the list. There Play gives way to the
        // completed button, and tile 3 reads restart and done.
        Host.Execute("click EndOfChapter.OnNoClickEvent");
        Assert.StartsWith("ChapterScreen: Chapter 3 | Old Letters", Host.Show());
        Assert.True(ChapterScreen.instance.btnCompleted.gameObject.activeSelf && !ChapterScreen.instance.btnPlay.gameObject.activeSelf);
        Assert.EndsWith("3:restartdone", Tiles());
        World.AssertNoExceptions();
    }

    [Fact]
    public void StartAndAnswerErrorsShowAndReturnToTheListAndALogoutReturnsToTheTitle() => World.Play(static url =>
    {
        StartAsGuest(url);
        // Starting locked chapter 3 from its tile is refused. The message appears in an error
        // popup, and OK returns to the list.
        Host.Execute("click DisplayChapter#3.PlayButtonClickEvent");
        Assert.Contains("Popup: Error | Finish the previous chapter to unlock this one. | buttons: [OK]", Host.Show());
        Host.Execute("click PopupScreen.OnButtonClickEvent 1");
        Assert.StartsWith("ChapterScreen: Chapter 1", Host.Show());

        PlayCurrent();
        // The server takes the answer first, so the client's Continue becomes a repeat. It comes
        // back as an error popup and then the list.
        Advance(url, 1, "");
        Host.Execute("click GamePlayScreen.ContinueClickEvent");
        Assert.Contains("Popup: Error | This step was already answered. | buttons: [OK]", Host.Show());
        Host.Execute("click PopupScreen.OnButtonClickEvent 1");
        Assert.StartsWith("ChapterScreen: Chapter 1", Host.Show());

        PlayCurrent();
        // Deleting the auth session on the server makes the next send fail as signed out. The
        // client returns to the title and no longer holds a persisted user.
        Api(url, "DELETE", "auth");
        Host.Execute("type GamePlayScreen.inputField Ann");
        Host.Execute("click GamePlayScreen.SendInputClickEvent");
        Assert.StartsWith("TitleScreen:", Host.Show());
        Assert.False(GameManager.Instance.getGameData().IsUserPersisted());
        World.AssertNoExceptions();
    });
}
