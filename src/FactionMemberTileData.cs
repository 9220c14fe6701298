/// <summary>
/// A scroller entry for one faction member row that names its tile prefab and forwards OnClick to
/// the optional onClick delegate, passing itself.
/// </summary>
public class FactionMemberTileData : MultiViewScrollerData
{
	public AllianceUserData UserData;
	public FactionRosterController rosterController;
	public delegate void OnClickCallback(FactionMemberTileData cell);
	public OnClickCallback onClick;
	public bool myEntry = false;
	public bool Invited = false;

	public void OnClick()
	{
		if (onClick != null)
		{
			onClick(this);
		}
	}

	public override string GetPrefabName()
	{
		return "frontEnd_tile_faction_member";
	}
}
