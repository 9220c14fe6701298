using System.Collections.Generic;

/// <summary>
/// Remembers each player's last seen rank by name, process-wide and never persisted, so rank
/// movement can be shown between leaderboard fetches.
/// </summary>
public class PVPLeaderboardCache
{
    public const int capacity = 1000;
    private static Dictionary<string, int> mCache;

    /// <summary>
    /// Entries already cached get rank minus old rank (rank 12 after 15 gives -3); new names get 0.
    /// Known players have their remembered rank updated to the current rank.
    /// </summary>
    public static void ApplyRankDelta(List<WPLeaderboardEntry> leaderboard)
    {
        if (mCache == null)
        {
            mCache = new Dictionary<string, int>();
        }

        List<WPLeaderboardEntry> list = new List<WPLeaderboardEntry>();

        for (int i = 0; i < leaderboard.Count; ++i)
        {
            WPLeaderboardEntry entry = leaderboard[i];
            int oldRank = 0;

            if (mCache.TryGetValue(entry.playername, out oldRank)) // if cache has value, set rankpointdelta
            {
                entry.rankpointdelta = entry.rank - oldRank;
                mCache[entry.playername] = entry.rank;
            }
            else // if cache doesn't have value, set rankpointdelta to 0, and add to list that will eventually be added to cache
            {
                entry.rankpointdelta = 0;
                list.Add(entry);
            }
        }

        // Only as many entries are evicted as needed: 990 cached plus 30 new gives cutoff 20.
        // Dictionary order is not defined, so which names go is arbitrary.
        if (list.Count + mCache.Count > capacity) // if list + cache count is greater than cache capacity, condense cache
        {
            // Keys are collected first because removing from a dictionary while enumerating it
            // throws.
            List<string> outList = new List<string>();
            int cutoff = list.Count + mCache.Count - capacity;
            int added = 0;

            foreach (KeyValuePair<string, int> kvp in mCache) // cache contains player name and last rank; select first few cached entries
            {
                outList.Add(kvp.Key);
                added++;

                if (added == cutoff)
                {
                    break;
                }
            }

            for (int i = 0; i < outList.Count; ++i) // remove the selected cached entries
            {
                mCache.Remove(outList[i]);
            }
        }

        // The same name may appear twice in one leaderboard and be queued twice; the indexer keeps
        // the later rank instead of Add throwing on a duplicate.
        for (int i = 0; i < list.Count; ++i) //add all new entries to cache
        {
            if (mCache.ContainsKey(list[i].playername))
            {
                mCache[list[i].playername] = list[i].rank;
            }
            else
            {
                mCache.Add(list[i].playername, list[i].rank);
            }
        }
    }
}
