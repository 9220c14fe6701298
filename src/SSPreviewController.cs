/*
 * Runs a rotating character showcase in a UI panel. It builds a list of preview entries (tutorial
 * characters, the first currently active timed set, the default set, or a single poster's
 * character) and shows each one. On most devices the entry is a 3D model rendered through a
 * spawned actor group. When enable_low_res_sprites is set on a low-end device, it is a 2D portrait
 * instead. Each entry also fills in names, stars, talent, shard progress and the signature move.
 * Update waits for preloading and data, calls Init once, then advances current_index every
 * preview_delay_timer seconds. A switch runs the exit tween, then ExitControllerCallback promotes
 * the next model, then the enter tween, then EnterControllerCallback restarts the countdown.
 */
using MisaFen;
using System;
using System.Collections;
using System.Collections.Generic;
using TMPro;
using UnityEngine;
using UnityEngine.UI;

/// <summary>
/// Expects current_panel to be assigned before Start: actor group setup, panel clearing and every
/// display path dereference it without a null check.
/// </summary>
public class SSPreviewController : MonoBehaviour
{
    /// <summary>
    /// Entries being cycled, with a parallel skin list. Start replaces it unless InitWithSSID has
    /// already filled it with a single entry.
    /// </summary>
    public SSPreviewList preview_list;
    /// <summary>
    /// Seconds each entry stays on screen, measured as Time.time minus mStartTimer.
    /// </summary>
    public float preview_delay_timer = 10.0f;
    /// <summary>
    /// Built in Start from up to three first-time-user characters. It is shown in place of timed
    /// sets while TutorialMode is on.
    /// </summary>
    public List<SSPreviewData> tut_preview_list;

    /// <summary>
    /// Set IDs taken during the current UpdatePreviewList run. It is cleared at the start of every
    /// rebuild.
    /// </summary>
    public List<string> registered_sets;
    public GameObject Group_Spawn_Node = null;
    /// <summary>
    /// Model currently on screen. next_ss_object holds a freshly loaded model until the exit
    /// transition swaps it in.
    /// </summary>
    public GameObject current_ss_object = null;
    public GameObject next_ss_object = null;    
    /// <summary>
    /// Index into preview_list and its skin list. The timer wraps it back to 0 after the last
    /// entry.
    /// </summary>
    public int current_index = 0;
    public SSPreviewPanel current_panel = null;
    public UITweenController exit_controller = null;
    public UITweenController enter_controller = null;
    public Image SkinIcon = null;
    public UITweenController ShowSkinIncludedTween = null;
    public UITweenController HideSkinIncludedTween = null;

    public SSPreviewActorGroupScript preview_script = null;
    /// <summary>
    /// Time.time when the current entry's countdown began. mTimerFlag gates whether the countdown
    /// may advance. mDataLoaded makes Update call Init only once.
    /// </summary>
    float mStartTimer = 0;
    bool mTimerFlag = false;
    bool mDataLoaded = false;

    public Image ClassIcon;
    public LORNETIATextMeshProUGUI Talent;
    public LORNETIATextMeshProUGUI val_SignatureMoveDesc;
    public Button JumpButton;
    public LORNETIATextMeshProUGUI ButtonLabel;
    public Sprite[] StarSprites;
    public ShardProgressBarScript ShardProgressBar;
    public bool enable_low_res_sprites;
    /// <summary>
    /// Size scales restored in Update whenever the shown model's localScale is exactly zero.
    /// </summary>
    float current_body_scale;
    float next_body_scale;
    public bool pause_preview;
    public bool runAsCoroutine_First;
    /// <summary>
    /// Set by InitWithSSID so a single-entry preview never restarts the countdown after its enter
    /// transition.
    /// </summary>
    bool mNoTimer;
    /// <summary>
    /// Set by InitWithSSID so Start and Init keep the single-entry list instead of rebuilding it.
    /// </summary>
    bool mDoNotUpdatePreviewList;
    /// <summary>
    /// True while the 3D load coroutine is running. OnEnable reads it to decide how to reset the
    /// countdown.
    /// </summary>
    bool mPreviewModelInProcess;
    public bool TutorialMode;
    /// <summary>
    /// Spawned actor group instance, hidden in OnDisable and shown again in OnEnable.
    /// </summary>
    GameObject actor_group_obj;
    /// <summary>
    /// Wrestler built for the entry last shown by UpdatePanelInfo. OnClickPoster opens its details.
    /// </summary>
    WrestlerItem currentPosterWrestler;
    public bool isSSPortraitReady;
    float last_delay_timer;

    public bool PreviewModelInProcess
    {
        get { return mPreviewModelInProcess; }
    }

    /// <summary>
    /// The tutorial list is prepared first because it also decides TutorialMode, which
    /// UpdatePreviewList reads later. registered_sets is created here, so Init, which clears it,
    /// has to run after Start.
    /// </summary>
    void Start()
    {
        SetupTutorialPreviewList();

        if (!mDoNotUpdatePreviewList)
        {
            preview_list = new SSPreviewList();
        }

        if (!KFFLODManager.IsLowEndDevice() || !enable_low_res_sprites)
        {
            LoadPreviewActorGroup();
        }

        registered_sets = new List<string>();
    }

    /// <summary>
    /// Each first-time-user character found in the wrestler data adds one entry by its group ID.
    /// The first two are added at 2 stars and the third at 3. Missing characters are skipped, so
    /// the list holds zero to three entries. TutorialMode is only switched on here; OnEnable
    /// switches it off once the tutorial is complete.
    /// </summary>
    private void SetupTutorialPreviewList()
    {
        tut_preview_list = new List<SSPreviewData>();

        var ftue_wrestler1 = DataManager<WrestlerDataManager, WrestlerData>.Instance.GetData(MiscParams.FtueCharacter1);
        if (ftue_wrestler1 != null)
        {
            InitTutListWithSSID(ftue_wrestler1.GroupID, tut_preview_list, 2, 0);
        }

        var ftue_wrestler2 = DataManager<WrestlerDataManager, WrestlerData>.Instance.GetData(MiscParams.FtueCharacter2);
        if (ftue_wrestler2 != null)
        {
            InitTutListWithSSID(ftue_wrestler2.GroupID, tut_preview_list, 2, 0);
        }

        var ftue_wrestler3 = DataManager<WrestlerDataManager, WrestlerData>.Instance.GetData(MiscParams.FtueCharacter3);
        if (ftue_wrestler3 != null)
        {
            InitTutListWithSSID(ftue_wrestler3.GroupID, tut_preview_list, 3, 0);
        }

        if (!MisaFen.Singleton<TutorialController>.Instance.IsFTUEComplete())
        {
            TutorialMode = true;
        }
    }

    /// <summary>
    /// Instantiates the actor group prefab, which carries the spawn point, camera and render
    /// texture for 3D models. It then copies those references into current_panel so the 3D path can
    /// use them. If the prefab fails to load, nothing is spawned and the panel references stay as
    /// they were.
    /// </summary>
    private void LoadPreviewActorGroup()
    {      
        GameObject preview_obj = null;
        GameObject prefab_object = (GameObject)LORNETIAResourceManager.Instance.LoadResource("UI/All/RT_Preview_Actor_Group");
        if (prefab_object != null)
        {
            if (Group_Spawn_Node != null)
            {
                preview_obj = Group_Spawn_Node.InstantiateAsChild(prefab_object);
            }
            else
            {
                // With no spawn node assigned, the group is parented to this object's
                // great-grandparent. This requires at least three ancestors.
                preview_obj = gameObject.transform.parent.gameObject.transform.parent.gameObject.transform.parent.gameObject.InstantiateAsChild(prefab_object);
            }

            // Group_Spawn_Node is activated only when it was assigned.
            if (Group_Spawn_Node != null) Group_Spawn_Node.SetActive(true);
        }

        if (preview_obj != null)
        {
            actor_group_obj = preview_obj;
            preview_script = preview_obj.GetComponent<SSPreviewActorGroupScript>();

            Quaternion new_rotation = Quaternion.identity;
            if (preview_script != null)
            {
                // The panel borrows the group's spawn point, camera and texture object.
                // ProcessPreview3dModelCoroutine aborts when the spawn point or camera is missing.
                current_panel.spawn_point = preview_script.spawn_point;
                current_panel.panel_camera = preview_script.panel_camera;
                current_panel.texture_object = preview_script.texture_object;

                // Setup actor group object
                current_panel.texture_object.gameObject.transform.SetParent(gameObject.transform);
                new_rotation.eulerAngles = Vector3.zero;
                current_panel.texture_object.gameObject.transform.localRotation = new_rotation;
                current_panel.texture_object.gameObject.transform.SetAsFirstSibling();

                // Try to match the group
                current_panel.texture_object.gameObject.transform.AddLocalPositionX(-gameObject.transform.localPosition.x);
                current_panel.texture_object.gameObject.transform.AddLocalPositionY(gameObject.transform.localPosition.y);
            }

            // Setup rotation
            new_rotation.eulerAngles = new Vector3(0, 180, 0);

            preview_obj.transform.localRotation = new_rotation;
            preview_obj.transform.SetAsFirstSibling();
        }
    }

    /// <summary>
    /// Builds the same dictionary keys Populate reads. The entry ID is "Custom" followed by the
    /// group ID.
    /// </summary>
    public void InitTutListWithSSID(string _ssid, List<SSPreviewData> target_list, int stars, int tier)
    {
        Dictionary<string, object> ss_info = new Dictionary<string, object>();
        ss_info["ID"] = "Custom" + _ssid;
        ss_info["WrestlerGroupID"] = _ssid;
        ss_info["Stars"] = stars;

        var preview_data = new SSPreviewData();
        preview_data.Populate(ss_info);
        target_list.Add(preview_data);
    }

    /// <summary>
    /// Replaces the list with a single entry for the character that the given poster recruits. Any
    /// failed lookup returns with the list left empty. The entry ID uses the wrestler's own ID,
    /// while the group ID and rarity select the data. This only prepares the list and flags;
    /// display happens through Init or RefreshSS.
    /// </summary>
    public void InitWithSSID(string _ssid, SkinData skin = null)
    {
        preview_list = new SSPreviewList();

        PosterData poster = DataManager<PosterDataManager, PosterData>.Instance.GetData(_ssid);
        if (poster == null)
        {
            return;
        }

        if (poster.WrestlerToRecruit == null)
        {
            return;
        }

        WrestlerData wd = poster.WrestlerToRecruit;
        if (wd == null)
        {
            return;
        }

        Dictionary<string, object> ss_info = new Dictionary<string, object>();
        ss_info["ID"] = "Custom" + wd.ID;
        ss_info["WrestlerGroupID"] = wd.GroupID;
        ss_info["Stars"] = wd.Rarity;

        var preview_data = new SSPreviewData();
        preview_data.Populate(ss_info);
        preview_list.AddSSPreview(preview_data, skin);

        current_index = 0;
        mStartTimer = Time.time;
        mTimerFlag = false;
        // These flags stop Start and Init from overwriting this list and keep the countdown off
        // after each enter transition.
        mDoNotUpdatePreviewList = true;
        mNoTimer = true;
    }

    /// <summary>
    /// Redisplays the entry at current_index without moving the index. isSSPortraitReady becomes
    /// true immediately for portraits. For 3D models it becomes true only once the coroutine has a
    /// model ready.
    /// </summary>
    public void RefreshSS(bool runAsCoroutine = false)
    {
        isSSPortraitReady = false;

        if (!KFFLODManager.IsLowEndDevice() || !enable_low_res_sprites)
        {
            ProcessPreview3dModel(runAsCoroutine);
        }
        else
        {
            ProcessPreview2dPortrait();
            isSSPortraitReady = true;
        }
    }

    /// <summary>
    /// Resets to the first entry, blanks the panel, rebuilds the list and starts the countdown
    /// (unless in single-entry mode), then shows the entry. Update calls it once when preview data
    /// first exists, and OnEnable calls it again when the tutorial finishes. The display step reads
    /// preview_list[current_index], so the list needs at least one entry by this point.
    /// </summary>
    public void Init()
    {
        current_index = 0;
        InitPanelInfo();

        if (!mDoNotUpdatePreviewList)
        {
            UpdatePreviewList();
            mStartTimer = Time.time;
            mTimerFlag = true;
        }

        if (!KFFLODManager.IsLowEndDevice() || !enable_low_res_sprites)
        {
            ProcessPreview3dModel(runAsCoroutine_First);
        }
        else
        {
            ProcessPreview2dPortrait();
        }

        // Setup Button Jump
        if (ButtonLabel != null)
        {
            ButtonLabel.text = LORNETIALocalization.Get("!!BUTTON_FIND_IN_LOOT");
        }

        // change panel
        if (exit_controller != null)
        {
            // Played without a callback, so this exit tween does not run ExitControllerCallback.
            exit_controller.Play();
        }
    }

    /// <summary>
    /// In tutorial mode, the tutorial entries are copied without skins and the method returns, even
    /// if that list is empty. Otherwise the data is scanned in order for the first non-default
    /// entry whose time window contains the server time. Every entry of that set is then added and
    /// the scan stops. For example, with entries A (set S1, expired), B (S2, active), C (S2) and D
    /// (S3, active), the list becomes B and C. If nothing was added, the default set is used.
    /// </summary>
    public void UpdatePreviewList()
    {
        registered_sets.Clear();

        // clear list
        preview_list.Clear();

        if (TutorialMode)
        {
            // add tutorial list if tutorial not finished
            for (int i = 0; i < tut_preview_list.Count; i++)
            {
                preview_list.AddSSPreview(tut_preview_list[i], null);
            }
            return;
        }

        // update preview list
        for (int i = 0; i < DataManager<SSPreviewDataManager, SSPreviewData>.Instance.GetDataCount(); i++)
        {
            SSPreviewData preview_data = DataManager<SSPreviewDataManager, SSPreviewData>.Instance.GetData(i);

            if (preview_data.SetID == "DefaultSet")
            {
                continue;
            }

            // Both bounds are strict, so a server time exactly equal to StartTime or EndTime does
            // not count as active.
            if (TFUtils.ServerTimeUtc < preview_data.EndTime && TFUtils.ServerTimeUtc > preview_data.StartTime)
            {
                if (!IsSetRegistered(preview_data.SetID))
                {
                    registered_sets.Add(preview_data.SetID);
                    // FindSetID adds every entry with this set ID, including ones whose own time
                    // windows are not active.
                    FindSetID(preview_data.SetID, preview_list);
                    break;
                }
            }
        }

        if (preview_list.Count == 0)
        {
            SetDefaultSetList();
        }
    }

    /// <summary>
    /// Linear search over the sets taken in this rebuild.
    /// </summary>
    private bool IsSetRegistered(string id)
    {
        for (int i = 0; i < registered_sets.Count; i++)
        {
            if (id == registered_sets[i])
            {
                return true;
            }
        }

        return false;
    }

    /// <summary>
    /// Adds every entry in the default set, with a skin lookup when dev skins are active. If none
    /// exist, the list stays empty.
    /// </summary>
    private void SetDefaultSetList()
    {
        preview_list.Clear();

        // add default sets
        for (int i = 0; i < DataManager<SSPreviewDataManager, SSPreviewData>.Instance.GetDataCount(); i++)
        {
            SSPreviewData preview_data = DataManager<SSPreviewDataManager, SSPreviewData>.Instance.GetData(i);
            if (preview_data.SetID == "DefaultSet")
            {
                preview_list.AddSSPreviewWithSkinInLoot(preview_data);
            }
        }
    }

    /// <summary>
    /// Appends, in data-manager order, every entry whose SetID matches, without checking time
    /// windows.
    /// </summary>
    private void FindSetID(string id, SSPreviewList target_list)
    {
        if (target_list == null)
        {
            return;
        }

        for (int i = 0; i < DataManager<SSPreviewDataManager, SSPreviewData>.Instance.GetDataCount(); i++)
        {
            SSPreviewData preview_data = DataManager<SSPreviewDataManager, SSPreviewData>.Instance.GetData(i);

            if (preview_data.SetID == id)
            {
                target_list.AddSSPreviewWithSkinInLoot(preview_data);
            }
        }
    }

    /// <summary>
    /// With stars 0, returns the first wrestler in the group whatever its rarity. Otherwise returns
    /// the first wrestler matching both group and rarity. For example, if group G holds rarity 2
    /// then rarity 3 in that order: stars 0 gives the rarity 2 record, stars 3 gives the rarity 3
    /// record, and stars 4 gives null. The second loop also runs when stars is 0 and the first loop
    /// found nothing.
    /// </summary>
    public WrestlerData GetDataFromWreslterID(string group_id, int stars = 0)
    {
        if (stars == 0)
        {
            for (int i = 0; i < DataManager<WrestlerDataManager, WrestlerData>.Instance.GetDataCount(); i++)
            {
                WrestlerData data = DataManager<WrestlerDataManager, WrestlerData>.Instance.GetData(i);
                if (data.GroupID == group_id)
                {
                    return data;
                }
            }
        }

        for (int i = 0; i < DataManager<WrestlerDataManager, WrestlerData>.Instance.GetDataCount(); i++)
        {
            WrestlerData data = DataManager<WrestlerDataManager, WrestlerData>.Instance.GetData(i);
            if (data.GroupID == group_id && (data.Rarity == stars))
            {
                return data;
            }
        }

        return null;
    }

    /// <summary>
    /// Runs when the exit tween finishes, or directly when there is none. On the 3D path it
    /// destroys the old model and promotes next_ss_object along with its scale. It then shows that
    /// model, fills the panel and plays the enter tween. On the 2D path, ProcessPreview2dPortrait
    /// does the loading and the enter tween itself.
    /// </summary>
    public void ExitControllerCallback()
    {
        if (!KFFLODManager.IsLowEndDevice() || !enable_low_res_sprites)
        {
            // destroy current preview
            if (current_ss_object != null)
            {
                GameObject.Destroy(current_ss_object);
            }

            // replace current preview
            current_ss_object = next_ss_object;
            current_body_scale = next_body_scale;
            next_ss_object = null;

            // make preview visible
            if (current_ss_object != null)
            {
                current_ss_object.SetActive(true);
            }

            // update text
            UpdatePanelInfo();

            if (enter_controller != null)
            {
                enter_controller.PlayWithCallback(new EventDelegate.Callback(this.EnterControllerCallback));
            }
            else
            {
                EnterControllerCallback();
            }
        }
        else
        {
            ProcessPreview2dPortrait();
        }

        // Requested after the old model is destroyed, so its assets are no longer referenced.
        LORNETIAMemoryManager.Instance.UnloadUnusedAssetsAsync();
    }

    /// <summary>
    /// Restarts the countdown from this moment, so each entry gets a full preview_delay_timer after
    /// its enter transition ends.
    /// </summary>
    public void EnterControllerCallback()
    {
        mStartTimer = Time.time;
        mTimerFlag = true;

        if (mNoTimer)
        {
            mTimerFlag = false;
        }
    }

    /// <summary>
    /// Only the first assigned sales text slot is examined. If sales_text_1 exists, slots 2 and 3
    /// are not touched here. That slot's parent is shown only when its text is non-empty, and
    /// salesRoot follows the same result.
    /// </summary>
    public void CheckSalesTextDisplay()
    {
        bool activate = false;
        if (current_panel.sales_text_1 != null)
        {
            if (current_panel.sales_text_1.text == string.Empty)
            {
                current_panel.sales_text_1.transform.parent.gameObject.SetActive(false);
            }
            else
            {
                current_panel.sales_text_1.transform.parent.gameObject.SetActive(true);
                activate = true;
            }
        }
        else if (current_panel.sales_text_2 != null)
        {
            if (current_panel.sales_text_2.text == string.Empty)
            {
                current_panel.sales_text_2.transform.parent.gameObject.SetActive(false);
            }
            else
            {
                current_panel.sales_text_2.transform.parent.gameObject.SetActive(true);
                activate = true;
            }
        }
        else if (current_panel.sales_text_3 != null)
        {
            if (current_panel.sales_text_3.text == string.Empty)
            {
                current_panel.sales_text_3.transform.parent.gameObject.SetActive(false);
            }
            else
            {
                current_panel.sales_text_3.transform.parent.gameObject.SetActive(true);
                activate = true;
            }
        }

        if (current_panel.salesRoot != null)
        {
            current_panel.salesRoot.SetActive(activate);
        }
    }

    /// <summary>
    /// Blanks every text slot and hides the jump button, so details from a previous entry are not
    /// shown before the new data arrives.
    /// </summary>
    public void InitPanelInfo()
    {
        if (current_panel.sales_text_1 != null) current_panel.sales_text_1.text = string.Empty;
        if (current_panel.sales_text_2 != null) current_panel.sales_text_2.text = string.Empty;
        if (current_panel.sales_text_3 != null) current_panel.sales_text_3.text = string.Empty;

        CheckSalesTextDisplay();

        if (current_panel.ss_name != null) current_panel.ss_name.text = string.Empty;
        if (current_panel.ss_nickname != null) current_panel.ss_nickname.text = string.Empty;
        if (current_panel.ss_talent != null) current_panel.ss_talent.text = string.Empty;
        // DisplayStars is only called when star sprites are configured.
        if (StarSprites.Length > 0)
        {
            current_panel.DisplayStars();
        }
        if (JumpButton != null)
        {
            JumpButton.gameObject.SetActive(false);
        }
    }

    /// <summary>
    /// Fills the panel from preview_list[current_index]. With empty set to true, every lookup still
    /// runs but blank strings are written. If no wrestler matches the entry's group and stars, it
    /// returns after the sales texts. Name, nickname, talent, stars and shard bar then keep their
    /// previous contents.
    /// </summary>
    public void UpdatePanelInfo(bool empty = false)
    {
        // Setup Sales Text 1
        if (current_panel.sales_text_1 != null)
        {
            current_panel.sales_text_1.text = empty ? string.Empty : LORNETIALocalization.Get(preview_list[current_index].SalesText1);
        }

        // Setup Sales Text 2
        if (current_panel.sales_text_2 != null)
        {
            current_panel.sales_text_2.text = empty ? string.Empty : LORNETIALocalization.Get(preview_list[current_index].SalesText2);
        }

        // Setup Sales Text 3
        if (current_panel.sales_text_3 != null)
        {
            current_panel.sales_text_3.text = empty ? string.Empty : LORNETIALocalization.Get(preview_list[current_index].SalesText3);
        }

        CheckSalesTextDisplay();

        // Setup SS Name
        WrestlerData ssData = GetDataFromWreslterID(preview_list[current_index].WrestlerGroupID, preview_list[current_index].Stars);
        if (ssData == null)
        {
            return;
        }
        if (current_panel.ss_name != null)
        {
            current_panel.ss_name.text = empty ? string.Empty : LORNETIALocalization.Get(ssData.Name);
        }

        // SetupSS Nickname
        if (current_panel.ss_nickname != null)
        {
            current_panel.ss_nickname.text = empty ? string.Empty : LORNETIALocalization.Get(ssData.Title);
        }

        // A new WrestlerItem is built from the data and kept for OnClickPoster. Talent is its
        // MaxOutWrestler result.
        WrestlerItem wrestler = new WrestlerItem(ssData, 0);
        currentPosterWrestler = wrestler;

        // Setup SS Talent
        int ss_talent = wrestler.MaxOutWrestler();
        if (current_panel.ss_talent != null)
        {
            current_panel.ss_talent.text = empty ? string.Empty : ss_talent.ToString();
        }

        // Setup SS Stars
        if (current_panel.ss_stars.Length > 0)
        {
            current_panel.DisplayStars();
            WrestlerTileScript.SetRarityStars(wrestler, current_panel.ss_stars);
        }

        if (val_SignatureMoveDesc != null)
        {
            // Reads the first ability, so the wrestler's AbilitySet must not be empty here.
            var formName = wrestler.AbilitySet[0].Form.Name;
            string parsedDesc = wrestler.AbilitySet[0].GetParsedDescription();

            val_SignatureMoveDesc.text = "<b>" + formName + ":</b> " + parsedDesc;
        }

        for (int i = 0; i < current_panel.ss_class_colored_sprites.Length; i++)
        {
            if (current_panel.ss_class_colored_sprites[i] != null)
            {
                // Every class-coloured sprite takes the gem colour of the wrestler's first innate
                // card.
                current_panel.ss_class_colored_sprites[i].color = ssData.InnateCards[0].GetGemColorForText();
            }
        }

        // Load shard information
        var shardData = ssData.ShardType;
        var playerShards = MisaFen.Singleton<PlayerInfoScript>.Instance.SaveData.ResourcesData.GetCurrencyAmount(shardData.ID);

        int requirement = 0;
        var playerWrestler = MisaFen.Singleton<PlayerInfoScript>.Instance.SaveData.ResourcesData.GetWrestlerBySSGroupID(ssData.GroupID);
        // A player who does not own this group needs the unlock cost; an owner needs the promotion
        // cost.
        if (playerWrestler == null)
        {
            requirement = ssData.UnlockShardCost;
        }
        else
        {
            requirement = ssData.PromotionShardCost;
        }

        // Display Shard Bar
        if (ShardProgressBar != null)
        {
            ShardProgressBar.ShardBarRoot.SetActive(true);
        }

        // Populate shard info
        if (ShardProgressBar != null)
        {
            // The two factors of 100 cancel out, so this is shards over requirement, clamped to
            // 0..1. For example, 30 of 50 gives 0.6, and 80 of 50 clamps to 1.
            float percentage = Mathf.Clamp01((playerShards * 100f) / (requirement * 100f));
            ShardProgressBar.Populate(playerShards, requirement, percentage, true);
        }

        // The button stays hidden in both branches; a deeplink only changes the label text.
        if (string.IsNullOrEmpty(preview_list[current_index].DeeplinkUri) == true)
        {
            if (JumpButton != null)
            {
                JumpButton.gameObject.SetActive(false);
            }
        }
        else
        {
            if (JumpButton != null)
            {
                JumpButton.gameObject.SetActive(false);
            }
            if (ButtonLabel != null)
            {
                ButtonLabel.text = empty ? string.Empty : LORNETIALocalization.Get(preview_list[current_index].ButtonText);
            }
        }

        // The skin icon is loaded and shown only when dev skins are active and this entry has a
        // skin. The transition code hides it again.
        if (Singleton<UIManager>.Instance.DevSkin_Active && ShowSkinIncludedTween != null && SkinIcon != null)
        {
            var skin = preview_list.GetSkin(current_index);
            if (skin != null)
            {
                LORNETIAResourceManager.Instance.LoadOnDemandLooseTextureToImage(skin.SkinVisual.SkinIcon, SkinIcon);
                ShowSkinIncludedTween.Play();
            }
        }
    }

    /// <summary>
    /// Tears down the 3D pieces (texture object, camera, actor group) and loads the wrestler's big
    /// portrait into character_texture. It then fills the panel and plays the enter tween. If
    /// character_texture is missing, it returns before EnterControllerCallback, so the countdown is
    /// not restarted.
    /// </summary>
    public void ProcessPreview2dPortrait()
    {
        WrestlerData wrestler = GetDataFromWreslterID(preview_list[current_index].WrestlerGroupID, preview_list[current_index].Stars);

        // check if textures are available
        if (current_panel.texture_object != null)
        {
            GameObject.DestroyObject(current_panel.texture_object);
            current_panel.texture_object = null;
        }

        if (current_panel.panel_camera != null)
        {
            GameObject.DestroyObject(current_panel.panel_camera);
            current_panel.panel_camera = null;
        }

        if (current_panel.actor_group != null)
        {
            GameObject.DestroyObject(current_panel.actor_group);
            current_panel.actor_group = null;
            current_panel.spawn_point = null;
        }

        // check if there's a texture on the second tier
        if (current_panel.character_texture == null)
        {
            return;
        }

        // make texture visible
        current_panel.character_texture.gameObject.SetActive(true);

        // check if an image already has a texture
        if (current_panel.character_texture != null)
        {
            // The old sprite is cleared first, so when no wrestler is found the image is blank
            // instead of showing the previous portrait.
            if (current_panel.character_texture.sprite != null)
            {
                current_panel.character_texture.sprite = null;
            }
            // update texture
            if (wrestler != null)
            {
                LORNETIAResourceManager.Instance.LoadOnDemandLooseTextureToImage(wrestler.PortraitTextureBig, current_panel.character_texture);
            }
        }


        // update preview information (texts)
        UpdatePanelInfo();

        if (enter_controller != null)
        {
            enter_controller.PlayWithCallback(new EventDelegate.Callback(this.EnterControllerCallback));
        }
        else
        {
            EnterControllerCallback();
        }
    }

    /// <summary>
    /// Stores the loaded object in the shared param, so the coroutine can read it after enumerating
    /// the load to completion.
    /// </summary>
    private void LoadResourceCallback(System.Object obj, System.Object param)
    {
        LoadResourceCallbackParam callbackParam = param as LoadResourceCallbackParam;
        callbackParam.loadedResource = obj;
    }

    public void ProcessPreview3dModel(bool runAsCoroutine = false)
    {
        StartCoroutine(ProcessPreview3dModelCoroutine(runAsCoroutine));
    }

    /// <summary>
    /// Loads, prepares and shows the 3D model for the current entry, clearing
    /// mPreviewModelInProcess on every exit path. The model is instantiated inactive under the
    /// spawn point. It is then either shown at once (nothing on screen yet) or held as
    /// next_ss_object while the exit transition runs.
    /// </summary>
    public IEnumerator ProcessPreview3dModelCoroutine(bool runAsCoroutine = true)
    {
        mPreviewModelInProcess = true;

        // check if textures are available
        if (current_panel.character_texture != null)
        {
            // The 2D image is destroyed, since the 3D render replaces it.
            GameObject.DestroyObject(current_panel.character_texture.gameObject);
            current_panel.character_texture = null;
        }

        // Defaulting StarsPreview Version to 0 because SS 3d model doesn't change with StarsPreview version.
        WrestlerData wrestler = GetDataFromWreslterID(preview_list[current_index].WrestlerGroupID, 0);

        if (wrestler == null)
        {
            // If no wrestler matches the group at stars 0, the group ID is tried as a direct
            // record key.
            wrestler = DataManager<WrestlerDataManager, WrestlerData>.Instance.GetData(preview_list[current_index].WrestlerGroupID);
        }

        if (wrestler == null)
        {
            mPreviewModelInProcess = false;
            yield break;
        }

        if (current_panel.spawn_point == null)
        {
            mPreviewModelInProcess = false;
            yield break;
        }

        GameObject wrestler_character = null;

        // Load where it will show the model
        UnityEngine.Object prefab = null;
        WrestlerItem wrestlerItem = new WrestlerItem(wrestler, 0);
        // The entry's skin, if any, is equipped on the item, so bundle names and prefab paths
        // below come from that skin.
        SkinData skin = preview_list.GetSkin(current_index);
        if (skin != null)
        {
            wrestlerItem.EquipedSkinVisual = skin.SkinVisual;
            wrestlerItem.acquiredSkinIDs = new string[] { skin.ID };
        }

        AssetBundleType assetBundleType = LORNETIAResourceManager.Instance.LoadSSFromODB() ? AssetBundleType.ODB_Bundle : AssetBundleType.Resources;
        // When loading from bundles and the skin's character bundle is not already available, it
        // is loaded first. Non-default skins also get their texture bundle when dev skins are
        // active.
        if (LORNETIAResourceManager.Instance.LoadSSFromODB() && !wrestlerItem.HasODBForSkin(ODBPackageType.CHARACTER))
        {
            yield return wrestlerItem.EquipedSkinVisual.LoadCharacterAssetBundleAsync();
            if(Singleton<UIManager>.Instance.DevSkin_Active)
            {
                if(!wrestlerItem.IsEquipedSkinVisualDefault())
                {
                    yield return wrestlerItem.EquipedSkinVisual.LoadSSTextureAssetBundleAsync();
                }
            }
        }

        LoadResourceCallbackParam param = new LoadResourceCallbackParam();
        // The entrance prefab is tried first; if it yields nothing, the regular prefab is loaded
        // with the same param.
        int loadId = LORNETIAResourceManager.Instance.StartLoadResourceCoroutine("Characters/" + wrestlerItem.EntrancePrefab, null, wrestlerItem.EquipedSkinVisual.GetCharacterAssetBundleName(), LoadResourceCallback, param, true, assetBundleType);
        yield return LORNETIAResourceManager.Instance.EnumerateLoadResourceCoroutine(loadId);
        var asset = param.loadedResource;
        if (asset == null)
        {
            loadId = LORNETIAResourceManager.Instance.StartLoadResourceCoroutine("Characters/" + wrestlerItem.Prefab, null, wrestlerItem.EquipedSkinVisual.GetCharacterAssetBundleName(), LoadResourceCallback, param, true, assetBundleType);
            yield return LORNETIAResourceManager.Instance.EnumerateLoadResourceCoroutine(loadId);
            asset = param.loadedResource;
        }
        prefab = asset as UnityEngine.Object;

        if (prefab == null)
        {
            mPreviewModelInProcess = false;
            yield break;
        }

        if (prefab != null)
        {
            wrestler_character = current_panel.spawn_point.InstantiateAsChild(prefab) as GameObject;
            // The model's shaders are adjusted and an AutoReleaseMaterial component is attached
            // right after instantiation.
            wrestler_character.AddComponent<AutoReleaseMaterial>();
            LowEndManager.FixShadersInWrestler(wrestler_character, false);

            wrestler_character.transform.rotation = current_panel.spawn_point.transform.rotation;

            // saves time to prepare the character to start updating
            wrestler_character.SetActive(false);


            // Hide elements in SS Preview
            if (wrestler_character.GetComponent<CharacterCustomSetting>() != null)
            {
                // Hide every element in the Hide_list mark as SS Preview
                List<HideList> Hide_list = wrestler_character.GetComponent<CharacterCustomSetting>().HideList;

                if (Hide_list.Count != 0)
                {
                    foreach (HideList x in Hide_list)
                    {
                        // Only entries marked for this preview scene are hidden; entries for other
                        // scenes are left active.
                        if (x.hideScene == HideLocation.SSPreview)
                        {
                            if (x.hideObj != null)
                            {
                                x.hideObj.SetActive(false);
                            }
                        }
                    }
                }
            }

            if (wrestler.IntroWrestlerAnimator != string.Empty)
            {
                // A fresh copy of the roster override controller is passed to the package loader
                // in a one-item list, then assigned to the model's Animator.
                RuntimeAnimatorController roster_animator = GameObject.Instantiate(ODBManager.Instance.RosterOverrideController);

                List<RuntimeAnimatorController> ctlrs = new List<RuntimeAnimatorController>();
                ctlrs.Add(roster_animator);

                ODBPackageInfo info = new ODBPackageInfo(ODBPackageType.ROSTER, wrestlerItem, -1, CharacterType.None, -1);

                if (LORNETIAResourceManager.Instance.LoadSSFromODB())
                {
                    yield return StartCoroutine(ODBManager.Instance.LoadODBPackageCo(ctlrs, info));
                }
                else
                {
                    ODBManager.Instance.LoadODBPackageFromResource(ctlrs, info);
                }

                if (roster_animator != null)
                {
                    Animator anim = wrestler_character.GetComponent<Animator>();
                    anim.runtimeAnimatorController = roster_animator;
                }
            }
        }
        else
        {
            UpdatePanelInfo(true);
        }

        // A missing camera aborts here, leaving the instantiated model inactive under the spawn
        // point.
        if (current_panel.panel_camera == null)
        {
            mPreviewModelInProcess = false;
            yield break;
        }

        if (wrestler_character == null)
        {
            mPreviewModelInProcess = false;
            yield break;
        }

        if (preview_script != null)
        {
            if (preview_script.introTween != null)
            {
                if (!preview_script.inMainMenu)
                {
                    preview_script.introTween.Play();
                }
            }
        }

        isSSPortraitReady = true;

        // The whole hierarchy is moved to the panel camera's layer so that camera renders it.
        SetLayerRecursively(wrestler_character, current_panel.panel_camera.layer);

        // With nothing on screen, the model is shown immediately. Otherwise it waits as the next
        // model until the exit transition swaps it in.
        if (current_ss_object == null)
        {
            // make it visible from the start
            wrestler_character.SetActive(true);
            current_ss_object = wrestler_character;
            current_body_scale = wrestler.SizeScale;

            // update text
            UpdatePanelInfo();

            if (enter_controller != null)
            {
                enter_controller.PlayWithCallback(new EventDelegate.Callback(this.EnterControllerCallback));
            }
            else
            {
                EnterControllerCallback();
            }
        }
        else
        {
            next_ss_object = wrestler_character;
            next_body_scale = wrestler.SizeScale;

            if (exit_controller != null)
            {
                exit_controller.PlayWithCallback(new EventDelegate.Callback(this.ExitControllerCallback));
            }
            else
            {
                ExitControllerCallback();
            }
            // The skin icon is faded out alongside the exit transition and deactivated when its
            // tween finishes.
            if (Singleton<UIManager>.Instance.DevSkin_Active && HideSkinIncludedTween != null && SkinIcon != null && SkinIcon.gameObject.activeInHierarchy)
            {
                HideSkinIncludedTween.PlayWithCallback(new EventDelegate.Callback(() =>
                {
                    SkinIcon.gameObject.SetActive(false); 
                }));
            }
        }

        mPreviewModelInProcess = false;
    }

    /// <summary>
    /// After 0.3 seconds, sets the animator's DisableCloth bool.
    /// </summary>
    private IEnumerator DisableClothAnimator(Animator anim)
    {
        yield return new WaitForSeconds(0.3f);
        anim.SetBool("DisableCloth", true);
    }

    /// <summary>
    /// Waits 0.6 seconds, then plays the enter tween. The countdown restarts when it finishes, or
    /// at once when there is no tween.
    /// </summary>
    public IEnumerator DelayedStart()
    {
        yield return new WaitForSeconds(0.6f);

        if (enter_controller != null)
        {
            enter_controller.PlayWithCallback(new EventDelegate.Callback(this.EnterControllerCallback));
        }
        else
        {
            EnterControllerCallback();
        }
    }

    /// <summary>
    /// Depth-first: each object is set before its children. Null objects and null children are
    /// skipped.
    /// </summary>
    private void SetLayerRecursively(GameObject obj, int newLayer)
    {
        if (null == obj)
        {
            return;
        }

        obj.layer = newLayer;

        foreach (Transform child in obj.transform)
        {
            if (null == child)
            {
                continue;
            }
            SetLayerRecursively(child.gameObject, newLayer);
        }
    }

    /// <summary>
    /// Pausing halts the countdown and disables cloth on the current model. Resuming restarts the
    /// countdown from now and re-enables cloth. current_ss_object must exist when this is called.
    /// </summary>
    public void PausePreview(bool flag)
    {
        pause_preview = flag;
        if (flag == false)
        {
            mStartTimer = Time.time;
        }
        ActivateClothObject(current_ss_object.transform, !flag);
    }

    /// <summary>
    /// Once the countdown passes preview_delay_timer, the flag is cleared so only one advance
    /// happens. The index wraps: with 3 entries, index 2 becomes 0. For example, a countdown
    /// started at time 100 with a delay of 10 advances on the first frame after 110. The flag stays
    /// off until EnterControllerCallback runs after the new entry's enter transition.
    /// </summary>
    private void UpdatePreviewTimer()
    {
        if (!mTimerFlag)
        {
            return;
        }
        if (pause_preview)
        {
            return;
        }
        if (!enabled)
        {
            return;
        }

        if (Time.time - mStartTimer > preview_delay_timer)
        {
            mTimerFlag = false;

            current_index++;

            if (current_index >= preview_list.Count)
            {
                current_index = 0;
            }

            if (!KFFLODManager.IsLowEndDevice() || !enable_low_res_sprites)
            {
                // The 3D path loads the next model first; the coroutine then starts the exit
                // transition itself.
                ProcessPreview3dModel(true);
            }
            else
            {
                if (exit_controller != null)
                {
                    exit_controller.PlayWithCallback(new EventDelegate.Callback(this.ExitControllerCallback));
                }
                else
                {
                    ExitControllerCallback();
                }
                if (Singleton<UIManager>.Instance.DevSkin_Active && HideSkinIncludedTween != null && SkinIcon != null && SkinIcon.gameObject.activeInHierarchy)
                {
                    HideSkinIncludedTween.PlayWithCallback(new EventDelegate.Callback(() =>
                    {
                        SkinIcon.gameObject.SetActive(false);
                    }));
                }
            }

        }
    }

    /// <summary>
    /// Ignored while any tutorial is active. Otherwise the entry's deeplink path is appended to the
    /// app's URI scheme and handed to the deep link manager.
    /// </summary>
    public void OnClickJump()
    {
        if (Singleton<TutorialController>.Instance.IsAnyTutorialActive())
        {
            return;
        }

        // Setup Button Jump
        if (ButtonLabel != null)
        {
            ButtonLabel.text = LORNETIALocalization.Get(preview_list[current_index].ButtonText);
        }

        Singleton<DeepLinkManager>.Instance.HandleOnDeepLinkRequested(new Uri("whiplash://" + preview_list[current_index].DeeplinkUri), true);
    }

    /// <summary>
    /// Waits the given seconds, then enables or disables cloth under the target.
    /// </summary>
    public IEnumerator ActivateDelayedClothCoroutine(Transform target, bool flag, float delay)
    {
        yield return new WaitForSeconds(delay);
        ActivateClothObject(target, flag);
    }

    public void ActivateClothObject(Transform parent, bool flag)
    {
        // Passing true includes cloths on inactive children.
        var cloths = parent.GetComponentsInChildren<Cloth>(true);
        foreach (var cloth in cloths)
        {
            cloth.enabled = flag;
        }
    }

    /// <summary>
    /// Nothing runs until any preload is done. Init runs once, on the first frame where preview
    /// data exists. After that, a model whose scale is exactly zero gets its body scale back, and
    /// the countdown is checked.
    /// </summary>
    void Update()
    {
        var loadScreen = Singleton<LoadingScreenController>.HasInstance ? Singleton<LoadingScreenController>.Instance : null;
        if (loadScreen != null)
        {
            if (!loadScreen.IsPreloadDone())
            {
                return;
            }
        }

        if (!mDataLoaded && DataManager<SSPreviewDataManager, SSPreviewData>.Instance.GetDataCount() > 0)
        {
            mDataLoaded = true;
            Init();
        }

        if (current_ss_object != null)
        {
            if (current_ss_object.transform.localScale == Vector3.zero)
            {
                current_ss_object.transform.localScale = new Vector3(current_body_scale, current_body_scale, current_body_scale);
            }
        }

        UpdatePreviewTimer();
    }

    /// <summary>
    /// Stops the countdown, hides the current model, blanks the panel and stops and ends the exit
    /// tween. OnEnable uses it before rebuilding the list.
    /// </summary>
    private void ResetPreview()
    {
        mTimerFlag = false;

        if (current_ss_object != null)
        {
            current_ss_object.SetActive(false);
        }

        InitPanelInfo();

        if (exit_controller != null)
        {
            exit_controller.StopAndReset();
            exit_controller.End();
        }
    }

    /// <summary>
    /// Cloth simulation and the actor group are turned off while the panel is disabled.
    /// </summary>
    void OnDisable()
    {
        if(current_ss_object != null) ActivateClothObject(current_ss_object.transform, false);
        if (actor_group_obj != null) actor_group_obj.SetActive(false);
    }

    /// <summary>
    /// If no load is in progress, the countdown restarts from now, so time spent disabled does not
    /// count. If the tutorial finished while disabled, tutorial mode ends and the preview is reset
    /// and rebuilt from the timed sets.
    /// </summary>
    void OnEnable()
    {
        if (mPreviewModelInProcess)
        {
            mStartTimer = 0;
        }
        else
        {
            mStartTimer = Time.time;
        }

        if (TutorialMode && Singleton<TutorialController>.Instance.IsFTUEComplete())
        {
            TutorialMode = false;
            
            ResetPreview();
            Init();
        }

        if (current_ss_object != null) ActivateClothObject(current_ss_object.transform, true);
        if (actor_group_obj != null) actor_group_obj.SetActive(true);
    }

    /// <summary>
    /// Does nothing until UpdatePanelInfo has built a wrestler. Otherwise it queues the poster
    /// detail screen for that wrestler.
    /// </summary>
    public void OnClickPoster()
    {
        if (currentPosterWrestler == null) return;

        UIScreen.ScreenInfo info2 = new UIScreen.ScreenInfo();
        info2.Add("wrestler", currentPosterWrestler);
        info2.Add("showDetails", true);
        info2.Add("showCurrent", true);
        Singleton<UIManager>.Instance.QueuePush("frontEnd_poster_detail", info2);
    }

    /// <summary>
    /// A list of entries with a parallel list of skins, one per entry, where null means no skin.
    /// Adds must go through AddSSPreview to keep the indexes aligned. Clear hides the base method
    /// with new, so it only clears both lists when called through this type.
    /// </summary>
    public class SSPreviewList : List<SSPreviewData>
    {
        private List<SkinData> skins = new List<SkinData>();

        /// <summary>
        /// Looks up a loot skin only when dev skins are active; otherwise the entry gets a null
        /// skin.
        /// </summary>
        public void AddSSPreviewWithSkinInLoot(SSPreviewData ssPreview)
        {
            SkinData skin = null;
            if (Singleton<UIManager>.Instance.DevSkin_Active)
            {
                skin = FindSkinInLoot(ssPreview);
            }
            AddSSPreview(ssPreview, skin);
        }

        public void AddSSPreview(SSPreviewData ssPreview, SkinData skin = null)
        {
            Add(ssPreview);
            skins.Add(skin);
        }

        public new void Clear()
        {
            base.Clear();
            skins.Clear();
        }

        /// <summary>
        /// An out-of-range index returns null, just as an entry without a skin does.
        /// </summary>
        public SkinData GetSkin(int index)
        {
            if (index < 0 || Count <= index)
            {
                return null;
            }
            return skins[index];
        }

        /// <summary>
        /// Parses the entry's deeplink with the app's scheme and takes the second path segment as a
        /// gacha event ID. For example, a deeplink of "shop/E1" gives the local path "/E1", so the
        /// parts are "" and "E1", and "E1" is the ID. It returns the first reward skin for the
        /// entry's character group, or null.
        /// </summary>
        private static SkinData FindSkinInLoot(SSPreviewData data)
        {
            Uri uri = new Uri("whiplash://" + data.DeeplinkUri);
            string path = uri.LocalPath;
            string[] parts = path.Split('/');
            if (parts.Length <= 1)
            {
                return null;
            }

            string gacha_id = parts[1];
            GachaEventData gacha_event = DataManager<GachaEventDataManager, GachaEventData>.Instance.GetData(gacha_id);
            if (gacha_event == null)
            {
                return null;
            }

            RewardEntry[] rewards = gacha_event.WeightTable.AllPossibleRewards;
            foreach (RewardEntry reward in rewards)
            {
                if (reward.ItemRewarded.Skin != null && reward.ItemRewarded.Skin.SSGroupID == data.WrestlerGroupID)
                {
                    return reward.ItemRewarded.Skin;
                }
            }

            return null;
        }
    }

    /// <summary>
    /// Holds a loaded resource handed from LoadResourceCallback back to the coroutine.
    /// </summary>
    private class LoadResourceCallbackParam
    {
        public object loadedResource;
    }
}
