/*
 * Holds one skin-boost record; Populate copies the id, boost group ID, skin count and boost ID out
 * of a loaded dictionary.
 */
using MisaFen;
using System;
using System.Collections.Generic;
using UnityEngine;

public class SkinBoostsData : LoadableData
{

	public string SkinBoostGroupID { get; private set; }

	public int SkinCount { get; private set; }

	public string BoostID { get; private set; }

	public override void Populate(Dictionary<string, object> dict)
	{
		ID = TFUtils.LoadString(dict, "id", String.Empty);
		SkinBoostGroupID = TFUtils.LoadString(dict, "SkinBoostGroupID", String.Empty);
		// Passes 1 as the default skin count, while the string fields default to empty.
		SkinCount = TFUtils.LoadInt(dict, "SkinCount", 1);
		BoostID = TFUtils.LoadString(dict, "BoostID", String.Empty);
	}

}
