/*
 * Screen for browsing and searching alliances. On push it hooks the join-accepted event and sets
 * the splash and titles. After the push it shows a random window of the cached open alliances,
 * fetching them first if the cache is empty. Fetches and searches run as blocking server
 * operations whose callbacks rebuild factionTileList through ShowFromCache and hand it to the
 * scroller. Clicking a tile first asks the server whether the alliance still exists, and opens its
 * detail screen only if it does.
 */
using EnhancedUI.EnhancedScroller;
using MisaFen;
using System.Collections;
using System.Collections.Generic;
using System.Linq;
using TMPro;
using UnityEngine;
using UnityEngine.UI;

public class FactionSearchController : UIScreen
{
    [Header("Faction Search")]
    [SerializeField] Image splashScreen;
    [SerializeField] InputField searchField;

    [SerializeField] GameObject currentSearchParent;
    [SerializeField] GameObject searchInfoParent;
    [SerializeField] LORNETIATextMeshProUGUI titleArtText1;
    [SerializeField] LORNETIATextMeshProUGUI titleArtText2;

    [SerializeField] LORNETIATextMeshProUGUI currentSearchText;

	[Space]
	[SerializeField] ScrollerController factionScrollerController;

	/// <summary>
	/// Size of the random window shown by default and after clearing search results.
	/// </summary>
	[SerializeField] int defaultFactionsShown = 20;

	[Space]
	[SerializeField] GameObject createParent;

	public const string PREFAB_NAME = "frontEnd_allianceSearch";
	
	bool mIsCommHooked = false;

	/// <summary>
	/// Tiles currently handed to the scroller; each has this screen's callbacks attached, which
	/// ClearFactionTileList detaches before emptying the list.
	/// </summary>
	List<FactionTileData> factionTileList = new List<FactionTileData>();

	/// <summary>
	/// Remembers which tile the pending existence check belongs to.
	/// </summary>
	FactionTileData lastClickedFactionTile;

	#region Standard Implementation

        public override void Setup()
        {

        }

        /// <summary>
        /// Paired with Deacticate: PushRoutine subscribes and PopRoutine unsubscribes, so the
        /// handler is attached only while the screen is pushed.
        /// </summary>
        void Activate()
        {
            ICMultiplayer.Instance.onProcessAllianceJoinRequestAccepted += onProcessAllianceJoinRequestAccepted;
        }


        void Deacticate()
        {
            if (ICMultiplayer.HasInstance)
            {
                ICMultiplayer.Instance.onProcessAllianceJoinRequestAccepted -= onProcessAllianceJoinRequestAccepted;
            }
        }

        void OnDestroy()
        {
            ClearFactionTileList();
        }

        void ClearFactionTileList()
        {
            foreach (FactionTileData tile in factionTileList)
            {
                tile.DataPopulateCallback -=FactionTileDataPopulateCallback;
                tile.onClick -= OnClickFactionTile;
            }

            factionTileList.Clear();
        }

    public override IEnumerator PushRoutine(ScreenInfo info)
    {
		Activate();

		// The create section shows only when the player's alliance has no real name; the title
		// text follows the same test.
		createParent.SetActive(!AllianceManager.Instance.PlayerAlliance.hasRealAllianceName());
		currentSearchParent.SetActive(false);
		searchInfoParent.SetActive(true);
	
		var splashPath = "UI/Misc/FactionSplash";
		LORNETIASingleton<LORNETIAResourceManager>.Instance.LoadOnDemandLooseTextureToImage(splashPath, splashScreen, null, null, false, true, null, 0.5f);

        if (AllianceManager.Instance.PlayerAlliance.hasRealAllianceName())
        {
            titleArtText1.text = LORNETIALocalization.Get("!!BUTTON_SEARCH");
            titleArtText2.text = LORNETIALocalization.Get("!!BUTTON_ALLIANCES");
        }
        else
        {
            titleArtText1.text = LORNETIALocalization.Get("!!FACTION_SEARCH_TEXTURE_TITLE");
            titleArtText2.text = LORNETIALocalization.Get("!!BUTTON_ALLIANCE");
        }

        return base.PushRoutine(info);
    }

    public override void PostPush()
    {
        base.PostPush();

        // Fetches when the cache is null or empty; otherwise reuses it without a server call.
        if (AllianceManager.Instance.OpenAlliances == null || AllianceManager.Instance.OpenAlliances.Count == 0)
            GetOpenAlliances();
        else
            ShowRandomPublicFactions(defaultFactionsShown);

    }

    public override IEnumerator PopRoutine()
    {
        Deacticate();
        return base.PopRoutine();
    }

    #endregion

    #region Fetching

    void GetOpenAlliances()
    {
        var serverop = Multiplayer.Multiplayer.GetOpenAlliances(SessionManager.Instance.theSession,GetOpenAlliancesCallback);
        ICMultiplayer.Instance.BlockTillMessage(ICMPMessageType.GET_OPEN_ALLIANCES, null, serverop);
        serverop.Execute();
    }

    /// <summary>
    /// Ignores success and the dictionary and draws from AllianceManager.OpenAlliances, so a failed
    /// fetch shows whatever that cache holds, possibly nothing.
    /// </summary>
    void GetOpenAlliancesCallback(bool success, Dictionary<string,object> dict)
    {
        ShowRandomPublicFactions(defaultFactionsShown);
    }

	void GetAllAlliancesByName( string name )
	{
		TFServerOp request = Multiplayer.Multiplayer.GetAllAlliancesByName( SessionManager.Instance.theSession, name, GetAllAlliancesByNameCallback );
		ICMultiplayer.Instance.BlockTillMessage( ICMPMessageType.GET_ALL_ALLIANCES_BY_NAME, null, request );
		request.Execute();
	}

	/// <summary>
	/// Results are read from AllianceManager.LastSearchResult, not from dict; an empty result still
	/// clears the list before the not-found popup appears.
	/// </summary>
	void GetAllAlliancesByNameCallback( bool success, Dictionary<string, object> dict )
	{
		ShowFromCache(AllianceManager.Instance.LastSearchResult);

		if (AllianceManager.Instance.LastSearchResult.Count == 0)
		{
			// display some message to tell the user the searched alliance doesn't exist
			var title = LORNETIALocalization.Get("!!ALLIANCE_NOT_EXIST_TITLE");
			var description = LORNETIALocalization.Get("!!ALLIANCE_NOT_EXIST_DESC");
			SimplePopupController.Instance.ShowMessage(title, description);
		}
	}

    /// <summary>
    /// Turns itemsToShow alliances starting at offset into fresh tiles. A negative count, or one
    /// larger than the cache, means the whole cache; the caller must keep offset plus count within
    /// the cache. Example: 8 cached, itemsToShow -1 and offset 0 show all 8.
    /// </summary>
    void ShowFromCache( List<AllianceData> cache, int itemsToShow = -1, int offset = 0 )
    {
        if (itemsToShow < 0 || cache.Count < itemsToShow)
            itemsToShow = cache.Count;

        if (offset < 0)
            offset = 0;

        // Old tiles lose their callbacks before new ones are made.
        ClearFactionTileList();

        for(int i = 0; i < itemsToShow; i++)
        {
            AllianceData current = cache[i + offset];
            // The player's own alliance is skipped, so the scroller can get one tile fewer than
            // requested.
            if (AllianceManager.Instance.PlayerAlliance.hasRealAllianceName() && AllianceManager.Instance.PlayerAlliance.ID == current.ID)//dont log your current alliance.
                continue;
            
            FactionTileData newFaction = new FactionTileData(current);
            newFaction.DataPopulateCallback += FactionTileDataPopulateCallback;
            newFaction.onClick += OnClickFactionTile;
            factionTileList.Add(newFaction);
        }

        factionScrollerController.SetData(factionTileList.ToArray());
        factionScrollerController.Reset();	
    }

    void ShowRandomPublicFactions(int count)
    {
        // A null cache counts as empty and yields an empty list.
        List<AllianceData> currentFactions = AllianceManager.Instance.OpenAlliances ?? new List<AllianceData>();

        int startingIdx = 0;

        // E.g. 50 open guilds and count 20 give a start between 0 and 29, since Random.Range
        // excludes its upper bound, so the 20 items always fit.
        if (currentFactions.Count >= count)
            startingIdx = Random.Range(0, currentFactions.Count - count);
        else
            count = currentFactions.Count;

        ShowFromCache(currentFactions, count, startingIdx);
    }
	#endregion

	#region Callbacks

	/// <summary>
	/// Subscribes to the existence reply before sending the request; DoesAllianceExistCallback
	/// removes the handler when the reply arrives, so each click holds one subscription until it is
	/// answered.
	/// </summary>
	void OnClickFactionTile( FactionTileData tileData )
    {
        lastClickedFactionTile = tileData;

        ICMultiplayer.Instance.onProcessDoesAllianceExist += DoesAllianceExistCallback;
        TFServerOp serverop = Multiplayer.Multiplayer.DoesAllianceExist(SessionManager.Instance.theSession, tileData.allianceData.ID, null);
        ICMultiplayer.Instance.BlockTillMessage(ICMPMessageType.DOES_ALLIANCE_EXIST, null, serverop);
        serverop.Execute();
    }

    /// <summary>
    /// If the alliance exists, pushes the detail screen with its data stored under "faction".
    /// </summary>
    void DoesAllianceExistCallback(bool exist)
    {
        ICMultiplayer.Instance.onProcessDoesAllianceExist -= DoesAllianceExistCallback;
        if (exist)
        {
            var screenInfo = new UIScreen.ScreenInfo();
            screenInfo.Add("faction", lastClickedFactionTile.allianceData);
            UIManager.Instance.QueuePush("frontEnd_allianceDetail", screenInfo);
        }
        else
        {
            // display some message to tell the user the searched alliance doesn't exist
            var title = LORNETIALocalization.Get("!!ALLIANCE_NOT_EXIST_TITLE");
            var description = LORNETIALocalization.Get("!!ALLIANCE_NOT_EXIST_DESC");
            SimplePopupController.Instance.ShowMessage(title, description);
        }
    }

	public void OnClickSearch()
	{
		// Empty or whitespace input refetches and returns to the default open-alliance view; any
		// other text fills the header through the FACTION_SEARCH_RESULTS format and starts a name
		// search. The field is cleared either way.
		string text = searchField.text.Trim();
		searchField.text = string.Empty;

		if (string.IsNullOrEmpty(text)){
			GetOpenAlliances();
			searchInfoParent.SetActive(true);
			currentSearchParent.SetActive(false);
		}else{
			currentSearchParent.SetActive(true);
			searchInfoParent.SetActive(false);
			currentSearchText.text = string.Format(LORNETIALocalization.Get("!!FACTION_SEARCH_RESULTS"),text);
			GetAllAlliancesByName(text);
		}
	}

	public void OnClickCreate()
	{
		UIManager.Instance.QueuePush("frontEnd_allianceCreate");
	}

	/// <summary>
	/// Shows a new random window from the cached open alliances without contacting the server.
	/// </summary>
	public void OnClickClearSearchResults()
	{
		currentSearchParent.SetActive(false);
		searchInfoParent.SetActive(true);
		ShowRandomPublicFactions(defaultFactionsShown);
	}

	/// <summary>
	/// Scroller callback: draws a FactionTileData into the cell's FactionTileController when the
	/// cell has one.
	/// </summary>
	private void FactionTileDataPopulateCallback( EnhancedUI.EnhancedScroller.EnhancedScrollerCellView cellview, ScrollerDataBase data, GameObject go )
	{
		FactionTileController controller = go.GetComponent<FactionTileController> ();
		if (controller != null)
		{
			controller.Populate(data as FactionTileData);
		}
	}

	/// <summary>
	/// Once a join request is accepted, switches to the alliance menu through the bottom menu.
	/// </summary>
	void onProcessAllianceJoinRequestAccepted(string _faction_id, string _faction_name)
	{
        BottomMenuController.Instance.OnClickAllianceMenu();
	}
	#endregion

}
