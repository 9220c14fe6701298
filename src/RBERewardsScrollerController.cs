/*
 * Sizes each reward cell by writing the cell's computed Height into the auto-layout template's
 * minimum height before the base controller measures it.
 */
using EnhancedUI.EnhancedScroller;
using UnityEngine.UI;

public class RBERewardsScrollerController : MultiViewScrollerController
{
	public override float GetCellViewHeight(EnhancedScroller scroller, int dataIndex)
	{
		RBERewardTileCell cell = data[dataIndex] as RBERewardTileCell;
		ScrollerTileCellView autoLayoutCellView = GetAutoLayoutCellView(cell.GetPrefabName());
		LayoutElement layoutElement = autoLayoutCellView.GetComponent<LayoutElement>();
		layoutElement.minHeight = cell.Height;
		return base.GetCellViewHeight(scroller, dataIndex);
	}
}
