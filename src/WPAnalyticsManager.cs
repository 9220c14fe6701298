using System;
using System.Collections.Generic;
using System.Linq;
using UnityEngine;
using MisaFen;

/// <summary>
/// The game's analytics hub. Each Track* method turns a game action into one named event (or a
/// Leanplum user attribute or trigger) and hands it to the services subscribed to that name:
/// WPAWSAnalyticsManager, WPMixpanelManager, WPUpsightManager and WPUnityAnalyticsManager, which
/// the hub creates when it is created. Battle and character data are collected over several
/// calls (Set*/Add*/TakeCharacterStatsSnapshot) and sent with the event that ends them.
/// </summary>
public class WPAnalyticsManager : LORNETIAAnalyticsManager
{
    /// <summary>Where an offer or purchase proposal was shown.</summary>
    public enum ProposalLocationType
    {
        roster,
        store,
        loot,
        home,
        battle,
        map,
        faction
    }

    /// <summary>What the player did with a proposal.</summary>
    public enum ProposalActionType
    {
        load,
        open,
        accept,
        decline,
        complete
    }

    /// <summary>Step of a fight card run.</summary>
    public enum FightCardProgress
    {
        start,
        sim,
        Complete,
        Quit
    }

    /// <summary>When a payment verification is reported.</summary>
    public enum PaymentVerificationContext
    {
        purchase_attempt,
        purchase_complete
    }

    /// <summary>
    /// Location and free-text context of a proposal, sent with every proposal event.
    /// </summary>
    public class ProposalContext
    {
        /// <summary>Context used where none was given.</summary>
        public static readonly ProposalContext Invalid = new ProposalContext(ProposalLocationType.store, "invalid");

        /// <summary>
        /// The private setters fix a context once it is constructed, which the shared Invalid
        /// instance relies on.
        /// </summary>
        public ProposalLocationType Location { get; private set; }
        public string Context { get; private set; }

        public ProposalContext(ProposalLocationType location, string context)
        {
            Location = location;
            Context = context;
        }
    }

    /// <summary>Transaction id of the last ability upgrade answered by the server, or null.</summary>
    public static string lastAbilityUpgradeTransaction;

    /// <summary>Properties that belong to the signed-in player and are cleared when the player changes.</summary>
    static readonly string[] PlayerProperties =
    {
        "player_name", "player_level", "battles_completed", "battles_won", "battles_lost",
        "characters_owned", "hard_currency_balance", "soft_currency_balance", "total_spent",
        "transactions", "alliance_id", "alliance_role", "alliance_name", "alliance_members",
        "alliance_rank", "pvp_points", "elo_score", "posters_balance", "num_pve_played",
        "num_pvp_played", "num_pve_won", "num_pvp_won", "marketing"
    };

    public new static WPAnalyticsManager Instance
    {
        // The cast throws InvalidCastException if the base singleton holds another subclass, and
        // yields null when there is no instance.
        get { return (WPAnalyticsManager)LORNETIAAnalyticsManager.Instance; }
    }

    // Battle data, collected from TrackBattleStart until TrackBattleComplete.
    string battleId;
    /// <summary>
    /// Realtime stamp taken in TrackBattleStart; the loading time is measured from it.
    /// </summary>
    float battleTrackStartTime;
    float battleLoadingTime;
    float battleStartTime;
    float battleDuration;
    float battlePauseTime;
    int battleMovesUsed;
    int battleConsumablesUsed;
    bool battleWin;
    /// <summary>
    /// The dictionary sent as battle.start. TrackBattleComplete copies it, so the complete event
    /// repeats the id, type and team fields. It is null outside a battle record.
    /// </summary>
    Dictionary<string, object> battleStartParameters;

    // Character progression data, from TakeCharacterStatsSnapshot until the Track* that sends it.
    Dictionary<string, object> characterSnapshot;
    /// <summary>
    /// Sent as cost by the next progression event and then reset to 0.
    /// </summary>
    int characterUpgradeCost;

    // Ability upgrade data, from SetParametersForAbilitySkillUpDataTrack until TrackUpgradeCharacterAbility.
    WrestlerItem abilityUpgradeWrestler;
    string abilityUpgradeId;
    /// <summary>
    /// Read only when the upgraded ability's id matches abilityUpgradeId, so this level is never
    /// sent for another ability.
    /// </summary>
    int abilityUpgradeLevelBefore;

    // Sim battle data, from StartSimBattle until UpdateSimBattleResult.
    Dictionary<string, object> simBattleParameters;

    /// <summary>Leanplum user attributes set but not pushed yet.</summary>
    readonly Dictionary<string, object> pendingLeanplumAttributes = new Dictionary<string, object>();

    protected override void Awake()
    {
        base.Awake();

        // The services subscribe to the hub in their own Awake.
        LORNETIAAnalyticsService<KFFAWSAnalyticsManager> aws = WPAWSAnalyticsManager.Instance;
        LORNETIAAnalyticsService<LORNETIAMixpanelManager> mixpanel = WPMixpanelManager.Instance;
        LORNETIAAnalyticsService<LORNETIAUpsightManager> upsight = WPUpsightManager.Instance;
        LORNETIAAnalyticsService<LORNETIAUnityAnalyticsManager> unity = WPUnityAnalyticsManager.Instance;
    }

    #region Helpers

    static PlayerInfoScript PlayerInfo
    {
        // Returns null rather than a new PlayerInfoScript when none exists, so a missing player
        // can be detected.
        get { return Singleton<PlayerInfoScript>.HasInstance ? Singleton<PlayerInfoScript>.Instance : null; }
    }

    /// <summary>
    /// The fields of a game transaction event ("sys.transaction").
    /// </summary>
    static Dictionary<string, object> TransactionParameters(WPAnalyticsTransaction transaction)
    {
        // The transaction's id, type, description and start time come first. Extra info is merged
        // after them with the indexer, so an extra key such as time replaces the start time
        // instead of throwing on a duplicate.
        Dictionary<string, object> parameters = new Dictionary<string, object>
        {
            { "transaction_id", transaction.mTransactionID },
            { "trans_type", transaction.mTransactionType },
            { "trans_desc", transaction.mTransactionDescription },
            { "time", transaction.mTransactionStartTime },
        };
        if (transaction._extra_info != null)
        {
            foreach (KeyValuePair<string, object> pair in transaction._extra_info)
            {
                parameters[pair.Key] = pair.Value;
            }
        }
        return parameters;
    }

    static Dictionary<string, object> CharacterParameters(WrestlerItem character)
    {
        // Built fresh on each call, so callers may add or prefix keys without touching another
        // event; TakeCharacterStatsSnapshot keeps one of these as the before-state.
        return new Dictionary<string, object>
        {
            { "character_id", character.Form.ID },
            { "character_name", character.Form.Name },
            { "level", character.Level },
            { "talent", character.Talent },
            { "rarity", character.Form.Rarity },
            { "gear_level", character.GearLevel },
            { "hp", character.HP },
            { "atk", character.ATK },
        };
    }

    /// <summary>
    /// Size, total talent, total current health and per-member entries of one side's fighters.
    /// </summary>
    static void AddTeamParameters(Dictionary<string, object> parameters, string prefix, WrestlerItem[] wrestlers)
    {
        // Null entries are dropped before numbering, so char keys count only real fighters,
        // starting at 1. For example, [A, null, B] with prefix team_1_ gives team_1_char_1 = A's
        // id, team_1_char_2 = B's id and team_1_size 2. A null array gives size, power and health
        // 0 and an empty loadout.
        List<WrestlerItem> team = wrestlers == null ? new List<WrestlerItem>() : wrestlers.Where(w => w != null).ToList();
        List<Dictionary<string, object>> loadout = new List<Dictionary<string, object>>();
        int power = 0;
        int health = 0;
        for (int i = 0; i < team.Count; i++)
        {
            WrestlerItem w = team[i];
            power += w.Talent;
            // Each fighter's current health is truncated before summing, so 10.7 and 20.9 add up
            // to 30.
            health += (int)w.CurrentHP;
            parameters[prefix + "char_" + (i + 1)] = w.Form.ID;
            loadout.Add(new Dictionary<string, object>
            {
                { "id", w.Form.ID },
                { "level", w.Level },
                { "talent", w.Talent },
            });
        }
        parameters[prefix + "size"] = team.Count;
        parameters[prefix + "power"] = power;
        parameters[prefix + "health_start"] = health;
        parameters[prefix + "loadout"] = loadout;
    }

    void TrackAlliance(string action, Dictionary<string, object> extra)
    {
        // The player's current alliance fields are added only when the manager and an alliance
        // exist. Extra is merged afterwards, so a caller can replace id, alliance_name or members
        // with other values.
        Dictionary<string, object> parameters = new Dictionary<string, object> { { "action", action } };
        AllianceManager alliances = Singleton<AllianceManager>.HasInstance ? Singleton<AllianceManager>.Instance : null;
        if (alliances != null && alliances.PlayerAlliance != null)
        {
            parameters["id"] = alliances.PlayerAlliance.ID;
            parameters["alliance_name"] = alliances.PlayerAlliance.Name;
            parameters["members"] = alliances.PlayerAlliance.MemberIds == null ? 0 : alliances.PlayerAlliance.MemberIds.Count;
            parameters["alliance_role"] = alliances.PlayerRole;
            parameters["alliance_rank"] = alliances.PlayerRank;
        }
        if (extra != null)
        {
            foreach (KeyValuePair<string, object> pair in extra)
            {
                parameters[pair.Key] = pair.Value;
            }
        }
        TrackEvent("alliance", parameters);
    }

    #endregion

    #region Properties and startup

    /// <summary>
    /// Sets the A/B group (the raw blueprint variant string).
    /// </summary>
    public void SetAbGroup(string abGroup)
    {
        // Kept as a property so SendLeanPlumSegmentDataTrack can read it back. It is not in
        // PlayerProperties, so it survives ClearDevicePropertiesForUser.
        SetProperty("ab_group", abGroup);
    }

    /// <summary>
    /// Clears every property that belongs to the current player, e.g. before another account
    /// signs in on this device.
    /// </summary>
    public void ClearDevicePropertiesForUser()
    {
        foreach (string name in PlayerProperties)
        {
            ClearProperty(name, null);
        }
    }

    /// <summary>
    /// Publishes the player's starting balances and counts as properties.
    /// </summary>
    public void TrackStartingQuantities()
    {
        PlayerInfoScript info = PlayerInfo;
        // Without a signed-in player nothing is set, and properties set before keep their values.
        if (info == null || info.SaveData == null)
        {
            return;
        }
        SetProperty("player_name", info.SaveData.PlayerData.Name);
        SetProperty("player_level", info.SaveData.PlayerData.RankXpLevelData.mCurrentLevel);
        SetProperty("hard_currency_balance", info.SaveData.ResourcesData.HardCurrency);
        SetProperty("soft_currency_balance", info.SaveData.ResourcesData.SoftCurrency);
        SetProperty("characters_owned", info.SaveData.ResourcesData.Wrestlers.Count);
    }

    /// <summary>
    /// Reports a startup milestone with the seconds since the application started.
    /// </summary>
    public void ReportStartupTime(string step)
    {
        // realtimeSinceStartup is not affected by Time.timeScale, so a slowed or paused game does
        // not change the reported seconds.
        TrackEvent("startup_timing", new Dictionary<string, object>
        {
            { "step", step },
            { "seconds", Time.realtimeSinceStartup },
        });
    }

    public void TrackLoadingEnds(float seconds, string context)
    {
        // Seconds become whole milliseconds by truncation, so 2.5 s is sent as 2500.
        TrackEvent("loading_ends", new Dictionary<string, object>
        {
            { "context", context },
            { "length_ms", (int)(seconds * 1000f) },
        });
    }

    public void TrackErrorNotification(string type, string code, string title, string message)
    {
        TrackEvent("error_notification", new Dictionary<string, object>
        {
            { "type", type },
            { "code", code },
            { "title", title },
            { "message", message },
        });
    }

    public void TrackNavActions(string screenName, UIScreen.ScreenInfo info)
    {
        // Only whether screen info was passed is sent, never its contents.
        TrackEvent("nav_actions", new Dictionary<string, object>
        {
            { "type", "screen" },
            { "screen", screenName },
            { "has_info", info != null },
        });
    }

    public void TrackFteFlow(int index, string stateId, bool isEndState, string block, int blockIndex)
    {
        TrackEvent("funnel.ftue", new Dictionary<string, object>
        {
            { "step", index },
            { "state_id", stateId },
            { "end_state", isEndState },
            { "block", block },
            { "block_index", blockIndex },
        });
    }

    public void TrackPlayerLevelup(int newLevel, double secondsSinceLastLevelup)
    {
        SetProperty("player_level", newLevel);
        // previous_level is computed, not read, so level 12 is sent with previous_level 11. The
        // property is updated before the event goes out.
        TrackEvent("level_up_player", new Dictionary<string, object>
        {
            { "level", newLevel },
            { "previous_level", newLevel - 1 },
            { "timebetweenlevelup", secondsSinceLastLevelup },
        });
    }

    #endregion

    #region Transactions

    public void TrackGameTransaction(string itemId, string itemName, int quantityChange, int balance, Dictionary<string, object> extra, WPAnalyticsTransaction transaction)
    {
        // A missing transaction, or one that opts out of game transactions, drops the event
        // entirely. This also holds for the currency, recruit and grab bag wrappers below.
        if (transaction == null || transaction.ignoreGameTransactions)
        {
            return;
        }
        Dictionary<string, object> parameters = TransactionParameters(transaction);
        parameters["item_id"] = itemId;
        parameters["item_name"] = itemName;
        parameters["quantity"] = quantityChange;
        parameters["balance"] = balance;
        // Merge order is transaction fields, then item fields, then extra, so extra keys override
        // both.
        if (extra != null)
        {
            foreach (KeyValuePair<string, object> pair in extra)
            {
                parameters[pair.Key] = pair.Value;
            }
        }
        TrackEvent("sys.transaction", parameters);
    }

    public void TrackWrestlerRecruitGameTransaction(string wrestlerId, string wrestlerName, int quantity, WPAnalyticsTransaction transaction)
    {
        // The recruit's balance is the roster size at the time of the call, or 0 with no player.
        int owned = PlayerInfo == null ? 0 : PlayerInfo.SaveData.ResourcesData.Wrestlers.Count;
        TrackGameTransaction(wrestlerId, wrestlerName, quantity, owned, null, transaction);
    }

    /// <summary>
    /// Reports a currency change; hard and soft currency also update their balance properties.
    /// </summary>
    public void TrackCurrencyTransaction(string currency, int delta, int balance, WPAnalyticsTransaction transaction)
    {
        Dictionary<string, object> extra = new Dictionary<string, object>();
        // The currency name must match exactly. Any other currency still sends the transaction but
        // adds no change key and updates no balance property. Example: HardCurrency with delta -50
        // and balance 200 sends quantity -50 and hard_currency_change -50, and sets
        // hard_currency_balance to 200.
        if (currency == "HardCurrency")
        {
            extra["hard_currency_change"] = delta;
            SetProperty("hard_currency_balance", balance);
        }
        else if (currency == "SoftCurrency")
        {
            extra["soft_currency_change"] = delta;
            SetProperty("soft_currency_balance", balance);
        }
        TrackGameTransaction(currency, currency, delta, balance, extra, transaction);
    }

    public void TrackGrabBagOpenItem(GrabBagOpenData item, WPAnalyticsTransaction transaction)
    {
        // The item id doubles as the item name. The bag fields travel as extra, so they can
        // replace transaction fields with the same name.
        TrackGameTransaction(item.itemID, item.itemID, item.amount, item.balance, new Dictionary<string, object>
        {
            { "bag_id", item.bagID },
            { "is_token", item.isToken },
            { "remaining_stock", item.remainingStock },
            { "converted_to_item_id", item.convertedToItemID },
            { "converted_to_amount", item.convertedToAmount },
        }, transaction);
    }

    public void TrackGacha(GachaEventStatus gacha, RewardEntry reward, int amount, bool useToken, string transactionId)
    {
        // Not routed through TrackGameTransaction: the transaction id arrives as a string, and the
        // event is sent whether or not a transaction object exists.
        TrackEvent("gacha_open", new Dictionary<string, object>
        {
            { "gacha_id", gacha.Event.ID },
            { "gacha_name", gacha.Event.Name },
            { "limited_time", gacha.LimitedTimeGacha },
            { "amount", amount },
            { "use_token", useToken },
            { "reward", reward.DisplayName },
            { "reward_amount", reward.Amount },
            { "transaction_id", transactionId },
        });
    }

    #endregion

    #region Purchases

    public void TrackStartPurchase(string productId, int quantity, string iapType, float coinAmount, string offerId)
    {
        TrackEvent("purchase_start", new Dictionary<string, object>
        {
            { "product_id", productId },
            { "quantity", quantity },
            { "iap_type", iapType },
            { "coin_amount", coinAmount },
            { "offer_id", offerId },
        });
    }

    public void TrackPurchaseNavActions(string productId, string packageId, string offerId)
    {
        // Shares the nav_actions event with TrackNavActions; type purchase tells the two apart.
        TrackEvent("nav_actions", new Dictionary<string, object>
        {
            { "type", "purchase" },
            { "product_id", productId },
            { "package_id", packageId },
            { "offer_id", offerId },
        });
    }

    public void TrackPaymentVerification(PaymentVerificationContext context, bool success, string packageId, string productId, string transactionId, string analyticsTransactionId, string itemName, string offerId)
    {
        // The enum is sent by member name, so the context is sent as purchase_attempt or
        // purchase_complete.
        TrackEvent("payment_verification", new Dictionary<string, object>
        {
            { "context", context.ToString() },
            { "success", success },
            { "package_id", packageId },
            { "product_id", productId },
            { "store_transaction_id", transactionId },
            { "transaction_id", analyticsTransactionId },
            { "item_name", itemName },
            { "offer_id", offerId },
        });
    }

    /// <summary>
    /// Reports a payment; a successful one is also sent as "sys.iap" and to Leanplum.
    /// priceInUsd is in US cents.
    /// </summary>
    public void TrackPayment(bool success, StoreData store, int priceInUsd, string packageId, string productId, string failureReason, bool packageProcessed, string transactionId, string analyticsTransactionId, string itemName, string offerId)
    {
        TrackEvent("payment", new Dictionary<string, object>
        {
            { "success", success },
            { "package_id", packageId },
            { "product_id", productId },
            { "price_usd_cents", priceInUsd },
            { "failure_reason", failureReason },
            { "package_processed", packageProcessed },
            { "store_transaction_id", transactionId },
            { "transaction_id", analyticsTransactionId },
            { "item_name", itemName },
            { "offer_id", offerId },
        });
        if (success)
        {
            // The SKU event gets the same cent value under amount_local, e.g. 499 for a product
            // priced at 4.99 USD.
            TrackEvent("sys.iap", new Dictionary<string, object>
            {
                { "store_sku", productId },
                { "amount_local", priceInUsd },
                { "local_currency_type", "USD" },
            });
            // The segmentation manager receives dollars: 499 / 100.0 = 4.99. Failed payments
            // produce only the payment event above.
            LORNETIASingleton<LORNETIASegmentationManager>.Instance.TrackPayment(priceInUsd / 100.0, productId);
        }
    }

    public void TrackFinishPurchase(FinishPurchaseResult result, string transactionId, string itemType, string productId, string failReason)
    {
        // The result is sent by its enum member name.
        TrackEvent("purchase_finish", new Dictionary<string, object>
        {
            { "result", result.ToString() },
            { "store_transaction_id", transactionId },
            { "item_type", itemType },
            { "product_id", productId },
            { "fail_reason", failReason },
        });
    }

    #endregion

    #region Proposals (offers and store items)

    void TrackProposal(string kind, string itemId, string itemName, ProposalContext context, ProposalActionType action, int itemIndex, string tagline, string description, int price, Dictionary<string, object> extra, string analyticsId)
    {
        // A null context becomes the shared Invalid context and is reported as location store with
        // context invalid.
        if (context == null)
        {
            context = ProposalContext.Invalid;
        }
        // Every proposal kind shares the offer event, and kind (offer, cash or gold) tells them
        // apart. Extra is merged last, so its keys win over these.
        Dictionary<string, object> parameters = new Dictionary<string, object>
        {
            { "kind", kind },
            { "action", action.ToString() },
            { "location", context.Location.ToString() },
            { "context", context.Context },
            { "item_id", itemId },
            { "item_name", itemName },
            { "item_index", itemIndex },
            { "tagline", tagline },
            { "description", description },
            { "price", price },
            { "transaction_id", analyticsId },
        };
        if (extra != null)
        {
            foreach (KeyValuePair<string, object> pair in extra)
            {
                parameters[pair.Key] = pair.Value;
            }
        }
        TrackEvent("offer", parameters);
    }

    /// <summary>
    /// An offer proposal; timeInitial is the offer's full life and timeRemaining what is left, in
    /// seconds.
    /// </summary>
    public void TrackProposal_Offer(OffersData offer, ProposalContext context, ProposalActionType action, int itemIndex, string tagline, string description, int timeInitial, int timeRemaining, string analyticsId = null)
    {
        // Offers carry no price here, so price is always 0; their timers travel as extra.
        TrackProposal("offer", offer.ID, offer.StoreItemName, context, action, itemIndex, tagline, description, 0, new Dictionary<string, object>
        {
            { "time_initial", timeInitial },
            { "time_remaining", timeRemaining },
        }, analyticsId);
    }

    /// <summary>
    /// A cash (real money) store item proposal; the price is in US cents.
    /// </summary>
    public void TrackProposal_Cash(StoreData store, ProposalContext context, ProposalActionType action, int itemIndex = -1, string tagline = null, string description = null, Dictionary<string, object> extra = null, string analyticsId = null)
    {
        // An itemIndex of -1 means no list position was given.
        TrackProposal("cash", store.ID, store.Name, context, action, itemIndex, tagline, description, store.PriceInUSD, extra, analyticsId);
    }

    /// <summary>
    /// A gold (hard currency) store item proposal; the price is the currency amount paid.
    /// </summary>
    public void TrackProposal_Gold(StoreData store, ProposalContext context, ProposalActionType action, int itemIndex = -1, string tagline = null, string description = null, Dictionary<string, object> extra = null, string analyticsId = null)
    {
        // The price here is a hard currency amount, not cents, so cash and gold prices use
        // different units under the same key.
        TrackProposal("gold", store.ID, store.Name, context, action, itemIndex, tagline, description, store.CurrencyCountFrom, extra, analyticsId);
    }

    /// <summary>
    /// Reports which offers the player currently has.
    /// </summary>
    public void TrackOfferContents(List<OffersData> offers)
    {
        // Ids are joined with commas, so offers o1 and o2 give offer_ids o1,o2 and count 2.
        TrackEvent("offer", new Dictionary<string, object>
        {
            { "kind", "contents" },
            { "offer_ids", string.Join(",", offers.Select(o => o.ID).ToArray()) },
            { "count", offers.Count },
        });
    }

    #endregion

    #region Battle

    /// <summary>
    /// Starts a new battle record with both sides' fighters and sends "battle.start".
    /// </summary>
    public void TrackBattleStart()
    {
        // Each battle gets a fresh GUID, and every counter and timer is reset here, so values from
        // the last battle never reach this one.
        battleId = Guid.NewGuid().ToString();
        battleTrackStartTime = Time.realtimeSinceStartup;
        battleLoadingTime = 0f;
        battleStartTime = 0f;
        battleDuration = 0f;
        battlePauseTime = 0f;
        battleMovesUsed = 0;
        battleConsumablesUsed = 0;
        battleWin = false;

        GameStateData state = PlayerInfo.StateData;
        Dictionary<string, object> parameters = new Dictionary<string, object>
        {
            { "battle_id", battleId },
            { "battle_type", state.GetMatchMode().ToString() },
        };
        // Team fields come from the fighters the game state holds at this moment.
        AddTeamParameters(parameters, "team_1_", state.PlayerWrestlers);
        AddTeamParameters(parameters, "team_2_", state.OpponentWrestlers);
        // Stored for TrackBattleComplete, which copies it before adding the result fields.
        battleStartParameters = parameters;
        TrackEvent("battle.start", parameters);
    }

    public string GetStoredBattleID()
    {
        return battleId;
    }

    /// <summary>Loading time is the time from TrackBattleStart until the battle scene is loaded.</summary>
    public void SetLoadingTimeParametersForBattleDataTrack()
    {
        // Example: TrackBattleStart at 100.0 s and the scene loaded at 103.5 s give 3.5 s, sent as
        // loading_ms 3500.
        battleLoadingTime = Time.realtimeSinceStartup - battleTrackStartTime;
    }

    public void SetBattleStartTimeForBattleDataTrack()
    {
        // Must be called before SetBattleDurationForBattleDataTrack; until then TrackBattleStart
        // leaves this value at 0.
        battleStartTime = Time.realtimeSinceStartup;
    }

    public void SetBattleDurationForBattleDataTrack()
    {
        // Example: a start at 200.0 s and an end at 260.25 s give 60.25 s, sent as length_ms
        // 60250.
        battleDuration = Time.realtimeSinceStartup - battleStartTime;
    }

    public void SetWinForBattleDataTrack(bool win)
    {
        battleWin = win;
    }

    public void AddBattlePauseTime(float seconds)
    {
        // Adds up across pauses and is reset only in TrackBattleStart.
        battlePauseTime += seconds;
    }

    public void AddBattlePlayerMovesUsed()
    {
        battleMovesUsed++;
        // Besides counting, each move sends its own event tagged with the current battle id.
        TrackEvent("ftue_battle_actions", new Dictionary<string, object> { { "type", "move" }, { "battle_id", battleId } });
    }

    public void AddBattleConsumableUsed(int slot)
    {
        battleConsumablesUsed++;
        // The slot is appended to the type, so slot 2 gives consumable_2.
        TrackEvent("ftue_battle_actions", new Dictionary<string, object> { { "type", "consumable_" + slot }, { "battle_id", battleId } });
    }

    /// <summary>
    /// Sends "battle.complete" with the start record, the battle's result and both sides'
    /// remaining health.
    /// </summary>
    public void TrackBattleComplete(bool win, int stars, int lootGems, int lootCount, int warScore, Dictionary<string, object> scoreBreakdown, string fightCardTransactionId)
    {
        // Copying keeps the stored start record apart from the result fields added below. With no
        // start record, the id and type are rebuilt from the current battle id and match mode, and
        // the teams from current state.
        Dictionary<string, object> parameters = battleStartParameters != null
            ? new Dictionary<string, object>(battleStartParameters)
            : new Dictionary<string, object> { { "battle_id", battleId }, { "battle_type", PlayerInfo.StateData.GetMatchMode().ToString() } };
        if (battleStartParameters == null)
        {
            AddTeamParameters(parameters, "team_1_", PlayerInfo.StateData.PlayerWrestlers);
            AddTeamParameters(parameters, "team_2_", PlayerInfo.StateData.OpponentWrestlers);
        }

        for (int team = 0; team < 2; team++)
        {
            int health = 0;
            // Teams 0 and 1 are reported as team_1 and team_2; a missing game or team counts as 0
            // health.
            if (Singleton<WPGame>.HasInstance && Singleton<WPGame>.Instance.Teams != null && Singleton<WPGame>.Instance.Teams.Length > team)
            {
                PlayerState[] players = Singleton<WPGame>.Instance.Teams[team].players;
                if (players != null)
                {
                    foreach (PlayerState player in players)
                    {
                        if (player != null)
                        {
                            // Health below zero counts as 0, so fighters at 120, -5 and 30 sum to
                            // 150.
                            health += Math.Max(0, (int)player.HP);
                        }
                    }
                }
            }
            parameters["team_" + (team + 1) + "_health_end"] = health;
        }

        // outcome follows the win argument, while win_flag is the value stored by
        // SetWinForBattleDataTrack; both are sent as given.
        parameters["outcome"] = win ? "win" : "loss";
        parameters["win_flag"] = battleWin;
        parameters["stars"] = stars;
        parameters["loot_gems_broken"] = lootGems;
        parameters["loot_count"] = lootCount;
        parameters["war_score"] = warScore;
        parameters["score_breakdown"] = scoreBreakdown;
        parameters["fight_card_transaction_id"] = fightCardTransactionId;
        // Seconds become truncated milliseconds, so a pause total of 1.75 s gives 1750.
        parameters["loading_ms"] = (int)(battleLoadingTime * 1000f);
        parameters["length_ms"] = (int)(battleDuration * 1000f);
        parameters["pause_time_ms"] = (int)(battlePauseTime * 1000f);
        parameters["moves_used"] = battleMovesUsed;
        parameters["consumables_used"] = battleConsumablesUsed;
        TrackEvent("battle.complete", parameters);
        // Cleared so a second complete call rebuilds from current state instead of repeating this
        // battle's start record.
        battleStartParameters = null;
    }

    public void StartSimBattle(int simTicketCost, LeagueData league, int difficulty, List<RewardRangeEntry> rewards)
    {
        // For leagues the first number is the sim ticket cost and for quests it is the level; both
        // are sent as value.
        StartSimBattle(simTicketCost, "league", league == null ? null : league.ID, difficulty, rewards);
    }

    public void StartSimBattle(int level, QuestData quest, int difficulty, List<RewardRangeEntry> rewards)
    {
        StartSimBattle(level, "quest", quest == null ? null : quest.ID, difficulty, rewards);
    }

    void StartSimBattle(int value, string targetType, string targetId, int difficulty, List<RewardRangeEntry> rewards)
    {
        // A sim battle gets its own GUID, separate from battleId. A null league or quest gives a
        // null target_id, and possible_rewards counts the reward ranges, 0 for null.
        simBattleParameters = new Dictionary<string, object>
        {
            { "battle_id", Guid.NewGuid().ToString() },
            { "target_type", targetType },
            { "target_id", targetId },
            { "value", value },
            { "difficulty", difficulty },
            { "possible_rewards", rewards == null ? 0 : rewards.Count },
        };
    }

    /// <summary>Sends the started sim battle once its slot is known.</summary>
    public void TrackSimBattle(string slotName)
    {
        // Copied so the stored record stays whole for UpdateSimBattleResult; with no sim battle
        // started, only type and slot are sent.
        Dictionary<string, object> parameters = simBattleParameters != null ? new Dictionary<string, object>(simBattleParameters) : new Dictionary<string, object>();
        parameters["type"] = "start";
        parameters["slot"] = slotName;
        TrackEvent("battle_sim", parameters);
    }

    /// <summary>Sends the rewards a sim battle gave.</summary>
    public void UpdateSimBattleResult(List<RewardEntry> rewards)
    {
        Dictionary<string, object> parameters = simBattleParameters != null ? new Dictionary<string, object>(simBattleParameters) : new Dictionary<string, object>();
        parameters["type"] = "result";
        // Each reward is its display name, an x and the amount, joined by commas, so Belt with 2
        // and Gold with 50 give Beltx2,Goldx50. Null rewards give an empty string.
        parameters["rewards"] = rewards == null ? string.Empty : string.Join(",", rewards.Select(r => r.DisplayName + "x" + r.Amount).ToArray());
        TrackEvent("battle_sim", parameters);
        // Cleared so a later result without a new StartSimBattle carries no earlier target.
        simBattleParameters = null;
    }

    public void TrackFightCard(FightCardProgress progress, string transactionId, string fightCardId, int tier, int wrestlerCount, int talent, bool autofill = false, int price = 0)
    {
        // progress is sent by member name, so the values keep their mixed case: start, sim,
        // Complete, Quit.
        TrackEvent("fight_card", new Dictionary<string, object>
        {
            { "progress", progress.ToString() },
            { "transaction_id", transactionId },
            { "fight_card_id", fightCardId },
            { "tier", tier },
            { "wrestler_count", wrestlerCount },
            { "talent", talent },
            { "autofill", autofill },
            { "price", price },
        });
    }

    #endregion

    #region Characters

    /// <summary>
    /// Finds the owned character named by the "ID" of a server character update.
    /// </summary>
    public WrestlerItem GetCharacterDataByDict(Dictionary<string, object> data)
    {
        // Returns null when there is no data or no player.
        if (data == null || PlayerInfo == null)
        {
            return null;
        }
        string id = TFUtils.LoadString(data, "ID", string.Empty);
        // List.Find returns the first character whose form id matches, or null when none does.
        return PlayerInfo.SaveData.ResourcesData.Wrestlers.Find(w => w.Form.ID == id);
    }

    /// <summary>Keeps the character's stats before a change, sent with the next progression event.</summary>
    public void TakeCharacterStatsSnapshot(WrestlerItem character)
    {
        // Replaces any earlier snapshot, even one taken for another character.
        characterSnapshot = CharacterParameters(character);
    }

    public void SetCharacterUpgradeCost(int cost)
    {
        characterUpgradeCost = cost;
    }

    void TrackCharacterProgression(string type, WrestlerItem character, string transactionId)
    {
        Dictionary<string, object> parameters = CharacterParameters(character);
        parameters["type"] = type;
        parameters["transaction_id"] = transactionId;
        parameters["cost"] = characterUpgradeCost;
        // The snapshot is used only when it belongs to the same character. Each of its keys gets a
        // previous_ prefix, so a character at level 4 before and 5 now sends previous_level 4
        // beside level 5.
        if (characterSnapshot != null && (string)characterSnapshot["character_id"] == character.Form.ID)
        {
            foreach (KeyValuePair<string, object> pair in characterSnapshot)
            {
                parameters["previous_" + pair.Key] = pair.Value;
            }
        }
        // Snapshot and cost are cleared whether or not they matched, so neither can carry over
        // into a later event.
        characterSnapshot = null;
        characterUpgradeCost = 0;
        TrackEvent("character_progression", parameters);
    }

    public void TrackCharacterActivate(WrestlerItem character, string transactionId)
    {
        TrackCharacterProgression("activate", character, transactionId);
    }

    public void TrackCharacterLevelup(WrestlerItem character, string transactionId)
    {
        TrackCharacterProgression("level_up", character, transactionId);
    }

    public void TrackCharacterPromote(WrestlerItem character, string transactionId)
    {
        TrackCharacterProgression("promote", character, transactionId);
    }

    public void TrackCharacterGearEquip(WrestlerItem character, string transactionId)
    {
        TrackCharacterProgression("gear_equip", character, transactionId);
    }

    public void TrackCharacterGearLevelUpgrade(WrestlerItem character, string transactionId)
    {
        TrackCharacterProgression("gear_level_up", character, transactionId);
    }

    public void TrackTrainer(WrestlerItem character, WrestlerItem trainer, bool assigned)
    {
        // Trainer changes neither use nor clear the snapshot or the upgrade cost; trainer_id is
        // null when no trainer is given.
        Dictionary<string, object> parameters = CharacterParameters(character);
        parameters["type"] = assigned ? "trainer_assign" : "trainer_remove";
        parameters["trainer_id"] = trainer == null ? null : trainer.Form.ID;
        TrackEvent("character_progression", parameters);
    }

    /// <summary>Keeps the ability and its level before an upgrade request.</summary>
    public void SetParametersForAbilitySkillUpDataTrack(WrestlerItem character, AbilityItem ability)
    {
        abilityUpgradeWrestler = character;
        abilityUpgradeId = ability.Form.ID;
        // Recorded before the upgrade request so the level can be compared after the server
        // answers.
        abilityUpgradeLevelBefore = ability.AbilityLevel;
    }

    public void TrackUpgradeCharacterAbility(AbilityItem ability)
    {
        Dictionary<string, object> parameters = abilityUpgradeWrestler != null ? CharacterParameters(abilityUpgradeWrestler) : new Dictionary<string, object>();
        parameters["ability_id"] = ability.Form.ID;
        parameters["ability_level"] = ability.AbilityLevel;
        // When the stored id differs or was never set, previous_ability_level equals the current
        // level, so the event shows no change.
        parameters["previous_ability_level"] = abilityUpgradeId == ability.Form.ID ? abilityUpgradeLevelBefore : ability.AbilityLevel;
        // Read from the static field, which this method does not clear.
        parameters["transaction_id"] = lastAbilityUpgradeTransaction;
        TrackEvent("upgrade_character_ability", parameters);
        // Resetting the id stops abilityUpgradeLevelBefore from being reused for the next upgrade.
        abilityUpgradeWrestler = null;
        abilityUpgradeId = null;
    }

    #endregion

    #region Missions and events

    public void TrackMissionProgress(MissionTileCell cell, string state)
    {
        // event_id is null when the cell has no event.
        TrackEvent("mission", new Dictionary<string, object>
        {
            { "state", state },
            { "event_id", cell.Event == null ? null : cell.Event.ID },
            { "point", cell.point },
            { "target", cell.target },
            { "claimable", cell.claimable },
        });
    }

    public void TrackRBEProgress(RBEUser progress)
    {
        // Ranked event progress shares the mission event and is marked by state rbe_progress.
        TrackEvent("mission", new Dictionary<string, object>
        {
            { "state", "rbe_progress" },
            { "event_id", progress.EventID },
            { "segment", progress.Segment },
            { "active", progress.IsEventActive },
        });
    }

    #endregion

    #region Alliance and chat

    public int GetRankInAlliance(string memberId)
    {
        if (!Singleton<AllianceManager>.HasInstance)
        {
            return 0;
        }
        // A missing manager and an unknown member both give rank 0.
        AllianceUserData user = Singleton<AllianceManager>.Instance.GetAllianceUserData(memberId);
        return user == null ? 0 : user.Rank;
    }

    public void TrackAllianceData(string action, int rank)
    {
        TrackAlliance(action, new Dictionary<string, object> { { "target_rank", rank } });
    }

    /// <summary>
    /// alliance, when given, is the alliance as it was before the action (e.g. before a kick).
    /// </summary>
    public void TrackAllianceDataV2(string action, string name = null, AllianceData alliance = null, string player = null)
    {
        // target_name and target_player are always present, null when not given. The alliance
        // values from before the action replace the player's current alliance fields in
        // TrackAlliance, because extra is merged last.
        Dictionary<string, object> extra = new Dictionary<string, object> { { "target_name", name }, { "target_player", player } };
        if (alliance != null)
        {
            extra["id"] = alliance.ID;
            extra["alliance_name"] = alliance.Name;
            extra["members"] = alliance.MemberIds == null ? 0 : alliance.MemberIds.Count;
        }
        TrackAlliance(action, extra);
    }

    public void TrackAllianceAttributeDataV2(string attribute)
    {
        TrackAlliance("edit", new Dictionary<string, object> { { "attribute", attribute } });
    }

    public void TrackAllianceHelpData(string action, string wrestlerId, string wrestlerName)
    {
        TrackAlliance(action, new Dictionary<string, object> { { "ss_id", wrestlerId }, { "ss_name", wrestlerName } });
    }

    public void TrackAllianceDataJoinedWar()
    {
        // These fixed action names carry only the player's alliance fields.
        TrackAlliance("Joined War", null);
    }

    public void TrackFactionFeudTeams()
    {
        TrackAlliance("Feud Teams", null);
    }

    public void TrackFactionFeudSkirmishes()
    {
        TrackAlliance("Feud Skirmishes", null);
    }

    public void TrackFactionFeudLineups()
    {
        TrackAlliance("Feud Lineups", null);
    }

    public void TrackChat(string channel, string message)
    {
        // Only the message length is sent, 0 for null; the text itself is not.
        TrackEvent("sys.chat", new Dictionary<string, object>
        {
            { "type", "message" },
            { "channel", channel },
            { "length", message == null ? 0 : message.Length },
        });
    }

    public void TrackChatReportEvent(string reportedUser, string reportingUser, long messageTimeMs, string message)
    {
        // A report carries the full message text and both user ids.
        TrackEvent("sys.chat", new Dictionary<string, object>
        {
            { "type", "report" },
            { "reported_user", reportedUser },
            { "reporting_user", reportingUser },
            { "message_time_ms", messageTimeMs },
            { "message", message },
        });
    }

    #endregion

    #region Leanplum

    /// <summary>
    /// Sets a Leanplum user attribute; with pushNow the attribute and every one set before are
    /// sent at once, otherwise they wait for the next push.
    /// </summary>
    public void SetUserAttributeForLeanplum(string name, object value, bool pushNow = false)
    {
        // A later value for the same name replaces the pending one.
        pendingLeanplumAttributes[name] = value;
        if (pushNow)
        {
            // A copy is sent and the pending map is then cleared, so values set later never change
            // the batch already handed over. Example: setting a without a push and then b with a
            // push sends a and b together.
            LORNETIASingleton<LORNETIASegmentationManager>.Instance.SetUserAttributes(new Dictionary<string, object>(pendingLeanplumAttributes));
            pendingLeanplumAttributes.Clear();
        }
    }

    /// <summary>
    /// Sets the roster attributes (character count and total talent) and pushes them.
    /// </summary>
    public void SetUserAttributeForLeanplumSS()
    {
        // The count is queued first and the talent call pushes both in one batch; with no player,
        // neither is set.
        TrackLeanPlumCharacterCount(false);
        TrackLeanPlumTotalTalent(true);
    }

    public void TrackLeanPlumTotalTalent(bool pushNow)
    {
        if (PlayerInfo == null)
        {
            return;
        }
        SetUserAttributeForLeanplum("lp.total_talent", PlayerInfo.SaveData.ResourcesData.GetTotalTalentOfAllWrestlers(), pushNow);
    }

    public void TrackLeanPlumCharacterCount(bool pushNow)
    {
        if (PlayerInfo == null)
        {
            return;
        }
        SetUserAttributeForLeanplum("lp.character_count", PlayerInfo.SaveData.ResourcesData.Wrestlers.Count, pushNow);
    }

    public void TrackLeanPlumLastRecruite(string gemType, int rarity)
    {
        SetUserAttributeForLeanplum("lp.last_recruit_class", gemType);
        // The class is queued and the rarity call pushes both together.
        SetUserAttributeForLeanplum("lp.last_recruit_rarity", rarity, true);
    }

    /// <summary>priceInUsd is in US cents; the attribute is in dollars.</summary>
    public void TrackLeanPlumLastPurchase(int priceInUsd)
    {
        // Cents become dollars as a float, so 499 gives 4.99.
        SetUserAttributeForLeanplum("lp.last_purchase", priceInUsd / 100f, true);
    }

    static List<OffersData> AllOffers()
    {
        // Returns an empty list when the offer data manager has no instance, so the offer
        // attributes become empty strings.
        return OffersDataManager.HasInstance ? OffersDataManager.Instance.DatabaseArray : new List<OffersData>();
    }

    /// <summary>The offers the player has opened, as a comma list of ids.</summary>
    public void TrackLeanPlumSeenOffer(bool pushNow)
    {
        // An offer counts as seen once it has an interaction date.
        string seen = string.Join(",", AllOffers().Where(o => o.OfferInteractedDate.HasValue).Select(o => o.ID).ToArray());
        SetUserAttributeForLeanplum("lp.seen_offers", seen, pushNow);
    }

    /// <summary>The offers the player has bought, as a comma list of ids.</summary>
    public void TrackLeanPlumPurchasedOffer(bool pushNow)
    {
        // An offer counts as bought once it has a last purchase date.
        string purchased = string.Join(",", AllOffers().Where(o => o.OfferLastPurchaseDate.HasValue).Select(o => o.ID).ToArray());
        SetUserAttributeForLeanplum("lp.purchased_offers", purchased, pushNow);
    }

    /// <summary>The remaining stock of the offers that have one, as "id:stock" pairs.</summary>
    public void TrackLeanPlumOfferStock(bool pushNow)
    {
        // Offers with no stock limit (StockMax 0 or less) are left out, so two limited offers give
        // e.g. o1:3,o2:0.
        string stock = string.Join(",", AllOffers().Where(o => o.StockMax > 0).Select(o => o.ID + ":" + o.Stock).ToArray());
        SetUserAttributeForLeanplum("lp.offer_stock", stock, pushNow);
    }

    /// <summary>
    /// Fires a Leanplum trigger (an interstitial or rating request is shown by Leanplum when a
    /// campaign is set up for it), with one optional parameter.
    /// </summary>
    public void TriggerInterstitialForLeanPlum(string trigger, string parameterName = "", string parameterValue = "")
    {
        Dictionary<string, object> parameters = new Dictionary<string, object>();
        // A null or empty parameter name sends an empty dictionary, which is what the defaults
        // give.
        if (!string.IsNullOrEmpty(parameterName))
        {
            parameters[parameterName] = parameterValue;
        }
        // Sent to the segmentation manager only, bypassing TrackEvent and its subscribed services.
        LORNETIASingleton<LORNETIASegmentationManager>.Instance.Track(trigger, parameters);
    }

    public void TrackLeanPlumMarketingEvent(string eventName, Dictionary<string, object> parameters)
    {
        // Goes straight to the segmentation manager, not through TrackEvent.
        LORNETIASingleton<LORNETIASegmentationManager>.Instance.Track(eventName, parameters);
    }

    /// <summary>
    /// Sends the player's current segment: A/B group, feature gates and offer groups.
    /// </summary>
    public void SendLeanPlumSegmentDataTrack()
    {
        GameSegmentationManager segmentation = DetachedSingleton<GameSegmentationManager>.Instance;
        // ab_group is read back from the property that SetAbGroup stored. Feature gates are joined
        // with commas, while offer groups are sent as their raw value.
        TrackEvent("leanplumvars", new Dictionary<string, object>
        {
            { "type", "segment" },
            { "ab_group", GetProperty("ab_group", typeof(string)) },
            { "featuregates", string.Join(",", segmentation.FeatureGates) },
            { "offergroups", segmentation.OfferGroupsRaw },
        });
    }

    #endregion
}
