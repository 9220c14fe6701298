using System;
using UnityEngine;
using UnityEngine.UI;
using MisaFen;

/// <summary>
/// One limited-time event shown in the main menu carousel and the inbox: a gacha event, a
/// limited-time league, a PVP tournament or an event carousel entry. Exactly one of the four
/// sources is set.
/// </summary>
public class LimitedTimeEventItem
{
    /// <summary>
    /// Tile prefab used when the event names none.
    /// </summary>
    public const string DEFAULT_TILE_PREFAB = "LiveEventAdvertisementTile";

    public GachaEventStatus Gacha;
    public LeagueData League;
    public PVPTournamentEntry PvPTournament;
    public EventCarouselData EventCarousel;

    /// <summary>
    /// An advert tile (kept by the main menu so it can be shown again later).
    /// </summary>
    public bool isAdvert;

    public LimitedTimeEventItem(GachaEventStatus gacha)
    {
        Gacha = gacha;
    }

    public LimitedTimeEventItem(LeagueData league)
    {
        League = league;
    }

    public LimitedTimeEventItem(PVPTournamentEntry tournament)
    {
        PvPTournament = tournament;
    }

    public LimitedTimeEventItem(EventCarouselData carousel, bool advert = false)
    {
        EventCarousel = carousel;
        isAdvert = advert;
    }

    public int GetPriority()
    {
        if (EventCarousel != null) return EventCarousel.Priority;
        if (Gacha != null && Gacha.Event != null) return Gacha.Event.Priority;
        if (League != null) return League.Priority;
        return 0;
    }

    /// <summary>
    /// Name as a localization key or text.
    /// </summary>
    public string GetName()
    {
        if (EventCarousel != null) return EventCarousel.Title;
        if (Gacha != null && Gacha.Event != null) return Gacha.Event.Name;
        if (League != null) return League.IsBook ? League.BookName : League.Name;
        if (PvPTournament != null) return PvPTournament.TournamentName;
        return string.Empty;
    }

    /// <summary>
    /// Description as a localization key or text.
    /// </summary>
    public string GetDescription()
    {
        if (EventCarousel != null) return EventCarousel.Description;
        if (Gacha != null && Gacha.Event != null) return Gacha.Event.Description;
        if (League != null) return League.BookDescription;
        return string.Empty;
    }

    /// <summary>
    /// When the event starts and ends (UTC); MinValue when unknown.
    /// </summary>
    public void GetTimes(out DateTime start, out DateTime end)
    {
        start = DateTime.MinValue;
        end = DateTime.MinValue;
        if (EventCarousel != null)
        {
            start = EventCarousel.StartDate ?? DateTime.MinValue;
            end = EventCarousel.EndDate ?? DateTime.MinValue;
        }
        else if (Gacha != null && Gacha.Event != null)
        {
            start = Gacha.Event.StartTime;
            end = Gacha.Event.EndTime;
        }
        else if (League != null)
        {
            start = League.StartTime;
            end = League.EndTime;
        }
        else if (PvPTournament != null)
        {
            start = PvPTournament.TournamentStartTime;
            end = PvPTournament.TournamentEndTime;
        }
    }

    public bool IsEventActive()
    {
        if (League != null)
        {
            return LeagueDataManager.IsLeagueActive(League);
        }
        DateTime start, end;
        GetTimes(out start, out end);
        DateTime now = TFUtils.ServerTimeUtc;
        return (start == DateTime.MinValue || now >= start) && (end == DateTime.MinValue || now < end);
    }

    /// <summary>
    /// Time left as the short days/hours text; "!!ENDED" once over, empty without an end.
    /// </summary>
    public string GetCountDownTime()
    {
        DateTime start, end;
        GetTimes(out start, out end);
        if (end == DateTime.MinValue)
        {
            return string.Empty;
        }
        double seconds = (end - TFUtils.ServerTimeUtc).TotalSeconds;
        if (seconds <= 0.0)
        {
            return LORNETIALocalization.Get("!!ENDED");
        }
        return PlayerInfoScript.BuildSeasonDaysString((int)Math.Min(seconds, int.MaxValue));
    }

    /// <summary>
    /// Opens the screen of the event.
    /// </summary>
    public void JumpToEvent()
    {
        DeepLinkManager deepLink = Singleton<DeepLinkManager>.Instance;
        if (League != null)
        {
            deepLink.JumpToPvELeague(League.ID, string.Empty);
            deepLink.StartDeepLinkJump();
        }
        else if (Gacha != null && Gacha.Event != null)
        {
            deepLink.JumpToGacha(Gacha.Event.ID);
            deepLink.StartDeepLinkJump();
        }
        else if (PvPTournament != null)
        {
            deepLink.JumpToPvPTournament(PvPTournament.TournamentID);
            deepLink.StartDeepLinkJump();
        }
        else if (EventCarousel != null && !string.IsNullOrEmpty(EventCarousel.LinkUri))
        {
            deepLink.HandleOnDeepLinkRequested(new Uri(EventCarousel.LinkUri), true);
        }
    }

    private string GetTilePrefabName()
    {
        if (EventCarousel != null && !string.IsNullOrEmpty(EventCarousel.Prefab)) return EventCarousel.Prefab;
        if (PvPTournament != null && !string.IsNullOrEmpty(PvPTournament.PVPTournamentAdvertisementPrefab)) return PvPTournament.PVPTournamentAdvertisementPrefab;
        return DEFAULT_TILE_PREFAB;
    }

    /// <summary>
    /// Creates the event's carousel tile under root and fills it; null when the event is over or
    /// its tile prefab is missing.
    /// </summary>
    public GameObject SpawnAdvertisementTile(GameObject root, ScrollRect scrollRect)
    {
        if (root == null || !IsEventActive())
        {
            return null;
        }
        GameObject prefab = UIPrefabs.GetPrefab(GetTilePrefabName());
        if (prefab == null)
        {
            return null;
        }
        GameObject tile = root.InstantiateAsChild(prefab);
        LiveEventAdvertisementTileScript script = tile.GetComponent<LiveEventAdvertisementTileScript>();
        if (script == null)
        {
            UnityEngine.Object.Destroy(tile);
            return null;
        }
        script.Populate(this, scrollRect);
        return tile;
    }
}
