/*
 * Runs a popup screen that shows one move (ability) of a wrestler, with an equip button, two TP
 * pot buttons (SS and colour), an upgrade button and an upsell frame for grab bags. Setup must run
 * first: it creates the move info tile and the two saturation materials that UpdateButtons later
 * uses. PushRoutine takes the "moveTile" cell from the screen info, copies it, reads the ability
 * and wrestler from it and calls Populate. Populate resets the preview pots, reads the level, cap
 * and TP cost from the rarity table, and fills the tile and the SS poster. Before another screen
 * is pushed, the screen sets bUpdateOnFocus; OnFocus then repopulates once and clears it.
 */
using MisaFen;
using System.Collections;
using System.Collections.Generic;
using UnityEngine;
using UnityEngine.UI;
using TMPro;

public class RosterSuperstarMoveUpgradeController : PopupContentScreen
{
    [Header("Roster Superstar Move Upgrade Controller")] 

    private const string DEFAULT_MOVE_TILE_PREFAB_NAME = "Prefabs/UI_FrontEnd_Roster_Superstar_MoveInfo_Tile";

    /// <summary>
    /// The move on show; set by PushRoutine or ShowCardUpgradePanel, and Populate does nothing
    /// while it is null.
    /// </summary>
    private AbilityItem Ability;

    /// <summary>
    /// Resources path that Setup uses when no prefab is assigned in the inspector; an empty value
    /// falls back to the default path.
    /// </summary>
    [SerializeField] private string mMoveTilePrefabName = DEFAULT_MOVE_TILE_PREFAB_NAME;

    WrestlerItem mWrestler;

    private GameObject mSpawnedCardObj;

    [SerializeField] private GameObject MoveTileRoot;

    [SerializeField] private GameObject mMoveTilePrefab;

    [SerializeField] private GameObject mNoPosterRootNode;

    [SerializeField] private Color IncreasedColor;

    [SerializeField] private Color SelectedColor;

    // UI components for which the color will be changed according to card/pool
    [SerializeField] private LORNETIATextMeshProUGUI mMoveTPProgress;
    [SerializeField] private LORNETIATextMeshProUGUI mSS_TP_Pool;
    [SerializeField] private LORNETIATextMeshProUGUI mColor_TP_Pool;
    [SerializeField] private LORNETIATextMeshProUGUI mEquipButtonText;
    [SerializeField] private Image mTPBackGround;
    [SerializeField] private Image mSS_TP_Poster;
    [SerializeField] private Image mColor_TP_Poster;
    [SerializeField] private Button BtnSS_TP;
    [SerializeField] private Button BtnColor_TP;

    [SerializeField] private Button BtnEquip;

    [SerializeField] private Button BtnUpgrade;

    string mAbilityID = string.Empty;

    int mCurrentLevel;

    int mCurrentXP;

    int mPreviewXP;

    int mPreviewLevel;

    int mXPToNext;

    int mWrestlerRarity;

    /// <summary>
    /// Points placed in the SS pot for the current preview; Populate and OnFocus set it back to
    /// zero.
    /// </summary>
    int mCurrentTP_SS;

    int mCurrentTP_Color;

    /// <summary>
    /// Pot caps; a cap of zero or less keeps the matching pot button from being enabled in
    /// UpdateButtons.
    /// </summary>
    int mCapTP_SS;

    int mCapTP_Color;

    int mCapLevel;

    bool mMaxLevel;

    bool mGettingGrabBags;

    public RosterSuperstarMoveUpgradeController()
    {
    }

    /// <summary>
    /// A null argument keeps the previously shown ability and only repopulates; if none was ever
    /// set, Populate returns at once.
    /// </summary>
    public void ShowCardUpgradePanel(AbilityItem ability)
    {
        if (ability != null)
        {
            Ability = ability;
        }

        Populate();
    }

    public void Populate(bool isOnFocus = false)
    {
        if (Ability == null)
            return;

        // Hex strings with a leading '#' that are passed to the description parser to colour
        // changed values.
        sIncreasedColor = "#" + IncreasedColor.ToHexString();
        sSelectedColor = "#" + SelectedColor.ToHexString();

        mAbilityID = Ability.Form.ID;

        mCurrentLevel = mWrestler.GetAbilityLevel(mAbilityID);

        mCurrentXP = 0;

        mPreviewLevel = mCurrentLevel;

        mCurrentTP_SS = 0;

        mCurrentTP_Color = 0;

        mGettingGrabBags = false;

        mCapLevel = Ability.GetAbilityLevelCap(mWrestler);

        // For example, level 5 with a cap of 5 counts as maxed, which disables the pots and the
        // upgrade button in UpdateButtons.
        mMaxLevel = mCurrentLevel >= mCapLevel;

        mWrestlerRarity = 5;
        if (mWrestler != null)
        {
            mWrestlerRarity = mWrestler.Form.Rarity;
        }

        // Fallback cost kept when no TP table exists for the rarity.
        mXPToNext = 9999;

        // get xp to next data
        TPTableData tpTable = DataManager<TPTableDataManager, TPTableData>.Instance.GetData(mWrestlerRarity.ToString());

        if (tpTable != null)
        {
            // The table is indexed from zero, so level 1 reads entry 0 and level 3 reads entry 2.
            mXPToNext = tpTable.GetCost(mCurrentLevel - 1);
        }

        // The shared tile cell is given the current ability and wrestler before the tile is
        // redrawn from it.
        MoveTile.ability = Ability;
        MoveTile.wrestler = mWrestler;

        MoveInfoTile.Populate(MoveTile, true, false);

        // Passing the current level gives the plain description, without the highlight colour.
        UpdateMoveDescription(mCurrentLevel);

        PosterData poster = null;

        if (poster != null)
        {
            LORNETIASingleton<LORNETIAResourceManager>.Instance.LoadOnDemandLooseTextureToImage(poster.PosterTexture, mColor_TP_Poster, null, null, false, true);
        }

        // Poster is looked up by the wrestler's SS group and is loaded into the SS poster image
        // only when one is found.
        poster = DataManager<PosterDataManager, PosterData>.Instance.GetPosterBySSGroupId(mWrestler.Form.SSGroup.ID);
        if (poster != null)
        {
            LORNETIASingleton<LORNETIAResourceManager>.Instance.LoadOnDemandLooseTextureToImage(poster.PosterTexture, mSS_TP_Poster, null, null, false, true);
        }

        SetTitle("!!MOVEDETAILS");
    }

    /// <summary>
    /// Reads the equipped state from save data, disables the button once equipped and switches its
    /// label between the two localized texts.
    /// </summary>
    void UpdateEquipButton()
    {

        mEquiped = PlayerInfoScript.Instance.SaveData.ResourcesData.IsCardEquiped(Ability, mWrestler);

        BtnEquip.interactable = !mEquiped;

        if (mEquipButtonText != null)
        {
            if(mEquiped)
                mEquipButtonText.text = LORNETIALocalization.Get("!!BTN_EQUIPPED");
            else
                mEquipButtonText.text = LORNETIALocalization.Get("!!BTN_EQUIP");
        }
    }

    /// <summary>
    /// Order matters: interactability is decided first, the poster visuals are then chosen from it,
    /// and finally pots with no cap are made interactable again, so they stay tappable while drawn
    /// grey.
    /// </summary>
    void UpdateButtons()
    {
        UpdateEquipButton();

        BtnSS_TP.interactable = (mCapTP_SS > 0) && !mMaxLevel;
        BtnColor_TP.interactable = (mCapTP_Color > 0) && !mMaxLevel;

        int CurrentTotalTP = (mCurrentTP_SS + mCurrentTP_Color);
        // Example: cost 100 with SS 60 and colour 40 gives 100, so the pots count as full; with SS
        // 100 and colour 0 the empty colour pot is disabled and greyed.
        bool xp_maxed = (CurrentTotalTP >= mXPToNext);

        BtnUpgrade.interactable = !mMaxLevel;

        if (xp_maxed)
        {
            //only disable the "button" if the balance inside that pot ha 0 value.
            if (mCurrentTP_SS <= 0 && BtnSS_TP.interactable)
            {
                BtnSS_TP.interactable = false;
            }

            if (mCurrentTP_Color <= 0 && BtnColor_TP.interactable)
            {
                BtnColor_TP.interactable = false;
            }
        }

        if (BtnSS_TP.interactable)
        {
            SSTPPosterImage.material = matRegular;
            SSTPPosterFrame.color = Ability.Form.GetGemColorForText();
        }
        else
        {
            SSTPPosterImage.material = matGrayscale;
            SSTPPosterFrame.color = Color.gray;
        }

        if (BtnColor_TP.interactable)
        {
            ColorTPPosterImage.material = matRegular;
            ColorTPPosterFrame.color = Ability.Form.GetGemColorForText();
        }
        else
        {
            ColorTPPosterImage.material = matGrayscale;
            ColorTPPosterFrame.color = Color.gray;
        }
        if (mCapTP_SS <= 0 && !BtnSS_TP.interactable)
        {
            BtnSS_TP.interactable = true;
        }

        if (mCapTP_Color <= 0 && !BtnColor_TP.interactable)
        {
            BtnColor_TP.interactable = true;
        }
    }

    /// <summary>
    /// Asks the table which level the current level plus preview XP would reach, then compares it
    /// with the cap minus one, matching the zero-based level passed in; with a cap of 10, a preview
    /// level of 9 returns true.
    /// </summary>
    public bool IsPreviewLevelMaxout()
    {
        TPTableData tpTable = DataManager<TPTableDataManager, TPTableData>.Instance.GetData(mWrestlerRarity.ToString());

        int _preview_level = 1;
        int _progress = 0;
        int maxAbilityLevel = Ability.GetAbilityLevelCap(mWrestler) - 1;

        tpTable.GetPreviewLevel(mCurrentLevel - 1, mPreviewXP, out _preview_level, out _progress);

        return _preview_level >= maxAbilityLevel;
    }

    /// <summary>
    /// Attach the stat, or buff delta to the second number of the description
    /// </summary>
    private void UpdateMoveDescription(int _level)
    {
        // A preview of a different level colours the changed numbers with sIncreasedColor; the
        // current level shows plain text.
        if (_level != mCurrentLevel)
        {
            MoveInfoTile.MoveDescription.text = Ability.GetParsedDescription(_level, sIncreasedColor);
        }
        else
        {
            MoveInfoTile.MoveDescription.text = Ability.GetParsedDescription(_level);
        }
    }
    
    /// <summary>
    /// Handles the result of the grab bag request: it clears the pending flag and, on success,
    /// builds a sell panel under NOTP_Tile_Root.
    /// </summary>
    void RequestPurchasableBagsCallback(bool success)
    {
        mGettingGrabBags = false;

        GameObject bag = null;

        if (success)
        {
            StoreOfferTile tile = NOTP_Tile_Root.GetComponentInChildren<StoreOfferTile>();
            // The move's gem type picks the upsell item; an index past the end of
            // GrabBagID_TP_Upsell, such as 4 with three entries, keeps NoTP_SellItem_ID.
            int gemType = MisaFen.Singleton<SharedSpritesHolder>.Instance.GetGemTypeIndex(MoveTile.ability.Form.CType);
            string itemID = MiscParams.NoTP_SellItem_ID;
            if (gemType < MiscParams.GrabBagID_TP_Upsell.Length)
                itemID = MiscParams.GrabBagID_TP_Upsell[gemType];

            bag = MisaFen.Singleton<GrabBagManager>.Instance.AddGrabBagSellPanel(OnProcessGrabBagTile, NOTP_Tile_Root, NOTP_BagTile_Prefab,
                itemID, tile);
        }

        // The bag root is shown only when a panel was created; otherwise the default frame is
        // shown instead.
        bool hasBag2Show = bag != null;

        NOTP_Tile_Root.SetActive(hasBag2Show);
        NOTP_Default_Tile_Root.SetActive(!hasBag2Show);
    }

    /// <summary>
    /// Defining what happens when a manual grab bag tile gets tapped (BOD 35)
    /// </summary>
    /// <param name="tile"></param>
    public void OnProcessGrabBagTile(StoreTile tile)
    {
        // Taps are ignored while the UI is busy, a screen is queued, or a grab bag modal is
        // already open, so modals do not stack.
        if (MisaFen.Singleton<UIManager>.Instance.isScreenBusy || MisaFen.Singleton<UIManager>.Instance.QueueCount > 0)
            return;

        if (MisaFen.Singleton<UIManager>.Instance.TryGetScreen<GrabBagModalScript>() != null)
            return;

        //assuming that there are only offer tiles in this list. Others get sorted out.
        StoreOfferTile data = tile as StoreOfferTile;
        if (data)
        {
            // Keeps this screen when it loses focus and marks it for a refresh, so OnFocus
            // repopulates after the grab bag screen closes.
            hideOnFocusLost = false;
            bUpdateOnFocus = true;

            UIScreen.ScreenInfo info = new UIScreen.ScreenInfo();
            info.Add("grabbag", data.grabBagInfo);

            MisaFen.Singleton<UIManager>.Instance.QueuePush("frontEnd_grabBag", info);
	    }
    }

    private void UpdateLevelText(int _level, bool _max_level = false, string _color = null)
    {
    }

    public void OnClickBack()
    {
        CloseScreen();
    }

    /// <summary>
    /// Shows the max-level error with the move name filled into the message and plays the error
    /// sound.
    /// </summary>
    void ShowAlreadyMaxPopup()
    {
        var title = LORNETIALocalization.Get("!!Err_Ability_Max_Level_Title");
        var message = string.Format(LORNETIALocalization.Get("!!ERR_CARD_MAX_LEVEL"), Ability.Form.Name);
        MisaFen.Singleton<SimplePopupController>.Instance.ShowMessage(title, message);

        MisaFen.Singleton<LORNETIASoundPlayer>.Instance.PlayErrorSound();
    }

    #region UIScreen functions
    /// <summary>
    /// Resolves the move tile prefab from the inspector or from Resources, instantiates it under
    /// MoveTileRoot, and builds the materials before base setup.
    /// </summary>
    public override void Setup()
    {
        // Load move tile prefab if not set in inspector
        if (mMoveTilePrefab == null)
        {
            // Load from resources if not set in inspector
            if (string.IsNullOrEmpty(mMoveTilePrefabName))
            {
                mMoveTilePrefabName = DEFAULT_MOVE_TILE_PREFAB_NAME;
            }

            mMoveTilePrefab = MisaFen.LORNETIASingleton<LORNETIAResourceManager>.Instance.LoadResource(mMoveTilePrefabName) as GameObject;
        }

        mMoveTilePrefab = LORNETIASingleton<LORNETIAPrefabManager>.Instance.FixPrefab(mMoveTilePrefab) as GameObject;

        MoveInfoTile = MoveTileRoot.InstantiateAsChild(mMoveTilePrefab).GetComponent<MoveInfoTileScript>();

        //add instanciated copies of the material
        matRegular = new Material(grayscaleMaterial);
        matRegular.SetFloat("_Saturation", 1f);

        matGrayscale = new Material(grayscaleMaterial);
        matGrayscale.SetFloat("_Saturation", 0f);

        base.Setup();
    }
    /// <summary>
    /// The screen works on the ShallowCopy of the pushed cell, sets showMaxLevel on it, and takes
    /// the ability and wrestler from it before populating.
    /// </summary>
    public override IEnumerator PushRoutine(UIScreen.ScreenInfo info)
    {
        MoveTile = info.Get<MoveTileCell>("moveTile").ShallowCopy();
        MoveTile.showMaxLevel = true;

        Ability = MoveTile.ability;
        mWrestler = MoveTile.wrestler;

        Populate();

        return base.PushRoutine(info);
    }
    public override IEnumerator PopRoutine()
    {
        return base.PopRoutine();
    }
    #endregion

    #region Button callbacks

    public void OnEquipCanceled()
    {
        hideOnFocusLost = false;
    }

    /// <summary>
    /// Reloads the wrestler from save data by ID and asks for a refresh on the next focus before
    /// closing.
    /// </summary>
    public void OnEquipped()
    {
        hideOnFocusLost = false;
        bUpdateOnFocus = true;

        mWrestler = PlayerInfoScript.Instance.SaveData.ResourcesData.GetWrestler(mWrestler.Form.ID);

        OutroTween = null;
        CloseScreen();
    }

    void IntroTweenCallbackAfterEquip()
    {
        UpdateEquipButton();
    }

    public override void OnFocus()
    {
        // Set back to true on every focus, undoing the false set before another screen was pushed.
        hideOnFocusLost = true;

        // A refresh on focus resets the preview pots and repopulates only while the flag is true;
        // the flag is then cleared.
        if(bUpdateOnFocus)
        {
            // Both pot flags and all preview points are cleared before Populate redraws from saved
            // data.
            mSS_TP_Active = mColor_TP_Active = false;
            mCurrentTP_Color = mCurrentTP_SS = mPreviewXP = 0;

            Populate(true);
        }

        bUpdateOnFocus = false;
    }

#endregion

    [Header("poster color")]
    [SerializeField]
    private Image SSTPPosterImage;
    [SerializeField]
    private Image SSTPPosterFrame;
    [SerializeField]
    private Image ColorTPPosterImage;
    [SerializeField]
    private Image ColorTPPosterFrame;
    [SerializeField]
    private Material grayscaleMaterial;

	[SerializeField]
	private UIToolTipController.Config toolTipConfig;
	[SerializeField]
	private GameObject toolTipRoot_SSPoster;
	[SerializeField]
	private GameObject toolTipRoot_ColorPoster;
	[SerializeField]
	private GameObject toolTipRoot_UpgradeButton;
	
	/// <summary>
	/// Index 1 shows the SS poster tip and 2 the colour poster tip; 0 and any other value keep the
	/// upgrade tip on the upgrade button.
	/// </summary>
	public void OnClickInfo(int tipIndex = 0)
	{
        string message = LORNETIALocalization.Get("!!MOVE_UPGRADE_TIP");
		GameObject target = toolTipRoot_UpgradeButton;
		
		switch (tipIndex)
		{
			case 0:
				// Do nothing.
				break;
			case 1:
				message = LORNETIALocalization.Get("!!MOVE_POSTER_TIP");
				target = toolTipRoot_SSPoster;
				break;
			case 2:
				message = LORNETIALocalization.Get("!!MOVE_COLOR_POSTER_TIP");
				target = toolTipRoot_ColorPoster;
				break;
		}

        Singleton<UIToolTipController>.Instance.Show(target, toolTipConfig, message);

    }

	[Header("NO TP sell frame")]
	[SerializeField]
	private GameObject NOTP_BagTile_Prefab;
	[SerializeField]
	private GameObject NOTP_Tile_Root;
    [SerializeField]
	private GameObject NOTP_Default_Tile_Root;

    // Indicator for the controller to reload the data on Focus
    private bool bUpdateOnFocus = true;

    private const float UPGRADE_FILL_UPDATE_AMOUNT_MAX = 0.04f;
    private const float PREVIEW_FILL_UPDATE_AMOUNT_MAX = 0.2f;

    // Preview animation update indicator
    private Coroutine mPreviewAnimation;

    // color codes for ability descriotion, 2 step tween and max level interval
    private string sIncreasedColor = "#000000";
    private string sSelectedColor = "#000000";
    /// <summary>
    /// Created in Setup; Populate and UpdateMoveDescription need it to exist.
    /// </summary>
    private MoveInfoTileScript MoveInfoTile;
    /// <summary>
    /// Set in PushRoutine; Populate writes the ability and wrestler back into it.
    /// </summary>
    private MoveTileCell MoveTile;
    private Material matGrayscale;
    private Material matRegular;
    public AudioClip UpgradeSound;
    /// <summary>
    /// Cached by UpdateEquipButton from save data.
    /// </summary>
    private bool mEquiped;
    private bool mSS_TP_Active = false;
    private bool mColor_TP_Active = false;
}
