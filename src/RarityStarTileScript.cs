/*
 * Holds the rarity star images, their sprites and tween controllers for one tile. MainStar and
 * EvoStar return the first and second entries of mStars, so that array needs at least two entries.
 */
using UnityEngine;
using UnityEngine.UI;

public class RarityStarTileScript : MonoBehaviour 
{
	public Image MainStar { get { return mStars[0]; } }
	public Image EvoStar { get { return mStars[1]; } }

	// tweeners
	public UITweenController EvolveTween;
	public UITweenController GlowTween;
	public UITweenController PulseTween;
	public UITweenController AmbientTween;
	public UITweenController FadeOutTween;

	// images
	[SerializeField] Image[] mStars;
	[SerializeField] Sprite[] StarSprites;

#region Monobehaviour

	void Start()
	{

	}


#endregion

	public void Populate()
	{
	
	}
}
