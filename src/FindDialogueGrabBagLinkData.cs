using MisaFen;

/// <summary>
/// Find-item link to a grab bag (sold in the store) whose pool holds the item.
/// </summary>
public class FindDialogueGrabBagLinkData : FindDialogueLinkData
{
    protected GrabBagData grabBag;

    public FindDialogueGrabBagLinkData(GrabBagData _grabBag)
    {
        grabBag = _grabBag;
        redirect = new RedirectToGrabBag(grabBag.ID);
        Populate();
    }

    public override void Populate()
    {
        LinkType = FindDialogueLinkType.Store;
        Description = LORNETIALocalization.Get(grabBag.DisplayName);
    }
}
