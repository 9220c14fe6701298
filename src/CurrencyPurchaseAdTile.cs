/*
 * Base for store tiles backed by ads. On Start it wires the GameObject's Button to the overridable
 * TileClicked and caches any CanvasGroup. EnableButton then toggles interactability and shows full
 * or half opacity.
 */
using UnityEngine;
using MisaFen;
using UnityEngine.UI;

public class CurrencyPurchaseAdTile : CurrencyPurchaseTile {
	
	protected CanvasGroup canvasGroup;
	protected Button button;
	
	// Use this for initialization
	void Start () {
		Setup();
	}
	
public virtual void TileClicked(){}
	
	protected virtual void Setup()
	{
		// Both components are optional, and EnableButton skips whichever one is missing.
		button = this.gameObject.GetComponent( typeof(Button) ) as Button;
		if( button != null )
		{
			button.onClick.AddListener( ()=> { TileClicked(); });
		}
		
		canvasGroup = this.gameObject.GetComponent( typeof(CanvasGroup) ) as CanvasGroup;
	}


public virtual void OnEnable(){}
public virtual void OnDisable(){}

	public void EnableButton( bool b)
	{
		if( button != null)
		{
			button.interactable = b;
		}

		if( canvasGroup != null)
		{
			if( b == true )
				canvasGroup.alpha = 1.0f;
			else
				canvasGroup.alpha = 0.5f;
		}
	}
}
