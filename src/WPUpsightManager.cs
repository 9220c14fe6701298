using UnityEngine;
using System;
using MisaFen;

/// <summary>
/// Game-specific Upsight service; subscribes the same property and event names as the Mixpanel
/// service, so changes to one list usually belong in both.
/// </summary>
public class WPUpsightManager : LORNETIAUpsightManager
{
	public WPUpsightManager ()
	{
	}

	/// <summary>
	/// Hides the base Instance; the singleton is keyed on LORNETIAUpsightManager, so only one
	/// Upsight service exists.
	/// </summary>
	public new static WPUpsightManager Instance {
		get {
			return (WPUpsightManager)Singleton<LORNETIAUpsightManager>.GetInstance (typeof(WPUpsightManager));
		}
	}

	protected override void Subscribe ()
	{
		// Unlike the Mixpanel service there is no null guard: Upsight is initialised by the base
		// class with no configuration to miss.
		base.Subscribe ();

		// Each subscribed property is stored as a typed Upsight user attribute; values of types
		// SetProperty does not handle are dropped.
		WPAnalyticsManager.Instance.SubscribeProperty ("asset_bundle", this);
		WPAnalyticsManager.Instance.SubscribeProperty ("internal_device", this);
		WPAnalyticsManager.Instance.SubscribeProperty ("system_memory", this);
		WPAnalyticsManager.Instance.SubscribeProperty ("ab_group", this);
		WPAnalyticsManager.Instance.SubscribeProperty ("ads_sdk_version", this);
		WPAnalyticsManager.Instance.SubscribeProperty ("graphics_memory", this);
		WPAnalyticsManager.Instance.SubscribeProperty ("gpu_name", this);
		WPAnalyticsManager.Instance.SubscribeProperty ("push_enabled", this);

		WPAnalyticsManager.Instance.SubscribeProperty ("player_level", this);
		WPAnalyticsManager.Instance.SubscribeProperty ("battles_completed", this);
		WPAnalyticsManager.Instance.SubscribeProperty ("battles_won", this);
		WPAnalyticsManager.Instance.SubscribeProperty ("battles_lost", this);
		WPAnalyticsManager.Instance.SubscribeProperty ("characters_owned", this);
		WPAnalyticsManager.Instance.SubscribeProperty ("hard_currency_balance", this);
		WPAnalyticsManager.Instance.SubscribeProperty ("soft_currency_balance", this);
		WPAnalyticsManager.Instance.SubscribeProperty ("total_spent", this);
		WPAnalyticsManager.Instance.SubscribeProperty ("transactions", this);
		WPAnalyticsManager.Instance.SubscribeProperty ("player_name", this);
		WPAnalyticsManager.Instance.SubscribeProperty ("alliance_id", this);
		WPAnalyticsManager.Instance.SubscribeProperty ("alliance_role", this);
		WPAnalyticsManager.Instance.SubscribeProperty ("alliance_name", this);
		WPAnalyticsManager.Instance.SubscribeProperty ("alliance_members", this);
		WPAnalyticsManager.Instance.SubscribeProperty ("pvp_points", this);
		WPAnalyticsManager.Instance.SubscribeProperty ("elo_score", this);

		// Parameters are passed to Upsight as given, without the string conversion the Mixpanel
		// service applies.
		WPAnalyticsManager.Instance.SubscribeEvent ("sys.chat", TrackEvent);
		WPAnalyticsManager.Instance.SubscribeEvent ("character_progression", TrackEvent);
		WPAnalyticsManager.Instance.SubscribeEvent ("upgrade_character_ability", TrackEvent);
		WPAnalyticsManager.Instance.SubscribeEvent ("mission", TrackEvent);
		WPAnalyticsManager.Instance.SubscribeEvent ("offer", TrackEvent);
		WPAnalyticsManager.Instance.SubscribeEvent ("initial_load_time", TrackEvent);
		WPAnalyticsManager.Instance.SubscribeEvent ("framerate", TrackEvent);
		WPAnalyticsManager.Instance.SubscribeEvent ("startup_timing", TrackEvent);
		WPAnalyticsManager.Instance.SubscribeEvent ("bp_processing", TrackEvent);
		WPAnalyticsManager.Instance.SubscribeEvent ("ad_start", TrackEvent);
		WPAnalyticsManager.Instance.SubscribeEvent ("ad_end", TrackEvent);
		WPAnalyticsManager.Instance.SubscribeEvent ("loading_ends", TrackEvent);
		WPAnalyticsManager.Instance.SubscribeEvent ("level_up_player", TrackEvent);
		WPAnalyticsManager.Instance.SubscribeEvent ("sys.transaction", TrackEvent);
		WPAnalyticsManager.Instance.SubscribeEvent ("battle.complete", TrackEvent);
		WPAnalyticsManager.Instance.SubscribeEvent ("battle.start", TrackEvent);
		WPAnalyticsManager.Instance.SubscribeEvent ("gacha_open", TrackEvent);
		WPAnalyticsManager.Instance.SubscribeEvent ("alliance", TrackEvent);
		WPAnalyticsManager.Instance.SubscribeEvent ("funnel.ftue", TrackEvent);
	}
}
