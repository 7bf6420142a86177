/*
 * Runs a free-energy screen with three chests: a daily reward, a random chest and a calendar
 * chest, each with a countdown fetched from the server. LoadChestRewards sends the three timer
 * requests, and their callbacks store the seconds left and set the loaded flags that Update needs
 * before it counts down and swaps the timer text for the OPEN label. Click handlers act only once
 * a chest's flag is set and its timer is at or below zero, optionally through a rewarded video
 * whose completed and closed events are attached just before the video and detached by whichever
 * handler runs. A successful open request starts a chain of chest-animation coroutines that
 * reloads chest state and finally turns native ad clicks back on. OpenFreeAppScreen and
 * CloseClickEvent slide and fade the panel between its hidden offset and its shown position.
 */
using System;
using System.Collections;
using System.Collections.Generic;
using Assets.Scripts.Api;
using Assets.Scripts.Helpers;
using DG.Tweening;
using ThirdParty.Analytics;
using ThirdParty.Mediation;
using UnityEngine;
using UnityEngine.UI;

public class FreeApScreen : MonoBehaviour
{
	/// <summary>
	/// Assigned in Awake, so it refers to the most recently awakened screen.
	/// </summary>
	public static FreeApScreen instance;
	public AspectRatioFitter bgRatio;
	public Image bg;
	public Image imgCharcter;

	[SerializeField] private Text dailyRewardAmountText;
	[SerializeField] private Text dailyRewardTimerText;
	[SerializeField] private Image dailyRewardChestImage;

	[SerializeField] private Text randomChestAmountText;
	[SerializeField] private Text randomeChestTimerText;
	[SerializeField] private Image randomChestImage;

	[SerializeField] private GameObject rewardPrefab;
	[SerializeField] private Transform rewardListConent;
	[SerializeField] private GameObject rewardPopup;
	[SerializeField] private GameObject chestParticle;
	[SerializeField] private Transform freeAppParent;

	// Calendar UI
	[SerializeField] private Image calendarBg;
	[SerializeField] private Image calendarChestImage;
	[SerializeField] private Text txtCalendarRewardName;
	[SerializeField] private Text txtCalendarRewardAmount;
	[SerializeField] private Text txtCalendarRewardBonus;
	[SerializeField] private Text txtCalendarTimer;
	[SerializeField] private GameObject calendarRewardNormalPrefab;
	[SerializeField] private GameObject calendarRewardGrayPrefab;
	[SerializeField] private Transform calendarRewardParent;
	[SerializeField] private Transform bannerAdParent;

	/// <summary>
	/// Seconds left until the daily chest opens, taken from the server; Update subtracts frame time
	/// from it and reads it only while isDailyRewardLoaded is true.
	/// </summary>
	private float dailyRewardTimer;
	private float randomChestTimer;
	/// <summary>
	/// Set only after a successful timer response and cleared in OnDisable, so Update and the open
	/// handler ignore the timer until a fresh response arrives.
	/// </summary>
	private bool isDailyRewardLoaded;
	private bool isRandomChestLoaded;

	/// <summary>
	/// Set by LoadChestImages after game data loads; until then Update and the calendar callback
	/// leave the chest sprites untouched.
	/// </summary>
	private bool isChestImageLoaded;
	/// <summary>
	/// Update sets it true while both the random chest and the calendar chest are ready;
	/// OpenSafeWinsClickEvent then shows an error popup instead of opening the random chest.
	/// </summary>
	private bool currentGrayScale;

	[Header("Gray Scaled Objects")]
	[SerializeField] private Image[] grayScaleImages;
	[SerializeField] private Text[] grayScaleTexts;
	/// <summary>
	/// Original colors of the gray-scale targets, captured in Awake and matched by index to
	/// grayScaleImages and grayScaleTexts.
	/// </summary>
	private Color[] imageColors;
	private Color[] textColors;

	private RectTransform rectTransform;
	/// <summary>
	/// The panel rests 400 units below its shown y of 0 and slides between the two positions.
	/// </summary>
	private Vector2 hiddenPosition = new Vector2(0f, -400f);

	/// <summary>
	/// Set only once a calendar response passes the logout and error checks; LoadCalendarChest
	/// returns early while it is true, and ShowPreRewardAnimation clears it to force a refetch
	/// after a claim.
	/// </summary>
	private bool isCalendarChestLoaded;
	/// <summary>
	/// Read only behind isCalendarChestLoaded, which is set after the payload has passed the logout
	/// and error checks.
	/// </summary>
	private CalendarResponse.Payload calendarPayload;
	float calendarTimer;
	/// <summary>
	/// Built by OpenFreeAppScreen when null and disposed in OnDisable; the popup and video paths
	/// turn its clicks off, and ResetAnim, the video closed handlers and popup callbacks turn them
	/// back on.
	/// </summary>
	private GameObject nativeAdGO;

	public CanvasGroup canvasGroup;

	[SerializeField] private GameObject rewardAnimation;
	[SerializeField] private Image chestOpened;
	[SerializeField] private Image chestClosed;

	/// <summary>
	/// The event subscription made here lasts across later deactivations until OnDestroy; the
	/// object then hides itself and snapshots the gray-scale colors before anything recolors them.
	/// </summary>
	private void Awake()
	{
		instance = this;
		rectTransform = GetComponent<RectTransform>();
		ActionEvents.OnLoadGameData += OnLoadGameData;
		EnableDisableObject(false);
		InitGrayScaleColors();
	}

	private void OnDestroy()
	{
		ActionEvents.OnLoadGameData -= OnLoadGameData;
	}

	/// <summary>
	/// Clearing the loaded flags makes a reopened screen wait for fresh timer responses instead of
	/// counting down a stale value, with the loading text shown meanwhile.
	/// </summary>
	private void OnDisable()
	{
		if (isDailyRewardLoaded && dailyRewardTimerText != null)
		{
			isDailyRewardLoaded = false;
			dailyRewardTimerText.text = LocalizationManager.SharedInstance.GetValueForKey("LOADING3");
		}

		if (isRandomChestLoaded && dailyRewardTimerText != null)
		{
			isRandomChestLoaded = false;
			randomeChestTimerText.text = LocalizationManager.SharedInstance.GetValueForKey("LOADING3");
		}

		// if the free app banner is not disabled (destroyed), destroy it.
		if (nativeAdGO != null)
		{
			// The field is nulled after disposal so the next OpenFreeAppScreen builds a new ad.
			nativeAdGO.GetComponent<NativeAdView>().DisposeAd();
			nativeAdGO = null;
		}
	}

	/// <summary>
	/// Each timer is shown truncated to whole seconds and then reduced by frame time; for example
	/// 59.7 shows 00:00:59 and, after a 0.02 s frame, becomes 59.68. At or below zero a timer stops
	/// decreasing and the OPEN label is written every frame.
	/// </summary>
	void Update()
	{
		if (isDailyRewardLoaded)
		{
			// check to see if timer is less than/equal to 0
			if (dailyRewardTimer > 0)
			{
				dailyRewardTimerText.text = ConvertSecondsToTimeString((int)dailyRewardTimer);
				dailyRewardTimer -= Time.deltaTime;
				if (isChestImageLoaded)
				{
					// A chest that is still counting down shows the opened sprite, and switches to
					// the closed sprite once it is ready.
					dailyRewardChestImage.sprite = Resources.Load<Sprite>("Default/opened");
				}
			}
			else
			{
				dailyRewardTimerText.text = LocalizationManager.SharedInstance.GetValueForKey("OPEN");
				if (isChestImageLoaded)
				{
					dailyRewardChestImage.sprite = Resources.Load<Sprite>("Default/closed");
				}
			}
		}

		if (isRandomChestLoaded)
		{
			if (randomChestTimer > 0)
			{
				randomeChestTimerText.text = ConvertSecondsToTimeString((int)randomChestTimer);
				randomChestTimer -= Time.deltaTime;
				if (isChestImageLoaded)
				{
					randomChestImage.sprite = Resources.Load<Sprite>("Default/opened");
				}
			}
			else
			{
				randomeChestTimerText.text = LocalizationManager.SharedInstance.GetValueForKey("OPEN");

				if (isChestImageLoaded)
				{
					randomChestImage.sprite = Resources.Load<Sprite>("Default/closed");
				}

				// if calendar open timer is less than or equal to 0 set to gray
				if (isCalendarChestLoaded && calendarTimer <= 0)
				{
					// This branch runs only while the random chest is ready, so the flag keeps its
					// last value while the random chest counts down.
					SetGrayScale(true);
				}
				else
				{
					SetGrayScale(false);
				}

			}
		}

		if (isCalendarChestLoaded)
		{
			if (calendarTimer > 0)
			{
				txtCalendarTimer.text = ConvertSecondsToTimeString((int)calendarTimer);
				calendarTimer -= Time.deltaTime;
			}
			else
			{
				txtCalendarTimer.text = LocalizationManager.SharedInstance.GetValueForKey("OPEN");
			}
		}

		// Update runs only while the object is active, so Escape closes the screen only while it
		// is shown.
		if (Input.GetKeyDown(KeyCode.Escape))
		{
			CloseClickEvent();
		}
	}

	public void EnableDisableObject(bool value)
	{
		gameObject.SetActive(value);
	}

	/// <summary>
	/// The aspect ratio is width over height, so a 1920 by 1080 texture gives about 1.78; the
	/// calendar background reuses the same sprite and therefore the same ratio. The panel is then
	/// parked at hiddenPosition and deactivated, ready for OpenFreeAppScreen to slide it in.
	/// </summary>
	private void OnLoadGameData()
	{
		EnableDisableObject(true);
		bg.sprite = Resources.Load<Sprite>("Default/chapter-background");
		if (bg.sprite != null)
		{
			bgRatio.aspectRatio = (float)bg.sprite.texture.width / (float)bg.sprite.texture.height;
		}
		imgCharcter.sprite = Resources.Load<Sprite>("Default/npc-default");
		calendarBg.sprite = bg.sprite;

		if (calendarBg.sprite != null)
		{
			calendarBg.GetComponent<AspectRatioFitter>().aspectRatio = (float)calendarBg.sprite.texture.width / (float)calendarBg.sprite.texture.height;
		}

		rectTransform.anchoredPosition = hiddenPosition;

		EnableDisableObject(false);

		LoadChestImages();
	}

	/// <summary>
	/// The three requests are sent without waiting on each other, so their callbacks can arrive in
	/// any order, and each sets only its own flag; the calendar request is skipped if it is already
	/// loaded.
	/// </summary>
	public void LoadChestRewards()
	{
		LoadDailyReward();
		LoadRandomChest();
		LoadCalendarChest();
	}

	/// <summary>
	/// The flag is set first so that Update and later calendar responses swap chest sprites; if the
	/// calendar response arrived earlier, its sprite is set here because that callback skipped it.
	/// </summary>
	private void LoadChestImages()
	{
		isChestImageLoaded = true;
		chestOpened.sprite = Resources.Load<Sprite>("Default/opened");
		chestClosed.sprite = Resources.Load<Sprite>("Default/closed");

		if (isCalendarChestLoaded)
		{
			if (calendarPayload.current.completed)
			{
				calendarChestImage.sprite = Resources.Load<Sprite>("Default/opened");
			}
			else
			{
				calendarChestImage.sprite = Resources.Load<Sprite>("Default/closed");
			}
		}
	}
	private void LoadDailyReward()
	{
		// The amount comes from config, while the countdown comes from _checkDailyReward.
		dailyRewardAmountText.text =
			GameManager.Instance.getGameData().GetBigConfig().payload.game.ux.player.energy.daily.ToString();

		// check daily reward timer
		_checkDailyReward();
	}

	private void LoadRandomChest()
	{
		var min =
			GameManager.Instance.getGameData().GetBigConfig().payload.game.ux.plugins.gatcha.rewards.energy.amount.min;
		var max =
			GameManager.Instance.getGameData().GetBigConfig().payload.game.ux.plugins.gatcha.rewards.energy.amount.max;

		// For example, min 5 and max 5 shows 5, while min 3 and max 8 shows ??? because the amount
		// is not fixed.
		if (min == max)
		{
			randomChestAmountText.text = max.ToString();
		}
		else
		{
			randomChestAmountText.text = "???";
		}
		// check random chest timer
		_LoadRandomChest();
	}

	private void LoadCalendarChest()
	{
		// do not run this method if calendar chest is already loaded
		if (isCalendarChestLoaded)
		{
			return;
		}

		var csRequestHelper = new CSRequestHelper
		{
			Uri = RestApi.GetAPI_GetCalendarData(),
			Method = "GET",
			Headers = GameManager.Instance.getGameData().buildAuthDict()
		};

		ClientServerManager.SendServerCall(csRequestHelper, (response) =>
		{
			CalendarResponse.RootObject r = JsonUtility.FromJson<CalendarResponse.RootObject>(response);
			calendarPayload = r.payload;

			if (GameManager.Instance.Response_IsLoggedOut(r))
			{
				return;
			}

			if (GameManager.Instance.Response_HasErrors(r))
			{
				GameManager.Instance.Response_ShowErrors("GetAPI_GetCalendarData", r);
				return;
			}

			// ClaimCalendarChestClickEvent needs this at or below zero before it offers the claim.
			calendarTimer = calendarPayload.timer;

			// set current calendar reward
			txtCalendarRewardName.text = calendarPayload.current.name;
			txtCalendarRewardAmount.text = calendarPayload.current.reward.ToString();
			txtCalendarRewardBonus.text = calendarPayload.current.bonus.ToString();
			// The bonus row, two levels above the bonus text, is hidden when the bonus is zero.
			txtCalendarRewardBonus.transform.parent.parent.gameObject.SetActive(calendarPayload.current.bonus != 0);

			// check current reward to see if we should show close or open image
			if (isChestImageLoaded)
			{
				if (calendarPayload.current.completed)
				{
					calendarChestImage.sprite = Resources.Load<Sprite>("Default/opened");
				}
				else
				{
					calendarChestImage.sprite = Resources.Load<Sprite>("Default/closed");
				}
			}

			// clear the children from parent layout, if any
			if (calendarRewardParent.childCount > 0)
			{
				RemoveAllChildren(calendarRewardParent);
			}

			// create the child objects
			for (int i = 0; i < calendarPayload.calendar.Count; i++)
			{
				// Completed days get the gray prefab and the rest get the normal one, in payload
				// order.
				GameObject go = null;

				// check if reward is completed
				if (calendarPayload.calendar[i].completed)
				{
					// create gray scale prefab
					go = Utils.Instantiate(calendarRewardGrayPrefab);
				}
				else
				{
					// create normal prefab
					go = Utils.Instantiate(calendarRewardNormalPrefab);

				}

				// SetParent keeps the world transform by default, so scale and position are reset
				// to sit cleanly in the layout.
				go.transform.SetParent(calendarRewardParent);
				go.transform.localScale = Vector3.one;
				go.transform.localPosition = Vector3.zero;

				// set reward name and amount in child object
				go.GetComponent<CalendarRewardView>().Init(
					calendarPayload.calendar[i].name,
					calendarPayload.calendar[i].reward
				);
			}

			// Set last, so a logged-out or failed response leaves the flag false and the next
			// LoadCalendarChest call tries again.
			isCalendarChestLoaded = true;

		}, true, false);
	}

	private void _checkDailyReward()
	{
		var csRequestHelper = new CSRequestHelper
		{
			Uri = RestApi.getAPI_checkDailyReward(),
			Method = "GET",
			Headers = GameManager.Instance.getGameData().buildAuthDict()
		};

		ClientServerManager.SendServerCall(csRequestHelper, (response) =>
		{
			DailyRewardResponse.Timer.RootObject r =
				JsonUtility.FromJson<DailyRewardResponse.Timer.RootObject>(response);

			if (GameManager.Instance.Response_IsLoggedOut(r))
			{
				return;
			}

			if (GameManager.Instance.Response_HasErrors(r))
			{
				GameManager.Instance.Response_ShowErrors("getAPI_checkDailyReward", r);
				return;
			}

			// Until this response arrives, OpenDailyEarningClickEvent ignores clicks because the
			// flag is still false.
			dailyRewardTimer = r.payload.timer;
			isDailyRewardLoaded = true;
			// ChestRewardIsAvailable is raised only on a response; a timer that reaches
			// zero later in Update does not raise it.
			if (r.payload.timer <= 0)
			{
				ActionEvents.ChestRewardIsAvailable();
				dailyRewardTimerText.text = LocalizationManager.SharedInstance.GetValueForKey("OPEN");
			}
		}, true, false);
	}

	/// <summary>
	/// Unlike the daily and calendar loaders, a response that parses to null offers a retry that
	/// sends this same request again.
	/// </summary>
	private void _LoadRandomChest()
	{
		var csRequestHelper = new CSRequestHelper
		{
			Uri = RestApi.getAPI_checkRandomChest(),
			Method = "GET",
			Headers = GameManager.Instance.getGameData().buildAuthDict()
		};

		ClientServerManager.SendServerCall(csRequestHelper, (response) =>
		{
			RandomChestResponse.Timer.RootObject r =
				JsonUtility.FromJson<RandomChestResponse.Timer.RootObject>(response);

			// Handle null as Retry prompt.
			if (r == null)
			{
				// The retry callback re-enters this method, so each failure can raise another
				// prompt.
				GameManager.Instance.Response_ErrorRetry(0, (() => { _LoadRandomChest(); }));
				return;
			}

			if (GameManager.Instance.Response_IsLoggedOut(r))
			{
				return;
			}

			// Handle Network and Service errors.
			if (GameManager.Instance.Response_HasErrors(r))
			{
				GameManager.Instance.Response_ShowErrors("getAPI_checkRandomChest", r);
				return;
			}

			randomChestTimer = r.payload.timer;
			isRandomChestLoaded = true;

			if (r.payload.timer <= 0)
			{
				ActionEvents.ChestRewardIsAvailable();
				randomeChestTimerText.text = LocalizationManager.SharedInstance.GetValueForKey("OPEN");
			}
		}, true, false);
	}


	/// <summary>
	/// The click is ignored until the calendar data has loaded and its timer has reached zero. The
	/// placeholder in the message is replaced with rewardVideo, so "Get {{ amount }} more" with 3
	/// becomes "Get 3 more".
	/// </summary>
	public void ClaimCalendarChestClickEvent()
	{
		// do not run this if calendar chest is not loaded
		if (isCalendarChestLoaded && calendarTimer <= 0)
		{
			// disable native ad
			if (nativeAdGO != null)
			{
				nativeAdGO.GetComponent<NativeAdView>().EnableDisableAdClicks(false);
			}
			// show watch video popup
			string message = LocalizationManager.SharedInstance.GetValueForKey("WATCH_REWARD_VIDEO_TEXT", false).Replace("{{ amount }}", calendarPayload.rewardVideo.ToString());

			PopupScreen.instance.DisplayPopupClickEvent(LocalizationManager.SharedInstance.GetValueForKey("WATCH_VIDEO", false), message, (button) =>
			{
				// Button 1 chooses the video and 0 opens without one; any other value does
				// nothing.
				switch (button)
				{
					case 1: // YES: VIDEO AD
						// The calendar chest reuses the daily reward handlers, so the calendar
						// claim is sent through the daily reward endpoint by _openDailyReward.
						MediationManager.Instance.OnRewardedVideoWatchedCompletely += OnRewardedVideoForDailyRewardCompleted;
						MediationManager.Instance.OnRewardedVideoClosed += HandleOnRewardedVideoClosedDailyReward;

						// do daily mission now
						if (MediationManager.Instance.ShowRewardedVideo(GameManager.Instance.getGameData().GetUserId().ToString(), "open_calendar_reward_chest")) { AnalyticsManager.Instance.TrackContentEvent("rewardVideo_start", "At Open Calendar Chest"); }
						else { NoRewardedVideoForDailyReward(); }

						// Tracked right after the video call, whether or not a video showed.
						AnalyticsManager.Instance.TrackContentEvent("open_calendar_reward_chest", "[\"rewardVideo\":true]");
						break;
					
					case 0: // NO: JUST OPEN THE BOX
						// This sends the same open request as the video path, with isVideoWatched
						// false.
						_openDailyReward(false);
						AnalyticsManager.Instance.TrackContentEvent("open_calendar_reward_chest", "[\"rewardVideo\":false]");
						break;
				}
			}, false, true);
		}
	}

	/// <summary>
	/// Turns back on the ad clicks that the popup paths turned off, and does nothing once the ad
	/// has been disposed.
	/// </summary>
	private void PopupCallback()
	{
		if (nativeAdGO != null)
		{
			nativeAdGO.GetComponent<NativeAdView>().EnableDisableAdClicks(true);
		}
	}

	// ! Random Chest
	public void OpenSafeWinsClickEvent()
	{
		// Gray scale takes priority: while it is set, the click shows the error popup and returns
		// without opening anything.
		if (currentGrayScale)
		{
			// if native ad is not disabled, disable its clicks
			if (nativeAdGO != null)
			{
				nativeAdGO.GetComponent<NativeAdView>().EnableDisableAdClicks(false);
			}
			PopupScreen.instance.DisplayPopupClickEvent(LocalizationManager.SharedInstance.GetValueForKey("RANDOM_CHEST_ERROR_TITLE", false), LocalizationManager.SharedInstance.GetValueForKey("RANDOM_CHEST_ERROR_BODY", false), this);
			return;
		}

		if (isRandomChestLoaded && randomChestTimer <= 0)
		{
			// Handlers are attached before the video starts and are removed at once if no video
			// shows, so they do not fire for a later, unrelated video.
			MediationManager.Instance.OnRewardedVideoWatchedCompletely += OnRewardedVideoForRandomChestCompleted;
			MediationManager.Instance.OnRewardedVideoClosed += HandleOnRewardedVideoClosedRandomChest;

			if (nativeAdGO != null)
			{
				nativeAdGO.GetComponent<NativeAdView>().EnableDisableAdClicks(false);
			}

			if (MediationManager.Instance.ShowRewardedVideo(GameManager.Instance.getGameData().GetUserId().ToString(), "open_random_chest"))
			{
				AnalyticsManager.Instance.TrackContentEvent("rewardVideo_start", "At Open Random Chest");
			}
			else
			{
				MediationManager.Instance.OnRewardedVideoWatchedCompletely -= OnRewardedVideoForRandomChestCompleted;
				MediationManager.Instance.OnRewardedVideoClosed -= HandleOnRewardedVideoClosedRandomChest;
				// The popup callback re-enables ad clicks whichever button is pressed.
				PopupScreen.instance.DisplayPopupClickEvent(LocalizationManager.SharedInstance.GetValueForKey("NO_VIDEO_ADS_TITLE", false), LocalizationManager.SharedInstance.GetValueForKey("NO_VIDEO_ADS_BODY", false), (button) =>
				{
					if (nativeAdGO != null)
					{
						nativeAdGO.GetComponent<NativeAdView>().EnableDisableAdClicks(true);
					}
				});
			}

			// Tracked on every click of a ready chest, whether or not a video was available.
			AnalyticsManager.Instance.TrackContentEvent("open_random_chest", string.Empty);
		}
	}

	/// <summary>
	/// Follows the same flow as the calendar claim with its own popup text and analytics labels;
	/// both paths end in _openDailyReward.
	/// </summary>
	public void OpenDailyEarningClickEvent()
	{
		if (isDailyRewardLoaded && dailyRewardTimer <= 0)
		{
			// if native ad is not disabled, disable its clicks
			if (nativeAdGO != null)
			{
				nativeAdGO.GetComponent<NativeAdView>().EnableDisableAdClicks(false);
			}

			// display popup
			PopupScreen.instance.DisplayPopupClickEvent(LocalizationManager.SharedInstance.GetValueForKey("WATCH_VIDEO", false), LocalizationManager.SharedInstance.GetValueForKey("REWARD_VIDEO_TEXT", false), (button) =>
			 {
				 switch (button)
				 {
					 case 1: // YES: VIDEO AD
						 // The completed and closed handlers both remove both, and so does a
						 // video that does not show.
						 MediationManager.Instance.OnRewardedVideoWatchedCompletely += OnRewardedVideoForDailyRewardCompleted;
						 MediationManager.Instance.OnRewardedVideoClosed += HandleOnRewardedVideoClosedDailyReward;

						 // do daily mission now
						 if (MediationManager.Instance.ShowRewardedVideo(GameManager.Instance.getGameData().GetUserId().ToString(), "open_daily_reward_chest")) { AnalyticsManager.Instance.TrackContentEvent("rewardVideo_start", "At Open Daily Reward Chest"); }
						 else { NoRewardedVideoForDailyReward(); }

						 AnalyticsManager.Instance.TrackContentEvent("open_daily_reward_chest", "[\"rewardVideo\":true]");
						 break;
					 case 0: // NO: JUST OPEN THE BOX
						 _openDailyReward(false);
						 AnalyticsManager.Instance.TrackContentEvent("open_daily_reward_chest",  "[\"rewardVideo\":false]");
						 break;
				 }
			 }, false, true);
		}
	}

	/// <summary>
	/// Both handlers are detached first, so a closed event that follows completion neither
	/// re-enables ad clicks during the animation nor tracks again.
	/// </summary>
	private void OnRewardedVideoForDailyRewardCompleted()
	{
		// detach events
		MediationManager.Instance.OnRewardedVideoWatchedCompletely -= OnRewardedVideoForDailyRewardCompleted;
		MediationManager.Instance.OnRewardedVideoClosed -= HandleOnRewardedVideoClosedDailyReward;
		_openDailyReward(true);

		AnalyticsManager.Instance.TrackContentEvent("rewardVideo_completed", "At Open Calendar Chest");
	}

	/// <summary>
	/// No completed or closed callback follows a video that did not show, so the handlers are
	/// removed here and the popup turns the native ad clicks back on.
	/// </summary>
	private void NoRewardedVideoForDailyReward()
	{
		MediationManager.Instance.OnRewardedVideoWatchedCompletely -= OnRewardedVideoForDailyRewardCompleted;
		MediationManager.Instance.OnRewardedVideoClosed -= HandleOnRewardedVideoClosedDailyReward;
		PopupScreen.instance.DisplayPopupClickEvent(LocalizationManager.SharedInstance.GetValueForKey("NO_VIDEO_ADS_TITLE", false), LocalizationManager.SharedInstance.GetValueForKey("NO_VIDEO_ADS_BODY", false), this);
	}

	/// <summary>
	/// Serves the daily and calendar chests alike, passing isVideoWatched into the request URI. The
	/// loading panel shows before sending and hides first in the callback, whatever the response.
	/// The energy amount goes to the animation with a null item list. The show_ad event is tracked
	/// as soon as the request is sent, for both video and non-video opens.
	/// </summary>
	private void _openDailyReward(bool isVideoWatched)
	{
		var csRequestHelper = new CSRequestHelper
		{
			Uri = RestApi.getAPI_openDailyReward(GameManager.Instance.getGameData().GetAvatarId(), isVideoWatched),
			Method = "GET",
			Headers = GameManager.Instance.getGameData().buildAuthDict()
		};

		LoadingPanel.instance.EnableDisableObject(true);

		ClientServerManager.SendServerCall(csRequestHelper, (response) =>
		{
			LoadingPanel.instance.EnableDisableObject(false);
			RandomChestResponse.Open.RootObject r
				= JsonUtility.FromJson<RandomChestResponse.Open.RootObject>(response);

			if (GameManager.Instance.Response_IsLoggedOut(r))
			{
				return;
			}

			if (GameManager.Instance.Response_HasErrors(r))
			{
				GameManager.Instance.Response_ShowErrors("getAPI_openDailyReward", r);
				return;
			}

			// update energy bar on top
			GameManager.Instance.getGameData().UpdateEnergyInfo(r.session.avatar.energy_daily, r.session.avatar.energy_premium);

			// update session ads data
			GameManager.Instance.UpdateSessionAdsData(r.session.ads);

			// open chest and give rewards
			StartCoroutine(ShowPreRewardAnimation(null, r.payload.energy));
		}, true, false);

		// track
		AnalyticsManager.Instance.TrackContentEvent("show_ad", "At Daily Reward Chest Open (Video).");
	}

	/// <summary>
	/// The loading panel is shown here, and the callback in _RewardOpenBox hides it.
	/// </summary>
	private void OnRewardedVideoForRandomChestCompleted()
	{
		// detach events
		MediationManager.Instance.OnRewardedVideoWatchedCompletely -= OnRewardedVideoForRandomChestCompleted;
		MediationManager.Instance.OnRewardedVideoClosed -= HandleOnRewardedVideoClosedRandomChest;

		// get the reward
		LoadingPanel.instance.EnableDisableObject(true);
		// open chest
		_RewardOpenBox();

		AnalyticsManager.Instance.TrackContentEvent("rewardVideo_completed", "At Open Random Chest");
	}

	/// <summary>
	/// Mirrors _openDailyReward but passes the server's item list, so the animation shows one
	/// reward per item.
	/// </summary>
	private void _RewardOpenBox()
	{
		var csRequestHelper = new CSRequestHelper
		{
			Uri = RestApi.getAPI_openRandomChest(),
			Method = "GET",
			Headers = GameManager.Instance.getGameData().buildAuthDict()
		};

		ClientServerManager.SendServerCall(csRequestHelper, (response) =>
		{
			LoadingPanel.instance.EnableDisableObject(false);
			RandomChestResponse.Open.RootObject r =
				JsonUtility.FromJson<RandomChestResponse.Open.RootObject>(response);

			if (GameManager.Instance.Response_IsLoggedOut(r))
			{
				return;
			}

			if (GameManager.Instance.Response_HasErrors(r))
			{
				GameManager.Instance.Response_ShowErrors("getAPI_openRandomChest", r);
				return;
			}

			// update energy bar on top
			GameManager.Instance.getGameData().UpdateEnergyInfo(r.session.avatar.energy_daily, r.session.avatar.energy_premium);

			// update session ads data
			GameManager.Instance.UpdateSessionAdsData(r.session.ads);

			// open chest and give rewards
			StartCoroutine(ShowPreRewardAnimation(r.payload.items));
		}, true, false);

		// track
		AnalyticsManager.Instance.TrackContentEvent("show_ad", "At Random Chest Open (Video)");
	}

	/// <summary>
	/// Runs when a random chest video closes without completing; detaching both handlers keeps a
	/// later video from reaching this chest.
	/// </summary>
	private void HandleOnRewardedVideoClosedRandomChest()
	{
		// detach events if ad closed without watching completely
		MediationManager.Instance.OnRewardedVideoWatchedCompletely -= OnRewardedVideoForRandomChestCompleted;
		MediationManager.Instance.OnRewardedVideoClosed -= HandleOnRewardedVideoClosedRandomChest;

		if (nativeAdGO != null)
		{
			nativeAdGO.GetComponent<NativeAdView>().EnableDisableAdClicks(true);
		}

		AnalyticsManager.Instance.TrackContentEvent("rewardVideo_closed", "At Open Random Chest");
	}

	/// <summary>
	/// The same cleanup for the daily and calendar video path, which share these handlers.
	/// </summary>
	private void HandleOnRewardedVideoClosedDailyReward()
	{
		MediationManager.Instance.OnRewardedVideoWatchedCompletely -= OnRewardedVideoForDailyRewardCompleted;
		MediationManager.Instance.OnRewardedVideoClosed -= HandleOnRewardedVideoClosedDailyReward;

		if (nativeAdGO != null)
		{
			nativeAdGO.GetComponent<NativeAdView>().EnableDisableAdClicks(true);
		}

		AnalyticsManager.Instance.TrackContentEvent("rewardVideo_closed", "At Open Calendar Chest");
	}

	/// <summary>
	/// The native ad survives between opens until OnDisable disposes it, so it is built only when
	/// null. The panel starts transparent at its hidden offset and tweens to y 0 and full opacity
	/// over 0.3 s.
	/// </summary>
	public void OpenFreeAppScreen()
	{
		if (nativeAdGO == null)
		{
			// create free app ad
			GameObject freeAppPrefab = Resources.Load<GameObject>("Prefabs/NativeAds/NativeAd-FreePA");
			nativeAdGO = Utils.CreateAd(freeAppPrefab, freeAppParent, 2);

			// customize the ui
			UpdateNativeAdColors();
		}

		canvasGroup.alpha = 0;
		EnableDisableObject(true);
		rectTransform.DOAnchorPosY(0f, 0.3f).SetEase(Ease.InQuad);

		canvasGroup.DOFade(1f, 0.3f);

		AnalyticsManager.Instance.TrackContentEvent("free_pa", string.Empty);

		// cross promo ad
		CrossPromoBanner.OnAdLoaded -= CrossPromoBanner_OnAdLoaded;
		// Removing the handler before adding it keeps repeated opens from stacking duplicates;
		// removing an absent delegate does nothing.
		CrossPromoBanner.OnAdLoaded += CrossPromoBanner_OnAdLoaded;
		CrossPromoBanner.LoadAd(bannerAdParent);
	}

	/// <summary>
	/// Unsubscribes itself, so the banner is shown once per load.
	/// </summary>
	private void CrossPromoBanner_OnAdLoaded()
	{
		CrossPromoBanner.OnAdLoaded -= CrossPromoBanner_OnAdLoaded;
		CrossPromoBanner.ShowAd();
	}

	private void UpdateNativeAdColors()
	{
		foreach (var uiToCustomize in nativeAdGO.GetComponentsInChildren<CustomizeUI>())
		{
			uiToCustomize.UpdateColors();
		}
	}

	/// <summary>
	/// Slides back over 0.3 s and fades over 0.4 s, shows the interstitial at 0.5 s, and
	/// deactivates at 0.75 s after both tweens have ended, which runs OnDisable and disposes the
	/// native ad. Invoke takes method names as strings, so renaming ShowAdWithDelay or
	/// WaitAndDisable stops them running.
	/// </summary>
	public void CloseClickEvent()
	{
		AudioManager.Instance.PlayButtonClickedSound();
		CrossPromoBanner.DisposeAd();
		ChapterScreen.instance.EnableDisableObject(true);
		ChapterScreen.instance.Invoke("UpdateOpenChildObject", 0.15f);
		rectTransform.DOAnchorPosY(hiddenPosition.y, 0.3f).SetEase(Ease.OutQuad);

		canvasGroup.DOFade(0, 0.4f);

		// show AD with delay
		Invoke("ShowAdWithDelay", 0.5f);
		Invoke("WaitAndDisable", 0.75f);
		PromoteGame.instance.DisplayPromoteData();
	}

	private void ShowAdWithDelay()
	{
		if (MediationManager.Instance.ShowInterstitial(GameManager.Instance.getGameData().GetUserId().ToString(), "Free PA Screen"))
		{
			AnalyticsManager.Instance.TrackContentEvent("interstitial", "At Free PA Screen");
		}
	}

	/// <summary>
	/// Snapping to hiddenPosition makes the next open slide in from the same offset even if a tween
	/// was cut short.
	/// </summary>
	private void WaitAndDisable()
	{
		EnableDisableObject(false);
		rectTransform.anchoredPosition = hiddenPosition;
	}

	/// <summary>
	/// For example, 3725 gives 01:02:05; whole days are not shown, so 90061 seconds shows 01:01:01.
	/// </summary>
	private string ConvertSecondsToTimeString(int seconds)
	{
		TimeSpan t = TimeSpan.FromSeconds(seconds);
		return string.Format("{0:D2}:{1:D2}:{2:D2}", t.Hours, t.Minutes, t.Seconds);
	}

	#region Colors

	/// <summary>
	/// The arrays are sized from the serialized lists so that indexes line up one to one.
	/// </summary>
	private void InitGrayScaleColors()
	{
		imageColors = new Color[grayScaleImages.Length];
		textColors = new Color[grayScaleTexts.Length];

		for (int i = 0; i < imageColors.Length; i++)
		{
			imageColors[i] = grayScaleImages[i].color;
		}

		for (int i = 0; i < textColors.Length; i++)
		{
			textColors[i] = grayScaleTexts[i].color;
		}
	}

	/// <summary>
	/// Records the state that OpenSafeWinsClickEvent checks; Update calls it every frame while the
	/// random chest is ready, and the comparison avoids a redundant write.
	/// </summary>
	private void SetGrayScale(bool value)
	{
		if (currentGrayScale != value)
		{
			currentGrayScale = value;
		}
	}

	#endregion

	#region Animation

	/// <summary>
	/// Chest state is reloaded at the start, so the timers refresh while the animation plays. The
	/// closed chest grows back to full scale from the 0.01 left by ShowPostRewardAnimation, and
	/// about 3.7 s of waits pass before the rewards appear.
	/// </summary>
	IEnumerator ShowPreRewardAnimation(List<RandomChestResponse.Open.Item> itemList, int points = 0)
	{
		chestParticle.SetActive(true);

		// A null item list marks the calendar or daily chest path from _openDailyReward; the random
		// chest path always passes the server item list, so the two can be told apart here.
		if (itemList == null) // calendar chest
		{
			// Clearing the flag is what lets LoadCalendarChest send a new request instead of
			// returning early.
			isCalendarChestLoaded = false;
			LoadCalendarChest();
			_checkDailyReward();
		}
		else // random chest
		{
			LoadRandomChest();
		}

		// hide open chest
		chestOpened.canvasRenderer.SetAlpha(0f);
		// make animation visible
		rewardAnimation.SetActive(true);
		// show close chest
		iTween.ScaleTo(chestClosed.gameObject, iTween.Hash("scale", Vector3.one, "time", 0.75f, "islocal", true));
		// The open chest's alpha was set to zero above, so its later CrossFadeAlpha rises from
		// invisible; this wait covers the 0.75 s scale.
		yield return new WaitForSeconds(1.0f);

		// fade close chest
		chestClosed.GetComponent<Image>().CrossFadeAlpha(0, 0.75f, false);
		// The 0.35 s wait is shorter than the 0.75 s fade, so the closed and open chests
		// cross-fade with overlap.
		yield return new WaitForSeconds(0.35f);
		// fade open chest in
		chestOpened.GetComponent<Image>().CrossFadeAlpha(1, 0.85f, false);
		yield return new WaitForSeconds(1.5f);

		// Moves the open chest down 35 local units, and ShowPostRewardAnimation moves it back up
		// by the same amount.
		iTween.MoveBy(chestOpened.gameObject, iTween.Hash("y", -35, "time", 0.75f, "islocal", true));
		yield return new WaitForSeconds(0.85f);

		// show items being rewarded
		StartCoroutine(ShowRewardAnimation(itemList, points));
	}

	/// <summary>
	/// Each reward stays on screen for 2.25 s before the next, so three items take 6.75 s; the
	/// daily path shows a single reward built from points.
	/// </summary>
	IEnumerator ShowRewardAnimation(List<RandomChestResponse.Open.Item> itemList, int points)
	{
		if (itemList != null)
		{
			for (var i = 0; i < itemList.Count; i++)
			{
				GameObject go = Instantiate(rewardPrefab, rewardAnimation.transform);
				go.transform.localScale = Vector3.one;
				// The world position is zeroed first, but the local position set next is what
				// remains.
				go.transform.position = Vector3.zero;
				go.transform.localPosition = Vector3.zero;
				go.transform.name = i.ToString();
				go.GetComponent<RandomRewardView>().InitReward(itemList[i].asset, itemList[i].value, itemList[i].type + " " + itemList[i].energyType);
				yield return new WaitForSeconds(2.25f);
			}
		}
		else
		{
			// show daily chest reward
			GameObject go = Instantiate(rewardPrefab, rewardAnimation.transform);
			go.transform.localScale = Vector3.one;
			go.transform.position = Vector3.zero;
			go.transform.localPosition = Vector3.zero;
			go.transform.name = "0";
			go.GetComponent<RandomRewardView>().InitReward(string.Empty, points, "daily_chest_reward_icon");
			yield return new WaitForSeconds(2.25f);
		}


		// animate chest
		StartCoroutine(ShowPostRewardAnimation());
	}

	/// <summary>
	/// Reverses the pre-reward steps: it moves the chest up 35, swaps the fades, then shrinks the
	/// closed chest to 0.01 scale.
	/// </summary>
	IEnumerator ShowPostRewardAnimation()
	{
		iTween.MoveBy(chestOpened.gameObject, iTween.Hash("y", 35, "time", 0.75f, "islocal", true));
		yield return new WaitForSeconds(0.85f);

		// fade open chest
		chestOpened.CrossFadeAlpha(0, 0.75f, false);
		yield return new WaitForSeconds(0.35f);
		// fade close chest in
		chestClosed.CrossFadeAlpha(1, 0.85f, false);
		yield return new WaitForSeconds(1);

		// shrink closed chest
		iTween.ScaleTo(chestClosed.gameObject, iTween.Hash("scale", Vector3.one * 0.01f, "time", 0.25f, "islocal", true));
		yield return new WaitForSeconds(0.1f);

		ResetAnim();
	}

	/// <summary>
	/// Forces the open chest back to the local origin and turns back on the ad clicks that the
	/// click handlers turned off.
	/// </summary>
	void ResetAnim()
	{
		rewardAnimation.SetActive(false);
		chestOpened.transform.localPosition = Vector3.zero;
		chestParticle.SetActive(false);

		if (nativeAdGO != null)
		{
			nativeAdGO.GetComponent<NativeAdView>().EnableDisableAdClicks(true);
		}
	}

	/// <summary>
	/// The count is read once, and Destroy takes effect at the end of the frame, so indices 0 to
	/// count minus 1 still point at the original children throughout the loop.
	/// </summary>
	void RemoveAllChildren(Transform parent)
	{
		int childCount = parent.childCount;
		for (int i = 0; i < childCount; i++)
		{
			Destroy(parent.GetChild(i).gameObject);
		}
	}

	#endregion
}
