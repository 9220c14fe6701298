using System;
using UnityEngine;
using UnityEngine.EventSystems;

/// <summary>
/// Reports the start of a drag on its object (a scroller) to whoever listens, e.g. to cancel an
/// automatic scroll.
/// </summary>
public class AuxBeginDrag : MonoBehaviour, IBeginDragHandler
{
    public event Action<PointerEventData> onBeginDrag;

    public void OnBeginDrag(PointerEventData eventData)
    {
        if (onBeginDrag != null)
        {
            onBeginDrag(eventData);
        }
    }
}
