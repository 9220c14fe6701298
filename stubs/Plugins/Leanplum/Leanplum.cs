// Stand-in for the Leanplum SDK: no server; variables come from StreamingAssets/leanplum_variables.json, events are dropped.
using System;
using System.Collections.Generic;

namespace LeanplumSDK
{
    /// <summary>
    /// Start and ForceContentUpdate (re)read the variables file and report success; the tracking
    /// and user calls send nothing. Handlers added to Started or VariablesChanged after that has
    /// happened are called at once, as the SDK does.
    /// </summary>
    public static class Leanplum
    {
        public delegate void StartHandler(bool success);

        public delegate void VariablesChangedHandler();

        public delegate void VariablesChangedAndNoDownloadsPendingHandler();

        private static StartHandler startHandlers;
        private static VariablesChangedHandler variablesChangedHandlers;
        private static VariablesChangedAndNoDownloadsPendingHandler noDownloadsPendingHandlers;
        private static bool hasStarted;

        public static event StartHandler Started
        {
            add
            {
                startHandlers += value;
                if (hasStarted)
                {
                    value(true);
                }
            }
            remove { startHandlers -= value; }
        }

        public static event VariablesChangedHandler VariablesChanged
        {
            add
            {
                variablesChangedHandlers += value;
                if (hasStarted)
                {
                    value();
                }
            }
            remove { variablesChangedHandlers -= value; }
        }

        public static event VariablesChangedAndNoDownloadsPendingHandler VariablesChangedAndNoDownloadsPending
        {
            add
            {
                noDownloadsPendingHandlers += value;
                if (hasStarted)
                {
                    value();
                }
            }
            remove { noDownloadsPendingHandlers -= value; }
        }

        public static void SetAppIdForProductionMode(string appId, string accessKey)
        {
        }

        public static void SetAppIdForDevelopmentMode(string appId, string accessKey)
        {
        }

        public static void SetAppVersion(string version)
        {
        }

        public static void SetGcmSenderId(string senderId)
        {
        }

        public static void SetRealtimeUpdatesInDevelopmentModeEnabled(bool enabled)
        {
        }

        public static void SetUserId(string userId)
        {
        }

        public static void SetDeviceId(string deviceId)
        {
        }

        public static void SetUserAttributes(IDictionary<string, object> attributes)
        {
        }

        public static void Start(string userId, IDictionary<string, object> attributes)
        {
            LeanplumVariables.Load();
            hasStarted = true;
            if (startHandlers != null)
            {
                startHandlers(true);
            }
            RaiseVariablesChanged();
        }

        public static void ForceContentUpdate()
        {
            ForceContentUpdate(null);
        }

        public static void ForceContentUpdate(Action callback)
        {
            LeanplumVariables.Load();
            RaiseVariablesChanged();
            if (callback != null)
            {
                callback();
            }
        }

        public static void Track(string eventName, IDictionary<string, object> parameters)
        {
        }

        public static void Track(string eventName, double value, IDictionary<string, object> parameters)
        {
        }

        public static void Track(string eventName, double value, string info)
        {
        }

        public static void Track(string eventName, double value, string info, IDictionary<string, object> parameters)
        {
        }

        private static void RaiseVariablesChanged()
        {
            if (variablesChangedHandlers != null)
            {
                variablesChangedHandlers();
            }
            if (noDownloadsPendingHandlers != null)
            {
                noDownloadsPendingHandlers();
            }
        }
    }
}
