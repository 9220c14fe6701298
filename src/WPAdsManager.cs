using System;
using UnityEngine;
using MisaFen;

/// <summary>
/// Interstitial, rewarded video and offer wall adverts. No ad network is linked into this build,
/// so nothing ever loads: loads report "not loaded" to their callback and listeners, every
/// availability check answers false (the callers then disable their ad buttons and retry later),
/// and a show request only logs that no advert is shown.
/// </summary>
public class WPAdsManager : Singleton<WPAdsManager>
{
    /// <summary>Raised when the load state of a video or the offer wall may have changed.</summary>
    public event Action OnLoadStateChange;
    /// <summary>Raised with true when an advert covers the screen and with false when it closes.</summary>
    public event Action<bool> OnAdvertShowing;
    /// <summary>Raised when the server has granted the reward of a watched video.</summary>
    public event Action OnRewardsEarned;

    bool loggedNoNetwork;

    void Load(string kind, Action<bool> callback)
    {
        // Callers retry loading every few seconds, so this is logged once.
        if (!loggedNoNetwork)
        {
            loggedNoNetwork = true;
            Debug.Log("WPAdsManager: no ad network in this build; " + kind + " and every other advert stay unavailable.");
        }
        if (callback != null)
        {
            callback(false);
        }
        if (OnLoadStateChange != null)
        {
            OnLoadStateChange();
        }
    }

    void Show(string kind, WPAdsPlacementType placement)
    {
        bool placementActive = DetachedSingleton<GameSegmentationManager>.Instance.IsAdvertPlacementActive(placement);
        Debug.Log("WPAdsManager: no " + kind + " shown for placement " + placement
            + (placementActive ? " (no ad network in this build)." : " (placement not active or over its limits)."));
    }

    public void LoadInterstitial(Action<bool> callback = null)
    {
        Load("interstitial", callback);
    }

    public void ShowInterstitial(WPAdsPlacementType placement)
    {
        Show("interstitial", placement);
    }

    public void LoadRewardedVideo(Action<bool> callback = null)
    {
        Load("rewarded video", callback);
    }

    public void ShowRewardedVideo(WPAdsPlacementType placement)
    {
        Show("rewarded video", placement);
    }

    public void LoadOfferWall()
    {
        Load("offer wall", null);
    }

    public void ShowOfferWall(WPAdsPlacementType placement)
    {
        Show("offer wall", placement);
    }

    public bool IsRewardedVideoAvailable()
    {
        return false;
    }

    public bool isVideoLoaded()
    {
        return false;
    }

    public bool isVideoLoading()
    {
        return false;
    }

    /// <summary>
    /// True while a video load is pending or due; with no network none ever is.
    /// </summary>
    public bool isVideoExpectedToLoad()
    {
        return false;
    }

    public bool isOfferLoaded()
    {
        return false;
    }

    public bool IsOfferWallAvailable()
    {
        return false;
    }

    /// <summary>
    /// Called when the server has answered a video reward claim; tells the listeners (the store
    /// refreshes its tiles).
    /// </summary>
    public void GrantVideoRewardCallback()
    {
        if (OnRewardsEarned != null)
        {
            OnRewardsEarned();
        }
    }
}
