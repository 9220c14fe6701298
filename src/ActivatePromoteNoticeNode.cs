/*
 * Turns the activate/promote popup into a saved game notice. CreateActivatePromoteNotice stores
 * the mode and wrestler ID, and Serialize and Deserialize store the mode as its name.
 * PopulateAndStart pushes the popup only while it still applies, and a one-shot onScreenPopped
 * handler ends the notice when the popup closes.
 */
using System.Collections.Generic;
using System;

using MisaFen;

public class ActivatePromoteNoticeNode : GameNoticeNode
{
	public ActivatePromoteNoticeNode()
	{
	}

    /// <summary>
    /// Ignores pops of other screens, and unsubscribes on the first popup pop so it fires once.
    /// </summary>
    void OnActivatePromotePopped(UIScreen screen)
    {
        if (screen is ActivatePromoteController)
        {
            Singleton<UIManager>.Instance.onScreenPopped -= OnActivatePromotePopped;
            mActive = false;
        }
    }

	public override void GiveReward ()
	{
	}


	public override bool IsActive ()
	{
		return mActive;
	}

	/// <summary>
	/// The popup applies to Activate or PosterActivate only while the wrestler is not held, and to
	/// Promote only while it is held. A held wrestler in a fight card makes the node inactive while
	/// keeping its notice. A notice that no longer applies is removed.
	/// </summary>
	public override void PopulateAndStart ()
	{
        var mode = (ActivatePromoteController.Mode)mDataDict["mode"];
        var wrestlerID = (string)mDataDict["wrestlerID"];

        var wrestler = Singleton<PlayerInfoScript>.Instance.SaveData.ResourcesData.GetWrestler(wrestlerID);

        if ((mode == ActivatePromoteController.Mode.Activate && wrestler == null)
            || (mode == ActivatePromoteController.Mode.Promote && wrestler != null)
            || (mode == ActivatePromoteController.Mode.PosterActivate && wrestler == null))
        {
            if (mode == ActivatePromoteController.Mode.Promote && wrestler.InFightCard == true)
            {
                mActive = false;
            }
            else
            {
                mActive = true;

                // The dictionary becomes the ScreenInfo directly, so its keys must match the
                // controller's MODE and WRESTLER_ID.
                var info = new UIScreen.ScreenInfo(mDataDict);
                Singleton<UIManager>.Instance.QueuePush(ActivatePromoteController.PREFAB_NAME, info);
                Singleton<UIManager>.Instance.onScreenPopped += OnActivatePromotePopped;
            }
        }
        else
        {
            Singleton<PlayerInfoScript>.Instance.SaveData.PlayerData.RemoveNotice(wrestlerID);
            mActive = false;
        }
	}


	/// <summary>
	/// The mode is written as its enum name, and Deserialize parses it back ignoring case.
	/// </summary>
	public override void Serialize (Dictionary<string, object> dict)
	{
        dict.Add("mode", mDataDict["mode"].ToString());
		dict.Add("wrestlerID", mDataDict["wrestlerID"]);
	}

	public override void Deserialize (Dictionary<string, object> dict)
	{
		mDataDict = new Dictionary<string, object>();
		mDataDict.Add("mode", (ActivatePromoteController.Mode)Enum.Parse(typeof(ActivatePromoteController.Mode), (string)dict["mode"], true));
		mDataDict.Add("wrestlerID", dict["wrestlerID"]);
	}

	/// <summary>
	/// Clears any notice stored under this wrestler ID first, then saves a new node that waits wait
	/// seconds.
	/// </summary>
	public static void CreateActivatePromoteNotice(ActivatePromoteController.Mode mode, string wrestlerID, float wait = 0.0f)
	{
        Dictionary<string, object> dataDict = new Dictionary<string, object>();

        dataDict.Add("mode", mode);
        dataDict.Add("wrestlerID", wrestlerID);

        Singleton<PlayerInfoScript>.Instance.SaveData.PlayerData.RemoveNotice(wrestlerID);

        ActivatePromoteNoticeNode promoteNode = GameNoticeManager.CreateNoticeNode<ActivatePromoteNoticeNode>(wrestlerID, dataDict);
        promoteNode.WaitSec = wait;
        GameNoticeManager.SaveNoticeNode(promoteNode);
	}
}
