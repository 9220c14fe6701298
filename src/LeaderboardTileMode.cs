/// <summary>
/// What a leaderboard tile lists.
/// </summary>
public enum LeaderboardTileMode
{
    Leaderboard,
    FameScores,
    FeudFaction,
    FeudMember,
}
