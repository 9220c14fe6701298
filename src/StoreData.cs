using System;
using System.Collections.Generic;
using System.Globalization;
using MisaFen;
using JsonFx.Json;
using System.IO;

#region Defs ----------------------------------------------------------------------------------------
public class StoreData : LoadableData, IComparable<StoreData>
{
	public StoreData() {}

	///////////////////////////////////////
	// LoadableData interface

	// image filename
	public string			PackageImage { get; private set; }

	// The secondary image should be a flag. 
	public string			PackageImage2 { get; private set; }
	
	// product id; derived from product id and device platform
	private string			ProductID_iOS;
	private string			ProductID_Google;
	public string			ProductID { get { return ProductID_Google; } }
		
	// USD price for
	public int				PriceInUSD { get; private set; }

	// the user gets x number of currencies when he buys the pack
	public int				CurrencyCountTo { get; private set; }
	
	// the user needs to pay x number of USD to buy
	public int				CurrencyCountFrom { get; private set; }

	// the start date when the pack would be available
	public DateTime			StartDate { get; private set; }

	// number of days the package would be available
	public int				Duration { get; private set; }

	// if one store data is a tournament ticket or whatever sale event for a particular package for a short period of time
	// need to assign the 'replace package id' to which package the sale data is supposed to cover
	public string			ReplacePackageID { get; private set; }

	// should the replaced package be displayed?
	public bool				HideReplacedPackage { get; private set; }

	// if there are other versions of this product for tournament sales, etc, that would otherwise show up in the store,
	// flag these as NOT "ShowInCurrencyStore"
	public bool				ShowInCurrencyStore { get; private set; }

	public bool				ShowInFeaturedTab { get; private set; }


	//This item is a conversion item between one type of currency to another
	public bool				ConversionStoreItem { get; private set; } 
	public string			CurrencyConvertFrom { get; private set; }
	public string			CurrencyConvertTo { get; private set; }
	public float			ConversionBonusPercent { get; private set; }		

	// Share with the LootData, making it easier to process the conversions
	public RewardEntry 		CurrencyConvertFromReward { get; private set; }
	public RewardEntry 		CurrencyConvertToReward { get; private set; }


	///////////////////////////////////////
	// derived values

	// name
	public string 			Name { get; private set; }

	// description
	public string 			Description { get; private set; }

	// upsell text
	public string 			UpsellText { get; private set; }

	// tagline text
	public string			Tagline { get; private set; }

	//Confirm Button Text for Completing a transaction.
	public string			ConfirmButtonText { get; private set; }

	public int				Priority { get; private set; }

	///////////////////////////////////////
	// Custom

	// Store the original order in a list, this is required in order to sort the stuff back into the original order with Priority
	public int				OriginalOrder { get; set; }

	// calculated value
	public DateTime			EndDate
	{
		get
		{
			// Duration below zero means the package never expires, so EndDate stays at
			// DateTime.MaxValue; otherwise a StartDate plus 7 days of Duration gives the end
			// exactly one week later.
			DateTime e = DateTime.MaxValue;
			if( Duration >= 0 )
				e = StartDate.AddDays( Duration );
			return e;
		}
	}

	public override void Populate( Dictionary<string, object> dict )
	{
		ID = TFUtils.LoadString( dict, "PackageID", string.Empty );

		PackageImage = TFUtils.LoadString( dict, "PackageImage", string.Empty );
		PackageImage2 = TFUtils.LoadString( dict, "PackageImage2", string.Empty);

		// android will skip ProductID_iOS
		ProductID_iOS = TFUtils.LoadString( dict, "ProductID_iOS", string.Empty );
		ProductID_Google = TFUtils.LoadString( dict, "ProductID_Google", string.Empty );

		//priceInUSD
		PriceInUSD = TFUtils.LoadInt( dict, "PriceInUSDForAnalytics", 99 );	// 99 is the default PriceInUSD so that if the actual USD price it not found in table the item will not be too cheap

		CurrencyCountTo = TFUtils.LoadInt(dict, "CurrencyCountTo", 0);
		CurrencyCountFrom = TFUtils.LoadInt(dict, "CurrencyCountFrom", 0);

		// StartDate stays at DEFAULT_START_DATE when the field is blank;
		// GetActiveDataForCurrencyStore treats that value as always active and never checks
		// Duration for it.
		StartDate = StoreDataManager.DEFAULT_START_DATE;
		string s = TFUtils.LoadString( dict, "StartDate", string.Empty );
		if( !string.IsNullOrEmpty( s ) )
			StartDate = DateTime.Parse( s, CultureInfo.InvariantCulture );
		// -1 marks an open-ended package; see EndDate and IsDateTimeActive.
		Duration = TFUtils.LoadInt( dict, "Duration", -1);

		ReplacePackageID = TFUtils.LoadString( dict, "ReplacePackageID", string.Empty );
		HideReplacedPackage = TFUtils.LoadBool( dict, "HideReplacedPackage", false );
		ShowInCurrencyStore = TFUtils.LoadBool( dict, "ShowInCurrencyStore", false );
		ShowInFeaturedTab = TFUtils.LoadBool( dict, "Featured", false);


		ConversionStoreItem = TFUtils.LoadBool(dict, "Conversion", false);
		CurrencyConvertFrom = TFUtils.LoadString( dict, "Convert_Currency_From", string.Empty);
		CurrencyConvertTo 	= TFUtils.LoadString( dict, "Convert_Currency_To", string.Empty);
		ConversionBonusPercent = TFUtils.LoadFloat( dict, "Conversion_Bonus", 0f);

		//Create LootData objects

		CurrencyConvertFromReward = (string.IsNullOrEmpty(CurrencyConvertFrom)  ? null : CreateRewardEntry(CurrencyConvertFrom + ":1",null,null,-1,false) );	// hard set to 1: the conversion provides 1 currency to user
		CurrencyConvertToReward   = (string.IsNullOrEmpty(CurrencyConvertTo) ? null : CreateRewardEntry(CurrencyConvertTo + ":1",null,null,-1,false));	// hard set to 1: the conversion provides 1 currency to user

		Name = TFUtils.LoadLocalizedString( dict, "Name", string.Empty);
		Description = TFUtils.LoadLocalizedString( dict, "Description", string.Empty);
		UpsellText = TFUtils.LoadLocalizedString( dict, "UpsellText", string.Empty);
		Tagline = TFUtils.LoadLocalizedString( dict, "Tagline", string.Empty);
		ConfirmButtonText = TFUtils.LoadLocalizedString( dict, "ConfirmButtonText", string.Empty);

		// A missing Priority defaults to int.MaxValue, so packages without one sort after all that
		// have a priority.
		Priority = TFUtils.LoadInt( dict, "Priority", int.MaxValue );
	}

	public int GetCostCurrencyQuantity()
	{
		// When the cost currency is "USD", the price comes from PriceInUSD and CurrencyCountFrom
		// is ignored.
		if (CurrencyConvertFrom == "USD")
			return PriceInUSD;
		else
			return CurrencyCountFrom;

	}

	public int GetBenefitCurrencyQuantity()
	{
		if (CurrencyConvertTo == "USD")
			return PriceInUSD;
		else
			return CurrencyCountTo;
	}

	public string GetBenefitCurrencyName()
	{
		if(DataManager<CurrencyDataManager,CurrencyData>.Instance.ContainsKey(CurrencyConvertTo))
		{
			CurrencyData currencyData = DataManager<CurrencyDataManager,CurrencyData>.Instance.GetData(CurrencyConvertTo, true);
			if( currencyData != null )
				return currencyData.CurrencyName;
		}

		// This returns null when CurrencyConvertTo is not a known currency, so the caller has to
		// handle null.
		return null;
	}

	///////////////////////////////////////
	// IComparable<StoreData> interface

	public int CompareTo( StoreData other ) {
		// A null other sorts after this item, so nulls go to the end of a sorted list.
		if( other == null )
			return (-1);

		int compared;

		compared = Priority.CompareTo( other.Priority );
		if( compared == 0 )
			compared = OriginalOrder.CompareTo( other.OriginalOrder );

		return compared;
	}
}
#endregion

#region DataManager ---------------------------------------------------------------------------------
public class StoreDataManager : DataManager<StoreDataManager, StoreData> 
{
	public static readonly DateTime DEFAULT_START_DATE = DateTime.MinValue;

	public StoreDataManager()
	{
		AllowedToUseLocalJSON = false;

		AddDependency( DataManager<CurrencyDataManager, CurrencyData>.Instance );
	}

	protected override string BuildFilePath()
	{
		return Path.Combine( "Blueprints", "db_StoreData.json" );
	}

	protected override void PostLoad()
	{
		base.PostLoad();

		// initialize original order
		for ( int i = 0; i < DatabaseArray.Count; ++ i )
			DatabaseArray[ i ].OriginalOrder = i;
	}


	///////////////////////////////////////
	// methods

	public StoreData GetDataByProductID( string id, bool forCurrencyStoreOnly = false )
	{
		for( int i = 0; i < DatabaseArray.Count; ++i )
		{
			StoreData sd = DatabaseArray[ i ];
			// This returns the first row with a matching ProductID; with forCurrencyStoreOnly set,
			// earlier matches that are not shown in the currency store are skipped.
			if( sd.ProductID == id )
			{
				if( forCurrencyStoreOnly == false || sd.ShowInCurrencyStore == true )
					return sd;
			}
		}
		return null;
	}

	private bool IsDateTimeActive( DateTime dateTime, DateTime activeDateTime, int durationDays )
	{
		// With a negative duration, AddDays moves backwards and this end value is ignored by the
		// durationDays check below, so a package with no duration is active from its start
		// onwards.
		DateTime endDateTime = activeDateTime.AddDays( durationDays );		// this may end up MaxValue
		return (
			dateTime.Ticks >= activeDateTime.Ticks
			&& ( durationDays < 0 || dateTime.Ticks < endDateTime.Ticks ) );
	}

	public List<StoreData> GetActiveDataForCurrencyStore( DateTime currentTime )
	{
		List<StoreData> list = new List<StoreData>();

		List<String> pending_replace_package = new List<String>();
		
		StoreDataManager storeDataManager = StoreDataManager.Instance;
		foreach( string key in Database.Keys )
		{
			StoreData sd = Database[ key ];
			if( sd.ShowInCurrencyStore == false )
				continue;

			// make sure that it is running// always show it if the StartDate is not set
			if( sd.StartDate != DEFAULT_START_DATE && !IsDateTimeActive( currentTime, sd.StartDate, sd.Duration ) )
				continue;

			// make sure that it aren't replacing another product
			if( string.IsNullOrEmpty( sd.ReplacePackageID ) == false && storeDataManager.ContainsKey( sd.ReplacePackageID ) )
			{
				// The replaced package is swapped in place only when it has already been added to
				// the list; if it comes later in the Database order, its ID is remembered in
				// pending_replace_package so it gets skipped.
				int replaced_index = sd.HideReplacedPackage ? list.FindIndex( x => x.ID == sd.ReplacePackageID ) : -1;
				if( replaced_index >= 0 )
					list[ replaced_index ] = sd;
				else
					list.Add( sd );

				if( sd.HideReplacedPackage )
					pending_replace_package.Add( sd.ReplacePackageID );
			}
			else if( pending_replace_package.Contains( sd.ID ) == false )
				list.Add( sd );
		}

		// Sorting uses CompareTo, so this order is by Priority and then by table row, not by the
		// order of the Database keys.
		list.Sort();
		return list;
	}
}
#endregion
