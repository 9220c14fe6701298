using System;
using MisaFen;
using TMPro;
using UnityEngine;
using UnityEngine.UI;

/// <summary>
/// A reward/item tile: the item's icon with its count (placed by ItemNumberOrientation), rarity
/// stars, loot crate markers and an "xN more" badge. Tapping runs the tile's callback, or else
/// opens the find-item screen for the item unless redirects are switched off.
/// </summary>
public class ItemTileScript : MonoBehaviour
{
    public const string PREFAB_NAME = "all_item_tile";

    public Image itemImage;
    public LORNETIATextMeshProUGUI numAmountText;
    public LORNETIATextMeshProUGUI numAmountTextBelow;
    public LORNETIATextMeshProUGUI numAmountTextRight;
    public LORNETIATextMeshProUGUI xtraText;
    public GameObject xtraRoot;
    public GameObject rarityStarsRoot;
    public GameObject[] lootCrateIndicators;
    public UITweenController showDupTween;
    public UITweenController hideDupTween;

    /// <summary>
    /// Run with the tile's object when it is tapped, instead of the default redirect.
    /// </summary>
    public Action<GameObject> onClick;

    public RewardEntry rewardEntry { get; private set; }
    public InventoryItem inventoryItem { get; private set; }
    public int amount { get; private set; }

    private Action<GameObject> mItemCallback;
    private bool mNoRedirect;
    private string mCountPrefix = string.Empty;
    private string mCountSuffix = string.Empty;
    private string mCountDisplayOverride;
    private bool mTextColorOverridden;
    private Color mTextColor = Color.white;
    private ItemNumberOrientation mOrientation = ItemNumberOrientation.Overlapping;

    /// <summary>
    /// Creates a tile under the parent from the item tile prefab (an empty tile object when the
    /// prefab is not there).
    /// </summary>
    public static ItemTileScript CreateItemTile(Transform parent)
    {
        GameObject prefab = UIPrefabs.GetPrefab(PREFAB_NAME);
        GameObject go;
        if (prefab != null)
        {
            go = parent.InstantiateAsChild(prefab);
        }
        else
        {
            go = new GameObject(PREFAB_NAME);
            go.transform.SetParent(parent, false);
        }
        ItemTileScript tile = go.GetComponent<ItemTileScript>();
        if (tile == null)
        {
            tile = go.AddComponent<ItemTileScript>();
        }
        return tile;
    }

    /// <summary>
    /// Shows a reward; amountOverride >= 0 replaces the reward's amount.
    /// </summary>
    public void Populate(RewardEntry entry, ItemNumberOrientation orientation = ItemNumberOrientation.Overlapping, int amountOverride = -1, Action<GameObject> onClickCallback = null, Action<GameObject> itemCallback = null, bool allowRedirect = true)
    {
        rewardEntry = entry;
        int count = amountOverride >= 0 ? amountOverride : (entry != null ? entry.Amount : 0);
        Show(entry != null ? entry.ItemRewarded : null, orientation, count, onClickCallback, itemCallback, allowRedirect);
    }

    /// <summary>
    /// Shows an inventory item; amount below 0 shows no count.
    /// </summary>
    public void Populate(InventoryItem item, ItemNumberOrientation orientation = ItemNumberOrientation.Overlapping, int amount = -1, Action<GameObject> onClickCallback = null, Action<GameObject> itemCallback = null, bool allowRedirect = true)
    {
        rewardEntry = item != null ? new RewardEntry(item, Mathf.Max(amount, 0)) : null;
        Show(item, orientation, amount, onClickCallback, itemCallback, allowRedirect);
    }

    /// <summary>
    /// Shows a plain icon with a count (XP, notoriety, war score...); the name is kept as the
    /// object's name.
    /// </summary>
    public void Populate(string itemName, Sprite sprite, int amount, ItemNumberOrientation orientation, Action<GameObject> onClickCallback = null)
    {
        gameObject.name = itemName;
        rewardEntry = null;
        inventoryItem = null;
        if (itemImage != null)
        {
            itemImage.sprite = sprite;
        }
        this.amount = amount;
        mOrientation = orientation;
        onClick = onClickCallback;
        mNoRedirect = true;
        RefreshCount();
    }

    private void Show(InventoryItem item, ItemNumberOrientation orientation, int count, Action<GameObject> onClickCallback, Action<GameObject> itemCallback, bool allowRedirect)
    {
        inventoryItem = item;
        amount = count;
        mOrientation = orientation;
        if (onClickCallback != null)
        {
            onClick = onClickCallback;
        }
        mItemCallback = itemCallback;
        mNoRedirect = !allowRedirect;
        if (item != null && itemImage != null)
        {
            item.LoadItemTextureToImage(itemImage);
        }
        if (rarityStarsRoot != null)
        {
            rarityStarsRoot.SetActive(item != null && item.Rarity > 0);
        }
        RefreshCount();
    }

    public void OverrideImageColorAndMaterial(Color color, Material material)
    {
        if (itemImage != null)
        {
            itemImage.color = color;
            itemImage.material = material;
        }
    }

    public void OverrideTextColor(Color color)
    {
        mTextColorOverridden = true;
        mTextColor = color;
        RefreshCount();
    }

    public void OverrideCountPrefixAndSuffix(string prefix, string suffix)
    {
        mCountPrefix = prefix ?? string.Empty;
        mCountSuffix = suffix ?? string.Empty;
        RefreshCount();
    }

    /// <summary>
    /// Shows this text instead of the count.
    /// </summary>
    public void OverrideCountDisplay(string text)
    {
        mCountDisplayOverride = text;
        RefreshCount();
    }

    public void SetNoRedirectFlag(bool noRedirect)
    {
        mNoRedirect = noRedirect;
    }

    /// <summary>
    /// Marks the loot crates the item can drop from (one flag per crate indicator).
    /// </summary>
    public void ShowLootCrates(bool[] crates)
    {
        if (lootCrateIndicators == null)
        {
            return;
        }
        for (int i = 0; i < lootCrateIndicators.Length; i++)
        {
            if (lootCrateIndicators[i] != null)
            {
                lootCrateIndicators[i].SetActive(crates != null && i < crates.Length && crates[i]);
            }
        }
    }

    /// <summary>
    /// Shows a "+N" badge for items not shown as tiles.
    /// </summary>
    public void ShowXtra(int extraCount)
    {
        if (xtraRoot != null)
        {
            xtraRoot.SetActive(extraCount > 0);
        }
        if (xtraText != null)
        {
            xtraText.text = "+" + extraCount;
        }
    }

    public void SupressRarityStars()
    {
        if (rarityStarsRoot != null)
        {
            rarityStarsRoot.SetActive(false);
        }
    }

    public void PlayDuplicateTweens()
    {
        if (showDupTween != null)
        {
            showDupTween.Play();
        }
    }

    public void PlayDuplicateFlipOverTweens()
    {
        if (hideDupTween != null)
        {
            hideDupTween.Play();
        }
    }

    /// <summary>
    /// Tap on the tile (wired to its button).
    /// </summary>
    public void OnClickTile()
    {
        if (onClick != null)
        {
            onClick(gameObject);
        }
        else if (mItemCallback != null)
        {
            mItemCallback(gameObject);
        }
        else if (!mNoRedirect && rewardEntry != null && Singleton<UIManager>.HasInstance)
        {
            UIScreen.ScreenInfo info = new UIScreen.ScreenInfo();
            info.Add("target_currencyList", new System.Collections.Generic.List<RewardEntry> { rewardEntry });
            Singleton<UIManager>.Instance.QueuePush("frontEnd_find_item", info);
        }
    }

    private void RefreshCount()
    {
        string text = mCountDisplayOverride ?? (amount >= 0 ? mCountPrefix + amount + mCountSuffix : string.Empty);
        LORNETIATextMeshProUGUI target = numAmountText;
        if (mOrientation == ItemNumberOrientation.Below && numAmountTextBelow != null)
        {
            target = numAmountTextBelow;
        }
        else if ((mOrientation == ItemNumberOrientation.Right || mOrientation == ItemNumberOrientation.OnRight) && numAmountTextRight != null)
        {
            target = numAmountTextRight;
        }

        foreach (LORNETIATextMeshProUGUI label in new[] { numAmountText, numAmountTextBelow, numAmountTextRight })
        {
            if (label == null)
            {
                continue;
            }
            bool show = label == target && mOrientation != ItemNumberOrientation.None && (amount >= 0 || mCountDisplayOverride != null);
            label.gameObject.SetActive(show);
            if (show)
            {
                label.text = text;
                if (mTextColorOverridden)
                {
                    label.color = mTextColor;
                }
            }
        }
    }
}
