/*
 * Sizes each credits cell by its CreditsTileData height, for both size queries. An index past the
 * data array, or no data at all, gives a size of 0.
 */
using UnityEngine;
using EnhancedUI.EnhancedScroller;

public class CreditsScrollerController : ScrollerController {


    public override float GetCellViewSize(EnhancedScroller scroller, int dataIndex) {
        return GetCellViewHeight(scroller, dataIndex); 
    }

    public override float GetCellViewHeight(EnhancedScroller scroller, int dataIndex) {
        if (data == null || data.Length <= dataIndex) {
            return 0;
        }
        CreditsTileData _data = data[dataIndex] as CreditsTileData;

        return _data.height;
    }
}
