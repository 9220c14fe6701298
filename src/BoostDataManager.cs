using System;
using System.IO;
using System.Collections.Generic;
using MisaFen;
using System.Linq;

public class BoostDataManager : DataManager<BoostDataManager,  BoostData>
{
	/// <summary>
	/// Limited-time boosts keyed by BoostType, each list kept in registration order. Nothing in
	/// this class ever removes an entry.
	/// </summary>
	private Dictionary<string, List<BoostData>> LTBoostDict = new Dictionary<string, List<BoostData>>();

	#region SETUP

	/// <summary> String to the file folder and name located in '/Resources/' </summary>
    protected override string BuildFilePath()
    {
        return Path.Combine ("Blueprints", "db_Boost_Robin.json");	
    }

	#endregion

	#region BOOST

	/// <summary>
	/// Creates the list for a new type on first use, so later lookups by that type find every boost
	/// registered for it.
	/// </summary>
	public void RegisterLTBoost(BoostData _data)
	{

		if(!LTBoostDict.ContainsKey(_data.BoostType))
		{
			LTBoostDict.Add(_data.BoostType, new List<BoostData>());
		}

		LTBoostDict[_data.BoostType].Add(_data);

	}


	/// <summary>
	/// Returns an empty string for an unknown type, and also when no boost of that type is
	/// currently inside its time window.
	/// </summary>
	public string GetActiveBoostDescription(string _boost_type)
	{

		if(!LTBoostDict.ContainsKey(_boost_type))
		{
			return string.Empty;
		}

		// Boost order is set by when it was added to the list
		// because the loc string is unique, everything is filtered so no duplicates occur

		string localized_description;
		List<string> unique_boosts = new List<string>();

		foreach(BoostData data in LTBoostDict[_boost_type])
		{
			// Both bounds are exclusive here, so a boost is not counted at the exact instant it
			// starts or ends.
			if(TFUtils.ServerTimeUtc < data.EndTime && TFUtils.ServerTimeUtc > data.StartTime)
			{
				
				localized_description = LORNETIALocalization.Get(data.Description);

				// if the unique boosts list doesn't already have the description
				if(!unique_boosts.Contains(localized_description))
				{
					unique_boosts.Add(localized_description);
				}

			}
		}

		// start the number of unique boosts at 0
		int num_unique = 0;

		// add each first one without the new line
		string display = string.Empty;

		for(int i = 0; i < unique_boosts.Count; i++)
		{
			// display the first one without the new line
			if(num_unique++ > 0)
			{
				display += "\n";
			}

			display += unique_boosts[i];
		}

		return display;

	}

	/// <summary>
	/// Check if there are any active LTBoosts, returns null if there are none
	/// </summary>
	/// <param name="_boost_type"> _boost_type. </param>
	/// <returns> An array of Strings containing all the wrestlers effected by the boost type. </returns>
	public string[] CheckActiveLTBoost(string _boost_type)
	{

		// Returns null for an unknown type, but an empty array for a known type with nothing
		// active. Callers must handle both.
		if(!LTBoostDict.ContainsKey(_boost_type))
		{
			return null;
		}

		List<string> effectedCharaGroups = new List<string>();

		// Loop through all the boosts of this type
		foreach (BoostData _data in LTBoostDict[_boost_type])
		{
			// skip boosts without a wrestler group
			if(string.IsNullOrEmpty(_data.WrestlerGroupID))
			{
				continue;
			}

			// Check the validity of the boost type
			if( ! effectedCharaGroups.Contains(_data.WrestlerGroupID) && TFUtils.ServerTimeUtc < _data.EndTime && TFUtils.ServerTimeUtc > _data.StartTime)
			{
				effectedCharaGroups.Add(_data.WrestlerGroupID);
			}
		}

		return effectedCharaGroups.ToArray();

	}

	// if the boost is affecting a certain wrestler
	public bool IsIndividualBoostActive(List<BoostData> _list)
	{
		// if there is no list
		if(_list == null)
		{
			return false;
		}

		// if there are no boosts in the list
		if(_list.Count < 1)
		{
			return false;
		}

		// True as soon as any boost targets a single wrestler or a group. Time windows are not
		// checked here.
		foreach(BoostData _boost in _list)
		{
			switch(_boost.CharacterType)
			{
				case Boost_Character_Type.Single:
				case Boost_Character_Type.Group:
					return true;
			}

		}

		return false;

	}

	public List<BoostData> GetActiveBoosts(WrestlerData _wd, MatchMode _mode  = MatchMode.ALL)
	{


		List<BoostData> boosts_in_time = new List<BoostData>();

		// Filter out boosts by date
		foreach(BoostData data in DataManager<BoostDataManager, BoostData>.Instance.GetDatabase())
		{
			// The start bound is inclusive here, unlike the checks against LTBoostDict above.
			if(TFUtils.ServerTimeUtc < data.EndTime && TFUtils.ServerTimeUtc >= data.StartTime)
			{
				// Boosts for all events pass for every mode, so the mode switch only has to handle
				// event-specific boosts.
				if(data.EventAffectType == Boost_Event_Type.All)
				{
					boosts_in_time.Add(data);
				}
				else
				{
					
					// filter by match mode
					switch(_mode)
					{		
						// MatchMode.ALL accepts every boost in its time window, whatever its event
						// type.
						case MatchMode.ALL:
							{
								boosts_in_time.Add(data);
								break;
							}
						case MatchMode.PVE:
						case MatchMode.FC: // FC counts as PvE for boosts
							{
								if(data.EventAffectType == Boost_Event_Type.PVE || data.EventAffectType == Boost_Event_Type.All)
								{
									boosts_in_time.Add(data);
								}
								break;
							}
						case MatchMode.PVP:
							{
								if(data.EventAffectType == Boost_Event_Type.PVP || data.EventAffectType == Boost_Event_Type.All)
								{
									boosts_in_time.Add(data);
								}
								break;
							}
						case MatchMode.FF:
							{
								if(data.EventAffectType == Boost_Event_Type.FF)
								{
									boosts_in_time.Add(data);
								}
								break;
							}
					}

				}
			}
		}

		// The wrestler filter runs second, only over boosts that already passed the time and mode
		// checks.
		List<BoostData> active_boosts = new List<BoostData>();

		// see if boosts apply to the wrestler
		foreach(BoostData b in boosts_in_time)
		{
			if(b.IsBoostActive(_wd))
			{
				active_boosts.Add(b);
			}
		}

		return active_boosts;

	}

	public List<BoostData> GetAllActiveBoosts()
	{

		// Trophy boosts come first in the result, followed by database boosts in their active
		// window in database order.
		List<BoostData> boosts_in_time = BoostController.GetTrophyBoosts();

		// Filter out boosts by date
		foreach(BoostData data in DatabaseArray)
		{
			if(TFUtils.ServerTimeUtc < data.EndTime && TFUtils.ServerTimeUtc >= data.StartTime)
			{
				boosts_in_time.Add(data);
			}
		}


		return boosts_in_time;

	}

	/// <summary>
	/// This does not check time windows. Callers pass boosts that are already filtered, and an
	/// empty list gives an empty string.
	/// </summary>
	public static string GetBoostsDescription(List<BoostData> boosts)
	{
		// Boost order is set by when they are added to the boosts list

		string localized_description;
		List<string> unique_boosts = new List<string>();

		// get all the localized descriptions
		foreach(BoostData data in boosts)
		{
			localized_description = LORNETIALocalization.Get(data.Description);

			// if the unique boosts list doesn't already have the description
			if(!unique_boosts.Contains(localized_description))
			{
				unique_boosts.Add(localized_description);
			}
		}

		localized_description = string.Empty;

		// add each first one without the new line
		for(int i = 0; i < unique_boosts.Count; i++)
		{
			// display the first one without the new line
			if(i > 0)
			{
				localized_description += "\n";
			}

			localized_description += unique_boosts[i];
		}

		return localized_description;

	}

	#endregion


}
