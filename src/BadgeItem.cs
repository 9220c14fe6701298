/*
 * Wraps one badge's BadgeData with a level and a unique id, derives level-scaled values from it
 * and runs its effects. Every level-scaled number interpolates between a min and a max from the
 * data by LevelGrowth, so level 1 gives the min and MaxLevel gives the max. CallScriptFunction
 * finds the effect's BadgeEffectScript method by name and passes it a parameter dictionary. Ids
 * come from a static counter that Deserialize raises past each loaded id, so saved badges should
 * be loaded before AssignUniqueId is called.
 */
using System.Collections.Generic;
using MisaFen;
using JsonFx.Json;
using System;
using System.Reflection;

public class BadgeItem
{
	public enum ScriptType
	{

		None = 0,
		WrestlerStat,
		GemWeight,
		Energy,

    }

	BadgeData _Form;
    /// <summary>
    /// Shared by all badges: the highest id handed out or loaded so far.
    /// </summary>
    static int mMaxUniqueId=0;
    int _UniqueId=0;

    public BadgeItem(BadgeData Data)
    {
        _Form = Data;

        BadgeLevel = 1;

    }

    public BadgeItem(string BadgeID)
    {
        _Form = DataManager<BadgeDataManager, BadgeData>.Instance.GetData(BadgeID, true);

        BadgeLevel = 1;
    }

    public BadgeItem(Dictionary<string, object> dict)
    {
        Deserialize(dict);
    }

    public BadgeData Form
    {
        get { return _Form; }
    }

    public int UniqueId
    {
        get { return _UniqueId; }
    }

    public void AssignUniqueId()
    {
        mMaxUniqueId++;
        _UniqueId = mMaxUniqueId;
    }

    public int BadgeLevel { get; set; }

    float LevelPct
    {
        get
        {
            // Fraction of the way from level 1 to MaxLevel, e.g. level 3 of 5 gives 2/4 = 0.5. A
            // MaxLevel of 1 or less counts as fully grown.
            return Form.MaxLevel > 1 ? (BadgeLevel - 1) / (float)(Form.MaxLevel - 1) : 1f;
        }
    }

    float ExpCurve
    {
        get
        {
            return Form.MaxLevel > 1 ? (float)(Math.Pow(2f, LevelPct) - 1) : 1f;
        }
    }

    float LevelGrowth
    {
        get
        {
            return ExpCurve + (LevelPct - ExpCurve);
        }
    }

    public int RequiredStatValue
    {
        get
        {
            // Truncated to int, e.g. min 10 and max 30 at growth 0.5 give 10 + 20 = 20.
            return Form.RequiredStatMin + (int)((Form.RequiredStatMax - Form.RequiredStatMin) * LevelGrowth);
        }
    }

    public int TalentScoreBadge
    {
        get
        {
            return Form.MinTalentScoreBadge + (int)((Form.MaxTalentScoreBadge - Form.MinTalentScoreBadge) * LevelGrowth);
        }
    }

    public float GetEffectValue(int effectIndex)
    {
        if (Form != null && effectIndex >= 0 && effectIndex < Form.Effects.Length)
        {
            // The interpolated part is cut to an int before it is added, so the result is whole
            // even though it is returned as a float. A bad index or a missing Form gives 0.
            return Form.Effects[effectIndex].EffectMin + (int)((Form.Effects[effectIndex].EffectMax - Form.Effects[effectIndex].EffectMin) * LevelGrowth);
        }

        return 0f;
    }

    public bool IsAtMaxLevel()
    {
        return BadgeLevel == Form.MaxLevel;
    }


    public bool CanHeWearThisBadge(WrestlerItem wrestler = null)
    {
    	if( wrestler == null )
    		wrestler = MisaFen.Singleton<PlayerInfoScript>.Instance.SaveData.ResourcesData.GetCurrentWrestler();
    	

    	GemType requiredStat = Form.RequiredStat;
        int wrestlerStat = wrestler.GetStatForGemType(requiredStat);

		// Strictly greater, so a stat equal to the requirement does not qualify.
		return wrestlerStat > RequiredStatValue;
    }

    public bool IsThisBadgeWearable( int shape )
    {		
    	return Form.SlotShape == shape;
    }


    public void SaveToDict(Dictionary<string, object> dict)
    {
        dict.Add("ID", Form.ID);
        dict.Add("UniqueID", _UniqueId);
        dict.Add("BadgeLevel", BadgeLevel);
    }

    void Deserialize(Dictionary<string, object> dict)
    {
        string badge_id = TFUtils.LoadString(dict, "ID", string.Empty);

        _Form = DataManager<BadgeDataManager, BadgeData>.Instance.GetData(badge_id, true);

        _UniqueId = TFUtils.LoadInt(dict, "UniqueID", 0);

        BadgeLevel = TFUtils.LoadInt(dict, "BadgeLevel", 1);

		// Keeps the shared counter at or above this loaded id, so AssignUniqueId does not hand it
		// out again.
		if( _UniqueId > mMaxUniqueId )
		{
			mMaxUniqueId = _UniqueId;
		}
	
	}


    public object CallScriptFunction(int effectIndex, Dictionary<string, object> extraParams = null)
    {
        object result = null;
        if (Form != null && effectIndex >= 0 && effectIndex < Form.Effects.Length)
        {

            MethodInfo bridgeFunction;
            // Looks up a public method of BadgeEffectScript named by the effect's EffectScript
            // string. An unknown name leaves result null.
            bridgeFunction = typeof(BadgeEffectScript).GetMethod(Form.Effects[effectIndex].EffectScript);


            if (bridgeFunction != null)
            {
                float val = GetEffectValue(effectIndex);
                int minVal = Form.Effects[effectIndex].EffectMin;
                int maxVal = Form.Effects[effectIndex].EffectMax;

                Dictionary<string, object> funcsParams = new Dictionary<string, object>();

                // Outside battle, a PlayerState with id -1 built from the current wrestler is
                // used, so percent effects still have base stats.
                funcsParams["CurrentPlayer"] = MisaFen.LORNETIASingleton<MisaFen.SceneFlowManager>.Instance.GetCurrentScene() == MisaFen.SceneFlowManager.Scene.Battle ? MisaFen.Singleton<WPGame>.Instance.CurrentPlayer : CreateDummyPlayer();
                // Enum.Parse throws if the EffectType string names no GemType.
                funcsParams["EffectType"] = (GemType)System.Enum.Parse(typeof(GemType), Form.Effects[effectIndex].EffectType);
                funcsParams["val"] = val;
                funcsParams["EffectMinVal"] = minVal;
                funcsParams["EffectMaxVal"] = maxVal;

                if (extraParams != null)
                {
                    // These are copied after the standard keys, so an extra parameter with the
                    // same name replaces the standard one.
                    foreach (string key in extraParams.Keys)
                    {
                        funcsParams[key] = extraParams[key];
                    }
                }

                result = bridgeFunction.Invoke(null, new object[] { funcsParams });
            }
        }

        return result;
    }

    PlayerState CreateDummyPlayer()
    {
        PlayerState playerState = PlayerState.Create(-1);
        playerState.Init(PlayerType.User, MisaFen.Singleton<PlayerInfoScript>.Instance.SaveData.ResourcesData.GetCurrentWrestler());

        return playerState;
    }
}
