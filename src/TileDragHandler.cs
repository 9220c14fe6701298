/*
 * Lets a UI tile either scroll its parent ScrollRect or be dragged by hand and then sent back to a
 * list or an equip slot. OnBeginDrag picks the mode, OnDrag forwards to the scroll view or moves
 * the tile, and OnEndDrag ends the scroll or calls BackTileToList or BackTileToSlot. The static
 * ItemBeingDragged is how TileDropTargetSlot learns which tile was dropped on it.
 */
using UnityEngine;
using UnityEngine.UI;
using UnityEngine.EventSystems;

public class TileDragHandler : MonoBehaviour, IBeginDragHandler, IDragHandler, IEndDragHandler {

    private Vector3 mStartPosition;

    /// <summary>
    /// One field shared by every tile; set when a manual drag begins and cleared when a draggable
    /// tile's drag ends.
    /// </summary>
    public static TileDragHandler ItemBeingDragged;

    private Transform mStartParent;

    public bool IsDraggable = false;
    public bool IsScrolling = false;
    public bool IsEquiped = false;

    public delegate void OnCallbackDelegate(GameObject tile);

    public OnCallbackDelegate OnBeginDragCallback = null;
    public OnCallbackDelegate OnBackToListCallback = null;
    public OnCallbackDelegate OnBackToSlotCallback = null;

    public static bool IsDragging = false;
    

    public Vector3 StartPosition
    {
        get { return mStartPosition;}
    }
    
    public void OnBeginDrag(PointerEventData eventData)
    {
        // Only a tile that is not equipped can turn the gesture into a scroll; an equipped tile
        // always starts a manual drag, even when IsDraggable is false.
        if (!IsEquiped)
        {
            var delta = eventData.delta;
            // The horizontal size is compared with the vertical size, so only a mostly horizontal
            // movement counts as scrolling.
            if (Mathf.Abs(delta.x) > Mathf.Abs(delta.y))
            {
                IsScrolling = true;
                ScrollRect s = GetComponentInParent<ScrollRect>();
                s.OnBeginDrag(eventData);
            }
            else
            {
                if (!IsDraggable)
                {
                    return;
                }
                ItemBeingDragged = this;
                mStartPosition = transform.position;
                mStartParent = transform.parent;
            }

        }
        else
        {
            ItemBeingDragged = this;
            mStartPosition = transform.position;
            mStartParent = transform.parent;
        }

        // Turning off raycast blocking lets the pointer reach the drop target beneath the tile;
        // this also runs when the gesture became a scroll, and OnBeginDragCallback fires in both
        // cases.
        GetComponent<CanvasGroup>().blocksRaycasts = false;
        if (OnBeginDragCallback != null)
        {
            OnBeginDragCallback(gameObject);
        }
    }
    
    public void OnDrag(PointerEventData eventData)
    {
        // Every drag step clears IsEquiped, so OnEndDrag takes the slot branch only if something
        // sets it true again before the drag ends, such as BackTileToSlot.
        IsEquiped = false;
        IsDragging = true;
        if (IsScrolling)
        {
            ScrollRect s = GetComponentInParent<ScrollRect>();
            s.OnDrag(eventData);
            return;
        }

        if (!IsDraggable)
        {
            return;
        }

        // The pointer's screen position is converted with the front-end UI camera, keeping the
        // tile's own z so it stays in its depth plane.
        Vector3 temp = FrontEndCameraController.Instance.FrontEndUICam.ScreenToWorldPoint(eventData.position);
        temp.z = transform.position.z;
        transform.position = temp;
    }
    
    public void OnEndDrag(PointerEventData eventData)
    {

        GetComponent<CanvasGroup>().blocksRaycasts = true;
        IsDragging = false;
        // Scroll state is ended before the IsDraggable check so IsScrolling is always cleared.
        if (IsScrolling)
        {
            ScrollRect s = GetComponentInParent<ScrollRect>();
            s.OnEndDrag(eventData);
            IsScrolling = false;
            return;
        }

        if (!IsDraggable)
        {
            return;
        }

        if (!IsEquiped)
        {
            BackTileToList();
        }
        else
        {
            BackTileToSlot();
        }

        ItemBeingDragged = null;
    }

    public void BackTileToSlot()
    {
        // Back to equip slot
        // reset position to previous position
        IsEquiped = true;
        GetComponent<CanvasGroup>().blocksRaycasts = true;
        // The stored position is restored only when the tile still has its original parent; a tile
        // moved under another parent keeps its place there.
        if (transform.parent == mStartParent)
        {
            transform.position = mStartPosition;
        }

        if (OnBackToSlotCallback != null) OnBackToSlotCallback(gameObject);
    }

    public void BackTileToList()
    {
        // Back to character/item list
        // Send to OnBackToListCallback
        IsEquiped = false;
        if (OnBackToListCallback != null) OnBackToListCallback(gameObject);
    }
}
