/*
 * Loads quest databases per difficulty, one subclass per JSON file, and answers lookups by ID,
 * league and match type across them. Each manager depends on the loadout, league and gacha weight
 * managers, because QuestData.Populate resolves references into all three. After a file loads,
 * PostLoad appends its database to a shared dictionary and advances the loading difficulty that
 * quests in the next file use for loadout lookups. Test quests can be built on demand for match
 * types that no loaded quest covers.
 */
using MisaFen;
using System.Collections.Generic;
using UnityEngine;
using System.IO;

public abstract class QuestDataManagerBase<T> : DataManager<T, QuestData>
    where T : DataManager<T, QuestData>
{
    /// <summary>
    /// Static fields of a generic base exist once per T. PostLoad writes through the
    /// QuestDataManager instantiation, so every subclass adds to that one dictionary, keyed "0",
    /// "1", "2" in load order.
    /// </summary>
    public static Dictionary<string, Dictionary<string, QuestData>> DataDict = new Dictionary<string, Dictionary<string, QuestData>>();
    /// <summary>
    /// Read by QuestData.Populate for loadout lookups; 0 until the first PostLoad.
    /// </summary>
    public static int LoadingDifficultyType = 0;
    public const int TAG_TEAM_SIZE = 3;

    public int DifficultyType = 0;

    public QuestDataManagerBase()
    {
        // Declares dependencies on the managers whose data Populate looks up.
        AddDependency(DataManager<QuestLoadoutDataManager, QuestLoadoutData>.Instance);
        AddDependency(DataManager<LeagueDataManager, LeagueData>.Instance);
        AddDependency(DataManager<GachaWeightDataManager, GachaWeightTable>.Instance);
    }

    //#######################################
    public QuestData GetDataWithDifficulty(string _id, int _difficulty = 0)
    {
        // Finds the difficulty's database by its decimal string key, then looks up the quest ID;
        // returns null if either is missing.
        Dictionary<string, QuestData> dict = null;
        string temp_difficulty = _difficulty.ToString();
        if (true == DataDict.ContainsKey(temp_difficulty))
        {
            dict = DataDict[temp_difficulty];
        }
        if (null == dict)
        {
            return null;
        }
        if (dict.ContainsKey(_id))
        {
            return dict[_id];
        }
        return null;
    }

    public string GetLeagueNameDictForCircuitToUnlock(string _league_to_unlock)
    {
        // Returns the localized name of the league of the first quest, in database order, that
        // unlocks the given league; book leagues use their book name. Returns null when nothing
        // matches.
        foreach (QuestData questData in GetDatabase())
        {
            if (!string.IsNullOrEmpty(questData.UnlockLeagueID) && questData.UnlockLeagueID == _league_to_unlock && questData.League != null)
            {
                LeagueData leagueData = DataManager<LeagueDataManager, LeagueData>.Instance.GetData(questData.League.ID);
                if (null != leagueData)
                {
                    if (leagueData.IsBook)
                    {
                        return LORNETIALocalization.Get(leagueData.BookName);
                    }
                    else
                    {
                        return LORNETIALocalization.Get(leagueData.Name);
                    }
                }
            }
        }
        return null;
    }

    //#######################################

    protected override void PostLoad()
    {
        // The new key is the dictionary's size before the add, so keys follow load order; for
        // example, the third file to load gets "2". Add throws if that key already exists.
        int dictcount = QuestDataManagerBase<QuestDataManager>.DataDict.Count;
        QuestDataManagerBase<QuestDataManager>.LoadingDifficultyType = DifficultyType + 1;

        // for to have all quest database accessible
        QuestDataManagerBase<QuestDataManager>.DataDict.Add(dictcount.ToString(), base.Database);
    }

    public string GetLeagueNameByQuestID(string ID)
    {
        QuestData qd = GetData(ID);

        if (null == qd)
        {
            return string.Empty;
        }

        // A quest with no league has no league name.
        if (null == qd.League)
        {
            return string.Empty;
        }

        string leagueID = qd.League.ID;
        return DataManager<LeagueDataManager, LeagueData>.Instance.GetLeagueNameByID(leagueID);
    }

    public string GetQuestNumberByQuestID(string ID)
    {
        QuestData qd = GetData(ID);

        if (null == qd)
        {
            return string.Empty;
        }

        return qd.LevelNo;
    }

    public override void Unload()
    {
        base.Unload();
        LoadingDifficultyType = 0;
        DataDict.Clear();
        // Clears the league that QuestData carries over between rows.
        QuestData.ResetLoadingStates();
    }

    public string CreateTestData(XvYMatchType matchType)
    {
        // Builds a quest through PopulateTestData, adds it to this manager's database and returns
        // its generated ID.
        QuestData newQuestData = new QuestData();
        newQuestData.SetParent(this);
        newQuestData.PopulateTestData(matchType);
        AddToDatabase(newQuestData);
        return newQuestData.ID;
    }

    public string FindQuestNameForSpecialMatchType(XvYMatchType matchType, bool createTestDataIfNotFound = true)
    {
        // Makes two passes over all quests. The first accepts a quest with the exact match type, a
        // primary loadout and no negative-AI loadout; the second drops the AI condition. If
        // neither pass finds one, a test quest is created, or null is returned when the flag is
        // false.
        int questCount = GetDataCount();
        int skipDumbAI = 2;  // 0 = look for not-dumb AI opponents; 1 = loop a final time to include Dumb AI

        for (int k = 0; k < skipDumbAI; k++)
        {
            for (int i = 0; i < questCount; i++)
            {
                QuestData q = GetData(i);

                if (q.GetXvYMatchType() == matchType && q.SetLoadout != null)
                {
                    if (k > 0 || q.ContainsDumbAI() == false)
                    {
                        return q.ID;
                    }
                }
            }
        }
        if (createTestDataIfNotFound)
        {
            return CreateTestData(matchType);
        }
        return null;
    }
}

public class QuestDataManager : QuestDataManagerBase<QuestDataManager>
{
    public QuestDataManager()
    {
        DifficultyType = 0;
    }

    protected override string BuildFilePath()
    {
        // Difficulty 0 reads db_Quest.json; the subclasses below read db_Quest_1.json and
        // db_Quest_2.json for difficulties 1 and 2.
        return Path.Combine("Blueprints", "db_Quest.json");
    }
}

public class QuestDataManager_1 : QuestDataManagerBase<QuestDataManager_1>
{
    public QuestDataManager_1()
    {
        DifficultyType = 1;
    }

    protected override string BuildFilePath()
    {
        return Path.Combine("Blueprints", "db_Quest_1.json");
    }
}

public class QuestDataManager_2 : QuestDataManagerBase<QuestDataManager_2>
{
    public QuestDataManager_2()
    {
        DifficultyType = 2;
    }

    protected override string BuildFilePath()
    {
        return Path.Combine("Blueprints", "db_Quest_2.json");
    }
}
