/*
 * Fills a reward tile from a RewardEntry and tracks whether it has been collected. A currency item
 * loads its own texture into the icon. Any other item loads through SharedSpritesHolder, with a
 * callback that refits the icon to the sprite's aspect ratio. The amount label shows "+ N" only
 * for positive amounts. Populate always ends by resetting the tile to not collected, so Collect or
 * SetCollected(true) must come after it.
 */
using UnityEngine;
using UnityEngine.UI;
using System;
using MisaFen;
using TMPro;

public class AwardTokenTile : MonoBehaviour {
	public Image TileBackground;
	public Image AwardIcon;
	public Image CollectedIcon;
	public LORNETIATextMeshProUGUI AmountText;
	public LORNETIATextMeshProUGUI TPValueText;
	public UITweenController CollectTween;

	bool mIsCollected = false;
	
	
	public void Populate(RewardEntry reward)
	{


		//store image's rect size
		Vector2 imageSize = AwardIcon ? AwardIcon.rectTransform.rect.size : Vector2.zero;

		
		if (AwardIcon)
		{
			if(reward.ItemRewarded != null)
			{
				if(reward.ItemRewarded.Currency != null)
				{
					reward.ItemRewarded.Currency.LoadTextureToImage(AwardIcon);
					if(TPValueText) TPValueText.gameObject.SetActive(false);
				}
				else
				{
					MisaFen.Singleton<SharedSpritesHolder>.Instance.LoadMapRewardSpriteToImage(AwardIcon, reward, LoadMapRewardSpriteCallback, imageSize);
					if(reward.ItemRewarded.Poster != null && String.IsNullOrEmpty(reward.ItemRewarded.Poster.WrestlerID))
					{
						if(TPValueText)
						{
						}
					}
					else
					{
						if(TPValueText) TPValueText.gameObject.SetActive(false);
					}
				}
			}
		}
		
		if (AmountText)
		{
			if (reward.Amount > 0)
			{
				AmountText.gameObject.SetActive(true);
				AmountText.text = "+ " + reward.Amount.ToString();
			}
			else
			{
				AmountText.gameObject.SetActive(false);
			}
		}
		
		SetCollected(false);
	}

	void LoadMapRewardSpriteCallback( string textureName, Texture loadedTexture, object loadTextureCallbackParam )
	{
		//restore image's rect size (which was changed by sprite) using acquired size from image property
		Vector2 imageSize = (Vector2)loadTextureCallbackParam;
		if(AwardIcon.sprite != null)
		{
			// Fits the sprite into the stored box and keeps its aspect. A wide sprite takes the
			// full width: bounds 4x2 into a 100x100 box gives 100x50. Otherwise it takes the full
			// height: 2x4 gives 50x100. A zero-height sprite leaves the size unchanged.
			if(AwardIcon.sprite.bounds.size.x > AwardIcon.sprite.bounds.size.y)
			{
				AwardIcon.rectTransform.sizeDelta = new Vector2(imageSize.x, AwardIcon.sprite.bounds.size.y * imageSize.x / AwardIcon.sprite.bounds.size.x);
			}
			else if( AwardIcon.sprite.bounds.size.y > 0.0f )
			{
				AwardIcon.rectTransform.sizeDelta = new Vector2(AwardIcon.sprite.bounds.size.x * imageSize.y / AwardIcon.sprite.bounds.size.y, imageSize.y);
			}
		}
	}
	
	public void SetTint(Color color)
	{
		if(TileBackground)
		{
			TileBackground.color = color;
		}
	}
	
	public void Collect()
	{
		if(CollectTween)
		{
			CollectTween.Play();
			
			mIsCollected = true;
		}
	}
	
	public void SetCollected(bool isCollected)
	{
		bool tweenIsPlaying = false;
		if(CollectTween)
		{
			tweenIsPlaying = CollectTween.AnyTweenPlaying();
		
			if(isCollected)
			{
				// Snaps to the end state only when no tween is running, so an animation started by
				// Collect is not cut short; the collected icon is likewise left untouched while a
				// tween plays.
				if(!tweenIsPlaying) CollectTween.ForceEnd();
			}
			else
			{
				CollectTween.ResetToBeginning();
			}
		}
		
		if(CollectedIcon && !tweenIsPlaying) CollectedIcon.gameObject.SetActive(isCollected);
		
		mIsCollected = isCollected;
	}
}
