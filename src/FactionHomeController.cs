/*
 * Runs the faction home screen: a tile for the faction being shown, its headline, a chat list fed
 * by the faction chat channel, a stack of injured wrestlers that still need a heal request, and
 * buttons for moving through the chat. Activate hooks channel, multiplayer, player-data and
 * scroller events, and Deactivate unhooks them. Pushing and regaining focus activate the screen,
 * while popping and losing focus deactivate it. Chat entries pass through AddFactionMessageTile
 * into factionMessageTileList, and RefreshChatScroller copies that list into the scroller after
 * each change. Populate records the faction, rebuilds its tile, requests heal-request data and
 * makes sure the chat subscriptions exist.
 */
using System;
using System.Collections;
using System.Collections.Generic;
using System.Linq;
using Data;
using EnhancedUI.EnhancedScroller;
using MisaFen;
using Multiplayer;
using TMPro;
using UnityEngine;
using UnityEngine.UI;

/// <summary>
/// A UIScreen whose shown faction defaults to the player's alliance. A ScreenInfo pushed with the
/// infoFactionID key can name a different one.
/// </summary>
public class FactionHomeController : UIScreen
{
	/// <summary>
	/// Screen prefab name, the same role FactionStoreController.prefabName plays when OnClickStore
	/// queues the store screen.
	/// </summary>
	public const string prefabName = "frontEnd_allianceMain";
	/// <summary>
	/// PushRoutine checks for this key, and when it is present, the AllianceData stored under it is
	/// shown instead of the player's alliance.
	/// </summary>
	public const string infoFactionID = "faction_id";

	[Header("Faction Home")]
	[SerializeField]
	GameObject factionTile_Prefab = null;

	[SerializeField]
	Transform factionTile_Root = null;

	[SerializeField]
	LORNETIATextMeshProUGUI messageOfTheDay = null;

	[SerializeField]
	Button messageOfTheDayButton = null;

	[SerializeField]
	ChatScrollerController chatScrollerController = null;

	[SerializeField]
	GameObject ChatScrollerRoot = null;

	[SerializeField]
	GameObject HelpStack_Root = null;

	[SerializeField]
	StackBubbleSpawner HelpStack_Spawner = null;

	[SerializeField]
	LORNETIATextMeshProUGUI helpAvailable = null;

	[SerializeField]
	GameObject Spinner_Root = null;

	[SerializeField]
	InputField chatInput = null;

	[SerializeField]
	public AllianceFactionFeudTrayScript FactionFeudTray;

	[SerializeField]
	LayoutElement FeudTraySpacer = null;

	[SerializeField]
	GameObject FeudButton;

	[SerializeField]
	GameObject JumpToButton = null;

	[SerializeField]
	GameObject JumpBackButton = null;

	/// <summary>
	/// Tile data in display order: appending puts an entry at the bottom and inserting at 0 puts it
	/// at the top. Every scroller refresh copies this list, and each item needs OnDestroy before it
	/// is dropped.
	/// </summary>
	private List<FactionMessageTileData> factionMessageTileList = new List<FactionMessageTileData>();

	/// <summary>
	/// Only Populate sets this. OnFocus repopulates from it, and IsPlayerFaction compares its ID.
	/// </summary>
	AllianceData currentFaction = null;

	/// <summary>
	/// The tile and its data are replaced together. DestroyFactionTile must run first so the old
	/// data's onClick handler is removed.
	/// </summary>
	FactionTileController factionTile = null;

	FactionTileData factionTileData = null;

	/// <summary>
	/// Only the first ReloadFactionMessageTileList jumps to the end; later reloads leave the scroll
	/// position where the reset puts it.
	/// </summary>
	private bool firstChatRefresh = true;

	/// <summary>
	/// -1 means unknown, 0 hidden, 1 shown. Starting at -1 makes the next UpdateJumpButtons set the
	/// button whatever its value.
	/// </summary>
	private int jumpUpShown = -1;

	private int jumpDownShown = -1;

	/// <summary>
	/// -1 means no baseline content height has been recorded yet; Update fills it on the first
	/// frame of loading.
	/// </summary>
	private float loadingMessageHeight = -1;

	private bool hideTrayForTutorial = false;

	/// <summary>
	/// The same block name is used to test completion and to start the heal-request tutorial.
	/// </summary>
	public const string sHealRequestTutorialBlockName = "FactionHeal";

	/// <summary>
	/// PostTween sets this when the initial message load starts, and Update clears it once the
	/// content height changes.
	/// </summary>
	private bool loadingMessages = false;

	/// <summary>
	/// Null when the injured-count loop is not running. StartInjuredSSUpdate stops any earlier run,
	/// so at most one loop is held here.
	/// </summary>
	private Coroutine InjuredSSUpdateCoroutine;

	void Activate()
	{
		// PushRoutine and OnFocus can both reach here, so removing every handler first keeps a
		// delegate from being added twice and firing twice.
		Deactivate();

		// The cast throws InvalidCastException if the FACTION channel is not a FactionChatChannel.
		FactionChatChannel facChannel = (FactionChatChannel)Singleton<ChatChannelManager>.Instance.GetChannel( ChatChannelType.FACTION );

		facChannel.OnMessagesClear += OnAllianceChatClear;
		facChannel.OnMessageAdd += OnAllianceChatAdd;
		facChannel.OnMessageRemove += OnAllianceChatRemove;
		facChannel.OnAllianceHelpUpdate += UpdateAllianceHelp;

		ICMultiplayer.Instance.onProcessRemoveAllianceMember += OnFactionMemberRemove;
		ICMultiplayer.Instance.onProcessAddAllianceMember += OnFactionMemberAdd;
		ICMultiplayer.Instance.onProcessUpdateAllianceData += OnProcessUpdateAllianceData;

		PlayerInfoScript.Instance.SaveData.PlayerData.onUnblockUser += OnUnblockUser;

		chatScrollerController.OnLoadStatusChanged += SetLoadingSpinnerActive;

		chatScrollerController.myScroller.scrollerScrolled += OnScrollerScrolled;
		// The scroller is given the faction channel as its loadMore source.
		chatScrollerController.loadMore = Singleton<ChatChannelManager>.Instance.GetChannel(ChatChannelType.FACTION);

		StartInjuredSSUpdate();
	}

	void Deactivate()
	{
		// Each singleton is checked with HasInstance before unsubscribing, so a manager that no
		// longer exists is skipped.
		if (Singleton<ChatChannelManager>.HasInstance)
		{
			FactionChatChannel facChannel = (FactionChatChannel)Singleton<ChatChannelManager>.Instance.GetChannel( ChatChannelType.FACTION );

			facChannel.OnMessagesClear -= OnAllianceChatClear;

			facChannel.OnMessageAdd -= OnAllianceChatAdd;

			facChannel.OnMessageRemove -= OnAllianceChatRemove;

			facChannel.OnAllianceHelpUpdate -= UpdateAllianceHelp;
		}

		if( ICMultiplayer.HasInstance )
		{
			ICMultiplayer.Instance.onProcessUpdateAllianceData -= OnProcessUpdateAllianceData;
			ICMultiplayer.Instance.onProcessRemoveAllianceMember -= OnFactionMemberRemove;

			ICMultiplayer.Instance.onProcessAddAllianceMember -= OnFactionMemberAdd;
		}

		chatScrollerController.OnLoadStatusChanged -= SetLoadingSpinnerActive;

		chatScrollerController.myScroller.scrollerScrolled -= OnScrollerScrolled;

		if (PlayerInfoScript.HasInstance && PlayerInfoScript.Instance.SaveData != null
			&& PlayerInfoScript.Instance.SaveData.PlayerData != null)
		{
			PlayerInfoScript.Instance.SaveData.PlayerData.onUnblockUser -= OnUnblockUser;
		}

		StopInjuredSSUpdate();
	}

	public override void Setup()
	{
		// The prefab is swapped through FixPrefab here, before PopulateFactionTile instantiates
		// it. The input validator added below is removed again in OnDestroy.
		factionTile_Prefab = LORNETIAPrefabManager.Instance.FixPrefab(factionTile_Prefab) as GameObject;

		chatInput.onValidateInput += ValidateChatInput;
	}

	void OnDestroy()
	{
		chatInput.onValidateInput -= ValidateChatInput;
		
		ClearFactionMessageTileList();

		DestroyFactionTile();
	}

	/// <summary>
	/// Each half is null-checked, so this also runs when no tile has been built yet.
	/// </summary>
	void DestroyFactionTile()
	{
		if (factionTileData != null)
		{
			factionTileData.onClick -= FactionTileOnClickCallback;

			factionTileData = null;
		}
		
		if (factionTile != null)
		{
			Destroy( factionTile.gameObject );
			
			factionTile = null;
		}
	}

	/// <summary>
	/// The method contains no yield, so its body runs as soon as it is called and it hands back the
	/// base routine. Jump buttons are hidden and their cached states reset so the next scroll event
	/// sets them. Activate runs before Populate so that chat and member events are already hooked
	/// when the screen fills.
	/// </summary>
	public override IEnumerator PushRoutine( ScreenInfo info )
	{
		if (JumpToButton != null)
		{
			JumpToButton.SetActive( false );
		}

		if (JumpBackButton != null)
		{
			JumpBackButton.SetActive( false );
		}

		jumpUpShown = -1;
		jumpDownShown = -1;

		AllianceData tfData = Singleton<AllianceManager>.Instance.PlayerAlliance;

		if( info.KeyExists( infoFactionID ) )
		{
			tfData = info.TryGet<AllianceData>( infoFactionID );
		}

		Activate();
		Populate( tfData );

		// With the feud feature on, an upcoming feud starts the prep tutorial and an active feud
		// starts the open tutorial.
		if (UIManager.Instance.FactionWars_r14_Active)
		{
			if (FactionFeudManager.Instance.curState == FactionFeudManager.State.Upcoming)
			{
				FactionFeudManager.Instance.StartFactionFeudPrepTutorial();
			}
			else if (FactionFeudManager.Instance.curState == FactionFeudManager.State.Active)
			{
				FactionFeudManager.Instance.StartFactionFeudOpenTutorial();
			}
		}
		else if (UIManager.Instance.FactionWars_r14_Active && SimplePopupController.Instance.IsActive && FactionFeudTray != null)
		{
			hideTrayForTutorial = true;
			FactionFeudTray.gameObject.SetActive( false );
		}

		return base.PushRoutine( info );
	}

	/// <summary>
	/// Rebuilds the tile list from the channel. If the channel has not loaded its first messages,
	/// whatever exists is shown at the bottom and loadingMessages is raised so Update can watch the
	/// content height. The channel is then asked to load into the scroller.
	/// </summary>
	public override void PostTween()
	{
		ReloadFactionMessageTileList();

		FactionChatChannel mChannel = (FactionChatChannel)Singleton<ChatChannelManager>.Instance.GetChannel(ChatChannelType.FACTION);

		if (!mChannel.isInitialMessagesLoaded)
		{
			chatScrollerController.SetData(factionMessageTileList.ToArray());
			chatScrollerController.Reset(true);
			chatScrollerController.myScroller.JumpToEnd();

			loadingMessages = true;

			mChannel.LoadIntialMessages(chatScrollerController);
		}
	}

	public override IEnumerator PopRoutine()
	{
		// Like PushRoutine, this has no yield, so handlers are removed as soon as the pop begins.
		Deactivate();

		return base.PopRoutine();
	}

	/// <summary>
	/// The chat list is reloaded only when PreventTweens was set, as OnClickHelpRequestOpen does
	/// before pushing the heal-request screen. The flag is then cleared.
	/// </summary>
	public override void OnFocus()
	{
		Activate();
		
		Populate( currentFaction );
		
		base.OnFocus();
		
		if( PreventTweens )
		{
			ReloadFactionMessageTileList();
		}
		
		PreventTweens = false;
	}

	public override void OnLostFocus()
	{
		Deactivate();
		
		base.OnLostFocus();
	}
	
	/// <summary>
	/// Opens a text-input popup whose confirm runs EditMOTDDoneCallback. Its field config is built
	/// from 140 and the player alliance's current Headline.
	/// </summary>
	public void OnClickEditMessageOfTheDay()
	{
		Singleton<SimplePopupController>.Instance.ShowInput( LORNETIALocalization.Get("!!FACTION_MOTD"),
		                                    			  EditMOTDDoneCallback,
		                               			   		  null,
		                                    			  SimplePopupController.PopupPriority.Normal,
		                                    			  LORNETIALocalization.Get("!!BUTTON_CONFIRM"),
		                                    			  null,
		                                    			  inputFieldConfig: new SimplePopupController.InputFieldConfig(140, Singleton<AllianceManager>.Instance.PlayerAlliance.Headline) );
	}

	/// <summary>
	/// The flag comes from the routing string. The update runs as a coroutine on this component, so
	/// Unity stops it if this object is deactivated or destroyed.
	/// </summary>
	public void onClickGoToFeud(string routing = "") 
	{
		var unifiedupdateFlag = FactionFeudManager.Instance.ConvertRoutingStringToFlag(routing);

		StartCoroutine(ICMultiplayer.Instance.QueueUnifiedUpdate(unifiedupdateFlag));
	}

	/// <summary>
	/// Filters profanity when a filter exists and sends an empty result as a single space. The
	/// block on UPDATE_ALLIANCE_DATA is registered before op.Execute, so it is already in place
	/// when the reply arrives.
	/// </summary>
	void EditMOTDDoneCallback()
	{
		string newMOTD = Singleton<SimplePopupController>.Instance.GetInputValue();

		if( ProfanityFilterDataManager.Instance != null )
		{
			newMOTD = ProfanityFilterDataManager.Instance.ReplaceProfanity( newMOTD );
		}

		if( string.IsNullOrEmpty( newMOTD ) )
		{
			newMOTD = " ";
		}
		
		TFServerOp op = Multiplayer.Multiplayer.SetAllianceHeadline( Singleton<SessionManager>.Instance.theSession,
		                                                   			 Singleton<AllianceManager>.Instance.PlayerAlliance.ID,
		                                                   			 newMOTD );
		
		ICMultiplayer.Instance.BlockTillMessage( ICMPMessageType.UPDATE_ALLIANCE_DATA, null, op );
		
		op.Execute();

		WPAnalyticsManager.Instance.TrackAllianceAttributeDataV2("edit_day_message");
	}

	public void OnClickRequestHelp()
	{
	}

	/// <summary>
	/// With HealRequestSlotCount 3 and three wrestlers already requested, a toast shows with
	/// &lt;max&gt; replaced by 3. Otherwise PreventTweens is set so that OnFocus reloads the chat
	/// on return, and the heal-request screen is queued.
	/// </summary>
	public void OnClickHelpRequestOpen()
	{
		if( MiscParams.HealRequestSlotCount <= PlayerInfoScript.Instance.SaveData.PlayerData.HealRequestedSS.Count )
		{
			ToastController.ShowSimpleText( LORNETIALocalization.Get("!!FACTION_TOAST_MAX_HELP_REQUEST").Replace("<max>", MiscParams.HealRequestSlotCount.ToString()) );
		}
		else
		{
			PreventTweens = true;
			{
				var info = new UIScreen.ScreenInfo();
				UIManager.Instance.QueuePush( "frontEnd_faction_ss_heal_request", info );
			}
		}
	}

	public void OnClickStore()
	{
		var info = new UIScreen.ScreenInfo();
		UIManager.Instance.QueuePush( FactionStoreController.prefabName, info );
	}

	/// <summary>
	/// Returns without sending when chat access is blocked, the input is missing, or the player has
	/// no real alliance name. Input of only spaces trims to empty, so nothing is sent and the field
	/// keeps its text.
	/// </summary>
	public void OnClickSend()
	{
		if( Singleton<UserSuspensionManager>.Instance.BlockChatAccessIfRequested()
		    || (chatInput == null) || !Singleton<AllianceManager>.Instance.PlayerAlliance.hasRealAllianceName() )
		{
			return;
		}
		
		
		string newChat = chatInput.text;
		
		if( ProfanityFilterDataManager.Instance != null )
		{
			newChat = ProfanityFilterDataManager.Instance.ReplaceProfanity(newChat);
		}

		newChat = newChat.Trim();
		
		if( !string.IsNullOrEmpty( newChat ) )
		{
			chatInput.text = string.Empty;
			SendChat( newChat );
		}
	}

	/// <summary>
	/// The guard repeats the one in OnClickSend because this method is public and can be called
	/// directly. The entry carries the player's id and name, the alliance name and ID, and the
	/// server UTC time, and is published as JSON. Nothing is added to factionMessageTileList here;
	/// the list changes only through the channel event handlers.
	/// </summary>
	public void SendChat( string text )
	{
		if( Singleton<UserSuspensionManager>.Instance.BlockChatAccessIfRequested()
		    || (chatInput == null) || !Singleton<AllianceManager>.Instance.PlayerAlliance.hasRealAllianceName() )
		{
			return;
		}
		
		Data.Player player = Singleton<SessionManager>.Instance.theSession.ThePlayer;
		
		string playerName = PlayerInfoScript.Instance.SaveData.PlayerData.MultiplayerPlayerName;
		string UDID		  = player.playerId;
		
		ChatEntryInfo newEntry = new ChatEntryInfo();
		
		newEntry.UDID 				= UDID;
		newEntry.UserName 			= playerName;
		newEntry.Message 			= text;
		newEntry.TargetAlliance 	= Singleton<AllianceManager>.Instance.PlayerAlliance.Name;
		newEntry.AllianceId 		= Singleton<AllianceManager>.Instance.PlayerAlliance.ID;
		newEntry.TimeOfSubmission 	= TFUtils.ServerTimeUtc;
		
		string chatJSON = newEntry.Serialize();

		string factionID = Singleton<AllianceManager>.Instance.PlayerAlliance.ID;
		WPAnalyticsManager.Instance.TrackChat( factionID, newEntry.Message );
		Singleton<ChatChannelManager>.Instance.GetChannel( ChatChannelType.FACTION ).Publish( chatJSON );
	}
	
	public void OnClickConfirm()
	{
	}

	/// <summary>
	/// The clicked data is ignored; OpenFactionDetails always pushes the player's own alliance,
	/// even when another faction is shown.
	/// </summary>
	void FactionTileOnClickCallback( FactionTileData _p )
	{
		OpenFactionDetails();
	}

	public void OpenFactionDetails()
	{
		var info = new UIScreen.ScreenInfo();
		info.Add( "faction", Singleton<AllianceManager>.Instance.PlayerAlliance );
		UIManager.Instance.QueuePush( "frontEnd_allianceDetail", info );
	}

	void StartInjuredSSUpdate()
	{
		StopInjuredSSUpdate();
		
		InjuredSSUpdateCoroutine = StartCoroutine( InjuredSSStackCoroutine() );
	}
	
	void StopInjuredSSUpdate()
	{
		if( InjuredSSUpdateCoroutine != null )
		{
			StopCoroutine( InjuredSSUpdateCoroutine );
			InjuredSSUpdateCoroutine = null;
		}
	}
	
	/// <summary>
	/// The heal-request data request answers through UpdateHealRequestDataCallback, so
	/// helpAvailable is filled later. The headline button starts non-interactive and is enabled
	/// only when permission data exists for the player and grants EditFactionDetails. LastPVEQuest
	/// is filled only while it is null.
	/// </summary>
	void Populate( AllianceData factionData )
	{
		currentFaction = factionData;

		PopulateFactionTile( currentFaction );

		UpdatePIP();

		SetChannelChangeAlliance();
			
		messageOfTheDay.text = currentFaction.Headline;
		
		FactionPermissionData permData = Singleton<AllianceManager>.Instance.GetPermissionData( Singleton<SessionManager>.Instance.PlayerID );
		
		if( messageOfTheDayButton != null )
		{
			messageOfTheDayButton.interactable = false;
			if (permData != null) {
				messageOfTheDayButton.interactable = permData.EditFactionDetails;
			}
		}

		if(Singleton<AllianceManager>.Instance.LastPVEQuest == null)
		{
			Singleton<AllianceManager>.Instance.LastPVEQuest = PlayerInfoScript.Instance.SaveData.PVEProgressionData.FindLastQuest(0);
		}

		PlayerInfoScript.Instance.SaveData.PlayerData.ResetAllianceChatStackCounter();
    }

    /// <summary>
    /// Waits frame by frame until no popup is active, then starts the heal tutorial when
    /// unrequested injured wrestlers and free slots both exist, no feud is running and no tutorial
    /// is active. For example, 4 injured with 1 requested and 3 slots gives 3 unrequested and 2
    /// free, so the tutorial starts.
    /// </summary>
    IEnumerator HealTutorialCheckSequence()
    {
        if (Singleton<SimplePopupController>.Instance.IsActive)
        {
            while (Singleton<SimplePopupController>.Instance.IsActive)
            {
                yield return null;
            }
        }
        
        // Heal SS tutorial
        int current_count = PlayerInfoScript.Instance.SaveData.PlayerData.HealRequestedSS.Count;
        int max_count = MiscParams.HealRequestSlotCount;
        int available_count = max_count - current_count;
        if (GetInjuredSSCount() - current_count > 0 && available_count > 0
            && !PlayerInfoScript.Instance.StateData.IsFactionFeud)
        {
            if (!Singleton<TutorialController>.Instance.IsAnyTutorialActive())
            {
                Singleton<TutorialController>.Instance.StartTutorialBlock(sHealRequestTutorialBlockName);
            }
        }
    }

	void PopulateFactionTile( AllianceData _data)
	{
		// The old tile is removed first. If the new object has no FactionTileController, no data
		// is created or hooked.
		DestroyFactionTile();
		GameObject go = factionTile_Root.InstantiateAsChild( factionTile_Prefab );
		factionTile = go.GetComponent(typeof(FactionTileController)) as FactionTileController;
		
		if( factionTile != null )
		{
			factionTileData = new FactionTileData( _data );
			factionTileData.onClick += FactionTileOnClickCallback;
			
			factionTile.Populate( factionTileData, true );
		}
	}
	
	/// <summary>
	/// Loops every second until stopped: shows injured wrestlers minus heal requests on the
	/// spawner, and shows the root only when that count is above 0. For example, 2 injured with 2
	/// requested hides it.
	/// </summary>
	IEnumerator InjuredSSStackCoroutine()
	{	
		while( true )
		{
			int count = GetInjuredSSCount() - PlayerInfoScript.Instance.SaveData.PlayerData.HealRequestedSS.Count;

			HelpStack_Spawner.SetCount( count );

			if (count > 0) {
			    HelpStack_Root.SetActive( true );
			} else {
                HelpStack_Root.SetActive( false );
            }
			yield return new WaitForSeconds( 1.0f );
		}
	}
	
	/// <summary>
	/// Wrestlers in a fight card or in a faction feud are skipped even when injured.
	/// </summary>
	int GetInjuredSSCount()
	{
		int count = 0;
		
		foreach( WrestlerItem w in PlayerInfoScript.Instance.SaveData.ResourcesData.Wrestlers )
		{
			if( w.InFightCard )
			{
				continue;
			}

			if (w.InFactionFeud)
			{
				continue;
			}

			if( w.IsInjured() )
			{
				count += 1;
			}
		}
		
		return count;
	}

	/// <summary>
	/// Returning '\0' from onValidateInput makes InputField drop the character, so surrogate
	/// halves, which encode characters beyond the Basic Multilingual Plane such as many emoji,
	/// never enter the chat box.
	/// </summary>
	char ValidateChatInput( string text, int charIndex, char addedChar )
	{
		if( char.IsSurrogate( addedChar ) )
		{
			return '\x0000';
		}
		
		return addedChar;
	}

	public void SetLoadingSpinnerActive( bool _tf )
	{
		if (Spinner_Root != null)
		{
			Spinner_Root.SetActive( _tf );
		}
	}
	
	/// <summary>
	/// On failure, left and max both stay 0. On success, 3 slots with 1 requested formats as 2 and
	/// 3. The tutorial check needs an active object, because StartCoroutine fails on an inactive
	/// one, and the player's own faction on screen. The deep-link skip flag is cleared every time,
	/// so a skip lasts for one callback only.
	/// </summary>
	void UpdateHealRequestDataCallback( bool success, Dictionary<string, object> dict )
	{
		int count = 0;
		int max = 0;
		int left = 0;
		
		if( success )
		{
			count = PlayerInfoScript.Instance.SaveData.PlayerData.HealRequestedSS.Count;
			max = MiscParams.HealRequestSlotCount;
			left = max - count;
		}
		
		helpAvailable.text = string.Format( LORNETIALocalization.Get("!!ALLIANCE_HELP_REMAINING"), left, max);

        if (!Singleton<TutorialController>.Instance.IsBlockComplete(sHealRequestTutorialBlockName)
            && !DeepLinkManager.Instance.mShouldSkipFactionHealTutorial
            && gameObject.activeInHierarchy && IsPlayerFaction())
        {
            StartCoroutine(HealTutorialCheckSequence());
        }
        DeepLinkManager.Instance.mShouldSkipFactionHealTutorial = false;

		if(UIManager.Instance.FactionWars_r14_Active)
		{
			StartCoroutine(ICMultiplayer.Instance.QueueUnifiedUpdateAndRefresh());
		}
	}

	public bool IsPlayerFaction()
	{
		if (currentFaction != null && Singleton<AllianceManager>.Instance.PlayerAlliance != null && currentFaction.ID == Singleton<AllianceManager>.Instance.PlayerAlliance.ID)
		{
			return true;
		}
		return false;
	}

	/// <summary>
	/// Results arrive in UpdateHealRequestDataCallback.
	/// </summary>
	protected void UpdatePIP()
	{
		Singleton<AllianceManager>.Instance.UpdateHealRequestData( UpdateHealRequestDataCallback );
	}

	/// <summary>
	/// Each item's OnDestroy runs before the list is emptied.
	/// </summary>
	private void ClearFactionMessageTileList()
	{
		foreach( FactionMessageTileData tile in factionMessageTileList )
		{
			tile.OnDestroy();
		}

		factionMessageTileList.Clear();
	}

	private void ReloadFactionMessageTileList()
	{
		ClearFactionMessageTileList();

		var channel = Singleton<ChatChannelManager>.Instance.GetChannel(ChatChannelType.FACTION);
		// Entries are appended in channel order, so the channel's first entry is at the top.
		foreach (var entry in channel.chatEntries)
		{
			if (entry == null)
			{
				// A null entry is skipped so the entries after it are still shown.
				continue;
			}
			AddFactionMessageTile(entry, 1);
		}
		
		RefreshChatScroller(jumpToEnd: firstChatRefresh);

		firstChatRefresh = false;
	}

	/// <summary>
	/// Returns whether a tile was added, which decides whether OnAllianceChatAdd refreshes. Blocked
	/// senders are dropped first. Finished or expired help entries, help removals and help updates
	/// never get a tile. Accepted and Rejected remove the sender's pending Request and are then
	/// shown themselves. Revoked removes the Request and returns that result without being shown. A
	/// Request already resolved in the channel is skipped. A negative where inserts at the top; any
	/// other value appends at the bottom.
	/// </summary>
	private bool AddFactionMessageTile( ChatEntryInfo chatInfo, int where = 1 )
	{
		if( PlayerInfoScript.Instance.SaveData.PlayerData.IsUserBlocked( chatInfo.UDID ) )
		{
			return false;
		}
		FactionChatChannel facChatChannel = (FactionChatChannel)Singleton<ChatChannelManager>.Instance.GetChannel(ChatChannelType.FACTION);

		switch( chatInfo.Type )
		{
		case ChatEntryInfo.EType.AllianceHelp:
		{
			var helpEntry = chatInfo as AllianceHelpChat;

			if( helpEntry.IsComplete || helpEntry.IsExpired )
			{
				return false;
			}
			
			break;
		}
		case ChatEntryInfo.EType.AllianceHelpRemove:
		{
			return false;
		}
		case ChatEntryInfo.EType.RequestAccepted:
		case ChatEntryInfo.EType.RequestRejected:
		{
			
			RemoveFactionMessageTile( ChatEntryInfo.EType.Request, chatInfo.UDID );
			
			break;
		}
		case ChatEntryInfo.EType.RequestRevoked:
		{
			return RemoveFactionMessageTile( ChatEntryInfo.EType.Request, chatInfo.UDID );
		}
		case ChatEntryInfo.EType.Request:
		{
			
			if (facChatChannel.ContainsRequestAcceptedOrRejectedOrRevoked(chatInfo))
			{
				return false;
			}
			
			break;
		}
		case ChatEntryInfo.EType.AllianceHelpUpdate:
		{
			return false;
		}
		}
		
		FactionMessageTileData tileData = new FactionMessageTileData( chatInfo );
		
		if( where < 0 )
		{
			factionMessageTileList.Insert( 0, tileData );
		}
		else
		{
			factionMessageTileList.Add( tileData );
		}

		return true;
	}

	/// <summary>
	/// A matching visible tile plays its remove tween first, and the list entry is removed only
	/// when the tween ends. True is returned at once, so the entry is still in the list until then.
	/// Invoke finds RefreshChatScroller by its name string, which must follow any rename. A match
	/// that is not visible is removed from the list immediately. Only the first match is removed.
	/// </summary>
	private bool RemoveFactionMessageTile(ChatEntryInfo.EType type, string UDID)
	{
		var visibleTiles = chatScrollerController.GetActiveCells();

		// remove visible tiles
		foreach (var cell in visibleTiles)
		{
			if(cell == null) continue;

            FactionMessageTileController tile = cell.GetComponent(typeof(FactionMessageTileController)) as FactionMessageTileController;

            if (tile != null && tile.data.chatInfo.Type == type && tile.data.chatInfo.UDID == UDID)
            {
                EventDelegate.Callback action = delegate
                {
                    RemoveFactionMessageTile(tile.data.chatInfo);
                    Invoke("RefreshChatScroller", .1f);
                };
                tile.PlayRemoveTween(action);
                return true;
            }
        }

        // remove non-active tiles
        for (int i = 0; i < factionMessageTileList.Count; i++)
        {
            var tile = factionMessageTileList[i];

            if (tile != null && tile.chatInfo.Type == type && tile.chatInfo.UDID == UDID)
            {
                factionMessageTileList.RemoveAt(i);
                return true;
            }
        }

        return false;
	}

    private bool RemoveFactionMessageTile(ChatEntryInfo chatEntryInfo)
    {
		// Matches by chatInfo.Equals and removes only the first such entry.
		var removalIndex = factionMessageTileList.FindIndex(tile => tile.chatInfo.Equals(chatEntryInfo));

        if (removalIndex >= 0)
        {
            factionMessageTileList.RemoveAt(removalIndex);
            return true;
        }
        else
        {
            return false;
        }
    }

	/// <summary>
	/// where of 0 or more removes the bottom entry, and a negative value removes the top one. An
	/// empty list is left alone.
	/// </summary>
	private void RemoveFactionMessageTile(int where)
	{
		if ( factionMessageTileList.Count > 0 )
		{
			factionMessageTileList.RemoveAt( ( where >= 0 ) ? factionMessageTileList.Count-1 : 0 );
		}	
	}

	/// <summary>
	/// A positive where jumps to the end, a negative one to position 0 at the top, and 0 does not
	/// move. AdjustPadding then runs on the new content size.
	/// </summary>
	public void RefreshChatScroller( bool jumpToEnd = false, int where = 1 )
	{
		chatScrollerController.SetData( factionMessageTileList.ToArray() );
		chatScrollerController.Reset( true );
		
		if( jumpToEnd )
		{
			if( where > 0 )
			{
				chatScrollerController.myScroller.JumpToEnd();
			}
			else if( where < 0 )
			{
				chatScrollerController.myScroller.ScrollPosition = 0;
			}
		}
		
		AdjustPadding( chatScrollerController );
	}
	
	/// <summary>
	/// Both channels are subscribed with the player's alliance name, even when currentFaction is a
	/// different faction.
	/// </summary>
	public void SetChannelChangeAlliance()
	{
		if( !Singleton<ChatChannelManager>.Instance.IsSubscribedToFaction() )
		{
			Singleton<ChatChannelManager>.Instance.GetChannel( ChatChannelType.FACTION ).Subscribe( Singleton<AllianceManager>.Instance.PlayerAlliance.Name );
		}

		if (!Singleton<ChatChannelManager>.Instance.IsSubscribedToFactionFeud())
		{
			Singleton<ChatChannelManager>.Instance.GetChannel( ChatChannelType.FACTION_FEUD ).Subscribe( Singleton<AllianceManager>.Instance.PlayerAlliance.Name );
		}
	}
	
	/// <summary>
	/// When ScrollSize is negative, its size becomes the top padding, which pushes short content
	/// down. ScrollSize -120 gives padding 120, and 50 gives 0. The immediate rebuild applies the
	/// padding this frame.
	/// </summary>
	public void AdjustPadding( ScrollerController control )
	{
		control.myScroller.mPaddingResource.top = (control.myScroller.ScrollSize < 0f) ? (int)(-control.myScroller.ScrollSize) : 0;
		LayoutRebuilder.ForceRebuildLayoutImmediate( ChatScrollerRoot.GetComponent<RectTransform>() );
	}

	public void OnFactionMemberAdd( AllianceUserData _user )
	{
		UpdateFactionInfo();
	}
	
	public void OnFactionMemberRemove( string _faction_id, string _user_id, bool _kicked )
	{
		UpdateFactionInfo();
	}

	void UpdateFactionInfo()
	{
		// Power is cast to int, so any fraction is dropped.
		if( factionTile != null && Singleton<AllianceManager>.Instance.PlayerAlliance.hasRealAllianceName() )
		{
			factionTile.UpdateFactionPower( (int)Singleton<AllianceManager>.Instance.PlayerAlliance.Power );
			factionTile.UpdateMemberCount();
		}
	}

	void OnAllianceChatClear()
	{
		ClearFactionMessageTileList();
		
		RefreshChatScroller();
	}
	
	public void OnAllianceChatAdd( ChatEntryInfo chatInfo, int where )
	{
		var added = AddFactionMessageTile( chatInfo, where );

		if (added)
		{
			// && binds before ||: jump when the entry is the user's own and was appended at the
			// bottom, or when the view was already at the bottom. IsScrollerAtBottom is evaluated
			// before SetData, so it reflects the position before the add.
			RefreshChatScroller(chatInfo.isUser && where == 1 || IsScrollerAtBottom(), where);
		}
	}

	public void OnAllianceChatRemove( int where )
	{
		RemoveFactionMessageTile(where);

		RefreshChatScroller();
	}

	/// <summary>
	/// The first visible tile matching the entry is repopulated. If the entry has finished, the
	/// tile tweens out and is then removed from the list. When no tile is visible, a finished entry
	/// is removed from the list and the scroller refreshes at once.
	/// </summary>
	private void UpdateAllianceHelp( AllianceHelpChat entry )
	{
		var visibleTiles = chatScrollerController.GetActiveCells();

		// update visible tiles
		foreach (var cell in visibleTiles)
		{
			var tile = cell.GetComponent(typeof(FactionMessageTileController)) as FactionMessageTileController;

			if (tile != null && tile.data.chatInfo.Equals(entry))
			{
				tile.Populate(tile.data);
				
				if( entry.IsExpired || entry.IsComplete )
				{
                    EventDelegate.Callback action = delegate
                    {
                        RemoveFactionMessageTile(entry);
                        Invoke("RefreshChatScroller", .1f);
                    };
                    tile.PlayRemoveTween(action);
                }
				return;
			}
		}

		// remove non-visible tiles
		if (entry.IsExpired || entry.IsComplete)
		{
			RemoveFactionMessageTile(entry);
			RefreshChatScroller();
		}
	}

	/// <summary>
	/// True only when my role's rank number is strictly lower than the other user's. Ranks 1 and 3
	/// give true, equal ranks give false, and a null on either side gives false.
	/// </summary>
	public static bool CanChangeRole( AllianceUserData _user, AllianceUserData _mydata )
	{
		if( _user == null || _mydata == null )
		{
			return false;
		}
		
		if( AllianceUserData.RoleToRank( _mydata.Role ) < AllianceUserData.RoleToRank( _user.Role ) )
		{
			return true;
		}
		
		return false;
	}

	/// <summary>
	/// True when the content does not scroll or sits within 5 units of the end. ScrollSize 800 at
	/// position 796 gives 4, which counts as the bottom. Missing scroller parts give false.
	/// </summary>
	private bool IsScrollerAtBottom()
	{
		var scroller = chatScrollerController;
		if (scroller != null && scroller.myScroller != null && scroller.myScroller.GetContainer != null && scroller.myScroller.scrollRect != null)
		{
			return scroller.myScroller.ScrollSize <= 0f || scroller.myScroller.ScrollSize - scroller.GetScrollerPos() <= 5f;
		}

		return false;
	}

	void OnProcessUpdateAllianceData()
	{
		// Update the faction tile 
		if(Singleton<AllianceManager>.Instance.PlayerAlliance.hasRealAllianceName() && factionTile != null)
		{
			// UpdateFactionInfo repeats the power update and also refreshes the member count.
			factionTile.UpdateFactionLevel();
			factionTile.UpdateFactionPower((int)Singleton<AllianceManager>.Instance.PlayerAlliance.Power);
			UpdateFactionInfo();
		}
	}

	public bool AnyMessageTileTweenPlaying()
	{
		var visibleTiles = chatScrollerController.GetActiveCells();
		
		foreach (var cell in visibleTiles)
		{
			FactionMessageTileController tile = cell.GetComponent(typeof(FactionMessageTileController)) as FactionMessageTileController;
			
			if (tile != null && tile.AnyTweenPlaying())
			{
				return true;
			}
		}

		return false;
	}

	// jumps to next reference message
        public void JumpUp()
	{
		// Finds the top visible cell's index in the list by reference. If the view is scrolled
		// more than 0.1 past that cell's top, the index moves down by one so the partly hidden
		// cell itself can be the target. For example, with top index 5 partly scrolled, the search
		// starts at 5, and a Request there is scrolled fully into view.
		var visibleTiles = chatScrollerController.GetActiveCells();

		if( visibleTiles != null && visibleTiles.Length > 0 )
		{
			FactionMessageTileController topTile = visibleTiles[0].GetComponent(typeof(FactionMessageTileController)) as FactionMessageTileController;

			if( topTile != null && topTile.data != null && topTile.data.chatInfo != null )
			{
				int dataIndex = -1;

				for( int i=0; i<factionMessageTileList.Count; ++i )
				{
					ChatEntryInfo chatInfo = factionMessageTileList[ i ].chatInfo;
					if( chatInfo != null && System.Object.ReferenceEquals( chatInfo, topTile.data.chatInfo ) )
					{
						dataIndex = i;
						break;
					}
				}

				if( dataIndex >= 0 )
				{
					var scroller = chatScrollerController.myScroller;
					float currentPos = scroller.ScrollPosition;
					float topTestPos = scroller.GetScrollPositionForCell( dataIndex, EnhancedScroller.CellViewPositionEnum.Before );
					bool atTopOfTopTile = currentPos <= topTestPos + 0.1f;

					if( !atTopOfTopTile )
					{
						// jump past the top tile
						dataIndex += 1;
					}
					
					
					int nextIndex = FindNextIndexToJumpTo( dataIndex );
					
					if( nextIndex >= 0 )
					{
						chatScrollerController.ScrollToPosition( scroller.GetScrollPositionForCell( nextIndex, EnhancedScroller.CellViewPositionEnum.Before ) );
					}
				}
			}
		}
	}

	public void JumpBack()
	{
		// ScrollSize is the largest scroll position, so this scrolls to the newest messages.
		chatScrollerController.ScrollToPosition( chatScrollerController.myScroller.ScrollSize );
	}

	/// <summary>
	/// Searches upward from the entry above firstVisibleIndex for a Request or AllianceHelp entry.
	/// With none, or with firstVisibleIndex 0, it returns 0 and JumpUp goes to the top.
	/// </summary>
	private int FindNextIndexToJumpTo( int firstVisibleIndex )
	{
		for( int i = firstVisibleIndex - 1; i >= 0; --i )
		{
			ChatEntryInfo info = factionMessageTileList[ i ].chatInfo;
			
			if( info != null )
			{
				switch( info.Type )
				{
					case ChatEntryInfo.EType.Request:
					case ChatEntryInfo.EType.AllianceHelp:
					{
						return i;
					}
				}
			}
		}
		
		// never found one, just go to top
		return 0;
	}

	void OnScrollerScrolled( EnhancedScroller scroller, Vector2 val, float scrollPosition )
	{
		UpdateJumpButtons();
	}

	/// <summary>
	/// Up is shown when not auto-scrolling and the position is past 1. Down is shown when the
	/// position is more than 1 short of ScrollSize. With size 500, position 250 shows both, and
	/// 499.5 hides down. The cached states keep SetActive from running on every scroll event.
	/// </summary>
	private void UpdateJumpButtons()
	{
		var scroller = chatScrollerController.myScroller;

		if( scroller != null && scroller.GetContainer != null )
		{
			int showJumpUp = (chatScrollerController.autoScrolling || scroller.ScrollPosition <= 1) ? 0 : 1;

			if( jumpUpShown != showJumpUp )
			{
				jumpUpShown = showJumpUp;

				if( JumpToButton != null )
				{
					JumpToButton.SetActive( jumpUpShown > 0 );
				}
			}

			int showJumpDown = (chatScrollerController.autoScrolling || scroller.ScrollPosition >= scroller.ScrollSize - 1) ? 0 : 1;

			if( jumpDownShown != showJumpDown )
			{
				jumpDownShown = showJumpDown;

				if( JumpBackButton != null )
				{
					JumpBackButton.SetActive( jumpDownShown > 0 );
				}
			}
		}
	}

	/// <summary>
	/// Blocked senders are filtered out when tiles are added, so a full reload is needed for the
	/// unblocked user's messages to appear.
	/// </summary>
	private void OnUnblockUser( string uuid )
	{
		ReloadFactionMessageTileList();
	}

	/// <summary>
	/// While the initial load runs, the first frame records the content height. Any later change
	/// ends the wait, resets the -1 marker and schedules a layout rebuild.
	/// </summary>
	private void Update()
	{
		if (loadingMessages)
		{
			float height = ChatScrollerRoot.GetComponent<ScrollRect>().content.GetComponent<RectTransform>().GetHeight();
			
			if(loadingMessageHeight == -1)
				loadingMessageHeight = height;
			
			// Once we know the loading message has been added or deleted, end the rubber banding
			if (height != loadingMessageHeight)
			{
				loadingMessages = false;				
				loadingMessageHeight = -1;
				
				LayoutRebuilder.MarkLayoutForRebuild( ChatScrollerRoot.GetComponent<RectTransform>() );
			}
		}
	}
}
