/*
 * Drives one mission tile. It fills the title, description, progress text, bar and reward item
 * tiles from either a MissionInfo or a MissionTileCell, then picks one of four states. The state
 * setter switches frames, the Go and Claim buttons, and colors. Go turns the cell's completion
 * condition into a deep-link URI for DeepLinkManager. Claim either grants rewards locally during
 * the first-time tutorial, or has the cell's progress object claim them and then hands the tile to
 * MissionMainController. A busy flag makes rush requests ignore repeat taps until a callback
 * clears it.
 */
using System;
using System.Collections.Generic;
using UnityEngine;
using UnityEngine.UI;
using MisaFen;
using TMPro;

using Random = UnityEngine.Random;
using Datum = System.Collections.Generic.Dictionary<string, object>;

public class MissionTileController : MonoBehaviour
{
    [SerializeField]
    UnityEngine.UI.Image[]  typeColoredImages;
    [SerializeField]
    Image[]                 typeColoredBarImages;
    [SerializeField]
    GameObject[]            NormalFrames;
    [SerializeField]
    GameObject[]            DullFrames;
    [SerializeField]
    LORNETIATextMeshProUGUI title;
    [SerializeField]
    LORNETIATextMeshProUGUI description;
    [SerializeField]
    LORNETIATextMeshProUGUI rewardLabel;
    [SerializeField]
    LORNETIATextMeshProUGUI progress;
    [SerializeField]
    LORNETIATextMeshProUGUI progressDup;
    [SerializeField]
    Image              progressBarImage;
    [SerializeField]
    Button              completeButton;
    [SerializeField]
    Color               limitedTimeColor;   // Color for title/icon of a limited-time mission.
    [SerializeField]
    Color               completeColor;      // Color for title/icon of a completed mission.
    [SerializeField]
    Color               defaultColor;       // Color for title/icon otherwise.
    [SerializeField]
    Color               missionDisabledColor; // Color for title/icon of a disabled mission.
    [SerializeField]
    Color               limitedTimeBarColor;   // Color for title/icon of a limited-time mission.
    [SerializeField]
    Color               completeBarColor;      // Color for title/icon of a completed mission.
    [SerializeField]
    Color               defaultBarColor;       // Color for title/icon otherwise.
    [SerializeField]
    Color               fadedTextColor;

    #region v2
    [Header("v2")]
    [SerializeField]
    public GameObject MainContent;
    [SerializeField]
    GameObject[] CollectedChecks;
    [SerializeField]
    GameObject GoButtonHolder;
    [SerializeField]
    GameObject ClaimButtonHolder;
    [SerializeField]
    public GameObject[] RewardHolders;
    /// <summary>
    /// Indexed in parallel with RewardHolders: slot idx shows its item tile under
    /// RewardHoldersAttachPoints[idx]. Loops over RewardHolders.Length index this array, so it must
    /// be at least as long, and SetBGStyle needs a CanvasGroup on each entry.
    /// </summary>
    [SerializeField]
    GameObject[] RewardHoldersAttachPoints;
    [SerializeField]
    public UITweenController claimRewardsTween;
    [SerializeField]
    public UITweenController[] claimRewardItemsTweens;
    [SerializeField]
    public UITweenController dropTileDownTween;
    [SerializeField]
    public UITweenController shiftTileUpTween;
    [SerializeField]
    public GameObject NewLabel;

    #endregion

    public event Action<MissionTileController>  OnRemoved;

    public AudioClip            ClaimSound;
    public AudioClip            clickSound;
    public AudioClip            InventorySound;

    /// <summary>
    /// Populate picks one of these states, and the currState setter applies the matching visuals.
    /// </summary>
    enum MissionTileState
    {
        PROGRESS,
        COMPLETED,
        TIMEOUT,
        COLLECTED,
    };

    MissionTileState    m_CurrState = MissionTileState.PROGRESS;

    MissionInfo         m_Mission;

    public static readonly Dictionary<MissionType, string> MISSION_TYPE_LABELS = new Dictionary<MissionType, string>
    {
        { MissionType.Victory,      "!!MISSION_TYPE_VICTORY" },
        { MissionType.SS_Levelup,   "!!MISSION_TYPE_SS_LEVELUP" },
        { MissionType.Loot,         "!!MISSION_TYPE_LOOT" },
        { MissionType.UseItem,      "!!MISSION_TYPE_USE_ITEM" },
        { MissionType.Enhance,      "!!MISSION_TYPE_ENHANCE" },
        { MissionType.Moves,        "!!MISSION_TYPE_MOVES" },
        { MissionType.Moves_Levelup,"!!MISSION_TYPE_MOVES_LEVELUP" },
        { MissionType.Posters,      "!!MISSION_TYPE_POSTERS" },
        { MissionType.FactionJoin,  "!!MISSION_TYPE_FACTION_JOIN" },
        { MissionType.FactionBeg,   "!!MISSION_TYPE_FACTION_BEG" },
        { MissionType.FactionHelp,  "!!MISSION_TYPE_FACTION_HELP" },
        { MissionType.Talent,       "!!MISSION_TYPE_TALENT" },
        { MissionType.Rarity,       "!!MISSION_TYPE_RARITY" },
    };

    RBEEventData                    mEvent;
    RBEUser                         mProgress;

    /// <summary>
    /// Set by ReadyForServerCall and cleared by OnMissionCallback or by the cash offer's cancel
    /// callback.
    /// </summary>
    bool                            m_IsWaitingForServerCallback = false;

    /// <summary>
    /// Set only by Populate(MissionTileCell); the claim and Go paths dereference it directly, so
    /// they assume that overload has run.
    /// </summary>
    MissionTileCell                                                             Cell;

    /// <summary>
    /// Reward count from the previous Populate(MissionTileCell); when the new count matches, the
    /// existing item tiles are reused instead of destroyed.
    /// </summary>
    int                rewardCount;

    /// <summary>
    /// Limited time takes precedence over state: a limited-time mission keeps limitedTimeColor even
    /// when completed or timed out. Timed-out tiles get missionDisabledColor with a white bar;
    /// PROGRESS and COLLECTED fall through to the defaults.
    /// </summary>
    void UpdateMissionTypeColor()
    {
        Color       c = defaultColor;
        Color       barC = defaultBarColor;

        if (m_Mission.IsLimitedTime)
        {
            c = limitedTimeColor;
            barC = limitedTimeBarColor;
        }
        else if (currState == MissionTileState.COMPLETED)
        {
            c = completeColor;
            barC = completeBarColor;
        }
        else if (currState == MissionTileState.TIMEOUT)
        {
            c = missionDisabledColor;
            barC = Color.white;
        }

        foreach(Image img in typeColoredImages)
        {
            if (img != null)
                img.color = c;
        }

        foreach (Image img in typeColoredBarImages)
        {
            if (img != null)
                img.color = barC;
        }
        
    }

    /// <summary>
    /// Assigning restyles the tile right away, even when the value is unchanged.
    /// </summary>
    MissionTileState currState
    {
        get{ return m_CurrState; }
        set
        {
            m_CurrState = value;

            switch(m_CurrState)
            {
                case MissionTileState.PROGRESS:
                    SetBGStyle(true);

                    completeButton.gameObject.SetActive(false);
                    if (GoButtonHolder != null)
                    {
                        GoButtonHolder.SetActive(true);
                        // The break leaves the switch early, so in this case ClaimButtonHolder is
                        // not hidden and the Go button stays shown.
                        if (Cell == null || Cell.Event == null)
                            break;
                        // Event missions whose condition is "mission" get no Go button;
                        // OnClickGo's "mission" case only switches tabs.
                        if (Cell.Event.EventType == RBEEventType.Mission && Cell.PointMethod.CompletionCondition == "mission")
                        {
                            GoButtonHolder.SetActive(false);
                        }
                    }
                    if (ClaimButtonHolder != null)
                        ClaimButtonHolder.SetActive(false);
                    break;
                case MissionTileState.COMPLETED:
                    SetBGStyle(true);

                    completeButton.gameObject.SetActive(true);
                    if (GoButtonHolder != null)
                        GoButtonHolder.SetActive(false);
                    if (ClaimButtonHolder != null)
                    {
                        // The scale is set absolutely, so entering COMPLETED again does not shrink
                        // the button further.
                        Button claimButton = ClaimButtonHolder.GetComponentInChildren<Button>();
                        if (claimButton != null)
                            claimButton.transform.localScale = new Vector3(0.75f, 0.75f, 1);

                        ClaimButtonHolder.SetActive(true);
                    }
                    break;
                case MissionTileState.TIMEOUT:
                    SetBGStyle(false);

                    completeButton.gameObject.SetActive(false);
                    if (GoButtonHolder != null)
                        GoButtonHolder.SetActive(false);
                    if (ClaimButtonHolder != null)
                        ClaimButtonHolder.SetActive(false);
                    break;
                case MissionTileState.COLLECTED:
                    SetBGStyle(false);

                    completeButton.gameObject.SetActive(false);
                    if (GoButtonHolder != null)
                        GoButtonHolder.SetActive(false);
                    if (ClaimButtonHolder != null)
                        ClaimButtonHolder.SetActive(false);
                    break;
            }

            // In the V2 layout image colors are left untouched.
            if (!MissionManager.V2)
            {
                UpdateMissionTypeColor();
            }
        }
    }

    /// <summary>
    /// SetRewardScale picks one of these three: 1 reward uses the first, 2 the second, and any
    /// other count (0, 3, 4…) the third.
    /// </summary>
    [SerializeField]
    public float PrizeScale1Prize = 0.45f;
    [SerializeField]
    public float PrizeScale2Prize = 0.4f;
    [SerializeField]
    public float PrizeScale3Prize = 0.35f;

    public MissionInfo mission
    {
        get { return m_Mission; }
    }

    void Update()
    {
        if (m_Mission == null)
            return;
    }

    /// <summary>
    /// State precedence is claimable, then collected, then any positive DumpTimer as timeout, else
    /// in progress; a mission that is both claimable and collected shows as COMPLETED.
    /// </summary>
    public void Populate(MissionInfo mission)
    {
        m_Mission = mission;

        if (mission.CanClaim)
        {
            currState = MissionTileState.COMPLETED;
        }
        else if (mission.IsCollected)
        {
            currState = MissionTileState.COLLECTED;
        }
        else if (mission.DumpTimer > 0)
        {
            currState = MissionTileState.TIMEOUT;
        }
        else
        {
            currState = MissionTileState.PROGRESS;
        }

        title.text = mission.Title;
        description.text = (currState != MissionTileState.COLLECTED ? mission.Description : LORNETIALocalization.Get("!!COLLECTED"));
        progress.text = string.Format("{0}/{1}", mission.Progress, mission.Target);
        if (progressDup != null)
            progressDup.text = progress.text;

        // The 1.0f factors force float division: progress 3 of target 5 gives 0.6 rather than
        // integer 0, and Clamp01 caps 7 of 5 at 1.
        progressBarImage.fillAmount = Mathf.Clamp01(mission.Progress * 1.0f / (mission.Target * 1.0f));
        

        Update();

        // Only with R2 active are reward tiles rebuilt from scratch: every slot is emptied and
        // hidden, then one slot per reward gets a new item tile, so the slot arrays must hold at
        // least as many entries as the mission has rewards.
        if (UIManager.Instance.R2_Active)
        {
            int missionRewardCount = mission.Reward.Length;
            List<RewardEntry> allRewards = new List<RewardEntry>();
            for (int mi = 0; mi < missionRewardCount; mi++)
            {
                RewardEntry rewardEntry = new RewardEntry(mission.Reward[mi], null, null, -1, false);
                allRewards.Add(rewardEntry);
            }

            for (int idx = 0; idx < RewardHolders.Length; ++idx)
            {
                RewardHoldersAttachPoints[idx].transform.DestroyAllChildren();
                RewardHolders[idx].SetActive(false);
            }
            for (int idx = 0; idx < allRewards.Count; ++idx)
            {
                RewardHolders[idx].SetActive(true);
                ItemTileScript itemTile = ItemTileScript.CreateItemTile(RewardHoldersAttachPoints[idx].transform);
                if (itemTile != null)
                {
                    itemTile.Populate(allRewards[idx], ItemNumberOrientation.Below, -1, null, null, false);
                }
            }
        }

        // Runs whether or not R2 is active.
        SetRewardScale(mission.Reward.Length);
    }

    public void PlayInsertTween()
    {
    }

    public void PlayRemoveTween(EventDelegate.Callback onFinished)
    {
    }

    void OnClickReward(PosterTileScript _sc)
    {
        RewardEntry re = _sc.mReward;

        UIScreen.ScreenInfo info = new UIScreen.ScreenInfo();

        if (re.ItemRewarded.Poster != null)
        {
            info.Add("poster", re.ItemRewarded.Poster);
            UIManager.Instance.QueuePush("frontEnd_poster_detail", info);
        }
    }

    void OnClickReward(CurrencyTileScript _ct)
    {
        RewardEntry re = _ct.CurrencyReward;

        if (re.ItemRewarded.Currency != null)
        {
            InventoryModalsScript.ShowLoot(re.ItemRewarded.Currency, re.Amount, true, false);
        }

        LORNETIASoundPlayer.Instance.PlayOneShot(InventorySound, false );
    }

    /// <summary>
    /// Limited-time missions, and missions whose data category is exactly "base" (ordinal,
    /// case-sensitive), cannot be trashed.
    /// </summary>
    bool IsTrashable()
    {
        if (m_Mission.IsLimitedTime)
            return false;

        if (string.Equals( DataManager<MissionDataDataManager, MissionData>.Instance.GetData(m_Mission.ID).Category, "base" ))
            return false;

        return true;
    }

    public bool isWaitingForServerCallback
    {
        get { return m_IsWaitingForServerCallback; }
    }

    /// <summary>
    /// Test-and-set: the first call takes the busy flag and returns true. Later calls return false
    /// until a callback clears the flag, so every caller path needs one that does.
    /// </summary>
    bool ReadyForServerCall()
    {
        if (m_IsWaitingForServerCallback)
            return false;

        m_IsWaitingForServerCallback = true;

        return true;
    }

    public void OnClickDump()
    {
        
    }
    /// <summary>
    /// Before the first-time tutorial is complete, the claim bypasses the cell's progress object
    /// and grants rewards locally, without the claim sound. Otherwise the progress object claims
    /// and calls AfterClaimCallback; when Progress is null nothing is claimed, but the sound still
    /// plays.
    /// </summary>
    public void OnClickClaim()
    {
        if (!TutorialController.Instance.IsFTUEComplete())
        {
            FakeAfterClaimCallbackForFTUE();
            return;
        }

        if (Cell.Progress != null)
        {
            Cell.Progress.OnClickClaim(AfterClaimCallback);
        }
        LORNETIASoundPlayer.Instance.PlayOneShot(ClaimSound, false);
    }

    /// <summary>
    /// Adds each reward of the claimable milestone to local inventory under a tutorial analytics
    /// transaction. Clearing the claimable entry makes the repopulate resolve the tile to COLLECTED
    /// once points reach the target.
    /// </summary>
    void FakeAfterClaimCallbackForFTUE()
    {
        WPAnalyticsTransaction withdrawTransaction = new WPAnalyticsTransaction("rewards", "tutorial", null);
        foreach (var entry in Cell.MSClaimableEntry.RewardEntries)
        {
            PlayerInfoScript.Instance.SaveData.ResourcesData.AddRewardInventoryItemLocal(entry, withdrawTransaction, true);
        }
        Cell.MSClaimableEntry = null;
        Populate(Cell);
    }
    void AfterClaimCallback(bool success, Dictionary<string, object> dict)
    {
        if (success)
        {
            WPAnalyticsManager.Instance.TrackMissionProgress(Cell, "Claimed");
        }

        // Progression is saved whether or not the claim succeeded; only the analytics event
        // depends on success.
        RBEManager.Instance.SaveRBEProgressionToPlayerPref(string.Empty);

        // Still need this even if sucess fails. Else relaunching Mission screen will show claimed mission.
        Cell.MSClaimableEntry = null;

        // The main mission screen takes over this tile for the collection sequence.
        UIManager.Instance.GetScreen<MissionMainController>().StartCollectionSequence(this);
    }

    /// <summary>
    /// During the tutorial, Go always jumps to the fixed tutorial quest and its league, using an
    /// empty league ID when the quest has none. Afterwards, the cell's completion condition picks a
    /// deep-link URI; an unmatched condition or a null point method leaves the URI null, so only
    /// the click sound plays.
    /// </summary>
    public void OnClickGo()
    {
        if (!TutorialController.Instance.IsFTUEComplete())
        {
            QuestData ftueQuest = DataManager<QuestDataManager, QuestData>.Instance.GetData("Q_FTUE_001");
            DeepLinkManager.Instance.JumpToPvELeague(ftueQuest.League == null ? string.Empty : ftueQuest.League.ID, ftueQuest.ID, -1, false);
            DeepLinkManager.Instance.StartDeepLinkJump();
            return;
        }

        Uri randomUrl = null;
        if (Cell.PointMethod != null)
        {
            switch (Cell.PointMethod.CompletionCondition)
            {
                case "win":
                    randomUrl = new Uri("tidalwave://dat.Action.fight");
                    break;
                case "collectStars":
                    // Builds a URI such as dat.Action.quests/quest=<id>/league=<id>, adding the
                    // league segment only when the quest has a league; with no quest found it
                    // falls back to the fight action.
                    QuestData furthestUnclaimed = PlayerInfoScript.Instance.SaveData.PVEProgressionData.FindFurthestQuest();
                    if (furthestUnclaimed != null)
                    {
                        string uri = "tidalwave://dat.Action.quests";
                        uri += "/quest=" + furthestUnclaimed.ID;
                        if (furthestUnclaimed.League != null)
                        {
                            uri += "/league=" + furthestUnclaimed.League.ID;
                        }
                        randomUrl = new Uri(uri);
                    }
                    else
                    {
                        randomUrl = new Uri("tidalwave://dat.Action.fight");
                    }
                        
                    break;
                case "Rarity":
                    randomUrl = new Uri("tidalwave://dat.Action.roster");
                    break;
                case "Talent":
                    randomUrl = new Uri("tidalwave://dat.Action.roster");
                    break;
                case "battle":
                        // "pvp" opens rivalries; "pve" and any other type open the fight action.
                        string battleType = Cell.PointMethod.CompletionType1;
                        switch (battleType)
                        {
                            case "pvp":
                                randomUrl = new Uri("tidalwave://dat.Action.rivalries");
                                break;
                            case "pve":
                                randomUrl = new Uri("tidalwave://dat.Action.fight");
                                break;
                            default:
                                randomUrl = new Uri("tidalwave://dat.Action.fight");
                                break;
                        }
                    break;
                case "levelSS":
                    randomUrl = new Uri("tidalwave://dat.Action.roster");
                    break;
                case "levelAbility":
                    randomUrl = new Uri("tidalwave://dat.Action.roster");
                    break;
                // Navigates inside the mission screen by switching to tab 0 and sets no URI.
                case "mission":
                    MissionMainController missionController = UIManager.Instance.GetScreen<MissionMainController>();
                    if (missionController != null)
                        missionController.OnTapTab(0);
                    break;
                case "gacha":
                    randomUrl = new Uri("tidalwave://dat.Action.gachamain");
                    break;
                case "gear":
                    randomUrl = new Uri("tidalwave://dat.Action.roster");
                    break;
                case "recruit":
                    randomUrl = new Uri("tidalwave://dat.Action.gachamain");
                    break;
                case "factionXP":
                    randomUrl = new Uri("tidalwave://dat.Action.fight");
                    break;
                case "factionHelp":
                    randomUrl = new Uri("tidalwave://dat.Action.alliance");
                    break;
                case "fameUp":
                    randomUrl = new Uri("tidalwave://dat.Action.rivalries");
                    break;
                case "addWarscore":
                    randomUrl = new Uri("tidalwave://dat.Action.factionwar");
                    break;
                case "obtainItem":
                case "playerXP":
                    randomUrl = new Uri("tidalwave://dat.Action.fight");
                    break;
                    
            }
        }

        if(randomUrl != null)
            DeepLinkManager.Instance.HandleOnDeepLinkRequested(randomUrl);
        LORNETIASoundPlayer.Instance.PlayOneShot(clickSound, false);
    }

    /// <summary>
    /// Takes the busy flag first, so a second tap is ignored while a request is pending. When owned
    /// hard currency is below the speedup cost, a cash pack offer asks for the shortfall (cost 50
    /// with 30 owned asks for 20); it takes RushMission as its completion callback and a cancel
    /// callback that releases the flag. Otherwise the rush happens directly.
    /// </summary>
    public void OnClickRushRefresh()
    {
        if (!ReadyForServerCall())
            return;
        
        string cashCurrency = "HardCurrency";
        string currencyName = DataManager<CurrencyDataManager, CurrencyData>.Instance.GetData(cashCurrency).CurrencyName;
        int ownedCashAmount = PlayerInfoScript.Instance.SaveData.ResourcesData.GetCurrencyAmount(cashCurrency);
        
        if (ownedCashAmount < m_Mission.SpeedupCost)
        {
            StorePackOfferPopup.ShowCashPackOffer(m_Mission.SpeedupCost - ownedCashAmount, LORNETIALocalization.Get("!!CURRENCY_CASH_ACCESS_LOOT"), RushMission, new WPAnalyticsManager.ProposalContext(WPAnalyticsManager.ProposalLocationType.loot, WPAnalyticsManager.ProposalLocationType.loot.ToString()), () => { m_IsWaitingForServerCallback = false; });
        }
        else
        {
           RushMission();
        }
    }

    void RushMission()
    {
    }

    /// <summary>
    /// Clears the busy flag before anything else, raises OnRemoved only on success, and refreshes
    /// the main mission screen in both cases.
    /// </summary>
    void OnMissionCallback(bool success, Dictionary<string, object> dict)
    {
        m_IsWaitingForServerCallback = false;

        if (success == true)
        {
            if (OnRemoved != null)
                OnRemoved(this);
        }
        else
        {
            LORNETIADebug.LogCriticalError("Mission call failed");
        }

        MissionMainController controller = UIManager.Instance.GetScreen<MissionMainController>();
        controller.Refresh();
    }

    #region Refactoring v2
    public MissionTileCell CellData { get { return Cell; } }

    /// <summary>
    /// Resets the content's visibility and position, then derives the state from points against
    /// target. Reaching the target with a claimable milestone entry gives COMPLETED, reaching it
    /// without one gives COLLECTED, and staying below gives PROGRESS.
    /// </summary>
    public void Populate(MissionTileCell _entry)
    {
        Cell = _entry;
        MainContent.SetActive(true);
        MainContent.transform.localPosition = Vector3.zero;

        int targetCount = Cell.target;

        int scalarPoint = Cell.point;

        currState = MissionTileState.PROGRESS;

        if (scalarPoint >= targetCount)
        {
            if (Cell.MSClaimableEntry == null)
            {
                currState = MissionTileState.COLLECTED;
            }
            else
            {
                currState = MissionTileState.COMPLETED;
            }
        }

        // Clamped for display only: 12 points of target 10 shows "10/10" and a full bar.
        if (scalarPoint > targetCount)
        {
            scalarPoint = targetCount;
        }

        progress.text = string.Format("{0}/{1}", scalarPoint, targetCount);
        if (progressDup != null)
            progressDup.text = progress.text;
        progressBarImage.fillAmount = Mathf.Clamp01(scalarPoint / (float)targetCount);

        title.text = LORNETIALocalization.Get(Cell.Event.EventName);

        string milestoneIndex = string.Empty;
        if (Cell.MSEntry != null)
        {
            milestoneIndex = Cell.MSEntry.MilestoneIndex.ToString();
        }
        // The milestone index replaces "<tier>" in the localized event name; without a milestone
        // entry the placeholder is simply removed.
        title.text = title.text.Replace("<tier>", milestoneIndex);

        description.text = LORNETIALocalization.Get(Cell.Event.Description);

        string expectedPointInfo = _entry.PointMethod.CompletionConditionDisplay;
        string count = _entry.PointMethod.CompletionCount.ToString();
        string subDesc = _entry.PointMethod.CompletionTypeDisplay1;
        string subDesc2 = _entry.PointMethod.CompletionTypeDisplay2;

        // PointTypeDescription is used as a format string with {0} condition display, {1} count,
        // {2} and {3} type displays, overwriting the localized description set just above.
        description.text = string.Format(_entry.PointMethod.PointTypeDescription, expectedPointInfo, count, subDesc, subDesc2);

        // Without a milestone entry the tile shows no rewards.
        List<RewardEntry> allRewards = Cell.MSEntry != null ? Cell.MSEntry.RewardEntries : new List<RewardEntry>();

        // Slots are emptied only when the reward count changed; with the same count the existing
        // item tiles are found below and repopulated in place.
        if (this.rewardCount != allRewards.Count)
        {
            for (int idx = 0; idx < RewardHolders.Length; ++idx)
            {
                RewardHoldersAttachPoints[idx].transform.DestroyAllChildren();
                RewardHolders[idx].SetActive(false);
            }
        }

        for (int idx = 0; idx < allRewards.Count; ++idx)
        {
            // Rewards beyond the number of slots are skipped.
            if(idx >= RewardHolders.Length)
            {
                continue;
            }
            ItemTileScript itemTile = RewardHoldersAttachPoints[idx].GetComponentInChildren<ItemTileScript>();
            if(itemTile == null)
            {
                itemTile = ItemTileScript.CreateItemTile(RewardHoldersAttachPoints[idx].transform);
            }
            RewardHolders[idx].SetActive(true);
            // Undoes the 0.5 dimming that the state setter's SetBGStyle may have applied above;
            // for collected tiles the block below dims the used slots again.
            RewardHoldersAttachPoints[idx].GetComponent<CanvasGroup>().alpha = 1.0f;
            if (itemTile != null)
            {
                itemTile.Populate(allRewards[idx], ItemNumberOrientation.Below, -1, null, null, false);
            }
        }
        this.rewardCount = allRewards.Count;

        // Shown only when the cell's progress object flags the mission as new.
        if (NewLabel != null)
        {
            NewLabel.SetActive(false);
            if (Cell.Progress != null)
            {
                NewLabel.SetActive(Cell.Progress.IsNew);
            }
        }

        // Collected tiles replace the description, empty the progress text and bar, and dim each
        // used reward slot.
        if (currState == MissionTileState.COLLECTED)
        {
            description.text = LORNETIALocalization.Get("!!COLLECTED");
            progressBarImage.fillAmount = 0;
            progress.text = string.Empty;
            if (progressDup != null)
                progressDup.text = string.Empty;
            for (int idx = 0; idx < allRewards.Count; ++idx)
            {
                if (idx >= RewardHoldersAttachPoints.Length)
                {
                    continue;
                }
                RewardHoldersAttachPoints[idx].GetComponent<CanvasGroup>().alpha = 0.5f;
            }
        }
        SetRewardScale(allRewards.Count);
    }
    public GameObject GetGoButton()
    {
        return this.GoButtonHolder.GetComponentInChildren<Button>().gameObject;
    }
    public GameObject GetClaimButton()
    {
        return this.ClaimButtonHolder.GetComponentInChildren<Button>().gameObject;
    }

    /// <summary>
    /// Returns an empty string until Populate(MissionTileCell) has set a cell.
    /// </summary>
    public string GetCondition()
    {
        if (Cell != null)
        {
            return Cell.PointMethod.CompletionCondition;
        }
        return string.Empty;
    }

    /// <summary>
    /// true shows normal frames, white text and full-alpha rewards, and hides the collected checks;
    /// false shows dull frames, fadedTextColor text, half-alpha rewards and the checks. PROGRESS
    /// and COMPLETED pass true; TIMEOUT and COLLECTED pass false, so timed-out tiles also show the
    /// checks.
    /// </summary>
    void SetBGStyle(bool setNormal)
    {
        foreach(GameObject frame in this.NormalFrames)
        {
            frame.SetActive(setNormal);
        }
        foreach (GameObject frame in this.DullFrames)
        {
            frame.SetActive(!setNormal);
        }

        title.color = setNormal ? Color.white : this.fadedTextColor;
        description.color = setNormal ? Color.white : this.fadedTextColor;

        foreach (GameObject confirm in this.CollectedChecks)
        {
            confirm.SetActive(!setNormal);
        }

        foreach (GameObject rewardHolder in this.RewardHoldersAttachPoints)
        {
            rewardHolder.GetComponent<CanvasGroup>().alpha = setNormal ? 1.0f : 0.5f;
        }
    }

    /// <summary>
    /// Scales every attach point uniformly, used or not; with the default values, 2 rewards give
    /// 0.4 and 4 give 0.35.
    /// </summary>
    void SetRewardScale(int numrewards)
    {
        float temp = this.PrizeScale3Prize;
        switch (numrewards)
        {
            case 1:
                temp = this.PrizeScale1Prize;
                break;
            case 2:
                temp = this.PrizeScale2Prize;
                break;
        }
        foreach (GameObject claimReward in this.RewardHoldersAttachPoints)
        {
            claimReward.transform.localScale = new Vector3(temp, temp, temp);
        }
    }

    #endregion
}
