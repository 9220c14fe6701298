/*
 * Runs the post-match screen: Run picks a flow command type from the match mode and outcome,
 * builds it by reflection with this controller as its argument, and starts it. The flow calls back
 * into CreateInitialReveal and CreateReveal for its steps; these use PostMatchReveal components
 * already under this object, or return a step that instantiates the items or summary prefab and
 * inserts that prefab's reveal into the running flow. MatchResultReceived books achievements,
 * unlocks, rewards and analytics, saves, and then raises onMatchResultReceived, which releases the
 * wait step of the initial reveal. The flow's showSkipAllButton and showSummaryButtons events set
 * up one shared small/big button pair. Those buttons lead to Exit, which waits on tutorial blocks
 * or refreshes wrestler and color data from the server before picking a front-end return location
 * and loading the front-end scene.
 */
using UnityEngine;
using System;
using System.Collections;
using System.Collections.Generic;
using MisaFen;
using Commands;
using Multiplayer;
using JsonFx.Json;
using TMPro;

public class PostMatchController_r16 : MonoBehaviour
{
	/// <summary>
	/// Tweens that bring the shared button bar in and out. ShowSummaryButtons plays buttonsHide
	/// first when the bar is already visible.
	/// </summary>
	[SerializeField]
	private UITweenController buttonsShow;

	[SerializeField]
	private UITweenController buttonsHide;

	/// <summary>
	/// Active only in the default single-button layout. Both ShowSummaryButtons and
	/// ShowSkipAllButton turn it off before any layout is applied.
	/// </summary>
	[SerializeField]
	private GameObject buttonSpacer;

	/// <summary>
	/// Badge object and counter text filled by SetPVPStackCount. If either is unassigned, that
	/// method does nothing.
	/// </summary>
	[SerializeField]
	private GameObject PVPStackObject;

	[SerializeField]
	private LORNETIATextMeshProUGUI PVPStackText;

	/// <summary>
	/// One small and one big button serve every state. Their labels, x positions and click handlers
	/// are reassigned each time a layout is applied.
	/// </summary>
	[SerializeField]
	private GameObject smallButton;

	[SerializeField]
	private LORNETIATextMeshProUGUI smallButtonLabel;

	[SerializeField]
	private GameObject bigButton;

	[SerializeField]
	private LORNETIATextMeshProUGUI bigButtonLabel;

	/// <summary>
	/// Parent transform and UIPrefabs name for the items prefab, which LoadItemsPrefab instantiates
	/// lazily.
	/// </summary>
	[Space]
	[SerializeField]
	private Transform itemsRoot;

	[SerializeField]
	private string itemsPrefabName;

	/// <summary>
	/// Parent transform and UIPrefabs name for the summary prefab. LoadSummaryPrefab instantiates
	/// it when a PostMatchSummary reveal is first needed.
	/// </summary>
	[SerializeField]
	private Transform summaryRoot;

	[SerializeField]
	private string summaryPrefabName;

	[Space]
	public UITweenController victoryReShowTween;

	public UITweenController defeatHideTween;

	public UITweenController defeatReShowTween;

	public UITweenController defeatMoveTween;

	[Space]
	public AudioClip XPSound;

	/// <summary>
	/// Flow created by Run, and null before it. CreateLoadPrefabCommand inserts commands into it,
	/// and OnDestroy and LoadFrontEndSceneAfterFade stop it.
	/// </summary>
	private PostMatchFlowCommand currFlow;

	/// <summary>
	/// Set once buttonsShow has played and cleared only by ShowSummaryButtons. It tells that method
	/// to hide the skip bar before showing the summary layout.
	/// </summary>
	private bool isButtonsShow;

	private GameObject itemsObj;

	private GameObject summaryObj;

	/// <summary>
	/// Set by Run and never cleared here, so Update's deep-link prompt can only appear before Run
	/// is called.
	/// </summary>
	private bool postMatchRunning;

	/// <summary>
	/// Set when the deep-link prompt is shown, so the prompt appears at most once.
	/// LoadFrontEndSceneAfterFade also reads it to clear the stored return location.
	/// </summary>
	private bool mExitTriggeredByDeepLink;

	/// <summary>
	/// Target chosen by the button that called Exit. It is kept here because
	/// EndPostMatchAfterTPUpdate may only run after one or two server replies.
	/// </summary>
	private SceneFlowManager.ReturnLocation returnLocation;

	/// <summary>
	/// Maps a flow type to its button-layout method. It is built in Start, and any flow type not
	/// listed falls back to SetupSummaryButtonsDefault.
	/// </summary>
	private Dictionary<Type, Action> summaryButtonsFactory;

	/// <summary>
	/// Actions for the two buttons, called by OnClickSmallButton and OnClickBigButton. A null
	/// handler makes the click do nothing.
	/// </summary>
	private Action smallButtonHandler;

	private Action bigButtonHandler;

	/// <summary>
	/// Reveal components keyed by their concrete runtime type. Filled from this object's children
	/// on the first CreateReveal and from each prefab as it loads; because Dictionary.Add throws on
	/// a duplicate key, each reveal type may be registered only once.
	/// </summary>
	private Dictionary<Type, PostMatchReveal> reveals = new Dictionary<Type, PostMatchReveal>();

	public Type flowType { get; private set; }

	public string title { get; private set; }

	public string subtitle { get; private set; }

	public string logoPath { get; private set; }

	public string skylinePath { get; private set; }

	public string skylinePathGeneric { get; private set; }

	/// <summary>
	/// Set by Run before the flow starts. MatchResultReceived and the title and button logic read
	/// it.
	/// </summary>
	public bool isVictory { get; set; }

	public bool hideAndReshowDefeatBanner { get; set; }

	/// <summary>
	/// When true, the initial reveal has no wait-for-result step and Run calls MatchResultReceived
	/// itself.
	/// </summary>
	public bool skipServer { get; set; }

	/// <summary>
	/// Optional war score. MatchResultReceived reports null as 0 to analytics.
	/// </summary>
	public int? matchWarScore { get; set; }

	public int factionFeudPlayerHPDelta { get; set; }

	public Dictionary<string, object> scoreBreakdown { get; set; }

	public WPBattleReward pvpReward { get; set; }

	/// <summary>
	/// Win streak from the PVP reward, or 0 when no reward has been set.
	/// </summary>
	public int VSWinStreak
	{
		get
		{
			return (!(pvpReward != null)) ? 0 : pvpReward.winstreak;
		}
	}

	public int VSMaxWinStreak
	{
		get
		{
			return DataManager<PVPConfigDataManager, DummyData>.Instance.maxWinStreak;
		}
	}

	/// <summary>
	/// Bonus is fameBonus times the streak capped at maxWinStreak. For example, a streak of 7, a
	/// cap of 5 and a fameBonus of 10 give 10 * 5 = 50; it is 0 with no pvpReward.
	/// </summary>
	public int VSWinStreakBonus
	{
		get
		{
			if (pvpReward == null)
			{
				return 0;
			}
			int cappedStreak = Mathf.Min(VSWinStreak, VSMaxWinStreak);
			return DataManager<PVPConfigDataManager, DummyData>.Instance.fameBonus * cappedStreak;
		}
	}

	public bool wrestlerDataUpdateRequired { get; set; }

	/// <summary>
	/// Raised at the end of MatchResultReceived. The WaitForEventCommand built in
	/// CreateInitialReveal subscribes to it to resume the flow.
	/// </summary>
	public event Action onMatchResultReceived;

	/// <summary>
	/// The button factory has to exist before the flow raises showSummaryButtons, which then looks
	/// up flowType in it.
	/// </summary>
	private void Start()
	{
		InitSummaryButtonsFactory();
	}

	/// <summary>
	/// Stops a running flow so its commands do not outlive this component.
	/// </summary>
	private void OnDestroy()
	{
		if (currFlow != null)
		{
			currFlow.Stop();
		}
	}

	/// <summary>
	/// Each flow type must have a constructor that takes this controller. Activator throws if no
	/// such constructor exists, and the `as` cast gives null for a type that is not a
	/// PostMatchFlowCommand.
	/// </summary>
	private PostMatchFlowCommand CreateFlow(Type postMatchFlowType)
	{
		return Activator.CreateInstance(postMatchFlowType, new object[] { this }) as PostMatchFlowCommand;
	}

	/// <summary>
	/// The first call caches reveal components found under this object; while none are found, every
	/// call rescans. A cached type T builds its own command through Create. For an uncached type,
	/// the method returns a step that loads the matching prefab when it runs and then inserts the
	/// real reveal.
	/// </summary>
	public PostMatchRevealCommand CreateReveal<T>() where T : PostMatchReveal
	{
		if (reveals.Count == 0)
		{
			foreach (PostMatchReveal postMatchReveal in GetComponentsInChildren<PostMatchReveal>())
			{
				reveals.Add(postMatchReveal.GetType(), postMatchReveal);
			}
		}
		if (reveals.ContainsKey(typeof(T)))
		{
			return reveals[typeof(T)].Create(this);
		}
		return CreateLoadPrefabCommand(typeof(T));
	}

	/// <summary>
	/// The flag is stored before any reveal is built, so reveals created here can read it. The
	/// command runs mode info, outcome and (unless skipServer) the result wait as one grouped step,
	/// then tears down the fight scene.
	/// </summary>
	public PostMatchRevealCommand CreateInitialReveal(bool pHideAndReShowDefeatBanner = true)
	{
		hideAndReshowDefeatBanner = pHideAndReShowDefeatBanner;
		List<Command> openingSteps = new List<Command>();
		openingSteps.Add(CreateReveal<PostMatchModeInfo>());
		openingSteps.Add(CreateReveal<PostMatchOutcome>());
		// With skipServer, Run calls MatchResultReceived right after starting the flow, so no wait
		// step is added.
		if (!skipServer)
		{
			// The subscribe and unsubscribe delegates let the wait command attach its completion
			// callback to onMatchResultReceived and detach it.
			openingSteps.Add(new WaitForEventCommand(delegate(Action callback)
			{
				onMatchResultReceived += callback;
			}, delegate(Action callback)
			{
				onMatchResultReceived -= callback;
			}));
		}
		PostMatchRevealCommand postMatchRevealCommand = new PostMatchRevealCommand();
		postMatchRevealCommand.Add(new ParallelCommand(openingSteps.ToArray()), false);
		// DestroySS is added after the grouped opening step, so the fight camera and scene are
		// only removed once that group has finished.
		postMatchRevealCommand.Add(new ActionCommand(delegate
		{
			DestroySS();
		}), false);
		return postMatchRevealCommand;
	}

	/// <summary>
	/// Turns off the fight camera, then asks the fight controller to run its own DestroySS.
	/// </summary>
	private void DestroySS()
	{
		Singleton<WrestlerFightCamera>.Instance.FightCam.enabled = false;
		Singleton<WrestlerFightController>.Instance.DestroySS();
	}

	/// <summary>
	/// Null until a PostMatchOutcome reveal has been cached. The cast holds because entries are
	/// keyed by their own GetType().
	/// </summary>
	public UITweenController flashUpTween
	{
		get
		{
			PostMatchReveal reveal;
			return (!reveals.TryGetValue(typeof(PostMatchOutcome), out reveal)) ? null : ((PostMatchOutcome)reveal).flashUpTween;
		}
	}

	public UITweenController flashDownTween
	{
		get
		{
			PostMatchReveal reveal;
			return (!reveals.TryGetValue(typeof(PostMatchOutcome), out reveal)) ? null : ((PostMatchOutcome)reveal).flashDownTween;
		}
	}

	/// <summary>
	/// The prefab is loaded when the returned step runs, not when the flow is built. Items-type
	/// reveals load the items prefab, and the summary destroys the items object before loading its
	/// own prefab.
	/// </summary>
	private PostMatchRevealCommand CreateLoadPrefabCommand(Type revealType)
	{
		PostMatchRevealCommand postMatchRevealCommand = new PostMatchRevealCommand();
		postMatchRevealCommand.Add(new ActionCommand(delegate
		{
			if (revealType == typeof(PostMatchSingleItem) || revealType == typeof(PostMatchMultiReward) || revealType == typeof(PostMatchLootBoxes) || revealType == typeof(PostMatchXP))
			{
				LoadItemsPrefab();
			}
			else if (revealType == typeof(PostMatchSummary))
			{
				DestroyItemsPrefab();
				LoadSummaryPrefab();
			}
			PostMatchReveal reveal;
			// Once the prefab has registered its reveals, the reveal's command goes into the
			// current flow at GetCompleteCount() + 1; with 3 steps complete it goes in at 4. If
			// the type is still unknown, nothing is inserted and this step just ends.
			if (reveals.TryGetValue(revealType, out reveal))
			{
				currFlow.InsertCommand(currFlow.GetCompleteCount() + 1, reveal.Create(this));
			}
		}), false);
		return postMatchRevealCommand;
	}

	/// <summary>
	/// Instantiates only while itemsObj is null, so repeated item reveals reuse one instance. Its
	/// reveal components are registered so later CreateReveal calls find them directly.
	/// </summary>
	private void LoadItemsPrefab()
	{
		if (itemsObj == null)
		{
			itemsObj = itemsRoot.InstantiateAsChild(UIPrefabs.GetPrefab(itemsPrefabName));
			foreach (PostMatchReveal postMatchReveal in itemsObj.GetComponentsInChildren<PostMatchReveal>())
			{
				reveals.Add(postMatchReveal.GetType(), postMatchReveal);
			}
		}
	}

	/// <summary>
	/// Unity destroys the object at the end of the frame, after which itemsObj compares equal to
	/// null.
	/// </summary>
	private void DestroyItemsPrefab()
	{
		UnityEngine.Object.Destroy(itemsObj);
	}

	/// <summary>
	/// Same lazy pattern as LoadItemsPrefab, for the summary prefab.
	/// </summary>
	private void LoadSummaryPrefab()
	{
		if (summaryObj == null)
		{
			summaryObj = summaryRoot.InstantiateAsChild(UIPrefabs.GetPrefab(summaryPrefabName));
			foreach (PostMatchReveal postMatchReveal in summaryObj.GetComponentsInChildren<PostMatchReveal>())
			{
				reveals.Add(postMatchReveal.GetType(), postMatchReveal);
			}
		}
	}

	/// <summary>
	/// Steps run in a fixed order: ad preload, win flag, achievements, PVE unlocks, reward
	/// assembly, tracking, save, back-button hook. The event is raised last, so the flow resumes
	/// only after SaveWP has been called.
	/// </summary>
	public void MatchResultReceived()
	{
		// An interstitial ad is preloaded only when ads are active in the UI manager and the
		// segmentation manager allows that placement.
		if (Singleton<UIManager>.Instance.InterstitialAds_Active && DetachedSingleton<GameSegmentationManager>.Instance.IsAdvertPlacementActive(WPAdsPlacementType.Interstitial))
		{
			LORNETIASingleton<WPAdsManager>.Instance.LoadInterstitial(null);
		}
		WPAnalyticsManager.Instance.SetWinForBattleDataTrack(isVictory);
		int[] userHP = new int[Singleton<WPGame>.Instance.UserPlayers.Length];
		for (int i = 0; i < Singleton<WPGame>.Instance.UserPlayers.Length; i++)
		{
			userHP[i] = (int)Singleton<WPGame>.Instance.UserPlayers[i].HP;
		}
		// The rating-request trigger follows the outcome and is true only on a win.
		Singleton<PlayerInfoScript>.Instance.SaveData.PVEProgressionData.RatingRequestTrigger = isVictory;
		if (isVictory)
		{
			if (Singleton<PlayerInfoScript>.Instance.StateData.IsPVP)
			{
				DataManager<GameAchievementDataDataManager, GameAchievementData>.Instance.SetAchievement(AchievementConditionType.Win_PVP, 1);
			}
			else
			{
				DataManager<GameAchievementDataDataManager, GameAchievementData>.Instance.SetAchievement(AchievementConditionType.Win_PVE, 1);
				DataManager<GameAchievementDataDataManager, GameAchievementData>.Instance.SetAchievement(AchievementConditionType.Daily_Win_PVE, 1);
				QuestData currentActiveQuest = Singleton<PlayerInfoScript>.Instance.StateData.CurrentActiveQuest;
				if (currentActiveQuest != null && currentActiveQuest.IsBoss && !Singleton<PlayerInfoScript>.Instance.StateData.IsFightCard)
				{
					DataManager<GameAchievementDataDataManager, GameAchievementData>.Instance.CheckPVE_FactionMS(currentActiveQuest);
				}
			}
		}
		// PVE wins that are not faction feud process unlocks using the star count. The quest is
		// stored as the last won quest only when it is not a fight card quest.
		if (!Singleton<PlayerInfoScript>.Instance.StateData.IsPVP && isVictory)
		{
			QuestData currentActiveQuest = Singleton<PlayerInfoScript>.Instance.StateData.CurrentActiveQuest;
			if (!Singleton<PlayerInfoScript>.Instance.StateData.IsPVP && !Singleton<PlayerInfoScript>.Instance.StateData.IsFactionFeud)
			{
				int gameDifficulty = Singleton<PlayerInfoScript>.Instance.SaveData.PlayerData.GetGameDifficulty();
				Singleton<PlayerInfoScript>.Instance.SaveData.PVEProgressionData.ProcessUnlocks(gameDifficulty, currentActiveQuest, RewardManager.GetStarCount(isVictory));
				if (!Singleton<PlayerInfoScript>.Instance.StateData.IsFightCard)
				{
					Singleton<PlayerInfoScript>.Instance.SaveData.PVEProgressionData.WonQuestInLastPVEBattle = currentActiveQuest.ID;
				}
			}
			HandleAnalytics(isVictory);
		}
		bool skipTracking = false;
		// This condition reduces to isVictory or IsPVP. A PVP loss still enters; a PVE loss skips
		// reward assembly.
		if ((isVictory && !Singleton<PlayerInfoScript>.Instance.StateData.IsPVP) || Singleton<PlayerInfoScript>.Instance.StateData.IsPVP)
		{
			List<RewardManager.QuestRewards> rewards = new List<RewardManager.QuestRewards>();
			if (isVictory)
			{
				RewardManager.DebugForceReward();
			}
			if (Singleton<PlayerInfoScript>.Instance.StateData.IsPVP)
			{
				// PVP adds the client quest reward, plus the server battle reward when one is
				// present.
				RewardManager.GetClientQuestReward(Singleton<PlayerInfoScript>.Instance.StateData.CurrentActiveQuest, isVictory);
				if (ICMultiplayer.lastPVPBattleReward != null)
				{
					RewardManager.AddPVPBattleReward(ICMultiplayer.lastPVPBattleReward, isVictory);
				}
			}
			// Faction feud replaces the whole mQuestRewards with a new QuestRewards. It holds
			// three entries for one item id that differ only in the second constructor argument
			// (2, 3 and 5); if a constructor throws ArgumentException, the entries already added
			// are kept.
			if (Singleton<PlayerInfoScript>.Instance.StateData.IsFactionFeud)
			{
				RewardManager.QuestRewards questRewards = new RewardManager.QuestRewards();
				List<RewardEntry> healthBoxes = new List<RewardEntry>();
				try
				{
					RewardEntry twoBoxes = new RewardEntry("FF_LootBox_Health", 2, 0, -1, PosterUsageType.None, 0, false);
					RewardEntry threeBoxes = new RewardEntry("FF_LootBox_Health", 3, 0, -1, PosterUsageType.None, 0, false);
					RewardEntry fiveBoxes = new RewardEntry("FF_LootBox_Health", 5, 0, -1, PosterUsageType.None, 0, false);
					healthBoxes.Add(twoBoxes);
					healthBoxes.Add(threeBoxes);
					healthBoxes.Add(fiveBoxes);
				}
				catch (ArgumentException)
				{
				}
				questRewards.ItemLooted = healthBoxes;
				RewardManager.mQuestRewards = questRewards;
			}
			rewards.Add(RewardManager.mQuestRewards);
		}
		// The transaction ID stays empty unless the game is in fight card mode, the state says
		// fight card, and a card exists for the quest's league.
		string fightCardTransId = string.Empty;
		if (Singleton<WPGame>.Instance.fightCardMode && Singleton<PlayerInfoScript>.Instance.StateData.IsFightCard)
		{
			QuestData currentActiveQuest = Singleton<PlayerInfoScript>.Instance.StateData.CurrentActiveQuest;
			if (currentActiveQuest != null)
			{
				FightCard fightCard = Singleton<FightCardManager>.Instance.GetFightCardOfLeagueID(currentActiveQuest.League.ID);
				if (fightCard != null)
				{
					fightCardTransId = fightCard.TransactionID;
				}
			}
		}
		if (!skipTracking)
		{
			// Gems come from Teams[0], and a null war score is sent as 0.
			WPAnalyticsManager.Instance.TrackBattleComplete(isVictory, RewardManager.GetStarCount(isVictory), (int)Singleton<WPGame>.Instance.Teams[0].lootGemCount, RewardManager.GetLootCount(), (!matchWarScore.HasValue) ? 0 : matchWarScore.Value, scoreBreakdown, fightCardTransId);
		}
		Singleton<PlayerInfoScript>.Instance.SaveWP(null);
		// Registers OnClickExit as a back call once the result is in.
		Singleton<BackButtonManager>.Instance.AddBackCall(OnClickExit);
		if (this.onMatchResultReceived != null)
		{
			this.onMatchResultReceived();
		}
	}

	/// <summary>
	/// Bumps the battle counters by mode. On a loss it counts repeated failures of one quest:
	/// failing the same quest ID twice gives 2, and failing a different quest resets to 1. A win
	/// after the tutorial clears that count and reports the completed quest, circuit and tour.
	/// </summary>
	private void HandleAnalytics(bool win)
	{
		WPAnalyticsManager.Instance.UpdateProperty("battles_completed", 1);
		if (!Singleton<PlayerInfoScript>.Instance.StateData.IsPVP)
		{
			WPAnalyticsManager.Instance.UpdateProperty("num_pve_played", 1);
		}
		else
		{
			WPAnalyticsManager.Instance.UpdateProperty("num_pvp_played", 1);
		}
		if (!win)
		{
			if (Singleton<PlayerInfoScript>.Instance.StateData.PreviouslyFailedQuestID == Singleton<PlayerInfoScript>.Instance.StateData.CurrentActiveQuest.ID)
			{
				Singleton<PlayerInfoScript>.Instance.StateData.FailedQuestCount++;
			}
			else
			{
				Singleton<PlayerInfoScript>.Instance.StateData.FailedQuestCount = 1;
			}
			WPAnalyticsManager.Instance.SetUserAttributeForLeanplum("lp.failed_same_quest_count", Singleton<PlayerInfoScript>.Instance.StateData.FailedQuestCount, true);
			Singleton<PlayerInfoScript>.Instance.StateData.PreviouslyFailedQuestID = Singleton<PlayerInfoScript>.Instance.StateData.CurrentActiveQuest.ID;
			WPAnalyticsManager.Instance.UpdateProperty("battles_lost", 1);
		}
		else if (Singleton<TutorialController>.Instance.IsFTUEComplete())
		{
			Singleton<PlayerInfoScript>.Instance.StateData.FailedQuestCount = 0;
			Singleton<PlayerInfoScript>.Instance.StateData.PreviouslyFailedQuestID = string.Empty;
			WPAnalyticsManager.Instance.SetUserAttributeForLeanplum("lp.failed_same_quest_count", Singleton<PlayerInfoScript>.Instance.StateData.FailedQuestCount, false);
			WPAnalyticsManager.Instance.SetUserAttributeForLeanplum("lp.completed_quest", Singleton<PlayerInfoScript>.Instance.StateData.CurrentActiveQuest.ID, false);
			WPPVEProgressionData pVEProgressionData = Singleton<PlayerInfoScript>.Instance.SaveData.PVEProgressionData;
			string unlockedBook = pVEProgressionData.GetUnlockFeature("unlock_book");
			string unlockedLeague = pVEProgressionData.GetUnlockFeature("unlock_league");
			string completedCircuit = string.Empty;
			// The circuit and tour attributes get the league ID and book ID only when an
			// unlock_league or unlock_book feature was reported; otherwise they are sent as empty
			// strings.
			if (!string.IsNullOrEmpty(unlockedLeague))
			{
				completedCircuit = Singleton<PlayerInfoScript>.Instance.StateData.CurrentActiveQuestLeague.ID;
			}
			WPAnalyticsManager.Instance.SetUserAttributeForLeanplum("lp.completed_circuit", completedCircuit, false);
			string completedTour = string.Empty;
			if (!string.IsNullOrEmpty(unlockedBook))
			{
				completedTour = Singleton<PlayerInfoScript>.Instance.StateData.CurrentActiveQuestLeague.BookID;
			}
			WPAnalyticsManager.Instance.SetUserAttributeForLeanplum("lp.completed_tour", completedTour, true);
			WPAnalyticsManager.Instance.UpdateProperty("battles_won", 1);
			if (!Singleton<PlayerInfoScript>.Instance.StateData.IsPVP)
			{
				WPAnalyticsManager.Instance.UpdateProperty("num_pve_won", 1);
			}
			else
			{
				WPAnalyticsManager.Instance.UpdateProperty("num_pvp_won", 1);
			}
		}
	}

	/// <summary>
	/// Polls each frame for a pending deep link. Before Run starts, it shows a stay-or-quit prompt
	/// once; staying does nothing and quitting goes through OnClickExit.
	/// </summary>
	private void Update()
	{
		if (DeepLinkManager.CachedTargetURI != null && !mExitTriggeredByDeepLink && !postMatchRunning)
		{
			string title = LORNETIALocalization.Get("!!GIVE_UP_TITLE");
			string msg = LORNETIALocalization.Get("!!GIVE_UP_PROMPT1");
			if (Singleton<PlayerInfoScript>.Instance.StateData.IsPVP)
			{
				msg = LORNETIALocalization.Get("!!GIVE_UP_PROMPT2");
			}
			Singleton<SimplePopupController>.Instance.ShowPrompt(title, msg, OnClickStayAfterDeeplink, OnClickQuitAfterDeeplink, LORNETIALocalization.Get("!!BUTTON_STAY"), LORNETIALocalization.Get("!!BUTTON_QUIT"), SimplePopupController.PopupPriority.Normal, false, null);
			mExitTriggeredByDeepLink = true;
		}
	}

	private void OnClickStayAfterDeeplink()
	{
	}

	private void OnClickQuitAfterDeeplink()
	{
		OnClickExit();
	}

	/// <summary>
	/// Called when the black fade completes. The download flags are set only while the tutorial is
	/// unfinished but its Fight4 block is complete.
	/// </summary>
	public void LoadFrontEndSceneAfterFade()
	{
		if (Singleton<TutorialController>.HasInstance && !Singleton<TutorialController>.Instance.IsFTUEComplete() && Singleton<TutorialController>.Instance.IsBlockComplete("Fight4"))
		{
			LORNETIASingleton<WPAssetBundleDownloader>.Instance.ShouldTriggerAfterFTUEDownload = true;
			LORNETIASingleton<WPAssetBundleDownloader>.Instance.ShouldTriggerSlideShow = true;
		}
		// A deep-link exit clears any stored return location.
		if (mExitTriggeredByDeepLink)
		{
			LORNETIASingleton<SceneFlowManager>.Instance.SetReturnLocation(SceneFlowManager.ReturnLocation.NotSet);
		}
		// Reveals are flagged as leaving before the flow is stopped and the UI queue is cleared,
		// and only then is the front-end scene loaded.
		if (reveals != null)
		{
			foreach (PostMatchReveal reveal in reveals.Values)
			{
				reveal.isLeavingBattleScene = true;
			}
		}
		if (currFlow != null)
		{
			currFlow.Stop();
		}
		Singleton<UIManager>.Instance.ForceClearQueue();
		LORNETIASingleton<SceneFlowManager>.Instance.LoadFrontEndScene();
	}

	/// <summary>
	/// During the tutorial, exit waits until the given tutorial block is complete and multiplayer
	/// is no longer blocked. It then takes the same path as a successful color refresh, with no
	/// server calls.
	/// </summary>
	private IEnumerator StartFrontendSequenceInFTUE(string _ftue_block_id)
	{
		while (!Singleton<TutorialController>.Instance.IsBlockComplete(_ftue_block_id))
		{
			yield return null;
		}
		while (Singleton<ICMultiplayer>.Instance.IsBlocked())
		{
			yield return null;
		}
		ColorTPUpdated(true, null);
	}

	/// <summary>
	/// Both arguments are ignored, so a failed color refresh still ends the post-match screen.
	/// </summary>
	private void ColorTPUpdated(bool success, Dictionary<string, object> dict)
	{
		EndPostMatchAfterTPUpdate();
	}

	/// <summary>
	/// A nonzero returnLocation comes from a button choice. The faction feud prep, fight card hub
	/// and fight menu targets go straight to the front end without a fade; any other target is
	/// stored and loaded after the black fade.
	/// </summary>
	private void EndPostMatchAfterTPUpdate()
	{
		if (returnLocation != 0)
		{
			if (returnLocation == SceneFlowManager.ReturnLocation.FactionFeudPrep)
			{
				SceneFlowManager.ReturnLocation prepReturnLocation;
				// A missing alliance manager or alliance, or an alliance ID that is empty or a
				// single space, sends the player to the main menu instead.
				if (Singleton<AllianceManager>.Instance == null || Singleton<AllianceManager>.Instance.PlayerAlliance == null || string.IsNullOrEmpty(Singleton<AllianceManager>.Instance.PlayerAlliance.ID) || Singleton<AllianceManager>.Instance.PlayerAlliance.ID == " ")
				{
					prepReturnLocation = SceneFlowManager.ReturnLocation.MainMenu;
				}
				else
				{
					prepReturnLocation = SceneFlowManager.ReturnLocation.FactionFeudPrep;
				}
				LORNETIASingleton<SceneFlowManager>.Instance.SetReturnLocation(SceneFlowManager.ReturnLocation.NotSet);
				GotoFrontEnd.To(prepReturnLocation);
			}
			else if (returnLocation == SceneFlowManager.ReturnLocation.FightCardHub)
			{
				LORNETIASingleton<SceneFlowManager>.Instance.SetReturnLocation(SceneFlowManager.ReturnLocation.NotSet);
				GotoFrontEnd.To(returnLocation);
			}
			else if (returnLocation == SceneFlowManager.ReturnLocation.FightMenu)
			{
				LORNETIASingleton<SceneFlowManager>.Instance.SetReturnLocation(SceneFlowManager.ReturnLocation.NotSet);
				GotoFrontEnd.To(returnLocation);
			}
			else
			{
				LORNETIASingleton<SceneFlowManager>.Instance.SetReturnLocation(returnLocation);
				Singleton<ScreenFadeController>.Instance.ShowBlackFade(LoadFrontEndSceneAfterFade, false);
			}
		}
		else
		{
			// With no explicit target, PVP returns to the PVP screen unless a deep link is
			// pending. Faction feud clears its flag and, without a deep link, jumps straight to
			// the feud or the main menu and skips the fade.
			if (Singleton<PlayerInfoScript>.Instance.StateData.IsPVP && DeepLinkManager.CachedTargetURI == null)
			{
				LORNETIASingleton<SceneFlowManager>.Instance.SetReturnLocation(SceneFlowManager.ReturnLocation.Pvp);
			}
			if (Singleton<PlayerInfoScript>.Instance.StateData.IsFactionFeud)
			{
				Singleton<PlayerInfoScript>.Instance.StateData.IsFactionFeud = false;
				if (DeepLinkManager.CachedTargetURI == null)
				{
					SceneFlowManager.ReturnLocation feudReturnLocation;
					if (Singleton<AllianceManager>.Instance == null || Singleton<AllianceManager>.Instance.PlayerAlliance == null || string.IsNullOrEmpty(Singleton<AllianceManager>.Instance.PlayerAlliance.ID) || Singleton<AllianceManager>.Instance.PlayerAlliance.ID == " ")
					{
						feudReturnLocation = SceneFlowManager.ReturnLocation.MainMenu;
					}
					else
					{
						feudReturnLocation = SceneFlowManager.ReturnLocation.FactionFeud;
					}
					LORNETIASingleton<SceneFlowManager>.Instance.SetReturnLocation(SceneFlowManager.ReturnLocation.NotSet);
					GotoFrontEnd.To(feudReturnLocation);
					return;
				}
			}
			Singleton<ScreenFadeController>.Instance.ShowBlackFade(LoadFrontEndSceneAfterFade, false);
		}
	}

	/// <summary>
	/// On success, fetches all color data and blocks multiplayer until GET_ALL_COLOR_TP arrives.
	/// The block is registered before Execute, so it is in place before any reply. On failure it
	/// ends right away.
	/// </summary>
	private void WrestlerUpdated(bool success, Dictionary<string, object> dict)
	{
		if (success)
		{
			TFServerOp allColorTP = Multiplayer.Multiplayer.GetAllColorTP(Singleton<SessionManager>.Instance.theSession, ColorTPUpdated);
			Singleton<ICMultiplayer>.Instance.BlockTillMessage(ICMPMessageType.GET_ALL_COLOR_TP, null, allColorTP);
			allColorTP.Execute();
		}
		else
		{
			EndPostMatchAfterTPUpdate();
		}
	}

	/// <summary>
	/// True when any looted item or the first-time reward carries a poster. It reads
	/// RewardManager.mQuestRewards, which must be set by this point.
	/// </summary>
	private bool WrestlerDataUpdateRequired()
	{
		for (int i = 0; i < RewardManager.mQuestRewards.ItemLooted.Count; i++)
		{
			if (RewardManager.mQuestRewards.ItemLooted[i].ItemRewarded.Poster != null)
			{
				return true;
			}
		}
		return GetFirstTimeReward() != null && GetFirstTimeReward().ItemRewarded.Poster != null;
	}

	private void Exit(SceneFlowManager.ReturnLocation returnLocation = SceneFlowManager.ReturnLocation.NotSet)
	{
		// After the tutorial, exit clicks are ignored while the flow is still in progress. During
		// the tutorial they are always taken.
		if (currFlow != null && currFlow.inProgress && Singleton<TutorialController>.Instance.IsFTUEComplete())
		{
			return;
		}
		this.returnLocation = returnLocation;
		if (!Singleton<TutorialController>.Instance.IsFTUEComplete())
		{
			string ftueBlockID = string.Empty;
			// Only the three FTUE quests listed below map to a tutorial block. Any other quest
			// leaves ftueBlockID empty.
			string questID = Singleton<PlayerInfoScript>.Instance.StateData.CurrentActiveQuest.ID;
			// A null quest ID leaves the block ID empty as well.
			if (questID != null)
			{
				if (questID == "Q_FTUE_000")
				{
					ftueBlockID = "Fight1";
					if (Singleton<UIManager>.Instance.FTUE_V2)
					{
						ftueBlockID = "Fight1_v2";
					}
				}
				else if (questID == "Q_FTUE_001")
				{
					ftueBlockID = "Fight2";
					if (Singleton<UIManager>.Instance.FTUE_V2)
					{
						ftueBlockID = "Fight2_v2";
					}
				}
				else if (questID == "Q_FTUE_003")
				{
					ftueBlockID = "Fight4";
					if (Singleton<UIManager>.Instance.FTUE_V2)
					{
						ftueBlockID = "Fight4_v2";
					}
				}
			}
			StartCoroutine(StartFrontendSequenceInFTUE(ftueBlockID));
			return;
		}
		// PVE progress is refreshed first. Then wrestler data is fetched only when a poster was
		// won, and that fetch leads on to the color refresh in WrestlerUpdated.
		Singleton<PlayerInfoScript>.Instance.SaveData.PVEProgressionData.RefreshPVEProgress(null);
		if (WrestlerDataUpdateRequired())
		{
			TFServerOp wrestlers = Multiplayer.Multiplayer.GetWrestlers(Singleton<SessionManager>.Instance.theSession, WrestlerUpdated);
			Singleton<ICMultiplayer>.Instance.BlockTillMessage(ICMPMessageType.GET_ALL_WRESTLERS, null, wrestlers);
			wrestlers.Execute();
		}
		else
		{
			EndPostMatchAfterTPUpdate();
		}
	}

	/// <summary>
	/// Counts unclaimed PVP mails tagged with the current tournament ID, leaving out leaderboard
	/// rewards. For example, 3 matching mails with one claimed and one leaderboard reward give 1,
	/// and the badge is shown only when the count is above 0.
	/// </summary>
	public void SetPVPStackCount()
	{
		if (PVPStackObject == null || PVPStackText == null)
		{
			return;
		}
		Mailbox mailBox = Singleton<MailManager>.Instance.GetMailBox("PVP");
		PVPTournamentEntry tournamentEntry = ICMultiplayer.lastActiveTournamentEntry;
		int unclaimedCount = 0;
		if (mailBox != null)
		{
			foreach (MailData item in mailBox.List)
			{
				bool isFromTournament = item.CustomData.ContainsKey("tourney") && (string)item.CustomData["tourney"] == tournamentEntry.TournamentID;
				bool isLeaderboardReward = (string)item.CustomData["notify_id"] == "LeaderboardReward";
				if (isFromTournament && !item.IsClaimed && !isLeaderboardReward)
				{
					unclaimedCount++;
				}
			}
		}
		PVPStackObject.SetActive(unclaimedCount > 0);
		PVPStackText.text = unclaimedCount.ToString();
	}

	/// <summary>
	/// Flags, flow type and title are set before the flow is built, because the flow and reveals
	/// read them. The events are subscribed before Start so button requests raised during Start are
	/// caught.
	/// </summary>
	public void Run(bool isVictory, bool skipServer)
	{
		postMatchRunning = true;
		this.isVictory = isVictory;
		this.skipServer = skipServer;
		flowType = GetType(isVictory);
		SetTitleInfo(flowType);
		currFlow = CreateFlow(flowType);
		currFlow.showSummaryButtons += ShowSummaryButtons;
		currFlow.showSkipAllButton += ShowSkipAllButton;
		currFlow.Start();
		if (skipServer)
		{
			MatchResultReceived();
		}
	}

	/// <summary>
	/// Mode precedence is PVP, then faction feud, then fight card, and The Road otherwise. Each
	/// mode has one victory flow and one defeat flow.
	/// </summary>
	private Type GetType(bool isVictory)
	{
		if (Singleton<PlayerInfoScript>.Instance.StateData.IsPVP)
		{
			return (!isVictory) ? typeof(PostMatchVSDefeatFlow) : typeof(PostMatchVSVictoryFlow);
		}
		if (Singleton<PlayerInfoScript>.Instance.StateData.IsFactionFeud)
		{
			return (!isVictory) ? typeof(PostMatchFactionFeudDefeatFlow) : typeof(PostMatchFactionFeudVictoryFlow);
		}
		if (Singleton<PlayerInfoScript>.Instance.StateData.IsFightCard)
		{
			return (!isVictory) ? typeof(PostMatchFightCardDefeatFlow) : typeof(PostMatchFightCardVictoryFlow);
		}
		return (!isVictory) ? typeof(PostMatchTheRoadDefeatFlow) : typeof(PostMatchTheRoadVictoryFLow);
	}

	/// <summary>
	/// Only The Road and fight card victory flows have a first-time reward. Every other flow gets
	/// null.
	/// </summary>
	public RewardEntry GetFirstTimeReward()
	{
		if (flowType == typeof(PostMatchTheRoadVictoryFLow))
		{
			return GetTheRoadFirstTimeRewardEntry();
		}
		if (flowType == typeof(PostMatchFightCardVictoryFlow))
		{
			return GetFightCardFirstTimeRewardEntry();
		}
		return null;
	}

	private RewardEntry GetTheRoadFirstTimeRewardEntry()
	{
		return RewardManager.mQuestRewards.GuaranteedRewardEntry;
	}

	/// <summary>
	/// Finds the current quest's position in its league and takes the reward-tier item at that
	/// index. The third quest gives index 2, and a quest not found falls back to 0.
	/// </summary>
	private RewardEntry GetFightCardFirstTimeRewardEntry()
	{
		int questIndex = 0;
		QuestData currentActiveQuest = Singleton<PlayerInfoScript>.Instance.StateData.CurrentActiveQuest;
		FightCard fightCard = Singleton<FightCardManager>.Instance.GetFightCardOfLeagueID(currentActiveQuest.League.ID);
		for (int i = 0; i < currentActiveQuest.League.Quests.Count; i++)
		{
			if (currentActiveQuest.League.Quests[i].ID == currentActiveQuest.ID)
			{
				questIndex = i;
				break;
			}
		}
		return fightCard.GetRewardTier().Items[questIndex].reward;
	}

	/// <summary>
	/// Sets defaults first, then fills the fields by mode. PVP and faction feud build the title by
	/// joining opponent names with " / ", then override it with the selected PVP opponent or the
	/// claimed feud member.
	/// </summary>
	private void SetTitleInfo(Type flowType)
	{
		subtitle = string.Empty;
		logoPath = null;
		skylinePath = "UI/Skylines/Skyline_Generic";
		skylinePathGeneric = "UI/Skylines/Skyline_Generic";
		if (Singleton<PlayerInfoScript>.Instance.StateData.IsPVP || Singleton<PlayerInfoScript>.Instance.StateData.IsFactionFeud)
		{
			PlayerState[] opponentPlayers = Singleton<WPGame>.Instance.OpponentPlayers;
			for (int i = 0; i < opponentPlayers.Length; i++)
			{
				title += opponentPlayers[i].Wrestler.Form.Name;
				if (i < opponentPlayers.Length - 1)
				{
					title += " / ";
				}
			}
			if (Singleton<PlayerInfoScript>.Instance.StateData.IsPVP)
			{
				// With no tournament player data, the league is looked up as "Unranked".
				string leagueID = (ICMultiplayer.lastTournamentPlayerData != null) ? ICMultiplayer.lastTournamentPlayerData.leagueID : "Unranked";
				PVPLeaderboardData data = DataManager<PVPLeaderboardDataManager, PVPLeaderboardData>.Instance.GetData(leagueID, true);
				WPOpponentData selectedOpponent = Singleton<PVPHubController>.Instance.SelectedOpponent;
				if (selectedOpponent != null)
				{
					title = selectedOpponent.playerName;
				}
				subtitle = LORNETIALocalization.Get(data.LeagueName);
				logoPath = ICMultiplayer.lastActiveTournamentEntry.LogoArt;
			}
			else if (Singleton<PlayerInfoScript>.Instance.StateData.IsFactionFeud)
			{
				FactionFeudMatchup curOpponentMatchup = Singleton<FactionFeudManager>.Instance.curOpponentMatchup;
				if (curOpponentMatchup != null)
				{
					string memberIDClaimedByMemberID = Singleton<FactionFeudManager>.Instance.curOpponentMatchup.GetMemberIDClaimedByMemberID(Singleton<PlayerInfoScript>.Instance.SaveData.PlayerData.ID);
					if (!string.IsNullOrEmpty(memberIDClaimedByMemberID))
					{
						FactionFeudMember memberByID = Singleton<FactionFeudManager>.Instance.curOpponentMatchup.GetMemberByID(memberIDClaimedByMemberID);
						title = memberByID.name;
						subtitle = Singleton<FactionFeudManager>.Instance.curOpponentMatchup.factionName;
					}
				}
				else
				{
					title = string.Empty;
					subtitle = string.Empty;
				}
				logoPath = Singleton<FactionFeudManager>.Instance.curFactionFeud.battleHubOTAArt;
			}
			return;
		}
		// PVE titles read "LevelNo  -  LevelName" when a level number exists. The subtitle and
		// logo come from the fight card, the league, or a generic logo, in that order.
		QuestData currentActiveQuest = Singleton<PlayerInfoScript>.Instance.StateData.CurrentActiveQuest;
		if (currentActiveQuest.LevelNo != null)
		{
			title = currentActiveQuest.LevelNo + "  -  " + LORNETIALocalization.Get(currentActiveQuest.LevelName);
		}
		else
		{
			title = LORNETIALocalization.Get(currentActiveQuest.LevelName);
		}
		if (Singleton<PlayerInfoScript>.Instance.StateData.IsFightCard)
		{
			FightCard fightCard = Singleton<FightCardManager>.Instance.GetFightCardOfLeagueID(currentActiveQuest.League.ID);
			subtitle = LORNETIALocalization.Get("!!NAV_TITLE_FIGHT_CLUB");
			logoPath = fightCard.Data.BattleHubImageOTA;
		}
		else if (currentActiveQuest.League != null)
		{
			subtitle = currentActiveQuest.League.BookName;
			logoPath = currentActiveQuest.League.LogoArt;
		}
		else
		{
			subtitle = string.Empty;
			logoPath = "UI/EventLogos/FrontEnd_EventLogo_Generic";
		}
	}

	/// <summary>
	/// Victory flows other than VS have no entry here, so they use the single Continue layout.
	/// </summary>
	private void InitSummaryButtonsFactory()
	{
		summaryButtonsFactory = new Dictionary<Type, Action>();
		summaryButtonsFactory.Add(typeof(PostMatchVSVictoryFlow), SetupSummaryButtonsForVS);
		summaryButtonsFactory.Add(typeof(PostMatchVSDefeatFlow), SetupSummaryButtonsForVS);
		summaryButtonsFactory.Add(typeof(PostMatchFactionFeudDefeatFlow), SetupSummaryButtonsForFactionFeudDefeat);
		summaryButtonsFactory.Add(typeof(PostMatchFightCardDefeatFlow), SetupSummaryButtonsForFightCardDefeat);
		summaryButtonsFactory.Add(typeof(PostMatchTheRoadDefeatFlow), SetupSummaryButtonsForTheRoadDefeat);
	}

	/// <summary>
	/// One centered Continue button with the spacer shown. Continue exits with no explicit target.
	/// </summary>
	private void SetupSummaryButtonsDefault()
	{
		smallButton.transform.SetLocalPositionX(0f);
		smallButton.SetActive(false);
		buttonSpacer.SetActive(true);
		bigButtonLabel.text = LORNETIALocalization.Get("!!CONTINUE");
		bigButtonHandler = OnClickExit;
	}

	/// <summary>
	/// The small button shifts left to -188 to sit beside the big one. Battle Again exits toward
	/// PVP pre-match.
	/// </summary>
	private void SetupSummaryButtonsForVS()
	{
		smallButton.transform.SetLocalPositionX(-188f);
		smallButtonLabel.text = LORNETIALocalization.Get("!!PM_SUMMARY_BACK_TO_VS");
		smallButtonHandler = OnClickVSBackToVS;
		bigButtonLabel.text = LORNETIALocalization.Get("!!BUTTON_BATTLE_AGAIN");
		bigButtonHandler = OnClickVSBattleAgain;
	}

	/// <summary>
	/// View Brawl exits with no target, which EndPostMatchAfterTPUpdate routes by the faction feud
	/// flag.
	/// </summary>
	private void SetupSummaryButtonsForFactionFeudDefeat()
	{
		smallButton.transform.SetLocalPositionX(-188f);
		smallButtonLabel.text = LORNETIALocalization.Get("!!PM_SUMMARY_VIEW_BRAWL");
		smallButtonHandler = OnClickFactionFeudViewBrawl;
		FactionFeudMatchup curOpponentMatchup = Singleton<FactionFeudManager>.Instance.curOpponentMatchup;
		FactionFeudMember factionFeudMember = null;
		if (curOpponentMatchup != null)
		{
			factionFeudMember = Singleton<FactionFeudManager>.Instance.curOpponentMatchup.GetClaimedMemberByMemberId(Singleton<PlayerInfoScript>.Instance.SaveData.PlayerData.ID);
		}
		bigButtonLabel.text = LORNETIALocalization.Get("!!CONTINUE");
		bigButtonHandler = OnClickExit;
	}

	/// <summary>
	/// Daily fight cards return to the fight menu and other cards to the card hub. Try Again is
	/// offered only when the card exists and not every wrestler is injured; otherwise the big
	/// button is Continue.
	/// </summary>
	private void SetupSummaryButtonsForFightCardDefeat()
	{
		smallButton.transform.SetLocalPositionX(-188f);
		smallButtonLabel.text = LORNETIALocalization.Get("!!PM_SUMMARY_VIEW_BLITZ");
		smallButtonHandler = OnClickFightCardViewBlitz;
		QuestData currentActiveQuest = Singleton<PlayerInfoScript>.Instance.StateData.CurrentActiveQuest;
		FightCard fightCard = Singleton<FightCardManager>.Instance.GetFightCardOfLeagueID(currentActiveQuest.League.ID);
		if (fightCard != null && fightCard.League != null)
		{
			if (fightCard.League.QuestLine == QuestLineEnum.Daily)
			{
				smallButtonHandler = OnClickDailyFightCardViewBlitz;
			}
			else
			{
				smallButtonHandler = OnClickFightCardViewBlitz;
			}
		}
		if (fightCard == null || fightCard.CheckAllWrestlersInjured())
		{
			bigButtonLabel.text = LORNETIALocalization.Get("!!CONTINUE");
			bigButtonHandler = OnClickExit;
		}
		else
		{
			bigButtonLabel.text = LORNETIALocalization.Get("!!PM_SUMMARY_TRY_AGAIN");
			bigButtonHandler = OnClickFightCardTryAgain;
		}
	}

	private void SetupSummaryButtonsForTheRoadDefeat()
	{
		smallButton.transform.SetLocalPositionX(-188f);
		smallButtonLabel.text = LORNETIALocalization.Get("!!PM_SUMMARY_BACK_TO_MAP");
		smallButtonHandler = OnClickTheRoadBackToMap;
		bigButtonLabel.text = LORNETIALocalization.Get("!!PM_SUMMARY_TRY_AGAIN");
		bigButtonHandler = OnClickTheRoadTryAgain;
	}

	/// <summary>
	/// Unsubscribes itself, so it handles the event once. If the skip bar is up, it hides it and
	/// calls itself again from the tween callback; isButtonsShow is now false, so the second pass
	/// shows the summary layout.
	/// </summary>
	private void ShowSummaryButtons()
	{
		currFlow.showSummaryButtons -= ShowSummaryButtons;
		if (isButtonsShow)
		{
			isButtonsShow = false;
			buttonsHide.PlayWithCallback(delegate
			{
				ShowSummaryButtons();
			}, true);
			return;
		}
		smallButton.SetActive(true);
		bigButton.SetActive(true);
		buttonSpacer.SetActive(false);
		Action setupButtons;
		if (summaryButtonsFactory.TryGetValue(flowType, out setupButtons))
		{
			setupButtons();
		}
		else
		{
			SetupSummaryButtonsDefault();
		}
		buttonsShow.Play();
		isButtonsShow = true;
		// During the tutorial, it starts the tap-to-advance step for whichever first-fight block
		// is still incomplete.
		if (!Singleton<TutorialController>.Instance.IsFTUEComplete())
		{
			if (Singleton<UIManager>.Instance.FTUE_V2)
			{
				if (!Singleton<TutorialController>.Instance.IsBlockComplete("Fight1_v2"))
				{
					Singleton<TutorialController>.Instance.StartTutorialIfPrevStateComplete("Fight1_v2_TapAdvance");
				}
			}
			else if (!Singleton<TutorialController>.Instance.IsBlockComplete("Fight1"))
			{
				Singleton<TutorialController>.Instance.StartTutorialIfPrevStateComplete("Loot1_TapAdvance");
			}
		}
	}

	/// <summary>
	/// Fires once, and shows a single centered Skip button with the big button hidden.
	/// </summary>
	private void ShowSkipAllButton()
	{
		currFlow.showSkipAllButton -= ShowSkipAllButton;
		smallButton.transform.SetLocalPositionX(0f);
		smallButton.SetActive(true);
		smallButtonLabel.text = LORNETIALocalization.Get("!!BUTTON_SKIP");
		smallButtonHandler = OnClickSkip;
		bigButton.SetActive(false);
		buttonSpacer.SetActive(false);
		buttonsShow.Play();
		isButtonsShow = true;
	}

	public void OnClickSmallButton()
	{
		if (smallButtonHandler != null)
		{
			smallButtonHandler();
		}
	}

	public void OnClickBigButton()
	{
		if (bigButtonHandler != null)
		{
			bigButtonHandler();
		}
	}

	/// <summary>
	/// Jumps the flow to the summary and stops the looping XP sound.
	/// </summary>
	private void OnClickSkip()
	{
		if (currFlow != null)
		{
			currFlow.SkipToSummary();
			Singleton<LORNETIASoundPlayer>.Instance.StopLoopSound(XPSound);
		}
	}

	private void OnClickVSBackToVS()
	{
		OnClickExit();
	}

	private void OnClickVSBattleAgain()
	{
		Exit(SceneFlowManager.ReturnLocation.PvpPreMatch);
	}

	private void OnClickFactionFeudViewBrawl()
	{
		Exit(SceneFlowManager.ReturnLocation.NotSet);
	}

	private void OnClickFactionFeudTryAgain()
	{
		Exit(SceneFlowManager.ReturnLocation.FactionFeudPrep);
	}

	private void OnClickFightCardViewBlitz()
	{
		Exit(SceneFlowManager.ReturnLocation.FightCardHub);
	}

	private void OnClickDailyFightCardViewBlitz()
	{
		Exit(SceneFlowManager.ReturnLocation.FightMenu);
	}

	private void OnClickFightCardTryAgain()
	{
		Exit(SceneFlowManager.ReturnLocation.PVEPrep);
	}

	private void OnClickTheRoadBackToMap()
	{
		Exit(SceneFlowManager.ReturnLocation.NotSet);
	}

	private void OnClickTheRoadTryAgain()
	{
		Exit(SceneFlowManager.ReturnLocation.PVEPrep);
	}

	private void OnClickExit()
	{
		Exit(SceneFlowManager.ReturnLocation.NotSet);
	}

	/// <summary>
	/// A screen tap advances within the current reveal and also stops the XP loop sound.
	/// </summary>
	public void OnTapScreen()
	{
		if (currFlow != null)
		{
			currFlow.SkipToNextInCurrentReveal();
			Singleton<LORNETIASoundPlayer>.Instance.StopLoopSound(XPSound);
		}
	}
}
