/// <summary>
/// Languages the game can switch to.
/// </summary>
public enum LanguageCode
{
    EN,
}
