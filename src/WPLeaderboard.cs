// WPLeaderboard.cs

using System.Collections.Generic;
using JsonFx.Json;

/// <summary>
/// Leaderboard rows together with the player's own rank, which is held apart from the list.
/// </summary>
public class WPLeaderboard
{
    public List<WPLeaderboardEntry>       leaderboard;
    public int                            myrank;
}

/// <summary>
/// One row with player and alliance names and ids, rank point values, rank and league.
/// </summary>
public class WPLeaderboardEntry
{
    public string playername;
    public string alliancename;
    public int    rankpoint;
    public int    rankpointdelta;
    public int    rank;
    public string currentleague;
    public string playerId;
    public string allianceId;
}
