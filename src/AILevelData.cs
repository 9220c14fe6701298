using System.Collections.Generic;
using MisaFen;

public class AILevelData : LoadableData
{
    public enum AffectedPlayer
    {
        Both,
        Owner,
        Opponent,
        Custom,
    }

    /// <summary>
    /// How far the AI lookahead checks when evaluating boards
    /// </summary>
    public int LookaheadLevel { get; private set; }

    /// <summary>
    /// Percentage of HP remaining that causes the AI to favor a self-tag
    /// </summary>
    public float TagHPThresholdPercent_Self { get; private set; }

    /// <summary>
    /// Percentage of HP remaining that causes the AI to favor a partner tag
    /// </summary>
    public float TagHPThresholdPercent_Partner { get; private set; }

    public int FiveMatchPriority { get; private set; }

    /// <summary>
    /// Chance of selecting the enemy with highest damage potential
    /// </summary>
    public float HighestDamageChancePercent { get; private set; }

    /// <summary>
    /// Priorities for each gem modifier that affects self
    /// </summary>
    public Dictionary<GemModifier, int> GemModifierPriority_AffectsSelf { get; private set; }

    /// <summary>
    /// Priorities for each gem modifier that affects the opponent
    /// </summary>
    public Dictionary<GemModifier, int> GemModifierPriority_AffectsOpponent { get; private set; }

    /// <summary>
    /// Any key missing from the row falls back to zero or an empty ID, so a sparse row yields an AI
    /// with every setting off.
    /// </summary>
    public override void Populate(Dictionary<string, object> dict)
    {
        ID = TFUtils.LoadString(dict, "AILevel", string.Empty);
        LookaheadLevel = TFUtils.LoadInt(dict, "LookaheadLevel", 0);
        TagHPThresholdPercent_Self = TFUtils.LoadFloat(dict, "TagHPThresholdPercent_Self", 0f);
        TagHPThresholdPercent_Partner = TFUtils.LoadFloat(dict, "TagHPThresholdPercent_Partner", 0f);
        FiveMatchPriority = TFUtils.LoadInt(dict, "FiveMatchPriority", 0);
        HighestDamageChancePercent = TFUtils.LoadFloat(dict, "HighestDamageChancePercent", 0f);

        GemModifierPriority_AffectsSelf = new Dictionary<GemModifier, int>();
        GemModifierPriority_AffectsOpponent = new Dictionary<GemModifier, int>();
        // Only modifiers that have a column in the row get an entry. The getters below return zero
        // for the rest, so a missing column and an explicit zero behave the same.
        foreach (GemModifier modifier in System.Enum.GetValues(typeof(GemModifier)))
        {
            // skip None
            if (modifier == GemModifier.None)
                continue;

            // priority for AffectsSelf
            string key = $"{modifier.ToString()}_AIPriority_AffectsSelf";
            if (dict.ContainsKey(key))
            {
                int priority = TFUtils.LoadInt(dict, key, 0);
                GemModifierPriority_AffectsSelf[modifier] = priority;
            }

            // priority for AffectsOpponent
            key = $"{modifier.ToString()}_AIPriority_AffectsOpponent";
            if (dict.ContainsKey(key))
            {
                int priority = TFUtils.LoadInt(dict, key, 0);
                GemModifierPriority_AffectsOpponent[modifier] = priority;
            }
        }
    }

    /// <summary>
    /// Returns zero for any modifier with no loaded entry. Call only after Populate, since the
    /// dictionary is null before then.
    /// </summary>
    public int GetGemModifierPriority_AffectsSelf(GemModifier modifier)
    {
        if (GemModifierPriority_AffectsSelf.ContainsKey(modifier))
            return GemModifierPriority_AffectsSelf[modifier];

        return 0;
    }

    public int GetGemModifierPriority_AffectsOpponent(GemModifier modifier)
    {
        if (GemModifierPriority_AffectsOpponent.ContainsKey(modifier))
            return GemModifierPriority_AffectsOpponent[modifier];

        return 0;
    }
}
