/// <summary>
/// Kind of asset a required-wrestler entry loads; parsed by name from data.
/// </summary>
public enum AssetBundleAssetType
{
    None,
    Character,
    Ability,
}
