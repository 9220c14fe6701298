/*
 * Shows a popup that either activates a wrestler the save does not hold yet (paid with shards or a
 * poster) or promotes an owned wrestler to its next form, then carries out that action. Show packs
 * a mode and wrestler ID into a ScreenInfo, and PushRoutine reads them back. PushRoutine then
 * fills the stars, stat rewards, cost button and poster-or-shard panel, and clears the wrestler's
 * notice and saves. PopulateCostButton keeps the cost list in Costs, which the click handlers
 * later reuse to check affordability and to spend. A click either performs the action or routes to
 * a shortfall flow, and ActivatePromoteCallback refreshes the roster and closes or navigates away.
 */
using MisaFen;
using Multiplayer;
using System;
using System.Collections;
using System.Collections.Generic;
using System.Linq;
using TMPro;
using UnityEngine;
using UnityEngine.UI;

public class ActivatePromoteController : PopupContentScreen
{
    /// <summary>
    /// Prefab key pushed by Show and by ActivatePromoteNoticeNode.
    /// </summary>
    public const string PREFAB_NAME = "frontEnd_activatePromote";

    /// <summary>
    /// ScreenInfo keys. ActivatePromoteNoticeNode builds its ScreenInfo straight from its own
    /// dictionary under the literal keys "mode" and "wrestlerID", so these values must stay equal
    /// to them.
    /// </summary>
    public const string WRESTLER_ID = "wrestlerID";
    public const string MODE = "mode";

    /// <summary>
    /// Activate and PosterActivate both build the wrestler from static data and share the cost and
    /// layout path. Activate shows and spends shards, while PosterActivate shows and spends a
    /// poster. Promote works on the wrestler held in the save.
    /// </summary>
    public enum Mode
    {
        Activate,
        Promote,
        PosterActivate
    }

    [Header("Activate Promote")]
    public LORNETIATextMeshProUGUI val_Info;
    public LORNETIATextMeshProUGUI val_Title;
    public LORNETIATextMeshProUGUI val_JaegerName;

    public GameObject NameBG;

    public GameObject FrameActivate;
    public GameObject FrameEnhance;
    public Image MaskImage;
    public Sprite MaskSpriteActivate;
    public Sprite MaskSpriteEnhance;

    public Image jaegerImage;
    public Image ClassIcon;

    public GameObject PosterGroup;
    public Image PosterImage;

    public GameObject ShardsGroup;
    public Image ShardImage;
    public LORNETIATextMeshProUGUI val_ShardsAmountText;

    public GameObject StarGrid;
    /// <summary>
    /// First star slot; PushRoutine clones it to fill StarGrid up to six entries in Stars.
    /// </summary>
    public ActivatePromoteStar StarTile;
    public List<ActivatePromoteStar> Stars;

    public GameObject StatRewardItemsGrid;
    public GameObject StatRewardItemTemplate;

    public LORNETIATextMeshProUGUI val_ButtonText;
    public LORNETIATextMeshProUGUI val_Cost;
    public Image CostIcon;

    public UITweenController SetLayoutActivateTween;

    public UITweenController SetLayoutEnhanceTween;

    [Header("Multi-Currency Button")]
    public GameObject MultiCurrButtonObj;
    /// <summary>
    /// Parallel arrays indexed by cost position: entry i of Costs uses segment, icon and amount i,
    /// and extra costs beyond an array's length are not drawn there.
    /// </summary>
    public GameObject[] MultiCurrButtonSegs;
    public Image[] MultiCurrButtonIcons;
    public LORNETIATextMeshProUGUI[] MultiCurrButtonAmounts;
    public LORNETIATextMeshProUGUI MultiCurrButtonLabelText;

    /// <summary>
    /// Set in PushRoutine and read by PopulateStars and the click handlers, so it must be set
    /// before either runs.
    /// </summary>
    private Mode mode;
    private string wrestlerID;
    private int cost;
    /// <summary>
    /// Only set on a promote whose next form exists.
    /// </summary>
    private string nextWrestlerID;

    /// <summary>
    /// Recorded in PushRoutine; ActivatePromoteCallback looks the owned wrestler up by this group
    /// rather than by wrestlerID.
    /// </summary>
    private string groupID;

    /// <summary>
    /// The parent of CostIcon, shown when there is a single cost and hidden when the multi-currency
    /// button is used.
    /// </summary>
    private GameObject SingleCurrencyButton;

    /// <summary>
    /// Cost list from the last PopulateCostButton call. CheckCurrencyResource, OnClickActivate and
    /// OnClickPromote all read it, so PushRoutine must have run before any click.
    /// </summary>
    private ItemDataStrings[] Costs;

    /// <summary>
    /// Queues the popup rather than pushing it at once; PushRoutine reads the two values back by
    /// the same keys.
    /// </summary>
    public static void Show(Mode mode, string wrestlerID)
    {
        ScreenInfo info = new ScreenInfo();
        info.Add(MODE, mode);
        info.Add(WRESTLER_ID, wrestlerID);

        Singleton<UIManager>.Instance.QueuePush(PREFAB_NAME, info);
    }

    /// <summary>
    /// Reads the queued mode and ID, builds the view for that mode, then clears the notice and
    /// saves before yielding one frame.
    /// </summary>
    public override IEnumerator PushRoutine(ScreenInfo info)
    {
        mode = info.Get<Mode>(MODE);
        wrestlerID = info.Get<string>(WRESTLER_ID);

        // Builds the six slots only when the list is empty, so a reused instance keeps its clones.
        // Slot 0 is StarTile itself and slots 1 to 5 are clones added to StarGrid.
        if (this.Stars == null || this.Stars.Count == 0)
        {
            Stars = new List<ActivatePromoteStar>();
            for (int i = 0; i < 6; ++i)
            {
                if (i > 0)
                {
                    GameObject clone = StarGrid.InstantiateAsChild(this.StarTile.gameObject);
                    Stars.Add(clone.GetComponent<ActivatePromoteStar>());
                }
                else
                {
                    Stars.Add(this.StarTile);
                }
            }
        }

        this.SingleCurrencyButton = this.CostIcon.transform.parent.gameObject;

        switch (mode)
        {
            case Mode.PosterActivate:
            case Mode.Activate:
                {
                    // Activation builds a level-0 WrestlerItem from static data instead of the
                    // save. For example, a rarity 3 form gives PopulateStars(2), lighting slots 0
                    // to 2.
                    WrestlerData data = DataManager<WrestlerDataManager, WrestlerData>.Instance.GetData(wrestlerID);
                    WrestlerItem wrestler = new WrestlerItem(data, 0);
                    int stars = 0;
                    if (wrestler != null)
                    {
                        stars = new WrestlerItem(data, 0).Form.Rarity;
                    }
                    PopulateStars(stars - 1);
                    groupID = data.GroupID;

                    // cost
                    PopulateCostButton(data.UnlockCurrency, LORNETIALocalization.Get("!!ROSTER_ACTIVATE"));

                    val_Title.text = LORNETIALocalization.Get("!!ROSTER_ACTIVATE");
                    val_Info.text = LORNETIALocalization.Get("!!PROMOTE_READY_ACTIVATE");

                    if (wrestler != null)
                    {
                        ClassIcon.sprite = Singleton<SharedSpritesHolder>.Instance.GetClassIcon(wrestler.GetMainGemType());
                        LORNETIASingleton<LORNETIAResourceManager>.Instance.LoadOnDemandLooseTextureToImage(wrestler.PortraitTextureBig, jaegerImage, null, null, false, true, null, 0.5f);
                        val_JaegerName.text = wrestler.Form.Name;
                    }
                }
                // Activate layout: activate frame and mask, class icon shown, name background
                // hidden, right-aligned title and name.
                FrameActivate.SetActive(true);
                FrameEnhance.SetActive(false);
                MaskImage.sprite = MaskSpriteActivate;
                ClassIcon.gameObject.SetActive(true);
                NameBG.SetActive(false);

                val_Title.alignment = TextAlignmentOptions.Right;
                val_JaegerName.alignment = TextAlignmentOptions.Right;

                SetLayoutActivateTween.Play();
                break;

            case Mode.Promote:
                {
                    // Promotion reads the owned wrestler from the save. CreateNextSS gives the
                    // next form, whose rarity and stat gains fill the stars and reward tiles. When
                    // it returns null, the stars and stat tiles are left as they were and
                    // nextWrestlerID stays unset.
                    WrestlerItem wrestler = Singleton<PlayerInfoScript>.Instance.SaveData.ResourcesData.GetWrestler(wrestlerID);
                    groupID = wrestler.Form.GroupID;
                    WrestlerItem nextWrestler = wrestler.CreateNextSS();
                    if (nextWrestler != null)
                    {
                        nextWrestlerID = nextWrestler.Form.ID;

                        // stats
                        PopulateStars(nextWrestler.Form.Rarity - 1);
                        PopulateStats(wrestler, nextWrestler);
                    }

                    // cost
                    PopulateCostButton(wrestler.Form.PromoteCurrency, LORNETIALocalization.Get("!!ROSTER_PROMOTE"));

                    val_Title.text = LORNETIALocalization.Get("!!ROSTER_PROMOTE");
                    val_Info.text = LORNETIALocalization.Get("!!PROMOTE_READY_ENHANCE");

                    if (wrestler != null)
                    {
                        LORNETIASingleton<LORNETIAResourceManager>.Instance.LoadOnDemandLooseTextureToImage(wrestler.PortraitTextureBig, jaegerImage, null, null, false, true, null, 0.5f);
                        val_JaegerName.text = wrestler.Form.Name;
                    }
                }

                // Enhance layout mirrors the activate one: enhance frame and mask, no class icon,
                // name background shown, left alignment.
                FrameActivate.SetActive(false);
                FrameEnhance.SetActive(true);
                MaskImage.sprite = MaskSpriteEnhance;
                ClassIcon.gameObject.SetActive(false);
                NameBG.SetActive(true);

                val_Title.alignment = TextAlignmentOptions.Left;
                val_JaegerName.alignment = TextAlignmentOptions.Left;

                SetLayoutEnhanceTween.Play();
                break;
        }

        // Runs after the switch for every mode and picks the poster or shard panel from the same
        // mode.
        PopulatePosterOrShards(mode);

        // Forces the frame's layout to recalculate now, so the texts and tiles set above are sized
        // in this frame.
        LayoutRebuilder.ForceRebuildLayoutImmediate(frameRoot.GetComponent<RectTransform>());

        // Opening the popup removes the player's notice stored under this wrestler ID and saves
        // the player data.
        Singleton<PlayerInfoScript>.Instance.SaveData.PlayerData.RemoveNotice(wrestlerID);
        Singleton<PlayerInfoScript>.Instance.SaveWP();

        yield return null;
    }

    /// <summary>
    /// Uses the segmented multi-currency button when there is more than one cost, and the single
    /// button otherwise. With one cost only Costs[0] is read. A cost the player cannot cover, in
    /// any currency other than SoftCurrency or HardCurrency, switches the label to the find text
    /// and paints that amount red.
    /// </summary>
    private void PopulateCostButton(ItemDataStrings[] _costs, string buttonText)
    {
        Costs = _costs;

        if (Costs.Length > 1)
        {
            if (SingleCurrencyButton != null)
            {
                SingleCurrencyButton.SetActive(false);
            }

            if (MultiCurrButtonObj != null)
            {
                MultiCurrButtonObj.SetActive(true);
            }

            MultiCurrButtonLabelText.text = buttonText;

            int numCosts = 0;
            // numCosts lives outside the loop so it ends equal to Costs.Length. Costs whose
            // currency has no data are skipped by continue, yet they still count, so their segment
            // stays visible.
            for (numCosts = 0; numCosts < Costs.Length; ++numCosts)
            {
                CurrencyData cData = DataManager<CurrencyDataManager, CurrencyData>.Instance.GetData(Costs[numCosts].CurrencyID);

                if (cData == null)
                {
                    continue;
                }

                if (numCosts < this.MultiCurrButtonIcons.Length)
                {
                    LORNETIASingleton<LORNETIAResourceManager>.Instance.LoadOnDemandLooseTextureToImage(cData.IconTexture, MultiCurrButtonIcons[numCosts], null, null, false, true, null, 0.5f);
                }
                if (numCosts < this.MultiCurrButtonAmounts.Length)
                {
                    MultiCurrButtonAmounts[numCosts].text = Costs[numCosts].CurrencyAmount.ToString();

                    // A shortfall in SoftCurrency or HardCurrency leaves the label and color
                    // unchanged. Only covered costs are reset to white.
                    if (Singleton<PlayerInfoScript>.Instance.SaveData.ResourcesData.GetCurrencyAmount(Costs[numCosts].CurrencyID) < Costs[numCosts].CurrencyAmount)
                    {
                        if (Costs[numCosts].CurrencyID != "SoftCurrency" && Costs[numCosts].CurrencyID != "HardCurrency")
                        {
                            MultiCurrButtonLabelText.text = LORNETIALocalization.Get("!!ROSTER_FIND");
                            this.MultiCurrButtonAmounts[numCosts].color = Color.red;
                        }
                    }
                    else
                    {
                        this.MultiCurrButtonAmounts[numCosts].color = Color.white;
                    }
                }
            }

            // Shows segments below numCosts and hides the rest. For example, 2 costs and 3
            // segments show segments 0 and 1 and hide segment 2.
            for (int i = 0; i < this.MultiCurrButtonSegs.Length; ++i)
            {
                if (this.MultiCurrButtonSegs[i] != null)
                {
                    this.MultiCurrButtonSegs[i].SetActive(i < numCosts);
                }
            }
        }
        else
        {
            if (SingleCurrencyButton != null)
            {
                SingleCurrencyButton.SetActive(true);
            }

            if (MultiCurrButtonObj != null)
            {
                MultiCurrButtonObj.SetActive(false);
            }

            val_ButtonText.text = buttonText;

            // When the currency has no data, the icon, amount and color are left as they were, and
            // only the button text is set.
            CurrencyData cData = DataManager<CurrencyDataManager, CurrencyData>.Instance.GetData(Costs[0].CurrencyID);
            if (cData != null)
            {
                LORNETIASingleton<LORNETIAResourceManager>.Instance.LoadOnDemandLooseTextureToImage(cData.IconTexture, CostIcon, null, null, false, true, null, 0.5f);
                val_Cost.text = Costs[0].CurrencyAmount.ToString();

                if (Singleton<PlayerInfoScript>.Instance.SaveData.ResourcesData.GetCurrencyAmount(Costs[0].CurrencyID) < Costs[0].CurrencyAmount)
                {
                    if (Costs[0].CurrencyID != "SoftCurrency" && Costs[0].CurrencyID != "HardCurrency")
                    {
                        val_ButtonText.text = LORNETIALocalization.Get("!!ROSTER_FIND");
                        this.val_Cost.color = Color.red;
                    }
                }
                else
                {
                    this.val_Cost.color = Color.white;
                }
            }
        }
    }

    /// <summary>
    /// Clears the reward grid, then adds one tile per stat that rises from the current form to the
    /// next. Equal or lower stats add nothing. For example, Talent 3 to 5 adds a tile reading "+2"
    /// followed by the talent title.
    /// </summary>
    private void PopulateStats(WrestlerItem wrestler, WrestlerItem nextWrestler)
    {
        // Walks the children from last to first so destroying one does not shift the index of
        // those still to be visited.
        for (int i = this.StatRewardItemsGrid.transform.childCount - 1; i >= 0; --i)
        {
            GameObject.Destroy(this.StatRewardItemsGrid.transform.GetChild(i).gameObject);
        }

        int rewardAmt;

        rewardAmt = nextWrestler.Talent - wrestler.Talent;
        if (rewardAmt > 0)
        {
            this.PopulateNewRewardTile(Singleton<SharedSpritesHolder>.Instance.GetSSEnhanceTypeIcon(EnhanceInfo.InfoType.UpTalent), "+" + rewardAmt.ToString() + " " + LORNETIALocalization.Get("!!TALENT_TITLE"));
        }

        rewardAmt = nextWrestler.HP - wrestler.HP;
        if (rewardAmt > 0)
        {
            this.PopulateNewRewardTile(Singleton<SharedSpritesHolder>.Instance.GetSSEnhanceTypeIcon(EnhanceInfo.InfoType.UpHealth), "+" + rewardAmt.ToString() + " " + LORNETIALocalization.Get("!!MAX_HEALTH"));
        }

        rewardAmt = nextWrestler.PWR - wrestler.PWR;
        if (rewardAmt > 0)
        {
            this.PopulateNewRewardTile(Singleton<SharedSpritesHolder>.Instance.GetIconGemSprite(GemType.Red), "+" + rewardAmt.ToString() + " " + LORNETIALocalization.Get("!!STATS_RED_GEM_DAMAGE"));
        }

        rewardAmt = nextWrestler.AGI - wrestler.AGI;
        if (rewardAmt > 0)
        {
            this.PopulateNewRewardTile(Singleton<SharedSpritesHolder>.Instance.GetIconGemSprite(GemType.Blue), "+" + rewardAmt.ToString() + " " + LORNETIALocalization.Get("!!STATS_BLUE_GEM_DAMAGE"));
        }

        rewardAmt = nextWrestler.ATK - wrestler.ATK;
        if (rewardAmt > 0)
        {
            this.PopulateNewRewardTile(Singleton<SharedSpritesHolder>.Instance.GetIconGemSprite(GemType.Black), "+" + rewardAmt.ToString() + " " + LORNETIALocalization.Get("!!STATS_BLACK_GEM_DAMAGE"));
        }

        rewardAmt = nextWrestler.TEC - wrestler.TEC;
        if (rewardAmt > 0)
        {
            this.PopulateNewRewardTile(Singleton<SharedSpritesHolder>.Instance.GetIconGemSprite(GemType.Green), "+" + rewardAmt.ToString() + " " + LORNETIALocalization.Get("!!STATS_GREEN_GEM_DAMAGE"));
        }

        rewardAmt = nextWrestler.RES - wrestler.RES;
        if (rewardAmt > 0)
        {
            this.PopulateNewRewardTile(Singleton<SharedSpritesHolder>.Instance.GetIconGemSprite(GemType.Yellow), "+" + rewardAmt.ToString() + " " + LORNETIALocalization.Get("!!STATS_YELLOW_GEM_DAMAGE"));
        }

        rewardAmt = nextWrestler.CHT - wrestler.CHT;
        if (rewardAmt > 0)
        {
            this.PopulateNewRewardTile(Singleton<SharedSpritesHolder>.Instance.GetIconGemSprite(GemType.Purple), "+" + rewardAmt.ToString() + " " + LORNETIALocalization.Get("!!STATS_PURPLE_GEM_DAMAGE"));
        }

        // Adds a new-move tile for each ability index unlocked by the next form. For example,
        // unlocked counts 2 and 3 check only InnateCards[2], and null entries are skipped.
        int previousCount = wrestler.GetUnlockedAbilityCount();
        int newCount = nextWrestler.GetUnlockedAbilityCount();
        for (int i = previousCount; i < newCount; ++i)
        {
            AbilityData ac = nextWrestler.Form.InnateCards[i];
            if (ac != null)
            {
                // Removes the "<new_move>" placeholder from the localized text, so the tile shows
                // the sentence without a move name.
                string new_move_info = LORNETIALocalization.Get("!!ROSTER_ENHANCE_NEW_MOVE_INFO").Replace("<new_move>", string.Empty);
                this.PopulateNewRewardTile(Singleton<SharedSpritesHolder>.Instance.GetSSEnhanceTypeIcon(EnhanceInfo.InfoType.NewMove), new_move_info);
            }
        }
    }

    /// <summary>
    /// Clones the template under the grid and activates the clone, so the template itself may stay
    /// inactive.
    /// </summary>
    private void PopulateNewRewardTile(Sprite icon, string desc)
    {
        GameObject newTile = StatRewardItemsGrid.InstantiateAsChild(StatRewardItemTemplate);
        newTile.SetActive(true);

        EnhanceRewardItemScript script = newTile.GetComponent<EnhanceRewardItemScript>();
        script.Populate(icon, desc);
    }

    /// <summary>
    /// newStarIndex is the zero-based index of the top star. All non-null slots go to
    /// SetRarityStars first, then each slot is set by its index. For example, Promote to rarity 4
    /// gives index 3: slots 0 to 2 lit, slot 3 lit with the second flag true, and slots 4 and 5
    /// unlit.
    /// </summary>
    private void PopulateStars(int newStarIndex)
    {
        List<GameObject> objs = new List<GameObject>();
        foreach (ActivatePromoteStar stars in this.Stars)
        {
            if (stars != null)
            {
                objs.Add(stars.gameObject);
            }
        }

        if (objs.Count > 0)
        {
            WrestlerTileScript.SetRarityStars(newStarIndex, objs.ToArray());
        }

        for (int i = 0; i < Stars.Count; ++i)
        {
            // The second SetStar flag is true only for the top star and only in Promote, which
            // reads the mode field.
            if (newStarIndex == i)
            {
                if (mode == Mode.Promote)
                {
                    Stars[i].SetStar(true, true, i);
                }
                else
                {
                    Stars[i].SetStar(true, false, i);
                }
            }
            else if (i < newStarIndex)
            {
                this.Stars[i].SetStar(true, false, i);
            }
            else
            {
                Stars[i].SetStar(false, false, i);
            }
        }
    }

    /// <summary>
    /// The mode parameter shadows the field. The wrestler is rebuilt the same way PushRoutine built
    /// it: from the save for Promote, and from static data otherwise.
    /// </summary>
    private void PopulatePosterOrShards(Mode mode)
    {
        WrestlerItem wrestler;

        if (mode == Mode.PosterActivate)
        {
            this.PosterGroup.SetActive(true);
            this.ShardsGroup.SetActive(false);
        }
        else
        {
            this.PosterGroup.SetActive(false);
            this.ShardsGroup.SetActive(true);
        }

        if (mode == Mode.Promote)
        {
            wrestler = Singleton<PlayerInfoScript>.Instance.SaveData.ResourcesData.GetWrestler(wrestlerID);
        }
        else
        {
            WrestlerData data = DataManager<WrestlerDataManager, WrestlerData>.Instance.GetData(wrestlerID);
            wrestler = new WrestlerItem(data, 0);
        }

        if (mode == Mode.PosterActivate)
        {
            // Takes the first poster whose WrestlerID equals this form's ID.
            PosterData posterData = DataManager<PosterDataManager, PosterData>.Instance.GetDatabase().Find(m => string.Equals(m.WrestlerID, wrestler.Form.ID));
            LORNETIASingleton<LORNETIAResourceManager>.Instance.LoadOnDemandLooseTextureToImage(posterData.PosterTexture, this.PosterImage, null, null, false, true, null, 0.5f);
        }
        else
        {
            string iconTex = wrestler.Form.ShardType.IconTexture;
            if (iconTex != null)
            {
                LORNETIASingleton<LORNETIAResourceManager>.Instance.LoadOnDemandLooseTextureToImage(iconTex, this.ShardImage, null, null, false, true, null, 0.5f);
            }
            // PosterActivate never reaches this switch. Activate shows the unlock shard cost and
            // Promote the promotion shard cost, so for example 12 held against 30 needed reads
            // "12/30".
            int cost = 0;
            switch (mode)
            {
                case Mode.Activate:
                    {
                        cost = wrestler.Form.UnlockShardCost;
                    }
                    break;
                case Mode.Promote:
                    {
                        cost = wrestler.Form.PromotionShardCost;
                    }
                    break;
            }

            int currentAmount = Singleton<PlayerInfoScript>.Instance.SaveData.ResourcesData.GetCurrencyAmount(wrestler.Form.ShardType.ID);

            val_ShardsAmountText.text = currentAmount + "/" + cost;
        }
    }

    /// <summary>
    /// Routes the single action button: both activation modes go to OnClickActivate, and Promote
    /// goes to OnClickPromote.
    /// </summary>
    public void OnClickActivatePromote()
    {
        if (mode == Mode.Activate || mode == Mode.PosterActivate)
        {
            OnClickActivate();
        }
        else if (mode == Mode.Promote)
        {
            OnClickPromote();
        }
    }

    /// <summary>
    /// Returns the entries of Costs the player cannot cover, and costs whose currency has no data
    /// are ignored. For example, a 500 cost with 300 held is returned. An empty result means every
    /// known cost is affordable.
    /// </summary>
    IEnumerable<ItemDataStrings> CheckCurrencyResource()
    {
        List<ItemDataStrings> resultList = new List<ItemDataStrings>();

        for (int i = 0; i < this.Costs.Length; ++i)
        {
            CurrencyData cData = DataManager<CurrencyDataManager, CurrencyData>.Instance.GetData(Costs[i].CurrencyID);

            if (cData != null)
            {
                int currentAmt = Singleton<PlayerInfoScript>.Instance.SaveData.ResourcesData.GetCurrencyAmount(cData.ID);

                if (Costs[i].CurrencyAmount > currentAmt)
                {
                    resultList.Add(Costs[i]);
                }
            }
        }

        return resultList;
    }

    /// <summary>
    /// When nothing is short, the action runs. Before the tutorial is complete it is done locally:
    /// the wrestler is added, the activation presentation is queued, every cost plus the shards or
    /// poster is spent under one analytics transaction, and the callback is called with success.
    /// After the tutorial, UnlockWrestler or RecruitWrestler is called with only Costs[0]'s amount
    /// and the callback.
    /// </summary>
    private void OnClickActivate()
    {
        IEnumerable<ItemDataStrings> enumerable = CheckCurrencyResource();
        if (!enumerable.Any())
        {
            // Both branches read posterData, and the local branch reads it in Activate mode too,
            // so a poster recruiting this wrestler is expected to exist.
            PosterData posterData = DataManager<PosterDataManager, PosterData>.Instance.GetPosterThatRecruitWrestler(wrestlerID);
            if (!Singleton<TutorialController>.Instance.IsFTUEComplete())
            {
                WPResourceData res = Singleton<PlayerInfoScript>.Instance.SaveData.ResourcesData;

                WrestlerItem wItem = new WrestlerItem(wrestlerID, 0);
                wItem.IsPlayerOwned = true;
                WPAnalyticsTransaction transThread = new WPAnalyticsTransaction("progression", "Superstar Recruit");

                Singleton<EvoSequenceController>.Instance.QueueActivatePresentation(posterData.WrestlerToRecruit.GroupID);
                res.Wrestlers.Add(wItem);
                for (int i = 0; i < this.Costs.Length; ++i)
                {
                    Singleton<PlayerInfoScript>.Instance.SaveData.ResourcesData.ConsumeCurrencyFromInventoryLocal(Costs[i].CurrencyID, Costs[i].CurrencyAmount, transThread);
                }

                switch (mode)
                {
                    case Mode.Activate:
                        res.ConsumeCurrencyFromInventoryLocal(posterData.WrestlerToRecruit.ShardType.ID, posterData.WrestlerToRecruit.UnlockShardCost, transThread);
                        break;
                    case Mode.PosterActivate:
                        res.RemovePosterLocal(posterData, 1, transThread);
                        break;
                }

                this.ActivatePromoteCallback(true, null);
            }
            else
            {
                switch (mode)
                {
                    case Mode.Activate:
                        Singleton<PlayerInfoScript>.Instance.SaveData.ResourcesData.UnlockWrestler(wrestlerID, Costs[0].CurrencyAmount, ActivatePromoteCallback);
                        break;

                    case Mode.PosterActivate:
                        Singleton<PlayerInfoScript>.Instance.SaveData.ResourcesData.RecruitWrestler(posterData.ID, Costs[0].CurrencyAmount, ActivatePromoteCallback);
                        break;
                }
            }
        }
        else
        {
            ShowCurrencyNotEnoughPopup(mode, wrestlerID, enumerable);
        }
    }

    /// <summary>
    /// Takes the analytics stats snapshot and records the upgrade cost before the evolve operation
    /// runs. BlockTillMessage is registered for EVO_WRESTLER before op.Execute(), so the wait is in
    /// place before the operation starts.
    /// </summary>
    private void OnClickPromote()
    {
        IEnumerable<ItemDataStrings> enumerable = CheckCurrencyResource();
        if (!enumerable.Any())
        {
            WrestlerItem wrestlerItem = Singleton<PlayerInfoScript>.Instance.SaveData.ResourcesData.GetWrestler(wrestlerID);
            WPAnalyticsManager.Instance.TakeCharacterStatsSnapshot(wrestlerItem);
            WPAnalyticsManager.Instance.SetCharacterUpgradeCost(Costs[0].CurrencyAmount);

            TFServerOp op = Multiplayer.Multiplayer.EvoWrestler(Singleton<SessionManager>.Instance.theSession, wrestlerID, ActivatePromoteCallback);
            Singleton<ICMultiplayer>.Instance.BlockTillMessage(ICMPMessageType.EVO_WRESTLER, null, op);
            op.Execute();
        }
        else
        {
            ShowCurrencyNotEnoughPopup(Mode.Promote, wrestlerID, enumerable);
        }
    }

    /// <summary>
    /// SoftCurrency and HardCurrency shortfalls get their own popup only when they are the sole
    /// shortfall, and every other currency goes to the find-item list. For example, short on
    /// SoftCurrency and a shard shows no money popup and pushes the find screen for the shard.
    /// Short on both SoftCurrency and HardCurrency shows neither popup, leaves the list empty,
    /// starts the store observer and closes this screen.
    /// </summary>
    private void ShowCurrencyNotEnoughPopup(Mode _next_popup_mode, string _wid, IEnumerable<ItemDataStrings> _costs)
    {
        List<RewardEntry> find_object_list = new List<RewardEntry>();
        foreach (ItemDataStrings costs in _costs)
        {
            switch (costs.CurrencyID)
            {
                case "SoftCurrency":
                    if (_costs.Count() == 1)
                    {
                        Singleton<SimplePopupController>.Instance.ShowNotEnoughSoftCurrency(LORNETIALocalization.Get("!!NEED_MONEY_DESCRIPTION"),
                                                                                            costs.CurrencyAmount, true, LORNETIALocalization.Get("!!NEED_MONEY_TITLE"));
                    }
                    break;
                case "HardCurrency":
                    if (_costs.Count() == 1)
                    {
                        Singleton<SimplePopupController>.Instance.ShowNotEnoughHardCurrency(LORNETIALocalization.Get("!!NEED_MONEY_DESCRIPTION"),
                                                                                            costs.CurrencyAmount, true, LORNETIALocalization.Get("!!NEED_MONEY_TITLE"));
                    }
                    break;
                default:
                    find_object_list.Add(new RewardEntry(costs.CurrencyID, costs.CurrencyAmount));
                    break;
            }
        }

        if (find_object_list.Count > 0)
        {
            ScreenInfo findItemScreenInfo = new ScreenInfo();
            findItemScreenInfo.Add("target_currencyList", find_object_list);
            Singleton<UIManager>.Instance.QueuePush("frontEnd_find_item", findItemScreenInfo);
        }
        else
        {
            Singleton<SimplePopupController>.Instance.StartStorePurchaseObserverForCharacterActivate(_next_popup_mode, _wid);
            this.CloseScreen();
        }
    }

    /// <summary>
    /// Picks, among store entries converting to the currency, the one with the smallest
    /// CurrencyCountTo that still covers the required amount. Ties keep the earlier entry, and it
    /// returns null when none qualifies. For example, needing 100 with entries of 80, 120 and 500
    /// gives 120.
    /// </summary>
    StoreData GetRequiredCurrencyStoreData(string _currencyId, int _requiredAmount)
    {
        List<StoreData> minimumProduct = new List<StoreData>();

        foreach (StoreData storeData in DataManager<StoreDataManager, StoreData>.Instance.GetDatabase())
        {
            if (storeData.CurrencyConvertTo == _currencyId && storeData.CurrencyCountTo >= _requiredAmount)
            {
                minimumProduct.Add(storeData);
            }
        }

        if (minimumProduct.Count == 1)
        {
            return minimumProduct[0];
        }

        if (minimumProduct.Count == 0)
        {
            return null;
        }

        StoreData tempData = minimumProduct[0];

        for (int i = 1; i < minimumProduct.Count; ++i)
        {
            if (tempData.CurrencyCountTo > minimumProduct[i].CurrencyCountTo)
            {
                tempData = minimumProduct[i];
            }
        }

        return tempData;
    }

    /// <summary>
    /// Acts only on confirmation. A param that is not StoreData shows the no-products message, and
    /// otherwise the entry's ID is converted.
    /// </summary>
    private void ConvertConfirmModalCallback(bool confirmed, object param)
    {
        if (confirmed)
        {
            StoreData purchaseData = param as StoreData;
            if (purchaseData == null)
            {
                Singleton<SimplePopupController>.Instance.ShowMessage(LORNETIALocalization.Get("!!PURCHASE_NO_PRODUCTS_TITLE"), LORNETIALocalization.Get("!!PURCHASE_NO_PRODUCTS_BODY"));
                return;
            }
            string storeID = purchaseData.ID;
            StartConvert(storeID);
        }
    }

    private void StartConvert(string _id)
    {
        Singleton<CurrencyManager>.Instance.ConvertCurrency(_id, ConvertCompleteCallback);
    }

    void ConvertCompleteCallback(bool success, Dictionary<string, object> dict)
    {
    }

    /// <summary>
    /// Does nothing on failure, and the popup stays open. On success it flags the roster inventory
    /// for a full refresh and finds the owned wrestler by groupID. Without a superstar hub it then
    /// closes and reserves the activate sequence on the inventory screen, or deep-links to the
    /// character when there is no inventory screen. With a hub it closes and also closes any open
    /// hub tab.
    /// </summary>
    void ActivatePromoteCallback(bool success, Dictionary<string, object> dict)
    {
        if (success)
        {
            RosterInventoryController iScreen = Singleton<UIManager>.Instance.TryGetScreen<RosterInventoryController>();
            if (iScreen != null)
            {
                iScreen.FlagForFullRefresh();
            }

            var wrestler = Singleton<PlayerInfoScript>.Instance.SaveData.ResourcesData.GetWrestlerBySSGroupID(groupID);

            var superstarHub = Singleton<UIManager>.Instance.TryGetScreen<RosterSuperstarHubController>();

            if (superstarHub == null)
            {
                // backend screen is from inventory controller
                var inventory = Singleton<UIManager>.Instance.TryGetScreen<RosterInventoryController>();
                if (inventory != null)
                {
                    this.CloseScreen();
                    inventory.ReserveActivateSequence(wrestler.Form.ID);
                }
                else
                {
                    Singleton<DeepLinkManager>.Instance.JumpToRosterCharacter(wrestler.Form.ID);
                    Singleton<DeepLinkManager>.Instance.StartDeepLinkJump();
                }
            }
            else
            {
                this.CloseScreen();
                if (superstarHub.tabManager.activeTabPrefabName != null)
                {
                    superstarHub.tabManager.CloseTab(false);
                }
            }
        }
    }

}
