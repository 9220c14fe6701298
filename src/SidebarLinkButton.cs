/*
 * Drives the sidebar link buttons. Each SidebarLinkButton holds one link's data and decides from
 * the link and offer end times whether it may show. On every Update it plays show or hide tweens,
 * writes the countdown label, runs an advert timer and gates rewarded videos on ad availability.
 * SidebarLinkButtonList builds one button per active link at a location from a prefab, wires each
 * click to an offer modal or a deep link, and caps how many buttons show at once. Each list Update
 * first sets which buttons should show, then ticks them, rotates a button to the end once its hide
 * tween finishes, and destroys inactive buttons left without data.
 */
using System;
using System.Collections;
using System.Collections.Generic;
using System.Collections.ObjectModel;
using Facebook.Unity;
using MisaFen;
using UnityEngine;
using UnityEngine.Events;
using UnityEngine.UI;

[Serializable]
public class SidebarLinkButton : SidebarButton
{
    public GameObject basicSparkleFX;
    public UITweenController ShowButtonTween;
    public UITweenController HideButtonTween;
    public GameObject[] cashEffectRoots;

    public Image offerImage;

    public bool shouldShowButton = false;
    /// <summary>
    /// Last show state that Update acted on, so each change of shouldShowButton plays its tween
    /// once rather than every frame.
    /// </summary>
    private bool isButtonShown = false;

    private int advertTimer;
    private int advertTimerDuration;
    /// <summary>
    /// Set on the first Update in which the button is active in the hierarchy and kept until
    /// ResetAdvertTimer clears it, so the countdown runs from when the button first shows.
    /// </summary>
    private DateTime? advertTimerEnd;

    public SidebarLinkData data { get; private set; }
    public bool isDataSet { get; private set; }
    public DateTime? expirationTime { get; private set; }
    public bool advertTimerExpired { get; private set; } = false;
    
    private string offerID;

    /// <summary>
    /// Hides the button, then works out the end time and decides whether the link stays. With no
    /// data, no end time or under 30 seconds left, the button is cleared and marked not to show. A
    /// new link reloads the icon only when its texture name changes, sets up the label, preloads a
    /// rewarded video and sends offer load tracking.
    /// </summary>
    public void Populate(SidebarLinkData newData, SidebarLinkLocation locPopulating)
    {
        ButtonParent.SetActive(false);

        expirationTime = newData?.GetActiveEnd(null);
        
        // Assign before modifying the newData variable with offer stuff.
        advertTimerDuration = (newData == null || newData.Duration <= 0) ? 0 : newData.Duration;
        
        advertTimerExpired = false;

        if (!MisaFen.Singleton<UIManager>.Instance.DevTargetOffer_Active)
        {
            // Unless the dev target-offer flag is on, an offer link is dropped when its offer is
            // missing or not fully active. A kept offer link ends at the earlier of the link's end
            // and the offer's end: a link ending in two hours with an offer ending in one hour
            // expires in one hour.
            if (expirationTime != null && newData.HasOfferId())
            {
                var offer = newData.GetOffer();
                if (offer == null || !offer.IsFullyActive())
                {
                    newData = null;
                }
                else if (offer.EndDate != null)
                {
                    if (offer.EndDate < expirationTime)
                    {
                        expirationTime = offer.EndDate;
                    }
                }
            }
        }

        // A link with 29 seconds left is treated the same as no link, so a button is not brought
        // up only to expire moments later.
        if (newData == null || expirationTime == null || (expirationTime.Value - TFUtils.ServerTimeUtc).TotalSeconds < 30)
        {
            shouldShowButton = false;
            data = null;
            expirationTime = null;
        }
        else if (data != newData)
        {
            shouldShowButton = true;

            if (!string.IsNullOrEmpty(newData.IconTexture) && (data == null || data.IconTexture != newData.IconTexture))
            {
                LORNETIAResourceManager.Instance.LoadOnDemandLooseTextureToImage(
                    newData.IconTexture,
                    _image: offerImage,
                    fadeInTime: 0.5f);
            }

            // In timer mode the label stays on but no text is set here, because Update writes the
            // countdown each frame.
            if (!newData.ShowTimer)
            {
                if (!string.IsNullOrEmpty(newData.Text))
                {
                    label.text = newData.Text;
                    label.gameObject.SetActive(true);
                }
                else
                {
                    label.gameObject.SetActive(false);
                }
            }
            else
            {
                label.gameObject.SetActive(true);
            }

            if (newData.Type == SidebarLinkType.RewardedVideo)
            {
                MisaFen.LORNETIASingleton<WPAdsManager>.Instance.LoadRewardedVideo();
            }

            data = newData;
            
            // Tracking runs only after data is assigned, because SendOfferTracking reads the offer
            // from data.
            if (data.Type == SidebarLinkType.Offer && data.HasOfferId())
            {
                SendOfferTracking(locPopulating, WPAnalyticsManager.ProposalActionType.load);
            }
        }

        // Set only while there is data, so the list removes a button whose link was dropped.
        isDataSet = data != null;
    }

    /// <summary>
    /// Maps the sidebar location to an analytics location. Home2 reports as home with context type
    /// 1, and any location not listed stays home with 0. Needs data to be set, since the offer is
    /// read from it. Nothing is sent when the link has no offer.
    /// </summary>
    public void SendOfferTracking(SidebarLinkLocation _loc, WPAnalyticsManager.ProposalActionType _action, string _context_desc = "store")
    {
        int proposalContextType = 0;
        WPAnalyticsManager.ProposalLocationType ps_loc_type = WPAnalyticsManager.ProposalLocationType.home;
        switch (_loc)
        {
            case SidebarLinkLocation.Home:
                ps_loc_type = WPAnalyticsManager.ProposalLocationType.home;
                break;
            
            case SidebarLinkLocation.Home2:
                ps_loc_type = WPAnalyticsManager.ProposalLocationType.home;
                proposalContextType = 1;
                break;
            
            case SidebarLinkLocation.Map:
                ps_loc_type = WPAnalyticsManager.ProposalLocationType.map;
                break;
            
            case SidebarLinkLocation.Superstar:
                ps_loc_type = WPAnalyticsManager.ProposalLocationType.roster;
                break;
        }
        
        OffersData offer = data.GetOffer();
        if (offer != null)
        {
            offer.SendAnalytics(ps_loc_type, proposalContextType, _action, _context_desc);
        }
    }
    
    public void Update()
    {
        // With a show tween, the cash effects turn on when the tween finishes. Without one, the
        // parent is switched on directly and the cash effects stay off.
        if (shouldShowButton && !isButtonShown)
        {
            isButtonShown = true;
            if (ShowButtonTween != null)
            {
                ShowButtonTween.PlayWithCallback(new EventDelegate.Callback(ShowEffectCash));
            }
            else
            {
                ButtonParent.SetActive(true);
            }
        }

        if (!shouldShowButton && isButtonShown)
        {
            isButtonShown = false;
            // The parent is switched off only when the hide tween finishes, which is also when the
            // list's OnHideFinished runs.
            if (HideButtonTween != null)
            {
                HideButtonTween.PlayWithCallback(new EventDelegate.Callback(()=> { ButtonParent.SetActive(false); }));
            }
            else
            {
                ButtonParent.SetActive(false);
            }
        }

        if (data == null)
        {
            return;
        }

        if (expirationTime != null)
        {
            // Seconds are truncated to whole numbers. Once none are left, the link is dropped and
            // isDataSet is cleared, so the list stops showing the button and removes it once it is
            // inactive.
            var seconds = (int)(expirationTime.Value - TFUtils.ServerTimeUtc).TotalSeconds;
            if (seconds <= 0)
            {
                expirationTime = null;
                data = null;
                isDataSet = false;
                return;
            }
            else if (data.ShowTimer)
            {
                label.text = PlayerInfoScript.BuildSeasonDaysString(seconds);
            }
        }

        // For example, a Duration of 60 sets advertTimerExpired 60 seconds after the first frame
        // the button is active. The flag stays set until ResetAdvertTimer, and the list uses it to
        // rotate the button out.
        if (advertTimerDuration > 0 && ButtonParent.activeInHierarchy)
        {
            if (advertTimerEnd == null)
            {
                advertTimerEnd = TFUtils.ServerTimeUtc.AddSeconds(advertTimerDuration);
            }
            
            advertTimer = (int)(advertTimerEnd.Value - TFUtils.ServerTimeUtc).TotalSeconds;
            if (advertTimer <= 0)
            {
                advertTimerExpired = true;
            }
        }

        // Rewarded-video buttons are greyed out and made non-interactive while no video is ready.
        // Each frame without one, this asks the main menu to start its load retry coroutine.
        if (data.Type == SidebarLinkType.RewardedVideo)
        {
            bool isRewardedVideoAvailable =  MisaFen.LORNETIASingleton<WPAdsManager>.Instance.IsRewardedVideoAvailable();
            EnableButton(isRewardedVideoAvailable);
            
            if (!isRewardedVideoAvailable)
            {
                MainMenuController.Instance.StartAdvertLoadRetryCoroutine();
            }
        }
    }

    /// <summary>
    /// Fetched lazily from the button's GameObject the first time EnableButton runs with a button
    /// assigned.
    /// </summary>
    private CanvasGroup canvasGroup;

    public void EnableButton(bool b)
    {
        if (button != null)
        {
            button.interactable = b;
            if (canvasGroup == null)
            {
                canvasGroup = button.gameObject.GetComponent<CanvasGroup>();
            }
        }

        if (canvasGroup != null)
        {
            // Half alpha marks a disabled button.
            canvasGroup.alpha = b ? 1f : 0.5f;
        }
    }

    /// <summary>
    /// Coroutine; the list staggers its delay per button.
    /// </summary>
    public IEnumerator ActivateSparkleWithDelay(float time)
    {
        yield return new WaitForSeconds(time);
        if (basicSparkleFX != null) basicSparkleFX.SetActive(true);
    }

    /// <summary>
    /// Clearing the end time makes the next active Update start a fresh countdown from that frame.
    /// </summary>
    public void ResetAdvertTimer()
    {
        advertTimerExpired = false;
        advertTimerEnd = null;
    }

    /// <summary>
    /// The list then stops showing the button and destroys it once it is inactive.
    /// </summary>
    public void ForceDataReset()
    {
        isDataSet = false;
    }

    public void OpenUriLink()
    {
        if (data != null)
        {
            Singleton<DeepLinkManager>.Instance.HandleOnDeepLinkRequested(data.GetUri());
        }
    }
    
    /// <summary>
    /// Needs data to be set. A null or empty offer ID is returned as an empty string.
    /// </summary>
    public string GetOfferID()
    {
        if (!string.IsNullOrEmpty(data.OfferId))
        {
            return data.OfferId;
        }
        return string.Empty;
    }

    /// <summary>
    /// Runs when the show tween finishes and switches on every root, so cashEffectRoots must be
    /// assigned.
    /// </summary>
    public void ShowEffectCash()
    {
        foreach (var root in cashEffectRoots)
        {
            root.SetActive(true);
        }
    }
}

/// <summary>
/// Owns the buttons it creates. Their order decides visibility, since only the first VisibleCount
/// buttons are shown.
/// </summary>
public class SidebarLinkButtonList
{
    /// <summary>
    /// Number of buttons that may show at once; a negative argument to Populate means all of them.
    /// </summary>
    private int maxCount;

    private int VisibleCount => Math.Min(buttons.Count, maxCount);

    private List<SidebarLinkButton> buttons = new List<SidebarLinkButton>();
    public ReadOnlyCollection<SidebarLinkButton> Buttons => buttons.AsReadOnly();

    /// <summary>
    /// Destroys the buttons from the previous call before building new ones, so a null prefab or
    /// parent leaves the list empty. The prefab needs a SidebarLinkButtonScript, and each button
    /// needs a hide tween, because a listener is added to it.
    /// </summary>
    public void Populate(SidebarLinkLocation location, GameObject prefab, Transform parent, int maxCount = -1, WrestlerItem wrestler = null, SidebarLinkType type = SidebarLinkType.All)
    {
        foreach (var button in buttons)
        {
            UnityEngine.Object.Destroy(button.ButtonParent);
        }
        buttons.Clear();
        
        if (prefab == null || parent == null)
        {
            return;
        }

        var links = SidebarLinkDataManager.Instance.GetActiveLinks(location, type);
        
        foreach (var link in links)
        {
            // if we're at the superstar location and this link doesn't show up on the superstar
            // or if there's no wrestler and our link's offer requires a specific wrestler, skip it
            if (location == SidebarLinkLocation.Superstar && !link.FulfillsOfferRequirements(wrestler, SidebarLinkLocation.Superstar))
            {
                continue;
            }
            
            var slbsc = UnityExtensions.InstantiateAsChild(parent, prefab).GetComponent<SidebarLinkButtonScript>();
            
            var button = slbsc.SidebarLinkBtn;
            if (button != null)
            {
                button.Populate(link, location);

                if (link.Type == SidebarLinkType.Offer && !string.IsNullOrEmpty(link.OfferId))
                {
                    button.button.onClick.AddListener(()=>
                    { 
                        // The offer ID is read at click time from the button's current data.
                        StoreMain.OpenOfferModal(button.GetOfferID());
                    });
                }
                else
                {
                    button.button.onClick.AddListener(button.OpenUriLink);
                }
                

                // Hooks OnHideFinished so that a button which finishes hiding moves to the end of
                // the list.
                button.HideButtonTween.OnFinished.Add(new EventDelegate(() => { OnHideFinished(button); }));

                buttons.Add(button);
            }
        }

        // For example, five buttons with maxCount 3 show the first three; a negative maxCount
        // shows all five.
        this.maxCount = maxCount >= 0 ? maxCount : buttons.Count;
    }

    public void ShowSparkle(float sparkleDelay=0)
    {
        // Button i waits (i + 1) × sparkleDelay. A delay of 0.2 gives 0.2, 0.4 and 0.6 seconds for
        // three buttons, and the default 0 starts them all at once.
        for (var i = 0; i < VisibleCount; ++i)
        {
            Singleton<MainThread>.Instance.StartCoroutine(buttons[i].ActivateSparkleWithDelay(sparkleDelay + i*sparkleDelay));
        }
    }

    /// <summary>
    /// Resets the advert timer and moves the button to the end, so the next hidden button takes its
    /// visible slot. With buttons A, B, C, D and maxCount 2, A hiding gives B, C, D, A, and C
    /// becomes visible.
    /// </summary>
    private void OnHideFinished(SidebarLinkButton button)
    {
        button.ResetAdvertTimer();

        if (buttons.Contains(button))
        {
            buttons.Remove(button);
            buttons.Add(button);
        }
    }

    public void Update(bool hide = false)
    {
        int visible = VisibleCount;
        // Advert expiry hides a button only when there are more buttons than slots; when every
        // button fits, an expired advert timer keeps its button showing.
        bool anyHiddenExpired = buttons.Count > maxCount;

        // Walks backwards so that RemoveAt does not shift buttons still to be visited.
        for (var i = buttons.Count - 1; i >= 0; --i)
        {
            var button = buttons[i];
            if (i < visible)
            {
                bool advertExpired = button.advertTimerExpired && anyHiddenExpired;
                button.shouldShowButton = !advertExpired && button.isDataSet && !hide;
                // Activating the parent lets the button be ticked below, which only happens while
                // it is active, and so lets it play its show tween.
                if (button.shouldShowButton && !button.ButtonParent.activeSelf)
                {
                    button.ButtonParent.SetActive(true);
                }
            }

            // Buttons beyond the visible slots keep their last shouldShowButton. Inactive buttons
            // are not ticked, so their expiry checks wait until they are active again.
            if (button.ButtonParent.activeInHierarchy)
            {
                button.Update();
            }
            else if (!button.isDataSet)
            {
                buttons.RemoveAt(i);
                // Listeners are cleared before destroying, so the hide tween no longer calls back
                // for the removed button.
                button.HideButtonTween.OnFinished.Clear();
                UnityEngine.Object.Destroy(button.ButtonParent);
            }
        }
    }
}
