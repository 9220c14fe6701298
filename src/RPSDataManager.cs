/*
 * Loads RPS rows from Blueprints/db_RPS.json through the generic DataManager, calls RPS.Init after
 * the base post-load step, and looks up a damage bonus by ID.
 */
using System.IO;

public class RPSDataManager : DataManager<RPSDataManager, RPSData>
{

    protected override string BuildFilePath()
    {
        return Path.Combine("Blueprints", "db_RPS.json");
    }

    protected override void PostLoad()
    {
        base.PostLoad();
        RPS.Init();
    }

    /// <summary>
    /// A linear scan that returns the bonus of the first row whose ID equals gem_type exactly; an
    /// unknown type gets 0.
    /// </summary>
    public float GetRPSBonus(string gem_type)
    {
        for (int i = 0; i < this.GetDataCount(); i++)
        {
            if(gem_type == this.GetData(i).ID)
            {
                return this.GetData(i).DamageBonusPercent;
            }
        }

        return 0;
    }

}
