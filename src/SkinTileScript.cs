/*
 * Shows one skin reward on a tile. Populate stores the reward entry, starts loading the skin icon,
 * and fills both currency labels when the reward was converted into an item. Other methods play
 * the duplicate and conversion animations, including a firework shown after a delay. Taps are
 * passed to OnClickCallback, and destroying the tile cancels the icon load.
 */
using System.Collections;
using System.Collections.Generic;
using MisaFen;
using TMPro;
using UnityEngine;
using UnityEngine.UI;

public class SkinTileScript : MonoBehaviour {
    public delegate void CallbackDelegate(SkinTileScript _p);

    public CallbackDelegate OnClickCallback;
    [SerializeField] private Image skinImage;
    [SerializeField] private LORNETIATextMeshProUGUI skinCurrencyAmount;
    [SerializeField] private GameObject CurrencyBanner;
    [SerializeField] private LORNETIATextMeshProUGUI CurrencyBannerLabel;
    [SerializeField] private GameObject FireworkBurst;
    [SerializeField] private UITweenController currencyConversionTween;
    [SerializeField] private UITweenController flashUpTween;
    [SerializeField] private UITweenController flashDownTween;
    [SerializeField] private UITweenController showDupTween;
    [SerializeField] private UITweenController hideDupTween;

    private SkinData skin;
    private int skinImageLoadId;

    public RewardEntry rewardEntry;

    public void Populate(RewardEntry entry) {
        // A null entry leaves the tile as it was and starts no load.
        if (entry == null) {
            return;
        }

        rewardEntry = entry;

        skin = entry.ItemRewarded.Skin;
        // The returned handle lets OnDestroy cancel this load.
        skinImageLoadId = LORNETIAResourceManager.Instance.LoadOnDemandLooseTextureToImage(skin.SkinVisual.SkinIcon, skinImage);
        // Both labels get the same converted amount. Without a conversion they keep their prefab
        // text.
        if(entry.ConvertedToItem != null)
        {
            CurrencyBannerLabel.text = entry.ConvertedToItem.Amount.ToString();
            skinCurrencyAmount.text = entry.ConvertedToItem.Amount.ToString();
        }
        
    }

    public void ShowCurrencyBanner() {
        CurrencyBanner.SetActive(true);
    }

    public void ShowConvertedToCurrency() {
        // The banner is hidden before the conversion tween plays.
        CurrencyBanner.SetActive(false);
        currencyConversionTween.Play();
        currencyConversionTween.ForceEnd();  // hack, currency tween sometimes doesn't reset when played multiple times in succession?
    }


    void OnDestroy() {
        CancelSkinImageLoad();
    }

    private void CancelSkinImageLoad() {
        LORNETIAResourceManager.Instance.StopLoadResourceCoroutine(skinImageLoadId, true);
        LORNETIAResourceManager.Instance.RemoveOdlLoadingIcon(skinImage);
    }

    public void PlayDuplicateTweens() {
        showDupTween.Play();
    }

    public void PlayDuplicateFlipOverTweens() {
        currencyConversionTween.Play();
        flashUpTween.Play();
        hideDupTween.Play();

        // The firework appears 0.35 seconds after the flip tweens start. The coroutine runs on
        // this MonoBehaviour, so it ends if the tile is disabled or destroyed first.
        StartCoroutine(FireworkBurstAfterDelay(0.35f));
    }
    public IEnumerator FireworkBurstAfterDelay(float delay) {
        yield return new WaitForSeconds(delay);
        // Tiles without a burst object still run the rest of the flip.
        if (FireworkBurst != null) {
            FireworkBurst.SetActive(true);
        }
    }

    private void PlayDuplicateHideTweens() {
        flashDownTween.Play();
    }

    public void OnClickTile() {
        if (OnClickCallback != null) {
            OnClickCallback(this);
        }
    }

    /// <summary>
    /// Opens the reward modal for the stored entry. It does nothing until Populate has set one.
    /// </summary>
    public void ShowItemPopup(SkinTileScript script) {
        if (rewardEntry != null) {
            InventoryModalsScript.ShowReward(rewardEntry, false);
        }
    }

}
