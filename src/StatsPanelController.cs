/*
 * Shows the selected wrestler's details on a stats panel: name, level, health bar and heal
 * controls, the alliance help button, rarity stars, class and era text and icons, bio, portrait,
 * focus gems and the sell button. A populate request reads the current wrestler from save data and
 * defers the real work by one frame through a coroutine. PopulateWrestlerStatsImplementation then
 * stores the wrestler in mCurrentWrestler, which the health, alliance and icon helpers all read.
 * Update refreshes the health and alliance views every frame and moves the level-up tutorial
 * forward once the current wrestler reaches the needed level.
 */
using System;
using System.Collections;
using System.Collections.Generic;
using System.Text.RegularExpressions;
using MisaFen;
using TMPro;
using UnityEngine;
using UnityEngine.UI;

public class StatsPanelController : MonoBehaviour
{
    public LORNETIATextMeshProUGUI[] InfoStats = new LORNETIATextMeshProUGUI[7];
    public UITweenController ShowTween;
    /// <summary>
    /// Wrestler every refresh helper reads. It is set by PopulateWrestlerStatsImplementation, or
    /// filled from save data by UpdateHealthInfo while it is still null.
    /// </summary>
    private WrestlerItem mCurrentWrestler;
    public UITweenController ExtraInfofClose;

    [Header("TweenInput")]
    [SerializeField] private UITweenController mStatsShowTween;
    [SerializeField] private UITweenController mStatsHideTween;

    [SerializeField] private UITweenController mHealTween;
    [SerializeField] private UITweenController mLevelupSingleTween;
    [SerializeField] private UITweenController mLevelupMaxTween;
    public LORNETIATextMeshProUGUI WrestlerLevel;
    public LORNETIATextMeshProUGUI WrestlerName;

    public LORNETIATextMeshProUGUI HealthValue;
    public RarityStarTileScript[] RarityStars;
    [SerializeField] private Button mMaxButton;
    [SerializeField] private LORNETIATextMeshProUGUI mMaxOutPrice;
    [SerializeField] private Button mHealButton;
    [SerializeField] private Image mHealthBar;
    public GameObject HealthButtonGroup;
    public LORNETIATextMeshProUGUI HealthPackCountText;
    [SerializeField] private LORNETIATextMeshProUGUI[] mTextStats;

    //SOUND STUFF//////////////////////////////////
    public AudioClip ExpLoopSound;
    public AudioClip LevelUpSound;
    //////////////////////////////////////////////

    //VFX STUFF/////////////////////////////////////
    public GameObject LevelUpVFXPrefab;
    //////////////////////////////////////////////

    //ERA AND STABLE STUFF//////////////////////////
    public UnityEngine.UI.GridLayoutGroup EraAndStableTileGrid;
    public GameObject EraAndStableTilePrefab;
    //////////////////////////////////////////////

    public LORNETIATextMeshProUGUI TalentValue;

    [Header("Info Panel Prefabs")]
    [SerializeField] WrestlerTileScript mWrestlerTile = null;
    [SerializeField] private LORNETIATextMeshProUGUI mTextName;
    [SerializeField] private LORNETIATextMeshProUGUI mTextSubTitle;
    [SerializeField] private LORNETIATextMeshProUGUI mTextDetailName;
    [SerializeField] private LORNETIATextMeshProUGUI mTextDetailSubTitle;
    [SerializeField] private LORNETIATextMeshProUGUI mTextEraSubTitle;
    [SerializeField] private LORNETIATextMeshProUGUI mTextBio;
    [SerializeField] private LORNETIATextMeshProUGUI mTextClass;
    [SerializeField] private LORNETIATextMeshProUGUI mTextEra;
    [SerializeField] private LORNETIATextMeshProUGUI mTextLevelupCoinAmount;
    [SerializeField] private LORNETIATextMeshProUGUI mTextLevelupMaxCoinAmount;
    [SerializeField] private LORNETIATextMeshProUGUI mTextMaxLevelup;
    [SerializeField] private Image mImageBio;
    [SerializeField] private Image mImageClass;
    [SerializeField] private Image mImageEra;
    [SerializeField] private Transform mErasGrid;
    [SerializeField] private Button mButtonSell;
    [SerializeField] private Image[] mFocusGems;

    [SerializeField] private GameObject[] mTokenObject;
    [SerializeField] private Image[] mTokenImage;
    [SerializeField] private LORNETIATextMeshProUGUI[] mTokenText;
    [SerializeField] private Button mButtonLevelupMax;

    [SerializeField] private GameObject mPosterStackForMoves;
    [SerializeField] private LORNETIATextMeshProUGUI mTextPosterStackForMoves;
    public Button AllianceHelpButton;
    public GameObject AllianceParentObject;
    private bool initializedAllianceHelpButtonCB = false;
    /// <summary>
    /// Button colours captured before any tint is applied, so the untinted state can be restored
    /// later.
    /// </summary>
    private ColorBlock AllianceHelpButtonColorBlock;

    /// <summary>
    /// Non-null only while a deferred populate is waiting for its frame. It lets a repeat request
    /// for the same wrestler be ignored.
    /// </summary>
    private WrestlerItem mWrestlerToPopulate = null;
    private Coroutine mWrestlerToPopulateCoRoutine = null;

    private int[] mPrevStats;
    private int[] mCurrentStats;
    private bool mCoRoutineSpawned2 = false;

    private XPTableData mTemporaryXpTable;

    void Awake()
    {
    }

    void OnDestroy()
    {
        if (PlayerInfoScript.HasInstance)
        {
        }
    }

    public void MenuInitializeFunc()
    {
    }

    public void MenuShowFunc()
    {
    }

    public void MenuHideFunc()
    {
    }

    /// <summary>
    /// Plays only when no tween of this controller is already running, so repeated calls do not
    /// restart the animation partway through.
    /// </summary>
    public void PlayShowTween()
    {
        if (ShowTween != null && !ShowTween.AnyTweenPlaying())
        {
            ShowTween.Play();
        }
    }

    /// <summary>
    /// Goes through the deferred path, so if the same wrestler is already waiting to be shown,
    /// nothing new is queued.
    /// </summary>
    public void UpdateWrestlerAfterEvo()
    {
        PopulateWrestlerStats();
    }

    public void UpdateMovesStack()
    {
        int total = PlayerInfoScript.Instance.SaveData.ResourcesData.GetTotalPosterCount();
        // The poster badge appears only for a positive total; zero hides it.
        if (total > 0)
        {
            mTextPosterStackForMoves.text = total.ToString();
            mPosterStackForMoves.SetActive(true);
        }
        else
            mPosterStackForMoves.SetActive(false);
    }

    /// <summary>
    /// Waits one frame and then populates from the field rather than the argument. Clearing both
    /// fields afterwards lets the next request for the same wrestler go through.
    /// </summary>
    private IEnumerator WrestlerToLoadWait(WrestlerItem _witem)
    {
        mWrestlerToPopulate = _witem;
        yield return null; //Wait for flight

        PopulateWrestlerStatsImplementation(mWrestlerToPopulate);

        mWrestlerToPopulate = null;
        mWrestlerToPopulateCoRoutine = null;
    }

    public void PopulateWrestlerStats()
    {
        WrestlerItem wrestler = PlayerInfoScript.Instance.SaveData.ResourcesData.GetCurrentWrestler();

        // Ignores a request for the wrestler already pending. When nothing is pending and the
        // current wrestler is null, null equals null, so the method returns here and the poster
        // badge is not refreshed either.
        if (wrestler == mWrestlerToPopulate)
            return;

        // Stops the pending populate so only the latest wrestler is shown. The stale field left
        // behind is overwritten at once, because StartCoroutine runs the new routine up to its
        // first yield before returning.
        if (mWrestlerToPopulate != null)
            StopCoroutine(mWrestlerToPopulateCoRoutine);
        mWrestlerToPopulateCoRoutine = StartCoroutine(WrestlerToLoadWait(wrestler));

        // Runs right away, unlike the stats, which wait a frame.
        UpdateMovesStack();
    }

    /// <summary>
    /// update info vs overview panel
    /// </summary>
    public void PopulateWrestlerStatsImplementation(WrestlerItem _witem)
    {
        // Stored before the null check, so a null argument clears the current wrestler.
        // UpdateHealthInfo later reloads one from save data.
        mCurrentWrestler = _witem;
        if (mCurrentWrestler == null)
            return;

        if (WrestlerName != null)
            if (mCurrentWrestler != null)
                if (mCurrentWrestler != null)
                    WrestlerName.text = mCurrentWrestler.Form.Name;

        UpdateHealthBarAndButtons();
        UpdateAllianceHelpButton();

        // Shows current over maximum level, e.g. level 3 with a cap of 40 gives "3/40".
        if (WrestlerLevel != null)
            WrestlerLevel.text = mCurrentWrestler.Level + "/" + mCurrentWrestler.MaxLevel;

        WrestlerTileScript.SetRarityStars(mCurrentWrestler, RarityStars);

        WrestlerXPInit();

        UpdateExpValues();
        UpdateEraAndStableIcons();        

        if (TalentValue != null)
        {
            TalentValue.text = mCurrentWrestler.Talent.ToString();
        }

        // Display names are collected here and joined with " / ", e.g. two class entries named A
        // and B give "A / B". The joined text is later passed through localization.
        string logos = string.Empty;
        string eras = string.Empty;

        foreach (var item in mCurrentWrestler.Form.Stables)
        {
            if (item != null)
            {
                // Rarity entries belong to neither the class text nor the era text, and
                // UpdateEraAndStableIcons skips them the same way.
                if (Regex.IsMatch(item.ID, @"^Rarity_"))
                {
                    continue;
                }

                EraAndStableData data;
                // IDs starting with "Color" feed the class text and class icon. IDs starting with
                // "Era" feed the era text and era icon.
                if (Regex.IsMatch(item.ID, @"^Color"))
                {
                    data = DataManager<EraAndStableDataManager, EraAndStableData>.Instance.GetData(item.ID);
                    if (data != null)
                    {
                        if (logos.Length <= 0)
                        {
                            logos = data.Name;
                        }
                        else
                        {
                            logos = logos + " / " + data.Name;
                        }
                    }

                    if (data != null)
                    {
                        // Each matching entry overwrites the icon, so with several entries the
                        // last one wins. When the resource manager returns no sprite, the icon is
                        // loaded through the data manager instead.
                        mImageClass.sprite = LORNETIAResourceManager.Instance.LoadResource(data.LogoTexture, typeof(Sprite)) as UnityEngine.Sprite;
                        if (mImageClass.sprite == null)
                        {
                            DataManager<EraAndStableDataManager, EraAndStableData>.Instance.LoadEraIconFromODL(data, mImageClass);
                        }
                    }
                }
                else if (Regex.IsMatch(item.ID, @"^Era"))
                {
                    data = DataManager<EraAndStableDataManager, EraAndStableData>.Instance.GetData(item.ID);
                    if (data != null)
                    {
                        if (eras.Length <= 0)
                        {
                            eras = data.Name;
                        }
                        else
                        {
                            eras = eras + " / " + data.Name;
                        }
                    }

                    if (data != null)
                    {
                        mImageEra.sprite = LORNETIAResourceManager.Instance.LoadResource(data.LogoTexture, typeof(Sprite)) as UnityEngine.Sprite;
                        if (mImageEra.sprite == null)
                        {
                            DataManager<EraAndStableDataManager, EraAndStableData>.Instance.LoadEraIconFromODL(data, mImageEra);
                        }
                    }
                }
                else if (Regex.IsMatch(item.ID, @"^Stable"))
                {
                }
            }
        }


        // The mode is set before Populate so the tile is built in roster-main form.
        mWrestlerTile.TileMode = WrestlerTileMode.RosterMain;
        mWrestlerTile.Populate(mCurrentWrestler, false);

        mTextName.text = mCurrentWrestler.Form.Name;
        mTextSubTitle.text = mCurrentWrestler.Form.Title;

        mTextDetailName.text = mCurrentWrestler.Form.Name;
        mTextDetailSubTitle.text = mCurrentWrestler.Form.Title;
        // Subtitle, era subtitle and class text all take the gem text colour of the first innate
        // card, so the wrestler must have at least one innate card.
        mTextSubTitle.color = mCurrentWrestler.InnateCards[0].Form.GetGemColorForText();
        mTextDetailSubTitle.color = mCurrentWrestler.InnateCards[0].Form.GetGemColorForText();
        mTextEraSubTitle.color = mCurrentWrestler.InnateCards[0].Form.GetGemColorForText();
        mTextClass.color = mCurrentWrestler.InnateCards[0].Form.GetGemColorForText();
        mTextBio.text = LORNETIALocalization.Get(mCurrentWrestler.Form.Bio);
        // The joined names, not single IDs, are used as localization keys.
        mTextClass.text = LORNETIALocalization.Get(logos);
        mTextEra.text = LORNETIALocalization.Get(eras);

        LORNETIAResourceManager.Instance.LoadOnDemandLooseTextureToImage(
            mCurrentWrestler.PortraitTextureBig,
            mImageBio);

         
        // Every focus gem gets the same icon, taken from the wrestler's main gem type.
        if (mFocusGems != null)
        {
            foreach (var item in mFocusGems)
            {
                if (item != null)
                {
                    item.sprite = SharedSpritesHolder.Instance.GetClassIcon(mCurrentWrestler.GetMainGemType(), false);
                }
            }
        }

        
        if (mButtonSell != null)
        {
            // Selling is blocked when the player owns one wrestler or none, so the roster cannot
            // be emptied.
            if( PlayerInfoScript.Instance.SaveData.ResourcesData.Wrestlers.Count <= 1)
            {
                mButtonSell.interactable = false;
            }
            else
            {
                mButtonSell.interactable = true;
            }
        }
    }

    private void WrestlerXPInit()
    {
    }

    public void OnClickAllianceHelp()
    {
    }

    public void OnClickDetailInfoOpen()
    {
    }

    public void OnClickDetailInfoClose()
    {
    }

    public void OnClickManage()
    {
    }

    /// <summary>
    /// Slot 0 is never written. Slots 1 to 6 take ATK, PWR, AGI, TEC, RES and CHT, so the array
    /// needs at least seven entries.
    /// </summary>
    private void UpdateGemStats()
    {
        mTextStats[1].text = mCurrentWrestler.ATK.ToString();
        mTextStats[2].text = mCurrentWrestler.PWR.ToString();
        mTextStats[3].text = mCurrentWrestler.AGI.ToString();
        mTextStats[4].text = mCurrentWrestler.TEC.ToString();
        mTextStats[5].text = mCurrentWrestler.RES.ToString();
        mTextStats[6].text = mCurrentWrestler.CHT.ToString();
    }

    /// <summary>
    /// Casts 0 to 6 to WrestlerStat and returns the seven values in enum order.
    /// </summary>
    private int[] GetPlayerStats(WrestlerItem _w)
    {
        int[] stats = new int[7];
        for (int i = 0; i < stats.Length; i++)
        {
            stats[i] = _w.GetStat((WrestlerStat)i);
        }

        return stats;
    }

    /// <summary>
    /// Without a real alliance name, the button shows grey whenever the injury time is non-zero.
    /// With one, it shows only for a positive injury time while subscribed to faction chat. It
    /// turns red when this wrestler's form already has a pending help request, and otherwise uses
    /// the original colours.
    /// </summary>
    private void UpdateAllianceHelpButton()
    {
        //hacky--but we only need to do this once
        if (!initializedAllianceHelpButtonCB)
        {
            // Captured once, on the first call and before any tint, because capturing it later
            // could store a grey or red block as the original.
            initializedAllianceHelpButtonCB = true;
            AllianceHelpButtonColorBlock = AllianceHelpButton.colors;
        }

        if (!AllianceManager.Instance.PlayerAlliance.hasRealAllianceName())
        {
            // Here any non-zero injury time shows the button, while the alliance branch needs a
            // positive value.
            bool showButton = mCurrentWrestler.HPInjuredTime != 0;
            this.AllianceParentObject.SetActive(showButton);

            if (showButton)
            {
                ColorBlock ChatPassButtonCom = AllianceHelpButton.colors;
                ChatPassButtonCom.normalColor = new Color(0.35f, 0.35f, 0.35f, 1f);
                ChatPassButtonCom.highlightedColor = new Color(0.35f, 0.35f, 0.35f, 1f);
                ChatPassButtonCom.pressedColor = new Color(0.35f, 0.35f, 0.35f, 1f);
                AllianceHelpButton.colors = ChatPassButtonCom;

                LORNETIATextMeshProUGUI helpbuttontext = AllianceHelpButton.GetComponentInChildren<LORNETIATextMeshProUGUI>();
                if (helpbuttontext != null)
                {
                    helpbuttontext.text = LORNETIALocalization.Get("!!ALLIANCE_HELP");
                    helpbuttontext.color = new Color(0.5f, 0.5f, 0.5f, 1.0f);
                }
            }
        }
        else
        {
            bool showButton = (mCurrentWrestler.HPInjuredTime > 0) && (AllianceHelpButton != null) && ChatChannelManager.Instance.IsSubscribedToFaction();
            this.AllianceParentObject.SetActive(showButton);

            if (showButton)
            {
                // Looks up the faction channel by the wrestler's form ID to find a help request
                // already sent.
                bool helpRequested = showButton && ((FactionChatChannel)ChatChannelManager.Instance.GetChannel(ChatChannelType.FACTION)).HasPendingHelpRequest(mCurrentWrestler.Form.ID);

                LORNETIATextMeshProUGUI helpbuttontext = AllianceHelpButton.GetComponentInChildren<LORNETIATextMeshProUGUI>();
                if (helpRequested)
                {
                    ColorBlock ChatPassButtonCom = AllianceHelpButton.colors;
                    ChatPassButtonCom.normalColor = new Color(1f, 0f, 0f, 1f);
                    ChatPassButtonCom.highlightedColor = new Color(1f, 0f, 0f, 1f);
                    ChatPassButtonCom.pressedColor = new Color(1f, 0f, 0f, 1f);
                    AllianceHelpButton.colors = ChatPassButtonCom;

                    if (helpbuttontext != null)
                    {
                        helpbuttontext.text = LORNETIALocalization.Get("!!ALLIANCE_HELP_HELP_REQUESTED");
                        helpbuttontext.color = new Color(0.75f, 0.75f, 0.75f, 1.0f);
                    }
                }
                else
                {
                    // Restores the colours captured on the first call, undoing an earlier grey or
                    // red tint.
                    AllianceHelpButton.colors = AllianceHelpButtonColorBlock;
                    if (helpbuttontext != null)
                    {
                        helpbuttontext.text = LORNETIALocalization.Get("!!ALLIANCE_HELP");
                        helpbuttontext.color = new Color(1f, 1f, 1f, 1f);
                    }
                }
            }
        }
    }

    /// <summary>
    /// The heal group shows only for a wrestler who is not injured and whose HP is below its cap.
    /// For example, 80 of 100 shows it and 100 of 100 hides it. The heal button needs at least one
    /// health pack, and the count reads like "x3".
    /// </summary>
    private void UpdateHealthBarAndButtons()
    {
        bool wrestlerhealthIsNonZero = true;

        bool showinjuredbuttons = UpdateHealthText(HealthValue, mHealthBar);

        bool showHealthGroup = !mCurrentWrestler.IsInjured() && (showinjuredbuttons == wrestlerhealthIsNonZero);

        HealthButtonGroup.SetActive(showHealthGroup);

        mHealButton.interactable = PlayerInfoScript.Instance.SaveData.ResourcesData.HealthPack > 0;

        HealthPackCountText.text = "x" + MisaFen.Singleton<PlayerInfoScript>.Instance.SaveData.ResourcesData.HealthPack.ToString();
    }

    /// <summary>
    /// Sets the bar to current over cap and returns whether HP differs from the cap. For example,
    /// 45 of 60 gives a fill of 0.75 and "45 / 60", while 60 of 60 shows only "60" and returns
    /// false. The division is done in float, so a cap of zero does not throw.
    /// </summary>
    private bool UpdateHealthText(LORNETIATextMeshProUGUI _text, Image _bar)
    {
        int current = mCurrentWrestler.GetCurrentHP();
        int cap = mCurrentWrestler.HP;

        _bar.fillAmount = current / (float)cap;

        if (current == cap)
        {
            _text.text = current.ToString();
            return false;
        }
        else
        {
            _text.text = current.ToString() + " / " + cap.ToString();
            return true;
        }
    }

    /// <summary>
    /// The fallback lets the per-frame refresh work before the first deferred populate has run.
    /// </summary>
    private void UpdateHealthInfo()
    {
        if (mCurrentWrestler == null)
        {
            mCurrentWrestler = PlayerInfoScript.Instance.SaveData.ResourcesData.GetCurrentWrestler();
        }

        UpdateHealthBarAndButtons();
        UpdateAllianceHelpButton();
    }

    /// <summary>
    /// Runs every frame. The tutorial checks read the current wrestler from save data, not
    /// mCurrentWrestler.
    /// </summary>
    void Update()
    {        
        UpdateHealthInfo();
        if (TutorialController.Instance.IsStateActiveAndNotPassed("Backstage2_RaiseLevelCheck"))
        {
            WrestlerItem wrestler = PlayerInfoScript.Instance.SaveData.ResourcesData.GetCurrentWrestler();
            // Level 2 or higher completes the raise-level check. Otherwise the raise-level prompt
            // is scheduled.
            if (wrestler.Level > 1)
            {
                TutorialController.Instance.PassCurrentState();
                TutorialController.Instance.AdvanceToState("Backstage2_Levelup");
            }
            else if (!mCoRoutineSpawned2)
            {
                StartCoroutine(SpawnRaiseLevelTutorial());
            }
        }

        if (TutorialController.Instance.IsStateActiveAndNotPassed("Backstage2_RaiseLevelTo5Check"))
        {
            WrestlerItem wrestler = PlayerInfoScript.Instance.SaveData.ResourcesData.GetCurrentWrestler();
            // Level 5 or higher completes the second check.
            if (wrestler.Level > 4)
            {
                TutorialController.Instance.PassCurrentState();
                TutorialController.Instance.AdvanceToState("Backstage2_LevelupDone");
            }
            else if (!mCoRoutineSpawned2)
            {
                StartCoroutine(SpawnRaiseLevelTutorial2());
            }
        }


    }

    /// <summary>
    /// WaitForSeconds uses scaled time, so a paused time scale delays the tutorial step.
    /// </summary>
    IEnumerator SpawnRaiseLevelTutorial()
    {
        yield return new WaitForSeconds(0.1f);
        TutorialController.Instance.AdvanceToState("Backstage2_RaiseLevel");
    }
    IEnumerator SpawnRaiseLevelTutorial2()
    {
        yield return new WaitForSeconds(0.1f);
        TutorialController.Instance.AdvanceToState("Backstage2_RaiseLevelTo5");
    }
    private void UpdateExpValues()
    {
    }

    /// <summary>
    /// Rebuilds the grid from nothing: old tiles are destroyed, then one tile is made for each
    /// non-null, non-rarity entry, including stable entries. The whole step is skipped when no grid
    /// is assigned.
    /// </summary>
    private void UpdateEraAndStableIcons()
    {
        if (EraAndStableTileGrid != null)
        {

            EraAndStableTileGrid.transform.DestroyAllChildren();

            foreach (var item in mCurrentWrestler.Form.Stables)
            {
                if (item != null)
                {
                    if (Regex.IsMatch(item.ID, @"^Rarity_"))
                    {
                        continue;
                    }

                    EraAndStableTileScript script = EraAndStableTileGrid.transform.InstantiateAsChild(EraAndStableTilePrefab).GetComponent<EraAndStableTileScript>();
                    script.Populate(item);
                }
            }
        }
    }

    /// <summary>
    /// Shows the shared popup with localized text and plays the error sound.
    /// </summary>
    private void ShowNoMoneyPopup()
    {
        string title = LORNETIALocalization.Get("!!Err_Not_Enough_Coin");
        string message = LORNETIALocalization.Get("!!Err_Not_Enough_Coin_Levelup");

        SimplePopupController.Instance.ShowMessage(title, message);
        LORNETIASoundPlayer.Instance.PlayErrorSound();
    }

    private void ShowNoMoneyToMaxPopup()
    {
        string title = LORNETIALocalization.Get("!!Err_Not_Enough_Coin");
        string message = LORNETIALocalization.Get("!!Err_Not_Enough_Coin_MaxLevelup");

        string btntext = string.Empty;
        SimplePopupController.Instance.ShowMessage(title, message);

        LORNETIASoundPlayer.Instance.PlayErrorSound();
    }

    private void ShowAlreadyMaxPopup()
    {
        string title = LORNETIALocalization.Get("!!Err_Wrestler_Max_Level_Title");
        string message = LORNETIALocalization.Get("!!Err_Already_MaxLevelup");
        // The wrestler's name fills the format placeholders of the localized message.
        message = string.Format(message, mCurrentWrestler.Form.Name);

        SimplePopupController.Instance.ShowMessage(title, message);
        LORNETIASoundPlayer.Instance.PlayErrorSound();
    }

    public void OnClickHealWrestler()
    {

    }

    public void OnClickMaxWrestler()
    {

    }

    /// <summary>
    /// Counts distinct group IDs among the owned wrestlers, leaving out the one being sold. For
    /// example, owning groups A, A and B and selling the B one gives 1.
    /// </summary>
    private int GetUniqueSSGroupCount(WrestlerItem _sell_wrestler)
    {
        List<string> uniqueWrestlerGroupIDs = new List<string>();

        foreach (var item in PlayerInfoScript.Instance.SaveData.ResourcesData.Wrestlers)
        {
            if (item == _sell_wrestler)
            {
                continue;
            }

            if (!uniqueWrestlerGroupIDs.Contains(item.Form.GroupID))
            {
                uniqueWrestlerGroupIDs.Add(item.Form.GroupID);
            }
        }

        return uniqueWrestlerGroupIDs.Count;
    }

    private PlayerState CreateDummyPlayer()
    {
        PlayerState ps = PlayerState.Create(-1); //-1 creates dummy
        // Requires mCurrentWrestler to be set, since the dummy player is built around it.
        ps.Init(PlayerType.User, mCurrentWrestler);

        return ps;
    }

    /// <summary>
    /// Converts to Color32, which clamps each channel into 0 to 255, and writes red, green and blue
    /// as two uppercase hex digits each, leaving out alpha. For example, pure red gives "FF0000".
    /// </summary>
    string ColorToHex(Color color)
    {
        Color32 color32 = (Color32)color;
        return color32.r.ToString("X2") + color32.g.ToString("X2") + color32.b.ToString("X2");
    }

    /// <summary>
    /// Created under the level label so it starts at the label's position. It is then moved under
    /// the particle canvas and onto that canvas's layer so that canvas renders it.
    /// </summary>
    public void PlayLevelUpVFX()
    {
        GameObject vfx = WrestlerLevel.transform.InstantiateAsChild(LevelUpVFXPrefab);
        vfx.transform.SetParent(MisaFen.Singleton<ParticleCanvasController>.Instance.transform);        
        vfx.ChangeLayer(MisaFen.Singleton<ParticleCanvasController>.Instance.gameObject.layer);
    }

}
