/*
 * Holds one wrestler's static definition: its stat ranges, rarity and level limits, innate ability
 * cards with unlock levels, stables, and unlock, promotion and contract-break costs. Populate
 * fills it from a dictionary of string keys and string values, one per database column. References
 * are resolved through GetData lookups into the ability, stable, SS group and currency managers,
 * so those records must already be loaded. Most presentation properties read through the resolved
 * SS group, and Populate also registers this wrestler with that group under its rarity. The two
 * currency checks compare these costs against the player's saved resources.
 */
using System.Collections.Generic;
using System;
using System.Globalization;
using CodeStage.AntiCheat.ObscuredTypes;

public class WrestlerData : LoadableData
{
    public const int ABILITIES_PER_WRESTLER = 5;
    public const int BADGES_PER_WRESTLER = 5;
    /// <summary>
    /// Sizes both the innate card array and its parallel unlock-level array, matching keys c0 to c9
    /// and d0 to d9 in Populate.
    /// </summary>
    public const int INNATE_PER_WRESTLER = 10;
    public const int MAX_CARD_TO_LEARN = 5;
    public const int MAX_LOADOUT = 5;
    /// <summary>
    /// Sizes _Stables, whose six slots Populate fills from keys a1 to a5 and a8.
    /// </summary>
    public const int MAX_STABLE_COUNT = 6;
    public const int MAX_TOKEN_FOR_EVO_COUNT = 5;

    /// <summary>
    /// Stat bounds are kept as CodeStage ObscuredInt values and read back through implicit int
    /// conversion in the getters below; Populate fills the pairs from keys b0 to b13 in the order
    /// HP, ATK, PWR, AGI, TEC, RES, CHT.
    /// </summary>
    ObscuredInt _MinHP;
    ObscuredInt _MaxHP;
    ObscuredInt _MinATK;
    ObscuredInt _MaxATK;
    ObscuredInt _MinPWR;
    ObscuredInt _MaxPWR;
    ObscuredInt _MinAGI;
    ObscuredInt _MaxAGI;
    ObscuredInt _MinTEC;
    ObscuredInt _MaxTEC;
    ObscuredInt _MinRES;
    ObscuredInt _MaxRES;
    ObscuredInt _MinCHT;
    ObscuredInt _MaxCHT;
    /// <summary>
    /// No key in Populate sets the RCV or LCK bounds, so these four keep their initial 0.
    /// </summary>
    ObscuredInt _MinRCV = 0;
    ObscuredInt _MaxRCV = 0;
    ObscuredInt _MinLCK = 0;
    ObscuredInt _MaxLCK = 0;
    ObscuredFloat _GrowthFactor;
    ObscuredInt _Rarity = 1;
    /// <summary>
    /// Set from the same "e5" value as _MaxRarityAfterEvo; this obscured copy backs EvoMaxRarity.
    /// </summary>
    ObscuredInt _EvoMaxRarity  = 1;
    EraAndStableData[] _Stables = new EraAndStableData[MAX_STABLE_COUNT];
    int _MaxLevel = 2;
    XPTableData _XpTable;
    float _HpRecoveryRate;
    int _BuyCost = 1;
    int _AbilitySlot = 3;
    /// <summary>
    /// Slot i holds the card looked up from key "ci", and _InnateCardUnlockLevels[i] holds its
    /// unlock level from key "di".
    /// </summary>
    AbilityData[] _InnateCards = new AbilityData[INNATE_PER_WRESTLER];
    int[] _InnateCardUnlockLevels = new int[INNATE_PER_WRESTLER];
    int _MaxRarityAfterEvo = 5;
    int _WrestlerSellValue = 0;
    string _EvoParameter = "";
    string _SSGroupID;
    /// <summary>
    /// Resolved from _SSGroupID in Populate; name, title, prefab, portrait, intro and bio
    /// properties all dereference it, so they need the "e8" key to have resolved to a group.
    /// </summary>
    SSGroupData _SSGroup;

    public WrestlerData() { }

    public string Name
    {
        get { return _SSGroup.Name; }
    }

    public string Title
    {
        get { return _SSGroup.Title; }
    }

    public int MinHP
    {
        get { return _MinHP; }
    }

    public int MaxHP
    {
        get { return _MaxHP; }
    }

    public int MinATK
    {
        get { return _MinATK; }
    }

    public int MaxATK
    {
        get { return _MaxATK; }
    }

    public int MinRCV
    {
        get { return _MinRCV; }
    }

    public int MaxRCV
    {
        get { return _MaxRCV; }
    }

    public int MinLCK
    {
        get { return _MinLCK; }
    }

    public int MaxLCK
    {
        get { return _MaxLCK; }
    }

    public int MinPWR
    {
        get { return _MinPWR; }
    }

    public int MaxPWR
    {
        get { return _MaxPWR; }
    }

    public int MinAGI
    {
        get { return _MinAGI; }
    }

    public int MaxAGI
    {
        get { return _MaxAGI; }
    }

    public int MinTEC
    {
        get { return _MinTEC; }
    }

    public int MaxTEC
    {
        get { return _MaxTEC; }
    }

    public int MinRES
    {
        get { return _MinRES; }
    }

    public int MaxRES
    {
        get { return _MaxRES; }
    }

    public int MinCHT
    {
        get { return _MinCHT; }
    }

    public int MaxCHT
    {
        get { return _MaxCHT; }
    }

    public int MaxLevel
    {
        get { return _MaxLevel; }
    }

    public float GrowthFactor
    {
        get { return _GrowthFactor; }
    }

    public int Rarity
    {
        get { return _Rarity; }
    }

    public int EvoMaxRarity
    {
        get { return _EvoMaxRarity; }
    }

    public string Prefab
    {
        // Builds group/prefab/prefab; with WrestlerGroup "G" and Prefab "P" this gives "G/P/P".
        get { return _SSGroup.WrestlerGroup + "/" + _SSGroup.Prefab + "/" + _SSGroup.Prefab; }
    }
    public string RawPrefab
    {
        get { return _SSGroup.Prefab; }
    }

    public string EntrancePrefab
    {
        // Same folder as Prefab but ends in the entrance prefab: "G/P/E" for EntrancePrefab "E".
        get { return _SSGroup.WrestlerGroup + "/" + _SSGroup.Prefab + "/" + _SSGroup.EntrancePrefab; }
    }

    public string TutorialPrefab
    {
        // The entrance path with "_Tut" appended, so "G/P/E" becomes "G/P/E_Tut".
        get { return _SSGroup.WrestlerGroup + "/" + _SSGroup.Prefab + "/" + _SSGroup.EntrancePrefab + "_Tut"; }
    }

    public string PortraitTexture
    {
        get { return _SSGroup.PortraitTexture; }
    }

    public string PortraitTextureBig
    {
        get { return _SSGroup.PortraitTextureBig; }
    }

    public EraAndStableData[] Stables
    {
        get { return _Stables; }
    }

    public BodyGroup Group
    {
        get { return _SSGroup.BodyGroup; }
    }

    public string WrestlerGroup
    {
        get { return _SSGroup.WrestlerGroup; }
    }

    public float SizeScale
    {
        get { return _SSGroup.SizeScale; }
    }

    public int BuyCost
    {
        get { return _BuyCost; }
    }

    public int AbilitySlot
    {
        get { return _AbilitySlot; }
    }

    public IList<AbilityData> InnateCards
    {
        // AsReadOnly wraps the array without copying it, so callers cannot replace slots but do
        // see the values Populate writes; null slots stay null.
        get { return Array.AsReadOnly(_InnateCards); }
    }

    public IList<int> InnateCardUnlockLevels
    {
        get { return Array.AsReadOnly(_InnateCardUnlockLevels); }
    }
    public string IntroP1Trigger
    {
        get { return _SSGroup.IntroP1Trigger; }
    }
    public string IntroP2Trigger
    {
        get { return _SSGroup.IntroP2Trigger; }
    }
    public float HpRecoveryRate
    {
        get { return _HpRecoveryRate; }
    }

    /// <summary>
    /// Returns the int read from "e5", widened to float.
    /// </summary>
    public float MaxRarityAfterEvo
    {
        get { return _MaxRarityAfterEvo; }
    }

    public string Bio
    {
        get { return _SSGroup.Bio; }
    }

    public int SellValue
    {
        get { return _WrestlerSellValue; }
    }

    public string EvoParameter
    {
        get { return _EvoParameter; }
    }

    public string IntroProp
    {
        get { return _SSGroup.IntroProp; }
    }

    public string IntroFX
    {
        get { return _SSGroup.IntroFX; }
    }

    public string GroupID
    {
        get { return _SSGroupID; }
    }

    public string IntroWrestlerAnimator
    {
        get { return _SSGroup.IntroWrestlerAnimator; }
    }

    public SSGroupData SSGroup
    {
        get { return _SSGroup; }
    }

    public CurrencyData ContractBreakCurrency { get; private set; }
    public int ContractBreakCost { get; private set; }
    public CurrencyData ShardType { get; private set; }

    /// <summary>
    /// いわゆる"MaxLimitBreakCost"
    /// </summary>
    public int UnlockShardCost { get; private set; }                // shard cost for creating character
    public int UnlockSCCost { get; private set; }                   // SC cost for creating character
    /// <summary>
    /// いわゆる"LimitBreakCost"
    /// </summary>
    public int PromotionShardCost { get; private set; }             // shard cost for promoting character
    public int PromotionSCCost { get; private set; }                // Sc cost for promoting character

    public ItemDataStrings[] UnlockCurrency { get; private set; }
    public ItemDataStrings[] PromoteCurrency { get; private set; }

    /// <summary>
    /// Walks every key once, storing parsed values or looked-up records by key, then builds the
    /// currency lists, reads the contract-break cost and links the shard currency to this
    /// wrestler's group. Unknown keys are ignored, and fields whose key is absent keep their
    /// current values.
    /// </summary>
    public override void Populate(Dictionary<string, object> dict)
    {
        // Resets all innate unlock levels to 1 first, so any d-key missing from the dictionary
        // leaves that card unlocked from level 1.
        Init();

        // The currency strings are only collected during the loop and parsed afterwards, so the
        // result does not depend on where f6 and f7 fall in the enumeration.
        string unlockCurrency = string.Empty;
        string promoteCurrency = string.Empty;

        foreach ( KeyValuePair<string, object> kvp in dict )
        {
            switch( kvp.Key )
            {
                case "ID":
                    ID = (string)kvp.Value;
                    break;
                case "b0":
                    _MinHP = GetIntValue( (string)kvp.Value );
                    break;
                case "b1":
                    _MaxHP = GetIntValue( (string)kvp.Value );
                    break;
                case "b2":
                    _MinATK = GetIntValue( (string)kvp.Value );
                    break;
                case "b3":
                    _MaxATK = GetIntValue( (string)kvp.Value );
                    break;
                case "b4":
                    _MinPWR = GetIntValue( (string)kvp.Value );
                    break;
                case "b5":
                    _MaxPWR = GetIntValue( (string)kvp.Value );
                    break;
                case "b6":
                    _MinAGI = GetIntValue( (string)kvp.Value );
                    break;
                case "b7":
                    _MaxAGI = GetIntValue( (string)kvp.Value );
                    break;
                case "b8":
                    _MinTEC = GetIntValue( (string)kvp.Value );
                    break;
                case "b9":
                    _MaxTEC = GetIntValue( (string)kvp.Value );
                    break;
                case "b10":
                    _MinRES = GetIntValue( (string)kvp.Value );
                    break;
                case "b11":
                    _MaxRES = GetIntValue( (string)kvp.Value );
                    break;
                case "b12":
                    _MinCHT = GetIntValue( (string)kvp.Value );
                    break;
                case "b13":
                    _MaxCHT = (ObscuredInt)GetIntValue( (string)kvp.Value );
                    break;
                case "b14":
                    _GrowthFactor = GetFloatValue( (string)kvp.Value );
                    break;
                case "a0":
                    _Rarity = (ObscuredInt)GetIntValue( (string)kvp.Value );
                    break;
                case "b15":
                    _AbilitySlot = GetIntValue( (string)kvp.Value );
                    break;
                case "a7":
                    _MaxLevel = GetIntValue( (string)kvp.Value );
                    break;
                case "e4":
                    _HpRecoveryRate = GetFloatValue( (string)kvp.Value );
                    break;
                case "e5":
                    _MaxRarityAfterEvo = GetIntValue((string)kvp.Value);
                    // The one "e5" value feeds both the plain int field and the obscured copy.
                    _EvoMaxRarity = (ObscuredInt)GetIntValue((string)kvp.Value);
                    break;
                case "e7":
                    _WrestlerSellValue = GetIntValue((string)kvp.Value);
                    break;
                case "e6":
                    _EvoParameter = (string)kvp.Value;
                    break;
                case "e8":
                    _SSGroupID = (string)kvp.Value;
                    if( !string.IsNullOrEmpty(_SSGroupID))
                    {
                        // A null or empty group id leaves _SSGroup unset, and the properties that
                        // read through it then cannot be used.
                        _SSGroup = GetData<SSGroupDataManager, SSGroupData>( _SSGroupID, false );
                        if( _SSGroup != null )
                        {
                            // Passes Rarity as read so far; if "a0" comes later in the
                            // dictionary's enumeration, the initial rarity of 1 is what gets
                            // registered.
                            _SSGroup.SetWrestlerByRarity( Rarity, this );
                        }
                    }
                    break;
                case "a1":
                    // Keys a1 to a5 fill slots 0 to 4 and a8 fills slot 5.
                    _Stables[0] = GetData<EraAndStableDataManager, EraAndStableData>( (string)kvp.Value, false );
                    break;
                case "a2":
                    _Stables[1] = GetData<EraAndStableDataManager, EraAndStableData>( (string)kvp.Value, false );
                    break;
                case "a3":
                    _Stables[2] = GetData<EraAndStableDataManager, EraAndStableData>( (string)kvp.Value, false );
                    break;
                case "a4":
                    _Stables[3] = GetData<EraAndStableDataManager, EraAndStableData>( (string)kvp.Value, false );
                    break;
                case "a5":
                    _Stables[4] = GetData<EraAndStableDataManager, EraAndStableData>( (string)kvp.Value, false );
                    break;
                case "a8":
                    _Stables[5] = GetData<EraAndStableDataManager, EraAndStableData>( (string)kvp.Value, false );
                    break;
                case "c0":
                    _InnateCards[0] = GetData<AbilityDataManager, AbilityData>( (string)kvp.Value, false );
                    break;
                case "c1":
                    _InnateCards[1] = GetData<AbilityDataManager, AbilityData>( (string)kvp.Value, false );
                    break;
                case "c2":
                    _InnateCards[2] = GetData<AbilityDataManager, AbilityData>( (string)kvp.Value, false );
                    break;
                case "c3":
                    _InnateCards[3] = GetData<AbilityDataManager, AbilityData>( (string)kvp.Value, false );
                    break;
                case "c4":
                    _InnateCards[4] = GetData<AbilityDataManager, AbilityData>( (string)kvp.Value, false );
                    break;
                case "c5":
                    _InnateCards[5] = GetData<AbilityDataManager, AbilityData>( (string)kvp.Value, false );
                    break;
                case "c6":
                    _InnateCards[6] = GetData<AbilityDataManager, AbilityData>( (string)kvp.Value, false );
                    break;
                case "c7":
                    _InnateCards[7] = GetData<AbilityDataManager, AbilityData>( (string)kvp.Value, false );
                    break;
                case "c8":
                    _InnateCards[8] = GetData<AbilityDataManager, AbilityData>( (string)kvp.Value, false );
                    break;
                case "c9":
                    _InnateCards[9] = GetData<AbilityDataManager, AbilityData>( (string)kvp.Value, false );
                    break;
                case "d0":
                    _InnateCardUnlockLevels[0] = GetIntValue( (string)kvp.Value );
                    break;
                case "d1":
                    _InnateCardUnlockLevels[1] = GetIntValue( (string)kvp.Value );
                    break;
                case "d2":
                    _InnateCardUnlockLevels[2] = GetIntValue( (string)kvp.Value );
                    break;
                case "d3":
                    _InnateCardUnlockLevels[3] = GetIntValue( (string)kvp.Value );
                    break;
                case "d4":
                    _InnateCardUnlockLevels[4] = GetIntValue( (string)kvp.Value );
                    break;
                case "d5":
                    _InnateCardUnlockLevels[5] = GetIntValue( (string)kvp.Value );
                    break;
                case "d6":
                    _InnateCardUnlockLevels[6] = GetIntValue( (string)kvp.Value );
                    break;
                case "d7":
                    _InnateCardUnlockLevels[7] = GetIntValue( (string)kvp.Value );
                    break;
                case "d8":
                    _InnateCardUnlockLevels[8] = GetIntValue( (string)kvp.Value );
                    break;
                case "d9":
                    _InnateCardUnlockLevels[9] = GetIntValue( (string)kvp.Value );
                    break;
                case "f1":
                    ShardType = GetData<CurrencyDataManager, CurrencyData>((string)kvp.Value, false);
                    break;
                case "f2":
                    UnlockShardCost = GetIntValue((string)kvp.Value);
                    break;
                case "f3":
                    UnlockSCCost = GetIntValue((string)kvp.Value);
                    break;
                case "f4":
                    PromotionShardCost = GetIntValue((string)kvp.Value);
                    break;
                case "f5":
                    PromotionSCCost = GetIntValue((string)kvp.Value);
                    break;
                case "f6":
                    unlockCurrency = (string)kvp.Value;
                    break;
                case "f7":
                    promoteCurrency = (string)kvp.Value;
                    break;
                default:
                    // NOTE - Don't need to do anything, just means there is one in the DB but not in C#.
                    break;
            }
        }


        // Parse unlock/promote currency
        if (string.IsNullOrEmpty(unlockCurrency))
        {
            // Use default value
            UnlockCurrency = new ItemDataStrings[1];
            // With no "f6" value, unlocking falls back to a single entry of 1000 SoftCurrency.
            UnlockCurrency[0] = new ItemDataStrings(this, "SoftCurrency:" + 1000);
        }
        else
        {
            // Comma-separated entries, each trimmed; "A:10, B:20" gives two entries, "A:10" and
            // "B:20". Split always yields at least one token, so the array is never empty.
            string[] tokens = unlockCurrency.Split(',');
            UnlockCurrency = new ItemDataStrings[tokens.Length];
            for ( int i = 0 ; i < tokens.Length ; i++ )
            {
                UnlockCurrency[i] = new ItemDataStrings(this, tokens[i].Trim());
            }
        }

        if (string.IsNullOrEmpty(promoteCurrency))
        {
            // Use default value
            PromoteCurrency = new ItemDataStrings[1];
            // With no "f7" value, promotion falls back to a single entry of 1000 SoftCurrency.
            PromoteCurrency[0] = new ItemDataStrings(this, "SoftCurrency:" + 1000);
        }
        else
        {
            string[] tokens = promoteCurrency.Split(',');
            PromoteCurrency = new ItemDataStrings[tokens.Length];
            for (int i = 0; i < tokens.Length; i++)
            {
                PromoteCurrency[i] = new ItemDataStrings(this, tokens[i].Trim());
            }
        }

        {
            // Contract break
            if ( dict.ContainsKey( "a9" ) )
            {
                string contractBreakStr = dict[ "a9" ] as string;
                // The value must be exactly "currencyId:amount"; any other number of
                // colon-separated parts leaves ContractBreakCurrency and ContractBreakCost unset.
                string[] splitStr = contractBreakStr.Split( ':' );
                if ( splitStr.Length == 2 )
                {
                    ContractBreakCurrency = GetData<CurrencyDataManager, CurrencyData>( splitStr[ 0 ], false );
                    // int.Parse throws if the amount part is not an integer, unlike GetIntValue,
                    // which returns 0.
                    ContractBreakCost = int.Parse( splitStr[ 1 ] );
                }
            }

            // Done after the loop so that both "f1" (the shard currency) and "e8" (the group id)
            // have been read, whatever their order.
            if( ShardType != null )
            {
                    ShardType.CharacterShardGroupId = _SSGroupID;
            }
        }
    }

    /// <summary>
    /// The wrestler's class is the colour type of its first innate card, from key "c0". The length
    /// and null-array checks return None, but a null card in slot 0 is not checked.
    /// </summary>
    public GemType GetWrestlerClass()
    {
        if ( _InnateCards == null )
        {
            return GemType.None;
        }

        if ( _InnateCards.Length <= 0 )
        {
            return GemType.None;
        }

        var firstCard = _InnateCards[0];
        return firstCard.CType;
    }

    /// <summary>
    /// Maps each gem colour to the max stat it governs, for example Red to MaxPWR and Purple to
    /// MaxCHT; None and any unlisted type give 0, and HP, RCV and LCK have no colour.
    /// </summary>
    public int GetMaxStatForGemType( GemType gt )
    {
        switch ( gt )
        {
            case GemType.Black:
                return this.MaxATK;
            case GemType.Red:
                return this.MaxPWR;
            case GemType.Blue:
                return this.MaxAGI;
            case GemType.Green:
                return this.MaxTEC;
            case GemType.Yellow:
                return this.MaxRES;
            case GemType.Purple:
                return this.MaxCHT;
            default:
                return 0;
        }
    }

    /// <summary>
    /// Called at the start of Populate; the other arrays are not cleared here.
    /// </summary>
    private void Init()
    {
        // Set default unlock innate cards.
        for ( int i = 0 ; i < _InnateCardUnlockLevels.Length ; i++ )
        {
            _InnateCardUnlockLevels[ i ] = 1;
        }
    }

    /// <summary>
    /// Returns 0 for anything int.TryParse rejects: "12" gives 12, while "1.5", "" and null give 0.
    /// </summary>
    public int GetIntValue( string str )
    {
        int ret = 0;
        int.TryParse( str, out ret );
        return ret;
    }

    /// <summary>
    /// Parses with the invariant culture, so "1.5" reads as 1.5 on any device locale and "1,234.5"
    /// as 1234.5; unparseable text gives 0.
    /// </summary>
    public float GetFloatValue( string str )
    {
        float ret = 0;
        float.TryParse( str, NumberStyles.Float | NumberStyles.AllowThousands, CultureInfo.InvariantCulture, out ret );
        return ret;
    }

    /// <summary>
    /// With the UIManager NewCharacterUnlock flag set, every UnlockCurrency entry must be covered
    /// by the player's balance of that currency. Without it, only SoftCurrency is compared against
    /// UnlockSCCost, so with a cost of 500 a balance of 499 returns false and 500 returns true.
    /// </summary>
    public bool hasEnoughCurrencyForUnlock()
    {
        if (UIManager.Instance.NewCharacterUnlock)
        {
            for (int i = 0; i < UnlockCurrency.Length; i++)
            {
                int cost = UnlockCurrency[i].CurrencyAmount;
                string id = UnlockCurrency[i].CurrencyID;

                // One entry short is enough to fail; all entries must pass to reach true.
                if (PlayerInfoScript.Instance.SaveData.ResourcesData.GetCurrencyAmount(id) < cost)
                {
                    return false;
                }
            }

            return true;
        }

        if (PlayerInfoScript.Instance.SaveData.ResourcesData.SoftCurrency >= UnlockSCCost)
        {
            return true;
        }

        return false;
    }

    /// <summary>
    /// Mirrors the unlock check: PromoteCurrency entries under the NewCharacterUnlock flag,
    /// otherwise SoftCurrency against PromotionSCCost.
    /// </summary>
    public bool hasEnoughCurrencyForPromote()
    {
        if (UIManager.Instance.NewCharacterUnlock)
        {
            for (int i = 0; i < PromoteCurrency.Length; i++)
            {
                int cost = PromoteCurrency[i].CurrencyAmount;
                string id = PromoteCurrency[i].CurrencyID;

                if (PlayerInfoScript.Instance.SaveData.ResourcesData.GetCurrencyAmount(id) < cost)
                {
                    return false;
                }
            }

            return true;
        }


        if (PlayerInfoScript.Instance.SaveData.ResourcesData.SoftCurrency >= PromotionSCCost)
        {
            return true;
        }

        return false;
    }
}
