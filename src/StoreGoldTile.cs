/*
 * Shows one currency-conversion package in the store, with its name, reward count, cost and image,
 * plus sale and discount panels that count down to saleEndDate. SetupForConversionItem reads
 * currency and store data, fills the labels and then draws the sale, discount, bonus and
 * popular-choice widgets from the tile's properties. Those properties (sale, discount, saleCount,
 * saleEndDate, prices, popularChoice) must be set before setup, since setup draws the panels from
 * their values. While a sale or discount is on, Update redraws the countdowns once per second and
 * turns each one off when its time runs out.
 */
using UnityEngine;
using UnityEngine.UI;
using System;
using TMPro;
using MisaFen;



public class StoreGoldTile : StoreTile
{


	public LORNETIATextMeshProUGUI ProductName;
	public LORNETIATextMeshProUGUI RewardLabel;
	public LORNETIATextMeshProUGUI RewardName;
	public LORNETIATextMeshProUGUI CostLabel;
	public Button ButtonBuyOffer;
	public Image CashImage;
	public Image GoldImage;
	public LORNETIATextMeshProUGUI packageNameLabel;
	public GameObject saleRoot;
	public GameObject bonusRoot;
	public LORNETIATextMeshProUGUI currencyCountLabel_Bonus;
	public LORNETIATextMeshProUGUI currencyCountLabel_Sale;
	public GameObject saleTimerRoot;
	public LORNETIATextMeshProUGUI saleTimerLabel;
	public LORNETIATextMeshProUGUI saleEndsLabel;
	public GameObject popularChoiceRoot;
	public Image saleCountSlash;
	public LORNETIATextMeshProUGUI freeLabel;
	public GameObject discountRoot;
	public GameObject discountTimerRoot;
	public LORNETIATextMeshProUGUI discountSaleTimerLabel;
	public LORNETIATextMeshProUGUI discountSaleEndsLabel;
	public Image discountPriceSlash;
	public LORNETIATextMeshProUGUI discountPriceLabel;
	public LORNETIATextMeshProUGUI bonusLabel;
	
	
	public AudioClip clickSound;

	/// <summary>
	/// Realtime of the last once-per-second refresh; -1 means no refresh yet, so the first Update
	/// redraws at once.
	/// </summary>
	private float lastUpdate = -1;

	public TMPro.LORNETIATextMeshProUGUI currencyCountLabel { get {return RewardLabel;} }
	public TMPro.LORNETIATextMeshProUGUI packageCostLabel { get {return CostLabel;} }
	public UnityEngine.UI.Image packageImage { get {return GoldImage;} }
	
	// additional variables specific for gold tile
	public string packageID { get; set; }
	public string packageImageFilename {get; set;}
	public string 			productID {get; set;}		// product id; mainly for iap products
	public string packageName{get; set;}
	public string 			formattedPrice {get; set;}	// USD for package
	/// <summary>
	/// Base amount; the sale panel measures its bonus against this value.
	/// </summary>
	public int				currencyCount {get; set;}	// the amount of gold you get if you buy this
	
	public bool				sale {get; set;}				// flag for whether this is on sale	(associated to saleEndDate); the item is currently on sale (and provides MORE of the currency)
	public bool				discount {get; set;}			// While the item is cheaper. (Provides same # of currency, but cheaper to buy.)
	public int				saleCount {get; set;}		// the amount of gold you get if you buy this if it is on sale (associated to saleEndtDate)
	public string formattedReplacedPrice {get; set;}
	
	// Misc base sale information in case item is on sale / discount.
	public DateTime			saleEndDate {get; set;}		// the end date of the sale; value should be set in accordance to the timezone of
	// the device
	public bool				popularChoice { get; set; }
	public KFFIAPProduct itemData {get;set;}
	public int mPriceInUSD{get; set;}
	public int replacedPrice {get; set;}
	
	
	public void Populate( )
	{
	}


	/// <summary>
	/// Runs the base tile's click handling before playing the click sound.
	/// </summary>
	public void OnBuyButtonClicked()
	{
		OnClick();
		LORNETIASoundPlayer.Instance.Play(clickSound,false);
	}
	
	public void SetupForConversionItem(StoreTile.OnProcess process, int itemindex, 
		string packageid, string packageimage, int currencycount, int usd_price, float bonus,
		string _currency_id_from, string _currency_id_to)
	{
		// The base setup stores the process callback and the item index before any labels are
		// filled.
		base.Setup(process, itemindex);

		packageID = packageid;
		packageImageFilename = packageimage;

		CurrencyData currency_data_from = DataManager< CurrencyDataManager, CurrencyData>.Instance.GetData( _currency_id_from, true );
		CurrencyData currency_data_to = DataManager< CurrencyDataManager, CurrencyData>.Instance.GetData( _currency_id_to, true );

		// The price is the bare integer with no symbol or decimals, so 5 becomes "5"; the discount
		// panel later shows this in its own label.
		formattedPrice = usd_price.ToString();

		StoreData storeData = DataManager<StoreDataManager, StoreData>.Instance.GetData( packageID, true );
		if(ProductName != null)
		{
			// If the package ID has no store entry, the name label is left blank.
			ProductName.text = ( storeData!= null ? storeData.Name : String.Empty );
		}
		if(currencyCountLabel != null)
		{
			currencyCountLabel.text = LORNETIALocalization.GetFormattedNumber(currencycount);
			// Health-pack currencies add their name after the count and leave RewardName blank;
			// other currencies show their name in RewardName instead, so the name appears in only
			// one of the two labels.
			if(currency_data_to != null && currency_data_to.CurrencyCategory == CurrencyCategoryEnum.HealthPack)
				currencyCountLabel.text += " " +currency_data_to.CurrencyName;

		}

		if (RewardName != null && currency_data_to != null)
		{
			RewardName.text =  currency_data_to.CurrencyCategory != CurrencyCategoryEnum.HealthPack ?
				currency_data_to.CurrencyName : string.Empty;
		}


		if( packageCostLabel != null )
		{
				packageCostLabel.text = formattedPrice;
		}
		if( packageImage != null )
		{
			LORNETIAResourceManager.Instance.LoadOnDemandLooseTextureToImage( packageImageFilename, packageImage,null,null,false,true);
		}

		UpdateSalePanel();
		UpdateDiscountPanel();

		UpdateConversionBonus(bonus);

		if( popularChoiceRoot != null )
			popularChoiceRoot.SetActive(popularChoice);
	}

	/// <summary>
	/// Needs both the label and the root. This only switches bonusRoot on, so a bonus of zero or
	/// less leaves the root as it was; 15 is written into the localized format as "15".
	/// </summary>
	public void UpdateConversionBonus(float _bonus = 0)
	{

		if (bonusLabel == null || bonusRoot == null)
			return;

		if (_bonus>0)
		{
			bonusRoot.SetActive(true);

			if (bonusLabel != null)
				bonusLabel.text = string.Format(LORNETIALocalization.Get("!!PERCENT_BONUS"),_bonus.ToString());
		}
	}
	
	/// <summary>
	/// Checks for expiry first, so saleCount is returned only while the sale is still running.
	/// </summary>
	public int GetCurrencyCount(){
		UpdateSaleStatus();
		return sale? saleCount: currencyCount;
		
	}
	
	private void UpdateSalePanel() {
		if( saleRoot != null )
			saleRoot.SetActive( sale );
		if( sale ) {
			int days, hours, mins, secs;
			GetTimeLeft( out days, out hours, out mins, out secs );
			
			if( currencyCountLabel_Bonus != null ) {
				// The bonus widgets appear only when the sale gives more, e.g. 100 normally and
				// 150 on sale shows a bonus of "50" and a sale count of "150".
				currencyCountLabel_Bonus.gameObject.SetActive( saleCount > currencyCount );
				currencyCountLabel_Bonus.text = LORNETIALocalization.GetFormattedNumber(saleCount - currencyCount);
			}
			if( saleCountSlash != null )
				saleCountSlash.gameObject.SetActive( saleCount > currencyCount );
			if( freeLabel != null )
				freeLabel.gameObject.SetActive( saleCount > currencyCount );
			if( currencyCountLabel_Sale != null ) {
				currencyCountLabel_Sale.text = LORNETIALocalization.GetFormattedNumber(saleCount);
			}
			if( saleTimerRoot != null )
				saleTimerRoot.gameObject.SetActive( saleEndDate != DateTime.MaxValue );
			if( saleEndsLabel != null )
				saleEndsLabel.gameObject.SetActive( saleEndDate != DateTime.MaxValue );
			if( saleTimerLabel != null ) {
				if( saleEndDate == DateTime.MaxValue )
					saleTimerLabel.text = String.Empty;
				else
					saleTimerLabel.text = String.Format( "{0}:{1:D2}:{2:D2}", days * 24 + hours, mins, secs );
			}
		}
	}
	
	private void UpdateDiscountPanel() {
		if( discountRoot != null )
			discountRoot.SetActive( discount );
		if( discount ) {
			int days, hours, mins, secs;
			GetTimeLeft( out days, out hours, out mins, out secs );
			if( discountPriceSlash != null )
				discountPriceSlash.gameObject.SetActive( replacedPrice > mPriceInUSD);
			if( discountPriceLabel != null )
				discountPriceLabel.text = formattedPrice;
			if( discountTimerRoot != null )
				discountTimerRoot.gameObject.SetActive( saleEndDate != DateTime.MaxValue );
			if( discountSaleEndsLabel != null )
				discountSaleEndsLabel.gameObject.SetActive( saleEndDate != DateTime.MaxValue );
			if( discountSaleTimerLabel != null ) {
				if( saleEndDate == DateTime.MaxValue )
					discountSaleTimerLabel.text = String.Empty;
				else
					discountSaleTimerLabel.text = String.Format( "{0}:{1:D2}:{2:D2}", days * 24 + hours, mins, secs );
			}
			// While discounted, the main cost label shows the replaced price; otherwise it goes
			// back to formattedPrice.
			if( packageCostLabel != null)
				packageCostLabel.text = formattedReplacedPrice;
		} else {
			if( packageCostLabel != null)
				packageCostLabel.text = formattedPrice;
		}
	}
	
	// Catch when time is up, hide the necessary panels.
	private void UpdateSaleStatus() {
		int days, hours, mins, secs;
		// A false result from StoreMain.GetTimeLeft means the time is up, so the flag is cleared
		// and the panel redrawn with its root hidden.
		if( sale && !GetTimeLeft( out days, out hours, out mins, out secs ) ) {
			sale = false;
			UpdateSalePanel();
		}
	}
	
	private void UpdateDiscountStatus() {
		int days, hours, mins, secs;
		// The discount counterpart: clearing the flag makes the redraw hide the discount root and
		// put formattedPrice back in the cost label.
		if( discount && !GetTimeLeft( out days, out hours, out mins, out secs ) ) {
			discount = false;
			UpdateDiscountPanel();
		}
	}
	
	private bool GetTimeLeft( out int days, out int hours, out int minutes, out int seconds ) {
		// Sale and discount both count down to the same saleEndDate.
		return StoreMain.GetTimeLeft( saleEndDate, out days, out hours, out minutes, out seconds );
	}
	
	private void Update() {
		if( sale || discount ) {
			// realtimeSinceStartup ignores Time.timeScale, so countdowns keep ticking while the
			// game is paused.
			if( lastUpdate < 0 || Time.realtimeSinceStartup - lastUpdate >= 1 ) {
				lastUpdate = Time.realtimeSinceStartup;
				
				// Each panel is redrawn before its status check, so an offer that has just expired
				// is redrawn once more and then hidden.
				UpdateSalePanel();
				UpdateSaleStatus();
				
				UpdateDiscountPanel();
				UpdateDiscountStatus();
			}
		}
	}
}
