/*
 * Holds one member's row in a faction's feud leaderboard (rank, name, level, role and score), read
 * from a dictionary by key or defaulted to zero and empty strings.
 */
using System.Collections.Generic;
using MisaFen;

public class FactionFeudLeaderboardMemberEntryData {
    public int rank;
    public string name;
    public int level;
    public string role;
    public int score;

    public FactionFeudLeaderboardMemberEntryData() {
        this.rank = 0;
        this.name = string.Empty;
        this.level = 0;
        this.role = string.Empty;
        this.score = 0;
    }

    public FactionFeudLeaderboardMemberEntryData(Dictionary<string, object> dict) {
        this.rank    = TFUtils.LoadInt(dict, "rank");
        this.name    = TFUtils.LoadString(dict, "name");
        this.level   = TFUtils.LoadInt(dict, "level");
        this.role    = TFUtils.LoadString(dict, "role");
        this.score   = TFUtils.LoadInt(dict, "score");
    }
}
