/*
 * Fills one gacha result tile from a GachaResultTileData. When the data has no wrestler id, each
 * reward entry becomes an item tile. Otherwise the tile shows the first reward as a shard, where a
 * poster reward is shown through its shard currency. It also shows before and after shard
 * progress, the pull count, rarity stars and an activate or promote button. The shard grid is
 * built half a second later through Invoke, and the click handlers read the data stored by
 * Populate, so Populate must run first.
 */
using MisaFen;
using System;
using TMPro;
using UnityEngine;
using UnityEngine.UI;

public class GachaResultTileScript : MonoBehaviour
{
    [Header("Gacha Result Tile")]
    [SerializeField] private GameObject ItemAttachPoint = null;
    [SerializeField] private GameObject PosterAttachPoint = null;
    [SerializeField] private GameObject PosterLayoutParent = null;
    [SerializeField] private GameObject ShardsGrid = null;
    [SerializeField] private GameObject ShardAttachPoint = null;
    [SerializeField] private GameObject ShardDisplayRoot = null;
    [SerializeField] private GameObject ShardAndPosterDisplayGroup = null;
    [SerializeField] private LORNETIATextMeshProUGUI AmtVal = null;
    [SerializeField] private LORNETIATextMeshProUGUI ShardChangeVal = null;
    [SerializeField] private GameObject[] RarityEmptyStars = null;
    [SerializeField] private GameObject[] RarityStars = null;
    [SerializeField] private GameObject[] RarityPulseStars = null;
    [SerializeField] private RectTransform ProgbarFillOld = null;
    [SerializeField] private RectTransform ProgbarFillNew = null;
    [SerializeField] private LORNETIATextMeshProUGUI ProgbarVal = null;
    [SerializeField] private ShardProgressBarScript ShardProgressBar = null;
    [SerializeField] private GameObject ButtonActivate = null;
    [SerializeField] private GameObject ButtonPromote = null;
    [SerializeField] private LORNETIATextMeshProUGUI PullVal = null;

    /// <summary>
    /// Caps the tiles in PopulateShardsGrid; one slot is given up when the first reward is an owned
    /// poster.
    /// </summary>
    public const int MAX_NONJAEGER_REWARDS = 5;
    public const int MAX_JAEGER_REWARDS_WITHOUT_POSTER = 5;
    public const int MAX_JAEGER_REWARDS_WITH_POSTER = 3; // this is the number when there *is* a poster; subtract one if poster is pre-owned
    /// <summary>
    /// Kept by Populate because the delayed PopulateShardsGrid and the click handlers read it
    /// later.
    /// </summary>
    private GachaResultTileData data;

    public void Populate(GachaResultTileData data)
    {
        this.data = data;
        // A null or empty WrestlerId selects plain item tiles; any id selects the shard and poster
        // layout.
        if (string.IsNullOrEmpty(data.WrestlerId))
        {
            PopulateNonJaegerRewards();
        }
        else
        {
            PopulateJaegerRewards();
        }
    }

    private void PopulateNonJaegerRewards()
    {
        /////////////////////
        // initial rewards //
        /////////////////////
        ShardAndPosterDisplayGroup.SetActive(false);
        // One tile per entry with no cap, unlike the shard grid.
        foreach (RewardEntry entry in data.RewardEntries)
        {
            GameObject item = ItemAttachPoint.InstantiateAsChild(UIPrefabs.GetPrefab("all_item_tile"));

            ItemTileScript tile = item.GetComponent<ItemTileScript>();
            tile.Populate(entry.ItemRewarded, ItemNumberOrientation.Below, entry.Amount); // number below, amount is count from reward entry
        }
    }

    private void PopulateJaegerRewards()
    {
        ////////////////////////////
        // set shard/poster stuff //
        ////////////////////////////
        ShardDisplayRoot.SetActive(true);
        // Indexes the first entry unchecked, so a wrestler result needs at least one reward entry.
        InventoryItem firstItem = data.RewardEntries[0].ItemRewarded;
        // poster?
        if (firstItem.Poster != null)
        {
            // An owned poster gets its own tile; any other poster usage hides the poster column,
            // if there is one.
            if (firstItem.PosterUsage == posterUsageType.Own)
            {
                GameObject posterTileGO = PosterAttachPoint.InstantiateAsChild(UIPrefabs.GetPrefab("all_item_tile"));
                posterTileGO.GetComponent<ItemTileScript>().Populate(firstItem);
            }
            else if (PosterLayoutParent != null)
            {
                PosterLayoutParent.SetActive(false);
            }

            // From here on the main tile shows the shard currency the poster converts into, not
            // the poster itself.
            firstItem = PosterToShardRewardItem(firstItem.Poster);
        }
        else if (PosterLayoutParent != null)
        {
            PosterLayoutParent.SetActive(false);
        }
        // shard
        GameObject shardTileGO = ShardAttachPoint.InstantiateAsChild(UIPrefabs.GetPrefab("all_item_tile"));
        shardTileGO.GetComponent<ItemTileScript>().Populate(firstItem);

        int baseCost = data.ShardCost;

        // set the before/after bar
        if (baseCost > 0)
        {
            // With ShardCost 100, 40 shards before the pull and 70 after, the text reads "70 /
            // 100", the old fill is 0.4 and the new fill is 0.7; amounts past the cost clamp to a
            // full bar.
            ProgbarVal.text = $"{data.InventoryShardAmount} / {baseCost}";
            ProgbarFillOld.SetLocalScaleX(Mathf.Clamp01(data.PreGachaInventoryShardAmount / (float)baseCost));
            ProgbarFillNew.SetLocalScaleX(Mathf.Clamp01(data.InventoryShardAmount / (float)baseCost));
        }
        else
        {
            // With no cost, both bars are scaled against the current amount: 20 before and 50
            // after gives an old fill of 0.4 and a full new fill. Zero shards leaves both bars
            // empty, so the division below never has a zero divisor.
            ProgbarVal.text = data.InventoryShardAmount.ToString();
            if (data.InventoryShardAmount > 0)
            {
                ProgbarFillOld.SetLocalScaleX(Mathf.Clamp01(data.PreGachaInventoryShardAmount / (float)data.InventoryShardAmount));
                ProgbarFillNew.SetLocalScaleX(1);
            }
            else
            {
                ProgbarFillOld.SetLocalScaleX(0);
                ProgbarFillNew.SetLocalScaleX(0);
            }
        }

        // The progress bar is optional and gets the same current-to-cost ratio as the new fill.
        if (ShardProgressBar != null)
        {
            ShardProgressBar.Populate(data.InventoryShardAmount, baseCost, Mathf.Clamp01(data.InventoryShardAmount / (float)baseCost), false);
        }

        // set shard total
        ShardChangeVal.text = $"+{data.GachaShardAmount}";

        // Shows the number of reward entries, for example "x3" for three entries.
        PullVal.text = "x" + data.RewardEntries.Count.ToString();
        // set rarity rating
        WrestlerTileScript.SetRarityStars(data.Rarity, RarityStars);

        // Loops over RarityStars but indexes RarityPulseStars, so the pulse array must be at least
        // as long. Slots from the current rarity up to, but not including, the promote rarity
        // pulse. Rarity 2 with PromoteRarity 4 lights indices 2 and 3.
        for (int i = 0; i < RarityStars.Length; i++)
        {
            RarityPulseStars[i].SetActive(data.Rarity <= i && i < data.PromoteRarity);
        }

        // what buttons should be there?
        if (ButtonActivate != null)
        {
            // Activate and PosterActivate share one button.
            ButtonActivate.SetActive(data.Mode == ActivatePromoteController.Mode.Activate || data.Mode == ActivatePromoteController.Mode.PosterActivate);
        }
        if (ButtonPromote != null)
        {
            ButtonPromote.SetActive(data.Mode == ActivatePromoteController.Mode.Promote);
        }

        // Invoke finds the method by its string name, so renaming PopulateShardsGrid breaks the
        // call without a compile error.
        Invoke("PopulateShardsGrid", 0.5f);
    }

    private void PopulateShardsGrid()
    {
        // ShardsGrid must carry a LayoutElement. It is taken out of its parent's layout and
        // rebuilt before tiles are added.
        LayoutElement layout = ShardsGrid.GetComponent<LayoutElement>();
        layout.ignoreLayout = true;
        LayoutRebuilder.ForceRebuildLayoutImmediate(ShardsGrid.transform as RectTransform);

        ItemTileScript lastTile = null;
        InventoryItem lastItem = null;
        int sum = 0;

        int start = 0;
        // With 7 entries and no owned poster, entries 0 to 4 get tiles and 2 remain. With an owned
        // first poster, start is 1 and the cap drops to 4, so entries 1 to 3 get tiles and 3
        // remain.
        int maxTiles = Mathf.Min(data.RewardEntries.Count, MAX_NONJAEGER_REWARDS); // max # of tiles we will allow to be displayed
        if (data.RewardEntries[0].ItemRewarded.PosterUsage == posterUsageType.Own)
        {
            start = 1;
            maxTiles = Mathf.Min(data.RewardEntries.Count, MAX_NONJAEGER_REWARDS - 1);
        }
        int i = start;
        for (; i < maxTiles; i++)
        {
            // sum is reset for each tile. A poster entry counts its DupeValue and is shown as its
            // shard currency.
            sum = data.RewardEntries[i].Amount;
            lastItem = data.RewardEntries[i].ItemRewarded;
            if (lastItem.Poster != null)
            {
                sum = lastItem.Poster.DupeValue;
                lastItem = PosterToShardRewardItem(lastItem.Poster);
            }
            GameObject tileGO = ShardsGrid.InstantiateAsChild(UIPrefabs.GetPrefab("all_item_tile"));
            lastTile = tileGO.GetComponent<ItemTileScript>();
            lastTile.Populate(lastItem, ItemNumberOrientation.Below, sum);
        }

        // make "plus" sign for another 5th tile
        int extraRemainingTiles = Mathf.Max(0, data.RewardEntries.Count - i);
        // Remaining entries fold into the last tile. If entry 4 has 10 and entries 5 and 6 have 10
        // and 20, that tile shows 40 and ShowXtra gets 2.
        if (extraRemainingTiles > 0 && lastTile != null)
        {
            for (; i < data.RewardEntries.Count; i++)
            {
                sum += (data.RewardEntries[i].ItemRewarded.Poster == null ? data.RewardEntries[i].Amount : data.RewardEntries[i].ItemRewarded.Poster.DupeValue);
            }
            lastTile.Populate(lastItem, ItemNumberOrientation.Below, sum);
            lastTile.ShowXtra(extraRemainingTiles);
        }
    }

    private InventoryItem PosterToShardRewardItem(PosterData poster)
    {
        // Wraps the currency looked up by the poster's ConvertToShardId in a new InventoryItem.
        return new InventoryItem(CurrencyDataManager.Instance.GetData(poster.ConvertToShardId, true));
    }

    public void OnClickActivate()
    {
        // This repeats the button visibility rule, so the handler does nothing in other modes.
        if (data.Mode == ActivatePromoteController.Mode.Activate || data.Mode == ActivatePromoteController.Mode.PosterActivate)
        {
            ActivatePromoteController.Show(data.Mode.Value, data.WrestlerId);
        }
    }

    public void OnClickPromote()
    {
        if (data.Mode == ActivatePromoteController.Mode.Promote)
        {
            WrestlerItem wrestler = Singleton<PlayerInfoScript>.Instance.SaveData.ResourcesData.GetWrestler(data.WrestlerId);
            // A wrestler in the fight card blocks promotion with a localized warning. A wrestler
            // not found in the save data still opens the promote screen.
            if (wrestler != null && wrestler.InFightCard)
            {
                // character in fight card, show popup
                Singleton<SimplePopupController>.Instance.ShowMessage(
                    LORNETIALocalization.Get("!!WARNINGMESSAGE_CHARACTERLOCKED_FIGHTCARD"),
                    LORNETIALocalization.Get("!!WARNINGMESSAGE_CHARACTERLOCKED_FIGHTCARD_DESC"));
            }
            else
            {
                ActivatePromoteController.Show(data.Mode.Value, data.WrestlerId);
            }
        }
    }
}
