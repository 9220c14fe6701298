// Stand-in for Prime31 Google In-App Billing: a product as the store describes it.

namespace Prime31
{
    public class GoogleSkuInfo
    {
        public string title;
        public string description;
        public string productId;
        public string price;
        public string priceCurrencyCode;
        public long priceAmountMicros;
    }
}
