// Stand-in for Prime31 Google In-App Billing: a purchase as the store reports it.

namespace Prime31
{
    public class GooglePurchase
    {
        public enum GooglePurchaseState
        {
            Purchased,
            Canceled,
            Refunded
        }

        public string productId;
        public string orderId;
        public string originalJson;
        public string signature;
        public string developerPayload;
        public GooglePurchaseState purchaseState;
    }
}
