using System;
using System.Collections;
using System.Collections.Generic;
using UnityEngine;
using MisaFen;

/// <summary>
/// Base of every blueprint table: one instance per manager type, rows keyed by ID (Database) and
/// kept in file order (DatabaseArray).
/// Load reads the JSON array named by FilePath from the session's blueprint zip, or, when the zip
/// has no such entry and AllowedToUseLocalJSON is set, from the local data files
/// (TFUtils.GetJsonFileContent). Each array element is one row object, handed to ParseRows.
/// </summary>
public abstract class DataManager<TSelf, TData> : IDataManager
    where TSelf : DataManager<TSelf, TData>
    where TData : LoadableData
{
    private static TSelf the_instance = null;

    public Dictionary<string, TData> Database = new Dictionary<string, TData>();
    public List<TData> DatabaseArray = new List<TData>();

    /// <summary>
    /// When false the table must come from the session's blueprint zip; a local file is not used.
    /// </summary>
    protected bool AllowedToUseLocalJSON = true;

    private List<IDataManager> mDependencies = new List<IDataManager>();
    private string mFilePath = null;

    /// <summary>
    /// Created on first use; a manager's constructor may already register its dependencies.
    /// </summary>
    public static TSelf Instance
    {
        get
        {
            if (the_instance == null)
            {
                the_instance = (TSelf)Activator.CreateInstance(typeof(TSelf), true);
            }
            return the_instance;
        }
    }

    public static bool HasInstance { get { return the_instance != null; } }

    public bool IsLoaded { get; private set; }

    public string FilePath
    {
        get
        {
            if (mFilePath == null)
            {
                mFilePath = BuildFilePath();
            }
            return mFilePath;
        }
    }

    public List<IDataManager> Dependencies { get { return mDependencies; } }

    /// <summary>
    /// Blueprint path relative to the data root, e.g. Path.Combine("Blueprints", "db_X.json").
    /// </summary>
    protected abstract string BuildFilePath();

    public void AddDependency(IDataManager manager)
    {
        if (manager != null && manager != this && !mDependencies.Contains(manager))
        {
            mDependencies.Add(manager);
        }
    }

    /// <summary>
    /// Returns the row with this ID. A missing row gives null; unless allowNull is set it is
    /// reported (printNoBlueprint), and a null ID throws ArgumentNullException.
    /// lowercaseFallback also accepts an ID that differs only in case.
    /// </summary>
    public TData GetData(string id, bool allowNull = false, bool printNoBlueprint = true, bool lowercaseFallback = false)
    {
        TData data;
        if (id != null && Database.TryGetValue(id, out data))
        {
            return data;
        }
        if (id != null && lowercaseFallback)
        {
            foreach (KeyValuePair<string, TData> pair in Database)
            {
                if (string.Equals(pair.Key, id, StringComparison.OrdinalIgnoreCase))
                {
                    return pair.Value;
                }
            }
        }
        if (!allowNull)
        {
            if (id == null)
            {
                throw new ArgumentNullException("id", GetType().Name + ".GetData: null ID");
            }
            if (printNoBlueprint)
            {
                Debug.LogWarning(GetType().Name + ": no blueprint row '" + id + "' in " + FilePath);
            }
        }
        return null;
    }

    /// <summary>
    /// Row by position in file order; null when out of range.
    /// </summary>
    public TData GetData(int index)
    {
        if (index < 0 || index >= DatabaseArray.Count)
        {
            return null;
        }
        return DatabaseArray[index];
    }

    public List<TData> GetDatabase()
    {
        return DatabaseArray;
    }

    public int GetDataCount()
    {
        return DatabaseArray.Count;
    }

    public bool ContainsKey(string id)
    {
        return id != null && Database.ContainsKey(id);
    }

    public TData Find(Predicate<TData> match)
    {
        return DatabaseArray.Find(match);
    }

    public int GetIndex(TData data)
    {
        return DatabaseArray.IndexOf(data);
    }

    /// <summary>
    /// Populates the row from its JSON object, adds it and calls OnDataAdded.
    /// </summary>
    protected void AddToDatabase(TData data, Dictionary<string, object> dict)
    {
        data.SetParent(this);
        data.Populate(dict);
        AddToDatabase(data);
        OnDataAdded(data, dict);
    }

    /// <summary>
    /// Runs for each row added from its JSON object, after it is in the table.
    /// </summary>
    protected virtual void OnDataAdded(TData data, Dictionary<string, object> dict)
    {
    }

    /// <summary>
    /// Adds a row already filled. A row whose ID is already present replaces the earlier one in
    /// place; a row without ID is kept in DatabaseArray only.
    /// </summary>
    protected void AddToDatabase(TData data)
    {
        if (data.Parent == null)
        {
            data.SetParent(this);
        }
        if (data.ID == null)
        {
            DatabaseArray.Add(data);
            return;
        }
        TData existing;
        if (Database.TryGetValue(data.ID, out existing))
        {
            int index = DatabaseArray.IndexOf(existing);
            if (index >= 0)
            {
                DatabaseArray[index] = data;
            }
            else
            {
                DatabaseArray.Add(data);
            }
        }
        else
        {
            DatabaseArray.Add(data);
        }
        Database[data.ID] = data;
    }

    /// <summary>
    /// Reads the blueprint and fills the table once; a loaded manager must be unloaded before it
    /// reads again.
    /// </summary>
    public IEnumerator Load()
    {
        if (IsLoaded)
        {
            yield break;
        }

        List<object> rows = ReadRows();
        if (rows == null)
        {
            Debug.LogWarning(GetType().Name + ": no blueprint at " + FilePath + ", table stays empty");
            rows = new List<object>();
        }
        ParseRows(rows);
        PostLoad();
        IsLoaded = true;
    }

    /// <summary>
    /// The JSON array of FilePath: the session's blueprint zip first, then (if allowed) the local
    /// data files.
    /// </summary>
    private List<object> ReadRows()
    {
        List<object> rows = null;
        if (Singleton<SessionManager>.HasInstance)
        {
            rows = SessionManager.Instance.GetJsonAssetFromZip<List<object>>(FilePath);
        }
        if (rows == null && AllowedToUseLocalJSON)
        {
            string json = TFUtils.GetJsonFileContent(FilePath);
            if (!string.IsNullOrEmpty(json))
            {
                rows = MiniJSON.Json.Deserialize(json) as List<object>;
            }
        }
        return rows;
    }

    /// <summary>
    /// Default: one TData per row object, created with its parameterless constructor.
    /// </summary>
    protected virtual void ParseRows(List<object> jlist)
    {
        foreach (object row in jlist)
        {
            Dictionary<string, object> dict = row as Dictionary<string, object>;
            if (dict == null)
            {
                continue;
            }
            TData data = (TData)Activator.CreateInstance(typeof(TData), true);
            AddToDatabase(data, dict);
        }
    }

    /// <summary>
    /// Runs after every row is parsed, before IsLoaded turns true.
    /// </summary>
    protected virtual void PostLoad()
    {
    }

    public virtual void Unload()
    {
        Database.Clear();
        DatabaseArray.Clear();
        IsLoaded = false;
    }
}
