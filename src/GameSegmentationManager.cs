/*
 * Mirrors segmentation variables from LORNETIASegmentationManager into parsed game state: offer
 * groups, blueprint variants, feature gates, advert placements and CS labels. Initialize registers
 * each variable with a default and subscribes to the provider. OnVariablesUpdated then turns each
 * raw comma-separated value into arrays or dictionaries and passes them to a matching Set method,
 * which compares them with the stored value, replaces it and raises an On* callback. A category
 * whose IsOverriding flag is set is skipped, so values set with isOverride true persist across
 * refreshes.
 */
using System.Collections.Generic;
using System.Linq;
using UnityEngine;
using MisaFen;
using Commands;
using StringSegmentationVarMap = System.Collections.Generic.Dictionary<string, string[]>;


public class GameSegmentationManager : DetachedSingleton<GameSegmentationManager>
{
	// Constants
	const string VAR_FEATURE_GATES = "FeatureGate";
	const string VAR_OFFER_GROUPS = "OfferVarsFieldList_live";
	const string VAR_BLUEPRINT_VARIANTS = "BlueprintID";
	const string VAR_ADVERT_PLACEMENTS = "AdvertPlacements";
	const string VAR_CS_LABELS = "CSLabels";
	/// <summary>
	/// Each DEFAULT_ value is registered as its variable's default in Initialize; all but
	/// DEFAULT_CS_LABELS are also dropped during parsing, so a variable left at "None" yields no
	/// entries.
	/// </summary>
	const string DEFAULT_OFFER = "None";
	const string DEFAULT_BLUEPRINT_VARIANTS = "Default";
	const string DEFAULT_FEATURE_GATES = "None";
	const string DEFAULT_ADVERT_PLACEMENTS = "None";
	const string DEFAULT_CS_LABELS = "class0";

	// Public vars
	public System.Action OnUpdateOffers;
	/// <summary>
	/// These callbacks are raised by the matching Set methods; OnUpdateFeatureGates fires on every
	/// SetFeatureGates call, the others only when their value changed.
	/// </summary>
	public System.Action OnUpdateFeatureGates;
	public System.Action OnUpdateBlueprintVariants;
	public System.Action OnUpdateAdvertPlacements;
	public System.Action OnUpdateCSLabels;

	// Properties
	public bool IsInitialized { get; private set; }
	/// <summary>
	/// Set true at the end of each full OnVariablesUpdated pass and cleared by Reload or
	/// ResetIsReady.
	/// </summary>
	public bool IsReady { get; private set; }

	/// <summary>
	/// The Raw properties read the provider on each access; BlueprintVariantsRaw instead holds the
	/// string built by UpdateBlueprintVariantsRaw.
	/// </summary>
	public string OfferGroupsRaw
	{ get { return LORNETIASingleton<LORNETIASegmentationManager>.Instance.GetVariableValue(VAR_OFFER_GROUPS); } }
	public Dictionary<string, SegmentationOfferData[]> Offers { get; private set; }

	public string BlueprintVariantsRaw { get; private set; }
	public string[] BlueprintVariants { get; private set; }

	public string FeatureGatesRaw
	{ get { return LORNETIASingleton<LORNETIASegmentationManager>.Instance.GetVariableValue(VAR_FEATURE_GATES); } }
	public string[] FeatureGates { get; private set; }

	public string AdvertPlacementsRaw
	{ get { return LORNETIASingleton<LORNETIASegmentationManager>.Instance.GetVariableValue(VAR_ADVERT_PLACEMENTS); } }
	public Dictionary<WPAdsPlacementType, WPAdsPlacementInfo> AdvertPlacements { get; private set; }

	public string CSLabelsRaw
	{ get { return LORNETIASingleton<LORNETIASegmentationManager>.Instance.GetVariableValue(VAR_CS_LABELS); } }
	public string[] CSLabels { get; private set; }

	public bool AreVariablesLoaded { get { return LORNETIASingleton<LORNETIASegmentationManager>.Instance.AreVariablesLoaded; } }

	/// <summary>
	/// Each flag records the isOverride argument of the last call to its Set method; while it is
	/// true, OnVariablesUpdated leaves that category alone until a call passes false.
	/// </summary>
	public bool IsOverridingOffers { get; private set; }
	public bool IsOverridingBlueprintVariants { get; private set; }
	public bool IsOverridingFeatureGates { get; private set; }
	public bool IsOverridingAdvertPlacements { get; private set; }
	public bool IsOverridingCSLabels { get; private set; }
	/// <summary>
	/// Distinct offer IDs across all groups, rebuilt at the end of each OnVariablesUpdated pass.
	/// </summary>
	public List<string> allOfferIds { get; private set; }

	// Privates vars
	bool AreGatesInUse = false;
	/// <summary>
	/// Makes the first SetBlueprintVariants call report a change even when both arrays are empty,
	/// so SetAbGroup and the callback run at least once.
	/// </summary>
	bool AreBlueprintVariantsSet = false;


	// Methods
	public GameSegmentationManager()
	{
		Offers = new Dictionary<string, SegmentationOfferData[]>();
		BlueprintVariants = new string[] {};
		FeatureGates = new string[] {};
		AdvertPlacements = new Dictionary<WPAdsPlacementType, WPAdsPlacementInfo>();
		CSLabels = new string[] { };
	}


	public void ResetIsReady()
	{
		IsReady = false;
	}

	// Use this for initialization
	public void Initialize()
	{
		// Registration and subscription happen once; repeat calls refresh through Reload instead.
		if (IsInitialized)
		{
			Reload();
			return;
		}

		IsInitialized = true;
		LORNETIASegmentationManager providerManager = LORNETIASingleton<LORNETIASegmentationManager>.Instance;
		providerManager.AddVariable(VAR_FEATURE_GATES, DEFAULT_FEATURE_GATES);
		providerManager.AddVariable(VAR_OFFER_GROUPS, DEFAULT_OFFER);
		providerManager.AddVariable(VAR_BLUEPRINT_VARIANTS, DEFAULT_BLUEPRINT_VARIANTS);
		providerManager.AddVariable(VAR_ADVERT_PLACEMENTS, DEFAULT_ADVERT_PLACEMENTS);
		providerManager.AddVariable(VAR_CS_LABELS, DEFAULT_CS_LABELS);
		providerManager.OnProviderStarted += OnSegmentationProviderStarted;
		providerManager.OnVariablesLoaded += OnVariablesUpdated;
		// Runs now in case the variables are already loaded; otherwise it returns early and the
		// OnVariablesLoaded subscription drives the first pass.
		OnVariablesUpdated();
	}

	// Events

	private static void EmitEvent(string sType, string sName, string sValue)
	{
		// Sends a two-entry payload with the key name lower-cased: EmitEvent("started", "success",
		// "True") sends type=started and success=True.
		var dt = new Dictionary<string, object>
		{
			{"type", sType},
			{sName.ToLower(), sValue}
		};
		WPAnalyticsManager.Instance.TrackEvent("leanplumvars", dt);
	}

	private void OnSegmentationProviderStarted(bool success)
	{
		EmitEvent("started", "success", success.ToString());
	}

	private void OnVariablesUpdated()
	{
		bool areVarsLoaded = LORNETIASingleton<LORNETIASegmentationManager>.Instance.AreVariablesLoaded;

		// Until the provider reports its variables loaded, nothing is parsed and IsReady keeps its
		// value.
		if (!areVarsLoaded)
		{
			return;
		}

		// Offer and placement changes are gathered so that OffersManager.UpdateOffersAndDisplays
		// runs at most once per pass.
		bool needToUpdateOffersAndDisplays = false;

		// Parse offers
		if (!IsOverridingOffers)
		{
			var variablesConfig = ParseOfferGroups(OfferGroupsRaw);

			if (SetOffers(variablesConfig, false))
			{
				needToUpdateOffersAndDisplays = true;
			}
		}

		// Parse blueprint variants
		UpdateBlueprintVariantsRaw();

		// BlueprintVariantsRaw is refreshed on every pass, but variants here and feature gates
		// below are applied only on a pass that starts not ready: the first one, or one after
		// Reload or ResetIsReady.
		if (!IsReady)
		{
			if (!IsOverridingBlueprintVariants)
			{
				SetBlueprintVariants(BlueprintVariantsRaw, false);
			}
		}

		// Parse features
		if(!IsReady)
		{
			var gatesRaw = FeatureGatesRaw;
			if (!IsOverridingFeatureGates)
			{
				var gates = ParseCommaDelimited(gatesRaw, DEFAULT_FEATURE_GATES);
				SetFeatureGates(gates, false);
			}
		}

		// Parse advert placements
		if (!IsOverridingAdvertPlacements)
		{
			var placements = ParseAdvertPlacements(AdvertPlacementsRaw);

			if (SetAdvertPlacements(placements, false))
			{
				needToUpdateOffersAndDisplays = true;
			}
		}

		if (needToUpdateOffersAndDisplays)
		{
			//update OffersManager
			OffersManager.UpdateOffersAndDisplays();
		}

		// Parse CS labels
		if (!IsOverridingCSLabels)
		{
			SetCSLabels(CSLabelsRaw, false);
		}

		// IsReady is set after every category has been applied, so a true value means this pass is
		// fully in place.
		allOfferIds = GetAllOfferIds();
		IsReady = true;
	}

	public void Reload()
	{
		// Clearing IsReady first lets the OnVariablesUpdated callback passed to ForceContentUpdate
		// reapply blueprint variants and feature gates.
		IsReady = false;
		LORNETIASingleton<LORNETIASegmentationManager>.Instance.ForceContentUpdate(OnVariablesUpdated);
	}

	/// <summary>
	/// Returns whether or not the offer is active
	/// </summary>
	public bool IsOfferActive(string offerId)
	{
		// Scans every group; an ID found in any group counts, compared by exact, case-sensitive
		// string equality.
		foreach (var group in Offers.Values)
		{
			foreach (var offer in group)
			{
				if (offer.offerId == offerId)
				{
					return true;
				}
			}
		}
		return false;
	}

	private List<string> GetAllOfferIds()
	{
		var offerIdSet = new HashSet<string>();
		foreach (var group in Offers.Values)
		{
			foreach (var offer in group)
			{
				offerIdSet.Add(offer.offerId);
			}
		}
		return offerIdSet.ToList();
	}

	/// <summary>
	/// Returns whether or not the advert placement is active by using player's data comparing to max limits
	/// </summary>
	public bool IsAdvertPlacementActive(WPAdsPlacementType type)
	{
		WPAdsPlacementInfo value;
		// Types with no stored placement are never active; for stored ones,
		// CheckResetAdvertCountToday runs before both counts are read and handed to isAllowed.
		if (AdvertPlacements != null && AdvertPlacements.TryGetValue(type, out value))
		{
			WPPlayerData playerData = Singleton<PlayerInfoScript>.Instance.SaveData.PlayerData;
			playerData.CheckResetAdvertCountToday();
			int advertCountToday = playerData.AdvertCountToday;
			int advertCountLifetime = playerData.AdvertCountLifetime;
			return value.isAllowed(advertCountToday, advertCountLifetime);
		}
		return false;
	}

	/// <summary>
	/// Returns whether or not the given feature gate is active.
	/// </summary>
	public bool IsFeatureActive(string _gate)
	{
		AreGatesInUse = true;

		if(FeatureGates.Length == 0 && !IsReady)
		{
			return false;
		}

		return FeatureGates.Contains(_gate);
	}

	/// <summary>
	/// Stores processed string variables read from segmentation provider.
	/// </summary>
	public bool SetOffers(StringSegmentationVarMap offerStrings, bool isOverride)
	{
		// A change is a different group count, or a new group whose key is missing from Offers or
		// whose stored offers include an ID absent from the new list. Example: stored {A:[x,y]}
		// against new {A:[x]} is a change because y is gone.
		IsOverridingOffers = isOverride;
		bool needsToUpdateOffers = false;

		// First check to see if the two data sets are completely equal
		// This will save us from having to perform a number of inefficient checks later
		if (offerStrings.Count != Offers.Count)
		{
			needsToUpdateOffers = true;
		}
		else
		{
			foreach (var group in offerStrings)
			{
				// If anything is missing, mark for UI update and move on to offer update (leaving checks so we don't break backend expectations)
				if (!Offers.ContainsKey(group.Key)
					|| System.Array.Exists(Offers[group.Key],
					(o) => System.Array.IndexOf(group.Value, o.offerId) < 0))
				{
					needsToUpdateOffers = true;
					break;
				}
			}
		}

		// At this point we're doing proper updates regardless, so it's fine to continue with main logic here
		List<string> offerIds = new List<string>();
		// Offers is rebuilt from scratch on every call and skips null or blank entries; offerIds
		// gathers the IDs of all groups, repeats included, for the analytics event.
		Offers.Clear();
		foreach (var group in offerStrings)
		{
			var offersRaw = group.Value;
			List<SegmentationOfferData> offersInGroup = new List<SegmentationOfferData>();
			foreach (string offerRaw in offersRaw)
			{
				if (offerRaw == null || offerRaw.Trim() == string.Empty)
				{
					continue;
				}
				var newOffer = new SegmentationOfferData();
				newOffer.Parse(offerRaw);
				offersInGroup.Add(newOffer);
				offerIds.Add(newOffer.offerId);
			}
			Offers[group.Key] = offersInGroup.ToArray();
		}

		//Queue analytic event
		if (needsToUpdateOffers)
		{
			EmitEvent("variables_changed", "OfferID", string.Join(",", offerIds.ToArray()));

			// Update OffersManager
			if(OnUpdateOffers != null)
				OnUpdateOffers();
		}

		return needsToUpdateOffers;
	}

	void UpdateBlueprintVariantsRaw()
	{
		// Builds a comma-joined list. The BlueprintID value comes first, or empty when null,
		// followed by the trimmed values of other variables whose names start with BlueprintID in
		// any case, skipping blanks and repeats. Example: BlueprintID=Default and BlueprintID2=B
		// give "Default,B".
		List<string> blueprintVariants = new List<string>();

		// Check for default blueprint
		blueprintVariants.Add(LORNETIASingleton<LORNETIASegmentationManager>.Instance.GetVariableValue(VAR_BLUEPRINT_VARIANTS) ?? string.Empty);

		// Check for variants
		var allVariables = LORNETIASingleton<LORNETIASegmentationManager>.Instance.GetAllVariables();
		foreach (var variable in allVariables)
		{
			string variableName = variable.Key.Trim();
			if (variableName.StartsWith(VAR_BLUEPRINT_VARIANTS, System.StringComparison.InvariantCultureIgnoreCase) && variableName != VAR_BLUEPRINT_VARIANTS)
			{
				string variantRaw = variable.Value.GetValue().Trim();
				if (!string.IsNullOrEmpty(variantRaw) && !blueprintVariants.Contains(variantRaw))
				{
					blueprintVariants.Add(variantRaw);
				}
			}
		}

		BlueprintVariantsRaw = string.Join(",", blueprintVariants.ToArray());
	}

	/// <summary>
	/// Overrides the blueprint variants from Leanplum.
	/// </summary>
	public bool SetBlueprintVariants(string variantsRaw, bool isOverride)
	{
		IsOverridingBlueprintVariants = isOverride;
		// Parsing drops "Default", and the sort ignores case. A change is the first call, a length
		// difference, or a new variant missing from the old array. Example: "Default,B,a" becomes
		// ["a","B"].
		var variants = ParseCommaDelimited(variantsRaw, DEFAULT_BLUEPRINT_VARIANTS);
		System.Array.Sort(variants, System.StringComparer.OrdinalIgnoreCase);
		var didUpdate = !AreBlueprintVariantsSet || variants.Length != BlueprintVariants.Length || System.Array.Exists(variants, (v) => System.Array.IndexOf(BlueprintVariants, v) < 0);
		BlueprintVariants = variants;
		AreBlueprintVariantsSet = true;

		if (didUpdate)
		{
			// SetAbGroup receives the raw string, not the parsed array.
			WPAnalyticsManager.Instance.SetAbGroup(variantsRaw);

			if (OnUpdateBlueprintVariants != null)
			{
				OnUpdateBlueprintVariants();
			}
		}

		return didUpdate;
	}

	/// <summary>
	/// Overrides the feature gates from Leanplum.
	/// </summary>
	public bool SetFeatureGates(string[] gates, bool isOverride)
	{
		IsOverridingFeatureGates = isOverride;

		// Check to see if any gates are different
		var didUpdate = gates.Length != FeatureGates.Length || System.Array.Exists(gates, (g) => System.Array.IndexOf(FeatureGates, g) < 0);

		// Gates are stored as given; didUpdate only feeds the return value.
		FeatureGates = gates;

		if (OnUpdateFeatureGates != null)
		{
			OnUpdateFeatureGates();
		}

		return didUpdate;
	}

	/// <summary>
	/// Overrides the advert placements by Leanplum.
	/// </summary>
	public bool SetAdvertPlacements(Dictionary<WPAdsPlacementType, WPAdsPlacementInfo> placements, bool isOverride)
	{
		// A change is a count difference, or any stored entry whose key is missing from the new
		// dictionary or whose value is not == to the new one.
		IsOverridingAdvertPlacements = isOverride;

		// Check to see if any placements are different
		bool hasChanged = placements.Count != AdvertPlacements.Count || !AdvertPlacements.All((p) => placements.ContainsKey(p.Key) && placements[p.Key] == p.Value);

		AdvertPlacements = placements;

		if (hasChanged && OnUpdateAdvertPlacements != null)
		{
			OnUpdateAdvertPlacements();
		}

		return hasChanged;
	}

	/// <summary>
	/// Overrides the CS labels from Leanplum.
	/// </summary>
	public bool SetCSLabels(string csLabelsRaw, bool isOverride)
	{
		IsOverridingCSLabels = isOverride;

		// No ignore value is passed, so the default "class0" is kept as a label.
		var labels = ParseCommaDelimited(csLabelsRaw);

		// Check to see if any values are different
		bool hasChanged = labels.Length != CSLabels.Length || System.Array.Exists(labels, (label) => System.Array.IndexOf(CSLabels, label) < 0);

		CSLabels = labels;

		if (hasChanged && OnUpdateCSLabels != null)
		{
			OnUpdateCSLabels();
		}

		return hasChanged;
	}

	public void RemoveOfferFromTheList(string offerId)
	{
	}

	/// <summary>
	/// Splits on commas, trims each entry, drops blanks, drops entries matching ignoreValue in any
	/// case and drops exact repeats, keeping first-seen order; null or empty input gives an empty
	/// array. Example: " a,None, b,a," with ignoreValue "None" gives ["a","b"].
	/// </summary>
	static string[] ParseCommaDelimited(string raw, string ignoreValue = null)
	{
		var values = new List<string>();

		if (!string.IsNullOrEmpty(raw))
		{
			var list = raw.Split(',');
			foreach (var item in list)
			{
				var value = item.Trim();

				if (string.IsNullOrEmpty(value))
				{
					continue;
				}

				if (ignoreValue != null && string.Equals(value, ignoreValue, System.StringComparison.OrdinalIgnoreCase))
				{
					continue;
				}

				if (!values.Contains(value))
				{
					values.Add(value);
				}
			}
		}

		return values.ToArray();
	}

	public static Dictionary<string, string[]> ParseOfferGroups(string offerGroupIdsRaw)
	{
		var groups = new Dictionary<string, string[]>();
		var providerManager = LORNETIASingleton<LORNETIASegmentationManager>.Instance;
		// The raw value names offer groups, and each group is itself a provider variable that
		// lists offer IDs; unknown group names are first registered with the "None" default.
		// Example: "G1,G2" with G1="o1,o2" and G2="None" gives {G1:[o1,o2], G2:[]}.
		var groupIds = ParseCommaDelimited(offerGroupIdsRaw, DEFAULT_OFFER);

		foreach (var groupId in groupIds)
		{
			// Deal with ad-hoc on-device added group
			if (!providerManager.HasVariable(groupId))
			{
				providerManager.AddVariable(groupId, DEFAULT_OFFER);
			}

			var offerIdsRaw = providerManager.GetVariableValue(groupId);
			var offerIds = ParseCommaDelimited(offerIdsRaw, DEFAULT_OFFER);
			groups[groupId] = offerIds;
		}

		return groups;
	}

	public static Dictionary<WPAdsPlacementType, WPAdsPlacementInfo> ParseAdvertPlacements(string raw)
	{
		var placementsNew = new Dictionary<WPAdsPlacementType, WPAdsPlacementInfo>();
		var placementsAccumulative = new Dictionary<WPAdsPlacementType, WPAdsPlacementInfo>();

		// Split out the placements
		var placements = ParseCommaDelimited(raw, DEFAULT_ADVERT_PLACEMENTS);

		foreach (var placementRaw in placements)
		{
			var placement = new WPAdsPlacementInfo();
			// parse returns the type it read; entries of unknown type are discarded.
			var type = placement.parse(placementRaw);

			if (type != WPAdsPlacementType.unknown)
			{
				// A later entry of the same placement type replaces the earlier one.
				placementsAccumulative[type] = placement;
			}
		}

		return placementsAccumulative;
	}

}

public class SegmentationOfferData
{
	public string offerId;

	public SegmentationOfferData(string offerId = null)
	{
		this.offerId = offerId;
	}

	/// <summary>
	/// Trims the raw entry into offerId; null input leaves offerId null.
	/// </summary>
	public void Parse(string offerRaw)
	{
		offerId = offerRaw == null ? null : offerRaw.Trim();
	}
}
