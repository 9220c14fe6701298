/*
 * Sizes and spawns scroller cells whose prefab is chosen per data item, so one scroller can mix
 * tiles of different lengths along the scroll axis. The scroller asks GetCellViewSize for each
 * index. GetCacheSize answers from a size cache, or it measures the item by filling one hidden
 * instance of its prefab under a separate layout root and rebuilding that root's layout. Reset
 * turns the layout root on around ReloadData so the measuring happens while the root is active,
 * then turns it off. CenteringCell reuses the same cached sizes to add up the length of every item
 * before the target.
 */
using System.Collections;
using System.Collections.Generic;
using UnityEngine;
using EnhancedUI.EnhancedScroller;
using MisaFen;
using UnityEngine.UI;

/// <summary>
/// This does not work individually, it needs to be inside prefab game
/// object and in the inspector, assign the appropriate objects
/// </summary>
public abstract class MultiViewScrollerData : ScrollerDataBase
{
	/// <summary>
	/// Name given to UIPrefabs to pick the prefab that both measures and displays this item.
	/// </summary>
	public abstract string GetPrefabName();
}

public class MultiViewScrollerController : ScrollerController
{
	/// <summary>
	/// Cap on cached sizes: CacheSize evicts the oldest entry once an add brings the count to this
	/// value, so the cache holds at most 999 entries.
	/// </summary>
	private static int CACHE_SIZE = 1000;
	private RectTransform autoLayoutRoot = null;
	/// <summary>
	/// Measured size along the scroll axis, keyed by data item; the queue below records insertion
	/// order for eviction.
	/// </summary>
	private Dictionary<MultiViewScrollerData, float> autoLayoutSizeCache = null;
	private Queue<MultiViewScrollerData> autoLayoutSizeCacheOrder = null;
	/// <summary>
	/// One measuring instance per prefab name, reused for every item that names that prefab.
	/// </summary>
	private Dictionary<string, ScrollerTileCellView> autoLayoutCellViews = null;

	private bool isInit = false;

	public override void CenteringCell(ScrollerDataBase _cell)
	{
		// The offset is the sum of the measured sizes of the items before the target; for example,
		// sizes 100 and 150 ahead of it give a scroll position of 250.
		int index = data.IndexOf(_cell);
		float offset = 0.0f;
		for(int i = 0; i < index; ++i)
		{
			offset += GetCacheSize(data[i] as MultiViewScrollerData);
		}
		myScroller.ScrollPosition = offset;
	}

	public override void Reset(bool keepPosition)
	{
		if (data != null)
		{
			// Refresh runs only on the first Reset that has data; later resets skip it.
			if (!isInit)
			{
				isInit = true;
				myScroller.Refresh();
			}

			// The measuring root is active only while ReloadData asks for cell sizes, and is
			// hidden again right after.
			AutoLayoutRoot.gameObject.SetActive(true);

			myScroller.Delegate = this;
			myScroller.ReloadData(keepPosition);

			// Lock scroller in tutorial if tutorial is not complete
			if (!Singleton<TutorialController>.Instance.IsFTUEComplete())
			{
				myScroller.LockScrollInTutorial(0);
			}
			
			AutoLayoutRoot.gameObject.SetActive(false);
		}
	}

	private RectTransform AutoLayoutRoot
	{
		get
		{
			// The root is created lazily and only while this component still has a transform. It
			// is sized like the scroller and copies the scroller's vertical or horizontal layout
			// group, so measured cells are laid out like the real ones.
			if(autoLayoutRoot == null && this.transform)
			{
				GameObject newl = new GameObject("Auto Layout Root", typeof(RectTransform));
				newl.transform.SetParent(this.transform, false);
				autoLayoutRoot = newl.GetComponent<RectTransform>();
				autoLayoutRoot.SetLocalPositionY(2000);

				autoLayoutRoot.SetWidth(myScroller.GetComponent<RectTransform>().GetWidth());
				autoLayoutRoot.SetHeight(myScroller.GetComponent<RectTransform>().GetHeight());
				if (myScroller.GetComponentInChildren<VerticalLayoutGroup>())
				{
					myScroller.gameObject.CopyComponentInChildren<VerticalLayoutGroup>(newl);
				}
				else if (myScroller.GetComponentInChildren<HorizontalLayoutGroup>())
				{
					myScroller.gameObject.CopyComponentInChildren<HorizontalLayoutGroup>(newl);
				}
			}
			return autoLayoutRoot;
		}
	}

	public ScrollerTileCellView GetAutoLayoutCellView(string prefabName)
	{
		if (autoLayoutCellViews == null)
		{
			autoLayoutCellViews = new Dictionary<string, ScrollerTileCellView>();
		}
		else if (autoLayoutCellViews.ContainsKey(prefabName))
		{
			return autoLayoutCellViews[prefabName];
		}
		// Also reached on the first call, because the dictionary was just created empty.
		ScrollerTileCellView retVal = AutoLayoutRoot.InstantiateAsChild(UIPrefabs.GetPrefab(prefabName)).GetComponent<ScrollerTileCellView>();
		autoLayoutCellViews.Add(prefabName, retVal);
		return retVal;
	}

	private float GetCacheSize(MultiViewScrollerData cellViewData)
	{
		if(cellViewData == null)
		{
			return 0;
		}

		bool cached = false;
		if(autoLayoutSizeCache == null)
		{
			autoLayoutSizeCache = new Dictionary<MultiViewScrollerData, float>();
		}
		else
		{
			cached = autoLayoutSizeCache.ContainsKey(cellViewData);
		}

		if (!cached)
		{
			ScrollerTileCellView cellView = GetAutoLayoutCellView(cellViewData.GetPrefabName());
			LayoutElement le = cellView.GetComponent<LayoutElement>();
			// A LayoutElement with a nonzero minimum size on the scroll axis is taken as the size,
			// which skips filling the cell and rebuilding the layout. A zero minimum falls through
			// to measuring.
			if(le != null &&
				((myScroller.scrollDirection == EnhancedScroller.ScrollDirectionEnum.Horizontal && le.minWidth != 0) || 
				(myScroller.scrollDirection == EnhancedScroller.ScrollDirectionEnum.Vertical && le.minHeight != 0)))
			{
				CacheSize(cellViewData, myScroller.scrollDirection == EnhancedScroller.ScrollDirectionEnum.Horizontal ? le.minWidth : le.minHeight);
			}
			else
			{
				// The measuring cell is filled with this item's data and the whole root is
				// rebuilt, so the cell's rect reflects its content before its height (vertical) or
				// width (horizontal) is read.
				cellView.SetData(cellViewData);
				RectTransform cellTransform = cellView.transform as RectTransform;
				LayoutRebuilder.ForceRebuildLayoutImmediate(autoLayoutRoot);
				CacheSize(cellViewData, myScroller.scrollDirection != EnhancedScroller.ScrollDirectionEnum.Horizontal ? 
					cellTransform.GetHeight() : cellTransform.GetWidth());
			}
		}
		// Both branches above store the key before this lookup.
		return autoLayoutSizeCache[cellViewData];
	}

	protected void CacheSize(MultiViewScrollerData key, float value)
	{
		if(autoLayoutSizeCacheOrder == null)
		{
			autoLayoutSizeCacheOrder = new Queue<MultiViewScrollerData>();
		}
		// Add throws if the key is already cached; GetCacheSize calls this only for keys it did
		// not find.
		autoLayoutSizeCache.Add(key, value);
		// Eviction removes an older key before the new one is enqueued, so the key just added is
		// never the one dropped.
		if(autoLayoutSizeCache.Count >= CACHE_SIZE)
		{
			autoLayoutSizeCache.Remove(autoLayoutSizeCacheOrder.Dequeue());
		}
		autoLayoutSizeCacheOrder.Enqueue(key);
	}

	public override float GetCellViewSize(EnhancedScroller scroller, int dataIndex)
	{
		return scroller.scrollDirection != EnhancedScroller.ScrollDirectionEnum.Horizontal ? 
			GetCellViewHeight(scroller, dataIndex) : GetCellViewWidth(scroller, dataIndex);
	}

	public override float GetCellViewWidth(EnhancedScroller scroller, int dataIndex)
	{
		// Width and height both return the cached size along the scroll axis; missing data or an
		// index past the end gives 0.
		return data == null || dataIndex >= data.Length ? 0 : GetCacheSize(data[dataIndex] as MultiViewScrollerData);
	}

	public override float GetCellViewHeight(EnhancedScroller scroller, int dataIndex)
	{
		return data == null || dataIndex >= data.Length ? 0 : GetCacheSize(data[dataIndex] as MultiViewScrollerData);
	}

	public override EnhancedScrollerCellView GetCellView(EnhancedScroller scroller, int dataIndex, int cellIndex)
	{
		MultiViewScrollerData cellViewData = data[dataIndex] as MultiViewScrollerData;
		if (cellViewData == null)
		{
			// Every item must derive from MultiViewScrollerData, because its prefab name picks the
			// view.
			throw new System.Exception("MultiViewScrollerController contain data that's not of MultiViewScrollerData type");
		}

		// The scroller is given the component from the prefab that this item names, so each item
		// type is displayed with its own prefab.
		ScrollerTileCellView cellView = scroller.GetCellView(UIPrefabs.GetPrefabComponent<ScrollerTileCellView>(cellViewData.GetPrefabName())) as ScrollerTileCellView;
		cellView.cellIndex = cellIndex;
		cellView.dataIndex = dataIndex;
		cellView.SetData(cellViewData);

		return cellView;
	}
}
