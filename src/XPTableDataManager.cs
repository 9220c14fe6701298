using System.IO;

public class XPTableDataManager : DataManager<XPTableDataManager, XPTableData>
{
    protected override string BuildFilePath()
    {
        return Path.Combine("Blueprints", "db_XPTables.json");
    }
}
