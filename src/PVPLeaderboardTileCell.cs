/// <summary>
/// Scroller data item that carries one WPLeaderboardEntry for a leaderboard row.
/// </summary>
public class PVPLeaderboardTileCell : ScrollerDataBase
{
    public WPLeaderboardEntry Entry;
}
