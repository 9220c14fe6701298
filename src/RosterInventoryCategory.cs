/// <summary>
/// Scroller data for a named category row that uses the category tile prefab.
/// </summary>
public class RosterInventoryCategory : MultiViewScrollerData
{
	public string sectionName { get; set; }

	public override string GetPrefabName()
	{
		return "frontEnd_roster_inventory_category_tile";
	}
}
