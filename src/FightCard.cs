/*
 * Models one fight card run. The constructor resolves the card's reward tiers, up to three slot
 * templates and its league from data rows, then sizes the roster to the slots' combined count.
 * Join binds the player's wrestlers, derives a rising talent target for each opponent from the
 * team's sorted talents, and builds every quest's opponents to those targets. Talent totals drive
 * the reward tier lookups, and Init reloads saved opponent health and winners into per-quest
 * dictionaries. Quit nulls the roster in place, and ApplyQuitState also drops health and clears
 * the saved join data.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Text;
using UnityEngine;
using MisaFen;

public class FightCard
{
    /// <summary>
    /// A missing slot row is skipped, so Slots holds zero to three templates in slot order.
    /// Wrestlers is sized to the summed SlotCount, so counts 2 and 3 give five empty entries.
    /// LockedTotalTalent is read back from save data, so a rebuilt card keeps its earlier lock.
    /// </summary>
    public FightCard(FightCardData data, string transactionId = null,  int usedFreePlayCount = 0)
    {
        this.Data = data;
        this.Rewards = DataManager<FightCardRewardsDataManager, FightCardRewardsData>.Instance.GetRewardsForID(data.RewardID);
        this.Slots = new List<FightCardSlotTemplateData>();

        FightCardSlotTemplateData slotData_1 = DataManager<FightCardSlotTemplateDataManager, FightCardSlotTemplateData>.Instance.GetData(data.SlotID_1);
        if (slotData_1 != null)
            this.Slots.Add(slotData_1);

        FightCardSlotTemplateData slotData_2 = DataManager<FightCardSlotTemplateDataManager, FightCardSlotTemplateData>.Instance.GetData(data.SlotID_2);
        if (slotData_2 != null)
            this.Slots.Add(slotData_2);

        FightCardSlotTemplateData slotData_3 = DataManager<FightCardSlotTemplateDataManager, FightCardSlotTemplateData>.Instance.GetData(data.SlotID_3);
        if (slotData_3 != null)
            this.Slots.Add(slotData_3);

        this.League = data.League;
        this.Joined = false;

        this.EndTimestamp = this.League.GetEndTimestamp();
        // Appending the end time gives a different id for each league period of the same card,
        // e.g. ID A ending at 1000 gives A:1000.
        UniqueId = Data.ID + ":" + EndTimestamp;

        int wrestlerCount = 0;
        foreach (var slotData in Slots)
        {
            wrestlerCount += slotData.SlotCount;
        }

        this.HealthStatus = new Dictionary<string, List<FightCardMatchHealth>>();

        this.Wrestlers = new WrestlerItem[wrestlerCount];
        this.VictoriousSuperStars = new Dictionary<string, List<WrestlerItem>>();

        this.LockedTotalTalent = PlayerInfoScript.Instance.SaveData.PVEProgressionData.GetFightCardLockedTotalTalent(this.difficulty, League);

        TransactionID = transactionId;
        UsedFreePlayCount = usedFreePlayCount;
    }

    /// <summary>
    /// Rebuilds from the same data, transaction ID and free-play count; roster, opponents and
    /// joined state are not carried over.
    /// </summary>
    public FightCard(FightCard fightCard) : this(fightCard.Data, fightCard.TransactionID, fightCard.UsedFreePlayCount)
    {

    }

    #region Properties

    /// <summary>
    /// Fixed at 0 and passed as the difficulty key to every save-data lookup here.
    /// </summary>
    public int difficulty
    {
        get
        {
            return 0;
        }
    }

    //Data
    public FightCardData Data
    {
        get;
        private set;
    }

    public List<FightCardRewardsData> Rewards
    {
        get;
        private set;
    }

    public List<FightCardSlotTemplateData> Slots
    {
        get;
        private set;
    }

    //Core
    public LeagueData League
    {
        get;
        private set;
    }

    public string TransactionID;
    public int UsedFreePlayCount;

    /// <summary>
    /// Quest ID to that quest's built opponents in loadout order; null until Join reaches opponent
    /// building.
    /// </summary>
    public Dictionary<string, List<WrestlerItem>> Opponents;
    public Dictionary<string, List<WrestlerItem>> VictoriousSuperStars;
    /// <summary>
    /// Entries may be null for empty or unmatched slots; Quit nulls them in place instead of
    /// replacing the array.
    /// </summary>
    public WrestlerItem[] Wrestlers
    {
        get;
        private set;
    }
    
    /// <summary>
    /// When nonzero, the tier lookups use this instead of summing the roster.
    /// </summary>
    public int LockedTotalTalent
    {
        get;
        private set;
    }


    public bool FreePlaysAvailable
    {
        // E.g. 1 used of 2 gives true, and 2 of 2 gives false.
        get { return (UsedFreePlayCount < Data.FreePlays); }
    }
    #endregion
    public bool Joined
    {
        get;
        private set;
    }
    
    public uint EndTimestamp { get; private set; }
    public string UniqueId { get; private set; }
    #region Basic Operations
    /// <summary>
    /// Matches assigned IDs to owned wrestlers by Form.ID and keeps the assigned order; empty or
    /// unmatched IDs stay null. If any matched wrestler lacks InFightCard, the card is quit and
    /// nothing is joined.
    /// </summary>
    public void Join(string[] assignedIDs)
    {
        if (assignedIDs == null || assignedIDs.Length == 0)
        {
            this.Quit();
            return;
        }

        WrestlerItem[] wrestlers = new WrestlerItem[assignedIDs.Length];
        PlayerResourceData resourceData = PlayerInfoScript.Instance.SaveData.ResourcesData;
        for (int i = 0; i < resourceData.Wrestlers.Count; i++)
        {
            for (int j = 0; j < assignedIDs.Length; j++)
            {
                var id = assignedIDs[j];
                if (string.IsNullOrEmpty(id))
                {
                    wrestlers[j] = null;
                    continue;
                }

                if (resourceData.Wrestlers[i].Form.ID == id)
                {
                    if (resourceData.Wrestlers[i].InFightCard == false)
                    {
                        Quit();
                        return;
                    }

                    wrestlers[j] = resourceData.Wrestlers[i];
                }
            }
        }

        Join(wrestlers);
    }
    /// <summary>
    /// Target talents start at the team's lowest talent and climb with one slope up to a break
    /// point and a second slope after it. The break point sits where the sorted team has its
    /// largest talent jump. Null or empty input, or only nulls, quits instead.
    /// </summary>
    public void Join(WrestlerItem[] assigned)
    {
        if (assigned == null || assigned.Length == 0)
        {
            this.Quit();
            return;
        }

        this.Joined = true;
        // The caller's array is kept by reference, so a later Quit also clears it.
        this.Wrestlers = assigned;

        List<WrestlerItem> wLs = new List<WrestlerItem>();
        int validWCount = 0;
        for (int i = 0; i < Wrestlers.Length; i++)
        {
            if (Wrestlers[i] != null)
            {
                wLs.Add(Wrestlers[i]);
                validWCount++;
            }
        }

        if (wLs.Count <= 0)
        {
            this.Quit();
            return;
        }

        wLs.Sort(CompareTalent);

        // lowestTalent starts at 300 and highestTalent at 0, and neither is reset, so repeated
        // joins only widen them; GetTalentOfMatch reads highestTalent.
        foreach (WrestlerItem w in Wrestlers)
        {
            if (w == null) continue;
            if (this.lowestTalent > w.Talent)
                this.lowestTalent = w.Talent;
            if (this.highestTalent < w.Talent)
                this.highestTalent = w.Talent;
        }
        // Example: sorted talents 100, 180, 200 with DefaultMaxPoint 6, MinTalentScore 50 and
        // DefaultSlope 5. The largest jump is 100 to 180, so the holder is 1 and quesSlot is 6*2/3
        // = 4.
        int maxPointHolder = GetMaxInflexionPointPlayer(wLs);
        int quesSlot = Mathf.RoundToInt(this.Data.DefaultMaxPoint * (maxPointHolder + 1) / wLs.Count);
        int maxTalentPlayer = Mathf.Max(wLs[maxPointHolder].Talent, Data.MinTalentScore);
        int lowestTalentPlayer = Mathf.Max(GetLowestTalent(wLs), Data.MinTalentScore);
        int denominator = 1;
        if (quesSlot > 1)
            denominator = quesSlot - 1;
        // Example continued: (180 - 100) / 3 = 26 in integer division, which is above the floor of
        // 5.
        int slopeToIP = (maxTalentPlayer - lowestTalentPlayer) / denominator;
        slopeToIP = Mathf.Max(slopeToIP,Data.DefaultSlope);
        int slopeFromIP;
        // A break point on the last point leaves no second segment, so the rising slope is reused.
        if (quesSlot == Data.DefaultMaxPoint)
        {
            slopeFromIP = slopeToIP;
        }
        else
        {
            int maxTalentPlayerEach = Mathf.Max(GetHighestTalent(wLs), Data.MinTalentScore);
            maxTalentPlayer = Mathf.Max(wLs[maxPointHolder].Talent, Data.MinTalentScore);
            int midEach = 1;
            if (quesSlot > 1)
                midEach = Data.DefaultMaxPoint - quesSlot;
            // Example continued: midEach is 6 - 4 = 2, so (200 - 180) / 2 = 10. midEach stays 1
            // when quesSlot is 0 or 1.
            slopeFromIP = (maxTalentPlayerEach - maxTalentPlayer) / midEach;
        }
        slopeFromIP = Mathf.Max(slopeFromIP, Data.DefaultSlope);
        int talSum = 0;
        foreach(QuestData q in League.Quests)
        {
            talSum += q.GetOpponentWrestlerCount();
        }
        int[] expectedTalent = new int[talSum];
        // The first target is the lowest talent, or the team total when there is a single
        // opponent. Each later target adds slopeToIP before index quesSlot and slopeFromIP from
        // there on, scaled by FCDifficultyMod. With six opponents and modifier 1, the example
        // gives 100, 126, 152, 178, 188, 198.
        for (int i = 0; i < talSum; i ++)
        {
            if (i == 0)
            {
                if (talSum == 1)
                {
                    expectedTalent[i] = Mathf.RoundToInt(this.GetTotalTalent(wLs) * Data.FCDifficultyMod);
                }
                else
                {
                    expectedTalent[i] = Mathf.RoundToInt(Mathf.Max(GetLowestTalent(wLs), Data.MinTalentScore) * Data.FCDifficultyMod);
                }
            }
            else if (i < quesSlot)
            {
                expectedTalent[i] = Mathf.RoundToInt(expectedTalent[i - 1] + slopeToIP * Data.FCDifficultyMod);
            }
            else
            {
                expectedTalent[i] = Mathf.RoundToInt(expectedTalent[i - 1] + slopeFromIP * Data.FCDifficultyMod);
            }
        }

        this.Opponents = new Dictionary<string, List<WrestlerItem>>();
        StringBuilder analyticsText = new StringBuilder();
        analyticsText.Append("SCS: FC Expected Talents");
        int trackIndex = 0;
        int trackQuest = 1;
        // trackIndex walks expectedTalent in quest-then-loadout order, so the n-th loadout overall
        // gets the n-th target. All quests' loadouts together must not outnumber talSum.
        foreach (QuestData data in this.League.Quests)
        {
            List<WrestlerItem> wrestlerList = new List<WrestlerItem>();
            foreach (QuestLoadoutData _loadout in data.SetLoadouts)
            {
                int talentScore = expectedTalent[trackIndex];
                analyticsText.Append("\nQuest ").Append(trackQuest).Append(":  ").Append(talentScore);
                WrestlerItem wrestlerItem = this.BuildOpponent(_loadout.WrestlerID, _loadout.SkinVisualID, _loadout.SkinBoostCount, talentScore, _loadout);
                wrestlerItem.UpdateTrainerInfo(_loadout.Trainers, false);

                wrestlerList.Add(wrestlerItem);
                trackIndex ++;
            }

            this.Opponents.Add(data.ID, wrestlerList);
            trackQuest ++;
        }
    }
    private int GetLowestTalent(List<WrestlerItem> wrestlerList)
    {
        int talent = int.MaxValue;
        foreach (WrestlerItem i in wrestlerList)
        {
            if (i != null && i.Talent < talent)
                talent = i.Talent;
        }
        return talent;
    }
    private int GetHighestTalent(List<WrestlerItem> wrestlerList)
    {
        int talent = 0;
        foreach (WrestlerItem i in wrestlerList)
        {
            if (i != null && i.Talent > talent)
                talent = i.Talent;
        }
        return talent;
    }
    /// <summary>
    /// Expects an ascending list. Returns the index just after the largest positive step, so 100,
    /// 180, 200 gives 1. Equal talents or a single wrestler give 0, and on a tie the earlier step
    /// wins.
    /// </summary>
    private int GetMaxInflexionPointPlayer(List<WrestlerItem> wrestlerList)
    {
        int diffMax = 0;
        int maxTalentPlayer = 0;
        for(int i = 0; i < wrestlerList.Count - 1; i ++)
        {
            if (wrestlerList[i] != null && wrestlerList[i+1] != null)
            {
                int diff = wrestlerList[i+1].Talent - wrestlerList[i].Talent;
                if (diff > diffMax)
                {
                    maxTalentPlayer = i+1;
                    diffMax = diff;
                }   
            }
        }
        return maxTalentPlayer;
    }
    private int GetTotalTalent(List<WrestlerItem> wrestlerList)
    {
        int talent = 0;
        foreach (WrestlerItem i in wrestlerList)
        {
            if (i != null)
                talent += i.Talent;
        }
        return talent;
    }
    /// <summary>
    /// Passing 0 makes the tier lookups fall back to summing the roster.
    /// </summary>
    public void JoinTotalTalent(int totalTalent)
    {
        this.LockedTotalTalent = totalTalent;
    }
    /// <summary>
    /// Acts only when not joined. An empty saved list makes Join quit, but the saved locked total
    /// is restored anyway.
    /// </summary>
    public void RefreshJoinState()
    {
        if (Joined)
            return;
        var progData = PlayerInfoScript.Instance.SaveData.PVEProgressionData;
        string[] wrestlerIDs = progData.GetFightCardWrestlerList(difficulty, League);
        Join(wrestlerIDs);
        JoinTotalTalent(progData.GetFightCardLockedTotalTalent(difficulty, League));
    }

    /// <summary>
    /// Replaces Wrestlers from save without touching Joined, opponents or talent bounds. An empty
    /// saved list leaves the roster unchanged.
    /// </summary>
    public void RefreshWrestlerList()
    {
        var wrestlerIDs = PlayerInfoScript.Instance.SaveData.PVEProgressionData.GetFightCardWrestlerList(difficulty, League);
        if (wrestlerIDs == null || wrestlerIDs.Length == 0)
            return;

        WrestlerItem[] playerWrestlers = new WrestlerItem[wrestlerIDs.Length];
        PlayerResourceData resourceData = PlayerInfoScript.Instance.SaveData.ResourcesData;
        for (int i = 0; i < resourceData.Wrestlers.Count; i++)
        {
            for (int j = 0; j < wrestlerIDs.Length; j++)
            {
                var id = wrestlerIDs[j];
                if (string.IsNullOrEmpty(id))
                {
                    playerWrestlers[j] = null;
                    continue;
                }

                if (resourceData.Wrestlers[i].Form.ID == id)
                {
                    if (resourceData.Wrestlers[i].InFightCard == false)
                    {
                        Quit();
                        return;
                    }

                    playerWrestlers[j] = resourceData.Wrestlers[i];
                }
            }
        }

        Wrestlers = playerWrestlers;
    }

    /// <summary>
    /// The array keeps its length with every entry null; opponents and save data are untouched.
    /// </summary>
    public void Quit()
    {
        DebugHealthStatus("ALPHA");
        this.Joined = false;
        if (this.Wrestlers != null)
        {
			for(int i=0; i<this.Wrestlers.Length;i++)
			{
				this.Wrestlers[i] = null;
			}
        }
    }

    /// <summary>
    /// Quits and discards in-memory opponent health, then clears this league's saved locked talent
    /// and wrestler list before refreshing PVE progress.
    /// </summary>
    public void ApplyQuitState(bool isQuit = false)
    {
        DebugHealthStatus("BRAVO");
        Quit();
        FlushOpponentHealth();

        WPAnalyticsManager.FightCardProgress analyticsState = isQuit ?
            WPAnalyticsManager.FightCardProgress.Quit : WPAnalyticsManager.FightCardProgress.Complete;

        PlayerInfoScript.Instance.SaveData.PVEProgressionData.ClearFightCardLockedTotalTalent(difficulty, League);
        PlayerInfoScript.Instance.SaveData.PVEProgressionData.SetFightCardWrestlerList(difficulty, League, null);
        PlayerInfoScript.Instance.SaveData.PVEProgressionData.RefreshPVEProgress();

        DebugHealthStatus("CHARLIE");
    }

    /// <summary>
    /// Counts non-null roster entries only, so calling it after Quit reports zero remaining.
    /// </summary>
    public void SendFightCardEndAnalytics(bool isQuit)
    {
        int remainingSSCount = UnityExtensions.FindAll(Wrestlers, (w) => w != null).Count;
        WPAnalyticsManager.FightCardProgress state = isQuit ? WPAnalyticsManager.FightCardProgress.Quit : WPAnalyticsManager.FightCardProgress.Complete;
        WPAnalyticsManager.Instance.TrackFightCard(state, TransactionID, Data.ID, GetCurrentTier(), remainingSSCount, LockedTotalTalent,
            price: Data.TicketCost);
    }
    #endregion Basic Operations

	public void DebugHealthStatus(string id)
    {
    }

    #region Talent

    /// <summary>
    /// Recursive. Match 1 and below is the average talent times LowestTalent. Each later match adds
    /// expectedRatio * (index / quest count) * midpoint(average, highestTalent) *
    /// ModifierAdjustment to the previous one. Example: roster 100, 180, 200, both modifiers 1 and
    /// five quests give average 160 and ratio 1.2, so match 2 is 160 + 1.2*0.4*180, about 246.
    /// </summary>
    public int GetTalentOfMatch(int index)
    {
        int result = 0;
        int wCount = 0;
        int totalTalent = 0;
        float lidt = Data.LowestTalent;
        float moda = Data.ModifierAdjustment;
        for (int i = 0; i < this.Wrestlers.Length; i++)
        {
            if (this.Wrestlers[i] == null) continue;
            wCount++;
            totalTalent += this.Wrestlers[i].Talent;
        }
        float avgTal = wCount <= 0 ? 0 : totalTalent / (float)wCount;
        float maxHotTal = this.highestTalent;
        float expectedRatio = 1 + (maxHotTal - avgTal) / (float)maxHotTal;
        if (index <= 1)
        {
            result = Convert.ToInt32(avgTal*lidt);
        }
        else
        {
            int prevMatch = GetTalentOfMatch(index - 1);
            float percentage = (index / (float)this.League.Quests.Count);

            result = Convert.ToInt32(expectedRatio * percentage * (0.5f * ((float)avgTal + maxHotTal)) * moda + prevMatch);
        }

        return result;
    }


    /// <summary>
    /// Ascending by talent; a null counts as talent 0.
    /// </summary>
    public int CompareTalent(WrestlerItem a1, WrestlerItem a2)
    {
        int t1 = 0;
        int t2 = 0;
        if (a1 != null)
            t1 = a1.Talent;
        if (a2 != null)
            t2 = a2.Talent;
        return t1.CompareTo(t2);
    }

    /// <summary>
    /// Returns 0 for an unknown quest or while Opponents is null. Otherwise it returns the talent
    /// sum, or by default that sum over the non-null count, rounded; talents 300 and 330 give 315.
    /// </summary>
    public int GetOpponentTalent(string questId, bool totalElseAverage = false)
    {
        int total = 0;
        if (this.Opponents != null && this.Opponents.ContainsKey(questId))
        {
            List<WrestlerItem> wrestlers = this.Opponents[questId];
            if (wrestlers != null)
            {
                total = wrestlers.Sum<WrestlerItem>((w) => w == null ? 0 : w.Talent);
                if (totalElseAverage == false)
                    total = Mathf.RoundToInt(total / (float)wrestlers.Count<WrestlerItem>((w) => w != null));
            }
        }

        return total;
    }

    /// <summary>
    /// Builds a base bot from this card's BotConstructID, applies the loadout's skin and abilities,
    /// then sets talent with the row's gear and move modifiers.
    /// </summary>
    public WrestlerItem BuildOpponent(string ID, string skinVisualID, int skinCount, int talent, QuestLoadoutData _loadout)
    {
        BotConstructionData bcd;
        WrestlerItem opponent = DataManager<BotConstructionDataManager, BotConstructionData>.Instance.BuildBaseSuperStar(this.Data.BotConstructID, ID, talent, out bcd);
        opponent.EquipOpponentSkin(skinVisualID);
        opponent.EquipOpponentAbilities(_loadout);
        opponent.SetBotWrestler(talent, bcd.GearPercentMod, bcd.MovePercentMod);
        return opponent;
    }

    /// <summary>
    /// Returns the first row, in Rewards order, whose inclusive MinTalent to MaxTalent range holds
    /// the total, or null if none does. The total is LockedTotalTalent, or the roster sum when that
    /// is 0.
    /// </summary>
    public FightCardRewardsData GetRewardTier()
    {
        FightCardRewardsData result = null;

        int totalTalent = this.LockedTotalTalent;

        if (totalTalent == 0)//Calculate our talent
        {
            for (int i = 0; i < this.Wrestlers.Length; i++)
            {
                if (this.Wrestlers[i] == null) continue;
                totalTalent += this.Wrestlers[i].Talent;
            }
        }


        foreach (FightCardRewardsData i in this.Rewards)
        {
            if (totalTalent >= i.MinTalent && totalTalent <= i.MaxTalent)
            {
                result = i;
                break;
            }
        }
        return result;
    }
    /// <summary>
    /// Returns the 1-based position of the matching row; ranges 0-299 and 300-599 with a total of
    /// 450 give 2. A total in no range also gives 1.
    /// </summary>
    public int GetCurrentTier()
    {
        int result = 1;
        int totalTalent = this.LockedTotalTalent;
        if (totalTalent == 0)
        {
            for (int i = 0; i < this.Wrestlers.Length; i++)
            {
                if (Wrestlers[i] == null) continue;
                totalTalent += this.Wrestlers[i].Talent;
            }
        }
        for (int i = 0; i < Rewards.Count; i++)
        {
            if (totalTalent >= this.Rewards[i].MinTalent && totalTalent <= this.Rewards[i].MaxTalent)
            {
                result = i + 1;
                break;
            }
        }
        return result;
    }

    /// <summary>
    /// Subtracts each template's SlotCount in order; with counts 2 and 3, index 3 falls in the
    /// second template. An index past the total returns -1.
    /// </summary>
    public int getSlotTierFromSlotIndex(int slotIndex)
    {
        foreach(FightCardSlotTemplateData slot in this.Slots)
        {
            if (slotIndex >= slot.SlotCount)
            {
                slotIndex -= slot.SlotCount;
            }
            else
            {
                return slot.Tier;
            }
        }
        return -1;
    }
    #endregion Talent

    #region Game Data

    /// <summary>
    /// Needs Join to have built this quest's opponents. Each opponent's HP is scaled by its saved
    /// remaining fraction, keyed by the loadout wrestler's Form.GroupID. The five-entry arrays need
    /// at most five opponents and at least as many loadouts. NextQuests holds only the following
    /// quest, or nothing for the last one.
    /// </summary>
    public GameStateData BuildGameStateData(QuestData quest)
    {
        GameStateData gameStateData = new GameStateData();
        WrestlerItem opponent = this.Opponents[quest.ID][0];
        gameStateData.OpponentWrestler = opponent;
        WrestlerItem tempWrestler = new WrestlerItem(quest.SetLoadouts[0].WrestlerID);
        float hp = GetOpponentHealthPercentageRemaining(quest.ID, tempWrestler.Form.GroupID);
        float health = hp * gameStateData.OpponentWrestler.HP;
        gameStateData.OpponentWrestler.SetCurrentHP(Convert.ToInt32(health));
        gameStateData.PlayerWrestlers = new WrestlerItem[5];
        gameStateData.OpponentWrestlers = new WrestlerItem[5];
        for (int i = 0; i < Opponents[quest.ID].Count; i ++)
        {
            gameStateData.OpponentWrestlers[i] = this.Opponents[quest.ID][i];
            tempWrestler = new WrestlerItem(quest.SetLoadouts[i].WrestlerID);
            hp = GetOpponentHealthPercentageRemaining(quest.ID, tempWrestler.Form.GroupID);
            health = hp * gameStateData.OpponentWrestlers[i].HP;
            gameStateData.OpponentWrestlers[i].SetCurrentHP(Convert.ToInt32(health));
        }

        gameStateData.IsPVP = false;
        gameStateData.IsFightCard = true;
        gameStateData.SetActiveQuest(quest, this.League);

        gameStateData.NextQuests = new List<QuestData>();
        bool wasPrevious = false;
        foreach (QuestData q in this.League.Quests)
        {
            if (wasPrevious)
            {
                gameStateData.NextQuests.Add(q);
                break;
            }

            if (quest.ID == q.ID)
                wasPrevious = true;
        }

        return gameStateData;
    }

    /// <summary>
    /// The last played quest decides: with no stars it points at itself, with stars at the next
    /// index. Quest 0 with stars, quest 1 played starless and quest 2 unplayed give 1. The result
    /// can equal Quests.Count.
    /// </summary>
    public int GetNextUnlockedQuestIndex()
    {
        var pveData = PlayerInfoScript.Instance.SaveData.PVEProgressionData;

        int index = 0;
        for (int i = 0; i < this.League.Quests.Count; ++i)
        {
            int stars;
            bool hasPlayedQuest = pveData.GetQuestStarCount(difficulty, this.League.Quests[i], out stars);

            if (hasPlayedQuest)
            {
                if (stars <= 0)
                {
                    index = i;
                }
                else
                {
                    index = i + 1;
                }
            }
        }

        return index;
    }
    #endregion Game Data
    /// <summary>
    /// When joined with a roster, an all-null roster also counts as all injured, since 0 equals 0.
    /// </summary>
    public bool CheckAllWrestlersInjured()
    {
        if (Joined == false)
            return false;

        if (Wrestlers == null)
            return false;

        int wrestlerCount = 0;
        int injuredCount = 0;
        for (int i = 0; i < Wrestlers.Length; i++)
        {
            if (Wrestlers[i] != null)
            {
                wrestlerCount++;
                if (Wrestlers[i].IsInjured())
                    injuredCount++;
            }
        }

        return (injuredCount == wrestlerCount);
    }
    /// <summary>
    /// Quest ID to saved opponent health; replaced by FlushOpponentHealth.
    /// </summary>
    protected Dictionary<string, List<FightCardMatchHealth>> HealthStatus;
    protected int lowestTalent = 300;
    protected int highestTalent;
    #region Match Health
    protected class FightCardMatchHealth
    {
        public FightCardMatchHealth(string questID, string opponentID, float percentRemaining)
        {
            this.QuestID = questID;
            this.WrestlerID = opponentID;
            this.PercentRemaining = percentRemaining;
        }

        public string QuestID;
        public string WrestlerID;
        public float PercentRemaining;
    }

    /// <summary>
    /// An entry with the same WrestlerID is replaced, otherwise one is appended, so each wrestler
    /// has at most one entry per quest.
    /// </summary>
    public void SetOpponentHealth(string questID, string opponentID, float percentRemaining)
    {
        FightCardMatchHealth health = new FightCardMatchHealth(questID, opponentID, percentRemaining);
        if (this.HealthStatus.ContainsKey(questID))
        {
            List<FightCardMatchHealth> healthList = this.HealthStatus[questID];
            int replacementIndex = -1;
            for (int i = 0; i < healthList.Count; i++)
            {
                if (healthList[i].WrestlerID == health.WrestlerID)
                {
                    replacementIndex = i;
                    break;
                }
            }
            if (replacementIndex == -1)
            {
                this.HealthStatus[questID].Add(health);
            }
            else
            {
                this.HealthStatus[questID][replacementIndex] = health;
            }
        }
        else
        {
            List<FightCardMatchHealth> healthList = new List<FightCardMatchHealth>();
            healthList.Add(health);
            this.HealthStatus.Add(questID, healthList);
        }
    }

    /// <summary>
    /// The argument is compared with the GroupID of a WrestlerItem built from each stored ID, so
    /// callers pass a group ID. Returns 1, full health, when nothing matches.
    /// </summary>
    public float GetOpponentHealthPercentageRemaining(string questID, string opponentID)
    {
        float healthRemaing = 1.0f;
        if (this.HealthStatus.ContainsKey(questID))
        {
            List<FightCardMatchHealth> healthList = this.HealthStatus[questID];
            foreach (FightCardMatchHealth health in healthList)
            {
                WrestlerItem tempWrestler = new WrestlerItem(health.WrestlerID);
                if (tempWrestler.Form.GroupID == opponentID)
                {
                    healthRemaing = health.PercentRemaining;
                    break;
                }
            }
        }
        return healthRemaing;
    }
    #endregion Match Health

    /// <summary>
    /// Must run after construction, which creates the dictionaries. Saved health merges into
    /// existing entries through SetOpponentHealth.
    /// </summary>
    public void Init()
    {
        LoadOpponentHealth();
        LoadVictoriousSuperStars();
        RestoreQuestsIfMissing();
        LoadTransactionID();
    }

    public void LoadTransactionID()
    {
    }

    /// <summary>
    /// The i-th opponent_damage value is stored as the i-th loadout's remaining fraction, so the
    /// list must not exceed SetLoadouts. Quests without a saved dict are skipped.
    /// </summary>
    public void LoadOpponentHealth()
    {
        StringBuilder debugText = new StringBuilder();
        debugText.Append("SCS: FightCard ").Append(Data.ID).Append(" Load Health ");
        foreach (QuestData quest in League.Quests)
        {
            Dictionary<string, object> dict = PlayerInfoScript.Instance.SaveData.PVEProgressionData.GetQuestDictInStatusList(difficulty, quest, false);
            debugText.Append("\nQuest ").Append(quest.ID).Append(" Dict");
            if (dict != null)
            {
                if (dict.ContainsKey("opponent_damage"))
                {
                    List<float> damageList = TFUtils.LoadList<float>(dict, "opponent_damage");
                    for (int i = 0; i < damageList.Count; i++)
                    {
                        SetOpponentHealth(quest.ID, quest.SetLoadouts[i].WrestlerID, damageList[i]);
                    }
                }
            }
            else
                debugText.Append(" NULL!");
            debugText.Append("\n------------------");
        }
    }

    public void FlushOpponentHealth()
    {
        HealthStatus = new Dictionary<string, List<FightCardMatchHealth>>();
    }
    /// <summary>
    /// A quest that already has winners keeps its earlier list, as RecordPlayerVictory ignores
    /// repeats.
    /// </summary>
    public void LoadVictoriousSuperStars()
    {
        StringBuilder debugText = new StringBuilder();
        debugText.Append("SCS: FightCard ").Append(Data.ID).Append(" Load Victorious Super Stars ");
        foreach (QuestData quest in League.Quests)
        {
            Dictionary<string, object> dict = PlayerInfoScript.Instance.SaveData.PVEProgressionData.GetQuestDictInStatusList(difficulty, quest, false);
            debugText.Append("\nQuest ").Append(quest.ID).Append(" Dict");
            if (dict != null)
            {
                if (dict.ContainsKey("winner_ids"))
                {
                    List<string> winner_ids = TFUtils.LoadList<string>(dict, "winner_ids");
                    List<WrestlerItem> winners = new List<WrestlerItem>();
                    for (int i = 0; i < winner_ids.Count; i++)
                    {
                        WrestlerItem wrestlerItem = new WrestlerItem(winner_ids[i]);
                        winners.Add(wrestlerItem);
                    }
                    RecordPlayerVictory(quest.ID, winners);
                }
            }
            else
                debugText.Append(" NULL!");
            debugText.Append("\n------------------");
        }
    }

    public void RestoreQuestsIfMissing()
    {
    }

    /// <summary>
    /// Start and end both at DateTime.MinValue mean no limit. Otherwise server time must fall
    /// inclusively between them; start 10 minutes ago and end in 5 give -10 and 5, so true.
    /// </summary>
    public bool CheckAvailability()
    {
        DateTime currentTime = TFUtils.ServerTimeUtc;
        float startMinutes;
        startMinutes = (float)(this.Data.StartTime - currentTime).TotalMinutes;
        float endMinutes = (float)(this.Data.EndTime - currentTime).TotalMinutes;
        //no time setting means non-time limiting
        if (this.Data.StartTime == this.Data.EndTime && this.Data.StartTime == DateTime.MinValue)
            return true;
        if (startMinutes <= 0 && endMinutes >= 0)
            return true;
        return false;
    }

    /// <summary>
    /// The past-end check comes before subtracting, because the unsigned difference would otherwise
    /// wrap.
    /// </summary>
    public uint GetTimeRemaining()
    {
        if (League == null) {
            return 0;
        }
        uint timestamp = UnityExtensions.UnixTimestamp(TFUtils.ServerTimeUtc);
        if (EndTimestamp <= timestamp) {
            return 0;
        }
        return (EndTimestamp - timestamp);
    }

    /// <summary>
    /// Only the first record per quest is kept, and the caller's list is copied into a new one.
    /// </summary>
    public void RecordPlayerVictory(string questID, List<WrestlerItem> wrestlers)
    {
        if (!VictoriousSuperStars.ContainsKey(questID)) {
            List<WrestlerItem> winners = new List<WrestlerItem>();
            foreach (WrestlerItem w in wrestlers) {
                winners.Add(w);
            }
            VictoriousSuperStars.Add(questID, winners);
        }
    }

    public bool IsNew()
    {
        return League.IsNew();
    }
}
