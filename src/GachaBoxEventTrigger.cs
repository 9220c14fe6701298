using UnityEngine;
using UnityEngine.EventSystems;
using MisaFen;

/// <summary>
/// To attach to the Tappable part of the gachabox (says "tap box")
/// Only sends a message to the GachaSequenceController (similar to a direct hook, except triggers event only during specified
/// time).
/// The Consequences of the interaction will be handled by GachaSequenceController.cs
/// </summary>
public class GachaBoxEventTrigger : MonoBehaviour, IPointerClickHandler, IPointerDownHandler, IPointerUpHandler
{

    public void OnPointerDown(PointerEventData eventData)
    {
    }

    public void OnPointerUp(PointerEventData eventData)
    {
    }

    /// <summary>
    /// Only clicks forward the tap; the down and up handlers are needed only for the interfaces.
    /// </summary>
    public void OnPointerClick(PointerEventData eventData)
    {
        // GachaSequenceController decides whether the tap counts at this moment.
        GachaSequenceController.Instance.OnTapBox();
    }
} // GachaBoxEventTrigger
