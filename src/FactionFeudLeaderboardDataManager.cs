/*
 * Loads the faction feud leaderboard blueprint file and groups its rows into leaderboards with
 * tiers. The constructor registers five other data managers as dependencies. ParseRows walks the
 * rows in order, carrying the last leaderboard forward so that continuation rows add further tiers
 * to it.
 */
using MisaFen;
using System.Collections.Generic;
using System.IO;

public class FactionFeudLeaderboardDataManager : DataManager<FactionFeudLeaderboardDataManager, FactionFeudLeaderboardData> {
    public FactionFeudLeaderboardDataManager() {
        AddDependency(BoostDataManager.Instance);
        AddDependency(BadgeDataManager.Instance);
        AddDependency(PosterDataManager.Instance);
        AddDependency(CurrencyDataManager.Instance);
        AddDependency(GachaPoolDataManager.Instance);
    }

    protected override string BuildFilePath() {
        return Path.Combine("Blueprints", "db_FactionWarsLeaderboards.json");
    }

    /// <summary>
    /// Blank lines only have "^" as the ID. That means that it is for the same leaderboard,
    /// but different tier.
    /// </summary>
    protected override void ParseRows(List<object> jlist) {
        FactionFeudLeaderboardData leaderboard = null;

        foreach(object obj in jlist) {
            var row = (Dictionary<string, object>)obj;

            var id = MisaFen.TFUtils.LoadString(row, FactionFeudLeaderboardData.IDKey);
            // For IDs L1, ^, ^, L2, leaderboard L1 gets three tiers and L2 one; a leading ^ with
            // no leaderboard yet is skipped, and a repeated real ID appends tiers to the existing
            // leaderboard instead of creating another.
            if(id == "^") {
                if(leaderboard == null) { // improperly formatted JSON.
                    continue;
                }
            }
            else if(!Database.TryGetValue(id, out leaderboard)) {
                string gate = TFUtils.TryLoadString(row, FactionFeudLeaderboardData.gateKey);
                leaderboard = new FactionFeudLeaderboardData(id, gate);
                this.AddToDatabase(leaderboard, row);
            }

            if (leaderboard != null) {
                leaderboard.AddTier(row);
            }
        }
    }
}
