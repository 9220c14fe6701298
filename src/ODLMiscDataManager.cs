/*
 * Loads ODLMiscData entries from Blueprints/db_ODLMisc.json through the generic data manager and
 * looks up texture paths by ID. Returns an empty string when GetData yields no entry for that ID.
 */
using UnityEngine;
using System.IO;
using System.Collections.Generic;
using MisaFen;

using Path = System.IO.Path;
using Datum = System.Collections.Generic.Dictionary<string, object>;

public class ODLMiscDataManager : DataManager<ODLMiscDataManager,ODLMiscData>
{
    protected override string BuildFilePath()
    {
        return Path.Combine("Blueprints", "db_ODLMisc.json");
    }

    public string GetODLPath(string id)
    {
        ODLMiscData odlData = GetData(id);
        if (odlData != null)
        {
            return odlData.TexturePath;
        }
        else
        {
            return string.Empty;
        }
    }
}
