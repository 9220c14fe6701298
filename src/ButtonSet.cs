using System;
using TMPro;
using UnityEngine;
using UnityEngine.UI;

/// <summary>
/// One loot purchase button of the gacha details screen with its labels, and what pressing it buys:
/// GachaPackCount packs for Cost of Currency (or with a token when UseToken). GachaPullOption
/// (1..3) picks which pull option of the event it shows.
/// </summary>
[Serializable]
public class ButtonSet
{
    public GameObject ButtonParent;
    public LORNETIATextMeshProUGUI purchaseLabel;
    public LORNETIATextMeshProUGUI CostLabel;
    public LORNETIATextMeshProUGUI CountLabel;
    public Image CurrencyIcon;
    public GameObject PercentOffParent;
    public LORNETIATextMeshProUGUI PercentOffLabel;
    public int GachaPullOption;

    [NonSerialized]
    public CurrencyData Currency;
    [NonSerialized]
    public int Cost;
    [NonSerialized]
    public int GachaPackCount = -1;
    [NonSerialized]
    public bool UseToken;
}
