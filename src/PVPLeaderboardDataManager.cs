/*
 * Loads PVP league data from Blueprints/db_PVPLeaderboard.json and returns the entry at the last
 * index.
 */
using System.IO;

public class PVPLeaderboardDataManager : DataManager<PVPLeaderboardDataManager, PVPLeaderboardData>
{
    protected override string BuildFilePath()
    {
        return Path.Combine("Blueprints", "db_PVPLeaderboard.json");
    }

    public PVPLeaderboardData GetLastLeague()
    {
        return GetDatabase()[GetDataCount() - 1];
    }
}
