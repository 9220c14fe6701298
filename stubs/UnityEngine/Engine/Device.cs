// Stand-in for Unity's device classes (Screen, SystemInfo, QualitySettings, Handheld, SleepTimeout): fixed values of a plain desktop.
using System;

namespace UnityEngine
{
    public static class SleepTimeout
    {
        public const int NeverSleep = -1;
        public const int SystemSetting = -2;
    }

    /// <summary>The screen: 1920x1080 unless a test sets other values.</summary>
    public static class Screen
    {
        public static int width { get; set; } = 1920;

        public static int height { get; set; } = 1080;

        public static float dpi { get; set; } = 160f;

        public static bool fullScreen { get; set; } = true;

        public static int sleepTimeout { get; set; } = SleepTimeout.SystemSetting;
    }

    public static class SystemInfo
    {
        public static int graphicsMemorySize { get; set; } = 2048;
    }

    public static class QualitySettings
    {
        private static int sLevel = 2;

        public static void SetQualityLevel(int index)
        {
            SetQualityLevel(index, true);
        }

        public static void SetQualityLevel(int index, bool applyExpensiveChanges)
        {
            sLevel = Mathf.Clamp(index, 0, 2);
        }
    }

    public enum AndroidActivityIndicatorStyle
    {
        DontShow = -1,
        Large = 0,
        InversedLarge = 1,
        Small = 2,
        InversedSmall = 3
    }

    /// <summary>Handheld services: the busy indicator, shown nowhere.</summary>
    public static class Handheld
    {
        public static void SetActivityIndicatorStyle(AndroidActivityIndicatorStyle style)
        {
        }

        public static void StartActivityIndicator()
        {
        }

        public static void StopActivityIndicator()
        {
        }
    }
}
