/*
 * Holds one fighter's live battle state: HP and six combat stats built from a wrestler item, its
 * ability slots and badges, pin and submission status, timed bleed, damage-boost and recurring
 * effects, and values the AI reads. Create makes an empty instance, and Init then copies the
 * wrestler's abilities, passives and badges and calls InitStats. InitStats sets HP and stats,
 * scales them for non-PVP opponents, snapshots the base stats and clears the per-match flags;
 * Reset reruns only InitStats. Stat getters add badge script bonuses on every read, so the private
 * fields hold pre-badge values. CalculateBleedDamage, ProcessDamageBoost and
 * ProcessRecurringEffects each tick one of the timed lists.
 */
using CodeStage.AntiCheat.ObscuredTypes;
using MisaFen;
using System;
using System.Collections.Generic;
using UnityEngine;

[Serializable]
public class PlayerState
{
	/// <summary>
	/// Base for timed effects: each tick that spends a turn lowers turnsLeft, and the owning list
	/// drops an entry once it reaches zero or below.
	/// </summary>
	public class TurnsLimitedEffect
	{
		public ObscuredInt turnsLeft;
	}

	public class BleedInfo : TurnsLimitedEffect
	{
		/// <summary>
		/// Chance out of 100, per tick, that the bleed's damage is added; see CalculateBleedDamage.
		/// </summary>
		public ObscuredInt percentChance;
		public ObscuredInt damage;
	}

	public class DamageBoostInfo : TurnsLimitedEffect
	{
		/// <summary>
		/// The boost counts for attack colors that match this one under PZGameBlock's match-any
		/// rule; a query with GemType.None sums every active boost.
		/// </summary>
		public GemType color;
		public ObscuredInt damageBoostPercent;
	}

	public class RecurringEffectInfo : TurnsLimitedEffect
	{
		public AbilityState abilityState;
		/// <summary>
		/// Called once per tick with effectCallbackParam; true spends a turn, while false keeps
		/// turnsLeft so the effect runs again next tick. A null callback spends a turn each tick.
		/// </summary>
		public Func<object, bool> effectCallback;
		public object effectCallbackParam;
		/// <summary>
		/// When set, ticks are skipped while either fighter is pinned or in submission.
		/// </summary>
		public ObscuredBool ignoreWhenPinned;
		/// <summary>
		/// Script name; an effect named "SkipNumberOfTurns" has its status shown under !Type
		/// instead of Type.
		/// </summary>
		public ObscuredString Type;
	}

	/// <summary>
	/// MaxHP, Damage and the stat fields hold values that their setters have already clamped at
	/// zero; the stat fields exclude badge bonuses.
	/// </summary>
	private ObscuredInt _MaxHP;

	private ObscuredFloat _ATK;

	private ObscuredFloat _RCV;

	private ObscuredFloat _LCK;

	private ObscuredFloat _PWR;

	private ObscuredFloat _AGI;

	private ObscuredFloat _TEC;

	private ObscuredFloat _RES;

	private ObscuredFloat _CHT;

	private ObscuredInt _Damage;

	/// <summary>
	/// HP the fighter starts the match with, read from the wrestler in Init; InitStats and
	/// UpdateStats derive HP from it through the health boost.
	/// </summary>
	private ObscuredInt _MatchStartHP;

	/// <summary>
	/// Percent total built up by IncreaseDamageWhilePinned and read through
	/// GetDamageBonusWhilePinned.
	/// </summary>
	private ObscuredInt increasedDamageWhilePinned = 0;

	/// <summary>
	/// Extra ability levels per gem color; the constructor seeds every GemType with 0.
	/// </summary>
	private Dictionary<GemType, int> increasedAbilityLevels;

	/// <summary>
	/// The opponent wrestler that rpsMultiplier was last worked out for, used as the cache key in
	/// CalculateRPSMultiplier.
	/// </summary>
	private WrestlerItem lastRPSOpponent;

	private float rpsMultiplier;

	/// <summary>
	/// Snapshot of the raw stats taken at the end of InitStats and indexed by WrestlerStat values 0
	/// to 6; GetBaseStat returns it unchanged until InitStats runs again.
	/// </summary>
	private ObscuredFloat[] mBaseStats = new ObscuredFloat[7];

	/// <summary>
	/// Holds one entry per wrestler ability slot, null for an empty slot, so a list index equals
	/// the slot index.
	/// </summary>
	public List<AbilityState> AbilitySet = new List<AbilityState>();

	public List<AbilityState> PassiveAbilitySet = new List<AbilityState>();

	public List<BadgeItem> BadgeSet = new List<BadgeItem>();

	public List<BleedInfo> bleedList = new List<BleedInfo>();

	public List<DamageBoostInfo> damageBoostList = new List<DamageBoostInfo>();

	public List<RecurringEffectInfo> recurringEffectList = new List<RecurringEffectInfo>();

	public ObscuredBool pinned
	{
		get;
		set;
	}

	/// <summary>
	/// Set by BeginPin; BeginSubmission stores -1 here. origPinnedCounter keeps the starting value.
	/// </summary>
	public ObscuredInt pinnedCounter
	{
		get;
		set;
	}

	public ObscuredInt origPinnedCounter
	{
		get;
		set;
	}

	public GemType pinnedGemType
	{
		get;
		set;
	}

	/// <summary>
	/// Gem count for the pin, or for the submission gem after BeginSubmission; origPinnedGemCount
	/// keeps the starting count.
	/// </summary>
	public ObscuredInt pinnedGemCount
	{
		get;
		set;
	}

	public ObscuredInt origPinnedGemCount
	{
		get;
		set;
	}

	/// <summary>
	/// Counts BeginPin calls since the last InitStats.
	/// </summary>
	public ObscuredInt pinCount
	{
		get;
		set;
	}

	public ObscuredBool inSubmission
	{
		get;
		set;
	}

	public ObscuredInt submissionDamage
	{
		get;
		set;
	}

	public GemType submissionReplacedGemType
	{
		get;
		set;
	}

	public GemSelectionType submissionGemSelectionType
	{
		get;
		set;
	}

	public ObscuredBool submissionGemsSelected
	{
		get;
		set;
	}

	public ObscuredInt submissionTurnCount
	{
		get;
		set;
	}

	public GemModifier submissionReplaceGemModifier
	{
		get;
		set;
	}

	public object submissionReplaceGemModifierParam1
	{
		get;
		set;
	}

	public object submissionReplaceGemModifierParam2
	{
		get;
		set;
	}

	public PlayerType Type
	{
		get;
		set;
	}

	public WrestlerItem Wrestler
	{
		get;
		set;
	}

	/// <summary>
	/// Position passed to Create, -1 by default.
	/// </summary>
	public ObscuredInt allPlayersIndex
	{
		get;
		set;
	}

	public ObscuredInt MatchStartHP
	{
		get
		{
			return _MatchStartHP;
		}
	}

	public ObscuredInt MaxHP
	{
		get
		{
			return _MaxHP;
		}
		set
		{
			// Negative input is stored as 0, so MaxHP never goes below zero.
			_MaxHP = Math.Max(0, (int)value);
		}
	}

	public ObscuredInt HP
	{
		get;
		set;
	}

	public ObscuredInt HPBeforeElimination
	{
		get;
		private set;
	}

	public ObscuredBool Eliminated
	{
		get;
		private set;
	}

	public ObscuredInt Damage
	{
		get
		{
			return _Damage;
		}
		set
		{
			_Damage = Math.Max(0, (int)value);
		}
	}

	public ObscuredFloat ATK
	{
		get
		{
			// A read adds the badge bonus to the stored value and clamps again, so stored 10 with
			// a bonus of -15 reads as 0, while the setter clamps only the pre-bonus value. The
			// badge scripts run on every read.
			return Math.Max(0f, (float)_ATK + CalculateStatBonus(Wrestler, WrestlerStat.ATK));
		}
		set
		{
			_ATK = Math.Max(0f, (float)value);
		}
	}

	public ObscuredFloat PWR
	{
		get
		{
			return Math.Max(0f, (float)_PWR + CalculateStatBonus(Wrestler, WrestlerStat.PWR));
		}
		set
		{
			_PWR = Math.Max(0f, (float)value);
		}
	}

	public ObscuredFloat AGI
	{
		get
		{
			return Math.Max(0f, (float)_AGI + CalculateStatBonus(Wrestler, WrestlerStat.AGI));
		}
		set
		{
			_AGI = Math.Max(0f, (float)value);
		}
	}

	public ObscuredFloat TEC
	{
		get
		{
			return Math.Max(0f, (float)_TEC + CalculateStatBonus(Wrestler, WrestlerStat.TEC));
		}
		set
		{
			_TEC = Math.Max(0f, (float)value);
		}
	}

	public ObscuredFloat RES
	{
		get
		{
			return Math.Max(0f, (float)_RES + CalculateStatBonus(Wrestler, WrestlerStat.RES));
		}
		set
		{
			_RES = Math.Max(0f, (float)value);
		}
	}

	public ObscuredFloat CHT
	{
		get
		{
			return Math.Max(0f, (float)_CHT + CalculateStatBonus(Wrestler, WrestlerStat.CHT));
		}
		set
		{
			_CHT = Math.Max(0f, (float)value);
		}
	}

	public ObscuredInt TurnCount
	{
		get;
		set;
	}

	public ObscuredInt newPinMechanicHP
	{
		get;
		set;
	}

	public ObscuredBool cantBePinned
	{
		get;
		set;
	}

	public ObscuredBool cantLose
	{
		get;
		set;
	}

	public ObscuredBool cantBreakPin
	{
		get;
		set;
	}

	public ObscuredBool alwaysBreakPin
	{
		get;
		set;
	}

	public ObscuredInt totalDamageDealt
	{
		get;
		set;
	}

	/// <summary>
	/// Seeds increasedAbilityLevels with every GemType at 0, so GetAbilityLevelBonus can index it
	/// directly.
	/// </summary>
	public PlayerState()
	{
		increasedAbilityLevels = new Dictionary<GemType, int>();
		foreach (GemType value in Enum.GetValues(typeof(GemType)))
		{
			increasedAbilityLevels[value] = 0;
		}
	}

	/// <summary>
	/// Current stat including badge bonuses; HP comes back as its int value and any other stat as
	/// 0.
	/// </summary>
	public float GetStat(WrestlerStat stat)
	{
		switch (stat)
		{
		case WrestlerStat.ATK:
			return ATK;
		case WrestlerStat.PWR:
			return PWR;
		case WrestlerStat.AGI:
			return AGI;
		case WrestlerStat.TEC:
			return TEC;
		case WrestlerStat.RES:
			return RES;
		case WrestlerStat.CHT:
			return CHT;
		case WrestlerStat.HP:
			return (int)HP;
		default:
			return 0f;
		}
	}

	/// <summary>
	/// Same mapping as GetStat but without badge bonuses, reading the clamped stored fields.
	/// </summary>
	public float GetRawStat(WrestlerStat stat)
	{
		switch (stat)
		{
		case WrestlerStat.ATK:
			return _ATK;
		case WrestlerStat.PWR:
			return _PWR;
		case WrestlerStat.AGI:
			return _AGI;
		case WrestlerStat.TEC:
			return _TEC;
		case WrestlerStat.RES:
			return _RES;
		case WrestlerStat.CHT:
			return _CHT;
		case WrestlerStat.HP:
			return (int)HP;
		default:
			return 0f;
		}
	}

	/// <summary>
	/// Returns the snapshot made by InitStats; an enum value outside 0 to 6 returns 0.
	/// </summary>
	public float GetBaseStat(WrestlerStat stat)
	{
		int statIndex = (int)stat;
		if (statIndex >= 0 && statIndex < mBaseStats.Length)
		{
			return mBaseStats[statIndex];
		}
		return 0f;
	}

	/// <summary>
	/// Sets only allPlayersIndex; Init has to run before stats or abilities are read.
	/// </summary>
	public static PlayerState Create(int allplayersindex = -1)
	{
		PlayerState playerState = new PlayerState();
		playerState.allPlayersIndex = allplayersindex;
		return playerState;
	}

	/// <summary>
	/// Rebuilds current HP from the match start HP through the health boost, replacing the present
	/// HP; stats and abilities are untouched.
	/// </summary>
	public void UpdateStats()
	{
		HP = Singleton<BoostController>.Instance.ApplyHealth(Type, _MatchStartHP);
	}

	/// <summary>
	/// Appends to AbilitySet, PassiveAbilitySet and BadgeSet without clearing them, then sets the
	/// stats through InitStats.
	/// </summary>
	public void Init(PlayerType player, WrestlerItem wrestler)
	{
		Type = player;
		Wrestler = wrestler;
		lastRPSOpponent = null;
		_MatchStartHP = wrestler.GetCurrentHP();
		for (int i = 0; i < wrestler.AbilitySet.Length; i++)
		{
			AbilityItem abilityItem = wrestler.AbilitySet[i];
			if (abilityItem != null)
			{
				// GetAbilityLevelBonus is passed in so the ability can read this fighter's live
				// level bonus for its color.
				AbilityState abilityState = AbilityState.Create(Type, Wrestler.Form.GroupID, abilityItem, isConsumable: false, GetAbilityLevelBonus);
				// Stores the wrestler slot index on the state, matching its position in
				// AbilitySet.
				abilityState.Index = i;
				AbilitySet.Add(abilityState);
			}
			else
			{
				AbilitySet.Add(null);
			}
		}
		// Runs once AbilitySet is filled, because it ranks the active abilities; passive abilities
		// get no ordinal.
		CalcAbilityPriorityOrdinals();
		foreach (AbilityItem passiveAbility in Wrestler.PassiveAbilitySet)
		{
			if (passiveAbility != null)
			{
				PassiveAbilitySet.Add(AbilityState.Create(Type, Wrestler.Form.GroupID, passiveAbility, isConsumable: false));
			}
			else
			{
				PassiveAbilitySet.Add(null);
			}
		}
		InitBadges();
		InitStats();
	}

	/// <summary>
	/// With clear false the wrestler's badges are appended to the current set; with clear true the
	/// set is rebuilt and InitStats reruns, resetting HP, stats and match flags.
	/// </summary>
	public void InitBadges(bool clear = false)
	{
		if (clear)
		{
			BadgeSet.Clear();
		}
		foreach (BadgeItem badge in Wrestler.BadgeSet)
		{
			BadgeSet.Add(badge);
		}
		if (clear)
		{
			InitStats();
		}
	}

	/// <summary>
	/// Resets every non-null active and passive ability state.
	/// </summary>
	private void InitAbilityStats()
	{
		foreach (AbilityState item in AbilitySet)
		{
			if (item != null)
			{
				item.Reset();
			}
		}
		foreach (AbilityState passiveAbility in PassiveAbilitySet)
		{
			if (passiveAbility != null)
			{
				passiveAbility.Reset();
			}
		}
	}

	private void InitStats()
	{
		// HP comes from the wrestler's HP at match start and MaxHP from its full HP, each passed
		// through the health boost for this player type.
		HP = Singleton<BoostController>.Instance.ApplyHealth(Type, _MatchStartHP);
		MaxHP = Singleton<BoostController>.Instance.ApplyHealth(Type, Wrestler.HP);
		ATK = Wrestler.ATK;
		PWR = Wrestler.PWR;
		AGI = Wrestler.AGI;
		TEC = Wrestler.TEC;
		RES = Wrestler.RES;
		CHT = Wrestler.CHT;
		// Computer opponents outside PVP are scaled by the active quest's loadout factors: slot 0
		// for HP and slots 1 to 6 for ATK, PWR, AGI, TEC, RES and CHT.
		if (Type == PlayerType.Opponent && !Singleton<PlayerInfoScript>.Instance.StateData.IsPVP)
		{
			QuestLoadoutData setLoadout = Singleton<PlayerInfoScript>.Instance.StateData.CurrentActiveQuest.SetLoadout;
			// Ordinary quests scale HP and MaxHP, faction feuds leave HP as it is, and fight cards
			// scale HP only.
			if (!Singleton<PlayerInfoScript>.Instance.StateData.IsFightCard && !Singleton<PlayerInfoScript>.Instance.StateData.IsFactionFeud)
			{
				// CeilToInt rounds up, so HP 1000 with factor 1.25 gives 1250 and HP 101 with
				// factor 0.5 gives 51.
				HP = Mathf.CeilToInt((int)HP * setLoadout.AIStatsFactors[0]);
				MaxHP = Mathf.CeilToInt((int)MaxHP * setLoadout.AIStatsFactors[0]);
			}
			else if (Singleton<PlayerInfoScript>.Instance.StateData.IsFactionFeud)
			{
				HP = (int)HP;
			}
			else
			{
				HP = Mathf.CeilToInt((int)HP * setLoadout.AIStatsFactors[0]);
			}
			if (!Singleton<PlayerInfoScript>.Instance.StateData.IsFactionFeud)
			{
				// The setters store these values before badge bonuses, so the raw stored values
				// are scaled here and the getters add the bonus once when read.
				ATK = Mathf.CeilToInt((float)_ATK * setLoadout.AIStatsFactors[1]);
				PWR = Mathf.CeilToInt((float)_PWR * setLoadout.AIStatsFactors[2]);
				AGI = Mathf.CeilToInt((float)_AGI * setLoadout.AIStatsFactors[3]);
				TEC = Mathf.CeilToInt((float)_TEC * setLoadout.AIStatsFactors[4]);
				RES = Mathf.CeilToInt((float)_RES * setLoadout.AIStatsFactors[5]);
				CHT = Mathf.CeilToInt((float)_CHT * setLoadout.AIStatsFactors[6]);
			}
			if (!Singleton<PlayerInfoScript>.Instance.StateData.IsFightCard)
			{
				// Outside fight cards the scaled HP is written back to the wrestler item.
				Wrestler.SetCurrentHP(HP);
			}
		}
		// The snapshot is taken after any scaling, so base stats include the loadout factors but
		// not badge bonuses.
		for (int i = 0; i < 7; i++)
		{
			mBaseStats[i] = GetRawStat((WrestlerStat)i);
		}
		TurnCount = 0;
		pinCount = 0;
		pinned = false;
		inSubmission = false;
		cantBePinned = false;
		cantLose = false;
		cantBreakPin = false;
		// The HP for the newer pin rules starts at full MaxHP.
		newPinMechanicHP = MaxHP;
		totalDamageDealt = 0;
		InitAbilityStats();
	}

	/// <summary>
	/// Marks the fighter pinned and lights the pin effect on the user's or the opponent's side. It
	/// keeps both the working and the original counter and gem count, and each call adds one to
	/// pinCount.
	/// </summary>
	public void BeginPin(int counter, GemType gemType, int gemCount)
	{
		pinned = true;
		Singleton<BattleHudController>.Instance.pinMeter.SetPinnedFX(Type == PlayerType.User, isPinned: true);
		pinnedCounter = counter;
		origPinnedCounter = counter;
		pinnedGemType = gemType;
		pinnedGemCount = gemCount;
		origPinnedGemCount = pinnedGemCount;
		pinCount++;
	}

	/// <summary>
	/// Unlike BeginPin this sets inSubmission but not pinned, stores -1 in pinnedCounter, and
	/// reuses the pinned gem fields for the submission gem type and count. submissionGemsSelected
	/// and submissionTurnCount restart at false and 0.
	/// </summary>
	public void BeginSubmission(int damage, int gemCount, GemType submissiongemtype, GemType replacedgemtype, GemSelectionType selectionType, GemModifier replaceGemModifier, object replaceGemModifierParam1, object replaceGemModifierParam2)
	{
		inSubmission = true;
		Singleton<BattleHudController>.Instance.pinMeter.SetWarningLight(Type == PlayerType.User, lightOn: true);
		submissionDamage = damage;
		submissionReplacedGemType = replacedgemtype;
		submissionGemSelectionType = selectionType;
		submissionGemsSelected = false;
		submissionTurnCount = 0;
		submissionReplaceGemModifier = replaceGemModifier;
		submissionReplaceGemModifierParam1 = replaceGemModifierParam1;
		submissionReplaceGemModifierParam2 = replaceGemModifierParam2;
		pinnedCounter = -1;
		pinnedGemType = submissiongemtype;
		pinnedGemCount = gemCount;
		origPinnedGemCount = pinnedGemCount;
	}

	/// <summary>
	/// Reruns InitStats only; the ability, passive and badge lists are kept.
	/// </summary>
	public void Reset()
	{
		InitStats();
	}

	/// <summary>
	/// Collects the non-null abilities that pass CanUseAbility, in slot order.
	/// </summary>
	public List<AbilityState> GetUseableAbilitySlots()
	{
		List<AbilityState> useableAbilities = new List<AbilityState>();
		for (int i = 0; i < AbilitySet.Count; i++)
		{
			AbilityState ability = AbilitySet[i];
			if (ability != null && CanUseAbility(ability))
			{
				useableAbilities.Add(ability);
			}
		}
		return useableAbilities;
	}

	/// <summary>
	/// Returns WPGame's slot index for the chosen ability, or -1 when none is usable. Without
	/// prioritize the first usable slot is taken.
	/// </summary>
	public int GetUseableAbilitySlot(bool prioritize = false)
	{
		List<AbilityState> useableAbilitySlots = GetUseableAbilitySlots();
		if (useableAbilitySlots.Count > 0)
		{
			int chosenIndex = 0;
			if (prioritize)
			{
				foreach (AbilityState ability in useableAbilitySlots)
				{
					// Each ability caches its AI priority before the sort reads Priority.
					ability.CacheAIAbilityPriority();
				}
				useableAbilitySlots.Sort(CompareAbilityStates);
				int tiedCount = 0;
				int topPriority = -1;
				foreach (AbilityState ability in useableAbilitySlots)
				{
					// A negative priority leaves topPriority negative, so it is taken again from
					// the next entry. For example, priorities 4, 4, 2 give tiedCount 2, while
					// all-negative priorities count every entry as tied.
					if (topPriority < 0)
					{
						topPriority = ability.Priority;
					}
					if (ability.Priority == topPriority)
					{
						tiedCount++;
						continue;
					}
					break;
				}
				if (tiedCount > 1)
				{
					// Picks at random among the abilities tied for the top priority. The list is
					// sorted highest first, so the tied group is at the front and its size is
					// tiedCount.
					chosenIndex = LORNETIARandom.GetRandomIndex(tiedCount);
				}
			}
			return Singleton<WPGame>.Instance.GetAbilitySlotIndex(useableAbilitySlots[chosenIndex], this);
		}
		return -1;
	}

	/// <summary>
	/// True when any active ability is a finisher that CanUseAbility allows at this moment.
	/// </summary>
	public bool IsFinisherReady()
	{
		foreach (AbilityState item in AbilitySet)
		{
			if (item != null && item.IsFinisher() && CanUseAbility(item))
			{
				return true;
			}
		}
		return false;
	}

	/// <summary>
	/// Index into AbilitySet, which matches the wrestler slot because nulls are kept; -1 when no
	/// finisher is ready.
	/// </summary>
	public int GetReadyFinisherAbilityIndex()
	{
		int i = 0;
		for (int count = AbilitySet.Count; i < count; i++)
		{
			AbilityState abilityState = AbilitySet[i];
			if (abilityState != null && abilityState.IsFinisher() && CanUseAbility(abilityState))
			{
				return i;
			}
		}
		return -1;
	}

	/// <summary>
	/// Finds the first finisher slot whether or not it can be used now.
	/// </summary>
	public int GetFinisherAbilityIndex()
	{
		int i = 0;
		for (int count = AbilitySet.Count; i < count; i++)
		{
			AbilityState abilityState = AbilitySet[i];
			if (abilityState != null && abilityState.IsFinisher())
			{
				return i;
			}
		}
		return -1;
	}

	/// <summary>
	/// Orders higher priority first; List.Sort is not stable, so equal priorities can come out in
	/// any order.
	/// </summary>
	private int CompareAbilityStates(AbilityState a1, AbilityState a2)
	{
		int priority = a1.Priority;
		int priority2 = a2.Priority;
		if (priority > priority2)
		{
			return -1;
		}
		if (priority < priority2)
		{
			return 1;
		}
		return 0;
	}

	/// <summary>
	/// Maps each gem color to its current stat with badges; Loot returns 1 and any other color
	/// returns 0.
	/// </summary>
	public float GetStatForGemType(GemType gt)
	{
		switch (gt)
		{
		case GemType.Black:
			return ATK;
		case GemType.Red:
			return PWR;
		case GemType.Blue:
			return AGI;
		case GemType.Green:
			return TEC;
		case GemType.Yellow:
			return RES;
		case GemType.Purple:
			return CHT;
		case GemType.Loot:
			return 1f;
		default:
			return 0f;
		}
	}

	/// <summary>
	/// Base snapshot for the gem's stat; colors without a stat map to WrestlerStat.None and go
	/// through GetBaseStat's range check.
	/// </summary>
	public float GetBaseStatForGemType(GemType gt)
	{
		return GetBaseStat(GetWrestlerStatForGemType(gt));
	}

	public static WrestlerStat GetWrestlerStatForGemType(GemType gt)
	{
		switch (gt)
		{
		case GemType.Black:
			return WrestlerStat.ATK;
		case GemType.Red:
			return WrestlerStat.PWR;
		case GemType.Blue:
			return WrestlerStat.AGI;
		case GemType.Green:
			return WrestlerStat.TEC;
		case GemType.Yellow:
			return WrestlerStat.RES;
		case GemType.Purple:
			return WrestlerStat.CHT;
		default:
			return WrestlerStat.None;
		}
	}

	/// <summary>
	/// Inverse of GetWrestlerStatForGemType for the six combat stats; HP and any other stat give
	/// GemType.None.
	/// </summary>
	public static GemType GetGemTypeForWrestlerStat(WrestlerStat ws)
	{
		switch (ws)
		{
		case WrestlerStat.ATK:
			return GemType.Black;
		case WrestlerStat.PWR:
			return GemType.Red;
		case WrestlerStat.AGI:
			return GemType.Blue;
		case WrestlerStat.TEC:
			return GemType.Green;
		case WrestlerStat.RES:
			return GemType.Yellow;
		case WrestlerStat.CHT:
			return GemType.Purple;
		default:
			return GemType.None;
		}
	}

	/// <summary>
	/// Checks only the form's Defensive flag, whether or not the ability can be used now.
	/// </summary>
	public bool HasDefensiveAbility()
	{
		if (AbilitySet == null)
		{
			return false;
		}
		foreach (AbilityState item in AbilitySet)
		{
			if (item != null && item.Item != null && item.Item.Form != null && item.Item.Form.Defensive)
			{
				return true;
			}
		}
		return false;
	}

	/// <summary>
	/// First active ability whose form ID equals abilityID, or null.
	/// </summary>
	public AbilityState GetAbilityState(string abilityID)
	{
		return AbilitySet.Find((AbilityState m) => m != null && m.Item != null && m.Item.Form != null && m.Item.Form.ID == abilityID);
	}

	/// <summary>
	/// Requires an item and a form, then CanBeUsed, then IsAbilityEligible for the current pin
	/// state.
	/// </summary>
	public bool CanUseAbility(AbilityState ability)
	{
		if (ability != null && ability.Item != null && ability.Item.Form != null)
		{
			if (!ability.CanBeUsed())
			{
				return false;
			}
			return IsAbilityEligible(ability);
		}
		return false;
	}

	/// <summary>
	/// Defensive abilities are allowed only while pinned or in submission, and non-defensive ones
	/// only when neither is true.
	/// </summary>
	public bool IsAbilityEligible(AbilityState ability)
	{
		if (((bool)pinned || (bool)inSubmission) && !ability.Item.Form.Defensive)
		{
			return false;
		}
		if (!(bool)pinned && !(bool)inSubmission && ability.Item.Form.Defensive)
		{
			return false;
		}
		return true;
	}

	/// <summary>
	/// For each badge of the given wrestler, sums the float results of its WrestlerStat scripts,
	/// called with the stat in scriptParams. Null badges, badges without a form and null results
	/// add nothing, so two badges returning 3 and -1 for ATK give 2. It reads the wrestler item's
	/// badges, not this state's BadgeSet.
	/// </summary>
	public static float CalculateStatBonus(WrestlerItem wrestler, WrestlerStat stat)
	{
		float bonus = 0f;
		Dictionary<string, object> scriptParams = new Dictionary<string, object>();
		scriptParams["WrestlerStat"] = stat;
		foreach (BadgeItem badge in wrestler.BadgeSet)
		{
			if (badge == null || badge.Form == null)
			{
				continue;
			}
			for (int i = 0; i < badge.Form.Effects.Length; i++)
			{
				BadgeData.EffectInfo effectInfo = badge.Form.Effects[i];
				if (effectInfo.ScriptType != BadgeItem.ScriptType.WrestlerStat)
				{
					continue;
				}
				// The index i tells the badge which effect's script to run.
				object scriptResult = badge.CallScriptFunction(i, scriptParams);
				if (scriptResult != null)
				{
					// A non-null result must be a boxed float, because this unboxing cast accepts
					// no other type.
					bonus += (float)scriptResult;
				}
			}
		}
		return bonus;
	}

	/// <summary>
	/// Appends a bleed to the end of the list and shows its status for this player.
	/// </summary>
	public void AddBleed(int percentChance, int damage, int turnCount)
	{
		BleedInfo bleedInfo = new BleedInfo();
		bleedInfo.percentChance = percentChance;
		bleedInfo.damage = damage;
		bleedInfo.turnsLeft = turnCount;
		bleedList.Insert(bleedList.Count, bleedInfo);
		Singleton<StatusDisplayController>.Instance.ShowBleedStatus(bleedInfo, Type);
	}

	public void AddDamageBoost(GemType color, int damageBoostPercent, int turnCount)
	{
		DamageBoostInfo damageBoostInfo = new DamageBoostInfo();
		damageBoostInfo.color = color;
		damageBoostInfo.damageBoostPercent = damageBoostPercent;
		damageBoostInfo.turnsLeft = turnCount;
		damageBoostList.Insert(damageBoostList.Count, damageBoostInfo);
		Singleton<StatusDisplayController>.Instance.ShowDamageBoostStatus(damageBoostInfo, Type);
	}

	/// <summary>
	/// A turnCount of zero or less adds nothing. With processNow the effect runs once straight
	/// away, so a one-turn effect whose callback returns true ends at once and is neither stored
	/// nor shown.
	/// </summary>
	public void AddRecurringEffect(AbilityState abilityState, int turnCount, Func<object, bool> callback, object param, string scriptName, bool ignoreWhenPinned = false, bool processNow = true)
	{
		if (turnCount > 0)
		{
			RecurringEffectInfo recurringEffectInfo = new RecurringEffectInfo();
			recurringEffectInfo.abilityState = abilityState;
			recurringEffectInfo.turnsLeft = turnCount;
			recurringEffectInfo.effectCallback = callback;
			recurringEffectInfo.effectCallbackParam = param;
			recurringEffectInfo.ignoreWhenPinned = ignoreWhenPinned;
			recurringEffectInfo.Type = scriptName;
			if (processNow)
			{
				ProcessRecurringEffect(recurringEffectInfo);
			}
			if (recurringEffectInfo.turnsLeft > 0)
			{
				recurringEffectList.Add(recurringEffectInfo);
				PlayerType type = recurringEffectInfo.Type == "SkipNumberOfTurns" ? !Type : Type;
				Singleton<StatusDisplayController>.Instance.ShowRecurringStatus(recurringEffectInfo, type);
			}
		}
	}

	public bool ContainsRecurringEffect(Func<object, bool> effectCallback = null)
	{
		return FindRecurringEffect(effectCallback) != null;
	}

	/// <summary>
	/// Scans newest first and skips expired entries; a null callback matches any active effect, and
	/// a delegate is matched by equality.
	/// </summary>
	public RecurringEffectInfo FindRecurringEffect(Func<object, bool> effectCallback = null)
	{
		for (int i = recurringEffectList.Count - 1; i >= 0; i--)
		{
			RecurringEffectInfo recurringEffectInfo = recurringEffectList[i];
			if (recurringEffectInfo.turnsLeft > 0 && (effectCallback == null || recurringEffectInfo.effectCallback == effectCallback))
			{
				return recurringEffectInfo;
			}
		}
		return null;
	}

	/// <summary>
	/// Handles one tick: each active bleed loses a turn, then adds its damage when
	/// GetRandomIndex(100) is below percentChance. A bleed with turnsLeft 2 is rolled on two calls
	/// and removed on the second. Walking backwards lets RemoveAt run without skipping entries.
	/// </summary>
	public int CalculateBleedDamage()
	{
		int totalDamage = 0;
		for (int i = bleedList.Count - 1; i >= 0; i--)
		{
			BleedInfo bleedInfo = bleedList[i];
			if (bleedInfo.turnsLeft > 0)
			{
				bleedInfo.turnsLeft--;
				if (LORNETIARandom.GetRandomIndex(100) < bleedInfo.percentChance)
				{
					totalDamage += bleedInfo.damage;
				}
			}
			if (bleedInfo.turnsLeft <= 0)
			{
				bleedList.RemoveAt(i);
			}
		}
		return totalDamage;
	}

	/// <summary>
	/// Reads without ticking, so active boosts of 20 and 15 that both match Red give 35;
	/// ProcessDamageBoost does the countdown.
	/// </summary>
	public int CalculateDamageBoostPercent(GemType color)
	{
		int totalPercent = 0;
		for (int i = damageBoostList.Count - 1; i >= 0; i--)
		{
			DamageBoostInfo damageBoostInfo = damageBoostList[i];
			if (damageBoostInfo.turnsLeft > 0 && (color == GemType.None || PZGameBlock.DoBlockColorsMatch(damageBoostInfo.color, color, PZGameBlock.BlockColorMatchType.MatchAny)))
			{
				totalPercent += damageBoostInfo.damageBoostPercent;
			}
		}
		return totalPercent;
	}

	/// <summary>
	/// Each call spends one turn of every boost and drops any boost at zero.
	/// </summary>
	public void ProcessDamageBoost()
	{
		for (int i = damageBoostList.Count - 1; i >= 0; i--)
		{
			DamageBoostInfo damageBoostInfo = damageBoostList[i];
			if (damageBoostInfo.turnsLeft > 0)
			{
				damageBoostInfo.turnsLeft--;
			}
			if (damageBoostInfo.turnsLeft <= 0)
			{
				damageBoostList.RemoveAt(i);
			}
		}
	}

	/// <summary>
	/// Effects flagged ignoreWhenPinned pause while either fighter is pinned or in submission, but
	/// expired entries are still removed. Runs newest first.
	/// </summary>
	public void ProcessRecurringEffects(PlayerState otherPlayer)
	{
		for (int i = recurringEffectList.Count - 1; i >= 0; i--)
		{
			RecurringEffectInfo recurringEffectInfo = recurringEffectList[i];
			if (!(bool)recurringEffectInfo.ignoreWhenPinned || (!(bool)pinned && !(bool)inSubmission && !(bool)otherPlayer.pinned && !(bool)otherPlayer.inSubmission))
			{
				ProcessRecurringEffect(recurringEffectInfo);
			}
			if (recurringEffectInfo.turnsLeft <= 0)
			{
				recurringEffectList.RemoveAt(i);
			}
		}
	}

	/// <summary>
	/// Sets the effect's ability state as WPGame's current ability state before the callback runs.
	/// </summary>
	private void ProcessRecurringEffect(RecurringEffectInfo info)
	{
		if (info.turnsLeft > 0)
		{
			Singleton<WPGame>.Instance.currentAbilityState = info.abilityState;
			if (info.effectCallback == null || info.effectCallback(info.effectCallbackParam))
			{
				info.turnsLeft--;
			}
		}
	}

	/// <summary>
	/// Integer value of the PlayerType.
	/// </summary>
	public int GetPlayerIndex()
	{
		return Type.IntValue;
	}

	public int GetAILevel()
	{
		return (int)Wrestler.AILevel;
	}

	/// <summary>
	/// 300 total damage over 4 turns gives 75; a turn count of zero or less gives 0 rather than a
	/// division by zero.
	/// </summary>
	public float CalcAverageDamagePerTurn()
	{
		if (TurnCount <= 0)
		{
			return 0f;
		}
		return (int)totalDamageDealt / (float)(int)TurnCount;
	}

	/// <summary>
	/// A negative AI level encodes the lookahead itself, so -1 gives 0 and -3 gives 2. Other levels
	/// read LookaheadLevel from data, or 0 when no data is found.
	/// </summary>
	public int GetAILookaheadLevel()
	{
		int aILevel = GetAILevel();
		if (aILevel < 0)
		{
			return -aILevel - 1;
		}
		AILevelData aILevelData = GetAILevelData();
		if (aILevelData == null)
		{
			return 0;
		}
		return aILevelData.LookaheadLevel;
	}

	/// <summary>
	/// Returns 0 when this level has no AI data, as the AI getters below also do.
	/// </summary>
	public float GetAITagHPThresholdPercent_Self()
	{
		AILevelData aILevelData = GetAILevelData();
		if (aILevelData == null)
		{
			return 0f;
		}
		return aILevelData.TagHPThresholdPercent_Self;
	}

	public float GetAITagHPThresholdPercent_Partner()
	{
		AILevelData aILevelData = GetAILevelData();
		if (aILevelData == null)
		{
			return 0f;
		}
		return aILevelData.TagHPThresholdPercent_Partner;
	}

	public int GetAIFiveMatchPriority()
	{
		AILevelData aILevelData = GetAILevelData();
		if (aILevelData == null)
		{
			return 0;
		}
		return aILevelData.FiveMatchPriority;
	}

	public float GetAIHighestDamageChancePercent()
	{
		AILevelData aILevelData = GetAILevelData();
		if (aILevelData == null)
		{
			return 0f;
		}
		return aILevelData.HighestDamageChancePercent;
	}

	public int GetAIGemModifierPriority_AffectsSelf(GemModifier modifier)
	{
		AILevelData aILevelData = GetAILevelData();
		if (aILevelData == null)
		{
			return 0;
		}
		return aILevelData.GetGemModifierPriority_AffectsSelf(modifier);
	}

	public int GetAIGemModifierPriority_AffectsOpponent(GemModifier modifier)
	{
		AILevelData aILevelData = GetAILevelData();
		if (aILevelData == null)
		{
			return 0;
		}
		return aILevelData.GetGemModifierPriority_AffectsOpponent(modifier);
	}

	/// <summary>
	/// Negative levels have no data row; other levels are looked up by the level's string form.
	/// </summary>
	private AILevelData GetAILevelData()
	{
		int aILevel = GetAILevel();
		if (aILevel < 0)
		{
			return null;
		}
		return DataManager<AILevelDataManager, AILevelData>.Instance.GetData(aILevel.ToString(), true);
	}

	/// <summary>
	/// Cached per opponent wrestler and recomputed only when that wrestler differs from the
	/// previous call. The value is nonzero only when this class is strong against the opponent's
	/// class and has RPS data, and DamageBonusPercent 25 gives 0.25.
	/// </summary>
	public float CalculateRPSMultiplier(PlayerState opponent)
	{
		WrestlerItem opponentWrestler = ((opponent != null) ? opponent.Wrestler : null);
		if (opponentWrestler != lastRPSOpponent)
		{
			lastRPSOpponent = opponentWrestler;
			rpsMultiplier = 0f;
			if (opponent != null && opponent.Wrestler != null && Wrestler != null)
			{
				EraAndStableData classData = Wrestler.GetClassData();
				EraAndStableData opponentClassData = opponent.Wrestler.GetClassData();
				if (classData != null && opponentClassData != null && RPS.IsStrongAgainst(classData.ID, opponentClassData.ID) && DataManager<RPSDataManager, RPSData>.Instance.ContainsKey(classData.ID))
				{
					RPSData data = DataManager<RPSDataManager, RPSData>.Instance.GetData(classData.ID, true);
					if (data != null)
					{
						rpsMultiplier = data.DamageBonusPercent * 0.01f;
					}
				}
			}
		}
		return rpsMultiplier;
	}

	/// <summary>
	/// Adds to the color's level bonus; because the constructor seeds every color, the first branch
	/// runs only for keys missing from the dictionary.
	/// </summary>
	public void IncreaseAbilityLevel(GemType color, int amount)
	{
		if (!increasedAbilityLevels.ContainsKey(color))
		{
			increasedAbilityLevels[color] = amount;
		}
		else
		{
			increasedAbilityLevels[color] += amount;
		}
	}

	/// <summary>
	/// An out-of-range index or a missing wrestler does nothing; otherwise the bonus goes to the
	/// color of that slot's ability.
	/// </summary>
	public void IncreaseAbilityLevel(int abilityIndex, int amount)
	{
		if (Wrestler != null && Wrestler.AbilitySet != null && abilityIndex >= 0 && abilityIndex < Wrestler.AbilitySet.Length)
		{
			IncreaseAbilityLevel(Wrestler.AbilitySet[abilityIndex].Form.CType, amount);
		}
	}

	public void ClearIncreasedAbilityLevel(GemType color)
	{
		increasedAbilityLevels[color] = 0;
	}

	/// <summary>
	/// Returns 0 when no WPGame instance exists, so level bonuses apply only during a game.
	/// </summary>
	public int GetAbilityLevelBonus(GemType color)
	{
		if (Singleton<WPGame>.HasInstance)
		{
			return increasedAbilityLevels[color];
		}
		return 0;
	}

	/// <summary>
	/// Calls stack, so 10 then 15 gives 25.
	/// </summary>
	public void IncreaseDamageWhilePinned(int percent)
	{
		increasedDamageWhilePinned = (int)increasedDamageWhilePinned + percent;
	}

	public void ClearIncreasedDamageWhilePinned()
	{
		increasedDamageWhilePinned = 0;
	}

	/// <summary>
	/// Also returns 0 when no WPGame instance exists.
	/// </summary>
	public int GetDamageBonusWhilePinned()
	{
		if (Singleton<WPGame>.HasInstance)
		{
			return increasedDamageWhilePinned;
		}
		return 0;
	}

	/// <summary>
	/// In PVP the first three slots take their priority from the PVP config tray positions, written
	/// into the ability item itself. Non-null abilities are then sorted by
	/// WPGame.CompareAbilitiesByPriority and walked from the end. The first group gets ordinal 1,
	/// and the ordinal rises by one each time a non-negative priority changes, so priorities met in
	/// walk order as 2, 2, 5 get ordinals 1, 1, 2. Negative priorities always get ordinal 1.
	/// </summary>
	private void CalcAbilityPriorityOrdinals()
	{
		int i;
		if (Singleton<PlayerInfoScript>.Instance.StateData.IsPVP)
		{
			for (i = 0; i < AbilitySet.Count && i < 3; i++)
			{
				AbilityState abilityState = AbilitySet[i];
				if (abilityState == null || abilityState.Item == null)
				{
					continue;
				}
				switch (i)
				{
				case 0:
					abilityState.Item.AbilityPriority = DataManager<PVPConfigDataManager, DummyData>.Instance.MoveTrayPos1;
					break;
				case 1:
					abilityState.Item.AbilityPriority = DataManager<PVPConfigDataManager, DummyData>.Instance.MoveTrayPos2;
					break;
				case 2:
					abilityState.Item.AbilityPriority = DataManager<PVPConfigDataManager, DummyData>.Instance.MoveTrayPos3;
					break;
				}
			}
		}
		List<AbilityState> sortedAbilities = new List<AbilityState>(AbilitySet);
		sortedAbilities.RemoveAll((AbilityState m) => m == null || m.Item == null);
		sortedAbilities.Sort(WPGame.CompareAbilitiesByPriority);
		int previousPriority = -1;
		int ordinal = 1;
		for (i = sortedAbilities.Count - 1; i >= 0; i--)
		{
			// Init adds nulls for empty wrestler slots, so null entries and entries without an
			// item are removed from the copy before the sort and this loop.
			if (sortedAbilities[i].Item.AbilityPriority >= 0 && previousPriority >= 0 && sortedAbilities[i].Item.AbilityPriority != previousPriority)
			{
				ordinal++;
			}
			sortedAbilities[i].AbilityPriorityOrdinal = ((sortedAbilities[i].Item.AbilityPriority >= 0) ? ordinal : 1);
			previousPriority = sortedAbilities[i].Item.AbilityPriority;
		}
	}

	/// <summary>
	/// Keeps the HP held at elimination, drops HP to 0 and empties every ability's filled cost.
	/// </summary>
	public void Eliminate()
	{
		Eliminated = true;
		HPBeforeElimination = HP;
		HP = 0;
		foreach (AbilityState item in AbilitySet)
		{
			// Init adds null for empty slots, so those are skipped.
			if (item != null)
			{
				item.CostFilled = 0;
			}
		}
	}

	public void Resurrect()
	{
		Eliminated = false;
		HP = MaxHP;
		// Revives the fighter at full MaxHP. The start HP that UpdateStats and the match's damage
		// report work from becomes the wrestler's full HP before health boosts, as Init's is.
		_MatchStartHP = Wrestler.HP;
	}
}
