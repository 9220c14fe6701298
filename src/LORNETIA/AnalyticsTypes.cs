/*
 * Analytics enums for build type, event priority from Low (0) to High (2), and event kind from
 * Game (0) to Custom (8).
 */
namespace LORNETIA
{
    public enum AnalyticsBuildType
    {
        Debug,
        Production,
        AdHoc
    }

    public enum AnalyticsEventPriority
    {
        Low,
        Medium,
        High
    }

    public enum AnalyticsEventType
    {
        Game,
        DeviceProperty,
        UnregisterDeviceProperty,
        ClearDeviceProperties,
        ABTest,
        Business,
        Advertisement,
        Error,
        Custom
    }
}
