/*
 * Lets the player choose how many units of one XP currency to spend. The used amount is always
 * clamped between zero and the owned amount, and every change redraws the counter and buttons.
 * XPValue is the per-unit XP (computed once when the currency is set) times the used amount.
 * onChanged fires only from the plus and minus clicks.
 */
using System;
using MisaFen;
using TMPro;
using UnityEngine;

public class RosterSuperstarXPSpinner : MonoBehaviour
{
    #region Unity Editor Variables
    [SerializeField] private GameObject buttonPlus;
    [SerializeField] private GameObject buttonMinus;
    [SerializeField] private LORNETIATextMeshProUGUI xpCurrencyCounter;
    [SerializeField] private Transform itemTileParent;
    [SerializeField] private UIToolTipController.Config tooltipCnfig;
    [SerializeField] private UITweenController onUseTween;
    public UITweenController OnUseTween { get { return onUseTween; } }
    [SerializeField] private UITweenController resetTween;
    [SerializeField] private CanvasGroup canvas;
    #endregion

    private CurrencyData _currency;

    public CurrencyData currency
    {
        get{ return _currency; }
        private set
        {
            _currency = value;
            // XP worth of a single unit, so XPValue can be a simple multiplication.
            currencyXPValue = JaegerXPCurrencyValuesDataManager.Instance.CalcXPValue( currency, 1 );
        }
    }

    public int currencyXPValue { get; private set; }

    private int _usedAmount;
    private int _ownedAmount;
    private Action<RosterSuperstarXPSpinner> onChanged;

    public int usedAmount
    {
        get{ return _usedAmount; }

        set
        {
            // Clamped to the range 0 to ownedAmount. Example: with 5 owned, assigning 8 stores 5.
            _usedAmount = Mathf.Clamp( value, 0, ownedAmount );
            RefreshUI();
        }
    }

    public int ownedAmount
    {
        get{ return _ownedAmount; }

        private set
        {
            _ownedAmount = value;
            // Re-clamps the used amount when ownership drops. Example: 4 used and owned falls to 2
            // gives 2 used.
            _usedAmount = Mathf.Clamp( _usedAmount, 0, ownedAmount );
            RefreshUI();
        }
    }

    /// <summary>
    /// Example: 10 XP per unit and 3 used give 30.
    /// </summary>
    public int XPValue { get { return currencyXPValue * usedAmount; } }

    /// <summary>
    /// The used count is reset through the field, without a redraw. RefreshOwnedAmount then
    /// triggers the single refresh. Each call creates another item tile under itemTileParent.
    /// </summary>
    public void Populate( CurrencyData currency, Action<RosterSuperstarXPSpinner> onChanged = null )
    {
        this.currency = currency;
        this.onChanged = onChanged;

        var item = new InventoryItem( currency );
        var itemTile = ItemTileScript.CreateItemTile( itemTileParent );
        itemTile.Populate( item, ItemNumberOrientation.None, 0, OnClickItem );

        _usedAmount = 0;

        RefreshOwnedAmount();
    }

    public void RefreshOwnedAmount()
    {
        ownedAmount = PlayerInfoScript.Instance.SaveData.ResourcesData.GetCurrencyAmount( currency.ID );
    }

    private void RefreshUI()
    {
        // Plus shows only while more units can be added, and minus only while some are used. The
        // group fades to 0.35 alpha when none are owned.
        buttonPlus.SetActive( _ownedAmount > 0 && _usedAmount < ownedAmount );
        buttonMinus.SetActive( _ownedAmount > 0 && _usedAmount > 0 );

        xpCurrencyCounter.text = string.Format( "{0}/{1}", usedAmount, ownedAmount );
        canvas.alpha = ownedAmount > 0 ? 1.0f : 0.35f;

        resetTween.Play();
    }

    public void OnClickPlus()
    {
        // At the cap, a tooltip appears on the plus button instead of a change.
        if ( usedAmount < ownedAmount )
        {
            usedAmount += 1;
            if ( onChanged != null )
            {
                onChanged( this );
            }
        }
        else
        {
            var reason = "LOC: explaining limiting factor here";
            Singleton<UIToolTipController>.Instance.Show( buttonPlus, tooltipCnfig, reason );
        }
    }

    public void OnClickMinus()
    {
        if ( usedAmount > 0 )
        {
            usedAmount -= 1;
            if ( onChanged != null )
            {
                onChanged( this );
            }
        }
    }

    public void OnClickItem( GameObject gameObject )
    {
        var screenInfo = new UIScreen.ScreenInfo();
        var inventoryItems = new System.Collections.Generic.List<RewardEntry>();
        // Lists every currency in the XP currency database and marks this spinner's currency as
        // the target of the find-item screen.
        foreach ( var curr in JaegerXPCurrencyValuesDataManager.Instance.GetDatabase() )
        {
            var item = new InventoryItem( curr.CurrencyID );
            var info = new RewardEntry( item );
            inventoryItems.Add( info );
        }

        screenInfo.Add( "target_currencyList", inventoryItems );
        screenInfo.Add( "target_currency", new RewardEntry( currency.ID, null ) );
        Singleton<UIManager>.Instance.QueuePush( "frontEnd_find_item", screenInfo );
    }
}
