/*
 * Exposes an item image and a description label for a store tile.
 */
using TMPro;
using UnityEngine;
using UnityEngine.UI;
public class StoreMultiConvertTile : MonoBehaviour
{
    public Image ItemImage;
    public LORNETIATextMeshProUGUI ItemDescription;
}
