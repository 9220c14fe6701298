/*
 * Maps analytics properties onto Unity Analytics: "player_id" sets or clears its user ID, other
 * names are ignored, reads return null and no events are subscribed.
 */
using System;
using UnityEngine;
using MisaFen;
using UnityEngine.Analytics;

public class WPUnityAnalyticsManager : LORNETIAUnityAnalyticsManager
{
	public WPUnityAnalyticsManager ()
	{
	}

	public static WPUnityAnalyticsManager Instance{
		get{
			return (WPUnityAnalyticsManager)Singleton<LORNETIAUnityAnalyticsManager>.GetInstance (typeof(WPUnityAnalyticsManager));
		}
	}

	protected override void Subscribe()
	{
	}

	public override void ClearProperty(string name, Type type)
	{
		if (name == "player_id") {
			Analytics.SetUserId (null);
		}
	}

	public override object GetProperty(string name, Type type)
	{
		return null;
	}

	public override void SetProperty(string name, object value)
	{
		if (name == "player_id") {
			// The value must be a string or null, or this cast throws.
			Analytics.SetUserId ((string)value);
		}
	}
}
