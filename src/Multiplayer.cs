/*
 * Builds every request the game makes to its multiplayer server as a TFServerOp, without sending
 * anything. Each public method names a call, picks the ICMPMessageType its reply is routed under,
 * and lists its arguments as alternating name/value pairs, then hands all of it to Call. Call
 * packs these into one JSON payload with the shared ICMultiplayer.sessionToken and the player id.
 * It also attaches a reply handler that passes the message list, the op and the caller's callback
 * to the ICMultiplayer hub. Nothing goes out until the caller runs Execute on the returned op; the
 * two blocking helpers register a BlockTillMessage wait and then execute at once. Several calls
 * share one message type and differ only in call name and arguments.
 */
using System.Collections.Generic;
using System.Net;
using MisaFen;

// The game's calls to its server. Each call returns an op that the caller executes (usually
// after ICMultiplayer.BlockTillMessage); the reply's messages are handed to the ICMultiplayer
// handlers, then the call's MessageCallback runs.
//
// Wire format (the whole of it; the server stand-in follows this):
//   request  POST {server_url}mp/{Call}   body
//            { "call": "{Call}", "type": {ICMPMessageType as int}, "session": "{session token}",
//              "player_id": "{player id}", "args": { ...named arguments of the call... } }
//   reply    HTTP 200  { "data": [ message, message, ... ] }
//            message = JSON array [ type, errorCode, data0, data1, ... ]
//            (type an ICMPMessageType int, errorCode 0 = success, negative = failure; data are the
//            values the handler of that type reads, in order). Messages are dispatched in order.
//            Besides the call's own type a reply carries every message its state change causes
//            (e.g. INVENTORY_UPDATE_PARTIAL after a purchase).
//            HTTP 4xx/5xx { "error": "text" }; 401 means the session is not valid.
//   push     the same message array, published on the player's PubNub channel.
namespace Multiplayer
{
    /// <summary>
    /// Channels for GetChat and PostChat. They are sent as the member's name through ToString, so
    /// renaming a member changes the string on the wire; Global is the only member.
    /// </summary>
    public enum ChatChannel
    {
        Global = 0,
    }

    /// <summary>
    /// Pass/fail result handed to a SuccessCallback. SetClientData maps the reply's success flag
    /// onto it: true becomes SUCCESS and false becomes FAILURE.
    /// </summary>
    public enum ResponseFlag
    {
        SUCCESS = 0,
        FAILURE = 1,
    }

    /// <summary>
    /// Callback for calls that report only pass or fail; SetClientData adapts it into a
    /// MessageCallback before handing it to Call.
    /// </summary>
    public delegate void SuccessCallback(ResponseFlag result);

    /// <summary>
    /// Holds no state of its own: every method builds a fresh op from its arguments. The only
    /// shared values read are ICMultiplayer.sessionToken and the singletons used by the blocking
    /// helpers, so ops can be built in any order and executed later.
    /// </summary>
    public static class Multiplayer
    {
        /// <summary>
        /// Server error codes that callers test for by name.
        /// </summary>
        public enum MPStatus
        {
            /// <summary>
            /// Faction failure codes as they appear in a reply message's errorCode slot. They are
            /// negative like every failure code, so a plain errorCode &lt; 0 test also catches
            /// them; callers compare against these names to tell the cases apart.
            /// </summary>
            ERROR_DATABASE_QUERY_FACTION_IS_FULL = -1201,
            ERROR_DATABASE_QUERY_FACTION_IS_REQUEST_ONLY = -1202,
            ERROR_DATABASE_QUERY_FACTION_CANNOT_PROMOTE_TO_RANK = -1203,
            ERROR_DATABASE_QUERY_FACTION_RANK_IS_FULL = -1204,
        }

        #region Player
        public static TFServerOp CheckAndSetUniquePlayerName(Session session, string name, int maxLength, MessageCallback callback)
        {
            // The name and maxLength go out unchanged. Nothing here trims the name or compares its
            // length with maxLength; the UNIQUE_PLAYERNAME_CHECK reply decides the outcome.
            return Call(session, "CheckAndSetUniquePlayerName", ICMPMessageType.UNIQUE_PLAYERNAME_CHECK, callback, "name", name, "max_length", maxLength);
        }

        public static TFServerOp SetClientData(Session session, string clientData, SuccessCallback callback)
        {
            // Stays null when the caller passes no callback, so Call gets a null MessageCallback,
            // the same as the calls that never take one.
            MessageCallback done = null;
            if (callback != null)
            {
                // Reduces the reply to pass/fail: success true becomes ResponseFlag.SUCCESS and
                // false becomes FAILURE. The reply's dictionary is dropped, so the caller sees
                // nothing of the data that came back.
                done = (success, dict) => callback(success ? ResponseFlag.SUCCESS : ResponseFlag.FAILURE);
            }
            // Uses SERVER_MESSAGE as its reply type instead of a type of its own, so a wait on
            // that type is not specific to this call.
            return Call(session, "SetClientData", ICMPMessageType.SERVER_MESSAGE, done, "client_data", clientData);
        }

        public static TFServerOp ResetUserFromTutorial(Session session, MessageCallback callback)
        {
            // Sends no arguments; the player is identified only by the session token and player id
            // that Call adds to every payload.
            return Call(session, "ResetUserFromTutorial", ICMPMessageType.RESET_USER, callback);
        }

        public static TFServerOp GetPlayerProfileById(Session session, string userId, MessageCallback callback)
        {
            return Call(session, "GetPlayerProfileById", ICMPMessageType.GET_PLAYER_PROFILE_BY_ID, callback, "user_id", userId);
        }

        public static TFServerOp GetXP(Session session, MessageCallback callback)
        {
            return Call(session, "GetXP", ICMPMessageType.GET_XP, callback);
        }

        public static TFServerOp GetNotifications(Session session, ulong notifyLastTimestamp, ulong broadcastLastTimestamp, MessageCallback callback)
        {
            // The two timestamps are sent independently under their own keys, exactly as given;
            // nothing here compares them or replaces a zero.
            return Call(session, "GetNotifications", ICMPMessageType.GET_NOTIFICATIONS, callback, "notify_ts", notifyLastTimestamp, "broadcast_ts", broadcastLastTimestamp);
        }

        public static TFServerOp AcknowledgeNotifications(Session session, List<string> notifyIds)
        {
            // The ids are copied into a new list, so later changes to the caller's list do not
            // reach the args this op holds. A null notifyIds throws from the List constructor
            // before any op is built. No callback is taken, so only the hub's handlers see the
            // reply.
            return Call(session, "AcknowledgeNotifications", ICMPMessageType.ACKNOWLEDGE_NOTIFICATION, null, "notify_ids", new List<string>(notifyIds));
        }
        #endregion

        #region Currency and inventory
        public static TFServerOp GetAllCurrency(Session session, MessageCallback callback)
        {
            return Call(session, "GetAllCurrency", ICMPMessageType.GET_ALL_CURRENCY, callback);
        }

        public static TFServerOp GetCurrency(Session session, List<string> currencyNames, MessageCallback callback)
        {
            // The caller's list object itself goes into args, so the op keeps a reference to it.
            // AcknowledgeNotifications, by contrast, copies its list.
            return Call(session, "GetCurrency", ICMPMessageType.GET_CURRENCY, callback, "currency_names", currencyNames);
        }

        public static TFServerOp GetAllCurrencyRegenerationTimers(Session session, MessageCallback callback)
        {
            return Call(session, "GetAllCurrencyRegenerationTimers", ICMPMessageType.GET_ALL_CURRENCY_REGEN_TIMERS, callback);
        }

        public static TFServerOp GetCurrencyRegenerationTimers(Session session, List<string> currencyNames, MessageCallback callback)
        {
            return Call(session, "GetCurrencyRegenerationTimers", ICMPMessageType.GET_CURRENCY_REGEN_TIMERS, callback, "currency_names", currencyNames);
        }

        /// <summary>
        /// overrideToAmount 0 leaves the package's own amount.
        /// </summary>
        public static TFServerOp ConvertCurrency(Session session, string packageId, MessageCallback callback, int overrideToAmount = 0)
        {
            // override_to_amount is always sent, including the default 0, so the reply sees an
            // explicit zero rather than a missing key.
            return Call(session, "ConvertCurrency", ICMPMessageType.CONVERT_CURRENCY, callback, "package_id", packageId, "override_to_amount", overrideToAmount);
        }

        /// <summary>
        /// Callers wait for INVENTORY_UPDATE_PARTIAL, which the reply carries with CURRENCY_CRAFT.
        /// </summary>
        public static TFServerOp CurrencyCraft(Session session, string recipeId, MessageCallback callback)
        {
            return Call(session, "CurrencyCraft", ICMPMessageType.CURRENCY_CRAFT, callback, "recipe_id", recipeId);
        }

        public static TFServerOp GetAllPosters(Session session, MessageCallback callback)
        {
            return Call(session, "GetAllPosters", ICMPMessageType.GET_ALL_POSTERS, callback);
        }

        public static TFServerOp GetAllColorTP(Session session, MessageCallback callback)
        {
            return Call(session, "GetAllColorTP", ICMPMessageType.GET_ALL_COLOR_TP, callback);
        }

        public static TFServerOp GetAllTokens(Session session, MessageCallback callback)
        {
            return Call(session, "GetAllTokens", ICMPMessageType.GET_ALL_TOKENS, callback);
        }

        public static TFServerOp GetDailyRewards(Session session, MessageCallback callback)
        {
            return Call(session, "GetDailyRewards", ICMPMessageType.GET_DAILY_REWARDS, callback);
        }

        public static TFServerOp GetDailyGachaToken(Session session)
        {
            // No callback is accepted; the reply reaches the game only through the ICMultiplayer
            // handler for GET_DAILY_GACHA_TOKEN and any other messages the reply carries.
            return Call(session, "GetDailyGachaToken", ICMPMessageType.GET_DAILY_GACHA_TOKEN, null);
        }

        public static TFServerOp PurchaseItem(Session session, string currencyId, string cost, string itemId, MessageCallback callback)
        {
            // cost travels as a string, exactly as the caller formatted it; nothing here parses or
            // checks it against currencyId.
            return Call(session, "PurchaseItem", ICMPMessageType.PURCHASE_ITEM, callback, "currency_id", currencyId, "cost", cost, "item_id", itemId);
        }

        /// <summary>
        /// Receipt check of a store purchase; the server answers "result" in the first data object.
        /// </summary>
        public static TFServerOp VerifyAndAwardPurchase(Session session, string storeId, string productId, string packageId, string offerId, string receipt, string signature, bool zeroMetrics, string analyticsId, string currencyLocal, int amountLocal, int amountUsd, MessageCallback callback)
        {
            // Every argument is always sent, whether empty or not. zero_metrics goes as a bool and
            // both amounts as ints, so any rounding of local or USD amounts has to happen before
            // this call.
            return Call(session, "VerifyAndAwardPurchase", ICMPMessageType.VERIFY_AND_AWARD_PURCHASE, callback,
                "store_id", storeId, "product_id", productId, "package_id", packageId, "offer_id", offerId,
                "receipt", receipt, "signature", signature, "zero_metrics", zeroMetrics, "analytics_id", analyticsId,
                "currency_local", currencyLocal, "amount_local", amountLocal, "amount_usd", amountUsd);
        }

        public static TFServerOp GetOffers(Session session, MessageCallback callback)
        {
            return Call(session, "GetOffers", ICMPMessageType.GET_OFFERS, callback);
        }

        public static TFServerOp StoreOffersState(Session session, List<string> offerIds, List<bool> states)
        {
            // offerIds and states go out as two separate lists. Nothing here checks that they have
            // the same length, so pairing them by index rests with the caller.
            return Call(session, "StoreOffersState", ICMPMessageType.STORE_OFFER_STATE, null, "offer_ids", offerIds, "states", states);
        }

        public static TFServerOp ResetOffersState(Session session, List<string> offerIds)
        {
            // Fire-and-forget like StoreOffersState: no callback, so only the hub's handler for
            // RESET_OFFER_STATE sees the result.
            return Call(session, "ResetOffersState", ICMPMessageType.RESET_OFFER_STATE, null, "offer_ids", offerIds);
        }

        public static TFServerOp GetPlayerCashContracts(Session session, MessageCallback callback)
        {
            return Call(session, "GetPlayerCashContracts", ICMPMessageType.GET_PLAYER_CASH_CONTRACT_INFO, callback);
        }

        public static TFServerOp StartCashContract(Session session, string contractCurrencyId, MessageCallback callback)
        {
            return Call(session, "StartCashContract", ICMPMessageType.START_CASH_CONTRACT, callback, "currency_id", contractCurrencyId);
        }

        public static TFServerOp ClaimCashContractRewards(Session session, string cashContractId, MessageCallback callback)
        {
            return Call(session, "ClaimCashContractRewards", ICMPMessageType.CLAIM_CASH_CONTRACT_REWARDS, callback, "contract_id", cashContractId);
        }
        #endregion

        #region Gacha and grab bags
        public static TFServerOp GetGachaDetails(Session session, MessageCallback callback)
        {
            return Call(session, "GetGachaDetails", ICMPMessageType.GET_GACHA_DETAILS, callback);
        }

        public static TFServerOp OpenGacha(Session session, string eventId, bool useToken, int amount, int amountGuaranteed, MessageCallback callback)
        {
            // All four values are sent on every call. The reply's OPEN_GACHA message and any
            // inventory messages it causes are dispatched before the callback runs.
            return Call(session, "OpenGacha", ICMPMessageType.OPEN_GACHA, callback, "event_id", eventId, "use_token", useToken, "amount", amount, "amount_guaranteed", amountGuaranteed);
        }

        public static TFServerOp GrabBagPurchasable(Session session, bool tokenBags, bool isStore, MessageCallback callback)
        {
            // The flags go out under the short keys "token" and "store", not under their parameter
            // names.
            return Call(session, "GrabBagPurchasable", ICMPMessageType.GRABBAG_PURCHASABLE, callback, "token", tokenBags, "store", isStore);
        }

        public static TFServerOp GrabBagOpen(Session session, string bagId, bool useToken, int count, bool isBuy, MessageCallback callback)
        {
            // Its "use_token" and "buy" flags are sent side by side with count, so the reply alone
            // decides how the count is paid for.
            return Call(session, "GrabBagOpen", ICMPMessageType.GRABBAG_OPEN, callback, "bag_id", bagId, "use_token", useToken, "count", count, "buy", isBuy);
        }
        #endregion

        #region Wrestlers
        public static TFServerOp GetWrestlers(Session session, MessageCallback callback)
        {
            return Call(session, "GetWrestlers", ICMPMessageType.GET_ALL_WRESTLERS, callback);
        }

        public static TFServerOp EvoWrestler(Session session, string wrestlerId, MessageCallback callback)
        {
            return Call(session, "EvoWrestler", ICMPMessageType.EVO_WRESTLER, callback, "wrestler_id", wrestlerId);
        }

        public static TFServerOp UnlockWrestler(Session session, string wrestlerId, MessageCallback callback)
        {
            return Call(session, "UnlockWrestler", ICMPMessageType.UNLOCK_WRESTLER, callback, "wrestler_id", wrestlerId);
        }

        public static TFServerOp RecruitWrestler(Session session, string posterId, MessageCallback callback)
        {
            return Call(session, "RecruitWrestler", ICMPMessageType.RECRUIT_WRESTLER, callback, "poster_id", posterId);
        }

        public static TFServerOp HealWrestler(Session session, string wrestlerId, MessageCallback callback)
        {
            // Shares HEAL_WRESTLER with HealWrestlerMax; the two differ only in call name and the
            // "max" flag, false here.
            return Call(session, "HealWrestler", ICMPMessageType.HEAL_WRESTLER, callback, "wrestler_id", wrestlerId, "max", false);
        }

        public static TFServerOp HealWrestlerMax(Session session, string wrestlerId, MessageCallback callback)
        {
            // Same reply type as HealWrestler, with "max" set to true.
            return Call(session, "HealWrestlerMax", ICMPMessageType.HEAL_WRESTLER, callback, "wrestler_id", wrestlerId, "max", true);
        }

        public static TFServerOp HealWrestlerListMax(Session session, string[] wrestlerIds, MessageCallback callback)
        {
            // Takes an array of ids and a separate batch reply type, HEAL_WRESTLER_BATCH, and
            // sends no "max" flag.
            return Call(session, "HealWrestlerListMax", ICMPMessageType.HEAL_WRESTLER_BATCH, callback, "wrestler_ids", wrestlerIds);
        }

        public static TFServerOp CharacterUpgradeAbility(Session session, string wrestlerId, string abilityId, MessageCallback callback)
        {
            // The call name and the reply type differ (UPGRADE_MOVE), so a wait for this upgrade
            // blocks on UPGRADE_MOVE.
            return Call(session, "CharacterUpgradeAbility", ICMPMessageType.UPGRADE_MOVE, callback, "wrestler_id", wrestlerId, "ability_id", abilityId);
        }

        /// <summary>
        /// XP currency id to the amount spent on the wrestler's XP.
        /// </summary>
        public static TFServerOp LevelUpWrestler(Session session, string wrestlerId, Dictionary<string, int> xpItems, MessageCallback callback)
        {
            // The dictionary goes out as a JSON object keyed by currency id; for example, entries
            // a→5 and b→2 become { "a": 5, "b": 2 } under xp_items.
            return Call(session, "LevelUpWrestler", ICMPMessageType.LEVEL_UP_WRESTLER, callback, "wrestler_id", wrestlerId, "xp_items", xpItems);
        }

        public static TFServerOp WrestlerAssignActiveMoves(Session session, string wrestlerId, string[] abilityIds, MessageCallback callback)
        {
            // The ids are sent as one array in the order given, replacing nothing else in the
            // payload.
            return Call(session, "WrestlerAssignActiveMoves", ICMPMessageType.ASSIGN_MOVES, callback, "wrestler_id", wrestlerId, "ability_ids", abilityIds);
        }

        /// <summary>
        /// Trainee wrestler id to the ids of its trainers.
        /// </summary>
        public static TFServerOp UpdateTrainers(Session session, Dictionary<string, string[]> trainers, MessageCallback callback)
        {
            // Sent as a JSON object whose values are arrays, so one call can update the trainers
            // of several trainees at once.
            return Call(session, "UpdateTrainers", ICMPMessageType.UPDATE_TRAINERS, callback, "trainers", trainers);
        }

        public static TFServerOp EquipGear(Session session, string wrestlerId, int slotIndex, MessageCallback callback)
        {
            // slotIndex goes as an int; nothing here checks its range.
            return Call(session, "EquipGear", ICMPMessageType.GEAR_EQUIP, callback, "wrestler_id", wrestlerId, "slot_index", slotIndex);
        }

        public static TFServerOp GearLevelUpgrade(Session session, string wrestlerId, MessageCallback callback)
        {
            return Call(session, "GearLevelUpgrade", ICMPMessageType.GEAR_LEVEL_UPGRADE, callback, "wrestler_id", wrestlerId);
        }

        public static TFServerOp SetSkin(Session session, string wrestlerId, string skinId, MessageCallback callback)
        {
            return Call(session, "SetSkin", ICMPMessageType.SET_SKIN, callback, "wrestler_id", wrestlerId, "skin_id", skinId);
        }
        #endregion

        #region PVE and battle
        public static TFServerOp GetPVEProgress(Session session, MessageCallback callback = null)
        {
            // callback defaults to null, so callers may build this op purely for the handler side
            // effects of GET_PVE_PROGRESS.
            return Call(session, "GetPVEProgress", ICMPMessageType.GET_PVE_PROGRESS, callback);
        }

        public static TFServerOp RefreshPVELimitByHC(Session session, string bookId, int difficulty, string leagueId, string questId, MessageCallback callback)
        {
            // Sends the same book, difficulty, league and quest identifiers StartMatch uses for a
            // PVE match.
            return Call(session, "RefreshPVELimitByHC", ICMPMessageType.REFRESH_PVE_LIMIT_BY_HC, callback, "book_id", bookId, "difficulty", difficulty, "league_id", leagueId, "quest_id", questId);
        }

        /// <summary>
        /// matchType is "pve", "pvp" or "ff"; PVP/feud callers pass their mode in bookId and the
        /// season challenge index in difficulty.
        /// </summary>
        public static TFServerOp StartMatch(Session session, string[] wrestlerIds, string matchType, string bookId, int difficulty, string leagueId, string questId, string[] consumableIds, MessageCallback callback = null)
        {
            // Every slot is sent for every match type, so the payload shape is the same for "pve",
            // "pvp" and "ff" and only the values change.
            return Call(session, "StartMatch", ICMPMessageType.START_MATCH, callback,
                "wrestler_ids", wrestlerIds, "match_type", matchType, "book_id", bookId, "difficulty", difficulty,
                "league_id", leagueId, "quest_id", questId, "consumable_ids", consumableIds);
        }

        public static TFServerOp EndMatch(Session session, string gameMode, string bookId, string leagueId, string questId, bool win, int destroyedLootGemCount, int fourMatchCount, int fiveMatchCount, string[] wrestlerIds, int[] wrestlerDamage, int starCount, int pinCount, int pinnedCount, int totalUserTalent, int totalOpponentTalent, int difficulty, float[] opponentHealths, string[] opponentWrestlerIds, string battleId)
        {
            // No callback: results come back only through the hub's handlers for END_MATCH and the
            // messages it causes. The arrays are sent exactly as given, with no check that their
            // lengths agree.
            return Call(session, "EndMatch", ICMPMessageType.END_MATCH, null,
                "game_mode", gameMode, "book_id", bookId, "league_id", leagueId, "quest_id", questId, "win", win,
                "destroyed_loot_gems", destroyedLootGemCount, "four_matches", fourMatchCount, "five_matches", fiveMatchCount,
                "wrestler_ids", wrestlerIds, "wrestler_damage", wrestlerDamage, "stars", starCount, "pins", pinCount,
                "pinned", pinnedCount, "user_talent", totalUserTalent, "opponent_talent", totalOpponentTalent,
                "difficulty", difficulty, "opponent_healths", opponentHealths, "opponent_wrestler_ids", opponentWrestlerIds,
                "battle_id", battleId);
        }

        public static TFServerOp UseConsumable(Session session, string consumableId, MessageCallback callback)
        {
            // Uses the item at once; the reply's USE_CONSUMABLE and any inventory messages reach
            // the handlers before the callback runs.
            return Call(session, "UseConsumable", ICMPMessageType.USE_CONSUMABLE, callback, "consumable_id", consumableId);
        }

        public static TFServerOp Resurrect(Session session, string wrestlerId, int count, string battleId, string questId)
        {
            // No callback; battleId and questId go out with the count so the reply can tie the
            // resurrection to that battle.
            return Call(session, "Resurrect", ICMPMessageType.RESURRECT, null, "wrestler_id", wrestlerId, "count", count, "battle_id", battleId, "quest_id", questId);
        }

        public static TFServerOp SimulateMatch(Session session, string bookId, string leagueId, string questId, int difficulty, int count, int opponentTalent)
        {
            // No callback; count and opponentTalent go out as given, with nothing here checking
            // their range.
            return Call(session, "SimulateMatch", ICMPMessageType.SIMULATE_MATCH, null, "book_id", bookId, "league_id", leagueId, "quest_id", questId, "difficulty", difficulty, "count", count, "opponent_talent", opponentTalent);
        }

        public static TFServerOp JoinFightCard(Session session, string fightCardId, string[] wrestlerIds)
        {
            // No callback; the chosen wrestler ids are sent as one array under fight_card_id's
            // entry.
            return Call(session, "JoinFightCard", ICMPMessageType.JOIN_FIGHT_CARD, null, "fight_card_id", fightCardId, "wrestler_ids", wrestlerIds);
        }

        /// <summary>
        /// powers: wrestler id to its power.
        /// </summary>
        public static TFServerOp SimulateFightCard(Session session, string fightCardId, string[] wrestlerIds, int count, Dictionary<string, int> powers, MessageCallback callback)
        {
            // powers goes out as a JSON object keyed by wrestler id, next to the same ids in
            // wrestler_ids; nothing here checks that the two sets match.
            return Call(session, "SimulateFightCard", ICMPMessageType.SIMULATE_FIGHT_CARD, callback, "fight_card_id", fightCardId, "wrestler_ids", wrestlerIds, "count", count, "powers", powers);
        }
        #endregion

        #region PVP
        public static TFServerOp GetTournaments(Session session, MessageCallback callback)
        {
            // No arguments beyond the session data Call adds.
            return Call(session, "GetTournaments", ICMPMessageType.GET_TOURNAMENTS, callback);
        }

        public static TFServerOp JoinTournament(Session session, MessageCallback callback)
        {
            // No arguments; which tournament is joined is left to the reply.
            return Call(session, "JoinTournament", ICMPMessageType.JOIN_TOURNAMENT, callback);
        }

        public static TFServerOp GetPVPData(Session session, MessageCallback callback)
        {
            return Call(session, "GetPVPData", ICMPMessageType.GET_PVP, callback);
        }

        /// <summary>
        /// GetPVPData, blocked on GET_PVP and executed at once.
        /// </summary>
        public static TFServerOp ExecuteBlockingGetPVPData(Session session, MessageCallback callback, ICMultiplayer.OnShouldUnblockUI unblockCallback = null)
        {
            // Built first without sending, so the block can be registered against this exact op.
            TFServerOp op = GetPVPData(session, callback);
            // Registered before Execute so the wait already exists when the GET_PVP reply is
            // dispatched; unblockCallback may be null.
            Singleton<ICMultiplayer>.Instance.BlockTillMessage(ICMPMessageType.GET_PVP, unblockCallback, op);
            // Starts the request at once; the returned op is already running, so callers must not
            // execute it again.
            op.Execute();
            return op;
        }

        /// <summary>
        /// defensiveLoadout is the serialized defensive team (MPDebug.SerializeBots).
        /// </summary>
        public static TFServerOp SetPVPData(Session session, string playerName, string defensiveLoadout, int totalTalent, MessageCallback callback)
        {
            // defensiveLoadout is an opaque string here, passed through without parsing, alongside
            // the name and total talent.
            return Call(session, "SetPVPData", ICMPMessageType.SET_PVP, callback, "player_name", playerName, "defensive_loadout", defensiveLoadout, "total_talent", totalTalent);
        }

        public static TFServerOp GetBattleLog(Session session, MessageCallback callback)
        {
            return Call(session, "GetBattleLog", ICMPMessageType.GET_BATTLE_LOG, callback);
        }

        public static TFServerOp ClearPVPCooldown(Session session, MessageCallback callback)
        {
            return Call(session, "ClearPVPCooldown", ICMPMessageType.CLEAR_PVP_COOLDOWN, callback);
        }

        public static TFServerOp RequestOpponents(Session session, bool forceRefresh, MessageCallback callback)
        {
            // A single bool; false and true are both sent explicitly.
            return Call(session, "RequestOpponents", ICMPMessageType.REQUEST_OPPONENTS, callback, "force_refresh", forceRefresh);
        }

        public static TFServerOp MatchStart(Session session, string opponentId, MessageCallback callback)
        {
            // Only the opponent id is sent; the player's side comes from the session data Call
            // adds.
            return Call(session, "MatchStart", ICMPMessageType.MATCH_START, callback, "opponent_id", opponentId);
        }

        public static TFServerOp RequestRevenge(Session session, string revengeId, MessageCallback callback)
        {
            return Call(session, "RequestRevenge", ICMPMessageType.MATCH_REVENGE, callback, "revenge_id", revengeId);
        }

        public static TFServerOp GetGlobalLeaderboard(Session session)
        {
            // The three leaderboard calls take no callback, so their data reaches the game only
            // through the handlers for their message types.
            return Call(session, "GetGlobalLeaderboard", ICMPMessageType.GLOBAL_LEADERBOARD, null);
        }

        public static TFServerOp GetUserLeaderboard(Session session)
        {
            // Same shape as GetGlobalLeaderboard, with USER_LEADERBOARD as the reply type.
            return Call(session, "GetUserLeaderboard", ICMPMessageType.USER_LEADERBOARD, null);
        }

        public static TFServerOp GetFactionLeaderboard(Session session)
        {
            // Same shape as GetGlobalLeaderboard, with FACTION_LEADERBOARD as the reply type.
            return Call(session, "GetFactionLeaderboard", ICMPMessageType.FACTION_LEADERBOARD, null);
        }
        #endregion

        #region Rules-based events
        public static TFServerOp GetRulesBasedEvents(Session session, MessageCallback callback)
        {
            return Call(session, "GetRulesBasedEvents", ICMPMessageType.GET_RULES_BASED_EVENTS, callback);
        }

        public static TFServerOp GetRulesBasedEventsProgress(Session session, MessageCallback callback)
        {
            return Call(session, "GetRulesBasedEventsProgress", ICMPMessageType.GET_RULES_BASED_EVENTS_PROGRESS, callback);
        }

        /// <summary>
        /// Callers wait for GET_RULES_BASED_EVENTS_PROGRESS, which the reply carries with
        /// GET_RULES_BASED_EVENT_PROGRESS.
        /// </summary>
        public static TFServerOp GetRulesBasedEventProgress(Session session, string eventId, MessageCallback callback)
        {
            return Call(session, "GetRulesBasedEventProgress", ICMPMessageType.GET_RULES_BASED_EVENT_PROGRESS, callback, "event_id", eventId);
        }

        public static TFServerOp ClaimRulesBasedEventMilestoneReward(Session session, string eventId, MessageCallback callback)
        {
            // Only the event id is sent; which milestone is claimed is left to the reply.
            return Call(session, "ClaimRulesBasedEventMilestoneReward", ICMPMessageType.CLAIM_RULES_BASED_EVENT_MILESTONE_REWARD, callback, "event_id", eventId);
        }
        #endregion

        #region Mail
        /// <summary>
        /// The reply's GET_MAIL message holds one mailbox: { "category": ..., "mails": [ ... ] }.
        /// </summary>
        public static TFServerOp GetMail(Session session, string category, MessageCallback callback)
        {
            // category is passed through unchanged, and the reply's GET_MAIL message holds only
            // that category's mailbox.
            return Call(session, "GetMail", ICMPMessageType.GET_MAIL, callback, "category", category);
        }

        public static TFServerOp ReadMail(Session session, string mailId, MessageCallback callback)
        {
            // Sends a one-element array under mail_ids, the same shape DeleteMail and
            // ClaimMailRewards use. The reply type is NONE, so there is no call-specific type to
            // block on.
            return Call(session, "ReadMail", ICMPMessageType.NONE, callback, "mail_ids", new string[] { mailId });
        }

        public static TFServerOp DeleteMail(Session session, string mailId, MessageCallback callback)
        {
            // Wraps the single id in an array and reuses the array overload, so both forms send
            // the same payload.
            return DeleteMail(session, new string[] { mailId }, callback);
        }

        public static TFServerOp DeleteMail(Session session, string[] mailIds, MessageCallback callback)
        {
            // Also uses NONE as its reply type, like ReadMail.
            return Call(session, "DeleteMail", ICMPMessageType.NONE, callback, "mail_ids", mailIds);
        }

        public static TFServerOp ClaimMailRewards(Session session, string[] mailIds, MessageCallback callback)
        {
            // Unlike ReadMail and DeleteMail, this call has its own reply type,
            // CLAIM_MAIL_REWARDS, which can be waited on.
            return Call(session, "ClaimMailRewards", ICMPMessageType.CLAIM_MAIL_REWARDS, callback, "mail_ids", mailIds);
        }
        #endregion

        #region Chat
        public static TFServerOp GetChat(Session session, ChatChannel channel, MessageCallback callback)
        {
            // The channel goes out as its name, for example ChatChannel.Global becomes "Global".
            // The reply type is the global history one whatever channel is passed.
            return Call(session, "GetChat", ICMPMessageType.CHAT_HISTORY_GLOBAL, callback, "channel", channel.ToString());
        }

        public static TFServerOp PostChat(Session session, ChatChannel channel, string message, MessageCallback callback)
        {
            // Same channel naming as GetChat; the message text is sent unchanged.
            return Call(session, "PostChat", ICMPMessageType.CHAT_MESSAGE_GLOBAL, callback, "channel", channel.ToString(), "message", message);
        }

        public static TFServerOp ReportChat(Session session, string channelName, ChatEntryInfo entry)
        {
            // Takes the channel as a free string rather than a ChatChannel, and copies four fields
            // out of entry, so entry must not be null. No callback is taken.
            return Call(session, "ReportChat", ICMPMessageType.NONE, null, "channel", channelName,
                "reported_id", entry.UDID, "reported_name", entry.UserName, "message", entry.Message, "timestamp_ms", entry.TimestampSubmissionMS);
        }

        public static TFServerOp GetPIPCount(Session session)
        {
            // No arguments and no callback; the count reaches the game only through the
            // GET_PIP_COUNT handler.
            return Call(session, "GetPIPCount", ICMPMessageType.GET_PIP_COUNT, null);
        }
        #endregion

        #region Alliance (faction)
        public static TFServerOp GetPlayerAlliance(Session session, MessageCallback callback = null)
        {
            // callback defaults to null so the op can be sent just for the GET_PLAYER_ALLIANCE
            // handler side effects.
            return Call(session, "GetPlayerAlliance", ICMPMessageType.GET_PLAYER_ALLIANCE, callback);
        }

        /// <summary>
        /// The player founds a faction and leads it; the reply's ALLIANCE_CREATED carries it as the
        /// player's faction, as GET_PLAYER_ALLIANCE does (error -16: the name is taken).
        /// </summary>
        public static TFServerOp CreateAlliance(Session session, string name, string description, string logoId, string recruitmentStatus, MessageCallback callback)
        {
            // recruitmentStatus travels as a string, passed through without checks.
            return Call(session, "CreateAlliance", ICMPMessageType.ALLIANCE_CREATED, callback, "name", name, "description", description, "logo_id", logoId, "recruitment_status", recruitmentStatus);
        }

        public static TFServerOp GetAlliance(Session session, string allianceId, MessageCallback callback)
        {
            return Call(session, "GetAlliance", ICMPMessageType.GET_ALLIANCE, callback, "alliance_id", allianceId);
        }

        public static TFServerOp GetOtherAlliances(Session session, List<string> allianceIds)
        {
            // No callback; the caller's list object is placed in args as is.
            return Call(session, "GetOtherAlliances", ICMPMessageType.GET_OTHER_ALLIANCES, null, "alliance_ids", allianceIds);
        }

        public static TFServerOp GetOpenAlliances(Session session, MessageCallback callback)
        {
            return Call(session, "GetOpenAlliances", ICMPMessageType.GET_OPEN_ALLIANCES, callback);
        }

        public static TFServerOp GetAllAlliancesByName(Session session, string name, MessageCallback callback)
        {
            return Call(session, "GetAllAlliancesByName", ICMPMessageType.GET_ALL_ALLIANCES_BY_NAME, callback, "name", name);
        }

        public static TFServerOp DoesAllianceExist(Session session, string allianceId, MessageCallback callback)
        {
            return Call(session, "DoesAllianceExist", ICMPMessageType.DOES_ALLIANCE_EXIST, callback, "alliance_id", allianceId);
        }

        public static TFServerOp JoinAlliance(Session session, string allianceId, MessageCallback callback)
        {
            // The join request carries only the alliance id; a full or request-only faction comes
            // back as one of the MPStatus codes.
            return Call(session, "JoinAlliance", ICMPMessageType.JOIN_ALLIANCE, callback, "alliance_id", allianceId);
        }

        public static TFServerOp ApplyToAlliance(Session session, string allianceId, string message, MessageCallback callback)
        {
            // The application message is sent as given; RevokeAllianceApplication undoes it using
            // the same alliance id.
            return Call(session, "ApplyToAlliance", ICMPMessageType.APPLY_TO_ALLIANCE_SENT, callback, "alliance_id", allianceId, "message", message);
        }

        public static TFServerOp RevokeAllianceApplication(Session session, string allianceId, MessageCallback callback)
        {
            return Call(session, "RevokeAllianceApplication", ICMPMessageType.REVOKE_APPLICATION_TO_ALLIANCE_SENT, callback, "alliance_id", allianceId);
        }

        public static TFServerOp ApproveAllianceApplication(Session session, string allianceId, string userId)
        {
            // Approve and reject take no callback and act on another player, named by userId,
            // rather than on the caller.
            return Call(session, "ApproveAllianceApplication", ICMPMessageType.APPROVE_INVITE_TO_ALLIANCE_SENT, null, "alliance_id", allianceId, "user_id", userId);
        }

        public static TFServerOp RejectAllianceApplication(Session session, string allianceId, string userId)
        {
            return Call(session, "RejectAllianceApplication", ICMPMessageType.REJECT_INVITE_TO_ALLIANCE_SENT, null, "alliance_id", allianceId, "user_id", userId);
        }

        public static TFServerOp LeaveAlliance(Session session, string allianceId, MessageCallback callback)
        {
            // LeaveAlliance and LeaderLeaveAlliance share LEAVE_ALLIANCE; they differ in call name
            // and the extra new_leader_id.
            return Call(session, "LeaveAlliance", ICMPMessageType.LEAVE_ALLIANCE, callback, "alliance_id", allianceId);
        }

        /// <summary>
        /// The leader leaves and newLeaderId takes over.
        /// </summary>
        public static TFServerOp LeaderLeaveAlliance(Session session, string allianceId, string newLeaderId, MessageCallback callback)
        {
            // new_leader_id names the member who becomes leader when the current leader leaves.
            return Call(session, "LeaderLeaveAlliance", ICMPMessageType.LEAVE_ALLIANCE, callback, "alliance_id", allianceId, "new_leader_id", newLeaderId);
        }

        public static TFServerOp KickAllianceMember(Session session, string allianceId, string userId)
        {
            return Call(session, "KickAllianceMember", ICMPMessageType.KICK_ALLIANCE_MEMBER, null, "alliance_id", allianceId, "user_id", userId);
        }

        public static TFServerOp PromoteAllianceMember(Session session, string allianceId, string userId, int newRank)
        {
            // The rank variants send an int under "rank"; the _V2 variants send a role string
            // under "role". All four share SET_MEMBER_RANK, so a wait on that type covers every
            // one of them.
            return Call(session, "PromoteAllianceMember", ICMPMessageType.SET_MEMBER_RANK, null, "alliance_id", allianceId, "user_id", userId, "rank", newRank);
        }

        public static TFServerOp PromoteAllianceMember_V2(Session session, string allianceId, string userId, string newRole)
        {
            return Call(session, "PromoteAllianceMember_V2", ICMPMessageType.SET_MEMBER_RANK, null, "alliance_id", allianceId, "user_id", userId, "role", newRole);
        }

        public static TFServerOp DemoteAllianceMember(Session session, string allianceId, string userId, int newRank)
        {
            // Identical payload shape to PromoteAllianceMember; only the call name tells promotion
            // from demotion.
            return Call(session, "DemoteAllianceMember", ICMPMessageType.SET_MEMBER_RANK, null, "alliance_id", allianceId, "user_id", userId, "rank", newRank);
        }

        public static TFServerOp DemoteAllianceMember_V2(Session session, string allianceId, string userId, string newRole)
        {
            // Role-string form of the demotion, mirroring PromoteAllianceMember_V2.
            return Call(session, "DemoteAllianceMember_V2", ICMPMessageType.SET_MEMBER_RANK, null, "alliance_id", allianceId, "user_id", userId, "role", newRole);
        }

        public static TFServerOp TransferLeadership(Session session, string allianceId, string newOwnerId)
        {
            // No callback; the outcome reaches the game only through the TRANSFER_LEADERSHIP
            // handler.
            return Call(session, "TransferLeadership", ICMPMessageType.TRANSFER_LEADERSHIP, null, "alliance_id", allianceId, "new_owner_id", newOwnerId);
        }

        public static TFServerOp SetAllianceDescription(Session session, string allianceId, string description)
        {
            // Each of these two setters sends only its one field under UPDATE_ALLIANCE_DATA, so
            // one call never overwrites the other field.
            return Call(session, "SetAllianceDescription", ICMPMessageType.UPDATE_ALLIANCE_DATA, null, "alliance_id", allianceId, "description", description);
        }

        public static TFServerOp SetAllianceHeadline(Session session, string allianceId, string headline)
        {
            return Call(session, "SetAllianceHeadline", ICMPMessageType.UPDATE_ALLIANCE_DATA, null, "alliance_id", allianceId, "headline", headline);
        }

        public static TFServerOp SyndicatePurchaseLogo(Session session, string logoId, MessageCallback callback)
        {
            return Call(session, "SyndicatePurchaseLogo", ICMPMessageType.SYNDICATE_PURCHASE_LOGO, callback, "logo_id", logoId);
        }

        public static TFServerOp SyndicateSendMessage(Session session, string message, string title, MessageCallback callback)
        {
            return Call(session, "SyndicateSendMessage", ICMPMessageType.SYNDICATE_SEND_MESSAGE, callback, "message", message, "title", title);
        }

        public static TFServerOp UpdateLastOnline(Session session)
        {
            // No arguments and no callback; this call only stamps the caller's last-online time.
            return Call(session, "UpdateLastOnline", ICMPMessageType.PLAYER_LAST_ONLINE, null);
        }

        public static TFServerOp GetHealRequestData(Session session, MessageCallback callback)
        {
            return Call(session, "GetHealRequestData", ICMPMessageType.GET_HEAL_REQUEST_DATA, callback);
        }

        /// <summary>
        /// Times are Unix seconds: when the request is made and when the wrestler recovers.
        /// </summary>
        public static TFServerOp SendHealRequest(Session session, string uniqueId, string wrestlerId, long timeSubmission, long timeOfRecovery, MessageCallback callback = null)
        {
            // Both times are long Unix seconds; callback defaults to null.
            return Call(session, "SendHealRequest", ICMPMessageType.HEAL_REQUEST_SENT, callback, "unique_id", uniqueId, "wrestler_id", wrestlerId, "time_submission", timeSubmission, "time_of_recovery", timeOfRecovery);
        }

        /// <summary>
        /// Heal request for one wrestler of the player, sent now and blocked on HEAL_REQUEST_SENT;
        /// the faction chat counts as requesting help until the server confirms.
        /// </summary>
        public static TFServerOp SendHealRequest(WrestlerItem wrestler, MessageCallback callback)
        {
            ((FactionChatChannel)Singleton<ChatChannelManager>.Instance.GetChannel(ChatChannelType.FACTION)).requestingHelp = true;
            // Uses the session held by SessionManager rather than one passed in. The submission
            // time is the server clock converted to Unix seconds, and the wrestler is identified
            // by both its UniqueId and its Form.ID.
            TFServerOp op = SendHealRequest(Singleton<SessionManager>.Instance.theSession, wrestler.UniqueId, wrestler.Form.ID, UnityExtensions.UnixTimestamp(TFUtils.ServerTimeUtc), wrestler.GetTimeOfRecovery(), callback);
            // Blocks on HEAL_REQUEST_SENT with no unblock callback, and registers before Execute
            // so the wait exists when the reply arrives.
            Singleton<ICMultiplayer>.Instance.BlockTillMessage(ICMPMessageType.HEAL_REQUEST_SENT, null, op);
            op.Execute();
            return op;
        }

        public static TFServerOp AcceptHealRequest(Session session, string helpedPlayerId, string wrestlerId, MessageCallback callback = null)
        {
            // The helped player's id goes into args as "player_id", while the top-level payload's
            // player_id is still the caller, so the two fields name different players.
            return Call(session, "AcceptHealRequest", ICMPMessageType.ACCEPT_HEAL_SENT, callback, "player_id", helpedPlayerId, "wrestler_id", wrestlerId);
        }
        #endregion

        #region Faction feud
        public static TFServerOp GetFactionFeud(Session session, MessageCallback callback)
        {
            // No arguments beyond the session data Call adds.
            return Call(session, "GetFactionFeud", ICMPMessageType.GET_FACTION_FEUD, callback);
        }

        public static TFServerOp GetFeudState(Session session, MessageCallback callback)
        {
            return Call(session, "GetFeudState", ICMPMessageType.FF_GET_FEUD_STATE, callback);
        }

        /// <summary>
        /// The player readies for the feud: it joins its faction's team (JOIN_TEAM).
        /// </summary>
        public static TFServerOp JoinTeam(Session session, MessageCallback callback)
        {
            return Call(session, "JoinTeam", ICMPMessageType.JOIN_TEAM, callback);
        }

        public static TFServerOp GetIndividualFeudRosters(Session session, string feudId, MessageCallback callback)
        {
            // Each feud read below passes the feud id it is scoped to.
            return Call(session, "GetIndividualFeudRosters", ICMPMessageType.FF_GET_INDIVIDUAL_ROSTER, callback, "feud_id", feudId);
        }

        public static TFServerOp GetFactionFeudLeaderboard(Session session, string feudId, MessageCallback callback)
        {
            return Call(session, "GetFactionFeudLeaderboard", ICMPMessageType.GET_FEUD_LEADERBOARD, callback, "feud_id", feudId);
        }

        public static TFServerOp GetPreviousFactionFeudLeaderboard(Session session, MessageCallback callback)
        {
            // Sends "previous": true instead of a feud id, reusing GET_FEUD_LEADERBOARD as the
            // reply type.
            return Call(session, "GetPreviousFactionFeudLeaderboard", ICMPMessageType.GET_FEUD_LEADERBOARD, callback, "previous", true);
        }

        public static TFServerOp GetFactionFeudUserLeaderboard(Session session, string feudId, MessageCallback callback)
        {
            return Call(session, "GetFactionFeudUserLeaderboard", ICMPMessageType.FF_GET_USER_LEADERBOARD, callback, "feud_id", feudId);
        }

        public static TFServerOp GetPreviousFactionFeudUserLeaderboard(Session session, MessageCallback callback)
        {
            // Same pattern as the faction version: "previous": true and no feud id.
            return Call(session, "GetPreviousFactionFeudUserLeaderboard", ICMPMessageType.FF_GET_USER_LEADERBOARD, callback, "previous", true);
        }

        public static TFServerOp GetTeamData(Session session, string teamId, MessageCallback callback)
        {
            return Call(session, "GetTeamData", ICMPMessageType.FF_GET_TEAM_DATA, callback, "team_id", teamId);
        }

        public static TFServerOp GetPlayerTeamData(Session session, MessageCallback callback)
        {
            // Shares FF_GET_TEAM_DATA with GetTeamData but sends no team_id, so the player's own
            // team is meant.
            return Call(session, "GetPlayerTeamData", ICMPMessageType.FF_GET_TEAM_DATA, callback);
        }

        public static TFServerOp GetPendingTeamData(Session session, MessageCallback callback)
        {
            return Call(session, "GetPendingTeamData", ICMPMessageType.FF_GET_PENDING_TEAM_DATA, callback);
        }

        public static TFServerOp GetBrawlProgress(Session session, MessageCallback callback)
        {
            return Call(session, "GetBrawlProgress", ICMPMessageType.GET_BRAWL_PROGRESS, callback);
        }

        public static TFServerOp ClaimOpponent(Session session, string opponentId, string playerTeamId, string opponentTeamId, MessageCallback callback)
        {
            // Sends both team ids with the opponent; ReleaseOpponent undoes the claim with the
            // opponent id and a single team id.
            return Call(session, "ClaimOpponent", ICMPMessageType.FF_CLAIM_OPPONENT, callback, "opponent_id", opponentId, "player_team_id", playerTeamId, "opponent_team_id", opponentTeamId);
        }

        public static TFServerOp ReleaseOpponent(Session session, string opponentId, string teamId, MessageCallback callback)
        {
            return Call(session, "ReleaseOpponent", ICMPMessageType.FF_RELEASE_OPPONENT, callback, "opponent_id", opponentId, "team_id", teamId);
        }

        public static TFServerOp EndBrawl(Session session, bool win, MessageCallback callback)
        {
            // Only the win flag is sent.
            return Call(session, "EndBrawl", ICMPMessageType.FF_END_BRAWL, callback, "win", win);
        }
        #endregion

        /// <summary>
        /// Builds the op of one call (see the wire format above). A reply without messages (an
        /// HTTP error) ends the blocks waiting for the call's type with error -1.
        /// </summary>
        private static TFServerOp Call(Session session, string call, ICMPMessageType type, MessageCallback callback, params object[] namedArgs)
        {
            Dictionary<string, object> args = new Dictionary<string, object>();
            // Reads namedArgs in name/value pairs; the i + 1 bound drops a trailing unpaired
            // element. For example, five elements give pairs (0,1) and (2,3), and element 4 is
            // ignored.
            for (int i = 0; i + 1 < namedArgs.Length; i += 2)
            {
                // Each name must be a string or the cast throws InvalidCastException. If a name
                // repeats, the later value overwrites the earlier one.
                args[(string)namedArgs[i]] = namedArgs[i + 1];
            }

            Dictionary<string, object> payload = new Dictionary<string, object>();
            payload["call"] = call;
            // The type goes out as its int value, so reordering or renumbering ICMPMessageType
            // changes what is sent.
            payload["type"] = (int)type;
            // The token is read when the op is built, so a token set later does not reach an op
            // already built.
            payload["session"] = ICMultiplayer.sessionToken;
            // Falls back to an empty player id when the session has no player yet.
            payload["player_id"] = (session != null && session.ThePlayer != null) ? session.ThePlayer.playerId : string.Empty;
            payload["args"] = args;

            // The hub drains the reply queue, so it has to exist before the op runs.
            ICMultiplayer hub = Singleton<ICMultiplayer>.Instance;
            // op is declared before the handler so the lambda can capture the variable. By the
            // time a reply arrives the variable holds the constructed op, so ProcessReply receives
            // the right one.
            TFServerOp op = null;
            TFServer.JsonResponseHandler onReply = (data, status) =>
            {
                List<object> messages = null;
                // Only a 200 status with a body is read; any other status or a null body leaves
                // messages null.
                if (status == HttpStatusCode.OK && data != null)
                {
                    // A missing "data" key, or one that is not a list, also yields null rather
                    // than throwing.
                    messages = data.ContainsKey("data") ? data["data"] as List<object> : null;
                }
                // Always reaches the hub, even on failure, so blocks and the callback are settled
                // in every case; null messages is what marks the failure.
                hub.ProcessReply(type, messages, op, callback);
            };
            // The URL is the server's BaseUrl plus "mp/" plus the call name; for example, GetXP
            // posts to BaseUrl + "mp/GetXP". session must not be null here, since session.Server
            // supplies both the server and the URL.
            op = new TFServerOpPostJson(session.Server, session.Server.BaseUrl + "mp/" + call, payload, onReply);
            return op;
        }
    }
}
