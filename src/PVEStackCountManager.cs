/*
 * Keeps two persisted lists for PVE "new" badges: map entries the player has not seen, and the IDs
 * of limited-time leagues already registered. Each unseen entry is one string,
 * "bookID+leagueID+difficulty". The queries split it on '+' and compare its parts. Start reads
 * both lists from PlayerPrefs as comma-joined strings. LogUnseen and LogKnownLTE rewrite the whole
 * string after each change, and batch operations pass doNotLog so they write once at the end.
 * UpdateKnownLTELeagues first drops expired leagues and their unseen entries, then registers
 * active events, and each newly registered league gets an unseen entry at difficulty 0.
 */
using System.Collections.Generic;
using UnityEngine;
using MisaFen;

public class PVEStackCountManager : MisaFen.Singleton<PVEStackCountManager>
{
    private const string PVE_UNSEEN_MAP_STACK_KEY = "lornetia_unseen_map_stack";
    private const string PVE_KNOWN_LTE_MAP_STACK_KEY = "lornetia_known_lte_map_stack";

    /// <summary>
    /// Example: AddUnseenMap("B", "L", 1) stores "B+L+1". Queries index parts 0 to 2, so they rely
    /// on every entry having three '+'-separated parts.
    /// </summary>
    private List<string> unseenMaps = new List<string>();
    /// <summary>
    /// Holds bare league IDs, not combined strings.
    /// </summary>
    private List<string> knownLTEMaps = new List<string>();

	void Start()
    {
        // GetString returns an empty string when the key is missing, and the empty check then
        // leaves the list empty.
        string unseenMapsStr = PlayerPrefs.GetString(PVE_UNSEEN_MAP_STACK_KEY);
        if (!string.IsNullOrEmpty(unseenMapsStr))
        {
            // A saved value of "A+L+0,B+M+1" gives two entries, "A+L+0" and "B+M+1".
            string[] mapsStrArr = unseenMapsStr.Split(',');
            foreach (var item in mapsStrArr)
            {
                // Entries added before Start were saved with the list and are already held.
                if (!unseenMaps.Contains(item))
                {
                    unseenMaps.Add(item);
                }
            }
        }

        string knownLTEMapsStr = PlayerPrefs.GetString(PVE_KNOWN_LTE_MAP_STACK_KEY);
        if (!string.IsNullOrEmpty(knownLTEMapsStr))
        {
            string[] mapsStrArr = knownLTEMapsStr.Split(',');
            foreach (var item in mapsStrArr)
            {
                knownLTEMaps.Add(item);
            }
        }
    }

    /// <summary>
    /// Matches on the book part only, so any league or difficulty under that book counts.
    /// </summary>
    public bool IsBookUnseen(string bookID)
    {
        for (int i = 0; i < unseenMaps.Count; i++)
        {
            string[] combinedStr = unseenMaps[i].Split('+');
            if(combinedStr[0] == bookID)
            {
                return true;
            }
        }

        return false;
    }

    /// <summary>
    /// Passing -1 (the default) matches any difficulty. Example: with the entry "B+L+1", the call
    /// ("B", "L") returns true, ("B", "L", 1) returns true, and ("B", "L", 0) returns false.
    /// </summary>
    public bool IsLeaueUnseen(string bookID, string leagueID, int difficulty = -1)
    {
        for (int i = 0; i < unseenMaps.Count; i++)
        {
            string[] combinedStr = unseenMaps[i].Split('+');
            if (combinedStr[0] == bookID
                && combinedStr[1] == leagueID)
            {
                if(difficulty != -1)
                {
                    // Compares as text: difficulty + "" turns 1 into "1".
                    if(combinedStr[2] == difficulty + "")
                    {
                        return true;
                    }
                }
                else
                {
                    return true;
                }
            }
        }

        return false;
    }

    /// <summary>
    /// Matches book and difficulty in any league.
    /// </summary>
    public bool IsDifficultyUnseen(string bookID, int difficulty)
    {
        for (int i = 0; i < unseenMaps.Count; i++)
        {
            string[] combinedStr = unseenMaps[i].Split('+');
            if (combinedStr[0] == bookID
                && combinedStr[2] == difficulty + "")
            {
                return true;
            }
        }

        return false;
    }

    /// <summary>
    /// True when any unseen entry belongs to a book with a Leo quest line league; tutorial entries
    /// are purged as a side effect.
    /// </summary>
    public bool IsMainCampaignUnseen()
    {
        // An entry counts when its book has at least one league whose QuestLine is Main. The
        // tutorial test uses the entry's own book and league parts, so a tutorial or FTUE entry
        // raises the cleanup flag instead of the result.
        bool unseenMapOccurs = false;
        bool ftueBookSeen = false;
        for (int i = 0; i < unseenMaps.Count; i++)
        {
            string[] combinedStr = unseenMaps[i].Split('+');
            List<LeagueData> leagueListby = LeagueDataManager.GetLeagueListByBookID(combinedStr[0]);
            if (leagueListby != null)
            {
                for (int j = 0; j < leagueListby.Count; j++)
                {
                    if (leagueListby[j].QuestLine == QuestLineEnum.Main)
                    {
                        if(combinedStr[0] == "Book_Tutorial" || combinedStr[1] == "League_FTUE")
                        {
                            ftueBookSeen = true;
                        }
                        else
                        {
                            unseenMapOccurs = true;
                        }
                    }
                }
            }
        }

        // Remove ftue from the unseen maps
        if(ftueBookSeen)
        {
            // Cleanup runs after the loop, so unseenMaps is not changed while it is being indexed.
            CleanFTUE();
        }

        return unseenMapOccurs;
    }

    /// <summary>
    /// True when any unseen entry's book contains any limited-time league, even if the entry itself
    /// points at a different league of that book.
    /// </summary>
    public bool IsLTEEventUnseen()
    {
        for (int i = 0; i < unseenMaps.Count; i++)
        {
            string[] combinedStr = unseenMaps[i].Split('+');
            List<LeagueData> leagueListby = LeagueDataManager.GetLeagueListByBookID(combinedStr[0]);
            if (leagueListby != null)
            {
                for (int j = 0; j < leagueListby.Count; j++)
                {
                    if (leagueListby[j].LimitedTimeLeague)
                    {
                        return true;
                    }
                }
            }
        }

        return false;
    }

    /// <summary>
    /// Exact match of the full combined string, with difficulty written as a decimal number.
    /// </summary>
    public bool GetIsUnseen(string bookID, string leagueID, int difficulty)
    {
        string unseenMapsstr = bookID + "+" + leagueID + "+" + difficulty;
        if (unseenMaps.Contains(unseenMapsstr))
        {
            return true;
        }

        return false;
    }

    /// <summary>
    /// Example: ("B", "L", 0) becomes "B+L+0". A new entry is persisted at once through LogUnseen,
    /// and a duplicate leaves the list and PlayerPrefs unchanged.
    /// </summary>
    public void AddUnseenMap(string bookID, string leagueID, int difficulty)
    {
        string unseenMapsStr = bookID + "+" + leagueID + "+" + difficulty;
        if (!string.IsNullOrEmpty(unseenMapsStr)
            && !unseenMaps.Contains(unseenMapsStr)
            && !string.IsNullOrEmpty(unseenMapsStr))
        {
            unseenMaps.Add(unseenMapsStr);
            LogUnseen();
        }
    }

    public void RemoveSeenMap(string bookID, string leagueID, int difficulty)
    {
        string unseenMapsStr = bookID + "+" + leagueID + "+" + difficulty;
        RemoveSeenMapString(unseenMapsStr);
    }

    /// <summary>
    /// Callers that remove many entries pass doNotLog and call LogUnseen once afterwards. The
    /// bottom menu refresh runs whether or not anything was removed, whenever that singleton
    /// exists.
    /// </summary>
    public void RemoveSeenMapString(string combinedString, bool doNotLog = false)
    {
        if (unseenMaps.Contains(combinedString))
        {
            unseenMaps.Remove(combinedString);
            if (!doNotLog)
            {
                LogUnseen();
            }
        }

        if (MisaFen.Singleton<BottomMenuController>.Instance != null)
        {
            MisaFen.Singleton<BottomMenuController>.Instance.RefreshBattleStackCount();
            MisaFen.Singleton<BottomMenuController>.Instance.RefreshBattleStackCount();
        }
    }

    /// <summary>
    /// Matches are collected first and removed afterwards. Removing inside the index loop would
    /// shift later entries down and skip some of them.
    /// </summary>
    void CleanFTUE()
    {
        List<string> unseenMapsToRemove = new List<string>(); 
        for (int i = 0; i < unseenMaps.Count; i++)
        {
            string[] combinedStr = unseenMaps[i].Split('+');
            if (combinedStr[0] == "Book_Tutorial" || combinedStr[1] == "League_FTUE")
            {
                unseenMapsToRemove.Add(unseenMaps[i]);
            }
        }

        for (int i = 0; i < unseenMapsToRemove.Count; i++)
        {
            RemoveSeenMapString(unseenMapsToRemove[i], true);
        }

        if(unseenMapsToRemove.Count > 0)
        {
            LogUnseen();
        }
    }

    /// <summary>
    /// Example: ["A+L+0", "B+M+1"] is saved as "A+L+0,B+M+1", and an empty list saves "". An ID
    /// containing ',' would split into separate entries on the next Start.
    /// </summary>
    public void LogUnseen()
    {
        string unseenMapsStr = string.Empty;
        for (int i = 0; i < unseenMaps.Count; i++)
        {
            unseenMapsStr += unseenMaps[i];
            if(i < unseenMaps.Count - 1)
            {
                unseenMapsStr += ",";
            }
        }

        PlayerPrefs.SetString(PVE_UNSEEN_MAP_STACK_KEY, unseenMapsStr);
    }

    /// <summary>
    /// Returns without changes if league data is not loaded. Expired leagues are purged before
    /// active events are added. Each add skips its own known-list write, and a single LogKnownLTE
    /// follows.
    /// </summary>
    public void UpdateKnownLTELeagues()
    {
        if (DataManager<LeagueDataManager, LeagueData>.Instance == null)
        {
            return;
        }

        CleanKnownLeagues();

        // Get Active LTE events
        List<LeagueData> activeLTE = DataManager<LeagueDataManager, LeagueData>.Instance.GetActiveEvents();
        for (int i = 0; i < activeLTE.Count; i++)
        {
            // Fight card events are never registered here.
            if(!activeLTE[i].IsFightCard)
            {
                AddKnownLTEMap(activeLTE[i].BookID, activeLTE[i].ID, true);
            }
        }

        LogKnownLTE();
    }

    /// <summary>
    /// A known league is expired when its end timestamp is earlier than the current server time in
    /// Unix seconds. Known IDs with no league data are kept.
    /// </summary>
    public void CleanKnownLeagues()
    {
        if (DataManager<LeagueDataManager, LeagueData>.Instance == null)
        {
            return;
        }

        List<string> knownLTEToRemove = new List<string>();
        List<string> unseenToRemove = new List<string>();
        for (int i = 0; i < knownLTEMaps.Count; i++)
        {
            LeagueData leagueRef = DataManager<LeagueDataManager, LeagueData>.Instance.GetLeagueDataByID(knownLTEMaps[i]);
            if (leagueRef != null)
            {
                if (leagueRef.GetEndTimestamp() < UnityExtensions.UnixTimestamp(TFUtils.ServerTimeUtc))
                {
                    // Only difficulties 0 and 1 are cleared for an expired league, so an entry
                    // such as "B+L+2" stays.
                    unseenToRemove.Add(leagueRef.BookID + "+" + leagueRef.ID + "+" + "0");
                    unseenToRemove.Add(leagueRef.BookID + "+" + leagueRef.ID + "+" + "1");
                    knownLTEToRemove.Add(leagueRef.ID);
                }
            }
        }

        for (int i = 0; i < unseenToRemove.Count; i++)
        {
            RemoveSeenMapString(unseenToRemove[i], true);
        }

        if (unseenToRemove.Count > 0)
        {
            LogUnseen();
        }

        for (int i = 0; i < knownLTEToRemove.Count; i++)
        {
            RemoveKnownLTEMap(knownLTEToRemove[i], true);
        }

        if (knownLTEToRemove.Count > 0)
        {
            LogKnownLTE();
        }
    }

    /// <summary>
    /// The bookID is used only to build the difficulty-0 unseen entry. AddUnseenMap persists that
    /// entry itself, even when doNotLog is true.
    /// </summary>
    public void AddKnownLTEMap(string bookID, string leagueID, bool doNotLog = false)
    {
        if (!knownLTEMaps.Contains(leagueID)
            && !string.IsNullOrEmpty(leagueID))
        {
            knownLTEMaps.Add(leagueID);
            AddUnseenMap(bookID, leagueID, 0);
            if(!doNotLog)
            {
                LogKnownLTE();
            }
        }
    }

    /// <summary>
    /// Leaves any unseen entries for that league in place.
    /// </summary>
    public void RemoveKnownLTEMap(string leagueID, bool doNotLog = false)
    {
        if (knownLTEMaps.Contains(leagueID))
        {
            knownLTEMaps.Remove(leagueID);
            if(!doNotLog)
            {
                LogKnownLTE();
            }
        }
    }

    public void LogKnownLTE()
    {
        string knownLTEStr = string.Empty;
        for (int i = 0; i < knownLTEMaps.Count; i++)
        {
            knownLTEStr += knownLTEMaps[i];
            if (i < knownLTEMaps.Count - 1)
            {
                knownLTEStr += ",";
            }
        }

        PlayerPrefs.SetString(PVE_KNOWN_LTE_MAP_STACK_KEY, knownLTEStr);
    }

    /// <summary>
    /// Writes empty strings to both PlayerPrefs keys, so the next Start loads nothing.
    /// </summary>
    public void EraseAllData()
    {
        unseenMaps = new List<string>();
        knownLTEMaps = new List<string>();

        LogUnseen();
        LogKnownLTE();
    }
}
