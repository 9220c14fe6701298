using UnityEngine;
using EnhancedUI.EnhancedScroller;
using MisaFen;

/// <summary>
/// Base scroller delegate with a fixed TileSize per cell and a single cell prefab.
/// </summary>
public class ScrollerController : MonoBehaviour, IEnhancedScrollerDelegate
{
    public EnhancedScroller myScroller;
    [SerializeField]
    protected bool keepPositionOnReset = false;

    //Cell References
    [SerializeField]
    private ScrollerTileCellView CellViewPrefab;
    [SerializeField]
    private string CellViewPrefabName;
    [SerializeField]
    private Vector2 TileSize;

    //Data Array
    protected ScrollerDataBase[] data;

    /// <summary>
    /// Retrieve scroller fixed tile size.
    /// </summary>
    public Vector2 GetTileSize
    {
        get { return TileSize; }
    }

    public void SetCellViewPrefab(GameObject prefab)
    {
        CellViewPrefab = prefab.GetComponent<ScrollerTileCellView>();
        // Clearing the name stops the lazy getter from replacing this prefab with a lookup by
        // name.
        CellViewPrefabName = string.Empty;
    }

    public void SetCellViewPrefab(string prefabName)
    {
        CellViewPrefabName = prefabName;
        mIsCellViewPrefabInit = false;
    }

    private bool mIsCellViewPrefabInit = false;
    public ScrollerTileCellView _CellViewPrefab
    {
        get
        {
            // The name is resolved on first read, and again after a new name is set.
            if(!mIsCellViewPrefabInit)
            {
                if(!string.IsNullOrEmpty(CellViewPrefabName))
                {
                    CellViewPrefab = UIPrefabs.GetPrefabComponent<ScrollerTileCellView>(CellViewPrefabName);
                }
                mIsCellViewPrefabInit = true;
            } 
            return CellViewPrefab;
        }
    }

    //Get Scroller Position
    public float GetScrollerPos()
    {
        return myScroller.ScrollPosition;
    }

    //Set Scroller Position
    public void SetScrollerPos(float _pos)
    {
        myScroller.ScrollPosition = _pos;
    }

    /// <summary>
    /// Scrolls to center a cell.
    /// </summary>
    /// <param name="_cell">Cell.</param>
    public virtual void CenteringCell(ScrollerDataBase _cell)
    {
        // IndexOf returns -1 for a missing cell, which gives a negative offset.
        int index = data.IndexOf(_cell);
        float offset = 0f;
        switch (myScroller.scrollDirection)
        {
            case EnhancedScroller.ScrollDirectionEnum.Horizontal:
                {
                    // Fixed-size cells: the offset is index times tile size, so cell 3 with
                    // 120-unit tiles starts at 360.
                    offset = index * TileSize.x;
                    break;
                }
            case EnhancedScroller.ScrollDirectionEnum.Vertical:
                {
                    offset = index * TileSize.y;
                    break;
                }
            default:
                break;
        }

        //make sure the offset doesn't exceed content's size
        if (myScroller.scrollRect.content)
        {
            RectTransform rect = myScroller.transform as RectTransform;
            RectTransform content = myScroller.scrollRect.content;
            switch (myScroller.scrollDirection)
            {
                case EnhancedScroller.ScrollDirectionEnum.Horizontal:
                    {
                        break;
                    }
                case EnhancedScroller.ScrollDirectionEnum.Vertical:
                    {
                        // Vertical offsets are capped at content minus viewport height so the list
                        // does not scroll past its end.
                        float max = content.GetSize().y - rect.GetSize().y;
                        if (offset > max)
                        {
                            offset = max;
                        }
                        break;
                    }
                default:
                    break;
            }
        }

        myScroller.ScrollPosition = offset;
    }

    /// <summary>
    /// Retrieves the container boundaries.
    /// </summary>
    public GameObject GetContainerRoot
    {
        get
        {
            return myScroller.GetContainerRoot;
        }
    }

    /// <summary>
    /// Sets the data to display.
    /// </summary>
    /// <param name="_data">Data.</param>
    public virtual void SetData(ScrollerDataBase[] _data)
    {
        data = _data;
    }

    /// <summary>
    /// Retrieves the displayed data.
    /// </summary>
    public ScrollerDataBase[] GetData()
    {
        return data;
    }

    /// <summary>
    /// Retrieves the active cells.
    /// </summary>
    /// <returns>The array of active cells.</returns>
    public GameObject[] GetActiveCells()
    {
        if (myScroller == null)
            return null;

        return myScroller.GetActiveCells();
    }

    /// <summary>
    /// Refreshes the container.
    /// </summary>
    public void Reset()
    {
        Reset(keepPositionOnReset);
    }

    public virtual void Reset(bool keepPosition)
    {
        // Nothing reloads until SetData has supplied an array.
        if (data != null)
        {
            myScroller.Refresh();
            myScroller.Delegate = this;
            myScroller.ReloadData(keepPosition);

            // Lock scroller in tutorial if tutorial is not complete
            if (!Singleton<TutorialController>.Instance.IsFTUEComplete())
            {
                myScroller.LockScrollInTutorial(0);
            }
        }
    }

    /// <summary>
    /// Retrieves the number of cells to display.
    /// </summary>
    /// <param name="scroller">Scroller.</param>
    /// <returns>The number of cells that should be shown in the scroller.</returns>
    public int GetNumberOfCells(EnhancedScroller scroller)
    {
        // Data must be set before the scroller asks for the count, otherwise this throws.
        return data.Length;
    }

    public virtual void SetTileSize(Vector2 newSize)
    {
        TileSize = newSize;
    }

    public virtual void SetTileSize(float newX, float newY)
    {
        TileSize.x = newX;
        TileSize.y = newY;
    }

    /// <summary>
    /// Retrieves the cell size based on the scrolling direction.
    /// </summary>
    /// <param name="scroller">Scroller.</param>
    /// <param name="dataIndex">Data index.</param>
    /// <returns>The cell view size.</returns>
    public virtual float GetCellViewSize(EnhancedScroller scroller, int dataIndex)
    {
        return (myScroller.scrollDirection == EnhancedScroller.ScrollDirectionEnum.Horizontal) ? TileSize.x : TileSize.y;
    }

    public virtual float GetCellViewWidth(EnhancedScroller scroller, int dataIndex)
    {
        return TileSize.x;
    }

    public virtual float GetCellViewHeight(EnhancedScroller scroller, int dataIndex)
    {
        return TileSize.y;
    }

    public virtual EnhancedScrollerCellView GetCellView(EnhancedScroller scroller, int dataIndex, int cellIndex)
    {
        ScrollerTileCellView cellView = scroller.GetCellView(_CellViewPrefab) as ScrollerTileCellView;
        cellView.cellIndex = cellIndex;
        cellView.dataIndex = dataIndex;
        cellView.SetData(data[dataIndex]);


        return cellView;
    }
}

/// <summary>
/// Data base for scroller tile.
/// </summary>
public class ScrollerDataBase
{
    public delegate void DataPopulateDelegate(EnhancedScrollerCellView cellview, ScrollerDataBase data, GameObject go);
    public DataPopulateDelegate DataPopulateCallback;
}
