/*
 * Points the credits database loader at Blueprints/db_Credits.json.
 */
using System.IO;

public class CreditsDataManager : DataManager<CreditsDataManager, CreditsData>
{
    protected override string BuildFilePath() {
        return Path.Combine("Blueprints", "db_Credits.json");
    }
}
