/*
 * Scroller data item that carries one battle log entry to its tile.
 */
using EnhancedUI.EnhancedScroller;

public class PVPBattleLogTileCell : ScrollerDataBase
{
	public WPBattleLogEntry Entry;
}
