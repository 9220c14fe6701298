/// <summary>
/// Body size class of a superstar (SSGroupData, parsed case-insensitively from the blueprint).
/// </summary>
public enum BodyGroup
{
    Small,
    Medium,
    Large
}
