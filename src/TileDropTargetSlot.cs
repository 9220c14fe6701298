/*
 * Passes a drop on this slot to OnDroppedToTargetCallback with the dragged tile, ignoring drops
 * when no tile is being dragged; the callback must be set.
 */
using UnityEngine;
using UnityEngine.EventSystems;

public class TileDropTargetSlot : MonoBehaviour, IDropHandler {

    public int ID;
    public int Type;

    public delegate void OnCallbackDelegate(GameObject target, GameObject item);

    public OnCallbackDelegate OnDroppedToTargetCallback = null;

    public void OnDrop(PointerEventData eventData)
    {
        if (TileDragHandler.ItemBeingDragged == null)
        {
            return;
        }
        
        OnDroppedToTargetCallback(gameObject, TileDragHandler.ItemBeingDragged.gameObject);
    }
}
