/*
 * Fills a leaderboard faction tile from a FactionFeudLeaderboardTierInfo, writing name, member
 * count, rank, level and war score into whichever labels are assigned. A null tier info leaves the
 * tile unchanged.
 */
using UnityEngine;
using MisaFen;
using TMPro;
using UnityEngine.UI;

public class FactionFeudLeaderboardFactionTileScript : MonoBehaviour {

    public LORNETIATextMeshProUGUI val_factionName;
    public LORNETIATextMeshProUGUI val_memberCount;
    public LORNETIATextMeshProUGUI val_rank;
    public LORNETIATextMeshProUGUI val_level;
    public LORNETIATextMeshProUGUI val_warScore;
    public Image val_image;

    public FactionFeudLeaderboardTierInfo trophyTierInfo = null;

    public void Populate(FactionFeudLeaderboardTierInfo tierInfo) {
        if(tierInfo == null) {
            return;
        }

        if (val_factionName) { val_factionName.text = tierInfo.factionName.ToString(); }
        // Shown as current over total, so 18 and 30 give "18/30".
        if (val_memberCount) { val_memberCount.text = tierInfo.memberCount + "/" + tierInfo.memberCountTotal; }
        if (val_rank) { val_rank.text = tierInfo.factionRank.ToString(); }
        if (val_level) { val_level.text = tierInfo.factionLevel.ToString(); }
        if (val_warScore) { val_warScore.text = tierInfo.factionWarScore.ToString(); }
    }
}
