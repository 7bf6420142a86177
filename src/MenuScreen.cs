using Assets.Scripts.Api;
using Assets.Scripts.Helpers;
using DG.Tweening;
using UnityEngine;
using UnityEngine.UI;

public class MenuScreen : MonoBehaviour
{
	#region PUBLIC VARIABLES	

	public static MenuScreen instance;
	#endregion PUBLIC VARIABLES

	#region DATA MEMBERS

	[SerializeField] RectTransform rectTransform;

	public AspectRatioFitter bgRatio;
	
	public AspectRatioFitter logoRatio;

	public UnityEngine.UI.Image bg;

	public UnityEngine.UI.Image logo;

	public GameObject memoriesPanel;

	public GameObject dressupPanel;

    [HideInInspector]
	public bool isMemoriesEnabled=false;

	[HideInInspector]
	public bool isDressupEnabled=false;

	public UnityEngine.UI.Image imgEnergyFillBar;

	public UnityEngine.UI.Text txtEnergy;

	public UnityEngine.UI.Text txtEnergyPremium;

	public UnityEngine.UI.Image imgEnergyPremiumFillBar;

	public static int maxDaily;

	public static int startEnergy;

	private Vector2 hiddenPosition = new Vector2(-900, 0);

	public CanvasGroup canvasGroup;

	#endregion DATA MEMBERS

	#region UNITY_CALLBACKS
	private void Awake()
	{
		instance = this;
		ActionEvents.OnLoadGameData += OnLoadGameData;
        ActionEvents.OnLogoutPlayer += OnLogoutPlayer;

        EnableDisableObject(false);
    }

	private void OnDestroy()
	{
		ActionEvents.OnLoadGameData -= OnLoadGameData;
		ActionEvents.OnLogoutPlayer -= OnLogoutPlayer;
	}
	#endregion UNITY_CALLBACKS

	public void EnableDisableObject(bool value)
	{
		gameObject.SetActive(value);
	}
	private void OnLogoutPlayer()
	{		
		EnableDisableObject(false);
	}

	private void OnLoadGameData()
	{
		EnableDisableObject(true);
		bg.sprite = Resources.Load<Sprite>("Default/chapter-background");

		if (bg.sprite != null)
		{
			bgRatio.aspectRatio = (float)bg.sprite.texture.width / (float)bg.sprite.texture.height;
		}

		logo.sprite = Resources.Load<Sprite>("Default/logo");

		if (logo.sprite != null)
		{
			logoRatio.aspectRatio = (float)logo.sprite.texture.width / (float)logo.sprite.texture.height;
		}

		rectTransform.anchoredPosition = hiddenPosition;
		memoriesPanel.SetActive(isMemoriesEnabled);
		dressupPanel.SetActive(isDressupEnabled);
		EnableDisableObject(false);
	}

	public void UpdatePlayerInfo(int energyDaily , int energyPremium)
	{
		txtEnergy.text = energyDaily + "/" + maxDaily;
		imgEnergyFillBar.fillAmount = (float)energyDaily / (float)maxDaily;
		txtEnergyPremium.text = energyPremium.ToString();
		imgEnergyPremiumFillBar.fillAmount = (float)energyPremium / 3000;
	}

    public void OpenMenuScreen()
    {
		EnableDisableObject(true);

	    rectTransform.DOAnchorPosX(0, 0.4f).SetEase(Ease.OutQuad);
    }

	public void MenuScreenClickEvent()
    {	
		AudioManager.Instance.PlayButtonClickedSound();
		ChapterScreen.instance.Invoke("UpdateOpenChildObject", 0.15f);
        rectTransform.DOAnchorPosX(hiddenPosition.x, 0.2f).SetEase(Ease.InQuad);
        Invoke("WaitAndDisable", 0.25f);
    }

    public void WaitAndDisable()
    {
        EnableDisableObject(false);
		rectTransform.anchoredPosition = hiddenPosition;
    }

	public void ChaptersClickEvent()
	{
		AudioManager.Instance.PlayButtonClickedSound();
	}

	public void BankClickEvent()
	{
		AudioManager.Instance.PlayButtonClickedSound();
		InAppPurchaseScreen.instance.OpenBankScreen(false);
		rectTransform.anchoredPosition = hiddenPosition;
		EnableDisableObject(false);		
		Invoke("DisableChapterScreenWithDelay", 0.5f);
		ThirdParty.Analytics.AnalyticsManager.Instance.TrackContentEvent("bank","");
	}

	public void FreeApClickEvent()
	{
		AudioManager.Instance.PlayButtonClickedSound();
		FreeApScreen.instance.LoadChestRewards();
		FreeApScreen.instance.OpenFreeAppScreen();
		rectTransform.anchoredPosition = hiddenPosition;
		EnableDisableObject(false);
		ChapterScreen.instance.chestAnimation.SetActive(false);
		Invoke("DisableChapterScreenWithDelay", 0.5f);
	}

	public void MemoriesClickEvent()
	{
		AudioManager.Instance.PlayButtonClickedSound();
		PicturePageScreen.instance.OpenPictureScreen();
		rectTransform.anchoredPosition = hiddenPosition;
		EnableDisableObject(false);
		Invoke("DisableChapterScreenWithDelay", 0.5f);
	}
	
	public void DressUpClickEvent()
	{
		AudioManager.Instance.PlayButtonClickedSound();
        Assets.Scripts.DressUp.DressUpScreen.instance.OpenDressUpScreen(false);
        rectTransform.anchoredPosition = hiddenPosition;
		EnableDisableObject(false);
		Invoke("DisableChapterScreenWithDelay", 0.5f);
	}
	public void OurGamesClickEvent()
	{
		AudioManager.Instance.PlayButtonClickedSound();
		rectTransform.anchoredPosition = hiddenPosition;
		EnableDisableObject(false);
		string link = "https://play.google.com/store/apps/dev?id=DEVELOPER_ID";
#if UNITY_IOS
		link = "https://play.google.com/store/apps/dev?id=DEVELOPER_ID";
#endif
		Application.OpenURL(link);
	}

	public void ActuLinkClickEvent()
	{
		AudioManager.Instance.PlayButtonClickedSound();
		rectTransform.anchoredPosition = hiddenPosition;
		EnableDisableObject(false);
		Application.OpenURL(GameManager.Instance.getGameData().GetBigConfig().payload.links.actu);
	}


	private void DisableChapterScreenWithDelay()
	{
		ChapterScreen.instance.EnableDisableObject(false);
	}
	private void Update()
	{
		if (Input.GetKeyDown(KeyCode.Escape))
		{
			MenuScreenClickEvent();
		}
	}
	#region PRIVATE METHODS	

	#endregion PRIVATE METHODS
}
