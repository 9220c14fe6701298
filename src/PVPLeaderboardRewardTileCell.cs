/// <summary>
/// Scroller data item that carries one PVPLeaderboardEntry for a reward tile.
/// </summary>
public class PVPLeaderboardRewardTileCell : ScrollerDataBase 
{
	public PVPLeaderboardEntry Entry;
}
