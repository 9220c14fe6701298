/*
 * A Unity screen where the player browses a wrestler's skins, equips one, and sees the boosts
 * earned by owning more skins. PushRoutine reads the wrestler from the screen info and records the
 * equipped visual's ID. It then builds the owned-count label, the skin tiles and the boost tiles,
 * and may queue an unlock presentation. Tile clicks go through OnSkinSelected to a multiplayer
 * SetSkin request whose success callback moves the recorded ID. Purchases go through the unlock
 * presentation, and OnPresentationFinished refreshes the lists when that screen pops. Popping this
 * screen re-equips the recorded visual if the equipped one differs.
 */
using System;
using System.Collections;
using System.Collections.Generic;
using System.Linq;
using LORNETIA;
using MisaFen;
using Multiplayer;
using UnityEngine;
using UnityEngine.UI;
using TMPro;

/// <summary>
/// Each frame, Update resizes the boost list to fit its content. The boost list auto-hides after
/// showBoostDuration seconds when it is shown automatically.
/// </summary>
public class RosterSkinSelectController : UIScreen
{

	

	[Header("Roster Skin Select")]
	[SerializeField] private LORNETIATextMeshProUGUI skinsOwned;
	[SerializeField] private LORNETIATextMeshProUGUI currentEquippedSkinName;

	[SerializeField] private GameObject skinInfoTarget;
	[SerializeField] private UIToolTipController.Config skinInfoConfig;

    [Space]
    [SerializeField] private Transform skinTileContainer;
    [SerializeField] private GameObject skinTileTemplate;

    [Header("Skin Boost")]
	[SerializeField] private float showBoostDuration = 2f;
    [SerializeField] private Button skinBoostButton;
    [SerializeField] private LORNETIATextMeshProUGUI skinBoostButtonLabel;

    [SerializeField] private GameObject skinBoostScrollView;
    [SerializeField] private Transform skinBoostContainer;
    [SerializeField] private GameObject skinBoostTemplate;
    
    [SerializeField] private UIToolTipController.Config noBoostsConfig;

    // Move the Boost List Up and Down Tweens
    [SerializeField] private UITweenController showBoostListTween;
    [SerializeField] private UITweenController hideBoostListTween;

    [SerializeField] public UITweenController HideInfoTween;
    [SerializeField] public UITweenController ShowInfoTween;
    [SerializeField] private UITweenController ShowViewModeTween;
    [SerializeField] private UITweenController HideViewModeTween;
    [SerializeField] private UITweenController HideViewModeButtonTween;

    [HideInInspector] public bool mShowInfoUI = true;

    private WrestlerItem currentWrestler;
    private string       originalSkinVisualID; // Non-empty implies that the original and the currently equiped skin visual does not match
    private RosterSkinSelectTileScript[]      skinSelectTiles;

    private RosterSkinSelectBoostTileScript[] skinBoostTiles;
    private Coroutine hideBoostCoroutine;

    /// <summary>
    /// Backing field for lastClickedSkinSelectTile; set it only through the property so the
    /// selection flags and the label stay in step.
    /// </summary>
    private RosterSkinSelectTileScript _lastClickedSkinSelectTile;

    /// <summary>
    /// Upper limit for the boost scroll view's content height; UpdateBoostListScrollHeight adds 45
    /// on top of it.
    /// </summary>
    private float maxBoostListHeight = 460f;

    /// <summary>
    /// The next two fields carry state from TryStartUnlockSequence to OnPresentationFinished, which
    /// runs after the presentation screen pops.
    /// </summary>
    private bool selectAfterUnlock = false;
    private string[] unlockSkinIDs;

    private RosterSkinSelectTileScript lastClickedSkinSelectTile
    {
        get => _lastClickedSkinSelectTile;
        // Assigning a tile deselects the previous one, marks the new one selected and rewrites the
        // label with its localized skin name in place of <gear_name>. Assigning null only
        // deselects and leaves the label as it was. Reassigning the same tile does nothing.
        set
        {
            if (_lastClickedSkinSelectTile == value) return;
            
            if (_lastClickedSkinSelectTile != null)
                _lastClickedSkinSelectTile.isSelected = false;
            
            _lastClickedSkinSelectTile = value;
            
            if (_lastClickedSkinSelectTile != null)
            {
                _lastClickedSkinSelectTile.isSelected = true;
                currentEquippedSkinName.text = LORNETIALocalization.Get("!!SKINS_CURRENT").Replace("<gear_name>", LORNETIALocalization.Get(_lastClickedSkinSelectTile.skinVisual.SkinName));
            }
        }
    }

    public override void Setup()
    {
        skinTileTemplate.SetActive(false);
        skinBoostTemplate.SetActive(false);
    }

    private void Update()
    {
		UpdateBoostListScrollHeight();
    }
    
    public override IEnumerator PushRoutine(ScreenInfo info)
    {
        // currentWrestler must be set before the populate calls below, since they all read it.
        currentWrestler = info.Get<WrestlerItem>("wrestler");
        originalSkinVisualID = currentWrestler.EquipedSkinVisual.ID;
        
        PopulateSkinOwned(currentWrestler);
        PopulateSkinSelectScroller(currentWrestler);
        
        PopulateSkinBoostScroller(currentWrestler);
        skinBoostButtonLabel.text = LORNETIALocalization.Get("!!SKINS_VIEW_BOOSTS");

        // This runs before the boost list is shown so its result decides the case: if a
        // presentation was queued, the list is not auto-shown now.
        bool unlockTriggered = TryStartUnlockSequence(isAutoUnlock: true);
        
		if (skinBoostTiles != null && skinBoostTiles.Length > 0) {
			skinBoostButton.interactable = true;
			// Auto-showing starts the HideBoost timer, so the list closes by itself after
			// showBoostDuration.
			ShowSkinBoosts(isShown: !unlockTriggered, autoShowing: true);
		}
		else {
			skinBoostButton.interactable = false;
		}

        return base.PushRoutine(info);
    }

    public override IEnumerator PopRoutine()
    {
        RestoreSkinToOriginal();
        
        return base.PopRoutine();
    }
    
    public override void Back()
    {
        OnClickBack();
    }

    public void OnClickBack()
    {
        // While the info UI is hidden, Back first brings it back instead of closing the screen.
        if (!mShowInfoUI) {
            OnClickViewMode();
        }
        else {
            HideViewModeButtonTween.Play();

            CloseScreen(); 
        }
    }

    private bool TryStartUnlockSequence(bool slectUnlockedSkin = false, bool isAutoUnlock = false)
    {
        // Returns false when there are no pending unlocks and does not subscribe in that case.
        // Otherwise it subscribes OnPresentationFinished and queues the presentation screen with
        // the IDs and the auto flag.
        unlockSkinIDs = Singleton<NewSkinsStackManager>.Instance.GetSkinIDsForUnlockPresentation(currentWrestler.Form.SSGroup.ID);

        if (unlockSkinIDs.Length <= 0)
        {
            return false;
        }
        
        selectAfterUnlock = slectUnlockedSkin;
        Singleton<UIManager>.Instance.onScreenPopped += OnPresentationFinished;

        var info = new ScreenInfo();
        info.Add("skinIDs", unlockSkinIDs);
        info.Add("isAuto", isAutoUnlock);
        Singleton<UIManager>.Instance.QueuePush("frontEnd_skin_unlock_presentation", info);
        return true;
    }

    /// <summary>
    /// Pops of other screens are ignored and leave the handler subscribed; it unsubscribes itself
    /// only when the presentation screen pops.
    /// </summary>
    private void OnPresentationFinished(UIScreen screen)
    {
        if (screen is SkinUnlockPresentationController)
        {
            Singleton<UIManager>.Instance.onScreenPopped -= OnPresentationFinished;
            
            PopulateSkinOwned(currentWrestler);

            // Counting active boosts before and after rebuilding the list shows whether the unlock
            // activated a new boost. For example, 1 active before and 2 after auto-shows the list.
            var beforeActiveBoostCount = GetActiveSkinBoostInDisplay();
            PopulateSkinBoostScroller(currentWrestler);
            var afterActiveBoostCount = GetActiveSkinBoostInDisplay();

            if (beforeActiveBoostCount != afterActiveBoostCount)
            {
                ShowSkinBoosts(true, autoShowing: true);
            }
            
            // Only the first unlocked ID is selected. If its visual is already equipped, the
            // request is sent directly. Otherwise the matching tile's click runs the usual path,
            // and a visual with no tile is skipped.
            if (selectAfterUnlock && unlockSkinIDs.Length > 0)
            {
                var newSkinID = unlockSkinIDs[0];
                var newSkinVisual = DataManager<SkinDataManager, SkinData>.Instance
                    .GetData(unlockSkinIDs[0])
                    .SkinVisual;

                if (newSkinVisual == currentWrestler.EquipedSkinVisual)
                {
                    SetSkin(newSkinID);
                }
                else
                {
                    var matchingTile = skinSelectTiles.Find(m => m.skinVisual == newSkinVisual);
                    if (matchingTile != null)
                        matchingTile.OnClick();
                }

                // If a skin modal is open, pop back to this screen so the new selection is
                // visible.
                if (Singleton<UIManager>.Instance.GetScreen<SkinModalController>() != null)
                {
                    Singleton<UIManager>.Instance.QueuePopToScreen<RosterSkinSelectController>();
                }
            }
        }
    }

    // ==============================================
    // Skin Owned
    // ==============================================

    private void PopulateSkinOwned(WrestlerItem wrestler)
    {
        var ownedSkins = DataManager<SkinDataManager, SkinData>.Instance.FindAll(wrestler.Form.SSGroup.ID);
        // Both counts add one. For example, 2 acquired IDs and 5 skin records give "3/6".
        skinsOwned.text = (wrestler.acquiredSkinIDs.Length+1) + "/" + (ownedSkins.Count+1);
    }

    private void PopulateSkinSelectScroller(WrestlerItem wrestler)
    {
        // The selection is cleared before the old tiles are destroyed, so the property setter
        // never touches a destroyed tile.
        if (skinSelectTiles != null)
        {
            lastClickedSkinSelectTile = null;

            foreach (var slot in skinSelectTiles)
            {
                Destroy(slot.gameObject);
            }

            skinSelectTiles = null;
        }

        var ssgroup = wrestler.Form.SSGroup;
        var visuals = ssgroup.SkinVisuals;

        skinSelectTiles = new RosterSkinSelectTileScript[visuals.Count];

        //Sort visuals using Skin's data source.
        visuals.Sort(SkinDataManager.SortByDisplayOrder);

        var tileIndex = 0;
        foreach (var visual in visuals)
        {
            var newTile = skinTileContainer.InstantiateAsChild(skinTileTemplate);
            newTile.SetActive(true);

            var controller = newTile.GetComponent<RosterSkinSelectTileScript>();
            controller.Populate(
                wrestler,
                visual,
                OnSkinSelected,
                OnSkinPurchased
            );
            
            // The equipped visual's tile becomes the selected one, which also sets the
            // current-skin label.
            if (wrestler.EquipedSkinVisual == visual) {
                lastClickedSkinSelectTile = controller;

            } else {
                controller.isSelected = false;
            }

            skinSelectTiles[tileIndex++] = controller;
        }
    }

    //When you select or purchased a skin
    private void OnSkinSelected(RosterSkinSelectTileScript tileClicked)
    {
        // The tile is marked selected at once, before the server answers.
        lastClickedSkinSelectTile = tileClicked;

        // if we are trying to change to the default visual we simply send null
        if (currentWrestler.IsEquipedSkinVisualDefault()) {
            SetSkin(null);

        } else {
            var skin = DataManager<SkinDataManager, SkinData>.Instance.Find(tileClicked.skinVisual);

            if (skin != null) {
                // If the player bought a skin, then they have already seen the skin, so remove it from the new skin stack.

                Singleton<NewSkinsStackManager>.Instance.Remove(skin.ID);

                SetSkin(skin.ID);
            }
        }
    }

    private void SetSkin(string skinID)
    {
        var op = Multiplayer.Multiplayer.SetSkin(Singleton<SessionManager>.Instance.theSession, currentWrestler.Form.ID, skinID, SetSkinCallback);
        // The block on the SET_SKIN message is registered before Execute, so it is already in
        // place when the reply arrives.
        Singleton<ICMultiplayer>.Instance.BlockTillMessage(ICMPMessageType.SET_SKIN, null, op);
        op.Execute();
    }

    private void OnSkinPurchased(RosterSkinSelectTileScript tileClicked)
    {
        // The boost list is hidden before the unlock presentation, which then selects the new skin
        // once it closes.
        ShowSkinBoosts(false);
        TryStartUnlockSequence(slectUnlockedSkin: true);
    }

    private void SetSkinCallback(bool success, Dictionary<string, object> dict)
    {
        // Only on success does the recorded ID follow the equipped visual, so popping later keeps
        // it. On failure the old ID stays, and RestoreSkinToOriginal reverts to it.
        if (success)
        {
            originalSkinVisualID = currentWrestler.EquipedSkinVisual.ID;
        }
    }

    // ==============================================
    // Information Tool Tips
    // ==============================================

    public void OnClickInfo()
    {
		Singleton<UIToolTipController>.Instance.Show(skinInfoTarget, skinInfoConfig, LORNETIALocalization.Get("!!SKINS_INFO"));
    }

    // ==============================================
    // Skin Boost
    // ==============================================

    private int GetActiveSkinBoostInDisplay()
    {
        int activeCount = 0;
        // Requires skinBoostTiles to be built; PushRoutine always does that first.
        foreach (var boost in skinBoostTiles)
        {
            if (boost.isActive)
            {
                activeCount++;
            }
        }
        return activeCount;
    }

    private void PopulateSkinBoostScroller(WrestlerItem wrestler)
    {
        if (skinBoostTiles != null) {
            foreach (var boost in skinBoostTiles) {
                Destroy(boost.gameObject);
            }

            skinBoostTiles = null;
        }

        var boosts = DataManager<SkinBoostsDataManager, SkinBoostsData>.Instance.GetBoostsOfGivenBoostGroupID(wrestler.Form.SSGroup.SkinBoostGroupID);
        skinBoostTiles = new RosterSkinSelectBoostTileScript[boosts.Count];

        var ownedSkins = wrestler.acquiredSkinIDs.Length;
        var boostIndex = 0;

        foreach (var boost in boosts)
        {
            var newBoost = skinBoostContainer.InstantiateAsChild(skinBoostTemplate);
            newBoost.SetActive(true);

            var controller = newBoost.GetComponent<RosterSkinSelectBoostTileScript>();
            var boostData = DataManager<BoostDataManager, BoostData>.Instance.GetData(boost.BoostID);
            // Passes acquired skins plus one, matching the owned label, and flags the final tile.
            // For example, with 3 boosts only the tile at index 2 gets true.
            controller.Populate(boostData, ownedSkins + 1, boost.SkinCount, boostIndex + 1 == boosts.Count);

            skinBoostTiles[boostIndex++] = controller;
        }
    }

	//OnClick of Boost list button
    public void OnClickBoosts()
    {
		// Toggles based on whether the scroll view is currently active.
		ShowSkinBoosts(!skinBoostScrollView.activeInHierarchy);
    }

    public void OnClickNoBoosts()
    {
		// The tooltip appears only when the button is disabled, meaning there are no boosts.
		if (skinBoostButton.IsInteractable())
			return;

        Singleton<UIToolTipController>.Instance.Show(skinBoostButton.gameObject, noBoostsConfig, LORNETIALocalization.Get("!!SKIN_NO_BOOSTS"));
    }

    public void ShowSkinBoosts(bool isShown, bool autoShowing = false)
    {
        // Any pending auto-hide is cancelled first so it cannot undo this call later.
        if (hideBoostCoroutine != null)
        {
            StopCoroutine(hideBoostCoroutine);
            hideBoostCoroutine = null;
        }
        
        // The tweens play only when the requested state differs from the container's active state.
        // A repeated call changes nothing.
        if (isShown && !skinBoostContainer.gameObject.activeInHierarchy)
        {
            skinBoostButtonLabel.text = LORNETIALocalization.Get("!!SKINS_HIDE_BOOSTS");
            
            if (autoShowing)
                hideBoostCoroutine = StartCoroutine(HideBoost());
            
            showBoostListTween.Play();
        }
        else if (!isShown && skinBoostContainer.gameObject.activeInHierarchy)
        {
            skinBoostButtonLabel.text = LORNETIALocalization.Get("!!SKINS_VIEW_BOOSTS");

            hideBoostListTween.Play();
        }
    }

    // ==============================================
    // Toggle UI On-Off
    // ==============================================

    public void OnClickViewMode()
    {
        // OnClickBack reads this flag to choose between restoring the UI and closing.
        mShowInfoUI = !mShowInfoUI;

        if (mShowInfoUI) {
            // Show Info UI
            ShowInfoTween.Play();
            HideViewModeTween.Play();
        }
        else {
            // Hide Info UI
            HideInfoTween.Play();
            ShowViewModeTween.Play();
        }
    }

    private IEnumerator HideBoost()
    {
        // Started only by auto-showing, and stopped by the next ShowSkinBoosts call.
        yield return new WaitForSeconds(showBoostDuration);
        
        ShowSkinBoosts(false);
    }

    private void RestoreSkinToOriginal()
    {
        // Re-equips locally through the wrestler item; no SetSkin message is sent here.
        if (originalSkinVisualID != currentWrestler.EquipedSkinVisual.ID)
        {
            currentWrestler.EquipSkin(originalSkinVisualID);
        }
    }

    private void UpdateBoostListScrollHeight()
    {
        var content = skinBoostScrollView.GetComponent<ScrollRect>().content;

        // The scroll view is sized to its content plus 45 and capped at maxBoostListHeight plus
        // 45. For example, content 300 tall gives 345, and content 600 tall gives 505.
        float rectHeight = content.GetHeight();

        if (rectHeight < maxBoostListHeight) {
            skinBoostScrollView.GetComponent<RectTransform>().SetHeight(rectHeight + 45);
        }
        else {
            skinBoostScrollView.GetComponent<RectTransform>().SetHeight(maxBoostListHeight + 45);
        }
    }
}
