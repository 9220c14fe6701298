/// <summary>
/// Match format chosen on the prep screen.
/// </summary>
public enum PrepType
{
    Match_1v1,
    Match_2v2,
}
