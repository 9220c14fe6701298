/*
 * Caps this object's height at the smaller of its preferred height and maxHeight, re-reading
 * maxHeight each frame from a ContentSizeFitterMaxHeightField on the same object when there is
 * one; -1 turns the cap off.
 */
using UnityEngine;
using UnityEngine.UI;

public class ContentSizeFitterMaxHeight : ContentSizeFitter {

	public RectTransform rect;
	private float lastKnownPrefHeight = 0;

	public float maxHeight = -1;

	// Use this for initialization
	void Start () {
		if(gameObject.GetComponent<ContentSizeFitterMaxHeightField>() != null){
			maxHeight = gameObject.GetComponent<ContentSizeFitterMaxHeightField>().maxHeight;
		}

		rect = gameObject.GetComponent<RectTransform> ();
	}
	
	// Update is called once per frame
	void Update () {
		if(gameObject.GetComponent<ContentSizeFitterMaxHeightField>() != null){
			maxHeight = gameObject.GetComponent<ContentSizeFitterMaxHeightField>().maxHeight;
		}

		if(maxHeight!=-1 && rect!=null)
        {
			//make sure it is unconstrained
			if (verticalFit != FitMode.Unconstrained) {
				// Switching off the base fitter's vertical fit stops it from overwriting the
				// clamped height.
				verticalFit = FitMode.Unconstrained;
			}

			float prefHeight = LayoutUtility.GetPreferredHeight (rect);

			if (lastKnownPrefHeight == prefHeight) {
				return;
			} else {
				lastKnownPrefHeight = prefHeight;
			}

			// Example: preferred 300 with a maximum of 200 gives 200, while preferred 150 gives
			// 150.
			if(prefHeight>maxHeight){
				rect.SetHeight (maxHeight);
			} else
            {
				rect.SetHeight (prefHeight);
			}
        }
	}
}
