/*
 * Base for records loaded by data managers: each record has an ID and a parent manager, and fills
 * itself from a dictionary through Populate. Helper methods wrap manager lookups and RewardEntry
 * construction, turning ArgumentException into null. Two static row lists, shared by every record
 * type, collect editor error logs. InitErrorLog clears them and adds header rows, so it belongs
 * before a load pass, and SaveErrorLog writes them out as CSV afterwards. Methods marked
 * Conditional("UNITY_EDITOR") have their calls removed from builds without that symbol, along with
 * the evaluation of their arguments.
 */
using System;
using System.Collections.Generic;
using UnityEngine;
using MisaFen;

public abstract class LoadableData : ILoadableData
{
    /// <summary>
    /// Stays null until SetParent is called; GetParentFilePath then returns null.
    /// </summary>
    public IDataManager Parent { get; private set; }
    public string ID { get; protected set; }
    public abstract void Populate(Dictionary<string, object> dict);

    public void SetParent(IDataManager parent)
    {
        Parent = parent;
    }

    private string GetParentFilePath()
    {
        return (Parent == null) ? null : Parent.FilePath;
    }

    [System.Diagnostics.Conditional("UNITY_EDITOR")]
    private static void LogDataError(string srcId, string srcFile, string refId, string refFile)
    {
        string[] row = { srcId, srcFile, refId, refFile };
        rows.Add(row);
    }

    [System.Diagnostics.Conditional("UNITY_EDITOR")]
    private static void LogODBError(string srcId, string srcFile, AssetBundleType bundleType, string assetBundleName)
    {
        // OnDemandBundle is labelled ODB and any other bundle type ODL.
        string type = bundleType == AssetBundleType.OnDemandBundle ? "ODB" : "ODL";

        string[] row = { srcId, srcFile, type, assetBundleName };
        rowsODB.Add(row);
    }

    /// <summary>
    /// Static lists are shared by every LoadableData instance and subclass, so one log covers a
    /// whole load pass.
    /// </summary>
    private static List<String[]> rows = new List<String[]>();
    private static List<String[]> rowsODB = new List<String[]>();

    [System.Diagnostics.Conditional("UNITY_EDITOR")]
    public static void InitErrorLog()
    {
        rows.Clear();
        string[] headerRow = { "SOURCE ID", "SOURCE FILE", "REFERENCE ID", "REFERENCE FILE" };
        rows.Add(headerRow);

        // odb
        rowsODB.Clear();
        string[] headerRowODB = { "SOURCE ID", "SOURCE FILE", "BUNDLE_TYPE", "ASSET_BUNDLE_NAME" };
        rowsODB.Add(headerRowODB);
    }

    [System.Diagnostics.Conditional("UNITY_EDITOR")]
    public static void SaveErrorLog()
    {
        string csvPath = Application.dataPath + "/data_error_log.csv";
        SaveLogToCSV(rows, csvPath);

        csvPath = Application.dataPath + "/data_odb_log.csv";
        SaveLogToCSV(rowsODB, csvPath);
    }

    /// <summary>
    /// Rows are joined with commas as they stand. File.CreateText replaces any existing file, and
    /// WriteLine adds one more line break after the builder's last one.
    /// </summary>
    private static void SaveLogToCSV(List<String[]> rows, string filePath)
    {
        string delimiter = ",";
        System.Text.StringBuilder sb = new System.Text.StringBuilder();

        foreach (string[] row in rows)
        {
            sb.AppendLine(string.Join(delimiter, row));
        }

        System.IO.StreamWriter outStream = System.IO.File.CreateText(filePath);
        outStream.WriteLine(sb);
        outStream.Close();
    }

    /// <summary>
    /// allowNull is passed through to the manager; an ArgumentException from the manager yields the
    /// default, null for these reference types.
    /// </summary>
    public TLoadableData GetData<TDataManager, TLoadableData>(string ID, bool allowNull = false)
        where TDataManager : DataManager<TDataManager, TLoadableData>
        where TLoadableData : LoadableData
    {
        try
        {
            TDataManager manager = DataManager<TDataManager, TLoadableData>.Instance;
            return manager.GetData(ID, allowNull);
        }
        catch (ArgumentException)
        {
            // handled in manager since we don't know if the item will be allowed to be null at this level
            return default(TLoadableData);
        }
    }

    /// <summary>
    /// The manifest is chosen by bundle type, ODB for OnDemandBundle and ODL otherwise; a null
    /// manifest skips the hash check.
    /// </summary>
    public void CheckODB<TDataManager, TLoadableData>(AssetBundleType bundleType, string assetBundleName)
        where TDataManager : DataManager<TDataManager, TLoadableData>
        where TLoadableData : LoadableData
    {
        MisaFen.LORNETIAAssetBundleManager abManager = MisaFen.LORNETIAAssetBundleManager.Instance;

        AssetBundleManifest manifest;
        if (bundleType == AssetBundleType.OnDemandBundle)
            manifest = abManager.GetODBManifest();
        else
            manifest = abManager.GetODLManifest();

        if (manifest != null)
        {
            if (!manifest.GetAssetBundleHash(assetBundleName).isValid)
            {
            }
        }
    }

    /// <summary>
    /// A difficulty larger than the DataDict count returns null without a lookup. Example: with a
    /// count of 3, difficulty 3 is looked up and 4 is not. An ArgumentException from the lookup
    /// also yields null.
    /// </summary>
    public QuestLoadoutData GetQuestData(string ID, int difficulty)
    {
        if (difficulty > QuestLoadoutDataManagerBase<QuestLoadoutDataManager>.DataDict.Count)
        {
            return null;
        }

        try
        {
            return DataManager<QuestLoadoutDataManager, QuestLoadoutData>.Instance.GetDataWithDifficulty(ID, difficulty);
        }
        catch (ArgumentException)
        {
            // handled in manager since we don't know if the item will be allowed to be null at this level
            string parentFilePath;
            switch (difficulty)
            {
                case 1:
                    parentFilePath = DataManager<QuestLoadoutDataManager_1, QuestLoadoutData>.Instance.FilePath;
                    break;
                case 2:
                    parentFilePath = DataManager<QuestLoadoutDataManager_2, QuestLoadoutData>.Instance.FilePath;
                    break;
                default:
                    parentFilePath = DataManager<QuestLoadoutDataManager, QuestLoadoutData>.Instance.FilePath;
                    break;
            }
            return null;
        }
    }

    /// <summary>
    /// Both overloads pass ignoreError through to RewardEntry and return null when its constructor
    /// throws ArgumentException.
    /// </summary>
    public RewardEntry CreateRewardEntry(string reward, string nameOverride = null, string iconOverride = null, int countOverride = -1, bool ignoreError = false)
    {
        try
        {
            return new RewardEntry(reward, nameOverride, iconOverride, countOverride, ignoreError);
        }
        catch (ArgumentException)
        {
            return null;
        }
    }

    /// <summary>
    /// This overload builds the entry from an item id and amount instead of a reward string.
    /// </summary>
    public RewardEntry CreateRewardEntry(string itemId, int amount, int weight = 0, int dropLevel = -1, PosterUsageType _poster_usage=PosterUsageType.None, int balance=0, bool ignoreError = false )
    {
        try
        {
            return new RewardEntry(itemId, amount, weight, dropLevel, _poster_usage, balance, ignoreError);
        }
        catch (ArgumentException)
        {
            return null;
        }
    }

    [System.Diagnostics.Conditional("UNITY_EDITOR")]
    public void LogMissingRequiredField(string columnName)
    {
    }
}
