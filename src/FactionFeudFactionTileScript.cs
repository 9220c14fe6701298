/*
 * Fills one faction row of the UI from one of three sources: AllianceData, raw values, or a
 * leaderboard entry. Each path sets the name and the logo. For the logo it uses the cached sprite
 * when there is one, and otherwise asks the logo manager to load it into the image. Each path also
 * writes rank or list-number text and shows or hides the power and info groups. PopulateValues and
 * PopulateLeaderboard hide the info group for the player's own faction. Only PopulateLeaderboard
 * can turn on MyFactionFlag.
 */
using UnityEngine;
using UnityEngine.UI;
using TMPro;

public class FactionFeudFactionTileScript : MonoBehaviour 
{
    public LORNETIATextMeshProUGUI val_ListNum;
    public Image factionImage;
    public LORNETIATextMeshProUGUI val_FactionName;
    public LORNETIATextMeshProUGUI val_FactionLevel;
    public LORNETIATextMeshProUGUI val_FactionMembers;
    public LORNETIATextMeshProUGUI val_WarScore;
    public LORNETIATextMeshProUGUI val_Rank;
    public LORNETIATextMeshProUGUI val_Power;
    public LORNETIATextMeshProUGUI val_Status;

    /// <summary>
    /// Zero-based position in the list; the rank and list-number labels show index + 1, e.g. index
    /// 0 shows "1".
    /// </summary>
    public int index;
    public int playerRank;
    public GameObject MyFactionFlag;
    public GameObject factionInfoGroup;
    public GameObject powerGroup;

    /// <summary>
    /// Fills the row from AllianceData. With null data the name, level and members are left as they
    /// were and index is not updated, but the rank and list labels are still rewritten from the
    /// current index. The members text is the localized label in upper case, then ": ", then
    /// count/max, e.g. 12/30.
    /// </summary>
    public void Populate(AllianceData factionData, int newIndex = 0)
    {
        if(factionData != null)
        {
            Sprite icon = AllianceLogoDataManager.Instance.GetSprite(factionData.Symbol);
            if( icon != null )
            {
                factionImage.overrideSprite = icon;
            }
            else
            {
                AllianceLogoDataManager.Instance.LoadLogoIconFromODL(factionData.Symbol, factionImage);
            }
            index = newIndex;
            val_FactionName.text = factionData.Name;
            val_FactionLevel.text = factionData.Level.ToString();
            val_FactionMembers.text = MisaFen.LORNETIALocalization.Get("!!ALLIANCE_MEMBERS").ToUpper() + ": " + factionData.MemberCount + "/" +factionData.MaxMemberCount;
            val_WarScore.text = string.Empty;
            

        }

        if(val_Rank != null)
            val_Rank.text = (index + 1).ToString();

        if(val_ListNum != null)
            val_ListNum.text = (index + 1).ToString();
        
        if(MyFactionFlag != null)
            MyFactionFlag.SetActive(false);
    }

    /// <summary>
    /// Fills the row from raw values. Power is always written and its group turned on. For the
    /// player's own faction the info group is hidden and level and members are left untouched;
    /// otherwise they are written and the status label is hidden.
    /// </summary>
    public void PopulateValues(string name, string logo, int level, int memberCount, int warscore, int rank, int power, bool isPlayerFaction)
    {
        SetText(val_FactionName, name);

        if (factionImage != null)
        {
            // An empty logo skips the sprite lookup and goes straight to the manager load.
            Sprite icon = string.IsNullOrEmpty(logo) ? null : AllianceLogoDataManager.Instance.GetSprite(logo);
            if (icon != null)
            {
                factionImage.overrideSprite = icon;
            }
            else
            {
                AllianceLogoDataManager.Instance.LoadLogoIconFromODL(logo, factionImage);
            }
        }

        if (powerGroup != null)
        {
            powerGroup.SetActive(true);
        }
                
        SetText(val_Power, power.ToString());

        if (isPlayerFaction)
        {
            if (factionInfoGroup != null)
            {
                factionInfoGroup.SetActive(false);
            }
        }
        else
        {
            SetText(val_FactionLevel, level.ToString());
            SetText(val_FactionMembers, MisaFen.LORNETIALocalization.Get("!!ALLIANCE_MEMBERS").ToUpper() + ": " + memberCount);

            if(val_Status)
                val_Status.gameObject.SetActive(false);
            
            if (factionInfoGroup != null)
            {
                factionInfoGroup.SetActive(true);
            }
        }
        
        SetText(val_WarScore, warscore.ToString());
        SetText(val_Rank, rank.ToString());
        
        if(MyFactionFlag != null)
            MyFactionFlag.SetActive(false);

    }

    /// <summary>
    /// Fills the row from a leaderboard entry. The rank text comes from entry.rank while the list
    /// number comes from index + 1, so the two can differ. The power group is hidden.
    /// </summary>
    public void PopulateLeaderboard(FactionFeudLeaderboardEntryData entry, int newIndex = 0)
    {
        index = newIndex;

        if(val_Rank)
            val_Rank.text = entry.rank.ToString();

        if(val_FactionName)
            val_FactionName.text = entry.name;

        if (factionImage != null)
        {
            Sprite icon = string.IsNullOrEmpty(entry.logo) ? null : AllianceLogoDataManager.Instance.GetSprite(entry.logo);
            if (icon != null)
            {
                factionImage.overrideSprite = icon;
            }
            else
            {
                AllianceLogoDataManager.Instance.LoadLogoIconFromODL(entry.logo, factionImage);
            }
        }

        if (powerGroup != null)
        {
            powerGroup.SetActive(false);
        }

        // The player's own faction is recognised by matching the alliance ID, and for it the info
        // group is hidden instead of filled.
        if( AllianceManager.Instance.PlayerAlliance != null && AllianceManager.Instance.PlayerAlliance.ID == entry.faction_id )
        {
            if (factionInfoGroup != null)
            {
                factionInfoGroup.SetActive(false);
            }
        }
        else
        {
            SetText(val_FactionLevel, entry.level.ToString());
            SetText(val_FactionMembers, MisaFen.LORNETIALocalization.Get("!!ALLIANCE_MEMBERS").ToUpper() + ": " + entry.membercount);   

            if(val_Status)
                val_Status.gameObject.SetActive(false);

            if (factionInfoGroup != null)
            {
                factionInfoGroup.SetActive(true);
            }
        }

        if(val_WarScore)
            val_WarScore.text = entry.score.ToString();

        if(val_ListNum != null)
            val_ListNum.text = (index + 1).ToString();

        // The flag is cleared first, then shown only when the entry's playerRank equals this row's
        // one-based position; e.g. playerRank 4 on index 3 shows it.
        if (MyFactionFlag != null)
        {
            MyFactionFlag.SetActive(false);
            if (entry.playerRank == index + 1)
            {
                MyFactionFlag.SetActive(true);
            }
        }
    }

    /// <summary>
    /// Writes to a label only when it is assigned; a null or empty value becomes an empty string.
    /// </summary>
    private void SetText(LORNETIATextMeshProUGUI text, string value)
    {
        if (text != null)
        {
            if (string.IsNullOrEmpty(value))
            {
                text.text = string.Empty;
            }
            else
            {
                text.text = value;
            }
        }
    }

}
