using UnityEngine;

namespace MisaFen
{
    /// <summary>
    /// The name most managers derive from; it is LORNETIASingleton under the short name, so both
    /// spellings share one instance per T.
    /// </summary>
    public class Singleton<T> : LORNETIASingleton<T> where T : MonoBehaviour
    {
        /// <summary>
        /// Lower-case spelling of Instance used by some callers.
        /// </summary>
        public static T instance { get { return Instance; } }

        /// <summary>
        /// The registered instance, without creating one.
        /// </summary>
        protected static T mInstance { get { return the_instance; } }

        /// <summary>
        /// Finds or creates the instance as the given subclass of T, e.g. a game service
        /// (WPMixpanelManager) for its shared base (LORNETIAMixpanelManager).
        /// </summary>
        public static T GetInstance(System.Type typeOverride)
        {
            return GetInstance(true, typeOverride);
        }

        /// <summary>
        /// Derived managers override this as protected; it still clears the registered instance.
        /// </summary>
        protected new virtual void OnDestroy()
        {
            base.OnDestroy();
        }
    }

    /// <summary>
    /// Same singleton under the other short name one caller uses.
    /// </summary>
    public class MSingleton<T> : Singleton<T> where T : MonoBehaviour
    {
    }
}
