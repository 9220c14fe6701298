/*
 * Loads fight card rows from Blueprints/db_FightCards.json after the league, loot and currency
 * managers it depends on. It adds lookups by remaining time and by league.
 */
using UnityEngine;
using MisaFen;
using System.IO;

public class FightCardDataManager : DataManager<FightCardDataManager, FightCardData>
{
    /// <summary>
    /// Constructor
    /// </summary>
    public FightCardDataManager()
    {
        AddDependency(DataManager<LeagueDataManager, LeagueData>.Instance);
        AddDependency(DataManager<FightCardLootDataManager, FightCardLootData>.Instance);
        AddDependency(DataManager<CurrencyDataManager, CurrencyData>.Instance);
    }

    protected override string BuildFilePath()
    {        
        return Path.Combine("Blueprints", "db_FightCards.json");
    }


    /// <summary>
    /// Returns the difference between the card's EndTime and the current server time as Unix
    /// timestamps. It returns 0 for a null card or for an end time already reached.
    /// </summary>
    public int TimeUntilFightCardEnd(FightCardData entry)
    {
        uint now = UnityExtensions.UnixTimestamp(TFUtils.ServerTimeUtc);
        uint endTime = 0;

        if (entry != null)
        {
            endTime = UnityExtensions.UnixTimestamp(entry.EndTime);
        }else
        {
            return 0;
        }
        

        if (now >= endTime)
        {
            return 0;
        }
        return (int)(endTime - now);
    }
    public FightCardData FindByLeagueID(string leagueID)
    {
        // Every card checked before the match must have a set League, because its ID is read.
        return GetDatabase().Find(m => m.League.ID == leagueID); 

    }
}
