/*
 * Reads remote Leanplum variables for offers, a blueprint id, feature gates and advert placements,
 * and turns them into parsed state that the game queries. AddVariables defines the variables once
 * per process, then each instance subscribes to the platform's variables-loaded event and also
 * runs the handler at once. LeanplumVariablesLoaded does nothing until the push notification
 * service reports the variables as loaded. On each pass it rebuilds the offer arrays, blueprint
 * and placements, and it handles feature gates only while IsReady is false. ActiveFeatureList and
 * ActiveAdvertPlacements are static, so every instance writes to them and the static queries read
 * from them.
 */
using System;
using System.Collections;
using System.Collections.Generic;
using UnityEngine;
using UnityEngine.SceneManagement;
using LORNETIA;
using LeanplumSDK;
using System.Linq;
using MisaFen;

public class LeanplumVars
{
	private const string LEANPLUM_VAR_FEATURE_GATE = "FeatureGate";

	/// <summary>
	/// The value "None" marks a variable as unset; offer values equal to it are treated as absent.
	/// </summary>
	public static string OfferID_Default = "None";
	/// <summary>
	/// OfferIDs, OfferStartDates and OfferEndDates are built together when offers exist, and index
	/// i in each refers to the same offer.
	/// </summary>
	public string[] OfferIDs { get; private set; }
	public DateTime?[] OfferStartDates { get; private set; }
	public DateTime?[] OfferEndDates { get; private set; }
	public int?[] OfferDurations { get; private set; }
	/// <summary>
	/// Raised at the end of every processing pass, whether or not the offers changed.
	/// </summary>
	public System.Action<string[], DateTime?[], DateTime?[]> OffersUpdated;


	public static string BlueprintID_Default = "Default";
	public string BlueprintID { get; private set; }

	public string FeatureGateStr { get; private set; }
	public System.Action<string,IEnumerable<string>> FeatureGatesUpdated;

	public static string FeatureGate_Default = "None";

	/// <summary>
	/// This stays null until gates are first processed; until then IsFeatureActive returns false
	/// for every gate.
	/// </summary>
	public static List<string> ActiveFeatureList;
	private static Dictionary<WPAdsPlacementType, WPAdsPlacementInfo> ActiveAdvertPlacements;

	public bool IsReady { get; private set; }

	/// <summary>
	/// AddVariables is static and runs from every constructor, so this flag makes the variables get
	/// defined and the start handler subscribed only once.
	/// </summary>
	public static bool mExperimentVarsNotAdded = true;

	/// <summary>
	/// When this is non-empty, its comma list is appended to the offer ids on every pass.
	/// </summary>
	public static string OVERRIDE_OFFERS = string.Empty;

	public LeanplumVars()
	{
		AreGatesInUse = false;
		// The variables must be defined before the loaded handler reads them.
		AddVariables();

		IsReady = false;
		FeatureGateStr = string.Empty;
		BlueprintID = string.Empty;

		LORNETIAPlatform.Instance.OnVariablesLoaded += LeanplumVariablesLoaded;
		// Covers the case where the variables had already loaded before the event was subscribed.
		LeanplumVariablesLoaded();
	}

	/// <summary>
	/// Maps each offer-variable name taken from the field list to the offer ids its value lists;
	/// mAllOfferIds holds their union without duplicates, in first-seen order.
	/// </summary>
	private static Dictionary<string, List<string>> mOfferVariantList = new Dictionary<string, List<string>>();
	private static List<string> mAllOfferIds = new List<string>();

	/// <summary>
	/// Comma-joins the variable names, for example keys A and B give "A,B".
	/// </summary>
	public string GetOfferVariablesList()
	{
		string ids = string.Empty;
		if (mOfferVariantList != null)
		{
			int i = 0;
			foreach (KeyValuePair<string, List<string>> KVP in mOfferVariantList)
			{
				if (++i > 1)
				{
					ids += ",";
				}
				ids += KVP.Key;
			}
		}
		return ids;
	}

	/// <summary>
	/// Writes each name on its own line, then its ids comma-joined, then a blank line, for example
	/// "A\nx,y\n\n".
	/// </summary>
	public string GetOfferVariablesRawList()
	{
		string ids = string.Empty;
		if (mOfferVariantList != null)
		{
			foreach (KeyValuePair<string, List<string>> KVP in mOfferVariantList)
			{
				ids += KVP.Key + "\n";
				int i = 0;
				foreach (string s in KVP.Value)
				{
					if (++i > 1)
					{
						ids += ",";
					}
					ids += s;
				}
				ids += "\n\n";
			}
		}
		return ids;
	}

	/// <summary>
	/// Returns an empty string when the name is not known.
	/// </summary>
	public string GetOfferVariables(string _variable_name)
	{
	    string ids = string.Empty;
	    if (mOfferVariantList != null && mOfferVariantList.ContainsKey(_variable_name))
	    {
	        int i = 0;
	        foreach (string s in mOfferVariantList[_variable_name])
	        {
	            if (++i > 1)
	            {
	                ids += ",";
	            }
	            ids += s;
	        }
	    }
	    return ids;
	}

	public static void AddVariables()
	{
		if (mExperimentVarsNotAdded)
		{
			mExperimentVarsNotAdded = false;

			// Empty experiment so other SDK are happy.
			LORNETIAPlatform.Instance.AddExperimentVariable("ControlVar", "0");

			// Live or dev uses different offer variables
			if (LORNETIAPlatform.Instance.IsProduction)
			{
				mOfferId = Var.Define("OfferStepUp_live", OfferID_Default);
				mOfferAll = Var.Define("OfferAll_live", OfferID_Default);
			}
			else
			{
				mOfferId = Var.Define("OfferStepUp_dev", OfferID_Default);
				mOfferAll = Var.Define("OfferAll_dev", OfferID_Default);
			}

			Var.Define("test", 1234);

			mBlueprintId = Var.Define("BlueprintID", BlueprintID_Default);
			mFeatureGate = Var.Define(LEANPLUM_VAR_FEATURE_GATE, FeatureGate_Default);
			mAdvertPlacements = Var.Define("AdvertPlacements", "None");

			Leanplum.SetRealtimeUpdatesInDevelopmentModeEnabled(false);

			if (null == mOnStartHandler)
			{
				// Reports the start result as a "started" event whose "success" value is the bool
				// text.
				mOnStartHandler = (bool success) => { EmitEvent("started", "success", success.ToString()); };
			}

			Leanplum.Started += mOnStartHandler;
		}
	}

	public static string GetOfferIds()
	{
		return mOfferId;
	}

	public static string GetOfferAll()
	{
		return mOfferAll;
	}

	public static string GetAdvertPlacements()
	{
		return mAdvertPlacements;
	}

	public static string GetFeatureGates()
	{
		return mFeatureGate;
	}

	/// <summary>
	/// The name is lower-cased to become the key, so ("variables_changed","OfferID","x") sends
	/// type=variables_changed and offerid=x.
	/// </summary>
	private static void EmitEvent(string sType, string sName, string sValue)
	{
		Dictionary<string, object> args = new Dictionary<string, object>();
		args["type"] = sType;
		args[sName.ToLower()] = sValue;
		LORNETIAPlatform.Instance.TrackCustomEvent("leanplumvars", args);
	}

	public void Reload()
	{
		// Clearing IsReady makes the next loaded pass process feature gates again.
		IsReady = false;
		Leanplum.ForceContentUpdate(LeanplumVariablesLoaded);
	}

	public void RemoveOfferFromTheList(string offer_id)
	{
	}

	/// <summary>
	/// A failed update does nothing. On success it refreshes the front-end menu offers, the store
	/// only when it is visible on its Offers tab, and the sidebar links, and then rechecks offers.
	/// </summary>
	private void GetOffersCallback(bool success, Dictionary<string, object> dict)
	{
		if (success)
		{
			if (LORNETIASingleton<SceneFlowManager>.Instance.InFrontEnd())
			{
				if (Singleton<MainMenuController>.HasInstance)
				{
					Singleton<MainMenuController>.Instance.UpdateOffers(false);
				}
				if (Singleton<StoreMain>.HasInstance && Singleton<StoreMain>.Instance.gameObject.activeInHierarchy)
				{
					if (Singleton<StoreMain>.Instance.currentTabType == StoreMain.TabType.Offers)
					{
						Singleton<StoreMain>.Instance.SetupUIElements(true);
					}
				}
			}
			if (Singleton<UIManager>.HasInstance && Singleton<UIManager>.Instance.InitDone)
			{
				PVESidebarController sidebar = Singleton<UIManager>.Instance.TryGetScreen<PVESidebarController>();
				if (sidebar != null)
				{
					sidebar.ResetLinkData();
				}
			}
			DataManager<OffersDataManager, OffersData>.Instance.CheckOffers();
		}
	}

	public void UpdateOffers()
	{
		if (Singleton<OffersManager>.HasInstance)
		{
			Singleton<OffersManager>.Instance.UpdateOffers(GetOffersCallback);
		}
	}


	public void DebugAddFeatureGates(List<string> featureGates)
	{
	}

	public static bool IsFeatureActive(string _gate)
	{
		// Marks gates as used as a side effect of every query.
		AreGatesInUse = true;
		if (ActiveFeatureList == null)
		{
			return false;
		}
		return ActiveFeatureList.Contains(_gate);
	}
	private static bool AreGatesInUse = false;

	private static Var<string> mOfferId;
	private static Var<string> mOfferAll;
	private static Var<string> mBlueprintId;
	private static Var<string> mFeatureGate;
	private static Var<string> mAdvertPlacements;
	private static Var<string> mOfferTemp;

	/// <summary>
	/// Merges the two lists and parses each entry as id[:duration][|start[|end]]. For example, with
	/// offer_id null and offer_all "Gold:3600,Silver", the result is ids [Gold, Silver] and
	/// durations [3600, null]. Returns true when the count or any id at the same position differs;
	/// only ids are compared, not dates.
	/// </summary>
	public bool ProcessLeanplumVarsOffers(string offer_id, string offer_all)
	{
		// Snapshot taken before the arrays are replaced, for the change check at the end.
		string[] oldOfferIds = (OfferIDs == null ? new string[] { } : (string[])OfferIDs.Clone());

		if (offer_id == null || offer_id == OfferID_Default)
		{
			offer_id = offer_all;
		}
		else if (offer_all != null && offer_all != OfferID_Default)
		{
			offer_id = offer_id + ',' + offer_all;
		}

		if (offer_id == null || offer_id == OfferID_Default)
		{
			offer_id = string.Empty;
		}

		if (!string.IsNullOrEmpty(OVERRIDE_OFFERS))
		{
			offer_id = string.IsNullOrEmpty(offer_id) ? OVERRIDE_OFFERS : offer_id + ',' + OVERRIDE_OFFERS;
		}

		List<string> leanplum_val_list = ParseLeanplumCommaDelimited(offer_id);

		if (leanplum_val_list.Count <= 0)
		{
			OfferIDs = new string[0];
			OfferStartDates = new DateTime?[0];
			OfferEndDates = new DateTime?[0];
		}
		else if (leanplum_val_list.Count > 0)
		{
			int nbOffers = leanplum_val_list.Count;
			OfferIDs = new string[nbOffers];
			OfferStartDates = new DateTime?[nbOffers];
			OfferEndDates = new DateTime?[nbOffers];
			OfferDurations = new int?[nbOffers];
			for (int i = 0; i < nbOffers; i++)
			{
				OfferIDs[i] = null;
				OfferStartDates[i] = null;
				OfferEndDates[i] = null;
				OfferDurations[i] = null;
				string[] splitOffer = leanplum_val_list[i].Split('|');
				if (splitOffer != null && splitOffer.Length > 0)
				{
					string[] splitId = splitOffer[0].Split(':');
					// Only an exact two-part split counts as a duration, so "A:1:2" stays as the
					// id and gets no duration. A non-numeric duration becomes 0.
					if (splitId.Length == 2)
					{
						OfferIDs[i] = splitId[0];
						int offer_duration = 0;
						int.TryParse(splitId[1], out offer_duration);
						OfferDurations[i] = offer_duration;
					}
					else
					{
						OfferIDs[i] = splitOffer[0];
					}

					if (splitOffer.Length > 1)
					{
						try
						{
							// Dates are parsed with the invariant culture; a date that cannot be
							// parsed leaves that bound null.
							OfferStartDates[i] = System.DateTime.Parse(splitOffer[1], System.Globalization.CultureInfo.InvariantCulture);
						}
						catch (Exception)
						{
							OfferStartDates[i] = null;
						}
						if (splitOffer.Length > 2)
						{
							try
							{
								OfferEndDates[i] = System.DateTime.Parse(splitOffer[2], System.Globalization.CultureInfo.InvariantCulture);
							}
							catch (Exception)
							{
								OfferEndDates[i] = null;
							}
						}
					}
				}
			}
		}
		else
		{
			OfferIDs = new string[0];
			OfferStartDates = new DateTime?[0];
			OfferEndDates = new DateTime?[0];
			OfferDurations = new int?[0];
		}

		// Trims the id, because space before a duration colon survives the comma parsing, for
		// example "Gold :60" becomes "Gold".
		for (int i = 0; i < OfferIDs.Length; i++)
		{
			if (OfferIDs[i] != null)
			{
				OfferIDs[i] = OfferIDs[i].Trim();
			}
		}

		if (oldOfferIds.Length != OfferIDs.Length)
		{
			return true;
		}

		for (int i = 0; i < OfferIDs.Length; i++)
		{
			// As soon as we find a mismatch we'll stop the search and return that we have changed.
			if (oldOfferIds.Length != OfferIDs.Length || OfferIDs[i] != oldOfferIds[i])
			{
				return true;
			}
		}
		return false;
	}

	private void ProcessLeanplumVarsBlueprint(string blueprint_id)
	{
		// An empty or null id falls back to "Default".
		if (!string.IsNullOrEmpty(blueprint_id))
		{
			BlueprintID = blueprint_id;
		}
		else
		{
			BlueprintID = BlueprintID_Default;
		}
		AnalyticsService.Instance.SetDeviceProperty("ab_groups", BlueprintID);
		// The event name is AnalyticsEventType.ABTest, then ".unknown_test.", then the id.
		string eventName = AnalyticsEventType.ABTest + ".unknown_test." + BlueprintID;
		AnalyticsService.Instance.TrackEvent(AnalyticsEventType.Game, eventName, AnalyticsEventPriority.High);
	}

	/// <summary>
	/// For example "Default, B1 ,None" gives [B1]. Remove drops only the first match of each
	/// marker, and an empty BlueprintID gives an empty list.
	/// </summary>
	public List<string> getBlueprintVariantIds()
	{
		List<string> result = new List<string>();
		if (BlueprintID != null)
		{
			result.AddRange(BlueprintID.Split(','));
			result = result.ConvertAll(bId => bId.Trim());
			result.Remove("Default");
			result.Remove("None");
			result.Remove(string.Empty);
		}
		return result;
	}

	private void ProcessLeanPlumVarsFeatureGate(string feature_gate)
	{
		// "None" or null keeps the current FeatureGateStr, so earlier gates survive; on the first
		// pass that string is empty, which gives an empty list.
		if (feature_gate == FeatureGate_Default)
		{
			feature_gate = null;
		}

		if (feature_gate == null)
		{
			feature_gate = FeatureGateStr;
		}

		List<string> leanplum_val_list = ParseLeanplumCommaDelimited(feature_gate);
		SetActiveFeatureList(leanplum_val_list);
	}

	private void SetActiveFeatureList(List<string> features)
	{
		ActiveFeatureList = features;

		// The stored string is rebuilt from the deduplicated list, and listeners are told on every
		// call.
		FeatureGateStr = string.Join(",", features.ToArray());

		if (FeatureGatesUpdated != null)
		{
			FeatureGatesUpdated(FeatureGateStr, ActiveFeatureList);
		}
	}

	public bool ProcessLeanPlumVarsAdvertPlacements(string placementsStr)
	{
		var placements = new Dictionary<WPAdsPlacementType, WPAdsPlacementInfo>();
		List<string> list = ParseLeanplumCommaDelimited(placementsStr);
		foreach (string placementStr in list)
		{
			// "None" entries are skipped in any letter case, and entries that parse to the None
			// type are dropped.
			if (string.Equals(placementStr, "None", StringComparison.OrdinalIgnoreCase))
			{
				continue;
			}
			var info = new WPAdsPlacementInfo();
			var type = info.parse(placementStr);
			if (type != WPAdsPlacementType.None)
			{
				// A later entry that parses to the same placement type replaces the earlier one.
				placements[type] = info;
			}
		}

		return SetActiveAdvertPlacements(placements);
	}

	public List<string> GetLeanPlumOfferIDs()
	{
		return mAllOfferIds;
	}

	/// <summary>
	/// Reads the environment's field-list variable; each name it lists gets its ids removed from
	/// the union and its list cleared or created. Then every known name, including names from
	/// earlier passes, is read again. A name whose value is not "None" has its list replaced, and
	/// any replacement adds the missing ids to the union. For example, with the list "OA,OB",
	/// OA="g1,g2" and OB="None", the method returns "g1,g2".
	/// </summary>
	private string ProcessLeanPlumVarsOffers()
	{
		string OfferVarsFieldList = "OfferVarsFieldList_dev";
		if (LORNETIAPlatform.Instance.IsProduction)
		{
			OfferVarsFieldList = "OfferVarsFieldList_live";
		}
		bool clearedOutResults = false;
		try
		{
			// This local shadows the static mOfferTemp only inside this try; the loop below uses
			// the static field.
			var mOfferTemp = Var.Define(OfferVarsFieldList, OfferID_Default);
			if (mOfferTemp != null && (string)mOfferTemp != OfferID_Default)
			{
				clearedOutResults = true;
				List<string> offerVarietList = ParseLeanplumCommaDelimited(mOfferTemp.Value);
				foreach (string offer in offerVarietList)
				{
					if (mOfferVariantList.ContainsKey(offer))
					{
						foreach (string s in mOfferVariantList[offer])
						{
							mAllOfferIds.Remove(s);
						}
						mOfferVariantList[offer].Clear();
					}
					else
					{
						mOfferVariantList[offer] = new List<string>();
					}
				}
			}
		}
		catch (Exception)
		{
		}
		// Keys are copied first, because the loop below assigns into mOfferVariantList and would
		// otherwise change the collection it enumerates.
		List<string> currentOfferIDs = new List<string>();
		foreach (KeyValuePair<string, List<string>> KVP in mOfferVariantList)
		{
			currentOfferIDs.Add(KVP.Key);
		}

		if (mOfferVariantList.Count > 0)
		{
			bool getNew = false;
			foreach (string offer in currentOfferIDs)
			{
				try
				{
					// Resetting first makes a failing Define leave null, so the name is skipped
					// instead of reusing the previous name's value.
					mOfferTemp = null;
					mOfferTemp = Var.Define(offer, OfferID_Default);
				}
				catch (Exception)
				{
				}
				if (mOfferTemp != null && (string)mOfferTemp != OfferID_Default)
				{
					getNew = true;
					if (!mOfferVariantList.ContainsKey(offer))
					{
						mOfferVariantList[offer] = new List<string>();
					}
					mOfferVariantList[offer] = ParseLeanplumCommaDelimited(mOfferTemp.Value);
				}
			}
			if (getNew)
			{
				clearedOutResults = true;
				foreach (KeyValuePair<string, List<string>> KVP in mOfferVariantList)
				{
					foreach (string s in KVP.Value)
					{
						if (!mAllOfferIds.Contains(s))
						{
							mAllOfferIds.Add(s);
						}
					}
				}
			}
		}

		string result = string.Empty;
		{
			for (int i = 0; i < mAllOfferIds.Count; i++)
			{
				if (i > 0)
				{
					result += ",";
				}
				result += mAllOfferIds[i];
			}
		}

		// Segment data is sent only when the field list or some offer variable supplied a value.
		if (clearedOutResults)
		{
			Singleton<WPAnalyticsManager>.Instance.SendLeanPlumSegmentDataTrack();
		}
		return result;
	}

	// return whether or not the placements were changed.
	private bool SetActiveAdvertPlacements(Dictionary<WPAdsPlacementType, WPAdsPlacementInfo> placements)
	{
		// A pair counts as present only if both key and value match, using the placement info's
		// default equality.
		bool changed = (ActiveAdvertPlacements == null
						|| ActiveAdvertPlacements.Count != placements.Count
						|| !ActiveAdvertPlacements.All(p => placements.Contains(p)));
		// Stores a copy, so later changes to the caller's dictionary do not affect the active set.
		ActiveAdvertPlacements = new Dictionary<WPAdsPlacementType, WPAdsPlacementInfo>(placements);
		return changed;
	}

	/// <summary>
	/// Only configured types can be active. The daily count is reset before the today and lifetime
	/// counts are passed to the placement's own rule.
	/// </summary>
	public static bool IsAdvertPlacementActive(WPAdsPlacementType type)
	{
		WPAdsPlacementInfo info;
		if (ActiveAdvertPlacements != null && ActiveAdvertPlacements.TryGetValue(type, out info))
		{
			WPPlayerData data = Singleton<PlayerInfoScript>.Instance.SaveData.PlayerData;
			data.CheckResetAdvertCountToday();
			int advertsToday = data.AdvertCountToday;
			int advertsLifetime = data.AdvertCountLifetime;
			return info.isAllowed(advertsToday, advertsLifetime);
		}
		else
		{
			return false;
		}
	}

	/// <summary>
	/// Splits on commas, trims, and drops empty and repeated entries while keeping first-seen
	/// order, for example "a, b,,a " gives [a, b]; null or empty gives an empty list.
	/// </summary>
	private List<string> ParseLeanplumCommaDelimited(string leanplumVal)
	{
		List<string> ret = new List<string>();
		if (string.IsNullOrEmpty(leanplumVal))
		{
			return ret;
		}

		string[] splitValues = leanplumVal.Split(',');
		for (int i = 0; i < splitValues.Length; i++)
		{
			string val = splitValues[i].TrimStart();
			val = val.TrimEnd();

			if (!string.IsNullOrEmpty(val) && !ret.Contains(val))
			{
				ret.Add(val);
			}
		}
		return ret;
	}

	public void LeanplumVariablesLoaded()
	{
		PushNotificationService ps = LORNETIAPlatform.Instance.pushNotificationService;
		if (!ps.AreVariablesLoaded)
		{
			return;
		}

		// Feature gates are processed only on the first pass after construction or Reload.
		bool processVarsFeatureGate = !IsReady;

		ProcessLeanplumVariablesLoaded(processVarsFeatureGate);
		IsReady = true;
	}

	private void ProcessLeanplumVariablesLoaded(bool processVarsFeatureGate)
	{
		string OfferId = null;
		string OfferAll = null;
		// This local hides the BlueprintID property; the property is set by
		// ProcessLeanplumVarsBlueprint.
		string BlueprintID = null;
		string FeatureGate = null;
		string AdvertPlacements = null;

		OfferId = mOfferId;
		OfferAll = mOfferAll;
		BlueprintID = mBlueprintId;
		FeatureGate = mFeatureGate;
		AdvertPlacements = mAdvertPlacements;

		EmitEvent("variables_changed", "OfferID", OfferId == null ? "null" : OfferId);

		if (processVarsFeatureGate)
		{
			ProcessLeanPlumVarsFeatureGate(FeatureGate);
		}

		bool offersChanged = false;
		// The offers that get parsed come from the per-offer variables; the value read from
		// mOfferAll is replaced here before use.
		OfferAll = ProcessLeanPlumVarsOffers();
		if (ProcessLeanplumVarsOffers(null, OfferAll))
		{
			offersChanged = true;
		}
		ProcessLeanplumVarsBlueprint(BlueprintID);
		// A change in either offers or placements triggers one UpdateOffers call.
		if (ProcessLeanPlumVarsAdvertPlacements(AdvertPlacements))
		{
			offersChanged = true;
		}
		if (offersChanged)
		{
			UpdateOffers();
		}

		if (OffersUpdated != null)
		{
			OffersUpdated(OfferIDs, OfferStartDates, OfferEndDates);
		}
	}

	/// <summary>
	/// Uses an exact, case-sensitive match and returns the first index, or -1.
	/// </summary>
	public int GetOfferIndex(string offerID)
	{
		if (OfferIDs != null)
		{
			for (int i = 0; i < OfferIDs.Length; i++)
			{
				if (OfferIDs[i] == offerID)
				{
					return i;
				}
			}
		}
		return -1;
	}

	public void GetOfferDates(string offerID, out DateTime? startDate, out DateTime? endDate)
	{
		startDate = null;
		endDate = null;
		int index = GetOfferIndex(offerID);
		if (index >= 0)
		{
			if (OfferStartDates != null && index < OfferStartDates.Length)
			{
				startDate = OfferStartDates[index];
			}
			if (OfferEndDates != null && index < OfferEndDates.Length)
			{
				endDate = OfferEndDates[index];
			}
		}
	}

	public void GetOfferTimes(string offerID, out int timeInitial, out int timeRemaining)
	{
		DateTime? startDate, endDate;
		GetOfferDates(offerID, out startDate, out endDate);
		GetOfferTimes(startDate, endDate, out timeInitial, out timeRemaining);
	}

	/// <summary>
	/// Both results are in seconds. With start 10:00, end 12:00 and server time 11:30, timeInitial
	/// is 7200 and timeRemaining is 1800. Negative spans clamp to 0, and a missing date leaves -1.
	/// </summary>
	public static void GetOfferTimes(DateTime? startDate, DateTime? endDate, out int timeInitial, out int timeRemaining)
	{
		timeInitial = -1;
		timeRemaining = -1;
		if (startDate.HasValue && endDate.HasValue)
		{
			TimeSpan diff = endDate.Value - startDate.Value;
			timeInitial = (int)diff.TotalSeconds;
			if (timeInitial < 0)
			{
				timeInitial = 0;
			}
		}
		if (endDate.HasValue)
		{
			DateTime serverDate = TFUtils.ServerTimeUtc;
			TimeSpan diffR = endDate.Value - serverDate;
			timeRemaining = (int)diffR.TotalSeconds;
			if (timeRemaining < 0)
			{
				timeRemaining = 0;
			}
		}
	}

	public bool IsOfferActive(string offerId)
	{
		int index = GetOfferIndex(offerId);
		if (index < 0)
		{
			return false;
		}
		DateTime date = TFUtils.ServerTimeUtc;
		DateTime? startDate = null;
		DateTime? endDate = null;
		if (OfferStartDates != null && index < OfferStartDates.Length)
		{
			startDate = OfferStartDates[index];
		}
		if (OfferEndDates != null && index < OfferEndDates.Length)
		{
			endDate = OfferEndDates[index];
		}
		// The window includes its start and excludes its end, and a missing bound leaves that side
		// open; unknown ids are never active.
		return (startDate == null || date >= startDate.Value) && (endDate == null || date < endDate.Value);
	}

    /// <summary>
    /// Kept static so that only one handler is created and subscribed.
    /// </summary>
    private static Leanplum.StartHandler mOnStartHandler;
}
