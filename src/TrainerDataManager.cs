/*
 * Loads trainer rows from a JSON blueprint and turns them into buff lists for wrestlers who act as
 * trainers. The static TrainerBuffs map, keyed by form group ID, is the shared source every lookup
 * reads. A trainer's active buffs are the rows whose talent range contains its talent, each copied
 * into a new BuffData. Higher-level methods build on this to combine buffs across trainers, filter
 * them by trainer-type flags, group them by talent breakpoints for display, or score how useful
 * they are to a trainee. The static comparers fix the sort orders these methods use.
 */
using System;
using System.IO;
using System.Text.RegularExpressions;
using System.Collections.Generic;
using System.Linq;

public class TrainerDataManager : DataManager<TrainerDataManager, TrainerData>
{
    public TrainerDataManager()
    {
        // Both managers are registered through AddDependency before this manager is used.
        AddDependency(DataManager<TrainerBuffDescDataManager, TrainerBuffDescData>.Instance);
        AddDependency(DataManager<CurrencyDataManager, CurrencyData>.Instance);
    }
    
    protected override string BuildFilePath()
    {
        return Path.Combine("Blueprints", "db_Trainer.json");
    }

    /// <summary>
    /// Trainer rows grouped by form group ID; read by every buff lookup and emptied in Unload after
    /// the base unload runs.
    /// </summary>
    public static Dictionary<string, List<TrainerData>> TrainerBuffs = new Dictionary<string, List<TrainerData>>();

    public override void Unload()
    {
        base.Unload();
        TrainerBuffs.Clear();
    }

    /// <summary>
    /// Returns null rather than an empty list when the wrestler is null or has no trainers;
    /// otherwise the combined buffs of all its trainers.
    /// </summary>
    public List<BuffData> GetActiveBuff(WrestlerItem _w, bool sort = true)
    {
        if (_w == null) return null;
        if (_w.Trainers == null) return null;
        if (_w.Trainers.Length <= 0) return null;

        return GetActiveBuffForTrainers(_w.Trainers, sort);
    }

    /// <summary>
    /// Keeps, in their original order, the buffs whose TrainerType shares at least one flag bit
    /// with _type; a null source gives null rather than an empty list.
    /// </summary>
    public List<BuffData> GetFilteredBuff(IEnumerable<BuffData> _origin, TrainerData.TrainerType _type = TrainerData.TrainerType.User)
    {
        List<BuffData> lBuffs = new List<BuffData>();
        if (_origin == null) return null;

        foreach(var buff in _origin)
        {
            if ((buff.TrainerType & _type) > 0)
            {
                lBuffs.Add(buff);
            }
        }

        return lBuffs;
    }

    /// <summary>
    /// Each trainer's buffs are gathered unsorted, and the combined list is sorted once at the end
    /// by descending MinTalent; null trainers are skipped and a null sequence gives an empty list.
    /// </summary>
    public List<BuffData> GetActiveBuffForTrainers(IEnumerable<Trainer> trainers, bool sort = true)
    {
        var _buffData = new List<BuffData>();
        if (trainers != null)
        {
            foreach (var _t in trainers)
            {
                if (_t != null)
                {
                    _buffData.AddRange(GetActiveBuffsAsTrainer(_t, false));
                }
            }
        }

        if (sort)
            _buffData.Sort(CompareBuff);

        return _buffData;
    }

    public List<BuffData> GetActiveBuffAsTrainer(WrestlerItem _w, bool sort = true)
    {
        if (_w == null) return null;

        // Looks up the wrestler's own group at its own talent, treating the wrestler itself as the
        // trainer.
        return GetActiveBuffsAsTrainer(_w.Form.GroupID, _w.Talent, sort);
    }

    /// <summary>
    /// Builds the talent breakpoints at which a group's user-visible buffs change, then lists the
    /// buffs active at each one. Every non-AI row adds its min talent and its max plus one, so rows
    /// 1–4 and 5–9 give points 1, 5 and 10. Each point is queried, filtered by _filter_type, and
    /// kept only if some buff survives, in ascending talent order.
    /// </summary>
    public List<TrainerBuffs> GetTrainerBuffList(WrestlerItem _w, TrainerData.TrainerType _filter_type = TrainerData.TrainerType.User)
    {
        List<TrainerBuffs> retVal = new List<TrainerBuffs>();
        List<TrainerBuffs> lEffectiveBuffs = new List<TrainerBuffs>();

        if (_w == null || _w.Form == null)
        {
            return retVal;
        }

        string key = _w.Form.GroupID;
        if (TrainerBuffs.ContainsKey(key))
        {
            var _buffs = TrainerBuffs[key];
            // Sorts the shared list in place by ascending minTalentScore, so the stored order
            // changes for every other reader too.
            _buffs.Sort(CompareTrainerData);

            foreach (var _buff in _buffs)
            {
                // skip treat as A.I. trainer buff type
                if (_buff.trainerType == TrainerData.TrainerType.AI)
                    continue;

                int talent = _buff.minTalentScore;

                var foundTalent = retVal.Find(m => { return m.Talent == talent; });

                if (foundTalent == null)
                {
                    foundTalent = new TrainerBuffs(talent);
                    retVal.Add(foundTalent);
                }

                // The first talent past this row's range is where its buff stops; a max of
                // int.MaxValue has no such point, so it stays int.MaxValue and the check below
                // does not add it.
                talent = _buff.maxTalentScore;
                if (talent < int.MaxValue)
                    talent += 1;

                foundTalent = retVal.Find(m => { return m.Talent == talent; });

                if (foundTalent == null && talent < int.MaxValue)
                {
                    foundTalent = new TrainerBuffs(talent);
                    retVal.Add(foundTalent);
                }
            }

            // Ascending talent, so the breakpoints are listed from low to high.
            retVal.Sort(CompareTrainerBuffs);

            foreach (var _check_talent in retVal)
            {
                // Each breakpoint is looked up like a trainer of that talent, so it lists every
                // row whose range contains it, not only the rows that start there.
                var _list = DataManager<TrainerDataManager, TrainerData>.Instance.GetActiveBuffsAsTrainer(key, _check_talent.Talent);
                _list = DataManager<TrainerDataManager, TrainerData>.Instance.GetFilteredBuff(_list, _filter_type);
                
                if (_list.Count > 0)
                {
                    _list.Sort(CompareBuff);
                    _check_talent.Buffs.AddRange(_list);

                    lEffectiveBuffs.Add(_check_talent);
                }
            }
        }

        return lEffectiveBuffs;
    }

    /// <summary>
    /// Inclusive range test: a row with min 3 and max 6 applies at talents 3 through 6. Each match
    /// becomes a new BuffData built from the row, and an unknown group gives an empty list.
    /// </summary>
    public List<BuffData> GetActiveBuffsAsTrainer(string groupID, int talent, bool sort = true)
    {
        List<BuffData> lRetVal = new List<BuffData>();

        if (TrainerBuffs.ContainsKey(groupID))
        {
            foreach (var _buff in TrainerBuffs[groupID])
            {
                if (talent >= _buff.minTalentScore && talent <= _buff.maxTalentScore)
                {
                    lRetVal.Add(new BuffData(_buff));
                }
            }
        }

        if (sort)
            lRetVal.Sort(CompareBuff);

        return lRetVal;
    }

    /// <summary>
    /// Uses the trainer wrestler's group with the talent stored on the Trainer, then stamps the
    /// wrestler's rarity on each result; the results are new objects built by the group overload.
    /// </summary>
    public List<BuffData> GetActiveBuffsAsTrainer(Trainer _t, bool sort = true)
    {
        var _trainer = _t.wrestler;
        var retVal = new List<BuffData>();

        if (_trainer != null)
        {
            retVal = GetActiveBuffsAsTrainer(_trainer.Form.GroupID, _t.talent, sort);

            foreach (var b in retVal)
            {
                b.TrainerRarity = _trainer.Form.Rarity;
            }
        }

        return retVal;
    }

    /// <summary>
    /// Gives 1 if any of the trainer's user buffs at its current talent would help the trainee,
    /// else 0; every branch yields 0 or 1 and the highest wins. The listed effects always score 1,
    /// StartCharge needs an unlocked innate card of the buff's gem, and move-related effects use
    /// the card preview check.
    /// </summary>
    public float GetBuffEffectiveness(WrestlerItem _w_trainer, WrestlerItem _w_trainee)
    {
        float fRetVal = 0.0f;

        if (_w_trainer != null)
        {
            var list_all = DataManager<TrainerDataManager, TrainerData>.Instance.GetActiveBuffsAsTrainer(_w_trainer.Form.GroupID, _w_trainer.Talent);
            var list_user = DataManager<TrainerDataManager, TrainerData>.Instance.GetFilteredBuff(list_all, TrainerData.TrainerType.User);

            foreach (var _buff in list_user)
            {
                // Once a buff has scored 1 nothing can raise the result, so the remaining buffs
                // are passed over.
                if (fRetVal >= 1.0f) continue;

                float effective = 0.0f;

                switch(_buff.Effect)
                {
                    case BuffData.BuffEffectType.StartCharge:

                        for (int i = 0; i < _w_trainee.InnateCards.Length; ++i)
                        {
                            var _card = _w_trainee.InnateCards[i];
                            if (_card == null) continue;
                            if (!_w_trainee.IsInnateCardUnlocked(_card)) continue;

                            if (_card.Form.CType == _buff.Gem)
                            {
                                effective = 1.0f;
                            }
                        }

                        break;

                    case BuffData.BuffEffectType.Health:
                    case BuffData.BuffEffectType.Droprate:
                    case BuffData.BuffEffectType.StartDroprate:
                    case BuffData.BuffEffectType.PinBarModifier:
                    case BuffData.BuffEffectType.TagCounterReduce:
                    case BuffData.BuffEffectType.ChanceToRegainHealth:
                    case BuffData.BuffEffectType.DangerPinBarModifier:

                        effective = 1.0f;
                        break;

                    case BuffData.BuffEffectType.GemDamage:
                    case BuffData.BuffEffectType.GemDamageAndMoveEffectImprove:

                        if (_buff.Type == BuffData.BuffType.Debuff)
                        {
                            effective = 1.0f;
                        }
                        else
                        {
                            // A gem-less damage buff applies to moves in general, so the cards are
                            // checked for a raised preview, first normally and then with
                            // _check_lose set if the first pass found nothing.
                            if (_buff.Gem == GemType.None)
                            {
                                effective = GetMoveBuffEffectiveness(_w_trainee, list_user.ToArray());
                                
                                if (effective <= 0.0f)
                                {
                                    effective = GetMoveBuffEffectiveness(_w_trainee, list_user.ToArray(), true);
                                }
                            }
                            else
                            {
                                effective = 1.0f;
                            }
                        }

                        break;

                    default:

                        effective = GetMoveBuffEffectiveness(_w_trainee, list_user.ToArray());

                        break;
                }

                if (effective > fRetVal)
                {
                    fRetVal = effective;
                }
            }
        }

        return fRetVal;
    }

    /// <summary>
    /// Returns 1 when the list holds any debuff, or when the description preview of any unlocked
    /// innate card, rendered with these buffs, reports UP; otherwise 0. The rendered text is
    /// discarded and only the out state is used.
    /// </summary>
    float GetMoveBuffEffectiveness(WrestlerItem _w, BuffData[] _list, bool _check_lose = false)
    {
        float retVal = 0f;

        if (_w == null)
            return retVal;

        foreach (var _look_deubff in _list)
        {
            if (_look_deubff.Type == BuffData.BuffType.Debuff)
            {
                return 1.0f;
            }
        }

        for (int i = 0; i < _w.InnateCards.Length; ++i)
        {
            float effective = 0.0f;

            var _card = _w.InnateCards[i];
            if (_card == null) continue;
            if (!_w.IsInnateCardUnlocked(_card)) continue;

            AbilityItem.AbilityPreviewState state = AbilityItem.AbilityPreviewState.NO_CHANGE;

            _card.ReplaceTokens(
                _card.Form.triggerScriptData.Description,
                null,
                _list,
                "#00FF00FF",
                "#FF0000FF",
                out state,
                null,
                _check_lose
                );

            if (state == AbilityItem.AbilityPreviewState.UP)
            {
                effective = 1.0f;
            }

            if (effective > retVal)
            {
                retVal = effective;
            }
        }

        return retVal;
    }

    /// <summary>
    /// Orders by MinTalent descending, so min talents 2 and 5 put 5 first; equal values compare as
    /// 0, so List.Sort gives them no fixed order.
    /// </summary>
    public static int CompareBuff(BuffData i1, BuffData i2)
    {
        int iRetVal = 1;
        int i1_talent = i1.MinTalent;
        int i2_talent = i2.MinTalent;

        if (i1_talent > i2_talent)
        {
            iRetVal = -1;
        }
        else if (i1_talent < i2_talent)
        {
            iRetVal = 1;
        }
        else
        {
            iRetVal = 0;
        }

        return iRetVal;
    }

    /// <summary>
    /// Same key as CompareBuff but ascending.
    /// </summary>
    public static int CompareBuffReverse(BuffData i1, BuffData i2)
    {
        int iRetVal = 1;
        int i1_talent = i1.MinTalent;
        int i2_talent = i2.MinTalent;

        if (i1_talent > i2_talent)
        {
            iRetVal = 1;
        }
        else if (i1_talent < i2_talent)
        {
            iRetVal = -1;
        }
        else
        {
            iRetVal = 0;
        }

        return iRetVal;
    }

    /// <summary>
    /// Ascending by breakpoint Talent.
    /// </summary>
    public static int CompareTrainerBuffs(TrainerBuffs i1, TrainerBuffs i2)
    {
        int iRetVal = 1;
        int i1_talent = i1.Talent;
        int i2_talent = i2.Talent;

        if (i1_talent > i2_talent)
        {
            iRetVal = 1;
        }
        else if (i1_talent < i2_talent)
        {
            iRetVal = -1;
        }
        else
        {
            iRetVal = 0;
        }

        return iRetVal;
    }

    /// <summary>
    /// Ascending by minTalentScore.
    /// </summary>
    public static int CompareTrainerData(TrainerData i1, TrainerData i2)
    {
        int iRetVal = 1;
        int i1_talent = i1.minTalentScore;
        int i2_talent = i2.minTalentScore;

        if (i1_talent > i2_talent)
        {
            iRetVal = 1;
        }
        else if (i1_talent < i2_talent)
        {
            iRetVal = -1;
        }
        else
        {
            iRetVal = 0;
        }

        return iRetVal;
    }

    /// <summary>
    /// Reads a requirement of the form "Trainer:N" and returns N, so "Trainer:3" gives 3. Null,
    /// empty, other prefixes and strings with more than one colon give -1, and a non-numeric N
    /// makes int.Parse throw a FormatException.
    /// </summary>
    public static int GetRequiredTrainerCountForMatch(string _req)
    {
        int retVal = -1;

        if (!string.IsNullOrEmpty(_req))
        {
            if (Regex.IsMatch(_req, "^Trainer:"))
            {
                string[] _items = _req.Split(new char[] { ':' });
                if (_items.Length == 2)
                {
                    retVal = int.Parse(_items[1]);
                }
            }
        }

        return retVal;
    }
}
