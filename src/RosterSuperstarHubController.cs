using System.Collections;
using MisaFen;
using TMPro;
using UnityEngine;
using UnityEngine.UI;

/// <summary>
/// The superstar hub ("frontEnd_roster_ss"): one wrestler (ScreenInfo "wrestler") with its tabs
/// (details, moves, trainers, gear...) in tabManager. Every tab gets the wrestler through
/// GetScreenInfo. The hub shows the wrestler's name and level, the 3D model (or a 2D sprite on
/// low-end devices) and the trainer boost panel.
/// </summary>
public class RosterSuperstarHubController : UIScreen, IUITabController
{
    public const string INFO_WRESTLER = "wrestler";

    public UITabManager tabManager;
    public UITweenController ShowFromUpgradeSeq;
    public UITweenController QuickHideTween;
    public UITweenController QuickShowTween;
    public GameObject hubContentRoot;
    public LORNETIATextMeshProUGUI wrestlerNameText;
    public LORNETIATextMeshProUGUI wrestlerLevelText;
    public Image wrestler2dSprite;
    public GameObject trainerBoostInfoRoot;
    public ItemTileScript shardItemTile;

    public WrestlerItem CURRENT_WRESTLER { get; private set; }

    private bool mHubHidden;

    public override void Setup()
    {
        if (tabManager != null)
        {
            tabManager.dataProvider = this;
        }
    }

    public override IEnumerator PushRoutine(ScreenInfo info)
    {
        yield return base.PushRoutine(info);
        if (info != null)
        {
            CURRENT_WRESTLER = info.TryGet<WrestlerItem>(INFO_WRESTLER);
        }
        RefreshStats();
        PopulateTrainerBoostInfo();
        if (tabManager != null && tabManager.tabCount > 0)
        {
            tabManager.OpenTab(0, null, true);
        }
        Handle3DModelVisibility();
    }

    // ---- IUITabController ------------------------------------------------------------------

    public bool CanTabBeOpened(string tabScreenPrefabName)
    {
        return CURRENT_WRESTLER != null;
    }

    public bool CanTabBeClosed(string tabScreenPrefabName)
    {
        return true;
    }

    public void OnTabChangeStart()
    {
    }

    public void OnTabChanged()
    {
        Handle3DModelVisibility();
    }

    public ScreenInfo GetScreenInfo(string tabScreenPrefabName)
    {
        ScreenInfo info = new ScreenInfo();
        info.Add(INFO_WRESTLER, CURRENT_WRESTLER);
        return info;
    }

    /// <summary>
    /// The skins button (skin gate on): the wrestler's skin select screen.
    /// </summary>
    public void OnClickSkins()
    {
        if (CURRENT_WRESTLER == null || !UIManager.Instance.DevSkin_Active)
        {
            return;
        }
        ScreenInfo info = new ScreenInfo();
        info.Add(INFO_WRESTLER, CURRENT_WRESTLER);
        UIManager.Instance.QueuePush("frontEnd_roster_skin_select", info);
    }

    // ---- hub display -------------------------------------------------------------------------

    /// <summary>
    /// Shows the wrestler's name and level again (after a level up, promote, move upgrade...).
    /// </summary>
    public void RefreshStats()
    {
        if (CURRENT_WRESTLER == null)
        {
            return;
        }
        if (wrestlerNameText != null)
        {
            wrestlerNameText.text = CURRENT_WRESTLER.Form.Name;
        }
        if (wrestlerLevelText != null)
        {
            wrestlerLevelText.text = CURRENT_WRESTLER.Level.ToString();
        }
    }

    /// <summary>
    /// The trainer boost panel shows while the wrestler has trainers set.
    /// </summary>
    public void PopulateTrainerBoostInfo()
    {
        if (trainerBoostInfoRoot == null || CURRENT_WRESTLER == null)
        {
            return;
        }
        bool hasTrainer = false;
        if (CURRENT_WRESTLER.Trainers != null)
        {
            foreach (Trainer trainer in CURRENT_WRESTLER.Trainers)
            {
                hasTrainer |= trainer != null;
            }
        }
        trainerBoostInfoRoot.SetActive(hasTrainer);
    }

    public void ShowBoostInfo()
    {
        if (trainerBoostInfoRoot != null)
        {
            trainerBoostInfoRoot.SetActive(true);
        }
    }

    /// <summary>
    /// The 3D model shows while the hub is visible; low-end devices show the 2D sprite instead.
    /// </summary>
    public void Handle3DModelVisibility()
    {
        if (!Singleton<FrontEndWrestlerController>.HasInstance)
        {
            return;
        }
        if (mHubHidden || !gameObject.activeInHierarchy)
        {
            Singleton<FrontEndWrestlerController>.Instance.HideWrestlerInSSHub();
        }
        else
        {
            Singleton<FrontEndWrestlerController>.Instance.ShowWrestlerInSSHub();
        }
    }

    /// <summary>
    /// Hides (or shows again) the hub's content for a sequence played over it.
    /// </summary>
    public IEnumerator QuickHideHub(bool hide)
    {
        mHubHidden = hide;
        UITweenController tween = hide ? QuickHideTween : QuickShowTween;
        if (tween != null)
        {
            tween.Play();
            while (tween.AnyTweenPlaying())
            {
                yield return null;
            }
        }
        if (hubContentRoot != null)
        {
            hubContentRoot.SetActive(!hide);
        }
        Handle3DModelVisibility();
    }

    public void SpawnWrestler2dSprite(WrestlerItem wrestler)
    {
        if (wrestler2dSprite == null || wrestler == null)
        {
            return;
        }
        wrestler2dSprite.gameObject.SetActive(true);
        new InventoryItem(wrestler.Form.ID).LoadItemTextureToImage(wrestler2dSprite);
    }

    /// <summary>
    /// The tile of the wrestler's shards (promote needs them).
    /// </summary>
    public ItemTileScript GetShardItemTile()
    {
        return shardItemTile;
    }

    // ---- tutorial targets --------------------------------------------------------------------

    public RosterSuperstarTrainersController GetTrainerTabGameObject()
    {
        if (tabManager != null && tabManager.activeTabScreen is RosterSuperstarTrainersController)
        {
            return tabManager.activeTabScreen as RosterSuperstarTrainersController;
        }
        return GetComponentInChildren<RosterSuperstarTrainersController>();
    }

    public GameObject GetTrainerSlotGameObject(int slot)
    {
        RosterSuperstarTrainersController trainers = GetTrainerTabGameObject();
        return trainers != null ? trainers.GetTrainerSlotGameObject(slot) : null;
    }

    public GameObject GetTrainerSetButtonGameObject(int slot)
    {
        RosterSuperstarTrainersController trainers = GetTrainerTabGameObject();
        return trainers != null ? trainers.GetTrainerSetGameObject(slot) : null;
    }
}
