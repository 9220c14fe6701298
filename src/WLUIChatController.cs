/*
 * Shows a chat panel with a global tab and an alliance tab by copying each channel's message cache
 * from ChatChannelManager into a local list of scroller rows. Setup registers handlers on both
 * channels and on the player's block and unblock events, and Destroy removes them. Each channel
 * handler acts only while its tab is current: it adds, removes or rebuilds rows and then refreshes
 * the scroller. A tab change runs as a coroutine that plays hide and show tweens, skips every
 * refresh while it runs, and then rebuilds the rows from the new tab's cache. Submitted text is
 * filtered and trimmed, then serialized into an entry that is published on the channel of the
 * current tab.
 */
using UnityEngine;
using System;
using System.Collections;
using System.Collections.Generic;
using Multiplayer;
using MisaFen;
using Data;
using EnhancedUI.EnhancedScroller;
using System.Linq;

public class WLUIChatController : MonoBehaviour {
	public SubmitInputField ChatInput;
	public GameObject OutputChatText;
	public GameObject OutputChatContainer;
    
    public UnityEngine.UI.Button GlobalTabButton;
    public UnityEngine.UI.Button AllianceTabButton;

    /// <summary>
    /// Set by Setup, which Start calls, and cleared by Destroy, so Instance is null before the
    /// panel starts and after it is torn down.
    /// </summary>
    static WLUIChatController m_chatController = null;
    public static WLUIChatController Instance
    {
        get
        {
            return m_chatController;
        }
    }

    public ChatScrollerController ScrollerController = null;
    public UITweenController GlobalShowTween = null;
    public UITweenController GlobalHideTween = null;
    public UITweenController AllianceShowTween = null;
    public UITweenController AllianceHideTween = null;

    public GameObject GlobalScrollObject = null;

    /// <summary>
    /// The rows the scroller displays. They are rebuilt wholesale from a channel cache or changed
    /// one at a time, with a negative position inserting at the front and any other value appending
    /// at the end.
    /// </summary>
    List<ScrollerDataBase> mScrollerData= new List<ScrollerDataBase>();

    public int debug_global_chat_count = 50;

    [SerializeField]
    private GameObject FactionTab_RootNode = null;
    [SerializeField]
    private UnityEngine.UI.Button FactionTab_Btn = null;

    /// <summary>
    /// Set by OnDisable. It lets the next SwitchTab run even toward the tab that is already
    /// current, and it makes the coroutine hide the old tab at once and clear the current channel.
    /// </summary>
    bool mTabForceSwitch = false;
    BottomMenuController.ChatTab mCurTab = BottomMenuController.ChatTab.None;
    /// <summary>
    /// Holds the switch coroutine while it runs. It blocks further tab switches and every
    /// RefreshChatScroller call until the coroutine clears it.
    /// </summary>
    Coroutine mSwitchTabRout = null;
    public BottomMenuController.ChatTab curTab
    {
        get
        {
            return mCurTab;
        }
    }

    // Current channel type selected
    private ChatChannelType? _CurrChatChannel;
    /// <summary>
    /// Keeps ScrollerController.loadMore pointing at the channel object for GLOBAL or FACTION, and
    /// sets it to null for any other value. Setting this to null also makes the next
    /// SetChannelChange call see a change and rebuild the rows.
    /// </summary>
    private ChatChannelType? currChatChannel
    {
        get { return _CurrChatChannel; }
        set
        {
            _CurrChatChannel = value;
            if (_CurrChatChannel == ChatChannelType.GLOBAL)
            {
                ScrollerController.loadMore = ChatChannelManager.Instance.GetChannel(ChatChannelType.GLOBAL);
            }
            else if (_CurrChatChannel == ChatChannelType.FACTION)
            {
                ScrollerController.loadMore = ChatChannelManager.Instance.GetChannel(ChatChannelType.FACTION);
            }
            else
            {
                ScrollerController.loadMore = null;
            }
        }
    }

    /// <summary>
    /// Clears the coroutine handle so a later SwitchTab is not blocked by it, and arms the forced
    /// switch so the tab is set up again when the panel returns.
    /// </summary>
    void OnDisable()
    {
        mSwitchTabRout = null;
        mTabForceSwitch = true;
    }

    /// <summary>
    /// Stops the switch coroutine before its final step, so mCurTab keeps its old value. Any tween
    /// still playing jumps straight to its end state.
    /// </summary>
    public void ForceStopSwitchTab()
    {
        if (mSwitchTabRout != null)
        {
            StopCoroutine(mSwitchTabRout);
            mSwitchTabRout = null;
        }

        if (GlobalShowTween && GlobalShowTween.AnyTweenPlaying())
        {
            GlobalShowTween.ForceEnd();
        }

        if (GlobalHideTween && GlobalHideTween.AnyTweenPlaying())
        {
            GlobalHideTween.ForceEnd();
        }

        if (AllianceShowTween && AllianceShowTween.AnyTweenPlaying())
        {
            AllianceShowTween.ForceEnd();
        }

        if (AllianceHideTween && AllianceHideTween.AnyTweenPlaying())
        {
            AllianceHideTween.ForceEnd();
        }
    }

    public void SetForceSwitchTab(bool aForceSwitch)
    {
    }

	public void SwitchTabToGlobal()
	{
	    SwitchTab(BottomMenuController.ChatTab.Global);
	}

	public void SwitchTabToAlliance()
	{
        // Without a real alliance name the alliance tab cannot be entered, and the request is
        // dropped with no feedback.
        if (!AllianceManager.Instance.PlayerAlliance.hasRealAllianceName())
        {
            // no alliance
            return;
        }
	    SwitchTab(BottomMenuController.ChatTab.Alliance);
	}

    private void SwitchTab(BottomMenuController.ChatTab toTab)
    {
        // With this flag set, the channel is moved straight to global and its messages are loaded,
        // but mCurTab, the tweens and the coroutine are left untouched.
        if (UIManager.Instance.DevFactionV2_Active)
        {
            SetChannelChangeGlobal();
            ChatChannelManager.Instance.GetChannel(ChatChannelType.GLOBAL).LoadIntialMessages(ScrollerController);
            return; // don't bother switching tabs, chat is hidden anyway
        }
        // A request that arrives while a switch is running is dropped, not queued. The input is
        // cleared only when a switch actually starts.
        if (mCurTab != toTab || mTabForceSwitch)
        {
            if (mSwitchTabRout == null)
            {
                if (ChatInput)
                {
                    ChatInput.text = string.Empty;
                }
                mSwitchTabRout = StartCoroutine(DoSwitchTab(toTab));
            }
        }
    }

    IEnumerator DoSwitchTab(BottomMenuController.ChatTab toTab)
    {
        // Waits until Setup has stored this instance, so a switch requested before Start still
        // runs after it.
        while (!m_chatController)
            yield return null;

        bool isShowing = false;
        bool isHiding = false;

        // Forced path: the old tab is hidden instantly by letting its tween run for one frame and
        // then forcing it to its end.
        if (mTabForceSwitch)
        {
            switch (mCurTab)
            {
                case BottomMenuController.ChatTab.Global:
                    // Just hide it
                    if (GlobalHideTween)
                    {
                        GlobalHideTween.Play();
                        yield return null;
                        GlobalHideTween.ForceEnd();
                    }
                    break;
                case BottomMenuController.ChatTab.Alliance:
                    // Just hide it
                    if (AllianceHideTween)
                    {
                        AllianceHideTween.Play();
                        yield return null;
                        AllianceHideTween.ForceEnd();
                    }
                    break;
            }
            // Clearing the channel makes the SetChannelChange call below rebuild the rows even
            // when the target channel equals the old one.
            currChatChannel = null;
            mTabForceSwitch = false;
        }
        else
        {
            // Hide lastest Chat Tab
            switch (mCurTab)
            {
                case BottomMenuController.ChatTab.Global:
                    if (GlobalHideTween)
                    {
                        isHiding = true;
                        // The completion callbacks clear these flags, and the wait loop below
                        // polls them.
                        GlobalHideTween.PlayWithCallback(() => { isHiding = false; }, true);
                    }
                    break;
                case BottomMenuController.ChatTab.Alliance:
                    if (AllianceHideTween)
                    {
                        isHiding = true;
                        AllianceHideTween.PlayWithCallback(() => { isHiding = false; }, true);
                    }
                    break;
            }
        }

        // Show new selected Tab
        switch (toTab)
        {
            case BottomMenuController.ChatTab.Global:
                SetChannelChangeGlobal();
                // Global loads its initial messages here. For alliance this happens inside
                // SetChannelChangeAlliance, and only when the channel actually changes.
                ChatChannelManager.Instance.GetChannel(ChatChannelType.GLOBAL).LoadIntialMessages(ScrollerController);
                if (GlobalShowTween)
                {
                    isShowing = true;
                    GlobalShowTween.PlayWithCallback(() => { isShowing = false; }, true);
                }
                break;
            case BottomMenuController.ChatTab.Alliance:
                // This may return without changing the channel when the faction channel cannot be
                // subscribed, but the show tween still plays.
                SetChannelChangeAlliance();
                if (AllianceShowTween)
                {
                    isShowing = true;
                    AllianceShowTween.PlayWithCallback(() => { isShowing = false; }, true);
                }
                break;
        }

        // Waits until both the hide callback and the show callback have run. A branch whose tween
        // is unassigned never sets its flag, so it does not wait.
        while (isShowing || isHiding)
        {
            yield return null;
        }

        // Tab current switched
        mCurTab = toTab;
        // The handle must be cleared before refreshing, because RefreshChatScroller returns early
        // while it is set. Refreshes requested during the switch were skipped, so the rows are
        // rebuilt and shown here.
        mSwitchTabRout = null;

        switch (mCurTab)
        {
            case BottomMenuController.ChatTab.Global:
                // Replay current cached entries
                ReloadChatFromCache(ChatChannelManager.Instance.GetChannel(ChatChannelType.GLOBAL).chatEntries);

                RefreshChatScroller(true, 1); 
                break;
            case BottomMenuController.ChatTab.Alliance:
                // Replay current cached entries
                ReloadChatFromCache(ChatChannelManager.Instance.GetChannel(ChatChannelType.FACTION).chatEntries);

                RefreshChatScroller(true, 1); 
                break;
        }
    }

    /// <summary>
    /// Row callback for Public entries. It uses the own-message layout when the entry is the
    /// user's, and the other-player layout otherwise.
    /// </summary>
    public void PopulateChatTile(EnhancedScrollerCellView _cellview, ScrollerDataBase _data, GameObject _go)
    {
        ChatEntryData tdata = _data as ChatEntryData;
        WLUIChatEntryItem _iu = _go.GetComponent<WLUIChatEntryItem>();
        if (_iu != null)
        {
            if (tdata.chatInfo.isUser)
            {
                _iu.SetPlayerEntry(tdata.chatInfo);
            }
            else
            {
                _iu.SetOtherEntry(tdata.chatInfo);
            }
        }
    }
    public void PopulateHelpChatTile(EnhancedScrollerCellView _cellview, ScrollerDataBase _data, GameObject _go)
    {
        ChatEntryData tdata = _data as ChatEntryData;
        WLUIChatEntryItem _iu = _go.GetComponent<WLUIChatEntryItem>();
        if (_iu != null)
        {
            // AddChatEntry attaches this callback only to AllianceHelp entries, which is what the
            // cast relies on.
            _iu.SetAllianceHelpEntry((AllianceHelpChat)tdata.chatInfo);
        }
    }

    public bool IsChatOpen()
    {
        // True only when this object and all of its parents are active.
        return gameObject.activeInHierarchy;
    }

	/// <summary>
	/// Clears Instance and detaches the handlers that Setup attached to both channels and to player
	/// data. The detaching is skipped entirely when no ChatChannelManager instance exists.
	/// </summary>
	public void Destroy()
	{
		m_chatController = null;
        if (ChatChannelManager.HasInstance)
        {
            ChatChannelManager.Instance.GetChannel(ChatChannelType.GLOBAL).OnMessagesClear -= OnGlobalChatClear;
            ChatChannelManager.Instance.GetChannel(ChatChannelType.GLOBAL).OnMessageAdd -= OnGlobalChatAdd;
            ChatChannelManager.Instance.GetChannel(ChatChannelType.GLOBAL).OnMessageRemove -= OnGlobalChatRemove;

            ChatChannelManager.Instance.GetChannel(ChatChannelType.FACTION).OnMessagesClear -= OnAllianceChatClear;
            ChatChannelManager.Instance.GetChannel(ChatChannelType.FACTION).OnMessageAdd -= OnAllianceChatAdd;
            ChatChannelManager.Instance.GetChannel(ChatChannelType.FACTION).OnMessageRemove -= OnAllianceChatRemove;
            ((FactionChatChannel)ChatChannelManager.Instance.GetChannel(ChatChannelType.FACTION)).OnAllianceHelpUpdate -= UpdateAllianceHelp;
            PlayerInfoScript.Instance.SaveData.PlayerData.onBlockUser -= OnBlockedPlayer;
            PlayerInfoScript.Instance.SaveData.PlayerData.onUnblockUser -= OnUnblockedPlayer;
        }
    }

    /// <summary>
    /// Order matters here: the handlers are attached first, then the channel is cleared and
    /// switched to global, so the initial rows are built from the global cache.
    /// </summary>
    public void Setup()
	{
		m_chatController = this;

        ChatChannelManager.Instance.GetChannel(ChatChannelType.GLOBAL).OnMessagesClear += OnGlobalChatClear;
        ChatChannelManager.Instance.GetChannel(ChatChannelType.GLOBAL).OnMessageAdd += OnGlobalChatAdd;
        ChatChannelManager.Instance.GetChannel(ChatChannelType.GLOBAL).OnMessageRemove += OnGlobalChatRemove;

        ChatChannelManager.Instance.GetChannel(ChatChannelType.FACTION).OnMessagesClear += OnAllianceChatClear;
        ChatChannelManager.Instance.GetChannel(ChatChannelType.FACTION).OnMessageAdd += OnAllianceChatAdd;
        ChatChannelManager.Instance.GetChannel(ChatChannelType.FACTION).OnMessageRemove += OnAllianceChatRemove;
        ((FactionChatChannel)ChatChannelManager.Instance.GetChannel(ChatChannelType.FACTION)).OnAllianceHelpUpdate += UpdateAllianceHelp;
        PlayerInfoScript.Instance.SaveData.PlayerData.onBlockUser += OnBlockedPlayer;
        PlayerInfoScript.Instance.SaveData.PlayerData.onUnblockUser += OnUnblockedPlayer;
        // Routes every typed character through ValidateChatEntry. Each call to Setup adds one more
        // handler.
        ChatInput.onValidateInput += (string text, int charIndex, char addedChar) => ValidateChatEntry(addedChar);
        // Null guarantees that SetChannelChangeGlobal sees a change and reloads the rows even if
        // global was already set.
        currChatChannel = null;
        SetChannelChangeGlobal();

        Multiplayer.Multiplayer.GetPIPCount(SessionManager.Instance.theSession).Execute();

        GlobalScrollObject.SetActive(true);

        // The faction tab is hidden and disabled when the flag is set, and shown and enabled
        // otherwise. Each serialized reference is null-checked because it may be unassigned.
        if (UIManager.Instance.DevFactionV2_Active)
        {
            if (FactionTab_RootNode != null)
            {
                FactionTab_RootNode.SetActive(false);
            }
            if (FactionTab_Btn != null)
            {
                FactionTab_Btn.interactable = false;
            }
        }
        else
        {
            if (FactionTab_RootNode != null)
            {
                FactionTab_RootNode.SetActive(true);
            }
            if (FactionTab_Btn != null)
            {
                FactionTab_Btn.interactable = true;
            }
        }
    }

    /// <summary>
    /// Events for a tab that is not shown are ignored. Its cache is replayed in full when that tab
    /// becomes current.
    /// </summary>
    public void OnAllianceChatClear()
    {
        if (mCurTab != BottomMenuController.ChatTab.Alliance)
            return;

        ReloadChatFromCache(ChatChannelManager.Instance.GetChannel(ChatChannelType.FACTION).chatEntries);
        RefreshChatScroller(false);
    }
    public void OnAllianceChatAdd(ChatEntryInfo chatInfo, int where)
    {
        if (mCurTab != BottomMenuController.ChatTab.Alliance)
            return;

        AddChatEntry(chatInfo, where);
        // Jumps only for the user's own message or when the view is already at the bottom, so a
        // reader scrolled up keeps their place. The position also selects the end: negative
        // scrolls to the top, zero does not move.
        RefreshChatScroller(chatInfo.isUser || IsScrollerAtBottom(), where);
    }
    public void OnAllianceChatRemove(int where)
    {
        if (mCurTab != BottomMenuController.ChatTab.Alliance)
            return;
        
        // The position only selects the end to remove from, either last or first. The refresh does
        // not jump.
        RemoveChatEntry(where);
        RefreshChatScroller(false);
    }

    public void OnGlobalChatClear()
    {
        if (mCurTab != BottomMenuController.ChatTab.Global)
            return;
        
        ReloadChatFromCache(ChatChannelManager.Instance.GetChannel(ChatChannelType.GLOBAL).chatEntries);
        RefreshChatScroller(false);
    }
    public void OnGlobalChatAdd(ChatEntryInfo chatInfo, int where)
    {
        if (mCurTab != BottomMenuController.ChatTab.Global)
            return;
        
        // Messages from users the player has blocked are not added to the global rows.
        if (PlayerInfoScript.Instance.SaveData.PlayerData.IsUserBlocked(chatInfo.UDID))
        {
            return;
        }
        AddChatEntry(chatInfo, where);
        RefreshChatScroller(chatInfo.isUser || IsScrollerAtBottom(), where);
    }

    /// <summary>
    /// Treats a gap of 5 units or less as being at the bottom. For example, with a ScrollSize of
    /// 300 a position of 296 counts and 290 does not. A missing scroller gives false.
    /// </summary>
    private bool IsScrollerAtBottom()
    {
        // if negative, that means there's too much padding, thus scroll size must be 0 (i.e. all items fit on one page)
        // if positive, that means there are too many items off screen, thus there's some scroll size
        if (ScrollerController != null && ScrollerController.myScroller != null)
            return ScrollerController.myScroller.ScrollSize <= 0 || ScrollerController.myScroller.ScrollSize - ScrollerController.GetScrollerPos() <= 5; // padding
        return false;
    }

    public void OnGlobalChatRemove(int where)
    {
        if (mCurTab != BottomMenuController.ChatTab.Global)
            return;
        
        RemoveChatEntry(where);
        RefreshChatScroller(false);
    }

    /// <summary>
    /// Each loop writes a numbered text into the input and submits it, so the messages go through
    /// filtering and are sent to whichever tab is current.
    /// </summary>
    private void DebugPopulateGlobalChat()
    {
        for (int i = 0; i < debug_global_chat_count; i++)
        {
            ChatInput.text = "test global chat " + i;
            SubmitGlobalChatEntry();
        }
    }

    void Start()
	{
		Setup();
    }

    private void ChannelUsersRecieved(string result)
    {
        Debug.Log(string.Format("UserList LOG: {0}", result));
    }
    private void UserRoomsRecieved(string result)
    {
        Debug.Log(string.Format("RoomList LOG: {0}", result));
    }

    /// <summary>
    /// Scans only the cells currently on screen and matches the entry by reference. It returns null
    /// when the alliance tab is not current or the entry is scrolled out of view.
    /// </summary>
    private WLUIChatEntryItem FindAllianceHelp(AllianceHelpChat wantedEntry)
    {
        if (mCurTab != BottomMenuController.ChatTab.Alliance || ScrollerController == null)
        {
            return null;
        }

        GameObject[] allObjs = ScrollerController.GetActiveCells();
        foreach (GameObject go in allObjs)
        {
            WLUIChatEntryItem entryItem = go.GetComponent<WLUIChatEntryItem>();
            if (entryItem == null || entryItem.ChatEntry.Type != ChatEntryInfo.EType.AllianceHelp)
            {
                continue;
            }
            AllianceHelpChat helpEntry = entryItem.ChatEntry as AllianceHelpChat;
            if (helpEntry == wantedEntry)
            {
                return entryItem;
            }
        }
        return null;
    }

    /// <summary>
    /// Only a visible matching cell is updated. Other entries are left for when the scroller
    /// populates a cell for them.
    /// </summary>
    public void UpdateAllianceHelp(AllianceHelpChat entry)
    {
        WLUIChatEntryItem entryItem = FindAllianceHelp(entry);
        if (entryItem == null)
        {
            return;
        }
        entryItem.UpdateAllianceHelp();
    }

    /// <summary>
    /// Despite its name, this sends to the current tab. When no tab is current, nothing is sent.
    /// </summary>
    public void SubmitGlobalChatEntry()
    {
        switch (mCurTab)
        {
            case BottomMenuController.ChatTab.Global:
                SubmitChatEntry(ChatInput, true);
                break;
            case BottomMenuController.ChatTab.Alliance:
                SubmitChatEntry(ChatInput, false);
                break;
        }
    }
    public void SubmitChatEntry(UnityEngine.UI.InputField chatInput, bool global)
    {
        // The suspension check runs first, so a suspended user's text stays in the field.
        if (UserSuspensionManager.Instance.BlockChatAccessIfRequested())
        {
            return;
        }

        if (chatInput == null)
            return;
        string _m = chatInput.text;
        if (DataManager<ProfanityFilterDataManager,ProfanityFilterData>.Instance != null)
            _m = DataManager<ProfanityFilterDataManager, ProfanityFilterData>.Instance.ReplaceProfanity(_m);
        // An alliance message from a player without an alliance is discarded, and the field is
        // cleared.
        if (!global && !AllianceManager.Instance.PlayerAlliance.hasRealAllianceName()) // reject input if an alliance message needed to be sent
        {
            chatInput.text = string.Empty;
            return;
        }
        _m = _m.Trim();
        // Trim runs before these checks, so text made only of whitespace is not sent and stays in
        // the field. For example, "  hi  " is sent as "hi". The placeholder text is also refused.
        if (!string.IsNullOrEmpty(_m) && _m != string.Empty && _m != "Enter message here...")
        {
            chatInput.text = string.Empty;
            SendChat(_m);
        }
    }

    /// <summary>
    /// Routes by mCurTab. When no tab is current, the text is dropped.
    /// </summary>
    public void SendChat(string text)
    {
        switch (mCurTab)
        {
            case BottomMenuController.ChatTab.Global:
                SendChat(text, true);
                break;
            case BottomMenuController.ChatTab.Alliance:
                SendChat(text, false);
                break;
        }
    }
    /// <summary>
    /// Builds the entry from the session player's id and the saved multiplayer name, and adds the
    /// alliance name and ID even for global messages. The time is server UTC.
    /// </summary>
    void SendChat(string text, bool global)
    {
        Player me = SessionManager.Instance.theSession.ThePlayer;
        string username = PlayerInfoScript.Instance.SaveData.PlayerData.MultiplayerPlayerName;
        string UDID = me.playerId;
        ChatEntryInfo dat = new ChatEntryInfo();
        dat.UDID = UDID;
        dat.UserName = username;
        dat.Message = text;
        dat.TargetAlliance = AllianceManager.Instance.PlayerAlliance.Name;
        dat.AllianceId = AllianceManager.Instance.PlayerAlliance.ID;
        dat.TimeOfSubmission = MisaFen.TFUtils.ServerTimeUtc; // Timestamp Added 
        string s = dat.Serialize();
        ChatChannel channel = global ? ChatChannelManager.Instance.GetChannel(ChatChannelType.GLOBAL) : ChatChannelManager.Instance.GetChannel(ChatChannelType.FACTION);
        string channelName = channel.channelName;
        // For analytics only, a name of the form "ChatX" is reported as "X", while names without
        // that prefix pass through unchanged. The channel itself still receives the full
        // serialized entry.
        if (channelName.StartsWith("Chat"))
        {
            channelName = channelName.Substring(4); // Remove "Chat" prefix
        }
        WPAnalyticsManager.Instance.TrackChat(channelName, dat.Message);
        channel.Publish(s);
    }

    /// <summary>
    /// Resets the unread counter that matches the active channel. When no channel is set, nothing
    /// is reset.
    /// </summary>
    void ResetCounters()
    {
        if (currChatChannel == ChatChannelType.GLOBAL)
        {
            PlayerInfoScript.Instance.SaveData.PlayerData.ResetChatStackCounter();
        }
        else if (currChatChannel == ChatChannelType.FACTION)
        {
            PlayerInfoScript.Instance.SaveData.PlayerData.ResetAllianceChatStackCounter();

        }
        else if (currChatChannel == ChatChannelType.FACTION_FEUD)
        {
            PlayerInfoScript.Instance.SaveData.PlayerData.ResetFactionFeudChatStackCounter();
        }
    }

	/// <summary>
	/// Rows are rebuilt only when the channel actually changes, but the counters are reset on every
	/// call. Inside the switch coroutine the refresh here is skipped.
	/// </summary>
	public void SetChannelChangeGlobal(){
        if (currChatChannel != ChatChannelType.GLOBAL)
        {
            currChatChannel = ChatChannelType.GLOBAL;

            ReloadChatFromCache(ChatChannelManager.Instance.GetChannel(ChatChannelType.GLOBAL).chatEntries);

            RefreshChatScroller(true, 1);
        }
        
        ResetCounters();
	}

	public void SetChannelChangeAlliance(){
        if (currChatChannel != ChatChannelType.FACTION)
        {
            // Subscribes on demand when the player has an alliance. If the subscription still
            // fails, the return below also skips ResetCounters.
            if (!ChatChannelManager.Instance.IsSubscribedToFaction() && AllianceManager.Instance.PlayerAlliance.hasRealAllianceName())
            {
                ChatChannelManager.Instance.SubscribeToFactionChannels(AllianceManager.Instance.PlayerAlliance.Name);
            }

            // This returns when the faction channel is still not subscribed after the attempt
            // above. In that case currChatChannel is not changed.
            if (!ChatChannelManager.Instance.IsSubscribedToFaction())
            {
                return;
            }

            // Prefetch messages first, through the load-more source that the channel sets
            currChatChannel = ChatChannelType.FACTION;
            ChatChannelManager.Instance.GetChannel(ChatChannelType.FACTION).LoadIntialMessages(ScrollerController);

            // Replay current cached entries
            ReloadChatFromCache(ChatChannelManager.Instance.GetChannel(ChatChannelType.FACTION).chatEntries);

            RefreshChatScroller(true, 1); 
        }
        ResetCounters();
    }

    /// <summary>
    /// Shows the bottom menu buttons and then returns the chat to the global channel.
    /// </summary>
    public void MenuShowFunc()
    {
        MisaFen.Singleton<BottomMenuController>.Instance.ShowBottomMenuButtons();
        SetChannelChangeGlobal();
    }

    /// <summary>
    /// Hands the scroller a fresh array copy of the rows and resets it without moving to the top. A
    /// position of 0 does not jump even when jumpToEnd is true. Padding is recalculated last
    /// because it depends on the new ScrollSize.
    /// </summary>
    public void RefreshChatScroller(bool jumpToEnd = false, int where = 1) // -1 = 0 start, 1 = end
    {
        if (mSwitchTabRout != null || ScrollerController == null)
        {
            return;
        }
        ScrollerController.SetData(mScrollerData.ToArray());
        ScrollerController.Reset(doNotGoTop: true);
        if (jumpToEnd)
        {
            if (where > 0)
            {
                ScrollerController.myScroller.JumpToEnd();
            }
            else if(where < 0)
            {
                ScrollerController.myScroller.ScrollPosition = 0;
            }
        }
        AdjustPadding(ScrollerController);
    }

    private void AddChatEntry(ChatEntryInfo chatInfo, int where = 1)
    {
        ChatEntryData newDat = new ChatEntryData(chatInfo);
        if (chatInfo.Type == ChatEntryInfo.EType.Public)
        {
            newDat.DataPopulateCallback = PopulateChatTile;
        }
        else if(chatInfo.Type == ChatEntryInfo.EType.AllianceHelp)
        {
            newDat.DataPopulateCallback = PopulateHelpChatTile;
        }
        if (where < 0)
        {
            mScrollerData.Insert(0, newDat);
        }
        else
        {
            mScrollerData.Add(newDat);
        }
    }

    private void RemoveChatEntry(int where)
    {
        if (mScrollerData.Count > 0)
            mScrollerData.RemoveAt(where >= 0 ? mScrollerData.Count - 1 : 0);
    }

    private void ReloadChatFromCache(LinkedList<ChatEntryInfo> cache)
    {
        mScrollerData.Clear();
        // Appends rows in cache order and stops at the first null entry, so entries after it are
        // not shown.
        foreach (var entry in cache)
        {
            if (entry == null)
            {
                break;
            }
            AddChatEntry(entry);
        }
    }

	public void AdjustPadding(ScrollerController control)
	{
        // A negative ScrollSize means the rows do not fill the view. For example, -120 sets the
        // top padding to 120, filling the gap above the rows, while any non-negative size sets it
        // to 0.
        control.myScroller.mPaddingResource.top = (control.myScroller.ScrollSize < 0) ? (int)-control.myScroller.ScrollSize : 0;
	}

    /// <summary>
    /// Rewrites the text of each given cell whose entry comes from the blocked id. Every cell is
    /// expected to carry a WLUIChatEntryItem.
    /// </summary>
    private void OnBlockedPlayer(GameObject[] chatList, string uuid)
    {
        foreach (var chatEntry in chatList)
        {
            var entryItem = chatEntry.GetComponent<WLUIChatEntryItem>();
            if (entryItem.ChatEntry.UDID != uuid)
            {
                continue;
            }
            entryItem.OtherChatText.text = entryItem.ChatEntry.GetMessageWithPlayerBlocking();
        }
    }

    /// <summary>
    /// Only cells on screen are rewritten. Other rows show the change once they are rebuilt from
    /// their entries.
    /// </summary>
    public void OnBlockedPlayer(string uuid)
    {
        if (ScrollerController == null)
        {
            return;
        }
        OnBlockedPlayer(ScrollerController.GetActiveCells(), uuid);
    }

    /// <summary>
    /// On unblock the cache of the current tab is rebuilt (the global one unless the alliance tab is current).
    /// </summary>
    public void OnUnblockedPlayer(string uuid)
    {
        ChatChannelType reloadType = mCurTab == BottomMenuController.ChatTab.Alliance ? ChatChannelType.FACTION : ChatChannelType.GLOBAL;
        ReloadChatFromCache(ChatChannelManager.Instance.GetChannel(reloadType).chatEntries);
        // The refresh does not jump, so the reader keeps their scroll position.
        RefreshChatScroller(false);
    }

    /// <summary>
    /// Unity's InputField drops a character when this returns '\0'. Each half of a surrogate pair
    /// is refused, so characters outside the Basic Multilingual Plane, such as most emoji, cannot
    /// be typed.
    /// </summary>
    private char ValidateChatEntry(char charToValidate)
    {
        if (char.IsSurrogate(charToValidate))
            return '\0';
        else
            return charToValidate;
    }

    /// <summary>
    /// Scrolls to the oldest rows at the top.
    /// </summary>
    public void JumpUp()
    {
        ScrollerController.ScrollToPosition(0.0f);
    }

    /// <summary>
    /// ScrollSize is the largest scroll position, so this scrolls to the newest rows.
    /// </summary>
    public void JumpBack()
    {
        ScrollerController.ScrollToPosition(ScrollerController.myScroller.ScrollSize);
    }
}
