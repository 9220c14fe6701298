/*
 * Shows one faction's details screen. It receives an AllianceData through the screen info at push
 * time and builds a faction tile, the level and XP readouts, the feud trophy art and boost text,
 * the recruitment label and a roster, then chooses which action panels the viewing player sees.
 * Buttons and popups lead to server operations (join, request to join, edit the recruiting
 * message, mass message, leave); each is built as a TFServerOp, registered with
 * ICMultiplayer.BlockTillMessage and then executed. Results come back through ICMultiplayer events
 * subscribed in Setup and removed in OnDestroy, which show popups, refresh member tiles or call
 * Populate again. When the shown faction is the player's own, a coroutine re-requests the player's
 * alliance on a timer. A bMenuActive flag, cleared by the edit and quit actions, blocks edit, mass
 * message and quit while off, and is set again on focus, on a cancelled quit and in the leave and
 * transfer callbacks.
 */
using EnhancedUI.EnhancedScroller;
using MisaFen;
using Multiplayer;
using System;
using System.Collections;
using System.Collections.Generic;
using TMPro;
using UnityEngine;
using UnityEngine.UI;

/// <summary>
/// A UIScreen subclass that the screen system drives through its Setup, PushRoutine, PopRoutine,
/// OnFocus and OnLostFocus overrides.
/// </summary>
public class FactionDetailsController : UIScreen
{
    public const string prefabName = "frontEnd_allianceDetail";        // prefab to load in this controller

    /// <summary>
    /// Key under which the pushing screen stores the AllianceData in ScreenInfo. PushRoutine reads
    /// it, and OnClickPerks writes the current Alliance under the same key for the perks screen.
    /// </summary>
    public const string infoKey_Faction = "faction";

    [Header("Faction Details")]
    [SerializeField] protected GameObject   factionTile_Prefab;
    /// <summary>
    /// This root holds a single instance of factionTile_Prefab, because Populate destroys its
    /// children before it instantiates a fresh one.
    /// </summary>
    [SerializeField] private   Transform    factionTile_Root;

    [SerializeField] private LORNETIATextMeshProUGUI currentLevel;
    [SerializeField] private LORNETIATextMeshProUGUI nextLevel;
    [SerializeField] private LORNETIATextMeshProUGUI factionType;
    [SerializeField] private LORNETIATextMeshProUGUI xpProgress;
    /// <summary>
    /// Drawn as a bar by scaling its local Y by the XP fraction, so the image's pivot decides which
    /// end the bar grows from.
    /// </summary>
    [SerializeField] private Image xpProgressImage;
    [SerializeField] private LORNETIATextMeshProUGUI statInfluence;
    [SerializeField] private LORNETIATextMeshProUGUI statTeamwork;

    /// <summary>
    /// buttonParent is shown only when the viewed faction has the player's faction name; it is
    /// hidden on every other page and whenever the player has no faction.
    /// </summary>
    [SerializeField] protected GameObject buttonParent;

    /// <summary>
    /// Both buttons are hidden at the start of every UpdateButtonsByPlayerPermission call and are
    /// switched on only from the player's own permissions or role.
    /// </summary>
    [SerializeField] protected GameObject goEditButton;
    [SerializeField] protected GameObject goMassMessageButton;
    /// <summary>
    /// Hidden in Setup when the faction wars flag is off. Populate later sets it from the faction
    /// home screen's feud tray whenever that screen exists.
    /// </summary>
    [SerializeField] protected GameObject goFeudButton;

    [SerializeField] private LORNETIATextMeshProUGUI recruitingMessage;
    /// <summary>
    /// Made interactable only for members whose permissions include EditFactionDetails.
    /// </summary>
    [SerializeField] protected Button recruitingMessageButton;

    /// <summary>
    /// These three panels show only while the player has no faction, one per recruitment status.
    /// </summary>
    [SerializeField] protected GameObject joinParent;
    [SerializeField] protected GameObject requestParent;
    [SerializeField] protected GameObject closedParent;
    [SerializeField] protected GameObject searchParent;
    /// <summary>
    /// Its label and interactable state come from UpdateJoinRequestButton.
    /// </summary>
    [SerializeField] private   Button requestButton;
    /// <summary>
    /// These spacers are switched on together with the trophy, so the closed and search layouts
    /// leave room for it.
    /// </summary>
    [SerializeField] private GameObject TrophySpacerClosed;
    [SerializeField] private GameObject TrophySpacerSearch;

    [SerializeField] private GameObject FreudTrophyObject;
    [SerializeField] private Image[] FreudTrophyImage;
    [SerializeField] private LORNETIATextMeshProUGUI TrophyHelpText;
    /// <summary>
    /// Built boost text for the trophy tooltip. OnClickInfo does nothing while it is null or empty.
    /// </summary>
    private string trophyHelpString;
    /// <summary>
    /// Moved to the last sibling position at the end of each Populate.
    /// </summary>
    [SerializeField] private GameObject overlapFaxFrame;

    [SerializeField] private UIToolTipController.Config toolTipConfig;
    [SerializeField] private GameObject toolTipRoot;

    [Header("Faction Members")]
    [SerializeField] private FactionRosterController rosterController;

    // -------------------------------------------------------------------------
    public AllianceData Alliance { get; private set; }
    /// <summary>
    /// Copy of Alliance.ID taken in Populate. Join, apply, request-state checks and the update
    /// filter use it, and it stays valid when UpdateFactioninfo swaps Alliance for the manager's
    /// object of the same faction.
    /// </summary>
    private string        allianceID;

    /// <summary>
    /// Null if the instantiated prefab has no FactionTileController; UpdateFactioninfo then skips
    /// its tile updates.
    /// </summary>
    private FactionTileController factionTile;
    private FactionTileData       factionTileData;

    /// <summary>
    /// Read and cleared by OnLeaderResigned. While it is true, an ownership transfer event makes
    /// that method send a plain leave for the player.
    /// </summary>
    private bool leaderQuittingAlliance;
    /// <summary>
    /// Gate for the edit, mass message and quit actions; it starts open.
    /// </summary>
    private bool bMenuActive = true;
    /// <summary>
    /// Handle of the running PlayerFactionDataRefreshCoRoutine, so that Populate can stop it before
    /// it starts another one. It stays null until the first populate of the player's own faction.
    /// </summary>
    private Coroutine playerFactionRefreshRoutine;

    // -------------------------------------------------------------------------
    public override void Setup()
    {
        // we need to know when our player joins an alliance or if the alliance we want to join accepts us into it
        ICMultiplayer.Instance.onProcessPlayerAlliance   += OnProcessPlayerAlliance;
        // Setup pairs with OnDestroy: each handler added here is removed there. Any change to this
        // list must be made in both places, or a destroyed screen keeps receiving network events.
        ICMultiplayer.Instance.onProcessUpdateAllianceData += OnProcessUpdateAllianceData;

        ICMultiplayer.Instance.onProcessTransferOwnership  += OnProcessTransferOwnership;
        ICMultiplayer.Instance.onProcessSetMemberRankV2    += onProcessSetMemberRankV2;
        ICMultiplayer.Instance.onProcessRemoveAllianceMember += OnFactionMemberRemove;

        // we only need to refresh if we are already looked at this alliance details page
        ICMultiplayer.Instance.onProcessAddAllianceMember  += OnFactionMemberAdd;

        // we need to know when our player becomes a member of the alliance the
        // leader just accepted
        ICMultiplayer.Instance.onProcessAllianceJoinRequestAccepted += onProcessAllianceJoinRequestAccepted;

        // The null check allows layouts that have no feud button.
        if (goFeudButton != null && !UIManager.Instance.FactionWars_r14_Active)
        {
            goFeudButton.SetActive(false);
        }
    }

    // -------------------------------------------------------------------------
    private void OnDestroy()
    {
        // Skips the unsubscribe when no ICMultiplayer instance exists, so destroying the screen
        // never reaches for a missing singleton.
        if (ICMultiplayer.HasInstance)
        {
            ICMultiplayer.Instance.onProcessPlayerAlliance   -= OnProcessPlayerAlliance;
            ICMultiplayer.Instance.onProcessUpdateAllianceData -= OnProcessUpdateAllianceData;

            ICMultiplayer.Instance.onProcessTransferOwnership  -= OnProcessTransferOwnership;
            ICMultiplayer.Instance.onProcessSetMemberRankV2    -= onProcessSetMemberRankV2;
            ICMultiplayer.Instance.onProcessRemoveAllianceMember -= OnFactionMemberRemove;

            ICMultiplayer.Instance.onProcessAddAllianceMember  -= OnFactionMemberAdd;

            ICMultiplayer.Instance.onProcessAllianceJoinRequestAccepted -= onProcessAllianceJoinRequestAccepted;
        }
    }

    // -------------------------------------------------------------------------
    protected virtual void Populate(AllianceData _data)
    {
        // Populate runs from PushRoutine and again from OnProcessUpdateAllianceData. Each step
        // therefore overwrites what an earlier call showed instead of adding to it.
        Alliance = _data;
        allianceID = Alliance.ID;

        // Clearing first keeps exactly one tile under the root across repeated Populate calls.
        factionTile_Root.DestroyAllChildren();
        GameObject go = factionTile_Root.InstantiateAsChild(factionTile_Prefab);
        factionTile = go.GetComponent<FactionTileController>();

        factionTileData = new FactionTileData(_data);

        if (factionTile != null)
        {
            factionTile.Populate(factionTileData);
        }

        // set alliance recruitment message
        recruitingMessage.text = Alliance.Description;

        // fill in levels
        currentLevel.text = _data.Level.ToString();
        // The next level label is the current level plus one; for example, level 7 shows 7 and 8.
        nextLevel.text = (_data.Level + 1).ToString();
        xpProgress.text = DataManager<FactionPerksDataManager, FactionPerkDataItem>.Instance.GetFactionExpStrings(_data.XP, _data.XPtoNext);

        // The perk data manager computes the fraction from XP and XPtoNext, and it becomes the bar
        // image's Y scale.
        xpProgressImage.transform.SetLocalScaleY(DataManager<FactionPerksDataManager, FactionPerkDataItem>.Instance.GetFactionExpPercent(_data.XP, _data.XPtoNext));

        // start off by turning off this
        TrophySpacerClosed.SetActive(false);
        // The spacers are reset to off on every call and turned back on below only when trophy art
        // is found, so they don't carry over from a previously shown faction.
        TrophySpacerSearch.SetActive(false);

        //
        // Faction Feud Trophy Stuff
        //
        string tHolder = Alliance.FactionFeudTrophy;
        // A null or empty FactionFeudTrophy means no trophy. In that case the art, spacers,
        // padding and help text are all left untouched.
        if (!string.IsNullOrEmpty(tHolder))
        {
           string trophyArt = String.Empty;

            List<FactionFeudTrophyData> trophyData = DataManager<FactionFeudTrophyDataManager, FactionFeudTrophyData>.Instance.GetDatabase();
            // This is a linear scan with no break, so if several entries share the ID, the last
            // one's art wins. No match leaves trophyArt empty, which skips the image block.
            foreach (FactionFeudTrophyData fftd in trophyData)
            {
                if (fftd.ID == tHolder)
                {
                   trophyArt = fftd.trophyArt;
                }
            }

            // Art is loaded into every non-null image slot. The trophy object, both spacers and
            // the roster padding are switched on only when art was found and at least one slot
            // exists.
            if (FreudTrophyImage.Length > 0 && !String.IsNullOrEmpty(trophyArt))
            {
                for (int i= 0; i< FreudTrophyImage.Length; i++ )
                {
                    if (FreudTrophyImage[i] != null)
                    {
                        LORNETIAResourceManager.Instance.LoadOnDemandLooseTextureToImage(trophyArt, FreudTrophyImage[i]);
                    }
                }
                FreudTrophyObject.SetActive(true);
                TrophySpacerClosed.SetActive(true);
                TrophySpacerSearch.SetActive(true);

                // Adds 50 units of bottom padding to the member list so the trophy sits below its
                // last rows.
                SetMemberListBottomPadding(50);
            }
            // Trophy Power Boost Text
            {
               // The boost IDs come from the trophy's trophyBoost value turned into a string. They
               // are looked up again by trophy ID through GetData, not taken from the entry found
               // by the scan.
               string tempMath = DataManager<FactionFeudTrophyDataManager, FactionFeudTrophyData>.Instance.GetData(
                   Alliance.FactionFeudTrophy).trophyBoost.ToString();

                string statString = LORNETIALocalization.Get("!!FF_TROPHY_GIVES_BOOST");

                if (!String.IsNullOrEmpty(tempMath))
                {
                   // Splits on both ',' and ';'. The first name follows a line break, middle names
                   // follow ', ', and the last follows ' & ' and then gets '!'. For example,
                   // 'a,b;c' gives prefix, newline, A, B & C!. A single ID 'a' gives prefix,
                   // newline, A!, because index 0 takes the first branch and is also the last.
                   string[] tempStrings = tempMath.Split(new string[] {",", ";"}, StringSplitOptions.None);

                   for (int i=0; i< tempStrings.Length; i++)
                   {
                        if (i == 0)
                        {
                           statString += "\n";
                        }
                        else if (i == tempStrings.Length - 1)
                        {
                           statString += " & ";
                        }
                        else
                        {
                           statString += ", ";
                        }
                        // Each ID is turned into a boost name by BoostController, and that name is
                        // then localized.
                        statString += LORNETIALocalization.Get(BoostController.Instance.GetBoostNameByID(tempStrings[i]));

                        if (i == tempStrings.Length - 1)
                        {
                           statString += "!";
                        }
                    }
                }

                if (TrophyHelpText != null)
                {
                    TrophyHelpText.text = statString;
                }
                // Stored even when TrophyHelpText is absent, so OnClickInfo can still show it as a
                // tooltip.
                trophyHelpString = statString;
            }
        }

        // update Recruitment Type
        // the alliance data model only has these 3 currently, but just in case we add more
        // this can be expanded
        switch (_data.RecruitmentStatus)
        {
            // Matching is exact and case-sensitive. Any other status leaves factionType showing
            // whatever an earlier Populate wrote.
            case ("open"):
                factionType.text = LORNETIALocalization.Get("!!FACTION_RECRUITMENT_OPEN");
                break;

            case ("closed"):
                factionType.text = LORNETIALocalization.Get("!!FACTION_RECRUITMENT_CLOSED");
                break;

            case ("request_only"):
                factionType.text = LORNETIALocalization.Get("!!FACTION_RECRUITMENT_REQUEST_ONLY");
                break;
        } // end switch

        // update buttons
        if ( AllianceManager.Instance.PlayerAlliance.hasRealAllianceName() ) // checking this way to mirror code from persons before me :(
        {
            // Own-faction panels are chosen by alliance name here, while isMyFaction below uses
            // the alliance ID.
            if (AllianceManager.Instance.PlayerAlliance.Name == Alliance.Name)
            {
                buttonParent.SetActive( true );
                searchParent.SetActive( true );
            }
            else
            {
                buttonParent.SetActive( false );
                searchParent.SetActive( false );
            }
            // A player who is already in a faction never sees the join, request or closed panels,
            // even on another faction's page.
            joinParent.SetActive( false );
            requestParent.SetActive( false );
            closedParent.SetActive( false );
        }
        else
        {
            buttonParent.SetActive( false );
            // Without a faction, one of the three panels shows for each known status, and none
            // shows for any other status.
            joinParent.SetActive( (Alliance.RecruitmentStatus == "open") );
            requestParent.SetActive( (Alliance.RecruitmentStatus == "request_only") );
            closedParent.SetActive( (Alliance.RecruitmentStatus == "closed") );
            searchParent.SetActive( false );
            // Only this branch refreshes the request button, because only it can show
            // requestParent.
            UpdateJoinRequestButton();
            // The recruiting message's parent is forced visible here; the in-faction branch leaves
            // its visibility as it was.
            recruitingMessage.transform.parent.gameObject.SetActive(true);
        }

        bool isMyFaction = (AllianceManager.Instance.PlayerAlliance.hasRealAllianceName()
            && Alliance.ID == AllianceManager.Instance.PlayerAlliance.ID);

        // keep fresh alliance data here if the player is in this alliance
        if (isMyFaction)
        {
            float delay = 0;

            if (!AllianceManager.Instance.IsPlayerFactionDataUpdateRequired())
            {
                TimeSpan tDelta = AllianceManager.Instance.GetPlayerFactionDataUpdateDelta();
                // While the cached data is still fresh, the first fetch waits out the rest of the
                // online window, and the cached roster is shown now. For example, DurationAsOnline
                // 5 with data 120 s old gives 5*60-120 = 180 s.
                delay = (float) (MiscParams.DurationAsOnline * 60 - tDelta.TotalSeconds);
                RefreshMemberList();
            }
            else
            {
                // With stale data, only the buttons are updated here. The coroutine starts with
                // zero wait, so a fetch goes out as soon as ICMultiplayer is not blocked.
                UpdateButtonsByPlayerPermission();
            }

            // Any earlier refresh loop is stopped before a new one starts, since this screen calls
            // Populate again whenever the player's alliance data updates.
            if (playerFactionRefreshRoutine != null)
            {
                StopCoroutine(playerFactionRefreshRoutine);
            }
            playerFactionRefreshRoutine = StartCoroutine(PlayerFactionDataRefreshCoRoutine(delay));
        }
        else
        {
            // Other factions are drawn once from the passed data, with no timed refresh.
            RefreshMemberList();
        }

        // When the faction home screen exists, the feud button follows its tray. It is hidden only
        // if a tray exists and is inactive in the hierarchy, and shown otherwise, including when
        // the tray is null. This can show the button even after Setup hid it.
        FactionHomeController fhc = UIManager.Instance.TryGetScreen<FactionHomeController>();
        if (fhc != null && goFeudButton != null)
        {
            if (fhc.FactionFeudTray != null && !fhc.FactionFeudTray.gameObject.activeInHierarchy)
            {
                goFeudButton.SetActive(false);
            }
            else
            {
                goFeudButton.SetActive(true);
            }
        }

        // lame code, but this will make sure the overlap page will alway show up on top when you change screens
        if ( overlapFaxFrame != null ) 
        {
            // A sibling index equal to childCount places the frame after all its siblings, and in
            // Unity UI later siblings draw on top.
            overlapFaxFrame.transform.SetSiblingIndex( overlapFaxFrame.transform.parent.childCount );
        }
    } // end Populate

    // -------------------------------------------------------------------------
    private IEnumerator PlayerFactionDataRefreshCoRoutine(float _init_wait)
    {
        // A zero or negative wait, meaning the data is already past its window, starts fetching at
        // once.
        if (_init_wait > 0)
        {
            yield return new WaitForSeconds(_init_wait);
        }
        
        // Runs until Populate stops it, or until Unity stops this object's coroutines when it is
        // disabled or destroyed.
        while (true)
        {
            // Waits out any other blocking operation one frame at a time, so this request is never
            // issued while ICMultiplayer reports itself blocked.
            while (ICMultiplayer.Instance.IsBlocked())
            {
                yield return null;
            }

            TFServerOp op = Multiplayer.Multiplayer.GetPlayerAlliance(SessionManager.Instance.theSession);
            // Like every op on this screen, it is registered with BlockTillMessage for its reply
            // type before Execute is called.
            ICMultiplayer.Instance.BlockTillMessage(ICMPMessageType.GET_PLAYER_ALLIANCE, null, op);
            op.Execute();

            // The cycle length is read again from AllianceManager on each pass.
            yield return new WaitForSeconds(AllianceManager.Instance.PlayerFactionUpdateCycle());
        }
    }

    // -------------------------------------------------------------------------
    public void RefreshMemberList()
    {
        // The roster is optional; button state is updated either way.
        if ( rosterController != null )
        {
            rosterController.refreshRosterList( Alliance );
        }
        UpdateButtonsByPlayerPermission();
    } // end RefreshMemberList

    // -------------------------------------------------------------------------
    public void OnClickPerks()
    {
        // Passes the whole current Alliance to the perks screen under the same key this screen
        // reads.
        UIScreen.ScreenInfo info = new UIScreen.ScreenInfo();
        info.Add(infoKey_Faction, Alliance);

        UIManager.Instance.QueuePush("frontEnd_faction_perks", info);
    }

    // -------------------------------------------------------------------------
    public void OnClickJoin()
    {
        // Joins by the cached allianceID. The callback only records analytics; the join popups are
        // shown by OnProcessPlayerAlliance.
        TFServerOp op = Multiplayer.Multiplayer.JoinAlliance(SessionManager.Instance.theSession, allianceID, OnJoinAllianceCallBack);
        ICMultiplayer.Instance.BlockTillMessage(ICMPMessageType.JOIN_ALLIANCE, null, op);
        op.Execute();
    }

    // -------------------------------------------------------------------------
    private void OnJoinAllianceCallBack(bool success, Dictionary<string, System.Object> dict)
    {
        // Tracked whether or not success is true.
        WPAnalyticsManager.Instance.TrackAllianceDataV2("Join");
    }

    // -------------------------------------------------------------------------
    public void OnClickRequest()
    {
        // The field is cleared first so an earlier entry doesn't reappear. The config passes a 140
        // limit and a localized default text.
        SimplePopupController.Instance.InputField.text = string.Empty;
        SimplePopupController.Instance.ShowInput(
            LORNETIALocalization.Get("!!FACTION_JOIN_REQUEST_TITLE")
        ,   RequestEntryDoneCallback
        ,   null
        ,   SimplePopupController.PopupPriority.Normal
        ,   LORNETIALocalization.Get("!!CHAT_SEND")
        ,   null
        ,   new SimplePopupController.InputFieldConfig(140, LORNETIALocalization.Get("!!FACTION_REQUEST_DEFAULT_TEXT"))
        );
    }

    // -------------------------------------------------------------------------
    private void RequestEntryDoneCallback()
    {
        string requestMessage = SimplePopupController.Instance.GetInputValue();
        // Empty or whitespace-only input reopens the prompt once the closing popup has finished
        // hiding.
        if (string.IsNullOrEmpty(requestMessage.Trim()))
        {
            StartCoroutine(ShowRequestAfterDelay());
            return;
        }
        else if (DataManager<ProfanityFilterDataManager, ProfanityFilterData>.Instance != null && DataManager<ProfanityFilterDataManager, ProfanityFilterData>.Instance.ContainsProfanity(requestMessage))
        {
            // Profanity rejects the request outright, whereas the recruiting and mass messages are
            // masked instead. The player sees a warning and then the prompt again. The check is
            // skipped when the filter manager is missing.
            StartCoroutine(ShowProfanityWarningAfterDelay());
            return;
        }
        else
        {
            // On success, the request is recorded in the player's save data for this allianceID
            // and the screen closes. On failure, this delegate does nothing.
            TFServerOp op = Multiplayer.Multiplayer.ApplyToAlliance(SessionManager.Instance.theSession, allianceID, requestMessage,
            delegate (bool success, Dictionary<string, System.Object> dict)
            {
                if (success)
                {
                    WPAnalyticsManager.Instance.TrackAllianceDataV2("Invite Sent");
                    ToastController.ShowSimpleText("!!FACTION_JOIN_REQUEST_SENT");
                    PlayerInfoScript.Instance.SaveData.PlayerData.SaveJoinRequest(allianceID);
                    CloseScreen();
                }
            });

            ICMultiplayer.Instance.BlockTillMessage(ICMPMessageType.APPLY_TO_ALLIANCE_SENT, null, op);
            op.Execute();
        }
    }

    // -------------------------------------------------------------------------
    public void OnClickSearch()
    {
        // Pushes the search screen with no info.
        UIManager.Instance.QueuePush("frontEnd_allianceSearch", null);
    } // end OnClickSearch

    // -------------------------------------------------------------------------
    /// <summary>
    /// Button callback to go to the Faction feud hub if it is on. This goes
    /// straight to the feud.
    /// </summary>
    public void onClickGoToFeud()
    {
        FactionFeudManager.Instance.UnifiedUpdate(FactionFeudManager.UnifiedUpdateCallbackFlag.Routing_FeudHub);
    } // end onClickGoToFeud

    // -------------------------------------------------------------------------
    private IEnumerator ShowProfanityWarningAfterDelay()
    {
        //Delay otherwise popup will show and then instantly hide
        while (SimplePopupController.Instance.popupFrame.hidePopupTween.AnyTweenPlaying())
        {
            yield return null;
        }

        string title = LORNETIALocalization.Get("!!FACTION_JOIN_REQUEST_INVALID_TITLE");
        string body  = LORNETIALocalization.Get("!!FACTION_JOIN_REQUEST_INVALID_BODY");
        // The error sound plays with the warning. Dismissing the warning restarts the request
        // prompt through ShowRequestAfterDelay, which waits for the hide tween again.
        LORNETIASoundPlayer.Instance.PlayErrorSound();
        SimplePopupController.Instance.ShowMessage(
            title
        ,   body
        ,   delegate
            {
                StartCoroutine(ShowRequestAfterDelay());
            }
        );
    }

    // -------------------------------------------------------------------------
    private IEnumerator ShowRequestAfterDelay()
    {
        //Delay otherwise popup will show and then instantly hide
        while (SimplePopupController.Instance.popupFrame.hidePopupTween.AnyTweenPlaying())
        {
            yield return null;
        }

        // Reopens from scratch: OnClickRequest clears the input field, so the rejected text is not
        // kept.
        OnClickRequest();
    }

    // -------------------------------------------------------------------------
    public void OnClickEditRecruitingMessage()
    {
        // The input starts with the current Description. This action has no bMenuActive check.
        SimplePopupController.Instance.ShowInput(
            LORNETIALocalization.Get("!!FACTION_RECRUITING_MESSAGE")
        ,   EditRecruitingMessageDoneCallback
        ,   null
        ,   SimplePopupController.PopupPriority.Normal
        ,   LORNETIALocalization.Get("!!BUTTON_CONFIRM")
        ,   null
        ,   new SimplePopupController.InputFieldConfig(140, Alliance.Description)
        );
    }

    // -------------------------------------------------------------------------
    private void EditRecruitingMessageDoneCallback()
    {
        string rMessage = SimplePopupController.Instance.GetInputValue();

        if (DataManager<ProfanityFilterDataManager, ProfanityFilterData>.Instance != null)
        {
            // Profanity is masked by ReplaceProfanity rather than rejected, and an empty message
            // is still sent.
            rMessage = DataManager<ProfanityFilterDataManager, ProfanityFilterData>.Instance.ReplaceProfanity(rMessage);
        }

        // Sent for the player's own alliance ID, not the cached allianceID.
        TFServerOp op = Multiplayer.Multiplayer.SetAllianceDescription(
            SessionManager.Instance.theSession,
            AllianceManager.Instance.PlayerAlliance.ID,
            rMessage);

        // The reply type is UPDATE_ALLIANCE_DATA; OnProcessUpdateAllianceData redraws the screen
        // when that event fires for this faction.
        ICMultiplayer.Instance.BlockTillMessage(ICMPMessageType.UPDATE_ALLIANCE_DATA, null, op);
        op.Execute();

        WPAnalyticsManager.Instance.TrackAllianceAttributeDataV2("edit_recruiting _message");
    }

    // -------------------------------------------------------------------------
    public void OnClickEdit()
    {
        // Edit works once until bMenuActive is set again. On this path that happens in OnFocus.
        if (!bMenuActive)
        {
            return;
        }

        bMenuActive = false;

        // Pushes the create screen with an empty ScreenInfo.
        UIScreen.ScreenInfo info = new ScreenInfo();

        UIManager.Instance.QueuePush("frontEnd_allianceCreate", info);
    }

    // -------------------------------------------------------------------------
    public void OnClickMassMessage()
    {
        // Checks bMenuActive but doesn't clear it, so repeated taps can reopen the popup.
        if (!bMenuActive)
        {
            return;
        }

        // Both fields are cleared. The primary field (20 characters) is the title and the
        // secondary field (420 characters) is the body, as EditMassMessageDoneCallback reads them
        // back.
        SimplePopupController.Instance.InputField.text = string.Empty;
        SimplePopupController.Instance.SecondaryInputField.text = string.Empty;
        SimplePopupController.Instance.ShowInput(
            LORNETIALocalization.Get("!!FACTION_MASS_MESSAGING_TITLE")
        ,   EditMassMessageDoneCallback
        ,   null
        ,   SimplePopupController.PopupPriority.Normal
        ,   LORNETIALocalization.Get("!!CHAT_SEND")
        ,   null
        ,   new SimplePopupController.InputFieldConfig(420, string.Empty)
        ,   new SimplePopupController.InputFieldConfig(20, string.Empty)
        ,   LORNETIALocalization.Get("!!FACTION_MASS_MESSAGE_ENTER_BODY")
        ,   LORNETIALocalization.Get("!!FACTION_MASS_MESSAGE_ENTER_TITLE")
        );
    }

    // -------------------------------------------------------------------------
    private void EditMassMessageDoneCallback()
    {
        string rMessage = SimplePopupController.Instance.GetSecondaryInputValue();
        string rMessageTitle = SimplePopupController.Instance.GetInputValue();
        // Title and body are masked only when the filter manager exists.
        if (DataManager<ProfanityFilterDataManager, ProfanityFilterData>.Instance != null)
        {
            rMessage = DataManager<ProfanityFilterDataManager, ProfanityFilterData>.Instance.ReplaceProfanity(rMessage);
            rMessageTitle = DataManager<ProfanityFilterDataManager, ProfanityFilterData>.Instance.ReplaceProfanity(rMessageTitle);
        }

        // Only an empty title reopens the popup; an empty body is still sent.
        if (string.IsNullOrEmpty(rMessageTitle))
        {
            StartCoroutine(ShowMassMessageAfterDelay());
        }
        else
        {
            // FactionMessageSentCallback has no body, so nothing here reacts to the send result.
            TFServerOp op = Multiplayer.Multiplayer.SyndicateSendMessage(
                SessionManager.Instance.theSession,
                rMessage,
                rMessageTitle,
                FactionMessageSentCallback);

            ICMultiplayer.Instance.BlockTillMessage(ICMPMessageType.SYNDICATE_SEND_MESSAGE, null, op);
            op.Execute();
        }
    }

    // -------------------------------------------------------------------------
    private void FactionMessageSentCallback(bool success, Dictionary<string, object> dict)
    {
    }

    // -------------------------------------------------------------------------
    private IEnumerator ShowMassMessageAfterDelay()
    {

        //Delay otherwise popup will show and then instantly hide
        while (SimplePopupController.Instance.popupFrame.hidePopupTween.AnyTweenPlaying())
        {
            yield return null;
        }

        // Reopening clears both fields, so the typed body is not kept.
        OnClickMassMessage();
    }

    // -------------------------------------------------------------------------
    public void OnClickQuit()
    {
        // Cleared here and restored by CancelQuitAlliance or LeaveAllianceCallback.
        if (!bMenuActive) { return; }
        bMenuActive = false;

        //Show Prompt Preventing Accident Quitting
        string title = LORNETIALocalization.Get("!!ALLIANCE_CONFIRM_LEAVE_TITLE");
        string body  = LORNETIALocalization.Get("!!ALLIANCE_CONFIRM_LEAVE");
        // Confirm goes to QuitAlliance and cancel goes to CancelQuitAlliance.
        SimplePopupController.Instance.ShowPrompt(
            title
        ,   body
        ,   QuitAlliance
        ,   CancelQuitAlliance
        ,   LORNETIALocalization.Get("!!ALLIANCE_LEAVE")
        ,   LORNETIALocalization.Get("!!ALLIANCE_STAY")
        ,   SimplePopupController.PopupPriority.Normal
        ,   false
        );
    } // end OnClickQuit

    // -------------------------------------------------------------------------
    public void CancelQuitAlliance()
    {
        bMenuActive = true;
    }

    // -------------------------------------------------------------------------
    public void QuitAlliance()
    {
        AllianceManager alm              = AllianceManager.Instance;
        // The member list comes from the manager's player alliance, not from the shown Alliance.
        List<string>    memberList       = alm.PlayerAlliance.MemberIds;

        WPAnalyticsManager.Instance.TrackAllianceDataV2("Leave");

        // An owner with other members names a successor through LeaderLeaveAlliance. A lone owner
        // or a non-owner leaves with a plain LeaveAlliance.
        if (memberList.Count > 1 && alm.PlayerAlliance.Owner == SessionManager.Instance.PlayerID)
        {
            // Successor search: the lowest Rank number wins, and on equal rank the higher
            // PlayerPower wins. For example, members with rank 2 and power 100, rank 1 and power
            // 50, and rank 1 and power 80: the second is taken first (1 is at most int.MaxValue),
            // then the third replaces it (equal rank, 80 > 50).
            int    lowestRank              = int.MaxValue;
            int    highestPower            = 0;
            string lowestRankedMemberUserId = string.Empty;

            foreach (string memberUserId in memberList)
            {
                if (memberUserId == alm.PlayerAlliance.Owner) // skip the owner need to transfer ownership first
                {
                    continue;
                }

                AllianceUserData userData = alm.GetAllianceUserData(memberUserId);
                if (userData != null)
                {
                    bool new_leader_found = false;
                    // A tie on both rank and power keeps the member found first, because the power
                    // test is strict. Members with no user data are skipped.
                    if (userData.Rank <= lowestRank)
                    {
                        if (userData.Rank == lowestRank)
                        {
                            if (highestPower < userData.PlayerPower)
                            {
                                new_leader_found = true;
                            }
                        }
                        else
                        {
                            new_leader_found = true;
                        }
                    }

                    if (new_leader_found)
                    {
                        highestPower             = userData.PlayerPower;
                        lowestRank               = userData.Rank;
                        lowestRankedMemberUserId = userData.Id;
                    }
                }
            }

            // Rank toasts are switched off before the leader leave request goes out.
            ICMultiplayer.Instance.RankToastDisabled = true;
            TFServerOp op = Multiplayer.Multiplayer.LeaderLeaveAlliance(SessionManager.Instance.theSession, alm.PlayerAlliance.ID, lowestRankedMemberUserId, LeaveAllianceCallback);
            ICMultiplayer.Instance.BlockTillMessage(ICMPMessageType.LEAVE_ALLIANCE, null, op);
            op.Execute();
        } // end if
        else
        {
            TFServerOp op = Multiplayer.Multiplayer.LeaveAlliance(SessionManager.Instance.theSession, alm.PlayerAlliance.ID, LeaveAllianceCallback);
            ICMultiplayer.Instance.BlockTillMessage(ICMPMessageType.LEAVE_ALLIANCE, null, op);
            op.Execute();
        }
    } // end QuitAlliance

    // -------------------------------------------------------------------------
    public void OnLeaderResigned(string old_user)
    {
        // Acts only while leaderQuittingAlliance is true. It sends LeaveAlliance without a
        // BlockTillMessage and clears the flag, so a later transfer event doesn't repeat it.
        if (leaderQuittingAlliance)
        {
            TFServerOp op = Multiplayer.Multiplayer.LeaveAlliance(SessionManager.Instance.theSession, AllianceManager.Instance.PlayerAlliance.ID, LeaveAllianceCallback);
            op.Execute();

            leaderQuittingAlliance = false;
        }
    }

    // -------------------------------------------------------------------------
    public override IEnumerator PushRoutine(UIScreen.ScreenInfo info)
    {
        // This subscription is undone in PopRoutine; the handler itself has no body.
        AllianceManager.Instance.OnPendingApplicationAllianceIdsChanged += OnPendingApplicationAllianceIdsChanged;

        //
        Populate(info.Get<AllianceData>(infoKey_Faction));

        //
        return base.PushRoutine(info);
    }

    //--------------------------------------------------------------------------
    public override IEnumerator PopRoutine()
    {
        // Mirrors the subscription made in PushRoutine.
        AllianceManager.Instance.OnPendingApplicationAllianceIdsChanged -= OnPendingApplicationAllianceIdsChanged;

        return base.PopRoutine();
    }

    //--------------------------------------------------------------------------
    public override void OnFocus()
    {
        // Regaining focus reopens the gate that OnClickEdit and OnClickQuit closed.
        bMenuActive = true;
        base.OnFocus();

        PreventTweens = false;
    }

    //--------------------------------------------------------------------------
    public override void OnLostFocus()
    {
        base.OnLostFocus();
    }

    #region Network Callbacks
    //--------------------------------------------------------------------------
    public void OnFactionMemberAdd(AllianceUserData _user)
    {
        // Member add and remove events both trigger the same refresh, whichever faction they
        // concern.
        UpdateFactioninfo();
    }

    //--------------------------------------------------------------------------
    public void OnFactionMemberRemove(string _faction_id, string _user_id, bool _kicked)
    {
        UpdateFactioninfo();
    }
    #endregion

    //--------------------------------------------------------------------------
    private void UpdateFactioninfo()
    {
        // Tile updates need both a tile and an Alliance. For the player's own faction, Alliance is
        // first replaced by the manager's object, so power and member count are read from it.
        if (factionTile != null && Alliance != null)
        {
            if (Alliance.ID == AllianceManager.Instance.PlayerAlliance.ID)
            {
                Alliance = AllianceManager.Instance.PlayerAlliance;
            }

            factionTile.UpdateFactionPower((int) Alliance.Power);
            factionTile.UpdateMemberCount();
        }

        // The roster and buttons refresh even when the tile step is skipped.
        RefreshMemberList();
    }

    //--------------------------------------------------------------------------
    /// <summary> If a Alliance is joined or it was a request to join </summary>
    private void OnProcessPlayerAlliance(ICMultiplayer.AllianceProcessResult result)
    {
        // Results that are not listed are ignored.
        switch (result)
        {
            case ICMultiplayer.AllianceProcessResult.SuccessJoin:
                OnAllianceJoinSuccess();
                break;

            case ICMultiplayer.AllianceProcessResult.SuccessJoinAlliance:
                OnAllianceJoinComplete();
                break;

            case ICMultiplayer.AllianceProcessResult.SuccessRequestJoin:
                OnAllianceRequestToJoinComplete();
                break;

            case ICMultiplayer.AllianceProcessResult.ErrorRequestJoin:
                onAllianceRequestToJoinFailed();
                break;

            case ICMultiplayer.AllianceProcessResult.ErrorFactionIsRequestOnly:
                onAllianceJoinFailedRequestOnly();
                break;

            case ICMultiplayer.AllianceProcessResult.ErrorFactionIsFull:
                onAllianceJoinFailedFull();
                break;

                case ICMultiplayer.AllianceProcessResult.ErrorPermissionDenyed:
                OnAlliancePermissionDenyed();
                break;

                case ICMultiplayer.AllianceProcessResult.ErrorFactionRankFull:
                onAllianceJoinFailedRankFull();
                break;
        }
    }

    //--------------------------------------------------------------------------
    private void OnAllianceJoinSuccess()
    {
        string title = LORNETIALocalization.Get("!!ALLIANCE_JOIN_TITLE");
        string body  = LORNETIALocalization.Get("!!ALLIANCE_JOIN_MESSAGE") + " " + AllianceManager.Instance.PlayerAlliance.Name + ".";
        SimplePopupController.Instance.ShowMessage(
            title
        ,   body
        ,   delegate
            {
                // Closing the popup switches to the alliance menu. The join achievement is set
                // immediately, not when the popup closes.
                BottomMenuController.Instance.OnClickAllianceMenu();
            }
        );

        DataManager<GameAchievementDataDataManager, GameAchievementData>.Instance.SetAchievement(AchievementConditionType.Join_Alliance, 1);
    }

    // -------------------------------------------------------------------------
    private void OnAlliancePermissionDenyed()
    {
        string title = LORNETIALocalization.Get("!!ALLIANCE_MOTD_DENY_TITLE");
        SimplePopupController.Instance.ShowMessage(
            title
        ,   null
        );
    }

    // -------------------------------------------------------------------------
    private void OnAllianceJoinComplete()
    {
        // A completed join only triggers a save.
        PlayerInfoScript.Instance.SaveWP();
    }

    // -------------------------------------------------------------------------
    private void OnAllianceRequestToJoinComplete()
    {
        string title = LORNETIALocalization.Get("!!ALLIANCE_REQUEST_TITLE");
        // The shown Alliance's name is the format argument.
        string body  = string.Format(LORNETIALocalization.Get("!!ALLIANCE_REQUEST_MESSAGE"), Alliance.Name);
        SimplePopupController.Instance.ShowMessage(
            title
        ,   body
        );
    }

    //--------------------------------------------------------------------------
    private void onAllianceRequestToJoinFailed()
    {
        string title = LORNETIALocalization.Get("!!ALLIANCE_REQUEST_DENIED_TITLE");
        string body  = LORNETIALocalization.Get("!!ALLIANCE_REQUEST_DENIED_MESSAGE") + " " + Alliance.Name + ".";
        SimplePopupController.Instance.ShowMessage(title, body);

        LORNETIASoundPlayer.Instance.PlayErrorSound();

        // The failure is also logged as a critical error with its title and body.
        LORNETIADebug.LogCriticalError(title + " - " + body);
    }

    //--------------------------------------------------------------------------
    private void onAllianceJoinFailedRequestOnly()
    {
        string title = LORNETIALocalization.Get("!!ALLIANCE_JOIN_NOT_OPEN_TITLE");
        string body  = LORNETIALocalization.Get("!!ALLIANCE_JOIN_NOT_OPEN_BODY");
        // The screen closes once this popup is dismissed.
        SimplePopupController.Instance.ShowMessage(title, body, onAllianceJoinFailedRequestOnlyCallback);

        LORNETIASoundPlayer.Instance.PlayErrorSound();
    }

    //--------------------------------------------------------------------------
    private void onAllianceJoinFailedRequestOnlyCallback()
    {
        CloseScreen();
    }

    // -------------------------------------------------------------------------
    private void onAllianceJoinFailedFull()
    {
        string title = LORNETIALocalization.Get("!!ALLIANCE_JOIN_FULL_TITLE");
        string body  = LORNETIALocalization.Get("!!ALLIANCE_JOIN_FULL_BODY");
        SimplePopupController.Instance.ShowMessage(title, body, onAllianceJoinFailedFullCallback);

        LORNETIASoundPlayer.Instance.PlayErrorSound();
    }

    // -------------------------------------------------------------------------
    private void onAllianceJoinFailedRankFull()
    {
        string title = LORNETIALocalization.Get("!!ALLIANCE_RANK_FULL_TITLE");
        string body  = LORNETIALocalization.Get("!!ALLIANCE_RANK_FULL_BODY");
        // Unlike the full and request-only cases, the screen stays open.
        SimplePopupController.Instance.ShowMessage(title, body);

        LORNETIASoundPlayer.Instance.PlayErrorSound();
    } // end onAllianceJoinFailedRankFull

    //--------------------------------------------------------------------------
    private void onAllianceJoinFailedFullCallback()
    {
        CloseScreen();
    }

    //--------------------------------------------------------------------------
    private void OnProcessUpdateAllianceData()
    {
        // Redraws only when the update concerns the shown faction, and then from the manager's
        // object. Populate also restarts the refresh coroutine.
        if (AllianceManager.Instance.PlayerAlliance.ID == allianceID)
        {
            Populate(AllianceManager.Instance.PlayerAlliance);
        }
    }

    // -------------------------------------------------------------------------
    private void onProcessSetMemberRankV2(AllianceUserData userDat, string prevRole)
    {
    }

    // -------------------------------------------------------------------------
    private void LeaderTransferCallback(bool success, Dictionary<string, System.Object> dict)
    {
        // Reopens the menu gate whatever the result.
        bMenuActive = true;
    }

    // -------------------------------------------------------------------------
    private void LeaveAllianceCallback(bool success, Dictionary<string, System.Object> dict)
    {
        // Reopens the menu gate whatever the result.
        bMenuActive = true;
    } // end LeaveAllianceCallback

    // -------------------------------------------------------------------------
    private void OnProcessTransferOwnership(string oldUserId, string newUserId)
    {
        // Calls OnLeaderResigned first so any pending leader leave goes out. It then redraws only
        // the old and new owners' member tiles, and the buttons.
        OnLeaderResigned(oldUserId);
        List<string> refreshList = new List<string>();
        refreshList.Add(oldUserId);
        refreshList.Add(newUserId);
        rosterController.UpdateMemberTileInfo(refreshList);
        UpdateButtonsByPlayerPermission();
    }
    //--------------------------------------------------------------------------
    private void OnPendingApplicationAllianceIdsChanged()
    {
    }

    //--------------------------------------------------------------------------
    private void UpdateButtonsByPlayerPermission()
    {
        // Everything starts hidden and non-interactive, so an early return or missing user data or
        // permissions leaves the player with no edit controls.
        goEditButton.SetActive(false);
        goMassMessageButton.SetActive(false);
        recruitingMessageButton.interactable = false;

        // Own faction is decided by name comparison here as well.
        if (AllianceManager.Instance.PlayerAlliance.Name != Alliance.Name)
        {
            return;
        }

        AllianceUserData myData = AllianceManager.Instance.GetAllianceUserData(PlayerInfoScript.Instance.SaveData.PlayerData.ID);
        if (myData != null)
        {
            FactionPermissionData perms = FactionPermissionsDataManager.GetMemberPermissions(myData);
            if (perms != null)
            {
                // The edit button shows with either permission. The mass message button follows
                // the role string, matched exactly against Leader or Officer, not a permission.
                bool canEditInfo = perms.EditFactionStatus || perms.EditFactionDetails;
                goEditButton.SetActive(canEditInfo);

                // all we need to know is if they can messag
                bool leaderOrOfficer = false;
                if (myData.Role == "Leader" || myData.Role == "Officer")
                {
                    leaderOrOfficer = true;
                }
                goMassMessageButton.SetActive(leaderOrOfficer);
                recruitingMessageButton.interactable = perms.EditFactionDetails;
            }
        }
    }

    //--------------------------------------------------------------------------
    private void UpdateJoinRequestButton()
    {
        // Interactable state comes from the save data's CanMakeNewRequest, and the label from the
        // manager's pending applications.
        bool isPending   = AllianceManager.Instance.IsPendingApplication(allianceID);
        bool isAvailable = PlayerInfoScript.Instance.SaveData.PlayerData.CanMakeNewRequest(allianceID);
        if (requestButton != null)
        {
            requestButton.interactable = isAvailable;
            LORNETIATextMeshProUGUI text = requestButton.GetComponentInChildren<LORNETIATextMeshProUGUI>();
            if (text != null)
            {
                if (isPending)
                {
                    text.text = LORNETIALocalization.Get("!!ALLIANCE_REQUESTED_LABEL");
                }
                else
                {
                    text.text = LORNETIALocalization.Get("!!FACTION_JOIN_REQUEST");
                }
            }
        }
    }

    // -------------------------------------------------------------------------
    private void onProcessAllianceJoinRequestAccepted(string _faction_id, string _faction_name)
    {
        // Any accepted-request event switches to the alliance menu, without checking which faction
        // it names.
        BottomMenuController.Instance.OnClickAllianceMenu();
    }

    // faction feud trophy knock down members when it shows up here
    private void SetMemberListBottomPadding(float bottomPadding)
    {
        // Looks for the roster on this screen's own GameObject, not the serialized
        // rosterController. If it isn't found, or it has no member list root or EnhancedScroller,
        // nothing changes.
        FactionRosterController controller = this.gameObject.GetComponent<FactionRosterController>();
        if (controller != null)
        {
            if (controller.memberListRootObject != null)
            {
                EnhancedScroller scroller = controller.memberListRootObject.gameObject.GetComponent<EnhancedScroller>();
                if (scroller != null)
                {
                    // Padding is rounded to whole units, then Refresh lays the list out again.
                    scroller.Padding.bottom = Mathf.RoundToInt(bottomPadding);
                    scroller.Refresh();
                }
            }
        }
    }

    // -------------------------------------------------------------------------
    public void OnClickInfo()
    {
        // The stored text is passed through the localization lookup once more before the tooltip
        // is shown at toolTipRoot with toolTipConfig.
        if (!string.IsNullOrEmpty(trophyHelpString))
        {
            string text = LORNETIALocalization.Get(trophyHelpString);
            UIToolTipController.Instance.Show(toolTipRoot, toolTipConfig, text);
        }
    } // end OnClickInfo
}
