public class ChatEntryData : MultiViewScrollerData
{
    public ChatEntryData(ChatEntryInfo chatInfo)
    {
        this.chatInfo = chatInfo;
    }

    public ChatEntryInfo chatInfo { get; private set; }

    public override string GetPrefabName()
    {
        return "frontEnd_chatEntry_tile";
    }
}
