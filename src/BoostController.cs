/*
 * Gathers boosts from several sources into per-character buff dictionaries, then uses them to
 * scale battle values and to build display lists. The sources are game data, saved one-time
 * boosts, alliance trophies, skins, fight card slots, gear, trainers, link bonuses and RPS
 * advantage. InitLegalBoosts fills the boost lists from data and save state. UpdatePreviewBoosts
 * then builds preview_buffs for screens outside battle, while UpdateFightBoosts builds buffs from
 * the live WPGame teams. GetWrestlerDamageBoostR15 reads buffs while the battle scene is active
 * and preview_buffs otherwise. It sums matching attacker Buff entries and defender Debuff entries
 * into value × (1 + percent) + flat, rounded up. The many Apply and Get wrappers only choose the
 * effect type and pass the player index as attacker and 1 minus it as defender.
 */
using System;
using System.Collections;
using System.Collections.Generic;
using System.Linq;
using UnityEngine;
using MisaFen;
using CodeStage.AntiCheat.ObscuredTypes;

public class BoostController : Singleton<BoostController>
{
    /// <summary>
    /// Boosts currently valid by duration. This holds saved OneTime boosts, TimeLimited data boosts
    /// inside their window, and data boosts of any other defined duration type except FightCard.
    /// UpdateLegalBoosts prunes it by end time.
    /// </summary>
    private List<BoostItem> legal_boosts;

    /// <summary>
    /// FightCard-duration boosts from data. They are never applied directly; they are only looked
    /// up by ID when a fight card slot the wrestler fills grants their ID.
    /// </summary>
    private List<BoostItem> fightcard_boosts;

    /// <summary>
    /// One dictionary per team index, built by UpdateFightBoosts. The outer key is the wrestler's
    /// Form.GroupID. The inner key depends on the source: boost ID, "Gear" plus boost ID, link ID,
    /// trainer BuffID or "RPS".
    /// </summary>
    private List<Dictionary<string, Dictionary<string, BuffData>>> buffs;

    /// <summary>
    /// Same shape as buffs, built by UpdatePreviewBoosts: index 0 is the player side and index 1
    /// the opponent side. It is not created in Awake, so it stays null until the first preview
    /// build, and readers treat null as "no preview yet".
    /// </summary>
    private List<Dictionary<string, Dictionary<string, BuffData>>> preview_buffs;

    /// <summary>
    /// preview_buffs is deliberately not allocated here. GetPreviewBuffs, GetBoostCountOfWreslter
    /// and the preview branch of GetWrestlerDamageBoostR15 all return their fallback while it is
    /// null.
    /// </summary>
    protected override void Awake()
    {
        base.Awake();
        legal_boosts = new List<BoostItem>();
        fightcard_boosts = new List<BoostItem>();
        buffs = new List<Dictionary<string, Dictionary<string, BuffData>>>();
    }

    public void InitLegalBoosts()
    {
        // Both lists are rebuilt from scratch, so calling this again replaces any one-time boost
        // added with AddOneTimeBoost unless that boost was saved into ActiveBoosts first.
        legal_boosts.Clear();
        fightcard_boosts.Clear();

        // Saved one-time boosts go in first. Data entries with OneTime duration are skipped in the
        // loop below, so one-time boosts enter only through this saved list or AddOneTimeBoost.
        InitOneTimeBoosts(Singleton<PlayerInfoScript>.Instance.SaveData.PlayerData.ActiveBoosts);

        for (int i = 0; i < DataManager<BoostDataManager, BoostData>.Instance.GetDataCount(); ++i)
        {
            BoostData boost_data = DataManager<BoostDataManager, BoostData>.Instance.GetData(i);

            bool is_duration_legal = false;

            string durTypeStr = boost_data.DurationType;
            // DurationType is a string matched against the enum names by Enum.IsDefined, which is
            // case-sensitive. Entries whose string names no member are skipped entirely.
            if (Enum.IsDefined(typeof(Boost_Duration_Type), durTypeStr))
            {
                Boost_Duration_Type dur_type = (Boost_Duration_Type)Enum.Parse(typeof(Boost_Duration_Type), durTypeStr);

                if (dur_type == Boost_Duration_Type.TimeLimited)
                {
                    // Both bounds are strict, so a boost is excluded at exactly StartTime or
                    // EndTime. Unlike UpdateLegalBoosts, this also rejects boosts that have not
                    // started yet.
                    if ((TFUtils.ServerTimeUtc < boost_data.EndTime) && (TFUtils.ServerTimeUtc > boost_data.StartTime))
                    {
                        is_duration_legal = true;
                    }
                }
                else if (dur_type == Boost_Duration_Type.OneTime) continue;
                else if(dur_type == Boost_Duration_Type.FightCard)
                {
                    // FightCard boosts are stored without any time check and never reach
                    // legal_boosts.
                    BoostItem boost_item = new BoostItem(boost_data);
                    fightcard_boosts.Add(boost_item);
                    continue;
                }
                else
                {
                    // Any other defined duration type is treated as always legal, with no time
                    // window.
                    is_duration_legal = true;
                }

                if (is_duration_legal)
                {
                    BoostItem boost_item = new BoostItem(boost_data);
                    legal_boosts.Add(boost_item);
                }
            }
            else
            {
                continue;
            }
        }
    }

    /// <summary>
    /// Removes OneTime and TimeLimited boosts whose end has passed. Boosts of other duration types
    /// never expire here.
    /// </summary>
    public void UpdateLegalBoosts()
    {
        for (int i = 0; i < legal_boosts.Count; ++i)
        {
            BoostItem boost = legal_boosts[i];

            if(boost.duration_type == Boost_Duration_Type.OneTime || boost.duration_type == Boost_Duration_Type.TimeLimited)
            {
                if(TFUtils.ServerTimeUtc > boost.end)
                {
                    legal_boosts.Remove(boost);
                    // Stepping back keeps the next element from being skipped after removal. With
                    // [A, B] and A expired at i = 0, A is removed, i becomes -1, the loop's ++i
                    // makes it 0, and B is checked.
                    --i;
                }
            }
        }
    }

    /// <summary>
    /// Appends every OneTime item from the given list without clearing legal_boosts or checking for
    /// duplicates. Calling it twice without InitLegalBoosts therefore adds the same items twice.
    /// </summary>
    public void InitOneTimeBoosts(List<BoostItem> target_list)
    {
        for (int i = 0; i < target_list.Count; ++i)
        { 
            if (target_list[i].duration_type == Boost_Duration_Type.OneTime)
            {
                legal_boosts.Add(target_list[i]);
            }
        }
    }

    /// <summary>
    /// Rewrites target_list with the OneTime boosts still in legal_boosts, as the same BoostItem
    /// objects. Pruning first keeps expired one-time boosts out of the saved list.
    /// </summary>
    public void SaveOneTimeBoosts(List<BoostItem> target_list)
    {
        target_list.Clear();

        UpdateLegalBoosts();

        for (int i = 0; i < legal_boosts.Count; ++i)
        {
            if(legal_boosts[i].duration_type == Boost_Duration_Type.OneTime)
            {
                target_list.Add(legal_boosts[i]);
            }
        }
    }

    /// <summary>
    /// Accepts only data whose DurationType parses to OneTime; any other or undefined type returns
    /// without change. The window starts at server time now. For example, a duration of 2 added at
    /// 10:00 gives an end of 12:00, and UpdateLegalBoosts drops it once server time passes 12:00.
    /// </summary>
    public void AddOneTimeBoost(BoostData data)
    {
        Boost_Duration_Type dur_type;
        if (Enum.IsDefined(typeof(Boost_Duration_Type), data.DurationType))
        {
            dur_type = (Boost_Duration_Type)Enum.Parse(typeof(Boost_Duration_Type), data.DurationType);
            if (dur_type != Boost_Duration_Type.OneTime)
            {
                return;
            }
        }
        else
        {
            return;
        }

        BoostItem boost_item = new BoostItem(data);
        boost_item.start = TFUtils.ServerTimeUtc;
        boost_item.end = TFUtils.ServerTimeUtc.AddHours(boost_item.duration);

        legal_boosts.Add(boost_item);
    }

    /// <summary>
    /// Returns false only for an item whose event type belongs to the other mode; items of any
    /// other event type are always legal. In battle, the mode comes from StateData.IsPVP. Outside
    /// battle, an open PVEPrepScreenController counts as PVE and anything else counts as PVP. For
    /// example, a PVE item in a PVP battle returns false.
    /// </summary>
    public bool IsEventTypeLegal(BoostItem item)
    {
        if (SceneFlowManager.Instance.GetCurrentScene() == SceneFlowManager.Scene.Battle)
        {
            if (Singleton<PlayerInfoScript>.Instance.StateData.IsPVP)
            {
                if (item.event_type == Boost_Event_Type.PVE)
                {
                    return false;
                }
            }
            else
            {
                if (item.event_type == Boost_Event_Type.PVP)
                {
                    return false;
                }
            }

        }
        else
        {
            if (Singleton<UIManager>.Instance.TryGetScreen<PVEPrepScreenController>())
            {
                if (item.event_type == Boost_Event_Type.PVP)
                {
                    return false;
                }
            }
            else
            {
                if (item.event_type == Boost_Event_Type.PVE)
                {
                    return false;
                }
            }
        }

        return true;
    }

    /// <summary>
    /// Wrestlers is one flat array for all slots, so the slot's entries start after the SlotCount
    /// of every earlier slot. With slot counts [1, 2, 3] and index 2, the offset is 3 and
    /// Wrestlers[3..5] is scanned. The scan returns true on a match, but stops with false at the
    /// first null, so a match after an empty entry is not found.
    /// </summary>
    public bool CheckSlotIsFilled(FightCard target_card, WrestlerItem wrestler, int index)
    {
        int total_char_count = 0;
        for (int i = 0; i < index; ++i)
        {
            total_char_count += target_card.Slots[i].SlotCount;
        }
        // This guards only the start offset; the entries read below also rely on the array holding
        // SlotCount items past it.
        if (target_card.Wrestlers.Length < total_char_count)
        {
            return false;
        }
        else
        {
            for (int i = 0; i < target_card.Slots[index].SlotCount; ++i)
            {
                if (target_card.Wrestlers[total_char_count + i] == null)
                {
                    return false;
                }
                else if (target_card.Wrestlers[total_char_count + i] == wrestler)
                {
                    return true;
                }
            }

            return false;
        }
    }
    /// <summary>
    /// Faction feud form of the slot check, where each index maps directly to one team array in the
    /// roster. It returns false when no feud is active or the index is past the last team.
    /// Otherwise it scans that team until a match (true) or a null (false).
    /// </summary>
    public bool CheckSlotIsFilled(FactionFeudMember roster, WrestlerItem wrestler, int index)
    {
        if(Singleton<FactionFeudManager>.Instance.curFactionFeud == null)
        {
            return false;
        }

        if (roster.wrestlerTeams.Length <= index)
        {
            return false;
        }
        else
        {
            foreach (var sWrestler in roster.wrestlerTeams[index])
            {
                if (sWrestler == null)
                {
                    return false;
                }
                else if (sWrestler == wrestler)
                {
                    return true;
                }
            }

            return false;
        }
    }

    /// <summary>
    /// Returns a new empty list on every call, so the opponent fight card path in GetWrestlerBoosts
    /// adds no boosts.
    /// </summary>
    public List<string> GetPVPOpponentFightCardBoosts()
    {
        List<string> boost_ids = new List<string>();

        return boost_ids;
    }

    /// <summary>
    /// Collects the bonus IDs of every slot the wrestler fills, so a wrestler in two slots can
    /// yield repeated IDs. The faction feud state is checked before the fight card state, and in
    /// any other mode the list is empty.
    /// </summary>
    public List<string> GetCurrentFightCardBoosts(WrestlerItem wrestler)
    {
        List<string> boost_ids = new List<string>();

        if (Singleton<PlayerInfoScript>.Instance.StateData.IsFactionFeud)
        {
            if (Singleton<FactionFeudManager>.Instance.curFactionFeud != null && Singleton<FactionFeudManager>.Instance.curPlayerRoster != null)
            {
                // The template slots are copied in order, so slot i lines up with wrestlerTeams[i]
                // in the roster check.
                List<FightCardSlotTemplateData> slots = new List<FightCardSlotTemplateData>(Singleton<FactionFeudManager>.Instance.curFactionFeud.slots);
                for (int i = 0; i < slots.Count; i++)
                {
                    if (CheckSlotIsFilled(Singleton<FactionFeudManager>.Instance.curPlayerRoster, wrestler, i))
                    {
                        boost_ids.AddRange(slots[i].BonusIDs);
                    }
                }
            }

        }
        else if (Singleton<PlayerInfoScript>.Instance.StateData.IsFightCard)
        {
            QuestData quest = Singleton<PlayerInfoScript>.Instance.StateData.CurrentActiveQuest;
            // The fight card is looked up by the active quest's league; a null card leaves the
            // list empty.
            FightCard card = Singleton<FightCardManager>.Instance.GetFightCardOfLeagueID(quest.League.ID);

            if (card != null)
            {
                for(int i = 0; i< card.Slots.Count; i++)
                {
                    if(CheckSlotIsFilled(card, wrestler, i))
                    {
                        boost_ids.AddRange(card.Slots[i].BonusIDs);
                    }
                }
            }
        }

        return boost_ids;
    }

    /// <summary>
    /// Builds one wrestler's raw boost list in a fixed order: alliance trophy boosts (own side
    /// only), skin boosts, fight card boosts when requested, then data boosts active for the
    /// wrestler's form and current match mode. UpdateFightBoosts repeats the same sequence inline,
    /// choosing the side by team index instead.
    /// </summary>
    private List<BoostItem> GetWrestlerBoosts(WrestlerItem wrestler, bool is_fightcard = false, bool isOpponent = false)
    {
        List<BoostItem> boosts = new List<BoostItem>();

        if(!isOpponent)
            AddTrophyBoosts(boosts);

        AddSkinBoosts(boosts, wrestler);

        if (is_fightcard)
        {
            List<string> fightcard_boost_ids;
            if (!isOpponent)
            {
                fightcard_boost_ids = GetCurrentFightCardBoosts(wrestler);
            }
            else
            {
                fightcard_boost_ids = GetPVPOpponentFightCardBoosts();   
            }            
            for (int i = 0; i < fightcard_boost_ids.Count; ++i)
            {
                // IDs with no loaded fight card boost are dropped, so InitLegalBoosts must have
                // run for any fight card boost to apply.
                BoostItem boost = GetFightCardNameInList(fightcard_boosts, fightcard_boost_ids[i]);
                if (boost != null)
                {
                    boosts.Add(boost);
                }
            }
        }

        MatchMode current_mode = Singleton<PlayerInfoScript>.Instance.StateData.GetMatchMode();

        List<BoostData> boost_data = DataManager<BoostDataManager,BoostData>.Instance.GetActiveBoosts(wrestler.Form, current_mode);
        foreach(BoostData data in boost_data)
        {
            boosts.Add(new BoostItem(data));
        }

        return boosts;
    }

    /// <summary>
    /// Linear search that returns the first entry of fightcard_boosts whose ID equals id, or null
    /// when none matches.
    /// </summary>
    public BoostItem GetFightCardNameInList(List<BoostItem> target_list, string id)
    {
        for (int i = 0; i < fightcard_boosts.Count; ++i)
        {
            if (id == fightcard_boosts[i].ID)
            {
                return fightcard_boosts[i];
            }
        }

        return null;
    }

    /// <summary>
    /// After this, buffs.Count is 0, so the in-battle branch of GetWrestlerDamageBoostR15 returns
    /// the unboosted value rounded up until UpdateFightBoosts refills it.
    /// </summary>
    public void ClearAllBuffs()
    {
        buffs = new List<Dictionary<string, Dictionary<string, BuffData>>>();
    }

    /// <summary>
    /// Turns boosts into one BuffData per distinct boost ID. Repeats are folded into the first
    /// entry with MergeBuffEffect, and the result follows the dictionary's enumeration order.
    /// </summary>
    public BuffData[] GetBuffList(BoostItem[] _boosts)
    {
        Dictionary<string, BuffData> tempDict = new Dictionary<string, BuffData>();

        foreach (BoostItem boost in _boosts)
        {
            BuffData data = new BuffData(boost);

            if (data != null)
            {
                if (tempDict.ContainsKey(boost.ID))
                {
                    tempDict[boost.ID].MergeBuffEffect(data);
                }
                else
                {
                    tempDict.Add(boost.ID, data);
                }
            }
        }

        List<BuffData> temp = new List<BuffData>();

        foreach (var v in tempDict)
        {
            temp.Add(v.Value);
        }

        return temp.ToArray();
    }

    /// <summary>
    /// Adds each boost to the character's dictionary under its boost ID. A second boost with the
    /// same ID, such as a fight card bonus granted by two slots, is merged into the existing entry
    /// instead of added.
    /// </summary>
    private static void UpdateBuffs(Dictionary<string, BuffData> _bufs, List<BoostItem> _boosts)
    {
        foreach (BoostItem boost in _boosts)
        {
            BuffData data = new BuffData(boost);

            if (data != null)
            {
                if (_bufs.ContainsKey(boost.ID))
                {
                    _bufs[boost.ID].MergeBuffEffect(data);
                }
                else
                {
                    _bufs.Add(boost.ID, data);
                }
            }
        }
    }

    /// <summary>
    /// Gear buffs are tagged with the Gear source and keyed as the source name followed by the
    /// boost ID. That keeps them apart from a same-ID boost from another source, and lets
    /// GetBoostCountOfWreslter leave them out of its count.
    /// </summary>
    public void UpdateGearBuffs(Dictionary<string, BuffData> _bufs, WrestlerItem _w)
    {
        foreach (BoostItem boost in _w.PersistentBuffs)
        {
            BuffData data = new BuffData(boost);
            data.Source = BuffData.BuffSource.Gear;
            if (data != null)
            {
                string key = data.Source.ToString() + boost.ID;
                if (_bufs.ContainsKey(key))
                {
                    _bufs[key].MergeBuffEffect(data);
                }
                else
                {
                    _bufs.Add(key, data);
                }
            }
        }
    }

    /// <summary>
    /// A link bonus replaces any entry already under its link ID instead of merging with it; a null
    /// link leaves the dictionary unchanged.
    /// </summary>
    public void UpdateBuffs(Dictionary<string, BuffData> _dict, LinkBonusItem _link)
    {
        if (_link != null)
        {
            BuffData data = new BuffData(_link);
            if (data != null)
            {
                if (_dict.ContainsKey(_link.link_ID))
                {
                    _dict.Remove(_link.link_ID);
                }
                _dict.Add(_link.link_ID, data);
            }
        }
    }

    /// <summary>
    /// Only a positive bonus is stored. The fixed "RPS" key is replaced rather than merged, so a
    /// character holds at most one RPS entry.
    /// </summary>
    private void UpdateRPSBuffs(Dictionary<string, BuffData> _dict, float _rps_bonus, string _desc, string _descAI, string iconName)
    {
        if (_rps_bonus > 0f)
        {
            BuffData data = new BuffData();
            data.SetRPSBuffData(_rps_bonus, _desc, _descAI, iconName);
            string key = "RPS";
            if (_dict.ContainsKey(key))
            {
                _dict.Remove(key);
            }
            _dict.Add(key, data);
        }
    }

    /// <summary>
    /// Get preview buffs of given wrestler.
    /// </summary>
    /// <param name="_index">0 : self, 1 : opponent</param>
    public List<BuffData> GetPreviewBuffs(int _index, string _ssgid)
    {
        // Returns null when no preview has been built, the side index is out of range, or the
        // group ID is not present.
        if(preview_buffs == null || preview_buffs.Count <= _index)
        {
            return null;
        }

        Dictionary<string, Dictionary<string, BuffData>> temp = preview_buffs[_index];
        if (temp == null) { return null; }

        if (temp.ContainsKey(_ssgid))
        {
            List<BuffData> list = new List<BuffData>();
            Dictionary<string, BuffData> dict = temp[_ssgid];
            foreach (var v in dict)
            {
                // Entries with Effect None are left out of the displayed list.
                if(v.Value.Effect != BuffData.BuffEffectType.None)
                {
                    list.Add(v.Value);
                }
            }

            return list;
        }

        return null;
    }

    /// <summary>
    /// Get current active buffs in PVE/PVP battle.
    /// </summary>
    /// <param name="_charGroupId"> Character's group ID</param>
    public List<BuffData> GetCurrentBuffsInBattle(int _index, string _charGroupId)
    {
        // In-battle counterpart of GetPreviewBuffs that reads buffs by team index. It returns null
        // for a missing team or group and drops entries with Effect None.
        if (buffs == null || buffs.Count <= _index)
        {
            return null;
        }

        Dictionary<string, Dictionary<string, BuffData>> temp = buffs[_index];
        if (temp == null) { return null; }

        temp.TryGetValue(_charGroupId, out var filteredBuffs);

        if (filteredBuffs != null)
        {
            List<BuffData> list = new List<BuffData>();
            foreach (var v in filteredBuffs)
            {
                if (v.Value.Effect != BuffData.BuffEffectType.None)
                {
                    list.Add(v.Value);
                }
            }

            return list;
        }

        return null;
    }

    /// <summary>
    /// The own side is always filtered as User trainers. The opponent is filtered as User in PVP
    /// and faction feud, where it belongs to another player, and as AI otherwise.
    /// </summary>
    public TrainerData.TrainerType GetTrainerFilterTypeByGameMode(bool _is_opponent)
    {
        if (_is_opponent)
        {
            if (Singleton<PlayerInfoScript>.Instance.StateData.IsPVP)
            {
                return TrainerData.TrainerType.User;
            }
            else if (Singleton<PlayerInfoScript>.Instance.StateData.IsFactionFeud)
            {
                return TrainerData.TrainerType.User;
            }
            return TrainerData.TrainerType.AI;
        }
        else
        {
            return TrainerData.TrainerType.User;
        }
    }

    /// <summary>
    /// Builds one side's preview dictionary keyed by each wrestler's Form.GroupID. For each
    /// wrestler the entries are added in order: the link bonus, merged boosts, gear buffs, trainer
    /// buffs filtered by side, and an RPS entry if the wrestler is strong against any wrestler in
    /// _p2.
    /// </summary>
    private Dictionary<string, Dictionary<string, BuffData>> BuildPreviewBoosts(WrestlerItem[] _p1, WrestlerItem[] _p2, LinkBonusItem _link_Buff, bool _is_fightcard, bool isOpponent)
    {
        Dictionary<string, Dictionary<string, BuffData>> result = new Dictionary<string, Dictionary<string, BuffData>>();

        if (_p1 != null)
        {
            for (int i = 0; i < _p1.Length; i++)
            {
                Dictionary<string, BuffData> charBuffs = new Dictionary<string, BuffData>();

                if (_p1[i] == null)
                {
                    // The lineup is read up to the first null entry; wrestlers after it are not
                    // processed.
                    break;
                }

                if (_link_Buff != null)
                {
                    BuffData tempLink = new BuffData(_link_Buff);
                    charBuffs.Add(_link_Buff.link_ID, tempLink);
                }

                List<BoostItem> boosts = GetWrestlerBoosts(_p1[i], _is_fightcard, isOpponent);
                UpdateBuffs(charBuffs, boosts);
                if (_p1[i].PersistentBuffs.Length > 0)
                {
                    UpdateGearBuffs(charBuffs, _p1[i]);
                }

                List<BuffData> trainerBuff = DataManager<TrainerDataManager, TrainerData>.Instance.GetActiveBuff(_p1[i], true);
                trainerBuff = DataManager<TrainerDataManager, TrainerData>.Instance.GetFilteredBuff(trainerBuff, GetTrainerFilterTypeByGameMode(isOpponent));

                if (trainerBuff != null)
                {
                    // Dictionary.Add throws on a duplicate key, so trainer BuffIDs must not match
                    // a key already in charBuffs.
                    trainerBuff.ForEach(b => charBuffs.Add(b.BuffID, b));
                }

                if (_p2 != null)
                {
                    bool isAdvantaged = false;

                    for (int j = 0; j < _p2.Length; j++)
                    {
                        // Only the first opponent this wrestler is strong against counts, and the
                        // break below stops the search, so at most one RPS entry is added.
                        isAdvantaged = RPS.IsStrongAgainst(_p1[i], _p2[j]);

                        if (isAdvantaged)
                        {
                            TrainerBuffDescData trainerBuffDescData = DataManager<TrainerBuffDescDataManager, TrainerBuffDescData>.Instance.GetData("RPS_Dmg_Perc", true);
                            // The bonus is read for the first stable of the form and scaled by
                            // 0.01, so a stored 20 becomes 0.2.
                            float rpsBonus = DataManager<RPSDataManager, RPSData>.Instance.GetRPSBonus(_p1[i].Form.Stables[0].ID) * 0.01f;
                            BuffData data = new BuffData();
                            // When the description data is missing, the BuffData is still added
                            // under "RPS", but without SetRPSBuffData applied.
                            if (trainerBuffDescData != null)
                            {
                                data.SetRPSBuffData(rpsBonus, LORNETIALocalization.Get(trainerBuffDescData.desc), LORNETIALocalization.Get(trainerBuffDescData.descAI), _p1[i].GetClassGemSpriteName());
                            }

                            charBuffs.Add("RPS", data);
                            break;
                        }
                    }
                }

                // When two wrestlers share a GroupID, the first one's dictionary is kept and the
                // later one is discarded.
                if (!result.ContainsKey(_p1[i].Form.GroupID))
                {
                    result.Add(_p1[i].Form.GroupID, charBuffs);
                }
            }
        }

        return result;
    }

    public void UpdatePreviewBoosts(WrestlerItem[] ss_player, WrestlerItem[] ss_opponent, bool is_fightcard = false)
    {
        // Reloading the legal and fight card lists first makes the fight card lookups in
        // GetWrestlerBoosts use current data.
        InitLegalBoosts();

        preview_buffs = new List<Dictionary<string, Dictionary<string, BuffData>>>();

        // Index 0 is the player, built with p1's link and with RPS checked against the opponent
        // lineup. Index 1 is the opponent, built with p2's link, against the player lineup, and
        // with opponent-side trophy and trainer rules. Readers depend on this index order.
        Dictionary<string, Dictionary<string, BuffData>> tempPlayerBuff = BuildPreviewBoosts(ss_player, ss_opponent, LinkBonusController.Instance.p1_active_link, is_fightcard, false);
        preview_buffs.Add(tempPlayerBuff);

        Dictionary<string, Dictionary<string, BuffData>> tempOpponentBuff = BuildPreviewBoosts(ss_opponent, ss_player, LinkBonusController.Instance.p2_active_link, is_fightcard, true);
        preview_buffs.Add(tempOpponentBuff);
    }

    /// <summary>
    /// Rebuilds buffs for every team in WPGame, in team order, so team index i is also the attacker
    /// and defender index used by the Apply methods. Only the User team gets trophy and fight card
    /// boosts. With init set, each player's stats are refreshed after its own dictionary is built.
    /// </summary>
    public void UpdateFightBoosts(bool init = true, bool is_fightcard = false)
    {
        ClearAllBuffs();
        // Fetched once for all players; its desc and descAI are passed unlocalized to
        // UpdateRPSBuffs below.
        TrainerBuffDescData trainerBuffDescData = DataManager<TrainerBuffDescDataManager, TrainerBuffDescData>.Instance.GetData("RPS_Dmg_Perc", true);

        for (int i = 0; i < WPGame.Instance.Teams.Length; ++i)
        {
            if (WPGame.Instance.Teams[i] == null)
            {
                // Teams are read up to the first null; later teams get no dictionary.
                break;
            }

            Dictionary<string, Dictionary<string, BuffData>> teamWrestlerBuff = new Dictionary<string, Dictionary<string, BuffData>>();

            foreach (PlayerState player in WPGame.Instance.Teams[i].players)
            {
                // Players are read up to the first null entry in the team.
                if (player == null) { break; }

                WrestlerItem wrestler = player.Wrestler;

                List<BoostItem> boost_list = new List<BoostItem>();
                if (i == (int)PlayerType.User)
                    AddTrophyBoosts(boost_list);

                AddSkinBoosts(boost_list, player.Wrestler);

                if (i == (int)PlayerType.User )
                {
                    if (is_fightcard)
                    {
                        List<string> fightcard_boost_ids = GetCurrentFightCardBoosts(wrestler);
                        PopulateFightCardBoosts(fightcard_boost_ids, ref boost_list);
                    }
                }

                MatchMode current_mode = Singleton<PlayerInfoScript>.Instance.StateData.GetMatchMode();
                List<BoostData> boost_data = DataManager<BoostDataManager,BoostData>.Instance.GetActiveBoosts(wrestler.Form, current_mode);
                foreach(BoostData data in boost_data)
                {
                    boost_list.Add(new BoostItem(data));
                }

                Dictionary<string, BuffData> charBuffs = new Dictionary<string, BuffData>();

                UpdateBuffs(charBuffs, boost_list);
                UpdateGearBuffs(charBuffs, wrestler);

                    List<BuffData> trainerBuff = DataManager<TrainerDataManager, TrainerData>.Instance.GetActiveBuff(wrestler, true);
                    // i > 0 marks every team after the first as the opponent for the trainer
                    // filter.
                    trainerBuff = DataManager<TrainerDataManager, TrainerData>.Instance.GetFilteredBuff(trainerBuff, GetTrainerFilterTypeByGameMode(i > 0));

                    if (trainerBuff != null)
                    {
                        trainerBuff.ForEach(b => charBuffs.Add(b.BuffID, b));
                    }

                    // Team 0 uses p1's link and team 1 uses p2's link; any further team gets none.
                    LinkBonusItem active_link = (i == 0) ? LinkBonusController.Instance.p1_active_link
                        : (i == 1) ? LinkBonusController.Instance.p2_active_link : null;

                    if (active_link != null)
                    {
                        UpdateBuffs(charBuffs, active_link);
                    }

                    // The RPS bonus here is decided against the live WPGame players, not against
                    // the team arrays as in the preview.
                    if (IsRPSBonusActive(player))
                    {
                        UpdateRPSBuffs(charBuffs, DataManager<RPSDataManager, RPSData>.Instance.GetRPSBonus(wrestler.Form.Stables[0].ID) * 0.01f, trainerBuffDescData.desc, trainerBuffDescData.descAI, wrestler.GetClassGemSpriteName());
                    }

                    // Dictionary.Add throws if two players in the same team share a Form.GroupID.
                    teamWrestlerBuff.Add(wrestler.Form.GroupID, charBuffs);

                    if (init)
                    {
                        player.UpdateStats();
                    }
            }
            
            buffs.Add(teamWrestlerBuff);
        }

        // Move tiles are repopulated only after every team's buffs are in place, so the shown
        // values include all boosts.
        BattleHudController.Instance.PopulateMoveTiles(PlayerType.User);
        BattleHudController.Instance.PopulateMoveTiles(PlayerType.Opponent);
    }

    /// <summary>
    /// Only checked when the RockPaperScissors feature version is 1 or higher. It compares the
    /// player's wrestler with every other player slot and returns true on the first one it is
    /// strong against.
    /// </summary>
    private bool IsRPSBonusActive(PlayerState playerState)
    {
        if (WPGame.Feature_RockPaperScissors_Version >= 1)
        {
            var wrestler = playerState.Wrestler;
            for (int i = 0; i < Singleton<WPGame>.Instance.Players.Length; ++i)
            {
                if (i == (int)playerState.Type)
                {
                    continue;
                }

                var opponent = Singleton<WPGame>.Instance.Players[i].Wrestler;
                bool isAdvantaged = RPS.IsStrongAgainst(playerState.Wrestler, opponent);

                if (isAdvantaged)
                {
                    return true;
                }
            }
        }

        return false;
    }

    /// <summary>
    /// Counts the preview buffs shown for a wrestler, leaving out gear-sourced entries. It returns
    /// 0 when either singleton is missing, no preview exists, or the wrestler's SSGroup ID has no
    /// entry. isOpponent picks preview index 1.
    /// </summary>
    public int GetBoostCountOfWreslter(WrestlerItem wrestlerItem, bool isOpponent = false)
    {
        int boostsBonusCount = 0;
        if (Singleton<UIManager>.HasInstance && Singleton<BoostController>.HasInstance)
        {
            int index = 0;
            if(isOpponent)
            {
                index = 1;
            }
            List<BuffData> boosts = Singleton<BoostController>.Instance.GetPreviewBuffs(index, wrestlerItem.Form.SSGroup.ID);
            if (boosts != null)
            {
                foreach (var boost in boosts)
                {
                    if (boost.Source == BuffData.BuffSource.Gear)
                    {
                        continue;
                    }

                    boostsBonusCount++;
                }
            }
        }

        return boostsBonusCount;
    }

                    /// <summary>
                    /// Passes gem_type as both the gem filter and the move color, so buffs
                    /// restricted by either one match the same gem.
                    /// </summary>
                    public int ApplyMoveDamage(PlayerState player, float damage, GemType gem_type, AbilityType move_type, bool _secondly)
    {
        return GetWrestlerDamageBoostR15((int)player.Type, 1 - (int)player.Type, BuffData.BuffEffectType.MoveEffectImprove, player.Wrestler, damage, _secondly, gem_type, GemModifier.None, gem_type, move_type);
    }

    public int ApplyStealHealth(PlayerType player_type, float damage, bool _secondly)
    {
        return GetWrestlerDamageBoostR15((int)player_type, 1 - (int)player_type, BuffData.BuffEffectType.MoveStealImprove, WPGame.Instance.Players[(int)player_type].Wrestler, damage, _secondly, GemType.None, GemModifier.None, GemType.None, AbilityType.None);
    }

    public int ApplyStealGem(PlayerType player_type, float damage, GemModifier mod_gem, bool _secondly)
    {
        return GetWrestlerDamageBoostR15((int)player_type, 1 - (int)player_type, BuffData.BuffEffectType.MoveStealGemImprove, WPGame.Instance.Players[(int)player_type].Wrestler, damage, _secondly, GemType.None, mod_gem, GemType.None, AbilityType.None);
    }

    public int ApplyHeal(PlayerType player_type, float damage, bool _secondly)
    {
        return GetWrestlerDamageBoostR15((int)player_type, 1 - (int)player_type, BuffData.BuffEffectType.MoveHealImprove, WPGame.Instance.Players[(int)player_type].Wrestler, damage, _secondly, GemType.None, GemModifier.None, GemType.None, AbilityType.None);
    }

    public int ApplyBleed(PlayerType player_type, float damage, bool _secondly)
    {
        return GetWrestlerDamageBoostR15((int)player_type, 1 - (int)player_type, BuffData.BuffEffectType.MoveBleedImprove, WPGame.Instance.Players[(int)player_type].Wrestler, damage, _secondly, GemType.None, GemModifier.None, GemType.None, AbilityType.None);
    }

    public int ApplyGemModifierEffectBoost(PlayerType player_type, int count, bool _secondly, GemModifier gem_mod)
    {
        // With fewer than two players the count is returned unchanged, because the in-battle
        // lookup reads the defending player slot at index 1 minus the player type.
        if (WPGame.Instance.Players.Length < 2) { return count; }
        return GetWrestlerDamageBoostR15((int)player_type, 1 - (int)player_type, BuffData.BuffEffectType.GemEffectImprove, WPGame.Instance.Players[(int)player_type].Wrestler, count, _secondly, GemType.None, gem_mod, GemType.None, AbilityType.None);
    }

    public int ApplyDestroyGemCount(PlayerType player_type, int count, bool _secondly, GemType gem_type, GemModifier gem_mod = GemModifier.None)
    {
        return GetWrestlerDamageBoostR15((int)player_type, 1 - (int)player_type, BuffData.BuffEffectType.GemDestroy, WPGame.Instance.Players[(int)player_type].Wrestler, count, _secondly, gem_type, gem_mod, GemType.None, AbilityType.None);
    }

    public int ApplyDestroyGemAreaCount(PlayerType player_type, int count, bool _secondly, GemType gem_type, GemModifier gem_mod = GemModifier.None)
    {
        return GetWrestlerDamageBoostR15((int)player_type, 1 - (int)player_type, BuffData.BuffEffectType.GemDestroyArea, WPGame.Instance.Players[(int)player_type].Wrestler, count, _secondly, gem_type, gem_mod, GemType.None, AbilityType.None);
    }

    public int ApplyDestroyGemLineCount(PlayerType player_type, int count, bool _secondly, GemType gem_type, GemModifier gem_mod = GemModifier.None)
    {
        return GetWrestlerDamageBoostR15((int)player_type, 1 - (int)player_type, BuffData.BuffEffectType.GemDestroyLine, WPGame.Instance.Players[(int)player_type].Wrestler, count, _secondly, gem_type, gem_mod, GemType.None, AbilityType.None);
    }

    /// <summary>
    /// Uses the same GemDestroy effect as ApplyDestroyGemCount, so the same buffs scale both
    /// counts.
    /// </summary>
    public int ApplyDestroyRandomGemCount(PlayerType player_type, int count, bool _secondly, GemType gem_type, GemModifier gem_mod = GemModifier.None)
    {
        return GetWrestlerDamageBoostR15((int)player_type, 1 - (int)player_type, BuffData.BuffEffectType.GemDestroy, WPGame.Instance.Players[(int)player_type].Wrestler, count, _secondly, gem_type, gem_mod, GemType.None, AbilityType.None);
    }

    public int ApplyModGemCount(PlayerType player_type, int count, bool _secondly, GemType gem_type, GemModifier gem_mod)
    {
        return GetWrestlerDamageBoostR15((int)player_type, 1 - (int)player_type, BuffData.BuffEffectType.Generate, WPGame.Instance.Players[(int)player_type].Wrestler, 
            count, _secondly, gem_type, gem_mod, GemType.None, AbilityType.None);
    }

    public int ApplyGemDamage(PlayerType player_type, int damage, bool _secondly, GemType gem_type, GemModifier gem_mod)
    {
        return  GetWrestlerDamageBoostR15((int)player_type, 1 - (int)player_type, BuffData.BuffEffectType.GemDamage, WPGame.Instance.Players[(int)player_type].Wrestler, 
            damage, _secondly, gem_type, gem_mod, GemType.None, AbilityType.None);
    }

    public int ApplyModGemAreaCount(PlayerType player_type, int count, bool _secondly, GemType gem_type, GemModifier gem_mod)
    {
        return GetWrestlerDamageBoostR15((int)player_type, 1 - (int)player_type, BuffData.BuffEffectType.GenerateArea, WPGame.Instance.Players[(int)player_type].Wrestler, 
            count, _secondly, gem_type, gem_mod, GemType.None, AbilityType.None);
    }

    public int ApplyModGemLineCount(PlayerType player_type, int count, bool _secondly, GemType gem_type, GemModifier gem_mod)
    {
        return GetWrestlerDamageBoostR15((int)player_type, 1 - (int)player_type, BuffData.BuffEffectType.GenerateLine, WPGame.Instance.Players[(int)player_type].Wrestler, 
            count, _secondly, gem_type, gem_mod, GemType.None, AbilityType.None);
    }

    public int ApplyMoveChargeCount(PlayerType player_type, int count, GemType gem_type)
    {
        return GetWrestlerDamageBoostR15((int)player_type, 1 - (int)player_type, BuffData.BuffEffectType.Charge, WPGame.Instance.Players[(int)player_type].Wrestler, count, false, gem_type, GemModifier.None, GemType.None, AbilityType.None);
    }

    public int ApplySubmissionDamage(PlayerType player_type, int count)
    {
        return GetWrestlerDamageBoostR15((int)player_type, 1 - (int)player_type, BuffData.BuffEffectType.MoveSubmissionDamage, WPGame.Instance.Players[(int)player_type].Wrestler, count, false, GemType.None, GemModifier.None, GemType.None, AbilityType.None);
    }

    public int ApplySubmissionTurn(PlayerType player_type, int count)
    {
        return GetWrestlerDamageBoostR15((int)player_type, 1 - (int)player_type, BuffData.BuffEffectType.MoveSubmissionTurn, WPGame.Instance.Players[(int)player_type].Wrestler, count, false, GemType.None, GemModifier.None, GemType.None, AbilityType.None);
    }

    public int ApplyDropRate(PlayerType player_type, int base_rate, GemType gem_type)
    {
        return GetWrestlerDamageBoostR15((int)player_type, 1 - (int)player_type, BuffData.BuffEffectType.Droprate, WPGame.Instance.Players[(int)player_type].Wrestler, base_rate, false, gem_type, GemModifier.None, GemType.None, AbilityType.None);
    }

    public int ApplyInitialDropRate(PlayerType player_type, int base_rate, GemType gem_type)
    {
        return GetWrestlerDamageBoostR15((int)player_type, 1 - (int)player_type, BuffData.BuffEffectType.StartDroprate, WPGame.Instance.Players[(int)player_type].Wrestler, base_rate, false, gem_type, GemModifier.None, GemType.None, AbilityType.None);
    }

    /// <summary>
    /// The result is raised to at least 1, so debuffs cannot bring gem damage to zero or below. For
    /// example, 3 damage with a net -90% becomes ceil(0.3) = 1, and a negative result is also
    /// clamped to 1.
    /// </summary>
    public float ApplyDamage(PlayerState player, float damage, bool secondly, GemType gem_type = GemType.None, int rps_mod = 0, GemModifier gem_mod = GemModifier.None)
    {
        bool isOpponent = (player.Type == PlayerType.Opponent) ? true : false;
        int dmg = GetWrestlerDamageBoost(player.Wrestler, damage, secondly, gem_type, isOpponent, rps_mod, gem_mod);
        if(dmg < 1) { dmg = 1; }
        return dmg;
    }

    public int ApplyHealth(PlayerType player, int health)
    {
        return GetWrestlerDamageBoostR15((int)player, 1 - (int)player, BuffData.BuffEffectType.Health, WPGame.Instance.Players[(int)player].Wrestler, health, false, GemType.None, GemModifier.None, GemType.None, AbilityType.None);
    }

    /// <summary>
    /// Returns only the extra health, not a total. With hp_max 1000 and a +5% ChanceToRegainHealth
    /// buff, the result is ceil(1050) - 1000 = 50. An injured user wrestler gets 0.
    /// </summary>
    public int GetHealthRegen()
    {
        if(WPGame.Instance.Players[(int)PlayerType.User].Wrestler.IsInjured()) { return 0; }

        int hp_max = (int)WPGame.Instance.Players[(int)PlayerType.User].HP;
        return GetWrestlerDamageBoostR15((int)PlayerType.User, 1-(int)PlayerType.User, BuffData.BuffEffectType.ChanceToRegainHealth, WPGame.Instance.Players[(int)PlayerType.User].Wrestler, 
            hp_max, false, GemType.None, GemModifier.None, GemType.None, AbilityType.None) - hp_max;
    }

    /// <summary>
    /// The base value is 0, so percent buffs contribute nothing (0 × (1 + p)) and only flat
    /// StartCharge values count; a flat 3 yields 3.
    /// </summary>
    public int GetExtraMP(PlayerType player, string charGroupId, GemType gem_color)
    {
        return GetWrestlerDamageBoostR15((int)player, 1 - (int)player, BuffData.BuffEffectType.StartCharge, charGroupId, 0, false, gem_color, GemModifier.None, GemType.None, AbilityType.None);
    }

    public int ApplyAbilityCostReduce(PlayerType player, string charGroupId, int cost)
    {
        return GetWrestlerDamageBoostR15((int)player, 1-(int)player, BuffData.BuffEffectType.MoveCostReduce, charGroupId, cost, false, GemType.None, GemModifier.None, GemType.None, AbilityType.None);
    }

    /// <summary>
    /// Returns the change, not the new cooldown: the boosted value minus _cooldown. A cooldown of 4
    /// with a flat Buff of -1 gives 3 - 4 = -1.
    /// </summary>
    public int GetTagCounterReduce(int _cooldown, PlayerState player)
    {
        return GetWrestlerDamageBoostR15((int)player.Type, 1 - (int)player.Type, BuffData.BuffEffectType.TagCounterReduce, player.Wrestler, _cooldown, false, GemType.None, GemModifier.None, GemType.None, AbilityType.None) - _cooldown;
    }

    /// <summary>
    /// Returns the change in notches. When no wrestler is given, the wrestler in the chosen player
    /// slot is used.
    /// </summary>
    public int GetPinMovementModifier(int notchCount, WrestlerItem _wrestler = null, bool _isOpponent = false)
    {
        PlayerType player_type = _isOpponent ? PlayerType.Opponent : PlayerType.User;
        if (_wrestler == null) { _wrestler = WPGame.Instance.Players[(int)player_type].Wrestler; }
        return GetWrestlerDamageBoostR15((int)player_type, 1 - (int)player_type, BuffData.BuffEffectType.PinBarModifier, _wrestler, notchCount, false, GemType.None, GemModifier.None, GemType.None, AbilityType.None) - notchCount;
    }

    /// <summary>
    /// Adds the first fight card boost matching each ID and silently skips unknown IDs. It returns
    /// early on an empty ID list or a null target list.
    /// </summary>
    public void PopulateFightCardBoosts(List<string> boost_ids, ref List<BoostItem> boostList)
    {
        if(boost_ids.Count == 0 || boostList == null) { return; }

        foreach(var boost_id in boost_ids)
        {
            BoostItem boost = fightcard_boosts.Find(b => b.ID == boost_id);
            if (boost != null) { boostList.Add(boost); }
        }
    }

    /// <summary>
    /// Applies only the wrestler's active trainer buffs to both current and max HP, independent of
    /// the buffs and preview dictionaries. viewOnly reads the CurrentHP property instead of calling
    /// GetCurrentHP(). With 800 of 1000 HP and a +10% Health buff, it yields 880 and 1100. Without
    /// trainer buffs, the raw values are returned.
    /// </summary>
    public void GetWrestlerHealthWithTrainerBuffR15(WrestlerItem _w, out int _hp, out int _hp_max, bool viewOnly = false)
    {
        float new_value = 0f;
        if (viewOnly)
        {
            _hp = (int)_w.CurrentHP;
        }
        else
        {
            _hp = _w.GetCurrentHP();
        }
        _hp_max = _w.HP;
        float hp_f = _hp;
        float hp_max_f = _hp_max;
        List<BuffData> temp_trainer_active_buff = DataManager<TrainerDataManager, TrainerData>.Instance.GetActiveBuff(_w, true);
        if(temp_trainer_active_buff != null && temp_trainer_active_buff.Count > 0)
        {
            GetBoostEffectR15(BuffData.BuffEffectType.Health, temp_trainer_active_buff.ToArray(), hp_f, false, GemType.None, GemModifier.None, GemType.None, AbilityType.None, out new_value);
            _hp = (int)new_value;
            GetBoostEffectR15(BuffData.BuffEffectType.Health, temp_trainer_active_buff.ToArray(), hp_max_f, false, GemType.None, GemModifier.None, GemType.None, AbilityType.None, out new_value);
            _hp_max = (int)new_value;
        }
    }

    /// <summary>
    /// A combined GemDamageAndMoveEffectImprove buff counts for MoveSubmissionDamage, GemDamage and
    /// MoveEffectImprove. Every other buff matches only its exact effect type, so a buff with
    /// Effect None matches only a None target.
    /// </summary>
    public bool IsBuffActive(BuffData _buff, BuffData.BuffEffectType _buff_target)
    {
        switch (_buff.Effect)
        {
            case BuffData.BuffEffectType.GemDamageAndMoveEffectImprove:
                switch (_buff_target)
                {
                    case BuffData.BuffEffectType.MoveSubmissionDamage:
                    case BuffData.BuffEffectType.GemDamage:
                    case BuffData.BuffEffectType.MoveEffectImprove:
                        return true;
                    default:
                        return false;
                }
            default:
                return _buff.Effect == _buff_target;
        }
    }

    /// <summary>
    /// Resolves the wrestler to its SSGroup ID and uses the string overload, which is the key the
    /// buff dictionaries are read by.
    /// </summary>
    public int GetWrestlerDamageBoostR15(int _atk_index, int _def_index, BuffData.BuffEffectType buff_type, WrestlerItem wrestler, float damage, bool _secondly, GemType gem_type = GemType.None, GemModifier gem_mod = GemModifier.None, GemType move_color = GemType.None, AbilityType move_type = AbilityType.None)
    {
        return GetWrestlerDamageBoostR15(_atk_index, _def_index, buff_type, wrestler.Form.SSGroup.ID, damage, _secondly, gem_type, gem_mod, move_color, move_type);
    }

    /// <summary>
    /// Get boosted value of characters.
    /// </summary>
    /// <param name="_atk_index">0 : self, 1 : opponent</param>
    /// <param name="_def_index">0 : self, 1 : opponent</param>
    /// <param name="charGroupId"> Character's group ID</param>
    public int GetWrestlerDamageBoostR15(int _atk_index, int _def_index, BuffData.BuffEffectType buff_type, string charGroupId, float damage, bool _secondly, GemType gem_type = GemType.None, GemModifier gem_mod = GemModifier.None, GemType move_color = GemType.None, AbilityType move_type = AbilityType.None)
    {
        // In battle, the attacker entries come from buffs[_atk_index] under charGroupId. The
        // defender entries come from buffs[_def_index] under whoever is active in the defending
        // player slot, not under a passed ID. Outside battle only the attacker side from
        // preview_buffs is used, so there are no defender debuffs. Any missing data returns
        // ceil(damage).
        Dictionary<string, BuffData> c_temp_attacker = null;
        Dictionary<string, BuffData> c_temp_defender = null;
        string defenderId;

        if (SceneFlowManager.Instance.InBattleScene() == true)
        {
            if (buffs == null) { return Mathf.CeilToInt(damage); }

            if (buffs.Count <= _atk_index || buffs.Count <= _def_index)
            {
                return Mathf.CeilToInt(damage);
            }

            buffs[_atk_index].TryGetValue(charGroupId, out c_temp_attacker);

            defenderId = WPGame.Instance.Players[_def_index].Wrestler.Form.SSGroup.ID;
            buffs[_def_index].TryGetValue(defenderId, out c_temp_defender);
        }

        else
        {
            if(preview_buffs == null || preview_buffs.Count <= _atk_index) { return Mathf.CeilToInt(damage); }

            preview_buffs[_atk_index].TryGetValue(charGroupId, out c_temp_attacker);
        }

        int flatAttackerBoosts = 0;
        int flatDefenderBoosts = 0;
        float scaledAttackerBoosts = 0f;
        float scaledDefenderBoosts = 0f;

        // From the attacker only Buff entries count, and from the defender only Debuff entries.
        // Absolute values are cut to int before summing, so 2.7 adds 2.
        if (c_temp_attacker != null)
        {
            foreach (KeyValuePair<string, BuffData> v in c_temp_attacker)
            {
                if (IsBuffActive(v.Value, buff_type) && v.Value.IsActive(gem_type, gem_mod, move_color, move_type, _secondly))
                {
                    if (v.Value.Type == BuffData.BuffType.Buff)
                    {
                        if (v.Value.ParamType == BuffData.BuffParamType.Absolute)
                        {
                            flatAttackerBoosts += (int)v.Value.Value;
                        }
                        else if (v.Value.ParamType == BuffData.BuffParamType.Percent)
                        {
                            scaledAttackerBoosts += v.Value.Value;
                        }
                    }
                }
            }
        }

        if (c_temp_defender != null)
        {
            foreach (KeyValuePair<string, BuffData> v in c_temp_defender)
            {
                if (IsBuffActive(v.Value, buff_type) && v.Value.IsActive(gem_type, gem_mod, move_color, move_type, _secondly))
                {
                    if (v.Value.Type == BuffData.BuffType.Debuff)
                    {
                        if (v.Value.ParamType == BuffData.BuffParamType.Absolute)
                        {
                            flatDefenderBoosts += (int)v.Value.Value;
                        }
                        else if (v.Value.ParamType == BuffData.BuffParamType.Percent)
                        {
                            scaledDefenderBoosts += v.Value.Value;
                        }
                    }
                }
            }
        }

        // Percent values are fractions. For example, damage 100 with attacker +0.2 and +5 flat
        // against a defender debuff of 0.1 gives 100 × 1.1 + 5 = 115. Percent is applied before
        // flat, and the result is rounded up.
        float damageMod = damage;
        damageMod *= (1f + scaledAttackerBoosts - scaledDefenderBoosts);

        damageMod += (flatAttackerBoosts - flatDefenderBoosts);

        return Mathf.CeilToInt(damageMod);
    }

    /// <summary>
    /// Preview form for one list of buffs. Only Buff entries change _new_damage, and percent
    /// Debuffs on a GemDamage target are returned separately in _defense for the caller. For any
    /// other effect type, _defense stays 0. _new_damage is a float holding a value rounded up to a
    /// whole number.
    /// </summary>
    public void GetBoostPreviewEffectR15(BuffData.BuffEffectType _buff_type, IEnumerable<BuffData> buffs, float damage, bool _secondly, GemType gem_type, GemModifier _gem_mod, GemType move_color, AbilityType move_type, out float _new_damage, out float _defense)
    {
        int flat_damage = 0;
        int flat_defender_debuffs = 0;
        float scaled_damage = 0f;
        _defense = 0f;

        if (buffs != null)
        {
            foreach (BuffData buff in buffs)
            {
                if (IsBuffActive(buff, _buff_type))
                {
                    if (buff.IsActive(gem_type, _gem_mod, move_color, move_type, _secondly))
                    {
                        if (buff.Type == BuffData.BuffType.Buff)
                        {
                            if (buff.ParamType == BuffData.BuffParamType.Absolute)
                            {
                                flat_damage += (int)buff.Value;
                            }
                            else if (buff.ParamType == BuffData.BuffParamType.Percent)
                            {
                                scaled_damage += buff.Value;
                            }
                        }

                        else if (buff.Type == BuffData.BuffType.Debuff)
                        {
                            switch (_buff_type)
                            {
                                case BuffData.BuffEffectType.GemDamage:
                                    if (buff.ParamType == BuffData.BuffParamType.Absolute)
                                    {
                                        flat_defender_debuffs += (int)buff.Value;
                                    }
                                    else if (buff.ParamType == BuffData.BuffParamType.Percent)
                                    {
                                        _defense += buff.Value;
                                    }
                                    break;
                                default:
                                    break;
                            }
                        }
                    }
                }
            }
        }
        float damageMod = (float)(damage);
        damageMod *= (1f + scaled_damage);

        damageMod += flat_damage;

        _new_damage = Mathf.CeilToInt(damageMod);
    }

    /// <summary>
    /// Returns true if any GemDamage or combined-effect entry is active for the given gem,
    /// modifier, color, move type and secondly flag, whether it is a Buff or a Debuff.
    /// </summary>
    public bool IsBoostPreviewActiveLose(IEnumerable<BuffData> buffs, bool _secondly, GemType gem_type, GemModifier _gem_mod, GemType move_color, AbilityType move_type)
    {
        if (buffs != null)
        {
            foreach (BuffData buff in buffs)
            {
                switch (buff.Effect)
                {
                    case BuffData.BuffEffectType.GemDamageAndMoveEffectImprove:
                    case BuffData.BuffEffectType.GemDamage:
                        if (buff.IsActive(gem_type, _gem_mod, move_color, move_type, _secondly))
                        {
                            return true;
                        }
                        break;
                    default:
                        break;
                }
            }
        }

        return false;
    }

    /// <summary>
    /// Buffs and debuffs come in one list; Debuff entries reduce the value only when the target is
    /// GemDamage. For GemDamage, 100 with a +0.3 Buff and a 0.1 Debuff gives ceil(100 × 1.2) = 120.
    /// For Health, the same debuff would be ignored.
    /// </summary>
    public void GetBoostEffectR15(BuffData.BuffEffectType _buff_type, IEnumerable<BuffData> buffs, float damage, bool _secondly, GemType gem_type, GemModifier _gem_mod, GemType _move_color, AbilityType _move_type, out float _new_damage)
    {
        int flat_damage = 0;
        int flat_defender_debuffs = 0;
        float scaled_damage = 0f;
        float scaled_defender_debuffs = 0f;

        if (buffs != null)
        {
            foreach (BuffData buff in buffs)
            {
                if (IsBuffActive(buff, _buff_type))
                {
                    if (buff.IsActive(gem_type, _gem_mod, _move_color, _move_type, _secondly))
                    {
                        if (buff.Type == BuffData.BuffType.Buff)
                        {
                            if (buff.ParamType == BuffData.BuffParamType.Absolute)
                            {
                                flat_damage += (int)buff.Value;
                            }
                            else if (buff.ParamType == BuffData.BuffParamType.Percent)
                            {
                                scaled_damage += buff.Value;
                            }
                        }

                        else if (buff.Type == BuffData.BuffType.Debuff)
                        {
                            switch (_buff_type)
                            {
                                case BuffData.BuffEffectType.GemDamage:
                                    if (buff.ParamType == BuffData.BuffParamType.Absolute)
                                    {
                                        flat_defender_debuffs += (int)buff.Value;
                                    }
                                    else if (buff.ParamType == BuffData.BuffParamType.Percent)
                                    {
                                        scaled_defender_debuffs += buff.Value;
                                    }
                                    break;
                                default:
                                    break;
                            }

                        }
                    }
                }
            }
        }
        float damageMod = (float)(damage);
        damageMod *= (1f + scaled_damage - scaled_defender_debuffs);
        damageMod += (flat_damage - flat_defender_debuffs);

        _new_damage = Mathf.CeilToInt(damageMod);
    }

    /// <summary>
    /// isOpponent only picks the attacker index, with the other index as defender; the effect is
    /// always GemDamage.
    /// </summary>
    public int GetWrestlerDamageBoost(WrestlerItem wrestler, float damage, bool _secondly, GemType gem_type = GemType.None, bool isOpponent = false, int rps_mod = 0, GemModifier gem_mod = GemModifier.None)
    {
        PlayerType player_type = isOpponent ? PlayerType.Opponent : PlayerType.User;
        return GetWrestlerDamageBoostR15((int)player_type, 1 - (int)player_type, BuffData.BuffEffectType.GemDamage, wrestler, damage, _secondly, gem_type, gem_mod, GemType.None, AbilityType.None);
    }

    /// <summary>
    /// useFunction reads HP through GetCurrentHP() instead of the CurrentHP property. With max set,
    /// the boosted maximum is always returned. For a faction feud opponent, current HP is returned
    /// unboosted unless it equals max: at 700 of 1000 the result is 700, and at 1000 of 1000 the
    /// boosted 1000.
    /// </summary>
    public int GetWrestlerHealthBoost(WrestlerItem wrestler, bool max, bool isOpponent, bool useFunction = false)
    {
        int hp = useFunction ? wrestler.GetCurrentHP() : (int)wrestler.CurrentHP;
        
        bool skip = false;
        
        if (isOpponent && wrestler.InFactionFeud)
        {
            // don't show health boosts until the opponent uses the move
            var curHP = hp;
            var maxHP = wrestler.HP;

            skip = curHP == maxHP;
        }
        
        if (max) { hp = wrestler.HP; }

        if (isOpponent && wrestler.InFactionFeud && !max && !skip)
        {
            return hp;
        }
        
        PlayerType player_type = isOpponent ? PlayerType.Opponent : PlayerType.User;

        return GetWrestlerDamageBoostR15((int)player_type, 1 - (int)player_type, BuffData.BuffEffectType.Health, wrestler, hp, false, GemType.None, GemModifier.None, GemType.None, AbilityType.None);
    }

    /// <summary>
    /// Wraps every trophy BoostData in a new BoostItem and appends it; an alliance without a trophy
    /// adds nothing.
    /// </summary>
    public void AddTrophyBoosts(List<BoostItem> boost_list)
    {
        List<BoostData> temp = GetTrophyBoosts();

        foreach (var v in temp)
        {
            boost_list.Add(new BoostItem(v));
        }
    }

    /// <summary>
    /// The trophy comes from the player's alliance, and its trophyBoost string lists boost IDs
    /// separated by ';'. Empty segments and unknown IDs are skipped, so "A;;B;" yields A and B. An
    /// empty trophy ID returns an empty list.
    /// </summary>
    static public List<BoostData> GetTrophyBoosts()
    {
        List<BoostData> temp = new List<BoostData>();

        AllianceData data = Singleton<AllianceManager>.Instance.PlayerAlliance;

        string trophy_id = data.FactionFeudTrophy;

        if (string.IsNullOrEmpty(trophy_id))
        {
            return temp;
        }

        FactionFeudTrophyData trophy_data = DataManager<FactionFeudTrophyDataManager, FactionFeudTrophyData>.Instance.GetData(trophy_id, true);

        string[] trophy_ids = trophy_data.trophyBoost.Split(';');

        foreach (string id in trophy_ids)
        {
            if (!string.IsNullOrEmpty(id))
            {
                BoostData boost_data = DataManager<BoostDataManager, BoostData>.Instance.GetData(id, true);
                if (boost_data != null)
                {
                    temp.Add(boost_data);
                }
            }
        }

        return temp;
    }

    public void AddSkinBoosts(List<BoostItem> boost_list, WrestlerItem wrestler)
    {
        // Skin boosts apply only while DevSkin_Active is set, and at most one skin boost is added
        // per wrestler.
        if (Singleton<UIManager>.Instance.DevSkin_Active)
        {
            string id = DataManager<SkinDataManager, SkinData>.Instance.GetSkinBoostGroupID(wrestler.Form.SSGroup.ID);
            BoostItem boostItem = null;

            if (id != null)
            {
                List<SkinBoostsData> boostsData = DataManager<SkinBoostsDataManager, SkinBoostsData>.Instance.GetBoostsOfGivenBoostGroupID(id);
                // The count includes one for the default skin, so a wrestler with 2 acquired skins
                // counts 3.
                int acquiredSkinCount = wrestler.acquiredSkinIDs.Length + 1; // to account for default skin
                foreach(var boostData in boostsData)
                {
                    // Every tier the count reaches overwrites boostItem, so the last qualifying
                    // tier in list order wins. With tiers [1, 3, 5] and a count of 3, tier 3's
                    // boost is used.
                    if(acquiredSkinCount >= boostData.SkinCount)
                    {
                        boostItem = new BoostItem(DataManager<BoostDataManager, BoostData>.Instance.GetData(boostData.BoostID, true));
                    }
                }
                if(boostItem != null)
                {
                    boost_list.Add(boostItem);
                }
            }
        }
    }

    /// <summary>
    /// Appends the wrestler's persistent buffs as plain boosts, without the Gear source tag or key
    /// prefix that UpdateGearBuffs adds.
    /// </summary>
    public void AddGearBoosts(List<BoostItem> boost_list, WrestlerItem wrestler)
    {
        if (wrestler.PersistentBuffs.Length > 0)
        {
            boost_list.AddRange(wrestler.PersistentBuffs);
        }
    }

    /// <summary>
    /// Returns an empty string when no boost data has this ID.
    /// </summary>
    public string GetBoostNameByID(string ID)
    {
        BoostData data = DataManager<BoostDataManager,BoostData>.Instance.GetData(ID, true);

        if(data == null) { return string.Empty; }

        return data.Name;
    }

    #region Move Calculation Util For Boosts
    /// <summary>
    /// Get OneSK boost multiplier
    /// </summary>
    /// <param name="player">player to receive the OneSK boost</param>
    public float GetPinnedDamageUniversalMultiplier(PlayerState player)
    {
        float damageMultiplier = 1;

        if (player.pinned)
        {
            if (player.HP >= player.MaxHP * MiscParams.HighHealthDamageMultiplierThreshold)
            {
                damageMultiplier = MiscParams.DamageMultiplierHighHealth;
            }
            else if (player.HP >= player.MaxHP * MiscParams.MedHealthDamageMultiplierThreshold)
            {
                damageMultiplier = MiscParams.DamageMultiplierMedHealth;
            }
            else if (player.HP >= player.MaxHP * MiscParams.LowHealthDamageMultiplierThreshold)
            {
                damageMultiplier = MiscParams.DamageMultiplierLowHealth;
            }            
        }

        return damageMultiplier;
    }

    /// <summary>
    /// Get Generic Circle Buff Multiplier (eg: Domination boost)
    /// </summary>
    /// <param name="player">player to receive OneSK boosts</param>
    /// <returns>damage multiplier</returns>
    public float GetPinnedDamageBonusMultiplier(PlayerState player)
    {
        float damageMultiplier = 1f;

        if (player.pinned)
        {
            var currentPinWitnessDamageBonus = player.GetDamageBonusWhilePinned();
            damageMultiplier *= 1 + (currentPinWitnessDamageBonus * 0.01f);
        }

        return damageMultiplier;
    }

    /// <summary>
    /// Get all battle state buffs like pinned, sub, bleed, skip, DoT, etc
    /// </summary>
    /// <param name="player">player to receive buffs</param>
    /// <returns>list of buffs</returns>
    public List<BuffData> GetSpecialBattleStateBuffs(PlayerState player)
    {
        List<BuffData> buffs = new List<BuffData>();

        if (player.pinned)
        {
            // Index 0 is the health-tier multiplier and index 1 the bonus multiplier. Each is
            // shown only when it differs from 1, as a Percent value of multiplier minus 1, so 1.25
            // shows as 0.25.
            for (int i = 0; i < 2; i++)
            {
                var multiplier = i == 0 ? GetPinnedDamageUniversalMultiplier(player) : GetPinnedDamageBonusMultiplier(player);
                if (multiplier != 1)
                {
                    BuffData special = new BuffData();
                    special.Value = multiplier - 1;
                    special.Type = BuffData.BuffType.Buff;
                    special.ParamType = BuffData.BuffParamType.Percent;
                    special.TrainerType = TrainerData.TrainerType.Both;
                    // Effect None keeps these entries from matching any real effect type in
                    // IsBuffActive.
                    special.Effect = BuffData.BuffEffectType.None;
                    var key = i == 0 ? "!!BOOST_DOMINATIONBOOST_DESC" : "!!BOOST_DOMINATION_APPLIED_BONUS_DESC";
                    var desc = LORNETIALocalization.Get(key);
                    special.ReplaceDescription(ref desc);
                    special.Desc = desc;
                    special.DescAI = desc;
                    special.IconName = string.Empty;

                    buffs.Add(special);
                }
            }
        }

        var effects = new List<PlayerState.TurnsLimitedEffect>();
        var buffList = new List<PlayerState.RecurringEffectInfo>();
        var debuffList = new List<PlayerState.RecurringEffectInfo>();
        var statusList = new List<PlayerState.RecurringEffectInfo>();

        foreach (var recurringEffect in player.recurringEffectList)
        {
            switch (StatusDisplayController.GetStackType(recurringEffect.Type))
            {
                case StatusDisplayController.StackType.buff:
                    buffList.Add(recurringEffect);
                    break;
                case StatusDisplayController.StackType.debuff:
                    debuffList.Add(recurringEffect);
                    break;
                case StatusDisplayController.StackType.status:
                    // The player's own SkipNumberOfTurns is left out here; skip effects are
                    // instead taken from the opponent below.
                    if (recurringEffect.Type != "SkipNumberOfTurns")
                    {
                        debuffList.Add(recurringEffect);
                    }
                    break;
            }
        }

        // Display order: damage boosts, recurring buffs, bleeds, recurring debuffs and statuses,
        // then the opponent's skip effects.
        player.damageBoostList.ForEach(e => effects.Add(e));
        effects.AddRange(buffList);
        player.bleedList.ForEach(b => effects.Add(b));
        effects.AddRange(debuffList);
        effects.AddRange(statusList);

        //SKIP of opponent will also affect the current player
        if (!player.pinned && !player.inSubmission)
        {
            PlayerState other_player = WPGame.Instance.Players[1 - (int)player.Type];
            other_player.recurringEffectList.FindAll(e => e.Type == "SkipNumberOfTurns").ForEach(e => effects.Add(e));
        }


        foreach (var v in effects)
        {
            BuffData temp = new BuffData();

            string desc = string.Empty;

            if (v is PlayerState.DamageBoostInfo)
            {
                PlayerState.DamageBoostInfo info = v as PlayerState.DamageBoostInfo;
                desc = StatusDisplayController.GetDamageBoostText(info);
                // A positive boost percent is shown as a Buff; zero or negative is shown as a
                // Debuff.
                temp.Type = info.damageBoostPercent > 0 ? BuffData.BuffType.Buff : BuffData.BuffType.Debuff;
            }
            else if (v is PlayerState.BleedInfo)
            {
                PlayerState.BleedInfo info = v as PlayerState.BleedInfo;
                desc = StatusDisplayController.GetBleedText(info);
                temp.Type = BuffData.BuffType.Debuff;
            }
            else if (v is PlayerState.RecurringEffectInfo)
            {
                PlayerState.RecurringEffectInfo info = v as PlayerState.RecurringEffectInfo;
                desc = StatusDisplayController.GetRecurringDisplayText(info);
                // Only recurring effects whose stack type is buff are shown as Buff; debuff and
                // status types are shown as Debuff. An effect of none of the three handled kinds
                // is added with an empty description.
                temp.Type = StatusDisplayController.GetStackType(info.Type) == StatusDisplayController.StackType.buff ? BuffData.BuffType.Buff : BuffData.BuffType.Debuff;
            }

            temp.Desc = desc;
            temp.DescAI = desc;
            temp.IconName = string.Empty;

            buffs.Add(temp);
        }

        return buffs;
    }
    #endregion

    void Update()
    {

    }
}
