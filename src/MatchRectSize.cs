/*
 * Copies masterRect's size onto slaveRect, which defaults to this object's RectTransform, whenever
 * the master's size changes, optionally bounded by minSize and maxSize. Update works only while
 * both objects are active in the hierarchy. It measures the master, applies whichever bounds are
 * set, and resizes the slave only when the bounded size differs from the one applied last.
 */
using UnityEngine;

public class MatchRectSize : MonoBehaviour
{
    public RectTransform slaveRect;
    public RectTransform masterRect;
    /// <summary>
    /// The last size applied after bounds, starting at zero. Because 647 compares the raw master
    /// size with it, a clamped size makes the bounds run again every frame, and 673 then stops the
    /// same size from being written again.
    /// </summary>
    private Vector2 lastKnownSize;

    /// <summary>
    /// Only the exact pair (-1, -1) means unset. (-1, 200) bounds y only: a negative max leaves its
    /// axis unbounded.
    /// </summary>
    public Vector2 minSize = new Vector2(-1, -1);
    public Vector2 maxSize = new Vector2(-1, -1);
    // Start is called before the first frame update
    void Start()
    {
        if (slaveRect == null && gameObject.GetComponent<RectTransform>() != null)
        {
            slaveRect = gameObject.GetComponent<RectTransform>();
        }
    }

    // Update is called once per frame
    void Update()
    {
        /// Calculate new size if master changed.
        if (slaveRect && slaveRect.gameObject.activeInHierarchy)
        {
            if (masterRect != null && masterRect.gameObject.activeInHierarchy)
            {
                Vector2 newSizeDetected = new Vector2(masterRect.GetWidth(), masterRect.GetHeight());

                if (newSizeDetected != lastKnownSize)
                {
                    bool minSizeIsValid = minSize != new Vector2(-1, -1);
                    bool maxSizeIsValid = maxSize != new Vector2(-1, -1);

                    if (maxSizeIsValid && minSizeIsValid)
                    {
                        // Example: minSize (0, 100), maxSize (300, -1), master (500, 40) gives x
                        // clamped to 300 and y raised to 100, since a negative max.y applies only
                        // the minimum.
                        newSizeDetected.x = maxSize.x < 0 ? Mathf.Max(newSizeDetected.x, minSize.x) : Mathf.Clamp(newSizeDetected.x, minSize.x, maxSize.x);
                        newSizeDetected.y = maxSize.y < 0 ? Mathf.Max(newSizeDetected.y, minSize.y) : Mathf.Clamp(newSizeDetected.y, minSize.y, maxSize.y);
                    }

                    else if ((maxSizeIsValid && !minSizeIsValid))
                    {
                        // With no minimum, each axis is capped only where its maximum is not
                        // negative.
                        newSizeDetected.x = maxSize.x < 0 ? newSizeDetected.x : Mathf.Min(newSizeDetected.x, maxSize.x);
                        newSizeDetected.y = maxSize.y < 0 ? newSizeDetected.y : Mathf.Min(newSizeDetected.y, maxSize.y);
                    }
                    else if (!maxSizeIsValid)
                    {
                        if(minSizeIsValid)
                        {
                            // A negative minimum component has no effect on a size of zero or
                            // more.
                            newSizeDetected.x = Mathf.Max(newSizeDetected.x, minSize.x);
                            newSizeDetected.y = Mathf.Max(newSizeDetected.y, minSize.y);
                        }
                    }

                    // If size was clamped make sure its not the same size
                    if (lastKnownSize != newSizeDetected)
                    {
                        lastKnownSize = newSizeDetected;
                        slaveRect.SetWidth(lastKnownSize.x);
                        slaveRect.SetHeight(lastKnownSize.y);
                    }
                }
            }
        }
    }
}
