/*
 * Shows the chapter title card while a chapter's data loads, then hands off to gameplay.
 * CustomInit records base positions on its first call and fills the title and intro texts. It then
 * starts slide-in tweens for the text frames and cover, and asks the gameplay wrapper to start the
 * chapter with OnProgress and OnChapterStartDataLoaded as callbacks. When loading finishes, the
 * completion callback schedules the closing covers and the switch to gameplay, keeping the card up
 * for at least about three and a half seconds after CustomInit. Escape returns to the chapter
 * list, and CustomDone completes tweens and cancels pending invokes.
 */
using System;
using Assets.Scripts.Api;
using Assets.Scripts.Helpers;
using DG.Tweening;
using ThirdParty.Notifications;
using UnityEngine;
using UnityEngine.UI;

public class ChapterTitleScreen : MonoBehaviour
{
	/// <summary>
	/// Set in Awake to the most recently awakened instance.
	/// </summary>
	public static ChapterTitleScreen instance = null;
	public Image imgBackground;
	public Image imgCoverTransparent;
	public Image imgCoverClosing1;
	public Image imgCoverClosing2;
	public RectTransform textFrame;
	public RectTransform textFrameShadows;
	public Text textTitle;
	public Text textDesc;
	public Text textLoadingProgress;
	public Text textTitleShadow;
	public Text textDescShadow;
	public Image imgProgressBar;
	//new controls 
	int currentChapterId;
	/// <summary>
	/// Time.fixedTime at the start of the intro; OnChapterStartDataLoaded subtracts it to learn how
	/// long the card has been shown.
	/// </summary>
	float startTick;

	//calculated Values:
	private Vector3 baseCoverPosition;
	private Vector3 baseTextFramePosition;
	private Vector3 baseTextFrameShadowsPosition;
	/// <summary>
	/// Guards the one-time capture of base positions, so later calls reset objects to their layout
	/// positions rather than to where previous tweens left them.
	/// </summary>
	bool firstInit = false;

	void Awake()
	{
		instance = this;
		EnableDisableObject(false);
	}

	public void EnableDisableObject(bool value)
	{
		this.gameObject.SetActive(value);
	}

	public void CustomDone()
	{
		// CompleteAll jumps every running DOTween tween to its end state, not only this screen's;
		// CancelInvoke drops any GoToNextScreen or StartClosingAnim already scheduled on this
		// component.
		DOTween.CompleteAll();
		CancelInvoke();
	}

	/// <summary>
	/// Localized title with the slug filled in; GoToNextScreen passes it on to gameplay.
	/// </summary>
	string sTitle;
	/// <summary>
	/// The slug is put into the title; intro is the intro text.
	/// </summary>
	public void CustomInit(int chapterId, string slug, string intro)
	{
		if (!firstInit)
		{
			firstInit = true;
			baseCoverPosition = imgCoverTransparent.transform.localPosition;
			baseTextFramePosition = textFrame.transform.localPosition;
			baseTextFrameShadowsPosition = textFrameShadows.transform.localPosition;
		}

		// The closing covers stay hidden until StartClosingAnim re-enables them.
		imgCoverClosing1.enabled = false;
		imgCoverClosing2.enabled = false;
		imgCoverTransparent.color = Config.CHAPTER_TITLE_OVERLAY_COLOR;
		startTick = Time.fixedTime;
		currentChapterId = chapterId;
		// set up one signal tag 

		OneSignalManager.SharedInstance.AddTag("current_chapter_id", currentChapterId.ToString());

		sTitle = LocalizationManager.SharedInstance.GetValueForKey("CHAPTER_SLUG", false);
		// Example: if the localized string is "Chapter {{ slug }}" and slug is "3", the title
		// becomes "Chapter 3".
		sTitle = sTitle.Replace("{{ slug }}", slug);

		textTitle.text = sTitle;
		textDesc.text = intro;
		textTitleShadow.text = textTitle.text;
		textDescShadow.text = textDesc.text;

		imgBackground.sprite = Resources.Load<Sprite>("Default/chapter-background");


		textLoadingProgress.text = string.Empty;

		// START TWEENS
		startTick = Time.fixedTime;
		// Puts the cover 1600 units below, so the 2-second tween further down raises it back to
		// its recorded base y.
		imgCoverTransparent.transform.localPosition = new Vector3(baseCoverPosition.x, -1600f, baseCoverPosition.z);
		textFrame.transform.localPosition = baseTextFramePosition;
		textFrameShadows.transform.localPosition = baseTextFrameShadowsPosition;


		// Anchors span the upper half (y 0.5 to 1); after the relative -0.5 tweens they become
		// (0,0) to (1,0.5), the lower half.
		textFrame.anchorMin = new Vector2(0, 0.5f);
		textFrame.anchorMax = Vector2.one;
		textFrame.anchoredPosition = Vector2.zero;

		textFrameShadows.anchorMin = new Vector2(0, 0.5f);
		textFrameShadows.anchorMax = Vector2.one;
		textFrameShadows.anchoredPosition = Vector2.zero;

		// SetRelative on each tween (a sequence ignores it) makes both anchors move by -0.5 in y over
		// 1 second, so the frame slides down by half the parent height.
		DOTween.Sequence()
			.Join(DOTween.To(() => textFrame.anchorMin, x => textFrame.anchorMin = x, new Vector2(0, -0.5f), 1).SetRelative())
			.Join(DOTween.To(() => textFrame.anchorMax, x => textFrame.anchorMax = x, new Vector2(0, -0.5f), 1).SetRelative())
			.Play();

		DOTween.Sequence()
			.Join(DOTween.To(() => textFrameShadows.anchorMin, x => textFrameShadows.anchorMin = x, new Vector2(0, -0.5f), 1).SetRelative())
			.Join(DOTween.To(() => textFrameShadows.anchorMax, x => textFrameShadows.anchorMax = x, new Vector2(0, -0.5f), 1).SetRelative())
			.Play();

		imgCoverTransparent.transform.DOLocalMoveY(baseCoverPosition.y, 2);

		// Loading begins only after the tweens start, so the intro animation plays while data
		// arrives.
		ReadChapterStart();
	}


	void Update()
	{
		if (Input.GetKeyDown(KeyCode.Escape))
		{
			BackEvent();
		}
	}

	void BackEvent()
	{
		GameManager.Instance.SwitchTo(GameManager.GAMESTATE_CHAPTERS, 0, string.Empty, string.Empty);
	}


	private void ReadChapterStart()
	{
		GamePlayScreen.Instance.wrapper.StartChapter(currentChapterId, OnChapterStartDataLoaded, OnProgress);
	}

	bool Response_OutOfPAPoints(ChapterDataResponse.RootObject response)
	{
		if ((response.payload.events != null) && (response.payload.events.bank != null) && (response.payload.events.bank.Equals("consumable")))
		{
			return true;
		}

		return false;
	}

	private void OnProgress(string assetName, int index, int allCnt)
	{
		// With allCnt zero or less the text is left unchanged. Example: index 3 of 10 shows the
		// localized loading text followed by " (3/10)".
		if (allCnt > 0)
		{
			textLoadingProgress.text = LocalizationManager.SharedInstance.GetValueForKey("LOADING_IN_PROGRESS", false) + " (" + index + "/" + allCnt + ")";
		}
	}

	private void OnChapterStartDataLoaded()
	{
		LoadingPanel.instance.EnableDisableObject(false, false);
		float elapsed = Time.fixedTime - startTick;
		// Example: loading ends 1.2 s after the intro starts; the covers close in 1.8 s (3.0
		// total) and the switch fires in 2.3 s (3.5 total), after the 0.5-second closing tween.
		// Past 3 s the covers close at once and the switch follows 0.5 s later. Invoke finds
		// methods by name, so renaming them breaks these calls without a compile error.
		if (elapsed < 3f)
		{
			this.Invoke("GoToNextScreen", 3.5f - elapsed);
			this.Invoke("StartClosingAnim", 3f - elapsed);
		}
		else
		{
			this.Invoke("GoToNextScreen", 0.5f);
			StartClosingAnim();
		}
	}




	private void StartClosingAnim()
	{
		imgCoverClosing1.enabled = true;
		imgCoverClosing2.enabled = true;

		// The covers start 1600 units below and above the base and meet within 0.5 s, each
		// stopping 2 units past the base y toward the other.
		imgCoverClosing1.transform.localPosition = new Vector3(baseCoverPosition.x, -1600f, baseCoverPosition.z);
		imgCoverClosing2.transform.localPosition = new Vector3(baseCoverPosition.x, 1600f, baseCoverPosition.z);
		imgCoverClosing1.transform.DOLocalMoveY(baseCoverPosition.y + 2f, 0.5f);
		imgCoverClosing2.transform.DOLocalMoveY(baseCoverPosition.y - 2f, 0.5f);
	}

	void GoToNextScreen()
	{
		// Skipped if the object has been deactivated by the time the delayed call runs.
		if (gameObject.activeSelf)
		{
			GameManager.Instance.SwitchTo(GameManager.GAMESTATE_INGAMEPLAY, currentChapterId, sTitle, textDesc.text);
		}
	}

}
