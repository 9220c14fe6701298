using UnityEngine;
using System;
using System.Collections.Generic;
using MisaFen;
using mixpanel;

/// <summary>
/// Base Mixpanel service; subclasses must assign mixpanel in Initialize, since every method returns
/// early while it is null.
/// </summary>
public abstract class LORNETIAMixpanelManager : LORNETIAAnalyticsService<LORNETIAMixpanelManager> {

	protected Mixpanel mixpanel;

	protected LORNETIAMixpanelManager() {}

	protected override void Subscribe() {

		if (mixpanel == null)
			return;

		LORNETIAAnalyticsManager.Instance.SubscribeEvent("sys.app_open", TrackEvent);
		LORNETIAAnalyticsManager.Instance.SubscribeEvent("sys.connect", TrackEvent);
		LORNETIAAnalyticsManager.Instance.SubscribeEvent("sys.iap", TrackEvent);
	}

	public override void ClearProperty(string name, Type type) {

		if (mixpanel == null)
			return;

		// Removes the super property so later events stop carrying it; type is not needed for
		// this.
		Mixpanel.Unregister(name);
	}

	/// <summary>
	/// Mixpanel values are never read back, so callers always get null here.
	/// </summary>
	public override object GetProperty(string name, Type type) {

		return null;
	}

	public override void SetProperty(string name, object value) {

		if (mixpanel == null)
			return;

		// Only int, float, bool, string and double are registered; any other type, including null,
		// is ignored.
		if (value is int) {
			Mixpanel.Register(name, (int)value);
		}
		else if (value is float) {
			Mixpanel.Register(name, (float)value);
		}
		else if (value is bool) {
			Mixpanel.Register(name, (bool)value);
		}
		else if (value is string) {
			Mixpanel.Register(name, (string)value);
		}
		else if (value is double) {
			Mixpanel.Register(name, (double)value);
		}
	}

	public override void TrackEvent(string name, Dictionary<string, object> parameters) {

		if (mixpanel == null)
			return;

		// Every value is sent as text, and a null value becomes an empty string so the key still
		// appears on the event.
		Value properties = new Value();
		foreach (string key in parameters.Keys) {
			if (parameters[key] != null) {
				properties[key] = parameters[key].ToString();
			}
			else {
				properties[key] = String.Empty;
			}
		} 
		Mixpanel.Track(name, properties);
	}
}
