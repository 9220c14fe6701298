/*
 * Loads gem modifier records from Blueprints/db_GemModifier.json and registers the gem data
 * manager as a dependency. Trap modifiers count as visible only when player 0 owns them, all
 * others always.
 */
using System.IO;

public class GemModifierDataManager : DataManager<GemModifierDataManager, GemModifierData>
{
    public GemModifierDataManager()
    {
        AddDependency(DataManager<GemDataManager, GemData>.Instance);
    }

    protected override string BuildFilePath()
    {
        return Path.Combine("Blueprints", "db_GemModifier.json");
    }

    public static bool IsGemModifierVisible(GemModifier gemModifier, int ownerPlayerIndex)
    {
        if (gemModifier != GemModifier.Trap)
        {
            return true;
        }
        return ownerPlayerIndex == 0;
    }
}
