using UnityEngine;

/// <summary>
/// Size and position of a RectTransform in its own rect terms, whatever its anchors.
/// </summary>
public static class RectTransformExtensions
{
    public static Vector2 GetSize(this RectTransform trans)
    {
        return trans.rect.size;
    }

    public static float GetWidth(this RectTransform trans)
    {
        return trans.rect.width;
    }

    public static float GetHeight(this RectTransform trans)
    {
        return trans.rect.height;
    }

    /// <summary>
    /// Resizes around the pivot by moving the offsets, so it works for stretched anchors too.
    /// </summary>
    public static void SetSize(this RectTransform trans, Vector2 newSize)
    {
        Vector2 deltaSize = newSize - trans.rect.size;
        trans.offsetMin = trans.offsetMin - new Vector2(deltaSize.x * trans.pivot.x, deltaSize.y * trans.pivot.y);
        trans.offsetMax = trans.offsetMax + new Vector2(deltaSize.x * (1f - trans.pivot.x), deltaSize.y * (1f - trans.pivot.y));
    }

    public static void SetWidth(this RectTransform trans, float newWidth)
    {
        SetSize(trans, new Vector2(newWidth, trans.rect.size.y));
    }

    public static void SetHeight(this RectTransform trans, float newHeight)
    {
        SetSize(trans, new Vector2(trans.rect.size.x, newHeight));
    }

    /// <summary>
    /// The rect in screen pixels, x from the left and y from the top of the screen.
    /// </summary>
    public static Rect GetScreenRect(this RectTransform trans, Canvas canvas)
    {
        Vector3[] corners = new Vector3[4];
        trans.GetWorldCorners(corners);
        Camera cam = (canvas == null || canvas.renderMode == RenderMode.ScreenSpaceOverlay) ? null : canvas.worldCamera;
        Vector2 min = RectTransformUtility.WorldToScreenPoint(cam, corners[0]);
        Vector2 max = RectTransformUtility.WorldToScreenPoint(cam, corners[2]);
        return new Rect(min.x, Screen.height - max.y, max.x - min.x, max.y - min.y);
    }

    /// <summary>
    /// Places the rect so its top-left corner is at newPos in the parent's local space.
    /// </summary>
    public static void SetLeftTopPosition(this RectTransform trans, Vector2 newPos)
    {
        trans.localPosition = new Vector3(newPos.x + (trans.pivot.x * trans.rect.width), newPos.y - ((1f - trans.pivot.y) * trans.rect.height), trans.localPosition.z);
    }
}
