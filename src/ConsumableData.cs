using System;
using System.Collections.Generic;
using MisaFen;

/// <summary>
/// A consumable battle item: the currency that counts how many the player owns, the move it
/// performs when used and the match modes it can be used in.
/// </summary>
public class ConsumableData : LoadableData
{
    /// <summary>
    /// Why a consumable can or cannot be used; the non-USEFUL names are also the suffixes of their
    /// explanation texts (GetUsefulReasonLocString).
    /// </summary>
    public enum UsefulReason
    {
        USEFUL,
        NO_ABILITY,
        WRONG_MODE,
    }

    public CurrencyData ConsumableCurrency { get; private set; }
    public ConsumableAbilityData ConsumableAbility { get; private set; }

    /// <summary>
    /// Match modes the item can be used in; empty means every mode.
    /// </summary>
    public List<MatchMode> AllowedModes { get; private set; }

    public override void Populate(Dictionary<string, object> dict)
    {
        ID = TFUtils.LoadString(dict, "ConsumableID", string.Empty);
        string currencyId = TFUtils.LoadString(dict, "CurrencyID", string.Empty);
        ConsumableCurrency = string.IsNullOrEmpty(currencyId) ? null : GetData<CurrencyDataManager, CurrencyData>(currencyId);
        string abilityId = TFUtils.LoadString(dict, "AbilityID", string.Empty);
        ConsumableAbility = string.IsNullOrEmpty(abilityId) ? null : GetData<ConsumableAbilityDataManager, ConsumableAbilityData>(abilityId);

        // Mode names separated by ','; unknown names are ignored.
        AllowedModes = new List<MatchMode>();
        foreach (string mode in TFUtils.LoadString(dict, "AllowedModes", string.Empty).Split(new[] { ',' }, StringSplitOptions.RemoveEmptyEntries))
        {
            string name = mode.Trim();
            if (Enum.IsDefined(typeof(MatchMode), name))
            {
                AllowedModes.Add((MatchMode)Enum.Parse(typeof(MatchMode), name));
            }
        }
    }

    /// <summary>
    /// Whether the item can be used in the match the player is in or preparing for.
    /// </summary>
    public bool IsUseful()
    {
        UsefulReason reason;
        return IsUseful(Singleton<PlayerInfoScript>.Instance.StateData, out reason);
    }

    public bool IsUseful(GameStateData state, out UsefulReason reason)
    {
        return IsUsefulUniversal(state, out reason);
    }

    /// <summary>
    /// The checks that hold whatever happens in the match: the item has a move and is allowed in
    /// the match mode.
    /// </summary>
    public bool IsUsefulUniversal(GameStateData state, out UsefulReason reason)
    {
        if (ConsumableAbility == null)
        {
            reason = UsefulReason.NO_ABILITY;
            return false;
        }
        if (AllowedModes.Count > 0 && state != null && !AllowedModes.Contains(state.GetMatchMode()))
        {
            reason = UsefulReason.WRONG_MODE;
            return false;
        }
        reason = UsefulReason.USEFUL;
        return true;
    }

    /// <summary>
    /// Title of the "can't use this item" message, with the item's name.
    /// </summary>
    public string GetUselessTitleLocStr()
    {
        string name = ConsumableCurrency == null ? string.Empty : ConsumableCurrency.CurrencyName;
        return LORNETIALocalization.Get("!!CONSUMABLE_USELESS_TITLE").Replace("<item_name>", name);
    }

    public static string GetUsefulReasonLocString(UsefulReason reason)
    {
        return LORNETIALocalization.Get("!!CONSUMABLE_USELESS_" + reason.ToString());
    }
}
