using UnityEngine;

namespace MisaFen
{
    /// <summary>
    /// Device quality level: low-end mode (forced by the player's power option, stored in
    /// PlayerPrefs "forceLowEndDevice", or by the downloader) and the low frame-rate option
    /// (PlayerPrefs "forceLowFPS").
    /// </summary>
    public static class KFFLODManager
    {
        public const string lowResFolderName = "lowres";
        public const string hiResFolderName = "hires";

        private static bool? mForceLowEndDevice = null;

        /// <summary>
        /// Starts from the saved power option; set for the rest of the run by the power options
        /// screen and the asset bundle downloader.
        /// </summary>
        public static bool forceLowEndDevice
        {
            get
            {
                if (mForceLowEndDevice == null)
                {
                    mForceLowEndDevice = PlayerPrefs.GetInt("forceLowEndDevice") == 1;
                }
                return mForceLowEndDevice.Value;
            }
            set
            {
                mForceLowEndDevice = value;
            }
        }

        /// <summary>
        /// Frames per second the game aims at: 30 with the low frame-rate option, else 60.
        /// </summary>
        public static int TARGET_FRAME_RATE
        {
            get { return IsLowFPS() ? 30 : 60; }
        }

        public static bool IsLowEndDevice()
        {
            return forceLowEndDevice || IsDeviceLowEnd();
        }

        /// <summary>
        /// The hardware itself is low end: fewer than two cores.
        /// </summary>
        public static bool IsDeviceLowEnd()
        {
            return IsLowCPU_2();
        }

        public static bool IsLowFPS()
        {
            return PlayerPrefs.GetInt("forceLowFPS") == 1;
        }

        public static bool IsAndroidDevice()
        {
            return Application.platform == RuntimePlatform.Android;
        }

        /// <summary>
        /// Fewer than four cores.
        /// </summary>
        public static bool IsLowCPU_1()
        {
            return System.Environment.ProcessorCount < 4;
        }

        /// <summary>
        /// Fewer than two cores.
        /// </summary>
        public static bool IsLowCPU_2()
        {
            return System.Environment.ProcessorCount < 2;
        }

        public static bool IsLowCPUAny()
        {
            return IsLowCPU_1() || IsLowCPU_2();
        }
    }
}
