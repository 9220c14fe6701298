using TMPro;
using UnityEngine;

/// <summary>
/// A prize of the faction feud prize list: an item tile for the reward and its name. Tapping the
/// item opens the item's find/info popup through the item tile.
/// </summary>
public class PrizeButtonTileScript : MonoBehaviour
{
    public Transform itemTileRoot;
    public LORNETIATextMeshProUGUI prizeNameText;

    public RewardEntry Reward { get; private set; }

    public void Populate(RewardEntry reward)
    {
        Reward = reward;
        Transform root = itemTileRoot != null ? itemTileRoot : transform;
        root.DestroyAllChildren();
        ItemTileScript.CreateItemTile(root).Populate(reward, ItemNumberOrientation.Below);
        if (prizeNameText != null)
        {
            prizeNameText.text = reward != null ? reward.DisplayName : string.Empty;
        }
    }
}
