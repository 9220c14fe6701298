/*
 * Lays out a prefab button both in the editor and at runtime, using two inspector checkboxes as
 * one-shot commands that Update clears as it runs them. AutoAssign fills the RectTransform fields
 * by searching children for known sprite names and label names. ApplyConformity then resets scales
 * and rewrites size, anchors, offsets and text settings, choosing the priced layout when a cost
 * label is assigned and the plain one otherwise.
 */
using UnityEngine;
using UnityEngine.UI;
using TMPro;
using System.Collections.Generic;

[ExecuteInEditMode]
public class ButtonConformityHelper : MonoBehaviour {

    [Tooltip("If unset will use this GO's Rect")]
    public RectTransform MainRect;
    [Tooltip("Main Button Graphic")]
    public RectTransform BGRect;
    [Tooltip("Main Button Label")]
    public RectTransform MainLabel;

    [Tooltip("Cost Background")]
    public RectTransform CostBGRect;
    [Tooltip("Cost Label")]
    public RectTransform CostLabel;
    [Tooltip("The Currency Icon")]
    public RectTransform IconRect;

    [Header("ASSIGN")]
    [Tooltip("attempts to auto set values absed on common setups, prone to come error")]
    public bool AutoAssign;

    [Header("CONFORM")]
    public bool ApplyConformity;
    [Tooltip("-1 to autoset width, 0 to keep current width, or any other number to set that value")]
    public float setWidth = -1;

    float defaultWidth = 200;
    float defaultCostWidth = 220;

	void Start () {
	}
	
	// Update is called once per frame
	void Update () {
		if (AutoAssign) {
			AutoAssign = false;

			MainRect = gameObject.GetComponent<RectTransform> ();

			// The search includes this object itself, and when several children match, the last
			// one found wins.
			Image[] imgs = transform.GetComponentsInChildren<Image> ();
			for (int i = 0; i < imgs.Length; i++) {
				List<string> bgs = new List<string> ();
				bgs.Add ("UI_Button_Black");
				bgs.Add ("UI_Button_Blue");
				bgs.Add ("UI_Button_Gold");
				bgs.Add ("UI_Button_Green");
				bgs.Add ("UI_Button_Grey");
				bgs.Add ("UI_Button_Orange");
				bgs.Add ("UI_Button_Red");
				bgs.Add ("UI_Button_White");

				List<string> costbgs = new List<string> ();
				costbgs.Add ("UI_Button_PriceCover");
				costbgs.Add ("UI_Button_PriceBottom");

				// Sprite names must match a list entry exactly, while the icon is picked by
				// GameObject name containing "icon".
				if (bgs.Contains (imgs [i].sprite.name)) {
					BGRect = imgs [i].gameObject.GetComponent<RectTransform> ();
				} else if (costbgs.Contains (imgs [i].sprite.name)) {
					CostBGRect = imgs [i].gameObject.GetComponent<RectTransform> ();
				} else if (imgs [i].name.Contains ("icon")) {
					IconRect = imgs [i].gameObject.GetComponent<RectTransform> ();
				}
			}

			LORNETIATextMeshProUGUI[] labels = transform.GetComponentsInChildren<LORNETIATextMeshProUGUI> ();
			for (int i = 0; i < labels.Length; i++) {
				// Any label whose name contains "val" becomes the cost label; every other label
				// becomes the main label.
				if (labels [i].name.Contains ("val")) {
					CostLabel = labels [i].gameObject.GetComponent<RectTransform> ();
				} else {
					MainLabel = labels [i].gameObject.GetComponent<RectTransform> ();
				}
			}
		}

		if (ApplyConformity) {
			ApplyConformity = false;

			// The priced layout depends on the cost label alone, not on the cost background.
			bool hasCost = CostLabel != null;

			if (MainRect == null) {
				MainRect = gameObject.GetComponent<RectTransform> ();
			}
			if (MainRect != null) {
				MainRect.localScale = Vector3.one;
			}
			if (BGRect != null) {
				BGRect.localScale = Vector3.one;
			}
			if (MainLabel != null) {
				MainLabel.localScale = Vector3.one;
			}
			if (CostBGRect != null) {
				CostBGRect.localScale = Vector3.one;
			}
			if (CostLabel != null) {
				CostLabel.localScale = Vector3.one;
			}
			if (IconRect != null) {
				IconRect.localScale = Vector3.one;
			}

			float finalWidth = MainRect.GetWidth();
			// Example: -1 gives 220 wide with a cost label and 200 without; 0 or any other
			// non-positive value keeps the current width; 150 gives 150. Height is 80 with cost
			// and 65 without.
			if (setWidth == -1) {
				finalWidth = hasCost ? defaultCostWidth : defaultWidth;
			} else if(setWidth > 0){
				finalWidth = setWidth;
			}

			RectTransformExtensions.SetSize (MainRect, new Vector2(finalWidth, hasCost ? 80 : 65));

			// When the background is the root rect, stretching it to its parent would undo the
			// size just set, so it is left alone.
			if (MainRect != null && BGRect != null && MainRect == BGRect) {
				// they are the same
			} else if (BGRect != null) {
				// Full-stretch anchors with zero size delta and position make the background
				// exactly fill the button.
				BGRect.anchorMin = Vector2.zero;
				BGRect.anchorMax = Vector2.one;
				BGRect.anchoredPosition =  Vector3.zero;
				BGRect.sizeDelta = Vector2.zero;
			}

			if (MainLabel != null) {
				LORNETIATextMeshProUGUI tmp = MainLabel.GetComponent<LORNETIATextMeshProUGUI> ();
				tmp.fontStyle = FontStyles.Bold;
				tmp.fontMaterial = tmp.font.material;

				// This 10–35 range only matters if auto-sizing is already on, since it is switched
				// on here only for the cost label.
				tmp.fontSizeMin = 10;
				tmp.fontSizeMax = 35;
				tmp.alignment = TextAlignmentOptions.Center;
			}

			if (hasCost) {
				//make the label pin correctly
				if (MainLabel != null) {
					MainLabel.anchorMin = Vector2.zero;
					MainLabel.anchorMax = Vector2.one;

					// With height 80, this leaves the main label a 50-unit band at the top,
					// starting 80 units from the left to clear the icon.
					MainLabel.offsetMin = new Vector2 (80, 30);
					MainLabel.offsetMax = new Vector2 (-10, 0);

					LORNETIATextMeshProUGUI tmp = MainLabel.GetComponent<LORNETIATextMeshProUGUI> ();
					tmp.alignment = TextAlignmentOptions.MidlineLeft;
				}

				//move the value label to the right bottom left and match the cost bg
				if (CostLabel != null) {
					CostLabel.anchorMin = Vector2.zero;
					CostLabel.anchorMax = Vector2.one;

					// Insets of 3.55 below and 46.35 above leave a 30.1-unit band along the bottom
					// of an 80-unit button, under the main label.
					CostLabel.offsetMin = new Vector2 (80, 3.55f);
					CostLabel.offsetMax = new Vector2 (-10, -46.35f);

					LORNETIATextMeshProUGUI tmp = CostLabel.GetComponent<LORNETIATextMeshProUGUI> ();
					tmp.fontStyle = FontStyles.Normal;
					tmp.fontMaterial = tmp.font.material;
					tmp.enableAutoSizing = true;
					tmp.fontSizeMin = 10;
					tmp.fontSizeMax = 25;
					tmp.alignment = TextAlignmentOptions.MidlineLeft;
				}

				//make the cost bg look like the bottom bg and match the main graphic bg
				if (CostBGRect != null) {
					CostBGRect.anchorMin = Vector2.zero;
					CostBGRect.anchorMax = Vector2.one;
					CostBGRect.anchoredPosition = Vector2.zero;
					CostBGRect.sizeDelta = Vector2.zero;

					//fix color
					CostBGRect.GetComponent<Image> ().color = new Color(0, 0, 0, 0.75f);
				}

				//position icon
				if (IconRect != null) {
					IconRect.anchorMin = new Vector2 (0, 0.5f);
					IconRect.anchorMax = new Vector2 (0, 0.5f);
					// Centred 34.6 from the left and 64 wide, the icon spans about 2.6 to 66.6,
					// inside the 80-unit left inset of both labels.
					IconRect.anchoredPosition = new Vector2 (34.6f, 0);
					IconRect.sizeDelta = new Vector2 (64, 64);
				}
			} else {
				if (MainLabel != null) {
					MainLabel.anchorMin = Vector2.zero;
					MainLabel.anchorMax = Vector2.one;

					// Without a cost, the label fills the full height with 20 units of padding on
					// each side and keeps the centred alignment set above.
					MainLabel.offsetMin = new Vector2 (20, 0);
					MainLabel.offsetMax = new Vector2 (-20, 0);
				}
			}
		}
	}
}
