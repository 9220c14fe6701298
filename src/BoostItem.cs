/*
 * Holds one boost's settings, filled either from a BoostData record or from a saved dictionary.
 * Saving writes only the ID and the start and end times. Deserialize reads those times back as
 * UTC, then finds the BoostData with the same ID in the data manager to restore the other fields.
 * Result values become an int or an enum value when the text matches, otherwise they stay as the
 * string.
 */
using System;
using System.Collections.Generic;
using System.Globalization;

[Serializable]
public class BoostItem
{
	public string ID;

	public string name;

	public Boost_Duration_Type duration_type;

	public Boost_Event_Type event_type;

	public object value1;

	public object value2;

	public string logo;

	public string description;

	public int duration;

	public DateTime start;

	public DateTime end;

	public string groupID;

	public string boostGroup;

	public BoostItem()
	{
	}

	public BoostItem(BoostData data)
	{
		RegisterData(data);
	}

	public BoostItem(Dictionary<string, object> dict)
	{
		Deserialize(dict);
	}

	public void RegisterData(BoostData data)
	{
		ID = data.ID;
		name = data.Name;
		value1 = ParseValData(data.BoostResultValue1);
		value2 = ParseValData(data.BoostResultValue2);
		logo = data.LogoTexture;
		description = data.Description;
		duration = data.Duration;
		start = data.StartTime;
		end = data.EndTime;
		groupID = data.WrestlerGroupID;
		boostGroup = data.BoostType;
		// Text that is not an exact member name leaves the enum field at its prior value, which is
		// the default for a new item.
		if (Enum.IsDefined(typeof(Boost_Event_Type), data.EventAffected))
		{
			event_type = (Boost_Event_Type)Enum.Parse(typeof(Boost_Event_Type), data.EventAffected);
		}
		if (Enum.IsDefined(typeof(Boost_Duration_Type), data.DurationType))
		{
			duration_type = (Boost_Duration_Type)Enum.Parse(typeof(Boost_Duration_Type), data.DurationType);
		}
	}

	/// <summary>
	/// The order of checks decides the type: "12" gives a boxed int 12, and a name present in both
	/// GemType and GemModifier gives GemType.
	/// </summary>
	public static object ParseValData(string input)
	{
		int number = 0;
		if (int.TryParse(input, out number))
		{
			return number;
		}
		if (Enum.IsDefined(typeof(GemType), input))
		{
			return Enum.Parse(typeof(GemType), input);
		}
		if (Enum.IsDefined(typeof(GemModifier), input))
		{
			return Enum.Parse(typeof(GemModifier), input);
		}
		if (Enum.IsDefined(typeof(GemModifierData.AffectedPlayer), input))
		{
			return Enum.Parse(typeof(GemModifierData.AffectedPlayer), input);
		}
		if (Enum.IsDefined(typeof(GemSelectionType), input))
		{
			return Enum.Parse(typeof(GemSelectionType), input);
		}
		return input;
	}

	public void SaveToDict(Dictionary<string, object> dict)
	{
		// Dictionary.Add throws if ID, Start or End is already a key, so the dictionary passed in
		// must not hold them.
		dict.Add("ID", ID);
		// The escaped slashes write a literal '/' whatever the culture's date separator is, and HH
		// is 24-hour alongside tt, so a 3:05 PM time is written as 15:05:00 PM.
		string format = "MM\\/dd\\/yyyy HH:mm:ss tt";
		dict.Add("Start", start.ToString(format));
		dict.Add("End", end.ToString(format));
	}

	/// <summary>
	/// Reads the month-first text saved above in that same format with the current culture, which
	/// wrote its AM/PM designator and calendar; text another culture wrote is read with the
	/// invariant culture.
	/// </summary>
	private static DateTime ParseSavedTime(string text)
	{
		DateTime value;
		return DateTime.TryParseExact(text, "MM\\/dd\\/yyyy HH:mm:ss tt", CultureInfo.CurrentCulture, DateTimeStyles.None, out value) ? value : DateTime.Parse(text, CultureInfo.InvariantCulture);
	}

	public void Deserialize(Dictionary<string, object> dict)
	{
		ID = MisaFen.TFUtils.LoadString(dict, "ID", string.Empty);
		string savedTime = MisaFen.TFUtils.LoadString(dict, "Start", string.Empty);
		// A missing or empty entry leaves the time unchanged.
		if (savedTime != string.Empty)
		{
			// SpecifyKind labels the value as UTC without shifting its clock value.
			start = DateTime.SpecifyKind(ParseSavedTime(savedTime), DateTimeKind.Utc);
		}
		savedTime = MisaFen.TFUtils.LoadString(dict, "End", string.Empty);
		if (savedTime != string.Empty)
		{
			end = DateTime.SpecifyKind(ParseSavedTime(savedTime), DateTimeKind.Utc);
		}
		BoostData boostData = null;
		// If no record has this ID, only the ID and the times are restored, and every other field
		// keeps its value.
		for (int i = 0; i < DataManager<BoostDataManager, BoostData>.Instance.GetDataCount(); i++)
		{
			if (DataManager<BoostDataManager, BoostData>.Instance.GetData(i).ID == ID)
			{
				boostData = DataManager<BoostDataManager, BoostData>.Instance.GetData(i);
				name = boostData.Name;
				value1 = ParseValData(boostData.BoostResultValue1);
				value2 = ParseValData(boostData.BoostResultValue2);
				// A fixed logo path is used here, not the record's LogoTexture.
				logo = "UI/ErasAndStables/UI_GroupLogo_Link_Gen";
				description = boostData.Description;
				duration = boostData.Duration;
				groupID = boostData.WrestlerGroupID;
				boostGroup = boostData.BoostType;
				if (Enum.IsDefined(typeof(Boost_Event_Type), boostData.EventAffected))
				{
					event_type = (Boost_Event_Type)Enum.Parse(typeof(Boost_Event_Type), boostData.EventAffected);
				}
				if (Enum.IsDefined(typeof(Boost_Duration_Type), boostData.DurationType))
				{
					duration_type = (Boost_Duration_Type)Enum.Parse(typeof(Boost_Duration_Type), boostData.DurationType);
				}
				// The first record with a matching ID wins.
				break;
			}
		}
	}
}
