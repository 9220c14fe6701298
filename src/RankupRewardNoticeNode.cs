/*
 * Saved notice that shows the rank-up popup for one level. CreateRankupRewardNotice stores the
 * level under "RankupReward_Level", uses the level text as the node ID, and saves the node.
 * PopulateAndStart opens PlayerRankupController with that level and ID, and the controller calls
 * GiveReward on Back to remove the notice and save. Serialize and Deserialize carry only the
 * level, which defaults to 0.
 */
using System.Collections.Generic;
using MisaFen;

public class RankupRewardNoticeNode : GameNoticeNode
{
	public RankupRewardNoticeNode()
	{
	}

	public override void PopulateAndStart()
	{
		mActive = true;

		int level = TFUtils.LoadInt(mDataDict, "RankupReward_Level", 0);

		// Passing ID lets the popup find this node again so it can call GiveReward.
		PlayerRankupController.Show(level, ID);
	}

	public override void GiveReward()
	{
		Singleton<PlayerInfoScript>.Instance.SaveData.PlayerData.RemoveNotice(this);

		// Saves right after removal, so the notice is not shown again after a restart.
		Singleton<PlayerInfoScript>.Instance.SaveWP(null);

		mActive = false;
	}

	public override void Serialize(Dictionary<string, object> dict)
	{
		int level = TFUtils.LoadInt(mDataDict, "RankupReward_Level", 0);
		dict.Add("RankupReward_Level", level);
	}

	public override void Deserialize(Dictionary<string, object> dict)
	{
		// Replaces any existing data, so only the level survives a reload.
		mDataDict = new Dictionary<string, object>();
		int level = TFUtils.LoadInt(dict, "RankupReward_Level", 0);
		mDataDict.Add("RankupReward_Level", level);
	}

	public override bool IsActive()
	{
		return mActive;
	}

	public static void CreateRankupRewardNotice(int _level, float _wait = 0f)
	{
		Dictionary<string, object> dataDict = new Dictionary<string, object>();
		dataDict.Add("RankupReward_Level", _level);

		RankupRewardNoticeNode node = GameNoticeManager.CreateNoticeNode<RankupRewardNoticeNode>(_level.ToString(), dataDict);
		node.WaitSec = _wait;
		GameNoticeManager.SaveNoticeNode(node);
	}
}
