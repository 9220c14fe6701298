/// <summary>
/// The post-match flow after losing a PVE battle
/// </summary>
public class PostMatchFightCardDefeatFlow : PostMatchFlowCommand
{
    public PostMatchFightCardDefeatFlow(PostMatchController_r16 controller) : base(CreateCommands(controller))
    {
    }

    /// <summary>
    /// Only the initial reveal and summary play, with the initial reveal flagged false.
    /// </summary>
    private static PostMatchRevealCommand[] CreateCommands(PostMatchController_r16 controller)
    {
        return new PostMatchRevealCommand[]
        {
            controller.CreateInitialReveal(false),
            controller.CreateReveal<PostMatchSummary>()
        };
    }
}
