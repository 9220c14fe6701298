using UnityEngine;
using System;
using mixpanel;
using MisaFen;

/// <summary>
/// Game-specific Mixpanel service: loads its configuration prefab at startup and forwards the
/// game's profile properties and events on top of the shared system events.
/// </summary>
public class WPMixpanelManager : LORNETIAMixpanelManager
{
	public const string MIXPANEL_PREFAB_PREFIX = "MixpanelManager_";

	public WPMixpanelManager ()
	{
	}

	/// <summary>
	/// Hides the base Instance so callers get this subclass; the singleton is keyed on the base
	/// type, so only one Mixpanel service exists and it is created as WPMixpanelManager.
	/// </summary>
	public new static WPMixpanelManager Instance {
		get {
			return (WPMixpanelManager)Singleton<LORNETIAMixpanelManager>.GetInstance (typeof(WPMixpanelManager));
		}
	}

	protected override void Initialize ()
	{
		// Prefab name is the prefix plus "live", e.g. "MixpanelManager_live", loaded from a
		// Resources folder.
		string name = MIXPANEL_PREFAB_PREFIX;

		name += "live";

		GameObject prefab = Resources.Load (name) as GameObject;
		if (prefab != null) {
			// The Mixpanel component lives on a child of this object, so it shares this manager's
			// lifetime.
			mixpanel = transform.InstantiateAsChild (prefab).GetComponent<Mixpanel> ();
		} else {
			// Without the prefab the component removes itself, and mixpanel stays null, so
			// Subscribe and every forwarding call return early instead of reaching an
			// uninitialised SDK.
			Destroy (this);
		}
	}

	protected override void Subscribe ()
	{
		// if Mixpanel failed to Initialize, return:
		if (mixpanel == null)
			return;

		// Base subscribes the shared sys.app_open, sys.connect and sys.iap events; the
		// game-specific ones are added after.
		base.Subscribe ();

		// Property names must match what the game publishes; a name missing here is never sent to
		// Mixpanel.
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

		// Every game event goes to the same TrackEvent, which sends all parameters as strings.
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
