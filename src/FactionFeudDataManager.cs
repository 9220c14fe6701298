/*
 * Loads faction feud records from Blueprints/db_FactionWars.json, and registers the slot template
 * and leaderboard managers as dependencies for FactionFeudData.Populate.
 */
using System.IO;

public class FactionFeudDataManager : DataManager<FactionFeudDataManager, FactionFeudData>
{
    public FactionFeudDataManager() : base()
    {
        AddDependency(DataManager<FightCardSlotTemplateDataManager, FightCardSlotTemplateData>.Instance);
        AddDependency(DataManager<FactionFeudLeaderboardDataManager, FactionFeudLeaderboardData>.Instance);
    }
    protected override string BuildFilePath()
    {
        return Path.Combine("Blueprints", "db_FactionWars.json");
    }
}
