/// <summary>
/// Chat of the faction feud; it has a channel of its own (the faction's name), not the faction
/// chat's (the faction id), and keeps its messages as any channel does.
/// </summary>
public class FactionFeudChatChannel : ChatChannel
{
    /// <summary>
    /// PubNub holds one handler a channel: the faction chat's channel (the faction id, which
    /// joining a faction subscribes both chats to) is left to the faction chat, so this chat stays
    /// unsubscribed until it is subscribed under the faction's name.
    /// </summary>
    public override void Subscribe(string channelName)
    {
        if (channelName != ChatChannelManager.Instance.GetChannel(ChatChannelType.FACTION).channelName)
        {
            base.Subscribe(channelName);
        }
    }

    /// <summary>
    /// PubNub holds one handler a channel: when the faction chat holds the same channel, only
    /// this chat lets it go, and the faction chat (with the faction's pushes) stays subscribed.
    /// </summary>
    public override void Unsubscribe()
    {
        if (string.IsNullOrEmpty(channelName) || channelName != ChatChannelManager.Instance.GetChannel(ChatChannelType.FACTION).channelName)
        {
            base.Unsubscribe();
            return;
        }
        Clear();
        channelName = null;
        isStartReached = false;
    }
}
