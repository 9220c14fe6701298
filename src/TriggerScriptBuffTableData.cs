using System.Collections.Generic;
using System.IO;
using System;
using UnityEngine;
using MisaFen;

/// <summary>
/// Represents a collection of data that can be staked onto a trigger script.
/// The information it stores is designed to rationalize the buff object with the trigger script
/// it uses.
///
/// Note that the trigger script name is reused as the key for this table.
/// </summary>
public class TriggerScriptBuffTableData : LoadableData
{
	public string gem { get; private set; }
	public string mod_gem { get; private set; }
	public BuffData.BuffEffectType[] type;

	public override void Populate (Dictionary<string, object> dict)
	{
		// Reset so that a reused instance does not keep the previous row's slot names.
		mod_gem = gem = null;
		// The type array holds seven buff types, indexed 0..6 to match columns b0..b6.
		type = new BuffData.BuffEffectType[7];
		ID = TFUtils.LoadString (dict, "ID", string.Empty);
		string temp = TFUtils.LoadString (dict, "a0", string.Empty);
		// Empty cells leave gem and mod_gem null, and callers treat null as "no slot".
		if (!string.IsNullOrEmpty (temp)) gem = temp;
		temp = TFUtils.LoadString (dict, "a1", string.Empty);
		if (!string.IsNullOrEmpty (temp)) mod_gem = temp;

		for (int i = 0; i <= 7; i++) 
		{
			string b = "b" + i;
			if (dict.ContainsKey (b)) 
			{
				temp = TFUtils.LoadString (dict, b, string.Empty);
				// Enum.Parse is case-sensitive here and throws on a name that is not a
				// BuffEffectType member. Empty cells leave the entry at its default.
				if (!string.IsNullOrEmpty (temp)) type [i] = (BuffData.BuffEffectType)Enum.Parse (typeof(BuffData.BuffEffectType), temp);
			}
		}
	}
}

public class TriggerScriptBuffTableDataManager : DataManager<TriggerScriptBuffTableDataManager,TriggerScriptBuffTableData>
{
	protected override string BuildFilePath()
	{
		// Rows are keyed by trigger script name, plus a "default" row.
		return Path.Combine("Blueprints", "db_AbilityTriggerBuffTable.json");
	}
}
