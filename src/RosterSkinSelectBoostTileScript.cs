/*
 * Shows one skin boost entry: whether it is active, the skin count it requires and the boost
 * description, with colours chosen by active state. The divider line is hidden for the last entry.
 */
using UnityEngine;
using UnityEngine.UI;
using MisaFen;

public class RosterSkinSelectBoostTileScript : MonoBehaviour
{
    [SerializeField] private TMPro.LORNETIATextMeshProUGUI boostDescription;
    [SerializeField] private TMPro.LORNETIATextMeshProUGUI boostStatus;
    [SerializeField] private TMPro.LORNETIATextMeshProUGUI boostStatusCount;
    [SerializeField] private GameObject divLine;
    [SerializeField] private Color activeColor = Color.green;
    [SerializeField] private Color inactiveColor = Color.white;
    [SerializeField] private Color inactiveDescColor = Color.gray;

    public bool isActive { get; private set; }
    public Color boostTextColor { get { return isActive ? activeColor : inactiveColor; } }
    public Color boostDescriptionColor { get { return isActive ? activeColor : inactiveDescColor; } }

    public void Populate(BoostData boost, int skinCount, int skinRequirement, bool isLast = false)
    {
        //---Update header texts
        isActive = skinCount >= skinRequirement;
        // isActive, set just above, is skinCount >= skinRequirement; for example, 3 skins against
        // a requirement of 3 is active. It picks the status string and the active or inactive
        // colours.
        boostStatus.text = isActive ? LORNETIALocalization.Get("!!SKINS_ACTIVE") : LORNETIALocalization.Get("!!SKINS_REQUIRES");
        boostStatus.color = Color.white;

        // The count text shows the requirement, not the number of skins owned.
        boostStatusCount.text = skinRequirement.ToString();
        boostStatusCount.color = boostTextColor;

        //Update boost descriptions
        BuffData buffData = new BuffData(new BoostItem(boost));
        // The description comes from a BuffData built around a BoostItem that wraps the boost.
        boostDescription.text = buffData.Desc;
        boostDescription.color = boostDescriptionColor;

        //active line divider
        divLine.SetActive(!isLast);
    }
}
