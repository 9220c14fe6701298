/*
 * Defines the post-match flows for VS the same way: each passes the base class an ordered array of
 * controller-made reveal commands. Unlike The Road's defeat flow, the VS defeat flow passes true
 * to the initial reveal and adds an item reveal; the victory flow also adds loot box and XP
 * reveals.
 */
using MisaFen;

public class PostMatchVSDefeatFlow : PostMatchFlowCommand {
	public PostMatchVSDefeatFlow(PostMatchController_r16 controller) : base(CreateCommands(controller)) {}

	private static PostMatchRevealCommand[] CreateCommands(PostMatchController_r16 controller) {
		return new PostMatchRevealCommand[] {
			controller.CreateInitialReveal(true),
			controller.CreateReveal<PostMatchSingleItem>(),
			controller.CreateReveal<PostMatchSummary>()
		};
	}
}

public class PostMatchVSVictoryFlow : PostMatchFlowCommand {
	public PostMatchVSVictoryFlow(PostMatchController_r16 controller) : base(CreateCommands(controller)) {}

	private static PostMatchRevealCommand[] CreateCommands(PostMatchController_r16 controller) {
		// Runs during construction, before any of the reveal commands below is created.
		controller.SetPVPStackCount();
		
		return new PostMatchRevealCommand[]
		{
			controller.CreateInitialReveal(true),
			controller.CreateReveal<PostMatchSingleItem>(),
			controller.CreateReveal<PostMatchLootBoxes>(),
			controller.CreateReveal<PostMatchXP>(),
			controller.CreateReveal<PostMatchSummary>()
		};
	}
}
