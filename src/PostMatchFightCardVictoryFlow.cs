/// <summary>
/// The post-match flow after winning a PVE battle
/// </summary>
public class PostMatchFightCardVictoryFlow : PostMatchFlowCommand
{
    /// <summary>
    /// Hands the ordered reveal list to the base serial command, which runs the reveals one after
    /// another.
    /// </summary>
    public PostMatchFightCardVictoryFlow(PostMatchController_r16 controller) : base(CreateCommands(controller))
    {
    }

    /// <summary>
    /// Static because it runs in the base constructor call, before any instance exists.
    /// </summary>
    private static PostMatchRevealCommand[] CreateCommands(PostMatchController_r16 controller)
    {
        // Six reveals ending with the summary; for this flow type the loot-box reveal uses the
        // loot-box reward list and its plain ending.
        return new PostMatchRevealCommand[]
        {
            controller.CreateInitialReveal(true),
            controller.CreateReveal<PostMatchSingleItem>(),
            controller.CreateReveal<PostMatchMultiReward>(),
            controller.CreateReveal<PostMatchLootBoxes>(),
            controller.CreateReveal<PostMatchXP>(),
            controller.CreateReveal<PostMatchSummary>()
        };
    }

}   //  End of PostMatchFightCardVictoryFlow Class
