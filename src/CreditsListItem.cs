/*
 * Renders one credits entry as either an image or a text line, switching the other element off. It
 * sizes its layout row to the entry's computed height, and Populate chooses the image path
 * whenever the entry has a texture.
 */
using UnityEngine;
using UnityEngine.UI;
using MisaFen;
using TMPro;

public class CreditsListItem : MonoBehaviour {
    public LORNETIATextMeshProUGUI creditLabel;
    public Image creditImage;
    public Outline creditOutline;

    public LayoutElement  layoutElement;

    private CreditsTileData data;


    private void PopulateTexture() {
        if (creditLabel != null) {
            creditLabel.gameObject.SetActive(false);
        }

        if (creditImage != null) {
            creditImage.gameObject.SetActive(true);
            // The sprite spans the whole texture and has a centered pivot.
            creditImage.sprite = Sprite.Create(data.texture, new Rect(0, 0, data.texture.width, data.texture.height), Vector2.one / 2);
            creditImage.color = data.color;

            RectTransform rectTransform = (RectTransform)creditImage.GetComponent(typeof(RectTransform));
            if (rectTransform != null) {
                // A negative w or h means the texture's own size is used; for example, w of -1 on
                // a 512-wide texture gives 512. Zero is kept as zero.
                rectTransform.sizeDelta = new Vector2(data.w < 0 ? data.texture.width : data.w, data.h < 0 ? data.texture.height : data.h);
            }
        }


        if (layoutElement != null) {
            // Both min and preferred height are set, so layout can't shrink the row below the
            // height the scroller uses for the cell.
            layoutElement.preferredHeight = data.height;
            layoutElement.minHeight = data.height;
        }
    }

    private void PopulateText() {
        if (creditLabel != null) {
            creditLabel.gameObject.SetActive(true);
            creditLabel.color = data.color;
            // The entry's text goes through the localization lookup before it is displayed.
            creditLabel.text = LORNETIALocalization.Get(data.text);
        }
        if (creditOutline != null) {
            creditOutline.effectColor = data.outlineColor;
        }

        if (creditImage != null) {
            creditImage.gameObject.SetActive(false);
        }


        if (layoutElement != null) {
            layoutElement.preferredHeight = data.height;
            layoutElement.minHeight = data.height;
        }
    }

    public void Populate(CreditsTileData data) {
        this.data = data;
        if (data.texture != null) {
            PopulateTexture();
        }
        else {
            PopulateText();
        }
    }

}
