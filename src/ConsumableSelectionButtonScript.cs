/*
 * Shows the player's chosen battle consumables as display-only tiles, and opens the consumable
 * slot screen when clicked. ConsumableSelectionManager holds the selection rules as static methods
 * that edit the saved SelectedConsumableIDs list in place. CleanSelectedConsumables drops entries
 * the player no longer owns, AutoEquipConsumables tops the list up from the inventory, and
 * FillSelectionsToMax pads it with blank strings up to the slot count. The order matters:
 * AutoEquipConsumables stops once the list holds three entries, blanks included, so it must run
 * before the padding. Both classes read and write that same saved list.
 */
using System.Collections.Generic;
using UnityEngine;
using UnityEngine.SceneManagement;
using UnityEngine.UI;

public class ConsumableSelectionButtonScript : MonoBehaviour
{
    public GameObject[] consumableParents;
    public GameObject[] consumableAttachPoints;
    public GameObject consumableEmptyPrompt;
    public GameObject consumablePlus;
    public GameObject consumablePlusButton;

    /// <summary>
    /// Handed to the slot screen on click. The slot screen builds player blades only for indices
    /// below this count.
    /// </summary>
    [HideInInspector] public int playerWrestlerCount;

    /// <summary>
    /// One tile per slot, created on first use and reused by later display calls.
    /// </summary>
    private ConsumableTileScript[] mConsumableTiles = new ConsumableTileScript[ConsumableSelectionManager.CONSUMABLE_BATTLE_SLOTS];

    /// <summary>
    /// Refreshes the tiles from the saved list. With updateSelections true it first prunes and
    /// auto-equips, so the list can change. With false it only pads and redraws.
    /// </summary>
    public void DisplayEquippedConsumables(bool updateSelections = true)
    {
        // When this UIManager flag is off, nothing is shown or changed.
        if (!UIManager.Instance.Consumable_r11_Active)
        {
            return;
        }

        if (updateSelections)
        {
            ConsumableSelectionManager.CleanSelectedConsumables();
            ConsumableSelectionManager.AutoEquipConsumables();
        }
        // Padding ensures at least three entries, so slot indices 0 to 2 can be read below.
        ConsumableSelectionManager.FillSelectionsToMax();

        // Empty ids sit as blank strings and are skipped.
        int filledSlotCount = 0;
        List<string> selectedIds = PlayerInfoScript.Instance.SaveData.PlayerData.SelectedConsumableIDs;
        for (int i = 0; i < selectedIds.Count; i++)
        {
            consumableParents[i].SetActive(true);
            GameObject consumablePrefab = UIPrefabs.GetPrefab("frontEnd_consumable_tile");

            ConsumableData consumable = DataManager<ConsumableDataManager, ConsumableData>.Instance.GetData(selectedIds[i]);
            if (consumable != null)
            {
                if (mConsumableTiles[i] == null)
                {
                    // The tile is built once per slot and its button is made non-interactable, so
                    // in this row the tile is for display only.
                    GameObject tileObj = consumableAttachPoints[i].InstantiateAsChild(consumablePrefab);
                    Button b = tileObj.GetComponent<Button>();
                    if (b)
                    {
                        b.interactable = false;
                    }

                    ConsumableTileScript tile = tileObj.GetComponent<ConsumableTileScript>();
                    mConsumableTiles[i] = tile;
                }
                mConsumableTiles[i].gameObject.SetActive(true);
                mConsumableTiles[i].Populate(consumable, ConsumableTileMode.PrepDisplay);

                ++filledSlotCount;
            }
            else
            {
                // Both branches hide the slot parent. A cached tile is also hidden, and it is
                // reactivated when the slot fills again.
                if (mConsumableTiles[i] != null)
                {
                    mConsumableTiles[i].gameObject.SetActive(false);

                    consumableParents[i].SetActive(false);
                }
                else
                {
                    consumableParents[i].SetActive(false);
                }
            }
        }


        // Example: two filled slots show the plus icon and keep the plus button, since 2 is below
        // 3. Three filled slots hide the button. With none filled, only the empty prompt and the
        // button show.
        consumableEmptyPrompt.SetActive(filledSlotCount == 0);
        consumablePlus.SetActive(filledSlotCount > 0);
        consumablePlusButton.SetActive(filledSlotCount < ConsumableSelectionManager.CONSUMABLE_BATTLE_SLOTS);
    }

    public void OnClickConsumables()
    {
        UIScreen.ScreenInfo info = new UIScreen.ScreenInfo();
        info.Add("PlayerWrestlerCount", playerWrestlerCount);
        // The key and prefab name match the ones ConsumablesSlotScript reads in PushRoutine.
        UIManager.Instance.QueuePush(UIPrefabs.GetPrefab<UIScreen>("frontEnd_consumables_slot"), info);
    }
}

public class ConsumableSelectionManager
{
    /// <summary>
    /// Number of battle slots. The tile arrays and slot loops in these screens are sized by it.
    /// </summary>
    public const int CONSUMABLE_BATTLE_SLOTS = 3;

    public static void CleanSelectedConsumables()
    {
        List<string> selectedIds = PlayerInfoScript.Instance.SaveData.PlayerData.SelectedConsumableIDs;
        // Walks backwards so RemoveAt never shifts an entry that is still to be checked. An entry
        // is removed if its data is missing, its currency is missing, or the owned amount is not
        // positive.
        for (int i = selectedIds.Count - 1; i >= 0; --i)
        {
            string selectedId = selectedIds[i];
            ConsumableData data = DataManager<ConsumableDataManager, ConsumableData>.Instance.GetData(selectedId);
            if (data == null || data.ConsumableCurrency == null || PlayerInfoScript.Instance.SaveData.ResourcesData.GetCurrencyAmount(data.ConsumableCurrency.ID) <= 0)
            {
                selectedIds.RemoveAt(i);
            }
        }

        // Example: five valid ids give an overflow of 2, so indices 3 and 4 are removed and the
        // first three are kept.
        int overflow = selectedIds.Count - CONSUMABLE_BATTLE_SLOTS;
        if (overflow > 0)
        {
            selectedIds.RemoveRange(CONSUMABLE_BATTLE_SLOTS, overflow);
        }
    }

    /// <summary>
    /// Returns an empty string for an index past the end instead of throwing.
    /// </summary>
    public static string GetSelectedId(int index)
    {
        List<string> selectedIds = PlayerInfoScript.Instance.SaveData.PlayerData.SelectedConsumableIDs;
        if (index >= selectedIds.Count)
        {
            return string.Empty;
        }
        else
        {
            return selectedIds[index];
        }
    }

    public static void FillSelectionsToMax()
    {
        List<string> selectedIds = PlayerInfoScript.Instance.SaveData.PlayerData.SelectedConsumableIDs;
        // Example: one entry gives addCount 2, so two blanks are added. With three or more
        // entries, addCount is zero or negative and nothing is added.
        int addCount = CONSUMABLE_BATTLE_SLOTS - selectedIds.Count;
        for (int i = 0; i < addCount; ++i)
        {
            selectedIds.Add(string.Empty);
        }
    }

    public static void AutoEquipConsumables()
    {
        List<string> selectedIds = PlayerInfoScript.Instance.SaveData.PlayerData.SelectedConsumableIDs;
        // Blank entries count toward the slots here, so a list that is already padded is left
        // untouched.
        if (selectedIds.Count >= CONSUMABLE_BATTLE_SLOTS)
        {
            return;
        }

        List<ConsumableData> database = DataManager<ConsumableDataManager, ConsumableData>.Instance.GetDatabase();
        List<AutoEquipInfo> candidates = new List<AutoEquipInfo>();
        foreach (ConsumableData candidate in database)
        {
            // Already selected ids are skipped, so the same consumable is not added twice.
            if (selectedIds.Contains(candidate.ID))
            {
                continue;
            }
            int quantity = candidate.ConsumableCurrency == null ? 0 : PlayerInfoScript.Instance.SaveData.ResourcesData.GetCurrencyAmount(candidate.ConsumableCurrency.ID);
            if (quantity > 0)
            {
                bool isUseful = candidate.IsUseful();
                AutoEquipInfo info = new AutoEquipInfo(candidate.ID, quantity, isUseful);
                candidates.Add(info);
            }
        }

        // Sort uses AutoEquipInfo.CompareTo, which puts useful consumables first and then larger
        // quantities.
        candidates.Sort();

        // Takes from the front of the sorted list until there are three entries or the candidates
        // run out.
        while (selectedIds.Count < CONSUMABLE_BATTLE_SLOTS && candidates.Count > 0)
        {
            selectedIds.Add(candidates[0].consumableId);
            candidates.RemoveAt(0);
        }
    }

    /// <summary>
    /// Blank slots are ignored, and an id with no data does not count as useless.
    /// </summary>
    public static bool HasAnyUselessSelections()
    {
        foreach (string id in PlayerInfoScript.Instance.SaveData.PlayerData.SelectedConsumableIDs)
        {
            if (string.IsNullOrEmpty(id))
            {
                continue;
            }

            ConsumableData data = DataManager<ConsumableDataManager, ConsumableData>.Instance.GetData(id);
            if (data != null && !data.IsUseful())
            {
                return true;
            }
        }
        return false;
    }

    private class AutoEquipInfo : System.IComparable
    {
        public string consumableId;
        public int quantity;
        public bool isUseful;
        public AutoEquipInfo(string consumableId, int quantity, bool isUseful)
        {
            this.consumableId = consumableId;
            this.quantity = quantity;
            this.isUseful = isUseful;
        }

        /// <summary>
        /// Useful sorts before useless; between equals, higher quantity comes first. Example:
        /// useful with 2 sorts before useless with 9. Comparing useful 2 against useful 5 returns
        /// 3, so the one with 5 comes first. A null or other-typed object makes this one compare
        /// greater.
        /// </summary>
        public int CompareTo(object obj)
        {
            if (obj == null || !(obj is AutoEquipInfo))
            {
                return 1;
            }
            var other = obj as AutoEquipInfo;
            if (isUseful == other.isUseful)
            {
                return other.quantity - quantity;
            }
            else
            {
                return isUseful ? -1 : 1;
            }
        }
    }
}
