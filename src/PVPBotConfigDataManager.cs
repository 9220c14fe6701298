/*
 * Loads the bot configuration table and answers whether a rarity is allowed for a given SSGroupID.
 */
using System.IO;

public class PVPBotConfigDataManager : DataManager<PVPBotConfigDataManager, PVPBotConfigData>
{
    protected override string BuildFilePath()
    {
        return Path.Combine("Blueprints", "db_PVPBotConfig.json");
    }

    /// <summary>
    /// Uses the first row with a matching ID, and the bounds are inclusive. With min 2 and max 4,
    /// rarity 4 returns true and 5 returns false. An unknown group returns false.
    /// </summary>
    public bool IsValidForPVP(string ssGroupID, int rarity)
    {
        PVPBotConfigData winner = GetDatabase().Find(delegate(PVPBotConfigData m) { return (m.ID == ssGroupID); });
        if (winner != null && rarity >= winner.RarityMin && rarity <= winner.RarityMax)
        {
            return true;
        }
        return false;
    }
}
