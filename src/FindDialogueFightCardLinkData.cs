/*
 * The constructor stores the quest, tier and item and points the redirect at the fight card of the
 * quest's league. Populate then fills the placeholders of the localized template.
 */
using MisaFen;

/// <summary>
/// Find-item link to a fight card whose reward tier gives the item (tier zero-based, shown
/// one-based).
/// </summary>
public class FindDialogueFightCardLinkData : FindDialogueLinkData
{
    protected QuestData quest;
    protected int tier;
    protected string item;

    public FindDialogueFightCardLinkData(QuestData _q, int _tier, string _item)
    {
        quest = _q;
        tier = _tier;
        item = _item;
        // quest must be non-null, because its League is read here and again in Populate.
        redirect = new RedirectToFightCard(false, quest.League);
        Populate();
    }

    public override void Populate()
    {
        string d = LORNETIALocalization.Get("!!TOKEN_REDIRECT_FIGHTCARD");
        d = d.Replace("<fc_name>", LORNETIALocalization.Get(quest.League.Name));
        // Tier 0 is shown as 1.
        d = d.Replace("<tier>", (tier + 1).ToString());
        d = d.Replace("<levelNumber>", quest.LevelNo);
        FightCard fightCard = FightCardManager.Instance.GetFightCardOfLeagueID(quest.League.ID);
        // The timer stays empty when the league has no fight card.
        d = d.Replace("<timer>", fightCard != null ? PlayerInfoScript.BuildSeasonDaysString((int)fightCard.GetTimeRemaining()) : string.Empty);
        Description = d;
        LinkType = FindDialogueLinkType.PVE;
    }
}
