using System;
using System.Collections.Generic;
using MisaFen;
using TMPro;
using UnityEngine;
using UnityEngine.UI;

/// <summary>
/// A tile of the main menu's event carousel for one limited-time event (loot event, limited-time
/// league, PVP tournament or event carousel entry / offer advert): name, description and countdown;
/// tapping jumps to the event. The static helpers build the list of running events.
/// </summary>
public class LiveEventAdvertisementTileScript : MonoBehaviour
{
    public LORNETIATextMeshProUGUI nameText;
    public LORNETIATextMeshProUGUI descriptionText;
    public LORNETIATextMeshProUGUI timerText;
    public GameObject light_object;

    public LimitedTimeEventItem Event { get; private set; }

    private OffersData mOffer;

    // ---- event list ---------------------------------------------------------------------------

    /// <summary>
    /// The limited-time events running now: limited-time loot events, limited-time leagues and
    /// active event carousel entries. The PVP tournament is added separately (it comes from the
    /// server).
    /// </summary>
    public static List<LimitedTimeEventItem> GetLimitedTimeEventList()
    {
        List<LimitedTimeEventItem> list = new List<LimitedTimeEventItem>();
        foreach (GachaEventStatus status in GachaMainController.GetAvailableLootEvents(false))
        {
            if (status.IsLimitedTime())
            {
                list.Add(new LimitedTimeEventItem(status));
            }
        }
        foreach (LeagueData league in LeagueDataManager.GetActiveLTEEvents())
        {
            list.Add(new LimitedTimeEventItem(league));
        }
        foreach (EventCarouselData carousel in DataManager<EventCarouselDataManager, EventCarouselData>.Instance.GetDatabase())
        {
            if (carousel.IsActive())
            {
                list.Add(new LimitedTimeEventItem(carousel));
            }
        }
        return list;
    }

    public static List<LimitedTimeEventItem> SortLimitedTimeEvent(List<LimitedTimeEventItem> events)
    {
        List<LimitedTimeEventItem> sorted = new List<LimitedTimeEventItem>(events);
        sorted.Sort(new EventItemComparer());
        return sorted;
    }

    public static bool IsPvPTournamentExist(List<LimitedTimeEventItem> events)
    {
        return events.Exists(e => e.PvPTournament != null);
    }

    /// <summary>
    /// The carousel item of a running tournament, or null.
    /// </summary>
    public static LimitedTimeEventItem CreatePVPTournamentItem(PVPTournamentEntry tournament)
    {
        if (tournament == null)
        {
            return null;
        }
        LimitedTimeEventItem item = new LimitedTimeEventItem(tournament);
        return item.IsEventActive() ? item : null;
    }

    /// <summary>
    /// Asks the server for the tournaments; the reply sets ICMultiplayer.lastActiveTournamentEntry
    /// and then the callback runs.
    /// </summary>
    public static void GetPvPTournamentEvent(MessageCallback callback = null)
    {
        TFServerOp op = Multiplayer.Multiplayer.GetTournaments(Singleton<SessionManager>.Instance.theSession, (success, dict) =>
        {
            if (callback != null)
            {
                callback(success, dict);
            }
        });
        op.Execute();
    }

    // ---- tile ---------------------------------------------------------------------------------

    public void Populate(LimitedTimeEventItem item, ScrollRect scrollRect)
    {
        Event = item;
        mOffer = FindOffer(item);
        if (nameText != null)
        {
            nameText.text = LORNETIALocalization.Get(item.GetName());
        }
        if (descriptionText != null)
        {
            descriptionText.text = LORNETIALocalization.Get(item.GetDescription());
        }
        UpdateTimer();
    }

    private void Update()
    {
        UpdateTimer();
    }

    private void UpdateTimer()
    {
        if (timerText != null && Event != null)
        {
            timerText.text = Event.GetCountDownTime();
        }
    }

    /// <summary>
    /// A tile with no event yet counts as active.
    /// </summary>
    public bool IsEventActive()
    {
        return Event == null || Event.IsEventActive();
    }

    public bool IsAdvert()
    {
        return Event != null && Event.isAdvert;
    }

    /// <summary>
    /// An advert tile stays while a rewarded video can be shown.
    /// </summary>
    public bool IsAdvertActive()
    {
        return IsAdvert() && Singleton<WPAdsManager>.HasInstance && Singleton<WPAdsManager>.Instance.IsRewardedVideoAvailable();
    }

    /// <summary>
    /// The offer advertised by this tile's carousel entry, or empty.
    /// </summary>
    public string GetOfferID()
    {
        return mOffer != null ? mOffer.ID : string.Empty;
    }

    public OfferTypeEnum GetOfferType()
    {
        return mOffer != null ? mOffer.OfferType : OfferTypeEnum.Standard;
    }

    /// <summary>
    /// Debug: moves the event's end time.
    /// </summary>
    public void DebugSetEndTime(DateTime time)
    {
        if (Event == null)
        {
            return;
        }
        if (Event.Gacha != null && Event.Gacha.Event != null)
        {
            Event.Gacha.Event.EndTime = time;
        }
        if (Event.League != null && Event.League.AvailabilityTimes.Count > 0)
        {
            Event.League.AvailabilityTimes[0].EndTime = time;
        }
        if (Event.PvPTournament != null)
        {
            Event.PvPTournament.TournamentEndTime = time;
        }
    }

    public void OnClickTile()
    {
        if (Event != null)
        {
            Event.JumpToEvent();
        }
    }

    private static OffersData FindOffer(LimitedTimeEventItem item)
    {
        if (item == null || item.EventCarousel == null)
        {
            return null;
        }
        foreach (OffersData offer in DataManager<OffersDataManager, OffersData>.Instance.GetDatabase())
        {
            if (offer.EventCarouselID == item.EventCarousel.ID)
            {
                return offer;
            }
        }
        return null;
    }
}
