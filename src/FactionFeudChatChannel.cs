/// <summary>
/// Chat of the faction feud; it is subscribed under the faction id like the faction chat and
/// keeps its messages as any channel does.
/// </summary>
public class FactionFeudChatChannel : ChatChannel
{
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
