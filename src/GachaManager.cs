/*
 * GachaDetailInfo turns one server result dictionary into typed fields and a list of reward
 * strings, and GachaManager is a singleton that keeps the settings of the latest gacha open and
 * the reward entries that go with it. OpenGacha and GetGachaDetails each build a server operation,
 * register a blocking wait for the matching message type and only then execute it.
 * ArrangeRewardOrder reorders a reward list in place so that a new poster for a character moves
 * ahead of an earlier duplicate poster of the same group.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using MisaFen;
using Multiplayer;
using UnityEngine;

public class GachaDetailInfo
{
	public string ID;
	public bool isNew = false;
	public bool isAvailable = false;
	public int requiredSpins = 0;
	public long timestamp = 0;
	public int claimed = 0;		//count
	public List<string> rewardList;
	
	public GachaDetailInfo()
	{
	}
	
	/// <summary>
	/// Every key read here goes through the dictionary indexer, so a result that lacks one of them
	/// throws KeyNotFoundException instead of leaving a default.
	/// </summary>
	public GachaDetailInfo(Dictionary<string, object> gachaResult)
	{
		ID = Convert.ToString(gachaResult["ID"]);
		// Only the value 1 counts as true; 0 or any other number leaves the flag false.
		isNew = (Convert.ToInt32(gachaResult["New"]) == 1) ? true : false;
		isAvailable = (Convert.ToInt32(gachaResult["Available"]) == 1) ? true : false;
		requiredSpins = Convert.ToInt32(gachaResult["Value"]);
		timestamp = TFUtils.LoadLong(gachaResult, "Timestamp");
		claimed = Convert.ToInt32(gachaResult["Claimed"]);

		this.rewardList = new List<string>();
		// Each reward is a dictionary flattened to "item:amount", so an item X with amount 5 is
		// stored as "X:5".
		List<object> rewards = (List<object>)gachaResult["Rewards"];
		foreach (object obj in rewards)
		{
			Dictionary<string, object> item = (Dictionary<string, object>) obj;
			string itemId = Convert.ToString(item["item"]);
			string amount = Convert.ToString(item["amount"]);
			string reward = itemId + ":" + amount;
			this.rewardList.Add(reward);
		}
	}
}

public class GachaManager : Singleton<GachaManager>
{
	public WPAnalyticsTransaction LastAnalyticsTransaction;

	#region Properties
	public GachaEventStatus GachaEvent { get; set; }
	public bool UseToken { get; set; }
	public int Amount { get; set; }
	public List<RewardEntry> RewardEntries { get; set; }
	public List<GachaDetailInfo> GachaInfo { get; set; }
	#endregion

    /// <summary>
    /// Linear search that returns the first entry with a matching ID, or null when GachaInfo is
    /// unset or nothing matches.
    /// </summary>
    public GachaDetailInfo Exist(string _id)
	{
		if (GachaInfo == null)
			return null;

        foreach (var item in GachaInfo)
		{
			if (item.ID == _id)
				return item;
		}
		return null;
	}

	public bool HasRewards()
	{
		return RewardEntries != null && RewardEntries.Any();
	}

    public void OpenGacha(GachaEventStatus gachaEventStatus, bool useToken, int amount, int amountGuaranteed, MessageCallback callback)
	{
		// RewardEntries is replaced with an empty list, so HasRewards reports false until entries
		// are added. amountGuaranteed goes only to the request and is not stored.
		RewardEntries = new List<RewardEntry>();
		GachaEvent = gachaEventStatus;
		UseToken = useToken;
		Amount = amount;

		TFServerOp serverOp = Multiplayer.Multiplayer.OpenGacha(SessionManager.Instance.theSession, gachaEventStatus.Event.ID, useToken, amount, amountGuaranteed, callback);
		// The wait is registered before Execute so that it is already in place when the request
		// goes out.
		ICMultiplayer.Instance.BlockTillMessage(ICMPMessageType.OPEN_GACHA, null, serverOp);
		serverOp.Execute();
	}

	public void GetGachaDetails(MessageCallback callback = null)
	{
		TFServerOp serverOp = Multiplayer.Multiplayer.GetGachaDetails(SessionManager.Instance.theSession, callback);
		ICMultiplayer.Instance.BlockTillMessage(ICMPMessageType.GET_GACHA_DETAILS, null, serverOp);
		serverOp.Execute();
	}

	/// <summary>
	/// The list is modified and returned as the same object. The search stops at the first earlier
	/// match. For example, [dupe A, coin, new A] becomes [new A, dupe A, coin] at i = 2. Moving an
	/// item back only shifts entries at positions up to i, so the loop still reaches every later
	/// entry.
	/// </summary>
	public List<RewardEntry> ArrangeRewardOrder(List<RewardEntry> rewards)
	{
		int count = rewards.Count;

		for (int i = 1; i < count; i++)
		{
			RewardEntry re = rewards[i];
			if (re != null && re.ItemRewarded != null && re.ItemRewarded.Poster != null)
			{
				WrestlerData wd = re.ItemRewarded.Poster.WrestlerToRecruit;
				if (wd != null && re.ItemRewarded.PosterUsage == PosterUsageType.None)
				{
					int index = -1;
					for (int j = 0; j < i && index < 0; j++)
					{
						RewardEntry re1 = rewards[j];
						if (re1 != null && re1.ItemRewarded != null && re1.ItemRewarded.Poster != null)
						{
							WrestlerData wd1 = re1.ItemRewarded.Poster.WrestlerToRecruit;
							if (wd1 != null && re1.ItemRewarded.PosterUsage == PosterUsageType.Dupe)
							{
								if (string.Equals(wd.SSGroup.ID, wd1.SSGroup.ID))
								{
									index = j;
								}
							}
						}
					}

					if (index >= 0)
					{
						rewards.Remove(re);
						rewards.Insert(index, re);
					}
				}
			}
		}

		return rewards;
	}
}
