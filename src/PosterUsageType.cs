/// <summary>
/// What became of a poster reward; the server sends it as an int ("poster_usage"), where 0 is a
/// new poster (GrabBag.2 reads 0 as New). None marks rewards without a poster.
/// </summary>
public enum PosterUsageType
{
    None = -1,
    New = 0,
    Dupe = 1,
    Own = 2,
}
