/// <summary>
/// Gem kind of a prototype board tile; None forces no particular gem.
/// </summary>
public enum ProtoGemEnum
{
    None
}
