/*
 * Scroller data records for the mail list: mail-backed cells with a selection flag, and an event
 * cell whose prefab comes from the event's carousel.
 */
using UnityEngine;

public class MailBaseCell : ScrollerDataBase
{
    public MailData MailData;
    public bool Selected;
}

public class MailEventTileCell : MultiViewScrollerData
{
    public LimitedTimeEventItem MailEvent;

    public override string GetPrefabName()
    {
        return MailEvent.EventCarousel.MiniPrefab;
    }
}

public class MailRewardTileCell : MailBaseCell
{
}

public class MailMessageTileCell : MailBaseCell
{
}
