/*
 * Popup that shows a rank-up, with the new rank number and a tile for each reward of that level.
 * Show queues the screen and passes the level and an optional notice ID through ScreenInfo.
 * PushRoutine reads them back, finds the matching GameNoticeNode, and starts LevelupSequence once.
 * LevelupSequence fills in the content and waits for the intro tween to end before it plays the
 * rank-up tween. When the player closes the popup, the notice's GiveReward runs. During the
 * first-time tutorial, Show also grants the rewards right away.
 */
using System.Collections;
using UnityEngine;
using MisaFen;

public class PlayerRankupController : PopupContentScreen
{
	public const string PREFAB_NAME = "all_player_levelup";
	public const string LEVEL_INFO = "new_level";
	public const string NODE_ID = "node_id";
	
	/// <summary>
	/// The save-data notice this popup was opened for. It stays null when Show got no node ID or no
	/// match was found.
	/// </summary>
	GameNoticeNode mNoticeNode;

	protected PlayerRankRewardsData mReward;
	/// <summary>
	/// The new level. The screen first shows it minus one, then counts up to it.
	/// </summary>
	int nLevel;

	[SerializeField]
	private GameObject TilePrefab;

	[SerializeField]
	private Transform TileGrid;

	[SerializeField]
	private TMPro.LORNETIATextMeshProUGUI mRankText;

	[SerializeField]
	private TMPro.LORNETIATextMeshProUGUI mDescriptionText;

	[SerializeField]
	private UITweenController rankUpPresentTween;

	/// <summary>
	/// Guards against starting the sequence twice.
	/// </summary>
	private Coroutine coSequence;

	public static void Show(int _new_player_level, string _node = null)
	{
		var info = new UIScreen.ScreenInfo();
		info.Add(LEVEL_INFO, _new_player_level);
		info.Add(NODE_ID, _node);
		Singleton<UIManager>.Instance.QueuePush(PREFAB_NAME, info);

		// While the tutorial is not complete, rewards are added to inventory at once and do not
		// wait for a notice.
		if (Singleton<TutorialController>.HasInstance && !Singleton<TutorialController>.Instance.IsFTUEComplete())
		{
			AddRewardForFTUE(_new_player_level);
		}
	}

	public void OnDestroy()
	{
		// Passes the rank-up notice type to GameNoticeManager when the popup is torn down.
		var node = GameNoticeManager.ShowNoticeIfSameType(typeof(RankupRewardNoticeNode));
	}

	public override void Back()
	{
		if (mNoticeNode != null)
		{
			// GiveReward removes the notice from save data and saves, so the notice does not come
			// back after the popup closes.
			mNoticeNode.GiveReward();
		}

		base.Back();
	}

	public static void Close()
	{
		var screen = Singleton<UIManager>.Instance.GetScreen<PlayerRankupController>();

		if (screen != null)
		{
			screen.popupFrame.OnClickClose();
		}
	}

	public static void AddRewardForFTUE(int _new_player_level)
	{
		//Get reward data
		int _targetLevel = _new_player_level - 1;
		// This looks up level minus one through GetData, while Populate uses GetRewardData with
		// the level itself.
		var _rewardData = DataManager<PlayerRankRewardsDataManager, PlayerRankRewardsData>.Instance.GetData(_targetLevel);

		if (_rewardData != null)
		{
			WPAnalyticsTransaction wpat = new WPAnalyticsTransaction("rewards", "tutorial", null);
			foreach (RewardEntry _reward in _rewardData.Rewards)
			{
				//Actually give reward
				Singleton<PlayerInfoScript>.Instance.SaveData.ResourcesData.AddRewardInventoryItemLocal(_reward, wpat, true);
			}
		}
	}

	public override IEnumerator PushRoutine(UIScreen.ScreenInfo info)
	{
		nLevel = info.Get<int>(LEVEL_INFO);
		var nodeId = info.Get<string>(NODE_ID);

		if (!string.IsNullOrEmpty(nodeId))
		{
			// Matches on ID. RankupRewardNoticeNode sets that ID to the level as text and passes
			// it here.
			mNoticeNode = Singleton<PlayerInfoScript>.Instance.SaveData.PlayerData.Notices.Find(
				delegate(GameNoticeNode m)
				{
					return m.ID == nodeId;
				});
		}

		if (null == coSequence)
		{
			coSequence = StartCoroutine(LevelupSequence());
		}

		yield return null;
	}

	private void Populate()
	{
		SetTitle("!!RANK_UP", false, 300f);

		var _TargetRewardData = DataManager<PlayerRankRewardsDataManager, PlayerRankRewardsData>.Instance.GetRewardData(nLevel);
		int curRankLevel = nLevel - 1;//Ranks are 1 higher number than the actual level
		// For example, with nLevel 5 the screen shows 4 here and 5 after the intro tween.
		mRankText.text = curRankLevel.ToString();

		mDescriptionText.text = string.Empty;

		if (_TargetRewardData != null)
		{
			if (!string.IsNullOrEmpty(_TargetRewardData.Description))
			{
				mDescriptionText.text = LORNETIALocalization.Get(_TargetRewardData.Description);
			}

			//Create tiles for each reward
			foreach (RewardEntry rewardEntry in _TargetRewardData.Rewards)
			{
				// Each reward gets a tile from TilePrefab. The tile must have children named
				// "item" and "label", or Find returns null and the next line throws.
				GameObject _tile = TileGrid.InstantiateAsChild(TilePrefab);
				_tile.SetActive(true);

				GameObject _item = _tile.transform.Find("item").gameObject;
				GameObject newTile = _item.InstantiateAsChild(UIPrefabs.GetPrefab("all_item_tile"));
				ItemTileScript tileScript = newTile.GetComponent<ItemTileScript>();

				if (tileScript != null)
				{
					tileScript.Populate(rewardEntry.ItemRewarded, ItemNumberOrientation.Overlapping, rewardEntry.Amount, null);
				}

				GameObject _label = _tile.transform.Find("label").gameObject;
				_label.GetComponent<TMPro.LORNETIATextMeshProUGUI>().text = LORNETIALocalization.Get(rewardEntry.ItemRewarded.GetItemName());
			}
		}
	}

	private IEnumerator LevelupSequence()
	{
		Populate();

		// The IntroTween may not be loaded yet, so wait for it.
		while (IntroTween == null)
		{
			yield return null;
		}

		while (IntroTween.AnyTweenPlaying())
		{
			yield return null;
		}

		//Count Level Up
		mRankText.text = nLevel.ToString();
		rankUpPresentTween.Play();
		mRankText.text = nLevel.ToString();//sneaky, I know (due to a number effect)
	}
}
