using MisaFen;
using TMPro;
using UnityEngine;
using UnityEngine.UI;

/// <summary>
/// One tile of the find-item list: where the item can be found (text and icon) and a Go button
/// that follows the link, disabled while the link's mode is locked.
/// </summary>
public class FindDialogueLinkTileScript : MonoBehaviour
{
    public LORNETIATextMeshProUGUI description;
    public Image icon;
    public Button goButton;
    public GameObject lockedRoot;

    public FindDialogueLinkData Data { get; private set; }

    public static string GetDifficultyModeText(int difficulty)
    {
        switch (difficulty)
        {
            case 0: return LORNETIALocalization.Get("!!MODE_NORMAL");
            case 1: return LORNETIALocalization.Get("!!MODE_HARD");
            case 2: return LORNETIALocalization.Get("!!MODE_HELL");
        }
        return string.Empty;
    }

    public void Populate(FindDialogueLinkData data)
    {
        Data = data;
        if (data == null)
        {
            return;
        }
        data.UpdateTile(this);
        string iconPath = data.GetIconPath();
        if (icon != null && !string.IsNullOrEmpty(iconPath))
        {
            icon.sprite = LORNETIASingleton<LORNETIAResourceManager>.Instance.LoadResource(iconPath, typeof(Sprite)) as Sprite;
        }
        if (goButton != null)
        {
            goButton.interactable = !data.bModeLocked;
        }
        if (lockedRoot != null)
        {
            lockedRoot.SetActive(data.bModeLocked);
        }
    }

    public void OnClickGo()
    {
        if (Data == null || Data.bModeLocked)
        {
            return;
        }
        // The find popup closes before the link opens its screen.
        FindItemController findItem = Singleton<UIManager>.Instance.TryGetScreen<FindItemController>();
        if (findItem != null)
        {
            findItem.CloseScreen();
        }
        Data.OnTapGo();
    }
}
