/// <summary>
/// The screen that owns a UITabManager: gives each tab screen its ScreenInfo and may refuse a tab
/// change.
/// </summary>
public interface IUITabController
{
    bool CanTabBeOpened(string tabScreenPrefabName);

    bool CanTabBeClosed(string tabScreenPrefabName);

    void OnTabChangeStart();

    void OnTabChanged();

    UIScreen.ScreenInfo GetScreenInfo(string tabScreenPrefabName);
}
