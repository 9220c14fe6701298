/// <summary>
/// Which evolution sequence is shown.
/// </summary>
public enum EvoSequenceMode
{
    None,
    Activate,
    Promote,
    LevelUp,
}
