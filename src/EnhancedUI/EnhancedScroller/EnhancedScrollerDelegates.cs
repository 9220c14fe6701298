/*
 * UnityEngine supplies the Vector2 passed to the scrolled callback. Declares callbacks for cell
 * visibility changes and scrolling, plus the data source interface a scroller queries for the cell
 * count, per-index sizes and cell views.
 */
using UnityEngine;

namespace EnhancedUI.EnhancedScroller
{
    public delegate void CellViewVisibilityChangedDelegate(EnhancedScrollerCellView cellView);

    public delegate void ScrollerScrolledDelegate(EnhancedScroller scroller, Vector2 val, float scrollPosition);

    public interface IEnhancedScrollerDelegate
    {
        int GetNumberOfCells(EnhancedScroller scroller);
        float GetCellViewSize(EnhancedScroller scroller, int dataIndex);
        float GetCellViewWidth(EnhancedScroller scroller, int dataIndex);
        float GetCellViewHeight(EnhancedScroller scroller, int dataIndex);
        /// <summary>
        /// The data index and the cell index are passed separately, so the same cell view may be
        /// asked for with different pairs.
        /// </summary>
        EnhancedScrollerCellView GetCellView(EnhancedScroller scroller, int dataIndex, int cellIndex);
    }
}
