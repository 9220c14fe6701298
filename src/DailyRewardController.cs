/*
 * A popup screen that shows a strip of eight daily reward tiles and closes when the player claims.
 * PushRoutine takes the reward and notice node from the screen info, or else falls back to the
 * saved notification progress. ShowReward then stores them, and PopulatePanel builds the tiles
 * starting at that day, with the first tile marked as today. Claiming by button, Back or Escape
 * plays the popup's hide tween. When it finishes, OnAnimationFinish runs the callback, lets the
 * notice node give its reward and queues the screen's pop.
 */
using System.Collections;
using System.Collections.Generic;

using Multiplayer;
using UnityEngine;
using UnityEngine.Serialization;
using MisaFen;

public class DailyRewardController : PopupContentScreen
{
    public UITweenController ShimmerCheckTween;

    [SerializeField]
    private Transform mTileNodeRoot;

    [SerializeField]
    private GameObject mRewardTilePrefab;

    private GameNoticeNode mNoticeNode;

    /// <summary>
    /// Set only by the overload that takes a notice node; the day-count overload leaves it
    /// unchanged.
    /// </summary>
    protected DailyRewardData mReward;
    /// <summary>
    /// True once the tiles are built and false after the hide tween finishes; Update only reacts to
    /// Escape while it is true.
    /// </summary>
    private bool mActive = false;
    private OnCompleteCallback mCallback;
    /// <summary>
    /// Set on the first claim and not cleared anywhere in this class, so one instance plays its
    /// hide tween only once.
    /// </summary>
    private bool mIsClaiming = false;
    public AudioClip UIErrorSound;

    public override void Setup()
    {
        base.Setup();
    }

    public override IEnumerator PushRoutine(UIScreen.ScreenInfo info)
    {
        if (info != null)
        {
            DailyRewardData aReward = null;
            GameNoticeNode aNoticeNode = null;
            // Both keys are optional; a missing one reaches ShowReward as null.
            if (info.KeyExists("reward"))
            {
                aReward = info.Get<DailyRewardData>("reward");
            }

            if (info.KeyExists("notice"))
            {
                aNoticeNode = info.Get<GameNoticeNode>("notice");
            }

            ShowReward(aNoticeNode, aReward);
        }
        else
        {
            // Grab the Day number from this node.
            int iDayCount = MisaFen.Singleton<PlayerInfoScript>.Instance.SaveData.PlayerData.DailyRewardNotificationProgress;
            // With no screen info there is no notice node, so closing this screen gives no reward
            // through a node.
            ShowReward(iDayCount);
        }

        SetTitle("!!DAILY_REWARD");

        // Runs as a coroutine, so the 0.3 second wait before the shimmer does not hold up the
        // push.
        StartCoroutine(ShowShimmerTween());

        return base.PushRoutine(info);
    }

    IEnumerator ShowShimmerTween()
    {
        yield return new WaitForSeconds(0.3f);
        ShimmerCheckTween.Play();
    }

    public void ShowReward(GameNoticeNode _node, DailyRewardData _reward, OnCompleteCallback _callback = null)
    {
        mNoticeNode = _node;
        mReward = _reward;
        mCallback = _callback;

        int iDayCount = 0;
        // If mReward is null or its ID is not a number, the exception is swallowed and the strip
        // starts at day 0. For example, ID "4" starts it at day 4.
        try
        {
            iDayCount = int.Parse(mReward.ID);
        }
        catch { }

        PopulatePanel(iDayCount);
    }

    public void ShowReward(int _day_count, OnCompleteCallback _callback = null)
    {
        // Clears any node left from an earlier show, so closing does not give that node's reward
        // again.
        mNoticeNode = null;
        mCallback = _callback;

        PopulatePanel(_day_count);
    }

    void PopulatePanel(int _day_count)
    {
        int dayCount = _day_count;
        // Eight consecutive days are shown. Starting at day 3, the data is looked up under "3"
        // through "10", and only the first tile (i == 0) is marked as today.
        for (int i = 0; i < 8; i++)
        {
            DailyRewardData aReward = DataManager<DailyRewardDataManager, DailyRewardData>.Instance.GetData(dayCount.ToString(), true);

            GameObject aTile = mTileNodeRoot.transform.InstantiateAsChild(mRewardTilePrefab);
            DailyRewardTileScript aTileScript = aTile.GetComponent<DailyRewardTileScript>();
            aTileScript.Populate(aReward, i == 0);

            dayCount++;
        }

        mActive = true;
    }

    void PlayErrorSound()
    {
        Singleton<LORNETIASoundPlayer>.Instance.PlayErrorSound();
    }

    public void OnClickClaim()
    {
        // Escape, Back and the button can all arrive here; the flag lets only the first one start
        // the hide.
        if (mIsClaiming)
            return;
        else
            mIsClaiming = true;

        // The rest of the claim happens in OnAnimationFinish, once the hide tween completes.
        popupFrame.hidePopupTween.PlayWithCallback(OnAnimationFinish, true);
    }

    /// <summary>
    /// Routes Back through the claim, so dismissing the popup still runs the callback and gives the
    /// reward.
    /// </summary>
    public override void Back()
    {
        OnClickClaim();
    }

    // ----------------------------------
    // ANIMATION CALLBACK CODE
    // ----------------------------------
    private void OnAnimationFinish()
    {
        mActive = false;
        // The callback runs before the notice node gives its reward and before the pop is queued.
        if (mCallback != null)
        {
            // Some screens need to do additional handling when the tween finishes
            mCallback();
        }

        if (mNoticeNode != null)
        {
            mNoticeNode.GiveReward();
        }

        UIManager.Instance.QueuePop();
    }

    public void Update()
    {
        // Escape is honoured only while the panel is active, loading is done, the FTUE is complete
        // and input is not locked.
        if (mActive && LoadingManager.IsDoneLoading() && Singleton<TutorialController>.Instance.IsFTUEComplete() && !InputLock.IsLocked())
        {
            if (Input.GetKeyDown(KeyCode.Escape))
            {
                OnClickClaim();
            }
        }
    }
}
