using EnhancedUI.EnhancedScroller;
using UnityEngine.UI;

public class RBERewardsScrollerController : MultiViewScrollerController
{
	/// <summary>
	/// minHeight is set on the shared layout template before measuring, so that each cell reports
	/// its own row-based height.
	/// </summary>
	public override float GetCellViewHeight(EnhancedScroller scroller, int dataIndex)
	{
		RBERewardTileCell obj = data[dataIndex] as RBERewardTileCell;
		ScrollerTileCellView autoLayoutCellView = GetAutoLayoutCellView(obj.GetPrefabName());
		LayoutElement component = autoLayoutCellView.GetComponent<LayoutElement>();
		component.minHeight = obj.Height;
		float cellViewHeight = base.GetCellViewHeight(scroller, dataIndex);
		return cellViewHeight;
	}
}
