/*
 * Drives one row of a chat list, showing either the local player's layout or another player's
 * layout for a plain message or an alliance help request. One of SetPlayerEntry, SetOtherEntry or
 * SetAllianceHelpEntry stores the entry and fills the labels, and later refreshes, clicks and
 * popups all read that stored entry. The PlayerType setter picks which labels are visible from the
 * isAllianceHelp flag, so each setup method assigns that flag before PlayerType. Tapping someone
 * else's plain message opens a contextual menu with block or unblock and report actions. Report
 * and block lock input, act on the stored entry's user, then release input and show a confirmation
 * half a second later.
 */
using UnityEngine;
using UnityEngine.UI;
using TMPro;
using MisaFen;
using Multiplayer;
using System.Collections.Generic;
using System.Collections;

public class WLUIChatEntryItem : MonoBehaviour
{
    public GameObject PlayerObject;
    public GameObject OtherObject;
    public LORNETIATextMeshProUGUI PlayerChatText;
    public LORNETIATextMeshProUGUI PlayerName;
    public LORNETIATextMeshProUGUI OtherPlayerName;
    public LORNETIATextMeshProUGUI OtherChatText;
    public LORNETIATextMeshProUGUI PlayerTimeStamp;
    public LORNETIATextMeshProUGUI OtherTimeStamp;
    /// <summary>
    /// True when the entry was written by the local player; it selects the "Player" labels over the
    /// "Other" labels.
    /// </summary>
    bool playerType;
    /// <summary>
    /// Read inside the PlayerType setter, so it has to be assigned before PlayerType is set.
    /// </summary>
    bool isAllianceHelp;
    public GameObject AllianceHelp;
    public Button AllianceHelpButton;
    public LORNETIATextMeshProUGUI AllianceHelpText;
    public GameObject AllianceHelpProgressRoot;
    public LORNETIATextMeshProUGUI AllianceHelpProgressText;
    public Image AllianceHelpProgressBar;
    public LORNETIATextMeshProUGUI AllianceHelpExpireText;

    /// <summary>
    /// Stays null until a setup method runs. UpdateTimeStamp checks for null, but the click
    /// handlers read it without a check.
    /// </summary>
    ChatEntryInfo savedEntry;

    public ChatEntryInfo ChatEntry
    {
        get
        {
            return savedEntry;
        }
    }

    /// <summary>
    /// In help mode the help panel and help text are shown and both chat texts are hidden, with
    /// only the name label following the side. In chat mode the name and the text both follow the
    /// side. The PlayerObject and OtherObject roots are left unchanged here.
    /// </summary>
    bool PlayerType
    {
        get
        {
            return playerType;
        }
        set
        {
            playerType = value;
            if (isAllianceHelp)
            {
                AllianceHelp.SetActive(true);
                PlayerName.gameObject.SetActive(playerType);
                OtherPlayerName.gameObject.SetActive(!playerType);
                AllianceHelpText.gameObject.SetActive(true);
                PlayerChatText.gameObject.SetActive(false);
                OtherChatText.gameObject.SetActive(false);
            }
            else
            {
                AllianceHelp.SetActive(false);
                AllianceHelpText.gameObject.SetActive(false);
                PlayerName.gameObject.SetActive(playerType);
                PlayerChatText.gameObject.SetActive(playerType);
                OtherPlayerName.gameObject.SetActive(!playerType);
                OtherChatText.gameObject.SetActive(!playerType);
            }
        }
    }

    public void SetPlayerEntry(ChatEntryInfo entry)
    {
        PlayerObject.SetActive(true);
        OtherObject.SetActive(false);
        isAllianceHelp = false;
        // isAllianceHelp is cleared on the line above so that the setter picks the plain chat
        // layout.
        PlayerType = true;
        PlayerChatText.text = entry.Message;
        PlayerName.text = entry.UserName;
        PlayerTimeStamp.text = entry.GetTimeAgo();
        savedEntry = entry;
    }

    public void SetOtherEntry(ChatEntryInfo entry)
    {
        PlayerObject.SetActive(false);
        OtherObject.SetActive(true);
        isAllianceHelp = false;
        PlayerType = false;
        OtherPlayerName.text = entry.UserName;
        // Other players' text goes through the blocking-aware getter, while the local player's own
        // message is shown as written.
        OtherChatText.text = entry.GetMessageWithPlayerBlocking();
        OtherTimeStamp.text = entry.GetTimeAgo();
        savedEntry = entry;
    }

    /// <summary>
    /// Polled every frame. It only hides the help button once the help entry has expired, and
    /// nothing here shows the button again.
    /// </summary>
    void Update()
    {
        if (AllianceHelpButton.gameObject.activeSelf && savedEntry != null && savedEntry.Type == ChatEntryInfo.EType.AllianceHelp)
        {
            AllianceHelpChat entry = savedEntry as AllianceHelpChat;
            if (entry.IsExpired)
            {
                AllianceHelpButton.gameObject.SetActive(false);
            }
        }
    }

    void OnAllianceHelpClicked()
    {
        // Sending help needs at least one PIP. With none, a warning popup is shown and nothing is
        // sent.
        if (Singleton<PlayerInfoScript>.Instance.SaveData.PlayerData.PIPCount <= 0)
        {
            showAllianceHelpPipWarning();
            return;
        }
        AllianceHelpChat entry = savedEntry as AllianceHelpChat;

        TFServerOp sendOp = Multiplayer.Multiplayer.AcceptHealRequest(Singleton<SessionManager>.Instance.theSession, entry.UDID, entry.WrestlerId, null);
        // The block on ACCEPT_HEAL_SENT is registered with the operation before Execute runs it.
        Singleton<ICMultiplayer>.Instance.BlockTillMessage(ICMPMessageType.ACCEPT_HEAL_SENT, null, sendOp);
        sendOp.Execute();

        // The wrestler name is only used for analytics and falls back to an empty string when no
        // wrestler data is found.
        var wd = DataManager<WrestlerDataManager, WrestlerData>.Instance.GetData(entry.WrestlerId, true);
        string wrestlerName = string.Empty;
        if (wd != null)
            wrestlerName = wd.Name;
        WPAnalyticsManager.Instance.TrackAllianceHelpData("Help Sent", entry.WrestlerId, wrestlerName);

        // Each send advances both the lifetime and the daily heal-help achievements by 1, and then
        // the save data is written.
        DataManager<GameAchievementDataDataManager, GameAchievementData>.Instance.SetAchievement(AchievementConditionType.Heal_Help, 1);
        DataManager<GameAchievementDataDataManager, GameAchievementData>.Instance.SetAchievement(AchievementConditionType.Daily_Heal_Help, 1);

        Singleton<PlayerInfoScript>.Instance.SaveWP();
    }

    /// <summary>
    /// Refreshes a row that is already set up. Once the entry can no longer be clicked, the
    /// listener is removed, the label reads as sent and the button is disabled. Nothing here turns
    /// the button back on.
    /// </summary>
    public void UpdateAllianceHelp()
    {
        AllianceHelpChat entry = savedEntry as AllianceHelpChat;
        if (!entry.CanClick)
        {
            AllianceHelpButton.onClick.RemoveListener(OnAllianceHelpClicked);
            var text = AllianceHelpButton.GetComponentInChildren<LORNETIATextMeshProUGUI>();
            if (text != null)
            {
                text.text = LORNETIALocalization.Get("!!ALLIANCE_HELP_SENT");
            }
            AllianceHelpButton.enabled = false;
        }
        UpdateAllianceHelpProgress(entry.ProgressCurrent, entry.ProgressMax);

        UpdateTimeStamp();
    }

    /// <summary>
    /// Fills the localized template with the wrestler's name. If the wrestler ID has no data, a
    /// fixed English text is returned instead.
    /// </summary>
    string MakeHelpMessage(AllianceHelpChat entry, bool ownHelpRequest)
    {
        var wrestler = DataManager<WrestlerDataManager, WrestlerData>.Instance.GetData(entry.WrestlerId, true);
        if (wrestler != null)
        {
            return string.Format(LORNETIALocalization.Get("!!ALLIANCE_HELP_MESSAGE"), wrestler.Name);
        }
        else
        {
            return "I need help";
        }
    }

    public void SetAllianceHelpEntry(AllianceHelpChat entry)
    {
        savedEntry = entry;
        isAllianceHelp = true;
        // The row counts as the local player's own request when the session player ID equals the
        // entry's UDID. isAllianceHelp is already true at this point, so the setter picks the help
        // layout.
        PlayerType = (Singleton<SessionManager>.Instance.theSession.ThePlayer.playerId == entry.UDID);
        if (PlayerType)
        {
            PlayerName.text = entry.UserName;
            AllianceHelpText.text = MakeHelpMessage(entry, true);
            // Players cannot answer their own request, so the button is hidden.
            AllianceHelpButton.gameObject.SetActive(false);
        }
        else
        {
            OtherPlayerName.text = entry.UserName;
            AllianceHelpText.text = MakeHelpMessage(entry, false);
            AllianceHelpButton.gameObject.SetActive(true);
            var text = AllianceHelpButton.GetComponentInChildren<LORNETIATextMeshProUGUI>();
            // The button label reflects whether this player already sent help for this entry.
            if (!entry.SelfClicked)
            {
                if (text != null)
                {
                    text.text = LORNETIALocalization.Get("!!ALLIANCE_HELP_SEND_HELP");
                }
            }
            else
            {
                if (text != null)
                {
                    text.text = LORNETIALocalization.Get("!!ALLIANCE_HELP_SENT");
                }
            }

        }

        // The faction channel is cast to FactionChatChannel so that its help-removal list can be
        // checked.
        FactionChatChannel factionChatChannel = (FactionChatChannel)Singleton<ChatChannelManager>.Instance.GetChannel(ChatChannelType.FACTION);
        // The button is hidden when the request has expired, is complete, or is queued for removal
        // in the faction channel. Otherwise it stays visible, and it is disabled if help was
        // already sent or it is given the click listener if not.
        if (entry.IsExpired || entry.IsComplete || factionChatChannel.ContainsAllianceHelpRemove(entry))
        {
            AllianceHelpButton.gameObject.SetActive(false);
        }
        else
        {
            if (entry.SelfClicked)
            {
                AllianceHelpButton.enabled = false;
            }
            else
            {
                AllianceHelpButton.enabled = true;
                AllianceHelpButton.onClick.AddListener(OnAllianceHelpClicked);
            }
        }

        UpdateAllianceHelpProgress(entry.ProgressCurrent, entry.ProgressMax);

        UpdateTimeStamp();
    }

    /// <summary>
    /// Static so that other code can show the same warning. It formats the maximum PIP count and
    /// the refill rate into the localized text.
    /// </summary>
    static public void showAllianceHelpPipWarning()
    {
        int maxPip = Singleton<PlayerInfoScript>.Instance.SaveData.PlayerData.PIPCountMax;
        int duration = Singleton<PlayerInfoScript>.Instance.SaveData.PlayerData.PIPCountRate;
        Singleton<SimplePopupController>.Instance.ShowMessage(LORNETIALocalization.Get("!!ALLIANCE_HELP"), string.Format(LORNETIALocalization.Get("!!ALLIANCE_HELP_PIP_WARNING"), maxPip, duration));
    }

    /// <summary>
    /// For example, current 3 and max 5 give "3 / 5" and a fill of 0.6. The cast to float keeps the
    /// division from being integer division, which would give 0.
    /// </summary>
    void UpdateAllianceHelpProgress(int current, int max)
    {
        AllianceHelpProgressText.text = current.ToString() + " / " + max.ToString();
        AllianceHelpProgressBar.fillAmount = (current / (float)max);
    }

    /// <summary>
    /// Both timestamps are written whichever layout is visible. The expiry text is only updated for
    /// help entries.
    /// </summary>
    public void UpdateTimeStamp()
    {
        if (savedEntry == null)
        {
            return;
        }
        PlayerTimeStamp.text = savedEntry.GetTimeAgo();
        OtherTimeStamp.text = savedEntry.GetTimeAgo();

        if (savedEntry.Type == ChatEntryInfo.EType.AllianceHelp)
        {
            AllianceHelpChat entry = savedEntry as AllianceHelpChat;
            AllianceHelpExpireText.text = entry.GetExpireTime();
        }
    }

    /// <summary>
    /// The half-second wait lets the menu close first. The input lock taken in OnReportClicked is
    /// then released before the confirmation is shown.
    /// </summary>
    IEnumerator ShowReportClicked()
    {
        yield return new WaitForSeconds(0.5f);
        if (InputLock.IsLocked())
        {
            InputLock.Unlock();
        }
        string menuTitle = LORNETIALocalization.Get("!!USER_BLOCK_ONREPORT_TITLE");
        string menuMessage = string.Format(LORNETIALocalization.Get("!!USER_BLOCK_ONREPORT_MESSAGE"), savedEntry.UserName);

        Singleton<SimplePopupController>.Instance.ShowMessage(menuTitle, menuMessage);
    }

    IEnumerator ShowBlockClicked()
    {
        yield return new WaitForSeconds(0.5f);
        if (InputLock.IsLocked())
        {
            InputLock.Unlock();
        }
        string menuTitle = string.Format(LORNETIALocalization.Get("!!USER_BLOCK_ONBLOCKED_TITLE"), savedEntry.UserName);
        string menuMessage = LORNETIALocalization.Get("!!USER_BLOCK_ONBLOCKED_MESSAGE");

        Singleton<SimplePopupController>.Instance.ShowMessage(menuTitle, menuMessage);
    }


    /// <summary>
    /// Report and block both add the entry's author to the local blocked list.
    /// </summary>
    void DoBlock()
    {
        Singleton<PlayerInfoScript>.Instance.SaveData.PlayerData.BlockUser(savedEntry.UDID, savedEntry.UserName);
    }

    /// <summary>
    /// Reporting blocks the user, then sends analytics with the reporter's multiplayer name, then
    /// sends a server report tagged with the global channel's name, and finally shows the delayed
    /// confirmation.
    /// </summary>
    void OnReportClicked()
    {
        InputLock.Lock();

        DoBlock();

        WPAnalyticsManager.Instance.TrackChatReportEvent
        (   savedEntry.UserName, Singleton<PlayerInfoScript>.Instance.SaveData.PlayerData.MultiplayerPlayerName
        ,   savedEntry.TimestampSubmissionMS, savedEntry.Message
        );

        TFServerOp op = Multiplayer.Multiplayer.ReportChat(Singleton<SessionManager>.Instance.theSession, Singleton<ChatChannelManager>.Instance.GetChannel(ChatChannelType.GLOBAL).channelName, savedEntry);
        op.Execute();

        StartCoroutine(ShowReportClicked());
    }

    void OnBlockClicked()
    {
        InputLock.Lock();

        DoBlock();

        StartCoroutine(ShowBlockClicked());
    }

    void OnUnblockClicked()
    {
        Singleton<PlayerInfoScript>.Instance.SaveData.PlayerData.UnblockUser(savedEntry.UDID);
    }

    /// <summary>
    /// Does nothing for the local player's own entries and for help requests. No menu appears at
    /// all while the player is banned from chat.
    /// </summary>
    public void OnClicked()
    {

        if (savedEntry.UDID == Singleton<SessionManager>.Instance.theSession.ThePlayer.playerId)
        {
            return;
        }

        if (savedEntry.Type == ChatEntryInfo.EType.AllianceHelp)
        {
            return;
        }

        Vector3 pos = gameObject.transform.position;
        pos = new Vector3(pos.x, pos.y + 0.4f, pos.z);

        List<SimplePopupController.NewButtonContext> options = new List<SimplePopupController.NewButtonContext>();

        if (Singleton<UserSuspensionManager>.Instance.PlayerBannedFromChat == false)
        {
            SimplePopupController.NewButtonContext newButtonBlock = new SimplePopupController.NewButtonContext();

            // Toggle Block Button Logic between Block and Unblock
            if (Singleton<PlayerInfoScript>.Instance.SaveData.PlayerData.IsUserBlocked(savedEntry.UDID))
            {
                newButtonBlock.Title = LORNETIALocalization.Get("!!UNBLOCK");
                newButtonBlock.OnClickCallback = OnUnblockClicked;
                newButtonBlock.BtnColor = SimplePopupController.NewButtonContext.ButtonColor.Green;
            }
            else
            {
                newButtonBlock.Title = LORNETIALocalization.Get("!!BLOCK");
                newButtonBlock.OnClickCallback = OnBlockClicked;
                newButtonBlock.BtnColor = SimplePopupController.NewButtonContext.ButtonColor.Red;
            }
            options.Add(newButtonBlock);
            
            SimplePopupController.NewButtonContext newButtonReport = new SimplePopupController.NewButtonContext();
            newButtonReport.Title = LORNETIALocalization.Get("!!REPORT");
            newButtonReport.OnClickCallback = OnReportClicked;
            newButtonReport.BtnColor = SimplePopupController.NewButtonContext.ButtonColor.Red;
            options.Add(newButtonReport);

            // The menu gets the author's UDID and alliance ID and is offset half a unit below the
            // row.
            PlayerContextualMenu.Show(this.gameObject, savedEntry.UDID, savedEntry.AllianceId, new Vector3(0, -0.5f, 0), options);
        }
    }
}
