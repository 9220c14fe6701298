/*
 * Runs the pre-match preparation screen for PVE quests, fight-card leagues and faction-feud
 * matches, and also has an entry point for PVP matches. On each push it reads mode flags from the
 * ScreenInfo, picks the pool the player may choose wrestlers from, and writes both lineups into
 * the shared PlayerInfoScript.StateData before it builds blades, loot tiles, talent totals and
 * boost counts. GetWrestlerListForPrep is the central step: it prunes and normalizes
 * StateData.PlayerWrestlers in place and returns one flat list, player slots first and then
 * opponent slots, which the display methods split at Quest.PlayerTeamSize. Starting a fight goes
 * through OnClickStartBattle's checks, tutorial interrupts and warning popups, then through a
 * server StartMatch request, and the battle scene loads only from the reply handler. The lineup
 * held when the screen is pushed is restored on pop unless a battle launch has begun.
 */
using System;
using System.Collections;
using System.Collections.Generic;
using System.Linq;
using UnityEngine;
using UnityEngine.EventSystems;
using UnityEngine.UI;
using TMPro;
using Multiplayer;
using MisaFen;
using CodeStage.AntiCheat.ObscuredTypes;

/// <summary>
/// Overrides the UIScreen lifecycle hooks; Setup must have run before PopulatePVEPrep, because that
/// method clears and refills the loot lists that Setup allocates.
/// </summary>
public class PVEPrepScreenController : UIScreen
{
	// -----------------------------------------
	// Public static variables
	// -----------------------------------------
	public static int LOOT_LIST_COUNT = 3;
	
	// -----------------------------------------
	// Inspector variables
	// -----------------------------------------
	QuestData m_Quest;

	public const string prefabName = "frontEnd_event";

	/// <summary>
	/// Keys read from the ScreenInfo in PushRoutine: the quest key is required when isPVE is true,
	/// the two flags are optional, and the wrestler key is read only in the faction-feud branch.
	/// </summary>
	public const string infoQuest = "Quest";
	public const string infoIsPVE = "isPVE";
	public const string infoIsFactionFeud = "isFactionFeud";
	public const string infoWrestlerToAttack = "factionFeudWrestler";
    /// <summary>
    /// PushRoutine sets this back to true on every push, so a ScreenInfo without the isPVE key is
    /// treated as a PVE visit.
    /// </summary>
    bool isPVE = true;

	[Header("PVE Prep Screen")]
	public PrepType MatchPrepType;
	public GameObject StartButton;
	public GameObject StartButtonFlare;

	public GameObject RPSAdvantagePrefab;
	public GameObject RPSAdvantagePrefab_lowres;

	/// <summary>
	/// Text is picked per mode in PushRoutine: a fight-card key, a one-time reward key, or empty
	/// for faction feud.
	/// </summary>
	public LORNETIATextMeshProUGUI Label_Reward;

	[SerializeField]
	GameObject LootRoot;

	[SerializeField]
	GameObject FeudWrestlerSelectionRoot;

	public LORNETIATextMeshProUGUI val_FeudSuperStars;

	[SerializeField]
	GameObject mPrepRoot;

	[SerializeField]
	GameObject[] mLootRoots;

	[SerializeField]
	GameObject mOneTimeLootRoot;

	[SerializeField]
	GameObject oneTimeEarnedCheck;

	[SerializeField]
	AnimationCurve mLootScaleCurve;

	[SerializeField]
	LORNETIATextMeshProUGUI val_TalentPlayer;

	[SerializeField]
	LORNETIATextMeshProUGUI val_TalentPlayerBoost;

	[SerializeField]
	LORNETIATextMeshProUGUI val_TalentOpp;

	[SerializeField]
	GameObject PlayerSideBoostRoot;

	[SerializeField]
	GameObject PlayerSideInfoButton;

	[Header("SS Info")]

	[SerializeField]
	GameObject SSInfo_Attach;

	[SerializeField]
	GameObject SSInfoRoot;

	[SerializeField]
	BattleSuperstarInfoPopupController SSInfoScript;

	[SerializeField]
	[Header("Variable Backgrounds")]
	GameObject LoadedBackgroundRoot;

	[SerializeField]
	GameObject LoadedBackgroundRootTop;

	[SerializeField]
	GameObject LoadedBackgroundRootBottom;

	[Header("Fight Card Art")]

	public string BlitzBackgroundPrefabName;

	/// <summary>
	/// Holds the fight card for fight-card quests and null otherwise; OnClickStartBattle reads it
	/// to refuse a start after the card's time has run out.
	/// </summary>
	FightCard currentFightCard;
    /// <summary>
    /// Non-null once a faction-feud visit has been pushed; OnFocus then redraws feud data, and
    /// OnClickBack leaves the map camera off while it is set.
    /// </summary>
    FactionFeudData currentFactionFeud;

	[Header("Faction Feud Art")]

	public string FeudBackgroundPrefabName;

	/// <summary>
	/// Feud state captured at push time; RedrawFactionFeudData closes the screen as soon as the
	/// manager reports a different state.
	/// </summary>
	FactionFeudManager.State lastKnownState;
	
	public ConsumableSelectionButtonScript consumableButton;

	/// <summary>
	/// One tile list per loot box, allocated once in Setup; SwitchLootPrize cycles through a list
	/// only when it holds more than one tile.
	/// </summary>
	List<ItemTileScript>[] mLootRewardLists;

	List<WrestlerItem> mPlayerWrestlerList;

    /// <summary>
    /// Nothing in this class sets this back to false, so the opponent selection screen is opened
    /// automatically at most once per instance; afterwards a missing opponent only disables the
    /// start button.
    /// </summary>
    private bool shownFFOppSelPopup = false;

	/// <summary>
	/// Stores the opponent talent total returned by SetTalentScore.
	/// </summary>
	int OpponentTalentScore = 0;
    
    /// <summary>
    /// Set when a battle launch begins; PopRoutine clears the map's quest selection only while this
    /// is still false.
    /// </summary>
    private bool mMatchStart = false;
    
    /// <summary>
    /// Guards against double input: set when a battle launch, a back press or a roster push starts,
    /// and cleared in OnFocus, in OnMatchStart, or when the trainer warning aborts a roster push.
    /// </summary>
    private bool mInTransition;

	/// <summary>
	/// Filled by GenerateWrestlerCount; PopulatePrepPanel uses the player count to split the flat
	/// wrestler list into player and opponent slots.
	/// </summary>
	int mPlayerWrestlerCount;
	int mOppWrestlerCount;

	/// <summary>
	/// Snapshot of StateData.PlayerWrestlers taken at push time, or null if every slot was empty
	/// then.
	/// </summary>
	WrestlerItem[] mPreviousPlayerWrestlers;
	BoostsController mBoostController;

	//these exist to allow us to have a selection pool (pull from standard roster if none)
	private List<WrestlerItem> mWrestlerExclusiveSelects;

    /// <summary>
    /// GetWrestlerListForPrep sets this to true on each call; OnClickStartBattle and CanGoIntoFight
    /// refuse to proceed while it is false.
    /// </summary>
    private bool mQuestReqsMet;

	/// <summary>
	/// Slot scripts indexed by fixed positions in the OnClickManage handlers; the Quest setter
	/// resets them to null.
	/// </summary>
	PVEPrepScreenWrestlerSlot[] mSlotScripts;

	public QuestData Quest
	{
		get
		{
			return m_Quest;
		}
		set
		{
			// Every assignment, even of the same quest, discards the cached slot scripts and blade
			// lists, so PopulateBlades or RefreshBlades rebuild them through CreateBlades.
			m_Quest = value;
			mSlotScripts = null;
            playerBlades = null;
            opponentBlades = null;
		}
	}

    /// <summary>
    /// Set only in PushRoutine from the optional feud flag; it decides which branch most methods
    /// take.
    /// </summary>
    public bool isFactionFeud { get; private set; }

	public bool InTransition
	{
		get { return mInTransition; }
		set { mInTransition = value; }
	}

	public int PlayerWrestlerCount
	{
		get 
		{
			return mPlayerWrestlerCount;
		}
	}

	public PVEPrepScreenWrestlerSlot[] slotScripts
	{
		get
		{
			return mSlotScripts;
		}
	}


	[SerializeField]
	GameObject PlayerCharacterBladeGrid;
	[SerializeField]
	GameObject OpponentCharacterBladeGrid;

	/// <summary>
	/// Player and opponent blade components in slot order, created by CreateBlades under the two
	/// grids above; a null list means the blades still have to be created.
	/// </summary>
	public List<CharacterBladeScript> playerBlades;
	List<CharacterBladeScript> opponentBlades;

    /// <summary>
    /// Replaces both serialized RPS advantage prefab references with whatever the prefab manager
    /// returns; because of the as cast, a result that is not a GameObject leaves the field null.
    /// </summary>
    protected override void Awake()
    {
        base.Awake();

        RPSAdvantagePrefab = LORNETIASingleton<LORNETIAPrefabManager>.Instance.FixPrefab(RPSAdvantagePrefab, false) as GameObject;

        RPSAdvantagePrefab_lowres = LORNETIASingleton<LORNETIAPrefabManager>.Instance.FixPrefab(RPSAdvantagePrefab_lowres, false) as GameObject;
    }

	
	/// <summary>
	/// Allocates the loot lists only on the first call; later calls keep the existing lists, so
	/// PopulatePVEPrep can clear and refill them in place.
	/// </summary>
	public override void Setup()
	{
		if (mLootRewardLists == null)
		{
			mLootRewardLists = new List<ItemTileScript>[LOOT_LIST_COUNT];
			for (int i = 0; i < LOOT_LIST_COUNT; i++)
			{
				if (mLootRewardLists[i] == null)
				{
					mLootRewardLists[i] = new List<ItemTileScript>();
				}
			}
		}
	}
	
	public override System.Collections.IEnumerator PushRoutine(ScreenInfo info)
	{
        // The snapshot is taken before any branch below edits StateData.PlayerWrestlers, so
        // PopRoutine can put the earlier lineup back if the player leaves without fighting.
        RememberPreviousWrestlers();
        // Cancels any loot cycling coroutines still running from an earlier visit.
        StopSwitchLootPrizeCoroutines();

        isPVE = true;
        if (info.KeyExists(infoIsPVE))
        {
            isPVE = info.TryGet<bool>(infoIsPVE);
        }

        isFactionFeud = false;
        if (info.KeyExists(infoIsFactionFeud))
        {
            isFactionFeud = info.TryGet<bool>(infoIsFactionFeud);
        }
       
        // Both PVE and feud visits switch PVP mode off; a push with neither flag leaves IsPVP
        // unchanged and fills nothing in this method.
        if (isFactionFeud || isPVE)
        {
            Singleton<PlayerInfoScript>.Instance.StateData.IsPVP = false;
        }

		mMatchStart = false;

		// Reset on every push; null means the player picks from the standard roster rather than
		// from a restricted pool.
		mWrestlerExclusiveSelects = null;

		if (isPVE)
        { 
            // The value given here is replaced by PopulatePVEPrep through its out parameter before
            // anything reads it.
            List<WrestlerItem> requests = new List<WrestlerItem>();

            QuestData newQuest = info.Get<QuestData>(infoQuest);

            if (newQuest.League.IsFightCard)
            {
                //the player selects from the fight card's pool
                FightCard currentFightcard = Singleton<FightCardManager>.Instance.GetFightCardOfLeagueID(newQuest.League.ID);
                // For fight-card quests the selectable pool is a copy of the card's wrestler list,
                // so later changes to this list do not touch the card.
                mWrestlerExclusiveSelects = new List<WrestlerItem>(currentFightcard.Wrestlers);
                Label_Reward.text = LORNETIALocalization.Get("!!FC_REWARD");
            }
            else
            {
                Label_Reward.text = LORNETIALocalization.Get("!!ONE_TIME_REWARD");
            }

            // The active quest is set before PopulatePVEPrep because CreateBlades sizes the blades
            // from StateData.CurrentActiveQuest.
            Singleton<PlayerInfoScript>.Instance.StateData.SetActiveQuest(newQuest, newQuest.League);
            PopulatePVEPrep(newQuest, out requests);
        }

        else if(isFactionFeud)
        {
			// Feud visit: the pool is limited to the roster wrestlers that the player's member in
			// the alliance matchup owns.
			currentFactionFeud = Singleton<FactionFeudManager>.Instance.curFactionFeud;

			// Set Reward Tier text
			Label_Reward.text = string.Empty;

			// Limit Wrestler Selection based on current  list
			if (Singleton<FactionFeudManager>.Instance != null && Singleton<FactionFeudManager>.Instance.curAllianceMatchup != null &&
			    Singleton<FactionFeudManager>.Instance.curAllianceMatchup.members.Length > 0)
			{
				// Only members flagged isPlayer build a pool; if several carry the flag the last
				// one wins, because each assignment replaces the list, and if none does the pool
				// stays null.
				FactionFeudMember[] members = Singleton<FactionFeudManager>.Instance.curAllianceMatchup.members;
				foreach (FactionFeudMember member in members)
				{
					if (member.isPlayer)
					{
						List<WrestlerItem> ffWrestlerItemRefs = new List<WrestlerItem>();
						foreach (WrestlerItem item in Singleton<PlayerInfoScript>.Instance.SaveData.ResourcesData.Wrestlers)
                        {
                            // Roster items are matched to the member by Form.ID; null roster
                            // entries are skipped.
                            if (item != null && member.ContainWrestler(item.Form.ID))
                            {
								ffWrestlerItemRefs.Add(item);
							}
						}
						mWrestlerExclusiveSelects = ffWrestlerItemRefs;
					}
				}
			}

			// Captured here so RedrawFactionFeudData can detect a later change of feud state.
			lastKnownState = Singleton<FactionFeudManager>.Instance.curState;

            // The wrestler to attack may be absent; PopulateFFPrep then falls back to
            // StateData.OpponentWrestler when that is still a feud wrestler.
            WrestlerItem ret = info.Get<WrestlerItem>(infoWrestlerToAttack);

            PopulateFFPrep(ret);
        }

        WPAnalyticsManager.Instance.TriggerInterstitialForLeanPlum("trigger.interstitial_prep", string.Empty, string.Empty);

		// Both events go to the same handler; PopRoutine removes exactly these two, so pushes and
		// pops must stay paired or the handler ends up subscribed twice.
		Singleton<PlayerInfoScript>.Instance.SaveData.ResourcesData.onWrestlerUpdated += OnWrestlerUpdated;
		Singleton<ICMultiplayer>.Instance.onEvoWrestler += OnWrestlerUpdated;

        return base.PushRoutine (info);
	}

	/// <summary>
	/// Switches the map camera off at once; OnClickBack switches it on again for visits without
	/// feud data.
	/// </summary>
	void DelayHideMapCam()
	{
		Singleton<MapCylinderController>.Instance.MapCam.enabled = false;
	}

	public override void PostPush()
	{
		DelayHideMapCam();
		base.PostPush();
	}

	public override IEnumerator PopRoutine()
	{
		// Restoring happens first so leaving without a fight reverts the lineup edits made on this
		// screen.
		RestorePreviousWrestlers();
		StopSwitchLootPrizeCoroutines();

		// mMatchStart is false when the player backs out, so the map forgets the selected quest;
		// after a launch the selection is kept.
		if (!mMatchStart)
		{
			Singleton<MapCylinderController>.Instance.QuestSelected = false;
		}
        
        // The feud flag in the shared state is cleared on every pop, whatever mode the visit used.
        Singleton<PlayerInfoScript>.Instance.StateData.IsFactionFeud = false;

		Singleton<PlayerInfoScript>.Instance.SaveData.ResourcesData.onWrestlerUpdated -= OnWrestlerUpdated;
		Singleton<ICMultiplayer>.Instance.onEvoWrestler -= OnWrestlerUpdated;

		return base.PopRoutine();
	}

	/// <summary>
	/// Runs each time the screen regains focus, such as after the roster or opponent selection
	/// screen closes, so the lineup chosen there gets pruned and redrawn.
	/// </summary>
	public override void OnFocus()
	{
		mInTransition = false;

		// GetWrestlerListForPrep also edits StateData.PlayerWrestlers, so this call alone can null
		// out slots that became invalid while the screen was hidden.
		List<WrestlerItem> wrestlers = GetWrestlerListForPrep();
		OpponentTalentScore = SetTalentScore(wrestlers);
        if (isPVE)
        {
            PopulatePrepPanel(wrestlers);
			DisplayEquippedConsumables();
        }

		base.OnFocus();

		// Cleared after base.OnFocus; ShowFactionFeudOppSelection and OnRPSInfoPressed set it
		// before pushing their popups.
		PreventTweens = false;

		if (LORNETIASingleton<TopMenuController>.HasInstance)
		{
			LORNETIASingleton<TopMenuController>.Instance.UpdateTopIconSprite(MenuType.FightModal);
		}

		// Feud visits are redrawn through RedrawFactionFeudData, which can close the screen
		// instead.
		if(currentFactionFeud != null)
		{
			RedrawFactionFeudData();
		}
	}


	public override void OnLostFocus()
	{
		base.OnLostFocus();
	}

	/// <summary>
	/// Defaults to 1v1; PVP always means 3v3 whatever the quest, otherwise the quest supplies both
	/// sizes, so the feud path, which passes null outside PVP, gets 1 and 1.
	/// </summary>
	public static void GetWrestlerCount(QuestData quest, out int Player, out int Opponent) 
    {
        Player = Opponent = 1;
        if (Singleton<PlayerInfoScript>.Instance.StateData.IsPVP) {
			Player = Opponent = 3;
		} 
        else if (quest != null) {
			Player = quest.PlayerTeamSize;
			Opponent = quest.GetOpponentWrestlerCount ();
		}
    }
    
	/// <summary>
	/// The ID is tried as a stable first, then as a wrestler, then as a trainer-count requirement,
	/// and the first match decides the text; a null or empty ID, or an ID that matches none,
	/// returns an empty string.
	/// </summary>
	public static string GetRequirementText(string stableOrWrestlerID)
	{
		if (string.IsNullOrEmpty(stableOrWrestlerID))
		{
			return string.Empty;
		}
		
		EraAndStableData stable = DataManager<EraAndStableDataManager, EraAndStableData>.Instance.GetData(stableOrWrestlerID);
		WrestlerData wrestler = DataManager<WrestlerDataManager, WrestlerData>.Instance.GetData(stableOrWrestlerID);

		int trainerRequirementCount = -1; 
		trainerRequirementCount = TrainerDataManager.GetRequiredTrainerCountForMatch (stableOrWrestlerID);
		
		// Stable names that contain "GROUP_CLASS" use their "_SPRITE" localization key, so the
		// label shows the sprite form instead of the plain name.
		if (stable != null)
		{
			// Determine either sprite/full text
			if (stable.Name.IndexOf ("GROUP_CLASS") != -1) { // sprite text
				return LORNETIALocalization.Get(stable.Name + "_SPRITE");
			} else {
				return LORNETIALocalization.Get(stable.Name);
			}
		}
		else if (wrestler != null)
		{
			return LORNETIALocalization.Get(wrestler.Name);
		}
		else if (trainerRequirementCount > 0)
		{
			// Example: a required count of 2 replaces the "<count>" token in the localized text
			// with "2".
			string trainerText = LORNETIALocalization.Get("!!TRAINER_REQUIRED_IN_QUESTMAP");
			trainerText = trainerText.Replace("<count>", trainerRequirementCount.ToString());

			return trainerText;
		}

		return string.Empty;
	}
	
	/// <summary>
	/// Keeps the consumable button's player count in step with the counts this screen uses.
	/// </summary>
	void GenerateWrestlerCount(QuestData quest)
	{
		GetWrestlerCount(quest, out mPlayerWrestlerCount, out mOppWrestlerCount);
		consumableButton.playerWrestlerCount = mPlayerWrestlerCount;
	}

	public void PopulatePVPPrep(QuestData quest, WPOpponentData selectedOpponent)
	{
        //populate state data player wrestlers 
        if (selectedOpponent == null)
            selectedOpponent = Singleton<PVPHubController>.Instance.SelectedOpponent;
        
        // When no opponent is passed in, falls back to the hub's selected opponent and then to its
        // revenge opponent.
        if (selectedOpponent == null)
            selectedOpponent = Singleton<PVPHubController>.Instance.RevengeOpponent;

		// The active quest comes from the last tournament entry, not from the quest argument.
		PVPTournamentEntry pte = ICMultiplayer.lastActiveTournamentEntry;
		
		Singleton<PlayerInfoScript>.Instance.StateData.SetActiveQuest(pte.Quest, pte.Quest.League);
        Singleton<PlayerInfoScript>.Instance.StateData.IsPVP = true;

        List<WrestlerItem> wrestlers = Singleton<PlayerInfoScript>.Instance.SaveData.MultiplayerData.OffensiveSS;
        
        // Copies the offensive lineup slot by slot; that list must not be longer than
        // StateData.PlayerWrestlers.
        for (int i = 0; i < wrestlers.Count; ++i)
        {
            Singleton<PlayerInfoScript>.Instance.StateData.PlayerWrestlers[i] = wrestlers[i];
        }
        Singleton<FrontEndWrestlerController>.Instance.UnloadWrestlerModel(1);

		//now populate the opponent wrestlers
		Singleton<PlayerInfoScript>.Instance.StateData.PVPOpponent = selectedOpponent;
		// The opponent side is filled by the loop below once a quest is given.
		Singleton<PlayerInfoScript>.Instance.StateData.OpponentWrestlers.Initialize();

        if (quest != null)
        {
			GenerateWrestlerCount(quest);
	
			// Five opponent slots are visited: a slot is filled only when it is inside the quest's
			// opponent count and the opponent has data for it, and every other slot is set to
			// null; in feud mode slots inside the range keep their earlier value.
			for (int i = 0; i < 5; ++i)
	        {
				if (i < mOppWrestlerCount && selectedOpponent.wrestlerData.Length > i)
				{
                    if (!isFactionFeud)
                        Singleton<PlayerInfoScript>.Instance.StateData.OpponentWrestlers[i] = new WrestlerItem(selectedOpponent.wrestlerData[i], MiscParams.PVPAILevel);
                } 
                else 
                {
					Singleton<PlayerInfoScript>.Instance.StateData.OpponentWrestlers[i] = null;
				}
			}
			// Setting Quest here, after the counts, throws away the blade lists so they are
			// rebuilt at the PVP size.
			Quest = quest;

	        // Passing true makes OnMatchCommit rebuild the prep list and redraw the panel.
	        OnMatchCommit(true, null);
        }

        UpdateRPSFX();
	}
    
    public void PopulatePVEPrep(QuestData quest, out List<WrestlerItem> wrestlers)
    {
        // A fresh five-slot opponent array on every call keeps opponents of an earlier quest from
        // leaking into this one.
        Singleton<PlayerInfoScript>.Instance.StateData.OpponentWrestlers = new WrestlerItem[5];
        Singleton<PlayerInfoScript>.Instance.StateData.OpponentWrestlers.Initialize();

        Singleton<PlayerInfoScript>.Instance.StateData.IsFactionFeud = false;
        // The opponent line-up and fight-card state are rebuilt on every prep. Setting Quest also
        // drops the blade lists, so they are rebuilt for the new match size.
        if (quest != null)
        {
            // For regular quests, opponents are built from the quest's loadouts: SetLoadout gives
            // the single OpponentWrestler and SetLoadouts fill the slots by index; a null loadout
            // leaves its slot empty, and at most five loadouts fit the array.
            if (!quest.League.IsFightCard)
            {
                currentFightCard = null;
                //build opponent wrestlers from LOADOUT DATA
                WrestlerItem opponent = BuildOpponentWrestler(quest.SetLoadout);
                Singleton<PlayerInfoScript>.Instance.StateData.OpponentWrestler = opponent;

                for (int i = 0; i < quest.SetLoadouts.Count; i++)
                {
                    if (quest.SetLoadouts[i] != null)
                    {
                        WrestlerItem wrestler = BuildOpponentWrestler(quest.SetLoadouts[i]);
                        Singleton<PlayerInfoScript>.Instance.StateData.OpponentWrestlers[i] = wrestler;
                    }
                }
                Singleton<PlayerInfoScript>.Instance.StateData.IsFightCard = false;
			}
			else
			{
				// For fight cards the whole StateData is replaced by the card's own state for this
				// quest, so the opponent array built above is discarded.
				currentFightCard = Singleton<FightCardManager>.Instance.GetFightCardOfLeagueID(quest.League.ID);

				MapNodeTemplateData ocCard = null;
				
				ocCard = Singleton<LeagueManager>.Instance.GetLeagueMapTemplateData(quest.League.ID,0);
								
				if (currentFightCard.Opponents.ContainsKey(quest.ID))
				{
					// Takes the card's opponent list for this quest when it has one.
					wrestlers = currentFightCard.Opponents[quest.ID];
				}
				Singleton<PlayerInfoScript>.Instance.StateData = currentFightCard.BuildGameStateData(quest);
			}
			Quest = quest;
        }

		// The out list is always replaced here by the prep list, player slots first and then
		// opponent slots.
		GenerateWrestlerCount(quest);
		wrestlers = GetWrestlerListForPrep();
        PopulatePrepPanel(wrestlers);


		//populate the reward loot boxes
		FightCard fc = null;
		FightCardLootData flootdata = null;
		
		// Fight-card loot is used only when this is a fight card and the UIManager's FightCard_V2
		// flag is on; otherwise the quest's own weights tables drive the loot boxes.
		bool useFightCardLoot = (currentFightCard != null) && Singleton<UIManager>.Instance.FightCard_V2 == true;

		if(useFightCardLoot && quest.League != null && quest.League.IsFightCard)
		{
            flootdata = Singleton<FightCardManager>.Instance.GetFightCardLootData(Quest, out fc);
        }

		RewardEntry[] regularRewardWeights = null; //these always exist
		GachaWeightTable ocRewardWeights = null; //these are unique to offcards

		//loot box (TOP 3) - icons.
		for (int j = 0; j < LOOT_LIST_COUNT; ++j)
		{
			// Each box loses its old tiles and child objects before it is refilled.
			mLootRewardLists[j].Clear();
			mLootRoots[j].transform.DestroyAllChildren();
		
			regularRewardWeights = null;
			
			if (!useFightCardLoot)
			{
                // Without fight-card loot, box j shows table j: the loop stops at the first index
                // past the last table, and a null table leaves that box empty.
                if (j >= Quest.WeightsTables.Count)
                {
                    break;
                }
				
                ocRewardWeights = Quest.WeightsTables[j];
				if (ocRewardWeights == null)
					continue;

                regularRewardWeights = ocRewardWeights.TopRewards;
            }
			else if (flootdata != null && fc != null)
			{
				// With fight-card loot, the rewards depend on the card's opponent talent for this
				// quest and on the box index.
				regularRewardWeights = flootdata.GetAllPossibleRewards(fc.GetOpponentTalent(quest.ID), j);
			}

			GameObject tileRootGO = UnityExtensions.InstantiateAsChild(mLootRoots[j], UIPrefabs.GetPrefab("all_item_tile"));
			ItemTileScript tileScript = tileRootGO.GetComponent<ItemTileScript>();
			if (tileScript != null)
            {
				// Only entry 0 of the reward array is shown, so each list gets at most one tile
				// here.
				tileScript.Populate(regularRewardWeights[0], ItemNumberOrientation.Overlapping, -1, null); 
				mLootRewardLists[j].Add(tileScript);
			}
		}
		
		//loot box (ONE TIME) - icons.	
		FightCard fightCard = Singleton<FightCardManager>.Instance.GetFightCardOfLeagueID(Quest.League.ID);
		// One-time reward: fight cards take it from the reward tier, other quests from
		// GuaranteedDrop.
		if(fightCard != null)
		{
			FightCardRewardsData rewardTier = fightCard.GetRewardTier();
			int index = 0;
			int end = fightCard.League.Quests.Count;
			
			// Finds this quest's position in the league by reference; the last match wins, and
			// index stays 0 if the quest is missing.
			for(int i = 0; i < end; i ++)
			{
				if(fightCard.League.Quests[i] == this.Quest)
				{
					index = i;
				}
			}

			if(index < rewardTier.Items.Length)
			{
				// An ArgumentException while building or showing the entry is swallowed, which
				// leaves the one-time box empty.
				try
				{
					RewardEntry entry = new RewardEntry(rewardTier.Items[index].stringID, null, null, -1, false);
					GameObject tileRootGO = UnityExtensions.InstantiateAsChild(mOneTimeLootRoot, UIPrefabs.GetPrefab("all_item_tile"));
					ItemTileScript tileScript = tileRootGO.GetComponent<ItemTileScript>();
					
					if (tileScript != null)
					{
						tileScript.Populate(entry, ItemNumberOrientation.Overlapping, -1, null); 
					}
				}
				catch(ArgumentException)
				{}
			}

			int difficulty = Singleton<PlayerInfoScript>.Instance.SaveData.PlayerData.GetGameDifficulty();
			int starCount;
			Singleton<PlayerInfoScript>.Instance.SaveData.PVEProgressionData.GetQuestStarCount(difficulty, Quest, out starCount);

			// A star count above zero means the one-time reward was already earned: the check mark
			// shows and the tile is dimmed. Example: 2 stars give check on and alpha 0.5, while 0
			// stars give check off and alpha 1.
			bool isStarCountValid = (starCount > 0);
			oneTimeEarnedCheck.SetActive(isStarCountValid);
			mOneTimeLootRoot.GetComponent<CanvasGroup>().alpha = (!isStarCountValid) ? 1f : 0.5f;
		}
		else if(Quest.GuaranteedDrop != null)
		{
			// Same display as the fight-card branch, with the quest's GuaranteedDrop as the
			// reward.
			GameObject tileRootGO = UnityExtensions.InstantiateAsChild(mOneTimeLootRoot, UIPrefabs.GetPrefab("all_item_tile"));
			ItemTileScript tileScript = tileRootGO.GetComponent<ItemTileScript>();
			
			if (tileScript != null)
			{
				tileScript.Populate(Quest.GuaranteedDrop, ItemNumberOrientation.Overlapping, -1, null); 
			}
			
			int difficultyIndex = Singleton<PlayerInfoScript>.Instance.SaveData.PlayerData.GetGameDifficulty();
			int starCount;
			Singleton<PlayerInfoScript>.Instance.SaveData.PVEProgressionData.GetQuestStarCount(difficultyIndex, Quest, out starCount);

			bool isStarCountValid = (starCount > 0);
			oneTimeEarnedCheck.SetActive(isStarCountValid);
			mOneTimeLootRoot.GetComponent<CanvasGroup>().alpha = (!isStarCountValid) ? 1f : 0.5f;
		}

		UpdateRPSFX();
		DisplayEquippedConsumables();
	}

    public void ShowFactionFeudOppSelection()
    {
        // Freezes this screen's tweens, looks up which opponent member the player has claimed, and
        // queues the opponent selection screen in wrestler-selection mode for that member.
        this.PreventTweens = true;
		string playerID = Singleton<FactionFeudManager>.Instance.curOpponentMatchup.GetMemberIDClaimedByMemberID(Singleton<PlayerInfoScript>.Instance.SaveData.PlayerData.ID);
		
		UIScreen.ScreenInfo screenInfo = new UIScreen.ScreenInfo();
		screenInfo.Add("data", Singleton<FactionFeudManager>.Instance.curOpponentMatchup);
		screenInfo.Add("memberID", playerID);
		screenInfo.Add("mode", FactionFeudOpponentSelectionController.DisplayMode.WrestlerSelection);
		Singleton<UIManager>.Instance.QueuePush("frontEnd_factionFeud_opponentSelection", screenInfo);
    }

	public void PopulateFFPrep(WrestlerItem item)
	{
        
        // Both sides start from fresh five-slot arrays; the player's slot 0 is filled again later
        // by GetWrestlerListForPrep from the current roster wrestler.
        Singleton<PlayerInfoScript>.Instance.StateData.OpponentWrestlers = new WrestlerItem[5];
        Singleton<PlayerInfoScript>.Instance.StateData.OpponentWrestlers.Initialize();

        Singleton<PlayerInfoScript>.Instance.StateData.PlayerWrestlers = new WrestlerItem[5];

        Singleton<PlayerInfoScript>.Instance.StateData.IsFactionFeud = true;

        // Feud matches run under a fixed quest ID with no league.
        Singleton<PlayerInfoScript>.Instance.StateData.SetActiveQuest(DataManager<QuestDataManager, QuestData>.Instance.GetData("Q_Book_1_A_001"), null);

        for (int i = 0; i < Singleton<PlayerInfoScript>.Instance.StateData.OpponentWrestlers.Length; ++i)
        {
            Singleton<PlayerInfoScript>.Instance.StateData.OpponentWrestlers[i] = null;
        }

        // A given opponent is turned into a feud-owned item and becomes both slot 0 and
        // OpponentWrestler; without one, the previous OpponentWrestler is reused only if it is
        // still a feud wrestler.
        if (item != null)
        {
            item = BreakFFWrestlerRef(item);

            Singleton<PlayerInfoScript>.Instance.StateData.OpponentWrestlers[0] = item;
            Singleton<PlayerInfoScript>.Instance.StateData.OpponentWrestler = item;
        }
        else if (Singleton<PlayerInfoScript>.Instance.StateData.OpponentWrestler != null && Singleton<PlayerInfoScript>.Instance.StateData.OpponentWrestler.InFactionFeud)
        {
            Singleton<PlayerInfoScript>.Instance.StateData.OpponentWrestlers[0] 
            = BreakFFWrestlerRef(Singleton<PlayerInfoScript>.Instance.StateData.OpponentWrestler);
        }

        // Opponent selection is needed when there is no OpponentWrestler, when slot 0 is empty, or
        // when the slot 0 wrestler has under 1 HP or is defeated; that last case also empties slot
        // 0.
        bool openOpponentSelect = false;
        
        //no usable opponent wrestler, so open the opponent selection
        if (Singleton<PlayerInfoScript>.Instance.StateData.OpponentWrestler == null)
        {
            openOpponentSelect = true;
        }

        if (Singleton<PlayerInfoScript>.Instance.StateData.OpponentWrestlers.Length < 1)
        {
            openOpponentSelect = true;
        }
        else if (Singleton<PlayerInfoScript>.Instance.StateData.OpponentWrestlers[0] == null)
        {
            openOpponentSelect = true;
        }
        else if (Singleton<PlayerInfoScript>.Instance.StateData.OpponentWrestlers[0].CurrentHP < 1 || Singleton<PlayerInfoScript>.Instance.StateData.OpponentWrestlers[0].isDefeatedFF())
        {
            openOpponentSelect = true;
            Singleton<PlayerInfoScript>.Instance.StateData.OpponentWrestlers[0] = null;
        }

        // A null quest gives 1v1 outside PVP.
        GenerateWrestlerCount(null);

		List<WrestlerItem> wrestlers = GetWrestlerListForPrep();
		PopulatePrepPanel(wrestlers);
        
        // Shows the claimed member's uninjured and total wrestler counts, for example 3 uninjured
        // out of 5 as "3/5" after the localized label.
        string playerID = Singleton<FactionFeudManager>.Instance.curOpponentMatchup.GetMemberIDClaimedByMemberID(Singleton<PlayerInfoScript>.Instance.SaveData.PlayerData.ID);
        var playerMembers = Singleton<FactionFeudManager>.Instance.curOpponentMatchup.GetMemberByID(playerID);
        if (playerMembers != null)
        {
            var unInjureWrestlerCount = playerMembers.GetUninjuredWrestlerCount();
            var totalWrestlerCount = playerMembers.GetTotalWrestlerCount();

            if (val_FeudSuperStars != null)
                val_FeudSuperStars.text = String.Concat(LORNETIALocalization.Get("!!SUPERSTARS"), " ", 
                (unInjureWrestlerCount).ToString(), 
                    "/", (totalWrestlerCount).ToString());
        }
		
		// Feud visits hide the loot boxes and show the feud wrestler selection instead.
		if(LootRoot != null)
		{
			LootRoot.SetActive(false);
		}
		
		if(FeudWrestlerSelectionRoot != null)
		{
			FeudWrestlerSelectionRoot.SetActive(true);
		}

		UpdateRPSFX();
		DisplayEquippedConsumables();

		UpdateStartButtonStatus();

        // The first time an opponent is missing, the selection screen opens; after that, the start
        // button is only disabled.
        if (openOpponentSelect && !shownFFOppSelPopup)
        {
            shownFFOppSelPopup = true;
            ShowFactionFeudOppSelection();
            
        }
        else if(openOpponentSelect)
        {
            StartButton.GetComponent<Button>().interactable = false;
        }

        // RefreshFFWrestler can call PopulateFFPrep again when the matchup holds a different HP;
        // the second pass stops there because the new item comes from the matchup with matching
        // HP.
        RefreshFFWrestler();

        // Runs after the refresh so the button state reflects the final lineup.
        if (!CanGoIntoFight())
        {
            StartButton.GetComponent<Button>().interactable = false;
        }
	}

    /// <summary>
    /// Compares the opponent in slot 0 with the matchup's copy, found by Form.ID; if the HP values
    /// differ, the matchup copy replaces the slot and the whole feud prep is rebuilt. The opponent
    /// matchup and the claimed member must exist whenever slot 0 is filled.
    /// </summary>
    public void RefreshFFWrestler()
    {
        var oppWrestler = Singleton<PlayerInfoScript>.Instance.StateData.OpponentWrestlers[0];
        if (oppWrestler != null)
        {
            string playerID = Singleton<FactionFeudManager>.Instance.curOpponentMatchup.GetMemberIDClaimedByMemberID(Singleton<PlayerInfoScript>.Instance.SaveData.PlayerData.ID);
            var playerMembers = Singleton<FactionFeudManager>.Instance.curOpponentMatchup.GetMemberByID(playerID);
            var wrestler = playerMembers.Find(oppWrestler.Form.ID);

            if (wrestler != null && wrestler.CurrentHP != oppWrestler.CurrentHP)
            {
				WrestlerItem newRef = BreakFFWrestlerRef(wrestler);

				Singleton<PlayerInfoScript>.Instance.StateData.OpponentWrestlers[0] = newRef;
				Singleton<PlayerInfoScript>.Instance.StateData.OpponentWrestler = newRef;

                PopulateFFPrep(newRef);
            }
           
        }
    }
	
	/// <summary>
	/// Prefers the matchup member's own item for this Form.ID; when there is no matchup or no
	/// match, it builds a fresh item from the base wrestler data with the second argument 0, copies
	/// the HP and marks the item as a locked-skin feud wrestler, so later HP edits do not reach
	/// refWrestler.
	/// </summary>
	public WrestlerItem BreakFFWrestlerRef(WrestlerItem refWrestler)
	{
        if (Singleton<FactionFeudManager>.Instance.curOpponentMatchup != null)
        {
            string playerID = Singleton<FactionFeudManager>.Instance.curOpponentMatchup.GetMemberIDClaimedByMemberID(Singleton<PlayerInfoScript>.Instance.SaveData.PlayerData.ID);
            var playerMembers = Singleton<FactionFeudManager>.Instance.curOpponentMatchup.GetMemberByID(playerID);
            var wrestler = playerMembers.Find(refWrestler.Form.ID);

            if (wrestler != null)
                return wrestler;
        }

		WrestlerItem newWrestlerRef = new WrestlerItem(DataManager<WrestlerDataManager, WrestlerData>.Instance.GetData(refWrestler.Form.ID), 0);
		newWrestlerRef.SetCurrentHP(refWrestler.CurrentHP);
        newWrestlerRef.InFactionFeud = true;
        newWrestlerRef.IsSkinLocked = true;
        return newWrestlerRef;
	}

	/// <summary>
	/// Cross-fades endlessly through the tiles of one loot list, one visible at a time; _wait
	/// delays the first fade, and every later fade waits StayDuration.
	/// </summary>
	IEnumerator SwitchLootPrize(List<ItemTileScript> _list, float _wait = 0f)
	{
		int count = 0;
		float FadeDuration = 0.2f;
		float StayDuration = 4; // Wait time after a fade

		CanvasGroup canvas = null;
		CanvasGroup canvas_next = null;

		Transform animGo = null;
		Transform animGo_next = null;
		
		// Waits frame by frame until the second tile has a CanvasGroup, so the list needs at least
		// two tiles.
		while(canvas == null)
		{
			canvas = _list[1].gameObject.GetComponentInChildren<CanvasGroup>();
			
			yield return null;
		}

		// Only the first tile starts visible.
		for ( int i = 0; i < _list.Count; i++)
		{
			canvas = _list[i].gameObject.GetComponentInChildren<CanvasGroup>();
			
			canvas.alpha = (i == 0) ? 1 : 0;
		}

		// count walks the list in a circle: with three tiles the fades go 0 to 1, 1 to 2, then 2
		// back to 0.
		while (true)
		{
			canvas = _list[count].gameObject.GetComponentInChildren<CanvasGroup>();
			animGo = canvas.gameObject.transform;

			++count;
			if (count >= _list.Count) count = 0;
			canvas_next = _list[count].gameObject.GetComponentInChildren<CanvasGroup>();
			animGo_next = canvas_next.gameObject.transform;

			yield return new WaitForSeconds(_wait);

			float totaltime = 0;
			float delayedTime = 0;
			
			while (canvas_next.alpha < 1)
			{
				totaltime += Time.deltaTime;
				// The incoming tile stays hidden for the first half of FadeDuration and then
				// rises: with FadeDuration 0.2, alpha is 0 until 0.1 s, 0.5 at 0.2 s and 1 at 0.3
				// s, which ends the loop.
				delayedTime = Mathf.Clamp((totaltime / FadeDuration) - 0.5f, 0f, 1f);

				// The outgoing tile loses alpha at 1/(0.1 s) per second and shrinks to scale 0 by
				// 0.1 s, while the incoming tile's scale follows mLootScaleCurve at its own alpha,
				// clamped at 0.
				canvas.alpha -= Time.deltaTime / (FadeDuration * 0.5f);
				canvas_next.alpha = delayedTime;

				float scaleUpAmount = Mathf.Max(0f, mLootScaleCurve.Evaluate(delayedTime));
				float scaleDownAmount = Mathf.Max(0f, 1f - (totaltime / (FadeDuration * 0.5f)));

				animGo.localScale = new Vector3(scaleDownAmount, scaleDownAmount, 1);
				animGo_next.localScale = new Vector3(scaleUpAmount, scaleUpAmount, 1);
				
				yield return null;
			}

			_wait = StayDuration;
		}
	}

	/// <summary>
	/// Draws every blade from the flat list and refreshes talent, link bonuses and boost counts;
	/// the list must put the player slots first, as GetWrestlerListForPrep does.
	/// </summary>
	void PopulatePrepPanel(List<WrestlerItem> wrestlers)
	{
		UpdateStartButtonStatus();
		PopulateMatchInfo();

		// Heal options: regular PVE shows them on both sides, fight cards on neither, and faction
		// feud only on opponent blades, because the loop below turns them off for the player side.
		bool isFightCard = (Quest != null && Quest.League.IsFightCard);
		
		bool healAll = true;

        if (isFightCard) healAll = false;
        if (isFactionFeud) healAll = true;

		for (int i = 0; i < wrestlers.Count; i++)
		{
			bool healOption = healAll;
			bool isOpponent = false;
			if (i > mPlayerWrestlerCount -1)
			{
				isOpponent = true;
			}
			if (isFactionFeud == true && isOpponent == false)
			{
				healOption = false;
			}
			// Flat index to blade slot: with 2 player slots, index 3 is opponent slot 1.
			int slot = !isOpponent ? i : i - mPlayerWrestlerCount;
	
			PopulateBlades(wrestlers[i], slot, isOpponent, healOption);

			// The repair tutorial starts for a player wrestler whose missing HP crosses the
			// warning threshold, only while heal options show and the tutorial block is not
			// complete.
			if (healOption && MisaFen.Singleton<TutorialController>.Instance.IsBlockComplete("Meta_v2_Repair") == false)
			{
				WrestlerItem w = wrestlers[i];
				if (w != null && isOpponent == false && IsHealthWarningRequired(w.GetCurrentHP(), w.HP))
				{
					MisaFen.Singleton<TutorialController>.Instance.StartTutorialBlock("Meta_v2_Repair");
				}
			}

		}

		UpdateLinks();
		EnableMapCanvas(false);

		//update the opponent talent score
		OpponentTalentScore = SetTalentScore(wrestlers);


        // Each GetWrestlerList call runs GetWrestlerListForPrep again, which prunes StateData once
        // more.
        WrestlerItem[] playerWrestlers = GetWrestlerList(false);
        WrestlerItem[] opponentWrestlers = GetWrestlerList(true);
        Singleton<LinkBonusController>.Instance.UpdateLinkBonuses(playerWrestlers, opponentWrestlers);
        // The last argument is true for fight-card and feud matches.
        Singleton<BoostController>.Instance.UpdatePreviewBoosts(playerWrestlers, opponentWrestlers, (isFightCard || isFactionFeud));

        // Sums the boosts of each filled slot per side; the opponent side passes true as the
        // second argument.
        int boostCount = 0;
        for (int i = 0; i < playerWrestlers.Length; i++)
        {
            if (playerWrestlers[i] != null)
            {
                boostCount += Singleton<BoostController>.Instance.GetBoostCountOfWreslter(playerWrestlers[i]);
            }
        }
        // SetBoostCount changes labels only for the player side, so the opponent call below
        // updates no label.
        SetBoostCount(playerWrestlers, false, boostCount);

        int boostCountOpp = 0;
        for (int i = 0; i < opponentWrestlers.Length; i++)
        {
            if (opponentWrestlers[i] != null)
            {
                boostCountOpp += Singleton<BoostController>.Instance.GetBoostCountOfWreslter(opponentWrestlers[i], true);
            }
        }
        SetBoostCount(opponentWrestlers, true, boostCountOpp);
    }

	/// <summary>
	/// For each non-null wrestler in _pls, finds the blades on the same side that show the same
	/// Form.ID and passes them the preview buff counts for that wrestler's group; side index 0 is
	/// the player and 1 the opponent.
	/// </summary>
	public static void UpdateLinkAndTrainerIcons(PVEPrepScreenWrestlerSlot[] _slots, bool _isOpponent, WrestlerItem[] _pls)
	{
		int index = 0; // 0 is player
		bool haveMultiBoosts = false;
		
		if (_isOpponent == true)
		{
			index = 1;
		}
		
		if(_pls != null)
		{
			for (int i = 0; i < _pls.Length; i++)
			{
				if (_pls[i] == null)
				{
					continue;
				}
				
				foreach(var slot in _slots)
				{
					if (slot == null)
					{
						continue;
					}
					
					if(_isOpponent != slot.IsOpponent)
					{
						continue;
					}
					
					int trainerBuffCount = 0;
					int totalBuffCount = 0;
					
					// If we match the wrestler and if we have link buffs
					if(slot.Wrestler != null && slot.Wrestler.Form.ID == _pls[i].Form.ID)
                    {
                        IEnumerable<BuffData> buffs = MisaFen.Singleton<BoostController>.Instance.GetPreviewBuffs(index, _pls[i].Form.GroupID);
                        if (buffs != null)
                        {
                            foreach(BuffData b in buffs)
                            {
                                ++totalBuffCount;
                                if (b.Source == BuffData.BuffSource.Trainer)
                                {
                                    ++trainerBuffCount;
                                }
                            }
                        }
                        
						// Latches true once any matched wrestler has a buff that is not from a
						// trainer, and stays true for every later blade in this call. Example: a
						// first wrestler with 2 trainer buffs and 1 other buff sets it, so a
						// second wrestler with only trainer buffs still receives true.
						if(haveMultiBoosts == false && totalBuffCount > trainerBuffCount)
						{
							haveMultiBoosts = true;
						}
						
						slot.UpdateBoostsFX(trainerBuffCount, haveMultiBoosts);
					}
				}
			}
		}
	}

    /// <summary>
    /// Counts only the trainer-sourced preview buffs for the wrestler's group on the given side; no
    /// buffs give 0.
    /// </summary>
    public static int GetBuffCountFromTrainers(WrestlerItem _w, bool _isOpponent)
    {
        int iSide = 0; // 0 is player
        if (_isOpponent) iSide = 1;

        int trainerBuffCount = 0;
        IEnumerable<BuffData> buffs = MisaFen.Singleton<BoostController>.Instance.GetPreviewBuffs(iSide, _w.Form.GroupID);
        if (buffs != null)
        {
            foreach (BuffData b in buffs)
            {
                if (b.Source == BuffData.BuffSource.Trainer)
                {
                    ++trainerBuffCount;
                }
            }
        }
        return trainerBuffCount;
    }

	public List<WrestlerItem> GetWrestlerListForPrep()
	{
		bool isFightCard = (Quest != null && Quest.League.IsFightCard);

		// In PVE a feud wrestler left in slot 0 is dropped.
		if (isPVE 
            && Singleton<PlayerInfoScript>.Instance.StateData.PlayerWrestlers[0] != null 
            && Singleton<PlayerInfoScript>.Instance.StateData.PlayerWrestlers[0].InFactionFeud == true)
		{
			Singleton<PlayerInfoScript>.Instance.StateData.PlayerWrestlers[0] = null;
		}
		
		// Outside PVP, an empty slot 0 receives the current roster wrestler, but only when the
		// quest has no per-slot requirements, that wrestler is not already in the lineup, and its
		// feud status fits the mode: it must be a feud wrestler during feud visits and must not be
		// one during PVE.
		if (!Singleton<PlayerInfoScript>.Instance.StateData.IsPVP && Singleton<PlayerInfoScript>.Instance.StateData.PlayerWrestlers[0] == null) 
        {
		    if(Quest == null || (Quest != null && Quest.QuestRequirements == null))
		    {			
			    WrestlerItem defaultWrestler = Singleton<PlayerInfoScript>.Instance.SaveData.ResourcesData.GetCurrentWrestler();
			    int index = System.Array.IndexOf(Singleton<PlayerInfoScript>.Instance.StateData.PlayerWrestlers,defaultWrestler);
                bool isWrestlerOutOfFF = !defaultWrestler.InFactionFeud && this.isFactionFeud;
                bool excludeWrestlerInFF = defaultWrestler.InFactionFeud && this.isPVE;
			    if (index < 0 && isWrestlerOutOfFF == false && excludeWrestlerInFF == false)
			    {
				    Singleton<PlayerInfoScript>.Instance.StateData.PlayerWrestlers[0] = Singleton<PlayerInfoScript>.Instance.SaveData.ResourcesData.GetCurrentWrestler();
			    }
		    }
	    }

		//make defensive copy
		WrestlerItem[] tempWrestlerArray;
		WrestlerItem[] refWrestlerArray;
        // With a restricted pool the candidates come from the pool, otherwise from a copy of the
        // current lineup; tempWrestlerArray starts empty and receives only the candidates that
        // meet the requirements.
        if (mWrestlerExclusiveSelects != null)
        {
           tempWrestlerArray = new WrestlerItem[mWrestlerExclusiveSelects.Count];
           refWrestlerArray = mWrestlerExclusiveSelects.ToArray();
        }
        else
        {
            tempWrestlerArray = new WrestlerItem[Singleton<PlayerInfoScript>.Instance.StateData.PlayerWrestlers.Length];
            refWrestlerArray = new WrestlerItem[Singleton<PlayerInfoScript>.Instance.StateData.PlayerWrestlers.Length];
            Singleton<PlayerInfoScript>.Instance.StateData.PlayerWrestlers.CopyTo(refWrestlerArray, 0);
        }
		
        // In faction feud, or FC, remove all the injured wrestlers
		if (isFactionFeud || isFightCard)
		{
			// Same value as PlayerWrestlers.Length.
			int ffTotal = Singleton<PlayerInfoScript>.Instance.StateData.PlayerWrestlers.Count();
			
			for (int x = 0; x < ffTotal; x++)
			{
                if (Singleton<PlayerInfoScript>.Instance.StateData.PlayerWrestlers[x] != null)
                {
                    if (Singleton<PlayerInfoScript>.Instance.StateData.PlayerWrestlers[x].CurrentHP < 1 || Singleton<PlayerInfoScript>.Instance.StateData.PlayerWrestlers[x].IsInjured())
                    {
					    Singleton<PlayerInfoScript>.Instance.StateData.PlayerWrestlers[x] = null;
					}
				}
			}
		}
		
        int pLength = Singleton<PlayerInfoScript>.Instance.StateData.PlayerWrestlers.Length;

		// Drops wrestlers that are outside the restricted pool, fight-card wrestlers outside a
		// fight card, and injured wrestlers inside one; a kept wrestler nulls any later slot with
		// the same SSGroup ID, so the earliest slot wins: [A1, B, A2] becomes [A1, B, null].
		for(int i = 0; i < pLength; ++i)
		{
			if(Singleton<PlayerInfoScript>.Instance.StateData.PlayerWrestlers[i] != null)
			{
				if((mWrestlerExclusiveSelects != null && !mWrestlerExclusiveSelects.Contains(Singleton<PlayerInfoScript>.Instance.StateData.PlayerWrestlers[i])) // not on the list
                    || (Singleton<PlayerInfoScript>.Instance.StateData.PlayerWrestlers[i].InFightCard && !isFightCard)                          // on fight card, not in fight card
                    || (isFightCard && Singleton<PlayerInfoScript>.Instance.StateData.PlayerWrestlers[i].IsInjured()) ) // injured within fight card
				{
					Singleton<PlayerInfoScript>.Instance.StateData.PlayerWrestlers[i] = null;
				}
				else
				{
					//ensure there are no duplicate wrestler_groups
					//replace with null if so
					for(int j = i+1; j < pLength; ++j)
					{
						if(Singleton<PlayerInfoScript>.Instance.StateData.PlayerWrestlers[j] != null 
                            && Singleton<PlayerInfoScript>.Instance.StateData.PlayerWrestlers[i].Form.SSGroup.ID == Singleton<PlayerInfoScript>.Instance.StateData.PlayerWrestlers[j].Form.SSGroup.ID)
						{
							Singleton<PlayerInfoScript>.Instance.StateData.PlayerWrestlers[j] = null;
						}
					}
				}
			}
		}

        // Working copy of the first five slots; PlayerWrestlers needs at least five entries.
        WrestlerItem[] emptyRefWrestlerArray = new WrestlerItem[5];
		for (int i = 0; i < emptyRefWrestlerArray.Length; ++i)
		{
			emptyRefWrestlerArray[i] = Singleton<PlayerInfoScript>.Instance.StateData.PlayerWrestlers[i];
		}

        // Reset here on every call.
        mQuestReqsMet = true;
        //if quest has specified wrestlers that can participate - clear null out all the wrestlers
		if(!Singleton<PlayerInfoScript>.Instance.StateData.IsPVP && !MisaFen.Singleton<PlayerInfoScript>.Instance.StateData.IsFactionFeud && Quest != null && Quest.QuestRequirements != null)
		{
			for (int i = 0; i < emptyRefWrestlerArray.Length; ++i)
			{
				emptyRefWrestlerArray[i] = null;
			}

            //add on the ones that fit the requirements
            for (int i = 0; i < tempWrestlerArray.Length; ++i)
            {
				// Positional: candidate i can fill only slot i. Example: requirements [R0, null]
				// and candidates [X, Y] where X fails R0 give [null, Y]. Feud and fight-card
				// wrestlers are never taken here.
				WrestlerItem tempWrestler = refWrestlerArray[i];
				
				//dont use any wrestlers if they are in an active feud or fight card
				if (tempWrestler == null || tempWrestler.InFactionFeud == true || tempWrestler.InFightCard == true)
					continue; 
				
                if (Quest != null && Quest.QuestRequirements.Length > i
                    && Quest.QuestRequirements[i] != null)
                {
                    if (tempWrestler.CanHeFightThisMatch(Quest.QuestRequirements[i]))
                    {
                        tempWrestlerArray[i] = tempWrestler;
                    }
                }
                else
                {
                    tempWrestlerArray[i] = tempWrestler;
                }
            }
			
			for(int i = 0; i < emptyRefWrestlerArray.Length; ++i)
			{
                if (i < tempWrestlerArray.Length)
                {
                    emptyRefWrestlerArray[i] = tempWrestlerArray[i];
                }
			}
		}

		// Each kept entry is swapped for the roster's item of the same GroupID, so the lineup
		// refers to roster objects rather than pool or older copies; if the roster has no such
		// group, the slot becomes null.
		for(int i = 0; i < emptyRefWrestlerArray.Length; ++i)
		{
			if (emptyRefWrestlerArray[i] != null) 
            {     
                emptyRefWrestlerArray[i] = Singleton<PlayerInfoScript>.Instance.SaveData.ResourcesData.GetWrestlerBySSGroupID(emptyRefWrestlerArray[i].Form.GroupID);
			}
		}

        List<WrestlerItem> wrestlers = new List<WrestlerItem>();

        // With a quest, slots at or past the team size are cleared, the first five slots are
        // written back to StateData, and the list becomes the player slots followed by the
        // opponent slots. Example: a 2v3 quest gives [P0, P1, O0, O1, O2].
        if (Quest != null)
        {
            for (int i = Quest.PlayerTeamSize; i < emptyRefWrestlerArray.Length; ++i)
            {
                emptyRefWrestlerArray[i] = null;
            }

			for (int i = 0; i < emptyRefWrestlerArray.Length; ++i)
			{
				Singleton<PlayerInfoScript>.Instance.StateData.PlayerWrestlers[i] = emptyRefWrestlerArray[i];
			}

			//add the player wrestlers
			for (int i = 0; i < Quest.PlayerTeamSize; ++i)
			{
				wrestlers.Add(emptyRefWrestlerArray[i]);
			}

			// The opponent count must not exceed the length of StateData.OpponentWrestlers.
			int opponentCount = Quest.GetOpponentWrestlerCount();
			//add the opponent wrestlers
			for (int i = 0; i < opponentCount; ++i)
			{
				wrestlers.Add(Singleton<PlayerInfoScript>.Instance.StateData.OpponentWrestlers[i]);
			}

        }
        else if (isFactionFeud)
        {
            // Only add the player wrestler and the opponent
            wrestlers.Add(emptyRefWrestlerArray[0]);
            // A feud visit with no quest gives a two-entry list; with neither a quest nor a feud
            // the list is empty.
            wrestlers.Add(Singleton<PlayerInfoScript>.Instance.StateData.OpponentWrestlers[0]);
        }

		return wrestlers;
	}

	/// <summary>
	/// Only during the first-time flow: starts the stadium tutorial when either backstage block is
	/// still incomplete.
	/// </summary>
	public void PopulateMatchInfo()
	{
		if(TutorialController.Instance.IsFTUEComplete() == false)
		{
			if(TutorialController.Instance.IsBlockComplete("Backstage1_2") == false || TutorialController.Instance.IsBlockComplete("Backstage1") == false)
			{
				MisaFen.Singleton<TutorialController>.Instance.StartTutorialIfPrevStateComplete("Backstage1_stadium");
			}
		}

	}

	void DisplayRequiredInfo(int slot)
	{
        var w = UnityExtensions.Find<PVEPrepScreenWrestlerSlot>(slotScripts, (m) => {
            return m.Slot == slot + 1;
        });

        if (Quest.QuestRequirements != null && Quest.QuestRequirements.Length > slot - 1)
        {
            w.ShowRequiredInfo(Quest.QuestRequirements[slot - 1]);
        }
	}
	
	/// <summary>
	/// The checks run in this order: transition and requirement guards, an expired fight card, an
	/// incomplete lineup, an already defeated feud opponent, and injured player wrestlers; each
	/// failing check shows its message and stops the start.
	/// </summary>
	public void OnClickStartBattle()
	{
		if (mInTransition) { return; }
        if (mQuestReqsMet == false) { return; }

		if(currentFightCard != null && currentFightCard.GetTimeRemaining() <= 0)
		{
			Singleton<SimplePopupController>.Instance.ShowMessage(LORNETIALocalization.Get("!!LEAGUE_END"), LORNETIALocalization.Get("!!FC_EVENT_ENDED_DESC"));
			return;
		}

        if (!CanGoIntoFight())
        {
            Singleton<SimplePopupController>.Instance.ShowMessage(string.Empty, LORNETIALocalization.Get("!!ERR_NEED_BOOK_WRESTLERS"));
			LORNETIASoundPlayer.Instance.PlayErrorSound();
            return;
        }

		GameStateData stateData = Singleton<PlayerInfoScript>.Instance.StateData;
		QuestData activeQuest = stateData.CurrentActiveQuest;

		// Feud matches always field one player wrestler; other modes use the game's player
		// wrestler count.
		int playerWrestlerCount = 1;

		if (isFactionFeud)
		{
			playerWrestlerCount = 1;
		}
		else
		{
			playerWrestlerCount = WPGame.GetPlayerWrestlerCount();	
		}

        if (isFactionFeud && stateData.OpponentWrestlers[0] != null && stateData.OpponentWrestlers[0].isDefeatedFF())
        {
            // A feud opponent already marked defeated blocks the start.
            string headerMsg = "LOC: Wrestler Already Defeated!";
            string bodyMsg = "LOC: Select a wrestler with more health then 0!";
            Singleton<SimplePopupController>.Instance.ShowMessage(headerMsg, bodyMsg);
            return;
        }

		// Empty slots are skipped; any injured wrestler among the counted slots stops the start.
		for(int i = 0; i < playerWrestlerCount; ++i)
		{
			if(stateData.PlayerWrestlers[i] == null)
				continue;
			
			if(stateData.PlayerWrestlers[i].IsInjured())
			{
				string strErr = LORNETIALocalization.Get("!!PRE_MATCH_WRESTLER_INJURED");
				string strErrDesc = LORNETIALocalization.Get("!!PRE_MATCH_WRESTLER_INJURED_DESC");
				
				Singleton<SimplePopupController>.Instance.ShowMessage(strErr, strErrDesc);
				LORNETIASoundPlayer.Instance.PlayErrorSound();
				return;
			}
		}
		
		// Dropping the snapshot before any later early return keeps the chosen lineup even if a
		// tutorial or warning stops the launch and the player then leaves.
		ForgetPreviousWrestlers();

		for(int i = 0; i < playerWrestlerCount; ++i)
		{
			if(stateData.PlayerWrestlers[i] != null)
			{
				// Stores each filled slot as the current roster wrestler for that index.
				Singleton<PlayerInfoScript>.Instance.SaveData.ResourcesData.SetCurrentWrestler(stateData.PlayerWrestlers[i], i);
			}
		}

		bool hasQuestBonus;
		QuestBonusType bonusQuestType = QuestBonusType.None;
		string bonusData = string.Empty;
		// The quest bonus is looked up only for non-PVP, non-feud matches; otherwise it stays
		// None.
		if(Singleton<PlayerInfoScript>.Instance.StateData.IsPVP == false && isFactionFeud == false)
		{
			activeQuest.League.GetBonusStatus(out hasQuestBonus, out bonusQuestType, out bonusData);
		}
		
		stateData.ActiveQuestBonus = bonusQuestType;

        // Each conditional tutorial is checked only while its UIManager flag is on; the first one
        // that starts a tutorial stops the launch here.
        if(Singleton<UIManager>.Instance.LevelUpCondTutorial == true && CheckLevelUpTutorial() == true)
        {
            return;
        }
        else if(Singleton<UIManager>.Instance.EnhanceCondTutorial == true && CheckEnhanceTutorial() == true)
        {
            return;
        }
		else if (Singleton<UIManager>.Instance.AbiUpgCondTutorial == true && CheckAbilityTutorial() == true)
		{
			return;
		}
		else if (Singleton<UIManager>.Instance.GearEquipCondTutorial == true && CheckGearTutorial() == true)
		{

			return;
		}
		
		// True means a warning popup is showing; its continue button runs WarningContinueCallback,
		// which repeats the launch steps below.
		if(CheckForWarningMessage(stateData.PlayerWrestlers, stateData.OpponentWrestlers, delegate(){ WarningContinueCallback(); }))
			return;

        mMatchStart = true;
		StopSwitchLootPrizeCoroutines();
		
		WPAnalyticsManager.Instance.TrackBattleStart();
		
		// Stays set until OnFocus or OnMatchStart clears it, which blocks repeated presses.
		mInTransition = true;
		
		// PVP first asks the server through MatchStart and loads on success; PVE and fight cards
		// go through sLoadBattleScene, and feud matches through sLoadBattleSceneFF.
		if(Singleton<PlayerInfoScript>.Instance.StateData.IsPVP)
		{
			MatchStart();
		}
		else if(isFactionFeud == false)
		{
			LoadBattleScene();
		}
		else
		{
			sLoadBattleSceneFF();
		}

	}

	/// <summary>
	/// Repeats the final launch steps of OnClickStartBattle after the player confirms a warning;
	/// both copies need to change together.
	/// </summary>
	void WarningContinueCallback()
	{
		mMatchStart = true;
		StopSwitchLootPrizeCoroutines();
		
		WPAnalyticsManager.Instance.TrackBattleStart();
		
		mInTransition = true;
		
		if(Singleton<PlayerInfoScript>.Instance.StateData.IsPVP)
		{
			MatchStart();
		}
		else if(isFactionFeud == false)
		{
			LoadBattleScene();
		}
		else
		{
			sLoadBattleSceneFF();
		}
	}
	
	void WarningcancelCallback()
	{
		
	}

    /// <summary>
    /// Starts cycling only for lists with more than one tile, staggered by 1.5 s per list index, so
    /// list 2 waits 3 s before its first fade.
    /// </summary>
    void StartSwitchLootPrizeCoroutines()
    {
		for (int i = 0; i < mLootRewardLists.Length; ++i)
		{
			if (mLootRewardLists[i].Count > 1)
			{
				mLootPrizeCoroutines.Add(StartCoroutine(SwitchLootPrize(mLootRewardLists[i], 1.5f*i)));
			}
		}
	}

	/// <summary>
	/// Stops every cycling coroutine started here and empties the tracking list.
	/// </summary>
	void StopSwitchLootPrizeCoroutines()
	{
		foreach (Coroutine coroutine in mLootPrizeCoroutines)
		{
			StopCoroutine(coroutine);
		}

		mLootPrizeCoroutines.Clear();
	}
	
	/// <summary>
	/// Initialized inline, so it exists before Setup runs and StopSwitchLootPrizeCoroutines can be
	/// called on the first push.
	/// </summary>
	List<Coroutine> mLootPrizeCoroutines = new List<Coroutine>();

	
	/// <summary>
	/// Applies HP values from a list of dictionaries with ID and CurrentHP, only in feud mode;
	/// entry i is compared only with player slot i, and the HP changes only when the IDs match.
	/// </summary>
	public void ConfirmWrestlerHealthFF(List<object> wrestler_list)
	{
		if(isFactionFeud)
        {
			for (int i = 0; i < wrestler_list.Count; i++)
			{
				var dat = (Dictionary<string, object>)wrestler_list[i];
				string id = TFUtils.LoadString(dat, "ID");
				int currentHP = TFUtils.LoadInt(dat, "CurrentHP");
				
				if(id == Singleton<PlayerInfoScript>.Instance.StateData.PlayerWrestlers[i].Form.ID)
				{
					Singleton<PlayerInfoScript>.Instance.StateData.PlayerWrestlers[i].CurrentHP = currentHP;
				}
			}
		}
	}

	/// <summary>
	/// Error handler for a failed match start; sends the player back to the home menu.
	/// </summary>
	public static void MatchStartErrorHandle()
	{
		MisaFen.Singleton<BottomMenuController>.Instance.BackToHomeMenu();
	}

	/// <summary>
	/// Builds the text for a start-match error: for -2112 it joins the given book, difficulty,
	/// league and quest into a message, and any other code yields "Error " plus the code, for
	/// example "Error -5".
	/// </summary>
	public static string MatchStartError(int errorCode, string book_id, int difficulty, string league_id, string quest_id)
	{
		switch(errorCode)
		{
		case -2112: // SERVER_LOCKED_QUEST_EXCEPTION
			return "Quest " + book_id + " " + difficulty + " " + league_id + " " + quest_id + " is locked";
		default:
			{
				string message = "Error " + errorCode;
				return message;
			}
		}
	}

	/// <summary>
	/// Compacts the lineup, fills empty slots up to the team size, records the wrestler IDs and
	/// HPs, then either sends a StartMatch request or, before the first-time flow is complete,
	/// hands control to the tutorial sequence.
	/// </summary>
	public static void sLoadBattleScene(QuestData quest)
	{
		WrestlerItem[] ref_pls = Singleton<PlayerInfoScript>.Instance.StateData.PlayerWrestlers;
		// Moves the filled slots to the front: [null, A, null, B] becomes [A, B, null, null].
		List<WrestlerItem> pls = ref_pls.FindAll(w => !(w == null));
		for (int i = 0; i < Singleton<PlayerInfoScript>.Instance.StateData.PlayerWrestlers.Length; ++i)
        {
			Singleton<PlayerInfoScript>.Instance.StateData.PlayerWrestlers[i] = (i < pls.Count) ? pls[i] : null;
		}

        // Slots inside the team size are filled: slot 0 falls back to the current roster wrestler,
        // and outside fight cards other empty slots take the next roster wrestler whose ID is not
        // chosen yet; slots past the team size become null.
        List<string> wrestlerGroups = new List<string>();
        for (int i = 0; i < Singleton<PlayerInfoScript>.Instance.StateData.PlayerWrestlers.Length; ++i)
        {
            WrestlerItem w = null;
            if (i < quest.PlayerTeamSize)
            {
                w = Singleton<PlayerInfoScript>.Instance.StateData.PlayerWrestlers[i];
                //if the first slot is empty, use current wrestler		
                if (w == null && i == 0)
                {
                    w = Singleton<PlayerInfoScript>.Instance.SaveData.ResourcesData.GetCurrentWrestler();
                }
                
				// If it's not the first, and not in a FC, use the nth wrestler
				if (w == null &&  quest.League.IsFightCard == false)
				{
					w = Singleton<PlayerInfoScript>.Instance.SaveData.ResourcesData.GetNthWrestler(wrestlerGroups);
				}
                        
                // Actually save the wrestler to current slot
                if (w != null)
                {
                    wrestlerGroups.Add(w.Form.ID);
                    if (i == 0)
                        Singleton<PlayerInfoScript>.Instance.SaveData.ResourcesData.SetCurrentWrestler(w);
                }
            }
            Singleton<PlayerInfoScript>.Instance.StateData.PlayerWrestlers[i] = w;
        }

		// Opponent slots past the quest's opponent count are cleared.
		for (int i = quest.GetOpponentWrestlerCount(); i < Singleton<PlayerInfoScript>.Instance.StateData.OpponentWrestlers.Length; ++i)
		{
			Singleton<PlayerInfoScript>.Instance.StateData.OpponentWrestlers[i] = null;
		}

		// Fight cards send only as many wrestlers as were actually placed; every slot below
		// numWrestlers must be filled, because its Form.ID is read.
		int numWrestlers = WPGame.GetPlayerWrestlerCount();
		if (quest.League != null && quest.League.IsFightCard)
		{
			numWrestlers = wrestlerGroups.Count();
		}
		int[] playerHPs = new int[numWrestlers];
		List<string> IDs = new List<string>();
		for (int i = 0; i < numWrestlers; ++i)
        {
			WrestlerItem w = Singleton<PlayerInfoScript>.Instance.SaveData.ResourcesData.GetWrestler(Singleton<PlayerInfoScript>.Instance.StateData.PlayerWrestlers[i].Form.ID);
			if (w != null)
			{
				playerHPs[i] = w.GetCurrentHP();
				IDs.Add(w.Form.ID);
			}
		}
		
        #region Backstage1_v2
        // After the first-time flow the server must accept the match; before it, progress is
        // updated locally.
        if (TutorialController.Instance.IsFTUEComplete() == true)
        {
            string matchTypeString = "pve";
            string league_id = "Default";
            string book_id = "Default";
            int difficulty = 0;

            string quest_id = "Unknown";
            List<string> consumableIDs = new List<string>(); // Send empty

            // PVP requests keep the placeholder book, league, quest and difficulty values and send
            // no consumables; PVE requests send the quest's IDs, the difficulty and the cleaned
            // list of selected consumables.
            if (Singleton<PlayerInfoScript>.Instance.StateData.IsPVP)
            {
                matchTypeString = "pvp";
            }
            else
            {
                quest_id = quest.ID;
                if(quest.League != null)
                {
					league_id = quest.League.ID;
					if(quest.League.BookID != string.Empty && quest.League.BookID != null)
					{
						book_id = quest.League.BookID;
					}
                }
                difficulty = Singleton<PlayerInfoScript>.Instance.SaveData.PlayerData.GetGameDifficulty();
                
                ConsumableSelectionManager.CleanSelectedConsumables();
                consumableIDs.AddRange(Singleton<PlayerInfoScript>.Instance.SaveData.PlayerData.SelectedConsumableIDs);
            }

            TFServerOp op = Multiplayer.Multiplayer.StartMatch(Singleton<SessionManager>.Instance.theSession, IDs.ToArray(),  matchTypeString, book_id, difficulty, league_id, quest_id, consumableIDs.ToArray(), null);
            // Blocks until the START_MATCH reply arrives; the handler returns true on both paths.
            Singleton<ICMultiplayer>.Instance.BlockTillMessage(ICMPMessageType.START_MATCH,
               (ICMPMessageType messageType) =>
               {
                   ICMessageResponse messageResp = Singleton<ICMultiplayer>.Instance.GetMessageResponse(messageType);

                   // A negative error code shows the server error popup, whose handler returns to
                   // the home menu, and no scene loads.
                   if(messageResp.errorCode < 0)
                   {
                       Singleton<SimplePopupController>.Instance.ShowServerErrorMessage(LORNETIALocalization.Get("!!ERROR_MATCH_START"), 
						MatchStartError(messageResp.errorCode, book_id, difficulty, league_id, quest_id),
						messageResp.errorCode.ToString(), MatchStartErrorHandle, null);
                       return true;
                   }
                   
                   // The scene loads only after the black fade finishes, with the input lock
                   // forced open first.
                   Singleton<ScreenFadeController>.Instance.ShowBlackFade( delegate(){
                       InputLock.ForceUnlock();
                       MisaFen.LORNETIASingleton<MisaFen.SceneFlowManager>.Instance.LoadBattleScene(); } );

                   // On success the quest is added to the completed list, removed from the new
                   // lists together with its league, and the map is set as the return location.
                   var stateData = MisaFen.Singleton<PlayerInfoScript>.Instance.SaveData;
                   int currentDifficulty = stateData.PlayerData.SelectedDifficulty;
                   WPPVEProgressionData pveProg = stateData.PVEProgressionData;
				   pveProg.AddQuestToCompList(currentDifficulty, MisaFen.Singleton<PlayerInfoScript>.Instance.StateData.CurrentActiveQuest, 0);
				  
				   pveProg.RemoveQuestFromNewList(currentDifficulty, MisaFen.Singleton<PlayerInfoScript>.Instance.StateData.CurrentActiveQuest, "new");
				   pveProg.RemoveLeagueFromNewList(currentDifficulty, MisaFen.Singleton<PlayerInfoScript>.Instance.StateData.CurrentActiveQuest.League, "new");
                   				   
				   SceneFlowManager.Instance.SetReturnLocation(SceneFlowManager.ReturnLocation.Map);

                   if (!Singleton<PlayerInfoScript>.Instance.StateData.IsPVP)
                   {
                       Singleton<PlayerInfoScript>.Instance.SaveData.PVEProgressionData.LastActiveQuest = Singleton<PlayerInfoScript>.Instance.StateData.CurrentActiveQuest.ID;
                   }

                   return true;
               },
               op);
                op.Execute();

			// Saves right after the request is sent, before the reply arrives.
			Singleton<PlayerInfoScript>.Instance.SaveWP();
        }


        #endregion

        else
        {			
            // The first-time path records the rank XP before the match and updates progress
            // without a server call.
            Singleton<PlayerInfoScript>.Instance.SaveData.PlayerData.PreMatchRankXP = Singleton<PlayerInfoScript>.Instance.SaveData.PlayerData.RankXP;

			var stateData = MisaFen.Singleton<PlayerInfoScript>.Instance.SaveData;
            int currentDifficulty = stateData.PlayerData.SelectedDifficulty;
            WPPVEProgressionData pveProg = stateData.PVEProgressionData;
			pveProg.AddQuestToCompList(currentDifficulty, MisaFen.Singleton<PlayerInfoScript>.Instance.StateData.CurrentActiveQuest, 0);
				  
			pveProg.RemoveQuestFromNewList(currentDifficulty, MisaFen.Singleton<PlayerInfoScript>.Instance.StateData.CurrentActiveQuest, "new");
			pveProg.RemoveLeagueFromNewList(currentDifficulty, MisaFen.Singleton<PlayerInfoScript>.Instance.StateData.CurrentActiveQuest.League, "new");
                   				   
			SceneFlowManager.Instance.SetReturnLocation(SceneFlowManager.ReturnLocation.Map);
            Singleton<PlayerInfoScript>.Instance.SaveData.PVEProgressionData.LastActiveQuest = Singleton<PlayerInfoScript>.Instance.StateData.CurrentActiveQuest.ID;

            PVEPrepScreenController meta0playbtn = Singleton<UIManager>.Instance.GetScreen<PVEPrepScreenController>();
            if (meta0playbtn != null)
            {
                // Only the listed first-time quest IDs start the battle sequence, each waiting for
                // its own tutorial block; other quest IDs load nothing in this method.
                if (Singleton<UIManager>.Instance.FTUE_V2)
                {
                    switch (Singleton<PlayerInfoScript>.Instance.StateData.CurrentActiveQuest.ID)
                    {
                        case "Q_FTUE_001":
                            meta0playbtn.LoadBattleSceneSequenceInFTUE("Meta1_v2");
                            break;
                        case "Q_FTUE_002":
                            meta0playbtn.LoadBattleSceneSequenceInFTUE("Meta2_v2");
                            break;
                        case "Q_FTUE_003":
                            meta0playbtn.LoadBattleSceneSequenceInFTUE("Meta3_v2");
                            break;
                    }
                }
                else
                {
                    switch (Singleton<PlayerInfoScript>.Instance.StateData.CurrentActiveQuest.ID)
                    {
                        case "Q_FTUE_001":
                            meta0playbtn.LoadBattleSceneSequenceInFTUE("Backstage1_2");
                            break;
                        case "Q_FTUE_003":
                            meta0playbtn.LoadBattleSceneSequenceInFTUE("Backstage2");
                            break;
                    }
                }
            }
        }

		// Writes the HP values read from the roster items back onto the lineup wrestlers.
		for (int i = 0; i < numWrestlers; ++i)
		{
			if (Singleton<PlayerInfoScript>.Instance.StateData.PlayerWrestlers[i] != null)
			{
				Singleton<PlayerInfoScript>.Instance.StateData.PlayerWrestlers[i].SetCurrentHP(playerHPs[i]);
			}
		}
	}

	public static void sLoadBattleSceneFF()
	{
		// A feud match always fields the current roster wrestler alone in slot 0; all other slots
		// are cleared.
		WrestlerItem playerWrestler = Singleton<PlayerInfoScript>.Instance.SaveData.ResourcesData.GetCurrentWrestler();
		Singleton<PlayerInfoScript>.Instance.StateData.PlayerWrestlers[0] = playerWrestler;

		for (int i = 1; i < Singleton<PlayerInfoScript>.Instance.StateData.PlayerWrestlers.Length; ++i)
        {
			Singleton<PlayerInfoScript>.Instance.StateData.PlayerWrestlers[i] = null;
		}
		
		int numWrestlers = 1;
		int[] playerHPs = new int[numWrestlers];
		List<string> IDs = new List<string>();
		for (int i = 0; i < numWrestlers; ++i)
		{
			WrestlerItem w = Singleton<PlayerInfoScript>.Instance.SaveData.ResourcesData.GetWrestler(Singleton<PlayerInfoScript>.Instance.StateData.PlayerWrestlers[i].Form.ID);
			if (w != null)
			{
				playerHPs[i] = w.GetCurrentHP();
				IDs.Add(w.Form.ID);
			}
		}

        if (TutorialController.Instance.IsFTUEComplete() == true)
        {
            List<string> consumableIDs = new List<string>(); // Send empty
            string matchTypeString =  "ff";
            string league_id = "Default";
            string book_id = "Default";
            int difficulty = 0;
            string quest_id = "Unknown";

            ConsumableSelectionManager.CleanSelectedConsumables();
            consumableIDs.AddRange(Singleton<PlayerInfoScript>.Instance.SaveData.PlayerData.SelectedConsumableIDs);
            // Copies the feud opponent's ID, talent, level, abilities and badges into an opponent
            // record with fixed names and rank deltas.
            WPOpponentData custom_opponent = new WPOpponentData();
            WrestlerItem ff_wrestler_ref = Singleton<PlayerInfoScript>.Instance.StateData.OpponentWrestler;
            custom_opponent.currentLeagueName = "Faction Feud";
            custom_opponent.talent = ff_wrestler_ref.Talent;
            custom_opponent.ID = ff_wrestler_ref.Form.ID;
            custom_opponent.numWrestlers = 1;
            custom_opponent.playerName = "Faction Feud";
            custom_opponent.rankpointLoseDelta = 100;
            custom_opponent.rankpointWinDelta = 100;
            custom_opponent.wrestlerData = new WPOpponentWrestlerData[1];
            WPOpponentWrestlerData wrestlerData = new WPOpponentWrestlerData();
            wrestlerData.ID = ff_wrestler_ref.Form.ID;
            wrestlerData.level = ff_wrestler_ref.Level;
            wrestlerData.cards = new WPOpponentItemInfo[ff_wrestler_ref.AbilitySet.Length];
            for (var i = 0; i < wrestlerData.cards.Length; i++)
            {
                WPOpponentItemInfo itemInfo = new WPOpponentItemInfo();
                itemInfo.ID = ff_wrestler_ref.AbilitySet[i].Form.ID;
                itemInfo.level = ff_wrestler_ref.AbilitySet[i].AbilityLevel;

                wrestlerData.cards[i] = itemInfo;
            }
            // A null badge leaves its entry null, so the badge array keeps the same length and
            // positions as BadgeSet.
            wrestlerData.badges = new WPOpponentItemInfo[ff_wrestler_ref.BadgeSet.Length];
            for (var i = 0; i < wrestlerData.badges.Length; i++)
            {
                if (ff_wrestler_ref.BadgeSet[i] != null)
                {
                    WPOpponentItemInfo itemInfo = new WPOpponentItemInfo();
                    itemInfo.ID = ff_wrestler_ref.BadgeSet[i].Form.ID;
                    itemInfo.level = ff_wrestler_ref.BadgeSet[i].BadgeLevel;

                    wrestlerData.badges[i] = itemInfo;
                }
            }
            custom_opponent.wrestlerData[0] = wrestlerData;
            
            TFServerOp op = Multiplayer.Multiplayer.StartMatch(Singleton<SessionManager>.Instance.theSession, IDs.ToArray(),  matchTypeString, book_id, difficulty, league_id, quest_id, consumableIDs.ToArray(), null);
            Singleton<ICMultiplayer>.Instance.BlockTillMessage(ICMPMessageType.START_MATCH,
               (ICMPMessageType messageType) =>
               {
                   ICMessageResponse messageResp = Singleton<ICMultiplayer>.Instance.GetMessageResponse(messageType);
                   // A missing response counts as an error and is reported with code 0.
                   if(messageResp == null || messageResp.errorCode < 0)
                   {
                       Singleton<SimplePopupController>.Instance.ShowServerErrorMessage(
                        LORNETIALocalization.Get("!!ERROR_MATCH_START"), 
						MatchStartError(messageResp == null ? 0 : messageResp.errorCode, String.Empty, -1, String.Empty, String.Empty),
						messageResp == null ? "0" : messageResp.errorCode.ToString(), MatchStartErrorHandle, null);

                       return true;
                   }
                   
                   Singleton<ScreenFadeController>.Instance.ShowBlackFade(
                       	 delegate() { 
						InputLock.ForceUnlock();
						MisaFen.LORNETIASingleton<MisaFen.SceneFlowManager>.Instance.LoadBattleScene(); } );
                   
                    return true;
               },
               op);
                op.Execute();
			// Saves right after the request is sent, as the PVE path does.
			Singleton<PlayerInfoScript>.Instance.SaveWP();
        }		
		for (int i = 0; i < numWrestlers; ++i)
		{
			if (Singleton<PlayerInfoScript>.Instance.StateData.PlayerWrestlers[i] != null)
			{
				Singleton<PlayerInfoScript>.Instance.StateData.PlayerWrestlers[i].SetCurrentHP(playerHPs[i]);
			}
		}
	}
    
    public void LoadBattleSceneSequenceInFTUE(string _ftue_block_id)
    {
        StartCoroutine(StartBattleSequenceInFTUE(_ftue_block_id));
    }

    /// <summary>
    /// Waits until the given tutorial block is complete and multiplayer traffic is no longer
    /// blocked, then unlocks input and loads the battle scene.
    /// </summary>
    IEnumerator StartBattleSequenceInFTUE(string _ftue_block_id)
    {
        while (!TutorialController.Instance.IsBlockComplete(_ftue_block_id))
        {
            yield return null;
        }
		
		while(ICMultiplayer.Instance.IsBlocked())
		{
			yield return null;
		}
		
		InputLock.ForceUnlock();
        MisaFen.LORNETIASingleton<MisaFen.SceneFlowManager>.Instance.LoadBattleScene();
    }
	
	/// <summary>
	/// Instance wrapper that starts the static load with this screen's Quest.
	/// </summary>
	public void LoadBattleScene()
	{
		sLoadBattleScene(Quest);
	}
	
	public static WrestlerItem BuildOpponentWrestler(QuestLoadoutData loadout)
    {
		WrestlerItem wrestler = new WrestlerItem(loadout);
		return wrestler;
	}

	/// <summary>
	/// One-based slot of the last pressed book button; GetCurrentRequirement and GetCurrentSSID
	/// subtract 1 from it.
	/// </summary>
	public int SelectedSlot;
	/// <summary>
	/// Opens the roster screen to pick a wrestler for a one-based slot; PVP lineups are fixed, so
	/// the press is ignored there.
	/// </summary>
	public void OnBookButtonPressed(int slot)
	{
		if(mInTransition) { return; }
        if(Singleton<PlayerInfoScript>.Instance.StateData.IsPVP) { return; }

        mInTransition = true;
		SelectedSlot = slot;

		// The exclusion list holds the other player slots' wrestlers, and the current slot's own
		// wrestler is added below.
		List<WrestlerItem> inTeam = GetWrestlerGroupToExclude(GetWrestlerListForPrep(),slot);

		int index = slot - 1;

		// Roster mode follows the match type: feud first, then fight card, otherwise PVE.
		var mode = !isFactionFeud ? (Quest.League.IsFightCard ? RosterInventoryController.MenuMode.FightCard : RosterInventoryController.MenuMode.PVE) : RosterInventoryController.MenuMode.FactionFeud;
		UIScreen.ScreenInfo info = new UIScreen.ScreenInfo();
		info.Add("Mode", mode.ToString());
		
		if(playerBlades[slot-1].Wrestler != null)
		{
			inTeam.Add(playerBlades[slot-1].Wrestler);
		}

		info.Add("AssignedSS", inTeam);
		if (Quest != null && Quest.QuestRequirements != null && Quest.QuestRequirements.Length > index)
        {
			string quest_ss_req = Quest.QuestRequirements[slot - 1];
			info.Add("RequiredSS", quest_ss_req);

			int trainerCountReq = TrainerDataManager.GetRequiredTrainerCountForMatch(quest_ss_req);

			// When the slot's requirement needs trainers and the player's level is below the level
			// tied to that count, a warning popup replaces the roster push and the transition flag
			// is cleared so the buttons work again.
			if (trainerCountReq > 0)
			{
				int minPlayerLevelReq = MiscParams.GetPlayerLevelForRequiredTrainerCount(trainerCountReq);
                
				if (MisaFen.Singleton<PlayerInfoScript>.Instance.SaveData.PlayerData.RankXpLevelData.mCurrentLevel < minPlayerLevelReq)
				{
					string rarityStr = LORNETIALocalization.Get("!!ROSTER_ENHANCE_RARITY_INFO");
					
					string warn_mess = LORNETIALocalization.Get("!!TRAINER_REQUIRED_WARNING_BODY");
					warn_mess = warn_mess.Replace("<ss_req>", rarityStr);
				
					Singleton<SimplePopupController>.Instance.ShowMessage(LORNETIALocalization.Get("!!TRAINER_REQUIRED_WARNING"),
                                                                          warn_mess,
                                                                          TrainerWarning_Callback,
                                                                          LORNETIALocalization.Get("!!BUTTON_OK"),
                                                                          SimplePopupController.PopupPriority.Normal,
                                                                          false,
                                                                          false,
                                                                          null);
					mInTransition = false;
					return;
				}
			}
        }
        
        info.Add("PlayerWrestlerCount", mPlayerWrestlerCount);
        info.Add("OppWrestlerCount", mOppWrestlerCount);

       
        // Passes the restricted pool, which is null when the standard roster applies.
        info.Add("wrestlers", mWrestlerExclusiveSelects);
        if(Singleton<PlayerInfoScript>.Instance.StateData.PlayerWrestlers.Length > index && Singleton<PlayerInfoScript>.Instance.StateData.PlayerWrestlers[index] != null)
        {
		    info.Add("Current", Singleton<PlayerInfoScript>.Instance.StateData.PlayerWrestlers[index].Form.ID);
        }
		
		Singleton<UIManager>.Instance.QueuePush(UIPrefabs.GetPrefab<UIScreen>("frontEnd_roster_default"), info);
	}

    void TrainerWarning_Callback()
    {
    }

	/// <summary>
	/// Unlike OnBookButtonPressed, this leaves out the selected slot's own wrestler.
	/// </summary>
	public List<WrestlerItem> GetCurrentExcludedSS()
	{
		return GetWrestlerGroupToExclude(GetWrestlerListForPrep(),SelectedSlot);
	}
	
	/// <summary>
	/// Returns the requirement of the selected slot as a one-element array, or null when that slot
	/// has none.
	/// </summary>
	public string[] GetCurrentRequirement()
	{
		int index = SelectedSlot - 1;
		if (Quest != null && Quest.QuestRequirements != null &&
		    Quest.QuestRequirements.Length > index &&
		    Quest.QuestRequirements[index] != null)
		{
			return new String[1] { Quest.QuestRequirements[index] };
		}
		
		return null;
	}
	
	public string GetCurrentSSID()
	{
		int index = SelectedSlot - 1;

        var len = Singleton<PlayerInfoScript>.Instance.StateData.PlayerWrestlers.Length;
        if (len > index && Singleton<PlayerInfoScript>.Instance.StateData.PlayerWrestlers[index] != null)
		{
			return Singleton<PlayerInfoScript>.Instance.StateData.PlayerWrestlers[index].Form.ID;
		}
		
		return null;
	}

	public void OnRPSInfoPressed()
	{
        PreventTweens = true;
        MisaFen.Singleton<UIManager>.Instance.QueuePush(UIPrefabs.GetPrefab<UIScreen>("all_rps_popup"), null);

	}
	
	public void WrestlerSelectBannerClosed()
	{
	
		
	}

	/// <summary>
	/// These handlers reach slot scripts by fixed indexes, so slotScripts must hold at least four
	/// entries when they run.
	/// </summary>
	public void OnClickManage1v1()
	{
		slotScripts[1].OnClickInfoButton(0);
	}

	public void OnClickManage2v2Slot1()
	{
		slotScripts[2].OnClickInfoButton(0);
	}

	public void OnClickManage2v2Slot2()
	{
		slotScripts[3].OnClickInfoButton(1);
	}

	public void OnClickFactionFeudLineup()
	{
		ShowFactionFeudOppSelection();
	}
    public void OnClickFactionFeudPrev()
    {
        SelectNextPrevFeudWrestler(false);
    }

    public void OnClickFactionFeudNext()
    {
        SelectNextPrevFeudWrestler(true);
    }

    /// <summary>
    /// Asks the claimed member for the next or previous available wrestler after the current
    /// opponent; null keeps the current choice, otherwise the feud prep is rebuilt around the new
    /// one.
    /// </summary>
    void SelectNextPrevFeudWrestler(bool isNext)
    {
        if (MisaFen.Singleton<FactionFeudManager>.Instance.curOpponentMatchup != null)
        {
            string playerID = MisaFen.Singleton<FactionFeudManager>.Instance.curOpponentMatchup.GetMemberIDClaimedByMemberID(MisaFen.Singleton<PlayerInfoScript>.Instance.SaveData.PlayerData.ID);
            var playerMembers = MisaFen.Singleton<FactionFeudManager>.Instance.curOpponentMatchup.GetMemberByID(playerID);
            if (playerMembers != null)
            {
                WrestlerItem nextWrestler = null;
                 nextWrestler = playerMembers.GetNextPrevAvailableWrestler(MisaFen.Singleton<PlayerInfoScript>.Instance.StateData.OpponentWrestler, isNext);

                if (nextWrestler == null)
                    return;
                
                PopulateFFPrep(nextWrestler);
            }
        }
    }

	bool bPoppingScreen = false;
	public bool IsPoppingScreen()
	{
		return bPoppingScreen;
	}

	/// <summary>
	/// Ignored while a transition is running or the UI manager is busy or has queued screens, so
	/// one press closes the screen only once.
	/// </summary>
	public void OnClickBack()
	{
        if (mInTransition || (UIManager.HasInstance && 
            (UIManager.Instance.isScreenBusy || UIManager.Instance.QueueCount > 0))) { return; }

		bPoppingScreen = true;
		mInTransition = true;
		CloseScreen();
        // The map camera comes back only for visits without feud data.
        if (currentFactionFeud == null)
            Singleton<MapCylinderController>.Instance.MapCam.enabled = true;
        Singleton<FrontEndWrestlerController>.Instance.SwitchWrestlerCam(WrestlerCamMode.None);
	}
	
	public override void Back()
	{
		OnClickBack();
	}
    
	public void OnClickShowRewards()
	{
		UIScreen.ScreenInfo info = new UIScreen.ScreenInfo();
		info.Add("quest", Quest);
		UIManager.Instance.QueuePush(UIPrefabs.GetPrefab<UIScreen>("frontEnd_loot_info"), info);
	}

	public void OnClickBoost_Opponent()
	{
		ShowSSInfo(0, true);
	}

	public void OnClickBoost_Player()
	{
		ShowSSInfo(0, false);
	}

	/// <summary>
	/// Collects the wrestlers and blade positions of one side, skipping empty blades, and opens a
	/// new info popup; with no wrestlers nothing opens, and each call creates another popup
	/// instance stored in the fields.
	/// </summary>
	public void ShowSSInfo(int startSlot, bool isOpponent)
	{
		List<WrestlerItem> playerArg = new List<WrestlerItem>();
		List<Vector3> posList = new List<Vector3>();

		if (isOpponent == true)
		{
			for(int i = 0; i < opponentBlades.Count; i ++)
			{
				if(opponentBlades[i].Wrestler != null)
				{
					playerArg.Add(opponentBlades[i].Wrestler);
					posList.Add(opponentBlades[i].transform.position);
				}

			}

		}
		else
		{
			for(int i = 0; i < playerBlades.Count; i ++)
			{
				if(playerBlades[i].Wrestler != null)
				{
					playerArg.Add(playerBlades[i].Wrestler);
					posList.Add(playerBlades[i].transform.position);
				}
			}

		}
		
		if (playerArg.Count < 1)
		{
			return;
		}
		
		SSInfoRoot = SSInfo_Attach.InstantiateAsChild(UIPrefabs.GetPrefab("frontEnd_ssinfopopup"));
		SSInfoScript = SSInfoRoot.GetComponent<BattleSuperstarInfoPopupController>();
		
		SSInfoScript.ShowList(playerArg, posList, isOpponent);
		
	}

	/// <summary>
	/// Has no effect during faction feud.
	/// </summary>
	void EnableMapCanvas(bool enable)
	{
        if (!isFactionFeud)
        {
            Singleton<MapCylinderController>.Instance.SetActiveFor2DCanvas(enable);
        }
	}
	
	/// <summary>
	/// Checks every frame while the prep root is active; the check only creates blades when a blade
	/// list is null, so it costs little once they exist.
	/// </summary>
	void Update()
	{
        if (mPrepRoot.activeInHierarchy) {
            RefreshBlades();
        }
    }
	
	/// <summary>
	/// Clears the selected PVP opponent, refocuses the mode select screen's tweens when it exists,
	/// then queues popping back to it.
	/// </summary>
	void BackToHome()
	{
		Singleton<PVPHubController>.Instance.SelectedOpponent = null;
		var screen = MisaFen.Singleton<UIManager>.Instance.TryGetScreen<FightModeSelectController_R3>();
		if (screen != null)
		{
			// don't reload
			screen.FocusTweens();
		}
		Singleton<UIManager>.Instance.QueuePopToScreen(typeof(FightModeSelectController_R3));
	}
	
	/// <summary>
	/// Steps the bottom menu back every 0.05 s until the main menu is current.
	/// </summary>
	IEnumerator BackToHomeMenuCoroutine()
	{
		MenuType menu = Singleton<BottomMenuController>.Instance.GetCurrentMenu();
		while (menu != MenuType.Main)
		{
			MisaFen.Singleton<BottomMenuController>.Instance.BackToHomeMenu();
			menu = Singleton<BottomMenuController>.Instance.GetCurrentMenu();
			yield return new WaitForSeconds(0.05f);
		}
	}

    /// <summary>
    /// Enables the start button and its flare only while CanGoIntoFight allows a fight.
    /// </summary>
    public void UpdateStartButtonStatus()
    {
        Button button = StartButton.GetComponent<Button>();
        button.interactable = CanGoIntoFight();
        StartButtonFlare.SetActive(CanGoIntoFight());
    }
    /// <summary>
    /// Quest must be set even in feud mode, since Quest.League is read for every mode.
    /// </summary>
    private bool CanGoIntoFight()
    {
        if (mQuestReqsMet == false)
        {
            return false;
        }
        // Feud keeps the 1v1 default; other modes take both sizes from the quest.
        int[] count = new int[2] { 1, 1 };
        if (isFactionFeud == false)
        {
            count[0] = Quest.PlayerTeamSize;
            count[1] = Quest.GetOpponentWrestlerCount();
        }

        // A fight card needs just one filled player slot, whatever the team size.
        if (Quest.League.IsFightCard)
        {
            for (int i = 0; i < Singleton<PlayerInfoScript>.Instance.StateData.PlayerWrestlers.Count(); i++)
            {
                if (Singleton<PlayerInfoScript>.Instance.StateData.PlayerWrestlers[i] != null)
                {
                    return true;
                }
            }
            return false;
        }

        // Every player slot below the team size and every opponent slot below the opponent count
        // must be filled: a 2v2 lineup of [A, null] returns false.
        for (int i = 0; i < count.Length; ++i)
        {
            for (int j = 0; j < count[i]; j++)
            {
                if (i == 0 && Singleton<PlayerInfoScript>.Instance.StateData.PlayerWrestlers[j] == null)
                {
                    return false;
                }
                if (i == 1 && Singleton<PlayerInfoScript>.Instance.StateData.OpponentWrestlers[j] == null)
                {
                    return false;
                }
            }
        }
        return true;
    }

	/// <summary>
	/// Rebuilds both blade rows from scratch: 1v1 in feud, otherwise the size of the active quest's
	/// match type; the old blade objects are destroyed first.
	/// </summary>
	void CreateBlades()
	{
		XvYMatchType matchType = new XvYMatchType(1,1);
		if (!isFactionFeud)
		{
			QuestData quest = Singleton<PlayerInfoScript>.Instance.StateData.CurrentActiveQuest;
			matchType = quest.GetXvYMatchType(false);
		}
        if (playerBlades == null)
        {
            playerBlades = new List<CharacterBladeScript>();
        }
        if (opponentBlades == null)
        {
            opponentBlades = new List<CharacterBladeScript>();
        }
        playerBlades.Clear();
        opponentBlades.Clear();

        PlayerCharacterBladeGrid.transform.DestroyAllChildren();
        OpponentCharacterBladeGrid.transform.DestroyAllChildren();
		for (int i = 0; i < matchType.playerTeamSize; ++i)
		{
			GameObject go = PlayerCharacterBladeGrid.InstantiateAsChild( UIPrefabs.GetPrefab( "frontEnd_characterBlade_hero"));
			playerBlades.Add(go.GetComponent<CharacterBladeScript>());
		}

		for (int i = 0; i < matchType.opponentTeamSize; ++i)
		{
			GameObject go = OpponentCharacterBladeGrid.InstantiateAsChild(UIPrefabs.GetPrefab("frontEnd_characterBlade_opponent"));
			opponentBlades.Add(go.GetComponent<CharacterBladeScript>());
		}
	}

	/// <summary>
	/// Blades are created on first use; a blade is populated again only when its wrestler changed
	/// or it is empty, so an unchanged blade keeps its state, and slot must be below the side's
	/// blade count.
	/// </summary>
	public void PopulateBlades(WrestlerItem wrestler, int slot, bool isOpponent = false, bool isHealActive = true)
	{
		// Check if they have been created, happens a frame after
		if (opponentBlades == null || playerBlades == null)
		{
			CreateBlades();
		}

		List<CharacterBladeScript> scriptList = playerBlades;
		if (isOpponent)
		{
			scriptList = opponentBlades;
		}

		// Don't show health on opponent, except for Kaiju mode
		bool showHealth = (!isOpponent) || (wrestler != null && wrestler.Form.ID.Contains("Kaiju"));
		
		if(scriptList[slot].Wrestler != wrestler || scriptList[slot].Wrestler == null)
		{
			scriptList[slot].Populate(wrestler, isOpponent, slot, false, null, showHealth);
			scriptList[slot].onClickRPS = scriptList[slot].ShowRPSPopup;

			// Player blades also show their RPS buffs and nerfs against the current opponent list.
			if (isOpponent == false)
			{
				scriptList[slot].isDefaultClickEnabled = true;
				
				scriptList[slot].ShowRPSBuffAndNerf(GetWrestlerList(true));				
			}
        }

		// Get new talent numbers
		OpponentTalentScore = SetTalentScore(GetWrestlerListForPrep());
	}

	public void RefreshBlades()
	{
		if (opponentBlades == null || playerBlades == null)
		{
			CreateBlades();
		}

	}

	/// <summary>
	/// Only a 2v2 match gets the 2v2 layout; any other size falls back to the 1v1 layout, and
	/// MatchPrepType is set to match.
	/// </summary>
	string GetMatchTypeLayoutPrefab(XvYMatchType matchType)
	{
		string prefabName = "frontEnd_event_layout1v1";
		if (matchType.Is(1,1))
		{
			MatchPrepType = PrepType.Match_1v1;
			prefabName = "frontEnd_event_layout1v1";
		}
		else if (matchType.Is(2,2))
		{
			MatchPrepType = PrepType.Match_2v2;
			prefabName = "frontEnd_event_layout2v2";
		}
		else{
			MatchPrepType = PrepType.Match_1v1;
			prefabName = "frontEnd_event_layout1v1";
		}
		return prefabName;
	}
	
	void OnMatchCommit(bool success, Dictionary<string, object> dict)
	{
		if (success == true)
		{
			List<WrestlerItem> wrestlers = GetWrestlerListForPrep();
			PopulatePrepPanel(wrestlers);
		}
	}
	
	/// <summary>
	/// Sends the PVP match start for the stored opponent, blocks on MATCH_START without a handler,
	/// and leaves the result to OnMatchStart.
	/// </summary>
	void MatchStart()
	{	
		WPOpponentData opponent = Singleton<PlayerInfoScript>.Instance.StateData.PVPOpponent;
		TFServerOp op = Multiplayer.Multiplayer.MatchStart(Singleton<SessionManager>.Instance.theSession, opponent.ID,
		                                                          new MessageCallback(OnMatchStart));
		
		Singleton<ICMultiplayer>.Instance.BlockTillMessage(ICMPMessageType.MATCH_START, null, op);
		
		op.Execute();
			
	}

    /// <summary>
    /// Clears the transition flag whatever the result, and loads the battle only on success.
    /// </summary>
    void OnMatchStart(bool success, Dictionary<string, object> dict)
    {
        mInTransition = false;

        if (success == true)
		{
			LoadBattleScene();
		}
	}

	/// <summary>
	/// Returns the filled player slots except the one-based _slot. Example: slot 2 with [A, B, O0]
	/// and team size 2 gives [A].
	/// </summary>
	public List<WrestlerItem> GetWrestlerGroupToExclude(List<WrestlerItem> wrestlers,int _slot)
	{
		List<WrestlerItem> res = new List<WrestlerItem>();

		int skipIndex = _slot - 1;

        for (int i = 0; i < wrestlers.Count && i < Quest.PlayerTeamSize; ++i)
        {
			// discard the wrestler blade from passing
            if (i == skipIndex) continue;
			
			WrestlerItem wrestler = wrestlers[i];
            if (wrestler != null)
			{
				res.Add(wrestler);
			}
		}
		return res;
	}
	
	/// <summary>
	/// Splits the prep list at Quest.PlayerTeamSize: false returns the player slots including empty
	/// ones, true returns the opponent slots.
	/// </summary>
	public WrestlerItem[] GetWrestlerList(bool _isOpponent)
	{
		List<WrestlerItem> res = new List<WrestlerItem>();
		
		List<WrestlerItem> ws = GetWrestlerListForPrep();
		
		if(_isOpponent == false)
		{
			for (int i = 0; i < Quest.PlayerTeamSize; ++i)
	        {
				res.Add(ws[i]);
			}
			return res.ToArray();
		}
		
		for (int i = Quest.PlayerTeamSize; i < ws.Count; ++i)
        {
			res.Add(ws[i]);
		}
		return res.ToArray();

	}

	/// <summary>
	/// Adds up talent per side, skipping empty slots, writes both labels and returns the opponent
	/// total. Example: [120, null, 150, 90] with team size 2 gives player 120 and opponent 240.
	/// </summary>
	public int SetTalentScore(List<WrestlerItem> wrestlers)
    {
		int pTS = 0;
		int oTS = 0;
		
		for (int i = 0; i < wrestlers.Count; ++i)
        {
			WrestlerItem wrestler = wrestlers[i];
            if (wrestler == null)
                continue;

			if (i < Quest.PlayerTeamSize)
            {
				pTS += wrestler.Talent;
			}
            else
            {
				oTS += wrestler.Talent;
			}
		}

		val_TalentPlayer.text = pTS.ToString();

		val_TalentOpp.text = oTS.ToString();
		
		return oTS;
	}
	
	/// <summary>
	/// Only the player side changes labels: no boosts shows the info button, one or more shows the
	/// boost panel.
	/// </summary>
	public void SetBoostCount(WrestlerItem[] wrestlers, bool isOpp = false, int boostCount = 0)
	{
		if(isOpp == false)
		{
			val_TalentPlayerBoost.text = boostCount.ToString();
			
			if (boostCount < 1)
			{
				PlayerSideBoostRoot.SetActive(false);
				PlayerSideInfoButton.SetActive(true);
			}
			else
			{
				PlayerSideBoostRoot.SetActive(true);
				PlayerSideInfoButton.SetActive(false);
			}
		}
	}

    public void UpdateRPSFX()
    {
    }

    public void DisplayEquippedConsumables(bool updateSelections = true)
    {
        consumableButton.DisplayEquippedConsumables(updateSelections);
    }

    #region Minor Warnings
    /// <summary>
    /// Warns only when the missing HP is strictly above the configured fraction of full HP, so a
    /// full team with 0 missing never warns.
    /// </summary>
    public static bool IsHealthWarningRequired(float _current, float _full)
    {
        float missingHp = _full - _current;
        float warningThreshold = MiscParams.BattlePrepHealthWarning * _full;
        if(missingHp > warningThreshold)
        {
            return true;
        }

		return false;
	}

	public static bool CheckForWarningMessage(List<WrestlerItem> playerWrestlers,
	                                                 List<WrestlerItem> opponentWrestlers,
	                                                 SimplePopupController.PopupButtonCallback callback)

	{
		return CheckForWarningMessage(playerWrestlers.ToArray(),
		                              opponentWrestlers.ToArray(),
		                              callback);
	}

	/// <summary>
	/// Shows at most one warning and returns true when it does; the checks run as health, talent,
	/// class, then trainer, and each can be turned off through its DisableWarnings entry at 0, 1, 2
	/// and 7.
	/// </summary>
	public static bool CheckForWarningMessage(WrestlerItem[] playerWrestlers,
	                                                 WrestlerItem[] opponentWrestlers,
	                                                 SimplePopupController.PopupButtonCallback callback)
	{
		// No first player wrestler, or a feud match, means no warning.
		if (playerWrestlers.Length == 0 || playerWrestlers[0] == null)
			return false;

        if (Singleton<PlayerInfoScript>.Instance.StateData.IsFactionFeud) return false;
		
		// A fight-card first wrestler skips the health, talent and class checks, but not the
		// trainer check.
		bool forceSkipWarning = playerWrestlers[0].InFightCard;
		// Health Warning With Check
		if(!Singleton<PlayerInfoScript>.Instance.SaveData.PlayerData.DisableWarnings[0] && forceSkipWarning == false)
		{
			// Health uses team totals, so one badly hurt wrestler can be offset by healthy
			// teammates.
			float wrestlerCurHP = 0;
			float wrestlerMaxHP = 0;
			foreach (WrestlerItem w in playerWrestlers)
			{
				if (w != null)
				{
					wrestlerCurHP += w.GetCurrentHP();
					wrestlerMaxHP += w.HP;
				}
			}
			
			if(PVEPrepScreenController.IsHealthWarningRequired(wrestlerCurHP, wrestlerMaxHP))
			{
				Singleton<SimplePopupController>.Instance.ShowWarning(
					LORNETIALocalization.Get("!!BATTLEWARNING_HEALTH"),
					LORNETIALocalization.Get("!!BATTLEWARNING_HEALTH_DESC") + "\n\n" + LORNETIALocalization.Get("!!CONTINUE_BATTLE_CONFIRM"),
					callback, 
					delegate() { HealthWarningCancelCallback(); },
					delegate(bool isToggledOn) { HealthWarningCallback(isToggledOn); }
				);
				return true;
			}
		}

		// Talent Warning with Check
        if (!Singleton<PlayerInfoScript>.Instance.SaveData.PlayerData.DisableWarnings[1] && forceSkipWarning == false)
        {
            float wrestlerTalent = 0;
            float opponentTalent = 0;
            foreach (WrestlerItem w in playerWrestlers)
            {
                if (w != null)
                {
                    wrestlerTalent += w.Talent;
                }
            }
            foreach (WrestlerItem w in opponentWrestlers)
            {
                if (w != null)
                {
                    opponentTalent += w.Talent;
                }
            }
            // Warns when the opponent's lead is larger than the configured fraction of the
            // opponent's own talent.
            float resTalent = opponentTalent - wrestlerTalent;
            float warnTalent = MiscParams.BattlePrepTalentWarning * opponentTalent;
            if (resTalent > warnTalent)
            {
                Singleton<SimplePopupController>.Instance.ShowWarning(
					LORNETIALocalization.Get("!!BATTLEWARNING_TALENT"),
					LORNETIALocalization.Get("!!BATTLEWARNING_TALENT_DESC") + "\n\n" + LORNETIALocalization.Get("!!CONTINUE_BATTLE_CONFIRM"),
					callback, 
					delegate() { TalentWarningCancelCallback(); },
					delegate(bool isToggledOn) { TalentWarningCallback(isToggledOn); }
				);
                return true;
            }
        }

		// Class Disadvantage Warning
		if (!Singleton<PlayerInfoScript>.Instance.SaveData.PlayerData.DisableWarnings[2] && forceSkipWarning == false)
		{
			List<string> playerWrestlerClasss = new List<string>();
			List<string> cpuWrestlerClasss = new List<string>();
			foreach (WrestlerItem w in playerWrestlers)
			{
				if (w != null)
				{
					playerWrestlerClasss.Add(w.GetClassData().ID);
				}
			}
			foreach (WrestlerItem w in opponentWrestlers)
			{
				if (w != null)
				{
					cpuWrestlerClasss.Add(w.GetClassData().ID);
				}
			}
			// Finds the class shown in the message: each player class is compared only with the
			// first opponent class, and the search stops at the first player class that opponent
			// class is strong against.
			if (RPS.IsAtDisadvantage(playerWrestlerClasss, cpuWrestlerClasss))
			{
				string warningRelevantClass = String.Empty;
				foreach (string playerClass in playerWrestlerClasss)
				{
					foreach (string opponentClass in cpuWrestlerClasss)
					{
						if (RPS.IsStrongAgainst(opponentClass, playerClass))
						{
							warningRelevantClass = playerClass;
						}
						break; // Only use the first CPU's class
					}
					if (!String.IsNullOrEmpty(warningRelevantClass))
					{
						break; // Only show for the first player wrestler.
					}
				}

				string classIcon = String.Empty;
				// The class icon is added as a TextMeshPro sprite tag only when an icon name is
				// found.
				string classIconName = Singleton<SharedSpritesHolder>.Instance.GetTMPClassIconName(DataManager<EraAndStableDataManager, EraAndStableData>.Instance.GetGemTypeForClass(warningRelevantClass));
				if (!String.IsNullOrEmpty(classIconName))
				{
					classIcon = "<sprite=\"" + classIconName + "\" index=0> ";
				}
                
				Singleton<SimplePopupController>.Instance.ShowWarning(
					LORNETIALocalization.Get("!!BATTLEWARNING_CLASS"),
					classIcon + LORNETIALocalization.Get("!!BATTLEWARNING_CLASS_DESC") +
						"\n\n" + LORNETIALocalization.Get("!!CONTINUE_BATTLE_CONFIRM"),
					callback,
					delegate() { AdvantageWarningCancelCallback(); },
					delegate(bool isToggledOn) { AdvantageWarningCallback(isToggledOn); }
				);
				return true;
			}
		}

        // Runs only while trainer slot 0 is unlocked; it warns when any opponent has trainer buffs
        // and at least one player wrestler has none.
        if (!Singleton<PlayerInfoScript>.Instance.SaveData.PlayerData.DisableWarnings[7] && MiscParams.IsTrainerSlotLocked(0) == false)
        {
            int trainerBuffCountOpp = 0;
            foreach (WrestlerItem w in opponentWrestlers)
            {
                if (w != null)
                {
                    trainerBuffCountOpp += GetBuffCountFromTrainers(w, true);
                }
            }
            if (trainerBuffCountOpp > 0)
            {
                foreach (WrestlerItem w in playerWrestlers)
                {
                    if (w != null)
                    {
                        int trainerBuffCount = GetBuffCountFromTrainers(w, false);
                        if (trainerBuffCount <= 0)
                        {
                            Singleton<SimplePopupController>.Instance.ShowWarning(
                                LORNETIALocalization.Get("!!BATTLEWARNING_TRAINER"),
                                LORNETIALocalization.Get("!!BATTLEWARNING_TRAINER_DESC") +
                                    "\n\n" + LORNETIALocalization.Get("!!CONTINUE_BATTLE_CONFIRM"),
                                callback,
                                delegate() { TrainerDisAdvantageWarningCancelCallback(); },
                                delegate(bool isToggledOn) { TrainerDisAdvantageWarningCallback(isToggledOn); }
                            );
                            return true;
                        }
                    }
                }
            }
        }

        return false;

    }

    /// <summary>
    /// The popup's toggle state is stored, so turning it on stops this warning from showing again.
    /// </summary>
    static void HealthWarningCallback(bool isToggledOn)
    {
        Singleton<PlayerInfoScript>.Instance.SaveData.PlayerData.DisableWarnings[0] = isToggledOn;
    }

    static void TalentWarningCallback(bool isToggledOn)
    {
        Singleton<PlayerInfoScript>.Instance.SaveData.PlayerData.DisableWarnings[1] = isToggledOn;
    }

    static void AdvantageWarningCallback(bool isToggledOn)
    {
        Singleton<PlayerInfoScript>.Instance.SaveData.PlayerData.DisableWarnings[2] = isToggledOn;
    }

    static void TrainerDisAdvantageWarningCallback(bool isToggledOn)
    {
        Singleton<PlayerInfoScript>.Instance.SaveData.PlayerData.DisableWarnings[7] = isToggledOn;
    }

    /// <summary>
    /// Cancelling a warning switches it back on, whatever the toggle showed.
    /// </summary>
    static void HealthWarningCancelCallback()
    {
        Singleton<PlayerInfoScript>.Instance.SaveData.PlayerData.DisableWarnings[0] = false;
    }
    static void TalentWarningCancelCallback()
    {
        Singleton<PlayerInfoScript>.Instance.SaveData.PlayerData.DisableWarnings[1] = false;
    }

    static void AdvantageWarningCancelCallback()
    {
        Singleton<PlayerInfoScript>.Instance.SaveData.PlayerData.DisableWarnings[2] = false;
    }

    static void TrainerDisAdvantageWarningCancelCallback()
    {
        Singleton<PlayerInfoScript>.Instance.SaveData.PlayerData.DisableWarnings[7] = false;
    }
    #endregion Minor Warnings

	#region Moved Tutorial Checks
	/// <summary>
	/// For that quest, while the star count comes back negative, starts the level-up tutorial when
	/// the player talent label reads 200 or less, the first wrestler can level up and the block is
	/// not complete; returning true stops the battle launch.
	/// </summary>
	bool  CheckLevelUpTutorial()
	{
		var data = Singleton<PlayerInfoScript>.Instance.StateData;
		if (data.CurrentActiveQuest.ID == "Q_Book_1_A_005") 
		{			
            int stars = -1;
                        
            Singleton<PlayerInfoScript>.Instance.SaveData.PVEProgressionData.GetQuestStarCount(0, data.CurrentActiveQuest, out stars);
            
			if (stars < 0) {
				int playerTalent = int.MaxValue;
				// If parsing fails, TryParse sets playerTalent to 0, which still passes the 200
				// limit.
				int.TryParse(val_TalentPlayer.text, out playerTalent);
				if (playerTalent <= 200 && data.PlayerWrestlers[0].CanLevelup())
                {
					string id = "Conditional_LevelUp";
					var block = DataManager<TutorialDataManager, TutorialState>.Instance.GetBlock(id);
					if (block!= null && block.Completed == false)
                    {
						MisaFen.Singleton<TutorialController>.Instance.StartTutorialBlock(id);
						return true;
					}
				}
			}
		}
		return false;
	}
	
	/// <summary>
	/// Same pattern as the level-up check: starts the enhance tutorial when the first wrestler can
	/// be promoted now and the currency suffices.
	/// </summary>
	bool  CheckEnhanceTutorial()
    {
		var data = Singleton<PlayerInfoScript>.Instance.StateData;
		if (data.CurrentActiveQuest.ID == "Q_Book_1_B_003")
        {
            int stars = -1;
                        
            Singleton<PlayerInfoScript>.Instance.SaveData.PVEProgressionData.GetQuestStarCount(0, data.CurrentActiveQuest, out stars);
            
            if (stars < 0) {
				WrestlerItem playerWrestler = data.PlayerWrestlers[0];
				if (playerWrestler != null && 
			    	playerWrestler.CanPromoteNow() && playerWrestler.Form.hasEnoughCurrencyForPromote())
                {
					string id = "Conditional_Enhance";
					var block = DataManager<TutorialDataManager, TutorialState>.Instance.GetBlock(id);
					if (block!= null && block.Completed == false)
                    {
						MisaFen.Singleton<TutorialController>.Instance.StartTutorialBlock(id);
						return true;
					}
				}
			}
		}
		return false;
	}

	/// <summary>
	/// Same pattern again: the first wrestler must have rarity above 1 and an ability upgrade index
	/// of 0 or more.
	/// </summary>
	bool  CheckAbilityTutorial()
    {
		var data = Singleton<PlayerInfoScript>.Instance.StateData;
		if (data.CurrentActiveQuest.ID == "Q_Book_1_C_002")
        {
            int stars = -1;
                        
            Singleton<PlayerInfoScript>.Instance.SaveData.PVEProgressionData.GetQuestStarCount(0, data.CurrentActiveQuest, out stars);
            
            if (stars < 0) { 
				WrestlerItem playerWrestler = data.PlayerWrestlers[0];
				if (playerWrestler != null && 
			    	playerWrestler.Form.Rarity > 1 && playerWrestler.CanUpgradeAbilityNow() >= 0)
                {
					string id = "Conditional_Ability";
					var block = DataManager<TutorialDataManager, TutorialState>.Instance.GetBlock(id);
					if (block!= null && block.Completed == false)
                    {
						MisaFen.Singleton<TutorialController>.Instance.StartTutorialBlock(id);
						return true;
					}
				}
			}
		}
		return false;
	}

	/// <summary>
	/// Starts the gear tutorial for the first lineup wrestler at gear level 1 or below that has at
	/// least three equippable gear items, but only while the block is incomplete and the star count
	/// is negative.
	/// </summary>
	bool  CheckGearTutorial()
    {
		PlayerSaveData saveData = MisaFen.Singleton<PlayerInfoScript>.Instance.SaveData;
		GameStateData data = MisaFen.Singleton<PlayerInfoScript>.Instance.StateData;
		if (data.CurrentActiveQuest.ID == "Q_Book_2_A_006") 
		{
			string id = "Conditional_GearEquip";
			TutorialDataManager.TutorialBlock block = DataManager<TutorialDataManager, TutorialState>.Instance.GetBlock(id);
			if (block != null && block.Completed == false)
			{
                int starCount;
                saveData.PVEProgressionData.GetQuestStarCount(0, data.CurrentActiveQuest, out starCount);
                if (starCount >= 0)
                    return false;
                
				WrestlerItem[] playerWrestlers = data.PlayerWrestlers;
				for (int i = 0; i < playerWrestlers.Length; ++i)
				{
					WrestlerItem wrestler = playerWrestlers[i];
					
					if (wrestler == null) continue;

					if (wrestler.GearLevel > 1) continue;
					
                    var gearCount = wrestler.GetEquippableGearCount();
                    if (gearCount >= 3)
                    {
                        MisaFen.Singleton<TutorialController>.Instance.StartTutorialBlock(id);
                        return true;
                    }

				}
			}
		}
		return false;
	}
	#endregion Moved Tutorial Checks

	public void UpdateLinks() 
	{
	}
	
	/// <summary>
	/// Swaps the updated item into the restricted pool by Form.ID so the pool does not keep an
	/// older copy, then makes sure the blades exist.
	/// </summary>
	void OnWrestlerUpdated(WrestlerItem wrestler)
	{
		if (mWrestlerExclusiveSelects != null)
		{
			for (int i = 0; i < mWrestlerExclusiveSelects.Count; i++)
			{
				if (mWrestlerExclusiveSelects[i] != null && mWrestlerExclusiveSelects[i].Form.ID == wrestler.Form.ID)
				{
					mWrestlerExclusiveSelects[i] = wrestler;
				}
			}
		}

		RefreshBlades();
	}

    /// <summary>
    /// Feud matches always field one player wrestler.
    /// </summary>
    public int GetPlayerWrestlerCount() 
    {
        if (!isFactionFeud)
        {
            return Quest.PlayerTeamSize;
        }
        else
        {
            return 1;
        }
    }

    /// <summary>
    /// Closes the screen when the feud state has changed since the push or the opponent matchup is
    /// gone; otherwise rebuilds the feud prep, where the null argument reuses the stored opponent.
    /// </summary>
    public void RedrawFactionFeudData()
    {
		if (Singleton<FactionFeudManager>.Instance.curOpponentMatchup == null)
		{
			CloseScreen();
		}
		
		if (currentFactionFeud != null)
		{
			// Check for the time run out
            if (MisaFen.Singleton<FactionFeudManager>.Instance.curState != lastKnownState)
            {
				CloseScreen();
				return;
			}
            
			// Check if the opponents have gone
			if (MisaFen.Singleton<FactionFeudManager>.Instance.curOpponentMatchup == null)
			{
				CloseScreen();
				return;
			}
		}
        PopulateFFPrep(null);
    }

    #region Previous Wrestlers

    /// <summary>
    /// The snapshot is a new array holding the same wrestler references; an all-empty lineup leaves
    /// no snapshot, so RestorePreviousWrestlers does nothing later.
    /// </summary>
    void RememberPreviousWrestlers()
    {
        if (MisaFen.Singleton<PlayerInfoScript>.Instance.StateData.PlayerWrestlers.Any(w => w != null))
        {
            mPreviousPlayerWrestlers = new WrestlerItem[MisaFen.Singleton<PlayerInfoScript>.Instance
                .StateData.PlayerWrestlers.Length];
            MisaFen.Singleton<PlayerInfoScript>.Instance.StateData.PlayerWrestlers
                .CopyTo(mPreviousPlayerWrestlers, 0);
        }
        else
        {
            mPreviousPlayerWrestlers = null;
        }
    }

    public void ForgetPreviousWrestlers()
    {
        mPreviousPlayerWrestlers = null;
    }

    /// <summary>
    /// Puts the snapshot array itself back into StateData and drops the field, so it is restored at
    /// most once.
    /// </summary>
    void RestorePreviousWrestlers()
    {
        if (mPreviousPlayerWrestlers == null) return;
        Singleton<PlayerInfoScript>.Instance.StateData.PlayerWrestlers = mPreviousPlayerWrestlers;
        mPreviousPlayerWrestlers = null;
    }
    #endregion

    /// <summary>
    /// Closes any health popup still open on the player blades.
    /// </summary>
    public void CloseOpenHealthPopup()
    {
        foreach (var psws in playerBlades)
        {
			if(psws.healthInfoGroup != null && psws.healthInfoGroup.isHealthPopupOpen)
				psws.healthInfoGroup.CloseHealthPopup();
        }
    }

    /// <summary>
    /// While deactivating, the layout group is off and the blade whose Slot equals slotToTop moves
    /// to the last sibling position, which draws it above the others; otherwise the blades go back
    /// to list order and the layout group is on again.
    /// </summary>
    public void ReOrderPlayerBlades(int slotToTop = -1, bool isDeactivating = false)
    {
        PlayerCharacterBladeGrid.GetComponent<HorizontalLayoutGroup>().enabled = !isDeactivating;
        if (isDeactivating)
        {
            for (int i = 0; i < playerBlades.Count; i++)
            { 
                if (playerBlades[i].Slot == slotToTop)
                {
                    playerBlades[i].transform.SetSiblingIndex(playerBlades.Count - 1);
                }
            }
        }
        else
        {
            for (int i = 0; i < playerBlades.Count; i++)
            { 
                    playerBlades[i].transform.SetSiblingIndex(i);
            }
        }
    }
}
