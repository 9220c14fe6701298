/*
 * Holds one reward tier's layout data for the scroller and derives the cell's height from its
 * reward count and panel mode.
 */
using EnhancedUI.EnhancedScroller;

public class RBERewardTileCell : MultiViewScrollerData
{
	public int index;

	public RBEBoardEntry BoardEntry;

	public RBEPanelMode PanelMode;

	public int RewardCount;

	public float RewardTileHeight;

	public int ColumnCount;

	public string prefabName;

	public float titleBarHeight = 37f;

	/// <summary>
	/// Milestone mode adds one row to RewardCount / ColumnCount, e.g. 3 rewards in 1 column gives
	/// 4. Leaderboard mode rounds up, e.g. 3 rewards in 2 columns gives 2, and 0 rewards gives 1.
	/// Other modes give 0, and a ColumnCount of 0 throws DivideByZeroException.
	/// </summary>
	public int rowCount
	{
		get
		{
			int result = 0;
			if (PanelMode == RBEPanelMode.Milestone)
			{
				result = RewardCount / ColumnCount + 1;
			}
			else if (PanelMode == RBEPanelMode.Leaderboard)
			{
				result = (RewardCount - 1) / ColumnCount + 1;
			}
			return result;
		}
	}

	/// <summary>
	/// e.g. 4 rows of 136 plus the 37 title bar gives 581.
	/// </summary>
	public float Height => rowCount * RewardTileHeight + titleBarHeight;

	public override string GetPrefabName()
	{
		return prefabName;
	}
}
