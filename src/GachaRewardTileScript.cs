/*
 * Shows one possible gacha reward. Populate clears the spawn point, creates an item tile for the
 * reward and sets the label for the reward type. Character rewards record the poster's wrestler,
 * star range and duplicate shard value, and a tile click queues the poster detail screen with
 * those values. Shard rewards record the shard range and show the player's progress toward
 * unlocking or promoting the matching character.
 */
using MisaFen;
using UnityEngine;
using TMPro;
using UnityEngine.UI;

public class GachaRewardTileScript : MonoBehaviour
{
    public delegate void CallbackDelegate(GachaRewardTileScript tile);

    [SerializeField]
    private GameObject itemSpawn = null;
    [SerializeField]
    private LORNETIATextMeshProUGUI range = null;

    private bool isPosterOnClick;

    private WrestlerItem mCurrentWrestler;
    private int pullMinStars;
    private int pullMaxStars;
    private int pullMinShards;
    private int pullMaxShards;
    private int pullConvertShards;

    public ShardProgressBarScript ShardProgressBar;
    public CallbackDelegate OnClickCallback = null;

    private GachaRewardTileData data;
    public GachaRewardTileData Data
    {
        get { return data; }
    }

    public void Start()
    {
    }

    public void Populate(GachaRewardTileData data)
    {
        this.data = data;
        isPosterOnClick = false;

        // clear out the previous tile
        itemSpawn.transform.DestroyAllChildren();

        // instantiate the reward item
        ItemTileScript tile = ItemTileScript.CreateItemTile(itemSpawn.transform);
        if (tile)
        {
            tile.Populate(data.itemRewarded);
        }

        switch (data.type)
        {
            //Keep in line with the enum GachaRewardType in GachaData and other locales that handle this type
            case GachaRewardType.Wrestler:
                range.text = string.Empty;
                // Character tiles are drawn 1.2 times larger and 15 units lower, with their rarity
                // stars hidden.
                tile.transform.localScale = new Vector3(1.2f, 1.2f, 1f);
                tile.transform.SetLocalPositionY(-15f);
                tile.SupressRarityStars();
                isPosterOnClick = true;
                mCurrentWrestler = new WrestlerItem(data.itemRewarded.Poster.WrestlerID, 0);
                pullMinStars = data.min;
                pullMaxStars = data.max;
                // DupeValue is the shard count the poster converts into, passed to the detail
                // screen as pullConvertShards.
                pullConvertShards = data.itemRewarded.Poster.DupeValue;
                break;
            case GachaRewardType.Shard:
                // Equal bounds show one number with group separators, for example 1500 as "1,500"
                // in cultures that use commas. Otherwise a localized range pattern gets min and
                // max.
                if (data.min == data.max)
                {
                    range.text = string.Format("{0:n0}", data.min);
                }
                else
                {
                    range.text = string.Format(LORNETIALocalization.Get("!!GACHA_REWARD_TP_RANGE"), data.min, data.max);
                }
                pullMinShards = data.min;
                pullMaxShards = data.max;
                ShowShardProgressBar();
                break;
            case GachaRewardType.Skin:
                // Skins show their name instead of an amount.
                range.text = data.itemRewarded.Skin.SkinVisual.SkinName;
                break;
            default:
                if (data.min == data.max)
                {
                    range.text = string.Format("{0:n0}", data.min);
                }
                else
                {
                    range.text = string.Format(LORNETIALocalization.Get("!!GACHA_REWARD_DEFAULT_RANGE"), data.min, data.max);
                }
                break;
        }
        // The flag is reset on each populate, so only character tiles open the poster screen.
        if (isPosterOnClick)
        {
            tile.onClick = OnClickGachaPoster;
        }
    }

    private void ShowShardProgressBar()
    {
        if (ShardProgressBar == null)
        {
            return;
        }

        CurrencyData shardCurrency = data.itemRewarded.Currency;
        // Current shard count comes from save data by the shard currency's ID.
        int shardAmount = Singleton<PlayerInfoScript>.Instance.SaveData.ResourcesData.GetCurrencyAmount(shardCurrency.ID);
        int totalAmount = 0;
        WrestlerItem wrestler = Singleton<PlayerInfoScript>.Instance.SaveData.ResourcesData.GetWrestlerBySSGroupID(data.itemRewarded.Currency.CharacterShardGroupId);

        // With no owned wrestler in the shard group, the target is the base wrestler's unlock
        // cost; otherwise it is the current form's promotion cost. 30 shards against a cost of 60
        // gives a fill of 0.5.
        if (wrestler == null)
        {
            var ssGroupData = SSGroupDataManager.Instance.GetData(data.itemRewarded.Currency.CharacterShardGroupId, true);
            totalAmount = ssGroupData.BaseWrestler.UnlockShardCost;
        }
        else
        {
            totalAmount = wrestler.Form.PromotionShardCost;
        }

        // The bar root is switched on only here, so non-shard tiles never enable it.
        ShardProgressBar.ShardBarRoot.SetActive(true);
        ShardProgressBar.Populate(shardAmount, totalAmount, Mathf.Clamp01(shardAmount * 1.0f / (totalAmount * 1.0f)), true);
    }

    //Due to ambiguity with poster rarity enum
    private string IntToRarityString(int value)
    {
        // Builds plain text, for example "rarity = 3" for 3.
        return "rarity = " + value;
    }

    /// <summary>
    /// The clicked object is ignored; every value comes from the fields set by the last Populate.
    /// </summary>
    public void OnClickGachaPoster(GameObject go)
    {
        UIScreen.ScreenInfo info = new UIScreen.ScreenInfo();
        info.Add("wrestler", mCurrentWrestler);
        info.Add("showCurrent", false);
        info.Add("pullMinStars", pullMinStars);
        info.Add("pullMaxStars", pullMaxStars);
        info.Add("pullMinShards", pullMinShards);
        info.Add("pullMaxShards", pullMaxShards);
        info.Add("pullConvertShards", pullConvertShards);
        var detailController = Singleton<UIManager>.Instance.GetScreen<GachaDetailController>();
        // loot_id is added only when the detail screen exists, has a selected gacha, and that
        // gacha has an event.
        if(detailController != null && detailController.GetSelectedGacha() != null && detailController.GetSelectedGacha().Event != null)
        {
            info.Add("loot_id", detailController.GetSelectedGacha().Event.ID);
        }
        // The screen push is queued by UIManager rather than shown at once.
        Singleton<UIManager>.Instance.QueuePush("frontEnd_poster_detail", info);
    }
}
