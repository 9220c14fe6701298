/*
 * Holds the player's local inventory (wrestlers, badges, posters, skins, sort settings and a table
 * of currency balances) and keeps it in step with server data and the game's badge counters.
 * Server payloads enter through LoadFromDict, DeserializeWrestlers and the Process methods.
 * ProcessUpdateInventory turns absolute server totals into local add, consume or remove calls,
 * which then show toasts, log analytics and refresh stack counts. Health packs, inventory slots
 * and tickets are read from the same currency table by name, so a missing entry reads as zero.
 * Team slots, the selected wrestler and many helpers reach the save and state data through the
 * PlayerInfoScript singleton.
 */
using System;
using System.Linq;
using System.Collections.Generic;
using CodeStage.AntiCheat.ObscuredTypes;
using System.Text.RegularExpressions;

using MisaFen;
using Multiplayer;

public class WPResourceData
{
    public List<WrestlerItem> Wrestlers = new List<WrestlerItem>();
    public List<BadgeItem> Badges = new List<BadgeItem>();
    public Dictionary<PosterData, int> Posters = new Dictionary<PosterData, int>();
    public List<SkinData> Skins = new List<SkinData>();

    public int PosterInventorySpace;

    List<WrestlerItem> serverAddCachedWrestlers = new List<WrestlerItem>();
    List<WrestlerItem> serverUpdateCachedWrestlers = new List<WrestlerItem>();
    List<string> serverRemoveCachedWrestlers = new List<string>();
    /// <summary>
    /// Each of these balance properties reads the currency table by a fixed name through
    /// GetCurrencyAmount, so a currency that was never stored reads as 0 instead of throwing.
    /// </summary>
    public int WrestlerInventorySpace
    {
        get { return GetCurrencyAmount("WrestlerInventorySlot"); }
    }
    /// <summary>
    /// Raised from MarkTokensAsUpdated; the currency add and consume methods in this class do not
    /// raise it themselves.
    /// </summary>
    public event Action TokenInventoryChanged;
    public int SoftCurrency
    {
        get { return GetCurrencyAmount("SoftCurrency"); }
    }
    public int HardCurrency
    {
        get { return GetCurrencyAmount("HardCurrency"); }
    }
    public int PVPCurrency
    {
        get { return GetCurrencyAmount("PVPCurrency"); }
    }
    public int FightCardGenericCurrency
    {
        get { return GetCurrencyAmount("FightCardGenericTicket"); }
    }
    public int SimTicketCurrency
    {
        get { return GetCurrencyAmount("SimTicket"); }
    }
    public int AllianceCurrency
    {
        get { return GetCurrencyAmount("AllianceCurrency"); }
    }

    Dictionary<string, ObscuredInt> _currencyInventory = new Dictionary<string, ObscuredInt>();
    /// <summary>
    /// Replacing the whole table refreshes the inventory and loot stack counters. Edits made
    /// through the getter do not refresh them, so the add and consume methods call
    /// UpdateInventoryRelatedStackCounts themselves.
    /// </summary>
    public Dictionary<string, ObscuredInt> CurrencyInventory
    {
        get { return _currencyInventory; }
        set
        {
            _currencyInventory = value;
            UpdateInventoryRelatedStackCounts();
        }
    }

    public List<SortEntry> WrestlerSorts = new List<SortEntry>();

    public int HealthPack
    {
        get { return GetCurrencyAmount("HealthPack"); }
    }
    /// <summary>
    /// Unix time, in seconds, of the last health pack update; GetTimeToRefillHealthPack reads 0 as
    /// no pending refill.
    /// </summary>
    public uint HealthPackLastUpdated = 0;
    public Dictionary<string, uint> RegenerationCurrencyTimers = new Dictionary<string, uint>(); // <currencyName, unixTimestamp>

    public int StandardGachaKey = 0;
    public int PremiumGachaKey = 0;
    /// <summary>
    /// Fired once for each wrestler rebuilt in DeserializeWrestlers, and after every
    /// ProcessUpdateWrestler call on a found wrestler, whether or not that update changed anything.
    /// </summary>
    public event Action<WrestlerItem> onWrestlerUpdated;

    /// <summary>
    /// Set when character shards or ability tokens change, so ProcessUpdateInventory can recount
    /// the roster stack once at the end of a batch instead of once per entry; that method clears it
    /// at its start and its end.
    /// </summary>
    bool bHangerRefresh = false;

    /// <summary>
    /// Loads poster space (default 5), the health pack timestamp, badges, optional skins and sort
    /// entries; wrestlers, posters and currency balances are not read here.
    /// </summary>
    public void LoadFromDict(Dictionary<string, object> dict)
    {
        PosterInventorySpace = TFUtils.LoadInt(dict, "PosterInventorySpace", 5);

        HealthPackLastUpdated = TFUtils.LoadUint(dict, "HealthPackLastUpdated", 0);

        // The Badges and WrestlerSorts keys must exist, because the dictionary indexer throws
        // KeyNotFoundException for a missing key. Skins is read only when the dev skin flag is on
        // and the key is present.
        DeserializeBadges((object[]) dict["Badges"]);
        if (Singleton<UIManager>.Instance.DevSkin_Active && dict.ContainsKey("Skins")) {
            DeserializeSkins((object[])dict["Skins"]);
        }
        DeserializeWrestlerSorts((object[])dict["WrestlerSorts"]);
    }

    /// <summary>
    /// Rebuilds the wrestler list from server data and points every team, offensive and defensive
    /// slot at the new objects. Nothing happens until the first-time tutorial flow is complete, so
    /// before then the list keeps its old contents.
    /// </summary>
    public void DeserializeWrestlers(List<object> wrestlerArray)
    {
        if(Singleton<TutorialController>.Instance.IsFTUEComplete())
        {
	        // The old forms are copied out first because Wrestlers is cleared below, and the slots
	        // would otherwise keep references to items that are no longer in the list.
	        List<WrestlerData> curTeams = new List<WrestlerData>();
	        foreach (WrestlerItem team in Singleton<PlayerInfoScript>.Instance.StateData.PlayerWrestlers)
	        {
	            curTeams.Add(team == null ? null : team.Form);
	        }

	        List<WrestlerData> curOffenses = new List<WrestlerData>();
	        foreach (WrestlerItem offense in Singleton<PlayerInfoScript>.Instance.SaveData.MultiplayerData.OffensiveSS)
	        {
	            curOffenses.Add(offense == null ? null : offense.Form);
	        }

	        List<WrestlerData> curDefense = new List<WrestlerData>();
	        foreach (WrestlerItem defense in Singleton<PlayerInfoScript>.Instance.SaveData.MultiplayerData.DefensiveSS)
	        {
	            curDefense.Add(defense == null ? null : defense.Form);
	        }

            // Each entry becomes a new WrestlerItem; an entry that is not a dictionary reaches the
            // constructor as null through the as cast.
            Wrestlers.Clear();
            foreach (object obj in wrestlerArray)
            {
                WrestlerItem wrestler = new WrestlerItem(obj as Dictionary<string, object>, true);
                Wrestlers.Add(wrestler);

                if (onWrestlerUpdated != null) {
                    onWrestlerUpdated(wrestler);
                }
            }

	        // Slots are restored by position, first by the saved form ID and then by any wrestler
	        // with the same GroupID. Example: a slot that held form X gets the new item with ID X;
	        // if X is gone but a form of the same group exists, that form fills the slot; if
	        // neither exists, the slot becomes null. Slots that were null stay null.
	        int i = 0;
	        foreach (WrestlerData team in curTeams)
	        {
	            Singleton<PlayerInfoScript>.Instance.StateData.PlayerWrestlers[i] = team == null ? null : Wrestlers.Find(w => w.Form.ID == team.ID) ?? Wrestlers.Find(w => w.Form.GroupID == team.GroupID);
	            ++i;
	        }

	        i = 0;
	        foreach (WrestlerData offense in curOffenses)
	        {
	            Singleton<PlayerInfoScript>.Instance.SaveData.MultiplayerData.OffensiveSS[i] = offense == null ? null : Wrestlers.Find(w => w.Form.ID == offense.ID) ?? Wrestlers.Find(w => w.Form.GroupID == offense.GroupID);
	            ++i;
	        }

	        i = 0;
	        foreach (WrestlerData defense in curDefense)
	        {
	            Singleton<PlayerInfoScript>.Instance.SaveData.MultiplayerData.DefensiveSS[i] = defense == null ? null : Wrestlers.Find(w => w.Form.ID == defense.ID) ?? Wrestlers.Find(w => w.Form.GroupID == defense.GroupID);
	            ++i;
	        }
	        // When no wrestler is selected yet, the first wrestler in the save data's list becomes
	        // the selection, as long as the list and its first entry's form exist.
	        if (string.IsNullOrEmpty(Singleton<PlayerInfoScript>.Instance.SaveData.PlayerData.SelectedWrestlerID)
	            && Singleton<PlayerInfoScript>.Instance.SaveData.ResourcesData.Wrestlers != null
	            && Singleton<PlayerInfoScript>.Instance.SaveData.ResourcesData.Wrestlers.Count > 0
	            && Singleton<PlayerInfoScript>.Instance.SaveData.ResourcesData.Wrestlers[0] != null
	            && Singleton<PlayerInfoScript>.Instance.SaveData.ResourcesData.Wrestlers[0].Form != null)
	        {
	            Singleton<PlayerInfoScript>.Instance.SaveData.PlayerData.SelectedWrestlerID =
                Singleton<PlayerInfoScript>.Instance.SaveData.ResourcesData.Wrestlers[0].Form.ID;
	        }
	    }
    }

    /// <summary>
    /// Returns the stored timestamp for a regenerating currency, or 0 when none is stored;
    /// GetTimeToRefillRegenerationCurrency treats 0 as no timer.
    /// </summary>
    public uint GetRegenerationCurrencyLastUpdatedTime(string _key)
    {
        if (RegenerationCurrencyTimers.ContainsKey(_key))
        {
            return RegenerationCurrencyTimers[_key];
        }

        return 0;
    }


    private void DeserializeBadges(object[] badgesArray)
    {
        Badges.Clear();
        foreach (object obj in badgesArray)
        {
            Badges.Add(new BadgeItem(obj as Dictionary<string, object>));
        }
    }
    /// <summary>
    /// Rebuilds Posters from ID/Count pairs and then recounts the roster stack. Each ID is resolved
    /// through PosterDataManager and used as a dictionary key, so an ID that appears twice makes
    /// Dictionary.Add throw.
    /// </summary>
    private void DeserializePosters(object[] posterArray)
    {
        Posters.Clear();
        foreach (object obj in posterArray)
        {
            Dictionary<string, object> pair = obj as Dictionary<string, object>;
            string pairId = TFUtils.LoadString(pair, "ID", string.Empty);
            PosterData pairPoster = PosterDataManager.Instance.GetData(pairId);
            int pairCount = TFUtils.LoadInt(pair, "Count", 0);
            Posters.Add(pairPoster, pairCount);
        }

        Singleton<PlayerInfoScript>.Instance.SaveData.ResourcesData.UpdateHangerStackCount();
    }

    /// <summary>
    /// Skin IDs that SkinDataManager cannot resolve are dropped instead of being stored as null.
    /// </summary>
    private void DeserializeSkins(object[] skinsArray) {
        Skins.Clear();
        foreach (object obj in skinsArray) {
            Dictionary<string, object> pair = obj as Dictionary<string, object>;
            string pairId = TFUtils.LoadString(pair, "ID", string.Empty);
            SkinData pairSkin = SkinDataManager.Instance.GetData(pairId);
            if (pairSkin != null) {
                Skins.Add(pairSkin);
            }
        }
    }

    private void DeserializeWrestlerSorts(object[] sortArray)
    {
        WrestlerSorts.Clear();
        foreach (object item in sortArray)
        {
            WrestlerSorts.Add(new SortEntry(item as Dictionary<string, object>));
        }
    }

    /// <summary>
    /// Makes the local balance equal a server total by applying the difference as an add or a
    /// consume, so toasts and analytics see the change. A negative total is treated as 0.
    /// </summary>
    public void SetCurrencyToInventoryLocal(string currencyName, int amount, WPAnalyticsTransaction transaction)
    {
        if (amount < 0)
        {
            amount = 0;
        }

        ObscuredInt value;
        if (CurrencyInventory.TryGetValue(currencyName, out value))
        {
            // Example: holding 7 and told 10, diff is 3 and 3 are added; told 4, diff is -3 and 3
            // are consumed; told 7, nothing happens. A currency that is not held yet is added only
            // for a positive total, so a total of 0 creates no entry.
            int diff = amount - value;
            if (diff > 0)
            {
                AddCurrencyToInventoryLocal(currencyName, diff, transaction);
            }
            else if (diff < 0)
            {
                ConsumeCurrencyFromInventoryLocal(currencyName, -diff, transaction);
            }
        }
        else if (amount > 0)
        {
            AddCurrencyToInventoryLocal(currencyName, amount, transaction);
        }
    }

    /// <summary>
    /// Adds a positive amount to a balance and creates the entry if needed; a zero or negative
    /// delta returns with no effect.
    /// </summary>
    public void AddCurrencyToInventoryLocal(string currencyName, int delta, WPAnalyticsTransaction transaction)
    {
        if (delta <= 0)
        {
            return;
        }

        if (CurrencyInventory.ContainsKey(currencyName))
        {
            CurrencyInventory[currencyName] += delta;
        }
        else
        {
            CurrencyInventory.Add(currencyName, delta);
        }

        // Stack counts are refreshed before the toasts and analytics below run.
        UpdateInventoryRelatedStackCounts();

        var currencyData = CurrencyDataManager.Instance.GetData(currencyName);
        if (currencyData != null)
        {
            // Picks the receive toast by category. Bag, fight card, consumable, ability, gacha and
            // health pack tokens always toast. Character shards toast only when
            // CheckForJaegerActivatePromote returns false. Among normal currencies only SimTicket
            // and HardCurrency toast, the latter with the amount. Other categories show nothing.
            switch (currencyData.CurrencyCategory)
            {
                case CurrencyCategoryEnum.BagToken:
                case CurrencyCategoryEnum.FightCardToken:
                case CurrencyCategoryEnum.Consumable:
                case CurrencyCategoryEnum.AbilityToken:
                case CurrencyCategoryEnum.GachaToken:
                case CurrencyCategoryEnum.HealthPack:
                    {
                        ToastController.ShowItemReceived();
                        break;
                    }
                case CurrencyCategoryEnum.CharacterShard:
                    {
                        if (!Singleton<PlayerInfoScript>.Instance.SaveData.PlayerData.CheckForJaegerActivatePromote(currencyData))
                        {
                            ToastController.ShowItemReceived();
                        }
                        break;
                    }
                case CurrencyCategoryEnum.NormalCurrency:
                    {
                        if (currencyData.ID == "SimTicket")
                        {
                            ToastController.ShowItemReceived();
                        }
                        else if (currencyData.ID == "HardCurrency")
                        {
                            ToastController.ShowHCReceived(delta);
                        }
                        break;
                    }
            }

            // Shards and ability tokens mark the roster stack for a recount, because that stack
            // depends on promote and ability checks.
            switch (currencyData.CurrencyCategory)
            {
                case CurrencyCategoryEnum.CharacterShard:
                case CurrencyCategoryEnum.AbilityToken:
                    {
                        bHangerRefresh = true;
                        break;
                    }
            }
        }

        // Analytics receives the delta and the new balance, and the achievement tracker receives
        // only the delta. Both calls run even when the currency has no CurrencyData entry.
        WPAnalyticsManager.Instance.TrackCurrencyTransaction(currencyName, delta, CurrencyInventory[currencyName], transaction);
        GameAchievementDataDataManager.Instance.SetCurrencyAchievement(currencyName, delta);
    }

    /// <summary>
    /// Sums the balances of every held currency whose category is GachaToken; the table is copied
    /// with ToArray before the loop.
    /// </summary>
    public int GetGachaTokenCount()
    {
        int count = 0;

        var tokenItems = CurrencyInventory.ToArray();
        foreach (var token in tokenItems)
        {
            CurrencyData currencyData = CurrencyDataManager.Instance.GetData(token.Key);
            if (currencyData.CurrencyCategory == CurrencyCategoryEnum.GachaToken)
            {
                count += token.Value;
            }
        }

        return count;
    }

    /// <summary>
    /// Counts free pulls across the current gacha events instead of reading token balances; this is
    /// the value placed on the loot stack.
    /// </summary>
    public int GetActiveGachaTokenCount()
    {
        int count = 0;
        List<GachaEventStatus> l = GachaEventDataManager.Instance.GetCurrentEvents();

        foreach (GachaEventStatus geStat in l)
        {
            count += GachaEventDataManager.GetFreeLootCount(geStat);
        }

        return count;
    }

    /// <summary>
    /// Subtracts a positive amount and clamps the balance at 0. The balance changes only when
    /// CurrencyDataManager knows the currency and it is already held. Example: holding 5 and
    /// consuming 8 leaves 0, and analytics records -8 with a balance of 0.
    /// </summary>
    public void ConsumeCurrencyFromInventoryLocal(string currencyName, int delta, WPAnalyticsTransaction transaction)
    {
        if (delta <= 0)
        {
            return;
        }

        var currencyData = CurrencyDataManager.Instance.GetData(currencyName);
        if (currencyData != null)
        {
            if (CurrencyInventory.ContainsKey(currencyName))
            {
                CurrencyInventory[currencyName] -= delta;

                if (CurrencyInventory[currencyName] < 0)
                {
                    CurrencyInventory[currencyName] = 0;
                }
            }

            switch (currencyData.CurrencyCategory)
            {
                case CurrencyCategoryEnum.CharacterShard:
                case CurrencyCategoryEnum.AbilityToken:
                    {
                        bHangerRefresh = true;
                        break;
                    }
            }
        }

        UpdateInventoryRelatedStackCounts();

        WPAnalyticsManager.Instance.TrackCurrencyTransaction(currencyName, -delta, CurrencyInventory[currencyName], transaction);
    }

    /// <summary>
    /// Returns the balance for a name, or 0 when the table has no entry; the ObscuredInt is
    /// converted to int on return.
    /// </summary>
    public int GetCurrencyAmount(string currencyName)
    {
        ObscuredInt value;
        if (CurrencyInventory.TryGetValue(currencyName, out value))
        {
            return value;
        }

        return 0;
    }

    /// <summary>
    /// Values every XP-type currency the player holds by its configured XPValue. Example: 3 of a
    /// currency worth 50 and 2 of one worth 100 give 3*50 + 2*100 = 350.
    /// </summary>
    public int GetXPValueOfAllXPCurrencies()
    {
        int _xp_val = 0;

        List<JaegerXPCurrencyValues> _jaeger_xp_val_list = JaegerXPCurrencyValuesDataManager.Instance.GetDatabase();
        foreach (JaegerXPCurrencyValues _xp_val_currency in _jaeger_xp_val_list)
        {
            int _amount = Singleton<PlayerInfoScript>.Instance.SaveData.ResourcesData.GetCurrencyAmount(_xp_val_currency.CurrencyID);
            _xp_val += _amount * _xp_val_currency.XPValue;
        }

        return _xp_val;
    }

    /// <summary>
    /// Applies a server inventory update shaped as category -&gt; (item ID -&gt; value). Currency
    /// and Poster values are absolute totals that become local adds or removes, Skins grant the
    /// named skin, and None covers rank and faction XP. Any category not listed, including Unknown,
    /// is skipped.
    /// </summary>
    public void ProcessUpdateInventory(Dictionary<string, object> update, WPAnalyticsTransaction transaction)
    {
        // Reset here so that only changes in this batch decide the roster recount at the end.
        bHangerRefresh = false;
        var updateCount = update.Count;
        for (int i = 0; i < updateCount; i++)
        {
            // Entries are read by position with ElementAt, and the count is taken once, so the
            // update dictionary must not change during the loop.
            var updatePair = update.ElementAt(i);
            string k = updatePair.Key;
            var updateObject = (Dictionary<string, object>)updatePair.Value;

            var updateSubCount = updateObject.Keys.Count;
            for (int j = 0; j < updateSubCount; ++j)
            {
                var updateSubPair = updateObject.ElementAt(j);
                string l = updateSubPair.Key;

                int m = 0;
                int extraInfo = 0; // Required extra info; for XPs.
                // A value is either a bare number or a list whose first item is the amount and
                // whose second is extra info. Example: 500 gives m=500; [120, 3] gives m=120 and
                // extraInfo=3; an empty list leaves both at 0.
                var updateValue = updateSubPair.Value as List<object>;
                if (updateValue == null)
                {
                    m = Convert.ToInt32(updateSubPair.Value);
                }
                else if (updateValue.Count >= 1)
                {
                    m = Convert.ToInt32(updateValue[0]);

                    if (updateValue.Count >= 2)
                    {
                        extraInfo = Convert.ToInt32(updateValue[1]);
                    }
                }

                switch (k)
                {
                    case "Currency":
                        {
                            SetCurrencyToInventoryLocal(l, m, transaction);
                            break;
                        }
                    case "Poster":
                        {
                            SetPosterToInventory(l, m, transaction);
                            break;
                        }
                    // The amount is ignored here; the named skin is granted through AddSkinsLocal,
                    // which also saves.
                    case "Skins":
                        {
                            SkinData skinData = SkinDataManager.Instance.GetData(l);
                            List<SkinData> skinDataList = new List<SkinData>();
                            skinDataList.Add(skinData);
                            AddSkinsLocal(skinDataList, transaction);
                            break;
                        }
                    case "Unknown":
                        {
                            break;
                        }
                    case "None":
                        {
                            // IDs starting with TP_Color_ match this branch, which does nothing,
                            // so they never reach the XP checks below.
                            if (Regex.IsMatch(l, "^TP_Color_"))
                            {
                            }
                            else if (l == "RankXP")
                            {
                                // The current rank XP is copied to PreMatchRankXP before the new
                                // value is set, so the earlier value can still be read afterwards.
                                Singleton<PlayerInfoScript>.Instance.SaveData.PlayerData.PreMatchRankXP =
                                Singleton<PlayerInfoScript>.Instance.SaveData.PlayerData.RankXP;
                                Singleton<PlayerInfoScript>.Instance.SaveData.PlayerData.SetPlayerRankXP(m, transaction);
                            }
                            else if (l == "FactionXP")
                            {
                                // Faction XP only goes to analytics, with m as the amount and
                                // extraInfo passed along; no local value changes.
                                WPAnalyticsManager.Instance.TrackGameTransaction(l, l, extraInfo, m, null, transaction);
                            }
                            break;
                        }
                }
            }
        }

        // A single recount covers every shard or ability token change in the batch.
        if (bHangerRefresh)
        {
            UpdateHangerStackCount();
            bHangerRefresh = false;
        }
    }

    /// <summary>
    /// Takes an analytics snapshot of the wrestler if it is owned, records the cost, then sends the
    /// unlock request. BlockTillMessage is registered before Execute so the wait for
    /// UNLOCK_WRESTLER is in place before the request goes out.
    /// </summary>
    public void UnlockWrestler(string wrestlerID, int cost, MessageCallback callback = null)
    {
        WrestlerItem wrestler = Singleton<PlayerInfoScript>.Instance.SaveData.ResourcesData.GetWrestler(wrestlerID);
        if (wrestler != null) {
            WPAnalyticsManager.Instance.TakeCharacterStatsSnapshot(wrestler);
            WPAnalyticsManager.Instance.SetCharacterUpgradeCost(cost);
        }
        var op = Multiplayer.Multiplayer.UnlockWrestler(Singleton<SessionManager>.Instance.theSession, wrestlerID, callback);
        Singleton<ICMultiplayer>.Instance.BlockTillMessage(ICMPMessageType.UNLOCK_WRESTLER, null, op);
        op.Execute();
    }

    /// <summary>
    /// Adds a wrestler built from server data, passes the new roster size to the milestone check,
    /// and records a move-badge stack when the wrestler has moves to upgrade.
    /// </summary>
    public WrestlerItem ProcessUnlockWrestler(Dictionary<string, object> data, WPAnalyticsTransaction transaction)
    {
        var wrestler = new WrestlerItem(data, true);
        Wrestlers.Add(wrestler);

        GameAchievementDataDataManager.Instance.CheckRosterSize_FactionMS(Wrestlers.Count);

        int availableMoves = wrestler.GetAvailableMoveUpgrades();
        if (availableMoves > 0)
        {
            Singleton<PlayerInfoScript>.Instance.SaveData.PlayerData.SetSSBadgeStackInfo(
                "SSBadge_Move", wrestler.Form.SSGroup.ID, availableMoves);
        }

        return wrestler;
    }

    /// <summary>
    /// Records the upgrade cost for analytics and sends the recruit request for a poster ID, with
    /// the same block-then-execute order as UnlockWrestler, waiting on RECRUIT_WRESTLER.
    /// </summary>
    public void RecruitWrestler(string poster_id, int cost, MessageCallback callback = null)
    {
        WPAnalyticsManager.Instance.SetCharacterUpgradeCost(cost);
        var op = Multiplayer.Multiplayer.RecruitWrestler(Singleton<SessionManager>.Instance.theSession, poster_id, callback);
        Singleton<ICMultiplayer>.Instance.BlockTillMessage(ICMPMessageType.RECRUIT_WRESTLER, null, op);
        op.Execute();
    }

    /// <summary>
    /// Works like ProcessUnlockWrestler, but first reports the recruit, the main gem type and
    /// rarity, and the new owned count to analytics.
    /// </summary>
    public WrestlerItem ProcessRecruitWrestler(Dictionary<string, object> data, WPAnalyticsTransaction transaction)
    {
        var wrestler = new WrestlerItem(data, true);
        Wrestlers.Add(wrestler);
        WPAnalyticsManager.Instance.TrackWrestlerRecruitGameTransaction(wrestler.Form.ID, wrestler.Form.Name, 1, transaction);
        WPAnalyticsManager.Instance.TrackLeanPlumLastRecruite(wrestler.GetMainGemType().ToString(), wrestler.Form.Rarity);
        WPAnalyticsManager.Instance.SetProperty("characters_owned", Wrestlers.Count);
        WPAnalyticsManager.Instance.SetUserAttributeForLeanplumSS();
        GameAchievementDataDataManager.Instance.CheckRosterSize_FactionMS(Wrestlers.Count);
        int availableMoves = wrestler.GetAvailableMoveUpgrades();
        if (availableMoves > 0)
        {
            Singleton<PlayerInfoScript>.Instance.SaveData.PlayerData.SetSSBadgeStackInfo(
                "SSBadge_Move", wrestler.Form.SSGroup.ID, availableMoves);
        }

        return wrestler;
    }

    /// <summary>
    /// Finds the first wrestler whose form ID equals the payload's ID and delegates; a missing ID
    /// or no match gives false.
    /// </summary>
    public bool ProcessUpdateWrestler(Dictionary<string, object> data)
    {
        string wrestlerID = TFUtils.LoadString(data, "ID", string.Empty);
        WrestlerItem wrestler = Wrestlers.Find(w => w.Form.ID == wrestlerID);
        return ProcessUpdateWrestler(data, wrestler);
    }

    /// <summary>
    /// Returns true only when the wrestler was found, UpdateWrestler reported a change, and the
    /// wrestler is in the defensive list, so the result marks a changed defensive member.
    /// </summary>
    public bool ProcessUpdateWrestler(Dictionary<string, object> data, WrestlerItem wrestler)
    {
        bool updatedBadgeSet = false;
        if (wrestler != null)
        {
            bool didUpdate = wrestler.UpdateWrestler(data);
            if (onWrestlerUpdated != null) {
                onWrestlerUpdated(wrestler);
            }
            if (didUpdate && Singleton<PlayerInfoScript>.Instance.SaveData.MultiplayerData.DefensiveSS.Contains(wrestler))
            {
                updatedBadgeSet = true;
            }

            // Persistent buffs are rebuilt after every update, whether or not anything changed.
            wrestler.PopulatePersistentBuffs();
        }
        return updatedBadgeSet;
    }

    /// <summary>
    /// Assigns a unique ID when the wrestler has none, then appends it and reports the new owned
    /// count to analytics.
    /// </summary>
    public void AddWrestlerLocal(WrestlerItem wrestler, WPAnalyticsTransaction transaction)
    {
        if (string.IsNullOrEmpty(wrestler.UniqueId))
        {
            wrestler.AssignUniqueId();
        }

        Wrestlers.Add(wrestler);
        WPAnalyticsManager.Instance.TrackWrestlerRecruitGameTransaction(wrestler.Form.ID, wrestler.Form.Name, 1, transaction);
        WPAnalyticsManager.Instance.SetProperty("characters_owned", Wrestlers.Count);
        WPAnalyticsManager.Instance.SetUserAttributeForLeanplumSS();
    }

    /// <summary>
    /// Removes the first wrestler whose form ID matches; a payload with no ID or an unknown one
    /// changes nothing.
    /// </summary>
    public void ProcessRemoveWrestler(Dictionary<string, object> data, WPAnalyticsTransaction transaction)
    {
        if (data.ContainsKey("ID"))
        {
            string id = TFUtils.LoadString(data, "ID", string.Empty);
            var wrestler = Wrestlers.Find(w => w.Form.ID == id);
            if (wrestler != null)
            {
                Wrestlers.Remove(wrestler);
                WPAnalyticsManager.Instance.TrackGameTransaction(wrestler.Form.ID, wrestler.Form.Name, -1, 0, null, transaction);
                WPAnalyticsManager.Instance.SetProperty("characters_owned", Wrestlers.Count);
                WPAnalyticsManager.Instance.SetUserAttributeForLeanplumSS();
            }
        }
    }

    /// <summary>
    /// Returns the wrestler with the highest Talent, using a strict comparison. On a tie the
    /// earlier wrestler is kept, and if no wrestler has Talent above 0 the result is null.
    /// </summary>
    public WrestlerItem GetHighestTalentSS()
    {
        int maxTalent = 0;
        WrestlerItem maxSS = null;
        foreach (WrestlerItem SS in Wrestlers)
        {
            if (SS != null)
            {
                if (SS.Talent > maxTalent)
                {
                    maxTalent = SS.Talent;
                    maxSS = SS;
                }
            }
        }
        return maxSS;
    }

    public BadgeItem GetBadge(int uniqueId)
    {
        return Badges.Find((m) => m.UniqueId == uniqueId);
    }

    /// <summary>
    /// Routes a reward by its first non-null item kind, in the order badge, poster, currency, skin;
    /// for example, an entry with both a badge and a poster adds only the badge. HealthPack and
    /// WrestlerInventorySlot go through helpers that still end in AddCurrencyToInventoryLocal,
    /// while PlayerRankXP goes to player data instead of the currency table.
    /// </summary>
    public void AddRewardInventoryItemLocal(RewardEntry entry, WPAnalyticsTransaction transaction,
        bool addToCollectedList = true)
    {
        if (entry.ItemRewarded.Badge != null)
        {
            AddBadge(entry.ItemRewarded.Badge, transaction);
        }
        else if (entry.ItemRewarded.Poster != null)
        {
            AddPosterLocal(entry.ItemRewarded.Poster, entry.Amount, transaction);
        }
        else if (entry.ItemRewarded.Currency != null)
        {
            if (entry.ItemRewarded.Currency.ID == "HealthPack")
            {
                AddHealthPackLocal(entry.Amount, transaction);
            }
            else if (entry.ItemRewarded.Currency.ID == "WrestlerInventorySlot")
            {
                AddWrestlerInventorySlotsLocal(entry.Amount, transaction);
            }
            else if (entry.ItemRewarded.Currency.ID == "PlayerRankXP")
            {
                Singleton<PlayerInfoScript>.Instance.SaveData.PlayerData.AddPlayerRankXP(entry.Amount, transaction);
            }
            else
            {
                AddCurrencyToInventoryLocal(entry.ItemRewarded.Currency.ID, entry.Amount, transaction);
            }
        }
        else if (entry.ItemRewarded.Skin != null) {
            List<SkinData> skins = new List<SkinData>();
            skins.Add(entry.ItemRewarded.Skin);
            AddSkinsLocal(skins, transaction);
        }

        // The entry is recorded even when no branch above matched, but
        // AddInventoryItemToCollectedList stores only poster and badge IDs.
        if (addToCollectedList)
        {
            AddInventoryItemToCollectedList(entry);
        }
    }

    /// <summary>
    /// A UniqueId of 0 marks an unassigned badge, which gets an ID before it is added.
    /// </summary>
    public void AddBadge(BadgeItem badge, WPAnalyticsTransaction transaction)
    {
        if (badge.UniqueId == 0)
        {
            badge.AssignUniqueId();
        }

        Badges.Add(badge);
        // The count sent to analytics is how many held badges share this UniqueId.
        WPAnalyticsManager.Instance.TrackGameTransaction(badge.Form.ID, badge.Form.Name, 1, Badges.Count((m) => m.UniqueId == badge.UniqueId), null, transaction);
    }

    /// <summary>
    /// Removes the first badge with the same UniqueId, so a different object carrying that ID also
    /// matches.
    /// </summary>
    public void RemoveBadge(BadgeItem badge, WPAnalyticsTransaction transaction)
    {
        var removeBadge = Badges.Find((m) => m.UniqueId == badge.UniqueId);
        if (removeBadge != null)
        {
            Badges.Remove(removeBadge);
            WPAnalyticsManager.Instance.TrackGameTransaction(badge.Form.ID, badge.Form.Name, -1, Badges.Count((m) => m.UniqueId == badge.UniqueId), null, transaction);
        }
    }

    /// <summary>
    /// Adds to a poster's count. For posters tied to a recruit target, it also checks whether that
    /// wrestler can now be activated.
    /// </summary>
    public void AddPosterLocal(PosterData poster, int amount, WPAnalyticsTransaction transaction)
    {
        bool containsPoster = Posters.ContainsKey(poster);
        if (containsPoster)
        {
            int currentValue = Posters[poster];
            // Adds to any existing count, so a negative amount lowers the count with no floor.
            Posters[poster] = currentValue + amount;
        }
        else
        {
            Posters.Add(poster, amount);
        }
        // Only posters with a recruit target can trigger an activation check.
        if (poster.WrestlerToRecruit != null)
        {
            Singleton<PlayerInfoScript>.Instance.SaveData.PlayerData.CheckForJaegerActivateFromPoster(poster.WrestlerToRecruit.ID);
        }

        // A zero amount shows no toast and sends no analytics.
        if (amount != 0)
        {
            ToastController.ShowItemReceived();
            WPAnalyticsManager.Instance.TrackGameTransaction(poster.ID, poster.Name, amount, Posters[poster], null, transaction);
            WPAnalyticsManager.Instance.SetProperty("posters_balance", GetTotalPosterCount());
        }

        // Only a newly added poster changes the roster count, because that count uses poster
        // entries and not amounts.
        if (!containsPoster)
        {
            Singleton<PlayerInfoScript>.Instance.SaveData.ResourcesData.UpdateHangerStackCount();
        }
    }

    /// <summary>
    /// Example: holding 2 and told 5 adds 3; told 0 removes 2, which RemovePosterLocal allows
    /// because 2 does not exceed the 2 held.
    /// </summary>
    public void SetPosterToInventory(string poster_id, int amount, WPAnalyticsTransaction transaction)
    {
        PosterData pd = PosterDataManager.Instance.GetData(poster_id);
        if (pd == null)
        {
            return;
        }

        int heldAmount;
        // Like currency, the server total is turned into an add or a remove. Unknown IDs are
        // skipped.
        if (Posters.TryGetValue(pd, out heldAmount))
        {
            int diff = amount - heldAmount;

            if (diff > 0)
            {
                AddPosterLocal(pd, diff, transaction);
            }
            else if (diff < 0)
            {
                RemovePosterLocal(pd, -diff, transaction);
            }
        }
        else if (amount > 0)
        {
            AddPosterLocal(pd, amount, transaction);
        }
    }

    /// <summary>
    /// Computes the roster badge. It counts one for each held poster whose recruit target's SSGroup
    /// has no owned wrestler. It also counts one for each Jaeger group that has an owned wrestler
    /// with a pending promote, gear or ability action, or that has no owned wrestler but can be
    /// activated now. Example: two posters for unowned groups and one Jaeger ready to promote give
    /// 3.
    /// </summary>
    public void UpdateHangerStackCount()
    {
        int hangerCount = 0;
        //Adding Wrestler Posters to count
        foreach (var posterPair in Posters)
        {
            // Posters without a recruit target never count, and a poster counts even when its
            // amount is 0, because only the key is checked.
            if (posterPair.Key.WrestlerToRecruit == null)
            {
                continue;
            }

            var wrest = posterPair.Key.WrestlerToRecruit;
            var wResult = Wrestlers.Find(m => m.Form.SSGroup.ID == wrest.SSGroup.ID);
            if (wResult == null)
            {
                hangerCount++;
            }
        }

        //Adding Jaeger stack count
        foreach (SSGroupData ss in SSGroupDataManager.Instance.GetDatabase())
        {
            if(ss.CharacterType != CharacterType.Jaeger)
            {
                continue;
            }
            WrestlerItem wSS = Wrestlers.Find(m => m.Form.SSGroup.ID == ss.ID);
            if (wSS != null)
            {
                // CanUpgradeAbilityNow returns -1 when nothing is available, so any other value
                // counts as a pending action.
                if (wSS.CanPromoteNow() || wSS.CanUpgradeGear() || wSS.GetEquippableGearCount() > 0 || wSS.CanUpgradeAbilityNow() != -1)
                {
                    hangerCount++;
                }
            }
            else if (WrestlerItem.CanActivateNow(ss.ID))
            {
                hangerCount++;
            }
        }

        Singleton<StackCountManager>.Instance.Set(StackCountType.Stack_Roster, hangerCount);
    }

    /// <summary>
    /// Sets the inventory counter from bag tokens that have grab bag data, and the loot counter
    /// from free gacha pulls.
    /// </summary>
    private void UpdateInventoryRelatedStackCounts()
    {
        Singleton<StackCountManager>.Instance.Set(StackCountType.Stack_Inventory, GetTotalInventoryStackCount_r12());
        Singleton<StackCountManager>.Instance.Set(StackCountType.Stack_Loot, Singleton<PlayerInfoScript>.Instance.SaveData.ResourcesData.GetActiveGachaTokenCount());

    }

    /// <summary>
    /// Removes only when the amount does not exceed the held count; a larger request changes
    /// nothing. A poster brought to 0 stays in the dictionary as a key that UpdateHangerStackCount
    /// can still count.
    /// </summary>
    public void RemovePosterLocal(PosterData poster, int amount, WPAnalyticsTransaction transaction)
    {
        if (Posters.ContainsKey(poster))
        {
            if (amount <= Posters[poster])
            {
                Posters[poster] -= amount;
                WPAnalyticsManager.Instance.TrackGameTransaction(poster.ID, poster.Name, -amount, Posters[poster], null, transaction);
                WPAnalyticsManager.Instance.SetProperty("posters_balance", GetTotalPosterCount());

                Singleton<PlayerInfoScript>.Instance.SaveData.ResourcesData.UpdateHangerStackCount();
            }
        }
    }

    /// <summary>
    /// Returns 0 for a null poster or for one never held, because TryGetValue leaves output at 0 on
    /// a miss.
    /// </summary>
    public int GetPosterCount(PosterData poster)
    {
        int output = 0;
        if (poster != null)
        {
            Posters.TryGetValue(poster, out output);
        }
        return output;
    }

    /// <summary>
    /// Sums counts only for posters with a recruit target; this total is what analytics receives as
    /// posters_balance.
    /// </summary>
    public int GetTotalPosterCount()
    {
        int count = 0;
        foreach (var pair in Posters)
        {
            if (pair.Key.WrestlerToRecruit != null)
	        {
	           count += pair.Value;
	        }
        }
        return count;
    }

    /// <summary>
    /// Returns the first held poster whose recruit target has this ID, in dictionary enumeration
    /// order, or null. GetPosterDataByGroupId does the same by GroupID.
    /// </summary>
    public PosterData GetPosterDataByWresterId(string wrestlerId) {
        foreach (var posterPair in Posters)
        {
            if (posterPair.Key.WrestlerToRecruit != null && posterPair.Key.WrestlerToRecruit.ID == wrestlerId) {
                return posterPair.Key;
            }
        }

        return null;
    }

    public PosterData GetPosterDataByGroupId(string groupId) {
        foreach (var posterPair in Posters)
        {
            if (posterPair.Key.WrestlerToRecruit != null && posterPair.Key.WrestlerToRecruit.GroupID == groupId) {
                return posterPair.Key;
            }
        }

        return null;
    }
        

    /// <summary>
    /// Sums bag-token balances for each distinct currency used by the current grab bags;
    /// currenciesToCheck ensures a currency shared by several bags is counted once.
    /// </summary>
    public int GetTotalInventoryStackCount()
    {
        int count = 0;

        var grabBags = Singleton<GrabBagManager>.Instance.GetCurrentGrabBagsLocal();
        List<string> currenciesToCheck = new List<string>();
        foreach(var grabBag in grabBags)
        {
            if (!currenciesToCheck.Contains(grabBag.Curency.ID))
            {
                currenciesToCheck.Add(grabBag.Curency.ID);
            }
        }

        foreach (string currencyId in currenciesToCheck)
        {
            var currencyData = CurrencyDataManager.Instance.GetData(currencyId);
            if (currencyData != null && currencyData.CurrencyCategory == CurrencyCategoryEnum.BagToken)
            {
                count += Singleton<PlayerInfoScript>.Instance.SaveData.ResourcesData.GetCurrencyAmount(currencyId);
            }
        }

        return count;
    }

    /// <summary>
    /// Sums the balances of held BagToken currencies that map to grab bag data; this is the variant
    /// used for the inventory stack counter.
    /// </summary>
    public int GetTotalInventoryStackCount_r12()
    {
        int count = 0;

        var tokenItems = Singleton<PlayerInfoScript>.Instance.SaveData.ResourcesData.CurrencyInventory.ToArray();
        foreach (var token in tokenItems)
        {
            var currencyData = CurrencyDataManager.Instance.GetData(token.Key);
            if (currencyData != null && currencyData.CurrencyCategory == CurrencyCategoryEnum.BagToken)        
            {
                GrabBagData gbd = GrabBagDataManager.Instance.GetGrabBagDataByCurrency(currencyData.ID);
                if ( gbd != null)
                {
                    count += token.Value; 
                }                
            }
        }

        return count;
    }

    /// <summary>
    /// Full when the roster size reaches the slot balance. With no slot currency held, capacity
    /// reads 0, so even an empty roster counts as full.
    /// </summary>
    public bool IsWrestlerInventorySpaceFull()
    {
        return Wrestlers.Count >= WrestlerInventorySpace;
    }

    /// <summary>
    /// Slots are stored as the WrestlerInventorySlot currency; counts of zero or less are ignored.
    /// </summary>
    public void AddWrestlerInventorySlotsLocal(int count, WPAnalyticsTransaction transaction)
    {
        if (count <= 0)
        { return; }

        AddCurrencyToInventoryLocal("WrestlerInventorySlot", count, transaction);
    }

    /// <summary>
    /// Totals Talent over the player's team slots or the opponent's, skipping empty slots.
    /// </summary>
    public int GetTotalTalentOfWrestlersOnTeam(bool isPlayer)
    {
        int totalTalnetOfTeam = 0;
        if (isPlayer)
        {
            foreach (WrestlerItem SS in Singleton<PlayerInfoScript>.Instance.StateData.PlayerWrestlers)
            {
                if (SS != null)
                {
                    totalTalnetOfTeam += SS.Talent;
                }
            }
        }
        else
        {
            foreach (WrestlerItem SS in Singleton<PlayerInfoScript>.Instance.StateData.OpponentWrestlers)
            {
                if (SS != null)
                {
                    totalTalnetOfTeam += SS.Talent;
                }
            }
        }

        return totalTalnetOfTeam;
    }

    public int GetTotalTalentOfAllWrestlers()
    {
        int totalTalnetAcrossAllWrestlers = 0;
        foreach (WrestlerItem SS in Singleton<PlayerInfoScript>.Instance.SaveData.ResourcesData.Wrestlers)
        {
            if (SS != null)
            {
                totalTalnetAcrossAllWrestlers += SS.Talent;
            }
        }
        return totalTalnetAcrossAllWrestlers;
    }

    /// <summary>
    /// Sorts Wrestlers in place with a comparer built from the saved sort entries. This also
    /// changes the order that GetPrevWrestler and GetNextWrestler step through.
    /// </summary>
    public void SortWrestlerInventory()
    {
        var comparer = new WrestlerComparer(WrestlerSorts);
        Wrestlers.Sort(comparer);
    }

    public void SortBadgeInventory()
    {

    }

	public void AddHealthPackLocal(int _count, WPAnalyticsTransaction transaction)
	{
	    AddCurrencyToInventoryLocal("HealthPack", _count, transaction);
	}

    /// <summary>
    /// Stores the new timestamp, saves at once, then reports the current health pack count as a
    /// user attribute.
    /// </summary>
    public void UpdateHealthPackUpdatedTime(uint timestamp)
    {
        HealthPackLastUpdated = timestamp;
        Singleton<PlayerInfoScript>.Instance.SaveWP();

        WPAnalyticsManager.Instance.SetUserAttributeForLeanplum("lp.inventory.health_packs", HealthPack);
    }

    // returns whether this reward is a type of item that can only be collected once (and has been already)
    public bool IsInventoryItemAlreadyCollected(RewardEntry entry)
    {
        string itemID = string.Empty;
        // Poster and badge rewards are looked up by item ID; other non-currency types keep an
        // empty ID and are checked against the empty string.
        if (entry.ItemRewarded != null && entry.ItemRewarded.ItemType != InventoryItemType.Currency)
        {
            switch (entry.ItemRewarded.ItemType)
            {
                case InventoryItemType.Poster:
                    {
                        itemID = entry.ItemRewarded.GetItemID();
                        break;
                    }
                case InventoryItemType.Badge:
                    {
                        itemID = entry.ItemRewarded.GetItemID();
                        break;
                    }
            }

            return IsInventoryItemAlreadyCollected(itemID);
        }
        else if (entry.ItemRewarded.ItemType == InventoryItemType.Currency)
        {
            // Currency rewards always report true here.
            return true;
        }

        return false;
    }
    public bool IsInventoryItemAlreadyCollected(string id)
    {
        return Singleton<PlayerInfoScript>.Instance.SaveData.PVEProgressionData.AlreadyCollectedItems.Contains(id);
    }
    /// <summary>
    /// Records poster and badge rewards by their IDs; currencies and other types leave itemID empty
    /// and are not recorded.
    /// </summary>
    public void AddInventoryItemToCollectedList(RewardEntry entry)
    {
        string itemID = string.Empty;
        if (entry.ItemRewarded != null && entry.ItemRewarded.ItemType != InventoryItemType.Currency)
        {
            switch (entry.ItemRewarded.ItemType)
            {
                case InventoryItemType.Poster:
                    {
                        itemID = entry.ItemRewarded.Poster.ID;
                        break;
                    }
                case InventoryItemType.Badge:
                    {
                        itemID = entry.ItemRewarded.Badge.Form.ID;
                        break;
                    }
            }
        }

        if (itemID != string.Empty)
        {
            AddInventoryItemToCollectedList(itemID);
        }
    }
    public void AddInventoryItemToCollectedList(string id)
    {
        Singleton<PlayerInfoScript>.Instance.SaveData.PVEProgressionData.AlreadyCollectedItems.Add(id);
    }

    /// <summary>
    /// Seconds until the next health pack regenerates, or 0 when no timestamp is stored or the
    /// period has passed. Example: a 30-minute regen is 1800 seconds, so 600 seconds elapsed
    /// returns 1200.
    /// </summary>
    public int GetTimeToRefillHealthPack() {
        if (HealthPackLastUpdated == 0)
        {
            return 0;
        }

        int elapsedTime = (int)(TFUtils.ServerTimeUtc.UnixTimestamp() - HealthPackLastUpdated);
        CurrencyData cd = CurrencyDataManager.Instance.GetData("HealthPack");
        int regenTime = cd.RegenerationTimeInMin * 60;
        if (elapsedTime >= regenTime) {
            return 0;
        }

        return regenTime - elapsedTime;
    }

    /// <summary>
    /// Seconds until the configured fight ticket restore date, or 0 once it is reached; the
    /// comparison is made on the unsigned timestamps before subtracting.
    /// </summary>
    public int GetTimeToRefillFightTickets() {
        DateTime restoreDate = MiscParams.FightCardTicketRestoreDate;
        uint restoreTime = restoreDate.UnixTimestamp();
        uint curTime = TFUtils.ServerTimeUtc.UnixTimestamp();

        if (restoreTime <= curTime){
            return 0;
        }

        return (int)(restoreTime - curTime);
    }

    /// <summary>
    /// Seconds left until a regenerating currency refills. Returns 0 when no timer is stored and -1
    /// once the full period has elapsed, so callers can tell no timer from a finished one. Example:
    /// a 10-minute period with 200 seconds elapsed returns 400.
    /// </summary>
    public int GetTimeToRefillRegenerationCurrency(string _key, int _regen_time_in_min)
    {
        uint regen_last_time = Singleton<PlayerInfoScript>.Instance.SaveData.ResourcesData.GetRegenerationCurrencyLastUpdatedTime(_key);
        if (regen_last_time == 0)
        {
            return 0;
        }

        uint currTime = TFUtils.ServerTimeUtc.UnixTimestamp();
        int elapsedTime = (int)(currTime - regen_last_time);
        int regenTime = _regen_time_in_min * 60;
        if (elapsedTime >= regenTime)
        {
            return -1;
        }

        return regenTime - elapsedTime;
    }

    /// <summary>
    /// True once the held health packs reach the roster-based capacity from GetHealthPackCapacity.
    /// </summary>
    public bool IsHealthPackBankMax()
    {
        if (HealthPack >= GetHealthPackCapacity())
        { return true; }

        return false;
    }

    /// <summary>
    /// True once generic fight tickets reach the configured maximum.
    /// </summary>
    public bool IsFightTicketBankMax()
    {
        if (FightCardGenericCurrency >= MiscParams.FightCardTicketMax)
        { return true; }

        return false;
    }

    public WrestlerItem GetWrestlerBySSGroupID(string _ss_group_id)
    {
        WrestlerItem wrestler = Wrestlers.Find(m => m.Form.SSGroup.ID == _ss_group_id);
        return wrestler;
    }

    /// <summary>
    /// Returns the selected wrestler. If the selected ID matches none, the first wrestler is chosen
    /// and its ID saved as the selection. An empty list returns null and leaves the selection
    /// unchanged.
    /// </summary>
    public WrestlerItem GetCurrentWrestler()
    {
        WrestlerItem wrestler = Wrestlers.Find(m => string.Equals(m.Form.ID, Singleton<PlayerInfoScript>.Instance.SaveData.PlayerData.SelectedWrestlerID));
        if (wrestler == null && Wrestlers.Count > 0)
        {
            wrestler = Wrestlers[0];
            Singleton<PlayerInfoScript>.Instance.SaveData.PlayerData.SelectedWrestlerID =
                wrestler.Form.ID;
        }
        return wrestler;
    }

    public WrestlerItem GetNthWrestler(List<string> usedWrestlerIds)
    {
	    // for now, just return the first unused
        WrestlerItem wrestler = Wrestlers.Find(w => !usedWrestlerIds.Contains(w.Form.ID));

		return wrestler;
    }

    /// <summary>
    /// Puts a wrestler in a team slot and clears any other slot holding the same object, so it
    /// appears only once. Slot 0 also updates the saved selection. Example: slots [A, B, null] with
    /// A set to slot 1 become [null, A, null].
    /// </summary>
    public void SetCurrentWrestler(WrestlerItem wrestler, int slot = 0)
    {
		if (slot == 0)
		{
		    Singleton<PlayerInfoScript>.Instance.SaveData.PlayerData.SelectedWrestlerID = wrestler.Form.ID;
		}
	    Singleton<PlayerInfoScript>.Instance.StateData.PlayerWrestlers[slot] = wrestler;
	    for (int i = 0; i < Singleton<PlayerInfoScript>.Instance.StateData.PlayerWrestlers.Length; i++)
	    {
	        if (i == slot) continue;
	        if (Singleton<PlayerInfoScript>.Instance.StateData.PlayerWrestlers[i] == null) continue;
	        if (Singleton<PlayerInfoScript>.Instance.StateData.PlayerWrestlers[i] == wrestler)
	        {
	            Singleton<PlayerInfoScript>.Instance.StateData.PlayerWrestlers[i] = null;
	        }
	    }
    }

    /// <summary>
    /// Swaps in a new form of a wrestler. Every team slot holding the same SSGroup is replaced. The
    /// saved selection follows when it was empty, unknown to WrestlerDataManager, or in the same
    /// SSGroup.
    /// </summary>
    public void OverwritePlayerWrestlers(WrestlerItem wrestler)
    {
        if (wrestler == null) return;

        WrestlerData previousSelectedWrestlerData = null;
        if (!string.IsNullOrEmpty(Singleton<PlayerInfoScript>.Instance.SaveData.PlayerData.SelectedWrestlerID))
        {
            previousSelectedWrestlerData = WrestlerDataManager.Instance.GetData(Singleton<PlayerInfoScript>.Instance.SaveData.PlayerData.SelectedWrestlerID);
        }
        
        bool shouldSetSelectedWrestler = false;
        if (previousSelectedWrestlerData == null)
        {
            shouldSetSelectedWrestler = true;
        }
        else if (previousSelectedWrestlerData.SSGroup.ID == wrestler.Form.SSGroup.ID)
        {
            shouldSetSelectedWrestler = true;
        }

        if (shouldSetSelectedWrestler)
        {
            // Set currently selected form
            Singleton<PlayerInfoScript>.Instance.SaveData.PlayerData.SelectedWrestlerID = wrestler.Form.ID;
        }

        // When the state data has no slot array, team slots are skipped, but the selection above
        // has already been updated.
        if (Singleton<PlayerInfoScript>.Instance.StateData.PlayerWrestlers == null) return;

        for (int i = 0; i < Singleton<PlayerInfoScript>.Instance.StateData.PlayerWrestlers.Length; i++)
        {
            if (Singleton<PlayerInfoScript>.Instance.StateData.PlayerWrestlers[i] == null) continue;
            if (Singleton<PlayerInfoScript>.Instance.StateData.PlayerWrestlers[i].Form.SSGroup.ID == wrestler.Form.SSGroup.ID)
            {
                Singleton<PlayerInfoScript>.Instance.StateData.PlayerWrestlers[i] = wrestler;
            }
        }
    }

	public WrestlerItem GetWrestler(string wrestlerID)
	{
		return Wrestlers.Find(m => string.Equals(m.Form.ID, wrestlerID));
	}

	public WrestlerItem GetWrestlerFromFormId(string id)
	{
		return Wrestlers.Find(m => m.Form.ID == id);
	}

    /// <summary>
    /// Steps backward through Wrestlers, wrapping from the first to the last. If the current
    /// wrestler is not found, the index stays 0 and the last wrestler is returned.
    /// </summary>
    public WrestlerItem GetPrevWrestler()
    {
        WrestlerItem current = GetCurrentWrestler();
        int currentIndex = 0;
        for (int i = 0; i < Wrestlers.Count; i++)
        {
            if (Wrestlers[i] == current)
            {
                currentIndex = i;
                break;
            }
        }

        if (currentIndex == 0)
        {
            // Last index if we were at first
            return Wrestlers[Wrestlers.Count - 1];
        }

        return Wrestlers[currentIndex - 1];
    }

    /// <summary>
    /// Steps forward, wrapping from the last to the first. An unfound current wrestler is treated
    /// as index 0, so the second wrestler is returned, or the only one when the list holds one.
    /// </summary>
    public WrestlerItem GetNextWrestler()
    {
        WrestlerItem current = GetCurrentWrestler();
        int currentIndex = 0;
        for (int i = 0; i < Wrestlers.Count; i++)
        {
            if (Wrestlers[i] == current)
            {
                currentIndex = i;
                break;
            }
        }

        if (currentIndex == Wrestlers.Count - 1)
        {
            // First index if we were at last.
            return Wrestlers[0];
        }

        return Wrestlers[currentIndex + 1];
    }

    public bool IsWrestlerSelected(WrestlerItem wrestler)
    {
        return (string.Equals(wrestler.Form.ID, Singleton<PlayerInfoScript>.Instance.SaveData.PlayerData.SelectedWrestlerID));
    }

    /// <summary>
    /// Checks only the slots in play: 2 in PVP, otherwise the active quest's PlayerTeamSize, and 1
    /// when neither applies. Matching is by form ID, so a different item with the same form also
    /// counts.
    /// </summary>
    public bool IsWrestlerSetInStateData(WrestlerItem wrestler)
    {
        int teamsize = 1;
        if (Singleton<PlayerInfoScript>.Instance.StateData.IsPVP)
        {
            teamsize = 2;
        }
        else if (Singleton<PlayerInfoScript>.Instance.StateData.CurrentActiveQuest != null)
        {
            teamsize = Singleton<PlayerInfoScript>.Instance.StateData.CurrentActiveQuest.PlayerTeamSize;
        }
        for (int i = 0; i < teamsize; i++)
        {
            WrestlerItem w = Singleton<PlayerInfoScript>.Instance.StateData.PlayerWrestlers[i];
            if (w != null)
            {
                if (wrestler.Form.ID == w.Form.ID)
                {
                    return true;
                }
            }
        }
        return false;
    }

    public bool HasWrestlersCanFightTheQuest(QuestData quest)
    {
        return quest.CanFightThisMatch(Wrestlers.ToArray());
    }

    public WrestlerItem GetPrototype1Player()
    {
        WrestlerItem firstArchetype = Wrestlers.Find(m => m.Form.ID == "PrototypeHero");
        return firstArchetype;
    }

    public WrestlerItem GetPrototype2Player()
    {
        WrestlerItem secondArchetype = Wrestlers.Find(m => m.Form.ID == "PrototypeHero2");
        return secondArchetype;
    }

    /// <summary>
    /// Checks by reference whether this exact ability object is in the set of the given wrestler,
    /// or of the current wrestler when none is given.
    /// </summary>
    public bool IsCardEquiped(AbilityItem item, WrestlerItem wrestler = null)
    {
        WrestlerItem curWrestler = wrestler != null ? wrestler : GetCurrentWrestler();
        AbilityItem abItem = curWrestler.AbilitySet.Find(m => m == item);
        return (abItem != null);
    }

    /// <summary>
    /// Puts the ability in the slot, replacing whatever is there, unless it is already somewhere in
    /// the set.
    /// </summary>
    public void EquipCard(AbilityItem ability, int slot, WrestlerItem wrestler = null)
    {
        if (IsCardEquiped(ability, wrestler))
        {
            return;
        }
        var curWrestler = wrestler != null ? wrestler : GetCurrentWrestler();
        curWrestler.AbilitySet[slot] = ability;
    }

    /// <summary>
    /// Does nothing unless the ability is in the set; otherwise the slot given by the caller is set
    /// to null.
    /// </summary>
    public void UnequipCard(AbilityItem ability, int slot, WrestlerItem wrestler = null)
    {
        if (!IsCardEquiped(ability, wrestler))
        {
            return;
        }
        var curWrestler = wrestler != null ? wrestler : GetCurrentWrestler();
        curWrestler.AbilitySet[slot] = null;
    }

    /// <summary>
    /// Clears a slot by index; an index at or past the set's length is ignored.
    /// </summary>
    public void UnequipCardOnSlot(int slot, WrestlerItem wrestler = null)
    {
        WrestlerItem curWrestler = wrestler != null ? wrestler : GetCurrentWrestler();
        if (slot >= curWrestler.AbilitySet.Length)
        {
            return;
        }
        curWrestler.AbilitySet[slot] = null;
    }

    /// <summary>
    /// Returns the first slot holding this exact object, or -1 when it is not equipped.
    /// </summary>
    public int GetEquipedSlotForCard(AbilityItem item, WrestlerItem wrestler = null)
    {
        WrestlerItem curWrestler = wrestler != null ? wrestler : GetCurrentWrestler();
        for (int i = 0; i < curWrestler.AbilitySet.Length; i++)
        {
            AbilityItem curItem = curWrestler.AbilitySet[i];
            if (curItem == item)
            {
                return i;
            }
        }
        return -1;
    }

    /// <summary>
    /// Returns the first empty slot, or -1 when every slot is filled.
    /// </summary>
    public int GetAvailableSlot(WrestlerItem wrestler = null)
    {
        WrestlerItem curWrestler = wrestler != null ? wrestler : GetCurrentWrestler();
        for (int i = 0; i < curWrestler.AbilitySet.Length; i++)
        {
            if (curWrestler.AbilitySet[i] == null)
            {
                return i;
            }
        }
        return -1;
    }

    /// <summary>
    /// Searches innate cards first and then learned ones, returning the first whose form ID equals
    /// uniqueId, or null.
    /// </summary>
    public AbilityItem GetWrestlerCard(string wrestlerId, string uniqueId)
    {
        WrestlerItem wrestler = GetWrestler(wrestlerId);
        List<AbilityItem> cardList = wrestler.InnateCards.ToList();
        cardList.AddRange(wrestler.LearnedCards.ToList());
        return cardList.Find(m => m.Form.ID == uniqueId);
    }

    /// <summary>
    /// Writes the card into the current wrestler's learned list at the given slot, replacing what
    /// was there.
    /// </summary>
    public void LearnMove(int slot, AbilityItem freeCard)
    {
        WrestlerItem wrestler = GetCurrentWrestler();
        wrestler.LearnedCards[slot] = freeCard;
    }

    /// <summary>
    /// The badge helpers work like the card helpers: reference checks on BadgeSet, an early return
    /// when already equipped, and a direct slot write.
    /// </summary>
    public bool IsBadgeEquiped(BadgeItem item, WrestlerItem wrestler = null)
    {
        WrestlerItem curWrestler = wrestler != null ? wrestler : GetCurrentWrestler();
        BadgeItem badgeItem = curWrestler.BadgeSet.Find(m => m == item);
        return badgeItem != null;
    }

    public void EquipBadge(BadgeItem badge, int slot, WrestlerItem wrestler = null)
    {
        // This check looks at the fighter passed in, or the current fighter when none is given.
        if (IsBadgeEquiped(badge, wrestler))
        {
            return;
        }
        var curWrestler = wrestler != null ? wrestler : GetCurrentWrestler();
        curWrestler.BadgeSet[slot] = badge;
    }
    public void UnequipBadge(BadgeItem badge, int slot, WrestlerItem wrestler = null)
    {
        if (!IsBadgeEquiped(badge, wrestler))
        {
            return;
        }
        var curWrestler = wrestler != null ? wrestler : GetCurrentWrestler();
        curWrestler.BadgeSet[slot] = null;
    }

    public int GetEquipedSlotForBadge(BadgeItem item, WrestlerItem wrestler = null)
    {
        WrestlerItem curWrestler = wrestler != null ? wrestler : GetCurrentWrestler();
        for (int i = 0; i < curWrestler.BadgeSet.Length; i++)
        {
            BadgeItem curItem = curWrestler.BadgeSet[i];
            if (curItem == item)
            {
                return i;
            }
        }
        return -1;
    }

    /// <summary>
    /// Lists badges that no wrestler has equipped. A shapeFilter of -1 returns all of them;
    /// otherwise the filter is zero-based against SlotShape, so filter 0 keeps shape 1 and filter 2
    /// keeps shape 3.
    /// </summary>
    public List<BadgeItem> GetAllUnequipedBadges(int shapeFilter = -1)
    {
        List<BadgeItem> allBadges = new List<BadgeItem>();

        foreach (BadgeItem b in Badges)
        {
            if (!IsBadgeEquipedByAnyWrestler(b))
            {
                allBadges.Add(b);
            }
        }

        if (shapeFilter == -1)
        {
            return allBadges;
        }
        else
        {
            List<BadgeItem> filtered = allBadges.FindAll(m => m.Form.SlotShape == shapeFilter + 1);
            return filtered;
        }
    }
    /// <summary>
    /// Compares by UniqueId across every owned wrestler's badge set and ignores empty slots, so a
    /// copy with the same ID counts as equipped.
    /// </summary>
    public bool IsBadgeEquipedByAnyWrestler(BadgeItem badgeItem)
    {
        // check ss entries
        foreach (WrestlerItem wrestler in Wrestlers)
        {
            List<BadgeItem> setToCheck = new List<BadgeItem>();
            foreach (BadgeItem b in wrestler.BadgeSet)
            {
                if (b != null)
                {
                    setToCheck.Add(b);
                }
            }
            BadgeItem foundBadge = setToCheck.Find(m => m.UniqueId == badgeItem.UniqueId);
            if (foundBadge != null)
            {
                return true;
            }
        }
        return false;
    }

    /// <summary>
    /// Schedules one full-health notification for the longest recovery time among injured wrestlers
    /// that are not in a fight card or faction feud. Example: wrestlers needing 300 and 900 seconds
    /// give a notification in 900 seconds; if none is injured, nothing is scheduled.
    /// </summary>
    public void SetLocalPushNotification()
    {
        WrestlerItem highestHPSS = null;
        int highestHP = 0;
        foreach (WrestlerItem SS in Wrestlers)
        {
            if(SS.InFightCard || SS.InFactionFeud){ continue; }

            if (SS.GetCurrentHP() < SS.HP)
            {
                int timeLeft = SS.GetTimeUntilFullHealth();
                if (timeLeft > highestHP)
                {
                    highestHP = timeLeft;
                    highestHPSS = SS;
                }
            }
        }

        if (highestHPSS != null)
        {
            LORNETIASingleton<WPLocalNotificationManager>.Instance.ScheduleLocalNotification(highestHP, WPLocalNotificationManager.WRESTLER_FULL_HEALTH_ALL);
        }
    }

    /// <summary>
    /// Capacity grows with roster size: min + roster * ratio, truncated, raised to at least the
    /// minimum and capped at the maximum. Example with min 10, ratio 0.5 and max 20: 7 wrestlers
    /// give 13, while 30 wrestlers give 25, which is capped to 20.
    /// </summary>
    public int GetHealthPackCapacity()
    {
        float _ratio = MiscParams.HealthPackBankRatio;
        int roster_size = Wrestlers.Count;
        int hp_bank_size = (int)(MiscParams.HealthPackBankMin + (roster_size * _ratio));

        int ret_hp_bank = MiscParams.HealthPackBankMin;
        if (hp_bank_size > ret_hp_bank)
        {
            ret_hp_bank = hp_bank_size;
        }

        if (hp_bank_size > MiscParams.HealthPackBankMax)
        {
            ret_hp_bank = MiscParams.HealthPackBankMax;
        }

        return ret_hp_bank;
    }
    
    /// <summary>
    /// Notifies TokenInventoryChanged listeners, if there are any.
    /// </summary>
    public void MarkTokensAsUpdated()
    {
        if (TokenInventoryChanged != null)
        {
            TokenInventoryChanged();
        }
    }

    /// <summary>
    /// Grants skins to the global list and to one wrestler's acquired list, then saves. The owning
    /// wrestler is found from the first skin's SSGroupID only, so every skin passed in one call
    /// needs to share that group.
    /// </summary>
    public void AddSkinsLocal(List<SkinData> skins, WPAnalyticsTransaction transaction) {
        if (skins.Count <= 0) {
            return;
        }

        var fromSSWrestler = Singleton<PlayerInfoScript>.Instance.SaveData.ResourcesData.Wrestlers.Find(
            m => m.Form.SSGroup.ID == skins[0].SSGroupID);

        // The acquired IDs are copied into a list, edited, and written back as a new array; when
        // no owning wrestler exists, only the global list changes.
        var curSSAcquiredSkins = fromSSWrestler == null ? null : new List<string>(fromSSWrestler.acquiredSkinIDs);
        // Analytics logs only skins that are new to the global list, but every skin is added to
        // the new-skins stack.
        foreach (var skin in skins) {
            if (!Skins.Contains(skin)) {
                Skins.Add(skin);
                WPAnalyticsManager.Instance.TrackGameTransaction(skin.ID, skin.SkinVisual.SkinName, 1, 1, null, transaction);
            }

            if (curSSAcquiredSkins != null && !curSSAcquiredSkins.Contains(skin.ID)) {
                curSSAcquiredSkins.Add(skin.ID);
            }

            Singleton<NewSkinsStackManager>.Instance.Add(skin.ID);
        }

        if (fromSSWrestler != null) {
            fromSSWrestler.acquiredSkinIDs = curSSAcquiredSkins.ToArray();
        }

        Singleton<PlayerInfoScript>.Instance.SaveWP();
    }

    /// <summary>
    /// Reverses AddSkinsLocal: removes each ID from the global list and from the owner's acquired
    /// list, clears its new-skins entry, then saves. The owner is found from the first ID's
    /// SSGroupID, so that ID must resolve through SkinDataManager.
    /// </summary>
    public void RemoveSkinsLocal(List<string> skinIds, WPAnalyticsTransaction transaction) {
        if (skinIds.Count <= 0) {
            return;
        }

        var fromSSWrestler = Singleton<PlayerInfoScript>.Instance.SaveData.ResourcesData.Wrestlers.Find(
            m => m.Form.SSGroup.ID == SkinDataManager.Instance.GetData(skinIds[0]).SSGroupID);

        var curSSAcquiredSkins = fromSSWrestler == null ? null : new List<string>(fromSSWrestler.acquiredSkinIDs);
        foreach (var skinId in skinIds) {
            int index = Skins.FindIndex(m => m.ID == skinId);
            if (index >= 0) {
                var skin = Skins[index];
                Skins.RemoveAt(index);
                WPAnalyticsManager.Instance.TrackGameTransaction(skin.ID, skin.SkinVisual.SkinName, -1, 0, null, transaction);
            }

            if (curSSAcquiredSkins != null) {
                curSSAcquiredSkins.Remove(skinId);
            }

            Singleton<NewSkinsStackManager>.Instance.Remove(skinId);
        }

        if (fromSSWrestler != null) {
            fromSSWrestler.acquiredSkinIDs = curSSAcquiredSkins.ToArray();
        }

        Singleton<PlayerInfoScript>.Instance.SaveWP();
    }
}
