/*
 * Shows one confirmation modal for the fight card flow: quit or leave, loot, heal wrestlers with
 * health packs (alone or with hard currency), join a card, buy missing tickets, or report an
 * autofill failure. PushRoutine copies the ScreenInfo values into fields, then picks the title,
 * body text and the single action button for the mode. The click handlers act on those fields.
 * Joining runs from OnClickJoin to Join, or to ShowBuyPrompt, which reopens this same prefab in
 * buyConfirm mode. Buying runs from OnClickBuy to BuyTickets, then BuyTicketsAndJoin, then
 * Join(false). Most actions wait for OutroTween and turn off TweenAutomatically before
 * CloseScreen.
 */
using UnityEngine;
using MisaFen;
using System;
using System.Collections;
using System.Collections.Generic;
using System.Linq;
using TMPro;

public class FightClubModalsScript : PopupContentScreen
{
	/// <summary>
	/// ShowBuyPrompt uses this name to queue a fresh copy of this modal in buyConfirm mode.
	/// </summary>
	public const string prefabName = "frontEnd_fight_card_modals";
	/// <summary>
	/// Each mode selects its own title and body strings and exactly one action button in
	/// PushRoutine.
	/// </summary>
	public enum modalModes
	{
		quitConfirm,
		leaveConfirm,
		lootConfirm,
		healConfirm,
		healAndBuyConfirm,
		joinConfirm,
		buyConfirm,
		autoFillFailed
	}
	/// <summary>
	/// Keys under which callers place values in the ScreenInfo; PushRoutine reads them with TryGet.
	/// </summary>
	public const string infoModalMode		= "modalMode";
	public const string infoReqString		= "reqString";
	public const string infoCurrentCharBlade	= "currentCharBlade";
	public const string infoCurrentSlot			= "currentSlot";
	public const string infoCurrentWrestler		= "currentWrestler";
	public const string infoCurrentWrestlers	= "currentWrestlers";
	public const string infoPackCost		= "packCost";
	public const string infoCashCost		= "cashCost";
	public const string infoFightCard		= "fightCard";
	public const string infoJoinWrestlers	= "joinWrestlers";
	public const string infoConfirmCallback	= "confirmCall";
	public const string infoIsAutofill		= "isAutofill";
	public const string infoIsAutofillHeal	= "isAutofillHeal";
	public const string infoGoHome			= "goHome";
	public const string infoDoJoin			= "doJoin";

	private modalModes modalMode						= modalModes.quitConfirm;
	/// <summary>
	/// This same context is passed to the open, accept and decline tracking calls and to the cash
	/// pack offer, so all of them report one location.
	/// </summary>
	private WPAnalyticsManager.ProposalContext analyticsProposalContext = new WPAnalyticsManager.ProposalContext(WPAnalyticsManager.ProposalLocationType.battle, "continue");

	public LORNETIATextMeshProUGUI titleText					= null;
	public LORNETIATextMeshProUGUI bodyText 					= null;
	public LORNETIATextMeshProUGUI buyCostText				= null;
	public LORNETIATextMeshProUGUI joinCostText				= null;
	public LORNETIATextMeshProUGUI freeJoinCostText			= null;
	public LORNETIATextMeshProUGUI healCostText				= null;
	public LORNETIATextMeshProUGUI healAndBuyHealCostText	= null;
	public LORNETIATextMeshProUGUI healAndBuyCashCostText	= null;
	public LORNETIATextMeshProUGUI adsButtonText				= null;

	public GameObject buttoCloseObject				= null;
	public GameObject buttonBuyObject				= null;
	public GameObject buttonQuitObject				= null;
	public GameObject buttonLeaveObject				= null;
	public GameObject buttonJoinObject				= null;
	public GameObject buttonFreeJoinObject			= null;
	public GameObject buttonHealObject				= null;
	public GameObject buttonHealAndBuyObject		= null;
	public GameObject buttonLootObject				= null;
	public GameObject buttonAdsObject				= null;
	public GameObject buttonFindObject				= null;
	public UnityEngine.UI.Image currencyImgTicket;
	
	/// <summary>
	/// PushRoutine sets this to true on every push; OnClickClose closes the screen only while it is
	/// true.
	/// </summary>
	private bool canClose							= false;
	// used for healing
	private CharacterBladeScript currentCharBlade	= null;
	private FightClubWrestlerSlot_1_2_Script currentSlot = null;
	private WrestlerItem currentWrestler 			= null;
	private List<WrestlerItem> currentWrestlers		= null;
	// used for joining / buying tickets
	private FightCard currentFightCard				= null;
	private List<string> joinWrestlers				= null;
	/// <summary>
	/// True while a ticket purchase or join request is in flight. The cash offer's dismiss callback
	/// checks it so it doesn't turn tweens back on during a join.
	/// </summary>
	private bool mIsJoining							= false;
	private bool mightGoHome						= false;
	/// <summary>
	/// When true, OnWrestlerHealed asks the fight club controller to join once healing succeeds.
	/// </summary>
	private bool doJoin								= false;

	/// <summary>
	/// DoLeave invokes this after the modal closes; OnClickLeave, OnClickQuit and a failed ticket
	/// conversion all reach it.
	/// </summary>
	private Action mConfirmCallback					= null;

	public override void Setup()
	{
		base.Setup();
	}

	/// <summary>
	/// With no fight card this returns int.MaxValue, so the ticket count never covers the cost.
	/// </summary>
	public int currentTicketCost { get { return currentFightCard == null ? int.MaxValue : currentFightCard.Data.TicketCost; } }
	/// <summary>
	/// Shortfall clamped at zero: a cost of 5 with 2 owned gives 3, and with 7 owned gives 0.
	/// </summary>
	public int numTicketsNeeded { get { return Mathf.Max(0, currentTicketCost - GetPlayerTicketCount()); } }

	public override IEnumerator PushRoutine(UIScreen.ScreenInfo info)
	{
		TweenAutomatically = true;
		canClose = true;
		var titleString = string.Empty;
		var bodyString = string.Empty;
		GameObject modalButton = null;
		// All inputs are read before the mode branches. The fields stay set until OnClickClose or
		// OnWrestlerHealed clears them.
		modalMode = info.TryGet<modalModes>(infoModalMode);
		var reqString = info.TryGet<string>(infoReqString);
		currentSlot = info.TryGet<FightClubWrestlerSlot_1_2_Script>(infoCurrentSlot);
		currentCharBlade = info.TryGet<CharacterBladeScript>(infoCurrentCharBlade);
		currentWrestler = info.TryGet<WrestlerItem>(infoCurrentWrestler);
		currentWrestlers = info.TryGet<List<WrestlerItem>>(infoCurrentWrestlers);
		var packCost = info.TryGet<int>(infoPackCost);
		var cashCost = info.TryGet<int>(infoCashCost);
		currentFightCard = info.TryGet<FightCard>(infoFightCard);
		joinWrestlers = info.TryGet<List<string>>(infoJoinWrestlers);
		mConfirmCallback = info.TryGet<Action>(infoConfirmCallback);
		var isAutofillHeal = info.TryGet<bool>(infoIsAutofillHeal);
		mightGoHome = info.TryGet<bool>(infoGoHome);
		doJoin = info.TryGet<bool>(infoDoJoin);
		if(modalMode == modalModes.quitConfirm)
		{
			titleString = LORNETIALocalization.Get("!!FC_QUIT_TITLE");
			bodyString = LORNETIALocalization.Get("!!FC_QUIT_DESC");
			modalButton = buttonQuitObject;
		}
		else if(modalMode == modalModes.leaveConfirm)
		{
			titleString = LORNETIALocalization.Get("!!FC_LEAVING_TITLE");
			bodyString = LORNETIALocalization.Get("!!FC_LEAVING_DESC");
			modalButton = buttonLeaveObject;
		}
		else if(modalMode == modalModes.lootConfirm)
		{
			titleString = LORNETIALocalization.Get("!!FC_GET_SS_TITLE");
			bodyString = LORNETIALocalization.Get("!!FC_GET_SS_DESC").Replace("{0}", reqString);
			modalButton = buttonLootObject;
		}
		else if(modalMode == modalModes.healConfirm)
		{
			titleString = LORNETIALocalization.Get("!!FC_HEAL_TITLE");
			// Names the wrestler only when a single wrestler was passed without a list; a list
			// uses the generic text with just the pack count.
			if (currentWrestler != null && currentWrestlers == null)
			{
				bodyString = LORNETIALocalization.Get("!!FC_HEAL_DESC_HEALTH_PACKS").Replace("{0}", currentWrestler.Form.Name).Replace("{1}", packCost.ToString());
			}
			else
			{
				bodyString = LORNETIALocalization.Get("!!FF_MODAL_HEAL_DESC").Replace("{0}", packCost.ToString());
			}
			modalButton = buttonHealObject;
			healCostText.text = "x" + packCost.ToString();
		}
		else if(modalMode == modalModes.healAndBuyConfirm)
		{
			titleString = LORNETIALocalization.Get("!!FC_HEAL_TITLE");
			if (currentWrestler != null && currentWrestlers == null)
			{
				// Same single-versus-list choice as healConfirm, with the hard currency cost added
				// as the third placeholder.
				bodyString = LORNETIALocalization.Get("!!FC_HEAL_DESC_HC").Replace("{0}", currentWrestler.Form.Name).Replace("{1}", packCost.ToString()).Replace("{2}", cashCost.ToString());
			}
			else
			{
				bodyString = LORNETIALocalization.Get("!!FF_MODAL_BUY_AND_HEAL_DESC").Replace("{0}", packCost.ToString()).Replace("{1}", cashCost.ToString());
			}
			modalButton = buttonHealAndBuyObject;
			healAndBuyHealCostText.text = "x" + packCost.ToString();
			healAndBuyCashCostText.text = cashCost.ToString();
		}
		else if (modalMode == modalModes.joinConfirm)
		{
			titleString = LORNETIALocalization.Get("!!FC_JOIN_FC");
			bodyString = LORNETIALocalization.Get("!!FC_JOIN_CONFIRM");
			// Free plays take priority over tickets. The ticket currency icon and cost are filled
			// only on the paid path.
			if (currentFightCard.FreePlaysAvailable)
			{
				modalButton = buttonFreeJoinObject;
				freeJoinCostText.text = "x1 " + LORNETIALocalization.Get("!!FC_FREEPLAYS").ToUpper();
			}
			else
			{
				modalButton = buttonJoinObject;
				joinCostText.text = currentTicketCost.ToString();
				currentFightCard.Data.TicketCurrency.LoadTextureToImage(currencyImgTicket);
			}
		}
		else if (modalMode == modalModes.buyConfirm)
		{
			var ticketStoreData = GetTicketStoreData();

			// Purchases come in whole bundles: needing 7 tickets with bundles of 5 gives
			// CeilToInt(1.4) = 2 purchases, so 10 tickets are offered.
			var numPurchases = Mathf.CeilToInt((float)numTicketsNeeded / (float)ticketStoreData.CurrencyCountTo);
			var numTicketsPurchasing = ticketStoreData.CurrencyCountTo * numPurchases;

			var ticketCurrencyName = LORNETIALocalization.Get(currentFightCard.Data.TicketCurrency.CurrencyName).ToUpper();
			titleString = LORNETIALocalization.Get("!!FC_NOT_ENOUGH_TICKETS").Replace("<currency>", ticketCurrencyName);
			bodyString = string.Format(LORNETIALocalization.Get("!!FC_BUY_TICKETS_PROMPT"), ticketCurrencyName, numTicketsPurchasing.ToString());
			modalButton = buttonBuyObject;
			// The price shown is the bundle's source cost times the number of purchases. The
			// passed cashCost is used only when there is no store entry.
			buyCostText.text = ((ticketStoreData == null ? cashCost : ticketStoreData.CurrencyCountFrom) * numPurchases).ToString();

			if(ticketStoreData != null)
				WPAnalyticsManager.Instance.TrackProposal_Gold(ticketStoreData, analyticsProposalContext, WPAnalyticsManager.ProposalActionType.open);
		}
		else if (modalMode == modalModes.autoFillFailed)
		{
			titleString = LORNETIALocalization.Get("!!FC_AUTOFILL_FAIL_TITLE");
			if (isAutofillHeal)
			{
				bodyString = LORNETIALocalization.Get("!!FC_AUTOFILL_FAIL_HEAL_DESC");
				modalButton = buttonLeaveObject;
			}
			else
			{
				bodyString = LORNETIALocalization.Get("!!FC_AUTOFILL_FAIL_DESC");
				modalButton = buttonLootObject;
			}
		}
		if (popupFrame != null)
		{
			popupFrame.buttonClose.gameObject.SetActive(canClose);
		}
		// Each of these eight buttons is active only if it is the one chosen above, so at most one
		// action button shows.
		buttonBuyObject.SetActive(modalButton == buttonBuyObject);
		buttonQuitObject.SetActive(modalButton == buttonQuitObject);
		buttonLeaveObject.SetActive(modalButton == buttonLeaveObject);
		buttonJoinObject.SetActive(modalButton == buttonJoinObject);
		buttonFreeJoinObject.SetActive(modalButton == buttonFreeJoinObject);
		buttonHealObject.SetActive(modalButton == buttonHealObject);
		buttonHealAndBuyObject.SetActive(modalButton == buttonHealAndBuyObject);
		buttonLootObject.SetActive(modalButton == buttonLootObject);
		// The find button follows the buy button only while this flag is on; otherwise its state
		// is left as it was.
		if (MisaFen.Singleton<UIManager>.Instance.FindEngagementCurrencies)
		{
			buttonFindObject.SetActive(buttonBuyObject.activeSelf);
		}
		SetTitle(titleString);
		bodyText.text = bodyString;
		yield return base.PushRoutine(info);
	}

	public override void Back()
	{
		OnClickClose();
	}

	/// <summary>
	/// The two controller settings are reset only when the modal actually closes. The join and heal
	/// fields below are cleared even when canClose is false.
	/// </summary>
	public void OnClickClose()
	{
		if (canClose)
		{
			if (UIManager.Instance.GetScreen<FightClubController>() != null)
			{
				MisaFen.Singleton<UIManager>.Instance.GetScreen<FightClubController>().ResetPostLeaveActions();
				MisaFen.Singleton<UIManager>.Instance.GetScreen<FightClubController>().PreventTweens = false;
			}
            CloseScreen(); 
        }

		currentFightCard = null;
		currentSlot = null;
		currentWrestler = null;
		currentWrestlers = null;
		mightGoHome = false;
		doJoin = false;
	}

	/// <summary>
	/// Any close while in buyConfirm mode records a decline for the ticket store entry before the
	/// base close runs.
	/// </summary>
	public override void CloseScreen()
	{
		if (modalMode == modalModes.buyConfirm)
		{
			var ticketStoreData = GetTicketStoreData();
			if (ticketStoreData != null)
				WPAnalyticsManager.Instance.TrackProposal_Gold(ticketStoreData, analyticsProposalContext, WPAnalyticsManager.ProposalActionType.decline);
		}

		base.CloseScreen();
	}

	/// <summary>
	/// Free plays or enough owned tickets join straight away. Otherwise the outro plays first, and
	/// then the buy prompt replaces this modal.
	/// </summary>
	public void OnClickJoin()
	{
		int currencyAmount = GetPlayerTicketCount();
		if (currentFightCard.FreePlaysAvailable)
		{
			Join(true);
		}
        else if (currencyAmount >= currentTicketCost)
		{
			Join(true);
		}
		else 
		{
			if (OutroTween != null)
			{
				OutroTween.PlayWithCallback(new EventDelegate.Callback(ShowBuyPrompt), true);
			}
			else
			{
				ShowBuyPrompt();
			}
		}
	}

	private int GetPlayerTicketCount()
	{
		return currentFightCard == null ? 0 : MisaFen.Singleton<PlayerInfoScript>.Instance.SaveData.ResourcesData.GetCurrencyAmount(currentFightCard.Data.TicketID);
	}

	private CurrencyData GetTicketCurrencyData()
	{
		return currentFightCard == null ? null : currentFightCard.Data.TicketCurrency;
	}

	/// <summary>
	/// The store entry ID is "HC_to_" followed by the card's ticket ID. The result is null when
	/// there is no card or no such entry.
	/// </summary>
	private StoreData GetTicketStoreData()
	{
		return currentFightCard == null ? null : DataManager<StoreDataManager, StoreData>.Instance.GetData("HC_to_" + currentFightCard.Data.TicketID);
	}

	/// <summary>
	/// Closes this modal before queuing its replacement. The new push carries the fight card, the
	/// wrestler and the join list so that a later purchase can still join.
	/// </summary>
	public void ShowBuyPrompt()
	{
		TweenAutomatically = false;
		CloseScreen();
		// Does nothing more when no tickets are missing.
		if (numTicketsNeeded > 0)
		{
			var ticketStoreData = GetTicketStoreData();
			if (ticketStoreData != null)
			{
				UIScreen.ScreenInfo infoDataStore = new UIScreen.ScreenInfo();
				infoDataStore.Add(infoModalMode, modalModes.buyConfirm);
				infoDataStore.Add(infoFightCard, currentFightCard);
				infoDataStore.Add(infoCurrentWrestler, currentWrestler);
				infoDataStore.Add(infoJoinWrestlers, joinWrestlers);
				UIManager.Instance.QueuePush(prefabName, infoDataStore);
			}
			else
			{
				// With no store entry to buy from, a plain message shows the shortfall and the
				// currency name instead. Any exception while building it is swallowed.
				try 
				{
					var ticketCurrencyData = GetTicketCurrencyData();
					if (ticketCurrencyData != null)
					{
						var ticketCurrencyName = LORNETIALocalization.Get(ticketCurrencyData.CurrencyName).ToUpper();
						SimplePopupController.Instance.ShowMessage(LORNETIALocalization.Get("!!FC_NOT_ENOUGH_TICKETS").Replace("<currency>", ticketCurrencyName), string.Format(LORNETIALocalization.Get("!!FC_NOT_ENOUGH_TICKETS_NO_BUY"), numTicketsNeeded, ticketCurrencyName));
					}
				}
				catch {}
			}
		}
	}

	/// <summary>
	/// Sends the join request for the stored wrestler list and blocks the UI until the
	/// JOIN_FIGHT_CARD response arrives. Without a wrestler list it returns without closing or
	/// reporting anything.
	/// </summary>
	private void Join(bool playOutro)
	{
		if (currentFightCard != null)
		{
			if (joinWrestlers == null)
			{
				return;
			}
			mIsJoining = true;
			// The card is flagged as pending before the request goes out.
			FightCardManager.Instance.FlagFightCardForJoinPending(currentFightCard);
			string[] charactersArr = joinWrestlers.ToArray();
			var op = Multiplayer.Multiplayer.JoinFightCard(SessionManager.Instance.theSession, currentFightCard.Data.ID, charactersArr);
			ICMultiplayer.Instance.BlockTillMessage(ICMPMessageType.JOIN_FIGHT_CARD, new ICMultiplayer.OnShouldUnblockUI((ICMPMessageType messType) => {
				mIsJoining = false;
				ICMessageResponse response = ICMultiplayer.Instance.GetMessageResponse(messType);
				// Success needs a response whose error code is zero or more. A missing response
				// counts as failure.
				if (response != null && response.errorCode >= 0)
				{
					// Non-null wrestlers are counted before currentFightCard.Join runs, and this
					// count goes to the analytics call.
					var numWrestlers = currentFightCard.Wrestlers.FindAll(w => w != null).Count;

					// These defaults go to analytics when no fight club controller screen is open.
					var currentRewardTier = 0;
					var lastKnownTalent = 0;
					var isAutoFilled = false;
					var fightClubController = UIManager.Instance.TryGetScreen<FightClubController>();
					if(fightClubController)
					{
						currentRewardTier = fightClubController.CurrentRewardTier;
						lastKnownTalent = fightClubController.lastKnownTalent;
						isAutoFilled = fightClubController.IsAutofill();
					}

					// Applies the join locally, adds the talent total and saves the wrestler list
					// under the card's difficulty and league.
					currentFightCard.Join(charactersArr);
					currentFightCard.JoinTotalTalent(lastKnownTalent);
					PlayerInfoScript.Instance.SaveData.PVEProgressionData.SetFightCardWrestlerList(currentFightCard.difficulty, currentFightCard.League, joinWrestlers);
					WPAnalyticsManager.Instance.TrackFightCard(WPAnalyticsManager.FightCardProgress.start, currentFightCard.TransactionID, currentFightCard.Data.ID, currentRewardTier, numWrestlers, lastKnownTalent, isAutoFilled, currentTicketCost);

					// Join(false) is used when an outro has already played before the purchase, so
					// the screen closes here without a second outro.
					if (playOutro && OutroTween)
					{
						OutroTween.PlayWithCallback(new EventDelegate.Callback(() =>
			       		{
			        		TweenAutomatically = false;
			        		CloseScreen();
							GoToFightCardMap();
			      		}), true);
					}
					else
					{
						CloseScreen();
						GoToFightCardMap();
					}
				}
				else
				{
					// On failure the server error popup shows the code when one exists, and then
					// the modal closes through OnClickClose.
					string errorMessage;
					if (response != null)
					{
						errorMessage = string.Format(LORNETIALocalization.Get("!!SERVER_RESPONSE"), response.errorCode);
					}
					else
					{
						errorMessage = LORNETIALocalization.Get("!!SERVER_RESPONSE_COMMON");
					}
					SimplePopupController.Instance.ShowServerErrorMessage(LORNETIALocalization.Get("!!ERROR_MATCH_START"), errorMessage, response != null ? response.errorCode.ToString() : string.Empty);
					OnClickClose();
				}
				// Returning true lets the blocker release the UI after either branch.
				return true;
			}), op);
			// The response handler is registered above before the request is executed.
			op.Execute();
		}
		else
		{
			OnClickClose();
		}
	}

	/// <summary>
	/// Hands off to the fight club controller when it is open. Otherwise it goes straight to the
	/// cylinder map for the card's league and difficulty.
	/// </summary>
	public void GoToFightCardMap()
	{
		var fightClubController = UIManager.Instance.TryGetScreen<FightClubController>();
		if (fightClubController)
		{
			fightClubController.OnJoinCallback();
		}
		else if (currentFightCard != null)
		{
			ModeSelectPVEController.ProceedToCylinderMap(currentFightCard.League, MenuType.PVECylinderMap, currentFightCard.difficulty);
		}
	}

	/// <summary>
	/// Tracks the accept, then buys after the outro. It calls BuyTickets(false) so the outro does
	/// not play a second time.
	/// </summary>
	public void OnClickBuy()
	{
		var ticketStoreData = GetTicketStoreData();
		if (ticketStoreData != null)
			WPAnalyticsManager.Instance.TrackProposal_Gold(ticketStoreData, analyticsProposalContext, WPAnalyticsManager.ProposalActionType.accept);

		if (OutroTween != null)
		{
			TweenAutomatically = false;
			OutroTween.PlayWithCallback(new EventDelegate.Callback(() =>
	       	{
				BuyTickets(false);
	      	}), true);
		}
		else
		{
			BuyTickets(false);
		}
	}

	public void OnClickQuit()
	{
		// Quit follows the same path as leave.
		OnClickLeave();
	}

	public void OnClickLeave()
	{
		if (OutroTween != null)
		{
			OutroTween.PlayWithCallback(new EventDelegate.Callback(DoLeave), true);
		}
		else
		{
			DoLeave();
		}
	}

	/// <summary>
	/// Closes first, then runs the caller's confirm action.
	/// </summary>
	public void DoLeave()
	{
		TweenAutomatically = false;
		CloseScreen();
		if(mConfirmCallback != null)
			mConfirmCallback();
	}

	/// <summary>
	/// Closes at once without an outro. In the list case only non-null wrestlers below full HP are
	/// sent for healing. A failed heal is logged, and the fields are left set.
	/// </summary>
	public void OnClickHeal()
	{
		CloseScreen();
		if (currentWrestlers != null)
		{
			var wrestlersToHeal = currentWrestlers.FindAll(w => w != null && w.GetCurrentHP() < w.HP);
			HealingManager.Instance.HealWrestlerListWithHealthPacks(wrestlersToHeal, (bool success, Dictionary<string, object> dict) => 
			{
				if (!success)
				{
					LORNETIADebug.LogCriticalError("Heal Wrestler Fail");
					return;
				}
				OnWrestlerHealed();
			});
		}
		else
		{
			HealingManager.Instance.HealWrestlerWithHealthPacks(currentWrestler, (bool success, Dictionary<string, object> dict) => 
			{
				if (!success)
				{
					LORNETIADebug.LogCriticalError("Heal Wrestler Fail");
					return;
				}
				OnWrestlerHealed();
			});
		}
	}

	public void OnClickBuyAndHeal()
	{
		if (OutroTween != null)
		{
			OutroTween.PlayWithCallback(new EventDelegate.Callback(BuyAndHeal), true);
		}
		else
		{
			BuyAndHeal();
		}
	}

	/// <summary>
	/// Same as OnClickHeal, but it runs after the outro and uses the health packs plus hard
	/// currency calls.
	/// </summary>
	private void BuyAndHeal()
	{
		TweenAutomatically = false;
		CloseScreen();
		if (currentWrestlers != null)
		{
			var wrestlersToHeal = currentWrestlers.FindAll(w => w != null && w.GetCurrentHP() < w.HP);
			HealingManager.Instance.HealWrestlerListWithHealthPacksAndHardCurrency(wrestlersToHeal, (bool success, Dictionary<string, object> dict) => 
			{
				if (!success)
				{
					LORNETIADebug.LogCriticalError("Heal Wrestler Fail");
					return;
				}
				OnWrestlerHealed();
			});
		}
		else
		{
			HealingManager.Instance.HealWrestlerWithHealthPacksAndHardCurrency(currentWrestler, (bool success, Dictionary<string, object> dict) => 
			{
				if (!success)
				{
					LORNETIADebug.LogCriticalError("Heal Wrestler Fail");
					return;
				}
				OnWrestlerHealed();
			});
		}
	}

	/// <summary>
	/// Buys enough whole bundles to cover the shortfall and then joins. If the player lacks the
	/// source currency, it shows a cash pack offer and retries itself if that offer succeeds.
	/// </summary>
	public void BuyTickets(bool playOutro)
	{
		if (currentFightCard == null)		
		{
			return;
		}

		// Not clamped: zero or less means the player now owns enough, for example after a cash
		// purchase, so it joins directly.
		var numTicketsRequired = currentFightCard.Data.TicketCost - GetPlayerTicketCount();
		if(numTicketsRequired <= 0)
		{
			Join(true);
			return;
		}

		var ticketStoreData = GetTicketStoreData();
		// With no store entry there is nothing to buy, so the modal closes.
		if(ticketStoreData == null)
		{
			OnClickClose();
			return;
		}

		var numPurchases = Mathf.CeilToInt((float)numTicketsRequired / (float)ticketStoreData.CurrencyCountTo);

		var sourceCurrencyAvail = PlayerInfoScript.Instance.SaveData.ResourcesData.GetCurrencyAmount(ticketStoreData.CurrencyConvertFrom);

		// Example: bundles costing 50 with 2 purchases need 100. Owning 30 triggers an offer for
		// the 70 still missing.
		var requiredSourceCurrency = ticketStoreData.CurrencyCountFrom * numPurchases;
		if(sourceCurrencyAvail < requiredSourceCurrency)
		{
			TweenAutomatically = false;
			PreventTweens = true;
			// The success callback calls BuyTickets again to re-check the balances. The dismiss
			// callback turns tweens back on only if no join has started in the meantime.
			StorePackOfferPopup.ShowCashPackOffer(requiredSourceCurrency - sourceCurrencyAvail, LORNETIALocalization.Get("!!CURRENCY_CASH_ACCESS_LOOT"), () =>{
				TweenAutomatically = false;
				PreventTweens = true;
				BuyTickets(playOutro);
			}, analyticsProposalContext, () =>{
				if(!mIsJoining)
				{
					TweenAutomatically = true;
					PreventTweens = false;
				}
			});
			LORNETIASoundPlayer.Instance.PlayErrorSound();
			return;
		}

		// Set before the optional outro so that a dismissed offer cannot turn tweens back on while
		// the purchase is pending.
		mIsJoining = true;

		var ticketsPurchasing = ticketStoreData.CurrencyCountTo * numPurchases;

		if (playOutro && OutroTween)
		{
			OutroTween.PlayWithCallback(new EventDelegate.Callback(() =>
       		{
        		TweenAutomatically = false;
				BuyTicketsAndJoin(ticketsPurchasing);
      		}), true);
		}
		else
		{
			BuyTicketsAndJoin(ticketsPurchasing);
		}
	}

	/// <summary>
	/// Updates the blade for the single wrestler, refreshes the fight club screen and, if doJoin
	/// was set, starts its join. The heal fields are then cleared.
	/// </summary>
	public void OnWrestlerHealed()
	{
		if (currentCharBlade != null)
		{
			currentCharBlade.FightCardSetWrestler(currentWrestler, false, true);
		}
		FightClubController fightClubController = UIManager.Instance.GetScreen<FightClubController>();
		if (fightClubController != null)
		{
			fightClubController.PopulateBlades();
			fightClubController.OnFocus();
			if (doJoin)
			{
				fightClubController.OnClickJoin();
			}
		}
		currentSlot = null;
		currentWrestler = null;
		currentWrestlers = null;
		currentCharBlade = null;
	}

	public void OnClickLoot()
	{
		if (OutroTween != null)
		{
			OutroTween.PlayWithCallback(new EventDelegate.Callback(DoLoot), true);
		}
		else
		{
			DoLoot();
		}
	}

	public void OnClickAds()
	{
	}

	/// <summary>
	/// Opens the find item screen for the ticket bundle's reward currency. The button shows only
	/// with the buy button, so a store entry normally exists here.
	/// </summary>
	public void OnClickFind()
	{
		if (MisaFen.Singleton<UIManager>.Instance.FindEngagementCurrencies)
		{
			UIScreen.ScreenInfo infoData = new UIScreen.ScreenInfo();
			var ticketStoreData = GetTicketStoreData();
			infoData.Add("target_currency", ticketStoreData.CurrencyConvertToReward);
			UIManager.Instance.QueuePush("frontEnd_find_item", infoData);
		}
	}

	/// <summary>
	/// Tells the fight club controller to open the gacha menu after leaving, and subscribes the
	/// bottom menu change to its post-leave event. It then closes this modal and leaves without
	/// navigating home.
	/// </summary>
	public void DoLoot()
	{
		FightClubController fightClubController = UIManager.Instance.TryGetScreen<FightClubController>();
		if (fightClubController != null)
		{
			// Show the gacha screen once the fight club has been left.
			fightClubController.postLeaveActionType = MenuType.Gacha;
			fightClubController.postLeaveActionScreenInfo = null;
			FightClubController.onPostLeaveActionWithType += BottomMenuController.Instance.DoChangeMenuRout;
		}

		TweenAutomatically = false;
		CloseScreen();
		MisaFen.Singleton<UIManager>.Instance.GetScreen<FightClubController>().navAway = true;
		UIManager.Instance.GetScreen<FightClubController>().OnClickLeave(false);
	}

	/// <summary>
	/// Converts currency using the ticket store entry for numBuyTickets tickets. On success it
	/// joins without an outro, because any outro already played. On failure it clears mIsJoining
	/// and runs the leave path, which also invokes any confirm callback.
	/// </summary>
	private void BuyTicketsAndJoin(int numBuyTickets)
	{
		mIsJoining = true;
		var ticketStoreData = GetTicketStoreData();
		CurrencyManager.Instance.ConvertCurrency(ticketStoreData.ID, (bool success, Dictionary<string, object> dict) =>
			{
				if (success) 
				{
					Join(false);
				}
				else
				{
					mIsJoining = false;
					OnClickLeave();
				}
			}, numBuyTickets);
	}
}
