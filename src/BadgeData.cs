/*
 * Holds one badge definition loaded from a blueprint row: display text, slot shape, texture path,
 * level cap, rarity, feed XP range, required stat with its range, talent score range and up to
 * three effects. Populate fills the private fields, and the read-only properties expose them.
 * Missing keys fall back to the defaults passed to TFUtils, mostly 1 for numbers and an empty
 * string for text. The enum fields are parsed by name, so the text in the data must match an enum
 * member exactly.
 */
using MisaFen;
using System.Collections.Generic;

public class BadgeData : LoadableData
{
    private string _Name;
    private string _Description;
    private int _SlotShape;
    private string _BadgeTexture;
    private int _MaxLevel;
    private int _Rarity;

    /// <summary>
    /// One effect slot. Its five values come from keys that carry the slot number as a suffix.
    /// </summary>
    public class EffectInfo
    {
        public string EffectScript { get; set; }
        public string EffectType { get; set; }
        public int EffectMin { get; set; }
        public int EffectMax { get; set; }
        public BadgeItem.ScriptType ScriptType { get; set; }
    }
    /// <summary>
    /// Fixed at three slots. Populate reads the keys with suffixes 1 to 3 into indices 0 to 2.
    /// </summary>
    public EffectInfo[] Effects = new EffectInfo[3];

    private XPTableData _XpTable;
    private int _MinFeedXP;
    private int _MaxFeedXP;
    private GemType _RequiredStat;
    private int _RequiredStatMin;
    private int _RequiredStatMax;
    private int _MinTalentScoreBadge;
    private int _MaxTalentScoreBadge;

    public BadgeData()
    {

    }

    public string Name
    {
        get
        {
            return _Name;
        }
    }

    public string Description
    {
        get
        {
            return _Description;
        }
    }

    public int SlotShape
    {
        get
        {
            return _SlotShape;
        }
    }

    public string BadgeTexture
    {
        get
        {
            return _BadgeTexture;
        }
    }

    public int MaxLevel
    {
        get
        {
            return _MaxLevel;
        }

    }

    public int Rarity
    {
        get
        {
            return _Rarity;
        }
    }

    public int MinFeedXP
    {
        get
        {
            return _MinFeedXP;
        }
    }

    public int MaxFeedXP
    {
        get
        {
            return _MaxFeedXP;
        }
    }

    public GemType RequiredStat
    {
        get
        {
            return _RequiredStat;
        }
    }

    public int RequiredStatMin
    {
        get
        {
            return _RequiredStatMin;
        }
    }

    public int RequiredStatMax
    {
        get
        {
            return _RequiredStatMax;
        }
    }

    public int MinTalentScoreBadge
    {
        get
        {
            return _MinTalentScoreBadge;
        }
    }

    public int MaxTalentScoreBadge
    {
        get
        {
            return _MaxTalentScoreBadge;
        }
    }

    public override void Populate(Dictionary<string, object> dict)
    {
        ID = TFUtils.LoadString(dict, "BadgeID", string.Empty);
        _Name = TFUtils.LoadString(dict, "BadgeName", string.Empty);
        // -1 is the fallback when the row has no slot shape.
        _SlotShape = TFUtils.LoadInt(dict, "SlotShape", -1);
        _Description = TFUtils.LoadString(dict, "Description", string.Empty);
        // The stored path always carries the UI/Badges/ prefix, so a missing key yields just
        // "UI/Badges/".
        _BadgeTexture = "UI/Badges/" + TFUtils.LoadString(dict, "BadgeTexture", string.Empty);
        _MaxLevel = TFUtils.LoadInt(dict, "MaxLevel", 1);
        _Rarity = TFUtils.LoadInt(dict, "Rarity", 1);

        string xpTableName = TFUtils.LoadString(dict, "XPTable", string.Empty);

        _MinFeedXP = TFUtils.LoadInt(dict, "MinFeedXP", 1);
        _MaxFeedXP = TFUtils.LoadInt(dict, "MaxFeedXP", 1);

        // A missing key falls back to the name "None". Enum.Parse is case-sensitive and throws
        // ArgumentException for text that names no GemType member.
        string temp = TFUtils.LoadString(dict, "RequiredStat", "None");
        _RequiredStat = (GemType)System.Enum.Parse(typeof(GemType), temp);

        _RequiredStatMin = TFUtils.LoadInt(dict, "RequiredStatMin", 1);
        _RequiredStatMax = TFUtils.LoadInt(dict, "RequiredStatMax", 1);

        _MinTalentScoreBadge = TFUtils.LoadInt(dict, "MinTalentScoreBadge", 1);
        _MaxTalentScoreBadge = TFUtils.LoadInt(dict, "MaxTalentScoreBadge", 1);

        // Existing EffectInfo objects are reused, so calling Populate again overwrites their
        // values instead of allocating new ones.
        for (int i = 0; i < Effects.Length; i++)
        {
            if (Effects[i] == null)
                Effects[i] = new EffectInfo();


            EffectInfo effect = Effects[i];
            // For i = 0 this reads "EffectScript1", and for i = 2 it reads "EffectScript3".
            effect.EffectScript = TFUtils.LoadString(dict, $"EffectScript{i + 1}", string.Empty);
            effect.EffectType = TFUtils.LoadString(dict, $"EffectType{i + 1}", string.Empty);
            effect.EffectMin = TFUtils.LoadInt(dict, $"EffectMin{i + 1}", 1);
            effect.EffectMax = TFUtils.LoadInt(dict, $"EffectMax{i + 1}", 1);

            temp = TFUtils.LoadString(dict, $"ScriptType{i + 1}", "None");
            // Same parsing rule as RequiredStat: an unknown name throws, and a missing key parses
            // the name "None".
            effect.ScriptType = (BadgeItem.ScriptType)System.Enum.Parse(typeof(BadgeItem.ScriptType), temp);
        }
    }
}
