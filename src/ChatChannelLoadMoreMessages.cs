using System;

/// <summary>
/// What a chat scroller asks of its channel to page through older or newer messages
/// (ChatChannel implements it). direction is -1 for older, 1 for newer; the callback gets
/// success, direction and the number of messages loaded.
/// </summary>
public interface ChatChannelLoadMoreMessages
{
    bool ShouldLoadMoreChatMessages(int direction);

    bool LoadMoreChatMessages(int direction, long timeToken, int count, Action<bool, int, int> callback);
}
