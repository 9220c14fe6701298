/*
 * Loads pool entries from db_BagPools.json and also indexes them by weight ID. For each row, every
 * column other than ItemID is treated as a weight ID with a numeric weight, and the entry is added
 * to that weight ID's list. GetPoolDataListByWeightID returns that list, and Unload clears the
 * index.
 */
using UnityEngine;
using System.Collections.Generic;
using System.IO;

public class GrabBagPoolDataManager : DataManager<GrabBagPoolDataManager, GrabBagPoolData> {

	Dictionary<string, List<GrabBagPoolWeight>> mPoolWeights;


	protected override string BuildFilePath()
	{
		return Path.Combine("Blueprints", "db_BagPools.json"); 
	}

	//Returns the list of pool data for a given pool weight
	public List<GrabBagPoolWeight> GetPoolDataListByWeightID(string weightID)
	{
		List<GrabBagPoolWeight> data = null;
		if(mPoolWeights != null)
			mPoolWeights.TryGetValue(weightID, out data);
		return data;
	}

	protected override void OnDataAdded (GrabBagPoolData data, Dictionary<string, object> dict)
	{
		if(mPoolWeights == null)
			mPoolWeights = new Dictionary<string, List<GrabBagPoolWeight>>();

		//Gets all the data in the row and adds to the dictionaries
		foreach(KeyValuePair<string, object> v in dict)
		{
			if(v.Key == "ItemID") continue;
			try {
				// A value that cannot be converted throws, and the empty catch drops that column;
				// weights of zero or less are also skipped. Example: {ItemID:"x", A:5, B:0} adds x
				// with weight 5 to list A only.
				int weight = System.Convert.ToInt32(v.Value);
				if(weight > 0)
				{
					List<GrabBagPoolWeight> list;
					if(!mPoolWeights.TryGetValue(v.Key, out list))
					{
						list = new List<GrabBagPoolWeight>();
						mPoolWeights.Add(v.Key, list);
					}
					list.Add(new GrabBagPoolWeight(){data = data, weight = weight});
				}
			}catch {
			}
		}

	}

	public override void Unload ()
	{
		base.Unload ();
		// Rows are appended on each add, so clearing here keeps a later reload from duplicating
		// entries.
		if(mPoolWeights != null)
			mPoolWeights.Clear();
	}

}
