/*
 * Drop-down row for one inventory category. Populate finds the parent InventoryController, shows
 * its label for the type and hides the stack badge; a click switches the controller to that type
 * and rebuilds its list.
 */
using MisaFen;
using TMPro;
using UnityEngine;

/// <summary>
/// This component is built on top of clicking the inventory
/// category (styled like a dropdown)
/// </summary>
public class InventoryDropDownItem : MonoBehaviour
{
    [SerializeField] private LORNETIATextMeshProUGUI mLabel;
    [SerializeField] private LORNETIATextMeshProUGUI mStack;
    [SerializeField] private GameObject mStackObj;

    public InventoryType Type;
    private InventoryController inventoryController;

    public AudioClip clickSound;

    public void Populate(InventoryType type)
    {
        if (inventoryController == null)
        {
            inventoryController = GetComponentInParent<InventoryController>();
        }
        
        Type = type;
        mLabel.text = inventoryController.GetInventoryTypeText(Type);

        UpdateStackCount();
    }

    public void UpdateStackCount()
    {
        mStackObj.SetActive(false);
    }

    public void OnClickDropDownItem()
    {
        // Relies on Populate having cached the controller; before that, the field is null.
        inventoryController.currentInventoryType = Type;
        inventoryController.Populate(true);

        LORNETIASoundPlayer.Instance.Play(clickSound);
    }
}
