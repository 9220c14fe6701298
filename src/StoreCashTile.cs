/*
 * Shows one purchasable currency package in the store and keeps its sale and discount badges
 * current. Setup stores the values passed in, looks up the name, description and upsell text by
 * package ID, fills the labels, then draws the sale and discount panels. While a sale or discount
 * is active, Update redraws both panels about once a second. Once an offer's end time has passed,
 * Update drops that offer, which restores the regular count or price. Every UI reference is
 * checked for null, so a prefab can leave any badge out.
 */
using UnityEngine;
using UnityEngine.UI;
using System;
using TMPro;
using MisaFen;

public class StoreCashTile : StoreTile
{
	public LORNETIATextMeshProUGUI			ProductName;
	public LORNETIATextMeshProUGUI			ProductDescription;
	public LORNETIATextMeshProUGUI			UpsellText;
	public LORNETIATextMeshProUGUI			CostLabel;
	public Button						ButtonBuyOffer;
	public Image						ProductImage;

	public LORNETIATextMeshProUGUI			packageNameLabel;
	public GameObject					saleRoot;
	public GameObject					bonusRoot;
	public GameObject					upsellRoot;
	public LORNETIATextMeshProUGUI			currencyCountLabel_Bonus;
	public LORNETIATextMeshProUGUI			currencyCountLabel_Sale;
	public GameObject					saleTimerRoot;
	public LORNETIATextMeshProUGUI			saleTimerLabel;
	public LORNETIATextMeshProUGUI			saleEndsLabel;
	public GameObject					popularChoiceRoot;
	public Image						saleCountSlash;
	public LORNETIATextMeshProUGUI			freeLabel;
	public GameObject					discountRoot;
	public GameObject					discountTimerRoot;
	public LORNETIATextMeshProUGUI			discountSaleTimerLabel;
	public LORNETIATextMeshProUGUI			discountSaleEndsLabel;
	public Image						discountPriceSlash;
	public LORNETIATextMeshProUGUI			discountPriceLabel;
	public LORNETIATextMeshProUGUI			bonusLabel;


	/// <summary>
	/// currencyCountLabel is the same object as ProductDescription, so the count written later in
	/// Setup replaces the description text set just before it.
	/// </summary>
	public LORNETIATextMeshProUGUI currencyCountLabel { get { return ProductDescription; } }
	public LORNETIATextMeshProUGUI packageCostLabel { get { return CostLabel; } }
	public Image packageImage { get { return ProductImage; } }

	public string	packageID { get; set; }
	public string	packageImageFilename { get; set; }
	public string	productID { get; set; }
	public string 	packageName { get; set; }
	public string	formattedPrice { get; set; }
	public int 		currencyCount { get; set; }
	public bool 	sale { get; set; }
	public bool		discount { get; set; }
	public int		saleCount { get; set; }
	public string	formattedReplacedPrice { get; set; }
	public DateTime	saleEndDate { get; set; }
	public bool		popularChoice { get; set; }
	public KFFIAPProduct itemData { get; set; }
	/// <summary>
	/// mPriceInUSD and replacedPrice only decide whether the discount slash shows. The prices on
	/// screen come from the formatted strings.
	/// </summary>
	public int 		mPriceInUSD { get; set; }
	public int 		replacedPrice { get; set; }
	public AudioClip clickSound;

	public void Populate()
	{
	}

	public void OnBuyButtonClicked()
	{
		OnClick ();
		Singleton<LORNETIASoundPlayer>.Instance.Play(clickSound);
	}

	public void Setup(
		StoreTile.OnProcess process,
		int itemindex,
		string packageid,
		string packageimage,
		string productid,
		string packagename,
		string formattedprice,
		string formattedreplacedprice,
		int currencycount,
		bool popularchoice,
		bool _sale,
		bool _discount,
		int salecount,
		DateTime saleenddate,
		KFFIAPProduct itemdata,
		int usd_price,
		int replaced_price
	)
	{
		base.Setup(process, itemindex);
		packageID = packageid;
		productID = productid;
		packageImageFilename = packageimage;
		packageName = packagename;
		formattedPrice = formattedprice;
		formattedReplacedPrice = formattedreplacedprice;
		currencyCount = currencycount;
		sale = _sale;
		// A sale takes precedence. With _sale true the discount flag is forced off, so at most one
		// of the two panels is active.
		discount = (sale == true) ? false : _discount;
		saleCount = salecount;
		saleEndDate = saleenddate;
		popularChoice = popularchoice;
		itemData = itemdata;
		mPriceInUSD = usd_price;
		replacedPrice = replaced_price;

		// A package ID with no store entry leaves the name, description and upsell labels empty
		// instead of failing.
		StoreData storeData = DataManager<StoreDataManager, StoreData>.Instance.GetData( packageID );

		if (ProductName != null) 
		{
			ProductName.text = storeData != null ? storeData.Name : string.Empty;
		}
		if (ProductDescription != null) 
		{
			ProductDescription.text = storeData != null ? storeData.Description : string.Empty;
		}
		if (UpsellText != null) 
		{
			UpsellText.text = storeData != null ? storeData.UpsellText : string.Empty;
		}
		if (upsellRoot != null) 
		{
			// The upsell badge appears only when the text holds something besides whitespace.
			upsellRoot.SetActive( UpsellText != null && !string.IsNullOrEmpty(UpsellText.text.Trim() ) );
		}

		//Setting the package name
		if(packageNameLabel != null)
		{
			packageNameLabel.text = packageName;
		}

		//Setting the currency amount on the tile
		if (currencyCountLabel != null) 
		{
			// Without a dedicated sale label, the main label shows the sale amount. With one, the
			// main label keeps the regular amount and the sale label shows the new one.
			if (sale && currencyCountLabel_Sale == null) 
			{
				currencyCountLabel.text = LORNETIALocalization.GetFormattedNumber(saleCount);
			} 
			else 
			{
				currencyCountLabel.text = LORNETIALocalization.GetFormattedNumber(currencyCount);
			}
		}

		//Setting the package cost on the tile
		if (packageCostLabel != null) 
		{
			packageCostLabel.text = formattedPrice;
		}

		//Setting the package image
		if (packageImage != null) 
		{
			LORNETIASingleton<LORNETIAResourceManager>.Instance.LoadOnDemandLooseTextureToImage(packageImageFilename, packageImage);
		}

		// UpdateDiscountPanel runs after the cost label was set to formattedPrice, so a discount
		// can overwrite that label.
		UpdateSalePanel();
		UpdateDiscountPanel();

		if( popularChoiceRoot != null )
		{
			popularChoiceRoot.SetActive(popularChoice);
		}
	}

	/// <summary>
	/// Checks expiry first, so a sale that has just ended returns currencyCount even if Update has
	/// not ticked yet.
	/// </summary>
	public int GetCurrencyCount()
	{
		UpdateSaleStatus();
		return !sale ? currencyCount : saleCount;
	}

	private void UpdateSalePanel()
	{
		if (saleRoot != null) 
		{
			saleRoot.SetActive(sale);
		}

		if (sale) 
		{
			// calculate time left
			int days, hours, minutes, seconds;
			GetTimeLeft(out days, out hours, out minutes, out seconds);

			if (currencyCountLabel_Bonus != null)
			{
				// The bonus part shows only when the sale gives more. For example, saleCount 120
				// against currencyCount 100 shows 20, while 100 against 100 hides the bonus label,
				// the slash and the free text.
				currencyCountLabel_Bonus.gameObject.SetActive(saleCount > currencyCount);
				currencyCountLabel_Bonus.text = LORNETIALocalization.GetFormattedNumber(saleCount - currencyCount);
			}
			if (saleCountSlash != null) 
			{
				saleCountSlash.gameObject.SetActive (saleCount > currencyCount);
			}
			if (freeLabel != null) 
			{
				freeLabel.gameObject.SetActive (saleCount > currencyCount);
			}
			if (currencyCountLabel_Sale != null) 
			{
				currencyCountLabel_Sale.text = LORNETIALocalization.GetFormattedNumber(saleCount);
			}
	
			// update ui
			if (saleTimerRoot != null) 
			{
				// DateTime.MaxValue marks an offer with no end, which hides the timer and the ends
				// label.
				saleTimerRoot.gameObject.SetActive(saleEndDate != DateTime.MaxValue);
			}
			if (saleEndsLabel != null) 
			{
				saleEndsLabel.gameObject.SetActive (saleEndDate != DateTime.MaxValue);
			}
			if (saleTimerLabel != null) 
			{
				if (saleEndDate == DateTime.MaxValue) 
				{
					saleTimerLabel.text = string.Empty;
				} 
				else 
				{
					// Days are folded into the hour field, so 1 day, 3 hours, 5 minutes and 9
					// seconds reads 27:05:09.
					saleTimerLabel.text = string.Format("{0}:{1:D2}:{2:D2}",
						days * 24 + hours, minutes, seconds);
				}
			}
		}
	}

	private void UpdateDiscountPanel()
	{
		if (discountRoot != null) 
		{
			discountRoot.SetActive(discount);
		}
		if (discount) 
		{
			// calculate time left
			int days, hours, minutes, seconds;
			GetTimeLeft(out days, out hours, out minutes, out seconds);
			
			// show replaced price
			if (discountPriceSlash != null) 
			{
				discountPriceSlash.gameObject.SetActive (replacedPrice > mPriceInUSD);
			}
			// When both labels exist, discountPriceLabel gets formattedPrice and the main cost
			// label gets formattedReplacedPrice. Without the discount label, the main label keeps
			// formattedPrice.
			if (discountPriceLabel != null && packageCostLabel != null) 
			{
				discountPriceLabel.text = formattedPrice;
				packageCostLabel.text = formattedReplacedPrice;
			} 
			else if (packageCostLabel != null) 
			{
				packageCostLabel.text = formattedPrice;
			}
			
			// update ui
			if (discountTimerRoot != null) 
			{
				discountTimerRoot.gameObject.SetActive(saleEndDate != DateTime.MaxValue);
			}
			if (discountSaleEndsLabel != null) 
			{
				discountSaleEndsLabel.gameObject.SetActive (saleEndDate != DateTime.MaxValue);
			}
			if (discountSaleTimerLabel != null) 
			{
				if (saleEndDate == DateTime.MaxValue) 
				{
					discountSaleTimerLabel.text = string.Empty;
				} 
				else 
				{
					discountSaleTimerLabel.text = string.Format("{0}:{1:D2}:{2:D2}",
					                                    days * 24 + hours, minutes, seconds);
				}
			}
		} 
		else if (packageCostLabel != null) 
		{
			// Leaving discount mode puts the regular price back, which is how an expired discount
			// clears its price display.
			packageCostLabel.text = formattedPrice;
		}
	}

	private void UpdateSaleStatus()
	{
		int days, hours, minutes, seconds;
		if (sale) 
		{
			// A false result from GetTimeLeft is taken to mean the end time has passed. The flag
			// is then cleared, the panel is redrawn hidden, and the main label goes back to the
			// regular count.
			if (!GetTimeLeft(out days, out hours, out minutes, out seconds)) 
			{
				sale = false;
				UpdateSalePanel();
				if (currencyCountLabel != null) 
				{
					currencyCountLabel.text = LORNETIALocalization.GetFormattedNumber(currencyCount);
				}
			}
		}
	}

	private void UpdateDiscountStatus()
	{
		int days, hours, minutes, seconds;
		if (discount) 
		{
			if (!GetTimeLeft(out days, out hours, out minutes, out seconds)) 
			{
				discount = false;
				UpdateDiscountPanel();
			}
		}
	}

	// time left format days:hours:minutes:seconds
	private bool GetTimeLeft(out int days, out int hours, out int minutes, out int seconds)
	{
		// Sale and discount share saleEndDate, so both count down to the same moment.
		return StoreMain.GetTimeLeft(saleEndDate, out days, out hours, out minutes, out seconds);
	}
	
	// counting sale timer
	private float									lastUpdate = -1.0f;
	
	private void Update()
	{
		if (sale || discount) 
		{
			// realtimeSinceStartup keeps running when Time.timeScale is zero, so the countdown
			// advances even while the game is paused.
			if (lastUpdate < 0.0f || Time.realtimeSinceStartup - lastUpdate >= 1.0f) 
			{
				lastUpdate = Time.realtimeSinceStartup;
				// Each panel is drawn before its status check, so on the tick an offer expires,
				// the panel is drawn once more and then redrawn with the offer off.
				UpdateSalePanel();
				UpdateSaleStatus();
				
				// handle discount
				UpdateDiscountPanel();
				UpdateDiscountStatus();
			}
		}
	}
}
