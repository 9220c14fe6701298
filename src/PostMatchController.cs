/*
 * Drives the post-match screen after a battle: it plays the victory or defeat banner, records
 * quest progress, achievements and analytics, builds reward tiles, counts rewards and destroyed
 * loot gems up on screen, reveals loot containers and finally leaves the battle scene.
 * TriggerVictoryBanner runs first; ShowPostMatchScreen then waits for the battle HUD's banner flag
 * before DoShowPostMatchScreen fills the rewards and starts RewardSequence. PVE and PVP take
 * separate paths: PVE counts reward tiles inside one coroutine, while PVP walks a chain of tweens
 * whose completion callbacks start the next delay coroutine. Coroutines coordinate through shared
 * flags such as StopWhileGuaranteed, mRankUpSequence, mSkipTriggered and mAcceptClick, which
 * Update sets from a mouse click to fast-forward counting. The exit handlers, apart from the fight
 * card branch of OnClickExit, refresh wrestler and color TP data from the server when a poster was
 * rewarded, then load the front end.
 */
using System;
using System.Collections;
using System.Collections.Generic;
using System.Linq;
using System.Text;
using MisaFen;
using Multiplayer;
using UnityEngine;
using UnityEngine.UI;
using TMPro;

/// <summary>
/// A MonoBehaviour whose public hooks (TriggerVictoryBanner, ShowPostMatchScreen, SetFFWarScore and
/// the OnClick handlers) are called from outside; the virtual members let a subclass replace the
/// banner, the screen start and the fame bonus step.
/// </summary>
public class PostMatchController : MonoBehaviour
{
	public bool is_r16_version;

	[Header("Tween Controllers")]
	public UITweenController PostMatchVictoryShowTween;
	public UITweenController PostMatchDefeatedShowTween;
	public UITweenController PostMatchPVEMatchInfoTween;
	public UITweenController PostMatchPVPMatchInfoTween;
	public UITweenController PostMatchVictoryPVEShowLootTween;
	public UITweenController PostMatchShowTween;
	public UITweenController PostMatchHideTween;
	public UITweenController PostMatchPVPShowTween;
	public UITweenController PostMatchPVPHideTween;
	public UITweenController PostMatchShowIconCheckTween;
	public UITweenController PostMatchShowResultsGuaranteedTween;
	public UITweenController PostMatchPVEDefeatPt1Tween;
	public UITweenController PostMatchPVEDefeatPt2Tween;
	public UITweenController PostMatchPVEDefeatPt3Tween;

	[Header("PVEMatchInfo")]
	public LORNETIATextMeshProUGUI BookName;
	public LORNETIATextMeshProUGUI ChapterName;
	public LORNETIATextMeshProUGUI QuestName;
	public LORNETIATextMeshProUGUI DifficultyText;

	[Header("PVPMatchInfo")]
	public LORNETIATextMeshProUGUI BookNamePVP;
	public LORNETIATextMeshProUGUI ChapterNamePVP;
	public LORNETIATextMeshProUGUI QuestNamePVP;
	public LORNETIATextMeshProUGUI DifficultyTextPVP;

	[Header("Prefabs & Anchors")]
	public Transform GuaranteedItemSlotParent;
	public Transform GuaranteedItemSlot;
	public GameObject GuaranteedIconCheck;
	public LORNETIATextMeshProUGUI GuaranteedLabel;
	public GameObject RewardTilePrefab;
	private RewardManager.QuestRewards mQuestRewardsPVPOpponent;

	/// <summary>
	/// Global time factor applied once in Start to the delay fields and to every tween's duration
	/// and delay, and at call time to the literal waits below. With the default 0.5,
	/// StarActivateInterval 0.3 becomes 0.15 s.
	/// </summary>
	public float PlaySpeed = .5f;
	[Header("Rewards")]
	public VerticalLayoutGroup PVERewardTileGrid;
	/// <summary>
	/// Two tile lists, recreated in OnEnable. DoShowPostMatchScreen fills only index 0, which
	/// RewardSequence counts up and AddFameBonusFromGrid searches.
	/// </summary>
	private List<RewardTileScript>[] mRewardTiles = new List<RewardTileScript>[2];
	public UITweenController[] StarsActivateTween;

	[Header("UX Flow")]
	[SerializeField] private Button mButtonAdvance;
	[SerializeField] private LORNETIATextMeshProUGUI mButtonAdvanceText;
	/// <summary>
	/// Set when a reward shown here contains a poster item; the exit handlers then request
	/// wrestlers and color TP from the server before leaving. Cleared at the start of each
	/// DoShowPostMatchScreen.
	/// </summary>
	private bool mWrestlerDataUpdateRequired = false;

	public float StarActivateInterval = .3f;
	public float RewardCountingTime = .5f;
	public float TimeBetweenSegments = 0.3f;

	[Header("Loot Counter")]
	public GameObject[] LootItemSpawnPoints;
	public GameObject ContainerPrefab;
	public Transform LootItemGrid;
	public RewardTileScript LootGemCounter;
	public Image LootGemCounterFill;
	public UITweenController[] TicksTween;

	[Header("PVP Post Match")]
	public UITweenController[] PVPVictoryTweenSeries;
	public UITweenController[] PVPVictorySkipStateTweens;
	public UITweenController[] PVPDefeatTweenSeries;
	public UITweenController[] PVPDefeatSkipStateTweens;
	/// <summary>
	/// Indexes into PVPVictoryTweenSeries in playback order. The Skip members are aliases of
	/// earlier values: SkipBannerTrophies is 0, SkipFame is 1 and SkipFinal is 2.
	/// </summary>
	private enum PVPTweenStateVictory
	{
		Banner,
		Trophies,
		TrophyBonus,
		Fame,
		Level,
		Buttons,
		SkipBannerTrophies = Banner,
		SkipFame = Trophies,
		SkipFinal = TrophyBonus
	}
	/// <summary>
	/// Indexes into PVPDefeatTweenSeries: Banner 0, Trophies 1, Fame 2, Prompt 3;
	/// SkipBannerTrophies aliases 0 and SkipFinal aliases 1.
	/// </summary>
	private enum PVPTweenStateDefeat
	{
		Banner,
		Trophies,
		Fame,
		Prompt,
		SkipBannerTrophies = Banner,
		SkipFinal = Trophies
	}

	/// <summary>
	/// Waits between PVP tween steps, scaled by PlaySpeed in Start. Victory waits Step1 before
	/// Trophies, Step2 before TrophyBonus, Step3 before Fame, Step4 before Level and Step5 before
	/// Buttons; defeat waits Step1 before Trophies, Step2 before Fame and Step3 before the gem
	/// count.
	/// </summary>
	[Header("PVP Tween Step Delays")]
	[SerializeField] private float Step1Delay_VictoryPVP = 0.5f;
	[SerializeField] private float Step2Delay_VictoryPVP = 0.5f;
	[SerializeField] private float Step3Delay_VictoryPVP = 0.5f;
	[SerializeField] private float Step4Delay_VictoryPVP = 0.5f;
	[SerializeField] private float Step5Delay_VictoryPVP = 0.5f;
	[SerializeField] private float Step1Delay_DefeatPVP = 0.5f;
	[SerializeField] private float Step2Delay_DefeatPVP = 0.5f;
	[SerializeField] private float Step3Delay_DefeatPVP = 0.5f;

	public Transform PVPLootGemTileSpawnPoint;
	public RewardTileScript PVPLootGemCounter;
	public Image PVPLootGemCounterFill;
	public GameObject[] PVPFillBarTicks;
	public GameObject[] PVPLootItemSpawnPoints;
	public UITweenController[] PVPTicksTween;
	public UITweenController[] PVPStarsActivateTween;

	public LORNETIATextMeshProUGUI TrophyPointsTotal;
	public LORNETIATextMeshProUGUI TrophyPointsBonus;
	public LORNETIATextMeshProUGUI WinStreakCount;
	public LORNETIATextMeshProUGUI WinStreakBonus;
	public LORNETIATextMeshProUGUI FamePointsTotal;
	public LORNETIATextMeshProUGUI PlayerRank;
	public LORNETIATextMeshProUGUI PlayerRankPoints;
	public LORNETIATextMeshProUGUI RankPointsGained;
	public LORNETIATextMeshProUGUI PlayerLevelPVP;
	public LORNETIATextMeshProUGUI PlayerXPBarPVP;
	public LORNETIATextMeshProUGUI PlayerXPGainedPVP;
	public Image RankProgressFill;

	/// <summary>
	/// Loot container tiles spawned by PopulateLootGemsInGridPostMatch in loot order; the gem
	/// counters unlock tile i when the count passes threshold i, and the reveal flow opens them in
	/// the same order.
	/// </summary>
	public List<GachaContainerTileScript> LootedTileInGrid = new List<GachaContainerTileScript>();

	public AudioClip StarSound;
	public AudioClip YesLoop;

	public LORNETIATextMeshProUGUI VictorySubtitle;
	public LORNETIATextMeshProUGUI DefeatedSubtitle;

	/// <summary>
	/// One flag per milestone tick, so each tick tween plays only once while the gem count keeps
	/// passing its threshold frame after frame.
	/// </summary>
	private bool[] mTicksTweenDone = new bool[3] { false, false, false };

	public GameObject PVPStackObject;
	public LORNETIATextMeshProUGUI PVPStackText;

	/// <summary>
	/// Fresh tile lists on every enable; the lists only hold references, so tiles already
	/// instantiated under PVERewardTileGrid are not removed here.
	/// </summary>
	private void OnEnable()
	{
		for(int i = 0 ; i < mRewardTiles.Length ; i++)
		{
			mRewardTiles[i] = new List<RewardTileScript>();
		}
	}

	/// <summary>
	/// Subtitles show the localization of the key stored in their text, wrapped in parentheses; for
	/// English they are destroyed and nulled instead. Speed scaling runs here, after the inspector
	/// values are in place.
	/// </summary>
	private void Start()
	{
		if (VictorySubtitle != null)
		{
			LanguageCode languageCode = Language.CurrentLanguage();

			if(languageCode.ToString().ToLower() == "en")
			{
				Destroy(VictorySubtitle.gameObject);
				VictorySubtitle = null;
			}
			else
			{
				VictorySubtitle.text = "(" + LORNETIALocalization.Get(VictorySubtitle.text) + ")";
			}
		}

		if (DefeatedSubtitle != null)
		{
			LanguageCode languageCode = Language.CurrentLanguage();

			if(languageCode.ToString().ToLower() == "en")
			{
				Destroy(DefeatedSubtitle.gameObject);
				DefeatedSubtitle = null;
			}
			else
			{
				DefeatedSubtitle.text = "(" + LORNETIALocalization.Get(DefeatedSubtitle.text) + ")";
			}
		}

		AdjustAllDelaySpeeds();
		AdjustAllTweenSpeeds();
	}

	/// <summary>
	/// Scales the delay fields in place by PlaySpeed, so it must run once per instance; a second
	/// call would shorten them again.
	/// </summary>
	private void AdjustAllDelaySpeeds()
	{
		StarActivateInterval *= PlaySpeed;
		RewardCountingTime *= PlaySpeed;
		TimeBetweenSegments *= PlaySpeed;

		Step1Delay_VictoryPVP *= PlaySpeed;
		Step2Delay_VictoryPVP *= PlaySpeed;
		Step3Delay_VictoryPVP = Step4Delay_VictoryPVP * PlaySpeed;
		Step4Delay_VictoryPVP *= PlaySpeed;
		Step5Delay_VictoryPVP *= PlaySpeed;
		Step1Delay_DefeatPVP *= PlaySpeed;
		Step2Delay_DefeatPVP *= PlaySpeed;
		Step3Delay_DefeatPVP *= PlaySpeed;
	}

	/// <summary>
	/// Scales every serialized tween controller, including each entry of the star, tick and PVP
	/// series arrays, by the same factor as the delay fields.
	/// </summary>
	private void AdjustAllTweenSpeeds()
	{
		AdjustTweenSpeeds(PostMatchVictoryShowTween);
		AdjustTweenSpeeds(PostMatchDefeatedShowTween);
		AdjustTweenSpeeds(PostMatchPVEMatchInfoTween);
		AdjustTweenSpeeds(PostMatchPVPMatchInfoTween);
		AdjustTweenSpeeds(PostMatchVictoryPVEShowLootTween);
		AdjustTweenSpeeds(PostMatchShowTween);
		AdjustTweenSpeeds(PostMatchHideTween);
		AdjustTweenSpeeds(PostMatchPVPShowTween);
		AdjustTweenSpeeds(PostMatchPVPHideTween);
		AdjustTweenSpeeds(PostMatchShowIconCheckTween);
		AdjustTweenSpeeds(PostMatchShowResultsGuaranteedTween);
		AdjustTweenSpeeds(PostMatchPVEDefeatPt1Tween);
		AdjustTweenSpeeds(PostMatchPVEDefeatPt2Tween);
		AdjustTweenSpeeds(PostMatchPVEDefeatPt3Tween);

		foreach(UITweenController controller in StarsActivateTween)
		{
			AdjustTweenSpeeds(controller);
		}

		foreach(UITweenController controller in TicksTween)
		{
			AdjustTweenSpeeds(controller);
		}

		foreach(UITweenController controller in PVPVictoryTweenSeries)
		{
			AdjustTweenSpeeds(controller);
		}

		foreach(UITweenController controller in PVPVictorySkipStateTweens)
		{
			AdjustTweenSpeeds(controller);
		}

		foreach(UITweenController controller in PVPDefeatTweenSeries)
		{
			AdjustTweenSpeeds(controller);
		}

		foreach(UITweenController controller in PVPDefeatSkipStateTweens)
		{
			AdjustTweenSpeeds(controller);
		}

		foreach(UITweenController controller in PVPTicksTween)
		{
			AdjustTweenSpeeds(controller);
		}

		foreach(UITweenController controller in PVPStarsActivateTween)
		{
			AdjustTweenSpeeds(controller);
		}
	}

	/// <summary>
	/// Shortens each tween's duration and delay in place; a controller whose Tweens array is null
	/// is left unchanged. With PlaySpeed 0.5 a 0.4 s tween with a 0.2 s delay becomes 0.2 s with
	/// 0.1 s.
	/// </summary>
	private void AdjustTweenSpeeds(UITweenController tweenController)
	{
		if(tweenController.Tweens != null)
		{
			for(int index = 0 ; index < tweenController.Tweens.Length ; index++)
			{
				tweenController.Tweens[index].duration *= PlaySpeed;
				tweenController.Tweens[index].delay *= PlaySpeed;
			}
		}
	}

	 /// <summary>
	 /// Undoes the back-button registration made in DoShowPostMatchScreen; HasInstance is checked
	 /// first so nothing is called when no manager exists.
	 /// </summary>
	 private void OnDestroy()
	{
		if(Singleton<BackButtonManager>.HasInstance)
			Singleton<BackButtonManager>.Instance.RemoveBackCall(OnClickExit);
	}

	/// <summary>
	/// True from DoShowPostMatchScreen onward; Update shows the deep-link give-up prompt only while
	/// this is false, that is, before the post-match screen starts.
	/// </summary>
	private bool postMatchRunning = false;
	public bool PostMatchOpen
	{
		get { return postMatchRunning; }
	}

	/// <summary>
	/// Result read by the PVP tween chain, TriggerLootSequence and the fight card exit; set for PVP
	/// in TriggerVictoryBanner and ShowPostMatchScreen and for every match in
	/// DoShowPostMatchScreen.
	/// </summary>
	private bool isVictory;

	/// <summary>
	/// Invoked once when the banner finishes, then cleared.
	/// </summary>
	private EventDelegate.Callback mCallback;

	/// <summary>
	/// A null callback leaves any earlier stored callback in place. PVE runs the banner, stars and
	/// sounds coroutine; PVP plays only the banner tween of the victory or defeat series.
	/// </summary>
	public virtual void TriggerVictoryBanner(bool win, EventDelegate.Callback callback = null)
	{
		if(callback != null)
			mCallback = callback;
		if (Singleton<WPGame>.Instance.fightCardMode)
			GuaranteedLabel.text = LORNETIALocalization.Get("!!FC_REWARD");
		else
			GuaranteedLabel.text = LORNETIALocalization.Get("!!FIRST_VICTORY");
		if (!Singleton<PlayerInfoScript>.Instance.StateData.IsPVP)
		{
			StartCoroutine(ShowVictoryBanner(win));
		}
		else
		{
			isVictory = win;
			StartCoroutine(ShowVictoryBannerPVP(win));
		}
	}
	/// <summary>
	/// Entry point for the results screen. When interstitial ads are active and the placement is
	/// enabled, an interstitial is loaded now so it is ready later; the screen itself waits in
	/// WaitForVictoryToBeDone.
	/// </summary>
	public virtual void ShowPostMatchScreen(bool win,WPBattleReward reward = null)
	{
		if(Singleton<UIManager>.Instance.InterstitialAds_Active == true)
		{
			if( GameSegmentationManager.Instance.IsAdvertPlacementActive(WPAdsPlacementType.Interstitial) == true)
			{
				WPAdsManager.Instance.LoadInterstitial();
			}
		}
		WPAnalyticsManager.Instance.SetWinForBattleDataTrack(win);
		if (Singleton<PlayerInfoScript>.Instance.StateData.IsPVP)
		{
			isVictory = win;
		}
		StartCoroutine(WaitForVictoryToBeDone(win,reward));
	}
	// Coroutine to show the game over screen after all the stuff for the victory banner / current battle has completed
	IEnumerator WaitForVictoryToBeDone(bool win, WPBattleReward reward = null)
	{
		// Polls once per frame until the battle HUD reports its banner done, so the results never
		// overlap it.
		while (!Singleton<BattleHudController>.Instance.isVictoryBannerDone)
		{
			yield return null;
		}
		DoShowPostMatchScreen(win,reward);
	}
	/// <summary>
	/// Resets per-match flags first: mTriggerLootSequenceStarted must be false or
	/// TriggerLootSequence would skip the reveal. It then records achievements and PVE progress,
	/// builds reward tiles, starts RewardSequence, reports analytics, saves, registers the back
	/// button and starts the gem counter setup.
	/// </summary>
	public void DoShowPostMatchScreen(bool win,WPBattleReward reward = null)
	{
		isVictory = win;
        mWrestlerDataUpdateRequired = false;
        postMatchRunning = true;
        mTriggerLootSequenceStarted = false;
		int[] playerHP = new int[Singleton<WPGame>.Instance.UserPlayers.Length];

		for(int i = 0 ; i < Singleton<WPGame>.Instance.UserPlayers.Length ; i++)
		{
			playerHP[i] = (int)Singleton<WPGame>.Instance.UserPlayers[i].HP;
		}

		// Achievements count wins only. A PVE boss win also checks faction milestones unless the
		// quest is a fight card.
		if(win)
		{
			if (Singleton<PlayerInfoScript>.Instance.StateData.IsPVP)
				DataManager<GameAchievementDataDataManager, GameAchievementData>.Instance.SetAchievement(AchievementConditionType.Win_PVP, 1);
			else
			{
				DataManager<GameAchievementDataDataManager, GameAchievementData>.Instance.SetAchievement(AchievementConditionType.Win_PVE, 1);
				DataManager<GameAchievementDataDataManager, GameAchievementData>.Instance.SetAchievement(AchievementConditionType.Daily_Win_PVE, 1);

				QuestData quest = Singleton<PlayerInfoScript>.Instance.StateData.CurrentActiveQuest;
				if (quest != null && quest.IsBoss)
				{
					if (!Singleton<PlayerInfoScript>.Instance.StateData.IsFightCard)
					{
						DataManager<GameAchievementDataDataManager, GameAchievementData>.Instance.CheckPVE_FactionMS(quest);
					}
				}
			}

		}

		if (!Singleton<PlayerInfoScript>.Instance.StateData.IsPVP)
		{
			if (!win)
			{
				ShowPVEDefeat();
			}
			else
			{
				// A PVE win needs CurrentActiveQuest to be set; its League decides below whether
				// progress is recorded.
				QuestData quest = Singleton<PlayerInfoScript>.Instance.StateData.CurrentActiveQuest;
				LeagueData league = quest.League;

				if (!Singleton<PlayerInfoScript>.Instance.StateData.IsPVP)
				{
					int difficultyIndex = Singleton<PlayerInfoScript>.Instance.SaveData.PlayerData.GetGameDifficulty();
					WPPVEProgressionData pveProgressionData = Singleton<PlayerInfoScript>.Instance.SaveData.PVEProgressionData;

					//register quest completion data
					if (LeagueDataManager.IsLeagueActive(league))
					{
						// A star count below 1 means the quest had no stars yet on this
						// difficulty, so this win is its first clear and it joins the new list
						// tagged "clearfirsttime".
						int curStarCount = -1;
						pveProgressionData.GetQuestStarCount(difficultyIndex, quest, out curStarCount);

						// show the first time unlock popup
						if (curStarCount < 1)
						{
							pveProgressionData.AddQuestToNewList(difficultyIndex, quest, "clearfirsttime", 1);
						}

						// Stores this win's star count. Following quests that are not yet unlocked
						// get a -1 star entry plus a "new" tag; quests already unlocked are left
						// alone so their saved stars are kept.
						pveProgressionData.AddQuestToCompList(difficultyIndex, quest, RewardManager.GetStarCount(win));

						if (Singleton<PlayerInfoScript>.Instance.StateData.NextQuests != null)
						{
							foreach (var nextQuest in Singleton<PlayerInfoScript>.Instance.StateData.NextQuests)
							{
								if (!pveProgressionData.IsQuestUnlocked(difficultyIndex, nextQuest, null))
								{
									pveProgressionData.AddQuestToCompList(difficultyIndex, nextQuest, -1);
									pveProgressionData.AddQuestToNewList(difficultyIndex, nextQuest, "new", 1);
								}
							}
						}
					}

					// Fight card wins are not stored as the last won PVE quest.
					if (!Singleton<PlayerInfoScript>.Instance.StateData.IsFightCard)
					{
						pveProgressionData.WonQuestInLastPVEBattle = quest.ID;
					}
				}
			}

			// Runs for PVE wins and defeats; PVP skips this analytics step.
			HandleLeanplumTracking(win);
		}

		// dataSendFlag becomes true whenever the reward block runs (PVE win or any PVP match);
		// RewardSequence then reports the battle later, so the direct report below fires only for
		// PVE defeats.
		bool dataSendFlag = false;
		if ((win && !Singleton<PlayerInfoScript>.Instance.StateData.IsPVP) || (Singleton<PlayerInfoScript>.Instance.StateData.IsPVP))
		{
			List<RewardManager.QuestRewards> questRewardsList = new List<RewardManager.QuestRewards>();
			// DebugForceReward runs on wins only. For PVP the client quest reward is fetched and
			// the server's battle reward merged in when ICMultiplayer holds one.
			if (win)
				RewardManager.DebugForceReward();
			if (Singleton<PlayerInfoScript>.Instance.StateData.IsPVP)
			{
				RewardManager.GetClientQuestReward(Singleton<PlayerInfoScript>.Instance.StateData.CurrentActiveQuest, win);
				if(ICMultiplayer.lastPVPBattleReward != null)
					RewardManager.AddPVPBattleReward(ICMultiplayer.lastPVPBattleReward, win);
			}

			// Faction feud replaces the quest rewards with three fixed "FF_LootBox_Health" entries
			// (2, 3 and 5). All three are built before any is added, so if a constructor throws
			// ArgumentException the list stays empty.
			if (Singleton<PlayerInfoScript>.Instance.StateData.IsFactionFeud)
			{
				RewardManager.QuestRewards ffQuestRewards = new RewardManager.QuestRewards();

                List<RewardEntry> ffRewards = new List<RewardEntry>();
                try
				{
					RewardEntry rewardHealthHigh = new RewardEntry("FF_LootBox_Health", 2);
					RewardEntry rewardHealthMid = new RewardEntry("FF_LootBox_Health", 3);
					RewardEntry rewardHealthLow = new RewardEntry("FF_LootBox_Health", 5);
					ffRewards.Add(rewardHealthHigh);
					ffRewards.Add(rewardHealthMid);
					ffRewards.Add(rewardHealthLow);
				}
				catch (ArgumentException)
				{
				}
				ffQuestRewards.ItemLooted = ffRewards;

				RewardManager.mQuestRewards = ffQuestRewards;
			}

			// The list holds this single entry, so the loop below runs once with i 0: tiles go
			// into mRewardTiles[0] and RewardSequence starts with isPlayer true and
			// _track_data_send true.
			questRewardsList.Add(RewardManager.mQuestRewards);

			for (int i = 0 ; i < questRewardsList.Count ; i++)
			{
				if (!Singleton<PlayerInfoScript>.Instance.StateData.IsPVP)
				{
					// PVE only: an XP tile is added first when XP is positive, built from a
					// "PlayerRankXP:<amount>" reward string, so it counts up before the currency
					// tiles. Tiles start inactive and RewardSequence activates them one at a time.
					if (RewardManager.mQuestRewards.XP > 0)
					{
						var rewardObj = PVERewardTileGrid.transform.InstantiateAsChild(RewardTilePrefab);
						var rewardControl = rewardObj.GetComponent<RewardTileScript>();
						mRewardTiles[i].Add(rewardControl);
						rewardControl.TileMode = RewardTileMode.Currency;
						try
						{
							string rewardString = string.Format("PlayerRankXP:{0}", RewardManager.mQuestRewards.XP);
							RewardEntry rewardEntry = new RewardEntry(rewardString);
							rewardControl.Populate(rewardEntry);
						}
						catch (ArgumentException)
						{
						}
						rewardObj.gameObject.SetActive(false);
					}

					for (int index = 0 ; index < questRewardsList[i].CurrencyLooted.Count ; index++)
					{
						var rewardObj = PVERewardTileGrid.transform.InstantiateAsChild(RewardTilePrefab);
						var rewardControl = rewardObj.GetComponent<RewardTileScript>();
						mRewardTiles[i].Add(rewardControl);

						// Handle special cases
						if(questRewardsList[i].CurrencyLooted[index].ItemRewarded.Currency.ID == "PVPRankPoint")
						{
							rewardControl.TileMode = RewardTileMode.PostMatchRankPoint;
						}
						else if(questRewardsList[i].CurrencyLooted[index].ItemRewarded.Currency.ID == "PVPFamePoint")
						{
							rewardControl.TileMode = RewardTileMode.PostMatchFamePoint;
						}
						else
						{
							rewardControl.TileMode = RewardTileMode.Currency;
						}

						rewardControl.Populate(questRewardsList[i].CurrencyLooted[index]);
						rewardObj.gameObject.SetActive(false);
					}
				}

                bool tmp_last_reward = (i == questRewardsList.Count - 1);

				if(i == 0)
				{
					StartCoroutine(RewardSequence(mRewardTiles[i],true, win, tmp_last_reward));
				}
				else
				{
					StartCoroutine(RewardSequence(mRewardTiles[i],false, !win, tmp_last_reward));
				}
				dataSendFlag = true;
			}
		}

		// The fight card transaction ID reaches analytics only in fight card mode with a fight
		// card quest whose card is found; otherwise it stays empty.
		String fightCardTransactionID = string.Empty;
		if (Singleton<WPGame>.Instance.fightCardMode && Singleton<PlayerInfoScript>.Instance.StateData.IsFightCard)
		{
			QuestData quest = Singleton<PlayerInfoScript>.Instance.StateData.CurrentActiveQuest;
			if (quest != null)
			{
				FightCard fightCard = Singleton<FightCardManager>.Instance.GetFightCardOfLeagueID(quest.League.ID);
				if (fightCard != null)
				{
					fightCardTransactionID = fightCard.TransactionID;
				}
			}
		}

		if (!dataSendFlag)
		{
			WPAnalyticsManager.Instance.TrackBattleComplete(win, RewardManager.GetStarCount(win),
															(int)Singleton<WPGame>.Instance.Teams[0].lootGemCount,
															RewardManager.GetLootCount(),
			                                                matchWarScore, scoreBreakdown, fightCardTransactionID);
		}

		// Saving happens before the reward animations, so the saved state already includes this
		// match.
		Singleton<PlayerInfoScript>.Instance.SaveWP();

		// The back button exits through OnClickExit; OnDestroy removes this registration.
		Singleton<BackButtonManager>.Instance.AddBackCall(OnClickExit);

		//*Populate other elements
		if(!Singleton<PlayerInfoScript>.Instance.StateData.IsPVP)
		{
			StartCoroutine(PopulateLootGemCounter());
		}
		else
		{
			StartCoroutine(PopulateLootGemCounterPVP());
		}
	}

	/// <summary>
	/// Maintains the failed-same-quest counter: a defeat on the quest that failed last time adds
	/// one, any other defeat restarts at 1, so failing quest A twice gives 2 and then failing B
	/// gives 1. A win after the tutorial resets it to 0 and reports the completed quest, plus the
	/// circuit and tour IDs when an unlock feature was recorded; a win before the tutorial
	/// completes changes nothing.
	/// </summary>
	void HandleLeanplumTracking(bool win)
	{
		if(!win)
		{
			// Fail count
			if(Singleton<PlayerInfoScript>.Instance.StateData.PreviouslyFailedQuestID == Singleton<PlayerInfoScript>.Instance.StateData.CurrentActiveQuest.ID)
			{
				Singleton<PlayerInfoScript>.Instance.StateData.FailedQuestCount++;
			}
			else
			{
				Singleton<PlayerInfoScript>.Instance.StateData.FailedQuestCount = 1;
			}

			WPAnalyticsManager.Instance.SetUserAttributeForLeanplum("lp.failed_same_quest_count",
				Singleton<PlayerInfoScript>.Instance.StateData.FailedQuestCount, true);

			Singleton<PlayerInfoScript>.Instance.StateData.PreviouslyFailedQuestID = Singleton<PlayerInfoScript>.Instance.StateData.CurrentActiveQuest.ID;
		}
		else if(Singleton<TutorialController>.Instance.IsFTUEComplete())
		{
			// Fail count reset
			Singleton<PlayerInfoScript>.Instance.StateData.FailedQuestCount = 0;
			Singleton<PlayerInfoScript>.Instance.StateData.PreviouslyFailedQuestID = string.Empty;

			WPAnalyticsManager.Instance.SetUserAttributeForLeanplum("lp.failed_same_quest_count",
				Singleton<PlayerInfoScript>.Instance.StateData.FailedQuestCount);

			// Completed Quest // Completed Tournament // Completed Circuit
			WPAnalyticsManager.Instance.SetUserAttributeForLeanplum("lp.completed_quest", Singleton<PlayerInfoScript>.Instance.StateData.CurrentActiveQuest.ID);

			// A non-empty unlock feature string selects the league or book ID for the completed
			// circuit and tour attributes; otherwise an empty ID is sent.
			WPPVEProgressionData pveProgressionData = Singleton<PlayerInfoScript>.Instance.SaveData.PVEProgressionData;

			string unlockBook = pveProgressionData.GetUnlockFeature("unlock_book");
			string unlockCircuit = pveProgressionData.GetUnlockFeature("unlock_league");

			string circuitComplete = string.Empty;

			if(!string.IsNullOrEmpty(unlockCircuit))
			{
				circuitComplete = Singleton<PlayerInfoScript>.Instance.StateData.CurrentActiveQuestLeague.ID;
			}

			WPAnalyticsManager.Instance.SetUserAttributeForLeanplum("lp.completed_circuit", circuitComplete);

			string tournamentComplete = string.Empty;

			if(!string.IsNullOrEmpty(unlockBook))
			{
				tournamentComplete = Singleton<PlayerInfoScript>.Instance.StateData.CurrentActiveQuestLeague.BookID;
			}

			WPAnalyticsManager.Instance.SetUserAttributeForLeanplum("lp.completed_tour", tournamentComplete,true);
		}
	}

	/// <summary>
	/// PVE banner: plays the victory or defeat title tween, waits for it to end, lights one star
	/// per earned star with a sound and a StarActivateInterval pause, and finally fires the stored
	/// callback once.
	/// </summary>
	IEnumerator ShowVictoryBanner(bool win)
	{
		// audio
		MisaFen.Singleton<LORNETIAMusicController>.Instance.PlayVictoryMusic(win);

		// Play title animation
		UITweenController showTween = win ? PostMatchVictoryShowTween : PostMatchDefeatedShowTween;
		showTween.Play();

		while(showTween.AnyTweenPlaying())
			yield return null;

		// Play Star animation
		int starCount = RewardManager.GetStarCount(win);
		for (int i = 0; i < StarsActivateTween.Length; i++)
		{
			if (starCount > i)
			{
				StarsActivateTween[i].Play();
				LORNETIASoundPlayer.Instance.PlayOneShot(StarSound);
				yield return new WaitForSeconds(StarActivateInterval);
			}
			if (starCount > 1)
			{
				Singleton<LORNETIASoundPlayer>.Instance.PlayLoopSound(YesLoop);
			}
			if (starCount > 2)
			{
				Singleton<LORNETIASoundPlayer>.Instance.StopLoopSound(YesLoop);
			}
		}

		if(mCallback != null)
		{
			mCallback();
			mCallback = null;
		}
	}

	/// <summary>
	/// The callback fires from the banner tween's completion, not when this coroutine ends, which
	/// happens after one frame.
	/// </summary>
	IEnumerator ShowVictoryBannerPVP(bool win)
	{
		// audio
		MisaFen.Singleton<LORNETIAMusicController>.Instance.PlayVictoryMusic(win);

        UITweenController showTween = win ? PVPVictoryTweenSeries[(int)PVPTweenStateVictory.Banner] : PVPDefeatTweenSeries[(int)PVPTweenStateDefeat.Banner];

        showTween.PlayWithCallback(() => {
				if (mCallback != null)
				{
					mCallback();
					mCallback = null;
				}
			});
		yield return null;
	}

	void ActivateStarsPVP()
	{
		StartCoroutine(ShowStarsPVP());
	}

	/// <summary>
	/// Same star lighting as the PVE banner, but on the PVP star tweens and using isVictory;
	/// started from PVPVictoryTweenStep2 so it runs alongside the TrophyBonus delay.
	/// </summary>
	IEnumerator ShowStarsPVP()
	{
		// Play Star animation
		int starCount = RewardManager.GetStarCount(isVictory);
		for(int i = 0 ; i < PVPStarsActivateTween.Length ; i++)
		{
			if(starCount > i)
			{
				PVPStarsActivateTween[i].Play();
				LORNETIASoundPlayer.Instance.PlayOneShot(StarSound);
				yield return new WaitForSeconds(StarActivateInterval);
			}
		}
	}

	void PopulatePVEMatchInfo()
	{
		string book = Singleton<PlayerInfoScript>.Instance.StateData.CurrentActiveQuestLeague.BookName;
		string chapter = Singleton<PlayerInfoScript>.Instance.StateData.CurrentActiveQuestLeague.Name;
		string quest = Singleton<PlayerInfoScript>.Instance.StateData.CurrentActiveQuest.LevelName;

		BookName.text = BookNamePVP.text = LORNETIALocalization.Get(book);
		ChapterName.text = ChapterNamePVP.text = LORNETIALocalization.Get(chapter);
		QuestName.text = QuestNamePVP.text = Singleton<PlayerInfoScript>.Instance.StateData.CurrentActiveQuest.LevelNo + ":" + LORNETIALocalization.Get(quest);

		if(DifficultyText)
		{
			string difficultyName = "Normal";
			switch (Singleton<PlayerInfoScript>.Instance.SaveData.PlayerData.SelectedDifficulty)
			{
				case 0: difficultyName = LORNETIALocalization.Get("!!MODE_NORMAL"); break;
				case 1: difficultyName = LORNETIALocalization.Get("!!MODE_HARD"); break;
				case 2: difficultyName = LORNETIALocalization.Get("!!MODE_HELL"); break;
			}

			DifficultyText.text = DifficultyTextPVP.text = "Difficulty : " + difficultyName;
		}
	}

	public float GachaRevealTweenInterval = 0.5f;

	/// <summary>
	/// Main post-match coroutine. After showing the panel it waits for the guaranteed-drop step,
	/// then on PVE reveals loot (wins only) and counts each reward tile up, while on PVP it hands
	/// over to the tween chain. It ends by reporting the battle and unlocking input.
	/// </summary>
	IEnumerator RewardSequence(List <RewardTileScript>rewardTiles ,bool isPlayer, bool win, bool _track_data_send)
	{

		yield return new WaitForSeconds(TimeBetweenSegments);

		if(!Singleton<PlayerInfoScript>.Instance.StateData.IsPVP)
			PostMatchShowTween.Play();
		else
			PostMatchPVPShowTween.Play();

		// PVP labels are filled before the wait so they are ready when the panel tweens in.
		if(Singleton<PlayerInfoScript>.Instance.StateData.IsPVP)
		{
			PopulatePVPLeagueInfo(win);
		}

		yield return new WaitForSeconds(.5f * PlaySpeed);

		// StopWhileGuaranteed is raised before starting the drop coroutine, which lowers it once
		// the guaranteed item is shown or found missing; defeats skip it, so the loop below passes
		// at once.
		if (win)
		{
			StopWhileGuaranteed = true;
			StartCoroutine(GuarangeedDropSequence());
		}

		while (StopWhileGuaranteed)
		{
			yield return null;
		}

		if(!Singleton<PlayerInfoScript>.Instance.StateData.IsPVP)
		{
			if(win)
			{
				// The loot panel tween must finish before containers are spawned.
				// LootRevealSequence is awaited, but the reveal it triggers is started without
				// waiting, so containers open while the tiles below count.
				PostMatchVictoryPVEShowLootTween.Play();

				while(PostMatchVictoryPVEShowLootTween.AnyTweenPlaying())
					yield return null;

				yield return new WaitForSeconds(1.0f * PlaySpeed);

				PopulateLootGemsInGridPostMatch();
                yield return StartCoroutine("LootRevealSequence");
			}

			yield return new WaitForSeconds(TimeBetweenSegments);

			// The saved RankXP already contains this match's XP, so subtracting the XP tiles'
			// amounts rewinds to the pre-match value: RankXP 1050 with a 100 XP tile starts the
			// bar at 950, and trackedXp climbs back to 1050 as the tile counts.
			int xpAdded = rewardTiles.Sum(t => t.Reward.ItemRewarded.IsCurrencyCategory(CurrencyCategoryEnum.PlayerRankXP) ? t.Reward.Amount : 0);
			int trackedXp = Singleton<PlayerInfoScript>.Instance.SaveData.PlayerData.RankXP - xpAdded;
			XPLevelData trackedPlayerLevelData = Singleton<PlayerInfoScript>.Instance.SaveData.PlayerData.RankXpLevelDataAt(trackedXp);

			foreach(RewardTileScript tile in rewardTiles)
			{
				// Clicks are accepted again for every tile; Update turns one click into
				// mSkipTriggered.
				mAcceptClick = true;
				bool xp_reward = tile.Reward.ItemRewarded.IsCurrencyCategory(CurrencyCategoryEnum.PlayerRankXP);

				if (xp_reward)
					tile.mLevelData = trackedPlayerLevelData;

				int pre_addedIntPlayer = 0;

				tile.gameObject.SetActive(true);

				if (tile.TileMode == RewardTileMode.PostMatchRankPoint)
				{
					tile.ShowRankTween.Play();
				}
				else if (tile.TileMode == RewardTileMode.PostMatchFamePoint)
				{
					tile.ShowFameTween.Play();
				}
				else
					tile.ShowCurrencyTween.Play();

				yield return new WaitForSeconds(.2f * PlaySpeed);

				float addedPlayer = 0.0f;
				int addedIntPlayer = 0;

				// The per-frame step assumes 60 frames per second: a 120 reward with
				// RewardCountingTime 0.25 gives 120 / 0.25 / 60 = 8 per frame, about 15 frames.
				float mAddPerFramePlayer = isPlayer ? tile.Reward.Amount / RewardCountingTime / 60.0f : 0.0f;

				if (isPlayer)
					Singleton<MisaFen.LORNETIASoundPlayer>.Instance.PlayExpBarSound(true);

				while (addedIntPlayer < tile.Reward.Amount)
				{
					// A skip adds the XP still needed for the next level in the tracked level
					// data, capped at the tile amount, so a large XP reward stops at each level-up
					// and still shows its notice; another click advances further.
					if(mSkipTriggered)
					{
						int mRewardRemaining = trackedPlayerLevelData.mRemainingXPToLevelUp;
						mRewardRemaining = Mathf.Min(mRewardRemaining, tile.Reward.Amount);

						mSkipTriggered = false;
						addedPlayer += mRewardRemaining;	// adding remaining reward amount so (current amount + added amount) will be updated with level up
					}
					else
					{
						addedPlayer += mAddPerFramePlayer;
					}

					// Ceiling makes the first frame show at least 1, and the clamp hides any
					// overshoot from the last step or a skip.
					addedIntPlayer = Mathf.CeilToInt(addedPlayer);
					if (addedIntPlayer > tile.Reward.Amount)
						addedIntPlayer = tile.Reward.Amount;

					// Always Win for Fame points.
					bool keepRewardSign = win;
					if (tile.TileMode == RewardTileMode.PostMatchFamePoint)
						keepRewardSign = true;

					// On a defeat the other tiles count downward from their start value: a start
					// of 500 with 20 added shows 480.
					tile.RewardAdded = keepRewardSign ? addedIntPlayer : -addedIntPlayer;
					tile.CurrentRewardAmount = tile.CurrentRewardAmountStartVal + tile.RewardAdded;

					if (xp_reward)
					{
					// Only the increment since the last frame is added, so trackedXp rises by
					// exactly the tile amount in total; CheckForLevelUp compares the levels before
					// and after that step.
					int inc = addedIntPlayer - pre_addedIntPlayer;
					pre_addedIntPlayer = addedIntPlayer;
					trackedXp += inc;

					XPLevelData updatedPlayerLevelData = Singleton<PlayerInfoScript>.Instance.SaveData.PlayerData.RankXpLevelDataAt(trackedXp);
					Singleton<PlayerInfoScript>.Instance.SaveData.PlayerData.CheckForLevelUp(trackedPlayerLevelData.mCurrentLevel, updatedPlayerLevelData.mCurrentLevel);
					trackedPlayerLevelData = updatedPlayerLevelData;

					tile.mLevelData = trackedPlayerLevelData;

					// Each level crossed can queue a rank-up notice. PlayerRankUpSequence sets
					// mRankUpSequence before its first yield, so the wait loop sees it at once and
					// holds the count until the notice closes, then looks for another notice when
					// several levels were gained.
					GameNoticeNode node = GameNoticeManager.ShowNoticeIfSameType(typeof(RankupRewardNoticeNode));

					while (node != null)
					{
						Singleton<LORNETIASoundPlayer>.Instance.PlayExpBarSound(false);
						if (node != null)
						{
							StartCoroutine(PlayerRankUpSequence(node));
							while (mRankUpSequence)
							{
								yield return new WaitForSeconds(.1f * PlaySpeed);
							}
						}
						node = GameNoticeManager.ShowNoticeIfSameType(typeof(RankupRewardNoticeNode));
						Singleton<LORNETIASoundPlayer>.Instance.PlayExpBarSound(true);
						mAcceptClick = true;
					}
				}

					yield return null;
				}

				Singleton<LORNETIASoundPlayer>.Instance.PlayExpBarSound(false);

				yield return new WaitForSeconds(.2f * PlaySpeed);

			}
			// For PVE the advance button appears after the last tile, and toasts are released.
			ShowPostMatchAfterReward();
			// Allow toast messages
			UnblockToastMessages();
		}
		else
		{
			// PVP continues in the tween chain, which runs its own gem count, loot reveal and
			// buttons.
			ShowPVPTweenSeries(win);
		}

		// Track battle complete -Closest point at which post match values are in variable
		String fightCardTransactionID = string.Empty;
		if (Singleton<WPGame>.Instance.fightCardMode && Singleton<PlayerInfoScript>.Instance.StateData.IsFightCard)
		{
			QuestData quest = Singleton<PlayerInfoScript>.Instance.StateData.CurrentActiveQuest;
			if (quest != null)
			{
				FightCard fightCard = Singleton<FightCardManager>.Instance.GetFightCardOfLeagueID(quest.League.ID);
				if (fightCard != null)
				{
					fightCardTransactionID = fightCard.TransactionID;
				}
			}
		}
		// Only the sequence flagged as the last one reports the battle complete; otherwise the
		// after-reward UI is shown here.
		if (_track_data_send)
		{
			WPAnalyticsManager.Instance.TrackBattleComplete(win, RewardManager.GetStarCount(win),
															(int)Singleton<WPGame>.Instance.Teams[0].lootGemCount,
															RewardManager.GetLootCount(),
															    matchWarScore, scoreBreakdown, fightCardTransactionID);
			if (!win && !Singleton<PlayerInfoScript>.Instance.StateData.IsPVP)
				ShowPostMatchAfterReward();
		}
		else
		{
			ShowPostMatchAfterReward();
		}



		InputLock.Unlock();
	}

	/// <summary>
	/// Shows the guaranteed item slot when PopulateGuaranteedPanel produced a tile; with no tile it
	/// lowers StopWhileGuaranteed at once so RewardSequence is not held.
	/// </summary>
	IEnumerator GuarangeedDropSequence()
	{
		PopulateGuaranteedPanel();
		if (mGuaranteedTile == null)
		{
			StopWhileGuaranteed = false;
			yield break;
		}
		GuaranteedItemSlotParent.gameObject.SetActive(true);
		yield return new WaitForSeconds(0.5f * PlaySpeed);
		yield return StartCoroutine(ResumeAfterGuaranteed());
		yield return null;
	}

	/// <summary>
	/// Raised by RewardSequence on wins; RewardSequence waits each frame until
	/// ResumeAfterGuaranteed or the no-tile path lowers it.
	/// </summary>
	bool StopWhileGuaranteed = false;
	/// <summary>
	/// Also reachable from OnClickAdvanceOnGuaranteed. A first-time guaranteed reward plays the
	/// check-icon tween before RewardSequence is released.
	/// </summary>
	IEnumerator ResumeAfterGuaranteed()
	{
		yield return new WaitForSeconds(0.2f * PlaySpeed);

		if (mIsFirstTime)
		{
			PostMatchShowIconCheckTween.Play();
			yield return new WaitForSeconds(0.3f * PlaySpeed);
		}
		StopWhileGuaranteed = false;
	}

	int mOpenedLootCount = 0;
	/// <summary>
	/// Makes TriggerLootSequence act once per match; reset in DoShowPostMatchScreen.
	/// </summary>
	bool mTriggerLootSequenceStarted = false;
	/// <summary>
	/// False while RevealMultipleGachaFlow opens containers, true once the loop has finished.
	/// </summary>
	public bool IsLastItem = false;

	/// <summary>
	/// Spawns a locked container per non-null looted item at the spawn point with the same index,
	/// so a null entry leaves its slot empty while later items keep their slots; the spawn point
	/// array must be at least as long as the loot list. Containers move to the grid's layer and
	/// join LootedTileInGrid in loot order.
	/// </summary>
	void PopulateLootGemsInGridPostMatch()
	{
		for (int index = 0; index < RewardManager.mQuestRewards.ItemLooted.Count; index++)
		{
			if(RewardManager.mQuestRewards.ItemLooted[index] == null)
				continue;

			var container = !Singleton<PlayerInfoScript>.Instance.StateData.IsPVP ?
				LootItemSpawnPoints[index].InstantiateAsChild(ContainerPrefab) :
				PVPLootItemSpawnPoints[index].InstantiateAsChild(ContainerPrefab);

			var tile = container.GetComponent<GachaContainerTileScript>();
			tile.TileMode = GachaContainerTileMode.PostMatch;
			container.ChangeLayer(LootItemGrid.gameObject.layer);

			tile.Populate(RewardManager.mQuestRewards.ItemLooted[index], PosterTileMode.DisplayOnly);
			tile.LockLoot();
			LootedTileInGrid.Add(tile);

			if (!mWrestlerDataUpdateRequired && RewardManager.mQuestRewards.ItemLooted[index].ItemRewarded.Poster != null)
			{
				mWrestlerDataUpdateRequired = true;
			}
		}
	}

	/// <summary>
	/// Fills the PVP result labels from the last server battle reward and tournament data; positive
	/// deltas get a "+" only on wins. The streak bonus uses the streak capped at the configured
	/// maximum: streak 7, max 5 and fame bonus 10 give 50, shown as "+50" on a win and "0" on a
	/// defeat, and the streak label reads the MAX text.
	/// </summary>
	void PopulatePVPLeagueInfo(bool win)
	{
		TrophyPointsTotal.text = !win ? ICMultiplayer.lastPVPBattleReward.rankpointdelta.ToString() : "+" + ICMultiplayer.lastPVPBattleReward.rankpointdelta.ToString();
		TrophyPointsBonus.text = MiscParams.PVPFameBonusWinStreak.ToString();

		int winStreak = ICMultiplayer.lastPVPBattleReward.winstreak;
		int maxWinStreak = DataManager<PVPConfigDataManager, DummyData>.Instance.maxWinStreak;
		int effectiveWinStreak = winStreak > maxWinStreak ? maxWinStreak : winStreak;
		int winStreakBonus = DataManager<PVPConfigDataManager, DummyData>.Instance.fameBonus * effectiveWinStreak;

		WinStreakCount.text = winStreak >= maxWinStreak ?
			(LORNETIALocalization.Get("!!PVP_WIN_STREAK_ALT") + ": " + LORNETIALocalization.Get("!!MAX")) //Changing text to word max
			: (LORNETIALocalization.Get("!!PVP_WIN_STREAK_ALT") + ": " + winStreak);

		WinStreakBonus.text = win ?  ((winStreakBonus > 0 ? "+" : "") + winStreakBonus) : "0";

		FamePointsTotal.text = win ? "+"+ICMultiplayer.lastPVPBattleReward.famepointdelta.ToString() : ICMultiplayer.lastPVPBattleReward.famepointdelta.ToString();

		PlayerRank.text = ICMultiplayer.lastTournamentPlayerData.currentRank.ToString();
		PlayerRankPoints.text = ICMultiplayer.lastPVPBattleReward.rankpoint.ToString();
		RankPointsGained.text = "+"+ICMultiplayer.lastPVPBattleReward.xp.ToString();

		// The battle XP is applied to the save before the level UI is drawn, so the bar shows the
		// post-match level.
		Singleton<PlayerInfoScript>.Instance.SaveData.PlayerData.CheckForLevelUpFromXp(ICMultiplayer.lastPVPBattleReward.xp);
		XPLevelData data = Singleton<PlayerInfoScript>.Instance.SaveData.PlayerData.RankXpLevelData;
		data.PopulateUI(false,PlayerLevelPVP,PlayerXPBarPVP,null,RankProgressFill);

		// Debug Info

		StringBuilder sb = new StringBuilder();
		sb.Append("SCS: PVP Results Data");
		sb.Append("\n").Append("Current Rank: ").Append(ICMultiplayer.lastTournamentPlayerData.currentRank);
		sb.Append("\n").Append("Fame: ").Append(ICMultiplayer.lastTournamentPlayerData.fame);
		sb.Append("\n").Append("Fame Last Milestone: ").Append(ICMultiplayer.lastTournamentPlayerData.fameLastMilestone);
		sb.Append("\n").Append("League ID: ").Append(ICMultiplayer.lastTournamentPlayerData.leagueID);
		sb.Append("\n").Append("Rank Point: ").Append(ICMultiplayer.lastTournamentPlayerData.rankpoint);
		sb.Append("\n").Append("Win Streak: ").Append(ICMultiplayer.lastTournamentPlayerData.winStreak);

		sb.Append("\n").Append("Fame Point: ").Append(ICMultiplayer.lastPVPBattleReward.famepoint);
		sb.Append("\n").Append("Fame Point Delta: ").Append(ICMultiplayer.lastPVPBattleReward.famepointdelta);
		sb.Append("\n").Append("Rank Point: ").Append(ICMultiplayer.lastPVPBattleReward.rankpoint);
		sb.Append("\n").Append("Rank Point Delta: ").Append(ICMultiplayer.lastPVPBattleReward.rankpointdelta);
		sb.Append("\n").Append("Rank Point Delta Opponent: ").Append(ICMultiplayer.lastPVPBattleReward.rankpointdeltaopponent);
		sb.Append("\n").Append("Rank Point Opponent: ").Append(ICMultiplayer.lastPVPBattleReward.rankpointopponent);
		sb.Append("\n").Append("XP: ").Append(ICMultiplayer.lastPVPBattleReward.xp);

		sb.Append("\n").Append("PVP Fame Bonus Win Streak: ").Append(MiscParams.PVPFameBonusWinStreak);
	}

	/// <summary>
	/// Both results start at PVPVictorySeries_Delay1, which branches on isVictory.
	/// </summary>
	void ShowPVPTweenSeries(bool win)
	{
		StartCoroutine(PVPVictorySeries_Delay1());
	}

	// PVP Victory Stuff
	IEnumerator PVPVictorySeries_Delay1()
	{
		// Victory chain: Trophies, then stars with TrophyBonus, then Fame and the gem count, each
		// started from the previous tween's completion callback after its step delay. Defeat
		// chain: Trophies, then Fame, then the gem count.
		if (isVictory)
		{
			yield return new WaitForSeconds(Step1Delay_VictoryPVP);
			PVPVictoryTweenSeries[(int)PVPTweenStateVictory.Trophies].PlayWithCallback(() => PVPVictoryTweenStep2());
		}
		else
		{
			yield return new WaitForSeconds(Step1Delay_DefeatPVP);
			PVPDefeatTweenSeries[(int)PVPTweenStateDefeat.Trophies].PlayWithCallback(() => PVPDefeatTweenStep2());
		}
	}

	void PVPVictoryTweenStep2()
	{
		// Stars light up while the TrophyBonus delay runs.
		ActivateStarsPVP();
		StartCoroutine(PVPVictorySeries_Delay2());
	}

	IEnumerator PVPVictorySeries_Delay2()
	{
		yield return new WaitForSeconds(Step2Delay_VictoryPVP);

		PVPVictoryTweenSeries[(int)PVPTweenStateVictory.TrophyBonus].PlayWithCallback(() => PVPVictoryTweenStep3());
	}

	void PVPVictoryTweenStep3()
	{
		StartCoroutine(PVPVictorySeries_Delay3());
	}

	IEnumerator PVPVictorySeries_Delay3()
	{
		yield return new WaitForSeconds(Step3Delay_VictoryPVP);
		StartCoroutine(PVPVictoryTweenStep4());
	}

	/// <summary>
	/// Waits for the Fame tween, then spawns loot containers and starts the gem count, whose end
	/// calls TriggerLootSequence; Level and Buttons follow from there through PVPVictoryTweenStep5.
	/// </summary>
	IEnumerator PVPVictoryTweenStep4()
	{
		var FameTween = PVPVictoryTweenSeries[(int)PVPTweenStateVictory.Fame];

		FameTween.Play();

		while(FameTween.AnyTweenPlaying())
			yield return null;

		PopulateLootGemsInGridPostMatch();

		StartCoroutine(LootRevealSequencePVP());
	}

	/// <summary>
	/// Final victory steps: Level after Step4Delay, then the mailbox stack badge and the buttons
	/// after Step5Delay. Started by TriggerLootSequence when there is no loot, or by
	/// ShowPostMatchAfterReward after the reveal.
	/// </summary>
	IEnumerator PVPVictoryTweenStep5()
	{
		yield return new WaitForSeconds(Step4Delay_VictoryPVP);
		PVPVictoryTweenSeries[(int) PVPTweenStateVictory.Level].Play();
		StartCoroutine(PVPVictorySeries_Delay5());
	}

	IEnumerator PVPVictorySeries_Delay5()
	{
		yield return new WaitForSeconds(Step5Delay_VictoryPVP);
		SetPVPStackCount();
		PVPVictoryTweenSeries[(int)PVPTweenStateVictory.Buttons].Play();
	}

	// PVP Defeat Stuff
	void PVPDefeatTweenStep2()
	{
		StartCoroutine(PVPDefeatSeries_Delay2());
	}

	IEnumerator PVPDefeatSeries_Delay2()
	{
		yield return new WaitForSeconds(Step2Delay_DefeatPVP);

		PVPDefeatTweenSeries[(int)PVPTweenStateDefeat.Fame].PlayWithCallback(() => PVPDefeatTweenStep3());
	}

	void PVPDefeatTweenStep3()
	{
		StartCoroutine(PVPDefeatSeries_Delay3());
	}
	/// <summary>
	/// Defeat spawns no loot containers, so the gem count only fills the bar; TriggerLootSequence
	/// then shows the stack badge and the prompt.
	/// </summary>
	IEnumerator PVPDefeatSeries_Delay3()
	{
		yield return new WaitForSeconds(Step3Delay_DefeatPVP);
		StartCoroutine(LootRevealSequencePVP());
	}

	/// <summary>
	/// Counts unclaimed mails in the "PVP" mailbox whose "tourney" value matches the last active
	/// tournament, leaving out leaderboard rewards; the badge is hidden at 0. Does nothing when
	/// either badge reference is missing.
	/// </summary>
	void SetPVPStackCount()
	{
		if (PVPStackObject == null || PVPStackText == null) return;

		Mailbox mailbox = MisaFen.Singleton<MailManager>.Instance.GetMailBox("PVP");
		PVPTournamentEntry curTournament = ICMultiplayer.lastActiveTournamentEntry;

		int stackCount = 0;
		if(mailbox != null)
		{
			foreach(MailData mail in mailbox.List)
			{
				bool isTourneyMail = mail.CustomData.ContainsKey("tourney") && (string)mail.CustomData["tourney"] == curTournament.TournamentID;
				bool isLeaderboardReward = (string)mail.CustomData["notify_id"] == "LeaderboardReward";

				if (isTourneyMail && !mail.IsClaimed && !isLeaderboardReward)
				{
					stackCount++;
				}
			}
		}
		PVPStackObject.SetActive(stackCount > 0);
		PVPStackText.text = stackCount.ToString();
	}

	/// <summary>
	/// After a 0.05 s wait, resets the PVE bar to empty and labels it "0/&lt;last threshold&gt;";
	/// the threshold list needs at least three entries for the milestone ticks. With thresholds 3,
	/// 6 and 10 the label reads 0/10.
	/// </summary>
	IEnumerator PopulateLootGemCounter()
	{
		yield return new WaitForSeconds(0.05f);

		List<int> gemcountList = RewardManager.GetListOfRequiredGemCount();
		int maxCount = gemcountList[gemcountList.Count - 1];
		LootGemCounterFill.fillAmount = 0;
		LootGemCounter.MaxLootGemCount = MiscParams.ThreeLootDropReq;
		LootGemCounter.SetMilestoneTicks(gemcountList[0], gemcountList[1], gemcountList[2]);
		LootGemCounter.Amount.text ="0/" + maxCount.ToString();
	}

	/// <summary>
	/// PVP variant: the maximum comes from the third PVP fame drop requirement, and the label is
	/// written only when the counter has an Amount text.
	/// </summary>
	IEnumerator PopulateLootGemCounterPVP()
	{
		yield return new WaitForSeconds(0.05f);

		List<int> gemcountList = RewardManager.GetListOfRequiredGemCount();
		int maxCount = gemcountList[gemcountList.Count - 1];
		PVPLootGemCounterFill.fillAmount = 0;
		PVPLootGemCounter.MaxLootGemCount = MiscParams.PVPFameDropReq[2];
		PVPLootGemCounter.SetMilestoneTicks(gemcountList[0], gemcountList[1], gemcountList[2]);

		if (PVPLootGemCounter.Amount != null)
			PVPLootGemCounter.Amount.text = "0/" + maxCount.ToString();
	}

	/// <summary>
	/// Counts destroyed loot gems up on the PVE bar, unlocking each container as its threshold is
	/// reached, then triggers the reveal.
	/// </summary>
	IEnumerator LootRevealSequence()
	{
		List<int> requiredGemCountList = RewardManager.GetListOfRequiredGemCount();
		float addedPlayer = 0.0f;
		int addedIntPlayer = 0;

		int maxRequiredGem = !Singleton<PlayerInfoScript>.Instance.StateData.IsPVP ? MiscParams.ThreeLootDropReq : MiscParams.PVPFameDropReq[2];
		int destroyedLootGemCount = (int)Singleton<WPGame>.Instance.Teams[0].lootGemCount;
		// Counting time scales with the share of the maximum reached, so a full bar takes
		// RewardCountingTime. Example: max 10, 6 gems and time 0.25 give 0.15 s and 6 / 0.15 / 60,
		// about 0.67 gems per frame, reaching 6 in about 9 frames. With 0 gems the loop never
		// runs, so the 0/0 rate is never applied.
		float lootGemCountingTime = RewardCountingTime / maxRequiredGem * destroyedLootGemCount;
		float mAddPerFramePlayer = destroyedLootGemCount / lootGemCountingTime / 60.0f;

		LootGemCounter.MaxLootGemCount = maxRequiredGem;
		PVPLootGemCounter.SetMilestoneTicks(requiredGemCountList[0], requiredGemCountList[1], requiredGemCountList[2]);
		LootGemCounter.StartAmountTextAnim();
		Singleton<LORNETIASoundPlayer>.Instance.PlayExpBarSound(true);
		mAcceptClick = true;

		while (addedIntPlayer < destroyedLootGemCount)
		{
			if(mSkipTriggered)
			{
				addedPlayer = destroyedLootGemCount; // adding destroyedLootGemCount makes(current val + added value) equal to destroyedLootGemCount

				mSkipTriggered = false;
			}
			else
			{
				addedPlayer += mAddPerFramePlayer;
			}

			addedIntPlayer = Mathf.CeilToInt(addedPlayer);

			if (addedIntPlayer > destroyedLootGemCount)
				addedIntPlayer = destroyedLootGemCount;

			LootGemCounter.RewardAdded = addedIntPlayer;
			// SmoothStep eases the fill: 6 of 10 gems gives 0.648 instead of 0.6.
			LootGemCounterFill.fillAmount = Mathf.SmoothStep(0.0f, 1.0f,addedIntPlayer/(float)maxRequiredGem);

			// Unlocking repeats every frame once a threshold is passed, while mTicksTweenDone lets
			// each tick tween play once; thresholds beyond LootedTileInGrid's count unlock
			// nothing.
			for(int i = 0; i < requiredGemCountList.Count ; i++)
			{
				if(LootGemCounter.RewardAdded >= requiredGemCountList[i] && LootedTileInGrid.Count > i)
				{
					LootedTileInGrid[i].Unlock();
					if(!mTicksTweenDone[i])
					{
						TicksTween[i].Play();
						mTicksTweenDone[i] = true;
					}
				}
			}

			yield return null;
		}

		Singleton<LORNETIASoundPlayer>.Instance.PlayExpBarSound(false);

		TriggerLootSequence();
	}

	/// <summary>
	/// PVP counterpart of LootRevealSequence driving the PVP counter and fill; it runs for both PVP
	/// results.
	/// </summary>
	IEnumerator LootRevealSequencePVP()
	{
		List<int> requiredGemCountList = RewardManager.GetListOfRequiredGemCount();
		float addedPlayer = 0.0f;
		int addedIntPlayer = 0;

		int maxRequiredGem = !Singleton<PlayerInfoScript>.Instance.StateData.IsPVP ? MiscParams.ThreeLootDropReq : MiscParams.PVPFameDropReq[2];
		int destroyedLootGemCount = (int)Singleton<WPGame>.Instance.Teams[0].lootGemCount;
		float lootGemCountingTime = RewardCountingTime / maxRequiredGem * destroyedLootGemCount;
		float mAddPerFramePlayer = destroyedLootGemCount / lootGemCountingTime / 60.0f;

		PVPLootGemCounter.MaxLootGemCount = maxRequiredGem;
		PVPLootGemCounter.StartAmountTextAnim();
		Singleton<LORNETIASoundPlayer>.Instance.PlayExpBarSound(true);
		mAcceptClick = true;

		while (addedIntPlayer < destroyedLootGemCount)
		{
			if(mSkipTriggered)
			{
				addedPlayer = destroyedLootGemCount; // adding destroyedLootGemCount makes(current val + added value) equal to destroyedLootGemCount

				mSkipTriggered = false;
			}
			else
			{
				addedPlayer += mAddPerFramePlayer;
			}

			addedIntPlayer = Mathf.CeilToInt(addedPlayer);

			if (addedIntPlayer > destroyedLootGemCount)
				addedIntPlayer = destroyedLootGemCount;

			PVPLootGemCounter.RewardAdded = addedIntPlayer;
			PVPLootGemCounterFill.fillAmount = Mathf.SmoothStep(0.0f, 1.0f,addedIntPlayer/(float)maxRequiredGem);

			// On a defeat LootedTileInGrid is empty, so no tile unlocks and no tick plays; only
			// the bar fills.
			for(int i = 0; i < requiredGemCountList.Count ; i++)
			{
				if(PVPLootGemCounter.RewardAdded >= requiredGemCountList[i] && LootedTileInGrid.Count > i)
				{
					LootedTileInGrid[i].Unlock();
					if(!mTicksTweenDone[i])
					{
						TicksTween[i].Play();
						mTicksTweenDone[i] = true;
					}
				}
			}

			yield return null;
		}

		Singleton<LORNETIASoundPlayer>.Instance.PlayExpBarSound(false);

		TriggerLootSequence();
	}

	/// <summary>
	/// Acts once per match. PVE with loot starts the reveal and PVE without loot stops here. PVP
	/// victory reveals loot when there is any and otherwise jumps to the Level step; PVP defeat
	/// shows the stack badge and the prompt.
	/// </summary>
	public void TriggerLootSequence()
	{
		if(!mTriggerLootSequenceStarted)
		{
			mTriggerLootSequenceStarted = true;

			if(!Singleton<PlayerInfoScript>.Instance.StateData.IsPVP)
			{
				if(RewardManager.GetLootCount() > 0)
				{
					// The reveal flow reads MultiGachaContainerTiles, so it is pointed at the
					// spawned grid tiles first.
					MultiGachaContainerTiles = LootedTileInGrid;
					StartCoroutine(LootRevealPostMatch(RewardManager.mQuestRewards));
				}
				else
				{
					return;
				}
			}
			else
			{
				if(isVictory)
				{
					if(RewardManager.GetLootCount() > 0)
					{
						MultiGachaContainerTiles = LootedTileInGrid;
						StartCoroutine(LootRevealPostMatch(RewardManager.mQuestRewards));
					}
					else
					{
						StartCoroutine(PVPVictoryTweenStep5());
					}
				}
				else
				{
					SetPVPStackCount();
					PVPDefeatTweenSeries[(int)PVPTweenStateDefeat.Prompt].Play();
				}
			}
		}
	}

	public List<GachaContainerTileScript> MultiGachaContainerTiles = new List<GachaContainerTileScript>();
	/// <summary>
	/// Waits half a second scaled by PlaySpeed, then runs the reveal to its end.
	/// </summary>
	public IEnumerator LootRevealPostMatch(RewardManager.QuestRewards questRewards)
	{
		yield return new WaitForSeconds(0.5f * PlaySpeed);
		yield return StartCoroutine(RevealMultipleGachaFlow());
	}

	/// <summary>
	/// Opens containers one by one up to the loot count, hiding the matching milestone icon on the
	/// PVE or PVP counter and pausing GachaRevealTweenInterval between reveals; indices without a
	/// spawned tile are passed without a pause. Afterwards it unlocks input, marks IsLastItem and
	/// shows the after-reward UI, which is the advance button for PVE and the Level step for PVP.
	/// </summary>
	private IEnumerator RevealMultipleGachaFlow()
	{
		int alreadyRevealed = 0;// Keep count of reveals
		IsLastItem = false;
		int totalBoxCount = RewardManager.GetLootCount();
		if (SceneFlowManager.Instance.InBattleScene())
		{
		}
		for (int i = 0; i < totalBoxCount; i++)
		{
			GachaContainerTileScript tile = i < MultiGachaContainerTiles.Count ? MultiGachaContainerTiles[i] : null;
			if (tile != null)
			{
				// diable the tile in the reward grid
				if (!Singleton<PlayerInfoScript>.Instance.StateData.IsPVP)
				{
					if(LootGemCounter.MilestoneLootBoxIcons[i] != null)
						LootGemCounter.MilestoneLootBoxIcons[i].SetActive(false);
				}
				else
				{
					if(PVPLootGemCounter.MilestoneLootBoxIcons[i] != null)
						PVPLootGemCounter.MilestoneLootBoxIcons[i].SetActive(false);
				}

				tile.RevealContent();

				yield return new WaitForSeconds(GachaRevealTweenInterval);
			}
			alreadyRevealed++;
		}

		UnlockInput();
		IsLastItem = true;
		ShowPostMatchAfterReward();
		// Allow toast messages
		UnblockToastMessages();
	}

	/// <summary>
	/// True while a rank-up notice is open; RewardSequence polls it every 0.1 s scaled by
	/// PlaySpeed.
	/// </summary>
	bool mRankUpSequence = false;

	/// <summary>
	/// Polls the notice every 0.05 s scaled by PlaySpeed until it is no longer active.
	/// </summary>
	IEnumerator PlayerRankUpSequence(GameNoticeNode _node)
	{
		mRankUpSequence = true;

		while (_node.IsActive())
		{
			yield return new WaitForSeconds(.05f * PlaySpeed);
		}

		mRankUpSequence = false;
	}

	// This should be overridden in Fight Frenzy - since cashbacks would be determined based on Win War / War Score in FF Tournament
	public virtual void AddFameBonusFromGrid(int bonusAmount)
	{
		// Adds the bonus to the fame point tile in mRewardTiles[0], raising both the added and the
		// current amount so the shown total stays consistent; without a fame tile nothing changes.
		RewardTileScript famePointTile = mRewardTiles[0].Find(m => m.TileMode == RewardTileMode.PostMatchFamePoint);
		if (famePointTile != null)
		{
			famePointTile.RewardAdded += bonusAmount;
			famePointTile.CurrentRewardAmount += bonusAmount;
		}
	}

	RewardEntry mGuaranteedEntry;
	GameObject mGuaranteedObj;
	GameObject mGuaranteedTile;
    bool mIsFirstTime;

	/// <summary>
	/// Chooses the guaranteed reward to show. Nothing happens when the quest has no guaranteed
	/// drop, leaving mGuaranteedTile as it was. The entry is the one granted this match, replaced
	/// in fight card mode by the reward tier item at the quest's index in its league, and falls
	/// back to the quest's own guaranteed drop when still null.
	/// </summary>
	void PopulateGuaranteedPanel()
	{
		if (Singleton<PlayerInfoScript>.Instance.StateData.CurrentActiveQuest.GuaranteedDrop == null)
            return;


        // First time means the guaranteed entry was granted this match or the "Backstage4"
        // tutorial block is not complete yet; otherwise the check icon is shown.
        mIsFirstTime = (RewardManager.mQuestRewards.GuaranteedRewardEntry != null || !Singleton<TutorialController>.Instance.IsBlockComplete("Backstage4"));
        mGuaranteedEntry = RewardManager.mQuestRewards.GuaranteedRewardEntry;
		if (Singleton<WPGame>.Instance.fightCardMode)
		{
			int rewardCounter = 0;
			QuestData quest = Singleton<PlayerInfoScript>.Instance.StateData.CurrentActiveQuest;
			FightCard fightCard = Singleton<FightCardManager>.Instance.GetFightCardOfLeagueID(quest.League.ID);
			// The quest's position in its league picks the tier item: the third quest (index 2)
			// uses Items[2]. A quest not found in the list uses index 0.
			for (int index = 0; index < quest.League.Quests.Count; index++)
			{
				if (quest.League.Quests[index].ID == quest.ID)
				{
					rewardCounter = index;
					break;
				}
			}
			FightCardRewardsData.RewardItem item = fightCard.GetRewardTier().Items[rewardCounter];
			mGuaranteedEntry = item.reward;
		}
		if (mGuaranteedEntry == null) mGuaranteedEntry = Singleton<PlayerInfoScript>.Instance.StateData.CurrentActiveQuest.GuaranteedDrop;

        // The results popup tween plays for first-time PVE rewards and always for fight cards.
        bool TriggerPostMatchPopup = (!Singleton<PlayerInfoScript>.Instance.StateData.IsPVP && mIsFirstTime) || Singleton<PlayerInfoScript>.Instance.StateData.IsFightCard;

        if (TriggerPostMatchPopup)
		{
            PostMatchShowResultsGuaranteedTween.Play();
        }

        var GuaranteedTileMode = CurrencyTileScript.TileMode.WithAmount;

		mGuaranteedTile = Singleton<ItemManager>.Instance.PopulateItemPanel(GuaranteedItemSlot.gameObject, mGuaranteedEntry, PosterTileMode.PostMatch, GuaranteedTileMode);
        GuaranteedIconCheck.SetActive(!mIsFirstTime);
        // A first-time poster reward also requires the wrestler refresh on exit.
        if (mIsFirstTime && mGuaranteedEntry.ItemRewarded != null && !mWrestlerDataUpdateRequired && mGuaranteedEntry.ItemRewarded.Poster != null)
        {
            mWrestlerDataUpdateRequired = true;
        }
	}

	public void OnClickAdvanceOnGuaranteed()
	{
		StartCoroutine(ResumeAfterGuaranteed());
	}

	private void UnlockInput()
	{
		InputLock.Unlock();
	}

	/// <summary>
	/// A PVE defeat plays three tween parts in sequence through completion callbacks, ending with
	/// the advance button and an interstitial trigger; fight card and faction feud modes stop after
	/// part one and exit through OnClickExit.
	/// </summary>
	void ShowPVEDefeat()
	{
		PostMatchPVPShowTween.Play();
		if (Singleton<WPGame>.Instance.fightCardMode || Singleton<WPGame>.Instance.factionFeudMode)
		{
			PostMatchPVEDefeatPt1Tween.PlayWithCallback(OnClickExit);
		}
		else
		{
			PostMatchPVEDefeatPt1Tween.PlayWithCallback(ShowPVEDefeat2);
		}
    }

	void ShowPVEDefeat2()
	{
		PostMatchPVEDefeatPt2Tween.PlayWithCallback(ShowPVEDefeat3);
	}

	void ShowPVEDefeat3()
	{
		PostMatchPVEDefeatPt3Tween.PlayWithCallback(ShowPostMatchAfterReward);
		WPAnalyticsManager.Instance.TriggerInterstitialForLeanPlum("trigger.interstitial_quest_fail", string.Empty, string.Empty);
	}

	void OnClickGiveUpPVP()
	{
		Singleton<WPGame>.Instance.SetGameState(GameState.P1Defeated);
	}

	/// <summary>
	/// Shows the PVE advance button with its key text localized, or continues the PVP chain at the
	/// Level step. For PVP it also counts matches toward the "Survey2" experience: the stored count
	/// plus one is compared with 3, and at 3 the survey opens and the experience is marked so this
	/// block is skipped afterwards.
	/// </summary>
	public void ShowPostMatchAfterReward()
	{
		if (!Singleton<PlayerInfoScript>.Instance.StateData.IsPVP)
		{
			mButtonAdvanceText.text = LORNETIALocalization.Get(mButtonAdvanceText.text);
			mButtonAdvance.gameObject.SetActive(true);
		}
		else
		{
			StartCoroutine(PVPVictoryTweenStep5());
		}
        if (Singleton<PlayerInfoScript>.Instance.StateData.IsPVP && !Singleton<PlayerInfoScript>.Instance.SaveData.PlayerData.IsExperienced("Survey2"))
        {
            int survey_battle_count = Singleton<PlayerInfoScript>.Instance.SaveData.PlayerData.GetAccumulatedExperience("Survey2") + 1;
            if (survey_battle_count >= 3)
            {
                Singleton<GameNoticeManager>.Instance.JumpToSurvey("!!Survey_Url2");
                Singleton<PlayerInfoScript>.Instance.SaveData.PlayerData.SetExperience("Survey2");
            }
            else
            {
                Singleton<PlayerInfoScript>.Instance.SaveData.PlayerData.AccumulateExperience("Survey2", survey_battle_count);
            }
        }
    }

    /// <summary>
    /// Set through SetFFWarScore and passed to each TrackBattleComplete call; until it is called
    /// they hold 0 and null.
    /// </summary>
    protected int matchWarScore;
    protected Dictionary<string, object> scoreBreakdown;
    public virtual void SetFFWarScore(int match_war_score, Dictionary<string, object> score_breakdown)
	{
		matchWarScore = match_war_score;
		scoreBreakdown = score_breakdown;
	}

	public void OnClickExit()
	{
		// Fight card exit pushes the rewards screen on a victory and the lose-match popup on a
		// defeat; their close continues with OnClickExitFightCard, not the normal exit path.
		if (Singleton<WPGame>.Instance.fightCardMode)
		{
			QuestData quest = Singleton<PlayerInfoScript>.Instance.StateData.CurrentActiveQuest;
			FightCard fightCard = Singleton<FightCardManager>.Instance.GetFightCardOfLeagueID(quest.League.ID);

			// The quest's index in its league becomes rewardUnlocked for the rewards screen; a
			// victory whose fight card is not found pushes no screen but still returns.
			int rewardCounter = 0;
			for (int index = 0; index < quest.League.Quests.Count; index++)
			{
				if (quest.League.Quests[index].ID == quest.ID)
				{
					rewardCounter = index;
					break;
				}
			}
			if (isVictory && fightCard != null)
			{
				UIScreen.ScreenInfo nextParams = new UIScreen.ScreenInfo();
				nextParams.Add("rewards", fightCard.Rewards);
				nextParams.Add("rewardUnlocked", rewardCounter);
				nextParams.Add("tier", fightCard.GetCurrentTier());
				nextParams.Add("accColor1", fightCard.Data.SecondaryColor_1);
				nextParams.Add("accColor2", fightCard.Data.SecondaryColor_2);
				nextParams.Add("bgColor1", fightCard.Data.PrimaryColor_1);
				nextParams.Add("bgColor2", fightCard.Data.PrimaryColor_2);
				nextParams.Add("quests", fightCard.League.Quests);
				nextParams.Add("currentFightCard", fightCard);
				nextParams.Add("postMatchController", this);
				nextParams.Add("fullScreenCloseButton", true);
				nextParams.Add("noPlayerHealthRemaining", (int)Singleton<WPGame>.Instance.Players[0].HP <= 0);
				Singleton<UIManager>.Instance.QueuePush("frontEnd_fight_card_rewards", nextParams);
			}
			else if (!isVictory)
			{
				UIScreen.ScreenInfo loseParams = new UIScreen.ScreenInfo();
				loseParams.Add("currentFightCard", fightCard);
				loseParams.Add("postMatchController", this);
				Singleton<UIManager>.Instance.QueuePush("frontEnd_fight_card_lose_match", loseParams);
			}
			return;
		}
		// Normal exit: stops the victory loop sound, then either requests wrestlers (then color
		// TP, then EndPostMatchAfterTPUpdate) or ends at once.
		MisaFen.Singleton<MisaFen.LORNETIASoundPlayer>.Instance.StopLoopSound(YesLoop);
		bool sent = false;
		if (Singleton<TutorialController>.Instance.IsFTUEComplete())
		{
			//Sends request to get wrestlers if colortp for a wrestler is modified
			if (mWrestlerDataUpdateRequired)
			{
				sent = true;
				TFServerOp getAll = Multiplayer.Multiplayer.GetWrestlers(Singleton<SessionManager>.Instance.theSession, WrestlerUpdated);
				Singleton<ICMultiplayer>.Instance.BlockTillMessage(ICMPMessageType.GET_ALL_WRESTLERS, null, getAll);
				getAll.Execute();
			}
		}
		else
        {
            {
                // During the tutorial the three listed quests wait for their tutorial block before
                // ending; any other tutorial quest ends immediately below.
                String questId = Singleton<PlayerInfoScript>.Instance.StateData.CurrentActiveQuest.ID;
				switch (questId)
				{
					case "Q_FTUE_000":
						StartCoroutine(StartFrontendSequenceInFTUE("Fight1"));
						return;
					case "Q_FTUE_001":
						StartCoroutine(StartFrontendSequenceInFTUE("Fight2"));
						return;
					case "Q_FTUE_003":
						StartCoroutine(StartFrontendSequenceInFTUE("Fight4"));
						return;
                }
            }
        }

		if (!sent)
		{
			EndPostMatchAfterTPUpdate();
		}
	}

	/// <summary>
	/// Same exit path as the non-fight-card part of OnClickExit.
	/// </summary>
	public void OnClickExitFightCard()
	{
		MisaFen.Singleton<MisaFen.LORNETIASoundPlayer>.Instance.StopLoopSound(YesLoop);
		bool sent = false;
		if (Singleton<TutorialController>.Instance.IsFTUEComplete())
		{
			//Sends request to get wrestlers if colortp for a wrestler is modified
			if (mWrestlerDataUpdateRequired)
			{
				sent = true;
				TFServerOp getAll = Multiplayer.Multiplayer.GetWrestlers(Singleton<SessionManager>.Instance.theSession, WrestlerUpdated);
				Singleton<ICMultiplayer>.Instance.BlockTillMessage(ICMPMessageType.GET_ALL_WRESTLERS, null, getAll);
				getAll.Execute();
			}
		}
		else
		{
			{
				String questId = Singleton<PlayerInfoScript>.Instance.StateData.CurrentActiveQuest.ID;
				switch (questId)
				{
					case "Q_FTUE_000":
						StartCoroutine(StartFrontendSequenceInFTUE("Fight1"));
						return;
					case "Q_FTUE_001":
						StartCoroutine(StartFrontendSequenceInFTUE("Fight2"));
						return;
					case "Q_FTUE_003":
						StartCoroutine(StartFrontendSequenceInFTUE("Fight4"));
						return;
				}
			}
		}

		if (!sent)
		{
			EndPostMatchAfterTPUpdate();
		}
	}

	/// <summary>
	/// Faction feud exit has no tutorial branch. When the refresh request is sent, IsFactionFeud is
	/// cleared now, so the EndPostMatchAfterTPUpdate reached after the requests takes its last
	/// branch and fades to the front end.
	/// </summary>
	public void OnClickExitFactionFeud()
	{
		Singleton<MisaFen.LORNETIASoundPlayer>.Instance.StopLoopSound(YesLoop);
		bool sent = false;
		if (Singleton<TutorialController>.Instance.IsFTUEComplete())
		{
			//Sends request to get wrestlers if colortp for a wrestler is modified
			if (mWrestlerDataUpdateRequired)
			{
				sent = true;
				TFServerOp getAll = Multiplayer.Multiplayer.GetWrestlers(Singleton<SessionManager>.Instance.theSession, WrestlerUpdated);
				Singleton<ICMultiplayer>.Instance.BlockTillMessage(ICMPMessageType.GET_ALL_WRESTLERS, null, getAll);
				getAll.Execute();
			}
		}

		if (!sent)
		{
			EndPostMatchAfterTPUpdate();
		}
		else if (Singleton<PlayerInfoScript>.Instance.StateData.IsFactionFeud)
		{
			Singleton<PlayerInfoScript>.Instance.StateData.IsFactionFeud = false;
		}
	}

	/// <summary>
	/// A failed wrestler request ends the match without asking for color TP; success chains the
	/// color TP request, whose callback ends regardless of its result.
	/// </summary>
	private void WrestlerUpdated(bool success, Dictionary<string, object> dict)
	{
		if (success)
		{
			TFServerOp getAllColorTP = Multiplayer.Multiplayer.GetAllColorTP(Singleton<SessionManager>.Instance.theSession, ColorTPUpdated);
			Singleton<ICMultiplayer>.Instance.BlockTillMessage(ICMPMessageType.GET_ALL_COLOR_TP, null, getAllColorTP);
			getAllColorTP.Execute();
		}
		else
		{
			EndPostMatchAfterTPUpdate();
		}
	}

	private void ColorTPUpdated(bool success, Dictionary<string, object> dict)
	{
		EndPostMatchAfterTPUpdate();
	}

	/// <summary>
	/// PVP without a pending deep link returns straight to the PVP front end. Faction feud clears
	/// its flag and, without a deep link, returns to the main menu when the player's alliance ID is
	/// empty or a single space, and to the faction feud screen otherwise or when there is no
	/// alliance data. Every other case fades to black and loads the front end.
	/// </summary>
	void EndPostMatchAfterTPUpdate()
	{
		if (Singleton<PlayerInfoScript>.Instance.StateData.IsPVP && DeepLinkManager.CachedTargetURI == null)
		{
			LORNETIASingleton<SceneFlowManager>.Instance.SetReturnLocation(SceneFlowManager.ReturnLocation.NotSet);
			GotoFrontEnd.To(SceneFlowManager.ReturnLocation.Pvp);
		}
		else if (Singleton<PlayerInfoScript>.Instance.StateData.IsFactionFeud)
		{
			Singleton<PlayerInfoScript>.Instance.StateData.IsFactionFeud = false;

			if (DeepLinkManager.CachedTargetURI == null)
			{
				// for from deep link from Alliance War screen
				SceneFlowManager.ReturnLocation toReturnLocation = SceneFlowManager.ReturnLocation.NotSet;
				{
					if (AllianceManager.Instance != null && AllianceManager.Instance.PlayerAlliance != null)
					{
						if (string.IsNullOrEmpty(AllianceManager.Instance.PlayerAlliance.ID)
							|| AllianceManager.Instance.PlayerAlliance.ID == " ")
							toReturnLocation = SceneFlowManager.ReturnLocation.MainMenu;
						else
							toReturnLocation = SceneFlowManager.ReturnLocation.FactionFeud;
					}
					else
						toReturnLocation = SceneFlowManager.ReturnLocation.FactionFeud;
				}

				LORNETIASingleton<SceneFlowManager>.Instance.SetReturnLocation(SceneFlowManager.ReturnLocation.NotSet);
				GotoFrontEnd.To(toReturnLocation);
			}
			else
			{
				Singleton<ScreenFadeController>.Instance.ShowBlackFade(LoadFrontEndSceneAfterFade);
			}
		}
		else
		{
			Singleton<ScreenFadeController>.Instance.ShowBlackFade(LoadFrontEndSceneAfterFade);
		}
	}

	/// <summary>
	/// The PVP pre-match location without a pending deep link is entered directly; any other
	/// location is stored as the return location before the fade and load.
	/// </summary>
	void EndPostMatchAfterTPUpdateWithDeepLink(SceneFlowManager.ReturnLocation returnLocation)
	{
		if(returnLocation == SceneFlowManager.ReturnLocation.PvpPreMatch && DeepLinkManager.CachedTargetURI == null)
		{
			LORNETIASingleton<SceneFlowManager>.Instance.SetReturnLocation(SceneFlowManager.ReturnLocation.NotSet);
			GotoFrontEnd.To(returnLocation);
		}
		else
		{
			LORNETIASingleton<SceneFlowManager>.Instance.SetReturnLocation(returnLocation);
			Singleton<ScreenFadeController>.Instance.ShowBlackFade(LoadFrontEndSceneAfterFade);
		}
	}

	/// <summary>
	/// Shared by Battle Again, Roster and Loot: ends toward the given location, or, when a wrestler
	/// refresh is needed, sends it and lets the refresh chain finish through
	/// EndPostMatchAfterTPUpdate instead.
	/// </summary>
	void DeepLinkEndMatch(SceneFlowManager.ReturnLocation returnLocation)
	{
		bool sent = false;
		if (Singleton<TutorialController>.Instance.IsFTUEComplete())
		{
			//Sends request to get wrestlers if colortp for a wrestler is modified
			if (mWrestlerDataUpdateRequired)
			{
				sent = true;
				TFServerOp getAll = Multiplayer.Multiplayer.GetWrestlers(Singleton<SessionManager>.Instance.theSession, WrestlerUpdated);
				Singleton<ICMultiplayer>.Instance.BlockTillMessage(ICMPMessageType.GET_ALL_WRESTLERS, null, getAll);
				getAll.Execute();
			}
		}

		if (!sent)
		{
			EndPostMatchAfterTPUpdateWithDeepLink(returnLocation);
		}
	}

	public void OnClickBattleAgain()
	{
		DeepLinkEndMatch(SceneFlowManager.ReturnLocation.PvpPreMatch);
	}

	public void OnClickBackToPVP()
	{
		OnClickExit();
	}

	public void OnClickRoster()
	{
		DeepLinkEndMatch(SceneFlowManager.ReturnLocation.Roster);
	}

	public void OnClickLoot()
	{
		DeepLinkEndMatch(SceneFlowManager.ReturnLocation.GachaMain);
	}

	/// <summary>
	/// Called after the black fade. A player past the "Fight4" block but not finished with the
	/// tutorial gets the asset bundle download and slideshow flags set; an exit that came from a
	/// deep link clears the return location before the front end loads.
	/// </summary>
	public void LoadFrontEndSceneAfterFade()
	{
		if(Singleton<TutorialController>.HasInstance && 
			!Singleton<TutorialController>.Instance.IsFTUEComplete() &&
			Singleton<TutorialController>.Instance.IsBlockComplete("Fight4"))
		{
			LORNETIASingleton<WPAssetBundleDownloader>.Instance.ShouldTriggerAfterFTUEDownload = true;
			LORNETIASingleton<WPAssetBundleDownloader>.Instance.ShouldTriggerSlideShow = true;
		}

		if(mExitTriggeredByDeepLink)
		{
			LORNETIASingleton<SceneFlowManager>.Instance.SetReturnLocation(SceneFlowManager.ReturnLocation.NotSet);
		}

        LORNETIASingleton<SceneFlowManager>.Instance.LoadFrontEndScene();
	}

	/// <summary>
	/// Waits for the given tutorial block, then for ICMultiplayer to stop blocking, then ends
	/// through ColorTPUpdated, which calls EndPostMatchAfterTPUpdate.
	/// </summary>
	IEnumerator StartFrontendSequenceInFTUE(string _ftue_block_id)
	{
		while(!Singleton<TutorialController>.Instance.IsBlockComplete(_ftue_block_id))
		{
			yield return null;
		}

		while(Singleton<ICMultiplayer>.Instance.IsBlocked())
		{
			yield return null;
		}

		ColorTPUpdated(true, null);
	}

	/// <summary>
	/// Skip handshake: Update raises mSkipTriggered on a click only while mAcceptClick is true and
	/// clears mAcceptClick; the counting loops consume the skip and RewardSequence re-arms
	/// mAcceptClick per tile.
	/// </summary>
	bool mSkipTriggered = false;
	bool mAcceptClick = false;

	void Update()
	{
		// While the battle is still running, a pending deep link raises the give-up prompt once,
		// with PVP wording in PVP; mExitTriggeredByDeepLink keeps it from repeating even after
		// Stay.
		if(DeepLinkManager.CachedTargetURI != null && !mExitTriggeredByDeepLink && !postMatchRunning )
		{
			string title = LORNETIALocalization.Get("!!GIVE_UP_TITLE");
			string prompt = LORNETIALocalization.Get("!!GIVE_UP_PROMPT1");
			if (Singleton<PlayerInfoScript>.Instance.StateData.IsPVP)
				prompt = LORNETIALocalization.Get("!!GIVE_UP_PROMPT2");

			SimplePopupController.Instance.ShowPrompt(title, prompt, OnClickStayAfterDeeplink, OnClickQuitAfterDeeplink,
				LORNETIALocalization.Get("!!BUTTON_STAY"), LORNETIALocalization.Get("!!BUTTON_QUIT"),
				SimplePopupController.PopupPriority.Normal,
				false,
				null);

			mExitTriggeredByDeepLink = true;
		}
		// The click check below only acts while a counter accepts clicks.
		if(!mAcceptClick)
			return;

		if(mAcceptClick && !mSkipTriggered)
		{
			if(Input.GetMouseButtonDown(0))
			{
				mSkipTriggered = true;
				mAcceptClick = false;
			}
		}
	}

	/// <summary>
	/// Set once the deep-link prompt has been shown; LoadFrontEndSceneAfterFade reads it to clear
	/// the return location.
	/// </summary>
	bool mExitTriggeredByDeepLink = false;

	/// <summary>
	/// Stay needs no action, since the prompt flag is already set and the match simply continues.
	/// </summary>
	void OnClickStayAfterDeeplink()
	{

	}

	void OnClickQuitAfterDeeplink()
	{
		OnClickExit();
	}

	/// <summary>
	/// Stops the alliance-help and item-received toasts and lifts the toast block, only when a
	/// toast controller exists.
	/// </summary>
	void UnblockToastMessages()
	{
		if(ToastController.HasInstance)
		{
			ToastController.Instance.Stop("AllianceHelpReceived");
			ToastController.Instance.Stop("ItemReceived");
			ToastController.Instance.block = false;
		}
	}

}
