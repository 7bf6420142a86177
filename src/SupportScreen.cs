/*
 * Runs the support panel. It lists FAQ items from the server as spawned entries, and it slides up
 * from 400 units below while fading in. The list is rebuilt when game data loads, cleared on
 * logout, and fetched again on opening when empty. Spawned objects are tracked, so each rebuild
 * destroys the previous ones first. Closing reveals the chapter screen, slides and fades the panel
 * out, and disables it after a delay.
 */
using System;
using System.Collections.Generic;
using DG.Tweening;
using UnityEngine;
using UnityEngine.UI;
using Assets.Scripts.Api;
using Assets.Scripts.Helpers;

public class SupportScreen : MonoBehaviour
{
  public static SupportScreen instance;
  RectTransform rectTransform;
  Vector2 hiddenPosition = new Vector2(0.0f, -400.0f);

  public Image bg;
  public Image imgLogo;
  public AspectRatioFitter logoRatio;
  public Transform faqParent;

  List<GetContactFAQ.Item> faqList = new List<GetContactFAQ.Item>();
  List<GameObject> spawnObjects = new List<GameObject>();

  public CanvasGroup canvasGroup;

  void Awake()
  {
    instance = this;
    rectTransform = GetComponent<RectTransform>();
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
    bg.sprite = Resources.Load<Sprite>("Default/homepage-background");
    imgLogo.sprite = Resources.Load<Sprite>("Default/logo");

    if (imgLogo.sprite != null)
    {
      logoRatio.aspectRatio = 1.0f * imgLogo.sprite.texture.width / imgLogo.sprite.texture.height;
    }

    rectTransform.anchoredPosition = hiddenPosition;

    LoadFAQQuestions();
  }

  void ResetData()
  {
    for (int i = 0; i < spawnObjects.Count; i++)
    {
      Spawner.Destroy(spawnObjects[i]);
    }

    spawnObjects.Clear();
    faqList.Clear();
  }

  void OnLogoutPlayer()
  {
    ResetData();
    EnableDisableObject(false);
  }

  public void LoadFAQQuestions()
  {
    // Clearing first keeps repeated loads from stacking duplicate entries. On an error reply the
    // list stays empty.
    ResetData();

    CSRequestHelper currentRequest = new CSRequestHelper();
    currentRequest.Uri = RestApi.getAPI_GetFaqList();
    currentRequest.Method = "GET";

    ClientServerManager.SendServerCall(currentRequest, (string response) =>
    {
      GetContactFAQ.RootObject _responseObject = JsonUtility.FromJson<GetContactFAQ.RootObject>(response);
      if (GameManager.Instance.Response_HasErrors(_responseObject))
      {
        GameManager.Instance.Response_ShowErrors("getAPI_GetFaqList", _responseObject, true);
        return;
      }

      // The field now refers to the reply's item list itself.
      faqList = _responseObject.payload.items;

      SpawnFAQQuestions();
    });
  }

  void SpawnFAQQuestions()
  {
    for (int i = 0; i < faqList.Count; i++)
    {
      GameObject faqObj = Spawner.Spawn("FAQ");

      faqObj.GetComponent<DisplayFAQQuestion>().DisplayFAQData(faqList[i]);
      // SetParent keeps the world position by default, so the local position and scale are then
      // set to the parent's origin and unit scale.
      faqObj.transform.SetParent(faqParent);
      faqObj.transform.localPosition = new Vector3(0.0f, 0.0f, 0.0f);
      faqObj.transform.localScale = new Vector3(1.0f, 1.0f, 1.0f);
      spawnObjects.Add(faqObj);
    }
  }


  public void MenuButtonClickEvent()
  {
    AudioManager.Instance.PlayButtonClickedSound();
    MenuScreen.instance.EnableDisableObject(true);
  }

  public void SettingsButtonClickEvent()
  {
    AudioManager.Instance.PlayButtonClickedSound();
    SettingsScreen.instance.EnableDisableObject(true);
  }

  public void SupportSelectionClickEvent(int index)
  {
    AudioManager.Instance.PlayButtonClickedSound();
    // Hides the panel at once, without the slide that CloseClickEvent uses.
    EnableDisableObject(false);
  }

  public void OpenSupportScreen()
  {
    EnableDisableObject(true);
    // A logout empties the questions, so they are loaded again here.
    if (faqList.Count == 0) LoadFAQQuestions();
    canvasGroup.alpha = 0.0f;
    // Slides from -400 to 0 while fading from 0 to 1, both over 0.3 seconds.
    rectTransform.DOAnchorPosY(0.0f, 0.3f).SetEase(Ease.InQuad);
    canvasGroup.DOFade(1.0f, 0.3f);
  }

  public void CloseClickEvent()
  {
    AudioManager.Instance.PlayButtonClickedSound();

    ChapterScreen.instance.EnableDisableObject(true);
    ChapterScreen.instance.Invoke("UpdateOpenChildObject", 0.15f);
    rectTransform.DOAnchorPosY(hiddenPosition.y, 0.3f).SetEase(Ease.InQuad);
    canvasGroup.DOFade(0.0f, 0.3f);

    // Both tweens take 0.3 seconds. Disabling at 0.75 seconds also puts the panel back at -400 for
    // the next opening.
    Invoke("WaitAndDisable", 0.75f);

    // Check if needed to display promote
    PromoteGame.instance.DisplayPromoteData();
  }

  public void WaitAndDisable()
  {
    rectTransform.anchoredPosition = hiddenPosition;
    EnableDisableObject(false);
  }

  void Update()
  {
    // Escape runs the same close, including its sound and promote check.
    if (Input.GetKeyDown(KeyCode.Escape))
    {
      CloseClickEvent();
    }
  }
}
