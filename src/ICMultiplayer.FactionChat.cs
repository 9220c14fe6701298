/// @file KFFICMultiplayerFactionChat.cs
using System.Collections.Generic;
using UnityEngine;


public partial class ICMultiplayer
{
	#region GLOBAL
	/// <summary>
	/// History handlers always call the channel callback, with failure and null data on error, so
	/// the channel is never left waiting for a reply.
	/// </summary>
	[CommMessageHandler(ICMPMessageType.CHAT_HISTORY_GLOBAL)]
	protected void ProcessChatHistoryGlobal(ICMPMessageType message, List<System.Object>.Enumerator dataEnumerator)
	{
		// Each handler looks up the response for its message type; a negative errorCode marks
		// failure.
		ICMessageResponse response = Instance.GetMessageResponse(message);
		if(response.errorCode < 0)
		{
			LogErrorToConsole(response, message);
			// Null data accompanies the failure, so the channel callback must accept a null
			// dictionary when isSuccess is false.
			ChatChannelManager.Instance.GetChannel(ChatChannelType.GLOBAL).OnGetChatCallback(isSuccess: false, chatHistoryData: null);
			return;
		}

		// Current is read without MoveNext, so the caller must already have moved the enumerator
		// onto the payload. The payload must be a Dictionary<string, object> for the cast to
		// succeed.
		Dictionary<string, object> chatHistoryData = (Dictionary<string, object>)dataEnumerator.Current;
		ChatChannelManager.Instance.GetChannel(ChatChannelType.GLOBAL).OnGetChatCallback(isSuccess: true, chatHistoryData: chatHistoryData);
	}

	/// <summary>
	/// Sent-message replies only log errors; nothing updates on success.
	/// </summary>
	[CommMessageHandler(ICMPMessageType.CHAT_MESSAGE_GLOBAL)]
	protected void ProcessChatMessageGlobal(ICMPMessageType message, List<System.Object>.Enumerator dataEnumerator)
	{
		// The payload is not read here; only the error code matters.
		ICMessageResponse response = Instance.GetMessageResponse(message);
		if(response.errorCode < 0)
		{
			LogErrorToConsole(response, message);
			return;
		}
	}
	#endregion

	#region FACTION
	/// <summary>
	/// The faction handlers follow the global pattern on the FACTION channel: the history reply
	/// answers the channel on failure and on success alike.
	/// </summary>
	[CommMessageHandler(ICMPMessageType.CHAT_HISTORY_FACTION)]
	protected void ProcessChatHistoryFaction(ICMPMessageType message, List<System.Object>.Enumerator dataEnumerator)
	{
		ICMessageResponse response = Instance.GetMessageResponse(message);
		if (response.errorCode < 0)
		{
			LogErrorToConsole(response, message);
			ChatChannelManager.Instance.GetChannel(ChatChannelType.FACTION).OnGetChatCallback(isSuccess: false, chatHistoryData: null);
			return;
		}

		// Same enumerator precondition as the global history handler.
		Dictionary<string, object> chatHistoryData = (Dictionary<string, object>)dataEnumerator.Current;
		ChatChannelManager.Instance.GetChannel(ChatChannelType.FACTION).OnGetChatCallback(isSuccess: true, chatHistoryData: chatHistoryData);
	}

	/// <summary>
	/// Faction message replies only log errors, like the global ones.
	/// </summary>
	[CommMessageHandler(ICMPMessageType.CHAT_MESSAGE_FACTION)]
	protected void ProcessChatMessageFaction(ICMPMessageType message, List<System.Object>.Enumerator dataEnumerator)
	{
		ICMessageResponse response = Instance.GetMessageResponse(message);
		if (response.errorCode < 0)
		{
			LogErrorToConsole(response, message);
			return;
		}
	}
	#endregion

	#region FACTION FEUD CHAT
	/// <summary>
	/// Faction feud history goes to the FACTION_FEUD channel, with the same failure reply and the
	/// same enumerator precondition.
	/// </summary>
	[CommMessageHandler(ICMPMessageType.CHAT_HISTORY_FFEUD)]
	protected void ProcessChatHistoryFFeud(ICMPMessageType message, List<System.Object>.Enumerator dataEnumerator)
	{
		ICMessageResponse response = Instance.GetMessageResponse(message);
		if (response.errorCode < 0)
		{
			LogErrorToConsole(response, message);
			ChatChannelManager.Instance.GetChannel(ChatChannelType.FACTION_FEUD).OnGetChatCallback(isSuccess: false, chatHistoryData: null);
			return;
		}

		Dictionary<string, object> chatHistoryData = (Dictionary<string, object>)dataEnumerator.Current;
		ChatChannelManager.Instance.GetChannel(ChatChannelType.FACTION_FEUD).OnGetChatCallback(isSuccess: true, chatHistoryData: chatHistoryData);
	}

	/// <summary>
	/// Faction feud message replies likewise only log failures.
	/// </summary>
	[CommMessageHandler(ICMPMessageType.CHAT_MESSAGE_FFEUD)]
	protected void ProcessChatMessageFFeud(ICMPMessageType message, List<System.Object>.Enumerator dataEnumerator)
	{
		ICMessageResponse response = Instance.GetMessageResponse(message);
		if (response.errorCode < 0)
		{
			LogErrorToConsole(response, message);
			return;
		}
	}
	#endregion
}
