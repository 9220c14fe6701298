/*
 * Drives a faction feud leaderboard screen whose single scroller lists either the top factions or
 * the player's faction members, depending on the chosen tab. On push, Populate clears the labels,
 * starts a once-per-second timer coroutine and fills the top-factions tab. PopulateMainFinish
 * rebuilds the list, colors, header art, trophy art and title from FactionFeudManager, preferring
 * the current feud over the previous one. A tab switch plays a hide tween whose callback
 * repopulates the list and plays the show tween. The timer also watches the manager's state and
 * redraws when it changes, and after a feud ends it queues a one-time end-of-feud animation
 * screen.
 */
using System.Collections;
using System.Collections.Generic;
using MisaFen;
using UnityEngine;
using EnhancedUI.EnhancedScroller;
using TMPro;
using UnityEngine.UI;

public class FactionFeudLeaderboardController : UIScreen {

    public const string prefabName = "frontEnd_factionfeud_leaderboard";
    public const string infoFactionFeudData = "data";

    [Header("Trophy Screen")]
    public LORNETIATextMeshProUGUI val_FeudTitle;
    public LORNETIATextMeshProUGUI val_TimerInfo;
    public LORNETIATextMeshProUGUI val_Timer;
    public Image Background1ODL;
    public Image Trophy0ODL;
    public LORNETIATextMeshProUGUI val_LeaderboardInfo;
    public LORNETIATextMeshProUGUI val_CenterDisplay;
    public GameObject button_prizes;

    [Header("Tile Templates")]
    public GameObject FactionTileTemplate;
    public GameObject MemberTileTemplate;

    [Header("Scroll Views")]
    public AudioClip clickSound;
    public AudioClip clickSound2;
    public AudioClip showSound;
    public AudioClip hideSound;

    public ScrollerController FactionScroller;
    /// <summary>
    /// Backing data for the scroller; the tile callbacks find a cell here with IndexOf, so the row
    /// position a tile receives is the cell's 0-based index in the list last filled.
    /// </summary>
    private List<FactionFeudLeaderboardFactionTileCell> mEntryFactionCellList = new List<FactionFeudLeaderboardFactionTileCell>();
    private List<FactionFeudLeaderboardMemberTileCell> mEntryMemberCellList = new List<FactionFeudLeaderboardMemberTileCell>();

    public float scrollMoveSpeed = 650f;
    public AnimationCurve scrollMoveCurve;
    private Coroutine mMoveScrollToRout;
    /// <summary>
    /// Player's faction rank from GetMyFactionRank, refreshed each time the top-factions list is
    /// built; -1 before that.
    /// </summary>
    private int myRank = -1;

    [Header("Feud Colorize")]
    public GameObject[] ColorizePrimary1, ColorizePrimary2, ColorizeSecondary1, ColorizeSecondary2;

    [Header("Tweens")]
    public UITweenController ShowMiddleTween, HideMiddleTween;

    private enum TabState {
        TOP_100 = 0,
        FACTION_MEMBERS,
    };
    /// <summary>
    /// Chooses which list the shared FactionScroller shows; assigned only in SwitchTab and reset to
    /// TOP_100 by Populate.
    /// </summary>
    private TabState tabState;
    /// <summary>
    /// Manager state at the last redraw; UpdateTimerCo compares it with curState on each tick to
    /// decide whether to call RedrawFactionFeudData.
    /// </summary>
    private FactionFeudManager.State lastKnownState;
    private Coroutine timerCo;
    private bool hadWarAnimBeenShown_EndFeud;
    /// <summary>
    /// Whether the next PopulateMainFinish plays ShowMiddleTween; set by PopulateMain and cleared
    /// by OnFocus.
    /// </summary>
    private bool mIntroFlag;
    
    public override void Setup() {

        // The templates only serve as cell-view prefabs for the scroller, so they are hidden here.
        FactionTileTemplate.SetActive(false);
        MemberTileTemplate.SetActive(false);

    }

    public override IEnumerator PushRoutine(ScreenInfo info) {
        Populate();
        yield return null;
    }

    public override IEnumerator PopRoutine() {
        yield return null;
    }

    public override void PostPush() {
        base.PostPush();
    }

    public override void OnFocus() {

        base.OnFocus();

        // Refocusing redraws without the intro tween, and RedrawFactionFeudData only does so while
        // this screen is on top.
        mIntroFlag = false;
        RedrawFactionFeudData();

        PreventTweens = false;
    }

    private void Populate() {

        //clear all initial popup. "LOADING" state
        val_FeudTitle.text = string.Empty;
        val_TimerInfo.text = string.Empty;
        val_Timer.text = string.Empty;
        val_CenterDisplay.text = string.Empty;
        // Set before StartTimer because the coroutine's first pass runs at once and compares this
        // value with curState; a stale value would trigger an extra redraw.
        lastKnownState = FactionFeudManager.Instance.curState;
        // The prizes button shows only while a current or previous feud exists; PopulateMainFinish
        // repeats this check on every redraw.
        button_prizes.SetActive(FactionFeudManager.Instance.curFactionFeud != null || FactionFeudManager.Instance.prevFactionFeud != null);

        StartTimer();
        tabState = TabState.TOP_100;
        PopulateMain(false);
    }


    public override void Back() {
        CloseScreen();
    }

    public void OnClickBack() {
        Back();
    }

    public void OnClickHelp() {
        ScreenInfo pushInfo = new ScreenInfo();
        pushInfo.Add("modalMode", FactionFeudModalsScript.modalModes.feudRules);
        UIManager.Instance.QueuePush("frontEnd_factionfeud_modals", pushInfo);
        LORNETIASoundPlayer.Instance.PlayOneShot(clickSound2);
    }

    public void OnClickTabTop100() {
        SwitchTab(TabState.TOP_100);
        LORNETIASoundPlayer.Instance.PlayOneShot(clickSound);
    }

    public void OnClickTabFactionMembers() {
        SwitchTab(TabState.FACTION_MEMBERS);
        LORNETIASoundPlayer.Instance.PlayOneShot(clickSound);
    }

    private void SwitchTab(TabState newTabState) {
        if(tabState == newTabState){
            return;
        }

        // The new tab is stored before the hide tween starts so that HideMiddleComplete, run when
        // the tween finishes, repopulates the newly chosen list; clicking the tab already shown
        // returns early above.
        tabState = newTabState;
        HideMiddleTween.PlayWithCallback(new EventDelegate.Callback(HideMiddleComplete));
    }

    private void HideMiddleComplete() {
        PopulateMain(true);
    }

    private void PopulateMain(bool playIntro) {
        // PopulateMainFinish takes no arguments, so the intro choice travels through this field;
        // it is true only on the tab-switch path through HideMiddleComplete.
        mIntroFlag = playIntro;
        PopulateMainFinish();
    }

    /// <summary>
    /// Rebuilds the whole middle section for the current tab; each piece of feud data prefers the
    /// current feud and falls back to the previous one.
    /// </summary>
    public void PopulateMainFinish() {
        lastKnownState = FactionFeudManager.Instance.curState;
        bool playIntro = mIntroFlag;
        val_CenterDisplay.text = string.Empty;
        if (tabState == TabState.TOP_100) {
            PopulateFactionEntryList();
        } else if (tabState == TabState.FACTION_MEMBERS) {
            PopulateMemberEntryList();
        }

        feudColorize();

        if (button_prizes != null) button_prizes.SetActive(FactionFeudManager.Instance.curFactionFeud != null || FactionFeudManager.Instance.prevFactionFeud != null);

        // Header art is loaded only when the displayed texture's name does not already match the
        // feud's art name, so a redraw does not reload the same texture.
        if (Background1ODL != null) {
            if (FactionFeudManager.Instance.curFactionFeud != null && !string.IsNullOrEmpty(FactionFeudManager.Instance.curFactionFeud.headerOTAArt)) {
                if (CheckIfTextureNamesDifferent(Background1ODL.sprite.texture.name, FactionFeudManager.Instance.curFactionFeud.headerOTAArt)) {
                    LORNETIAResourceManager.Instance.LoadOnDemandLooseTextureToImage(FactionFeudManager.Instance.curFactionFeud.headerOTAArt, Background1ODL);
                }
            }
            else if(FactionFeudManager.Instance.prevFactionFeud != null && !string.IsNullOrEmpty(FactionFeudManager.Instance.prevFactionFeud.headerOTAArt)) {
                if(CheckIfTextureNamesDifferent(Background1ODL.sprite.texture.name, FactionFeudManager.Instance.prevFactionFeud.headerOTAArt)) {
                    LORNETIAResourceManager.Instance.LoadOnDemandLooseTextureToImage(FactionFeudManager.Instance.prevFactionFeud.headerOTAArt, Background1ODL);
                }
            }
            Background1ODL.gameObject.SetActive(true);
        }

        // The generic trophy path is kept as the result unless a leaderboard row yields trophy
        // art.
        string genericTrophyODL = DataManager<ODLMiscDataManager, ODLMiscData>.Instance.GetODLPath("GenericFactionFeudTrophy");
        List<FactionFeudLeaderboardData> all = DataManager<FactionFeudLeaderboardDataManager, FactionFeudLeaderboardData>.Instance.GetDatabase();
        if (all != null && all.Count > 0) {
            // The loop keeps the last row whose ID matches the current or previous feud's
            // leaderboard and stays at row 0 if none match; for rows [A, B, C] with the current
            // feud on B, row 1 is used, and its first tier's trophy art replaces the generic path.
            int currentLeaderBoardRow = 0;
            for (int i = 0; i < all.Count; ++i) {
                if (FactionFeudManager.Instance.curFactionFeud != null && FactionFeudManager.Instance.curFactionFeud.leaderboard != null && FactionFeudManager.Instance.curFactionFeud.ID != null && all[i].ID == FactionFeudManager.Instance.curFactionFeud.leaderboard.ID) {
                    currentLeaderBoardRow = i;
                } else if (FactionFeudManager.Instance.prevFactionFeud != null && FactionFeudManager.Instance.prevFactionFeud.leaderboard != null && FactionFeudManager.Instance.prevFactionFeud.ID != null && all[i].ID == FactionFeudManager.Instance.prevFactionFeud.leaderboard.ID) {
                    currentLeaderBoardRow = i;
                }
            
            }
            if (all[currentLeaderBoardRow] != null) {
                var c = all[currentLeaderBoardRow].tiers;
                if (c.Count > 0) {
                    FactionFeudTrophyData tData = DataManager<FactionFeudTrophyDataManager, FactionFeudTrophyData>.Instance.GetData(c[0].trophyReward);
                    if (tData != null) {
                        genericTrophyODL = tData.trophyArt;
                    }
                }
            }
        }

        if (Trophy0ODL != null) {
            if (!string.IsNullOrEmpty(genericTrophyODL)) {
                // The sprite must be non-null because its texture name is read for the comparison;
                // with no sprite, no trophy art is loaded.
                if (Trophy0ODL.sprite != null && CheckIfTextureNamesDifferent(Trophy0ODL.sprite.texture.name, genericTrophyODL)) {
                    LORNETIAResourceManager.Instance.LoadOnDemandLooseTextureToImage(genericTrophyODL, Trophy0ODL);
                }
            }
        }

        // Title uses the current feud's localized name, then the previous feud's, then a generic
        // previous-leaderboard label.
        if (FactionFeudManager.Instance.curFactionFeud != null && val_FeudTitle != null) {
            val_FeudTitle.text = LORNETIALocalization.Get(FactionFeudManager.Instance.curFactionFeud.Name);
        }else if(FactionFeudManager.Instance.prevFactionFeud != null && val_FeudTitle != null) {
            val_FeudTitle.text = LORNETIALocalization.Get(FactionFeudManager.Instance.prevFactionFeud.Name);
        }else {
            val_FeudTitle.text = LORNETIALocalization.Get("!!FF_LEADERBOARD_PREVIOUS");
        }

        // Plays only on the tab-switch path, pairing with the HideMiddleTween started in
        // SwitchTab.
        if (playIntro) {
            ShowMiddleTween.Play();
        }

        //Flow for ending feud_anims
        if (FactionFeudManager.Instance.curState == FactionFeudManager.State.FEUD_ENDED && FactionFeudManager.Instance.curFactionFeudLeaderBoard != null) {
            
            // After a feud ends, the end-of-feud animation is queued once per feud ID: only when
            // the player's faction rank is not -1 and the manager reports the animation unseen for
            // that ID, checking the current feud's ID before the previous one's.
            if (FactionFeudManager.Instance.curFactionFeud != null || FactionFeudManager.Instance.prevFactionFeud != null) {
                string feudIDToCheck = string.Empty;
                if (FactionFeudManager.Instance.curFactionFeud != null) {
                    feudIDToCheck = FactionFeudManager.Instance.curFactionFeud.ID;
                }else if(FactionFeudManager.Instance.prevFactionFeud != null) {
                    feudIDToCheck = FactionFeudManager.Instance.prevFactionFeud.ID;
                }
                int myFactionRank = FactionFeudManager.Instance.GetMyFactionRank();
                if (myFactionRank != -1) {
                    hadWarAnimBeenShown_EndFeud = FactionFeudManager.Instance.HasSeenFeudEndAnim(feudIDToCheck);
                    if (!hadWarAnimBeenShown_EndFeud) {
                        ScreenInfo pushInfo = new ScreenInfo();
                        pushInfo.Add("warAnimMode", FactionFeudWarAnimsScript.WarAnimModes.END_OF_FEUD);
                        pushInfo.Add("feudID", feudIDToCheck);
                        UIManager.Instance.QueuePush("frontEnd_factionFeud_warAnims", pushInfo);
                    }
                }
            }
        }
    }

    private void PopulateFactionEntryList() {
        val_CenterDisplay.text = string.Empty;
        // Without curFactionFeudLeaderBoard the NO_DATA message shows and the scroller keeps
        // whatever rows it last held.
        if (FactionFeudManager.Instance.curFactionFeudLeaderBoard != null) {


            myRank = FactionFeudManager.Instance.GetMyFactionRank();

            // At most 100 rows are shown: a board of 250 entries yields 100 cells, one of 40
            // yields 40, and an empty one shows the NO_FACTIONS message over an empty scroller.
            int countRow = (FactionFeudManager.Instance.curFactionFeudLeaderBoard.Count <= 100 ? FactionFeudManager.Instance.curFactionFeudLeaderBoard.Count : 100);
            if (countRow < 1) {
                val_CenterDisplay.text = LORNETIALocalization.Get("!!FF_LEADERBOARD_NO_FACTIONS");
            }

            mEntryFactionCellList.Clear();
            for (int i = 0; i < countRow; i++) {
                FactionFeudLeaderboardFactionTileCell cell = new FactionFeudLeaderboardFactionTileCell();
                cell.FF_Entry = FactionFeudManager.Instance.curFactionFeudLeaderBoard[i];
                // This writes into the manager's entry objects themselves, so every entry carries
                // the player's faction rank alongside its own.
                cell.FF_Entry.playerRank = myRank;
                cell.DataPopulateCallback = PopulateFactionEntryTile;
                mEntryFactionCellList.Add(cell);
            }

            // Both tabs share one scroller, so its prefab and data are replaced together before
            // Reset.
            FactionScroller.SetCellViewPrefab(FactionTileTemplate);
            FactionScroller.SetData(mEntryFactionCellList.ToArray());
            FactionScroller.Reset();
        }else {
            val_CenterDisplay.text = LORNETIALocalization.Get("!!FF_LEADERBOARD_NO_DATA");
        }
    }

    /// <summary>
    /// Assigned as each faction cell's DataPopulateCallback; the tile receives the entry and the
    /// cell's 0-based position in mEntryFactionCellList.
    /// </summary>
    private void PopulateFactionEntryTile(EnhancedScrollerCellView _cellview, ScrollerDataBase _data, GameObject _go) {
        FactionFeudLeaderboardFactionTileCell cell = _data as FactionFeudLeaderboardFactionTileCell;
        FactionFeudFactionTileScript go = null;
        if (_go != null)
            go = _go.GetComponent<FactionFeudFactionTileScript>();
        if (go != null && cell != null) {
            go.PopulateLeaderboard(cell.FF_Entry, mEntryFactionCellList.IndexOf(cell));
        }
    }

    private void PopulateMemberEntryList() {

        val_CenterDisplay.text = string.Empty;
        if (FactionFeudManager.Instance.curFactionFeudLeaderBoard != null) {

            mEntryMemberCellList.Clear();
            // Members are listed only when a member board exists and the player's faction rank is
            // above 0; otherwise the NO_MEMBERS message shows and an empty array still replaces
            // the scroller's previous rows. An existing but empty member board shows the same
            // message.
            if (FactionFeudManager.Instance.curFactionFeudMemberLeaderBoard != null && FactionFeudManager.Instance.GetMyFactionRank() > 0) {
                for (int i = 0; i < FactionFeudManager.Instance.curFactionFeudMemberLeaderBoard.Count; i++) {
                    FactionFeudLeaderboardMemberTileCell cell = new FactionFeudLeaderboardMemberTileCell();
                    cell.FF_Entry = FactionFeudManager.Instance.curFactionFeudMemberLeaderBoard[i];
                    cell.DataPopulateCallback = PopulateMemberEntryTile;
                    mEntryMemberCellList.Add(cell);
                }
                if (FactionFeudManager.Instance.curFactionFeudMemberLeaderBoard.Count < 1) {
                    val_CenterDisplay.text = LORNETIALocalization.Get("!!FF_LEADERBOARD_NO_MEMBERS");
                }
            }else {
                val_CenterDisplay.text = LORNETIALocalization.Get("!!FF_LEADERBOARD_NO_MEMBERS");
            }

            FactionScroller.SetCellViewPrefab(MemberTileTemplate);
            FactionScroller.SetData(mEntryMemberCellList.ToArray());
            FactionScroller.Reset();
        }else {
            val_CenterDisplay.text = LORNETIALocalization.Get("!!FF_LEADERBOARD_NO_DATA");
        }
    }

    /// <summary>
    /// Same lookup as PopulateFactionEntryTile, filling a member tile with the entry and its
    /// 0-based list position.
    /// </summary>
    private void PopulateMemberEntryTile(EnhancedScrollerCellView _cellview, ScrollerDataBase _data, GameObject _go) {
        FactionFeudLeaderboardMemberTileCell cell = _data as FactionFeudLeaderboardMemberTileCell;
        FactionFeudMemberTileScript go = _go.GetComponent<FactionFeudMemberTileScript>();

        if (go != null) {
            go.PopulateLeaderboard(cell.FF_Entry, mEntryMemberCellList.IndexOf(cell));
        }
    }

    /// <summary>
    /// Opens the prize popup with no screen parameters.
    /// </summary>
    public void OnClickPrizes() {
        ScreenInfo pushInfo = new ScreenInfo();
        UIManager.Instance.QueuePush("frontEnd_factionfeud_prizepopup", pushInfo);
    }

    /// <summary>
    /// Compares only the trailing characters both names share in length, so a name counts as
    /// unchanged when one ends with the other: "art/feud_bg" against "feud_bg" gives a length of 7,
    /// both suffixes are "feud_bg", and false is returned, while "red_bg" against "blu_bg" returns
    /// true.
    /// </summary>
    private bool CheckIfTextureNamesDifferent(string texName1, string texName2) {
        int minLength = Mathf.Min(texName1.Length, texName2.Length);
        int tex1StartIndex = texName1.Length - minLength;
        int tex2StartIndex = texName2.Length - minLength;
        string tex1Sub = texName1.Substring(tex1StartIndex, minLength);
        string tex2Sub = texName2.Substring(tex2StartIndex, minLength);
        if(tex1Sub == tex2Sub) {
            return false;
        }
        return true;
    }

    private void StartTimer() {
        // Stopping any running timer first keeps repeated pushes from leaving two coroutines
        // writing the same labels.
        StopTimer();
        timerCo = StartCoroutine(UpdateTimerCo());
    }

    private void StopTimer() {
        if (timerCo != null) {
            StopCoroutine(timerCo);
            timerCo = null;
        }
    }

    /// <summary>
    /// Ticks once per second while a current or previous feud exists, taking times from the current
    /// feud when present. Before the start it shows STARTS_IN with seconds to start, between start
    /// and end ENDS with seconds to end, and afterwards ENDED; for example, 90000.6 seconds to
    /// start passes 90000 to BuildSeasonDaysString after the int cast.
    /// </summary>
    private IEnumerator UpdateTimerCo() {
        while (FactionFeudManager.Instance.curFactionFeud != null || FactionFeudManager.Instance.prevFactionFeud != null) {

            var currentTime = TFUtils.ServerTimeUtc;
            double secondsTillPrior = 0;
            double secondsTillStart = 0;
            double secondsTillEnd = 0;
            if (FactionFeudManager.Instance.curFactionFeud != null) {

                secondsTillPrior = (FactionFeudManager.Instance.curFactionFeud.priorTime - currentTime).TotalSeconds;
                secondsTillStart = (FactionFeudManager.Instance.curFactionFeud.startTime - currentTime).TotalSeconds;
                secondsTillEnd = (FactionFeudManager.Instance.curFactionFeud.endTime - currentTime).TotalSeconds;
            } else if (FactionFeudManager.Instance.prevFactionFeud != null) {

                secondsTillPrior = (FactionFeudManager.Instance.prevFactionFeud.priorTime - currentTime).TotalSeconds;
                secondsTillStart = (FactionFeudManager.Instance.prevFactionFeud.startTime - currentTime).TotalSeconds;
                secondsTillEnd = (FactionFeudManager.Instance.prevFactionFeud.endTime - currentTime).TotalSeconds;
            }
            double timerSeconds = 0f;


            // Both of the first two branches show the start countdown, so the outcome depends only
            // on whether the start or end time is still ahead.
            if (secondsTillPrior > 0 && secondsTillStart > 0) {
                val_TimerInfo.text = LORNETIALocalization.Get("!!STARTS_IN");
                timerSeconds = secondsTillStart;
            } else if (secondsTillStart > 0) {
                val_TimerInfo.text = LORNETIALocalization.Get("!!STARTS_IN");
                timerSeconds = secondsTillStart;
            } else if (secondsTillEnd > 0) {
                val_TimerInfo.text = LORNETIALocalization.Get("!!ENDS");
                timerSeconds = secondsTillEnd;
            } else {
                val_TimerInfo.text = string.Empty;
            }

            if (timerSeconds > 0) {
                val_Timer.text = PlayerInfoScript.BuildSeasonDaysString((int)timerSeconds);
            } else {
                val_Timer.text = LORNETIALocalization.Get("!!ENDED");
            }
            // lastKnownState changes only inside a redraw, which runs only while this screen is on
            // top, so a state change seen while another screen covers it is retried on every tick
            // until a redraw happens.
            if (FactionFeudManager.Instance.curState != lastKnownState) {
                RedrawFactionFeudData();
            }

            yield return new WaitForSeconds(1f);
        }
        // Reached once neither feud exists, leaving the timer showing ENDED.
        val_TimerInfo.text = string.Empty;
        val_Timer.text = LORNETIALocalization.Get("!!ENDED");
    }

    public void RedrawFactionFeudData() {
        // Skips the rebuild unless this screen is the top screen.
        if (UIManager.Instance.TopScreen() is FactionFeudLeaderboardController) {
            lastKnownState = FactionFeudManager.Instance.curState;
            PopulateMainFinish();
        }
    }

    /// <summary>
    /// Tints the four object groups with the current feud's colors, else the previous feud's; with
    /// neither, the existing colors stay.
    /// </summary>
    private void feudColorize() {
        if (FactionFeudManager.Instance.curFactionFeud != null) {
            feudColorizeArray(ColorizePrimary1, FactionFeudManager.Instance.curFactionFeud.primaryColor1);
            feudColorizeArray(ColorizePrimary2, FactionFeudManager.Instance.curFactionFeud.primaryColor2);
            feudColorizeArray(ColorizeSecondary1, FactionFeudManager.Instance.curFactionFeud.secondaryColor1);
            feudColorizeArray(ColorizeSecondary2, FactionFeudManager.Instance.curFactionFeud.secondaryColor2);
        } else if (FactionFeudManager.Instance.prevFactionFeud != null) {
            feudColorizeArray(ColorizePrimary1, FactionFeudManager.Instance.prevFactionFeud.primaryColor1);
            feudColorizeArray(ColorizePrimary2, FactionFeudManager.Instance.prevFactionFeud.primaryColor2);
            feudColorizeArray(ColorizeSecondary1, FactionFeudManager.Instance.prevFactionFeud.secondaryColor1);
            feudColorizeArray(ColorizeSecondary2, FactionFeudManager.Instance.prevFactionFeud.secondaryColor2);
        }
    }
    /// <summary>
    /// Null slots are skipped, and an object carrying both a text component and an Image has both
    /// tinted.
    /// </summary>
    private void feudColorizeArray(GameObject[] array, Color newColor) {
        for (int i = 0; i < array.Length; i++) {

            if (array[i] == null) {
                continue;
            }

            if (array[i].GetComponent<LORNETIATextMeshProUGUI>() != null) {
                array[i].GetComponent<LORNETIATextMeshProUGUI>().color = newColor;
            }
            if (array[i].GetComponent<Image>() != null) {
                array[i].GetComponent<Image>().color = newColor;
            }
        }
    }
}
