/*
 * Wraps one chat entry as a scroller item for the faction message list. The constructor registers
 * PopulateCellView, which hands this data to the FactionMessageTileControllerBase on the spawned
 * tile. It also marks the entry new when it was submitted under three seconds before current
 * server time. The properties read through to the chat entry, and GetPrefabName picks the tile
 * prefab from the entry type.
 */
using MisaFen;
using UnityEngine;

public class FactionMessageTileData : ChatEntryData
{
	private const int IS_NEW_THRESHOLD = 3;

	public FactionMessageTileData (ChatEntryInfo chatInfo) : base(chatInfo)
	{
		DataPopulateCallback += new DataPopulateDelegate(PopulateCellView);
		// A message from 1.5 seconds ago is new and one from 5 seconds ago is not; a submission
		// time ahead of server time gives a negative span and also counts as new.
		isNew = (TFUtils.ServerTimeUtc - chatInfo.TimeOfSubmission).TotalSeconds < IS_NEW_THRESHOLD;
	}

	public ChatEntryInfo.EType type
	{
		get {
			return chatInfo.Type;
		}
	}

	public ChatEntryInfo.PolarityType polarity
	{
		get {
			return chatInfo.Polarity;
		}
	}

	public string UDID
	{
		get {
			return chatInfo.UDID;
		}
	}

	public bool isUser
	{
		get {
			return chatInfo.isUser;
		}
	}

	public string message
	{
		get {
			// Entries flagged isUser return Message directly, while the rest go through
			// GetMessageWithPlayerBlocking.
			return chatInfo.isUser ? chatInfo.Message : chatInfo.GetMessageWithPlayerBlocking();
		}
	}

	public string username
	{
		get {
			return chatInfo.UserName;
		}
	}

	public string timeAgo
	{
		get {
			return chatInfo.GetTimeAgo();
		}
	}

	public long timeStampSubmissionMS
	{
		get {
			return chatInfo.TimestampSubmissionMS;
		}
	}

	public bool isFromPlayer
	{
		get {
			return chatInfo.UDID == SessionManager.Instance.PlayerID;
		}
	}

	public string RoleInBrackets
	{
		get {
			
			// A sender not found in the alliance yields an empty string rather than empty
			// brackets.
			AllianceUserData member = AllianceManager.Instance.GetAllianceUserData(chatInfo.UDID);
			if (member != null)
			{
				return string.Format("[{0}]", member.GetRoleName());
			}

			return string.Empty;
		}
	}

	public WrestlerItem wrestler
	{
		get {
			// A new WrestlerItem is built on every read, and only for help chats; other entries
			// return null.
			return chatInfo is AllianceHelpChat ? new WrestlerItem(DataManager<WrestlerDataManager, WrestlerData>.Instance.GetData(((AllianceHelpChat)chatInfo).WrestlerId)) : null;
		}
	}

	public bool isNew {
		get;
		set;
	}

	public void OnDestroy()
	{
		// Delegate removal matches by target and method, so this new delegate removes the one
		// added in the constructor.
		DataPopulateCallback -= new DataPopulateDelegate(PopulateCellView);
	}

	protected void PopulateCellView(EnhancedUI.EnhancedScroller.EnhancedScrollerCellView cellview, ScrollerDataBase data, GameObject go)
	{
		FactionMessageTileControllerBase messageTileController = go.GetComponent<FactionMessageTileControllerBase>();
		messageTileController.Populate(this);
	}

	public override string GetPrefabName()
	{
		// Milestone types share the achievement tile and trainer builds get their own tile; every
		// other type picks the self or regular message tile by isUser.
		switch (type)
		{
		case ChatEntryInfo.EType.MileStone_RosterSize:
		case ChatEntryInfo.EType.MileStone_PVE:
		case ChatEntryInfo.EType.MileStone_FC:
			return "frontEnd_faction_achievementTile";
		case ChatEntryInfo.EType.TrainerBuilds_v2:
			return "frontEnd_faction_trainerBuildTile";
		default:
			return isUser ? "frontEnd_faction_messageTileSelf" : "frontEnd_faction_messageTile";
		}
	}
}
