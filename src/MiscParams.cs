/*
 * ParseRows first collects every row into a key-to-value dictionary. It then assigns each static
 * tunable from its key, passing the tunable's current value as the fallback. A key the file lacks
 * therefore keeps the initializer value, or the value from an earlier load if the table is parsed
 * again. LoadArray and LoadRanges turn JSON arrays into typed arrays. The lookup helpers (trainer
 * slot levels, star thresholds, difficulty availability, injury and revive costs) index those
 * arrays with clamping or range checks, so out-of-range input falls back to a table edge or to a
 * closed result.
 */
using System;
using System.Collections.Generic;
using System.IO;
using MisaFen;

/// <summary>
/// Game-wide tunables from Blueprints/db_MiscParams.json. Each row is {"Key": name, "Value": value};
/// a value is a number, bool, text or JSON array, and a key the file does not hold keeps the
/// default below. Durations named *Min are minutes, *Hours hours, *Time seconds unless noted.
/// </summary>
public class MiscParams : DataManager<MiscParams, DummyData>
{
    public const string METADATA_RARITY_IDENTIFIER = "Rarity";
    public const string METADATA_TIER_IDENTIFIER = "Tier";

    #region FTUE
    public static string FtueCharacter1 = string.Empty;
    public static string FtueCharacter2 = string.Empty;
    public static string FtueCharacter3 = string.Empty;
    /// <summary>Tutorial block ids that end the first-time flow; empty entries are skipped.</summary>
    public static string[] FtueLastBlocks = new string[0];
    public static string TutorialFirstID = string.Empty;
    public static int PlayerRankAfterFtue = 1;
    #endregion

    #region Roster, rarity and power
    public static int WrestlerRarityMax = 6;
    public static int RARITY_STAR_UI_COUNT = 5;
    public static int AbilityRevealRarityMax = 6;
    public static int JaegerGearSlotCount = 6;
    public static int JaegerLevelGraceProgressionCap = 1;
    /// <summary>
    /// Slots at or past this index are locked, whatever TrainerSlotUnlockLevels holds.
    /// </summary>
    public static int TrainerSlotsMax = 3;
    /// <summary>Player level needed for 1, 2, 3 ... trainer slots.</summary>
    public static int[] TrainerSlotUnlockLevels = new int[] { 1, 10, 20 };
    public static int PlayerSideTrainerTalentMax = 5;
    public static int Power_MaxLevelForCalc = 100;
    public static int Power_MaxMoveLevelForCalc = 10;
    /// <summary>Power range per rarity, for character level and for moves.</summary>
    public static MinMaxVal[] Power_RangeForCharacterLevel = new MinMaxVal[]
    {
        new MinMaxVal(100, 1000), new MinMaxVal(200, 2000), new MinMaxVal(300, 3000),
        new MinMaxVal(400, 4000), new MinMaxVal(500, 5000), new MinMaxVal(600, 6000)
    };
    /// <summary>
    /// LoadRanges sizes this table and the character-level table to the file, so a shorter list in
    /// the file shortens the table.
    /// </summary>
    public static MinMaxVal[] Power_RangeForMove = new MinMaxVal[]
    {
        new MinMaxVal(10, 100), new MinMaxVal(20, 200), new MinMaxVal(30, 300),
        new MinMaxVal(40, 400), new MinMaxVal(50, 500), new MinMaxVal(60, 600)
    };
    public static float SellPercentageofXP = 0.5f;
    public static float SellPercentageofTP = 0.5f;
    public static int XPRatio = 1;
    public static int ShardProgAnimThresh = 1;
    #endregion

    #region Battle
    public static int TagCooldown = 3;
    public static int ConsumableUsageLimitPerType = 3;
    public static int AutoAbilityChargeUpAmount = 0;
    public static bool AutoAbilityChargeUpFinisherOnly = false;
    public static int FiveMatchAIPriority = 0;
    public static int PinBarMovementMultiplierNoHealth = 1;
    public static float HighHealthDamageMultiplierThreshold = 0.75f;
    public static float MedHealthDamageMultiplierThreshold = 0.5f;
    public static float LowHealthDamageMultiplierThreshold = 0.25f;
    public static float DamageMultiplierHighHealth = 1f;
    public static float DamageMultiplierMedHealth = 1f;
    public static float DamageMultiplierLowHealth = 1f;
    public static GemModifier GenericSubmissionDefaultReplacementGemModifier = GemModifier.None;
    public static object GenericSubmissionDefaultReplacementGemModifierParam1 = 0;
    public static object GenericSubmissionDefaultReplacementGemModifierParam2 = 0;
    /// <summary>Quest star thresholds: health left in percent for one, two and three stars.</summary>
    public static int OneStarHPReq = 0;
    public static int TwoStarHPReq = 50;
    public static int ThreeStarHPReq = 75;
    public static int QuestResultStarCount = 3;
    public static float BattlePrepHealthWarning = 0.5f;
    public static float BattlePrepTalentWarning = 1.2f;
    #endregion

    #region Health and healing
    /// <summary>Recovery time of an injury in minutes, by rarity (1 first); the last entry covers
    /// higher rarities.</summary>
    public static float[] InjuryMinutes = new float[] { 30f, 60f, 90f, 120f, 150f, 180f };
    /// <summary>Revive cost by rarity (1 first), then by revives already used (0 first); the last
    /// entry of each list covers higher values.</summary>
    public static int[][] ResurrectionCost = new int[][] { new int[] { 10, 20, 40 } };
    public static int HealthPackHealAmount = 100;
    public static int HealthPackRemoveInjuryCost = 1;
    public static int HealthPackBankMin = 5;
    public static int HealthPackBankMax = 50;
    public static float HealthPackBankRatio = 0.5f;
    public static bool HPRecoveryScalingWithHP = false;
    public static int HealthCountdownPercentage = 10;
    public static int HealthCountdownMaxLootGems = 3;
    /// <summary>Heal bonus in percent of max health for each loot box won.</summary>
    public static int[] LootBoxHealBonus = new int[] { 0, 0, 0 };
    public static int HealRequestSlotCount = 3;
    #endregion

    #region Loot and rewards
    public static int OneLootDropReq = 1;
    public static int TwoLootDropReq = 2;
    public static int ThreeLootDropReq = 3;
    public static List<string> LootRedirectExcludeList = new List<string>();
    public static string DailyGachaCurrencyName = string.Empty;
    public static int DailyGachaRespawnMin = 1440;
    public static int DailyMissionResetTimeInUTC = 0;
    public static int MissionCountForRatingRequestTrigger = 3;
    public static int SpecialQuestPreviewHours = 24;
    public static int MaxSimFightCardCap = 10;
    public static int FightCardTicketMax = 5;
    /// <summary>UTC hour of the daily fight ticket restore.</summary>
    public static int FightCardTicketRestoreHourUTC = 0;
    #endregion

    #region Difficulty
    /// <summary>
    /// This count is not tied to the availability arrays below: CanLeagueUnlock checks an index
    /// only against the chosen array's own length.
    /// </summary>
    public static int DifficultyTypeCount = 3;
    public static bool[] DifficultyAvailabilityPVEMain = new bool[] { true, true, true };
    public static bool[] DifficultyAvailabilityPVEDaily = new bool[] { true, true, true };
    public static bool[] DifficultyAvailabilityPVEMission = new bool[] { true, true, true };
    #endregion

    #region PVP and faction
    public static int PVPAILevel = 1;
    public static int PVPCostToFindNewMatch = 10;
    /// <summary>Set when the blueprint loads.</summary>
    public static ItemDataStrings PVP_ReplayCost = null;
    public static int PVPFameForVictory = 10;
    public static int PVPFameBonusWinStreak = 2;
    public static int PVPFameForLostPerPin = 1;
    /// <summary>
    /// PVPFameDropReq and PVPFameDropBonuses are loaded independently, so their lengths can differ.
    /// </summary>
    public static int[] PVPFameDropReq = new int[] { 1, 2, 3 };
    public static int[] PVPFameDropBonuses = new int[] { 0, 0, 0 };
    public static int FactionFeudAILevel = 1;
    public static int FactionFeudBannerTimeout = 1440;
    public static int FactionJoinRequestBlockMin = 60;
    public static int TrainerBuildShareBlockMin = 5;
    public static int DurationAsOnline = 5;
    public static int PubnubGlobalChannelInitialPull = 25;
    public static int PubnubGlobalChannelSubsequentPull = 25;
    #endregion

    #region Store and upsell
    public static string Upsell_HealthPack = string.Empty;
    public static string Upsell_SimTicket = string.Empty;
    public static string Upsell_PVPReplalyToken = string.Empty;
    /// <summary>Grab bag offered when a gem colour's training points run out, by gem type.</summary>
    public static string[] GrabBagID_TP_Upsell = new string[0];
    public static string GrabBagUpSell_Consumable = string.Empty;
    public static string NoTP_SellItem_ID = string.Empty;
    public static int OfferPriorityDropCountWhenSeen = 0;
    public static int LeanPlumOfferUA_UpdateInterval = 60;
    public static bool SidebarLinksAdsPreferred = false;
    public static bool AllowFacebookConnect = true;
    #endregion

    #region Notifications (minutes unless noted)
    public static int InactiveTime_1 = 1440;
    public static int InactiveTime_2 = 4320;
    public static int InactiveTime_3 = 10080;
    public static int InactiveTime_4 = 20160;
    /// <summary>Seconds; notifications due sooner are not scheduled.</summary>
    public static int Notification_IgnoreTime = 60;
    #endregion

    /// <summary>
    /// The next daily fight ticket restore on the server's clock.
    /// </summary>
    public static DateTime FightCardTicketRestoreDate
    {
        // The result is today's restore hour if it is still ahead, otherwise the same hour
        // tomorrow. At 14:30 with hour 0 it is tomorrow 00:00; with hour 18 it is today 18:00. A
        // restore time exactly equal to now also moves to tomorrow. The hour must be 0–23, or the
        // DateTime constructor throws.
        get
        {
            DateTime now = TFUtils.ServerTimeUtc;
            DateTime restore = new DateTime(now.Year, now.Month, now.Day, FightCardTicketRestoreHourUTC, 0, 0, DateTimeKind.Utc);
            return restore > now ? restore : restore.AddDays(1);
        }
    }

    /// <summary>
    /// Health left, in percent, needed for the given star (0 = one star).
    /// </summary>
    public static int GetStarHPReq(int star)
    {
        // Negative stars and stars above 1 both get ThreeStarHPReq.
        switch (star)
        {
            case 0: return OneStarHPReq;
            case 1: return TwoStarHPReq;
            default: return ThreeStarHPReq;
        }
    }

    /// <summary>
    /// Player level needed to use this many trainers; 0 for none, the last level for more than
    /// the table lists.
    /// </summary>
    public static int GetPlayerLevelForRequiredTrainerCount(int trainerCount)
    {
        if (trainerCount <= 0 || TrainerSlotUnlockLevels.Length == 0)
        {
            return 0;
        }
        // With the defaults {1, 10, 20}, one trainer needs level 1 and two need level 10; five
        // trainers clamp to the last entry and need level 20.
        return TrainerSlotUnlockLevels[Math.Min(trainerCount, TrainerSlotUnlockLevels.Length) - 1];
    }

    /// <summary>
    /// A trainer slot (0-based) opens at the player level GetPlayerLevelForRequiredTrainerCount
    /// gives for slot + 1 trainers; slots beyond TrainerSlotsMax stay locked.
    /// </summary>
    public static bool IsTrainerSlotLocked(int slot)
    {
        // Negative slots, and slots at or past TrainerSlotsMax, are locked even if the level table
        // is longer.
        if (slot < 0 || slot >= TrainerSlotsMax)
        {
            return true;
        }
        // The level is read from the PlayerInfoScript save data on every call, so that singleton
        // and its save data must be loaded first.
        int level = Singleton<PlayerInfoScript>.Instance.SaveData.PlayerData.RankXpLevelData.mCurrentLevel;
        // With the default table, slot 1 needs level 10, since
        // GetPlayerLevelForRequiredTrainerCount(2) returns 10; a level-9 player stays locked.
        return level < GetPlayerLevelForRequiredTrainerCount(slot + 1);
    }

    /// <summary>
    /// Whether the quest line of the league offers this difficulty at all
    /// (DifficultyAvailabilityPVEMain / PVEDaily, every other line PVEMission).
    /// </summary>
    public bool CanLeagueUnlock(int difficulty, LeagueData league)
    {
        bool[] available;
        // league must be non-null.
        switch (league.QuestLine)
        {
            case QuestLineEnum.Main:
                available = DifficultyAvailabilityPVEMain;
                break;
            case QuestLineEnum.Daily:
                available = DifficultyAvailabilityPVEDaily;
                break;
            default:
                available = DifficultyAvailabilityPVEMission;
                break;
        }
        // With PVEMain {true, false, true}, difficulty 1 gives false, and difficulty 3 is out of
        // range and also gives false.
        return difficulty >= 0 && difficulty < available.Length && available[difficulty];
    }

    /// <summary>
    /// The difficulty is offered for the league and the player has unlocked the league at it.
    /// </summary>
    public bool IsDifficultyOpen(int difficulty, LeagueData league)
    {
        // Save progression is consulted only when the league's quest line offers the difficulty.
        return CanLeagueUnlock(difficulty, league)
            && Singleton<PlayerInfoScript>.Instance.SaveData.PVEProgressionData.IsLeagueUnlocked(difficulty, league);
    }

    public int GetResurrectionCost(int rarity, int reviveCount)
    {
        // An empty table makes every revive free.
        if (ResurrectionCost.Length == 0)
        {
            return 0;
        }
        // Rarity picks the row, clamped to the table. With the default single row every rarity
        // uses {10, 20, 40}, so reviveCount 0 costs 10, 1 costs 20, and 5 clamps to 40.
        int[] costs = ResurrectionCost[Math.Clamp(rarity - 1, 0, ResurrectionCost.Length - 1)];
        // An empty row, such as one built from a non-list JSON row, also costs 0.
        return costs.Length == 0 ? 0 : costs[Math.Clamp(reviveCount, 0, costs.Length - 1)];
    }

    public float GetInjuryMinute(int rarity)
    {
        // With the defaults, rarity 3 gives 90 minutes; rarity 0 or below clamps to 30, and rarity
        // 9 clamps to 180. An empty table gives 0.
        return InjuryMinutes.Length == 0 ? 0f : InjuryMinutes[Math.Clamp(rarity - 1, 0, InjuryMinutes.Length - 1)];
    }

    protected override string BuildFilePath()
    {
        return Path.Combine("Blueprints", "db_MiscParams.json");
    }

    protected override void ParseRows(List<object> jlist)
    {
        // Values stay as parsed JSON objects until the typed Load calls below convert them.
        Dictionary<string, object> values = new Dictionary<string, object>();
        foreach (object row in jlist)
        {
            Dictionary<string, object> dict = row as Dictionary<string, object>;
            string key = dict.LoadString("Key");
            // Rows with a missing or empty Key, or without a Value entry, are skipped. A later row
            // with the same key overwrites an earlier one.
            if (!string.IsNullOrEmpty(key) && dict.ContainsKey("Value"))
            {
                values[key] = dict["Value"];
            }
        }

        FtueCharacter1 = values.LoadString("FtueCharacter1", FtueCharacter1);
        FtueCharacter2 = values.LoadString("FtueCharacter2", FtueCharacter2);
        FtueCharacter3 = values.LoadString("FtueCharacter3", FtueCharacter3);
        FtueLastBlocks = LoadArray("FtueLastBlocks", values, FtueLastBlocks);
        TutorialFirstID = values.LoadString("TutorialFirstID", TutorialFirstID);
        PlayerRankAfterFtue = values.LoadInt("PlayerRankAfterFtue", PlayerRankAfterFtue);

        WrestlerRarityMax = values.LoadInt("WrestlerRarityMax", WrestlerRarityMax);
        RARITY_STAR_UI_COUNT = values.LoadInt("RARITY_STAR_UI_COUNT", RARITY_STAR_UI_COUNT);
        AbilityRevealRarityMax = values.LoadInt("AbilityRevealRarityMax", AbilityRevealRarityMax);
        JaegerGearSlotCount = values.LoadInt("JaegerGearSlotCount", JaegerGearSlotCount);
        JaegerLevelGraceProgressionCap = values.LoadInt("JaegerLevelGraceProgressionCap", JaegerLevelGraceProgressionCap);
        TrainerSlotsMax = values.LoadInt("TrainerSlotsMax", TrainerSlotsMax);
        TrainerSlotUnlockLevels = LoadArray("TrainerSlotUnlockLevels", values, TrainerSlotUnlockLevels);
        PlayerSideTrainerTalentMax = values.LoadInt("PlayerSideTrainerTalentMax", PlayerSideTrainerTalentMax);
        Power_MaxLevelForCalc = values.LoadInt("Power_MaxLevelForCalc", Power_MaxLevelForCalc);
        Power_MaxMoveLevelForCalc = values.LoadInt("Power_MaxMoveLevelForCalc", Power_MaxMoveLevelForCalc);
        // A present key replaces the whole table, even if it lists fewer rarities than the
        // defaults.
        Power_RangeForCharacterLevel = LoadRanges("Power_RangeForCharacterLevel", values, Power_RangeForCharacterLevel);
        Power_RangeForMove = LoadRanges("Power_RangeForMove", values, Power_RangeForMove);
        SellPercentageofXP = values.LoadFloat("SellPercentageofXP", SellPercentageofXP);
        SellPercentageofTP = values.LoadFloat("SellPercentageofTP", SellPercentageofTP);
        XPRatio = values.LoadInt("XPRatio", XPRatio);
        ShardProgAnimThresh = values.LoadInt("ShardProgAnimThresh", ShardProgAnimThresh);

        TagCooldown = values.LoadInt("TagCooldown", TagCooldown);
        ConsumableUsageLimitPerType = values.LoadInt("ConsumableUsageLimitPerType", ConsumableUsageLimitPerType);
        AutoAbilityChargeUpAmount = values.LoadInt("AutoAbilityChargeUpAmount", AutoAbilityChargeUpAmount);
        AutoAbilityChargeUpFinisherOnly = values.LoadBool("AutoAbilityChargeUpFinisherOnly", AutoAbilityChargeUpFinisherOnly);
        FiveMatchAIPriority = values.LoadInt("FiveMatchAIPriority", FiveMatchAIPriority);
        PinBarMovementMultiplierNoHealth = values.LoadInt("PinBarMovementMultiplierNoHealth", PinBarMovementMultiplierNoHealth);
        HighHealthDamageMultiplierThreshold = values.LoadFloat("HighHealthDamageMultiplierThreshold", HighHealthDamageMultiplierThreshold);
        MedHealthDamageMultiplierThreshold = values.LoadFloat("MedHealthDamageMultiplierThreshold", MedHealthDamageMultiplierThreshold);
        LowHealthDamageMultiplierThreshold = values.LoadFloat("LowHealthDamageMultiplierThreshold", LowHealthDamageMultiplierThreshold);
        DamageMultiplierHighHealth = values.LoadFloat("DamageMultiplierHighHealth", DamageMultiplierHighHealth);
        DamageMultiplierMedHealth = values.LoadFloat("DamageMultiplierMedHealth", DamageMultiplierMedHealth);
        DamageMultiplierLowHealth = values.LoadFloat("DamageMultiplierLowHealth", DamageMultiplierLowHealth);
        GemModifier modifier;
        // The name is parsed case-insensitively, and Enum.TryParse also accepts numeric text.
        // Missing or unknown text keeps the current modifier.
        if (Enum.TryParse(values.LoadString("GenericSubmissionDefaultReplacementGemModifier", string.Empty), true, out modifier))
        {
            GenericSubmissionDefaultReplacementGemModifier = modifier;
        }
        // The current value is unboxed with (int) as the fallback, which relies on it still
        // holding a boxed int.
        GenericSubmissionDefaultReplacementGemModifierParam1 = values.LoadInt("GenericSubmissionDefaultReplacementGemModifierParam1", (int)GenericSubmissionDefaultReplacementGemModifierParam1);
        GenericSubmissionDefaultReplacementGemModifierParam2 = values.LoadInt("GenericSubmissionDefaultReplacementGemModifierParam2", (int)GenericSubmissionDefaultReplacementGemModifierParam2);
        OneStarHPReq = values.LoadInt("OneStarHPReq", OneStarHPReq);
        TwoStarHPReq = values.LoadInt("TwoStarHPReq", TwoStarHPReq);
        ThreeStarHPReq = values.LoadInt("ThreeStarHPReq", ThreeStarHPReq);
        QuestResultStarCount = values.LoadInt("QuestResultStarCount", QuestResultStarCount);
        BattlePrepHealthWarning = values.LoadFloat("BattlePrepHealthWarning", BattlePrepHealthWarning);
        BattlePrepTalentWarning = values.LoadFloat("BattlePrepTalentWarning", BattlePrepTalentWarning);

        HealthPackHealAmount = values.LoadInt("HealthPackHealAmount", HealthPackHealAmount);
        HealthPackRemoveInjuryCost = values.LoadInt("HealthPackRemoveInjuryCost", HealthPackRemoveInjuryCost);
        HealthPackBankMin = values.LoadInt("HealthPackBankMin", HealthPackBankMin);
        HealthPackBankMax = values.LoadInt("HealthPackBankMax", HealthPackBankMax);
        HealthPackBankRatio = values.LoadFloat("HealthPackBankRatio", HealthPackBankRatio);
        HPRecoveryScalingWithHP = values.LoadBool("HPRecoveryScalingWithHP", HPRecoveryScalingWithHP);
        HealthCountdownPercentage = values.LoadInt("HealthCountdownPercentage", HealthCountdownPercentage);
        HealthCountdownMaxLootGems = values.LoadInt("HealthCountdownMaxLootGems", HealthCountdownMaxLootGems);
        LootBoxHealBonus = LoadArray("LootBoxHealBonus", values, LootBoxHealBonus);
        InjuryMinutes = LoadArray("InjuryMinutes", values, InjuryMinutes);
        // The value is a list of per-rarity lists, and when present it replaces the whole table.
        // For example, [[10, 20], [15]] makes rarity 2 and above cost 15 for every revive. Each
        // value goes through Convert.ToInt32, so fractional numbers are rounded, and a row that is
        // not a list becomes an empty row.
        List<object> costRows = values.LoadList<object>("ResurrectionCost");
        if (costRows != null)
        {
            ResurrectionCost = costRows.ConvertAll(row => (row as List<object> ?? new List<object>()).ConvertAll(v => Convert.ToInt32(v)).ToArray()).ToArray();
        }
        HealRequestSlotCount = values.LoadInt("HealRequestSlotCount", HealRequestSlotCount);

        OneLootDropReq = values.LoadInt("OneLootDropReq", OneLootDropReq);
        TwoLootDropReq = values.LoadInt("TwoLootDropReq", TwoLootDropReq);
        ThreeLootDropReq = values.LoadInt("ThreeLootDropReq", ThreeLootDropReq);
        // The list goes through an array so that LoadArray can supply the old entries as the
        // fallback. A new list is built on every load, so a reference kept from before the load
        // still holds the old entries.
        LootRedirectExcludeList = new List<string>(LoadArray("LootRedirectExcludeList", values, LootRedirectExcludeList.ToArray()));
        DailyGachaCurrencyName = values.LoadString("DailyGachaCurrencyName", DailyGachaCurrencyName);
        DailyGachaRespawnMin = values.LoadInt("DailyGachaRespawnMin", DailyGachaRespawnMin);
        DailyMissionResetTimeInUTC = values.LoadInt("DailyMissionResetTimeInUTC", DailyMissionResetTimeInUTC);
        MissionCountForRatingRequestTrigger = values.LoadInt("MissionCountForRatingRequestTrigger", MissionCountForRatingRequestTrigger);
        SpecialQuestPreviewHours = values.LoadInt("SpecialQuestPreviewHours", SpecialQuestPreviewHours);
        MaxSimFightCardCap = values.LoadInt("MaxSimFightCardCap", MaxSimFightCardCap);
        FightCardTicketMax = values.LoadInt("FightCardTicketMax", FightCardTicketMax);
        // Read by FightCardTicketRestoreDate.
        FightCardTicketRestoreHourUTC = values.LoadInt("FightCardTicketRestoreHourUTC", FightCardTicketRestoreHourUTC);

        DifficultyTypeCount = values.LoadInt("DifficultyTypeCount", DifficultyTypeCount);
        DifficultyAvailabilityPVEMain = LoadArray("DifficultyAvailabilityPVEMain", values, DifficultyAvailabilityPVEMain);
        DifficultyAvailabilityPVEDaily = LoadArray("DifficultyAvailabilityPVEDaily", values, DifficultyAvailabilityPVEDaily);
        DifficultyAvailabilityPVEMission = LoadArray("DifficultyAvailabilityPVEMission", values, DifficultyAvailabilityPVEMission);

        PVPAILevel = values.LoadInt("PVPAILevel", PVPAILevel);
        PVPCostToFindNewMatch = values.LoadInt("PVPCostToFindNewMatch", PVPCostToFindNewMatch);
        // "Currency:Amount"; a bare amount is soft currency. The parsed cost reports through a
        // row of this table.
        DummyData owner = new DummyData();
        owner.SetParent(this);
        // Unlike the other keys, an absent value falls back to the fixed text "1", not to the
        // current cost. A new ItemDataStrings replaces the old one on every load.
        PVP_ReplayCost = new ItemDataStrings(owner, values.LoadString("PVP_ReplayCost", "1"));
        PVPFameForVictory = values.LoadInt("PVPFameForVictory", PVPFameForVictory);
        PVPFameBonusWinStreak = values.LoadInt("PVPFameBonusWinStreak", PVPFameBonusWinStreak);
        PVPFameForLostPerPin = values.LoadInt("PVPFameForLostPerPin", PVPFameForLostPerPin);
        PVPFameDropReq = LoadArray("PVPFameDropReq", values, PVPFameDropReq);
        PVPFameDropBonuses = LoadArray("PVPFameDropBonuses", values, PVPFameDropBonuses);
        FactionFeudAILevel = values.LoadInt("FactionFeudAILevel", FactionFeudAILevel);
        FactionFeudBannerTimeout = values.LoadInt("FactionFeudBannerTimeout", FactionFeudBannerTimeout);
        FactionJoinRequestBlockMin = values.LoadInt("FactionJoinRequestBlockMin", FactionJoinRequestBlockMin);
        TrainerBuildShareBlockMin = values.LoadInt("TrainerBuildShareBlockMin", TrainerBuildShareBlockMin);
        DurationAsOnline = values.LoadInt("DurationAsOnline", DurationAsOnline);
        PubnubGlobalChannelInitialPull = values.LoadInt("PubnubGlobalChannelInitialPull", PubnubGlobalChannelInitialPull);
        PubnubGlobalChannelSubsequentPull = values.LoadInt("PubnubGlobalChannelSubsequentPull", PubnubGlobalChannelSubsequentPull);

        Upsell_HealthPack = values.LoadString("Upsell_HealthPack", Upsell_HealthPack);
        Upsell_SimTicket = values.LoadString("Upsell_SimTicket", Upsell_SimTicket);
        Upsell_PVPReplalyToken = values.LoadString("Upsell_PVPReplalyToken", Upsell_PVPReplalyToken);
        GrabBagID_TP_Upsell = LoadArray("GrabBagID_TP_Upsell", values, GrabBagID_TP_Upsell);
        GrabBagUpSell_Consumable = values.LoadString("GrabBagUpSell_Consumable", GrabBagUpSell_Consumable);
        NoTP_SellItem_ID = values.LoadString("NoTP_SellItem_ID", NoTP_SellItem_ID);
        OfferPriorityDropCountWhenSeen = values.LoadInt("OfferPriorityDropCountWhenSeen", OfferPriorityDropCountWhenSeen);
        LeanPlumOfferUA_UpdateInterval = values.LoadInt("LeanPlumOfferUA_UpdateInterval", LeanPlumOfferUA_UpdateInterval);
        SidebarLinksAdsPreferred = values.LoadBool("SidebarLinksAdsPreferred", SidebarLinksAdsPreferred);
        AllowFacebookConnect = values.LoadBool("AllowFacebookConnect", AllowFacebookConnect);

        InactiveTime_1 = values.LoadInt("InactiveTime_1", InactiveTime_1);
        InactiveTime_2 = values.LoadInt("InactiveTime_2", InactiveTime_2);
        InactiveTime_3 = values.LoadInt("InactiveTime_3", InactiveTime_3);
        InactiveTime_4 = values.LoadInt("InactiveTime_4", InactiveTime_4);
        Notification_IgnoreTime = values.LoadInt("Notification_IgnoreTime", Notification_IgnoreTime);
    }

    /// <summary>
    /// A JSON array value as T[]; the default when the key is absent.
    /// </summary>
    private static T[] LoadArray<T>(string key, Dictionary<string, object> values, T[] defaultValue)
    {
        // A present key always yields a new array; an absent key returns the very default array
        // passed in.
        List<T> list = values.LoadList<T>(key);
        return list == null ? defaultValue : list.ToArray();
    }

    /// <summary>
    /// A JSON array of [min, max] pairs.
    /// </summary>
    private static MinMaxVal[] LoadRanges(string key, Dictionary<string, object> values, MinMaxVal[] defaultValue)
    {
        List<object> pairs = values.LoadList<object>(key);
        if (pairs == null)
        {
            return defaultValue;
        }
        // There is one range per element of the file: [[100, 1000], [200]] gives (100, 1000) and
        // (200, 0), and an element that is not a list gives (0, 0).
        MinMaxVal[] ranges = new MinMaxVal[pairs.Count];
        for (int i = 0; i < pairs.Count; i++)
        {
            List<object> pair = pairs[i] as List<object>;
            // Numbers pass through Convert.ToInt32, so fractional values are rounded.
            int min = pair != null && pair.Count > 0 ? Convert.ToInt32(pair[0]) : 0;
            int max = pair != null && pair.Count > 1 ? Convert.ToInt32(pair[1]) : 0;
            ranges[i] = new MinMaxVal(min, max);
        }
        return ranges;
    }
}
