/*
 * Holds one currency row from the currency database: a localized name, category, icon path, an
 * optional alternate currency and its cost, a hidden flag, regeneration settings, a hard-currency
 * value and a description. Populate reads each field from the row dictionary with defaults and
 * resolves the alternate currency by ID through the currency data manager. LoadTextureToImage
 * pushes the icon into a UI image.
 */
using System.Collections.Generic;
using MisaFen;
using UnityEngine.UI;
using System;

[Serializable]
public class CurrencyData : LoadableData {

    public const string currencySpriteCache = "currency";

    /// <summary>
    /// Category column of a currency row, parsed by name; unknown names fall back to NormalCurrency.
    /// DirectPurchase and SoftCurrency name the category of the hard and soft currencies.
    /// </summary>
    public enum CurrencyCategoryEnum
    {
        NormalCurrency,
        CharacterShard,
        SkinShardToken,
        CharacterXPCurrency,
        PlayerRankXP,
        HealthPack,
        AbilityToken,
        BagToken,
        GachaToken,
        FightCardToken,
        CashContractToken,
        Consumable,
        Gear,
        Faction,
        /// <summary>
        /// These aliases share NormalCurrency's value, so parsing "DirectPurchase" or
        /// "SoftCurrency" yields NormalCurrency.
        /// </summary>
        DirectPurchase = NormalCurrency,
        SoftCurrency = NormalCurrency,
    }

    private LORNETIALocalizedString  _CurrencyName;
    public string CurrencyNameUnlocalized { get { return _CurrencyName.key; } }
    public string CurrencyName { get { return _CurrencyName.localized; } }
    private CurrencyCategoryEnum _CurrencyCategory;
	public CurrencyCategoryEnum CurrencyCategory { get { return _CurrencyCategory; }}
    private string _IconTexture;
    public string IconTexture { get { return _IconTexture; } }
    private CurrencyData _AlternateCurrency;
    public CurrencyData AlternateCurrency {get { return _AlternateCurrency;}}
    private int _AlternateCurrencyCost;
    public int AlternateCurrencyCost {get { return _AlternateCurrencyCost;}}
    private bool _IsHidden = false;
    private string _Desc;
    public string Description { get { return _Desc;} }

    public bool isHidden { get { return _IsHidden;} }

    // Regeneration
    private int _RegenerationTimeInMin;
    public int RegenerationTimeInMin { get { return _RegenerationTimeInMin; } }
    
    private int _RegenerationMax;
    public int RegenerationMax { get { return _RegenerationMax; } }

    private string _RegenerationType;
    public string RegenerationType { get { return _RegenerationType; } }

    private float _HCValue = 0;
    public float HCValue { get {return _HCValue;} }

    /// <summary>
    /// Populate never sets this, so it stays null until assigned.
    /// </summary>
    public string CharacterShardGroupId { get; set; }

    public override void Populate(Dictionary<string, object> dict) {
        ID = TFUtils.LoadString(dict, "CurrencyID", string.Empty);
        _CurrencyName = TFUtils.LoadString(dict,"CurrencyName", string.Empty);

        // Enum.Parse is case-sensitive and must match a member name. A missing column gives
        // "None", which matches no member, so it throws ArgumentException and lands on
        // NormalCurrency. An empty value skips parsing and leaves the field at its default, which
        // is also NormalCurrency.
        string category = TFUtils.LoadString(dict,"CurrencyCategory", "None");
        if (string.IsNullOrEmpty(category) == false) {
            try {
                _CurrencyCategory = (CurrencyCategoryEnum)Enum.Parse(typeof(CurrencyCategoryEnum), category);
            }
            catch (ArgumentException e) {
                _CurrencyCategory = CurrencyCategoryEnum.NormalCurrency;
            };
        }

        _IconTexture = TFUtils.LoadString(dict, "IconTexture", string.Empty);

        // The category variable is reused to hold the alternate currency ID, and no lookup happens
        // when it is empty.
        category = TFUtils.LoadString(dict, "AlternateCurrency", string.Empty);
        if (category != string.Empty) {
            _AlternateCurrency =  this.GetData<CurrencyDataManager, CurrencyData>(category);
        }

        _AlternateCurrencyCost = TFUtils.LoadInt(dict, "AlternateCurrencyCost", 0);

        object valueString = string.Empty;
        if (dict.TryGetValue("Hidden", out valueString)) {
            // The value is lowercased first, so "1", "yes" and "true" in any case hide the
            // currency. Any other value, or a missing column, leaves it visible.
            string val = valueString.ToString().ToLower();
            if (val == "1" || val == "yes" || val == "true") { // If hidden set to 1, true, or yes
                _IsHidden = true;
            }
        }

        // The regeneration fields default to 0 and an empty type when their columns are missing.
        _RegenerationTimeInMin = TFUtils.LoadInt(dict, "RegenValue", 0);
        _RegenerationMax = TFUtils.LoadInt(dict, "Max", 0);
        _RegenerationType = TFUtils.LoadString(dict, "RegenType", string.Empty);

        _HCValue = TFUtils.LoadFloat(dict, "HCValue", 0);

        object description;
        // The description is stored as raw text without localization, and is empty when absent.
        if (dict.TryGetValue("Description", out description)) {
            _Desc = description.ToString();
        }
        else {
            _Desc = string.Empty;
        }

    }

    public void LoadTextureToImage(Image toMacGaffinImage) {
        // Nothing is loaded when the currency has no icon path.
        if (string.IsNullOrEmpty(IconTexture)) {
            return;
        }
        LORNETIAResourceManager.Instance.LoadOnDemandLooseTextureToImage( IconTexture, toMacGaffinImage);
    }
}
