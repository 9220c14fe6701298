/*
 * Shows a currency reward as an icon and amount label, and opens loot details when clicked. The
 * RewardEntry overload picks the currency data, or loads a non-currency item's sprite through
 * SharedSpritesHolder. It then forwards to the CurrencyData overload. That overload sets the
 * label, rebuilds CurrencyReward from the data and amount, and sets OnClickCallback to
 * OnClickDefault, which OnClick invokes.
 */
using UnityEngine;
using TMPro;
using UnityEngine.UI;
using MisaFen;

public class CurrencyTileScript : MonoBehaviour {
	
	public enum TileMode
	{
		WithAmount,
		WithoutAmount
	}
	public TileMode mode;

	public RewardEntry CurrencyReward;
	public Image Icon;
	public LORNETIATextMeshProUGUI Amount;
	public LORNETIATextMeshProUGUI AmountAltDisplay;
	public GameObject AmountObject;
	public UITweenController RevealAltCountTween;
	public UITweenController ResetAltCountTween;
	
	public delegate void CallbackDelegate( CurrencyTileScript _p );
	public CallbackDelegate OnClickCallback;

	[SerializeField]
	private Button mButton;

	[SerializeField]
	private CanvasGroup mCanvas;
	
	void Start ()
	{
	}
	
	public void ButtonActive( bool _tf ) 
	{
		if( mButton != null )	{
			mButton.interactable = _tf;
		}
		
		if( mCanvas != null )	{
			mCanvas.interactable= _tf;
		}
	}
	
	public void Populate( RewardEntry entry, bool UseAltLabel = false )
	{
		CurrencyReward = entry;
		
		CurrencyData currencyData = null;
		// With a null ItemRewarded only the entry is stored; no label, icon or click callback is
		// set.
		if( entry.ItemRewarded != null )
		{
			if( entry.ItemRewarded.ItemType == InventoryItemType.Currency && entry.ItemRewarded.Currency != null )
			{
				currencyData = entry.ItemRewarded.Currency;
			}
			else if(Icon)
			{
				Singleton<SharedSpritesHolder>.Instance.LoadMapRewardSpriteToImage(Icon, entry);
			}
			
			Populate( currencyData, entry.Amount, UseAltLabel );
			
			OnClickCallback = OnClickDefault;
		}
	}
	
	public void Populate(CurrencyData currencyData, int amount, bool UseAltLabel = false)
	{
		if (Icon && currencyData != null)
			{ currencyData.LoadTextureToImage(Icon); }
		
		
		if (Amount)
		{		if( MisaFen.Singleton<PlayerInfoScript>.Instance.StateData.IsFactionFeud)
				{
				Amount.text = "+" + amount.ToString() + "% HP";
				}
				else
				{
				Amount.text = "x " + amount.ToString();
				}
			AmountObject.SetActive( mode == TileMode.WithAmount );
			
			// The alternate label gets the "x N" text and the main label is hidden, so
			// AmountAltDisplay must be assigned whenever this is requested.
			if(UseAltLabel)
			{
				AmountAltDisplay.text = "x " + amount.ToString();
				Amount.gameObject.SetActive(false);
			}
		}
		
		// The stored reward is replaced only when there is currency data. For non-currency items
		// CurrencyReward keeps the original entry, and OnClickDefault then shows nothing because
		// it requires a currency.
		if( currencyData != null && Amount != null)
		{
			InventoryItem item = new InventoryItem( currencyData );
			RewardEntry r = new RewardEntry( item, amount );
			CurrencyReward = r;
		}

		OnClickCallback = OnClickDefault;	
	}
	
	public void ShowCurrencyText(bool show)
	{
		Amount.gameObject.SetActive(show);
	}
	
	// Update is called once per frame
	void Update () 
	{
	}
	
	public void OnClick()
	{
		if( OnClickCallback != null ) { OnClickCallback( this ); }
	}
	
	public void OnClickDefault( CurrencyTileScript _p )
	{	
        if(_p != null && _p.CurrencyReward != null && _p.CurrencyReward.ItemRewarded != null && _p.CurrencyReward.ItemRewarded.Currency != null)
        {
			InventoryModalsScript.ShowLoot(_p.CurrencyReward.ItemRewarded.Currency, _p.CurrencyReward.Amount);
        }
	}
}
