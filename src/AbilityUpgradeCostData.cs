using System;
using System.Collections.Generic;
using MisaFen;

/// <summary>
/// What it takes to upgrade a move of a cost pattern from a level to the next: a currency cost,
/// tokens, unlock conditions on the superstar, and the grab bag offered when the player is short.
/// </summary>
public class AbilityUpgradeCostData : LoadableData
{
    public string Pattern { get; private set; }
    public int Level { get; private set; }
    public ItemDataStrings UpgradeCost { get; private set; }
    public List<ItemDataStrings> RequireTokens { get; private set; }
    public UnlockCondition Unlocks { get; private set; }
    public string ContextualUpsellBag { get; private set; }

    /// <summary>
    /// Row ID of a pattern and level, e.g. "Standard_3".
    /// </summary>
    public static string MakeID(string pattern, int level)
    {
        return pattern + "_" + level;
    }

    public override void Populate(Dictionary<string, object> dict)
    {
        Pattern = TFUtils.LoadString(dict, "Pattern", string.Empty);
        Level = TFUtils.LoadInt(dict, "Level", 1);
        ID = MakeID(Pattern, Level);
        UpgradeCost = new ItemDataStrings(this, TFUtils.LoadString(dict, "UpgradeCost", string.Empty));

        // "CurrencyID:Amount" entries separated by ','.
        RequireTokens = new List<ItemDataStrings>();
        foreach (string token in TFUtils.LoadString(dict, "RequireTokens", string.Empty).Split(new[] { ',' }, StringSplitOptions.RemoveEmptyEntries))
        {
            RequireTokens.Add(new ItemDataStrings(this, token.Trim()));
        }

        Unlocks = new UnlockCondition(this, TFUtils.LoadString(dict, "Unlocks", string.Empty));
        ContextualUpsellBag = TFUtils.LoadString(dict, "ContextualUpsellBag", string.Empty);
    }

    /// <summary>
    /// True when the player owns the cost and every token and the superstar meets the unlock
    /// conditions.
    /// </summary>
    public bool hasEnoughCurrencyForUpgrade(WrestlerItem wrestler)
    {
        WPResourceData resources = Singleton<PlayerInfoScript>.Instance.SaveData.ResourcesData;
        if (UpgradeCost.CurrencyAmount > 0 && resources.GetCurrencyAmount(UpgradeCost.CurrencyID) < UpgradeCost.CurrencyAmount)
        {
            return false;
        }
        foreach (ItemDataStrings token in RequireTokens)
        {
            if (resources.GetCurrencyAmount(token.CurrencyID) < token.CurrencyAmount)
            {
                return false;
            }
        }
        return Unlocks.IsUnlocked(wrestler);
    }
}
