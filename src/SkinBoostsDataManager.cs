using System.Collections.Generic;
using System.IO;

public class SkinBoostsDataManager : DataManager<SkinBoostsDataManager, SkinBoostsData>
{

	protected override string BuildFilePath()
	{
		return Path.Combine("Blueprints", "db_SkinBoosts.json");
	}

	/// <summary>
	/// Returns all skin boosts that matches the proviced skin boost group ID.
	/// </summary>
	/// <param name="boostGroupID"></param>
	/// <returns></returns>
	public List<SkinBoostsData> GetBoostsOfGivenBoostGroupID(string boostGroupID)
	{
		// Never returns null. No match gives an empty list. Matches keep table order and use an
		// exact, case-sensitive comparison.
		List<SkinBoostsData> boostsToReturn = new List<SkinBoostsData>();

		foreach (var skinBoostData in DatabaseArray)
		{
			if (skinBoostData.SkinBoostGroupID == boostGroupID)
			{
				boostsToReturn.Add(skinBoostData);
			}
		}

		return boostsToReturn;
	}
}
