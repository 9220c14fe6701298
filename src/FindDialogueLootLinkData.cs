using MisaFen;

/// <summary>
/// Find-item link to a loot (gacha) event that can drop the item.
/// </summary>
public class FindDialogueLootLinkData : FindDialogueLinkData
{
    protected GachaEventData lootEvent;

    public FindDialogueLootLinkData(GachaEventData _lootEvent)
    {
        lootEvent = _lootEvent;
        redirect = new RedirectToGacha(lootEvent.ID);
        Populate();
    }

    public override void Populate()
    {
        LinkType = FindDialogueLinkType.Loot;
        Description = LORNETIALocalization.Get(lootEvent.Name);
    }

    public override string GetIconPath()
    {
        return lootEvent.GachaBoxIconTexture;
    }
}
