/*
 * Loads league records from a JSON blueprint and answers queries over them: active leagues
 * filtered by limited-time flag, quest line and book, plus lookups by ID. After base post-load it
 * initialises the limited-time league manager; on unload it clears the static book caches and
 * stops that manager. It also stores, in PlayerPrefs, when the player last opened each
 * limited-time book or league. Each such record triggers a recount of three red-dot stacks from
 * the new, active limited-time leagues.
 */
using System;
using System.IO;
using System.Collections.Generic;
using System.Globalization;
using System.Linq;
using MisaFen;
using TMPro;
using UnityEngine;
using UnityEngine.UI;

public class LeagueDataManager : DataManager<LeagueDataManager, LeagueData> 
{
    public LeagueDataManager() 
    {
        AddDependency(DataManager<MapNodeTemplateDataManager, MapNodeTemplateData>.Instance);
    }

    protected override string BuildFilePath()
    {
        return Path.Combine("Blueprints", "db_Leagues.json");
    }

    public static LeagueData GetCurrentDailyPvEEvent()
    {
        // The first match in database order is returned, or null when no limited-time Daily league
        // is active.
        List<LeagueData> leagues = Instance.GetActiveEvents(true, false,  QuestLineEnum.Daily);
        return leagues.Count > 0 ? leagues[0] : null;
    }

    /// <summary>
    /// Active limited-time leagues of every quest line, optionally one per book.
    /// </summary>
    public static List<LeagueData> GetActiveLTEEvents(bool oneEntryPerBook = true)
    {
        return Instance.GetActiveEvents(true, oneEntryPerBook);
    }

    public List<LeagueData> GetActiveEvents()
    {
        List<LeagueData> leagues = new List<LeagueData>();
        
        foreach (LeagueData league in GetDatabase())
        {
            if (league.Active)
            {
                leagues.Add(league);
            }
        }
        return leagues;
    }

    /// <summary>
    /// Filters run in order: limited-time flag, quest line, book duplicate, then Active. Only
    /// active leagues reach the list, so a skipped inactive chapter never blocks its book. Example:
    /// book B with C1 inactive, C2 active and C3 active yields only C2.
    /// </summary>
    public List<LeagueData> GetActiveEvents(bool checkIsLTE = true, bool oneEntryPerBook = false, params QuestLineEnum[] questLines)
    {
        List<LeagueData> leagues = new List<LeagueData>();
        foreach (LeagueData league in GetDatabase())
        {
            if (checkIsLTE && !league.LimitedTimeLeague)
            {
                continue;
            }

            // A null or empty questLines array applies no quest-line filter.
            if (questLines != null && questLines.Length > 0 && !questLines.Contains(league.QuestLine))
            {
                continue;
            }

            // Leagues with an empty BookID are never treated as duplicates.
            if (oneEntryPerBook && !string.IsNullOrEmpty(league.BookID) && leagues.Find((LeagueData result) => { return result.BookID == league.BookID; }) != null)
            {
                continue;
            }
            
            if (!league.Active)
            {
                continue;
            }
            leagues.Add(league);
        }
        return leagues;
    }

    public static Dictionary<string, List<LeagueData>> BookDict = new Dictionary<string, List<LeagueData>>();
    public static List<LeagueData> NonBookData = new List<LeagueData>();

	public static List<LeagueData> GetLeagueListByBookID(string _book_id)
	{
		// An unknown book gives null rather than an empty list. A null key makes
		// Dictionary.ContainsKey throw.
		if (BookDict.ContainsKey(_book_id))
			return BookDict[_book_id];
		return null;
	}


	public static int GetActiveChapterCountInBook(List<LeagueData> _list)
	{
		int _active_count = 0;
		// A null list counts as zero active chapters.
		if( _list != null)
		{
			foreach( LeagueData _data in _list)
			{
				if (_data.Active)
					++_active_count;
			}
		}
		return _active_count;
	}

    public static bool IsLeagueActive(LeagueData _league)
    {
        if (_league == null)
            return false;
        // 已经完成FTUE的不再显示
        if (_league.ID == "League_FTUE" && Singleton<TutorialController>.Instance.IsFTUEComplete())
        {
            return false;
        }
        else
        {
            return _league.Active;
        }
    }

    public List<LeagueData> GetLeagues(QuestLineEnum questLine)
    {
        return DatabaseArray.FindAll(m => m.QuestLine == questLine);
    }

	public LeagueData GetLeagueDataByID( string ID )
	{
		// Returns null when no record matches the ID.
		LeagueData d = Instance.GetData( ID, true );
		if( d != null )
			return d;

		return null;
	}

	public string GetLeagueNameByID( string ID )
	{
		LeagueData d = Instance.GetData( ID, true );
		if( d != null )
			return d.Name;

		// Missing IDs yield an empty string, so callers can display the result without a null
		// check.
		return string.Empty ;
	}

    protected override void PostLoad()
    {
        base.PostLoad();
        // The manager is initialised only after the base post-load has run.
        MisaFen.LORNETIASingleton<LimitedTimeLeagueManager>.Instance.Init();
    }

    public override void Unload()
    {
        base.Unload();
        // The static caches outlive the instance, so they are emptied here to avoid keeping
        // entries from a previous load.
        BookDict.Clear();
        NonBookData.Clear();
        MisaFen.LORNETIASingleton<LimitedTimeLeagueManager>.Instance.Stop();
    }

    // 增加对时间记录功能（非预存，前端自行记录）
    // 用于限时离线的小红点计算

    private const string LAST_SEEN_TIME_PREFIX = "lteLastSeenTime_";

    private string GetID(LeagueData league)
    {
        // Keying by BookID makes all chapters of a book share one last-seen time; leagues without
        // a book use their own ID.
        string id = league.BookID;
        if (string.IsNullOrEmpty(id))
        {
            id = league.ID;
        }
        return id;
    }

    // 返回玩家打开过该限时活动的时间
    // 如果玩家没有打开过返回DateTime.MinValue
    public DateTime GetLastSeenTime(LeagueData league)
    {
        string id = GetID(league);
		string lastSeenString = PlayerPrefs.GetString(LAST_SEEN_TIME_PREFIX + id);
		if(string.IsNullOrEmpty(lastSeenString))
		{
			return DateTime.MinValue;
		}
		// Parsing uses the invariant culture to match the string written by LogLastSeenTime, and
		// the result is marked UTC because that string comes from server UTC time.
		return DateTime.SpecifyKind(DateTime.Parse(lastSeenString, CultureInfo.InvariantCulture), DateTimeKind.Utc);
    }


    // 记录该活动最近被打开的时间
    public void LogLastSeenTime(LeagueData league)
    {
        string id = GetID(league);
		// The 12-hour "hh" plus "tt" keeps the time of day, so 14:05:09 is stored as "02:05:09
		// PM". Fractional seconds are dropped.
		string s = TFUtils.ServerTimeUtc.ToString("MM\\/dd\\/yyyy hh:mm:ss tt", CultureInfo.InvariantCulture);
		PlayerPrefs.SetString(LAST_SEEN_TIME_PREFIX + id, s); 

		// Stack counts are recomputed straight after every log.
		UpdateLTPVEStackCount();
    }


    // 刷新限时副本小红点数
    // 计算算法：
    //    1.找出所有的限时离线活动（画面上显示出的LTE）
    //    2.根据其活动类型确认它落在哪组红点上，目前大致有
    //         Stack_LTPVE 
    //         Stack_Battle
    //         Stack_Invasion
    //    3.再判断它的活动是否是New，如果是New，则给它所在的红点加入1个stack

    public void UpdateLTPVEStackCount()
    {
        // One entry per book, so a multi-chapter book adds at most one stack.
        List<LeagueData> activeLTPVEs = GetActiveEvents(true, true, 
            QuestLineEnum.Daily,
            QuestLineEnum.Event,
            QuestLineEnum.FightCard);
        
        int count_Battle = 0;
        int count_Invasion = 0;
        int count_Event = 0;

        foreach (LeagueData league in activeLTPVEs)
        {
            if (!league.IsNew())
            {
                continue;
            }

            if (league.QuestLine == QuestLineEnum.Daily)
            {
                ++count_Battle;
            }
            else if (league.QuestLine == QuestLineEnum.Event)
            {
                ++count_Event;
            }
            else if (league.QuestLine == QuestLineEnum.FightCard)
            {
                // A FightCard league counts toward Invasion only when fight card data is found for
                // its ID.
                var fcd = DataManager<FightCardDataManager, FightCardData>.Instance.FindByLeagueID(league.ID);
                if (fcd != null)
                {
                    count_Invasion++;
                }
                
            }
        }

        // All three stacks are set on every call, zeros included, replacing earlier values. The
        // Event count goes to Stack_LTPVE.
        Singleton<StackCountManager>.Instance.Set( StackCountType.Stack_Battle, count_Battle);
        Singleton<StackCountManager>.Instance.Set( StackCountType.Stack_Invasion, count_Invasion);
        Singleton<StackCountManager>.Instance.Set( StackCountType.Stack_LTPVE, count_Event);
    }
}
