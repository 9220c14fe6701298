/*
 * Drives the battle hub screen, which has three panels: PvP tournament, PvE campaign quick-nav and
 * daily fight card. On push and on each focus, MenuShowFunc fills all three, and Update keeps the
 * tournament timer, the notoriety display and the lock overlay current every frame. PvP data is
 * refreshed from the server through PVPRefresh, which waits while multiplayer is blocked, drops
 * overlapping calls through IsBlockingCall, and repopulates without starting another refresh.
 * SelectActivated stops repeated taps from starting several navigations. ShowBusy and HideBusy
 * pair the wait indicator with an onScreenPostPushed handler that hides it once the next screen is
 * pushed.
 */
using UnityEngine;
using UnityEngine.UI;
using System.Collections;
using System.Collections.Generic;
using MisaFen;
using System.Text;
using TMPro;

using LORNETIALoc = MisaFen.LORNETIALocalization;

public class FightModeSelectController_R3 : UIScreen {
	public const string PREFAB_NAME = "frontEnd_battle";

	[Header("Fight Mode Controller")]
	public StackBubbleSpawner[] StackSpawners;
	/// <summary>
	/// Index 0 is the PvE button; PopulatePVE removes its Button component and nulls the slot
	/// during certain tutorial blocks.
	/// </summary>
	public Button[] Buttons;

	[Header ("PVE")]
	public LORNETIATextMeshProUGUI CompRateRoadStarsText;
	public Image PVETileImage;	

	[Header("QuickNav")]
	public GameObject QuickNavParent;
	public LORNETIATextMeshProUGUI QuestName;

	[Header ("PVP")]
	public Image PvPTournamentArt;
	public LORNETIATextMeshProUGUI PvPTournamentName;
	public LORNETIATextMeshProUGUI PvPTournamentTimer;
	public LORNETIATextMeshProUGUI LockedText;
	public GameObject TimerBlade;
	public GameObject LockedOverlayObj;
	public LORNETIATextMeshProUGUI NotorietyAmountText;
	public GameObject NotorietyDisplayObject;
	
	[Header("Daily Fight Card")]
	public Transform fightCardRoot;
	public GameObject fightCardTemplate;

	/// <summary>
	/// Quick-nav target used by RefreshQuickNavInfo when the furthest quest is still in the FTUE
	/// league after the FTUE is complete.
	/// </summary>
	public string DefaultQuestID = "Q_Book_1_A_001";

	/// <summary>
	/// True while a mode selection is in progress; the click handlers return early while it is set,
	/// and it is reset on push, on focus and by DeactivateSelect.
	/// </summary>
	private bool SelectActivated = false;
	/// <summary>
	/// Tracks whether the wait indicator is up and the post-push handler is subscribed, so ShowBusy
	/// and HideBusy never subscribe or unsubscribe twice.
	/// </summary>
	private bool mIsBusyShown = false;

	/// <summary>
	/// Set for the length of a server refresh, so PVPRefresh calls made meanwhile are dropped; it
	/// is cleared only in PVPRefreshCallback.
	/// </summary>
	private bool IsBlockingCall = false;
	/// <summary>
	/// Created once by PopulateDaily and reused on later populates.
	/// </summary>
	private FightCardSelectTile dailyTile;

	// Store the Quest the NavBar is proposing the player to go to
	private QuestData mQuickNavQuest;

	public override void Setup() { }

	/// <summary>
	/// Copies the last active tournament into the hub before MenuShowFunc, so PopulatePVP and
	/// Update see it from the first frame.
	/// </summary>
	public override IEnumerator PushRoutine(UIScreen.ScreenInfo info) {
		Singleton<PVPHubController>.Instance.ActiveTournament = ICMultiplayer.lastActiveTournamentEntry;
		this.SelectActivated = false;
		this.mIsBusyShown = false;
		this.MenuShowFunc();
		WPAnalyticsManager.Instance.TriggerInterstitialForLeanPlum("trigger.interstitial_battle_hub", string.Empty, string.Empty);
		return base.PushRoutine(info);
	}

	/// <summary>
	/// Hides the indicator and removes the post-push handler before leaving, so neither outlives
	/// this screen.
	/// </summary>
	public override IEnumerator PopRoutine() {
		HideBusy();
		yield return base.PopRoutine();
	}

	public void MenuShowFunc() {
		PopulatePVP(true);
		PopulatePVE();
		PopulateDaily();
	}

	public override void OnFocus() {
		// Read before base.OnFocus runs, so whether OnFocusCallback fires depends on the value
		// from before focus handling.
		bool tempBool2 = this.PreventTweens;
		base.OnFocus();
		if (tempBool2) {
			this.OnFocusCallback();
		}
		this.SelectActivated = false;
		this.MenuShowFunc();
		if (Singleton<TopMenuController>.HasInstance) {
			Singleton<TopMenuController>.Instance.UpdateTopIconSprite(MenuType.FightModal);
		}
	}

	/// <summary>
	/// Timer and notoriety visibility starts true and is turned off when there is no tournament
	/// (only if TimerBlade is assigned) or the FTUE is unfinished; a remaining time of zero or less
	/// shows the ended text instead of a countdown.
	/// </summary>
	void Update() {
		bool tempBool2 = true;
		if (Singleton<PVPHubController>.Instance.ActiveTournament != null && PvPTournamentTimer != null) {
			int tTimeRemaining = Singleton<PVPHubController>.Instance.SecondsUntilTournamentEnd(Singleton<PVPHubController>.Instance.ActiveTournament);
			string tString = tTimeRemaining <= 0 ? LORNETIALoc.Get("!!ENDED") : PlayerInfoScript.BuildSeasonDaysString(tTimeRemaining);
			PvPTournamentTimer.text = tString;
			tempBool2 = true;
		} else if (Singleton<PVPHubController>.Instance.ActiveTournament == null && TimerBlade != null) {
			tempBool2 = false;
		}

		if (!Singleton<TutorialController>.Instance.IsFTUEComplete()) {
			tempBool2 = false;
		}
		if (TimerBlade != null) {
			TimerBlade.SetActive(tempBool2);
		}
		if (NotorietyDisplayObject != null) {
			NotorietyDisplayObject.SetActive(tempBool2);
		}

		RefreshPVPLock();
	}

	/// <summary>
	/// Undoes the wait indicator and the PvP stack listener that PopulatePVP subscribes.
	/// </summary>
	void OnDestroy() {
		HideBusy();
		if (Singleton<StackCountManager>.HasInstance) {
			Singleton<StackCountManager>.Instance.UnsubscribeFromChanged(StackCountType.Stack_PVP, OnPVPStackCountChanged);
		}
	}

	void ShowBusy() {
		if (!mIsBusyShown) {
			mIsBusyShown = true;
			Singleton<ICWaitIndicator>.Instance.Show();

			Singleton<UIManager>.Instance.onScreenPostPushed += OnScreenPostPushed;
		}
	}

	void HideBusy() {
		if (mIsBusyShown) {
			mIsBusyShown = false;

			if (Singleton<ICWaitIndicator>.HasInstance) {
				Singleton<ICWaitIndicator>.Instance.Hide();
			}

			if (Singleton<UIManager>.HasInstance) {
				Singleton<UIManager>.Instance.onScreenPostPushed -= OnScreenPostPushed;
			}
		}
	}

	/// <summary>
	/// Runs on the next pushed screen, hides the indicator and unsubscribes itself, so it fires
	/// once per ShowBusy.
	/// </summary>
	void OnScreenPostPushed(UIScreen screen) {
		this.mIsBusyShown = false;
		Singleton<ICWaitIndicator>.Instance.Hide();
		Singleton<UIManager>.Instance.onScreenPostPushed -= OnScreenPostPushed;
	}

	/// <summary>
	/// If multiplayer is blocked, the refresh is deferred to a coroutine that polls each frame
	/// until it is unblocked.
	/// </summary>
	void PVPRefresh() {
		if (IsBlockingCall)
			return;
		if (!Singleton<ICMultiplayer>.Instance.IsBlocked()) {
			PVPRefreshCore();
		} else {
			StartCoroutine(PVPRefreshCoRoutine());
		}
	}

	IEnumerator PVPRefreshCoRoutine() {
		while (Singleton<ICMultiplayer>.Instance.IsBlocked()) {
			yield return null;
		}
		PVPRefreshCore();
	}

	/// <summary>
	/// The tournament event is fetched again when none is active or the active one has ended; with,
	/// say, 3600 seconds left it goes straight to GetPVPData.
	/// </summary>
	void PVPRefreshCore() {
		IsBlockingCall = true;
		if (Singleton<PVPHubController>.Instance.ActiveTournament != null) {
			int tTimeToEnd = Singleton<PVPHubController>.Instance.SecondsUntilTournamentEnd(Singleton<PVPHubController>.Instance.ActiveTournament);
			if (tTimeToEnd <= 0) {
				LiveEventAdvertisementTileScript.GetPvPTournamentEvent(GetPVPData);
			} else {
				GetPVPData(true, null);
			}
		} else {
			LiveEventAdvertisementTileScript.GetPvPTournamentEvent(GetPVPData);
		}
	}

	/// <summary>
	/// Ignores its arguments; player data is fetched only when none is cached, and the message
	/// filter returns true for every message type.
	/// </summary>
	void GetPVPData(bool success, Dictionary<string, object> dict) {
		if (ICMultiplayer.lastTournamentPlayerData == null) {
			Multiplayer.Multiplayer.ExecuteBlockingGetPVPData(Singleton<SessionManager>.Instance.theSession, 
				(_success, _dict) => {
					PVPRefreshCallback(_success, null);
			}, (pMessageType) => {
				return true;
			});
		} else {
			PVPRefreshCallback(true, null);
		}
	}

	/// <summary>
	/// Repopulates with serverRefresh false so it does not start another refresh, and clears
	/// IsBlockingCall whether or not the call succeeded.
	/// </summary>
	void PVPRefreshCallback(bool success, Dictionary<string, object> dict) {
		if (success && Singleton<PVPHubController>.Instance.ActiveTournament != null && ICMultiplayer.lastTournamentPlayerData != null) {
			PopulatePVP(false);
		}
		IsBlockingCall = false;
	}

	void RefreshPVPLock() {
		if (Singleton<BottomMenuController>.Instance.IsMenuUnlocked(MenuType.PVPHub)) {
			LockedOverlayObj.SetActive(false);
		}
		else {
			LockedOverlayObj.SetActive(true);
			string unlockString = Singleton<BottomMenuController>.Instance.GetMenuUnlockLevel(MenuType.PVPHub);
			// The unlock level from the bottom menu replaces the <val1> token in the localized
			// text.
			LockedText.text = LORNETIALoc.Get("!!RANK_REQUIRED").Replace("<val1>", unlockString);
		}
	}

	/// <summary>
	/// serverRefresh is true only from MenuShowFunc; the refresh callback passes false to avoid
	/// looping.
	/// </summary>
	void PopulatePVP(bool serverRefresh) {
		RefreshPVPLock();

		if (Singleton<PVPHubController>.Instance.ActiveTournament != null) {
			if (PvPTournamentName != null) {
				PvPTournamentName.text = LORNETIALoc.Get(Singleton<PVPHubController>.Instance.ActiveTournament.SeasonName).ToUpper();
			}

			if (NotorietyAmountText != null) {
				// Shows the rank points from the cached player data, or "0" until that data has
				// loaded.
				NotorietyAmountText.text = (ICMultiplayer.lastTournamentPlayerData != null ? ICMultiplayer.lastTournamentPlayerData.rankpoint.ToString() : "0");
			}

			if (PvPTournamentArt != null) {
				string sTEntryArt = null;
				PVPTournamentEntry activeTournament = ICMultiplayer.lastActiveTournamentEntry;

				if (activeTournament != null) {
					sTEntryArt = activeTournament.BannerArt;
				}
				else {
					// this shouldnt happen since the whole modal will be hidden for whatever reason
					// but just in case this happens - lets show this
					sTEntryArt = "UI/PVPOTA/FrontEnd_Fight_Panel_NoTournament_PVP";
				}

				// Skips the load while the resource manager reports an on-demand load of this path
				// into this image.
				if (!string.IsNullOrEmpty(sTEntryArt) && !LORNETIAResourceManager.Instance.IsODLLoading(sTEntryArt, PvPTournamentArt)) {
					LORNETIAResourceManager.Instance.LoadOnDemandLooseTextureToImage(sTEntryArt, PvPTournamentArt, loadTextureCallback: null);
				}
			}
		}
		else {
			if (PvPTournamentName != null) {
				PvPTournamentName.text = LORNETIALoc.Get("!!NO_ACTIVE_TOURN_TITLE");
			}
			if (NotorietyDisplayObject != null) {
				NotorietyDisplayObject.SetActive(false);
			}
			
			if(PvPTournamentArt != null) {
				LORNETIAResourceManager.Instance.LoadOnDemandLooseTextureToImage("UI/PVPOTA/FrontEnd_Fight_Panel_NoTournament_PVP", PvPTournamentArt, loadTextureCallback: null);
			}
		}

		if (serverRefresh) {
			PVPRefresh();

			// in here since its blocked till update is done
			Singleton<StackCountManager>.Instance.SubscribeToChanged(StackCountType.Stack_PVP, OnPVPStackCountChanged);
		}
	}

	void OnPVPStackCountChanged(int count) {
		// Any positive count is collapsed to -1, so the spawner only receives -1 or 0, never the
		// actual number.
		StackSpawners[1].SetCount(count > 0 ? -1 : 0);
	}

	/// <summary>
	/// An ended or absent tournament only shows a popup and leaves the select lock off. Otherwise
	/// the lock is taken, and it is kept only when BlockTournamentAccessIfRequested returns true; a
	/// failed OnClickRivalries hides the busy indicator, but the lock stays set until
	/// DeactivateSelect or the next focus.
	/// </summary>
	public void OnClickPVP() {
		if (SelectActivated)
			return;

		int vSeconds = Singleton<PVPHubController>.Instance.SecondsUntilTournamentEnd(Singleton<PVPHubController>.Instance.ActiveTournament);
		if (vSeconds <= 0) {
			string popupTitle = LORNETIALoc.Get("!!NO_ACTIVE_TOURN_TITLE");
			string popupMessage = LORNETIALoc.Get("!!NO_ACTIVE_TOURN_DESC");

			Singleton<SimplePopupController>.Instance.ShowMessage(popupTitle, popupMessage);
			return;
		}

		SelectActivated = true;

		bool vJustHitAuthenHack = Singleton<UserSuspensionManager>.Instance.BlockTournamentAccessIfRequested();

		if (vJustHitAuthenHack) {
			this.ShowBusy();

			Singleton<PVPHubController>.Instance.OnClickRivalries((success) => {
				if (!success) {
					this.HideBusy();
				}
			});
		} else {
			SelectActivated = false;
		}
	}

	public void DeactivateSelect() {
		SelectActivated = false;
	}

	void PopulatePVE() {
		if (MisaFen.Singleton<TutorialController>.HasInstance) {
			if (this.Buttons[0] != null) {
				// Nulling the slot after destroying the component means the null check above stops
				// this from running again.
				if (MisaFen.Singleton<TutorialController>.Instance.IsBlockActive("Meta2_v2") || MisaFen.Singleton<TutorialController>.Instance.IsBlockActive("Meta3_v2")) {
					Button tntButton = this.Buttons[0].gameObject.GetComponent<Button>();
					IgnoreButtonInput tntIntput = this.Buttons[0].gameObject.GetComponent<IgnoreButtonInput>();
					if (tntButton != null) {
						DestroyImmediate(tntButton);
					}
					this.Buttons[0] = null;
				}
			}
		}

		// The quest is refreshed in both branches because the PvE tile art and the focus league in
		// OnClickPVE depend on it.
		if (MisaFen.Singleton<TopMenuTitleBarController>.Instance.IsTitlebarEnabled()) {
			this.QuickNavParent.SetActive(true);
			this.PopulateQuickNavInfo();
		}
		else {
			this.QuickNavParent.SetActive(false);
			this.RefreshQuickNavInfo();
		}

		if (PVETileImage != null && mQuickNavQuest != null && !string.IsNullOrEmpty(mQuickNavQuest.League.BookTexture)) { 
			LORNETIAResourceManager.Instance.LoadOnDemandLooseTextureToImage(mQuickNavQuest.League.BookTexture, PVETileImage, loadTextureCallback: null);
		}

		if (this.CompRateRoadStarsText != null) {
			CompRateRoadStarsText.text = this.GetTotalPVEStarProgression();
		}

		if (Singleton<PVEStackCountManager>.Instance.IsMainCampaignUnseen()) {
			this.StackSpawners[0].gameObject.SetActive(true);
			// The campaign badge shows "!" while the main campaign has unseen content, and is
			// hidden otherwise.
			this.StackSpawners[0].SetCountString("!");
		} else {
			this.StackSpawners[0].gameObject.SetActive(false);
		}
	}

	/// <summary>
	/// Takes the first league of each non-empty book whose QuestLine is 0, skipping League_FTUE,
	/// and asks MainMenuController to fill a temporary CircuitTileCell with its progress before
	/// summing. Two books at 5/30 and 12/30 give "17 / 60"; no matching leagues gives "0 / 0".
	/// </summary>
	string GetTotalPVEStarProgression() {
		string retVal = string.Empty;

		List<LeagueData> allStartingLeagues = new List<LeagueData>();
		Dictionary<string, List<LeagueData>> dict = LeagueDataManager.BookDict;

		foreach (KeyValuePair<string, List<LeagueData>> bookSet in dict) {
			if (bookSet.Value == null || bookSet.Value.Count < 1) {
				continue;
			}

			if (bookSet.Value[0].QuestLine == 0 && bookSet.Value[0].ID != "League_FTUE") {
				allStartingLeagues.Add(bookSet.Value[0]);
			}
		}

		List<CircuitTileCell> tTiles = new List<CircuitTileCell>();
		foreach (LeagueData leagueData in allStartingLeagues) {
			CircuitTileCell tCell = new CircuitTileCell();
			tCell.League = leagueData;
			tCell.DataPopulateCallback = null;
			MisaFen.Singleton<MainMenuController>.Instance.GetStarProgress(tCell, false);
			tTiles.Add(tCell);
		}

		int tOverAllStarCount = 0, tLimitOfStars = 0;
		foreach (CircuitTileCell tCell in tTiles) {
			tOverAllStarCount += tCell.Progress.CurrentStars;
			tLimitOfStars += tCell.Progress.TotalStars;
		}

		retVal = string.Format("{0} / {1}", tOverAllStarCount, tLimitOfStars);
		return retVal;
	}

	/// <summary>
	/// The select lock stays set after queuing the push; the focus league is null when there is no
	/// quick-nav quest.
	/// </summary>
	public void OnClickPVE() {
		if (SelectActivated)
			return;

		SelectActivated = true;

		UIScreen.ScreenInfo info = new UIScreen.ScreenInfo();
		info.Add("mode", ModeSelectPVEController.Mode.PVE);
		info.Add("focusLeague", mQuickNavQuest == null ? null : mQuickNavQuest.League);
		Singleton<UIManager>.Instance.QueuePush("frontEnd_battle_pve", info);

	}

	public QuestData QuickNavQuest { get { return this.mQuickNavQuest; } }
	/// <summary>
	/// Builds "BOOK - \nLEAGUE (NORMAL)" from localized, upper-cased names; without a quest or
	/// league, the IDs passed to localization stay empty.
	/// </summary>
	private void PopulateQuickNavInfo() {
		this.RefreshQuickNavInfo();

		if (this.QuestName) {
			string tBookID = string.Empty;
			string tLeagueID = string.Empty;
			string tQuestID = string.Empty;

			if (this.mQuickNavQuest != null && this.mQuickNavQuest.League != null) {
				tBookID = this.mQuickNavQuest.League.BookName;
				tLeagueID = this.mQuickNavQuest.League.Name;
				tQuestID = this.mQuickNavQuest.LevelName;
			}

			StringBuilder tOutputSB = new StringBuilder();
			tOutputSB.Append(LORNETIALoc.Get(tBookID).ToUpper());
			tOutputSB.Append(" - ");
			tOutputSB.Append("\n");
			tOutputSB.Append(LORNETIALoc.Get(tLeagueID).ToUpper());
			tOutputSB.Append(" (");
			string tHighlightInProceess = LORNETIALoc.Get("!!MODE_NORMAL");
			tOutputSB.Append(tHighlightInProceess.ToUpper());
			tOutputSB.Append(")");

			this.QuestName.text = tOutputSB.ToString();
		}
	}

	/// <summary>
	/// After the FTUE, a furthest quest still in the FTUE league is replaced by DefaultQuestID, and
	/// that ID is also written into the save data as the last active quest.
	/// </summary>
	void RefreshQuickNavInfo() {
		this.mQuickNavQuest = Singleton<PlayerInfoScript>.Instance.SaveData.PVEProgressionData.FindFurthestQuest();		

		if (MisaFen.Singleton<TutorialController>.Instance.IsFTUEComplete() && this.mQuickNavQuest != null && this.mQuickNavQuest.League != null && this.mQuickNavQuest.League.ID == "League_FTUE") {
			Singleton<PlayerInfoScript>.Instance.SaveData.PVEProgressionData.LastActiveQuest = this.DefaultQuestID;
			this.mQuickNavQuest = QuestDataManager.Instance.GetData(this.DefaultQuestID);		
		}
	}

	/// <summary>
	/// Only acts when the quest's league is active, clearing the unlock features before the
	/// coroutine goes to the map for that quest.
	/// </summary>
	public void OnClickQuickNav() {
		if (this.mQuickNavQuest != null && this.mQuickNavQuest.League != null) {
			bool tIsLeagueActive = LeagueDataManager.IsLeagueActive(this.mQuickNavQuest.League);
			if (tIsLeagueActive) {
				MisaFen.Singleton<PlayerInfoScript>.Instance.SaveData.PVEProgressionData.ClearAllUnlockFeatures();

				StartCoroutine(MainMenuController.Instance.GoToMapDirectlyAfterBattle(this.mQuickNavQuest.ID, false));
			}
		}
	}

	/// <summary>
	/// The first daily-league card wins and is initialised and refreshed before the tile is
	/// populated. The end callback is removed before it is added, so repeated populates leave one
	/// subscription; with no daily card the tile is hidden.
	/// </summary>
	void PopulateDaily() {
		if(dailyTile == null) {
			GameObject vView = UnityExtensions.InstantiateAsChild(fightCardRoot, fightCardTemplate);
			dailyTile = vView.GetComponent<FightCardSelectTile>();
		}

		foreach(FightCard card in Singleton<FightCardManager>.Instance.GetCurrentFightCards()) {
			if(card.League.DailyLeague) {
				card.Init();
				card.RefreshJoinState();
				card.RefreshWrestlerList ();
				dailyTile.Populate(card);
				dailyTile.endCallback -= OnFightCardEnd;
				dailyTile.endCallback += OnFightCardEnd;
 
				dailyTile.gameObject.SetActive(true);
				return;
			}
		}

		//hide the modal if there isn't any
		dailyTile.gameObject.SetActive(false);
	}

	/// <summary>
	/// Clicks the tile only when it currently shows the card for the given league ID.
	/// </summary>
	public void OpenTile(string _league_id) {
		if(dailyTile != null && dailyTile.currentFightCard != null && dailyTile.currentFightCard.League != null && dailyTile.currentFightCard.League.ID == _league_id) {
			dailyTile.OnClick();
		}
	}

	//if the fight is over slash the modal
	void OnFightCardEnd(FightCardSelectTile tile) {
		// Repopulating afterwards may show another daily card, or keeps the tile hidden if there
		// is none.
		tile.gameObject.SetActive(false);

		PopulateDaily();
	}
}
