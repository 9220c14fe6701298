/*
 * Drives one store tile for either a paid offer, set up by Setup, or a grab bag, set up by
 * SetupGrabBag. Both call the base setup first and then fill the title, description, price and
 * image slots. The start and end dates chosen during setup drive the countdown, which Update
 * refreshes every frame until HideTimer is called; when time runs out, the tile destroys its own
 * game object. While UIManager's target-offer flag is active, a buy tap marks the offer as
 * interacted and refreshes the new-offer stacks before the base click runs.
 */
using MisaFen;
using System;
using TMPro;
using UnityEngine;
using UnityEngine.UI;

public class StoreOfferTile : StoreTile
{
    public LORNETIATextMeshProUGUI OfferTitle;
    public LORNETIATextMeshProUGUI OfferDescription;
    public LORNETIATextMeshProUGUI CountdownText;
    public LORNETIATextMeshProUGUI PriceText;
    public LORNETIATextMeshProUGUI LimitCountText;
    public Button ButtonBuyOffer;
    public Image MainBGImage;
    public Image GrabbagImage;
    public GameObject timerRoot;
    public Image CurrencyIcon;
    public UITweenController RemoveTileTween;

    public StackBubbleSpawner NewStack;

    public AudioClip clickSound;

    /// <summary>
    /// Null for grab bag tiles; GetTimeLeft uses this to choose between the offer's own time left
    /// and the end date.
    /// </summary>
    public OffersData offersData { get; private set; }
    public DateTime? startDate { get; private set; }
    public DateTime? endDate { get; private set; }

    public GrabBagInfo grabBagInfo { get; private set; }
    public string grabBagID { get; private set; }

    /// <summary>
    /// The interaction is recorded before both stacks refresh. The base OnClick and the click sound
    /// run whether or not the flag is set.
    /// </summary>
    public void OnBuyButtonClicked()
    {
        if (UIManager.Instance.DevTargetOffer_Active)
        {
            if(offersData != null)
                DataManager<OffersDataManager, OffersData>.Instance.OfferInteracted(offersData);

            UpdateNewOfferStack();
            StoreMain storeScene = UIManager.Instance.TryGetScreen<StoreMain>();
            if (storeScene != null)
            {
                storeScene.UpdateNewOfferStack();
            }
        }

        OnClick();

        LORNETIASoundPlayer.Instance.PlayOneShot(clickSound);
    }

    /// <summary>
    /// Set only by HideTimer and never cleared. Once it is set, Update stops both the countdown
    /// text and the end-of-time destruction.
    /// </summary>
    bool bHideTimer = false;

    #region Init
    /// <summary>
    /// Clears offersData so GetTimeLeft falls back to the end date. A null info, or one without
    /// data, returns early and leaves the remaining slots as they were after the base setup.
    /// </summary>
    public void SetupGrabBag(OnProcess process, int idx, GrabBagInfo aGrabBagInfo)
    {
        base.Setup(process, idx);

        this.offersData = null;
        this.grabBagInfo = aGrabBagInfo;
        if (this.grabBagID == null)
        {
            this.grabBagID = String.Empty;
        }

        if (grabBagInfo == null)
        {
            return;
        }
        
        if (grabBagInfo.data != null)
        {
            grabBagID = grabBagInfo.data.ID;
        }
        else
        {
            return;
        }

        if (MainBGImage && !String.IsNullOrEmpty(grabBagInfo.data.BackgroundTexture))
        {
            LORNETIAResourceManager.Instance.LoadOnDemandLooseTextureToImage(grabBagInfo.data.BackgroundTexture, MainBGImage, null, null, false);
        }

        if (GrabbagImage && !String.IsNullOrEmpty(grabBagInfo.data.BagTextureStore))
        {
            LORNETIAResourceManager.Instance.LoadOnDemandLooseTextureToImage(grabBagInfo.data.BagTextureStore, GrabbagImage, null, null, false);
        }
        
        if (OfferTitle)
        {
            if (!String.IsNullOrEmpty(grabBagInfo.data.DisplayName))
            {
                OfferTitle.text = LORNETIALocalization.Get(grabBagInfo.data.DisplayName).ToUpper();
            }
            else { OfferTitle.text = String.Empty; }
        }
        
        if(OfferDescription)
        {
            OfferDescription.gameObject.SetActive(true);

            if (!String.IsNullOrEmpty(grabBagInfo.data.DescriptionStore))
            {
                OfferDescription.text = LORNETIALocalization.Get(grabBagInfo.data.DescriptionStore);
            }
            else { OfferDescription.text = String.Empty; }
        }

        if (PriceText)
        {                
            PriceText.text = grabBagInfo.data.Cost.ToString();               
        }

        // Null out the dates so other functions know what to do
        if (grabBagInfo.unclaimedCount > 0)
        {
            // With no end date, the countdown hides timerRoot and never destroys the tile, so a
            // bag with unclaimed rewards stays listed past its end time.
            startDate = null;
            endDate = null;
        }
        else
        {
            startDate = grabBagInfo.data.StartTime;
            endDate = grabBagInfo.data.EndTime;
        }

        if (LimitCountText)
        {
            // Appends the available count after a space, e.g. a count of 2 gives the localized
            // label followed by " 2".
            LimitCountText.text = LORNETIALocalization.Get("!!STORE_LIMIT") + " " + grabBagInfo.availableCount;
        }

        grabBagInfo.data.Curency.LoadTextureToImage(CurrencyIcon);
    }
    /// <summary>
    /// Takes the dates and an already formatted price from the caller. Null offer data empties the
    /// title and description and skips the image and the stock label.
    /// </summary>
    public void Setup(OnProcess process, OffersData data, int idx, DateTime? startdate, DateTime? enddate, string formattedPrice)
    {
        base.Setup(process, idx);

        this.offersData = data;
        this.startDate = startdate;
        this.endDate = enddate;

        if (OfferTitle != null)
        {
            OfferTitle.text = (data != null) ? data.Title : string.Empty;
        }

        if (OfferDescription != null)
        {
            OfferDescription.text = (data != null) ? data.Description : string.Empty;
        }

        if (PriceText != null)
        {
            PriceText.text = formattedPrice;
        }

        if(MainBGImage != null)
        {
            if(offersData != null && !String.IsNullOrEmpty(offersData.StoreItemImage))
            {
                LORNETIAResourceManager.Instance.LoadOnDemandLooseTextureToImage(offersData.StoreItemImage, MainBGImage, null, null, false);
            }
        }
        
        if (LimitCountText != null && data != null)
        {            
            // Runs only when data is present, as earlier fields also guard against null. A stock
            // of exactly 1 reads as one-time; otherwise stock and max fill the format, e.g. 3 and
            // 5.
            LimitCountText.gameObject.SetActive(data.ShowStock);
            LimitCountText.text = data.Stock == 1 ? LORNETIALocalization.Get("!!STORE_ONE_TIME") : string.Format(LORNETIALocalization.Get("!!STORE_STOCK_AVAILABLE"), data.Stock.ToString(), data.StockMax.ToString());
        }

        // Runs the countdown once immediately, so the timer state shows, or an expired tile is
        // destroyed, before the next Update.
        UpdateCountdownText();
        UpdateNewOfferStack();
    }

    /// <summary>
    /// In both paths the callback runs before the game object is destroyed; with a removal tween,
    /// both wait until the tween finishes.
    /// </summary>
    public void Remove(EventDelegate.Callback finishCallback)
    {
        EventDelegate.Callback onfinished = () =>
        {
            if (finishCallback != null)
            {
                finishCallback();
            }

            Destroy(gameObject);
        };

        if (RemoveTileTween)
        {
            RemoveTileTween.PlayWithCallback(onfinished, true);
        }
        else
        {
            if(finishCallback != null)
            {
                finishCallback();
            }
            Destroy(gameObject);
        }
    }

    private void UpdateNewOfferStack()
    {
        if(UIManager.Instance.DevTargetOffer_Active && NewStack != null && offersData != null)
        {
            // Shows "!" for a new offer and "0" otherwise.
            NewStack.SetCountString(offersData.NewOffer ? "!" : "0", false);
        }
    }

    private void Update()
    {
        // Prevent rendering the countdown if hidden
        if (!bHideTimer)
        {
            UpdateCountdownText();
        }
    }

    /// <summary>
    /// Does nothing without a label. Without an end date it only hides timerRoot.
    /// </summary>
    void UpdateCountdownText()
    {
        if(CountdownText != null)
        {
            if (endDate != null)
            {
                double secondsLeft;
                bool validTime = GetTimeLeft(out secondsLeft);
                if (validTime == false)
                {
                    GameObject.Destroy(this.gameObject);
                }
                else
                {
                    CountdownText.text = PlayerInfoScript.BuildSeasonDaysString((int)secondsLeft);

                    if (timerRoot != null)
                    {
                        timerRoot.SetActive(true);
                    }
                }
            }
            else if(this.timerRoot != null)
            {
                this.timerRoot.SetActive(false);
            }
        }
    }

    public void HideTimer()
    {
        bHideTimer = true;

        if (timerRoot != null)
        {
            timerRoot.SetActive(false);
        }
    }

    /// <summary>
    /// An offer reports its own seconds left and counts as valid at zero or more. A grab bag
    /// converts StoreMain's days, hours, minutes and seconds into seconds, e.g. 1 d 2 h 0 m 5 s
    /// gives 93605. With neither an offer nor an end date, it returns 0 as valid.
    /// </summary>
    private bool GetTimeLeft(out double _seconds)
    {
        if(offersData == null)
        {
            int days, hours, minutes, seconds;
            if (endDate.HasValue)
            {
                bool valid = StoreMain.GetTimeLeft(endDate.Value, out days, out hours, out minutes, out seconds);

                TimeSpan span = new TimeSpan(days, hours, minutes, seconds);

                _seconds = span.TotalSeconds;

                return valid;
            }
        } else
        {
            _seconds = offersData.GetTimeLeftInSec();
            // A negative value such as -1 makes the result false, and UpdateCountdownText then
            // destroys the tile.
            return _seconds >= 0;
        }

        _seconds = 0;

        return true;
    }
    #endregion
}
