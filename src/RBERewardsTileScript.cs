/*
 * Displays one reward row of an event's reward board, either a milestone row (point threshold,
 * claim button, earned marker) or a leaderboard row (rank or rank range, user tag). Populate
 * stores the event, board entry and row index, builds or reuses the reward tiles under the grid,
 * and enlarges them. It then calls RefreshOverlay, which derives claim state from the event user's
 * last claimed and next claimable milestones and sets the title text and background colour.
 * OnClickClaim asks the event user to claim, and the callback saves progression, raises onClaimed
 * and plays the claim tween. RefreshOverlay can be called again on its own, but only after
 * Populate has set the event and board entry.
 */
using UnityEngine;
using System.Collections.Generic;
using MisaFen;
using TMPro;

public class RBERewardsTileScript : MonoBehaviour
{

    public GameObject rewardGrid;
    public GameObject rewardTilePrefab;
    public GameObject altBG;
    public LORNETIATextMeshProUGUI titleText;

    [Header("Leaderboard Only")]
    public GameObject userTagObject;
    [Header("Milestone Only")]
    public GameObject rewardDescObject;
    public GameObject claimButtonObject;
    public GameObject earnedObject;
    public LORNETIATextMeshProUGUI pointsText;
    public UnityEngine.UI.Image BaseImage;
    public float prizeImageScale = 1.3f;
    public Color FocusColor = Color.red;
    public Color NextColor = Color.yellow;
    public Color ClaimedColor = Color.grey;

    public UITweenController claimTween;

    Color mOriginalColor;
    public event System.Action<RBERewardsTileScript> onClaimed;
    private RBEEventData mEvent;
    private RBEBoardEntry mBoardEntry;
    /// <summary>
    /// Row position on the board; it also picks the striped background and numbers unfocused
    /// milestone titles.
    /// </summary>
    protected int mIndex;
    RewardTileScript[] mRewardTiles;
    protected bool mIsFocused;
    /// <summary>
    /// Only recomputed for milestone rows; leaderboard rows keep whatever value it already has,
    /// false by default.
    /// </summary>
    private bool mIsClaimed;
    public int Index { get { return mIndex; } }

    void Awake()
    {
        if (rewardTilePrefab)
        {
            // The serialized prefab is swapped for the one the prefab manager returns before any
            // Populate instantiates it.
            rewardTilePrefab = LORNETIAPrefabManager.Instance.FixPrefab(rewardTilePrefab) as GameObject;
        }

        if (BaseImage != null)
        {
            // Captured once so RefreshOverlay can restore the unfocused colour after a row loses
            // focus.
            mOriginalColor = BaseImage.color;
        }
    }

    public void Populate(RBEEventData eventData, RBERewardTileCell tileCell, int index, bool isFocus, bool claimable)
    {
        mEvent = eventData;
        mBoardEntry = tileCell.BoardEntry;
        mIndex = index;

        // Even rows (0, 2, 4…) show the alternate background, which gives striped rows.
        altBG.SetActive(mIndex % 2 == 0);
        if (mBoardEntry.BoardType == RBEBoardType.Milestone)
        // Milestone Tile
        {
            // The cast relies on a Milestone board type always being an RBEMilestoneEntry.
            RBEMilestoneEntry milestoneEntry = mBoardEntry as RBEMilestoneEntry;
            pointsText.text = milestoneEntry.MilestonePoint.ToString();
        }

        if (rewardTilePrefab)
        {
            // The tile array only grows. For example, a first Populate with 3 rewards creates 3
            // tiles, and a later one with 2 reuses the first two and hides the third in the loop
            // below.
            if (mRewardTiles == null)
            {
                mRewardTiles = new RewardTileScript[mBoardEntry.RewardEntries.Count];
            }
            else if (mRewardTiles.Length < mBoardEntry.RewardEntries.Count)
            {
                System.Array.Resize<RewardTileScript>(ref mRewardTiles, mBoardEntry.RewardEntries.Count);
            }

            for (int i = 0; i < mBoardEntry.RewardEntries.Count; i++)
            {
                if (mRewardTiles[i] == null)
                {
                    var tileObj = rewardGrid.transform.InstantiateAsChild(rewardTilePrefab);
                    mRewardTiles[i] = tileObj.GetComponent<RewardTileScript>();
                }
                else
                {
                    mRewardTiles[i].gameObject.SetActive(true);
                }

                mRewardTiles[i].Populate(mBoardEntry.RewardEntries[i], false, false);
                mRewardTiles[i].SetButtonInteractive(true);
                // The tap handler is reassigned on every Populate, so reused tiles also route to
                // the PVP hub's handler.
                mRewardTiles[i].OnTap = MisaFen.Singleton<PVPHubController>.Instance.OnClickRewardTile;
            }

            for (int i = mBoardEntry.RewardEntries.Count; i < mRewardTiles.Length; i++)
            {
                if (mRewardTiles[i])
                {
                    mRewardTiles[i].gameObject.SetActive(false);
                }
            }
        }
        else
        {
            // Without a prefab nothing is pooled: the grid is emptied and the item manager builds
            // a fresh panel per reward.
            rewardGrid.transform.DestroyAllChildren();

            foreach (var reward in mBoardEntry.RewardEntries)
            {
                MisaFen.Singleton<ItemManager>.Instance.PopulateItemPanel(rewardGrid.gameObject, reward,
                    PosterTileMode.PostMatch, CurrencyTileScript.TileMode.WithAmount);
            }
        }

        // Set reward prize image bigger than normal.
        foreach (Transform tf in rewardGrid.transform)
        {
            // Set rather than multiplied, so pooled tiles populated again keep one enlargement.
            tf.localScale = Vector3.one * prizeImageScale;
        }

        // RefreshOverlay reads mEvent and mBoardEntry, so it must run after they are set above.
        RefreshOverlay(isFocus);
    }

    public void RefreshOverlay(bool isFocus)
    {
        mIsFocused = isFocus;

        if (mBoardEntry.BoardType == RBEBoardType.Milestone)
        {
            // Only for milestone.
            var mileStoneEntry = mBoardEntry as RBEMilestoneEntry;

            var rbeUser = MisaFen.Singleton<RBEManager>.Instance.GetRBEUser(mEvent.ID);
            var next = rbeUser.GetNextClaimable();

            if (claimButtonObject != null)
            {
                // Only the row whose threshold equals the next claimable milestone shows the claim
                // button, and no row shows it when nothing is claimable.
                claimButtonObject.SetActive(next != null && next.MilestonePoint == mileStoneEntry.MilestonePoint);
            }

            var lastClaimed = rbeUser.GetLastClaimed();
            if (lastClaimed != null)
            {
                // A row counts as claimed at or below the last claimed threshold; with 500 last
                // claimed, rows 100 and 500 are claimed and 1000 is not.
                mIsClaimed = (mileStoneEntry.MilestonePoint <= lastClaimed.MilestonePoint);
            }
            else
            {
                mIsClaimed = false;
            }
        }

        if (earnedObject != null)
        {
            earnedObject.SetActive(mIsClaimed);
        }

        if (claimButtonObject != null)
        {
            // The description fills the slot only when neither the claim button nor the earned
            // marker is active.
            rewardDescObject.SetActive(!claimButtonObject.activeSelf && !earnedObject.activeSelf);
        }

        var focusText = string.Empty;
        var focusColor = mOriginalColor;

        if (titleText)
        {
            if (mBoardEntry.BoardType == RBEBoardType.Leaderboard)
            {
                // Show rank.
                RBELeaderboardEntry leaderboardEntry = mBoardEntry as RBELeaderboardEntry;
                // A single rank such as 3 to 3 shows "3", and a range such as 4 to 10 shows
                // "4~10"; the localized rank label is then prefixed.
                if (leaderboardEntry.LeaderboardMin == leaderboardEntry.LeaderboardMax)
                {
                    int rankOfBoard = leaderboardEntry.LeaderboardMax;
                    focusText = rankOfBoard.ToString();
                }
                else
                {
                    int minRank = leaderboardEntry.LeaderboardMin;
                    focusText = minRank.ToString() + "~" + leaderboardEntry.LeaderboardMax.ToString();
                }
                focusText = LORNETIALocalization.Get("!!RANK") + " " + focusText;
                userTagObject.SetActive(mIsFocused);
            }
            else if (mIsFocused)
            {
                focusText = LORNETIALocalization.Get("!!PVP_CURRENT_AWARD");
            }
            else
            {
                // Unfocused milestone rows are numbered from 1, so index 0 shows the award label
                // followed by 1.
                focusText = LORNETIALocalization.Get("!!PVP_AWARD") + " " + (mIndex + 1);
            }

            if (mIsFocused)
            {
                focusColor = this.FocusColor;
            }

            titleText.text = focusText;

            if (BaseImage != null)
            {
                // When not focused, focusColor still holds the colour captured in Awake, so a row
                // that loses focus returns to it.
                BaseImage.color = focusColor;
            }
        }
    }

    public void OnClickClaim()
    {
        RBEUser rbeUser = MisaFen.Singleton<RBEManager>.Instance.GetRBEUser(mEvent.ID);
        // The claim request goes through the event user, which reports back through
        // AfterClaimCallback.
        rbeUser.OnClickClaim(AfterClaimCallback);
    }

    private void AfterClaimCallback(bool success, Dictionary<string, object> dict)
    {
        // Progress is saved and listeners are notified whatever the success flag says.
        MisaFen.Singleton<RBEManager>.Instance.SaveRBEProgressionToPlayerPref();

        if (this.onClaimed != null)
        {
            this.onClaimed(this);
        }

        if (claimTween)
        {
            claimTween.Play();
        }
    }
}
