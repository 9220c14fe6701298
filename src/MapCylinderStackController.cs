/*
 * Stack screen for the map cylinder. PushRoutine reads the menu type, league, optional target
 * quest and difficulty from the screen info, and fills the map through MapCylinderController. It
 * then shows the bottom menu, makes sure the portraits are active, points the PVE mode select at
 * the league, and creates the sidebar the first time. Focus changes are passed to the event info
 * screen and the sidebar before the base class handles them. OpenEventInfo keeps at most one event
 * info screen: if one exists, it is closed, and a coroutine waits for it to be gone before
 * creating the new one.
 */
using MisaFen;
using UnityEngine;
using System.Collections;
using System.Collections.Generic;


public class MapCylinderStackController : StackBaseController
{
    public const string prefabName = "frontEnd_cylinder";
    public const string infoTargetQuest = "TargetQuest";
    public const string infoMenuType = "MenuType";
    public const string infoLeague = "League";
    public const string infoDiff = "Difficulty";

    public PVESidebarController sidebarController { get; private set; }
    public PVEQuestInfoTileScript eventInfoScreen { get; private set; }

    /// <summary>
    /// Info from the last push, kept so ResetDifficulty can rewrite the stored difficulty; before
    /// the first push ResetDifficulty does nothing.
    /// </summary>
    public UIScreen.ScreenInfo lastScreenInfo = null;
    private Coroutine coCreateEventInfoWait;

    public override void Setup()
    {
    }

    public void ResetDifficulty(int diff)
    {
        if (lastScreenInfo != null)
        {
            lastScreenInfo.Replace(infoDiff, diff);
        }
    }

    public override IEnumerator PushRoutine(UIScreen.ScreenInfo info)
    {
        lastScreenInfo = info;

        type = info.Get<MenuType>(infoMenuType);
        LeagueData league = info.Get<LeagueData>(infoLeague);
        QuestData target_quest = info.TryGet<QuestData>(infoTargetQuest);
        int diff = info.TryGet<int>(infoDiff);

        PopulateMap(league, target_quest, diff);

        // The menu is chosen by the enum name of the pushed menu type.
        BottomMenuController.Instance.ShowSingleMenu(type.ToString(), false, true);


        // Code for restoring portraits
        RestoreMapPortraits();


        ModeSelectPVEController modeSelect = UIManager.Instance.TryGetScreen<ModeSelectPVEController>();
        if (modeSelect != null && league != null)
        {
            modeSelect.FocusLeague = league;
        }

        // Creates Sidebar
        if (sidebarController == null)
        {
            UIScreen prefab = UIManager.Instance.GetScreenPrefab("frontEnd_pve_sidebar");
            // Created once and parented to this screen, so later pushes reuse it and it is
            // destroyed together with this screen.
            sidebarController = UIScreen.Create(prefab, false) as PVESidebarController;
            sidebarController.Init();
            sidebarController.transform.SetParent(transform);
        }


        // Clears the seen-map mark for this book id, league id and difficulty.
        PVEStackCountManager.Instance.RemoveSeenMap(league.BookID, league.ID, diff);

        yield return null;
    }

    public void PopulateMap(LeagueData _league, QuestData _tap_target_quest, int _diff)
    {
        MapCylinderController.Instance.Populate(_league, _diff, _tap_target_quest);

        // TWEAK: Disable Input during FTUE
        bool Input = TutorialController.Instance.IsFTUEComplete();
        if (!Input)
        {
            Input = TutorialController.Instance.IsBlockComplete("Fight4");
        }

        MapCylinderController.Instance.CylinderSpinScript.useTouchInput = Input;
    }

    public override void OnFocus()
    {
        RestoreMapPortraits();

        // controllers
        if (TopMenuController.HasInstance)
        {
            TopMenuController.Instance.UpdateTopIconSprite(MenuType.FightModal);

        }

        if (eventInfoScreen != null)
        {
            eventInfoScreen.OnFocus();
            eventInfoScreen.ReSelectCurrentSelectedQuest();
        }

        if (sidebarController != null)
        {
            sidebarController.OnFocus();
        }

        base.OnFocus();
    }

    public override void OnLosingFocus(EventDelegate.Callback callback = null)
    {
        if (eventInfoScreen != null)
        {
            // The callback is handed to the event info screen and then cleared, so
            // base.OnLosingFocus receives null and the callback cannot run twice.
            eventInfoScreen.OnLosingFocus(callback);
            callback = null;
        }

        if (sidebarController != null)
        {
            sidebarController.OnLosingFocus(null);
        }
        base.OnLosingFocus(callback);
    }

    public override void OnLostFocus()
    {
        if (eventInfoScreen != null)
        {
            eventInfoScreen.OnLostFocus();
        }

        if (sidebarController != null)
        {
            sidebarController.OnLostFocus();
        }

        base.OnLostFocus();
    }

    public override void Back()
    {
        base.Back();
    }

    private void RestoreMapPortraits()
    {
        if (MapCylinderController.Instance.PortraitSpawnParent.activeInHierarchy == false)
        {
            MapCylinderController.Instance.PortraitSpawnParent.SetActive(true);
        }
    }

    public void OnDestroy()
    {
        // Null check, Frontend OnDestroy bug fix
        if (MapCylinderController.HasInstance)
        {
            // Clears the controller's current league when this screen goes; HasInstance guards
            // against the controller having been destroyed first.
            MapCylinderController.Instance.CurrentLeague = null;
        }

    }


    ///////// Event Info
    public void OpenEventInfo(MapNodeClass node)
    {
        if (eventInfoScreen != null)
        {
            eventInfoScreen.CloseEventInfo();
            // A wait already pending is stopped, so only the most recently requested node gets a
            // screen.
            if (coCreateEventInfoWait != null)
            {
                StopCoroutine(coCreateEventInfoWait);
            }
            coCreateEventInfoWait = StartCoroutine(CreateEventInfoWait(node));
        }
        else
        {
            CreateEventInfo(node);
        }
    }

    private IEnumerator CreateEventInfoWait(MapNodeClass _node)
    {
        // A destroyed Unity object compares equal to null, so this loop ends once the closed
        // screen has been destroyed.
        while (eventInfoScreen != null)
        {
            yield return null;
        }

        CreateEventInfo(_node);
    }

    private void CreateEventInfo(MapNodeClass node)
    {
        UIScreen prefab = UIManager.Instance.GetScreenPrefab("frontEnd_event_info");
        eventInfoScreen = UIScreen.Create(prefab, false) as PVEQuestInfoTileScript;
        // The node is passed in before the screen is parented to this stack screen.
        eventInfoScreen.Init(node);
        eventInfoScreen.transform.SetParent(transform);
    }
}
