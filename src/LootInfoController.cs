/*
 * Shows the possible rewards for one quest or for a whole fight-card event and, depending on its
 * mode, lets the player run simulated battles for them. The static factory methods put a quest or
 * fight card, a mode and options into a ScreenInfo and queue the prefab. PushRoutine unpacks that
 * info, then fills the one-time reward, the reward grids and the sim controls. A sim press
 * subscribes a handler to ICMultiplayer's sim event and blocks on a server op. The handler
 * switches Mode to a result state, rebuilds the controls and starts a coroutine that reveals prize
 * tiles one at a time. For fight-card sims, missing currencies are converted one store item at a
 * time, and the press handler then runs again.
 */
using MisaFen;
using Multiplayer;
using System;
using System.Collections;
using System.Collections.Generic;
using System.Text;
using TMPro;
using UnityEngine;
using UnityEngine.UI;

public class LootInfoController : PopupContentScreen
{
	/// <summary>
	/// Prefab name that both factory methods pass to UIManager.QueuePush.
	/// </summary>
	public const string prefabName 		= "frontEnd_loot_info";
	/// <summary>
	/// Keys shared between the factory methods and PushRoutine; PushRoutine reads whatever keys are
	/// present and keeps the defaults for the rest.
	/// </summary>
	public const string infoQuest  		= "quest";
	public const string infoMode   		= "mode";
	public const string infoDiff   		= "difficulty";
	public const string infoItemHighlight = "itemToHighlight";
    public const string infoFightCard = "fightCard";
    public const string infoJoinWrestlers = "joinWrestlers";

    [Header ("Loot Info Screen")]
	public LORNETIATextMeshProUGUI battleNameText;
	public GameObject oneTimeCheckMark;
	public Transform oneTimeAttachNode;
    public GameObject rewardTilePrefab;
	public GridLayoutGroup rewardGrid;
	public GridLayoutGroup rewardGridLoot;
    public ScrollRect scroller;

    [Header ("Sim Related Stuff")]
	public GameObject simGroup;
	public GameObject simNotAvailableGroup;
	public GameObject simRewardsGroup;
    public GameObject sliderGroup;

    public GameObject buttonUnlockObj;
	public GameObject buttonGetMoreObj;

	public GameObject sliderSegObj;
	public Transform sliderSegLayout;

	public LORNETIATextMeshProUGUI simGroupHeaderText;
	public LORNETIATextMeshProUGUI ticketsCountText;

	public LORNETIATextMeshProUGUI sliderMinText;
	public LORNETIATextMeshProUGUI sliderMaxText;
	public LORNETIATextMeshProUGUI sliderCurrentText;
	public LORNETIATextMeshProUGUI simButtonCostText;

	public LORNETIATextMeshProUGUI playLimitUnlockCostText;

	public Button sliderButtonMinus;
	public Button sliderButtonPlus;
	public Slider selectionSlider;


	public Button simButton;
	public Button simAgainButton;
	
	public Color simPipingReadyColor;
	public Color simPipingNotReadyColor;

	public Image[] simColorPiping;

	public UIToolTipController.Config infoTTipConfig;
	public GameObject toolTipRoot;

    [Header ("Sim Event")]
    public GameObject HeaderGroup;
    public GameObject SimButton;
    public GameObject SimEventButton;
    public GameObject SimAnimation;

    public GameObject rewardGuaranteedHeader;
	public GridLayoutGroup rewardGridGuaranteed;
	public Image SimEventButtonFightCardCurrencyIcon;
	public LORNETIATextMeshProUGUI SimEventButtonFightCardCurrenyVal;
	public LORNETIATextMeshProUGUI SimEventButtonHealthPackCurrenyVal;

	public GameObject FightCardCurrencyGroup;
	public GameObject HealthPackCurrencyGroup;

	public Image FightCardCostIcon;
	public LORNETIATextMeshProUGUI FightCardCostVal;
	public LORNETIATextMeshProUGUI SimTicketCostVal;
	public LORNETIATextMeshProUGUI HealthPackCostVal;

	public GameObject FightCardCostGroup;
	public GameObject SimTicketCostGroup;
	public GameObject HealthPackCostGroup;

	public Color SufficientFundColor;
	public Color InsufficientFundColor;

	[Header ("Sim Reward Presentation")]
	public LORNETIATextMeshProUGUI rewardsTitleText;
	public Transform prizeLayoutGrid;
	public GameObject prizePrefab;
	public float initialPresentationWait = 1.0f;
	public float presentationWait = 0.5f;
	public ScrollRect prizeLayoutScrollRect;

	/// <summary>
	/// Public and static so other code can read it; this class only ever sets it to true, in
	/// OnPressSimEvent.
	/// </summary>
	public static bool bSimPurchase;

	/// <summary>
	/// Stays LOOT when the ScreenInfo has no mode key, which hides every sim group.
	/// </summary>
	protected LootInfoMode Mode = LootInfoMode.LOOT;

	/// <summary>
	/// Range of the sim-count slider, recomputed by each UpdateSimState; it is 0..0 when no sim is
	/// possible and 1..N otherwise.
	/// </summary>
	protected int sliderMin;
	protected int sliderMax;

	/// <summary>
	/// Null when the popup was opened for a whole fight-card event; many branches below pick event
	/// or quest behaviour from this alone.
	/// </summary>
	protected QuestData Quest;
    /// <summary>
    /// On the quest path this comes from a league lookup, and the code checks it for null there; on
    /// the event path it is the card passed in.
    /// </summary>
    protected FightCard fightCard;
    protected List<string> joinWrestlers;

    protected int Difficulty;
	/// <summary>
	/// Number of sims the player picked; UpdateSimState resets it to sliderMin and the slider
	/// handlers keep it in step with the slider.
	/// </summary>
	protected int selectedLevel;

	/// <summary>
	/// True for a quest in a fight-card league; such a quest is simmed once, with no slider.
	/// </summary>
	protected bool bOneTime = false;

	/// <summary>
	/// Set after a successful sim and read only by CloseScreen, which acts on them as the popup
	/// closes.
	/// </summary>
	protected bool bTriggerQuestUnlock = false;
    protected bool bTriggerFightCardResultScreen = false;
	protected string highlightedItemID;

	/// <summary>
	/// Handle of the running replay-limit countdown, so UpdateSimState can stop it before it might
	/// start another.
	/// </summary>
	private Coroutine coReplayRefreshTimer;
	/// <summary>
	/// Player rank level captured just before a sim starts, compared after the reveal to detect a
	/// level-up.
	/// </summary>
	private int preSimPlayerLevel;
	/// <summary>
	/// Holds the sim rewards between the sim callback and the PVE progress refresh that must finish
	/// before they are shown.
	/// </summary>
	private List<RewardEntry> simRewardResult;

	/// <summary>
	/// Loot-crate rewards built by PopulateGrid; they are also sent to analytics when a sim starts.
	/// </summary>
	private List<RewardRangeEntry> rewardsLoot = new List<RewardRangeEntry>();
	private Coroutine RewardsSequence;
	/// <summary>
	/// Store item chosen for the sim-ticket upsell, kept between the confirm modal and the
	/// conversion; StartConvert clears it.
	/// </summary>
	private StoreData storeData;

	/// <summary>
	/// Queues the popup for a quest; PushRoutine shows difficulty 0 as normal mode and any other
	/// value as hard.
	/// </summary>
	public static void CreateLootInfoPopup (QuestData _quest, LootInfoMode _mode, int _difficulty, string highlightedItem = null)
	{
		UIScreen.ScreenInfo info = new UIScreen.ScreenInfo ();
		info.Add (infoQuest, _quest);
		info.Add (infoMode, _mode);
		info.Add (infoDiff, _difficulty);
		// The key is added only when an item is given, so PushRoutine leaves highlightedItemID
		// unset and no tile is highlighted.
		if (highlightedItem != null) {
			info.Add (infoItemHighlight, highlightedItem);
		}

		UIManager.Instance.QueuePush (prefabName, info);
	}

    /// <summary>
    /// Event variant: with no quest key, PushRoutine takes the fight-card branch, Quest stays null
    /// and the difficulty comes from the card itself.
    /// </summary>
    public static void CreateLootInfoPopup(FightCard fightCard, List<string> joinWrestlers, LootInfoMode _mode)
    {
        UIScreen.ScreenInfo info = new UIScreen.ScreenInfo();
        info.Add(infoFightCard, fightCard);
        info.Add(infoMode, _mode);
        info.Add(infoJoinWrestlers, joinWrestlers);

        UIManager.Instance.QueuePush(prefabName, info);
    }

    /// <summary>
    /// Difficulty is reset to 0 first, so a quest opened without a difficulty key shows as normal.
    /// If both a quest and a fight card were present, the quest branch wins.
    /// </summary>
    public override IEnumerator PushRoutine (UIScreen.ScreenInfo info)
	{
		Difficulty = 0;
		if (info.KeyExists (infoQuest)) {
			Quest = info.TryGet<QuestData> (infoQuest);
			// On the quest path the league's fight card is still looked up, so that quests in
			// fight-card leagues can show the card's tier reward and loot tables.
			fightCard = FightCardManager.Instance.GetFightCardOfLeagueID(Quest.League.ID);
			if (info.KeyExists (infoDiff)) {
				Difficulty = info.TryGet<int> (infoDiff);
			}
		} else if (info.KeyExists (infoFightCard)) {
			fightCard = info.TryGet<FightCard> (infoFightCard);
            joinWrestlers = info.TryGet<List<string>> (infoJoinWrestlers);
            Difficulty = fightCard.difficulty;
		}

		if (info.KeyExists (infoMode)) {
			Mode = info.TryGet<LootInfoMode> (infoMode);
		}
		if (info.KeyExists (infoItemHighlight)) {
			highlightedItemID = info.TryGet<string> (infoItemHighlight);
		}

		// LOOT mode always uses the loot title; sim modes use the quest sim title, or the event
		// title with <Event> replaced by the localized league name.
		if (Mode == LootInfoMode.LOOT) {
			SetTitle ("!!LOOT_INFO", false, -1.0f);
		} else {
			if (Quest != null) {
				SetTitle ("!!SIM_POPUP_TITLE", false, -1.0f);
			} else {
				SetTitle (LORNETIALocalization.Get("!!SIM_EVENT_POPUP_TITLE").Replace("<Event>", LORNETIALocalization.Get(fightCard.League.Name)), false, -1.0f);
			}
		}
		// Builds an upper-case two-line header such as "BOOK - " then "LEAGUE (HARD)" for
		// Difficulty 1; on the event path no header is written here.
		if (Quest != null) {
			string bookName = "";
			string leagueName = "";
			string questName = "";

			bookName = Quest.League.BookName;
			leagueName = Quest.League.Name;
			questName = Quest.LevelName;

			StringBuilder title = new StringBuilder ();

			title.Append (LORNETIALocalization.Get(bookName).ToUpper());
			title.Append (" - ");
			title.Append ("\n");
			title.Append(LORNETIALocalization.Get(leagueName).ToUpper());
			title.Append (" (");
			string battleMode = Difficulty == 0 ? LORNETIALocalization.Get("!!MODE_NORMAL") : LORNETIALocalization.Get("!!MODE_HARD");
			title.Append (battleMode.ToUpper());
			title.Append (")");

			battleNameText.text = title.ToString ();
		}

		// PopulateGrid also fills rewardsLoot, which OnPressSim and OnPressSimEvent later pass to
		// analytics.
		PopulateOneTimeReward ();
		PopulateGrid ();
		UpdateSimState ();


		// The base routine runs only after all content is filled, so the popup is presented with
		// its data in place.
		return base.PushRoutine (info);
	}

	/// <summary>
	/// Hides every sim group, recomputes the slider range from current balances and replay limits,
	/// rebuilds the slider and then shows only the group that matches Mode. It runs on push, after
	/// sim results, after the countdown ends, after an unlock and after a conversion, so each call
	/// starts from a blank state rather than relying on the previous one.
	/// </summary>
	private void UpdateSimState ()
    {
        simGroup.SetActive (false);
		simNotAvailableGroup.SetActive (false);
		simRewardsGroup.SetActive (false);
        SimAnimation.SetActive (false);
        sliderGroup.SetActive (false);
        buttonUnlockObj.SetActive (false);
        buttonGetMoreObj.SetActive (false);

		// Read fresh on each call, so a rebuild after a conversion or a sim shows the new balance.
		int simTickets = PlayerInfoScript.Instance.SaveData.ResourcesData.GetCurrencyAmount("SimTicket");
		int limitTries = 0;
		string limitGoodUntil = string.Empty;

		bOneTime = Quest != null && Quest.League.IsFightCard;
		if (Quest != null) {
			if (bOneTime) {
                sliderMax = 1;
			}
            else if (PlayerInfoScript.Instance.SaveData.PVEProgressionData.GetLimitedPlayInfo(Difficulty, Quest, out limitTries, out limitGoodUntil))
			{
                sliderMax = Mathf.Min(limitTries, simTickets);
			}
			else {
				sliderMax = simTickets;
			}
            // Quest sims are capped at 20 per run; for example, 35 tickets with no limit gives 20.
            sliderMax = Mathf.Min(20, sliderMax);
		}
		else {
			// Event sims are not capped by sim tickets here; their costs are shown separately and
			// any missing currency is converted when the sim starts.
			sliderMax = MiscParams.MaxSimFightCardCap;
		}

		// Stops any earlier countdown, so two coroutines never write the header at the same time.
		if (coReplayRefreshTimer != null) {
			StopCoroutine (coReplayRefreshTimer);
		}

		// With a cap of 0 the whole range collapses to 0..0 and selectedLevel becomes 0, which
		// disables the sim button below.
		sliderMin = sliderMax > 0 ? 1 : 0;
		selectedLevel = sliderMin;

		ticketsCountText.text = simTickets.ToString ();

		if (bOneTime) {
			sliderButtonPlus.gameObject.SetActive (false);
			sliderButtonMinus.gameObject.SetActive (false);
			sliderSegLayout.gameObject.SetActive (false);
			selectionSlider.gameObject.SetActive (false);
		} else {
			sliderButtonPlus.gameObject.SetActive (true);
			sliderButtonMinus.gameObject.SetActive (true);
			sliderSegLayout.gameObject.SetActive (true);
			selectionSlider.gameObject.SetActive (true);
			sliderMinText.text = sliderMin.ToString ();
			sliderMaxText.text = sliderMax.ToString ();

			sliderSegLayout.DestroyAllChildren ();

			// One segment per step beyond the minimum; for example, a range of 1..5 creates 4
			// segments.
			for (int i = 0; i < (sliderMax - sliderMin); i++) {
				GameObject segSliceGO = sliderSegLayout.InstantiateAsChild (sliderSegObj);
				segSliceGO.SetActive (true);
			}

            if (selectedLevel == 0) {
                selectionSlider.minValue = sliderMin;
                selectionSlider.maxValue = sliderMax;
            } else {
                selectionSlider.maxValue = sliderMax;
                selectionSlider.minValue = sliderMin;
            }
			// The value is set after both bounds, so it lands inside the new range.
			selectionSlider.value = sliderMin;
		}
				
		simButton.interactable = true;

        // Enabled again on the next rebuild if sims have become possible.
        if (sliderMax <= 0) {
            simButton.interactable = false;
        }

		// Becomes true only when the slider group is shown, and drives the colour of every piping
		// image at the end.
		bool readyState = false;
		switch (Mode) {
		case LootInfoMode.LOOT:
			break;
		case LootInfoMode.SIM_AVAILABLE:
			simGroup.SetActive (true);
			// Without an expiry string, secLeft stays 0 and the unlock branch below cannot be
			// chosen.
			double secLeft = 0.0;
            DateTime limitRefreshDate = new DateTime ();
            if(!string.IsNullOrEmpty(limitGoodUntil))
            {
                // The expiry string is parsed and compared with the server's UTC clock, so the
                // result does not depend on the device clock.
                limitRefreshDate = DateTime.Parse (limitGoodUntil);
                secLeft = GetSecondTillEnd (limitRefreshDate);
            }

			// Out of tries and still waiting for the refresh: offers a paid unlock for
			// RefreshCost. The <time> tag starts blank, and the countdown coroutine fills it in
			// once per second.
			if (Quest != null && limitTries <= 0 && secLeft > 0) {
				string limitUnlockStr = LORNETIALocalization.Get ("!!SIM_LIMIT_UNLOCK_DESC");

				playLimitUnlockCostText.text = Quest.RefreshCost.ToString ();
				
				buttonUnlockObj.SetActive (true);
				limitUnlockStr = limitUnlockStr.Replace ("<time>", string.Empty);

				if (!string.IsNullOrEmpty(limitGoodUntil))
				{
					coReplayRefreshTimer = StartCoroutine (UpdateRefreshTimerCo (limitRefreshDate));
				}
				simGroupHeaderText.text = limitUnlockStr;
			}
			else if (Quest != null && simTickets <= 0) {
				simGroupHeaderText.text = LORNETIALocalization.Get ("!!SIM_GET_TICKETS_DESC");
				buttonGetMoreObj.SetActive (true);
			}
			else if (sliderMax > 0)
            {
				simGroupHeaderText.text = LORNETIALocalization.Get ("!!SIM_SLIDER_DESC");
				sliderGroup.SetActive (true);
				readyState = true;
			}

			if (Quest != null) {
				FightCardCurrencyGroup.SetActive (false);
				HealthPackCurrencyGroup.SetActive (false);
				// One-time fight-card quests hide the header text and always show a cost of 1.
				if (Quest.League.IsFightCard) {
					simGroupHeaderText.gameObject.SetActive (false);
					simButtonCostText.text = "1";
				} else {
					simGroupHeaderText.gameObject.SetActive (true);
				}
			} else {
				// Event path: shows the player's balances and the three costs for the current
				// selectedLevel, which starts at sliderMin; each cost group hides itself when its
				// cost is 0.
				CurrencyData currency = fightCard.Data.TicketCurrency;
				int currentFightCardTicket = PlayerInfoScript.Instance.SaveData.ResourcesData.GetCurrencyAmount(currency.ID);
				int healthPacks = PlayerInfoScript.Instance.SaveData.ResourcesData.HealthPack;
				FightCardCurrencyGroup.SetActive (true);
				HealthPackCurrencyGroup.SetActive (true);
				simGroupHeaderText.gameObject.SetActive (false);

				currency.LoadTextureToImage (SimEventButtonFightCardCurrencyIcon);
				SimEventButtonFightCardCurrenyVal.text = currentFightCardTicket.ToString ();
				SimEventButtonHealthPackCurrenyVal.text = healthPacks.ToString ();

				currency.LoadTextureToImage (FightCardCostIcon);
				FormatSimCostText (FightCardCostGroup, FightCardCostVal, currentFightCardTicket, GetFightCardTicketCost (selectedLevel));
				FormatSimCostText (SimTicketCostGroup, SimTicketCostVal, simTickets, GetSimTicketCost (selectedLevel));
				FormatSimCostText (HealthPackCostGroup, HealthPackCostVal, healthPacks, GetHealthPackCost ());
			}

			// Fires every time the popup is rebuilt in SIM_AVAILABLE mode, including after sims
			// and conversions.
			WPAnalyticsManager.Instance.TriggerInterstitialForLeanPlum ("trigger.interstitial_sim");
			break;
		case LootInfoMode.SIM_NOT_AVAILABLE:
			simNotAvailableGroup.SetActive (true);
            break;
        // A one-time quest cannot be simmed again, so the sim-again button is hidden.
        case LootInfoMode.SIM_COMPLETE:
                simRewardsGroup.SetActive(true);
                simAgainButton.gameObject.SetActive(false);
                break;
        case LootInfoMode.SIM_RESULT:
            simRewardsGroup.SetActive (true);
			break;
		}

		// Every piping image gets the same colour: the ready colour only when the slider is
		// available.
		foreach (Image img in simColorPiping) {
			img.color = readyState ? simPipingReadyColor : simPipingNotReadyColor;
		}
    }

	/// <summary>
	/// Hides the group when nothing is due. Otherwise it writes the cost as a TextMeshPro rich-text
	/// colour tag, using the insufficient colour when the balance is below the cost; for example, a
	/// balance of 2 against a cost of 3 uses InsufficientFundColor.
	/// </summary>
	private void FormatSimCostText(GameObject group, LORNETIATextMeshProUGUI text, int inventory, int cost) {
		if (cost <= 0) {
			group.SetActive (false);
		} else {
			group.SetActive (true);
			Color color = inventory < cost ? InsufficientFundColor : SufficientFundColor;
			text.text = string.Format ("<color=#{0}>{1}</color>", color.ToHexString (), cost);
		}
	}

    /// <summary>
    /// Adds nothing to the base pop behaviour.
    /// </summary>
    public override IEnumerator PopRoutine ()
    {
        return base.PopRoutine ();
    }

	/// <summary>
	/// Quest path: shows a single one-time reward tile, taken from the quest's GuaranteedDrop or
	/// from the fight card's tier, plus a check mark when the quest already has stars. Event path:
	/// shows the event sim button and one guaranteed tile for each battle at the card's difficulty.
	/// </summary>
	private void PopulateOneTimeReward() {
		if (Quest != null) {
			HeaderGroup.SetActive (true);
			SimButton.SetActive (true);
			SimEventButton.SetActive (false);

			rewardGuaranteedHeader.SetActive (false);
			rewardGridGuaranteed.gameObject.SetActive (false);
				
			// With a fight card, the tier reward indexed by the quest's position in the league
			// replaces the quest's own guaranteed drop.
			RewardEntry re = fightCard == null ? Quest.GuaranteedDrop : GetFightCardOneTimeReward(fightCard, Quest);
			if (re != null) {
				GameObject obj = oneTimeAttachNode.InstantiateAsChild (UIPrefabs.GetPrefab("all_item_tile"));
				ItemTileScript ItemTile = obj.GetComponent<ItemTileScript> ();
				if (ItemTile != null) {
					ItemTile.SetNoRedirectFlag (true);
					ItemTile.Populate (re);
				}

				// Stars are looked up at the player's game difficulty, not at the Difficulty this
				// popup was opened with.
				int gameDifficulty = PlayerInfoScript.Instance.SaveData.PlayerData.GetGameDifficulty();
				int starCount;
				PlayerInfoScript.Instance.SaveData.PVEProgressionData.GetQuestStarCount(gameDifficulty, Quest, out starCount);
				bool state = starCount > 0;
				oneTimeCheckMark.SetActive(state);
			} else {
				oneTimeCheckMark.SetActive(false);
			}

		} else {
			HeaderGroup.SetActive (false);
			SimButton.SetActive (false);
			SimEventButton.SetActive (true);

			rewardGuaranteedHeader.SetActive (true);
			rewardGridGuaranteed.gameObject.SetActive (true);

			List<QuestData> battles = fightCard.League.QuestsWithDifficulty [fightCard.difficulty];
			// Battles are walked from last to first, so the guaranteed grid lists them in reverse
			// order.
			for (int i = battles.Count - 1; i >= 0; i--) {
				QuestData battle = battles [i];
				RewardEntry re = GetFightCardOneTimeReward (fightCard, battle);
				if (re != null) {
					CreateRewardTile (rewardGridGuaranteed.gameObject, new RewardRangeEntry(re, re.Amount), rewardTilePrefab);
				}
			}
		}
	}

	/// <summary>
	/// Finds the quest's index in the league's full Quests list and returns the reward-tier item at
	/// that index; for example, the third quest reads Items[2] and needs at least 3 items. A null
	/// or unmatched quest uses index 0. It returns null when the tier is too short or when building
	/// the RewardEntry throws ArgumentException.
	/// </summary>
	private RewardEntry GetFightCardOneTimeReward(FightCard card, QuestData quest) {
		FightCardRewardsData rewardData = card.GetRewardTier ();
		int questIndex = 0;
		if (quest != null) {
			for (int i = 0; i < card.League.Quests.Count; i++) {
				if (card.League.Quests [i] == quest) {
					questIndex = i;
				}
			}
		}
		if (rewardData.Items.Length > questIndex) {
			try {
				RewardEntry re = new RewardEntry (rewardData.Items [questIndex].stringID, null, null, -1, false);

				return re;
			} catch(ArgumentException) {
				
			}
		}
		return null;
	}


	/// <summary>
	/// Collects two sets of weight tables, loot crates and basic pulls, either from the fight
	/// card's loot data for each battle or from the quest's own tables. Basic-pull rewards go to
	/// rewardGrid. Loot-crate rewards go to rewardGridLoot, each with flags marking which crates
	/// can drop it.
	/// </summary>
	private void  PopulateGrid () {
		List<RewardRangeEntry> rewardList = new List<RewardRangeEntry> ();
		// Replaced rather than cleared, so entries never build up across calls.
		rewardsLoot = new List<RewardRangeEntry> ();

        Dictionary<string, bool[]> lootCrateContentMap = new Dictionary<string, bool[]>();

		List<GachaWeightTable> lootCrates;
        List<GachaWeightTable> baseRewardWeightTables;

		if (fightCard != null) {
			List<QuestData> battles;
			// An event lists the loot of every battle at the card's difficulty; a quest with a
			// fight card lists only its own.
			if (Quest == null) {
				battles = fightCard.League.QuestsWithDifficulty [fightCard.difficulty];
			} else {
				battles = new List<QuestData>();
				battles.Add (Quest);
			}
			lootCrates = new List<GachaWeightTable> ();
            baseRewardWeightTables = new List<GachaWeightTable>();

            foreach (QuestData battle in battles) {
                FightCard refCard;
				FightCardLootData card = FightCardManager.Instance.GetFightCardLootData(battle, out refCard);
				FightCardLootEntry lootEntry = null;
				// A battle contributes nothing unless both the loot data and its fight card are
				// found.
				if (refCard != null && card != null) {
					// The loot entry is picked by the opponent talent the card assigns to this
					// battle.
					lootEntry = card.GetEntryForPower (fightCard.GetOpponentTalent(battle.ID, false));
				}

                if (lootEntry != null) {

                    // Loot Crates
                    if (lootEntry != null && lootEntry.LootBox != null) {
                        foreach (String lootItem in lootEntry.LootBox) {
                            // Table IDs that resolve to null are skipped, so they never add an
                            // empty slot.
                            GachaWeightTable weightTable = DataManager<GachaWeightDataManager, GachaWeightTable>.Instance.GetData(lootItem, true);
                            if (weightTable != null) {
                                lootCrates.Add(weightTable);
                            }
                        }
                    }

                    // Basic Pulls
                    if(lootEntry.BasicPull != null) {
                        foreach (String weightTableID in lootEntry.BasicPull) {
                            GachaWeightTable weightTable = DataManager<GachaWeightDataManager, GachaWeightTable>.Instance.GetData(weightTableID, true);
                            if (weightTable != null) {
                                baseRewardWeightTables.Add(weightTable);
                            }
                        }
                    }

                }
			}
		} else {
			lootCrates = Quest.WeightsTables;
            baseRewardWeightTables = Quest.BaseRewardWeightsTables;
		}
				
		if (lootCrates != null && lootCrates.Count > 0) {
            // The index advances for every slot, including null tables, so each flag array lines
            // up with lootCrates by position; for example, with crates [A, null, B], an item only
            // in B gets [false, false, true].
            int index = 0;
            foreach (GachaWeightTable weightTable in lootCrates) {
                if (weightTable != null) {
                    foreach (RewardEntry entry in weightTable.AllPossibleRewards) {
                        RewardManager.AddRewardToList(rewardsLoot, entry);

                        string itemID = entry.GetItemID();
                        if (!lootCrateContentMap.ContainsKey(itemID)) {
                            // Each array is sized to the number of crates and created the first
                            // time its item ID is seen, so later crates only set their own flag.
                            lootCrateContentMap.Add(itemID, new bool[lootCrates.Count]);
                        }

                        lootCrateContentMap[itemID][index] = true;
                    }
                }

                index++;
            }
		}

        if (baseRewardWeightTables != null && baseRewardWeightTables.Count > 0) {
            foreach (GachaWeightTable weightTable in baseRewardWeightTables) {
                if (weightTable == null) {
                    continue;
                }
                foreach (RewardEntry entry in weightTable.AllPossibleRewards) {
                    RewardManager.AddRewardToList(rewardList, entry);
                }
            }
        }

        if (rewardList.Count > 0) {
            RewardManager.SortRewardList(rewardList);

            foreach (RewardRangeEntry entry in rewardList) {
                CreateRewardTile(rewardGrid.gameObject, entry, rewardTilePrefab);
            }
        }

        if (rewardsLoot.Count > 0) {
			RewardManager.SortRewardList (rewardsLoot);
			foreach (RewardRangeEntry entry in rewardsLoot) {
				// Every item added to rewardsLoot above was also given a key in the map under the
				// same ID, so this lookup finds its flags.
				CreateRewardTile (rewardGridLoot.gameObject, entry, rewardTilePrefab, lootCrateContentMap[entry.Entry.GetItemID()]);
			}
		}
	}

    /// <summary>
    /// Instantiates the prefab under the root and places an item tile either in the
    /// SimRewardTileScript's attach node or, when the prefab lacks that script, in its first child.
    /// It highlights the tile whose item matches highlightedItemID and shows a range count such as
    /// "x2 - x5" when min and max differ. Returns the script, which is null for prefabs without it.
    /// </summary>
    protected SimRewardTileScript CreateRewardTile (GameObject _root, RewardRangeEntry _rre, GameObject _prefab, bool[] lootIndicators = null) {
        GameObject go = _root.InstantiateAsChild (_prefab);
        go.SetActive (true);
        Transform transReward = null;
        SimRewardTileScript simScript = go.GetComponent<SimRewardTileScript> ();
        if (simScript == null) {
            transReward = go.transform.GetChild (0);
        } else {
			transReward = simScript.rewardAttachNode.transform;
			if (_rre.Entry.GetItemID () == highlightedItemID) {
				simScript.findItemHighlight.SetActive (true);
				if (lootIndicators == null) {
					// The highlight height is 0.85 for plain tiles and 1.1 for tiles that also
					// show crate indicators.
					simScript.findItemHighlight.transform.SetLocalScaleY (0.85f);
				} else {
					simScript.findItemHighlight.transform.SetLocalScaleY (1.1f);	// Account for the crate scaling
				}
			}
        }
       
        ItemTileScript entryScript = ItemTileScript.CreateItemTile (transReward);
        if (entryScript != null) {
            entryScript.SetNoRedirectFlag (true);
			entryScript.Populate (_rre.Entry);
			if (_rre.min != _rre.max) {
				entryScript.OverrideCountDisplay (string.Format ("x{0} - x{1}", _rre.min.ToString(), _rre.max.ToString()));
			}

            if (lootIndicators != null)
            {
                entryScript.ShowLootCrates(lootIndicators);
            }
        }

        return simScript;
    }

	public void OnPressSliderPlus () {
		// Derive the level from the slider, not the level as level might be corrupted by slider's value 
		int simLevel = (int)(selectionSlider.value + 0.5f) + 1;
		// Clamped to the slider's maximum, so repeated presses stop at sliderMax.
		selectionSlider.value = Mathf.Min(simLevel, (int)selectionSlider.maxValue);
		selectedLevel = (int)selectionSlider.value;
	}

	public void OnPressSliderMinus () {
		// Derive the level from the slider, not the level as level might be corrupted by slider's value 
		int simLevel = (int)(selectionSlider.value + 0.5f) - 1;
        // Clamped to the minimum; for example, a value of 1.2 rounds to 1, minus 1 gives 0, and
        // with a minimum of 1 the result stays 1.
        selectionSlider.value = Mathf.Max(simLevel, (int)selectionSlider.minValue);
        selectedLevel = (int)selectionSlider.value;
	}

	/// <summary>
	/// Rounds the slider to the nearest whole sim (2.4 gives 2, 2.6 gives 3) and writes it back so
	/// the handle snaps. It updates the count and cost texts, and for events it recomputes the two
	/// costs that depend on the number of sims; the health-pack cost does not depend on it.
	/// </summary>
	public void OnSliderValueChanged () {
		selectedLevel = (int)(selectionSlider.value + 0.5f);
		selectionSlider.value = selectedLevel;

		simButtonCostText.text = sliderCurrentText.text = selectedLevel.ToString ();
		if (Quest == null) {
			CurrencyData currency = fightCard.Data.TicketCurrency;
			int currentFightCardTicket = PlayerInfoScript.Instance.SaveData.ResourcesData.GetCurrencyAmount(currency.ID);
			int simTickets = PlayerInfoScript.Instance.SaveData.ResourcesData.GetCurrencyAmount ("SimTicket");

			FormatSimCostText (FightCardCostGroup, FightCardCostVal, currentFightCardTicket, GetFightCardTicketCost (selectedLevel));
			FormatSimCostText (SimTicketCostGroup, SimTicketCostVal, simTickets, GetSimTicketCost (selectedLevel));
		}
	}

	public void OnPointerDownSlider () {

	}

	public void OnPointerUpSlider () {

	}

	/// <summary>
	/// Acts only for quests. Reserving the fight-card result takes precedence; otherwise a pending
	/// quest unlock disables the event tile's sim button and repopulates the map before the popup
	/// closes.
	/// </summary>
	public override void CloseScreen () {
        if (Quest != null) {
            if (bTriggerFightCardResultScreen && fightCard != null) {
                MapCylinderController.Instance.ReserveSimFightCardResult(fightCard); // We need to ensure that we show the result of the fightcard after users close the loot popup
            } else if (bTriggerQuestUnlock) {
                MapCylinderStackController cylinder = UIManager.Instance.TryGetScreen<MapCylinderStackController>();
                var tile = cylinder != null ? cylinder.eventInfoScreen : null;
                if (tile != null)
                {
                    tile.SetSimButtonInteraction(false);
                }
                MapCylinderController.Instance.Repopulate();        // Refreshing the quest map, making replayed quest star disappears || refreshing don't clear NextQuestsUnlocked
            }
        }
        base.CloseScreen ();
	}

	/// <summary>
	/// Starts a quest sim; PopulateOneTimeReward shows SimButton only when Quest is set, and events
	/// go through OnPressSimEvent instead. One-time and replay-limited quests take the handler that
	/// refreshes PVE progress before showing results; other quests show them directly.
	/// </summary>
	public void OnPressSim () {

        if (bOneTime || Quest.ReplayLimit > 0) {
            ICMultiplayer.Instance.onProcessSimBattleUpdate += SimMatchWithReplayLimit_CompleteCallback;
        } else {
            ICMultiplayer.Instance.onProcessSimBattleUpdate += SimMatch_CompleteCallback;
        }
		// Defaults to 1 without a fight card and is raised to at least 1 with one.
		int opponentTalent = 1;
		if (fightCard != null) {
			opponentTalent = Math.Max (1, fightCard.GetOpponentTalent (Quest.ID, true));
		}

		// Saved so the reveal sequence can tell whether the sim caused a level-up.
		preSimPlayerLevel = PlayerInfoScript.Instance.SaveData.PlayerData.RankXpLevelData.mCurrentLevel;
		WPAnalyticsManager.Instance.StartSimBattle (selectedLevel, Quest, Difficulty, rewardsLoot);

		TFServerOp simOp = Multiplayer.Multiplayer.SimulateMatch (	SessionManager.Instance.theSession,
																	Quest.League.BookID,
																	Quest.League.ID,
																	Quest.ID,
																	Difficulty,
																	selectedLevel,
																	opponentTalent);
		
		// The block is registered before the op executes, so the UI waits for the SIMULATE_MATCH
		// reply.
		ICMultiplayer.Instance.BlockTillMessage (ICMPMessageType.SIMULATE_MATCH, null, simOp);
		simOp.Execute ();
	}

	/// <summary>
	/// Keeps the rewards and refreshes PVE progress first, so replay counts and free plays are
	/// current before the popup rebuilds.
	/// </summary>
	private void SimMatchWithReplayLimit_CompleteCallback(List<RewardEntry> _rewards) {
        simRewardResult = _rewards;
		PlayerInfoScript.Instance.SaveData.PVEProgressionData.RefreshPVEProgress (SimMatch_RefreshPVEProgress_CompleteCallback);
	}

	/// <summary>
	/// Proceeds only when rewards are waiting, and clears them afterwards, so a second refresh
	/// callback cannot present the same rewards again. For events it copies UsedFreePlayCount from
	/// the manager's card, so GetFightCardTicketCost sees the free plays just used.
	/// </summary>
	private void SimMatch_RefreshPVEProgress_CompleteCallback(bool success, Dictionary<string, object> dict) {
        if (simRewardResult != null) {
			if (Quest == null && fightCard != null) {
				fightCard.UsedFreePlayCount = FightCardManager.Instance.GetFightCardOfLeagueID (fightCard.League.ID).UsedFreePlayCount;
			}
			SimMatch_CompleteCallback (simRewardResult);
			simRewardResult = null;
		}
	}
					
	/// <summary>
	/// Titles the result with the number of sims, locks sim-again until the reveal ends, switches
	/// Mode, rebuilds the controls, restarts the reveal coroutine and removes the handler it was
	/// called through.
	/// </summary>
	private void SimMatch_CompleteCallback(List<RewardEntry> _rewards) {
        string titleKey = LORNETIALocalization.Get("!!SIM_REWARDS_TITLE");
        rewardsTitleText.text = titleKey.Replace("<val1>", selectedLevel.ToString());

        simAgainButton.interactable = false;

		Mode = LootInfoMode.SIM_RESULT;

		if (bOneTime) {
			Mode = LootInfoMode.SIM_COMPLETE;
		}

		UpdateSimState();

		// A reveal that is still running is stopped, so only one sequence writes to the prize
		// grid.
		if (RewardsSequence != null) {
			StopCoroutine (RewardsSequence);
		}
		RewardsSequence = StartCoroutine (SimRewards_Presentation_Sequence(_rewards));

		// Mirrors the subscriptions: events, one-time quests and replay-limited quests subscribed
		// the replay-limit handler; all other quests subscribed this one.
		if (bOneTime || Quest == null || Quest.ReplayLimit > 0) {
			ICMultiplayer.Instance.onProcessSimBattleUpdate -= SimMatchWithReplayLimit_CompleteCallback;

			// One Time Only Success
			if (bOneTime) {
				bTriggerQuestUnlock = true;

				// A boss quest ends the league unless the state data still lists next quests, and
				// only then is the fight-card result screen reserved for CloseScreen.
				bool isEndOfTheLeague = Quest.IsBoss;

				// End of the series, double check that we don't have anymore quest to unlock
				if (isEndOfTheLeague && PlayerInfoScript.Instance.StateData.NextQuests != null && PlayerInfoScript.Instance.StateData.NextQuests.Count > 0) {
					isEndOfTheLeague = false;
				}
                if (isEndOfTheLeague)
                {
                    bTriggerFightCardResultScreen = true;
                }

				// Unlocks follow from a one-time sim as if the quest had been won with
				// MiscParams.QuestResultStarCount stars.
				PlayerInfoScript.Instance.SaveData.PVEProgressionData.ProcessUnlocks (Difficulty, Quest, MiscParams.QuestResultStarCount);
			}
		} else {
			ICMultiplayer.Instance.onProcessSimBattleUpdate -= SimMatch_CompleteCallback;
		}
	}

	/// <summary>
	/// Positive while the refresh date is still ahead of the server's UTC time, and negative once
	/// it has passed.
	/// </summary>
	private double GetSecondTillEnd (DateTime refreshDate) {
		DateTime currentTime = TFUtils.ServerTimeUtc;
		return (refreshDate - currentTime).TotalSeconds;
	}

	/// <summary>
	/// Rewrites the unlock header once per second with the time left. When the time reaches zero it
	/// writes the zero string, waits one more second, clears its handle and rebuilds the state, so
	/// the sim controls can come back.
	/// </summary>
	private IEnumerator UpdateRefreshTimerCo (DateTime refreshDate) {
		bool timeLeft = true;
		while (timeLeft) {
			double secondsTillEnd = GetSecondTillEnd (refreshDate);
			string limitUnlockStr = LORNETIALocalization.Get ("!!SIM_LIMIT_UNLOCK_DESC");
			double timerSeconds = 0;
			if(secondsTillEnd > 0) {
				timerSeconds = secondsTillEnd;
			}
			if (timerSeconds > 0) {
                limitUnlockStr = limitUnlockStr.Replace ("<time>", PlayerInfoScript.BuildSeasonDaysString((int)timerSeconds));
			} else {
                limitUnlockStr = limitUnlockStr.Replace ("<time>", PlayerInfoScript.BuildSeasonDaysString(0));
				timeLeft = false;
			}
			simGroupHeaderText.text = limitUnlockStr;

			yield return new WaitForSeconds(1.0f);
		}

		yield return new WaitForSeconds (1.0f);
		coReplayRefreshTimer = null;
		UpdateSimState ();
	}

	/// <summary>
	/// Disables scrolling, clears the grid and merges rewards by item ID; for example, two gold
	/// entries of 50 and 30 become one of 80. The sum is written into the first entry of that ID
	/// from the list. The rest are sorted with rank XP moved last, then revealed one tile every 0.2
	/// seconds before scrolling and sim-again are enabled again.
	/// </summary>
	private IEnumerator SimRewards_Presentation_Sequence (List<RewardEntry> _list) {
		prizeLayoutScrollRect.enabled = false;

		prizeLayoutGrid.DestroyAllChildren ();
		RectTransform scrollContent = prizeLayoutScrollRect.gameObject.GetComponent<RectTransform>();
		RectTransform scrollWindow = scrollContent.transform.parent.GetComponent<RectTransform>();
		
		Dictionary<string, RewardEntry> dict = new Dictionary<string, RewardEntry> ();
		
		foreach (RewardEntry entry in _list) {
			string itemID = entry.GetItemID();
			if (dict.ContainsKey (itemID)) {
				dict[itemID].Amount = (dict[itemID].Amount + entry.Amount);
			} else {
				dict.Add (itemID, entry);
			}
		}

		RewardRangeEntry xp_reward = null;
		List<RewardRangeEntry> rewards = new List<RewardRangeEntry> ();
		foreach (KeyValuePair<string, RewardEntry> pair in dict){
			RewardRangeEntry rre = new RewardRangeEntry(pair.Value);
			if (pair.Key == "PlayerRankXP")
				xp_reward = rre;
			else
				rewards.Add (rre);
		}

		RewardManager.SortRewardList (rewards);
		if (xp_reward != null)
			rewards.Add (xp_reward);
        
		// Realtime waits keep the reveal running even when the time scale is changed.
		yield return new WaitForSecondsRealtime (initialPresentationWait);
	
		foreach (RewardRangeEntry rre in rewards) {
			SimRewardTileScript simScript = CreateRewardTile (prizeLayoutGrid.gameObject, rre, prizePrefab);
			if (rre.Entry.GetItemID () == highlightedItemID) {
				simScript.findItemHighlight.SetActive (true);
			}
			if (simScript != null) {
				simScript.revealTween.Play ();
			}
			yield return new WaitForSecondsRealtime(0.2f);
			// Once the tiles overflow the window, the content is re-centred; for example, a
			// 1000-wide content in an 800-wide window is moved to x = -100.
			if (RectTransformExtensions.GetWidth(scrollContent) > RectTransformExtensions.GetWidth(scrollWindow))
				scrollContent.SetLocalPositionX((RectTransformExtensions.GetWidth(scrollWindow) - RectTransformExtensions.GetWidth(scrollContent)) / 2f);
		}

		// Compares the level saved before the sim with the current one, and adds a short pause
		// when a level-up is reported.
		bool lvlUp = PlayerInfoScript.Instance.SaveData.PlayerData.CheckForLevelUp (preSimPlayerLevel, PlayerInfoScript.Instance.SaveData.PlayerData.RankXpLevelData.mCurrentLevel, true);
		if (lvlUp) {
			yield return new WaitForSecondsRealtime(0.2f);
		}

		simAgainButton.interactable = true;
		RewardsSequence = null;
		prizeLayoutScrollRect.enabled = true;
	}

	/// <summary>
	/// Builds the confirmation text from RefreshCost and the hard currency's name, and sets the
	/// progress callback before the unlock flow starts, so UpdateSimState runs once the replay
	/// refresh completes.
	/// </summary>
	public void OnPressUnlock() {
		CurrencyData hardCurrency = DataManager<CurrencyDataManager, CurrencyData>.Instance.GetData ("HardCurrency", true);
		string desc = LORNETIALocalization.Get("!!PVE_UNLOCK_NODE_CONFIRM");
		desc = desc.Replace ("<val1>", Quest.RefreshCost.ToString() + " " + hardCurrency.CurrencyName);

		ICMultiplayer.Instance.pveProgressCallbackAfterReplayRefresh = ReplayLimitUnlock_CompleteCallback;
		
		PVEQuestInfoTileScript.ProcessClickUnlockNode (desc, Quest, OnPressUnlock, null);
	}

	/// <summary>
	/// A failed unlock leaves the popup unchanged.
	/// </summary>
	private void ReplayLimitUnlock_CompleteCallback(bool success, Dictionary<string, object> dict) {
		if (!success) {
			return;
		}
		UpdateSimState ();
	}

	/// <summary>
	/// Looks up the sim-ticket upsell and passes the same StoreData as both the item and the
	/// parameter that the confirm callback receives.
	/// </summary>
	public void OnPressGetMore () {
		storeData = DataManager<StoreDataManager, StoreData>.Instance.GetData(MiscParams.Upsell_SimTicket);

		if (storeData != null) {
			StoreConfirmModals.ShowConversionItemConfirmModal (SimTicketConvertConfirmModalCallback, storeData, storeData);
		}
	}

	/// <summary>
	/// Converts the confirmed store item; when the parameter is not a StoreData, a no-products
	/// message is shown instead.
	/// </summary>
	private void SimTicketConvertConfirmModalCallback(bool confirmed, object param)
	{
		if (confirmed)
		{
			StoreData storeData = param as StoreData;
			string id = storeData.ID;

			if (storeData == null)
			{
				SimplePopupController.Instance.ShowMessage(LORNETIALocalization.Get("!!PURCHASE_NO_PRODUCTS_TITLE"),
					LORNETIALocalization.Get("!!PURCHASE_NO_PRODUCTS_BODY"));
				return;
			}
			StartConvert(id);
		}
	}

	/// <summary>
	/// Converts the store item still held in storeData, if any.
	/// </summary>
	private void StartConvertAfterHCPurchase() {
		StoreData simTicketStoreData = DataManager<StoreDataManager, StoreData>.Instance.GetData(MiscParams.Upsell_SimTicket);

		if (storeData != null) {
			StartConvert(storeData.ID);
		}
	}

	/// <summary>
	/// Clears storeData once the conversion starts, so a later call does not convert the same item
	/// again.
	/// </summary>
	private void StartConvert(string _id) {
		CurrencyManager.Instance.ConvertCurrency(_id, ConvertCompleteCallback);
		storeData = null;
	}

	/// <summary>
	/// Runs whether or not the conversion succeeded and rebuilds in SIM_AVAILABLE mode, so the
	/// balances shown are current.
	/// </summary>
	private void ConvertCompleteCallback (bool success, Dictionary<string, object> dict) {
		// After we convert, show screen as it was
		Mode = LootInfoMode.SIM_AVAILABLE;
		UpdateSimState ();
	}

	public void OnPressSimAgain () {
		// Done Presenting Reward, show as it was
		Mode = LootInfoMode.SIM_AVAILABLE;
		UpdateSimState();
	}

	/// <summary>
	/// Events and quests use different help texts.
	/// </summary>
	public void OnPressInfo() {
		string tooltip = LORNETIALocalization.Get((Quest == null) ? "!!SIM_EVENT_HELP_TIP" : "!!SIM_HELP_TIP");

        MisaFen.Singleton<UIToolTipController>.Instance.Show(toolTipRoot, infoTTipConfig, tooltip);
	}

	/// <summary>
	/// Runs as a loop through callbacks. If any currency is short, it confirms the conversions, and
	/// ConvertAndSim calls this method again once they finish. If the currencies are enough but
	/// wrestlers need healing, it heals them and calls itself again. Only when neither is needed
	/// does it start the server sim.
	/// </summary>
	public void OnPressSimEvent() {
		int fightCardTicketAmount = PlayerInfoScript.Instance.SaveData.ResourcesData.GetCurrencyAmount (fightCard.Data.TicketCurrency.ID);
		int simTicketAmount = PlayerInfoScript.Instance.SaveData.ResourcesData.GetCurrencyAmount ("SimTicket");
		int healthPackAmoount = PlayerInfoScript.Instance.SaveData.ResourcesData.HealthPack;

		int fightCardTicketCost = GetFightCardTicketCost (selectedLevel);
		int simTicketCost = GetSimTicketCost (selectedLevel);
		int healthPackCost = GetHealthPackCost ();

		bSimPurchase = true;

		Dictionary<StoreData, int> conversion = new Dictionary<StoreData, int>();
		// The fight-card ticket conversion is looked up by the "HC_to_" prefix plus the card's
		// ticket ID.
		AddConversion (conversion, fightCardTicketAmount, fightCardTicketCost, "HC_to_" + fightCard.Data.TicketID);
		AddConversion (conversion, simTicketAmount, simTicketCost, MiscParams.Upsell_SimTicket);
		AddConversion (conversion, healthPackAmoount, healthPackCost, MiscParams.Upsell_HealthPack);

		if (conversion.Count != 0) {
			StoreConfirmModals.ShowMultiConvertModal(MultiConvertConfirmModalCallback, conversion, conversion);
		} else {
            if (healthPackCost > 0) {
                WrestlerItem[] wrestlers = fightCard.Wrestlers;
                // Only wrestlers below full HP are healed; null slots are skipped.
                List<WrestlerItem> damagedWrestlers = wrestlers.FindAll(w => w == null ? false : w.GetCurrentHP() < w.HP);
                HealingManager.Instance.HealWrestlerListWithHealthPacks(damagedWrestlers, (bool success, Dictionary<string, object> resultDictionary) => {
                    if (success) {
                        OnPressSimEvent();
                    } else {
                        LORNETIADebug.LogCriticalError("Heal Wrestler Fail");
                    }
                });
            } else {
				ICMultiplayer.Instance.onProcessSimBattleUpdate += SimMatchWithReplayLimit_CompleteCallback;
				preSimPlayerLevel = PlayerInfoScript.Instance.SaveData.PlayerData.RankXpLevelData.mCurrentLevel;
				Dictionary<string, int> powers = new Dictionary<string, int> ();
				// Sums the opponent talent for each key; for example, opponents with talent 120
				// and 80 give 200.
				foreach (KeyValuePair<string, List<WrestlerItem>> kvp in fightCard.Opponents) {
					int totalPower = 0;
					foreach (WrestlerItem w in kvp.Value) {
						totalPower += w.Talent;
					}
					powers.Add (kvp.Key, totalPower);
				}
				// Hides the sim controls and shows the animation while the server works.
				SimAnimation.SetActive(true);
				simGroup.SetActive(false);
				WPAnalyticsManager.Instance.StartSimBattle (simTicketCost, fightCard.League, Difficulty, rewardsLoot);
				
				TFServerOp simOp = Multiplayer.Multiplayer.SimulateFightCard (	SessionManager.Instance.theSession,
					fightCard.Data.ID,
					joinWrestlers.ToArray(),
					selectedLevel,
					powers,
					(bool success, Dictionary<string, object> resultDictionary) => {
						if (success) {
							// A fresh random ID identifies this sim in analytics.
							string powerUpID = System.Guid.NewGuid ().ToString ("N");

							int rewardCount = fightCard.Wrestlers.FindAll (w => w != null).Count;
							int tier = 0;
							int power = 0;
							bool autofill = false;
							FightClubController fightClub = UIManager.Instance.TryGetScreen<FightClubController>();
							if (fightClub) {
								tier = fightClub.CurrentRewardTier;
								power = fightClub.lastKnownTalent;
								autofill = fightClub.IsAutofill();
							}

							WPAnalyticsManager.Instance.TrackFightCard(WPAnalyticsManager.FightCardProgress.sim, powerUpID, fightCard.Data.ID, tier, rewardCount, power, autofill, fightCard.Data.TicketCost);
						} else {
							// On failure the popup rebuilds in SIM_AVAILABLE mode and
							// unsubscribes, so no result screen is shown later.
							Mode = LootInfoMode.SIM_AVAILABLE;
							UpdateSimState ();
							ICMultiplayer.Instance.onProcessSimBattleUpdate -= SimMatchWithReplayLimit_CompleteCallback;
						}
					});
				
				ICMultiplayer.Instance.BlockTillMessage (ICMPMessageType.SIMULATE_FIGHT_CARD, null, simOp);
				simOp.Execute ();
			}
		}
	}

	/// <summary>
	/// Adds a purchase count only when the cost exceeds the balance, rounding up to whole store
	/// purchases; for example, 7 short with 5 per purchase gives (7 + 4) / 5 = 2.
	/// </summary>
	private void AddConversion(Dictionary<StoreData, int> dict, int amountInInventory, int cost, string storeConversionId) {
		int diff = cost - amountInInventory;
		if (diff > 0) {
			StoreData storeData = DataManager<StoreDataManager, StoreData> .Instance.GetData(storeConversionId, true);
            int purchaseCount = (diff + storeData.CurrencyCountTo - 1) / storeData.CurrencyCountTo;
            dict.Add(storeData, purchaseCount);
		}
	}

	private void MultiConvertConfirmModalCallback(bool confirmed, object param)
	{
		if (confirmed)
		{
			Dictionary<StoreData, int> conversion = param as Dictionary<StoreData, int>;
			ConvertAndSim(conversion.GetEnumerator());
		}
	}

	/// <summary>
	/// Converts one entry at a time, each for count × CurrencyCountTo, and moves on only after the
	/// previous conversion succeeds. A failure logs an error and stops the chain. After the last
	/// entry, OnPressSimEvent checks the balances again.
	/// </summary>
	private void ConvertAndSim(Dictionary<StoreData, int>.Enumerator enumerator) {
		if (enumerator.MoveNext ()) {
			KeyValuePair<StoreData, int> conversion = enumerator.Current;
            CurrencyManager.Instance.ConvertCurrency(conversion.Key.ID, (bool success, Dictionary<string, object> resultDictionary) => {
				if (success) {
					ConvertAndSim(enumerator);
				} else {
					LORNETIADebug.LogCriticalError("convert currency Fail");
				}
            }, conversion.Value * conversion.Key.CurrencyCountTo);
        } else {
			OnPressSimEvent();
		}
	}

	/// <summary>
	/// Free plays left are FreePlays minus those used, never below 0, and each sim beyond them
	/// costs TicketCost; for example, 3 free with 1 used, 5 sims at 10 each gives 30.
	/// </summary>
	private int GetFightCardTicketCost(int simCount) {
		int freePlays = System.Math.Max (fightCard.Data.FreePlays - fightCard.UsedFreePlayCount, 0);
		return fightCard.Data.TicketCost * System.Math.Max (simCount - freePlays, 0);
	}

	/// <summary>
	/// Sums the packs needed to bring every non-null card wrestler to full HP; the total does not
	/// depend on the number of sims.
	/// </summary>
	private int GetHealthPackCost() {
        int healthPackNeed = 0;
        foreach(WrestlerItem wrestler in fightCard.Wrestlers) {
            if(wrestler != null)
                healthPackNeed += HealingManager.Instance.GetTotalNumHealthPacksRequiredForFullHP(wrestler);
        }
        return healthPackNeed;
    }

	/// <summary>
	/// One sim ticket per battle at the card's difficulty, per sim; for example, 4 battles and 3
	/// sims give 12.
	/// </summary>
	private int GetSimTicketCost(int simCount) {
		return fightCard.League.QuestsWithDifficulty [fightCard.difficulty].Count * simCount;
	}
}
