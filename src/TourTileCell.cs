/*
 * Scroller data item for one tour tile. BossWrestler is null unless a boss is assigned.
 */
using System;
using EnhancedUI.EnhancedScroller;

public class TourTileCell : ScrollerDataBase
{
	public int Index;
    public StarProgress Progress;
    public LeagueData League;
	public WrestlerData BossWrestler = null;
    public int RecommendedTalentScore;
    public string BGTheme;
}
