/*
 * A global chat channel whose name is a fixed prefix plus a language-based data ID and a
 * sub-channel number. Subscribe and Publish go through Multiplayer's global chat when UIManager's
 * Chat_V2 is set and through the base channel otherwise. On connect it requests channel history,
 * and it counts unread messages from other players.
 */
using JsonFx.Json;
using MisaFen;
using Multiplayer;
using System.Collections.Generic;
using UnityEngine;

public class GlobalChatChannel : ChatChannel
{
    public const string CHANNEL_PREFIX = "ChatGlobal";

    public override int initialMessageCount => MiscParams.PubnubGlobalChannelInitialPull;
    public override int loadMoreMessageCount => MiscParams.PubnubGlobalChannelSubsequentPull;

    /// <summary>
    /// A channelIndex outside 1 to SubChannelCount, including the default -1, is replaced by a
    /// random index plus one. With no data for the current language, the name is just the prefix.
    /// </summary>
    public static string PickChannelName(int channelIndex = -1)
    {
        string channelName = CHANNEL_PREFIX;
        string languageCode = Language.CurrentLanguage().ToString();
        var data = DataManager<ChatChannelDataManager, ChatChannelData>.Instance.GetDataByLanguageCode(languageCode);
        if (data != null)
        {
            channelName += "_" + data.ID;
            channelName += (1 > channelIndex || channelIndex > data.SubChannelCount) ? LORNETIARandom.GetRandomIndex(data.SubChannelCount) + 1 : channelIndex;
        }

        return channelName;
    }

    public void Subscribe(int channelIndex = -1)
    {
        Subscribe(PickChannelName(channelIndex));
    }

    protected override void UpdateStackCount(uint _time, bool isUser, ChatEntryInfo.EType etype, bool isBlocked)
    {
        // Only entries newer than the last received time count, and the time advances even for the
        // player's own or blocked messages. With a last time of 100, an entry at 90 is ignored.
        if (PlayerInfoScript.Instance.SaveData.PlayerData.ChatLastReceivedAt < _time)
        {
            if (!isUser && !isBlocked)
            {
                StackCountManager.Instance.Increment(StackCountType.stack_GlobalChat);
            }
            PlayerInfoScript.Instance.SaveData.PlayerData.ChatLastReceivedAt = _time;
        }
    }

    protected override void ConnectHandler(string message)
    {
        base.ConnectHandler(message);

        loadMoreDirection = 1;
        PubNubManager_v2.Instance.History(channelName, 1);
    }

    public override void Subscribe(string channelName){
        if(UIManager.Instance.Chat_V2) {
            base.Subscribe(Multiplayer.ChatChannel.Global);
        }
        else {
            base.Subscribe(channelName);
        }
    }

    public override void Publish(string message){
        if(UIManager.Instance.Chat_V2) {
            TFServerOp op = Multiplayer.Multiplayer.PostChat(SessionManager.Instance.theSession, Multiplayer.ChatChannel.Global, message, delegate(bool success, Dictionary<string,object> dict) {
                // The post callback runs only when the server reports success.
                if(success) OnPostChatCallback(message);
            });
            op.Execute();
        }
        else {
            base.Publish(message);
        }
    }
}
