/*
 * Draws one alliance tile from FactionTileData: name, level, power, member count, logo and
 * recruitment status. Taps are forwarded to the data's click handlers. Power is also kept as a
 * number for the total-talent tooltip.
 */
using EnhancedUI.EnhancedScroller;
using MisaFen;
using TMPro;
using UnityEngine;
using UnityEngine.UI;

public class FactionTileController : MonoBehaviour{

    [Header("Faction Tile")]
    [SerializeField] LORNETIATextMeshProUGUI factionName;
    [SerializeField] LORNETIATextMeshProUGUI level;
    [SerializeField] LORNETIATextMeshProUGUI power;
    [SerializeField] LORNETIATextMeshProUGUI memberCount;
    [SerializeField] LORNETIATextMeshProUGUI status;

    [SerializeField] UnityEngine.UI.Image logo;
    [SerializeField] UnityEngine.UI.Image powerLogo;

    [SerializeField] GameObject LogoObject;
    [SerializeField] GameObject statusObject;

    [SerializeField] UIButtonScale ButtonScaller;

    [SerializeField]UIToolTipController.Config tooltipCovfefe;

    // Power
    [SerializeField]GameObject tooltipTarget;

    /// <summary>
    /// Raw power kept alongside the formatted text for the tooltip.
    /// </summary>
    int powerVal = 0;

    FactionTileData factionData;

    // Populate Method
    public void Populate(FactionTileData data, bool showStatus = true)
    {
        factionData = data;

        factionName.text = data.allianceData.Name;
        level.text = data.allianceData.Level.ToString();
        UpdateFactionPower((int)data.allianceData.Power);
        UpdateMemberCount();

        logo.sprite = AllianceLogoDataManager.Instance.GetSprite(data.allianceData.Symbol);


        // Logos the manager has no sprite for are loaded on demand into the image.
        if(logo.sprite == null)
        {
            AllianceLogoDataManager.Instance.LoadLogoIconFromODL(data.allianceData.Symbol, logo);
        }

        statusObject.SetActive(showStatus);

        // Any other status value leaves the status text unchanged.
        switch (data.allianceData.RecruitmentStatus)
        {
            case "open":
                {
                    status.text = LORNETIALocalization.Get("!!FACTION_RECRUITMENT_OPEN");
                    break;
                }
            case "closed":
                {
                    status.text = LORNETIALocalization.Get("!!FACTION_RECRUITMENT_CLOSED");
                    break;
                }
            case "request_only":
                {
                    status.text = LORNETIALocalization.Get("!!FACTION_RECRUITMENT_REQUEST_ONLY");
                    break;
                }
        }

        // Tiles whose data has no click handler lose the press-scale effect; nothing here turns it
        // back on.
        if (factionData.HasOnClick() == false && ButtonScaller != null)
            ButtonScaller.enabled = false;
    }

    public void UpdateMemberCount()
    {
        // The format gets the current and maximum member counts as its two arguments.
        memberCount.text = string.Format(LORNETIALocalization.Get("!!ALLIANCE_NUM_MEMBERS"),factionData.allianceData.MemberCount, factionData.allianceData.MaxMemberCount);
    }

    public void UpdateFactionPower(int _power)
    {
        power.text = UnityUtils.FormatTruncateLargeNum(_power);
        powerVal = _power;
    }

    public void UpdateFactionLevel()
    {
        level.text = factionData.allianceData.Level.ToString();
    }

    public void OnClickTile()
    {
        if (factionData != null)
        {
            factionData.OnClick();
        }
    }

    public void OnTapTotalTalent()
    {
        string msg = LORNETIALocalization.Get("!!ROSTER_TOTAL_TALENT");
        // Puts power with group separators into the <val> slot; for example, 1234567 becomes
        // 1,234,567 in an English culture.
        msg = msg.Replace("<val>", powerVal.ToString("N0"));

        UIToolTipController.Instance.Show(tooltipTarget, tooltipCovfefe, msg);
    }
}
