/*
 * Holds one sidebar link record loaded from a dictionary and answers whether, when and where it
 * should be shown. Populate fills the display fields and parses the schedule lists into Schedule
 * objects, keeping only the valid ones. It also takes an offer id from the link URI and turns the
 * optional Locations and Requirements entries into a location bitmask and per-location condition
 * dictionaries. IsActive, GetActiveStart and GetActiveEnd test the schedules against a time, and
 * they move repeating schedules to the current week in place, so later reads of start and end see
 * the moved values. Offer links load their OffersData into Param on first need, and
 * FulfillsOfferRequirements checks a wrestler against the conditions stored for one location.
 */
using System;
using System.Collections.Generic;
using System.Globalization;

using MisaFen;

public class SidebarLinkData : LoadableData
{
    /// <summary>
    /// A time window read from a list of up to three items: a start date string, an end date string
    /// and a repeat flag. A repeating window keeps its weekday and time of day and is moved to the
    /// most recent matching week whenever isActive runs.
    /// </summary>
    public class Schedule
    {
        public DateTime start, end;
        public bool repeat;
        public Schedule() { }
        /// <summary>
        /// Every field is reset first, so a reused Schedule keeps no old values. Items are read in
        /// order and the first failure stops reading: an empty list throws at data[0] and leaves
        /// every field at its default, while a bad end date keeps the parsed start but leaves end
        /// at default, which isValid then rejects. A non-string item gives null through "as" and is
        /// skipped, and a non-bool third item throws on the cast and leaves repeat false.
        /// </summary>
        public void Populate(List<object> data)
        {
            start = default(DateTime);
            end = default(DateTime);
            repeat = false;
            try
            {
                string date = data[0] as string;
                if (!string.IsNullOrEmpty(date))
                {
                    // The invariant culture makes the same text give the same date whatever the
                    // device locale is.
                    start = DateTime.Parse(date, CultureInfo.InvariantCulture);
                }
                if (data.Count >= 2)
                {
                    date = data[1] as string;
                    if (!string.IsNullOrEmpty(date))
                    {
                        end = DateTime.Parse(date, CultureInfo.InvariantCulture);
                    }
                }
                if (data.Count >= 3)
                {
                    repeat = (bool)data[2];
                }
            }
            catch (Exception)
            {
                // no-op (default value)
            }
        }
        /// <summary>
        /// Both ends must have been parsed and the window must have positive length;
        /// SidebarLinkData.Populate drops schedules that fail this.
        /// </summary>
        public bool isValid()
        {
            return (start != default(DateTime) && end != default(DateTime) && end > start);
        }
        /// <summary>
        /// The window is half-open: active from start, no longer active at end. For a repeating
        /// schedule this first calls adjustRecurringDates, which changes start and end on the
        /// object itself.
        /// </summary>
        public bool isActive(DateTime currentTime)
        {
            if (repeat) adjustRecurringDates(currentTime);
            return start <= currentTime && currentTime < end;
        }
        public void adjustRecurringDates(DateTime currentTime)
        {
            if (!repeat) return;
            // Moves start to the same weekday within currentTime's week, with weeks counted from
            // Sunday as DayOfWeek does, and keeps its time of day. Example: current is a Wednesday
            // (3) and start is a Friday (5) 19 days earlier, so the day difference is -19 and
            // shift = 5 - 3 + 19 = 21, which puts start on the Friday two days after current; the
            // check below then pulls it back to the previous Friday. end moves by the same amount,
            // so the window length is unchanged.
            int shift = (int)start.DayOfWeek - (int)currentTime.DayOfWeek - (int)(start.Date - currentTime.Date).TotalDays;
            start = start.AddDays(shift);
            end = end.AddDays(shift);
            // if our dates are still in the future, take them back a week.
            if (start > currentTime)
            {
                // This also applies when start lands on today's weekday but later in the day, so
                // the window used is last week's.
                end = end.AddDays(-7);
                start = start.AddDays(-7);
            }
        }
    }

    SidebarLinkType _Type;
    string _IconTexture, _LinkUri, _Text;
    bool _ShowTimer;
    /// <summary>
    /// Holds only schedules that passed isValid and is empty when none did; the copy constructor
    /// shares this same array.
    /// </summary>
    Schedule[] _Schedules;
    int _Duration;

    /// <summary>
    /// Bitmask of SidebarLinkLocation values tested by SupportsLocation. It keeps this initial
    /// value unless the record has a Locations entry, in which case DeserializeOfferLocations
    /// rebuilds it from zero.
    /// </summary>
    public int OfferLocationConditions = 15;
    /// <summary>
    /// These four maps are keyed by the location names used in the Requirements entry and are read
    /// with location.ToString() in FulfillsOfferRequirements; a location with no key has no
    /// restriction of that kind.
    /// </summary>
    public Dictionary<string, List<string>> OfferSSConditions { get; private set; }
    public Dictionary<string, Dictionary<string, List<string>>> OfferConditions { get; private set; }
    public Dictionary<string, MinMaxVal> OfferTalentConditions { get; private set; }
    public Dictionary<string, MinMaxVal> OfferGearLevelConditions { get; private set; }
    /// <summary>
    /// Taken from the link URI in Populate or set through SetOfferId; null or empty means the link
    /// has no offer.
    /// </summary>
    public string OfferId { get; private set; }

    public SidebarLinkData()
    {
        OfferSSConditions = new Dictionary<string, List<string>>();
        OfferConditions = new Dictionary<string, Dictionary<string, List<string>>>();
        OfferTalentConditions = new Dictionary<string, MinMaxVal>();
        OfferGearLevelConditions = new Dictionary<string, MinMaxVal>();
    }

    /// <summary>
    /// The schedules array is shared rather than copied, so when one instance's isActive moves a
    /// repeating schedule, the other instance sees the move too. The four condition dictionaries
    /// are new outer dictionaries, but their list and dictionary values are the same objects as in
    /// the source.
    /// </summary>
    public SidebarLinkData(SidebarLinkData _o)
    {
        ID = _o.ID;
        _Type = _o.Type;
        _IconTexture = _o.IconTexture;
        _LinkUri = _o._LinkUri;
        _Text = _o._Text;
        _ShowTimer = _o._ShowTimer;
        _Schedules = _o._Schedules;
        _Duration = _o._Duration;
        Param = _o.Param;
        this.OfferLocationConditions = _o.OfferLocationConditions;
        this.OfferSSConditions = new Dictionary<string, List<string>>(_o.OfferSSConditions);
        this.OfferConditions = new Dictionary<string, Dictionary<string, List<string>>>(_o.OfferConditions);
        this.OfferTalentConditions = new Dictionary<string, MinMaxVal>(_o.OfferTalentConditions);
        this.OfferGearLevelConditions = new Dictionary<string, MinMaxVal>(_o.OfferGearLevelConditions);
    }

    public SidebarLinkType Type { get { return _Type; } }
    public string IconTexture { get { return _IconTexture; } }
    public string LinkUri { get { return _LinkUri; } }
    public string Text { get { return _Text; } }
    public bool ShowTimer { get { return _ShowTimer; } }
    public Schedule[] Schedules { get { return _Schedules; } }
    public object Param { get; private set; }
    public int Duration { get { return _Duration; } }

    /// <summary>
    /// Missing keys fall back to empty strings, false, 0 or SidebarLinkType.None.
    /// </summary>
    public override void Populate(Dictionary<string, object> dict)
    {
        ID = TFUtils.LoadString(dict, "ID", string.Empty);
        // The folder prefix is added even when IconTexture is missing, which leaves just the
        // prefix.
        _IconTexture = "UI/SidebarLinks/" + TFUtils.LoadString(dict, "IconTexture", string.Empty);
        _LinkUri = TFUtils.LoadString(dict, "LinkUri", string.Empty);
        _Text = TFUtils.LoadString(dict, "Text", string.Empty);
        if (!string.IsNullOrEmpty(_Text))
        {
            // The loaded text is used as a localization key and replaced by its translation; an
            // empty key stays empty.
            _Text = LORNETIALocalization.Get(_Text);
        }
        _ShowTimer = TFUtils.LoadBool(dict, "ShowTimer", false);
        _Duration = TFUtils.LoadInt(dict, "Duration", 0);
        try
        {
            // The match ignores case, so "offer" and "Offer" both give Offer; an unknown name, or
            // anything else that throws here, falls back to None.
            _Type = (SidebarLinkType)Enum.Parse(typeof(SidebarLinkType), TFUtils.LoadString(dict, "Type"), true);
        }
        catch (Exception)
        {
            _Type = SidebarLinkType.None;
        }
        List<List<object>> schedules = TFUtils.TryLoadList<List<object>>(dict, "Schedules");
        List<Schedule> scheduleList = new List<Schedule>();
        foreach (List<object> scheduleData in schedules)
        {
            Schedule schedule = new Schedule();
            schedule.Populate(scheduleData);
            if (schedule.isValid())
                scheduleList.Add(schedule);
        }
        _Schedules = scheduleList.ToArray();
        // Reads _LinkUri, set earlier in this method, through GetUri, so this must stay after that
        // assignment.
        this.OfferId = this.GetOfferId();
        if (dict.ContainsKey("Locations"))
        {
            // The list is joined into one comma-separated string for DeserializeOfferLocations to
            // split again, so ["Home", "Map"] becomes "Home,Map". Each item must be a string or
            // the cast throws.
            string str = string.Empty;
            List<object> tmpResult = dict["Locations"] as List<object>;
            for (int i = 0; i < tmpResult.Count; i++)
            {
                if (i > 0)
                    str += ",";
                str += (string)tmpResult[i];
            }
            this.DeserializeOfferLocations(str);
        }
        if (dict.ContainsKey("Requirements"))
        {
            // If the value is not a Dictionary<string, object>, null is passed and
            // DeserializeOfferCondition leaves all condition maps empty.
            object tmpResult = dict["Requirements"] as Dictionary<string, object>;
            this.DeserializeOfferCondition(tmpResult);
        }
    }

    /// <summary>
    /// Fills Param at most once: only while it is still null, the link is an Offer and an offer id
    /// exists. A later change to OfferId does not replace a Param already loaded.
    /// </summary>
    private void SetOfferData()
    {
        if (this.Param == null)
        {
            if (this.Type == SidebarLinkType.Offer)
            {
                if (this.HasOfferId())
                {
                    OffersData tmpOfferData = OffersDataManager.Instance.GetData(this.OfferId, true);
                    this.Param = tmpOfferData;
                }
            }
        }
    }

    /// <summary>
    /// Reports the loaded offer's own IsActive; false when no OffersData could be loaded.
    /// </summary>
    private bool IsMagnetOfferActive()
    {
        if (this.Param == null)
        {
            this.SetOfferData();
        }
        if (this.Param != null)
        {
            OffersData offerData = this.Param as OffersData;
            if (offerData != null)
            {
                return offerData.IsActive();
            }
        }
        return false;
    }

    /// <summary>
    /// True only when Param holds an OffersData flagged as a magnet offer; loads Param first if
    /// needed.
    /// </summary>
    private bool IsMagnetOffer()
    {
        if (this.Param == null)
        {
            this.SetOfferData();
        }
        if (this.Param != null)
        {
            OffersData offerData = this.Param as OffersData;
            if (offerData != null)
            {
                return offerData.MagnetOffer;
            }
        }
        return false;
    }

    /// <summary>
    /// For a magnet offer the schedules are ignored and the offer decides. Otherwise the link is
    /// active if any schedule contains the time, so a link with no valid schedules is never active;
    /// checking a repeating schedule moves its dates, as described on Schedule.
    /// </summary>
    public bool IsActive(DateTime? currentTime = null)
    {
        if (currentTime == null)
        {
            currentTime = TFUtils.ServerTimeUtc;
        }
        if (this.Type == SidebarLinkType.Offer && this.IsMagnetOffer())
        {
            return this.IsMagnetOfferActive();
        }
        foreach (Schedule sch in _Schedules)
        {
            if (sch.isActive(currentTime.Value))
            {
                return true;
            }
        }
        return false;
    }

    /// <summary>
    /// Returns the earliest start among schedules active at the time, or null if none is. Because
    /// isActive runs first, a repeating schedule reports this week's start rather than the loaded
    /// one. Unlike IsActive, this does not consult magnet offers.
    /// </summary>
    public DateTime? GetActiveStart(DateTime? currentTime = null)
    {
        if (currentTime == null)
        {
            currentTime = TFUtils.ServerTimeUtc;
        }
        DateTime? earliestDate = null;
        foreach (Schedule sch in _Schedules)
        {
            if (sch.isActive(currentTime.Value))
            {
                if (!earliestDate.HasValue || sch.start < earliestDate.Value)
                    earliestDate = sch.start;
            }
        }
        return earliestDate;
    }

    /// <summary>
    /// For an Offer link whose OffersData loads, this returns the offer's expiration time without
    /// looking at schedules. Otherwise it returns the latest end among active schedules, or null.
    /// </summary>
    public DateTime? GetActiveEnd(DateTime? currentTime = null)
    {
        if (currentTime == null)
        {
            currentTime = TFUtils.ServerTimeUtc;
        }
        if (this.Type == SidebarLinkType.Offer)
        {
            if (this.Param == null)
            {
                this.SetOfferData();
            }
            if (this.Param != null)
            {
                OffersData offerData = this.Param as OffersData;
                return offerData.GetExpirationTime();
            }
        }
        DateTime? latestDate = null;
        foreach (Schedule sch in _Schedules)
        {
            if (sch.isActive(currentTime.Value))
            {
                if (!latestDate.HasValue || sch.end > latestDate.Value)
                    latestDate = sch.end;
            }
        }
        return latestDate;
    }

    public Uri GetUri()
    {
        // LinkUri is appended to a fixed scheme, so "dat.action.offer/x" becomes a URI whose host
        // is dat.action.offer, which GetOfferId depends on.
        return new Uri("whiplash://" + this.LinkUri);
    }

    /// <summary>
    /// Passes when the location's bits overlap OfferLocationConditions. For RewardedVideo links,
    /// the ad placement check replaces that result whenever the location has the Home or Map bit,
    /// with Home checked first, so the bitmask no longer matters there.
    /// </summary>
    public bool SupportsLocation(SidebarLinkLocation location)
    {
        bool isSupported = false;
        int intersection = OfferLocationConditions & (int)location;
        if (intersection > 0)
        {
            isSupported = true;
        }
        if (Type == SidebarLinkType.RewardedVideo)
        {
            if (((int)location & (int)SidebarLinkLocation.Home) > 0)
            {
                isSupported = GameSegmentationManager.Instance.IsAdvertPlacementActive(WPAdsPlacementType.Home);
            }
            else if (((int)location & (int)SidebarLinkLocation.Map) > 0)
            {
                isSupported = GameSegmentationManager.Instance.IsAdvertPlacementActive(WPAdsPlacementType.Map);
            }
        }
        return isSupported;
    }

    private void DeserializeOfferLocations(string _obj)
    {
        this.OfferLocationConditions = 0; // Reset the value to start adding on top of it, since this will no longer be `0` by default.
        string tmpResult = _obj;
        if (string.IsNullOrEmpty(tmpResult))
        {
            return;
        }
        // Names are trimmed and matched with case counting; an unknown name throws inside the try
        // and is skipped, so the mask holds only names that parsed. An empty string leaves the
        // mask at 0, after which only RewardedVideo links can still pass SupportsLocation.
        string[] aLocations = tmpResult.Split(',');
        foreach (string strLocation in aLocations)
        {
            string cleanLocationName = strLocation.Trim();
            if (!string.IsNullOrEmpty(cleanLocationName))
            {
                try
                {
                    SidebarLinkLocation location = (SidebarLinkLocation)Enum.Parse(typeof(SidebarLinkLocation), cleanLocationName);
                    this.OfferLocationConditions |= (int)location;
                }
                catch
                {
                }
            }
        }
    }

    /// <summary>
    /// Replaces all four condition maps, so they hold only what this call parses. The input maps a
    /// location name to a string such as "Era:a|b,Talent:3-7,GearLevel:5": commas separate
    /// conditions, a colon separates the type from its values, and bars separate values. Each value
    /// must be a string or the cast below throws.
    /// </summary>
    private void DeserializeOfferCondition(object _obj)
    {
        Dictionary<string, object> tmpResult = _obj as Dictionary<string, object>;
        this.OfferConditions = new Dictionary<string, Dictionary<string, List<string>>>();
        this.OfferSSConditions = new Dictionary<string, List<string>>();
        this.OfferTalentConditions = new Dictionary<string, MinMaxVal>();
        this.OfferGearLevelConditions = new Dictionary<string, MinMaxVal>();
        if (tmpResult != null)
        {
            string inputs = null;
            foreach (KeyValuePair<string, object> entry in tmpResult)
            {
                string tmpKey = entry.Key;
                if (string.IsNullOrEmpty(tmpKey))
                {
                    continue;
                }
                // Every non-empty key gets empty entries here even if none of its conditions
                // survive; FulfillsOfferRequirements treats empty lists and maps as no
                // restriction.
                this.OfferConditions[tmpKey] = new Dictionary<string, List<string>>();
                this.OfferSSConditions[tmpKey] = new List<string>();
                inputs = (string)entry.Value;
                string[] conditions = inputs.Split(',');
                foreach (string strCondition in conditions)
                {
                    if (string.IsNullOrEmpty(strCondition))
                    {
                        continue;
                    }
                    string[] conditionData = strCondition.Split(':');
                    // A condition without a colon has no values and is ignored.
                    if (conditionData.Length < 2)
                    {
                        continue;
                    }
                    string[] conditionValues = conditionData[1].Split('|');
                    switch (conditionData[0])
                    {
                        case "Location":
                            // A continue inside this switch moves on to the next condition string.
                            // Location conditions are skipped because the location bitmask comes
                            // only from the Locations entry in Populate.
                            continue;
                        case "SS_GROUP_ID":
                            foreach (string condition in conditionValues)
                            {
                                string cleanConditionID = condition.Trim();
                                if (!string.IsNullOrEmpty(cleanConditionID))
                                {
                                    // Only group IDs that SSGroupDataManager knows are kept;
                                    // unknown ones are dropped without notice.
                                    SSGroupData tmpSSGData = DataManager<SSGroupDataManager, SSGroupData>.Instance.GetData(cleanConditionID, false);
                                    if (tmpSSGData != null)
                                    {
                                        this.OfferSSConditions[tmpKey].Add(cleanConditionID);
                                    }
                                }
                            }
                            break;
                        case "Talent":
                            // Talent needs a "min-max" pair split on '-', so "3-7" stores 3 and 7.
                            // A single number has no dash and is skipped, and the parts are not
                            // trimmed.
                            conditionValues = conditionData[1].Split('-');
                            if (conditionValues.Length < 2)
                            {
                                continue;
                            }
                            this.OfferTalentConditions[tmpKey] = new MinMaxVal(conditionValues[0], conditionValues[1]);
                            continue;
                        case "GearLevel":
                            conditionValues = conditionData[1].Split('-');
                            if (conditionValues.Length == 1)
                            {
                                // A single gear level means an exact match: "5" is stored as min 5
                                // and max 5.
                                conditionValues = new string[] { conditionValues[0], conditionValues[0] };
                            }
                            else if(conditionValues.Length < 2)
                            {
                                continue;
                            }
                            this.OfferGearLevelConditions[tmpKey] = new MinMaxVal(conditionValues[0], conditionValues[1]);
                            continue;
                        case "Era":
                        default:
                            // Era and every other type name, such as Class, Rarity or Tier, land
                            // here. Each value is trimmed and kept only if EraAndStableDataManager
                            // returns data for it. The type is added only when at least one value
                            // survives, and Add throws if the same type appears twice for one key.
                            List<string> conditionList = new List<string>();
                            foreach (string condition in conditionValues)
                            {
                                string cleanConditionID = condition.Trim();
                                EraAndStableData tmpEraData = DataManager<EraAndStableDataManager, EraAndStableData>.Instance.GetData(cleanConditionID, false);
                                if (tmpEraData != null)
                                {
                                    conditionList.Add(cleanConditionID);
                                }
                            }
                            if (conditionList.Count > 0)
                            {
                                this.OfferConditions[tmpKey].Add(conditionData[0], conditionList);
                            }
                            break;
                    }
                }
            }
        }
    }

    /// <summary>
    /// Overrides the id taken from the URI; GetOffer uses the new id at once, but an OffersData
    /// already loaded into Param stays.
    /// </summary>
    public void SetOfferId(string _id)
    {
        this.OfferId = _id;
    }

    /// <summary>
    /// LocalPath starts with '/', so the first split element is empty and the id is the first path
    /// segment: "/abc/def" gives "abc". Any other host gives null, and an empty segment gives an
    /// empty id, which HasOfferId treats as no id.
    /// </summary>
    private string GetOfferId()
    {
        Uri tmpUri = this.GetUri();
        if (tmpUri.Host == "dat.action.offer")
        {
            string[] tmpPath = tmpUri.LocalPath.Split('/');
            if (tmpPath.Length > 1)
            {
                return tmpPath[1];
            }
        }
        return null;
    }

    public bool HasOfferId()
    {
        return !string.IsNullOrEmpty(this.OfferId);
    }

    /// <summary>
    /// Looks the offer up on every call instead of reusing Param; null when there is no offer id.
    /// </summary>
    public OffersData GetOffer()
    {
        return !this.HasOfferId() ? null : OffersDataManager.Instance.GetData(this.OfferId, true);
    }

    /// <summary>
    /// Checks only the conditions stored under this location's name and returns false at the first
    /// one the wrestler misses; conditions that are absent or empty pass. The order is SS group,
    /// Era, Class, Rarity, Tier, Talent range and GearLevel range, and the final true means every
    /// check present passed.
    /// </summary>
    public bool FulfillsOfferRequirements(WrestlerItem wrestler, SidebarLinkLocation location)
    {
        string tmpLocKey = location.ToString();
        bool fulfilled = false;
        if (this.OfferSSConditions.ContainsKey(tmpLocKey) && this.OfferSSConditions[tmpLocKey].Count > 0)
        {
            foreach (string tmpSSGID in this.OfferSSConditions[tmpLocKey])
            {
                // The wrestler's form group must equal one of the listed group IDs.
                if (tmpSSGID == wrestler.Form.GroupID)
                {
                    fulfilled = true;
                    break;
                }
            }
            if (!fulfilled)
            {
                return false;
            }
        }
        if (this.OfferConditions.ContainsKey(tmpLocKey) && this.OfferConditions[tmpLocKey].Count > 0)
        {
            if(this.OfferConditions[tmpLocKey].ContainsKey("Era"))
            {
                // Any one of the eras or stables linked to the wrestler's group is enough.
                EraAndStableData[] tmpEraLinks = WrestlerLinksDataManager.Instance.GetSSLinkList(wrestler.Form.GroupID);
                fulfilled = false;
                foreach (EraAndStableData tmpEraLink in tmpEraLinks)
                {
                    if (this.OfferConditions[tmpLocKey]["Era"].Contains(tmpEraLink.ID))
                    {
                        fulfilled = true;
                        break;
                    }
                }
                if (!fulfilled)
                {
                    return false;
                }

            }
            if (this.OfferConditions[tmpLocKey].ContainsKey("Class"))
            {
                fulfilled = false;
                foreach (string tmpClassID in this.OfferConditions[tmpLocKey]["Class"])
                {
                    if (tmpClassID == wrestler.GetClassData().ID)
                    {
                        fulfilled = true;
                        break;
                    }
                }
                if (!fulfilled)
                {
                    return false;
                }
            }
            if (this.OfferConditions[tmpLocKey].ContainsKey("Rarity"))
            {
                fulfilled = false;
                foreach (string tmpRarityID in this.OfferConditions[tmpLocKey]["Rarity"])
                {
                    if (tmpRarityID == wrestler.GetRarityData().ID)
                    {
                        fulfilled = true;
                        break;
                    }
                }
                if (!fulfilled)
                {
                    return false;
                }
            }
            if (this.OfferConditions[tmpLocKey].ContainsKey("Tier"))
            {
                fulfilled = false;
                foreach (string tmpTierID in this.OfferConditions[tmpLocKey]["Tier"])
                {
                    if (tmpTierID == wrestler.GetTierData().ID)
                    {
                        fulfilled = true;
                        break;
                    }
                }
                if (!fulfilled)
                {
                    return false;
                }
            }
        }
        if (this.OfferTalentConditions.ContainsKey(tmpLocKey))
        {
            fulfilled = false;
            // Both bounds are inclusive: with "3-7", talent 3 and talent 7 pass and 8 fails.
            if (wrestler.Talent >= Convert.ToInt32(this.OfferTalentConditions[tmpLocKey].MinVal))
            {
                if (wrestler.Talent <= Convert.ToInt32(this.OfferTalentConditions[tmpLocKey].MaxVal))
                {
                    fulfilled = true;
                }
                else
                {
                    return false;
                }
            }
            else
            {
                return false;
            }
        }
        if (this.OfferGearLevelConditions.ContainsKey(tmpLocKey))
        {
            fulfilled = false;
            // Same inclusive range test as Talent, applied to gear level; a single stored level
            // such as 5 accepts only 5.
            if (wrestler.GearLevel >= Convert.ToInt32(this.OfferGearLevelConditions[tmpLocKey].MinVal))
            {
                if (wrestler.GearLevel <= Convert.ToInt32(this.OfferGearLevelConditions[tmpLocKey].MaxVal))
                {
                    fulfilled = true;
                }
                else
                {
                    return false;
                }
            }
            else
            {
                return false;
            }
        }
        return true;
    }
}
