/*
 * Drives one faction chat tile, switching among four layouts (system notice, membership request,
 * help request, plain chat) according to the entry held in the base class's data. PopulateImpl
 * routes each ChatEntryInfo.EType to a Populate method, and each of those first assigns the
 * private type property. That setter toggles the layout objects, and activeTimeStamp and
 * OnBlockUserChanged read type later, so it must be set before they run. UpdateImpl refreshes the
 * relative time and the token label. Click handlers open a block/report/view popup, approve or
 * reject applications, and spend a FactionToken (converting hard currency first when the balance
 * is zero) to answer help requests through server ops.
 */
using System.Collections;
using System.Collections.Generic;
using UnityEngine;

using System;
using UnityEngine.UI;
using TMPro;
using MisaFen;

#pragma warning disable 0649

public class FactionMessageTileController : FactionMessageTileControllerBase
{
    /// <summary>
    /// Layout kinds, coarser than ChatEntryInfo.EType: System, RequestAccepted, RequestRejected,
    /// RequestRevoked and Management entries all use the System layout, and AllianceHelp entries
    /// use Help.
    /// </summary>
    public enum FactionMessageTileType
    {
        System,
        Request,
        Help,
        Chat,
    }

    [SerializeField] private float InfoShowSec = 5.0f;

    //Shared
    [Header("Shared")]
    [SerializeField] private TMPro.LORNETIATextMeshProUGUI userName;
    /// <summary>
    /// Shown through activeTimeStamp for Chat and Request tiles; Help and System tiles have their
    /// own time labels below.
    /// </summary>
    [SerializeField] private TMPro.LORNETIATextMeshProUGUI timeStamp;
    [SerializeField] private TMPro.LORNETIATextMeshProUGUI message;
    [SerializeField] private Button MessageButton;
    [SerializeField] private Button YesButton;
    [SerializeField] private Button NoButton;
    [SerializeField] private TMPro.LORNETIATextMeshProUGUI YesButtonLabel;
    [SerializeField] private TMPro.LORNETIATextMeshProUGUI NoButtonLabel;
    [SerializeField] private UIButtonScale ButtonScale;

    /// <summary>
    /// Layout roots switched by the type setter: exactly one of chatObject, helpObject and
    /// systemMessageObject is active, and chatButtonsObject is active only for Request tiles.
    /// </summary>
    [Space]
    [SerializeField] private GameObject chatObject;
    [SerializeField] private GameObject chatButtonsObject;
    [SerializeField] private GameObject helpObject;
    [SerializeField] private GameObject systemMessageObject;

    //System
    [Header("System")]
    [SerializeField] private TMPro.LORNETIATextMeshProUGUI systemMessage;
    [SerializeField] private TMPro.LORNETIATextMeshProUGUI systemTimeStamp;
    /// <summary>
    /// Used by GetMessageColor for System entries: Positive polarity gets systemGoodColor, and
    /// every other polarity, neutral included, gets systemBadColor.
    /// </summary>
    [SerializeField] private Color systemGoodColor;
    [SerializeField] private Color systemBadColor;
    [SerializeField] private Image systemSprite;
    [SerializeField] private Button SystemMessageButton;
    [SerializeField] private UIButtonScale SystemButtonScale;

    //Help
    [Header("Help")]
    [SerializeField] private GameObject wrestlerTilePrefab;
    /// <summary>
    /// The help layout's wrestler card is instantiated under this parent on the first help
    /// population and reused afterwards.
    /// </summary>
    [SerializeField] private GameObject wrestlerTileParent;
    [SerializeField] private TMPro.LORNETIATextMeshProUGUI helpUserName;
    [SerializeField] private TMPro.LORNETIATextMeshProUGUI helpTimeStamp;
    [SerializeField] private TMPro.LORNETIATextMeshProUGUI helpProgress;    
    [SerializeField] private Image helpProgressBar;
    [SerializeField] private TMPro.LORNETIATextMeshProUGUI factionTokenCount;    
    [SerializeField] private Image helpButtonImage;
    /// <summary>
    /// PopulateHelp keeps exactly one of helpButtonBG and helpButtonBGDisabled active.
    /// </summary>
    [SerializeField] private GameObject helpButtonBG;
    [SerializeField] private GameObject helpButtonBGDisabled;
    [SerializeField] private Color helpNormalColor;
    [SerializeField] private Color helpGivenOrDisabledColor;    
    [SerializeField] private UIButtonScale helpButtonSSButtonScale;

    [SerializeField] private UITweenController showInfoTween;
    [SerializeField] private UITweenController hideInfoTween;
    [SerializeField] private TMPro.LORNETIATextMeshProUGUI helpInfoText;

    [Header("Tooltip")]
    [SerializeField] private UIToolTipController.Config toolTipConfig;
    [SerializeField] private GameObject toolTipRoot;

    /// <summary>
    /// Starts at System, the enum's zero value, but the layout objects are only toggled once a
    /// Populate method assigns type.
    /// </summary>
    private FactionMessageTileType m_Type;

    /// <summary>
    /// Every assignment reapplies the layout, even when the value is unchanged, so repopulating a
    /// recycled tile always resets which sections are visible.
    /// </summary>
    private FactionMessageTileType type
    {
        get
        {
            return m_Type;
        }
        set
        {
            m_Type = value;

            switch (m_Type)
            {
                case FactionMessageTileType.System:
                    chatObject.SetActive(false);
                    chatButtonsObject.SetActive(false);
                    helpObject.SetActive(false);
                    systemMessageObject.SetActive(true);
                    break;
                case FactionMessageTileType.Request:
                    chatObject.SetActive(true);
                    chatButtonsObject.SetActive(true);
                    helpObject.SetActive(false);
                    systemMessageObject.SetActive(false);
                    break;
                case FactionMessageTileType.Help:
                    chatObject.SetActive(false);
                    chatButtonsObject.SetActive(false);
                    helpObject.SetActive(true);
                    systemMessageObject.SetActive(false);
                    break;
                case FactionMessageTileType.Chat:
                    chatObject.SetActive(true);
                    chatButtonsObject.SetActive(false);
                    helpObject.SetActive(false);
                    systemMessageObject.SetActive(false);
                    break;
            }
        }
    }

    /// <summary>
    /// Picks the time label that belongs to the visible layout, so UpdateImpl writes where the
    /// player can see it; System and any other value fall back to systemTimeStamp.
    /// </summary>
    public LORNETIATextMeshProUGUI activeTimeStamp
    {
        get
        {
            switch (type)
            {
                case FactionMessageTileType.Request:
                case FactionMessageTileType.Chat: return timeStamp;
                case FactionMessageTileType.Help: return helpTimeStamp;
                default: return systemTimeStamp;
            }
        }
    }

    /// <summary>
    /// Block and unblock both go to one handler, which filters by UDID, so every tile hears every
    /// change.
    /// </summary>
    private void Start()
    {
        MisaFen.Singleton<PlayerInfoScript>.Instance.SaveData.PlayerData.onBlockUser += OnBlockUserChanged;
        MisaFen.Singleton<PlayerInfoScript>.Instance.SaveData.PlayerData.onUnblockUser += OnBlockUserChanged;
    }

    /// <summary>
    /// The HasInstance check keeps teardown from reaching for the PlayerInfoScript singleton once
    /// it no longer exists.
    /// </summary>
    private void OnDestroy()
    {
        if (MisaFen.Singleton<PlayerInfoScript>.HasInstance)
        {
            MisaFen.Singleton<PlayerInfoScript>.Instance.SaveData.PlayerData.onBlockUser -= OnBlockUserChanged;
            MisaFen.Singleton<PlayerInfoScript>.Instance.SaveData.PlayerData.onUnblockUser -= OnBlockUserChanged;
        }
    }

    /// <summary>
    /// Base-class refresh hook. It relies on type having been set by a Populate call. The token
    /// label reads "1/N", where N is the current FactionToken balance; a balance of 3 gives "1/3",
    /// the same text PopulateHelp writes.
    /// </summary>
    protected override void UpdateImpl()
    {
        activeTimeStamp.text = data.timeAgo;

        if (data.type == ChatEntryInfo.EType.AllianceHelp)
        {
            factionTokenCount.text = string.Format("{0}/{1}", 1, MisaFen.Singleton<PlayerInfoScript>.Instance.SaveData.ResourcesData.GetCurrencyAmount("FactionToken"));
        }
    }

    /// <summary>
    /// Starts from white, or from the label's current color for the local user's own base message.
    /// When the PubNub manager version is 2 or higher, Positive polarity becomes green and Negative
    /// becomes red, and other polarities keep the earlier value. System entries are then overridden
    /// with the system colors, so a Positive System entry ends as systemGoodColor rather than
    /// green.
    /// </summary>
    private Color GetMessageColor(FactionMessageTileData data, bool isBaseMessage = false)
    {
        Color message = Color.white;
        if (isBaseMessage && data.isUser)
        {
            message = this.message.color;
        }

        if (PubNubManagerManager.PUBNUBMANAGER_VERSION >= 2)
        {
            switch (data.polarity)
            {
                case ChatEntryInfo.PolarityType.Positive:
                    message = Color.green;
                    break;
                case ChatEntryInfo.PolarityType.Negative:
                    message = Color.red;
                    break;
            }

            if (data.type == ChatEntryInfo.EType.System)
            {
                switch (data.polarity)
                {
                    case ChatEntryInfo.PolarityType.Positive:
                        message = systemGoodColor;
                        break;
                    default:
                        message = systemBadColor;
                        break;
                }
            }
        }

        return message;
    }

    /// <summary>
    /// Ignores every tile that is not in the Chat layout and every change for a different UDID. It
    /// then reapplies the text and color from the current data, without the isBaseMessage flag.
    /// </summary>
    private void OnBlockUserChanged(string UDID)
    {
        if (type != FactionMessageTileType.Chat || !string.Equals(data.UDID, UDID))
        {
            return;
        }

        this.message.text = data.message;
        this.message.color = GetMessageColor(data);
    }

    /// <summary>
    /// Entry types not listed here leave the tile as it was, keeping the previous layout and text.
    /// </summary>
    protected override void PopulateImpl()
    {
        switch (data.type)
        {
            case ChatEntryInfo.EType.Chat:
                PopulateChat(data);
                break;
            case ChatEntryInfo.EType.AllianceHelp:
                PopulateHelp(data);
                break;
            case ChatEntryInfo.EType.Request:
                PopulateRequest(data);
                break;
            case ChatEntryInfo.EType.System:
            case ChatEntryInfo.EType.RequestAccepted:
            case ChatEntryInfo.EType.RequestRejected:
            case ChatEntryInfo.EType.RequestRevoked:
            case ChatEntryInfo.EType.Management:
                PopulateMessage(data);
                break;
        }
    }

    /// <summary>
    /// The role text follows the name after a space. On the user's own messages the button and its
    /// scale effect are turned off, matching the early return in OnClickChatMessage.
    /// </summary>
    private void PopulateChat(FactionMessageTileData data)
    {
        type = FactionMessageTileType.Chat;

        userName.text = string.Format("{0} {1}", data.username, data.RoleInBrackets);
        message.text = data.message;

        message.color = GetMessageColor(data, true);

        MessageButton.interactable = !data.isUser;
        ButtonScale.enabled = !data.isUser;
    }


    /// <summary>
    /// Only the sprite is tinted by polarity; the text keeps its prefab color.
    /// </summary>
    private void PopulateMessage(FactionMessageTileData data)
    {
        type = FactionMessageTileType.System;

        systemMessage.text = data.message;
        systemSprite.color = GetMessageColor(data);

        AllianceUserData allianceUserData = MisaFen.Singleton<AllianceManager>.Instance.GetAllianceUserData(data.UDID);

        // The system button is tappable only when the UDID resolves to known alliance user data
        // and the entry is not a plain System type, for example a RequestAccepted entry about a
        // current member.
        if (allianceUserData == null || data.type == ChatEntryInfo.EType.System)
        {
            this.SystemButtonScale.enabled = this.SystemMessageButton.interactable = false;
        }
        else
        {
            this.SystemButtonScale.enabled = this.SystemMessageButton.interactable = true;
        }
    }


    /// <summary>
    /// Builds the context popup for the tile. Chat tiles get View (only for known alliance
    /// members), Block or Unblock, and Report, and only while the local player is not banned from
    /// chat. Request and Help tiles get View only. System tiles add nothing.
    /// </summary>
    public void OnClickChatMessage()
    {
        if(data.isUser)
        {
            return;
        }

        List<SimplePopupController.NewButtonContext> contextList
            = new List<SimplePopupController.NewButtonContext>();

        switch (type)
        {
            case FactionMessageTileType.Chat:
                {
                    if(!MisaFen.Singleton<UserSuspensionManager>.Instance.PlayerBannedFromChat)
                    {
                        AllianceUserData userData = MisaFen.Singleton<AllianceManager>.Instance.GetAllianceUserData(data.UDID);
                        if (userData != null)
                            contextList.Add(base.CreateViewButtonContext());

                        //block
                        SimplePopupController.NewButtonContext context = new SimplePopupController.NewButtonContext();
                        // The label and callback are chosen from the block state at the moment the
                        // popup opens, so the same button toggles between blocking and unblocking.
                        if (MisaFen.Singleton<PlayerInfoScript>.Instance.SaveData.PlayerData.IsUserBlocked(data.UDID))
                        {
                            context.Title = LORNETIALocalization.Get("!!UNBLOCK");
                            context.OnClickCallback = OnUnblockClicked;                            
                            context.BtnColor = SimplePopupController.NewButtonContext.ButtonColor.Orange;
                        }
                        else
                        {
                            context.Title = LORNETIALocalization.Get("!!BLOCK");
                            context.OnClickCallback = OnBlockClicked;
                            context.BtnColor = SimplePopupController.NewButtonContext.ButtonColor.Red;
                        }
                        contextList.Add(context);

                        //report
                        context = new SimplePopupController.NewButtonContext();
                        context.Title = LORNETIALocalization.Get("!!REPORT");
                        context.OnClickCallback = OnReportClicked;                        
                        context.BtnColor = SimplePopupController.NewButtonContext.ButtonColor.Red;
                        contextList.Add(context);
                    }
                }                
                break;
            case FactionMessageTileType.Request:
            case FactionMessageTileType.Help:
                contextList.Add(CreateViewButtonContext());
                break;
        }

        // The list is empty for System tiles and for banned players on Chat tiles, and then no
        // popup is shown.
        if (contextList.Count > 0)
            MisaFen.Singleton<SimplePopupController>.Instance.ShowNewContext(GetButtonPosition(), contextList.ToArray());
    }

    /// <summary>
    /// Reporting also blocks the user locally before the analytics event and the server report are
    /// sent. Input stays locked until ShowReportClicked releases it half a second later.
    /// </summary>
    private void OnReportClicked()
    {
        InputLock.Lock();

        MisaFen.Singleton<PlayerInfoScript>.Instance.SaveData.PlayerData.BlockUser(data.UDID, data.username);

        string reportedUsername = data.username;
        string reportingUsername = MisaFen.Singleton<PlayerInfoScript>.Instance.SaveData.PlayerData.MultiplayerPlayerName;

        WPAnalyticsManager.Instance.TrackChatReportEvent(reportedUsername, reportingUsername, data.timeStampSubmissionMS, data.message);

        // The report names the GLOBAL channel from ChatChannelManager and passes the entry's
        // chatInfo; the op is executed without waiting on a reply here.
        TFServerOp finalOp = Multiplayer.Multiplayer.ReportChat(MisaFen.Singleton<SessionManager>.Instance.theSession, MisaFen.Singleton<ChatChannelManager>.Instance.GetChannel(ChatChannelType.GLOBAL).channelName, data.chatInfo);
        finalOp.Execute();

        StartCoroutine(ShowReportClicked());
    }

    /// <summary>
    /// Same lock and delayed-popup pattern as reporting, without the server call.
    /// </summary>
    private void OnBlockClicked()
    {
        InputLock.Lock();
        MisaFen.Singleton<PlayerInfoScript>.Instance.SaveData.PlayerData.BlockUser(data.UDID, data.username);

        StartCoroutine(ShowBlockClicked());
    }


    /// <summary>
    /// Unblocking has no input lock and no confirmation popup; the onUnblockUser event reaches
    /// OnBlockUserChanged on the matching chat tiles.
    /// </summary>
    private void OnUnblockClicked()
    {
        MisaFen.Singleton<PlayerInfoScript>.Instance.SaveData.PlayerData.UnblockUser(data.UDID);
    }

    /// <summary>
    /// Waits half a second, then unlocks only if the lock is still held, so a lock already released
    /// elsewhere is not unlocked again. Here the username goes into the message body.
    /// </summary>
    private IEnumerator ShowReportClicked()
    {
        yield return new WaitForSeconds(0.5f);

        if (InputLock.IsLocked())
        {
            InputLock.Unlock();
        }

        string title = LORNETIALocalization.Get("!!USER_BLOCK_ONREPORT_TITLE");
        string msg = string.Format(LORNETIALocalization.Get("!!USER_BLOCK_ONREPORT_MESSAGE"), data.username);
        MisaFen.Singleton<SimplePopupController>.Instance.ShowMessage(title, msg);
    }

    /// <summary>
    /// Mirrors ShowReportClicked, except that the username is formatted into the title instead of
    /// the body.
    /// </summary>
    private IEnumerator ShowBlockClicked()
    {
        yield return new WaitForSeconds(0.5f);

        if (InputLock.IsLocked())
        {
            InputLock.Unlock();
        }

        string title = string.Format(LORNETIALocalization.Get("!!USER_BLOCK_ONBLOCKED_TITLE"), data.username);
        string msg = LORNETIALocalization.Get("!!USER_BLOCK_ONBLOCKED_MESSAGE");
        Singleton<SimplePopupController>.Instance.ShowMessage(title, msg);
    }

    /// <summary>
    /// Expects chatInfo to be an AllianceHelpChat, since its click state and progress values are
    /// read below.
    /// </summary>
    private void PopulateHelp(FactionMessageTileData data)
    {
        type = FactionMessageTileType.Help;

        AllianceHelpChat tmpHelpRequest = data.chatInfo as AllianceHelpChat;

        helpUserName.text = string.Format("{0} {1}", data.username, data.RoleInBrackets);

        // The card is created once per controller, after the prefab field is replaced by the
        // FixPrefab result. When data.wrestler is null, any card from an earlier population stays
        // as it was.
        if (data.wrestler != null)
        {
            if (wrestlerTileSript == null)
            {
                wrestlerTilePrefab = MisaFen.LORNETIASingleton<MisaFen.LORNETIAPrefabManager>.Instance.FixPrefab(wrestlerTilePrefab, false) as GameObject;
                GameObject tileGO = wrestlerTileParent.InstantiateAsChild(wrestlerTilePrefab);
                wrestlerTileSript = tileGO.GetComponent<WrestlerTileScript>();
                wrestlerTileSript.TileMode = WrestlerTileMode.Default;
            }
            wrestlerTileSript.Populate(data.wrestler, false);
        }

        // Three button states. The player's own request looks disabled but keeps its scale effect,
        // so a tap still animates and OnClickHelp shows the "can't help yourself" toast. An
        // already-helped request looks the same with scaling off. Otherwise the button uses the
        // normal look.
        if(data.isFromPlayer)
        {
            if (helpButtonImage != null)
            {
                helpButtonImage.color = helpGivenOrDisabledColor;
            }

            helpButtonSSButtonScale.enabled = true;
            helpButtonBG.SetActive(false);
            helpButtonBGDisabled.SetActive(true);
        }
        else if (tmpHelpRequest.SelfClicked)
        {
            if (helpButtonImage != null)
            {
                helpButtonImage.color = helpGivenOrDisabledColor;
            }

            helpButtonSSButtonScale.enabled = false;
            helpButtonBG.SetActive(false);
            helpButtonBGDisabled.SetActive(true);
        }
        else
        {
            if (helpButtonImage != null)
            {
                helpButtonImage.color = helpNormalColor;
            }

            helpButtonSSButtonScale.enabled = true;
            helpButtonBG.SetActive(true);
            helpButtonBGDisabled.SetActive(false);
        }

        factionTokenCount.text = string.Format("{0}/{1}", 1, MisaFen.Singleton<PlayerInfoScript>.Instance.SaveData.ResourcesData.GetCurrencyAmount("FactionToken"));
        helpProgress.text = string.Format("{0}/{1}", tmpHelpRequest.ProgressCurrent, tmpHelpRequest.ProgressMax);

        if (helpProgressBar != null)
        {
            // Fill is current over max, for example 2 of 5 gives 0.4 with the label "2/5"; a max
            // of zero or less gives 0 and avoids dividing by zero.
            helpProgressBar.fillAmount = tmpHelpRequest.ProgressMax <= 0 ? 0 : (float)tmpHelpRequest.ProgressCurrent / tmpHelpRequest.ProgressMax;
        }

        if(helpInfoText != null)
        {
            string helpText = LORNETIALocalization.Get("!!HELP_REQUEST_MESSAGE_DESC");
            // Fills the name placeholder in the localized description, the same text OnClickInfo
            // shows in its tooltip.
            helpInfoText.text = helpText.Replace("<requested_user_name>", data.username);            
        }
    }


    /// <summary>
    /// Refuses the player's own request and requests already helped. A positive FactionToken
    /// balance accepts at once. At zero it looks up the conversion store entry: with a cost of 10,
    /// a hard-currency balance of 25 opens the conversion modal, while 4 opens a purchase prompt.
    /// If that store entry is missing, nothing happens.
    /// </summary>
    public void OnClickHelp()
    {
        if(data.isFromPlayer)
        {
            ToastController.ShowSimpleText("!!FACTION_HELP_CANT_HELP_YOURSELF");
            return;
        }

        string currencyToUse = "FactionToken";

        AllianceHelpChat tmpHelpRequest = data.chatInfo as AllianceHelpChat;
        if(tmpHelpRequest.SelfClicked)
        {
            ToastController.ShowSimpleText("!!FACTION_HELP_ALREADY_HELPED");
            return;
        }

        WPResourceData resourceData = Singleton<PlayerInfoScript>.Instance.SaveData.ResourcesData;
        int factionTokenAmount = resourceData.GetCurrencyAmount(currencyToUse);
        CurrencyData factionTokenCurrencyData = DataManager<CurrencyDataManager, CurrencyData>.Instance.GetData(currencyToUse);

        if (factionTokenAmount <= 0)
        {
            StoreData conversionStorData = DataManager<StoreDataManager, StoreData>.Instance.GetData("Conversion_HC_to_FactionToken_1");
            if (conversionStorData != null)
            {
                int cost = conversionStorData.CurrencyCountFrom;
                CurrencyData convertToCurrency = DataManager<CurrencyDataManager, CurrencyData>.Instance.GetData(conversionStorData.CurrencyConvertTo);
                CurrencyData convertFromCurrency = DataManager<CurrencyDataManager, CurrencyData>.Instance.GetData(conversionStorData.CurrencyConvertFrom);

                if (resourceData.HardCurrency >= cost)
                {
                    ShowHardCurrencyToFactionTokenConversion();
                }
                else if (factionTokenCurrencyData != null && convertToCurrency != null && convertFromCurrency != null)
                {
                    string title = LORNETIALocalization.Get("!!GET_FACTION_TOKEN_TITLE");

                    string body = LORNETIALocalization.Get("!!GET_FACTION_TOKEN_BODY");
                    body = body.Replace("<cost>", cost.ToString());
                    body = body.Replace("<from_currency>", convertFromCurrency.CurrencyName);
                    body = body.Replace("<to_currency>", convertToCurrency.CurrencyName);

                    string priceBtnBody = LORNETIALocalization.Get("!!CURRENCY_CASH_FACTION_TOKEN_PURCHASE");
                    priceBtnBody = priceBtnBody.Replace("<currency>", factionTokenCurrencyData.CurrencyName);

                    // Confirming this prompt goes to HardCurrencyPurchaseConfirmCallback, which
                    // converts and then accepts the help in one flow.
                    Singleton<SimplePopupController>.Instance.ShowHardCurrencyPurchasePrompt(
                        body,
                        priceBtnBody,
                        cost,
                        new SimplePopupController.PopupButtonCallback(HardCurrencyPurchaseConfirmCallback),
                        true,
                        title,
                        new WPAnalyticsManager.ProposalContext(WPAnalyticsManager.ProposalLocationType.roster,
                            "revive"));
                }
            }
        }
        else
        {
            AcceptHelpWithfactionToken();
        }
    }

    /// <summary>
    /// The store entry is passed as both the item and the callback parameter, so
    /// FactionTokenConvertConfirmModalCallback receives it as its param.
    /// </summary>
    private void ShowHardCurrencyToFactionTokenConversion()
    {
        StoreData storeData = DataManager<StoreDataManager, StoreData>.Instance.GetData("Conversion_HC_to_FactionToken_1");
        if (storeData != null)
        {
            StoreConfirmModals.ShowConversionItemConfirmModal(new System.Action<bool, object>(FactionTokenConvertConfirmModalCallback), storeData, storeData);
        }
    }

    /// <summary>
    /// Skips the modal and behaves as if the conversion had been confirmed.
    /// </summary>
    private void HardCurrencyPurchaseConfirmCallback()
    {
        StoreData storeData = DataManager<StoreDataManager, StoreData>.Instance.GetData("Conversion_HC_to_FactionToken_1");
        if (storeData != null)
        {
            FactionTokenConvertConfirmModalCallback(true, storeData);
        }
    }

    /// <summary>
    /// BlockTillMessage is registered before Execute, so the wait for ACCEPT_HEAL_SENT is in place
    /// when the op runs. The analytics, the two heal achievements (each passed 1) and the save are
    /// issued in this same call, not from a reply callback.
    /// </summary>
    private void AcceptHelpWithfactionToken()
    {
        AllianceHelpChat tmpHelpRequest = data.chatInfo as AllianceHelpChat;

        TFServerOp finalOp = Multiplayer.Multiplayer.AcceptHealRequest(MisaFen.Singleton<SessionManager>.Instance.theSession, tmpHelpRequest.UDID, tmpHelpRequest.WrestlerId);
        MisaFen.Singleton<ICMultiplayer>.Instance.BlockTillMessage(ICMPMessageType.ACCEPT_HEAL_SENT, null, finalOp);
        finalOp.Execute();

        WPAnalyticsManager.Instance.TrackAllianceHelpData("Help Sent", tmpHelpRequest.WrestlerId, tmpHelpRequest.WrestlerName);
        var gameAchievementDataManager = DataManager<GameAchievementDataDataManager, GameAchievementData>.Instance;
        gameAchievementDataManager.SetAchievement(AchievementConditionType.Heal_Help, 1);
        gameAchievementDataManager.SetAchievement(AchievementConditionType.Daily_Heal_Help, 1);
        MisaFen.Singleton<PlayerInfoScript>.Instance.SaveWP();
    }

    /// <summary>
    /// Both callers pass the conversion StoreData as param. A declined modal does nothing, and a
    /// confirmed one starts the currency conversion by the entry's ID.
    /// </summary>
    private void FactionTokenConvertConfirmModalCallback(bool confirmed, object param)
    {
        if (confirmed)
        {
            StoreData data = param as StoreData;
            string id = data.ID;
            if (data != null)
            {
                MisaFen.Singleton<CurrencyManager>.Instance.ConvertCurrency(id, CurrencyConversionCallBack);
            }
            else
            {
                MisaFen.Singleton<SimplePopupController>.Instance.ShowMessage(LORNETIALocalization.Get("!!PURCHASE_NO_PRODUCTS_TITLE"), LORNETIALocalization.Get("!!PURCHASE_NO_PRODUCTS_BODY"));
            }
        }
    }

    /// <summary>
    /// A failed conversion returns silently. A successful one goes straight into accepting the
    /// help, so the conversion and the help complete from a single tap.
    /// </summary>
    private void CurrencyConversionCallBack(bool _success, Dictionary<string, object> _dict)
    {
        if (!_success)
        {
            return;
        }

        AcceptHelpWithfactionToken();
    }

    /// <summary>
    /// Accept and Reject are enabled only when the applicant's UDID resolves to alliance user data,
    /// the player's alliance has a real name, and a permission record exists whose MemberAccept is
    /// true. Otherwise both buttons and labels are greyed out and made non-interactable.
    /// </summary>
    void PopulateRequest(FactionMessageTileData data)
    {
        type = FactionMessageTileType.Request;

        message.text = data.message;
        message.color = GetMessageColor(data);

        MessageButton.interactable = !data.isUser;
        ButtonScale.enabled = !data.isUser;

        userName.text = data.username;

        if (YesButtonLabel != null)
            YesButtonLabel.text = LORNETIALocalization.Get("!!ACCEPT");

        if (NoButtonLabel != null)
            NoButtonLabel.text = LORNETIALocalization.Get("!!REJECT");


        bool canInvite = false;


        AllianceUserData userData = MisaFen.Singleton<AllianceManager>.Instance.GetAllianceUserData(data.UDID);
        if (userData != null)
        {
            if (MisaFen.Singleton<AllianceManager>.Instance.PlayerAlliance.hasRealAllianceName())
            {
                // The permission is looked up from the userData found for data.UDID, together with
                // the player's alliance.
                FactionPermissionData factionRole = FactionPermissionsDataManager.GetFactionPermission(userData, MisaFen.Singleton<AllianceManager>.Instance.PlayerAlliance);
                if (factionRole != null)
                    canInvite = factionRole.MemberAccept;
            }
        }


        if (YesButton != null)
        {
            YesButton.interactable = canInvite;
            // Unity's GetComponentInChildren checks the button's own object first, so this usually
            // tints the button's own background image.
            Image img = YesButton.GetComponentInChildren(typeof(Image)) as Image;
            if (img != null)
                img.color = canInvite ? Color.white : Color.grey;
        }

        if (NoButton != null)
        {
            NoButton.interactable = canInvite;
            Image img = NoButton.GetComponentInChildren(typeof(Image)) as Image;
            if (img != null)
                img.color = canInvite ? Color.white : Color.grey;
        }

        if (YesButtonLabel != null)
            YesButtonLabel.color = canInvite ? Color.white : Color.grey;
        if (NoButtonLabel != null)
            NoButtonLabel.color = canInvite ? Color.white : Color.grey;
    }


    /// <summary>
    /// Only the player's own help request opens the roster screen for its wrestler, passed under
    /// the "wrestler" key, and the background is darkened with 0.5.
    /// </summary>
    public void OnClickWrestler()
    {
        if (!data.isFromPlayer)
            return;

        UIScreen.ScreenInfo screenInfo = new UIScreen.ScreenInfo();
        screenInfo.Add("wrestler", data.wrestler);
        MisaFen.Singleton<UIManager>.Instance.QueuePush("frontEnd_roster_ss", screenInfo);
        MisaFen.Singleton<GlobalBGScreenFadeController>.Instance.DarkenPanel(null, 0.5f);
    }



    /// <summary>
    /// Null until the first help population creates the card, and reused after that.
    /// </summary>
    WrestlerTileScript wrestlerTileSript;

    /// <summary>
    /// Does nothing for entries from the player. It approves the applicant's UDID into the player's
    /// alliance, registering the wait for APPROVE_INVITE_TO_ALLIANCE_SENT before the op executes.
    /// </summary>
    public void OnClickAccept()
    {
        if (!data.isFromPlayer)
        {
            TFServerOp finalOp = Multiplayer.Multiplayer.ApproveAllianceApplication(MisaFen.Singleton<SessionManager>.Instance.theSession, MisaFen.Singleton<AllianceManager>.Instance.PlayerAlliance.ID, data.UDID);
            MisaFen.Singleton<ICMultiplayer>.Instance.BlockTillMessage(ICMPMessageType.APPROVE_INVITE_TO_ALLIANCE_SENT, null, finalOp);
            finalOp.Execute();
        }
    }

    /// <summary>
    /// Same guard and ordering as OnClickAccept, waiting for REJECT_INVITE_TO_ALLIANCE_SENT
    /// instead.
    /// </summary>
    public void OnClickReject()
    {
        if (!data.isFromPlayer)
        {
            TFServerOp finalOp = Multiplayer.Multiplayer.RejectAllianceApplication(MisaFen.Singleton<SessionManager>.Instance.theSession, MisaFen.Singleton<AllianceManager>.Instance.PlayerAlliance.ID, data.UDID);
            MisaFen.Singleton<ICMultiplayer>.Instance.BlockTillMessage(ICMPMessageType.REJECT_INVITE_TO_ALLIANCE_SENT, null, finalOp);
            finalOp.Execute();
        }
    }

    /// <summary>
    /// Rebuilds the same description PopulateHelp writes and shows it as a tooltip anchored at
    /// toolTipRoot with the serialized config.
    /// </summary>
    public void OnClickInfo()
    {
        string helpText = LORNETIALocalization.Get("!!HELP_REQUEST_MESSAGE_DESC");
        helpText = helpText.Replace("<requested_user_name>", data.username);

        MisaFen.Singleton<UIToolTipController>.Instance.Show(toolTipRoot, toolTipConfig, helpText, -1);
    }


}
