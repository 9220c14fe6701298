/// <summary>
/// Where a custom character part is hidden (CharacterCustomSetting.hideScene).
/// </summary>
public enum HideLocation
{
    IngameOnly,
    Roster,
    SSPreview
}
