/*
 * Fills one ability entry in the battle character info popup. Given an AbilityState, Init uses a
 * battle fill tile bound to that state and its owner. Given only an AbilityItem, it uses a
 * prematch move tile that is scaled and placed for display only. Each tile type is created once
 * and reused on later calls, passive abilities get an icon sprite and destroy any tile present,
 * and the description text is rebuilt on every call.
 */
using MisaFen;
using TMPro;
using UnityEngine;
using UnityEngine.UI;

public class BattleCharInfoPopupAbilityTile : MonoBehaviour
{
    /// <summary>
    /// abilityItem may be null only when ability is given, because the state's own item then
    /// replaces it.
    /// </summary>
    public void Init(AbilityState ability, AbilityItem abilityItem, int slot, WrestlerItem wrestler = null)
    {
        bool useAbilityStatus = false;

        if (ability != null)
        {
            useAbilityStatus = true;
            abilityItem = ability.Item;
        }
        
        bool isPassive = (bool)abilityItem.isPassive;

        // A tile is created only when its field is empty and its prefab is set, so repeated Init
        // calls reuse the existing tile.
        if (useAbilityStatus && !isPassive && fillTileScript == null && abilityBattlePrefab != null)
        {
            var abilityObj = Instantiate(abilityBattlePrefab, abilityAttachParent);
            fillTileScript = abilityObj.GetComponent<AbilityFillTileScript>();
        }
        else if (!useAbilityStatus && !isPassive && moveTileScript == null && abilityPrematchPrefab != null)
        {
            var abilityObj = Instantiate(abilityPrematchPrefab, abilityAttachParent);
            abilityObj.transform.localScale = new Vector3(2,2,1);
            abilityObj.transform.localPosition = new Vector3(-55, 75, 0);
            moveTileScript = abilityObj.GetComponent<MoveTileScript>();
            moveTileScript.CardType = MoveCardType.DisplayOnly;
        }

        if (!isPassive && fillTileScript != null && ability != null)
        {
            fillTileScript.Init(ability, slot, (int)ability.Owner, false, AbilityFillTileScript.UseType.staticDisplay);
        }
        else if (!isPassive && moveTileScript != null)
        {
            moveTileScript.Wrestler = wrestler;
            moveTileScript.Populate(abilityItem, -1);
        }
        else if (isPassive)
        {
            if (fillTileScript != null)
            {
                Destroy(fillTileScript.gameObject);
            }

            if (moveTileScript != null)
            {
                Destroy(moveTileScript.gameObject);
            }
        }

        if (passiveIcon != null)
        {
            passiveIcon.gameObject.SetActive(isPassive);
            if (isPassive && !string.IsNullOrEmpty(abilityItem.Form.MoveCardIconTexture))
            {
                passiveIcon.sprite = LORNETIASingleton<LORNETIAResourceManager>.Instance.LoadResource(abilityItem.Form.MoveCardIconTexture, typeof(Sprite)) as Sprite;
            }
        }

        if (abilityDescription != null)
        {
            string passiveDescriptionColor = string.Empty;
            if (isPassive)
            {
                // Passive descriptions get a half-transparent white color tag, which opens right
                // after the name block.
                passiveDescriptionColor = "<color=#ffffff80>";
            }

            // The name and level appear in bold, colored with the form's gem text color, followed
            // by the parsed description.
            abilityDescription.text = string.Format("<color=#{0}><b>{1}</b></color>" + passiveDescriptionColor +"{2}",
                abilityItem.Form.GetGemColorForText().ToHexString(),
                LORNETIALocalization.Get(abilityItem.Form.Name) + " " + LORNETIALocalization.Get("!!LV") + abilityItem.AbilityLevel + "\\n",
                abilityItem.GetParsedDescription());
        }
    }

    [SerializeField]
    private GameObject abilityBattlePrefab;
    [SerializeField]
    private GameObject abilityPrematchPrefab;
    [SerializeField]
    private Transform abilityAttachParent;
    [SerializeField]
    private LORNETIATextMeshProUGUI abilityDescription;
    [SerializeField]
    private Image passiveIcon;

    private AbilityFillTileScript fillTileScript;
    private MoveTileScript moveTileScript;
}
