/// <summary>
/// Where a resource is loaded from. LORNETIAResourceManager treats OnDemandLoose and OnDemandBundle specially and everything else like None (local); the other names are what individual callers pass.
/// </summary>
public enum AssetBundleType
{
    None,
    OnDemandLoose,
    OnDemandBundle,
    NONE,
    UNKNOWN,
    ODB,
    ODB_LOCAL,
    ODB_Bundle,
    EXTERNAL,
    Feature,
    PersistentCache,
    PersistentBundle,
    Streaming,
    StreamingAssets,
    Resources,
    ResourceBundle,
    CHARACTER,
    Wrestler,
    WOO,
    WOO_STATIC_BUNDLE,
}
