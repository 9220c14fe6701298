
/// <summary>
/// Poster move tile cell that displays with the frontEnd_tile_postermove prefab.
/// </summary>
public class PosterMoveTileCell : MoveTileCell
{
	public PosterMoveTileCell() : base() { }

	public override string GetPrefabName()
	{
		return "frontEnd_tile_postermove";
	}
}
