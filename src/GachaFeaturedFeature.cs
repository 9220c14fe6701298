/// <summary>
/// A feature a gacha event advertises for its featured item (a move, trainer skill, stat, link
/// bonus...), with the values the loot tile shows for it.
/// </summary>
public class GachaFeaturedFeature
{
    public FeatureType type;
    public string logo_texture;
    public GemType stats_type;
    public int move_index;
    public int trainer_talent;
}
