/*
 * Displays the faction feud chat channel in a scroller and sends the player's typed messages to
 * that channel. Activate hooks the channel's clear, add and remove events, the player's unblock
 * event and the scroller's load status. Each handler edits factionFeudMessageTileList, and
 * RefreshChatScroller then pushes an array copy of that list into the scroller. Incoming entries
 * are filtered by blocked users, expired start or end notices and the current matchup team.
 * Deactivate undoes Activate, and DestroyChatController detaches the input validator and disposes
 * of every tile's data.
 */
using UnityEngine;
using System.Collections.Generic;
using System.Linq;
using MisaFen;
using Data;
using TMPro;
using UnityEngine.UI;

public class FactionFeudChatController : MonoBehaviour
{
    #region Variables
    [SerializeField] public ChatScrollerController chatScrollerController;
    [SerializeField] GameObject Spinner_Root;
    [SerializeField] InputField chatInput;
    [SerializeField] public UITweenController showChatPopupTween;
    [SerializeField] public UITweenController hideChatPopupTween;
    [SerializeField] LORNETIATextMeshProUGUI chatCurrentText;

    public AudioClip expandSound;
    public AudioClip collapseSound;
    public AudioClip clickSound;
    public AudioClip clickSound2;

    /// <summary>
    /// Tile data in display order, with index 0 at the top; tiles are released through OnDestroy
    /// before the list is emptied.
    /// </summary>
    private List<FactionMessageTileData> factionFeudMessageTileList = new List<FactionMessageTileData>();
    /// <summary>
    /// Stays true until the first full reload finishes, so only that reload forces a jump to the
    /// end.
    /// </summary>
    bool firstFactionFeudChatRefresh = true;
    #endregion Variables

    void Start()
    {
        chatInput.onValidateInput += ValidateChatInput;
        // The faction feud channel becomes the scroller's source for loading more messages.
        chatScrollerController.loadMore = ChatChannelManager.Instance.GetChannel(ChatChannelType.FACTION_FEUD);
        Activate();
    }

    void Update()
    {
        if (chatInput != null && chatCurrentText != null)
        {
            // Mirrors the input text into the display label every frame.
            chatCurrentText.text = chatInput.text;
        }
    }

    public void DestroyChatController()
    {
        chatInput.onValidateInput -= ValidateChatInput;
        ClearFactionFeudMessageTileList();
    }

    public void Activate()
    {
        // Removing the handlers first keeps each one registered once when Activate runs again;
        // removing a handler that was never added does nothing in C#.
        Deactivate();

        ChatChannelManager.Instance.GetChannel(ChatChannelType.FACTION_FEUD).OnMessagesClear += OnFactionFeudChatClear;
        ChatChannelManager.Instance.GetChannel(ChatChannelType.FACTION_FEUD).OnMessageAdd += OnFactionFeudChatAdd;
        ChatChannelManager.Instance.GetChannel(ChatChannelType.FACTION_FEUD).OnMessageRemove += OnFactionFeudChatRemove;
        PlayerInfoScript.Instance.SaveData.PlayerData.onUnblockUser += OnUnblockUser;

        chatScrollerController.OnLoadStatusChanged += SetLoadingSpinnerActive;
    }

    public void Deactivate()
    {
        // The HasInstance and null checks let Deactivate run when the channel manager or the
        // player's save data is not available.
        if (ChatChannelManager.HasInstance)
        {
            ChatChannelManager.Instance.GetChannel(ChatChannelType.FACTION_FEUD).OnMessagesClear -= OnFactionFeudChatClear;
            ChatChannelManager.Instance.GetChannel(ChatChannelType.FACTION_FEUD).OnMessageAdd -= OnFactionFeudChatAdd;
            ChatChannelManager.Instance.GetChannel(ChatChannelType.FACTION_FEUD).OnMessageRemove -= OnFactionFeudChatRemove;
        }

        if(PlayerInfoScript.HasInstance && PlayerInfoScript.Instance.SaveData != null && PlayerInfoScript.Instance.SaveData.PlayerData != null)
        {
            PlayerInfoScript.Instance.SaveData.PlayerData.onUnblockUser -= OnUnblockUser;
        }

        chatScrollerController.OnLoadStatusChanged -= SetLoadingSpinnerActive;
    }

    public void SetChannelChangeFactionFeud()
    {
        // Subscribes with the player's alliance name only when no faction feud subscription exists
        // yet.
        if (!ChatChannelManager.Instance.IsSubscribedToFactionFeud())
        {
            ChatChannelManager.Instance.GetChannel(ChatChannelType.FACTION_FEUD).Subscribe(AllianceManager.Instance.PlayerAlliance.Name);
        }

    }

    void OnFactionFeudChatClear()
    {
        // Empties and refreshes the view, then rebuilds the tiles from the channel's current
        // entries.
        ClearFactionFeudMessageTileList();
        RefreshChatScroller();
        ReloadFactionFeudMessageTileList();
    }

    public void OnFactionFeudChatAdd(ChatEntryInfo chatInfo, int where)
    {
        bool success = AddFactionFeudMessageTile(chatInfo, where);
        if (success)
        {
            // Jumps when the player sent the message or the view was already at the bottom, so
            // someone reading older messages is not moved.
            bool jumpToEnd = chatInfo.isUser || IsScrollerAtBottom();
            RefreshChatScroller(jumpToEnd, where);
        }
    }

    public void OnFactionFeudChatRemove(int where)
    {
        RemoveFactionFeudMessageTile(where);
        RefreshChatScroller();
    }

    /// <summary>
    /// The sign of where picks the jump: positive goes to the end, negative to the top, and zero
    /// does not move even when jumpToEnd is true.
    /// </summary>
    public void RefreshChatScroller(bool jumpToEnd = false, int where = 1)
    {
        if (chatScrollerController == null)
        {
            return;
        }

        var data = factionFeudMessageTileList;
        // The scroller gets a snapshot array, so later list edits only show after the next
        // refresh.
        chatScrollerController.SetData(data.ToArray());
        chatScrollerController.Reset(true);

        if (jumpToEnd)
        {
            if (where > 0)
            {
                chatScrollerController.myScroller.JumpToEnd();
            }
            else if (where < 0)
            {
                chatScrollerController.myScroller.ScrollPosition = 0;
            }
        }

        // Padding depends on the new scroll size, so it is set after SetData and Reset.
        AdjustPadding(chatScrollerController);
    }

    void ClearFactionFeudMessageTileList()
    {
        foreach (var e in factionFeudMessageTileList)
        {
            e.OnDestroy();
        }

        factionFeudMessageTileList.Clear();
    }

    public void ReloadFactionFeudMessageTileList()
    {
        ClearFactionFeudMessageTileList();

        // Tiles are appended in channel order because where defaults to 1; null entries are
        // skipped.
        foreach (var chatEntry in ChatChannelManager.Instance.GetChannel(ChatChannelType.FACTION_FEUD).chatEntries)
        {
            if (chatEntry == null)
            {
                continue;
            }

            AddFactionFeudMessageTile(chatEntry);
        }

        // Only the first reload jumps to the end; later reloads keep the scroll position.
        RefreshChatScroller(firstFactionFeudChatRefresh);
        firstFactionFeudChatRefresh = false;
    }

    /// <summary>
    /// Returns false when the entry is filtered out, and callers refresh the scroller only on true.
    /// </summary>
    bool AddFactionFeudMessageTile(ChatEntryInfo chatInfo, int where = 1)
    {
        if (PlayerInfoScript.Instance.SaveData.PlayerData.IsUserBlocked(chatInfo.UDID))
        {
            return false;
        }

        switch (chatInfo.Type)
        {
            case ChatEntryInfo.EType.FactionFeud_Starting:
            case ChatEntryInfo.EType.FactionFeud_Ending:
                // Start and end notices carry a Unix time in Message. The notice is dropped if the
                // time can't be parsed or has passed: a time of 500 is dropped when server time is
                // 600 and kept when it is 400.
                float time = 0f;
                try
                {
                    time = float.Parse(chatInfo.Message);
                }
                catch (System.Exception)
                {
                    return false;
                }

                if (TFUtils.ServerTimeUtc.UnixTimestamp() >= time)
                {
                    return false;
                }

                break;
        }

        // With no matchup team, only team-less messages pass; otherwise TeamID must match exactly,
        // so with team "A" both "B" and "" are dropped.
        var teamID = FactionFeudManager.Instance.curAllianceMatchup == null ? null : FactionFeudManager.Instance.curAllianceMatchup.teamID;
        var hasNoTeam = string.IsNullOrEmpty(teamID);

        if (hasNoTeam)
        {
            if (!string.IsNullOrEmpty(chatInfo.TeamID))
            {
                return false;
            }
        }
        else if (chatInfo.TeamID != teamID)
        {
            return false;
        }

        var controller = UIManager.Instance.GetScreen<FactionFeudController>();
        // When the chat popup is open, the new message is on screen, so the unread stack counter
        // is reset.
        if (controller != null && controller.chatPopupShown)
        {
            PlayerInfoScript.Instance.SaveData.PlayerData.ResetFactionFeudChatStackCounter();
        }

        FactionMessageTileData messageTile = new FactionMessageTileData(chatInfo);

        // A negative where puts the tile at the top, as for older messages; any other value
        // appends it.
        if (where < 0)
        {
            factionFeudMessageTileList.Insert(0, messageTile);
        }
        else
        {
            factionFeudMessageTileList.Add(messageTile);
        }

        return true;
    }

    /// <summary>
    /// Visible cells are searched first, and a match there plays a remove tween, with removal and
    /// refresh in the tween's callback, so true is returned before the tile is gone. Otherwise the
    /// scroller's data is searched and the tile is removed at once, with no tween or refresh.
    /// </summary>
    bool RemoveFactionFeudMessageTile(ChatEntryInfo.EType type, string UDID)
    {
        var activeCells = chatScrollerController.GetActiveCells();
        foreach (var cell in activeCells)
        {
            var tile = cell.GetComponent<FactionMessageTileController>();
            if (tile.data.chatInfo.Type == type && tile.data.chatInfo.UDID == UDID)
            {
                tile.PlayRemoveTween(() =>
                {
                    RemoveFactionFeudMessageTile(tile.data.chatInfo);
                    RefreshChatScroller();
                });
                return true;
            }
        }

        foreach (var data in chatScrollerController.GetData())
        {
            ChatEntryData cell = (data as ChatEntryData);
            if (cell.chatInfo.Type == type && cell.chatInfo.UDID == UDID)
            {
                RemoveFactionFeudMessageTile(cell.chatInfo);
                return true;
            }
        }

        return false;
    }

    bool RemoveFactionFeudMessageTile(ChatEntryInfo chatEntryInfo)
    {
        // Matches with ChatEntryInfo.Equals, and only the first match is removed.
        int index = factionFeudMessageTileList.FindIndex(tile => tile.chatInfo.Equals(chatEntryInfo));

        if (index >= 0)
        {
            factionFeudMessageTileList.RemoveAt(index);
            return true;
        }

        return false;
    }

    void RemoveFactionFeudMessageTile(int where)
    {
        if (factionFeudMessageTileList.Count > 0)
        {
            // A where of zero or more removes the last tile and a negative one removes the first,
            // the same sides AddFactionFeudMessageTile inserts on.
            factionFeudMessageTileList.RemoveAt(where >= 0 ? factionFeudMessageTileList.Count - 1 : 0);
        }
    }

    public void AdjustPadding(ScrollerController control)
    {
        // A negative ScrollSize becomes top padding of the same size, so -120 gives 120; zero or
        // positive clears it.
        control.myScroller.mPaddingResource.top = control.myScroller.ScrollSize < 0 ? (int)-control.myScroller.ScrollSize : 0;
    }

    public void SetLoadingSpinnerActive(bool _tf)
    {
        if (Spinner_Root != null)
            Spinner_Root.SetActive(_tf);
    }

    private bool IsScrollerAtBottom()
    {
        ChatScrollerController controller = chatScrollerController;
        if (controller != null && controller.myScroller != null && controller.myScroller.GetContainer != null && controller.myScroller.scrollRect != null)
        {
            // A ScrollSize of zero or less, or a position within 5 units of the end, counts as the
            // bottom.
            return (controller.myScroller.ScrollSize <= 0 || controller.myScroller.ScrollSize - controller.GetScrollerPos() <= 5);
        }
        return false;
    }

    #region Sending Chat

    public void OnClickSend()
    {
        // Returns without sending when chat access is blocked, the input field is missing or the
        // alliance has no real name.
        if (UserSuspensionManager.Instance.BlockChatAccessIfRequested() || chatInput == null || !AllianceManager.Instance.PlayerAlliance.hasRealAllianceName())
        {
            return;
        }

        string text = chatInput.text;

        // Profanity is replaced before trimming, so the empty check sees the filtered text.
        if (DataManager<ProfanityFilterDataManager, ProfanityFilterData>.Instance != null)
        {
            text = DataManager<ProfanityFilterDataManager, ProfanityFilterData>.Instance.ReplaceProfanity(text);
        }

        LORNETIASoundPlayer.Instance.PlayOneShot(clickSound2);

        text = text.Trim();
        if (!string.IsNullOrEmpty(text))
        {
            // The input is cleared only when non-empty text is sent.
            chatInput.text = string.Empty;
            SendChat(text);
        }
    }

    /// <summary>
    /// Static, so it can send without a controller; it repeats the suspension and alliance-name
    /// checks.
    /// </summary>
    public static void SendChat(string text)
    {
        if (UserSuspensionManager.Instance.BlockChatAccessIfRequested() || !AllianceManager.Instance.PlayerAlliance.hasRealAllianceName())
        {
            return;
        }

        Player p = SessionManager.Instance.theSession.ThePlayer;
        string name = PlayerInfoScript.Instance.SaveData.PlayerData.MultiplayerPlayerName;
        string UDID = p.playerId;

        ChatEntryInfo chatEntryInfo = new ChatEntryInfo();

        chatEntryInfo.UDID = UDID;
        chatEntryInfo.UserName = name;
        chatEntryInfo.Message = text;

        chatEntryInfo.TargetAlliance = AllianceManager.Instance.PlayerAlliance.Name;
        chatEntryInfo.AllianceId = AllianceManager.Instance.PlayerAlliance.ID;
        // An empty TeamID when there is no matchup matches the team filter in
        // AddFactionFeudMessageTile, so players without a team see the message.
        chatEntryInfo.TeamID = FactionFeudManager.Instance.curAllianceMatchup == null ? string.Empty : FactionFeudManager.Instance.curAllianceMatchup.teamID;
        chatEntryInfo.TimeOfSubmission = TFUtils.ServerTimeUtc;

        string message = chatEntryInfo.Serialize();
        string channel = ChatChannelManager.Instance.GetChannel(ChatChannelType.FACTION_FEUD).channelName;

        // Only the analytics call uses the stripped name, so "ChatX" is tracked as "X"; publishing
        // uses the channel object.
        if (channel.StartsWith("Chat"))
        {
            channel = channel.Substring(4);
        }

        WPAnalyticsManager.Instance.TrackChat(channel, chatEntryInfo.Message);
        ChatChannelManager.Instance.GetChannel(ChatChannelType.FACTION_FEUD).Publish(message);
    }

    #endregion

    public void JumpUp()
    {
        chatScrollerController.ScrollToPosition(0);
    }

    public void JumpBack()
    {
        chatScrollerController.ScrollToPosition(chatScrollerController.myScroller.ScrollSize);
    }

    char ValidateChatInput(string text, int charIndex, char addedChar)
    {
        // Reject supplementary characters such as emoji
        if (char.IsSurrogate(addedChar))
        {
            return '\0';
        }
        else
        {
            return addedChar;
        }
    }

    void OnUnblockUser(string uuid)
    {
        // A full rebuild brings back the messages from the unblocked user that the block filter
        // had skipped.
        ReloadFactionFeudMessageTileList();
    }
}
