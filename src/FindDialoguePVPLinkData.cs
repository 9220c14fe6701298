/*
 * Each constructor keeps either a fame milestone or a league reward entry, sets a PVP redirect and
 * calls Populate. Populate reads ICMultiplayer's cached tournament and player data and chooses the
 * milestone or the league template. It then fills in the season name and the time left, which both
 * templates use.
 */
using MisaFen;

/// <summary>
/// Find-item link to the running PVP tournament: a fame milestone or a league (leaderboard) reward
/// that gives the item.
/// </summary>
public class FindDialoguePVPLinkData : FindDialogueLinkData
{
    protected PVPMilestoneEntry milestone;
    protected PVPLeaderboardEntry leaderboardEntry;

    public FindDialoguePVPLinkData(PVPMilestoneEntry _milestone)
    {
        milestone = _milestone;
        redirect = new RedirectToPVP();
        Populate();
    }

    public FindDialoguePVPLinkData(PVPLeaderboardEntry _leaderboardEntry)
    {
        leaderboardEntry = _leaderboardEntry;
        redirect = new RedirectToPVP();
        Populate();
    }

    public override void Populate()
    {
        // PVP tournaments are ranked events, so they share that link type.
        LinkType = FindDialogueLinkType.RBE;
        PVPTournamentEntry tournament = ICMultiplayer.lastActiveTournamentEntry;
        string seasonName = tournament != null ? LORNETIALocalization.Get(tournament.SeasonName) : string.Empty;
        // The season name and the timer stay empty when no tournament is cached.
        string timer = tournament != null ? PlayerInfoScript.BuildSeasonDaysString((int)tournament.GetSecondsUntilTournamentEnd()) : string.Empty;
        string d;
        if (milestone != null)
        {
            // The text shows the fame still needed: a requirement of 500 with 320 fame gives 180.
            // Without player data, fame counts as 0.
            int fame = ICMultiplayer.lastTournamentPlayerData != null ? ICMultiplayer.lastTournamentPlayerData.fame : 0;
            d = LORNETIALocalization.Get("!!TOKEN_REDIRECT_PVP");
            d = d.Replace("<amount>", (milestone.FamePointRequired - fame).ToString());
        }
        else
        {
            d = LORNETIALocalization.Get("!!TOKEN_REDIRECT_PVP_LEAGUE_REWARD");
            // A missing entry or league passes an empty name to localization.
            string league = leaderboardEntry != null && leaderboardEntry.LeaderboardLeague != null ? leaderboardEntry.LeaderboardLeague.LeagueName : string.Empty;
            d = d.Replace("<league>", LORNETIALocalization.Get(league));
        }
        d = d.Replace("<seasonName>", seasonName);
        d = d.Replace("<timer>", timer);
        Description = d;
    }
}
