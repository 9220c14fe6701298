/*
 * Builds and runs the info panel for one PVE map node, covering opponents, match name,
 * requirements, loot previews, the guaranteed reward, the sim state and any replay limit. A map
 * node arrives through the push info, is stored in mMapNode, and drives every populate step, while
 * Quest holds the same node's quest for the display and click handlers. Replay limits come from
 * the saved quest status dictionary, and a one-second coroutine counts down to the refresh time
 * and then asks for fresh progress. Unlocking a node passes through static fields, because a popup
 * or store callback can fire later and call RefreshPVELimit.
 */
using MisaFen;
using System;
using System.Collections;
using System.Collections.Generic;
using TMPro;
using UnityEngine;
using UnityEngine.UI;

public class PVEQuestInfoTileScript : UIScreen
{
    /// <summary>
    /// Returns the quest of the node that was last populated, or null before any node has been set.
    /// </summary>
    public QuestData GetLastSelectedQuest()
    {
        if (mMapNode != null)
            return mMapNode.Quest;
        return null;
    }
    public const string prefabName = "frontEnd_event_info";

    public const string infoMapNodeData = "MapNodeData";

    /// <summary>
    /// Makes one empty reward-tile list per loot slot. The null guard means a repeated Setup keeps
    /// the existing lists. PopulatePVEPrep indexes these lists, so Setup must run before it.
    /// </summary>
    public override void Setup()
    {
        if (mLootRewardLists == null)
        {
            mLootRewardLists = new List<ItemTileScript>[LOOT_LIST_COUNT];
            for (int i = 0; i < LOOT_LIST_COUNT; ++i)
            {
                if (mLootRewardLists[i] == null)
                    mLootRewardLists[i] = new List<ItemTileScript>();
            }
        }
    }
    /// <summary>
    /// Populates from the map node stored under "MapNodeData" before the base push runs, so the
    /// panel is filled before the screen is shown.
    /// </summary>
    public override IEnumerator PushRoutine(UIScreen.ScreenInfo info)
    {
        MapNodeClass map_node = info.TryGet<MapNodeClass>(infoMapNodeData);

        Init(map_node);

        return base.PushRoutine(info);
    }

    /// <summary>
    /// Stops any loot cycling left over from an earlier node before repopulating. PopulatePVEPrep
    /// sets mInfoWindowActive back to true.
    /// </summary>
    public void Init(MapNodeClass node)
    {
        mInfoWindowActive = false;

        StopLootPrizeDisplay();

        PopulatePVEPrep(node);
    }

    public override IEnumerator PopRoutine()
    {
        return base.PopRoutine();
    }

    /// <summary>
    /// Re-evaluates the replay limit on every focus, because returning from another screen (for
    /// example after a fight or a refresh) can change the saved play count.
    /// </summary>
    public override void OnFocus()
    {
        if (Singleton<TopMenuController>.HasInstance)
        {
            Singleton<TopMenuController>.Instance.UpdateTopIconSprite(MenuType.FightModal);
        }

        UpdateReplayLimit();
        base.OnFocus();
    }

    public override void OnLostFocus()
    {
        base.OnLostFocus();
    }

    [Header("PVE Quest Info")]
    public UITweenController ShowTween;
    public UITweenController HideTween;

    public GameObject PlaceholderObject;
    public GameObject CanNotTextObject;
    public LORNETIATextMeshProUGUI CanNotText;

    public GameObject opponenetGrid;
    public GameObject bladeTemplate;
    public LORNETIATextMeshProUGUI ArenaName;
    public LORNETIATextMeshProUGUI MatchName;
    public LORNETIATextMeshProUGUI MatchType;
    public LORNETIATextMeshProUGUI WinCondition;
    public GameObject GuaranteedSpawnPoint;
    public GameObject GuaranteedEranedIcon;

    [SerializeField]
    private GameObject ButtonLensFlare;
    private GameObject ButtonPulseObject;

    public GameObject LinkListGroup;
    public GameObject LinkListGroup_P2;
    public Button ButtonGo;
    public Sprite ButtonGoActiveSprite;
    public Sprite ButtonGoActiveButCantplaySprite;
    public Sprite ButtonGoInactiveSprite;

    [Header("Limited Plays")]
    public GameObject NodeExhaustedGroup;
    public GameObject ButtonGoLimitedPlays;
    public GameObject ButtonUnlockNode;
    public LORNETIATextMeshProUGUI ExhaustedTimerText;
    public LORNETIATextMeshProUGUI PlaysRemainingText;
    public LORNETIATextMeshProUGUI UnlockCostText;
    public Image UnlockCurrencyIcon;
    public LORNETIATextMeshProUGUI BattleLockedText;
    public LORNETIATextMeshProUGUI RefreshText;
    public Image BattleLockedIcon;
    [Header("Loot")]
    [SerializeField]
    private GameObject mRewardTilePrefab;
    private QuestData Quest { get; set; }

    public bool mInfoWindowActive = false;
    [SerializeField]
    private GameObject mSimAvailableBGGroup;
    [SerializeField]
    private GameObject mSimProgressGroup;
    /// <summary>
    /// One list of reward tiles per loot slot, sized by LOOT_LIST_COUNT when Setup runs. mLootRoots
    /// must have at least that many entries, because the populate loop indexes both arrays.
    /// </summary>
    private List<ItemTileScript>[] mLootRewardLists = null;
    [SerializeField]
    private GameObject[] mLootRoots;
    public static int LOOT_LIST_COUNT = 3;
    [SerializeField]
    private AnimationCurve mLootScaleCurve;
    [SerializeField]
    private LORNETIATextMeshProUGUI mSimAvailText;
    [SerializeField]
    private Image[] mNodeStars;
    [SerializeField]
    private Image mLootButtonImage;
    [SerializeField]
    private Sprite LootButtonSpriteAvail;
    [SerializeField]
    private Sprite LootButtonSpriteNotAvail;
    [SerializeField]
    private LORNETIATextMeshProUGUI mTalentOpp;
    [SerializeField]
    private LORNETIATextMeshProUGUI mRewardButtonLabel;

    [Header("Sim")]
    [SerializeField]
    private Button mSimButton;
    public Vector3 P1PositionSingle;
    public Vector3 P1PositionTag;
    private MapNodeClass mMapNode;
    private bool IsFC;
    private bool IsLTE;
    private bool SimAvailable;
    private int StarCount;
    private GameObject mGuaranteedObj;
    /// <summary>
    /// The static fields here are shared by every instance. ProcessClickUnlockNode writes them, and
    /// RefreshPVELimit or the cash-offer callback reads them when the popup is answered.
    /// </summary>
    protected static Action yesClick;
    protected static QuestData unlockQuest;
    protected static MessageCallback compCallback;
    private static SimplePopupController.PopupButtonCallback sConfirmRefreshCallback;
    private static Action sCashOfferCallback;
    /// <summary>
    /// Tracks the running loot-cycling coroutines so that StopLootPrizeDisplay can stop every one
    /// of them.
    /// </summary>
    private List<Coroutine> mLootPrizeCoroutines = new List<Coroutine>();
    private Coroutine mRefreshTimerCoroutine;

    /// <summary>
    /// Acts only when the cylinder has no quest flagged as selected and the node is not locked.
    /// While CloseEventInfo is hiding the panel, QuestSelected is true, which blocks this until
    /// TweenCallback clears the flag.
    /// </summary>
    public void OnClickGo()
    {
        if (!MisaFen.Singleton<MapCylinderController>.Instance.QuestSelected && mMapNode.ProgressionStatus != MapProgression.Locked)
        {
            // Plays the click VFX and records the active quest in the player state before the
            // event screen is queued.
            ShowPVEPrep();
            if (mInfoWindowActive)
            {
                StopLootPrizeDisplay();
                mInfoWindowActive = false;
                UIScreen.ScreenInfo info = new UIScreen.ScreenInfo();
                info.Add("isPVE", true);
                info.Add("Quest", Quest);
                MisaFen.Singleton<UIManager>.Instance.QueuePush(UIPrefabs.GetPrefab<UIScreen>("frontEnd_event"), info);
            }
        }
    }

    /// <summary>
    /// Runs when HideTween finishes. It releases the cylinder selection, clears the quest and
    /// destroys this panel's GameObject.
    /// </summary>
    private void TweenCallback()
    {
        MisaFen.Singleton<MapCylinderController>.Instance.QuestSelected = false;
        mInfoWindowActive = false;
        Quest = null;
        Destroy(gameObject);
    }

    /// <summary>
    /// Flags the cylinder as busy and stops the loot coroutines before the hide tween starts, so no
    /// coroutine runs on tiles that are about to be destroyed.
    /// </summary>
    public void CloseEventInfo()
    {
        if (mInfoWindowActive)
        {
            MisaFen.Singleton<MapCylinderController>.Instance.QuestSelected = true;
            StopLootPrizeDisplay();
            HideTween.PlayWithCallback(TweenCallback);
        }
    }

    /// <summary>
    /// Pops the UI stack back to the type of the screen that the UI manager reports under
    /// "frontEnd_cylinder".
    /// </summary>
    public void CloseBackToCircuit()
    {
        var screen = MisaFen.Singleton<UIManager>.Instance.UnderTargetScreen("frontEnd_cylinder");
        MisaFen.Singleton<UIManager>.Instance.QueuePopToScreen(screen.GetType());
    }

    /// <summary>
    /// Reports whether the show or the hide tween is still playing. A missing tween controller
    /// counts as not playing.
    /// </summary>
    public bool IsAnyTweenActive()
    {
        if (ShowTween != null && ShowTween.AnyTweenPlaying())
        {
            return true;
        }
        if (HideTween != null && HideTween.AnyTweenPlaying())
        {
            return true;
        }
        return false;
    }

    public override void Back()
    {
        CloseBackToCircuit();
    }

    /// <summary>
    /// Repopulates from the stored node and moves the cylinder back to its quest. Nothing beyond
    /// re-enabling the canvas happens if no node has been set yet.
    /// </summary>
    public void ReSelectCurrentSelectedQuest()
    {
        MisaFen.Singleton<MapCylinderController>.Instance.SetActiveFor2DCanvas(true);
        if (mMapNode != null)
        {
            StopLootPrizeDisplay();
            PopulatePVEPrep(mMapNode);
            MisaFen.Singleton<MapCylinderController>.Instance.StartCylinderMoveAnimation(mMapNode.Quest.ID, 0.01f);
        }
    }

    /// <summary>
    /// mMapNode has to be assigned first, because UpdateGoButton, the quest overload and
    /// UpdateSimState all read it.
    /// </summary>
    public void PopulatePVEPrep(MapNodeClass mapNodeData)
    {
        mMapNode = mapNodeData;

        UpdateGoButton();

        PopulatePVEPrep(mapNodeData.Quest);

        UpdateSimState();
    }

    /// <summary>
    /// The button is usable for UnlockedCantPlay, Unlocked and Completed nodes. Only
    /// UnlockedCantPlay gets the alternate sprite, so a locked node keeps the active sprite but
    /// cannot be clicked.
    /// </summary>
    public void UpdateGoButton()
    {
        ButtonGo.interactable = (mMapNode.ProgressionStatus == MapProgression.UnlockedCantPlay) || (mMapNode.ProgressionStatus == MapProgression.Unlocked) || (mMapNode.ProgressionStatus == MapProgression.Completed);
        ButtonGo.image.sprite = ((mMapNode.ProgressionStatus == MapProgression.UnlockedCantPlay) ? ButtonGoActiveButCantplaySprite : ButtonGoActiveSprite);
    }

    /// <summary>
    /// The Button is looked up on the parent of the reward label. If the label or that Button is
    /// missing, nothing changes.
    /// </summary>
    public void SetSimButtonInteraction(bool _tf)
    {
        if (mRewardButtonLabel != null)
        {
            Button btn = mRewardButtonLabel.transform.parent.GetComponent<Button>();
            if (btn != null)
            {
                btn.interactable = _tf;
            }
        }
    }

    /// <summary>
    /// Sim availability depends on the node's quest and the current game difficulty. The result is
    /// stored in SimAvailable, which OnClickShowRewards uses later to pick the loot popup mode.
    /// </summary>
    public void UpdateSimState()
    {
        SimAvailable = Singleton<PlayerInfoScript>.Instance.SaveData.PVEProgressionData.CanSim(mMapNode.Quest, Singleton<PlayerInfoScript>.Instance.SaveData.PlayerData.GetGameDifficulty());

        if (mSimProgressGroup != null)
        {
            mSimProgressGroup.SetActive(true);
        }

        if (mRewardButtonLabel != null)
        {
            mRewardButtonLabel.text = LORNETIALocalization.Get("!!SIM_LOOT_AND_SIM");
        }

        // The available background and the progress group are always shown opposite to each other.
        mSimAvailableBGGroup.SetActive(SimAvailable);
        mSimProgressGroup.SetActive(!SimAvailable);
        if (SimAvailable)
        {
            mSimAvailText.text = LORNETIALocalization.Get("!!SIM_AVAILABLE");
            mLootButtonImage.sprite = LootButtonSpriteAvail;
        }
        else
        {
            mSimAvailText.text = LORNETIALocalization.Get("!!SIM_NOT_AVAILABLE");
            mLootButtonImage.sprite = LootButtonSpriteNotAvail;
        }

        UpdateStarForSim(mNodeStars, StarCount);
    }

    /// <summary>
    /// Colours the first _stars images as complete and the rest as incomplete. For example, five
    /// images with two stars gives complete for indices 0 and 1 and incomplete for indices 2 to 4.
    /// _stars must not exceed the array length, and a zero or negative value leaves every image
    /// incomplete.
    /// </summary>
    public static void UpdateStarForSim(Image[] _images, int _stars)
    {
        int i = 0;
        if (_images != null)
        {
            for (; i < _stars; i++)
            {
                _images[i].color = Singleton<SharedSpritesHolder>.Instance.GetQuestStarColor("complete");
            }

            for (; i < _images.Length; i++)
            {
                _images[i].color = Singleton<SharedSpritesHolder>.Instance.GetQuestStarColor("incomplete");
            }
        }
    }

    /// <summary>
    /// Fills the whole panel for a quest. Fightability is checked against mMapNode's quest rather
    /// than the parameter, so mMapNode must already be set.
    /// </summary>
    public void PopulatePVEPrep(QuestData quest)
    {
        bool isVanilla = true;
        var wrestlers = new List<WrestlerItem>();

        ShowTween.Play();

        mInfoWindowActive = true;

        List<WrestlerItem> attack_wresters = mMapNode.Quest.GetWrestlerListForEnterQuest();
        bool canFight = (mMapNode.Quest.CanFightThisMatch(attack_wresters.ToArray()));

        IsFC = false;
        if (quest.League != null && quest.League.IsFightCard)
        {
            IsFC = true;
        }
        IsLTE = false;
        if (quest.League != null && quest.League.LimitedTimeLeague)
        {
            IsLTE = true;
        }
        // Build the opponents from the quest loadouts, or take them from the fight card.
        if (!IsFC)
        {
            for (int i = 0; i < quest.SetLoadouts.Count; i++)
            {
                if (quest.SetLoadouts[i] != null)
                {
                    WrestlerItem wi = PVEPrepScreenController.BuildOpponentWrestler(quest.SetLoadouts[i]);

                    wi.EquipOpponentSkin(quest.SetLoadouts[i].SkinVisualID);

                    wrestlers.Add(wi);
                }
            }
        }
        else
        {
            FightCard card = MisaFen.Singleton<FightCardManager>.Instance.GetFightCardOfLeagueID(quest.League.ID);

            if (card != null)
            {
                if (card.Opponents != null)
                {
                    if (card.Opponents.ContainsKey(quest.ID))
                    {
                        wrestlers = card.Opponents[quest.ID];
                    }
                }
            }
        }
        // Quest must be assigned before UpdateReplayLimit and the match name. With the title bar
        // enabled, the name is prefixed by the level number, as in "3  -  name".
        Quest = quest;
        MatchName.text = !Singleton<TopMenuTitleBarController>.Instance.IsTitlebarEnabled() ? LORNETIALocalization.Get(Quest.LevelName) : Quest.LevelNo + "  -  " + LORNETIALocalization.Get(Quest.LevelName);

        UpdateReplayLimit();

        bool isLocked = mMapNode.ProgressionStatus == MapProgression.Locked;
        // The lens flare is shown only when the player's wrestlers can fight this match and the
        // node is unlocked.
        ButtonLensFlare.SetActive(canFight && !isLocked);

        // When the match cannot be fought, the guaranteed reward is shown at full alpha with no
        // earned icon. PopulateMatchInfo, reached below through PopulatePrepPanel, clears
        // GuaranteedSpawnPoint and fills it again.
        if (!canFight)
        {
            FightCard card = MisaFen.Singleton<FightCardManager>.Instance.GetFightCardOfLeagueID(Quest.League.ID);
            if (card != null)
            {
                PopulateFightCardReward(card);
            }
            else if (Quest.GuaranteedDrop != null)
            {
                var item = UnityExtensions.InstantiateAsChild(GuaranteedSpawnPoint, UIPrefabs.GetPrefab("all_item_tile"));
                var tile = item.GetComponent<ItemTileScript>();
                tile.Populate(Quest.GuaranteedDrop, ItemNumberOrientation.Overlapping, -1);
                GuaranteedEranedIcon.SetActive(false);
                GuaranteedSpawnPoint.GetComponent<CanvasGroup>().alpha = 1.0f;
            }
        }

        bool hasReq;
        hasReq = (quest != null && quest.QuestRequirements != null && quest.QuestRequirements.Length > 0);

        CanNotTextObject.SetActive(hasReq);

        // Joins the texts of non-empty requirements with " + ", and the check stops a leading
        // separator. For example, requirements A, empty, B give "textA + textB" followed by the
        // localized required suffix.
        if (hasReq)
        {
            string txtForReq = string.Empty;
            for (int i = 0; i < quest.QuestRequirements.Length; ++i)
            {
                if (!string.IsNullOrEmpty(quest.QuestRequirements[i]))
                {
                    if (!string.IsNullOrEmpty(txtForReq) && i > 0)
                    {
                        txtForReq += " + ";
                    }
                    txtForReq += PVEPrepScreenController.GetRequirementText(quest.QuestRequirements[i]);
                }
            }
            this.CanNotText.text = txtForReq + " " + LORNETIALocalization.Get("!!WRESTLER_REQUIRED");
        }

        PopulatePrepPanel(wrestlers);

        FightCard fightCard = null;
        FightCardLootData boundLoot = null;

        // isVanilla is always true here, so this reduces to a fight-card quest while the UI
        // manager's FightCard_V2 flag is set. Only then does loot come from the fight card's loot
        // data.
        bool isFightCard = IsFC && MisaFen.Singleton<UIManager>.Instance.FightCard_V2 == isVanilla;

        if (isFightCard)
        {
            if ((quest.League != null) && quest.League.IsFightCard)
            {
                boundLoot = MisaFen.Singleton<FightCardManager>.Instance.GetFightCardLootData(Quest, out fightCard);
            }
        }

        // Each slot is cleared and its tiles destroyed, then refilled with just the first top
        // reward. Non-fight-card quests stop at the first slot past the quest's weight tables and
        // skip slots whose table is null.
        for (int i = 0; i < LOOT_LIST_COUNT; i++)
        {
            mLootRewardLists[i].Clear();
            UnityExtensions.DestroyAllChildren(mLootRoots[i].transform);
            RewardEntry[] topRewards = null;

            if (!isFightCard)
            {
                if (i >= Quest.WeightsTables.Count)
                    break;

                GachaWeightTable weight_table = Quest.WeightsTables[i];

                if (weight_table == null)
                    continue;

                topRewards = weight_table.TopRewards;
            }
            else if ((boundLoot != null) && (fightCard != null))
            {
                topRewards = boundLoot.GetAllPossibleRewards(fightCard.GetOpponentTalent(quest.ID), i);
            }

            if (topRewards != null && topRewards.Length > 0 && topRewards[0] != null)
            {
                GameObject item = UnityExtensions.InstantiateAsChild(mLootRoots[i], UIPrefabs.GetPrefab("all_item_tile"));
                ItemTileScript item_tile = item.GetComponent<ItemTileScript>();
                if (item_tile != null)
                {
                    item_tile.Populate(topRewards[0], ItemNumberOrientation.Overlapping, -1);
                    mLootRewardLists[i].Add(item_tile);
                    // The preview tile is made non-interactive and stops blocking raycasts, so
                    // clicks pass through it.
                    CanvasGroup group = item.GetComponent(typeof(CanvasGroup)) as CanvasGroup;
                    if (group != null)
                    {
                        group.interactable = false;
                        group.blocksRaycasts = false;
                    }
                }
            }
        }
    }

    /// <summary>
    /// Reads the saved status of this quest at the current difficulty to decide between the normal
    /// Go button, a limited-plays button and an unlock button.
    /// </summary>
    private void UpdateReplayLimit()
    {
        int difficulty = Singleton<PlayerInfoScript>.Instance.SaveData.PlayerData.GetGameDifficulty();
        Dictionary<string, object> dict = Singleton<PlayerInfoScript>.Instance.SaveData.PVEProgressionData.GetQuestDictInStatusList(difficulty, Quest);

        // The limit counts as reached when the quest has been played, when the node is completed
        // at a difficulty above zero, or when a refresh time exists at a difficulty above zero.
        bool replayLimitReached = false;
        if (dict != null && dict.ContainsKey("played"))
        {
            int played = TFUtils.LoadInt(dict, "played");
            if (played > 0)
                replayLimitReached = true;
        }

        if (mMapNode.ProgressionStatus == MapProgression.Completed && difficulty > 0)
            replayLimitReached = true;

        if (dict != null && dict.ContainsKey("refresh_time") && (difficulty > 0))
            replayLimitReached = true;

        // Resets to the default layout first, so that each call starts clean. Without a status
        // dictionary nothing further changes, even when the completed-node rule set the flag.
        ButtonGo.gameObject.SetActive(true);
        NodeExhaustedGroup.SetActive(false);
        ButtonGoLimitedPlays.SetActive(false);
        ButtonUnlockNode.SetActive(false);

        if (replayLimitReached && (dict != null))
        {
            if (dict.ContainsKey("played"))
            {
                ButtonGo.gameObject.SetActive(false);
                int played = TFUtils.LoadInt(dict, "played");
                // For example, a ReplayLimit of 3 with 1 play leaves 2, which shows the
                // limited-plays button reading 2. With 3 plays, 0 remain, and the unlock button
                // and locked text appear instead.
                int remainPlayTimes = Quest.ReplayLimit - played;
                if (remainPlayTimes > 0)
                {
                    ButtonGoLimitedPlays.SetActive(true);
                    BattleLockedText.gameObject.SetActive(false);
                    BattleLockedIcon.gameObject.SetActive(false);
                    RefreshText.gameObject.SetActive(true);
                    PlaysRemainingText.text = LORNETIALocalization.Get("!!PVE_PLAYS_COUNT");
                    PlaysRemainingText.text = PlaysRemainingText.text.Replace("<val1>", remainPlayTimes.ToString());
                }
                else
                {
                    ButtonUnlockNode.gameObject.SetActive(true);
                    BattleLockedText.gameObject.SetActive(true);
                    BattleLockedIcon.gameObject.SetActive(true);
                    RefreshText.gameObject.SetActive(false);
                }
            }
            else if (!dict.ContainsKey("played") && dict.ContainsKey("refresh_time"))
            {
                ButtonGo.gameObject.SetActive(false);
                int remainPlayTimes = Quest.ReplayLimit;
                ButtonGoLimitedPlays.SetActive(true);
                PlaysRemainingText.text = LORNETIALocalization.Get("!!PVE_PLAYS_COUNT");
                PlaysRemainingText.text = PlaysRemainingText.text.Replace("<val1>", remainPlayTimes.ToString());
            }

            if (dict.ContainsKey("refresh_time"))
            {
                NodeExhaustedGroup.SetActive(true);
                string time = TFUtils.LoadString(dict, "refresh_time");
                DateTime refreshEndTime = DateTime.Parse(time);
                UnlockCostText.text = Quest.RefreshCost.ToString();
                // This runs again on every focus and after every refresh, and each run replaces
                // any earlier timer coroutine.
                if (mRefreshTimerCoroutine != null)
                    StopCoroutine(mRefreshTimerCoroutine);
                mRefreshTimerCoroutine = StartCoroutine(UpdateRefreshTimerCo(refreshEndTime));
            }
        }
    }

    /// <summary>
    /// Once per second, shows the time left until the refresh date against server UTC time,
    /// truncated to whole seconds. For example, 90.7 seconds left is shown as
    /// BuildSeasonDaysString(90). After the time has passed, it shows zero, waits once more and
    /// leaves the loop.
    /// </summary>
    private IEnumerator UpdateRefreshTimerCo(DateTime refreshDate)
    {
        bool timeLeft = true;
        while (timeLeft)
        {
            DateTime currentTime = TFUtils.ServerTimeUtc;
            TimeSpan refreshTimeLeft = refreshDate - currentTime;
            double secondsTillEnd = refreshTimeLeft.TotalSeconds;
            double timerSeconds = 0;

            if (secondsTillEnd > 0)
            {
                ExhaustedTimerText.text = LORNETIALocalization.Get("!!ENDS");
                timerSeconds = secondsTillEnd;
            }

            if (timerSeconds > 0)
                ExhaustedTimerText.text = PlayerInfoScript.BuildSeasonDaysString((int)timerSeconds);
            else
            {
                ExhaustedTimerText.text = PlayerInfoScript.BuildSeasonDaysString(0);
                timeLeft = false;
            }

            yield return new WaitForSeconds(1.0f);
        }

        // Asks for fresh PVE progress. The callback re-runs UpdateReplayLimit, which starts a new
        // timer if a refresh time is still saved.
        Singleton<PlayerInfoScript>.Instance.SaveData.PVEProgressionData.RefreshPVEProgress(QuestInfo_RefreshPVEProgress_CompleteCallback);
    }

    /// <summary>
    /// Refreshes both the Go button and the replay limit whatever the success value, and ignores
    /// the returned dictionary.
    /// </summary>
    private void QuestInfo_RefreshPVEProgress_CompleteCallback(bool success, Dictionary<string, object> dict)
    {
        UpdateGoButton();
        UpdateReplayLimit();
    }

    /// <summary>
    /// Rebuilds the opponent grid with one blade per wrestler, passing each wrestler's list index
    /// to its blade.
    /// </summary>
    private void PopulateOpponentGrid(List<WrestlerItem> wrestlers)
    {
        (opponenetGrid.transform).DestroyAllChildren();
        for (int i = 0; i < wrestlers.Count; i++)
        {
            GameObject item = UnityExtensions.InstantiateAsChild(opponenetGrid, bladeTemplate);
            CharacterBladeScript blade = item.GetComponent<CharacterBladeScript>();
            blade.Populate(wrestlers[i], true, i, false, null, false);
        }
    }

    /// <summary>
    /// Cycles a slot's reward tiles forever, one visible at a time, until the coroutine is stopped.
    /// _wait is the delay before the first switch, and each later switch waits StayDuration.
    /// </summary>
    private IEnumerator SwitchLootPrize(List<ItemTileScript> _list, float _wait = 0.0f)
    {
        int count = 0;
        float FadeDuration = 0.2f;
        float StayDuration = 4.0f;
        CanvasGroup canvas = null;
        CanvasGroup canvas_next = null;
        Transform animGo = null;
        Transform animGo_next = null;

        // Polls each frame until the second tile has a CanvasGroup. This read of index 1 is why
        // StartLootPrizeDisplay only starts lists with more than one tile.
        while (canvas == null)
        {
            canvas = _list[1].gameObject.GetComponentInChildren<CanvasGroup>();
            yield return null;
        }

        // The first tile starts fully shown, and every other tile starts transparent and scaled to
        // zero.
        for (int i = 0; i < _list.Count; ++i)
        {
            canvas = _list[i].gameObject.GetComponentInChildren<CanvasGroup>();
            canvas.alpha = (i == 0) ? 1.0f : 0.0f;
            if (i > 0)
            {
                animGo = canvas.gameObject.transform;
                animGo.localScale = new Vector3(0.0f, 0.0f, 1.0f);
            }
        }

        while (true)
        {
            // The current tile's index advances and wraps to 0 after the last tile, so the next
            // tile for a 3-tile list goes 1, 2, 0, 1 and so on.
            canvas = _list[count].gameObject.GetComponentInChildren<CanvasGroup>();
            animGo = canvas.gameObject.transform;
            count++;
            if (count >= _list.Count)
                count = 0;

            canvas_next = _list[count].gameObject.GetComponentInChildren<CanvasGroup>();
            animGo_next = canvas_next.gameObject.transform;
            
            yield return new WaitForSeconds(_wait);

            float totaltime = 0;
            float delayedTime = 0;
            // The outgoing tile fades and shrinks over FadeDuration * 0.5, which is 0.1 s. The
            // incoming alpha is clamp(t / 0.2 - 0.5), so it starts at 0.1 s, is 0.5 at 0.2 s and
            // reaches 1 at 0.3 s, which ends the loop. The incoming scale follows mLootScaleCurve
            // at that same value, clamped at zero.
            while (canvas_next.alpha < 1.0f)
            {
                totaltime += Time.deltaTime;
                delayedTime = Mathf.Clamp((totaltime / FadeDuration) - 0.5f, 0.0f, 1.0f);

                canvas.alpha -= Time.deltaTime / (FadeDuration * 0.5f);
                canvas_next.alpha = delayedTime;

                float scaleUpAmount = Mathf.Max(0.0f, mLootScaleCurve.Evaluate(delayedTime));
                float scaleDownAmount = Mathf.Max(0.0f, (1.0f - (totaltime / (FadeDuration * 0.5f))));

                animGo.localScale = new Vector3(scaleDownAmount, scaleDownAmount, 1.0f);
                animGo_next.localScale = new Vector3(scaleUpAmount, scaleUpAmount, 1.0f);

                yield return null;
            }

            _wait = StayDuration;
        }
    }

    /// <summary>
    /// Fills the match info, then the opponents' talent total, then the opponent grid, all from the
    /// same wrestler list.
    /// </summary>
    private void PopulatePrepPanel(List<WrestlerItem> wrestlers)
    {
        PopulateMatchInfo();
        SetOpponentsTalentScore(wrestlers);
        PopulateOpponentGrid(wrestlers);
    }

    /// <summary>
    /// Reads Quest.League.ID, so the quest needs a league here. A fight card for the league takes
    /// priority over the quest's own guaranteed drop.
    /// </summary>
    public void PopulateMatchInfo()
    {
        (GuaranteedSpawnPoint.transform).DestroyAllChildren();
        FightCard card = MisaFen.Singleton<FightCardManager>.Instance.GetFightCardOfLeagueID(Quest.League.ID);
        if (card != null)
        {
            PopulateFightCardReward(card);
        }
        else if (Quest.GuaranteedDrop != null)
        {
            if (mGuaranteedObj != null)
            {
                Destroy(mGuaranteedObj);
            }
            var item = UnityExtensions.InstantiateAsChild(GuaranteedSpawnPoint, UIPrefabs.GetPrefab("all_item_tile"));
            var tile = item.GetComponent<ItemTileScript>();
            tile.Populate(Quest.GuaranteedDrop, ItemNumberOrientation.Overlapping, -1);
            int difficulty = Singleton<PlayerInfoScript>.Instance.SaveData.PlayerData.GetGameDifficulty();
            int starCount;
            // Any star earned at the current difficulty counts as completed. The drop then shows
            // the earned icon and is dimmed to half alpha.
            Singleton<PlayerInfoScript>.Instance.SaveData.PVEProgressionData.GetQuestStarCount(difficulty, Quest, out starCount);
            bool questCompleted = starCount > 0;
            GuaranteedEranedIcon.SetActive(questCompleted);
            GuaranteedSpawnPoint.GetComponent<CanvasGroup>().alpha = questCompleted == false ? 1.0f : 0.5f;
        }
        else
        {
            GuaranteedEranedIcon.SetActive(false);
            GuaranteedSpawnPoint.GetComponent<CanvasGroup>().alpha = 1.0f;
        }
    }

    /// <summary>
    /// Starts cycling only for slots with more than one tile. The start delays are staggered as 1.5
    /// * i + 0.5, giving 0.5 s, 2.0 s and 3.5 s for slots 0, 1 and 2.
    /// </summary>
    private void StartLootPrizeDisplay()
    {
        for (int i = 0; i < mLootRewardLists.Length; ++i)
        {
            List<ItemTileScript> list = mLootRewardLists[i];
            if (list.Count > 1)
            {
                mLootPrizeCoroutines.Add(StartCoroutine(SwitchLootPrize(mLootRewardLists[i], 1.5f * i + 0.5f)));
            }
        }
    }

    /// <summary>
    /// Stops every tracked cycling coroutine and empties the tracking list, so the same coroutines
    /// are not stopped twice on a later call.
    /// </summary>
    private void StopLootPrizeDisplay()
    {
        foreach (Coroutine nextRoutine in mLootPrizeCoroutines)
        {
            StopCoroutine(nextRoutine);
        }
        mLootPrizeCoroutines.Clear();
    }

    /// <summary>
    /// Arbitrates each frame between the requirement text, the exhausted group and the placeholder.
    /// When both the text and the group are active, the group wins. When neither is active, the
    /// placeholder shows. When exactly one is active, the placeholder hides.
    /// </summary>
    private void Update()
    {
        if (CanNotTextObject.activeInHierarchy && NodeExhaustedGroup.activeInHierarchy)
        {
            CanNotTextObject.SetActive(false);
            PlaceholderObject.SetActive(false);
        }
        else if (!CanNotTextObject.activeInHierarchy && !NodeExhaustedGroup.activeInHierarchy)
        {
            PlaceholderObject.SetActive(true);
        }
        else
        {
            PlaceholderObject.SetActive(false);
        }

        // Requirement text wider than 240 units sits at local y 0, and narrower text is lowered to
        // -4.6.
        if (CanNotTextObject.activeInHierarchy)
        {
            float preferredWidth = CanNotText.GetComponent<LORNETIATextMeshProUGUI>().preferredWidth;
            if (preferredWidth > 240)
            {
                CanNotText.transform.SetLocalPositionY(0.0f);
            }
            else
            {
                CanNotText.transform.SetLocalPositionY(-4.6f);
            }
        }
    }

    /// <summary>
    /// Returns true only while the panel is active and shows a quest whose ID matches the given ID.
    /// </summary>
    public bool IsQuestSelected(string _qid)
    {
        if (!mInfoWindowActive)
            return false;

        if (Quest == null)
            return false;

        return Quest.ID == _qid;
    }
    /// <summary>
    /// Shows the sum of the opponents' Talent values. An empty list shows 0.
    /// </summary>
    public void SetOpponentsTalentScore(List<WrestlerItem> wrestlers)
    {
        int total_talent = 0;
        foreach (WrestlerItem wrestler in wrestlers)
        {
            total_talent += wrestler.Talent;
        }
        mTalentOpp.text = total_talent.ToString();
    }
    /// <summary>
    /// Boss nodes get the boss click VFX. Other nodes get the regular VFX, with each particle
    /// system coloured by its order in the hierarchy, provided the cylinder returned a node.
    /// </summary>
    private void ShowPVEPrep()
    {
        bool isBossNode = false;
        MapCylinderNodeScript node = MisaFen.Singleton<MapCylinderController>.Instance.GetQuestNode(Quest.ID);
        if (node != null && node.MapNodeData != null)
        {
            isBossNode = node.MapNodeData.IsBoss;
        }

        GameObject go = null;
        if (isBossNode)
        {
            go = UnityExtensions.InstantiateAsChild(gameObject.transform, MisaFen.Singleton<MapCylinderController>.Instance.BossQuestClickVFX);
        }
        else
        {
            go = UnityExtensions.InstantiateAsChild(gameObject.transform, MisaFen.Singleton<MapCylinderController>.Instance.QuestClickVFX);
            ParticleSystem[] pss = go.GetComponentsInChildren<ParticleSystem>();
            if (node != null)
            {
                int particleNum = 0;
                foreach (ParticleSystem ps in pss)
                {
                    ParticleSystem.MainModule main = ps.main;
                    main.startColor = node.GetVFXColor(particleNum++);
                }
            }
        }

        // Places the VFX at the clicked tile's projected UI position when a tile was clicked, and
        // moves it onto this panel's layer.
        if (MapCylinderNodeScript.ClickedTile != null)
        {
            go.transform.position = MapCylinderNodeScript.ClickedTile.GetProjectedUIPos();
        }
        UnityExtensions.ChangeLayer(go, gameObject.layer);
        // Records this quest and the cylinder's current league as the active quest and marks the
        // session as not PVP. Later screens can then start the fight from the state data.
        Singleton<PlayerInfoScript>.Instance.StateData.SetActiveQuest(Quest, MisaFen.Singleton<MapCylinderController>.Instance.CurrentLeague);
        Singleton<PlayerInfoScript>.Instance.StateData.IsPVP = false;
    }

    /// <summary>
    /// Finds this quest's position in the card's league quest list, and the last match wins. If no
    /// match is found, the position stays 0. For example, quests A, B, C with Quest B gives 1,
    /// which needs at least two reward items in the tier.
    /// </summary>
    private void PopulateFightCardReward(FightCard card)
    {
        FightCardRewardsData rewardTier = card.GetRewardTier();
        int questIndex = 0;
        for (int i = 0; i < card.League.Quests.Count; ++i)
        {
            if (card.League.Quests[i] == Quest)
            {
                questIndex = i;
            }
        }

        if (rewardTier.Items.Length > questIndex)
        {
            // An ArgumentException while building or populating the reward is caught. In that case
            // no tile is added, and the completed state below still gets applied.
            try
            {
                var data = new RewardEntry(rewardTier.Items[questIndex].stringID);

                var item = UnityExtensions.InstantiateAsChild(GuaranteedSpawnPoint, UIPrefabs.GetPrefab("all_item_tile"));
                var tile = item.GetComponent<ItemTileScript>();
                tile.Populate(data, ItemNumberOrientation.Overlapping, -1);
            }
            catch (ArgumentException)
            {
            }
        }
        int difficulty = Singleton<PlayerInfoScript>.Instance.SaveData.PlayerData.GetGameDifficulty();
        int starCount;
        Singleton<PlayerInfoScript>.Instance.SaveData.PVEProgressionData.GetQuestStarCount(difficulty, Quest, out starCount);
        bool questCompleted = starCount > 0;
        GuaranteedEranedIcon.SetActive(questCompleted);
        GuaranteedSpawnPoint.GetComponent<CanvasGroup>().alpha = (questCompleted == false) ? 1.0f : 0.5f;
    }

    /// <summary>
    /// Chooses the loot popup mode from the sim availability computed in UpdateSimState.
    /// </summary>
    public void OnClickShowRewards()
    {
        LootInfoMode mode = LootInfoMode.LOOT;

        if (SimAvailable)
        {
            mode = LootInfoMode.SIM_AVAILABLE;
        }
        else
        {
            mode = LootInfoMode.SIM_NOT_AVAILABLE;
        }

        LootInfoController.CreateLootInfoPopup(Quest, mode, MisaFen.Singleton<PlayerInfoScript>.Instance.SaveData.PlayerData.GetGameDifficulty(), null);
    }

    /// <summary>
    /// Passes itself as the repeat action, so that after buying currency from the cash offer the
    /// confirmation is built and shown again.
    /// </summary>
    public void OnClickUnlockNode()
    {
        CurrencyData currencyData = DataManager<CurrencyDataManager, CurrencyData>.Instance.GetData("HardCurrency");
        string txtToShow = LORNETIALocalization.Get("!!PVE_UNLOCK_NODE_CONFIRM");
        txtToShow = txtToShow.Replace("<val1>", Quest.RefreshCost.ToString() + " " + currencyData.CurrencyName);
        ProcessClickUnlockNode(txtToShow, Quest, new Action(OnClickUnlockNode));
    }

    /// <summary>
    /// Stores the callbacks and quest in static fields for the later popup answer. With enough hard
    /// currency it asks for confirmation. Otherwise it offers a cash pack for the shortfall.
    /// </summary>
    public static void ProcessClickUnlockNode(string _str, QuestData _q, Action _repeteAction, MessageCallback _compCallback = null)
    {
        yesClick = _repeteAction;
        compCallback = _compCallback;
        unlockQuest = _q;
        if (Singleton<PlayerInfoScript>.Instance.SaveData.ResourcesData.HardCurrency >= unlockQuest.RefreshCost)
        {
            SimplePopupController popup = Singleton<SimplePopupController>.Instance;
            string title = LORNETIALocalization.Get("!!BUTTON_CONFIRM");
            string body = _str;
            // The delegate is created once and reused for every prompt.
            if (sConfirmRefreshCallback == null)
            {
                sConfirmRefreshCallback = new SimplePopupController.PopupButtonCallback(RefreshPVELimit);
            }
            popup.ShowPrompt(title, body, sConfirmRefreshCallback, null, SimplePopupController.PopupPriority.Normal);
        }
        else
        {
            // The shortfall is the refresh cost minus the current hard currency. For example, a
            // cost of 50 with 30 owned offers 20.
            int hardCurrency = unlockQuest.RefreshCost - Singleton<PlayerInfoScript>.Instance.SaveData.ResourcesData.HardCurrency;
            string offerText = LORNETIALocalization.Get("!!CURRENCY_CASH_ACCESS_LOOT");
            if (sCashOfferCallback == null)
            {
                // The lambda reads yesClick when it runs, so the cached delegate always calls the
                // latest stored action.
                sCashOfferCallback = (() => {
                    yesClick();
                });
            }
            StorePackOfferPopup.ShowCashPackOffer(hardCurrency, offerText, sCashOfferCallback, new WPAnalyticsManager.ProposalContext(WPAnalyticsManager.ProposalLocationType.loot, "loot"), null);
        }
    }

    /// <summary>
    /// Sends the refresh request for unlockQuest at the current difficulty, with the stored
    /// completion callback. The UI is blocked until the REFRESH_PVE_LIMIT_BY_HC message arrives,
    /// and that block is registered before the operation executes.
    /// </summary>
    public static void RefreshPVELimit()
    {
        TFServerOp mp = Multiplayer.Multiplayer.RefreshPVELimitByHC(Singleton<SessionManager>.Instance.theSession, unlockQuest.League.BookID, Singleton<PlayerInfoScript>.Instance.SaveData.PlayerData.GetGameDifficulty(), unlockQuest.League.ID, unlockQuest.ID, compCallback);
        Singleton<ICMultiplayer>.Instance.BlockTillMessage(ICMPMessageType.REFRESH_PVE_LIMIT_BY_HC, null, mp);
        mp.Execute();
    }
}
