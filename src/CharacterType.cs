/// <summary>
/// Side a character fights for; parsed by name from data.
/// </summary>
public enum CharacterType
{
    None,
    Jaeger,
    Kaiju,
}
