/*
 * Models one wrestler instance, owned or opponent, by pairing a static WrestlerData form with
 * per-instance progression: XP, gear tier and slots, ability levels, trainers, skins, and HP with
 * injury timestamps. The constructors build it from opponent data, quest loadouts, AI-vs-AI
 * settings, raw IDs or saved dictionaries, and most end in PopulatePersistentBuffs. That method
 * turns gear into boosts and then calls RefreshPersistentParameterBoostValue, whose per-stat
 * arrays are added to the level-curve stats. Level comes from LevelData, which the Xp setter
 * refreshes, and GetCurrentHP works out recovery lazily against server time. SaveToDict,
 * Deserialize and UpdateWrestler move state through string-keyed dictionaries, while the static
 * mMaxUniqueId counter is shared by every instance.
 */
using UnityEngine;
using System;
using System.Collections;
using System.Collections.Generic;
using System.Linq;
using System.Text.RegularExpressions;
using MisaFen;
using CodeStage.AntiCheat.ObscuredTypes;

public class WrestlerItem
{
	/// <summary>
	/// Shared by every instance. AssignUniqueId increments it, and Deserialize and UpdateWrestler
	/// raise it to any larger numeric ID they load, so later IDs do not repeat loaded ones.
	/// </summary>
	private static int mMaxUniqueId = 0;


	/// <summary>
	/// Backing value for Xp. Write it through the Xp property so that _levelData is recomputed
	/// along with it.
	/// </summary>
	private ObscuredInt _Xp = 0;
	/// <summary>
	/// Raw trainee ID as stored. The TraineeID getter prefers the current Form.ID of the owned
	/// wrestler that GetTrainee resolves it to.
	/// </summary>
	private string _TraineeID = null;
	/// <summary>
	/// Cached level data. The Xp setter replaces it, and LevelData reloads it when it is null or
	/// when the level cap has changed.
	/// </summary>
	private XPLevelData _levelData;
	#region Public Variables
	public string UniqueId { get; private set; }
	public int StartedRarity { get; private set; }

	public AbilityItem[] AbilitySet;
	public bool Favorite { get; private set; }

	/// <summary>
	/// A 1-based gear tier. PopulatePersistentBuffs and SetBotWrestler index gearData.Tiers with
	/// _GearLevel - 1. The GearLevel getter reports any value below 1 as 1, but the raw field is
	/// used directly elsewhere.
	/// </summary>
	public ObscuredInt _GearLevel = 1;

	/// <summary>
	/// One flag per gear slot, true when the slot's gear is equipped. Copies into it are bounded by
	/// its fixed JaegerGearSlotCount length.
	/// </summary>
	public ObscuredBool[] GearSlotState = new ObscuredBool[ MiscParams.JaegerGearSlotCount ];

	/// <summary>
	/// Holds cards copied from Form.InnateCards in order. IsInnateCardUnlocked reads the unlock
	/// level at the same index in Form.InnateCardUnlockLevels, so positions matter.
	/// </summary>
	public AbilityItem[] InnateCards = new AbilityItem[10];
	/// <summary>
	/// Searched after InnateCards by GetAbility, and merged with InnateCards when Deserialize
	/// resolves the Loadout.
	/// </summary>
	public AbilityItem[] LearnedCards = new AbilityItem[5];
	/// <summary>
	/// Ability IDs of the equipped set. SaveToDict rewrites it from AbilitySet and fills slots past
	/// the set with empty strings. Deserialize turns it back into AbilitySet.
	/// </summary>
	public string[] Loadout = new string[5];
	public AbilityItem[] PassiveAbilitySet = new AbilityItem[0];
	/// <summary>
	/// Badge UniqueIds parallel to BadgeSet. SaveToDict writes -1 for an empty slot.
	/// </summary>
	public int[] BadgeLoadout = new int[5];
	public BadgeItem[] BadgeSet = new BadgeItem[5];

	public ObscuredInt Xp {
		get {
			return _Xp;
		}
		set {
			_Xp = value;
			// Recomputed on every assignment, so Level and every stat built on LevelGrowth change
			// as soon as Xp is set.
			this._levelData = DataManager<JaegerLevelDataManager, JaegerLevelData>.Instance.GetLevelData(this);
		}
	}
	public ObscuredInt CurrentHP { get; set; }
	/// <summary>
	/// Unix time of the last HP change while below full. A value of 0 tells GetCurrentHP that the
	/// wrestler is at full base HP.
	/// </summary>
	public ObscuredUInt HPUpdatedTime { get; private set; }
	/// <summary>
	/// Unix time at which HP dropped to 0 or below. A value of 0 means not injured. IsInjured
	/// clears it once the rarity-based injury time has passed.
	/// </summary>
	public ObscuredUInt HPInjuredTime { get; set; }
	public bool IsBot = false;
	public bool InFightCard { get; set; }
	public bool InFactionFeud { get; set; }
	public bool IsPlayerOwned { get; set; }

	public bool IsSkinLocked { get; set; }
	public Trainer[] Trainers { get; private set; }
	public bool IsComingSoon { get; set; }
	public BoostItem[] PersistentBuffs { get; private set; }
	#endregion

	#region Constructors
	/// <summary>
	/// Builds an opponent from server data. Level, cards, gear slots, trainers, skin and badges
	/// come from opData. Buffs are populated before CurrentHP so that the starting HP includes gear
	/// boosts. Each non-null badge entry becomes a new BadgeItem at the same index.
	/// </summary>
	public WrestlerItem (WPOpponentWrestlerData opData, int ailevel = 0, bool _player_own = false) {
		IsBot = !_player_own;


		Form = DataManager<WrestlerDataManager, WrestlerData>.Instance.GetData(opData.ID, true);

		HPUpdatedTime = 0;
		HPInjuredTime = 0;
		// Sets Xp to the amount GetXPToReachLevel returns for opData.level, which also refreshes
		// the level data.
		Xp = DataManager<JaegerLevelDataManager, JaegerLevelData>.Instance.GetXPToReachLevel(opData.level);

		PopulateOpponentAbilitySet(opData.cards);
		PopulatePassiveAbility();

		_GearLevel = opData.gearLevel;
		if(opData.gearSlots != null)
		{
			// The copy stops at the shorter of the two arrays, so extra source flags are ignored
			// and any slots not covered keep their current value.
			for(int id = 0; id < opData.gearSlots.Length && id < GearSlotState.Length; ++id)
			{
				GearSlotState[ id ] = opData.gearSlots[ id ];
			}
		}

		StartedRarity = Form.Rarity;
		// Trainers and skins are only set up when a UIManager singleton exists.
		if(MisaFen.Singleton<UIManager>.HasInstance)
		{
			if(opData.trainers != null)
			{
				Trainers = new Trainer[ opData.trainers.Length ];
				for(int i = 0; i < opData.trainers.Length; i++)
				{
					Trainers[ i ] = new Trainer(opData.trainers[i].wrestlerID, opData.trainers[i].talent, _player_own, true);
				}
			}

			if(MisaFen.Singleton<UIManager>.Instance.DevSkin_Active)
			{
				//enable skin mods
				if(!string.IsNullOrEmpty(opData.skinVisualID))
				{
					EquipSkin(opData.skinVisualID);
				}
				else
				{
					EquipSkin(string.Empty);
				}

				if(opData.skinBoostCount > 0)
				{
					// Only the array length carries the boost count here. The entries themselves
					// stay null.
					acquiredSkinIDs = new string[ opData.skinBoostCount ];
				}
			}
		}

		for( int i = 0; i < opData.badges.Length; ++i)
		{
			if(opData.badges[i] != null)
			{
				BadgeItem badge = new BadgeItem(DataManager<BadgeDataManager, BadgeData>.Instance.GetData(opData.badges[i].ID));
				badge.BadgeLevel = opData.badges[i].level;
				BadgeSet[i] = badge;
			}
		}

		// Must follow the gear level and slot copy above, because the buffs are read from
		// _GearLevel and GearSlotState.
		PopulatePersistentBuffs();

		CurrentHP = HP;
		AILevel = ailevel;
	}

	/// <summary>
	/// Builds a fresh wrestler at whatever level the level data gives for zero Xp.
	/// PopulateInnateCards must run before PopulateDefaultAbilitySet, which picks unlocked cards
	/// out of InnateCards.
	/// </summary>
	public WrestlerItem(WrestlerData Data, int ailevel = 0)
	{
		Form = Data;
		// CurrentHP is read here, before PopulatePersistentBuffs fills the boost arrays, so it
		// holds HP without gear boosts.
		CurrentHP = HP;
		HPUpdatedTime = 0;
		HPInjuredTime = 0;
		StartedRarity = Form.Rarity;
		AILevel = ailevel;

		PopulateInnateCards();
		PopulateDefaultAbilitySet();
		PopulatePassiveAbility();
		PopulatePersistentBuffs();

		if (MisaFen.Singleton<UIManager>.Instance.DevSkin_Active) {
			EquipSkin ("");
		}
	}
		
	public WrestlerItem(string WrestlerID, int ailevel = 0)
	{
		// Same setup as the WrestlerData constructor, but it looks the form up by ID first.
		Form = DataManager<WrestlerDataManager, WrestlerData>.Instance.GetData(WrestlerID, true);
		CurrentHP = HP;
		HPUpdatedTime = 0;
		HPInjuredTime = 0;
		StartedRarity = Form.Rarity;
		AILevel = ailevel;

		PopulateInnateCards();
		PopulateDefaultAbilitySet();
		PopulatePassiveAbility();
		PopulatePersistentBuffs();

		if (MisaFen.Singleton<UIManager>.Instance.DevSkin_Active) {
			EquipSkin ("");
		}
	}

	/// <summary>
	/// Builds a quest bot from a loadout: trainers, level, AI level, gear tier and abilities.
	/// SetWrestlerLevel and the gear level come before PopulatePersistentBuffs, because the boost
	/// amounts are measured against the base stats at the current level.
	/// </summary>
	public WrestlerItem (QuestLoadoutData loadout)
    {
		IsBot = true;
		Form = DataManager<WrestlerDataManager, WrestlerData>.Instance.GetData(loadout.WrestlerID, true);
		HPUpdatedTime = 0;
		HPInjuredTime = 0;
		StartedRarity = Form.Rarity;
		Trainers = loadout.Trainers.ToArray();
		SetWrestlerLevel (loadout.WrestlerLevel, loadout.AILevel);
		_GearLevel = loadout.WrestlerGearLevel;
		PopulateOpponentAbilitySet (loadout);
		PopulatePersistentBuffs ();

		CurrentHP = HP;

		if (MisaFen.Singleton<UIManager>.Instance.DevSkin_Active) {
			EquipOpponentSkin (loadout.SkinVisualID);
			// Sized by the skin boost count, the same way the opData constructor does it. The
			// entries stay null.
			acquiredSkinIDs = new string[ loadout.SkinBoostCount ];
		}
    }

	/// <summary>
	/// The two ownership flags are set before Deserialize, because DeserializeTrainerArray uses
	/// IsPlayerOwned when it builds each Trainer.
	/// </summary>
	public WrestlerItem (Dictionary<string, object> dict, bool isPlayerOwned = false)
	{
		IsBot = !isPlayerOwned;
		IsPlayerOwned = isPlayerOwned;
		Deserialize(dict);
	}


	/// <summary>
	/// Builds an AI-vs-AI combatant. Non-null abilities or trainers arguments replace the ones in
	/// wrestlerSetting. When wrestlerSetting is null, nothing is initialised and Form stays null.
	/// </summary>
	public WrestlerItem(AIvsAISettings.WrestlerSetting wrestlerSetting,AIvsAISettings.AbilitySetting[] abilities = null,AIvsAISettings.TrainerSetting[] trainers = null)
	{
		if(wrestlerSetting != null)
		{
			IsBot = true;
			Form = DataManager<WrestlerDataManager, WrestlerData>.Instance.GetData(wrestlerSetting.wrestlerID.Trim(), true);

			HPUpdatedTime = 0;
			HPInjuredTime = 0;
			StartedRarity = Form.Rarity;

			if(trainers == null)
			{
				trainers = wrestlerSetting.trainers;
			}
			// A null trainer list gives a zero-length array rather than a null Trainers.
			Trainers = new Trainer[ trainers == null ? 0 : trainers.Length ];
			for (int i = 0; i < Trainers.Length; i++)
			{
				var trainerSetting = trainers[ i ];
				Trainers[ i ] = new Trainer(trainerSetting.wrestlerID, trainerSetting.talent, false, false);
			}

			SetWrestlerLevel (wrestlerSetting.wrestlerLevel, wrestlerSetting.aiLevel);
			_GearLevel = wrestlerSetting.gearLevel;
			PopulateOpponentAbilitySet (abilities == null ? wrestlerSetting.abilities : abilities);
			PopulatePersistentBuffs ();

			CurrentHP = HP;

			if (MisaFen.Singleton<UIManager>.Instance.DevSkin_Active) 
			{
				EquipSkin();
			}
		}
	}

	public static void ResetMaxUniqueId()
	{
		mMaxUniqueId = 0;
	}

	/// <summary>
	/// Hands out the next number as a string. For example, after IDs "3" and "7" have been loaded,
	/// the next call yields "8".
	/// </summary>
	public void AssignUniqueId()
	{
		++mMaxUniqueId;
		UniqueId = mMaxUniqueId.ToString();
	}

	/// <summary>
	/// Resets progression to a fresh state: zero Xp, gear tier 1, default cards and abilities, and
	/// rebuilt buffs. Xp is cleared first so that the HP read on the next line uses the level-0-Xp
	/// curve.
	/// </summary>
	public void InitWrestler()
	{
		Xp = 0;
		CurrentHP = (ObscuredInt)HP;
		HPUpdatedTime = 0;
		HPInjuredTime = 0;
		_GearLevel = 1;
		InFightCard = false;
		IsSkinLocked = false;

		PopulateInnateCards ();
		PopulateDefaultAbilitySet ();
		PopulatePassiveAbility ();
		PopulatePersistentBuffs ();
	}

	#endregion

	public ObscuredInt AILevel { get; private set; }

	/// <summary>
	/// The static data record for the current rarity. Almost every getter here dereferences it.
	/// </summary>
	public WrestlerData Form { get; private set; }

	/// <summary>
	/// Returns 1 once promotion has raised Form.Rarity above StartedRarity, and 0 otherwise. It is
	/// stored as an int in the save dictionary.
	/// </summary>
	public int IsEvoed
	{
		get
		{
			return ((StartedRarity >= Form.Rarity)) ? 0 : 1;
		}
	}

	public int MaxLevel
	{
		get
		{
			return Form.MaxLevel;
		}
	}

	public int Level
	{
		get
		{
			return LevelData.mCurrentLevel;
		}
	}

	/// <summary>
	/// Runs from 0 at level 1 to 1 at MaxLevel. For example, level 26 of 51 gives 25 / 50 = 0.5.
	/// </summary>
	private float LevelPct
	{
		get
		{
			return (Level - 1) / (float)(MaxLevel - 1);
		}
	}

	/// <summary>
	/// Computes 2^LevelPct - 1, a convex curve from 0 to 1. At 0.5 it gives about 0.414.
	/// </summary>
	private float ExpCurve
	{
		get
		{
			return (float)(Math.Pow(2, LevelPct) - 1);
		}
	}

	/// <summary>
	/// Blends the exponential curve with the linear LevelPct using GrowthFactor: 0 keeps the curve
	/// and 1 gives linear growth. For example, with pct 0.5 and factor 0.5 the result is 0.414 +
	/// (0.5 - 0.414) * 0.5 ≈ 0.457.
	/// </summary>
	private float LevelGrowth
	{
		get
		{
			return ExpCurve + (LevelPct - ExpCurve) * Form.GrowthFactor;
		}
	}

	/// <summary>
	/// Interpolates between MinHP and MaxHP by LevelGrowth, truncates the result, and adds the flat
	/// gear boost. For example, with MinHP 1000, MaxHP 3000 and growth 0.457 it gives 1000 + 914 =
	/// 1914 plus the boost.
	/// </summary>
	public int HP
	{
		get
		{
		
			return Form.MinHP + (int)((Form.MaxHP - Form.MinHP) * LevelGrowth) + PersistentParameterBoost[(int)WrestlerStat.HP];
		}
	}

	/// <summary>
	/// Uses the same formula as HP, driven by the ATK bounds and the ATK boost slot. PWR, AGI, TEC,
	/// RES and CHT below follow the same pattern.
	/// </summary>
	public int ATK
	{
		get
		{
			return Form.MinATK + (int)((Form.MaxATK - Form.MinATK) * LevelGrowth) + PersistentParameterBoost[(int)WrestlerStat.ATK];
		}
	}
	public int PWR
	{
		get
		{
			return Form.MinPWR + (int)((Form.MaxPWR - Form.MinPWR) * LevelGrowth)  + PersistentParameterBoost[(int)WrestlerStat.PWR];
		}
	}
	public int AGI
	{
		get
		{
			return Form.MinAGI + (int)((Form.MaxAGI - Form.MinAGI) * LevelGrowth)  + PersistentParameterBoost[(int)WrestlerStat.AGI];
		}
	}
	public int TEC
	{
		get
		{
			return Form.MinTEC + (int)((Form.MaxTEC - Form.MinTEC) * LevelGrowth)  + PersistentParameterBoost[(int)WrestlerStat.TEC];
		}
	}
	public int RES
	{
		get
		{
			return Form.MinRES + (int)((Form.MaxRES - Form.MinRES) * LevelGrowth)  + PersistentParameterBoost[(int)WrestlerStat.RES];
		}
	}
	public int CHT
	{
		get
		{
			return Form.MinCHT + (int)((Form.MaxCHT - Form.MinCHT) * LevelGrowth) + PersistentParameterBoost[(int)WrestlerStat.CHT];
		}
	}

	/// <summary>
	/// The level-curve value without gear boosts. RefreshPersistentParameterBoostValue measures
	/// boosts against these base values, so the boosts never compound on earlier boosts.
	/// </summary>
	public int HP_BASE
	{
		get
		{
			return Form.MinHP + (int)((Form.MaxHP - Form.MinHP) * LevelGrowth);
		}
	}

	public int ATK_BASE
	{
		get
		{
			return Form.MinATK + (int)((Form.MaxATK - Form.MinATK) * LevelGrowth);
		}
	}
	public int PWR_BASE
	{
		get
		{
			return Form.MinPWR + (int)((Form.MaxPWR - Form.MinPWR) * LevelGrowth);
		}
	}
	public int AGI_BASE
	{
		get
		{
			return Form.MinAGI + (int)((Form.MaxAGI - Form.MinAGI) * LevelGrowth);
		}
	}
	public int TEC_BASE
	{
		get
		{
			return Form.MinTEC + (int)((Form.MaxTEC - Form.MinTEC) * LevelGrowth);
		}
	}
	public int RES_BASE
	{
		get
		{
			return Form.MinRES + (int)((Form.MaxRES - Form.MinRES) * LevelGrowth);
		}
	}
	public int CHT_BASE
	{
		get
		{
			return Form.MinCHT + (int)((Form.MaxCHT - Form.MinCHT) * LevelGrowth);
		}
	}
	/// <summary>
	/// Flat per-stat additions indexed by WrestlerStat. They are rebuilt from PersistentBuffs and
	/// added into HP, ATK and the other stat getters.
	/// </summary>
	protected int[] PersistentParameterBoost = new int[(int)WrestlerStat.Count];
	/// <summary>
	/// Per-stat defense amounts collected from the same buff previews as the flat boosts.
	/// </summary>
	protected int[] PersistentParameterDefenseBoost = new int[(int)WrestlerStat.Count];

	/// <summary>
	/// Zeroes both boost arrays, then previews each persistent buff against every gem-mapped base
	/// stat and against HP_BASE, adding the rise over base into the arrays. Finally,
	/// PersistentBuffs is reassigned from the list built during the pass.
	/// </summary>
	protected void RefreshPersistentParameterBoostValue()
	{
		int stat_index;
		float[] tempBase = new float[(int)WrestlerStat.Count];
		for(stat_index = 0; stat_index < ((int)WrestlerStat.Count); ++stat_index)
		{
			// Clearing first makes repeated calls recompute the arrays instead of adding onto
			// earlier results.
			PersistentParameterBoost[stat_index] = 0;
			PersistentParameterDefenseBoost[stat_index] = 0;
		}

		// HP is left out of tempBase. It is measured separately against HP_BASE with the Health
		// effect below.
		tempBase[(int)WrestlerStat.ATK] = ATK_BASE;
		tempBase[(int)WrestlerStat.PWR] = PWR_BASE;
		tempBase[(int)WrestlerStat.AGI] = AGI_BASE;
		tempBase[(int)WrestlerStat.TEC] = TEC_BASE;
		tempBase[(int)WrestlerStat.RES] = RES_BASE;
		tempBase[(int)WrestlerStat.CHT] = CHT_BASE;

		List<BoostItem> newPersisentBuff = new List<BoostItem> ();
		foreach (BoostItem item in PersistentBuffs)
		{
			BuffData[] affBuff ={new BuffData (item)};

			bool useful = true;
			int difference = 0;
			GemType gemType = GemType.Black;
			// Shifting left one bit per pass visits each single-bit GemType value from Black up to
			// Purple, mapping each one to its stat.
			while (gemType <= GemType.Purple)
			{
				stat_index = (int)PlayerState.GetWrestlerStatForGemType(gemType);
				float defenseBoost = 0.0f;
				float boostedStat = 0.0f;
				MisaFen.Singleton<BoostController>.Instance.GetBoostPreviewEffectR15 (BuffData.BuffEffectType.GemDamage, affBuff, tempBase[stat_index], false,gemType, GemModifier.None, GemType.None, AbilityType.None, out boostedStat,out defenseBoost);
				// Both values are truncated before subtracting. For example, a base of 120 boosted
				// to 138.6 adds 18.
				difference = (int)boostedStat - (int)tempBase[stat_index];
				if(difference > 0)
				{
					useful = false;
				}
				PersistentParameterBoost[stat_index]+= difference;

				difference = (int)defenseBoost;
				PersistentParameterDefenseBoost[stat_index]+= difference;
				if(difference > 0)
				{
					useful = false;
				}
				gemType = (GemType)((int)gemType << 1);
			}

		    float finalHPValue = 0.0f;
			// The HP boost is the Health-effect result minus HP_BASE, added to the HP slot.
			MisaFen.Singleton<BoostController>.Instance.GetBoostEffectR15 (BuffData.BuffEffectType.Health, affBuff, HP_BASE, false, GemType.None, GemModifier.None, GemType.None, AbilityType.None,out finalHPValue);
			difference = (int)finalHPValue - HP_BASE;
			PersistentParameterBoost[(int)WrestlerStat.HP] += difference;
			if(difference > 0)
			{
				useful = false;
			}

			if (useful)
				newPersisentBuff.Add (item);
		}
		PersistentBuffs = newPersisentBuff.ToArray();
	}

	public XPLevelData LevelData
	{
		get
		{
			// Reloads the level data when the cap reported for this wrestler no longer matches the
			// cached mMaxLevel, so a changed cap takes effect without an Xp write.
			if (_levelData == null || _levelData.mMaxLevel != DataManager<JaegerLevelDataManager, JaegerLevelData>.Instance.GetLevelCap(this))
			{
				_levelData = DataManager<JaegerLevelDataManager, JaegerLevelData>.Instance.GetLevelData(this);
			}
			return _levelData;
		}
	}

	// SKIN
	public string[] acquiredSkinIDs = {  };

	/// <summary>
	/// The group's default skin visual always counts as owned. Any other visual is mapped to its
	/// SkinData and checked against acquiredSkinIDs, and a visual with no SkinData is not owned.
	/// </summary>
	public bool IsAcquiredSkin(SkinVisualData skinVisual)
	{
		if(skinVisual.ID == this.Form.SSGroup.DefaultSkinVisualID)
		{
			return true;
		}

		SkinData skin = DataManager<SkinDataManager, SkinData>.Instance.Find(skinVisual);

		if(skin == null) return false;
		return (acquiredSkinIDs.Contains(skin.ID));
	}

	public bool IsAcquiredSkin(SkinData skin)
	{
		return (acquiredSkinIDs.Contains(skin.ID));
	}
		
	/// <summary>
	/// Looks the visual up in the form's group. If the lookup returns null, the current
	/// EquipedSkinVisual stays in place.
	/// </summary>
	public void EquipSkin(string skinVisualID = "")
	{
		SkinVisualData equipment = this.Form.SSGroup.GetSkinVisualData(skinVisualID);

		if(equipment != null)
		{
			EquipedSkinVisual = equipment;
		}
	}

	public void EquipOpponentSkin(string skinVisualID = "")
	{
		SkinVisualData equipment = this.Form.SSGroup.GetSkinVisualData(skinVisualID);

		if(equipment != null)
		{
			EquipedSkinVisual = equipment;
		}
	}

	#region Visual Stuffs
	/// <summary>
	/// Stays null until some EquipSkin call finds a visual. When skins are active, PortraitTexture
	/// falls back to Form if it is null.
	/// </summary>
	public SkinVisualData EquipedSkinVisual;
	#endregion

	/// <summary>
	/// Replaces the trailing digits of the source ID with the trailing digits of the loadout ID.
	/// For example, source "Slam_3" and loadout "Kick_5" give "Slam_5". A source with no trailing
	/// digits comes back trimmed and unchanged.
	/// </summary>
	string CombineAbilityID(string _source, string _loadout)
	{
		string _loadout_number = _loadout;
		string _source_number = _source;
		string _number_regex = "([0-9]+)$";

		MatchCollection _result;
		
		string _trimmed_source = _source.TrimEnd ();

		_result = Regex.Matches(_loadout.TrimEnd(), _number_regex);
		if(_result.Count > 0)
		{
			_loadout_number = _result[0].Value;
		}

		_result = Regex.Matches(_source.TrimEnd(), _number_regex);
		if(_result.Count > 0)
		{
			_source_number = _result[0].Value;
		}

		if(!string.IsNullOrEmpty(_loadout_number) && !string.IsNullOrEmpty(_source_number))
		{
			return Regex.Replace(_trimmed_source, _number_regex, _loadout_number);
		}

		return _source;
	}

	/// <summary>
	/// Rewrites the rarity segment to match the current form. For example, at rarity 4,
	/// "Taunt_2Star_A" becomes "Taunt_4Star_A".
	/// </summary>
	string UpdatePassiveAbilityID(string _id)
	{
		_id = _id.TrimEnd();
		string _number_regex = "_([0-9]+)Star_";
		return Regex.Replace(_id, _number_regex, "_" + Form.Rarity.ToString() + "Star_");
	}

	/// <summary>
	/// Reworks an existing AbilitySet to follow a quest loadout. Each active entry at index i
	/// replaces AbilitySet[i] with the variant whose number matches the loadout, keeping its level
	/// and priority, so AbilitySet needs an element at each such index. Passive entries are rebuilt
	/// for the current rarity, falling back to the raw ID.
	/// </summary>
	public void EquipOpponentAbilities(QuestLoadoutData _loadout)
	{
		if(_loadout != null)
		{
			List<AbilityItem> passives = new List<AbilityItem>();

			for(int i = 0; i < _loadout.Entries.Count; i++)
			{
				QuestLoadoutEntry entry = _loadout.Entries[i];
				if(entry != null && entry.Ability != null)
				{
					string _id = entry.Ability.ID;
					string _target = null;

					if(!entry.IsPassive)
					{
						string _source = AbilitySet[i].Form.ID;				    
						if(_id != _source)
						{
							_target = CombineAbilityID(_source, _id);
							if(!string.IsNullOrEmpty(_target))
							{
								AbilityData _data = DataManager<AbilityDataManager, AbilityData>.Instance.GetData(_target);
								if(_data != null)
								{
									AbilitySet[i] = new AbilityItem(_data, AbilitySet[i].AbilityLevel, AbilitySet[i].AbilityPriority, Form.Rarity, entry.IsPassive);
								}
							}
						}
					}else
					{						
						_target = UpdatePassiveAbilityID(_id);
						PassiveAbilityData _pdata = DataManager<PassiveAbilityDataManager, PassiveAbilityData>.Instance.GetData(_target);
						if(_pdata == null)
						{
							// Falls back to the unmodified ID when no passive exists for the
							// current rarity's variant.
							_pdata = DataManager<PassiveAbilityDataManager, PassiveAbilityData>.Instance.GetData(_id);
						}
						if(_pdata != null)
						{
							passives.Add(new AbilityItem(_pdata, entry.AbilityLevel, entry.AbilityPriority, Form.Rarity, true));
						}
					}
				}
			}

			List<AbilityItem> kept = new List<AbilityItem>();

			// Keeps at most Form.Rarity abilities. For example, rarity 3 with five abilities keeps
			// the first three.
			for(int i = 0; i < Form.Rarity && i < AbilitySet.Count(); i++)
			{
				kept.Add(AbilitySet[i]);
			}

			AbilitySet = kept.ToArray();

			// An empty result leaves the existing passive set in place.
			if(passives.Count>0)
			{
				PassiveAbilitySet = passives.ToArray();
			}

		}
	}

	public bool IsEquipedSkinVisualDefault()
	{
		return (this.EquipedSkinVisual.ID == this.Form.SSGroup.DefaultSkinVisualID);
	}

	#region Basic Getters
	/// <summary>
	/// True when the level reachable with the player's current inventory is above the current
	/// Level.
	/// </summary>
	public bool CanLevelup()
	{
		return DataManager<JaegerLevelDataManager, JaegerLevelData>.Instance.GetMaxLevelWithCurrentInventory(this) > Level;
	}

	/// <summary>
	/// When skins are active, builds the path as group/visual prefab/visual prefab, for example
	/// "GroupA/SkinB/SkinB". Otherwise it uses the form's own prefab.
	/// </summary>
	public string Prefab
	{
		get
		{ 
			if (MisaFen.Singleton<UIManager>.Instance.DevSkin_Active) {
				return Form.SSGroup.WrestlerGroup + "/" + EquipedSkinVisual.Prefab + "/" + EquipedSkinVisual.Prefab;
			} else {
				return Form.Prefab;
			}
		}
	}

	public string EntrancePrefab
	{
		get
		{
			if (MisaFen.Singleton<UIManager>.Instance.DevSkin_Active) {
				return Form.SSGroup.WrestlerGroup + "/" + EquipedSkinVisual.Prefab + "/" + EquipedSkinVisual.EntrancePrefab;
			} else {
				return Form.EntrancePrefab;
			}
		}
	}

	public string IntroFX
	{
		get
		{ 
			if (MisaFen.Singleton<UIManager>.Instance.DevSkin_Active) {
				return EquipedSkinVisual.IntroFX;
			} else {
				return Form.IntroFX;
			}
		}
	}

	public string IntroProp
	{
		get
		{ 
			if (MisaFen.Singleton<UIManager>.Instance.DevSkin_Active) {
				return EquipedSkinVisual.IntroProp;
			} else {
				return Form.IntroProp;
			}
		}
	}

	public string IntroWrestlerAnimator
	{
		get
		{ 
			if (MisaFen.Singleton<UIManager>.Instance.DevSkin_Active) {
				return EquipedSkinVisual.IntroWrestlerAnimator;
			} else {
				return Form.IntroWrestlerAnimator;
			}
		}
	}

	public string PortraitTexture
	{
		get
		{ 
			// The only skin-dependent getter here that also checks EquipedSkinVisual for null
			// before using it.
			if (MisaFen.Singleton<UIManager>.Instance.DevSkin_Active && EquipedSkinVisual != null) {
				return EquipedSkinVisual.PortraitTexture;
			} else {
				return Form.PortraitTexture;
			}
		}
	}

	public bool HasODBForSkin(ODBPackageType type)
	{
		return (this.EquipedSkinVisual.GetODBPackage(type) != null);
	}

	/// <summary>
	/// Prefixes the portrait name with the UI portrait folder path.
	/// </summary>
	public string PortraitTextureODL
	{
		get
		{
			return "UI/WrestlersPortrait/" + PortraitTexture;
		}
	}

	public string PortraitTextureBig
	{
		get
		{ 
			if (MisaFen.Singleton<UIManager>.Instance.DevSkin_Active)
				{ 
					return EquipedSkinVisual.PortraitTextureBig;
				}
			else 
				{ 
					return Form.PortraitTextureBig;	
				}
		}
	
	}

	public string SkinIcon {
		get {
			return EquipedSkinVisual.SkinIcon;
		}
	}
	/// <summary>
	/// Move power as computed by the data manager. SetBotWrestler compares it against its move
	/// target.
	/// </summary>
	public int TalentScoreCards
	{
		get
		{
			return DataManager<WrestlerDataManager, WrestlerData>.Instance.GetMovePower(this);
		}

	}
	/// <summary>
	/// The total Talent is the data manager's power plus the gear power. SaveToDict stores it, and
	/// UpdateWrestler compares it before and after a change.
	/// </summary>
	public int Talent
	{
		get
		{
			int power = DataManager<WrestlerDataManager, WrestlerData>.Instance.GetPower(this);
			int gear_power = JaegerGearDataDataManager.GetPower(this, -1);
			return power + gear_power;
		}
	}

	public bool isTrainer
	{
		get
		{
			return Form.SSGroup.CanBeTrainer;
		}
	}

	/// <summary>
	/// Reports a raw gear level of 0 or less as 1.
	/// </summary>
	public int GearLevel
	{
		get
		{
			if ((int)_GearLevel < 1)
			{
				return 1;
			}
			return (int)_GearLevel;
		}
	}

	public string TraineeID
	{
		get
		{
			WrestlerItem item = GetTrainee();
			// GetTrainee matches by group, so this returns the trainee's current form ID, which
			// may differ from the stored ID after a promotion.
			return item == null ? _TraineeID : item.Form.ID;
		}

		set
		{
			_TraineeID = value;
		}
	}

	public void ResetTrainerSlot()
	{
		// Replaces the array with TrainerSlotsMax empty slots.
		Trainers = new Trainer[ MiscParams.TrainerSlotsMax ];
	}
	#endregion

	/// <summary>
	/// Raises Xp to MaxLevel and every equipped ability to its max, then restores full HP with no
	/// regeneration pending. It returns the resulting Talent and leaves gear unchanged.
	/// </summary>
	public int MaxOutWrestler()
	{
		Xp = DataManager<JaegerLevelDataManager, JaegerLevelData>.Instance.GetXPToReachLevel(MaxLevel);

		foreach(AbilityItem item in AbilitySet)
		{
			item.AbilityLevel = item.AbilityMaxLevel(this);
		}

		CurrentHP = HP;
		HPUpdatedTime = 0;

		return Talent;
	}

	public void SetWrestlerLevel(int wrestlerLevel, int aiLevel)
	{
		Xp = DataManager<JaegerLevelDataManager, JaegerLevelData>.Instance.GetXPToReachLevel(wrestlerLevel);
		AILevel = aiLevel;
	}

	#region Ability Getters
	/// <summary>
	/// Stops at the first null entry or ability, so entries after a gap are ignored. Passives are
	/// unlimited. Actives are capped at the smaller of Form.AbilitySlot and 5, and any active
	/// beyond the cap is dropped.
	/// </summary>
	public void PopulateOpponentAbilitySet(QuestLoadoutData loadout)
	{
		List<AbilityItem> activeAbilities = new List<AbilityItem>();
		List<AbilityItem> passiveAbilities = new List<AbilityItem>();

		foreach (QuestLoadoutEntry entry in loadout.Entries)
		{
			if(entry == null || entry.Ability == null)
			{
				break;
			}
			AbilityItem aItem = new AbilityItem(entry, Form.Rarity);
			if (aItem.isPassive == true)
			{
				passiveAbilities.Add(aItem);
				continue;
			}
			else if (activeAbilities.Count < Form.AbilitySlot
			         && activeAbilities.Count < 5)
			{
				activeAbilities.Add(aItem);
			}
		}

		AbilitySet = activeAbilities.ToArray();
		PassiveAbilitySet = passiveAbilities.ToArray();
	}

	/// <summary>
	/// A null array leaves both sets untouched. Each ID is tried as an active ability first and
	/// then as a passive, and unknown IDs are skipped. The passive flag comes from the runtime type
	/// of the data found.
	/// </summary>
	public void PopulateOpponentAbilitySet(AIvsAISettings.AbilitySetting[] abilities)
	{
		if(abilities == null)
		{
			return;
		}
		List<AbilityItem> activeAbilities = new List<AbilityItem>();
		List<AbilityItem> passiveAbilities = new List<AbilityItem>();

		foreach (AIvsAISettings.AbilitySetting item in abilities)
		{
			if(item != null)
			{
				AbilityData data = DataManager<AbilityDataManager, AbilityData>.Instance.GetData(item.abilityID);
				if(data == null)
				{
					data = DataManager<PassiveAbilityDataManager, PassiveAbilityData>.Instance.GetData(item.abilityID);
				}

				if(data!=null)
				{
					AbilityItem aItem = new AbilityItem (data, item.abilityLevel, item.abilityPriority, Form.Rarity,(data is PassiveAbilityData));
					if (aItem.isPassive == true)
					{
						passiveAbilities.Add(aItem);
						continue;
					}
					else if (activeAbilities.Count < Form.AbilitySlot)
					{
						activeAbilities.Add(aItem);
					}
				}
			}
		}

		AbilitySet = activeAbilities.ToArray();
		PassiveAbilitySet = passiveAbilities.ToArray();
	}
	/// <summary>
	/// Takes up to the first five cards, keeps as many as Form.AbilitySlot allows, and sets each
	/// one's level from the card info. PassiveAbilitySet is not changed.
	/// </summary>
	public void PopulateOpponentAbilitySet(WPOpponentItemInfo[] cards)
	{
		List<AbilityItem> activeAbilities = new List<AbilityItem>();
		for (int i = 0; i < 5; i++) {
			if (i < cards.Length) {
				AbilityItem currentItem = new AbilityItem (DataManager<AbilityDataManager, AbilityData>.Instance.GetData(cards [i].ID), false, false);
				currentItem.AbilityLevel = cards [i].level;
				if (activeAbilities.Count < Form.AbilitySlot) {
					activeAbilities.Add(currentItem);
				}
			}
		}
		AbilitySet = activeAbilities.ToArray();
	}

	/// <summary>
	/// Picks innate cards in index order that are unlocked at the current Level, up to
	/// Form.AbilitySlot. The items are the same objects held in InnateCards, so level changes on
	/// either side show in both.
	/// </summary>
	public void PopulateDefaultAbilitySet()
	{
		List<AbilityItem> abilities = new List<AbilityItem>();
		for(int i = 0; i < InnateCards.Length; i++)
		{
			AbilityItem ability = InnateCards[ i ];
			if(ability != null &&
				IsInnateCardUnlocked(ability) &&
				abilities.Count < Form.AbilitySlot)
			{
				abilities.Add(ability);
			}
		}
		AbilitySet = abilities.ToArray();
	}
	/// <summary>
	/// Copies form cards into consecutive slots until the first null. Levels of 0 or less become 1.
	/// Slots past the copied count keep whatever they held before.
	/// </summary>
	public void PopulateInnateCards()
	{
		int index = 0;
		for(int i = 0; i < Form.InnateCards.Count; ++i)
		{
			if(Form.InnateCards[i] == null)
			{
				return;
			}
			AbilityItem item = new AbilityItem(Form.InnateCards[i], false, false);
			if(item.AbilityLevel <= 0)
			{
				item.AbilityLevel = 1;
			}

			InnateCards[index] = item;

			++index;
		}
	}

	#region Passive Functions
	public void PopulatePassiveAbility()
	{
		PassiveAbilitySet = new AbilityItem[0];
	}
	#endregion

	#region Boosts Functions
	/// <summary>
	/// Uses gear tier _GearLevel - 1 (for example, gear level 3 reads Tiers[2]). The tier's own
	/// persistent boosts always apply, plus one boost for each slot whose GearSlotState is true. A
	/// missing group or an out-of-range tier yields no boosts.
	/// </summary>
	public void PopulatePersistentBuffs()
	{
		JaegerGroupGearData gearData = DataManager<JaegerGearDataDataManager, JaegerGroupGearData>.Instance.GetData(Form.GroupID, true);
		List<BoostItem> resultBoosts = new List<BoostItem>();
		if(gearData!=null)
		{
			JaegerGearData data = null;
			int level = (int)_GearLevel - 1;
			if(level < gearData.Tiers.Count && level >= 0)
			{
				data = gearData.Tiers[ level ];
			}
			if(data != null)
			{
				if(data.PersistentBoosts.Length > 0)
				{
					resultBoosts.AddRange(data.PersistentBoosts);
				}
				for(int i = 0; i < data.Slots.Length && i < GearSlotState.Length; ++i)
				{
					if(GearSlotState[ i ])
					{
						BoostData boostData = DataManager<BoostDataManager, BoostData>.Instance.GetData(data.Slots[ i ].GearBoost, true);
						if( boostData != null )
						{
							resultBoosts.Add( new BoostItem(boostData) );
						}
					}
				}
			}
		}
		PersistentBuffs = resultBoosts.ToArray();

		// Must follow the assignment above, because the stat boost arrays are rebuilt from
		// PersistentBuffs.
		RefreshPersistentParameterBoostValue();
	}
	#endregion


	#endregion

	#region AbilityAndExpControl
	/// <summary>
	/// Returns 0 when the ID is in neither InnateCards nor LearnedCards.
	/// </summary>
	public int GetAbilityLevel(string _id)
	{
		AbilityItem item = GetAbility(_id);

		if(item == null)
		{
			return 0;
		}

		return item.AbilityLevel;
	}

	public bool SetAbilityLevel(string _id, int _level)
	{
		AbilityItem item = GetAbility(_id);

		if(item == null)
		{
			return false;
		}

		item.AbilityLevel = _level;

		return true;
	}

	/// <summary>
	/// InnateCards are searched before LearnedCards, so an ID present in both resolves to the
	/// innate copy.
	/// </summary>
	public AbilityItem GetAbility(string _id)
	{
		foreach(AbilityItem item in InnateCards)
		{
			if(item != null)
			{
				if(item.Form.ID == _id)
				{
					return item;
				}
			}
		}

		foreach(AbilityItem item in LearnedCards)
		{
			if(item != null)
			{
				if(item.Form.ID == _id)
				{
					return item;
				}
			}
		}

		return null;
	}
	#endregion

	#region ColorCheck
	/// <summary>
	/// Scans AbilitySet for abilities of the given color. hasNonMinLevel is set if any match is
	/// above level 1, and hasNonMaxLevel if any is below its max. For example, two matches at level
	/// 1 and at max set both flags.
	/// </summary>
	public bool HasAbilityColorEquipped(GemType color, out bool hasNonMinLevel, out bool hasNonMaxLevel)
	{
		bool result = false;
		hasNonMaxLevel = false;
		hasNonMinLevel = false;

		if (AbilitySet == null)
		{
			return false;
		}

		foreach(AbilityItem item in AbilitySet)
		{
			if(item != null &&
				item.Form != null &&
				item.Form.CType == color)
			{
				int curLevel = item.AbilityLevel;
				bool isMin = curLevel == 1;
				bool isMax = curLevel == item.AbilityMaxLevel(this);

				if(!isMin)
				{
					hasNonMinLevel = true;
				}

				if(!isMax)
				{
					hasNonMaxLevel = true;
				}

				result = true;
			}
		}
		return result;
	}

	public bool HasAbilityGemModifierEquipped(GemModifier modifier)
	{
		bool result = false;

		if (AbilitySet == null)
		{
			return false;
		}

		// GemModifier.None never counts as equipped.
		if ((int)modifier == (int)GemModifier.None)
		{
			return false;
		}

		foreach(AbilityItem item in AbilitySet)
		{
			if(item != null &&
			   item.Form != null)
			{
				GemModifier mod = item.Form.triggerScriptData.GetGemModifierUsedInScript();
				if((int)mod == (int)modifier)
				{
					result = true;
					break;
				}
			}
		}
		return result;
	}
	#endregion

	#region Misc
	/// <summary>
	/// Counts every non-null innate card, whether or not its unlock level has been reached.
	/// </summary>
	public int GetUnlockedAbilityCount()
	{
		int ret = 0;
		foreach(AbilityItem item in InnateCards)
		{
			if(item != null)
			{
				ret++;
			}
		}
		return ret;
	}

	/// <summary>
	/// For a promoted wrestler, returns the same group's wrestler ID at StartedRarity, or an empty
	/// string when that rarity has no entry.
	/// </summary>
	public string GetOriginalWrestlerID()
	{
		string id = Form.ID;
	
		if(Form.Rarity == StartedRarity)
		{
			return id;
		}

		return GetWrestlerIDWithSSGroupRarity(Form.GroupID,StartedRarity);
	}
	#endregion

	#region Upgrade
	/// <summary>
	/// Requires every gear slot to be equipped, gear data for the group, and a _GearLevel still
	/// below TierCount.
	/// </summary>
	public bool CanUpgradeGear()
	{
		for(int i = 0; i < GearSlotState.Length; ++i)
		{
			if(!GearSlotState[ i ])
			{
				return false;
			}
		}
		JaegerGroupGearData gearData = DataManager<JaegerGearDataDataManager, JaegerGroupGearData>.Instance.GetData(Form.GroupID, true);
		if(gearData == null)
		{
			return false;
		}
		if((int)_GearLevel >= gearData.TierCount)
		{
			return false;
		}

		return true;
	}

	public bool IsGearAtMaxLevel()
	{		
		JaegerGroupGearData gearData = DataManager<JaegerGearDataDataManager, JaegerGroupGearData>.Instance.GetData(Form.GroupID, true);
		// A group with no gear data is treated as already at max.
		if(gearData == null)
		{
			return true;
		}
		if((int)_GearLevel >= gearData.TierCount)
		{
			return true;
		}

		return false;
	}

	/// <summary>
	/// Counts slots in the current tier that JaegerGearDataDataManager reports as Unequipped. The
	/// loop is also bounded by TierCount and by the tier index existing.
	/// </summary>
	public int GetEquippableGearCount()
	{
		int count = 0;
		JaegerGroupGearData gearData = DataManager<JaegerGearDataDataManager, JaegerGroupGearData>.Instance.GetData(Form.GroupID, true);
		if(gearData != null)
		{
			int slot_level = GearLevel -1;
			for(int id = 0; id < MiscParams.JaegerGearSlotCount && id < gearData.TierCount && slot_level < gearData.Tiers.Count; ++id)
			{
				GearSlotState state = JaegerGearDataDataManager.GetGearSlotState(this, id, gearData.Tiers[slot_level].Slots[id]);
				// The global:: prefix picks the GearSlotState type rather than this class's
				// GearSlotState field.
				if(state == global::GearSlotState.Unequipped)
				{
					++count;
				}
			}
		}
		return count;
	}

	/// <summary>
	/// Checks against the EvoMaxRarity of the wrestler's starting-rarity form, not its current
	/// form.
	/// </summary>
	public bool CanPromote()
	{
		WrestlerData data = DataManager<WrestlerDataManager, WrestlerData>.Instance.GetData(GetOriginalWrestlerID(), true);

		if(data == null)
		{
			return false;
		}

		if(Form.Rarity >= data.EvoMaxRarity)
		{
			return false;
		}

		return true;
	}

	/// <summary>
	/// Looks up the group's lowest-rarity wrestler and checks whether the player holds at least its
	/// UnlockShardCost in the currency keyed by that wrestler's ID.
	/// </summary>
	public static bool CanActivateNow(string _gid)
	{
		string id = GetLowestWrestlerIDOnSSGroup(_gid);
		WrestlerData wdata = DataManager<WrestlerDataManager, WrestlerData>.Instance.GetData(id, true);
		if(wdata != null)
		{
			int current = PlayerInfoScript.Instance.SaveData.ResourcesData.GetCurrencyAmount(wdata.ID);
			if(current >= wdata.UnlockShardCost)
			{
				return true;
			}
		}

		return false;
	}

	public bool CanPromoteNow()
	{
		if(!this.CanPromote())
		{
			return false;
		}

		int current = PlayerInfoScript.Instance.SaveData.ResourcesData.GetCurrencyAmount(Form.ShardType.ID);

		if(current >= Form.PromotionShardCost)
		{
			return true;
		}

		return false;
	}

	/// <summary>
	/// Returns the index of the first ability in AbilitySet whose next upgrade the player can
	/// afford, looked up by pattern and current level, or -1 when none can be afforded.
	/// </summary>
	public int CanUpgradeAbilityNow()
	{
		int result = -1;
		for(int i = 0; i < this.AbilitySet.Length; i++)
		{
			AbilityUpgradeCostData cost_data = DataManager<AbilityUpgradeCostDataManager, AbilityUpgradeCostData>.Instance.GetEntry( AbilitySet[i].Form.Pattern, AbilitySet[i].AbilityLevel );
			if(cost_data != null && cost_data.hasEnoughCurrencyForUpgrade(this))
            {
				return i;
			}
		}
		return result;
	}

	public bool IsAllMovesAtMaxLevel()
	{
		// Checks InnateCards rather than AbilitySet. Null slots are skipped, so an all-null array
		// counts as maxed.
		foreach(AbilityItem ai in this.InnateCards)
		{
			if(ai == null) continue;
            if (ai.AbilityLevel < ai.AbilityMaxLevel(this))
			{
				return false;
			}
		}
		return true;
	}

	#region Wrestler level related
	/// <summary>
	/// Determines whether this wrestler instance is at max level.
	/// </summary>
	/// <returns><c>true</c> if this wrestler instance is at max level; otherwise, <c>false</c>.</returns>
	public bool IsMaxLevel()
	{
		return Level >= MaxLevel;
	}

	/// <summary>
	/// Unlike IsMaxLevel, compares against the current cap from LevelData rather than the form's
	/// MaxLevel.
	/// </summary>
	public bool IsLevelCapped()
	{
		return Level >= LevelData.mMaxLevel;
	}
	#endregion

	#region Ability related
	public int GetAvailableMoveUpgrades()
	{
		int result = 0;
		foreach(AbilityItem ai in this.InnateCards)
		{
			if(ai == null) continue;
			if(IsMoveUpgradeAvailable(ai))
			{
				result++;
			}
		}
		return result;
	}

	public bool IsMoveUpgradeAvailable()
	{
		foreach(AbilityItem ai in this.InnateCards)
		{	
			if(ai == null) continue;
			if(IsMoveUpgradeAvailable(ai))
			{
				return true;
			}
		}
		return false;
	}

	public bool IsMoveUpgradeAvailable(AbilityItem _ai)
	{
		if(_ai == null)
		{
			return false;
		}

		if(_ai.IsAtMaxLevel(this))
		{
			return false;
		}

		return _ai.isUpgradeAvailable(this);
	}
	#endregion

	#endregion Upgrade

	#region Progression
	public string GetWrestlerIDWithSSGroupRarity(int _target_rarity)
	{
		return GetWrestlerIDWithSSGroupRarity(Form.GroupID, _target_rarity);
	}

	/// <summary>
	/// Returns an empty string when the group or the requested rarity has no entry.
	/// </summary>
	public static string GetWrestlerIDWithSSGroupRarity(string _target_ss_group, int _target_rarity)
	{
		SSGroupData ssgroup = DataManager<SSGroupDataManager, SSGroupData>.Instance.GetData(_target_ss_group, true);
		if(ssgroup == null)
		{
			return string.Empty;
		}
		
		WrestlerData wdata = ssgroup.GetWrestlerByRarity(_target_rarity);

		if(wdata == null)
		{
			return string.Empty;
		}

		return wdata.ID;
	}

	/// <summary>
	/// Scans rarities from 1 upward and returns the first one present in the group.
	/// </summary>
	public static string GetLowestWrestlerIDOnSSGroup(string _target_ss_group)
	{
		SSGroupData ssgroup = DataManager<SSGroupDataManager, SSGroupData>.Instance.GetData(_target_ss_group, true);
		if(ssgroup != null)
		{
			for(int i = 1; i <= MiscParams.WrestlerRarityMax; ++i)
			{
				WrestlerData wdata = ssgroup.GetWrestlerByRarity(i);
				if(wdata != null)
				{
					return wdata.ID;
				}
			}
		}
		return string.Empty;
	}

	/// <summary>
	/// Scans rarities from WrestlerRarityMax downward and returns the first one present.
	/// </summary>
	public static string GetHighestWrestlerIDOnSSGroup(string _target_ss_group)
	{
		SSGroupData ssgroup = DataManager<SSGroupDataManager, SSGroupData>.Instance.GetData(_target_ss_group, true);
		if(ssgroup != null)
		{
			for(int i = MiscParams.WrestlerRarityMax; i >= 1; --i)
			{
				WrestlerData wdata = ssgroup.GetWrestlerByRarity(i);
				if(wdata != null)
				{
					return wdata.ID;
				}
			}
		}
		return string.Empty;
	}
	#endregion
	/// <summary>
	/// Builds a fresh item for the next rarity of the same group and keeps StartedRarity, so its
	/// IsEvoed becomes 1. It returns null at the top rarity. The new item gets no UniqueId here.
	/// </summary>
	public WrestlerItem CreateNextSS(bool maxTalent = false)
	{
		int targetRarity = this.Form.Rarity + 1;
		string wrestlerID = GetWrestlerIDWithSSGroupRarity(targetRarity);

		if (string.IsNullOrEmpty(wrestlerID))
		{
			return null;
		}

		WrestlerItem newWrestler = new WrestlerItem (wrestlerID);

		newWrestler.StartedRarity = this.StartedRarity;

		if (maxTalent) 
		{
			newWrestler.SetMaxTalentOnWrestler ();
		} else
		{
			// Ability levels are copied by slot position, up to the shorter of the two sets.
			for(int i = 0; i < newWrestler.AbilitySet.Length && i < this.AbilitySet.Length ; i++)
			{
				if(newWrestler.AbilitySet[i] != null && AbilitySet[ i ] != null)
				{
					newWrestler.AbilitySet[i].AbilityLevel = this.AbilitySet[i].AbilityLevel;
				}
			}
			// Xp is rebuilt from Level through GetXPToReachLevel instead of being copied from
			// this.Xp.
			newWrestler.Xp = DataManager<JaegerLevelDataManager, JaegerLevelData>.Instance.GetXPToReachLevel(Level);
		}

		return newWrestler;
	}

	/// <summary>
	/// Tunes a bot toward targetTalent. It first records the min and max level, move and gear
	/// talent by switching between min and max setups, then resets to min. Gear is fitted to the
	/// gear_pct share, and the rest is split between moves and level in proportion to their
	/// min-to-max ranges.
	/// </summary>
	public void SetBotWrestler(int targetTalent, float gear_pct, float ability_pct)
	{
		IsBot = true;

		int gearTargetTalent = (int)(targetTalent * gear_pct);
		int	moveTargetTalent = (int)(targetTalent * ability_pct);

		SetMinTalentOnWrestler();
		int minTalent = Talent;
		int minLevelTalent = DataManager<WrestlerDataManager, WrestlerData>.Instance.GetLevelPower(this);
		int minMoveTalent = DataManager<WrestlerDataManager, WrestlerData>.Instance.GetMovePower(this);
		int minGearTalent = JaegerGearDataDataManager.GetPower(this);

		SetMaxTalentOnWrestler();
		int maxTalent = Talent;
		int maxLevelTalent = DataManager<WrestlerDataManager, WrestlerData>.Instance.GetLevelPower(this);
		int maxMoveTalent = DataManager<WrestlerDataManager, WrestlerData>.Instance.GetMovePower(this);
		int maxGearTalent = JaegerGearDataDataManager.GetPower(this);

		SetMinTalentOnWrestler();

		JaegerGroupGearData groupGearData = DataManager<JaegerGearDataDataManager, JaegerGroupGearData>.Instance.GetData(Form.GroupID, true);
		int total_current_target_talent = targetTalent;

		if(groupGearData != null)
		{
			// Raises the gear tier until gear power passes the gear target or the tier runs past
			// TierCount. The step back below then keeps the last tier that stayed within the
			// target.
			while(JaegerGearDataDataManager.GetPower(this) <= gearTargetTalent && this.GearLevel <= groupGearData.TierCount)
			{
				this._GearLevel++;
			}
			if(this._GearLevel > 1)
			{
				this._GearLevel--;
			}

			int currentGearLevelTalent = JaegerGearDataDataManager.GetPower(this);
			// Tiers is indexed by _GearLevel - 1. PowerSlot is used as the size of the gap that is
			// worth filling with another slot.
			int maxGearLevelTalent = groupGearData.Tiers[(int)this._GearLevel - 1].PowerSlot;
			int gearTalentRemainder = gearTargetTalent - currentGearLevelTalent;
			int gearLevelSlot = 0;
			// Equips slots in order while the remaining gear gap is larger than one slot's power.
			while(Mathf.Abs(gearTalentRemainder) > maxGearLevelTalent && gearLevelSlot < this.GearSlotState.Length)
			{
				this.GearSlotState[ gearLevelSlot++ ] = true;
				currentGearLevelTalent = JaegerGearDataDataManager.GetPower(this);
				gearTalentRemainder = gearTargetTalent - currentGearLevelTalent;
			}

			total_current_target_talent = targetTalent - JaegerGearDataDataManager.GetPower(this);
		}

		int minTotalMoveAndLevelTalent = minLevelTalent + minMoveTalent;
		int maxTotalMoveAndLevelTalent = maxLevelTalent + maxMoveTalent;
		// Places the remaining talent within the combined level-plus-move range. For example,
		// remaining 500 with a min of 200 and a max of 800 gives a ratio of 0.5. With move talent
		// ranging from 100 to 300, the move target is then 200.
		float ratio = (total_current_target_talent - minTotalMoveAndLevelTalent) / 
						(float)(maxTotalMoveAndLevelTalent - minTotalMoveAndLevelTalent);
		int targetMoveTalent = minMoveTalent + (int)((maxMoveTalent - minMoveTalent) * ratio);

		List<AbilityItem> MaxedAbilities = new List<AbilityItem>();
		bool MaxedOutAllAbilities = false;
		// Each pass raises every non-maxed ability by one level and stops partway once move power
		// reaches the target. The loop ends when all abilities are maxed, which happens right
		// after the first pass if AbilitySet is empty.
		while(TalentScoreCards <= targetMoveTalent && !MaxedOutAllAbilities)
		{
			foreach(AbilityItem abilityItem in AbilitySet)
			{

				if(abilityItem.AbilityLevel != abilityItem.Form.MaxLevel)
				{
					abilityItem.AbilityLevel+=1;
				}
				else if( !MaxedAbilities.Contains(abilityItem) )
				{
					MaxedAbilities.Add(abilityItem);
				}

				if(TalentScoreCards >= targetMoveTalent)
				{
					break;
				}
			}
			MaxedOutAllAbilities = AbilitySet.Length == MaxedAbilities.Count;
		}
		{
			int totalWrestlerLevelTarget = total_current_target_talent - this.TalentScoreCards;
			// Tries levels 1, 2 and so on. Each check reads the level power of the level set on
			// the previous step, so it settles on the first level whose power reaches the
			// remaining target, or on MaxLevel.
			for(int i = 1, lt = DataManager<WrestlerDataManager, WrestlerData>.Instance.GetLevelPower(this); lt < totalWrestlerLevelTarget && i <= Form.MaxLevel; ++i, lt = DataManager<WrestlerDataManager, WrestlerData>.Instance.GetLevelPower(this))
			{
				this.Xp = DataManager<JaegerLevelDataManager, JaegerLevelData>.Instance.GetXPToReachLevel(i);
			}
		}

	}

	/// <summary>
	/// Sets Xp to 0 and every equipped ability to level 1. When the group has gear data, it also
	/// drops to tier 1 with all slots off. PersistentBuffs is not rebuilt here.
	/// </summary>
	public void SetMinTalentOnWrestler()
	{
		this.Xp = 0;

		foreach (AbilityItem ability in AbilitySet) {
			ability.AbilityLevel = 1;
		}


		{
			JaegerGroupGearData groupGearData = DataManager<JaegerGearDataDataManager, JaegerGroupGearData>.Instance.GetData(Form.GroupID, true);
			if(groupGearData != null)
			{
				this._GearLevel = 1;
				for(int i = 0; i < this.GearSlotState.Length; ++i)
				{
					this.GearSlotState[ i ] = false;
				}
			}
		}
	}

	/// <summary>
	/// A value of -1 means use the form's MaxLevel. Every ability goes to its form max and, when
	/// gear data exists, gear goes to the top tier with all slots on.
	/// </summary>
	public void SetMaxTalentOnWrestler(int _custom_max = -1)
	{
		if(_custom_max == -1)
		{
			_custom_max = MaxLevel;
		}

		for(int i = 0; i < AbilitySet.Length; ++i)
		{
			AbilitySet[ i ].AbilityLevel = AbilitySet[ i ].Form.MaxLevel;
		}

		this.Xp = DataManager<JaegerLevelDataManager, JaegerLevelData>.Instance.GetXPToReachLevel(_custom_max);

		JaegerGroupGearData groupGearData = DataManager<JaegerGearDataDataManager, JaegerGroupGearData>.Instance.GetData(Form.GroupID, true);
		if(groupGearData != null)
		{
			this._GearLevel = groupGearData.TierCount;
			for(int i = 0; i < this.GearSlotState.Length; ++i)
			{
				this.GearSlotState[ i ] = true;
			}
		}
	}
	#region Local Data
	/// <summary>
	/// Dictionary.Add throws on a duplicate key, so dict must not already hold these keys. Loadout
	/// and BadgeLoadout are refreshed from the live sets before they are written. Derived values
	/// such as IsEvoed, Talent and Level are stored alongside the raw ones.
	/// </summary>
	public void SaveToDict(Dictionary<string, object> dict)
	{
		dict.Add("ID", Form.ID);
		dict.Add("UniqueID", UniqueId);
		dict.Add("CurrentHP", (int)CurrentHP);
		dict.Add("HPUpdatedTime", (uint)HPUpdatedTime);
		dict.Add("HPInjuredTime", (uint)HPInjuredTime);
		dict.Add("Xp", (int)Xp);
		dict.Add("Favorite", Favorite);
		dict.Add("IsEvoed", IsEvoed);
		dict.Add("Talent", Talent);
		dict.Add("StartedRarity", StartedRarity);
		dict.Add("Level", Level);

		for(int  i = 0; i < AbilitySet.Length; ++i)
		{
			if(AbilitySet[ i ] != null)
			{
				Loadout[ i ] = AbilitySet[ i ].Form.ID;
			}
			else
			{
				Loadout[ i ] = string.Empty;
			}
		}
		// Clears the loadout slots past the current AbilitySet so that no stale IDs are saved.
		for(int i = AbilitySet.Length; i < Loadout.Length; ++i)
		{
			Loadout[ i ] = string.Empty;
		}
		dict.Add("Loadout", Loadout);
		for(int i = 0; i < BadgeSet.Length; ++i)
		{
			if(BadgeSet[ i ] != null)
			{
				BadgeLoadout[ i ] = BadgeSet[ i ].UniqueId;
			}
			else
			{
				BadgeLoadout[ i ] = -1;
			}
		}
		dict.Add("BadgeLoadout", BadgeLoadout);

		SaveInnateCardsToDict(dict);

		SavePassiveAbilityToDict(dict);
	}

	public string Serialize()
	{
		System.Text.StringBuilder sb = new System.Text.StringBuilder();
		sb.Append("{");
		sb.Append("}");
		
		return sb.ToString();
	}
	
	public void LoadFromDict()
	{

	}

	/// <summary>
	/// Applies only the keys present in dict and returns true when Talent changed as a result. Any
	/// gear key triggers a buff rebuild so that the stats follow the new gear.
	/// </summary>
	public bool UpdateWrestler(Dictionary<string, object> dict)
	{
		int curTalentScore = Talent;
		if(dict.ContainsKey("CurrentHP"))
		{
			// Goes through SetCurrentHP, which restamps the injury and update times. The
			// HPUpdatedTime and HPInjuredTime keys are read afterwards, so values stored in dict
			// win.
			SetCurrentHP(TFUtils.LoadInt(dict, "CurrentHP", (int)CurrentHP));
		}
		if(dict.ContainsKey("HPUpdatedTime"))
		{
			HPUpdatedTime = TFUtils.LoadUint(dict, "HPUpdatedTime", (uint)HPUpdatedTime);
		}
		if(dict.ContainsKey("HPInjuredTime"))
		{
			HPInjuredTime = TFUtils.LoadUint(dict, "HPInjuredTime", (uint)HPInjuredTime);
		}
		if(dict.ContainsKey("Xp"))
		{
			Xp = TFUtils.LoadInt(dict, "Xp", (int)Xp);
		}
		if(dict.ContainsKey("InFightCard"))
		{
			InFightCard = TFUtils.LoadBool(dict, "InFightCard", false);
		}

		if(dict.ContainsKey("Loadout"))
		{
			Loadout = TFUtils.LoadList<string>(dict, "Loadout").ToArray();
		}

		if(dict.ContainsKey("TrainerIDs"))
		{
			Trainer[] trainers;
			DeserializeTrainerArray(dict, "TrainerIDs", out trainers);
			this.Trainers = trainers;

			this.TraineeID = TFUtils.LoadString(dict, "TrainingID", string.Empty);
		}

		if(dict.ContainsKey("UniqueID"))
		{
			int uniqueID = -1;
			string _uidString;
			// The ID can arrive as a string or as a number, and both end up as a string and an
			// int. An ID of "0" is ignored.
			if(dict["UniqueID"] is string)
			{
				_uidString = TFUtils.LoadString(dict, "UniqueID", "0");
				int.TryParse(_uidString, out uniqueID);
			}
			else
			{
				uniqueID = TFUtils.LoadInt(dict, "UniqueID", 0);
				_uidString = uniqueID.ToString();
			}

			if(_uidString != "0" && UniqueId != _uidString)
			{
				UniqueId = _uidString;
				if(uniqueID > mMaxUniqueId)
				{
					mMaxUniqueId = uniqueID;
				}
			}
		}

		if(dict.ContainsKey("Slot"))
		{
			// Equips a single slot. Indices outside the array are ignored.
			int slot = TFUtils.LoadInt(dict, "Slot",-1);
			if(slot >= 0 && slot < GearSlotState.Length)
			{
				GearSlotState[ slot ] = true;
			}
		}
		if(dict.ContainsKey("GearSlots"))
		{
			bool[] slots = new bool[GearSlotState.Length];
			DeserializeBoolArray(dict, "GearSlots", ref slots);
			for(int i = 0; i < slots.Length && i < GearSlotState.Length; ++i)
			{
				GearSlotState[ i ] = slots[ i ];
			}
		}
	
		if(dict.ContainsKey("GearLevel"))
		{
			int level = TFUtils.LoadInt(dict, "GearLevel",-1);
			// Negative or missing levels leave _GearLevel unchanged.
			if(level >= 0)
			{
				this._GearLevel = level;
			}
		}
		if(dict.ContainsKey("Slot") || dict.ContainsKey("GearSlots") || dict.ContainsKey("GearLevel"))
		{
			PopulatePersistentBuffs();
		}

		if(MisaFen.Singleton<UIManager>.Instance.DevSkin_Active)
		{
			if(dict.ContainsKey("SkinLocked"))
			{
				IsSkinLocked = TFUtils.LoadBool(dict, "SkinLocked", false);
			}
			if(dict.ContainsKey("SkinID"))
			{
				string id = TFUtils.LoadString(dict, "SkinID");
			}
			if(dict.ContainsKey("SkinsOwned"))
			{
				List<string> owned = TFUtils.TryLoadList<string>(dict, "SkinsOwned");
			}
		}

		return (curTalentScore != Talent);
	}

	/// <summary>
	/// Allocates Trainers only when it is null, so an existing array must be at least
	/// _trainers.Count long. Locked slots and entries without a wrestler ID are skipped and keep
	/// their current trainer.
	/// </summary>
	public void UpdateTrainerInfo(List<Trainer> _trainers, bool _player_owned)
	{
		if(_trainers != null)
		{
			if(this.Trainers == null)
			{
				this.Trainers = new Trainer[_trainers.Count];
			}

			for(int id = 0; id < _trainers.Count; id++)
			{
				if(!MiscParams.IsTrainerSlotLocked(id) && _trainers[ id ] != null && !string.IsNullOrEmpty(_trainers[ id ].wrestlerID))
				{
					this.Trainers[ id ] = new Trainer(_trainers[ id ].wrestlerID, _trainers[ id ].talent, _player_owned, false);
				}
			}
		}
	}

	/// <summary>
	/// Form is loaded first because most later steps read it. Xp follows so that level data can be
	/// computed. AbilitySet is rebuilt from Loadout by matching IDs against InnateCards and
	/// LearnedCards, sharing the same objects and capped by AbilitySlot. Buffs are rebuilt last,
	/// once gear, level and slots are known.
	/// </summary>
	void Deserialize(Dictionary<string, object> dict)
	{
		Form = DataManager<WrestlerDataManager, WrestlerData>.Instance.GetData(TFUtils.LoadString(dict, "ID", string.Empty), true);
		UniqueId = TFUtils.LoadString(dict, "UniqueID", "0");

		CurrentHP = TFUtils.LoadInt(dict, "CurrentHP", 0);
		HPUpdatedTime = TFUtils.LoadUint(dict, "HPUpdatedTime", 0);
		HPInjuredTime = TFUtils.LoadUint(dict, "HPInjuredTime", 0);
		Xp = TFUtils.LoadInt(dict, "Xp", 0);
		StartedRarity = TFUtils.LoadInt(dict, "StartedRarity", 1);
		_GearLevel = TFUtils.LoadInt(dict, "GearLevel", 1);
		GearSlotState = new ObscuredBool[ MiscParams.JaegerGearSlotCount ];
		bool[] gearSlotInfos = new bool[ GearSlotState.Length ];
		DeserializeBoolArray(dict, "GearSlots", ref gearSlotInfos);
		for(int i = 0; i < gearSlotInfos.Length && i < GearSlotState.Length; ++i)
		{
			GearSlotState[ i ] = gearSlotInfos[ i ];
		}
		// Only a numeric UniqueId can raise the shared counter. Non-numeric IDs are left out of
		// it.
		int maxID = 1;
		if(int.TryParse(UniqueId, out maxID))
		{
			if(maxID > mMaxUniqueId)
			{
				mMaxUniqueId = maxID;
			}
		}
		Favorite = TFUtils.LoadBool(dict, "Favorite", false);
		InFightCard = TFUtils.LoadBool(dict, "InFightCard", false);

		DeserializeAbilityItemArray(dict, "InnateCards", ref InnateCards);

		DeserializeAbilityItemArray(dict, "LearnedCards", ref LearnedCards);

		DeserializeStringArray(dict, "Loadout", ref Loadout);


		DeserializeIntArray(dict, "BadgeLoadout", ref BadgeLoadout);

		PassiveAbilitySet = DeserializePassiveAbilityItemArray(dict, "PassiveAbilities");

		List<AbilityItem> allAbilities = InnateCards.ToList();
		allAbilities.AddRange(LearnedCards.ToList());

		List<AbilityItem> newAbilitySets = new List<AbilityItem>();
		for(int i = 0; i < Loadout.Length; i++)
		{
			// Find returns the first match, and innate cards come before learned cards in
			// allAbilities.
			AbilityItem ability = allAbilities.ToList().Find(m => m != null && m.Form.ID == Loadout[i]);
			if(ability != null &&
				newAbilitySets.Count < Form.AbilitySlot)
			{
				newAbilitySets.Add(ability);
			}
		}

		AbilitySet = newAbilitySets.ToArray();


		for(int i = 0; i < BadgeLoadout.Length; ++i)
		{
			// Each stored badge ID, including -1 for an empty slot, is passed to GetBadge.
			BadgeSet[i] = PlayerInfoScript.Instance.SaveData.ResourcesData.GetBadge(BadgeLoadout[i]);
		}


		if(dict.ContainsKey("TrainerIDs"))
		{
			Trainer[] trainers;
			DeserializeTrainerArray(dict, "TrainerIDs", out trainers);
			this.Trainers = trainers;

			this.TraineeID = TFUtils.LoadString(dict, "TrainingID", string.Empty);
		}


		if(MisaFen.Singleton<UIManager>.Instance.DevSkin_Active)
		{
			List<string> skin_owned = TFUtils.TryLoadList<string>(dict, "SkinsOwned");
			if(skin_owned != null)
			{
				acquiredSkinIDs = skin_owned.ToArray();
			}

			string skin_id = TFUtils.LoadString(dict, "SkinID", string.Empty);

			if(skin_id != string.Empty)
			{
				SkinData skin_equipemnt = DataManager<SkinDataManager, SkinData>.Instance.GetData(skin_id);

				// An unknown skin ID results in an EquipSkin call with an empty visual ID.
				EquipSkin(skin_equipemnt == null? string.Empty : skin_equipemnt.SkinVisualID);
			}
			else
			{
				EquipSkin();
			}

			this.IsSkinLocked = TFUtils.LoadBool(dict, "SkinLocked", false);
		}

		PopulatePersistentBuffs();
	}

	/// <summary>
	/// Always produces TrainerSlotsMax slots, with null where the stored ID is empty. Talent is
	/// read from the "Trainers" sub-dictionary under the trainer's ID and defaults to 0. The last
	/// Trainer argument is true for wrestlers that are not player-owned.
	/// </summary>
	private void DeserializeTrainerArray(Dictionary<string, object> dict, string key, out Trainer[] trainers)
	{
		string[] trainerIDs = new string[MiscParams.TrainerSlotsMax];
		trainers = new Trainer[MiscParams.TrainerSlotsMax];
		DeserializeStringArray(dict, key, ref trainerIDs);
		Dictionary<string, object> trainerInfoDict = TFUtils.TryLoadDict(dict, "Trainers");
		for(int i = 0; i < trainerIDs.Length; ++i)
		{
			if(string.IsNullOrEmpty(trainerIDs[i]))
			{
				trainers[ i ] = null;
			}
			else
			{
				int talentAmount = 0;
				if(trainerInfoDict != null)
				{
					Dictionary<string, object> tData = TFUtils.TryLoadDict(trainerInfoDict, trainerIDs[i]);
					if(tData != null)
					{
						talentAmount = TFUtils.LoadInt(tData, "Talent", 0);
					}
				}
				trainers[ i ] = new Trainer(trainerIDs[ i ], talentAmount, this.IsPlayerOwned, this.IsPlayerOwned == false);
			}
		}
	}

	/// <summary>
	/// Accepts either a List&lt;object&gt;, as parsed data arrives, or an int[]. Values are written
	/// by index into the existing array, so the source must not be longer than it, and elements
	/// past the source keep their old values.
	/// </summary>
	void DeserializeIntArray(Dictionary<string, object> dict, string key, ref int[] array)
	{
		if(dict.ContainsKey(key))
		{
			if(dict[key] is List<object>)
			{
				List<object> src = (List<object>)dict[key];
				for(int i = 0; i < src.Count;++i)
				{
					array[i] = Convert.ToInt32(src[i]);
				}
			}
			else
			{
				int[] src = (int[])dict[key];
				for(int i = 0; i < src.Length; ++i)
				{
					array[ i ] = src[ i ];
				}
			}
		}
	}

	/// <summary>
	/// Same shapes as DeserializeIntArray. A failed cast to string[] is swallowed, which leaves the
	/// array unchanged.
	/// </summary>
	void DeserializeStringArray(Dictionary<string, object> dict, string key, ref string[] array)
	{
		if(dict.ContainsKey(key))
		{
			if(dict[key] is List<object>)
			{
				List<object> src = (List<object>)dict[key];
				for(int i = 0; i < src.Count;++i)
				{
					array[i] = Convert.ToString(src[i]);
				}
			}
			else
			{
				string[] src = null;
				try
				{
					src = (string[])dict[key];
				}
				catch
				{
				}

				if(src != null)
				{
					for(int i = 0; i < src.Length; ++i)
					{
						array[ i ] = src[ i ];
					}
				}
			}
		}
	}

	/// <summary>
	/// Same shapes and index-wise copy as the int and string versions.
	/// </summary>
	void DeserializeBoolArray(Dictionary<string, object> dict, string key, ref bool[] array)
	{
		if(dict.ContainsKey(key))
		{
			if(dict[key] is List<object>)
			{
				List<object> src = (List<object>)dict[key];
				for(int i = 0; i < src.Count;++i)
				{
					array[i] = Convert.ToBoolean(src[i]);
				}
			}
			else
			{
				bool[] src = (bool[])dict[key];
				for(int i = 0; i < src.Length; ++i)
				{
					array[ i ] = src[ i ];
				}
			}
		}
	}

	/// <summary>
	/// Null slots are skipped, so the saved list is packed.
	/// </summary>
	private void SaveInnateCardsToDict(Dictionary<string, object> dict)
	{
		List<Dictionary<string, object>> _innateCards = new List<Dictionary<string, object>>();
		for(int i = 0; i < InnateCards.Length; i++)
		{
			if(InnateCards[i] != null)
			{
				Dictionary<string, object> item = new Dictionary<string, object>();
				InnateCards[i].SaveToDict(item);
				_innateCards.Add(item);
			}
		}
		dict.Add("InnateCards", _innateCards);
	}

	/// <summary>
	/// Accepts a List&lt;object&gt;, a list of dictionaries or an object array. Null entries clear
	/// the slot, and loaded levels of 0 or less are raised to 1. Slots past the source length are
	/// left as they were.
	/// </summary>
	void DeserializeAbilityItemArray(Dictionary<string, object> dict, string key, ref AbilityItem[] array)
	{
		if(dict.ContainsKey (key))
		{
			object[] src;
			if( dict[key] is List<object> )
			{
				src = ((List<object>)dict[key]).ToArray();
			}
			else if(dict[key] is List<Dictionary<string, object>>)
			{
				src = ((List<Dictionary<string, object>>)dict[key]).ToArray();
			}
			else
			{
				src = (object[])dict[key];
			}

			for(int i = 0; i < src.Length; ++i)
			{
				if(src[i] == null)
				{
					array[i] = null;
				}
				else
				{
					AbilityItem item = new AbilityItem( src[ i ] as Dictionary<string, object>, false);

					if(item.AbilityLevel <= 0)
					{
						item.AbilityLevel = 1;
					}
					array[ i ] = item;
				}
			}
		}
	}

	/// <summary>
	/// Null passives are saved as null entries, so positions survive a reload.
	/// </summary>
	private void SavePassiveAbilityToDict(Dictionary<string, object> dict)
	{
		List<Dictionary<string, object>> items = new List<Dictionary<string, object>>();
		foreach(var passive in PassiveAbilitySet)
		{
			if(passive != null)
			{
				Dictionary<string, object> item = new Dictionary<string, object>();
				passive.SaveToDict(item);
                items.Add(item);
			}
			else
			{
				items.Add(null);
			}
		}
		dict.Add("PassiveAbilities", items);
	}
	/// <summary>
	/// Null or empty entries come back as null items, matching how SavePassiveAbilityToDict writes
	/// nulls.
	/// </summary>
	AbilityItem[] DeserializePassiveAbilityItemArray(Dictionary<string, object> dict, string key)
	{
		List<AbilityItem> passives = new List<AbilityItem>();
		if(dict.ContainsKey (key))
		{
			object[] src;
			if( dict[key] is List<object> )
			{
				src = ((List<object>)dict[key]).ToArray();
			}
			else if(dict[key] is List<Dictionary<string, object>>)
			{
				src = ((List<Dictionary<string, object>>)dict[key]).ToArray();
			}
			else
			{
				src = (object[])dict[key];
			}

			for(int i = 0; i < src.Length; ++i)
			{
				Dictionary<string, object> item_dict = src[i] as Dictionary<string, object>;
				if(item_dict == null || item_dict.Count == 0)
				{
					passives.Add(null);
				}
				else
				{
					passives.Add(new AbilityItem( item_dict, true));
				}
			}
		}
		return passives.ToArray();
	}
    #endregion

    #region Ability Availability
    /// <summary>
    /// An empty requirement accepts anyone. Otherwise checks run in order: stable membership, exact
    /// form ID, enough trainers for the match, a link bonus, then the metadata prefix. A rarity
    /// token with a trailing number requires Form.Rarity to be at least that number, and a bare
    /// rarity token or a tier token passes. An unparsable number falls through to false.
    /// </summary>
    public bool CanHeFightThisMatch(string stableOrWrestlerID)
    {
        if (string.IsNullOrEmpty(stableOrWrestlerID))
        {
            return true;
        }

        foreach (EraAndStableData stable in this.Form.Stables)
        {
            if (stable == null)
            {
                continue;
            }
            if (stable.ID == stableOrWrestlerID)
            {
                return true;
            }
        }

        if (Form.ID == stableOrWrestlerID)
        {
            return true;
        }

        // for trainer
        int needTrainerCount = TrainerDataManager.GetRequiredTrainerCountForMatch(stableOrWrestlerID);
        if (needTrainerCount > 0 && GetTrainerCount() >= needTrainerCount)
        {
            return true;
        }

        // linkbonus
        if (MisaFen.Singleton<LinkBonusController>.Instance.DoesWrestlerHaveLink(Form, stableOrWrestlerID))
        {
            return true;
        }

        string[] split = stableOrWrestlerID.Split('_');

        if (split.Length < 1)
        {
            return false;
        }

        switch (split[0])
        {
            case MiscParams.METADATA_RARITY_IDENTIFIER:
                if (split.Length < 2)
                {
                    return true;
                }
                try
                {
                    return Form.Rarity >= System.Convert.ToInt32(split[split.Length - 1]);
                }
                catch
                {
                }
                break;

            case MiscParams.METADATA_TIER_IDENTIFIER:
                return true;

            default:
                break;
        }

        return false;
    }
    /// <summary>
    /// With matchAll false, any ID matching a stable, the form ID or a link passes, and rarity,
    /// tier and trainer tokens are not interpreted. With matchAll true, every non-rarity ID must
    /// match one of those three, and rarity tokens set a minimum rarity, with the last parsable one
    /// winning.
    /// </summary>
    public bool CanHeFightThisMatch(string[] stableOrWrestlerID, bool matchAll = false)
    {
        if (stableOrWrestlerID == null || stableOrWrestlerID.Length == 0)
        {
            return true;
        }

        if (!matchAll)
        {
            foreach (EraAndStableData stable in Form.Stables)
            {
                if (stable == null)
                {
                    continue;
                }

                foreach (string _id in stableOrWrestlerID)
                {
                    if (stable.ID == _id)
                    {
                        return true;
                    }
                }
            }

            foreach (string _id in stableOrWrestlerID)
            {
                if (Form.ID == _id)
                {
                    return true;
                }
            }

            foreach (string _id in stableOrWrestlerID)
            {
                if (MisaFen.Singleton<LinkBonusController>.Instance.DoesWrestlerHaveLink(Form, _id))
                {
                    return true;
                }
            }

            return false;
        }
        else
        {
            int rarity = 1;
            bool rarityCondition = false;
            foreach (string _id in stableOrWrestlerID)
            {
                string[] split = _id.Split('_');

                if (split.Length == 0)
                {
                    split = new string[] { _id };
                }

                switch (split[0])
                {
                    case MiscParams.METADATA_RARITY_IDENTIFIER:
                        rarityCondition = true;
                        if (split.Length > 1)
                        {
                            try
                            {
                                rarity = System.Convert.ToInt32(split[split.Length - 1]);
                            }
                            catch
                            {
                                // Skips to the next ID. The flag is already set, so the rarity
                                // minimum stays at its previous value.
                                continue;
                            }

                        }
                        break;

                    default:
                        bool found = false;
                        foreach (EraAndStableData stable in this.Form.Stables)
                        {
                            if (stable == null)
                            {
                                continue;
                            }
                            if (stable.ID == _id)
                            {
                                found = true;
                                break;
                            }
                        }
                        if (!found)
                        {
                            found = (Form.ID == _id);
                        }
                        if (!found)
                        {
                            found = MisaFen.Singleton<LinkBonusController>.Instance.DoesWrestlerHaveLink(Form, _id);
                        }
                        if (!found)
                        {
                            return false;
                        }
                        break;
                }
            }

            if (rarityCondition)
            {
                if (Form.Rarity < rarity)
                {
                    return false;
                }
            }
            return true;
        }
    }

    /// <summary>
    /// Walks all 10 InnateCards entries, skipping null ones. The unlock level is read at the same
    /// index.
    /// </summary>
    public bool IsInnateCardUnlocked(AbilityItem ability)
    {
        for (int i = 0; i < InnateCards.Length; ++i)
        {
            AbilityItem item = InnateCards[i];
            if (item != null && item.Form.ID == ability.Form.ID)
            {
                // For example, a card at index 2 with InnateCardUnlockLevels[2] = 10 unlocks at
                // Level 10. A card not found in InnateCards counts as locked.
                int level = this.Form.InnateCardUnlockLevels[i];
                return (Level >= level);
            }

        }
        return false;
    }

    /// <summary>
    /// Returns -1 when the card is not among InnateCards.
    /// </summary>
    public int GetInnateCardUnlockLevel(AbilityItem ability)
    {
        for (int i = 0; i < InnateCards.Length; ++i)
        {
            AbilityItem item = InnateCards[i];
            if (item != null && item.Form.ID == ability.Form.ID)
            {
                return this.Form.InnateCardUnlockLevels[i];
            }
        }
        return -1;
    }
    #endregion

    #region Stats
    /// <summary>
    /// Returns the boosted stat for each WrestlerStat value, and 0 for any other value.
    /// </summary>
    public int GetStat(WrestlerStat stat)
    {
        switch (stat)
        {
            case WrestlerStat.HP:
                return HP;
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
            default:
                return 0;
        }
    }

    /// <summary>
    /// Maps each gem color to its boosted stat. Colors outside the six give 0.
    /// </summary>
    public int GetStatForGemType(GemType gt)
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
            default:
                return 0;
        }
    }
    #endregion

    #region RecoveryHandling
    /// <summary>
    /// Scales base-HP terms up to boosted HP without ever going below the current value. For
    /// example, 500 of a base 1000 with a boosted HP of 1200 gives 600.
    /// </summary>
    private int CalculateHPWithPersistentBoost(int _current, int _base)
    {
        float fraction = _current / (float)_base;
        return Math.Max(_current, (int)(HP * fraction));
    }

    /// <summary>
    /// CurrentHP is kept in base-HP terms and is only scaled to boosted HP on return. Injury yields
    /// 0. An update time of 0 means full, so CurrentHP is reset to HP_BASE. Otherwise the elapsed
    /// seconds times the regen rate are added, and reaching HP_BASE clears the timestamp.
    /// </summary>
    public int GetCurrentHP()
    {
        if (IsInjured())
        {
            return 0;
        }

        if (HPUpdatedTime == 0)
        {
            CurrentHP = HP_BASE;
            return CalculateHPWithPersistentBoost(CurrentHP, HP_BASE);
        }

        uint curTime = TFUtils.ServerTimeUtc.UnixTimestamp();
        uint passedTime = curTime - HPUpdatedTime;

		float HPRegen = Form.HpRecoveryRate;

		// No regeneration while the wrestler is in a fight card or faction feud. Otherwise, when
		// scaling is on, the rate shrinks by HP_BASE / MaxHP. For example, 0.5/s with 1500 of 3000
		// gives 0.25/s.
		if (!InFightCard && !InFactionFeud) {
			if (MiscParams.HPRecoveryScalingWithHP) {
				int max = Form.MaxHP;
				if (max != 0) {
					float percent = HP_BASE / (float)max;
					HPRegen *= percent;
				}
			}
		} else {
			HPRegen = 0;
		}


        // For example, 600 seconds at 0.25/s recovers 150 HP.
        float recovered = passedTime * HPRegen;

        uint calculated = (uint)(int)CurrentHP + (uint)recovered;

		// When server time is earlier than HPUpdatedTime, the unsigned subtraction above wraps.
		// This branch shifts HPUpdatedTime back below curTime by the same gap and uses that gap as
		// the elapsed time.
		if (curTime < HPUpdatedTime) {
			uint offset = (uint)HPUpdatedTime - curTime;

			HPUpdatedTime = curTime - offset;

			passedTime = offset;

			recovered = passedTime * HPRegen;
			calculated = (uint)((float)CurrentHP + recovered);
		} else if (calculated >= HP_BASE) {

			HPUpdatedTime = 0;
			CurrentHP = HP_BASE;
			return CalculateHPWithPersistentBoost(CurrentHP, HP_BASE);
		}

        int result = (int)calculated;
        if (result < 0)
        {
            return 0;
        }
        return CalculateHPWithPersistentBoost(result, HP_BASE);
    }

    /// <summary>
    /// IsInjured may clear an expired injury and restore some HP before CurrentHP is checked here.
    /// </summary>
    public bool isDefeatedFF()
    {
        if (IsInjured())
        {
            return true;
        }
        if (CurrentHP > 0)
        {
            return false;
        }
        return true;
    }

    /// <summary>
    /// Returns the injury timestamp plus the rarity-based injury duration in seconds, or 0 when not
    /// injured.
    /// </summary>
    public uint GetTimeOfRecovery()
    {
        if(HPInjuredTime == 0)
        {
            return 0;
        }

		return (uint)HPInjuredTime + (uint)(GetRecoveryTimeFromInjury());
    }

    public int GetTimeUntilRecoveryFromInjury()
    {
        if (HPInjuredTime == 0)
        {
            return 0;
        }
        // While the wrestler is in a fight card or feud, curTime is 0, so the result is the whole
        // recovery timestamp and the injury never runs out.
        uint curTime = InFightCard || InFactionFeud ? 0 : TFUtils.ServerTimeUtc.UnixTimestamp();
        return (int)(GetTimeOfRecovery() - curTime);
    }

    /// <summary>
    /// Adds the remaining injury time (when HP is at 0 or below) to the regen time up to boosted
    /// HP. For example, 300 missing HP at 0.5/s adds 600 seconds. With no regeneration the result
    /// is int.MaxValue.
    /// </summary>
    public int GetTimeUntilFullHealth()
    {
        int curHP = GetCurrentHP();
        int injuryTime = 0;
        if (curHP <= 0)
        {
            injuryTime = GetTimeUntilRecoveryFromInjury();
        }

        if (curHP < HP)
        {
			float HPRegen = Form.HpRecoveryRate;

			if (MiscParams.HPRecoveryScalingWithHP) {
				int max = Form.MaxHP;
				if (max != 0) {
					HPRegen = HPRegen * HP / max;
				}
			}

			if (HPRegen > 0) {
				injuryTime += (int)((HP - curHP) / HPRegen);
			} else {
				injuryTime = int.MaxValue;
			}
        }
        return injuryTime;
    }

    /// <summary>
    /// Besides reporting, this ends an injury whose time has passed. It gives back the HP that
    /// would have regenerated since the recovery moment, at least 1, through SetCurrentHP, which
    /// restarts the regen timestamp. For example, recovering 100 seconds ago at 0.5/s gives 50 HP.
    /// </summary>
    public bool IsInjured()
    {
        if (HPInjuredTime == 0)
        {
            return false;
        }

        int timeUntilRecovery = GetTimeUntilRecoveryFromInjury();
        if (timeUntilRecovery < 0)
        {
			float HPRegen = Form.HpRecoveryRate;

			if (MiscParams.HPRecoveryScalingWithHP) {
				int max = Form.MaxHP;
				if (max != 0) {
					HPRegen = HPRegen * HP / max;
				}
			}

			HPInjuredTime = 0;
            float missedTime = -timeUntilRecovery;
            int recoveredHP = (int)(missedTime * HPRegen);
            if (recoveredHP < 1)
            {
                recoveredHP = 1;
            }
            SetCurrentHP(recoveredHP);

            return false;
        }
        return true;
    }

    /// <summary>
    /// Converts the rarity's injury minutes to whole seconds. For example, 2.5 minutes gives 150.
    /// </summary>
    private int GetRecoveryTimeFromInjury()
    {
        float minute = DataManager<MiscParams, DummyData>.Instance.GetInjuryMinute(Form.Rarity);
        return (int)(minute * 60);
    }
    #endregion

	/// <summary>
	/// Limits the heal to the missing boosted HP. For example, HP 1200, current 1100 and a heal of
	/// 300 adds 100. The timestamps are left unchanged.
	/// </summary>
	public void HealWrestler(int healAmount)
	{
		int amount = Mathf.Min( healAmount , this.GetStat( WrestlerStat.HP ) - this.CurrentHP );

		this.CurrentHP = this.CurrentHP + amount;
	}

    /// <summary>
    /// HP of 0 or less stamps the injury time, and positive HP clears it. When the new HP is at or
    /// above full, HPUpdatedTime becomes 0 and the method returns true. Otherwise regeneration
    /// starts from now.
    /// </summary>
    public bool SetCurrentHP(int _hp)
    {
        bool result = false;
        uint updateTime = 0;
        if (_hp <= 0)
        {
			HPInjuredTime = TFUtils.ServerTimeUtc.UnixTimestamp ();
        }
        else
        {
            HPInjuredTime = 0;
        }
        CurrentHP = _hp;
        result = CurrentHP >= HP;
        if (!result)
        {
			updateTime = TFUtils.ServerTimeUtc.UnixTimestamp ();
        }

        HPUpdatedTime = updateTime;

        return result;
    }

    /// <summary>
    /// The coin value is the form's sell value plus a percentage of the XP to reach the current
    /// Level. TP spent on innate cards is scaled and then split greedily into poster denominations
    /// in the first innate card's color.
    /// </summary>
    public void GetSellValue(out int _value, out List<PosterData> _posters)
    {
        int rarity = this.Form.Rarity;
        int value = 0;
        List<PosterData> posters = new List<PosterData>();

        //Wrestler's Talent
        value = value + this.Form.SellValue;

        //Wrestler's XP
        int spentXP = 0;;
        spentXP = DataManager<JaegerLevelDataManager, JaegerLevelData>.Instance.GetXPToReachLevel (Level);
        value = value + (int)(spentXP * MiscParams.SellPercentageofXP);


        //Move's Talent Points
        int spentTP = 0;
        TPTableData TPBase = DataManager<TPTableDataManager, TPTableData>.Instance.GetData(rarity.ToString(), true);
        foreach (AbilityItem ai in this.InnateCards)
        {
            if (ai != null)
            {
				spentTP = spentTP + TPBase.GetSpentTP(ai.AbilityLevel);
            }
        }
        spentTP = (int)(spentTP * MiscParams.SellPercentageofTP);

        double value100 = 100;
        double value50 = 50;
        double value25 = 25;
        double value10 = 10;
        double value5 = 5;
        double value1 = 1;

        // For example, 187 TP splits into one 100, one 50, one 25, one 10, no 5 and two 1 posters.
        int p100 = (int)(spentTP / value100);
        int p50 = (int)(spentTP % value100 / value50);
        int p25 = (int)(spentTP % value100 % value50 / value25);
        int p10 = (int)(spentTP % value100 % value50 % value25 / value10);
        int p5 = (int)(spentTP % value100 % value50 % value25 % value10 / value5);
        int p1 = (int)(spentTP % value100 % value50 % value25 % value10 % value5 / value1);

        string posterstring = string.Empty;

        for (int x = 0; x < p100; x++)
        {
            posterstring = "Poster_TP_100_";
            posterstring += this.Form.InnateCards[0].CType.ToString();
            posters.Add(DataManager<PosterDataManager, PosterData>.Instance.GetData(posterstring));
        }
        for (int x = 0; x < p50; x++)
        {
            posterstring = "Poster_TP_50_";
            posterstring += this.Form.InnateCards[0].CType.ToString();
            posters.Add(DataManager<PosterDataManager, PosterData>.Instance.GetData(posterstring));
        }
        for (int x = 0; x < p25; x++)
        {
            posterstring = "Poster_TP_25_";
            posterstring += this.Form.InnateCards[0].CType.ToString();
            posters.Add(DataManager<PosterDataManager, PosterData>.Instance.GetData(posterstring));
        }
        for (int x = 0; x < p10; x++)
        {
            posterstring = "Poster_TP_10_";
            posterstring += this.Form.InnateCards[0].CType.ToString();
            posters.Add(DataManager<PosterDataManager, PosterData>.Instance.GetData(posterstring));
        }
        for (int x = 0; x < p5; x++)
        {
            posterstring = "Poster_TP_5_";
            posterstring += this.Form.InnateCards[0].CType.ToString();
            posters.Add(DataManager<PosterDataManager, PosterData>.Instance.GetData(posterstring));
        }
        for (int x = 0; x < p1; x++)
        {
            posterstring = "Poster_TP_1_";
            posterstring += this.Form.InnateCards[0].CType.ToString();
            posters.Add(DataManager<PosterDataManager, PosterData>.Instance.GetData(posterstring));
        }
        _value = value;
        _posters = posters;
    }
    /// <summary>
    /// Uses the ID of the "Color" stable that GetClassData returns.
    /// </summary>
    public GemType GetMainGemType()
    {
        return DataManager<EraAndStableDataManager, EraAndStableData>.Instance.GetGemTypeForClass(GetClassData().ID);
    }

    /// <summary>
    /// Checks up to GetOpponentWrestlerCount opponents and stops at the first one this wrestler is
    /// strong against. RPSBoostBonus is only replaced when an advantage is found.
    /// </summary>
    public void UpdateRPSAdvantage(WrestlerItem[] _opponents)
    {
		int max_opponent = WPGame.GetOpponentWrestlerCount();
        this.HasRPSAdvantage = false;
		for(int i = 0; i < max_opponent && !this.HasRPSAdvantage; ++i)
		{
			if(_opponents.Length <= i)
			{
				continue;
			}
            if (RPS.IsStrongAgainst(this, _opponents[ i ]))
            {
                HasRPSAdvantage = true;
            }
		}

        if (HasRPSAdvantage)
        {
            RPSBoostBonus = new Boost(GetClassGemSpriteName(), MisaFen.LORNETIALocalization.Get("!!RPS_BENEFIT"), 0);
        }
    }

    public bool HasRPSAdvantage;
    public Boost RPSBoostBonus;

    /// <summary>
    /// This nested enum is separate from SSGroupData.Style, which the methods below use.
    /// </summary>
    public enum Style
    {
        Focused,
        Chaotic,
        Aggressive,
        Defensive,
        None
    }

    /// <summary>
    /// Parses the group's style name. Unknown names become None. The counters are paired:
    /// Aggressive with Defensive, and Chaotic with Focused.
    /// </summary>
    public SSGroupData.Style GetAgainstStyle()
    {
        string curStyle = this.Form.SSGroup.SuperstarStyle;
        
        SSGroupData.Style style = SSGroupData.Style.None;
        try
        {
            style = (SSGroupData.Style)Enum.Parse(typeof(SSGroupData.Style), curStyle);
        }
        catch
        {
			string strlog = string.Format("The SS Style [{0}] for ss group [{1}] is not defined in the game.",curStyle, this.Form.SSGroup.ID);
        }

        switch (style)
        {
            case SSGroupData.Style.Aggressive:
                return SSGroupData.Style.Defensive;
            case SSGroupData.Style.Defensive:
                return SSGroupData.Style.Aggressive;

            case SSGroupData.Style.Chaotic:
                return SSGroupData.Style.Focused;
            
            case SSGroupData.Style.Focused:
                return SSGroupData.Style.Chaotic;

            default:
                return SSGroupData.Style.None;
        }
    }

    public string GetClassGemSpriteName()
    {   

        int curGemIndex = SharedSpritesHolder.Instance.GetGemTypeIndex(GetMainGemType());

        return SharedSpritesHolder.Instance.GetClassIconNameFromEra(curGemIndex, this.Form.SSGroup.SuperstarStyle);
    }

    /// <summary>
    /// Returns the first stable whose ID starts with "Era", skipping the rarity, color and stable
    /// prefixes. It returns null when none matches.
    /// </summary>
    public EraAndStableData GetEraData()
    {
        foreach (EraAndStableData stable in this.Form.Stables)
        {
            if (stable != null)
            {
                if (Regex.IsMatch(stable.ID, "^Rarity_"))
                {
                    continue;
                }
                else if (Regex.IsMatch(stable.ID, "^Color"))
                {
                    continue;
                }
                else if (Regex.IsMatch(stable.ID, "^Era"))
                {
                    return stable;
                }
                else if (Regex.IsMatch(stable.ID, "^Stable"))
                {
                    continue;
                }
            }
        }
        return null;
    }

	/// <summary>
	/// Returns the first stable whose ID starts with "Tier_", or null when none matches.
	/// </summary>
	public EraAndStableData GetTierData()
	{
		foreach (EraAndStableData stable in this.Form.Stables)
		{
			if (stable != null)
			{
				if (Regex.IsMatch(stable.ID, "^Rarity_"))
				{
					continue;
				}
				else if (Regex.IsMatch(stable.ID, "^Tier_"))
				{ 
					return stable;
				}
				else if (Regex.IsMatch(stable.ID, "^Color"))
				{
					continue;
				}
				else if (Regex.IsMatch(stable.ID, "^Era"))
				{
					continue;
				}
				else if (Regex.IsMatch(stable.ID, "^Stable"))
				{
					continue;
				}
			}
		}
		return null;
	}

    /// <summary>
    /// Returns the first stable whose ID starts with "Rarity_", or null when none matches.
    /// </summary>
    public EraAndStableData GetRarityData()
    {
        foreach (EraAndStableData stable in this.Form.Stables)
        {
            if (stable != null)
            {
                if (Regex.IsMatch(stable.ID, "^Rarity_"))
                {
                    return stable;
                }
                else if (Regex.IsMatch(stable.ID, "^Color"))
                {
                    continue;
                }
                else if (Regex.IsMatch(stable.ID, "^Era"))
                {
                    continue;
                }
                else if (Regex.IsMatch(stable.ID, "^Stable"))
                {
                    continue;
                }
            }

        }
        return null;
    }

    /// <summary>
    /// Returns the first stable whose ID starts with "Color". It is the class entry used by
    /// GetMainGemType.
    /// </summary>
    public EraAndStableData GetClassData()
    {
        foreach (EraAndStableData stable in this.Form.Stables)
        {
            if (stable != null)
            {
                if (Regex.IsMatch(stable.ID, "^Rarity_"))
                {
                    continue;
                }
                else if (Regex.IsMatch(stable.ID, "^Color"))
                {
                    return stable;
                }
                else if (Regex.IsMatch(stable.ID, "^Era"))
                {
                    continue;
                }
                else if (Regex.IsMatch(stable.ID, "^Stable"))
                {
                    continue;
                }
            }
        }
        return null;
    }

    /// <summary>
    /// The class is taken from the color of the first innate card.
    /// </summary>
    public string GetClassName()
    {
        return GetClassName(InnateCards[0].Form.CType);
    }

    public static string GetClassName(GemType _gem)
    {
        // Gem indices 0 to 5 map to the six class name keys. Any other index gives an empty
        // string.
        switch(SharedSpritesHolder.Instance.GetGemTypeIndex(_gem))
		{
			case 0: return LORNETIALocalization.Get("!!CLASS_BLACK");
			case 1: return LORNETIALocalization.Get("!!CLASS_RED");
			case 2: return LORNETIALocalization.Get("!!CLASS_BLUE");
			case 3: return LORNETIALocalization.Get("!!CLASS_GREEN");
			case 4: return LORNETIALocalization.Get("!!CLASS_YELLOW");
			case 5: return LORNETIALocalization.Get("!!CLASS_PURPLE");
			default: return string.Empty;
		}
    }

    public string GetClassInfo()
    {
		return GetClassInfo(InnateCards[ 0 ].Form.CType);
    }

	public static string GetClassLocID(GemType _gem)
	{
		switch(_gem)
		{
		case GemType.Black: return "!!CLASSINFO_STRIKER";
		case GemType.Red: return "!!CLASSINFO_POWERHOUSE";
		case GemType.Yellow: return "!!CLASSINFO_SHOWBOAT";
		case GemType.Blue: return "!!CLASSINFO_ACROBAT";
		case GemType.Green: return "!!CLASSINFO_TECHNICIAN";
		case GemType.Purple: return "!!CLASSINFO_TRICKSTER";
		default: return string.Empty;
		}
	}

	public static string GetClassInfo(GemType _gem)
	{
		return LORNETIALocalization.Get(GetClassLocID(_gem));
	}

	public string GetClassAndStyleInfo()
	{
		return GetClassAndStyleInfo(InnateCards[0].Form.CType, Form.SSGroup.SuperstarStyle);
	}
	/// <summary>
	/// Builds the key from the class key plus the upper-cased style. For example, Red with
	/// "Focused" gives "!!CLASSINFO_POWERHOUSE_FOCUSED".
	/// </summary>
	public static string GetClassAndStyleInfo(GemType _gem, string _ss_style)
	{
		return LORNETIALocalization.Get(GetClassLocID(_gem) + "_" + _ss_style.ToUpper());
	}

    public string GetSubclassName()
    {
        return GetSubclassName(this.Form.SSGroup.SuperstarStyle);
    }

    public static string GetSubclassName(string style)
    {
        switch (style)
        {
            case "Focused":
                return MisaFen.LORNETIALocalization.Get("!!CLASS_FOCUSED");

            case "Chaotic":
                return MisaFen.LORNETIALocalization.Get("!!CLASS_CHAOTIC");

            case "Aggressive":
                return MisaFen.LORNETIALocalization.Get("!!CLASS_AGGRESSIVE");

            case "Defensive":
                return MisaFen.LORNETIALocalization.Get("!!CLASS_DEFENSIVE");

            default:
                return string.Empty;
        }
    }

    /// <summary>
    /// Falls back to the hex color "FFFFFF" when there is no first innate card.
    /// </summary>
    public string GetThemeColor()
    {
        AbilityItem ability = InnateCards[0];

        if (ability != null && ability.Form != null)
        {
            return ability.Form.GetStringGemColorForText();
        }

        return "FFFFFF";

    }
    /// <summary>
    /// Strips a leading "The " regardless of case, so "The Example" sorts as "Example".
    /// </summary>
    public string GetSortLetter()
    {
		string regex = "^The ";
		Regex rgx = new Regex(regex, RegexOptions.IgnoreCase);

		return rgx.Replace (this.Form.Name, string.Empty);
    }

    public class AbilityResult
    {
        public AbilityItem ability;
        public WrestlerItem wrestler;
        public bool unlocked;


        public int unlock_rarity;
    }


    /// <summary>
    /// Gets all abilities in the super star's group
    /// </summary>
    /// <returns>a list of all abilities, matched with the wrestler instance or its class counterpart</returns>
    /// <param name="rarityToGet">The rarity abilities to get, default is the maximum rarity</param>
    public IList<AbilityResult> GetAllAbilities(int rarityToGet = -1)
    {
        // Walks rarities from the current one up to the target, using temporary items for the
        // higher rarities, which are marked as not unlocked.
        List<AbilityResult> results = new List<AbilityResult>();
        int currentRarityIter = this.Form.Rarity;
        int targetMaxRarity = rarityToGet;
        if(targetMaxRarity == -1)
        {
            targetMaxRarity = MiscParams.WrestlerRarityMax;
            if (targetMaxRarity < currentRarityIter)
            {
                targetMaxRarity = currentRarityIter;
            }
        }

        // The index of the last card added. Each following rarity starts just past it, so higher
        // rarities only contribute cards beyond those already listed. A skipped rarity does not
        // advance it.
        int ispanger = 0;
        
        for (; currentRarityIter <= targetMaxRarity; currentRarityIter++)
        {
            WrestlerItem itemAtThisRarity = this;
            bool unlocked = true;
            if (Form.Rarity < currentRarityIter)
            {
                string wrestlerID = GetWrestlerIDWithSSGroupRarity(currentRarityIter);
                if (string.IsNullOrEmpty(wrestlerID))
                {
                    continue;
                }
                itemAtThisRarity = new WrestlerItem(wrestlerID);
                unlocked = false;
            }

            for(int i = ispanger; i < itemAtThisRarity.InnateCards.Length; ++i)
            {
                AbilityItem ability = itemAtThisRarity.InnateCards[i];
                if (ability == null || results.Find(m => m.ability == ability) != null)
                {
                    continue;
                }
                AbilityResult result = new AbilityResult();
                result.ability = ability;
                result.wrestler = itemAtThisRarity;
                result.unlocked = unlocked;
                result.unlock_rarity = currentRarityIter;
                results.Add(result);
                ispanger = i;
            }

            ispanger++;
        }

        for (int i = 0; i < InnateCards.Length; ++i)
        {
            if (InnateCards[i] == null)
            {
                continue;
            }
            // The first result with the same ID gets this instance's level for that innate card.
            AbilityItem ability = results.Find(m => m.ability.Form.ID == InnateCards[i].Form.ID ).ability;
            if (ability != null)
            {
                ability.AbilityLevel = InnateCards[i].AbilityLevel;
            }
        }

        return results;
    }
    #region TRAINER RELATED METHODS
    public Trainer GetTrainerAt(int index)
    {
        // Returns null when there is no array or the index is past its end.
        if(Trainers == null || Trainers.Length <= index) { return null; }
        return Trainers[ index ];
    }

    public int GetTrainerCount()
    {
        int result = 0;
        if(Trainers != null)
        {
            for(int i = 0; i < Trainers.Length; ++i)
            {
                if(Trainers[ i ] != null)
                {
                    ++result;
                }
            }
        }
        return result;
    }

    /// <summary>
    /// Counts the slots MiscParams leaves unlocked, independent of the current Trainers array.
    /// </summary>
    public int GetUnlockedTrainerSlotCount()
    {
        int result = 0;
        for(int i = 0; i < MiscParams.TrainerSlotsMax; ++i)
        {
            if(!MiscParams.IsTrainerSlotLocked(i))
            {
                ++result;
            }
        }
        return result;
    }

    public WrestlerItem GetTrainerWrestlerAt(int index)
    {
        Trainer trainer = GetTrainerAt(index);
        return trainer != null ? trainer.wrestler : null;
    }

    /// <summary>
    /// Always returns TrainerSlotsMax entries, with empty strings for vacant slots. Trainers must
    /// not be longer than that.
    /// </summary>
    public string[] GetTrainerIDs()
    {
        string[] ids = new string[ MiscParams.TrainerSlotsMax ];
        for(int i = 0; i < ids.Length; ++i)
        {
            ids[ i ] = string.Empty;
        }

        if(Trainers != null)
        {
            for(int i = 0; i < Trainers.Length; ++i)
            {
                if(Trainers[ i ] != null)
                {
                    ids[ i ] = Trainers[ i ].wrestlerID;
                }
            }
        }
        return ids;
    }

    /// <summary>
    /// Returns the slot index of the trainer with this wrestler ID, or -1 when it is not found.
    /// </summary>
    public int FindTrainerIndex(string wrestlerID)
    {
        if(Trainers == null || Trainers.Length <= 0) { return -1; }

        for(int i = 0; i < Trainers.Length; i++)
        {
            if(Trainers[i] == null) { continue; }
            if(Trainers[i].wrestlerID == wrestlerID) { return i; }
        }

        return -1;
    }

    /// <summary>
    /// Only player-owned wrestlers resolve a trainee. The stored ID is turned into its group, and
    /// the first owned wrestler of that group is returned, so a trainee is still found after it is
    /// promoted.
    /// </summary>
    public WrestlerItem GetTrainee()
    {
        if(string.IsNullOrEmpty(_TraineeID)) { return null; }

        if(IsPlayerOwned)
        {
            WrestlerData traineeData = DataManager<WrestlerDataManager, WrestlerData>.Instance.GetData(_TraineeID, true);
            return PlayerInfoScript.Instance.SaveData.ResourcesData.Wrestlers.Find(m => m.Form.GroupID == traineeData.GroupID);
        }
        return null;
    }
    #endregion
}
