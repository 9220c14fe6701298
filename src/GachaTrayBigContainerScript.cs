/*
 * Reveals one gacha reward on a large container by retexturing it, building a tile for the reward
 * and playing tweens, effects and sounds. Populate retextures every child renderer for the entry,
 * builds either a poster panel or an item tile, parents it under one of three attach points and
 * sets the rarity stars. The public IEnumerator methods (star stamping, shatter and the
 * card-to-item, poster or shard reveals) return coroutines that a caller can yield on, and most
 * pace themselves with fixed waits. They share Entry, mTileObj, mShatterObj and mCurrentRarityIdx,
 * so Populate must run before them. ResetContainer clears what the previous reveal left behind.
 */
using System.Collections;
using System.Collections.Generic;
using UnityEngine;
using UnityEngine.UI;
using MisaFen;
using TMPro;

public class GachaTrayBigContainerScript : MonoBehaviour
{
  /// <summary>
  /// Set by Populate and read by the star, shatter, skin and poster methods, so all of those
  /// require a prior Populate.
  /// </summary>
  public RewardEntry Entry;
  public GameObject RarityStarParent;
  /// <summary>
  /// Star i is shown only when the reward's Rarity is greater than i, so rarity 3 lights indices 0,
  /// 1 and 2.
  /// </summary>
  public GameObject[] RarityStars;
  /// <summary>
  /// Matched to RarityStars by index; a missing or null entry skips both the tween and the stamp
  /// for that star.
  /// </summary>
  public UITweenController[] RarityTweens;
  
  [Header ("Card Reveal Tweens")]
  public UITweenController ShowCardSinglePullTween;
  public UITweenController ShowCardTrayToCenterTween;
  public UITweenController ShowCardTrayToCornerTween;
  
  [Header ("Card Scan Tween and Item Reveals")]
  public UITweenController ShowCardScanningTween;
  public UITweenController ShowItemRevealTween;
  public UITweenController HideItemTween;

  public UITweenController ShowBlueprintTier1RevealTween;
  public UITweenController ShowBlueprintTier2RevealTween;
  public UITweenController ShowBlueprintTier3RevealTween;
  public UITweenController HideBlueprintTween;
  public UITweenController DupeBlueprintToShardTween;

  public UITweenController ShowShardTween;
  public UITweenController ShowShardFastTween;
  public UITweenController HideShardTween;
  
  public UITweenController DuplicateBlueprintTextTween;

  public UITweenController FadeItemTween;
  public UITweenController FadePosterTween;
  public UITweenController FadeAndSlideShardTween;
  public UITweenController SlideShardTween;
  public UITweenController ResetShardTween;  
  public UITweenController BlueprintToMorphTween;
  public UITweenController DupeToShardTween;
  public UITweenController[] SprawlPlansTweens;
  public UITweenController CardToHexTween;
  public UITweenController DigitizePosterTween;
  public GameObject BigContainerObject;
  public GameObject UIContainerObject;
  public GameObject UIGachaCard_Holder;
  public Image UIGachaCard;
  public Transform BulletStampSpawnPoint;
  public GameObject BulletStampVFX;
  public GameObject GachaContainerShatterPrefab;
  public GameObject NotNewVFXPrefab;
  public AudioClip GachaStampSound;
  public AudioClip GachaShatterSound;
  public AudioClip GachaNotNewSound;
  public AudioClip GachaShowSound;
  public AudioClip ShowShardSound;
  public LORNETIATextMeshProUGUI val_blueprintMessage;

  private GameObject TheContainer;
  public GameObject ItemAttachPoint;
  public GameObject ShardAttachPoint;
  public GameObject PosterAttachPoint;
  /// <summary>
  /// Current reward tile; ResetContainer destroys it, and the skin and poster methods fetch
  /// components from it.
  /// </summary>
  private GameObject mTileObj;
  /// <summary>
  /// Written by ShowStarSequence just before StampStarVFXSequence reads it to place the stamp.
  /// </summary>
  private int mCurrentRarityIdx;
  private GameObject mShatterObj;
  public int Slot;

  /// <summary>
  /// Seconds waited before each lit star is stamped.
  /// </summary>
  public float StarStampInterval = 0.1f;
  public float LightBeamAngleIncrement = 20f;

  public void Populate (RewardEntry entry, bool populateRevealTile = true, bool populateStar = true)
  {
    Entry = entry;
    // Clears the previous tile, shatter object, stars and attach points before anything new is
    // built.
    ResetContainer();
    
    // show big chest
    
    Texture newTexture = SharedSpritesHolder.Instance.GetBigContainerPrefabTexture(entry);
    
    // Passing true includes inactive children, so hidden parts are retextured too; reading
    // .material gives each renderer its own material instance.
    Renderer[] rend = this.GetComponentsInChildren<Renderer>(true);
    for (int i = 0; i < rend.Length; i++) 
    {
      rend[i].material.SetTexture("_MainTex", newTexture);
    }
    
    if(populateRevealTile)
    {
      PopulateGachaRevealTile (entry);
    }
    
    if( populateStar)
    {
      ShowStars();
    }
  }

  public void PopulateGachaRevealTile (RewardEntry entry, bool showCurrencyAmount = true)
  {
    // destroy previous items
    
    ItemAttachPoint.transform.DestroyAllChildren();
    ShardAttachPoint.transform.DestroyAllChildren();
    PosterAttachPoint.transform.DestroyAllChildren();

    bool isPoster = false;
    bool isShard = false;
    
    // check for poster (not using IsPoster () function - over complicated)
    if(entry.ItemRewarded.Poster != null)
    {
      // Poster rewards use a display-only item panel; the 0.2 scale is replaced by 0.23 once it is
      // parented below.
      mTileObj = ItemManager.Instance.PopulateItemPanel (gameObject, entry, PosterTileMode.DisplayOnly);
      mTileObj.ChangeLayer(gameObject.layer);
      mTileObj.transform.localScale = new Vector3 (0.2f,0.2f,1f);
      isPoster = true;

      // Readies the poster tile for the hex reveal that PlayPosterHexShowEffect later shows.
      PrepPosterHexShowEffect();
    }
    else
    {
      ItemTileScript tileScript = ItemTileScript.CreateItemTile(gameObject.transform);
      
      // A currency of the character-shard category is treated as a shard, which puts its number to
      // the right instead of below.
      if (entry.ItemRewarded.Currency != null && entry.ItemRewarded.Currency.CurrencyCategory == CurrencyCategoryEnum.CharacterShard) 
      {
        isShard = true;
      }

      tileScript.Populate(entry, isShard ? ItemNumberOrientation.Right : ItemNumberOrientation.Below);
      mTileObj = tileScript.gameObject;
      mTileObj.ChangeLayer(gameObject.layer);
      mTileObj.transform.localScale = new Vector3 (0.5f,0.5f,1f);
      // The tile is only for display, so its button is made non-interactive.
      mTileObj.GetComponent<Button>().interactable = false;
    }

    // set big container to this
    TheContainer = UIContainerObject;
    UIContainerObject.SetActive (false);

    if(UIGachaCard != null)
    {
      UIGachaCard.color = Color.white;
    }

    // Only the attach point matching the tile type is activated, at alpha 0 so a reveal tween can
    // fade it in; ResetContainer later restores alpha 1.
    if (isPoster) 
    {
      PosterAttachPoint.SetActive(true);
      PosterAttachPoint.GetComponent<CanvasGroup>().alpha = 0f;
      
      // SetParent keeps the world transform, so the poster's scale is set afterward to make it
      // local to the attach point.
      mTileObj.transform.SetParent (PosterAttachPoint.transform);
      mTileObj.transform.localScale = new Vector3 (0.23f,0.23f,1f);
    } 
    else if (isShard) 
    {
      ShardAttachPoint.SetActive(true);
      ShardAttachPoint.GetComponent<CanvasGroup>().alpha = 0f;

      mTileObj.transform.SetParent (ShardAttachPoint.transform);
    } 
    else
    {
      ItemAttachPoint.SetActive(true);
      ItemAttachPoint.GetComponent<CanvasGroup>().alpha = 0f;

      mTileObj.transform.SetParent (ItemAttachPoint.transform);
    }
  }

  public void ShowStars ()
  {
    // The no-tier sprite is the default; posters that recruit a wrestler use the tier-0 rarity
    // sprite instead.
    Sprite starSprite = SharedSpritesHolder.Instance.NoTierRarityStarSprite;

    if (Entry.ItemRewarded.Poster != null && Entry.ItemRewarded.Poster.WrestlerToRecruit != null) {
      starSprite = SharedSpritesHolder.Instance.GetRarityStarSprite (0);
    }

    for (int i = 0; i < RarityStars.Length; i++)
    {
      if (RarityStars [i] != null) 
      {
        RarityStars [i].SetActive (Entry.ItemRewarded.Rarity > i);

        // Every Image under the star, including inactive ones, gets the chosen sprite.
        var images = RarityStars [i].GetComponentsInChildren<UnityEngine.UI.Image> (true);
        foreach (var img in images) { 
          img.sprite = starSprite;
        }
      }
    }
  }

  public IEnumerator ShowStarSequence ()
  {
    RarityStarParent.SetActive (true);
    
    // Runs from the top star down. With 5 stars and rarity 3, indices 4 and 3 pass with no wait,
    // then 2, 1 and 0 are each stamped after StarStampInterval, so star 0 comes last.
    for (int i = RarityStars.Length-1; i >= 0; i--)
    {
      var should_active = Entry.ItemRewarded.Rarity > i;

      if (should_active) {
        yield return new WaitForSeconds (StarStampInterval);
        mCurrentRarityIdx = i;

        // Without a tween for this index the star still costs the interval wait but gets no stamp.
        if (RarityTweens != null && RarityTweens.Length > i && RarityTweens [i] != null)
        {
          RarityTweens [i].Play();
          // Polled each frame so the stamp lands only after the star tween finishes.
          while (RarityTweens[i].AnyTweenPlaying())
          {
            yield return null;
          }
          yield return StartCoroutine( StampStarVFXSequence() );
        }
      }

    }
  }

  public IEnumerator ShowShatter ()
  {
    // show shatter
    mShatterObj = UnityExtensions.InstantiateAsChild(gameObject.transform.parent,GachaContainerShatterPrefab);

    LORNETIASoundPlayer.Instance.PlayOneShot(GachaShatterSound, false);
    
    // apply shatter tex
    Renderer[] rend = mShatterObj.GetComponentsInChildren<Renderer>();
    foreach (Renderer currentRenderer in rend) 
    {
       currentRenderer.material.SetTexture("_MainTex", SharedSpritesHolder.Instance.GetBigContainerPrefabTexture(Entry));
    }

    // set back z
    mShatterObj.transform.AddLocalPositionZ (-10f);

    // clear stamps
    BulletStampSpawnPoint.DestroyAllChildren();

    // The coroutine lasts as long as the shatter animation; the object is destroyed afterward.
    Animation anim = mShatterObj.GetComponentInChildren<Animation> ();
    while (anim.isPlaying) 
    {
      yield return null;
    }

    Destroy (mShatterObj);
  }

  /// <summary>
  /// Shakes the container and then either drops a stamp at the current star or, for star 0, clears
  /// the stamps and may advance the tutorial.
  /// </summary>
  private IEnumerator StampStarVFXSequence()
  {
    // play shake here
    iTween.ShakePosition(gameObject,Vector3.one * 0.05f, 0.1f);
    
    // Nonzero indices spawn a stamp VFX placed at that star's world position.
    if (mCurrentRarityIdx != 0) 
    {
        // clear stamp and replace with star stamp
        
        GameObject stampVFX = UnityExtensions.InstantiateAsChild(BulletStampSpawnPoint,BulletStampVFX);
        LORNETIASoundPlayer.Instance.PlayOneShot(GachaStampSound, false);
        stampVFX.ChangeLayer (BulletStampSpawnPoint.gameObject.layer);
        
        stampVFX.transform.position = RarityStars[mCurrentRarityIdx].transform.position;
    } 
    
    else 
    {
    
        // Clear stamps too
        BulletStampSpawnPoint.DestroyAllChildren();

        // Only runs while the first-time tutorial is incomplete; the FTUE_V2 flag selects which
        // tutorial state to advance to.
        if ( MisaFen.Singleton<TutorialController>.Instance.IsFTUEComplete() == false
             && MisaFen.Singleton<TutorialController>.Instance.IsFTUEComplete() == false )
        {
            if ( MisaFen.Singleton<UIManager>.Instance.FTUE_V2 ) {
                MisaFen.Singleton<TutorialController>.Instance.AdvanceToState("Meta1_v2_PosterEarned");
            }
            else if (MisaFen.Singleton<TutorialController>.Instance.IsBlockComplete("Backstage3_r6") == false ) 
            {
                MisaFen.Singleton<TutorialController>.Instance.AdvanceToState("Backstage3_QuestGachaRecruited");
            }
        }
    }

    // Finishes in the same frame, but as a coroutine it can be yielded on by ShowStarSequence.
    yield break;
  }

  public IEnumerator ShowCardToItemSequence ()
  {
    ShowCardScanningTween.Play();
    ShowItemRevealTween.Play();

    // A fixed one-second wait, whatever the length of the tweens.
    yield return new WaitForSeconds( 1f );
  }

  public IEnumerator ShowCardToPosterSequence (int tier = 1, bool isDuplicate = false)
  {
    // Force the tier to 2 so that new digitize tween can be used
    tier = 2;

    // Timing needed for Hex transform to start
    float waitForHexTime = 0f;

    if (tier == 1) 
    {
      ShowCardScanningTween.Play();
      ShowBlueprintTier1RevealTween.Play();
      waitForHexTime = 0.5f;
    }
    else if (tier == 2) 
    {
      ShowBlueprintTier2RevealTween.Play();
      waitForHexTime = 1f;
    }
    else if (tier == 3) 
    {
      ShowBlueprintTier3RevealTween.Play();
      waitForHexTime = 1.5f;
    }
    
    // Wait for first data card frame to "hard cut"
    yield return new WaitForSeconds( waitForHexTime );
    
    // The hex reveal starts once the wait for the card's cut has passed.
    PlayPosterHexShowEffect();

    // Timing after the hex reveal is 0.5 + 1 + 0.6 = 2.1 s for a duplicate and 3 + 0.5 = 3.5 s
    // otherwise, or 3.1 s and 4.5 s counting the first wait.
    if (isDuplicate) 
    {
      yield return new WaitForSeconds( 0.5f );

      DuplicateBlueprintTextTween.Play();
      yield return new WaitForSeconds( 1f );

      DupeBlueprintToShardTween.Play();
      yield return new WaitForSeconds( 0.6f );
    }
    else 
    {
      yield return new WaitForSeconds( 3f );

      HideBlueprintTween.Play();
      yield return new WaitForSeconds( 0.5f );      
    }
  }

  public IEnumerator ShowCardToShardSequence (bool isFast = false)
  {
    // The fast path shortens the wait to 0.4 s from 0.6 s; both paths play the same sound.
    if (isFast) {
      ShowShardFastTween.Play();
      LORNETIASoundPlayer.Instance.PlayOneShot(ShowShardSound, false);
      yield return new WaitForSeconds( 0.4f );
    }
    else {
      ShowShardTween.Play();
      LORNETIASoundPlayer.Instance.PlayOneShot(ShowShardSound, false);
      yield return new WaitForSeconds( 0.6f );
    }
  }
  
  public void PlayNotNewVFX ()
  {
    // Spawned beside the container and not destroyed here.
    GameObject notNewVFX = UnityExtensions.InstantiateAsChild(gameObject.transform.parent,NotNewVFXPrefab);

    LORNETIASoundPlayer.Instance.PlayOneShot(GachaNotNewSound, false);
  }
  
  public void ResetContainer ()
  {
    Destroy (mTileObj);

    if(mShatterObj != null)
    {
      Destroy (mShatterObj);
    }

    if(UIContainerObject != null)
    {
      UIContainerObject.SetActive(false);
    }

    foreach (var star in RarityStars) {
      if (star != null) {
        // Only the Image on each star's root object is hidden; images on its children keep their
        // alpha.
        star.GetComponent<UnityEngine.UI.Image>().SetAlpha(0f);
      }
    }

    // If any attach point is unassigned, the child clearing and the transform and alpha resets
    // below are skipped.
    if (ItemAttachPoint == null || PosterAttachPoint == null || ShardAttachPoint == null) { return; }

    ItemAttachPoint.transform.DestroyAllChildren();
    PosterAttachPoint.transform.DestroyAllChildren();
    ShardAttachPoint.transform.DestroyAllChildren();

    // Restores position, scale and alpha that the reveal tweens may have changed.
    ItemAttachPoint.transform.localPosition = Vector3.zero;
    PosterAttachPoint.transform.localPosition = Vector3.zero;
    ShardAttachPoint.transform.localPosition = Vector3.zero;

    ItemAttachPoint.transform.localScale = Vector3.one;
    PosterAttachPoint.transform.localScale = Vector3.one;
    ShardAttachPoint.transform.localScale = Vector3.one;

    ItemAttachPoint.GetComponent<CanvasGroup>().alpha = 1f;
    PosterAttachPoint.GetComponent<CanvasGroup>().alpha = 1f;
    ShardAttachPoint.GetComponent<CanvasGroup>().alpha = 1f;
  }

  public void PlaySkinDuplicateTween()
  {
    // Only skin rewards play this; the tween comes from the SkinTileScript on the current tile.
    if (Entry.ItemRewarded.Skin == null) { return; }

    SkinTileScript tileScript = mTileObj.GetComponent<SkinTileScript>();
    tileScript.PlayDuplicateTweens();
  }

  public void PlaySkinFlipOverTween()
  {
    if (Entry.ItemRewarded.Skin == null) { return; }
    SkinTileScript tileScript = mTileObj.GetComponent<SkinTileScript>();
    tileScript.PlayDuplicateFlipOverTweens();
  }

  public void PrepPosterHexShowEffect()
  {
    // Skipped for non-poster rewards, which have no PosterTileScript.
    if (Entry.ItemRewarded.Poster == null) { return; }

    PosterTileScript posterScript = mTileObj.GetComponent<PosterTileScript>();
    posterScript.PrepNewReveal();
  }

  public void PlayPosterHexShowEffect()
  {
    // Must follow PrepPosterHexShowEffect on the same tile, which PopulateGachaRevealTile does
    // when it builds a poster.
    if (Entry.ItemRewarded.Poster == null) { return; }

    PosterTileScript posterScript = mTileObj.GetComponent<PosterTileScript>();
    posterScript.ShowNewReveal();
  }
}
