/*
 * Holds one gem modifier definition loaded from a dictionary record and answers questions about it
 * during play. Populate fills every property, keeps ValidGemIDs sorted so both gem checks can
 * binary-search it, and parses the ID into the matching GemModifier value. The AffectedPlayer
 * setting decides which player a modifier touches, whether it has an owner, and which of the two
 * texture paths is shown. Description templates are localized at load time and filled in later
 * from the live game and a board block, including nested lookups of trigger script values, with
 * ConvertToString formatting each parameter.
 */
using MisaFen;
using System;
using System.Collections.Generic;
using UnityEngine;

/// <summary>
/// One record per modifier, filled only through Populate, since every property has a private
/// setter.
/// </summary>
public class GemModifierData : LoadableData
{
    public GemModifierData()
    {
    }

    public string DisplayName {
        get;
        private set;
    }

    /// <summary>
    /// Both texture paths always carry the "UI/" prefix added in Populate and may still hold a
    /// "&lt;multiplier&gt;" token, which GetTexturePath resolves.
    /// </summary>
    public string TexturePath1 {
        get;
        private set;
    }

    public string TexturePath2 {
        get;
        private set;
    }

    /// <summary>
    /// Sorted in Populate; the binary searches in IsValidGemID and IsValidGemType depend on that
    /// order.
    /// </summary>
    public List<string> ValidGemIDs {
        get;
        private set;
    }

    public GemModifierData.AffectedPlayer affectedPlayer {
        get;
        private set;
    }

    /// <summary>
    /// Plain integers read from the record, defaulting to 0 when the key is absent.
    /// </summary>
    public int AIPriority_AffectsSelf {
        get;
        private set;
    }

    public int AIPriority_AffectsOpponent {
        get;
        private set;
    }

    /// <summary>
    /// After Populate these hold localized templates with tokens that ParseDescription fills in.
    /// </summary>
    public string Description_AffectsSelf {
        get;
        private set;
    }

    public string Description_AffectsOpponent {
        get;
        private set;
    }

    /// <summary>
    /// Parsed from the ID, so the record's GemModifierID must be a GemModifier member name.
    /// </summary>
    public GemModifier gemModifier {
        get;
        private set;
    }

    /// <summary>
    /// Picks the texture from the owner's point of view: Owner shows TexturePath1 when player 0
    /// owns the modifier and TexturePath2 for player 1, while Opponent swaps them. Both always uses
    /// TexturePath1, and Custom uses it only for owner 0. Any other owner index, such as -1, or
    /// Custom with owner 1, returns null.
    /// </summary>
    public string GetTexturePath(int ownerPlayerIndex, int multiplier)
    {
        switch (this.affectedPlayer)
        {
            case GemModifierData.AffectedPlayer.Both:
                {
                    return GemModifierData.ParseTexturePath(this.TexturePath1, multiplier);
                }
            case GemModifierData.AffectedPlayer.Owner:
                {
                    if (ownerPlayerIndex == 0)
                    {
                        return GemModifierData.ParseTexturePath(this.TexturePath1, multiplier);
                    }
                    if (ownerPlayerIndex == 1)
                    {
                        return GemModifierData.ParseTexturePath(this.TexturePath2, multiplier);
                    }
                    break;
                }
            case GemModifierData.AffectedPlayer.Opponent:
                {
                    if (ownerPlayerIndex == 0)
                    {
                        return GemModifierData.ParseTexturePath(this.TexturePath2, multiplier);
                    }
                    if (ownerPlayerIndex == 1)
                    {
                        return GemModifierData.ParseTexturePath(this.TexturePath1, multiplier);
                    }
                    break;
                }
            case GemModifierData.AffectedPlayer.Custom:
                {
                    if (ownerPlayerIndex == 0)
                    {
                        return GemModifierData.ParseTexturePath(this.TexturePath1, multiplier);
                    }
                    break;
                }
        }
        return null;
    }

    /// <summary>
    /// Substitutes the multiplier into the path, so "UI/Gem_&lt;multiplier&gt;x" with 3 becomes
    /// "UI/Gem_3x"; a path without the token comes back unchanged.
    /// </summary>
    private static string ParseTexturePath(string path, int multiplier)
    {
        if (path == null)
        {
            return null;
        }
        return path.Replace("<multiplier>", multiplier.ToString());
    }

    /// <summary>
    /// Reads a single record; key names and defaults here define the expected record layout.
    /// </summary>
    public override void Populate(Dictionary<string, object> dict)
    {
        base.ID = TFUtils.LoadString(dict, "GemModifierID", string.Empty);
        this.DisplayName = TFUtils.LoadLocalizedString(dict, "GemDisplayName", string.Empty);
        this.ValidGemIDs = new List<string>();
        // The field is a comma list; entries are trimmed and blanks dropped, so " b, a,,c" yields
        // b, a and c, sorted below to a, b, c.
        string[] gemIDs = TFUtils.LoadString(dict, "ValidGemIDs", string.Empty).Split(new char[] { ',' });
        for (int i = 0; i < gemIDs.Length; i++)
        {
            string gemID = gemIDs[i].Trim();
            if (!string.IsNullOrEmpty(gemID))
            {
                this.ValidGemIDs.Add(gemID);
            }
        }
        // Sorting with the default comparer matches the default comparer BinarySearch uses, so
        // lookups stay consistent.
        this.ValidGemIDs.Sort();
        // The prefix is added even when the key is missing, giving just "UI/" rather than an empty
        // path.
        this.TexturePath1 = string.Concat("UI/", TFUtils.LoadString(dict, "Texture1", string.Empty));
        this.TexturePath2 = string.Concat("UI/", TFUtils.LoadString(dict, "Texture2", string.Empty));
        // A missing key falls back to "Both"; Enum.Parse is case-sensitive and throws on an
        // unknown name, so a bad value stops loading this record.
        string affectedPlayerName = TFUtils.LoadString(dict, "AffectedPlayer", GemModifierData.AffectedPlayer.Both.ToString());
        this.affectedPlayer = (GemModifierData.AffectedPlayer)Enum.Parse(typeof(GemModifierData.AffectedPlayer), affectedPlayerName);
        this.AIPriority_AffectsSelf = TFUtils.LoadInt(dict, "AIPriority_AffectsSelf", 0);
        this.AIPriority_AffectsOpponent = TFUtils.LoadInt(dict, "AIPriority_AffectsOpponent", 0);
        this.Description_AffectsSelf = TFUtils.LoadString(dict, "Description_AffectsSelf", string.Empty);
        // The record stores a localization key, and the localized text replaces it here.
        this.Description_AffectsSelf = LORNETIALocalization.Get(this.Description_AffectsSelf);
        this.Description_AffectsOpponent = TFUtils.LoadString(dict, "Description_AffectsOpponent", string.Empty);
        this.Description_AffectsOpponent = LORNETIALocalization.Get(this.Description_AffectsOpponent);
        // Enum.Parse throws if the ID is empty or names no GemModifier member.
        this.gemModifier = (GemModifier)Enum.Parse(typeof(GemModifier), base.ID);
    }

    public bool IsValidGemID(string gemID)
    {
        // A non-negative BinarySearch result means an exact match in the sorted list.
        return this.ValidGemIDs.BinarySearch(gemID) >= 0;
    }

    public bool IsValidGemType(GemType gemType)
    {
        // Maps the gem type to its data record so its string ID can be searched; an unknown type
        // counts as invalid.
        GemData gemData = DataManager<GemDataManager, GemData>.Instance.GetDataByGemType(gemType);
        if (gemData == null || this.ValidGemIDs.BinarySearch(gemData.ID) < 0)
        {
            return false;
        }
        return true;
    }

    /// <summary>
    /// Only player indices 0 and 1 are considered; anything else is never affected. With an
    /// out-of-range owner only Both applies. Otherwise Owner matches the owner's index and Opponent
    /// the other index, so owner 0 with Opponent affects player 1 but not player 0. Custom reports
    /// true for both players.
    /// </summary>
    public bool AffectsPlayer(int playerIndex, int ownerPlayerIndex)
    {
        if (playerIndex < 0)
        {
            return false;
        }
        if (playerIndex > 1)
        {
            return false;
        }
        if (ownerPlayerIndex < 0 || ownerPlayerIndex > 1)
        {
            return this.affectedPlayer == GemModifierData.AffectedPlayer.Both;
        }
        switch (this.affectedPlayer)
        {
            case GemModifierData.AffectedPlayer.Both:
                {
                    return true;
                }
            case GemModifierData.AffectedPlayer.Owner:
                {
                    return ownerPlayerIndex == playerIndex;
                }
            case GemModifierData.AffectedPlayer.Opponent:
                {
                    return ownerPlayerIndex != playerIndex;
                }
            case GemModifierData.AffectedPlayer.Custom:
                {
                    return true;
                }
        }
        return false;
    }

    /// <summary>
    /// True only for Owner and Opponent, the two settings whose effect depends on who owns the
    /// block.
    /// </summary>
    public bool HasOwnership()
    {
        if (this.affectedPlayer == GemModifierData.AffectedPlayer.Owner)
        {
            return true;
        }
        return this.affectedPlayer == GemModifierData.AffectedPlayer.Opponent;
    }

    public string GetParsedDescription_AffectsSelf(PZGameBlock block, float LevelGrowth)
    {
        return this.ParseDescription(block, this.Description_AffectsSelf, LevelGrowth);
    }

    public string GetParsedDescription_AffectsOpponent(PZGameBlock block, float LevelGrowth)
    {
        return this.ParseDescription(block, this.Description_AffectsOpponent, LevelGrowth);
    }

    /// <summary>
    /// Fills tokens only when the game, its players, the block and a valid owner index all exist;
    /// otherwise desc is returned untouched. Names come from players 0 and 1 directly and from the
    /// owner and the other player, so owner 1 makes the opponent player 0.
    /// </summary>
    private string ParseDescription(PZGameBlock block, string desc, float LevelGrowth)
    {
        WPGame game = Singleton<WPGame>.Instance;
        if (game != null && game.Players != null && block != null && block.ownerPlayerIndex >= 0 && block.ownerPlayerIndex < game.Players.Length)
        {
            int ownerIndex = block.ownerPlayerIndex;
            object gemModifierParam1 = block.gemModifierParam1;
            object gemModifierParam2 = block.gemModifierParam2;
            desc = desc.Replace("<YourWrestlerName>", Singleton<WPGame>.Instance.Players[0].Wrestler.Form.Name);
            desc = desc.Replace("<TheirWrestlerName>", Singleton<WPGame>.Instance.Players[1].Wrestler.Form.Name);
            desc = desc.Replace("<OwnerWrestlerName>", Singleton<WPGame>.Instance.Players[ownerIndex].Wrestler.Form.Name);
            desc = desc.Replace("<OpponentWrestlerName>", Singleton<WPGame>.Instance.Players[(ownerIndex == 0 ? 1 : 0)].Wrestler.Form.Name);
            // Null parameters leave their tokens in the text as written.
            if (gemModifierParam1 != null)
            {
                desc = desc.Replace("<GemModifierParam1>", GemModifierData.ConvertToString(gemModifierParam1, false));
            }
            if (gemModifierParam2 != null)
            {
                desc = desc.Replace("<GemModifierParam2>", GemModifierData.ConvertToString(gemModifierParam2, false));
            }
            // Both parameters must be boxed int or float before the interpolated value is used;
            // that value is truncated toward zero by the int cast.
            if (gemModifierParam1 != null && gemModifierParam2 != null && (gemModifierParam1.GetType() == typeof(int) || gemModifierParam1.GetType() == typeof(float)) && (gemModifierParam2.GetType() == typeof(int) || gemModifierParam2.GetType() == typeof(float)))
            {
                desc = desc.Replace("<InterpolatedParams>", ((int)block.GetInterpolatedParamsValue()).ToString());
            }
            desc = desc.Replace("<Counter>", block.Counter.ToString());
            string openMark = "<GetTriggerScriptParam(";
            string closeMark = ")>";
            // Resolves "<GetTriggerScriptParam(a,b)>" tokens one at a time. Each pass takes the
            // first open mark and the first ")>" in the whole string; if that close mark is
            // missing or comes before the open mark, the loop stops and leaves the remaining text
            // as is.
            while (desc.IndexOf(openMark) >= 0)
            {
                int closeIndex = desc.IndexOf(closeMark);
                if (closeIndex < 0 || desc.IndexOf(openMark) >= closeIndex)
                {
                    break;
                }
                // The text between the marks is the argument list, for example "GemModifierParam1,
                // val2".
                string argumentText = desc.Substring(desc.IndexOf(openMark) + openMark.Length, closeIndex - desc.IndexOf(openMark) - openMark.Length);
                string[] arguments = argumentText.Split(new char[] { ',' });
                string replacement = string.Empty;
                // Exactly two comma-separated arguments are required; otherwise the token is
                // replaced by a bracketed error message.
                if (arguments.Length < 2)
                {
                    replacement = "[GetTriggerScriptParam error - too few parameters (requires 2)]";
                }
                else if (arguments.Length > 2)
                {
                    replacement = "[GetTriggerScriptParam error - too many parameters (requires 2)]";
                }
                else
                {
                    arguments[0] = arguments[0].Trim();
                    arguments[1] = arguments[1].Trim();
                    string scriptName = string.Empty;
                    // The first argument must name a block parameter and the second a field from
                    // the whitelists below; the first choice decides which parameter's text is
                    // used as the trigger script name.
                    if (GemModifierData.validParam1Names.IndexOf<string>(arguments[0]) == -1)
                    {
                        replacement = string.Concat("[GetTriggerScriptParam error - invalid parameter 1: ", arguments[0], "]");
                    }
                    else if (GemModifierData.validParam2Names.IndexOf<string>(arguments[1]) == -1)
                    {
                        replacement = string.Concat("[GetTriggerScriptParam error - invalid parameter 2: ", arguments[1], "]");
                    }
                    else
                    {
                        string scriptParamName = arguments[0];
                        if (scriptParamName != null)
                        {
                            if (scriptParamName == "GemModifierParam1")
                            {
                                scriptName = GemModifierData.ConvertToString(gemModifierParam1, false);
                            }
                            else if (scriptParamName == "GemModifierParam2")
                            {
                                scriptName = GemModifierData.ConvertToString(gemModifierParam2, false);
                            }
                        }
                    }
                    // The lookup receives the block's ability state together with the script name;
                    // an empty name is passed when a check above failed.
                    TriggerScriptData triggerScript = TriggerScriptLookup.GetTriggerScript(scriptName, block.gemModifierAbilityState);
                    if (triggerScript != null)
                    {
                        string fieldName = arguments[1];
                        if (fieldName != null)
                        {
                            switch (fieldName)
                            {
                                case "Description":
                                    {
                                        // With an ability state that has an item, the item expands
                                        // tokens in the script description; otherwise the
                                        // description is only localized.
                                        replacement = (block.gemModifierAbilityState == null || block.gemModifierAbilityState.Item == null ? LORNETIALocalization.Get(triggerScript.Description) : block.gemModifierAbilityState.Item.ReplaceTokens(triggerScript.Description, triggerScript, 0, false, 0f, null, null, false, false, null));
                                        break;
                                    }
                                case "TriggerMinVal1":
                                    {
                                        replacement = GemModifierData.ConvertToString(triggerScript.TriggerVal1.MinVal, false);
                                        break;
                                    }
                                case "TriggerMaxVal1":
                                    {
                                        replacement = GemModifierData.ConvertToString(triggerScript.TriggerVal1.MaxVal, false);
                                        break;
                                    }
                                case "TriggerMinVal2":
                                    {
                                        replacement = GemModifierData.ConvertToString(triggerScript.TriggerVal2.MinVal, false);
                                        break;
                                    }
                                case "TriggerMaxVal2":
                                    {
                                        replacement = GemModifierData.ConvertToString(triggerScript.TriggerVal2.MaxVal, false);
                                        break;
                                    }
                                case "TriggerMinVal3":
                                    {
                                        replacement = GemModifierData.ConvertToString(triggerScript.TriggerVal3.MinVal, false);
                                        break;
                                    }
                                case "TriggerMaxVal3":
                                    {
                                        replacement = GemModifierData.ConvertToString(triggerScript.TriggerVal3.MaxVal, false);
                                        break;
                                    }
                                case "TriggerMinVal4":
                                    {
                                        replacement = GemModifierData.ConvertToString(triggerScript.TriggerVal4.MinVal, false);
                                        break;
                                    }
                                case "TriggerMaxVal4":
                                    {
                                        replacement = GemModifierData.ConvertToString(triggerScript.TriggerVal4.MaxVal, false);
                                        break;
                                    }
                                case "TriggerMinVal5":
                                    {
                                        replacement = GemModifierData.ConvertToString(triggerScript.TriggerVal5.MinVal, false);
                                        break;
                                    }
                                case "TriggerMaxVal5":
                                    {
                                        replacement = GemModifierData.ConvertToString(triggerScript.TriggerVal5.MaxVal, false);
                                        break;
                                    }
                                case "TriggerMinVal6":
                                    {
                                        replacement = GemModifierData.ConvertToString(triggerScript.TriggerVal6.MinVal, false);
                                        break;
                                    }
                                case "TriggerMaxVal6":
                                    {
                                        replacement = GemModifierData.ConvertToString(triggerScript.TriggerVal6.MaxVal, false);
                                        break;
                                    }
                                case "val1":
                                    {
                                        // Interpolates between Min and Max by LevelGrowth,
                                        // truncating the step: Min 10, Max 30 and growth 0.5 give
                                        // 10 + (int)(20 * 0.5) = 20.
                                        replacement = (triggerScript.TriggerVal1.Min + (int)((triggerScript.TriggerVal1.Max - triggerScript.TriggerVal1.Min) * LevelGrowth)).ToString();
                                        break;
                                    }
                                case "val2":
                                    {
                                        replacement = (triggerScript.TriggerVal2.Min + (int)((triggerScript.TriggerVal2.Max - triggerScript.TriggerVal2.Min) * LevelGrowth)).ToString();
                                        break;
                                    }
                                case "val3":
                                    {
                                        replacement = (triggerScript.TriggerVal3.Min + (int)((triggerScript.TriggerVal3.Max - triggerScript.TriggerVal3.Min) * LevelGrowth)).ToString();
                                        break;
                                    }
                                case "val4":
                                    {
                                        replacement = (triggerScript.TriggerVal4.Min + (int)((triggerScript.TriggerVal4.Max - triggerScript.TriggerVal4.Min) * LevelGrowth)).ToString();
                                        break;
                                    }
                                case "val5":
                                    {
                                        replacement = (triggerScript.TriggerVal5.Min + (int)((triggerScript.TriggerVal5.Max - triggerScript.TriggerVal5.Min) * LevelGrowth)).ToString();
                                        break;
                                    }
                                case "val6":
                                    {
                                        replacement = (triggerScript.TriggerVal6.Min + (int)((triggerScript.TriggerVal6.Max - triggerScript.TriggerVal6.Min) * LevelGrowth)).ToString();
                                        break;
                                    }
                            }
                        }
                    }
                }
                // Replacing the whole token text also replaces any identical tokens later in the
                // string, so repeats are resolved in one pass.
                desc = desc.Replace(string.Concat(openMark, argumentText, closeMark), replacement);
            }
        }
        return desc;
    }

    /// <summary>
    /// Formats a parameter for display. GemModifier and GemType values show their display names
    /// when the data exists. With negate set, numbers are negated and bools are flipped. value must not
    /// be null.
    /// </summary>
    public static string ConvertToString(object value, bool negate = false)
    {
        if (value.GetType() == typeof(GemModifier))
        {
            // The lookup key is the enum name, matching Populate, which parses each ID into
            // GemModifier; if no data is found, the value falls through to the later checks.
            GemModifierData data = DataManager<GemModifierDataManager, GemModifierData>.Instance.GetData(value.ToString(), true);
            if (data != null)
            {
                return data.DisplayName;
            }
        }
        if (value.GetType() == typeof(GemType))
        {
            GemData gemData = DataManager<GemDataManager, GemData>.Instance.GetDataByGemType((GemType)value);
            if (gemData != null)
            {
                return gemData.DisplayName;
            }
        }
        // The negated short is promoted to int before formatting, which does not change the
        // printed digits.
        if (negate)
        {
            if (value.GetType() == typeof(int))
            {
                return (-(int)value).ToString();
            }
            if (value.GetType() == typeof(float))
            {
                return (-(float)value).ToString();
            }
            if (value.GetType() == typeof(double))
            {
                return (-(double)value).ToString();
            }
            if (value.GetType() == typeof(short))
            {
                return (-(short)value).ToString();
            }
            if (value.GetType() == typeof(long))
            {
                return (-(long)value).ToString();
            }
            if (value.GetType() == typeof(bool))
            {
                return (!(bool)value).ToString();
            }
        }
        // Anything unmatched, including enum values without data, prints with its own ToString.
        return value.ToString();
    }

    /// <summary>
    /// Whitelist for the first GetTriggerScriptParam argument, checked before any lookup.
    /// </summary>
    private static readonly string[] validParam1Names = new string[] { "GemModifierParam1", "GemModifierParam2" };

    /// <summary>
    /// Whitelist for the second argument; a name missing from it produces the invalid parameter 2
    /// message.
    /// </summary>
    private static readonly string[] validParam2Names = new string[] { "Description", "TriggerMinVal1", "TriggerMaxVal1", "TriggerMinVal2", "TriggerMaxVal2", "TriggerMinVal3", "TriggerMaxVal3", "TriggerMinVal4", "TriggerMaxVal4", "TriggerMinVal5", "TriggerMaxVal5", "val1", "val2", "val3", "val4", "val5" };

    public enum AffectedPlayer
    {
        Both,
        Owner,
        Opponent,
        Custom,
        /// <summary>
        /// Everyone shares Both's value, so parsing "Everyone" gives Both and every check treats
        /// the two alike.
        /// </summary>
        Everyone = Both
    }
}
