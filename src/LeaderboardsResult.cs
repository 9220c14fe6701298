/*
 * Defines tournament event records loaded from a Blueprints JSON table, the manager that loads
 * them, and two scroller cell types for leaderboard and scoring-detail lists. Each event is filled
 * either by Populate, which walks raw key/value pairs, or by PopulateOld, which reads named keys
 * through TFUtils loaders with localized text. Both paths resolve a point method group and a
 * segment group through their own managers, so the event manager registers those two managers as
 * dependencies. SecondsUntilEventEnd compares an event's end time with the server clock to give
 * the time left.
 */
using Ionic.Zlib;
using MisaFen;
using System;
using System.Collections.Generic;
using System.Globalization;

#region Tournament Event Data

/// <summary>
/// One tournament event row; a field whose key is absent keeps its previous value, except IsActive
/// and the list priority, which both populate paths reset first.
/// </summary>
public class RBEEventData : LoadableData
{
    private RBEEventType _EventType;
    private string _EventName;
    private RBEPointMethodGroupData _PointMethodGroup;
    private RBESegmentData _SegmentData;
    private string _Description;
    private string _EventIcon;
    private string _EventMarqueeText;
    private string _EventHubBannerTexture;
    private string _EventSidebarIcon;
    /// <summary>
    /// Both times are public fields, so outside code can assign them directly as well as through
    /// the EndTime setter.
    /// </summary>
    public DateTime _StartTime;
    public DateTime _EndTime;
    private string _EventCarouselID;
    private int _EventListPriority;
    public bool IsActive;
    public bool IsRegistered;

    public RBEEventType EventType
    {
        get { return _EventType; }
    }

    public string EventName
    {
        get { return _EventName; }
    }

    public RBEPointMethodGroupData PointMethodGroup
    {
        get { return _PointMethodGroup; }
    }

    public RBESegmentData SegmentData
    {
        get { return _SegmentData; }
    }

    public string Description
    {
        get { return _Description; }
    }

    public string EventIcon
    {
        get { return _EventIcon; }
    }

    public string EventMarqueeText
    {
        get { return _EventMarqueeText; }
    }

    public string EventHubBannerTexture
    {
        get { return _EventHubBannerTexture; }
    }

    public string EventSidebarIcon
    {
        get { return _EventSidebarIcon; }
    }

    public DateTime StartTime
    {
        get { return _StartTime; }
    }

    public DateTime EndTime
    {
        get { return _EndTime; }
        set { _EndTime = value; }
    }

    public string EventCarouselID
    {
        get { return _EventCarouselID; }
    }

    public int ListPriority
    {
        get { return _EventListPriority; }
    }

    public void PopulateOld(Dictionary<string, object> dict)
    {
        ID = TFUtils.LoadString(dict, "EventID", string.Empty);
        _EventName = TFUtils.LoadLocalizedString(dict, "EventName", string.Empty);
        _Description = TFUtils.LoadLocalizedString(dict, "EventDescription", string.Empty);
        // Icon, hub banner and sidebar paths always get the "UI/RBE/" prefix, so an empty or
        // missing value still yields the bare "UI/RBE/" string.
        _EventIcon = "UI/RBE/" + TFUtils.LoadString(dict, "EventIcon", string.Empty);
        _EventMarqueeText = TFUtils.LoadLocalizedString(dict, "EventMarqueeText", string.Empty);
        _EventHubBannerTexture = "UI/RBE/" + TFUtils.LoadString(dict, "EventHubBannerTexture", string.Empty);
        _EventSidebarIcon = "UI/RBE/" + TFUtils.LoadString(dict, "EventSidebarIcon", string.Empty);
        _EventCarouselID = TFUtils.LoadString(dict, "CarouselID", string.Empty);
        // A missing ListPriority becomes int.MaxValue, and a missing "active" flag becomes true.
        _EventListPriority = TFUtils.LoadInt(dict, "ListPriority", int.MaxValue);
        IsActive = TFUtils.LoadBool(dict, "active", true);

        string str = TFUtils.LoadString(dict, "PointMethodGroup", string.Empty);
        if (str != null)
        {
            _PointMethodGroup = DataManager<RBEPointMethodGroupDataManager, RBEPointMethodGroupData>.Instance.GetData(str, true);
        }
        str = TFUtils.LoadString(dict, "EventType", string.Empty);

        // An EventType string that names no RBEEventType member, including the empty default,
        // makes Enum.Parse throw; the empty catch then leaves _EventType unchanged, which on a
        // fresh object is the enum's default value.
        try
        {
            _EventType = (RBEEventType)Enum.Parse(typeof(RBEEventType), str);
        }
        catch { }

        str = TFUtils.LoadString(dict, "RBESegmentGroup", string.Empty);
        if (str != null)
        {
            _SegmentData = DataManager<RBESegmentDataManager, RBESegmentData>.Instance.GetData(str, true);
        }
        str = TFUtils.LoadString(dict, "StartTime", string.Empty);
        if (str != string.Empty)
        {
            // The string is parsed with the invariant culture and then only labelled UTC by
            // SpecifyKind; no time-zone conversion happens. A string that does not parse throws
            // here.
            _StartTime = DateTime.SpecifyKind(DateTime.Parse(str, CultureInfo.InvariantCulture), DateTimeKind.Utc);
        }
        else
        {
            // A missing start time becomes new DateTime(), which is DateTime.MinValue.
            _StartTime = new DateTime();
        }
        str = TFUtils.LoadString(dict, "EndTime", string.Empty);
        if (str != string.Empty)
        {
            _EndTime = DateTime.SpecifyKind(DateTime.Parse(str, CultureInfo.InvariantCulture), DateTimeKind.Utc);
        }
        else
        {
            _EndTime = new DateTime();
        }
    }

    /// <summary>
    /// Keys are handled in dictionary order and each sets only its own field, so keys not listed
    /// below are ignored. Text values are stored as given, without the localization lookup that
    /// PopulateOld applies.
    /// </summary>
    public override void Populate(Dictionary<string, object> dict)
    {
        IsActive = true;
        _EventListPriority = int.MaxValue;
        foreach (KeyValuePair<string, object> kvp in dict)
        {
            // A null value becomes the empty string, so str is never null in the cases below.
            string str = (kvp.Value == null ? string.Empty : kvp.Value.ToString());
            switch (kvp.Key)
            {
                case "EventID":
                    ID = str;
                    break;
                case "EventName":
                    _EventName = str;
                    break;
                case "EventDescription":
                    _Description = str;
                    break;
                case "EventIcon":
                    _EventIcon = "UI/RBE/" + str;
                    break;
                case "EventMarqueeText":
                    _EventMarqueeText = str;
                    break;
                case "EventHubBannerTexture":
                    _EventHubBannerTexture = "UI/RBE/" + str;
                    break;
                case "EventSidebarIcon":
                    _EventSidebarIcon = "UI/RBE/" + str;
                    break;
                case "CarouselID":
                    _EventCarouselID = str;
                    break;
                case "ListPriority":
                    // GetIntValue is given int.MaxValue as its fallback, matching the default set
                    // before the loop.
                    _EventListPriority = str.GetIntValue(int.MaxValue);
                    break;
                case "active":
                    IsActive = str.GetBoolValue(true);
                    break;
				case "PointMethodGroup":
                    if (str != null)
                    {
                        // The lookup goes through this object's GetData helper with false as its
                        // second argument, where PopulateOld calls the manager instance with true.
                        _PointMethodGroup = this.GetData<RBEPointMethodGroupDataManager, RBEPointMethodGroupData>(str, false);
                    }
                    break;
                case "EventType":
                    try
                    {
                        if (str != null)
                        {
                            // As in PopulateOld, an unrecognised type name is swallowed by the
                            // catch and leaves the previous event type in place.
                            _EventType = (RBEEventType)Enum.Parse(typeof(RBEEventType), str);
                        }
                    }
                    catch { }
                    break;
				case "RBESegmentGroup":
					if (str != null)
					{
						_SegmentData = this.GetData<RBESegmentDataManager, RBESegmentData>(str, false); 
					}
					break;
                case "StartTime":
                    if (str != string.Empty)
                    {
                        _StartTime = DateTime.SpecifyKind(DateTime.Parse(str, CultureInfo.InvariantCulture), DateTimeKind.Utc);
                    }
                    else
                    {
                        _StartTime = new DateTime();
                    }
                    break;
                case "EndTime":
                    // An empty EndTime value resets the end to DateTime.MinValue instead of
                    // leaving the earlier value.
                    if (str != string.Empty)
                    {
                        _EndTime = DateTime.SpecifyKind(DateTime.Parse(str, CultureInfo.InvariantCulture), DateTimeKind.Utc);
                    }
                    else
                    {
                        _EndTime = new DateTime();
                    }
                    break;
            }
        }
    }
}

public class RBEEventDataManager : DataManager<RBEEventDataManager, RBEEventData>
{
    public RBEEventDataManager()
    {
        AddDependency(DataManager<RBEPointMethodGroupDataManager, RBEPointMethodGroupData>.Instance);
        AddDependency(DataManager<RBESegmentDataManager, RBESegmentData>.Instance);
    }

    protected override string BuildFilePath()
    {
        return System.IO.Path.Combine("Blueprints", "db_RBEEvents.json");
    }

    /// <summary>
    /// Returns the remaining seconds, or 0 for a null event or one that has already ended. For
    /// example, end 1600 and server time 1000 give 600.
    /// </summary>
    public int SecondsUntilEventEnd(RBEEventData data)
    {
        uint serverTime = TFUtils.ServerTimeUtc.UnixTimestamp();
        uint endTime = 0;
        if (data != null)
        {
            endTime = data.EndTime.UnixTimestamp();
        }
        else
        {
            return 0;
        }

        if (serverTime >= endTime)
        {
            return 0;
        }
        else
        {
            // The subtraction runs only after serverTime < endTime has been checked, so the
            // unsigned difference cannot wrap before the cast.
            return (int)(endTime - serverTime);
        }
    }}
#endregion Tournament Events Data

#region Tournament Leaderboard Data

/// <summary>
/// Scroller row data holding one leaderboard entry.
/// </summary>
public class RBELeaderboardTileCell : ScrollerDataBase
{
    public RBEEntry Entry;
}
#endregion Tournament Leaderboard Data

#region Tournament Detail Data
/// <summary>
/// Scroller row data pairing a user with one point method entry for the scoring detail list.
/// </summary>
public class RBEScoringDetailTileCell : ScrollerDataBase
{
	public RBEUser user;
	public RBEPointMethodEntry entry;
}
#endregion Tournament Detail Data
