/*
 * Caps this object's width at the smaller of its preferred width and maxWidth, taking maxWidth
 * each frame from a ContentSizeFitterMaxWidthField on the same object if present; -1 disables it.
 */
using UnityEngine;
using UnityEngine.UI;

public class ContentSizeFitterMaxWidth : ContentSizeFitter {

	public RectTransform rect;
	private float lastKnownPrefWidth = 0;

	public float maxWidth = -1;

	// Use this for initialization
	void Start () {
		if(gameObject.GetComponent<ContentSizeFitterMaxWidthField>() != null){
			maxWidth = gameObject.GetComponent<ContentSizeFitterMaxWidthField>().maxWidth;
		}

		rect = gameObject.GetComponent<RectTransform> ();
	}
	
	// Update is called once per frame
	void Update () {
		if(gameObject.GetComponent<ContentSizeFitterMaxWidthField>() != null){
			maxWidth = gameObject.GetComponent<ContentSizeFitterMaxWidthField>().maxWidth;
		}

		if(maxWidth!=-1 && rect!=null)
        {
			//make sure it is unconstrained
			if (horizontalFit != FitMode.Unconstrained) {
				// The base fitter's horizontal fit is forced off so it cannot override the clamp.
				horizontalFit = FitMode.Unconstrained;
			}

			float prefWidth = LayoutUtility.GetPreferredWidth (rect);

			// Because the cache holds preferred width only, a new maxWidth is applied only once
			// preferred width also changes.
			if (lastKnownPrefWidth == prefWidth) {
				return;
			} else {
				lastKnownPrefWidth = prefWidth;
			}

			if(prefWidth>maxWidth){
				rect.SetWidth (maxWidth);
			} else {
				rect.SetWidth (prefWidth);
			}
        }
	}
}
