// Stand-in for Prime31 Google In-App Billing: no store; products and prices as the game's store data holds them; billing answers unpaid, so every purchase fails.
using System.Collections.Generic;
using System.Globalization;

namespace Prime31
{
    /// <summary>
    /// Billing reports itself supported, the inventory (answered on the next frame) holds no
    /// purchases and, of the products asked for, those db_StoreData lists (name, description and
    /// USD price from the data), a purchase fails with "billing unavailable" (3) and nothing is
    /// owned to consume.
    /// </summary>
    public static class GoogleIAB
    {
        private const int BILLING_RESPONSE_RESULT_BILLING_UNAVAILABLE = 3;

        public static void enableLogging(bool shouldEnable)
        {
        }

        public static void setAutoVerifySignatures(bool shouldVerify)
        {
        }

        public static void init(string publicKey)
        {
            GoogleIABManager.RaiseBillingSupported();
        }

        public static void queryInventory(string[] skus)
        {
            List<GoogleSkuInfo> products = new List<GoogleSkuInfo>();
            foreach (string sku in skus)
            {
                StoreData data = string.IsNullOrEmpty(sku) ? null : DataManager<StoreDataManager, StoreData>.Instance.GetDataByProductID(sku);
                if (data != null && !products.Exists(p => p.productId == sku))
                {
                    products.Add(new GoogleSkuInfo
                    {
                        productId = sku,
                        title = data.Name,
                        description = data.Description,
                        price = "$" + (data.PriceInUSD / 100f).ToString("F2", CultureInfo.InvariantCulture),
                        priceCurrencyCode = "USD",
                        priceAmountMicros = data.PriceInUSD * 10000L,
                    });
                }
            }
            // the store answers asynchronously: on the next frame
            UnityEngine.Internal.Player.Post(() => GoogleIABManager.RaiseQueryInventorySucceeded(new List<GooglePurchase>(), products));
        }

        public static void purchaseProduct(string sku, string developerPayload)
        {
            GoogleIABManager.RaisePurchaseFailed("Billing unavailable: purchases are not paid here.", BILLING_RESPONSE_RESULT_BILLING_UNAVAILABLE);
        }

        public static void consumeProduct(string sku)
        {
            GoogleIABManager.RaiseConsumePurchaseFailed("Item not owned: " + sku);
        }
    }
}
