/*
 * Fills one row cell of the faction perk list. FactionPerkData carries a perk database item plus
 * the current and unlocked flags set by the list controller. FactionPerkTileController turns them
 * into text, background choice, colors, font material and a horizontal offset.
 */
using UnityEngine;
using UnityEngine.UI;
using MisaFen;
using TMPro;
using EnhancedUI.EnhancedScroller;

public class FactionPerkData: ScrollerDataBase
{
    public FactionPerkDataItem data;
    /// <summary>
    /// The two flags are set separately, so a row can be current without being unlocked.
    /// </summary>
    public bool CurrentLevel;
    public bool UnlockedLevel;

}

public class FactionPerkTileController : MonoBehaviour
{
    [Header("Faction Perk")]
    [SerializeField]
    LORNETIATextMeshProUGUI factionLevel;
    [SerializeField]
    LORNETIATextMeshProUGUI perks;
    [SerializeField]
    GameObject OffsetRoot;
    [SerializeField]
    GameObject backgroundDefault;
    [SerializeField]
    GameObject backgroundGrayOut;
    [SerializeField]
    GameObject backgroundHighlight;
    [SerializeField]
    Color textColorDefault;
    [SerializeField]
    Color textColorHighlight;
    [SerializeField]
    Color textColorDull;
    [SerializeField]
    Material textMaterialDefault;
    [SerializeField]
    Material textMaterialGlow;

    // Populate the cell
    public void Populate(FactionPerkData data)
    {
        // A null entry leaves the cell unchanged.
        if (data != null)
        {
            factionLevel.text = data.data.ID.ToString();
            // The description is used as a localization key.
            perks.text = LORNETIALocalization.Get(data.data.Description);

            backgroundHighlight.SetActive(data.CurrentLevel);
            backgroundDefault.SetActive(!data.CurrentLevel);
            backgroundGrayOut.SetActive(!data.UnlockedLevel);

            // Both branches set the offset and the font material, so a cell reused for another row
            // doesn't keep the previous row's look.
            if (data.CurrentLevel)
            {
                factionLevel.color = textColorHighlight;
                perks.color = textColorHighlight;
                perks.fontMaterial = textMaterialGlow;

                // The current level's row is moved 8 units to the right; other rows sit at 0.
                OffsetRoot.transform.SetLocalPositionX(8.0f);
            }
            else
            {
                perks.fontMaterial = textMaterialDefault;

                OffsetRoot.transform.SetLocalPositionX(0.0f);

                if (data.UnlockedLevel)
                {
                    factionLevel.color = textColorDefault;
                    perks.color = textColorDefault;
                }
                else
                {
                    factionLevel.color = textColorDull;
                    perks.color = textColorDull;
                }
            }
        }
    }

}
