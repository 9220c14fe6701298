using UnityEngine;

/// <summary>
/// Highlight effect laid over a rectangular block of board cells (AbilityHelp places it at the
/// block's centre); setArea stretches it to cover xSize by ySize cells.
/// </summary>
public class VFX_GemHighlightArea : MonoBehaviour
{
    /// <summary>Width of the highlighted block, in cells.</summary>
    public int xSize = 1;
    /// <summary>Height of the highlighted block, in cells.</summary>
    public int ySize = 1;

    public void setArea(int _xSize, int _ySize)
    {
        xSize = _xSize;
        ySize = _ySize;
        // The prefab covers one cell at scale 1, so the block is covered by scaling per cell.
        transform.localScale = new Vector3(xSize, ySize, 1f);
    }
}
