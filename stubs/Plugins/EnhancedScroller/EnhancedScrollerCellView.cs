// Stand-in for EnhancedScroller: the base of the cell views that an EnhancedScroller lays out.
using UnityEngine;

namespace EnhancedUI.EnhancedScroller
{
    /// <summary>
    /// A cell made from a prefab; the scroller sets the indexes and whether the cell is in use.
    /// </summary>
    public class EnhancedScrollerCellView : MonoBehaviour
    {
        /// <summary>
        /// Index of the data item the cell shows.
        /// </summary>
        public int dataIndex;

        /// <summary>
        /// Index of the cell among the scroller's cells.
        /// </summary>
        public int cellIndex;

        /// <summary>
        /// True while the scroller shows the cell, false while it waits for reuse.
        /// </summary>
        public bool active;

        /// <summary>
        /// Name of the prefab the cell was made from, so that it is only reused for that prefab.
        /// </summary>
        internal string prefabName;
    }
}
