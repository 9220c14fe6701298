using TMPro;
using UnityEngine;

/// <summary>
/// One row of the boosts list: its index in the list, a selected state, and a click that reports
/// the row to the boosts screen.
/// </summary>
public class BoostsListItemScript : MonoBehaviour
{
    public delegate void OnClick(BoostsListItemScript item);

    public event OnClick onClick;

    public LORNETIATextMeshProUGUI nameText;
    public GameObject selectedRoot;

    public int index { get; private set; }

    public void Populate(int aIndex)
    {
        index = aIndex;
    }

    /// <summary>
    /// Test rows (boosts screen in test mode) are labelled with their index.
    /// </summary>
    public void PopulateTest(int aIndex)
    {
        index = aIndex;
        if (nameText != null)
        {
            nameText.text = "Boost " + aIndex;
        }
    }

    public void SetSelected(bool selected)
    {
        if (selectedRoot != null)
        {
            selectedRoot.SetActive(selected);
        }
    }

    public void OnClickItem()
    {
        if (onClick != null)
        {
            onClick(this);
        }
    }
}
