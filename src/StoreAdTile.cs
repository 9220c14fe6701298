/*
 * Base tile for store ads that hooks its Button's click to the overridable TileClicked. Subclasses
 * can grey the tile out through EnableButton.
 */
using UnityEngine;
using UnityEngine.UI;

public class StoreAdTile : StoreTile
{
	protected CanvasGroup		canvasGroup;
	protected Button			button;

	public virtual void TileClicked ()
	{

	}

	override public void Setup (StoreTile.OnProcess process, int idx)
	{
		base.Setup( process, idx );
		button = gameObject.GetComponent (typeof(Button)) as Button;
		if (button != null) {
			button.onClick.AddListener (
				()=> {
					TileClicked();
				}
			);
		}
		canvasGroup = gameObject.GetComponent (typeof(CanvasGroup)) as CanvasGroup;
	}

	public virtual void OnEnable()
	{
		
	}

	public virtual void OnDisable()
	{
		
	}

	public void EnableButton( bool b )
	{
		if (button != null) {
			button.interactable = b;
		}
		if (canvasGroup != null) {
			// A disabled tile drops to half opacity. Each part is skipped when its component was
			// not found during Setup.
			canvasGroup.alpha = ((b == false) ? 0.5f : 1f);
		}
	}
}
