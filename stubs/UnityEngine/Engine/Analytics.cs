// Stand-in for UnityEngine.Analytics: nothing is sent; calls answer as the service would (Ok, or TooManyItems past 10 parameters).
using System.Collections.Generic;

namespace UnityEngine.Analytics
{
    public enum AnalyticsResult
    {
        Ok = 0,
        NotInitialized = 1,
        AnalyticsDisabled = 2,
        TooManyItems = 3,
        SizeLimitReached = 4,
        TooManyRequests = 5,
        InvalidData = 6,
        UnsupportedPlatform = 7
    }

    public enum Gender
    {
        Male = 0,
        Female = 1,
        Unknown = 2
    }

    public static class Analytics
    {
        private const int MaxParameters = 10;

        public static bool enabled { get; set; } = true;

        public static bool deviceStatsEnabled { get; set; } = true;

        public static bool limitUserTracking { get; set; }

        public static AnalyticsResult CustomEvent(string customEventName, IDictionary<string, object> eventData)
        {
            if (!enabled)
            {
                return AnalyticsResult.AnalyticsDisabled;
            }
            if (string.IsNullOrEmpty(customEventName))
            {
                return AnalyticsResult.InvalidData;
            }
            if (eventData != null && eventData.Count > MaxParameters)
            {
                return AnalyticsResult.TooManyItems;
            }
            return AnalyticsResult.Ok;
        }

        public static AnalyticsResult SetUserId(string userId)
        {
            return AnalyticsResult.Ok;
        }

        public static AnalyticsResult SetUserGender(Gender gender)
        {
            return AnalyticsResult.Ok;
        }

        public static AnalyticsResult SetUserBirthYear(int birthYear)
        {
            return AnalyticsResult.Ok;
        }

        public static AnalyticsResult Transaction(string productId, decimal amount, string currency)
        {
            return enabled ? AnalyticsResult.Ok : AnalyticsResult.AnalyticsDisabled;
        }

        public static AnalyticsResult Transaction(string productId, decimal amount, string currency, string receiptPurchaseData, string signature)
        {
            return enabled ? AnalyticsResult.Ok : AnalyticsResult.AnalyticsDisabled;
        }
    }
}
