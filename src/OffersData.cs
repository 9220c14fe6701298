/*
 * Loads store offers from server dictionaries and decides which offers are shown, when their
 * timers run and how they are ordered. OffersData turns one dictionary into rewards, store text,
 * stock, a date window or schedules, magnet and limited-time timer data, and an offer type.
 * IsActive combines the date window, stock, timer and the server segmentation list into one
 * visibility answer, and Priority with CompareTo orders offers for display. OffersDataManager
 * rebuilds its database in SetOffers and then calls CheckOffers, which starts timers for newly
 * listed offers and resets expired ones through server operations; GetOfferList filters and sorts
 * offers for a screen. OffersManager requests offers once the multiplayer layer is unblocked,
 * refreshes the HUD and store on success, and repeatedly pushes analytics user attributes on a
 * timer.
 */
using System;
using System.Collections;
using System.Collections.Generic;
using System.Globalization;
using System.IO;
using MisaFen;
using UnityEngine;

/// <summary>
/// Offers sort by ascending Priority value through CompareTo, so List.Sort puts the lowest value
/// first and pushes seen offers back by the seen-offer drop count.
/// </summary>
public class OffersData : LoadableData, IComparable<OffersData>
{
    /// <summary>
    /// Populate always prefixes this with the advertisement folder path, so an empty Prefab key
    /// still yields the bare folder path rather than an empty string.
    /// </summary>
    protected String prefab;
    protected String hardCurrencyPackageID;
    /// <summary>
    /// Key that the EventCarousel property resolves lazily through EventCarouselDataManager.
    /// </summary>
    protected String _EventCarousel_ID;

    //set to true to have the system just click the image
    protected bool mAutoClickBuyButton = false;

    //primary rewards
    public RewardEntry[] bonuses { get; private set; }

    //sidebar rewards (gifts)
    public RewardEntry[] gifts { get; private set; }

    //limited quantity data
    protected Int32 stock;
    protected int stockMax;
    bool showStock;
    bool featured;

    /// <summary>
    /// Should this offer appear in the store's Offers tab?
    /// </summary>
    public bool ShowInStore { get; private set; }

    /// <summary>
    /// Null unless the dictionary has a schedules key; when set, each UpdateSchedule copies the
    /// first active schedule over StartDate and EndDate.
    /// </summary>
    protected SidebarLinkData.Schedule[] _Schedules;
    /// <summary>
    /// Cache filled on the first read of EventCarousel.
    /// </summary>
    protected EventCarouselData _EventCarousel;

    public OffersData()
    {
    }

    /// <summary>
    /// Missing keys fall back to defaults, but a badly formatted date, gift count or schedule entry
    /// can still throw out of this method.
    /// </summary>
    public override void Populate(Dictionary<string, object> dict)
    {
        ID = TFUtils.LoadString(dict, "OffersID", string.Empty);
        prefab = @"UI/Advertisements/" + TFUtils.LoadString(dict, "Prefab", String.Empty);
        hardCurrencyPackageID = TFUtils.LoadString(dict, "HardCurrencyPackageID", String.Empty);
        _EventCarousel_ID = TFUtils.LoadString(dict, "EventCarousel_ID", String.Empty);

        //not sure this is used right now
        //--------------------------------
        stock = TFUtils.LoadInt(dict, "StockQuantity", 0);
        stockMax = TFUtils.LoadInt(dict, "StockMax", 0);
        showStock = TFUtils.LoadBool(dict, "ShowStock", false);
        ShowInStore = TFUtils.LoadBool(dict, "ShowInStore", true);
        featured = TFUtils.LoadBool(dict, "Featured", false);
        //--------------------------------

        //load bonus rewards
        List<RewardEntry> entries = new List<RewardEntry>();

        // Bonus keys are numbered from 1 (Bonus1, BonusName1, BonusIcon1, BonusCount1) and reading
        // stops at the first missing or empty BonusN, so keys Bonus1 and Bonus3 without Bonus2
        // load only the first bonus.
        int index = 1;
        String bonus = TFUtils.LoadString(dict, "Bonus" + index, String.Empty);

        while (bonus != String.Empty)
        {
            String bonusName = TFUtils.LoadString(dict, "BonusName" + index, String.Empty);
            // This local shadows the prefab field and holds only the icon of the current bonus.
            String prefab = TFUtils.LoadString(dict, "BonusIcon" + index, String.Empty);
            // BonusCountN defaults to -1 when absent and is passed to CreateRewardEntry unchanged.
            int count = TFUtils.LoadInt(dict, "BonusCount" + index, -1);

            // A throw or a null from CreateRewardEntry drops only this bonus; the loop still moves
            // on to the next index.
            try
            {
                RewardEntry e = CreateRewardEntry(bonus, bonusName, prefab, count);
                if (e != null)
                    entries.Add(e);
            }
            catch
            {

            }

            index++;
            bonus = TFUtils.LoadString(dict, "Bonus" + index, String.Empty);
        }

        // Always assigned, possibly empty, which lets ContainsItemID loop over bonuses without a
        // null check after Populate.
        bonuses = entries.ToArray();

        // process gifts
        if (dict.ContainsKey("Gifts"))
        {
            // Gift keys are reward identifiers and values are counts; the entries list is reused
            // after Clear. Unlike the bonus loop, a throw from Convert.ToInt32 or
            // CreateRewardEntry is not caught here. Without a Gifts key, gifts stays null.
            Dictionary<string, object> giftDict = TFUtils.LoadDict(dict, "Gifts");
            entries.Clear();
            foreach (KeyValuePair<string, object> entry in giftDict)
            {
                RewardEntry e = CreateRewardEntry(entry.Key, Convert.ToInt32(entry.Value));
                if (e != null)
                    entries.Add(e);
            }
            gifts = entries.ToArray();
        }

        // Store data
        this.StoreItemName = TFUtils.LoadLocalizedString(dict, "StoreItemName", String.Empty);
        this.StoreItemTagline = TFUtils.LoadLocalizedString(dict, "StoreItemTagline", String.Empty);
        this.StoreItemDescription = TFUtils.LoadLocalizedString(dict, "StoreItemDescription", String.Empty);
        this.StoreItemImage = TFUtils.LoadString(dict, "StoreItemImage", String.Empty);

        // Expiration Dates
        {
            // Dates are parsed with the invariant culture so the authored format does not depend
            // on device locale; when a key is absent the property keeps its prior value.
            var start = TFUtils.LoadString(dict, "StartDate", String.Empty);
            if (!String.IsNullOrEmpty(start))
                this.StartDate = DateTime.Parse(start, CultureInfo.InvariantCulture);

            var end = TFUtils.LoadString(dict, "EndDate", String.Empty);
            if (!String.IsNullOrEmpty(end))
                this.EndDate = DateTime.Parse(end, CultureInfo.InvariantCulture);
        }

        //handle schedule loading
        _Schedules = null;
        {
            var schedKey = "schedules";
            if (dict.ContainsKey(schedKey))
            {
                var vals = TFUtils.TryLoadList<List<object>>(dict, schedKey);
                List<SidebarLinkData.Schedule> scheds = new List<SidebarLinkData.Schedule>();

                foreach (var v in vals)
                {
                    SidebarLinkData.Schedule sched = new SidebarLinkData.Schedule();
                    sched.Populate(v);

                    // Invalid schedules are dropped; if none survive, _Schedules is an empty array
                    // rather than null and the authored dates stay in effect.
                    if (sched.isValid())
                        scheds.Add(sched);
                }

                _Schedules = scheds.ToArray();
                UpdateSchedule();
            }

            //pull magnet offer data
            _Priority = TFUtils.LoadInt(dict, "Priority", int.MaxValue);
            DurationInMin = TFUtils.LoadInt(dict, "Duration", 0);
            // IsClicked defaults to true, so an offer counts as new only when the server
            // explicitly sends false.
            bool interacted = TFUtils.LoadBool(dict, "IsClicked", true);
            NewOffer = !interacted;
            MagnetOffer = TFUtils.LoadBool(dict, "Magnet", false);

            //load persisted cash offer data
            {
                long persistedOfferTime = 0L;

                // SeenTime and LastPurchaseTime hold seconds since the Unix epoch, with 0 meaning
                // never; for example 86400 becomes one day after the epoch.
                persistedOfferTime = TFUtils.LoadUint(dict, "SeenTime", 0);
                if (persistedOfferTime > 0)
                {
                    DateTime interactedValueToUse = new DateTime(1970, 1, 1);
                    interactedValueToUse = interactedValueToUse.AddSeconds(persistedOfferTime);
                    // A loaded seen time means the expiry timer is already running;
                    // SetInteractedTime will not overwrite it.
                    OfferInteractedDate = interactedValueToUse;
                }

                persistedOfferTime = TFUtils.LoadUint(dict, "LastPurchaseTime", 0);
                if (persistedOfferTime > 0)
                {
                    DateTime lastPurchaseToUse = new DateTime(1970, 1, 1);
                    lastPurchaseToUse = lastPurchaseToUse.AddSeconds(persistedOfferTime);
                    OfferLastPurchaseDate = lastPurchaseToUse;
                }
            
                // An offer is limited-time exactly when its Duration in minutes is positive.
                LimitedTimeOffer = DurationInMin > 0;
            }

            try
            {
                // Matched case-insensitively; a missing or unknown OfferType string makes
                // Enum.Parse throw, and the catch falls back to Standard.
                OfferType = (OfferTypeEnum)Enum.Parse(typeof(OfferTypeEnum), TFUtils.LoadString(dict, "OfferType"), ignoreCase: true);
            }
            catch (Exception)
            {
                OfferType = OfferTypeEnum.Standard;
            }
        }
    }

    /// <summary>
    /// Only item rewards are matched, because entries with a null ItemRewarded are skipped; bonuses
    /// are searched before gifts and the first match returns true. Call only after Populate, since
    /// bonuses is null before it.
    /// </summary>
    public bool ContainsItemID(string _targetId)
    {
        // find item IDs only
        foreach (RewardEntry entry in this.bonuses)
        {
            if (entry.ItemRewarded != null && entry.ItemRewarded.GetItemID() == _targetId)
                return true;
        }

        if (this.gifts != null)
        {
            foreach (RewardEntry entry in this.gifts)
            {
                if (entry.ItemRewarded != null && entry.ItemRewarded.GetItemID() == _targetId)
                    return true;
            }
        }

        return false;
    }

    /// <summary>
    /// The first schedule active at server time wins; when none is active, StartDate and EndDate
    /// keep whatever was last set, either by an earlier schedule or by the authored dates.
    /// </summary>
    public void UpdateSchedule()
    {
        if (_Schedules != null)
        {
            var now = TFUtils.ServerTimeUtc;
            foreach (var sched in _Schedules)
            {
                if (sched.isActive(now))
                {
                    this.StartDate = sched.start;
                    this.EndDate = sched.end;
                    break;
                }
            }
        }
    }

    /// <summary>
    /// A running limited-time timer takes precedence: seen at 10:00 with Duration 30 expires at
    /// 10:30. Otherwise the schedule is refreshed and EndDate returned, but only when EndDate was
    /// already set before that refresh.
    /// </summary>
    public DateTime? GetExpirationTime()
    {
        if (LimitedTimeOffer && OfferInteractedDate != null)
        {
            return OfferInteractedDate.Value.AddMinutes(DurationInMin);
        }
        else if (EndDate != null)
        {
            UpdateSchedule();
            return EndDate;
        }
        else
            return null;
    }

    /// <summary>
    /// StoreMain.GetTimeLeft splits the remaining time into parts that are rebuilt into seconds;
    /// for example 1 day, 2 hours, 3 minutes and 4 seconds give 93784. With no timer and no end
    /// date, StoreMain computes the value from the offer itself.
    /// </summary>
    public double GetTimeLeftInSec()
    {
        if (LimitedTimeOffer && OfferInteractedDate != null)
        {
            var endDate = OfferInteractedDate.Value.AddMinutes(DurationInMin);
            int day, hour, min, sec;
            StoreMain.GetTimeLeft(endDate, out day, out hour, out min, out sec);
            TimeSpan timeSpan = new TimeSpan(day, hour, min, sec);

            return timeSpan.TotalSeconds;
        }
        else
        {
            UpdateSchedule();

            if (EndDate != null)
            {
                int day, hour, min, sec;
                StoreMain.GetTimeLeft(EndDate.Value, out day, out hour, out min, out sec);
                TimeSpan timeSpan = new TimeSpan(day, hour, min, sec);

                return timeSpan.TotalSeconds;
            }
            else
            {
                double totalSeconds;
                StoreMain.GetTimeLeft(this, out totalSeconds);

                return totalSeconds;
            }
        }
    }


    public string Title
    {
        get
        {
            // Empty when no carousel could be resolved; otherwise the carousel's title key is
            // localized.
            return EventCarousel == null ? string.Empty : LORNETIALocalization.Get(EventCarousel.Title);
        }
    }
    public string Description
    {
        get
        {
            return EventCarousel == null ? string.Empty : LORNETIALocalization.Get(EventCarousel.Description);
        }
    }
    public EventCarouselData EventCarousel
    {
        get
        {
            // A null result from the lookup is not cached, so the lookup repeats on every read
            // until it finds data.
            if (_EventCarousel == null)
            {
                _EventCarousel = DataManager<EventCarouselDataManager, EventCarouselData>.Instance.GetData(_EventCarousel_ID, true);
            }

            return _EventCarousel;
        }
    }

    public String            Prefab				{ get { return this.prefab; } }

    public String			 HardCurrencyPackageID	{ get { return hardCurrencyPackageID;  } set { hardCurrencyPackageID = value; } }

    public int               Stock              { get { return this.stock; }    set { this.stock = value; } }
    public int               StockMax           { get { return this.stockMax; } set { this.stockMax = value; } }
    public bool              ShowStock          { get { return this.showStock; } set { this.showStock = value; } }
    public bool              Featured           { get { return this.featured; } set { this.featured = value; } }
    public void              DecrementStock()
    {
        // Stock has no lower bound here; once it reaches 0, IsActive and the manager's filter
        // treat the offer as unavailable.
        stock--;
    }

    public RewardEntry[]     Bonuses            { get { return this.bonuses; } }

    public String            EventCarouselID    { get { return _EventCarousel_ID; } }

    public String            StoreItemName        { get; private set; }
    public String            StoreItemTagline     { get; private set; }
    public String            StoreItemDescription { get; private set; }
    public String            StoreItemImage       { get; private set; }

    public DateTime?         StartDate          { get; private set; }
    public DateTime?         EndDate            { get; private set; }

    public OfferTypeEnum     OfferType { get; private set; }
    public bool              MagnetOffer { get; private set; }
    public bool              LimitedTimeOffer { get; private set; }

    /// <summary>
    /// The higher the value, the lesser the priority
    /// </summary>
    public int _Priority { get; private set; } 

    /// <summary>
    /// The higher the value, the lesser the priority
    /// </summary>
    public int Priority { get { return OfferInteractedDate != null ? _Priority + MiscParams.OfferPriorityDropCountWhenSeen : _Priority; } }

    public int DurationInMin { get; private set; }

    public bool NewOffer { get; private set; }
    public DateTime? OfferInteractedDate { get; private set; }// expire timer starts only when this has value
    public DateTime? OfferLastPurchaseDate { get; private set; }

    public bool AutoClickBuyButton { get { return this.mAutoClickBuyButton; } set { mAutoClickBuyButton = value; } }

    #region Magnet offer interactions
    /// <summary>
    /// Being seen and having a started timer are the same state, so this and IsOfferTimerStarted
    /// always agree.
    /// </summary>
    public bool IsOfferInteracted()
    {
        return OfferInteractedDate != null;
    }
    public bool IsOfferTimerStarted()
    {
        return OfferInteractedDate != null;
    }
    public void SetInteractedTime()
    {
        // Only the first call sets the time, so showing the offer again does not restart its
        // expiry timer.
        if (OfferInteractedDate == null)
        {
            OfferInteractedDate = TFUtils.ServerTimeUtc;
        }
    }
    public void SetLastPurchasedTime()
    {
        OfferLastPurchaseDate = TFUtils.ServerTimeUtc;
    }
    public void SetOfferClicked()
    {
        // Local flag only; OffersDataManager.OfferInteracted sends the click to the server before
        // calling this.
        NewOffer = false;
    }
    #endregion





    /// <summary>
    /// Indicates that this offer should be presented at this time.
    /// </summary>
    /// <returns></returns>
    public bool IsActive()
    {
        // The schedule is refreshed first so the date checks below use the window that is current
        // now.
        UpdateSchedule();

        var _serverTime = TFUtils.ServerTimeUtc;
        // A missing date counts as 0 ticks, which passes its check, so an offer with no dates is
        // in range whenever stock is positive.
        var startTicks = StartDate.HasValue ? (_serverTime - StartDate.Value).Ticks : 0;
        var endTicks = EndDate.HasValue ? (_serverTime - EndDate.Value).Ticks : 0;

        //first, we figure out if it matches a date range
        bool isActive = startTicks >= 0 && endTicks <= 0 && stock > 0;

        // IDs the server segmentation currently lists for this player; in-range offers without a
        // running timer must appear here to stay active.
        var serverOffers = GameSegmentationManager.Instance.allOfferIds;

        if (stock > 0)
        {
            //if the offer isn't within a date range and its magnetic, it may still be active.
            if (isActive == false && MagnetOffer == true)
            {
                // A magnet offer outside its window is active only while its timer runs: seen at
                // 12:00 with Duration 60 it stays active through 13:00, and an unseen magnet offer
                // stays inactive.
                if (OfferInteractedDate != null)
                {
                    var startTime = OfferInteractedDate.Value;
                    var endTime = startTime + new TimeSpan(0, DurationInMin, 0);

                    endTicks = (_serverTime - endTime).Ticks;
                    isActive = endTicks <= 0;
                }
            }
            // otherwise, if the date range is valid
            //  and the offer is in the 'server segmented' list,
            //  we keep it active.
            else if (isActive == true)
            {
                // Inside the window, a running limited-time timer decides alone and ignores
                // segmentation; an unstarted limited-time offer and any other offer must be listed
                // by the server.
                if (LimitedTimeOffer == true)
                {
                    if (OfferInteractedDate != null)
                    {
                        var endTime = OfferInteractedDate.Value.AddMinutes(DurationInMin);
                        endTicks = (_serverTime - endTime).Ticks;

                        isActive = endTicks <= 0;
                    }
                    else
                    {
                        // If the offer is limited-time but it's not
                        // started yet, we should still be able to see the list.
                        if (serverOffers.Contains(this.ID) == false)
                        {
                            isActive = false;
                        }
                    }
                }
                else if (serverOffers.Contains(this.ID) == false)
                {
                    // An in-range offer that is not limited-time is hidden when the server
                    // segmentation list leaves it out.
                    isActive = false;
                }
            }
        }

        return isActive;
    }

    //if we need the actual offer start/end time - check to see if those have been authored.  If this returns false, _start and _end are null
    public bool GetStartEndTime(out DateTime? _start, out DateTime? _end)
    {
        // Both outputs stay null unless the offer is active. Unlike IsActive, segmentation is not
        // checked and a non-magnet limited-time timer does not shorten the window.
        _start = null;
        _end = null;

        UpdateSchedule();

        var _serverTime = TFUtils.ServerTimeUtc;
        var startTicks = StartDate.HasValue ? (_serverTime - StartDate.Value).Ticks : 0;
        var endTicks = EndDate.HasValue ? (_serverTime - EndDate.Value).Ticks : 0;

        //first, we figure out if it matches a date range
        bool isActive = startTicks >= 0 && endTicks <= 0 && stock > 0;
        if (isActive)
        {
            _start = StartDate;
            _end = EndDate;
        }

        //if the offer isn't within a date range and its magnetic, it may still be active.
        if (isActive == false && MagnetOffer == true)
        {
            // Stock is checked again because the in-range result above may have been false only
            // for lack of stock.
            if (OfferInteractedDate != null && stock > 0)
            {
                var endTime = OfferInteractedDate.Value.AddMinutes(DurationInMin);

                endTicks = (_serverTime - endTime).Ticks;
                isActive = endTicks <= 0;

                if (isActive)
                {
                    // For a running magnet timer the reported window is the seen time through seen
                    // time plus Duration.
                    _start = OfferInteractedDate;
                    _end = endTime;
                }
            }
        }

        return isActive;
    }


    //this returns the max time (and remaining time) in seconds the timer should display, or -1 where a date is missing
    public static void GetOfferTimes(DateTime? startDate, DateTime? endDate, out int timeInitial, out int timeRemaining)
    {
        // Both outputs default to -1 when their dates are missing, and negative spans clamp to 0;
        // start 10:00, end 12:00 and server time 11:30 give 7200 and 1800.
        timeInitial = -1;
        timeRemaining = -1;

        if (startDate != null && endDate != null)
        {
            TimeSpan timeRemainingTimespan = endDate.Value - startDate.Value;
            timeInitial = (int)timeRemainingTimespan.TotalSeconds;
            if (timeInitial < 0)
                timeInitial = 0;
        }

        if (endDate != null)
        {
            DateTime serverTime = TFUtils.ServerTimeUtc;
            TimeSpan _time_remaining = endDate.Value - serverTime;
            timeRemaining = (int)_time_remaining.TotalSeconds;
            if (timeRemaining < 0)
                timeRemaining = 0;
        }
    }

    /// <summary>
    /// Indicates that this offer should be visually presented to the user at this time.
    /// </summary>
    public bool IsFullyActive()
    {
        // Magnet offers rely on IsActive alone; other offers must also pass the player's
        // contract-offer validity and the segmentation manager's check.
        if (MagnetOffer)
            return IsActive();

        return IsActive() &&
            PlayerInfoScript.Instance.SaveData.PlayerData.ValidCashContractOffers.IsOfferValid(this) &&
            GameSegmentationManager.Instance.IsOfferActive(this.ID);
    }

    public String GetFeaturedItem()
    {
        //find first featured item (first bonus that is an item? kind of weak)
        if (bonuses != null && bonuses.Length >= 1 && bonuses[0] != null && bonuses[0].ItemRewarded != null)
            return bonuses[0].rewardAsString;

        return hardCurrencyPackageID;
    }

    public void SendAnalytics(
        WPAnalyticsManager.ProposalLocationType _loc,
        int _index,
        WPAnalyticsManager.ProposalActionType _action,
        string _context)
    {
        DateTime? start_time;
        DateTime? end_time;

        this.GetStartEndTime(out start_time, out end_time);

        // Limited-time offers report DurationInMin * 60 as the maximum, for example 30 minutes
        // gives 1800, even when GetStartEndTime returned nulls; other offers use their window
        // length.
        int timer_max = 0;
        int timer_remaining = 0;

        //start_time, end_time come back null if the offer is segmented and magnetic
        if (!LimitedTimeOffer && (end_time == null || start_time == null))
        {
            timer_max = int.MaxValue;
            timer_remaining = int.MaxValue;
        }
        else
        {
            if (LimitedTimeOffer)
            {
                timer_max = DurationInMin * 60;
            }
            else
            {
                // Both casts rely on non-null times, which the first branch ensures for offers
                // that are not limited-time.
                TimeSpan timerTime = (DateTime)end_time - (DateTime)start_time;
                timer_max = (int)timerTime.TotalSeconds;
            }

            // Fractional seconds are truncated by the cast.
            timer_remaining = (int)GetTimeLeftInSec();
        }

        var proposalContext = new WPAnalyticsManager.ProposalContext(_loc, _context);
        WPAnalyticsManager.Instance.TrackProposal_Offer(
            this,
            proposalContext,
            _action,
            _index,
            this.StoreItemTagline,
            this.StoreItemDescription,
            timer_max,
            timer_remaining
        );
    }

    #region IComparable

    public int CompareTo(OffersData other)
    {
        // A null other offer makes this one sort first.
        if (other == null)
            return -1;

        return this.Priority.CompareTo(other.Priority);
    }

    #endregion
}

/// <summary>
/// Offer data comes only from the server through SetOffers, since local JSON is disabled.
/// </summary>
public class OffersDataManager : DataManager<OffersDataManager, OffersData>
{
    public const string STORE_BADGE_COUNT = "STORE_BADGE_COUNT";

    public OffersDataManager()
    {
        AllowedToUseLocalJSON = false;
        // Loads after store data so package IDs can be checked against it in IsOfferActive.
        AddDependency(DataManager<StoreDataManager, StoreData>.Instance);    //generated by server
    }

    protected override string BuildFilePath()
    {
        return Path.Combine("Blueprints", "db_Offers.json");
    }

    /// <summary>
    /// Requested IDs are taken in order, then any active magnet offers not already taken are
    /// appended; used_ids prevents duplicates before the list is sorted by Priority. Each call also
    /// sends offer analytics and restarts the attribute push timer.
    /// </summary>
    public List<OffersData> GetOfferList(int _location_flag, string[] _ids)
    {
        var offers_to_show = new List<OffersData>();
        var used_ids = new List<string>();

        //pull all given offers
        for (int i = 0; i < _ids.Length; ++i)
        {
            // GetData may return null for an unknown ID, which IsOfferActive rejects.
            var offer = DataManager<OffersDataManager, OffersData>.Instance.GetData(_ids[i]);
            if (IsOfferActive(offer, used_ids))
            {
                offers_to_show.Add(offer);
                used_ids.Add(offer.ID);
            }
        }

        //check for magnet offers not listed
        foreach (var offer in DataManager<OffersDataManager, OffersData>.Instance.DatabaseArray)
        {
            if (!offer.MagnetOffer)
                continue;

            if (IsOfferActive(offer, used_ids))
            {
                offers_to_show.Add(offer);
                used_ids.Add(offer.ID);
            }
        }

        // List.Sort is not stable, so offers with equal Priority may change order between calls.
        offers_to_show.Sort();

        WPAnalyticsManager.Instance.TrackLeanPlumSeenOffer(false);
        WPAnalyticsManager.Instance.TrackLeanPlumPurchasedOffer(false);
        WPAnalyticsManager.Instance.TrackLeanPlumOfferStock(true);

        OffersManager.Instance.Start_LeanplumUserAttributePush_Process();

        return offers_to_show;
    }

    /// <summary>
    /// Checks run from cheapest to most involved: null, already used, missing or unknown package,
    /// no stock, player contract validity, and finally the offer's own IsActive.
    /// </summary>
    private bool IsOfferActive(OffersData _data, List<string> _used)
    {
        if (_data == null)
            return false;

        if (_used.Contains(_data.ID))
            return false;

        //no package assigned
        if (string.IsNullOrEmpty(_data.HardCurrencyPackageID))
            return false;

        //bad package?!?!?
        if (!DataManager<StoreDataManager, StoreData>.Instance.ContainsKey(_data.HardCurrencyPackageID))
            return false;

        //Expected to be set by the server!
        if (_data.Stock <= 0)
            return false;

        //Invalid timespan for segmentation of this offer
        if (!PlayerInfoScript.Instance.SaveData.PlayerData.ValidCashContractOffers.IsOfferValid(_data))
            return false;

        //check globally (inside offer) for time specs - cancels segmentation
        if (!_data.IsActive())
            return false;

        return true;
    }

    /// <summary>
    /// Rebuilds both collections from the server list. With duplicate IDs, every entry stays in
    /// DatabaseArray but only the first reaches the Database dictionary.
    /// </summary>
    public void SetOffers(List<object> offers)
    {
        Database.Clear();
        DatabaseArray.Clear();

        foreach (var obj in offers)
        {
            var offer = new OffersData();
            offer.SetParent(this);
            offer.Populate(obj as Dictionary<string, object>);

            DatabaseArray.Add(offer);

            if (!Database.ContainsKey(offer.ID))
            {
                Database.Add(offer.ID, offer);
            }
        }

        if (Singleton<StackCountManager>.HasInstance)
        {
            // This badge value is provisional: CheckOffers may start timers and add to the stored
            // badge count, and the final line overwrites the display with that stored count.
            StackCountManager.Instance.Set(StackCountType.Stack_StoreOffer,
                    StoreMain.GetNewOfferStackCount(15));
        }

        // Must run after both collections are filled, since it walks DatabaseArray.
        CheckOffers();

        // Offer contents are tracked only when a LORNETIAAnalyticsManager instance exists.
        if (Singleton<LORNETIAAnalyticsManager>.HasInstance)
        {
            WPAnalyticsManager.Instance.TrackOfferContents(DatabaseArray);
        }

        if (Singleton<StackCountManager>.HasInstance)
            StackCountManager.Instance.Set(StackCountType.Stack_StoreOffer, GetOfferBadgeCount());
    }

    /// <summary>
    /// Used to update the server data after a purchase is made, allowing us to update the rest of the display after the purchase without forcing all the other offers to be updated(so they won't disappear after being bought).
    /// </summary>
    /// <param name="offerID"></param>
    public void DecrementStock(string offerID)
    {
        // Unknown IDs are ignored. OffersData is a class, so the stock change is already visible
        // in both collections and the writes store the same reference back.
        if (Database.ContainsKey(offerID))
        {
            OffersData offer = Database[offerID];
            offer.DecrementStock();

            //update database
            Database[offerID] = offer;
            DatabaseArray[GetIndex(Database[offerID])] = offer;

            if (Singleton<LORNETIAAnalyticsManager>.HasInstance)
            {
                WPAnalyticsManager.Instance.TrackOfferContents(new List<OffersData> { offer });
            }
        }
    }
    public void CheckOffers()
    {
        // Nothing happens until segmentation has loaded, because server_offers decides both lists
        // below.
        if (!DetachedSingleton<GameSegmentationManager>.Instance.IsInitialized)
            return;

        // segment cash contract offers by config
        var expired_offers = new List<string>();

        var new_offers = new List<string>();
        var server_offers = GameSegmentationManager.Instance.allOfferIds;

        foreach (OffersData offer in DataManager<OffersDataManager, OffersData>.Instance.DatabaseArray)
        {
            bool is_offer_active = offer.IsActive();

            // Active, unseen and listed by the server means new: its timer starts and it adds to
            // the badge.
            if (is_offer_active == true && offer.IsOfferTimerStarted() == false && server_offers.Contains(offer.ID))
            {
                new_offers.Add(offer.ID);
            }

            // Only inactive offers the server no longer lists are reset; an inactive offer still
            // listed is left alone.
            if (is_offer_active == false && server_offers.Contains(offer.ID) == false)
            {
                expired_offers.Add(offer.ID);
            }
        }

        if (expired_offers.Count > 0)
        {
            ResetOfferState(expired_offers);
        }

        if (new_offers.Count > 0) // start timer
        {
            OfferTimerStart(new_offers);
        }
    }

    public void ResetAllExpiredOffers()
    {
        // Unlike CheckOffers, every inactive offer is reset regardless of the server list, and
        // only when a session exists.
        if (Singleton<SessionManager>.Instance.theSession == null)
            return;

        var expired_offers = new List<string>();
        foreach (OffersData offer in DataManager<OffersDataManager, OffersData>.Instance.DatabaseArray)
        {
            if (offer.IsActive() == false)
            {
                expired_offers.Add(offer.ID);
            }
        }

        if (expired_offers.Count > 0)
        {
            ResetOfferState(expired_offers);
        }
    }

    public void ResetOfferState(List<string> _IDs)
    {
        // Nothing is sent for an empty list or while the dev skin is active.
        if (_IDs == null || _IDs.Count == 0 || Singleton<UIManager>.Instance.DevSkin_Active)
            return;

        TFServerOp op = Multiplayer.Multiplayer.ResetOffersState(Singleton<SessionManager>.Instance.theSession, _IDs);
        op.Execute();
    }

    public void OfferInteracted(OffersData _o) // update the state to server
    {
        if (_o == null)
            return;

        // The click is sent to the server only while the offer is new; after SetOfferClicked later
        // calls do nothing.
        if (_o.NewOffer == true)
        {
            TFServerOp op = Multiplayer.Multiplayer.StoreOffersState(Singleton<SessionManager>.Instance.theSession,
                new List<string>() { _o.ID }, new List<bool>() { true });

            op.Execute();

            _o.SetOfferClicked();
        }
    }

    /// HUD 'badge' number setting, which is driven by server-set value or based on reception of new offers from the server
    public void SetOfferBadgeCount(int _count)
    {
        // The stored count accumulates while the display shows only _count: stored 2 followed by a
        // call with 3 stores 5 but displays 3 until SetOffers shows the stored value.
        PlayerInfoScript.Instance.SaveData.PlayerData.AccumulateExperience(STORE_BADGE_COUNT, _count);   //acc reqd if setting count multiple times to add them all (unlikely)

        if (Singleton<StackCountManager>.HasInstance)
            StackCountManager.Instance.Set(StackCountType.Stack_StoreOffer, _count);
    }

    public int GetOfferBadgeCount()
    {
        return PlayerInfoScript.Instance.SaveData.PlayerData.GetAccumulatedExperience(STORE_BADGE_COUNT);
    }

    public void ClearOfferBadgeCount()
    {
        // Resets both the stored count and the displayed badge to zero.
        PlayerInfoScript.Instance.SaveData.PlayerData.SetExperience(STORE_BADGE_COUNT, 0);

        if (Singleton<StackCountManager>.HasInstance)
            StackCountManager.Instance.Set(StackCountType.Stack_StoreOffer, 0);
    }

    public void OfferTimerStart(List<string> _oid_list)
    {
        var id_list = new List<string>();
        var state_list = new List<bool>();

        foreach (var oid in _oid_list)
        {
            var o = DataManager<OffersDataManager, OffersData>.Instance.GetData(oid);
            // Unknown offers and offers whose timer already runs are skipped, so a repeated ID is
            // sent once.
            if (o == null || o.IsOfferTimerStarted())
                continue;

            id_list.Add(oid);
            // The state flag sent is true when the player has already clicked the offer.
            state_list.Add(!o.NewOffer);
            // Marks the offer seen locally so its expiry timer starts now and Priority adds the
            // seen drop.
            o.SetInteractedTime();
        }

        if (id_list.Count > 0)
        {
            // The badge grows by the number of timers actually started, and one server operation
            // carries all of them.
            SetOfferBadgeCount(id_list.Count);

            TFServerOp op = Multiplayer.Multiplayer.StoreOffersState(
                Singleton<SessionManager>.Instance.theSession, id_list, state_list
            );
            op.Execute();
        }

        WPAnalyticsManager.Instance.TrackLeanPlumSeenOffer(false);
        WPAnalyticsManager.Instance.TrackLeanPlumPurchasedOffer(false);
        WPAnalyticsManager.Instance.TrackLeanPlumOfferStock(true);
    }
}

public class OffersManager : Singleton<OffersManager>
{
    private Coroutine LeanplumUserAttributePush_Coroutine = null;


    public OffersManager() { }

    #region multiplayer request

    IEnumerator OfferRequestWait_CoRoutine(MessageCallback _callback)
    {
        while (ICMultiplayer.Instance.IsBlocked()) yield return null;

        TFServerOp op = Multiplayer.Multiplayer.GetOffers(SessionManager.Instance.theSession, _callback);

        ICMultiplayer.Instance.BlockTillMessage(ICMPMessageType.GET_OFFERS, null, op);
        op.Execute();
    }

    public void UpdateOffers(MessageCallback _callback) // only available after login
    {
        // Without a session or before load completes nothing is requested and the callback never
        // runs.
        if (SessionManager.Instance.theSession != null && SessionManager.Instance.IsLoadDataDone())
        {
            StartCoroutine(OfferRequestWait_CoRoutine(_callback));
        }
    }

    public static void UpdateOffersAndDisplays()
    {
        if (OffersManager.HasInstance)
            OffersManager.Instance.UpdateOffers(OffersManager.Instance.GetOffersCallback);
    }

    #endregion

    private void GetOffersCallback(bool success, Dictionary<string, object> dict)
    {
        // On failure nothing is refreshed. On success displays refresh first and CheckOffers then
        // starts or resets timers.
        if (success)
        {
            RefreshOfferDisplays();
            DataManager<OffersDataManager, OffersData>.Instance.CheckOffers();
            return;
        }
    }

    /// <summary>
    /// refresh offer data among HUD and Store.
    /// </summary>
    public void RefreshOfferDisplays()
    {
        //update the main menu (badging/stack count, offer button visibility)
        if (SceneFlowManager.Instance.InFrontEnd())
        {
            // Front-end refresh covers the main menu offers and, when open on the Offers tab, the
            // store screen.
            if (MainMenuController.HasInstance)
                MainMenuController.Instance.UpdateOffers(false);

            if (StoreMain.IsStoreMenuActive())
            {
                StoreMain _ctrl = StoreMain.GetStoreScreen();
                if (_ctrl != null && _ctrl.currentTabType == StoreMain.TabType.Offers)
                    _ctrl.SetupUIElements(true);
            }
        }

        //update the map cylinder sidebar (hit/miss global badging)
        if (UIManager.HasInstance && UIManager.Instance.InitDone)
        {
            // The map sidebar is refreshed only after UI initialization and only when that screen
            // exists.
            MapCylinderStackController _ctrl = UIManager.Instance.TryGetScreen<MapCylinderStackController>();
            PVESidebarController sidebar = _ctrl == null ? null : _ctrl.sidebarController;
            if (sidebar != null)
            {
                //this refreshes data, sets up the display, and enqueues button state checks
                sidebar.ResetLinkData();
            }
        }
    }

    public void Start_LeanplumUserAttributePush_Process()
    {
        // Stops any running loop first so only one push loop exists at a time.
        if (LeanplumUserAttributePush_Coroutine != null)
        {
            StopCoroutine(LeanplumUserAttributePush_Coroutine);
            LeanplumUserAttributePush_Coroutine = null;
        }

        LeanplumUserAttributePush_Coroutine = StartCoroutine(LeanplumUserAttributePush_Process());
    }

    private IEnumerator LeanplumUserAttributePush_Process()
    {
        // The interval is in minutes; a value of 5 waits 300 seconds.
        yield return new WaitForSeconds(MiscParams.LeanPlumOfferUA_UpdateInterval * 60f);

        Send_UserAttributes();
        // The handle is cleared before restarting so Start does not stop the coroutine that is
        // calling it.
        LeanplumUserAttributePush_Coroutine = null;
        Start_LeanplumUserAttributePush_Process();
    }

    private void Send_UserAttributes()
    {
        if (Singleton<LORNETIAAnalyticsManager>.HasInstance)
        {
            WPAnalyticsManager.Instance.TrackLeanPlumSeenOffer(false);
            WPAnalyticsManager.Instance.TrackLeanPlumPurchasedOffer(true);
        }
    }

    public void OnApplicationPause(bool paused)
    {
        // On returning to the foreground, attributes are sent at once and the interval timer
        // starts over.
        if (!paused) //just coming into foreground
        {
            Send_UserAttributes();
            Start_LeanplumUserAttributePush_Process();
        }
    }
}
