/*
 * Parses a comma-separated unlock string for a wrestler item and evaluates it. Each comma piece is
 * split on ':'. A piece with a keyword and a number (level, gear, rarity, plevel) compares that
 * requirement against the item or against the player's rank level. A piece without a colon names
 * an SSGroupData that the item's form must belong to. The constructor stores the split pieces and
 * resolves the group once, so the IsUnlocked overloads need no further lookups, while
 * GetConditionDict and GetConditionText split Data again themselves.
 */
using System.Collections.Generic;
using UnityEngine;
using MisaFen;


public class UnlockCondition
{
    public string Data { get; private set; }
    /// <summary>
    /// An empty Data leaves conditions empty, which makes both IsUnlocked overloads return true.
    /// </summary>
    public UnlockCondition(LoadableData parent, string _data)
    {
        Data = _data;

        List<string[]> tempConditions = new List<string[]>();

        string[] condArgs = Data.Split(arg_separator);

        if (!string.IsNullOrEmpty(Data) && condArgs.Length > 0)
        {
            for (int condId = 0; condId < condArgs.Length; ++condId)
            {
                string condStr = condArgs[condId].Trim();
                string[] testCondition = condStr.Split(param_separator);


                tempConditions.Add(testCondition);

                if (testCondition.Length < 2)
                {
                    // The lookup uses the whole trimmed piece. With several colonless pieces, each
                    // lookup overwrites groupCondition, so every group piece is later checked
                    // against the last one resolved.
                    groupCondition = parent.GetData<SSGroupDataManager, SSGroupData>(condStr, false);
                }
            }
        }
        conditions = tempConditions.ToArray();       
    }
    
    /// <summary>
    /// Every piece must pass. For "level:10,gear:2" and an item at level 12 with gear 1, the level
    /// check passes, then 2 &gt; 1 returns false. An unknown keyword fails the whole check, and a
    /// requirement that does not parse as an int becomes 0.
    /// </summary>
    public bool IsUnlocked(WrestlerItem _ji)
    {
        if (conditions.Length <= 0)
        {
            return true;
        }

        for (int i = 0; i < conditions.Length; ++i)
        {
            string[] conditionArgs = conditions[i];
            // A group piece fails when its group was not found or when the item's form has a
            // different GroupID.
            if(conditionArgs.Length < 2)
            {
                // these are group statements
                if(groupCondition == null)
                {
                    return false;
                }               

                if(groupCondition.ID != _ji.Form.GroupID)
                {
                    return false;
                }               
            }
            else
            {
                string condition = conditionArgs[0].ToLower();
                int requirement = 0;
                int.TryParse(conditionArgs[1], out requirement);
                switch (condition)
                {
                    case "level":
                        if (requirement > _ji.Level)
                        {
                            return false;
                        }
                        break;
                    case "gear":
                        if (requirement > _ji.GearLevel)
                        {
                            return false;
                        }
                        break;
                    case "rarity":
                        if (requirement > _ji.Form.Rarity)
                        {
                            return false;
                        }
                        break;
                    case "plevel":
                        // plevel is checked against the player's saved rank level, not against the
                        // item passed in.
                        if (requirement > PlayerInfoScript.Instance.SaveData.PlayerData.RankXpLevelData.mCurrentLevel)
                        {
                            return false;
                        }
                        break;
                    default:
                        return false;
                }
            }
        }

        return true;
    }

    /// <summary>
    /// Test if one single part of unlock condition is satisfied (e.g. rarity, plevel, ...)
    /// </summary>
    public bool IsUnlocked(WrestlerItem _ji, string unlockCondition)
    {
        // Unlike the first overload, this returns true as soon as one piece with the given keyword
        // is met, and false if none is. Pieces with other keywords are skipped, but group pieces
        // are still enforced. Pieces are lower-cased before the comparison, so unlockCondition
        // must be lower case to match anything. For example, with "level:10,rarity:3" and keyword
        // "rarity", an item with rarity 4 returns true even at level 5.
        if (conditions.Length <= 0)
        {
            return true;
        }

        for (int i = 0; i < conditions.Length; ++i)
        {
            string[] conditionArgs = conditions[i];
            if (conditionArgs.Length < 2)
            {
                // these are group statements
                if (groupCondition == null)
                {
                    return false;
                }

                if (groupCondition.ID != _ji.Form.GroupID)
                {
                    return false;
                }
            }
            else
            {
                string condition = conditionArgs[0].ToLower();
                if (condition != unlockCondition)
                {
                    continue;
                }
                int requirement = 0;
                int.TryParse(conditionArgs[1], out requirement);
                switch (condition)
                {
                    case "level":
                        if (requirement <= _ji.Level)
                        {
                            return true;
                        }
                        break;
                    case "gear":
                        if (requirement <= _ji.GearLevel)
                        {
                            return true;
                        }
                        break;
                    case "rarity":
                        if (requirement <= _ji.Form.Rarity)
                        {
                            return true;
                        }
                        break;
                    case "plevel":
                        if (requirement <= PlayerInfoScript.Instance.SaveData.PlayerData.RankXpLevelData.mCurrentLevel)
                        {
                            return true;
                        }
                        break;
                    // Reached only when unlockCondition matches a keyword this switch does not
                    // handle.
                    default:
                        return false;
                }
            }
        }

        return false;
    }


    /// <summary>
    /// Maps each lower-cased keyword to its requirement, for example "level:10,gear:2" gives level
    /// to 10 and gear to 2. Colonless group pieces are left out, unknown keywords are kept, and a
    /// repeated keyword makes Dictionary.Add throw.
    /// </summary>
    public Dictionary<string, object> GetConditionDict()
    {
        var dict = new Dictionary<string, object>();
        var condArgs = Data.Split(arg_separator);
        foreach (string str in condArgs)
        {
            string condStr = str.Trim();
            string[] testCondition = condStr.Split(param_separator);
            if (testCondition.Length >= 2)
            {
                string condition = testCondition[0].ToLower();
                int requirement;
                int.TryParse(testCondition[1], out requirement);
                dict.Add(condition, requirement);
            }
        }

        return dict;
    }

    /// <summary>
    /// Joins a localized label plus the number for each known keyword, with " &amp; " between
    /// parts. Group pieces and unknown keywords add nothing. For "level:10,plevel:5" the result is
    /// the level label followed by 10, then " &amp; ", then the player-level label followed by 5.
    /// </summary>
    public string GetConditionText()
    {
        string[] condArgs = Data.Split(arg_separator);
        string retVal = string.Empty;
        if (condArgs.Length <= 0)
        {
            return retVal;
        }

        // Counts the parts appended so far so that the separator goes only between parts, never at
        // the start.
        int argsCount = 0;
        retVal = string.Empty;

        for (int i = 0; i < condArgs.Length; ++i)
        {
            string condStr = condArgs[i].Trim();
            string[] conditionArgs = condStr.Split(param_separator);
            if (conditionArgs.Length >= 2)
            {
                string condition = conditionArgs[0].ToLower();
                int requirement = 0;
                int.TryParse(conditionArgs[1], out requirement);

                switch (condition)
                {
                    case "level":
                        {
                            if (argsCount > 0)
                            {
                                retVal += " & ";
                            }
                            retVal += LORNETIALocalization.Get("!!MOVES_REQ_JAEGER_LEVEL") + requirement;
                            argsCount++;
                        }
                        break;
                    case "gear":
                        {
                            if (argsCount > 0)
                            {
                                retVal += " & ";
                            }
                            retVal += LORNETIALocalization.Get("!!MOVES_REQ_GEAR_LEVEL") + requirement;
                            argsCount++;
                        }
                        break;
                    case "rarity":
                        {
                            if (argsCount > 0)
                            {
                                retVal += " & ";
                            }
                            retVal += LORNETIALocalization.Get("!!MOVES_REQ_JAEGER_RARITY") + requirement;
                            argsCount++;
                        }
                        break;
                    case "plevel":
                        {
                            if (argsCount > 0)
                            {
                                retVal += " & ";
                            }
                            retVal += LORNETIALocalization.Get("!!MOVES_REQ_PLAYER_LEVEL") + requirement;
                            argsCount++;
                        }
                        break;
                    default:
                        break;
                }
            }
        }

        return retVal;
    }

    /// <summary>
    /// One array per comma piece in Data order, holding that piece's ':' split, including colonless
    /// group pieces.
    /// </summary>
    private string[][] conditions;
    /// <summary>
    /// The group resolved in the constructor. It stays null when no colonless piece exists or when
    /// the lookup finds nothing.
    /// </summary>
    private SSGroupData groupCondition;
    private static char[] arg_separator = new char[] { ',' };
    private static char[] param_separator = new char[] { ':' };
}
