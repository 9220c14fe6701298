/// <summary>
/// Where an item tile shows its count: hidden, over the icon, under it or to its right.
/// </summary>
public enum ItemNumberOrientation
{
    None = 0,
    Overlapping = 1,
    Below = 2,
    OnRight = 3,
    Right = 4,
}
