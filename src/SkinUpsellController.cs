/*
 * A popup shown when the player lacks skin shards. On push it reads the cost and a premium flag
 * from the screen info, picks the matching shard currency, loads that currency's icon into the
 * image, and fills in the cost, the amount the player holds and the description. It then fills the
 * redirect list and sets the title before the base push runs.
 */
using MisaFen;
using TMPro;
using UnityEngine;
using UnityEngine.UI;

public class SkinUpsellController : PopupContentScreen
{
    [Header("Skin Upsell Content")]
    [SerializeField] private Image maskIcon;
    [SerializeField] private LORNETIATextMeshProUGUI haveAmount;
    [SerializeField] private LORNETIATextMeshProUGUI costAmount;
    [SerializeField] private LORNETIATextMeshProUGUI descriptionText;
    [SerializeField] private RewardRedirectList redirectList;

    public const string KEY_COST = "cost";
    public const string KEY_IS_PREMIUM = "isPremium";

    bool isPremium;

    public override System.Collections.IEnumerator PushRoutine(UIScreen.ScreenInfo info)
    {
        string msg = LORNETIALocalization.Get("!!MISSION_NOT_ENOUGH_CURRENCY");
        costAmount.text = info.Get<int>(KEY_COST).ToString();
        isPremium = info.Get<bool>(KEY_IS_PREMIUM);

        string currencyID = "SkinShardToken";
        // The flag chooses the currency: false uses "SkinShardToken", true uses
        // "SkinShardPremium"; both the icon and the held amount come from that choice.
        if(isPremium)
        {
            currencyID = "SkinShardPremium";
        }
        CurrencyData skinShard = DataManager<CurrencyDataManager, CurrencyData>.Instance.GetData(currencyID);
        // No completion callback is passed, so the popup carries on while the icon loads.
        MisaFen.LORNETIASingleton<MisaFen.LORNETIAResourceManager>.Instance.LoadOnDemandLooseTextureToImage(
                skinShard.IconTexture,
                maskIcon,
                null, null, false, true);
        haveAmount.text = Singleton<PlayerInfoScript>.Instance.SaveData.ResourcesData.GetCurrencyAmount(currencyID).ToString();
        descriptionText.text = skinShard.Description;

        // The redirect list gets the premium shard ID whichever currency the popup shows.
        redirectList.Populate("SkinShardPremium", 530f);

        msg = msg.Replace("<currency>",skinShard.CurrencyName);
        SetTitle("!!SKINS_UPSELL_TITLE", false);

        return base.PushRoutine(info);
    }
}
