/*
 * Forwards app analytics events to Unity Analytics. Subscribe registers three handlers on the
 * shared analytics manager. App-open is sent as a plain custom event. Connect sends the event and
 * then sets the user's gender and birth year. Purchases are recorded as Unity transactions.
 * Initialize enables analytics and device stats and turns off limited user tracking.
 */
using System;
using System.Collections.Generic;
using UnityEngine;
using MisaFen;
using UnityEngine.Analytics;

public class LORNETIAUnityAnalyticsManager : LORNETIAAnalyticsService<LORNETIAUnityAnalyticsManager>
{
    public override void TrackEvent(string name, Dictionary<string, object> parameters)
    {
        // Both listed results just break, and any other AnalyticsResult falls through the switch,
        // so the caller gets no result back.
        switch (UnityEngine.Analytics.Analytics.CustomEvent(name, parameters))
        {
            case AnalyticsResult.Ok:
                break;
            case AnalyticsResult.TooManyItems:
                break;
        }
    }

    protected override void Initialize()
    {
        Analytics.deviceStatsEnabled = true;
        Analytics.enabled = true;
        Analytics.limitUserTracking = false;
    }

    protected override void Subscribe()
    {
        LORNETIAAnalyticsManager.Instance.SubscribeEvent("sys.app_open", TrackEvent);
        LORNETIAAnalyticsManager.Instance.SubscribeEvent("sys.connect", TrackConnect);
        LORNETIAAnalyticsManager.Instance.SubscribeEvent("sys.iap", TrackPayement);
    }

    private void TrackConnect(string name, Dictionary<string, object> parameters)
    {
        TrackEvent(name, parameters);

        // Enum.Parse needs a "gender" entry holding a string that matches a Gender name, or it
        // throws out of this handler after the custom event has already been sent. Parsed values
        // other than M and F map to Unknown.
        LORNETIAAnalyticsManager.Gender gender = (LORNETIAAnalyticsManager.Gender)Enum.Parse(typeof(LORNETIAAnalyticsManager.Gender), (string)parameters["gender"]);
        switch (gender)
        {
            case LORNETIAAnalyticsManager.Gender.M: UnityEngine.Analytics.Analytics.SetUserGender(Gender.Male); break;
            case LORNETIAAnalyticsManager.Gender.F: UnityEngine.Analytics.Analytics.SetUserGender(Gender.Female); break;
            default: UnityEngine.Analytics.Analytics.SetUserGender(Gender.Unknown); break;
        }
        if (parameters.ContainsKey("birthday"))
        {
            try
            {
                // Only the year is kept; for example, "1990-05-02" gives 1990. A birthday that
                // fails to parse is ignored, so the gender set above still stands.
                UnityEngine.Analytics.Analytics.SetUserBirthYear(DateTime.Parse((string)parameters["birthday"]).Year);
            }
            catch (Exception) { }
        }
    }

    private void TrackPayement(string name, Dictionary<string, object> parameters)
    {
        string product_sku = (string)parameters["store_sku"];
        // The boxed value must be an int, which is widened to decimal; for example, 499 becomes
        // 499m.
        decimal amount_local = (int)parameters["amount_local"];
        string local_currency_type = (string)parameters["local_currency_type"];
        // When the IAP manager has a current purchase, its receipt and signature are passed with
        // the transaction. Otherwise the three-argument overload is used.
        KFFIAPManager.PendingPurchase purchase = LORNETIASingleton<KFFIAPManager>.Instance.getCurrentPurchase();
        if (purchase != null)
        {
            UnityEngine.Analytics.Analytics.Transaction(product_sku, amount_local, local_currency_type, purchase.m_Receipt, purchase.m_Signature);
        }
        else
        {
            UnityEngine.Analytics.Analytics.Transaction(product_sku, amount_local, local_currency_type);
        }
    }
}
