using EnhancedUI.EnhancedScroller;

/// <summary>
/// Cell view for a scroller tile.
/// </summary>
public class ScrollerTileCellView : EnhancedScrollerCellView
{
    public ScrollerDataBase data;

    /// <summary>
    /// Assigns the data and lets it populate the cell.
    /// </summary>
    /// <param name="_data">Data.</param>
    public void SetData(ScrollerDataBase _data)
    {
        data = _data;
        // The callback is optional; without it the cell only keeps the data reference.
        if (data.DataPopulateCallback != null)
        {
            data.DataPopulateCallback(this, data, gameObject);
        }
    }
}
