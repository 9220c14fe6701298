/*
 * Turns a badge effect into a number for one query. Each public static method reads its inputs
 * from a dictionary, such as the one BadgeItem.CallScriptFunction fills before calling the method
 * by name. Each returns 0 unless the effect's GemType matches the stat or gem being asked about.
 */
using System.Collections.Generic;

public class BadgeEffectScript
{
    public static float StatFlat(Dictionary<string, object> values)
    {
        float effect = 0;

        // Indexing a missing key throws, so "WrestlerStat" must arrive through the caller's extra
        // parameters.
        GemType effectType = (GemType)values["EffectType"];
        float val = (float)values["val"];
        WrestlerStat wrestlerStat = (WrestlerStat)values["WrestlerStat"];

        if (wrestlerStat == PlayerState.GetWrestlerStatForGemType(effectType))
        {
            effect += val;
        }

        return effect;
    }


    public static float StatPercent(Dictionary<string, object> values)
    {
        float effect = 0;

        PlayerState currentPlayer = (PlayerState)values["CurrentPlayer"];
        GemType effectType = (GemType)values["EffectType"];
        float val = (float)values["val"];
        WrestlerStat wrestlerStat = (WrestlerStat)values["WrestlerStat"];

        if (currentPlayer != null && wrestlerStat == PlayerState.GetWrestlerStatForGemType(effectType))
        {
            // Percent of the player's base stat: a base of 80 with val 25 gives 80 * 25 * 0.01 =
            // 20.
            effect += currentPlayer.GetBaseStatForGemType(effectType) * val * 0.01f;
        }

        return effect;
    }


    public static float GemWeight(Dictionary<string, object> values)
    {
        float effect = 0;

        GemType effectType = (GemType)values["EffectType"];
        float val = (float)values["val"];
        // "GemType" also has to come from the caller's extra parameters.
        GemType gemType = (GemType)values["GemType"];

        if (effectType == gemType)
        {
            effect += val;
        }

        return effect;
    }

    public static float ExtraEnergyPercent(Dictionary<string, object> values)
    {
        float effect = 0;
        GemType effectType = (GemType)values["EffectType"];
        float val = (float)values["val"];
        GemType gemType = (GemType)values["GemType"];

        if (effectType == gemType)
        {
            effect += val;
        }

        return effect;
    }
}
