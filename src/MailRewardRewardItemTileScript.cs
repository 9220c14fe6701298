using UnityEngine;

/// <summary>
/// One reward icon inside a reward mail: an item tile for the reward.
/// </summary>
public class MailRewardRewardItemTileScript : MonoBehaviour
{
    public Transform itemTileRoot;

    public RewardEntry Reward { get; private set; }

    public void Populate(RewardEntry reward)
    {
        Reward = reward;
        Transform root = itemTileRoot != null ? itemTileRoot : transform;
        root.DestroyAllChildren();
        ItemTileScript.CreateItemTile(root).Populate(reward, ItemNumberOrientation.Overlapping);
    }
}
