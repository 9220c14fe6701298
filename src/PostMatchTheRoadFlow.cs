/*
 * Defines the post-match flows for The Road, each a PostMatchFlowCommand handed an ordered array
 * of reveal commands made by the controller. Defeat holds the initial reveal (passed false) and
 * the summary; victory passes true and puts item, reward, loot box and XP reveals before the
 * summary.
 */
using MisaFen;

public class PostMatchTheRoadDefeatFlow : PostMatchFlowCommand {
	public PostMatchTheRoadDefeatFlow(PostMatchController_r16 controller) : base(CreateCommands(controller)) {}

	/// <summary>
	/// Static because it runs as the argument to the base constructor, before the instance exists.
	/// </summary>
	private static PostMatchRevealCommand[] CreateCommands(PostMatchController_r16 controller) {
		return new PostMatchRevealCommand[] {
			controller.CreateInitialReveal(false),
			controller.CreateReveal<PostMatchSummary>()
		};
	}
}

public class PostMatchTheRoadVictoryFLow : PostMatchFlowCommand {
	public PostMatchTheRoadVictoryFLow(PostMatchController_r16 controller) : base(CreateCommands(controller)) {}

	private static PostMatchRevealCommand[] CreateCommands(PostMatchController_r16 controller) {
		return new PostMatchRevealCommand[] {
			controller.CreateInitialReveal(true),
			controller.CreateReveal<PostMatchSingleItem>(),
			controller.CreateReveal<PostMatchMultiReward>(),
			controller.CreateReveal<PostMatchLootBoxes>(),
			controller.CreateReveal<PostMatchXP>(),
			controller.CreateReveal<PostMatchSummary>()
		};
	}
}
