/// <summary>
/// Scroller row data for a poster and its selection state.
/// </summary>
public class PosterTileCell : ScrollerDataBase
{
	public PosterData poster;

	public bool Selected;
}
