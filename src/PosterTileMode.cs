/// <summary>
/// How a poster tile behaves: shown only, in the post-match loot, or during a gacha reveal.
/// </summary>
public enum PosterTileMode
{
    DisplayOnly,
    PostMatch,
    PosterReveal,
}
