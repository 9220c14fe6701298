using MisaFen;

/// <summary>
/// A localization key that reads its text in the current language each time it is shown.
/// </summary>
public class LORNETIALocalizedString
{
    public readonly string key;

    public LORNETIALocalizedString(string key)
    {
        this.key = key;
    }

    public string localized
    {
        get { return LORNETIALocalization.Get(key); }
    }

    public static implicit operator LORNETIALocalizedString(string key)
    {
        return new LORNETIALocalizedString(key);
    }
}
