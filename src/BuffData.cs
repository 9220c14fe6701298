/*
 * Turns boost, link-bonus and trainer table rows into buff records, and can also fill one from
 * explicit values through SetRPSBuffData. Each constructor reads the row's first value as a
 * number. It then tries the second value as a gem, gem-modifier or ability name, and failing
 * those, as a number. RegisterBuffData then derives the effect, buff or debuff type and percent or
 * absolute scale from the buff name, so it must run before percent scaling and before
 * ReplaceDescription fills the text placeholders. At play time IsActive decides whether a buff
 * applies to a given gem or move, and MergeBuffEffect stacks values. TrainerData loads trainer
 * rows and files each one in TrainerDataManager.TrainerBuffs under its SSGroup key.
 */
using System.Collections.Generic;
using UnityEngine;
using System;
using System.Globalization;
using MisaFen;

/// <summary>
/// One buff with its effect kind, its targets (gem, gem modifier or move) and up to two numeric
/// values, plus the description text already filled in for the player and for the AI side.
/// </summary>
public class BuffData
{
	public enum BuffType
	{
		Buff,
		Debuff
	}

	public enum BuffEffectType
	{
		None, 
		GemDamage,
		Generate,
		GemColorChange_Random,
		GemDestroy,
		Health,
		Charge,
		StartCharge,
		Droprate,
		StartDroprate,
		MoveEffectImprove,
		GemEffectImprove,
		MoveHealImprove,
		MoveStealImprove,
		MoveBleedImprove,
		MoveStealGemImprove,
		MoveSubmissionDamage,
		MoveSubmissionTurn,
		PinBarModifier,
		MoveCostReduce,
		TagCounterReduce,
		ChanceToRegainHealth,
		DangerPinBarModifier,
		SkipTurn,
		StopPinBar,
		GenerateArea,
		GenerateLine,
		GemDestroyArea,
		GemDestroyLine,
		MoveModGemEffectImprove,
		GemDamageAndMoveEffectImprove,
		/// <summary>
		/// An alias with the same underlying value as None, so either spelling parses to the same
		/// member.
		/// </summary>
		NONE = None,
	}

	public enum BuffParamType
	{
		Percent,
		Absolute,
	}

	public enum BuffSource
	{
		None,
		Boost,
		Link,
		RPS,
		Trainer,
		Gear
	}

    /// <summary>
    /// Lookup from buff name to a case number, shared by every instance and built on the first
    /// RegisterBuffData call that gets a non-null name. The _Perc and _Abs spellings of a buff
    /// share one case, because ParamType alone carries that difference.
    /// </summary>
    static private Dictionary<string, int> buff_type = null;

	public string BuffID;
	public string Desc = string.Empty;
	public string DescAI = string.Empty;
	public BuffType Type;
	public BuffParamType ParamType;
	public BuffEffectType Effect;
	public TrainerData.TrainerType TrainerType;
	public BuffSource Source;
	public GemModifier ModGemType = GemModifier.None;
	public GemType Gem = GemType.None;
    public AbilityType Move = AbilityType.None;
	public string IconName;
	public Sprite spIcon;

	/// <summary>
	/// For percent buffs the boost constructor stores Value as a fraction, so 25 in the table
	/// becomes 0.25. Value2 holds either a plain number or 0 when the second parameter named an
	/// enum member.
	/// </summary>
	public float Value = 0;
	public float Value2 = 0;

    public int MinTalent = 0;

	/// <summary>
	/// IsActive returns false whenever the caller's secondly flag differs from this one.
	/// RegisterBuffData resets it to false.
	/// </summary>
	public bool SecondlyBuff;
	public int TrainerRarity;

	public BuffData(BoostItem _boost)
	{
		TrainerType = TrainerData.TrainerType.Both;
		if (_boost != null)
		{
			Source = BuffSource.Boost;
			// Only a boost ID found in the boost table fills the buff. Otherwise the object keeps
			// only TrainerType Both and Source Boost.
			BoostData data = DataManager<BoostDataManager, BoostData>.Instance.GetData(_boost.ID);
			if (data != null)
			{
				// This overload uses the current culture. If parsing fails, Value is left at 0.
				float.TryParse(data.BoostResultValue1, out Value);
				string val2 = data.BoostResultValue2;
				// The second parameter is tried in a fixed order: gem type, then gem modifier,
				// then ability, and only then as a number. A name that exists in more than one
				// enum therefore always lands on the earliest one.
				if (Enum.IsDefined(typeof(GemType), val2)) Gem = (GemType)Enum.Parse(typeof(GemType), val2.ToString());
				else if (Enum.IsDefined(typeof(GemModifier), val2)) ModGemType = (GemModifier)Enum.Parse(typeof(GemModifier), val2.ToString());
                else if (Enum.IsDefined(typeof(AbilityType), val2)) Move = (AbilityType)Enum.Parse(typeof(AbilityType), val2);
				else float.TryParse(val2, out Value2);
				IconName = data.LogoTexture;

				// A non-empty logo on the boost group's era or stable row replaces the boost's own
				// icon name.
				EraAndStableData eraData = DataManager<EraAndStableDataManager, EraAndStableData>.Instance.GetData(_boost.boostGroup);
				if (eraData != null && !string.IsNullOrEmpty(eraData.LogoTexture))
				{
					IconName = eraData.LogoTexture;
				}
				// Value is already parsed at this point, so the cases that negate Value act on the
				// table number.
				RegisterBuffData(data.Buff);

				// Scaling comes after RegisterBuffData because ParamType is only known once the
				// buff name has been read. For example, Gem_Dmg_Perc with 25 gives 0.25, which
				// ReplaceDescription shows as 25 again.
				if (ParamType == BuffParamType.Percent)
				{
					Value = Value * 0.01f;
				}
				TrainerBuffDescData descData = DataManager<TrainerBuffDescDataManager, TrainerBuffDescData>.Instance.GetData(data.Buff);
				if (descData != null)
				{
					Desc = descData.desc;
					DescAI = descData.descAI;
				}
				// Runs after Gem, ModGemType and Value are final, because the placeholders are
				// filled from those fields.
				ReplaceDescription(ref Desc);
				ReplaceDescription(ref DescAI);
			}
		}
	}

	public BuffData(LinkBonusItem _link)
	{
		TrainerType = TrainerData.TrainerType.Both;
		if (_link != null)
		{
			Source = BuffSource.Link;
			EraAndStableData data = DataManager<EraAndStableDataManager, EraAndStableData>.Instance.GetData(_link.link_ID);
			if (data != null)
			{
				// Parses with the invariant culture and allows thousands separators, so "1,500"
				// reads as 1500 whatever the device locale is.
				float.TryParse(data.LinkResultValue1, NumberStyles.Float | NumberStyles.AllowThousands, CultureInfo.InvariantCulture, out Value);
				string val2 = data.LinkResultValue2;
				if (Enum.IsDefined(typeof(GemType), val2)) Gem = (GemType)Enum.Parse(typeof(GemType), val2);
				else if (Enum.IsDefined(typeof(GemModifier), val2)) ModGemType = (GemModifier)Enum.Parse(typeof(GemModifier), val2);
                else if (Enum.IsDefined(typeof(AbilityType), val2)) Move = (AbilityType)Enum.Parse(typeof(AbilityType), val2);
				else 
                {
					// An empty second parameter leaves Value2 at 0.
					if (!String.IsNullOrEmpty(val2.ToString()))
					{
	                	float.TryParse(val2, out Value2);
					}
                }
				IconName = data.LogoTexture;
				// Without a buff name, RegisterBuffData is skipped and the descriptions stay
				// empty.
				if (data.Buff != null)
				{
					RegisterBuffData(data.Buff);

					TrainerBuffDescData descData = DataManager<TrainerBuffDescDataManager, TrainerBuffDescData>.Instance.GetData(data.Buff);
					if (descData != null)
					{
						Desc = descData.desc;
						DescAI = descData.descAI;
					}
					ReplaceDescription(ref Desc);
					ReplaceDescription(ref DescAI);
				}
			}
		}
	}

	/// <summary>
	/// Value comes from param2 as a raw number and is not rescaled here. The portrait sprite is
	/// taken from the trainer's SSGroup row.
	/// </summary>
	public BuffData(TrainerData _trainer)
	{
        TrainerRarity = 1;
		if (_trainer != null)
		{
			Value = _trainer.param2;
			BuffID = _trainer.ID;
            MinTalent = _trainer.minTalentScore;
			TrainerType = _trainer.trainerType;
			Source = BuffSource.Trainer;

			// Same parse order as the other constructors, but applied to the trainer's first
			// parameter.
			string val1 = _trainer.param1;
			if (Enum.IsDefined(typeof(GemType), val1)) Gem = (GemType)Enum.Parse(typeof(GemType), val1);
			else if (Enum.IsDefined(typeof(GemModifier), val1)) ModGemType = (GemModifier)Enum.Parse(typeof(GemModifier), val1);
			else if (Enum.IsDefined(typeof(AbilityType), val1)) Move = (AbilityType)Enum.Parse(typeof(AbilityType), val1);
			else float.TryParse(val1, out Value2);

			SSGroupData SSGdata = DataManager<SSGroupDataManager, SSGroupData>.Instance.GetData(_trainer.SSGroup);
			if (SSGdata != null)
			{
				spIcon = SharedSpritesHolder.Instance.GetWrestlerPortrait(SSGdata.PortraitTexture);
			}
			
			// Value and Move are already set at this point, so cases that negate Value or replace
			// Move override the parsed row.
			RegisterBuffData(_trainer.BuffID);
			TrainerBuffDescData descData = DataManager<TrainerBuffDescDataManager, TrainerBuffDescData>.Instance.GetData(_trainer.BuffID);
			if (descData != null)
			{
				Desc = descData.desc;
				DescAI = descData.descAI;
			}
			ReplaceDescription(ref Desc);
			ReplaceDescription(ref DescAI);
		}
	}

	/// <summary>
	/// Leaves Effect at None and the other fields at their defaults, for callers that fill the buff
	/// themselves, as SetRPSBuffData and GetBuffDescription do.
	/// </summary>
	public BuffData()
	{
	    ModGemType = GemModifier.None;
		Gem = GemType.None;
		Value = 0;
	}

	/// <summary>
	/// Builds both description strings for an era or stable link without keeping a buff. Both
	/// outputs stay empty when the row, its buff name or the description row is missing.
	/// </summary>
	static public void GetBuffDescription(EraAndStableData _era, out string player_desc, out string enemy_desc)
	{
		player_desc = enemy_desc = string.Empty;
		if (_era == null || _era.Buff == null) return;

		// The temporary instance exists only to carry Gem, ModGemType, Value and ParamType into
		// ReplaceDescription.
		BuffData tmp_data = new BuffData();
		tmp_data.RegisterBuffData(_era.Buff);
		// Here RegisterBuffData has already run, so this parse sets the final Value after any case
		// that negates Value.
		float.TryParse(_era.LinkResultValue1, NumberStyles.Float | NumberStyles.AllowThousands, CultureInfo.InvariantCulture, out tmp_data.Value);
		string val2 = _era.LinkResultValue2;
		if (Enum.IsDefined(typeof(GemType), val2)) tmp_data.Gem = (GemType)Enum.Parse(typeof(GemType), val2);
		else if (Enum.IsDefined(typeof(GemModifier), val2)) tmp_data.ModGemType = (GemModifier)Enum.Parse(typeof(GemModifier), val2);
		else 
        {
			if (!String.IsNullOrEmpty(val2.ToString()))
			{
            	float.TryParse(val2, out tmp_data.Value2);
			}
        }

		TrainerBuffDescData descData = DataManager<TrainerBuffDescDataManager, TrainerBuffDescData>.Instance.GetData(_era.Buff);
		if (descData != null)
		{
			player_desc = descData.desc;
			enemy_desc = descData.descAI;
			tmp_data.ReplaceDescription(ref player_desc);
			tmp_data.ReplaceDescription(ref enemy_desc);
		}
	}

	/// <summary>
	/// Fills the &lt;gem_type&gt;, &lt;move_color&gt;, &lt;val1&gt; and &lt;val2&gt; placeholders.
	/// A percent buff's first value is shown times 100 and rounded, so 0.25 shows as 25. The second
	/// value is already a whole percent (IsActive reads 30 as 30%) and is shown as it is.
	/// </summary>
	public void ReplaceDescription(ref string _desc)
	{
		// A gem fills both <gem_type> and <move_color>. The modifier block below can only fill
		// <gem_type> when no gem has already replaced it.
		if (Gem != GemType.None)
		{
			GemData gemdata = DataManager<GemDataManager, GemData>.Instance.GetDataByGemType(Gem);
			if (gemdata != null)
			{
				string gemname = gemdata.DisplayName;
				// The Rainbow gem is shown with the localized all-gems text instead of its own
				// display name.
				if (Gem == GemType.Rainbow)
				{
					gemname = LORNETIALocalization.Get("!!GEM_ALL");
				}
				_desc = _desc.Replace("<gem_type>", gemname);
				_desc = _desc.Replace("<move_color>", gemname);
			}
		}
		if (ModGemType != GemModifier.None)
		{
			GemModifierData gemmodifierdata = DataManager<GemModifierDataManager, GemModifierData>.Instance.GetData(ModGemType.ToString());
			if (gemmodifierdata != null)
			{
				_desc = _desc.Replace("<gem_type>", LORNETIALocalization.Get(gemmodifierdata.DisplayName));
			}
		}
		// Only the first value is rescaled. For example, an absolute Value of 3 shows as 3, and a
		// percent Value of 0.4 shows as 40.
		float val1 = Value;
		if (ParamType == BuffParamType.Percent) val1 *= 100;
		float val2 = Value2;

		_desc = _desc.Replace("<val1>", Mathf.RoundToInt(val1).ToString());
		_desc = _desc.Replace("<val2>", Mathf.RoundToInt(val2).ToString());
	}

	/// <summary>
	/// _percent is expected as a fraction because ParamType is forced to Percent, so 0.1 is shown
	/// as 10. The buff targets the Rainbow gem with a GemDamage effect and clears any portrait
	/// sprite.
	/// </summary>
	public void SetRPSBuffData(float _percent, string _desc, string _descAI, string iconName)
	{
		ModGemType = GemModifier.None;
		Gem = GemType.Rainbow;
		Value = _percent;
		Source = BuffData.BuffSource.RPS;
		Type = BuffData.BuffType.Buff;
		ParamType = BuffData.BuffParamType.Percent;
		TrainerType = TrainerData.TrainerType.Both;
		Effect = BuffData.BuffEffectType.GemDamage;
		Desc = _desc;
		DescAI = _descAI;
		IconName = iconName;
		spIcon = null;

		ReplaceDescription(ref Desc);
		ReplaceDescription(ref DescAI);
	}

	/// <summary>
	/// Decides whether this buff applies to one event. The event is described by the matched gem
	/// and modifier, the move's colour and ability type, and whether it is a secondly ability. Gem
	/// and ability are treated as bit flags, so any shared bit counts as a match.
	/// </summary>
	public bool IsActive(GemType _gem, GemModifier _gem_mod, GemType _move_color, AbilityType _move_type, bool _secondly_ability)
	{
		bool is_active = false;
		// A mismatch in the secondly flag ends the check before the effect is looked at.
		if (_secondly_ability != SecondlyBuff) return is_active;

		bool is_gem_color_relevant = false;
		bool is_move_relevant = false;
		switch (Effect)
		{
			// The combined effect matches on the gem side first, for a shared gem bit or an equal
			// modifier. Only when that fails does it fall back to the move test. In that test, a
			// None gem or None ability means any colour or any move.
			case BuffData.BuffEffectType.GemDamageAndMoveEffectImprove:
             if (Gem == GemType.Rainbow)
             {
                 return true;
             }
             // A Rainbow buff has already returned true above, so this test only handles specific
             // gems.
             is_active = ((Gem & _gem) > 0);
             if (ModGemType != GemModifier.None)
             {
                 is_active |= (ModGemType == _gem_mod);
             }
             if (!is_active)
             {
                 is_gem_color_relevant = Gem == GemType.None || ((Gem & _move_color) > 0);
                 is_move_relevant = this.Move == AbilityType.None || ((this.Move & _move_type) > 0);
                 is_active = is_gem_color_relevant && is_move_relevant;
             }
             break;
			case BuffData.BuffEffectType.GemDamage:
			case BuffData.BuffEffectType.Generate:
			case BuffData.BuffEffectType.GemDestroy:
			case BuffData.BuffEffectType.GenerateArea:
			case BuffData.BuffEffectType.GenerateLine:
			case BuffData.BuffEffectType.GemDestroyArea:
			case BuffData.BuffEffectType.GemDestroyLine:
			 // Board effects match by gem bits, or by an exact modifier when one is set. With Gem
			 // None and no modifier they never match.
			 is_active = ((Gem & _gem) > 0);
			 if (ModGemType != GemModifier.None)
			 {
				 is_active |= (ModGemType == _gem_mod);
			 }
             break;
			// Only the modifier is compared. The gem field does not matter for these effects.
			case BuffData.BuffEffectType.GemEffectImprove:
			case BuffData.BuffEffectType.MoveStealGemImprove:
			 if (ModGemType != GemModifier.None)
			 {
				 is_active |= (ModGemType == _gem_mod);
			 }
			 break;
			// These effects match only by gem bits, so with Gem None they never apply.
			case BuffData.BuffEffectType.Charge:
			case BuffData.BuffEffectType.StartCharge:
			case BuffData.BuffEffectType.Droprate:
			case BuffData.BuffEffectType.StartDroprate:
            case BuffData.BuffEffectType.MoveCostReduce:
			 is_active = ((Gem & _gem) > 0);
			 break;
			case BuffData.BuffEffectType.ChanceToRegainHealth:
			 // The integer range excludes its upper bound, so this draws 0 to 10000 and divides to
			 // 0.00 through 100.00 in steps of 0.01. Value2 acts as a percent chance: with 30,
			 // draws below 30.00 pass, which is 3000 of the 10001 outcomes.
			 float percentage = UnityEngine.Random.Range (0, 100*100 + 1) / 100f;
			 return (percentage < Value2);
			// A None gem or None move on the buff acts as a wildcard. Both sides must pass, so a
			// Finisher buff with Gem None applies to a finisher of any colour.
			case BuffData.BuffEffectType.MoveEffectImprove:
			case BuffData.BuffEffectType.MoveSubmissionDamage:
			case BuffData.BuffEffectType.MoveSubmissionTurn:
			 is_gem_color_relevant = Gem == GemType.None || ((Gem & _move_color) > 0);
			 is_move_relevant = this.Move == AbilityType.None || ((this.Move & _move_type) > 0);
			 is_active = is_gem_color_relevant && is_move_relevant;
			 break;
			// These effects apply to every event once the secondly flag matches.
			case BuffData.BuffEffectType.GemColorChange_Random:
			case BuffData.BuffEffectType.Health:
			case BuffData.BuffEffectType.MoveHealImprove:
			case BuffData.BuffEffectType.MoveStealImprove:
			case BuffData.BuffEffectType.MoveBleedImprove:
			case BuffData.BuffEffectType.PinBarModifier:
			case BuffData.BuffEffectType.TagCounterReduce:
			 return true;
		}
		// Effects not named in the switch reach this point still false.
		return is_active;
	}

	/// <summary>
	/// Sets Type, ParamType, SecondlyBuff and, for known names, Effect. Some cases also set Gem,
	/// Move or ModGemType. Other fields are left as they were, and a name missing from the map
	/// leaves Effect unchanged.
	/// </summary>
	public void RegisterBuffData(string _buff)
	{
		Type = BuffData.BuffType.Buff;
		// Any name containing _Perc is percent-scaled. Null and all other names are absolute until
		// a case overrides this.
		if (_buff == null || !_buff.Contains("_Perc"))
		{
			ParamType = BuffData.BuffParamType.Absolute;
		}
		else
		{
			ParamType = BuffData.BuffParamType.Percent;
		}

		// Every buff registered here starts as a non-secondly buff.
		SecondlyBuff = false;
		
		if (_buff != null)
		{
            if (buff_type == null)
            {
                buff_type = new Dictionary<string, int>() {
    			    {"Gem_Dmg_Perc",0},
    			    {"Gem_Dmg_Abs",0},
    			    {"Gem_All_Dmg_Perc",1},
    			    {"Gem_All_Dmg_Abs",1},
    			    {"Gem_Def_Perc",2},
    			    {"Gem_Def_Abs",2},
    			    {"Gem_All_Def_Perc",3},
    			    {"Gem_All_Def_Abs",3},
    			    {"ModGem_Dmg_Perc",4},
    			    {"ModGem_Dmg_Abs",4},

    			    {"Health_Perc",5},
    			    {"Health_Abs",5},
    			    {"Health_Opponent_Red_Abs",6},
    			    {"Health_Opponent_Red_Perc",6},
    			    {"Health_Regen_Perc",7},
    			    {"Health_Regen_Abs",7},
    			    
    			    {"Move_Dmg_Perc",8},
    			    {"Move_Dmg_Abs",8},
    			    {"Move_Def_Perc",9},
    			    {"Move_Def_Abs",9},
    			    {"Move_Bonus_Dmg_Fshr_Perc",10},
    			    {"Move_Bonus_Dmg_Fshr_Abs",10},
    			    {"Move_Bonus_Def_Fshr_Perc",11},
    			    {"Move_Bonus_Def_Fshr_Abs",11},

    			    {"Move_Charge_Abs",12},
    			    {"Move_StartCharge_Abs",13},

    			    {"Move_Generate_Perc",14},
    			    {"Move_Generate_Abs",14},
    			    {"Move_Generate_Line_Perc",15},
    			    {"Move_Generate_Line_Abs",15},
    			    {"Move_Generate_Area_Perc",16},
    			    {"Move_Generate_Area_Abs",16},

    			    {"Move_Destroy_Line_Perc",17},
    			    {"Move_Destroy_Line_Abs",17},
    			    {"Move_Destroy_Area_Perc",18},
    			    {"Move_Destroy_Area_Abs",18},
    			    
    			    {"Move_Change_Perc",19},
    			    {"Move_Change_Abs",19},
    			    {"Move_Change_Random_Perc",20},
    			    {"Move_Change_Random_Abs",20},

    			    {"Move_Destroy_Perc",21},
    			    {"Move_Destroy_Abs",21},
    			    {"Move_Destroy_Rnd_Perc",22},
    			    {"Move_Destroy_Rnd_Abs",22},

    			    {"Move_Heal_Perc",23},
    			    {"Move_Heal_Abs",23},

    			    {"Move_Steal_Perc",24},
    			    {"Move_Steal_Abs",24},
    			    {"Move_Steal_Def_Perc",25},
    			    {"Move_Steal_Def_Abs",25},

    			    {"Move_Bleed_Perc",26},
    			    {"Move_Bleed_Abs",26},

    			    {"Move_Submission_Dmg_Abs",27},
    			    {"Move_Submission_Dmg_Perc",27},
    			    {"Move_Submission_Def_Perc",28},
    			    {"Move_Submission_Def_Abs",28},
    			    {"Move_Submission_Turn_Abs",29},
    			    {"Move_Submission_Turn_Perc",29},

    			    {"ModGem_Effect_Block_Perc",30},
    			    {"ModGem_Effect_Block_Abs",30},
    			    {"ModGem_Effect_Heal_Perc",31},
    			    {"ModGem_Effect_Heal_Abs",31},
    			    {"ModGem_Effect_Multi_Perc",32},
    			    {"ModGem_Effect_Multi_Abs",32},
    			    {"ModGem_Effect_Strike_Perc",33},
    			    {"ModGem_Effect_Strike_Abs",33},

    			    {"PinBar_Dmg_Abs",34},
    			    {"PinBar_Def_Abs",35},

    			    {"Gem_Drop_Rate",36},

    			    {"TagCounter_Abs",37},
    			    {"Move_Cost_Red_Abs",38},

    			    {"Gem_Board_Setup",39},
    			    {"Move_Steal_Gem_Perc",40},
    			    {"Move_Steal_Gem_Abs",40},

    			    {"GemAndMove_Dmg_Perc",42},
    			    {"GemAndMove_Dmg_Abs",42},
    			    {"GemAndMove_All_Dmg_Perc",43},
    			    {"GemAndMove_All_Dmg_Abs",43},
    			    {"GemAndMove_Def_Perc",44},
    			    {"GemAndMove_Def_Abs",44},
    			    {"GemAndMove_All_Def_Perc",45},
    			    {"GemAndMove_All_Def_Abs",45},
    			};
            }

            // Stays -1, which matches no case, when the name is unknown.
            int _type = -1;
            
            if (buff_type.TryGetValue(_buff, out _type))
            {
                switch (_type)
                {
					case 0:
					{
						Effect = BuffData.BuffEffectType.GemDamage;
					}break;
					case 1:
					{
						Effect = BuffData.BuffEffectType.GemDamage;
						Gem = GemType.Rainbow;
					}break;
					case 2:
					{
						Effect = BuffData.BuffEffectType.GemDamage;
						Type = BuffData.BuffType.Debuff;
					}break;
					case 3:
					{
						Effect = BuffData.BuffEffectType.GemDamage;
						Gem = GemType.Rainbow;
						Type = BuffData.BuffType.Debuff;
					}break;
					case 4:
					{
						Effect = BuffData.BuffEffectType.GemDamage;
					}break;
					case 5:
					{
						Effect = BuffData.BuffEffectType.Health;
					}break;
					case 6:
					{
						Effect = BuffData.BuffEffectType.Health;
						Type = BuffData.BuffType.Debuff;
					}break;
					case 7:
					{
						Effect = BuffData.BuffEffectType.ChanceToRegainHealth;
					}break;
					case 8:
					{
						Effect = BuffData.BuffEffectType.MoveEffectImprove;
					}break;
					case 9:
					{
						Effect = BuffData.BuffEffectType.MoveEffectImprove;
						Type = BuffData.BuffType.Debuff;
					}break;
					case 10:
					{
						Effect = BuffData.BuffEffectType.MoveEffectImprove;
						Move = AbilityType.Finisher;
					}break;
					case 11:
					{
						Effect = BuffData.BuffEffectType.MoveEffectImprove;
						Type = BuffData.BuffType.Debuff;
						Move = AbilityType.Finisher;
					}break;
					case 12:
					{
						Effect = BuffData.BuffEffectType.Charge;
					}break;
					case 13:
					{
						Effect = BuffData.BuffEffectType.StartCharge;
					}break;
					case 14:
					{
						Effect = BuffData.BuffEffectType.Generate;
					}break;
					case 15:
					{
						Effect = BuffData.BuffEffectType.GenerateLine;
					}break;
					case 16:
					{
						Effect = BuffData.BuffEffectType.GenerateArea;
					}break;
					case 17:
					{
						Effect = BuffData.BuffEffectType.GemDestroyLine;
					}break;
					case 18:
					{
						Effect = BuffData.BuffEffectType.GemDestroyArea;
					}break;
					case 19:
					{
						Effect = BuffData.BuffEffectType.Generate;
					}break;
					case 20:
					{
						Effect = BuffData.BuffEffectType.GemColorChange_Random;
					}break;
					case 21:
					{
						Effect = BuffData.BuffEffectType.GemDestroy;
					}break;
					case 22:
					{
						Effect = BuffData.BuffEffectType.GemDestroy;
					}break;
					case 23:
					{
						Effect = BuffData.BuffEffectType.MoveHealImprove;
					}break;
					case 24:
					{
						Effect = BuffData.BuffEffectType.MoveStealImprove;
					}break;
					case 25:
					{
						Effect = BuffData.BuffEffectType.MoveStealImprove;
						Type = BuffData.BuffType.Debuff;
					}break;
					case 26:
					{
						Effect = BuffData.BuffEffectType.MoveBleedImprove;
					}break;
					case 27:
					{
						Effect = BuffData.BuffEffectType.MoveSubmissionDamage;
					}break;
					case 28:
					{
						Effect = BuffData.BuffEffectType.MoveSubmissionDamage;
						Type = BuffData.BuffType.Debuff;
					}break;
					case 29:
					{
						Effect = BuffData.BuffEffectType.MoveSubmissionTurn;
					}break;
					case 30:
					{
						Effect = BuffData.BuffEffectType.GemEffectImprove;
						ModGemType = GemModifier.Block;
					}break;
					case 31:
					{
						Effect = BuffData.BuffEffectType.GemEffectImprove;
						ModGemType = GemModifier.Heal;
					}break;
					case 32:
					{
						Effect = BuffData.BuffEffectType.GemEffectImprove;
						ModGemType = GemModifier.Multiplier;
					}break;
					case 33:
					{
						Effect = BuffData.BuffEffectType.GemEffectImprove;
						ModGemType = GemModifier.Strike;
					}break;
					case 34:
					{
						Effect = BuffData.BuffEffectType.PinBarModifier;
					}break;
					case 35:
					{
						Effect = BuffData.BuffEffectType.PinBarModifier;
						Type = BuffData.BuffType.Debuff;
					}break;
					// Gem_Drop_Rate lacks _Perc in its name, so percent scaling is forced here.
					case 36:
					{
						Effect = BuffData.BuffEffectType.Droprate;
						ParamType = BuffData.BuffParamType.Percent;
					}break;
					// Stored as a negative so that adding it reduces the counter. For example, a
					// Value of 2 becomes -2. This only affects a Value that was set before the
					// call.
					case 37:
					{
						Effect = BuffData.BuffEffectType.TagCounterReduce;
						Value *= -1;
					}break;
					case 38:
					{
						Effect = BuffData.BuffEffectType.MoveCostReduce;
						Value *= -1;
					}break;
					// Like case 36, this name has no _Perc, so percent scaling is set explicitly.
					case 39:
					{
						Effect = BuffData.BuffEffectType.StartDroprate;
						ParamType = BuffData.BuffParamType.Percent;
					}break;
					case 40:
					{
						Effect = BuffData.BuffEffectType.MoveStealGemImprove;
					}break;
					case 42:
					{
						Effect = BuffData.BuffEffectType.GemDamageAndMoveEffectImprove;
					}break;
					case 43:
					{
						Effect = BuffData.BuffEffectType.GemDamageAndMoveEffectImprove;
						Gem = GemType.Rainbow;
					}break;
					case 44:
					{
						Effect = BuffData.BuffEffectType.GemDamageAndMoveEffectImprove;
						Type = BuffData.BuffType.Debuff;
					}break;
					case 45:
					{
						Effect = BuffData.BuffEffectType.GemDamageAndMoveEffectImprove;
						Gem = GemType.Rainbow;
						Type = BuffData.BuffType.Debuff;
					}break;
                }
            }
        }
	}

	/// <summary>
	/// Stacks another buff by adding both values. The caller must pair buffs with the same effect
	/// and targets, because only the numbers change here.
	/// </summary>
	public void MergeBuffEffect(BuffData _data)
	{
		Value += _data.Value;
		Value2 += _data.Value2;
	}
}

/// <summary>
/// One row of the trainer table, loaded from short column keys.
/// </summary>
public class TrainerData : LoadableData
{
	public enum TrainerState
	{
		Current,
		Available,
		Set,
		InTrain,
		Loot,
		NoEffect,
		SetInAnotherSlot,
		NoBuff,
        NotAvailable,
	}

	/// <summary>
	/// Both equals User | AI numerically (1 | 2 = 3).
	/// </summary>
	public enum TrainerType
	{
		User = 1,
		AI = 2,
		Both = 3,
	}

	public TrainerData()
	{}

	/// <summary>
	/// Group key shared by a trainer's rows. The BuffData trainer constructor looks up the portrait
	/// through it, and Populate files each row under it.
	/// </summary>
	public string SSGroup { get; private set; }
	public int minTalentScore { get; private set; }
	public int maxTalentScore { get; private set; }
	public TrainerType trainerType { get; private set; }
	public string BuffID { get; private set; }
	public string buffDesc { get; private set; }
	public string param1 { get; private set; }
	/// <summary>
	/// Becomes the buff's Value in BuffData(TrainerData). param1 becomes its target enum or Value2.
	/// </summary>
	public float param2 { get; private set; }

	public override void Populate(Dictionary<string, object> dict)
	{
		ID = TFUtils.LoadString(dict, "ID", string.Empty);
		SSGroup = TFUtils.LoadString(dict, "a", string.Empty);
		minTalentScore = TFUtils.LoadInt(dict, "b", 0);
		// A missing column means no upper talent limit.
		maxTalentScore = TFUtils.LoadInt(dict, "c", System.Int32.MaxValue);
		// The column must hold one of User, AI or Both, because Enum.Parse throws on any other
		// name. A missing column defaults to Both.
		trainerType = (TrainerType)System.Enum.Parse(typeof(TrainerType), TFUtils.LoadString(dict, "d", "Both"));
		BuffID = TFUtils.LoadString(dict, "e", string.Empty);
		// Reads the buff description row only to cache its localized text in buffDesc.
		TrainerBuffDescData descData = GetData<TrainerBuffDescDataManager, TrainerBuffDescData>(BuffID, false);
		buffDesc = descData == null ? string.Empty : LORNETIALocalization.Get(descData.desc);
		param1 = TFUtils.LoadString(dict, "f", string.Empty);
		param2 = TFUtils.LoadFloat(dict, "g", 0.0f);
		CurrencyData currency;
		int amount;
		// The parsed currency and amount are kept only in these locals.
		ParseContractBreakCost(TFUtils.LoadString(dict, "h", string.Empty), out currency, out amount);

		// register trainers
		List<TrainerData> train_list = null;
		// Each row adds itself to the shared list for its portrait group (cleared when the table
		// unloads).
		if (TrainerDataManager.TrainerBuffs.ContainsKey(SSGroup))
		{
			train_list = TrainerDataManager.TrainerBuffs[SSGroup];
			train_list.Add(this);
		}
		else
		{
			train_list = new List<TrainerData>();
			train_list.Add(this);
			TrainerDataManager.TrainerBuffs.Add(SSGroup, train_list);
		}
	}

	/// <summary>
	/// Reads a "currency:amount" pair, for example "X:50". Text that does not split into exactly
	/// two parts gives a null currency, an amount of -1 and false.
	/// </summary>
	private bool ParseContractBreakCost(string costText, out CurrencyData currency, out int amount)
	{
		// An empty cost text splits into one part, so it takes the failure branch.
		string[] parts = costText.Split(new char[] { ':' });
		if (parts.Length != 2)
		{
			currency = null;
			amount = -1;
			return false;
		}
		currency = GetData<CurrencyDataManager, CurrencyData>(parts[0], false);
		// A non-numeric amount becomes 0, and the method still returns true. The currency may be
		// null if its ID is not in the currency table.
		int.TryParse(parts[1], out amount);
		return true;
	}
}
