using UnityEngine;

using UnityEngine.UI;
using UnityEngine.EventSystems;

/// <summary>
/// This class doesn't do much other than hold a reference to a scrollrect.
/// I did this just so that I could avoid the addition of a whole other custom
/// inspector for one variable. This is necessary for the ScrollRectBubbleUp class.
/// </summary>
public class ScrollRectBubbleUpField : MonoBehaviour {

    /// <summary>
    /// This is read once, in ScrollRectBubbleUp.Start. Later changes are not picked up.
    /// </summary>
    public ScrollRect BubbleToScrollRect;
    /// <summary>
    /// -1 passes every drag up. min never exceeds 1, so a threshold of 1 or more keeps every drag
    /// in a single-axis view.
    /// </summary>
    public float threshold = 1;

}
