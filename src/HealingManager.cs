/*
 * Works out how many health packs and how much hard currency a wrestler, or a list of wrestlers,
 * needs to reach full HP, then runs the heal through server ops. The "AndHardCurrency" methods
 * prompt for a purchase when hard currency is short and retry themselves once it is bought. When
 * currency suffices they convert it into the missing packs, and only after a successful conversion
 * do they call the pack-only heal, which sends the server op. The pack-only heals act only when
 * owned packs already cover the cost.
 */
using UnityEngine;
using MisaFen;
using System.Collections.Generic;

public class HealingManager : Singleton<HealingManager>
{
    /// <summary>
    /// Divides the missing HP by the heal amount and rounds up. With a heal amount of 25, max 100
    /// and current 40, the result is ceil(60/25) = 3. At 0 HP the injury cost is added and
    /// ceil(101/25) = 5 more packs are counted.
    /// </summary>
    public int GetTotalNumHealthPacksRequiredForFullHP(WrestlerItem wrestler)
    {
        int currentHP = wrestler.GetCurrentHP();
        int maxHP = wrestler.HP;
        int healthPacksRequired = 0;
        if (currentHP == maxHP)
        {
            healthPacksRequired = 0;
        }
        else
        {
            int amountRequired = maxHP - currentHP;
            if (currentHP == 0)
            {
                healthPacksRequired = MiscParams.HealthPackRemoveInjuryCost;
                // At zero HP one extra point is counted, on top of the packs for removing the
                // injury.
                amountRequired = amountRequired + 1;
            }

            healthPacksRequired += (int)Mathf.Ceil((float)amountRequired / (float)MiscParams.HealthPackHealAmount);
        }

        return healthPacksRequired;
    }

    /// <summary>
    /// -1 means the owned count is read from save data; any other value replaces it, which lets the
    /// list flow pass in the packs still left.
    /// </summary>
    public int GetNumHealthPacksNeedingToBePurchasedForFullHP(WrestlerItem wrestler, int knownHealthPackOwned = -1)
    {
        int totalRequired = GetTotalNumHealthPacksRequiredForFullHP(wrestler);
        int numOwned = Singleton<PlayerInfoScript>.Instance.SaveData.ResourcesData.HealthPack;

        if (knownHealthPackOwned != -1)
        {
            numOwned = knownHealthPackOwned;
        }

        // Clamped at 0 so owning more packs than needed never gives a negative count.
        return Mathf.Max(0, totalRequired - numOwned);
    }

    /// <summary>
    /// Converts the packs to buy into hard currency using the store entry's ratio,
    /// CurrencyCountFrom / CurrencyCountTo, truncated: 3 packs at 10 to 1 gives 30, and 3 packs at
    /// 5 to 2 gives 7. Returns 0 when nothing needs buying or there is no store entry.
    /// </summary>
    public int GetHCAmountRequiredForFullHP(WrestlerItem wrestler, int knownHealthPacksOwned = -1)
    {
        int hcRequired = 0;
        int healthPacksToBePurchased = GetNumHealthPacksNeedingToBePurchasedForFullHP(wrestler, knownHealthPacksOwned);
        if (healthPacksToBePurchased > 0)
        {
            StoreData healthPackData = DataManager<StoreDataManager, StoreData>.Instance.GetData(MiscParams.Upsell_HealthPack);
            if (healthPackData != null)
            {
                int hardCurrencyPerUnit = healthPackData.CurrencyCountFrom;
                hcRequired = (int)((float)healthPacksToBePurchased * (float)hardCurrencyPerUnit / (float)healthPackData.CurrencyCountTo);
            }
        }

        return hcRequired;
    }

    public void HealWrestlerWithHealthPacks(WrestlerItem wrestler, MessageCallback callback)
    {
        // Heals only when owned packs cover the full cost; otherwise the method returns without
        // calling the callback.
        if (GetNumHealthPacksNeedingToBePurchasedForFullHP(wrestler) == 0)
        {
            TFServerOp op = Multiplayer.Multiplayer.HealWrestlerMax(Singleton<SessionManager>.Instance.theSession, wrestler.Form.ID, callback);
            // The block is set up before Execute, so it is in place when the op runs.
            Singleton<ICMultiplayer>.Instance.BlockTillMessage(ICMPMessageType.HEAL_WRESTLER, null, op);
            op.Execute();
        }
    }

    public void HealWrestlerWithHealthPacksAndHardCurrency(WrestlerItem wrestler, MessageCallback callback)
    {
        int numPacksRequired = GetNumHealthPacksNeedingToBePurchasedForFullHP(wrestler);
        if (numPacksRequired > 0)
        {
            int hcRequired = GetHCAmountRequiredForFullHP(wrestler);
            int owned = Singleton<PlayerInfoScript>.Instance.SaveData.ResourcesData.HardCurrency;
            if (hcRequired > owned)
            {
                int amountToPurchase = hcRequired - owned;
                // Can't afford - ask the user if they want to purchase hard currency.
                string title = LORNETIALocalization.Get("!!Wrestler_Resurrect");
                string bodyText = LORNETIALocalization.Get("!!Wrestler_Resurrect_Body");
                // Fills the localized text's placeholders with the shortfall, the currency name
                // and the wrestler's name.
                bodyText = bodyText.Replace("<cost>", "" + amountToPurchase);
                bodyText = bodyText.Replace("<currency>", LORNETIALocalization.Get("!!CURRENCY_HARD"));
                bodyText = bodyText.Replace("<name>", wrestler.Form.Name);
                Singleton<SimplePopupController>.Instance.ShowHardCurrencyPurchasePrompt(bodyText, LORNETIALocalization.Get("!!CURRENCY_CASH_HEALTHPACK_PURCHASE"), hcRequired, delegate
                {
                    // After a purchase the method retries itself, so all counts are worked out
                    // again from the updated save data.
                    HealWrestlerWithHealthPacksAndHardCurrency(wrestler, callback);
                }, true, title, new WPAnalyticsManager.ProposalContext(WPAnalyticsManager.ProposalLocationType.roster, "revive"));
            }
            else
            {
                StoreData healthPackData = DataManager<StoreDataManager, StoreData>.Instance.GetData(MiscParams.Upsell_HealthPack);
                // Buys exactly the missing packs; the heal runs only if the conversion succeeds.
                Singleton<CurrencyManager>.Instance.ConvertCurrency(healthPackData.ID, delegate (bool _success, Dictionary<string, object> _dict)
                {
                    if (_success)
                    {
                        HealWrestlerWithHealthPacks(wrestler, callback);
                    }
                }, numPacksRequired);
            }
        }
        else
        {
            HealWrestlerWithHealthPacks(wrestler, callback);
        }
    }


    /// <summary>
    /// Each wrestler is checked against the full owned pack count, not a shared pool. The batch
    /// heal is sent only when no wrestler needs hard currency.
    /// </summary>
    public void HealWrestlerListWithHealthPacks(List<WrestlerItem> wrestlers, MessageCallback callback)
    {
        int totalHealthpacksRequired = 0;
        int totalHCRequired = 0;

        for (int i = 0; i < wrestlers.Count; i++)
        {
            if (wrestlers[i] != null)
            {
                int healthPacksRequired = GetNumHealthPacksNeedingToBePurchasedForFullHP(wrestlers[i]);
                if (healthPacksRequired == 0)
                {
                    int packs = GetTotalNumHealthPacksRequiredForFullHP(wrestlers[i]);
                    totalHealthpacksRequired += packs;
                }
                else
                {
                    int hcRequired = GetHCAmountRequiredForFullHP(wrestlers[i]);
                    totalHCRequired += hcRequired;
                }
            }
        }

        // A single wrestler who needs a purchase stops the whole batch.
        if (totalHCRequired < 1)
        {
            List<string> wrestlerIDs = new List<string>();
            int index = 0;
            for (index = 0; index < wrestlers.Count; index++)
            {
                // Null wrestlers are skipped here, as in the loop above.
                if (wrestlers[index] != null)
                {
                    wrestlerIDs.Add(wrestlers[index].Form.ID);
                }
            }
            TFServerOp op = Multiplayer.Multiplayer.HealWrestlerListMax(Singleton<SessionManager>.Instance.theSession, wrestlerIDs.ToArray(), callback);
            Singleton<ICMultiplayer>.Instance.BlockTillMessage(ICMPMessageType.HEAL_WRESTLER_BATCH, null, op);
            op.Execute();
        }
    }

    /// <summary>
    /// Hands out owned packs to the wrestlers in list order and charges hard currency for the rest.
    /// With 5 owned packs and wrestlers needing 3 and 4, the first gets 3; the second gets the
    /// remaining 2, is charged for its own shortfall and adds 2 to numPacksMissing.
    /// </summary>
    public void HealWrestlerListWithHealthPacksAndHardCurrency(List<WrestlerItem> wrestlers, MessageCallback callback)
    {
        int totalPacks = 0;
        int totalHardCurrency = 0;

        int playerHelathPacks = Singleton<PlayerInfoScript>.Instance.SaveData.ResourcesData.HealthPack;

        int numPacksMissing = 0;
        for (int i = 0; i < wrestlers.Count; i++)
        {
            if (wrestlers[i] != null)
            {
                int thisPackCount = Singleton<HealingManager>.Instance.GetTotalNumHealthPacksRequiredForFullHP(wrestlers[i]);
                int packsLocal = thisPackCount;
                int thisHCCount = 0;

                if ((thisPackCount + totalPacks) > playerHelathPacks)
                {
                    packsLocal = playerHelathPacks - totalPacks;
                    // Passes the remaining packs as the owned count, so the charge covers only
                    // this wrestler's shortfall.
                    thisHCCount = Singleton<HealingManager>.Instance.GetHCAmountRequiredForFullHP(wrestlers[i], packsLocal);
                    totalHardCurrency += thisHCCount;

                    numPacksMissing += (thisPackCount - packsLocal);
                }

                // Guards against adding a negative share once the owned packs are used up.
                if (packsLocal > 0)
                {
                    totalPacks += packsLocal;
                }
            }
        }

        if (totalHardCurrency > 0)
        {
            if (totalHardCurrency > Singleton<PlayerInfoScript>.Instance.SaveData.ResourcesData.HardCurrency)
            {
                int amountToPurchase = totalHardCurrency - Singleton<PlayerInfoScript>.Instance.SaveData.ResourcesData.HardCurrency;
                // Can't afford - ask the user if they want to purchase hard currency.
                string title = LORNETIALocalization.Get("!!Wrestler_Resurrect");
                string bodyText = LORNETIALocalization.Get("!!Wrestler_Resurrect_Body");
                bodyText = bodyText.Replace("<cost>", "" + amountToPurchase);
                bodyText = bodyText.Replace("<currency>", LORNETIALocalization.Get("!!CURRENCY_HARD"));

                Singleton<SimplePopupController>.Instance.ShowHardCurrencyPurchasePrompt(bodyText, LORNETIALocalization.Get("!!CURRENCY_CASH_HEALTHPACK_PURCHASE"), totalHardCurrency, delegate
                {
                    // The retry works out the allocation again from the updated save data.
                    HealWrestlerListWithHealthPacksAndHardCurrency(wrestlers, callback);
                }, true, title, new WPAnalyticsManager.ProposalContext(WPAnalyticsManager.ProposalLocationType.roster, "revive"));
            }
            else
            {
                StoreData healthPackData = DataManager<StoreDataManager, StoreData>.Instance.GetData(MiscParams.Upsell_HealthPack);
                // Converts currency into numPacksMissing packs; the batch heal, which checks each
                // wrestler again, runs only on success.
                Singleton<CurrencyManager>.Instance.ConvertCurrency(healthPackData.ID, delegate (bool _success, Dictionary<string, object> _dict)
                {
                    if (_success)
                    {
                        HealWrestlerListWithHealthPacks(wrestlers, callback);
                    }
                }, numPacksMissing);
            }
        }
        else
        {
            HealWrestlerListWithHealthPacks(wrestlers, callback);
        }
    }
}
