using System.Collections.Generic;

/// <summary>
/// One blueprint row: filled from the row's JSON object.
/// </summary>
public interface ILoadableData
{
    void Populate(Dictionary<string, object> dict);
}
