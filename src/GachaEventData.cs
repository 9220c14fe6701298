/*
 * Holds the configuration of a gacha event and the per-player state around it. GachaEventData
 * fills its private fields from a dictionary of loaded values in one of two ways: PopulateOld asks
 * for each known key with a default, while Populate walks the keys actually present. Both loaders
 * resolve currency and weight-table IDs through data managers, add resource folder prefixes to art
 * paths and split semicolon lists of item IDs. Featured entries are kept as raw strings and are
 * parsed into a GachaFeaturedItem only when GetFeaturedItem asks for one. GachaEventStatus wraps
 * one event with display flags and keeps a last-visit time in PlayerPrefs to decide whether the
 * event counts as new. The timing helpers compare the event window with server UTC time.
 */
using UnityEngine;
using System;
using System.Collections.Generic;
using System.Globalization;
using MisaFen;

/// <summary>
/// Result of GetFeaturedItem: the item named by the first comma field of a featured entry, plus one
/// feature per remaining field.
/// </summary>
public class GachaFeaturedItem
{
    public InventoryItem item;
    public GachaFeaturedFeature[] feature_list;
}

public class BonusCondition
{
    public GachaBonusConditionType ConditionType;
    public GachaBonusRecurrenceType RecurrenceType;
    public int count;
}

public class GachaEventStatus
{
    /// <summary>
    /// Each event gets its own PlayerPrefs key, made of this prefix followed by the event ID.
    /// </summary>
    private const string GACHA_EVENT_LAST_VISIT_PREFIX = "Gacha_Event_Last_Visit_";
    public GachaEventData Event;
    public string DisplayText;
    public bool Active;
    public bool LimitedTimeGacha;
    
    /// <summary>
    /// Visit tracking applies only to events flagged limited-time whose data does not hide the
    /// timer. Otherwise SaveVisitNow writes nothing and IsNew returns false.
    /// </summary>
    public bool IsLimitedTime()
    {
        return !Event.HideTimer && LimitedTimeGacha;
    }
    
    public void SaveVisitNow()
    {           
        if( IsLimitedTime() )
        {
            string id = GACHA_EVENT_LAST_VISIT_PREFIX + Event.ID;
            // Written with DateTime.ToString in the current culture; IsNew reads it back with
            // DateTime.Parse, which also uses the current culture.
            PlayerPrefs.SetString(id, DateTime.Now.ToString());   
        }
    }
    
    /// <summary>
    /// New means never visited, or last visited before the event started. With a start of 10:00, a
    /// stored visit at 09:00 compares lower and returns true, while a visit at 11:00 returns false.
    /// </summary>
    public bool IsNew()
    {
        if( IsLimitedTime() )
        {            
            string id = GACHA_EVENT_LAST_VISIT_PREFIX + Event.ID;
            if( PlayerPrefs.HasKey(id) )
            {               
                string str = PlayerPrefs.GetString(id);
                
                // DateTime.Parse throws if the stored text cannot be read.
                DateTime lastVisit = DateTime.Parse( str );
                return DateTime.Compare(lastVisit, Event.StartTime) < 0;             
            }
            else
            {
                return true;
            }
        }
        return false;
    }
}

/// <summary>
/// Private fields are filled by PopulateOld or Populate and exposed read-only, except EndTime,
/// whose setter DebugSetEndTime in the advertisement tile uses.
/// </summary>
public class GachaEventData : LoadableData
{   
    public string Name { get { return _Name; } }
    public string Description { get { return _Description; } }
    public string DescriptionLarge { get { return _DescriptionLarge; } }
    public string BonusDescription { get { return _BonusDescription; } }
    
    public DateTime StartTime { get { return _StartTime; } }
    public DateTime EndTime { get { return _EndTime; } set { _EndTime = value; } }
    
    public CurrencyData Currency { get { return _Currency; } }
    public int Cost { get { return _Cost; } }
    public int GachaPullOption1 { get { return _GachaPullOption1; } }
    public int GachaPullOption2 { get { return _GachaPullOption2; } }
    public int GachaPullOption3 { get { return _GachaPullOption3; } }

    public float GachaPullOption1_Discount { get { return _GachaPullOption1_Discount; } }
    public float GachaPullOption2_Discount { get { return _GachaPullOption2_Discount; } }
    public float GachaPullOption3_Discount { get { return _GachaPullOption3_Discount; } }

    public string GachaArt { get { return _GachaArt; } }
    public string GachaBoxPrefab { get { return _GachaBoxPrefab; } }
    public string GachaBoxIconTexture { get { return _GachaBoxIconTexture; } }
    public string EventBackgroundTexture { get { return _EventBackgroundTexture; } }
    public string EventCarouselID { get { return _EventCarouselID; } }
    public GachaWeightTable WeightTable { get { return _WeightsTable; } }
    public GachaWeightTable GuaranteedDropWeightTable { get { return _GuaranteedDropWeightsTable; } }
    
    public bool HideTimer { get { return _HideTimer; } }
    public bool HideTitle { get { return _HideTitle; } }
    public string PanelPrefab { get { return _PanelPrefab; } }
    public int Priority { get { return _Priority; } }
    
    public string DetailArt { get { return _DetailArt; } }
    public string DetailHeadliner { get { return _DetailHeadliner; } }
    /// <summary>
    /// Backed by the DetailDescription key in both loaders.
    /// </summary>
    public string DeailDescription { get { return _DeailDescription; } }
    public string LootTableDescription { get { return _LootTableDescription; } }
    public string SecondarySticker { get { return _SecondarySticker; } }

    public string DetailTopBannerArt { get { return _DetailTopBannerArt; } }

    public string[] BonusItemIDs { get { return _BonusItemIDs; } }

    // Drop (Gacha)
    DateTime _StartTime;
    DateTime _EndTime;
    CurrencyData _Currency;
    int _Cost;
    int _GachaPullOption1;
    int _GachaPullOption2;
    int _GachaPullOption3;
    /// <summary>
    /// Discounts stay 0 when no value is loaded.
    /// </summary>
    float _GachaPullOption1_Discount = 0.0f;
    float _GachaPullOption2_Discount = 0.0f;
    float _GachaPullOption3_Discount = 0.0f;
    GachaWeightTable _WeightsTable;
    GachaWeightTable _GuaranteedDropWeightsTable;
    string _Name;
    string _Description;
    string _DescriptionLarge;
    string _BonusDescription;
    string _GachaArt;
    string _DetailTopBannerArt;
    string _GachaBoxPrefab;
    string _GachaBoxIconTexture;
    string _EventBackgroundTexture;
    string _EventCarouselID;
    bool _HideTimer;
    bool _HideTitle;
    string _PanelPrefab;
    int _Priority;
    
    BonusCondition _BonusCondition;
    string[] _BonusItemIDs;
    
    // for detail ui
    string _DetailArt;
    string _DetailHeadliner;
    string _DeailDescription;
    string _LootTableDescription;
    string _SecondarySticker;
    
    // featureds
    private string[] _FeaturedItemIDs;
    
    /// <summary>
    /// Asks for each known key by name with a default, so most fields are assigned on every call.
    /// Start, End, Currency, GachaArt, EventBackgroundTexture, FeaturedItem_IDs and BonusItems are
    /// left as they were when their value is empty.
    /// </summary>
    public void PopulateOld( Dictionary<string, object> dict )
    {
        ID = TFUtils.LoadString( dict, "ID", string.Empty );
        
        string start = TFUtils.LoadString( dict, "Start", string.Empty );
        if( start != string.Empty )
        {
            // Uses the same invariant-culture parse that Populate uses for Start.
            _StartTime = DateTime.Parse( start, CultureInfo.InvariantCulture );
        }
        
        string end = TFUtils.LoadString( dict, "End", string.Empty );
        if( end != string.Empty )
        {
            _EndTime = DateTime.Parse( end, CultureInfo.InvariantCulture );
        }
        
        string currency = TFUtils.LoadString( dict, "Currency", string.Empty );
        if( currency != string.Empty )
        {
            _Currency = GetData<CurrencyDataManager, CurrencyData>( currency, false);
        }

        _Cost = TFUtils.LoadInt( dict, "Cost", 0 );        
        _GachaPullOption1 = TFUtils.LoadInt( dict, "GachaPullOption_1", 0 );
        _GachaPullOption2 = TFUtils.LoadInt( dict, "GachaPullOption_2", 0 );
        _GachaPullOption3 = TFUtils.LoadInt( dict, "GachaPullOption_3", 0 );

        _GachaPullOption1_Discount = TFUtils.LoadFloat( dict, "GachaPullOption_1_Discount", 0.0f );
        _GachaPullOption2_Discount = TFUtils.LoadFloat( dict, "GachaPullOption_2_Discount", 0.0f );
        _GachaPullOption3_Discount = TFUtils.LoadFloat( dict, "GachaPullOption_3_Discount", 0.0f );

        // Looked up even when the ID is empty, whereas Populate skips the lookup for an empty
        // value.
        _WeightsTable = GetData<GachaWeightDataManager, GachaWeightTable>( TFUtils.LoadString(dict, "WeightsTable", string.Empty ), false );

        // An empty value leaves no guaranteed-drop table; otherwise the same key is read again and
        // resolved.
        string guaranteedData = TFUtils.LoadString( dict, "GuaranteedDropWeightsTable", string.Empty );
        if (string.IsNullOrEmpty( guaranteedData ))
        {
            _GuaranteedDropWeightsTable = null;
        }
        else
        {
            _GuaranteedDropWeightsTable = GetData<GachaWeightDataManager, GachaWeightTable>( TFUtils.LoadString( dict, "GuaranteedDropWeightsTable", string.Empty ), false );
        }

        _Name = TFUtils.LoadString( dict, "Name", string.Empty );
        _Description = TFUtils.LoadString( dict, "Description", string.Empty );
        _DescriptionLarge = TFUtils.LoadString( dict, "DescriptionLarge", string.Empty );
        _BonusDescription = TFUtils.LoadString( dict, "BonusItemsDescription", string.Empty );
        
       
        // The folder prefix is added only to a non-empty name; without one the path keeps its
        // earlier value, which is null on a fresh object.
        string gachaart = TFUtils.LoadString( dict, "GachaArt", string.Empty );
        if( !string.IsNullOrEmpty( gachaart ) )
            _GachaArt = "UI/Gacha/" + gachaart;
        
        // These prefixes are added unconditionally, so a missing key still yields the bare folder
        // path, such as "Props/GachaBox/".
        _GachaBoxPrefab = "Props/GachaBox/" + TFUtils.LoadString( dict, "GachaBoxPrefab", string.Empty );
        _GachaBoxIconTexture = "UI/Currency/" + TFUtils.LoadString( dict, "GachaBoxIcon", string.Empty );
       
        string eventBgTex = TFUtils.LoadString( dict, "EventBackgroundTexture", string.Empty );
        if( !string.IsNullOrEmpty( eventBgTex ) )
            _EventBackgroundTexture = "UI/Gacha/" + eventBgTex;
       
        _EventCarouselID = TFUtils.LoadString( dict, "EventCarousel_ID", string.Empty );
        _HideTimer = TFUtils.LoadBool( dict, "HideTimer", false );
        _HideTitle = TFUtils.LoadBool( dict, "HideTitle", false );
        _PanelPrefab = TFUtils.LoadString( dict, "PanelPrefab", string.Empty );
        _Priority = TFUtils.LoadInt( dict, "Priority", 0 );
        
        // Entries are separated by ';'. Empty pieces are dropped and the rest are trimmed, so "A;
        // B;" becomes "A" and "B". Each featured entry keeps its comma-separated feature suffix
        // for GetFeaturedItem.
        string featureds = TFUtils.LoadString( dict, "FeaturedItem_IDs", string.Empty );
        if ( !string.IsNullOrEmpty( featureds ) )
        {
            List<string> _ItemIDs = new List<string>();
            _FeaturedItemIDs = featureds.Split( ';');
            foreach (string ID in _FeaturedItemIDs)
            {
                if (!string.IsNullOrEmpty(ID))
                {
                    _ItemIDs.Add(ID.Trim());
                }
            }
            _FeaturedItemIDs = _ItemIDs.ToArray();
        }

        {
            // Bonus item IDs are split and trimmed the same way as the featured list.
            string specialItemID = TFUtils.LoadString( dict, "BonusItems", string.Empty );
            if( !string.IsNullOrEmpty( specialItemID ) )
            {
                List<string> _ItemIDs = new List<string>();
                _BonusItemIDs = specialItemID.Split( ';');
                foreach (string ID in _BonusItemIDs)
                {
                    if (!string.IsNullOrEmpty(ID))
                    {
                        _ItemIDs.Add(ID.Trim());
                    }
                }
                _BonusItemIDs = _ItemIDs.ToArray();
            }
            _DetailArt = TFUtils.LoadString( dict, "DetailArt", string.Empty );
            _DetailHeadliner = TFUtils.LoadString( dict, "DetailHeadliner", string.Empty );
            _DeailDescription = TFUtils.LoadString( dict, "DetailDescription", string.Empty );
            _LootTableDescription = TFUtils.LoadString( dict, "LootTableDescription", string.Empty);
            _SecondarySticker = TFUtils.LoadString( dict, "SecondarySticker", string.Empty);
            _DetailTopBannerArt = TFUtils.LoadString(dict, "DetailTopBannerTexture", string.Empty);
        }
    }
    
    /// <summary>
    /// Walks only the keys present in dict, so fields whose keys are absent keep their earlier
    /// values and unknown keys are ignored. Every value is turned into a string first, with null
    /// becoming empty. Numbers and flags are parsed back from that string by TFUtils with the given
    /// default.
    /// </summary>
    public override void Populate( Dictionary<string, object> dict )
    {
        foreach( var kvp in dict )
        {
            string s = ( kvp.Value != null ) ? kvp.Value.ToString(): string.Empty;
            string key = kvp.Key;
            
#pragma warning disable 0162
            switch (key)
            {
                case "ID":
                    ID = s;
                    break;
                    
                case "Start":
                    if ( ! string.IsNullOrEmpty( s ) )
                    {
                        // DateTime.Parse uses the invariant culture and throws on text it cannot
                        // read, which stops the rest of the load.
                        _StartTime = DateTime.Parse( s, CultureInfo.InvariantCulture );
                    }
                    break;
                
                case "End": 
                    if ( ! string.IsNullOrEmpty( s ) )
                    {
                        _EndTime = DateTime.Parse( s, CultureInfo.InvariantCulture );
                    }
                    break;
                    
                case "Currency":
                    if (!string.IsNullOrEmpty(s))
                    {
                        // Resolved only for a non-empty ID, so an empty value keeps any earlier
                        // currency.
                        _Currency = GetData<CurrencyDataManager, CurrencyData>( s, false );
                    }
                    break;

                case "Cost":
                    _Cost = TFUtils.GetIntValue( s, 0 );
                    break;

                case "GachaPullOption_1":
                    _GachaPullOption1 = TFUtils.GetIntValue( s, 0 );
                    break;

                case "GachaPullOption_2":
                    _GachaPullOption2 = TFUtils.GetIntValue( s, 0 );
                    break;

                case "GachaPullOption_3":
                    _GachaPullOption3 = TFUtils.GetIntValue( s, 0 );
                    break;

                case "GachaPullOption_1_Discount":
                    _GachaPullOption1_Discount = TFUtils.GetFloatValue( s, 0.0f );
                    break;

                case "GachaPullOption_2_Discount":
                    _GachaPullOption2_Discount= TFUtils.GetFloatValue( s, 0.0f );
                    break;

                case "GachaPullOption_3_Discount":
                    _GachaPullOption3_Discount = TFUtils.GetFloatValue( s, 0.0f );
                    break;

                case "WeightsTable":
                    if ( ! string.IsNullOrEmpty( s ) )
                    {
                        _WeightsTable = GetData<GachaWeightDataManager, GachaWeightTable>( s, false );
                    }
                    break;

                case "GuaranteedDropWeightsTable":
                    if (string.IsNullOrEmpty( s ))
                    {
                        // Set to null explicitly, so an empty value clears a table loaded earlier.
                        _GuaranteedDropWeightsTable = null;
                    }
                    else
                    {
                        _GuaranteedDropWeightsTable = GetData<GachaWeightDataManager, GachaWeightTable>( s, false );
                    }
                    break;
                    
                case "Name":
                    _Name = s;
                    break;
                    
                case "Description":
                    _Description = s;
                    break;
                    
                case "DescriptionLarge":
                    _DescriptionLarge = s;
                    break;
                    
                case "BonusItemsDescription":
                    _BonusDescription = s;
                    break;
                    
                case "GachaArt":
                    if ( ! string.IsNullOrEmpty( s ) ) 
                    {
                        _GachaArt = "UI/Gacha/" + s;
                    }
                    break;
                    
                case "GachaBoxPrefab":
                    // Prefixed even when the value is empty, as in PopulateOld.
                    _GachaBoxPrefab = "Props/GachaBox/" + s;
                    break;
                    
                case "GachaBoxIcon":
                    _GachaBoxIconTexture = "UI/Currency/" + s;
                    break;
                
                case "EventBackgroundTexture":
                    if ( ! string.IsNullOrEmpty( s ) )
                    {
                        _EventBackgroundTexture = "UI/Gacha/" + s;
                    }
                    break; 
                    
                case "EventCarousel_ID":
                    _EventCarouselID = s;
                    break;
                    
                case "HideTimer":
                    _HideTimer = TFUtils.GetBoolValue( s, false );
                    break;
                    
                case "HideTitle":
                    _HideTitle = TFUtils.GetBoolValue( s, false );
                    break;

                case "PanelPrefab":
                    _PanelPrefab = s;
                    break;
            
                case "Priority":
                    _Priority = TFUtils.GetIntValue( s, 0 );
                    break;
                
                case "FeaturedItem_IDs":
                    if ( ! string.IsNullOrEmpty( s ) )
                    {
                        List<string> _ItemIDs = new List<string>();
                        _FeaturedItemIDs = s.Split( ';' );
                        foreach (string ID in _FeaturedItemIDs)
                        {
                            if (!string.IsNullOrEmpty(ID))
                            {
                                _ItemIDs.Add(ID.Trim());
                            }
                        }
                        _FeaturedItemIDs = _ItemIDs.ToArray();
                    }
                    break;
                    
                case "BonusItems":
                    if ( ! string.IsNullOrEmpty( s ) )
                    {
                        List<string> _ItemIDs = new List<string>();
                        _BonusItemIDs = s.Split( ';' );
                        foreach (string ID in _BonusItemIDs)
                        {
                            if (!string.IsNullOrEmpty(ID))
                            {
                                _ItemIDs.Add(ID.Trim());
                            }
                        }
                        _BonusItemIDs = _ItemIDs.ToArray();
                    }
                    break;
                    
                case "DetailArt":
                    _DetailArt = s;
                    break;
                    
                case "DetailHeadliner":
                    _DetailHeadliner = s;
                    break;
                    
                case "DetailDescription":
                    _DeailDescription = s;
                    break;
                    
                case "LootTableDescription":
                    _LootTableDescription = s;
                    break;
                    
                case "SecondarySticker":
                    _SecondarySticker = s;
                    break;

                case "DetailTopBannerTexture":
                    // Stored without a folder prefix, unlike GachaArt and EventBackgroundTexture.
                    _DetailTopBannerArt = s;
                    break;                    
            }
#pragma warning restore 0162
        }     
    }
    
    
    public bool IsFeaturedItemExist()
    {
        // Checks for null first, so it returns false before any featured list is loaded and also
        // after one that held only empty entries.
        return (_FeaturedItemIDs != null && _FeaturedItemIDs.Length > 0);
    }

    public int GetFeaturedItemCount()
    {
        return (_FeaturedItemIDs != null) ? _FeaturedItemIDs.Length : 0;
    }

    /// <summary>
    /// Parses one featured entry of the form "item,TYPE:value,TYPE:value": the first field becomes
    /// the InventoryItem and each later field becomes one feature. An index past the end returns
    /// null. The list must already be loaded, because a null _FeaturedItemIDs or a negative index
    /// throws, so check GetFeaturedItemCount first. For example, "X,MOVE:2,TRAINER_SKILL:450" gives
    /// a MOVE feature with move_index 2 and a TRAINER_SKILL feature with trainer_talent 450.
    /// </summary>
    public GachaFeaturedItem GetFeaturedItem( int index )
    {
        if ( index >= _FeaturedItemIDs.Length )
            return null;


        GachaFeaturedItem data = new GachaFeaturedItem();
        List<GachaFeaturedFeature> _features = new List<GachaFeaturedFeature>();

        string[] strSplit = _FeaturedItemIDs[index].Split( ',' );
        data.item = new InventoryItem( strSplit[0].Trim() );

        for ( int i = 1; i < strSplit.Length; i++ )
        {
            GachaFeaturedFeature feature = new GachaFeaturedFeature();
            // Splits "TYPE:value". MOVE, TRAINER_SKILL, LT_BOOST and SS_LINK read split[1], so
            // their fields need a value after ':'.
            string[] split = strSplit[i].Split( ':' );
            try
            {
                feature.type = (FeatureType)Enum.Parse( typeof( FeatureType ), split[0] );
            }
            catch
            {
                // fail safe. use default value 
            }
            
            // default 
            feature.trainer_talent = 300;
            
            // Every feature gets trainer_talent 300 before this switch. TRAINER_SKILL overwrites
            // it, and a failed int.TryParse sets it to 0, so "TRAINER_SKILL:abc" gives 0 rather
            // than 300.
            switch( feature.type )
            {
                case FeatureType.MOVE:
                    // A non-numeric index leaves move_index at 0 through TryParse.
                    int.TryParse( split[1], out feature.move_index );
                    break;
                    
                case FeatureType.TRAINER_SKILL:
                    int.TryParse( split[1], out feature.trainer_talent );
                    break;
                    
                // The logo is filled only when the featured item is a poster with a wrestler to
                // recruit and that wrestler's GroupID is among the IDs CheckActiveLTBoost returns
                // for the boost. The logo is then looked up by the boost ID itself, not by the
                // matched ID.
                case FeatureType.LT_BOOST:
					// ロゴを初期化
					feature.logo_texture = string.Empty;
					
					// recruit できる wrestler 表示
					if ( data.item != null && data.item.Poster != null && data.item.Poster.WrestlerToRecruit != null )
					{
						// 現在有効な boost だけを抜き出す
						string boost_id = split[ 1 ];
						string[] stables = DataManager< BoostDataManager, BoostData>.Instance.CheckActiveLTBoost( boost_id );
						if ( stables != null )
						{
							// SSID でループ
							foreach ( string ssid in stables )
							{
								// boosts に一致する wrestler を探す
								if ( ssid == data.item.Poster.WrestlerToRecruit.GroupID )
								{
									EraAndStableData stable_data = DataManager< EraAndStableDataManager, EraAndStableData>.Instance.GetData( boost_id, true );
									if ( stable_data != null )
									{
										feature.logo_texture = stable_data.LogoTexture;
									}
								}
							}
						}
					}
                    break;
                    
				// Uses the same gating as LT_BOOST, but the recruitable wrestler's GroupID must
				// hold the named link, checked through IsSSHasLink, and the logo comes from the
				// link ID.
				case FeatureType.SS_LINK:
					// ロゴを初期化
					feature.logo_texture = string.Empty;
					
					// recruit できる wrestler 表示
					if ( data.item != null && data.item.Poster != null && data.item.Poster.WrestlerToRecruit != null )
					{
						// held link からぬく
						string link_id = split[ 1 ];
						if ( !string.IsNullOrEmpty( link_id ) &&  DataManager<WrestlerLinksDataManager, WrestlerLinksData>.Instance.IsSSHasLink( data.item.Poster.WrestlerToRecruit.GroupID, link_id ) )
						{
							// era and stable から取る
							EraAndStableData era = DataManager<EraAndStableDataManager, EraAndStableData>.Instance.GetData( link_id, true );
							if ( era != null )
							{
								feature.logo_texture = era.LogoTexture;
							}
						}
					}
					break;
					
                // An unreadable gem type leaves stats_type at its default. A missing value after
                // ':' is caught the same way, since split[1] is read inside the try.
                case FeatureType.GEM:
                    try 
                    {
                        feature.stats_type = (GemType)System.Enum.Parse( typeof(GemType), split[1] );
                    }
                    catch
                    {
                        // fail safe. use default value 
                    }
                    break;
            }

            _features.Add( feature );
        }

        data.feature_list = _features.ToArray();

        return data;
    }

    /// <summary>
    /// Start and end both equal to DateTime.MinValue, as on an object whose times were never
    /// loaded, return 0. Otherwise the method counts seconds from server UTC time to StartTime,
    /// clamped at 0: a start 90 s ahead gives 90, and one already passed gives 0.
    /// </summary>
    public double GetSecondsUntilGachaStart()
    {
        if ( StartTime == EndTime && StartTime == DateTime.MinValue )
            return 0.0f;

        DateTime currentTime = TFUtils.ServerTimeUtc;
       
        
        double diff = (this.StartTime - currentTime).TotalSeconds;
        
        if (diff > 0.0d) return diff;
        return 0.0d;
    }

    /// <summary>
    /// Applies the same rule measured to EndTime, so an event that has ended also gives 0.
    /// </summary>
    public double GetSecondsUntilGachaEnd()
    {
        if (StartTime == EndTime && StartTime == DateTime.MinValue)
            return 0.0f;

        DateTime currentTime = TFUtils.ServerTimeUtc;
        double diff = (this.EndTime - currentTime).TotalSeconds;
        
        if (diff > 0.0d) return diff;
        return 0.0d;
    }

    /// <summary>
    /// Scans only the main WeightTable's possible rewards, not the guaranteed-drop table, and
    /// returns on the first reward whose item ID matches; rewards without an item are skipped.
    /// WeightTable must be set before calling.
    /// </summary>
    public bool ContainsItemID(string _targetId)
    {
        RewardEntry[] rewards = this.WeightTable.AllPossibleRewards;
        
        foreach (var reward in rewards)
        {
            if (reward.ItemRewarded != null && reward.ItemRewarded.GetItemID() == _targetId)
            {
                return true;
            }
        }

        return false;
    }
    
    /// <summary>
    /// Runs the same scan, matching the skin ID of rewards whose item carries a skin.
    /// </summary>
    public bool ContainsSkin(string skinId)
    {
        foreach (var reward in this.WeightTable.AllPossibleRewards)
        {
            if (reward.ItemRewarded != null && reward.ItemRewarded.Skin != null && reward.ItemRewarded.Skin.ID == skinId)
            {
                return true;
            }
        }

        return false;
    }
}
