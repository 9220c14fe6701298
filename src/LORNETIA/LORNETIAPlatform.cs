using System;
using System.Collections.Generic;
using UnityEngine;
using MisaFen;

namespace LORNETIA
{
    /// <summary>
    /// Platform services in one place: remote (experiment) variables and their load event through
    /// the segmentation manager, custom analytics events through the analytics hub, and local
    /// push notifications.
    /// </summary>
    public class LORNETIAPlatform : Singleton<LORNETIAPlatform>
    {
        public readonly PushNotificationService pushNotificationService = new PushNotificationService();

        /// <summary>Production builds use the live variables; the editor uses the dev ones.</summary>
        public bool IsProduction
        {
            get { return !Application.isEditor; }
        }

        /// <summary>Raised when remote variables have loaded or changed.</summary>
        public event Action OnVariablesLoaded
        {
            add { LORNETIASingleton<LORNETIASegmentationManager>.Instance.OnVariablesLoaded += value; }
            remove { LORNETIASingleton<LORNETIASegmentationManager>.Instance.OnVariablesLoaded -= value; }
        }

        /// <summary>
        /// Registers a remote experiment variable with its default value.
        /// </summary>
        public void AddExperimentVariable(string name, string defaultValue)
        {
            LORNETIASingleton<LORNETIASegmentationManager>.Instance.AddVariable(name, defaultValue);
        }

        public void TrackCustomEvent(string name, Dictionary<string, object> parameters)
        {
            LORNETIAAnalyticsManager.Instance.TrackEvent(name, parameters);
        }

        /// <summary>
        /// Turns local push notifications on for this device (no permission prompt exists here)
        /// and publishes it as the "push_enabled" analytics property.
        /// </summary>
        public void EnableLocalPushNotification()
        {
            LORNETIAAnalyticsManager.Instance.SetProperty("push_enabled", true);
        }
    }
}
