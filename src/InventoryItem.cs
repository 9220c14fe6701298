/*
 * Wraps one inventory entry that holds at most one of a poster, badge, currency or skin, with
 * ItemType recording which. Each Fill overload calls Clear first so only the matching reference
 * stays set, and the constructors route into Fill. The ID, name and description accessors switch
 * on ItemType and fall back to an empty string when the matching reference is null.
 * LoadItemTextureToImage resolves a texture name the same way and starts an asynchronous load into
 * a UI Image. It tracks the running load for each Image in a static dictionary, so a newer request
 * cancels the older one.
 */
using System;
using System.Collections.Generic;
using MisaFen;
using UnityEngine;
using UnityEngine.UI;

public class InventoryItem
{
    public InventoryItem()
    {
    }

    /// <summary>
    /// Looks the ID up in the poster, currency and skin tables (all three lookups always run) and
    /// fills from the first hit in that order; if none matches, no Fill runs and every member keeps
    /// its default.
    /// </summary>
    public InventoryItem(string _id)
    {
        var poster =
            DataManager<PosterDataManager, PosterData>.Instance.GetData(_id);
        var currency =
            DataManager<CurrencyDataManager, CurrencyData>.Instance.GetData(_id);
        var skin =
            DataManager<SkinDataManager, SkinData>.Instance.GetData(_id);

        if (poster != null)
        {
            Fill(poster);
        }
        else if (currency != null)
        {
            Fill(currency);
        }
        else if (skin != null)
        {
            Fill(skin);
        }
    }

    public InventoryItem(PosterData poster)
    {
        Fill(poster);
    }

    public InventoryItem(BadgeData badge, int dropLevel)
    {
        Fill(badge, dropLevel);
    }

    public InventoryItem(CurrencyData currency)
    {
        Fill(currency);
    }

    public InventoryItem(SkinData skin)
    {
        Fill(skin);
    }

    /// <summary>
    /// Set from the data by the poster and badge fills and forced to -1 for currency; Clear and the
    /// skin fill leave it unchanged, so a refilled item keeps its earlier value there.
    /// </summary>
    public int Rarity;

    public InventoryItemType ItemType { get; set; }

    public BadgeItem Badge { get; set; }

    public PosterData Poster { get; set; }

    public CurrencyData Currency { get; set; }

    public SkinData Skin { get; set; }

    public PosterUsageType PosterUsage;
    public int Balance;
    public bool FirstTimeCollected { get; set; }

    /// <summary>
    /// Drops the four data references and marks the item Empty; Rarity, PosterUsage, Balance and
    /// FirstTimeCollected are not reset here.
    /// </summary>
    public void Clear()
    {
        Badge = null;
        Poster = null;
        Currency = null;
        Skin = null;
        ItemType = InventoryItemType.Empty;
    }

    public void Fill(PosterData poster)
    {
        Clear();
        Poster = poster;
        Rarity = poster.Rarity;
        ItemType = InventoryItemType.Poster;
    }

    /// <summary>
    /// The badge data is wrapped in a new BadgeItem, and the drop level is stored on that wrapper
    /// as its BadgeLevel.
    /// </summary>
    public void Fill(BadgeData badge, int dropLevel)
    {
        Clear();
        Badge = new BadgeItem(badge);
        Rarity = badge.Rarity;
        Badge.BadgeLevel = dropLevel;
        ItemType = InventoryItemType.Badge;
    }

    public void Fill(CurrencyData currency)
    {
        Clear();
        Currency = currency;
        Rarity = -1;
        ItemType = InventoryItemType.Currency;
    }

    public void Fill(SkinData skin)
    {
        Clear();
        Skin = skin;
        ItemType = InventoryItemType.Skin;
    }

    public override bool Equals(object obj)
    {
        if (obj == null)
        {
            return false;
        }

        // Any InventoryItem argument goes to the typed overload below.
        InventoryItem invItem = obj as InventoryItem;
        if (invItem != null)
        {
            return Equals(invItem);
        }

        return base.Equals(invItem);
    }

    /// <summary>
    /// Two items are equal when they are the same object, or when they share ItemType and, for
    /// posters and badges, hold references the == operator treats as equal. Currency, skin and
    /// empty items are equal only by reference, since the switch returns false for them.
    /// </summary>
    public bool Equals(InventoryItem item)
    {
        if (item == null)
        {
            return false;
        }

        if (ReferenceEquals(this, item))
        {
            return true;
        }

        if (ItemType != item.ItemType)
        {
            return false;
        }

        switch (ItemType)
        {
            case InventoryItemType.Poster:
                return Poster == item.Poster;

            case InventoryItemType.Badge:
                return Badge == item.Badge;

            default:
                return false;
        }
    }

    /// <summary>
    /// Returns the ID of whichever reference ItemType selects, reading a badge's ID from its Form;
    /// a selected reference that is null, or any other type, yields an empty string.
    /// </summary>
    public string GetItemID()
    {
        switch (ItemType)
        {
            case InventoryItemType.Badge:
                if (Badge != null)
                {
                    return Badge.Form.ID;
                }

                break;

            case InventoryItemType.Currency:

                if (Currency != null)
                {
                    return Currency.ID;
                }

                break;

            case InventoryItemType.Poster:

                if (Poster != null)
                {
                    return Poster.ID;
                }

                break;

            case InventoryItemType.Skin:

                if (Skin != null)
                {
                    return Skin.ID;
                }

                break;
        }

        return string.Empty;
    }

    /// <summary>
    /// Maps each Image to the coroutine ID of its pending on-demand load. Being static, it is
    /// shared by every InventoryItem, and each Image has at most one entry at a time.
    /// </summary>
    private static Dictionary<Image, int> odlInProgress =
        new Dictionary<Image, int>();

    public void LoadItemTextureToImage(Image image, Action<string, Texture, object> loadTextureCallback = null, object loadTextureCallbackParam = null)
    {
        if (image == null)
        {
            return;
        }

        int renderCoroutineId;

        // An earlier load into the same Image is stopped and its entry removed before a new one
        // starts; without the removal, the Dictionary.Add below would throw on the duplicate key.
        if (odlInProgress.TryGetValue(image, out renderCoroutineId))
        {
            LORNETIAResourceManager.Instance
                .StopLoadResourceCoroutine(renderCoroutineId);
            odlInProgress.Remove(image);

            LORNETIAResourceManager.Instance.RemoveOdlLoadingIcon(image);
        }

        // Destroys the whole GameObject carrying any LoadingODLScript found under the Image before
        // a new load begins.
        LoadingODLScript loader = image.gameObject
            .GetComponentInChildren<LoadingODLScript>();
        if (loader != null)
        {
            UnityEngine.Object.Destroy(loader.gameObject);
        }

        string textureName = null;
        Sprite sprite = null;
        string badgeName = null;

        // Badges select no texture name, so they reach the last branch and the callback receives
        // nulls.
        switch (ItemType)
        {
            case InventoryItemType.Poster:

                if (Poster != null)
                {
                    textureName = Poster.PosterTexture;
                }

                break;

            case InventoryItemType.Badge:

                break;

            case InventoryItemType.Currency:

                if (Currency != null)
                {
                    textureName = Currency.IconTexture;
                }

                break;

            case InventoryItemType.Skin:

                if (Skin != null)
                {
                    textureName = Skin.SkinVisual.SkinIcon;
                }

                break;
        }

        if (sprite != null)
        {
            image.sprite = sprite;
            image.gameObject.SetActive(true);
            image.enabled = true;

            if (loadTextureCallback != null)
            {
                loadTextureCallback(badgeName, sprite.texture, loadTextureCallbackParam);
            }
        }
        else if (!string.IsNullOrEmpty(textureName))
        {
            // The returned coroutine ID is recorded so a later call can cancel it; the completion
            // lambda removes that entry first, then forwards the loaded texture and parameter to
            // the caller's callback.
            odlInProgress.Add(image, LORNETIAResourceManager.Instance.LoadOnDemandLooseTextureToImage(
                    textureName,
                    image,
                    null,
                    (string _textureName, Texture loadedTexture, object callbackParam) =>
                    {
                        odlInProgress.Remove(image);

                        // If there is a callback, invoke it after the
                        // texture has loaded
                        if (loadTextureCallback != null)
                        {
                            loadTextureCallback(_textureName, loadedTexture, callbackParam);
                        }
                    }
                    , false, true, loadTextureCallbackParam));
        }
        else if (loadTextureCallback != null)
        {
            // With nothing to load, the callback still runs once with a null name and texture, so
            // a caller waiting on it gets an answer.
            loadTextureCallback(null, null, loadTextureCallbackParam);
        }
    }

    /// <summary>
    /// Same switch as GetItemID but reads the display name; skins take theirs from SkinVisual.
    /// </summary>
    public string GetItemName()
    {
        switch (ItemType)
        {
            case InventoryItemType.Badge:

                if (Badge != null)
                {
                    return Badge.Form.Name;
                }

                break;

            case InventoryItemType.Currency:

                if (Currency != null)
                {
                    return Currency.CurrencyName;
                }

                break;

            case InventoryItemType.Poster:

                if (Poster != null)
                {
                    return Poster.Name;
                }

                break;

            case InventoryItemType.Skin:

                if (Skin != null)
                {
                    return Skin.SkinVisual.SkinName;
                }

                break;
        }

        return string.Empty;
    }

    /// <summary>
    /// Skins have no case here and return an empty string; a poster returns its recruitable
    /// wrestler's Title, or the fixed text "Poster" when it has no wrestler to recruit.
    /// </summary>
    public string GetItemDescription()
    {
        switch (ItemType)
        {
            case InventoryItemType.Badge:

                if (Badge != null)
                {
                    return Badge.Form.Description;
                }

                break;

            case InventoryItemType.Currency:

                if (Currency != null)
                {
                    return Currency.Description;
                }

                break;

            case InventoryItemType.Poster:

                if (Poster != null)
                {
                    var wrestler = Poster.WrestlerToRecruit;
                    if (wrestler == null)
                    {
                        return "Poster";
                    }
                    return wrestler.Title;
                }

                break;
        }

        return string.Empty;
    }

    /// <summary>
    /// True only for a currency item whose data is present and whose category matches; items of any
    /// other type never match.
    /// </summary>
    public bool IsCurrencyCategory(CurrencyCategoryEnum category)
    {
        return ItemType == InventoryItemType.Currency
               &&
               Currency != null
               &&
               Currency.CurrencyCategory == category;
    }
}
