/// <summary>
/// Scroller row data for a wrestler and an optional gacha ID.
/// </summary>
public class WrestlerTileCell : ScrollerDataBase
{
	public WrestlerItem wrester;

	public string GachaIDToJump = string.Empty;
}
