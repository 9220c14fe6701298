using System;
using System.Collections.Generic;
using System.Globalization;
using UnityEngine;
using MisaFen;

/// <summary>
/// One PVE league (a chapter of a campaign book or a limited-time event): its quest line, the
/// quests of each difficulty (filled by QuestData while quests load), its map templates and, for
/// limited-time leagues, the time window in which it is active.
/// </summary>
public class LeagueData : LoadableData
{
    public string Name { get; private set; }
    public QuestLineEnum QuestLine { get; private set; }
    public int Priority { get; private set; }
    public string Arena { get; private set; }
    public string LogoArt { get; private set; }
    public string[] MapNodeTemplateIDs { get; private set; }

    public string BookID { get; private set; }
    public string BookName { get; private set; }
    public string BookDescription { get; private set; }
    public string BookTexture { get; private set; }
    public Color BookTitleColor { get; private set; }
    public RewardEntry[] BookFeatureItems { get; private set; }
    public bool IsBook { get { return !string.IsNullOrEmpty(BookID); } }

    /// <summary>
    /// A time window (UTC) in which a limited-time league is active; DateTime.MinValue means open
    /// on that side.
    /// </summary>
    public class AvailabilityTime
    {
        public DateTime StartTime;
        public DateTime EndTime;
    }

    public bool LimitedTimeLeague { get; private set; }
    public bool DailyLeague { get; private set; }

    /// <summary>
    /// The windows of a limited-time league, in data order.
    /// </summary>
    public List<AvailabilityTime> AvailabilityTimes { get; private set; }

    /// <summary>
    /// Start of the current window, or of the next one when none is open; MinValue without one.
    /// </summary>
    public DateTime StartTime { get { AvailabilityTime window = GetWindow(TFUtils.ServerTimeUtc); return window == null ? DateTime.MinValue : window.StartTime; } }

    /// <summary>
    /// End of the current window, or of the next one when none is open; MinValue without one.
    /// </summary>
    public DateTime EndTime { get { AvailabilityTime window = GetWindow(TFUtils.ServerTimeUtc); return window == null ? DateTime.MinValue : window.EndTime; } }

    public QuestBonusType BonusType { get; private set; }
    public string BonusData { get; private set; }

    /// <summary>
    /// Whether the league can be played now. For limited-time leagues it follows the time window
    /// (UpdateAvailabilityCheck); otherwise it is the row's Active flag.
    /// </summary>
    public bool Active { get; private set; }

    /// <summary>
    /// Set when UpdateAvailabilityCheck changed Active; LimitedTimeLeagueManager clears it.
    /// </summary>
    public bool didUpdateAvailability;

    /// <summary>
    /// Quests of each difficulty in load order; index = difficulty. Set to null to have the quests
    /// recorded anew (SetQuestData).
    /// </summary>
    public List<QuestData>[] QuestsWithDifficulty { get; set; }

    /// <summary>
    /// Quests of the default difficulty.
    /// </summary>
    public List<QuestData> Quests { get { return QuestsWithDifficulty == null ? null : QuestsWithDifficulty[0]; } }

    public bool IsFightCard { get { return QuestLine == QuestLineEnum.FightCard; } }

    private bool mEnabled;

    /// <summary>
    /// Map template of this league for the player's selected difficulty.
    /// </summary>
    public MapNodeTemplateData MapTemplateData
    {
        get
        {
            int difficulty = Singleton<PlayerInfoScript>.Instance.SaveData.PlayerData.GetGameDifficulty();
            return Singleton<LeagueManager>.Instance.GetLeagueMapTemplateData(ID, difficulty);
        }
    }

    public override void Populate(Dictionary<string, object> dict)
    {
        ID = TFUtils.LoadString(dict, "LeagueID", string.Empty);
        Name = TFUtils.LoadString(dict, "Name", string.Empty);

        // A missing or unknown quest line leaves the league outside every quest line.
        string questLine = TFUtils.LoadString(dict, "QuestLine", string.Empty);
        QuestLine = Enum.IsDefined(typeof(QuestLineEnum), questLine) ? (QuestLineEnum)Enum.Parse(typeof(QuestLineEnum), questLine) : QuestLineEnum.None;

        Priority = TFUtils.LoadInt(dict, "Priority", 0);
        Arena = TFUtils.LoadString(dict, "Arena", string.Empty);
        string logo = TFUtils.LoadString(dict, "LogoArt", "FrontEnd_EventLogo_Generic");
        LogoArt = string.IsNullOrEmpty(logo) ? null : ("UI/EventLogos/" + logo);

        // One template ID per difficulty, separated by ','; an entry may itself be a '|'-separated
        // weighted list (see LeagueManager).
        string templates = TFUtils.LoadString(dict, "MapNodeTemplateIDs", string.Empty);
        MapNodeTemplateIDs = string.IsNullOrEmpty(templates) ? new string[0] : Array.ConvertAll(templates.Split(','), s => s.Trim());

        BookID = TFUtils.LoadString(dict, "BookID", string.Empty);
        BookName = TFUtils.LoadString(dict, "BookName", string.Empty);
        BookDescription = TFUtils.LoadString(dict, "BookDescription", string.Empty);
        BookTexture = TFUtils.LoadString(dict, "BookTexture", string.Empty);
        BookTitleColor = ParseColor(TFUtils.LoadString(dict, "BookTitleColor", string.Empty));

        // "itemId:amount" entries separated by ','; with no amount the count is 1.
        List<RewardEntry> featureItems = new List<RewardEntry>();
        foreach (string entry in TFUtils.LoadString(dict, "BookFeatureItems", string.Empty).Split(new[] { ',' }, StringSplitOptions.RemoveEmptyEntries))
        {
            string[] parts = entry.Trim().Split(':');
            int amount = 1;
            if (parts.Length > 1)
            {
                int.TryParse(parts[1], out amount);
            }
            RewardEntry reward = CreateRewardEntry(parts[0], amount);
            if (reward != null)
            {
                featureItems.Add(reward);
            }
        }
        BookFeatureItems = featureItems.ToArray();

        LimitedTimeLeague = TFUtils.LoadBool(dict, "LimitedTimeLeague", false);
        DailyLeague = TFUtils.LoadBool(dict, "DailyLeague", false);
        // Windows "start|end" separated by ';', e.g. "2026-12-01 18:00|2026-12-08 18:00".
        AvailabilityTimes = new List<AvailabilityTime>();
        foreach (string window in TFUtils.LoadString(dict, "AvailabilityTimes", string.Empty).Split(new[] { ';' }, StringSplitOptions.RemoveEmptyEntries))
        {
            string[] parts = window.Split('|');
            AvailabilityTime time = new AvailabilityTime();
            time.StartTime = ParseTime(parts[0].Trim());
            time.EndTime = parts.Length > 1 ? ParseTime(parts[1].Trim()) : DateTime.MinValue;
            AvailabilityTimes.Add(time);
        }
        mEnabled = TFUtils.LoadBool(dict, "Active", true);

        string bonus = TFUtils.LoadString(dict, "QuestBonusType", string.Empty);
        BonusType = Enum.IsDefined(typeof(QuestBonusType), bonus) ? (QuestBonusType)Enum.Parse(typeof(QuestBonusType), bonus) : QuestBonusType.None;
        BonusData = TFUtils.LoadString(dict, "QuestBonusData", string.Empty);

        QuestsWithDifficulty = NewQuestLists(MiscParams.DifficultyTypeCount);

        Active = LimitedTimeLeague ? IsInTimeWindow(TFUtils.ServerTimeUtc) : mEnabled;

        if (IsBook)
        {
            List<LeagueData> chapters;
            if (!LeagueDataManager.BookDict.TryGetValue(BookID, out chapters))
            {
                chapters = new List<LeagueData>();
                LeagueDataManager.BookDict.Add(BookID, chapters);
            }
            chapters.Add(this);
        }
        else
        {
            LeagueDataManager.NonBookData.Add(this);
        }
    }

    /// <summary>
    /// Records a quest of the given difficulty; a quest is listed once.
    /// </summary>
    public void SetQuestData(int difficulty, QuestData quest)
    {
        if (quest == null || difficulty < 0)
        {
            return;
        }
        if (QuestsWithDifficulty == null)
        {
            QuestsWithDifficulty = NewQuestLists(MiscParams.DifficultyTypeCount);
        }
        if (QuestsWithDifficulty.Length <= difficulty)
        {
            List<QuestData>[] lists = NewQuestLists(difficulty + 1);
            Array.Copy(QuestsWithDifficulty, lists, QuestsWithDifficulty.Length);
            QuestsWithDifficulty = lists;
        }
        if (!QuestsWithDifficulty[difficulty].Contains(quest))
        {
            QuestsWithDifficulty[difficulty].Add(quest);
        }
    }

    private static List<QuestData>[] NewQuestLists(int count)
    {
        List<QuestData>[] lists = new List<QuestData>[Math.Max(count, 1)];
        for (int i = 0; i < lists.Length; i++)
        {
            lists[i] = new List<QuestData>();
        }
        return lists;
    }

    private static bool IsOpen(AvailabilityTime window, DateTime now)
    {
        return (window.StartTime == DateTime.MinValue || now >= window.StartTime)
            && (window.EndTime == DateTime.MinValue || now < window.EndTime);
    }

    /// <summary>
    /// The window open at this time, else the next one to open; null when there is none.
    /// </summary>
    private AvailabilityTime GetWindow(DateTime now)
    {
        AvailabilityTime next = null;
        foreach (AvailabilityTime window in AvailabilityTimes)
        {
            if (IsOpen(window, now))
            {
                return window;
            }
            if (window.StartTime > now && (next == null || window.StartTime < next.StartTime))
            {
                next = window;
            }
        }
        return next;
    }

    private bool IsInTimeWindow(DateTime now)
    {
        if (!mEnabled)
        {
            return false;
        }
        if (AvailabilityTimes.Count == 0)
        {
            return true;
        }
        AvailabilityTime window = GetWindow(now);
        return window != null && IsOpen(window, now);
    }

    /// <summary>
    /// Re-evaluates Active of a limited-time league at the given time and flags a change.
    /// </summary>
    public void UpdateAvailabilityCheck(DateTime now)
    {
        if (!LimitedTimeLeague)
        {
            return;
        }
        bool active = IsInTimeWindow(now);
        if (active != Active)
        {
            Active = active;
            didUpdateAvailability = true;
        }
    }

    /// <summary>
    /// Refreshes Active at server time and returns the seconds left (see GetTimeLeft).
    /// </summary>
    public uint CheckLeagueAvailability()
    {
        UpdateAvailabilityCheck(TFUtils.ServerTimeUtc);
        return GetTimeLeft();
    }

    /// <summary>
    /// Seconds until the open window ends; 0 when no window is open or it has no end time.
    /// </summary>
    public uint GetTimeLeft()
    {
        DateTime now = TFUtils.ServerTimeUtc;
        AvailabilityTime window = GetWindow(now);
        if (window == null || !IsOpen(window, now) || window.EndTime == DateTime.MinValue)
        {
            return 0;
        }
        return (uint)(window.EndTime - now).TotalSeconds;
    }

    /// <summary>
    /// End time as Unix seconds; 0 when the league has no end time.
    /// </summary>
    public uint GetEndTimestamp()
    {
        if (EndTime == DateTime.MinValue)
        {
            return 0;
        }
        return (uint)(EndTime - new DateTime(1970, 1, 1, 0, 0, 0, DateTimeKind.Utc)).TotalSeconds;
    }

    /// <summary>
    /// Start times still to come (for local notifications); null when there are none.
    /// </summary>
    public List<DateTime> GetLeagueStartDateTimes()
    {
        if (!LimitedTimeLeague || !mEnabled)
        {
            return null;
        }
        DateTime now = TFUtils.ServerTimeUtc;
        List<DateTime> starts = new List<DateTime>();
        foreach (AvailabilityTime window in AvailabilityTimes)
        {
            if (window.StartTime > now)
            {
                starts.Add(window.StartTime);
            }
        }
        return starts.Count > 0 ? starts : null;
    }

    /// <summary>
    /// New while the player has not opened the league (or its book) since it started.
    /// </summary>
    public bool IsNew()
    {
        DateTime lastSeen = DataManager<LeagueDataManager, LeagueData>.Instance.GetLastSeenTime(this);
        return lastSeen == DateTime.MinValue || (StartTime != DateTime.MinValue && lastSeen < StartTime);
    }

    public void GetBonusStatus(out bool hasQuestBonus, out QuestBonusType bonusType, out string bonusData)
    {
        hasQuestBonus = BonusType != QuestBonusType.None;
        bonusType = BonusType;
        bonusData = BonusData;
    }

    /// <summary>
    /// A duration in minutes as the short days/hours/minutes text of PlayerInfoScript.
    /// </summary>
    public static string FormatTimeString(int minutes)
    {
        return PlayerInfoScript.BuildSeasonDaysString(minutes * 60);
    }

    /// <summary>
    /// UTC time such as "2026-12-01 18:00:00"; empty gives DateTime.MinValue (no limit).
    /// </summary>
    private static DateTime ParseTime(string text)
    {
        if (string.IsNullOrEmpty(text))
        {
            return DateTime.MinValue;
        }
        return DateTime.SpecifyKind(DateTime.Parse(text, CultureInfo.InvariantCulture), DateTimeKind.Utc);
    }

    /// <summary>
    /// "r,g,b" or "r,g,b,a" with components 0-255; empty gives white.
    /// </summary>
    private static Color ParseColor(string text)
    {
        if (string.IsNullOrEmpty(text))
        {
            return Color.white;
        }
        string[] parts = text.Trim('[', ']').Split(',');
        float a = parts.Length > 3 ? float.Parse(parts[3], CultureInfo.InvariantCulture) : 255f;
        return new Color(float.Parse(parts[0], CultureInfo.InvariantCulture) / 255f, float.Parse(parts[1], CultureInfo.InvariantCulture) / 255f,
            float.Parse(parts[2], CultureInfo.InvariantCulture) / 255f, a / 255f);
    }
}
