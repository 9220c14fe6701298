/*
 * Singleton that keeps the player's purchasable grab bags and sends the server requests that list
 * them and buy or open them. Requests wait in coroutines until both data managers have loaded
 * (isInit) and until ICMultiplayer is no longer blocked. Responses arrive through ICMultiplayer
 * events subscribed in Start: listing responses rebuild purchaseableGrabBags and tokenGrabBags
 * using the filter stored by the last listing request, and open responses update stock. Local
 * helpers also pick bags active at server time, find a bag by token currency, and fill store
 * tiles.
 */
using UnityEngine;
using System.Collections;
using System.Collections.Generic;
using System;
using MisaFen;

public class GrabBagManager : Singleton<GrabBagManager> {

  /// <summary>
  /// Flag values combine; the default filter requests both currency and token bags.
  /// </summary>
  [Flags]
  public enum RequestBagsFilter {
    None = 0,
    Currency = 1 << 0,
    Token = 1 << 1,
  }

  /// <summary>
  /// Set in Awake; while false, both request methods report failure to onComplete at once and send
  /// nothing.
  /// </summary>
  [NonSerialized]
  public bool grabBagRequestsEnabled = false;

  public bool isInit { get; private set; }

  /// <summary>
  /// Keyed by GrabBagData.ID; tokenGrabBags below indexes the token bags again by their currency
  /// ID.
  /// </summary>
  public Dictionary<string, GrabBag> purchaseableGrabBags = new Dictionary<string, GrabBag>();
  public Dictionary<string, List<GrabBag>> tokenGrabBags = new Dictionary<string, List<GrabBag>>();

  /// <summary>
  /// Holds the filter of the most recent listing request and is read when the response event fires,
  /// so a newer request sent before an older reply arrives changes how that reply is filtered.
  /// </summary>
  private RequestBagsFilter mCurFilter = RequestBagsFilter.Currency | RequestBagsFilter.Token;

  ///////////////////////////////////////////////////////////////////////////////////////////////////////////////////
  #region base overrides

  protected override void Awake() {
    base.Awake();
    grabBagRequestsEnabled = true;
  }

  /// <summary>
  /// The event handlers are attached before isInit becomes true, so requests queued on isInit
  /// already have handlers when they send.
  /// </summary>
  private IEnumerator Start() {
    while (!DataManager<GrabBagDataManager, GrabBagData>.Instance.IsLoaded || !DataManager<GrabBagPoolDataManager, GrabBagPoolData>.Instance.IsLoaded) {
      yield return null;
    }

    ICMultiplayer.Instance.onProcessGrabBagPurchasable += OnRequestBagsComplete;
    ICMultiplayer.Instance.onProcessGrabBagOpen += OnRequestBagOpenComplete;
    isInit = true;
  }

  protected override void OnDestroy() {
    // Unsubscribes only when an ICMultiplayer instance exists.
    if (ICMultiplayer.HasInstance) {
      ICMultiplayer.Instance.onProcessGrabBagPurchasable -= OnRequestBagsComplete;
      ICMultiplayer.Instance.onProcessGrabBagOpen -= OnRequestBagOpenComplete;
    }
    base.OnDestroy();
  }

  #endregion
  ///////////////////////////////////////////////////////////////////////////////////////////////////////////////////
  #region start / init

  public void RequestPurchasableBags( RequestBagsFilter filter, Action<bool> onComplete, bool isStore = false ) {
    // A disabled manager fails immediately; otherwise the request either runs now or waits in
    // DoPurchasableBags until initialization finishes.
    if (!grabBagRequestsEnabled) {
      if (onComplete != null) {
        onComplete( false );
      }
      return;
    }

    if (!isInit) {
      StartCoroutine( DoPurchasableBags( filter, onComplete, isStore ) );
    } else {
      _RequestPurchasableBags( filter, onComplete, isStore );
    }
  }


  /// <summary>
  /// Same gating as RequestPurchasableBags; count and isBuy are passed through to the server open
  /// request.
  /// </summary>
  public void RequestGrabBagBuyOpen( string bagID, int count, bool isBuy, Action<bool> onComplete, bool isCashContract = false ) {
    if (!grabBagRequestsEnabled) {
      if (onComplete != null) {
        onComplete( false );
      }
      return;
    }
    if (!isInit) {
      StartCoroutine( DoRequestGrabBagBuyOpen( bagID, count, isBuy, onComplete, isCashContract ) );
    } else {
      _RequestGrabBagBuyOpen( bagID, count, isBuy, onComplete, isCashContract );
    }
  }

  /// <summary>
  /// Fills purchaseableGrabBags from local data at full stock without contacting the server;
  /// Dictionary.Add throws if two current bags share an ID.
  /// </summary>
  public void InitiateTest() {
    purchaseableGrabBags.Clear();
    tokenGrabBags.Clear();

    List<GrabBagData> grabBagsInStore = GetCurrentGrabBagsLocal();
    foreach (GrabBagData grabBagData in grabBagsInStore) {
      GrabBag newGrabBag = new GrabBag( null, false );
      newGrabBag.Populate( grabBagData.ID, grabBagData, grabBagData.Stock );
      purchaseableGrabBags.Add( newGrabBag.Data.ID, newGrabBag );
    }
  }

  public void PurchaseGrabBagLocal( string bagID, int stockRemaining ) {
    UpdateGrabBag( bagID, stockRemaining );
  }

  /// <summary>
  /// Shows the wait indicator only while initialization is pending, then runs the normal request
  /// path.
  /// </summary>
  private IEnumerator DoPurchasableBags( RequestBagsFilter filter, Action<bool> onComplete, bool isStore ) {
    ICWaitIndicator.Instance.Show();

    while (!isInit) {
      yield return null;
    }

    ICWaitIndicator.Instance.Hide();

    _RequestPurchasableBags( filter, onComplete, isStore );
  }

  /// <summary>
  /// When the multiplayer layer is blocked, sending is deferred to a coroutine that polls each
  /// frame until it is free.
  /// </summary>
  private void _RequestPurchasableBags( RequestBagsFilter filter, Action<bool> onComplete, bool isStore ) {
    mCurFilter = filter;

    if (!ICMultiplayer.Instance.IsBlocked()) {
      _RequestPurchasableBagsCore( filter, onComplete, isStore );
    } else {
      StartCoroutine( RequestPurchasableBagsCoRoutine( filter, onComplete, isStore ) );
    }
  }

  private IEnumerator RequestPurchasableBagsCoRoutine( RequestBagsFilter filter, Action<bool> onComplete, bool isStore ) {
    while (ICMultiplayer.Instance.IsBlocked()) {
      yield return null;
    }

    _RequestPurchasableBagsCore( filter, onComplete, isStore );
  }

  private void _RequestPurchasableBagsCore( RequestBagsFilter filter, Action<bool> onComplete, bool isStore ) {
    mCurFilter = filter;

    // The token flag is true only when the filter is exactly Token; the default Currency | Token
    // combination sends false.
    TFServerOp op = Multiplayer.Multiplayer.GrabBagPurchasable( SessionManager.Instance.theSession, filter == RequestBagsFilter.Token, isStore, null );
    ICMultiplayer.Instance.BlockTillMessage( ICMPMessageType.GRABBAG_PURCHASABLE, delegate(ICMPMessageType messType) {
      ICMessageResponse response = ICMultiplayer.Instance.GetMessageResponse( messType );
      bool result = response != null && response.errorCode == 0;
      if (onComplete != null) {
        onComplete( result );
      }
      return true;
    }, op );
    // The op executes only after BlockTillMessage has registered the response callback for it.
    op.Execute();
  }

  private IEnumerator DoRequestGrabBagBuyOpen( string bagID, int count, bool isBuy, Action<bool> onComplete, bool isCashContract ) {
    ICWaitIndicator.Instance.Show();
    while (!isInit) {
      yield return null;
    }
    ICWaitIndicator.Instance.Hide();
    _RequestGrabBagBuyOpen( bagID, count, isBuy, onComplete, isCashContract );
  }

  /// <summary>
  /// Cash contracts build a GrabBag straight from static data, so they need not appear in
  /// purchaseableGrabBags. Other bags must be listed there, otherwise onComplete receives false and
  /// no request is sent.
  /// </summary>
  private void _RequestGrabBagBuyOpen( string bagID, int count, bool isBuy, Action<bool> onComplete, bool isCashContract ) {
    GrabBag grabBag = null;

    if (isCashContract) {
      GrabBagData grabBagData = DataManager<GrabBagDataManager, GrabBagData>.Instance.GetData( bagID, true );
      if (grabBagData != null) {
        grabBag = new GrabBag( grabBagData, true );
      }
    } else {
      purchaseableGrabBags.TryGetValue( bagID, out grabBag );
    }

    if (grabBag != null) {
      TFServerOp op = Multiplayer.Multiplayer.GrabBagOpen( SessionManager.Instance.theSession, bagID, grabBag.useToken, count, isBuy, null );
      ICMultiplayer.Instance.BlockTillMessage( ICMPMessageType.GRABBAG_OPEN, delegate(ICMPMessageType messType) {
        ICMessageResponse response = ICMultiplayer.Instance.GetMessageResponse( messType );
        bool result = response != null && response.errorCode == 0;
        if (onComplete != null) {
          onComplete( result );
        }
        return true;
      }, op );
      op.Execute();
    } else if (onComplete != null) {
      onComplete( false );
    }
  }

  #endregion
  ///////////////////////////////////////////////////////////////////////////////////////////////////////////////////
  #region find and filter grab bag data

  public List<GrabBagData> GetCurrentGrabBagsLocal() {
    // Collects bags whose window contains the current server time and that are flagged
    // ShowInStore.
    List<GrabBagData> retVal = new List<GrabBagData>();

    DateTime curTime = TFUtils.ServerTimeUtc;

    foreach ( GrabBagData grabBagData in DataManager<GrabBagDataManager, GrabBagData>.Instance.GetDatabase() ) {
      // Offsets are in minutes relative to now, and a missing start or end counts as 0, which
      // passes the window test. A start 10 minutes ago gives -10 and an end in 30 minutes gives
      // 30, so the bag is included.
      float startDiff = grabBagData.StartTime.HasValue ? (float)( grabBagData.StartTime.Value - curTime ).TotalMinutes : 0.0f;
      float endDiff = grabBagData.EndTime.HasValue ? (float)( grabBagData.EndTime.Value - curTime ).TotalMinutes : 0.0f;

      /// This call is special for allowing the cash contract to be in the correct window
      if ((grabBagData.StartTime == grabBagData.EndTime) && grabBagData.StartTime == DateTime.MinValue) {
        // Bags marked this way skip the window test entirely and depend only on ShowInStore.
        if (grabBagData.ShowInStore) {
          retVal.Add( grabBagData );
        } 
        continue;
      }

      if ( startDiff <= 0.0f && endDiff >= 0.0f && grabBagData.ShowInStore ) {
        retVal.Add( grabBagData );
      }
    }

    return retVal;  
  }

  /// <summary>
  /// Returns the first bag, in database order, that is active by the same window rules as
  /// GetCurrentGrabBagsLocal and whose currency ID equals the token ID. showInStore must be given
  /// and match the bag's flag; with null no bag passes and the result is null.
  /// </summary>
  public GrabBagData GetFirstGrabBagInfoByTokenID( string _token_id, bool? showInStore = null ) {
    DateTime curTime = TFUtils.ServerTimeUtc;

    foreach ( GrabBagData grabBagData in DataManager<GrabBagDataManager, GrabBagData>.Instance.GetDatabase() ) {
      float startDiff = grabBagData.StartTime.HasValue ? (float)( grabBagData.StartTime.Value - curTime ).TotalMinutes : 0.0f;
      float endDiff = grabBagData.EndTime.HasValue ? (float)( grabBagData.EndTime.Value - curTime ).TotalMinutes : 0.0f;

      bool canProcess = false;

      /// These are default values for starttime and endtime which allow the bag to display in the grabbag store
      if ((grabBagData.StartTime == grabBagData.EndTime) && grabBagData.StartTime == DateTime.MinValue) {
        canProcess = true;
      } else if ( startDiff <= 0.0f && endDiff >= 0.0f ) {
        canProcess = true;
      }

      if ( canProcess && grabBagData.Curency != null && grabBagData.Curency.ID == _token_id && showInStore.HasValue && grabBagData.ShowInStore == showInStore ) {
        return grabBagData;
      }
    }

    return null;
  }


  #endregion
  ///////////////////////////////////////////////////////////////////////////////////////////////////////////////////
  #region store

  public GameObject AddGrabBagSellPanel( StoreTile.OnProcess _process, GameObject _parent, GameObject _prefab, string _id, StoreOfferTile _tile = null ) {
    // Fills a store tile for a bag only when it has static data and is currently purchasable;
    // otherwise nothing is touched and null is returned.
    GameObject newTile = null;

    GrabBagData data = DataManager<GrabBagDataManager, GrabBagData>.Instance.GetData( _id, true );
    GrabBagInfo unclaimedGrabBagInfo = new GrabBagInfo();

    if (data != null && purchaseableGrabBags.ContainsKey(_id)) {
                
        // Set unclaimed grab bag state
        GrabBag unclaimedGrabBag = purchaseableGrabBags[ _id ];

        unclaimedGrabBagInfo.SetAvailableGrabBag(unclaimedGrabBag);
        unclaimedGrabBagInfo.GeneratePool();
        StoreOfferTile tileToSetUp = _tile;
        if (tileToSetUp == null) {
          // When no tile is supplied, the parent's old children are destroyed first so
          // GetComponentInChildren finds the newly instantiated tile.
          _parent.transform.DestroyAllChildren();
          newTile = _parent.transform.InstantiateAsChild( _prefab );
          tileToSetUp = _parent.GetComponentInChildren<StoreOfferTile>();
        }

        if (tileToSetUp != null) {
          tileToSetUp.SetupGrabBag( _process, 0, unclaimedGrabBagInfo );
          tileToSetUp.LimitCountText.gameObject.SetActive( false );
          newTile = tileToSetUp.gameObject;
        }

      _parent.SetActive( true );
    }
    
    return newTile;
  }
  #endregion
  ///////////////////////////////////////////////////////////////////////////////////////////////////////////////////
  #region events

  private void UpdateGrabBag( string bagID, int stockRemaining ) {
    // Unknown IDs are ignored. A stock of zero or less removes the bag, so GrabBagInfo.Refresh
    // afterwards clears its available bag.
    if ( purchaseableGrabBags.ContainsKey( bagID ) ) {
      purchaseableGrabBags[bagID].SetStock( stockRemaining );
      if ( purchaseableGrabBags[bagID].Stock <= 0 ) {
        purchaseableGrabBags.Remove( bagID );
      }
    }
  }

  /// <summary>
  /// Both dictionaries are cleared before filtering, so a None filter leaves them empty. Token bags
  /// are kept whatever their stock, while currency bags also need remaining stock above zero.
  /// </summary>
  private void OnRequestBagsComplete( List<GrabBagPurchasableData> bags ) {
    purchaseableGrabBags.Clear();
    tokenGrabBags.Clear();

    if (mCurFilter == RequestBagsFilter.None) {
      return;
    }

    foreach (GrabBagPurchasableData bagData in bags) {
      if (bagData.isToken) {
        if ((mCurFilter & RequestBagsFilter.Token) == 0) {
          continue;
        }
      } else if ((mCurFilter & RequestBagsFilter.Currency) == 0 || bagData.remainingStock <= 0) {
        continue;
      }

      GrabBag grabBag = new GrabBag( null, false );
      grabBag.Populate( bagData );
      // Bags that Populate leaves without data are skipped. Dictionary.Add throws if the response
      // lists the same bag ID twice.
      if (grabBag.Data == null) {
        continue;
      }

      purchaseableGrabBags.Add( grabBag.Data.ID, grabBag );

      if (grabBag.useToken && grabBag.Data != null && grabBag.Data.Curency != null) {
        List<GrabBag> tokenList;
        if (!tokenGrabBags.TryGetValue( grabBag.Data.Curency.ID, out tokenList )) {
          tokenList = new List<GrabBag>();
          tokenGrabBags.Add( grabBag.Data.Curency.ID, tokenList );
        }
        tokenList.Add( grabBag );
      }
    }
  }

  private void OnRequestBagOpenComplete( List<GrabBagOpenData> bagItems, WPAnalyticsTransaction transaction ) {
    // Only the first returned item's bag ID and remaining stock are applied; an empty list changes
    // nothing.
    if (bagItems.Count > 0) {
      string bagID = bagItems[0].bagID;
      int stockRemaining = bagItems[0].remainingStock;

      UpdateGrabBag( bagID, stockRemaining );
    }
  }

  #endregion
}
