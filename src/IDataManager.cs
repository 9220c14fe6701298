using System.Collections;
using System.Collections.Generic;

/// <summary>
/// What LoadingManager and the loaded rows see of a data manager, whatever its row type.
/// </summary>
public interface IDataManager
{
    /// <summary>Blueprint path relative to the data root, e.g. "Blueprints/db_Currency.json".</summary>
    string FilePath { get; }

    /// <summary>Managers that must finish loading before this one.</summary>
    List<IDataManager> Dependencies { get; }

    IEnumerator Load();

    void Unload();
}
