using System;
using System.Collections.Generic;
using System.Globalization;
using MisaFen;

/// <summary>
/// A boost: a buff that applies, inside its time window, to the characters it names (all, all
/// jaegers, all kaiju, an era link group or a single superstar group) in the game modes it names.
/// </summary>
public class BoostData : LoadableData
{
    public string Name { get; private set; }
    public string Description { get; private set; }
    public string LogoTexture { get; private set; }

    /// <summary>
    /// Boost group: limited-time boosts are listed under it (BoostDataManager.RegisterLTBoost);
    /// it may name an era (EraAndStableData).
    /// </summary>
    public string BoostType { get; private set; }

    /// <summary>
    /// The trainer buff (TrainerBuffDescData ID) the boost grants.
    /// </summary>
    public string Buff { get; private set; }
    public string BoostResultValue1 { get; private set; }
    public string BoostResultValue2 { get; private set; }

    public Boost_Character_Type CharacterType { get; private set; }

    /// <summary>
    /// Era link group (for Group boosts) or superstar group (Single, Character, Entry).
    /// </summary>
    public string WrestlerGroupID { get; private set; }

    /// <summary>
    /// Name of a Boost_Event_Type value; EventAffectType is the parsed value.
    /// </summary>
    public string EventAffected { get; private set; }
    public Boost_Event_Type EventAffectType { get; private set; }

    /// <summary>
    /// Name such as OneTime, TimeLimited, FightCard, Trophy or Persistent.
    /// </summary>
    public string DurationType { get; private set; }
    public int Duration { get; private set; }

    /// <summary>
    /// Time window in UTC; DateTime.MinValue when the row gives none.
    /// </summary>
    public DateTime StartTime { get; private set; }
    public DateTime EndTime { get; private set; }

    private string mDescriptionText;

    public override void Populate(Dictionary<string, object> dict)
    {
        ID = TFUtils.LoadString(dict, "BoostID", string.Empty);
        Name = TFUtils.LoadString(dict, "Name", string.Empty);
        Description = TFUtils.LoadString(dict, "Description", string.Empty);
        LogoTexture = TFUtils.LoadString(dict, "LogoTexture", string.Empty);
        BoostType = TFUtils.LoadString(dict, "BoostType", string.Empty);
        Buff = TFUtils.LoadString(dict, "Buff", string.Empty);
        BoostResultValue1 = TFUtils.LoadString(dict, "BoostResultValue1", string.Empty);
        BoostResultValue2 = TFUtils.LoadString(dict, "BoostResultValue2", string.Empty);

        string characterType = TFUtils.LoadString(dict, "CharacterType", "All");
        CharacterType = Enum.IsDefined(typeof(Boost_Character_Type), characterType) ? (Boost_Character_Type)Enum.Parse(typeof(Boost_Character_Type), characterType) : Boost_Character_Type.All;
        WrestlerGroupID = TFUtils.LoadString(dict, "WrestlerGroupID", string.Empty);

        EventAffected = TFUtils.LoadString(dict, "EventAffected", "All");
        EventAffectType = Enum.IsDefined(typeof(Boost_Event_Type), EventAffected) ? (Boost_Event_Type)Enum.Parse(typeof(Boost_Event_Type), EventAffected) : Boost_Event_Type.All;

        DurationType = TFUtils.LoadString(dict, "DurationType", string.Empty);
        Duration = TFUtils.LoadInt(dict, "Duration", 0);
        StartTime = ParseTime(TFUtils.LoadString(dict, "StartTime", string.Empty));
        EndTime = ParseTime(TFUtils.LoadString(dict, "EndTime", string.Empty));

        if (DurationType == Boost_Duration_Type.TimeLimited.ToString() && !string.IsNullOrEmpty(BoostType))
        {
            DataManager<BoostDataManager, BoostData>.Instance.RegisterLTBoost(this);
        }
    }

    /// <summary>
    /// Whether the boost applies to this superstar (time window and game mode are checked by
    /// the caller).
    /// </summary>
    public bool IsBoostActive(WrestlerData wrestler)
    {
        if (wrestler == null)
        {
            return false;
        }
        switch (CharacterType)
        {
            case Boost_Character_Type.All:
                return true;
            case Boost_Character_Type.All_Kaiju:
                return wrestler.SSGroup != null && wrestler.SSGroup.CharacterType == global::CharacterType.Kaiju;
            case Boost_Character_Type.All_Jaegers_Hybrids:
                return wrestler.SSGroup != null && wrestler.SSGroup.CharacterType != global::CharacterType.Kaiju;
            case Boost_Character_Type.Group:
                List<string> groups;
                return DataManager<WrestlerLinksDataManager, WrestlerLinksData>.Instance.mEraLinkGroup.TryGetValue(WrestlerGroupID, out groups)
                    && groups.Contains(wrestler.GroupID);
            default:
                return wrestler.GroupID == WrestlerGroupID;
        }
    }

    /// <summary>
    /// The localized description; kept after the first call unless forceUpdate is set (e.g.
    /// after a language change).
    /// </summary>
    public string GetBoostDescriptionForceUpdate(bool forceUpdate)
    {
        if (forceUpdate || mDescriptionText == null)
        {
            mDescriptionText = LORNETIALocalization.Get(Description);
        }
        return mDescriptionText;
    }

    private static DateTime ParseTime(string text)
    {
        if (string.IsNullOrEmpty(text))
        {
            return DateTime.MinValue;
        }
        return DateTime.SpecifyKind(DateTime.Parse(text, CultureInfo.InvariantCulture), DateTimeKind.Utc);
    }
}
