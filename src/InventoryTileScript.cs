/*
 * Drives one inventory tile: it stores the shown item and its quantity, routes taps to a handler
 * the caller supplies, and chooses between a numeric count and a bubble stack. For currency items
 * it keeps the handle of a once-a-second coroutine in mRout, chosen by category or ID, that
 * refreshes the amount and a refill countdown or MAX label. Populate must set data before the
 * stack display and timers are chosen. OnEnable and OnDisable restart and stop the tracked
 * coroutine, so the timers run only while the tile is active.
 */
using System;
using System.Collections;
using System.Collections.Generic;
using MisaFen;
using TMPro;
using UnityEngine;
using UnityEngine.UI;

public class InventoryTileScript : MonoBehaviour
{
	public Image ItemImage;

	public LORNETIATextMeshProUGUI ItemAmount;

	public LORNETIATextMeshProUGUI TPBonusAmount;

	public LORNETIATextMeshProUGUI HealpackTimerText;

	public GameObject HealthpackTimerObject;

	public GameObject tpRoot;

	public GameObject FuseGO;

	public GameObject[] RarityStars;

	public GameObject HighlightRoot;

	public GameObject StackObjectBlack;

	public StackBubbleSpawner StackSpawner;

	public LORNETIATextMeshProUGUI label;

	public UITweenController RevealTPBonusTween;

	public UITweenController PulseTween;

	public UITweenController EnbiggenTween;

	public UITweenController DebiggenTween;

	public UITweenController FadeOutTween;

	private bool wasActive;

	public LORNETIATextMeshProUGUI HealthPack_Timer;

	public GameObject HealthPackTimerObject;

	public AudioClip clickSound;

	[NonSerialized]
	public int index;

	/// <summary>
	/// Set by PopulateBase; when it is null, taps do nothing and no click sound plays.
	/// </summary>
	private Action<InventoryTileScript> mOnClick;

	/// <summary>
	/// Handle of the currency timer coroutine started by BeginCurrencyTimers; ClearRoutine stops it
	/// and resets it to null.
	/// </summary>
	private Coroutine mRout;

	public const string sFactionTokenID = "FactionToken";

	/// <summary>
	/// True while an UpdateRegenerationTimer refresh is pending, which stops the health pack loop
	/// from starting another refresh every second. It is reset only when the roster screen is
	/// found, or when the callback finds the inventory screen.
	/// </summary>
	private bool RegenTimerUpdating;

	/// <summary>
	/// Either CurrencyData or BoostData, set by the Populate overloads; the stack display and the
	/// timers branch on its runtime type.
	/// </summary>
	public object data { get; private set; }

	public int quantity { get; private set; }

	/// <summary>
	/// Hiding clears every stack element and sets the bubble count to zero; showing defers to
	/// SwitchStackDisplay, which picks the element by item type.
	/// </summary>
	public void ToggleStackDisplay(bool show)
	{
		if (show)
		{
			SwitchStackDisplay();
			return;
		}
		StackObjectBlack.SetActive(value: false);
		StackSpawner.gameObject.SetActive(value: false);
		ItemAmount.gameObject.SetActive(value: false);
		StackSpawner.SetCount(0);
	}

	/// <summary>
	/// Bag tokens show the bubble spawner instead of the black stack and the number, so a bag token
	/// with quantity 3 shows bubbles rather than the text 3. Any other data, including null, takes
	/// the number path.
	/// </summary>
	public void SwitchStackDisplay()
	{
		bool isBagToken = false;
		if (data is CurrencyData currencyData && currencyData.CurrencyCategory == CurrencyCategoryEnum.BagToken)
		{
			isBagToken = true;
		}
		if (StackObjectBlack != null)
		{
			StackObjectBlack.SetActive(!isBagToken);
		}
		if (StackSpawner != null)
		{
			StackSpawner.gameObject.SetActive(isBagToken);
		}
		ItemAmount.gameObject.SetActive(!isBagToken);
	}

	public void SetHighlightActive(bool aActive)
	{
		if (aActive)
		{
			HighlightRoot.SetActive(value: true);
			ItemImage.color = Color.white;
			return;
		}
		// An unhighlighted tile tints the item image half grey; highlighting restores white, which
		// leaves the sprite's own colors.
		ItemImage.color = new Color(0.5f, 0.5f, 0.5f);
		HighlightRoot.SetActive(value: false);
	}

	/// <summary>
	/// Shared by both Populate overloads. It does not touch data, so callers assign data
	/// afterwards. The text and bubble count are filled even if the stack display later hides them.
	/// </summary>
	protected void PopulateBase(int aQuantity, Action<InventoryTileScript> click)
	{
		mOnClick = click;
		quantity = aQuantity;
		if ((bool)ItemAmount)
		{
			ItemAmount.text = quantity.ToString();
		}
		if ((bool)StackSpawner)
		{
			StackSpawner.SetCount(quantity);
		}
	}

	public void Populate(CurrencyData gachaToken, int aQuantity, Action<InventoryTileScript> click)
	{
		PopulateBase(aQuantity, click);
		// data must be set before SwitchStackDisplay and BeginCurrencyTimers, because both branch
		// on it.
		data = gachaToken;
		SwitchStackDisplay();
		if ((bool)ItemImage)
		{
			gachaToken.LoadTextureToImage(ItemImage);
		}
		BeginCurrencyTimers();
	}

	/// <summary>
	/// Boost tiles set quantity, click and data; any running currency timer is stopped.
	/// </summary>
	public void Populate(BoostData boost, int aQuantity, Action<InventoryTileScript> click)
	{
		PopulateBase(aQuantity, click);
		data = boost;
		SwitchStackDisplay();
		BeginCurrencyTimers();
	}

	public void OnClickItem()
	{
		if (mOnClick != null)
		{
			mOnClick(this);
			// The sound plays after the handler returns, and only when a handler exists.
			Singleton<LORNETIASoundPlayer>.Instance.PlayOneShot(clickSound);
		}
	}

	public void OnTriggerTPBonus()
	{
	}

	private void ClearRoutine()
	{
		if (mRout != null)
		{
			StopCoroutine(mRout);
			mRout = null;
		}
	}

	private void OnEnable()
	{
		BeginCurrencyTimers();
	}

	private void OnDisable()
	{
		ClearRoutine();
	}

	private void Awake()
	{
	}

	/// <summary>
	/// Always stops the previous coroutine first, so repopulating a tile with another item does not
	/// leave the tracked countdown running. Starting is skipped on inactive tiles because Unity
	/// cannot start coroutines on inactive objects; OnEnable calls this method again later.
	/// </summary>
	private void BeginCurrencyTimers()
	{
		ClearRoutine();
		CurrencyData currencyData = data as CurrencyData;
		if (currencyData == null || !base.isActiveAndEnabled)
		{
			return;
		}
		// HealthPack gets the health pack loop, and FightCardToken gets the ticket loop only for
		// the generic ticket ID. Other categories start nothing here.
		switch (currencyData.CurrencyCategory)
		{
		case CurrencyCategoryEnum.HealthPack:
			mRout = StartCoroutine(HealthPackUpdateCoRoutine());
			break;
		case CurrencyCategoryEnum.FightCardToken:
			if (currencyData.ID == "FightCardGenericTicket")
			{
				mRout = StartCoroutine(FightTicketUpdateCoRoutine());
			}
			break;
		}
		// Checked by ID regardless of category, after the switch.
		if (currencyData.ID == "FactionToken")
		{
			mRout = StartCoroutine(FactionTokenUpdateCoRoutine());
		}
	}

	/// <summary>
	/// Loops once a second until stopped. It shows MAX when the bank is full and otherwise a
	/// countdown to the next pack, and on every tick it rewrites the amount from save data. When
	/// the countdown is zero or below and no refresh is pending, it starts UpdateRegenerationTimer
	/// instead of setting text, leaving the previous label on screen.
	/// </summary>
	private IEnumerator HealthPackUpdateCoRoutine()
	{
		if (HealthPackTimerObject != null)
		{
			HealthPackTimerObject.SetActive(value: true);
		}
		bool done = false;
		while (!done)
		{
			if (Singleton<PlayerInfoScript>.Instance.SaveData.ResourcesData.IsHealthPackBankMax())
			{
				if (HealthPack_Timer != null)
				{
					HealthPack_Timer.text = LORNETIALocalization.Get("!!MAX");
				}
			}
			else
			{
				int secondsToRefill = Singleton<PlayerInfoScript>.Instance.SaveData.ResourcesData.GetTimeToRefillHealthPack();
				if (secondsToRefill <= 0 && !RegenTimerUpdating)
				{
					if (base.gameObject.activeInHierarchy)
					{
						StartCoroutine(UpdateRegenerationTimer());
					}
				}
				else if (HealthPack_Timer != null)
				{
					HealthPack_Timer.text = LORNETIALocalization.Get("!!NEW_IN") + PlayerInfoScript.BuildSeasonDaysString(secondsToRefill);
				}
			}
			if ((bool)ItemAmount)
			{
				ItemAmount.text = Singleton<PlayerInfoScript>.Instance.SaveData.ResourcesData.GetCurrencyAmount("HealthPack").ToString();
			}
			yield return new WaitForSeconds(1f);
		}
	}

	/// <summary>
	/// Waits 1.1 s, then waits until multiplayer is no longer blocked. With DevFactionV2_Active,
	/// the currency manager refresh runs and its callback may clear the flag. Otherwise no refresh
	/// is requested, and the flag is cleared only if the roster screen exists.
	/// </summary>
	private IEnumerator UpdateRegenerationTimer()
	{
		RegenTimerUpdating = true;
		yield return new WaitForSeconds(1.1f);

		while (MisaFen.Singleton<ICMultiplayer>.Instance.IsBlocked())
		{
			yield return null;
		}

		if (MisaFen.Singleton<UIManager>.Instance.DevFactionV2_Active)
		{
			MisaFen.Singleton<CurrencyManager>.Instance.RefreshAllCurrencyRegenerationTimer(CurrencyRegenerationTimerCallback);
		}
		else
		{
			UIScreen rosterScreen = MisaFen.Singleton<UIManager>.Instance.TryGetScreen<RosterInventoryController>();
			if (rosterScreen != null)
			{
				RegenTimerUpdating = false;
			}
		}
	}

	/// <summary>
	/// success and dict are not read; a currency update is requested from the session in every
	/// case.
	/// </summary>
	private void CurrencyRegenerationTimerCallback(bool success, Dictionary<string, object> dict)
	{
		UIScreen inventoryScreen = MisaFen.Singleton<UIManager>.Instance.TryGetScreen<InventoryController>();

		if (inventoryScreen != null)
		{
			RegenTimerUpdating = false;
		}

		MisaFen.Singleton<SessionManager>.Instance.RequestCurrencyUpdate();
	}

	/// <summary>
	/// Ticket countdown against a restore date read once before the loop, so a later change to that
	/// setting is not picked up while this coroutine runs.
	/// </summary>
	private IEnumerator FightTicketUpdateCoRoutine()
	{
		if (HealthPackTimerObject != null)
		{
			HealthPackTimerObject.SetActive(value: true);
		}
		DateTime nextTicketDate = MiscParams.FightCardTicketRestoreDate;
		uint nextTicketT = UnityExtensions.UnixTimestamp(nextTicketDate);
		bool done = false;
		while (!done)
		{
			if (Singleton<PlayerInfoScript>.Instance.SaveData.ResourcesData.IsFightTicketBankMax())
			{
				if (HealthPack_Timer != null)
				{
					HealthPack_Timer.text = LORNETIALocalization.Get("!!MAX");
				}
			}
			else if (HealthPack_Timer != null)
			{
				uint now = UnityExtensions.UnixTimestamp(TFUtils.ServerTimeUtc);
				// The unsigned timestamps are compared before subtracting, so a past restore date
				// yields 0 instead of a wrapped value. With the restore at 1000 and now 940 this
				// gives 60; with now 1010 it gives 0, which hides the timer.
				int secondsLeft = (int)((nextTicketT <= now) ? 0 : (nextTicketT - now));
				if (secondsLeft > 0)
				{
					HealthPackTimerObject.SetActive(value: true);
					HealthPack_Timer.text = LORNETIALocalization.Get("!!NEW_IN") + PlayerInfoScript.BuildSeasonDaysString(secondsLeft);
				}
				else
				{
					HealthPackTimerObject.SetActive(value: false);
				}
			}
			if ((bool)ItemAmount)
			{
				ItemAmount.text = Singleton<PlayerInfoScript>.Instance.SaveData.ResourcesData.GetCurrencyAmount("FightCardGenericTicket").ToString();
			}
			yield return new WaitForSeconds(1f);
		}
	}

	/// <summary>
	/// Compares the saved faction token amount with RegenerationMax, which is read once from the
	/// data manager, and shows MAX at or above that value. Below it, a refill time under zero hides
	/// the timer and starts a regeneration refresh, while zero or more shows the countdown. That
	/// timer branch runs only when HealthPackTimerObject is assigned.
	/// </summary>
	private IEnumerator FactionTokenUpdateCoRoutine()
	{
		if (HealthPackTimerObject != null)
		{
			HealthPackTimerObject.SetActive(value: true);
		}
		CurrencyData cdata = DataManager<CurrencyDataManager, CurrencyData>.Instance.GetData("FactionToken", true);
		bool done = false;
		while (!done)
		{
			int count = Singleton<PlayerInfoScript>.Instance.SaveData.ResourcesData.GetCurrencyAmount("FactionToken");
			if (count >= cdata.RegenerationMax)
			{
				if (HealthPack_Timer != null)
				{
					if (HealthPackTimerObject != null)
					{
						HealthPackTimerObject.SetActive(value: true);
					}
					HealthPack_Timer.text = LORNETIALocalization.Get("!!MAX");
				}
			}
			else
			{
				int secondsToRefill = Singleton<PlayerInfoScript>.Instance.SaveData.ResourcesData.GetTimeToRefillRegenerationCurrency("FactionToken", cdata.RegenerationTimeInMin);
				if (HealthPackTimerObject != null)
				{
					if (secondsToRefill < 0)
					{
						HealthPackTimerObject.SetActive(value: false);
						if (base.gameObject.activeInHierarchy)
						{
							StartCoroutine(UpdateRegenerationTimer());
						}
					}
					else
					{
						if (HealthPack_Timer != null)
						{
							HealthPack_Timer.text = LORNETIALocalization.Get("!!NEW_IN") + PlayerInfoScript.BuildSeasonDaysString(secondsToRefill);
						}
						HealthPackTimerObject.SetActive(value: true);
					}
				}
			}
			if ((bool)ItemAmount)
			{
				// Uses the amount read at the top of this tick, so the MAX check and the shown
				// count always agree.
				ItemAmount.text = count.ToString();
			}
			yield return new WaitForSeconds(1f);
		}
	}
}
