using System;
using System.Collections.Generic;
using UnityEngine;

namespace MisaFen
{
    /// <summary>
    /// Analytics hub. Services (Mixpanel, Upsight, Unity Analytics, AWS) subscribe handlers to
    /// event names and subscribe themselves to property names; the game tracks events and sets
    /// properties here and the hub hands each one to its subscribers. An event nobody subscribed
    /// to by name goes to the "default" subscribers. Properties are also kept here, so they can be
    /// read back even when no service stores them.
    /// </summary>
    public class LORNETIAAnalyticsManager : Singleton<LORNETIAAnalyticsManager>
    {
        /// <summary>Event name whose subscribers receive every event that has no own subscriber.</summary>
        public const string DEFAULT_EVENT = "default";

        public enum Gender
        {
            M,
            F,
            U,
            O
        }

        public enum FinishPurchaseResult
        {
            Success,
            Failure,
            Denied
        }

        public enum ConnectionType
        {
            Facebook
        }

        readonly Dictionary<string, List<Action<string, Dictionary<string, object>>>> eventHandlers = new Dictionary<string, List<Action<string, Dictionary<string, object>>>>();
        readonly Dictionary<string, List<ILORNETIAAnalyticsService>> propertyServices = new Dictionary<string, List<ILORNETIAAnalyticsService>>();
        readonly Dictionary<string, object> properties = new Dictionary<string, object>();

        /// <summary>
        /// The hub is created as the game's subclass, so that the shared and the game-specific
        /// callers reach the same object whichever of them comes first.
        /// </summary>
        public new static LORNETIAAnalyticsManager Instance
        {
            get { return GetInstance(true, typeof(WPAnalyticsManager)); }
        }

        protected virtual void Start()
        {
            TrackEvent("sys.app_open", new Dictionary<string, object>
            {
                { "platform", Application.platform.ToString() },
                { "app_version", Application.version },
            });
        }

        /// <summary>
        /// Adds a handler for an event name; the handler receives the name and the parameters.
        /// </summary>
        public void SubscribeEvent(string name, Action<string, Dictionary<string, object>> handler)
        {
            List<Action<string, Dictionary<string, object>>> handlers;
            if (!eventHandlers.TryGetValue(name, out handlers))
            {
                handlers = new List<Action<string, Dictionary<string, object>>>();
                eventHandlers[name] = handlers;
            }
            if (!handlers.Contains(handler))
            {
                handlers.Add(handler);
            }
        }

        /// <summary>
        /// Makes a service receive the changes of a property; it gets the current value at once if
        /// the property is already set.
        /// </summary>
        public void SubscribeProperty(string name, ILORNETIAAnalyticsService service)
        {
            List<ILORNETIAAnalyticsService> services;
            if (!propertyServices.TryGetValue(name, out services))
            {
                services = new List<ILORNETIAAnalyticsService>();
                propertyServices[name] = services;
            }
            if (!services.Contains(service))
            {
                services.Add(service);
                object value;
                if (properties.TryGetValue(name, out value))
                {
                    service.SetProperty(name, value);
                }
            }
        }

        /// <summary>
        /// Hands an event to the handlers subscribed to its name, or to the "default" handlers
        /// when it has none. Each handler gets its own copy of the parameters, as some of them
        /// change the dictionary they receive.
        /// </summary>
        public virtual void TrackEvent(string name, Dictionary<string, object> parameters)
        {
            if (parameters == null)
            {
                parameters = new Dictionary<string, object>();
            }

            List<Action<string, Dictionary<string, object>>> handlers;
            if (!eventHandlers.TryGetValue(name, out handlers) || handlers.Count == 0)
            {
                if (!eventHandlers.TryGetValue(DEFAULT_EVENT, out handlers))
                {
                    return;
                }
            }

            foreach (Action<string, Dictionary<string, object>> handler in handlers.ToArray())
            {
                try
                {
                    handler(name, new Dictionary<string, object>(parameters));
                }
                catch (Exception e)
                {
                    // One failing service must not keep the event from the others.
                    Debug.LogWarning("LORNETIAAnalyticsManager: handler for '" + name + "' failed: " + e.Message);
                }
            }
        }

        /// <summary>
        /// Stores a property and passes it to its subscribers, or only to the given service.
        /// </summary>
        public void SetProperty(string name, object value, ILORNETIAAnalyticsService service = null)
        {
            properties[name] = value;
            foreach (ILORNETIAAnalyticsService target in GetTargets(name, service))
            {
                target.SetProperty(name, value);
            }
        }

        /// <summary>
        /// The stored value when it is of the given type, otherwise the first value a subscribed
        /// service gives back; null when none has one.
        /// </summary>
        public object GetProperty(string name, Type type)
        {
            object value;
            if (properties.TryGetValue(name, out value) && value != null && (type == null || type.IsInstanceOfType(value)))
            {
                return value;
            }
            foreach (ILORNETIAAnalyticsService target in GetTargets(name, null))
            {
                value = target.GetProperty(name, type);
                if (value != null)
                {
                    return value;
                }
            }
            return null;
        }

        /// <summary>
        /// Forgets a property and clears it in its subscribers, or only in the given service.
        /// </summary>
        public void ClearProperty(string name, Type type, ILORNETIAAnalyticsService service = null)
        {
            properties.Remove(name);
            foreach (ILORNETIAAnalyticsService target in GetTargets(name, service))
            {
                target.ClearProperty(name, type);
            }
        }

        /// <summary>
        /// Adds delta to a numeric property (0 when unset) and sets the sum.
        /// </summary>
        public void UpdateProperty(string name, int delta, ILORNETIAAnalyticsService service = null)
        {
            object current = GetProperty(name, null);
            if (current is float || current is double)
            {
                SetProperty(name, Convert.ToDouble(current) + delta, service);
            }
            else
            {
                int value = current == null ? 0 : Convert.ToInt32(current);
                SetProperty(name, value + delta, service);
            }
        }

        IEnumerable<ILORNETIAAnalyticsService> GetTargets(string name, ILORNETIAAnalyticsService only)
        {
            if (only != null)
            {
                return new ILORNETIAAnalyticsService[] { only };
            }
            List<ILORNETIAAnalyticsService> services;
            if (propertyServices.TryGetValue(name, out services))
            {
                return services.ToArray();
            }
            return new ILORNETIAAnalyticsService[0];
        }

        /// <summary>
        /// Sends "sys.connect" when the player connects an account. Year, month and day are 0 when
        /// the birthday is unknown; then no "birthday" is sent.
        /// </summary>
        public void TrackConnect(ConnectionType type, string firstName, string lastName, Gender gender, int year, int month, int day, string id, string email)
        {
            Dictionary<string, object> parameters = new Dictionary<string, object>
            {
                { "connection_type", type.ToString() },
                { "id", id },
                { "first_name", firstName },
                { "last_name", lastName },
                { "gender", gender.ToString() },
                { "email", email },
            };
            if (year > 0 && month > 0 && day > 0)
            {
                parameters["birthday"] = new DateTime(year, month, day).ToString("yyyy-MM-dd");
            }
            TrackEvent("sys.connect", parameters);
        }
    }
}
