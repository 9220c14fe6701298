using System.Collections.Generic;
using System.IO;

public class FactionFeudScoringDataManager : DataManager<FactionFeudScoringDataManager, FactionFeudScoringData>
{
    protected override string BuildFilePath()
    {
        return Path.Combine("Blueprints", "db_FactionWarsScoring.json");
    }

    /// <summary>
    /// Rules of a scoring set in file order; empty when there are none.
    /// </summary>
    public List<FactionFeudScoringData> getDataForScoringId(string scoringId)
    {
        return DatabaseArray.FindAll(m => m.ScoringID == scoringId);
    }
}
