/*
 * Loads sidebar link records from the Blueprints db_SidebarLinks.json file through the DataManager
 * base and picks which ones to show. GetActiveLinks walks every loaded SidebarLinkData and drops
 * those excluded by type, location, game state, schedule or offer state. It wraps the rest in
 * LinkDate together with their active start time, sorts them, and returns the links in that order.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Security.Cryptography;

using MisaFen;

/**
 * Manages a collection of SidebarLinkData
 */
public class SidebarLinkDataManager : DataManager<SidebarLinkDataManager, SidebarLinkData>
{
    bool DebugDataCreation = false;

    protected override string BuildFilePath()
    {
        return System.IO.Path.Combine("Blueprints", "db_SidebarLinks.json");
    }

    protected override void PostLoad()
    {
        DebugDataGeneration();
        base.PostLoad();
    }

    public void DebugDataGeneration()
    {
        if (DebugDataCreation == false)
        {
            return;
        }
    }

    /// <summary>
    /// All and NonOffer act as filters rather than link types: All keeps every type, NonOffer drops
    /// only Offer links, and any other value keeps only that exact type.
    /// </summary>
    public List<SidebarLinkData> GetActiveLinks(SidebarLinkLocation location, SidebarLinkType _type = SidebarLinkType.All)
    {
        // No ad to be shown / sidebar offers to be seen until player completes all FTUE
        if (Singleton<TutorialController>.Instance.IsFTUEComplete() == false)
        {
            return new List<SidebarLinkData>();
        }

        // One time value is used for every link, so all of them are judged at the same instant.
        DateTime currentTime = TFUtils.ServerTimeUtc;
        List<SidebarLinkDataManager.LinkDate> links = new List<SidebarLinkDataManager.LinkDate>();
        foreach (SidebarLinkData link in DataManager<SidebarLinkDataManager, SidebarLinkData>.Instance.GetDatabase())
        {
            if (_type != SidebarLinkType.All)
            {
                if (_type == SidebarLinkType.NonOffer)
                {
                    if (link.Type == SidebarLinkType.Offer)
                    {
                        continue;
                    }
                }
                else if (_type != link.Type)
                {
                    continue;
                }
            }
            if (!link.SupportsLocation(location))
            {
                continue;
            }
            if (link.Type == SidebarLinkType.CashContract)
            {   // Show cash contract only if it is truly available
                if (UIManager.Instance.HCContracts_Active == false)
                {
                    continue;
                }
            }
            if (link.Type == SidebarLinkType.RewardedVideo)
            {
                if (LORNETIASingleton<WPAdsManager>.Instance.isVideoExpectedToLoad() == false)
                {    // queue up a video reload if not, and don't show it yet
                    LORNETIASingleton<WPAdsManager>.Instance.LoadRewardedVideo(null);
                    continue;
                }
            }
            // A link needs at least one schedule active now; this applies to magnet offers too,
            // since GetActiveStart reads schedules only.
            DateTime? start = link.GetActiveStart(currentTime);
            if (!start.HasValue)
            {
                continue;
            }
            if (link.HasOfferId())
            {
                OffersData tmpOffer = link.GetOffer();
                // Links tied to an offer also need that offer to resolve and be fully active.
                if (tmpOffer == null || !tmpOffer.IsFullyActive())
                {
                    continue;
                }
            }
            links.Add(new SidebarLinkDataManager.LinkDate(link, start.Value));
        }
        // The first ordering uses LinkDate.CompareTo. For Offer requests it is replaced by offer
        // priority, lowest first; List.Sort is not stable, so links with equal priority need not
        // keep their date order.
        links.Sort();
        if (_type == SidebarLinkType.Offer)
        {
            links.Sort((LinkDate _x, LinkDate _y) =>
            {
                OffersData tmpOfferX = _x.data.GetOffer();
                OffersData tmpOfferY = _y.data.GetOffer();

                return tmpOfferX.Priority.CompareTo(tmpOfferY.Priority);
            });
        }

        return (links.ConvertAll<SidebarLinkData>(delegate (SidebarLinkDataManager.LinkDate link)
        {
            return link.data;
        }));
    }

    /// <summary>
    /// Pairs a link with its active start time so the list can be sorted.
    /// </summary>
    class LinkDate : IComparable
    {
        public SidebarLinkData data;
        public DateTime date;
        public LinkDate(SidebarLinkData data, DateTime date)
        {
            this.data = data;
            this.date = date;
        }

        public int CompareTo(object obj)
        {
            SidebarLinkDataManager.LinkDate other = obj as LinkDate;
            if (other == null)
            {
                // Anything that is not a LinkDate sorts after this one.
                return -1;
            }
            // Rewarded videos go before other types when SidebarLinksAdsPreferred is true and
            // after them when it is false, so with the flag true a video starting later still
            // sorts ahead of an offer. All other pairs, including two links of the same type, sort
            // by start time, earliest first.
            if (this.data.Type != other.data.Type)
            {
                bool useAdOverPopup = MiscParams.SidebarLinksAdsPreferred;
                int adModifier = useAdOverPopup ? 1 : -1;
                if (this.data.Type == SidebarLinkType.RewardedVideo)
                {
                    return -1 * adModifier;
                }
                if (other.data.Type == SidebarLinkType.RewardedVideo)
                {
                    return adModifier;
                }
            }
            return this.date.CompareTo(other.date);
        }
    }
}
