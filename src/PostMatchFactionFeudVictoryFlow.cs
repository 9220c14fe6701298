/// <summary>
/// Faction-feud victory sequence, run in order by the base serial command: initial reveal (true),
/// single item, loot boxes, XP and summary; for this flow type the loot-box reveal takes its
/// health-bonus branch.
/// </summary>
public class PostMatchFactionFeudVictoryFlow : PostMatchFlowCommand
{
    public PostMatchFactionFeudVictoryFlow(PostMatchController_r16 controller) : base(CreateCommands(controller))
    {
    }

    private static PostMatchRevealCommand[] CreateCommands(PostMatchController_r16 controller)
    {
        return new PostMatchRevealCommand[]
        {
            controller.CreateInitialReveal(true),
            controller.CreateReveal<PostMatchSingleItem>(),
            controller.CreateReveal<PostMatchLootBoxes>(),
            controller.CreateReveal<PostMatchXP>(),
            controller.CreateReveal<PostMatchSummary>(),
        };
    }
}
