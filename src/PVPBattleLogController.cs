/*
 * Screen that lists the PVP battle log held by PVPHubController, split into an offense tab and a
 * defense tab by each entry's defender flag. A tab click sets CurrentTab, plays HideList with
 * Populate as its callback, and marks the list hidden. Populate rebuilds the filtered cells,
 * resets the scroller, toggles the empty-list object, and plays ShowList if the list was hidden.
 * The scroller fills each tile through PopulateBattleLogEntryTile.
 */
using System.Collections.Generic;
using UnityEngine;
using EnhancedUI;
using EnhancedUI.EnhancedScroller;
using TMPro;
using MisaFen;

public class PVPBattleLogController : UIScreen
{
    public enum BattleLogCurTab : int
    {
        Off,
        Def
    }

    public UITweenController ShowTween;
    public UITweenController HideTween;
    public UITweenController HideList;
    public UITweenController ShowList;
    public GameObject EmptyListObject = null;
    public ScrollerController Scroller = null;

    private bool ListHidden;

    private List<PVPBattleLogTileCell> mEntryCellList = new List<PVPBattleLogTileCell>();
    /// <summary>
    /// Starts on Def, so the first push shows the battles where the player defended.
    /// </summary>
    private BattleLogCurTab CurrentTab = BattleLogCurTab.Def;

    public override void Setup()
    {
    }

    public override System.Collections.IEnumerator PushRoutine(ScreenInfo info)
    {
        if (info != null)
        {
            if (info.KeyExists("debugTest"))
            {
            }
        }
        else
        {

            // The list is only built here when no ScreenInfo is passed.
            Populate();
        }
        return base.PushRoutine(info);
    }

    /// <summary>
    /// Filters without reordering, keeping the log's order. If Entries is null, the previous cell
    /// list is left as it was.
    /// </summary>
    private void SortEntries()
    {
        if (MisaFen.Singleton<PVPHubController>.Instance.BattleLog.Entries == null)
        { return; }

        mEntryCellList.Clear();

        foreach(WPBattleLogEntry entry in MisaFen.Singleton<PVPHubController>.Instance.BattleLog.Entries)
        {
			PVPBattleLogTileCell data = new PVPBattleLogTileCell();
			data.Entry = entry;
			data.DataPopulateCallback = PopulateBattleLogEntryTile;

            if (data.Entry.defender && CurrentTab == BattleLogCurTab.Def)
            {
                mEntryCellList.Add(data);
            }
            else if (!data.Entry.defender && CurrentTab == BattleLogCurTab.Off)
            {
                mEntryCellList.Add(data);
            }
        }
    }

    private void Populate()
    {
        SortEntries();

        Scroller.SetData(mEntryCellList.ToArray());
        Scroller.Reset();

        if (EmptyListObject != null)
        {
            EmptyListObject.SetActive(mEntryCellList.Count == 0);
        }

        // The tab handlers set ListHidden right after starting the hide tween. When Populate runs
        // as that tween's callback, it shows the list again. A plain push leaves the flag false,
        // so ShowList is not played.
        if (ListHidden)
        {
            ListHidden = false;
            ShowList.Play();
        }
    }

	/// <summary>
	/// Invoked by the scroller for each visible cell through DataPopulateCallback, and hands the
	/// cell's entry to the tile script on _go.
	/// </summary>
	public void PopulateBattleLogEntryTile(EnhancedUI.EnhancedScroller.EnhancedScrollerCellView _cellview, ScrollerDataBase _data, GameObject _go)
	{
		PVPBattleLogTileCell entryCellData = _data as PVPBattleLogTileCell;
		if (_go != null)
		{
			PVPBattleLogTileScript tilescrpt = _go.GetComponent<PVPBattleLogTileScript>();
			tilescrpt.Populate(entryCellData.Entry);
		}
	}


    public void OnClickBack()
    {
        CloseScreen();
    }

    public void OnClickOffTab()
    {
        // Returns early so a click on the current tab does not hide and rebuild the list.
        if (CurrentTab == BattleLogCurTab.Off)
        {
            return;
        }
        CurrentTab = BattleLogCurTab.Off;
        HideList.PlayWithCallback(new EventDelegate.Callback(Populate), true);
        ListHidden = true;
    }

    public void OnClickDefTab()
    {
        if (CurrentTab == BattleLogCurTab.Def)
        {
            return;
        }
        CurrentTab = BattleLogCurTab.Def;
        HideList.PlayWithCallback(new EventDelegate.Callback(Populate), true);
        ListHidden = true;
    }
}
