/// <summary>
/// Chat of the faction feud; it is subscribed under the faction id like the faction chat and
/// keeps its messages as any channel does.
/// </summary>
public class FactionFeudChatChannel : ChatChannel
{
}
