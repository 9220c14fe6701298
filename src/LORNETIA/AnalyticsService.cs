/*
 * Gives the game one lazily created instance that forwards device properties, and events with a
 * type and a priority, to LORNETIAAnalyticsManager.
 */
using System.Collections.Generic;
using MisaFen;

namespace LORNETIA
{
    /// <summary>
    /// Typed front of the analytics hub: device properties and events with a type and a priority.
    /// </summary>
    public class AnalyticsService
    {
        static AnalyticsService instance;

        public static AnalyticsService Instance
        {
            get
            {
                if (instance == null)
                {
                    instance = new AnalyticsService();
                }
                return instance;
            }
        }

        public void SetDeviceProperty(string name, object value)
        {
            LORNETIAAnalyticsManager.Instance.SetProperty(name, value);
        }

        public void TrackEvent(AnalyticsEventType type, string name, AnalyticsEventPriority priority)
        {
            // The type and the priority are sent as their enum names under event_type and
            // priority; the event carries no other parameters.
            LORNETIAAnalyticsManager.Instance.TrackEvent(name, new Dictionary<string, object>
            {
                { "event_type", type.ToString() },
                { "priority", priority.ToString() },
            });
        }
    }
}
