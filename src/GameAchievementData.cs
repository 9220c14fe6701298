/*
 * Describes one achievement, filled from a string-keyed data dictionary by Populate, which sets
 * defaults, reads plain values, parses enum names and splits the delimited condition and reward
 * strings. Once the Condition is known, achievements of the Currency, LeagueProgress or
 * Roster_Size kind register themselves with the GameAchievementDataDataManager singleton. Achieved
 * is the only property other code can set after loading.
 */
using System;
using System.Collections.Generic;
using MisaFen;

public class GameAchievementData : LoadableData
{
    public GameAchievementData()
    {
    }

    public int Order {
        get;
        private set;
    }

    public string Title {
        get;
        private set;
    }

    public string Description {
        get;
        private set;
    }

    public AchievementConditionType Condition {
        get;
        private set;
    }

    public AchievementCategoryType Category {
        get;
        private set;
    }

    public string ConditionString {
        get;
        private set;
    }

    public int ConditionCount {
        get;
        private set;
    }

    public int Points {
        get;
        private set;
    }

    public bool Accumulate {
        get;
        private set;
    }

    public bool Hidden {
        get;
        private set;
    }

    public bool Achieved {
        get;
        set;
    }

    public string AchievementID_iOS {
        get;
        private set;
    }

    public string AchievementID_Google {
        get;
        private set;
    }

    public string AchievementID_GoogleDev {
        get;
        private set;
    }

    public string AchievementType {
        get;
        private set;
    }

    public string AchievementTextureName {
        get;
        private set;
    }

    public string[] ConditionArgs {
        get;
        private set;
    }

    /// <summary>
    /// A public field rather than a property; it is only assigned when the Rewards string is
    /// non-empty, so an achievement without rewards leaves it null.
    /// </summary>
    public string[] RewardList;

    public AchievementResetType ResetType {
        get;
        private set;
    }

    public override void Populate(Dictionary<string, object> dict)
    {
        //Load a few values early on so we aren't modifying anything in the players
        //system while filling it
        Achieved = false;

        //Load our basic data
        ID = TFUtils.LoadString(dict, "ID", string.Empty);
        Order = TFUtils.LoadInt(dict, "Order", 0);
        Title = TFUtils.LoadString(dict, "Title", string.Empty);
        Description = TFUtils.LoadString(dict, "Desc", string.Empty);

        // A missing ConditionCount defaults to int.MaxValue rather than 0.
        ConditionCount = TFUtils.LoadInt(dict, "ConditionCount", int.MaxValue);
        Accumulate = TFUtils.LoadBool(dict, "Accumulate", true);

        AchievementID_iOS = TFUtils.LoadString(dict, "AchievementID_iOS", string.Empty);
        AchievementID_Google = TFUtils.LoadString(dict, "AchievementID_Google", string.Empty);
        AchievementID_GoogleDev = TFUtils.LoadString(dict, "AchievementID_GoogleDev", string.Empty);
        AchievementType = TFUtils.LoadString(dict, "AchievementType", string.Empty);
        AchievementTextureName = TFUtils.LoadString(dict, "Texture", string.Empty);

        Points = TFUtils.LoadInt(dict, "Points", 0);
        // Hidden defaults to true, so an achievement is hidden unless the data says otherwise.
        Hidden = TFUtils.LoadBool(dict, "Hidden", true);

        ResetType = AchievementResetType.Never;
        string resetTypeName = TFUtils.LoadString(dict, "ResetType", string.Empty);
        if (!string.IsNullOrEmpty(resetTypeName))
        {
            // Enum.Parse is case-sensitive and throws for a name that is not in the enum, which
            // stops Populate before the condition, category and rewards are loaded.
            ResetType = (AchievementResetType)Enum.Parse(typeof(AchievementResetType), resetTypeName);
        }

        //Load Condition and Args
        Condition = AchievementConditionType.None;
        ConditionString = TFUtils.LoadString(dict, "Condition", string.Empty);
        if (!string.IsNullOrEmpty(ConditionString))
        {
            // For example "Currency:Gold,5" gives Condition Currency and ConditionArgs ["Gold",
            // "5"]; any text after a second colon is ignored.
            string[] splits = ConditionString.Split(':');
            Condition = (AchievementConditionType)Enum.Parse(typeof(AchievementConditionType), splits[0]);
            // Without a colon ConditionArgs is not assigned, so callers may find it null.
            if (splits.Length > 1)
                ConditionArgs = splits[1].Split(',');
        }

        //Load Category
        Category = AchievementCategoryType.OSAchievement;
        string categoryName = TFUtils.LoadString(dict, "AchievementCategory", string.Empty);
        if (!string.IsNullOrEmpty(categoryName))
        {
            Category = (AchievementCategoryType)Enum.Parse(typeof(AchievementCategoryType), categoryName);
        }

        //Reward List
        string rewards = TFUtils.LoadString(dict, "Rewards", string.Empty);
        if (!string.IsNullOrEmpty(rewards))
        {
            // Splits on commas only, without trimming, so "a, b" yields "a" and " b".
            RewardList = rewards.Split(',');
        }
        //Load Item Information
        if (Condition == AchievementConditionType.Currency)
        {
            // Registration comes last so the manager receives a fully populated object;
            // achievements with other conditions are not registered here.
            DataManager<GameAchievementDataDataManager, GameAchievementData>.Instance.AddCurrencyAchievement(this);
        }
        else if (Condition == AchievementConditionType.LeagueProgress)
        {
            DataManager<GameAchievementDataDataManager, GameAchievementData>.Instance.AddLeagueProgressAchievement(this);
        }
        else if (Condition == AchievementConditionType.Roster_Size)
        {
            DataManager<GameAchievementDataDataManager, GameAchievementData>.Instance.AddRosterSizeAchievement(this);
        }
    }
}
