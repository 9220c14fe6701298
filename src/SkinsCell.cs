/*
 * Scroller cell data that holds one skin's visual data for the all_skin_tile prefab.
 */
using MisaFen;
using UnityEngine;

public class SkinsCell : MultiViewScrollerData
{
	public SkinVisualData visualData;

	#region implemented abstract members of MultiViewScroller

	public override string GetPrefabName()
	{
		return "all_skin_tile";
	}

	#endregion
}
