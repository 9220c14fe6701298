/*
 * Drives a roster section header from a RosterInventorySection. Populate sets the title, resets
 * the layout height and, by section type, chooses the portrait, the stack bubble count and the
 * info button state. OnTapInfo reads the cell stored by Populate, so Populate must run first, and
 * it acts only for Link and Boost sections. A Link tap is forwarded to category tiles under the
 * roster scroller whose tooltipID matches. A Boost tap shows a localized tooltip together with the
 * section's end time.
 */
using UnityEngine;
using UnityEngine.UI;
using TMPro;
using MisaFen;

public class RosterInventorySectionScript : MonoBehaviour
{
    [SerializeField]
    private Button info_Btn;

    [SerializeField]
    private UIButtonScale info_BtnScale;

    [SerializeField]
    private UIToolTipController.Config toolTipConfig;

    [SerializeField]
    private GameObject toolTipRoot;

    /// <summary>
    /// Text for the Section Title
    /// </summary>
    public LORNETIATextMeshProUGUI titleText;

    /// <summary>
    /// Unused Text for the Section Count
    /// </summary>
    public LORNETIATextMeshProUGUI amountText;

    /// <summary>
    /// Uses the sprite from a BaseItem to show which Wrestler this section is grouped by
    /// </summary>
    public Image WrestlerImage;

    public Image SectionImage;

    public GameObject infoButtonObj;

    [SerializeField]
    private float BasePreferredHeight = 36f;

    [SerializeField]
    private StackBubbleSpawner stackSpawner;

    RosterInventorySection cell;
    public string Desc;
    /// <summary>
    /// Populate UI Elements
    /// </summary>
    public void Populate(RosterInventorySection _cell)
    {
        cell = _cell;

        // Set Title
        string titleString = string.Empty;
        // Section and Boost headers show the bare title. Every other type appends the count and
        // moves each '&' to a new indented line; for example, Title "A&B" with Count 3 becomes
        // "A\n    & B (3)".
        switch (cell.Section)
        {
            case RosterInventorySection.sectionType.Section:
            case RosterInventorySection.sectionType.Boost:
                titleString = _cell.Title;
                break;
            default:
                titleString = _cell.Title + " (" + _cell.Count + ")";
                titleString = titleString.Replace("&", "\n    & ");
                break;
        }
        titleText.text = titleString;

        Desc = string.Empty;
        if(!string.IsNullOrEmpty(_cell.HeaderDescription))
        {            
            Desc = _cell.HeaderDescription;
        }


        // Height is reset to BasePreferredHeight, 36 by default, on every populate.
        LayoutElement layout = gameObject.GetComponent<LayoutElement>();
        if(layout != null)
        {
            layout.preferredHeight = BasePreferredHeight;
        }

        // The portrait is switched on first, then hidden below for every type except Link.
        if (WrestlerImage != null)
        {
            WrestlerImage.gameObject.SetActive(true);
        }

        // Only Link and Boost sections end up with a visible, interactable and scaling info
        // button.
        bool hasInfoObj = false;
        // Set Section Status and Icon
        switch (_cell.Section)
        {
            case RosterInventorySection.sectionType.Link:

                if(WrestlerImage != null)
                {
                    WrestlerImage.sprite = Singleton<SharedSpritesHolder>.Instance.GetWrestlerPortrait(_cell.LinkBaseSSID);
                }

                hasInfoObj = true;

                if(stackSpawner != null)
                {
                    stackSpawner.SetCount(0);
                }

                break;
            case RosterInventorySection.sectionType.Boost:
                if (WrestlerImage != null)
                {
                    WrestlerImage.gameObject.SetActive(false);
                }

                hasInfoObj = true;

                // The as-cast gives null when a Boost cell is not a RosterInventoryBoostTitle, and
                // the count expression below handles that case.
                RosterInventoryBoostTitle boostTitle = (_cell as RosterInventoryBoostTitle);

                if (stackSpawner != null)
                {
                    // The count is -1 only for a RosterInventoryBoostTitle with showStackCount
                    // set; every other Boost cell gets 0.
                    stackSpawner.SetCount(boostTitle == null ? 0 : boostTitle.showStackCount ? -1 : 0);
                }
                break;
            default:
                if (WrestlerImage != null)
                {
                    WrestlerImage.gameObject.SetActive(false);
                }

                if (stackSpawner != null)
                {
                    stackSpawner.SetCount(0);
                }                
                break;
        }

        if (infoButtonObj != null)
        {
            infoButtonObj.SetActive(hasInfoObj);
        }


        if (info_Btn != null)
        {
            info_Btn.interactable = hasInfoObj;
        }
        
        if(info_BtnScale != null)
        {
            info_BtnScale.enabled = hasInfoObj;
        }
    }

    public void OnTapInfo()
    {
        // Nothing happens if TryGetScreen returns no controller.
        RosterInventoryController controller = Singleton<UIManager>.Instance.TryGetScreen<RosterInventoryController>();
        if (controller != null)
        {
            GameObject parent = controller.GetScrollerRoot();

            switch (cell.Section)
            {
                case RosterInventorySection.sectionType.Link:
                {          
                    // Every category tile under the scroller root whose tooltipID equals this
                    // section's is tapped, so several matches are all tapped.
                    RosterInventoryCategoryTileScript[] comps = parent.GetComponentsInChildren<RosterInventoryCategoryTileScript>();
                    foreach (var comp in comps)
                    {
                        if(comp.tooltipID == cell.tooltipID)
                            comp.OnTap();
                    }
                }   break;
                case RosterInventorySection.sectionType.Boost:
                {
                    //Boost Section Tooltip
                    string locString = LORNETIALocalization.Get(cell.tooltipID);
                    // The tooltip text is the localized tooltipID, shown along with the cell's
                    // optional endTime.
                    Singleton<UIToolTipController>.Instance.Show(toolTipRoot, toolTipConfig, locString, -1f, cell.endTime);
                }
                break;
            }
        }
    }
}
