/*
 * Drives a boost panel with a row of toggle buttons: indices below LinkBoostIndex open a list of
 * boost items, and the button at LinkBoostIndex opens a link-bonus detail instead. Clicks go
 * through OnClickBoostButton, which does one of three things: it starts the DoBoostOpen coroutine
 * (hide the old panel, wait for its tween callback, then select and fill the new one), or it
 * switches between two boost lists in place, or it closes the panel when the same button is
 * clicked again. Each button remembers its own selected item in an array reached through the
 * current button index. List and grid scroller rows call back into this controller to read and
 * change that selection. mBoostRout stops open coroutines from overlapping, and OnDisable forces
 * everything closed.
 */
using System.Collections;
using System.Collections.Generic;

using UnityEngine;
using UnityEngine.UI;

using TMPro;


using EnhancedUI.EnhancedScroller;

using MisaFen;

public class BoostsController : MonoBehaviour
{
    /// <summary>
    /// Index of the button that shows link-bonus info rather than a boost list; isBoostOpen treats
    /// every lower index as a boost list, and PopulateTest and RefreshHeaderLink index BoostButtons
    /// and mBoostButtonCtrls with it directly.
    /// </summary>
    public const int LinkBoostIndex = 3;

    public GameObject[] BoostButtons;

    public ScrollerController BoostsListScrollerControl;
    public ScrollerController BoostsGridScrollerControl;

    public Dropdown FilterCombobox;
    public Image ActiveBoostIcon;
    public LORNETIATextMeshProUGUI ActiveBoostName;
    public LORNETIATextMeshProUGUI ActiveBoostDescription;
    public LORNETIATextMeshProUGUI FilterLabel;
    public GameObject LayoutToggleImageList;
    public GameObject LayoutToggleImageGrid;
    public GameObject RemoveButtonRoot;

    public string NoLinkButtonSpriteRef;
    public string NoLinkDetailSpriteRef;
    public string NoLinkTextRef;

	//new boost
	public UITweenController ShowLinkTween;
	public UITweenController HideLinkTween;
	public UITweenController ShowBoostsTween;
	public UITweenController HideBoostsTween;

    /// <summary>
    /// One BoostsButtonScript per entry of BoostButtons, in the same order; a slot stays null when
    /// its GameObject is missing or lacks the component, and every user checks for that.
    /// </summary>
    BoostsButtonScript[] mBoostButtonCtrls;

    /// <summary>
    /// Selected item index kept separately for each button, -1 meaning none; it is read and written
    /// only through mCurBoostItemIndex, so switching buttons brings back each button's own
    /// selection.
    /// </summary>
    int[] mBoostCurItemIndices;

    /// <summary>
    /// Zero-based index of the open button (after OnClickBoostButton subtracts one), or -1 when
    /// nothing is open.
    /// </summary>
    int mCurBoostIndex;

    /// <summary>
    /// Set by the first click that opens any panel and cleared by a repeat click or
    /// ForceBoostClose; it decides between an animated open and an in-place switch.
    /// </summary>
    bool mIsBoostListOpen;

    LayoutMode mCurDisplayMode;

    /// <summary>
    /// Handle of the running DoBoostOpen coroutine, null when idle; clicks that would start another
    /// open are dropped while it is set.
    /// </summary>
    Coroutine mBoostRout;

    /// <summary>
    /// Created on the first population of each layout and then reused, so placeholder items are
    /// generated only once.
    /// </summary>
    List<BoostListItem> mBoostListItems;
    List<BoostGridItem> mBoostGridItems;

    /// <summary>
    /// Latest player-one link data; null makes RefreshHeaderLink show the no-link sprites and text.
    /// </summary>
    LinkBonusItem mCurLinkInfo;

    Sprite mNoLinkButtonSprite;
    Sprite mNoLinkDetailSprite;

    /// <summary>
    /// Set by PopulateTest; makes lists created afterwards fill with ten placeholder items.
    /// </summary>
    bool mIsTest;

    void Awake()
    {
        mCurBoostIndex = -1;
        // The setter only writes when mCurBoostIndex is not -1, so after the line above this does
        // nothing; mBoostCurItemIndices is not allocated until further down.
        mCurBoostItemIndex = -1;

        mIsBoostListOpen = false;

        mCurDisplayMode = LayoutMode.List;

        //initialize toggle buttons
        mBoostButtonCtrls = new BoostsButtonScript[BoostButtons.Length];
        // Null slots in BoostButtons leave null controllers instead of failing.
        for(int i = 0; i < mBoostButtonCtrls.Length; i++)
        {
            if(BoostButtons[i])
            {
                mBoostButtonCtrls[i] = BoostButtons[i].GetComponent<BoostsButtonScript>();

                if(mBoostButtonCtrls[i])
                    mBoostButtonCtrls[i].SetDefault();
            }
        }


        //boost items
        mBoostCurItemIndices = new int[BoostButtons.Length];
        // With four buttons, for example, this gives [-1, -1, -1, -1].
        for(int i = 0; i < mBoostCurItemIndices.Length; i++)
        {
            mBoostCurItemIndices[i] = -1;
        }

        //layout checkboxes
        if(LayoutToggleImageGrid)
            LayoutToggleImageGrid.SetActive(false);
        if(BoostsGridScrollerControl)
            BoostsGridScrollerControl.gameObject.SetActive(false);

        // The list toggle image and list scroller are shown, and the grid ones hidden above, so
        // the start state matches mCurDisplayMode = List.
        if(LayoutToggleImageList)
            LayoutToggleImageList.SetActive(true);
        if(BoostsListScrollerControl)
            BoostsListScrollerControl.gameObject.SetActive(true);

        // The no-link sprites are loaded once here and reused by RefreshHeaderLink; an empty
        // reference leaves a sprite null, which hides the detail icon.
        if(!string.IsNullOrEmpty(NoLinkButtonSpriteRef))
            mNoLinkButtonSprite = LORNETIAResourceManager.Instance.LoadResource(NoLinkButtonSpriteRef, typeof(Sprite)) as Sprite;
        if(!string.IsNullOrEmpty(NoLinkDetailSpriteRef))
            mNoLinkDetailSprite = LORNETIAResourceManager.Instance.LoadResource(NoLinkDetailSpriteRef, typeof(Sprite)) as Sprite;
    }

    void OnDestroy()
    {
        // Removes the handler that PopulateTest adds; unsubscribing is skipped when no link
        // controller instance exists.
        if(LinkBonusController.HasInstance)
            LinkBonusController.Instance.onActiveLinkUpdate -= OnLinkUpdate;
    }

    void OnDisable()
    {
        // Resets selection and any pending open, so the panel is closed when the component is
        // enabled again.
        ForceBoostClose();
    }

    public bool isBoostOpen
    {
        // True only for the boost list buttons, indices 0 to LinkBoostIndex - 1.
        get { return mCurBoostIndex >= 0 && mCurBoostIndex < LinkBoostIndex; }
    }

    public bool isLinkInfoOpen
    {
        get { return mCurBoostIndex == LinkBoostIndex; }
    }

    /// <summary>
    /// Reads -1 and ignores writes while no button is open; otherwise it maps to the open button's
    /// slot in mBoostCurItemIndices.
    /// </summary>
    int mCurBoostItemIndex
    {
        get { return mCurBoostIndex != -1 ? mBoostCurItemIndices[mCurBoostIndex] : -1; }
        set { if(mCurBoostIndex != -1) mBoostCurItemIndices[mCurBoostIndex] = value; }
    }

    /// <summary>
    /// Shows the link button only for tag team, and then subscribes to link updates and shows the
    /// current link at once; mIsTest only affects lists not yet created, because PopulateListBoost
    /// builds each list once.
    /// </summary>
    public void PopulateTest(bool isTagTeam)
    {
        if(isTagTeam)
        {
            //show link
            if(BoostButtons[LinkBoostIndex])
                BoostButtons[LinkBoostIndex].SetActive(true);

            LinkBonusController.Instance.onActiveLinkUpdate += OnLinkUpdate;
            mCurLinkInfo = LinkBonusController.Instance.p1_active_link;
            RefreshHeaderLink();
        }
        else
        {
            //hide link
            if(BoostButtons[LinkBoostIndex])
                BoostButtons[LinkBoostIndex].SetActive(false);
        }

        mIsTest = true;
    }

    public void OnClickBoostButton(int index)
    {
        // A button configured with 4, for example, maps to index 3, which is LinkBoostIndex.
        int boostIndex = index - 1; // index in xml starts at 1

        //toggle
        if(mCurBoostIndex != boostIndex) //select new boost button
        {
            if(mIsBoostListOpen)
            {
                // Going to or from the link panel swaps between different tweens, so it uses the
                // coroutine, which waits for the old panel to hide before showing the new one.
                if(boostIndex == LinkBoostIndex || mCurBoostIndex == LinkBoostIndex)
                {
                    if(mBoostRout == null)
                        mBoostRout = StartCoroutine(DoBoostOpen(boostIndex));
                }
                else if(mBoostRout == null)
                {
                    //toggle off old selection
                    SetBoostActive(mCurBoostIndex, false);

                    mCurBoostIndex = boostIndex;

                    SetBoostActive(mCurBoostIndex, true);

                    if(mCurBoostIndex == LinkBoostIndex)
                    {
                        RefreshHeaderLink();
                    }
                    else
                    {
                        PopulateListBoost(mCurDisplayMode);
                        RefreshHeaderBoost();
                    }
                }
            }
            else
            {
                // First open from the closed state.
                mIsBoostListOpen = true;

                if(mBoostRout == null)
                    mBoostRout = StartCoroutine(DoBoostOpen(boostIndex));
            }
        }
        else //toggle same boost button
        {
            // A repeat click on the open button cancels any pending open and closes straight away
            // with the matching hide tween.
            if(mBoostRout != null)
            {
                StopCoroutine(mBoostRout);
                mBoostRout = null;
            }

            //actually just close
            SetBoostActive(mCurBoostIndex, false);

            if(mCurBoostIndex == LinkBoostIndex)
            {
                if(HideLinkTween)
                    HideLinkTween.Play();
            }
            else
            {
                if(HideBoostsTween)
                    HideBoostsTween.Play();
            }

            mCurBoostIndex = -1;

            mIsBoostListOpen = false;
        }
    }

    public void OnClickFilter(int index)
    {
    }

    public void OnClickReverseSort()
    {
    }

    public void OnClickChangeLayout()
    {
        // Turning the old mode off empties its scroller; turning the new mode on fills it again.
        SetLayoutModeActive(mCurDisplayMode, false);

        // Cycles through the modes before Count: List (0) + 1 = 1, Grid; Grid (1) + 1 = 2, and 2 %
        // 2 = 0, List.
        int newModeInt = (int)(mCurDisplayMode + 1);
        newModeInt %= (int)LayoutMode.Count;

        mCurDisplayMode = (LayoutMode)newModeInt;

        SetLayoutModeActive(mCurDisplayMode, true);
    }

    public void OnClickRemoveBoost()
    {
        // Clears the selection of the current button only; with nothing open the setter ignores
        // it.
        mCurBoostItemIndex = -1;

        RefreshCurrentList();
    }

    /// <summary>
    /// Clears all open state at once, without the coroutine or the show tweens, and resets
    /// mBoostRout so later clicks can start a new open.
    /// </summary>
    void ForceBoostClose()
    {
        if(mBoostRout != null)
        {
            StopCoroutine(mBoostRout);
            mBoostRout = null;
        }

        if(mCurBoostIndex != -1)
        {
            SetBoostActive(mCurBoostIndex, false);
            mCurBoostIndex = -1;
        }

        if(HideBoostsTween)
            HideBoostsTween.ForceEnd();

        mIsBoostListOpen = false;
    }

	//new boost
	IEnumerator DoBoostOpen(int toIndex)
	{							
		//close existing first
		if(mCurBoostIndex != -1)
		{
			// Unhighlights the previously open button and then waits for its panel to hide.
			SetBoostActive(mCurBoostIndex, false);

			// The wait depends only on HideBoostsTween being assigned, even when the link hide
			// tween is the one that plays.
			if(HideBoostsTween)
			{
				bool isClosing = true;

				if(mCurBoostIndex == LinkBoostIndex)
				{
					HideLinkTween.PlayWithCallback(() => { isClosing = false; }, true);
				}
				else
				{
					HideBoostsTween.PlayWithCallback(() => { isClosing = false; }, true);
				}

				// The completion callback clears isClosing; the loop checks it once per frame.
				while(isClosing)
				{
					yield return null;
				}
			}
		}			

		mCurBoostIndex = toIndex;

		SetBoostActive(mCurBoostIndex, true);

		//do with the new selection
		if(mCurBoostIndex == LinkBoostIndex)
		{
			RefreshHeaderLink();

			if(ShowLinkTween)
				ShowLinkTween.Play();
		}
		else
		{
			PopulateListBoost(mCurDisplayMode);
			RefreshHeaderBoost();

			if(ShowBoostsTween)
				ShowBoostsTween.Play();
		}

		// Clearing the handle lets OnClickBoostButton start the next open.
		mBoostRout = null;
	}

    void SetBoostActive(int index, bool aActive)
    {
        // Out-of-range indices, including -1, are ignored.
        if(index >= 0 && index < mBoostButtonCtrls.Length)
        {
            if(mBoostButtonCtrls[index])
                mBoostButtonCtrls[index].SetSelected(aActive);
        }
    }

    void SetLayoutModeActive(LayoutMode mode, bool aActive)
    {
        switch(mode)
        {
        case LayoutMode.List:

            if(LayoutToggleImageList)
                LayoutToggleImageList.SetActive(aActive);
            if(BoostsListScrollerControl)
                BoostsListScrollerControl.gameObject.SetActive(aActive);

            // When a mode is turned off, its scroller gets an empty array, so no rows remain from
            // the old mode.
            if(aActive)
                PopulateListBoost(mode);
            else if(BoostsListScrollerControl)
            {
                BoostsListScrollerControl.SetData(new ScrollerDataBase[0]);
                BoostsListScrollerControl.Reset();
            }

            break;

        case LayoutMode.Grid:

            if(LayoutToggleImageGrid)
                LayoutToggleImageGrid.SetActive(aActive);
            if(BoostsGridScrollerControl)
                BoostsGridScrollerControl.gameObject.SetActive(aActive);

            if(aActive)
                PopulateListBoost(mode);
            else if(BoostsGridScrollerControl)
            {
                BoostsGridScrollerControl.SetData(new ScrollerDataBase[0]);
                BoostsGridScrollerControl.Reset();
            }

            break;
        }
    }

    // refreshes the contents, depending which view mode is active
    void PopulateListBoost(LayoutMode mode)
    {
        switch(mode)
        {
        case LayoutMode.List: //list display

            // Outside test mode the new list stays empty.
            if(mBoostListItems == null)
            {
                mBoostListItems = new List<BoostListItem>();

                if(mIsTest)
                {
                    // Ten placeholder rows, each keeping its index for selection checks.
                    for(int i = 0; i < 10; ++i)
                    {
                        mBoostListItems.Add(new BoostListItem(i, OnItemListClick, OnItemListRefreshIndex, mIsTest));
                    }
                }
            }

            // Each call rebinds and resets the scroller, which runs each item's populate callback
            // again.
            BoostsListScrollerControl.SetData(mBoostListItems.ToArray());
            BoostsListScrollerControl.Reset();

            break;

        case LayoutMode.Grid: //grid display

            if(mBoostGridItems == null)
            {
                mBoostGridItems = new List<BoostGridItem>();

                if(mIsTest)
                {
                    for(int i = 0; i < 10; ++i)
                    {
                        mBoostGridItems.Add(new BoostGridItem(i, OnItemGridClick, OnItemGridRefreshIndex));
                    }
                }
            }

            BoostsGridScrollerControl.SetData(mBoostGridItems.ToArray());
            BoostsGridScrollerControl.Reset();

            break;
        }
    }

    void RefreshCurrentList()
    {
        switch(mCurDisplayMode)
        {
        case LayoutMode.List:

            // Reset(true) redraws the cells so their refresh callbacks highlight the current
            // selection again.
            BoostsListScrollerControl.Reset(true);

            break;

        case LayoutMode.Grid:

            BoostsGridScrollerControl.Reset(true);

            break;
        }

        RefreshHeaderBoost();
    }

    void RefreshHeaderBoost()
    {
        // Both branches clear the icon, name and description; they differ only in whether the
        // remove button is shown.
        if(mCurBoostItemIndex != -1)
        {
            //test code for now
            if(ActiveBoostIcon)
                ActiveBoostIcon.gameObject.SetActive(false);
            if(ActiveBoostName)
                ActiveBoostName.text = string.Empty;
            if(ActiveBoostDescription)
                ActiveBoostDescription.text = string.Empty;
            if(RemoveButtonRoot)
                RemoveButtonRoot.SetActive(true);
        }
        else
        {
            if(ActiveBoostIcon)
                ActiveBoostIcon.gameObject.SetActive(false);
            if(ActiveBoostName)
                ActiveBoostName.text = string.Empty;
            if(ActiveBoostDescription)
                ActiveBoostDescription.text = string.Empty;
            if(RemoveButtonRoot)
                RemoveButtonRoot.SetActive(false);
        }
    }


    void RefreshHeaderLink()
    {
        // The link button is always updated; the detail header only when the link panel is the
        // open one.
        if(mCurLinkInfo != null)
        {
            //set for button
            if(mBoostButtonCtrls[LinkBoostIndex])
                mBoostButtonCtrls[LinkBoostIndex].PopulateLink(mCurLinkInfo);

            //set for detail
            if(mCurBoostIndex == LinkBoostIndex)
            {
                if(ActiveBoostIcon)
                {
                    ActiveBoostIcon.gameObject.SetActive(true);
                    // The icon is loaded from the link's logo reference on every refresh.
                    Sprite icon = LORNETIAResourceManager.Instance.LoadResource(mCurLinkInfo.link_logo, typeof(Sprite)) as Sprite;
                    ActiveBoostIcon.sprite = icon;
                }
                if(ActiveBoostName)
                {
                    ActiveBoostName.text = LORNETIALocalization.Get(mCurLinkInfo.link_name);
                }
                if(ActiveBoostDescription)
                {
                    ActiveBoostDescription.text = LORNETIALocalization.Get(mCurLinkInfo.link_description);
                }
                if(RemoveButtonRoot)
                {
                    RemoveButtonRoot.SetActive(false);
                }
            }
        }
        else
        {
            //set for button
            if(mBoostButtonCtrls[LinkBoostIndex])
                mBoostButtonCtrls[LinkBoostIndex].PopulateIcon(mNoLinkButtonSprite);

            //set for detail
            if(mCurBoostIndex == LinkBoostIndex)
            {
                if(ActiveBoostIcon)
                {
                    if(mNoLinkDetailSprite)
                    {
                        ActiveBoostIcon.gameObject.SetActive(true);
                        ActiveBoostIcon.sprite = mNoLinkDetailSprite;
                    }
                    else
                        ActiveBoostIcon.gameObject.SetActive(false);
                }
                if(ActiveBoostName)
                {
                    ActiveBoostName.text = string.Empty;
                }
                if(ActiveBoostDescription)
                {
                    ActiveBoostDescription.text = LORNETIALocalization.Get(NoLinkTextRef);
                }
                if(RemoveButtonRoot)
                {
                    RemoveButtonRoot.SetActive(false);
                }
            }
        }
    }

    /// <summary>
    /// Only player one's link is kept; the second argument is not used.
    /// </summary>
    void OnLinkUpdate(LinkBonusItem p1, LinkBonusItem p2)
    {
        mCurLinkInfo = p1;
        RefreshHeaderLink();
    }

    void OnItemListClick(BoostsListItemScript item)
    {
        // Item clicks are ignored unless a boost list button is open, so no selection is ever
        // stored for the link slot.
        if(mCurBoostIndex == -1 || mCurBoostIndex == LinkBoostIndex)
            return;

        mCurBoostItemIndex = item.index;

        RefreshCurrentList();
    }

    void OnItemListRefreshIndex(BoostsListItemScript item)
    {
        // Runs when a row is populated and highlights it if its index matches the current button's
        // selection.
        item.SetSelected(item.index == mCurBoostItemIndex);
    }

    void OnItemGridClick(InventoryTileScript item)
    {
        if(mCurBoostIndex == -1 || mCurBoostIndex == LinkBoostIndex)
            return;

        mCurBoostItemIndex = item.index;

        RefreshCurrentList();
    }

    void OnItemGridRefreshIndex(InventoryTileScript item)
    {
        item.SetHighlightActive(item.index == mCurBoostItemIndex);
    }

    /// <summary>
    /// Count is not a mode; it only bounds the wrap-around in OnClickChangeLayout.
    /// </summary>
    public enum LayoutMode
    {
        List,
        Grid,

        Count
    };

    /// <summary>
    /// Scroller data for one list row; when the scroller fills a cell view, _Populate binds that
    /// view to this item's index and callbacks.
    /// </summary>
    class BoostListItem : ScrollerDataBase
    {
        System.Action<BoostsListItemScript> mRefreshIndexCallback;
        BoostsListItemScript.OnClick mClickCallback;

        bool mIsTest;

        public BoostListItem(int aIndex, BoostsListItemScript.OnClick clickCallback, System.Action<BoostsListItemScript> refreshIndexCallback, bool isTest = false)
        {
            index = aIndex;
            mRefreshIndexCallback = refreshIndexCallback;
            mClickCallback = clickCallback;
            mIsTest = isTest;

            DataPopulateCallback = _Populate;
        }

        public int index { get; private set; }

        void _Populate(EnhancedScrollerCellView cellview, ScrollerDataBase data, GameObject go)
        {
            var scrollerItem = go.GetComponent<BoostsListItemScript>();

            if(scrollerItem)
            {
                if(!mIsTest)
                    scrollerItem.Populate(index);
                else
                    scrollerItem.PopulateTest(index);

                // Cell views are recycled, so removing the callback before adding it keeps one
                // click subscription per view.
                scrollerItem.onClick -= mClickCallback;
                scrollerItem.onClick += mClickCallback;

                if(mRefreshIndexCallback != null)
                    mRefreshIndexCallback(scrollerItem);
            }
        }
    }

    /// <summary>
    /// Grid version of BoostListItem; each tile gets its click callback through Populate along with
    /// a new BoostData.
    /// </summary>
    class BoostGridItem : ScrollerDataBase
    {
        System.Action<InventoryTileScript> mRefreshIndexCallback;
        System.Action<InventoryTileScript> mClickCallback;

        public BoostGridItem(int aIndex, System.Action<InventoryTileScript> clickCallback, System.Action<InventoryTileScript> refreshIndexCallback)
        {
            index = aIndex;
            mRefreshIndexCallback = refreshIndexCallback;
            mClickCallback = clickCallback;

            DataPopulateCallback = _Populate;
        }

        public int index { get; private set; }

        void _Populate(EnhancedScrollerCellView cellview, ScrollerDataBase data, GameObject go)
        {
            var scrollerTile = go.GetComponent<InventoryTileScript>();

            if(scrollerTile)
            {
                // The index is set before Populate, so clicks and highlight checks see this item's
                // index.
                scrollerTile.index = index;

                var cardData = new BoostData();
                scrollerTile.Populate(cardData, 0, mClickCallback);

                if(mRefreshIndexCallback != null)
                    mRefreshIndexCallback(scrollerTile);
            }
        }
    }

}
