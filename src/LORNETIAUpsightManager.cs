using UnityEngine;
using System;
using System.Collections.Generic;
using MisaFen;

public class LORNETIAUpsightManager : LORNETIAAnalyticsService<LORNETIAUpsightManager> {

	public LORNETIAUpsightManager() {}

	protected override void Initialize() {

		// Init has to run before any attribute or event call below.
		Upsight.init();
		Upsight.setLoggerLevel(UpsightLoggerLevel.Debug);
	}

	protected override void Subscribe() {

		LORNETIAAnalyticsManager.Instance.SubscribeEvent("sys.app_open", TrackEvent);
		LORNETIAAnalyticsManager.Instance.SubscribeEvent("sys.connect", TrackEvent);
		LORNETIAAnalyticsManager.Instance.SubscribeEvent("sys.iap", TrackEvent);
	}

	/// <summary>
	/// Clearing writes the type's default instead of deleting: 0, 0.0, false, DateTime.MinValue or
	/// null; other types are left untouched.
	/// </summary>
	public override void ClearProperty(string name, Type type) {
		
		if (type == typeof(int)) {
			Upsight.setUserAttributeInt(name, 0);
		}
		else if (type == typeof(float)) {
			Upsight.setUserAttributeFloat(name, 0.0f);
		}
		else if (type == typeof(bool)) {
			Upsight.setUserAttributeBool(name, false);
		}
		else if (type == typeof(DateTime)) {
			Upsight.setUserAttributeDate(name, new DateTime());
		}
		else if (type == typeof(string)) {
			Upsight.setUserAttributeString(name, null);
		}
	}

	/// <summary>
	/// Returns null for types outside int, float, bool, DateTime and string.
	/// </summary>
	public override object GetProperty(string name, Type type) {

		if (type == typeof(int)) {
			return Upsight.getUserAttributeInt(name);
		}
		else if (type == typeof(float)) {
			return Upsight.getUserAttributeFloat(name);
		}
		else if (type == typeof(bool)) {
			return Upsight.getUserAttributeBool(name);
		}
		else if (type == typeof(DateTime)) {
			return Upsight.getUserAttributeDate(name);
		}
		else if (type == typeof(string)) {
			return Upsight.getUserAttributeString(name);
		}

		return null;
	}

	public override void SetProperty(string name, object value) {

		if (value is int) {
			Upsight.setUserAttributeInt(name, (int)value);
		}
		else if (value is float) {
			Upsight.setUserAttributeFloat(name, (float)value);
		}
		else if (value is bool) {
			Upsight.setUserAttributeBool(name, (bool)value);
		}
		else if (value is DateTime) {
			Upsight.setUserAttributeDate(name, (DateTime)value);
		}
		else if (value is string) {
			Upsight.setUserAttributeString(name, (string)value);
		}
	}

	public override void TrackEvent(string name, Dictionary<string, object> parameters) {

		// The parameter dictionary is passed through unchanged.
		Upsight.recordCustomEvent(name, parameters);
	}
}

public static class UpsightExtensions {

	private static readonly DateTime UnixEpoch = new DateTime(1970, 1, 1, 0, 0, 0, DateTimeKind.Utc);

	public static long ToUnixTimestamp(this DateTime dateTime) {
		// A DateTime whose Kind is not Utc is subtracted as if it were UTC, with no time zone
		// conversion.
		TimeSpan span = dateTime - UnixEpoch;
		// Adds the days, hours, minutes and seconds parts, dropping milliseconds; e.g. 1 day 2 h 3
		// min 4 s gives 86400+7200+180+4 = 93784.
		return span.Seconds + (span.Minutes * 60L) + (span.Hours * 60L * 60L) + (span.Days * 24L * 60L * 60L);
	}

	public static DateTime ToDateTime(this long timestamp) {
		// The result has Kind Utc because UnixEpoch does.
		TimeSpan span = TimeSpan.FromSeconds(timestamp);
		return UnixEpoch + span;
	}

	public static DateTime ToDateTime(this double timestamp) {
		TimeSpan span = TimeSpan.FromSeconds(timestamp);
		return UnixEpoch + span;
	}
}
