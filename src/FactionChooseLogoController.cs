/*
 * A popup for choosing an alliance logo. PushRoutine reads the logo to preselect and an optional
 * callback from the ScreenInfo, falling back to the default logo. It builds one tile data per
 * database logo, sorts them by Index and hands them to the scroller. Choosing a tile updates the
 * preview and the buy/use buttons through SetSelectedFactionLogo. Buying sends a server op, and on
 * success the logo is marked purchased and confirmed, which passes it to the callback and closes
 * the screen.
 */
using System.Collections;
using System.Collections.Generic;
using EnhancedUI.EnhancedScroller;
using TMPro;
using UnityEngine;
using UnityEngine.UI;
using MisaFen;

public class FactionChooseLogoController : PopupContentScreen
{
	public const string PREFAB_NAME = "frontEnd_allianceChooseLogo";

	/// <summary>
	/// Keys into the ScreenInfo given to PushRoutine: the logo to preselect and an optional
	/// Action&lt;AllianceLogoData&gt; called on confirm.
	/// </summary>
	public const string INFO_LOGO_DATA = "logoData";
	public const string INFO_LOGO_SELECT_CALLBACK = "chooseLogoCallback";

	[Header("Faction Choose Logo")]
	[SerializeField]
	private LORNETIATextMeshProUGUI chosenLogoText;
	[SerializeField]
	private LORNETIATextMeshProUGUI logoLockedText;
	[SerializeField]
	private Image chosenLogoImage;
	[SerializeField]
	private GameObject lockIconRoot;

	[SerializeField]
	private ScrollerController logoScrollerController;
	/// <summary>
	/// Replaced on every push; OnDestroy unsubscribes only the tiles in the current list.
	/// </summary>
	private List<FactionLogoTileData> tileDataList = new List<FactionLogoTileData>();

	[Space]
	[SerializeField]
	private Button buyButton;
	[SerializeField]
	private Button useButton;
	[SerializeField]
	private LORNETIATextMeshProUGUI costLabel;
	[SerializeField]
	private Image currencyIcon;

	/// <summary>
	/// OnClickBuy, Buy, BuyCallback and OnClickConfirm all read its logoData. It is set in
	/// PushRoutine when an ID matches, or in onTileSelected.
	/// </summary>
	private FactionLogoTileData selectedTile;
	private System.Action<AllianceLogoData> OnSelectLogo;

	public AudioClip clickSound;

	public override void Setup()
	{
		base.Setup();
	}

	void OnDestroy()
	{
		foreach (FactionLogoTileData logoTileData in tileDataList)
		{
			logoTileData.DataPopulateCallback -= LogoTileDataPopulateCallback;
			logoTileData.onTileSelected -= onTileSelected;
		}
	}

	public override IEnumerator PushRoutine(ScreenInfo info)
	{
		var data = info.Get<AllianceLogoData>(INFO_LOGO_DATA);
		// TryGet makes the callback optional; without one, confirming only closes the screen.
		OnSelectLogo = info.TryGet<System.Action<AllianceLogoData>>(INFO_LOGO_SELECT_CALLBACK);

		if (data == null)
		{
			data = AllianceLogoDataManager.Instance.GetDefaultLogoData();
		}

		SetSelectedFactionLogo(data);

		SetTitle("!!ALLIANCE_CHOOSELOGO");

		FactionLogoTileData ftd;

		tileDataList = new List<FactionLogoTileData>();
		foreach (AllianceLogoData dataLogo in AllianceLogoDataManager.Instance.GetDatabase())
		{
			// If no database entry has this ID, no tile starts selected and selectedTile is not
			// assigned here.
			bool isSelected = string.Equals(data.ID, dataLogo.ID);
			ftd = new FactionLogoTileData(dataLogo, isSelected);
			ftd.DataPopulateCallback += LogoTileDataPopulateCallback;
			ftd.onTileSelected += onTileSelected;
			if (isSelected == true)
			{
				selectedTile = ftd;
			}
			tileDataList.Add(ftd);
		}
		// Sorting after the tiles are built makes the scroller order follow each logo's Index
		// rather than database order.
		tileDataList.Sort((a, b) =>
		                  {
		                  	return a.logoData.Index.CompareTo(b.logoData.Index);
			              }            );

		logoScrollerController.SetData(tileDataList.ToArray());
		logoScrollerController.Reset();

        Singleton<AllianceManager>.Instance.ForceNextUpdate();

		// The method contains no yield, so everything above runs at once when PushRoutine is
		// called, before the base enumerator is returned.
		return base.PushRoutine(info);
	}

	public void OnClickBuy()
	{
		// Compares the balance of the logo's own cost currency with its price. For example, with
		// cost 500 and 320 held, a HardCurrency logo opens a cash offer for the 180 shortfall and
		// buys once that completes. Any other currency shows a not-enough message.
		int credits = Singleton<PlayerInfoScript>.Instance.SaveData.ResourcesData.GetCurrencyAmount(selectedTile.logoData.CostCurrency.ID);
		int cost = selectedTile.logoData.CostAmount;
		if (cost <= credits)
		{
			Buy();
		}
		else if (selectedTile.logoData.CostCurrency.ID == "HardCurrency")
		{
			string message = LORNETIALocalization.Get("!!CURRENCY_CASH_FACTION_LOGO_PURCHASE");
			StorePackOfferPopup.ShowCashPackOffer(cost - credits, message, () => {
				Buy();
			}, actionContext: new WPAnalyticsManager.ProposalContext(WPAnalyticsManager.ProposalLocationType.faction, "purchase_logo"), closeAction: null);
		}
		else
		{
			string message = LORNETIALocalization.Get("!!FACTION_LOGO_NOT_ENOUGH_CURRENCY");
			message = message.Replace("<currency>", selectedTile.logoData.CostCurrency.CurrencyName);
			SimplePopupController.Instance.ShowMessage(message, string.Empty);
		}
	}

	private void Buy()
	{
		// The server result arrives in BuyCallback.
		TFServerOp syndAddCredits = Multiplayer.Multiplayer.SyndicatePurchaseLogo(Singleton<SessionManager>.Instance.theSession, selectedTile.logoData.ID, BuyCallback);
		Singleton<ICMultiplayer>.Instance.BlockTillMessage(ICMPMessageType.SYNDICATE_PURCHASE_LOGO, null, syndAddCredits);
		syndAddCredits.Execute();
	}

	/// <summary>
	/// On failure nothing changes and the popup stays open.
	/// </summary>
	private void BuyCallback(bool success, Dictionary<string, object> dict)
	{
		if (success)
		{
			// Recording the purchase by Filename is what IsLogoAvailable checks when this logo is
			// shown again.
			AllianceManager.Instance.PlayerAlliance.AddLogoAsPurchased(selectedTile.logoData.Filename);

			OnClickConfirm();
		}
	}

	public void OnClickConfirm()
	{
		if (OnSelectLogo != null)
		{
			OnSelectLogo(selectedTile.logoData);
		}
		CloseScreen();
	}

    /// <summary>
    /// Ignores events from tiles that are not selected or are already current, so deselects and
    /// repeat clicks don't redraw the preview or replay the sound. Clearing the previous tile keeps
    /// only one tile selected.
    /// </summary>
    void onTileSelected(FactionLogoTileData tileData)
	{
		if (!tileData.isSelected || selectedTile == tileData)
		{
			return;
		}

		if (selectedTile != null)
		{
			selectedTile.isSelected = false;
		}
		selectedTile = tileData;

		SetSelectedFactionLogo(selectedTile.logoData);

		LORNETIASoundPlayer.Instance.PlayOneShot(clickSound);
	}

	/// <summary>
	/// Each cell object is filled through its FactionLogoTileController; objects without one are
	/// left untouched.
	/// </summary>
	void LogoTileDataPopulateCallback(EnhancedScrollerCellView cellview, ScrollerDataBase data, GameObject go)
	{
		FactionLogoTileController tileController = go.GetComponent<FactionLogoTileController>();
		if (tileController != null)
		{
			tileController.Populate(data as FactionLogoTileData);
		}
	}

	private void SetSelectedFactionLogo(AllianceLogoData logoData)
	{
		chosenLogoText.text = LORNETIALocalization.Get(logoData.Name);

		// A sprite already in the bundle is used directly. Otherwise the override is cleared and
		// the icon is loaded on demand into the image.
		Sprite bundleSprite = AllianceLogoDataManager.Instance.GetSprite(logoData);
		if (bundleSprite != null)
		{
			chosenLogoImage.overrideSprite = AllianceLogoDataManager.Instance.GetSprite(logoData);
		}
		else
		{
			chosenLogoImage.overrideSprite = null;
			AllianceLogoDataManager.Instance.LoadLogoIconFromODL(logoData, chosenLogoImage);
		}


		// There are three states. A locked logo shows its requirements, the lock icon and a
		// disabled use button. An unlocked, owned logo gets an active use button. An unlocked logo
		// that is not owned shows buy, with its cost and currency icon.
		if (logoData.IsUnlocked())
		{
			logoLockedText.text = string.Empty;
			lockIconRoot.SetActive(false);
			if (AllianceManager.Instance.PlayerAlliance.IsLogoAvailable(logoData.Filename))
			{
				buyButton.gameObject.SetActive(false);
				useButton.gameObject.SetActive(true);
				useButton.interactable = true;
			}
			else
			{
				buyButton.gameObject.SetActive(true);
				useButton.gameObject.SetActive(false);
				LORNETIAResourceManager.Instance.LoadOnDemandLooseTextureToImage(logoData.CostCurrency.IconTexture, currencyIcon, null, null, false);
				costLabel.text = logoData.CostAmount.ToString();
			}
		}
		else
		{
			logoLockedText.text = logoData.GetRequirements();
			lockIconRoot.SetActive(true);
			buyButton.gameObject.SetActive(false);
			useButton.gameObject.SetActive(true);
			useButton.interactable = false;
		}
	}
}
