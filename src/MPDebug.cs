using UnityEngine;
using System.Collections.Generic;
using System.Text;
using MisaFen;
using System.Linq;
using System;

/// <summary>
/// Generators of fake multiplayer data: random wrestlers, rewards, leaderboards, notifications, and
/// the JSON-like bot string.
/// </summary>
public class MPDebug : DetachedSingleton<MPDebug>
{
    List<WrestlerData> mAvailableWrestlers = new List<WrestlerData>();

    WrestlerItem GetRandomWrestler()
    {
        int index = UnityEngine.Random.Range(0, DataManager<WrestlerDataManager, WrestlerData>.Instance.GetDatabase().Count);
        WrestlerData data = DataManager<WrestlerDataManager, WrestlerData>.Instance.GetData(index);

        WrestlerItem wrestler = new WrestlerItem(data, 0);
        BadgeItem[] randomBadges = GetRandomBadges();

        // Fills BadgeSet from index 0, which assumes it has room for up to four badges, the most
        // GetRandomBadges returns.
        for (int i = 0; i < randomBadges.Length; i++)
        {
            wrestler.BadgeSet[i] = randomBadges[i];
        }

        AbilityItem[] randomLoadout = GetRandomLoadout(wrestler);

        for (int a = 0; a < randomLoadout.Length; a++)
        {
            wrestler.AbilitySet[a] = randomLoadout[a];
        }

        return wrestler;
    }


    private BadgeItem[] GetRandomBadges()
    {
        // Random.Range with ints excludes the upper bound, so this gives one to four badges. The
        // level likewise falls between 0 and MaxLevel - 1.
        int badgeCount = UnityEngine.Random.Range(1, 5);
        var badgeItems = new BadgeItem[badgeCount];

        for (int i = 0; i < badgeCount; i++)
        {
            int index = UnityEngine.Random.Range(0, DataManager<BadgeDataManager, BadgeData>.Instance.GetDatabase().Count);
            BadgeData data = DataManager<BadgeDataManager, BadgeData>.Instance.GetData(index);

            badgeItems[i] = new BadgeItem(data);

            badgeItems[i].BadgeLevel = UnityEngine.Random.Range(0, data.MaxLevel);
        }
        return badgeItems;
    }

    private AbilityItem[] GetRandomLoadout(WrestlerItem wrestler)
    {
        int length = wrestler.AbilitySet.Length;
        var abilityItems = new AbilityItem[length];

        var innateCards = new List<AbilityItem>();

        //get unlocked innate cards
        foreach (AbilityItem innateCard in wrestler.InnateCards)
        {
            if (innateCard == null)
            { continue;}

            if (wrestler.IsInnateCardUnlocked(innateCard))
            {
                innateCards.Add(innateCard);
            }       
        }

        // alreadySelected is never added to, so the loop below exits on its first check and
        // repeats are possible. With no unlocked innate cards, every slot is left null.
        List<int> alreadySelected = new List<int>();

        for (int i = 0; i < length && innateCards.Count > 0; i++)
        {
            int index = UnityEngine.Random.Range(0, innateCards.Count);

            while (alreadySelected.Contains(index))
            {
                index = UnityEngine.Random.Range(0, innateCards.Count);
            }

            abilityItems[i] = innateCards[index];
        }

        return abilityItems;
    }    

    public WPBattleReward GetDummyPVPBattleReward(bool win)
    {
        int star = RewardManager.GetStarCount(win);
        WPBattleReward reward = new WPBattleReward();

        int fameP = 0;
        int loseRand = UnityEngine.Random.Range(0, 2);
        int winRand = UnityEngine.Random.Range(0, 5);
        if (win)
        {
            fameP = MiscParams.PVPFameForVictory + (winRand * MiscParams.PVPFameBonusWinStreak);
        }
        else
        {
            fameP = MiscParams.PVPFameForLostPerPin * loseRand;
        }
        reward.famepointdelta = fameP;

        int rankChange = Singleton<PlayerInfoScript>.Instance.StateData.PVPOpponent.rankpointWinDelta;
        int loseChange = Singleton<PlayerInfoScript>.Instance.StateData.PVPOpponent.rankpointLoseDelta;
        // With star = 3, diff is 0 and the delta equals the opponent's base delta. Each missing
        // star adds a loss multiple or subtracts a win multiple, for example rankChange 10 and
        // star 1 gives 10 - 20 = -10.
        int diff = 3 - star;
        int delta = 0;
        if (!win)
        {           
            delta = loseChange + (loseChange * diff);
        }
        else
        {
            delta = rankChange - (rankChange * diff);
        }
     
        reward.rankpointdelta = delta;
        // The opponent gets the same delta value, not its negation.
        reward.rankpointdeltaopponent = reward.rankpointdelta;
        return reward;
    }

    /// <summary>
    /// Builds the bot list text by hand, one object per wrestler. Commas are written before every
    /// key except the last, "level", so the field order matters.
    /// </summary>
    public string SerializeBots(List<WrestlerItem> dummyWrestlers)
    {
        StringBuilder wrestlerStr = new StringBuilder();
        wrestlerStr.Append("[");

        for(int i = 0; i < dummyWrestlers.Count; i++)
        {
            WrestlerItem wrestler = dummyWrestlers[i];
            if (i > 0)
                wrestlerStr.Append(",");
            wrestlerStr.Append("{");
            wrestlerStr.Append("\"cards\":" + SerializeCardItemListForPVP(wrestler.AbilitySet) + ",");
            
            // Trainer and skin fields are written only while a UIManager exists, and skin fields
            // only when DevSkin_Active is set.
            if (Singleton<UIManager>.HasInstance)
            {
                if (wrestler.Trainers != null && wrestler.Trainers.Length > 0)
                {
                    wrestlerStr.Append("\"trainers\":" + SerializeTrainerListForPVP(wrestler.Trainers) + ",");
                }

                if (Singleton<UIManager>.Instance.DevSkin_Active)
                {
                    if (wrestler.EquipedSkinVisual != null)
                    {
                        wrestlerStr.Append("\"SkinVisualID\":\"" + wrestler.EquipedSkinVisual.ID + "\",");
                    }

                    if(wrestler.acquiredSkinIDs.Length > 0)
                    {
                        wrestlerStr.Append("\"SkinBoostCount\":" + wrestler.acquiredSkinIDs.Length + ",");
                    }
                }
            }

            wrestlerStr.Append("\"StartStar\":" + wrestler.StartedRarity.ToString() + ",");
            wrestlerStr.Append("\"ID\":\"" + wrestler.Form.ID + "\",");
            wrestlerStr.Append("\"badges\":" + SerializeBadgeItemListForPVP(wrestler.BadgeSet) + ",");
            wrestlerStr.Append("\"GearLvl\":" + wrestler.GearLevel.ToString() + ",");
            wrestlerStr.Append("\"GearSlots\":" + SerializeGearInfo(wrestler) + ",");
            wrestlerStr.Append("\"level\":" + wrestler.Level);
            wrestlerStr.Append("}");
        }
        wrestlerStr.Append("]");
        
        return wrestlerStr.ToString();
    }

    string SerializeCardItemListForPVP(AbilityItem[] cards)
    {
        StringBuilder data = new StringBuilder();
        data.Append("[");
        for (int i = 0; i < cards.Length; i++)
        {
            // A null card is skipped and writes no comma, so no empty element appears.
            if (cards[i] != null)
            {
                if (data.Length > 1)
                {
                    data.Append(",");
                }

                data.Append(SerializeACardForPVP(cards[i]));
            }
        }
        data.Append("]");
        return data.ToString();
    }

    string SerializeGearInfo(WrestlerItem wrestler)
    {
        StringBuilder data = new StringBuilder();
        data.Append("[");
        for (int i = 0; i < wrestler.GearSlotState.Length; i++)
        {
            if (i > 0)
            {
                data.Append(",");
            }
            if(wrestler.GearSlotState[i])
            {
                data.Append("1");
            }
            else
            {
                data.Append("0");
            }
            
        }
        data.Append("]");
        return data.ToString();
    }

    /// <summary>
    /// Null trainers are skipped entirely. outputCount, not i, decides when to add a comma, so no
    /// empty elements appear.
    /// </summary>
    string SerializeTrainerListForPVP(Trainer[] trainers)
    {
        StringBuilder data = new StringBuilder();
        int outputCount = 0;
        data.Append("[");
        for (int i = 0; i < trainers.Length; i++)
        {
            if (trainers[i] != null)
            {
                if (outputCount > 0)
                {
                    data.Append(",");
                }

                data.Append(SerializeATrainerForPVP(trainers[i]));
                outputCount++;
            }
        }
        data.Append("]");
        return data.ToString();
    }
    
    string SerializeBadgeItemListForPVP(BadgeItem[] badges)
    {
        StringBuilder data = new StringBuilder();
        int outputCount = 0;
        data.Append("[");
        for (int i = 0; i < badges.Length; i++)
        {
            if(badges[i] == null)
            { continue; }

            if (outputCount > 0)
            {
                data.Append(",");
            }

            if (badges[i] != null)
            {
                data.Append(SerializeABadgeForPVP(badges[i]));
                outputCount++;
            }
        }
        data.Append("]");
        return data.ToString();
    }

    /// <summary>
    /// Each card is written as two flat values, an ID string and a level, so the enclosing list
    /// alternates ID and level.
    /// </summary>
    string SerializeACardForPVP(AbilityItem card)
    {
        StringBuilder data = new StringBuilder();
        string cardID = (card != null) ? card.Form.ID : "null";
        data.Append("\"" + cardID + "\",");
        int level = (card != null) ? card.AbilityLevel : 0;
        data.Append(level);
        return data.ToString();
    }

    string SerializeATrainerForPVP(Trainer _trainer)
    {
        StringBuilder data = new StringBuilder();
        string trainerID = (_trainer != null) ? _trainer.wrestlerID : "null";
        data.Append("\"" + trainerID + "\",");
        int level = (_trainer != null) ? _trainer.talent : 0;
        data.Append(level);
        return data.ToString();
    }

    string SerializeABadgeForPVP(BadgeItem badge)
    {
        StringBuilder data = new StringBuilder();
        string badgeID = (badge != null) ? badge.Form.ID : "null";
        data.Append("\"" + badgeID + "\",");
        int level = (badge != null) ? badge.BadgeLevel : 0;
        data.Append(level);
        return data.ToString();
    }

    public List<WrestlerItem> GetDummyBots(int leagueIdx)
    {
        return null;
    }
    
    int GetTotalCardTalent(WrestlerItem wrestler)
    {
        int talentScore = 0;
        foreach(AbilityItem card in wrestler.AbilitySet)
        {
            if (card != null)
            {
                talentScore += card.TalentScoreAbility;
            }            
        }

        return talentScore;
    }

    int GetTotalBadgeTalent(WrestlerItem wrestler)
    {
        int talentScore = 0;
        foreach (BadgeItem badge in wrestler.BadgeSet)
        {
            if (badge != null)
            {
                talentScore += badge.TalentScoreBadge;
            }
        }

        return talentScore;
    }

    bool AllCardMaxed(WrestlerItem wrestler)
    {
        foreach (AbilityItem card in wrestler.AbilitySet)
        {
            if (card != null && !card.IsAtMaxLevel(wrestler))
            {
                return false;
            }
        }
        return true;
    }

    bool AllBadgeMaxed(WrestlerItem wrestler)
    {
        foreach (BadgeItem badge in wrestler.BadgeSet)
        {
            if (badge == null)
            {
                // An empty slot counts as maxed, so a wrestler with no badges returns true.
                continue; //no badge return true, since its empty
            }
            if (!badge.IsAtMaxLevel())
            {
                return false;
            }
        }
        return true;
    }

    int GetHighestRarity()
    {
        //nah hardcode the max, to be safe.
        return 6; //based on the rarity data xml from the game
    }

    int GetLowerRarity(PVPLeaderboardData currentLeague)
    {
        //now what? We compare the rarities by first finding which is largest between data tier and current tier.
        int max = DataManager<PVPLeaderboardDataManager, PVPLeaderboardData>.Instance.GetLastLeague().BotMaxTalent;//get the talent max from the last data league. the largest in the system.
        int wrestlerMax = GetHighestRarity();

        int currLeagTalent = currentLeague.BotMaxTalent;

        // Scales the current league's bot talent cap against the largest cap. For example, a cap
        // of 50 out of 100 with a top rarity of 6 gives ceil(3.0) = 3.
        float ratio = currLeagTalent / (float)max;

        return UnityEngine.Mathf.CeilToInt(wrestlerMax * ratio);
    }
    
    WrestlerItem FindWrestlerInRange(int talent, PVPLeaderboardData currentLeague)
    {
        List<WrestlerItem> rangedWrestlers = new List<WrestlerItem>();

        int rarityLow = GetLowerRarity(currentLeague);
        // Searches the computed rarity and the one above it, capped at the highest rarity.
        int rarityHigh = UnityEngine.Mathf.Clamp(rarityLow + 1, 1, GetHighestRarity());
        WrestlerItem wB = null;
        //now because we sometime just can't have the perfect wrestler in this rarity with this exact amount of talent, 
        //we have to search within one more rarity, and pick the most appropriate one. So which to start? This depends on bracket system 
        //Because at 1 star, no badge, no cards wrestler there can be only two wrestlers trait1+trait2 wrestler amount of talent.
        //                Example mus-diva and mus-thug == has talent 5.
        //                Now lets go to 2 uncommon, no badge, no cards wrestlers, there are 6 different amount of talent.
        //so this means, as we go up, the more start we go at, the wider the range of wrestlers with the same amount of talent.
        for (int i = rarityLow; i <= rarityHigh; i++)
        {
            WrestlerItem wA = GetRandomWrestlerFromRarity(i);
            //we need to know if this wrestler has custom max level,
            //because some wrestlers could have higher max level
            //the problem is this talent winrate system is balanced around the max level at 42.
            //so if we don't do this, and crank up the max level of a certain wrestler, the wrestler will get stronger than his bracket has to.
            int maxLevel = 120;
            // Wrestlers without a bot config entry keep the default max level of 120.
            if (DataManager<PVPBotConfigDataManager, PVPBotConfigData>.Instance.GetData(wA.Form.ID, true) != null)
            {
                maxLevel = DataManager<PVPBotConfigDataManager, PVPBotConfigData>.Instance.GetData(wA.Form.ID, true).MaxLevel;
            }
            WrestlerItem wOriginal = new WrestlerItem(wA.Form, 0);
            wB = new WrestlerItem(wA.Form, 0);
            wOriginal.IsBot = wB.IsBot = true;
            /*now see how much talent at max level, that this wrestler has*/
            wB.SetMaxTalentOnWrestler(maxLevel);

            // Both bounds are exclusive: talent must lie strictly between the wrestler's level-0
            // and max-level talent.
            if (talent > wOriginal.Talent && talent < wB.Talent)
            {
                rangedWrestlers.Add(wA);
            }
        }

        // The index is drawn before the fallback is added. With an empty list, Range(0, 0) returns
        // 0, which then points at the fallback.
        int randBotIndex = UnityEngine.Random.Range(0, rangedWrestlers.Count);

        //and we also need to account for very high end wrestlers, due to sealed off of wrestlers in same rarity.
        if(rangedWrestlers.Count == 0)
        {
            // wB is the last wrestler tried, at its maximum talent, and comes from the highest
            // rarity searched.
            rangedWrestlers.Add(wB); //if we end up empty, we will add the highest.
        }
        return rangedWrestlers[randBotIndex];
    }

    WrestlerItem GetRandomWrestlerFromRarity(int rarity)
    {
        // Draws from mAvailableWrestlers. If no entry has this rarity, indexing the empty match
        // list throws.
        List<WrestlerData> wrestlerMatches = mAvailableWrestlers.FindAll(m => m.Rarity == rarity);
        int randomIndex = UnityEngine.Random.Range(0, wrestlerMatches.Count);
        WrestlerData data = wrestlerMatches[randomIndex];
        return new WrestlerItem(data, 0);
    }

    
    List<WrestlerData> GetForceWrestlers(List<string> forceSS = null)
    {
        List<WrestlerData> allWrestlers = DataManager<WrestlerDataManager, WrestlerData>.Instance.GetDatabase();

        List<WrestlerData> ss2Return = new List<WrestlerData>();
        
        foreach(string ss in forceSS)
        {
            // Tutorial copies of a wrestler are left out. A null forceSS throws when the foreach
            // begins.
            List<WrestlerData> match = allWrestlers.FindAll(m => m.SSGroup.ID == ss && !m.ID.Contains("Tutorial"));            
            ss2Return.AddRange(match);
        }

        return ss2Return;
    }

    /// <summary>
    /// Collects wrestlers that posters can recruit and that have an active portrait, are not Kaiju,
    /// and are valid for PVP at their rarity. A wrestler on several posters is added more than
    /// once.
    /// </summary>
    List<WrestlerData> GetAvailableWrestlerDataFromGachaPool()
    {
        //push out all the wrestler data.
        List<WrestlerData> allWrestlers = DataManager<WrestlerDataManager, WrestlerData>.Instance.GetDatabase();
        List<PosterData> allPosters = DataManager<PosterDataManager, PosterData>.Instance.GetDatabase();
        //create a list of all open ss.
        //now another filter, which wrestlers are bot allowed in the pvp pool?
        List<WrestlerData> wrestlerDataToReturn = new List<WrestlerData>();
        /*
         * -Was checking wrestlers who had not been added to the portrait yet, or who had been removed from the portrait, for some reasons. 
         *          Some various characters have been filtered out for non variety reasons(like a wrestler vs another wrestler under wright arrangement- even though they are visitors)
         *          Generic Male and Female wrestlers don't count.
         *          Even loose kaiju wrestlers count.
         * -Use the new config data, which can be modified by designer from google sheet.
         */

        foreach(var poster in allPosters)
        {
            WrestlerData wrestData = poster.WrestlerToRecruit;

            if (wrestData == null)
            { continue; }//no ye, no point.

            if(wrestData.SSGroup == null)
            { continue; }

            if (wrestData.SSGroup.InventoryPortraitState != SSGroupData.PortraitState.Grey)
            { continue; } // this one only gets active ones. no more unfinished, inactive, want-listed characters.

            if (wrestData.SSGroup.CharacterType == CharacterType.Kaiju)
            { continue; } //uh oh, this thing is too cool, to get in.

            //here, check if it is a valid entry with a rarity
            bool canUseThis = DataManager<PVPBotConfigDataManager, PVPBotConfigData>.Instance.IsValidForPVP(wrestData.SSGroup.ID, wrestData.Rarity);
            if (!canUseThis)
            { continue; }

            if (poster != null && wrestData != null)
                wrestlerDataToReturn.Add(wrestData);
        }

        return wrestlerDataToReturn;
    }


    public WPLeaderboard CreateDummyLeaderboard(string leagueId)
    {
        List<WPLeaderboardEntry> leaderboardEntries = new List<WPLeaderboardEntry>();

        /*again get the info from leagueId and fill in appropriate fake date for ourself*/
        for (int i = 0; i < 99; i++)
        {
            leaderboardEntries.Add(GenerateLeaderboardEntry(leagueId));
        }

        /*add my data*/
        WPLeaderboardEntry me = GenerateLeaderboardEntry(leagueId);
        me.playername = Singleton<PlayerInfoScript>.Instance.SaveData.PlayerData.MultiplayerPlayerName;
        leaderboardEntries.Add(me);

        /*sort lederboard again*/
        leaderboardEntries.Sort((a, b) => b.rankpoint.CompareTo(a.rankpoint));

        for (int i = 0; i < leaderboardEntries.Count; i++)
        {
            leaderboardEntries[i].rank = (i + 1);
        }

        WPLeaderboard lb = new WPLeaderboard();
        lb.leaderboard = leaderboardEntries;
        lb.myrank = me.rank;

        return lb;
    }

    string GetRandomName()
    {
        // A random file name with its dot removed serves as a throwaway player name.
        string path = System.IO.Path.GetRandomFileName();
        path = path.Replace(".", ""); // Remove period.

        return path;
    }

    public WPLeaderboardEntry GenerateLeaderboardEntry(string leagueId)
    {
        WPLeaderboardEntry entry = new WPLeaderboardEntry();
        entry.playername = GetRandomName();

        PVPLeaderboardData dataForLeague = DataManager<PVPLeaderboardDataManager, PVPLeaderboardData>.Instance.GetData(leagueId, true);
        int demotionTH = dataForLeague.DemotionThreshold;
        int promotionTH = dataForLeague.PromotionThreshold;

        // Score falls from the demotion threshold up to one less than the promotion threshold.
        entry.rankpoint = UnityEngine.Random.Range(demotionTH, promotionTH);

        return entry;
    }

    public List<WPNotification> GenerateDummyNotification()
    {
        List<int> notificationIndexToGenerate = new List<int>();
        notificationIndexToGenerate.Add(UnityEngine.Random.Range(0, 2));
        notificationIndexToGenerate.Add(UnityEngine.Random.Range(0, 2));
        notificationIndexToGenerate.Add(UnityEngine.Random.Range(0, 2));
        // Each of three slots is 0 or 1, and 0 means that notification type is generated. Forcing
        // one slot to 0 guarantees at least one notification.
        if (!notificationIndexToGenerate.Contains(0))
        {
            notificationIndexToGenerate[UnityEngine.Random.Range(0, notificationIndexToGenerate.Count)] = 0;
        }

        List<WPNotification> notificationsToDefine = new List<WPNotification>();

        if (notificationIndexToGenerate[0] == 0)
        {
            WPNotificationLeagueChange leagueChange = new WPNotificationLeagueChange();
            List<PVPLeaderboardData> leaderboardDataList = DataManager<PVPLeaderboardDataManager, PVPLeaderboardData>.Instance.GetDatabase();
            int leagueIndex = UnityEngine.Random.Range(0, leaderboardDataList.Count);
            leagueChange.leagueId = leaderboardDataList[leagueIndex].ID;
            leagueChange.notifyType = WPNotification.NotifyType.LeagueChange;
            PVPTournamentEntry active = ICMultiplayer.lastActiveTournamentEntry;
            if (active != null)
            {
                leagueChange.tournamentId = active.TournamentID;
            }
            notificationsToDefine.Add(leagueChange);
        }

        if (notificationIndexToGenerate[1] == 0)
        {
            WPNotificationMilestoneReward milestoneReward = new WPNotificationMilestoneReward();
            PVPMilestoneRewardData milestoneTable = DataManager<PVPMilestoneRewardDataManager, PVPMilestoneRewardData>.Instance.GetData("MilestoneModelA", true);
            int milestoneIndex = UnityEngine.Random.Range(0, milestoneTable.MilestoneEntries.Count);
            milestoneReward.fameRequired = milestoneTable.MilestoneEntries[milestoneIndex].FamePointRequired;
            milestoneReward.rewards = new List<string>();
            foreach (RewardEntry reward in milestoneTable.MilestoneEntries[milestoneIndex].RewardEntries)
            {
                // Only currency rewards are listed, each as "ID:amount".
                if (reward.ItemRewarded.Currency != null)
                {
                    milestoneReward.rewards.Add(reward.ItemRewarded.Currency.ID + ":" + reward.Amount);
                }
            }
            milestoneReward.notifyType = WPNotification.NotifyType.MilestoneReward;
            PVPTournamentEntry active = ICMultiplayer.lastActiveTournamentEntry;
            if (active != null)
            {
                milestoneReward.tournamentId = active.TournamentID;
            }
            // The milestone reward is also passed through Parse with the same keys, unlike the
            // other two notification types.
            Dictionary<string, object> mrDic = new Dictionary<string, object>();
            mrDic.Add("notify_id", milestoneReward.notifyType);
            mrDic.Add("id", milestoneReward.id);
            mrDic.Add("ts", milestoneReward.ts);
            mrDic.Add("tourney", milestoneReward.tournamentId);
            mrDic.Add("fame_req", milestoneReward.fameRequired);
            mrDic.Add("rewards", milestoneReward.rewards.ConvertAll(x => (object)x));

            milestoneReward.Parse(mrDic);
            notificationsToDefine.Add(milestoneReward);
        }

        if (notificationIndexToGenerate[2] == 0)
        {
            WPNotificationLeaderboardReward leaderboardReward = new WPNotificationLeaderboardReward();
            PVPLeaderboardRewardData rewardTable = DataManager<PVPLeaderboardRewardDataManager, PVPLeaderboardRewardData>.Instance.GetData("LeaderboardRewardA", true);
            int rewardIndex = UnityEngine.Random.Range(0, rewardTable.LeaderboardEntries.Count);
            leaderboardReward.rewards = new List<string>();
            foreach (RewardEntry reward in rewardTable.LeaderboardEntries[rewardIndex].RewardEntries)
            {
                if (reward.ItemRewarded.Currency != null)
                {
                    leaderboardReward.rewards.Add(reward.ItemRewarded.Currency.ID + ":" + reward.Amount);
                }
            }
            leaderboardReward.notifyType = WPNotification.NotifyType.LeaderboardReward;
            leaderboardReward.leagueId = rewardTable.LeaderboardEntries[rewardIndex].LeaderboardLeague.ID;
            PVPTournamentEntry active = ICMultiplayer.lastActiveTournamentEntry;
            if (active != null)
            {
                leaderboardReward.tournamentId = active.TournamentID;
            }
            notificationsToDefine.Add(leaderboardReward);
        }

        return notificationsToDefine;
    }
}
