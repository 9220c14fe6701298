using UnityEngine;
using UnityEngine.UI;
using TMPro;

/// <summary>
/// C# Extension Method for basic operation on the UI text object
/// </summary>
public static class UIAlphaExtension
{
	/// <summary>
	/// No range check is made here. The value is passed through as given.
	/// </summary>
	public static void SetAlpha(this CanvasGroup canvas, float alpha)
	{
		canvas.alpha = alpha;
	}
    public static void SetAlpha(this LORNETIATextMeshProUGUI text, float alpha)
    {
        // Color is a struct. Red, green and blue are kept and the whole color is written back.
        text.color = new Color(text.color.r, text.color.g, text.color.b, alpha);
    }
    public static void SetAlpha(this Image image, float alpha)
    {
        image.color = new Color(image.color.r, image.color.g, image.color.b, alpha);
    }

}
