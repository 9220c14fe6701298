/*
 * Loads one gem type's display text, UI texture paths, spawn weight, value, block colour and
 * multiplied chance from a data dictionary. The NormalWeight getter works its result out on each
 * read: the stored base weight plus badge script bonuses from every player, a manager-wide
 * percentage bonus and a flat ladder bonus for black gems, clamped at zero. Populate should run
 * first, since the bonuses depend on BlockColor.
 */
using System;
using System.Collections.Generic;
using UnityEngine;
using MisaFen;

public class GemData : LoadableData
{
	public const string TEXTUREPATH_LADDER = "Gems/Gem_Frame_Ladder";

    public string DisplayName { get; private set; }
    public string Description { get; private set; }
    public string TexturePath_Blank { get; private set; }
    public string TexturePath_Icon { get; private set; }
    public string TexturePath_Hardcore { get; private set; }
    public string TexturePath_FXMask { get; private set; }

	private int _NormalWeight;
	public int NormalWeight
	{
		// Example: a base of 100 with badge bonuses of 10 and a 20 percent bonus gives 100 + 10 +
		// 20 = 130. A base of 5 with a -20 bonus clamps to 0. The int cast drops any fraction.
		get { return (int)Mathf.Max( 0f, this._NormalWeight  + CalculateWeightBonus() ); }
		set { this._NormalWeight = value; }
	}

    public float NormalValue { get; private set; }
    public GemType BlockColor { get; private set; }
    public float MultipliedChance { get; private set; }

    public override void Populate(Dictionary<string, object> dict)
    {
        this.ID = TFUtils.LoadString(dict, "GemID", string.Empty);
        this.DisplayName = TFUtils.LoadLocalizedString(dict, "DisplayName", string.Empty);
        this.Description = TFUtils.LoadLocalizedString(dict, "Description", string.Empty);
        // A missing key still yields the bare prefix "UI/".
        this.TexturePath_Blank = "UI/" + TFUtils.LoadString(dict, "Texture", string.Empty);
        this.TexturePath_Icon = "UI/" + TFUtils.LoadString(dict, "Texture_Icon", string.Empty);
        this.TexturePath_Hardcore = "UI/" + TFUtils.LoadString(dict, "Texture_Hardcore", string.Empty);
        this.TexturePath_FXMask = "UI/" + TFUtils.LoadString(dict, "Texture_FXMask", string.Empty);
        this.NormalWeight = TFUtils.LoadInt(dict, "NormalWeight", 0);
        this.NormalValue = TFUtils.LoadFloat(dict, "NormalValue", 0.0f);
        string blockColorStr = TFUtils.LoadString(dict, "BlockColor", "None");
        // Enum.Parse throws unless the string names a GemType member, so the "None" default relies
        // on GemType having that member.
        this.BlockColor = (GemType) Enum.Parse(typeof(GemType), blockColorStr);
        this.MultipliedChance = TFUtils.LoadFloat(dict, "MultipliedChance", 0.0f);
    }

	/// <summary>
	/// Calculate bonus weight for current gem
	/// iterate through players and their badge sets
	/// check if badge item provides gem weight change EffectValue by CallScriptFunction
	/// </summary>
	/// <returns>The weight bonus.</returns>
	private float CalculateWeightBonus()
	{
		float result = 0f;
		foreach (PlayerState playerState in Singleton<WPGame>.Instance.Players)
		{
			foreach (BadgeItem badgeItem in playerState.BadgeSet)
			{
				if (badgeItem == null || badgeItem.Form == null)
				{
					continue;
				}

				for (int effectIndex = 0; effectIndex < badgeItem.Form.Effects.Length; effectIndex++)
				{
					BadgeData.EffectInfo effect = badgeItem.Form.Effects[effectIndex]; 

					if (effect.ScriptType == BadgeItem.ScriptType.GemWeight)
					{
						Dictionary<string, object> parameters = new Dictionary<string, object>();
						parameters["GemType"] = BlockColor;
						object weightIncrease = badgeItem.CallScriptFunction(effectIndex, parameters);
						if (weightIncrease != null)
						{
							// This is an unboxing cast, so the script must return a boxed float;
							// another numeric type would throw InvalidCastException.
							float weight = (float)weightIncrease;
							result += weight;
						}						
					}
				}
			}
		}

		// The percentage scales only the raw base weight, not the badge bonuses summed above.
		float percentTotal = DataManager<GemDataManager, GemData>.Instance.GetWeightBonusPercentage(this.BlockColor);
		if (percentTotal != 0f)
		{
			result += (this._NormalWeight * percentTotal * 0.01f);
		}

		// Black gems get a flat extra 200 weight while the ladder UI is in use.
		if (Singleton<WPGame>.Instance != null && Singleton<WPGame>.Instance.IsUsingLadderUI() && BlockColor == GemType.Black)
		{
			result += 200f;
		}

		return result;
	}

	public string GetNormalIconTexturePath()
	{
		return this.TexturePath_Icon;
	}
}
