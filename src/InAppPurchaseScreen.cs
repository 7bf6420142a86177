/*
 * Bank screen that lists products fetched from the server, starts store purchases and reports
 * completed ones back to the server. On game-data load it sets the art, requests the product list,
 * and resends purchases left in the pending file. When the list arrives, the entry at
 * bestProductIndex fills the featured top panel and the rest become rows, and the store is
 * initialised with every product id. A successful store purchase is appended to IAP.txt under the
 * persistent data path before it is posted, and its line is removed only once the server answers
 * without errors, so an unfinished report is retried on the next load. Closing hands focus back to
 * the screen that opened the bank and may show an interstitial.
 */
using Assets.Scripts.Api;
using Assets.Scripts.Helpers;
using Proyecto26;
using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using UnityEngine;
using UnityEngine.UI;
using static poco.BaseRootObject;
using ThirdParty.IAP;
using ThirdParty.Analytics;
using ThirdParty.Mediation;
using DG.Tweening;

#pragma warning disable CS0618, CS0109, CS0008, CS0105, CS0169, CS0414

public class InAppPurchaseScreen : MonoBehaviour {
    public GameObject fireworks;
    public static InAppPurchaseScreen instance;
    /// <summary>
    /// Set by a successful store purchase and cleared on every close; while true, closing skips the
    /// interstitial.
    /// </summary>
    public bool IsProductPurchased;

    [SerializeField]
    RectTransform rectTransform;
    [SerializeField]
    bool triggerScreenChange;
    [SerializeField]
    RectTransform scrollContainer;
    /// <summary>
    /// Last seen panel size; Update compares the current rect against it to detect size or
    /// orientation changes.
    /// </summary>
    Rect lastRect;

    public AspectRatioFitter bgRatio;
    public Image bg;
    public Image imgCharcterTopPanel;
    public RectTransform bankDataParent;
    /// <summary>
    /// Server-given index into bankDataList of the featured product; that entry goes to the top
    /// panel and gets no row.
    /// </summary>
    int bestProductIndex;
    public Text txtName;
    public Text txtAmount;
    public Text txtPurchaseAmount;
    public Text txtBanner;
    public CanvasGroup canvasGroup;
    bool fromGamePlay;
    /// <summary>
    /// Anchored offset below the anchor where the panel rests while hidden.
    /// </summary>
    Vector2 hiddenPosition = new Vector2(0f, -400f);
    List<BankResponse.Item> bankDataList = new List<BankResponse.Item>();
    List<GameObject> spawnObjects = new List<GameObject>();

    void Awake()
    {
        instance = this;
        // The handlers are attached here once and are not detached by deactivation, so load and
        // logout events still reach the screen while it is hidden.
        ActionEvents.OnLoadGameData += OnLoadGameData;
        ActionEvents.OnLogoutPlayer += OnLogoutPlayer;
        EnableDisableObject(false);
        lastRect = rectTransform.rect;
    }

    public void EnableDisableObject(bool value)
    {
        gameObject.SetActive(value);
    }

    void OnLogoutPlayer()
    {
        // Destroys every spawned row through the spawner and empties the product data, so nothing
        // from the previous account stays on screen.
        for (int i = 0; i < spawnObjects.Count; i++)
        {
            Spawner.Destroy(spawnObjects[i]);
        }
        spawnObjects.Clear();
        bankDataList.Clear();
        EnableDisableObject(false);
    }

    void OnLoadGameData()
    {
        // The object is active only for the length of this method; the server answer for the
        // product list may arrive after it is deactivated again.
        EnableDisableObject(true);
        bg.sprite = Resources.Load<Sprite>("Default/chapter-background");
        if (bg.sprite != null)
        {
            // Matches the fitter to the sprite's texture; e.g. a 2048 by 1024 texture gives an
            // aspect ratio of 2.
            bgRatio.aspectRatio = (float)bg.sprite.texture.width / (float)bg.sprite.texture.height;
        }
        imgCharcterTopPanel.sprite = Resources.Load<Sprite>("Default/npc-default");
        rectTransform.anchoredPosition = hiddenPosition;
        LoadBankData();
        // Pending purchases from an earlier session are resent on each game-data load.
        ResendPendingIAPs();
        EnableDisableObject(false);
    }

    void LoadBankData()
    {
        EnableDisableObject(true);
        // Clearing first keeps a reload from adding a second set of rows.
        ResetInAppData();
        _LoadBankData();
    }

    void _LoadBankData()
    {
        CSRequestHelper request = new CSRequestHelper
        {
            Uri = RestApi.getAPI_GetBankList(),
            Method = "GET"
        };
        // The callback replaces the list and the featured index, then spawns rows; it runs when
        // the server answers, not during this call.
        ClientServerManager.SendServerCall<string>(request, (response) => {
            BankResponse.RootObject json = JsonUtility.FromJson<BankResponse.RootObject>(response);
            bankDataList = json.payload.items;
            bestProductIndex = json.payload.bestProductIndex;
            SpawnBankData();
        }, true);
    }

    void SpawnBankData()
    {
        List<string> productIds = new List<string>();
        for (int i = 0; i < bankDataList.Count; i++)
        {
            productIds.Add(bankDataList[i].id);
            // The featured product still goes into productIds so the store knows it, but it gets
            // no row; e.g. with 4 items and bestProductIndex 1, rows are spawned for items 0, 2
            // and 3.
            if (i != bestProductIndex)
            {
                GameObject inAppObject = Spawner.Spawn("InApp");
                DisplayInApp displayInApp = inAppObject.GetComponent<DisplayInApp>();
                displayInApp.UpdateColors();
                displayInApp.DisplayInAppData(bankDataList[i]);
                inAppObject.transform.SetParent(bankDataParent);
                // displayOrder counts from 1, so an item with displayOrder 3 goes to sibling index
                // 2.
                inAppObject.transform.SetSiblingIndex(bankDataList[i].displayOrder - 1);
                inAppObject.transform.localScale = new Vector3(1f, 1f, 1f);
                // SetParent keeps the world position by default, so the spawned position is zeroed
                // after parenting.
                inAppObject.transform.position = Vector3.zero;
                inAppObject.transform.localPosition = Vector3.zero;
                spawnObjects.Add(inAppObject);
            }
        }
        DisplayBestProduct();
        // The handler detaches itself after its first call, when it swaps the server prices for
        // the store's localized prices.
        IAPManager.SharedInstance.OnInAppPurchaseInitialized += HandleOnInAppPurchaseInitialized;
        IAPManager.SharedInstance.Init(productIds);
    }

    void DisplayBestProduct()
    {
        // Indexes bankDataList with the server's bestProductIndex, which must lie within the list.
        string localPrice = IAPManager.SharedInstance.GetProductLocalizedPriceString(bankDataList[bestProductIndex].id);
        txtName.text = bankDataList[bestProductIndex].title;
        txtAmount.text = "" + bankDataList[bestProductIndex].reward;
        // Before the store is initialised the localized string can be empty, so the server price
        // is shown instead.
        txtPurchaseAmount.text = String.IsNullOrEmpty(localPrice) ? bankDataList[bestProductIndex].price.ToString() : localPrice;
        txtBanner.transform.parent.gameObject.SetActive(true);
        // The banner shows only for a positive bonus, e.g. bonus 20 shows "+20"; zero or less
        // hides the banner's parent.
        if (bankDataList[bestProductIndex].bonus > 0)
        {
            txtBanner.text = "+" + bankDataList[bestProductIndex].bonus;
        }
        else
        {
            txtBanner.transform.parent.gameObject.SetActive(false);
        }
    }

    public void InAppBestProductClickEvent()
    {
        // Ignores the tap while the list is empty or not yet loaded.
        if (bestProductIndex >= 0 && bestProductIndex < bankDataList.Count)
        {
            // The overlay stays up until the failure handler or the server reply hides it.
            LoadingPanel.instance.EnableDisableObject(true, false);
            // Both handlers are attached per purchase attempt, and each one detaches both on
            // either outcome.
            IAPManager.SharedInstance.OnInAppPurchaseSuccessful += HandleOnIAPSuccess;
            IAPManager.SharedInstance.OnInAppPurchaseFailed += HandleOnIAPFailed;
            IAPManager.SharedInstance.BuyConsumable(bankDataList[bestProductIndex].id);
            IAPAnalytics.TrackEvent(IAPAnalytics.IAPState.init, bankDataList[bestProductIndex].id, IAPManager.SharedInstance.GetProductCurrencyCode(bankDataList[bestProductIndex].id), String.Empty, String.Empty);
            AnalyticsManager.Instance.TrackContentEvent("tap_iap_product", "IAP Best Product {" + bankDataList[bestProductIndex].id + "}");
        }
    }

    void ResetInAppData()
    {
        for (int i = 0; i < spawnObjects.Count; i++)
        {
            Spawner.Destroy(spawnObjects[i]);
        }
        spawnObjects.Clear();
        bankDataList.Clear();
    }

    void OnEnable()
    {
        // Reasserts the static reference each time the screen becomes active.
        instance = this;
    }

    public void OpenBankScreen(bool fromGamePlay)
    {
        // Starts transparent so the fade-in runs alongside the slide up from the hidden offset.
        canvasGroup.alpha = 0f;
        this.fromGamePlay = fromGamePlay;
        EnableDisableObject(true);
        // A logout empties the list, so it is loaded again here.
        if (bankDataList.Count == 0) LoadBankData();
        rectTransform.DOAnchorPosY(0f, 0.3f).SetEase(Ease.InQuad);
        canvasGroup.DOFade(1f, 0.3f);
    }

    public void CloseClickEvent()
    {
        AudioManager.Instance.PlayButtonClickedSound();
        // Focus goes back to whichever screen opened the bank, as recorded by OpenBankScreen; the
        // chapter screen is reactivated before its refresh is scheduled.
        if (fromGamePlay)
        {
            GamePlayScreen.Instance.Invoke("UpdateOpenChildObject", 0.15f);
        }
        else
        {
            ChapterScreen.instance.EnableDisableObject(true);
            ChapterScreen.instance.Invoke("UpdateOpenChildObject", 0.15f);
        }
        rectTransform.DOAnchorPosY(hiddenPosition.y, 0.3f).SetEase(Ease.InQuad);
        canvasGroup.DOFade(0f, 0.3f);
        // 0.75 s leaves the 0.3 s slide and fade finished before the object is deactivated.
        Invoke("WaitAndDisable", 0.75f);
        PromoteGame.instance.DisplayPromoteData();
        // An interstitial is scheduled 0.5 s after closing unless a purchase succeeded during this
        // visit; the flag is then reset for the next visit.
        if (!IsProductPurchased)
        {
            Invoke("ShowAdWithDelay", 0.5f);
        }
        IsProductPurchased = false;
    }

    void ShowAdWithDelay()
    {
        // The event is tracked only when the mediation call returns true.
        if (MediationManager.Instance.ShowInterstitial(GameManager.Instance.getGameData().GetUserId().ToString(), "In-Game Leaving Bank"))
        {
            AnalyticsManager.Instance.TrackContentEvent("interstitial", "On Leave Bank Screen");
        }
    }

    void WaitAndDisable()
    {
        EnableDisableObject(false);
        // Resets the position after disabling, so the next open slides in from the hidden offset.
        rectTransform.anchoredPosition = hiddenPosition;
    }

    void HandleOnInAppPurchaseInitialized(bool result)
    {
        IAPManager.SharedInstance.OnInAppPurchaseInitialized -= HandleOnInAppPurchaseInitialized;
        if (result)
        {
            for (int i = 0; i < spawnObjects.Count; i++)
            {
                spawnObjects[i].GetComponent<DisplayInApp>().UpdateLocalPrice();
            }
            // Only an upper bound is checked before the featured price is replaced with the
            // store's localized string.
            if (bestProductIndex < bankDataList.Count)
            {
                txtPurchaseAmount.text = IAPManager.SharedInstance.GetProductLocalizedPriceString(bankDataList[bestProductIndex].id);
            }
        }
    }

    void HandleOnIAPSuccess(string _productID, string _purchaseTokenReceipt, string _transactionID)
    {
        IAPManager.SharedInstance.OnInAppPurchaseSuccessful -= HandleOnIAPSuccess;
        IAPManager.SharedInstance.OnInAppPurchaseFailed -= HandleOnIAPFailed;
        // Marks this visit so CloseClickEvent skips the interstitial.
        IsProductPurchased = true;
        IAPAnalytics.TrackEvent(IAPAnalytics.IAPState.validated, _productID, IAPManager.SharedInstance.GetProductCurrencyCode(_productID), _transactionID, _purchaseTokenReceipt);
        // Writing the pending line before the server call means a lost connection or a closed app
        // leaves the purchase for ResendPendingIAPs to send again.
        SavePending(_productID, _purchaseTokenReceipt, _transactionID);
        _SendPurchaseIAPInfo(_productID, _purchaseTokenReceipt, _transactionID);
    }

    /// <summary>
    /// Posts the receipt to the server. On a reply, the loading panel is hidden first. A logged-out
    /// or error response returns early and leaves the pending line in place. Otherwise the pending
    /// line is removed; for a purchase the server does not flag as a duplicate, energy and ads data
    /// are updated and a confirmation popup with fireworks is shown. A failed request offers a
    /// retry that calls this method again with the same three values.
    /// </summary>
    public void _SendPurchaseIAPInfo(string _productID, string _purchaseTokenReceipt, string _transactionID)
    {
        RequestHelper newRequest = new RequestHelper
        {
            Uri = RestApi.getAPI_PurchaseIAP(),
            Method = "POST",
            Headers = GameManager.Instance.getGameData().buildAuthDict(),
            Body = new InAppPurchaseResponse.InputParamsAndroid
            {
                productId = _productID,
                purchaseToken = _purchaseTokenReceipt,
                transactionId = _transactionID,
                clientVersion = Application.version
            }
        };
        RestClient.Post(newRequest).Then((response) => {
            try
            {
                LoadingPanel.instance.EnableDisableObject(false, false);
                InAppPurchaseResponse.RootObject json = JsonUtility.FromJson<InAppPurchaseResponse.RootObject>(response.Text);
                if (GameManager.Instance.Response_IsLoggedOut(json))
                {
                    return;
                }
                if (GameManager.Instance.Response_HasErrors(json))
                {
                    GameManager.Instance.Response_ShowErrors("getAPI_PurchaseIAP", json, true);
                    return;
                }
                // Removal comes before the duplicate check, so a purchase the server already
                // recorded also leaves the pending file.
                RemoveCompletedTransaction(_productID, _purchaseTokenReceipt, _transactionID);
                if (!json.payload.duplicate)
                {
                    GameManager.Instance.getGameData().UpdateEnergyInfo(json.session.avatar.energy_daily, json.session.avatar.energy_premium);
                    GameManager.Instance.UpdateSessionAdsData(json.session.ads);
                    fireworks.SetActive(true);
                    PopupScreen.instance.DisplayPopupClickEvent(
                        LocalizationManager.SharedInstance.GetValueForKey("IN_APP_PURCHASE_CONFIRMATION", false),
                        LocalizationManager.SharedInstance.GetValueForKey("IN_APP_PURCHASE_CONFIRMATION_TEXT", false) + " " + json.payload.purchase.reward + " PAs.",
                        (button) => {
                            fireworks.SetActive(false);
                        }, true, true);
                    AnalyticsManager.Instance.TrackIAPEvent(json.payload.purchase.price, json.payload.purchase.currency, _productID);
                    IAPAnalytics.TrackEvent(IAPAnalytics.IAPState.completed, _productID, IAPManager.SharedInstance.GetProductCurrencyCode(_productID), String.Empty, String.Empty);
                }
            }
            catch (Exception e)
            {
                // An exception while handling the reply is reported; the pending line stays unless
                // removal had already run.
                ErrorReporting.Send(newRequest, response, e.ToString());
                IAPAnalytics.TrackEvent(IAPAnalytics.IAPState.completed_error, _productID, IAPManager.SharedInstance.GetProductCurrencyCode(_productID), String.Empty, String.Empty);
            }
        }).Catch((err) => {
            ErrorReporting.Send(newRequest, err.ToString());
            GameManager.Instance.Response_ErrorRetry(0, () => {
                _SendPurchaseIAPInfo(_productID, _purchaseTokenReceipt, _transactionID);
            });
            IAPAnalytics.TrackEvent(IAPAnalytics.IAPState.completed_error, _productID, IAPManager.SharedInstance.GetProductCurrencyCode(_productID), String.Empty, String.Empty);
        });
    }

    void HandleOnIAPFailed(string failureReason, bool showToUser)
    {
        IAPManager.SharedInstance.OnInAppPurchaseSuccessful -= HandleOnIAPSuccess;
        IAPManager.SharedInstance.OnInAppPurchaseFailed -= HandleOnIAPFailed;
        LoadingPanel.instance.EnableDisableObject(false, false);
        // InfoPanel shows the reason only in dev mode; the player sees an error only when the
        // store sets showToUser.
        InfoPanel.instance.ShowErrorMessage(failureReason);
        if (showToUser)
        {
            GameManager.Instance.ShowErrorMessage("Purchase Failed", failureReason);
        }
    }

    /// <summary>
    /// Reads the pending file, deletes it, then appends each entry again through SavePending before
    /// resending it, so confirmed entries are removed later and unconfirmed ones stay recorded.
    /// Each line holds product id, token and transaction id separated by single spaces. A line with
    /// fewer than three fields is skipped; this includes the empty string that Split leaves after
    /// the final newline. Any exception is only passed to InfoPanel.
    /// </summary>
    public void ResendPendingIAPs()
	{
		try
		{
            if (File.Exists(Application.persistentDataPath + Path.DirectorySeparatorChar + "IAP.txt"))
            {
				String content = File.ReadAllText(Application.persistentDataPath + Path.DirectorySeparatorChar + "IAP.txt");
				// Deleting before resending lets SavePending rebuild the file with just the
				// entries being retried.
				File.Delete(Application.persistentDataPath + Path.DirectorySeparatorChar + "IAP.txt");
				if (!String.IsNullOrEmpty(content))
				{
					string[] lines = content.Split('\n');
					for (int i = 0; i < lines.Length; i++) {
						string[] values = lines[i].Split(' ');
						if (values.Length >= 3)
						{
							SavePending(values[0], values[1], values[2]);
							_SendPurchaseIAPInfo(values[0], values[1], values[2]);
						}
					}
				}
			}
		}
        catch (Exception e)
        {
            InfoPanel.instance.ShowErrorMessage("Exception: " + e.Message);
        }
	}

    public void RemoveCompletedTransaction(string productId, string purchaseToken, string transactionId)
    {
		// Must match the exact text SavePending appended, spaces and newline included; e.g.
		// product p1, token t and transaction x are removed as the line "p1 t x" plus the newline,
		// wherever it occurs.
		string contentToRemove = productId + ' ' + purchaseToken + ' ' + transactionId + Environment.NewLine;
		try
        {
			// A missing file makes ReadAllText throw, and the exception is only passed to
			// InfoPanel.
			string content = File.ReadAllText(Application.persistentDataPath + Path.DirectorySeparatorChar + "IAP.txt");
			content = content.Replace(contentToRemove, String.Empty);
			File.WriteAllText(Application.persistentDataPath + Path.DirectorySeparatorChar + "IAP.txt", content);
        }
        catch (Exception e)
        {
			InfoPanel.instance.ShowErrorMessage("Exception: " + e.Message);
		}
	}


	public void SavePending(string productId, string purchaseTokenReceipt, string transactionId)
    {
        try
		{
			// One line per purchase, with the three values separated by spaces, in the form
			// ResendPendingIAPs and RemoveCompletedTransaction parse.
			File.AppendAllText(Application.persistentDataPath + Path.DirectorySeparatorChar + "IAP.txt", productId + ' ' + purchaseTokenReceipt + ' ' + transactionId + Environment.NewLine);
		}
		catch (Exception e)
		{
            InfoPanel.instance.ShowErrorMessage("Exception: " + e.Message);
		}
	}

    /// <summary>
    /// In portrait (width below height) the scroll container takes the panel's height and the
    /// product list 500 units less, e.g. a 1920-tall panel gives 1920 and 1420. Landscape uses
    /// fixed heights of 1600 and 1100.
    /// </summary>
    void OnScreenSizeChange()
    {
        if (rectTransform.rect.width < rectTransform.rect.height)
        {
            scrollContainer.SetSizeWithCurrentAnchors(RectTransform.Axis.Vertical, rectTransform.rect.height);
            bankDataParent.SetSizeWithCurrentAnchors(RectTransform.Axis.Vertical, rectTransform.rect.height - 500f);
        }
        else
        {
            scrollContainer.SetSizeWithCurrentAnchors(RectTransform.Axis.Vertical, 1600f);
            bankDataParent.SetSizeWithCurrentAnchors(RectTransform.Axis.Vertical, 1100f);
        }
    }

    void Update()
    {
        if (Input.GetKeyDown(KeyCode.Escape))
        {
            CloseClickEvent();
        }
        // The rect is polled every frame to catch size changes.
        if (!lastRect.Equals(rectTransform.rect))
        {
            lastRect = rectTransform.rect;
            OnScreenSizeChange();
        }
    }
}
