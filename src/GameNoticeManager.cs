/*
 * Runs a queue of server calls one at a time, refreshing notifications, daily rewards, RBE events,
 * mailboxes and the cash contract, and shows notice popups held in the player's save data.
 * RefreshQue rebuilds the queue, and Update starts the head call each frame once the player, the
 * front end and deep links allow it. Every call's callback ends in ServerOpDone, which drops the
 * head and starts the next call; an empty queue marks receiving as done. Static helpers create,
 * save and show GameNoticeNode objects, and coroutines track whether a popup is on screen.
 */
using System;
using System.Collections;
using System.Collections.Generic;
using MisaFen;
using UnityEngine;

/// <summary>
/// The one-argument constructor leaves block false and messageType NONE, while the two-argument one
/// sets block true.
/// </summary>
public struct ServerOpQueItem
{
    public TFServerOp op;
    public bool       block;

    public ICMPMessageType messageType;
    public ServerOpQueItem(TFServerOp _op, ICMPMessageType _messageType)
    {
        op          = _op;
        block       = true;
        messageType = _messageType;
    }

    public ServerOpQueItem(TFServerOp _op)
    {
        op = _op;
        block = false;
        messageType = ICMPMessageType.NONE;
    }
};


public class GameNoticeManager : MisaFen.Singleton<GameNoticeManager>
{
    /// <summary>
    /// True while the head of que is running. StartServerOp sets it, and ServerOpDone and
    /// RefreshQue clear it, so only one call runs at a time.
    /// </summary>
    private bool                    active = false;
    protected List<ServerOpQueItem> que = new List<ServerOpQueItem>();

    private bool GameNoticeReceiveDone;

    private bool mShowingNotification;

    /// <summary>
    /// Ensures the saved broadcast timestamp is copied into ICMultiplayer once per manager, by
    /// whichever of the two notification getters runs first.
    /// </summary>
    private bool isBroadcastTimestampRestored;

    private void Start()
    {
        RefreshQue();

    }

    public void LoadFromPlayerDict(Dictionary<string, object> syn_data)
    {
        
    }

    public void DeserializeGameNotice(Dictionary<string, object> syn_data)
    {
    }


    public string SerializeGameNotice(PlayerSaveData usedSaveData)
    {
        string returnStr = "";

        return returnStr;
    }

    public void JumpToSurvey(string _loc_id)
    {
        string url = LORNETIALocalization.Get(_loc_id);
        // The localized entry is used as a URL with the player name appended as a user_id query
        // parameter; nothing opens on low-end devices.
        if (url != "" && url != null)
        {
            url += ("?user_id=" + PlayerInfoScript.Instance.SaveData.PlayerData.PlayerName);

            if (KFFLODManager.IsLowEndDevice() == false)
            {
                Application.OpenURL(url);
            }
        }
    }

    /// <summary>
    /// The new() constraint lets any node subclass be built here; MyType records the runtime type,
    /// which the type checks in this class compare against.
    /// </summary>
    public static T CreateNoticeNode<T>(string _id, Dictionary<string, object> _dict) where T : GameNoticeNode, new()
    {
        T         newNode = new T();
        newNode.ID        = _id;
        newNode.MyType    = newNode.GetType();
        newNode.mDataDict = _dict;
        newNode.WaitSec   = 0f;
        return newNode;
    }

    public static void SaveNoticeNode(GameNoticeNode _node)
    {
        PlayerInfoScript.Instance.SaveData.PlayerData.AddNotice(_node);
    }

    public static GameNoticeNode ShowNoticeIfSameType(Type _type)
    {
        if (PlayerInfoScript.Instance.IsReady())
        {


            // With FTUE_V2 off, no notice shows until the tutorial is complete; with it on, an
            // unfinished tutorial blocks notices only in the front end.
            if (!UIManager.Instance.FTUE_V2)
            {
                if (!TutorialController.Instance.IsFTUEComplete())
                {
                    return null;
                }
            }
            else
            {
                if (!TutorialController.Instance.IsFTUEComplete())
                {
                    if (LORNETIASingleton<SceneFlowManager>.Instance.InFrontEnd())
                    {
                        return null;
                    }
                }
            }

            foreach (GameNoticeNode node in PlayerInfoScript.Instance.SaveData.PlayerData.Notices)
            {
                if (node != null && node.MyType == _type)
                {
                    // Only the first matching node is shown; it stays in the list, where its
                    // popup finds it by ID, until its GiveReward removes it.
                    node.PopulateAndStart();
                    return node;
                }
            }
        }

        return null;
    }
    public void Update()
    {
        if (PlayerInfoScript.Instance == null || PlayerInfoScript.Instance.IsReady() == false)
        {
            return;
        }

        // In the front end the queue waits until the wrestler controller exists and has finished
        // preloading its screens; a running deep-link jump also pauses it.
        if (SceneFlowManager.Instance.InFrontEnd() && (FrontEndWrestlerController.HasInstance == false || FrontEndWrestlerController.Instance.isPreloadScreensDone == false))
        {
            return;
        }

        if(DeepLinkManager.Instance.JumpActive)
        {
            return;
        }

        ProcessNoticeStatus();

    }

	/// <summary>
	/// This is a hack since Coin Shop Comes failed sometimes in this function's synchronous network call.
	/// All other checks just happen to be false at the same time. For example PVP broadcast.
	/// </summary>
	public void ForceRefreshCashContract()
	{
		TFServerOp op = null;
		// The callback takes no result, so the check's completion only advances the queue.
		op = MainMenuController.Instance.CashContractCheck(this.OnCashContractCheckFinished);
		if (op != null)
		{
			que.Add(new ServerOpQueItem(op));
		}
	}
	
    public void RefreshQue()
    {
        TFServerOp op = null;
        // Resetting que and active stops tracking any call in flight; that call's later callback
        // still reaches ServerOpDone and removes whatever is then at the head.
        que.Clear();
        active = false;

        // Nothing is queued during battle. Queue order: PVP notifications (only once the PVP hub
        // is unlocked), daily rewards and the cash contract, all after the tutorial; RBE events
        // and progress always; then the PVP, FACTIONFEUD and Inbox mailboxes after the tutorial.
        if(SceneFlowManager.Instance.GetCurrentScene() != SceneFlowManager.Scene.Battle)
        {
            bool ftue_complete = TutorialController.Instance.IsFTUEComplete();

            if (ftue_complete)
            {
                if (BottomMenuController.Instance != null && BottomMenuController.Instance.IsMenuUnlocked(MenuType.PVPHub))
                {
	                op = this.GetPVPNotifications();
	                if (op != null)
	                {
	                    que.Add(new ServerOpQueItem(op));
	                }
                }

	            op = GetDailyRewardNotifications();
				if (op != null)
				{
					que.Add(new ServerOpQueItem(op));
				}

                ForceRefreshCashContract();
            }

            op = MainMenuController.Instance.GetRBEEvents(OnRBEUpdateFinished);
            if (op != null)
            {
                que.Add(new ServerOpQueItem(op));
            }

            op = MainMenuController.Instance.GetRBEEventProgress(GenericCallback);
            if (op != null)
            {
                que.Add(new ServerOpQueItem(op));
            }

			if (ftue_complete)
			{
				op = MailManager.Instance.FetchMailbox("PVP", GenericCallback);
				if (op != null)
				{
					que.Add(new ServerOpQueItem(op));
				}
		
				op = MailManager.Instance.FetchMailbox("FACTIONFEUD", GenericCallback);
				if (op != null)
				{
					que.Add(new ServerOpQueItem(op));
				}
		
				op = MailManager.Instance.FetchMailbox("Inbox", GenericCallback);
				if (op != null)
				{
					que.Add(new ServerOpQueItem(op));
				}
			}
        }        
    }
    public void StartServerOp()
    {
        if(!active)
        {
            if(que.Count > 0)
            {
                ServerOpQueItem item = que[0];
                // None of the items queued in this class set block.
                if (item.block)
                {
                    ICMultiplayer.Instance.BlockTillMessage(ICMPMessageType.GET_NOTIFICATIONS, null, item.op);
                }
                item.op.Execute();
                // active stays true until the call's callback reaches ServerOpDone; while it does,
                // Update's calls here do nothing.
                active = true;
            }
        }
    }

    public void ServerOpDone(bool _success = true)
    {
        if (que.Count > 0)
        {
            // A failed call is dropped as well, so it never holds up the calls behind it; the
            // next RefreshQue queues it again.
            que.RemoveAt(0);
        }
        // Clearing active before StartServerOp lets the next queued call start at once, chaining
        // the queue without waiting for Update.
        active = false;
        StartServerOp();
    }


    private void ProcessNoticeStatus()
    {
        if(que.Count <= 0)
        {
            // This is never reset in this class, not even by RefreshQue, so
            // IsGameNoticeReceiveDone stays true after the first time the queue empties.
            GameNoticeReceiveDone = true;
        }
        else
        {
            StartServerOp();
        }
    }

	private void OnCashContractCheckFinished()
	{
		ServerOpDone();
	}
	
    private void OnRBEUpdateFinished(bool success, Dictionary<string, object> dict)
    {
        ServerOpDone(success);
    }

    private void GenericCallback(bool success, Dictionary<string, object> dict)
    {
        ServerOpDone(success);
    }

    public bool IsGameNoticeReceiveDone()
    {
        return GameNoticeReceiveDone;
    }
    #region Show-and-Remove Notifications

    IEnumerator ShowNotification(GameNoticeNode _node)
    {
        // Waits while a loading screen exists or a deep-link jump runs, then shows the node and
        // polls each frame until it is inactive; after that, other notices may show.
        while (LoadingScreenController.HasInstance || DeepLinkManager.Instance.JumpActive)
        {
            yield return null;
        }

        _node.PopulateAndStart();
        while (_node.IsActive())
        {
            yield return null;
        }

        mShowingNotification = false;
    }

    IEnumerator ShowNotificationWithNoticeIndex(GameNoticeNode _node)
    {
        while (LoadingScreenController.HasInstance || DeepLinkManager.Instance.JumpActive)
        {
            yield return null;
        }
        _node.PopulateAndStart();
        while (_node.IsActive())
        {
            yield return null;
        }
        mShowingNotification = false;
    }

    public void ShowPlayerRankUpPopup()
    {
        PlayerSaveData savData = PlayerInfoScript.Instance == null ? null : PlayerInfoScript.Instance.SaveData;
        List<GameNoticeNode> nodeList = (savData == null || savData.PlayerData == null) ? null : savData.PlayerData.Notices;
        
        if(nodeList != null && nodeList.Count>0 && !mShowingNotification)
        {
            
            bool findLeaguePopup = false;
            for (int i = 0; i < nodeList .Count; i++)
            {   
                // Only the first RankupRewardNoticeNode is shown. findLeaguePopup makes later
                // matches in the loop do nothing, and mShowingNotification blocks further calls
                // until the popup closes.
                if (findLeaguePopup == false && nodeList[i].MyType == typeof(RankupRewardNoticeNode))
                {
                    findLeaguePopup = true;
                    mShowingNotification = true;
                    StartCoroutine(ShowNotificationWithNoticeIndex(nodeList[i]));
                }

            }     
        }
    }
    #endregion

    public void GetPVPNotificationsCallback(bool success, Dictionary<string, object> dict)
    {
        if(success)
        {
            // On success the latest broadcast timestamp is saved. If any notifications came back,
            // every saved notice except daily reward and rank-up nodes is removed before saving.
            PlayerInfoScript.Instance.SaveData.PlayerData.MultiplayerBroadcastTimeLast = ICMultiplayer.Instance.broadcastLastTimestamp;

            if (ICMultiplayer.Instance.notifications.Count > 0)
            {
                // Matches are collected first and removed afterwards, because removing entries
                // inside the index loop would skip some of them.
                List<GameNoticeNode> tmp = new List<GameNoticeNode>();
                for(int tmpIndex = 0; tmpIndex< PlayerInfoScript.Instance.SaveData.PlayerData.Notices.Count; tmpIndex++)
                {
                    Type type = PlayerInfoScript.Instance.SaveData.PlayerData.Notices[tmpIndex].MyType;
                    if (!(type == typeof(DailyRewardNoticeNode) || type == typeof(RankupRewardNoticeNode)))
                    {
                        tmp.Add(PlayerInfoScript.Instance.SaveData.PlayerData.Notices[tmpIndex]);
                    }
                }

                foreach (GameNoticeNode gameNoticeNode in tmp)
                {
                    PlayerInfoScript.Instance.SaveData.PlayerData.Notices.Remove(gameNoticeNode);
                }
            }

            PlayerInfoScript.Instance.SaveWP();
        }

        // This runs on failure too, so a failed call still advances the queue.
        ServerOpDone();
    }
    public TFServerOp GetPVPNotifications()
    {   
        // Before the first retrieval, the timestamp saved by an earlier successful callback is
        // pushed into ICMultiplayer, so the request starts from that point.
        if (!isBroadcastTimestampRestored)
        {
            isBroadcastTimestampRestored = true;
            ICMultiplayer.Instance.broadcastLastTimestamp = PlayerInfoScript.Instance.SaveData.PlayerData.MultiplayerBroadcastTimeLast;
        }
        return ICMultiplayer.Instance.RetrieveNotifications(this.GetPVPNotificationsCallback);
    }

	// Daily Reward.
	public TFServerOp GetDailyRewardNotifications()
	{
        if (!isBroadcastTimestampRestored)
        {
            isBroadcastTimestampRestored = true;
            ICMultiplayer.Instance.broadcastLastTimestamp = PlayerInfoScript.Instance.SaveData.PlayerData.MultiplayerBroadcastTimeLast;
        }
		return CurrencyManager.Instance.GetDailyRewards(DailyRewardMessageCallback);
	}

	private void DailyRewardMessageCallback(bool success, Dictionary<string, object> dict)
	{
		// This is almost certainly a greedy catch-all, but it's to
		// be safe and make sure the noticies get shown.
		// It's like a forced call to check 
		if(MainMenuController.HasInstance)
		{
			// StartNoticeSequence runs whether or not the request succeeded, and then the queue
			// advances.
			MainMenuController.Instance.StartNoticeSequence();
		}

		this.ServerOpDone();
	}
	
    public void ProcessNotices()
    {
		// Daily Reward.
		foreach (GameNoticeNode node in PlayerInfoScript.Instance.SaveData.PlayerData.Notices.ToArray())
        {
            // A daily reward node takes priority: it is shown, limited-time league progress and
            // daily achievements are reset, a Login achievement is set to 1, and the save is
            // written before the loop stops.
            if (node.MyType == typeof(DailyRewardNoticeNode))
            {
                mShowingNotification = true;
                StartCoroutine(ShowNotification(node));
                PlayerInfoScript.Instance.SaveData.PVEProgressionData.ClearLimitedTimeLeagueProgress();
                GameAchievementDataDataManager.Instance.ClearDailyAchievements();
                GameAchievementDataDataManager.Instance.SetAchievement(AchievementConditionType.Login, 1);

                PlayerInfoScript.Instance.SaveWP();
                break;
            }
            else if (node.MyType == typeof(ActivatePromoteNoticeNode))
            {
                // A promote node is shown and also ends the loop, because mShowingNotification has
                // just been set to true.
                mShowingNotification = true;
                StartCoroutine(ShowNotification(node));                
                // We only want one promote notice at a time.
                if (mShowingNotification)
                {
                    break;
                }
            }
        }
    }
}
