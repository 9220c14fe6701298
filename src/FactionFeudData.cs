/*
 * Reads one faction feud record from a key/value dictionary: its IDs, separate prep and open
 * strings for carousel, mass message and push notification, its times and limits, art paths,
 * colours, three fight-card slots and a leaderboard. Populate must run first, and the other
 * members read what it stores. When the record has a "schedules" list, Populate keeps the valid
 * schedules and calls UpdateSchedule, which moves priorTime, startTime and endTime to the schedule
 * window that contains server time now. priorTimeLeft and activeTimeLeft count seconds against
 * server UTC, and the three message getters switch from prep to open once startTime passes.
 */
using UnityEngine;
using System;
using System.Collections;
using System.Collections.Generic;
using System.Globalization;

public class FactionFeudData : LoadableData
{
    /// <summary>
    /// Number of fight-card slots. Populate sizes both the slot ID array and slots with it, and
    /// only the keys FightCardSlot_1 to FightCardSlot_3 fill it.
    /// </summary>
    public const int MAX_SLOT = 3;

    private string _EventCarouselID_Open = null;
    private string _EventCarouselID_Prep = null;
    
    private string _MassMessage_Open = null;
    private string _MassMessage_Prep = null;
    
	private string _PushNotif_Open = null;
	private string _PushNotif_Prep = null;

    /// <summary>
    /// Gap between the configured prep time and the first valid schedule's start, set by Populate.
    /// UpdateSchedule subtracts it from each schedule start to place that window's prep time.
    /// Example: prep 10:00 and first start 12:00 give 2 hours, so a later window opening at 12:00
    /// gets a priorTime of 10:00.
    /// </summary>
    private TimeSpan _PriorTimeSpan;
    private SidebarLinkData.Schedule[] _Schedules = null;

    /// <summary>
    /// When false, UpdateSchedule returns at once, including the call made from Populate, so the
    /// times stay as last set.
    /// </summary>
    public bool AllowUpdateSchedule = true;

    private string _Name = null;
    public string Name { get { return _Name; } }

    public DateTime priorTime { get; private set; }
    public DateTime startTime { get; private set; }
    public DateTime endTime { get; private set; }

    /// <summary>
    /// A snapshot taken at the end of Populate, not a live countdown; activeTimeLeft recomputes
    /// against the current server time.
    /// </summary>
    public int secondsUntilEndTime { get; private set; }

    public int warTimer { get; private set; }
    public int warCurrencyCost { get; private set; }
    public int maxMember { get; private set; }
    public int MinSuperstarsRequired { get; private set; }
    public int consumableLimit { get; private set; }

    public FightCardSlotTemplateData[] slots { get; private set; }
    public FactionFeudLeaderboardData leaderboard { get; private set; }

    public string scoringID { get; private set; }
    public string battleHubOTAArt { get; private set; }
    public string backgroundOTAArt { get; private set; }
    public string battleHubTileODLArt { get; private set; }
    public string headerOTAArt { get; private set; }
    public string bannerOTAArt { get; private set; }

    public Color primaryColor1 { get; private set; }
    public Color primaryColor2 { get; private set; }
    public Color secondaryColor1 { get; private set; }
    public Color secondaryColor2 { get; private set; }

    /// <summary>
    /// Each of these three picks the prep string while startTime is still in the future and the
    /// open string after that, so the result changes when the start passes without repopulating.
    /// </summary>
    public string EventCarouselID { get { return (priorTimeLeft > 0) ? _EventCarouselID_Prep : _EventCarouselID_Open; } }
    public string MassMessage { get { return (priorTimeLeft > 0) ? _MassMessage_Prep : _MassMessage_Open; } }
    public string PushNotificationMessage { get { return (priorTimeLeft > 0) ? _PushNotif_Prep : _PushNotif_Open; } }

    /// <summary>
    /// Seconds from server now to startTime, clamped at 0 so the uint subtraction never wraps; e.g.
    /// start 1000 and now 900 give 100, while now 1100 gives 0.
    /// </summary>
    public uint priorTimeLeft {
        get {
            DateTime utcNow = MisaFen.TFUtils.ServerTimeUtc;
            uint unixTimeNow = utcNow.UnixTimestamp();
            uint unixTimeTarget = startTime.UnixTimestamp();
            return (unixTimeTarget <= unixTimeNow) ? 0 : unixTimeTarget - unixTimeNow;
        }
    }

    /// <summary>
    /// The same clamp against endTime, so it reads 0 once the feud has ended.
    /// </summary>
    public uint activeTimeLeft {
        get {
            DateTime utcNow = MisaFen.TFUtils.ServerTimeUtc;
            uint unixTimeNow = utcNow.UnixTimestamp();
            uint unixTimeTarget = endTime.UnixTimestamp();
            return (unixTimeTarget <= unixTimeNow) ? 0 : unixTimeTarget - unixTimeNow;
        }   
    }

    public override void Populate(Dictionary<string, object> dict)
    {
        // The default of 1 is set before the loop so it stays when the key is absent; a
        // ConsumableLimit key that is present replaces it.
        consumableLimit = 1;
        // Slot IDs are collected here and resolved after the loop. Entries with no ID stay null
        // and are still passed to the lookup.
        string[] slotIDs = new string[MAX_SLOT];

        foreach( KeyValuePair<string, object> kvp in dict )
        {
            // Null values become empty strings, so the IsNullOrEmpty checks below treat missing
            // and blank values alike.
            string val = kvp.Value == null ? string.Empty : kvp.Value.ToString();
            switch( kvp.Key )
            {
                case "FactionWarID": ID = val; break;
                case "Name": _Name = val; break;
                case "PrepStateCarousel": _EventCarouselID_Prep = val; break;
                case "OpenStateCarousel": _EventCarouselID_Open = val; break;
                case "PrepStatePushNotification": _PushNotif_Prep = val; break;
                case "OpenStatePushNotification": _PushNotif_Open = val; break;
                case "PrepStateMassMessage": _MassMessage_Prep = val; break;
                case "OpenStateMassMessage": _MassMessage_Open = val; break;
                // A blank date leaves the property unchanged; a non-empty string that
                // DateTime.Parse cannot read throws out of Populate.
                case "StartTime": if( !string.IsNullOrEmpty(val) ) startTime = DateTime.Parse(val, CultureInfo.InvariantCulture); break;
                case "EndTime": if( !string.IsNullOrEmpty(val) ) endTime = DateTime.Parse(val, CultureInfo.InvariantCulture); break;
                case "PrepTime": if( !string.IsNullOrEmpty(val) ) priorTime = DateTime.Parse(val, CultureInfo.InvariantCulture); break;
                case "WarTimer": warTimer = MisaFen.TFUtils.GetIntValue(val, 0); break;
                case "MaxMemberPerWar": maxMember = MisaFen.TFUtils.GetIntValue(val, 0); break;
                case "MinSuperstarsRequired": MinSuperstarsRequired = MisaFen.TFUtils.GetIntValue(val, 0); break;
                case "ConsumableLimit": consumableLimit = MisaFen.TFUtils.GetIntValue(val, 0); break;
                case "FactionFeudScoringID": scoringID = val; break;
                // Blank art names become null; any other name gets the UI/FactionFeuds/ folder
                // prefix, e.g. "Hub" becomes "UI/FactionFeuds/Hub".
                case "BattleHubOTAArt": battleHubOTAArt = (string.IsNullOrEmpty(val)) ? null : "UI/FactionFeuds/" + val; break;
                case "BackgroundOTAArt": backgroundOTAArt = (string.IsNullOrEmpty(val)) ? null : "UI/FactionFeuds/" + val; break;
                case "BattleHubTileODLArt": battleHubTileODLArt = (string.IsNullOrEmpty(val)) ? null : "UI/FactionFeuds/" + val; break;
                case "PrimaryColor_1": primaryColor1 = UnityUtils.ColorFromLORNETIAString(val); break;
                case "PrimaryColor_2": primaryColor2 = UnityUtils.ColorFromLORNETIAString(val); break;
                case "SecondaryColor_1": secondaryColor1 = UnityUtils.ColorFromLORNETIAString(val); break;
                case "SecondaryColor_2": secondaryColor2 = UnityUtils.ColorFromLORNETIAString(val); break;
                // Slot keys count from one, array indices from zero.
                case "FightCardSlot_1": if( !string.IsNullOrEmpty(val) ) slotIDs[0] = val; break;
                case "FightCardSlot_2": if( !string.IsNullOrEmpty(val) ) slotIDs[1] = val; break;
                case "FightCardSlot_3": if( !string.IsNullOrEmpty(val) ) slotIDs[2] = val; break;
                // The leaderboard is looked up by ID through its data manager, which
                // FactionFeudDataManager registers as a dependency.
                case "LeaderboardID": if( !string.IsNullOrEmpty(val) ) leaderboard = GetData<FactionFeudLeaderboardDataManager,FactionFeudLeaderboardData>(val); break;
            }
        }

        // Reset here, so a record without schedules leaves UpdateSchedule with nothing to do.
        _Schedules = null;
        const string schedulesKey = "schedules";
        // Only a list value counts as schedules. Each inner list fills one Schedule, and schedules
        // that fail isValid are dropped.
        if( dict.ContainsKey(schedulesKey) && dict[schedulesKey] is IList )
        {
            var listOfLists = MisaFen.TFUtils.TryLoadList<List<object>>(dict, schedulesKey);
            List<SidebarLinkData.Schedule> scheduleList = new List<SidebarLinkData.Schedule>();

            foreach( var list in listOfLists )
            {
                var schedule = new SidebarLinkData.Schedule();
                schedule.Populate(list);

                if( schedule.isValid() )
                {
                    scheduleList.Add(schedule);
                }
            }

            _Schedules = scheduleList.ToArray();

            // Calculate the TimeSpan between prior time from startTime
            // We will use this TimeSpan to calculate prior time for the next schedule
            if( priorTime != default(DateTime) && _Schedules.Length > 0 && _Schedules[0].start >= priorTime )
            {
                _PriorTimeSpan = _Schedules[0].start - priorTime;
            }
            else
            {
                // With no usable prep time the span is zero, so UpdateSchedule only matches a
                // window once its start has been reached.
                _PriorTimeSpan = new TimeSpan();
            }
            // This runs after the span is known and before secondsUntilEndTime is computed, so
            // that value uses the window chosen here.
            UpdateSchedule();
        }

        if(endTime == startTime && startTime == DateTime.MinValue)
        {
            secondsUntilEndTime = 0;
        }

        DateTime utcNow = MisaFen.TFUtils.ServerTimeUtc;
        // Whole seconds, rounded up and clamped at zero; e.g. 12.3 seconds left gives 13, and a
        // feud that has ended gives 0.
        secondsUntilEndTime = Mathf.CeilToInt((float)Math.Max(0, (endTime - utcNow).TotalSeconds));

        // Create the actual slot templates
        slots = new FightCardSlotTemplateData[slotIDs.Length];
        for( int i = 0; i < slotIDs.Length; ++i )
        {
            slots[i] = GetData<FightCardSlotTemplateDataManager,FightCardSlotTemplateData>(slotIDs[i]);
        }
    }

    /// <summary>
    /// Moves priorTime, startTime and endTime to the first schedule whose window, from start minus
    /// _PriorTimeSpan up to end, contains server now. If no schedule matches, the times keep their
    /// values. Example: span 2h and a schedule from 12:00 to 18:00 with now at 11:00 give prior
    /// 10:00, start 12:00 and end 18:00.
    /// </summary>
    public void UpdateSchedule()
    {
        if( !AllowUpdateSchedule || _Schedules == null )
            return;

        DateTime utcNow = MisaFen.TFUtils.ServerTimeUtc;
        foreach(var schedule in _Schedules )
        {
            // Recurring schedules are shifted relative to now before the test. Schedules after the
            // one that matches are not adjusted in this call.
            schedule.adjustRecurringDates(utcNow);

            DateTime p = schedule.start - _PriorTimeSpan;

            if( p <= utcNow && utcNow < schedule.end )
            {
                priorTime = p;
                startTime = schedule.start;
                endTime = schedule.end;
                break;
            }
        }
    }

    private DateTime StringToDateTime(string s)
    {
        if( !string.IsNullOrEmpty(s) )
        {
            DateTime fromString;
            if( DateTime.TryParse(s, CultureInfo.InvariantCulture, DateTimeStyles.None, out fromString) )
            {
                // Unity will treat the server time as Local. So we need to ensure it's UTC
                return DateTime.SpecifyKind(fromString, DateTimeKind.Utc);
            }

            try
            {
                var parsedSplit = s.Split(new char[]{','});
                DayOfWeek dayOfWeek = (DayOfWeek)System.Enum.Parse( typeof(DayOfWeek), parsedSplit[0] );
                TimeSpan timeOfDay = TimeSpan.Parse( parsedSplit[1] );
                return MisaFen.TFUtils.ServerTimeNextDate(dayOfWeek, timeOfDay.Hours, timeOfDay.Minutes);
            }
            catch(Exception)
            {
            }

            return MisaFen.TFUtils.ServerTimeNextDate(DayOfWeek.Sunday, 0, 0);
        }
        else
        {
            return MisaFen.TFUtils.ServerTimeNextDate(DayOfWeek.Sunday, 0, 0);
        }
    }

    /// <summary>
    /// Returns each slot template's SlotCount in slot order. slots is only set by Populate, so call
    /// that first.
    /// </summary>
    public int[] GetSlotCounts()
    {
        var result = new int[slots.Length];
        for( int i = 0; i < slots.Length; ++i )
            result[i] = slots[i].SlotCount;
        return result;
    }
}
