// Stand-in for the Leanplum SDK: the platform objects the game wires up; they do nothing here.
using UnityEngine;

namespace LeanplumSDK
{
    public abstract class LeanplumSDKObject
    {
    }

    public class LeanplumNative : LeanplumSDKObject
    {
    }

    public class LeanplumAndroid : LeanplumSDKObject
    {
    }

    public static class LeanplumFactory
    {
        public static LeanplumSDKObject SDK { get; set; }
    }

    public interface ISocketUtils
    {
    }

    public class SocketUtils : ISocketUtils
    {
    }

    public static class SocketUtilsFactory
    {
        public static ISocketUtils Utils { get; set; }
    }

    /// <summary>
    /// No Leanplum server exists here: the host is a closed local port, so the game's own getVars
    /// request fails at once and it keeps the values from the variables file.
    /// </summary>
    public static class Constants
    {
        public const string API_HOST_NAME = "127.0.0.1:1";
        public const string API_SERVLET = "api";
    }

    /// <summary>
    /// The SDK's helper object, made on first use.
    /// </summary>
    public class LeanplumUnityHelper : MonoBehaviour
    {
        private static LeanplumUnityHelper instance;

        public static LeanplumUnityHelper Instance
        {
            get
            {
                if (instance == null)
                {
                    instance = new GameObject("LeanplumUnityHelper").AddComponent<LeanplumUnityHelper>();
                }
                return instance;
            }
        }
    }
}
