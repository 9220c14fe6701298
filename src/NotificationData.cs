/*
 * Turns a server notification dictionary into typed notification objects. Create builds the
 * requested subclass and returns it only when Parse succeeds, otherwise null. Each subclass Parse
 * first runs its base Parse, which reads the shared notify_id, id and ts keys, and then reads its
 * own keys. So a MilestoneReward parse runs WPNotification, then the general reward rewards list,
 * then its tournament fields. The thousands block of the numeric type value picks the category.
 */
using System;
using System.Collections.Generic;

public class WPNotification {
    /// <summary>
    /// Values are grouped in blocks of NOTIFY_CATEGORY_RANGE so that integer division gives the
    /// category. A new type has to go in the block matching its category.
    /// </summary>
    public enum NotifyType {
        // XXX_(0)00: Announcement
        NewTournament           = 000,

        // XXX_1(0)0: User notification, client auto ack
        LeaderboardReward       = 1000,
        MilestoneReward         = 1001,
        RBELeaderboardReward    = 1002,
        RBEMilestoneReward      = 1003,

        // XXX_2(0)0: User notification, client manual ack
        LeagueChange            = 2000,
        GeneralReward           = 2001,
        CsAdminReward           = 2002,
        FactionGift             = 2003,
        FactionFeudReward       = 2004,
    }

    public enum WPNotifyCategory {
        Announcement = 0,
        UserNotificationManualAck = 1,
        UserNotificationAutoAck = 2,
    }

    /// <summary>
    /// Width of each value block in NotifyType. Changing it shifts every derived category.
    /// </summary>
    private const int NOTIFY_CATEGORY_RANGE = 1000;

    public NotifyType notifyType;
    public string id;
    public ulong ts = 0;  // Seconds since epoch, defined by gameserver.

    /// <summary>
    /// T fixes the concrete type to build. The result is null when Parse reports failure, so
    /// callers must check for null before use.
    /// </summary>
    public static WPNotification Create<T>(Dictionary<string, System.Object> dataRaw) where T : WPNotification, new()
    {
        WPNotification notification = new T();
        return notification.Parse(dataRaw) ? notification : null;
    }

    /// <summary>
    /// Derived by integer division, e.g. CsAdminReward 2002 / 1000 = 2, which is cast to category
    /// value 2. NewTournament 0 gives 0.
    /// </summary>
    public WPNotifyCategory notifyCategory {
        get {
            return (WPNotifyCategory)((int)notifyType / NOTIFY_CATEGORY_RANGE);
        }
    }

    // Return false if something failed to Parse.
    public virtual bool Parse(Dictionary<string, System.Object> dataRaw)
    {
        try {
            // notify_id is required, and a missing key throws KeyNotFoundException. Enum.Parse
            // accepts either a member name or its number as text, and throws ArgumentException for
            // an unknown name. Only OverflowException is caught here, so the other exceptions
            // propagate to the caller of Parse or Create.
            notifyType = (WPNotification.NotifyType) Enum.Parse(typeof(WPNotification.NotifyType), Convert.ToString(dataRaw["notify_id"]));

            // id and ts are optional. When absent they keep their prior values, which are null and
            // 0 on a fresh object.
            if (dataRaw.ContainsKey("id"))
                id = Convert.ToString(dataRaw["id"]);

            if (dataRaw.ContainsKey("ts"))
                ts = Convert.ToUInt64(dataRaw["ts"]);

            return true;

        } catch (OverflowException) {
        }

        return false;
    }
}

public class WPNotificationGeneralReward : WPNotification 
{
    public static readonly NotifyType NOTIFY_TYPE = NotifyType.GeneralReward;

    public List<string> rewards;

    public override bool Parse(Dictionary<string, System.Object> dataRaw)
    {
        if (!base.Parse (dataRaw))
            return false;

        if (dataRaw.ContainsKey("rewards")) {
            // When present, rewards must be a List<object>, otherwise the cast throws. Each
            // element is turned into text with Convert.ToString. Without the key the field stays
            // null.
            rewards = ((List<object>)dataRaw["rewards"])
                .ConvertAll<string>(new Converter<object, string>( x => Convert.ToString(x) ));
        }

        return true;
    }
}

public class WPNotificationLeagueChange : WPNotification 
{
    public static readonly NotifyType NOTIFY_TYPE = NotifyType.LeagueChange;

    public string tournamentId;
    public string prevLeagueId;
    public string leagueId;
    public bool isPromoted;

    // Return false if something failed to Parse.
    public override bool Parse(Dictionary<string, System.Object> dataRaw)
    {
        if (!base.Parse (dataRaw))
            return false;

        // These four keys are required. A missing one throws KeyNotFoundException out of Parse
        // instead of returning false.
        tournamentId = Convert.ToString(dataRaw["tourney"]);
        prevLeagueId = Convert.ToString(dataRaw["prev_league"]);
        leagueId     = Convert.ToString(dataRaw["league"]);
        // Any nonzero number counts as promoted: 1 or 2 gives true and 0 gives false.
        isPromoted   = (Convert.ToInt32(dataRaw["promoted"]) != 0);

        return true;
    }
}

public class WPNotificationMilestoneReward : WPNotificationGeneralReward 
{
    public static readonly NotifyType NOTIFY_TYPE = NotifyType.MilestoneReward;

    public string tournamentId;
    public int fameRequired;

    // Return false if something failed to Parse.
    public override bool Parse(Dictionary<string, System.Object> dataRaw)
    {
        // base.Parse here runs both WPNotification and the general reward parse, so the rewards
        // list is read before tourney and fame_req, both of which are required.
        if (!base.Parse (dataRaw))
            return false;

        tournamentId   = Convert.ToString(dataRaw["tourney"]);
        fameRequired = Convert.ToInt32(dataRaw["fame_req"]);

        return true;
    }
}

public class WPNotificationLeaderboardReward : WPNotificationGeneralReward 
{
    public static readonly NotifyType NOTIFY_TYPE = NotifyType.LeaderboardReward;

    public string tournamentId;
    public string leagueId;
    public int myRank;

    // Return false if something failed to Parse.
    public override bool Parse(Dictionary<string, System.Object> dataRaw)
    {
        if (!base.Parse (dataRaw))
            return false;

        tournamentId    = Convert.ToString(dataRaw["tourney"]);
        leagueId        = Convert.ToString(dataRaw["league"]);

        // Faction Feud does not include "rank" in the leaderboard reward notification data payload.
        myRank = ! dataRaw.ContainsKey("rank") ? 0 : Convert.ToInt32(dataRaw["rank"]);

        return true;
    }
}

public class WPNotificationRBEMilestoneReward : WPNotificationGeneralReward 
{
    public static readonly NotifyType NOTIFY_TYPE = NotifyType.RBEMilestoneReward;

    public string eventId;
    public int pointsRequired;

    // Return false if something failed to Parse.
    public override bool Parse(Dictionary<string, System.Object> dataRaw)
    {
        if (!base.Parse (dataRaw))
            return false;

        // event_id is required, while points_req falls back to 0 when absent.
        eventId        = Convert.ToString(dataRaw["event_id"]);
        pointsRequired = ! dataRaw.ContainsKey("points_req") ? 0 : Convert.ToInt32(dataRaw["points_req"]);

        return true;
    }
}

public class WPNotificationRBELeaderboardReward : WPNotificationGeneralReward 
{
    public static readonly NotifyType NOTIFY_TYPE = NotifyType.RBELeaderboardReward;

    public string eventId;
    public int myRank;

    // Return false if something failed to Parse.
    public override bool Parse(Dictionary<string, System.Object> dataRaw)
    {
        if (!base.Parse (dataRaw))
            return false;

        eventId         = Convert.ToString(dataRaw["event_id"]);
        // rank falls back to 0 when absent, and event_id is required.
        myRank          = ! dataRaw.ContainsKey("rank") ? 0 : Convert.ToInt32(dataRaw["rank"]);

        return true;
    }
}

public class WPAnnouncementNewTournament : WPNotification
{
    /// <summary>
    /// H accepts one- or two-digit hours, while minutes and seconds need two digits each.
    /// </summary>
    private const string DATETIME_FORMAT = "yyyy-MM-dd H:mm:ss";
    public static readonly NotifyType NOTIFY_TYPE = NotifyType.NewTournament;

    public string tournamentId;
    public string seasonId;
    public bool isNewSeason = false;  // Flag indicating whether this was sent prior to a Season transition.

    public string questId;
    public DateTime start;
    public DateTime end;

    private static DateTime StringToDateTime ( string dateStr )
    {
        // AssumeUniversal reads the text as UTC. Because AdjustToUniversal is not given, the
        // result is converted to local time. Text that does not match the pattern throws
        // FormatException.
        return DateTime.ParseExact( dateStr, DATETIME_FORMAT, System.Globalization.CultureInfo.InvariantCulture,
            System.Globalization.DateTimeStyles.AssumeUniversal );
    }

    // Return false if something failed to Parse.
    public override bool Parse(Dictionary<string, System.Object> dataRaw)
    {
        if (!base.Parse (dataRaw))
            return false;

        tournamentId = Convert.ToString(dataRaw["tourney"]);
        seasonId = Convert.ToString(dataRaw["season"]);
        questId = Convert.ToString(dataRaw["quest"]);

        isNewSeason = MisaFen.TFUtils.LoadBool( dataRaw, "new_season", false );

        // start and end are required. A FormatException from a bad value is not caught by Parse,
        // so it escapes to the caller.
        start = StringToDateTime( Convert.ToString(dataRaw["start"]) );
        end   = StringToDateTime( Convert.ToString(dataRaw["end"]) );
        return true;
    }
}

public class WPNotificationCsAdminReward : WPNotificationGeneralReward
{
    public static readonly NotifyType NOTIFY_TYPE = NotifyType.CsAdminReward;

    // Return false if something failed to Parse.
    public override bool Parse(Dictionary<string, System.Object> dataRaw)
    {
        // Adds no fields, so the type is decided only by the class Create is given.
        if (!base.Parse (dataRaw))
            return false;

        return true;
    }
}

public class WPNotificationFactionGift : WPNotificationGeneralReward
{
    public static readonly NotifyType NOTIFY_TYPE = NotifyType.FactionGift;

    // Return false if something failed to Parse.
    public override bool Parse(Dictionary<string, System.Object> dataRaw)
    {
        if (!base.Parse (dataRaw))
            return false;

        return true;
    }
}

public class WPNotificationFactionFeudReward : WPNotificationGeneralReward
{
    public static readonly NotifyType NOTIFY_TYPE = NotifyType.FactionFeudReward;

    // Return false if something failed to Parse.
    public override bool Parse(Dictionary<string, System.Object> dataRaw)
    {
        // Unlike the general reward, this type fails when rewards is absent. The check runs before
        // any base parsing, so no fields are set on that failure.
        if (!dataRaw.ContainsKey("rewards"))
            return false;

        if( !base.Parse (dataRaw) )
            return false;

        return true;
    }
}
