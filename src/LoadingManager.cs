/*
 * Builds an ordered list of data managers and loads them one after another inside coroutines,
 * exposing progress and a completion callback. LoadAll first waits for UIManager to finish
 * initializing, because InitDataManagers reads its feature flags to decide which managers to
 * include. The list is then reordered so that each manager's dependencies come before it.
 * LoadAllCo runs each manager's Load coroutine to completion before starting the next, updates the
 * display name and progress counter, then invokes the callback and sets the static done flag.
 * ShouldYield is a shared time-slice check that long-running work can poll.
 */
using System;
using System.Collections;
using System.Collections.Generic;
using UnityEngine;
using MisaFen;

public class LoadingManager : Singleton<LoadingManager>
{
    /// <summary>
    /// Load order is this list's order. At the end of InitDataManagers it is replaced by the
    /// dependency-sorted copy.
    /// </summary>
    private List<IDataManager> LoadableList = new List<IDataManager>();
    public string CurrentLoadingJson;
    public string CurrentJsonProgressDotCount;
    /// <summary>
    /// Handle to the running LoadAllCo, kept so InterruptLoadingData can stop it.
    /// </summary>
    IEnumerator mLoadAllCo;
    public delegate void OnFinishedDelegate();
    OnFinishedDelegate OnFinishedCallback;
    /// <summary>
    /// Static, so once a load completes it stays true for the rest of the process; no code in this
    /// class resets it.
    /// </summary>
    static bool doneLoading = false;
    public List<IDataManager> GetLoadableList()
    {
        return LoadableList;
    }

    public static bool IsDoneLoading()
    {
        return doneLoading;
    }

    void Start()
    {
        
    }

    /// <summary>
    /// Init data managers to load.
    /// Must preserve order.
    /// </summary>
    public void InitDataManagers()
    {
        // The order of these calls is the base load order. The dependency sort only pulls a
        // manager earlier when a manager listed before it depends on it, so managers unrelated by
        // dependencies keep this relative order.
        Add(ProfanityFilterDataManager.Instance);
        
        Add(LocalizationDataManager.Instance);

        Add(CurrencyDataManager.Instance);    
   
        Add(RecipeDataManager.Instance);

        Add(AllianceLogoDataManager.Instance);       
     
        Add(StoreDataManager.Instance);

        Add(MiscParams.Instance);

        Add(XPTableDataManager.Instance);

        // abilities
        Add(TriggerScriptDataManager.Instance);
        Add(AbilityDataManager.Instance);

        //passives
        Add(PassiveTriggerScriptDataManager.Instance);
        Add(PassiveAbilityDataManager.Instance);

        //consumables
        Add(ConsumableTriggerScriptDataManager.Instance);
        Add(ConsumableAbilityDataManager.Instance);

        //consumables
        Add(ConsumableDataManager.Instance);

        // badges
        Add(BadgeDataManager.Instance);

        Add(EraAndStableDataManager.Instance);

        // Optional groups depend on UIManager flags, which is why LoadAll waits for
        // UIManager.InitDone before calling this method.
        if (UIManager.Instance.DevSkin_Active)
        {
            //Skins boosts dispatchers
            Add(SkinBoostsDataManager.Instance);

            //Skins visual dispatchers
            Add(SkinVisualDataManager.Instance);
        }

        Add(SSGroupDataManager.Instance);

        Add(WrestlerDataManager.Instance);

        Add(PosterDataManager.Instance);

        Add(AILevelDataManager.Instance);


        Add(JaegerLevelDataManager.Instance);

        Add(JaegerXPCurrencyValuesDataManager.Instance);

        Add(AbilityUpgradeCostDataManager.Instance);

        Add(QuestLoadoutDataManager.Instance);
        Add(QuestLoadoutDataManager_1.Instance);
        Add(QuestLoadoutDataManager_2.Instance);

        Add(MapThemeDataManager.Instance);
        Add(MapNodeTemplateDataManager.Instance);
        Add(LeagueDataManager.Instance);

        Add(GachaPoolDataManager.Instance);
        Add(GachaWeightDataManager.Instance);
        Add(GachaEventDataManager.Instance);

        Add(QuestDataManager.Instance);
        Add(QuestDataManager_1.Instance);
        Add(QuestDataManager_2.Instance);

        Add(GemDataManager.Instance);
        Add(GemModifierDataManager.Instance);

        #region Character Anim
        Add(AnimationEventDataManager.Instance);
        #endregion

        Add(TPTableDataManager.Instance);
        Add(TPModifierDataManager.Instance);

        //PVP
        Add(PVPLeaderboardDataManager.Instance);
        Add(PVPLeaderboardRewardDataManager.Instance);
        Add(PVPMilestoneRewardDataManager.Instance);
        Add(PVPScheduleDataManager.Instance);
      
        //Tutorials
        Add(TutorialDataManager.Instance);

        //Launcher Systems
        Add(DailyRewardDataManager.Instance);

        Add(PlayerRankRewardsDataManager.Instance);
        Add(PlayerRankEventsDataManager.Instance);
        Add(WrestlerLinksDataManager.Instance);
        Add(EventCarouselDataManager.Instance);

        Add(GameAchievementDataDataManager.Instance);

        Add(BoostDataManager.Instance);
        Add(JaegerGearDataDataManager.Instance);
        Add(SSPreviewDataManager.Instance);

        Add(RequiredWrestlerDataManager.Instance);

        Add(VictoryAnimDataManager.Instance);

        Add(TipsDataManager.Instance);
        Add(PVPConfigDataManager.Instance);

        Add(MissionDataDataManager.Instance);

        Add(GrabBagDataManager.Instance);
        Add(GrabBagPoolDataManager.Instance);

        Add(ChatChannelDataManager.Instance);

        Add(FightCardLootDataManager.Instance);
        Add(FightCardDataManager.Instance);
        Add(FightCardRewardsDataManager.Instance);
        Add(FightCardSlotTemplateDataManager.Instance);

        Add(BotConstructionDataManager.Instance);

        if (UIManager.Instance.FactionWars_r14_Active)
        {
            Add(FactionFeudLeaderboardDataManager.Instance);
            Add(FactionFeudDataManager.Instance);
            Add(FactionFeudTrophyDataManager.Instance);
            Add(FactionFeudScoringDataManager.Instance);
            Add(FactionFeudMultiplierDataManager.Instance);
        }

        Add(FactionPerksDataManager.Instance);
        Add(FactionPermissionsDataManager.Instance);

        if (WPGame.Feature_RockPaperScissors_Version >= 1)
        {
            Add(RPSDataManager.Instance);
        }
        
        if (UIManager.Instance.HCContracts_Active)
        {
            Add(CashContractDataManager.Instance);
        }
        Add(SidebarLinkDataManager.Instance);

        if(UIManager.Instance.RBE_Active)
        {
            Add(GrabBagMysteryDataManager.Instance);
            Add(ODLMiscDataManager.Instance);
        }

        Add(TrainerBuffDescDataManager.Instance);        
        Add(TrainerDataManager.Instance);
        Add(TriggerScriptBuffTableDataManager.Instance);        

        if (UIManager.Instance.FactionWars_r14_Active)
        {
            Add(CreditsDataManager.Instance);
        }

        if(UIManager.Instance.RBE_Active)
        {
            Add(RBEPointMethodDataManager.Instance);
            Add(RBEPointMethodGroupDataManager.Instance);
            Add(RBEPointMethodGroupDataBonusManager.Instance);
            Add(RBEMilestoneDataManager.Instance);
            Add(RBELeaderboardDataManager.Instance);
            Add(RBESegmentDataManager.Instance);
            Add(RBEEventDataManager.Instance);
        }

        Add(CharacterPropDataManager.Instance);

        #region Dependency Ordered Overrides
        // Must stay after every Add so that the sort sees the complete list.
        SortLoadableListByDependencies();
        #endregion
    }

    private static float lastYieldTime;
    /// <summary>
    /// Returns true at most once per 0.03 seconds of real time and moves the mark when it does. For
    /// example, with the last yield at 1.00 s, a call at 1.02 s gets false, and a call at 1.04 s
    /// gets true and moves the mark to 1.04 s. The mark is static, so all callers share one time
    /// budget.
    /// </summary>
    public static bool ShouldYield()
    {
        float curTime = Time.realtimeSinceStartup;
        bool canYield = (curTime - lastYieldTime > 0.03f);
        if (canYield)
            lastYieldTime = curTime;
        return canYield;
    }

    public void Add(IDataManager item)
    {
        LoadableList.Add(item);
    }

    private void SortLoadableListByDependencies()
    {
        List<IDataManager> loadables = new List<IDataManager>();
        SortLoadableListByDependencies(LoadableList, loadables);
        LoadableList = loadables;
    }

    /// <summary>
    /// Depth-first: each manager's dependencies are emitted, recursively, before the manager
    /// itself, and the Contains checks keep each manager only at its first position. Dependencies
    /// that were never passed to Add still end up in the output and get loaded. For example, input
    /// [A, B] where A depends on B produces [B, A].
    /// </summary>
    private void SortLoadableListByDependencies(List<IDataManager> loadablesIn, List<IDataManager> loadablesOut)
    {
        foreach (IDataManager data in loadablesIn)
        {
            if (loadablesOut.Contains(data))
                continue;

            if (data.Dependencies != null && data.Dependencies.Count > 0)
                SortLoadableListByDependencies(data.Dependencies, loadablesOut);

            if (!loadablesOut.Contains(data))
                loadablesOut.Add(data);
        }
    }

    /// <summary>
    /// The caller can yield on this coroutine to wait until every manager has loaded. The callback
    /// is kept in a field because LoadAllCo invokes it when it finishes.
    /// </summary>
    public IEnumerator LoadAll(OnFinishedDelegate callback)
    {
        MisaFen.Singleton<UIManager>.Instance.Init();

        while (MisaFen.Singleton<UIManager>.Instance.InitDone == false)
            yield return null;

        InitDataManagers();

        OnFinishedCallback = callback;
        mLoadAllCo = LoadAllCo();
        yield return StartCoroutine(mLoadAllCo);
    }

    /// <summary>
    /// Stopping here skips the tail of LoadAllCo, so isBusy stays true, doneLoading stays false and
    /// the callback is not called.
    /// </summary>
    public void InterruptLoadingData()
    {
        if(mLoadAllCo != null)
        {
            StopCoroutine(mLoadAllCo);
        }
        mLoadAllCo = null;
    }

    /// <summary>
    /// Counts every list entry, null ones included, so it equals totalLoadProgress once the loop
    /// has finished.
    /// </summary>
    public int currentLoadProgress
    {
        get;
        private set;
    }

    public int totalLoadProgress
    {
        get
        {
            return LoadableList.Count;
        }
    }

    public bool isBusy
    {
        
        get;
        private set;
    }

    /// <summary>
    /// Returns the raw count of managers processed, not a 0 to 1 fraction. Divide it by
    /// totalLoadProgress to get a fraction.
    /// </summary>
    public float GetLoadProgress()
    {
        return currentLoadProgress;
    }

    IDataManager currentManager;
    /// <summary>
    /// Counts only non-null managers that finished loading, and is not reset between runs.
    /// </summary>
    int loadingCount;
    IEnumerator LoadAllCo()
    {
        isBusy = true;
        currentLoadProgress = 0;
        MisaFen.LORNETIASingleton<WPAssetBundleDownloader>.Instance.StepProgressionString = "Waiting for next DataManager";
        string logAll = string.Empty;
        float initialStart = Time.realtimeSinceStartup;

        foreach (IDataManager ldr in LoadableList)
        {
            if (ldr != null)
            {
                currentManager = ldr;
                float startTime = Time.realtimeSinceStartup;
                TFUtils.DebugLog("LoadingManager -- Loading " + ldr.ToString());
                // Removes every occurrence of "DataManager" from the manager's name to form the
                // label shown while it loads.
                string printString = ldr.ToString().Replace("DataManager", string.Empty);
                CurrentLoadingJson = printString;
                // Waiting for each Load coroutine before moving on means a manager can read data
                // from managers earlier in the sorted list.
                yield return StartCoroutine(ldr.Load());
                string printStr = ldr.ToString() + " Done : time = " + (Time.realtimeSinceStartup - startTime).ToString();
                logAll += printStr + "\n";
                MisaFen.LORNETIASingleton<WPAssetBundleDownloader>.Instance.StepProgressionString += " -- Done";
                currentManager = null;             
                loadingCount++;
            }
            currentLoadProgress++;
        }

        // The callback runs before UnloadBlueprint and before doneLoading is set, so IsDoneLoading
        // still returns false inside it.
        if (OnFinishedCallback != null)
            OnFinishedCallback();

        SessionManager.Instance.UnloadBlueprint();

        doneLoading = true;
        isBusy = false;
    }

    /// <summary>
    /// Calls Unload on each non-null manager but keeps LoadableList and the doneLoading flag as
    /// they are.
    /// </summary>
    public void UnloadAll()
    {       
        foreach (IDataManager ldr in LoadableList)
        {
            if (ldr != null)
            {
                ldr.Unload();
            }
        }
    }
}
