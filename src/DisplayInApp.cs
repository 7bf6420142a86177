/*
 * Fills a store row with the product's title, reward, price and bonus banner, and runs a
 * consumable purchase from click to server credit. A click shows the loading panel, hooks the
 * success and failure handlers and starts the buy, and each handler unhooks both. On success the
 * receipt is saved as pending, then posted to the server. It is removed from pending only after a
 * response that is neither logged out nor in error. A network failure offers a retry that posts
 * the same receipt again.
 */
using UnityEngine;
using UnityEngine.UI;
using RSG;
using Proyecto26;
using ThirdParty.IAP;
using ThirdParty.Analytics;
using ThirdParty;
using UnityEngine.Events;
using Assets.Scripts.Helpers;
using Assets.Scripts.Api;

public class DisplayInApp : MonoBehaviour
{
	public Text txtName;
	public Text txtAmount;
	public Text txtPurchaseAmount;
	public Text txtBanner;

	public Image imgBanner;
	public Button btnPurchase;
	public Text txtBtnPurchase;

	BankResponse.Item item;

	public void DisplayInAppData(BankResponse.Item item)
	{
		string localizedPrice = IAPManager.SharedInstance.GetProductLocalizedPriceString(item.id);

		this.item = item;

		txtName.text = item.title;
		txtAmount.text = "" + item.reward;
		// The store's localized price is used when it exists; if it is null or empty, for instance
		// before the store has loaded, item.price is shown instead.
		txtPurchaseAmount.text = string.IsNullOrEmpty(localizedPrice) ? item.price.ToString() : localizedPrice;
		// The banner's parent is shown first and hidden again when bonus is zero or less, so a row
		// filled again does not keep an old banner.
		txtBanner.transform.parent.gameObject.SetActive(true);

		if (item.bonus > 0)
			txtBanner.text = "+" + item.bonus;
		else
			txtBanner.transform.parent.gameObject.SetActive(false);
	}

	/// <summary>
	/// Each listed object must carry a CustomizeUI component, or GetComponent returns null and the
	/// call throws.
	/// </summary>
	public void UpdateColors()
	{
		GetComponent<CustomizeUI>().UpdateColors();
		txtName.GetComponent<CustomizeUI>().UpdateColors();
		txtAmount.GetComponent<CustomizeUI>().UpdateColors();
		txtPurchaseAmount.GetComponent<CustomizeUI>().UpdateColors();
		txtBanner.GetComponent<CustomizeUI>().UpdateColors();
		btnPurchase.GetComponent<CustomizeUI>().UpdateColors();
		txtBtnPurchase.GetComponent<CustomizeUI>().UpdateColors();
		imgBanner.GetComponent<CustomizeUI>().UpdateColors();
	}

	public void UpdateLocalPrice()
	{
		// Unlike DisplayInAppData, there is no fallback to item.price here, so an empty localized
		// string leaves the price blank.
		txtPurchaseAmount.text = IAPManager.SharedInstance.GetProductLocalizedPriceString(item.id);
	}

	public void InAppPurchaseClickEvent()
	{
		LoadingPanel.instance.EnableDisableObject(true, false);

		// Register For In-App Purchase Events
		IAPManager.SharedInstance.OnInAppPurchaseSuccessful += HandleOnIAPSuccess;
		// The handlers are hooked before BuyConsumable, so a result raised during the buy call
		// still reaches them.
		IAPManager.SharedInstance.OnInAppPurchaseFailed += HandleOnIAPFailed;

		// Make In-App Purchase
		IAPManager.SharedInstance.BuyConsumable(item.id);

		// Track Analytics Events
		Assets.Scripts.Helpers.IAPAnalytics.TrackEvent(Assets.Scripts.Helpers.IAPAnalytics.IAPState.init, this.item.id, IAPManager.SharedInstance.GetProductCurrencyCode(this.item.id), string.Empty, string.Empty);
		// The product id is wrapped in braces inside the label; item id "gold_1" gives "IAP Normal
		// Product {gold_1}".
		AnalyticsManager.Instance.TrackContentEvent("tap_iap_product", "IAP Normal Product {" + item.id + "}");
	}

	private void HandleOnIAPSuccess(string _productID, string _purchaseTokenReceipt, string _transactionID)
	{
		// Un-register For In-App Purchase Events
		IAPManager.SharedInstance.OnInAppPurchaseSuccessful -= HandleOnIAPSuccess;
		// Both handlers are unhooked whichever fires, so the next click adds them only once and a
		// result is never handled twice.
		IAPManager.SharedInstance.OnInAppPurchaseFailed -= HandleOnIAPFailed;

		// The purchase screen is flagged as purchased before the server confirms.
		InAppPurchaseScreen.instance.IsProductPurchased = true;

		// Track Analytics Events
		Assets.Scripts.Helpers.IAPAnalytics.TrackEvent(Assets.Scripts.Helpers.IAPAnalytics.IAPState.validated, _productID, ThirdParty.IAP.IAPManager.SharedInstance.GetProductCurrencyCode(_productID), _transactionID, _purchaseTokenReceipt);


		// Save Pending InApp Purchase
		InAppPurchaseScreen.instance.SavePending(_productID, _purchaseTokenReceipt, _transactionID);
		// The receipt is saved as pending before it is posted, so a post that never completes
		// leaves it recorded.
		this._SendPurchaseIAPInfo(_productID, _purchaseTokenReceipt, _transactionID);
	}

	/// <summary>
	/// Posts the store receipt and client version to the purchase endpoint and applies the result.
	/// It can call itself again through the retry prompt with the same arguments.
	/// </summary>
	private void _SendPurchaseIAPInfo(string _productID, string _purchaseTokenReceipt, string _transactionID)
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

		RestClient.Post(newRequest).Then(response =>
		{
			try
			{
				// The loading panel is hidden on any response, before parsing, so error and logout
				// paths also clear it.
				LoadingPanel.instance.EnableDisableObject(false ,false);
				InAppPurchaseResponse.RootObject purchaseResponse = JsonUtility.FromJson<InAppPurchaseResponse.RootObject>(response.Text);

				// Logout if required
				if (GameManager.Instance.Response_IsLoggedOut(purchaseResponse))
				{
					return;
				}

				// Check for Errors
				if (GameManager.Instance.Response_HasErrors(purchaseResponse))
				{
					GameManager.Instance.Response_ShowErrors("getAPI_PurchaseIAP", purchaseResponse, true);
					return;
				}

				// Remove Completed Transaction
				InAppPurchaseScreen.instance.RemoveCompletedTransaction(_productID, _purchaseTokenReceipt, _transactionID);

				// Process Game Data
				if (!purchaseResponse.payload.duplicate)
				{
					GameManager.Instance.getGameData().UpdateEnergyInfo(purchaseResponse.session.avatar.energy_daily, purchaseResponse.session.avatar.energy_premium);
					GameManager.Instance.UpdateSessionAdsData(purchaseResponse.session.ads);
					InAppPurchaseScreen.instance.fireworks.SetActive(true);
					// The message is the confirmation text, the reward and " PA."; a reward of 500
					// reads "... 500 PA.". The popup's button turns the fireworks off again.
					PopupScreen.instance.DisplayPopupClickEvent(LocalizationManager.SharedInstance.GetValueForKey("IN_APP_PURCHASE_CONFIRMATION", false),
						(LocalizationManager.SharedInstance.GetValueForKey("IN_APP_PURCHASE_CONFIRMATION_TEXT", false) + " " + purchaseResponse.payload.purchase.reward + " PA."), delegate (int button) { 
							InAppPurchaseScreen.instance.fireworks.SetActive(false);
				        }, true, true);

					// Track Analytics Events
					AnalyticsManager.Instance.TrackIAPEvent(purchaseResponse.payload.purchase.price, purchaseResponse.payload.purchase.currency, _productID);
					Assets.Scripts.Helpers.IAPAnalytics.TrackEvent(Assets.Scripts.Helpers.IAPAnalytics.IAPState.completed, _productID, ThirdParty.IAP.IAPManager.SharedInstance.GetProductCurrencyCode(_productID), string.Empty, string.Empty);
				}
			}
			catch (System.Exception e)
			{
				// A parse or processing exception is reported and tracked as completed_error, with
				// no retry; the receipt stays pending unless removal had already run.
				ErrorReporting.Send(newRequest, response, e.ToString());
				Assets.Scripts.Helpers.IAPAnalytics.TrackEvent(Assets.Scripts.Helpers.IAPAnalytics.IAPState.completed_error, _productID, ThirdParty.IAP.IAPManager.SharedInstance.GetProductCurrencyCode(_productID), string.Empty, string.Empty);
			}
		})
		.Catch(err =>
		{
			ErrorReporting.Send(newRequest, err.ToString());
			// A failed request offers a retry that posts the same product, receipt and transaction
			// again; each failure also tracks completed_error.
			GameManager.Instance.Response_ErrorRetry(0, () =>
			{
				this._SendPurchaseIAPInfo(_productID, _purchaseTokenReceipt, _transactionID);
			});
			Assets.Scripts.Helpers.IAPAnalytics.TrackEvent(Assets.Scripts.Helpers.IAPAnalytics.IAPState.completed_error, _productID, ThirdParty.IAP.IAPManager.SharedInstance.GetProductCurrencyCode(_productID), string.Empty, string.Empty);
		});
	}

	private void HandleOnIAPFailed(string failureReason, bool showToUser)
	{
		// Un-register For In-App Purchase Events
		IAPManager.SharedInstance.OnInAppPurchaseSuccessful -= HandleOnIAPSuccess;
		IAPManager.SharedInstance.OnInAppPurchaseFailed -= HandleOnIAPFailed;

		LoadingPanel.instance.EnableDisableObject(false, false);
		// The reason always goes to the info panel; the game-level error dialog appears only when
		// showToUser is true.
		InfoPanel.instance.ShowErrorMessage(failureReason);

		if (showToUser)
		{
			GameManager.Instance.ShowErrorMessage("IAP Failed", failureReason);
		}
	}
}
