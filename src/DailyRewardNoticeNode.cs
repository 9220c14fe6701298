/*
 * A game notice that carries only a day count under "DailyReward_DayCount". When started, it looks
 * up that day's reward. If the reward is found and no loading screen or deep-link jump is active,
 * it queues the daily reward screen with the reward and itself. That screen later calls
 * GiveReward, which stores the day as the player's notification progress, removes this notice and
 * saves. Serialize and Deserialize persist only the day count.
 */
using UnityEngine;

using MisaFen;

using System.Collections.Generic;

public class DailyRewardNoticeNode : GameNoticeNode
{
    public override void PopulateAndStart()
    {
        // Set this to active initially
        mActive = true;

        // Grab the Day number from this node.
        int iDayCount = MisaFen.TFUtils.LoadInt(mDataDict, "DailyReward_DayCount", 0);
        // A day with no data, or a table not yet loaded, leaves the node inactive and shows
        // nothing.
        DailyRewardData aReward = DataManager<DailyRewardDataManager, DailyRewardData>.Instance.GetRewardData(iDayCount);

        if (aReward != null)
        {
            // If we're on the loading screen or doing a jump, skip this
            if (LoadingScreenController.HasInstance ||
                DeepLinkManager.Instance.JumpActive)
            {
                // Returns with mActive still true, so IsActive keeps reporting the notice as
                // active even though no screen was queued.
                return;
            }

            UIScreen.ScreenInfo info = new UIScreen.ScreenInfo();
            info.Add("reward", aReward);
            info.Add("notice", this);
            UIManager.Instance.QueuePush(UIPrefabs.GetPrefab<UIScreen>("frontEnd_daily_reward"), info);
        }
        else
        {
            // Set this to be inactive too, since we're not showing anything
            mActive = false;
        }
    }

    public override void GiveReward()
    {
        // Grab the Day number from this node.
        int iDayCount = MisaFen.TFUtils.LoadInt(mDataDict, "DailyReward_DayCount", 0);
        // DailyRewardController reads this progress value back when it is pushed without screen
        // info.
        PlayerInfoScript.Instance.SaveData.PlayerData.DailyRewardNotificationProgress = iDayCount;

        PlayerInfoScript.Instance.SaveData.PlayerData.RemoveNotice(this);

        PlayerInfoScript.Instance.SaveWP();

        mActive = false;
    }

    public override void Serialize(Dictionary<string, object> dict)
    {
        int iDayCount = MisaFen.TFUtils.LoadInt(mDataDict, "DailyReward_DayCount", 0);
        dict.Add("DailyReward_DayCount", iDayCount);
    }

    public override void Deserialize(Dictionary<string, object> dict)
    {
        // A new dictionary is built, so only the day count survives a load.
        mDataDict = new Dictionary<string, object>();
        int iDayCount = MisaFen.TFUtils.LoadInt(dict, "DailyReward_DayCount", 0);
        mDataDict.Add("DailyReward_DayCount", iDayCount);
    }

    public override bool IsActive()
    {
        return mActive;
    }

    public static void CreateDailyRewardNotice(int _day, string _currency, int _amount)
    {
        Dictionary<string, object> data = new Dictionary<string, object>();
        data.Add("DailyReward_DayCount", _day);
        // The notice is created under the day number as a string and saved right away.
        DailyRewardNoticeNode aNoticeNode = GameNoticeManager.CreateNoticeNode<DailyRewardNoticeNode>(
            _day.ToString(), data);
        GameNoticeManager.SaveNoticeNode(aNoticeNode);
        return;
    }

}
