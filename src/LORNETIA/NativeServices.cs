using System;
using System.Collections.Generic;
using UnityEngine;

namespace LORNETIA
{
    /// <summary>
    /// Device services of the platform layer: local push notifications. There is no device
    /// notification centre here, so scheduled notifications are recorded (message and due time)
    /// and logged; clearing removes them.
    /// </summary>
    public class NativeServices
    {
        /// <summary>A local notification waiting to be shown.</summary>
        public class ScheduledNotification
        {
            public string Message;
            public DateTime DueUtc;
        }

        static NativeServices instance;

        public static NativeServices Instance
        {
            get
            {
                if (instance == null)
                {
                    instance = new NativeServices();
                }
                return instance;
            }
        }

        readonly List<ScheduledNotification> scheduled = new List<ScheduledNotification>();

        /// <summary>Notifications scheduled and not cleared, in the order they were scheduled.</summary>
        public IList<ScheduledNotification> ScheduledNotifications
        {
            get { return scheduled.AsReadOnly(); }
        }

        public void ScheduleLocalPushNotification(string message, int secondsFromNow)
        {
            ScheduledNotification notification = new ScheduledNotification
            {
                Message = message,
                DueUtc = DateTime.UtcNow.AddSeconds(secondsFromNow),
            };
            scheduled.Add(notification);
            Debug.Log("NativeServices: local notification in " + secondsFromNow + " s: " + message);
        }

        public void ClearLocalPushNotifications()
        {
            scheduled.Clear();
        }
    }
}
