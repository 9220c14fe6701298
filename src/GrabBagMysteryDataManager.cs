/*
 * Reads grab bag mystery display data from a JSON blueprint and looks it up by the pool item
 * type's name, except that tokens with a pool are looked up by "Token" plus their tier.
 */
using System.IO;

public class GrabBagMysteryDataManager : DataManager<GrabBagMysteryDataManager, GrabBagMysteryData>
{
	protected override string BuildFilePath()
	{
		return Path.Combine("Blueprints", "db_GrabBagMysteryData.json");
	}

	public GrabBagMysteryData GetMysteryData(GrabBagInfo.PoolItemType itemType, GrabBagInfo.PoolItemData pool = null)
	{
		GrabBagMysteryData returnData = GetData(itemType.ToString());

		if(itemType == GrabBagInfo.PoolItemType.Token && pool != null)
		{
			returnData = GetData("Token" + pool.tokenTier);
		}

		return returnData;
	}
}
