// Stand-in for Prime31 Etcetera (Android): native dialogs show nothing; a host or test clicks alert buttons; local notifications are recorded.
using System.Collections.Generic;
using UnityEngine;

namespace Prime31
{
    /// <summary>
    /// showAlert only logs the alert; no one is there to tap its buttons.
    /// </summary>
    public static class EtceteraAndroid
    {
        /// <summary>
        /// A notification scheduled with scheduleNotification and not cancelled.
        /// </summary>
        public class ScheduledNotification
        {
            public long secondsFromNow;
            public string title;
            public string subtitle;
            public string tickerText;
            public string extraData;
            public int requestCode;
        }

        /// <summary>
        /// The notifications scheduled since the last cancelAllNotifications.
        /// </summary>
        public static readonly List<ScheduledNotification> ScheduledNotifications = new List<ScheduledNotification>();

        public static void showAlert(string title, string message, string positiveButton)
        {
            Debug.Log("EtceteraAndroid alert: " + title + ": " + message + " [" + positiveButton + "]");
        }

        public static void showProgressDialog(string title, string message)
        {
        }

        public static void hideProgressDialog()
        {
        }

        public static int scheduleNotification(long secondsFromNow, string title, string subtitle, string tickerText, string extraData, int requestCode)
        {
            ScheduledNotifications.Add(new ScheduledNotification
            {
                secondsFromNow = secondsFromNow,
                title = title,
                subtitle = subtitle,
                tickerText = tickerText,
                extraData = extraData,
                requestCode = requestCode,
            });
            return requestCode;
        }

        public static void cancelAllNotifications()
        {
            ScheduledNotifications.Clear();
        }
    }
}
