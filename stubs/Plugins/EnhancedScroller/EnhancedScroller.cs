// Stand-in for EnhancedScroller: a list that asks its delegate for cells, makes one cell view per data index and keeps the scroll position.
using System.Collections.Generic;
using UnityEngine;
using UnityEngine.UI;

namespace EnhancedUI.EnhancedScroller
{
    /// <summary>
    /// Nothing is drawn, so every data index gets its cell view on ReloadData (the real scroller
    /// makes only the visible ones). Sizes come from the delegate; the scroll size is the length of
    /// all cells with spacing and padding less the size of the viewport.
    /// </summary>
    public class EnhancedScroller : MonoBehaviour
    {
        public enum ScrollDirectionEnum
        {
            Vertical,
            Horizontal
        }

        public enum CellViewPositionEnum
        {
            Before,
            After
        }

        public ScrollDirectionEnum scrollDirection;

        public float spacing;

        /// <summary>
        /// Padding around the cells, in the direction of the scroll.
        /// </summary>
        public RectOffset mPaddingResource = new RectOffset();

        /// <summary>
        /// Called with the normalized position and the scroll position whenever the position
        /// changes.
        /// </summary>
        public ScrollerScrolledDelegate scrollerScrolled;

        private IEnhancedScrollerDelegate _delegate;
        private ScrollRect _scrollRect;
        private GameObject _container;
        private float _scrollPosition;
        private float _scrollSize;
        private readonly List<float> _cellOffsets = new List<float>();
        private readonly List<float> _cellSizes = new List<float>();
        private readonly List<EnhancedScrollerCellView> _activeCellViews = new List<EnhancedScrollerCellView>();
        private readonly List<EnhancedScrollerCellView> _recycledCellViews = new List<EnhancedScrollerCellView>();

        public IEnhancedScrollerDelegate Delegate
        {
            get { return _delegate; }
            set { _delegate = value; }
        }

        public RectOffset Padding
        {
            get { return mPaddingResource; }
        }

        public ScrollRect scrollRect
        {
            get
            {
                if (_scrollRect == null)
                {
                    _scrollRect = GetComponent<ScrollRect>();
                }
                return _scrollRect;
            }
        }

        /// <summary>
        /// The object that holds the cell views: the scroll rect's content, or a child made for it.
        /// </summary>
        public GameObject GetContainer
        {
            get
            {
                if (_container == null)
                {
                    if (scrollRect != null && scrollRect.content != null)
                    {
                        _container = scrollRect.content.gameObject;
                    }
                    else
                    {
                        _container = new GameObject("Container", typeof(RectTransform));
                        _container.transform.SetParent(transform, false);
                        if (scrollRect != null)
                        {
                            scrollRect.content = _container.GetComponent<RectTransform>();
                        }
                    }
                }
                return _container;
            }
        }

        /// <summary>
        /// The object that bounds the container (its parent).
        /// </summary>
        public GameObject GetContainerRoot
        {
            get
            {
                Transform parent = GetContainer.transform.parent;
                return parent != null ? parent.gameObject : gameObject;
            }
        }

        /// <summary>
        /// How far the list can scroll; negative by the free space when all cells fit in the
        /// viewport.
        /// </summary>
        public float ScrollSize
        {
            get { return _scrollSize; }
        }

        public float ScrollPosition
        {
            get { return _scrollPosition; }
            set
            {
                float position = Mathf.Clamp(value, 0f, Mathf.Max(0f, _scrollSize));
                if (position == _scrollPosition)
                {
                    return;
                }
                _scrollPosition = position;
                if (scrollerScrolled != null)
                {
                    scrollerScrolled(this, NormalizedPosition(), _scrollPosition);
                }
            }
        }

        /// <summary>
        /// Recomputes the sizes and the scroll size from the delegate, keeping the cells.
        /// </summary>
        public void Refresh()
        {
            CalculateLayout();
            _scrollPosition = Mathf.Clamp(_scrollPosition, 0f, Mathf.Max(0f, _scrollSize));
        }

        /// <summary>
        /// Recycles all cell views and asks the delegate for a cell view for each data index.
        /// </summary>
        public void ReloadData(bool keepPosition)
        {
            if (scrollRect != null)
            {
                scrollRect.enabled = true;
            }
            for (int i = 0; i < _activeCellViews.Count; i++)
            {
                RecycleCellView(_activeCellViews[i]);
            }
            _activeCellViews.Clear();

            CalculateLayout();
            if (_delegate != null)
            {
                for (int i = 0; i < _cellSizes.Count; i++)
                {
                    EnhancedScrollerCellView cellView = _delegate.GetCellView(this, i, i);
                    if (cellView == null)
                    {
                        continue;
                    }
                    cellView.transform.SetParent(GetContainer.transform, false);
                    cellView.transform.SetAsLastSibling();
                    cellView.active = true;
                    _activeCellViews.Add(cellView);
                }
            }

            _scrollPosition = keepPosition ? Mathf.Clamp(_scrollPosition, 0f, Mathf.Max(0f, _scrollSize)) : 0f;
        }

        /// <summary>
        /// Gives a recycled cell view made from this prefab, or a new copy of it.
        /// </summary>
        public EnhancedScrollerCellView GetCellView(EnhancedScrollerCellView cellPrefab)
        {
            for (int i = 0; i < _recycledCellViews.Count; i++)
            {
                EnhancedScrollerCellView recycled = _recycledCellViews[i];
                if (recycled.prefabName == cellPrefab.name)
                {
                    _recycledCellViews.RemoveAt(i);
                    recycled.gameObject.SetActive(true);
                    return recycled;
                }
            }
            GameObject go = Instantiate(cellPrefab.gameObject, GetContainer.transform);
            go.SetActive(true);
            EnhancedScrollerCellView cellView = go.GetComponent<EnhancedScrollerCellView>();
            cellView.prefabName = cellPrefab.name;
            return cellView;
        }

        /// <summary>
        /// The scroll position at which the cell starts (Before) or ends (After).
        /// </summary>
        public float GetScrollPositionForCell(int dataIndex, CellViewPositionEnum insertPosition)
        {
            if (_cellSizes.Count == 0 || dataIndex < 0)
            {
                return 0f;
            }
            if (dataIndex >= _cellSizes.Count)
            {
                return Mathf.Max(0f, _scrollSize);
            }
            float position = _cellOffsets[dataIndex];
            if (insertPosition == CellViewPositionEnum.After)
            {
                position += _cellSizes[dataIndex];
            }
            return position;
        }

        public void JumpToEnd()
        {
            ScrollPosition = Mathf.Max(0f, _scrollSize);
        }

        /// <summary>
        /// Shows the given cell at the start and stops the player from scrolling until the next
        /// ReloadData.
        /// </summary>
        public void LockScrollInTutorial(int dataIndex)
        {
            ScrollPosition = GetScrollPositionForCell(dataIndex, CellViewPositionEnum.Before);
            if (scrollRect != null)
            {
                scrollRect.enabled = false;
            }
        }

        /// <summary>
        /// The game objects of the cell views in use, in data order.
        /// </summary>
        public GameObject[] GetActiveCells()
        {
            GameObject[] cells = new GameObject[_activeCellViews.Count];
            for (int i = 0; i < cells.Length; i++)
            {
                cells[i] = _activeCellViews[i].gameObject;
            }
            return cells;
        }

        private void RecycleCellView(EnhancedScrollerCellView cellView)
        {
            if (cellView == null)
            {
                return;
            }
            cellView.active = false;
            cellView.gameObject.SetActive(false);
            _recycledCellViews.Add(cellView);
        }

        private void CalculateLayout()
        {
            _cellOffsets.Clear();
            _cellSizes.Clear();
            bool vertical = scrollDirection == ScrollDirectionEnum.Vertical;
            float offset = vertical ? mPaddingResource.top : mPaddingResource.left;
            int count = _delegate != null ? _delegate.GetNumberOfCells(this) : 0;
            for (int i = 0; i < count; i++)
            {
                float size = _delegate.GetCellViewSize(this, i);
                _cellOffsets.Add(offset);
                _cellSizes.Add(size);
                offset += size + (i < count - 1 ? spacing : 0f);
            }
            offset += vertical ? mPaddingResource.bottom : mPaddingResource.right;

            float viewport = 0f;
            RectTransform rect = transform as RectTransform;
            if (rect != null)
            {
                viewport = vertical ? rect.rect.height : rect.rect.width;
            }
            _scrollSize = offset - viewport;
        }

        private Vector2 NormalizedPosition()
        {
            float normalized = _scrollSize > 0f ? _scrollPosition / _scrollSize : 0f;
            return scrollDirection == ScrollDirectionEnum.Vertical ? new Vector2(0f, 1f - normalized) : new Vector2(normalized, 0f);
        }
    }
}
