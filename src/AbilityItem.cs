/*
 * Each instance pairs one ability data record (`Form`) with a level and derives every level-scaled
 * number from it. A number is found by interpolating a min/max pair with `LevelGrowth`. During a
 * battle some values are also passed through the boost controller for the player whose ability
 * popup is showing. Constructors and `Deserialize` fetch `Form` from the active or the passive
 * data manager and then rebuild the `Type` flags. The description and instruction methods localize
 * a template and route it through a `ReplaceTokens` overload, and every such route ends in the
 * core `ReplaceTokens(input, tsd, ...)` that fills in the tags. The buff-preview overload keeps
 * its buffs, colors, nesting depth and combined state in instance fields, so nested `Description`
 * lookups made by the core share one result.
 */
using MisaFen;
using System;
using System.Collections.Generic;
using System.Text.RegularExpressions;
using UnityEngine;
using JsonFx.Json;
using System.Text;
using CodeStage.AntiCheat.ObscuredTypes;


public class AbilityItem
{

	private AbilityData _Form;
	
	/// <summary>
	/// Optional per-gem-type level bonus. When set, `AbilityLevel` adds its result to the stored
	/// level and clamps the sum.
	/// </summary>
	private Func<GemType, int> getAbilityLevelBonusCallback;
	private AbilityType _Type;

	/// <summary>
	/// Seven slots are used by the preview arrays below: slot 0 holds damage and slots 1 to 6 hold
	/// trigger values 1 to 6.
	/// </summary>
	public const int VALUE_COUNT = 7;
	
	public AbilityData Form { get { return _Form; } }

	public ObscuredBool isPassive { get; set; }

	public ObscuredBool isConsumable { get; set; }

	/// <summary>
	/// Raw stored level. Saving and `Deserialize` read and write this field directly, so any
	/// callback bonus is never persisted.
	/// </summary>
	private ObscuredInt _AbilityLevel = 1;

	public int AbilityLevel
	{
		get {
			if (getAbilityLevelBonusCallback != null)
			{
				// The callback receives the ability's `CType` cast to `GemType`, or gem type 0
				// when there is no `Form`.
				int bonusCount = getAbilityLevelBonusCallback((GemType)(Form != null ? (int)Form.CType : 0));
				int abilityLevel = _AbilityLevel;
				// Example: stored level 9, bonus 3 and MaxLevel 10 give `Clamp(12, 1, 10)` = 10.
				// Without a `Form` the upper bound is 1, so the result is always 1.
				return Mathf.Clamp(abilityLevel+bonusCount, 1, Form != null ? Form.MaxLevel : 1);
			}
			// Without a callback the stored value is returned as is, unclamped, so it may lie
			// outside 1..MaxLevel.
			return _AbilityLevel;
		}
		set { _AbilityLevel = value; }
	}

	private ObscuredInt _AbilityPriority = -1;

	public int AbilityPriority
	{
		get { return _AbilityPriority; }
		set { _AbilityPriority = value; }
	}

	/// <summary>
	/// Position of the current level within 1..MaxLevel, scaled to 0..1. Example: MaxLevel 10 at
	/// level 4 gives 3/9 ≈ 0.333. When MaxLevel is 1 or less the result is 1.
	/// </summary>
	private float LevelPct
	{
		get { return Form.MaxLevel > 1 ? (AbilityLevel - 1) / (float)(Form.MaxLevel - 1) : 1.0f; }
	}
	/// <summary>
	/// Uses the same denominator but one level ahead: level 4 of 10 gives 4/9. At MaxLevel itself
	/// the result passes 1 (10/9 for MaxLevel 10).
	/// </summary>
	private float NextLevelPct
	{
		get { return Form.MaxLevel > 1 ? AbilityLevel / (float)(Form.MaxLevel - 1) : 1.0f; }
	}

	/// <summary>
	/// Computes 2^pct − 1, which maps 0..1 onto 0..1. When MaxLevel is 1 or less the result is 1.
	/// </summary>
	private float ExpCurve
	{
		get { return Form.MaxLevel > 1 ? (float)(Math.Pow(2, LevelPct) - 1.0) : 1.0f; }
	}

	/// <summary>
	/// `ExpCurve` is added and subtracted again, so the value equals `LevelPct` up to float
	/// rounding. Growth therefore runs linearly from 0 at level 1 to 1 at MaxLevel.
	/// </summary>
	public float LevelGrowth
	{
		get { return ExpCurve + (LevelPct - ExpCurve); }
	}

	/// <summary>
	/// Growth one level ahead, used to preview the values after an upgrade. It equals
	/// `NextLevelPct` up to rounding.
	/// </summary>
	public float NextLevelGrowth
	{
		get { return ExpCurve + (NextLevelPct - ExpCurve); }
	}
	
	public AbilityType Type { get { return _Type; } }
	/// <summary>
	/// This is hacky. The Tag Knockout spec calls for ring gem bonus levels pushing all abilities into
	/// higher levels. To accomplish this, we set the ability active list of the battle data to all
	/// have this callback, so when AbilityLevel is requested, we only need one place to look for the
	/// ring gem bonus.
	/// </summary>
	public void SetAbilityLevelBonusCallback(Func<GemType, int> getabilitylevelbonuscallback)
	{
		getAbilityLevelBonusCallback = getabilitylevelbonuscallback;
	}

	/// <summary>
	/// Example: Cost1 from 10 to 30 at level 4 of 10 gives growth 0.333, so 20 × 0.333 = 6.67,
	/// truncated to 6, for a cost of 16. With no `Form` the cost is 1.
	/// </summary>
	public int Cost1
	{
		get
		{
			if (Form == null)
				return 1;

			return Form.Cost1.Min + (int)((Form.Cost1.Max - Form.Cost1.Min) * LevelGrowth);
		}
	}
	
	/// <summary>
	/// Unlike `Cost1` there is no null check, so this getter needs a `Form`. Description building
	/// reads it to decide whether to append cooldown text and to fill `&lt;cooldown&gt;`.
	/// </summary>
	public int CoolDown
	{
		get { return Form.Cooldown.Min + (int)((Form.Cooldown.Max - Form.Cooldown.Min) * LevelGrowth); }
	}
	
	/// <summary>
	/// The `TriggerValN` properties give each slot's value at the current level from `Form`'s own
	/// trigger script. Battle boosts apply through `GetTriggerValN`.
	/// </summary>
	public int TriggerVal1
	{
		get { return GetTriggerVal1(Form.triggerScriptData); }
	}
	
	public int TriggerVal2
	{
		get { return GetTriggerVal2(Form.triggerScriptData); }
	}
	
	public int TriggerVal3
	{
		get { return GetTriggerVal3(Form.triggerScriptData); }
	}
	
	public int TriggerVal4
	{
		get { return GetTriggerVal4(Form.triggerScriptData); }
	}
	
	public int TriggerVal5
	{
		get { return GetTriggerVal5(Form.triggerScriptData); }
	}
	
	public int TriggerVal6
	{
		get { return GetTriggerVal6(Form.triggerScriptData); }
	}

	/// <summary>
	/// Interpolates slot 1 of `tsd` with `LevelGrowth`, or with `_growth` when `_use_custom_growth`
	/// is true. In the battle scene, and only if `val1_damage_flag` is set, it then applies
	/// `ApplyDamage` for the popup's player. `GetTriggerVal2` to `GetTriggerVal6` follow the same
	/// steps for their own slot and flag.
	/// </summary>
	public int GetTriggerVal1( TriggerScriptData tsd, bool _use_custom_growth = false, float _growth = 0.0f )
	{
		float g = LevelGrowth;
		if ( _use_custom_growth )
			g = _growth;

		// Example: Min 20, Max 50 and growth 0.5 give 20 + (int)15.0 = 35. The cast truncates
		// toward zero.
		int minmaxVal = tsd.TriggerVal1.Min + (int)((tsd.TriggerVal1.Max - tsd.TriggerVal1.Min) * g);

		// Outside the battle scene the plain interpolated number is returned, so menus show values
		// without boosts.
		if ( LORNETIASingleton<SceneFlowManager>.Instance.GetCurrentScene() == SceneFlowManager.Scene.Battle )
		{
			if ( tsd.val1_damage_flag)
			{
				minmaxVal = (int)Singleton<BoostController>.Instance.ApplyDamage(Singleton<BattleHudController>.Instance.AbilityPopupShowingPlayer, minmaxVal, tsd.SecondlyEffect, GemType.None, 0, GemModifier.None);
			}
		}

		return minmaxVal;
	}
	
	/// <summary>
	/// Same steps as `GetTriggerVal1`, using `TriggerVal2` and `val2_damage_flag`.
	/// </summary>
	public int GetTriggerVal2( TriggerScriptData tsd, bool _use_custom_growth = false, float _growth = 0.0f )
	{
		float g = LevelGrowth;
		if ( _use_custom_growth )
			g = _growth;

		int minmaxVal = tsd.TriggerVal2.Min + (int)((tsd.TriggerVal2.Max - tsd.TriggerVal2.Min) * g);

		if ( LORNETIASingleton<SceneFlowManager>.Instance.GetCurrentScene() == SceneFlowManager.Scene.Battle )
		{
			if ( tsd.val2_damage_flag)
			{
				minmaxVal = (int)Singleton<BoostController>.Instance.ApplyDamage(Singleton<BattleHudController>.Instance.AbilityPopupShowingPlayer, minmaxVal, tsd.SecondlyEffect, GemType.None, 0, GemModifier.None);
			}
		}

		return minmaxVal;
	}
	
	/// <summary>
	/// Same steps as `GetTriggerVal1`, using `TriggerVal3` and `val3_damage_flag`.
	/// </summary>
	public int GetTriggerVal3( TriggerScriptData tsd, bool _use_custom_growth = false, float _growth = 0.0f )
	{
		float g = LevelGrowth;
		if ( _use_custom_growth )
			g = _growth;

		int minmaxVal = tsd.TriggerVal3.Min + (int)((tsd.TriggerVal3.Max - tsd.TriggerVal3.Min) * g);

		if ( LORNETIASingleton<SceneFlowManager>.Instance.GetCurrentScene() == SceneFlowManager.Scene.Battle )
		{
			if ( tsd.val3_damage_flag)
			{
				minmaxVal = (int)Singleton<BoostController>.Instance.ApplyDamage(Singleton<BattleHudController>.Instance.AbilityPopupShowingPlayer, minmaxVal, tsd.SecondlyEffect, GemType.None, 0, GemModifier.None);
			}
		}

		return minmaxVal;
	}
	
	/// <summary>
	/// Same steps as `GetTriggerVal1`, using `TriggerVal4` and `val4_damage_flag`.
	/// </summary>
	public int GetTriggerVal4( TriggerScriptData tsd, bool _use_custom_growth = false, float _growth = 0.0f )
	{
		float g = LevelGrowth;
		if ( _use_custom_growth )
			g = _growth;

		int minmaxVal = tsd.TriggerVal4.Min + (int)((tsd.TriggerVal4.Max - tsd.TriggerVal4.Min) * g);

		if ( LORNETIASingleton<SceneFlowManager>.Instance.GetCurrentScene() == SceneFlowManager.Scene.Battle )
		{
			if ( tsd.val4_damage_flag)
			{
				minmaxVal = (int)Singleton<BoostController>.Instance.ApplyDamage(Singleton<BattleHudController>.Instance.AbilityPopupShowingPlayer, minmaxVal, tsd.SecondlyEffect, GemType.None, 0, GemModifier.None);
			}
		}

		return minmaxVal;
	}
	
	/// <summary>
	/// Same steps as `GetTriggerVal1`, using `TriggerVal5` and `val5_damage_flag`.
	/// </summary>
	public int GetTriggerVal5( TriggerScriptData tsd, bool _use_custom_growth = false, float _growth = 0.0f )
	{
		float g = LevelGrowth;
		if ( _use_custom_growth )
			g = _growth;

		int minmaxVal = tsd.TriggerVal5.Min + (int)((tsd.TriggerVal5.Max - tsd.TriggerVal5.Min) * g);

		if ( LORNETIASingleton<SceneFlowManager>.Instance.GetCurrentScene() == SceneFlowManager.Scene.Battle )
		{
			if ( tsd.val5_damage_flag)
			{
				minmaxVal = (int)Singleton<BoostController>.Instance.ApplyDamage(Singleton<BattleHudController>.Instance.AbilityPopupShowingPlayer, minmaxVal, tsd.SecondlyEffect, GemType.None, 0, GemModifier.None);
			}
		}

		return minmaxVal;
	}
	
	/// <summary>
	/// Same steps as `GetTriggerVal1`, using `TriggerVal6` and `val6_damage_flag`.
	/// </summary>
	public int GetTriggerVal6( TriggerScriptData tsd, bool _use_custom_growth = false, float _growth = 0.0f )
	{
		float g = LevelGrowth;
		if ( _use_custom_growth )
			g = _growth;

		int minmaxVal = tsd.TriggerVal6.Min + (int)((tsd.TriggerVal6.Max - tsd.TriggerVal6.Min) * g);

		if ( LORNETIASingleton<SceneFlowManager>.Instance.GetCurrentScene() == SceneFlowManager.Scene.Battle )
		{
			if ( tsd.val6_damage_flag)
			{
				minmaxVal = (int)Singleton<BoostController>.Instance.ApplyDamage(Singleton<BattleHudController>.Instance.AbilityPopupShowingPlayer, minmaxVal, tsd.SecondlyEffect, GemType.None, 0, GemModifier.None);
			}
		}

		return minmaxVal;
	}

	/// <summary>
	/// Interpolates the talent score range with `LevelGrowth`. The score is 0 when there is no
	/// `Form`.
	/// </summary>
	public int TalentScoreAbility
	{
		get
		{
			if (Form == null)
				return 0;
			return Form.MinTalentScoreAbility + (int)((Form.MaxTalentScoreAbility - Form.MinTalentScoreAbility) * LevelGrowth);
		}
	}

	/// <summary>
	/// Example: Damage from 100 to 200 at level 5 of 10 gives growth 4/9 ≈ 0.444, so 100 × 0.444 =
	/// 44.4, truncated to 44, for damage 144. No boosts are applied here.
	/// </summary>
	public int Damage
	{
		get { return Form.triggerScriptData.Damage.Min + (int)((Form.triggerScriptData.Damage.Max - Form.triggerScriptData.Damage.Min) * LevelGrowth); }
	}

	/// <summary>
	/// The same example one level ahead: growth 5/9 ≈ 0.556 gives 155. This is what preview
	/// annotations compare against.
	/// </summary>
	public int NextLevelDamage
	{
		get { 
			return Form.triggerScriptData.Damage.Min + (int)((Form.triggerScriptData.Damage.Max - Form.triggerScriptData.Damage.Min) * NextLevelGrowth); 
		}
	}

	/// <summary>
	/// Rebuilds the flags from scratch on every call, so repeated calls never accumulate stale
	/// bits. Each constructor that sets `_Form`, and `Deserialize`, calls it after assigning
	/// `_Form`.
	/// </summary>
	private void UpdateAbilityType()
	{
		_Type = AbilityType.None;
		if (_Form != null)
		{
			// The flags are OR-ed together, so an ability that is both `AutomaticPin` and
			// `Defensive` gets `Finisher | Defensive`.
			if (Form.AutomaticPin) _Type = _Type | AbilityType.Finisher;

			// The script name must match "GenericSubmission" exactly, case included.
			if (Form.triggerScriptData != null && Form.triggerScriptData.TriggerScript == "GenericSubmission") _Type = _Type | AbilityType.Submission;

			if (Form.Defensive) _Type = _Type | AbilityType.Defensive;
		}
	}
	/// <summary>
	/// Forwards to the static cap, which returns 10 whatever the ability or wrestler.
	/// </summary>
	public int AbilityMaxLevel( WrestlerItem _w )
	{
		return GetAbilityLevelCap( this, _w );
	}

	public bool IsAtMaxLevel(WrestlerItem _w)
	{
        int max_ability_level = GetAbilityLevelCap(this, _w);
        // Compares the effective level, including any callback bonus, to the cap of 10 with `==`.
        // An unclamped stored level above 10 with no callback therefore yields false.
        return AbilityLevel == max_ability_level;
	}

	/// <summary>
	/// Every match of an underscore, one digit and "Star" is swapped for the new rarity. Example:
	/// "Slam_3Star" with 5 becomes "Slam_5Star". An id without such a part comes back unchanged,
	/// and a two-digit rarity is inserted as written.
	/// </summary>
	public static string GetAbilityIdWithRarity(String _current_id, int _new_rarity)
	{
		string replace = String.Format("_{0}Star", _new_rarity);
		
		string pattern = "_[0-9]Star";
		
		Regex rgx = new Regex(pattern);
		
		return rgx.Replace(_current_id, replace);
	}

	public int GetAbilityLevelCap(WrestlerItem _w)
	{
		return GetAbilityLevelCap(this, _w);
	}

	/// <summary>
	/// Ignores both arguments and returns 10 for any input, including nulls.
	/// </summary>
	public static int GetAbilityLevelCap(AbilityItem _ab, WrestlerItem _w)
	{
		return 10;

	}

	/// <summary>
	/// True only when the upgrade entry exists, the main currency is affordable, every required
	/// token is affordable, and the entry's unlock condition holds for `wrestler`.
	/// </summary>
	public bool isUpgradeAvailable(WrestlerItem wrestler)
	{
		// The cost entry is keyed by the ability's `Pattern` and its effective level, so a
		// callback bonus changes which entry is used.
		AbilityUpgradeCostData _upgrade_data = DataManager<AbilityUpgradeCostDataManager, AbilityUpgradeCostData>.Instance.GetEntry(this.Form.Pattern, this.AbilityLevel);
		
		bool creditCurrency = false;
		// With no entry for this pattern and level there is no upgrade, so the method returns
		// false.
		if (_upgrade_data == null)
			return false;

		// A currency amount of zero or below counts as free. Otherwise the player's balance for
		// that currency id must be at least the amount.
		if (_upgrade_data.UpgradeCost.CurrencyAmount <= 0)
		{
			creditCurrency = true;
		}
		else if (_upgrade_data.UpgradeCost.CurrencyAmount <= Singleton<PlayerInfoScript>.Instance.SaveData.ResourcesData.GetCurrencyAmount(_upgrade_data.UpgradeCost.CurrencyID))
		{
			creditCurrency = true;
		}
				
		bool tokenCurrencyCheck = true;
		// The first unaffordable token fails the whole check. With an empty token list the flag
		// stays true, so no token is required.
		foreach(ItemDataStrings _token in _upgrade_data.RequireTokens)
		{
			int _currency = Singleton<PlayerInfoScript>.Instance.SaveData.ResourcesData.GetCurrencyAmount(_token.CurrencyID);
			if ( _token.CurrencyAmount <= _currency)
			{
				tokenCurrencyCheck = true;
			}
			else
			{
				tokenCurrencyCheck = false;
				break;
			}
		}
		
		// Evaluated even when the currency checks have already failed.
		bool _unlocked = _upgrade_data.Unlocks.IsUnlocked(wrestler);

		if ((creditCurrency) && (_unlocked) && (tokenCurrencyCheck ))
		{
			return true;
		}
		return false;
	}


    /// <summary>
    /// `Dictionary.Add` throws if "ID" or "Level" is already present, so pass a fresh or cleared
    /// dictionary. `Form` must be non-null.
    /// </summary>
    public void SaveToDict(Dictionary<string, object> dict)
    {
        dict.Add("ID", Form.ID);
        // Saves the raw stored level, not the bonus-adjusted `AbilityLevel`.
        dict.Add("Level", (int)_AbilityLevel);
    }

    /// <summary>
    /// Builds only an opening and a closing brace, so the result is always "{}".
    /// </summary>
    public string Serialize()
    {
        var markbuilder = new StringBuilder();
		markbuilder.Append("{");
		markbuilder.Append("}");
		return markbuilder.ToString();
    }

    /// <summary>
    /// The reverse of `SaveToDict`: reads "ID" and "Level" and looks the record up again.
    /// </summary>
    private void Deserialize(Dictionary<string, object> dict)
    {
        string Id = TFUtils.LoadString(dict, "ID", string.Empty);
        // `isPassive` decides which data manager is searched, so it must be set before this runs.
        // The constructor that calls this method sets it first.
        _Form = isPassive ? DataManager<PassiveAbilityDataManager, PassiveAbilityData>.Instance.GetData(Id) : DataManager<AbilityDataManager, AbilityData>.Instance.GetData(Id);

        // A missing "Level" key defaults to 1. `UpdateAbilityType` must follow, since `_Form` has
        // just changed.
        _AbilityLevel = TFUtils.LoadInt(dict, "Level", 1);
        UpdateAbilityType();
    }
	
	/// <summary>
	/// Names accepted as the first argument of `&lt;GetTriggerScriptParam(a,b)&gt;`. Each one picks
	/// a min or max value of the current script that is then used as a script name.
	/// </summary>
	private static readonly string[] validParam1Names = new string[] { "TriggerMinVal1", "TriggerMaxVal1", "TriggerMinVal2", "TriggerMaxVal2", "TriggerMinVal3", "TriggerMaxVal3", "TriggerMinVal4", "TriggerMaxVal4", "TriggerMinVal5", "TriggerMaxVal5", "TriggerMinVal6", "TriggerMaxVal6" };
	/// <summary>
	/// Names accepted as the second argument. These add "Description" and val1 to val6, which read
	/// from the looked-up script.
	/// </summary>
	private static readonly string[] validParam2Names = new string[] { "Description", "TriggerMinVal1", "TriggerMaxVal1", "TriggerMinVal2", "TriggerMaxVal2", "TriggerMinVal3", "TriggerMaxVal3", "TriggerMinVal4", "TriggerMaxVal4", "TriggerMinVal5", "TriggerMaxVal5", "TriggerMinVal6", "TriggerMaxVal6", "val1", "val2", "val3", "val4", "val5", "val6" };

	/// <summary>
	/// Names that `&lt;Sum(...)&gt;` resolves. Any other argument is parsed as an integer.
	/// </summary>
	private static readonly string[] validSumParamNames = new string[] { "Damage", "TriggerMinVal1", "TriggerMaxVal1", "TriggerMinVal2", "TriggerMaxVal2", "TriggerMinVal3", "TriggerMaxVal3", "TriggerMinVal4", "TriggerMaxVal4", "TriggerMinVal5", "TriggerMaxVal5", "TriggerMinVal6", "TriggerMaxVal6", "val1", "val2", "val3", "val4", "val5", "val6" };
	
	/// <summary>
	/// A static counter shared by every instance. `AssignUniqueId` increments it and does not store
	/// the value on the instance.
	/// </summary>
	private static int mMaxUniqueId = 0;

	public void AssignUniqueId()
	{
		mMaxUniqueId++;
	}

	public void BuildAbilityItem()
	{
	}

	/// <summary>
	/// Uses a given record directly. `isConsumable` defaults to false, and the level keeps its
	/// default of 1.
	/// </summary>
	public AbilityItem(AbilityData Data, bool ispassive, bool isconsumable=false)
	{
		_Form = Data;
		isPassive = ispassive;
		isConsumable = isconsumable;
		UpdateAbilityType();
	}

	/// <summary>
	/// Leaves `_Form` null and skips `UpdateAbilityType`, so `_Type` keeps its default. Getters
	/// that dereference `Form` throw until a form exists.
	/// </summary>
	public AbilityItem(bool ispassive)
	{
		isPassive = ispassive;
	}

	/// <summary>
	/// Looks the id up in the passive or active manager, as `Deserialize` does.
	/// </summary>
	public AbilityItem(string AbilityID, bool ispassive)
	{
		_Form = !ispassive ? DataManager<AbilityDataManager, AbilityData>.Instance.GetData(AbilityID) : DataManager<PassiveAbilityDataManager, PassiveAbilityData>.Instance.GetData(AbilityID);
		isPassive = ispassive;
		UpdateAbilityType();
	}

	/// <summary>
	/// Sets level and priority explicitly. `isConsumable` stays false.
	/// </summary>
	public AbilityItem(AbilityData ability, int abilityLevel, int abilityPriority, int ss_rarity, bool ispassive = false)
	{
		_Form = ability;
		_AbilityLevel = abilityLevel;
		_AbilityPriority = abilityPriority;
		isPassive = ispassive;
		UpdateAbilityType();
	}

	/// <summary>
	/// Copies ability, level, priority and the passive flag from the loadout entry.
	/// </summary>
	public AbilityItem(QuestLoadoutEntry entry, int rarity) : this(entry.Ability, entry.AbilityLevel, entry.AbilityPriority, rarity, entry.IsPassive) { }

    /// <summary>
    /// `isPassive` is assigned before `Deserialize` because it chooses the data manager.
    /// </summary>
    public AbilityItem(Dictionary<string, object> dict, bool ispassive)
    {
        isPassive = ispassive;
        Deserialize(dict);
    }
	#region Description Tag Parsing
	// Parsing/custom tags
	//
	// Ability description may have special tags enclosed in angle brackets (<>) that are
	// replaced with multipliers, data values, and other dynamic data at run-time.
	//
	// GetParsedDescription() replaces the special tags with their corresponding values.

	// Gets the ability's description, without parsing its tags.
	//
	// @return  The unparsed ability description string.
	//
	// includeTimingInfo If set to true, the unparsed ability description is prepended with
	//   passive ability battle phase info, and/or includes the turn cooldown, if applicable
	//
	// returns Unparsed ability description
	public string GetUnparsedDescription(bool includeTimingInfo = true)
	{
		// Without a record or trigger script the result is null, and the parsed variants pass that
		// null on to `ReplaceTokens`.
		if (Form == null || Form.triggerScriptData == null)
			return null;
		
		string output = LORNETIALocalization.Get(Form.triggerScriptData.Description);

		// The `<battlephase>` prefix is added only for passive abilities whose record is
		// `PassiveAbilityData`, and only when the text lacks the tag. The cooldown sentence is
		// appended only when `CoolDown` is above 0 and the text has no `<cooldown>` tag. The core
		// `ReplaceTokens` later fills both tags.
		if (includeTimingInfo == true)
		{
			// Battle phase usually can't be changed, use resource if available, otherwise add
			if (!output.Contains(MACRO_BATTLEPHASE) && isPassive == true && Form is PassiveAbilityData)
				output = "<battlephase> " + output;

			// Cooldown needs to report what it actually is
			if (!output.Contains(MACRO_COOLDOWN) && CoolDown > 0)
				output = output + " " + LORNETIALocalization.Get("!!PASSIVE_COOLDOWN");
		}

		return output;
	}

	// Gets the ability's description, parsing its tags.
	//
	// @return  The parsed ability description, with all tags replaced with proper values
	public string GetParsedDescription()
	{
		// Fills the tags at the current level with no preview coloring.
		return ReplaceTokens(GetUnparsedDescription());
	}

	/// <summary>
	/// Shows the values as of `_level`, coloring nothing, since no color is given.
	/// </summary>
	public string GetParsedDescription(int _level)
	{
		return ReplaceTokens(GetUnparsedDescription(), _level);
	}

	public string GetParsedDescription(int _level, string _str_color)
	{
		// Shows the values as of `_level`, wrapping in `_str_color` each value that rose compared
		// with `_level − 1`.
		return ReplaceTokens(GetUnparsedDescription(), _level, _str_color);
	}

	// _up_color Used for preview - Hex RGC color for the UP color, in #FFFFFFFF format
	// _down_color Used for preview - Hex RGC color for the DOWN color, in #FFFFFFFF format
	// _state Used for Preview - is set to
	//  the last preview state ( up, down, both ) detected,
	//  or set to AbilityItem.AbilityPreviewState.NO_CHANGE if there was no change
	public string GetParsedPreviewDescription(IEnumerable<BuffData> _buffs_now, IEnumerable<BuffData> _buffs_new, string _up_color, string _down_color, out AbilityItem.AbilityPreviewState _state)
	{
		// Compares the current buff set with a proposed one and colors each value up or down.
		// `_state` reports the combined direction.
		return ReplaceTokens(GetUnparsedDescription(), _buffs_now, _buffs_new, _up_color, _down_color, out _state );
	}

	public string GetParsedPreviewDescriptionR15( IEnumerable<BuffData> _buffs_now, bool showUpgrade = false )
	{
		// Shows the values after applying `_buffs_now`, in white, optionally annotated with their
		// next-level values.
		return ReplaceTokensR15( GetUnparsedDescription(), _buffs_now, showUpgrade );
	}

	/// <summary>
	/// Change references to '<val1>' to their respective trigger scripts' min N' max parameters. Example: '<TriggerMinVal1>-<TriggerMaxVal1>' becomes '35-40' for a 35-40% pin bonus.
	/// </summary>
	/// <returns>Parsed instructions string</returns>
	public string GetParsedInstructions(WrestlerItem wrestler = null)
	{
		// Returns an empty string when there is no record or script, unlike the description
		// methods, which return null.
		if (Form != null && Form.triggerScriptData != null)
			return ReplaceTokens(Form.triggerScriptData.Instructions);
		else
			return string.Empty;
	}

    public string GetParsedInstructions15(IEnumerable<BuffData> _buffs_now, WrestlerItem wrestler = null)
    {
        // Passes null as the input when there is no record or script.
        return ReplaceTokensR15(Form != null && Form.triggerScriptData != null ? Form.triggerScriptData.Instructions : null, _buffs_now);
    }

	// Parses the input string and replaces all tags with their corresponding dynamic values.
	// Called automatically by GetParsedDescription(), but may be called explicitly to parse
	// data stored in other places, like trigger scripts.
	//
	// @param[in] input   The string to parse. Parameters that don't apply will output an error string.
	//
	// @return  The parsed ability description, with all tags replaced with proper values
	public string ReplaceTokens(string input)
	{
		// Uses the form's own script, the current `Damage` and `LevelGrowth`. Returns null when
		// `Form` is null.
		if (Form != null) return ReplaceTokens(input, Form.triggerScriptData, Damage);
		else return null;
	}

	public string ReplaceTokens( string input, int _level, string _str_color = null )
	{
		// Recomputes growth for `_level` rather than for the stored level. Example: MaxLevel 10
		// and `_level` 4 give l = 3/9, and `g_n` equals it.
		float l = Form.MaxLevel > 1 ? (_level-1) / (float)(Form.MaxLevel - 1) : 1.0f;
		float b = Form.MaxLevel > 1 ? (float)(Math.Pow(2, l) - 1.0) : 1.0f;
		float g_n = b + (l - b);

		float g_n_m1 = g_n;
		// Growth for the previous level. For `_level` 1 or below, `l_m1` is negative, so `g_n_m1`
		// stays equal to `g_n` and nothing is colored.
		float l_m1 = _level - 2;
		if ( l_m1 >= 0 )
		{
			l_m1 = Form.MaxLevel > 1 ? l_m1 / (Form.MaxLevel - 1) : 1.0f;
			b = Form.MaxLevel > 1 ? (float)(Math.Pow(2, l_m1) - 1.0) : 1.0f;
			g_n_m1 = b + (l_m1 - b);
		}
		
		// Slot 0 is damage and slots 1 to 6 are the trigger values. Example: val1 from 0 to 100,
		// going from level 3 (22) to level 4 (33), gets the color. An unchanged value gets null,
		// which leaves its tag unwrapped.
		string[] c = new string[7];
		int v = 0;
		c[v++] = CheckPreviewDiff( _str_color ,Form.triggerScriptData.Damage, g_n_m1, g_n );
		c[v++] = CheckPreviewDiff( _str_color ,Form.triggerScriptData.TriggerVal1, g_n_m1, g_n );
		c[v++] = CheckPreviewDiff( _str_color ,Form.triggerScriptData.TriggerVal2, g_n_m1, g_n );
		c[v++] = CheckPreviewDiff( _str_color ,Form.triggerScriptData.TriggerVal3, g_n_m1, g_n );
		c[v++] = CheckPreviewDiff( _str_color ,Form.triggerScriptData.TriggerVal4, g_n_m1, g_n );
		c[v++] = CheckPreviewDiff( _str_color ,Form.triggerScriptData.TriggerVal5, g_n_m1, g_n );
		c[v++] = CheckPreviewDiff( _str_color ,Form.triggerScriptData.TriggerVal6, g_n_m1, g_n );

		// Damage at `_level`, unboosted. With `_preview` true the core also computes the val tags
		// at `g_n`.
		int l_d = Form.triggerScriptData.Damage.Min + (int)((Form.triggerScriptData.Damage.Max - Form.triggerScriptData.Damage.Min) * g_n);
		return Form != null ? ReplaceTokens( input, Form.triggerScriptData, l_d, true, g_n, c ) : null;
	}

	public string ReplaceTokens(string input, IEnumerable<BuffData> _buffs_now, IEnumerable<BuffData> _buffs_new, string _up_color, string _down_color, out AbilityItem.AbilityPreviewState _state, TriggerScriptData _overwrite_tsd = null, bool _check_lose = false, bool showUpgrade = false)
	{
		// Counts nesting depth. The core recurses into this method for `GetTriggerScriptParam(...,
		// Description)` tags, so `Return_State` is reset only at the outermost call and collects
		// the states of all levels.
		Nest_Count++;
        if (Nest_Count <= 1)
        {
            Return_State = AbilityItem.AbilityPreviewState.NO_CHANGE;
        }

        // Current and next-level damage. An override script, used for nested descriptions,
        // recomputes both from its own damage range.
        int l_d = Damage;
        int l_ud = NextLevelDamage;

		TriggerScriptData _tsd = Form.triggerScriptData;

		if ( _overwrite_tsd != null )
		{
			_tsd = _overwrite_tsd;
			l_d = CalcDamage( _tsd );
			l_ud = CalcDamageUpgrade( _tsd );
		}

		int v = 0;
		int[] d = new int[7];
		string[] c = new string[7];
		float[] b = new float[7];
		float[] bu = new float[7];

		v = 0;
		// `d` holds the current values: damage in slot 0, then trigger values 1 to 6 from `Form`'s
		// script.
		d[v++] = l_d;
		d[v++] = GetTriggerVal1( Form.triggerScriptData );
		d[v++] = GetTriggerVal2( Form.triggerScriptData );
		d[v++] = GetTriggerVal3( Form.triggerScriptData );
		d[v++] = GetTriggerVal4( Form.triggerScriptData );
		d[v++] = GetTriggerVal5( Form.triggerScriptData );
		d[v++] = GetTriggerVal6( Form.triggerScriptData );

		v = 0;
		// `bu` holds the next-level values in the same layout. They are passed to the core for
		// upgrade annotations.
		bu[v++] = l_ud;
		bu[v++] = GetTriggerVal1( Form.triggerScriptData, true, NextLevelGrowth );
		bu[v++] = GetTriggerVal2( Form.triggerScriptData, true, NextLevelGrowth );
		bu[v++] = GetTriggerVal3( Form.triggerScriptData, true, NextLevelGrowth );
		bu[v++] = GetTriggerVal4( Form.triggerScriptData, true, NextLevelGrowth );
		bu[v++] = GetTriggerVal5( Form.triggerScriptData, true, NextLevelGrowth );
		bu[v++] = GetTriggerVal6( Form.triggerScriptData, true, NextLevelGrowth );

		// Kept in fields because the core's nested "Description" case calls back into this
		// overload and has no parameters of its own for buffs or colors.
		Buffs_Now = _buffs_now;
		Buffs_New = _buffs_new;

		Up_Color = _up_color;
		Down_Color = _down_color;

		GemType gem_color = Form.CType;
		GemModifier mod_gem = GemModifier.None;
		AbilityType move_type = Type;

		// Supplies one boost type per slot. It also replaces `gem_color` and `mod_gem`, so their
		// initial values are discarded.
		BuffData.BuffEffectType[] types = _tsd.GetBoostTypeArray( 7, out gem_color, out mod_gem );

		_state = AbilityItem.AbilityPreviewState.NO_CHANGE;
		AbilityItem.AbilityPreviewState state;
		// Each slot is colored by comparing boosts under the current and the new buffs, and `b[i]`
		// receives the boosted new value. The states are OR-ed, so a mix of UP (1) and DOWN (2)
		// gives BOTH (3).
		for ( int i = 0; i < 7; i++ )
		{
			c[i] = CheckBoostPreviewDiff( types[i], _up_color, _down_color, d[i], _tsd.SecondlyEffect, _buffs_now, _buffs_new, mod_gem, gem_color, move_type, out b[i], out state, _check_lose);
			Return_State |= state;
		}

		// Trainer-preview mode makes the core print the boosted values in `b` instead of
		// recomputing them.
		string parsed = Form != null ? ReplaceTokens( input, _tsd, l_d, true, LevelGrowth, c, b, true, showUpgrade, bu ) : null;
		Nest_Count--;
        // Only the outermost call sets `_state` to the combined result. Nested calls leave their
        // `_state` at NO_CHANGE and have already OR-ed their own results into `Return_State`.
        if (Nest_Count <= 0)
        {
            _state = Return_State;
        }
        return parsed;
	}

	public string ReplaceTokensR15(string input, IEnumerable<BuffData> _buffs, bool showUpgrade = false)
	{
		// Uses the same slot layout as the preview overload but a single buff set, with no
		// comparison and no nesting state.
		int v = 0;
		int[] d = new int[7];
		string[] c = new string[7];
		float[] b = new float[7];
		float[] bu = new float[7];
		
		v = 0;
		d[v++] = Damage;
		d[v++] = GetTriggerVal1( Form.triggerScriptData );
		d[v++] = GetTriggerVal2( Form.triggerScriptData );
		d[v++] = GetTriggerVal3( Form.triggerScriptData );
		d[v++] = GetTriggerVal4( Form.triggerScriptData );
		d[v++] = GetTriggerVal5( Form.triggerScriptData );
		d[v++] = GetTriggerVal6( Form.triggerScriptData );
		
		v = 0;
		bu[v++] = NextLevelDamage;
		bu[v++] = GetTriggerVal1( Form.triggerScriptData, true, NextLevelGrowth );
		bu[v++] = GetTriggerVal2( Form.triggerScriptData, true, NextLevelGrowth );
		bu[v++] = GetTriggerVal3( Form.triggerScriptData, true, NextLevelGrowth );
		bu[v++] = GetTriggerVal4( Form.triggerScriptData, true, NextLevelGrowth );
		bu[v++] = GetTriggerVal5( Form.triggerScriptData, true, NextLevelGrowth );
		bu[v++] = GetTriggerVal6( Form.triggerScriptData, true, NextLevelGrowth );
		
		
		GemModifier mod_gem = GemModifier.None;
		GemType gem_type = GemType.None;
		GemType gem_color = Form.CType;
		AbilityType move_type = Type;
		// Defaults to false when there is no record or script.
		bool _is_secondly = Form != null ? (Form.triggerScriptData != null ? Form.triggerScriptData.SecondlyEffect : false) : false;
		
		// Here the gem type from the script goes into `gem_type`, while `gem_color` keeps the
		// record's `CType`. Both are passed to the boost controller.
		BuffData.BuffEffectType[] types = Form.triggerScriptData.GetBoostTypeArray( 7, out gem_type, out mod_gem );
		
		for ( int i = 0; i < 7; i++ )
		{
			// Every slot is white, so no value stands out.
			c[i] = "#FFFFFFFF";
			Singleton<BoostController>.Instance.GetBoostEffectR15( types[i], _buffs, d[i], _is_secondly, gem_type, mod_gem, gem_color, move_type, out b[i] );
			// The next-level value is read before the call, and the `out` argument then replaces
			// it in place with its boosted form.
			Singleton<BoostController>.Instance.GetBoostEffectR15( types[i], _buffs, bu[i], _is_secondly, gem_type, mod_gem, gem_color, move_type, out bu[i] );
		}
		
		// Passes the unboosted `Damage`, but outside battle the trainer-preview branch prints the
		// boosted `b[0]` instead.
		return Form != null ? ReplaceTokens( input, Form.triggerScriptData, Damage, true, LevelGrowth, c, b, true, showUpgrade, bu ) : null;
	}
	
	/// <summary>
	/// Implicit values NO_CHANGE 0, UP 1, DOWN 2 and BOTH 3. This lets `|=` combine UP and DOWN
	/// into BOTH.
	/// </summary>
	public enum AbilityPreviewState
	{
		NO_CHANGE,
		UP,
		DOWN,
		BOTH
	}
	
	/// <summary>
	/// Returns `_color` only when the value at `_g_next` is greater than at `_g_now`. An equal or
	/// lower value gives null, meaning no wrapping.
	/// </summary>
	private string CheckPreviewDiff( string _color, MinMaxVal _minmax, float _g_now, float _g_next )
	{
		int _val_now = _minmax.Min + (int)((_minmax.Max - _minmax.Min) * _g_now);
		int _val_next = _minmax.Min + (int)((_minmax.Max - _minmax.Min) * _g_next);
		
		if ( _val_next > _val_now )
			return _color;
		
		return null;
	}
	
	/// <summary>
	/// Runs the same base value through the boost preview twice, once under the current buffs and
	/// once under the new ones. `_new_value` receives the second result.
	/// </summary>
	private string CheckBoostPreviewDiff( BuffData.BuffEffectType _type, string _up_color, string _down_color, int _value, bool _secondly, IEnumerable<BuffData> _buffs_now, IEnumerable<BuffData> _buffs_new, GemModifier _mod_gem, GemType _gem_color, AbilityType _move_type, out float _new_value, out AbilityPreviewState _state, bool _check_lose = false )
	{
		_state = AbilityPreviewState.NO_CHANGE;
		
		float _old_value = 0.0f;
		float _its_a_trap = 0.0f;
		
		Singleton<BoostController>.Instance.GetBoostPreviewEffectR15( _type, _buffs_now, _value, _secondly, _gem_color, _mod_gem, Form.CType, _move_type, out _old_value, out _its_a_trap);
		Singleton<BoostController>.Instance.GetBoostPreviewEffectR15( _type, _buffs_new, _value, _secondly, _gem_color, _mod_gem, Form.CType, _move_type, out _new_value, out _its_a_trap);
		
		// For equal values with `_check_lose` set, the value still counts as UP when the
		// controller reports an active lose-boost under the new buffs.
		if ( _new_value == _old_value )
		{
			if ( _check_lose == true && Singleton<BoostController>.Instance.IsBoostPreviewActiveLose( _buffs_new, _secondly, _gem_color, _mod_gem, Form.CType, _move_type ) == true )
			{
				_state = AbilityPreviewState.UP;
				return _up_color;
			}
			
			// Equal values otherwise get white and NO_CHANGE.
			return "#FFFFFFFF";
		}
		
		if ( _new_value > _old_value )
		{
			_state = AbilityPreviewState.UP;
			return _up_color;
		}
		
		// Only a lower new value reaches this point.
		_state = AbilityPreviewState.DOWN;
		return _down_color;
	}

	/// <summary>
	/// Per-instance state shared between the buff-preview `ReplaceTokens` and its nested calls. It
	/// is rewritten on each preview call.
	/// </summary>
	private int Nest_Count = 0;
    private AbilityItem.AbilityPreviewState Return_State;
	private IEnumerable<BuffData> Buffs_Now;
	private IEnumerable<BuffData> Buffs_New;
	private string Up_Color;
	private string Down_Color;

	// Converts the passed parameter to its string representation.
	//
	// @param[in] value
	//   The object to convert to a string
	//
	// @param[in] negate
	//   Whether we should take the object value as its negative form (i.e. -50)

	
	private string ConvertToString( object value, bool negate = false)
	{
		// Formatting and negation are delegated to `GemModifierData`.
		return GemModifierData.ConvertToString(value, negate);
	}
	
	/// <summary>
	/// Damage from an arbitrary script at the current level. The preview overload uses it when a
	/// nested script replaces the form's own.
	/// </summary>
	public int CalcDamage( TriggerScriptData tsd )
	{
		return tsd.Damage.Min + (int)((tsd.Damage.Max - tsd.Damage.Min) * LevelGrowth);
	}

	/// <summary>
	/// Same as `CalcDamage` at `NextLevelGrowth`.
	/// </summary>
	public int CalcDamageUpgrade( TriggerScriptData tsd )
	{
		return tsd.Damage.Min + (int)((tsd.Damage.Max - tsd.Damage.Min) * NextLevelGrowth);
	}

	/// <summary>
	/// The core substitution, applied in a fixed order: color wrapping, damage, val tags, min/max
	/// tags, negated tags, script-param tags, sum tags, battle phase, cooldown. When `_preview` or
	/// `_trainer_preview` is set, `_colors` must hold 7 entries. Trainer mode also needs
	/// `_trainer_preview_values`, and `_showUpgrade` with trainer mode also needs
	/// `_upgraded_preview_values`.
	/// </summary>
	public string ReplaceTokens(string input, TriggerScriptData tsd, int damage = 0, bool _preview = false, float _preview_growth = 0.0f, string[] _colors = null, float[] _trainer_preview_values = null, bool _trainer_preview = false, bool _showUpgrade = false, float[] _upgraded_preview_values = null )
	{
		// The input is treated as a localization key first, and the lookup result is what gets
		// parsed.
		string processed = LORNETIALocalization.Get(input);
		
		// Wrapping has to happen before the values are substituted. It wraps the tag itself, so
		// the number that later replaces the tag lands inside the color markup.
		if ( _preview ||  _trainer_preview)
		{
			string tab = string.Empty;
			string end = "</color>";
			
			for ( int i = 0; i < 7; i++ )
			{
				tab = string.Format( "<color={0}>", _colors[i]);
				
				if ( i == 0 )
				{
					// Slot 0 wraps `<damage>`. Slots 1 to 6 wrap `<val1>` to `<val6>`.
					if ( _colors[i] != null )
						processed = processed.Replace( "<damage>", tab + "<damage>" + end );
					continue;
				}
				
				if ( _colors[i] != null )
				{
					// Example: i = 3 builds "<val3>". With color "#00FF00FF" it becomes
					// "<color=#00FF00FF><val3></color>".
					string foot = string.Format( "<val{0}>", i );
					processed = processed.Replace( foot, tab + foot + end );
				}
			}
		}
		
		int v = 0;

		// Keeps the damage actually shown so that the `Sum` tag's "Damage" adds the same number.
		float _calc_damage = damage;
		// The battle scene takes priority over both preview modes: damage then goes through
		// `ApplyMoveDamage` for the popup's player.
		if (LORNETIASingleton<SceneFlowManager>.Instance.GetCurrentScene() == SceneFlowManager.Scene.Battle)
		{
			int _dmg = Singleton<BoostController>.Instance.ApplyMoveDamage(  Singleton<BattleHudController>.Instance.AbilityPopupShowingPlayer, damage, Form.CType, Type, tsd.SecondlyEffect);

			processed = processed.Replace( "<damage>", _dmg.ToString() );
			_calc_damage = _dmg;
		}
		else if (!_trainer_preview)
		{
			processed = processed.Replace( "<damage>", damage.ToString() );
			_calc_damage = damage;
		}
		else
		{
			// Trainer mode shows the rounded boosted value from slot 0.
			_calc_damage = Mathf.RoundToInt( _trainer_preview_values[0] );
			// The upgrade note must go in while `<damage>` is still present, because it is
			// inserted right after the tag. The plain replace then fills both the tag and the
			// note.
			if ( _showUpgrade == true )
				processed = upgradedVal(processed, "<damage>", Mathf.RoundToInt( _calc_damage ), Mathf.RoundToInt( _upgraded_preview_values[0] ) );

			processed = processed.Replace( "<damage>", _calc_damage.ToString());
		}
		
		// Replace <val_N> parameters
		if ( !_trainer_preview )
		{
			// With `_preview` false these use `LevelGrowth`. With it true they use
			// `_preview_growth`, which the level preview sets to `g_n`.
			int val1 = GetTriggerVal1(tsd, _preview, _preview_growth);
			int val2 = GetTriggerVal2(tsd, _preview, _preview_growth);
			int val3 = GetTriggerVal3(tsd, _preview, _preview_growth);
			int val4 = GetTriggerVal4(tsd, _preview, _preview_growth);
			int val5 = GetTriggerVal5(tsd, _preview, _preview_growth);
			int val6 = GetTriggerVal6(tsd, _preview, _preview_growth);
			// Same ordering rule as for damage: annotate first, then replace the tags.
			if (_showUpgrade == true) {
				int ug_val1 = GetTriggerVal1(tsd, true, NextLevelGrowth);
				int ug_val2 = GetTriggerVal2(tsd, true, NextLevelGrowth);
				int ug_val3 = GetTriggerVal3(tsd, true, NextLevelGrowth);
				int ug_val4 = GetTriggerVal4(tsd, true, NextLevelGrowth);
				int ug_val5 = GetTriggerVal5(tsd, true, NextLevelGrowth);
				int ug_val6 = GetTriggerVal6(tsd, true, NextLevelGrowth);
				processed = upgradedVal(processed, "<val1>", val1, ug_val1 );
				processed = upgradedVal(processed, "<val2>", val2, ug_val2 );
				processed = upgradedVal(processed, "<val3>", val3, ug_val3 );
				processed = upgradedVal(processed, "<val4>", val4, ug_val4 );
				processed = upgradedVal(processed, "<val5>", val5, ug_val5 );
				processed = upgradedVal(processed, "<val6>", val6, ug_val6 ); 
			}
			processed = processed.Replace( "<val1>", val1.ToString() );			
			processed = processed.Replace( "<val2>", val2.ToString() );
			processed = processed.Replace( "<val3>", val3.ToString() );
			processed = processed.Replace( "<val4>", val4.ToString() );
			processed = processed.Replace( "<val5>", val5.ToString() );
			processed = processed.Replace( "<val6>", val6.ToString() );
		}
		else
		{
			// Trainer mode takes slots 1 to 6 from the boosted arrays and rounds them to the
			// nearest integer.
			v = 1; // skip index 0 for damage
			
			int val1 = Mathf.RoundToInt( _trainer_preview_values[v++] );
			int val2 = Mathf.RoundToInt( _trainer_preview_values[v++] );
			int val3 = Mathf.RoundToInt( _trainer_preview_values[v++] );
			int val4 = Mathf.RoundToInt( _trainer_preview_values[v++] );
			int val5 = Mathf.RoundToInt( _trainer_preview_values[v++] );
			int val6 = Mathf.RoundToInt( _trainer_preview_values[v++] );
			
			if ( _showUpgrade == true )
			{
				v = 1; // skip index 0 for damage
				int ug_val1 = Mathf.RoundToInt( _upgraded_preview_values[v++] );
				int ug_val2 = Mathf.RoundToInt( _upgraded_preview_values[v++] );
				int ug_val3 = Mathf.RoundToInt( _upgraded_preview_values[v++] );
				int ug_val4 = Mathf.RoundToInt( _upgraded_preview_values[v++] );
				int ug_val5 = Mathf.RoundToInt( _upgraded_preview_values[v++] );
				int ug_val6 = Mathf.RoundToInt( _upgraded_preview_values[v++] );
				processed = upgradedVal(processed, "<val1>", val1, ug_val1 );
				processed = upgradedVal(processed, "<val2>", val2, ug_val2 );
				processed = upgradedVal(processed, "<val3>", val3, ug_val3 );
				processed = upgradedVal(processed, "<val4>", val4, ug_val4 );
				processed = upgradedVal(processed, "<val5>", val5, ug_val5 );
				processed = upgradedVal(processed, "<val6>", val6, ug_val6 ); 
			}
			processed = processed.Replace( "<val1>", val1.ToString() );
			processed = processed.Replace( "<val2>", val2.ToString() );
			processed = processed.Replace( "<val3>", val3.ToString() );
			processed = processed.Replace( "<val4>", val4.ToString() );
			processed = processed.Replace( "<val5>", val5.ToString() );
			processed = processed.Replace( "<val6>", val6.ToString() );
		}
		
		// Replace '<TriggerMinVal1>' parameter
		processed = processed.Replace("<TriggerMinVal1>", ConvertToString(tsd.TriggerVal1.MinVal));

		// Replace '<TriggerMaxVal1>' parameter
		processed = processed.Replace("<TriggerMaxVal1>", ConvertToString(tsd.TriggerVal1.MaxVal));

		// Replace '<TriggerMinVal2>' parameter
		processed = processed.Replace("<TriggerMinVal2>", ConvertToString(tsd.TriggerVal2.MinVal));

		// Replace '<TriggerMaxVal2>' parameter
		processed = processed.Replace("<TriggerMaxVal2>", ConvertToString(tsd.TriggerVal2.MaxVal));

		// Replace '<TriggerMinVal3>' parameter
		processed = processed.Replace("<TriggerMinVal3>", ConvertToString(tsd.TriggerVal3.MinVal));

		// Replace '<TriggerMaxVal3>' parameter
		processed = processed.Replace("<TriggerMaxVal3>", ConvertToString(tsd.TriggerVal3.MaxVal));

		// Replace '<TriggerMinVal4>' parameter
		processed = processed.Replace("<TriggerMinVal4>", ConvertToString(tsd.TriggerVal4.MinVal));

		// Replace '<TriggerMaxVal4>' parameter
		processed = processed.Replace("<TriggerMaxVal4>", ConvertToString(tsd.TriggerVal4.MaxVal));

		// Replace '<TriggerMinVal5>' parameter
		processed = processed.Replace("<TriggerMinVal5>", ConvertToString(tsd.TriggerVal5.MinVal));

		// Replace '<TriggerMaxVal5>' parameter
		processed = processed.Replace("<TriggerMaxVal5>", ConvertToString(tsd.TriggerVal5.MaxVal));

		// Replace '<TriggerMinVal6>' parameter
		processed = processed.Replace("<TriggerMinVal6>", ConvertToString(tsd.TriggerVal6.MinVal));

		// Replace '<TriggerMaxVal6>' parameter
		processed = processed.Replace("<TriggerMaxVal6>", ConvertToString(tsd.TriggerVal6.MaxVal));
		
		// Replace `<-val_N>` and `<-TriggerMaxVal_N>` parameters
		
		// Replace '<-val1>' parameter
		processed = processed.Replace("<-val1>", (-GetTriggerVal1(tsd, _preview, _preview_growth)).ToString());

		// Replace '<-val2>' parameter
		processed = processed.Replace("<-val2>", (-GetTriggerVal2(tsd, _preview, _preview_growth)).ToString());

		// Replace '<-val3>' parameter
		processed = processed.Replace("<-val3>", (-GetTriggerVal3(tsd, _preview, _preview_growth)).ToString());

		// Replace '<-val4>' parameter
		processed = processed.Replace("<-val4>", (-GetTriggerVal4(tsd, _preview, _preview_growth)).ToString());

		// Replace '<-val5>' parameter
		processed = processed.Replace("<-val5>", (-GetTriggerVal5(tsd, _preview, _preview_growth)).ToString());

		// Replace '<-val6>' parameter
		processed = processed.Replace("<-val6>", (-GetTriggerVal6(tsd, _preview, _preview_growth)).ToString());
		
		// Replace '<-TriggerMinVal1>' parameter
		processed = processed.Replace("<-TriggerMinVal1>", ConvertToString(tsd.TriggerVal1.MinVal, true));

		// Replace '<-TriggerMaxVal1>' parameter
		processed = processed.Replace("<-TriggerMaxVal1>", ConvertToString(tsd.TriggerVal1.MaxVal, true));

		// Replace '<-TriggerMinVal2>' parameter
		processed = processed.Replace("<-TriggerMinVal2>", ConvertToString(tsd.TriggerVal2.MinVal, true));

		// Replace '<-TriggerMaxVal2>' parameter
		processed = processed.Replace("<-TriggerMaxVal2>", ConvertToString(tsd.TriggerVal2.MaxVal, true));

		// Replace '<-TriggerMinVal3>' parameter
		processed = processed.Replace("<-TriggerMinVal3>", ConvertToString(tsd.TriggerVal3.MinVal, true));

		// Replace '<-TriggerMaxVal3>' parameter
		processed = processed.Replace("<-TriggerMaxVal3>", ConvertToString(tsd.TriggerVal3.MaxVal, true));

		// Replace '<-TriggerMinVal4>' parameter
		processed = processed.Replace("<-TriggerMinVal4>", ConvertToString(tsd.TriggerVal4.MinVal, true));

		// Replace '<-TriggerMaxVal4>' parameter
		processed = processed.Replace("<-TriggerMaxVal4>", ConvertToString(tsd.TriggerVal4.MaxVal, true));

		// Replace '<-TriggerMinVal5>' parameter
		processed = processed.Replace("<-TriggerMinVal5>", ConvertToString(tsd.TriggerVal5.MinVal, true));

		// Replace '<-TriggerMaxVal5>' parameter
		processed = processed.Replace("<-TriggerMaxVal5>", ConvertToString(tsd.TriggerVal5.MaxVal, true));

		// Replace '<-TriggerMinVal6>' parameter
		processed = processed.Replace("<-TriggerMinVal6>", ConvertToString(tsd.TriggerVal6.MinVal, true));

		// Replace '<-TriggerMaxVal6>' parameter
		processed = processed.Replace("<-TriggerMaxVal6>", ConvertToString(tsd.TriggerVal6.MaxVal, true));

		// Syntax is `<GetTriggerScriptParam(a, b)>`. Argument a picks a min or max value of `tsd`,
		// which serves as the name of another trigger script. Argument b picks what to insert from
		// that script.
		const string GETSCRIPTPARAMSTART = "<GetTriggerScriptParam(";
		const string GETSCRIPTPARAMEND = ")>";
		int startIndex;
		while ((startIndex = processed.IndexOf(GETSCRIPTPARAMSTART)) >= 0)
		{
			// The end marker is searched from the start of the string. When the first ")>" in the
			// text comes before the tag, or there is none, the loop stops and leaves the remaining
			// tags as written.
			int endIndex = processed.IndexOf(GETSCRIPTPARAMEND);
			if (endIndex >= 0 && startIndex < endIndex)
			{
				// Example: `<GetTriggerScriptParam( TriggerMinVal2 , val1 )>` yields "
				// TriggerMinVal2 , val1 ", which is split on commas and trimmed.
				string paramstring = processed.Substring(startIndex + GETSCRIPTPARAMSTART.Length, endIndex - startIndex - GETSCRIPTPARAMSTART.Length);
				string[] subParams = paramstring.Split(',');
				string replacestring = string.Empty;
				if (subParams.Length < 2)
					replacestring = "[GetTriggerScriptParam error - too few parameters (requires 2)]";
				else if (subParams.Length > 2)
					replacestring = "[GetTriggerScriptParam error - too many parameters (requires 2)]";
				else
				{
					subParams[0] = subParams[0].Trim();
					subParams[1] = subParams[1].Trim();
					
					string scriptname = string.Empty;
					// Invalid names produce an error text in place of the tag, which makes bad
					// templates show up in the UI.
					if (validParam1Names.IndexOf(subParams[0]) == -1)
						replacestring = "[GetTriggerScriptParam error - invalid parameter 1: " + subParams[0] + "]";
					else if (validParam2Names.IndexOf(subParams[1]) == -1)
						replacestring = "[GetTriggerScriptParam error - invalid parameter 2: " + subParams[1] + "]";
					else
					{
						// The chosen value is converted with the same formatter as the min/max
						// tags, and the resulting string is the script name.
						switch (subParams[0])
						{
							case "TriggerMinVal1": scriptname = ConvertToString(tsd.TriggerVal1.MinVal); break;
							case "TriggerMaxVal1": scriptname = ConvertToString(tsd.TriggerVal1.MaxVal); break;
							case "TriggerMinVal2": scriptname = ConvertToString(tsd.TriggerVal2.MinVal); break;
							case "TriggerMaxVal2": scriptname = ConvertToString(tsd.TriggerVal2.MaxVal); break;
							case "TriggerMinVal3": scriptname = ConvertToString(tsd.TriggerVal3.MinVal); break;
							case "TriggerMaxVal3": scriptname = ConvertToString(tsd.TriggerVal3.MaxVal); break;
							case "TriggerMinVal4": scriptname = ConvertToString(tsd.TriggerVal4.MinVal); break;
							case "TriggerMaxVal4": scriptname = ConvertToString(tsd.TriggerVal4.MaxVal); break;
							case "TriggerMinVal5": scriptname = ConvertToString(tsd.TriggerVal5.MinVal); break;
							case "TriggerMaxVal5": scriptname = ConvertToString(tsd.TriggerVal5.MaxVal); break;
							case "TriggerMinVal6": scriptname = ConvertToString(tsd.TriggerVal6.MinVal); break;
							case "TriggerMaxVal6": scriptname = ConvertToString(tsd.TriggerVal6.MaxVal); break;
							default: scriptname = string.Empty; break;
						}
					}

					// Lookup is by that name in the context of this ability. When nothing is found
					// the replacement keeps its earlier value, either empty or an error message.
					TriggerScriptData triggerscript = TriggerScriptLookup.GetTriggerScript(scriptname, this);
					if (triggerscript != null)
					{
						switch (subParams[1])
						{
							// Recurses into the buff-preview overload using the fields saved by
							// the outer call. The nested description is parsed with the looked-up
							// script as its override, and its state joins `Return_State`.
							case "Description": AbilityItem.AbilityPreviewState _state = AbilityItem.AbilityPreviewState.NO_CHANGE;
								replacestring = ReplaceTokens( triggerscript.Description, Buffs_Now, Buffs_New, Up_Color, Down_Color, out _state, triggerscript, false, _showUpgrade );
								Return_State |= _state;
								break;
							case "TriggerMinVal1": replacestring = ConvertToString(triggerscript.TriggerVal1.MinVal); break;
							case "TriggerMaxVal1": replacestring = ConvertToString(triggerscript.TriggerVal1.MaxVal); break;
							case "TriggerMinVal2": replacestring = ConvertToString(triggerscript.TriggerVal2.MinVal); break;
							case "TriggerMaxVal2": replacestring = ConvertToString(triggerscript.TriggerVal2.MaxVal); break;
							case "TriggerMinVal3": replacestring = ConvertToString(triggerscript.TriggerVal3.MinVal); break;
							case "TriggerMaxVal3": replacestring = ConvertToString(triggerscript.TriggerVal3.MaxVal); break;
							case "TriggerMinVal4": replacestring = ConvertToString(triggerscript.TriggerVal4.MinVal); break;
							case "TriggerMaxVal4": replacestring = ConvertToString(triggerscript.TriggerVal4.MaxVal); break;
							case "TriggerMinVal5": replacestring = ConvertToString(triggerscript.TriggerVal5.MinVal); break;
							case "TriggerMaxVal5": replacestring = ConvertToString(triggerscript.TriggerVal5.MaxVal); break;
							case "TriggerMinVal6": replacestring = ConvertToString(triggerscript.TriggerVal6.MinVal); break;
							case "TriggerMaxVal6": replacestring = ConvertToString(triggerscript.TriggerVal6.MaxVal) ; break;
							// These val cases always use `LevelGrowth`, ignoring any preview
							// growth and battle boosts.
							case "val1": replacestring = (triggerscript.TriggerVal1.Min + (int)((triggerscript.TriggerVal1.Max - triggerscript.TriggerVal1.Min) * LevelGrowth)).ToString(); break;
							case "val2": replacestring = (triggerscript.TriggerVal2.Min + (int)((triggerscript.TriggerVal2.Max - triggerscript.TriggerVal2.Min) * LevelGrowth)).ToString(); break;
							case "val3": replacestring = (triggerscript.TriggerVal3.Min + (int)((triggerscript.TriggerVal3.Max - triggerscript.TriggerVal3.Min) * LevelGrowth)).ToString(); break;
							case "val4": replacestring = (triggerscript.TriggerVal4.Min + (int)((triggerscript.TriggerVal4.Max - triggerscript.TriggerVal4.Min) * LevelGrowth)).ToString(); break;
							case "val5": replacestring = (triggerscript.TriggerVal5.Min + (int)((triggerscript.TriggerVal5.Max - triggerscript.TriggerVal5.Min) * LevelGrowth)).ToString(); break;
							case "val6": replacestring = (triggerscript.TriggerVal6.Min + (int)((triggerscript.TriggerVal6.Max - triggerscript.TriggerVal6.Min) * LevelGrowth)).ToString(); break;
							default: replacestring = string.Empty; break;
						}
					}
				}

				// Replace the tag with the script data
				processed = processed.Remove(startIndex, GETSCRIPTPARAMSTART.Length + paramstring.Length + GETSCRIPTPARAMEND.Length);
				// The removed length equals the whole tag, so each pass removes one tag and the
				// loop moves on.
				processed = processed.Insert(startIndex, replacestring);
			}
			else
				break;
		}
		// Syntax is `<Sum(a, b, ...)>` with at least two arguments. The end marker is found the
		// same way as for script-param tags.
		const string SUMPARAMSTART = "<Sum(";
		const string SUMPARAMEND = ")>";
		while ((startIndex = processed.IndexOf(SUMPARAMSTART)) >= 0)
		{
			int endIndex = processed.IndexOf(SUMPARAMEND);
			if (endIndex >= 0 && startIndex < endIndex)
			{
				string paramstring = processed.Substring(startIndex + SUMPARAMSTART.Length, endIndex - startIndex - SUMPARAMSTART.Length);
				string[] subParams = paramstring.Split(',');
				string output = string.Empty;
				if (subParams.Length < 2)
					output = "[Sum error - too few parameters (requires at least 2)]";
				else
				{
					int sum = 0;
					// Example: `<Sum(Damage, 10, val1)>` with shown damage 144 and val1 22 gives
					// 176.
					foreach (string curparam in subParams)
					{
						string valueparam = curparam.Trim();
						int intparam = 0;
						try
						{
							// A listed name is resolved from `tsd`. Any other text is parsed as an
							// integer.
							if (validSumParamNames.IndexOf(valueparam) > -1)
							{
								switch (valueparam)
								{
									case "Damage": intparam = (int)_calc_damage; break;
									case "TriggerMinVal1": intparam = (int)tsd.TriggerVal1.MinVal; break;
									case "TriggerMaxVal1": intparam = (int)tsd.TriggerVal1.MaxVal; break;
									case "TriggerMinVal2": intparam = (int)tsd.TriggerVal2.MinVal; break;
									case "TriggerMaxVal2": intparam = (int)tsd.TriggerVal2.MaxVal; break;
									case "TriggerMinVal3": intparam = (int)tsd.TriggerVal3.MinVal; break;
									case "TriggerMaxVal3": intparam = (int)tsd.TriggerVal3.MaxVal; break;
									case "TriggerMinVal4": intparam = (int)tsd.TriggerVal4.MinVal; break;
									case "TriggerMaxVal4": intparam = (int)tsd.TriggerVal4.MaxVal; break;
									case "TriggerMinVal5": intparam = (int)tsd.TriggerVal5.MinVal; break;
									case "TriggerMaxVal5": intparam = (int)tsd.TriggerVal5.MaxVal; break;
									case "TriggerMinVal6": intparam = (int)tsd.TriggerVal6.MinVal; break;
									case "TriggerMaxVal6": intparam = (int)tsd.TriggerVal6.MaxVal; break;
									case "val1": intparam = tsd.TriggerVal1.Min + (int)((tsd.TriggerVal1.Max - tsd.TriggerVal1.Min) * LevelGrowth); break;
									case "val2": intparam = tsd.TriggerVal2.Min + (int)((tsd.TriggerVal2.Max - tsd.TriggerVal2.Min) * LevelGrowth); break;
									case "val3": intparam = tsd.TriggerVal3.Min + (int)((tsd.TriggerVal3.Max - tsd.TriggerVal3.Min) * LevelGrowth); break;
									case "val4": intparam = tsd.TriggerVal4.Min + (int)((tsd.TriggerVal4.Max - tsd.TriggerVal4.Min) * LevelGrowth); break;
									case "val5": intparam = tsd.TriggerVal5.Min + (int)((tsd.TriggerVal5.Max - tsd.TriggerVal5.Min) * LevelGrowth); break;
									case "val6": intparam = tsd.TriggerVal6.Min + (int)((tsd.TriggerVal6.Max - tsd.TriggerVal6.Min) * LevelGrowth); break;
									default: continue;
								}
							}
							else
								intparam = int.Parse(valueparam);
						}
						catch
						{
							// Text that fails to parse adds 0 instead of aborting.
							intparam = 0;
						}
						
						sum += intparam;
					}
					
					// A single-argument tag gets an error text instead of a number.
					output = sum.ToString();
				}
				
				// Replace the tag with the sum
				processed = processed.Remove(startIndex, SUMPARAMSTART.Length + paramstring.Length + SUMPARAMEND.Length);
				processed = processed.Insert(startIndex, output);
			}
			else
				break;
		}

		// The localization key is built from the phase's enum name in upper case, as
		// "!!PASSIVE_BP_DESC_" followed by that name. For non-passive abilities the tag is left as
		// is.
		if(processed.Contains("<battlephase>") == true && isPassive == true && Form is PassiveAbilityData)
		{
			AbilityBattlePhase phase = (Form as PassiveAbilityData).BattlePhase;
			string path = Enum.GetName(typeof(AbilityBattlePhase), phase);
			string token = "!!PASSIVE_BP_DESC_" + path.ToUpper();
			processed = processed.Replace("<battlephase>", LORNETIALocalization.Get(token));
		}

		// `CoolDown` needs a non-null `Form`, so this final step fails without one.
		processed = processed.Replace(MACRO_COOLDOWN, CoolDown.ToString());
		
		return processed;
	}

	/// <summary>
	/// The tags that `GetUnparsedDescription` checks before adding its battle-phase prefix and
	/// cooldown text.
	/// </summary>
	private const string MACRO_BATTLEPHASE = "<battlephase>";

	private const string MACRO_COOLDOWN = "<cooldown>";

	#endregion

    /// <summary>
    /// Adds a next-level note right after the tag, leaving the tag itself for the caller to
    /// replace. Example: val 30 and upgrade 35 give "&lt;val1&gt; &lt;nobr&gt;(… 35
    /// …)&lt;/nobr&gt;", and the tag then becomes 30. Nothing is added unless the upgrade is
    /// strictly greater.
    /// </summary>
    private string upgradedVal(string output, string val, int origVal, int upgradeVal)
    {
        if (upgradeVal > origVal)
        {
            // Rich-text markup: an "Upgrade" sprite, then the new value in green, kept on one line
            // by `<nobr>`.
            return output.Replace(val, val+" <nobr>(<sprite=\"Upgrade\" index=0><color=#00FF00FF> " + upgradeVal.ToString() + "</color>)</nobr>");
        }
        return output;
    }
}
