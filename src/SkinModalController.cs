/*
 * Popup content that shows one skin with its wrestler's name, tagline and a description.
 * PushRoutine reads its inputs from the ScreenInfo under the KEY_ constants, fills the labels and
 * starts an on-demand icon load. PostPush then adds a Loot or Purchase button to the frame and
 * wires it to the supplied select tile. PopRoutine cancels the icon load before the base pop.
 */
using MisaFen;
using System.Collections;
using System.Collections.Generic;
using TMPro;
using UnityEngine;
using UnityEngine.UI;

public class SkinModalController : PopupContentScreen {
    [Header("Content")]
    public Image SkinIcon;
    public LORNETIATextMeshProUGUI val_WrestlerName;
    public LORNETIATextMeshProUGUI val_WrestlerTagline;
    public LORNETIATextMeshProUGUI val_SkinDesc;

    public const string KEY_WRESTLER = "wrestler";
    public const string KEY_SKIN_VISUAL = "skinVisual";
    public const string KEY_SKIN_DESC = "skinDesc";
    public const string KEY_SKIN_CURRENCY_ICON = "skinCurrencyIcon";
    public const string KEY_SKIN_COST = "skinCost";
    public const string KEY_SKIN_SELECT_TILE = "skinSelectTile";
    public const string KEY_MODE = "mode";
    
    /// <summary>
    /// Holds the handle returned by the icon load so that CancelSkinIconLoad can stop that same
    /// load.
    /// </summary>
    int skinIconLoadId;
    string skinCurrencyIcon;
    string skinCost;
    Mode modalMode;
    RosterSkinSelectTileScript skinSelectTile;

    public enum Mode { Unavailable, Loot, Purchase }

    public override IEnumerator PushRoutine(UIScreen.ScreenInfo info) {
        // Both objects are used below without null checks, so callers must supply them.
        WrestlerItem w = info.Get<WrestlerItem>(KEY_WRESTLER);
        SkinVisualData skinVis = info.Get<SkinVisualData>(KEY_SKIN_VISUAL);
        string skinDesc = info.TryGet<string>(KEY_SKIN_DESC);
        skinCurrencyIcon = info.TryGet<string>(KEY_SKIN_CURRENCY_ICON);
        skinCost = info.TryGet<string>(KEY_SKIN_COST);
        modalMode = info.TryGet<Mode>(KEY_MODE);
        skinSelectTile = info.TryGet<RosterSkinSelectTileScript>(KEY_SKIN_SELECT_TILE);

        SetTitle(skinVis.SkinName, false);


        skinIconLoadId = LORNETIAResourceManager.Instance.LoadOnDemandLooseTextureToImage(skinVis.SkinIcon, SkinIcon);

        val_WrestlerName.text = w.Form.Name;
        val_WrestlerTagline.text = w.Form.Title;

        // The tagline takes the gem colour of the first innate card. Index 0 is read directly, so
        // the list must have at least one element.
        if (w.InnateCards[0] != null) {
            val_WrestlerTagline.color = w.InnateCards[0].Form.GetGemColorForText();
        }

        // A missing description clears any text left from an earlier showing.
        val_SkinDesc.text = !string.IsNullOrEmpty(skinDesc) ? skinDesc : string.Empty;

        return base.PushRoutine(info);
    }

    /// <summary>
    /// The frame and its buttons are built by the base PostPush, after PushRoutine, so the mode's
    /// button is set up here.
    /// </summary>
    public override void PostPush() {
        base.PostPush();
        // Unavailable adds no button. Loot and Purchase subscribe to the tile's handlers, so
        // callers must pass KEY_SKIN_SELECT_TILE in those modes.
        switch (modalMode)
        {
            case Mode.Loot:
                popupFrame.buttonOK.gameObject.SetActive(true);
                popupFrame.PopulateOkButton(LORNETIALocalization.Get("!!BUTTON_FIND_IN_LOOT"));
                popupFrame.onClickOK += skinSelectTile.OnClickLootConfirmed;
                break;
            case Mode.Purchase:
                popupFrame.buttonPurchase.gameObject.SetActive(true);
                popupFrame.PopulatePurchaseButton(LORNETIALocalization.Get("!!BUTTON_UNLOCK"), skinCost, skinCurrencyIcon);
                popupFrame.onClickPurchase += skinSelectTile.OnClickUnlockConfirmed;
                break;
        }
    }

    public override IEnumerator PopRoutine() {
        // Stops the load started in PushRoutine and removes its loading indicator from SkinIcon.
        CancelSkinIconLoad();
        return base.PopRoutine();
    }

    private void CancelSkinIconLoad() {
        LORNETIAResourceManager.Instance.StopLoadResourceCoroutine(skinIconLoadId, true);
        LORNETIAResourceManager.Instance.RemoveOdlLoadingIcon(SkinIcon);
    }

    public void PlayShrinkFrameTween() {
        // PreventTweens is set before the frame's shrink-hide tween is played directly.
        PreventTweens = true;
        popupFrame.shrinkHidePopupTween.Play();
    }
}
