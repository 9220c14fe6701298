/*
 * Runs the in-battle offer to resurrect the player's wrestler for hard currency. Pushing the
 * screen fills the XP, cost and loot displays and routes the frame's close action to NoClicked;
 * YesClicked either resurrects at once or opens a cash-pack offer for the shortfall. Resurrect
 * sends a server request, and ResurrectCallback revives through WPGame on success, while the
 * decline paths call WPGame.DontResurrect.
 */
using System.Collections;

using UnityEngine;
using UnityEngine.UI;

using MisaFen;

public class ResurrectionPopup : PopupContentScreen
{
	public const string prefabName = "battle_resurrection_popup";
	public UITweenController showTween, hideTween;

	public TMPro.LORNETIATextMeshProUGUI xpLabel;
	public TMPro.LORNETIATextMeshProUGUI costLabel;

	public Image[] lootImages;

	public StoreConfirmModals confirmModalsPrefab;

	bool shown;
	/// <summary>
	/// Set when the cash-pack offer opens and cleared by its last callback; while set, YesClicked,
	/// NoClicked and CloseClicked return at once.
	/// </summary>
	bool storePackOfferPopupShown;

	public override void Setup()
	{

	}

	public override IEnumerator PushRoutine(UIScreen.ScreenInfo info)
	{
		SetupPopup();

		SetTitle("!!RESURRECT_TITLE");
		StartCoroutine(SetActions());
		return base.PushRoutine(info);
	}

	/// <summary>
	/// Waits a frame at a time until popupFrame is assigned, then makes the frame's close action
	/// count as declining.
	/// </summary>
	IEnumerator SetActions()
	{
		while(popupFrame == null) { yield return 0; }
		popupFrame.onClickClose = NoClicked;
	}

	public override IEnumerator PopRoutine()
	{
		return base.PopRoutine();
	}

	public bool ResurrectionPopupOpen
	{
		get { return shown; }
	}

	/// <summary>
	/// Acts only when the state changes; shown is updated even when the matching tween is missing,
	/// and the displays are refreshed only right before the show tween plays.
	/// </summary>
	public void Show(bool show)
	{
		if(shown != show)
		{
			shown = show;
			if(show)
			{
				if(showTween != null)
				{
					SetupPopup();
					showTween.Play();
				}
			}
			else
			{
				if(hideTween != null)
				{
					hideTween.Play();
				}
			}
		}
	}

	void SetupPopup()
	{
		if(xpLabel != null) xpLabel.text = GetXP().ToString();
		if(costLabel != null) costLabel.text = GetCost().ToString();

		int lootEarned = LootGemCounter.GetEarnedLootCount();

		// Turns on the first lootEarned images and off the rest; e.g. with 2 earned and 4 images,
		// indices 0 and 1 show. Null slots are skipped.
		for(int i = 0; i < lootImages.Length; i++)
		{
			if(lootImages[i] != null)
			{
				if(lootEarned > i)
				{
					lootImages[i].gameObject.SetActive(true);
				}
				else
				{
					lootImages[i].gameObject.SetActive(false);
				}
			}
		}
	}

	int GetCost()
	{
		int rarity = WPGame.Instance.Players[0].Wrestler.Form.Rarity;
		int count = (int)WPGame.Instance.Teams[0].resurrectCount;

		return DataManager<MiscParams, DummyData>.Instance.GetResurrectionCost(rarity, count);
	}

	int GetXP()
	{
		// Grab XP info
		int baseXPAmount = MiscParams.XPRatio;
		int totalPlayerTalent = PlayerInfoScript.Instance.SaveData.ResourcesData.GetTotalTalentOfWrestlersOnTeam(true); // Grab Player Talent
		int totalNPCTalent = PlayerInfoScript.Instance.SaveData.ResourcesData.GetTotalTalentOfWrestlersOnTeam(false); // Grab AI Talent

		// Calculate multiplier
		int talentDelta = totalNPCTalent - baseXPAmount;
		int playerTalentDelta = totalPlayerTalent - baseXPAmount;

		if(playerTalentDelta == 0)
			playerTalentDelta = 1;

		// Example with a base of 10, player talent 30 and NPC talent 50: 40 / 20 gives 2.0. A
		// player delta of 0 is replaced by 1 to avoid dividing by zero, and the clamp keeps the
		// bonus within 0.2 to 2.0.
		float xpBonus = talentDelta / (float)playerTalentDelta;

		// We clamp the bonus
		xpBonus = Mathf.Min(2.0f, Mathf.Max(0.2f, xpBonus));

		// Calculate battle reward
		var activeQuest = PlayerInfoScript.Instance.StateData.CurrentActiveQuest;
		if(activeQuest == null)
			return 0;
		// The cast truncates, so an XPReward of 75 with a bonus of 0.5 yields 37.
		return (int)(activeQuest.XPReward * xpBonus);

	}

	public void YesClicked()
	{
		if(storePackOfferPopupShown)
			return;

		int cost = GetCost();
		PlayerInfoScript statData = PlayerInfoScript.Instance;

		if(statData.SaveData.ResourcesData.HardCurrency >= cost)
		{
			Resurrect();
		}
		else
		{
			storePackOfferPopupShown = true;
			// Offers a pack for the shortfall, e.g. cost 50 with 30 held asks for 20; the purchase
			// callback retries Resurrect, and the final lambda clears the flag so the buttons work
			// again.
			StorePackOfferPopup.ShowCashPackOffer( cost - statData.SaveData.ResourcesData.HardCurrency,
			                                      LORNETIALocalization.Get("!!CURRENCY_CASH_CONTINUE_BATTLE"), () => { Resurrect(); }, new WPAnalyticsManager.ProposalContext( 
			                                      WPAnalyticsManager.ProposalLocationType.battle, "revive"), 
			                                      () => { storePackOfferPopupShown = false; });
		}

	}

	public void NoClicked()
	{
		if(storePackOfferPopupShown)
			return;

		CloseScreen();
		WPGame.Instance.DontResurrect(WPGame.OutcomeTrigger.none);
	}


	public override void CloseScreen()
	{
		base.CloseScreen();
	}


	public void CloseClicked()
	{
		if(storePackOfferPopupShown)
			return;

		CloseScreen();
		WPGame.Instance.DontResurrect(WPGame.OutcomeTrigger.none);
	}

	void CurrencyPurchaseDoneCallback()
	{
		// prompt user to resume game
		Resurrect();
	}

	/// <summary>
	/// Checks the balance again because it also runs from the offer callback; if still short, it
	/// returns false and does nothing.
	/// </summary>
	bool Resurrect()
	{
		// get count (to know the discount) & ID of culprit
		int cost = GetCost();
		PlayerInfoScript statData = PlayerInfoScript.Instance;

		if(statData.SaveData.ResourcesData.HardCurrency >= cost)
		{
			CloseScreen();

			string formID = WPGame.Instance.Players[0].Wrestler.Form.ID;
			int count = (int)WPGame.Instance.Teams[0].resurrectCount;

			string battleID = WPAnalyticsManager.Instance.GetStoredBattleID();
			string questID = null;
			GameStateData state = PlayerInfoScript.Instance.StateData;
			if( !state.IsPVP && state.CurrentActiveQuest != null)
			{
				var currentActiveQuest = state.CurrentActiveQuest;
				if(currentActiveQuest != null)
				{
					questID = currentActiveQuest.ID;
				}
			}

			var server_op = Multiplayer.Multiplayer.Resurrect(
				MisaFen.Singleton<SessionManager>.Instance.theSession, formID, count, battleID, questID);

			ICMultiplayer.Instance.BlockTillMessage(ICMPMessageType.RESURRECT,
				ResurrectCallback, server_op);

			server_op.Execute();

			return true;
		} 

		return false;
	}

	/// <summary>
	/// A negative error code shows an error popup whose confirm calls DontResurrect; any other code
	/// revives through WPGame. Returns true either way.
	/// </summary>
	bool ResurrectCallback(ICMPMessageType messageType)
	{
		ICMessageResponse response = ICMultiplayer.Instance.GetMessageResponse(messageType);

		if(response.errorCode < 0)
		{
			SimplePopupController.Instance.ShowMessage("Could not rescue","Error occurred rescuing Superstar",ResurrectServerErrorConfirm, SimplePopupController.PopupPriority.ServerError, false);
		}
		else
		{
			WPGame.Instance.Resurrect();
		}

		return true;
	}

	void ResurrectServerErrorConfirm()
	{
		WPGame.Instance.DontResurrect(WPGame.OutcomeTrigger.none);
	}


	/// <summary>
	/// Back counts as declining through NoClicked, but while the cash-pack offer is open NoClicked
	/// returns early, so only base.Back runs.
	/// </summary>
	public override void Back()
	{
		base.Back();

		NoClicked();
	}

	}
