/*
 * Opening slides the panel up from 400 units below its place while fading it in over 0.3 s, hides
 * the full view and reloads every tile from the server. Closing reverses the slide and fade, shows
 * ChapterScreen at once and deactivates this panel 0.75 s later. Each load first destroys the
 * previous tiles, so reopening never doubles them. Escape closes the full view when it is open,
 * otherwise the whole screen.
 */
using System.Collections.Generic;
using DG.Tweening;
using UnityEngine;
using UnityEngine.UI;
using Assets.Scripts.Api;
using Assets.Scripts.Helpers;

/// <summary>
/// Memories: the pictures the server gives as DisplayPicture tiles, and a full view of one.
/// </summary>
public class PicturePageScreen : MonoBehaviour
{
	public static PicturePageScreen instance;

	[SerializeField] RectTransform rectTransform;
	/// <summary>
	/// The panel's anchored position while hidden; OnLoadGameData and WaitAndDisable put it back
	/// here, so each open slides up from it.
	/// </summary>
	Vector2 hiddenPosition = new Vector2(0f, -400f);

	public CanvasGroup canvasGroup;
	public Image imageView;
	public GameObject picturePrefab;
	public Transform pictureParent;

	List<GameObject> spawnObjects = new List<GameObject>();

	void Awake()
	{
		instance = this;
		ActionEvents.OnLoadGameData += OnLoadGameData;
		ActionEvents.OnLogoutPlayer += OnLogoutPlayer;
		EnableDisableObject(false);
	}

	public void EnableDisableObject(bool value)
	{
		gameObject.SetActive(value);
	}

	void OnLoadGameData()
	{
		rectTransform.anchoredPosition = hiddenPosition;
	}

	void OnLogoutPlayer()
	{
		ResetData();
		EnableDisableObject(false);
	}

	void ResetData()
	{
		for (int i = 0; i < spawnObjects.Count; i++)
		{
			Destroy(spawnObjects[i]);
		}
		spawnObjects.Clear();
	}

	public void OpenPictureScreen()
	{
		EnableDisableObject(true);
		// The full view's parent is what Escape checks to decide between closing the view and
		// closing the screen.
		imageView.transform.parent.gameObject.SetActive(false);
		canvasGroup.alpha = 0f;
		rectTransform.DOAnchorPosY(0f, 0.3f).SetEase(Ease.InQuad);
		canvasGroup.DOFade(1f, 0.3f);
		LoadPictures();
	}

	void LoadPictures()
	{
		ResetData();

		CSRequestHelper currentRequest = new CSRequestHelper
		{
			Uri = RestApi.getAPI_GetPictures(),
			Method = "GET",
			Headers = GameManager.Instance.getGameData().buildAuthDict()
		};
		ClientServerManager.SendServerCall(currentRequest, (string response) =>
		{
			PicturePageResponse.RootObject apiResponse = JsonUtility.FromJson<PicturePageResponse.RootObject>(response);
			if (GameManager.Instance.Response_IsLoggedOut(apiResponse))
			{
				// A logged-out reply builds no tiles, and the list stays empty after ResetData.
				return;
			}
			if (GameManager.Instance.Response_HasErrors(apiResponse))
			{
				GameManager.Instance.Response_ShowErrors("getAPI_GetPictures", apiResponse, false);
				return;
			}
			foreach (PicturePageResponse.Items item in apiResponse.payload.items)
			{
				GameObject pictureObj = Instantiate(picturePrefab, pictureParent);
				pictureObj.transform.localScale = Vector3.one;
				pictureObj.GetComponent<DisplayPicture>().DisplayPictureData(item);
				spawnObjects.Add(pictureObj);
			}
		});
	}

	public void CloseImageViewClickEvent()
	{
		AudioManager.Instance.PlayButtonClickedSound();
		imageView.transform.parent.gameObject.SetActive(false);
	}

	public void CloseClickEvent()
	{
		AudioManager.Instance.PlayButtonClickedSound();
		ChapterScreen.instance.EnableDisableObject(true);
		// Delayed by 0.15 s; Invoke finds the method by name, so renaming it on ChapterScreen
		// breaks this call without a compile error.
		ChapterScreen.instance.Invoke("UpdateOpenChildObject", 0.15f);
		rectTransform.DOAnchorPosY(hiddenPosition.y, 0.3f).SetEase(Ease.OutQuad);
		canvasGroup.DOFade(0f, 0.4f);
		// 0.75 s is longer than the 0.3 s slide and the 0.4 s fade, so both finish before the
		// panel is deactivated.
		Invoke("WaitAndDisable", 0.75f);
		PromoteGame.instance.DisplayPromoteData();
	}

	void WaitAndDisable()
	{
		EnableDisableObject(false);
		// Puts the panel at the hidden position so the next open starts its slide from there.
		rectTransform.anchoredPosition = hiddenPosition;
	}

	void Update()
	{
		if (Input.GetKeyDown(KeyCode.Escape))
		{
			if (imageView.transform.parent.gameObject.activeSelf)
			{
				CloseImageViewClickEvent();
			}
			else
			{
				CloseClickEvent();
			}
		}
	}
}
