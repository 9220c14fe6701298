using UnityEngine;
using UnityEngine.UI;

/// <summary>
/// Scroller's tile auto hide
/// </summary>
public class ScrollerTileAutoHide : MonoBehaviour
{
    /// <summary>
    /// Cached reference to scroller
    /// </summary>
    public ScrollRect scrollRect;

    /// <summary>
    /// The root object to hide or show if not visible
    /// </summary>
    public RectTransform autoHideRoot;

    /// <summary>
    /// Unity Start
    /// </summary>
    void Start()
    {
        if (autoHideRoot != null)
        {
            // Hidden at start until the first Update works out the overlap.
            autoHideRoot.gameObject.SetActive(false);
        }
    }

    /// <summary>
    /// Unity Update
    /// </summary>
    void Update()
    {
        // Hides the tile when its world rectangle lies wholly outside the viewport; touching edges
        // still count as visible.
        if (scrollRect != null && scrollRect.viewport != null && autoHideRoot != null)
        {

            // Get viewport vertices in world space
            Vector3 [] viewportCorners = new Vector3 [4];
            scrollRect.viewport.GetWorldCorners(viewportCorners);

            // Upper left
            float vTop = viewportCorners[1].y;
            // Lower left
            float vBottom = viewportCorners[0].y;
            // Lower left
            float vLeft = viewportCorners[0].x;
            // Upper right
            float vRight = viewportCorners[2].x;


            // Get tile vertices in world space
            Vector3[] tileCorners = new Vector3[4];
            autoHideRoot.GetWorldCorners(tileCorners);

            // Upper left
            float tTop = tileCorners[1].y;
            // Lower left
            float tBottom = tileCorners[0].y;
            // Lower left
            float tLeft = tileCorners[0].x;
            // Upper right
            float tRight = tileCorners[2].x;

            // Check visibility
            bool visible = true;
            // Each axis is tested separately; any separation on one side hides the tile.
            if (tBottom > vTop)
            {
                visible = false;
            }

            if (tTop < vBottom)
            {
                visible = false;
            }

            if (
                tRight < vLeft)
            {
                visible = false;
            }

            if (
                tLeft > vRight)
            {
                visible = false;
            }

            autoHideRoot.gameObject.SetActive(visible);
        }
    }

    public void Init(ScrollRect scroller)
    {
        scrollRect = scroller;
    }
}
