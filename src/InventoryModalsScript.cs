/*
 * Shows a popup that describes one inventory item (a currency, a grab bag, or a generic sprite
 * with a title and text) and decides which action buttons it offers. The static Show* helpers pack
 * the item into a UIScreen.ScreenInfo under the key constants. ShowLoot goes through
 * OpenItemPopup, which either queues this prefab or hands the item to FindItemController, while
 * ShowGrabBag and ShowGeneric queue the prefab directly. PushRoutine reads the same keys back,
 * picks one of three layouts with SetMode, fills the image, title and description, and stores the
 * item in fields that the click handlers read later. Some currencies also start a coroutine that
 * refreshes a regeneration countdown once a second.
 */
using System;
using System.Collections;
using System.Collections.Generic;
using TMPro;
using UnityEngine;
using UnityEngine.UI;
using MisaFen;

/// <summary>
/// Popup screen that is filled only in PushRoutine, from a ScreenInfo built by the static helpers
/// below, so its private fields always describe the item currently shown.
/// </summary>
public class InventoryModalsScript : PopupContentScreen
{
    /// <summary>
    /// Layout roots: for each Mode, SetMode turns one of these three groups on and the other two
    /// off.
    /// </summary>
    [Header("Inventory Modals")]
    public GameObject PosterGroup;
    public GameObject SquareImageGroup;
    public GameObject ConsumableGroup;

    /// <summary>
    /// Action buttons. ClearAllButtons hides all of them. PushRoutine turns on the ones that fit
    /// the item and sets hasButton, which decides whether the shared ButtonBG is shown.
    /// </summary>
    public GameObject ButtonGoSuperstar;
    public GameObject ButtonGoRoster;
    public GameObject ButtonGoLoot;
    public GameObject ButtonConfirm;
    public GameObject ButtonOpen;
    public GameObject ButtonGetMore;
    public GameObject ButtonFind;

    /// <summary>
    /// UnavailableGO is the fallback for a plain currency that matches no other category. The timer
    /// object and its text are driven by RegenerationTimerUpdateCoroutine. ButtonConvertHealthPack
    /// is used for both health packs and faction tokens.
    /// </summary>
    public GameObject UnavailableGO;
    public GameObject HealthpackTimerObject;
    public GameObject ButtonConvertHealthPack;

    public Image PosterImage;
    public Image SquareImage;
    public Image ConsumableImage;

    public Image ButtonBG;

    public GameObject PosterFuseGO;
    public LORNETIATextMeshProUGUI PosterTPAmount;
    public LORNETIATextMeshProUGUI SquareItemAmount;
    public LORNETIATextMeshProUGUI ConsumableAmount;
    public GameObject SquareItemAmountRoot;

    public LORNETIATextMeshProUGUI ItemDescription;
    public LORNETIATextMeshProUGUI ItemTitle;
    public LORNETIATextMeshProUGUI HealthpackTimerText;

    public GameObject tpRoot;
    public GameObject[] rarityStars;

    /// <summary>
    /// Set from the keyType entry in PushRoutine; it is not touched when the ScreenInfo is generic,
    /// that is, when it has no type key.
    /// </summary>
    InventoryType mInventoryType;
    /// <summary>
    /// Payload read from keyData: a CurrencyData, a GrabBag, or null for generic popups.
    /// OnClickLoot casts it back to CurrencyData.
    /// </summary>
    object mData;
    /// <summary>
    /// Reset to null on every push and set only for grab bags; OnClickLoot opens the bag when this
    /// is non-null instead of going to the gacha menu.
    /// </summary>
    GrabBag mGrabBag;

    /// <summary>
    /// Item that the find popup should target; OnTapFind passes it under "target_currency". The two
    /// flags make OnTapFind send a whole list of XP currencies or ability tokens as well.
    /// PushRoutine only ever sets the flags to true.
    /// </summary>
    RewardEntry findReward;
    bool isFindXPCurrency = false;
    bool isFindAbilityToken = false;

    /// <summary>
    /// Optional faction-bonus label and its description text; both are null-checked before use, so
    /// the prefab may leave them unassigned.
    /// </summary>
    [Header("Faction Bonus")]
    [SerializeField]
    private GameObject goLabelFactionBonus = null;

    [SerializeField]
    private LORNETIATextMeshProUGUI lblFactionBonusDesc = null;

    /// <summary>
    /// Selects which of the three layout groups SetMode shows.
    /// </summary>
    public enum Mode
    {
        Poster,
        Square,
        Consumable
    }

    /// <summary>
    /// Keys shared by the Show* helpers, OpenItemPopup and PushRoutine; the writer and the reader
    /// of each value must use the same constant. PREFAB_NAME is the screen that QueuePush opens.
    /// </summary>
    public const string PREFAB_NAME = "frontEnd_inventory_modal";
    public const string keyType = "inventoryType";
    public const string keyAmount = "amount";
    public const string keyButton = "no_buttons";
    public const string keyData = "inventoryData";
    public const string keyBonus = "faction_bonus";   //<<  ボーナスオブジェクト表示のオン／オフ.
    public const string keyBonusDescription = "faction_bonus_desc";   //<<  ボーナス詳細テキスト.

    /// <summary>
    /// Builds the ScreenInfo for a currency and sends it through OpenItemPopup. The no_buttons
    /// value is reworked in order. A HealthPack-category currency first gets true, but if its ID is
    /// "HealthPack" the later ID check resets it to false. A "FactionToken" ID sets true and keeps
    /// it. "SimTicket" and "FightCardGenericTicket" always end as false, even when the caller
    /// passed true.
    /// </summary>
    public static void ShowLoot(CurrencyData loot, int amount, bool no_buttons = false, bool bonus = false, string bonus_desc = null)
    {
        var parameters = new UIScreen.ScreenInfo();
        parameters.Add(keyType, InventoryType.Loot);
        parameters.Add(keyData, loot);
        parameters.Add(keyAmount, amount);
        parameters.Add(keyBonus, bonus);
        parameters.Add(keyBonusDescription, bonus_desc);
        // Re-direct if we are a consumable
        switch(loot.CurrencyCategory)
        {
            // Health packs start as button-free here; the ID override further down can undo this.
            case CurrencyCategoryEnum.HealthPack:
                no_buttons = true;
            break;
            // Consumable currencies are retyped as Stratagems, so PushRoutine uses the consumable
            // layout and OpenItemPopup treats them as a detailed popup.
            case CurrencyCategoryEnum.Consumable:
                parameters.Replace(keyType, InventoryType.Stratagems);
            break;
        }
        if (loot.ID != null)
        {
            switch (loot.ID)
            {
                case "FactionToken":
                    no_buttons = true;
                    break;
            }
        }
        // Runs after every rule above, so it wins over both the caller's flag and the category and
        // ID rules.
        if (loot.ID == "SimTicket" || loot.ID == "HealthPack" || loot.ID == "FightCardGenericTicket")
        {
            no_buttons = false;
        }

        // keyButton is only written when true; PushRoutine treats a missing key as "buttons
        // allowed".
        if (no_buttons)
        {
            parameters.Add(keyButton, true);
        }

        // Evaluated now, from the screen stack at call time, and stored for OpenItemPopup and
        // PushRoutine to read with Get.
        parameters.Add("noFindButton", NoFindButton());
        // Carries the final no_buttons value; OpenItemPopup passes it to FindItemController as the
        // redirect flag.
        parameters.Add("item_NO_redirect", no_buttons);

        OpenItemPopup(parameters, loot.ID);
    }

    /// <summary>
    /// Grab bags skip OpenItemPopup and always queue this popup. The "inventoryIsGrabBag" flag is
    /// what makes PushRoutine cast keyData to GrabBag instead of CurrencyData.
    /// </summary>
    public static void ShowGrabBag(GrabBag bag, int amount, bool no_buttons = false, bool bonus = false, string bonus_desc = null)
    {
        var parameters = new UIScreen.ScreenInfo();
        parameters.Add(keyType, InventoryType.Loot);
        parameters.Add(keyData, bag);
        parameters.Add("inventoryIsGrabBag", true);
        parameters.Add(keyAmount, amount);
        if (no_buttons)
        {
            parameters.Add(keyButton, true);
        }
        parameters.Add(keyBonus, bonus);
        parameters.Add(keyBonusDescription, bonus_desc);
        parameters.Add("noFindButton", NoFindButton());

        UIManager.Instance.QueuePush(PREFAB_NAME, parameters);
    }

    /// <summary>
    /// Leaves out keyType, which makes the popup generic: PushRoutine shows it in the poster layout
    /// and always removes every button.
    /// </summary>
    public static void ShowGeneric(Sprite spr, string title, string desc, bool bonus = false, string bonus_desc = null, string ODLpath = "")
    {
        var parameters = new UIScreen.ScreenInfo();
        parameters.Add("inventorySprite", spr);
        parameters.Add("inventoryTitle", title);
        parameters.Add("inventoryDesc", desc);
        parameters.Add(keyButton, true);
        parameters.Add(keyBonus, bonus);
        parameters.Add(keyBonusDescription, bonus_desc);

        // An empty path is not stored, so PushRoutine uses spr instead. When both are given, the
        // on-demand path takes precedence over the sprite.
        if (!string.IsNullOrEmpty(ODLpath))
        {
            parameters.Add("inventorySpriteODLPath", ODLpath);
        }

        parameters.Add("noFindButton", NoFindButton());

        UIManager.Instance.QueuePush(PREFAB_NAME, parameters);
    }

    /// <summary>
    /// Dispatches on the first non-null of Currency, Poster and Skin, in that order. An entry whose
    /// ItemRewarded is null, or that has none of the three, shows nothing. Skins go through
    /// ShowGeneric with a null sprite and the skin icon as the on-demand texture path.
    /// </summary>
    public static void ShowReward(RewardEntry _entry, bool no_buttons = false)
    {
        if (_entry.ItemRewarded != null)
        {
            if (_entry.ItemRewarded.Currency != null)
            {
                ShowLoot(_entry.ItemRewarded.Currency, _entry.GetItemCount(), no_buttons);
            }
            else if (_entry.ItemRewarded.Poster != null)
            {
                PosterManagementController.ShowPosterDetailsPopup(_entry.ItemRewarded.Poster);
            }
            else if (_entry.ItemRewarded.Skin != null)
            {
                var sd = _entry.ItemRewarded.Skin;
                var visData = _entry.ItemRewarded.Skin.SkinVisual;
                ShowGeneric(null, visData.SkinName, "!!SKINS_INFO", false, null, visData.SkinIcon);
            }
        }
    }

    /// <summary>
    /// True while UIManager can find a GachaResultController screen. Callers use it to hide the
    /// Find button, and OpenItemPopup uses it to keep research tokens out of the detailed popup.
    /// </summary>
    public static bool NoFindButton()
    {
        var gacha = UIManager.Instance.GetScreen<GachaResultController>();
        if (gacha != null)
        {
            return true;
        }

        return false;
    }

    /// <summary>
    /// OPENS the item popup.
    /// </summary>
    /// <param name="info">Info.</param>
    /// <param name="_item_id">Item identifier.</param>
    public static void OpenItemPopup(UIScreen.ScreenInfo info, string _item_id)
    {
        InventoryType t = InventoryType.Firmware;

        // A ScreenInfo without a type key matches none of the detailed-popup rules below, so
        // outside battle it goes to the find popup.
        bool generic = !info.KeyExists(keyType);

        if (!generic)
        {
            t = info.TryGet<InventoryType>(keyType);
        }

        bool noFindButton = info.Get<bool>("noFindButton");
        bool redirect = false;
        // The key can be absent, for example in infos built like ShowGeneric's; redirect then
        // stays false.
        if (info.KeyExists("item_NO_redirect"))
        {
            redirect = info.Get<bool>("item_NO_redirect");
        }

        bool detailedPopup = false;

        if (!generic)
        {
            object data = info.TryGet<object>(keyData);

            // Sets detailedPopup for loot currencies that get a dedicated button (skin shards,
            // faction tokens, currencies of an active gacha event), for research tokens when Find
            // is allowed, and for consumable stratagems. Everything else falls through to the find
            // popup outside battle.
            switch (t)
            {
                case InventoryType.Loot:
                    bool isGrabBag = info.TryGet<bool>("inventoryIsGrabBag");
                    if (!isGrabBag)
                    {
                         // Each break inside these if branches leaves the whole switch. Health
                         // packs, fight-card tokens, cash contract tokens, XP currency and ability
                         // tokens therefore keep detailedPopup false.
                         CurrencyData currency = data as CurrencyData;

                        if (currency.CurrencyCategory == CurrencyCategoryEnum.HealthPack)
                        {
                            break;
                        }
                        else if (currency.CurrencyCategory == CurrencyCategoryEnum.FightCardToken)
                        {
                            break;
                        }
                        else if (currency.CurrencyCategory == CurrencyCategoryEnum.CashContractToken)
                        {
                            break;
                        }
                        else if (currency.CurrencyCategory == CurrencyCategoryEnum.CharacterXPCurrency)
                        {
                            break;
                        }
                        else if (currency.CurrencyCategory == CurrencyCategoryEnum.AbilityToken)
                        {
                            break;
                        }
                        else if (currency.CurrencyCategory == CurrencyCategoryEnum.SkinShardToken)
                        {
                            detailedPopup = true;
                        }
                        else if (currency.ID == "FactionToken")
                        {
                            detailedPopup = true;
                        }
                        else if (isRedeemableForLoot(currency.ID))
                        {
                            detailedPopup = true;
                        }
                    }
                    break;
                case InventoryType.ResearchTokens:
                    // Research tokens use the detailed popup only when the Find button would be
                    // available.
                    detailedPopup = !noFindButton;
                    break;
                case InventoryType.Stratagems:
                    CurrencyData consumable = data as CurrencyData;
                    if (consumable.CurrencyCategory == CurrencyCategoryEnum.Consumable)
                    {
                        detailedPopup = true;
                    }
                    break;
            }
        }

        // In battle every item uses this popup, and PushRoutine then strips its buttons. Outside
        // battle only detailed items do; the rest go straight to FindItemController.
        if (SceneFlowManager.Instance.InBattleScene() || detailedPopup)
        {
            UIManager.Instance.QueuePush(PREFAB_NAME, info);
        }
        else
        {
            FindItemController.OpenFindPopup(_item_id, redirect, 1);
        }
    }

    public override void Setup()
    {
        base.Setup();
    }

    /// <summary>
    /// Reads the ScreenInfo written by the Show* helpers. The steps run in this order: type and
    /// payload, button suppression (caller flag, then battle), the faction-bonus label, the generic
    /// or typed branch, and finally the shared button background. It yields once at the end.
    /// </summary>
    public override IEnumerator PushRoutine(UIScreen.ScreenInfo info)
    {
        bool isGeneric = !info.KeyExists(keyType);

        if (!isGeneric)
        {
            mInventoryType = info.TryGet<InventoryType>(keyType);
        }
        mData = info.TryGet<object>(keyData);
        mGrabBag = null;

        int amount = info.TryGet<int>(keyAmount);

        // A typed popup without a payload ends here, before any layout or button state is changed.
        if (mData == null && !isGeneric)
        {
            yield break;
        }

        bool no_button = false;

        if (info.KeyExists(keyButton))
        {
            no_button = info.TryGet<bool>(keyButton);
        }

        // In battle scenes every button is removed at the end, whatever the caller asked for.
        if (SceneFlowManager.Instance.InBattleScene())
        {
            no_button = true;
        }

        bool noFindButton = info.Get<bool>("noFindButton");

        bool hasButton = false;

        // ボーナスアイテムか.
        bool faction_bonus_item_label = false;
        if (info.KeyExists(InventoryModalsScript.keyBonus))
        {
            faction_bonus_item_label = info.TryGet<bool>(InventoryModalsScript.keyBonus);
        }
        // The label follows keyBonus. A missing key counts as no bonus, which hides the label.
        if (this.goLabelFactionBonus != null)
        {
            this.goLabelFactionBonus.SetActive(faction_bonus_item_label);
        }
        if (faction_bonus_item_label)
        {
            string desc = string.Empty;
            if (info.KeyExists(InventoryModalsScript.keyBonusDescription))
            {
                // ボーナス詳細テキスト.
                desc = info.TryGet<string>(InventoryModalsScript.keyBonusDescription);
            }
            // The description label is only switched on here, never off. With an empty description
            // it keeps whatever state it already had.
            if (!string.IsNullOrEmpty(desc) && this.lblFactionBonusDesc != null)
            {
                this.lblFactionBonusDesc.gameObject.SetActive(true);
                this.lblFactionBonusDesc.text = desc;
            }
        }

        // Generic popups use the poster layout. An on-demand texture path is preferred over a
        // passed sprite.
        if (isGeneric)
        {
            SetMode(Mode.Poster);
            if(PosterImage && info.KeyExists("inventorySpriteODLPath"))
            {
                string path = info.Get<string>("inventorySpriteODLPath");

                // Loads asynchronously; LoadTextureCallback refits the image once the texture has
                // arrived.
                LORNETIAResourceManager.Instance.LoadOnDemandLooseTextureToImage(path, PosterImage, null, LoadTextureCallback);
            }
            else if (PosterImage && 
                     info.KeyExists("inventorySprite") &&
                     info.Get<Sprite>("inventorySprite") != null)
            {
                // The current rect size is the box that FitImageSize fits the new sprite into.
                Vector2 iconOrigSize = new Vector2(PosterImage.rectTransform.rect.width, PosterImage.rectTransform.rect.height);

                if (info.Get<Sprite>("inventorySprite") != null)
                {
                    PosterImage.sprite = info.Get<Sprite>("inventorySprite");

                    FitImageSize(iconOrigSize);
                }
            }

            if (info.KeyExists("inventoryTitle"))
            {
                SetTitle(info.Get<string>("inventoryTitle"));
            }

            if (ItemDescription && info.KeyExists("inventoryDesc"))
            {
                string desc = info.Get<string>("inventoryDesc");
                // Only the health-pack description key is localized and has its placeholders
                // filled here; any other text is shown exactly as passed.
                ItemDescription.text = (desc == "!!CURRENCY_HEALTHPACK_DESC" ? PopulateHealthPackDescription(desc) : desc);
            }
            if (tpRoot)
            {
                tpRoot.SetActive(false);
            }
            // Generic popups always end without buttons, whatever keyButton said.
            no_button = true;
        }
        else
        {
            switch (mInventoryType)
            {
                case InventoryType.Loot:
                    SetMode(Mode.Square);

                    bool isGrabBag = info.TryGet<bool>("inventoryIsGrabBag");
                    if (isGrabBag)
                    {
                        // Grab bags use the bag's currency image, display name and localized
                        // description, and offer the Open button.
                        mGrabBag = mData as GrabBag;

                        findReward = new RewardEntry(mGrabBag.ID);

                        if (SquareImage)
                        {
                            mGrabBag.Data.Curency.LoadTextureToImage(SquareImage);
                        }

                        if (!string.IsNullOrEmpty(mGrabBag.Data.DisplayName))
                        {
                            SetTitle(mGrabBag.Data.DisplayName);
                        }

                        if (ItemDescription && mGrabBag.Data.Description != null)
                        {
                            ItemDescription.text = LORNETIALocalization.Get(mGrabBag.Data.Description);
                        }

                        if (SquareItemAmountRoot)
                        {
                            // Hidden here, but the amount block after this branch shows it again
                            // when amount > 0.
                            SquareItemAmountRoot.SetActive(false);
                        }

                        if (ButtonOpen)
                        {
                            hasButton = true;
                            ButtonOpen.SetActive(true);
                        }
                    }
                    else
                    {
                        // Plain currency: the texture, name and localized description come from
                        // the CurrencyData, and the category chain below adds buttons or timers.
                        CurrencyData cdata = mData as CurrencyData;

                        findReward = new RewardEntry(cdata.ID);

                        // The Find button is turned on before the category checks; if a category
                        // later sets no_button, ClearAllButtons removes it again at the end.
                        if (ButtonFind && !noFindButton)
                        {
                            hasButton = true;
                            ButtonFind.SetActive(true);
                        }

                        if (SquareImage)
                        {
                            cdata.LoadTextureToImage(SquareImage);
                        }

                        SetTitle(cdata.CurrencyName);

                        if (ItemDescription)
                        {
                            ItemDescription.text = LORNETIALocalization.Get(cdata.Description);
                        }

                        // Category chain, first match wins. Health packs and faction tokens get
                        // the convert button, a filled-in description and a timer. Fight-card
                        // tokens get a timer and no buttons, and cash contract tokens just lose
                        // their buttons. XP and ability tokens only flag OnTapFind. Skin shards
                        // link to the roster, and currencies of an active gacha event link to
                        // loot. Anything else shows UnavailableGO when it is assigned.
                        if (cdata.CurrencyCategory == CurrencyCategoryEnum.HealthPack)
                        {
                            if (ButtonConvertHealthPack)
                            {
                                hasButton = true;
                                ButtonConvertHealthPack.SetActive(true);
                            }

                            if (ItemDescription)
                            {
                                ItemDescription.text = PopulateHealthPackDescription(cdata.Description);
                            }

                            // StartCoroutine runs the coroutine at once, up to its first yield.
                            // When this popup is not over the inventory screen, it hides
                            // SquareItemAmountRoot right away, before the amount block below can
                            // show it again.
                            StartCoroutine(RegenerationTimerUpdateCoroutine(TimerMode.HealthPack));
                        }
                        else if (cdata.CurrencyCategory == CurrencyCategoryEnum.FightCardToken)
                        {
                            no_button = true;
                            StartCoroutine(RegenerationTimerUpdateCoroutine(TimerMode.FightTicket));
                        }
                        else if (cdata.CurrencyCategory == CurrencyCategoryEnum.CashContractToken)
                        {
                            no_button = true;
                        }
                        else if (cdata.CurrencyCategory == CurrencyCategoryEnum.CharacterXPCurrency)
                        {
                            isFindXPCurrency = true;
                        }
                        else if (cdata.CurrencyCategory == CurrencyCategoryEnum.AbilityToken)
                        {
                            isFindAbilityToken = true;
                        }
                        else if (cdata.CurrencyCategory == CurrencyCategoryEnum.SkinShardToken)
                        {
                            if( ButtonGoRoster )
                            {
                                hasButton = true;
                                ButtonGoRoster.SetActive( true );
                            }
                        }
                        else if (cdata.ID == "FactionToken")
                        {
                            // Faction tokens use the same convert button and description filler as
                            // health packs, but their timer polls the FactionToken currency.
                            if (ButtonConvertHealthPack)
                            {
                                hasButton = true;
                                ButtonConvertHealthPack.SetActive(true);
                            }
                            
                            if (ItemDescription)
                            {
                                ItemDescription.text = PopulateHealthPackDescription(cdata.Description);
                            }
                            StartCoroutine(RegenerationTimerUpdateCoroutine(TimerMode.FactionToken));
                        }
                        else if (isRedeemableForLoot(cdata.ID))
                        {
                            if (ButtonGoLoot)
                            {
                                hasButton = true;
                                ButtonGoLoot.SetActive(true);
                            }
                        }
                        else if (UnavailableGO)
                        {
                            hasButton = true;
                            UnavailableGO.SetActive(true);
                        }
                    }

                    // Example: amount 3 shows "3" in the amount root, while 0 or a negative amount
                    // hides the root.
                    if (amount > 0)
                    {
                        if (SquareItemAmount)
                        {
                            SquareItemAmount.text = amount.ToString();
                        }

                        if (SquareItemAmountRoot)
                        {
                            SquareItemAmountRoot.SetActive(true);
                        }
                    }
                    else
                    {
                        if (SquareItemAmountRoot)
                        {
                            SquareItemAmountRoot.SetActive(false);
                        }
                    }
                    break;
                case InventoryType.ResearchTokens:
                    // Research tokens get no layout change; they only set the find target and,
                    // when allowed, the Find button.
                    CurrencyData cr2 = mData as CurrencyData;

                    findReward = new RewardEntry(cr2.ID);

                    if (ButtonFind && !noFindButton)
                    {
                        hasButton = true;
                        ButtonFind.SetActive(true);
                    }
                    break;
                case InventoryType.Stratagems:
                    CurrencyData cstrat = mData as CurrencyData;

                    findReward = new RewardEntry(cstrat.ID);

                    // Non-consumable stratagems keep whatever layout was active before and only
                    // set the find target.
                    if (cstrat.CurrencyCategory == CurrencyCategoryEnum.Consumable)
                    {
                        SetMode(Mode.Consumable);

                        if (ConsumableImage)
                        {
                            cstrat.LoadTextureToImage(ConsumableImage);
                        }

                        if (ConsumableAmount)
                        {
                            ConsumableAmount.text = "x" + amount;
                        }

                        // Counts below 2 show no label: amount 1 gives an empty string, while
                        // amount 5 gives "x5".
                        if (amount < 2)
                        {
                            ConsumableAmount.text = string.Empty;
                        }

                        if (ButtonGetMore)
                        {
                            hasButton = true;
                            ButtonGetMore.SetActive(true);
                        }

                        SetTitle(cstrat.CurrencyName);
                        if (ItemDescription)
                        {
                            // The description comes from the matching consumable's ability trigger
                            // script, not from the currency's own text, and is empty when no
                            // consumable matches the currency ID.
                            ConsumableData cons = DataManager<ConsumableDataManager, ConsumableData>.Instance.GetFromCurrencyId(cstrat.ID);
                            if (cons != null)
                            {
                                ItemDescription.text = LORNETIALocalization.Get(cons.ConsumableAbility.triggerScriptData.Description);
                            }
                            else
                            {
                                ItemDescription.text = string.Empty;
                            }
                        }
                    }
                    break;
            }
        }

        // Final button state: no_button clears everything, including the background; otherwise the
        // background follows whether any button was turned on above.
        if (no_button)
        {
            ClearAllButtons();
        }
        else if (hasButton)
        {
            ButtonBG.gameObject.SetActive(true);
        }
        else
        {
            ButtonBG.gameObject.SetActive(false);
        }

        yield return null;
    }

    /// <summary>
    /// Has the on-demand loader's callback signature but ignores its arguments, and refits
    /// PosterImage around whatever sprite it now holds.
    /// </summary>
    private void LoadTextureCallback(string _textureName, Texture _loadedTexture, object _params)
    {
        Vector2 iconOrigSize = new Vector2(PosterImage.rectTransform.rect.width, PosterImage.rectTransform.rect.height);
         
        FitImageSize(iconOrigSize);
    }

    /// <summary>
    /// Fits the sprite's aspect ratio to the given box along its longer side. For a 200×300 box, a
    /// 4×2 sprite is width-led and gets (200, 100). A 2×4 sprite is height-led and gets (150, 300).
    /// A square sprite also takes the height-led branch and gets (300, 300). A sprite with zero
    /// width and height leaves the size unchanged.
    /// </summary>
    private void FitImageSize(Vector2 iconOrigSize)
    {
        if (PosterImage.sprite.bounds.size.x > PosterImage.sprite.bounds.size.y)
        {
            PosterImage.rectTransform.sizeDelta = new Vector2(iconOrigSize.x, iconOrigSize.x * PosterImage.sprite.bounds.size.y / PosterImage.sprite.bounds.size.x);
        }
        else if (PosterImage.sprite.bounds.size.y > 0)
        {
            PosterImage.rectTransform.sizeDelta = new Vector2(iconOrigSize.y * PosterImage.sprite.bounds.size.x / PosterImage.sprite.bounds.size.y, iconOrigSize.y);
        }
    }

    /// <summary>
    /// Localizes the description key and fills its placeholders with live values. The regeneration
    /// time always comes from the HealthPack currency record, even when this fills a faction-token
    /// description.
    /// </summary>
    string PopulateHealthPackDescription(string description)
    {
        string popDescription = LORNETIALocalization.Get(description);
        popDescription = popDescription.Replace("<heal_value>", MiscParams.HealthPackHealAmount.ToString());
        CurrencyData cdata = DataManager<CurrencyDataManager, CurrencyData>.Instance.GetData("HealthPack", true);
        int regenerationTime = cdata.RegenerationTimeInMin;
        popDescription = popDescription.Replace("<regenerate_duration>", regenerationTime.ToString() + LORNETIALocalization.Get("!!MIN_ABBREV"));
        int maxCap = PlayerInfoScript.Instance.SaveData.ResourcesData.GetHealthPackCapacity();
        popDescription = popDescription.Replace("<current_max_cap>", maxCap.ToString());
        int absoluteMax = MiscParams.HealthPackBankMax;
        popDescription = popDescription.Replace("<max_cap>", absoluteMax.ToString());
        // Example: a HealthPackBankRatio of 0.25 gives an increase of 1 / 0.25 = 4 and a base of 4
        // × 0.25 = 1. The int casts below truncate any fraction.
        float bankCapaIncrease = 1f / MiscParams.HealthPackBankRatio;
        float bankCapaBase = bankCapaIncrease * MiscParams.HealthPackBankRatio;
        int bankCapaIncreaseN = (int)bankCapaIncrease;
        int bankCapaBaseN = (int)bankCapaBase;
        // "<cap_increase>" does not match inside "<cap_increase_base>" because of the closing
        // bracket, so the order of these two replacements does not matter.
        popDescription = popDescription.Replace("<cap_increase>", bankCapaIncreaseN.ToString());
        popDescription = popDescription.Replace("<cap_increase_base>", bankCapaBaseN.ToString());
        return popDescription;
    }

    /// <summary>
    /// Selects which resource the countdown polls.
    /// </summary>
    public enum TimerMode
    {
        HealthPack,
        FactionToken,
        FightTicket
    }

    /// <summary>
    /// Refreshes the countdown text once a second for the given resource, showing MAX at cap and
    /// otherwise the time until the next refill.
    /// </summary>
    IEnumerator RegenerationTimerUpdateCoroutine(TimerMode _mode)
    {
        UIScreen screen = UIManager.Instance.UnderTopScreen();

        // The timer is shown only when the screen directly under this popup is the
        // InventoryController. Anywhere else, the timer and the amount root are hidden and the
        // coroutine ends.
        if (!(screen is InventoryController))
        {
            if (HealthpackTimerObject != null)
            {
                HealthpackTimerObject.SetActive(false);
            }

            if (SquareItemAmountRoot)
            {
                SquareItemAmountRoot.SetActive(false);
            }

            yield break;
        }

        if (HealthpackTimerObject != null)
        {
            HealthpackTimerObject.SetActive(true);
        }

        // Faction-token data is fetched for every mode but used only in FactionToken mode. If it
        // is missing there, the loop ends after one pass.
        CurrencyData crr = DataManager<CurrencyDataManager, CurrencyData>.Instance.GetData("FactionToken", true);
        WPResourceData res = PlayerInfoScript.Instance.SaveData.ResourcesData;
        int time = 0;
        bool done = false;
        bool max = false;

        // done is set only when faction-token data is missing. Otherwise the loop runs until Unity
        // stops the coroutine, which happens when the popup's GameObject is disabled or destroyed.
        while (!done)
        {
            switch (_mode)
            {
                case TimerMode.HealthPack:
                    max = res.IsHealthPackBankMax();
                    time = res.GetTimeToRefillHealthPack();
                    break;
                case TimerMode.FactionToken:
                    if (crr == null)
                    {
                        done = true;
                    }
                    else
                    {
                        int crrAmount = PlayerInfoScript.Instance.SaveData.ResourcesData.GetCurrencyAmount("FactionToken");
                        max = (crrAmount >= crr.RegenerationMax);
                        time = res.GetTimeToRefillRegenerationCurrency("FactionToken", crr.RegenerationTimeInMin);
                    }
                    break;
                case TimerMode.FightTicket:
                    max = res.IsFightTicketBankMax();
                    time = res.GetTimeToRefillFightTickets();
                    break;
                default:
                    break;
            }

            if (HealthpackTimerText != null)
            {
                // At cap, the text reads MAX. Below cap, the object is hidden for a negative time,
                // but the text is still rewritten.
                if (max)
                {
                    if (HealthpackTimerObject != null)
                    {
                        HealthpackTimerObject.SetActive(true);
                    }

                    HealthpackTimerText.text = LORNETIALocalization.Get("!!MAX");
                }
                else
                {
                    if (HealthpackTimerObject != null)
                    {
                        if (time < 0)
                        {
                            HealthpackTimerObject.SetActive(false);
                        }
                        else
                        {
                            HealthpackTimerObject.SetActive(true);
                        }
                    }

                    HealthpackTimerText.text = LORNETIALocalization.Get("!!NEW_IN") + PlayerInfoScript.BuildSeasonDaysString(time);
                }
            }

            yield return new WaitForSeconds(1);
        }
    }

    public override IEnumerator PopRoutine()
    {
        yield return base.PopRoutine();
    }

    /// <summary>
    /// Clears every button first, so PushRoutine calls SetMode before turning any button on; a
    /// button enabled before this call would be hidden again.
    /// </summary>
    void SetMode(Mode mode)
    {
        ClearAllButtons();

        switch (mode)
        {
            case Mode.Poster:
                if (PosterGroup) PosterGroup.SetActive(true);
                if (SquareImageGroup) SquareImageGroup.SetActive(false);
                if (ConsumableGroup) ConsumableGroup.SetActive(false);
                break;
            case Mode.Square:
                if (PosterGroup) PosterGroup.SetActive(false);
                if (SquareImageGroup) SquareImageGroup.SetActive(true);
                if (ConsumableGroup) ConsumableGroup.SetActive(false);
                break;
            case Mode.Consumable:
                if (PosterGroup) PosterGroup.SetActive(false);
                if (SquareImageGroup) SquareImageGroup.SetActive(false);
                if (ConsumableGroup) ConsumableGroup.SetActive(true);
                break;
        }
    }

    /// <summary>
    /// Hides every assigned button, and also ButtonBG.
    /// </summary>
    public void ClearAllButtons()
    {
        if (ButtonGoSuperstar) ButtonGoSuperstar.SetActive(false);
        if (ButtonGoRoster) ButtonGoRoster.SetActive(false);
        if (ButtonGoLoot) ButtonGoLoot.SetActive(false);
        if (ButtonConfirm) ButtonConfirm.SetActive(false);
        if (UnavailableGO) UnavailableGO.SetActive(false);
        if (ButtonGetMore) ButtonGetMore.SetActive(false);
        if (ButtonFind) ButtonFind.SetActive(false);
        if (ButtonOpen) ButtonOpen.SetActive(false);
        if (ButtonConvertHealthPack) ButtonConvertHealthPack.SetActive(false);
        ButtonBG.gameObject.SetActive(false);
    }

    /// <summary>
    /// These navigation handlers return early while UIManager is busy or has screens queued, so a
    /// tap does nothing until the screen stack settles. Superstar uses the roster navigation.
    /// </summary>
    public void OnClickSuperstar()
    {
        if (UIManager.HasInstance)
        {
            if (UIManager.Instance.isScreenBusy || UIManager.Instance.QueueCount > 0)
            {
                return;
            }
        }

        OnClickRoster();
    }

    public void OnClickRoster()
    {
        if (UIManager.HasInstance)
        {
            if (UIManager.Instance.isScreenBusy || UIManager.Instance.QueueCount > 0)
            {
                return;
            }
        }

        // Uses the bottom menu when it exists, and otherwise a deep-link menu transition.
        if (BottomMenuController.HasInstance)
        {
            BottomMenuController.Instance.OnClickButton(MenuType.Roster);
        }
        else
        {
            DeepLinkManager.Instance.StartMenuTransition(MenuType.Roster, true);
        }
    }

    public void OnClickLoot()
    {
        if (UIManager.HasInstance)
        {
            if (UIManager.Instance.isScreenBusy || UIManager.Instance.QueueCount > 0)
            {
                return;
            }
        }

        // Grab bags open directly. Currencies open the gacha details screen with their ID under
        // "gotoCurrency". Without a bottom menu, it falls back to a plain gacha transition that
        // carries no currency.
        if (mGrabBag != null)
        {
            InventoryOpenController.Instance.GrabBag(mGrabBag);
        }
        else if (BottomMenuController.HasInstance)
        {
            CurrencyData data = mData as CurrencyData;

            UIScreen.ScreenInfo info = new UIScreen.ScreenInfo();

            if (data != null)
            {
                info.Add("gotoCurrency", data.ID);
            }

            BottomMenuController.Instance.OnClickButtonScreenInfo(MenuType.Gacha, info, "frontEnd_gacha_details");
        }
        else
        {
            DeepLinkManager.Instance.StartMenuTransition(MenuType.Gacha, true);
        }
    }

    public void OnClickGetMore()
    {
        // Appends MiscParams.GrabBagUpSell_Consumable to a fixed grab-bag deep-link prefix and
        // hands the result to DeepLinkManager; System.Uri throws if the combined string is not a
        // valid URI.
        string deeplink = MiscParams.GrabBagUpSell_Consumable;

        DeepLinkManager.Instance.HandleOnDeepLinkRequested(new System.Uri("whiplash://dat.Action.grabbag/" + deeplink), true);
    }

    /// <summary>
    /// Builds the find-item screen info. The XP-currency flag is checked before the ability-token
    /// flag, and each listed entry is a RewardEntry with count 0. findReward is added as the single
    /// target whenever it is set.
    /// </summary>
    public void OnTapFind()
    {
        UIScreen.ScreenInfo info = new UIScreen.ScreenInfo();

        if (isFindXPCurrency)
        {
            List<RewardEntry> currencyList = new List<RewardEntry>();
            // One entry for each row of the XP-currency database.
            foreach (var currency in DataManager<JaegerXPCurrencyValuesDataManager, JaegerXPCurrencyValues>.Instance.GetDatabase())
            {
                var invObj = new InventoryItem(currency.CurrencyID);  

                RewardEntry reward = new RewardEntry(invObj, 0);
                currencyList.Add(reward);
            }
            info.Add("target_currencyList", currencyList);
        }
        else if (isFindAbilityToken)
        {
            List<RewardEntry> currencyList = new List<RewardEntry>();
            // A fixed list of nine ability-upgrade token IDs.
            string[] tokenList = {
                    "AbilityUpgrade_Token_01", 
                    "AbilityUpgrade_Token_02",
                    "AbilityUpgrade_Token_03", 
                    "AbilityUpgrade_Token_04",
                    "AbilityUpgrade_Token_05", 
                    "AbilityUpgrade_Token_06",
                    "AbilityUpgrade_Token_07", 
                    "AbilityUpgrade_Token_08",
                    "AbilityUpgrade_Token_09"};
            foreach (var token in tokenList)
            {
                var invObj = new InventoryItem(token);

                RewardEntry reward = new RewardEntry(invObj, 0);
                currencyList.Add(reward);
            }
            info.Add("target_currencyList", currencyList);
        }


        if (findReward != null)
        {
            info.Add("target_currency", findReward);
        }

        UIManager.Instance.QueuePush("frontEnd_find_item", info);
    }

    /// <summary>
    /// Confirm and Close both just leave the popup through Back.
    /// </summary>
    public void OnClickConfirm()
    {
        Back();
    }

    public void OnClickClose()
    {
        Back();
    }

    /// <summary>
    /// Only the first current event whose currency ID matches decides the result, and events
    /// without a currency are skipped. With two matching events, where the first is inactive and
    /// the second active, the result is false. If nothing matches, the result is false.
    /// </summary>
    public static bool isRedeemableForLoot(string currencyId)
    {
        List<GachaEventStatus> events = DataManager<GachaEventDataManager, GachaEventData>.Instance.GetCurrentEvents();
        foreach (var evt in events)
        {
            if (evt.Event.Currency == null)
            {
                continue;
            }

            if (evt.Event.Currency.ID == currencyId)
            {
                return evt.Active;
            }
        }

        return false;
    }
}
