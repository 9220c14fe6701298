using UnityEngine;
using System;
using System.Collections.Generic;

public class StoreTile : MonoBehaviour {

    #region Delegates

    public delegate void OnProcess(StoreTile tile);


    #endregion

    /// <summary>
    /// The UnityEngine.UI.Image that renders the tile's background image. 
    /// </summary>
	public UnityEngine.UI.Image BGImage;
    /// <summary>
    /// Colors that will replace the BGTint each call to ApplyTint(index).  This allows alternating tiles to have a different colored background that highlights the
    /// cheap vs. expensive options.
    /// </summary>
	public Color[] BGTints;
    private OnProcess mOnProcess = null;

	/// <summary>
	/// Per-image original sizes passed to StoreMain.SetSprite so resizing can refer back to them.
	/// </summary>
	Dictionary<UnityEngine.UI.Image, Vector2> originalImageSizes = new Dictionary<UnityEngine.UI.Image, Vector2>();

	public int itemIndex { get; private set; }

	/// <summary>
	/// Index for BGTints.
	/// </summary>
	public void ApplyTint(int ind)
    {
		// Indexes outside the array are ignored rather than throwing; negative ones are not
		// checked.
		if (BGImage && BGTints != null && ind < BGTints.Length)
        {
			BGImage.color = BGTints[ind];
        }
    }
    
	public virtual void OnClick()
    {
        if (mOnProcess != null)
        {
            mOnProcess(this);
        }
    }

    /// <summary>
    /// Base version sets up the click delegate.  Extended versions display all info the player will need to make the decision, and then invoke base.Setup() as well.
    /// </summary>
    public virtual void Setup(OnProcess process, int idx)
    {
        mOnProcess = process;
        itemIndex = idx;
    }

	public void SetSprite(UnityEngine.UI.Image image, Sprite sprite)
	{
		StoreMain.SetSprite(image, sprite, ref originalImageSizes);
	}
}
