/*
 * Holds one faction's row on a feud leaderboard, read by key from a dictionary holding rank, name,
 * symbol, level, member count and score, or given neutral defaults by the parameterless
 * constructor.
 */
using System.Collections.Generic;
using MisaFen;

public class FactionFeudLeaderboardEntryData {
    public string faction_id;
    public int rank;
    public string name;
    public string logo;
    public int level;
    public int membercount;
    public int score;
    public int playerRank;

    public FactionFeudLeaderboardEntryData() {
        this.faction_id = "default";
        this.rank = 0;
        this.name = string.Empty;
        this.logo = string.Empty;
        this.level = 0;
        this.membercount = 0;
        this.score = 0;
        this.playerRank = 0;
    }

    /// <summary>
    /// playerRank is not read from the dictionary and stays 0 until the leaderboard screen writes
    /// the player's faction rank into it.
    /// </summary>
    public FactionFeudLeaderboardEntryData(Dictionary<string, object> dict) {
        this.faction_id = TFUtils.LoadString(dict, "name");
        this.rank       = TFUtils.LoadInt(dict, "rank");
        this.name       = TFUtils.LoadString(dict, "name");
        this.logo       = TFUtils.LoadString(dict, "syndicate_symbol");
        this.level      = TFUtils.LoadInt(dict, "syndicate_level");
        this.membercount= TFUtils.LoadInt(dict, "member_count");
        this.score      = TFUtils.LoadInt(dict, "score");
    }
}
