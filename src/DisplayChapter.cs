/*
 * Fills one chapter tile from a chapter record and starts or restarts that chapter on the server.
 * DisplayChapterData must run first, because it stores the record whose id, slug and title every
 * later request and the state switch read. A play click sends a PUT to the chapter-start endpoint.
 * A reload click opens a confirmation popup, and PopupCallback sends a PUT to the restart
 * endpoint. Both requests end the same way on a clean response: they store the server's chapter id
 * in ChapterScreen.currentChapterId, switch to the chapter title state and log an analytics event.
 */
using UnityEngine;
using UnityEngine.UI;
using RSG;
using Proyecto26;
using Assets.Scripts.Helpers;
using Assets.Scripts.Api;

public class DisplayChapter : MonoBehaviour
{
	public Text txtChapterTitle;
	public Image imgBg;
	public GameObject imgLock;

	public AspectRatioFitter bgRatio;

	public Button btnReload;
	public Image[] imgChapters;
	public Material grayMaterial;

	[SerializeField] GameObject checkMark;
	[SerializeField] GameObject playIcon;

	ChaptersGroupResponse.Chapter chapterDetail;

	public void DisplayChapterData(int index, Sprite sprite, ChaptersGroupResponse.Chapter chapterDetail)
	{
		this.chapterDetail = chapterDetail;
		// The fitter's ratio comes from the default background resource, not from the sprite
		// passed in; a 1024x512 texture gives 2.0.
		Sprite chapterBackground = Resources.Load<Sprite>("Default/chapter-background");
		bgRatio.aspectRatio = (float)chapterBackground.texture.width / (float)chapterBackground.texture.height;

		imgBg.sprite = sprite;
		txtChapterTitle.text = chapterDetail.slug;
		// The restart button and lock icon are hidden first, so a tile that is filled again starts
		// hidden and shows them only if this record calls for them.
		btnReload.gameObject.SetActive(false);
		imgLock.gameObject.SetActive(false);

		// A locked chapter tints and grays the background, title and first chapter image, and
		// skips the restart button even when can_restart is true.
		if (chapterDetail.locked.parent)
		{
			imgLock.SetActive(true);
			imgBg.color = Color.gray;
			txtChapterTitle.color = Color.gray;
			imgChapters[0].color = Color.gray;

			imgBg.material = grayMaterial;
			txtChapterTitle.material = grayMaterial;
			imgChapters[0].material = grayMaterial;
		}
		else
		{
			imgBg.color = Color.white;
			txtChapterTitle.color = Color.white;
			imgChapters[0].color = Color.white;

			// A null material returns these graphics to the default UI material, which undoes the
			// gray material a previous locked fill may have left.
			imgBg.material = null;
			txtChapterTitle.material = null;
			imgChapters[0].material = null;

			if (chapterDetail.can_restart)
			{
				btnReload.gameObject.SetActive(true);
			}
		}

		// The check mark and play icon follow the record whether or not the chapter is locked.
		checkMark.SetActive(chapterDetail.completed);
		playIcon.SetActive(chapterDetail.can_continue);
	}

	public void ReloadClickEvent()
	{
		string msg = LocalizationManager.SharedInstance.GetValueForKey("CHAPTER_RESTART_TEXT", false);
		string title = LocalizationManager.SharedInstance.GetValueForKey("CHAPTER_RESTART_TITLE", false);

		// The tile itself is handed to the popup as its target; PopupCallback, the only caller of
		// _RestartChapter, starts the restart.
		PopupScreen.instance.DisplayPopupClickEvent(title, msg, this, false, false);
	}

	public void _RestartChapter()
	{
		// The loading panel is shown before the request, and nothing in this method hides it.
		LoadingPanel.instance.EnableDisableObject(true, false);
		CSRequestHelper newRequest = new CSRequestHelper
		{
			Uri = RestApi.getAPI_ChapterRestart(chapterDetail.id),
			Method = "PUT",
			Headers = GameManager.Instance.getGameData().buildAuthDict(),
		};

		ClientServerManager.SendServerCall<string>(newRequest, (response) =>
		{
			ChapterDataResponse.RootObject chapterResponse = JsonUtility.FromJson<ChapterDataResponse.RootObject>(response);

			// Logout if required
			if (GameManager.Instance.Response_IsLoggedOut(chapterResponse))
			{
				// A logged-out response ends here, with no change to the current chapter id and no
				// state switch.
				return;
			}

			// Check for Errors
			if (GameManager.Instance.Response_HasErrors(chapterResponse))
			{
				GameManager.Instance.Response_ShowErrors("getAPI_ChapterRestart", chapterResponse, true);
				return;
			}

			// The id stored is the one in the server's session, not chapterDetail.id, and it is
			// set before StartChapter switches state.
			ChapterScreen.currentChapterId = chapterResponse.session.avatar.chapter_id;
			this.StartChapter();

			ThirdParty.Analytics.AnalyticsManager.Instance.TrackContentEvent("chapter_restart", string.Empty);
		}, true, false);
	}

	/// <summary>
	/// Runs the restart request with no further checks.
	/// </summary>
	public void PopupCallback()
	{
		this._RestartChapter();
	}

	public void PlayButtonClickEvent()
	{
		this._PlayChapter();
	}

	public void _PlayChapter()
	{
		LoadingPanel.instance.EnableDisableObject(true, false);

		CSRequestHelper newRequest = new CSRequestHelper
		{
			Uri = RestApi.getAPI_ChapterStart(chapterDetail.id),
			Method = "PUT",
			Headers = GameManager.Instance.getGameData().buildAuthDict(),
		};

		ClientServerManager.SendServerCall<string>(newRequest, (response) =>
		{
			ChapterDataResponse.RootObject chapterResponse = JsonUtility.FromJson<ChapterDataResponse.RootObject>(response);

			// Logout if required
			if (GameManager.Instance.Response_IsLoggedOut(chapterResponse))
			{
				return;
			}

			// Check for Errors
			if (GameManager.Instance.Response_HasErrors(chapterResponse))
			{
				GameManager.Instance.Response_ShowErrors("getAPI_ChapterStart", chapterResponse, true);
				return;
			}

			ChapterScreen.currentChapterId = chapterResponse.session.avatar.chapter_id;
			this.StartChapter();

			ThirdParty.Analytics.AnalyticsManager.Instance.TrackContentEvent("chapter_start", string.Empty);
		}, true, false);
	}

	/// <summary>
	/// A click on an unlocked tile does nothing here.
	/// </summary>
	public void LockedChapterClickEvent()
	{
		if (chapterDetail.locked.parent)
		{
			string msg = LocalizationManager.SharedInstance.GetValueForKey("CHAPTER_LOCKED_TEXT", false);
			string title = LocalizationManager.SharedInstance.GetValueForKey("CHAPTER_LOCKED_TITLE", false);

			// The empty delegate means the popup only informs the player; no button leads to any
			// action.
			PopupScreen.instance.DisplayPopupClickEvent(title, msg, delegate (int buttonID) { }, true, true);
		}
	}

	void StartChapter()
	{
		// The chapter title screen is entered with this tile's id, slug and title; music starts after
		// the switch.
		GameManager.Instance.SwitchTo(GameManager.GAMESTATE_CHAPTER_TITLE, chapterDetail.id, chapterDetail.slug, chapterDetail.title);
		AudioManager.Instance.PlayGamePlayMusic(true);
	}
}
