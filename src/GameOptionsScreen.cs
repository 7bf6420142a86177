/*
 * A settings panel that slides in from above. Opening it activates the object, copies the music
 * and effects states from the audio manager onto the two toggles, and slides the panel from the
 * hidden offset to y = 0 over 0.3 s. Closing, by button or Escape, slides it back up, asks the
 * gameplay screen to refresh its open child after 0.15 s, and deactivates the object 0.45 s later.
 * Exiting runs the same close, then switches to the title state and restarts promotion and
 * background music.
 */
using Assets.Scripts.Api;
using Assets.Scripts.Helpers;
using OldMoatGames;
using Proyecto26;
using UnityEngine;
using UnityEngine.UI;
using static poco.BaseRootObject;
using ThirdParty.Analytics;
using DG.Tweening;
using Facebook.Unity;
using UnityEngine.EventSystems;
using ThirdParty.IAP;

#pragma warning disable CS0618, CS0109, CS0008, CS0105, CS0169, CS0414

public class GameOptionsScreen : MonoBehaviour
{
    public static GameOptionsScreen instance;

    [SerializeField]
    RectTransform rectTransform;
    /// <summary>
    /// Anchored offset where the panel rests while hidden; closing slides back to this y.
    /// </summary>
    Vector2 hiddenPosition = new Vector2(0f, 500f);

    public Toggle musicToggle;
    public Toggle backgroundEffectToggle;
    public CanvasGroup canvasGroup;
    void Awake()
	{
        instance = this;
        EnableDisableObject(false);
    }

    public void EnableDisableObject(bool value)
    {
        gameObject.SetActive(value);
        if (value)
        {
            // The toggles are refreshed from stored audio settings on every show; the
            // background-effect toggle reflects the sfx setting.
            musicToggle.isOn = AudioManager.Instance.IsMusicEnabled();
            backgroundEffectToggle.isOn = AudioManager.Instance.IsSfxEnabled();

        }
        // Every enable or disable snaps the panel to the hidden offset, so each open starts its
        // slide from there.
        rectTransform.anchoredPosition = hiddenPosition;
    }
    #region ACTION_EVENTS_METHODS
    void OnLoadGameData() 
	{
    }

    #endregion
    #region CLICK_EVENTS
    public void EnableMusicClickEvent()
    {
        AudioManager.Instance.ToggleMusicSettings();
        AudioManager.Instance.PlayButtonClickedSound();

    }

    public void EnableBackgroundClickEvent()
	{
        AudioManager.Instance.ToggleSfxSettings();
        AudioManager.Instance.PlayButtonClickedSound();
    }

    public void ExitTheGameClickEvent()
	{
        CloseTheScreenClickEvent();
        GameManager.Instance.SwitchTo(GameManager.GAMESTATE_TITLE);
        PromoteGame.instance.DisplayPromoteData();
        AudioManager.Instance.PlayBackgroundMusic();
    }

    public void ReportClickEvent()
	{
    }

    public void PreviuslyClickEvent()
	{
	}

    public void EnableEffectsClickEvent()
	{
	}

    public void OpenSettingsScreen()
	{
        EnableDisableObject(true);
        rectTransform.DOAnchorPosY(0f, 0.3f).SetEase(Ease.OutQuad);
    }

    public void CloseTheScreenClickEvent()
    {
        AudioManager.Instance.PlayButtonClickedSound();
        GamePlayScreen.Instance.Invoke("UpdateOpenChildObject", 0.15f);
        rectTransform.DOAnchorPosY(hiddenPosition.y, 0.3f).SetEase(Ease.OutQuad);
        // 0.45 s outlasts the 0.3 s slide, so the object is deactivated only after it has moved
        // off.
        Invoke("WaitAndDisable", 0.45f);
    }

    void WaitAndDisable()
	{
        rectTransform.anchoredPosition = hiddenPosition;
        EnableDisableObject(false);
    }
    #endregion
    #region UNITY_METHODS

    void Update()
    {
        if (Input.GetKeyDown(KeyCode.Escape))
        {
            CloseTheScreenClickEvent();
        }
    }

	#endregion
}
