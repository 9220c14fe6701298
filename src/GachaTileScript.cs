/*
 * Fills one gacha banner tile from a GachaTileData. It shows the art, the localized title and
 * description, an optional countdown, a sticker bubble and a rarity range. When the R2 UI flag is
 * on, it also shows the player's balance of the event currency and the first featured superstar.
 * Populate caches the data and calls the helper methods. Update, OnClick and the countdown then
 * read that cached data, so they depend on Populate having run first. The star range is found by
 * scanning the event's reward table for poster wrestlers and for shard-group currencies, then
 * passing the lowest and highest rarity to PopulateRarityRange.
 */
using MisaFen;
using TMPro;
using UnityEngine;
using UnityEngine.UI;

public class GachaTileScript : MonoBehaviour
{
    // General
    [SerializeField] private Image gachaArt;
    [SerializeField] private LORNETIATextMeshProUGUI gachaName;
    [SerializeField] private LORNETIATextMeshProUGUI gachaDesc;
    [SerializeField] private GameObject expirationTimeGroup;
    [SerializeField] private LORNETIATextMeshProUGUI expirationTime;
    [SerializeField] private StackBubbleSpawner stackSpawner;
    [SerializeField] private GameObject newLabel;
    [SerializeField] private GameObject secondaryStickerGroup;
    [SerializeField] private LORNETIATextMeshProUGUI secondarySticker;

    // SuperStar Info
    [Header("SuperStar Info")]
    [SerializeField] private GameObject superstarGroup;
    [SerializeField] private Image portrait;
    [SerializeField] private LORNETIATextMeshProUGUI val_superstarName;
    [SerializeField] private LORNETIATextMeshProUGUI val_superstarTagline;
    [SerializeField] private LORNETIATextMeshProUGUI val_superstarPower;
    [SerializeField] private GameObject[] rarityStars;
    [SerializeField] private GameObject RarityRangeRoot;
    [SerializeField] private GameObject RarityRangeDash;
    [SerializeField] private GameObject RarityRangeMaxRoot;
    [SerializeField] private GameObject[] RarityRangeMinStars;
    [SerializeField] private GameObject[] RarityRangeMaxStars;


    // Currency Stuff
    [Header("Currency Info")]
    [SerializeField] private GameObject currencyGroup;
    [SerializeField] private Image currencyIcon;
    [SerializeField] private LORNETIATextMeshProUGUI val_currencyAmount;

    /// <summary>
    /// Cached tile data. It is kept between calls so that Populate(null) re-renders the tile with
    /// the previous data.
    /// </summary>
    private GachaTileData data;

    /// <summary>
    /// Returns the event ID of the cached data, or an empty string before any data has been
    /// populated.
    /// </summary>
    public string GetGachaID()
    {
        if ( data != null )
            return data.eventStatus.Event.ID;
        return string.Empty;
    }

    public void Populate( GachaTileData data )
    {
        // The bubble first gets the free-loot count. The sticker branch below then overwrites it
        // with "!!NEW" or the affordable pull count, so the free-loot value is not what finally
        // shows.
        if ( stackSpawner != null && data != null )
        {
            stackSpawner.gameObject.SetActive( true );
            stackSpawner.SetCount( GachaEventDataManager.GetFreeLootCount( data.eventStatus ), false );
        }

        // A null argument keeps the cached data. The parameter is then reassigned so the rest of
        // the method reads one variable either way.
        if ( data != null )
            this.data = data;
        data = this.data;

        if ( !string.IsNullOrEmpty( data.eventStatus.Event.GachaArt ) && gachaArt != null )
        {
            LORNETIAResourceManager.Instance.LoadOnDemandLooseTextureToImage( data.eventStatus.Event.GachaArt, gachaArt );
        }

        if ( !data.eventStatus.Event.HideTitle )
        {
            gachaName.text = LORNETIALocalization.Get( data.eventStatus.Event.Name );
        }
        else
        {
            gachaName.text = string.Empty;
        }
        
        gachaDesc.text = LORNETIALocalization.Get( data.eventStatus.Event.Description );

        // The timer is shown only for limited-time events that don't hide it. It is refreshed at
        // once so the text is correct before the first Update.
        if ( !data.eventStatus.Event.HideTimer && data.eventStatus.LimitedTimeGacha )
        {
            expirationTimeGroup.SetActive( true );
            UpdateCountDownTimer();
        }
        else
        {
            expirationTimeGroup.SetActive( false );
        }

        // Sticker
        if ( data.isNew )
        {
            if ( stackSpawner != null )
                stackSpawner.SetCountString( "!!NEW", false );
            if ( newLabel != null )
                newLabel.SetActive( true );
        }
        else
        {
            // For tiles that are not new, the bubble shows how many pulls the balance can pay for.
            // For example, 250 currency at cost 100 gives 2.5, floored to 2. An event with no
            // currency leaves the balance at 0, which gives 0.
            int CurrentCurrency = 0;
            if ( data.eventStatus.Event.Currency != null )
            {
                CurrentCurrency = PlayerInfoScript.Instance.SaveData.ResourcesData.GetCurrencyAmount( data.eventStatus.Event.Currency.ID );
            }
            if ( stackSpawner != null )
                stackSpawner.SetCount( (int)Mathf.Floor( CurrentCurrency / (float)data.eventStatus.Event.Cost ), false );
            if ( newLabel != null )
                newLabel.SetActive( false );

            if ( !string.IsNullOrEmpty( data.eventStatus.Event.SecondarySticker ) )
            {
                if ( secondaryStickerGroup != null )
                    secondaryStickerGroup.SetActive( true );
                if ( secondarySticker != null )
                    secondarySticker.text = LORNETIALocalization.Get( data.eventStatus.Event.SecondarySticker );
            }
            else
            {
                if ( secondaryStickerGroup != null )
                    secondaryStickerGroup.SetActive( false );
            }
        }

        if ( UIManager.Instance.R2_Active )
        {
            int CurrentCurrency = 0;

            // The currency group is visible only when the event has a currency. The amount text
            // still gets set, and reads 0 without a currency.
            if ( currencyGroup != null )
                currencyGroup.SetActive( data.eventStatus.Event.Currency != null );

            if ( data.eventStatus.Event.Currency != null )
            {
                CurrentCurrency = PlayerInfoScript.Instance.SaveData.ResourcesData.
                    GetCurrencyAmount( data.eventStatus.Event.Currency.ID );
            }

            if ( currencyIcon != null && data.eventStatus.Event.Currency != null )
                LORNETIAResourceManager.Instance.LoadOnDemandLooseTextureToImage( data.eventStatus.Event.Currency.IconTexture, currencyIcon );

            if ( val_currencyAmount != null )
                val_currencyAmount.text = CurrentCurrency.ToString();

            // SuperStar Info
            GachaFeaturedItem Featured = GetCurrentFeaturedItem();
            // The superstar panel uses only the poster of the first featured item. Without one,
            // the panel is hidden instead of keeping stale content.
            if ( Featured != null && Featured.item != null && Featured.item.Poster != null )
            {
                PopulateSuperstar( Featured.item.Poster.ID );
            }
            else if ( superstarGroup != null )
            {
                superstarGroup.SetActive( false );
            }
        }

        if ( RarityRangeRoot != null )
        {
            // The starting values are sentinels. If no reward adds a rarity, min stays at 99 and
            // max at 0, so min > max and PopulateRarityRange hides the range.
            int MinRarity = 99;
            int MaxRarity = 0;
            RewardEntry[] AllReards = data.eventStatus.Event.WeightTable.AllPossibleRewards;
            if ( AllReards != null )
            {
                foreach ( RewardEntry reward in AllReards )
                {
                    if ( reward.ItemRewarded.ItemType == InventoryItemType.Poster )
                    {
                        // Posters with no wrestler to recruit add nothing to the range.
                        if ( reward.ItemRewarded.Poster.WrestlerToRecruit != null )
                        {
                            int rarity = reward.ItemRewarded.Poster.WrestlerToRecruit.Rarity;
                            if ( rarity < MinRarity )
                                MinRarity = rarity;
                            if ( rarity > MaxRarity )
                                MaxRarity = rarity;
                        }
                    }
                    else if ( reward.ItemRewarded.ItemType == InventoryItemType.Currency )
                    {
                        // Only currencies tied to a character shard group count. Their rarity is
                        // the group's BaseRarity, and zero or negative values are ignored.
                        if ( !string.IsNullOrEmpty( reward.ItemRewarded.Currency.CharacterShardGroupId ) )
                        {
                            int rarity = DataManager<SSGroupDataManager, SSGroupData>.
                                Instance.GetData( reward.ItemRewarded.Currency.CharacterShardGroupId, true ).BaseRarity;
                            if ( rarity > 0 )
                            {
                                if ( rarity < MinRarity )
                                    MinRarity = rarity;
                                if ( rarity > MaxRarity )
                                    MaxRarity = rarity;
                            }
                        }
                    }
                }
            }
            PopulateRarityRange( MinRarity, MaxRarity );
        }
    }

    private void UpdateCountDownTimer()
    {
        // The lookup runs only while the timer group is visible in the hierarchy. This keeps
        // hidden tiles from querying every frame.
        if ( expirationTimeGroup.activeInHierarchy )
        {
            uint TimeLeft = DataManager<GachaEventDataManager, GachaEventData>.Instance.GetEventGachaTimeLeft( data.eventStatus );
            // The remaining time is cast from uint to int before it is formatted as a days string.
            expirationTime.text = PlayerInfoScript.BuildSeasonDaysString( (int)TimeLeft );
        }
    }

    /// <summary>
    /// Refreshes the countdown text every frame.
    /// </summary>
    private void Update()
    {
        UpdateCountDownTimer();
    }

    /// <summary>
    /// Forwards the click to the cached data, which decides what a tap on the tile does.
    /// </summary>
    public void OnClick()
    {
        data.OnClick();
    }

    /// <summary>
    /// Returns the event's first featured item, or null when it has none.
    /// </summary>
    GachaFeaturedItem GetCurrentFeaturedItem()
    {
        GachaEventData gachaData = data.eventStatus.Event;

        GachaFeaturedItem Item = null;
        int featuredCount = gachaData.GetFeaturedItemCount();
        if ( featuredCount <= 0 )
            return null;

        Item = gachaData.GetFeaturedItem( 0 );

        return Item;
    }

    /// <summary>
    /// Shows the wrestler recruited by the given poster ID. The group is hidden, and nothing else
    /// is touched, when the poster or its wrestler is missing.
    /// </summary>
    public void PopulateSuperstar( string _ssid )
    {
        bool Success = true;

        PosterData _poster = DataManager<PosterDataManager, PosterData>.Instance.GetData( _ssid, true );
        if ( _poster == null )
            Success = false;

        else if ( _poster.WrestlerToRecruit == null )
            Success = false;
        WrestlerData _data = _poster != null ? _poster.WrestlerToRecruit : null;

        if ( _data == null )
            Success = false;

        if ( superstarGroup != null )
            superstarGroup.SetActive( Success );

        if ( !Success )
            return;

        if ( portrait != null )
        {
            LORNETIAResourceManager.Instance.LoadOnDemandLooseTextureToImage( _data.PortraitTextureBig, portrait );
        }

        if ( val_superstarName != null )
            val_superstarName.text = _data.Name;

        if ( val_superstarTagline != null )
            val_superstarTagline.text = _data.Title;

        // The power shown is the value MaxOutWrestler returns for a WrestlerItem built from the
        // data. The same item also drives the star display.
        WrestlerItem Item = new WrestlerItem( _data, 0 );
        int MaxPower = Item.MaxOutWrestler();

        if ( val_superstarPower != null )
            val_superstarPower.text = MaxPower.ToString();

        WrestlerTileScript.SetRarityStars( Item, rarityStars );
    }

    /// <summary>
    /// Draws the star range. The minimum always gets its own stars, and the dash with the maximum
    /// stars appears only when the two differ. For example, (3, 5) shows 3 stars, a dash and 5
    /// stars, while (4, 4) shows 4 stars and hides the dash and every max star.
    /// </summary>
    void PopulateRarityRange( int minStar, int maxStar )
    {
        // Ranges outside 1 to 6, or with min above max (including the 99/0 sentinel case), hide
        // the whole range.
        if ( minStar <= 0 || maxStar > 6 || minStar > maxStar )
        {
            RarityRangeRoot.SetActive( false );
            return;
        }
        RarityRangeRoot.SetActive( true );

        WrestlerTileScript.SetRarityStars( minStar, RarityRangeMinStars);

        if ( minStar < maxStar )
        {
            RarityRangeDash.SetActive( true );
            WrestlerTileScript.SetRarityStars( maxStar, RarityRangeMaxStars );
        }

        if ( minStar == maxStar )
        {
            RarityRangeDash.SetActive( false );
            for ( int i = 0; i < RarityRangeMaxStars.Length; ++i )
            {
                RarityRangeMaxStars[ i ].SetActive( false );
            }
        }
    }
}
