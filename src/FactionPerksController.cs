/*
 * Shows a faction's perk list and experience progress in a popup. PushRoutine takes the
 * AllianceData from the screen info and hands it to Populate. Populate stores it, fills the XP
 * labels through OnProcessUpdateAllianceData, and turns every perk database row into a
 * FactionPerkData flagged as current or unlocked against the faction level. Those entries go to
 * the scroller, whose cells are filled by FactionPerkTileDataPopulateCallback. Setup subscribes to
 * multiplayer events that either refresh the XP display from the stored alliance data or open the
 * alliance menu, and OnDestroy removes both subscriptions.
 */
using UnityEngine;
using UnityEngine.UI;
using System.Collections;
using System.Collections.Generic;
using MisaFen;
using TMPro;
using System;
using EnhancedUI.EnhancedScroller;

public class FactionPerksController : PopupContentScreen
{
    [Header("Faction Perks")]
    [SerializeField]
    LORNETIATextMeshProUGUI xpToNextLevel;
    [SerializeField]
    LORNETIATextMeshProUGUI xpProgress;
    [SerializeField]
    ScrollerController perksScrollerController;
    [SerializeField]
    Image xpProgressImage;

    public const string prefabName = "frontEnd_faction_perks";
    public const string infoAlliance = "faction";

    /// <summary>
    /// Set by Populate and read again on every alliance update event, so the XP labels stay blank
    /// until Populate has run with non-null data.
    /// </summary>
    AllianceData alliance_data;

    List<FactionPerkData> perks = new List<FactionPerkData>();

    //////////////////////////////////////
    /// PUBLIC METHODS
    /////////////////////////////////////

    public void Populate(AllianceData _data)
    {
        SetTitle("!!NAV_TITLE_FACTION_PERKS");

        // Labels start blank because the call below fills them only when alliance data is present.
        xpToNextLevel.text = String.Empty;
        xpProgress.text = string.Empty;

        alliance_data = _data;
        OnProcessUpdateAllianceData();

        // Sorts the list returned by the data manager in place, highest level first: IDs 1, 2, 3
        // come out as 3, 2, 1. Each ID is parsed as an integer, so an ID that isn't one makes
        // Int32.Parse throw.
        List<FactionPerkDataItem> database = DataManager<FactionPerksDataManager, FactionPerkDataItem>.Instance.GetDatabase();

        database.Sort((a, b) =>
            {
                int id_a = Int32.Parse(a.ID);
                int id_b = Int32.Parse(b.ID);
                return id_a > id_b ? -1 : (id_a < id_b ? 1 : 0);
            });

        // Stays null when no row's ID equals the faction level, so no cell is picked for
        // centering.
        ScrollerDataBase datacurrent = null;
        foreach (FactionPerkDataItem faction_perk_data_item in database)
        {
            FactionPerkData faction_perk_data = new FactionPerkData();
            faction_perk_data.DataPopulateCallback = FactionPerkTileDataPopulateCallback;
            faction_perk_data.data = faction_perk_data_item;

            // A row whose ID equals the level is marked current but not unlocked, since the
            // unlocked test below is strictly less than. With level 3, rows 1 and 2 are unlocked,
            // row 3 is current, and row 4 and up are neither.
            if (Int32.Parse(faction_perk_data_item.ID) == _data.Level)
            {
                faction_perk_data.CurrentLevel = true;
                datacurrent = faction_perk_data;
            }

            if (Int32.Parse(faction_perk_data_item.ID) < _data.Level)
            {
                faction_perk_data.UnlockedLevel = true;
            }

            perks.Add(faction_perk_data);
        }

        // CenteringCell runs after SetData and Reset, so it works on the data just handed to the
        // scroller.
        perksScrollerController.SetData(perks.ToArray());
        perksScrollerController.Reset();
        perksScrollerController.CenteringCell(datacurrent);
    }
    public override void Setup()
    {
        // These subscriptions last as long as the screen object; OnDestroy undoes both.
        Singleton<ICMultiplayer>.Instance.onProcessUpdateAllianceData += OnProcessUpdateAllianceData;
        Singleton<ICMultiplayer>.Instance.onProcessAllianceJoinRequestAccepted += onProcessAllianceJoinRequestAccepted;
        base.Setup();
    }
    void OnDestroy()
    {
        // Skips unsubscribing when no ICMultiplayer instance exists at teardown.
        if (Singleton<ICMultiplayer>.HasInstance)
        {
            Singleton<ICMultiplayer>.Instance.onProcessUpdateAllianceData -= OnProcessUpdateAllianceData;
            Singleton<ICMultiplayer>.Instance.onProcessAllianceJoinRequestAccepted -= onProcessAllianceJoinRequestAccepted;
        }
    }

    //////////////////////////////////////
    /// QUEUED SCREEN METHODS
    /////////////////////////////////////

    public override IEnumerator PushRoutine(UIScreen.ScreenInfo info)
    {
        // Reads the AllianceData stored under the faction key by whoever queued this screen.
        AllianceData _data = info.TryGet<AllianceData>(infoAlliance);
        Populate(_data);

        return base.PushRoutine(info);
    }

    void FactionPerkTileDataPopulateCallback(EnhancedScrollerCellView cellview, ScrollerDataBase data, GameObject go)
    {
        // Cells without a FactionPerkTileController are left as they are.
        FactionPerkTileController controller = go.GetComponent<FactionPerkTileController>();
        if (controller != null)
        {
            controller.Populate(data as FactionPerkData);
        }

    }

    void OnProcessUpdateAllianceData()
    {
        if (alliance_data != null)
        {
            // The label named for XP to next level is given the alliance level.
            xpToNextLevel.text = alliance_data.Level.ToString();
            xpProgress.text = DataManager<FactionPerksDataManager, FactionPerkDataItem>.Instance.GetFactionExpStrings(alliance_data.XP, alliance_data.XPtoNext);

            if (xpProgressImage != null)
            {
                // Scales the bar on Y by the XP fraction: 250 of 1000 gives 0.25, and an XPtoNext
                // of zero or less gives a full bar.
                xpProgressImage.transform.SetLocalScaleY(DataManager<FactionPerksDataManager, FactionPerkDataItem>.Instance.GetFactionExpPercent(alliance_data.XP, alliance_data.XPtoNext));
            }
        }
    }

    void onProcessAllianceJoinRequestAccepted(string _faction_id, string _faction_name)
    {
        // When a join request is accepted, this screen hands over to the alliance menu.
        Singleton<BottomMenuController>.Instance.OnClickAllianceMenu();
    }
}
