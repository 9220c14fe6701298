/// <summary>
/// Faction-feud defeat sequence, run in order by the base serial command: the initial reveal called
/// with true, then the single-item reveal, then the summary.
/// </summary>
public class PostMatchFactionFeudDefeatFlow : PostMatchFlowCommand
{
    public PostMatchFactionFeudDefeatFlow(PostMatchController_r16 controller) : base(CreateCommands(controller))
    {
    }

    private static PostMatchRevealCommand[] CreateCommands(PostMatchController_r16 controller)
    {
        return new PostMatchRevealCommand[]
        {
            controller.CreateInitialReveal(true),
            controller.CreateReveal<PostMatchSingleItem>(),
            controller.CreateReveal<PostMatchSummary>()
        };
    }
}
