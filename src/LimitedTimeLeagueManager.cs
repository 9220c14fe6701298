/*
 * Polls limited-time leagues against server time each frame while enabled; Init and Stop toggle
 * enabled, which turns these Update calls on and off. Leagues whose availability changed have
 * their flag cleared. After the loop, the stack count is recomputed at most once, and fight cards
 * are refetched at most once if any of those leagues is a fight card.
 */
using MisaFen;
using System;

public class LimitedTimeLeagueManager : LORNETIASingleton<LimitedTimeLeagueManager>
{
    public void Init()
    {
        enabled = true;
    }

    public void Stop()
    {
        enabled = false;
    }

    void Update()
    {
        DateTime now = TFUtils.ServerTimeUtc;

        // True when any limited-time league changed availability, not only when one became
        // available.
        bool anyAvailable = false;
        bool needToUpdateOnlineFightCards = false;
        foreach (var item in DataManager<LeagueDataManager, LeagueData>.Instance.GetDatabase())
        {
            if (item.LimitedTimeLeague == false)
                continue;

            item.UpdateAvailabilityCheck(now);

            if (item.didUpdateAvailability)
            {
                anyAvailable = true;
                if (item.IsFightCard)
                    needToUpdateOnlineFightCards = true;

                // Clearing the flag stops the same change from triggering refreshes again on the
                // next frame.
                item.didUpdateAvailability = false;
            }
        }

        if (anyAvailable)
            DataManager<LeagueDataManager, LeagueData>.Instance.UpdateLTPVEStackCount();

        if (needToUpdateOnlineFightCards)
            Singleton<FightCardManager>.Instance.GetCurrentFightCards(true);
    }
}
