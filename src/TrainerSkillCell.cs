/*
 * Scroller cell data that holds one trainer buff for the frontEnd_ss_trainer_skill_tile prefab.
 */
using MisaFen;

public class TrainerSkillCell : MultiViewScrollerData
{
	public TrainerBuffs buff;

	#region implemented abstract members of MultiViewScroller

	public override string GetPrefabName()
	{
		return "frontEnd_ss_trainer_skill_tile";
	}

	#endregion
}
