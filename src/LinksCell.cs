/*
 * Scroller cell data for one link: it holds an EraAndStableData record with name, description and
 * icon path strings, and displays them with the frontEnd_tile_link prefab.
 */
using MisaFen;

public class LinksCell : MultiViewScrollerData
{
	public EraAndStableData link;
	public string linkName = string.Empty;
	public string linkDesc = string.Empty;
	public string linkIconPath = string.Empty;

	#region implemented abstract members of MultiViewScroller

	public override string GetPrefabName()
	{
		return "frontEnd_tile_link";
	}

	#endregion
}
