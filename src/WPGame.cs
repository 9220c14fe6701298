/*
 * WPGame keeps the live state of one two-sided match-3 wrestling battle: the lead wrestler of each
 * side, the full rosters, team and tag counters, match modifiers, and damage and healing totals.
 * Awake prepares prefabs and then waits, in a coroutine, for the session to be ready. Setup runs
 * next. It resets the match flags, picks a quest, builds every PlayerState through
 * SetupWrestlersFromQuest, previews boosts, loads consumables and fills the HUD, and each of those
 * steps relies on the arrays built before it. Clearing pins after a kickout takes two calls:
 * ScheduleClearPinGemCount only raises a flag, and ClearPinStateAfterKickedoutByMove acts on that
 * flag and then lowers it.
 */
using UnityEngine;
using System.Collections;
using System.Collections.Generic;
using System.Linq;
using CodeStage.AntiCheat.ObscuredTypes;
using MisaFen;
using TMPro;

public partial class WPGame : Singleton<WPGame>
{
	#region Public

	#region Public Properties

	/// <summary>
	/// These are static, so they belong to the type rather than to any one WPGame instance and keep
	/// their values when the singleton object is replaced.
	/// </summary>
	public static int currentAIvsAIMatchIndex
	{
		get;
		set;
	}
	public static int currentAIvsAIMatchRunCount
	{
		get;
		set;
	}

	public OutcomeTrigger outcomeTrigger
	{
		get
		{
			return _outcomeTrigger;

		}
		// Writes are dropped once isMatchOver is true, and a stored finisher can only be replaced
		// by none. For example, finisher followed by knockout keeps finisher, while finisher
		// followed by none resets it.
		set
		{
			//if we are releasing the match, then
			//we don't want people setting the outcome
			//trigger anymore
			if (isMatchOver)
			{
				return;
			}

			//since finishers are a super set of knockouts and pins
			//if a finisher happens, then it trumps the pin or knockout
			//enum state
			if (_outcomeTrigger == OutcomeTrigger.finisher &&
				value != OutcomeTrigger.none)
			{
				return;
			}

			_outcomeTrigger = value;
		}
	}

	public bool takingExtraTurn { get; private set; }

	public AbilityState currentAbilityState
	{
		get { return _currentAbilityState; }
		// Setting a state also derives its owner and target. A null state clears both of them.
		set
		{
			_currentAbilityState = value;

			// The Owner enum value is used directly as an index into Players, so PlayerType values
			// must match the slots filled in SetupWrestlersFromQuest: User at 0 and Opponent at 1.
			currentAbilityOwner = currentAbilityState != null ? Players[(int)currentAbilityState.Owner] : null;
			// The target is the lead of the side that is not the owner: Players[1] when the user
			// owns the ability, otherwise Players[0].
			currentAbilityTarget = currentAbilityState != null ? (currentAbilityState.Owner != PlayerType.User) ? Players[0] : Players[1] : null;
		}
	}
	public PlayerState currentAbilityOwner { get; set; }
	public PlayerState currentAbilityTarget { get; set; }

	public static int TagCooldown
	{
		get
		{
			return MiscParams.TagCooldown;
		}
	}


	/// <summary>
	/// There is one entry per side, in the same order as Players: the user side is Human and the
	/// opponent side is CPU by default.
	/// </summary>
	public PlayerControlType[] playerControlTypes = new PlayerControlType[] {
		PlayerControlType.Human,
		PlayerControlType.CPU
	};
	public PinMeterNotchCountType pinMeterNotchCount = PinMeterNotchCountType.Notches_41;
	public float PauseEnemyPinnedMatch = 1f;

	public PlayerState CurrentPlayer { get { return currentPlayer; } }
	/// <summary>
	/// This returns whichever lead is not currentPlayer. If currentPlayer is null or is neither
	/// lead, it falls back to Players[0].
	/// </summary>
	public PlayerState OpponentPlayer { get { return (currentPlayer != Players[0]) ? Players[0] : Players[1]; } }

	public int ExtraTurnCount
	{
		get
		{
			return extraTurnCount;
		}
		set
		{
			extraTurnCount = value;
		}
	}

	public List<GemMatch> MatchList
	{
	  get { return matchList; }
	  set
		{
			matchList = value;
		}
	}

	public bool Did5Match()
	{
		return was5match;
	}
	private List<GemMatch> matchList = new List<GemMatch>();
	private List<int> forcedAIMoves = new List<int>();


	public bool isMatchOver { get; private set; }
	public bool isInHealthCountdown { get; private set; }
	public bool matchOverPauseLock { get; private set; }


	public int currentOpponentIndex { get; private set; }
	public int opponentSwitchCounter { get; set; }
	public int tagCooldown { get; set; }

	public int currentPlayerIndex { get; private set; }
	public int playerSwitchCounter { get; set; }

	/// <summary>
	/// Both next-index properties wrap around the team size. For example, with three user wrestlers
	/// and index 2, the next index is (2+1)%3 = 0. Each team array must be non-empty, because the
	/// modulo divides by its length.
	/// </summary>
	public int nextPlayerIndex { get { return (currentPlayerIndex + 1) % UserPlayers.Length; } }
	public int nextOpponentIndex { get { return (currentOpponentIndex + 1) % OpponentPlayers.Length; } }




	#region Game Types
	public bool inLadderState { get; private set; }
	public bool ladderWin { get; private set; }
	#endregion Game Types



	#region Game Modifiers
	// iron man stuff =============================
	/// <summary>
	/// The total turns left for the ironman match
	/// </summary>
	public int ironManTurnsLeft { get; private set; }
	/// <summary>
	/// If it's an ironman match, this array stores the
	/// score of both the player and opponent.
	/// 0: player  1: opponent
	/// </summary>
	public int[] ironManScores { get; private set; }
	public bool ironManSuddenDeath { get; private set; }
	public bool ironManMatchOver { get; private set; }
	// ============================================


	// cage match stuff ==========================
	public int cageMatchState { get; private set; }
	/// <summary>
	/// stores the cage match score
	/// 0: player  1: opponent
	/// </summary>
	public int[] cageMatchWins { get; private set; }
	// ============================================


	// hardcore match stuff =======================
	public GemType hardcoreWeaponGemType { get; private set; }
	// ============================================
	#endregion Game Modifiers

	public int overDamage { get; private set; }


	public bool fightCardMode;
	public bool factionFeudMode;
	public SpecialMatchModifier TestSpecialMatchModifier;
	public XvYMatchType TestSpecialMatch = new XvYMatchType(0, 0);
	#endregion Public Properties





	#region Public Methods

	/// <summary>
	/// The enum overload reaches only the two lead wrestlers, while the int overload indexes the
	/// whole roster, user slots first and then opponent slots.
	/// </summary>
	public PlayerState GetPlayer(PlayerType player)
	{
		return Players[(int)player];
	}

	public PlayerState GetPlayer(int allPlayersIndex)
	{
		return AllPlayers[allPlayersIndex];
	}


	public TeamInfo GetTeam(PlayerType player)
	{
		// This returns null instead of throwing when Setup has not yet built Teams or when the
		// enum value has no team.
		if (Teams != null && (int)player < Teams.Length)
		{
			return Teams[(int)player];
		}

		return null;
	}

	public bool usingAbility { get; private set; }
	public double OrigCalculatedDamage { get { return origCalculatedDamage; } }

	/// <summary>
	/// cheat to make the ai use their pin ability (to test the ui)
	/// </summary>
	public bool forceP2UsePinAbility { get; set; }
	public bool disableFX;
	public string matchIdForAIvsAI;
	public bool enableAIvsAILogging { get; set; }
	public bool useAIvsAISettings { get; set; }
	public bool disableUserInput { get; set; }
	/// <summary>
	/// Collected info on a ai vs. ai battle
	/// </summary>
	public AIvsAILogInfo aivsaiLogInfo = new AIvsAILogInfo();
	#endregion Public Methods
	#endregion Public





	#region Private

	#region Private Variables
	private GameState mGameState;
	/// <summary>
	/// Players, AllPlayers, UserPlayers and OpponentPlayers are all allocated in
	/// SetupWrestlersFromQuest. Players has exactly two entries, holding slot 0 of each team.
	/// </summary>
	public PlayerState[] Players;
	public PlayerState[] AllPlayers;
	public PlayerState[] UserPlayers;
	public PlayerState[] OpponentPlayers;

	public TeamInfo[] Teams;

	private OutcomeTrigger _outcomeTrigger;

	bool wasPinned = false;

	/// <summary>
	/// This flag is raised by ScheduleClearPinGemCount and consumed by
	/// ClearPinStateAfterKickedoutByMove.
	/// </summary>
	bool ClearPinnedGemCountWhenTurnStart = false;

	#region Update check vars
	//to check for idle periods
	public const float IDLE_FIDGET_TIMER = 5.0f;
	float cur_idle_fidget_timer = 0;

	bool fidget_state = false;

	bool pause_check = false;
	#endregion

	private TagData mTagData;

	public UITweenController tugOfWarDamageFlash;
	public UITweenController player1pinned;
	public UITweenController player2pinned;

	public UITweenController player1ladder;
	public UITweenController player2ladder;

	int mTEMPComboCount;

	#region sound prefabs

	public AudioClip turnChangeSound;
	public AudioClip gemSwapSound;
	public AudioClip noMatchSound;
	public AudioClip RowClearSound;

	#endregion

	public GameObject noMatchPopupPrefab;
	GameObject noMatchPopup;
	UITweenController noMatchTween;

	float gameStateStartTime = 0;
	public Sprite ladderIconSprite;
	public Sprite cageIconSprite;

	public GameObject[] horizontalLineClearPrefabs;
	public GameObject[] verticalLineClearPrefabs;

	public GameObject TEMP_gameOverPopup;
	public LORNETIATextMeshProUGUI TEMP_gameOverLabel;



	AIvsAISettings.AbilitySetting[] lastAbilities;
	AIvsAISettings.TrainerSetting[] lastTrainers;

	AbilityState _currentAbilityState;
	#region Health countdown
	float healthCountdownProgress = 0;
	int[] healthCountdownMaxLoot;
	float healthCountdownDelay = 0;
	int healthCountdownFlyFXCount;
	bool healthCountdownPulsedLoot = false;
	public const int LOOT_COUNT = 3;
	public const float HEALTH_COUNTDOWN_LOOT_COUNTUP_SPEED = 7; // speed of the loot countup
	public const float HEALTH_COUNTDOWN_LOOT_COUNTDOWN_DELAY = 0.1f;

	public const float HEALTH_COUNTDOWN_NOTCH_CRACK_DELAY = 0.3f;
	public const float HEALTH_COUNTDOWN_NOTCH_CRACK_DURATION = 0.2f;
	public const float HEALTH_COUNTDOWN_LOOT_SPAWN_DELAY = 1f;
	public const float HEALTH_COUNTDOWN_DONE_DELAY = 1f;
	#endregion


	public const int PIN_EVENT_TURN_COUNT = 3;

	public const GemType WeightedGemColor = GemType.Black;
	public const int WeightedGemAmount = 200;

	public const int LADDER_STATE_TURN_COUNT = 3;
	public const int LadderStateStartCount = 16;
	public const int LadderStateDecrementCount = 3;

	public const int FatalFourWaySwitchCountdown = 3;

	public const int IronManMatchLength = 100;
	public const int MAX_OVERDAMAGE_MULT = 1;
	public const float NEW_PIN_MECHANIC_RECOVERY_SCALE = 1.5f;

	public const float CageMatchDamageIncrease = 1.25f;
	public const float HardcoreDamageModifier = 2.0f;
	public const float INVALID_MOVE_SWAP_BACK_DELAY = 0.0f;

	bool runningAI;

	int extraTurnCount = 0;
	int rainbowGemCount = 0;
	bool wasInSubmission;
	PlayerState currentPlayer;
	bool wasInLadderState;
	bool was5match = false;

	public bool IsSpecialElimination;

	AbilityState usingAbilityState;

	int damageFlyFXCount;
	int notchCountOverride;

	bool updatingStatusDisplay;

	public GameObject BattleTextureObject = null;
	GameObject ArenaObject = null;

	bool IsAwakeDone = false;
	public static bool IsWPGameInitDone = false;


	int nextSwtichIndex = 0;



	UnityEngine.RuntimeAnimatorController wrestler_animator;
	UnityEngine.RuntimeAnimatorController camera_animator;

	PZGameGridCell PlayerAI_SelectGridCellForChooseAndModify_selectedGridcell;

	/// <summary>
	/// The anti-cheat ObscuredFloat and ObscuredDouble types keep these values encoded in memory
	/// while they behave like plain numbers in arithmetic.
	/// </summary>
	private CodeStage.AntiCheat.ObscuredTypes.ObscuredFloat damageFromStrikeAndBlock = 0f;

	private CodeStage.AntiCheat.ObscuredTypes.ObscuredDouble damageRemaining = 0d;
	private CodeStage.AntiCheat.ObscuredTypes.ObscuredDouble damageRemainingFractionalPart = 0d;
	private CodeStage.AntiCheat.ObscuredTypes.ObscuredDouble origCalculatedDamage = 0d;

	private CodeStage.AntiCheat.ObscuredTypes.ObscuredDouble healingRemaining = 0d;
	private CodeStage.AntiCheat.ObscuredTypes.ObscuredDouble healingRemainingFractionalPart = 0d;
	private CodeStage.AntiCheat.ObscuredTypes.ObscuredDouble origCalculatedHealing = 0d;
	private Queue<AbilityState> passiveAbilityQueue = new Queue<AbilityState>();
	private bool passiveAbilityIsPlayer = true;
	private AbilityBattlePhase passiveBattlePhase;

	bool CalculateDamage_endOfTurn = false;
	bool CalculateDamage_wasPinned = false;
	int calculatedPinnedGemCount = 0;
	PlayerState CalculateDamage_player;
	int pinnedAccumulatedDamage = 0;

	/// <summary>
	/// Each of these arrays has one element per side, index 0 for the user and 1 for the opponent.
	/// </summary>
	int[] origHPBeforeDamage = new int[2];
	int[] accumulatedDamage = new int[2];
	bool inPinEvent;

	System.Action<System.Action> countdownGemsDoneCallback;
	object countdownGemsDoneCallbackParam = null;
	#endregion Private Variables



	#region Private Methods

	/// <summary>
	/// This comparison sorts by descending priority: a priority of 5 comes before a priority of 2.
	/// Equal priorities return 0, so the order of ties is left to the sort that uses this
	/// comparison.
	/// </summary>
	private static int CompareSortItems(SortItem i1, SortItem i2)
	{
		float priority1 = i1.priority;
		float priority2 = i2.priority;
		return priority1 > priority2 ? -1 : priority1 < priority2 ? 1 : 0;
	}
	/// <summary>
	/// Prefab references assigned in the inspector are replaced with the results of FixPrefab
	/// before anything else uses them. The tag cooldown also starts at its configured value here.
	/// </summary>
	protected override void Awake()
	{
		base.Awake();

		noMatchPopupPrefab = LORNETIAPrefabManager.Instance.FixPrefab(noMatchPopupPrefab) as GameObject;

		for (int i = 0; i < horizontalLineClearPrefabs.Length; ++i)
		{
			horizontalLineClearPrefabs[i] = LORNETIAPrefabManager.Instance.FixPrefab(horizontalLineClearPrefabs[i]) as GameObject;
		}

		for (int i = 0; i < verticalLineClearPrefabs.Length; ++i)
		{
			verticalLineClearPrefabs[i] = LORNETIAPrefabManager.Instance.FixPrefab(verticalLineClearPrefabs[i]) as GameObject;
		}

		tagCooldown = TagCooldown;

		if (TEMP_gameOverPopup != null)
		{
			TEMP_gameOverPopup.SetActive(false);
		}



		// Awake itself does not block. Readiness is signalled later through IsAwakeDone.
		StartCoroutine(OnWPGameAwake());
	}

	/// <summary>
	/// The coroutine checks once per frame until SessionManager reports ready. IsAwakeDone is set
	/// only at that point.
	/// </summary>
	IEnumerator OnWPGameAwake()
	{
		while (!Singleton<SessionManager>.Instance.IsReady())
		{
			yield return null;
		}

		IsAwakeDone = true;
	}

	public void Setup(bool _reloadRuntime = false)
	{
		SetupBattleTexture();
		// isMatchOver must be cleared before outcomeTrigger is written, because the setter ignores
		// writes while a match is over, and the trigger would otherwise keep the previous match's
		// value.
		isMatchOver = false;
		isInHealthCountdown = false;
		matchOverPauseLock = false;

		usingAbility = false;
		usingAbilityState = null;

		outcomeTrigger = OutcomeTrigger.none;



		if (MisaFen.Singleton<ToastController>.HasInstance)
		{
			MisaFen.Singleton<ToastController>.Instance.block = true;
		}


		fightCardMode = MisaFen.Singleton<PlayerInfoScript>.Instance.StateData.IsFightCard;
		factionFeudMode = MisaFen.Singleton<PlayerInfoScript>.Instance.StateData.IsFactionFeud;

		var questData = MisaFen.Singleton<PlayerInfoScript>.Instance.StateData.CurrentActiveQuest;

		// A quest is substituted when there is no active quest, or when the Fight1 tutorial block
		// is unfinished outside PVP. A finished tutorial, or any faction feud, selects the book
		// quest, otherwise the FTUE quest is used. For example, a new player with no quest outside
		// PVP gets the FTUE quest at the save's difficulty.
		if (!UIManager.Instance.FTUE_V2)
		{
			var tutorialsDone = TutorialController.Instance.IsBlockComplete("Fight1");

			if (questData == null || (!tutorialsDone && !MisaFen.Singleton<PlayerInfoScript>.Instance.StateData.IsPVP))
			{
				var questId = tutorialsDone ? "Q_Book_1_A_001" : "Q_FTUE_000";

				if (MisaFen.Singleton<PlayerInfoScript>.Instance.StateData.IsFactionFeud)
				{
					questId = "Q_Book_1_A_001";
				}

				var newQuestData = DataManager<QuestDataManager, QuestData>.Instance.GetDataWithDifficulty(questId, MisaFen.Singleton<PlayerInfoScript>.Instance.SaveData.PlayerData.GetGameDifficulty());
				MisaFen.Singleton<PlayerInfoScript>.Instance.StateData.SetActiveQuest(newQuestData, newQuestData.League);

				questData = newQuestData;
			}
		}



		// The HUD is initialised before the wrestlers are built, because SetupWrestlersFromQuest
		// writes AbilityPopupShowingPlayer on it.
		BattleHudController.Instance.Init();

		SetupWrestlersFromQuest(questData);

		TutorialController.Instance.StartTutorialIfPrevStateComplete("Fight3_Init");

		//initialize counters
		opponentSwitchCounter = 0;
		playerSwitchCounter = 0;
		currentOpponentIndex = 0;
		currentPlayerIndex = 0;

		// The boost preview needs the rosters built above. The last argument is true in fight card
		// or faction feud mode.
		BoostController.Instance.UpdatePreviewBoosts(
			UserPlayers.ToList().ConvertAll(p => p.Wrestler).ToArray(),
			OpponentPlayers.ToList().ConvertAll(p => p.Wrestler).ToArray(),
			fightCardMode || factionFeudMode);


		SetupConsumables();

		// hud population complete
		BattleHudController.Instance.PopulateHoloHUD();
		BattleHudController.Instance.PopulateHeroHUD();

		inPinEvent = false;
	}

	private void SetupWrestlersFromQuest(QuestData questData)
	{
		// Team sizes come from the quest's XvY match type, except in PVP, where the opponent size
		// is recounted from the opponent list.
		XvYMatchType matchType = questData.GetXvYMatchType(true);
		int playerTeamSize = matchType.playerTeamSize;
		int opponentTeamSize = matchType.opponentTeamSize;

		if (MisaFen.Singleton<PlayerInfoScript>.Instance.StateData.IsPVP)
		{
			opponentTeamSize = 0;
			// The count stops at the first null entry. For example, [A, B, null, C] gives an
			// opponent team size of 2.
			foreach (WrestlerItem opponentWrestler in MisaFen.Singleton<PlayerInfoScript>.Instance.StateData.OpponentWrestlers)
			{
				if (opponentWrestler == null)
				{
					break;
				}

				++opponentTeamSize;
			}
		}

		Players = new PlayerState[2];
		AllPlayers = new PlayerState[playerTeamSize + opponentTeamSize];
		UserPlayers = new PlayerState[playerTeamSize];
		OpponentPlayers = new PlayerState[opponentTeamSize];

		// Teams stores references to the same roster arrays, so any later change to UserPlayers or
		// OpponentPlayers is seen through Teams as well.
		Teams = new TeamInfo[] { new TeamInfo(), new TeamInfo() };
		Teams[0].players = UserPlayers;
		Teams[1].players = OpponentPlayers;

		int allPlayersIndex = 0;
		// allPlayersIndex is not reset between the two teams, so AllPlayers holds the user slots
		// and then the opponent slots. In a 3v2 match, indices 0–2 are user wrestlers and 3–4 are
		// opponents, and each PlayerState is created with its index.
		for (int team = 0; team < 2; ++team)
		{
			int teamSize = team == 0 ? playerTeamSize : opponentTeamSize;
			WrestlerItem[] wrestlers = team == 0 ?
				MisaFen.Singleton<PlayerInfoScript>.Instance.StateData.PlayerWrestlers :
				MisaFen.Singleton<PlayerInfoScript>.Instance.StateData.OpponentWrestlers;
			// The list of used forms is rebuilt for each team, so duplicates are tracked only
			// within one side.
			List<string> usedFormIDs = new List<string>();

			for (int slot = 0; slot < teamSize; ++slot)
			{
				WrestlerItem wrestler = null;

				if (wrestlers != null && wrestlers.Length > slot)
				{
					wrestler = wrestlers[slot];
				}

				// An empty slot is filled from elsewhere. User slot 0 takes the current wrestler,
				// later user slots take GetNthWrestler given the forms already used, and an
				// opponent slot is built from the quest loadout at the same slot.
				if (wrestler == null)
				{
					if (team == 0)
					{
						if (slot == 0)
						{
							wrestler = MisaFen.Singleton<PlayerInfoScript>.Instance.SaveData.ResourcesData.GetCurrentWrestler();
						}
						else
						{
							wrestler = MisaFen.Singleton<PlayerInfoScript>.Instance.SaveData.ResourcesData.GetNthWrestler(usedFormIDs);
						}
					}
					else
					{
						wrestler = new WrestlerItem(questData.SetLoadouts[slot]);
					}
				}

				if (wrestler != null)
				{
					usedFormIDs.Add(wrestler.Form.ID);
				}

				PlayerState newPlayer = PlayerState.Create(allPlayersIndex);

				if (team == 0)
				{
					UserPlayers[slot] = newPlayer;
				}
				else
				{
					OpponentPlayers[slot] = newPlayer;
				}

				// The wrestler in slot 0 becomes the active lead for its side in Players.
				if (slot == 0)
				{
					Players[team] = newPlayer;
				}

				AllPlayers[allPlayersIndex] = newPlayer;
				++allPlayersIndex;

				newPlayer.Type = team == 0 ? PlayerType.User : PlayerType.Opponent;
				newPlayer.Wrestler = wrestler;
			}
		}

		// Init runs in a separate pass after every slot is filled, so each PlayerState exists
		// before any of them is initialised.
		foreach (PlayerState playerState in AllPlayers)
		{
			if (playerState != null)
			{
				playerState.Init(playerState.Type, playerState.Wrestler);
			}
		}

		BattleHudController.Instance.AbilityPopupShowingPlayer = Players[0];
	}

	public void SetupConsumables()
	{
		// When the feature is off, the method returns before clearing, so any existing consumable
		// list stays as it is.
		if (!UIManager.Instance.Consumable_r11_Active)
		{
			return;
		}

		// The list is cleared before the PVP check, which leaves PVP matches with no consumables.
		Teams[0].Consumables.Clear();

		if (MisaFen.Singleton<PlayerInfoScript>.Instance.StateData.IsPVP)
		{
			return;
		}

		int maxConsumableCount = MiscParams.ConsumableUsageLimitPerType;

		// The per-type limit comes from MiscParams, but an active faction feud replaces it with
		// the feud's own limit.
		if (MisaFen.Singleton<PlayerInfoScript>.Instance.StateData.IsFactionFeud &&
			MisaFen.Singleton<FactionFeudManager>.Instance.curFactionFeud != null)
		{
			maxConsumableCount = MisaFen.Singleton<FactionFeudManager>.Instance.curFactionFeud.consumableLimit;
		}

		for (int i = 0; i < MisaFen.Singleton<PlayerInfoScript>.Instance.SaveData.PlayerData.SelectedConsumableIDs.Count; ++i)
		{
			string consumableID = MisaFen.Singleton<PlayerInfoScript>.Instance.SaveData.PlayerData.SelectedConsumableIDs[i];
			var consumableData = DataManager<ConsumableDataManager, ConsumableData>.Instance.GetData(consumableID, true);

			// Unknown IDs, and consumables without an ability, are skipped without adding an
			// entry.
			if (consumableData == null)
			{
				continue;
			}

			if (consumableData.ConsumableAbility == null)
			{
				continue;
			}

			AbilityItem ai = new AbilityItem(consumableData.ConsumableAbility, false, true);
			AbilityState state = AbilityState.Create(PlayerType.User, string.Empty, ai, true);

			// The amount is capped at the limit. With a limit of 3, owning 1 gives 1 and owning 10
			// gives 3. An owned amount of 0 still adds an entry, with a count of 0.
			int amount = System.Math.Min(maxConsumableCount, Singleton<PlayerInfoScript>.Instance.SaveData.ResourcesData.GetCurrencyAmount(consumableData.ConsumableCurrency.ID));
			Teams[0].Consumables.Add(new TeamInfo.ConsumableInfo(consumableID, amount, state));
		}
	}

	public GameState GetCurrentGameState()
	{ return mGameState; }

	/*
	 * This is for the parts of the game that can't be paused by the pause menu
	 */
	public bool OKToPause()
	{
		bool result = true;
		// Pausing is refused only during loading, intro, entrance and waiting states. Every other
		// state allows it.
		switch (mGameState)
		{
		case GameState.WaitForLevelLoad:
		case GameState.Intro:
		case GameState.WrestlerEntrance:
		case GameState.WrestlerEntranceWaiting:
		case GameState.WaitForIntro:
		case GameState.Waiting:
			result = false;
			break;
		default:
			break;
		}

		return result;
	}

	/// <summary>
	/// This only schedules the reset. The pin state stays unchanged until
	/// ClearPinStateAfterKickedoutByMove runs.
	/// </summary>
	public void ScheduleClearPinGemCount()
	{
		ClearPinnedGemCountWhenTurnStart = true;
	}

	public void ClearPinStateAfterKickedoutByMove()
	{
		// if player or opponent had a kickout, we need to reset the pin hp
		if (ClearPinnedGemCountWhenTurnStart)
		{
			// The reset covers only the two leads in Players, not the wrestlers on the bench. Null
			// entries are skipped.
			for (int i = 0; i < Players.Length; ++i)
			{
				if (Players[i] != null)
				{
					Players[i].pinnedGemCount = 0;
					Players[i].pinned = false;
				}
			}
		}

		// The flag is lowered whether or not a reset happened, so each call to
		// ScheduleClearPinGemCount triggers at most one reset.
		ClearPinnedGemCountWhenTurnStart = false;
	}

	public bool InPinEvent
	{
		get { return inPinEvent; }
	}
	#endregion Private Methods

	#endregion Private
}
