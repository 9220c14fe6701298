/*
 * Loads localization data from Blueprints/db_Localization.json and reloads the language in
 * PostLoad.
 */
using System.IO;

public class LocalizationDataManager : DataManager<LocalizationDataManager, LocalizationData>
{
    protected override string BuildFilePath()
    {
        return Path.Combine("Blueprints", "db_Localization.json");
    }

    protected override void PostLoad()
    {
        Language.ReloadLanguage();
    }
}
