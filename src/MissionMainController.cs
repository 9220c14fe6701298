/*
 * Drives the missions popup along one of two paths, chosen on each push by MissionManager.V2. In
 * the legacy path, MissionManager's OnRewardUpdate event hands in a MissionRewardInfo. Its mission
 * list is diffed against tileCtrls, instantiating and destroying MissionTileController tiles
 * inside missionListGrid, and its Progress fills the checkmark row. In the V2 path, RBEManager's
 * last missions, achievements and FTUE achievements become three sorted MissionTileCell lists, and
 * a tab-switch tween feeds one of them to the EnhancedScroller. Claiming a V2 tile runs a timed,
 * input-locked tween sequence, then rebuilds the lists and patches the scroller's cells in place.
 * The plain data classes at the end, MissionInfo above all, turn server progress dictionaries into
 * mission records.
 */
using System;
using System.Collections;
using System.Collections.Generic;
using MisaFen;
using EnhancedUI.EnhancedScroller;
using UnityEngine;
using UnityEngine.UI;
using TMPro;

public class MissionMainController : PopupContentScreen
{
	/// <summary>
	/// The int values matter: they are cast for tabManager.SetDefaultOnTab, and UpdateTabStack
	/// treats badge 0 as Missions and 1 as Achievements. None means no start tab was requested.
	/// </summary>
	public enum MissionTab
	{
		Missions,
		Achievements,
		FTUE_Achievements,
		RBEs,
		None
	}
	
	public const string prefabName = "frontEnd_mission_main";
    /// <summary>
    /// ScreenInfo key whose value is read as a MissionTab in PushRoutine and becomes the first tab
    /// shown.
    /// </summary>
    public const string infoStartTab = "startTabType";

	[Header("Mission Main")]
	[SerializeField] LORNETIATextMeshProUGUI completionRewardText;
	[SerializeField] LORNETIATextMeshProUGUI rewardNameText;
	[SerializeField] Image rewardImage;
	[SerializeField] Image textureImage;

	[SerializeField] GameObject progressGroup;
	/// <summary>
	/// The array's length is the completion target: progress equal to or above it counts as
	/// claimable, both here and in ShowGrabBagInfo.
	/// </summary>
	[SerializeField] GameObject[] progressCheckmarks;

	[SerializeField] string missionTilePrefabName;
	[SerializeField] GameObject missionListGrid;

	[SerializeField] UITweenController showClaimTween;
	[SerializeField] UITweenController hideClaimTween;

	[SerializeField] UIToolTipController.Config toolTipConfig;
	[SerializeField] GameObject toolTipRoot;

	public AudioClip CheckMarkSound;
	public AudioClip clickSound;

	/// <summary>
	/// Rebuilt together from RBEManager data in UpdateMissionProgress_V2; the scroller is given
	/// arrays copied from them.
	/// </summary>
	private List<MissionTileCell> Missions = new List<MissionTileCell>();
	private List<MissionTileCell> Achievements = new List<MissionTileCell>();
	private List<MissionTileCell> FTUE_Achievements = new List<MissionTileCell>();
	/// <summary>
	/// FTUE_Achievements is only the starting value; UpdateMissionList_V2 and the tab handlers
	/// reassign it before anything is shown.
	/// </summary>
	private MissionTab currentMissionTab = MissionTab.FTUE_Achievements;
    private MissionTab initialTab = MissionTab.None;

	[Header("v2")]
	[SerializeField] UITabManager tabManager;
    [SerializeField] LORNETIATextMeshProUGUI val_TopCounter;
    [SerializeField] GameObject copyHolder;
    [SerializeField] UITweenController switchTabHideTween;
    [SerializeField] UITweenController switchTabShowTween;
	[SerializeField] ScrollerController Scroller;
	public bool TEST = false;
	public const string MIssionSpriteCache = "mission";
	/// <summary>
	/// Kept so ShowNewTab can stop the running reset countdown before starting another or leaving
	/// the Missions tab.
	/// </summary>
	Coroutine CoRoutineMissionTimerReset;
	/// <summary>
	/// Legacy tiles in list order, each subscribed to through OnRemoved;
	/// UpdateVisibleMissionTileControllers refills it from the hierarchy.
	/// </summary>
	List<MissionTileController> tileCtrls = new List<MissionTileController>();
	Coroutine collectionCo;
	
	public override IEnumerator PushRoutine(UIScreen.ScreenInfo info)
	{
		// Set again on every push, but OnRewardUpdate, AddMissionTile and RemoveMissionTile read
		// R2_Active directly, so both flags need to agree.
		MissionManager.V2 = UIManager.Instance.R2_Active;

        // Cleared first so a start tab requested by an earlier push does not carry over.
        initialTab = MissionTab.None;
        if (info != null && info.KeyExists(infoStartTab)) {
            initialTab = info.Get<MissionTab>(infoStartTab);
        }

        if (MissionManager.V2) {
			StartCoroutine (UpdateMissionList_V2 ());
		} else {
			MissionManager.Instance.OnRewardUpdate += OnRewardUpdate;
		}

		if (rewardImage != null) {
			rewardImage.gameObject.SetActive (false);
		}
        PlayerInfoScript.Instance.StateData.IsFactionFeud = false;
        SetTitle("!!NAV_TITLE_MISSIONS");
		// The body has no yield, so this is an ordinary method: all setup above runs at once when
		// the method is called, and only the base routine is returned to be iterated.
		return base.PushRoutine(info);
	}

	public override IEnumerator PopRoutine() 
	{

		// Unsubscribes before clearing so that a tile still animating cannot call
		// RemoveMissionTile after the screen has gone.
		foreach (MissionTileController tile in tileCtrls)
		{
			tile.OnRemoved -= RemoveMissionTile;
		}
		tileCtrls.Clear ();

		// Runs on both paths; removing a handler that was never added leaves a C# event unchanged.
		MissionManager.Instance.OnRewardUpdate -= OnRewardUpdate;
        return base.PopRoutine();
	}

	public override void OnFocus()
	{
		Refresh ();
		if (!MissionManager.V2) {
			MissionManager.Instance.OnRewardUpdate += OnRewardUpdate;
		}

		if (hideOnFocusLost) {
			SetFocusRootState(true);
		}

		base.OnFocus();
	}

	public override void OnLostFocus()
	{
		MissionManager.Instance.OnRewardUpdate -= OnRewardUpdate;
		base.OnLostFocus();
	}
	
	public void OnTapTab(int _index)
	{
        tabManager.OnClickTab(_index);
	}

	public void Refresh()
	{
		// Sends the manager's current info through the same handler the event uses, so both routes
		// draw identically.
		OnRewardUpdate (MissionManager.Instance.currentMissionInfo);
	}

	void OnRewardUpdate(MissionRewardInfo e)
	{
		// While any tile awaits a server reply, the update is dropped, so that tile is not removed
		// or repopulated in the middle of its claim.
		if (IsAnyTileWaitingForServerCallback ())
			return;

		if (e == null)
			return;

		GrabBagData mGrabBagData = DataManager<GrabBagDataManager, GrabBagData>.Instance.GetData(e.RewardID);
		if (mGrabBagData != null)
		{
			if (rewardImage && !string.IsNullOrEmpty(mGrabBagData.BagTexture))
			{
				LORNETIAResourceManager.Instance.LoadOnDemandLooseTextureToImage(mGrabBagData.BagTextureStore, rewardImage, ShowRewardImage);
			}
			if(rewardNameText != null)
				rewardNameText.text = LORNETIALocalization.Get(mGrabBagData.DisplayName);
		}

		// On the R2 path only the reward display above is refreshed; the checkmarks and tile list
		// are legacy-only.
		if (UIManager.Instance.R2_Active) {
			return;
		}
		UpdateCompletionProgress(e.Progress);
		StartCoroutine(UpdateMissionList(e.Missions));
	}

	void ShowRewardImage(object obj)
	{
		rewardImage.gameObject.SetActive(true);
	}

	bool IsAnyTileWaitingForServerCallback()
	{
		foreach (MissionTileController tileCtrl in tileCtrls) {
			if (tileCtrl.isWaitingForServerCallback) {
				return true;
			}
		}
		return false;
	}

	/// <summary>
	/// Diffs tiles against missions by ID. The index advances only when a tile is kept, because
	/// RemoveMissionTile shrinks tileCtrls. Example: tiles A,B,C with missions A,C removes B and
	/// checks C at index 1.
	/// </summary>
	IEnumerator UpdateMissionList(List<MissionInfo> missions)
	{
		//remove old tiles
		var tileIndex = 0;
		while (tileIndex < tileCtrls.Count)
		{
			var tileCtrl = tileCtrls [tileIndex];
			var mission = missions.Find (m => m.ID == tileCtrl.mission.ID);
			if (mission == null)
			{
				RemoveMissionTile (tileCtrl);
			}
			else
			{
				++tileIndex;
			}
		}
		// Legacy removals detach the tile only when its remove tween finishes, so this waits frame
		// by frame. Only when the grid's child count matches the list do the sibling indices used
		// below line up.
		while (missionListGrid.transform.childCount != tileCtrls.Count) 
		{
			yield return null;
		}
		//add new tiles
		for (var i = 0; i < missions.Count; ++i)
		{
			var mission = missions[i];
			var tileIndexToProgress = FindMissionTileIndex (mission.ID);
			if (tileIndexToProgress >= 0)
			{

				tileCtrls[tileIndexToProgress].Populate (mission);
			}
			else
			{

				AddMissionTile (mission, i);
			}
			
		}
		LayoutRebuilder.ForceRebuildLayoutImmediate (contentRoot.GetComponent<RectTransform>());
	}

	/// <summary>
	/// Linear scan with ordinal string comparison; returns -1 when no tile shows that ID.
	/// </summary>
	public int FindMissionTileIndex(string id)
	{
		var i = 0;
		foreach (var tile in tileCtrls)
		{
			if (string.Equals (tile.mission.ID, id))
			{
				return i;
			}	
			i++;
		}
		return -1;
	}

	public void AddMissionTile(MissionInfo mission, int newPos)
	{
		var tile = missionListGrid.InstantiateAsChild(UIPrefabs.GetPrefab(missionTilePrefabName));
		tile.transform.SetSiblingIndex (newPos);
		var tileCtrl = tile.GetComponent<MissionTileController> ();
		tileCtrls.Add (tileCtrl);
		// Lets a tile remove itself through RemoveMissionTile, which also unsubscribes it again.
		tileCtrl.OnRemoved += RemoveMissionTile;
		tileCtrl.Populate (mission);
		if (!UIManager.Instance.R2_Active) {
			tileCtrl.PlayInsertTween ();
		}
	}

	public void RemoveMissionTile(MissionTileController tile)
	{
		// Remove returns false for a tile that is not tracked, so a second removal of the same
		// tile does nothing.
		if (tileCtrls.Remove (tile)) 
		{
			tile.OnRemoved -= RemoveMissionTile;
			if (!UIManager.Instance.R2_Active) {
				tile.PlayRemoveTween(delegate {
					// Destroy is deferred to the end of the frame, so detaching first drops the
					// grid's childCount at once, which the wait loop in UpdateMissionList checks.
					tile.transform.parent = null;
					Destroy(tile.gameObject);
				});
			} else {
				tile.transform.parent = null;
				Destroy(tile.gameObject);
			}
		}
	}

	/// <summary>
	/// Checkmark i is lit when i &lt; progress. Example: five checkmarks and progress 3 light
	/// indices 0, 1 and 2.
	/// </summary>
	public void UpdateCompletionProgress(int progress)
	{
		if (completionRewardText != null) {
			completionRewardText.text = LORNETIALocalization.Get("!!QUEST_REWARD_COMP");
		}

		for (int i = 0; i < progressCheckmarks.Length; ++i) {
			if (progressCheckmarks [i] != null) {
				progressCheckmarks [i].SetActive (i < progress);
			}
		}

		// Reward earned: plays the check sound and the claim-button show tween. Otherwise the hide
		// tween runs, but only while the progress group is inactive in the hierarchy.
		if (progress >= progressCheckmarks.Length) {
			if (progressGroup.activeInHierarchy) {
				LORNETIASoundPlayer.Instance.PlayOneShot (CheckMarkSound);
			}

			if (showClaimTween != null) {
				showClaimTween.Play ();
			}

			LORNETIASoundPlayer.Instance.Play (CheckMarkSound);
		} 
		else if (progressGroup != null && !progressGroup.activeInHierarchy && hideClaimTween != null) {
			hideClaimTween.Play ();
		}
	}

	void Update()
	{
		// Inspector-triggered path: the flag is cleared so it fires once. The tile list is
		// refilled from visible children, and the collection sequence runs on tile 0 or 1, because
		// int Random.Range excludes its upper bound.
		if (TEST)
		{
			TEST = false;
			UpdateVisibleMissionTileControllers();
			StartCollectionSequence (tileCtrls[UnityEngine.Random.Range(0, 2)]);
		}
	}

	/// <summary>
	/// Both claim buttons open the same grab-bag screen with auto-claim off.
	/// </summary>
	public void OnClickClaimGrabBagInfo()
	{
        ShowGrabBagInfo (false);
	}

	public void OnClickClaimGrabBag()
	{
        ShowGrabBagInfo (false);
	}

    /// <summary>
    /// Builds a one-bag GrabBag for the current mission reward and passes its pool, progress text
    /// and claim state to the grab-bag screen through named ScreenInfo keys. Auto-claim is set only
    /// when the reward can be claimed and the caller asked for it.
    /// </summary>
    void ShowGrabBagInfo(bool _auto_claim)
	{
		GrabBagData grabBagData = DataManager<GrabBagDataManager, GrabBagData>.Instance.GetData (MissionManager.Instance.currentMissionInfo.RewardID);
		GrabBag avail = new GrabBag ();
		avail.Populate (grabBagData.ID, grabBagData, 1);

		GrabBagInfo info = new GrabBagInfo ();
		info.SetAvailableGrabBag (avail);
		info.GeneratePool (-1);

		var grabBagScreenInfo = new UIScreen.ScreenInfo();
		var canClaim = MissionManager.Instance.currentMissionInfo.Progress >= progressCheckmarks.Length;
		grabBagScreenInfo.Add ("grabbag_mode", GrabBagMode.MissionReward);
		var auto_claim_tab = false;
		if (canClaim) {
            if (_auto_claim) {
                auto_claim_tab = true;
            }
		}
        grabBagScreenInfo.Add ("grabbag_auto_claim", auto_claim_tab);
		// Reads the label that UpdateCompletionProgress writes, so that method must have run
		// first.
		grabBagScreenInfo.Add ("grabbag_progress_description", completionRewardText.text);
		grabBagScreenInfo.Add ("grabbag_reward_available", canClaim);
		grabBagScreenInfo.Add ("grabbag_progress", MissionManager.Instance.currentMissionInfo.Progress);
		grabBagScreenInfo.Add ("grabbag", info);
		UIManager.Instance.QueuePush ("frontEnd_grabBag", grabBagScreenInfo);

	}

    public void OnClickInfo()
    {
        var desc = LORNETIALocalization.Get ("!!MISSION_INFO_BUTTON");
        UIToolTipController.Instance.Show (toolTipRoot, toolTipConfig, desc);
    }

	/// <summary>
	/// While FTUE achievements are still open they replace the tapped tab, so both tab buttons show
	/// the FTUE list.
	/// </summary>
	public void OnClickTab_Missions()
	{
		currentMissionTab = MissionTab.Missions;
        if (IsFTUE_AchievementAvailable()) {
            currentMissionTab = MissionTab.FTUE_Achievements;
        }
        SwitchTabs();
	}

	public void OnClickTab_Achievements()
	{
		currentMissionTab = MissionTab.Achievements;
        if (IsFTUE_AchievementAvailable()) {
            currentMissionTab = MissionTab.FTUE_Achievements;
        }
        SwitchTabs();
	}

    public void SwitchTabs()
    {
        // The new tab is filled only after the hide tween calls AnimateNewTab, so the content swap
        // happens while it is hidden.
        switchTabHideTween.PlayWithCallback (AnimateNewTab, true);
    }

    /// <summary>
    /// Remaining time is nextResetTime minus server time, truncated to whole seconds, so 90.7 s
    /// formats as 90. Returns true once the reset moment has passed.
    /// </summary>
    public bool UpdateResetTimer()
    {
        TimeSpan currentTimeRemaining = RBEManager.Instance.nextResetTime - TFUtils.ServerTimeUtc;
        int currentTimeRemainingTotalSeconds = (int) currentTimeRemaining.TotalSeconds;

        string valueString = PlayerInfoScript.BuildSeasonDaysString(currentTimeRemainingTotalSeconds);

        string str_template = LORNETIALocalization.Get("!!MISSION_RESET_IN");
        str_template = str_template.Replace("<time>", valueString);
        this.val_TopCounter.text = str_template;
        
        return currentTimeRemaining.Ticks < 0;
    }

	private void OnMissionsUpdateFinished(bool success, Dictionary<string, object> dict)
	{
		ShowNewTab(true);
	}

    /// <summary>
    /// Refreshes the label once a second. When the reset time passes, it requests fresh RBE events
    /// once and ends; the reply redisplays the current tab.
    /// </summary>
    IEnumerator MissionResetTimerCoroutine()
    {
        bool loop = true;
        while (loop)
        {
            if (UpdateResetTimer())
            {
				var op = MainMenuController.Instance.GetRBEEvents(OnMissionsUpdateFinished);
				op.Execute();

                loop = false;
            }
            else
            {
                yield return new WaitForSeconds(1);
            }
        }
    }

    public void AnimateNewTab () {
        ShowNewTab (true);
    }

    /// <summary>
    /// Stops the countdown and hides the counter first. Only the Missions tab restarts the timer,
    /// and the FTUE tab keeps the counter hidden and the title unchanged.
    /// </summary>
    public void ShowNewTab(bool animate = true)
    {
        var tab_title = string.Empty;

        if (CoRoutineMissionTimerReset != null)
        {
            StopCoroutine(CoRoutineMissionTimerReset);
        }
        val_TopCounter.gameObject.SetActive(false);

        switch (currentMissionTab) {
        case MissionTab.Missions:
        {
				val_TopCounter.gameObject.SetActive(true);
				Scroller.SetData(Missions.ToArray());
				SetTitle("!!NAV_TITLE_DAILY_MISSIONS");
                CoRoutineMissionTimerReset = StartCoroutine(MissionResetTimerCoroutine());
			}
			break;	
        case MissionTab.Achievements:
        {
				val_TopCounter.gameObject.SetActive(true);
				Scroller.SetData(Achievements.ToArray());
				SetTitle("!!NAV_TITLE_ACHIEVEMENTS");
				RefreshAchievementsCount();
			}
			break;
        case MissionTab.FTUE_Achievements:
        {
            Scroller.SetData(FTUE_Achievements.ToArray());
			}
			break;
        }
	    
        // Called after SetData for every tab, so the scroller restarts from the new data.
        Scroller.Reset ();
        
        if (animate) {
            switchTabShowTween.Play ();
        }
    }
	
	/// <summary>
	/// Sums total and claimed milestones over every achievement cell. Example: cells with 3/5 and
	/// 1/2 claimed show 4 of 7.
	/// </summary>
	void RefreshAchievementsCount()
	{
		var total_motestones = 0;
		var total_claimed = 0;
		foreach (var ach in Achievements)
		{
			total_motestones = total_motestones + ach.GetTotalMilestoneCount() ;
			total_claimed = total_claimed + ach.GetClaimedMilestoneCount();
		}

		var valueString = LORNETIALocalization.Get("!!ACHIEVEMENTS_COMPLETED");
		valueString = valueString.Replace("<count>", total_claimed.ToString());
		valueString = valueString.Replace("<total>", total_motestones.ToString());
		val_TopCounter.text = valueString;
	}
	
	//collection animation start
	public void StartCollectionSequence(MissionTileController collectedTile) 
	{
		// Keeps a single sequence running, so a new claim stops the previous animation.
		if (collectionCo != null) 
		{
			StopCoroutine (collectionCo);
		}
		collectionCo = StartCoroutine (CollectionSequence(collectedTile));
	}
	//animate claim one by one
	private IEnumerator CollectionSequence(MissionTileController collectedTile)
	{
		// Input stays locked for the whole sequence: 0.1 s, then 0.2 s for each active reward
		// holder, then 0.2 s. Three active holders give 0.9 s.
		InputLock.Lock ();
	    var targetTile = collectedTile;
		targetTile.claimRewardsTween.Play ();
		yield return new WaitForSeconds (0.1f);
		for (int i = 0; i < targetTile.RewardHolders.Length; i++) {
			if (targetTile.RewardHolders[i].activeInHierarchy) {
				targetTile.claimRewardItemsTweens[i].Play ();
				yield return new WaitForSeconds (0.2f);
			}
		}
		yield return new WaitForSeconds (0.2f);
        if (targetTile != null)
        {
            targetTile.Populate(targetTile.CellData);
        }
        InputLock.Unlock ();
        // Rebuilds the three lists from RBEManager's current data, then copies the fresh progress
        // onto the cells the scroller already holds.
        UpdateMissionProgress_V2 ();
		switch (currentMissionTab)
		{
		case MissionTab.Missions:
			{
				UpdateScrollerData(Missions);
		        // The rating prompt fires only when the claimed-mission count equals the
		        // configured trigger and the rating check also requires it.
		        if (GetClaimedDailyRewardCount () == MiscParams.MissionCountForRatingRequestTrigger && MapCylinderController.IsRatingRequestRequired ())
		        {
		            WPAnalyticsManager.Instance.TriggerInterstitialForLeanPlum("trigger.rating_request");
		        }
			}
			break;
		case MissionTab.Achievements:
			{
				UpdateScrollerData(Achievements);
				RefreshAchievementsCount ();
			}
			break;
		case MissionTab.FTUE_Achievements:
			{
				UpdateScrollerData(FTUE_Achievements);
            }
            break;

        }
	}

    /// <summary>
    /// Counts missions at or above target with no claimable milestone entry left.
    /// </summary>
    int GetClaimedDailyRewardCount () {
        var claiemd_count = 0;

        foreach (var m in Missions) {
            if (m != null && m.point >= m.target && m.MSClaimableEntry == null) {
                claiemd_count++;
            }
        }

        return claiemd_count;
    }

	/// <summary>
	/// Refreshes the scroller's existing cell objects in place, matched by event ID, and
	/// repopulates every visible tile showing that cell. Cells in the new list but absent from the
	/// scroller are not added.
	/// </summary>
	void UpdateScrollerData(List<MissionTileCell> _list)
	{
		var tiles = Scroller.GetContainerRoot.GetComponentsInChildren<MissionTileController> ();
		foreach (ScrollerDataBase _base_data in Scroller.GetData())
		{
			var cell = _base_data as MissionTileCell;
			var new_data = _list.Find (o => o.Event.ID == cell.Event.ID);
			if (new_data != null) {
				cell.RefreshProgress (new_data.Event, new_data.Progress);
				foreach (var ctrl in tiles)
				{
					if (ctrl.CellData.Event.ID == cell.Event.ID)
					{
						ctrl.Populate (cell);
					}
				}
			}
		}
	}

	/// <summary>
	/// FTUE flags are applied after collection so they can override computed states. When no FTUE
	/// is open and missions have nothing to claim but achievements do, Achievements becomes the
	/// default tab.
	/// </summary>
	void UpdateMissionProgress_V2()
	{
		Missions.Clear ();
		Achievements.Clear ();
		FTUE_Achievements.Clear ();
			
		CollectActiveMissions (Missions, RBEManager.Instance.lastMissions, RBEManager.Instance.lastMissionsUserData);
		CollectActiveMissions (Achievements, RBEManager.Instance.lastAchievements, RBEManager.Instance.lastAchievementsUserData);
		CollectActiveMissions (FTUE_Achievements, RBEManager.Instance.lastFTUE_Achievements, RBEManager.Instance.lastFTUE_AchievementUserData);
		OverwriteFTUEMissions (FTUE_Achievements, RBEManager.Instance.lastFTUE_Achievements, RBEManager.Instance.lastFTUE_AchievementUserData);
		UpdateTabStack ();

		if (!IsFTUE_AchievementAvailable() && (GetClaimableCount(Missions) == 0) && GetClaimableCount(Achievements) > 0 ) {
			tabManager.SetDefaultOnTab( (int)MissionTab.Achievements);
		}
	}

	public void UpdateTabStack()
	{
        // Badge 0 shows the FTUE claimable count while FTUE is open, otherwise the daily missions
        // count.
        if (IsFTUE_AchievementAvailable()) 
        {
            tabManager.SetStackCount (0, GetClaimableCount (FTUE_Achievements));
        } else {
            tabManager.SetStackCount (0, GetClaimableCount (Missions));
        }
        tabManager.SetStackCount (1, GetClaimableCount (Achievements));
	}

	/// <summary>
	/// Counts milestones, not cells: one claimable achievement with three claimable milestones adds
	/// 3.
	/// </summary>
	private int GetClaimableCount(List<MissionTileCell> _list)
	{
		var Claimable = 0;
		foreach (var m in _list)
		{
			if (m.claimable)
			{
				Claimable = Claimable + m.Progress.ClaimableMilestones.Count ;
			}
		}
		return Claimable;
	}

	/// <summary>
	/// Sets the cell prefab and waits one frame before loading data. The FTUE tab wins when open,
	/// but an explicit start tab overrides it and is used only once.
	/// </summary>
	private IEnumerator UpdateMissionList_V2()
	{
		GameObject prefab = UIPrefabs.GetPrefab ("frontEnd_mission_tile");
		Scroller.SetCellViewPrefab (prefab);
		yield return null;

		UpdateMissionProgress_V2 ();

        if (IsFTUE_AchievementAvailable()) {
            currentMissionTab = MissionTab.FTUE_Achievements;
        }

        if (initialTab != MissionTab.None) {
            currentMissionTab = initialTab;
            initialTab = MissionTab.None;
            tabManager.SetDefaultOnTab((int)currentMissionTab);
        }

		switch (currentMissionTab)
		{
		case MissionTab.Missions:
			{
				Scroller.SetData(Missions.ToArray());
			}
			break;
		case MissionTab.Achievements:
			{
				Scroller.SetData(Achievements.ToArray());
			}
			break;
		case MissionTab.FTUE_Achievements:
			{
				Scroller.SetData(FTUE_Achievements.ToArray());
			}
			break;
		}
		LayoutRebuilder.ForceRebuildLayoutImmediate (contentRoot.GetComponent<RectTransform>());

	}

	/// <summary>
	/// Open only while the tutorial is unfinished and some FTUE cell is claimable or below target;
	/// an empty list gives false.
	/// </summary>
	public bool IsFTUE_AchievementAvailable()
	{
		if (TutorialController.Instance.IsFTUEComplete()) {
			return false;
		}
		if (FTUE_Achievements != null) {
			if (FTUE_Achievements.Count > 0) {
				bool isComplete = true;
				foreach (var m in FTUE_Achievements) {
					if (m.claimable || m.point < m.target) {
						return true;
					}
				}
			}
		}
		
		return false;
	}

	/// <summary>
	/// Progress is null when no user record matches an event. Each group is sorted by descending
	/// ListPriority, incomplete first: priorities 5 and 1 incomplete plus 3 complete give 5, 1, 3.
	/// </summary>
	private void CollectActiveMissions(List<MissionTileCell> _list, List<RBEEventData> _event, List<RBEUser> _progress)
	{
		var readyToClaim = new List<MissionTileCell>();
		var nonComplete = new List<MissionTileCell>();

		foreach (RBEEventData _m in _event)
		{
			var progress = _progress.Find (m => m.EventID == _m.ID);
			MissionTileCell m_cell = new MissionTileCell ();
			m_cell.Event = _m;
			m_cell.Progress = progress;
			m_cell.GetProgress ();
			m_cell.DataPopulateCallback = PopulateMissionEntryTile;
			if (m_cell.IsComplete ())
			{
				readyToClaim.Add (m_cell);
			} 
			else
				nonComplete.Add (m_cell);
		}

		readyToClaim.Sort ((a,b)=>(b.Event.ListPriority.CompareTo(a.Event.ListPriority)));
		nonComplete.Sort ((a,b)=>(b.Event.ListPriority.CompareTo(a.Event.ListPriority)));
		_list.AddRange (nonComplete);
		_list.AddRange (readyToClaim);
	}
	
	/// <summary>
	/// Forces FTUE tile states from tutorial progress. In Meta2_v2 after level-up, LevelUp becomes
	/// claimable and WinBattle claimed; before it, WinBattle is claimable. In Meta1_v2, WinBattle
	/// is not complete.
	/// </summary>
	private void OverwriteFTUEMissions(List<MissionTileCell> _list, List<RBEEventData> _event, List<RBEUser> _progress)
	{
		if (TutorialController.Instance.IsFTUEComplete()) {
			//do nothing
		}
		else if (TutorialController.Instance.IsBlockActive("Meta2_v2"))
		{
			var levelupState = DataManager<TutorialDataManager, TutorialState>.Instance.GetData ("Meta2_v2_LevelupDone");
			if (levelupState != null && levelupState.Passed)
			{		
				var levelup = _list.Find (m => m.Event.ID == "FTUE1_LevelUp");
				if (levelup != null)
				{
					levelup.SetForceClaimableFlag();
				}

				var battwinning = _list.Find (m => m.Event.ID == "FTUE0_WinBattle");
				if (battwinning != null)
				{
					battwinning.SetForceClaimedFlag();
				}
			}
			else
			{
				var battwinning = _list.Find (m => m.Event.ID == "FTUE0_WinBattle");
				if (battwinning != null)
				{
					battwinning.SetForceClaimableFlag();
				}
			}
		}
		else if (TutorialController.Instance.IsBlockActive("Meta1_v2"))
		{
			var battwinning = _list.Find (m => m.Event.ID == "FTUE0_WinBattle");
			if (battwinning != null)
			{
				battwinning.SetForceNotCompleteFlag();
			}
		}
	}

	/// <summary>
	/// Assigned to every V2 cell as DataPopulateCallback; it fills the MissionTileController on the
	/// cell view's object when one is present.
	/// </summary>
	public void PopulateMissionEntryTile(EnhancedScrollerCellView _cellview, ScrollerDataBase _data, GameObject _go)
	{

		var _tile = _data as MissionTileCell;
		if (_go != null) {
			var mission = _go.GetComponent<MissionTileController>();
			if (mission != null) {
				mission.Populate (_tile);
			}
		}
	}

	private void UpdateVisibleMissionTileControllers()
	{
		// GetComponentsInChildren skips inactive objects by default, so only active tiles are
		// collected.
		var missionTiles = GetComponentsInChildren<MissionTileController>();
		tileCtrls.Clear ();
		for(int i = 0; i < missionTiles.Length; ++i)
		{
			tileCtrls.Add(missionTiles [i]);
		}
	}

}

/// <summary>
/// Legacy reward payload delivered by OnRewardUpdate; Progress is compared with the checkmark
/// count.
/// </summary>
public class MissionRewardInfo
{
	public string RewardID;
	public int Progress;
	public bool CanClaim;
	public const int PROGRESS_MAX = 5;
	public List<MissionInfo> Missions = new List<MissionInfo>();
}

public class MissionToastInfo
{
	public string MissionID;
	public string Description;
	public int Progress;
	public int Target;
	public bool IsNew;
	public MissionType Type;
}

/// <summary>
/// One mission's definition merged with its server progress, built by GetMissionInfo.
/// </summary>
public class MissionInfo
{
	public string ID;
	public MissionType Type;
	public string Title;
	public string Description;
	public string[] Reward;
	public int Progress;
	public int Target;
	public uint DumpTimer;
	public uint TimeLimit;
	public int SpeedupCost;
	public bool CanClaim;
	public bool IsCollected;
	public MissionData Data;
    public bool IsLimitedTime;

    private RewardEntry m_RewardEntry;
    public RewardEntry rewardEntry
    {
        get { return this.m_RewardEntry; }
    }

	/// <summary>
	/// Splits an "id:quantity" string; an unparsable quantity becomes 0. Example: "item:250" gives
	/// an entry for item with quantity 250, and null is returned when the constructor throws
	/// ArgumentException.
	/// </summary>
	private static RewardEntry ParseReward(string reward)
	{
        string[] reward_entry = reward.Split(new char[] { ':' });

        int quantity;
        int.TryParse(reward_entry[1], out quantity);

        try
        {
            return new RewardEntry(reward_entry[0], quantity, 0);
        }
        catch (ArgumentException)
        {
            return null;
        }
	}
	
	/// <summary>
	/// Returns null when the definition is missing or the progress has no progress_data block.
	/// </summary>
	public static MissionInfo GetMissionInfo(string _id, Dictionary<string, object> _progress)
	{
		var newMission = new MissionInfo ();

		var from_tag = DataManager<MissionDataDataManager, MissionData>.Instance.GetData (_id);

		if (from_tag == null)
		{
			return null;
		}
		
		newMission.ID = _id;
		newMission.Data = from_tag;

        newMission.IsLimitedTime = TFUtils.LoadBool(_progress, "is_LTE", false);

        // The cooldown end is stored as a Unix timestamp and reset to 0 when it is not later than
        // the current server time.
        string cool_down_str = TFUtils.LoadString(_progress, "cool_down_end", string.Empty);
        if (!string.IsNullOrEmpty(cool_down_str))
        {
            DateTime cool_down_time = Convert.ToDateTime(cool_down_str);
            newMission.DumpTimer = cool_down_time.UnixTimestamp();
            int pause_in_sec = (int)newMission.DumpTimer - (int)TFUtils.ServerTimeUtc.UnixTimestamp();
            if (pause_in_sec <= 0)
                newMission.DumpTimer = 0;
        }
        if (_progress.ContainsKey("progress_data"))
		{
    		var data = (Dictionary<string, object>)_progress["progress_data"];
			newMission.Progress = TFUtils.LoadInt(data, "progress", 0);
			
			try
			{
                // A missing total defaults to int.MaxValue, so CanClaim stays false. If LoadInt
                // throws, the value is parsed as a string, and a failed TryParse sets Target to 0.
                newMission.Target = TFUtils.LoadInt(data, "total", int.MaxValue);
			}
			catch
			{
				var temp = TFUtils.LoadString(data, "total", int.MaxValue.ToString());
				int.TryParse(temp, out newMission.Target);

			}

            newMission.TimeLimit = TFUtils.LoadUint(data, "lte_timer", 0);

	        if(data.ContainsKey("conditionA"))
	        {   
				try
				{
					var temp = TFUtils.LoadString(data, "conditionA", string.Empty);
	        	}
				catch
				{
					try
					{
			        }
					catch
					{
					}
				}
				
	        }

			if(data.ContainsKey("conditionB"))
			{   
				try
				{
					var temp = TFUtils.LoadString(data, "conditionB", string.Empty);
	        	}
				catch
				{
					try
					{
	        		}
					catch
					{
					}
				}
				
       	 	}
             
            newMission.CanClaim = (newMission.Progress >= newMission.Target);

            newMission.SpeedupCost = 50;

			newMission.Title = from_tag.Title;
			newMission.Description = from_tag.Description;

			newMission.Reward = from_tag.Reward;
			newMission.Type = from_tag.Type;

            // Takes the first reward entry of the definition.
            newMission.m_RewardEntry = from_tag.Rewards[0];
			return newMission;
		}
		return null;
	}
}
