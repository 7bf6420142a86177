/*
 * Runs the end-of-chapter dialog that offers a rewarded video for points before moving on.
 * OnChapterEnded fills the reward text from the big config and shows the dialog two seconds later.
 * Yes subscribes to the mediation events and requests a video. A full view asks the server to
 * grant the reward and shows a popup whose button moves on, while closing the video moves on at
 * once. No, a closed video and the reward popup each call LoadNextChapter, which opens the chapter
 * list or the title screen of nextChapterValue, and then hide the dialog.
 */
using UnityEngine;
using UnityEngine.UI;
using Assets.Scripts.Api;
using Assets.Scripts.Helpers;
using ThirdParty.Facebook;
using ThirdParty.Analytics;
using ThirdParty.Mediation;
using DG.Tweening;
using Proyecto26;


public class EndOfChapter : MonoBehaviour
{
    public static EndOfChapter Instance;
    public Image imgDlgBackground;

    [SerializeField] Text rewardText;

    /// <summary>
    /// Read only when the player leaves the dialog, so it must be set before then.
    /// </summary>
    public int nextChapterValue = -1;// -1 == load chapterlist, any other value == load that chapter id


    void Awake()
    {
        Instance = this;
        EnableDisable(false);
    }

    public void OnChapterEnded()
    {
        //rewardText Initialization:
        ConfigBig.RootObject config = GameManager.Instance.getGameData().GetBigConfig();
        // Example: with the config's chapter reward at 5, "{{ pa }}" in the localized text becomes
        // "5".
        rewardText.text = LocalizationManager.SharedInstance.GetValueForKey("WATCH_VIDEO_CHAPTER_END", false).Replace("{{ pa }}", config.payload.game.ux.plugins.rewards.gameplay.chapter.ToString());
        Invoke("_EnableObj", 2f);
    }

    public void OnNoClickEvent()
    {
        // No Ads
        AudioManager.Instance.PlayButtonClickedSound(null);
        // Chapter switch is requested before the dialog hides itself.
        LoadNextChapter();
        EnableDisable(false);
    }

    public void OnYesClickEvent()
    {
        // Yes Ads
        AudioManager.Instance.PlayButtonClickedSound(null);
        // Both handlers are added on every Yes click and removed when the video completes or
        // closes, or does not show.
        MediationManager.Instance.OnRewardedVideoWatchedCompletely += HandleOnVideoWatched;
        MediationManager.Instance.OnRewardedVideoClosed += HandleOnVideoClosed;

        // The analytics start event is sent only if the video actually begins showing. If it does
        // not, the dialog stays open.
        if (MediationManager.Instance.ShowRewardedVideo(GameManager.Instance.getGameData().GetUserId().ToString(), "end_of_chapter"))
        {
            AnalyticsManager.Instance.TrackContentEvent("rewardVideo_start", "At End of Chapter");
        }
        else
        {
            MediationManager.Instance.OnRewardedVideoWatchedCompletely -= HandleOnVideoWatched;
            MediationManager.Instance.OnRewardedVideoClosed -= HandleOnVideoClosed;
        }
    }

    public void ShareClickEvent()
    {
        AudioManager.Instance.PlayButtonClickedSound(null);
        FBManager.Instance.ShareScreenshot();
    }


    void AwardUserForVideo()
    {
        // Authorized GET to the rewarded-video endpoint, using headers built from the current
        // session.
        CSRequestHelper request = new CSRequestHelper
        {
            Uri = RestApi.GetAPI_AddPAForRewardedVideo(),
            Method = "GET",
            Headers = GameManager.Instance.getGameData().buildAuthDict()
        };

        ClientServerManager.SendServerCall<string>(request, delegate (string response)
        {
            AddPARewardedVideoResponse.RootObject res = JsonUtility.FromJson<AddPARewardedVideoResponse.RootObject>(response);
            // Logged-out responses return silently and error responses show their errors; in both
            // cases the dialog stays open and no chapter is loaded.
            if ((GameManager.Instance.Response_IsLoggedOut(res)))
            {
                return;
            }


            if (GameManager.Instance.Response_HasErrors(res))
            {
                GameManager.Instance.Response_ShowErrors("GetAPI_AddPAForRewardedVideo", res, true);
                return;
            }

            // Energy and ads data are applied before the popup, so the new totals are in place
            // when the player continues.
            GameManager.Instance.getGameData().UpdateEnergyInfo(res.session.avatar.energy_daily, res.session.avatar.energy_premium);
            GameManager.Instance.UpdateSessionAdsData(res.session.ads);


            PopupScreen.instance.DisplayPopupClickEvent(LocalizationManager.SharedInstance.GetValueForKey("END_OF_CHAPTER", false), LocalizationManager.SharedInstance.GetValueForKey("END_OF_CHAPTER_REWARD_AWARDED", false), (int buttonId) =>
            {
                // Moves on only after a popup button is pressed; the button id is ignored, so
                // every button has the same effect.
                LoadNextChapter();
                EnableDisable(false);

            }, true, true);

        }, true, false);

    }

    void HandleOnVideoWatched()
    {
        // Unsubscribing first means a later Closed event for the same video no longer reaches
        // HandleOnVideoClosed, so the chapter is not loaded twice.
        MediationManager.Instance.OnRewardedVideoWatchedCompletely -= HandleOnVideoWatched;
        MediationManager.Instance.OnRewardedVideoClosed -= HandleOnVideoClosed;
        AwardUserForVideo();
        AnalyticsManager.Instance.TrackContentEvent("rewardVideo_completed", "At End of Chapter");
    }
    void HandleOnVideoClosed()
    {
        MediationManager.Instance.OnRewardedVideoWatchedCompletely -= HandleOnVideoWatched;
        MediationManager.Instance.OnRewardedVideoClosed -= HandleOnVideoClosed;
        LoadNextChapter();
        EnableDisable(false);
        AnalyticsManager.Instance.TrackContentEvent("rewardVideo_closed", "At End of Chapter");
    }

    void LoadNextChapter()
    {
        if (nextChapterValue == -1)
            GameManager.Instance.SwitchTo(GameManager.GAMESTATE_CHAPTERS, 0, string.Empty, string.Empty);
        else
            GameManager.Instance.SwitchTo(GameManager.GAMESTATE_CHAPTER_TITLE, nextChapterValue, string.Empty, string.Empty);

    }

    public void EnableDisable(bool value)
    {
        gameObject.SetActive(value);
        if (value)
        {
            // The background sprite is loaded from Resources each time the dialog is shown.
            imgDlgBackground.sprite = Resources.Load<Sprite>("Default/chapter-background");
        }
    }

    /// <summary>
    /// Parameterless target for the name-based Invoke in OnChapterEnded.
    /// </summary>
    void _EnableObj()
    {
        EnableDisable(true);
    }

}
