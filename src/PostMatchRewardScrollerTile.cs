/*
 * Fills one post-match reward tile. It picks a crate background sprite from the crate type and
 * whether the crate is open, sets the reward-type label, and spawns an item tile under one of two
 * spawn points. The two Populate overloads share SetLootCrateBGByType and differ only in where the
 * item data comes from: a sprite with a count as text, or a RewardEntry.
 */
using System;
using MisaFen;
using TMPro;
using UnityEngine;
using UnityEngine.UI;
public class PostMatchRewardScrollerTile : MonoBehaviour {
    /// <summary>
    /// Basic and Epic alias White and Gold, so they share those values and land in the same switch
    /// cases in SetLootCrateBGByType.
    /// </summary>
    public enum LootCrateType {
        None,
        White,
        Silver,
        Gold,
        Basic = White,
        Epic = Gold
    }
    public Image LootCrateBG;
    public LORNETIATextMeshProUGUI val_RewardType;
    public GameObject RewardSpawnPoint;
    public GameObject LootRewardSpawnPoint;
    public Sprite LootCrateWhiteClosed;
    public Sprite LootCrateWhiteOpen;
    public Sprite LootCrateSilverClosed;
    public Sprite LootCrateSilverOpen;
    public Sprite LootCrateGoldClosed;
    public Sprite LootCrateGoldOpen;
    public Color colorXP;
    public Material materialXP;
    public Color colorXPtext;
    
    /// <summary>
    /// Builds the tile from a sprite and a count held as text, and always draws the crate open. For
    /// XP the item tile gets the XP color, material and text color, a "+" count prefix with no
    /// suffix, and a different number orientation from the overlapping one.
    /// </summary>
    public void Populate(LootCrateType lootCrateType, string rewardType, Sprite sprite, string text, bool spaceyLayout = false, bool showShadow = false, Action<GameObject> onClick = null, bool isXP = false) {
        SetLootCrateBGByType(lootCrateType, true);
        val_RewardType.text = rewardType;
        // With no crate the item sits at RewardSpawnPoint; any crate type sends it to
        // LootRewardSpawnPoint over the crate art.
        Transform spawnPoint = (lootCrateType == LootCrateType.None) ? RewardSpawnPoint.transform : LootRewardSpawnPoint.transform;
        int count = 0;
        // Null, empty or non-numeric text leaves count at 0, so the tile then shows a count of 0.
        int.TryParse(text, out count);
        ItemTileScript itemTileScript = ItemTileScript.CreateItemTile(spawnPoint.transform);
        ItemNumberOrientation orientation = (!isXP) ? ItemNumberOrientation.Overlapping : (ItemNumberOrientation)7;
        if (isXP) {
            itemTileScript.OverrideImageColorAndMaterial(colorXP, materialXP);
            itemTileScript.OverrideTextColor(colorXPtext);
            itemTileScript.OverrideCountPrefixAndSuffix("+", string.Empty);
        }
        itemTileScript.Populate("reward", sprite, count, orientation, onClick);
    }
    
    /// <summary>
    /// The crate is drawn open only when a reward is given. With a null reward only the background
    /// and label are set, and no item tile is created.
    /// </summary>
    public void Populate(LootCrateType lootCrateType, string rewardType, RewardEntry reward = null, bool spaceyLayout = false, bool showShadow = false) {
        SetLootCrateBGByType(lootCrateType, reward != null);
        val_RewardType.text = rewardType;
        if (reward != null) {
            Transform spawnPoint = (lootCrateType == LootCrateType.None) ? RewardSpawnPoint.transform : LootRewardSpawnPoint.transform;
            ItemTileScript itemTileScript = ItemTileScript.CreateItemTile(spawnPoint.transform);
            itemTileScript.Populate(reward, ItemNumberOrientation.Overlapping);
        }
    }
    
    /// <summary>
    /// Re-enables the background first, so a tile that was hidden by an earlier None call shows
    /// again. None then clears the sprite and hides the background. A value outside the four cases
    /// keeps whatever sprite was set before.
    /// </summary>
    private void SetLootCrateBGByType(LootCrateType type, bool isOpen) {
        LootCrateBG.gameObject.SetActive(true);
        switch (type) {
            case LootCrateType.None:
                LootCrateBG.sprite = null;
                LootCrateBG.gameObject.SetActive(false);
                break;
            case LootCrateType.White:
                LootCrateBG.sprite = (!isOpen) ? LootCrateWhiteClosed : LootCrateWhiteOpen;
                break;
            case LootCrateType.Silver:
                LootCrateBG.sprite = (!isOpen) ? LootCrateSilverClosed : LootCrateSilverOpen;
                break;
            case LootCrateType.Gold:
                LootCrateBG.sprite = (!isOpen) ? LootCrateGoldClosed : LootCrateGoldOpen;
                break;
        }
    }
}
