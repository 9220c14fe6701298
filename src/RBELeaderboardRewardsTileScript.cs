/*
 * Fills one reward row for a leaderboard rank tier: it shows the tier's rank range, marks the row
 * when it holds the presented user's current rank and builds one item tile per reward. The current
 * tier is found through the segment's leaderboard data and compared by reference with the entry
 * being shown.
 */
using MisaFen;
using TMPro;
using UnityEngine;

public class RBELeaderboardRewardsTileScript : MonoBehaviour
{
    public LORNETIATextMeshProUGUI rankTitleText;
    public Transform rewardsGrid;
    public GameObject rewardTilePrefab;
	public GameObject thisIsYouObj;

    private RBEEventData mEvent;
    private RBELeaderboardEntry leaderboardEntry;
    private RBESegmentEntry mSegmentEntry;

	bool isCurrent = false;
	
    public void Populate(RBEEventData rbeEvent, RBELeaderboardEntry entry, RBESegmentEntry seg)
    {
        mEvent = rbeEvent;
        leaderboardEntry = entry;
        mSegmentEntry = seg;

        RBEUser user = Singleton<RBEManager>.Instance.GetPresentedRBEUser(mEvent.ID);
        // The rank is only used when a user exists, so isCurrent is recomputed only in that case.
        int rank = user != null ? user.Rank : 0;

        if (user != null)
        {
            RBELeaderboardEntry current = mSegmentEntry.LeaderboardReward.GetCurrentLeaderboardEntry(rank);
            isCurrent = current == entry;
        }

        if (thisIsYouObj)
        {
            thisIsYouObj.SetActive(isCurrent);

        }

        if (rankTitleText != null)
        {
            this.rankTitleText.text = LORNETIALocalization.Get("!!RANK") + " " + leaderboardEntry.GetLeaderboardRankRangeString();
        }

        // Clears the grid first so repeated Populate calls do not pile up tiles, then adds one
        // tile per reward scaled to 80 percent.
        this.rewardsGrid.DestroyAllChildren();

        foreach (RewardEntry reward in leaderboardEntry.RewardEntries)
        {
            ItemTileScript rt = ItemTileScript.CreateItemTile(this.rewardsGrid);
            rt.Populate(reward);

            rt.gameObject.transform.localScale = new Vector3(.8f, .8f, 1.0f);
        }

    }


}
