/*
 * Popup listing the local player's injured superstars that can still get a faction heal request,
 * highest talent first, in a scroller. Populate filters the save data, wraps each entry in a cell
 * whose callback binds its tile, and resets the scroller. Tapping a portrait sends a heal request.
 * On success the heal-request data is refreshed, then the slot count is updated and a flag is set
 * so Update rebuilds the list. Update also rebuilds as soon as any listed superstar is no longer
 * injured.
 */
using System;
using System.Collections;
using System.Collections.Generic;
using MisaFen;
using TMPro;
using EnhancedUI.EnhancedScroller;
using Multiplayer;
using UnityEngine;

public class FactionRequestHelpController : PopupContentScreen
{
    public const string prefabName = "frontEnd_faction_ss_heal_request";

    [Header("Faction Request Help")]
    [SerializeField] private ScrollerController mScroller;
    [SerializeField] private TMPro.LORNETIATextMeshProUGUI mPIPAvailability;
    /// <summary>
    /// Set by GetInjuredSS and read by IsTUT_SS_StillInjured; it stays empty until GetInjuredSS
    /// picks a wrestler.
    /// </summary>
    private string tut_ss_id = string.Empty;

    
    public AudioClip clickSound;
    
    List<WrestlerTileCell> mSSList;
    /// <summary>
    /// Set by the update callback or by Update itself, and cleared in Update after the rebuild.
    /// </summary>
    bool bListRefresh = false;

    public override void Setup()
    {
        base.Setup();
    }

    public override IEnumerator PushRoutine(ScreenInfo info)
    {
        // Runs before the base push, so the list and slot count are ready when the screen appears.
        Populate();

        return base.PushRoutine(info);
    }

    public override IEnumerator PopRoutine()
    {
        return base.PopRoutine();
    }

    public override void OnFocus()
    {
        base.OnFocus();
    }

    public override void OnLostFocus()
    {
        base.OnLostFocus();
    }

    void Update()
    {
        if (mSSList != null)
        {
            foreach (WrestlerTileCell wrestlerTile in mSSList)
            {
                // One healed entry triggers a full rebuild. Populate drops wrestlers that are not
                // injured, so the same entry cannot trigger it again.
                if (!wrestlerTile.wrester.IsInjured())
                {
                    bListRefresh = true;
                    break;
                }
            }
        }

        if (bListRefresh)
        {
            Populate();
            bListRefresh = false;
        }
    }

    /// <summary>
    /// Sorts by talent, highest first: 80 against 65 returns -1, so 80 comes first. Equal talents
    /// return 0.
    /// </summary>
    private static int CompareRankInFaction(WrestlerTileCell a, WrestlerTileCell b)
    {
        int left = a.wrester.Talent;
        int right = b.wrester.Talent;
        if (left > right)
            return -1;
        else if (left < right)
            return 1;
        else
            return 0;
    }


    public void Populate()
    {
        SetTitle("!!REQUEST_HELP_OLD", false);

        UpdatePIP();

        // The list object is reused between rebuilds and refilled from scratch.
        if (mSSList == null)
        {
            mSSList = new List<WrestlerTileCell>();
        }
        else 
        {
            mSSList.Clear();
        }

        foreach (WrestlerItem item in PlayerInfoScript.Instance.SaveData.ResourcesData.Wrestlers)
        {
            if (item.IsInjured())
            {
                // don't request something that's already in a fight card, even if the number doesn't fit
                if (item.InFightCard)
                    continue;

                if (item.InFactionFeud)
                    continue;

                // don't request an ss that I already requested
                if (PlayerInfoScript.Instance.SaveData.PlayerData.HealRequestedSS.Contains(item.Form.ID))
                    continue;

                WrestlerTileCell cell = new WrestlerTileCell();
                cell.wrester = item;
                cell.DataPopulateCallback = PopulateWrestlerTile;
                mSSList.Add(cell);
            }
        }

        mSSList.Sort(CompareRankInFaction);

        // The scroller gets a copy of the list as an array, and Reset redraws it from that data.
        mScroller.SetData(mSSList.ToArray());
        mScroller.Reset();
    }

    public UnityEngine.GameObject GetInjuredSS(int _index = 0)
    {
        // Requires Populate to have run, since mSSList is null before that. It returns null when
        // the index is out of range, for example index 0 with an empty list.
        mSSList.Sort(CompareRankInFaction);

        if (mSSList.Count <= _index)
            return null;

        tut_ss_id = mSSList[_index].wrester.Form.ID;
        var containerRoot = mScroller.GetContainerRoot;
        // Inactive tiles are searched too. The result is null when no instantiated tile carries
        // the chosen wrestler.
        var tiles = containerRoot.GetComponentsInChildren<WrestlerTileScript>(true);
        foreach (var t in tiles)
        {
            if (t.Wrestler.Form.ID == tut_ss_id)
            {
                return t.gameObject;
            }
        }
        return null;
    }

    public bool IsTUT_SS_StillInjured()
    {
        // "Still injured" is inferred from whether a tile with that form ID is still in the
        // container; after a rebuild, a healed wrestler's tile is gone.
        var containerRoot = mScroller.GetContainerRoot;
        var tiles = containerRoot.GetComponentsInChildren<WrestlerTileScript>(true);
        foreach (var t in tiles)
        {
            if (t.Wrestler.Form.ID == tut_ss_id)
            {
                return true;
            }
        }
        return false;
    }

    private void UpdatePIP()
    {
        string sMsg = LORNETIALocalization.Get( "!!FACTION_HELP_AVAILABILITY" );

        int nSentCount = PlayerInfoScript.Instance.SaveData.PlayerData.HealRequestedSS.Count;
        int nTotalCount = MiscParams.HealRequestSlotCount;
        // For example, 3 slots with 1 request sent shows 2 available. The difference is not
        // clamped at zero.
        int nAvailableCount = nTotalCount - nSentCount;

        sMsg = sMsg.Replace( "<available>", nAvailableCount.ToString() );
        sMsg = sMsg.Replace( "<max>", nTotalCount.ToString() );

		if( mPIPAvailability != null )
		{
            mPIPAvailability.text = sMsg;
        }
    }

    public void PopulateWrestlerTile(EnhancedScrollerCellView _cellview, ScrollerDataBase _data, GameObject _go)
    {
        // Each cell here is a WrestlerTileCell, so this cast matches the data given to the
        // scroller.
        WrestlerTileCell wrestlerTile = _data as WrestlerTileCell;

        WrestlerTileScript script = _go.GetComponent<WrestlerTileScript>();
        if (script != null)
        {
            script.OnClickCallback = OnPortraitClicked;
            script.TileMode = WrestlerTileMode.RosterInventory;
            script.Populate(wrestlerTile.wrester);
        }
    }

    public void OnPortraitClicked(WrestlerTileScript _tile)
    {
        LORNETIASoundPlayer.Instance.PlayOneShot(clickSound);

        // The tile's wrestler is the one requested; the list updates only after the server
        // callbacks succeed.
        Multiplayer.Multiplayer.SendHealRequest( _tile.Wrestler, OnSendHealRequestCallback );
    }

    public void OnClickBack()
    {
        CloseScreen();
    }

    private void OnSendHealRequestCallback( bool success, Dictionary< string, object > dict )
    {
        if( success )
        {
            // update the heal request list
            AllianceManager.Instance.UpdateHealRequestData( OnUpdateHealRequestDataCallback );
        }
    }

    private void OnUpdateHealRequestDataCallback(bool success, Dictionary<string, object> dict)
    {
        if (success)
        {
            // The rebuild is deferred to the next Update rather than done inside the callback.
            bListRefresh = true;

            UpdatePIP();
        }
    }
}
