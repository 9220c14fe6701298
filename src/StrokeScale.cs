using UnityEngine;

/// <summary>
/// Scale factors that grow a rect by a fixed padding on every side.
/// </summary>
public static class StrokeScale
{
    /// <summary>
    /// x and y scale that make the rect padding units larger on each side, e.g. a 100 x 50 rect
    /// with padding 5 gives (1.1, 1.2). The rect must have a non-zero size.
    /// </summary>
    public static Vector2 StrokeScaleViaPadding(RectTransform rect, float padding)
    {
        float width = rect.rect.width;
        float height = rect.rect.height;
        return new Vector2((width + 2f * padding) / width, (height + 2f * padding) / height);
    }
}
