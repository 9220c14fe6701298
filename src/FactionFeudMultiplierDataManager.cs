/*
 * Loads talent-threshold multiplier rows from db_FactionWarsMultipliers.json and picks the row
 * that a given talent qualifies for.
 */
using System.IO;

public class FactionFeudMultiplierDataManager : DataManager<FactionFeudMultiplierDataManager, FactionFeudMultiplierData>
{
    protected override string BuildFilePath()
    {
        return Path.Combine("Blueprints", "db_FactionWarsMultipliers.json");
    }

    /// <summary>
    /// Multiplier of the highest talent threshold the talent reaches; 1 below every threshold.
    /// </summary>
    public float GetMultiplier(int talent)
    {
        FactionFeudMultiplierData best = null;
        foreach (FactionFeudMultiplierData data in DatabaseArray)
        {
            // Row order does not matter. With thresholds 100 (×1.2) and 200 (×1.5), talent 150
            // gets 1.2 and talent 250 gets 1.5.
            if (talent >= data.MinTalent && (best == null || data.MinTalent > best.MinTalent))
            {
                best = data;
            }
        }
        return best == null ? 1f : best.Multiplier;
    }
}
