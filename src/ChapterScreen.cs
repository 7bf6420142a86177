/*
 * Runs the chapter home screen. CustomInit clears the old rows and calls BuildChaptersPageView,
 * which GETs the chapter groups. The callback stores the current chapter and the groups, updates
 * energy and ads, and then either builds one pooled season row per group or, when autostart was
 * requested and the chapter is unfinished, starts the chapter with a PUT and switches game state.
 * Once the rows are built, Enable runs 0.25 s later to show the screen, hide the loader, force the
 * layouts to rebuild and load chest rewards. The static isOpenChildObject decides whether Escape
 * asks to log out, closes a popup or does nothing.
 */
using System.Collections.Generic;
using Assets.Scripts.Api;
using Assets.Scripts.Helpers;
using ThirdParty.Facebook;
using UnityEngine;
using UnityEngine.UI;

public class ChapterScreen : MonoBehaviour
{
	#region PUBLIC_VARIABLES

	public static ChapterScreen instance = null;

	/// <summary>
	/// Static. Taken from the list reply, then overwritten by the start reply's avatar chapter_id
	/// before StartChapter uses it.
	/// </summary>
	public static int currentChapterId = 0;

    /// <summary>
    /// Set by CustomInit(1) and used once: every list reply resets it to false.
    /// </summary>
    public bool initParamAutostartChapter = false;

    [SerializeField]
    private Image chestImage;
    public GameObject chestAnimation;

    public Image imgBGTopPanel, logo;
    public Image imgCharcterTopPanel;
    public Text txtChapterDesc1TopPanel, txtChapterDesc2TopPanel;
    public AspectRatioFitter bgRatio;
    public GameObject chapterObject;

    public Transform chapterObjectParent;
    /// <summary>
    /// Static, looked up once in Awake. AlreadyHaveWelsanoAccount reads its height to place its
    /// panel.
    /// </summary>
    public static RectTransform canvas;

    /// <summary>
    /// Current chapter from the last list reply. The title, slug, completed flag and play buttons
    /// all come from it.
    /// </summary>
    [HideInInspector] public ChaptersGroupResponse.Chapter currentChapterData;

    public Button btnPlay, btnCompleted;

	#endregion PUBLIC_VARIABLES

	#region PRIVATE_VARIABLES

    /// <summary>
    /// Replaced by the reply's own list object, so ClearCurrentData's Clear empties that list.
    /// </summary>
    List<ChaptersGroupResponse.Items> itemsData = new List<ChaptersGroupResponse.Items>();
    /// <summary>
    /// Spawned season rows, one per itemsData entry, kept so ClearCurrentData can clear and destroy
    /// them.
    /// </summary>
    List<GameObject> seasonsList = new List<GameObject>();

	#endregion PRIVATE_VARIABLES

	#region UNITY_CALLBACKS

	/// <summary>
	/// GameObject.Find needs an active object named "UICanvas". If none exists, .transform on the
	/// null result throws here.
	/// </summary>
	void Awake()
	{
		instance = this;

        ActionEvents.OnLoadGameData += OnLoadGameData;
        ActionEvents.OnLogoutPlayer += OnLogoutPlayer;

        // The chest handler unsubscribes itself on its first call. Since only Awake subscribes it,
        // the chest animation can start once per instance.
        ActionEvents.OnChestRewardAvailable += HandleOnChestRewardAvailable;

		canvas = GameObject.Find ("UICanvas").transform.GetComponent<RectTransform> ();
		
		EnableDisableObject(false);
	}

    /// <summary>
    /// Each time the screen becomes active, the character image is reset to the fixed anchored
    /// position (-155, 53, 0).
    /// </summary>
    private void OnEnable()
    {
        imgCharcterTopPanel.GetComponent<RectTransform>().anchoredPosition3D = new Vector3(-155, 53, 0);   
    }

	#endregion UNITY_CALLBACKS

	#region CUSTOM_FUNCTIONS

    /// <summary>
    /// Every show, including the one from Enable, also runs the day-based rate-us check.
    /// </summary>
    public void EnableDisableObject(bool value)
    {
        this.gameObject.SetActive(value);

        if (value)
        {
            RateUs.SharedInstance.ShowRateUsOnDayBasis();
        }
    }

    /// <summary>
    /// Static flag. Menu and Settings clicks set it; UpdateOpenChildObject, logout and Facebook
    /// login clear it. Update reads it to route Escape.
    /// </summary>
    public static bool isOpenChildObject = false;

    private void OnLoadGameData()
	{
        // Each aspect ratio is set only when its sprite loaded. For example, a 1080×540 background
        // gives 2.0.
        imgBGTopPanel.sprite = Resources.Load<Sprite>("Default/chapter-background");
        if (imgBGTopPanel.sprite != null)
            bgRatio.aspectRatio = (float)imgBGTopPanel.sprite.texture.width / (float)imgBGTopPanel.sprite.texture.height;

        logo.sprite = Resources.Load<Sprite>("Default/logo");
        if (logo.sprite != null)
            logo.GetComponent<AspectRatioFitter>().aspectRatio = (float)logo.sprite.texture.width / (float)logo.sprite.texture.height;

		imgCharcterTopPanel.sprite = Resources.Load<Sprite>("Default/npc-default");

        chestImage.sprite = Resources.Load<Sprite>("Default/closed");
	}

    /// <summary>
    /// Logout drops the rows and texts and also clears the child flag, so the next session starts
    /// with Escape routed to this screen.
    /// </summary>
    private void OnLogoutPlayer()
    {
        ClearCurrentData();

        isOpenChildObject = false;
    }

	/// <summary>
	/// Shows the loader and GETs the list without attributes. On the row path, the loader is hidden
	/// by Enable 0.25 s later. The logged-out and error returns leave the loader as it is.
	/// </summary>
	public void BuildChaptersPageView()
	{
        LoadingPanel.instance.EnableDisableObject(true);

        var requestData = new CSRequestHelper
        {
            Uri = RestApi.getAPI_GetChaptersGroupList(),
            Method = Constants.JSON_GET_METHOD,
            Headers = GameManager.Instance.getGameData().buildAuthDict()
        };


        ClientServerManager.SendServerCall(requestData, delegate(string response) {
            var apiResponse = JsonUtility.FromJson<ChaptersGroupResponse.RootObject>(response);
            // The logged-out check comes first, so a logged-out reply returns without showing its
            // errors.
            if (GameManager.Instance.Response_IsLoggedOut(apiResponse)) { return;}

            if (GameManager.Instance.Response_HasErrors(apiResponse))
            {
                GameManager.Instance.Response_ShowErrors(nameof(RestApi.getAPI_GetChaptersGroupList), apiResponse);
                return;
            }

            currentChapterId = apiResponse.payload.chapter.id;

            itemsData = apiResponse.payload.items;

            currentChapterData = apiResponse.payload.chapter;

            GameManager.Instance.getGameData().UpdateEnergyInfo(apiResponse.session.avatar.energy_daily, apiResponse.session.avatar.energy_premium);
            GameManager.Instance.UpdateSessionAdsData(apiResponse.session.ads);

            // The chapter autostarts only when autostart was requested and the chapter is not
            // completed. For example, autostart true with completed false enters the chapter;
            // autostart true with completed true shows the list instead.
            if (!initParamAutostartChapter || currentChapterData.completed)
            {
                PromoteGame.instance.DisplayPromoteData(apiResponse.payload.promote);
                DisplayMiddlePanelData();
            }
            else
            {
                _EnterCurrentChapter();
            }

            // Reset after either branch so later refreshes never autostart.
            initParamAutostartChapter = false;

            // The splash background is turned on in both branches. On the list path, Enable turns
            // it off again.
            LoadingPanel.instance.EnableSplashBackground(true);
        }, isAttributesNeeded: false);
	}

    public void MenuButtonClickEvent()
    {
        isOpenChildObject = true; 

        AudioManager.Instance.PlayButtonClickedSound();

        MenuScreen.instance.OpenMenuScreen();
	}

	public void SettingsButtonClickEvent()
	{
        isOpenChildObject = true; 

        AudioManager.Instance.PlayButtonClickedSound();

        SettingsScreen.instance.OpenSettingsScreen();
	}

	public void PlayButtonClickEvent()
	{
		AudioManager.Instance.PlayButtonClickedSound();

		_EnterCurrentChapter();
	}

    /// <summary>
    /// PUTs the chapter-start request for currentChapterId. On success it takes the chapter ID from
    /// the avatar, which may differ from the one sent, and then switches state.
    /// </summary>
    void _EnterCurrentChapter()
    {
        var requestData = new CSRequestHelper
        {
            Uri = RestApi.getAPI_ChapterStart(currentChapterId),
            Method = Constants.JSON_PUT_METHOD,
            Headers = GameManager.Instance.getGameData().buildAuthDict()
        };

        ClientServerManager.SendServerCall(requestData, delegate (string response) {
            var apiResponse = JsonUtility.FromJson<ChapterDataResponse.RootObject>(response);
            if (GameManager.Instance.Response_IsLoggedOut(apiResponse)) { return; }

            if (GameManager.Instance.Response_HasErrors(apiResponse))
            {
                GameManager.Instance.Response_ShowErrors(nameof(RestApi.getAPI_ChapterStart), apiResponse);
                return;
            }

            currentChapterId = apiResponse.session.avatar.chapter_id;

            StartChapter();
        });
    }

	void StartChapter()
	{
        // The slug and title still come from currentChapterData, so a list reply must have arrived
        // before any chapter starts.
        GameManager.Instance.SwitchTo(GameManager.GAMESTATE_CHAPTER_TITLE, currentChapterId, currentChapterData.slug, currentChapterData.title);
        AudioManager.Instance.PlayGamePlayMusic();
    }

    public void DisplayMiddlePanelData()
    {
		// One row is spawned per group. Each row's scale and position are reset after SetParent so
		// it lays out at its natural size.
		for (int i = 0; i < itemsData.Count; i++)
		{
			var dataObject = Spawner.Spawn ("SeasonData");

            DisplaySeason display = dataObject.GetComponent<DisplaySeason>();
            display.DisplaySeasonData(itemsData[i].groupName, itemsData[i].items);

            dataObject.transform.SetParent(chapterObjectParent);
            dataObject.transform.localScale = new Vector2(1, 1);
            dataObject.transform.localPosition = Vector3.zero;

            seasonsList.Add(dataObject);
		}

        // After the rows are added, the promo object is moved to sibling index 1 within its
        // parent.
        PromoteGame.instance.transform.SetSiblingIndex(1);

        CurrentChapterDataDisplay();

        // Enable is invoked by name after 0.25 s of scaled time, leaving time for the spawned rows
        // to be added before the layout is rebuilt.
        Invoke("Enable", .25f);
    }

    /// <summary>
    /// Updates the canvases, runs both layout axes explicitly, then toggles enabled so the group is
    /// rebuilt with the new children.
    /// </summary>
    void ForceVerticalLayoutGroupToRecalc(VerticalLayoutGroup vlg)
    {
        Canvas.ForceUpdateCanvases();
        vlg.CalculateLayoutInputHorizontal();
        vlg.CalculateLayoutInputVertical();
        vlg.SetLayoutHorizontal();
        vlg.SetLayoutVertical();
        vlg.enabled = false;
        vlg.enabled = true;
    }

    void Enable()
    {
        PromoteGame.instance.EnableDisableObject(true);
        this.EnableDisableObject(true);
        LoadingPanel.instance.EnableSplashBackground(false);
        LoadingPanel.instance.EnableDisableObject(false);

        // The inner group is rebuilt before its parent's group, so the outer one sizes itself from
        // the inner group's new height.
        VerticalLayoutGroup vlg = chapterObjectParent.GetComponent<VerticalLayoutGroup>();
        ForceVerticalLayoutGroupToRecalc(vlg);
        VerticalLayoutGroup vlgP = chapterObjectParent.transform.parent.GetComponent<VerticalLayoutGroup>();
        ForceVerticalLayoutGroupToRecalc(vlgP);
        FreeApScreen.instance.LoadChestRewards();
    }

    public void CurrentChapterDataDisplay()
    {
        string defText = LocalizationManager.SharedInstance.GetValueForKey("CHAPTER_SLUG");
        // Only the exact token "{{ slug }}" is replaced. For example, a template "Chapter {{ slug
        // }}" with slug "3" becomes "Chapter 3".
        defText = defText.Replace("{{ slug }}", currentChapterData.slug);
        txtChapterDesc1TopPanel.text = defText;
        txtChapterDesc2TopPanel.text = "" + currentChapterData.title;

        // Exactly one of Play or Completed is visible, chosen by the chapter's completed flag.
        if (currentChapterData.completed)
        {
            btnPlay.gameObject.SetActive(false);
            btnCompleted.gameObject.SetActive(true);
        }
        else
        {
            btnPlay.gameObject.SetActive(true);
            btnCompleted.gameObject.SetActive(false);
        }

    }

    /// <summary>
    /// Null or empty input gives "". Otherwise the first char is uppercased with the current
    /// culture, so "hello" becomes "Hello".
    /// </summary>
    public static string FirstCharToUpper(string s)
    {
        if (string.IsNullOrEmpty(s))
            return string.Empty;
        return char.ToUpper(s[0]) + s.Substring(1);
    }

    public void ClearCurrentData()
    {
        txtChapterDesc1TopPanel.text = string.Empty;
        txtChapterDesc2TopPanel.text = string.Empty;

        // Every row's data is cleared in one pass before any row is destroyed in a second pass.
        for (int i = 0; i < seasonsList.Count; i++)
        {
            DisplaySeason display = seasonsList[i].GetComponent<DisplaySeason>();
            display.ClearCurrentData();
        }

        for (int i = 0; i < seasonsList.Count; i++)
        {
            Spawner.Destroy(seasonsList[i]);

            seasonsList[i].transform.parent = null;
        }

        seasonsList.Clear();
        itemsData.Clear();
    }

	/// <summary>
	/// valueParam 1 requests autostart, and 2 also shows the cross-promo interstitial. If the ad is
	/// already loaded, it shows after 1 s; otherwise OnAdLoaded is assigned, replacing any earlier
	/// handler. Any other value only rebuilds the list.
	/// </summary>
	public void CustomInit(int valueParam = 0)
	{
        initParamAutostartChapter = valueParam == 1;

        // The promo stays hidden until Enable shows it with the new rows.
        PromoteGame.instance.EnableDisableObject(false);

        ClearCurrentData();
        
        BuildChaptersPageView();

        if (valueParam == 2)
        {
            if (CrossPromoInterstitial.IsLoaded())
            {
                Invoke("ShowCrossPromo", 1);
            }
            else
            {
                CrossPromoInterstitial.OnAdLoaded = ShowCrossPromo;
            }
        }
	}

    void ShowCrossPromo()
    {
        CrossPromoInterstitial.ShowInterstitial();
    }

    /// <summary>
    /// Logs out by delegating to the settings screen's logout handler.
    /// </summary>
    public void PopupCallback()
    {
        SettingsScreen.instance.LogoutClickEvent();
    }

	#endregion CUSTOM_FUNCTIONS

	#region UNITY_CALLBACKS

	/// <summary>
	/// Escape with no child open and no popup asks to log out. With no child open but a popup
	/// showing, it closes the popup. While a child is open, nothing happens here.
	/// </summary>
	void Update()
	{
		if (Input.GetKeyDown(KeyCode.Escape))
		{
            if (!isOpenChildObject && !PopupScreen.instance.PopupState())
            {
                BackEvent();
            }
            else if (!isOpenChildObject && PopupScreen.instance.PopupState())
            {
                PopupScreen.instance.EnableDisableObject(false);
            }
		}

	}

	public void UpdateOpenChildObject()
	{
		isOpenChildObject = false;
	}

    /// <summary>
    /// Opens the logout confirmation popup with this screen passed as its owner.
    /// </summary>
    void BackEvent()
	{
		PopupScreen.instance.DisplayPopupClickEvent(LocalizationManager.SharedInstance.GetValueForKey ("LOG_OUT"), 
                                                    LocalizationManager.SharedInstance.GetValueForKey ("LOGOUT_TEXT"), this, false, true);
	}

    void HandleOnChestRewardAvailable()
    {
        // Unsubscribed before animating, so repeated notifications cannot stack tweens.
        ActionEvents.OnChestRewardAvailable -= HandleOnChestRewardAvailable;
        chestAnimation.SetActive(true);

        // The child bobs 15 units on local Y and its own child pulses to scale 1.1. Both loop
        // ping-pong every 1.5 s in unscaled time.
        iTween.MoveBy(chestAnimation.transform.GetChild(0).gameObject, iTween.Hash("y", 15, "time", 1.5f, "space", Space.Self, 
            "easetype", iTween.EaseType.easeInElastic, "looptype", iTween.LoopType.pingPong, "ignoretimescale", true, "islocal", true));

        iTween.ScaleTo(chestAnimation.transform.GetChild(0).GetChild(0).gameObject, iTween.Hash("scale", new Vector3(1.1f, 1.1f, 0),
            "time", 1.5f, "easetype", iTween.EaseType.easeInOutQuint, "looptype", iTween.LoopType.pingPong, "ignoretimescale", true, "islocal", true));
    }

    /// <summary>
    /// Hides the chest and opens free AP through the menu. Because the chest handler was removed,
    /// the chest will not come back for this instance.
    /// </summary>
    public void OnChestIconClickEvent()
    {
        chestAnimation.SetActive(false);

        MenuScreen.instance.FreeApClickEvent();
    }

    #endregion UNITY_CALLBACKS
}
