/*
 * Shows the credits popup as an auto-scrolling list. Setup reads the credits database into a
 * static list. PushRoutine caches the scroll viewport's RectTransform and then builds the tile
 * data, which needs that viewport height. Update advances the scroller every frame and jumps back
 * to the top once it can move no further. Each tile data object carries a populate callback, which
 * is removed whenever the list is rebuilt or the screen is destroyed.
 */
using System.Collections;
using System.Collections.Generic;
using UnityEngine.UI;
using UnityEngine;
using MisaFen;
using UnityEngine.Events;
using EnhancedUI.EnhancedScroller;

public class CreditsScreen : PopupContentScreen {


    [Header("Credits")]
    public float scrollSpeed = 100;
    public ScrollRect scrollRect;
    public ScrollerController scrollerController;

    private RectTransform scrollRectTransform;

    


    public override void Setup() {
        LoadCreditsList();
    }


    public override IEnumerator PushRoutine( ScreenInfo info ) {
        if (scrollRect != null)
            scrollRectTransform = (RectTransform)scrollRect.GetComponent( typeof( RectTransform ) );

        PopulateList();

        if (popupFrame != null)
            SetTitle( "!!CREDITS_BUTTON" );

        return base.PushRoutine( info );
    }

    public override IEnumerator PopRoutine() {
        return base.PopRoutine();
    }


    private void OnDestroy() {
        ClearCreditsTileList();
    }

    public void Update() {
        // Before the first push the list is empty, so nothing scrolls.
        if (creditsTileList.Count == 0)
            return;

        // The step scales with frame time: at scrollSpeed 100 and 60 frames per second, each frame
        // moves about 1.67 units.
        float amount = scrollSpeed * Time.deltaTime;

        float newPos =  scrollerController.myScroller.ScrollPosition + amount;
        scrollerController.myScroller.ScrollPosition = newPos;

        // If the scroller did not accept the new position, the end has been reached, so it wraps
        // to 0. A zero or negative speed never wraps.
        if (amount > 0 && scrollerController.myScroller.ScrollPosition != newPos) {
            scrollerController.myScroller.ScrollPosition = 0;
        }
    }

    #region Load and set data
    private bool LoadCreditsList() {
        creditsList = CreditsDataManager.Instance.GetDatabase();
        return true;
    }


    private List<CreditsTileData> creditsTileList = new List<CreditsTileData>();



    private void PopulateList() {
        ClearCreditsTileList();

        // This gap between cells adds to each tile's own line spacing.
        scrollerController.myScroller.spacing = 20;

        CreditsTileData creditsTileData = new CreditsTileData();
        creditsTileData.text = string.Empty;
        // A blank tile as tall as the viewport pads the start, so the credits first appear from
        // the bottom edge. The matching tile at the end lets the last credit leave the screen
        // before the wrap. This needs scrollRect assigned, since the height comes from its
        // RectTransform.
        creditsTileData.linespacing = scrollRectTransform.rect.height;
        creditsTileData.DataPopulateCallback += CreditsTileDataPopulateCallback;
        creditsTileList.Add(creditsTileData);


        foreach (CreditsData cd in creditsList) {
            creditsTileData = new CreditsTileData();
            creditsTileData.DataPopulateCallback += CreditsTileDataPopulateCallback;
            creditsTileList.Add(creditsTileData);

            creditsTileData.text = cd.Credit;
            creditsTileData.fontsize = cd.FontSize;
            creditsTileData.color = cd.TextColor;
            creditsTileData.outlineColor = cd.OutlineColor;
            // Credit rows get 10 units of space on top of their font size, so a size-30 line is 40
            // tall.
            creditsTileData.linespacing = 10;
        }
        
        creditsTileData = new CreditsTileData();
        creditsTileData.text = string.Empty;
        creditsTileData.linespacing = scrollRectTransform.rect.height;
        creditsTileData.DataPopulateCallback += CreditsTileDataPopulateCallback;
        creditsTileList.Add(creditsTileData);
        scrollerController.SetData(creditsTileList.ToArray());
        scrollerController.Reset();
    }

    private void ClearCreditsTileList() {
        foreach (var tile in creditsTileList) {
            // Unsubscribing before clearing keeps old tile data from calling back into this
            // screen.
            tile.DataPopulateCallback -= CreditsTileDataPopulateCallback;
        }
        creditsTileList.Clear();
    }


    #endregion

    /// <summary>
    /// Because this list is static, every instance shares the last loaded database list.
    /// </summary>
    static List<CreditsData> creditsList = new List<CreditsData>();

    #region CreditTile Populate

    private void CreditsTileDataPopulateCallback(EnhancedScrollerCellView cellview, ScrollerDataBase data, GameObject go) {
        // Cells without a CreditsListItem are left unpopulated.
        var script = go.GetComponent<CreditsListItem>();
        if(script != null)
            script.Populate(data as CreditsTileData);
    }
    #endregion
}
