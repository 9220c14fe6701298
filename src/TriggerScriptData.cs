/*
 * Holds one trigger script row built from a key/value dictionary: text fields, six min/max value
 * pairs, a damage range and a per-second flag. Populate maps the a/b/c keys onto these properties.
 * Every pair is parsed through AbilityData.ParseValData, which also writes a per-pair damage flag.
 * The buff queries fetch a TriggerScriptBuffTableData row keyed by the script name, falling back
 * to the "default" row, and use that row's string keys to pick one of the parsed min/max values.
 * TriggerScriptLookup picks which of the three trigger script tables (ability, passive,
 * consumable) to read, either by ability kind or by trying each in turn.
 */
using System;
using System.Collections.Generic;
using MisaFen;
using UnityEngine;

// Not strictly associated with Ability Data
// Specifically, data for Trigger Scripts, which is used to determine modifier/mutation procs
public class TriggerScriptData : LoadableData
{
	// cache the values associated with global min and max damage for faster ApplyTriggerScript
	public bool val1_damage_flag, val2_damage_flag, val3_damage_flag, val4_damage_flag, val5_damage_flag, val6_damage_flag;

	// Additional information
	public string Description { get; private set; }
	public string Instructions { get; private set; }


	// Script that controls this trigger effect
	public string TriggerScript { get; private set; }

	// Min and max values provide by trigger script; meaning will vary based on script used
	public MinMaxVal TriggerVal1 { get; private set; }
	public MinMaxVal TriggerVal2 { get; private set; }
	public MinMaxVal TriggerVal3 { get; private set; }
	public MinMaxVal TriggerVal4 { get; private set; }
	public MinMaxVal TriggerVal5 { get; private set; }
	public MinMaxVal TriggerVal6 { get; private set; }

	// Damage to deal when the trigger effect occurs
	public MinMaxVal Damage { get; private set; }

	/// <summary>
	/// Comes from key c0 and is false when that key is absent.
	/// </summary>
	public bool SecondlyEffect { get; private set; }

    /// <summary>
    /// Reads each field through TFUtils, where a missing key yields an empty string. Both the min
    /// parse and the max parse of a pair write the same valN flag, so the flag ends up holding what
    /// the max parse reported.
    /// </summary>
    public virtual void PopulateOld(Dictionary<string, object> dict)
    {
        ID         = TFUtils.LoadString(dict, "ID", string.Empty);
        Description     = TFUtils.LoadString(dict, "a1", string.Empty);
		Instructions     = TFUtils.LoadString(dict, "a2", string.Empty);

        TriggerScript     = TFUtils.LoadString(dict, "a0", string.Empty);

        TriggerVal1     = new MinMaxVal( AbilityData.ParseValData(TFUtils.LoadString(dict, "b0", string.Empty), out val1_damage_flag), AbilityData.ParseValData(TFUtils.LoadString(dict, "b1", string.Empty), out val1_damage_flag));
        TriggerVal2     = new MinMaxVal( AbilityData.ParseValData(TFUtils.LoadString(dict, "b2", string.Empty), out val2_damage_flag), AbilityData.ParseValData(TFUtils.LoadString(dict, "b3", string.Empty), out val2_damage_flag));
        TriggerVal3     = new MinMaxVal( AbilityData.ParseValData(TFUtils.LoadString(dict, "b4", string.Empty), out val3_damage_flag), AbilityData.ParseValData(TFUtils.LoadString(dict, "b5", string.Empty), out val3_damage_flag));
        TriggerVal4     = new MinMaxVal( AbilityData.ParseValData(TFUtils.LoadString(dict, "b6", string.Empty), out val4_damage_flag), AbilityData.ParseValData(TFUtils.LoadString(dict, "b7", string.Empty), out val4_damage_flag));
        TriggerVal5     = new MinMaxVal( AbilityData.ParseValData(TFUtils.LoadString(dict, "b8", string.Empty), out val5_damage_flag), AbilityData.ParseValData(TFUtils.LoadString(dict, "b9", string.Empty), out val5_damage_flag));
		TriggerVal6     = new MinMaxVal( AbilityData.ParseValData(TFUtils.LoadString(dict, "b10", string.Empty), out val6_damage_flag), AbilityData.ParseValData(TFUtils.LoadString(dict, "b11", string.Empty), out val6_damage_flag));
		// Damage uses the ParseValData overload without an out flag, so no damage flag is kept for
		// it.
		Damage          = new MinMaxVal( AbilityData.ParseValData(TFUtils.LoadString(dict, "a3", string.Empty)), AbilityData.ParseValData(TFUtils.LoadString(dict, "a4", string.Empty)));

        SecondlyEffect  = TFUtils.LoadBool(dict, "c0", false);
    }
	private void Init ()
	{

	}
    /// <summary>
    /// Walks the dictionary once instead of looking up each key. Unknown keys are ignored, apart
    /// from keys that start with "b".
    /// </summary>
    public override void Populate (Dictionary<string, object> dict)
    {
		Init();

        // Pre-seeding b0–b11, a3 and a4 with empty strings lets the indexing further down succeed
        // when a row leaves any of them out.
        Dictionary<string, string> values = new Dictionary<string, string>();
		for (int i = 0; i < 12; i++) values.Add("b" + i, string.Empty);
		values.Add("a3", string.Empty);
		values.Add("a4", string.Empty);

        foreach (KeyValuePair<string, object> kvp in dict)
        {
			// A null value is treated as an empty string, the same result a missing key gives.
			string val = kvp.Value == null ? string.Empty : kvp.Value.ToString();

            switch (kvp.Key)
            {
                case "ID":
                    ID = val;
                    break;
                case "a1":
                    Description = val;
                    break;
				case "a2":
					Instructions = val;
					break;
                case "a0":
                    TriggerScript = val;
                    break;
                case "c0":
                    SecondlyEffect = TFUtils.GetBoolValue(val, false);
                    break;
				default:
					break;
            }

            // Uses the indexer rather than Add, so a b key outside b0–b11, such as "b12", is
            // stored without throwing.
            if (kvp.Key.StartsWith("b") || kvp.Key == "a3" || kvp.Key == "a4") values[kvp.Key] = val;
        }

        // Key b(2n-2) is the min and b(2n-1) the max of TriggerValn. For example, b4/b5 fill
        // TriggerVal3.
        TriggerVal1 = new MinMaxVal( AbilityData.ParseValData(values["b0"], out val1_damage_flag), AbilityData.ParseValData(values["b1"], out val1_damage_flag));
        TriggerVal2 = new MinMaxVal( AbilityData.ParseValData(values["b2"], out val2_damage_flag), AbilityData.ParseValData(values["b3"], out val2_damage_flag));
        TriggerVal3 = new MinMaxVal( AbilityData.ParseValData(values["b4"], out val3_damage_flag), AbilityData.ParseValData(values["b5"], out val3_damage_flag));
        TriggerVal4 = new MinMaxVal( AbilityData.ParseValData(values["b6"], out val4_damage_flag), AbilityData.ParseValData(values["b7"], out val4_damage_flag));
        TriggerVal5 = new MinMaxVal( AbilityData.ParseValData(values["b8"], out val5_damage_flag), AbilityData.ParseValData(values["b9"], out val5_damage_flag));
        TriggerVal6 = new MinMaxVal( AbilityData.ParseValData(values["b10"], out val6_damage_flag), AbilityData.ParseValData(values["b11"], out val6_damage_flag));
		Damage = new MinMaxVal( AbilityData.ParseValData(values["a3"]), AbilityData.ParseValData(values["a4"]));
    }

	/// <summary>
	/// Overwrites only the script name and the first two pairs. Every other value, and any
	/// BuffTable already cached, stays as it was.
	/// </summary>
	public void DebugSetTriggerScript (string triggerScript, string triggerMin1, string triggerMax1, string triggerMin2, string triggerMax2)
	{
		TriggerScript = triggerScript;
		TriggerVal1 = new MinMaxVal (AbilityData.ParseValData (triggerMin1, out val1_damage_flag), AbilityData.ParseValData (triggerMax1, out val1_damage_flag));
		TriggerVal2 = new MinMaxVal (AbilityData.ParseValData (triggerMin2, out val1_damage_flag), AbilityData.ParseValData (triggerMax2, out val1_damage_flag));
	}

	// Be Sure To Change This (and the table it looks at) If You Are Messing With The TriggerScript
	private TriggerScriptBuffTableData BuffTable = null;



	/// <summary>
	/// Looks up the buff table's mod_gem key and returns the value it selects only if that value is
	/// boxed exactly as a GemModifier; otherwise it returns GemModifier.None. For example, "max2"
	/// selects TriggerVal2.MaxVal.
	/// </summary>
	public GemModifier GetGemModifierUsedInScript()
	{
		GemModifier gem_mod = GemModifier.None;
		GetBuffTable ();
		object result = GetTargetObject (BuffTable.mod_gem);
		if (result != null && result.GetType() == typeof (GemModifier)) gem_mod = (GemModifier)result;
		return gem_mod;
	}

	/// <summary>
	/// Maps "minN"/"maxN" for N from 1 to 6 to the matching parsed value. A null key or any other
	/// key gives null, so callers keep their defaults.
	/// </summary>
	private object GetTargetObject (string _key)
	{
		if (_key == null) return null;
		switch (_key) 
		{
		case "min1":
			return TriggerVal1.MinVal;
		case "max1":
			return TriggerVal1.MaxVal;
		case "min2":
			return TriggerVal2.MinVal;
		case "max2":
			return TriggerVal2.MaxVal;
		case "min3":
			return TriggerVal3.MinVal;
		case "max3":
			return TriggerVal3.MaxVal;
		case "min4":
			return TriggerVal4.MinVal;
		case "max4":
			return TriggerVal4.MaxVal;
		case "min5":
			return TriggerVal5.MinVal;
		case "max5":
			return TriggerVal5.MaxVal;
		case "min6":
			return TriggerVal6.MinVal;
		case "max6":
			return TriggerVal6.MaxVal;
		}
		return null;
	}

	/// <summary>
	/// Resolves the table once per instance: the row keyed by TriggerScript, or the "default" row
	/// if that is missing. A later change to TriggerScript does not refresh it.
	/// </summary>
	private void GetBuffTable ()
	{
		if (BuffTable == null) 
		{
			BuffTable = DataManager<TriggerScriptBuffTableDataManager, TriggerScriptBuffTableData>.Instance.GetData (TriggerScript);
			if (BuffTable == null) BuffTable = DataManager<TriggerScriptBuffTableDataManager, TriggerScriptBuffTableData>.Instance.GetData ("default");
		}
	}

	/// <summary>
	/// Fills an array of _size effect types from the buff table's type slots. Slots equal to NONE
	/// are skipped and keep the new array's default value. It also reports the gem modifier and gem
	/// type the table points at. _size must not exceed the length of BuffTable.type, which that
	/// class's Populate sets to 7.
	/// </summary>
	public BuffData.BuffEffectType[] GetBoostTypeArray (int _size, out GemType _target_gem_type, out GemModifier _target_gem_modifier)
	{
		BuffData.BuffEffectType[] boost_type = new BuffData.BuffEffectType[_size];
		_target_gem_type = GemType.None;
		_target_gem_modifier = GetGemModifierUsedInScript ();
		GetBuffTable ();
		if (BuffTable == null) return boost_type;
		for (int i=0; i < _size; i++) 
		{
				if (BuffTable.type [i] != BuffData.BuffEffectType.NONE) 
					boost_type [i] = BuffTable.type [i];
					
		}
		// Set Gem Type Used as well
		if (!string.IsNullOrEmpty (BuffTable.gem)) 
		{
			// The gem key names a min/max value, which counts only if it is boxed exactly as a
			// GemType; any other result leaves GemType.None.
			object result = GetTargetObject (BuffTable.gem);
			if (result != null && result.GetType() == typeof (GemType)) _target_gem_type = (GemType)result;
		}
		return boost_type;
	}
}

/// <summary>
/// Routes a trigger script ID to one of three DataManager tables.
/// </summary>
public static class TriggerScriptLookup
{
    /// <summary>
    /// isPassive is tested first, so an item marked both passive and consumable reads the passive
    /// table. An item with neither flag reads the ability table.
    /// </summary>
    public static TriggerScriptData GetTriggerScript(string triggerScriptId, bool isPassive, bool isConsumable)
    {
        if (isPassive)
        {
            return DataManager<PassiveTriggerScriptDataManager, TriggerScriptData>.Instance.GetData(triggerScriptId);
        }
        else if (isConsumable)
        {
            return DataManager<ConsumableTriggerScriptDataManager, TriggerScriptData>.Instance.GetData(triggerScriptId);
        }
        else
        {
            return DataManager<TriggerScriptDataManager, TriggerScriptData>.Instance.GetData(triggerScriptId);
        }
    }

    /// <summary>
    /// A null state, or a state with no item, falls through to the ability table.
    /// </summary>
    public static TriggerScriptData GetTriggerScript(string triggerScriptId, AbilityState abilityState)
    {
        return GetTriggerScript(triggerScriptId, abilityState == null ? null : abilityState.Item);
    }

    public static TriggerScriptData GetTriggerScript(string triggerScriptId, AbilityItem abilityItem)
    {
        if (abilityItem != null)
        {
            return GetTriggerScript(triggerScriptId, (bool)abilityItem.isPassive, (bool)abilityItem.isConsumable);
        }
        else
        {
            return GetTriggerScript(triggerScriptId, false, false);
        }
    }

    /// <summary>
    /// Searches the ability, passive and consumable tables in that order and returns the first hit.
    /// An ID present in several tables therefore resolves to the earliest one, and the result is
    /// null if no table has it.
    /// </summary>
    public static TriggerScriptData GetTriggerScriptSlow(string triggerName)
    {
        TriggerScriptData data = DataManager<TriggerScriptDataManager, TriggerScriptData>.Instance.GetData(triggerName);
        if (data == null)
        {
            data = DataManager<PassiveTriggerScriptDataManager, TriggerScriptData>.Instance.GetData(triggerName);
        }

        if (data == null)
        {
            data = DataManager<ConsumableTriggerScriptDataManager, TriggerScriptData>.Instance.GetData(triggerName);
        }

        return data;
    }
}
