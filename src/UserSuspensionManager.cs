/*
 * Enforces account bans recorded in the loaded player save data by showing a quit-priority popup.
 * Its title and body are built from localized strings filled in with the ban's details. Update
 * repeats the app-wide check each frame until that popup has been shown once, and closing that
 * popup quits the application. The tournament and chat checks run on demand, and closing their
 * popup removes the click handler that AddEventTriggerForUrl put on the shared popup body to open
 * a localized contact URL. A ban counts only while server time is at or before UserBannedUntil.
 */
using System; // DateTime
using UnityEngine;
using UnityEngine.EventSystems;
using MisaFen;

public class UserSuspensionManager : Singleton<UserSuspensionManager> {

    public string ExternalUrl;

    /// <summary>
    /// Stays true until the app-wide ban popup is shown. Update stores BlockOnlyIfPermaBanned's
    /// result here, and nothing in this class sets it back to true.
    /// </summary>
    private bool mBanDialogNotShown = true;

    private void CloseApp()
    {
        Application.Quit();
    }

    /// <summary>
    /// Returns false after showing the popup, meaning access is refused. It returns true in every
    /// other case, including before player data has loaded.
    /// </summary>
    public bool BlockTournamentAccessIfRequested()
    {
        if (PlayerInfoScript.Instance.SaveData.PlayerData.PlayerDataLoaded)
        {
            if (PlayerInfoScript.Instance.SaveData.PlayerData.UserBanned)
            {
                if (PlayerInfoScript.Instance.SaveData.PlayerData.UserBanStatus == WPPlayerData.BanType.TournamentOnly
                 || PlayerInfoScript.Instance.SaveData.PlayerData.UserBanStatus == WPPlayerData.BanType.TournamentAndChat)
                {
                    // The ban counts as active up to and including its end time, so a
                    // UserBannedUntil equal to server time still blocks.
                    if (TFUtils.ServerTimeUtc <= PlayerInfoScript.Instance.SaveData.PlayerData.UserBannedUntil)
                    {
                        // ClearEventTrigger runs when this popup closes, so the URL handler does
                        // not stay on the shared body.
                        SimplePopupController.Instance.ShowMessage(
                                BanTitle,
                                BanBody,
                                ClearEventTrigger,
                                SimplePopupController.PopupPriority.QuitButton,
                                false);

                        AddEventTriggerForUrl(SimplePopupController.Instance.Body);

                        return false;
                    }
                }
            }
        }

        return true;
    }

    /// <summary>
    /// Uses the opposite return sense from the tournament check: true means the popup was shown and
    /// chat is blocked, and false means chat is allowed or data hasn't loaded.
    /// </summary>
    public bool BlockChatAccessIfRequested()
    {
        if (PlayerInfoScript.Instance.SaveData.PlayerData.PlayerDataLoaded)
        {
            if (PlayerInfoScript.Instance.SaveData.PlayerData.UserBanned)
            {
                if (PlayerInfoScript.Instance.SaveData.PlayerData.UserBanStatus == WPPlayerData.BanType.ChatOnly
                 || PlayerInfoScript.Instance.SaveData.PlayerData.UserBanStatus == WPPlayerData.BanType.TournamentAndChat)
                {
                    if (TFUtils.ServerTimeUtc <= PlayerInfoScript.Instance.SaveData.PlayerData.UserBannedUntil)
                    {
                        SimplePopupController.Instance.ShowMessage(
                                BanTitle,
                                BanBody,
                                ClearEventTrigger,
                                SimplePopupController.PopupPriority.QuitButton,
                                false);

                        AddEventTriggerForUrl(SimplePopupController.Instance.Body);

                        return true;
                    }
                }
            }
        }

        return false;
    }

    /// <summary>
    /// Returns false once the app-wide popup has been shown and true otherwise, which is the value
    /// Update stores in mBanDialogNotShown. An unloaded save or an expired ban therefore keeps the
    /// per-frame check running.
    /// </summary>
    public bool BlockOnlyIfPermaBanned()
    {
        if (PlayerInfoScript.Instance.SaveData.PlayerData.PlayerDataLoaded)
        {
            if (PlayerInfoScript.Instance.SaveData.PlayerData.UserBanned)
            {
                if (PlayerInfoScript.Instance.SaveData.PlayerData.UserBanStatus == WPPlayerData.BanType.EntireApp)
                {
                    if (TFUtils.ServerTimeUtc <= PlayerInfoScript.Instance.SaveData.PlayerData.UserBannedUntil)
                    {
                        // Closing this popup calls CloseApp, so dismissing it ends the
                        // application.
                        SimplePopupController.Instance.ShowMessage(
                                BanTitle,
                                BanBody,
                                CloseApp,
                                SimplePopupController.PopupPriority.QuitButton,
                                false);

                        AddEventTriggerForUrl(SimplePopupController.Instance.Body);

                        mBanDialogNotShown = false;

                        return false;
                    }
                }
            }
        }

        return true;
    }

    private void AddEventTriggerForUrl(TMPro.LORNETIATextMeshProUGUI bodyText)
    {
        // Reuses an existing trigger. Only a newly added one turns on raycastTarget so that the
        // text receives pointer events.
        EventTrigger trigger = bodyText.gameObject.GetComponent<EventTrigger>();
        if (trigger == null)
        {
            trigger = bodyText.gameObject.AddComponent<EventTrigger>();
            bodyText.raycastTarget = true;
        }
        // Clearing first keeps repeated popups from stacking several URL listeners on the same
        // body.
        trigger.triggers.Clear();

        EventTrigger.TriggerEvent triggerEvent = new EventTrigger.TriggerEvent();
        triggerEvent.AddListener((PointerEventData) => { ClickExternalUrl(); });
        EventTrigger.Entry entry = new EventTrigger.Entry()
        {
            callback = triggerEvent,
            eventID = EventTriggerType.PointerUp
        };
        trigger.triggers.Add(entry);

        // The URL is read from localization again each time a popup is set up; ClickExternalUrl
        // opens nothing when it is empty.
        ExternalUrl = LORNETIALocalization.Get("!!BAN_TOOL_CONTACT_FAQ_URL");
    }

    private void ClickExternalUrl()
    {
        if (ExternalUrl != string.Empty)
        {
            UnityEngine.Application.OpenURL(ExternalUrl);
        }
    }

    private void ClearEventTrigger()
    {
        // Removes the entries but leaves the EventTrigger component on the body, where
        // AddEventTriggerForUrl finds and reuses it.
        EventTrigger trigger = SimplePopupController.Instance.Body.gameObject.GetComponent<EventTrigger>();
        trigger.triggers.Clear();
    }

    private void Update()
    {
        if (mBanDialogNotShown)
        {
            // Polls every frame until the app-wide popup has been shown, including the frames
            // before player data loads.
            mBanDialogNotShown = BlockOnlyIfPermaBanned();
        }
    }

    /// <summary>
    /// Values not listed return the fixed, unlocalized text Not Banned.
    /// </summary>
    public string ComputeBanTypeVerbose(WPPlayerData.BanType banType)
    {
        switch (banType)
        {
            case WPPlayerData.BanType.EntireApp:
                return LORNETIALocalization.Get("!!BAN_TOOL_STATUS_APP");
            case WPPlayerData.BanType.ChatOnly:
                return LORNETIALocalization.Get("!!BAN_TOOL_STATUS_CHAT");
            case WPPlayerData.BanType.TournamentOnly:
                return LORNETIALocalization.Get("!!BAN_TOOL_STATUS_PVP");
            case WPPlayerData.BanType.TournamentAndChat:
                return LORNETIALocalization.Get("!!BAN_TOOL_STATUS_PVP_CHAT");
            default:
                return "Not Banned";
        }
    }

    /// <summary>
    /// PermaBan picks the ban wording and any other status picks the suspension wording. A type
    /// that isn't listed, such as EntireApp, gets the generic title of that kind.
    /// </summary>
    public string ComputeBanTitle(WPPlayerData.BanStatus banStatus, WPPlayerData.BanType banType)
    {
        if (banStatus == WPPlayerData.BanStatus.PermaBan)
        {
            switch (banType)
            {
                case WPPlayerData.BanType.ChatOnly:
                    return LORNETIALocalization.Get("!!BAN_TOOL_CONTACT_TITLE_CHAT_BAN");
                case WPPlayerData.BanType.TournamentOnly:
                    return LORNETIALocalization.Get("!!BAN_TOOL_CONTACT_TITLE_TOURNEY_BAN");
                case WPPlayerData.BanType.TournamentAndChat:
                    return LORNETIALocalization.Get("!!BAN_TOOL_CONTACT_TITLE_CHAT_TOURNEY_BAN");
                default:
                    return LORNETIALocalization.Get("!!BAN_TOOL_CONTACT_TITLE_BAN");
            }
        }
        else
        {
            switch (banType)
            {
                case WPPlayerData.BanType.ChatOnly:
                    return LORNETIALocalization.Get("!!BAN_TOOL_CONTACT_TITLE_CHAT_SUSPEND");
                case WPPlayerData.BanType.TournamentOnly:
                    return LORNETIALocalization.Get("!!BAN_TOOL_CONTACT_TITLE_TOURNEY_SUSPEND");
                case WPPlayerData.BanType.TournamentAndChat:
                    return LORNETIALocalization.Get("!!BAN_TOOL_CONTACT_TITLE_CHAT_TOURNEY_SUSPEND");
                default:
                    return LORNETIALocalization.Get("!!BAN_TOOL_CONTACT_TITLE_SUSPEND");
            }
        }
    }

    /// <summary>
    /// Chooses the ban or suspension template the same way as the title and then fills in its
    /// placeholders. For example, a ChatOnly ban puts the localized chat status text in place of
    /// {{ban_type}}, and {{ban_length}} becomes banUntil in the current culture's general short
    /// date and time format. A placeholder missing from the template is simply not replaced.
    /// </summary>
    public string ComputeBanBody(WPPlayerData.BanStatus banStatus, WPPlayerData.BanType banType, DateTime banUntil, string banReason)
    {
        string suspendBody = LORNETIALocalization.Get("!!BAN_TOOL_CONTACT_BODY_SUSPEND");
        string banBody = LORNETIALocalization.Get("!!BAN_TOOL_CONTACT_BODY_BAN");

        string banTypeVerbose = ComputeBanTypeVerbose(banType);
        string bodySelection = string.Empty;
        if (banStatus == WPPlayerData.BanStatus.PermaBan)
        {
            bodySelection = banBody;
        }
        else
        {
            bodySelection = suspendBody;
        }

        bodySelection = bodySelection
            .Replace("{{ban_type}}", banTypeVerbose)
            .Replace("{{ban_length}}", string.Format("{0:g}", banUntil))
            .Replace("{{ban_reason}}", banReason + "\n\n"); // force two line breaks here to ensure external URL text is well form: "ban_reason\n\nExternal URL"

        return bodySelection;
    }

    /// ========================
    /// PUBLIC FUNCTIONS
    /// ========================

    public string BanTypeVerbose
    {
        get 
        {
            // Recomputed from the current save data on every read; the empty private setter stores
            // nothing.
            return ComputeBanTypeVerbose(PlayerInfoScript.Instance.SaveData.PlayerData.UserBanStatus);
        }

        private set
        { }
    }

    public string BanTitle
    {
        get 
        {
            return ComputeBanTitle(PlayerInfoScript.Instance.SaveData.PlayerData.UserBanType, PlayerInfoScript.Instance.SaveData.PlayerData.UserBanStatus);
        }

        private set
        { }
    }

    public string BanBody
    {
        get 
        {
            return ComputeBanBody(
                PlayerInfoScript.Instance.SaveData.PlayerData.UserBanType,
                PlayerInfoScript.Instance.SaveData.PlayerData.UserBanStatus, 
                PlayerInfoScript.Instance.SaveData.PlayerData.UserBannedUntil, 
                PlayerInfoScript.Instance.SaveData.PlayerData.UserBanReason
                );
        }

        private set
        { }
    }

    public static string MailTitleLocalizationString = "!!BAN_TOOL_LOC_TITLE";
    public static string MailBodyLocalizationString = "!!BAN_TOOL_LOC_BODY";

    public string MailTitle
    {
        get
        {
            // Same text as BanTitle, recomputed on each read.
            return BanTitle;
        }

        private set
        {}
    }

    public string MailBody
    {
        get
        {
            return BanBody;
        }

        private set
        {}
    }

    public bool PlayerBannedFromChat
    {
        get
        {
            // Unlike the Block methods, this checks neither PlayerDataLoaded nor UserBannedUntil,
            // so it reports true for an expired ban while UserBanned is still set.
            if (PlayerInfoScript.Instance.SaveData.PlayerData.UserBanned)
            {
                if (PlayerInfoScript.Instance.SaveData.PlayerData.UserBanStatus == WPPlayerData.BanType.ChatOnly
                 || PlayerInfoScript.Instance.SaveData.PlayerData.UserBanStatus == WPPlayerData.BanType.TournamentAndChat)
                {
                    return true;
                }
            }

            return false;
        }

        private set
        { }
    }

    public bool PlayerBannedFromTournaments
    {
        get
        {
            // Same rule as PlayerBannedFromChat, applied to the tournament ban types.
            if (PlayerInfoScript.Instance.SaveData.PlayerData.UserBanned)
            {
                if (PlayerInfoScript.Instance.SaveData.PlayerData.UserBanStatus == WPPlayerData.BanType.TournamentOnly
                 || PlayerInfoScript.Instance.SaveData.PlayerData.UserBanStatus == WPPlayerData.BanType.TournamentAndChat)
                {
                    return true;
                }
            }

            return false;
        }

        private set
        { }
    }

}
