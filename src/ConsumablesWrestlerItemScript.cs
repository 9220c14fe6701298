/*
 * Fills a wrestler summary card with a portrait, a class icon, one colored pip per ability, and
 * help tiles with move descriptions. Populate with null shows the portrait stored under the
 * Mystery key and hides the class icon, the pips and the help button. With a wrestler, it rebuilds
 * the help move tiles through UpdateMoveTiles before filling them, so tiles never carry over from
 * an earlier wrestler. SetFaded and SetUnFaded only tint the portrait, and Populate resets the
 * tint to white.
 */
using UnityEngine;
using UnityEngine.UI;
using MisaFen;
using TMPro;

public class ConsumablesWrestlerItemScript : MonoBehaviour {
    public Image wrestlerPortrait;
    public Image classIcon;
    public Image[] movePips;
    public Color fadedColor;

    public GameObject[]  helpMoveTileParents;
    public GameObject    helpMoveTilePrefab;
    public LORNETIATextMeshProUGUI[] helpMoveDescriptions;
    public Button        helpMoveButton;
    /// <summary>
    /// This array holds three entries, filled by UpdateMoveTiles in parent order, so
    /// helpMoveTileParents should hold at most three parents.
    /// </summary>
    private MoveTileScript[] moveTiles = new MoveTileScript[3];

    public void Populate( WrestlerItem wrestler ) {
        if (wrestler == null) {
            if (wrestlerPortrait != null) {
                wrestlerPortrait.color = Color.white;
                string path = DataManager<ODLMiscDataManager, ODLMiscData>.Instance.GetODLPath( "Mystery");
                LORNETIASingleton<LORNETIAResourceManager>.Instance.LoadOnDemandLooseTextureToImage(path, wrestlerPortrait);
            }
            if (classIcon != null) {
                classIcon.gameObject.SetActive(false);
            }

            for(int ii = 0; ii < movePips.Length; ++ii) {
                movePips[ii].gameObject.SetActive(false);
            }
            if (helpMoveButton != null) {
                helpMoveButton.gameObject.SetActive(false);
            }
        }
        else {
            if (wrestlerPortrait != null) {
                wrestlerPortrait.color = Color.white;
                LORNETIASingleton<LORNETIAResourceManager>.Instance.LoadOnDemandLooseTextureToImage(wrestler.PortraitTextureBig, wrestlerPortrait );
            }
            if (classIcon != null) {
                string ssGroup = wrestler.Form.SSGroup.SuperstarStyle;
                classIcon.sprite = Singleton<SharedSpritesHolder>.Instance.GetClassIcon( wrestler.GetMainGemType(), true);
                classIcon.gameObject.SetActive(true);
            }

            // Pips beyond the ability count are hidden. For example, four pips and two abilities
            // show pips 0 and 1, each colored by its ability's gem type.
            for(int ii = 0; ii < movePips.Length; ++ii) {
                if (ii < wrestler.AbilitySet.Length) {
                    Color gemColor = Singleton<SharedSpritesHolder>.Instance.GetGemColor( wrestler.AbilitySet[ii].Form.CType );
                    movePips[ii].color = gemColor;
                    movePips[ii].gameObject.SetActive(true);
                }
                else {
                    movePips[ii].gameObject.SetActive(false);
                }
            }

            if (helpMoveButton != null) {
                helpMoveButton.gameObject.SetActive(true);
            }
            UpdateMoveTiles();
            // Only tiles that exist and have a matching ability are filled, and
            // helpMoveDescriptions needs an entry for each such index.
            for (int ii = 0; ii < moveTiles.Length; ++ii) {
                if(ii < wrestler.AbilitySet.Length && moveTiles[ii] != null) {
                    moveTiles[ii].Wrestler = wrestler;
                    moveTiles[ii].CardType = MoveCardType.DisplayOnly;
                    moveTiles[ii].Populate(wrestler.AbilitySet[ii]);
                    helpMoveDescriptions[ii].text = wrestler.AbilitySet[ii].GetParsedDescription();
                }
            }
        }
    }

    public void UpdateMoveTiles() {
        // Each call destroys the existing tiles and creates one fresh prefab instance per parent.
        if (helpMoveTileParents == null || helpMoveTilePrefab == null)
            return;

        int index = 0;
        foreach(var tileParent in helpMoveTileParents) {
            tileParent.transform.DestroyAllChildren();
            var go = tileParent.InstantiateAsChild(helpMoveTilePrefab);
            moveTiles[index] = go.GetComponent<MoveTileScript>();
            ++index;
        }
    }

    public void SetFaded() {
        if (wrestlerPortrait != null) {
            wrestlerPortrait.color = fadedColor;
        }
    }

    public void SetUnFaded() {
        if (wrestlerPortrait != null) {
            wrestlerPortrait.color = Color.white;
        }
    }

}
