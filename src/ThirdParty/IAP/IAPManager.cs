/*
 * A plain, lazily created singleton that acts as the Unity IAP store listener and reports results
 * through three events. Init registers every id as a consumable and starts Unity Purchasing once.
 * OnInitialized keeps the controller, which every product lookup needs, and raises the initialized
 * event. Buying checks that the product is known and purchasable before asking the controller, and
 * reports failures through OnInAppPurchaseFailed. Completed purchases go to
 * OnInAppPurchaseSuccessful subscribers or, when there are none, straight to InAppPurchaseScreen
 * to be saved and sent.
 */
using System;
using System.Collections.Generic;
using UnityEngine.Purchasing;

namespace ThirdParty.IAP
{
    public class IAPManager : IStoreListener
    {
        public event Action<bool> OnInAppPurchaseInitialized;
        public event Action<string, string, string> OnInAppPurchaseSuccessful;
        public event Action<string, bool> OnInAppPurchaseFailed;

        private static IAPManager _instance;
        public static IAPManager SharedInstance
        {
            get
            {
                if (_instance == null)
                {
                    _instance = new IAPManager();
                }
                return _instance;
            }
        }

        private IStoreController controller;
        /// <summary>
        /// Set while Unity Purchasing is starting, so a second Init during that time starts nothing
        /// and raises nothing.
        /// </summary>
        private bool isInitializing;

        /// <summary>
        /// Starts the store with the products once; a later call only reports the state again.
        /// The result is true only when the store gave localized prices.
        /// </summary>
        public void Init(List<string> productIds)
        {
            // Once the store is ready, Init ignores the new list and just raises the initialized
            // event again.
            if (controller != null)
            {
                RaiseInitialized();
                return;
            }
            if (isInitializing)
            {
                return;
            }
            isInitializing = true;
            var builder = ConfigurationBuilder.Instance();
            foreach (string id in productIds)
            {
                builder.AddProduct(id, ProductType.Consumable);
            }
            UnityPurchasing.Initialize(this, builder);
        }

        public void BuyConsumable(string productId)
        {
            Product product = GetProduct(productId);
            if (product == null || !product.availableToPurchase)
            {
                // Before initialization every product lookup gives null, so the reason tells a
                // missing store apart from an unknown or unavailable product.
                RaiseFailed(controller == null ? "Store not initialized" : "Product not available: " + productId, true);
                return;
            }
            controller.InitiatePurchase(product);
        }

        public string GetProductLocalizedPriceString(string productId)
        {
            Product product = GetProduct(productId);
            // An unknown id, a store that is not ready or a missing price all give an empty
            // string.
            return product == null ? string.Empty : product.metadata.localizedPriceString ?? string.Empty;
        }

        public string GetProductCurrencyCode(string productId)
        {
            Product product = GetProduct(productId);
            return product == null ? string.Empty : product.metadata.isoCurrencyCode ?? string.Empty;
        }

        public void OnInitialized(IStoreController controller)
        {
            this.controller = controller;
            isInitializing = false;
            RaiseInitialized();
        }

        public PurchaseProcessingResult ProcessPurchase(PurchaseEventArgs e)
        {
            Product product = e.purchasedProduct;
            if (OnInAppPurchaseSuccessful != null)
            {
                OnInAppPurchaseSuccessful(product.definition.id, product.receipt, product.transactionID);
            }
            else
            {
                InAppPurchaseScreen.instance.SavePending(product.definition.id, product.receipt, product.transactionID);
                InAppPurchaseScreen.instance._SendPurchaseIAPInfo(product.definition.id, product.receipt, product.transactionID);
            }
            // Complete tells Unity IAP the purchase is finished, so the store will not deliver it
            // again; the receipt is handed on before this returns.
            return PurchaseProcessingResult.Complete;
        }

        public void OnPurchaseFailed(Product product, PurchaseFailureReason reason)
        {
            RaiseFailed(reason.ToString(), true);
        }

        private Product GetProduct(string productId)
        {
            return controller == null ? null : controller.products.WithID(productId);
        }

        private void RaiseFailed(string reason, bool showToUser)
        {
            if (OnInAppPurchaseFailed != null)
            {
                OnInAppPurchaseFailed(reason, showToUser);
            }
        }

        private void RaiseInitialized()
        {
            // True if any product has a price; with three products and one price it is still true.
            bool hasPrices = Array.Exists(controller.products.all, p => !string.IsNullOrEmpty(p.metadata.localizedPriceString));
            if (OnInAppPurchaseInitialized != null)
            {
                OnInAppPurchaseInitialized(hasPrices);
            }
        }
    }
}
