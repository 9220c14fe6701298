using System;
using System.Collections;
using System.Collections.Generic;
using UnityEngine;
using MisaFen;

/// <summary>
/// A superstar move: its gem colour, costs and cooldown (min at level 1, max at MaxLevel), the
/// trigger script that carries out its effect, flags for the battle flow and the animation bundle
/// played with it.
/// </summary>
public class AbilityData : LoadableData
{
    public string Name { get; private set; }
    public GemType CType { get; private set; }
    public string MoveCardIconTexture { get; private set; }
    public int MaxLevel { get; private set; }

    /// <summary>
    /// Upgrade cost pattern (AbilityUpgradeCostDataManager.GetEntry).
    /// </summary>
    public string Pattern { get; private set; }

    public MinMaxVal Cost1 { get; private set; }
    public MinMaxVal Cooldown { get; private set; }
    public int MinTalentScoreAbility { get; private set; }
    public int MaxTalentScoreAbility { get; private set; }

    public TriggerScriptData triggerScriptData { get; private set; }

    /// <summary>
    /// Name of the script that carries out the move (the trigger script row's script).
    /// </summary>
    public string TriggerScript { get { return triggerScriptData == null ? string.Empty : triggerScriptData.TriggerScript; } }

    public bool Defensive { get; private set; }
    public bool AutomaticPin { get; private set; }
    public bool EndTurn { get; private set; }
    public bool ExtraTurn { get; private set; }
    public bool GenerateMP { get; private set; }
    public bool FreezePinMeter { get; private set; }
    public bool PlayAnimAfterScript { get; private set; }

    /// <summary>
    /// Animation name of the move; also the asset name of its ability bundle.
    /// </summary>
    public string AnimTrigger { get; private set; }

    public AssetBundle abilityAnimBundle;

    private bool loading;

    public override void Populate(Dictionary<string, object> dict)
    {
        ID = TFUtils.LoadString(dict, "AbilityID", string.Empty);
        Name = TFUtils.LoadLocalizedString(dict, "Name", string.Empty);
        string gem = TFUtils.LoadString(dict, "CType", "None");
        CType = Enum.IsDefined(typeof(GemType), gem) ? (GemType)Enum.Parse(typeof(GemType), gem) : GemType.None;
        MoveCardIconTexture = TFUtils.LoadString(dict, "MoveCardIconTexture", string.Empty);
        MaxLevel = TFUtils.LoadInt(dict, "MaxLevel", 1);
        Pattern = TFUtils.LoadString(dict, "Pattern", string.Empty);
        Cost1 = new MinMaxVal(TFUtils.LoadInt(dict, "Cost1Min", 0), TFUtils.LoadInt(dict, "Cost1Max", 0));
        Cooldown = new MinMaxVal(TFUtils.LoadInt(dict, "CooldownMin", 0), TFUtils.LoadInt(dict, "CooldownMax", 0));
        MinTalentScoreAbility = TFUtils.LoadInt(dict, "MinTalentScoreAbility", 0);
        MaxTalentScoreAbility = TFUtils.LoadInt(dict, "MaxTalentScoreAbility", 0);

        string triggerScriptId = TFUtils.LoadString(dict, "TriggerScriptID", string.Empty);
        triggerScriptData = string.IsNullOrEmpty(triggerScriptId) ? null : LookupTriggerScript(triggerScriptId);

        Defensive = TFUtils.LoadBool(dict, "Defensive", false);
        AutomaticPin = TFUtils.LoadBool(dict, "AutomaticPin", false);
        EndTurn = TFUtils.LoadBool(dict, "EndTurn", false);
        ExtraTurn = TFUtils.LoadBool(dict, "ExtraTurn", false);
        GenerateMP = TFUtils.LoadBool(dict, "GenerateMP", true);
        FreezePinMeter = TFUtils.LoadBool(dict, "FreezePinMeter", false);
        PlayAnimAfterScript = TFUtils.LoadBool(dict, "PlayAnimAfterScript", false);
        AnimTrigger = TFUtils.LoadString(dict, "AnimTrigger", string.Empty);
    }

    /// <summary>
    /// The trigger script table of this kind of ability (ability, passive or consumable).
    /// </summary>
    protected virtual TriggerScriptData LookupTriggerScript(string triggerScriptId)
    {
        return TriggerScriptLookup.GetTriggerScript(triggerScriptId, false, false);
    }

    /// <summary>
    /// A trigger value as written in the data: an int, a GemType, GemModifier, AffectedPlayer or
    /// GemSelectionType name, else the text itself; an empty cell gives 0.
    /// </summary>
    public static object ParseValData(string input)
    {
        bool isDamage;
        return ParseValData(input, out isDamage);
    }

    /// <summary>
    /// As ParseValData(string); a value written "Damage:N" is the int N and sets isDamage, so the
    /// value is boosted like damage in battle (AbilityItem.GetTriggerVal*).
    /// </summary>
    public static object ParseValData(string input, out bool isDamage)
    {
        isDamage = false;
        if (string.IsNullOrEmpty(input))
        {
            return 0;
        }
        input = input.Trim();
        const string damagePrefix = "Damage:";
        if (input.StartsWith(damagePrefix, StringComparison.Ordinal))
        {
            isDamage = true;
            input = input.Substring(damagePrefix.Length).Trim();
        }
        int number;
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

    public Color GetGemColor()
    {
        return Singleton<SharedSpritesHolder>.Instance.GetGemColor(CType);
    }

    /// <summary>
    /// Colour for texts in the move's gem colour (the gem colour at full opacity).
    /// </summary>
    public Color GetGemColorForText()
    {
        Color color = GetGemColor();
        color.a = 1f;
        return color;
    }

    /// <summary>
    /// GetGemColorForText as a rich-text colour, e.g. "#FF0000".
    /// </summary>
    public string GetStringGemColorForText()
    {
        Color color = GetGemColorForText();
        return string.Format("#{0:X2}{1:X2}{2:X2}", Mathf.RoundToInt(color.r * 255f), Mathf.RoundToInt(color.g * 255f), Mathf.RoundToInt(color.b * 255f));
    }

    public string GetAbilityAssetBundleName()
    {
        return WPAssetBundleDownloader.GetBundleNameByPackageType(ODBPackageType.ABILITY, AnimTrigger, false);
    }

    private class LoadAssetBundleCallbackParam
    {
        public AssetBundle assetBundle;
    }

    public Coroutine LoadAbilityAssetBundleAsync(Action<AssetBundle, object> callback = null, object param = null, bool retryOnError = true)
    {
        return LORNETIAResourceManager.Instance.StartCoroutine(LoadAbilityAssetBundleCoroutine(callback, param, retryOnError));
    }

    private IEnumerator LoadAbilityAssetBundleCoroutine(Action<AssetBundle, object> callback, object param, bool retryOnError)
    {
        if (abilityAnimBundle == null)
        {
            string assetBundleName = GetAbilityAssetBundleName();
            AssetBundle ab = LORNETIAAssetBundleManager.Instance.GetAssetBundleByName(assetBundleName);
            if (ab != null)
            {
                abilityAnimBundle = ab;
            }
            else
            {
                // One load at a time for this move; later callers wait for it.
                while (loading)
                {
                    yield return null;
                }
                if (abilityAnimBundle == null)
                {
                    loading = true;
                    LoadAssetBundleCallbackParam param2 = new LoadAssetBundleCallbackParam();
                    yield return LORNETIAResourceManager.Instance.StartCoroutine(LORNETIAResourceManager.Instance.LoadAssetBundleCoroutine(false, assetBundleName, LoadAssetBundleCallback, param2, true, false, AssetBundleType.OnDemandBundle, retryOnError));
                    abilityAnimBundle = param2.assetBundle;
                    loading = false;
                }
            }
        }

        if (callback != null)
        {
            callback(abilityAnimBundle, param);
        }
    }

    private void LoadAssetBundleCallback(AssetBundle assetBundle, object param)
    {
        LoadAssetBundleCallbackParam callbackParam = param as LoadAssetBundleCallbackParam;
        if (callbackParam != null)
        {
            callbackParam.assetBundle = assetBundle;
        }
    }

    public void UnloadAbilityAssetBundle()
    {
        if (abilityAnimBundle != null)
        {
            LORNETIAAssetBundleManager.Instance.UnloadAssetBundle(abilityAnimBundle, false, false);
            abilityAnimBundle = null;
        }
    }
}
