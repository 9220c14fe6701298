// Stand-in for Prime31 Google In-App Billing: the events the billing calls raise.
using System;
using System.Collections.Generic;

namespace Prime31
{
    public static class GoogleIABManager
    {
        public static event Action billingSupportedEvent;

        public static event Action<string> billingNotSupportedEvent;

        public static event Action<List<GooglePurchase>, List<GoogleSkuInfo>> queryInventorySucceededEvent;

        public static event Action<string> queryInventoryFailedEvent;

        public static event Action<string, string> purchaseCompleteAwaitingVerificationEvent;

        public static event Action<GooglePurchase> purchaseSucceededEvent;

        public static event Action<string, int> purchaseFailedEvent;

        public static event Action<GooglePurchase> consumePurchaseSucceededEvent;

        public static event Action<string> consumePurchaseFailedEvent;

        internal static void RaiseBillingSupported()
        {
            if (billingSupportedEvent != null)
            {
                billingSupportedEvent();
            }
        }

        internal static void RaiseQueryInventorySucceeded(List<GooglePurchase> purchases, List<GoogleSkuInfo> skus)
        {
            if (queryInventorySucceededEvent != null)
            {
                queryInventorySucceededEvent(purchases, skus);
            }
        }

        internal static void RaisePurchaseFailed(string error, int response)
        {
            if (purchaseFailedEvent != null)
            {
                purchaseFailedEvent(error, response);
            }
        }

        internal static void RaiseConsumePurchaseFailed(string error)
        {
            if (consumePurchaseFailedEvent != null)
            {
                consumePurchaseFailedEvent(error);
            }
        }
    }
}
