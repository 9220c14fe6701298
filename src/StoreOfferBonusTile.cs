/*
 * Shows one reward entry of a store offer as an icon, name, count and rarity stars, and opens a
 * matching detail view when tapped. Populate must run before OnClick, because OnClick reads the
 * entry Populate stores. A tapped bag-token currency opens the grab bag screen, other currencies
 * open the loot modal, and posters open the poster details popup. The flag set through
 * SetFactionBonusLabel both toggles the label and is passed on to the loot modal.
 */
using MisaFen;
using System;
using System.Collections.Generic;
using TMPro;
using UnityEngine;
using UnityEngine.UI;

public class StoreOfferBonusTile : MonoBehaviour
{
    public LORNETIATextMeshProUGUI ItemDescription;
    public Image ItemImage;
    public LORNETIATextMeshProUGUI ItemCount;
    public GameObject rarityStarGroup;
    public GameObject[] rarityStars;
    [SerializeField] GameObject lblFactionBonus;

    /// <summary>
    /// Entry last passed to Populate; OnClick reads its item type, currency, poster and amount.
    /// </summary>
    private RewardEntry    mEntry;
    private List<Image>    posterStarImages = new List<Image>();
    /// <summary>
    /// Passed by reference to StoreMain.LoadSpriteToImage, so whatever it records per image
    /// persists across this tile's loads.
    /// </summary>
    private Dictionary<Image, Vector2> originalImageSizes = new Dictionary<Image, Vector2>();
    private bool bFactionBonus = false;

    public void Populate(RewardEntry entry)
    {
        mEntry = entry;

        if (ItemDescription != null)
        {
            ItemDescription.text = (entry != null) ? entry.GetItemName() : string.Empty;
        }

        if (ItemImage != null)
        {
            // The image starts hidden and stays hidden for a null entry or an entry with no
            // rewarded item; the stars are set up only when an item exists.
            ItemImage.enabled = false;

            if ((entry != null) && (entry.ItemRewarded != null))
            {
                LoadSpriteToImage(ItemImage, entry.ItemRewarded.LoadItemTextureToImage);

                StoreConfirmModals.SetupPosterStars(entry, rarityStarGroup, rarityStars);
            }
        }

        if (ItemCount != null)
        {
            // A null entry counts as 0. The label shows only for two or more: 3 is shown, while 1
            // hides the label and leaves its old text.
            int amount = (entry != null) ? entry.Amount : 0;
            ItemCount.enabled = (amount > 1);

            if (amount > 1)
            {
                ItemCount.text = LORNETIALocalization.GetFormattedNumber(amount);
            }
        }
    }

    public void SetFactionBonusLabel(bool _tf)
    {
        bFactionBonus = _tf;
        if (lblFactionBonus != null)
            lblFactionBonus.SetActive(bFactionBonus);
    }

    private void LoadSpriteToImage(Image image, Action<Image, Action<string, Texture, object>, object> loadSpriteFunction)
    {
        StoreMain.LoadSpriteToImage(image, loadSpriteFunction, ref originalImageSizes);
    }

    /// <summary>
    /// The bonus description is fetched once and reused by both currency paths; item types other
    /// than currency and poster do nothing.
    /// </summary>
    public void OnClick()
    {
        string bonus_desc = LORNETIALocalization.Get("!!OFFER_FACTION_BONUS_DESC");

        switch (mEntry.ItemRewarded.ItemType)
        {
        case InventoryItemType.Currency:
            {
                bool bShownBag = false;

                CurrencyData curData = mEntry.ItemRewarded.Currency;
                // Only a bag token whose ID finds a grab bag opens the bag view; in every other
                // currency case bShownBag stays false and the loot modal is used.
                if (curData.CurrencyCategory == CurrencyCategoryEnum.BagToken)
                {
                    GrabBagData bagData = GrabBagManager.Instance.GetFirstGrabBagInfoByTokenID(curData.ID);
                    if (bagData != null)
                    {
                        ShowGrabBagInfo(bagData, bonus_desc);
                        bShownBag = true;
                    }
                }

                if (!bShownBag)
                {
                    InventoryModalsScript.ShowLoot(mEntry.ItemRewarded.Currency, mEntry.Amount, true, bFactionBonus, bonus_desc);
                }
                break;
            }

        case InventoryItemType.Poster:
            {
                PosterManagementController.ShowPosterDetailsPopup(mEntry.ItemRewarded.Poster);
                break;
            }
        }
    }

    /// <summary>
    /// Builds a one-off grab bag with count 1 and generates its pool, then queues the grab bag
    /// screen in info mode with no progress text, no reward available and the bonus text at the
    /// bottom.
    /// </summary>
    private void ShowGrabBagInfo(GrabBagData _bagdata, string _bonus_desc)
    {
        GrabBag grabBag = new GrabBag(null, false);
        grabBag.Populate(_bagdata.ID, _bagdata, 1);

        GrabBagInfo bagInfo = new GrabBagInfo();
        bagInfo.SetAvailableGrabBag(grabBag);
        bagInfo.GeneratePool();

        var screenInfo = new UIScreen.ScreenInfo();
        screenInfo.Add("grabbag_mode",                 GrabBagMode.InfoView);
        screenInfo.Add("grabbag_progress_description", string.Empty);
        screenInfo.Add("grabbag_reward_available",     false);
        screenInfo.Add("custom_desc_bottom",           _bonus_desc);
        screenInfo.Add("grabbag",                      bagInfo);

        UIManager.Instance.QueuePush("frontEnd_grabBag", screenInfo);
    }
}
