/*
 * Keeps the list of fight cards on offer and routes per-league progress into them.
 * GetCurrentFightCards builds a FightCard for each loaded card whose league is a fight-card league
 * and whose CheckAvailability passes. Each card gets the free-play count and transaction ID stored
 * per league by SetLeagueFreePlays and SetLeagueTransID. Rebuilds keep joined cards and move cards
 * that drop out into an expired map, which lookups by league ID fall back on. Coroutines queue the
 * results and rewards screens once the UI is idle, and joining uses a pending card that must be
 * flagged before its transaction ID arrives.
 */
using System.Collections.Generic;
using MisaFen;
using System;
using System.Collections;
using System.Linq;
using UnityEngine;

public class FightCardManager : Singleton<FightCardManager>
{    
    /// <summary>
    /// A cache filled by Init or by the first call to GetCurrentFightCards. Methods that read it
    /// directly assume it has already been built.
    /// </summary>
    private List<FightCard> CurrentFightCards;
    /// <summary>
    /// Both maps are keyed by league ID and survive rebuilds, so each new FightCard starts with the
    /// latest stored values.
    /// </summary>
    private Dictionary<string, string> leagueTransIDs = new Dictionary<string, string>();
    private Dictionary<string, int> leagueUsedFreePlays = new Dictionary<string, int>();
    /// <summary>
    /// Holds the last dropped card for each league, so lookups still find a card after it leaves
    /// the current list.
    /// </summary>
    private Dictionary<string, FightCard> ExpiredFightCards = new Dictionary<string, FightCard>();
    /// <summary>
    /// Static so that a second instance's Awake skips Init. Only the instance stored in mInstance
    /// clears it on destroy, which lets a later replacement initialize again.
    /// </summary>
    static bool m_InitDone = false;

    protected override void Awake()
    {
        base.Awake();
        if(!m_InitDone)
        {
            m_InitDone = true;
            Init();
        }
    }

    protected override void OnDestroy()
    {
        if(mInstance == this)
        {
            m_InitDone = false;
        }
        base.OnDestroy();
    }

    public void Init()
    {
        CurrentFightCards = GetCurrentFightCards();        
    }

    /// <summary>
    /// Rebuilds when forced or when the cache is null or empty; otherwise it returns the cache as
    /// it is. Because an empty result also triggers a rebuild, a day with no available cards
    /// rebuilds on every call.
    /// </summary>
    public List<FightCard> GetCurrentFightCards(bool forceUpdate = false)
    {        
        if (forceUpdate || CurrentFightCards == null || CurrentFightCards.Count == 0)
        {
            List<FightCard> returnList = new List<FightCard>();
            foreach (FightCardData data in DataManager<FightCardDataManager, FightCardData>.Instance.GetDatabase())
            {
                LeagueData league = data.League;
                 if (league != null && league.IsFightCard && data.CheckAvailability() )
                {
                    string transId = null;
                    int usedFreePlays = 0;
                    GetLeagueFreePlaysAndTransId(league.ID, out usedFreePlays, out transId);
                    FightCard fc = new FightCard(data, transId, usedFreePlays);
                    returnList.Add(fc);
                }
            }

            // Merges with the previous list. A card missing from the new list has its wrestlers'
            // fight-card flags cleared and is recorded as expired. A joined card replaces its
            // fresh copy so its progress survives, and it moves to the end of the list. An
            // unjoined card that is still available is simply replaced by its fresh copy.
            if (CurrentFightCards != null)
            {
                foreach(FightCard fc in CurrentFightCards)
                {
                    if (!returnList.Exists(_fc => _fc.UniqueId == fc.UniqueId)) //remove expired fightcards
                    {
                        SetFightCardWrestlersInFightcard(fc, false);
                        ExpiredFightCards[fc.League.ID] = fc;
                       
                    }
                    else if (fc.Joined) //keep joined fightcards
                    {
                        // Exists has already proved a match above, so the index is never -1 here.
                        int index = returnList.FindIndex(o => o.UniqueId == fc.UniqueId);                        
                        returnList.RemoveAt(index);
                        returnList.Add(fc);
                    }

                }
            }

            CurrentFightCards = returnList;
        }
        return CurrentFightCards;
    }

    /// <summary>
    /// Rebuilds each cached card whose data ID matches, reusing the league's stored free plays and
    /// transaction ID. Any other state the old FightCard held is dropped. Only the last card
    /// replaced logs its health.
    /// </summary>
    public void ForceResetFightCard(string dataID)
    {
        if(CurrentFightCards == null || CurrentFightCards.Count <= 0)
        {
            GetCurrentFightCards();
        }

        int indexOfChange = -1;
        for(int i = 0; i < CurrentFightCards.Count; i++)
        {
            if(CurrentFightCards[i].Data.ID == dataID)
            {
                // Create new fightcard based on ID and get its league's free plays and trans id
                FightCardData fcData = DataManager<FightCardDataManager, FightCardData>.Instance.GetData(dataID);
                string transId = null;
                int usedFreePlays = 0;
                GetLeagueFreePlaysAndTransId(fcData.League.ID, out usedFreePlays, out transId);
                FightCard fc = new FightCard(fcData, transId, usedFreePlays);

                CurrentFightCards[i] = fc;

                indexOfChange = i;
                
            }

        }

        if(indexOfChange >= 0)
        {
            CurrentFightCards[indexOfChange].DebugHealthStatus("DELTA");
        }
    }

    /// <summary>
    /// Stores the count for future rebuilds and also pushes it into every cached card of the
    /// league, so the cache must already exist.
    /// </summary>
    public void SetLeagueFreePlays(string leagueID ,int freePlayCount)
    {
        if (!leagueUsedFreePlays.ContainsKey(leagueID))
        {
            leagueUsedFreePlays.Add(leagueID, freePlayCount);
        }
        else
        {
            leagueUsedFreePlays[leagueID] = freePlayCount;
        }

        foreach(FightCard fc in CurrentFightCards)
        {
            if(fc != null && fc.League.ID == leagueID)
            {
                fc.UsedFreePlayCount = freePlayCount;
            }
        }
    }

    public void SetLeagueTransID(string leagueID, string transID)
    {
        if (!leagueTransIDs.ContainsKey(leagueID))
        {
            leagueTransIDs.Add(leagueID, transID);            
        }
        else
        {
            leagueTransIDs[leagueID] = transID;
        }
    }

    /// <summary>
    /// An unknown league yields 0 and null, because TryGetValue sets the out values to their
    /// defaults.
    /// </summary>
    public void GetLeagueFreePlaysAndTransId(string leagueId, out int freePlayCount, out string transId)
    {
        leagueUsedFreePlays.TryGetValue(leagueId, out freePlayCount);
        leagueTransIDs.TryGetValue(leagueId, out transId);
    }

    /// <summary>
    /// Searches the current cards first, then the expired map, and returns null when neither has
    /// the league.
    /// </summary>
    public FightCard GetFightCardOfLeagueID(string leagueID)
    {        
        if(CurrentFightCards == null || CurrentFightCards.Count <= 0)
            CurrentFightCards = GetCurrentFightCards();

        foreach (FightCard fc in CurrentFightCards)
        {
            if (fc.Data.League.ID == leagueID)
            {
                return fc;
            }
        }
        FightCard retFc;
        ExpiredFightCards.TryGetValue(leagueID, out retFc);
        return retFc;
    }


    /// <summary>
    /// Resolves the quest's league to a card and returns that card's loot table. _fc is set to the
    /// card or to null. The result is null when no card or no loot table ID is found.
    /// </summary>
    public FightCardLootData GetFightCardLootData(QuestData _quest, out FightCard _fc) {
        FightCard fightCard = Instance.GetFightCardOfLeagueID(_quest.League.ID);

        _fc = null;
        if(fightCard != null)
        {
            _fc = fightCard;
        }

        if (_fc != null && _fc != null && !string.IsNullOrEmpty(_fc.Data.LootTableID))
        {
            return DataManager<FightCardLootDataManager, FightCardLootData>.Instance.GetData(_fc.Data.LootTableID);
        }

        return null;
    }

    public void DisplayRewardsScreen(FightCard card)
    {
        if (card != null)
        {
            StartCoroutine(DoDisplayRewardsScreen(card));
        }
    }

    /// <summary>
    /// Waits frame by frame until no screen is busy and the queue is empty. It then queues the
    /// rewards screen, but only for a joined card.
    /// </summary>
    IEnumerator DoDisplayRewardsScreen(FightCard card)
    {
        while (UIManager.Instance.isScreenBusy || UIManager.Instance.QueueCount > 0)
        {
            yield return null;
        }

        if (card.Joined)
        {
            UIScreen.ScreenInfo screenInfo = new UIScreen.ScreenInfo();
            screenInfo.Add("currentFightCard", card);

            UIManager.Instance.QueuePush("frontEnd_fight_card_rewards", screenInfo);
        }
    }

    /// <summary>
    /// Holds the running results coroutine, so a new request stops the previous one and only one
    /// results screen is queued.
    /// </summary>
    Coroutine coDoDisplayResultsScreen;
    public void DisplayResultsScreen(FightCard card, bool isQuit = false)
    {
        if (card != null)
        {
            if(coDoDisplayResultsScreen != null)
            {
                StopCoroutine(coDoDisplayResultsScreen);
            }
            coDoDisplayResultsScreen = StartCoroutine(DoDisplayResultsScreen(card, isQuit));
        }
    }

    /// <summary>
    /// Menu recovery and the quest-map jump are cancelled, and the daily-league unlock entry is
    /// removed, straight away before any waiting. The analytics event and the screen come only
    /// after the menu and UI are idle, and only for a joined card.
    /// </summary>
    IEnumerator DoDisplayResultsScreen(FightCard card, bool isQuit)
    {
        if (UIManager.Instance.MenuRecoveryInProgress)
        {
            UIManager.Instance.StopRecoverPreviousScreens();
        }
        MainMenuController.Instance.QuestMapDirectJumpInProcess = false;

        if(card != null && card.League != null)
        {
            var pveProgressionData = PlayerInfoScript.Instance.SaveData.PVEProgressionData;
            pveProgressionData.RemoveUnlockFeature("clear_daily_league", card.League.ID);
        }

        while (BottomMenuController.Instance.IsMenuChanging || UIManager.Instance.isScreenBusy || UIManager.Instance.QueueCount > 0)
        {
            yield return null;
        }

        if (card.Joined)
        {
            card.SendFightCardEndAnalytics(isQuit);
            UIScreen.ScreenInfo screenInfo = new UIScreen.ScreenInfo();
            screenInfo.Add("currentFightCard", card);

            screenInfo.Add("isQuit", isQuit);
            UIManager.Instance.QueuePush("frontEnd_fight_card_results" , screenInfo);
        }
    }

    /// <summary>
    /// Each entry of opponentHP is a fraction of the full HP of the opponent at the same position.
    /// With HP 1000 and 0.4, the opponent's current HP becomes 400. Extra fractions are ignored and
    /// extra opponents keep their HP. Unknown leagues or quests change nothing.
    /// </summary>
    public void UpdateOpponentHealth(float[] opponentHP, string leagueID, string questID)
    {
        FightCard activeFightCard = GetFightCardOfLeagueID(leagueID);

        if (activeFightCard != null)
        {
            if (activeFightCard.Opponents.ContainsKey(questID))
            {
                List<WrestlerItem> questOpponents = activeFightCard.Opponents[questID];            
                for (int i = 0; i < questOpponents.Count; i++)
                {
                    if (i < opponentHP.Length)
                    {
                        float questOpponentHP = questOpponents[i].HP * opponentHP[i];
                        questOpponents[i].SetCurrentHP(Convert.ToInt32(questOpponentHP));
                        activeFightCard.SetOpponentHealth(questID, questOpponents[i].Form.ID, opponentHP[i]);
                    }
                }
                activeFightCard.Opponents[questID] = questOpponents;
            }            
        }       
    }
    
    /// <summary>
    /// FlagPendingFightCardJoined needs a card flagged here first. It writes the transaction ID,
    /// adds the league's first quest to the completion list, and then clears the pending card.
    /// </summary>
    FightCard pendingFightCard = null;
    public void FlagFightCardForJoinPending(FightCard card)
    {
        pendingFightCard = card;
    }
    public void FlagPendingFightCardJoined(string transID)
    {
        pendingFightCard.TransactionID = transID;
        PlayerInfoScript.Instance.SaveData.PVEProgressionData.AddQuestToCompList(0, pendingFightCard.League.Quests[0].ID); //add in an initial quest
        pendingFightCard = null;
    }

    /// <summary>
    /// Returns midnight of the next Sunday strictly after the current server date; DayOfWeek value
    /// 0 is Sunday. A distance of 0 or less wraps by 7, so on a Wednesday (3) the distance is 0 − 3
    /// + 7 = 4, and on a Sunday it is a full 7 days.
    /// </summary>
    public static DateTime GetNextTicketDate()
    {
        DateTime todaysDate = TFUtils.ServerTimeUtc;
        DayOfWeek earlierInTheWeek = 0;
        int now = (int)todaysDate.DayOfWeek;
        int wanted = (int)earlierInTheWeek;
        int distance = wanted - now;
        if (distance <= 0)
            distance += 7;
        DateTime truncatedDate = new DateTime(todaysDate.Year, todaysDate.Month, todaysDate.Day);
        return truncatedDate.AddDays(distance).Date;
    }

    public void RecordPlayerVictory(string leagueID, string questID, List<WrestlerItem> list)    
    {
        FightCard activeFightCard = GetFightCardOfLeagueID(leagueID);

        if (activeFightCard != null)
        {
            activeFightCard.RecordPlayerVictory(questID, list);
        }
    }

    /// <summary>
    /// Looks up the wrestler IDs saved for this card's difficulty and league. For each ID, it sets
    /// the in-card and skin-lock flags on the first owned wrestler with that form ID. It is called
    /// with false when a card expires, which releases that card's wrestlers.
    /// </summary>
    void SetFightCardWrestlersInFightcard(FightCard fc, bool isInFightCard)
    {        
        string[] wrestlerList = PlayerInfoScript.Instance.SaveData.PVEProgressionData.GetFightCardWrestlerList(fc.difficulty, fc.League);
        
        if (wrestlerList != null)
        {            
            List<WrestlerItem> playerWrestlerList = PlayerInfoScript.Instance.SaveData.ResourcesData.Wrestlers;
            for (int j = 0; j < wrestlerList.Length; j++)
            {
                string wrestlerId = wrestlerList[j];
                WrestlerItem wiMatched = null;
                for (int k = 0; k < playerWrestlerList.Count; k++)
                {
                    if (playerWrestlerList[k].Form.ID == wrestlerId)
                    {
                        wiMatched = playerWrestlerList[k];
                        break;
                    }
                }

                if (wiMatched != null)
                {                    
                    wiMatched.InFightCard = isInFightCard;
                    wiMatched.IsSkinLocked = isInFightCard;
                }                   
            }
        }
    }

    /// <summary>
    /// Does nothing until the cache holds at least one card.
    /// </summary>
    public void RefreshWrestlerListInFightCards()
    {
       if (CurrentFightCards == null || CurrentFightCards.Count < 1)
       {
            return;
       }

        foreach(FightCard fc in CurrentFightCards)
        {
            fc.RefreshWrestlerList();
        }

    }

    /// <summary>
    /// Records the time against the card's league through LeagueDataManager.
    /// </summary>
    public void LogLastSeenTime(FightCard fightCard)
    {
        LeagueDataManager.Instance.LogLastSeenTime(fightCard.Data.League);
    }
}
