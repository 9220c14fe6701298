/*
 * Describes one credits cell, either text or a texture, along with the spacing that sets its row
 * height.
 */
using UnityEngine;


public class CreditsTileData : ScrollerDataBase
{
    public string text;
    public int fontsize;
    public Color outlineColor;

    public Texture2D texture;
    public float w;
    public float h;

    public Color color;

    public float linespacing;

    private float cachedHeight = -1;
    public float height {
        get {
            // The height is computed on first read and cached. Texture cells use h when it is
            // positive and otherwise the texture's height; text cells use the font size; both then
            // add linespacing. For example, font 30 plus spacing 10 gives 40. Fields must be set
            // before the first read.
            if (cachedHeight < 0) {
                cachedHeight = 0;
                if (texture != null) {
                    cachedHeight = h > 0 ? h : texture.height;
                    cachedHeight += linespacing;
                }
                else {
                    cachedHeight = fontsize;
                    cachedHeight += linespacing;
                }
            }
            return cachedHeight;
        }
    }
}
