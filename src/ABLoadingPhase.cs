/// <summary>
/// Loading bar phases. The weighted phases run from 1 in bar order (WPAssetBundleDownloaderUI.SegmentRatio is indexed by value - 1).
/// </summary>
public enum ABLoadingPhase
{
    None = 0,
    InitialAB = 1,
    VersionCheck = 2,
    DataLoading = 3,
    UserLoading = 4,
    CharacterODB = 5,
    Completed = 6,
    SceneLoading = 7,
}
