using System.Collections;
using System.Collections.Generic;
using MisaFen;
using TMPro;
using UnityEngine;

/// <summary>
/// The "where to find" popup ("frontEnd_find_item"): for an item (ScreenInfo "target_currency", or
/// the first of "target_currencyList" when several are missing) it shows the item and lists the
/// places it can be got (RewardRedirectList: offers, grab bags, loot, events, missions, daily
/// rewards, the road, PVP, fight cards).
/// </summary>
public class FindItemController : UIScreen
{
    public const string prefabName = "frontEnd_find_item";

    public Transform itemTileRoot;
    public LORNETIATextMeshProUGUI itemNameText;
    public RewardRedirectList redirectList;

    public RewardEntry TargetItem { get; private set; }
    public List<RewardEntry> TargetItems { get; private set; }

    /// <summary>
    /// Opens the popup for the item; with noRedirect the item tile does not link further.
    /// </summary>
    public static void OpenFindPopup(string itemId, bool noRedirect, int amount)
    {
        ScreenInfo info = new ScreenInfo();
        info.Add("target_currency", new RewardEntry(itemId, amount));
        info.Add("item_NO_redirect", noRedirect);
        Singleton<UIManager>.Instance.QueuePush(prefabName, info);
    }

    public override void Setup()
    {
    }

    public override IEnumerator PushRoutine(ScreenInfo info)
    {
        yield return base.PushRoutine(info);
        TargetItems = info != null ? info.TryGet<List<RewardEntry>>("target_currencyList") : null;
        TargetItem = info != null ? info.TryGet<RewardEntry>("target_currency") : null;
        if (TargetItem == null && TargetItems != null && TargetItems.Count > 0)
        {
            TargetItem = TargetItems[0];
        }
        if (TargetItem == null)
        {
            yield break;
        }

        if (itemTileRoot != null)
        {
            itemTileRoot.DestroyAllChildren();
            ItemTileScript tile = ItemTileScript.CreateItemTile(itemTileRoot);
            tile.Populate(TargetItem, ItemNumberOrientation.None);
            tile.SetNoRedirectFlag(true);
        }
        if (itemNameText != null)
        {
            itemNameText.text = TargetItem.DisplayName;
        }
        if (redirectList != null)
        {
            redirectList.Populate(TargetItem.GetItemID());
        }
    }

    public void OnClickClose()
    {
        CloseScreen();
    }
}
